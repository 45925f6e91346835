/*
 * Builds and maintains the property-grid view of one control definition that sits inside a view
 * definition. Each constructor stores the view, then Init sets the code category on every member
 * and method attribute. EnableFields then shows, hides and enables grid members from the control's
 * Type and SubType, its parent control, the view type and design mode, and ends by refreshing the
 * grid. ChangeMember checks an edit and applies its side effects, lets the base class store the
 * value, and reruns EnableFields when that succeeds, so visibility follows every edit. The
 * remaining overrides supply dropdown lists, collection-editor contents and nested descriptors,
 * built from the view, the model source and helper searches over class properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	//AlfaViewControlDescriptor
	public class AlfaViewControlDescriptor : AlfaObjDescriptor, IAlfaCollectionObjDescriptor
    {
		/// <summary>
		/// The view that owns the edited control. Each constructor assigns it before calling Init,
		/// because Init and EnableFields read its Type, ClassName and parent lookup. Nothing else
		/// in this class reassigns it.
		/// </summary>
		private AlfaViewDef viewDef;

		/// <summary>
		/// Variant that also passes the design-light event flag and a parent design-light info to
		/// the base descriptor. The caption string and the template type name are fixed here.
		/// </summary>
		public AlfaViewControlDescriptor(IAlfaPropertyGrid aGrid, AlfaViewDef aViewDef, AlfaControlDef aControlDef,
                                         bool bShowEventsInDesignLihts, IAlfaDesignLightInfo aParent)
            : base( aGrid, aControlDef, "Briritor View Control", "ZendeLin.AlfaViewControlTemplate,ZendeLin",
                    bShowEventsInDesignLihts, aParent)
        {
            viewDef = aViewDef;
            Init();
        }
        /// <summary>
        /// Variant without design-light arguments; it uses the same fixed caption and template type
        /// name as the first constructor.
        /// </summary>
        public AlfaViewControlDescriptor(IAlfaPropertyGrid aGrid, AlfaViewDef aViewDef, AlfaControlDef aControlDef)
                                          :base( aGrid, aControlDef, "Briritor View Control", "ZendeLin.AlfaViewControlTemplate,ZendeLin" )
        {
			viewDef = aViewDef;
            Init();
        }

        /// <summary>
        /// Variant that takes the template type name from the caller instead of using the built-in
        /// one.
        /// </summary>
        public AlfaViewControlDescriptor(IAlfaPropertyGrid aGrid, AlfaViewDef aViewDef, AlfaControlDef aControlDef, String aTemplate)
            : base(aGrid, aControlDef, "Briritor View Control", aTemplate)
        {
            viewDef = aViewDef;
            Init();
        }

		//Init
		private void Init()
		{
			// Every view type uses "ViewHandler" except InstanceEditor views, which use
			// "EditorHandler". The same string goes into both member and method attributes, so
			// code generated for members and methods falls under one handler kind.
			string sCodeClassType = "ViewHandler";
			if( viewDef.Type == AlfaViewDef.Types.InstanceEditor )
            {
				sCodeClassType = "EditorHandler";
            }
			// Each entry is cast to AlfaMemberDescriptor, so a member of any other type would
			// throw InvalidCastException here.
			for (int i = 0; i < Members.Count; i++)
				((AlfaMemberDescriptor)Members[i]).MemberAttribute.CodeClassType = sCodeClassType;

			// For methods the value goes into Category rather than CodeClassType.
			for (int i = 0; i < Methods.Count; i++)
				((AlfaMethodDescriptor)Methods[i]).MethodAttribute.Category = sCodeClassType;

            // Runs after the attributes are set, so the first visibility pass sees the final
            // categories.
            EnableFields();
		}

        /// <summary>
        /// Resolves a member that holds a nested definition object into its own child descriptor,
        /// passing this as parent so nested edits can reach back here. The choice is made by the
        /// attribute's Getter name. Any name not listed, and a null LinksMouseHoverStyle, go to the
        /// base implementation.
        /// </summary>
        public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
        {
            // The control definition whose sub-objects (link, pictures, styles) are wrapped below.
            AlfaControlDef cDef = (AlfaControlDef)BaseObject;
            if (attr.Getter == "LinkDef")
            {
                return new GuideViewAppLinkDescriptor(grid, cDef.LinkDef, this);
            }
            else if (attr.Getter == "PictDef")
            {
                return new PictureDefDescriptor(grid, cDef.PictDef, this);
            }
            else if (attr.Getter == "BackgroundPictDef")
            {
                return new BackgroundPictureDefDescriptor(grid, cDef.BackgroundPictDef, this);
            }
            else if (attr.Getter == "Style")
            {
                return new ControlStyleDescriptor(grid, cDef.Style, this);
            }
            else if (attr.Getter == "LinksMouseHoverStyle" && cDef.LinksMouseHoverStyle != null)
            {
                return new ControlStyleDescriptor(grid, cDef.LinksMouseHoverStyle, this);
            }
            else if (attr.Getter == "WidgetPictureDef")
            {
                return new WidgetPictureDefDescriptor(grid, cDef.WidgetPictureDef, this);
            }

            // This is also reached for "LinksMouseHoverStyle" when the control has no hover style,
            // because that branch requires a non-null value.
            return base.GetNextDescriptor(attr);
        }

        /// <summary>
        /// Read-only access to the owning view as set in the constructor.
        /// </summary>
        public AlfaViewDef ViewDef
        {
            get
            {
                return viewDef;
            }
        }

        /// <summary>
        /// Casts BaseObject on every read, so it always reflects the object the base descriptor
        /// currently wraps.
        /// </summary>
        public AlfaControlDef ControlDef
        {
            get
            {
                return (AlfaControlDef)BaseObject;
            }
        }

        /// <summary>
        /// The assembly class comes from the owning view, not from the control, so all controls of
        /// one view report the same class.
        /// </summary>
        protected override string GetAssemblyClass()
        {
            return viewDef.AssemblyClass;
        }

        /// <summary>
        /// Like GetAssemblyClass, this uses the view's assembly name for every control in that
        /// view.
        /// </summary>
        protected override string GetAssemblyName()
        {
            return viewDef.AssemblyName;
        }

        /// <summary>
        /// Recomputes which grid members are shown or editable. It runs in a fixed order: a
        /// baseline block sets a default for each listed member, the parent-layout block adjusts
        /// geometry, the switch on cDef.Type turns on members for that control kind, the checkbox
        /// block adjusts list options, range-query members are set, and the grid is refreshed.
        /// Because ChangeMember calls it after each successful edit, each pass must produce the
        /// full state on its own. A member that a case turns on needs a baseline value or it stays
        /// visible after the Type changes.
        /// </summary>
        protected void EnableFields()
        {
            // Read once and used by every branch below; several branches also write to this object
            // while computing visibility.
            AlfaControlDef cDef = (AlfaControlDef)BaseObject;
            // From here on each call sets a default for one member; the switch below mostly turns
            // members on and seldom back off.
            SetMemberVisible("DefaultSubmitButtonPosition", false);
            SetMemberVisible("Name", true);
			SetMemberVisible("Caption", true);
			SetMemberVisible("Hint", true);
			SetMemberVisible("Placeholder", true);
			SetMemberVisible("PlaceholderMemo", false);
			SetMemberVisible("Type", true);
            SetMemberVisible("TabIndex", true);
            SetMemberVisible("HelpIndex", true);
            SetMemberVisible("AutomatedHelpIndex", false);
            SetMemberVisible("ReadOnly", true);
            SetMemberVisible("Width", true);
            SetMemberVisible("Height", true);
            SetMemberVisible("Visible", true);
            // Accessibility, Visibility and, a few lines later, MasterNames appear only while
            // IsDesign is true.
            SetMemberVisible("Accessibility", IsDesign);
            SetMemberVisible("Visibility", IsDesign);
            // Style appears only when the control definition is allowed its own style, as decided
            // by AlfaControlDef.CanUseOwnStyle.
            SetMemberVisible("Style", AlfaControlDef.CanUseOwnStyle(cDef));
            SetMemberVisible("LinksMouseHoverStyle", false);
			SetMemberVisible("Parameters", true);
			SetMemberVisible("XmlDef", true);
			SetMemberVisible("XmlObject", true);
            SetMemberVisible("Left", true);
            SetMemberVisible("Top", true);
            SetMemberVisible("CustomAttribute", true);
            SetMemberVisible("AllowWildCard", true);
            SetMemberVisible("EnableLookAheadTyping", false);
            SetMemberVisible("MasterNames", IsDesign);
            SetMemberVisible("SubType", false);
            SetMemberVisible("Dock", false);
            SetMemberVisible("PropertyName", false);
            SetMemberVisible("ValueType", false);
            SetMemberVisible("Submit", false);
            SetMemberVisible("ObjectSelector", false);
            SetMemberVisible("DefaultButton", false);
            SetMemberVisible("Collapsable", false);
            SetMemberVisible("HasClearButton", false);
            SetMemberVisible("SummaryRelevant", false);
            SetMemberVisible("AllowClearValue", false);
            SetMemberVisible("RefreshOnSubmit", true);
            SetMemberVisible("Source", false);
            SetMemberVisible("InlineEdit", false);
            SetMemberVisible("Range", false);
            SetMemberVisible("RangeAsNativeQuery", false);
            SetMemberVisible("RangeAsAQLQuery", false);
            // The translatable-range option is offered only for StringEnum sub types; ChangeMember
            // applies the same rule at once when SubType is edited.
            if (cDef.SubType == AlfaDControlSubType.StringEnum)
            {
                SetMemberVisible("RangeValuesTranslatable", true);
            }
            else
            {
                SetMemberVisible("RangeValuesTranslatable", false);
            }
            SetMemberVisible("PresenceAsString", false);
            SetMemberVisible("Validator", false);
            SetMemberVisible("ValidatorMessage", false);
            SetMemberVisible("OperationAsString", false);
            SetMemberVisible("VisibilityRules", false);
            SetMemberVisible("ZoomFactor", false);
            SetMemberVisible("AutoSize", false);
            SetMemberVisible("TableLayout", false);
            SetMemberVisible("RoleType", false);
            SetMemberVisible("IsExpanded", false);
            SetMemberVisible("ColSpan", false);
            SetMemberVisible("RowSpan", false);
            SetMemberVisible("ValueControlDef", false);
            SetMemberVisible("InlineNavigation", false);
            SetMemberVisible("SaveInBookmark", false);
            SetMemberVisible("ImageProperties", false);
            SetMemberVisible("SortProperties", false);
            SetMemberVisible("MultiSelect", false);
            SetMemberVisible("HtmlSource", false);
            SetMemberVisible("Picture", false);
            SetMemberVisible("JavaScript", false);
            SetMemberVisible("HasCaptionFrame", false);
            SetMemberVisible("ValueControlDefForProperty", false);
            SetMemberVisible("ValueControlDefForDynamicWebLink", false);
            SetMemberVisible("ValueControlDefForQuery", false);
            SetMemberVisible("ValueControlDefForPersonanInfo", false);
            SetMemberVisible("ValueControlDefForIndicator", false);
            SetMemberVisible("ValueControlDefForCheckEntry", false);
            SetMemberVisible("MinItemWidth", false);
            SetMemberVisible("MaxItemWidth", false);
            SetMemberVisible("UseStyle", false);
            SetMemberVisible("TreeRescan", false);
            SetMemberVisible("PictDef", false);
            SetMemberVisible("BackgroundPictDef", false);
            SetMemberVisible("LinkDef", false);
            SetMemberVisible("FloatingContent", false);
            SetMemberVisible("Clear", false);
            SetMemberVisible("FloatStyle", false);
            SetMemberVisible("AcceptFiles", false);
            SetMemberVisible("OldFilePicker", false);
            // Shown only when both hold: the view is a Widget view and the control's Type is
            // exactly "WidgetPicture".
            SetMemberVisible("WidgetPictureDef", ViewDef.Type == AlfaViewDef.Types.Widget && "WidgetPicture".Equals(cDef.Type));

            // Delegates the base-object query members to the shared helper. Both flags are true
            // only when the view's OwnerTag is an AlfaObjectCockpitDef. The current query text and
            // the three member names are passed through.
            AlfaObjDescriptorHelpers.EnableQueryMembers(this, ViewDef.OwnerTag is AlfaObjectCockpitDef,
                ViewDef.OwnerTag is AlfaObjectCockpitDef, cDef.BaseObjectQuery, "BaseObjectQuery",
                "BaseObjectAlfaSql_Design", "BaseObjectNativeSql_Design");
            // More baseline hides; several cases in the switch turn these condition members back
            // on.
            SetMemberVisible("ReadOnlyCondition", false);
            SetMemberVisible("PresenceCondition", false);
            SetMemberVisible("UseMultiEditSearch", false);
            SetMemberVisible("AdvancedDetailsPanel", false);
            SetMemberVisible("HasExportMenuBar", false);

            // May be null when the control has no parent in the view; every use below checks for
            // null first.
            AlfaControlDef parentCDef = viewDef.FindParentControl(cDef);
            // Example: in a GuidedDataView view, a GroupBox with SubType "Attributes" shows
            // UseHeightAsMaxHeight. A GroupBox with any other sub type, or any GroupBox in another
            // view mode, hides it.
            SetMemberVisible("UseHeightAsMaxHeight", viewDef.ObjectViewMode == ObjectViewMode.GuidedDataView && cDef.Type=="GroupBox" && cDef.SubType=="Attributes");
            // Only the two container types FlowPanel and TableLayoutPanel offer the skin override.
            SetMemberVisible("IgnoreGUISchemeCommonContainerSkin", cDef.Type == "FlowPanel" || cDef.Type == "TableLayoutPanel");

            // Records whether the parent is a table layout panel; several cases below hide Dock or
            // show collapse options based on it.
            bool tableLayoutChild = false;
            // Inside a table layout the cell decides the position. The "Table Item" category is
            // shown, Left and Top are hidden, Width is locked, and Height stays editable only when
            // the control does not AutoSize.
            if (parentCDef != null && parentCDef.IsTableLayoutPanel)
            {
                SetMembersVisibilityByCategory("Table Item", true);
                SetMemberVisible("Left", false);
                SetMemberVisible("Top", false);
                SetMemberEnabled("Width", false);
                if (cDef.AutoSize)
                    SetMemberEnabled("Height", false);
                else
                    SetMemberEnabled("Height", true);
                tableLayoutChild = true;
            }
            else
            {
                // Outside a table layout the geometry members are all shown and editable again,
                // which undoes a previous table-layout pass on the same descriptor.
                SetMemberVisible("Left", true);
                SetMemberVisible("Top", true);
                SetMemberVisible("Height", true);
                SetMemberVisible("Width", true);
                // Both members are named in one comma-separated string.
                SetMemberEnabled("Width,Height", true);
            }
            // Reset before the switch, because only ValueControl and Memo may turn it back on.
            SetMemberVisible("IsRichTextCapable", false);
            // Type is compared as a plain string. A Type with no case keeps the baseline and
            // parent-layout settings.
            switch (cDef.Type)
            {
                // Tabs hide their caption, geometry and placeholder.
                case "Tab":
                    SetMemberVisible("Caption", false);
                    SetMemberVisible("Left", false);
                    SetMemberVisible("Top", false);
                    SetMemberVisible("Height", false);
                    SetMemberVisible("Width", false);
                    SetMemberVisible("Placeholder", false);
                    break;
                // Page is the only case that shows VisibilityRules; its options come from
                // GetObjectsForCollectionEditor and are saved as a comma-separated string.
                case "Page":
                    SetMemberVisible("VisibilityRules", true);
                    SetMemberVisible("Left", false);
                    SetMemberVisible("Top", false);
                    SetMemberVisible("Height", false);
                    SetMemberVisible("Width", false);
                    SetMemberVisible("Placeholder", false);
                    break;
                // Panels show clearing, collapsing and summary options. Background picture, hover
                // style, link and floating content are shown only in guide-page views. FloatStyle
                // also requires the parent to be a Panel with FloatingContent set.
                case "Panel":
                    SetMemberVisible("Caption", false);
                    SetMemberVisible("SummaryRelevant", true);
                    SetMemberVisible("HasClearButton", true);
                    SetMemberVisible("HasClearButton", true);
                    SetMemberVisible("Dock", !tableLayoutChild);
                    SetMemberVisible("Collapsable", true);
                    SetMemberVisible("BackgroundPictDef", AlfaView.IsGuidePageViewDef(viewDef));
                    SetMemberVisible("LinksMouseHoverStyle", AlfaView.IsGuidePageViewDef(viewDef));
                    SetMemberVisible("LinkDef", AlfaView.IsGuidePageViewDef(viewDef));
                    SetMemberVisible("FloatingContent", AlfaView.IsGuidePageViewDef(viewDef));
                    SetMemberVisible("FloatStyle", AlfaView.IsGuidePageViewDef(viewDef) && parentCDef != null && parentCDef.Type == "Panel" && parentCDef.FloatingContent);
                    // With no parent, AutomatedHelpIndex keeps its hidden baseline; with a parent
                    // it is shown only in a guide-page view whose parent Type equals the Page enum
                    // name.
                    if (parentCDef != null)
                    {
                        SetMemberVisible("AutomatedHelpIndex", AlfaView.IsGuidePageViewDef(viewDef) && parentCDef.Type == AlfaDControlType.Page.ToString());
                    }
                    SetMemberVisible("UseStyle", true);
                    SetMemberVisible("Name", true);
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("HasExportMenuBar", true);

                    // The advanced-details option is offered only when
                    // AlfaControlDef.CanBeAdvancedDetailsPanel accepts this control.
                    if (AlfaControlDef.CanBeAdvancedDetailsPanel(cDef))
                        SetMemberVisible("AdvancedDetailsPanel", true);
                    break;
                // FlowPanel always shows Dock; unlike Panel it ignores tableLayoutChild.
                case "FlowPanel":
                    SetMemberVisible("Caption", false);
                    SetMemberVisible("Dock", true);
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("UseStyle", true);
                    SetMemberVisible("HasExportMenuBar", true);
                    if (parentCDef != null)
                    {
                        SetMemberVisible("AutomatedHelpIndex", AlfaView.IsGuidePageViewDef(viewDef) && parentCDef.Type == AlfaDControlType.Page.ToString());
                    }
                    break;
                // TableLayoutPanel exposes its TableLayout text, which ChangeMember passes to
                // AlfaControlDef.ParseTableLayout when it is edited.
                case "TableLayoutPanel":
                    SetMemberVisible("TableLayout", true);
                    SetMemberVisible("Caption", true);
                    SetMemberVisible("Dock", true);
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("HasExportMenuBar", true);
                    if (parentCDef != null)
                    {
                        SetMemberVisible("AutomatedHelpIndex", AlfaView.IsGuidePageViewDef(viewDef) && parentCDef.Type == AlfaDControlType.Page.ToString());
                    }
                    break;
                // AutoSize is hidden only when SubType is "Attributes" and UseHeightAsMaxHeight is
                // true. Example: Attributes with the flag false shows AutoSize; Attributes with
                // the flag true hides it.
                case "GroupBox":
                    SetMemberVisible("SubType", true);
                    SetMemberVisible("AutoSize", cDef.SubType != "Attributes" || !cDef.UseHeightAsMaxHeight);
                    SetMemberVisible("MinItemWidth", true);
                    SetMemberVisible("MaxItemWidth", true);
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("UseStyle", true);
                    break;
                // Value controls keep one shared ValueControlDef. The chain below assigns it to
                // the member that belongs to the current sub type and shows only that member. The
                // control definition is therefore changed while visibility is computed.
                case "ValueControl":
                    SetMemberVisible("SubType", true);
                    SetMemberVisible("ValueControlDef", true);
                    SetMemberVisible("AutoSize", true);
                    SetMemberVisible("InlineNavigation", true);
                    SetMemberVisible("UseStyle", true);
                    SetMemberVisible("VisibilityConditions", true);
                    if (cDef.IsControlEligibleForRichTextCapability)
                    {
                        SetMemberVisible("IsRichTextCapable", true);
                    }
                    // SubType.Equals is called on the value, so this case requires a non-null
                    // SubType.
                    if (cDef.SubType.Equals("Property"))
                    {
                        SetMemberVisible("ValueControlDefForProperty", true);
                        cDef.ValueControlDefForProperty = cDef.ValueControlDef;
                    }
                    else if (cDef.SubType.Equals("DynamicWebLink"))
                    {
                        SetMemberVisible("ValueControlDefForDynamicWebLink", true);
                        // If the stored web link is not among the class's current dynamic web
                        // links, the link on ValueControlDefForDynamicWebLink is set to an empty
                        // string.
                        cDef.ValueControlDefForDynamicWebLink = cDef.ValueControlDef;
                        // see US 42527, if Weblink is not present in the list of weblinks,
                        // remove it.
                        if (!string.IsNullOrEmpty(cDef.ValueControlDef.WebLink))
                        {
                            // A view without a class name has no links to check against, so a
                            // stored link is always cleared.
                            if (string.IsNullOrEmpty(viewDef.ClassName))
                            {
                                cDef.ValueControlDefForDynamicWebLink.WebLink = "";
                            }
                            else
                            {
                                // Example: a class whose web view "Orders" has a link "Print"
                                // yields "Orders - Print"; a stored "Orders - Edit" is then
                                // cleared.
                                AlfaStrArray webLinksForThisClass = GetDynamicWebLinks(viewDef.ClassName);
                                if (webLinksForThisClass.Count==0 || !webLinksForThisClass.Contains(cDef.ValueControlDef.WebLink))
                                    cDef.ValueControlDefForDynamicWebLink.WebLink = "";
                            }
                        }
                    }
                    else if (cDef.SubType.Equals("AlfaUriLink"))
                    {
                        // AlfaUriLink uses the query member, like the Query group below.
                        SetMemberVisible("ValueControlDefForQuery", true);
                        cDef.ValueControlDefForQuery = cDef.ValueControlDef;
                    }
                    else if (cDef.SubType.Equals("PersonalInfo"))
                    {
                        SetMemberVisible("ValueControlDefForPersonanInfo", true);
                        cDef.ValueControlDefForPersonanInfo = cDef.ValueControlDef;
                    }
                    else if (cDef.SubType.Equals("Query") || cDef.SubType.Equals("ValueByQuery") || cDef.SubType.Equals("AttributeQuery"))
                    {
                        SetMemberVisible("ValueControlDefForQuery", true);
                        cDef.ValueControlDefForQuery = cDef.ValueControlDef;
                    }
                    else if (cDef.SubType.Equals("Indicator"))
                    {
                        SetMemberVisible("ValueControlDefForIndicator", true);
                        cDef.ValueControlDefForIndicator = cDef.ValueControlDef;
                    }
                    else if (cDef.SubType.Equals("CheckEntry"))
                    {
                        SetMemberVisible("ValueControlDefForCheckEntry", true);
                        cDef.ValueControlDefForCheckEntry = cDef.ValueControlDef;
                    }
                    else if (cDef.SubType.Equals("Annotation"))
                    {
                        // Annotation controls show no sub-type member and have their shared
                        // ValueControlDef cleared.
                        cDef.ValueControlDef.Clear();
                    }
                    break;
                // Icons show caption, sub type and picture, and the picture editor depends on
                // SubType.
                case "Icon":
                    SetMemberVisible("Caption", true);
                    SetMemberVisible("SubType", true);
                    SetMemberVisible("Picture", true);
                    // When no Picture member exists the editor type is left alone.
                    AlfaMemberDescriptor pictureMemberDescriptor = FindMember("Picture");
                    if (pictureMemberDescriptor != null)
                    {
                        // The four checks are independent; a sub type that matches none keeps
                        // whatever editor type the member already had.
                        if (cDef.SubType.Equals("Icon"))
                        {
                            pictureMemberDescriptor.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.IconSelector;
                        }
                        if (cDef.SubType.Equals("IconLarge"))
                        {
                            pictureMemberDescriptor.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.SelectLargeIconDlg;
                        }
                        if (cDef.SubType.Equals("IconFree"))
                        {
                            pictureMemberDescriptor.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.SelectFreeIconDlg;
                        }
                        if (cDef.SubType.Equals("SVGImage"))
                        {
                            pictureMemberDescriptor.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.SelectSvgImagesDlg;
                        }
                    }
                    SetMemberVisible("Source", true);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    break;
                // Buttons show submit options, default-button options, picture, tree rescan and
                // the condition members.
                case "Button":
                    SetMemberVisible("SubType", true);
                    SetMemberVisible("Submit", true);
                    SetMemberVisible("DefaultSubmitButtonPosition", true);
                    SetMemberVisible("DefaultButton", true);
                    SetMemberVisible("Picture", true);
                    SetMemberVisible("TreeRescan", true);
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    break;
                // Presentations show most source and navigation members. Several depend on layout
                // and mode: MasterNames and Caption show unless inside a table layout outside
                // design mode, and InlineEdit needs both no table layout and design mode.
                case "Presentation":
                    SetMemberVisible("Dock", !tableLayoutChild);
                    SetMemberVisible("SubType", true);
                    SetMemberVisible("Source", true);
                    SetMemberVisible("RefreshOnSubmit", true);
                    SetMemberVisible("MasterNames", !tableLayoutChild || IsDesign);
                    SetMemberVisible("ZoomFactor", true);
                    SetMemberVisible("Caption", !tableLayoutChild || IsDesign);
                    SetMemberVisible("InlineNavigation", true);
                    SetMemberVisible("Range", true);
                    SetMemberVisible("InlineEdit", !tableLayoutChild && IsDesign);
                    // JavaScript appears only for the Html sub type here; the Html control case
                    // below shows it always.
                    SetMemberVisible("JavaScript", cDef.SubType.Equals(AlfaDControlSubType.Html));
                    SetMemberVisible("HasCaptionFrame", IsDesign);
                    // Only the ActionBar and View sub types can submit; ChangeMember switches
                    // SubType to "View" for some Source prefixes.
                    if (cDef.SubType == AlfaDControlSubType.ActionBar || cDef.SubType == AlfaDControlSubType.View)
                    {
                        SetMemberVisible("Submit", true);
                    }
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    SetMemberVisible("UseStyle", true);
                    break;
                case "LifecycleEditor":
                    SetMemberVisible("Dock", !tableLayoutChild);
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    break;
                // HtmlSource appears only for the EmbeddedHtml and IDocument sub types.
                case "Html":
                    SetMemberVisible("Dock", !tableLayoutChild);
                    SetMemberVisible("SubType", true);
                    SetMemberVisible("RefreshOnSubmit", true);
                    SetMemberVisible("MasterNames", !tableLayoutChild);
                    SetMemberVisible("Caption", !tableLayoutChild);
                    SetMemberVisible("HtmlSource", cDef.SubType.Equals(AlfaDControlSubType.EmbeddedHtml) || cDef.SubType.Equals(AlfaDControlSubType.IDocument));
                    SetMemberVisible("JavaScript", true);
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    break;
                // StaticText shows Collapsable and IsExpanded only inside a table layout. The
                // Anchor sub type adds the operation and picture members. ChangeMember and
                // ChildChanged also fix the font color of anchors and sourced text.
                case "StaticText":
                    SetMemberVisible("Dock", !tableLayoutChild);
                    SetMemberVisible("SubType", true);
                    SetMemberVisible("Source", true);
                    SetMemberVisible("RefreshOnSubmit", true);
                    SetMemberVisible("MasterNames", !tableLayoutChild);
                    SetMemberVisible("AutoSize", true);
                    SetMemberVisible("Collapsable", tableLayoutChild);
                    SetMemberVisible("IsExpanded", tableLayoutChild);
                    if (cDef.SubType.Equals(AlfaDControlSubType.Anchor))
                    {
                        SetMemberVisible("OperationAsString", true);
                        SetMemberVisible("Picture", true);
                    }
                    SetMemberVisible("PresenceAsString", true);
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    SetMemberVisible("UseStyle", true);
                    break;
                // Same table-layout rule for collapse members as StaticText, without sub type,
                // source or style members.
                case "WidgetText":
                    SetMemberVisible("Dock", !tableLayoutChild);
                    SetMemberVisible("AutoSize", true);
                    SetMemberVisible("Collapsable", tableLayoutChild);
                    SetMemberVisible("IsExpanded", tableLayoutChild);
                    SetMemberVisible("PresenceAsString", true);
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    break;
                // GVText drops Dock and AutoSize and offers Clear when it floats. Example: in a
                // guide-page view with a Panel parent whose FloatingContent is true, Dock and
                // AutoSize are hidden and Clear is shown; with any other parent both are shown
                // (Dock only outside a table layout) and Clear is hidden.
                case "GVText":
                    SetMemberVisible("Dock", !tableLayoutChild && (!AlfaView.IsGuidePageViewDef(viewDef) || parentCDef == null || parentCDef.Type != "Panel" || !parentCDef.FloatingContent));
                    SetMemberVisible("AutoSize", !AlfaView.IsGuidePageViewDef(viewDef) || parentCDef == null || parentCDef.Type != "Panel" || !parentCDef.FloatingContent);
                    SetMemberVisible("Collapsable", tableLayoutChild);
                    SetMemberVisible("IsExpanded", tableLayoutChild);
                    SetMemberVisible("LinkDef", true);
                    SetMemberVisible("Clear", AlfaView.IsGuidePageViewDef(viewDef) && parentCDef != null && parentCDef.Type == "Panel" && parentCDef.FloatingContent);
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    break;
                // GVPicture shows link and picture definitions; like Panel, it shows FloatStyle
                // only under a floating Panel in a guide-page view.
                case "GVPicture":
                    SetMemberVisible("LinkDef", true);
                    SetMemberVisible("PictDef", true);
                    SetMemberVisible("Caption", false);
                    SetMemberVisible("FloatStyle", AlfaView.IsGuidePageViewDef(viewDef) && parentCDef != null && parentCDef.Type == "Panel" && parentCDef.FloatingContent);
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    break;
                // These data-entry types share the bound-property members and differ only in the
                // type checks at the end of the case.
                case "Edit":
                case "Memo":
                case "UrlEditor":
                case "RadioButtonGroup":
                case "ComboBox":
                case "CheckBox":
				case "CheckedComboBox":
                    SetMemberVisible("SubType", true);
                    SetMemberVisible("RefreshOnSubmit", true);
                    SetMemberVisible("MasterNames", true);
                    SetMemberVisible("Range", true);
                    SetMemberVisible("PropertyName", true);
                    SetMemberVisible("PresenceAsString", true);
                    SetMemberVisible("Validator", true);
                    SetMemberVisible("ValidatorMessage", true);
                    SetMemberVisible("SummaryRelevant", true);
                    SetMemberVisible("AllowClearValue", true);
                    SetMemberVisible("ValueType", true);
                    SetMemberVisible("SaveInBookmark", true);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    // Memo swaps the single-line placeholder for the memo placeholder and may
                    // offer rich text.
                    if (cDef.Type == "Memo")
                    {
                        SetMemberVisible("Placeholder", false);
                        SetMemberVisible("PlaceholderMemo", true);
                        SetMemberVisible("IsRichTextCapable", cDef.IsControlEligibleForRichTextCapability);
                    }

                    // The selection-style editors can submit and show property lists for display
                    // and sorting.
                    if (cDef.Type.Equals("ComboBox") || cDef.Type.Equals("CheckedComboBox") || cDef.Type.Equals("RadioButtonGroup") || cDef.Type.Equals("CheckBox"))
                    {
                        SetMemberVisible("Submit", true);
                        SetMemberVisible("ShowProperties", true);
                        SetMemberVisible("SortProperties", true);
                    }
                    // For Edit, look-ahead typing is offered only for String values and only
                    // outside PopUp and InstanceEditor views.
                    if (cDef.Type.Equals("Edit"))
                    {
                        if (cDef.ValueType == AlfaValueType.String || cDef.ValueType == AlfaValueType.Url)
                        {
                            SetMemberVisible("AllowWildCard", true);
                        }
                        if( cDef.ValueType == AlfaValueType.String )
                        {
                            if (viewDef.Type == AlfaViewDef.Types.PopUp || viewDef.Type == AlfaViewDef.Types.InstanceEditor )
                            {
                                // No look ahead typing for Popup Dialogs and Popup Editors( see US 42157 )
                                SetMemberVisible("EnableLookAheadTyping", false);
                            }
                            else
                            {
                                SetMemberVisible("EnableLookAheadTyping", true);
                            }
                        }

                        // Edits with the Color sub type can submit.
                        if (cDef.SubType== "Color")
                        {
                            // US 48476
                            SetMemberVisible("Submit", true);
                        }
                    }
                    if (cDef.Type.Equals("Memo"))
                    {
                        SetMemberVisible("Dock", !tableLayoutChild);
                    }

                    break;
                // Sliders take their range from a query as well; see EnableRangeQueryFields.
                case "Slider":
                    SetMemberVisible("Submit", true);
                    SetMemberVisible("MasterNames", true);
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    SetMemberVisible("PropertyName", true);
                    break;
                case "Picture":
                    SetMemberVisible("PropertyName", true);
                    SetMemberVisible("ValueType", true);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    break;
                // EditSearch adds the object selector and selected class, whose dropdowns come
                // from GetMemberCollection.
                case "EditSearch":
                    SetMemberVisible("SubType", true);
                    SetMemberVisible("MasterNames", true);
                    SetMemberVisible("Range", true);
                    SetMemberVisible("PropertyName", true);
                    SetMemberVisible("PresenceAsString", true);
                    SetMemberVisible("SummaryRelevant", true);
                    SetMemberVisible("AllowClearValue", true);
                    SetMemberVisible("ValueType", true);
                    SetMemberVisible("Submit", true);
                    SetMemberVisible("RefreshOnSubmit", true);
                    SetMemberVisible("ObjectSelector", true);
                    SetMemberVisible("SelectedClass", true);
                    SetMemberVisible("SaveInBookmark", true);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    break;
                // RoleEditSearch shows RoleType and fills in defaults on the control itself: an
                // empty ObjectSelector gets the class default, and an Unknown ValueType becomes
                // Reference.
                case "RoleEditSearch":
                    SetMemberVisible("SubType", true);
                    SetMemberVisible("MasterNames", true);
                    SetMemberVisible("Range", true);
                    SetMemberVisible("PropertyName", true);
                    SetMemberVisible("PresenceAsString", true);
                    SetMemberVisible("SummaryRelevant", true);
                    SetMemberVisible("AllowClearValue", true);
                    SetMemberVisible("ValueType", true);
                    SetMemberVisible("Submit", true);
                    SetMemberVisible("RefreshOnSubmit", true);
                    SetMemberVisible("ObjectSelector", true);
                    if (String.IsNullOrEmpty(cDef.ObjectSelector))
                    {
                        cDef.ObjectSelector = AlfaControlDef.default_RoleEditorSearch_ObjectSelector;
                    }

                    SetMemberVisible("SaveInBookmark", true);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
					SetMemberVisible("RoleType", true);

                    if (cDef.ValueType == AlfaValueType.Unknown)
                    {
                        cDef.ValueType = AlfaValueType.Reference;
                    }
                    break;
                // Time pickers hide Width and Height.
                case "TimePicker":
                    SetMemberVisible("MasterNames", true);
                    SetMemberVisible("PropertyName", true);
                    SetMemberVisible("PresenceAsString", true);
                    SetMemberVisible("SummaryRelevant", true);
                    SetMemberVisible("AllowClearValue", true);
                    SetMemberVisible("RefreshOnSubmit", true);
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("Width", false);
                    SetMemberVisible("Height", false);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    break;
                // FileSelector adds the file options: multiple selection, accepted files and the
                // older picker.
                case "FileSelector":
                    SetMemberVisible("SubType", true);
                    SetMemberVisible("MasterNames", true);
                    SetMemberVisible("Range", true);
                    SetMemberVisible("PropertyName", true);
                    SetMemberVisible("PresenceAsString", true);
                    SetMemberVisible("SummaryRelevant", true);
                    SetMemberVisible("AllowClearValue", true);
                    SetMemberVisible("ValueType", true);
                    SetMemberVisible("Submit", true);
                    SetMemberVisible("RefreshOnSubmit", true);
                    SetMemberVisible("MultiSelect", true);
                    SetMemberVisible("AcceptFiles", true);
                    SetMemberVisible("OldFilePicker", true);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);
                    break;
                // List-style controls show the display and sort property lists only when they are
                // reference controls.
                case "ListBox":
                case "CheckedListBox":
                case "ReorderControl":
                case "CheckedReorderControl":
                    SetMemberVisible("SubType", true);
                    SetMemberVisible("MasterNames", true);
                    SetMemberVisible("Range", true);
                    SetMemberVisible("PropertyName", true);
                    SetMemberVisible("PresenceAsString", true);
                    SetMemberVisible("SummaryRelevant", true);
                    SetMemberVisible("AllowClearValue", true);
                    SetMemberVisible("ValueType", true);
                    SetMemberVisible("RefreshOnSubmit", true);
                    SetMemberVisible("ShowProperties", cDef.IsReferenceControl);
                    SetMemberVisible("SortProperties", cDef.IsReferenceControl);
                    SetMemberVisible("SaveInBookmark", true);
                    SetMemberVisible("Placeholder", false);
                    SetMemberVisible("VisibilityConditions", true);
                    SetMemberVisible("ReadOnlyCondition", true);
                    SetMemberVisible("PresenceCondition", true);

                    // Only CheckedListBox offers the multi-edit search option.
                    if (cDef.Type == "CheckedListBox")
                    {
                        SetMemberVisible("UseMultiEditSearch", true);
                    }
                    break;
            }

            // This runs after the switch and applies to any Type, so it decides these members no
            // matter what a case set. Each option below, and Submit, is shown only for
            // checkbox-type controls with the Drop style.
            SetMemberVisible("CheckBoxStyle", cDef.IsCheckBoxType);
            SetMemberVisible("CanToggleAllSelection", cDef.IsCheckBoxType && cDef.CheckBoxStyle == CheckBoxStyle.Drop);
            SetMemberVisible("CanSearch", cDef.IsCheckBoxType && cDef.CheckBoxStyle == CheckBoxStyle.Drop);
            SetMemberVisible("HasBorder", cDef.IsCheckBoxType && cDef.CheckBoxStyle == CheckBoxStyle.Drop);
            SetMemberVisible("CanReorder", cDef.IsCheckBoxType && cDef.CheckBoxStyle == CheckBoxStyle.Drop);
            SetMemberVisible("ShowColHeaders", cDef.IsCheckBoxType && cDef.CheckBoxStyle == CheckBoxStyle.Drop);
            if (cDef.IsCheckBoxType && cDef.CheckBoxStyle == CheckBoxStyle.Drop)
            {
                SetMemberVisible("Submit", true);
            }
            
            // HasFilter follows IsCheckBoxListType, a different test from IsCheckBoxType.
            SetMemberVisible("HasFilter", cDef.IsCheckBoxListType);
            // Runs after the switch, which decides whether Range itself is visible.
            EnableRangeQueryFields();

            // Redraws the grid once after all visibility changes.
            grid.Refresh();
        }

        /// <summary>
        /// For the four range-driven types, lets the shared helper split the Range text into its
        /// query members; other types are left as EnableFields set them.
        /// </summary>
        private void EnableRangeQueryFields()
        {
            AlfaControlDef cDef = this.baseObject as AlfaControlDef;
            switch (cDef.Type)
            {
                case "ComboBox":
                case "Slider":
                case "CheckedComboBox":
                case "RadioButtonGroup":
                    {
                        // Range.Trim() is called on the value, so these types require a non-null
                        // Range.
                        string range = cDef.Range.Trim();
                        // Unlike the base-object call in EnableFields, both flags are always true
                        // here.
                        AlfaObjDescriptorHelpers.EnableQueryMembers(this, true, true, range, "Range", "RangeAsAQLQuery", "RangeAsNativeQuery");
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs member-specific checks and side effects before the base descriptor stores the new
        /// value. An exception thrown here leaves the value unchanged. If the base reports success,
        /// EnableFields reruns so visibility follows the new value, and the base result is
        /// returned.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            AlfaControlDef cDef = (AlfaControlDef)baseObject;

            if (md.Name == "Name")
            {
                // Rejects a name already used by a control of the view and any name refused by
                // MMDesignUtils.CheckName; both throw.
                CheckControlName(md, (string)aVal);
            }
            else if (md.Name == "Source" && cDef.Type == "Presentation")
            {
                // Example: a Presentation Source of "Report:Sales" sets SubType to "View" before
                // the source itself is stored.
                string source = (String)aVal;
                if (source.StartsWith("GraphicView:") || source.StartsWith("Report:") ||
                    source.StartsWith(AlfaViewType.FastAnalysis.ToString() + ":"))
                {
                    cDef.SubType = "View";
                }
            }
            else if (md.Name == "PropertyName")
            {
                // Looks the chosen property up in the view's class. When found, ValueType is set
                // to the property's Type and an enumeration property switches SubType to "Enum".
                // An unknown name changes neither.
                AlfaProperty newProperty = grid.ModelSource.FindPropertyByName(viewDef.ClassName,
                                                            (string)aVal);
                if (newProperty != null)
                {
                    AlfaMemberDescriptor valTypeProp = FindMember("ValueType");
                    if (valTypeProp != null)
                    {
                        valTypeProp.SetValueInternal(newProperty.Type);
                    }
                    
                    //Modify "Subtype" of the control def for "enumeration" properties.
                    if (newProperty.EnumInfo != "") ((AlfaControlDef)baseObject).SubType = "Enum";
                }
            }
            else if (md.Name == "ZoomFactor")
            {
                // The bounds are exclusive: 1.5 is accepted, while 0, 2 and anything above 2 throw
                // with a translated message.
                float fZoom = (float)aVal;
                if (fZoom <= 0 || fZoom >= (float)2)
                {
                    throw new System.Exception(Tr.Translate("The zoom factor must be between 0 and 2."));
                }
            }
            else if (md.Name == "TableLayout")
            {
                // The new text is passed to ParseTableLayout before it is stored; the result of
                // that call is not kept here.
                AlfaControlDef.ParseTableLayout((string)aVal);
            }
            else if (md.Name.Equals("RowSpan") || md.Name.Equals("ColSpan"))
            {
                // When the control is not inside a table layout panel, this returns true at once,
                // without calling base.ChangeMember or EnableFields.
                int rowColSpanVal = (int)aVal;
                AlfaControlDef tableLayoutDef = viewDef.FindParentControl(cDef);
                if (tableLayoutDef == null || !tableLayoutDef.IsTableLayoutPanel)
                {
                    return true;
                }
                // Builds a design-time layout of the parent panel so the requested span can be
                // checked against its cells.
                AlfaTableLayoutDesignBase layoutCells = new AlfaTableLayoutDesignBase(tableLayoutDef);
                layoutCells.Init();
                layoutCells.ValidateControlSpan(cDef, md.Name, rowColSpanVal);
            }

            // For StaticText that is an anchor or has a Source, the font color is reset to a fixed
            // HTML color on every member change, before the base stores the new value.
            if ((cDef.Type == "StaticText" && cDef.SubType == "Anchor") || (cDef.Type == "StaticText" && !string.IsNullOrEmpty(cDef.Source)))
            {
                cDef.Style.Font.Color = ColorTranslator.FromHtml("#158eb7");
            }
            // SubType edits update translatability at once: StringEnum shows
            // RangeValuesTranslatable, and any other sub type hides it and resets its value to
            // true.
            if (md.Name == "SubType")
            {
                if ((String)aVal == "StringEnum")
                {
                    SetMemberVisible("RangeValuesTranslatable", true);
                }
                else
                {
                    SetMemberVisible("RangeValuesTranslatable", false);
                    AlfaMemberDescriptor memberDescriptor = FindMember("RangeValuesTranslatable");

                    if (memberDescriptor != null)
                    {
                        memberDescriptor.SetValueInternal(true);
                    }
                }
            }

            // Only a successful base change triggers the visibility pass below.
            bool ret = base.ChangeMember(md, aVal);
            if (ret)
            {
                EnableFields();
            }

            return ret;
		}

		/// <summary>
		/// Runs the base checks first, then parses BaseObjectQuery text with AlfaSql.CheckSql
		/// against the model source.
		/// </summary>
		public override void ValidateMember( AlfaMemberDescriptor md, object aVal )
		{
			base.ValidateMember( md, aVal );

            if (md.Name == "BaseObjectQuery")
            {
                AlfaSql.CheckSql(ms, (string)aVal, false);
            }
		}

		//ChildChanged
		public override bool ChildChanged( String aFullName, AlfaObjPropDescriptor md, object aVal )
		{
			AlfaControlDef cDef = (AlfaControlDef)baseObject;
			if( aFullName == "Style.Font.Color" )
			{
				if( ( cDef.Type == "StaticText" && cDef.SubType == "Anchor" ) 
                    ||( cDef.Type == "StaticText" && string.IsNullOrEmpty( cDef.Source ) == false ) )
				{
					cDef.Style.Font.Color = ColorTranslator.FromHtml("#158eb7");
					return false;
				}
			}
			return true;
		}

		//CheckControlName
		public void CheckControlName(AlfaMemberDescriptor md, String aName)
		{
			if( viewDef.FindControl( aName ) != null )
			{
				throw new ArgumentException( Tr.Translate( "An interface control with the same name already exists." ), Tr.Translate( "Name" ) );
			}
			MMDesignUtils.CheckName( aName, false, true, int.MinValue );
		}

		#region Value
		/// <summary>
		/// The descriptor reports that it owns the CheckEntries value; every other member is left
		/// to the base.
		/// </summary>
		public override bool OwnsValue(AlfaMemberDescriptor md )
        {
			if( md.Name == "CheckEntries" )
				return true;
			return base.OwnsValue( md );
        }
		#endregion

		#region Member collection
		/// <summary>
		/// Says which members get a dropdown. Members of a nested AlfaValueControlDef add only
		/// PropName and WebLink; the listed members of the control itself add the rest. Every name
		/// answered true here needs a branch in GetMemberCollection and an answer in
		/// IsMemberCollectionExclusive.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md )
		{
            if (((AlfaObjPropDescriptor)md).Owner.BaseObject is AlfaValueControlDef)
            {
                if (md.Name == "PropName")
                    return true;

                if (md.Name == "WebLink")
                    return true;

                return base.HasMemberCollection(md);
            }
            if (md.Name == "ObjectSelector" || md.Name == "SelectedClass")
				return true;

			if (md.Name == "RoleType" )
				return true;
			if (md.Name == "PropertyName")
				return true;
			if (md.Name == "XmlObject")
				return true;
			if (md.Name == "SubType")
				return true;
			if (md.Name == "Dock")
				return true;
			if (md.Name == "CreateEditor")
				return true;
			if (md.Name == "Source")
				return true;
			if (md.Name == "PresenceAsString")
				return true;
			if (md.Name == "OperationAsString")
				return true;

			return base.HasMemberCollection(md );
		}

        /// <summary>
        /// Answers per member in step with HasMemberCollection. RoleType, Dock, CreateEditor,
        /// PresenceAsString, OperationAsString, PropName and WebLink return true. ObjectSelector,
        /// SelectedClass, PropertyName, XmlObject, SubType and Source return false.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (((AlfaObjPropDescriptor)md).Owner.BaseObject is AlfaValueControlDef )
            {
                if (md.Name == "PropName")
                    return true;

                if (md.Name == "WebLink")
                    return true;

                return base.IsMemberCollectionExclusive(md);
            }
            if (md.Name == "ObjectSelector" || md.Name == "SelectedClass")
                return false;

            if (md.Name == "RoleType")
                return true;
            if (md.Name == "PropertyName")
                return false;
            if (md.Name == "XmlObject")
                return false;
            if (md.Name == "Dock")
                return true;
            if (md.Name == "SubType")
                return false;
            if (md.Name == "CreateEditor")
                return true;
            if (md.Name == "Source")
                return false;
            if (md.Name == "PresenceAsString")
                return true;
            if (md.Name == "OperationAsString")
                return true;

            return base.IsMemberCollectionExclusive(md);
        }

        /// <summary>
        /// Lists the class's dynamic web links as "view caption - link caption", with both parts
        /// HTML-encoded. It walks every web view of the class and every link in it. Any exception
        /// is logged at debug level, and the entries gathered so far are returned.
        /// </summary>
        public AlfaStrArray GetDynamicWebLinks(string aClassName)
        {
            AlfaStrArray retVal = new AlfaStrArray();
            try
            {
                ArrayList webViews = WebViewManager.GetViewsByClass((IAlfaContext)(this.ms.Context), aClassName);
                // A class with no web views gives an empty list.
                if (webViews.Count == 0)
                {
                    return retVal;
                }

                for (int loopWebLinkDefs = 0; loopWebLinkDefs < webViews.Count; loopWebLinkDefs++)
                {
                    WebViewDef currentWebDef = (WebViewDef)webViews[loopWebLinkDefs];
                    for (int loopLinks = 0; loopLinks < currentWebDef.Links.Count; loopLinks++)
                    {
                        string currentWebLink = AlfaHtmlUtility.EncodeStr(((WebLinkDef)(currentWebDef.Links[loopLinks])).Caption);
                        retVal.Add(AlfaHtmlUtility.EncodeStr(currentWebDef.Caption) + " - " + currentWebLink);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
            }
            return retVal;
        }

        /// <summary>
        /// Builds dropdown values per member. Nested AlfaValueControlDef members are handled first.
        /// Several lists put an empty string first so the value can be cleared: WebLink, PropName
        /// and PropertyName only when the list is not empty, and XmlObject, ObjectSelector,
        /// RoleType and SelectedClass always.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetMemberCollection( AlfaMemberDescriptor md)
		{
            //Retrieve possible property values for ValueControlDef
            if (((AlfaObjPropDescriptor)md).Owner.BaseObject is AlfaValueControlDef )
            {
                if (md.Name == "WebLink")
                {
                    // The class lookup only checks that the view's class exists; a missing class
                    // falls back to the base list.
                    AlfaClass classDef = grid.ModelSource.FindClassByName(viewDef.ClassName);
                    if (classDef == null)
                    {
                        return base.GetMemberCollection(md);
                    }

                    AlfaStrArray webLinksForThisClass = GetDynamicWebLinks(viewDef.ClassName);
                    if (webLinksForThisClass.Count > 0)
                    {
                        webLinksForThisClass.Sort();
                        webLinksForThisClass.Insert(0, "");
                    }
                    return new TypeConverter.StandardValuesCollection(webLinksForThisClass);
                }
                else if (md.Name == "PropName")
                {
                    AlfaClass classDef = grid.ModelSource.FindClassByName(viewDef.ClassName);
                    if (classDef == null)
                    {
                        return base.GetMemberCollection(md);
                    }
                    // Only non-static, persistent properties of the class are offered as PropName,
                    // sorted by name.
                    AlfaStrArray result = new AlfaStrArray(100);
                    for (int propInd = 0; propInd < classDef.GlobalProperties.Count; propInd++)
                    {
                        AlfaProperty currentProp = (AlfaProperty)(classDef.GlobalProperties[propInd]);
                        if (!currentProp.IsStatic && currentProp.IsPersistent)
                        {
                            result.Add(currentProp.Name);
                        }
                    }
                    if (result.Count > 0)
                    {
                        result.Sort();
                        result.Insert(0, "");
                    }
                    return new TypeConverter.StandardValuesCollection(result);
                }
                return base.GetMemberCollection(md);
            }
            // PropertyName values come from GetPossibleControlProperties, so design-light mode
            // offers only properties whose accessibility is Visible.
            if (md.Name == "PropertyName")
			{
				AlfaClass classDef = grid.ModelSource.FindClassByName( viewDef.ClassName );
				if( classDef == null )
				{
					return base.GetMemberCollection( md );
				}

				AlfaPropertyArray props = GetPossibleControlProperties();
				AlfaStrArray vals = new AlfaStrArray( props.Count );
				for( int i = 0; i < props.Count; i++ )
				{
					vals.Add( props[i].Name );
				}
                if (vals.Count > 0)
                {
                    vals.Sort();
                    vals.Insert(0, "");
                }
                return new TypeConverter.StandardValuesCollection( vals );
			}
			else if (md.Name == "XmlObject")
			{
				// XML object names keep the view manager's order and are not sorted.
				AlfaViewManager viewManager = grid.ModelSource.ViewManager;
				AlfaStrArray vals = new AlfaStrArray( viewManager.XmlObjects.Count );
				for (int i = 0; i < viewManager.XmlObjects.Count; i++)
				{
					vals.Add( viewManager.XmlObjects[i].Name );
				}
                vals.Insert(0, "");
                return new TypeConverter.StandardValuesCollection( vals );
			}
            else if (md.Name == "SubType")
			{
				// The sub-type list depends on the control Type: Presentation and Html have their
				// own lists, and every other type asks AlfaViewDef.ControlSubTypes for this
				// control.
				AlfaControlDef cDef = (AlfaControlDef)BaseObject;
				if( cDef.Type == "Presentation" )
				{
					return new TypeConverter.StandardValuesCollection(AlfaViewDef.PresentationSubTypes());
				}
				else if( cDef.Type == "Html" )
				{
					return new TypeConverter.StandardValuesCollection(AlfaViewDef.HtmlSubTypes());
				}
				else
				{
					return new TypeConverter.StandardValuesCollection(AlfaViewDef.ControlSubTypes(cDef));
				}
			}
			else if (md.Name == "ObjectSelector")
			{
				AlfaViewManager viewManager = grid.ModelSource.ViewManager;
				AlfaStrArray vals = new AlfaStrArray();
				for (int i = 0; i < viewManager.Selectors.Count; i++)
				{
					vals.Add( viewManager.Selectors[i].Name );
				}
                vals.Insert(0, "");
                return new TypeConverter.StandardValuesCollection( vals );
			}
			else if (md.Name == "RoleType")
			{
				AlfaStrArray vals = new AlfaStrArray();
				// Reads the Name column from RoleType with an empty Where, removes duplicate names
				// and puts a blank entry first.
				AlfaSql alphaSQL = new AlfaSql("RoleType", "Name", "Name");
                alphaSQL.Where = "";
				AlfaDataSet trDs = ms.GetDataSet(alphaSQL);
				vals = trDs.GetColumnStrArray("Name", false);
				vals.RemoveDuplications();
				vals.AddAt("", 0);
				return new TypeConverter.StandardValuesCollection(vals);
			}
			else if (md.Name == "SelectedClass")
			{
                // All class names, fetched with the current design-light flag, are sorted with a
                // blank entry first.
                AlfaStrArray classes = ms.GetAllClassNames(true, IsDesignLight, true, false);
                classes.Sort();
                classes.Insert(0, "");
                return new TypeConverter.StandardValuesCollection(classes);
			}
			else if( md.Name == "Dock" )
			{
				return new TypeConverter.StandardValuesCollection( AlfaViewDef.ControlDockTypes() );
			}
			else if( md.Name == "Source" )
			{
				// Explorer and Application presentations list the sorted names of explorers or
				// applications. Other data-bearing types list the view's own presentation objects
				// followed by the global presentations, unsorted. Any other Type leaves the chain
				// and reaches the base call at the end.
				AlfaControlDef cDef = (AlfaControlDef)BaseObject;
				if (cDef.Type == "Presentation" && cDef.SubType == "Explorer")
				{
					AlfaViewManager viewManager = grid.ModelSource.ViewManager;
					AlfaStrArray nameArray = new AlfaStrArray(viewManager.Explorers.Count);
					for (int i = 0; i < viewManager.Explorers.Count; i++)
					{
						nameArray.Add(viewManager.Explorers[i].Name);
					}
					nameArray.Sort();
					return new TypeConverter.StandardValuesCollection(nameArray);
				}
				else if (cDef.Type == "Presentation" && cDef.SubType == "Application")
				{
					AlfaViewManager viewManager = grid.ModelSource.ViewManager;
					AlfaStrArray nameArray = new AlfaStrArray(viewManager.Applications.Count);
					for (int i = 0; i < viewManager.Applications.Count; i++)
					{
						nameArray.Add(viewManager.Applications[i].Name);
					}
					nameArray.Sort();
					return new TypeConverter.StandardValuesCollection(nameArray);
				}
				else if (cDef.Type == "AffinityMatrix" || cDef.Type == "Presentation" || cDef.Type == "DataSet" || cDef.Type == "GanttDiagram")
				{
					AlfaViewManager viewManager = grid.ModelSource.ViewManager;
					AlfaStrArray nameArray = new AlfaStrArray(viewManager.Presentations.Count);
					for (int i = 0; i < viewDef.PresentationObjects.Count; i++)
					{
						nameArray.Add( viewDef.PresentationObjects[i].Name );
					}
					for (int i = 0; i < viewManager.Presentations.Count; i++)
					{
						nameArray.Add( viewManager.Presentations[i].Name );
					}
					return new TypeConverter.StandardValuesCollection(nameArray);
				}
			}
            else if (md.Name == "PresenceAsString")
            {
                // Offers exactly two presence values, Visible and NotPresent, as their enum names.
                AlfaStrArray presence = new AlfaStrArray();
                presence.Add(PropPresence.Visible.ToString());
                presence.Add(PropPresence.NotPresent.ToString());
                return new TypeConverter.StandardValuesCollection(presence);
            }
            else if (md.Name == "OperationAsString")
            {
                // Lists every ButtonOperation enum name, sorted.
                string[] propArray = Enum.GetNames(typeof(ButtonOperation));
                AlfaStrArray operations = new AlfaStrArray();
                for (int i = 0; i < propArray.Length; i++)
                {
                    operations.Add(propArray[i]);
                }

                operations.Sort();
                return new TypeConverter.StandardValuesCollection(operations);
            }
            return base.GetMemberCollection( md );
		}

		//GetObjectsForCollectionEditor
		public override IList GetObjectsForCollectionEditor( AlfaObjPropDescriptor pd, IList attrArray )
		{
			// The stored comma-separated list is split, each entry is added as both selected and
			// available, and then the sortable common properties of the referenced classes are
			// joined to the available list.
			if (pd.Name == "ImageProperties" || pd.Name == "SortProperties" )
			{
				//Get model properties
				AlfaPropertyArray modelProps = GetImageProperties();
				if( modelProps == null )
					return new AlfaStrArray();

				AlfaControlDef cDef = (AlfaControlDef)baseObject;
				AlfaStrArray attrs = new AlfaStrArray();
				if (pd.Name == "ImageProperties")
					attrs.Set(cDef.ImageProperties, ',');
                else
                    attrs.Set(cDef.SortProperties, ',');

                AlfaStrArray objs = new AlfaStrArray();
				for( int i = 0; i < attrs.Count; i++ )
				{
					attrArray.Add(attrs[i]);
					objs.Add(attrs[i]);
				}

				for( int i = 0; i < modelProps.Count; i++ )
				{
                    if(modelProps[i].IsSortable)
					    objs.Adjoin(modelProps[i].Name);
				}
				return objs;
			}
            else if(pd.Name == "VisibilityRules")
            {
                // When the view defines no visibility rules the editor gets nothing. Otherwise the
                // rules named on the control are preselected and all rule names of the view are
                // joined to them.
                AlfaVisibilityRuleArray definedRules = viewDef.ControlVisibilityRules;
                if (definedRules.Count == 0)
                {
                    return new AlfaStrArray();
                }
                AlfaStrArray rulesDefinedForTheCrtControlDef 
                    = new AlfaStrArray(((AlfaControlDef)baseObject).VisibilityRules, ',');
                AlfaStrArray returnValue = new AlfaStrArray();
                for (int loopRulesDefinedForTheCrtControlDef = 0; loopRulesDefinedForTheCrtControlDef < rulesDefinedForTheCrtControlDef.Count; loopRulesDefinedForTheCrtControlDef++)
                {
                    attrArray.Add(rulesDefinedForTheCrtControlDef[loopRulesDefinedForTheCrtControlDef]);
                    returnValue.Add(rulesDefinedForTheCrtControlDef[loopRulesDefinedForTheCrtControlDef]);
                }
                returnValue.Adjoin(definedRules.GetNames());
                return returnValue;
            }
            else if (pd.Name == "MasterNames")
            {
                // Candidates are all other controls of the view that CanBeSubmited, sorted by
                // name; the control never lists itself. The current MasterNames go only into
                // attrArray.
                AlfaControlDef thisCDef = (AlfaControlDef)baseObject;
                AlfaControlDefArray cDefs = viewDef.GetAllControls();

                AlfaStrArray validMasterControls = new AlfaStrArray();
                for (int loopControlDefs = 0; loopControlDefs < cDefs.Count; loopControlDefs++)
                {
                    if (thisCDef != cDefs[loopControlDefs] && cDefs[loopControlDefs].CanBeSubmited)
                    {
                        validMasterControls.Add(cDefs[loopControlDefs].Name);
                    }
                }
                validMasterControls.Sort();

                for (int loopExistingSelectionControls = 0; loopExistingSelectionControls < thisCDef.MasterNames.Count; loopExistingSelectionControls++)
                {
                    attrArray.Add(thisCDef.MasterNames[loopExistingSelectionControls]);
                }
                return validMasterControls;
            }
			return new AlfaStrArray();
		}

		//SetObjectsFromCollectionEditor
		public override Object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray )
		{
			// Joins the edited items into one comma-separated string. For example ["A", "B"] gives
			// "A,B", and an empty result gives "".
			if (pd.Name == "ImageProperties" || pd.Name == "SortProperties" || pd.Name == "Rights" || pd.Name == "VisibilityRules")
			{
				String str = "";
				for (int i = 0; i < resArray.Count; i++)
				{
					if (i > 0)
						str += ",";
					str += (String)resArray[i];
				}
				return str;
			}
            else if (pd.Name == "MasterNames")
            {
                // MasterNames is returned as a string array rather than a joined string.
                AlfaStrArray masterNameList = new AlfaStrArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    masterNameList.Add((String)resArray[i]);
                }
                return masterNameList;
            }
			// Any member not listed yields null.
			return null;
		}

		//CreatePropertyInstance
		object IAlfaCollectionObjDescriptor.CreatePropertyInstance(AlfaObjPropDescriptor property, IList aCollection)
		{
			// This descriptor creates no property instances for collections.
			return null;
		}

		//CreatePropertyObjectDescriptor
		object IAlfaCollectionObjDescriptor.CreatePropertyObjectDescriptor(IAlfaPropertyGrid aPropGrid, object obj)
		{
			// This descriptor creates no nested descriptors for collection items either.
			return null;
		}
		#endregion

        /// <summary>
        /// Finds properties that every given class has with a compatible type. It first gathers the
        /// union of property names and then checks each name in each class. The first class's
        /// property is the reference. A later one with a different Type or TypeInfo count is still
        /// accepted when every TypeInfo entry it has is in the reference's. Returns null for null
        /// or empty input or when nothing is common.
        /// </summary>
        public AlfaPropertyArray GetCommonProperties(AlfaClassArray classes)
        {
            AlfaPropertyArray result = null;
            if (classes != null && classes.Count > 0)
            {
                AlfaStrArray allPropNames = new AlfaStrArray();
                for (int i = 0; i < classes.Count; i++)
                {
                    AlfaClass tempCDef = ((AlfaClass)classes[i]);
                    for (int j = 0; j < tempCDef.GlobalProperties.Count; j++)
                    {
                        allPropNames.AdjoinItem(((AlfaProperty)tempCDef.GlobalProperties[j]).Name);
                    }
                }
                // Example: A.Owner has TypeInfo [Person, Team] and B.Owner has [Person]. Every
                // entry of B is found in A, so Owner is kept. With the order reversed, Team is
                // missing from the reference and Owner is dropped.
                AlfaProperty refProp = null;
                for (int i = 0; i < allPropNames.Count; i++)
                {
                    string propName = allPropNames[i];
                    bool foundCommonProp = true;
                    for (int j = 0; j < classes.Count; j++)
                    {
                        AlfaProperty currentProp = ((AlfaClass)classes[j]).GetProperty(propName);
                        if (currentProp == null)
                        {
                            foundCommonProp = false;
                            break;
                        }
                        if (refProp == null)
                        {
                            refProp = currentProp;
                        }
                        else if (currentProp.Type != refProp.Type || currentProp.TypeInfo.Count != refProp.TypeInfo.Count)
                        {
                            bool otherVariationOfSameType = true;
                            for (int ti = 0; ti < currentProp.TypeInfo.Count; ti++)
                            {
                                if (!refProp.TypeInfo.Contains(currentProp.TypeInfo[ti]))
                                {
                                    otherVariationOfSameType = false;
                                    break;
                                }
                            }
                            if (!otherVariationOfSameType)
                            {
                                foundCommonProp = false;
                                break;
                            }
                        }
                    }
                    if (foundCommonProp && refProp != null)
                    {
                        if (result == null)
                        {
                            result = new AlfaPropertyArray();
                        }
                        result.Add(refProp);
                    }
                    // Cleared for each name so the next name takes its own reference property from
                    // the first class.
                    refProp = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the properties a control can be bound to from the view's class. A missing class
        /// gives an empty array. Design-light mode keeps only properties whose accessibility is
        /// Visible. Otherwise the class's own GlobalProperties array is returned rather than a new
        /// one, so callers must not change it.
        /// </summary>
        public AlfaPropertyArray GetPossibleControlProperties()
        {
            AlfaControlDef crtDef = (AlfaControlDef)BaseObject;
            AlfaClass classDef = grid.ModelSource.FindClassByName(viewDef.ClassName);
            if (classDef == null)
            {
                return new AlfaPropertyArray();
            }
            if (IsDesignLight == true)
            {
                AlfaPropertyArray props = new AlfaPropertyArray();
                for (int propInd = 0; propInd < classDef.GlobalProperties.Count; propInd++)
                {
                    AlfaProperty currentProp = (AlfaProperty)(classDef.GlobalProperties[propInd]);
                    if (currentProp.Accessibility == AlfaAccessibility.Visible)
                    {
                        props.Add(currentProp);
                    }
                }
                return props;
            }
            else
            {
                return classDef.GlobalProperties;
            }
        }

        /// <summary>
        /// Finds the control's bound property and treats its TypeInfo as referenced class names.
        /// Names that cannot be resolved are skipped. The common properties of the remaining
        /// classes are returned without the non-sortable ones. Every failure path gives an empty
        /// array, never null.
        /// </summary>
        public AlfaPropertyArray GetImageProperties()
        {
            AlfaControlDef crtDef = (AlfaControlDef)BaseObject;
            AlfaProperty defProp = this.GetPossibleControlProperties().Find(crtDef.PropertyName);
            if (defProp == null)
            {
                return new AlfaPropertyArray();
            }
            AlfaStrArray classNames = defProp.TypeInfo;
            if (classNames.Count == 0)
            {
                return new AlfaPropertyArray();
            }
            AlfaClassArray classRefs = new AlfaClassArray();
            for (int i = 0; i < classNames.Count; i++)
            {
                AlfaClass tempCref = ms.FindClassByName(classNames[i]);
                if (tempCref != null)
                {
                    classRefs.Add(tempCref);
                }
            }
            if (classRefs.Count == 0)
            {
                return new AlfaPropertyArray();
            }                       
            AlfaPropertyArray props = GetCommonProperties(classRefs);
            if (props == null)
            {
                return new AlfaPropertyArray();
            }
            // Iterates backwards so RemoveAt does not shift entries that are still to be checked.
            for (int i = props.Count - 1; i >= 0; i--)
            {
                if (!props[i].IsSortable)
                {
                    props.RemoveAt(i);
                }
            }
            return props;
        }

        /// <summary>
        /// For the three condition members the selector offers only leaf controls, those with no
        /// child controls, which can include this control itself. Other members use the base list.
        /// </summary>
        public override AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
        {
            if (pd.Name == "VisibilityConditions" || pd.Name == "ReadOnlyCondition" || pd.Name == "PresenceCondition")
            {
                AlfaStrArray validControlNames = new AlfaStrArray();
                foreach (AlfaControlDef cDef in viewDef.GetAllControls())
                {
                    if (cDef.Controls.Count == 0)
                    {
                        validControlNames.Add(cDef.Name);
                    }
                }
                return validControlNames;
            }

            return base.GetObjectsForSelector(pd);
        }
    }
}
