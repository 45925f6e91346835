/*
 * Supplies property-grid descriptors and design templates for diagram definitions. The two
 * descriptor classes override a shared set of base hooks: HasMemberCollection and
 * IsMemberCollectionExclusive pick the properties that get a fixed value list, GetMemberCollection
 * builds that list, and the button descriptor's ChangeMember and CheckVisibility react once an
 * edit has been applied. The button descriptor copies the diagram definition's nodes in its
 * constructor and later uses that copy both to fill the substitute list and to map a chosen
 * display name back to an object. The connected-diagram descriptor builds its view-link list on
 * the first request and keeps it. The template classes hold no logic: attributes on their fields
 * declare grid members, and a DesignTemplate string in the form "Namespace.Type,Assembly" links a
 * member to another template class, most of them in this file.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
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
    public class AlfaDiagramDefDesignedButtonDescriptor : AlfaDiagramDefButtonDescriptor
    {
        /// <summary>
        /// Every override compares the member descriptor's Name with these two constants. A
        /// property whose grid name differs from them falls through to the base descriptor's
        /// handling.
        /// </summary>
        private const string DESIGN_SHAPE_TEMPLATE_PROP = "ShapeTemplateDesign";
        private const string DESIGN_SUBST_DESCR_PROP = "SubstituteDescrDesign";

        /// <summary>
        /// Filled once in the constructor and never refreshed. Nodes added to the diagram
        /// definition afterwards don't appear in the substitute list, and ChangeMember can't match
        /// them.
        /// </summary>
        private List<IAlfaDiagramObjectDescription> substDescr =
            new List<IAlfaDiagramObjectDescription>();

        /// <summary>
        /// TorlafenDiagramDefDesignedButtonDescriptor.
        /// </summary>
        /// <param name="aGrid">grid to set.</param>
        /// <param name="anObject">button description.</param>
        /// <param name="anInfo">diagram info.</param>
        public AlfaDiagramDefDesignedButtonDescriptor(IAlfaPropertyGrid aGrid,
            AlfaButtonDescription anObject, AlfaDesignDiagramDefInfo anInfo) :
            base(aGrid, anObject, anInfo, "ZendeLin.AlfaDiagramDefDesignedButtonTemplate,ZendeLin")
        {
            // Runs after the base constructor and reads defInfo from there. The list keeps node
            // order, and the substitute drop-down shows its entries in that order after the
            // leading empty entry.
            foreach (AlfaNodeDescription aSubst in defInfo.DiagramDef.Nodes)

                substDescr.Add(aSubst);
        }

        /// <summary>
        /// The substitute property is shown only for a "global" button. That is the case when the
        /// shape template is empty, when it names no toolbox item, or when the item's BaseItem is
        /// "SystemItems:CustomShape". For example, a template that resolves to an item with any
        /// other BaseItem hides the property.
        /// </summary>
        protected override void CheckVisibility()
        {
            AlfaButtonDescription button = BaseObject as AlfaButtonDescription;
            AlfaMemberDescriptor md = null;

            // If the grid has no member with this name, visibility is left as it is.
            md = FindMember(DESIGN_SUBST_DESCR_PROP);

            if (md != null)
            {
                bool isGlobal = true;
                // An empty template keeps isGlobal true without any lookup.
                if (button.ShapeTemplate != "")
                {
                    AlfaDiagram di = ms.DiagramManager.GetToolboxItem(button.ShapeTemplate);
                    // A template name that yields no toolbox item also leaves isGlobal true.
                    if (di != null)
                        isGlobal = (di.BaseItem == "SystemItems:CustomShape");
                }
                ((AlfaObjPropDescriptor)md).Visible = isGlobal;
            }
        }

        /// <summary>
        /// ChangeMember.
        /// </summary>
        /// <param name="md">member descriptor.</param>
        /// <param name="aVal">new value.</param>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // The base applies the value first. The follow-up steps run only when it reports
            // success, so a rejected value neither moves shapes nor refreshes the grid.
            bool ok = base.ChangeMember(md, aVal);

            if (ok)
            {
                // The two name checks are independent, but since the constants differ, at most one
                // branch runs per call.
                if (md.Name == DESIGN_SUBST_DESCR_PROP)
                {
                    AlfaButtonDescription button = BaseObject as AlfaButtonDescription;
                    // The old description must be read before it is overwritten, because
                    // MoveSubstitutableShape needs both the old and the new one.
                    IAlfaDiagramObjectDescription oldSubstDescr = button.SubstituteDescr;
                    // Maps the chosen display name back to an object by ShowName, and the first
                    // match wins if names repeat. The leading empty entry, or any name not in the
                    // list, yields null and clears the substitute, unless some description's
                    // ShowName is itself empty.
                    button.SubstituteDescr = substDescr.FirstOrDefault(descr => descr.ShowName ==
                        (string)aVal);
                    button.MoveSubstitutableShape(button.ShapeTemplate,
                        oldSubstDescr, button.SubstituteDescr);
                }

                // Changing the template can change whether the button counts as global, so
                // visibility is recomputed here.
                if (md.Name == DESIGN_SHAPE_TEMPLATE_PROP)
                {
                    CheckVisibility();
                    // The refresh comes after CheckVisibility so that the redrawn grid reflects
                    // the new Visible flag.
                    grid.Refresh();
                }
            }
            return ok;
        }

        /// <summary>
        /// HasMemberCollection.
        /// </summary>
        /// <param name="md">member descriptor.</param>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            // Both handled properties get a value list; any other name is decided by the base.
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
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            // Answers true for exactly the same two names as HasMemberCollection, so adding or
            // removing a listed property means changing both methods together.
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
            GetMemberCollection(AlfaMemberDescriptor md)
        {
            // The template list depends on whether a substitute is set. After the substitute
            // changes, this list can offer different templates on its next request.
            if (md.Name == DESIGN_SHAPE_TEMPLATE_PROP)
            {
                AlfaButtonDescription button = BaseObject as AlfaButtonDescription;
                AlfaStrArray standardValues = new AlfaStrArray();

                bool isSubstituted = button.SubstituteDescr != null;
                standardValues.Set(AlfaDMDesigner.GetAvailableDesignedShapeTemplates(ms.Context, isSubstituted));

                return new TypeConverter.StandardValuesCollection(standardValues);
            }
            else if (md.Name == DESIGN_SUBST_DESCR_PROP)
            {
                AlfaButtonDescription button = BaseObject as AlfaButtonDescription;
                AlfaStrArray standardValues = new AlfaStrArray();

                // The empty first entry lets the user clear the substitute; ChangeMember turns it
                // into a null SubstituteDescr.
                standardValues.Add("");

                // Entries follow the constructor's snapshot order unsorted, unlike the sorted
                // lists of ConnectedDiagramDescriptor.
                foreach (IAlfaDiagramObjectDescription descr in substDescr)
                    standardValues.Add(descr.ShowName);

                return new TypeConverter.StandardValuesCollection(standardValues);
            }

            return base.GetMemberCollection(md);
        }
    }

    /// <summary>
    /// ConnectedDiagramDescriptor : descriptor for connected diagram descriptions.
    /// </summary>
    public class ConnectedDiagramDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Stays null when the constructor gets no info. In that case def also stays null, the
        /// assembly getters return empty strings and DiagramDef returns null.
        /// </summary>
        private AlfaDesignDiagramDefInfo ddInfo;
        private AlfaDiagramDescription def;

        private const string DIAGRAM_DEF_PROP = "DiagramDef";
        private const string VIEW_LINK_PROP = "ViewLink";
        /// <summary>
        /// Cache for the view-link list, built on the first request and never cleared here. Reports
        /// added later don't show up for the life of this descriptor.
        /// </summary>
        private string[] viewLinks;

        /// <summary>
        /// ConnectedDiagramDescriptor.
        /// </summary>
        /// <param name="aGrid">grid to set.</param>
        /// <param name="anObject">connected diagram description.</param>
        /// <param name="anInfo">diagram info.</param>
        public ConnectedDiagramDescriptor(IAlfaPropertyGrid aGrid,
            ConnectedDiagramDescription anObject, AlfaDesignDiagramDefInfo anInfo) :
            base(aGrid, anObject, "Briritor Diagram Connected Diagram Description",
            "ZendeLin.ConnectedDiagramTemplate,ZendeLin")
        {
            // Only def is derived from the info. The diagram-definition list in
            // GetMemberCollection doesn't use it.
            ddInfo = anInfo;
            if (ddInfo != null)
                def = ddInfo.DiagramDef;
        }

        /// <summary>
        /// Get class of menu action user exit.
        /// </summary>
        protected override string GetAssemblyClass()
        {
            // Returns an empty string rather than null when there is no diagram definition, so
            // callers always receive a string.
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
            // Same fallback as GetAssemblyClass: an empty string when no diagram definition is
            // set.
            string d = "";

            if (def != null)
                d = def.AssemblyName;

            return d;
        }

        /// <summary>
        /// Get diagram def.
        /// </summary>
        public AlfaDiagramDescription DiagramDef
        {
            get { return def; }
        }

        /// <summary>
        /// Get ConnectedDiagram.
        /// </summary>
        public ConnectedDiagramDescription ConnectedDiagram
        {
            // The constructor hands a ConnectedDiagramDescription to the base, so this cast holds
            // as long as BaseObject returns that same object.
            get { return (ConnectedDiagramDescription)BaseObject; }
        }

        /// <summary>
        /// HasMemberCollection.
        /// </summary>
        /// <param name="md">member descriptor.</param>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            // The two listed properties are the diagram definition and the view link. Every other
            // member is decided by the base.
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
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            // Mirrors HasMemberCollection name for name, so the two methods must change together.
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
            GetMemberCollection(AlfaMemberDescriptor md)
        {
            // Rebuilt on every call, unlike the view links. When IsDeveloper is true every
            // definition is listed; otherwise only those with Visibility.Visible are listed, so a
            // hidden definition already set on the object won't be among the offered names.
            if (md.Name == DIAGRAM_DEF_PROP)
            {
                AlfaStrArray vals = new AlfaStrArray();

                foreach (AlfaDiagramDescription descr in ms.DiagramManager.DiagramDefs)
                    if (ms.ExpandManager.IsDeveloper || (descr.Visibility == Visibility.Visible))
                        vals.Add(descr.Name);

                // Names are sorted so that the drop-down order doesn't depend on the order of
                // DiagramDefs.
                vals.Sort();

                return new TypeConverter.StandardValuesCollection(vals);
            }
            else
                if (md.Name == VIEW_LINK_PROP)
            {
                // The list is built only on the first request; later requests return the same
                // array.
                if (viewLinks == null)
                {
                    // An empty category result becomes null, which turns the category filter off.
                    // With no categories, every qualifying report is listed; with categories
                    // {"A"}, only reports whose Category is "A" are listed.
                    AlfaStrArray categories = AlfaCore.MMUseCaseManager.GetCategories(ms,
                       AlfaCore.MMUseCaseManager.UseCases.Diagrams, AlfaCore.MMUseCaseManager.Scopes.Unspecified);
                    if (categories.Count == 0)
                        categories = null;

                    // Keeps only Query reports whose Template is "DiagramViewReport", then turns
                    // each report name into a view-link string of the Report view type.
                    var reportLinks = ms.ReportManager.Reports.Cast<AlfaCore.AlfaReport>()
                       .Where(r => (r.Type == AlfaCore.AlfaReport.Types.Query) &&
                          (r.Template == "DiagramViewReport") &&
                          ((categories == null) || categories.Contains(r.Category)))
                       .Select(r => AlfaObjectDef.CreateViewLink(AlfaViewType.Report, r.Name));

                    // The empty string leads the list so that the view link can be cleared, and
                    // the report links follow in the default string order.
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
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaLinkArrowTemplate
    {
        /// <summary>
        /// Style and Size describe one arrow end. The link template uses this class for both its
        /// start and end arrows.
        /// </summary>
        [AlfaDMember("Style", "Style")]
        public AlfaLinkArrowStyle style;
        [AlfaDMember("Size", "Size")]
        public AlfaLinkArrowSize size;
    }

    /// <summary>
    /// TorlafenDBackBrushTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDBackBrushTemplate
    {
        /// <summary>
        /// Colors are stored as int values. Ratio is the fourth member, next to the start, middle
        /// and end colors.
        /// </summary>
        [AlfaDMember("Start Color", "StartColor")]
        public int startColor;
        [AlfaDMember("End Color", "EndColor")]
        public int endColor;
        [AlfaDMember("Middle Color", "MiddleColor")]
        public int middleColor;
        [AlfaDMember("Ratio", "Ratio")]
        public int ratio;
    }

    /// <summary>
    /// TorlafenDPenAttributesTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDPenAttributesTemplate
    {
        /// <summary>
        /// Linked from the object, polygon and background templates. Unlike
        /// AlfaDPenFullAttributesTemplate, it has no cap members.
        /// </summary>
        [AlfaDMember("Color", "Color")]
        public int color;
        [AlfaDMember("Width", "Width")]
        public int width;
        [AlfaDMember("Style", "Style")]
        public int style;
    }

    /// <summary>
    /// TorlafenDPenFullAttributesTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDPenFullAttributesTemplate
    {
        /// <summary>
        /// Adds the start and end caps to the three pen members. The line template links to this
        /// class instead of the shorter pen template.
        /// </summary>
        [AlfaDMember("Color", "Color")]
        public int color;
        [AlfaDMember("Width", "Width")]
        public int width;
        [AlfaDMember("Style", "Style")]
        public int style;
        [AlfaDMember("Start Cap", "StartCap")]
        public int StartCap;
        [AlfaDMember("End Cap", "EndCap")]
        public int EndCap;
    }

    /// <summary>
    /// TorlafenDiagramBackgroundShapeTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDiagramBackgroundShapeTemplate
    {
        /// <summary>
        /// The background template links three members to other templates: pen, text and back-brush
        /// attributes.
        /// </summary>
        [AlfaDMember("Background Color", "BackColor")]
        public string backColor;
        /// <summary>
        /// The value is a string on this side. Its parts are described by the members of
        /// AlfaDPenAttributesTemplate, which the DesignTemplate names.
        /// </summary>
        [AlfaDMember("Pen Attributes", "PenAttr",
            DesignTemplate = "ZendeLin.AlfaDPenAttributesTemplate,ZendeLin")]
        public string penAttr;
        [AlfaDMember("Text Attributes", "TextAttr",
            DesignTemplate = "ZendeLin.AlfaDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;
        [AlfaDMember("Text", "Text",
            DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string content;
        [AlfaDMember("Rounded Box", "BoxRounded")]
        public bool rounded;
        [AlfaDMember("Round Size", "RoundSize")]
        public bool roundSize;
        [AlfaDMember("Double Border Box", "BoxDoubleBorder")]
        public bool doubleBorder;
        [AlfaDMember("Double Border Size", "DoubleBorderSize")]
        public bool doubleBorderSize;
        [AlfaDMember("Background Brush Type", "BackBrushType")]
        public int backBrushType;
        /// <summary>
        /// Pairs with BackBrushType above. Its detail members come from AlfaDBackBrushTemplate.
        /// </summary>
        [AlfaDMember("Background Brush Def", "BackBrushDef",
            DesignTemplate = "ZendeLin.AlfaDBackBrushTemplate,ZendeLin")]
        public string backBrushDef;
    }

    /// <summary>
    /// TorlafenDesignDTextAttributesTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDesignDTextAttributesTemplate
    {
        public int name;
        /// <summary>
        /// Linked from the background, node-base, icon, text-box and link templates through their
        /// TextAttr members.
        /// </summary>
        [AlfaDMember("Size", "Size")]
        public int size;
        [AlfaDMember("Color", "Color")]
        public int color;
        [AlfaDMember("Bold", "Bold")]
        public int bold;
        [AlfaDMember("Italic", "Italic")]
        public int italic;
        [AlfaDMember("Strikeout", "Strikeout")]
        public int strikeout;
        [AlfaDMember("Underline", "Underline")]
        public int underline;
        [AlfaDMember("Horizontal Alignment", "HorAlign")]
        public int horAlign;
        [AlfaDMember("Vertical Alignment", "VerAlign")]
        public int verAlign;
        [AlfaDMember("Orientation", "Orientation")]
        public int orientation;
        /// <summary>
        /// The only member of this template with ShowInExpand set to false.
        /// </summary>
        [AlfaDMember("Constant Font", "ConstantFont", ShowInExpand = false)]
        public string constantFont;
        [AlfaDMember("Word Wrap", "WordWrap")]
        public string wordWrap;
    }

    /// <summary>
    /// TorlafenDesignDiagramObjectTemplate 
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDesignDiagramObjectTemplate
    {
        /// <summary>
        /// Base for the polygon, node-base, icon, text-box and link templates, which inherit these
        /// members and add their own.
        /// </summary>
        [AlfaDMember("Background Color", "BackColor")]
        public string backColor;
        [AlfaDMember("Opacity", "Opacity")]
        public string opacity;
        [AlfaDMember("Pen Attributes", "PenAttr",
            DesignTemplate = "ZendeLin.AlfaDPenAttributesTemplate,ZendeLin")]
        public string penAttr;
        [AlfaDMember("Name", "DesignName")]
        public string designName;
        [AlfaDMember("Parameter", "Parameters",
            ShowInExpand = false,
            DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string parameters;
        /// <summary>
        /// Anchor is edited through a drop-down list, set by EditStyle and DesignEditorType
        /// together.
        /// </summary>
        [AlfaDMember("Anchor", "Anchor",
            EditStyle = "DropDown",
            DesignEditorType = AlfaPropGridEditorTypes.etDropDownList)]
        public int anchor;
        [AlfaDMember("Hint", "ToolTip")]
        public string toolTip;

        /// <summary>
        /// The body is empty, and each subclass overrides it only to attach a different AlfaDMethod
        /// name. The name in force depends on the most derived template: OnRescanObject here,
        /// OnRescanNodeBase for the node-base and text-box templates, OnRescanNode for the icon and
        /// node templates, and OnRescanLink for the link template.
        /// </summary>
        [AlfaDMethod("DiagramHandler", "OnRescanObject", "Methods",
            Description = "Event fired when rescan object.")]
        public virtual void OnRescanObject() { }
    }

    /// <summary>
    /// TorlafenDesignDiagramLineTemplate 
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDesignDiagramLineTemplate
    {
        /// <summary>
        /// Does not derive from the object template. It repeats opacity, name, parameters, anchor
        /// and hint, has no background color, and links its pen to the full attributes template,
        /// which includes caps.
        /// </summary>
        [AlfaDMember("Opacity", "Opacity")]
        public string opacity;
        [AlfaDMember("Pen Attributes", "PenAttr",
            DesignTemplate = "ZendeLin.AlfaDPenFullAttributesTemplate,ZendeLin")]
        public string penAttr;
        [AlfaDMember("Name", "DesignName")]
        public string designName;
        [AlfaDMember("Parameter", "Parameters",
            ShowInExpand = false,
            DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string parameters;
        [AlfaDMember("Anchor", "Anchor",
            EditStyle = "DropDown",
            DesignEditorType = AlfaPropGridEditorTypes.etDropDownList)]
        public int anchor;
        [AlfaDMember("Hint", "ToolTip")]
        public string toolTip;

        /// <summary>
        /// Declares the same OnRescanObject handler name as the object template, but in a separate
        /// hierarchy.
        /// </summary>
        [AlfaDMethod("DiagramHandler", "OnRescanObject", "Methods",
             Description = "Event fired when rescan object.")]
        public virtual void OnRescanObject() { }
    }

    /// <summary>
    /// TorlafenDesignDiagramPolygonTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDesignDiagramPolygonTemplate : AlfaDesignDiagramObjectTemplate
    {
        /// <summary>
        /// Adds the back-brush type and its definition to the inherited object members.
        /// </summary>
        [AlfaDMember("Back Brush Type", "BackBrushType")]
        public int backBrushType;
        [AlfaDMember("Back Brush Def", "BackBrushDef",
            DesignTemplate = "ZendeLin.AlfaDBackBrushTemplate,ZendeLin")]
        public string backBrushDef;
    }

    /// <summary>
    /// TorlafenDesignDiagramNodeBaseTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDesignDiagramNodeBaseTemplate : AlfaDesignDiagramObjectTemplate
    {
        /// <summary>
        /// Adds text, content, shadow, border and back-brush members on top of the object members.
        /// Node and rectangle templates inherit them.
        /// </summary>
        [AlfaDMember("Text Attributes", "TextAttr",
            DesignTemplate = "ZendeLin.AlfaDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;
        [AlfaDMember("Text", "OriginalContentDesign",
            DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string content;
        /// <summary>
        /// Content type is declared twice under the same label. The ContentTypeDesign member has a
        /// converter, while the ContentType member has ShowInExpand set to false.
        /// </summary>
        [AlfaDMember("Content Type", "ContentTypeDesign", HasConverter = true)]
        public string contentTypeDesign;
        [AlfaDMember("Content Type", "ContentType", ShowInExpand = false)]
        public string contentType;
        [AlfaDMember("Content Control Info", "ContentControlInfo")]
        public string contentControlInfo;
        [AlfaDMember("Content Placeholder", "BoxContentPlaceholder")]
        public string contentPlaceholder;
        [AlfaDMember("Shadow", "Shadow")]
        public string shadow;
        [AlfaDMember("Rounded Border", "BoxRounded")]
        public bool rounded;
        [AlfaDMember("Round Size", "RoundSize")]
        public bool roundSize;
        [AlfaDMember("Double Border", "BoxDoubleBorder")]
        public bool doubleBorder;
        [AlfaDMember("Back Brush Type", "BackBrushType")]
        public int backBrushType;
        [AlfaDMember("Back Brush Def", "BackBrushDef",
            DesignTemplate = "ZendeLin.AlfaDBackBrushTemplate,ZendeLin")]
        public string backBrushDef;

        /// <summary>
        /// Overrides the handler name to OnRescanNodeBase. AlfaDesignDiagramNodeTemplate overrides
        /// it again.
        /// </summary>
        [AlfaDMethod("DiagramHandler", "OnRescanNodeBase", "Methods",
             Description = "Event fired when rescan node.")]
        public override void OnRescanObject() { }
    }

    /// <summary>
    /// TorlafenDesignDiagramIconTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDesignDiagramIconTemplate : AlfaDesignDiagramObjectTemplate
    {
        /// <summary>
        /// Repeats the node-base content-type pair, because this class derives from the object
        /// template rather than the node-base template.
        /// </summary>
        [AlfaDMember("Content Type", "ContentTypeDesign", HasConverter = true)]
        public string contentTypeDesign;
        [AlfaDMember("Content Type", "ContentType", ShowInExpand = false)]
        public string contentType;
        [AlfaDMember("Content Control Info", "ContentControlInfo")]
        public string contentControlInfo;
        [AlfaDMember("Shadow", "Shadow")]
        public string shadow;
        /// <summary>
        /// The icon gallery member has a converter. The three "Icon" members below share a label
        /// but bind to different properties, each with its own editor: SelectIconDlg, IconSelector
        /// and SelectFreeIconDlg.
        /// </summary>
        [AlfaDMember("Icon Gallery", "AlfaIconTypeDesign", HasConverter = true)]
        public bool IconSize;
        [AlfaDMember("Icon", "ImagePath",
            IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType =
        AlfaPropGridEditorTypes.SelectIconDlg,
            Description = "Defines an icon for the object.")]
        public string imagePath;
        [AlfaDMember("Icon", "DesignLargeImagePath",
            IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType =
                AlfaPropGridEditorTypes.IconSelector,
            Description = "Defines an icon for the object.")]
        public string largeImagePath;
        [AlfaDMember("Icon", "DesignFreeImagePath",
            IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType =
                AlfaPropGridEditorTypes.SelectFreeIconDlg,
            Description = "Defines an icon for the object.")]
        public string freeImagePath;
        [AlfaDMember("Text Attributes", "TextAttr",
            DesignTemplate = "ZendeLin.AlfaDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;
        [AlfaDMember("Image Scaling", "ImageScaling")]
        public string anImageScaling;
        [AlfaDMember("Icon Type", "IconType")]
        public string anIconType;

        /// <summary>
        /// Icons use the OnRescanNode handler name, the same one as the node template.
        /// </summary>
        [AlfaDMethod("DiagramHandler", "OnRescanNode", "Methods",
             Description = "Event fired when rescan node.")]
        public override void OnRescanObject() { }
    }

    /// <summary>
    /// TorlafenDesignDiagramTextBoxTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDesignDiagramTextBoxTemplate : AlfaDesignDiagramObjectTemplate
    {
        /// <summary>
        /// Keeps only the text, content and shadow members of a node, and shares the node base's
        /// OnRescanNodeBase handler name.
        /// </summary>
        [AlfaDMember("Text Attributes", "TextAttr",
            DesignTemplate = "ZendeLin.AlfaDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;
        [AlfaDMember("Text", "OriginalContentDesign",
            DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string content;
        [AlfaDMember("Shadow", "Shadow")]
        public string shadow;

        [AlfaDMethod("DiagramHandler", "OnRescanNodeBase", "Methods",
             Description = "Event fired when rescan node.")]
        public override void OnRescanObject() { }
    }

    /// <summary>
    /// TorlafenDesignDiagramLinkTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDesignDiagramLinkTemplate : AlfaDesignDiagramObjectTemplate
    {
        /// <summary>
        /// Both arrow ends link to AlfaLinkArrowTemplate, so each one is edited as a Style and Size
        /// pair.
        /// </summary>
        [AlfaDMember("Start Arrow", "StartArrow",
            DesignTemplate = "ZendeLin.AlfaLinkArrowTemplate,ZendeLin")]
        public string startArrow;
        [AlfaDMember("End Arrow", "EndArrow",
            DesignTemplate = "ZendeLin.AlfaLinkArrowTemplate,ZendeLin")]
        public string endArrow;
        [AlfaDMember("Text Attributes", "TextAttr",
            DesignTemplate = "ZendeLin.AlfaDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;

        /// <summary>
        /// Links are the only template here with the OnRescanLink handler name.
        /// </summary>
        [AlfaDMethod("DiagramHandler", "OnRescanLink", "Methods",
             Description = "Event fired when rescan link.")]
        public override void OnRescanObject() { }
    }

    /// <summary>
    /// TorlafenDesignDiagramNodeTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDesignDiagramNodeTemplate : AlfaDesignDiagramNodeBaseTemplate
    {
        /// <summary>
        /// Replaces the inherited OnRescanNodeBase name with OnRescanNode. The rectangle and
        /// polygonal templates inherit this name unchanged.
        /// </summary>
        [AlfaDMethod("DiagramHandler", "OnRescanNode", "Methods",
             Description = "Event fired when rescan semantic node.")]
        public override void OnRescanObject() { }
    }

    /// <summary>
    /// TorlafenDesignDiagramRectangleTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDesignDiagramRectangleTemplate : AlfaDesignDiagramNodeTemplate { }

    /// <summary>
    /// TorlafenDesignDiagramPolygonalTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDesignDiagramPolygonalTemplate : AlfaDesignDiagramRectangleTemplate
    {
        /// <summary>
        /// Adds two edge-direction members on top of everything inherited through the rectangle,
        /// node, node-base and object templates.
        /// </summary>
        [AlfaDMember("Edge Direction", "DesignEdgeDirection")]
        public int edgeDirection;
        [AlfaDMember("Edge Direction", "DesignArrowEdgeDirection")]
        public int arrowEdgeDirection;
    }

    /// <summary>
    /// TorlafenDiagramAttributesTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaDiagramAttributesTemplate
    {
        /// <summary>
        /// Linked from AlfaDiagramTemplate's Attributes member, which is itself marked not
        /// editable.
        /// </summary>
        [AlfaDMember("Draw Grid", "DrawGrid")]
        public bool bDrawGrid;
        [AlfaDMember("Grid Size", "GridX")]
        public int gridX;
        [AlfaDMember("Elbowed Connection", "StraitConnection")]
        public bool bStraitConnection;
        [AlfaDMember("Center Connection", "CenterConnection")]
        public bool bCenterConnection;
        [AlfaDMember("Grid Mode", "GridMode")]
        public bool bGridMode;
    }

    /// <summary>
    /// TorlafenDiagramTemplate
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate", true)]
    public class AlfaDiagramTemplate
    {
        /// <summary>
        /// The only template in this file that passes true as AlfaClassAttribute's second argument.
        /// </summary>
        [AlfaDMember("Name", "Name")]
        public string name;
        [AlfaDMember("Description", "Description",
            DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string Description;
        [AlfaDMember("Hint", "Hint",
            DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string Hint;
        /// <summary>
        /// Links to a template class outside this file. EditInExpand is set to ExpandEditModes.All,
        /// and the member is stored as an int.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo",
            EditInExpand = ExpandEditModes.All,
            DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
            Description = "Contains information about the implementation.")]
        public int techInfo;
        /// <summary>
        /// Not editable as a whole, while its DesignTemplate lists the grid, connection and
        /// grid-mode members.
        /// </summary>
        [AlfaDMember("Attributes", "Attributes",
            IsEditable = false, DesignTemplate = "ZendeLin.AlfaDiagramAttributesTemplate,ZendeLin")]
        public string attributes;
        /// <summary>
        /// Format has a converter. The Width and Height below are not editable, while CustomWidth
        /// and CustomHeight are.
        /// </summary>
        [AlfaDMember("Format", "Format", HasConverter = true)]
        public string format;
        [AlfaDMember("Width", "Width", IsEditable = false)]
        public int width;
        [AlfaDMember("Height", "Height", IsEditable = false)]
        public int height;
        [AlfaDMember("Width", "CustomWidth")]
        public int customWidth;
        [AlfaDMember("Height", "CustomHeight")]
        public int customHeight;
        [AlfaDMember("Landscape", "Landscape")]
        public bool portrait;
        [AlfaDMember("Diagram Size Unit", "FormatSizeUnit")]
        public bool FormatSizeUnit;
    }
    #endregion
}
