// Stand-in for EZ GUI's control base (AutoSpriteControlBase): what every control shares. It keeps
// the data and text (in a SpriteText, made as a child "text" when the control has none), the
// hidden state, the input and value-changed delegates, and calls methodToInvoke on
// scriptWithMethodToInvoke when the player changes it. The host acts as the player by sending a
// POINTER_INFO through OnInput: a TAP presses the control; MOVE and MOVE_OFF reach the input
// delegates (hover).
using UnityEngine;

public abstract class AutoSpriteControlBase : SpriteRoot, IUIObject
{
	public float width;
	public float height;
	public object data;
	public SpriteText spriteText;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = string.Empty;

	EZInputDelegate inputDelegate;
	EZValueChangedDelegate changeDelegate;

	public object Data { get { return data; } set { data = value; } }

	/// <summary>Each text set is printed: "[text] &lt;object name&gt;: &lt;text&gt;".</summary>
	public virtual string Text
	{
		get { return spriteText != null ? spriteText.Text : string.Empty; }
		set
		{
			if (spriteText == null)
			{
				GameObject go = new GameObject("text");
				go.transform.parent = transform;
				go.transform.localPosition = Vector3.zero;
				spriteText = go.AddComponent<SpriteText>();
				spriteText.Hide(IsHidden());
			}
			spriteText.SetTextQuiet(value);
			Engine.Print("[text] " + name + ": " + SpriteText.Shown(spriteText.Text, TextMasked));
		}
	}

	protected virtual bool TextMasked { get { return spriteText != null && spriteText.password; } }

	public override void Hide(bool tf)
	{
		base.Hide(tf);
		if (spriteText != null) spriteText.Hide(tf);
	}

	// The extents of the control around its position (centred), as a list lays items out.
	public Vector2 TopLeftEdge { get { return new Vector2(-width / 2f, height / 2f); } }
	public Vector2 BottomRightEdge { get { return new Vector2(width / 2f, -height / 2f); } }

	/// <summary>No sprite manager batches controls here.</summary>
	public bool Managed { get { return false; } }

	/// <summary>Nothing on screen depends on the camera here.</summary>
	public void UpdateCamera() { }

	public void AddInputDelegate(EZInputDelegate del) { inputDelegate += del; }
	public void RemoveInputDelegate(EZInputDelegate del) { inputDelegate -= del; }
	public void AddValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate += del; }
	public void RemoveValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate -= del; }
	public void SetValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate = del; }

	/// <summary>
	/// The player's pointer on this control. Ignored while the control is hidden or inactive, or
	/// while UIManager blocks input. The input delegates get every event; a TAP presses the control.
	/// </summary>
	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		if (!TakesInput()) return;
		if (ptr.targetObj == null) ptr.targetObj = this;
		if (inputDelegate != null) inputDelegate(ref ptr);
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) OnTap();
	}

	/// <summary>What a TAP does to this kind of control.</summary>
	protected virtual void OnTap() { Changed(); }

	protected bool TakesInput() { return !IsHidden() && gameObject.active && !UIManager.instance.blockInput; }

	/// <summary>A change by the player: the value-changed delegates, then methodToInvoke.</summary>
	protected void Changed()
	{
		FireValueChanged();
		InvokeMethod();
	}

	protected void FireValueChanged() { if (changeDelegate != null) changeDelegate(this); }

	protected void InvokeMethod()
	{
		if (scriptWithMethodToInvoke == null || string.IsNullOrEmpty(methodToInvoke)) return;
		if (!Engine.Invoke(scriptWithMethodToInvoke, methodToInvoke, null))
			Debug.LogWarning(name + ": " + scriptWithMethodToInvoke.GetType().Name + " has no method " + methodToInvoke);
	}

	/// <summary>The controls of type T grouped with this one: T components on the group's direct children.</summary>
	protected static T[] GroupOf<T>(Transform group) where T : Component
	{
		System.Collections.Generic.List<T> r = new System.Collections.Generic.List<T>();
		if (group == null) return r.ToArray();
		foreach (Transform c in group)
		{
			T t = c.GetComponent<T>();
			if (t != null) r.Add(t);
		}
		return r.ToArray();
	}
}
