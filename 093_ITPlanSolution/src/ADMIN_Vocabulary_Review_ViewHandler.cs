/*
 * Builds the list of cultures for the ConfigurationCulture control: a blank first row, the culture
 * for LCID 1033, and the model's configured default culture when it differs from 1033. Each
 * culture row stores the LCID as text together with the culture's display name, and the row whose
 * LCID equals the value stored in the view context is selected.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Globalization;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ADMIN_Vocabulary_Review_ViewHandler : AlfaExecutable
    {
        public ADMIN_Vocabulary_Review_ViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetConfigurationCultures(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                int LCIDinvariant = 1033;
                int LCIDconfiguration = Cntx.ModelSource.MultiCultureManager.DefaultCulture.ConfigCulture;

                int selectedLCID = Cntx.GetIntValue(aView.ContextReference, "ConfigurationCulture");

                AlfaDataSet ds = new AlfaDataSet("Name");

                // Two empty rows are added but only the second is filled below, so row 0 stays
                // blank and the 1033 culture sits at row 1.
                ds.AddEmptyRow();
                ds.AddEmptyRow();

                CultureInfo tempCultureInfo = CultureInfo.GetCultureInfo(LCIDinvariant);
                AlfaValue cellvalue = new AlfaStrValue(tempCultureInfo.LCID.ToString(), tempCultureInfo.DisplayName);
                ds.PutValue(ds.Count - 1, "Name", cellvalue);
                if (selectedLCID == tempCultureInfo.LCID)
                {
                    ds.Select(ds.Count - 1, true);
                }

                // When the configured culture is 1033 itself it is not added twice; any other LCID
                // gets a third row, which is selected if it matches the stored value.
                if (LCIDconfiguration != LCIDinvariant)
                {
                    tempCultureInfo = CultureInfo.GetCultureInfo(LCIDconfiguration);
                    cellvalue = new AlfaStrValue(tempCultureInfo.LCID.ToString(), tempCultureInfo.DisplayName);
                    ds.AddEmptyRow();
                    ds.PutValue(ds.Count - 1, "Name", cellvalue);
                    if (selectedLCID == tempCultureInfo.LCID)
                    {
                        ds.Select(ds.Count - 1, true);
                    }
                }

                aCtrl.DataSet = ds;

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

    }
} //namespace
