using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using UnityEngine;

public static class Util
{
	//////////////////////////////////////////////////////////////////////////
	// Color -> Hex and back
	//////////////////////////////////////////////////////////////////////////
	// get hex value from a number byte
	public static string GetHex(System.Byte val)
	{
		string hexDigits = "0123456789ABCDEF";
		return "" + hexDigits[val];
	}

	// convert a hex character to a byte
	public static int HexToInt(char hexChar)
	{
		switch (hexChar)
		{
			case '0':
				return 0;
			case '1':
				return 1;
			case '2':
				return 2;
			case '3':
				return 3;
			case '4':
				return 4;
			case '5':
				return 5;
			case '6':
				return 6;
			case '7':
				return 7;
			case '8':
				return 8;
			case '9':
				return 9;
			case 'A':
				return 10;
			case 'B':
				return 11;
			case 'C':
				return 12;
			case 'D':
				return 13;
			case 'E':
				return 14;
			case 'F':
				return 15;
			case 'a':
				return 10;
			case 'b':
				return 11;
			case 'c':
				return 12;
			case 'd':
				return 13;
			case 'e':
				return 14;
			case 'f':
				return 15;
			default:
				{
					return 0;
				}
		}
	}

	// convert from a Unity color to a Hex string
	public static string ColorToHex(Color color)
	{
		float fr = Mathf.Round(color.r * 255.0f);
		float fb = Mathf.Round(color.g * 255.0f);
		float fg = Mathf.Round(color.b * 255.0f);

		string hex1 = GetHex((System.Byte)Mathf.Floor(fr / 16.0f));
		string hex2 = GetHex((System.Byte)Mathf.Round(fr % 16.0f));
		string hex3 = GetHex((System.Byte)Mathf.Floor(fb / 16.0f));
		string hex4 = GetHex((System.Byte)Mathf.Round(fb % 16.0f));
		string hex5 = GetHex((System.Byte)Mathf.Floor(fg / 16.0f));
		string hex6 = GetHex((System.Byte)Mathf.Round(fg % 16.0f));

		return hex1 + hex2 + hex3 + hex4 + hex5 + hex6;
	}

	// convert from a Hex string to a Unity color
	public static Color HexToColor(string color)
	{
		float fr = ((HexToInt(color[0]) * 16) + HexToInt(color[1])) / 255.0f;
		float fb = ((HexToInt(color[2]) * 16) + HexToInt(color[3])) / 255.0f;
		float fg = ((HexToInt(color[4]) * 16) + HexToInt(color[5])) / 255.0f;

		Color output = new Color() { r = fr, g = fb, b = fg, a = 1.0f };
		return output;
	}

	//////////////////////////////////////////////////////////////////////////
	// Other Stuff
	//////////////////////////////////////////////////////////////////////////

	public static Texture GetTexture(GameObject go, string texName)
	{
		foreach (Renderer r in go.GetComponentsInChildren(typeof(Renderer)))
		{
			if (r.material == null) continue;
			if (r.material.mainTexture == null) continue;
			if (r.material.mainTexture.name.Equals(texName))
				return r.material.mainTexture;
		}
		return null;
	}

	public static void ReplaceTextureRecursively(GameObject go, string oldTex, Texture tex)
	{
		foreach(Renderer r in go.GetComponentsInChildren(typeof(Renderer)))
		{
			if (r.material == null) continue;
			if (r.material.mainTexture == null) continue;
			if (r.material.mainTexture.name.Equals(oldTex))
				r.material.mainTexture = tex;
		}
	}

	public static void ReplaceColourRecursively(GameObject go, string forNamed, Color newcol)
	{
		foreach (Renderer r in go.GetComponentsInChildren(typeof(Renderer)))
		{
			if (r.material == null) continue;
			if (!r.name.Contains(forNamed)) continue;

			r.material.color = newcol;
		}
	}

	public static void ReplaceMaterialRecursively(GameObject go, string forNamed, Material mat)
	{
		foreach (Renderer r in go.GetComponentsInChildren(typeof(Renderer)))
		{
			if (r.material == null) continue;
			if (!r.name.Contains(forNamed)) continue;

			r.material = mat;
		}
	}

	public static float ClampAngle(float angle, float min, float max)
	{
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;

		return Mathf.Clamp(angle, min, max);
	}

