/*
 * Renders one AlfaView as a tree of HTML controls and registers a client-side View object for it.
 * The constructor chooses the element ID and CSS classes from the view type and mode.
 * CreateContent then stacks optional header, toolbar, caption bar and notch elements at the top.
 * It puts the view's controls into a content div whose top offset is the summed height of those
 * elements, laid out as a stacked, fixed (absolute) or docked layout. The static CreateControl
 * factory maps each AlfaControl type string to a concrete web control and passes a running tab
 * index by reference. PutControlValues goes the other way, reading posted CtrlVal XML elements
 * back into the view's controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;
using System.Web;
using System.Net;
using PrideRen;
using PrideRen.Html;
using System.Xml.Linq;
using QuanoLix.Exceptions;

namespace TelbeVo {
	/// <summary>
	/// A div-based GenericControl for a single AlfaView. Instance state is filled by the
	/// constructor and by CreateContent, then read by the private helpers. The public static
	/// helpers take the content provider as an argument and use no instance fields, so they can be
	/// called without a ViewPanel.
	/// </summary>
	public class ViewPanel : GenericControl {
		/// <summary>
		/// The view being rendered; set once in the constructor and read by every instance helper.
		/// </summary>
		protected AlfaView view = null;
		/// <summary>
		/// Name of the client script variable; equals the view Id (see JsVarName) and is also
		/// written to the var_name attribute.
		/// </summary>
		protected string varName = "";
		/// <summary>
		/// Item id taken from the "itm" URL parameter in CreateContent after CheckForScript;
		/// AddEmbededScripts quotes it into the View constructor call, or passes the literal null
		/// when it is null.
		/// </summary>
		string focusItem = null;
		/// <summary>
		/// Element that receives the laid-out controls. It starts as the panel itself and is
		/// replaced by a child div when CreateContent has rendered any header element, so header
		/// and content do not overlap.
		/// </summary>
		GenericControl contentDiv = null;
		/// <summary>
		/// Cached view type; it drives the element ID choice, whether a header is built, the
		/// lastOnTop script flag and where the customize button goes.
		/// </summary>
		AlfaViewType viewType = AlfaViewType.Workflow;
		/// <summary>
		/// True when the view has a presentation selector; it suppresses the embedded View script
		/// and the header customize button.
		/// </summary>
		bool isSelector = false;
		/// <summary>
		/// Caches the customize button so that repeated CreateCustomizeButtonIfRequired calls
		/// (header, then layout) return the same element instead of adding a second one.
		/// </summary>
		GenericControl cstmBtn = null;

		/// <summary>
		/// Sets up element identity and static attributes only; no child content is built until
		/// CreateContent runs.
		/// </summary>
		public ViewPanel(IContentProvider anOwner, AlfaView aView)
			: base(anOwner, "div") {
			view = aView;
			if (view.IsGuidePageView)
				anOwner.InitPersInfoTopic();
			viewType = view.ViewType;
			if (view.GetPresentationSelector() != null)
				isSelector = true;
			ClassName = "jsobj viewpanel";
			// Cockpit views get the "cockpit" class, but stacked-layout views also receive the
			// height-reduction threshold attribute when the GUI scheme enables automatic height
			// reduction. Invariant culture keeps its text form independent of the server culture.
			if (aView.ObjectViewMode == ObjectViewMode.Cockpit || aView.IsStackedLayout()) {
				if (view.ObjectViewMode == ObjectViewMode.Cockpit)
					AddClass("cockpit");
				if (view.ModelSource.GuiScheme.CockpitContObjsBehaviour.AutomaticallyReduceHeight) {
					Attributes["_r_h_t"] = view.ModelSource.GuiScheme.CockpitContObjsBehaviour.HeightDiffThreshold.ToString(CultureInfo.InvariantCulture);
				}
			}
			// The variable name and the var_name attribute carry the same view Id, which is also
			// the first argument of the View script object.
			varName = JsVarName(view);
			Attributes["var_name"] = varName;
			// Editable views register the inplace-edit mouse handler and ask the owner to prepare
			// edit controls for the class of the view's base reference, looked up by class id in
			// the model source.
			if (ObjectViewInplaceEditHelper.IsViewEditable(aView)) {
				GenericControl.InplaceEditing.AddInplaceEditMouseHandler(owner);
				AlfaClass objClass = aView.ModelSource.FindClassById(aView.BaseReference.ClassId);
				anOwner.GetEditControlsForClass(objClass);
			}
			// Reset to the panel itself; CreateContent swaps in a child div when it renders header
			// elements.
			this.contentDiv = this;
			// ID depends on the view type and, for most types, the presentation manager's modal
			// level. For example, a Workflow view "V1" at modal level 2 becomes "V1_inner_view_2",
			// an Editor at level 1 becomes "editor_view_1", and an unlisted type at level 0 falls
			// through to "outer_view_0". Guide page views always use "_gpview_id" and
			// ExpandDesigner views use the bare view Id.
			if (view.IsGuidePageView)
				this.ID = "_gpview_id";
			else if (this.viewType == AlfaViewType.Wizard || this.viewType == AlfaViewType.Workflow)
				this.ID = aView.Id + "_inner_view_" + owner.PresentationManager.ModalLevel;
			else if (this.viewType == AlfaViewType.Internal)
				this.ID = "inner_view_" + owner.PresentationManager.ModalLevel;
			else if (this.viewType == AlfaViewType.Editor)
				this.ID = "editor_view_" + owner.PresentationManager.ModalLevel;
			else if (this.viewType == AlfaViewType.ExpandDesigner)
				this.ID = aView.Id;
			else this.ID = "outer_view_" + owner.PresentationManager.ModalLevel;
			// Only guide page views copy the view definition's background colour, and only when it
			// is not Color.Empty.
			if (aView.IsGuidePageView && aView.ViewDef.BColor != System.Drawing.Color.Empty)
				Style["background-color"] = ColorTranslator.ToHtml(aView.ViewDef.BColor);
		}

		/// <summary>
		/// Client variable name for a view; it is the view Id unchanged, so two panels for the same
		/// view share one variable name.
		/// </summary>
		public static string JsVarName(AlfaView aView) {
			return aView.Id;
		}

		/// <summary>
		/// Builds one JavaScript statement that assigns a new View(...) to the view's variable. Its
		/// arguments are the variable name, the view Id, the panel ID, the content div ID, the
		/// quoted focus item or null, the lastOnTop flag and the modal level. It reads
		/// contentDiv.ID, so it must run after CreateContent has created the content div; that is
		/// why it is called from the finally block.
		/// </summary>
		protected void AddEmbededScripts() {
			StringBuilder scriptContent = new StringBuilder();
			string viewDef = "";
			string itemStr = "null";
			if (focusItem != null) itemStr = "'" + focusItem + "'";
			string lastOnTopVar = "true";
			// Only SimpleFrame views pass false for the lastOnTop argument; every other view type
			// passes true.
			if (viewType == AlfaViewType.SimpleFrame) { lastOnTopVar = "false"; }
			// Example: variable "V1", panel ID "V1_inner_view_0", a header present and no focus
			// item give V1 = new View("V1", "V1", "V1_inner_view_0", "V1_inner_view_0_content",
			// null, true, 0);
			viewDef = string.Format(CultureInfo.InvariantCulture, "{0} = new View(\"{0}\", \"{1}\", \"{2}\", \"{3}\", {4}, {5}, {6});", varName, this.view.Id, this.ID, this.contentDiv.ID, itemStr, lastOnTopVar, owner.PresentationManager.ModalLevel);
			scriptContent.AppendLine(viewDef);
			// Views that ignore user input get a SetIgnoreInput call right after construction, in
			// the same script block.
			if (view.IgnoreUserInput) scriptContent.AppendLine(varName + ".SetIgnoreInput();");
			// The script is passed to the owner's content objects under an empty name rather than
			// rendered inside this panel.
			owner.AddContentObject("", null, scriptContent.ToString());
		}

		/// <summary>
		/// Builds the panel's children in a fixed order: header, report export toolbar, object
		/// profile toolbar, notch, content div, then the layout of the remaining controls. It ends
		/// with the optional collaboration panel, the embedded script and view.AfterRender.
		/// headerHeight accumulates the pixel height of everything placed above the content div and
		/// becomes that div's top offset.
		/// </summary>
		public override void CreateContent(bool bInsertScript) {

			// In design mode the view is first prepared for view mode before any control is
			// rendered.
			if (owner.App.WebAppMode == AlfaWebAppMode.Design) view.PrepareForViewMode();
			System.Collections.Specialized.NameValueCollection url_params = WebUtils.GetUrlParams(owner.Url);
			// The focus item comes from the owner's URL; CheckForScript is applied before the
			// value is later embedded in the script string.
			focusItem = WebUtils.CheckForScript(url_params["itm"]);
			// Running pixel total of the elements placed above the content. Example: a 27px
			// header, a 38px toolbar and a 31px caption bar sum to 96, so the content div starts
			// at top 96px.
			int headerHeight = 0;
			bool bGotHeader = false;
			// Height of the title header alone; the collaboration panel is positioned from this
			// value rather than from the full header height.
			int headerTitleHeight = 0;
			// Only Wizard, Workflow, Internal and EmbeddedDialog views can have a header; every
			// other type just loses its border.
			if (viewType == AlfaViewType.Wizard || 
				viewType == AlfaViewType.Workflow || 
				viewType == AlfaViewType.Internal || viewType == AlfaViewType.EmbeddedDialog) {
				if (view.HasHeader) {
					headerTitleHeight = CreateHeader();
					headerHeight += headerTitleHeight;
					bGotHeader = true;
				} else {
					// This local hides the cstmBtn field, but CreateCustomizeButtonIfRequired also
					// stores the button in the field, so later calls see it. A returned button
					// reserves a 24px header row.
					GenericControl cstmBtn = CreateCustomizeButtonIfRequired(this, false);
					if (cstmBtn != null) {
						headerHeight += 24;
						bGotHeader = true;
					} else this.Style["border"] = "0px";
				}
			} else {
				this.Style["border"] = "0px";
			}

			// Check if there is a tool bar. If so, change the layout.
			if (view.IsConsoleReportView && view.HasExportButton && view.ExportButton != null) {
				var presCtrols = view.TraverseControls();
				var toolBarObject = presCtrols.Where(ctrl => ctrl.Type == "Panel" && ctrl.Controls.Count == 1)
					.Select(ctrl => new { ctrl, firstControl = ctrl.Controls.First() })
					.Where(a => a.firstControl.Type == "Presentation" && a.firstControl.PresentationObject != null)
					.Select(a => a.firstControl.PresentationObject)
					.FirstOrDefault();
				if (toolBarObject == null)
				    toolBarObject = view.Controls.Where(ctrl => ctrl.Type == "Presentation" && ctrl.PresentationObject != null).Select(ctrl => ctrl.PresentationObject).FirstOrDefault();

				// The view acts as export owner only when it is not itself being rendered for web
				// export; otherwise this stays null.
				AlfaPresentationObject presExportObj = view.RenderForWebExport == WebExportRenderingOptions.None ? view as AlfaPresentationObject : null;
				// Without a toolbar object, the first panel that is neither the report object
				// selector panel nor a possible parameters panel becomes the toolbar owner. If
				// there is no such panel, a POToolBar for the whole view is placed at the current
				// header height, adding 38px.
				if (toolBarObject == null) {
					AlfaControlArray allControls = view.Controls;
					AlfaControl ctrlPanel = allControls.FirstOrDefault(ctrl => ctrl.IsPanel && "REPORTVIEW_ObjectSelectorPanel" != ctrl.Name && ctrl.ControlDef != null && !ctrl.ControlDef.MayBeParametersPanel);
					if (ctrlPanel != null) {
						ctrlPanel.ToolBarOwner = presExportObj;
					} else if (presExportObj != null) {
						POToolBar toolbar = new POToolBar(owner, view);
						// The toolbar takes the next tab index and may consume more; the counter
						// is read back after CreateContent so later controls follow it.
						toolbar.TabIndex = tabIndex++;
						toolbar.AddClass("po_toolbar_ov");
						toolbar.CreateContent(true);
						tabIndex = toolbar.TabIndex;
						Controls.Add(toolbar);
						toolbar.Style["top"] = headerHeight.ToString() + "px";
						bGotHeader = true;
						headerHeight += 38;
					}
				} else {
					// When the toolbar object has its own toolbar and the view can export, a
					// delegating menu is added once, skipped if the root menu already holds an
					// Export button. Otherwise the view, or null when exporting, becomes the
					// delegating toolbar owner.
					bool requiresSeparateExportCommand = toolBarObject.HasToolBar && presExportObj != null;
					bool alreadyHasExportCommand = requiresSeparateExportCommand && toolBarObject.RootButton.MenuItems.Cast<AlfaButton>().Any(b => b.Operation == ButtonOperation.Export);
					if (requiresSeparateExportCommand) {
						if (alreadyHasExportCommand == false)
							toolBarObject.AddDelegatingMenu(view);
					}
					else {
						toolBarObject.DelegatingToolbarOwner = presExportObj;
					}
				}
			}

			// The Clear, Add, Remove and RemoveAt calls below act on this working array, ctrls,
			// which is filled from view.Controls.
			AlfaControlArray ctrls = new AlfaControlArray(view.Controls.Count);
			ctrls.Set(view.Controls);
			if (ctrls.Count > 0) {
				// For web export only the first panel with an export menu bar is kept; if there is
				// none, the parameters panel is dropped and the rest kept.
				if (view.RenderForWebExport != WebExportRenderingOptions.None) {
					AlfaControl exportPanel = ctrls.FirstOrDefault(c => ControlTypeNames.IsPanelControl(c.ControlDef.Type) && c.ControlDef.HasExportMenuBar);
					if (exportPanel != null) {
						ctrls.Clear();
						ctrls.Add(exportPanel);
					} else {
						AlfaControl parametersPanel = ctrls.FirstOrDefault(c => c.ControlDef.IsParameterPanelType);
						if (parametersPanel != null)
							ctrls.Remove(parametersPanel);
					}
				}
				// When the first control is an ObjectProfileToolBar, it is removed from the layout
				// list even if no toolbar is rendered. The toolbar itself is drawn above the
				// content only outside design mode, for non-exported objects that have a toolbar.
				AlfaControl crtlPO = ctrls[0];
				AlfaPresentationObject presObject = crtlPO.PresentationObject;
				if (crtlPO.SubType.Equals("ObjectProfileToolBar", StringComparison.InvariantCulture)) {
					if (presObject != null && owner.App.WebAppMode != AlfaWebAppMode.Design && presObject.RenderForWebExport == WebExportRenderingOptions.None && presObject.HasToolBar) {
						POToolBar toolbar = new POToolBar(owner, presObject);
						toolbar.TabIndex = tabIndex++;
						toolbar.AddClass("po_toolbar_ov");
						toolbar.CreateContent(true);
						tabIndex = toolbar.TabIndex;
						Controls.Add(toolbar);
						toolbar.Style["top"] = headerHeight.ToString() + "px";
						bGotHeader = true;
						headerHeight += 38;
						// A caption bar follows the toolbar when the object has caption text or a
						// caption exception, adding another 31px below it.
						if (!string.IsNullOrEmpty(presObject.CaptionBarString) || presObject.CaptionBarException != null) {
							POCaptionBar captionBar = new POCaptionBar(owner, presObject);
							captionBar.CreateContent(true);
							Controls.Add(captionBar);
							captionBar.Style["top"] = headerHeight.ToString() + "px";
							headerHeight += 31;
						}
					}
					ctrls.RemoveAt(0);
				}
			}

			// The notch is drawn only for the owner's current view in NotShown slide-in mode, and
			// never for a fixed-width guide view. It forces a content div and widens that div's
			// right offset from 0px to 10px.
			bool hasNotch = HasNotch(owner, view) && !IsFixedWidthGuideView(owner, view);
			if (hasNotch) {
				bGotHeader = true;
				MainSlideInToolbarControl.CreateNotch(owner, this, headerHeight);
			}

			// Any header element moves the content into an absolutely positioned child div. The
			// div runs from headerHeight down to the bottom, with a left offset of 8px and a right
			// offset of 0 or 10px, and clips overflow; the owner's IsRTL flag is passed to the
			// offset setters. The ID is the encoded panel ID plus "_content".
			if (bGotHeader) {
				contentDiv = this.CreateControl("div");
				contentDiv.ID = owner.AntiXSS_HtmlEncode(this.ID) + "_content";
				contentDiv.Style["position"] = "absolute";
				contentDiv.Style["top"] = headerHeight.ToString() + "px";
				contentDiv.Style["bottom"] = "0";
				contentDiv.SetLeftPos("8px", owner.IsRTL);
				contentDiv.SetRightPos(hasNotch ? "10px" : "0px", owner.IsRTL);
				contentDiv.Style["overflow"] = "hidden";

				// Keyboard navigation is turned on for the content div only for guide page views
				// and cockpit views.
				if (view.IsGuidePageView)
					ClientKeyNavHelper.EnableKeyNavigation(contentDiv, "ckn_guideview", Tr.Translate("Guide View"));
				else if (view.ObjectViewMode == ObjectViewMode.Cockpit)
					ClientKeyNavHelper.EnableKeyNavigation(contentDiv, "ckn_cockpit", Tr.Translate("Cockpit"));
			}
			// Controls are split into docked and undocked sets; the split decides between dock,
			// fixed and stacked layout below.
			var dockedControls = ViewDockingManager.GetDockControls(ctrls);
			var undockedControls = ViewDockingManager.GetNoDockControls(ctrls);
			
			// Master presentation controls in both sets are submitted to the view before anything
			// is laid out.
			SubmitMasters(view, dockedControls);
			SubmitMasters(view, undockedControls);

			try {
				// Presentation controls in both the docked and undocked sets make the layout
				// invalid. The panel then shows only the listing message. Clearing bInsertScript
				// makes the finally block skip the View script, and the early return also skips
				// AfterRender.
				List<AlfaControlArray> layoutProblem = CheckDockingLayout(dockedControls, undockedControls);
				if (layoutProblem != null) {
					SetInvalidDockingMessage(this, view, layoutProblem[0], layoutProblem[1]);
					bInsertScript = false;
					return;
				}
				bool hasDockingControls = false;
				// Stacked layout scrolls inside the content div and uses the docked controls when
				// there are any, otherwise the undocked ones. In two-column stacks a first control
				// that is not a Tab marks the div with one_col_stack_no_tabs.
				if (view.IsStackedLayout()) {
					contentDiv.Style["overflow"] = "auto";
					var stackOptions = view.GetEditorRenderingOptions();
					if (stackOptions.StackType == AlfaGuiScheme.EditorRenderingOptioins.Stack.TwoColumns) {
						AlfaControl topmostCtrl = view.Controls[0];
						if (topmostCtrl.Type != "Tab") contentDiv.Attributes["one_col_stack_no_tabs"] = "";
					}
					CreateStackedLayout(contentDiv, dockedControls.Count > 0 ? dockedControls : undockedControls, stackOptions, ref tabIndex);
					SetFocusControl();
					// has_cstm_btn is set only when this call created the button; a button already
					// made for the header leaves the attribute off.
					bool hadCstBtn = cstmBtn != null;
					CreateCustomizeButtonIfRequired(this, true);
					if (!hadCstBtn) if (cstmBtn != null) Attributes["has_cstm_btn"] = "";
					hasDockingControls = true;
				} else {
					// With no docked controls, undocked controls are placed absolutely and the div
					// scrolls. Otherwise the advanced details panel is resized before
					// CreateDockLayout so that the docking layout sees the adjusted heights.
					if (dockedControls.Count == 0) {
						contentDiv.Style["overflow"] = "auto";
						CreateFixedLayout(contentDiv, undockedControls);
						CreateCustomizeButtonIfRequired(this, true);
					} else {
						SetupAdvancedDetaisPanelIfAny();
						CreateDockLayout(contentDiv, dockedControls);
						CreateCustomizeButtonIfRequired(this, true);
						hasDockingControls = true;
					}
				}

				// Only stacked and docked layouts get a collaboration panel, placed 2px below the
				// title header. Example: a 27px title header puts it at top 29px, ignoring toolbar
				// heights.
				if (hasDockingControls)
				{
					// Special treatment for dissible collaboration areas within editors.
					if (view.CollaborationPO != null) {
						if (view.CollaborationPO.IsTeamsCollaboration) {
							AlfaTeamsCollaborationDesktop teamsCollaboPO = view.CollaborationPO as AlfaTeamsCollaborationDesktop;
							ObjectTeamsCollaborationPanel teamsCollaborationPanel = new ObjectTeamsCollaborationPanel(owner, teamsCollaboPO);
							teamsCollaborationPanel.CreateContent(true);
							teamsCollaborationPanel.Style["top"] = (headerTitleHeight + 2).ToString() + "px";
							Controls.Add(teamsCollaborationPanel);
						} else {
							ObjectCollaborationPanel collaborationPanel = new ObjectCollaborationPanel(owner, view.CollaborationPO);
							collaborationPanel.CreateContent(true);
							collaborationPanel.Style["top"] = (headerTitleHeight + 2).ToString() + "px";
							Controls.Add(collaborationPanel);
						}
					}
				}

			}
			finally {
				// Runs even when layout throws, so the View script is still registered, except for
				// selector views or when the invalid-layout path cleared the flag.
				if (bInsertScript && !isSelector) {
					AddEmbededScripts();
				}
			}

			// AfterRender runs after the script is registered; the invalid-layout return and any
			// exception skip it.
			if (view != null) {
				view.AfterRender();
			}
		}

		/// <summary>
		/// Finds the first Panel in view.GetAllControls whose definition is an advanced details
		/// panel and stops there; further such panels are left unchanged. It changes the Height of
		/// the AlfaControl objects themselves, not web styles.
		/// </summary>
		void SetupAdvancedDetaisPanelIfAny() {
			var allControls = view.GetAllControls();
			AlfaControl panelControl = null;
			for (var i = 0; i < allControls.Count; i++) {
				var c = allControls[i];
				if (c.Type == "Panel" && c.ControlDef.AdvancedDetailsPanel) {
					panelControl = c;
					break;
				}
			}

			if (panelControl != null)
			{
				// A collapsed panel is shrunk to just the 24px expander, and an expanded one grows
				// by 24. The parent changes by the same diff so siblings keep their place.
				// Example: collapsed, height 100 gives diff -76, so the panel becomes 24 and the
				// parent loses 76. This assumes the panel's parent is a TorlafenControl.
				var isCollapsed = PanelControl.IsAdvancedDetailsCollapsed(panelControl);
				// The +24 is to include the expansion icon control and button (4 and 20 px)
				int diff = isCollapsed ? ((24 - panelControl.Height)) : (24);
				panelControl.Height += diff;
				var parent = panelControl.Parent as AlfaControl;
				parent.Height += diff;
			}
		}


		/// <summary>
		/// True only when aView is the owner's current view and the scheme's slide-in toolbar mode
		/// is NotShown.
		/// </summary>
		public static bool HasNotch(IContentProvider anOwner, AlfaView aView) {
			if (anOwner.CurrentView == aView && anOwner.GuiScheme.SlideInMode == SlideInToolbarMode.NotShown) {
				return true;
			}
			return false;
		}

        /// <summary>
        /// Same test as HasNotch but for the Fixed slide-in mode; true only for the owner's current
        /// view.
        /// </summary>
        public static bool HasFixedSlideIn(IContentProvider anOwner, AlfaView aView) {
			if (anOwner.CurrentView == aView && anOwner.GuiScheme.SlideInMode == SlideInToolbarMode.Fixed) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when the view definition's owner tag is a GPStartView with FixedWidth set and the
		/// view is narrower than the owner's window. Example: a 900px view in a 1280px window is
		/// true; at 1280px or wider it is false.
		/// </summary>
		public static bool IsFixedWidthGuideView(IContentProvider anOwner, AlfaView aView) {
			if (aView.ViewDef != null && aView.ViewDef.OwnerTag is GPStartView && ((GPStartView)aView.ViewDef.OwnerTag).FixedWidth && aView.Width < anOwner.WindowSize.Width) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds the header div and returns its height, which the caller adds to headerHeight. A
		/// caption row adds 24, a subcaption 20, an object view tab strip 58, plus a constant 3.
		/// Example: caption and subcaption without tabs give 24 + 20 + 3 = 47. The final height
		/// style is set from this sum.
		/// </summary>
		int CreateHeader() {
			// Header div contains the following elements: system caption (optional), caption
			GenericControl headerDiv = this.CreateControl("div");
			headerDiv.ClassName = "view_header";
			int headerHeight = 0; // Initial height.
			string customHeader = view.GetHeaderHtml();
			if (!string.IsNullOrEmpty(customHeader)) {
				HtmlControl.SetHtmlText(headerDiv, customHeader); // Note that we're not HTML encoding this, as the source is trusted.
				headerDiv.Style["height"] = view.HeaderHeight.ToString() + "px";
			} else {
			    if (!String.IsNullOrEmpty(view.Caption)) {
                    // In View mode the padlock is added before the caption; in other modes it is
                    // added after it in the else branch below, so its position in the header
                    // differs by mode.
                    if(owner.App.WebAppMode == AlfaWebAppMode.View) {
                        AddPadLockImageIfAny(headerDiv);
                    }

					// With ARIA enabled the caption is an h1, with text-transform reset so the
					// heading keeps the caption's casing.
					string caption_tag = owner.UseAria ? "h1" : "span";
					GenericControl caption = headerDiv.CreateControl(caption_tag);
					if (owner.UseAria) caption.Style["text-transform"] = "none";
					caption.ClassName = "view_cap";
					caption.AddClass("torlafen_fleft");
					// A base instance can show a picture before the caption. For Person instances
					// the Picture value is written to a temp file: info[0] is the file name used
					// for the relative URL and info[1] the real path, added to view.TmpFiles.
					// Otherwise, or if that yields nothing, the instance icon is used; no img is
					// added when both are empty.
					if (view.BaseInstance != null) {
						string src = "";
						if (view.BaseInstance.Class.Name == "Person") {
							AlfaValue v = view.ModelSource.GetValue(view.BaseInstance, "Picture");
							if(v != null && v.Type == AlfaValueType.Picture) {
                                List<string> info = PictureFactory.WriteTmpFile((AlfaPicValue)v);
                                string file_name_only = info[0];
								if (file_name_only != "")
								{
									src = AlfaRunTimeEnv.GetTmpRelFilePath(file_name_only);
									string real_img_path = info[1];
									view.TmpFiles.Add(real_img_path);
								}
							}
                        }
						if (src == "") {
							src = GetInstancePicture(view.ModelSource, view.BaseInstance);
                        }
						if (src != "") {
							GenericControl img = caption.CreateControl("img");
							img.Attributes["src"] = src;
						}
					}
                    // The caption text is HTML-encoded for the markup; the tooltip gets the same
                    // cleaned text unencoded.
                    caption.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(view.Caption.CleanInvalidXmlChars())));
					caption.Tooltip = view.Caption.CleanInvalidXmlChars();
					if (owner.App.WebAppMode == AlfaWebAppMode.View) {
						// In View mode a second element links to DesignInfo.aspx for this view and
						// sub-session. It opens in a new window, is kept out of the tab order with
						// tabindex -1, and shows the design-mode subcaption. The customize button
						// is also placed in this header.
						caption = headerDiv.CreateControl("a");
						caption.Attributes["href"] = string.Format(CultureInfo.InvariantCulture, "DesignInfo.aspx?poid={0}&ssg={1}", view.Id, owner.SubSessionUid);
						caption.Attributes["target"] = "_blank";
						caption.Attributes["tabindex"] = "-1";
						caption.Style["cursor"] = "pointer";
						caption.ClassName = "view_syscap";
						caption.AddClass("torlafen_fleft");
						caption.SetLeftMargin("10px", owner.IsRTL);
						caption.InnerText = AlfaView.GetSubcaptionForDesignMode(view);
						CreateCustomizeButtonIfRequired(headerDiv, false);
					} else {
						// Outside View mode the caption is limited to 90% of the width so the
						// padlock can follow it on the same line.
						caption.Style["max-width"] = "90% !important";
                        AddPadLockImageIfAny(headerDiv);
					}

					headerHeight += 24;

					// A subcaption goes on its own line after a clear div. Its title combines the
					// view definition comment and, for reports, the usage guideline.
					if(!String.IsNullOrEmpty(view.SubCaption)) {
						headerDiv.Controls.Add(GenericControl.CreateClearDiv());
						caption_tag = owner.UseAria ? "h2" : "span";
						caption = headerDiv.CreateControl(caption_tag);
						if (owner.UseAria) caption.Style["text-transform"] = "none";
						caption.AddClass("view_subcap");
						caption.AddClass("comment_cut");
						caption.InnerText = view.SubCaption.CleanInvalidXmlChars();
						caption.Attributes["title"] = AlfaCore.Tr.TranslateMM(view.ViewDef.Comment.CleanInvalidXmlChars());

						if (view.ViewDef.OwnerTag is AlfaReport)
						{
							AlfaReport report = (AlfaReport)view.ViewDef.OwnerTag;
							// The blank-line separator is added only when there is both a
							// guideline and an existing title; the guideline text is appended in
							// any case.
							if (!string.IsNullOrEmpty(report.UsageGuideline)) if (!string.IsNullOrEmpty(caption.Attributes["title"])) caption.Attributes["title"] += "\r\n\r\n";
							caption.Attributes["title"] += AlfaCore.Tr.TranslateMM(report.UsageGuideline.CleanInvalidXmlChars());
						}

						headerHeight += 20;
					}
				}
            }

			// Object views with tab menu items get an ObjectViewTab in the header, adding 58px.
			// The tab strip's final TabIndex becomes the panel's counter.
			AlfaObjectView objView = view.ObjectView;
			if (objView != null && objView.TabRoot.MenuItems.Count > 0) {
				// Create Tab panel.
				headerHeight += 58;
				ObjectViewTab objTab = new ObjectViewTab(owner, view, objView.TabRoot);
				headerDiv.Controls.Add(objTab);
				objTab.CreateContent(true);
				tabIndex = objTab.TabIndex;
			}
			// The constant 3px is added whether or not anything else was rendered, so an empty
			// header is 3px tall.
			headerHeight += 3;
			headerDiv.Style["height"] = headerHeight.ToString() + "px";
			return headerHeight;
		}

        /// <summary>
        /// Adds a padlock image with a permissions tooltip when the view reports
        /// ShowPadlockInCaption.
        /// </summary>
        private void AddPadLockImageIfAny(GenericControl aHeaderDiv) {
            if(view.ShowPadlockInCaption()) {
                GenericControl padlock = aHeaderDiv.CreateControl("img");
                padlock.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("pad_lock_readonly_22", AlfaIconType.Small);
                padlock.Attributes["padlock"] = "";
				padlock.Tooltip = Tr.Translate("You do not have permissions to make any changes to the current object.");
			}
		}

		/// <summary>
		/// Returns a small gallery icon path for an instance, or "" when none applies. A defined
		/// Icon value wins. Otherwise the class settings picture is used, looked up with the
		/// stereotype when the instance has one.
		/// </summary>
		public static string GetInstancePicture(AlfaModelSource ms, AlfaInstance anInst) {
			string src = "";
			AlfaValue v = ms.GetValue(anInst, "Icon");
			if (v != null && v.Defined()) {
				src = AlfaRunTimeEnv.GetGalleryIconFullPath(v.Datum.ToString(), AlfaIconType.Small);
			} else {
				// No Icon set. 
				// Check if there is an icon for the default stereotype.
				AlfaClassSettings cs = null;
				if (anInst.StereotypeName != "")
					cs = ms.Solution.GetClassSettings(anInst.Class.Name, anInst.StereotypeName);
				else cs = ms.Solution.GetClassSettings(anInst.Class.Name);
				if (cs != null && cs.Picture != "") {
					src = AlfaRunTimeEnv.GetGalleryIconFullPath(cs.Picture, AlfaIconType.Small);
				}
			}
			return src;
		}

		/// <summary>
		/// Returns the cached button if one exists, else creates one only when every guard passes.
		/// The guards require View mode, a view other than Tmp_CustomizeView, and wizard or
		/// workflow steps only in their matching customize test mode. Report views, workflow-step
		/// template schemes, web export and subviews (PrimaryView set) get no button. bOnEditor
		/// selects editor placement rules instead of header rules.
		/// </summary>
		private GenericControl CreateCustomizeButtonIfRequired(GenericControl aParent, bool bOnEditor) {
			if (cstmBtn != null) return cstmBtn;
			// Parsed as (WebAppMode == View) == false, so outside View mode no button is created.
			if (owner.App.WebAppMode == AlfaWebAppMode.View == false) return null;
			if (view == null) return null;
			if (view.Name == "Tmp_CustomizeView") return null;
			// Customization not allowed within wizard steps.
			if (view.WizardStep != null && view.TestMode != AlfaViewTestMode.CustomizeWizard) return null;
			if (view.WorkflowStep != null && view.TestMode != AlfaViewTestMode.CustomizeWFView) return null;
			if (view.ViewDef != null && view.ViewDef.Type == AlfaViewDef.Types.ReportView) return null;
			if (view.LocalViewScheme != null && view.LocalViewScheme.OwnerTag is AlfaWorkflowStepTemplate && view.TestMode != AlfaViewTestMode.CustomizeWFView) return null;
			if (view.RenderForWebExport != WebExportRenderingOptions.None) return null;
			// No need to customize subviews.
			if (view.PrimaryView != null)
			return null;

			// Decide whether we need a button
			bool bNeedCustomizeBtn = false;
			string div_class = "";
			// On editors, a customizable Editor or EditProperties view gets the "on_editor" class,
			// plus "on_expand_customize" in editor customize mode when tab collapsing is offered.
			// An object view in Add mode gets a right-floated button. In the header the view must
			// be customizable and not a selector.
			if (bOnEditor) {
				if (((viewType == AlfaViewType.Editor) || (viewType == AlfaViewType.EditProperties)) && (view.ViewDef != null && view.ViewDef.IsCustomizable)) {
					bNeedCustomizeBtn = true;
					div_class = "on_editor";
					if (viewType == AlfaViewType.Editor && (view.TestMode == AlfaViewTestMode.CustomizeEditor || view.TestMode == AlfaViewTestMode.CustomizeEditor)) {
						var editorRenderOptions = view.GetEditorRenderingOptions();
						if (editorRenderOptions.ShowCollapseTabsButton) div_class += " on_expand_customize";
					}
				} else if (view.ObjectView != null && view.ObjectViewMode == QuanoLix.ObjectViewMode.Add) {
					bNeedCustomizeBtn = true;
					div_class = "torlafen_fright";
				}
			} else //On header
			{
				if (view.ViewDef != null && view.ViewDef.IsCustomizable && !isSelector) {
					bNeedCustomizeBtn = true;
					div_class = "torlafen_fright";
				}
			}
			if (!bNeedCustomizeBtn) return null;

			// The button is a div with ID "cstm_" plus the view Id, holding a tool icon. It is
			// stored in cstmBtn before returning.
			GenericControl div = aParent.CreateControl("div");
			div.ID = "cstm_" + view.Id;
			div.ClassName = "view_syscap cstm_btn";
			GenericControl img = div.CreateControl("img");
			img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("tool.png");
			img.Attributes["title"] = Tr.Translate("Configure View");
			div.AddClass(div_class);
			cstmBtn = div;

			return div;
		}

		/// <summary>
		/// Places controls at their absolute coordinates on a sorted copy. Nothing is rendered
		/// without a view definition or for InstanceEditor definitions.
		/// </summary>
		void CreateFixedLayout(GenericControl aParent, AlfaControlArray aControls) {
			if (view.ViewDef == null) return;

			if (view.ViewDef.Type.Equals("InstanceEditor")) {
            } else {
				AlfaControlArray ctrls = new AlfaControlArray(aControls.Count);
				ctrls.Set(aControls);
				ctrls.Sort();
				int iLastTabIndex = 0;
				for (int i = 0; i < ctrls.Count; i++) {
					AlfaControl ctrl = ctrls[i];
					// Tab index math: each control takes the next counter value, and a definition
					// TabIndex adds either its increase over the last seen value or, when not
					// larger, its full value. Example: counter 10 and definition indexes 3, 5, 2
					// give 13, then 15 (14 + 2), then 17 (15 + 2).
					int iControlTabIndex = tabIndex++;
					if (ctrl.HasTabIndex) {
						if (ctrl.ControlDef.TabIndex > iLastTabIndex) {
							int iAdd = ctrl.ControlDef.TabIndex - iLastTabIndex;
							iLastTabIndex = ctrl.ControlDef.TabIndex;
							iControlTabIndex += iAdd;
						} else iControlTabIndex += ctrl.ControlDef.TabIndex;
					}

					// CreateControl can advance the index (group boxes number their children), so
					// the counter is taken back from it.
					GenericControl aWebCtrl = CreateControl(owner, ctrl, true, ref iControlTabIndex);
					tabIndex = iControlTabIndex;
					if (aWebCtrl != null) {
						// The caption is created before the control; a globe is added only for
						// visible controls.
						if (ctrl.HasCaptionControl)
							CreateCaptionControl(aParent, aWebCtrl, ctrl);
						aParent.Controls.Add(aWebCtrl);
						aWebCtrl.SetStyleFromControl(ctrl);
						SetControlAbsPosition(aWebCtrl, ctrl);
						if (ctrl.Visible)
							AddGlobeToControl(aParent, ctrl);
					}
				}
				SetFocusControl();
            }
		}

		/// <summary>
		/// Sorts the given array in place and asks ViewDockingManager for rectangles keyed by
		/// control Id. A negative definition TabIndex is clamped to 0. A control that yields no web
		/// element is skipped and leaves the counter unchanged for that step.
		/// </summary>
		void CreateDockLayout(GenericControl aParent, AlfaControlArray aControls) {
			aControls.Sort();
			DockRectArray rects = ViewDockingManager.CreateLayout(owner, aControls, 0, 0);
			for (int i = 0; i < aControls.Count; i++) {
				AlfaControl ctrl = aControls[i];
				DockRect rect = rects[ctrl.Id];
				int iControlTabIndex = tabIndex++;
				if (ctrl.HasTabIndex) iControlTabIndex += Math.Max(0, ctrl.ControlDef.TabIndex);
				GenericControl aWebCtrl = CreateControl(owner, ctrl, false, ref iControlTabIndex);
				if (aWebCtrl == null)
					continue;
				tabIndex = iControlTabIndex;
				// We need to dock the control onto the viewpanel according to the rect
				aWebCtrl = DockControl(aWebCtrl, ctrl, rect);
				aParent.Controls.Add(aWebCtrl);
			}
			SetFocusControl();
		}


		/// <summary>
		/// Marks the parent with the edt_st_lt class and adds the controls recursively, sorting the
		/// top level.
		/// </summary>
		public static void CreateStackedLayout(GenericControl aParent, AlfaControlArray ctrls, AlfaGuiScheme.EditorRenderingOptioins opt, ref int aTabIndex) 
		{
			aParent.AddClass("edt_st_lt");

			AddStackedControls(aParent, ctrls, ref aTabIndex, opt, true);
		}

		/// <summary>
		/// Flattens the control tree into rows. Tab pages add their children to the same parent
		/// without sorting. Pages always become collapsible groups, and GroupBoxes do too unless
		/// layout is preserved, in which case the whole box is one row. A Panel holding a single
		/// Presentation control becomes one row; other panels are flattened with sorting. Every
		/// other control becomes one row.
		/// </summary>
		static void AddStackedControls(GenericControl aParent, AlfaControlArray ctrls, ref int aTabIndex, AlfaGuiScheme.EditorRenderingOptioins opt, bool bSort) {
			if (bSort)
				ctrls.Sort();
			for (int i = 0; i < ctrls.Count; i++) {
				AlfaControl ctrl = ctrls[i];
				switch (ctrl.Type) {
					case "Tab":
						AddStackedControls(aParent, ctrl.Controls, ref aTabIndex, opt, false);
						break;
					case "GroupBox": {
							GenericControl groupDiv = null;
							if (opt.PreserveLayoutInGroupBoxes) {
								groupDiv = CreateStackCtrlContDiv(aParent.Owner, ctrl, ref aTabIndex);
							} else {
								groupDiv = CreateStackGroupContDiv(aParent.Owner, ctrl, ref aTabIndex);
							}
							aParent.Controls.Add(groupDiv);
						}
						break;
					case "Page": {
							GenericControl groupDiv = CreateStackGroupContDiv(aParent.Owner, ctrl, ref aTabIndex);
							aParent.Controls.Add(groupDiv);
						}
						break;
					case "Panel": {
							bool have_custom_layout = ctrl.Controls.Count == 1 && ctrl.Controls[0].Type == "Presentation";
							if (have_custom_layout) {
								GenericControl ctrlsDiv = CreateStackCtrlContDiv(aParent.Owner, ctrl, ref aTabIndex);
								aParent.Controls.Add(ctrlsDiv);
							} else AddStackedControls(aParent, ctrl.Controls, ref aTabIndex, opt, true);
						}
						break;
					default: {
							GenericControl ctrlsDiv = CreateStackCtrlContDiv(aParent.Owner, ctrl, ref aTabIndex);
							aParent.Controls.Add(ctrlsDiv);
						}
						break;
				}
			}
		}
        
		/// <summary>
		/// Builds the clickable caption of a collapsible group: a tree sign (open or closed), the
		/// caption text and group box colours. group_div_id points to the container ID. It uses one
		/// tab index and increments the counter.
		/// </summary>
		public static GenericControl CreateStackGroupCaptionDiv(IContentProvider anOwner, AlfaControl aControl, ref int aTabIndex, bool bExpanded) {
			GenericControl html = new GenericControl(anOwner, "div");
			html.AddClass("group_capt");
			html.AddClass(FocusMarkerClass);

			bool pageType = aControl.Type == "Page";
			html.Attributes[pageType ? "_pg" : "_gr"] = "";
			html.ID = GetStackGroupCaptionDivId(aControl);

			GenericControl sign = html.CreateControl("div");
			sign.AddClass("tree_sign");
			sign.AddClass(bExpanded ? "tree_sign_open" : "tree_sign_closed");

			GenericControl capt = html.CreateControl("span");
			capt.InnerText = aControl.Caption.CleanInvalidXmlChars();

			if (!pageType) {
				var options = aControl.GetHostingControlLayout();
				html.Style["background-color"] = ColorTranslator.ToHtml(options.CollapsableGroupboxFrameColor);
				capt.Style["color"] = ColorTranslator.ToHtml(options.CollapsableGroupboxCaptionFontColor);
			}
			html.Attributes["group_div_id"] = GetStackGroupContainerDivId(aControl);
            html.SetTabIndexAttribute(aTabIndex++);
			return html;
		}

		/// <summary>
		/// Example: GroupBox "C7" gives "C7_gr_cp" and Page "P2" gives "P2_pg_cp".
		/// </summary>
		public static string GetStackGroupCaptionDivId(AlfaControl aControl) {
			bool pageType = aControl.Type == "Page";
			string id = aControl.Id + (pageType ? "_pg_cp" : "_gr_cp");	// Keep this naming compatible with ScriptEditorCustomizeView.js.
			return id;
		}

		/// <summary>
		/// Builds a collapsible group container: caption div first, then an inner ctrl_group div
		/// holding the recursively stacked children. It is hidden when the group is invisible or
		/// has no visible children.
		/// </summary>
		public static GenericControl CreateStackGroupContDiv(IContentProvider anOwner, AlfaControl aControl, ref int aTabIndex) {
			GenericControl html = new GenericControl(anOwner, "div");
			var options = aControl.GetHostingControlLayout();

			html.AddClass("cont_ctrl_group");
			// Non-Page controls first get _gr="true"; for GroupBoxes the next step resets _gr to
			// an empty value and applies the frame colour.
			html.Attributes[aControl.Type == "Page" ? "_pg" : "_gr"] = "true";
			if (aControl.Type == "GroupBox") {
				html.Attributes[aControl.Type == "GroupBox" ? "_gr" : "_pg"] = "";
				html.Style["border-color"] = ColorTranslator.ToHtml(options.CollapsableGroupboxFrameColor);
			}
			html.ID = GetStackGroupContainerDivId(aControl);
			html.Attributes["sign_classes"] = "tree_sign_open,tree_sign_closed";

			// If the group has no child ctrls that are visible, we should hide it, to avoid text overlapping with adjacent content.
			int iVisCCount = aControl.Controls.Count(x => x.Visible);
			if (!aControl.Visible || iVisCCount == 0) html.Style["display"] = "none";

			// Create the group caption control.
			GenericControl cap = CreateStackGroupCaptionDiv(anOwner, aControl, ref aTabIndex, true);
			html.Controls.Add(cap);

			// Add the group visual container.
			GenericControl grp = CreateStackCtrlGroupDiv(anOwner, aControl);
			html.Controls.Add(grp);

			// Children use the group's own hosting layout options rather than the options passed
			// to the enclosing call.
			AddStackedControls(grp, aControl.Controls, ref aTabIndex, options, true);

			return html;
		}

		public static GenericControl CreateStackCtrlGroupDiv(IContentProvider anOwner, AlfaControl aControl) {
			GenericControl html = new GenericControl(anOwner, "div");
			html.AddClass("ctrl_group");
			html.ID = GetStackGroupDivId(aControl);
			return html;
		}

		public static string GetStackGroupContainerDivId(AlfaControl aControl) {
			// This is used from the TypeScript (in GCustomizableEditorView.ts) and must stay the same.
			string ret = GetStackGroupDivId(aControl) + "_cont";
			return ret;
		}

		/// <summary>
		/// Example: GroupBox "C7" gives "C7_gr_gr", and its container "C7_gr_gr_cont"; any other
		/// type gets "_gr_pg".
		/// </summary>
		public static string GetStackGroupDivId(AlfaControl aControl) {
			// This is used from the TypeScript (in GCustomizableEditorView.ts) and must stay the same.
			string iId = aControl.Id + "_gr_" + (aControl.Type == "GroupBox" ? "gr" : "pg");
			return iId;
		}

		/// <summary>
		/// Builds one stacked row, with ID control Id plus "_ctrl", hidden when the control is
		/// invisible. One-column stacks put the caption above the control. Two-column stacks use a
		/// table whose first column has the caption width. Afterwards, mandatory controls get
		/// aria-required, and style and size come from the AlfaControl.
		/// </summary>
		public static GenericControl CreateStackCtrlContDiv(IContentProvider anOwner, AlfaControl aControl, ref int aTabIndex) {
			GenericControl html = new GenericControl(anOwner, "div");
			html.ID = GetStackCtrlContDivId(aControl);
			if (!aControl.Visible) {
				html.Style["display"] = "none";
			}

			html.AddClass("ctrl_row");
			GenericControl ctrl = null;
			var options = aControl.GetHostingControlLayout();
			if (options.StackType == AlfaGuiScheme.EditorRenderingOptioins.Stack.OneColumn) {
				if (aControl.HasCaptionControl && (aControl.Type != "CheckBox" || aControl.Type != "StaticText" || aControl.Type != "GroupBox")) {
					GenericControl capt = CreateStackCtrlCaptRowDiv(anOwner, aControl, false);
					html.Controls.Add(capt);
				}

				GenericControl ctrl_row = CreateStackCtrlRowDiv(anOwner, aControl);
				html.Controls.Add(ctrl_row);
				GenericControl div = ctrl_row.CreateControl("div");
				ctrl = CreateControl(anOwner, aControl, true, ref aTabIndex);
				// The ctrl22 class is copied to the wrapper div so the wrapper gets the same
				// styling hook.
				if (ctrl.HasClass("ctrl22"))
					div.AddClass("ctrl22");
				if (aControl.Type == "GroupBox" || aControl.Type == "Presentation")
					ctrl.Style["position"] = "relative";
				div.Controls.Add(ctrl);

				AddGlobeToControl(div, aControl);

				if (!string.IsNullOrEmpty(ctrl.Tooltip)) {
					// Hints show either as a separate line under the control or as a hint sign
					// image, depending on the view's inline-hint setting.
					if (aControl.View.DoShowHintsInline()) {
						GenericControl inlineHint = html.CreateControl("div");
						inlineHint.Attributes["ctrl_hint"] = "";
						inlineHint.InnerText = ctrl.Tooltip;
					}
					else AddHintSign(div, ctrl.Tooltip);
				}
			} else {
				GenericControl tableDiv = html.CreateControl("table");
				GenericControl col = tableDiv.CreateControl("col");
				col.Style["width"] = options.CaptionColWidth.ToString(CultureInfo.InvariantCulture) + "px";
				GenericControl col2 = tableDiv.CreateControl("col");

				GenericControl tr = tableDiv.CreateControl("tr");

				GenericControl td = tr.CreateControl("td");
				td.Attributes["edtstlt"] = "";
				// StaticText spans both columns. Other controls put their caption in the first
				// cell; CheckBox gets one even without a caption control, since CreateControl
				// omits the checkbox's own caption in grid stacks.
				if (aControl.Type != "StaticText") {
					if (aControl.HasCaptionControl || aControl.Type == "CheckBox") {
						GenericControl capt = CreateStackCtrlCaptRowDiv(anOwner, aControl, true);
						td.Controls.Add(capt);
					}
					td.Attributes["_c_capt"] = "";

					td = tr.CreateControl("td");
					td.Attributes["edtstlt"] = "";
				} else {
					td.Attributes["colspan"] = "2";
				}

				ctrl = CreateControl(anOwner, aControl, true, ref aTabIndex);

				ctrl.Style["position"] = "relative";
				if (ctrl is DevExpBasedHtmlEditor)  ctrl.AddClass("torlafen_fleft");
				td.Controls.Add(ctrl);

				AddGlobeToControl(td, aControl);

				if (!string.IsNullOrEmpty(ctrl.Tooltip)) {
					if (aControl.View.DoShowHintsInline()) {
						// Inline hints get their own table row, with an empty caption cell and the
						// hint text in the control column.
						tr = tableDiv.CreateControl("tr");

						td = tr.CreateControl("td");
						td.Attributes["edtstlt"] = "";

						td = tr.CreateControl("td");
						td.Attributes["edtstlt"] = "";
						td.Attributes["ctrl_hint"] = "";
						td.InnerText = ctrl.Tooltip;
					}
					else AddHintSign(td, ctrl.Tooltip);
				}
			}
			if (aControl.ControlDef.Presence == PropPresence.Always) ctrl.SetAriaRequired();
			ctrl.SetStyleFromControl(aControl);

			SetStackedControlSize(ctrl, aControl);

			return html;
		}

		/// <summary>
		/// Adds the editor style's hint icon as an image whose tooltip is the hint text.
		/// </summary>
		private static void AddHintSign(GenericControl aParent, string aTooltip) {
			GenericControl iHintSign = aParent.CreateControl("img");
			iHintSign.AddClass("globe_image");
			iHintSign.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(aParent.Owner.GuiScheme.EditorStyle.ControlHintIcon, AlfaIconType.Small);
			iHintSign.Tooltip = aTooltip;
			iHintSign.AddClass("ctrl_hint_sign");
		}

		public static string GetStackCtrlContDivId(AlfaControl aControl) {
			// This is used from the TypeScript (in GCustomizableEditorView.ts) and must stay the same.
			string iId = aControl.Id + "_ctrl";
			return iId;
		}

		/// <summary>
		/// In grid stacks the span itself holds the caption; otherwise a div wraps an inner span.
		/// Mandatory controls get "*" appended and the mandatory class. Example: "Name" becomes
		/// "Name*", used for both text and title.
		/// </summary>
		public static GenericControl CreateStackCtrlCaptRowDiv(IContentProvider anOwner, AlfaControl aControl, bool bGridStack) {
			GenericControl html = new GenericControl(bGridStack ? "span" : "div");
			html.ID = GetStackCtrlCaptRowDivId(aControl);
			html.Attributes["_capt"] = "";
			html.Style["width"] = aControl.Width.ToString(CultureInfo.InvariantCulture) + "px";

			GenericControl capt = bGridStack ? html : html.CreateControl("span");
			string capt_str = aControl.Caption.CleanInvalidXmlChars();
			if (aControl.ControlDef.Presence == PropPresence.Always) {
				capt.AddClass("ctrl_cap_mandatory");
				capt_str += "*";
			} else {
				capt.AddClass("ctrl_cap");
			}

			capt.InnerText = capt_str;
			html.Attributes["title"] = capt_str;
			return html;
		}

		public static string GetStackCtrlCaptRowDivId(AlfaControl aControl) {
			return aControl.Id + "_cptn_row";
		}

		/// <summary>
		/// Plain row wrapper carrying the _ctrl attribute.
		/// </summary>
		public static GenericControl CreateStackCtrlRowDiv(IContentProvider anOwner, AlfaControl aControl) {
			// This is used from the TypeScript (in GCustomizableEditorView.ts) and must stay the same.
			GenericControl ret = new GenericControl(anOwner, "div");
			ret.Attributes["_ctrl"] = "";
			return ret;
		}

		/// <summary>
		/// Writes the view's focus control to the focus_ctrl attribute, preferring its presentation
		/// object Id over the control Id; nothing is written when there is none.
		/// </summary>
		void SetFocusControl() {
			AlfaControl fctrl = view.GetFocusControl(0);
			if (fctrl != null) {
				if (fctrl.PresentationObject != null)
					Attributes["focus_ctrl"] = fctrl.PresentationObject.Id;
				else
					Attributes["focus_ctrl"] = fctrl.Id;
			}
		}

		/// <summary>
		/// Positions a docked element; Tab controls are returned unchanged. A rectangle side of -1
		/// is left unset. Example: top 0, left 0, right 0, height 200, bottom -1 and width -1 set
		/// only top, left, right and height.
		/// </summary>
		public static GenericControl DockControl(GenericControl aWebCtrl, AlfaControl aCtrl, DockRect aRect) {
			if (aCtrl.Type != "Tab") {
				if (ViewDockingManager.IsDockedPresentationWithCaption(aCtrl)) {
					aWebCtrl = CreateDockControlWithCaption(aWebCtrl, aCtrl);
				}

				aWebCtrl.Style["position"] = "absolute";
				if (aRect.top != -1) aWebCtrl.Style["top"] = aRect.top.ToString() + "px";
				if (aRect.left != -1) aWebCtrl.Style["left"] = aRect.left.ToString() + "px";
				if (aRect.right != -1) aWebCtrl.Style["right"] = aRect.right.ToString() + "px";
				if (aRect.bottom != -1) aWebCtrl.Style["bottom"] = aRect.bottom.ToString() + "px";
				if (aRect.width != -1) aWebCtrl.Style["width"] = aRect.width.ToString() + "px";
				if (aRect.height != -1) aWebCtrl.Style["height"] = aRect.height.ToString() + "px";
			}
			return aWebCtrl;
		}

		/// <summary>
		/// Wraps a docked presentation in a dpcwc_cont container with a caption div above it. The
		/// inner control is made absolute and marked dock_pres_cont; the container is returned so
		/// DockControl positions it.
		/// </summary>
		public static GenericControl CreateDockControlWithCaption(GenericControl aWebCtrl, AlfaControl aCtrl) {
			GenericControl ret = aWebCtrl;
			aWebCtrl.Style["position"] = "absolute";

			GenericControl cont = new GenericControl("div");
			ret = cont;
			cont.AddClass("dpcwc_cont");
			GenericControl divCap = cont.CreateControl("div");
			divCap.Attributes["capt"] = "";
			GenericControl cap = divCap.CreateControl("span");
			cap.InnerText = aCtrl.Caption.CleanInvalidXmlChars();
			cont.Controls.Add(aWebCtrl);
			aWebCtrl.Attributes["dock_pres_cont"] = "";
			return ret;
		}

		/// <summary>
		/// Factory from AlfaControl to web control, switching on the control Type string. The
		/// incoming tab index is stored in RunTimeTabIndex first. Some cases advance aTabIndex, and
		/// the shared tail raises it to the created control's TabIndex. Returns null for
		/// Presentation controls without a presentation object and for a suppressed object profile
		/// toolbar, so callers check for null.
		/// </summary>
		public static GenericControl CreateControl(IContentProvider anOwner, AlfaControl aControl, bool bFixedSize, ref int aTabIndex) {
			aControl.RunTimeTabIndex = aTabIndex;
			GenericControl ret = null;
			AlfaControlDef alfaCtrlDef = aControl.ControlDef;
			// Calendar and TimePicker values are parsed with the current thread culture's date
			// format.
			CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
			switch (aControl.Type) {
				case "Tab": {
						WebTabControl tabCtrl = new WebTabControl(anOwner, aControl);
						tabCtrl.TabIndex = aTabIndex;
						tabCtrl.ID = aControl.Id;
						tabCtrl.CreateContent(true);
						ret = tabCtrl;
					}
					break;
				case "Panel": {
						PanelControl ctrl = new PanelControl(anOwner, aControl);
						ctrl.TabIndex = aTabIndex;
						ctrl.CreateContent(true);
						if (aControl.ControlDef != null) {

							if (aControl.ControlDef.BackgroundPictDef.IsEmpty == false) {
								BackgroundPictureDef bpd = aControl.ControlDef.BackgroundPictDef;
								GenericControl.SetBackImageFromDef(ctrl, bpd);
							}

							if(aControl.ControlDef.LinkDef.IsEmpty == false)
							{
								SetGuideViewLinkAttributes(anOwner, ctrl, aControl, aTabIndex);
							}
						}

						ret = ctrl;
					}
					break;
				case "FlowPanel": {
						FlowPanelControl ctrl = new FlowPanelControl(anOwner, aControl);
						ctrl.TabIndex = aTabIndex;
						ctrl.CreateContent(true);
						ret = ctrl;
					}
					break;
				case "TableLayoutPanel": {
						ret = new TableLayoutControl(anOwner, aControl);
						ret.TabIndex = aTabIndex;
						ret.CreateContent(true);
					}
					break;
				// Trimmed text equal to "<break>" (any case) becomes a clear div instead of text.
				case "StaticText":
					{
						string staticTextStr = aControl.Data.Trim().CleanInvalidXmlChars();
						if (IsStaticBreak(staticTextStr)) {
							ret = GenericControl.CreateClearDiv(anOwner);
							break;
						}

						GenericControl imgDiv = null;
						// Picture prefixes choose the icon size: "IconLarge:", "IconFree:",
						// "Icon:" or none (small). Example: "IconLarge:star" resolves "star" as a
						// large gallery icon. Replace removes the prefix text wherever it occurs.
						if (string.IsNullOrEmpty(aControl.ControlDef.Picture) == false) {
							imgDiv = new GenericControl(anOwner, "div");
							GenericControl img = imgDiv.CreateControl("img");
							string picStr = aControl.ControlDef.Picture;
							if (picStr.StartsWith("IconLarge:")) {
								picStr = picStr.Replace("IconLarge:", "");
								picStr = AlfaRunTimeEnv.GetGalleryIconFullPath(picStr, AlfaIconType.Large);
							} else if (picStr.StartsWith("IconFree:")) {
								picStr = picStr.Replace("IconFree:", "");
								picStr = AlfaRunTimeEnv.GetGalleryIconFullPath(picStr, AlfaIconType.Free);
							} else if (picStr.StartsWith("Icon:")) {
								picStr = picStr.Replace("Icon:", "");
								picStr = AlfaRunTimeEnv.GetGalleryIconFullPath(picStr, AlfaIconType.Small);
							} else {
								picStr = AlfaRunTimeEnv.GetGalleryIconFullPath(picStr, AlfaIconType.Small);
							}
							img.Attributes["src"] = picStr;
							img.Style["margin-right"] = "4px";
						}

						// Without a picture the span carries the control Id; with a picture the
						// wrapping div takes the Id and the span sits inside it.
						GenericControl label;
						if (imgDiv == null) {
							label = new GenericControl(anOwner, "span");
							label.ID = aControl.Id;
							ret = label;
						} else {
							label = imgDiv.CreateControl("span");
							imgDiv.ID = aControl.Id;
							ret = imgDiv;
						}
						// Anchor subtype renders a link to the control's Source view for the
						// view's base reference, with sequence 1 for secondary views. Empty text
						// becomes a non-breaking space so the link still has content.
						if (aControl.SubType == "Anchor") {
							label.ClassName = "static_text_link";
							GenericControl a = label.CreateControl("a");
							a.ClassName = "view_link fcs";
							a.Style["color"] = ColorTranslator.ToHtml(anOwner.GuiScheme.LinkForeColor);
							a.ID = aControl.Id + "_a"; // To be backwards compatible.
							a.SetTabIndexAttribute(aTabIndex);
							if (!string.IsNullOrEmpty(staticTextStr))
								a.InnerText = staticTextStr;
							else
								a.InnerHtml = "&nbsp;";
							AlfaActionInfo ainfo = new AlfaActionInfo();
							ainfo.Reference = aControl.View.BaseReference;
							ainfo.View = aControl.Source;
							int seqNum = 0;
							if (aControl.View.IsSecondaryView) seqNum = 1;
							string link = ControlRenderingHelper.CreateViewNavigationLink(anOwner, "Application.aspx", ainfo, seqNum, null);
							SetLinkUrl(a, link);
						} else {
							label.ClassName = "static_text";
							if (!string.IsNullOrEmpty(staticTextStr)) {
								// The text is encoded before newlines are turned into breaks, so
								// the inserted break tags stay markup while the user text does
								// not.
								staticTextStr = WebUtility.HtmlEncode(staticTextStr);
								label.InnerHtml = Utils.ReplaceNewLinesWithHtmlBreaks(staticTextStr);
							} else label.InnerHtml = "&nbsp;";
						}

						string hint_str = "";
						if (label != null && !string.IsNullOrEmpty(aControl.Hint)) {
							hint_str = aControl.Hint.CleanInvalidXmlChars();
							label.Attributes["title"] = hint_str;
						}

						// With ARIA, non-empty static text becomes focusable and gets an
						// aria-label of the hint, a space, then the text.
						if (label != null && anOwner.UseAria && !string.IsNullOrEmpty(staticTextStr)) {
							label.SetTabIndexAttribute(aTabIndex);
							label.Attributes["aria-label"] = (hint_str != "" ? hint_str + " " : "") + staticTextStr;
						}
					}
					break;
				// Like StaticText, but untrimmed. A personal info link appends the link's value,
				// or "0" when no link is found. Example: "Open tasks" with value 5 shows "Open
				// tasks 5".
				case "GVText": {
						string txtstr = aControl.Data.CleanInvalidXmlChars();
						if (IsStaticBreak(txtstr)) {
							ret = GenericControl.CreateClearDiv(anOwner);
							break;
						}

						GenericControl label = new GenericControl(anOwner, "span");
						label.ID = aControl.Id;
						ret = label;

						label.ClassName = "static_text";
						if (!string.IsNullOrEmpty(txtstr)) {
							if(aControl.ControlDef.LinkDef.IsPersInfoLink)
							{
								GPPersonalInfoLink link = GetPersInfoLink(anOwner, aControl.ControlDef.LinkDef);
								string val = "0";
								if (link != null)
									val = link.Value;
								txtstr += " " + val;
							}

							txtstr = WebUtility.HtmlEncode(txtstr);
							label.InnerHtml = Utils.ReplaceNewLinesWithHtmlBreaks(txtstr);
						} else label.InnerHtml = "&nbsp;";

						if (label != null && !string.IsNullOrEmpty(aControl.Hint)) label.Attributes["title"] = aControl.Hint.CleanInvalidXmlChars();
						
						if (!aControl.ControlDef.LinkDef.IsEmpty) {
							SetGuideViewLinkAttributes(anOwner, label, aControl, aTabIndex);
						}

					}
					break;
				// ValueControl is built with Create rather than CreateContent, and gets the focus
				// marker class when the control has a tab index.
				case "ValueControl": {
						ValueControl ctrl = new ValueControl(anOwner, aControl);
						ctrl.TabIndex = aTabIndex;
						ctrl.Create();
						ret = ctrl;
						if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					}
					break;
				// The picker gets a tab index only when the control has one, and its final index
				// is then passed back to the caller.
				case "Picture": {
						PicturePicker ctrl = new PicturePicker(anOwner, aControl);
						ctrl.ID = aControl.Id;
						if (aControl.HasTabIndex)
							ctrl.TabIndex = aTabIndex;
						if (!string.IsNullOrEmpty(aControl.Picture))
							ctrl.PictureSrc = AlfaRunTimeEnv.GetTmpRelFilePath(aControl.Picture);
						ctrl.CreateContent(true);
						if (aControl.HasTabIndex) {
							aTabIndex = ctrl.TabIndex;
							ctrl.AddClass(FocusMarkerClass);
						}
						ret = ctrl;
					}
					break;
				// The subtype picks the icon size. A non-empty Source makes the image a link when
				// a navigation link can be built. A caption turns the image into a two-row table
				// with the icon above the caption. Free-size icons take the control height.
				case "Icon": {
						string iconName = aControl.Picture;
						switch (aControl.SubType) {
							case "IconLarge":
								iconName = AlfaRunTimeEnv.GetGalleryIconFullPath(iconName, AlfaIconType.Large);
								break;
							case "IconFree":
								iconName = AlfaRunTimeEnv.GetGalleryIconFullPath(iconName, AlfaIconType.Free);
								break;
							case "Icon":
							default:
								iconName = AlfaRunTimeEnv.GetGalleryIconFullPath(iconName, AlfaIconType.Small);
								break;
						}

						GenericControl divWithAnchor = null;
						// Create a link, if a view is defined.
						if (string.IsNullOrEmpty(aControl.Source) == false) {
							AlfaActionInfo ainfo = new AlfaActionInfo();
							ainfo.Reference = aControl.View.BaseReference;
							ainfo.View = aControl.Source;
							int seqNum = 0;
							if (aControl.View.IsSecondaryView) seqNum = 1;
							string link = ControlRenderingHelper.CreateViewNavigationLink(anOwner, "Application.aspx", ainfo, seqNum, null);
							if (!string.IsNullOrEmpty(link)) {
								divWithAnchor = new GenericControl(anOwner, "a");
								divWithAnchor.ClassName = "view_link fcs";
								divWithAnchor.Style["color"] = ColorTranslator.ToHtml(anOwner.GuiScheme.LinkForeColor);
								divWithAnchor.ID = aControl.Id + "_a"; // To be backwards compatible.
								divWithAnchor.SetTabIndexAttribute(aTabIndex);
								SetLinkUrl(divWithAnchor, link);
								if (!string.IsNullOrEmpty(aControl.Hint)) divWithAnchor.Attributes["title"] = aControl.Hint.CleanInvalidXmlChars();
							}
						}
						GenericControl img = null;
						if (!string.IsNullOrEmpty(aControl.Caption)) {
							GenericControl table = new GenericControl(anOwner, "table");
							GenericControl tr = table.CreateControl("tr");
							GenericControl td = table.CreateControl("td");
							td.Style["text-align"] = "center";
							img = td.CreateControl("img");
							img.Attributes["src"] = iconName;
							img.Style["margin"] = string.Format("{0}px {1}px {2}px {3}px", aControl.Style.Margin.Top, aControl.Style.Margin.Right, aControl.Style.Margin.Bottom, aControl.Style.Margin.Left);
							if (aControl.SubType == "IconFree") {
								img.Style["height"] = aControl.Height.ToString() + "px";
							}

							tr = table.CreateControl("tr");
							td = table.CreateControl("td");
							td.Style["text-align"] = "center";
							td.InnerText = aControl.Caption.CleanInvalidXmlChars();
							img = table;
						} else {
							img = new GenericControl(anOwner, "img");
							img.Attributes["src"] = iconName;
							img.Style["margin"] = string.Format("{0}px {1}px {2}px {3}px", aControl.Style.Margin.Top, aControl.Style.Margin.Right, aControl.Style.Margin.Bottom, aControl.Style.Margin.Left);
							if (aControl.SubType == "IconFree") {
								img.Style["height"] = aControl.Height.ToString() + "px";
							}
						}

						if (divWithAnchor != null) {
							divWithAnchor.Controls.Add(img);
							ret = divWithAnchor;
						} else {
							ret = img;
							ret.ID = aControl.Id;
						}
						ret.TabIndex = aTabIndex;
					}
					break;
				// User pictures use the app's user button picture from the temp folder, or a
				// system placeholder when it is empty; other pictures resolve by icon type. An
				// empty picture definition leaves src empty.
				case "GVPicture":
					{
						string iconNameGV = "";
						if (!aControl.ControlDef.PictDef.IsEmpty) {
							if (aControl.ControlDef.PictDef.UserPicture) {
								if (anOwner.App.UserButtonPicture != "")
									iconNameGV = AlfaRunTimeEnv.GetTmpRelFilePath(anOwner.App.UserButtonPicture);
								else
									iconNameGV = AlfaRunTimeEnv.GetSystemIconFullPath("UnknownUserBigGray.png");
							} else {
								iconNameGV = aControl.ControlDef.PictDef.IconName;
								switch (aControl.ControlDef.PictDef.IconType) {
									case AlfaIconType.Large:
										iconNameGV = AlfaRunTimeEnv.GetGalleryIconFullPath(iconNameGV, AlfaIconType.Large);
										break;
									case AlfaIconType.Free:
										iconNameGV = AlfaRunTimeEnv.GetGalleryIconFullPath(iconNameGV, AlfaIconType.Free);
										break;
									case AlfaIconType.Flag:
										iconNameGV = AlfaRunTimeEnv.GetGalleryIconFullPath(iconNameGV, AlfaIconType.Flag);
										break;
									case AlfaIconType.Small:
									default:
										iconNameGV = AlfaRunTimeEnv.GetGalleryIconFullPath(iconNameGV, AlfaIconType.Small);
										break;
								}
							}
						}

						GenericControl img = new GenericControl(anOwner, "img");
						img.Attributes["src"] = iconNameGV;
						img.Style["margin"] = string.Format("{0}px {1}px {2}px {3}px", aControl.Style.Margin.Top, aControl.Style.Margin.Right, aControl.Style.Margin.Bottom, aControl.Style.Margin.Left);
						if (aControl.ControlDef.PictDef.IconType == AlfaIconType.Free) {
							img.Style["height"] = aControl.Height.ToString() + "px";
						}

						if (aControl.ControlDef.LinkDef.IsEmpty == false)
						{
							SetGuideViewLinkAttributes(anOwner, img, aControl, aTabIndex);
						}

						ret = img;
						ret.ID = aControl.Id;
						ret.TabIndex = aTabIndex;
					}
					break;
				case "WidgetPicture": {
						ret = WidgetPictureControl.Create(anOwner, aControl);
						ret.TabIndex = aTabIndex;
					}
					break;
				case "WidgetText": {
						WidgetTextControl wdgtXtCtrl = WidgetTextControl.Create(anOwner, aControl);
						ret = wdgtXtCtrl;
					}
					break;
				// Object profile toolbars become a POToolBar outside design mode. Other
				// presentation objects first copy their error, except Info, to a view that has
				// none, then become a POControl.
				case "Presentation":
				case "DataGrid":
				case "PropertyGrid": {
						AlfaPresentationObject po = aControl.PresentationObject;
						if (po != null) {
							if (aControl.SubType.Equals("ObjectProfileToolBar")) {
								if (po.HasToolBar) {
									if (anOwner.App.WebAppMode != AlfaWebAppMode.Design) {
										POToolBar toolbar = new POToolBar(anOwner, po);
										toolbar.TabIndex = aTabIndex;
										toolbar.CreateContent(true);
										ret = toolbar;
									}
								}
							} else {
								if (po.View.ErrorState.Error == AppError.None &&
									po.ErrorState.Error != AppError.None &&
									po.ErrorState.Error != AppError.Info) {
									po.View.ErrorState.Error = po.ErrorState.Error;
									po.View.ErrorState.Message = po.ErrorState.Message;
								}

								POControl poCtrl = POControl.CreatePOControl(anOwner, aControl, bFixedSize, aTabIndex);
								ret = poCtrl;
							}
                        }
						if (ret != null && aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					}
					break;
				case "LifecycleEditor": {
						LifecycleEditor lcEditor = new LifecycleEditor(anOwner, aControl);
						lcEditor.TabIndex = aTabIndex;
						lcEditor.ID = aControl.Id;
						lcEditor.CreateContent(true);
						ret = lcEditor;
						if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					}
					break;
				// Sorts the group's children in place. Attributes groups float each child inline
				// after advancing the index by one. Floating groups hand their final index back.
				// Plain group boxes use one index themselves and position each child absolutely
				// inside.
				case "GroupBox":
					aControl.Controls.Sort();
					if (aControl.SubType == "Attributes") {
						AttributeGroupControl agc = new AttributeGroupControl(anOwner, aControl);
						agc.TabIndex = aTabIndex;
						agc.Create();
						for (int i = 0; i < aControl.Controls.Count; i++) {
							AlfaControl subctrl = aControl.Controls[i];
							aTabIndex++;
							GenericControl widgetSubCtrl = CreateControl(anOwner, subctrl, false, ref aTabIndex);
							agc.AddControl(widgetSubCtrl);
							if (string.IsNullOrEmpty(widgetSubCtrl.Style["display"])) widgetSubCtrl.Style["display"] = "inline-block";
							widgetSubCtrl.Style["float"] = "left";

							if (aControl.View.ObjectViewMode == ObjectViewMode.Cockpit && subctrl.Type == "StaticText" && IsStaticBreak(subctrl)) {
								widgetSubCtrl.ClassName = "break_line";
			
								int minLeftPadding = 8;
								int minRightPadding = 10;
								// Cockpit break lines span the group width minus padding. Example:
								// width 400 with padding ignored gives 400 - (8 + 10) * 2 = 364.
								// With padding left 5 and right 4, padLeft = 5 + 8 + min(16, 12) =
								// 25, so width 375, and the margin-right becomes 12px because 16 -
								// 4 exceeds 8.
								int width = aControl.Width - 36;
								int minMargin = 16;
								if (IgnorePadding(aControl)) {
								    width = aControl.Width - (minLeftPadding + minRightPadding) * 2;
								} else {
									AlfaControlStyle sties = GenericControl.GetStyleToApply(anOwner, aControl);
									int padLeft = sties.Padding.Left + minLeftPadding + Math.Min(minMargin, sties.Padding.Right + minLeftPadding);
									width = aControl.Width - padLeft;
									if (minMargin - sties.Padding.Right > minLeftPadding)
										widgetSubCtrl.Style["margin-right"] = (minMargin - sties.Padding.Right).ToString(CultureInfo.InvariantCulture) + "px !important";
								}
								widgetSubCtrl.Style["width"] = width.ToString(CultureInfo.InvariantCulture) + "px";
							}

							if (widgetSubCtrl is ValueControl) ((ValueControl)widgetSubCtrl).SetSize(aControl);
						}
						ret = agc;
					} else if (aControl.SubType == "Floating") {
						FloatingGroupBox ctrl = new FloatingGroupBox(anOwner, aControl);
						ctrl.TabIndex = aTabIndex;
						ctrl.CreateContent();
						aTabIndex = ctrl.TabIndex;
						ret = ctrl;
					} else {
						WebGroupBox ctrl = new WebGroupBox(anOwner, aControl);
						ctrl.ID = aControl.Id;
						ctrl.Caption = aControl.Caption;
						ctrl.TabIndex = aTabIndex++;
						ctrl.CreateContent(true);
						for (int i = 0; i < aControl.Controls.Count; i++) {
							AlfaControl subctrl = aControl.Controls[i];
							// A child's Top is shifted up by the browser adjustment only while it
							// is created, and restored right after, so the model keeps its value.
							int adjusttopFireFox = GetControlAdjustTopFireFox(anOwner, subctrl);
							subctrl.Top -= adjusttopFireFox;

							aTabIndex++;
							GenericControl webCtrl = CreateControl(anOwner, subctrl, false, ref aTabIndex);
							if (webCtrl != null) {
								webCtrl.SetStyleFromControl(subctrl);
								if (subctrl.Type != "ValueControl" && subctrl.HasCaptionControl) CreateCaptionControl(ctrl, webCtrl, subctrl);
								ctrl.Controls.Add(webCtrl);
								SetControlAbsPosition(webCtrl, subctrl);
							}
							subctrl.Top += adjusttopFireFox;
						}
						ret = ctrl;
					}
					break;
				case "Button": {
						WebButton wbtn = new WebButton(anOwner, aControl);
						wbtn.ID = aControl.Id;
						wbtn.Caption = aControl.Caption;
						wbtn.TabIndex = aTabIndex;
						// Default buttons get the primary style only in Wizard and Workflow views.
						if (aControl.ControlDef.DefaultButton) {
							wbtn.Default = true;
							if ((aControl.View.ViewType == AlfaViewType.Wizard || aControl.View.ViewType == AlfaViewType.Workflow))
								wbtn.SetPrimaryStyle();
						}
						wbtn.CreateContent(true);
						wbtn.Attributes["type"] = aControl.Type;
						wbtn.Attributes["subtype"] = aControl.SubType;
						wbtn.AddClass("view_btn");
						if (aControl.ControlDef.Submit == true) wbtn.Attributes["submit"] = "true";
						ret = wbtn;
						if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					}
					break;
				// The effective subtype is chosen first. Date-valued controls become Calendar.
				// Enabled Edit controls with look-ahead typing and a suggestor become
				// EditLookahead, outside show mode and without ARIA.
				case "Edit":
				case "Memo": {
						// Check for subtypes first.
						string subType = aControl.SubType;
						if (alfaCtrlDef.ValueType == AlfaValueType.Date) subType = "Calendar";
						if (aControl.Type == "Edit" && alfaCtrlDef.EnableLookAheadTyping && aControl.Suggestor != null && aControl.Enabled
							&& !aControl.View.IsShowMode && !anOwner.UseAria) subType = "EditLookahead";
						switch (subType)
						{
							case "Color":
								ColorPicker clrCtrl = new ColorPicker(anOwner, aControl);
								clrCtrl.ID = aControl.Id;
								// Get background color from Data.
								if (string.IsNullOrEmpty(aControl.Data) == false)
								{
									try
									{
										clrCtrl.Color = ColorTranslator.FromHtml(aControl.Data);
									}
									catch { }
								}
								if (aControl.ControlDef.Submit) clrCtrl.Attributes["submit"] = "true";
								clrCtrl.TabIndex = aTabIndex;
								clrCtrl.CreateContent(true);
								ret = clrCtrl;
								break;

							case "Calendar":
								DatePickerHtmlControl dpCtrl = new DatePickerHtmlControl(anOwner, aControl);
								dpCtrl.ID = aControl.Id;
								dpCtrl.TabIndex = aTabIndex;
								if (!string.IsNullOrEmpty(aControl.Data)) {
									try {
										dpCtrl.Date = DateTime.Parse(aControl.Data, ci.DateTimeFormat);
									} catch { }
								}
								dpCtrl.CreateContent(true);
								ret = dpCtrl;
								break;

							case "EditLookahead":
								EditLookahead lakCtrl = new EditLookahead(anOwner, aControl);
								lakCtrl.TabIndex = aTabIndex;
								lakCtrl.ID = aControl.Id;
								lakCtrl.MaxLength = aControl.MaxLength;
								if (aControl.SubType.Equals("Password", StringComparison.InvariantCultureIgnoreCase)) lakCtrl.Type = Edit.EditType.Password;
								lakCtrl.Pattern = WebUtils.GetControlValidator(aControl);
								lakCtrl.Text = aControl.Data.CleanInvalidXmlChars();

								// For the browsers flagged by IsIE or IsFirefox, disabled or
								// show-mode edits become read-only with grey colours; the shared
								// tail then leaves them enabled.
								if ((anOwner.IsIE || anOwner.IsFirefox) && (aControl.Enabled == false || aControl.View.IsShowMode == true)) {
									lakCtrl.ReadOnly = true;
									lakCtrl.ForeColor = ColorTranslator.FromHtml("#999999");
									lakCtrl.BackColor = ColorTranslator.FromHtml("#EFEFEF");
								}
								lakCtrl.CreateContent(true);
								if (subType == "CodeEdit") lakCtrl.AddClass("codeedt");
								ret = lakCtrl;
								break;

							default:
								// Only Memo controls can use rich text, which selects the HTML
								// editor; all others become a plain Edit, multi-line for Memo.
								bool useRichText = aControl.Type == "Memo" ? aControl.UseRichTextData : false;
								if (useRichText) {
									// Initialize DevExpress Rich Text Editor
									DevExpBasedHtmlEditor webHTMLEditor = new DevExpBasedHtmlEditor(anOwner, aControl) { TabIndex = aTabIndex };
									webHTMLEditor.ID = aControl.Id;
									webHTMLEditor.CreateContent(true);
									ret = webHTMLEditor;
								} else {
									Edit ctrl = new Edit(anOwner, aControl);
									ctrl.TabIndex = aTabIndex;
									ctrl.ID = aControl.Id;
									if(aControl.Type.Equals("Memo")) { 
										ctrl.MultiLine = true; 
									}
									ctrl.MaxLength = aControl.MaxLength;
									if (aControl.SubType.Equals("Password", StringComparison.InvariantCultureIgnoreCase)) ctrl.Type = Edit.EditType.Password;
									ctrl.Pattern = WebUtils.GetControlValidator(aControl);
									ctrl.Text = aControl.Data.CleanInvalidXmlChars();

									if ((anOwner.IsIE || anOwner.IsFirefox) && (aControl.Enabled == false || aControl.View.IsShowMode == true)) {
										ctrl.ReadOnly = true;
										ctrl.ForeColor = ColorTranslator.FromHtml("#999999");
										ctrl.BackColor = ColorTranslator.FromHtml("#EFEFEF");
									}
									ctrl.CreateContent(true);
									if (subType == "CodeEdit") ctrl.AddClass("codeedt");
									ret = ctrl;
								}
								break;
						}
						if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					}
					break;
				case "EditableComboBox":
					EditableCombobox edtCmbBox = new EditableCombobox(anOwner, aControl);
					edtCmbBox.SetFromAlfaControl(aControl);
					edtCmbBox.TabIndex = aTabIndex;
					edtCmbBox.CreateContent(true);
					ret = edtCmbBox;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					break;
				case "ComboBox":
				case "CheckedComboBox":
					Combobox cmbBox = new Combobox(anOwner, aControl);
					cmbBox.SetFromAlfaControl(aControl);
					cmbBox.TabIndex = aTabIndex;
					cmbBox.CreateContent(true);
					ret = cmbBox;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					break;
				case "CheckBox":
					WebCheckBox chckbx = new WebCheckBox(anOwner, aControl);
					chckbx.TabIndex = aTabIndex;
					chckbx.ID = aControl.Id;
					// In stacked layouts the checkbox keeps its own caption only in one-column
					// stacks, unless it sits in a group box with preserved layout. Checked when
					// Data equals "True" in any case.
					bool caption = true;
					if (aControl.View.IsStackedLayout()) {
						var options = aControl.GetHostingControlLayout();
						if (!aControl.IsInGroupBox() || !options.PreserveLayoutInGroupBoxes) caption = (options.StackType == AlfaGuiScheme.EditorRenderingOptioins.Stack.OneColumn);
					}
					if (caption) chckbx.Caption = aControl.Caption;
					chckbx.Checked = aControl.Data.Equals("True", StringComparison.InvariantCultureIgnoreCase);
					if (aControl.ControlDef.Submit) chckbx.Attributes["submit"] = "true";
					chckbx.CreateContent(true);
					ret = chckbx;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					break;
				case "EditSearch":
					EditSearch esctrl = new EditSearch(anOwner, aControl, true, false);
					esctrl.TabIndex = aTabIndex;
					esctrl.RefImage = aControl.RefImage;
					esctrl.ID = aControl.Id;
					if (aControl.ControlDef.Submit) esctrl.Attributes["submit"] = "true";
					esctrl.CreateContent(true);
					ret = esctrl;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					break;
				case "RoleEditSearch":
					// Role searches get the control's role search reference as a custom search.
					AlfaReference customSearch = aControl.GetRoleEditorSearch_Role();
					EditSearch ressctrl = new EditSearch(anOwner, aControl, true, false, customSearch);
					ressctrl.TabIndex = aTabIndex;
					ressctrl.RefImage = aControl.RefImage;
					ressctrl.ID = aControl.Id;
					if (aControl.ControlDef.Submit) ressctrl.Attributes["submit"] = "true";
					ressctrl.CreateContent(true);
					ret = ressctrl;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					break;
				case "TimePicker":
					TimePicker tpCtrl = new TimePicker(anOwner, aControl);
					tpCtrl.TabIndex = aTabIndex;
					tpCtrl.ID = aControl.Id;
					if (aControl.ControlDef.Submit) tpCtrl.Attributes["submit"] = "true";
					if (!string.IsNullOrEmpty(aControl.Data)) {
						try {
							tpCtrl.Time = DateTime.Parse(aControl.Data, ci.DateTimeFormat);
						} catch { }
					}
					tpCtrl.CreateContent(true);
					ret = tpCtrl;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					break;
				case "ListBox":
					WebListBox wlb = new WebListBox(anOwner, aControl);
					wlb.TabIndex = aTabIndex;
					wlb.ID = aControl.Id;

					if (!AlfaDataSet.IsNullOrEmpty(aControl.DataSet)) {
						ListBoxBase.GetItemsFromDataset(aControl.DataSet, wlb.Items);
					}
					wlb.CreateContent(true);
					ret = wlb;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					break;
				case "Slider":
					Slider sliderControl = new Slider(anOwner, aControl);
					sliderControl.TabIndex = aTabIndex;
					sliderControl.ID = aControl.Id;
					sliderControl.CreateContent(true);
					ret = sliderControl;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					if (aControl.ControlDef.Submit) ret.Attributes["submit"] = "true";
					break;
				case "SimpleTab":
					SimpleTabControl simpleTabControl = new SimpleTabControl(anOwner, aControl);
					simpleTabControl.TabIndex = aTabIndex;
					simpleTabControl.ID = aControl.Id;
					simpleTabControl.CreateContent(true);
					ret = simpleTabControl;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					if (aControl.ControlDef.Submit) ret.Attributes["submit"] = "true";
					break;
				case "CheckedListBox":
					ListBoxBase clb;

					// This check must be maintained in two places (This one and POWebControl.cs)
					if (aControl.ShowMultiSelectWithSearch == false)
						clb = new CheckedListBox(anOwner, aControl);
					else
						clb = new MultiEditSearch(anOwner, aControl);

					clb.TabIndex = aTabIndex;
					clb.ID = aControl.Id;
					if (!AlfaDataSet.IsNullOrEmpty(aControl.DataSet)) {
						ListBoxBase.GetItemsFromDataset(aControl.DataSet, clb.Items);
					}
					if (aControl.ControlDef.Submit) clb.Attributes["submit"] = "true";
					clb.CreateContent(true);
					ret = clb;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					break;
				// Items use the row index as value and the row's ref image as text;
				// PutControlValues later reads these indexes back. The checked variant also copies
				// row selection.
				case "ReorderControl":
					ReorderControl rc = new ReorderControl(anOwner, aControl);
					rc.TabIndex = aTabIndex;
					rc.ID = aControl.Id;
					rc.Checkable = false;
					if (!AlfaDataSet.IsNullOrEmpty(aControl.DataSet)) {
						for (int i = 0; i < aControl.DataSet.Count; i++) {
							AlfaRefImage a = aControl.DataSet.GetRefImage(i, " ", true);
							ValuePair item = new ValuePair(a.Image, i.ToString());
							rc.Items.Add(item);
						}
					}
					rc.CreateContent(true);
					ret = rc;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					break;
				case "CheckedReorderControl":
					ReorderControl crc = new ReorderControl(anOwner, aControl);
					crc.TabIndex = aTabIndex;
					crc.ID = aControl.Id;
					crc.Checkable = true;
					if (!AlfaDataSet.IsNullOrEmpty(aControl.DataSet)) {
						for (int i = 0; i < aControl.DataSet.Count; i++) {
							AlfaRefImage a = aControl.DataSet.GetRefImage(i, " ", true);
							ValuePair item = new ValuePair(a.Image, i.ToString());
							crc.Items.Add(item);
							if (aControl.DataSet[i].IsSelected) item.Selected = true;
						}
					}
					crc.CreateContent(true);
					ret = crc;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					break;
				case "FileSelector":
					FilePickerBase fpick = null;
					// OldFilePicker selects the older picker, which also receives Data as its
					// text.
					if (aControl.ControlDef.OldFilePicker) {
						fpick = new FilePickerOld(anOwner, aControl);
						((FilePickerOld)fpick).Text = aControl.Data;
					} else fpick = new FilePicker(anOwner, aControl);
					fpick.TabIndex = aTabIndex;
					fpick.ID = aControl.Id;
					fpick.CreateContent(true);
					ret = fpick;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					break;
				// Rows with an empty image become separators; selected rows are preselected.
				case "RadioButtonGroup":
					RadioButtonGroup radiobuttongroup = new RadioButtonGroup(anOwner, aControl);
					radiobuttongroup.TabIndex = aTabIndex;
					radiobuttongroup.ID = aControl.Id;
					if (!AlfaDataSet.IsNullOrEmpty(aControl.DataSet)) {
						for (int i = 0; i < aControl.DataSet.Count; i++) {
							string img = aControl.DataSet.GetRefImage(i, " ").Image;
							ValuePair item = new ValuePair(img, i.ToString());
							radiobuttongroup.Items.Add(item);
							if (aControl.DataSet[i].IsSelected) item.Selected = true;
							if (img == "") item.Separator = true;
						}
					}
					if (aControl.ControlDef.Submit) radiobuttongroup.Attributes["submit"] = "true";
					radiobuttongroup.CreateContent(true);
					ret = radiobuttongroup;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					break;
				case "Html":
					HtmlControl htmlCtrl = new HtmlControl(anOwner, aControl);
					htmlCtrl.TabIndex = aTabIndex;
					htmlCtrl.CreateContent(true);
					ret = htmlCtrl;
					if (aControl.HasTabIndex) ret.AddClass(FocusMarkerClass);
					break;
				// Unknown types render a light grey placeholder box showing the type name at the
				// control's size.
				default:
					ret = new GenericControl(anOwner, "span");
					ret.TabIndex = aTabIndex;
					ret.InnerText = aControl.Type;
					ret.Style["width"] = aControl.Width.ToString() + "px";
					ret.Style["height"] = aControl.Height.ToString() + "px";
					ret.Style["border"] = "1px solid lightgray";
					ret.Style["color"] = "lightgray";
					break;
			}

			if (ret != null) {
				// Everything except Tab and rich-text Memo is shown inline-block; invisible
				// controls are then hidden regardless.
				if (aControl.Type != "Tab" && !(aControl.Type == "Memo" && aControl.UseRichTextData)) ret.Style["display"] = "inline-block";

				// Input controls are disabled when disabled or in show mode, except Edit controls
				// on the IsIE/IsFirefox browsers, which became read-only above. For those browsers
				// a disabled input also gets an empty placeholder.
				bool disable = aControl.Enabled == false || aControl.View.IsShowMode == true;
				if (aControl.ControlDef.IsInputControl && !((anOwner.IsIE || anOwner.IsFirefox) && ret is Edit)) {
					ret.Disabled = disable;
				}
				if ((aControl.ControlDef.IsInputControl && (anOwner.IsIE || anOwner.IsFirefox)) & disable)
				{
					ret.SetPlaceholderAttribute("");
				}

				if (aControl.Visible == false) ret.Style["display"] = "none";
				if (anOwner.App.WebAppMode == AlfaWebAppMode.View) {
					ret.SetName(aControl.Name);
				}

				// The caller's counter is raised to the control's TabIndex if the control advanced
				// past it.
				if (aTabIndex < ret.TabIndex)
					aTabIndex = ret.TabIndex;
			}

			if (ret != null) {
				// An empty tooltip is filled with the hint, plus the user hint on a new line when
				// present. ValueControl and WidgetPicture are left alone.
				if (string.IsNullOrEmpty(ret.Tooltip) && !(ret is ValueControl) && aControl.Hint != "" && aControl.Type != "WidgetPicture") {
					ret.Tooltip = aControl.Hint + (string.IsNullOrEmpty(aControl.UserHint) ? "" : Environment.NewLine + aControl.UserHint);
				}

				if (ret is DatePickerHtmlControl)
				{
					// Date pickers append the current culture's short date pattern to the tooltip.
					ret.Tooltip += "\r\n" + Tr.Translate("Date format:") + " " + System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
				}
			}

			if (anOwner.UseAria) {
				// With ARIA, the caption becomes the aria-label unless one is already set;
				// ValueControl is skipped.
				if (aControl.Type != "ValueControl" && !string.IsNullOrEmpty(aControl.Caption) && string.IsNullOrEmpty(ret.Attributes["aria-label"])) {
					ret.Attributes["aria-label"] = aControl.Caption.CleanInvalidXmlChars();
				}
			}

			return ret;
		}

		public static void SetLinkUrl(GenericControl a, string aLink)
		{
			// An empty link leaves the element with neither href nor alfaview attribute.
			if (string.IsNullOrEmpty(aLink)) return;

			// A "?Navigate_ExternalUrl=" prefix marks an external URL, opened in a new window with the
			// prefix removed. Any other link is kept in the alfaview attribute for the client to
			// navigate.
			if (aLink.StartsWith("?Navigate_ExternalUrl=")) {
				aLink = aLink.Replace("?Navigate_ExternalUrl=", "");
				a.Attributes["href"] = aLink;
				a.Attributes["target"] = "_blank";
			} else {
				a.Attributes["alfaview"] = aLink;
			}
		}

		/// <summary>
		/// Absolute placement for fixed layouts; Tab controls stay in normal flow. In RTL the Left
		/// value is applied as the right offset, mirroring the layout. Width applies only when not
		/// negative. Text types use word-break when auto-sized, else their height. Buttons set a
		/// height only when it is not 20, other controls only for a custom height.
		/// </summary>
		public static void SetControlAbsPosition(GenericControl aWebCtrl, AlfaControl aCtrl) {
			if (aCtrl.Type.Equals("Tab"))
				return; // Don't position Tab pages absolutely.

			aWebCtrl.Style["position"] = "absolute";

			if(aWebCtrl.Owner.IsRTL) {
				aWebCtrl.Style["right"] = aCtrl.Left.ToString() + "px";
			} else {
				aWebCtrl.Style["left"] = aCtrl.Left.ToString() + "px";
			}
			aWebCtrl.Style["top"] = aCtrl.Top.ToString() + "px";
			if (aCtrl.Width >= 0) {
				aWebCtrl.Style["width"] = aCtrl.Width.ToString() + "px";
			}

			if (aCtrl.Type.Equals("StaticText") || aCtrl.Type.Equals("GVText") || aCtrl.Type.Equals("WidgetText") ) {
				if (aCtrl.AutoSize)
					aWebCtrl.Style["word-break"] = "break-word";
				else {
					if (aCtrl.Height >= 0) aWebCtrl.Style["height"] = aCtrl.Height.ToString() + "px";
				}
			} else if (aCtrl.Type.Equals("Button")) {
				if (aCtrl.Height != 20) // Buttons should have standard height, but it may not be 20.
					aWebCtrl.Style["height"] = aCtrl.Height.ToString() + "px";
			} else {
				if (aCtrl.HasCustomHeight) aWebCtrl.Style["height"] = aCtrl.Height.ToString() + "px";
			}
		}

		/// <summary>
		/// Applies the same width and height rules as SetControlAbsPosition, without positioning,
		/// for stacked rows.
		/// </summary>
		public static void SetStackedControlSize(GenericControl aWebCtrl, AlfaControl aCtrl) {
			if (aCtrl.Width >= 0) {
				aWebCtrl.Style["width"] = aCtrl.Width.ToString() + "px";
			}

			if (aCtrl.Type.Equals("StaticText") || aCtrl.Type.Equals("GVText") || aCtrl.Type.Equals("WidgetText")) {
				if (aCtrl.AutoSize)
					aWebCtrl.Style["word-break"] = "break-word";
				else {
					if (aCtrl.Height >= 0) aWebCtrl.Style["height"] = aCtrl.Height.ToString() + "px";
				}
			} else if (aCtrl.Type.Equals("Button")) {
				if (aCtrl.Height != 20) // Buttons should have standard height, but it may not be 20.
					aWebCtrl.Style["height"] = aCtrl.Height.ToString() + "px";
			} else {
				if (aCtrl.HasCustomHeight) aWebCtrl.Style["height"] = aCtrl.Height.ToString() + "px";
			}
		}
        
		/// <summary>
		/// Places the caption 18px above the control at the same horizontal offset and width, on
		/// one line with ellipsis; it is hidden along with the control. Example: a control at Top
		/// 50 gets its caption at 32px. Mandatory controls get "*" and aria-required.
		/// </summary>
		public static GenericControl CreateCaptionControl(GenericControl aParent, GenericControl aCtrl, AlfaControl alfaControl) {
			bool useLabel = false; // Chrome is having issues getting position of labels.
			GenericControl capt = aParent.CreateControl(useLabel ? "label" : "div");
			if (useLabel) capt.Attributes["for"] = alfaControl.Id;
			capt.ID = alfaControl.Id + "_cap";

			capt.Style["position"] = "absolute";
			if (aParent.Owner.IsRTL) {
				capt.Style["right"] = alfaControl.Left.ToString() + "px";
			} else {
				capt.Style["left"] = alfaControl.Left.ToString() + "px";
			}
			capt.Style["top"] = (alfaControl.Top - 18).ToString() + "px";
			capt.Style["display"] = "block";
			capt.Style["white-space"] = "nowrap";
			capt.Style["overflow-x"] = "hidden";
			capt.Style["overflow-y"] = "visible";
			capt.Style["text-overflow"] = "ellipsis";
			capt.Style["width"] = alfaControl.Width.ToString(CultureInfo.InvariantCulture) + "px";
			if (!alfaControl.Visible) capt.Style["display"] = "none";
			GenericControl span = capt.CreateControl("span");
			string txt_cap = alfaControl.Caption.CleanInvalidXmlChars();
			if (alfaControl.ControlDef.Presence == PropPresence.Always) {
				span.ClassName = "ctrl_cap_mandatory";
				txt_cap += "*";
				aCtrl.SetAriaRequired();
				aCtrl.Attributes["aria-required"] = "true";
			} else {
				span.ClassName = "ctrl_cap";
			}
			span.InnerText = txt_cap;
			capt.Attributes["title"] = txt_cap;


			return capt;
		}

		/// <summary>
		/// Adds a translation globe only when DoesControlShowTranslationSign returns the base
		/// reference, class and property. The icon and tooltips depend on whether the instance and
		/// property are automatically translatable.
		/// </summary>
		public static void AddGlobeToControl(GenericControl aParent, AlfaControl aCtrl) {
			Tuple<QuanoLix.AlfaReference, AlfaClass, AlfaProperty> controlInfo = AlfaView.DoesControlShowTranslationSign(aCtrl);
			if (controlInfo != null) {
				AlfaReference baseRef = controlInfo.Item1;
				AlfaClass controlClass = controlInfo.Item2;
				AlfaProperty controlProp = controlInfo.Item3;

				string icon = "Translation22x22.png";
				string icon_auto = "Translation22x22_auto2.png";
				string icon_manu = "Translation22x22_manu2.png";
				GenericControl globe_button = aParent.CreateControl("img");
				globe_button.ID = aCtrl.Id + "_glb";
				globe_button.AddClass("globe_image");

				bool instanceAutoTranslatable = aCtrl.View.BaseInstance.Class.IsInstanceAutoTranslatable;
				if(instanceAutoTranslatable) instanceAutoTranslatable = aCtrl.View.BaseInstance.Class.IsPropertyAutoTranslatable(controlProp.Name);								
				// A thread data slot may map references to property lists. The entry for this base
				// reference is removed here, and each of its properties is marked "Manual" in the
				// view's NoAutoTranslatableProps.
				var disableAutoDataTranslation = System.Threading.Thread.GetData(System.Threading.Thread.GetNamedDataSlot("DisableAutoDataTranslation")) as Dictionary<AlfaReference, AlfaStrArray>;
				if (disableAutoDataTranslation != null)
				{
					if (disableAutoDataTranslation.ContainsKey(baseRef))
                    {
						AlfaStrArray props = new AlfaStrArray();
						disableAutoDataTranslation.TryGetValue(baseRef, out props);
						disableAutoDataTranslation.Remove(baseRef);

						for (int i = 0; props != null && i < props.Count; i++)
						{
							aCtrl.View.NoAutoTranslatableProps.Add(props[i], "Manual");
						}
					}
				}
					
				bool propertyAutoTranslatable = instanceAutoTranslatable;
				if(propertyAutoTranslatable) propertyAutoTranslatable = AlfaTranslationManager.IsInstancePropertyAutoTranslatable(aCtrl.View.ModelSource, baseRef, controlProp.Name);
				// A NoAutoTranslatableProps entry overrides the translation manager: an empty
				// value means auto-translatable, "Manual" means not.
				if (aCtrl.View.NoAutoTranslatableProps.Count > 0)
				{
					if (aCtrl.View.NoAutoTranslatableProps.ContainsKey(controlProp.Name))
					{
						string value = "";
						aCtrl.View.NoAutoTranslatableProps.TryGetValue(controlProp.Name, out value);
						propertyAutoTranslatable = string.IsNullOrEmpty(value);
					}
				}
					
				string tr1 = "This field will not be translated for this {0} via the automated translation capability. It may be manually translated. Select a language in the language selector at the bottom of the editor/wizard and enter the translation in this field.";
				string tr2 = "This field may be manually translated. Select a language in the language selector at the bottom of this editor/wizard and enter the translation in this field.";

                string stereotype = "";
				// The message names the stereotype caption, or else the stereotype name, falling
				// back to the class caption and then the class name when that is empty.
				string classOrStereotypeCaption = aCtrl.View.BaseInstance.StereotypeName;
				AlfaStereotype str = controlClass.Stereotypes.Find(classOrStereotypeCaption);
				if (str != null && !string.IsNullOrEmpty(str.Caption)) classOrStereotypeCaption = str.Caption;
				classOrStereotypeCaption = Tr.TranslateMM(classOrStereotypeCaption);
				if (string.IsNullOrEmpty(classOrStereotypeCaption))
				{
					string className = controlClass.Caption;
					if (string.IsNullOrEmpty(className)) className = controlClass.Name;
					className = Tr.TranslateMM(className);
					stereotype = className;
				}
				else
				{
					stereotype = classOrStereotypeCaption;
				}
				string tr3 = Tr.Translate("This field will be translated to all secondary languages via the automated translation capability.");
				string tr4 = Tr.Translate("This field will be translated to all other (primary and secondary) languages via the automated translation capability.");

				if (instanceAutoTranslatable)
				{
					AlfaTranslationManager translationManager = new AlfaTranslationManager(aCtrl.View.ModelSource);
					// With automated translations disabled globally, the globe falls back to the
					// plain manual icon. CheckTranslateToPrimary switches the wording to include
					// primary languages.
					if (!AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
					{
						instanceAutoTranslatable = false;
					} else
					if (translationManager.CheckTranslateToPrimary())
					{
						tr3 = tr4;
					}
				}

				string tr3a = string.Format(Tr.Translate(tr1), stereotype);
				string tr4a = Tr.Translate(tr2);

				if (instanceAutoTranslatable)
				{
					// Each state stores the other state's icon, value and tooltip in src_2,
					// next_value and tooltip_2. Auto-translated fields start with current_value
					// "Manual" as the next choice, manual ones the reverse.
					if (propertyAutoTranslatable)
					{
						globe_button.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath(icon_auto);
						globe_button.Attributes["src_2"] = AlfaRunTimeEnv.GetSystemIconFullPath(icon_manu);
						globe_button.Attributes["current_value"] = "Manual";
						globe_button.Attributes["next_value"] = "";
						globe_button.AddClass("ctrl_glb");
						globe_button.Tooltip = tr3;
						globe_button.Attributes["tooltip_2"] = tr3a;
					}
					else
					{
						globe_button.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath(icon_manu);
						globe_button.Attributes["current_value"] = "";
						globe_button.Attributes["next_value"] = "Manual";
						globe_button.AddClass("ctrl_glb_NotAutoTr");
						globe_button.Attributes["src_2"] = AlfaRunTimeEnv.GetSystemIconFullPath(icon_auto);
						globe_button.Tooltip = tr3a;
						globe_button.Attributes["tooltip_2"] = tr3;
					}
				} else
				{
					globe_button.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath(icon);
					globe_button.Tooltip = tr4a;
				}
				globe_button.Attributes["propName"] = controlProp.Name;
				// In fixed layouts the globe sits 2px right of the control and 2px below its top.
				// Example: Left 100, Width 200, Top 40 give left 302px and top 42px.
				if(aCtrl.View.IsStackedLayout() == false) {
					globe_button.Style["position"] = "absolute";
					if(aParent.Owner.IsRTL) {
						globe_button.Style["right"] = (aCtrl.Left + aCtrl.Width + 2).ToString() + "px";
					} else {
						globe_button.Style["left"] = (aCtrl.Left + aCtrl.Width + 2).ToString() + "px";
					}
					globe_button.Style["top"] = (aCtrl.Top + 2).ToString() + "px";
					if (!aCtrl.Visible) globe_button.Style["display"] = "none";
				}
				globe_button.Style["height"] = "25px";
				globe_button.Style["width"] = "25px";				
			}
		}

		/// <summary>
		/// Maps the blocked tag name, compared upper-case, to a readable description; any tag not
		/// listed is reported as active content.
		/// </summary>
		static string BuildUserFriendlyInvalidHtmlSourceName(AlfaHtmlValidationException anException) {
			switch (anException.TagName.ToUpperInvariant()) {
				case "SOURCE":
				case "AUDIO":
				case "IMG":
				return Tr.Translate("Embedded image content");
				case "IFRAME":
				return Tr.Translate("In-line Frame embedding external content");
				case "EMBED":
				return Tr.Translate("Embedded external content");
				case "A":
				return Tr.Translate("URL scheme");
				default:
				return Tr.Translate("Java Script or similar active content");
            }
		}

		/// <summary>
		/// Writes posted values back into the view. It returns at once in show mode, without an XML
		/// document or without a data element. Only the first data element is read; each CtrlVal
		/// child is matched to a control by id. Unknown, invisible and disabled controls are
		/// skipped.
		/// </summary>
		public static void PutControlValues(AlfaView aView, PresentationEvent ev) {
			if (aView.IsShowMode) return;
			if (ev.XmlDocument == null || ev.XmlDocument.DocumentElement == null) return;

			XmlNodeList list = ev.XmlDocument.GetElementsByTagName("data");
			if ((list.Count == 0)) return;

			XmlElement data = list[0] as XmlElement;

			for (int i = 0; i < data.ChildNodes.Count; i++) {
				XmlElement node = data.ChildNodes[i] as XmlElement;
				if (node == null || !node.Name.Equals("CtrlVal")) continue;

				AlfaControl aCtrl = aView.FindControlById(node.GetAttribute("id"));
				if (aCtrl == null) continue;
				if (!aCtrl.Visible || !aCtrl.Enabled) continue;
				switch (aCtrl.Type) {
					case "Edit":
					case "Memo":
					case "EditableComboBox": {
							string textVal;
							// Rich-text memos post plain text in "text" and HTML in "value"; an
							// HTML value of "null" counts as empty. HTML that fails the content
							// policy throws AlfaSolutionException, which stops processing of the
							// remaining controls.
							if ("Memo" == aCtrl.Type && aCtrl.UseRichTextData == true) {
								textVal = node.GetAttribute("text");
								string rawHTML = node.GetAttribute("value");
								if (rawHTML == null) rawHTML = "";
								if (rawHTML == "null") rawHTML = "";
								if (rawHTML.HasContent()) {
                                    try {
										rawHTML = HtmlContentValidator.ValidateRichTextHtmlFragment(rawHTML, aView.ModelSource.ViewManager).Html;

									}
									catch (AlfaHtmlValidationException ex) {
										var editorContentErrorTemplate = Tr.Translate("The text provided is not compliant with the HTML-content policy. The following non-permitted HTML-content was detected: {0}. Please correct the content and save again.");
										var reasonForBlocking = BuildUserFriendlyInvalidHtmlSourceName(ex);
										throw new AlfaSolutionException(string.Format(editorContentErrorTemplate, reasonForBlocking));
                                    }
								}
								aCtrl.RichTextData = rawHTML;
							} else
								textVal = node.GetAttribute("value");

							if (!string.IsNullOrEmpty(textVal)) {
								aCtrl.Data = textVal.CleanInvalidXmlChars();
								// Check for dates
								if (aCtrl.ControlDef.ValueType == AlfaValueType.Date || aCtrl.ControlDef.ValueType == AlfaValueType.Date || aCtrl.ControlDef.ValueType == AlfaValueType.TimeSpan) {
									try {
										DateTime dt = DateTime.Parse(aCtrl.Data, new CultureInfo("en-GB"));
										AlfaDateTimeValue v = new AlfaDateTimeValue(aCtrl.ControlDef.ValueType);
										v.Set(dt);
										aCtrl.Data = v.ToString();
									} catch { }
								}
							} else aCtrl.Data = "";
							aView.PutControlData(aCtrl);
						}
						break;
					case "TimePicker": {
							string textVal = node.GetAttribute("value");
							if (!string.IsNullOrEmpty(textVal)) {
								try {
									DateTime dt = AlfaDateTimeValue.GetTimeValue(textVal);
									AlfaDateTimeValue v = new AlfaDateTimeValue();
									v.Set(dt);
									aCtrl.Data = v.ToString();
								} catch { }
							} else aCtrl.Data = "";
							aView.PutControlData(aCtrl);
						}
						break;
					case "ComboBox":
					case "RadioButtonGroup": {
							// Value is a row index; a non-numeric or out-of-range index leaves
							// nothing selected, but the cleared selection is still put. An empty
							// dataset skips the control entirely.
							if (AlfaDataSet.IsNullOrEmpty(aCtrl.DataSet)) break;
							aCtrl.DataSet.ClearSelect();
							string textVal = node.GetAttribute("value");
							if (!string.IsNullOrEmpty(textVal)) {
								try {
									int row = int.Parse(textVal);
									if (!AlfaDataSet.IsNullOrEmpty(aCtrl.DataSet) && row >= 0 && row < aCtrl.DataSet.Count) {
										aCtrl.DataSet.Select(row, true);
									}
								} catch { }
							}
							aView.PutControlData(aCtrl);
						}
						break;
					case "CheckedComboBox":
					case "CheckedListBox": {
							if (AlfaDataSet.IsNullOrEmpty(aCtrl.DataSet)) break;
							aCtrl.DataSet.ClearSelect();
							string textVal = node.GetAttribute("value");
							if (!string.IsNullOrEmpty(textVal)) {
								// Value is a space-separated list of row indexes. Example: "0 2"
								// selects rows 0 and 2. A non-numeric entry makes int.Parse throw
								// out of this method.
								AlfaStrArray arr = new AlfaStrArray(textVal.Trim(), ' ');
								for (int i1 = 0; i1 < arr.Count; i1++) {
									int row = int.Parse(arr[i1]);
									if (row >= 0 && row <= aCtrl.DataSet.Count)
										aCtrl.DataSet.Select(row, true);
								}
							}
							aView.PutControlData(aCtrl);
						}
						break;
					case "ReorderControl":
					case "CheckedReorderControl": {
							if (AlfaDataSet.IsNullOrEmpty(aCtrl.DataSet)) break;
							AlfaDataSetRowArray tmpRows = new AlfaDataSetRowArray();
							string textVal = node.GetAttribute("value");
							if (!string.IsNullOrEmpty(textVal)) {
								// Value is "order;checked". Example: "2 0 1;0" rebuilds the rows
								// as 2, 0, 1 and, for the checked variant, marks row 0 selected.
								// Rows not listed are dropped, since the dataset rows are replaced
								// by the collected ones.
								AlfaStrArray arrFields = new AlfaStrArray(textVal.Trim(), ';');
								AlfaStrArray arrSelectedList = new AlfaStrArray(arrFields[0], ' ');
								AlfaStrArray arrCheckedList = null;
								if (arrFields.Count > 1)
									arrCheckedList = new AlfaStrArray(arrFields[1], ' ');
								for (int i1 = 0; i1 < arrSelectedList.Count; i1++) {
									string str = arrSelectedList[i1];
									int row = int.Parse(str);
									if (row >= 0 && row <= aCtrl.DataSet.Count) {
										aCtrl.DataSet[row].IsSelected = false;
										tmpRows.Add(aCtrl.DataSet[row]);
										if (aCtrl.Type == "CheckedReorderControl") {
											if (arrCheckedList != null && arrCheckedList.IndexOf(str) >= 0) {
												aCtrl.DataSet[row].IsSelected = true;
											}
										}
									}
								}
							}
							aCtrl.DataSet.Rows.Clear();
							aCtrl.DataSet.Rows.Add(tmpRows);
							aView.PutControlData(aCtrl);
						}
						break;
					case "CheckBox": {
							string textVal = node.GetAttribute("value");
							if (!string.IsNullOrEmpty(textVal)) {
								// "true" in any case becomes "True"; any other non-empty text
								// becomes "False".
								if (textVal.Equals("true", StringComparison.InvariantCultureIgnoreCase))
									aCtrl.Data = "True";
								else aCtrl.Data = "False";
							} else aCtrl.Data = "";
							aView.PutControlData(aCtrl);
						}
						break;
					case "EditSearch": {
							string textVal = node.GetAttribute("value");
							if (string.IsNullOrEmpty(textVal)) {
								aCtrl.RefImage = new AlfaRefImage();
								aCtrl.Data = "";
							} else {
								// The value is an AlfaReference string, with the display text in
								// the image attribute.
								AlfaReference r = new QuanoLix.AlfaReference(textVal);
								string img = node.GetAttribute("image");
								if (img == null) img = "";
								aCtrl.RefImage = new AlfaRefImage(r, img);
							}
							aView.PutControlData(aCtrl);
						}
						break;
					case "RoleEditSearch": {
							string textVal = node.GetAttribute("value");
							// Clearing resets the reference, data and responsible image; a value
							// sets only the responsible image.
							if (string.IsNullOrEmpty(textVal)) {
								aCtrl.RefImage = new AlfaRefImage();
								aCtrl.Data = "";
								aCtrl.ResponsibleImage = new AlfaRefImage();
							} else {
								AlfaReference r = new QuanoLix.AlfaReference(textVal);
								string img = node.GetAttribute("image");
								if (img == null) img = "";
								aCtrl.ResponsibleImage = new AlfaRefImage(r, img);
							}
							aView.PutControlData(aCtrl);
						}
						break;
					case "LifecycleEditor": {
							// Lifecycle phases are updated in place from the node; PutControlData
							// is not called for this type.
							ObjectPhaseContainer phases = aCtrl.UserData as ObjectPhaseContainer;
							if (phases == null) break;
							LifecycleEditor.SetDataFromXml(phases, node);
						}
						break;
					case "FileSelector": {
							string textVal = node.GetAttribute("value");
							if (!string.IsNullOrEmpty(textVal)) aCtrl.Data = textVal;
							else aCtrl.Data = "";
							aView.PutControlData(aCtrl);
						}
						break;
					case "Slider": {
							string textVal = node.GetAttribute("value");
							// Slider.PutControlData prepares the control from the raw value before
							// the view reads it.
							Slider.PutControlData(aCtrl, textVal); // Prepare the aControl before capturing 
							aView.PutControlData(aCtrl);
						}
						break;
					case "Presentation":
					case "DataGrid":
						// Presentation subtypes read their own values. Every subtype then reaches
						// the PutControlData call after the inner switch.
						string subType = aCtrl.SubType;
						switch (subType) {
							case "DecisionTree":
								// Decision Tree control.
								AlfaPresentationDecisionTree dt = aCtrl.PresentationObject as AlfaPresentationDecisionTree;
								DecisionTreeControl.SetValue(dt, node);
								break;
							case "SelectorBasedObjectView":
								string textVal = node.GetAttribute("value");
								if (string.IsNullOrEmpty(textVal)) {
									aCtrl.RefImage = new AlfaRefImage();
									aCtrl.Data = "";
								} else {
									AlfaReference r = new QuanoLix.AlfaReference(textVal);
									string img = node.GetAttribute("image");
									if (img == null) img = "";
									aCtrl.RefImage = new AlfaRefImage(r, img);
								}
								break;
							case "HtmlView":
								string jsResult = node.GetAttribute("value");
								if (jsResult.HasContent()) {
									aCtrl.JavaScriptResult = jsResult;
									aView.PutControlData(aCtrl);
								}
								break;
							default:
								AlfaPresentationDataSet prDataSet = aCtrl.PresentationObject as AlfaPresentationDataSet;
								if (prDataSet != null) {
									prDataSet.PutControlValues(node);
								}
								break;
						}
						aView.PutControlData(aCtrl);
						break;
				}
			}
		}

		/// <summary>
		/// Adds a 1x1 transparent div that holds a tab stop at the top-left for direction -1, or
		/// the bottom-right for any other value; the dir attribute carries the direction.
		/// </summary>
		public static GenericControl CreateTabCapture(GenericControl aParent, int aTabIndex, int aDirection) {
			// This is used from the TypeScript (in GCustomizableEditorView.ts) and must stay the same in all aspects.

			GenericControl capt = aParent.CreateControl("div");
			capt.ClassName = "tab_capture";
			capt.Style["background-color"] = "transparent";
			capt.Style["position"] = "absolute";
			if (aDirection == -1) {
				capt.Style["left"] = "0px";
				capt.Style["top"] = "0px";
			} else {
				capt.Style["right"] = "0px";
				capt.Style["bottom"] = "0px";
			}
			capt.Style["width"] = "1px";
			capt.Style["height"] = "1px";
			capt.SetTabIndexAttribute(aTabIndex);
			capt.Attributes["dir"] = aDirection.ToString();
			return capt;
		}

		/// <summary>
		/// Submits every control in the array that has a presentation object and is a master.
		/// </summary>
		public static void SubmitMasters(AlfaView aView, AlfaControlArray controlsToCheck) {
			for (int i = 0; i < controlsToCheck.Count; i++) {
				AlfaControl aCtrl = controlsToCheck[i];
				if (aCtrl.PresentationObject != null && aCtrl.IsMaster)
					aView.SubmitControl(aCtrl);
			}
		}

		public static string GetInvalidDockingMessage(AlfaView aView, AlfaControlArray docked, AlfaControlArray undocked) {
			// {1} is a newline. Each control line lists its name and its left and top positions in
			// invariant format.
			string msg = string.Format(Tr.Translate("The view you have opened has an invalid layout caused by a problem in your configuration. Please provide the following information to your solution designer: {1}Name of view: {0}. {1}Conflicting interface controls and their left and top positions:"), aView.Name, Environment.NewLine);
			msg += Environment.NewLine + Tr.Translate("Docked controls:");
			for (int i = 0; i < docked.Count; i++) {
				AlfaControl cntrl = docked[i];
				msg += Environment.NewLine + Tr.Translate( "Name") + ": " + cntrl.Name + ", " + Tr.Translate("Left") + ": " + cntrl.Left.ToString(CultureInfo.InvariantCulture) + ", " + Tr.Translate("Top") + ": " + cntrl.Top.ToString(CultureInfo.InvariantCulture);
			}
			msg += Environment.NewLine + Tr.Translate("Undocked controls:");
			for (int i = 0; i < undocked.Count; i++) {
				AlfaControl cntrl = undocked[i];
				msg += Environment.NewLine + Tr.Translate("Name") + ": " + cntrl.Name + ", " + Tr.Translate("Left") + ": " + cntrl.Left.ToString(CultureInfo.InvariantCulture) + ", " + Tr.Translate("Top") + ": " + cntrl.Top.ToString(CultureInfo.InvariantCulture);
			}
			return msg;
		}

		public static void SetInvalidDockingMessage(GenericControl aCtrl, AlfaView aView, AlfaControlArray docked, AlfaControlArray undocked) {
			// The message replaces the control's content, with newlines turned into br tags.
			aCtrl.InnerHtml = GetInvalidDockingMessage(aView, docked, undocked).Replace(Environment.NewLine, "<br>");
		}

		/// <summary>
		/// Check if a presentation control exists in both dock and undocked arrays. 
		/// </summary>
		public static List<AlfaControlArray> CheckDockingLayout(AlfaControlArray docked, AlfaControlArray undocked) {
			// Returns [docked presentations, undocked presentations] when both lists are
			// non-empty, otherwise null.
			List<AlfaControlArray> ret = null;
			AlfaControlArray presDock = new AlfaControlArray();
			for (int i = 0; i < docked.Count; i++) {
				AlfaControl aCtrl = docked[i];
				if (aCtrl.Type == "Presentation") presDock.Add(aCtrl);
			}
			AlfaControlArray presUndock = new AlfaControlArray();
			for (int i = 0; i < undocked.Count; i++) {
				AlfaControl aCtrl = undocked[i];
				if (aCtrl.Type == "Presentation") presUndock.Add(aCtrl);
			}
			if (presDock.Count > 0 && presUndock.Count > 0) {
				ret = new List<AlfaControlArray>(2);
				ret.Add(presDock);
				ret.Add(presUndock);
			}
			return ret;
		}

		/// <summary>
		/// Makes a guide view element a focusable link. Topic and personal info links wire app-link
		/// events and drop the pointer cursor when no operation is available. CreateObject,
		/// StartNewWorkflow and IDoc call guide page script functions with the control definition
		/// name. Help passes a file path, and External passes a checked URL or mailto target.
		/// </summary>
		public static void SetGuideViewLinkAttributes(IContentProvider anOwner, GenericControl aCtrl, AlfaControl aControl, int aTabIndex)
		{
			aCtrl.AddClass("gv_link");
			aCtrl.SetTabIndexAttribute(aTabIndex);

			bool showPointer = true;
			GuideViewLinkDef def = aControl.ControlDef.LinkDef;
			switch(def.LinkType)
			{
				case GuideViewLinkDef.Type.Topic:
				case GuideViewLinkDef.Type.PersInfoEmail:
				case GuideViewLinkDef.Type.PersInfoChatContact:
				case GuideViewLinkDef.Type.PersInfoCallContact:
				case GuideViewLinkDef.Type.PersInfoTopicLink:
					string opLink = GetGuideViewAppLinkOperation(anOwner, def);
					if (opLink != "")
					{
						GPRenderer.SetAppLinkClientEvents(aCtrl, opLink, false);
					} else showPointer = false;
					break;
				case GuideViewLinkDef.Type.CreateObject:
					aCtrl.Attributes["onclick"] = "window.guidePage.CreateObjectClicked('" + aControl.ControlDef.Name + "')";
					aCtrl.Attributes["onkeydown"] = "window.guidePage.CreateObjectKeyDown(event, '" + aControl.ControlDef.Name + "')";
					break;
				case GuideViewLinkDef.Type.StartNewWorkflow:
					aCtrl.Attributes["onclick"] = "window.guidePage.StartWorkflowClicked('" + aControl.ControlDef.Name + "')";
					aCtrl.Attributes["onkeydown"] = "window.guidePage.StartWorkflowKeyDown(event, '" + aControl.ControlDef.Name + "')";
					break;
				case GuideViewLinkDef.Type.Help:
					aCtrl.Attributes["filepath"] = def.FilePath;
					aCtrl.Attributes["onclick"] = "window.guidePage.HelpLinkClicked(event)";
					aCtrl.Attributes["onkeydown"] = "window.guidePage.HelpLinkKeyDown(event)";
					break;
				case GuideViewLinkDef.Type.External:
					// The URL (or the email address for email links) is validated. An invalid
					// target is passed as an empty href with false, and the email is URL-encoded
					// behind a mailto prefix.
					bool isUrl = GPRenderer.IsValidAbsoluteUrlWithProtocolPrefix(def.EmailLink ? def.Email : def.Url, def.EmailLink);
					string emailLink = HttpUtility.UrlEncode(def.Email);
					string extHRef = isUrl ? (def.EmailLink ? emailLink : def.Url) : "";
					aCtrl.Attributes["onclick"] = $"window.guidePage.ExternalLinkClicked(event, \"{(def.EmailLink ? "mailto:" : "")}{extHRef}\",{isUrl.ToString(CultureInfo.InvariantCulture).ToLowerInvariant()})";
					break;
				case GuideViewLinkDef.Type.IDoc:
					aCtrl.Attributes["onclick"] = "window.guidePage.IDocLinkClicked('" + aControl.ControlDef.Name + "', false)";
					aCtrl.Attributes["onkeydown"] = "window.guidePage.IDocLinkKeyDown(event, '" + aControl.ControlDef.Name + "', false)";
					break;
			}

			if(showPointer) aCtrl.Style["cursor"] = "pointer";
		}

		/// <summary>
		/// Builds the app-link operation string. Personal info links use the link's attribute value
		/// unencrypted. Other destinations combine a navigation prefix, the base reference and the
		/// escaped view name, append any arguments, and encrypt the result with AlfaUrlManager.
		/// Example: GraphicView, BaseRef "R" and view "My View" give the prefix plus
		/// "R&amp;View=My%20View" before encryption.
		/// </summary>
		public static string GetGuideViewAppLinkOperation(IContentProvider anOwner, GuideViewLinkDef aDef)
		{
			string opLink = "";
			if (aDef.IsPersInfoLink)
			{
				GPPersonalInfoLink pLink = GetPersInfoLink(anOwner, aDef);
				if (pLink != null) opLink = PrideRen.AlfaPresentationManager.GetGPLinkAttributeValue(pLink, true);
			}
			else
			{
				switch (aDef.AppLinkDestination)
				{
					case GPAppLinkType.ObjectView:
						opLink = PrideRen.AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.SelectObject_NoUrlParsing) + Uri.EscapeDataString(aDef.ObjectName);
						break;
					case GPAppLinkType.DataWorkbench:
						opLink = AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.Navigate_OpenDataWorkbench) + "0-0-0&View=" + Uri.EscapeDataString(aDef.ObjectName);
						break;
					case GPAppLinkType.Solution:
						opLink = AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.SolutionQueryParam) + aDef.BaseRef + "&View=" + Uri.EscapeDataString(aDef.ObjectName);
						break;
					case GPAppLinkType.Role:
					case GPAppLinkType.RepresentedRole:
						opLink = AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.OpenRole_NoUrlParsing) + aDef.BaseRef + "&View=" + Uri.EscapeDataString(aDef.ObjectName);
						break;
					case GPAppLinkType.GraphicView:
						opLink = AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.Navigate_OpenGraphicView) + aDef.BaseRef + "&View=" + Uri.EscapeDataString(aDef.ObjectName);
						break;
				}
				if (aDef.Arguments != "") opLink += "&" + GPAppLink.GetParametersString(aDef.Arguments);

				opLink = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<AlfaUrlManager>(AlfaRunTimeEnv.HostServiceProvider).EncryptUrlDataString(opLink);
			}

			return opLink;
		}

		/// <summary>
		/// Maps the personal info link type to the owner's topic link of that kind; types not
		/// listed fall back to Email.
		/// </summary>
		private static GPPersonalInfoLink GetPersInfoLink(IContentProvider anOwner, QuanoLix.GuideViewLinkDef aDef)
		{
			GPPersonalInfoLink pLink = null;
			GPPersonalInfoLink.PersLinkTyp pType = GPPersonalInfoLink.PersLinkTyp.Email;
			switch (aDef.LinkType)
			{
				case QuanoLix.GuideViewLinkDef.Type.PersInfoEmail:
					pType = GPPersonalInfoLink.PersLinkTyp.Email;
					break;
				case QuanoLix.GuideViewLinkDef.Type.PersInfoChatContact:
					pType = GPPersonalInfoLink.PersLinkTyp.ChatContact;
					break;
				case QuanoLix.GuideViewLinkDef.Type.PersInfoCallContact:
					pType = GPPersonalInfoLink.PersLinkTyp.CallContact;
					break;
				case QuanoLix.GuideViewLinkDef.Type.PersInfoTopicLink:
					pType = GPPersonalInfoLink.PersLinkTyp.CustomLink;
					break;
			}
			pLink = anOwner.App.PersInfoTopic.Links.GetByType(pType);
			return pLink;
		}

		public static bool IsStaticBreak(AlfaControl aControl) {
			bool bIsBreak = false;
			// Null Data gives null, which never matches.
			string staticTextStr = aControl.Data?.Trim().CleanInvalidXmlChars();
			bIsBreak = IsStaticBreak(staticTextStr);
			return bIsBreak;
		}

		public static bool IsStaticBreak(string aStr) {
			// Exact match to "<break>" ignoring case; StaticText trims before calling, GVText does
			// not.
			bool bIsBreak = string.Equals(aStr, "<break>", StringComparison.InvariantCultureIgnoreCase);
			return bIsBreak;
		}

		/// <summary>
		/// Returns 18 for browsers flagged by IsFireFoxOrChromeV86OrLater when the parent is a
		/// captioned plain GroupBox (not Attributes or Floating); otherwise 0.
		/// </summary>
		public static int GetControlAdjustTopFireFox(IContentProvider anOwner, AlfaControl aControl) {
			int adjusttopFireFox = 0;
			bool FireFoxV86 = anOwner.IsFireFoxOrChromeV86OrLater;
			if (FireFoxV86 && aControl.Parent != null)
			{
				AlfaControl parent_ctrl = aControl.Parent as AlfaControl;
				if (parent_ctrl != null && parent_ctrl.Type == "GroupBox" && !(parent_ctrl.SubType == "Attributes") && !(parent_ctrl.SubType == "Floating") && !string.IsNullOrEmpty(parent_ctrl.Caption))
				{
					adjusttopFireFox = 18;
				}
			}

			return adjusttopFireFox;
		}
	}
}
