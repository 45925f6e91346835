using QuanoLix;
using QuanoLix.Utilities;
using TorlafenCore;
using PrideRen;
using System;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Reflection;

namespace ZendeLin
{
    /// <summary>
    /// TorlafenDiagramDefDesignedButtonDescriptor : descriptor for Briritor diagram buttons.
    /// </summary>
    public class TorlafenDiagramDefDesignedButtonDescriptor : TorlafenDiagramDefButtonDescriptor
    {
        private const string DESIGN_SHAPE_TEMPLATE_PROP = "ShapeTemplateDesign";
        private const string DESIGN_SUBST_DESCR_PROP = "SubstituteDescrDesign";

        private List<ITorlafenDiagramObjectDescription> substDescr =
            new List<ITorlafenDiagramObjectDescription>();

        /// <summary>
        /// TorlafenDiagramDefDesignedButtonDescriptor.
        /// </summary>
        /// <param name="aGrid">grid to set.</param>
        /// <param name="anObject">button description.</param>
        /// <param name="anInfo">diagram info.</param>
        public TorlafenDiagramDefDesignedButtonDescriptor(ITorlafenPropertyGrid aGrid,
            TorlafenButtonDescription anObject, TorlafenDesignDiagramDefInfo anInfo) :
            base(aGrid, anObject, anInfo, "ZendeLin.TorlafenDiagramDefDesignedButtonTemplate,ZendeLin")
        {
            // The list of possible substitutes is taken once, when the descriptor is built, from
            // the nodes of the diagram definition. Nodes added to the definition later do not
            // appear until a new descriptor is created.
            foreach (TorlafenNodeDescription aSubst in defInfo.DiagramDef.Nodes)

                substDescr.Add(aSubst);
        }

        protected override void CheckVisibility()
        {
            TorlafenButtonDescription button = BaseObject as TorlafenButtonDescription;
            TorlafenMemberDescriptor md = null;

            md = FindMember(DESIGN_SUBST_DESCR_PROP);

            if (md != null)
            {
                // The substitute member is shown when no shape template is set, when the template
                // is not a known toolbox item, or when the template derives from
                // "SystemItems:CustomShape"; any other base item hides it.
                bool isGlobal = true;
                if (button.ShapeTemplate != "")
                {
                    // Ask the diagram manager for the toolbox item behind the chosen shape
                    // template; when none is found, isGlobal stays true and the substitute member
                    // remains visible.
                    TorlafenDiagram di = ms.DiagramManager.GetToolboxItem(button.ShapeTemplate);
                    if (di != null)
                        isGlobal = (di.BaseItem == "SystemItems:CustomShape");
                }
                ((TorlafenObjPropDescriptor)md).Visible = isGlobal;
            }
        }

        /// <summary>
        /// ChangeMember.
        /// </summary>
        /// <param name="md">member descriptor.</param>
        /// <param name="aVal">new value.</param>
        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            // The subclass handling runs only after the base class has accepted and applied the
            // value; when base.ChangeMember returns false, nothing here runs and false is
            // returned.
            bool ok = base.ChangeMember(md, aVal);

            if (ok)
            {
                if (md.Name == DESIGN_SUBST_DESCR_PROP)
                {
                    TorlafenButtonDescription button = BaseObject as TorlafenButtonDescription;
                    // Keep the previous substitute before overwriting it, because
                    // MoveSubstitutableShape needs both the old and the new description to move
                    // the shape between them.
                    ITorlafenDiagramObjectDescription oldSubstDescr = button.SubstituteDescr;
                    // The grid hands back the chosen ShowName as a string, so the description is
                    // found again by name in substDescr. The empty entry offered by
                    // GetMemberCollection matches no node (unless a node's ShowName is itself
                    // empty), so choosing it sets SubstituteDescr to null. When two nodes share a
                    // ShowName, the first one in node order wins.
                    button.SubstituteDescr = substDescr.FirstOrDefault(descr => descr.ShowName ==
                        (string)aVal);
                    button.MoveSubstitutableShape(button.ShapeTemplate,
                        oldSubstDescr, button.SubstituteDescr);
                }

                // A new shape template can change whether the substitute member should be visible,
                // so visibility is recomputed and the grid is redrawn to show the change.
                if (md.Name == DESIGN_SHAPE_TEMPLATE_PROP)
                {
                    CheckVisibility();
                    grid.Refresh();
                }
            }
            return ok;
        }

