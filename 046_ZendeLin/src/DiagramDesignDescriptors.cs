using QuanoLix;
using TorlafenCore;
using TorlafenCore.CoreRefactoring;
using PrideRen;
using System;
using System.Collections;
using static System.ComponentModel.TypeConverter;
using System.Drawing;

namespace ZendeLin
{
    #region Diagram Icon
    /// <summary>
    /// Property-grid descriptor for a diagram icon; which image-path members are shown depends on
    /// the icon type.
    /// </summary>
    public class TorlafenDesignDiagramIconDescriptor : TorlafenDesignDiagramNodeBaseDescriptor
    {
        public TorlafenDesignDiagramIconDescriptor(ITorlafenPropertyGrid aGrid, TorlafenDiagramObject anObject)
            : base(aGrid, anObject, "Briritor Diagram Icon", "ZendeLin.TorlafenDesignDiagramIconTemplate,ZendeLin")
        {
            // Runs once at construction so the grid opens with only the members that fit the
            // current icon type.
            CheckVisibility();
        }
        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            bool bModified = base.ChangeMember(md, aVal);
            // Changing the icon type changes which image-path members apply, so visibility is
            // recomputed after the base has stored the new value.
            if (md.Name == "TorlafenIconTypeDesign")
            {
                CheckVisibility();
            }
            return bModified;
        }
        /// <summary>
        /// Shows exactly one image-path member per icon type; ImageScaling is shown only for Free
        /// icons. A type outside the three cases leaves the members as the base left them, apart
        /// from Data, which is always hidden.
        /// </summary>
        protected override void CheckVisibility()
        {
            base.CheckVisibility();
            // FindMember may return null when the template lacks the member, so every lookup below
            // is null-checked before it is used.
            TorlafenObjPropDescriptor opd = (TorlafenObjPropDescriptor)FindMember("Data");
            if (opd != null)
            {
                opd.Visible = false;
            }
            switch (DiagramIcon.TorlafenIconType)
            {
                case TorlafenIconType.TorlafenSmallIcon:
                    opd = (TorlafenObjPropDescriptor)FindMember("ImagePath");
                    if (opd != null)
                    {
                        opd.Visible = true;
                    }
                    opd = (TorlafenObjPropDescriptor)FindMember("DesignLargeImagePath");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    opd = (TorlafenObjPropDescriptor)FindMember("DesignFreeImagePath");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    opd = (TorlafenObjPropDescriptor)FindMember("ImageScaling");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    break;
                case TorlafenIconType.TorlafenBigIcon:
                    opd = (TorlafenObjPropDescriptor)FindMember("ImagePath");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    opd = (TorlafenObjPropDescriptor)FindMember("DesignLargeImagePath");
                    if (opd != null)
                    {
                        opd.Visible = true;
                    }
                    opd = (TorlafenObjPropDescriptor)FindMember("DesignFreeImagePath");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    opd = (TorlafenObjPropDescriptor)FindMember("ImageScaling");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    break;
                case TorlafenIconType.TorlafenFreeIcon:
                    opd = (TorlafenObjPropDescriptor)FindMember("ImagePath");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    opd = (TorlafenObjPropDescriptor)FindMember("DesignLargeImagePath");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    opd = (TorlafenObjPropDescriptor)FindMember("DesignFreeImagePath");
                    if (opd != null)
                    {
                        opd.Visible = true;
                    }
                    opd = (TorlafenObjPropDescriptor)FindMember("ImageScaling");
                    if (opd != null)
                    {
                        opd.Visible = true;
                    }
                    break;
            }
        }
        public TorlafenDiagramIcon DiagramIcon { get { return (TorlafenDiagramIcon)baseObject; } }
        /// <summary>
        /// With no owner the icon has no assembly class, and an empty string is returned rather
        /// than null.
        /// </summary>
        protected override string GetAssemblyClass()
        {
            string s = "";
            if (DiagramObject.Owner != null)
                s = DiagramObject.Owner.AssemblyClass;
            return s;
        }
        protected override string GetAssemblyName()
        {
            string s = "";
            if (DiagramObject.Owner != null)
                s = DiagramObject.Owner.AssemblyName;
            return s;
        }
        public override bool HasMemberCollection(TorlafenMemberDescriptor md)
        {
            // Icon type is picked from a fixed list rather than typed freely.
            if (md.Name == "TorlafenIconTypeDesign")
                return true;
            return base.HasMemberCollection(md);
        }
        public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
        {
            if (md.Name == "TorlafenIconTypeDesign")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }
        public override StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == "TorlafenIconTypeDesign")
            {
                // The three names are listed in the same order as the Small, Big and Free cases
                // above; renaming one here must match what the member setter accepts.
                return new StandardValuesCollection(new TorlafenStrArray("Small,Large,Free", ','));
            }
            return base.GetMemberCollection(md);
        }
        /// <summary>
        /// Resolves an icon name against the icon set that matches the current icon type; returns
        /// null when the name is not found or the type matches no case.
        /// </summary>
        public override TorlafenIcon GetIconForValue(string anIconName, TorlafenObjPropDescriptor pd)
        {
            TorlafenIcon torlafenAttributeIcon = null;
            // A failed lookup or cast is logged and yields null instead of reaching the property
            // grid.
            try
            {
                switch (DiagramIcon.TorlafenIconType)
                {
                    case TorlafenIconType.TorlafenSmallIcon:
                        torlafenAttributeIcon = (TorlafenIcon)ms.IconManager.SmallIcons.FindByName(anIconName);
                        break;
                    case TorlafenIconType.TorlafenBigIcon:
                        torlafenAttributeIcon = (TorlafenIcon)ms.IconManager.LargeIcons.FindByName(anIconName);
                        break;
                    case TorlafenIconType.TorlafenFreeIcon:
                        torlafenAttributeIcon = (TorlafenIcon)ms.IconManager.FreeIcons.FindByName(anIconName);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
            }
            return torlafenAttributeIcon;
        }
    }
    #endregion
    #region Diagram TextBox
    /// <summary>
    /// Descriptor for a diagram text box; only hides Data.
    /// </summary>
    public class TorlafenDesignDiagramTextBoxDescriptor : TorlafenObjDescriptor
    {
        public TorlafenDesignDiagramTextBoxDescriptor(ITorlafenPropertyGrid aGrid, TorlafenDiagramObject anObject)
            : base(aGrid, anObject, "Briritor Diagram TextBox", "ZendeLin.TorlafenDesignDiagramTextBoxTemplate,ZendeLin")
        {
            TorlafenObjPropDescriptor opd = (TorlafenObjPropDescriptor)FindMember("Data");
            if (opd != null)
            {
                opd.Visible = false;
            }
        }
        public TorlafenDiagramObject DiagramObject { get { return (TorlafenDiagramObject)baseObject; } }
        protected override string GetAssemblyClass()
        {
            string s = "";
            if (DiagramObject.Owner != null)
                s = DiagramObject.Owner.AssemblyClass;
            return s;
        }
        protected override string GetAssemblyName()
        {
            string s = "";
            if (DiagramObject.Owner != null)
                s = DiagramObject.Owner.AssemblyName;
            return s;
        }
    }
    #endregion
    #region Diagram Link
    /// <summary>
    /// Descriptor for a diagram link; only hides Data.
    /// </summary>
    public class TorlafenDesignDiagramLinkDescriptor : TorlafenObjDescriptor
    {
        public TorlafenDesignDiagramLinkDescriptor(ITorlafenPropertyGrid aGrid, TorlafenDiagramObject anObject)
            : base(aGrid, anObject, "Briritor Diagram Link", "ZendeLin.TorlafenDesignDiagramLinkTemplate,ZendeLin")
        {
            TorlafenObjPropDescriptor opd = (TorlafenObjPropDescriptor)FindMember("Data");
            if (opd != null)
            {
                opd.Visible = false;
            }
        }
        public TorlafenDiagramObject DiagramObject { get { return (TorlafenDiagramObject)baseObject; } }
        protected override string GetAssemblyClass()
        {
            string s = "";
            if (DiagramObject.Owner != null)
                s = DiagramObject.Owner.AssemblyClass;
            return s;
        }
        protected override string GetAssemblyName()
        {
            string s = "";
            if (DiagramObject.Owner != null)
                s = DiagramObject.Owner.AssemblyName;
            return s;
        }
        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            bool bModified = base.ChangeMember(md, aVal);
            return bModified;
        }
    }
    #endregion
    #region Diagram Rectangle
    /// <summary>
    /// Descriptor for rectangles and related node shapes sharing the rectangle template.
    /// </summary>
    public class TorlafenDesignDiagramRectangleDescriptor : TorlafenDesignDiagramNodeBaseDescriptor
    {
        public TorlafenDesignDiagramRectangleDescriptor(ITorlafenPropertyGrid aGrid, TorlafenDiagramObject anObject)
            : base(aGrid, anObject, "Briritor Diagram Rectangle", "ZendeLin.TorlafenDesignDiagramRectangleTemplate,ZendeLin")
        {
            TorlafenObjPropDescriptor opd = (TorlafenObjPropDescriptor)FindMember("BoxRounded");
            if (opd != null)
            {
                // Ellipses and circles reuse this descriptor but have no corners, so the
                // rounded-box option is hidden for them only.
                if (baseObject is TorlafenDiagramEllipse || baseObject is TorlafenDiagramCircle)
                {
                    opd.Visible = false;
                }
            }
            opd = (TorlafenObjPropDescriptor)FindMember("Data");
            if (opd != null)
            {
                opd.Visible = false;
            }
        }
        protected override string GetAssemblyClass()
        {
            string s = "";
            if (DiagramObject.Owner != null)
                s = DiagramObject.Owner.AssemblyClass;
            return s;
        }
        protected override string GetAssemblyName()
        {
            string s = "";
            if (DiagramObject.Owner != null)
                s = DiagramObject.Owner.AssemblyName;
            return s;
        }
        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            bool bModified = base.ChangeMember(md, aVal);
            return bModified;
        }
    }
    #endregion
    #region Diagram Polygonal
    /// <summary>
    /// Descriptor for polygonal shapes; which direction member shows depends on the concrete shape
    /// type.
    /// </summary>
    public class TorlafenDesignDiagramPolygonalDescriptor : TorlafenDesignDiagramNodeBaseDescriptor
    {
        public TorlafenDesignDiagramPolygonalDescriptor(ITorlafenPropertyGrid aGrid, TorlafenDiagramObject anObject)
            : base(aGrid, anObject, "Briritor Diagram Polygonal Object", "ZendeLin.TorlafenDesignDiagramPolygonalTemplate,ZendeLin")
        {
            // Shape type never changes after construction, so visibility is set once here and is
            // not rechecked in ChangeMember.
            SetAttributesVisibility();
        }
        protected override string GetAssemblyClass()
        {
            string s = "";
            if (DiagramObject.Owner != null)
                s = DiagramObject.Owner.AssemblyClass;
            return s;
        }
        protected override string GetAssemblyName()
        {
            string s = "";
            if (DiagramObject.Owner != null)
                s = DiagramObject.Owner.AssemblyName;
            return s;
        }
        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            bool bModified = base.ChangeMember(md, aVal);
            return bModified;
        }
        /// <summary>
        /// Rounded corners never apply to polygons. Edge direction is shown only for triangles, and
        /// arrow direction only for single and double arrow rectangles.
        /// </summary>
        protected void SetAttributesVisibility()
        {
            TorlafenObjPropDescriptor opd = (TorlafenObjPropDescriptor)FindMember("BoxRounded");
            if (opd != null)
            {
                opd.Visible = false;
            }
            opd = (TorlafenObjPropDescriptor)FindMember("DesignEdgeDirection");
            if (opd != null)
            {
                if (baseObject is TorlafenDiagramTriangle)
                {
                    opd.Visible = true;
                }
                else
                {
                    opd.Visible = false;
                }
            }
            opd = (TorlafenObjPropDescriptor)FindMember("DesignArrowEdgeDirection");
            if (opd != null)
            {
                if (baseObject is TorlafenDiagramArrowRect || baseObject is TorlafenDiagramDoubleArrowRect)
                {
                    opd.Visible = true;
                }
                else
                {
                    opd.Visible = false;
                }
            }
            opd = (TorlafenObjPropDescriptor)FindMember("Data");
            if (opd != null)
            {
                opd.Visible = false;
            }
        }
    }
    #endregion
    #region Diagram Group
    /// <summary>
    /// Member template for diagram groups: name and caption under Common, visibility and
    /// accessibility under Expert.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramGroupTemplate
    {
        [TorlafenDMember("Name", "Name", Group = "Common")]
        public string name;

        [TorlafenDMember("Caption", "Caption", Group = "Common")]
        public string Caption;

        [TorlafenDMember("Visibility", "Visibility", Description = "Select one of the predefined types.", Group = "Expert")]
        public Visibility visibility;

        [TorlafenDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.", Group = "Expert")]
        public TorlafenAccessibility accessibility;
    }

    /// <summary>
    /// Descriptor for a diagram group; needs the diagram manager to check that group names are
    /// unique.
    /// </summary>
    public class TorlafenDiagramGroupDescriptor : TorlafenObjDescriptor
    {
        TorlafenDiagramManager dm;

        public TorlafenDiagramGroupDescriptor(ITorlafenPropertyGrid aGrid, TorlafenDiagramGroup anObject, TorlafenDiagramManager aDM)
            : base(aGrid, anObject, "Briritor Diagram Group", "ZendeLin.TorlafenDiagramGroupTemplate,ZendeLin")
        {
            this.dm = aDM;
        }

        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            // The name is checked before it is stored, so a duplicate throws and the group keeps
            // its old name.
            if (md.Name == "Name")
            {
                CheckDiagramGroupName(md, (string)aVal);
            }

            bool bModified = base.ChangeMember(md, aVal);
            // Each member diagram stores a copy of its group name, so every successful change is
            // pushed to all of them and they are flagged for saving.
            if (bModified)
            {
                TorlafenDiagramGroup adg = (TorlafenDiagramGroup)BaseObject;

                // Notify all diagrams that this diagram group belongs to, to update DiagramGroupName
                for (int i=0; i < adg.Diagrams.Count; i++)
                {
                    TorlafenDiagram ad = adg.Diagrams[i];
                    ad.DiagramGroupName = adg.Name;
                    ad.Modified = true;
                }
            }
            return bModified;
        }

        /// <summary>
        /// Throws when another group already uses the name. Finding this same group, such as when
        /// the name is set to its current value, is allowed.
        /// </summary>
        private void CheckDiagramGroupName(TorlafenMemberDescriptor md, string aName)
        {
            TorlafenDiagramGroup thisAttributeGroup = (TorlafenDiagramGroup)BaseObject;
            TorlafenDiagramGroup thatAttributeGroup = dm.Groups.FindByName(aName);
            if (thatAttributeGroup == null)
                return;
            if (thatAttributeGroup != thisAttributeGroup)
                throw new ArgumentException(Tr.Translate("There is already another diagram group with the same name."),
                    Tr.Translate("Name"));
        }
    }
    #endregion
    #region Diagram Pool
    /// <summary>
    /// Pool template; lanes are edited as a collection through DesignColumns.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDesignDiagramPoolTemplate : TorlafenDesignDiagramObjectTemplate
    {
        [TorlafenDMember("Pool Text Attr.", "TextAttr", DesignTemplate = "ZendeLin.TorlafenDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;

        [TorlafenDMember("Pool Text", "OriginalContentDesign", DesignEditorType = TorlafenPropGridEditorTypes.TextMultyLine)]
        public string content;

        [TorlafenDMember("Grid Pen Width", "GridPenWidth")]
        public int gridPenWidth;

        [TorlafenDMember("Grid Pen Style", "GridPenStyle")]
        public int gridPenStyle;

        [TorlafenDMember("Title Position", "TitlePosition", HasConverter=true)]
        public string titlePosition;

        [TorlafenDMember("Title Color", "TitleColor")]
        public int titleColor;

        [TorlafenDMember("Pool Text Height", "PoolTextHeight")]
        public int poolTextHeight;

        [TorlafenDMember("Lane Text Height", "LaneTextHeight", Group = "Lane")]
        public int laneTextHeight;

        [TorlafenDMember("Lane Text Attribute", "LaneTextAttr", Group = "Lane", DesignTemplate = "ZendeLin.TorlafenDesignDTextAttributesTemplate,ZendeLin")]
        public int laneTextAttr;

        [TorlafenDMember("Lanes", "DesignColumns", Group = "Lane", DesignEditorType = TorlafenPropGridEditorTypes.CollectionEditor)]
        public int columns;
    }

    /// <summary>
    /// This descriptor uses the generic object template, not the pool template.
    /// </summary>
    public class TorlafenDesignDiagramPoolDescriptor : TorlafenDesignDiagramObjectDescriptor
    {
        public TorlafenDesignDiagramPoolDescriptor(ITorlafenPropertyGrid aGrid, TorlafenDiagramPool anObject)
            : base(aGrid, anObject, "Briritor Diagram Pool", "ZendeLin.TorlafenDesignDiagramObjectTemplate,ZendeLin")
        {
            CheckVisibility();
        }
    }

    /// <summary>
    /// Pool descriptor used with the pool template; edits lanes through the collection editor.
    /// </summary>
    public class TorlafenDesignDiagramPoolWindowsDescriptor : TorlafenDesignDiagramObjectDescriptor, ITorlafenCollectionObjDescriptor
    {
        public TorlafenDesignDiagramPoolWindowsDescriptor(ITorlafenPropertyGrid aGrid, TorlafenDiagramObject anObject)
            : base(aGrid, anObject, "Briritor Diagram Pool", "ZendeLin.TorlafenDesignDiagramPoolTemplate,ZendeLin")
        {
            TorlafenObjPropDescriptor opd = (TorlafenObjPropDescriptor)FindMember("BoxRounded");
            if (opd != null)
            {
                opd.Visible = false;
            }
            opd = (TorlafenObjPropDescriptor)FindMember("Data");
            if (opd != null)
            {
                opd.Visible = false;
            }
        }
        /// <summary>
        /// Lanes are read and written through the collection-editor methods below, not through the
        /// generic member value.
        /// </summary>
        public override bool OwnsValue(TorlafenMemberDescriptor md)
        {
            if (md.Name == "DesignColumns")
            {
                return true;
            }
            return base.OwnsValue(md);
        }
        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            // Reports the lane change as done without storing it here;
            // SetObjectsFromCollectionEditor has already replaced the columns.
            if (md.Name == "DesignColumns")
            {
                return true;
            }
            return base.ChangeMember(md, aVal);
        }
        /// <summary>
        /// The editor receives copies of the columns, so edits reach the pool only when
        /// SetObjectsFromCollectionEditor runs. Any other member gets null.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, IList attrArray)
        {
            if (pd.Name == "DesignColumns")
            {
                TorlafenDiagramPool p = (TorlafenDiagramPool)BaseObject;
                ArrayList res = new ArrayList();
                for (int i = 0; i < p.Columns.Count; i++)
                {
                    TorlafenDiagramTableColumn c = new TorlafenDiagramTableColumn((TorlafenDiagramTableColumn)p.Columns[i]);
                    res.Add(c);
                }
                return res;
            }
            return null;
        }
        /// <summary>
        /// Replaces every pool column with the edited list in its order; an empty list leaves the
        /// pool with no lanes.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "DesignColumns")
            {
                TorlafenDiagramPool p = (TorlafenDiagramPool)BaseObject;
                p.Columns.Clear();
                for (int i = 0; i < resArray.Count; i++)
                {
                    TorlafenDiagramTableColumn result = (TorlafenDiagramTableColumn)resArray[i];
                    p.Columns.Add(result);
                }
                return p.Columns;
            }
            return null;
        }
        /// <summary>
        /// A lane added in the editor starts with the text "NewColumn".
        /// </summary>
        object ITorlafenCollectionObjDescriptor.CreatePropertyInstance(TorlafenObjPropDescriptor property, IList aCollection)
        {
            if (property.Name == "DesignColumns")
                return new TorlafenDiagramTableColumn("NewColumn");
            return null;
        }
        object ITorlafenCollectionObjDescriptor.CreatePropertyObjectDescriptor(ITorlafenPropertyGrid aPropGrid, object obj)
        {
            if (obj is TorlafenDiagramTableColumn)
                return new TorlafenDesignDiagramTableColumnDescriptor(aPropGrid, (TorlafenDiagramTableColumn)obj);
            return null;
        }
        public override bool HasMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == "TitlePosition")
                return true;
            return base.HasMemberCollection(md);
        }
        public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
        {
            if (md.Name == "TitlePosition")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }
        public override StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == "TitlePosition")
            {
                // Fixed title position choices; the value is stored as the chosen string.
                return new StandardValuesCollection(new TorlafenStrArray("Left,Top,Right,Bottom", ','));
            }
            return base.GetMemberCollection(md);
        }
    }

    /// <summary>
    /// Member template for one lane column: text, color and width.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDesignDiagramTableColumnTemplate
    {
        [TorlafenDMember("Text", "Text", DesignEditorType = TorlafenPropGridEditorTypes.TextMultyLine)]
        public string text;

        [TorlafenDMember("Color", "Color")]
        public int color;

        [TorlafenDMember("Width", "Width")]
        public int width;
    }

    public class TorlafenDesignDiagramTableColumnDescriptor : TorlafenObjDescriptor
    {
        public TorlafenDesignDiagramTableColumnDescriptor(ITorlafenPropertyGrid aGrid, TorlafenDiagramTableColumn anObject)
            : base(aGrid, anObject, "Briritor Diagram Table Column", "ZendeLin.TorlafenDesignDiagramTableColumnTemplate,ZendeLin")
        {
        }
    }
    #endregion
    #region Diagram Options
    /// <summary>
    /// Template for diagram-wide options; Attributes is shown but cannot be edited.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDesignDiagramOptionsTemplate
    {
        [TorlafenDMember("Format", "Format", HasConverter = true)]
        public string format;

        [TorlafenDMember("Lock Toolbox Item", "LockToolboxItem")]
        public bool bLockToolboxItem;

        [TorlafenDMember("Landscape", "Landscape")]
        public bool bLandscape;

        [TorlafenDMember("Layout Mode", "LayoutMode")]
        public bool bLayoutMode;

        [TorlafenDMember("Attributes", "Attributes", IsEditable = false, DesignTemplate = "ZendeLin.TorlafenDiagramAttributesTemplate,ZendeLin")]
        public string attributes;
    }

    public class TorlafenDesignDiagramOptionsDescriptor : TorlafenObjDescriptor
    {
        public TorlafenDesignDiagramOptionsDescriptor(ITorlafenPropertyGrid aGrid, TorlafenDiagramOptions aDiagramOptions)
            : base(aGrid, aDiagramOptions, "Briritor Diagram", "ZendeLin.TorlafenDesignDiagramOptionsTemplate,ZendeLin")
        {
        }
        public override bool HasMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == "Format")
                return true;
            return base.HasMemberCollection(md);
        }
        public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
        {
            if (md.Name == "Format")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }
        public override StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == "Format")
            {
                // Format choices come from the diagram's standard format names, so the list
                // follows that set.
                return new StandardValuesCollection(TorlafenDiagram.StandardFormats.GetNames());
            }
            return base.GetMemberCollection(md);
        }
        public override object ConvertMemberFrom(TorlafenMemberDescriptor md, System.Globalization.CultureInfo ci, object val)
        {
            return base.ConvertMemberFrom(md, ci, val);
        }
        public override object ConvertMemberTo(TorlafenMemberDescriptor md, System.Globalization.CultureInfo ci, object val, System.Type aType)
        {
            return base.ConvertMemberTo(md, ci, val, aType);
        }
    }
    #endregion
}
