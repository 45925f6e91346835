/*
 * Supports the milestone-template dialog. OnEnterView creates a MilestoneManager and loads the
 * template definitions into the manager field. The template list and description handlers read
 * that field, so they rely on entry having run first. The list offers each loaded template under
 * its translated caption plus a blank entry, and the description control shows the selected
 * template's text. A separate handler fills the currency list and falls back to the base currency.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
    public class PRJ_TMPL_EditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Assigned only in OnEnterView and null until then; both template handlers dereference it.
		/// </summary>
		private MilestoneManager manager;
		
        public PRJ_TMPL_EditorHandler()
		{}

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Load the template definitions
                manager = new MilestoneManager(Cntx);
                manager.ReadXml();
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTemplateDescription(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string name = Cntx.GetStrValue(aView.BaseReference, "MilestoneTemplate");
                string desc = "";
                if (name != "")
                {
                    // An unknown name, or a template without a description, leaves desc empty.
                    MilestoneTemplate tmpl = manager.FindTemplate(name);
                    if (tmpl != null)
                        desc = tmpl.Description;
                }
                if (desc == "")
                    desc = " ";
                aCtrl.Data = desc;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTemplates(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string name = Cntx.GetStrValue(aView.BaseReference, "MilestoneTemplate");
                AlfaDataSet aDS = Cntx.CreateDataSet("Name", "Name");

                // Add items
                for (int i = 0; i < manager.Templates.Count; i++)
                {
                    // Rows are keyed by template name, and the control shows the translated
                    // caption; the key is what the Select below matches against MilestoneTemplate.
                    MilestoneTemplate tmpl = manager.Templates[i];
                    ((AlfaStrValue)aDS.AddRow(tmpl.Name)[0]).TranslatedDatum = Tr.TranslateMM(tmpl.Caption);
                }
                // A blank row is appended after the templates, so an empty MilestoneTemplate value
                // still has a row to select.
                aDS.AddRow("");

                aDS.Select(name, true);
                aCtrl.DataSet = aDS;  // Update the control
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetCurrencies(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                CurrencyManager currencyManager = new CurrencyManager(Cntx);
                AlfaReference aCurrency = Cntx.GetRefValue(aView.BaseReference, "Currency");
                // With no currency chosen, the base currency is preselected if one is defined;
                // otherwise the empty reference is passed on.
                if (aCurrency.IsEmpty && currencyManager.BaseCurrency != null)
                    aCurrency = currencyManager.BaseCurrency.Reference;

                AlfaDataSet aDataSet = currencyManager.CreateSymbolsDataSet(aCurrency);

                aCtrl.DataSet = aDataSet;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

    }
}
