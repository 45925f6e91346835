/*
 * Builds the presentation model for a diagram designer view: caption, last-update text, drawing
 * model, left and right toolbars, toolbox, and a set of element ids derived from one base id.
 * Create stores the open mode in an instance field before building anything, because IsVisible and
 * the toolbar builders read that field to drop editing commands in Report mode. Toolbar entries
 * all go through CreateToolbarItem, which turns a "-" caption into a separator and resolves icon
 * paths. The toolbox comes from the diagram engine's available buttons: semantic groups first, the
 * "__std__" group last, and each button is mapped to an item by CreateToolboxItem using
 * standardIconMap or the gallery path.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using MibeNor.Model.Configuration;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web;

namespace PrideRen.NextGen.PresentationModelFactories
{
    internal class DiagramDesignerModelFactory : BasePresentationFactory
    {
		/// <summary>
		/// Set by every Create call and read by IsVisible, CreateLeftToolbar and the menu builders,
		/// so it only holds the right value while that call's model is being built.
		/// </summary>
		private AlfaDiagramOpenInfo.OpenMode mode;
		private const int headerHeight = 30;
		private const int footerHeight = 62;

		private readonly IAlfaPresentationManagerAccessor _pmAccessor;
		private readonly IRuntimePathManager _runtimePathManager;
		private readonly BriritorRuntimeOptions _runtimeOptions;

		public DiagramDesignerModelFactory(IAlfaPresentationManagerAccessor pmAccessor, IRuntimePathManager runtimePathManager, IOptions<BriritorRuntimeOptions> rtOptions)
			: base(pmAccessor)
		{
			_pmAccessor = pmAccessor;
			_runtimePathManager = runtimePathManager;
			_runtimeOptions = rtOptions.Value;
		}

		/// <summary>
		/// Builds the full designer model for one diagram. The toolbox step reads aDiagram.Engine,
		/// so a diagram with an engine is expected.
		/// </summary>
		public DiagramDesignerModel Create(AlfaDiagram aDiagram, AlfaDiagramOpenInfo.OpenMode aMode)
		{
			// Must come first: the toolbar builders in the initializer below check this mode, and
			// a stale value from an earlier call would show or hide the wrong commands.
			this.mode = aMode;

			// GetRequiredService throws InvalidOperationException when DiagramModelFactory is not
			// registered, rather than returning null.
			var diagramDrawingModelFactory = pm.ModelSource.ServiceProvider.GetRequiredService<DiagramModelFactory>();

			// Prepare the model
			var model = new DiagramDesignerModel
			{
				DiagramCaption = this.GetDiagramCaption(aDiagram),
				OverviewCaption = Tr.Translate("Pan Diagram"),
				LastUpdateText = this.GetDiagramLastUpdateText(aDiagram),
				Diagram = diagramDrawingModelFactory.Create(aDiagram, DiagramModelFactory.BuildMode.DiagramDesign),
				LeftToolbar = this.CreateLeftToolbar(aDiagram),
				RightToolbar = this.CreateRightToolbar(),
				Toolbox = CreateToolbox(aDiagram)
            };
			// All element ids share this base so the client can find every part of one designer.
			// For example, an Id of "abc" gives "cont_abc", "overview_abc", "tb_abc", "tbox_abc"
			// and "cmenu_abc".
			model.Id = GetPresentationObjectId(aDiagram);
			model.ContainerId = String.Concat("cont_",model.Id);
			model.OverviewId = String.Concat("overview_", model.Id);
			model.ActionToolbarId = String.Concat("tb_", model.Id);
			model.ToolboxId = String.Concat("tbox_", model.Id);
			model.ContextMenuId = String.Concat("cmenu_", model.Id);
            return model;
		}

		/// <summary>
		/// Reuses the engine's presentation object id when it is an AlfaPresentationObject;
		/// otherwise it makes a fresh one each call. String.Join puts '_' between its two parts, so
		/// the fallback looks like "dd__" followed by the base-36 value.
		/// </summary>
		private string GetPresentationObjectId(AlfaDiagram aDiagram)
		{
			if (aDiagram != null && aDiagram.Engine.PresentationObject != null && aDiagram.Engine.PresentationObject is AlfaPresentationObject)
			{
				return (aDiagram.Engine.PresentationObject as AlfaPresentationObject).Id;
			}
			return String.Join('_',"dd_", Base36Utility.CreateBase36Guid());
		}


		/// <summary>
		/// Only an empty name falls back to "Diagram"; a null Name is not equal to "" and is
		/// returned as is.
		/// </summary>
		private string GetDiagramCaption(AlfaDiagram aDiagram)
		{
			if (aDiagram != null && aDiagram.Name != "")
				return aDiagram.Name;
			return "Diagram";
		}

		/// <summary>
		/// The date comes from ToShortDateString, so its format follows the current culture. A
		/// diagram without TechInfo gets an empty string rather than null.
		/// </summary>
		private string GetDiagramLastUpdateText(AlfaDiagram aDiagram)
		{
			if (aDiagram != null && aDiagram.TechInfo != null)
			{
				return String.Format(Tr.Translate("Last update by {0}, on {1}"),
									aDiagram.TechInfo.TechAuthor,
									aDiagram.TechInfo.TechLastUpdate.ToShortDateString());
			}
			return "";
		}

		/// <summary>
		/// Items are added in display order, and "-" captions become separators. In Report mode the
		/// clipboard group, the text/decoration, show/hide and link menus, reset shape and diagram
		/// settings are all left out. In the shown IsVisible, rescan, edit, details and subst
		/// always return true.
		/// </summary>
		private MenuModel CreateLeftToolbar(AlfaDiagram aDiagram)
		{
			MenuModel result = new MenuModel();

            if (IsVisible("ddc-act-rescan"))
                result.Items.Add(CreateToolbarItem("alfa alfa-icon-refresh-cw-04", "", "ddc-act-rescan", Tr.Translate("Refresh Diagram")));
            if (IsVisible("ddc-act-edit"))
				result.Items.Add(CreateToolbarItem("alfa alfa-icon-edit", "", "ddc-act-edit", Tr.Translate("Edit Object")));
			if (IsVisible("ddc-act-details"))
				result.Items.Add(CreateToolbarItem("alfa alfa-icon-navigate-button", "", "ddc-act-details", Tr.Translate("Navigate To Content Area")));

			result.Items.Add(CreateToolbarItem("", "-", "", ""));

            if (IsVisible("ddc-act-subst"))
				result.Items.Add(CreateToolbarItem("alfa alfa-icon-repeat-03", "", "ddc-act-subst", Tr.Translate("Replace with Object")));

			// Goes between "Replace with Object" and Undo. It adds one dropdown that also carries
			// the engine's custom action buttons.
			CreateAddReferenceObjectsMenu(result, aDiagram);

			result.Items.Add(CreateToolbarItem("alfa alfa-icon-flip-backward", "", "ddc-undo", Tr.Translate("Undo")));
			result.Items.Add(CreateToolbarItem("alfa alfa-icon-flip-forward", "", "ddc-redo", Tr.Translate("Redo")));

			// Report mode skips the whole clipboard group together with its leading separator.
			if (mode != AlfaDiagramOpenInfo.OpenMode.Report)
			{
				result.Items.Add(CreateToolbarItem("", "-", "", ""));

				result.Items.Add(CreateToolbarItem("alfa alfa-icon-scissors-cut-02", "", "ddc-cut", Tr.Translate("Cut")));
				result.Items.Add(CreateToolbarItem("alfa alfa-icon-copy-07", "", "ddc-copy", Tr.Translate("Copy")));
				result.Items.Add(CreateToolbarItem("alfa alfa-icon-check-done-01", "", "ddc-paste", Tr.Translate("Paste")));
				result.Items.Add(CreateToolbarItem("alfa alfa-icon-delete", "", "ddc-delete", Tr.Translate("Delete")));
			}

			result.Items.Add(CreateToolbarItem("", "-", "", ""));

			// The color menus can return without adding anything when their menu command is not
			// visible, so this group can be shorter than four entries.
			this.CreateOutlineColorMenu(result);
			this.CreateFillColorMenu(result);
			this.CreateLineStyleMenu(result);
			this.CreateAppearanceMenu(result);

			if (this.IsVisible("ddc-act-reset_shape"))
				result.Items.Add(CreateToolbarItem("alfa alfa-icon-refresh-ccw-01", "", "ddc-act-reset_shape", Tr.Translate("Reset to Original Shape")));

            result.Items.Add(CreateToolbarItem("", "-", "", ""));

			this.CreateAlignMenu(result);
			this.CreateReorderMenu(result);
			this.CreateMatchSizeOfItemsMenu(result);

            result.Items.Add(CreateToolbarItem("", "-", "", ""));


            if (mode != AlfaDiagramOpenInfo.OpenMode.Report)
			{
				this.CreateTextAndDecorationBoxesMenu(result);
				this.CreateShowHideObjectsMenu(result);

				this.CreateDiagramLinksMenu(result);
            }

            // The separator sits inside the check, so a hidden settings command leaves no
            // separator of its own behind.
            if (IsVisible("ddc-act-diagramset"))
            {
                result.Items.Add(CreateToolbarItem("", "-", "", ""));
                result.Items.Add(CreateToolbarItem("alfa alfa-icon-settings", "", "ddc-act-diagramset", Tr.Translate("Diagram Settings") + "..."));
            }

            return result;
		}

		/// <summary>
		/// The command suffix carries the weight in points or the dash pattern, e.g. "ddc-line_4"
		/// for 4 pt and "ddc-line_DS" for a dashed line. The horizontal separator splits the
		/// weights from the styles.
		/// </summary>
		protected void CreateLineStyleMenu(MenuModel parentMenu)
		{
			var lsMenu = CreateToolbarItem("alfa alfa-icon-line-weight", "", "ddc-linemenu", Tr.Translate("Line weight"));
			parentMenu.Items.Add(lsMenu);

			lsMenu.Items.Add(CreateToolbarItem("", "1 pt", "ddc-line_1", ""));
			lsMenu.Items.Add(CreateToolbarItem("", "2 pt", "ddc-line_2", ""));
			lsMenu.Items.Add(CreateToolbarItem("", "4 pt", "ddc-line_4", ""));
			lsMenu.Items.Add(CreateToolbarItem("", "6 pt", "ddc-line_6", ""));
			lsMenu.Items.Add(CreateToolbarItem("", "8 pt", "ddc-line_8", ""));
			CreateDropdownHorSeparator(lsMenu);
			lsMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Solid Line"), "ddc-line_S", ""));
			lsMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Dashed Line"), "ddc-line_DS", ""));
			lsMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Dotted Line"), "ddc-line_D", ""));
			lsMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Dash-Dotted Line"), "ddc-line_DSD", ""));
			lsMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Dash-Dot-Dotted Line"), "ddc-line_DSDD", ""));
		}
		/// <summary>
		/// "chb_unchecked" has no space and no dot, so CreateToolbarItem treats it as a file name
		/// and gives it the path "&lt;system images folder&gt;/dd/chb_unchecked.png".
		/// </summary>
		protected void CreateAppearanceMenu(MenuModel parentMenu)
		{
			var appmMenu = CreateToolbarItem("alfa alfa-icon-layout-alt-01", "", "ddc-repmenu", Tr.Translate("Appearance"));
			parentMenu.Items.Add(appmMenu);

			appmMenu.Items.Add(CreateToolbarItem("chb_unchecked", Tr.Translate("Shadow"), "ddc-rep-shadow", ""));
			appmMenu.Items.Add(CreateToolbarItem("chb_unchecked", Tr.Translate("Rounded Border"), "ddc-rep-rborder", ""));
		}
		/// <summary>
		/// The dropdown uses the same icon as its first entry, "Bring to Front".
		/// </summary>
		protected void CreateReorderMenu(MenuModel parentMenu)
		{
			var bsmMenu = CreateToolbarItem("alfa alfa-icon-bring-to-front", "", "ddc-bsmenu", Tr.Translate("Reorder"));
			parentMenu.Items.Add(bsmMenu);

			bsmMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-bring-to-front", Tr.Translate("Bring to Front"), "ddc-br_to_f", ""));
			bsmMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-send-to-back", Tr.Translate("Send to Back"), "ddc-s_to_b", ""));
		}

		/// <summary>
		/// Eight alignment and distribution commands sit under one dropdown that shows the
		/// align-left icon.
		/// </summary>
		protected void CreateAlignMenu(MenuModel parentMenu)
		{
			var alMenu = CreateToolbarItem("alfa alfa-icon-align-left-02", "", "ddc-almenu", Tr.Translate("Align"));
			parentMenu.Items.Add(alMenu);

			alMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-align-left-02", Tr.Translate("Align Left"), "ddc-al_left", ""));
			alMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-align-horizontal-centre-02", Tr.Translate("Centered"), "ddc-al_center", ""));
			alMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-align-right-02", Tr.Translate("Align Right"), "ddc-al_right", ""));
			alMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-align-top-arrow-02", Tr.Translate("Align Top"), "ddc-al_top", ""));
			alMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-align-vertical-center-02", Tr.Translate("Align Middle"), "ddc-al_middle", ""));
			alMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-align-bottom-02", Tr.Translate("Align Bottom"), "ddc-al_bottom", ""));
			alMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-distribute-spacing-horizontal", Tr.Translate("Distribute Horizontally"), "ddc-al_disthor", ""));
			alMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-distribute-spacing-vertical", Tr.Translate("Distribute Vertically"), "ddc-al_distver", ""));
		}

		/// <summary>
		/// Width and height matching come in maximum and minimum variants, each with its own
		/// command suffix.
		/// </summary>
		protected void CreateMatchSizeOfItemsMenu(MenuModel parentMenu)
		{
			var szmMenu = CreateToolbarItem("alfa alfa-icon-same-width-min", "", "ddc-szmenu", Tr.Translate("Match Size of Items"));
			parentMenu.Items.Add(szmMenu);

			szmMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-same-width-max", Tr.Translate("Same Width (Maximum)"), "ddc-sz_wmax", ""));
			szmMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-same-width-min", Tr.Translate("Same Width (Minimum)"), "ddc-sz_wmin", ""));
			szmMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-same-height-max", Tr.Translate("Same Height (Maximum)"), "ddc-sz_hmax", ""));
			szmMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-same-height-min", Tr.Translate("Same Height (Minimum)"), "ddc-sz_hmin", ""));
		}
		/// <summary>
		/// Builds a Layout dropdown with a single "Test Layout" entry, command "ddc-layout-1".
		/// </summary>
		private void CreateLayoutMenu(MenuModel parentMenu)
		{
			var lmMenu = CreateToolbarItem("alfa alfa-icon-filter-lines", "", "ddc-ltmenu", Tr.Translate("Layout"));
			parentMenu.Items.Add(lmMenu);
			lmMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Test Layout"), "ddc-layout-1", ""));
		}
		/// <summary>
		/// The save status entries come first, followed by zoom 100% and the pan (overview) toggle.
		/// </summary>
		private MenuModel CreateRightToolbar()
        {
			MenuModel result = new MenuModel();

            CreateSaveStatusButtons(result);
			result.Items.Add(CreateToolbarItem("alfa alfa-icon-zoom-in", Tr.Translate("Zoom 100%"), "ddc-zoom100", ""));
			result.Items.Add(CreateToolbarItem("alfa alfa-icon-eye", Tr.Translate("Pan Diagram"), "ddc-overview", "")); 

            return result;
        }

        /// <summary>
        /// All four status entries are always added; this method does not choose which one is
        /// shown. The "Blank" caption is the only one not passed through translation.
        /// </summary>
        private void CreateSaveStatusButtons(MenuModel model)
        {
            MenuItemModel button;

            button = CreateToolbarItem("", "Blank", "ddc-save-status-blank", "");
            model.Items.Add(button);

            button = CreateToolbarItem("alfa alfa-icon-refresh-cw-05", Tr.Translate("Saving") + "...", "ddc-save-status-saving", "");
            model.Items.Add(button);

            button = CreateToolbarItem("alfa alfa-icon-cloud-check", Tr.Translate("Saved"), "ddc-save-status-saved", "");
            model.Items.Add(button);

            button = CreateToolbarItem("alfa alfa-icon-cloud-x", Tr.Translate("Not yet saved"), "ddc-save-status-notyetsaved", "");
            model.Items.Add(button);
        }

        /// <summary>
        /// The whole dropdown depends on "ddc-actmenu". Inside it, "ddc-act-sub" gates the
        /// default-objects and reference-update group, and custom engine actions are appended after
        /// that group.
        /// </summary>
        protected void CreateAddReferenceObjectsMenu(MenuModel parentMenu, AlfaDiagram aDiagram)
		{
			if (!IsVisible("ddc-actmenu"))
				return;

			var actMenu = CreateToolbarItem("alfa alfa-icon-add-object", "", "ddc-actmenu", Tr.Translate("Add Referenced Objects"));
			parentMenu.Items.Add(actMenu);

			if (IsVisible("ddc-act-gennet"))
				actMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Generate Relationship Network") + "...", "ddc-act-gennet", ""));

            if (IsVisible("ddc-act-sub"))
			{
				if (IsVisible("ddc-act-add_defobjs"))
					actMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Add Default Objects") + "...", "ddc-act-add_defobjs", ""));
				this.CreateDropdownHorSeparator(actMenu);

				actMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Add Referenced Objects") + "...", "ddc-act-add_sub", ""));
				actMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Update Referenced Objects") + "...", "ddc-act-sub", ""));
				actMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Update References for All Objects") + "...", "ddc-act-all_subs", ""));
				actMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Update All References Recursively") + "...", "ddc-act-all_subs_rec", ""));
			}

			this.CreateCustomActionMenu(actMenu, aDiagram);
		}

		/// <summary>
		/// Reads Engine.ActionButtons, so aDiagram and its engine must be non-null. The separator
		/// is only added when there is at least one button. Each button's own Id becomes the
		/// command, which gives the item the Id "_dd_" plus that button Id. A button captioned "-"
		/// becomes a separator.
		/// </summary>
		protected void CreateCustomActionMenu(MenuItemModel subMenu, AlfaDiagram aDiagram)
		{
			AlfaButtonArray allButtons = aDiagram.Engine.ActionButtons;
			if (allButtons.Count > 0)
			{
				this.CreateDropdownHorSeparator(subMenu);

				for (int i = 0; i < allButtons.Count; i++)
				{
					AlfaButton button = allButtons[i];
					subMenu.Items.Add(CreateToolbarItem("", button.Caption, button.Id, ""));
				}
			}
		}

		/// <summary>
		/// Uses the same "ddc-vactmenu" command as the show/hide dropdown, so both dropdowns get
		/// the Id "_dd_ddc-vactmenu". The builder is only called outside Report mode, but the font,
		/// attach-decoration and rotate entries are checked again through IsVisible.
		/// </summary>
		protected void CreateTextAndDecorationBoxesMenu(MenuModel parentMenu)
		{
			if (!IsVisible("ddc-actmenu"))
				return;

			var vactMenu = CreateToolbarItem("alfa alfa-icon-grid-01", "", "ddc-vactmenu", Tr.Translate("Text and Decoration Boxes"));
			parentMenu.Items.Add(vactMenu);

			if (this.IsVisible("ddc-act-font"))
				vactMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Edit Text Attributes") + "...", "ddc-act-font", ""));
			if (this.IsVisible("ddc-act-attachtb"))
				vactMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Attach Text Box") + "...", "ddc-act-attachtb", ""));
			if (this.IsVisible("ddc-act-attachdb"))
				vactMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Attach Decoration Box"), "ddc-act-attachdb", ""));
			if (this.IsVisible("ddc-act-rotatebox"))
				vactMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Rotate Box") + "...", "ddc-act-rotatebox", ""));
		}

		/// <summary>
		/// Hide and show are gated as a pair by "ddc-act-hide", and the two connection commands as
		/// a pair by "ddc-act-hide_a_links". The separator only goes before the connection pair.
		/// </summary>
		protected void CreateShowHideObjectsMenu(MenuModel parentMenu)
		{
			if (!IsVisible("ddc-actmenu"))
				return;

			var vactMenu = CreateToolbarItem("alfa alfa-icon-eye", "", "ddc-vactmenu", Tr.Translate("Show/Hide Objects"));
			parentMenu.Items.Add(vactMenu);

			if (this.IsVisible("ddc-act-hide"))
			{
				vactMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Hide Selected Objects"), "ddc-act-hide", ""));
				vactMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Show All Hidden Objects"), "ddc-act-show", ""));
			}

			if (this.IsVisible("ddc-act-hide_a_links"))
			{
				this.CreateDropdownHorSeparator(vactMenu);

				vactMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Hide Connections for Object"), "ddc-act-hide_a_links", ""));
				vactMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Show Hidden Connections for Object"), "ddc-act-show_a_links", ""));
			}
		}

		/// <summary>
		/// Uses the "ddc-actmenu" command, the same one as the "Add Referenced Objects" dropdown,
		/// so both get the same Id. Both link entries depend on "ddc-act-sub".
		/// </summary>
		protected void CreateDiagramLinksMenu(MenuModel parentMenu)
		{
			if (!IsVisible("ddc-actmenu"))
				return;

			var actMenu = CreateToolbarItem("alfa alfa-icon-link-04", "", "ddc-actmenu", Tr.Translate("Diagram Links"));
			parentMenu.Items.Add(actMenu);

			if (IsVisible("ddc-act-sub"))
			{
				actMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Add Link to Another Diagram") + "...", "ddc-act-assoc_def", ""));
				actMenu.Items.Add(CreateToolbarItem("", Tr.Translate("Remove Diagram Link"), "ddc-act-assoc_rem", ""));
			}
		}

		/// <summary>
		/// The palette commands use the prefix "ddc-bgc_", giving "ddc-bgc_00" to "ddc-bgc_09" for
		/// grays, "ddc-bgc_10" to "ddc-bgc_79" for the palette and "ddc-bgc_80" to "ddc-bgc_89" for
		/// used-color slots. Custom color and no-fill entries follow a separator.
		/// </summary>
		protected void CreateFillColorMenu(MenuModel parentMenu)
		{
			if (!IsVisible("ddc-bgcmenu"))
				return;

			var bgcMenu = CreateToolbarItem("alfa alfa-icon-paint-pour", "", "ddc-bgcmenu", Tr.Translate("Fill Color"));
			parentMenu.Items.Add(bgcMenu);

			var colorsMenu = CreateToolbarItem("", Tr.Translate("Palette Colors"), "ddc-bgc-palette", "");
			bgcMenu.Items.Add(colorsMenu);
			var paramName = "ddc-bgc_";
			CreateColorItems(colorsMenu, paramName);

			this.CreateDropdownHorSeparator(bgcMenu);
			bgcMenu.Items.Add(CreateToolbarItem("", Tr.Translate("More Fill Colors") + "...", "ddc-bgc-own_fill", ""));
			bgcMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-empty", Tr.Translate("No Fill"), "ddc-bgc-no_fill", ""));
		}

		/// <summary>
		/// Mirrors the fill color menu but with the "ddc-fgc_" prefix, so for example "ddc-fgc_33"
		/// is the outline counterpart of "ddc-bgc_33".
		/// </summary>
		protected void CreateOutlineColorMenu(MenuModel parentMenu)
		{
			if (!IsVisible("ddc-fgcmenu"))
				return;

			var fgcMenu = CreateToolbarItem("alfa alfa-icon-pencil-line", "", "ddc-fgcmenu", Tr.Translate("Outline Color"));
			parentMenu.Items.Add(fgcMenu);

			var colorsMenu = CreateToolbarItem("", Tr.Translate("Palette Colors"), "ddc-fgc-palette", "");
			fgcMenu.Items.Add(colorsMenu);
			var paramName = "ddc-fgc_";
			CreateColorItems(colorsMenu, paramName);

			this.CreateDropdownHorSeparator(fgcMenu);

			fgcMenu.Items.Add(CreateToolbarItem("", Tr.Translate("More Outline Colors") + "...", "ddc-fgc-own_line", ""));
			fgcMenu.Items.Add(CreateToolbarItem("alfa alfa-icon-empty", Tr.Translate("No Outline"), "ddc-fgc-no_line", ""));
		}


		/// <summary>
		/// The "-" caption makes CreateToolbarItem return an item with only IsSeparator set, with
		/// no command or Id.
		/// </summary>
		private void CreateDropdownHorSeparator(MenuItemModel subMenu)
		{
			subMenu.Items.Add(this.CreateToolbarItem("", "-", "", ""));
		}

		/// <summary>
		/// Only the listed commands depend on the mode, and they are hidden only in Report mode.
		/// Any other string, including an unknown one, returns true.
		/// </summary>
		private bool IsVisible(string aMenuCommand)
		{
			switch (aMenuCommand)
			{
				case "ddc-act-font":
				case "ddc-act-hide":
				case "ddc-act-attachdb":
				case "ddc-act-rotatebox":
				case "ddc-act-hide_a_links":
				case "ddc-act-reset_shape":
				case "ddc-act-diagramset":
					if (mode == AlfaDiagramOpenInfo.OpenMode.Report)
						return false;
					break;
			}
			return true;
		}
        
		#region Toolbox
		/// <summary>
		/// Returns null when the engine reports no buttons, which leaves the model's Toolbox null.
		/// Top-level entries act as groups: groups without MenuItems are ignored, and the group
		/// named "__std__" is held back so its buttons come after all semantic ones.
		/// </summary>
		private DiagramDesignerToolboxModel CreateToolbox(QuanoLix.AlfaDiagram aDiagram)
		{
            AlfaButtonArray allButtons = aDiagram.Engine.GetAvailableButtons();
			if (allButtons == null)
				return null;

            AlfaButtonArray stdButtons = null;

            var toolboxModel = new DiagramDesignerToolboxModel();

            foreach (AlfaButton grpButton in allButtons)
            {
                if (grpButton.MenuItems.Count > 0)
                {
                    // If several groups carry this name, the last one seen replaces the earlier
                    // ones.
                    if (grpButton.Name == "__std__")
                    {
						// standard group (will be added last)
						stdButtons = grpButton.MenuItems;
						continue;
					}

                    foreach (AlfaButton button in grpButton.MenuItems)
                    {
                        // Hidden semantic buttons are skipped here. For non-standard buttons
                        // CreateToolboxItem never changes Visible, so the item it returns is not
                        // null.
                        if (!button.Visible)
                            continue;
						
                        var item = this.CreateToolboxItem(button, false);
						toolboxModel.Items.Add(item);
                    }
                }
            }
			
			if (stdButtons != null)
			{
                #region Std. Buttons
                // The separator is only needed when semantic items come before the standard ones;
                // otherwise the toolbox would start with a separator.
                if (toolboxModel.Items.Count > 0)
                {
					toolboxModel.Items.Add(new DiagramDesignerToolboxItemModel { IsSeparator = true });
                }

                foreach (AlfaButton button in stdButtons)
                {
                    // The diagram icon button is never offered in the toolbox.
                    if (button.Name == AlfaDiagramIcon.Name)
                        continue;

                    var item = this.CreateToolboxItem(button, true);
                    // A null check is needed here: CreateToolboxItem hides standard line and
                    // polygon buttons and then returns null for them, as it does for any invisible
                    // button.
                    if (item != null)
                    {
                        toolboxModel.Items.Add(item);
                    }
                }
                #endregion
            }

            return toolboxModel;
		}

        /// <summary>
        /// Maps one engine button to a toolbox item, or to null when the button ends up invisible.
        /// The "-" check comes before the visibility check, so a separator button is kept even when
        /// it is hidden.
        /// </summary>
        private DiagramDesignerToolboxItemModel CreateToolboxItem(AlfaButton button, bool bToolboxStdButton)
        {
			if (button.Caption == "-")
			{
				// separator
				return new DiagramDesignerToolboxItemModel { IsSeparator = true };
			}

			var createSign = _runtimePathManager.GetSystemIconVirtualPath("/dd/d-create.png");

			bool draggable = true;
            bool userLink = false;
			string imageUrl = null;
			AlfaIconType downloadedIconType = AlfaIconType.Unknown;
			// A picture such as "Standard RT" has its prefix removed and is looked up as "RT",
			// giving "alfa alfa-icon-square". A key missing from standardIconMap makes the indexer
			// throw KeyNotFoundException. Any other picture is resolved as a gallery icon of the
			// type the icon manager reports.
			if (!string.IsNullOrEmpty(button.Picture))
			{
				if (button.Picture.StartsWith("Standard "))
				{
					downloadedIconType = AlfaIconType.Unknown;
					imageUrl = standardIconMap[button.Picture.Remove(0, "Standard ".Length)];
				}
				else
				{
					downloadedIconType = pm.ModelSource.IconManager.GetSvgOrDefaultIconType(button.Picture);
                    imageUrl = _runtimePathManager.GetGalleryIconVirtualPath(button.Picture, downloadedIconType);
                }
			}
			// User link creation buttons are clicked rather than dragged onto the diagram.
			if (button.Tag != null && button.Tag is AlfaDiagramUserLinkCreateAction)
			{
				draggable = false;
                userLink = true;
			}

			if (bToolboxStdButton)
			{
                // Setting Visible to false changes the engine's button object itself and makes the
                // check further down return null for these buttons.
                if (button.Name == AlfaDiagramLine.Name ||
                    button.Name == AlfaDiagramPolygon.Name)
				{
					draggable = false;
					button.Visible = false;
				}
				// Objects created in several steps are not draggable. Of these, only designed
				// shapes are also flagged as user links.
				if (button.Tag != null && button.Tag is AlfaDiagramObjectImageAction &&
					(button.Tag as AlfaDiagramObjectImageAction).Steps == AlfaDiagramObjectCreationSteps.Multiple)
				{
					draggable = false;
                    if (button.Tag is AlfaDiagramDesignedShapeCreateAction)
                        userLink = true;
				}
			}

            // Fallback icons: a semantic user item gets "UI" and a semantic user link gets "UL",
            // while a semantic button of any other kind keeps a null image. Every standard button
            // without a picture gets "UN".
            if (imageUrl == null)
            {
                if (!bToolboxStdButton)
                {
                    // dd def -> pre-defined user button;
                    if ((button.Tag is AlfaDiagramUserItemCreateAction))
						imageUrl = standardIconMap["UI"];
                    if ((button.Tag is AlfaDiagramUserLinkCreateAction))
						imageUrl = standardIconMap["UL"];
                }
                else
                {
                    imageUrl = standardIconMap["UN"];
                }
            }

			// Color.Empty marks "no background color", which IconColor turns into null below.
			Color imageBackColor = Color.Empty;
            if (button.Tag != null && button.Tag is AlfaDiagramObjectImageAction)
			{
				imageBackColor = (button.Tag as AlfaDiagramObjectImageAction).ImageBackColor;
			}

            // Only node and link drawing operations get the create-sign overlay image resolved
            // earlier.
            bool isSigned = button.Operation == ButtonOperation.DrawNode ||
                            button.Operation == ButtonOperation.DrawLink;

            // Runs after the standard-button rules above, so line and polygon buttons hidden there
            // are dropped here. Because of this check, the item's Visible is always null.
            if (!button.Visible)
            {
				return null;
            } 

			var item = new DiagramDesignerToolboxItemModel
			{
				Caption = button.Caption,
				Tooltip = button.Hint,
				ImageRelPath = imageUrl,
				Command = button.Operation != ButtonOperation.Unknown ? button.Operation.ToString() : null,
                Visible = button.Visible ? null : false,
                Id = button.Id,

				CreateSign = isSigned ? createSign : null,
				IconColor = imageBackColor == Color.Empty ? null : imageBackColor,
				Semantic = !bToolboxStdButton,
				ShapeSource = button.Parameters,
				Draggable = draggable,
				UserLink = userLink
			};
			return item;
		}
		#endregion Toolbox

		#region PresentationModel methods: toolbar menu/button factory methods
		/// <summary>
		/// A picture containing a space is taken as a font icon class string such as "alfa
		/// alfa-icon-edit" and used unchanged. A name with no dot gets ".png" added and the system
		/// images "/dd/" folder as a prefix. An empty picture gives no image. The Id is "_dd_" plus
		/// the command, so two items with the same command get the same Id.
		/// </summary>
		private MenuItemModel CreateToolbarItem(string buttonPicture, string buttonCaption, string command, string buttonHint)
		{
			if (buttonCaption == "-")
				return new MenuItemModel { IsSeparator = true };

			bool isSVG = !string.IsNullOrEmpty(buttonPicture) && buttonPicture.Contains(" ");

			if (!isSVG && !string.IsNullOrEmpty(buttonPicture) && !buttonPicture.Contains("."))
				buttonPicture += ".png";

			string imagePath = !string.IsNullOrEmpty(buttonPicture) ? 
								(isSVG)
								? buttonPicture
								: $"{_runtimePathManager.GetSystemImagesVirtualFolderPath()}/dd/" + buttonPicture 
							   : null;
			return new MenuItemModel { Caption = buttonCaption, Tooltip = buttonHint, ImageRelPath = imagePath, Command = command, Id = $"_dd_{command}" };
		}

		/// <summary>
		/// Adds 90 color items and two separators: 10 grays with digit 0, a 7-by-10 palette with
		/// row digits 1 to 7, and 10 used-color slots with digit 8. The second digit is the column,
		/// so every code has two digits. For example, row index 2, column 3 reads colors2[23],
		/// "#BBBB00", under the command prefix + "33".
		/// </summary>
		private void CreateColorItems(MenuItemModel subMenu, string colorCommandPrefix)
		{
			string[] colors1 = new string[] {
			"#262626", "#2F2F2F", "#3A3A3A", "#484848", "#595959",
			"#6E6E6E", "#888888", "#A8A8A8", "#CFCFCF", "#FFFFFF" };

			for (int i = 0; i < 10; i++)
			{
				string color = colors1[i];
				var menuItem = CreateColorItem(colorCommandPrefix + "0" + i.ToString(), color);
				subMenu.Items.Add(menuItem);
			}

			CreateColorListSeparator(subMenu);

			string[] colors2 = new string[] {
			"#D52929", "#FF4444", "#FF9E00", "#F5C800", "#82C712", "#72AB16", "#0E78BE", "#00A2CE", "#B71B76", "#8F2EBF",
            "#FF3737", "#FF5C5C", "#FFD700", "#FFFF00", "#B1FF18", "#9BE81D", "#13A3FF", "#00DCFF", "#F924A0", "#C23EFF",
			"#BB2828", "#BB4343", "#BB9D00", "#BBBB00", "#81BB11", "#71AA15", "#0D77BB", "#00A1BB", "#B61A75", "#8E2DBB",
			"#891D1D", "#893131", "#897300", "#898900", "#5E890C", "#527C0F", "#095789", "#007689", "#851355", "#682189",
			"#641515", "#642323", "#645400", "#646400", "#456408", "#3C5B0B", "#063F64", "#005664", "#610D3E", "#4C1864",
            "#490F0F", "#491919", "#493D00", "#494900", "#324905", "#2C4208", "#042E49", "#003F49", "#47092D", "#371149",
            "#350B0B", "#351212", "#352C00", "#353500", "#243503", "#203005", "#022135", "#002E35", "#340621", "#280C35" };

			for (int row = 0; row < 7; row++)
			{
				for (int i = 0; i < 10; i++)
				{
					string color = colors2[row * 10 + i];
					var menuItem = CreateColorItem(colorCommandPrefix + (row + 1).ToString() + i.ToString(), color);
					subMenu.Items.Add(menuItem);
				}
			}

			CreateColorListSeparator(subMenu);

			// Every used-color slot starts as white, and the DragRef value "used_colors" marks
			// these ten as a group.
			for (int i = 0; i < 10; i++)
			{
				// "#FFFFFF" used colors
				string color = "#FFFFFF";
				var menuItem = CreateColorItem(colorCommandPrefix + "8" + i.ToString(), color);
				menuItem.DragRef = "used_colors";
				subMenu.Items.Add(menuItem);
			}
		}

		/// <summary>
		/// The caption is "color_sep" rather than "-", so this is a normal item with the command
		/// "color_sep" and the Id "_dd_color_sep", not an IsSeparator item.
		/// </summary>
		private void CreateColorListSeparator(MenuItemModel subMenu)
		{
			subMenu.Items.Add(CreateToolbarItem("", "color_sep", "color_sep", ""));
		}

		/// <summary>
		/// The hex color string is the caption; no image is set.
		/// </summary>
		private MenuItemModel CreateColorItem(string command, string color)
		{
			return new MenuItemModel { Caption = color, Command = command, Id = $"_dd_{command}" };
		}

		/// <summary>
		/// The keys are the text after "Standard " in a button picture, plus the fallback keys
		/// "UI", "UL" and "UN" used by CreateToolboxItem. Every value contains a space, so it is
		/// handled as an icon class string rather than a file name. "LN" and "POL" share one icon.
		/// </summary>
		private static readonly Dictionary<string, string> standardIconMap = new Dictionary<string, string>
		{
			// Standard images
			{"RT","alfa alfa-icon-square"},
			{"BM","alfa alfa-icon-image-01"},
			{"RM","alfa alfa-icon-rhomb"},
			{"TR","alfa alfa-icon-triangle"},
			{"AR","alfa alfa-icon-arrow-rectangle"},
			{"DAR","alfa alfa-icon-double-arrow-rectangle"},
			{"E","alfa alfa-icon-circle"},
			{"TB","alfa alfa-icon-text-input"},
			{"LN","alfa alfa-icon-pentagon"},
			{"POL","alfa alfa-icon-pentagon"},

			{"UI","alfa alfa-icon-square"}, // user drawn objects
			{"GL","alfa alfa-icon-corner-up-right"},
			{"UL","alfa alfa-icon-corner-up-right"},

			{"IC","alfa alfa-icon-image-01"}, // no picture + groups

			{"POOL","alfa alfa-icon-layout-alt-04"}, // Pool

			{"DB","alfa alfa-icon-text-input"}, // stand alone decoration or label box
			{"UN","alfa alfa-icon-square"}, // nothing else found
		};
		#endregion
	}

}
