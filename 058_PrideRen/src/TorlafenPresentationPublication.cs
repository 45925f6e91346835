/*
 * Lists the current user's generated documents for one report and lets the user run a publication
 * definition over either the master's selection or the base object. GetObjectData reads the owning
 * report's active publication definitions and queries ALFA_IDOCUMENT. RescanInternal wraps that
 * reload in a save and restore of the selected publication, the single-document flag and the view
 * mode. ExecuteEvent dispatches the toolbar buttons built in Init. Publish queues a request
 * through OfflinePublicationManager, and when asynchronous publication is off, the stored access
 * token is polled until the result arrives and is added as a new row.
 */
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.OfflineExecution;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Data-set presentation whose rows are documents; dataSet is replaced as a whole by
    /// GetAvailableDocuments and appended to by AddNewPublicationToDataSet.
    /// </summary>
    public class AlfaPresentationPublication : AlfaPresentationDataSet
    {
        #region Data Members

        /// <summary>
        /// Saved in run-time settings and passed unchanged to both the synchronous generator and
        /// the queued request.
        /// </summary>
        protected bool bSingleDocument;

        /// <summary>
        /// Active publication definitions of the owning report; GetObjectData refills it and Clear
        /// empties it.
        /// </summary>
        protected AlfaPublicationDefArray publications = new AlfaPublicationDefArray();
        /// <summary>
        /// Definition that Publish runs; only its Name is used, to reload a fresh definition before
        /// publishing. It is kept across rescans through run-time settings.
        /// </summary>
        protected AlfaPublicationDef selectedPublication;
        /// <summary>
        /// When true, AddNewPublicationToDataSet empties the data set before adding the new row, so
        /// only the latest publication is listed.
        /// </summary>
        protected bool bClearOnPublish;

        /// <summary>
        /// Category used both as the document query filter and as the category stored with uploaded
        /// documents; GetObjectData sets it to the owning report's name.
        /// </summary>
        protected string docCategory = "";
        /// <summary>
        /// Counts publication rows added through AddNewPublicationToDataSet.
        /// </summary>
        protected int docCounter;

        /// <summary>
        /// Backing field for the view toggle; Init reads it to set the initial check marks of the
        /// Icons and Details buttons.
        /// </summary>
        protected PublicationViewModes publicationViewMode;

        #endregion Data Members

        #region Constructor: TorlafenPresentationPublication(aView, aControl)

        public AlfaPresentationPublication(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            // No toolbar until Init builds the button tree and sets this back to true.
            this.bHasToolBar = false;
            // Icons is the default; RestoreRunTimeSettings may overwrite it after a rescan.
            this.PublicationViewMode = PublicationViewModes.Icons;
        }

        #endregion

        #region Property: SingleDocument
        /// <summary>
        /// If true the publication generator will generate PDFs PER selected Reference into (one) PDF.
        /// If false one PDF per selected Object.
        /// </summary>
        /// <value><c>true</c> if [single document]; otherwise, <c>false</c>.</value>
        public bool SingleDocument
        {
            get
            {
                return this.bSingleDocument;
            }
            set
            {
                this.bSingleDocument = value;
            }
        }
        #endregion

        #region Property: Publications
        /// <summary>
        /// Getter only: the same array instance is kept and refilled with Set, so callers holding
        /// it see later updates.
        /// </summary>
        public AlfaPublicationDefArray Publications
        {
            get
            {
                return this.publications;
            }
        }
        #endregion

        #region Property: PublicationViewMode
        /// <summary>
        /// Setting this property does not update the button check marks; SetViewType changes both.
        /// </summary>
        public PublicationViewModes PublicationViewMode
        {
            get
            {
                return this.publicationViewMode;
            }
            set
            {
                this.publicationViewMode = value;
            }
        }
        #endregion

        #region Property: DocCategory
        public string DocCategory
        {
            get
            {
                return this.docCategory;
            }
            // A value set here is overwritten on the next GetObjectData whenever the view's owner
            // tag is a report.
            set
            {
                this.docCategory = value;
            }
        }
        #endregion

        #region Property: SelectedPublication
        /// <summary>
        /// RescanInternal replaces this with the restored value, or with the first definition when
        /// none is restored and exactly one is available.
        /// </summary>
        public AlfaPublicationDef SelectedPublication
        {
            get
            {
                return this.selectedPublication;
            }
            set
            {
                this.selectedPublication = value;
            }
        }
        #endregion

        #region Property: HasZoomButton

        /// <summary>
        /// False means this presentation offers no zoom button.
        /// </summary>
        public override bool HasZoomButton
        {
            get { return false; }
        }

        #endregion

        #region Method: IsEmpty()
        public override bool IsEmpty()
        {
            // Empty only when no publication is chosen and there are no document rows; a selected
            // definition alone keeps the object non-empty.
            return this.selectedPublication == null && AlfaDataSet.IsNullOrEmpty(this.dataSet);
        }

        #endregion

        #region Method: Clear
        /// <summary>
        /// Clears this instance.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // The base class clears the data; the definition list is cleared here as well because
            // GetObjectData refills it from the report.
            this.publications.Clear();
        }
        #endregion

        #region Method: Dispose()

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion

        #region Method: GetExportFormatTypes
        /// <summary>
        /// Provides export types which may be converted to TUI
        /// </summary>
        /// <returns>List of export format types
        /// </returns>
        protected override AlfaStrArray GetExportFormatTypes()
        {
            // An empty list, so no export formats are offered.
            return new AlfaStrArray();
        }
        #endregion

        #region Method: Init()
        public override void Init()
        {
            base.Init();

            // Replaces any existing button tree; Publish, Download, Delete and View are created as
            // children of this new root.
            this.rootButton = new AlfaButton();

            AlfaButton subButton = this.rootButton.CreateChildButton();

            // Each Name is the key that ExecuteEvent switches on, so renaming a button requires
            // renaming its case label.
            subButton.Name = "Publish";
            subButton.Operation = ButtonOperation.Action;
            subButton.Caption = Tr.Translate("Publish");
            subButton.Picture = "Publish";
            subButton.ApplyTo = "BaseInstance";
            subButton.DisableInShowMode = false;

            subButton = this.rootButton.CreateChildButton();

            // Download and Delete match no case in ExecuteEvent, so their events fall through to
            // base.ExecuteEvent.
            subButton.Name = "Download";
            subButton.ApplyTo = "SingleSelection";
            subButton.Operation = ButtonOperation.DownloadFile;
            subButton.Picture = "Save";
            subButton.Caption = Tr.Translate("Download Publication");
            subButton.DisableInShowMode = false;

            subButton = this.rootButton.CreateChildButton();

            subButton.Name = "Delete";
            subButton.ApplyTo = "Selection";
            subButton.Picture = "Delete";
            subButton.Operation = ButtonOperation.Delete;
            subButton.Caption = Tr.Translate("Delete Publication");
            subButton.DisableInShowMode = false;

            subButton = this.rootButton.CreateChildButton();

            subButton.Name = "View";
            subButton.Hint = Tr.Translate("Toggle between displaying bookmarks as icons or as list");
            subButton.Picture = "View";
            subButton.Caption = Tr.Translate("View");
            subButton.DisableInShowMode = false;

            // Only the View button is also added to the object definition's button list; its two
            // children carry the view-mode actions.
            this.objDef.Buttons.Add(subButton);

            AlfaButton button2 = subButton.CreateChildButton();

            button2.Name = "Icons";
            button2.Caption = Tr.Translate("Show as Icons");
            button2.Operation = ButtonOperation.Action;
            button2.ApplyTo = "BaseInstance";
            button2.Transaction = false;
            // The check mark reflects the mode at Init time; SetViewType keeps both buttons in
            // step afterwards.
            button2.Checked = this.publicationViewMode == PublicationViewModes.Icons;
            button2.DisableInShowMode = false;

            AlfaButton button3 = subButton.CreateChildButton();

            button3.Name = "Details";
            button3.Caption = Tr.Translate("Show as List");
            button3.Operation = ButtonOperation.Action;
            button3.ApplyTo = "BaseInstance";
            button3.Transaction = false;
            button3.Checked = this.publicationViewMode == PublicationViewModes.Details;
            button3.DisableInShowMode = false;

            this.bHasToolBar = true;

            // Read on each Init. True means Publish only shows a submission message. False means
            // an access token is kept and polled.
            this.publishOffline = SolutionOptionsManager.GetOptions(this.ms.Context).AsynchronousPublication;
        }
        #endregion

        #region Method: RescanInternal
        protected override void RescanInternal()
        {
            this.Clear();

            // SaveRunTimeSettings must run before GetObjectData and RestoreRunTimeSettings after
            // it, so the user's selected publication, single-document flag and view mode survive
            // the reload.
            this.SaveRunTimeSettings();
            this.GetObjectData();
            this.RestoreRunTimeSettings();

            // Auto-selection runs after the restore: for example, one active definition with
            // nothing saved selects publications[0], while two definitions leave the selection
            // null.
            if (this.selectedPublication == null && this.publications.Count == 1)
            {
                this.selectedPublication = this.publications[0];
            }
        }
        #endregion

        #region Method: GetObjectData()
        public override bool GetObjectData()
        {
            // A scripted data handler takes over completely, and the report-based loading below is
            // skipped.
            if (this.HasHandlerMethod("OnGetPresentationData", "OnGetData"))
            {
                return base.GetObjectData();
            }

            // If there is no view, no view definition, or an owner tag that is not a report,
            // publications and rows stay as Clear left them, yet the method still returns true.
            AlfaReport report = this.view?.ViewDef?.OwnerTag as AlfaReport;
            if (report != null)
            {
                this.docCategory = report.Name;
                // Names in report.PublicationDefs are resolved to definitions; names that are not
                // found or not active are dropped.
                AlfaPublicationDefArray array = this.GetAvailablePublications(report.PublicationDefs);
                this.publications.Set(array);
                this.GetAvailableDocuments();
                // Rights are remembered after dataSet is replaced, so they cover exactly the rows
                // just loaded.
                this.RememberMasterRightsForDocuments();
            }

            return true;
        }

        #endregion

        #region Method: SaveRunTimeSettings()

        /// <summary>
        /// Saves the run time settings.
        /// </summary>
        public override void SaveRunTimeSettings()
        {
            base.SaveRunTimeSettings();

            // A fresh settings object captures the three fields and replaces whatever CoreSettings
            // the base class stored.
            PublicationRTSettings rts = new PublicationRTSettings();
            rts.SelectedPublication = this.selectedPublication;
            rts.SingleDocument = this.bSingleDocument; ;
            rts.PublicationViewMode = this.PublicationViewMode;

            this.runTimeSettings.CoreSettings = rts;

        }

        #endregion

        #region Method: RestoreRunTimeSettings()

        /// <summary>
        /// Restores the run time settings.
        /// </summary>
        public override void RestoreRunTimeSettings()
        {
            base.RestoreRunTimeSettings();

            // When nothing was saved, the current fields stay untouched.
            if (this.runTimeSettings.CoreSettings == null)
            {
                return;
            }

            // CoreSettings must be a PublicationRTSettings, as written by SaveRunTimeSettings; any
            // other type makes this cast throw.
            PublicationRTSettings rts = (PublicationRTSettings)this.runTimeSettings.CoreSettings;

            this.selectedPublication = rts.SelectedPublication;
            this.bSingleDocument = rts.SingleDocument;
            this.PublicationViewMode = rts.PublicationViewMode;
            this.runTimeSettings.Clear();
        }

        #endregion

        #region Method: GetSelection

        public override AlfaRefArray GetSelection()
        {
            // With no data set, an empty array is returned rather than null; otherwise the data
            // set's own selection array is returned.
            AlfaRefArray selection = new AlfaRefArray();
            if (this.dataSet != null)
            {
                return this.dataSet.Selection;
            }
            return selection;
        }

        public override POSelectionArray GetSelectionWithCategoryForEnablingToolbarButtons()
        {
            POSelectionArray posArray = new POSelectionArray();
            if (this.dataSet != null)
            {
                // Builds one entry per selected row. For example, a row with category "A,B" gets
                // categories A and B, and an empty category gives an entry with none.
                for (int i = 0; i < this.dataSet.Count; i++)
                {
                if (this.dataSet[i].IsSelected)
                {
                    POSelection pos = new POSelection(this.dataSet[i].Reference);
                    if (!(this.dataSet[i].Category == ""))
                    {
                        pos.Categories.Set(new AlfaStrArray(this.dataSet[i].Category, ','));
                    }
                    posArray.Add(pos);
                }
                }
            }

            return posArray;
        }

        #endregion

        #region Method: SetSelection

        public override void SetSelection(AlfaRefArray aSel)
        {
            if (this.dataSet == null)
            {
                return;
            }

            // The existing selection is cleared first, so only references in aSel end up selected.
            this.dataSet.ClearSelect();
            //Select is better method, because SelectByReference was not working well for filtered lists.
            for (int i = 0; i < aSel.Count; i++)
            {
                this.dataSet.Select(aSel[i], true);
            }

            // Raised once after every reference is selected, not once per row.
            OnSelectionCommited();
        }
        #endregion

        #region Method: GetAvailablePublications

        /// <summary>
        /// Each name is looked up through PublicationManager. For example, names A, B and C, where
        /// B is not found and C is inactive, return only A.
        /// </summary>
        private AlfaPublicationDefArray GetAvailablePublications(AlfaStrArray checkPubs)
        {
            AlfaPublicationDefArray pubs = new AlfaPublicationDefArray();

            for (int i = 0; i < checkPubs.Count; i++)
            {
                string ps = checkPubs[i];
                AlfaPublicationDef pub = ms.PublicationManager.GetPublicationDef(ms, ps);

                if (pub != null && pub.State == AlfaReport.States.Active)
                {
                    pubs.Add(pub);
                }
            }
            return pubs;
        }
        #endregion

        #region GetAvailableDocuments
        public void GetAvailableDocuments()
        {
            // Queries ALFA_IDOCUMENT with Person left-joined on the USER column to provide the
            // creator's name.
            AlfaSql sql = new AlfaSql("ALFA_IDOCUMENT", "ALFA_IDOCUMENT.SHOW_NAME, ALFA_IDOCUMENT.SIZE, ALFA_IDOCUMENT.NAME, Person.Name, ALFA_IDOCUMENT.CREATION_DATE, ALFA_IDOCUMENT.EXPIRE_DATE, ALFA_IDOCUMENT.BASEOBJ",
                                   "Person.Name, ALFA_IDOCUMENT.NAME, ALFA_IDOCUMENT.CREATION_DATE, ALFA_IDOCUMENT.EXPIRE_DATE");
            AlfaUser user = this.ms.Context.GetCurrentUser();

            sql.Join = "LEFTJOIN Person on Person.REFSTR = ALFA_IDOCUMENT.USER";

            // The clause uses prefix notation, (AND a b c). Single quotes in the category are
            // doubled so it stays one SQL literal, for example Q'3 becomes 'Q''3', and a null
            // category becomes ''.
            string whereClause = "(AND ALFA_IDOCUMENT.USER = " + user.Reference.ToSqlString() + " ALFA_IDOCUMENT.CATEGORY = '" + (this.docCategory ?? string.Empty).Replace("'", "''") + "'";
            // In selection-based mode only documents without a base object match. Otherwise
            // documents without a base object or with this BaseReference match, giving (AND user
            // cat (OR BASEOBJ IS NULL BASEOBJ = ref)).
            if (IsSelectionBased())
            {
                whereClause +=" ALFA_IDOCUMENT.BASEOBJ IS NULL";
            }
            else
            {
                whereClause += "(OR ALFA_IDOCUMENT.BASEOBJ IS NULL ALFA_IDOCUMENT.BASEOBJ = " + this.BaseReference.ToSqlString() + ")";
            }

            // Closes the AND group opened at the start of the clause.
            whereClause += ")";

            sql.Where = whereClause;

            AlfaDataSet userDocs = this.ms.GetDataSet(sql);
            // A new column-info set defines the captions of the visible columns, each with width
            // 20.
            userDocs.Info = new AlfaDataSetInfo();
            userDocs.Info.CreateColInfo(Tr.Translate("User"), userDocs.GetColIndex("Person.Name"), 20);
            userDocs.Info.CreateColInfo(Tr.Translate("Name"), userDocs.GetColIndex("ALFA_IDOCUMENT.NAME"), 20);
            userDocs.Info.CreateColInfo(Tr.Translate("Size"), userDocs.GetColIndex("ALFA_IDOCUMENT.SIZE"), 20);
            userDocs.Info.CreateColInfo(Tr.Translate("Creation Date"), userDocs.GetColIndex("ALFA_IDOCUMENT.CREATION_DATE"), 20);
            userDocs.Info.CreateColInfo(Tr.Translate("Expiration Date"), userDocs.GetColIndex("ALFA_IDOCUMENT.EXPIRE_DATE"), 20);
            // SHOW_NAME is loaded but hidden; AddNewPublicationToDataSet writes a new document's
            // display name into this column.
            userDocs.Info.CreateColInfo("tmpName", userDocs.GetColIndex("ALFA_IDOCUMENT.SHOW_NAME"), 20).IsVisible = false;

            // Outside selection mode, rows without a base object are flagged true in an added
            // Legacy boolean column that defaults to false.
            if (!this.IsSelectionBased())
            {
                int baseObjidx = userDocs.GetColIndex("ALFA_IDOCUMENT.BASEOBJ");
                userDocs.AddColumn("Legacy", AlfaValueType.Boolean, false);
                int legacyObjIdx = userDocs.GetColIndex("Legacy");
                userDocs.Info.CreateColInfo(Tr.Translate("Legacy"), legacyObjIdx, 20);

                foreach (AlfaDataSetRow newRow in userDocs.Rows)
                {
                    if (!newRow[baseObjidx].Defined())
                    {
                        newRow[legacyObjIdx].Set(true);
                    }
                }
            }

            // Replaces the whole data set, dropping any selection and any rows added since the
            // last load.
            this.dataSet = userDocs;

        }
        #endregion
        #region RememberMasterRightsForDocuments
        /// <summary>
        /// Retained saved rights for documents i.e. if user has deleted any document and refreshes the list 
        /// the user should have the rights for his/her documents
        /// GetMasterInstances will return indeed return only those saved in the database for result set
        /// </summary>
        public void RememberMasterRightsForDocuments()
        {
            if (this.dataSet == null)
            {
                return;
            }

            for (int i = 0; i < this.dataSet.Count; i++)
            {
                AlfaReference rf = this.dataSet[i].Reference;

                // One call per row; an empty data set makes no calls.
                this.ms.RightsManager.RememberLongTermRights(rf, AccessRights.Master);
            }
        }
        #endregion // RememberMasterRightsForDocuments

        #region ExecuteEvent

        public override void ExecuteEvent(PresentationEvent e)
        {
            AlfaActionInfo ai = e.ActionInfo;
            switch (ai.Name)
            {
                case "Publish":
                    // Publish always takes the queued path here. PublishDocuments returns false
                    // when a script handler ran, and the follow-up below is then skipped.
                    if (this.PublishDocuments(e, bExecuteOffline: true))
                    {
                        // With asynchronous publication on, the submission message is already on
                        // e; unless an error was recorded, the rescan is suppressed because no new
                        // row exists yet.
                        if (this.publishOffline)
                        {
                            if (this.errorState.IsError)
                            {
                                break;
                            }

                            ai.RescanAfterExecution = false;
                        }
                        else
                        {
                            e.Message = Tr.Translate("Generating publication...");
                            // AsyncOperation_Start begins the polling cycle answered by the
                            // AsyncOperationPoll case.
                            e.Type = PresentationEventType.AsyncOperation_Start;
                        }
                    }

                    break;

                case "AsyncOperationCancel":
                    // Cancel only drops the stored token; the queued request itself is not touched
                    // here.
                    _publicationEnvironment = null;
                    e.Type = PresentationEventType.AsyncOperation_Completed;
                    break;

                case "AsyncOperationPoll":
                    TryCompleteOfflinePublication(e);
                    break;

                case "Icons":
                    this.SetViewType(PublicationViewModes.Icons);
                    break;

                case "Details":
                    this.SetViewType(PublicationViewModes.Details);
                    break;

                default:
                    base.ExecuteEvent(e);
                    break;
            }
        }

        public override TimeSpan GetAsyncOperationWaitTime()
        {
            // Returns a fixed five-second wait for the async operation.
            return TimeSpan.FromSeconds(5);
        }

        private void TryCompleteOfflinePublication(PresentationEvent e)
        {
            try
            {
                // Polling without a stored token is reported as an error through the catch block
                // below.
                if (this._publicationEnvironment == null)
                {
                    throw new AlfaSolutionException(Tr.Translate("No publication is running."));
                }

                // The result is disposed when the block exits, including on the early return or a
                // throw.
                using (var result =
                    OfflinePublicationManager.TryGettingOfflineResult(this._publicationEnvironment.AccessToken, this.ModelSource))
                {
                    // Not ready: e becomes a poll event again and the token is kept for the next
                    // attempt.
                    if (result.Completion != OfflineExecutionResult.CompletionStatus.Ready)
                    {
                        e.Type = PresentationEventType.AsyncOperation_Poll;
                        return;
                    }

                    e.Type = PresentationEventType.AsyncOperation_Completed;
                    // Once ready, whether the run succeeded or failed, the event record is deleted
                    // and the token dropped, so a later poll reports that no publication is
                    // running.
                    OfflinePublicationManager.DeleteOfflineEventRecord(this._publicationEnvironment.AccessToken, this.ModelSource);
                    this._publicationEnvironment = null;
                    if (result.IsSuccessful)
                    {
                        var pubRefImage = new AlfaRefImage();
                        // The result buffer holds a reference together with its display image;
                        // these become the new row's reference and SHOW_NAME.
                        pubRefImage.GetFromBuffer(result.Result);
                        this.AddNewPublicationToDataSet(pubRefImage.Reference, pubRefImage.Image);
                    }
                    else
                    {
                        var msg = result.ErrorMessage;
                        // A failure without text still produces a message.
                        if (msg.IsEmptyOrNull())
                        {
                            msg = Tr.Translate("Unknown error occurred during the publication.");
                        }

                        throw new AlfaSolutionException(msg);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the async operation and is attached as a pending message
                // event instead of propagating.
                e.Type = PresentationEventType.AsyncOperation_Completed;
                PresentationEvent eventError = new PresentationEvent
                {
                    Type = PresentationEventType.SolutionMessage_Show,
                    EventMessage = new EventMessage(ex),
                    Sender = this,
                    SenderId = this.Id
                };

                e.PendingEvent = eventError;
            }
        }

        #endregion

        #region Method: SetViewType

        public void SetViewType(PublicationViewModes aType)
        {
            this.publicationViewMode = aType;

            // Both buttons are looked up by name on every call, and they exist only after Init has
            // created them.
            AlfaButton icons = this.FindButtonByName("Icons");
            AlfaButton details = this.FindButtonByName("Details");

            // For the two defined modes, exactly one of the buttons ends up checked.
            icons.Checked = this.publicationViewMode == PublicationViewModes.Icons;
            details.Checked = this.publicationViewMode == PublicationViewModes.Details;
        }

        #endregion

        #region Method: PublishDocuments()
        public bool PublishDocuments(PresentationEvent e, bool bExecuteOffline = false)
        {
            // A script OnExecuteAction handler replaces built-in publishing entirely; returning
            // false tells ExecuteEvent to set no async state.
            if (this.HasHandlerMethod(AlfaPresentationObject.ONEXECUTEACTION_METHOD_TYPE, AlfaPresentationObject.ONEXECUTEACTION_METHOD_TYPE))
            {
                AlfaActionInfo actInfo = new AlfaActionInfo("Publish", ButtonOperation.Action);
                this.ExecuteActionEvent(AlfaPresentationObject.ONEXECUTEACTION_METHOD_TYPE, actInfo);

                return false;
            }

            // Checks run in order: a selected definition, then input objects, then a fresh lookup
            // by name. Each failure throws.
            if (this.selectedPublication == null)
            {
                throw new AlfaSolutionException(Tr.Translate("Publication definition not selected"));
            }

            AlfaRefArray pubRefs = this.GetPublishingObjects();
            if (pubRefs.Count == 0)
            {
                throw new AlfaSolutionException(Tr.Translate("Selected publication(s) require selection of objects as input."));
            }

            // The definition is reloaded by name so a definition no longer available is caught;
            // the stored object's other data is not used.
            AlfaPublicationDef pubDef = this.ms.PublicationManager.GetPublicationDef(this.ms, this.selectedPublication.Name);
            if (pubDef == null)
            {
                throw new PrideRenException(string.Format(Tr.Translate("Publication definition {0} has not been found."), this.selectedPublication));
            }

            if (!bExecuteOffline)
            {
                // Synchronous path: the document is generated, uploaded and added as a row now,
                // and false is returned so no async handling follows.
                this.PublishDocumentsCore(pubDef, pubRefs);

                return false;
            }

            // Polling mode allows one running request per presentation object; asynchronous mode
            // keeps no token, so it has no such limit.
            if (!this.publishOffline && this._publicationEnvironment != null)
            {
                throw new AlfaSolutionException(Tr.Translate("Another publication is running for the selected presentation object."));
            }

            string docCategoryPublication = this.docCategory;
            if (docCategoryPublication.IsEmptyOrNull())
            {
                // Falls back to the owning report's name, then to an empty string, so the request
                // never gets a null category.
                docCategoryPublication = (this.view?.ViewDef?.OwnerTag as AlfaReport)?.Name ?? string.Empty;
            }

            // For example, caption Q gives "The publication Q"; with one input object, " for
            // <class caption> <instance image>" is appended, with empty parts skipped.
            var eventText = string.Format(Tr.Translate("The publication {0}"), pubDef.Caption).TrimEnd();
            if (pubRefs.Count == 1)
            {
                //Show additional info about refer
                var pubRef = pubRefs[0];
                if (!AlfaReference.IsNullOrEmpty(pubRef))
                {
                    var dataClassName = CommonUtil.GetClassTrCaption(this.ms.Context, pubRef);
                    var refAsString = this.ms.Context.GetInstanceImage(pubRef);
                    var addInfoArr = new string[] { Tr.Translate("for"), dataClassName, refAsString };

                    var addInfo = String.Join(" ", addInfoArr.Where(s => s.HasContent()));

                    if (!String.IsNullOrWhiteSpace(addInfo))
                    {
                        eventText = eventText + " " + addInfo;
                    }
                }
            }

            // Queues the request and returns its event name, which serves as the access token for
            // polling.
            var eventName = OfflinePublicationManager.QueuePublicationGenerationRequest(eventText, this.ModelSource,
                pubDef, pubRefs, bSingleDocument, docCategoryPublication, this.IsSelectionBased());

            if (!this.publishOffline)
            {
                this._publicationEnvironment = new OfflinePublicationEnvironment(eventName);
            }
            else
            {
                e.Type = PresentationEventType.Message_Show;

                string eventSubmittedMessage = string.Format(Tr.Translate("{0} has been submitted for asynchronous execution. You will receive an event feedback message upon completion."), eventText);
                e.EventMessage = new EventMessage(eventSubmittedMessage, MessageType.Info, MessageBoxButtons.OK);
                // The text is also stored in errorState, which ExecuteEvent checks before
                // suppressing the rescan.
                this.errorState.SetInfo(eventSubmittedMessage);
            }

            return true;
        }
        #endregion

        #region Method: PublishDocumentsCore()
        private void PublishDocumentsCore(AlfaPublicationDef aDef, AlfaRefArray refs)
        {
            AlfaReference pubRef = AlfaReference.Empty;
            string showDocName = string.Empty;

            using (AlfaPublicationGenerator apg = new AlfaPublicationGenerator(this.ms))
            {
                // The generator writes a zip file to a physical path; it is uploaded as a document
                // and then deleted.
                string zipFileName = apg.GeneratePublication(aDef, refs, this.bSingleDocument).PhysicalFilePath;
                string fileName;

                // The zip name comes from the single reference or from the whole array; the same
                // text serves as both file name and display name.
                if (refs.Count == 1)
                {
                    showDocName = apg.GetPublicationZipFileName(aDef, refs[0]);
                }
                else
                {
                    showDocName = apg.GetPublicationZipFileName(aDef, refs);
                }

                fileName = showDocName;

                // Uploaded under this object's docCategory, so GetAvailableDocuments can list it
                // on a later rescan, subject to the user and base-object filters.
                pubRef = apg.UploadPublication(zipFileName, fileName, showDocName, this.docCategory, null, null);

                //ReSharper disable once AssignNullToNotNullAttribute
                File.Delete(zipFileName);
            }

            // Added after the generator is disposed, using the reference returned by the upload.
            AddNewPublicationToDataSet(pubRef, showDocName);
        }

        private void AddNewPublicationToDataSet(AlfaReference aDocRef, string aDocShowName)
        {
            var de = this.dataSet;
            if (de == null)
            {
                // With no data set yet, a minimal one with a NAME column is created and kept.
                de = this.ms.Context.CreateDataSet();
                de.AddColumn("NAME", AlfaValueType.String);
                this.dataSet = de;
            }

            if (this.bClearOnPublish)
            {
                de.Clear();
            }

            var newRow = de.AddEmptyRow();
            this.docCounter++;
            newRow.Reference = aDocRef;

            // Rows added here get the category Document, which
            // GetSelectionWithCategoryForEnablingToolbarButtons passes on.
            newRow.Category = "Document";

            de.SetValue(newRow, "ALFA_IDOCUMENT.SHOW_NAME", aDocShowName);
        }
        #endregion

        #region Method: GetPublishingObjects

        protected AlfaRefArray GetPublishingObjects()
        {
            AlfaRefArray pubRefs = new AlfaRefArray();

            if (this.IsSelectionBased())
            {
                // Only the first master is used; its selection may be empty, and PublishDocuments
                // rejects that.
                pubRefs = this.control.Masters[0].PresentationObject.GetSelection();
            }
            else
            {
                pubRefs.Add(this.BaseReference);
            }

            return pubRefs;
        }
        #endregion

        #region Method: IsSelectionBased

        private bool IsSelectionBased()
        {
            // Selection-based mode needs a control with at least one master that has a
            // presentation object; this choice drives both the document filter and the publishing
            // input.
            return this.control != null && this.control.Masters.Count > 0 && this.control.Masters[0].PresentationObject != null;
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether to generate publications asynchronously or not.
        /// </summary>
        /// <remarks>
        /// Set within Init, based on the solution options when first initializing the class.
        /// </remarks>
        private bool publishOffline;
        /// <summary>
        /// Holds the access token of the one polled request; null means none is running.
        /// </summary>
        private OfflinePublicationEnvironment _publicationEnvironment;
        protected const string dtFormatter = "yyyyMMdd_HHmmssffff";

        public enum PublicationViewModes
        {
            /// <summary>
            /// Icons is the default set in the constructor.
            /// </summary>
            Icons = 0,
            Details = 1
        }

        private class OfflinePublicationEnvironment
        {
            internal readonly string AccessToken;
            internal OfflinePublicationEnvironment(string anAccessToken)
            {
                this.AccessToken = anAccessToken;
            }
        }
    }
}