	public static Vector3[] CalcAngleVectors(int minAngle, int maxAngle, int step, float radius)
	{
		int i = 0;
		int arraySize = (maxAngle - minAngle) / step;

		Vector3[] output = new Vector3[arraySize];

		for (int a = minAngle; a <= maxAngle; a += step)
		{
			float x = radius * Mathf.Cos(Mathf.PI / 180 * a);
			float z = radius * Mathf.Sin(Mathf.PI / 180 * a);

			output[i] = new Vector3(x, 0.0f, z);

			i++;
			if (i == arraySize) break;
		}

		return output;
	}

  	public static bool VectorEquels(Vector3 v1, Vector3 v2)
	{
		if (!Mathf.Approximately(v1.x, v2.x)) return false;
		if (!Mathf.Approximately(v1.y, v2.y)) return false;
		if (!Mathf.Approximately(v1.z, v2.z)) return false;
		
		return true;
	}

	public static Vector3 RandomVector(Vector3 min, Vector3 max)
	{
		Vector3 output = Vector3.zero;

		output.x = UnityEngine.Random.Range(min.x, max.x);
		output.y = UnityEngine.Random.Range(min.y, max.y);
		output.z = UnityEngine.Random.Range(min.z, max.z);

		return output;
	}

    /// <summary>
    /// Clamps a Vector3 to be no longer than length.
    /// </summary>
	public static Vector3 Clamp(Vector3 v, float length)
	{
		float currentLength = v.magnitude;

		if (currentLength > length)
		{
			return (v / currentLength) * length;
		}
		else
		{
			return v;
		}
	}

    public static Vector3 ProjectOntoPlane(Vector3 v, Vector3 normal)
    {
        return v - Vector3.Project(v, normal);
    }

    public static Vector3 ConstantSlerp(Vector3 from, Vector3 to, float angle)
    {
        float value = Mathf.Min(1, angle / Vector3.Angle(from, to));
        return Vector3.Slerp(from, to, value);
    }

    public static Quaternion ConstantSlerp(Quaternion from, Quaternion  to, float angle)
    {
        float value = Mathf.Min(1, angle / Quaternion.Angle(from, to));
        return Quaternion.Slerp(from, to, value);
    }

    /// <summary>
    /// Lerp towards a constant velocity. 
    /// Much like SmoothDamp but with looser fitting and greater control.
    /// </summary>
    public static Vector3 ConstantLerp(Vector3 from, Vector3 to, float length)
    {
        return from + Util.Clamp(to - from, length);
    }
    
	//////////////////////////////////////////////////////////////////////////
	// Security stuff
	//////////////////////////////////////////////////////////////////////////

