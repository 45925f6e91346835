/*
 * Builds one category row per org unit in a hierarchical data set, with that unit's goals for
 * iYear as child rows. When bStrategic is false, goals hang directly under the org unit row.
 * Otherwise, the unit's strategies (including those reached through "ConsistsOf") form a middle
 * level, with goals under each strategy. The method reads the fields bStrategic, iYear,
 * goalShowProps and goalClassDef, and adds every goal it emits to countOfGoal.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class GOAL_LeadingGoalSelector : StandardObjectSelector
    {
        private AlfaReference goalRef = AlfaReference.Empty;
        private AlfaReference goalOwner = AlfaReference.Empty;
        private AlfaReference parentOrgaUnit = AlfaReference.Empty;
        private int iYear = int.MinValue;
        private bool bStrategic = false;
        private AlfaStrArray goalShowProps = new AlfaStrArray();
        private SelectorClassDef goalClassDef = null;
        /// <summary>
        /// This count grows with each CreateOrgaUnitRow call, and nothing in the shown methods
        /// resets it.
        /// </summary>
        private int countOfGoal = 0;

        public GOAL_LeadingGoalSelector() : base()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public override void OnGetSimpleDataSet(AlfaPresentationDataSet anObject)
        {

        }

        AlfaDataSetRow CreateOrgaUnitRow(AlfaDataSet resDS, AlfaReference orgaUnit)
        {
            // Org unit rows use the category style and strategy rows use the object-group style.
            // Goal rows get no explicit row info.
            AlfaDataSetRowInfo arrRowInfo = DSStyle.GetCategoryInfo(resDS);
            AlfaDataSetRowInfo arrObjectInfo = DSStyle.GetObjectGroupInfo(resDS);

            AlfaDataSetRow toAppend = resDS.AddEmptyRow();
            toAppend.Reference = orgaUnit;
            toAppend.RowInfo = arrRowInfo;

            // Goal values start at column 1 here but at column 2 in the strategic branch, so each
            // level sits one column further right. For example, with goalShowProps "Name,Status",
            // a direct goal row gets Values[1]=Name and Values[2]=Status, while a goal under a
            // strategy gets Values[2] and Values[3].
            if (!bStrategic)
            {
                AlfaRefArray arrRefs = ValueManager30.GetAllOrgaUnitGoals(Cntx, orgaUnit, false, iYear, iYear);
                AlfaDataSet arrObject = Cntx.GetDataSet(arrRefs, goalShowProps.ToCommaString(), goalClassDef.SortProperties);
                toAppend.HasChildren = (arrObject.Count > 0);
                countOfGoal += arrObject.Count;
                for (int j = 0; j < arrObject.Count; j++)
                {
                    AlfaDataSetRow toAppendChild = toAppend.CreateSubRow();
                    toAppendChild.Reference = arrObject[j].Reference;
                    for (int idx = 0; idx < goalShowProps.Count; idx++)
                    {
                        toAppendChild.Values[idx + 1] = arrObject.GetValue(j, goalShowProps[idx]);
                    }
                }
            }
            else
            {
                AlfaDataSet arrStrats = ValueManager30.CreateOrgaUnitStrategiesDataSet(Cntx, orgaUnit, iYear, "", "");
                AlfaDataTree arrTree = new AlfaDataTree();
                arrTree.AddClassEntry("Strategy", "ConsistsOf", "Name");
                // The tree walk expands the unit's strategies through "ConsistsOf", so the reload
                // below covers nested strategies too, sorted by Name.
                Cntx.GetDataTree(arrStrats.GetRowsReferences(), arrTree);
                arrStrats = Cntx.GetDataSet(arrTree.GetAllNodes().GetReferences(), "Name", "Name");

                // The org unit row is expandable only if at least one strategy was found.
                toAppend.HasChildren = (arrStrats.Count > 0);

                AlfaDataSetRow toAppendChild;
                for (int i = 0; i < arrStrats.Count; i++)
                {
                    toAppendChild = toAppend.CreateSubRow(); 
                    toAppendChild.RowInfo = arrObjectInfo;
                    toAppendChild.Reference = arrStrats[i].Reference;
                    toAppendChild.Values[1].Set(arrStrats.GetString(i, "Name"));

                    // All objects under the strategy are collected recursively, then those of the
                    // strategy's own class are dropped, so nested strategies do not appear again
                    // as goal rows.
                    AlfaRefArray arrRefs = ValueManager30.GetAllObjectsRecursive(Cntx, new AlfaRefArray(arrStrats[i].Reference));
                    arrRefs.RemoveIfClass(toAppendChild.Reference.ClassId);

                    AlfaDataSet arrObject = Cntx.GetDataSet(arrRefs, goalShowProps.ToCommaString(), goalClassDef.SortProperties);
                    toAppendChild.HasChildren = (arrObject.Count > 0);
                    countOfGoal += arrObject.Count;
                    for (int j = 0; j < arrObject.Count; j++)
                    {
                        AlfaDataSetRow toAppendChildChild = toAppendChild.CreateSubRow();
                        toAppendChildChild.Reference = arrObject[j].Reference;
                        for (int idx = 0; idx < goalShowProps.Count; idx++)
                        {
                            toAppendChildChild.Values[idx + 2] = arrObject.GetValue(j, goalShowProps[idx]);
                        }
                    }
                }
            }
            return toAppend;
        }

    }
}
