// Stand-in for EZ GUI's UIPanelTab: a tab that works like a radio button (tabs in one group switch
// each other off; the group is the parent unless SetGroup names another) and, when the player
// taps it, brings its panel in through its panel manager.
using UnityEngine;

public class UIPanelTab : AutoSpriteControlBase
{
	public UIPanelManager panelManager;
	public UIPanel panel;
	public bool panelShowingAtStart;

	[SerializeField] bool on;
	Transform group;

	Transform Group { get { return group != null ? group : transform.parent; } }

	public bool Value
	{
		get { return on; }
		set
		{
			on = value;
			if (!value) return;
			Transform g = Group;
			if (g == null) return;
			foreach (Transform c in g)
			{
				UIPanelTab other = c.GetComponent<UIPanelTab>();
				if (other != null && other != this && other.Group == g) other.on = false;
			}
		}
	}

	public void SetGroup(Transform t) { group = t; }
	public void SetGroup(GameObject go) { group = go != null ? go.transform : null; }

	/// <summary>A tab whose panel shows at start is on.</summary>
	public virtual void Start()
	{
		if (panelShowingAtStart && !on) Value = true;
	}

	/// <summary>The tab turns on, and its panel is brought in unless it is in already.</summary>
	protected override void OnTap()
	{
		bool was = on;
		Value = true;
		if (panelManager != null && panel != null && panelManager.CurrentPanel != panel) panelManager.BringIn(panel);
		if (!was) Changed();
	}
}