    public static string MD5(string strToEncrypt)
    {
        System.Security.Cryptography.MD5 md5 =
          System.Security.Cryptography.MD5.Create();
        
        byte[] hash = md5.ComputeHash(
       System.Text.Encoding.Default.GetBytes(strToEncrypt));

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("x2"));
        }
        return sb.ToString();
    }

    // Encrypt a string using TripleDES, a random IV, and PKCS#7 padding 
    public static string EncryptString(string Message, string Passphrase)
    {

        // Step 1. We hash the passphrase using MD5
        // We use the MD5 hash generator as the result is a 128 bit byte array
        // which is a valid length for the TripleDES encoder we use below
        MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
        byte[] TDESKey = HashProvider.ComputeHash(new UTF8Encoding().GetBytes(Passphrase));


        // Step 2. Create a new TripleDESCryptoServiceProvider object
        TripleDESCryptoServiceProvider tdesProvider = new TripleDESCryptoServiceProvider();

        // Step 3. Setup the encoder
        tdesProvider.Key = TDESKey;
        tdesProvider.Mode = CipherMode.CBC;
        tdesProvider.Padding = PaddingMode.PKCS7;
        byte[] IV = tdesProvider.IV;


        // Step 4. Convert the input string to a byte[]
        byte[] DataToEncrypt = new UTF8Encoding().GetBytes(Message);

        // Step 5. Attempt to encrypt the string
        byte[] Results = null;
        ICryptoTransform Encryptor;
        try
        {
            Encryptor = tdesProvider.CreateEncryptor();
            Results = Encryptor.TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
        }
        finally
        {
            // Clear the TripleDes and Hashprovider services of any sensitive information
            tdesProvider.Clear();
            HashProvider.Clear();
        }

        // Step 6. Return the random IV and the encrypted string as a base64 encoded string
        return Convert.ToBase64String(IV) + Convert.ToBase64String(Results);
    }

    // Decrypt a string using TripleDES, and PKCS#7 padding 
    public static string DecryptString(string Message, string Passphrase)
    {

        // Step 1. We hash the passphrase using MD5
        // We use the MD5 hash generator as the result is a 128 bit byte array
        // which is a valid length for the TripleDES encoder we use below
        MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
        byte[] TDESKey = HashProvider.ComputeHash(new UTF8Encoding().GetBytes(Passphrase));


        // Step 2. Create a new TripleDESCryptoServiceProvider object
        TripleDESCryptoServiceProvider tdesProvider = new TripleDESCryptoServiceProvider();

        // Step 3. Setup the decoder
        tdesProvider.Key = TDESKey;
        tdesProvider.Mode = CipherMode.CBC;
        tdesProvider.Padding = PaddingMode.PKCS7;


        // Step 4. Convert the input string to a byte[]
        // The IV the message was encrypted with comes first, 8 bytes as 12 base64 characters
        tdesProvider.IV = Convert.FromBase64String(Message.Substring(0, 12));
        byte[] DataToDecrypt = Convert.FromBase64String(Message.Substring(12));

        // Step 5. Attempt to decrypt the string
        byte[] Results = null;
        ICryptoTransform Decryptor;
        try
        {
            Decryptor = tdesProvider.CreateDecryptor();
            Results = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
        }
        finally
        {
            // Clear the TripleDes and Hashprovider services of any sensitive information
            tdesProvider.Clear();
            HashProvider.Clear();
        }

        // Step 6. Return the decrypted string in UTF8 format
        return new UTF8Encoding().GetString(Results);
    }


	//////////////////////////////////////////////////////////////////////////
	// Strings stuff
	//////////////////////////////////////////////////////////////////////////

	public static string StringFindToken(string input, string startFlag, string endFlag, int startPos)
	{
		int start = input.IndexOf(startFlag, startPos);
		if (start == -1) return null;

		int end = input.IndexOf(endFlag, start + 1);
		if (end == -1) return null;

		return input.Substring(start + 1, end - start - 1);
	}

	public static int StringFindTokenInt(string input, string startFlag, string endFlag, int startPos)
	{
		string ret = StringFindToken(input, startFlag, endFlag, startPos);
		int output = -1;
		if (ret != null)
		{
			try
			{
				output = int.Parse(ret);
			}
			catch
			{
				output = -1;
			}
		}
		return output;
	}

    public static int ParseInt(string s)
    {
        return ParseInt(s, 0);
    }

    public static int ParseInt(string s, int default_val)
    {
        int output = default_val;
        try
        {
            output = System.Int32.Parse(s);
        }
        catch
        {
            output = default_val;
        }
        return output;
    }

    public static byte ParseByte(string s, byte default_val)
    {
        byte output = default_val;
        try
        {
            output = System.Byte.Parse(s);
        }
        catch
        {
            output = default_val;
        }
        return output;
    }

    public static bool LayerInMask(LayerMask layerMask, int layer)
    {
        return (layerMask & (1 << layer) ) != 0;
    }

	public static string FormatedTime(int t)
	{
		string output = t+" seconds";

		if (t >= 60)
		{
			t /= 60;
			output = (t)+" minute"+(t>1?"s":string.Empty);

			if (t >= 60)
			{
				t /= 60;
				output = t+" hour"+(t>1?"s":string.Empty);

				if (t >= 24)
				{
					t /= 24;
					output = t+" day"+(t>1?"s":string.Empty);
				}
			}
		}

		return output;
	}

    public static void ActivateChildN(Transform parent, int n)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            parent.GetChild(i).gameObject.active = false;
        }

        string cName = n.ToString();
        if (n < 10) cName = "0" + cName;

        Transform chld = parent.FindChild(cName);
        if (chld != null)
            chld.gameObject.active = true;
    }

    public static void SetActiveChild(Transform parent, int n)
    {
        string cName = n.ToString();
        if (n < 10) cName = "0" + cName;
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform chld = parent.GetChild(i);
            if (chld.name != cName)
                UnityEngine.Object.Destroy(chld.gameObject);
        }
    }

    public static List<Transform> FindChildrenWithPartialName(Transform parent, string partial_name)
    {
        List<Transform> output = new List<Transform>();
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform chld = parent.GetChild(i);
            if (chld.name.ToLower().Contains(partial_name))
            {
                output.Add(chld);
            }

            output.AddRange(FindChildrenWithPartialName(chld, partial_name));
        }
        return output;
    }
}
