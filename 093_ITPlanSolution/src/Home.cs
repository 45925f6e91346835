/*
 * Supplies data for two home-page lists. Home_Publications.OnGetData finds the USER_PUBLICATIONS
 * folder and reads optional name and date filters from the context reference. It then lists the
 * current user's documents in that folder, with author details and translated column captions;
 * GetDateSearchMode turns the chosen date mode into a comparison operator.
 * Home_SentAssignmentsDataSet lists assignments whose Creator is the current person, using the
 * Init, GetResultDataSet and FinishDataSet steps of its base, and colours target dates that fall
 * inside the user's highlighting period. Its other handlers redirect navigation, record long-term
 * rights, or delete the selection in one transaction, and each reports failures through
 * ErrorState.
 */
using System;
using System.Text;
using System.Data;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class Home_Publications : AlfaExecutable
    {
        /// <summary>
        /// The column and filter strings below spell out the table name literally, so changing this
        /// constant alone would leave them pointing at the old name.
        /// </summary>
        const string iDocumentClassName = "ALFA_IDOCUMENT";
        public Home_Publications()
        {
            
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Any failure, including a missing folder or user, is caught below and stored in
            // ErrorState; a failure before the reset further down leaves the previous DataSet
            // attached.
            try
            {
                AlfaSql sql = new AlfaSql("ALFA_IDOC_FOLDER", String.Empty);
                sql.Where = "NAME = 'USER_PUBLICATIONS'";
                AlfaDataSet publicationFolds = Cntx.GetDataSet(sql);
                if (AlfaDataSet.IsNullOrEmpty(publicationFolds))
                {
                    throw new AlfaSolutionException(SolTr.Translate("Publication folder was not found"));
                }

                // If several folders share the name, only row 0 is used.
                AlfaReference publicationFoldRef = publicationFolds[0].Reference;
                //Current User
                string strRefUser = Cntx.ModelSource.User.Reference.ToSqlString();
                // A blank reference for the current user stops the method before any document
                // query runs.
                if (string.IsNullOrWhiteSpace(strRefUser))
                {
                    throw new AlfaSolutionException(SolTr.Translate("Publication folder was not found"));
                }

                // Cleared before the query is built, so a failure in the steps below leaves no
                // earlier result attached.
                anObject.DataSet = null;

                string strName = Cntx.GetStrValue(anObject.ContextReference, "SearchMask").Trim();
                // The mask is trimmed first and then handed to the search manager; if the result
                // is empty, no name filter is added.
                strName = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(strName);

                if (strName != "")
                {
                    strName = AlfaSql.GetSqlString(strName);
                }
                
                // A date filter is added only when a date is set (not DateTime.MinValue) and the
                // mode is one of the three known captions.
                DateTime dtDate = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");
                string searchMode = GetDateSearchMode(anObject);
                
                //ALFA_IDOCUMENT
                sql = new AlfaSql(iDocumentClassName, "ALFA_IDOCUMENT.NAME,Person.FirstName, Person.Name,Person.USER_NAME,ALFA_IDOCUMENT.CREATION_DATE,ALFA_IDOCUMENT.CATEGORY", 
                    "ALFA_IDOCUMENT.NAME,Person.FirstName, Person.Name,Person.USER_NAME,ALFA_IDOCUMENT.CREATION_DATE,ALFA_IDOCUMENT.CATEGORY");
                sql.Join = "LEFTJOIN Person on Person.REFSTR = ALFA_IDOCUMENT.USER";
                if (strName != "")
                {
                    sql.Where = "ALFA_IDOCUMENT.NAME LIKE '" + strName + "'";
                }
                if ((dtDate != DateTime.MinValue) && !String.IsNullOrEmpty(searchMode))
                {
                    // Exact mode becomes a range over the whole day: for a date D it matches
                    // CREATION_DATE from midnight of D up to, but not including, midnight of D
                    // plus one day, so any time on D matches.
                    if (searchMode == " = ")
                    {
                        sql.Where += " ALFA_IDOCUMENT.CREATION_DATE>=" + AlfaSql.GetDateTimeSql(dtDate.Date, Cntx.ModelSource.DatabaseDriver) + " ";
                        sql.Where += "(AND ALFA_IDOCUMENT.CREATION_DATE<" + AlfaSql.GetDateTimeSql(dtDate.Date.AddDays(1), Cntx.ModelSource.DatabaseDriver)+ ") ";
                    }
                    else
                    {
                        // Before and After compare against GetDateSql of the date, not the
                        // date-time form used for the exact-day range.
                        sql.Where += " ALFA_IDOCUMENT.CREATION_DATE" + searchMode + AlfaSql.GetDateSql(dtDate, Cntx.ModelSource.DatabaseDriver) + " ";
                    }
                }
                
                // Whatever filter text was collected is wrapped into one prefix AND together with
                // the folder-containment and current-user terms, so those two apply even when no
                // name or date filter was given; the terms inside are separated by spaces.
                sql.Where = "(AND " + sql.Where + " ALFA_IDOCUMENT.PARENT contains " + publicationFoldRef.ToSqlString() + " ALFA_IDOCUMENT.USER=" + strRefUser + ")";

                AlfaDataSet result = Cntx.GetDataSet(sql);
                // Captions are translated and bound by the index of each selected column, all with
                // width 40.
                result.Info = new AlfaDataSetInfo();
                result.Info.CreateColInfo(SolTr.Translate("Publication Name"), result.GetColIndex("ALFA_IDOCUMENT.NAME"), 40);
                result.Info.CreateColInfo(SolTr.Translate("First Name"), result.GetColIndex("Person.FirstName"), 40);
                result.Info.CreateColInfo(SolTr.Translate("Name"), result.GetColIndex("Person.Name"), 40);
                result.Info.CreateColInfo(SolTr.Translate("User Name"), result.GetColIndex("Person.USER_NAME"), 40);
                result.Info.CreateColInfo(SolTr.Translate("Creation Date"), result.GetColIndex("ALFA_IDOCUMENT.CREATION_DATE"), 40);
                result.Info.CreateColInfo(SolTr.Translate("Publication Template Name"), result.GetColIndex("ALFA_IDOCUMENT.CATEGORY"), 40);
                anObject.DataSet = result;

                // Printing is switched off for this list's control on every successful load.
                anObject.Control.ControlDef.CanPrint = false;

            }
            catch (System.Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        /// <summary>
        /// Compares DateSrchMode case-insensitively with three captions and returns the operator
        /// padded with spaces; any other value, including empty, yields null, which OnGetData
        /// treats as no date filter. The " = " result works only as a marker, because OnGetData
        /// replaces it with a day range.
        /// </summary>
        private string GetDateSearchMode(AlfaPresentationDataSet anObject)
        {
            string creationDateMode = Cntx.GetStrValue(anObject.ContextReference, "DateSrchMode");
            string dateSrchMode;
            
            if (String.Equals(creationDateMode, "Creation Date Before", StringComparison.InvariantCultureIgnoreCase))
            {
                dateSrchMode = " < ";
            }
            else if (String.Equals(creationDateMode, "Creation Date After", StringComparison.InvariantCultureIgnoreCase))
            {
                dateSrchMode = " > ";
            }
            else if (String.Equals(creationDateMode, "Exact Creation Date", StringComparison.InvariantCultureIgnoreCase))
            {
                dateSrchMode = " = ";
            }
            else
            {
                dateSrchMode = null;
            }

            return dateSrchMode;
        }

    }
    
    /// <summary>
    /// Shows assignments the current person created; bAssignedToCol, assignShowProps and
    /// closedStatus come from the ASMT_CreatorAssignmentsDataSet base.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class Home_SentAssignmentsDataSet: ASMT_CreatorAssignmentsDataSet
    {
        public Home_SentAssignmentsDataSet()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                bool bShowClosed = Cntx.GetBoolValue(anObject.ContextReference, "ShowClosed");
                DateTime dtAfter = Cntx.GetDateTimeValue(anObject.ContextReference, "AfterDate");

                AlfaReference currentPerson = PersonManager.GetCurrentPerson(Cntx);
                // Without a current person the list stays empty and no error is reported.
                if (currentPerson.IsEmpty)
                    return;

                bAssignedToCol = true;
                Init(anObject);

                AlfaSql sql = new AlfaSql("Assignment", assignShowProps.ToCommaString(), "");
                string strWhere = String.Format("Creator Contains '{0}'", currentPerson);
                // With ShowClosed off, a row needs a status other than closedStatus or no status
                // at all. With ShowClosed on and an AfterDate, the date test is a third OR branch,
                // so open rows always appear and closed rows only when TargetDate is on or after
                // that date. With ShowClosed on and no date, every created assignment is listed.
                if (!bShowClosed)
                {
                    strWhere = @"(AND " + strWhere + @" (OR Status NOT LIKE '" + closedStatus + @"' Status IS NULL))";
                }
                else if (dtAfter != DateTime.MinValue)
                {
                    strWhere = @"(AND " + strWhere + @" (OR Status NOT LIKE '" + closedStatus + @"' Status IS NULL TargetDate >= '" + Cntx.GetDateSqlString(dtAfter) + @"'))";
                }

                sql.Where = strWhere;

                AlfaDataSet ds = Cntx.GetDataSet(sql);

                // The highlighting below works on the data set returned by GetResultDataSet, not
                // on the raw query result.
                ds = GetResultDataSet(ds);

                AssignmentUserConfigManager userConfigMgr = new AssignmentUserConfigManager(Cntx);
                AssignmentUserOptions overdueOptions = userConfigMgr.GetAssignmentOptions();

                // The limit defaults to today, and SentHighlightingPeriod days are added to it.
                // Any exception while computing it, such as a missing options object or a result
                // outside the DateTime range, keeps today. With a period of 3, an open row is
                // coloured when its TargetDate is on or before today plus three days.
                DateTime overdueLimit = DateTime.Today;
                try
                {
                    overdueLimit = DateTime.Today.AddDays(overdueOptions.SentHighlightingPeriod);
                }
                catch
                {
                }

                new AlfaDataSetRowInfo(){BgColor = Color.Bisque};

                int targetDateColIndex = ds.GetColIndex("TargetDate");
                // Rows whose status equals closedStatus, and rows without a target date
                // (MinValue), stay uncoloured; only the TargetDate cell gets the Salmon
                // background.
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds.GetString(i, "Status", false) != closedStatus)
                    {
                        DateTime targetDate = ds.GetDate(i, "TargetDate");
                        if (targetDate != DateTime.MinValue && targetDate <= overdueLimit)
                        {
                            ds[i].CreateCellInfo(targetDateColIndex, true).BgColor = Color.Salmon;
                        }
                    }
                }
                // FinishDataSet runs after the cell colouring and before the set is attached to
                // the presentation object.
                FinishDataSet(ds);

                anObject.DataSet = ds;
            }
            catch(Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        /// <summary>
        /// For every action except AuditTrail, navigation opens the instance the assignment
        /// BelongsTo instead of the assignment itself; without a BelongsTo value, the default
        /// target is kept.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "AuditTrail")
                {
                    return;
                }
                AlfaReference refSource = Cntx.GetRefValue(anInfo.Reference, "BelongsTo");
                if (refSource.IsEmpty)
                {
                    return;
                }
                AlfaInstance instContext = Cntx.GetInstance(refSource);
                anInfo.Instance = instContext;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        /// <summary>
        /// Records long-term read, edit and delete rights on the assignment before editing;
        /// ConfigureAssignment edits a temporary CntxDummy instance instead. The base OnBeforeEdit
        /// is not called.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                Cntx.ModelSource.RightsManager.RememberLongTermRights(anInfo.Reference, AccessRights.Read | AccessRights.Edit | AccessRights.Delete | AccessRights.Edit | AccessRights.Edit);
                if (anInfo.Name == "ConfigureAssignment")
                {
                    AlfaInstance dummyInstance = Cntx.CreateTmpInstance("CntxDummy");
                    anInfo.Instance = dummyInstance;
                }
            }
            catch(Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        /// <summary>
        /// Only records the same long-term rights on the reference; no deletion happens in this
        /// method.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                Cntx.ModelSource.RightsManager.RememberLongTermRights(anInfo.Reference, AccessRights.Read | AccessRights.Edit| AccessRights.Delete | AccessRights.Edit | AccessRights.Edit);
            }
            catch(Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Delete removes every selected assignment in one transaction. bCommit becomes
                // true only after the whole loop, so if any DeleteInstance throws, the finally
                // block ends the transaction without committing and the exception reaches the
                // outer catch.
                if (anInfo.Name == "Delete")
                {
                    Cntx.StartTransaction();
                    bool bCommit = false;
                    try
                    {
                        AlfaRefArray selectedAssignments = anObject.GetSelection();
                        for (int i = 0; i < selectedAssignments.Count; i++)
                        {
                            Cntx.DeleteInstance(selectedAssignments[i]);
                        }
                        bCommit = true;
                    }
                    finally
                    {
                        Cntx.EndTransaction(bCommit);
                    }
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch(Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }
    }
}
