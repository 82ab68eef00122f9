// Stand-in for EZ GUI's panels: UIPanel (a panel) and UIPanelManager, whose panels are the UIPanel
// components on its direct children, in child order. The manager keeps which panel is in:
// BringIn replaces the current one, Dismiss takes it out. Each is printed as the player would see
// it: "[panel] <manager>: <panel>" when brought in, "[panel] <manager>: <panel> dismissed" when
// dismissed. Active flags are left alone; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
}

public class UIPanelManager : MonoBehaviour
{
	UIPanel current;

	public UIPanel CurrentPanel { get { return current != null ? current : null; } }

	List<UIPanel> Panels()
	{
		List<UIPanel> r = new List<UIPanel>();
		foreach (Transform c in transform)
		{
			UIPanel p = c.GetComponent<UIPanel>();
			if (p != null) r.Add(p);
		}
		return r;
	}

	public void BringIn(UIPanel panel)
	{
		if (panel == null)
		{
			Debug.LogWarning(name + ": no panel to bring in");
			return;
		}
		current = panel;
		Engine.Print("[panel] " + name + ": " + panel.name);
	}

	public void BringIn(string panelName)
	{
		foreach (UIPanel p in Panels())
			if (p.name == panelName) { BringIn(p); return; }
		Debug.LogWarning(name + " has no panel named " + panelName);
	}

	public void BringIn(int index)
	{
		List<UIPanel> panels = Panels();
		if (index < 0 || index >= panels.Count)
		{
			Debug.LogWarning(name + " has no panel " + index);
			return;
		}
		BringIn(panels[index]);
	}

	public void Dismiss()
	{
		if (current == null) { current = null; return; }
		Engine.Print("[panel] " + name + ": " + current.name + " dismissed");
		current = null;
	}

	/// <summary>Puts the object under this manager (a panel on it becomes one of the manager's panels).</summary>
	public void MakeChild(GameObject go) { go.transform.parent = transform; }

	/// <summary>Takes the object out from under this manager; if its panel was in, none is.</summary>
	public void RemoveChild(GameObject go)
	{
		if (current != null && current.gameObject == go) current = null;
		if (go.transform.parent == transform) go.transform.parent = null;
	}
}
