// Issue 2: the game's Util helpers.
using UnityEngine;
using Xunit;

public class UtilTests
{
	[Fact]
	public void ColourToHexAndBack()
	{
		// 0.5 × 255 = 127.5 comes out as 128, written 80.
		Assert.Equal("FF8000", Util.ColorToHex(new Color(1f, 0.5f, 0f)));
		Color c = Util.HexToColor("0080ff");
		// Lowercase hex is accepted and alpha is set to 1.
		Assert.Equal(new[] { 0f, 128f / 255f, 1f, 1f }, new[] { c.r, c.g, c.b, c.a });
	}

	[Fact]
	public void Md5AndEncryptionRoundTrip()
	{
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Util.MD5("abc"));
		string secret = Util.EncryptString("bob@mail.test", Game.CRYPT_PHRASE);
		// Encrypting the same text twice gives different output, yet both decrypt.
		Assert.NotEqual(secret, Util.EncryptString("bob@mail.test", Game.CRYPT_PHRASE));
		Assert.Equal("bob@mail.test", Util.DecryptString(secret, Game.CRYPT_PHRASE));
		// Decrypting with a different phrase throws rather than returning text.
		Assert.ThrowsAny<System.Exception>(() => Util.DecryptString(secret, "another phrase"));
	}

	[Fact]
	public void TokensAndNumbersParseWithDefaults()
	{
		Assert.Equal("12", Util.StringFindToken("a[12]b", "[", "]", 0));
		// With no start marker there is no token and the result is null.
		Assert.Null(Util.StringFindToken("a12]b", "[", "]", 0));
		// the end is looked for after the start
		Assert.Equal(new[] { "12", "12" }, new[] { Util.StringFindToken("]a[12]b", "[", "]", 0), Util.StringFindToken("|12|", "|", "|", 0) });
		// A token that is not a number gives -1.
		Assert.Equal(-1, Util.StringFindTokenInt("a[x]b", "[", "]", 0));
		// An unparsable string gives 0, and null gives the supplied default.
		Assert.Equal(new[] { 42, 0, 7 }, new[] { Util.ParseInt("42"), Util.ParseInt("4x"), Util.ParseInt(null, 7) });
		// 300 does not fit in a byte, so the default 3 is returned.
		Assert.Equal(new byte[] { 200, 3 }, new[] { Util.ParseByte("200", 3), Util.ParseByte("300", 3) });
		Assert.True(Util.LayerInMask(1 << 9 | 1 << 8, 9));
		Assert.False(Util.LayerInMask(1 << 8, 9));
	}

	[Fact]
	public void FormatedTimePicksTheLargestUnit()
	{
		// Each case uses the largest whole unit, singular for 1, e.g. 7200 = 2 × 3600 gives "2
		// hours".
		Assert.Equal("59 seconds", Util.FormatedTime(59));
		Assert.Equal("1 minute", Util.FormatedTime(60));
		Assert.Equal("2 hours", Util.FormatedTime(7200));
		Assert.Equal("3 days", Util.FormatedTime(3 * 86400));
	}

	[Fact]
	public void AngleAndVectorHelpers()
	{
		// 450 wraps to 90 and clamps to 80; -350 wraps to 10 and clamps to 30.
		Assert.Equal(80f, Util.ClampAngle(450f, 30f, 80f));
		Assert.Equal(30f, Util.ClampAngle(-350f, 30f, 80f));
		// From 0 up to 360 in steps of 90 gives 4 vectors of length 2; the 90° one points along z.
		Vector3[] ring = Util.CalcAngleVectors(0, 360, 90, 2f);
		Assert.Equal(4, ring.Length);
		Assert.Equal(2f, ring[1].z, 4);
		// The (30,40,0) vector of length 50 is shortened to length 5.
		Assert.Equal(5f, Util.Clamp(new Vector3(30, 40, 0), 5f).magnitude, 4);
		// Projecting onto the plane with normal up drops the y part.
		Assert.True(Util.VectorEquels(new Vector3(1, 0, 1), Util.ProjectOntoPlane(new Vector3(1, 5, 1), Vector3.up)));
		// ConstantLerp moves at most the given distance, 1 unit here, toward the target.
		Assert.True(Util.VectorEquels(new Vector3(1, 0, 0), Util.ConstantLerp(Vector3.zero, new Vector3(10, 0, 0), 1f)));
		// ConstantSlerp turns by at most the given angle in degrees.
		Assert.Equal(45f, Vector3.Angle(Vector3.right, Util.ConstantSlerp(Vector3.right, Vector3.forward, 45f)), 3);
	}

	[Fact]
	public void ChildActivationAndPartialNames()
	{
		// This test makes objects itself without a World, so it resets the engine before and
		// after.
		Engine.Reset();
		Transform parent = new GameObject("parent").transform;
		foreach (string n in new[] { "01", "02", "x_Glow" }) new GameObject(n).transform.parent = parent;
		Util.ActivateChildN(parent, 2);
		Assert.Equal(new[] { false, true, false }, new[] { parent.GetChild(0).gameObject.active, parent.GetChild(1).gameObject.active, parent.GetChild(2).gameObject.active });
		// The partial match ignores case, so "glow" finds "x_Glow".
		Assert.Single(Util.FindChildrenWithPartialName(parent, "glow"));
		Util.SetActiveChild(parent, 1);
		// A frame must pass before the removed children are gone, leaving only "01".
		Engine.Step();
		Assert.Equal("01", parent.GetChild(0).name);
		Assert.Equal(1, parent.childCount);
		Engine.Reset();
	}
}
