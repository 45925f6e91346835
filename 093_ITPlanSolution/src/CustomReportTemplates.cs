/*
 * Supplies property-grid descriptions for the diagram view report definition, the custom diagram
 * view, its items and its filter rules. Each template class holds only attribute-tagged fields.
 * The second AlfaDMember argument is the member name tested by the descriptors'
 * HasMemberCollection and GetMemberCollection, for example "DiagramDef". Each descriptor binds an
 * edited object to its template through the assembly-qualified type name passed to the base
 * constructor. It overrides the choice-list hooks to offer pick lists for selected members and
 * defers every other member to AlfaObjDescriptor.
 */
using PrideRen;
using ZendeLin;
using AlfaCore;
using QuanoLix;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Reflection.Emit;
using System.Runtime.ExceptionServices;
using static System.ComponentModel.TypeConverter;
namespace ITPlanSolution
{
    #region Diagram View Report Template
    [AlfaClass("AlfaDesignTemplate")]
    public class DiagramViewReportTemplate
    {
        /// <summary>
        /// The field is called Name, but the descriptor below tests md.Name against "DiagramDef",
        /// which is this second argument, not the field name.
        /// </summary>
        [AlfaDMember("Diagram Def", "DiagramDef", HasConverter = true, IsEditable = true, Group = "Common")]
        public int Name;
        [AlfaDMember("Base Class", "BaseClass", HasConverter = true, IsEditable = true, Group = "Common")]
        public int BaseClass;
        [AlfaDMember("Base Property", "BaseProperty", HasConverter = true, IsEditable = true, Group = "Common")]
        public int BaseProperty;
    }

    //----------------------------------------------------------------------------
    public class DiagramViewReportDescriptor : AlfaObjDescriptor
    {
        public DiagramViewReportDescriptor(IAlfaPropertyGrid aGrid, DiagramViewReportDef anObject)
            : base(aGrid, anObject, "Report Description", "ITPlanSolution.DiagramViewReportTemplate,PelleTro")
        {
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            return base.ChangeMember(md, aVal);
        }

