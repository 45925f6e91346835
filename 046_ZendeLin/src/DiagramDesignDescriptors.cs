/*
 * Property-grid descriptors for diagram objects. Each binds one diagram object to a design
 * template named by the type string passed to its base constructor, then adjusts which template
 * members the grid shows, usually hiding "Data" and showing or hiding shape-specific members by
 * the object's runtime type or icon type. The icon descriptor recomputes visibility after a member
 * change, offers a fixed Small/Large/Free choice and resolves icons from the list that matches the
 * current type. The group descriptor checks for a duplicate name before the base applies a change,
 * then copies the group's name into every diagram it holds. The pool-windows descriptor edits
 * lanes through the collection editor: it hands out new column objects and, on return, replaces
 * the pool's columns with the edited list.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using static System.ComponentModel.TypeConverter;
using System.Drawing;

namespace ZendeLin
{
    #region Diagram Icon
    public class AlfaDesignDiagramIconDescriptor : AlfaDesignDiagramNodeBaseDescriptor
    {
        /// <summary>
        /// Visibility is applied once during construction, so the grid first opens with only the
        /// image members that fit the icon's current type.
        /// </summary>
        public AlfaDesignDiagramIconDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramObject anObject)
            : base(aGrid, anObject, "Briritor Diagram Icon", "ZendeLin.AlfaDesignDiagramIconTemplate,ZendeLin")
        {
            CheckVisibility();
        }
        /// <summary>
        /// The base applies the value first, so CheckVisibility then reads the icon type as it
        /// stands after the change. The base's modified flag is returned unchanged.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            bool bModified = base.ChangeMember(md, aVal);
            if (md.Name == "AlfaIconTypeDesign")
            {
                CheckVisibility();
            }
            return bModified;
        }
        /// <summary>
        /// The base visibility runs first, then Data is hidden, then each icon type shows exactly
        /// one image-path member. Example: Large shows DesignLargeImagePath and hides ImagePath,
        /// DesignFreeImagePath and ImageScaling. ImageScaling is shown only for Free. A member the
        /// template lacks comes back null and is skipped. A type value outside the three cases
        /// leaves all four members as they were.
        /// </summary>
        protected override void CheckVisibility()
        {
            base.CheckVisibility();
            AlfaObjPropDescriptor opd = (AlfaObjPropDescriptor)FindMember("Data");
            if (opd != null)
            {
                opd.Visible = false;
            }
            switch (DiagramIcon.AlfaIconType)
            {
                case AlfaIconType.Small:
                    opd = (AlfaObjPropDescriptor)FindMember("ImagePath");
                    if (opd != null)
                    {
                        opd.Visible = true;
                    }
                    opd = (AlfaObjPropDescriptor)FindMember("DesignLargeImagePath");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    opd = (AlfaObjPropDescriptor)FindMember("DesignFreeImagePath");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    opd = (AlfaObjPropDescriptor)FindMember("ImageScaling");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    break;
                case AlfaIconType.Large:
                    opd = (AlfaObjPropDescriptor)FindMember("ImagePath");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    opd = (AlfaObjPropDescriptor)FindMember("DesignLargeImagePath");
                    if (opd != null)
                    {
                        opd.Visible = true;
                    }
                    opd = (AlfaObjPropDescriptor)FindMember("DesignFreeImagePath");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    opd = (AlfaObjPropDescriptor)FindMember("ImageScaling");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    break;
                case AlfaIconType.Free:
                    opd = (AlfaObjPropDescriptor)FindMember("ImagePath");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    opd = (AlfaObjPropDescriptor)FindMember("DesignLargeImagePath");
                    if (opd != null)
                    {
                        opd.Visible = false;
                    }
                    opd = (AlfaObjPropDescriptor)FindMember("DesignFreeImagePath");
                    if (opd != null)
                    {
                        opd.Visible = true;
                    }
                    opd = (AlfaObjPropDescriptor)FindMember("ImageScaling");
                    if (opd != null)
                    {
                        opd.Visible = true;
                    }
                    break;
            }
        }
        /// <summary>
        /// A direct cast, so reading this property throws InvalidCastException when the bound
        /// object is not an AlfaDiagramIcon.
        /// </summary>
        public AlfaDiagramIcon DiagramIcon { get { return (AlfaDiagramIcon)baseObject; } }
        /// <summary>
        /// Reports the owner's assembly class, or an empty string when the diagram object has no
        /// owner.
        /// </summary>
        protected override string GetAssemblyClass()
        {
            string s = "";
            if (DiagramObject.Owner != null)
                s = DiagramObject.Owner.AssemblyClass;
            return s;
        }
        /// <summary>
        /// Same owner rule as GetAssemblyClass: the owner's assembly name, or an empty string when
        /// there is no owner.
        /// </summary>
        protected override string GetAssemblyName()
        {
            string s = "";
            if (DiagramObject.Owner != null)
                s = DiagramObject.Owner.AssemblyName;
            return s;
        }
        /// <summary>
        /// This override, IsMemberCollectionExclusive and GetMemberCollection together give
        /// AlfaIconTypeDesign a fixed value list. Every other member falls through to the base.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "AlfaIconTypeDesign")
                return true;
            return base.HasMemberCollection(md);
        }
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "AlfaIconTypeDesign")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }
        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "AlfaIconTypeDesign")
            {
                // The string is split on ',' into Small, Large and Free, the same three cases that
                // CheckVisibility and GetIconForValue switch on.
                return new StandardValuesCollection(new AlfaStrArray("Small,Large,Free", ','));
            }
            return base.GetMemberCollection(md);
        }
        /// <summary>
        /// The current icon type selects the small, large or free icon list, and the name is looked
        /// up there. If no case matches, the result stays null. If the lookup or the AlfaIcon cast
        /// throws, the exception is written to the debug log and null is returned, so callers must
        /// handle a null icon.
        /// </summary>
        public override AlfaIcon GetIconForValue(string anIconName, AlfaObjPropDescriptor pd)
        {
            AlfaIcon alfaAttributeIcon = null;
            try
            {
                switch (DiagramIcon.AlfaIconType)
                {
                    case AlfaIconType.Small:
                        alfaAttributeIcon = (AlfaIcon)ms.IconManager.SmallIcons.FindByName(anIconName);
                        break;
                    case AlfaIconType.Large:
                        alfaAttributeIcon = (AlfaIcon)ms.IconManager.LargeIcons.FindByName(anIconName);
                        break;
                    case AlfaIconType.Free:
                        alfaAttributeIcon = (AlfaIcon)ms.IconManager.FreeIcons.FindByName(anIconName);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
            }
            return alfaAttributeIcon;
        }
    }
    #endregion
    #region Diagram TextBox
    /// <summary>
    /// Text boxes get no type-specific visibility. The only adjustment is hiding Data once at
    /// construction.
    /// </summary>
    public class AlfaDesignDiagramTextBoxDescriptor : AlfaObjDescriptor
    {
        public AlfaDesignDiagramTextBoxDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramObject anObject)
            : base(aGrid, anObject, "Briritor Diagram TextBox", "ZendeLin.AlfaDesignDiagramTextBoxTemplate,ZendeLin")
        {
            AlfaObjPropDescriptor opd = (AlfaObjPropDescriptor)FindMember("Data");
            if (opd != null)
            {
                opd.Visible = false;
            }
        }
        /// <summary>
        /// A direct cast of baseObject, so it throws if the bound object is not an
        /// AlfaDiagramObject.
        /// </summary>
        public AlfaDiagramObject DiagramObject { get { return (AlfaDiagramObject)baseObject; } }
        /// <summary>
        /// Returns an empty string when the object has no owner.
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
    }
    #endregion
    #region Diagram Link
    /// <summary>
    /// Links share the text box's behaviour: Data is hidden at construction, and the assembly names
    /// come from the owner, empty when there is none.
    /// </summary>
    public class AlfaDesignDiagramLinkDescriptor : AlfaObjDescriptor
    {
        public AlfaDesignDiagramLinkDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramObject anObject)
            : base(aGrid, anObject, "Briritor Diagram Link", "ZendeLin.AlfaDesignDiagramLinkTemplate,ZendeLin")
        {
            AlfaObjPropDescriptor opd = (AlfaObjPropDescriptor)FindMember("Data");
            if (opd != null)
            {
                opd.Visible = false;
            }
        }
        public AlfaDiagramObject DiagramObject { get { return (AlfaDiagramObject)baseObject; } }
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
        /// <summary>
        /// Returns the base result as is. No member triggers extra work for links.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            bool bModified = base.ChangeMember(md, aVal);
            return bModified;
        }
    }
    #endregion
    #region Diagram Rectangle
    public class AlfaDesignDiagramRectangleDescriptor : AlfaDesignDiagramNodeBaseDescriptor
    {
        public AlfaDesignDiagramRectangleDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramObject anObject)
            : base(aGrid, anObject, "Briritor Diagram Rectangle", "ZendeLin.AlfaDesignDiagramRectangleTemplate,ZendeLin")
        {
            // Ellipses and circles are edited through this descriptor too. For them BoxRounded is
            // hidden; for other shapes it keeps whatever visibility the template and base gave it.
            AlfaObjPropDescriptor opd = (AlfaObjPropDescriptor)FindMember("BoxRounded");
            if (opd != null)
            {
                if (baseObject is AlfaDiagramEllipse || baseObject is AlfaDiagramCircle)
                {
                    opd.Visible = false;
                }
            }
            opd = (AlfaObjPropDescriptor)FindMember("Data");
            if (opd != null)
            {
                opd.Visible = false;
            }
        }
        /// <summary>
        /// Returns an empty string when the object has no owner.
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
        /// <summary>
        /// A plain pass-through to the base. Shape-dependent visibility is set only in the
        /// constructor.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            bool bModified = base.ChangeMember(md, aVal);
            return bModified;
        }
    }
    #endregion
    #region Diagram Polygonal
    public class AlfaDesignDiagramPolygonalDescriptor : AlfaDesignDiagramNodeBaseDescriptor
    {
        /// <summary>
        /// Visibility depends only on the object's runtime type, so it is settled once here. No
        /// ChangeMember path in this class calls SetAttributesVisibility again.
        /// </summary>
        public AlfaDesignDiagramPolygonalDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramObject anObject)
            : base(aGrid, anObject, "Briritor Diagram Polygonal Object", "ZendeLin.AlfaDesignDiagramPolygonalTemplate,ZendeLin")
        {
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
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            bool bModified = base.ChangeMember(md, aVal);
            return bModified;
        }
        /// <summary>
        /// BoxRounded and Data are always hidden. DesignEdgeDirection is shown only for
        /// AlfaDiagramTriangle, and DesignArrowEdgeDirection only for AlfaDiagramArrowRect or
        /// AlfaDiagramDoubleArrowRect. Example: a triangle shows edge direction and hides arrow
        /// direction, while a double-arrow rect does the opposite.
        /// </summary>
        protected void SetAttributesVisibility()
        {
            AlfaObjPropDescriptor opd = (AlfaObjPropDescriptor)FindMember("BoxRounded");
            if (opd != null)
            {
                opd.Visible = false;
            }
            opd = (AlfaObjPropDescriptor)FindMember("DesignEdgeDirection");
            if (opd != null)
            {
                if (baseObject is AlfaDiagramTriangle)
                {
                    opd.Visible = true;
                }
                else
                {
                    opd.Visible = false;
                }
            }
            opd = (AlfaObjPropDescriptor)FindMember("DesignArrowEdgeDirection");
            if (opd != null)
            {
                if (baseObject is AlfaDiagramArrowRect || baseObject is AlfaDiagramDoubleArrowRect)
                {
                    opd.Visible = true;
                }
                else
                {
                    opd.Visible = false;
                }
            }
            opd = (AlfaObjPropDescriptor)FindMember("Data");
            if (opd != null)
            {
                opd.Visible = false;
            }
        }
    }
    #endregion
    #region Diagram Group
    /// <summary>
    /// The second AlfaDMember argument is the member name that descriptors compare against, as
    /// "Name" is in AlfaDiagramGroupDescriptor.ChangeMember.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramGroupTemplate
    {
        [AlfaDMember("Name", "Name", Group = "Common")]
        public string name;

        [AlfaDMember("Caption", "Caption", Group = "Common")]
        public string Caption;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.", Group = "Expert")]
        public Visibility visibility;

        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.", Group = "Expert")]
        public AlfaAccessibility accessibility;
    }

    /// <summary>
    /// Keeps the diagram manager so that a rename can be checked against every group it holds.
    /// </summary>
    public class AlfaDiagramGroupDescriptor : AlfaObjDescriptor
    {
        AlfaDiagramManager dm;

        public AlfaDiagramGroupDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramGroup anObject, AlfaDiagramManager aDM)
            : base(aGrid, anObject, "Briritor Diagram Group", "ZendeLin.AlfaDiagramGroupTemplate,ZendeLin")
        {
            this.dm = aDM;
        }

        /// <summary>
        /// The name check runs before the base call, so a duplicate throws before the value is
        /// applied. Once any member reports a change, not only Name, every diagram in the group has
        /// its DiagramGroupName reset from adg.Name and is flagged Modified. A null value passes
        /// the string cast unchanged.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "Name")
            {
                CheckDiagramGroupName(md, (string)aVal);
            }

            bool bModified = base.ChangeMember(md, aVal);
            if (bModified)
            {
                AlfaDiagramGroup adg = (AlfaDiagramGroup)BaseObject;

                // Notify all diagrams that this diagram group belongs to, to update DiagramGroupName
                for (int i=0; i < adg.Diagrams.Count; i++)
                {
                    AlfaDiagram ad = adg.Diagrams[i];
                    ad.DiagramGroupName = adg.Name;
                    ad.Modified = true;
                }
            }
            return bModified;
        }

        /// <summary>
        /// No group found under the name means the name is free. Finding this same group, as when
        /// the name is re-entered unchanged, is also accepted. Finding a different group throws
        /// ArgumentException with a translated message and the parameter name "Name", which aborts
        /// ChangeMember before the base runs.
        /// </summary>
        private void CheckDiagramGroupName(AlfaMemberDescriptor md, string aName)
        {
            AlfaDiagramGroup thisAttributeGroup = (AlfaDiagramGroup)BaseObject;
            AlfaDiagramGroup thatAttributeGroup = dm.Groups.FindByName(aName);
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
    /// Members in Group "Lane" gather the lane settings. DesignColumns opens the collection editor
    /// that AlfaDesignDiagramPoolWindowsDescriptor serves, and TitlePosition takes its values from
    /// that descriptor's member list.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDesignDiagramPoolTemplate : AlfaDesignDiagramObjectTemplate
    {
        [AlfaDMember("Pool Text Attr.", "TextAttr", DesignTemplate = "ZendeLin.AlfaDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;

        [AlfaDMember("Pool Text", "OriginalContentDesign", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string content;

        [AlfaDMember("Grid Pen Width", "GridPenWidth")]
        public int gridPenWidth;

        [AlfaDMember("Grid Pen Style", "GridPenStyle")]
        public int gridPenStyle;

        [AlfaDMember("Title Position", "TitlePosition", HasConverter=true)]
        public string titlePosition;

        [AlfaDMember("Title Color", "TitleColor")]
        public int titleColor;

        [AlfaDMember("Pool Text Height", "PoolTextHeight")]
        public int poolTextHeight;

        [AlfaDMember("Lane Text Height", "LaneTextHeight", Group = "Lane")]
        public int laneTextHeight;

        [AlfaDMember("Lane Text Attribute", "LaneTextAttr", Group = "Lane", DesignTemplate = "ZendeLin.AlfaDesignDTextAttributesTemplate,ZendeLin")]
        public int laneTextAttr;

        [AlfaDMember("Lanes", "DesignColumns", Group = "Lane", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor)]
        public int columns;
    }

    /// <summary>
    /// Binds a pool to the general diagram-object template and applies the inherited
    /// CheckVisibility once at construction.
    /// </summary>
    public class AlfaDesignDiagramPoolDescriptor : AlfaDesignDiagramObjectDescriptor
    {
        public AlfaDesignDiagramPoolDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramPool anObject)
            : base(aGrid, anObject, "Briritor Diagram Pool", "ZendeLin.AlfaDesignDiagramObjectTemplate,ZendeLin")
        {
            CheckVisibility();
        }
    }

    /// <summary>
    /// Binds a pool to the pool template. It implements IAlfaCollectionObjDescriptor so the
    /// collection editor can create lanes and descriptors for them.
    /// </summary>
    public class AlfaDesignDiagramPoolWindowsDescriptor : AlfaDesignDiagramObjectDescriptor, IAlfaCollectionObjDescriptor
    {
        public AlfaDesignDiagramPoolWindowsDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramObject anObject)
            : base(aGrid, anObject, "Briritor Diagram Pool", "ZendeLin.AlfaDesignDiagramPoolTemplate,ZendeLin")
        {
            AlfaObjPropDescriptor opd = (AlfaObjPropDescriptor)FindMember("BoxRounded");
            if (opd != null)
            {
                opd.Visible = false;
            }
            opd = (AlfaObjPropDescriptor)FindMember("Data");
            if (opd != null)
            {
                opd.Visible = false;
            }
        }
        /// <summary>
        /// Claims ownership of DesignColumns, whose value is managed through
        /// GetObjectsForCollectionEditor and SetObjectsFromCollectionEditor.
        /// </summary>
        public override bool OwnsValue(AlfaMemberDescriptor md)
        {
            if (md.Name == "DesignColumns")
            {
                return true;
            }
            return base.OwnsValue(md);
        }
        /// <summary>
        /// For DesignColumns this reports a change without passing the value to the base. The
        /// pool's columns are written in SetObjectsFromCollectionEditor instead.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "DesignColumns")
            {
                return true;
            }
            return base.ChangeMember(md, aVal);
        }
        /// <summary>
        /// Each entry is a new AlfaDiagramTableColumn built from the pool's column, not the column
        /// itself, so the pool's list changes only when SetObjectsFromCollectionEditor runs. Any
        /// other property gets null.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            if (pd.Name == "DesignColumns")
            {
                AlfaDiagramPool p = (AlfaDiagramPool)BaseObject;
                ArrayList res = new ArrayList();
                for (int i = 0; i < p.Columns.Count; i++)
                {
                    AlfaDiagramTableColumn c = new AlfaDiagramTableColumn((AlfaDiagramTableColumn)p.Columns[i]);
                    res.Add(c);
                }
                return res;
            }
            return null;
        }
        /// <summary>
        /// The pool's columns are cleared and refilled in the editor's order, so the edited list
        /// replaces them completely. An empty list leaves the pool with no lanes. The returned
        /// value is the pool's own Columns collection.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "DesignColumns")
            {
                AlfaDiagramPool p = (AlfaDiagramPool)BaseObject;
                p.Columns.Clear();
                for (int i = 0; i < resArray.Count; i++)
                {
                    AlfaDiagramTableColumn result = (AlfaDiagramTableColumn)resArray[i];
                    p.Columns.Add(result);
                }
                return p.Columns;
            }
            return null;
        }
        /// <summary>
        /// The collection editor's new item for DesignColumns is a column named "NewColumn". Other
        /// properties get null.
        /// </summary>
        object IAlfaCollectionObjDescriptor.CreatePropertyInstance(AlfaObjPropDescriptor property, IList aCollection)
        {
            if (property.Name == "DesignColumns")
                return new AlfaDiagramTableColumn("NewColumn");
            return null;
        }
        /// <summary>
        /// Each lane in the editor is shown through the column descriptor. Any other object type
        /// gets null.
        /// </summary>
        object IAlfaCollectionObjDescriptor.CreatePropertyObjectDescriptor(IAlfaPropertyGrid aPropGrid, object obj)
        {
            if (obj is AlfaDiagramTableColumn)
                return new AlfaDesignDiagramTableColumnDescriptor(aPropGrid, (AlfaDiagramTableColumn)obj);
            return null;
        }
        /// <summary>
        /// With IsMemberCollectionExclusive and GetMemberCollection, this gives TitlePosition a
        /// fixed list. Other members use the base.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "TitlePosition")
                return true;
            return base.HasMemberCollection(md);
        }
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "TitlePosition")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }
        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "TitlePosition")
            {
                // Split on ',' into the four choices Left, Top, Right and Bottom.
                return new StandardValuesCollection(new AlfaStrArray("Left,Top,Right,Bottom", ','));
            }
            return base.GetMemberCollection(md);
        }
    }

    /// <summary>
    /// Members shown for a single lane in the collection editor.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDesignDiagramTableColumnTemplate
    {
        [AlfaDMember("Text", "Text", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string text;

        [AlfaDMember("Color", "Color")]
        public int color;

        [AlfaDMember("Width", "Width")]
        public int width;
    }

    /// <summary>
    /// Binds one column to its template with no further adjustments.
    /// </summary>
    public class AlfaDesignDiagramTableColumnDescriptor : AlfaObjDescriptor
    {
        public AlfaDesignDiagramTableColumnDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramTableColumn anObject)
            : base(aGrid, anObject, "Briritor Diagram Table Column", "ZendeLin.AlfaDesignDiagramTableColumnTemplate,ZendeLin")
        {
        }
    }
    #endregion
    #region Diagram Options
    /// <summary>
    /// Format takes its values from the options descriptor. Attributes is read-only here and
    /// expands through its own nested template.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDesignDiagramOptionsTemplate
    {
        [AlfaDMember("Format", "Format", HasConverter = true)]
        public string format;

        [AlfaDMember("Lock Toolbox Item", "LockToolboxItem")]
        public bool bLockToolboxItem;

        [AlfaDMember("Landscape", "Landscape")]
        public bool bLandscape;

        [AlfaDMember("Layout Mode", "LayoutMode")]
        public bool bLayoutMode;

        [AlfaDMember("Attributes", "Attributes", IsEditable = false, DesignTemplate = "ZendeLin.AlfaDiagramAttributesTemplate,ZendeLin")]
        public string attributes;
    }

    /// <summary>
    /// Edits diagram-wide options. The only custom behaviour is the Format value list.
    /// </summary>
    public class AlfaDesignDiagramOptionsDescriptor : AlfaObjDescriptor
    {
        public AlfaDesignDiagramOptionsDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramOptions aDiagramOptions)
            : base(aGrid, aDiagramOptions, "Briritor Diagram", "ZendeLin.AlfaDesignDiagramOptionsTemplate,ZendeLin")
        {
        }
        /// <summary>
        /// Format gets a value list. Every other member defers to the base.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Format")
                return true;
            return base.HasMemberCollection(md);
        }
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "Format")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }
        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Format")
            {
                // The choices come from the names in AlfaDiagram.StandardFormats.
                return new StandardValuesCollection(AlfaDiagram.StandardFormats.GetNames());
            }
            return base.GetMemberCollection(md);
        }
        /// <summary>
        /// Both conversion overrides defer to the base with their arguments unchanged.
        /// </summary>
        public override object ConvertMemberFrom(AlfaMemberDescriptor md, System.Globalization.CultureInfo ci, object val)
        {
            return base.ConvertMemberFrom(md, ci, val);
        }
        public override object ConvertMemberTo(AlfaMemberDescriptor md, System.Globalization.CultureInfo ci, object val, System.Type aType)
        {
            return base.ConvertMemberTo(md, ci, val, aType);
        }
    }
    #endregion
}
