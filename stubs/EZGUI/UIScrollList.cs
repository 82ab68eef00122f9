// Stand-in for EZ GUI's UIScrollList: keeps its items in order (each item's Index kept right),
// parents them under the list and stacks them top to bottom by their heights, keeps the selected
// item and the scroll position (0 top, 1 bottom). A selection made by the player (a TAP on an
// item) fires the value-changed delegates and methodToInvoke; SelectedItem and SetSelectedItem set
// by code do not.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour, IUIObject
{
	public float itemSpacing;
	public object data;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = string.Empty;

	readonly List<IUIListObject> items = new List<IUIListObject>();
	IUIListObject selectedItem;
	float scrollPos;
	EZInputDelegate inputDelegate;
	EZValueChangedDelegate changeDelegate;

	public object Data { get { return data; } set { data = value; } }

	public int Count { get { return items.Count; } }

	public IUIListObject GetItem(int index) { return index >= 0 && index < items.Count ? items[index] : null; }

	public IUIListObject SelectedItem
	{
		get { return selectedItem; }
		set
		{
			if (selectedItem != null) selectedItem.selected = false;
			selectedItem = value;
			if (value != null) value.selected = true;
		}
	}

	public void SetSelectedItem(int index)
	{
		if (index >= 0 && index < items.Count) SelectedItem = items[index];
	}

	/// <summary>0 is the top of the list, 1 the bottom.</summary>
	public float ScrollPosition { get { return scrollPos; } set { scrollPos = Mathf.Clamp01(value); } }

	public void ScrollListTo(float pos) { ScrollPosition = pos; }

	public void AddItem(IUIListObject item) { InsertItem(item, items.Count); }

	public void AddItem(GameObject itemGO)
	{
		IUIListObject item = itemGO.GetComponent<IUIListObject>();
		if (item == null)
		{
			Debug.LogError(name + ": " + itemGO.name + " is no list item.");
			return;
		}
		AddItem(item);
	}

	public void InsertItem(IUIListObject item, int position)
	{
		items.Remove(item);
		position = Mathf.Clamp(position, 0, items.Count);
		items.Insert(position, item);
		item.SetList(this);
		item.transform.parent = transform;
		RepositionItems();
	}

	/// <summary>Makes an item from the prefab with the text, adds it at the end and returns it.</summary>
	public IUIListObject CreateItem(GameObject prefab, string text)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		IUIListObject item = go.GetComponent<IUIListObject>();
		if (item == null)
		{
			Debug.LogError(name + ": " + prefab.name + " is no list item.");
			return null;
		}
		item.Text = text;
		AddItem(item);
		return item;
	}

	public void RemoveItem(int index, bool destroy)
	{
		if (index < 0 || index >= items.Count) return;
		IUIListObject item = items[index];
		items.RemoveAt(index);
		if (ReferenceEquals(item, selectedItem)) SelectedItem = null;
		item.SetList(null);
		if (destroy) Object.Destroy(item.gameObject);
		else item.transform.parent = null;
		RepositionItems();
	}

	public void RemoveItem(IUIListObject item, bool destroy) { RemoveItem(items.IndexOf(item), destroy); }

	public void ClearList(bool destroy)
	{
		while (items.Count > 0) RemoveItem(items.Count - 1, destroy);
		scrollPos = 0f;
	}

	/// <summary>Numbers the items in order and stacks them from the top, each below the one before.</summary>
	public void RepositionItems()
	{
		float y = 0f;
		for (int i = 0; i < items.Count; i++)
		{
			IUIListObject item = items[i];
			item.Index = i;
			Vector3 p = item.transform.localPosition;
			item.transform.localPosition = new Vector3(p.x, y - item.TopLeftEdge.y, p.z);
			y -= item.TopLeftEdge.y - item.BottomRightEdge.y + itemSpacing;
		}
	}

	public void AddInputDelegate(EZInputDelegate del) { inputDelegate += del; }
	public void RemoveInputDelegate(EZInputDelegate del) { inputDelegate -= del; }
	public void AddValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate += del; }
	public void RemoveValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate -= del; }

	/// <summary>Pointer input on the list (items pass theirs on): it reaches the input delegates.</summary>
	public void OnInput(ref POINTER_INFO ptr)
	{
		if (ptr.targetObj == null) ptr.targetObj = this;
		if (inputDelegate != null) inputDelegate(ref ptr);
	}

	public void OnInput(POINTER_INFO ptr) { OnInput(ref ptr); }

	/// <summary>The player picked an item: when the selection changes, the delegates and methodToInvoke run.</summary>
	internal void SelectByInput(IUIListObject item)
	{
		if (ReferenceEquals(item, selectedItem)) return;
		SelectedItem = item;
		if (changeDelegate != null) changeDelegate(this);
		if (scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke)
			&& !Engine.Invoke(scriptWithMethodToInvoke, methodToInvoke, null))
			Debug.LogWarning(name + ": " + scriptWithMethodToInvoke.GetType().Name + " has no method " + methodToInvoke);
	}
}
