/*
 * Fills two presentation lists from tracked usage data: objects the user recently viewed and
 * reports the user recently opened. OnInitObject runs first. Only when usage tracking with user
 * IDs is on, it creates the reporting manager, loads the default config once, and stores the item
 * counts, day window and ignored classes in fields. The OnGetData handlers later read those
 * fields. Each OnGetData handler asks the manager for raw rows, rebuilds them into a display
 * dataset with translated headers and hidden reference columns, and sets a caption when tracking
 * is off or nothing was found. OnBeforeNavigate uses the hidden BASEObject column of the report
 * list to move the view to a derived base object.
 */
using System;
using System.Collections.Generic;
using System.Text;

using AlfaCore;
using ObdaLix;
using QuanoLix;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Presentation handler for Recent Activities
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class USER_VisitReports_PresentationHandler : ObjectRelationDataSet
    {
        /// <summary>
        /// Triggered after the object is created.
        /// </summary>
        /// <param name="anObject"></param>
        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            try
            {
                // Tracking needs both a storage type other than None and per-user tracking. If
                // either is off, the rest of the setup is skipped and the OnGetData handlers only
                // show the error caption.
                _EnableUsageTrack = Cntx.ModelSource.Alias.TrackPresentationUsage != PresentationUsageManager.StorageTypes.None && 
                                                        Cntx.ModelSource.Alias.TrackPresentaitonUsageUserID;

                if (!_EnableUsageTrack)
                {
                    return;
                }

                _objPrtUsageMgr = new PresentationUsageReporting(Cntx.ModelSource);

                // The config is read at most once per handler instance, and later calls reuse the
                // cached object.
                if (_anDefaultPresUsageConfig == null)
                {
                    _anDefaultPresUsageConfig = new PresentationUsageConfig(Cntx);
                    _anDefaultPresUsageConfig.ReadConfig();
                }

                // Without a last-visited section there are no fallbacks, so counts and period keep
                // their -1 defaults and the ignore list stays empty.
                if (_anDefaultPresUsageConfig?.anLastVisitedReportsConfig == null)
                {
                    return;
                }

                // Read configurations for number of items and number of days
                if (Cntx.ModelSource?.User?.UserSettings != null)
                {
                    // Each user setting wins when it is positive, and zero or negative falls back
                    // to the config value. Example: MaxRecentObjects 0 with a config
                    // MaxNumberofObjects of 10 gives 10. If UserSettings is null, all three fields
                    // stay at -1.
                    _iTopObjects = Cntx.ModelSource.User.UserSettings.MaxRecentObjects;
                    if (_iTopObjects <= 0)
                    {
                        _iTopObjects = _anDefaultPresUsageConfig.anLastVisitedReportsConfig.MaxNumberofObjects;
                    }

                    _iTopReports = Cntx.ModelSource.User.UserSettings.MaxRecentReports;
                    if (_iTopReports <= 0)
                    {
                        _iTopReports = _anDefaultPresUsageConfig.anLastVisitedReportsConfig.MaxNumberofReports;
                    }

                    _iPeriodDays = Cntx.ModelSource.User.UserSettings.MaxBackDatedVisitReports;
                    if (_iPeriodDays <= 0)
                    {
                        _iPeriodDays = _anDefaultPresUsageConfig.anLastVisitedReportsConfig.MaxHistoryPeriodDays;
                    }
                }
                // This runs even when user settings are missing, and the returned list is later
                // passed to DeriveBaseReference during navigation.
                _lstIgnoreClass = _objPrtUsageMgr.SetIgnoreClasses(_anDefaultPresUsageConfig);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so fields keep whatever values were assigned
                // before the exception.
                LogHelper.WriteError(LogSubjects.Presentation, "Error in USER_VisitReports_PresentationHandler.OnInitObject " + ex.Message, ex);
                return;
            }
        }

        /// <summary>
        /// (event) OnBeforeNavigate: Triggered if you click on a link.
        /// At the moment there are no specific rules required
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public virtual void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only rows whose BASEObject cell holds a value navigate to a base object; the recent
                // objects list has no such column, so clicks there keep the default navigation.
                AlfaValue sBaseObjVal = ((AlfaPresentationDataSet)anObject).DataSet?.GetValueByRowRef(anInfo.Reference, _BaseObjRefstr);
                if (sBaseObjVal == null)
                {
                    return;
                }

                // Set to None so the click performs no further button operation. The view is
                // instead rebased on the object derived from the cell's reference text, with the
                // ignored classes passed along.
                anInfo.NextOperation = ButtonOperation.None;

                anObject.View.SetBaseReference(_objPrtUsageMgr.DeriveBaseReference(new AlfaReference(sBaseObjVal.Datum.ToString()), _lstIgnoreClass));
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Presentation, "Error in USER_VisitReports_PresentationHandler.OnBeforeNavigate " + ex.Message, ex);
                // Navigation failures are both logged and pushed into the presentation's error
                // state, unlike the OnGetData handlers, which only log.
                anObject.ErrorState.Set(ex);
                return;
            }
        }

        /// <summary>
        /// (event) OnGetData: Triggered while updating the view (Read of the objects and/or properties)
        /// </summary>
        /// <param name="anObject"></param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetDataRecentObjects(AlfaPresentationDataSet anObject)
        {
            try
            {
                // When tracking is off, no manager is created, so the handler only shows the error
                // caption and leaves the dataset untouched.
                if (!_EnableUsageTrack)
                {
                    SetPresentationCaption(anObject, true);
                    return;
                }
                // The user reference may be a viewed person rather than the logged-in user; see
                // GetUserReference.
                string sUserRef = GetUserReference(anObject.View);
                AlfaDataSet dsRecentObjects = _objPrtUsageMgr.GetRecentObjects(_iTopObjects, sUserRef, _iPeriodDays);

                anObject.DataSet = PrepareObjectsDataSet(dsRecentObjects);
                // This comes after the dataset is assigned because the caption check inspects
                // anObject.DataSet rows.
                SetPresentationCaption(anObject, false);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Presentation, "Error in USER_VisitReports_PresentationHandler.OnGetDataRecentObjects " + ex.Message, ex);
                return;
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        /// <summary>
        /// (event) OnGetData: Triggered while updating the view (Read of the objects and/or properties)
        /// </summary>
        /// <param name="anObject"></param>
        public virtual void OnGetDataRecentReports(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (!_EnableUsageTrack)
                {
                    SetPresentationCaption(anObject, true);
                    return;
                }

                // These names must match the ones PrepareReportsDataSet reads back: REFSTR, visit
                // count, visit time and BASEObject. The Datum values are the untranslated column
                // names.
                AlfaStrArray aaExtraColumns = new AlfaStrArray();
                aaExtraColumns.Add(this._RefstrCol);
                aaExtraColumns.Add(this._sVisitedCounts.Datum);
                aaExtraColumns.Add(this._sVisitedTime.Datum);
                aaExtraColumns.Add(this._BaseObjRefstr);

                string sUserRef = GetUserReference(anObject.View);
                // The argument order here is count, days, user, extra columns, which differs from
                // the order used for GetRecentObjects.
                AlfaDataSet dsRecentReports = _objPrtUsageMgr.GetRecentReports(_iTopReports, _iPeriodDays, sUserRef, aaExtraColumns);

                anObject.DataSet = PrepareReportsDataSet(dsRecentReports);
                SetPresentationCaption(anObject, false);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Presentation, "Error in USER_VisitReports_PresentationHandler.OnGetDataRecentReports " + ex.Message, ex);
                return;
            }
        }

        /// <summary>
        /// Builds the object list: an icon-decorated name column, a hidden class column and a
        /// formatted visit time. A null input yields an empty dataset with no columns. Source rows
        /// whose base-reference text comes back blank are dropped, so the result can have fewer
        /// rows than the input.
        /// </summary>
        private AlfaDataSet PrepareObjectsDataSet(AlfaDataSet dsRecentObjects)
        {
            AlfaDataSet newDS = Cntx.CreateDataSet();
            if (dsRecentObjects == null)
            {
                return newDS;
            }

            // The Datum values ('Name', 'Visited Time') are the column keys and the translated
            // strings serve only as headers. The class column is the exception: its key is itself
            // the translated word.
            newDS.AddColumn(_sBaseObjectName.Datum, AlfaValueType.String, true);
            newDS.AddColumn(_sObjectClass, AlfaValueType.String, false);
            newDS.AddColumn(_sVisitedTime.Datum, AlfaValueType.String, true);

            int iObjCol = newDS.GetColIndex(_sBaseObjectName.Datum);
            int iClassCol = newDS.GetColIndex(_sObjectClass);
            int iTimeCol = newDS.GetColIndex(_sVisitedTime.Datum);

            newDS.Info = new AlfaDataSetInfo();
            newDS.Info.CreateColInfo(_sObjectColName, iObjCol, 50);
            newDS.Info.CreateColInfo(_sObjectClass, iClassCol, 50).IsVisible = false;
            newDS.Info.CreateColInfo(_sVisitedTime.TranslatedDatum.ToString(), iTimeCol, 100);

            // Both caches are keyed by the class-and-stereotype name and filled together, which
            // lets GetDisplayIcon index dtClassIcon directly. Example: five rows of the same class
            // trigger one GetClassSettings call and one GetClassIcon call.
            Dictionary<string, AlfaClassSettings> dtClassSettings = new Dictionary<string, AlfaClassSettings>();
            Dictionary<string, string> dtClassIcon = new Dictionary<string, string>();
            for (int iRow = 0; iRow < dsRecentObjects.Rows.Count; iRow++)
            {
                AlfaReference objRef = dsRecentObjects.GetReference(iRow, _RefstrCol);
                string sObjectSteroType = Cntx.ModelSource.GetClassAndStereotypeName(objRef);

                if (!dtClassSettings.ContainsKey(sObjectSteroType))
                {
                    AlfaClassSettings objSetting = Cntx.ModelSource.Solution.GetClassSettings(sObjectSteroType);
                    dtClassSettings.Add(sObjectSteroType, objSetting);
                    dtClassIcon.Add(sObjectSteroType, Cntx.GetClassIcon(sObjectSteroType));
                }
                // A null class setting passes a null format string, and the text returned here
                // becomes the displayed name.
                var objImg = AlfaView.GetBaseRefImage(Cntx.ModelSource, objRef, dtClassSettings[sObjectSteroType]?.FormatString, "");

                if (!string.IsNullOrWhiteSpace(objImg))
                {
                    AlfaDataSetRow newRow = newDS.AddEmptyRow();
                    AlfaDataSetCellInfo cinfo = newRow.CreateCellInfo(iObjCol);

                    // The name cell is marked as an icon cell whose data is the icon chosen by
                    // GetDisplayIcon.
                    cinfo.SubType = AlfaDataSetColSubType.Icon;
                    cinfo.Data = GetDisplayIcon(dtClassSettings, dtClassIcon, objRef, sObjectSteroType);

                    newRow.Values[iObjCol].Set(objImg);
                    // 'Class' and 'LastVisited' are read by literal name from the manager's
                    // result, whereas the report list reads by Datum names.
                    newRow.Values[iClassCol].Set(dsRecentObjects.GetString(iRow, "Class"));
                    DateTime lastVisitedTime = dsRecentObjects.GetDate(iRow, "LastVisited");
                    newRow.Values[iTimeCol].Set(GetFormatedDateString(lastVisitedTime));
                    newRow.Reference = objRef;
                }
            }

            return newDS;
        }

        /// <summary>
        /// Picks an icon in order: the object's own Icon property, then the class settings Picture,
        /// then the cached class icon. Each step is tried only when the previous result is blank or
        /// whitespace.
        /// </summary>
        private string GetDisplayIcon(Dictionary<string, AlfaClassSettings> dtClassSettings, Dictionary<string, string> dtClassIcon, AlfaReference anObjectRef, string sObjectSteroType)
        {
            string sIcon = Cntx.GetStrValue(anObjectRef, "Icon");
            if (!string.IsNullOrWhiteSpace(sIcon))
            {
                return sIcon;
            }

            // Class Settings
            AlfaClassSettings objSetting = dtClassSettings.ContainsKey(sObjectSteroType) ? dtClassSettings[sObjectSteroType] : null;
            if (objSetting != null)
            {
                if (!string.IsNullOrWhiteSpace(objSetting.Picture))
                {
                    sIcon = objSetting.Picture;
                }
            }
            if (string.IsNullOrWhiteSpace(sIcon))
            {
                // The key is present when the caller filled both caches together, as
                // PrepareObjectsDataSet does; otherwise this lookup throws KeyNotFoundException.
                sIcon = dtClassIcon[sObjectSteroType];
            }

            return sIcon;
        }

        /// <summary>
        /// Builds the report list from these columns: a hidden REFSTR reference column, visible
        /// name, count and time columns, and a hidden BASEObject string column read by
        /// OnBeforeNavigate. Rows are dropped when the visit count is zero or less, or when no
        /// caption or name can be found.
        /// </summary>
        private AlfaDataSet PrepareReportsDataSet(AlfaDataSet dsRecentObjects)
        {
            AlfaDataSet newDS = Cntx.CreateDataSet();

            newDS.AddColumn(_RefstrCol, AlfaValueType.Reference, false);
            newDS.AddColumn(_sBaseObjectName.Datum, AlfaValueType.String, true);
            newDS.AddColumn(_sVisitedCounts.Datum, AlfaValueType.String, true);
            newDS.AddColumn(_sVisitedTime.Datum, AlfaValueType.String, true);
            newDS.AddColumn(_BaseObjRefstr, AlfaValueType.String, false);


            int iBOCol = newDS.GetColIndex(_sBaseObjectName.Datum);
            int iTimeCol = newDS.GetColIndex(_sVisitedTime.Datum);
            int iCountCol = newDS.GetColIndex(_sVisitedCounts.Datum);
            int iRefCol = newDS.GetColIndex(_RefstrCol);
            int iBOREFCol = newDS.GetColIndex(_BaseObjRefstr);

            newDS.Info = new AlfaDataSetInfo();
            newDS.Info.CreateColInfo(_sBaseObjectName.TranslatedDatum.ToString(), iBOCol, 50);
            newDS.Info.CreateColInfo(_sVisitedCounts.TranslatedDatum.ToString(), iCountCol, 50);
            newDS.Info.CreateColInfo(_sVisitedTime.TranslatedDatum.ToString(), iTimeCol, 100);
            newDS.Info.CreateColInfo(_RefstrCol, iRefCol, 50).IsVisible = false;
            // This column info is created with the BASEObject column index.
            newDS.Info.CreateColInfo(_BaseObjRefstr, iBOREFCol, 50).IsVisible = false;

            // Property lookups are done once on the ALFA_REPORT class. The caption property is
            // tried first and the NAME property ('Name' upper-cased) second.
            AlfaClass anAReportClass = Cntx.FindClassByName("ALFA_REPORT");
            AlfaProperty sCaptionProp = anAReportClass.GetProperty(_sCaption);
            AlfaProperty sBaseObjProperty = anAReportClass.GetProperty(_sBaseObjectName.Datum.ToUpper());

            for (int iRow = 0; iRow < dsRecentObjects.Rows.Count; iRow++)
            {
                // Example: a row with count 0 is skipped even though it was returned by the
                // manager.
                int iCount = dsRecentObjects.GetInt(iRow, _sVisitedCounts.Datum);
                if (iCount <= 0)
                {
                    continue;
                }
                AlfaReference objRef = dsRecentObjects.GetReference(iRow, _RefstrCol);
                AlfaReference objBORef = dsRecentObjects.GetReference(iRow, _BaseObjRefstr);
                
                string sBaseObjectName = Cntx.GetStrValue(objRef, sCaptionProp.TechName, true);
                // A caption of only spaces does not trigger the name fallback, and the whitespace
                // check below then discards the row.
                if (string.IsNullOrEmpty(sBaseObjectName))
                {
                    sBaseObjectName = Cntx.GetStrValue(objRef, sBaseObjProperty.TechName, true);
                }
                if (string.IsNullOrWhiteSpace(sBaseObjectName))
                {
                    continue;
                }
                AlfaDataSetRow newRow = newDS.AddEmptyRow();
                newRow.Values[iBOCol].Set(sBaseObjectName);
                DateTime lastVisitedTime = dsRecentObjects.GetDate(iRow, _sVisitedTime.Datum);
                
                newRow.Values[iTimeCol].Set(GetFormatedDateString(lastVisitedTime));
                // The count is copied as text because its column was declared as a string.
                newRow.Values[iCountCol].Set(dsRecentObjects.GetString(iRow, _sVisitedCounts.Datum));
                newRow.Reference = objRef;
                // The base-object reference is stored as a cell value so OnBeforeNavigate can read
                // it through the row reference.
                newRow.Values[iBOREFCol].Set(objBORef);
            }

            return newDS;
        }

        /// <summary>
        /// Returns the logged-in user's reference string by default. When the view's base object
        /// has class Person (case-insensitive), that person's reference is used instead, so the
        /// lists show the viewed person's history.
        /// </summary>
        private string GetUserReference(IAlfaView aView)
        {
            string sUserRef = Cntx.ModelSource.User.Reference.ToRefString();
            AlfaReference currentRef = aView.BaseReference;
            if (string.Equals(Cntx.GetClassName(currentRef.ClassId), "Person", StringComparison.OrdinalIgnoreCase))
            {
                sUserRef = currentRef.ToString();
            }
            return sUserRef;
        }

        /// <summary>
        /// With bShowError, the error text replaces any caption. Otherwise an info caption appears
        /// only for a null or empty dataset, and a filled dataset leaves the caption unchanged.
        /// </summary>
        private void SetPresentationCaption(AlfaPresentationDataSet anObject, bool bShowError)
        {
            if (bShowError)
            {
                anObject.CaptionBarString = SolTr.Translate("Enable usage tracking to show the report.");
                anObject.CaptionBarType = CaptionBarType.Error;
                return;
            }
            if (anObject.DataSet == null || anObject.DataSet.Rows.Count <= 0)
            {
                anObject.CaptionBarString = SolTr.Translate("No records for the current selection.");
                anObject.CaptionBarType = CaptionBarType.Info;
            }
        }

        /// <summary>
        /// Short date and short time follow the current culture's formats, joined by a single
        /// space.
        /// </summary>
        private string GetFormatedDateString(DateTime dtInput)
        {
            return dtInput.ToShortDateString() + " " + dtInput.ToShortTimeString();
        }

        /// <summary>
        /// Loaded lazily in OnInitObject and kept for the lifetime of the handler.
        /// </summary>
        private PresentationUsageConfig _anDefaultPresUsageConfig;
        private PresentationUsageReporting _objPrtUsageMgr;
        /// <summary>
        /// Each AlfaStrValue pairs an untranslated Datum, used as column key and lookup name, with
        /// a translated text used as header.
        /// </summary>
        private AlfaStrValue _sBaseObjectName = new AlfaStrValue("Name", SolTr.Translate("Name"));
        private string _sObjectClass = SolTr.Translate("Class");
        private string _sObjectColName = SolTr.Translate("Object");
        private AlfaStrValue _sVisitedTime = new AlfaStrValue("Visited Time", SolTr.Translate("Last Viewed"));
        private AlfaStrValue _sVisitedCounts = new AlfaStrValue("Number of Times Visited", SolTr.Translate("Number of Views"));
        /// <summary>
        /// These strings are passed to GetRecentReports and read back from its result, so they must
        /// agree with the column names it returns.
        /// </summary>
        private string _RefstrCol = "REFSTR";
        private string _BaseObjRefstr = "BASEObject";
        private string _sCaption = "CAPTION";

        /// <summary>
        /// -1 means not yet set; OnInitObject replaces these only when user settings exist.
        /// </summary>
        private int _iTopObjects = -1;
        private int _iTopReports = -1;
        private int _iPeriodDays = -1;
        private List<string> _lstIgnoreClass = new List<string>();
        /// <summary>
        /// Starts true but is reassigned first thing in OnInitObject.
        /// </summary>
        private bool _EnableUsageTrack = true;
    }
}
