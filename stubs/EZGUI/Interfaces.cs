// Stand-in for EZ GUI's shared types: the pointer event (POINTER_INFO), the delegate types, the
// control interfaces (IUIObject, IUIListObject, IKeyFocusable, IEZDragDrop) and Rect3D. Written
// from what the game's code calls; nothing is drawn.
using UnityEngine;

/// <summary>One pointer event as a control receives it; the host builds one to act as the player.</summary>
public struct POINTER_INFO
{
	public enum INPUT_EVENT { NO_CHANGE, PRESS, RELEASE, TAP, MOVE, MOVE_OFF, RELEASE_OFF, DRAG }

	public INPUT_EVENT evt;
	/// <summary>The control the event is for; a control fills itself in when left null.</summary>
	public IUIObject targetObj;
	public Vector3 devicePos;
}

public delegate void EZValueChangedDelegate(IUIObject obj);
public delegate void EZInputDelegate(ref POINTER_INFO ptr);
public delegate void EZKeyboardCommitDelegate(IKeyFocusable control);

public interface IUIObject
{
	object Data { get; set; }
	Transform transform { get; }
	GameObject gameObject { get; }
	void OnInput(ref POINTER_INFO ptr);
	void AddInputDelegate(EZInputDelegate del);
	void AddValueChangedDelegate(EZValueChangedDelegate del);
}

/// <summary>What a scroll list needs of its items.</summary>
public interface IUIListObject : IUIObject
{
	string Text { get; set; }
	SpriteText TextObj { get; }
	bool selected { get; set; }
	int Index { get; set; }
	bool IsContainer();
	void SetList(UIScrollList list);
	UIScrollList GetScrollList();
	Vector2 TopLeftEdge { get; }
	Vector2 BottomRightEdge { get; }
	bool Managed { get; }
	void UpdateCamera();
}

/// <summary>A control that takes the keyboard while UIManager.FocusObject is on it.</summary>
public interface IKeyFocusable
{
	/// <summary>Called by UIManager when the focus moves onto the control.</summary>
	void GotFocus();
	/// <summary>Return pressed while focused.</summary>
	void Commit();
}

/// <summary>Drag and drop; the game declares it on its tab button but never drags, so it needs no members.</summary>
public interface IEZDragDrop { }

/// <summary>A rectangle in 3D: its top left and bottom right corners.</summary>
public struct Rect3D
{
	public Vector3 topLeft;
	public Vector3 bottomRight;

	public Rect3D(Vector3 topLeft, Vector3 bottomRight)
	{
		this.topLeft = topLeft;
		this.bottomRight = bottomRight;
	}
}
