// Stand-in for EZ GUI's UIManager: one per world (the one the scene put on an object, or one made
// on demand). It keeps the key focus (a text field getting it runs its focus delegates; Return
// commits the focused field), blockInput (input to controls is ignored while set; a level load
// clears it), the camera that looks at the controls, and tells whether the pointer is over a
// control (a ray from that camera hitting a collider on an object with a control).
using UnityEngine;

public class UIManager : MonoBehaviour
{
	static UIManager inst;

	public Camera rayCamera;
	public bool blockInput;

	IKeyFocusable focus;
	int focusFrame;

	public static UIManager instance
	{
		get
		{
			if (inst == null) inst = (UIManager)FindObjectOfType(typeof(UIManager));
			if (inst == null) inst = new GameObject("UIManager").AddComponent<UIManager>();
			return inst;
		}
	}

	public IKeyFocusable FocusObject
	{
		get
		{
			Object o = focus as Object;
			return !ReferenceEquals(o, null) && o == null ? null : focus;
		}
		set
		{
			if (ReferenceEquals(focus, value)) return;
			focus = value;
			focusFrame = Time.frameCount;
			if (value != null) value.GotFocus();
		}
	}

	void Awake()
	{
		if (inst == null) inst = this;
		if (rayCamera == null) rayCamera = Camera.main;
	}

	/// <summary>Return commits the focused field, if it had the focus before this frame.</summary>
	void Update()
	{
		IKeyFocusable f = FocusObject;
		if (f != null && focusFrame < Time.frameCount && Input.GetKeyDown(KeyCode.Return)) f.Commit();
	}

	void OnLevelWasLoaded(int level) { blockInput = false; }

	public bool DidAnyPointerHitUI()
	{
		if (rayCamera == null) return false;
		RaycastHit hit;
		if (!Physics.Raycast(rayCamera.ScreenPointToRay(Input.mousePosition), out hit, rayCamera.farClipPlane, rayCamera.cullingMask)) return false;
		return hit.collider.GetComponent<IUIObject>() != null;
	}
}
