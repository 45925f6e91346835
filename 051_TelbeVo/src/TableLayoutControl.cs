/*
 * Renders a container control as an HTML table inside a div that is marked as a script object.
 * CreateContent reads the grid from an AlfaTableLayout and writes one row per layout row, placing
 * each child control in a td with its span. When bInsertScript is true, a TableControl creation
 * script is emitted before the layout and an optional focus script after it. The shared tabIndex
 * counter is advanced through the optional export toolbar and through every child.
 */
using System;
using System.Text;

using QuanoLix;
using PrideRen;

namespace TelbeVo
{
    /// <summary>
    /// Table layout
    /// </summary>
    public class TableLayoutControl : GenericControl
    {
        private AlfaControl control = null; //< controls 
        /// <summary>
        /// Generated in the constructor and used both as the var_name attribute and as the script
        /// variable, so client code can reach the object from the div.
        /// </summary>
        private string varName = ""; //< name of variable for javascript
        /// <summary>
        /// Quoted into scripts when set; while null, the creation script passes a null literal and
        /// no focus script is emitted.
        /// </summary>
        private string focusItem = null; //< the item to be focused on

        /// <summary>
        /// Constructor
        /// </summary>
        public TableLayoutControl(IContentProvider anOwner, AlfaControl aControl)
            : base(anOwner, "div")
        {
            control = aControl;
            AddClass("jsobj");
            AddClass("table_control");
            if(!control.ControlDef.IgnoreGUISchemeCommonContainerSkin)
                Attributes["use_common_skin"] = "true";
            Style["border"] = "0px";
            varName = "CP_" + QuanoLix.AlfaGuid.New();
            Attributes["var_name"] = varName;
            ID = control.Id;
        }

        /// <summary>
        /// Adds embedded scripts
        /// </summary>
        protected void AddEmbededScripts()
        {
            StringBuilder objSB = new StringBuilder();

            string strScript = "";

            string locFocusItem = "null";
            if (focusItem != null)
                locFocusItem = "'" + focusItem + "'";
            strScript = string.Format("{0} = new TableControl(\"{0}\", \"{1}\", \"{2}\", {3});", varName, control.Id, ID, locFocusItem);
            objSB.AppendLine(strScript);
            owner.AddContentObject("", null, objSB.ToString());
        }

        /// <summary>
        /// Adds embedded scripts
        /// </summary>
        protected void AddFocusScripts()
        {
            if (focusItem != null)
            {
                StringBuilder objSB = new StringBuilder();
                string strScript = "";
                strScript = string.Format("{0}.SetFocusItem('{1}');", varName, focusItem);
                objSB.AppendLine(strScript);
                owner.AddContentObject("", null, objSB.ToString());
            }
        }

        public override void CreateContent(bool bInsertScript)
        {
            // The creation script is added to the owner before any child is built, so it comes
            // ahead of anything the children add.
            if (bInsertScript) // if 1st call of createcontrol, add control's embedded scripts
                AddEmbededScripts();
            AlfaTableLayout objTL = new AlfaTableLayout(control);
            objTL.Init();
            // Children go into the div itself unless the export bar is shown; in that case a panel
            // container div receives both the toolbar and the table.
            GenericControl objPanelContainer = this;
            // Create PO toolbar
            if (AlfaPresentationExportBar.IsExportBarVisible(control))
            {
                objPanelContainer = CreatePanelContainerDiv();
                POToolBar objPOToolBar = new POToolBar(owner, control.ToolBarOwner);
                // The toolbar takes the next tab index. After it builds its content, its final
                // index is copied back, so later cells continue numbering from there.
                objPOToolBar.TabIndex = tabIndex++;
                objPOToolBar.CreateContent(true);
                objPOToolBar.AddClass("po_toolbar_presobj");
                objPOToolBar.AddClass("panel_exportbar");
                tabIndex = objPOToolBar.TabIndex;
                objPanelContainer.Controls.Add(objPOToolBar);
            }
            // Set background etc
            if (!control.ControlDef.IgnoreGUISchemeCommonContainerSkin)
            {
                SetStyleFromControl(control);
            }
            // Create table
            if (objTL.Size.Width > 0 && objTL.Size.Height > 0)
            {
                GenericControl objTable = objPanelContainer.CreateControl("table");
                objTable.ClassName = "tc_table";

                // Integer division: a width of 3 gives 33% per column, 99% in total; a width of 7
                // gives 14%.
                int nWidth = 100 / objTL.Size.Width;
                for (int i = 0; i < objTL.Size.Width; i++)
                {
                    GenericControl objColumn = objTable.CreateControl("col");
                    objColumn.Attributes["width"] = nWidth.ToString() + "%";
                }
                for (int i = 0; i < objTL.Size.Height; i++)
                {
                    GenericControl objRow = new GenericControl(owner, "tr");
                    objTable.Controls.Add(objRow);
                    AlfaControlStyle objLastCellStyle = null;
                    GenericControl objLastCtrl = null;
                    for (int j = 0; j < objTL.Size.Width; j++)
                    {
                        AlfaTableCell objTC = objTL.GetCell(j, i); // Fetch the cell
                        if (objTC.Item == null)
                        {
                            objRow.CreateControl("td");
                        }
                        else if (objTC.IsItemBase)
                        {
                            AlfaControl anItem = (AlfaControl)objTC.Item;
                            objLastCtrl = CreateControlInCell(objRow, anItem); //Create item
                            if (!control.ControlDef.IgnoreGUISchemeCommonContainerSkin)
                            {
                                objLastCellStyle = GetStyleToApply(anItem);
                                // Each item cell is first padded as a non-last cell, so its right
                                // margin is left out.
                                SetCellPaddingForGUISchemeContEl(objLastCtrl, objLastCellStyle, false);
                            }
                        }
                    }
                    // After the row, the last skinned item cell is padded again with bLastCell
                    // true, which adds its right margin. A row with no skinned item leaves this
                    // null, and the step is skipped.
                    if (objLastCellStyle != null)
                        SetCellPaddingForGUISchemeContEl(objLastCtrl, objLastCellStyle, true);
                }
            }
            if (bInsertScript)
                AddFocusScripts();
        }