        /// <summary>
        /// All three report members get pick lists. Any other member gets whatever the base
        /// descriptor decides.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "DiagramDef") return true;
            if (md.Name == "BaseClass") return true;
            if (md.Name == "BaseProperty") return true;
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "DiagramDef") return true;
            if (md.Name == "BaseClass") return true;
            if (md.Name == "BaseProperty") return true;
            return base.IsMemberCollectionExclusive(md);
        }

        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "DiagramDef")
            {
                AlfaStrArray names = new AlfaStrArray();
                // Only diagram definitions marked Visible become choices, so hidden ones never
                // appear in the list.
                foreach (AlfaDiagramDescription dg in ms.DiagramManager.DiagramDefs)
                {
                    if (dg.Visibility == Visibility.Visible)
                        names.Add(dg.Name);
                }
                names.Sort();
                return new StandardValuesCollection(names);
            }
            else if (md.Name == "BaseClass")
            {
                AlfaStrArray names = ms.GetAllClassNames(false, IsDesignLight, true, false);
                names.Sort();
                // If no class names come back, this falls back to the base list rather than
                // offering an empty one.
                if (names.Count > 0)
                {
                    return new StandardValuesCollection(names);
                }
                else
                {
                    return base.GetMemberCollection(md);
                }
            }
            else if (md.Name == "BaseProperty")
            {
                // Get the names of all object properties ...
                AlfaStrArray names = new AlfaStrArray();
                // The property choices depend on the BaseClass currently set on the edited report,
                // so they change once a BaseClass is picked. With BaseClass empty or not found,
                // the returned list is empty.
                DiagramViewReportDef d = baseObject as DiagramViewReportDef;
                if (d.BaseClass != "")
                {
                    // Find the property names ..
                    AlfaClass theClass = ms.FindClassByName(d.BaseClass);
                    if (theClass != null)
                    {
                        foreach ( AlfaProperty pr in theClass.GlobalProperties )
                        {
                            // Only reference-typed properties qualify, and in design-light mode
                            // they must also be public. For example, a private reference property
                            // is listed normally but is left out when IsDesignLight is true.
                            if( pr.Type == AlfaValueType.Reference )
                            {
                                if (!IsDesignLight || pr.Accessibility == AlfaAccessibility.Public)
                                    names.Add(pr.Name);
                            }
                        }
                        names.Sort();
                    }
                }
                return new StandardValuesCollection(names);
            }
            return base.GetMemberCollection(md);
        }
    }
    #endregion

    //****************************************************************************
    #region Custom Diagram View Template
    [AlfaClass("AlfaDesignTemplate")]
    public class CustomDiagramViewDefTemplate
    {
        [AlfaDMember("Name", "Name", Group = "Common")]
        public int Name;
        [AlfaDMember("Indicator Fill Policy", "IndicatorFillPolicy", Group = "Common")]
        public int IndicatorFillPolicy;
    }

    //----------------------------------------------------------------------------
    public class CustomDiagramViewDefDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// There are no choice-list overrides here, so Name and IndicatorFillPolicy are edited
        /// however the base descriptor handles them.
        /// </summary>
        public CustomDiagramViewDefDescriptor(IAlfaPropertyGrid aGrid, CustomDiagramViewDef anObject)
            : base(aGrid, anObject, "View Description", "ITPlanSolution.CustomDiagramViewDefTemplate,PelleTro")
        {
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            return base.ChangeMember(md, aVal);
        }
    }
    #endregion

    //****************************************************************************
    #region Custom Diagram View Item Template
    [AlfaClass("AlfaDesignTemplate")]
    public class CustomDiagramViewItemTemplate
    {
        [AlfaDMember("Name", "Name")]
        public string Name;
        [AlfaDMember("Class Name", "ClassName", IsEditable = true, HasConverter = true)]
        public string className;
        [AlfaDMember("Diagram Item Template", "ShapeTemplate", HasConverter = true)]
        public string ShapeTemplate;
    }

    //----------------------------------------------------------------------------
    public class CustomDiagramViewItemDescriptor : AlfaObjDescriptor
    {
        public CustomDiagramViewItemDescriptor(IAlfaPropertyGrid aGrid, CustomDiagramViewItem anObject)
            : base(aGrid, anObject, "Diagram View Item", "ITPlanSolution.CustomDiagramViewItemTemplate,PelleTro")
        {
        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "ShapeTemplate") return true;
            if (md.Name == "ClassName") return true;
            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Unlike the other descriptors, this one does not mark ShapeTemplate or ClassName
        /// exclusive itself. The answer comes entirely from the base.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            return base.IsMemberCollectionExclusive(md);
        }

        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if( md.Name == "ShapeTemplate")
            {
                AlfaStrArray names = new AlfaStrArray();
                // The shape template list is neither sorted here nor checked for emptiness, unlike
                // the ClassName branch below.
                names.Set(AlfaDMDesigner.GetAvailableShapeTemplates(ms.Context, false, false, true));
                return new StandardValuesCollection(names);
            }
            else if (md.Name == "ClassName")
            {
                // This passes true as the first argument, where the report's BaseClass list passes
                // false, so the two class lists can differ.
                AlfaStrArray names = ms.GetAllClassNames(true, IsDesignLight, true, false);
                names.Sort();
                if (names.Count > 0)
                {
                    return new StandardValuesCollection(names);
                }
                else
                {
                    return base.GetMemberCollection(md);
                }
            }
            return base.GetMemberCollection(md);
        }
    }
    #endregion

    //****************************************************************************
    #region Custom Diagram Filter Rule Template
    [AlfaClass("AlfaDesignTemplate")]
    public class CustomDiagramViewFilterRuleTemplate
    {
        [AlfaDMember("Name", "Name")]
        public string Name;
        [AlfaDMember("Class Name", "ClassName", IsEditable = true, HasConverter = true)]
        public string ClassName;
        [AlfaDMember("View Control", "Control", HasConverter = true)]
        public string Control;
        [AlfaDMember("Comparison Operator", "Operator")]
        public string Operator;
        [AlfaDMember("Data Set Column", "Column")]
        public string Column;
    }

    //----------------------------------------------------------------------------
    public class CustomDiagramViewFilterRuleDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// The Control choices come only from this array, which is built once per descriptor in the
        /// constructor.
        /// </summary>
        AlfaStrArray controlNames;
        public CustomDiagramViewFilterRuleDescriptor(IAlfaPropertyGrid aGrid, CustomDiagramViewFilterRule anObject, AlfaStrArray ctrlNames)
            : base(aGrid, anObject, "View Description", "ITPlanSolution.CustomDiagramViewFilterRuleTemplate,PelleTro")
        {
            // "" is adjoined before sorting, so the control choices include an empty name.
            controlNames = new AlfaStrArray(ctrlNames);
            controlNames.Adjoin("");
            controlNames.Sort();
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            return base.ChangeMember(md, aVal);
        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "ClassName") return true;
            if (md.Name == "Control") return true;
            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Only ClassName is exclusive here. Control is left to the base answer even though it has
        /// its own list.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "ClassName") return true;
            return base.IsMemberCollectionExclusive(md);
        }

        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "ClassName")
            {
                AlfaStrArray names = ms.GetAllClassNames(true, IsDesignLight, true, false);
                names.Sort();
                if (names.Count > 0)
                {
                    return new StandardValuesCollection(names);
                }
                else
                {
                    return base.GetMemberCollection(md);
                }
            }
            else if (md.Name == "Control")
            {
                // controlNames is set in the constructor, so this branch normally returns the
                // sorted names. An empty list falls back to the base.
                if (controlNames != null)
                {
                    AlfaStrArray names = controlNames;
                    if (names.Count > 0)
                    {
                        return new StandardValuesCollection(names);
                    }
                    else
                    {
                        return base.GetMemberCollection(md);
                    }
                }
                return base.GetMemberCollection(md);
            }
            return base.GetMemberCollection(md);
        }
    }
    #endregion
}
