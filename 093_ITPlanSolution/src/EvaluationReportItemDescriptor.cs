/*
 * Adds Evaluation Types and Visible grid members to the base report-query template and binds an
 * EvaluationReportItem to a property grid. The descriptor keeps the list of available evaluation
 * types handed in by its caller. It drives the collection editor for Evaluation Types: one method
 * preloads the item's current types and offers the available list, and the other turns the
 * editor's result into a new AlfaStrArray. Every other override defers to the base.
 */
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("AlfaDesignTemplate")]
    public class EvaluationReportItemTemplate : ReportQueryBaseTemplate
    {
        /// <summary>
        /// Not editable inline; changes go through the collection editor handled below.
        /// </summary>
        [AlfaDMemberAttribute("Evaluation Types", "EvaluationTypes", Group = "Common", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor)]
        public int EvaluationTypes;
        [AlfaDMemberAttribute("Visible", "Visible", Group = "Common")]
        public bool Visible;
    }

    public class EvaluationReportItemDescriptor : ReportQueryBaseDescriptor
    {
        /// <summary>
        /// Choices offered by the Evaluation Types collection editor, supplied at construction.
        /// </summary>
        private AlfaStrArray evTypeList;

        public EvaluationReportItemDescriptor(
          IAlfaPropertyGrid aGrid,
          EvaluationReportItem anObject,
          AlfaStrArray aTypeList)
          : base(aGrid, (IReportQuery)anObject, "Report Item Description", "ITPlanSolution.EvaluationReportItemTemplate,ITPlan")
        {
            evTypeList = aTypeList;
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            return base.ChangeMember(md, aVal);
        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            return base.IsMemberCollectionExclusive(md);
        }

        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(
          AlfaMemberDescriptor md)
        {
            _ = AlfaRunTimeEnv.ModelSource;
            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// For EvaluationTypes, the item's current types are appended to attrArray and evTypeList
        /// is returned as the available choices. Any other property gets an empty list.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(
          AlfaObjPropDescriptor pd,
          IList attrArray)
        {
            if (pd.Name == "EvaluationTypes")
            {
                attrArray.AddRange((IList)((EvaluationReportItem)this.baseObject).EvaluationTypes);
                return (IList)evTypeList;
            }
            return (IList)new AlfaStrArray();
        }

        /// <summary>
        /// For EvaluationTypes, the editor's result is copied into a new AlfaStrArray and returned;
        /// any other property yields null.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(
          AlfaObjPropDescriptor pd,
          IList resArray)
        {
            if (pd.Name == "EvaluationTypes")
            {
                AlfaStrArray alfaStrArray = new AlfaStrArray();
                ((IList)alfaStrArray).AddRange(resArray);
                return alfaStrArray;
            }
            return (object)null;
        }
    }
}
