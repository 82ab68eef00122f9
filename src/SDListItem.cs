using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's list item: a UIListItem that carries extra children, such as a map or status icon,
/// which are hidden and shown with it.
/// </summary>
public class SDListItem : UIListItem
{
	public List<GameObject> children = new List<GameObject>();

	public void AddChild(GameObject child)
	{
		child.transform.parent = transform;
		children.Add(child);
	}

	public override void Hide(bool tf)
	{
		base.Hide(tf);
		foreach (GameObject child in children) {
			SpriteRoot sprite = child.GetComponent<SpriteRoot>();
			if (sprite != null) {
				sprite.Hide(tf);
			}
		}
	}
}