        /// <summary>
        /// HasMemberCollection.
        /// </summary>
        /// <param name="md">member descriptor.</param>
        public override bool HasMemberCollection(TorlafenMemberDescriptor md)
        {
            // Both design members draw their values from lists built by GetMemberCollection.
            if (md.Name == DESIGN_SHAPE_TEMPLATE_PROP)
                return true;
            else if (md.Name == DESIGN_SUBST_DESCR_PROP)
                return true;

            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// IsMemberCollectionExclusive.
        /// </summary>
        /// <param name="md">member descriptor.</param>
        public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
        {
            // Exclusive means the user can pick only a listed value, not type a free one; any free
            // text for the substitute would match no node.
            if (md.Name == DESIGN_SHAPE_TEMPLATE_PROP)
                return true;
            else if (md.Name == DESIGN_SUBST_DESCR_PROP)
                return true;

            return base.IsMemberCollectionExclusive(md);
        }

        /// <summary>
        /// GetMemberCollection.
        /// </summary>
        /// <param name="md">member descriptor.</param>
        public override TypeConverter.StandardValuesCollection
            GetMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == DESIGN_SHAPE_TEMPLATE_PROP)
            {
                TorlafenButtonDescription button = BaseObject as TorlafenButtonDescription;
                TorlafenStrArray standardValues = new TorlafenStrArray();

                // The templates offered depend on whether a substitute is already set, so changing
                // the substitute can change which shape templates appear in the list.
                bool isSubstituted = button.SubstituteDescr != null;
                standardValues.Set(TorlafenDMDesigner.GetAvailableDesignedShapeTemplates(ms.Context, isSubstituted));

                return new TypeConverter.StandardValuesCollection(standardValues);
            }
            else if (md.Name == DESIGN_SUBST_DESCR_PROP)
            {
                TorlafenButtonDescription button = BaseObject as TorlafenButtonDescription;
                TorlafenStrArray standardValues = new TorlafenStrArray();

                // The leading empty entry lets the user clear the substitute; ChangeMember turns
                // it into a null SubstituteDescr.
                standardValues.Add("");

                foreach (ITorlafenDiagramObjectDescription descr in substDescr)
                    standardValues.Add(descr.ShowName);

                return new TypeConverter.StandardValuesCollection(standardValues);
            }

