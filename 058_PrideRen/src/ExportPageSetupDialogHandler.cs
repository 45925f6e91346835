/*
 * Drives the export page-setup dialog by copying an ExportPageSetup into the view's bound instance
 * and back again. OnEnterView fetches the setup kept in global storage for the view, fills the
 * instance, sets the margin unit labels, and shows the fit-to-page box only when that setting is
 * allowed. It also caches the model source and page size manager used by the other handlers, so it
 * must run first. The OnGetControlData handlers fill the page size and unit lists, and
 * OnMeasurementUnitChanged converts the margins when the unit changes. OnExitView writes the
 * edited values back, validates them and reports the outcome to ExportPageSetupManager.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    [AlfaClass("EditorHandler")]
    public class ExportPageSetupDialogHandler : AlfaExecutable
    {
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // Only an AlfaView exposes the bound instance and the named controls this handler
            // needs; any other view is left untouched.
            if (!(aView is AlfaView view))
            {
                return;
            }

            _ms = Cntx.ModelSource;
            _pageSizeManager = AlfaExportDocumentPageSizeManager.GetDefaultExportDocumentPageSizeManager(_ms);
            // Any failure below, including the two explicit checks, is recorded in the view's
            // error state instead of being thrown.
            try
            {
               
                
                var setup = ExportPageSetupManager.GetPageSetupFromGlobalStorage(view);
                if (setup == null)
                {
                    throw new AlfaSolutionException(Tr.Translate("Page setup data has not been found."));
                }

                var boundInst = view.BaseInstance;
                if (boundInst == null)
                {
                    throw new AlfaSolutionException(Tr.Translate("Base instance was not found."));
                }
                
                ToInstance(boundInst, setup);
                // Any unit other than Inch is labelled in centimetres, which matches how
                // ExportPageSetup converts margins.
                var unitLabel = setup.MeasurementUnit == AlfaMMCulture.MeasurmentUnits.Inch ? Tr.Translate("in") : Tr.Translate("cm");
                
                // Label controls that are not found are skipped.
                foreach (var unitLabelCtrl in EditorControlNames.MarginUnitLabels.Select(n => (AlfaControl)view.FindControlByName(n)).Where(ctrl => ctrl != null))
                {
                    unitLabelCtrl.Data = unitLabel;
                }

                var ftpCtrl = view.FindControl(EditorControlNames.FitToPageControl) as AlfaControl;
                if (ftpCtrl != null)
                {
                    ftpCtrl.Visible = ExportPageSetupManager.IsFitToPageSettingAllowed(view);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
                return;
            }
        }
        
        
        /// <summary>
        /// Applies the same labelling as OnEnterView; it is called after the unit changes.
        /// </summary>
        private static void SetUnitLabels(AlfaView aView, AlfaMMCulture.MeasurmentUnits aUnits)
        {
            var unitLabel = aUnits == AlfaMMCulture.MeasurmentUnits.Inch ? Tr.Translate("in") : Tr.Translate("cm");
            foreach (var ctrl in EditorControlNames.MarginUnitLabels.Select(n => (AlfaControl)aView.FindControlByName(n))
                         .Where(ctrl => ctrl != null))
            {
                ctrl.Data = unitLabel;
            }
        }
        
        /// <summary>
        /// These names must match the control names in the dialog's form.
        /// </summary>
        private static class EditorControlNames
        {
            internal const string PageSizeControl = "cbxPageSize";
            internal const string PageOrientationControl = "rgPageOrientation";
            internal const string TopMarginControl = "edtTopMargin";
            internal const string BottomMarginControl = "edtBottomMargin";
            internal const string LeftMarginControl = "edtLeftMargin";
            internal const string RightMarginControl = "edtRightMargin";
            internal const string FitToPageControl = "cbFitToPage";
            
            internal const string HeaderItemsControl = "clbHeaderInclude";
            internal const string FooterItemsControl = "clbFooterInclude";
            internal const string FontColorControl = "edtFontColor";
            internal const string FontSizeControl = "edtFontSize";
            
            internal static readonly string[] MarginUnitLabels = new[]
            {
                "lblUnitTopMargin", "lblUnitLeftMargin", "lblUnitBottomMargin", "lblUnitRightMargin"
            };

            internal static readonly string[] MarginControls = new[]
            {
                TopMarginControl, BottomMarginControl, LeftMarginControl, RightMarginControl
            };
        }

        /// <summary>
        /// Property names on the bound instance; ToInstance and ToExportPageSetup must use the same
        /// set so that values round-trip.
        /// </summary>
        private static class InstPropNames
        {
            internal const string PageSize = "PageSize";
            internal const string PageOrientation = "PageOrientation";
            internal const string TopMargin = "TopMargin";
            internal const string BottomMargin = "BottomMargin";
            internal const string LeftMargin = "LeftMargin";
            internal const string RightMargin = "RightMargin";
            internal const string MeasurementUnits = "MeasurementUnits";
            internal const string FitToPage = "FitToPage";
            internal const string HeaderItems = "HeaderItems";
            internal const string FooterItems = "FooterItems";
            internal const string FontColor = "FontColor";
            internal const string FontSize = "FontSize";
            

            internal static readonly string[] Margins = new[]
            {
                TopMargin, BottomMargin, LeftMargin, RightMargin
            };
        }

        /// <summary>
        /// Enums are stored as their names, and the comma-separated header and footer strings are
        /// stored as string arrays split on commas.
        /// </summary>
        private static void ToInstance(AlfaInstance anInst, ExportPageSetup aSetup)
        {
            anInst.PutValue(InstPropNames.PageSize, aSetup.PageSizeName);
            anInst.PutValue(InstPropNames.PageOrientation, aSetup.Orientation.ToString());
            anInst.PutValue(InstPropNames.TopMargin, aSetup.TopMargin); 
            anInst.PutValue(InstPropNames.BottomMargin, aSetup.BottomMargin);
            anInst.PutValue(InstPropNames.LeftMargin, aSetup.LeftMargin);
            anInst.PutValue(InstPropNames.RightMargin, aSetup.RightMargin);
            anInst.PutValue(InstPropNames.MeasurementUnits, aSetup.MeasurementUnit.ToString());
            anInst.PutValue(InstPropNames.FitToPage, aSetup.FitToPage);
            anInst.PutValue(InstPropNames.HeaderItems, new AlfaStrArray(aSetup.HeaderItems, ','));
            anInst.PutValue(InstPropNames.FooterItems, new AlfaStrArray(aSetup.FooterItems, ','));
            anInst.PutValue(InstPropNames.FontColor, aSetup.FontColor);
            anInst.PutValue(InstPropNames.FontSize, aSetup.FontSize);
        }

        /// <summary>
        /// Reverses ToInstance. Enum.Parse throws on a name that is not an enum member, and
        /// OnExitView catches that and reports it.
        /// </summary>
        private static void ToExportPageSetup(ExportPageSetup aSetup, AlfaInstance anInst)
        {
            aSetup.PageSizeName = anInst.GetStrValue(InstPropNames.PageSize).Datum;
            aSetup.Orientation = (ExportPageSetup.PageOrientation)Enum.Parse(typeof(ExportPageSetup.PageOrientation), anInst.GetStrValue(InstPropNames.PageOrientation).Datum);
            aSetup.MeasurementUnit = 
                (AlfaMMCulture.MeasurmentUnits)Enum.Parse(typeof(AlfaMMCulture.MeasurmentUnits), anInst.GetStrValue(InstPropNames.MeasurementUnits).Datum);
            // Margins are rounded to two decimals and clamped at zero: 1.234 becomes 1.23, and
            // -0.5 becomes 0.
            aSetup.LeftMargin = Math.Max((float)Math.Round(anInst.GetRealValue(InstPropNames.LeftMargin).Datum, 2), 0);
            aSetup.RightMargin = Math.Max((float)Math.Round(anInst.GetRealValue(InstPropNames.RightMargin).Datum, 2), 0);
            aSetup.TopMargin = Math.Max((float)Math.Round(anInst.GetRealValue(InstPropNames.TopMargin).Datum, 2), 0);
            aSetup.BottomMargin = Math.Max((float)Math.Round(anInst.GetRealValue(InstPropNames.BottomMargin).Datum, 2), 0);
            aSetup.FitToPage = anInst.GetBoolValue(InstPropNames.FitToPage).Datum;
            // The string arrays are joined back into comma-separated strings.
            aSetup.HeaderItems = ((AlfaValue)anInst.GetStrCValue(InstPropNames.HeaderItems)).ToStringArray().ToCommaString();
            aSetup.FooterItems = ((AlfaValue)anInst.GetStrCValue(InstPropNames.FooterItems)).ToStringArray().ToCommaString();
            aSetup.FontColor = anInst.GetStrValue(InstPropNames.FontColor).Datum;
            aSetup.FontSize = anInst.GetIntValue(InstPropNames.FontSize).Datum;
        }
        
        
        
        
        
        

        /// <summary>
        /// Set by OnEnterView; GetPageSize reads _pageSizeManager, and ValidatePageSetup passes _ms
        /// to the page size manager.
        /// </summary>
        private AlfaCore.AlfaModelSource _ms;
        
        private AlfaExportDocumentPageSizeManager _pageSizeManager;

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetPageSize(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Starts from all enabled page sizes and, when the view was opened by a presentation
            // object, keeps only the sizes that object reports as supported.
            var ps = _pageSizeManager.EnabledPageSizes.ToArray();
            if (aView.Activator is AlfaPresentationObject alfaPO)
            {
                ps = ps.Where(p => alfaPO.IsExportPageSizeSupported(p)).ToArray();
            }
            

            var psNames = new AlfaStrArray(ps.Select(ps => ps.Name).ToArray());
            var menuDs = Cntx.CreateStringDataSet(psNames, false, false, true);
            aCtrl.DataSet = menuDs;
            // Selects the entry that matches the page size already stored in the bound instance.
            var dataItemName = (((AlfaView)aView).BaseInstance.GetStrValue(InstPropNames.PageSize)).ToString();
            menuDs.Select(dataItemName, true);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetManagementUnits(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Offers every name of the measurement unit enum and selects the instance's current
            // one.
            var msNames = new AlfaStrArray(Enum.GetNames(typeof(AlfaMMCulture.MeasurmentUnits)));
            var menuDs = Cntx.CreateStringDataSet(msNames, true, false, true);
            aCtrl.DataSet = menuDs;
            var dataItemName = (((AlfaView)aView).BaseInstance.GetStrValue(InstPropNames.MeasurementUnits)).ToString();
            menuDs.Select(dataItemName, true);
        }
        
        

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(AlfaView aView, bool bRes)
        {
            // A cancelled dialog leaves the stored setup alone and reports nothing.
            if (!bRes)
            {
                return;
            }
            try
            {
                var pageSetup = ExportPageSetupManager.GetPageSetupFromGlobalStorage(aView);
                // The values are written into the setup object taken from global storage and then
                // checked; only a setup that passes is reported as accepted.
                ToExportPageSetup(pageSetup, aView.BaseInstance);
                ValidatePageSetup(pageSetup);
                ExportPageSetupManager.PassSetupDialogResult(aView, bRes);
            }
            catch (Exception ex)
            {
                // On any failure the error is shown and the dialog result is reported as false; an
                // exception from that report is logged rather than rethrown.
                aView.ErrorState.Set(ex, AppError.Error);
                try
                {
                    ExportPageSetupManager.PassSetupDialogResult(aView, false);
                }
                catch (Exception ex2)
                {
                    LogHelper.WriteError(LogSubjects.General,
                        "Unexpected exception while handling the page setup dialog result.", ex2);
                }
                return;
            }
        }
        
        
        /// <summary>
        /// Throws AlfaSolutionException when the page size name is unknown or when the margins
        /// leave too little room on the page.
        /// </summary>
        private void ValidatePageSetup(ExportPageSetup aSetup)
        {
            var pageSizeDef = AlfaExportDocumentPageSizeManager
                .GetDefaultExportDocumentPageSizeManager(_ms).FindPageSizeDefByName(aSetup.PageSizeName);
            if (pageSizeDef == null)
            {
                throw new AlfaSolutionException(Tr.Translate("Unknown page size name: '" + aSetup.PageSizeName + "'"));
            }

            var pageSize = pageSizeDef.PageSizeInLowResPoints;
            // The printable width is the page width minus both margins in low-res points; after
            // conversion it must come to at least 10 pixels, and it must be positive.
            double horizSizeInLowResPoints =  pageSize.Width - aSetup.LeftMarginInLowResPoints - aSetup.RightMarginInLowResPoints;
            if (UnitConversion.LowResPointsToPixels(horizSizeInLowResPoints) < 10)
            {
                throw new AlfaSolutionException(Tr.Translate("Available page width is too small."));
            }
            if (horizSizeInLowResPoints <= 0)
            {
                throw new AlfaSolutionException(Tr.Translate("Horizontal margins exceed the page width."));
            }
                        
            // The height is checked the same way, but the positive check comes first and the 10
            // pixel check second.
            double  vertSizeInLowResPoints = pageSize.Height - aSetup.TopMarginInLowResPoints - aSetup.BottomMarginInLowResPoints;
            if (vertSizeInLowResPoints <= 0)
            {
                throw new AlfaSolutionException(Tr.Translate("Vertical margins exceed the page height."));
            }
            if (UnitConversion.LowResPointsToPixels(vertSizeInLowResPoints) < 10)
            {
                throw new AlfaSolutionException(Tr.Translate("Available page height is too small."));
            }
        }
        
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnMeasurementUnitChanged(AlfaView aView, IAlfaControl aCtrl)
        {
            var boundInstWS = aView.BaseInstance;
            // The unit read here is treated as the newly chosen one, so margins are converted from
            // the other unit: when it is Inch, 2.54 becomes 1.00, and for any other unit 1 becomes
            // 2.54.
            var measurementUnits = 
                (AlfaMMCulture.MeasurmentUnits)Enum.Parse(typeof(AlfaMMCulture.MeasurmentUnits), (((AlfaValue)boundInstWS.GetStrValue(InstPropNames.MeasurementUnits)).ToString()));
            Func<double, double> convertFunc = measurementUnits == AlfaMMCulture.MeasurmentUnits.Inch
                                                   ? UnitConversion.CentimetersToInches
                                                   : UnitConversion.InchesToCentimeters;
            foreach (string marginAttrName in InstPropNames.Margins)
            {
                double margin = boundInstWS.GetRealValue(marginAttrName).Datum;
                // Results are rounded to two decimals, as ToExportPageSetup does.
                boundInstWS.PutValue(marginAttrName, Math.Round(convertFunc(margin), 2));
            }
            
             SetUnitLabels(aView, measurementUnits);
            
        }
    }
}
