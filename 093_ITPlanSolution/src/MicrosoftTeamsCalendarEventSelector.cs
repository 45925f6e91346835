/*
 * Lets a user pick Microsoft Teams calendar events from a window of up to one week and import the
 * chosen ones as objects linked to the view's base object. OnEnterView must run first: it checks
 * that the TeamsMeeting class and an active Teams configuration exist, then sets tm and
 * anObjectRef, which later handlers use. OnGetSimpleDataSet loads the events and keeps the result
 * in lastDS. When the view is confirmed, OnExitView resolves the selection against lastDS, imports
 * each event inside a transaction, and replaces the selection with the created objects.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class MicrosoftTeamsCalendarEventSelector : AlfaExecutable
    {
        private TeamsManager tm;

        private AlfaReference anObjectRef;
        private AlfaClass TeamsMeetingClass;

        /// <summary>
        /// The data set last shown to the user, which the selection is resolved against on exit. It
        /// is null after a load error.
        /// </summary>
        private AlfaDataSet lastDS;
        /// <summary>
        /// The first presentation call only hides a toolbar button and loads no data.
        /// </summary>
        private bool bHideButtons = true;

        public MicrosoftTeamsCalendarEventSelector()
        {
        }

        #region OnEnterView
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            TeamsMeetingClass = Cntx.ModelSource.FindClassByName("TeamsMeeting");

            if (TeamsMeetingClass == null)
            {
                throw new AlfaSolutionException(SolErr.DefinitionNotFoundError, "TeamsMeeting");
            }

            tm = new TeamsManager(Cntx.ModelSource);

            if (tm.GetTeamsConfig().Teamsconfig == null || !tm.GetTeamsConfig().Teamsconfig.IsActive)
                throw new AlfaSolutionException(string.Format(SolTr.Translate("Teams integration not enabled. Please check xml object '{0}'"), "MicrosoftTeamsIntegrationConfig"));

            anObjectRef = aView.BaseReference;
        }
        #endregion

        /// <summary>
        /// Turns off the preview popup on every control that has a presentation object.
        /// </summary>
        public void OnInitComplete(IAlfaView aView)
        {
            try
            {
                AlfaControlArray allControls = ((AlfaView)aView).GetAllControls();
                for (int i = 0; i < allControls.Count; i++)
                {
                    AlfaControl alfaControl = allControls[i];
                    if (alfaControl.PresentationObject != null)
                    {
                        alfaControl.PresentationObject.ShowPreviewPopup = false;
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Hides the clipboard tool button if it exists. Any error here is swallowed so the view
        /// still opens.
        /// </summary>
        private void HideButtons(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaButton alfaButton = anObject.Buttons.FindByName("_alfaSelectorToolsClipboard");
                if (alfaButton != null)
                {
                    alfaButton.Visible = false;
                }
            }
            catch { }
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetSimpleDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (bHideButtons)
                {
                    bHideButtons = false;
                    HideButtons(anObject);
                    return;
                }

                anObject.CaptionBarString = "";

                string infoMessages = "";

                string Name = Cntx.GetStrValue(anObject.ContextReference, "Title");
                DateTime StartDate = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
                DateTime EndDate = Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");

                bool bMultiObject = Cntx.GetBoolValue(anObject.ContextReference, "MultiObject");

                // DateTime.MinValue means a date is unset. Both unset gives today through today+6.
                // Only a start gives start+6 as the end. Only an end gives end-6 as the start.
                if (StartDate == DateTime.MinValue && EndDate == DateTime.MinValue)
                {
                    StartDate = DateTime.Now.Date;
                    EndDate = StartDate.AddDays(6);
                    infoMessages = SolTr.Translate("Default date range filter (one week) has been applied.");
                }
                else if (StartDate != DateTime.MinValue && EndDate == DateTime.MinValue)
                {
                    EndDate = StartDate.AddDays(6);
                    infoMessages = SolTr.Translate("Default date range filter (one week) for 'End Date' has been applied.");
                }
                else if (StartDate == DateTime.MinValue && EndDate != DateTime.MinValue)
                {
                    StartDate = EndDate.AddDays(-6);
                    infoMessages = SolTr.Translate("Default date range filter (one week) for 'Start Date' has been applied.");
                }

                if (StartDate > EndDate)
                {
                    throw new AlfaSolutionException(SolTr.Translate("'Start Date' cannot be greater than 'End Date'."));
                }

                // The end becomes exclusive by adding one day before the range check. For example,
                // start D and end D+6 become end D+7, and D+7 < D+7 is false, so the range is
                // accepted. End D+7 becomes D+8 and is rejected. At most seven calendar days are
                // allowed.
                EndDate = EndDate.AddDays(1);
                if (StartDate.Date.AddDays(7) < EndDate.Date)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Max. Date Range is one week."));
                }
                AlfaDataSet aDS = tm.MyTeamsCalendarView_CreateDataSet(Name, StartDate, EndDate, anObjectRef, false, true, bMultiObject);
                anObject.DataSet = aDS;
                lastDS = anObject.DataSet;
                // For an empty result the caption shows zero objects, omits any default-range
                // message, and leaves MultiSelect unchanged.
                if (AlfaDataSet.IsNullOrEmpty(aDS))
                {
                    anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects loaded."), 0);
                }
                else
                {
                    anObject.MultiSelect = false;
                    // Multi-select stays off unless the view's selector info enables it.
                    if (anObject.View != null && anObject.View.SelectorInfo != null)
                    {
                        anObject.MultiSelect = anObject.View.SelectorInfo.MultiSelect;
                    }

                    anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects loaded."), aDS.Count);
                    if (!string.IsNullOrEmpty(infoMessages))
                    {
                        anObject.CaptionBarString += " " + infoMessages;
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
                anObject.CaptionBarString = e.Message;
                // Both the grid and lastDS are cleared, so confirming after an error imports
                // nothing, because CreateInstances returns an empty array for a null data set.
                anObject.DataSet = null;
                lastDS = null;
            }
        }

        #region OnExitView, logic

        [AlfaMethod("ViewHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // Cancelling, or confirming with nothing selected, leaves everything unchanged and
            // opens no transaction.
            if (!bRes) return;
            if (aView.SelectorInfo.Selection.Count == 0)
                return;

            // The transaction ends with commit only if every import succeeded. Any exception ends
            // it with commit false.
            Cntx.StartTransaction();
            bool commit = false;

            try
            {
                // The selection is copied before it is cleared, because it is refilled with the
                // newly created objects.
                AlfaRefArray toInsert = new AlfaRefArray(aView.SelectorInfo.Selection);
                aView.SelectorInfo.Selection.Clear();

                AlfaRefArray insertedObjects = new AlfaRefArray();

                AlfaRefArray insertedRefs = CreateInstances(lastDS, toInsert, aView);

                if (insertedRefs.Count > 0)
                {
                    insertedObjects.Adjoin(insertedRefs);
                }

                insertedObjects.RemoveDuplications();
                aView.SelectorInfo.Selection.Add(insertedObjects); // All existing ones will be deselected
                commit = true;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
            finally
            {
                Cntx.EndTransaction(commit);
            }
        }

        /// <summary>
        /// For each selected reference, the matching row in ds is found and the Tag of its first
        /// row is passed to TeamsManager.ImportCalendarEvent together with anObjectRef. A reference
        /// with no row throws, which aborts the whole import. Null or empty results are skipped.
        /// </summary>
        protected AlfaRefArray CreateInstances(AlfaDataSet ds, AlfaRefArray refs, IAlfaView aView, bool bCreateTmpInstances = false)
        {
            AlfaRefArray arrInserted = new AlfaRefArray();

            if (ds == null)
            {
                return new AlfaRefArray();
            }

            AlfaInstArray ToBeSaved = new AlfaInstArray();
            for (int i = 0; i < refs.Count; i++)
            {
                AlfaReference iObj = refs[i];
                var res = ds.FindRowsByReference(iObj);
                if (res == null || res.Count == 0)
                {
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Reference not found: '{0}'."), iObj));
                }

                AlfaReference newRef = tm.ImportCalendarEvent(res[0].Tag, anObjectRef);

                if (!AlfaReference.IsNullOrEmpty(newRef))
                    arrInserted.Adjoin(newRef);
            }

            return arrInserted;
        }
        #endregion

        [AlfaMethod("ViewHandler", "OnGetPreviewDataSet")]
        public virtual void OnGetPreviewDataSet(AlfaPresentationDataSet aPO, AlfaActionInfo anInfo)
        {
            try
            {
                if (aPO.DataSet == null)
                    return;

                // A preview is built only for a row present in the grid whose reference has a
                // negative instance id.
                AlfaDataSetRow r = aPO.DataSet.Rows.FindRowByReference(anInfo.Reference);
                if (r == null || r.Reference.InstanceId >= 0)
                    return;

                AlfaDataSet ds = Cntx.CreateDataSet();
                AlfaDataSetRow row = null;

                // One column is added per grid column, named by its ShowName and typed from the
                // row's value. The single row is created on the first defined value, so a row with
                // no defined values yields columns but no rows.
                for (int c = 0; c < aPO.DataSet.Info.Columns.Count; c++)
                {
                    AlfaDataSetColInfo colInfo = aPO.DataSet.Info.Columns[c];
                    string colName = colInfo.ShowName;

                    AlfaValue v = r.Values[colInfo.ColIndex];
                    if (v == null)
                    {
                        ds.AddColumn(colName, AlfaValueType.Unknown);
                    }
                    else
                    {
                        ds.AddColumn(colName, v.Type);
                        if (v.Defined())
                        {
                            if (row == null)
                                row = ds.AddEmptyRow();
                            // The value goes into the column just added, which is always the last
                            // one.
                            row[ds.Columns.Count - 1].Set(v);
                        }
                    }
                }
                anInfo.DataSet = ds;
            }
            catch (Exception e)
            {
                aPO.ErrorState.Set(e);
            }
        }
    }
}
