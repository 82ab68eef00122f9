// Stand-in for EZ GUI's list items: UIListItem (an item of a UIScrollList: a TAP selects it in its
// list) and UIListItemContainer (an item that holds other controls as children). A game's own item
// may derive from UIListItem; Hide is virtual so such an item can hide what it holds.
using UnityEngine;

public class UIListItem : AutoSpriteControlBase, IUIListObject
{
	UIScrollList list;
	int index;
	bool isSelected;

	public bool selected { get { return isSelected; } set { isSelected = value; } }
	public int Index { get { return index; } set { index = value; } }
	public SpriteText TextObj { get { return spriteText; } }
	public virtual bool IsContainer() { return false; }
	public void SetList(UIScrollList c) { list = c; }
	public UIScrollList GetScrollList() { return list; }

	/// <summary>The player picks this item: it becomes its list's selection, then its own delegates run.</summary>
	protected override void OnTap()
	{
		if (list != null) list.SelectByInput(this);
		Changed();
	}
}

public class UIListItemContainer : UIListItem
{
	public override bool IsContainer() { return true; }
}
