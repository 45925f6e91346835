/*
 * Holds one feedback bot manager for the current user and, for feedback sent from the web, can
 * attach a JPEG snapshot of a view to each feedback item. Create builds a runtime view with a
 * single FeedbackBot presentation control and wires this client to it. Init, InitOnlyForHelpBot
 * and Refresh each set or replace the shared bot field, and two flags record which initialization
 * already ran. The snapshot path goes from AttachCurrentViewImageToFeedback to
 * AttachImagetoFeedback, then CreateSnapshot, GetSnapshotFolder and UploadFile; new instances are
 * gathered in one array and inserted in a batch before relations and binary data are written.
 * CurrentView, BaseInstance and the Current* properties are set by callers and only read here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QuanoLix;

#pragma warning disable IDE1006 // Naming Styles

namespace PrideRen
{
    namespace FeedbackBot
    {
        /// <summary>
        /// The bot field holds at most one manager at a time, and every method that uses it reads
        /// the same field; the two flags stop Init and InitOnlyForHelpBot from running their bodies
        /// more than once.
        /// </summary>
        public class FeedbackBotClient : AlfaPresentationObject
        {
            /// <summary>
            /// Used both as this object's Id in the constructor and as the control name in Create,
            /// so the two always match.
            /// </summary>
            public const string CtrlId = "_help_bot_popup";
            public const string ActionButtonName = "_help_bot_popup";

#pragma warning restore IDE1006 // Naming Styles
            /// <summary>
            /// Format string with a single placeholder, filled by UploadFile; a class prefix "FB"
            /// and instance id 42 give "Feedback User Context [FB-42]".
            /// </summary>
            public static string FeedbackAttachmentFileName = "Feedback User Context [{0}]";
           
            /// <summary>
            /// History filled by the Conversations getter; it only ever grows.
            /// </summary>
            private List<AlfaCore.IFeedbackConversation> conversations = new List<AlfaCore.IFeedbackConversation>();
            private AlfaCore.IFeedbackBot bot;
            /// <summary>
            /// Set by Init before the manager is created, so a failed or inactive creation is not
            /// retried by a later Init call.
            /// </summary>
            private bool bHasBeenInitialized;
            /// <summary>
            /// Set by InitOnlyForHelpBot, and by Init when an active manager was created.
            /// </summary>
            private bool bHasBeenInitializedForHelpBot;
            private QuanoLix.AlfaReference baseObjectReference;
            /// <summary>
            /// Read by ExecuteCommand to copy reference, class name and stereotype into the new
            /// feedback item.
            /// </summary>
            public AlfaCore.AlfaInstance BaseInstance;
            /// <summary>
            /// The view that is rendered into the snapshot; it can differ from View, whose name
            /// only goes into the temp file name.
            /// </summary>
            public AlfaView CurrentView;

            private string currentObject = "";
            private string currentObjectCaption = "";
            private string currentLink = "";
            private string currentFunctionName = "";

            /// <summary>
            /// Evaluates the Feedback Bot Object.
            /// </summary>
            /// <param name="aView"></param>
            /// <param name="aControl"></param>
            public FeedbackBotClient(AlfaView aView, AlfaControl aControl)
               : base(aView, aControl)
            {
               Id = CtrlId;
            }

            /// <summary>
            /// Disposes the Feedback Bot object.
            /// </summary>
            public override void Dispose()
            {
               base.Dispose();
            }

            /// <summary>
            /// Attaches snapshot to feedback items or conversation.
            /// </summary>
            /// <param name="feedbackRefs"></param>
            public void AttachCurrentViewImageToFeedback(AlfaCore.AlfaRefArray feedbackRefs)
            {
                // Every failure on this path is logged and swallowed, so the caller never sees an
                // exception from attaching a snapshot.
                try
                {
                    if (feedbackRefs == null || feedbackRefs.Count == 0)
                        return;

                    if (FeedbackBotManager == null)
                        return;

                    if (CurrentView == null)
                        return;

                    string destinationFolder = "";
                    // Only the first reference's TYPE picks the attachment folder, and that folder
                    // is used for every reference in the array.
                    AlfaCore.AlfaInstance ins = ms.GetInstance(feedbackRefs[0]);
                    // Compares the stored string with the enum member name; any other value,
                    // including an empty one, falls back to the contact-us folder.
                    if (ms.Context.GetStrValue(ins.Reference, "TYPE") == AlfaCore.FeedbackItemBase.AlfaFeedbackType.SpecificFeedback.ToString())
                    {
                        destinationFolder = FeedbackBotManager.RestClient.FeedbackInfo.SpecificFeedbackPage.AttachmentsFolder;
                    }
                    else
                    {
                        destinationFolder = FeedbackBotManager.RestClient.FeedbackInfo.ContactUsPage.AttachmentsFolder;
                    }

                    // An empty configured folder means snapshots are not wanted for this feedback
                    // type, so nothing is created.
                    if (string.IsNullOrEmpty(destinationFolder))
                        return;

                    // The allowed-extension list is checked with a dummy name, because the
                    // snapshot is always saved as JPEG.
                    if (!AlfaCore.DownloadManager.GetFileExtensionList(ms).IsExtensionAllowed("tmp.jpeg"))
                        return;

                    // GetImageForFeedback returns null on any failure; the using block disposes
                    // the image once all references are handled.
                    using (var img = GetImageForFeedback())
                    {
                        if (img != null)
                        {
                            AttachImagetoFeedback(img, feedbackRefs, destinationFolder);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Error, string.Format(AlfaCore.Tr.Translate("Cannot attach image to feedback: {0}"), ex.Message));
                }
            }

            /// <summary>
            /// Gets the feedback bot manager.
            /// </summary>
            public AlfaCore.FeedbackBotManager FeedbackBotManager
            {
                // Direct cast: a null bot gives null, but a non-null bot of another IFeedbackBot
                // type would throw InvalidCastException.
                get { return (AlfaCore.FeedbackBotManager)bot; }
            }

            public string CurrentObject
            {
               get { return currentObject; }
               set { currentObject = value; }
            }

            public string CurrentObjectCaption
            {
               get { return currentObjectCaption; }
               set { currentObjectCaption = value; }
            }

            public string CurrentLink
            {
               get { return currentLink; }
               set { currentLink = value; }
            }

            public string CurrentFunctionName
            {
               get { return currentFunctionName; }
               set { currentFunctionName = value; }
            }

            public QuanoLix.AlfaReference BaseObjectReference
            {
                get { return baseObjectReference; }
                set { baseObjectReference = value; }
            }
      
            /// <summary>
            /// New instances go into arrInstsToInsert for a single batch insert, and docsToLink
            /// maps each feedback reference to its uploaded document; both are used in the finally
            /// block.
            /// </summary>
            private void AttachImagetoFeedback(Image anImage, AlfaCore.AlfaRefArray feedbackInstances, string folder)
            {
                AlfaCore.AlfaInstArray arrInstsToInsert = new AlfaCore.AlfaInstArray();
                Dictionary<QuanoLix.AlfaReference, QuanoLix.AlfaReference> docsToLink = new Dictionary<QuanoLix.AlfaReference, QuanoLix.AlfaReference>();
                string fileName = "";
                try
                {

                    // The GUID makes the temp name unique; the same file is reused for every
                    // reference and read again later for the binary upload.
                    fileName = AlfaCore.AlfaRunTimeEnv.GetTmpPhysFileName("FeedbackSnapshot_" + View.Name + "_" + QuanoLix.AlfaGuid.New() + ".jpeg");
                    // Saved once, before the loop, so every document gets the same image.
                    anImage.Save(fileName, ImageFormat.Jpeg);


                    for (int i = 0; i < feedbackInstances.Count; i++)
                    {
                        // Each reference gets its own document and attachment instance, and the
                        // folder lookup is repeated for each one.
                        AlfaCore.DocNodeInfo uploadedFile = CreateSnapshot(feedbackInstances[i], fileName, arrInstsToInsert, folder);
                        if (uploadedFile is object && !QuanoLix.AlfaReference.IsNullOrEmpty(uploadedFile.Reference))
                        {
                            // When a reference appears twice, only its first uploaded document is
                            // linked, though the second upload's instances stay in the batch.
                            if (!docsToLink.ContainsKey(feedbackInstances[i]))
                            {
                                docsToLink.Add(feedbackInstances[i], uploadedFile.Reference);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // On any failure the pending instances are dropped. The finally block below
                    // still runs, so it inserts nothing and links nothing.
                    arrInstsToInsert.Clear();
                    docsToLink.Clear();
                }
                finally
                {
                    // Runs on success and after the catch; the batch is inserted before the
                    // relation rows and binary uploads below, which refer to the newly created
                    // document references.
                    ms.InsertInstancesIntoDatabase(arrInstsToInsert);
                    arrInstsToInsert.Clear();
                    if (docsToLink.Count > 0)
                    {
                        foreach (KeyValuePair<QuanoLix.AlfaReference, QuanoLix.AlfaReference> kvp in docsToLink)
                        {
                            if (!QuanoLix.AlfaReference.IsNullOrEmpty(kvp.Key) && !QuanoLix.AlfaReference.IsNullOrEmpty(kvp.Value))
                            {
                                // Adds a RELATIONS row from the feedback object to the document
                                // under the 'Documents' property, with single quotes doubled
                                // inside both literals.
                                string cmd = $"INSERT INTO RELATIONS (FROMREF,PROPERTY,TOREF,INTEGRITYP) VALUES ('{kvp.Key.ToString().Replace("'", "''")}','Documents','{kvp.Value.ToString().Replace("'", "''")}',0)";
                                ms.ExecuteNativeSqlDirect(cmd);
                            }
                        }

                        // One variable is reused for each document's stream, and it is disposed in
                        // the inner finally after each upload.
                        FileStream stream = null;
                        foreach (KeyValuePair<QuanoLix.AlfaReference, QuanoLix.AlfaReference> kvp in docsToLink)
                        {
                            var docRef = kvp.Value;
                            try
                            {
                                // The document is read back from the database, which is why the
                                // batch insert above must come first.
                                var docIns = ms.GetInstance(docRef);
                                if (docIns is object)
                                {
                                    if (docIns.Reference is object)
                                    {
                                        // The temp JPEG is opened again for each document, so
                                        // every document gets the full file contents.
                                        stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);

                                        // The document's BINDATA value gives the file name passed
                                        // to the binary data descriptor.
                                        var fileName2 = ms.Context.GetStrValue(docIns, "BINDATA");
                                        AlfaCore.IDocBinData docBinData = new AlfaCore.IDocBinData(docIns.Reference, "", fileName2);
                                        ms.UploadBindata(docBinData, stream, true);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one document is logged, and the loop goes on with
                                // the remaining documents.
                                LogHelper.WriteDebug(LogSubjects.Error, string.Format(AlfaCore.Tr.Translate("Cannot attach image to feedback: {0}"), ex.Message));
                            }
                            finally
                            {
                                if (stream is object)
                                {
                                    stream.Dispose();
                                }
                            }
                        }
                    }
                   // Best-effort removal of the temp file; if no file name was produced,
                   // File.Exists returns false and nothing happens.
                   try
                   {
                        if (System.IO.File.Exists(fileName))
                        {
                            System.IO.File.Delete(fileName);
                        }
                    }
                   catch (Exception) { }
                }
            }

            /// <summary>
            /// Resolves the attachment folder, then uploads the file as a document of type
            /// "Snapshot" linked to the given object.
            /// </summary>
            private AlfaCore.DocNodeInfo CreateSnapshot(QuanoLix.AlfaReference anObj, string aFileName, AlfaCore.AlfaInstArray insts, string folder)
            {
                AlfaCore.DocNodeInfo snapshotFolder = GetSnapshotFolder(insts, folder);
                AlfaCore.DocNodeInfo uploadedFile = UploadFile(anObj, "Snapshot", aFileName, snapshotFolder, insts);

                return uploadedFile;
            }

            /// <summary>
            /// Uploads the file, names the document after the owning object, and adds an
            /// ALFA_DOC_ATTACHMENT instance that links the object, the document and the document
            /// type.
            /// </summary>
            private AlfaCore.DocNodeInfo UploadFile(QuanoLix.AlfaReference anObj, string aDocType, string aFileName, AlfaCore.DocNodeInfo aFolder, AlfaCore.AlfaInstArray insts)
            {
                AlfaCore.DocNodeInfo uploadedFile = null;
                // A null upload result is rejected before the display name is written.
                AlfaCore.AlfaClass cls = ms.FindClassById(anObj.ClassId);
                uploadedFile = ms.DocManager.UploadDocument(aFolder, aFileName, insts, null, null, null);
                if (uploadedFile is null || uploadedFile.Reference is null)
                {
                    throw new AlfaSolutionException(AlfaCore.Tr.Translate("The document cannot be uploaded to the Internal Document Selector."));
                }
                // The new document instance is read back from insts rather than from the database,
                // since nothing in insts is inserted until the caller's finally block.
                AlfaCore.AlfaInstance docFile = insts.Find(uploadedFile.Reference);
                string s = FeedbackAttachmentFileName;
                string prefix = cls.IDPrefix;
                string hyphen = "-";
                int n = anObj.InstanceId;
                // Display name of the document, such as "Feedback User Context [FB-42]".
                string s1 = string.Format(s, prefix + hyphen + n.ToString());
                docFile.PutValue("DISPLAY_NAME", s1);

                // The attachment instance is only added to insts here; it reaches the database
                // with the caller's batch insert.
                AlfaCore.AlfaInstance attachmentIns = ms.Context.CreateInstance("ALFA_DOC_ATTACHMENT");
                string s2 = FeedbackAttachmentFileName;
                string prefix2 = cls.IDPrefix;
                string hyphen2 = "-";
                n = anObj.InstanceId;
                // Built the same way as the display name, so the attachment and the document carry
                // the same name.
                string attachmentName = string.Format(s2, prefix2 + hyphen2 + n.ToString());
                attachmentIns.PutValue("NAME", attachmentName);
                attachmentIns.PutValue("TYPE", aDocType);
                attachmentIns.PutValue("OBJECT", anObj);
                attachmentIns.PutValue("DOCUMENT", uploadedFile.Reference);
                insts.Add(attachmentIns);
                return uploadedFile;
            }

            /// <summary>
            /// Walks a backslash-separated path from the root, finding or creating each folder. For
            /// "IDOC:\Feedback\Snapshots" it skips "IDOC:", finds or creates "Feedback" under the
            /// root, then "Snapshots" under it, and actualPath becomes "Feedback\Snapshots".
            /// </summary>
            private AlfaCore.DocNodeInfo GetSnapshotFolder(AlfaCore.AlfaInstArray insts, string folder)
            {
                QuanoLix.AlfaStrArray folders = new QuanoLix.AlfaStrArray(folder, "\\");

                // Throws when the path has no segments; AttachImagetoFeedback catches this and
                // drops every pending instance.
                if (folders.Count == 0)
                {
                    throw new AlfaSolutionException(string.Format(AlfaCore.Tr.Translate("The '{0}' folder does not exist in the Internal Document Selector."), folder));
                }

                string actualPath = "";
                // Null means the root, so the first lookup searches top-level folders.
                AlfaCore.DocNodeInfo currentFolder = null;

                for (int i = 0; i < folders.Count; i++)
                {
                    string aFolderName = folders[i];

                    // The IDOC: marker is matched without regard to case and adds neither a path
                    // segment nor a folder.
                    if (aFolderName.Equals("IDOC:", StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(actualPath))
                        {
                            actualPath += @"\";
                        }
                        actualPath += aFolderName;
                    }

                    var subFolder = ms.DocManager.FindFolderByName(currentFolder, aFolderName);
                    if (subFolder is null)
                    {
                        // Created folders are added to insts and inserted together with the
                        // documents in the caller's batch.
                        currentFolder = ms.DocManager.CreateFolder(currentFolder, aFolderName, insts);
                    }
                    else
                    {
                        currentFolder = subFolder;
                    }

                    if (currentFolder is null)
                    {
                        // The message shows the path up to and including the segment that failed.
                        throw new AlfaSolutionException(string.Format(AlfaCore.Tr.Translate("The '{0}' folder does not exist in the Internal Document Selector."), actualPath));
                    }
                }
                // When every segment is the IDOC: marker, currentFolder is never assigned and null
                // is returned.
                return currentFolder;
            }

            /// <summary>
            /// Renders CurrentView at its base reference; a missing view or any rendering exception
            /// gives null, and the caller then skips the attachment.
            /// </summary>
            private Image GetImageForFeedback()
            {
                Image img = null;
                try
                {
                    var pres = CurrentView;
                    if (pres is object)
                    {
                        QuanoLix.AlfaReference evalRef = CurrentView.BaseReference;
                        img = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(pres, evalRef, null);
                    }
                }
                catch (Exception)
                {
                    img = null;
                }

                return img;
            }

            /// <summary>
            /// Gets if the Feedback Bot is initialized.
            /// </summary>
            public bool IsInitialized
            {
                // Needs Init to have run as well as a bot; a manager created only by
                // InitOnlyForHelpBot leaves this false.
                get { return bot != null && bHasBeenInitialized; }
            }

            /// <summary>
            /// Gets the Feedback Bot general email.
            /// </summary>
            public string GeneralEmail
            {
                // Null when there is no bot; otherwise the same direct cast as FeedbackBotManager.
                get { return bot is null ? null : ((AlfaCore.FeedbackBotManager)bot).GeneralEmail(); }
            }

            /// <summary>
            /// Gets if the Feedback Bot is initialized for the Help Bot.
            /// </summary>
            public bool IsInitializedForHelpBot
            {
                // True after Init created an active manager, or after InitOnlyForHelpBot ran and a
                // bot exists.
                get { return bot != null && bHasBeenInitializedForHelpBot; }
            }

            /// <summary>
            /// Checks if the 'FAQ' bot can be shown.
            /// </summary>
            /// <param name="ms"></param>
            /// <returns></returns>
            public bool CanShowFAQBot(AlfaCore.AlfaModelSource ms)
            {
                if (ms is null)
                    return false;

                AlfaCore.AlfaUser user = ms.User;
                if (user is null)
                    return false;

                if (user.UserSettings is null || !user.UserSettings.EnableFeedbackBot)
                    return false;

                AlfaCore.AlfaUserProfile profile = user.CurrentProfile;
                if (profile is null || !profile.FeedbackBotEnabled)
                    return false;

                return true;
            }

            public List<AlfaCore.IFeedbackConversation> Conversations
            {
                // Each read asks the bot for its current conversation, so bot must be set before
                // this getter is used.
                get 
                {
                    var conversation = bot.GetCoversation();

                    bool addConversation = false;
                    if (conversations.Count > 0)
                    {
                        // Object identity, not value equality, is compared; reading twice with the
                        // same conversation adds nothing, but an earlier conversation that comes
                        // back after another one is appended again.
                        var lastConversation = conversations[conversations.Count - 1];
                        //Do not add the conversation again if it is already the last one
                        addConversation = !ReferenceEquals(conversation, lastConversation);
                    }
                    else { addConversation = true; }

                    if (addConversation) { conversations.Add(conversation); }
                    
                    return conversations; 
                }
            }


            /// <summary>
            /// Builds the view definition, view and control at run time and links the control back
            /// to the client; Init is not called here.
            /// </summary>
            public static FeedbackBotClient Create(AlfaCore.AlfaModelSource ms)
            {
                QuanoLix.AlfaViewDef vd = new QuanoLix.AlfaViewDef();
                vd.Name = "FeedbackBotClientRuntimeViewDef";

                QuanoLix.AlfaControlDef ctlDef = new QuanoLix.AlfaControlDef();
                ctlDef.Type = "Presentation";
                ctlDef.SubType = "FeedbackBot";
                vd.Controls.Add(ctlDef);

                AlfaView v = new AlfaView(ms, vd, "helpBotClientRuntimeView");

                AlfaControl ctrl = new AlfaControl(v, ctlDef, CtrlId);
                v.Controls.Add(ctrl);

                FeedbackBotClient bot = new FeedbackBotClient(v, ctrl);
                ctrl.PresentationObject = bot;

                return bot;
            }

            public static bool IsFeedbackBotEvent(PresentationEvent ev)
            {
                // An event belongs to the feedback bot when its help_bot attribute is present and
                // not empty.
                return !string.IsNullOrEmpty(ev.XmlAttributes["help_bot"]);
            }



            public override void Init()
            {
                // The flag is set before creation is tried, so Init does its work only once even
                // if creation throws.
                if (!bHasBeenInitialized)
                {
                    bHasBeenInitialized = true;

                    try
                    {
                        // Returns null for an inactive manager, and in that case the help-bot flag
                        // stays unset.
                        bot = CreateFeedbackBotManager();

                        if (bot != null)
                        {
                            bHasBeenInitializedForHelpBot = true;
                        }
                    }
                    catch (Exception e)
                    {
                        QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.Error, "Unable to create Feedback Bot object.", e);
                    }
                }
            }


            /// <summary>
            /// Initializes the Feedback Bot only if it is not initialized for Help Bot.
            /// </summary>
            public void InitOnlyForHelpBot()
            {
                // Unlike Init, this path creates a manager without checking whether it is active,
                // and keeps any bot that Init already created.
                if (!bHasBeenInitializedForHelpBot) //Verify if is already initialized for Help Bot
                {
                    bHasBeenInitializedForHelpBot = true;

                    try
                    {
                        if (bot is null) //Verify if the Bot is initialized and create for Help Bot if not
                        {
                            bot = new AlfaCore.FeedbackBotManager(ms);
                        }
                    }
                    catch (Exception e)
                    {
                        QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.Error, AlfaCore.Tr.Translate("Unable to create Feedback Bot object."), e);
                    }
                }
            }

            /// <summary>
            /// Refreshes the Feedback Bot.
            /// </summary>
            public void Refresh()
            {
                try
                {
                    // Only replaces an existing manager; when bot is null, Refresh does nothing.
                    // If the constructor throws, the old manager is kept, because the assignment
                    // never happens.
                    if (bot != null)
                    {
                        bot = new AlfaCore.FeedbackBotManager(ms);
                    }                       
                }
                catch (Exception e)
                {
                    //
                    // If the Feedback Bot could not be created,
                    // the application should still be capable of running.
                    //
                    QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.Error, AlfaCore.Tr.Translate("Unable to create Feedback Bot object."), e);
                }
            }

            /// <summary>
            /// Creates the Feedback Bot.
            /// </summary>
            /// <returns></returns>
            protected AlfaCore.IFeedbackBot CreateFeedbackBotManager()
            {
                AlfaCore.FeedbackBotManager ffbb = new AlfaCore.FeedbackBotManager(ms);
                // An inactive manager is dropped, and the method returns null instead.
                if (ffbb is object && !ffbb.IsActive())
                {
                    ffbb = null;
                }
                return ffbb;
            }

            /// <summary>
            /// Sends the event's XML attributes through the manager and wraps the new references in
            /// a web response. It returns null when there is no manager or nothing was sent, and a
            /// send failure puts its message in resultMessage.
            /// </summary>
            public FeedbackBotResponseForWeb ExecuteCommand(PresentationEvent ev, out string resultMessage)
            {
                FeedbackBotResponseForWeb resp = null;
                resultMessage = "";

                AlfaCore.FeedbackItemBase feedbackItem = null;

                // bot is used here without a null check, so this method needs an initialized bot.
                var currentFeedbackItem = bot.CreateFeedbackItem();
                if (BaseInstance is object)
                {
                    currentFeedbackItem.BaseObjectReference = BaseInstance.Reference;
                    currentFeedbackItem.ClassName = BaseInstance.Class.Name;
                    currentFeedbackItem.StereotypeName = BaseInstance.StereotypeName;
                }

                try
                {
                    AlfaCore.FeedbackBotManager fbb = FeedbackBotManager;
                    if (fbb is object)
                    {
                        feedbackItem = fbb.SendFeedback(ev.XmlAttributes);
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is kept; feedbackItem stays null, so the method
                    // returns null.
                    resultMessage = ex.Message;
                }

                if (feedbackItem is object)
                {
                    resp = new FeedbackBotResponseForWeb(null);
                    resp.NewReferences = feedbackItem.NewReferences;
                }
                return resp;
            }
        }
    }
}
