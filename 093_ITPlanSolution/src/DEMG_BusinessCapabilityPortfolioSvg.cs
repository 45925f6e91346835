/*
 * Builds a business capability portfolio graphic for a demand group hierarchy. Init reads an
 * IndicatorFlag string from the context instance and, when it is non-empty, parses it into
 * indFlag, which CreatePortfolioObject passes to the portfolio; Init therefore has to run before
 * CreatePortfolioObject for a stored flag to take effect. GetPortfolioObjects collects the
 * architecture objects named by demands in the group tree and keeps only business functions and
 * domains.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DEMG_BusinessCapabilityPortfolioSvg : GroupObjectsPortfolioSvg
    {
        // ----------------- PROTECTED methods  ------------- 
        private IndicatorTypeFlag indFlag = IndicatorTypeFlag.Current;

        protected override void Init(AlfaPresentationBusinessGraphics anObject)
        {
            base.Init(anObject);
            string stringVal = Cntx.GetStrValue(anObject.ContextReference, "IndicatorFlag");
            if (stringVal != "")
                indFlag = CapabilityEvaluationManager.ParseIndFlag(stringVal);
        }
        protected override AlfaRefArray GetPortfolioObjects(AlfaPresentationObject anObject)
        {
            // Groups reached recursively over ConsistsOf from the base reference are matched with
            // ContainsOR against each demand's DemandGroups, using the comma-joined list.
            AlfaRefArray objectSet = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "ConsistsOf");

            AlfaSql sqlDefinition = new AlfaSql("DemandArch", "DemandArch.Object");
            sqlDefinition.Join = "INNERJOIN Demand ON Demand.REFSTR = DemandArch.Demand";
            sqlDefinition.Where = "Demand.DemandGroups ContainsOR '" + objectSet.ToCommaString() + "'";

            AlfaDataSet getObjects = Cntx.GetDataSet(sqlDefinition);
            if (getObjects == null)
                return new AlfaRefArray();

            AlfaRefArray getObjectsRef = getObjects.GetColumnRefArray("DemandArch.Object");
            // Several demands can name the same object, so duplicates are removed before
            // filtering.
            getObjectsRef.RemoveDuplications();

            int classIdBusinessFunction = Cntx.GetClassId("BusinessFunction");
            int classIdDomain = Cntx.GetClassId("Domain");

            // Iterates from the end, so RemoveAt does not shift the items still to be checked.
            for (int i = getObjectsRef.Count - 1; i >= 0; i--) {
                AlfaReference refArrayItem = getObjectsRef[i];
                if (refArrayItem.ClassId != classIdBusinessFunction && refArrayItem.ClassId != classIdDomain)
                    getObjectsRef.RemoveAt(i);
            }

            return getObjectsRef;
        }

        protected override SolutionPortfolio CreatePortfolioObject()
        {
            return new BusinessCapabilityPortfolio(Cntx, indFlag);
        }
    } // class DEMG_BusinessCapabilityPortfolioSvg

} // namespace ITPlanSolution
