/*
 * Lists categories: for a BFCategory base object it shows the ConsistsOf members, otherwise the
 * top-level categories that belong to none. Creating or adding an instance while a category is the
 * base links the item through ConsistsOf. Adding first checks that the category hierarchy would
 * not gain a loop.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BFN_CategoriesDataSet : ObjectRelationDataSet
    {
        public BFN_CategoriesDataSet() : base() {}

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
 // Cleared first so that an empty member set or an exception leaves no rows from an earlier load.
 anObject.DataSet = null;
                ReadDefinition(anObject);

                if (Cntx.GetClassName(anObject.BaseReference.ClassId) == "BFCategory")
                {
                    AlfaRefArray refs = (AlfaRefArray)Cntx.GetRefArrayValue(anObject.BaseReference, "ConsistsOf");
                    // An empty member set keeps DataSet null rather than producing an empty table.
                    if (refs.Count > 0)
                    {
                        string cols = vx.GetDataSetColumns();

                        AlfaDataSet dataSet = Cntx.GetDataSet(refs, cols, vx.SortProps);
                        vx.CreateDataSetInfo(dataSet);
                        anObject.DataSet = dataSet;
                    }
                }
                else
                {
                    string cols = vx.GetDataSetColumns();

                    AlfaSql sql = new AlfaSql("BFCategory", cols, vx.SortProps);

                    // Only roots are listed in this branch: categories whose BelongsTo is unset.
                    sql.Where = "BelongsTo IS NULL";

                    AlfaDataSet dataSet = Cntx.GetDataSet(sql);
                    vx.CreateDataSetInfo(dataSet);
                    anObject.DataSet = dataSet;
                }
            }
            catch (Exception e1)
            {
                anObject.ErrorState.Set(e1);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Under a base object of any other class, nothing is linked.
                if (Cntx.GetClassName(anObject.BaseReference.ClassId) == "BFCategory")				// dodajemy obiekt do zbioru podrzêdnego
                {
                    Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
                }
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }


        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (Cntx.GetClassName(anObject.BaseReference.ClassId) == "BFCategory")				// dodajemy obiekt do zbioru podrzêdnego
                {
  // The set holds every category reached by following BelongsTo upward from the base, that is its
  // ancestors. If the chosen category is one of them, making it a member would close a cycle: when
  // A belongs to B, adding B under A is refused.
  AlfaRefArray set = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo");		// powinien byæ zdefiniowany dla wszystkich wspieranych metamodeli
                    if (set.Contains(anInfo.Reference))
                        throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the category hierarchy. Please select a subordinate category."));

                    Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);	// dodajemy obiekt do katalogu
                    // The reset runs only after the relation is added; if the check or AddRelation
                    // throws, the catch below sets the error instead.
                    anObject.ErrorState.Error = AppError.None;		// problemy z wyœwietlaniem panela nawigacyjnego - blokada wywo³ania metody OnSetSelector
                }
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

    }
}