        #region Internals

        /// <summary>
        /// Builds one td for a child: span attributes, then borders and colors unless the child
        /// uses the common skin, then the child's control and type-specific styles. It returns the
        /// td, not the child control.
        /// </summary>
        private GenericControl CreateControlInCell(GenericControl tr, AlfaControl aCtrl)
        {
            GenericControl objTD = tr.CreateControl("td");
            objTD.ClassName = "tc_td";
            objTD.Attributes["colspan"] = aCtrl.ColSpan.ToString();
            objTD.Attributes["rowspan"] = aCtrl.RowSpan.ToString();
            if (!IsGUISchemeCommonContainerElement(aCtrl))
            {
                objTD.SetBordersFromControl(aCtrl);
                objTD.SetColorsFromControl(aCtrl);
            }

            objTD.SetTextAlignmentFromControl(aCtrl);

            // The counter is advanced before creation and passed by ref, so
            // ViewPanel.CreateControl may move it further for the child.
            tabIndex++;

            GenericControl objCtrl = ViewPanel.CreateControl(owner, aCtrl, true, ref tabIndex);

            if (objCtrl != null)
            {
                objTD.Controls.Add(objCtrl);

                // Skinned children get the full control style on the control itself, because their
                // td skipped the borders and colors above.
                if (!IsGUISchemeCommonContainerElement(aCtrl))
                    objCtrl.SetPaddingFromControl(aCtrl, true);
                else
                    objCtrl.SetFullControlStyle(aCtrl, false, true);

                switch (aCtrl.Type)
                {
                    case "Panel":
                        objTD.Style["padding"] = "0px";
                        objCtrl.Style["position"] = "relative";
                        objCtrl.Style["height"] = aCtrl.Height.ToString() + "px";
                        objCtrl.Style["overflow"] = "visible";
                        break;
                    case "WidgetText":
                    case "StaticText":
                        if (aCtrl.SubType == "Anchor")
                            objTD.AddClass("tc_anchor_td");
                        else
                            objTD.AddClass("tc_static_td");
                        break;
                    case "ValueControl":
                        objCtrl.AddClass("vc_intable");
                        break;
                    case "Icon":
                        objTD.Style["vertical-align"] = "middle";
                        break;
                    case "Presentation":
                        // Padding is zeroed here only when the container ignores the common skin.
                        // Otherwise CreateContent later sets the padding through
                        // SetCellPaddingForGUISchemeContEl.
                        if (control.ControlDef.IgnoreGUISchemeCommonContainerSkin)
                            objTD.Style["padding"] = "0px";
                        objTD.Style["overflow"] = "hidden";
                        objTD.Style["vertical-align"] = "top";
                        objTD.Style["background-color"] = "transparent";
                        objCtrl.Style["position"] = "relative";
                        objCtrl.Style["border"] = "0px";
                        objCtrl.Style["height"] = aCtrl.Height.ToString() + "px";
                        objCtrl.Style["width"] = "100%";
                        break;
                    case "GroupBox":
                        if(!control.ControlDef.IgnoreGUISchemeCommonContainerSkin)
                            objTD.Style["padding"] = "0px 22px 0px 0px";
                        break;
                }
            }
            return objTD;
        }

        /// <summary>
        /// True only when this container uses the common skin and AlfaControlDef allows that skin
        /// for the child's type.
        /// </summary>
        private bool IsGUISchemeCommonContainerElement(AlfaControl aCtrl)
        {
            return !control.ControlDef.IgnoreGUISchemeCommonContainerSkin && AlfaControlDef.CanUseGUISchemeCommonContainerSkin(aCtrl.Type);
        }

        /// <summary>
        /// Left padding is the left margin. Right padding adds the right margin (last cell only),
        /// any positive shadow X offset, the spread and the blur radius.
        /// </summary>
        private void SetCellPaddingForGUISchemeContEl(GenericControl td, AlfaControlStyle style, bool bLastCell)
        {
            string sLeft = style.Margin.Left.ToString();
            int iRight = bLastCell ? style.Margin.Right : 0;
            string sRight= (iRight + Math.Max(0, style.BoxShadow.XOffset) + style.BoxShadow.Spread + style.BoxShadow.BlurRadius).ToString();
            // Example with top 2, right 6, bottom 5, left 4, shadow XOffset -2, spread 1 and blur
            // 3, on the last cell: right = 6+0+1+3 = 10. That gives 2px 10px 5px 4px, or 2px 4px
            // 5px 10px when the owner is RTL.
            td.Style["padding"] = String.Format("{0}px {1}px {2}px {3}px !important", style.Margin.Top, owner.IsRTL ? sLeft:sRight, style.Margin.Bottom, owner.IsRTL  ? sRight:sLeft);
        }
        #endregion
    }
}
