/*
 * Lists the functional modules that belong to one domain and, when an instance is created from the
 * presentation, links that instance to the same domain. Both handlers use the presentation's base
 * reference as the domain.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>     Обработчик отрисовки модуля
/// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class DOM_Modules : ObjectRelationDataSet
    {
        /// <summary>     Конструктор
/// </summary>
        public DOM_Modules()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // cписок модулей, связанных с данным
                anObject.DataSet = null;
                // The data set is cleared first, so if a later step throws, the presentation is
                // left with no data and the catch block records the error.
                ReadDefinition(anObject);
                string aProps = vx.GetClassShowProps("FunctionalModule");
                string aSortProps = vx.GetClassSortProps("FunctionalModule");
                AlfaSql asql = new AlfaSql("FunctionalModule", aProps, aSortProps);
                // Selects modules whose Domain relation contains the base reference, which is
                // inserted as a quoted literal.
                asql.Where = "Domain Contains '" + anObject.BaseReference + "'";
                AlfaDataSet aDataSet = Cntx.GetDataSet(asql);
                anObject.DataSet = aDataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The new instance gets the Domain relation pointing at the base reference.
                Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }
    }
}