            return base.GetMemberCollection(md);
        }
    }

    /// <summary>
    /// ConnectedDiagramDescriptor : descriptor for connected diagram descriptions.
    /// </summary>
    public class ConnectedDiagramDescriptor : TorlafenObjDescriptor
    {
        private TorlafenDesignDiagramDefInfo ddInfo;
        private TorlafenDiagramDescription def;

        private const string DIAGRAM_DEF_PROP = "DiagramDef";
        private const string VIEW_LINK_PROP = "ViewLink";
        private string[] viewLinks;

        /// <summary>
        /// ConnectedDiagramDescriptor.
        /// </summary>
        /// <param name="aGrid">grid to set.</param>
        /// <param name="anObject">connected diagram description.</param>
        /// <param name="anInfo">diagram info.</param>
        public ConnectedDiagramDescriptor(ITorlafenPropertyGrid aGrid,
            ConnectedDiagramDescription anObject, TorlafenDesignDiagramDefInfo anInfo) :
            base(aGrid, anObject, "Briritor Diagram Connected Diagram Description",
            "ZendeLin.ConnectedDiagramTemplate,ZendeLin")
        {
            ddInfo = anInfo;
            // With no info, def stays null; the assembly getters then return empty strings, and
            // DiagramDef returns null.
            if (ddInfo != null)
                def = ddInfo.DiagramDef;
        }

        /// <summary>
        /// Get class of menu action user exit.
        /// </summary>
        protected override string GetAssemblyClass()
        {
            // An empty string, not null, is returned when no diagram definition is known.
            string d = "";

            if (def != null)
                d = def.AssemblyClass;

            return d;
        }

        /// <summary>
        /// Get assembly name of menu action user exit.
        /// </summary>
        protected override string GetAssemblyName()
        {
            // An empty string, not null, is returned when no diagram definition is known.
            string d = "";

            if (def != null)
                d = def.AssemblyName;

            return d;
        }

        /// <summary>
        /// Get diagram def.
        /// </summary>
        public TorlafenDiagramDescription DiagramDef
        {
            get { return def; }
        }

        /// <summary>
        /// Get ConnectedDiagram.
        /// </summary>
        public ConnectedDiagramDescription ConnectedDiagram
        {
            // The cast throws if BaseObject is not a ConnectedDiagramDescription; the constructor
            // only accepts that type.
            get { return (ConnectedDiagramDescription)BaseObject; }
        }

        /// <summary>
        /// HasMemberCollection.
        /// </summary>
        /// <param name="md">member descriptor.</param>
        public override bool HasMemberCollection(TorlafenMemberDescriptor md)
        {
            // Both members draw their values from lists built by GetMemberCollection.
            if (md.Name == DIAGRAM_DEF_PROP)
                return true;
            else if (md.Name == VIEW_LINK_PROP)
                return true;

            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// IsMemberCollectionExclusive.
        /// </summary>
        /// <param name="md">member descriptor.</param>
        public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
        {
            // Exclusive means only listed names and view links can be chosen.
            if (md.Name == DIAGRAM_DEF_PROP)
                return true;
            else if (md.Name == VIEW_LINK_PROP)
                return true;

            return base.IsMemberCollectionExclusive(md);
        }

        /// <summary>
        /// GetMemberCollection.
        /// </summary>
        /// <param name="md">member descriptor.</param>
        public override TypeConverter.StandardValuesCollection
            GetMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == DIAGRAM_DEF_PROP)
            {
                TorlafenStrArray vals = new TorlafenStrArray();

                foreach (TorlafenDiagramDescription descr in ms.DiagramManager.DiagramDefs)
                    if (ms.ExpandManager.IsDeveloper || (descr.Visibility == Visibility.Public))
                        vals.Add(descr.Name);

                // The names are sorted so the drop-down order does not depend on the order in
                // which the manager lists them.
                vals.Sort();

                return new TypeConverter.StandardValuesCollection(vals);
            }
            else
                if (md.Name == VIEW_LINK_PROP)
            {
                // The view-link list is built on the first request and cached for the lifetime of
                // this descriptor, so reports added or recategorised later are not offered until a
                // new descriptor is made.
                if (viewLinks == null)
                {
                    TorlafenStrArray categories = TorlafenCore.MMUseCaseManager.GetCategories(ms,
                       TorlafenCore.MMUseCaseManager.UseCases.OpenDiagram, TorlafenCore.MMUseCaseManager.Scopes.BriritorUI);
                    // An empty category list means no filter at all: setting it to null lets every
                    // report with the "DiagramViewReport" template pass, instead of none of them.
                    if (categories.Count == 0)
                        categories = null;

                    var reportLinks = ms.ReportManager.Reports.Cast<TorlafenCore.TorlafenReport>()
                       .Where(r => (r.Type == TorlafenCore.TorlafenReport.Types.Report) &&
                          (r.Template == "DiagramViewReport") &&
                          ((categories == null) || categories.Contains(r.Category)))
                       .Select(r => TorlafenObjectDef.CreateViewLink(TorlafenViewType.Report, r.Name));

                    // An empty first entry lets the user clear the view link. It stays at the top
                    // because only the report links are sorted, with the default ordinal-aware
                    // string comparer, before being appended.
                    viewLinks = string.Empty.ToEnumerable()
                        .Concat(reportLinks.OrderBy(n => n))
                        .ToArray();
                }

                return new TypeConverter.StandardValuesCollection(viewLinks);
            }
            return base.GetMemberCollection(md);
        }
    }

    #region Templates
    /// <summary>
    /// TorlafenLinkArrowTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenLinkArrowTemplate
    {
        [TorlafenDMember("Style", "Style")]
        public TorlafenLinkArrowStyle style;
        [TorlafenDMember("Size", "Size")]
        public TorlafenLinkArrowSize size;
    }

    /// <summary>
    /// TorlafenDBackBrushTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDBackBrushTemplate
    {
        [TorlafenDMember("Start Color", "StartColor")]
        public int startColor;
        [TorlafenDMember("End Color", "EndColor")]
        public int endColor;
        [TorlafenDMember("Middle Color", "MiddleColor")]
        public int middleColor;
        [TorlafenDMember("Ratio", "Ratio")]
        public int ratio;
    }

    /// <summary>
    /// TorlafenDPenAttributesTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDPenAttributesTemplate
    {
        [TorlafenDMember("Color", "Color")]
        public int color;
        [TorlafenDMember("Width", "Width")]
        public int width;
        [TorlafenDMember("Style", "Style")]
        public int style;
    }

    /// <summary>
    /// TorlafenDPenFullAttributesTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDPenFullAttributesTemplate
    {
        [TorlafenDMember("Color", "Color")]
        public int color;
        [TorlafenDMember("Width", "Width")]
        public int width;
        [TorlafenDMember("Style", "Style")]
        public int style;
        [TorlafenDMember("Start Cap", "StartCap")]
        public int StartCap;
        [TorlafenDMember("End Cap", "EndCap")]
        public int EndCap;
    }

    /// <summary>
    /// TorlafenDiagramBackgroundShapeTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDiagramBackgroundShapeTemplate
    {
        [TorlafenDMember("Background Color", "BackColor")]
        public string backColor;
        /// <summary>
        /// The design template string names the nested template as "namespace.type,assembly", so
        /// renaming or moving that class breaks this link without any compile error.
        /// </summary>
        [TorlafenDMember("Pen Attributes", "PenAttr",
            DesignTemplate = "ZendeLin.TorlafenDPenAttributesTemplate,ZendeLin")]
        public string penAttr;
        [TorlafenDMember("Text Attributes", "TextAttr",
            DesignTemplate = "ZendeLin.TorlafenDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;
        [TorlafenDMember("Text", "Text",
            DesignEditorType = TorlafenPropGridEditorTypes.Aproperty_grid_editor_type_multiline_string)]
        public string content;
        [TorlafenDMember("Rounded Box", "BoxRounded")]
        public bool rounded;
        [TorlafenDMember("Round Size", "RoundSize")]
        public bool roundSize;
        [TorlafenDMember("Double Border Box", "BoxDoubleBorder")]
        public bool doubleBorder;
        [TorlafenDMember("Double Border Size", "DoubleBorderSize")]
        public bool doubleBorderSize;
        [TorlafenDMember("Background Brush Type", "BackBrushType")]
        public int backBrushType;
        [TorlafenDMember("Background Brush Def", "BackBrushDef",
            DesignTemplate = "ZendeLin.TorlafenDBackBrushTemplate,ZendeLin")]
        public string backBrushDef;
    }

    /// <summary>
    /// TorlafenDesignDTextAttributesTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDesignDTextAttributesTemplate
    {
        /// <summary>
        /// This field has no member attribute, so it is not offered as an editable attribute.
        /// </summary>
        public int name;
        [TorlafenDMember("Size", "Size")]
        public int size;
        [TorlafenDMember("Color", "Color")]
        public int color;
        [TorlafenDMember("Bold", "Bold")]
        public int bold;
        [TorlafenDMember("Italic", "Italic")]
        public int italic;
        [TorlafenDMember("Strikeout", "Strikeout")]
        public int strikeout;
        [TorlafenDMember("Underline", "Underline")]
        public int underline;
        [TorlafenDMember("Horizontal Alignment", "HorAlign")]
        public int horAlign;
        [TorlafenDMember("Vertical Alignment", "VerAlign")]
        public int verAlign;
        [TorlafenDMember("Orientation", "Orientation")]
        public int orientation;
        /// <summary>
        /// ShowInExpand = false keeps this attribute out of the expand view while it stays editable
        /// in the designer.
        /// </summary>
        [TorlafenDMember("Constant Font", "ConstantFont", ShowInExpand = false)]
        public string constantFont;
        [TorlafenDMember("Word Wrap", "WordWrap")]
        public string wordWrap;
    }

    /// <summary>
    /// TorlafenDesignDiagramObjectTemplate 
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDesignDiagramObjectTemplate
    {
        [TorlafenDMember("Background Color", "BackColor")]
        public string backColor;
        [TorlafenDMember("Opacity", "Opacity")]
        public string opacity;
        [TorlafenDMember("Pen Attributes", "PenAttr",
            DesignTemplate = "ZendeLin.TorlafenDPenAttributesTemplate,ZendeLin")]
        public string penAttr;
        [TorlafenDMember("Name", "DesignName")]
        public string designName;
        [TorlafenDMember("Parameter", "Parameters",
            ShowInExpand = false,
            DesignEditorType = TorlafenPropGridEditorTypes.Aproperty_grid_editor_type_multiline_string)]
        public string parameters;
        [TorlafenDMember("Anchor", "Anchor",
            EditStyle = "DropDown",
            DesignEditorType = TorlafenPropGridEditorTypes.Aproperty_grid_editor_type_boolean_dropdown)]
        public int anchor;
        [TorlafenDMember("Hint", "ToolTip")]
        public string toolTip;

        /// <summary>
        /// Each subclass overrides this with a different handler event name, so the rescan event
        /// that gets wired depends on the object kind.
        /// </summary>
        [TorlafenDMethod("DiagramHandler", "OnRescanObject", "Methods",
            Description = "Event fired when rescan object.")]
        public virtual void OnRescanObject() { }
    }

    /// <summary>
    /// TorlafenDesignDiagramLineTemplate 
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDesignDiagramLineTemplate
    {
        [TorlafenDMember("Opacity", "Opacity")]
        public string opacity;
        [TorlafenDMember("Pen Attributes", "PenAttr",
            DesignTemplate = "ZendeLin.TorlafenDPenFullAttributesTemplate,ZendeLin")]
        public string penAttr;
        [TorlafenDMember("Name", "DesignName")]
        public string designName;
        [TorlafenDMember("Parameter", "Parameters",
            ShowInExpand = false,
            DesignEditorType = TorlafenPropGridEditorTypes.Aproperty_grid_editor_type_multiline_string)]
        public string parameters;
        [TorlafenDMember("Anchor", "Anchor",
            EditStyle = "DropDown",
            DesignEditorType = TorlafenPropGridEditorTypes.Aproperty_grid_editor_type_boolean_dropdown)]
        public int anchor;
        [TorlafenDMember("Hint", "ToolTip")]
        public string toolTip;

        [TorlafenDMethod("DiagramHandler", "OnRescanObject", "Methods",
             Description = "Event fired when rescan object.")]
        public virtual void OnRescanObject() { }
    }

    /// <summary>
    /// TorlafenDesignDiagramPolygonTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDesignDiagramPolygonTemplate : TorlafenDesignDiagramObjectTemplate
    {
        [TorlafenDMember("Back Brush Type", "BackBrushType")]
        public int backBrushType;
        [TorlafenDMember("Back Brush Def", "BackBrushDef",
            DesignTemplate = "ZendeLin.TorlafenDBackBrushTemplate,ZendeLin")]
        public string backBrushDef;
    }

    /// <summary>
    /// TorlafenDesignDiagramNodeBaseTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDesignDiagramNodeBaseTemplate : TorlafenDesignDiagramObjectTemplate
    {
        [TorlafenDMember("Text Attributes", "TextAttr",
            DesignTemplate = "ZendeLin.TorlafenDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;
        [TorlafenDMember("Text", "OriginalContentDesign",
            DesignEditorType = TorlafenPropGridEditorTypes.Aproperty_grid_editor_type_multiline_string)]
        public string content;
        /// <summary>
        /// The design member, which has a converter, is shown for editing; the raw ContentType
        /// member below is hidden from the expand view.
        /// </summary>
        [TorlafenDMember("Content Type", "ContentTypeDesign", HasConverter = true)]
        public string contentTypeDesign;
        [TorlafenDMember("Content Type", "ContentType", ShowInExpand = false)]
        public string contentType;
        [TorlafenDMember("Content Control Info", "ContentControlInfo")]
        public string contentControlInfo;
        [TorlafenDMember("Content Placeholder", "BoxContentPlaceholder")]
        public string contentPlaceholder;
        [TorlafenDMember("Shadow", "Shadow")]
        public string shadow;
        [TorlafenDMember("Rounded Border", "BoxRounded")]
        public bool rounded;
        [TorlafenDMember("Round Size", "RoundSize")]
        public bool roundSize;
        [TorlafenDMember("Double Border", "BoxDoubleBorder")]
        public bool doubleBorder;
        [TorlafenDMember("Back Brush Type", "BackBrushType")]
        public int backBrushType;
        [TorlafenDMember("Back Brush Def", "BackBrushDef",
            DesignTemplate = "ZendeLin.TorlafenDBackBrushTemplate,ZendeLin")]
        public string backBrushDef;

        [TorlafenDMethod("DiagramHandler", "OnRescanNodeBase", "Methods",
             Description = "Event fired when rescan node.")]
        public override void OnRescanObject() { }
    }

    /// <summary>
    /// TorlafenDesignDiagramIconTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDesignDiagramIconTemplate : TorlafenDesignDiagramObjectTemplate
    {
        [TorlafenDMember("Content Type", "ContentTypeDesign", HasConverter = true)]
        public string contentTypeDesign;
        [TorlafenDMember("Content Type", "ContentType", ShowInExpand = false)]
        public string contentType;
        [TorlafenDMember("Content Control Info", "ContentControlInfo")]
        public string contentControlInfo;
        [TorlafenDMember("Shadow", "Shadow")]
        public string shadow;
        /// <summary>
        /// The three "Icon" members that follow share one display label but use different editors:
        /// small, medium and free-size icon.
        /// </summary>
        [TorlafenDMember("Icon Gallery", "TorlafenIconTypeDesign", HasConverter = true)]
        public bool IconSize;
        [TorlafenDMember("Icon", "ImagePath",
            IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType =
        TorlafenPropGridEditorTypes.Aproperty_grid_editor_type_small_icon,
            Description = "Defines an icon for the object.")]
        public string imagePath;
        [TorlafenDMember("Icon", "DesignLargeImagePath",
            IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType =
                TorlafenPropGridEditorTypes.Aproperty_grid_editor_type_medium_icon,
            Description = "Defines an icon for the object.")]
        public string largeImagePath;
        [TorlafenDMember("Icon", "DesignFreeImagePath",
            IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType =
                TorlafenPropGridEditorTypes.Aproperty_grid_editor_type_free_size_icon,
            Description = "Defines an icon for the object.")]
        public string freeImagePath;
        [TorlafenDMember("Text Attributes", "TextAttr",
            DesignTemplate = "ZendeLin.TorlafenDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;
        [TorlafenDMember("Image Scaling", "ImageScaling")]
        public string anImageScaling;
        [TorlafenDMember("Icon Type", "IconType")]
        public string anIconType;

        [TorlafenDMethod("DiagramHandler", "OnRescanNode", "Methods",
             Description = "Event fired when rescan node.")]
        public override void OnRescanObject() { }
    }

    /// <summary>
    /// TorlafenDesignDiagramTextBoxTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDesignDiagramTextBoxTemplate : TorlafenDesignDiagramObjectTemplate
    {
        [TorlafenDMember("Text Attributes", "TextAttr",
            DesignTemplate = "ZendeLin.TorlafenDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;
        [TorlafenDMember("Text", "OriginalContentDesign",
            DesignEditorType = TorlafenPropGridEditorTypes.Aproperty_grid_editor_type_multiline_string)]
        public string content;
        [TorlafenDMember("Shadow", "Shadow")]
        public string shadow;

        [TorlafenDMethod("DiagramHandler", "OnRescanNodeBase", "Methods",
             Description = "Event fired when rescan node.")]
        public override void OnRescanObject() { }
    }

    /// <summary>
    /// TorlafenDesignDiagramLinkTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDesignDiagramLinkTemplate : TorlafenDesignDiagramObjectTemplate
    {
        [TorlafenDMember("Start Arrow", "StartArrow",
            DesignTemplate = "ZendeLin.TorlafenLinkArrowTemplate,ZendeLin")]
        public string startArrow;
        [TorlafenDMember("End Arrow", "EndArrow",
            DesignTemplate = "ZendeLin.TorlafenLinkArrowTemplate,ZendeLin")]
        public string endArrow;
        [TorlafenDMember("Text Attributes", "TextAttr",
            DesignTemplate = "ZendeLin.TorlafenDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;

        [TorlafenDMethod("DiagramHandler", "OnRescanLink", "Methods",
             Description = "Event fired when rescan link.")]
        public override void OnRescanObject() { }
    }

    /// <summary>
    /// TorlafenDesignDiagramNodeTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDesignDiagramNodeTemplate : TorlafenDesignDiagramNodeBaseTemplate
    {
        [TorlafenDMethod("DiagramHandler", "OnRescanNode", "Methods",
             Description = "Event fired when rescan semantic node.")]
        public override void OnRescanObject() { }
    }

    /// <summary>
    /// TorlafenDesignDiagramRectangleTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDesignDiagramRectangleTemplate : TorlafenDesignDiagramNodeTemplate { }

    /// <summary>
    /// TorlafenDesignDiagramPolygonalTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDesignDiagramPolygonalTemplate : TorlafenDesignDiagramRectangleTemplate
    {
        /// <summary>
        /// Both edge members share the display label "Edge Direction" but map to different
        /// properties.
        /// </summary>
        [TorlafenDMember("Edge Direction", "DesignEdgeDirection")]
        public int edgeDirection;
        [TorlafenDMember("Edge Direction", "DesignArrowEdgeDirection")]
        public int arrowEdgeDirection;
    }

    /// <summary>
    /// TorlafenDiagramAttributesTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TorlafenDiagramAttributesTemplate
    {
        [TorlafenDMember("Draw Grid", "DrawGrid")]
        public bool bDrawGrid;
        [TorlafenDMember("Grid Size", "GridX")]
        public int gridX;
        /// <summary>
        /// The label reads "Elbowed Connection" while the property is named StraitConnection; the
        /// property name is what gets bound.
        /// </summary>
        [TorlafenDMember("Elbowed Connection", "StraitConnection")]
        public bool bStraitConnection;
        [TorlafenDMember("Center Connection", "CenterConnection")]
        public bool bCenterConnection;
        [TorlafenDMember("Grid Mode", "GridMode")]
        public bool bGridMode;
    }

    /// <summary>
    /// TorlafenDiagramTemplate
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate", true)]
    public class TorlafenDiagramTemplate
    {
        [TorlafenDMember("Name", "Name")]
        public string name;
        [TorlafenDMember("Description", "Description",
            DesignEditorType = TorlafenPropGridEditorTypes.Aproperty_grid_editor_type_multiline_string)]
        public string Description;
        [TorlafenDMember("Hint", "Hint",
            DesignEditorType = TorlafenPropGridEditorTypes.Aproperty_grid_editor_type_multiline_string)]
        public string Hint;
        [TorlafenDMember("Tech Info", "TechInfo",
            EditInExpand = ExpandEditModes.editable_in_expand_select,
            DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
            Description = "Contains information about the implementation.")]
        public int techInfo;
        [TorlafenDMember("Attributes", "Attributes",
            IsEditable = false, DesignTemplate = "ZendeLin.TorlafenDiagramAttributesTemplate,ZendeLin")]
        public string attributes;
        [TorlafenDMember("Format", "Format", HasConverter = true)]
        public string format;
        /// <summary>
        /// The computed width and height are read-only; the custom pair below holds the values the
        /// user can edit.
        /// </summary>
        [TorlafenDMember("Width", "Width", IsEditable = false)]
        public int width;
        [TorlafenDMember("Height", "Height", IsEditable = false)]
        public int height;
        [TorlafenDMember("Width", "CustomWidth")]
        public int customWidth;
        [TorlafenDMember("Height", "CustomHeight")]
        public int customHeight;
        /// <summary>
        /// The label reads "Landscape" while the field is named portrait; binding goes by the
        /// property name "Landscape".
        /// </summary>
        [TorlafenDMember("Landscape", "Landscape")]
        public bool portrait;
        [TorlafenDMember("Diagram Size Unit", "FormatSizeUnit")]
        public bool FormatSizeUnit;
    }
    #endregion
}
