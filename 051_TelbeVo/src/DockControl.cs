/*
 * Lays out side-by-side HTML panels by setting absolute CSS offsets. Callers collect panels in a
 * DockedControlsArry, each tagged as left, right or fill, and DockingSupport.DockControls then
 * gives every panel its pixel position. Left panels stack inward from the left edge and right
 * panels from the right edge, in list order. Each panel's width is added to a running offset for
 * its side, and in right-to-left layouts the two sides are swapped. The fill panel is stretched
 * between the two final offsets, and vertical splitters are added between it and the innermost
 * side panels when requested.
 */
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using System.Globalization;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    //===================================================================
    // Class: TelbeVo.DockedControl    
    //===================================================================    
    internal class DockedControl
    {
	    /// <summary>
	    /// Written as the CSS width of a left or right panel. Fill panels keep 0 because their
	    /// extent comes from their left and right offsets.
	    /// </summary>
	    private int width = 0;
		private VSPanelDocking dock = VSPanelDocking.Left;
		private GenericControl ctrl = null;
		/// <summary>
		/// Set only through the fill constructor. Each flag asks for a splitter on that side of the
		/// fill panel.
		/// </summary>
		private bool bSplitterL = false;
		private bool bSplitterR = false;
		/// <summary>
		/// Handed to the splitter created next to this panel. It stays empty unless one is given.
		/// </summary>
		private string resizeCallback = "";

		internal DockedControl(GenericControl aCtrl, VSPanelDocking aDock, int aWidth, string aResizeCallback)
		{
			ctrl = aCtrl;
			dock = aDock;
			width = aWidth;
			resizeCallback = aResizeCallback;
		}

		internal DockedControl(GenericControl aCtrl, VSPanelDocking aDock, bool bSplitterLeft, bool bSplitterRight) : this(aCtrl, aDock, 0, "")
		{
			bSplitterL = bSplitterLeft;
			bSplitterR = bSplitterRight;
		}

		internal VSPanelDocking Dock
		{
			get { return dock; }
		}

		internal int Width
		{
			get { return width; }
		}

		internal GenericControl Control
		{
			get { return ctrl; }
		}

		internal bool SplitterLeft
		{
			get { return bSplitterL; }
		}

		internal bool SplitterRight
		{
			get { return bSplitterR; }
		}

		internal string ResizeCallback
		{
			get { return resizeCallback; }
		}
	}

    //===================================================================
    // Class: TelbeVo.DockedControlsArry    
    //===================================================================    
    internal class DockedControlsArry : List<DockedControl>
	{
		private IContentProvider owner = null;

        public DockedControlsArry(IContentProvider anOwner)
			: base()
		{
			owner = anOwner;
		}

		internal IContentProvider Owner
		{
			get { return owner; }
		}

        internal void AddDockedControl(GenericControl aCtrl,
            VSPanelDocking aDock, int aWidth, string resizeCallback = "")
        {
            DockedControl ctrl = new DockedControl(aCtrl, aDock, aWidth, resizeCallback);
			Add(ctrl);
		}

		internal void AddFillControl(GenericControl aCtrl, bool bSpletterLeft, bool bSplitterRight)
		{
			DockedControl ctrl = new DockedControl(aCtrl, VSPanelDocking.Fill, bSpletterLeft, bSplitterRight);
			Add(ctrl);
		}
	}

    //===================================================================
    // Class: TelbeVo.DockingSupport    
    //===================================================================    
    public static class DockingSupport
	{
		public const int SplitterWidth = 4;
		/// <summary>
		/// Returns the splitters it created (none, one or two) after adding them to aParent. Every
		/// Control must be an HtmlGenericControl, because all styles are set through that cast.
		/// </summary>
		internal static List<VerticalSplitter> DockControls(GenericControl aParent, DockedControlsArry controls)
		{
			List<VerticalSplitter> retVal = new List<VerticalSplitter>();

			bool bIsRTL = controls.Owner.IsRTL;
			// Holds the fill panel. If several fill entries are present, the last one in the list
			// wins.
			DockedControl fd = null;
            int f = 0;
            int r = 0;
            // The last left and last right panel seen, which are the innermost ones. Splitters can
            // only sit next to these.
            DockedControl fc = null;
			DockedControl rc = null;

			for (int i = 0; i < controls.Count; i++)
			{
				DockedControl ctrl = controls[i];
				if (ctrl.Dock == VSPanelDocking.Fill)
				{
					fd = ctrl;
					continue;
				}
				VSPanelDocking d = ctrl.Dock;
				// In RTL a Left becomes Right and anything else becomes Left. Fill entries never
				// reach this point because of the continue above.
				if (bIsRTL)
				{
					if (d == VSPanelDocking.Left)
						d = VSPanelDocking.Right;
					else
						d = VSPanelDocking.Left;
				}
				switch (d)
				{
					case VSPanelDocking.Left:
						((HtmlGenericControl)ctrl.Control).Style["left"] = f.ToString(CultureInfo.InvariantCulture) + "px";
						((HtmlGenericControl)ctrl.Control).Style["width"] = ctrl.Width.ToString(CultureInfo.InvariantCulture)+ "px";
						// Example: left panels of 200 and 150 get left 0px and left 200px, and f
						// ends at 350.
						f += ctrl.Width;
						fc = ctrl;
						break;
					case VSPanelDocking.Right:
						((HtmlGenericControl)ctrl.Control).Style["right"] = r.ToString(CultureInfo.InvariantCulture) + "px";
						((HtmlGenericControl)ctrl.Control).Style["width"] = ctrl.Width.ToString(CultureInfo.InvariantCulture) + "px";
						r += ctrl.Width;
						rc = ctrl;
						break;
				}
			}

			// With no fill panel, or one with an empty ID, no splitters are made and no fill
			// offsets are written.
			if (fd != null && ((AlfaHtmlControlCommonBase)fd.Control).ID != "")
			{
				// The splitter flags are mirrored in RTL so that they follow the swapped sides.
				bool bSplitterF = bIsRTL ? fd.SplitterRight : fd.SplitterLeft;
				bool bSplitterR = bIsRTL ? fd.SplitterLeft : fd.SplitterRight;

				int splW = 0;
				// A splitter needs a neighbour panel with an ID, because the splitter's own ID and
				// LeftId are derived from it.
				if (bSplitterF && fc != null && ((AlfaHtmlControlCommonBase)fc.Control).ID != "")
				{
					splW = SplitterWidth;
					VerticalSplitter splL = new VerticalSplitter(aParent.Owner);
					retVal.Add(splL);
					((AlfaHtmlControlCommonBase)aParent).Controls.Add(splL);
					((AlfaHtmlControlCommonBase)splL).ID = ((AlfaHtmlControlCommonBase)(fc.Control)).ID + "_splitter";
					// Both panels keep at least 30 pixels during a resize.
					splL.SplitterWidth = SplitterWidth;
					splL.LeftId = ((AlfaHtmlControlCommonBase)(fc.Control)).ID;
					splL.RightId = ((AlfaHtmlControlCommonBase)(fd.Control)).ID;
					splL.LeftMinWidth = 30;
					splL.RightMinWidth = 30;
					splL.LeftDock = VSPanelDocking.Left;
					splL.RightDock = VSPanelDocking.Fill;
					splL.ResizeCallBack = fc.ResizeCallback;
					splL.CreateContent(true);
				}
				((HtmlGenericControl)fd.Control).Style["left"] = (f + splW).ToString(CultureInfo.InvariantCulture) + "px";

				// Example: with f = 350 and a left splitter, the fill got left 354px. splW is
				// reset so that the right offset counts only its own splitter.
				splW = 0;
				if (bSplitterR && rc != null && ((AlfaHtmlControlCommonBase)rc.Control).ID != "")
				{
					splW = SplitterWidth;
					VerticalSplitter splR = new VerticalSplitter(aParent.Owner);
					((AlfaHtmlControlCommonBase)aParent).Controls.Add(splR);
					retVal.Add(splR);
					((AlfaHtmlControlCommonBase)splR).ID = ((AlfaHtmlControlCommonBase)(rc.Control)).ID + "_splitter";
					splR.SplitterWidth = SplitterWidth;
					splR.LeftId = ((AlfaHtmlControlCommonBase)(fd.Control)).ID;
					splR.RightId = ((AlfaHtmlControlCommonBase)(rc.Control)).ID;
					splR.LeftMinWidth = 30;
					splR.RightMinWidth = 30;
					splR.LeftDock = VSPanelDocking.Fill;
					splR.RightDock = VSPanelDocking.Right;
					splR.ResizeCallBack = rc.ResizeCallback;
					splR.CreateContent(true);
				}
				((HtmlGenericControl)fd.Control).Style["right"] = (r + splW).ToString(CultureInfo.InvariantCulture) + "px";

			}
			return retVal;
		}
	}
}
