/*
 * Sets which indicator-table buttons are enabled on a risk class view, after the base relation
 * data has loaded. Add and Create are enabled only while no indicator table is set. Replace and
 * ReplaceWithCreate are enabled only when one is set and no risk object exists for it.
 */
using System;

using QuanoLix;
using AlfaCore;

using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class RISKCLS_IndicatorTable : ObjectRelationDataSet
    {        
        public RISKCLS_IndicatorTable()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Base data is loaded first; only the button logic is wrapped in this handler's error
            // reporting.
            base.OnGetData(anObject);

            try
            {
                EnableButtons(anObject);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        private void EnableButtons(AlfaPresentationObject anObject)
        {
            AlfaReference indicatorTable = Cntx.GetRefValue(anObject.BaseReference, "IndicatorTable");

            bool empty = indicatorTable.IsEmpty;
            bool filledOut = false;

            // The existence check is skipped for an empty reference, which leaves filledOut false.
            if (!empty)
                filledOut = RiskManager.ExistsRiskObjectForIndiatorTable(Cntx, indicatorTable);

            AlfaButton button = null;

            button = anObject.FindButtonByName("Add");

            // Buttons that are missing from the view are ignored, here and below.
            if (button != null)
                button.Enabled = empty;

            button = anObject.FindButtonByName("Create");

            if (button != null)
                button.Enabled = empty;
            
            button = anObject.FindButtonByName("Replace");

            if (button != null)
                button.Enabled = !empty && !filledOut;

            button = anObject.FindButtonByName("ReplaceWithCreate");

            if (button != null)
                button.Enabled = !empty && !filledOut;
        }
    }
}
