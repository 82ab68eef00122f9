// Stand-ins for EZ GUI's simple controls: UIButton (a TAP presses it), UIStateToggleBtn (a TAP
// advances one state), UIRadioBtn (a TAP turns it on; radios under one parent form a group and
// switch each other off), UISlider (a value from 0 to 1) and UITextField (text, password, commit
// and focus delegates). The host acts as the player through OnInput (TAP) on buttons, toggles and
// radios, and through SetAsPlayer on sliders and text fields.
using UnityEngine;

public class UIButton : AutoSpriteControlBase
{
}

public class UIStateToggleBtn : AutoSpriteControlBase
{
	public int stateCount = 2;
	[SerializeField] int state;

	public int StateNum { get { return state; } }

	public void SetToggleState(int s) { state = Mathf.Clamp(s, 0, Mathf.Max(stateCount, 1) - 1); }

	protected override void OnTap()
	{
		state = (state + 1) % Mathf.Max(stateCount, 1);
		Changed();
	}
}

public class UIRadioBtn : AutoSpriteControlBase
{
	[SerializeField] bool on;

	/// <summary>Turning one on turns the others under the same parent off (no delegates for them).</summary>
	public bool Value
	{
		get { return on; }
		set
		{
			on = value;
			if (!value) return;
			foreach (UIRadioBtn other in GroupOf<UIRadioBtn>(transform.parent))
				if (other != this) other.on = false;
		}
	}

	protected override void OnTap()
	{
		if (on) return;
		Value = true;
		Changed();
	}
}

public class UISlider : AutoSpriteControlBase
{
	[SerializeField] float value;

	public float Value { get { return value; } set { this.value = Mathf.Clamp01(value); } }

	/// <summary>The player moves the slider to v: the value-changed delegates and methodToInvoke run. False when the slider takes no input.</summary>
	public bool SetAsPlayer(float v)
	{
		if (!TakesInput()) return false;
		Value = v;
		Changed();
		return true;
	}
}

public class UITextField : AutoSpriteControlBase, IKeyFocusable
{
	public delegate void FocusDelegate(UITextField field);

	public bool password;

	EZKeyboardCommitDelegate commitDelegate;
	FocusDelegate focusDelegate;

	protected override bool TextMasked { get { return password || base.TextMasked; } }

	public void AddCommitDelegate(EZKeyboardCommitDelegate del) { commitDelegate += del; }
	public void RemoveCommitDelegate(EZKeyboardCommitDelegate del) { commitDelegate -= del; }
	public void AddFocusDelegate(FocusDelegate del) { focusDelegate += del; }
	public void RemoveFocusDelegate(FocusDelegate del) { focusDelegate -= del; }

	/// <summary>
	/// The player clicks into the field and types text: the field takes the focus (focus
	/// delegates), its text is set and the value-changed delegates run. Return then commits it
	/// (UIManager). False when the field takes no input.
	/// </summary>
	public bool SetAsPlayer(string text)
	{
		if (!TakesInput()) return false;
		UIManager.instance.FocusObject = this;
		Text = text;
		FireValueChanged();
		return true;
	}

	/// <summary>A TAP puts the focus on the field.</summary>
	protected override void OnTap() { UIManager.instance.FocusObject = this; }

	public void GotFocus() { if (focusDelegate != null) focusDelegate(this); }

	/// <summary>Return in the field: the commit delegates, then methodToInvoke.</summary>
	public void Commit()
	{
		if (commitDelegate != null) commitDelegate(this);
		InvokeMethod();
	}
}
