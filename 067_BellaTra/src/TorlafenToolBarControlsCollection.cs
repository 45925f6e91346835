/*
 * Keeps the ordered list of buttons for one toolbar and lays them out end to end along its dock
 * direction. Adding a button places it after the current last one, makes it a child of the
 * toolbar, and hooks the toolbar and this collection to its click, press and size-change
 * delegates. Removing a button reverses this and repacks the rest. Every layout pass ends with
 * toolbar.ArrangeSizes, which uses ButtonsLength to size the user panel.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra;

public class AlfaToolBarControlsCollection
{
    private bool orientationHorizontal;
    /// <summary>
    /// List order is layout order, and ButtonsLength reads only the last element.
    /// </summary>
    private ArrayList array;
    private AlfaToolBar toolbar;
    public AlfaToolBarControlsCollection(AlfaToolBar aToolbar)
    {
        orientationHorizontal = true;
        array = new ArrayList();
        toolbar = aToolbar;
    }
    public AlfaToolBarButton this[int index] => (AlfaToolBarButton)array[index];
    public int Count => array.Count;
    internal bool OrientationHorizontal
    {
        set
        {
            if (orientationHorizontal == value)
            {
                return;
            }
            orientationHorizontal = value;
            // Each button gets the new orientation before sizes are reset and positions
            // recomputed.
            for (int i = 0; i < array.Count; i++)
            {
                ((AlfaToolBarButton)array[i]).OrientationHorizontal = value;
            }
            ResetButtonSizes();
        }
        get
        { return orientationHorizontal; }
    }
    public void Add(AlfaToolBarButton aButton)
    {
        Add(aButton, 0);
    }
    public void Add(AlfaToolBarButton aButton, int aDimension)
    {
        // The location is taken from the current last button before this one is appended; the
        // 1-pixel offset across the bar matches the toolbar's thickness of dimension plus 2.
        int btnsLen = ButtonsLength();
        if ((toolbar.Dock == DockStyle.Left) || (toolbar.Dock == DockStyle.Right))
        {
            aButton.Location = new System.Drawing.Point(1, btnsLen);
        }
        else
        {
            aButton.Location = new System.Drawing.Point(btnsLen, 1);
        }
        aButton.ButtonDimension = aDimension;
        array.Add(aButton);
        toolbar.Controls.Add(aButton);
        aButton.ToolBar = toolbar;
        aButton.OrientationHorizontal = orientationHorizontal;
        aButton.SetButtonSize();
        // Delegates are combined, so handlers already on the button stay attached.
        aButton.ButtonClicked = aButton.ButtonClicked + new System.EventHandler(toolbar.ButtonClicked);
        aButton.ButtonDowned = aButton.ButtonDowned + new System.EventHandler(toolbar.ButtonDowned);
        aButton.ButtonSizeChanged = aButton.ButtonSizeChanged + new System.EventHandler(this.ButtonSizeChanged);
        toolbar.ArrangeSizes();
    }
    public void Remove(AlfaToolBarButton aButton)
    {
        aButton.ToolBar = null;
        // Subtraction removes an equal delegate (same target and method), so a fresh instance
        // undoes the one added in Add.
        aButton.ButtonClicked = aButton.ButtonClicked - new System.EventHandler(toolbar.ButtonClicked);
        aButton.ButtonDowned = aButton.ButtonDowned - new System.EventHandler(toolbar.ButtonDowned);
        aButton.ButtonSizeChanged = aButton.ButtonSizeChanged - new System.EventHandler(this.ButtonSizeChanged);
        array.Remove(aButton);
        toolbar.Controls.Remove(aButton);
        RecalculateButtonsLocation();
    }
    public void RemoveAt(int aPos)
    {
        // An out-of-range aPos throws from the ArrayList indexer before anything is detached.
        var toolBarButton = (AlfaToolBarButton)array[aPos];
        this.Remove(toolBarButton);
    }
    internal void ButtonSizeChanged(object sender, System.EventArgs e)
    {
        RecalculateButtonsLocation();
    }
    private void RecalculateButtonsLocation()
    {
        // Walks the buttons in order, and each one starts where the previous ended. Example:
        // widths 24, 30 and 24 give X positions 0, 24 and 54, and btnsLen ends at 78.
        int btnsLen = 0;
        if ((toolbar.Dock == DockStyle.Left) || (toolbar.Dock == DockStyle.Right))
        {
            for (int i = 0; i < array.Count; i++)
            {
                var btn = (AlfaToolBarButton)array[i];
                var loc = btn.Location;
                // A button is moved only when its offset differs, which avoids needless
                // relocation.
                if (loc.Y != btnsLen)
                {
                    btn.Location = new System.Drawing.Point(1, btnsLen);
                }
                btnsLen = btnsLen + btn.Size.Height;
            }
        }
        else
        {
            for (int i = 0; i < array.Count; i++)
            {
                var btn = (AlfaToolBarButton)array[i];
                if (btn.Location.X != btnsLen)
                {
                    btn.Location = new System.Drawing.Point(btnsLen, 1);
                }
                btnsLen = btnsLen + btn.Size.Width;
            }
        }
        toolbar.ArrangeSizes();
    }
    public void RefreshButtons()
    {
        for (int i = 0; i < array.Count; i++)
        {
            ((AlfaToolBarButton)array[i]).Refresh();
        }
    }

    public void ResetButtonSizes()
    {
        for (int i = 0; i < array.Count; i++)
        {
            ((AlfaToolBarButton)array[i]).SetButtonSize();
        }
        RecalculateButtonsLocation();
    }
    public int ButtonsLength()
    {
        // An empty collection has length 0; otherwise the length is the far edge of the last
        // button, for example X 54 plus width 24 gives 78.
        if (Count == 0)
        {
            return 0;
        }
        var rect = ((AlfaToolBarButton)array[array.Count - 1]).Bounds;
        if ((toolbar.Dock == DockStyle.Left) || (toolbar.Dock == DockStyle.Right))
        {
            return rect.Y + rect.Height;
        }
        return rect.X + rect.Width;
    }
}
