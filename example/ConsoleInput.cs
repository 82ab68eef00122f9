// The player's input, one console line at a time (see README): send, set, click, key, wait,
// and the camera's drag and wheel.
using System;
using System.Globalization;
using UnityEngine;

public class ConsoleInput
{
	readonly Action step;

	/// <summary>step runs one frame; the example paces it in real time, tests do not.</summary>
	public ConsoleInput(Action step)
	{
		this.step = step;
	}

	public void Do(string line)
	{
		string[] w = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return;
		try
		{
			switch (w[0])
			{
				case "send": Send(Find(w[1]), w.Length > 2 ? w[2] : null); break;
				case "set": Set(Find(w[1]), w.Length > 2 ? w[2] : string.Empty); break;
				case "click": Click(Find(w[1]), w.Length > 2 && w[2] == "edge"); break;
				case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); break;
				case "wait": Wait(Number(w[1])); break;
				case "drag": Drag(Number(w[1]), Number(w[2].Split(' ')[0])); break;
				case "wheel": Input.SetAxis("Mouse ScrollWheel", Number(w[1])); step(); break;
				default: Engine.Print("[input] unknown command: " + w[0]); return;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
		{
			Engine.Print("[input] cannot do '" + line + "': " + e.Message);
		}
	}

	static GameObject Find(string name)
	{
		GameObject go = Engine.Find(name);
		if (go == null) throw new ArgumentException("no object " + name);
		return go;
	}

	void Send(GameObject go, string rest)
	{
		string[] p = rest == null ? new string[0] : rest.Split(new[] { ' ' }, 2);
		if (p.Length == 0) throw new ArgumentException("send needs a method");
		go.SendMessage(p[0], p.Length > 1 ? p[1] : null, SendMessageOptions.RequireReceiver);
		step();
	}

	/// <summary>Acts as the player would to bring the control to the value.</summary>
	void Set(GameObject go, string value)
	{
		UIScrollList list = go.GetComponent<UIScrollList>();
		UITextField field = go.GetComponent<UITextField>();
		UISlider slider = go.GetComponent<UISlider>();
		UIStateToggleBtn toggle = go.GetComponent<UIStateToggleBtn>();
		if (list != null) Tap(list.GetItem(int.Parse(value, CultureInfo.InvariantCulture)));
		else if (field != null) field.SetAsPlayer(value);
		else if (slider != null) slider.SetAsPlayer(float.Parse(value, CultureInfo.InvariantCulture));
		else if (toggle != null)
		{
			int state = int.Parse(value, CultureInfo.InvariantCulture);
			for (int i = 0; i < toggle.stateCount && toggle.StateNum != state; i++) Tap(toggle);
		}
		else if (bool.Parse(value)) Tap(go.GetComponent<IUIObject>());
		step();
	}

	/// <summary>The pointer moves onto the control, then taps it.</summary>
	static void Tap(IUIObject control)
	{
		if (control == null) throw new ArgumentException("nothing to set there");
		POINTER_INFO p = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.MOVE };
		control.OnInput(ref p);
		p = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP };
		control.OnInput(ref p);
	}

	/// <summary>With edge, the point is on the tile's edge nearest the camera, inside its collider,
	/// so the ray meets the tile before a unit standing on it.</summary>
	void Click(GameObject go, bool edge)
	{
		GameController game = (GameController)UnityEngine.Object.FindObjectOfType(typeof(GameController));
		Camera cam = game != null ? game.mainCamera : Camera.main;
		Transform target = go.transform.Find("collider") ?? go.transform;
		Func<Vector3> point = () => target.position;
		if (edge)
		{
			BoxCollider box = go.GetComponent<BoxCollider>();
			if (box == null) throw new ArgumentException(go.name + " is not a tile");
			point = () =>
			{
				Vector3 toCamera = cam.transform.position - target.position;
				toCamera.y = 0f;
				return target.position + toCamera.normalized * Math.Min(box.size.x, box.size.z) * 0.4f;
			};
		}
		Input.mousePosition = cam.WorldToScreenPoint(point());
		Input.SetKey(KeyCode.Mouse0, true);
		step();
		// the pointer stays on the object while the camera moves
		Input.mousePosition = cam.WorldToScreenPoint(point());
		Input.SetKey(KeyCode.Mouse0, false);
		step();
	}

	void Key(KeyCode key)
	{
		Input.SetKey(key, true);
		step();
		Input.SetKey(key, false);
		step();
	}

	static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	/// <summary>A right-button drag by dx, dy pixels over ten frames.</summary>
	void Drag(float dx, float dy)
	{
		Input.SetKey(KeyCode.Mouse1, true);
		step();
		for (int i = 0; i < 10; i++)
		{
			Input.mousePosition += new Vector3(dx / 10f, dy / 10f, 0f);
			Input.SetAxis("Mouse X", dx / 100f);
			Input.SetAxis("Mouse Y", dy / 100f);
			step();
		}
		Input.SetKey(KeyCode.Mouse1, false);
		step();
	}

	void Wait(float seconds)
	{
		int frames = Math.Max(1, (int)Math.Round(seconds / Engine.frameStep));
		for (int i = 0; i < frames && !Engine.QuitRequested; i++) step();
	}
}
