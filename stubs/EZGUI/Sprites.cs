// Stand-in for EZ GUI's sprites: SpriteRoot (what can be hidden), PackedSprite (an animated
// sprite: which animation shows) and SpriteText (a label: its text, printed to the console as the
// player would read it). Nothing is drawn.
using UnityEngine;

public class SpriteRoot : MonoBehaviour
{
	[SerializeField] bool hidden;

	public virtual void Hide(bool tf) { hidden = tf; }
	public bool IsHidden() { return hidden; }
}

/// <summary>
/// The placeholder art is one sheet that every sprite shares, so an animation has the same index on
/// each; it holds every animation asked for (an unknown name or index is added). One plays at a time.
/// </summary>
public class PackedSprite : SpriteRoot
{
	static readonly System.Collections.Generic.List<string> animations = new System.Collections.Generic.List<string>();
	[SerializeField] int curAnim = -1;
	[SerializeField] bool animating;

	public int CurAnimIndex { get { return curAnim; } }
	public bool IsAnimating() { return animating; }

	public void PlayAnim(int index)
	{
		if (index < 0)
		{
			Debug.LogWarning("PackedSprite " + name + " has no animation " + index);
			return;
		}
		while (animations.Count <= index) animations.Add("anim" + animations.Count);
		curAnim = index;
		animating = true;
	}

	public void PlayAnim(string animName)
	{
		int index = animations.IndexOf(animName);
		if (index < 0)
		{
			index = animations.Count;
			animations.Add(animName);
		}
		PlayAnim(index);
	}

	public void StopAnim() { animating = false; }
}

/// <summary>A label. Each text set is printed: "[text] &lt;object name&gt;: &lt;text&gt;" (masked when password).</summary>
public class SpriteText : SpriteRoot
{
	[SerializeField] string text = string.Empty;
	public bool password;

	public string Text
	{
		get { return text; }
		set
		{
			SetTextQuiet(value);
			Engine.Print("[text] " + name + ": " + Shown(text, password));
		}
	}

	/// <summary>Sets the text without printing, for a control that prints under its own name.</summary>
	internal void SetTextQuiet(string value) { text = value ?? string.Empty; }

	internal static string Shown(string t, bool masked) { return masked ? new string('*', t.Length) : t; }
}
