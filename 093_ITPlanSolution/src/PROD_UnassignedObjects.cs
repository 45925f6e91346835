/*
 * Lists market products that belong neither to a parent product nor to a product group, and lets
 * the user attach selected ones to a product or a group. OnGetData runs the query with the class's
 * configured show and sort properties and falls back to fixed defaults. OnAddInstance adds
 * "BelongsTo" or "ProductGroups" relations for each selected row, depending on the action name.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PROD_UnassignedObjects : ObjectRelationDataSet
    {
        #region  Constructors

        public PROD_UnassignedObjects()
            : base()
        {
        }

        #endregion

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                (anObject as PageableDataSetBasedPO).DataSet = null;

                // ReadDefinition runs before the class properties and data set info are taken from
                // vx.
                ReadDefinition(anObject);

                string anShowProps = vx.GetClassShowProps("MarketProduct");
                string anSortProps = vx.GetClassSortProps("MarketProduct");
                // Without configured show properties, the sort properties are also replaced, even
                // if some were set.
                if (anShowProps == "")
                {
                    anShowProps = "Name,StartDate,EndDate,Status";
                    anSortProps = "Name";
                }
                AlfaSql anSql = new AlfaSql("MarketProduct", anShowProps, anSortProps);
                // Only products with both relations empty are returned.
                anSql.Where = "(AND BelongsTo IS NULL ProductGroups IS NULL)";
                AlfaDataSet ds = Cntx.GetDataSet(anSql);

                vx.CreateDataSetInfo(ds, null);
                // Translates the values in the data set's "Stereotype" column.
                CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");

                (anObject as PageableDataSetBasedPO).DataSet = ds;
            }
            catch (System.Exception error)
            {
                anObject.ErrorState.Set(error, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The selection of the current list holds the products to assign, and
                // anInfo.Reference is the chosen target.
                AlfaRefArray anRefArr = (anObject as PageableDataSetBasedPO).DataSet.Selection;
                switch (anInfo.Name)
                {
                    case "AssignToProduct":
                        // Everything reachable from the target through "BelongsTo" is collected;
                        // if a selected product is among them, linking it would create a cycle.
                        AlfaRefArray anAllRefArr = Cntx.GetAllObjectsRecursive(anInfo.Reference, "BelongsTo");
                        for (int i = 0; i < anRefArr.Count; i++)
                        {
                            if (anAllRefArr.Contains(anRefArr[i]))
                            {
                                // Products earlier in the selection already have their relation
                                // when this exception stops the loop.
                                throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the market product hierarchy. Please do not select a subordinate market product."));
                            }
                            Cntx.AddRelation(anRefArr[i], "BelongsTo", anInfo.Reference);
                        }
                        break;
                    case "AssignToGroup":
                        for (int i = 0; i < anRefArr.Count; i++)
                        {
                            // Group assignment needs no loop check because it does not touch the
                            // "BelongsTo" hierarchy.
                            Cntx.AddRelation(anRefArr[i], "ProductGroups", anInfo.Reference);
                        }
                        break;
                }
            }
            catch (System.Exception error)
            {
                // Errors, including the loop exception, are shown through the presentation
                // object's error state.
                anObject.ErrorState.Set(error, AppError.Error);
            }
        }
    }
}
