/*
 * Acts as a tab button that can sit in a scroll list. It passes its input to the owning list. On a
 * tap while its value is set, it selects itself in that list, stops its status icon animation and
 * reports its identifier to a callback. SetupTab supplies the identifier and callback, and SetList
 * supplies the list. The interface members only expose base-class state.
 */
using System;

using UnityEngine;

public class SDUIListTabButton : UIPanelTab, IUIObject, IUIListObject, IEZDragDrop
{
    public delegate void OnClickCall(string id);
    public Vector2 margins;

    private UIScrollList list;
	
	protected Rect3D clientClippingRect;
	
	protected Vector2 marginTopLeft;
	protected Vector2 marginBottomRight;

    private PackedSprite status_icon;

    private OnClickCall OnTabClickCall;
    private string ident;

    public void SetupTab(string ident, OnClickCall callback)
    {
        this.ident = ident;
        this.OnTabClickCall = callback;
    }

    public void Flicker(bool flicker, bool forced)
    {
        if (status_icon)
        {
            // The icon animates only when flicker is asked for and the tab is unselected, or when
            // forced; otherwise it stops.
            if ((flicker && !Value) || forced)
                status_icon.PlayAnim(0);
            else
                status_icon.StopAnim();
        }
    }

    public override void Start()
    {
        if (spriteText == null)
        {
            Text = " ";
            Text = string.Empty;
        }

        base.Start();
        // This needs a child named status with a PackedSprite; without that child, this line
        // throws.
        status_icon = transform.FindChild("status").GetComponent<PackedSprite>();
    }

    public override void OnInput(ref POINTER_INFO ptr)
    {
        if (list != null)
        {
            // The list receives each input before base handling runs.
            list.OnInput(ptr);
        }

        base.OnInput(ref ptr);

        // Value is read after base.OnInput has processed this same input.
        if (Value && ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            if (list != null)
            {
                list.SelectedItem = this;
            }

            Flicker(false, false);

            if (OnTabClickCall != null)
                OnTabClickCall(ident);
        }
    }

    protected bool m_selected = false;

    public bool selected
    {   
        get { return m_selected; }
        set { m_selected = value;}
    }

    public SpriteText TextObj
    {
        get { return spriteText; }
    }

    protected int m_index;
    public int Index
    {
        get { return m_index; }
        set { m_index = value; }
    }

    public bool IsContainer() { return false;}
    public void SetList(UIScrollList c) { list = c;}
    public UIScrollList GetScrollList() { return list;}

    Vector2 IUIListObject.TopLeftEdge
    {
        get { return TopLeftEdge; }
    }
    Vector2 IUIListObject.BottomRightEdge
    {
        get { return BottomRightEdge; }
    }
    bool IUIListObject.Managed
    {  
        get { return Managed; }
    }
    void IUIListObject.UpdateCamera()
    { 
        UpdateCamera();
    }
}
