/*
 * Builds server-side HTML control trees for three UI pieces. The first is a modal find dialog for
 * explorer nodes, prefilled from the ExpandManager's current search settings, that registers a
 * matching client script object. The second is a floating group box that places a control's
 * children inside a content div, either docked or undocked. The third is a flow panel that renders
 * its sorted children floated left, wrapping some of them in a header with caption, optional
 * navigation link, and expand/collapse and filter icons. Tab indices come from the shared tabIndex
 * field as controls are created, so creation order sets keyboard order.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
   public class FindExplorerNodeForm : ModalDialogForm
   {
      /// <summary>
      /// Defaults to empty. Set once in the constructor and reused in the element ID and the client
      /// script arguments.
      /// </summary>
      private string poID = "";

      /// <summary>
      /// With aPOId "42", ID becomes "FindExplorerForm_42". varName gets the same string, so the
      /// client-side variable created in AddEmbededScripts is named after the element ID.
      /// </summary>
      public FindExplorerNodeForm(IContentProvider anOwner, string aPOId)
         : base(anOwner)
      {
         poID = aPOId;
         ID = "FindExplorerForm_" + poID;
         AddClass("fenf_marker");
         varName = ID;
      }

      protected override System.Drawing.Size GetFrameSize()
      {
         // The 400px input plus its 4px margins fits inside this fixed 450px width.
         return new System.Drawing.Size(450, 200);
      }

      /// <summary>
      /// Each floated element is followed by a clear div so the next one starts on a new row. Tab
      /// indices go in order to the text input, Match Case and Find Whole Word Only, continuing
      /// from the dialog's current tabIndex.
      /// </summary>
      public override void CreateDlgViewControls(GenericControl aViewDiv)
      {
         SetDlgCaption(Tr.Translate("Find Explorer Node"));

         GenericControl findLabel = aViewDiv.CreateControl("span");
         findLabel.Style["display"] = "inline-block";
         findLabel.Style["float"] = "left";
         findLabel.Style["margin"] = "4px";
         findLabel.InnerText = Tr.Translate("Find What:");
         aViewDiv.Controls.Add(GenericControl.CreateClearDiv());

         GenericControl inField = aViewDiv.CreateControl("input");
         inField.ClassName = "findwhat fcs";
         inField.Style["display"] = "inline-block";
         inField.Style["float"] = "left";
         inField.Style["margin"] = "4px";
         inField.Style["width"] = "400px";
         inField.SetTabIndexAttribute(this.tabIndex++);
         // The value attribute is only written when a pattern exists, and invalid XML characters
         // are stripped before it goes into the markup.
         if (!String.IsNullOrEmpty(Owner.App.ModelSource.ExpandManager.SearchPattern))
            inField.Attributes["value"] = Owner.App.ModelSource.ExpandManager.SearchPattern.CleanInvalidXmlChars();

         aViewDiv.Controls.Add(GenericControl.CreateClearDiv());

         GenericControl checkBoxField = aViewDiv.CreateControl("input");
         checkBoxField.ClassName = "findcase fcs";
         checkBoxField.Style["display"] = "inline-block";
         checkBoxField.Style["float"] = "left";
         checkBoxField.Style["margin"] = "4px";
         checkBoxField.Attributes["type"] = "checkbox";
         checkBoxField.InnerText = Tr.Translate("Match Case");
         checkBoxField.SetTabIndexAttribute(this.tabIndex++);
         // The checked attribute is added only when the stored option is true; in HTML any checked
         // value checks the box, so omitting it is the only way to leave it clear.
         if (Owner.App.ModelSource.ExpandManager.SearchMatchCase)
            checkBoxField.Attributes["checked"] = "true";
         aViewDiv.Controls.Add(GenericControl.CreateClearDiv());

         checkBoxField = aViewDiv.CreateControl("input");
         checkBoxField.ClassName = "findword fcs";
         checkBoxField.Style["display"] = "inline-block";
         checkBoxField.Style["float"] = "left";
         checkBoxField.Style["margin"] = "4px";
         checkBoxField.Attributes["type"] = "checkbox";
         checkBoxField.InnerText = Tr.Translate("Find Whole Word Only");
         checkBoxField.SetTabIndexAttribute(this.tabIndex++);
         if (Owner.App.ModelSource.ExpandManager.SearchWordOnly)
            checkBoxField.Attributes["checked"] = "true";
         aViewDiv.Controls.Add(GenericControl.CreateClearDiv());

         GenericControl lblField = aViewDiv.CreateControl("div");
         lblField.ClassName = "error_label";
         lblField.Style["display"] = "inline-block";
         lblField.Style["float"] = "left";
         lblField.Style["margin"] = "4px";

         aViewDiv.Controls.Add(GenericControl.CreateClearDiv());
      }

      public override void CreateFooterControls(GenericControl aFooter)
      {
         // Close maps to the cancel result and Find Next to the OK result; only Find Next gets the
         // primary style.
         CreateButton(aFooter, DlgResCancel, Tr.Translate("Close"));
         WebButton btnOk = CreateButton(aFooter, DlgResOk, Tr.Translate("Find Next"));
         btnOk.SetPrimaryStyle();
      }

      protected override void AddEmbededScripts()
      {
         // For varName "FindExplorerForm_42" this emits: FindExplorerForm_42 = new
         // FindExplorerNodeForm("FindExplorerForm_42", "FindExplorerForm_42", "42"); followed by a
         // newline.
         string embedScript = String.Format("{0} = new FindExplorerNodeForm(\"{0}\", \"{1}\", \"{2}\");", varName, ID, poID) + Environment.NewLine;
         owner.AddContentObject("", null, embedScript);
      }
   }
   public class FloatingGroupBoxBase : GenericControl
   {
      public FloatingGroupBoxBase(IContentProvider anOwner)
         : base(anOwner, "div")
      { }

      /// <summary>
      /// For a control with Id "ctl7" this returns "ctl7_agcnt". FloatingGroupBox uses it as its
      /// content div ID, and FlowPanelControl passes the same value as cont_id to the toggle icon,
      /// so both sides must keep this format.
      /// </summary>
      public static string GetContDivId(AlfaControl aCtrl)
      {
         return aCtrl.Id + "_agcnt";
      }
   }
   public class FloatingGroupBox : FloatingGroupBoxBase
   {
      protected AlfaControl alfaControl = null;
      protected GenericControl contentDiv = null;

      /// <summary>
      /// The box takes the control's Id as its element ID and its Width and Height as fixed pixel
      /// sizes.
      /// </summary>
      public FloatingGroupBox(IContentProvider anOwner, AlfaControl aControl)
         : base(anOwner)
      {
         alfaControl = aControl;
         this.ID = alfaControl.Id;
         AddClass("float_groupbox");
         Style["width"] = alfaControl.Width + "px";
         Style["height"] = alfaControl.Height + "px";
      }

      /// <summary>
      /// Adds an optional caption, then a content div, then lays out the children. The children are
      /// split into docked and undocked groups, and the layout check decides which placement helper
      /// runs.
      /// </summary>
      public void CreateContent()
      {
         GenericControl caption = null;
         if (!String.IsNullOrEmpty(alfaControl.Caption))
         {
            caption = CreateControl("span");
            caption.InnerText = alfaControl.Caption.CleanInvalidXmlChars();
            if (owner.UseAria)
            {
               caption.SetTabIndexAttribute(this.tabIndex++);
               caption.AddClass(FocusMarkerClass);
               caption.Attributes["aria-label"] = caption.InnerText;
            }
            Controls.Add(GenericControl.CreateClearDiv());
         }
         // Runs only when a caption span was created above; the caption is tagged with an empty
         // lgnd attribute.
         if (caption != null)
         {
            caption.Attributes["lgnd"] = "";
            Controls.Add(GenericControl.CreateClearDiv());
         }
         contentDiv = CreateControl("div");
         contentDiv.Attributes["agcnt"] = "";
         contentDiv.ID = FloatingGroupBoxBase.GetContDivId(alfaControl);
         // Copies the children into an AlfaControlArray sized to their count so the docking
         // helpers can split it.
         AlfaControlArray ctrls = new AlfaControlArray(alfaControl.Controls.Count);
         ctrls.Set(alfaControl.Controls);
         AlfaControlArray dockCtrls = ViewDockingManager.GetDockControls(ctrls);
         AlfaControlArray noDockCtrls = ViewDockingManager.GetNoDockControls(ctrls);
         // Both groups are submitted before CheckDockingLayout runs.
         ViewPanel.SubmitMasters(alfaControl.View, dockCtrls);
         ViewPanel.SubmitMasters(alfaControl.View, noDockCtrls);
         // A null result means the layout is valid; otherwise items 0 and 1 of the list are passed
         // to the message helper. An invalid layout takes priority over placement. With no docked
         // controls the undocked ones are added; otherwise only the docked array is passed on.
         List<AlfaControlArray> invalidLayout = ViewPanel.CheckDockingLayout(dockCtrls, noDockCtrls);
         if (invalidLayout != null)
         {
            ViewPanel.SetInvalidDockingMessage(this, alfaControl.View, invalidLayout[0], invalidLayout[1]);
         }
         else if (dockCtrls.Count == 0)
         {
            PanelControl.AddUndockedControls(this, contentDiv, noDockCtrls);
         }
         else
         {
            PanelControl.AddDockedControls(this, alfaControl, contentDiv, dockCtrls);
         }
      }
   }
   public class FlowPanelControl : GenericControl
   {
      /// <summary>
      /// Configuration type key for stored wrapper expand state, wrapper and content class names,
      /// and the gallery icon used for inline navigation.
      /// </summary>
      public const string PresWrapperExpandCollapseStateConfType = "PRESWRAPPEREXPANDCOLLAPSESTATECONF";
      public const string PresObjWrapperClassName = "flow_panel_wrapper";
      public const string PresObjContObjClassName = "flow_panel_cont_obj";
      public const string NavImageName = "POFullView";
      private AlfaControl control = null;

      public FlowPanelControl(IContentProvider anOwner, AlfaControl aControl)
         : base(anOwner, "div")
      {
         control = aControl;
         ClassName = "jsobj flow_panel_control";
         ID = control.Id;
         SetStyleFromControl(control);
      }

      /// <summary>
      /// A control named "Sales" in view "Main" gives "Sales_Main", so the same control name in
      /// different views keeps separate expand state.
      /// </summary>
      public static string GetObjectNameForConfiguration(AlfaControl aCtrl)
      {
         return aCtrl.Name + "_" + aCtrl.View.Name;
      }

      public static string GetPresWrapperToggleExpandIcon(bool bExpanded)
      {
         // The icon shows the action available: an expanded wrapper gets the collapse icon and a
         // collapsed one gets the expand icon.
         return AlfaRunTimeEnv.GetGalleryIconFullPath(bExpanded ? "POCollapse" : "POExpand", AlfaIconType.Small);
      }

      public static string GetGlobalScript()
      {
         // Sets two View prototype fields holding the expanded and collapsed icon paths, one
         // statement per line.
         String rv = "View.prototype.flowPanelObjWrapperExpanded = '" + GetPresWrapperToggleExpandIcon(true) + "';" + Environment.NewLine +
                     "View.prototype.flowPanelObjWrapperCollapsed = '" + GetPresWrapperToggleExpandIcon(false) + "';";
         return rv;
      }

      /// <summary>
      /// Children are rendered in sorted order, after an optional export toolbar. Each visible
      /// child is either added directly or wrapped in a captioned header, depending on
      /// MustSetStyleFromControl.
      /// </summary>
      public override void CreateContent(bool bInsertScript = true)
      {
         AlfaControlArray controls = new AlfaControlArray();
         controls.Set(control.Controls);
         controls.Sort();
         GenericControl contParent = this;
         if (AlfaPresentationExportBar.IsExportBarVisible(control) == true)
         {
            POToolBar bar = new POToolBar(owner, control.ToolBarOwner);
            bar.TabIndex = this.tabIndex++;
            bar.CreateContent();
            bar.AddClass("po_toolbar_presobj");
            bar.AddClass("panel_exportbar");
            // The toolbar advanced its own TabIndex while creating its content; copying it back
            // lets the following controls continue after the toolbar's indices.
            tabIndex = bar.TabIndex;
            contParent.Controls.Add(bar);
            contParent.Controls.Add(GenericControl.CreateClearDiv());
         }
         for (int i = 0; i < controls.Count; ++i)
         {
            AlfaControl ctrl = controls[i];
            if (ctrl.Visible == false)
               continue;
            // StaticText or WidgetText controls whose caption is "<clear>" or "<break>" (any
            // letter case) are layout markers, not rendered controls. "<break>" adds a separator
            // div between two clear divs. Markers are skipped before tabIndex is incremented, so
            // they use no tab index.
            if (ctrl.Type.Equals("StaticText") || ctrl.Type.Equals("WidgetText"))
            {
               if (ctrl.Caption.Equals("<clear>", StringComparison.InvariantCultureIgnoreCase))
               {
                  contParent.Controls.Add(GenericControl.CreateClearDiv());
                  continue;
               }
               else if (ctrl.Caption.Equals("<break>", StringComparison.InvariantCultureIgnoreCase))
               {
                  contParent.Controls.Add(GenericControl.CreateClearDiv());
                  GenericControl lineSeparatorDiv = contParent.CreateControl("div");
                  lineSeparatorDiv.ClassName = "line_separator_div";
                  contParent.Controls.Add(GenericControl.CreateClearDiv());
                  continue;
               }
            }
            // One index is reserved here, and CreateControl may advance tabIndex further through
            // the ref. If it returns null the child is skipped, but the reserved index stays used.
            ++tabIndex;
            GenericControl innerCtrl = ViewPanel.CreateControl(owner, ctrl, true, ref tabIndex);
            if (innerCtrl == null)
               continue;
            innerCtrl.Style["position"] = "relative";
            innerCtrl.Style["display"] = "inline-block";
            innerCtrl.AddClass("torlafen_fleft");
            if (ctrl.Type.Equals("Presentation"))
            {
               // Presentations are drawn 2px narrower than their defined width, so Width 300 gives
               // 298px.
               innerCtrl.Style["width"] = (ctrl.Width - 2) + "px";
               innerCtrl.Style["height"] = ctrl.Height + "px";
            }
            else if (ctrl.Type.Equals("Panel"))
            {
               innerCtrl.Style["width"] = ctrl.Width + "px";
               innerCtrl.Style["height"] = ctrl.Height + "px";
               innerCtrl.Style["overflow"] = "hidden";
            }
            else if (ctrl.Type.Equals("TableLayoutPanel"))
            {
               // TableLayoutPanel loses its table_control class and gets only a width, so its
               // height follows its content and overflow stays visible.
               innerCtrl.RemoveClass("table_control");
               innerCtrl.Style["width"] = ctrl.Width + "px";
               innerCtrl.Style["overflow"] = "visible";
            }
            else if (ctrl.Type.Equals("Html"))
            {
               innerCtrl.Style["width"] = ctrl.Width + "px";
               innerCtrl.Style["height"] = ctrl.Height + "px";
               innerCtrl.Style["overflow"] = "hidden";
            }
            // This is a separate if, not part of the chain above. A group box gets a fixed height
            // only when UseHeightAsMaxHeight and AutoSize are both false. AutoSize makes vertical
            // overflow visible, and UseHeightAsMaxHeight sets no height here.
            if (ctrl.Type.Equals("GroupBox"))
            {
               innerCtrl.Style["width"] = ctrl.Width + "px";
               if (ctrl.UseHeightAsMaxHeight == false)
               {
                  if (ctrl.AutoSize == false)
                  {
                     innerCtrl.Style["height"] = ctrl.Height + "px";
                  }
                  else
                  {
                     innerCtrl.Style["overflow-y"] = "visible";
                  }
               }
               // The toggle icon is added only when the created control is a FloatingGroupBoxBase.
               // It targets that box's content div, not the whole box.
               FloatingGroupBoxBase groupBox = innerCtrl as FloatingGroupBoxBase;
               if (groupBox != null)
               {
                  AddToggleExpandIcon(owner, ctrl, groupBox, FloatingGroupBoxBase.GetContDivId(ctrl));
               }
            }
            // Controls that need no wrapper are styled directly and added to the panel. All others
            // get a wrapper div holding a caption header, icons and then the control.
            if (!FlowPanelControl.MustSetStyleFromControl(ctrl))
            {
               GenericControl wrapper = contParent.CreateControl("div");
               wrapper.ClassName = PresObjWrapperClassName;
               wrapper.AddClass("torlafen_fleft");
               wrapper.SetStyleFromControl(ctrl);
               if (!string.IsNullOrEmpty(ctrl.Hint) || !string.IsNullOrEmpty(ctrl.UserHint))
               {
                  // UserHint takes precedence over Hint when both are set.
                  string hint = !string.IsNullOrEmpty(ctrl.UserHint) ? ctrl.UserHint : ctrl.Hint;
                  wrapper.Tooltip = hint.CleanInvalidXmlChars();
               }
               // Margins are copied only when all four sides are non-zero; with margins 5, 5, 5, 0
               // none are applied.
               if (ctrl.Style.Margin.Left != 0 && ctrl.Style.Margin.Top != 0 && ctrl.Style.Margin.Right != 0 && ctrl.Style.Margin.Bottom != 0)
               {
                  wrapper.Style["margin-top"] = ctrl.Style.Margin.Top + "px";
                  wrapper.Style["margin-right"] = ctrl.Style.Margin.Right + "px";
                  wrapper.Style["margin-bottom"] = ctrl.Style.Margin.Bottom + "px";
                  wrapper.Style["margin-left"] = ctrl.Style.Margin.Left + "px";
               }
               innerCtrl.AddClass(PresObjContObjClassName);
               GenericControl caption = wrapper.CreateControl("span");
               caption.Style["margin"] = "4px";
               caption.Style["font-weight"] = "bold";
               caption.AddClass("torlafen_fleft");
               // Inline navigation requires both the control definition flag and a non-empty
               // Source view. Otherwise a plain bold caption is used.
               if (ctrl.ControlDef.InlineNavigation && !String.IsNullOrEmpty(ctrl.Source))
               {
                  caption.ClassName = "vc_cap_nav";
                  GenericControl innerNav = caption.CreateControl("a");
                  innerNav.ID = ctrl.Id + "_nav";
                  innerNav.ClassName = "view_link fcs";
                  innerNav.Style["color"] = System.Drawing.ColorTranslator.ToHtml(owner.GuiScheme.LinkForeColor);
                  innerNav.Attributes["alfaview"] = "";
                  innerNav.InnerText = ctrl.Caption;
                  // A POControl supplies the tab index it reserved for its link, so the link sits
                  // next to the control in tab order. Other controls take the next free index.
                  if (innerCtrl is POControl)
                     innerNav.SetTabIndexAttribute(((POControl)innerCtrl).ReservedTabIndex);
                  else
                     innerNav.SetTabIndexAttribute(this.tabIndex++);
                  AlfaActionInfo nai = new AlfaActionInfo();
                  // An empty local base reference falls back to the view's base reference.
                  if (ctrl.LocalBaseReference.IsEmpty)
                     nai.Reference = ctrl.View.BaseReference;
                  else
                     nai.Reference = ctrl.LocalBaseReference;
                  nai.View = ctrl.Source;
                  // Secondary views pass 1 to the link builder and all others pass 0.
                  int id = 0;
                  if (ctrl.View.IsSecondaryView)
                     id = 1;
                  String navUrl = ControlRenderingHelper.CreateViewNavigationLink(owner, "Application.aspx", nai, id, null);
                  // If no URL is produced, the link keeps an empty alfaview attribute and no
                  // navigation image is added.
                  if (!String.IsNullOrEmpty(navUrl))
                  {
                     innerNav.Attributes["alfaview"] = navUrl;
                     GenericControl imgNav = wrapper.CreateControl("img");
                     // The navigation image gets its own ID derived from the control ID.
                     imgNav.ID = ctrl.Id + "_navimg";
                     imgNav.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(NavImageName, AlfaIconType.Small);
                     imgNav.AddClass("torlafen_fright");
                     imgNav.AddClass("fp_nav_img");
                     imgNav.Attributes["alfaview"] = navUrl;
                  }
               }
               else
               {
                  caption.ClassName = "flpnl_pres_cap";
                  caption.InnerText = ctrl.Caption;
                  if (owner.UseAria)
                  {
                     caption.SetTabIndexAttribute(this.tabIndex++);
                     caption.AddClass(FocusMarkerClass);
                  }
               }
               // Icons go after the caption, then a clear div, and the inner control comes last so
               // it sits below the header row.
               FlowPanelControl.AddToggleExpandIcon(owner, ctrl, wrapper, innerCtrl.ID);
               FlowPanelControl.AddFilterIconIfAny(owner, ctrl, wrapper, innerCtrl.ID);
               wrapper.Controls.Add(GenericControl.CreateClearDiv());
               wrapper.Controls.Add(innerCtrl);
            }
            else
            {
               innerCtrl.SetStyleFromControl(ctrl);
               contParent.Controls.Add(innerCtrl);
            }
         }
         AddEmbededScripts();
      }

      /// <summary>
      /// Adds a filter icon only when the control's presentation object has a non-empty filter
      /// summary. A Plus sign selects FilterActive and any other sign selects FilterValueMissing.
      /// The summary becomes the tooltip. Returns null when no icon is added.
      /// </summary>
      public static GenericControl AddFilterIconIfAny(IContentProvider anOwner, AlfaControl aCtrl, GenericControl aWrapper, string aContId)
      {
         GenericControl imgFilter = null;
         if (aCtrl != null && aCtrl.PresentationObject != null && QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(aCtrl.PresentationObject.CockpitEmbeddedViewFilterSummary.Summary) == false)
         {
            GenericControl imgControl = aWrapper.CreateControl("img");
            string icon = aCtrl.PresentationObject.CockpitEmbeddedViewFilterSummary.Sign == PrideRen.AlfaPresentationObject.CockpitEmbeddedFilteSummaryDef.FilterSign.Plus ? "FilterActive" : "FilterValueMissing";
            imgControl.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(icon, AlfaIconType.Small);
            imgControl.AddClass("torlafen_fright");
            imgControl.AddClass("fp_filter_img");
            imgControl.Attributes["cont_id"] = aContId;
            imgControl.Attributes["po_id"] = aCtrl.Id;
            imgControl.Tooltip = aCtrl.PresentationObject.CockpitEmbeddedViewFilterSummary.Summary;
            imgFilter = imgControl;
         }
         return imgFilter;
      }

      public static GenericControl AddToggleExpandIcon(IContentProvider anOwner, AlfaControl aCtrl, GenericControl aWrapper, String aContId)
      {
         // State is read per user and per control/view name. An empty value means expanded. Any
         // other value goes through Boolean.Parse, which accepts only "true" or "false" (any case)
         // and throws otherwise.
         string sState = anOwner.App.ModelSource.POConfigurationManager.ReadFromDB(anOwner.App.ModelSource.User.Name, GetObjectNameForConfiguration(aCtrl), PresWrapperExpandCollapseStateConfType);
         bool bExpanded = String.IsNullOrEmpty(sState) || Boolean.Parse(sState);
         GenericControl imgExpand = new GenericControl(anOwner, "img");
         // In a group box the icon is inserted first so it comes before the caption. Other
         // wrappers get it appended after their existing content.
         if (aWrapper is FloatingGroupBoxBase)
            aWrapper.Controls.Insert(0, imgExpand);
         else
            aWrapper.Controls.Add(imgExpand);
         imgExpand.Attributes["src"] = GetPresWrapperToggleExpandIcon(bExpanded);
         imgExpand.AddClass("torlafen_fright");
         imgExpand.AddClass("fp_col_exp");
         imgExpand.Attributes["cont_id"] = aContId;
         imgExpand.Attributes["po_id"] = aCtrl.Id;
         // init_collapsed is present only for collapsed wrappers; expanded ones carry no such
         // attribute.
         if (!bExpanded)
            imgExpand.Attributes["init_collapsed"] = "true";
         return imgExpand;
      }

      public static bool IsFlowPanelsChild(AlfaControl aCtrl)
      {
         // Returns true only when the direct parent is an AlfaControl of type FlowPanel; a null
         // control yields false through the null-conditional access.
         AlfaControl parentCtrl = aCtrl?.Parent as AlfaControl;
         if (parentCtrl != null && Equals(parentCtrl.Type, "FlowPanel"))
            return true;
         return false;
      }

      /// <summary>
      /// Returns true only for flow panel children, except a Presentation or TableLayoutPanel with
      /// a non-empty caption. A captioned Presentation in a flow panel therefore returns false and
      /// gets a wrapper, while an uncaptioned one is styled directly.
      /// </summary>
      public static bool MustSetStyleFromControl(AlfaControl aCtrl)
      {
         bool bRes = false;
         if (IsFlowPanelsChild(aCtrl))
         {
            if (!((aCtrl.Type.Equals("Presentation") || aCtrl.Type.Equals("TableLayoutPanel")) && !String.IsNullOrEmpty(aCtrl.Caption)))
               bRes = true;
         }
         return bRes;
      }

      protected void AddEmbededScripts()
      {
         // For ID "fp1" the call string is DoSetUpFlowPanelPresObjects('fp1') on the view's script
         // variable. It is then wrapped in window.setTimeout with a 100 ms delay rather than run
         // inline.
         string embedScript = ViewPanel.JsVarName(control.View) + ".DoSetUpFlowPanelPresObjects('" + ID+ "');";
         embedScript = "window.setTimeout(\"" + embedScript + "\", 100);";
         owner.AddContentObject("", null, embedScript);
      }
   }
}
