/*
 * Handles workflow completion and builds the e-mail notifications a workflow sends. FinishWorkflow
 * runs the custom finish handler, then marks the stored instance finished, logs an event and sends
 * notices in one transaction. After that it informs any parent step and may delete the instance in
 * a second transaction. CreateNotifications renders one message per recipient from a text
 * template. It fills the template with bookmark links from CreateObjectViewLink,
 * CreateMyWorkflowActivitiesLink and CreateWorkflowExplorerLink, and with step messages read back
 * from the workflow event table by GetStepLastMessage. Sender and recipient addresses come from
 * person records or from the e-mail properties of other referenced objects.
 */
using System;
using AlfaCore;
using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaWorkflow
    {
        /// <summary>
        /// Finish the workflow instance.
        /// </summary>
        /// <returns></returns>
        public ErrorState FinishWorkflow()
        {
            ErrorState error;

            // The custom code handler gets the first say. If it reports an error, the message is
            // wrapped with a translated prefix, recorded on the workflow and returned, and no
            // stored data is touched.
            error = CodeHandler.OnFinishWorkflow();
            if (error.IsError)
            {
                string errMsg;
                errMsg = Tr.Translate("Cannot close the workflow.") + "\r\n" + Tr.Translate("Reason: ") + error.Message;
                error.SetError(errMsg);
                SetError(error, null);
                return error;
            }

            // The instance update, the finish event and the sending of notices run in one
            // transaction. The flag records whether the whole body ran, and the finally block
            // passes it to EndTransaction.
            Cntx.StartTransaction();
            bool transactionDone = false;
            try
            {
                
                // The instance is read for update through the workflow's own reference. If no row
                // is found, the exception leaves the try, so EndTransaction receives false and the
                // method does not return.
                AlfaInstance wrec = Cntx.GetInstanceForUpdate(this.reference);
                if (wrec == null)
                    throw new AlfaSolutionException(Tr.Translate("The instance has not been found."));
                wrec.PutValue("End", DateTime.Now);
                wrec.PutValue("State", States.Finished.ToString());

                AddEventEntry(AlfaWorkflowEvent.Types.WorkflowFinished,
                    DateTime.Now,
                    "");

                // Setup notifications.
                AlfaRefArray tos = new AlfaRefArray();

                // Only the initiator and the owner are notified. CreateNotifications is called
                // with no step, no actor, no cc or bcc lists, an empty message and the template's
                // finish e-mail template.
                tos.Add(initiator);
                tos.Add(owner);
                string tn = Template.Notification.EMailTemplateByFinish;

                EMailInfoArray eMails = CreateNotifications(null, 
                    AlfaReference.Empty,
                    tos, 
                    null, 
                    null, 
                    "", 
                    Template.Notification.EMailTemplateByFinish);

                // The e-mails are sent before the flag is set, so a failure while sending also
                // ends the transaction with false.
                SendEMails(eMails);

                transactionDone = true;
                // The in-memory state changes only after every stored change in the transaction
                // has been issued.
                this.state = States.Finished;                
            }
            finally
            {
                Cntx.EndTransaction(transactionDone);
            }            

            if (transactionDone)
            {
                // A workflow started as a sub-workflow keeps its calling step in "ParentStep".
                // That step is told the sub-workflow finished only after the finish transaction
                // completed.
                AlfaReference parentStepRef = Cntx.GetRefValue(reference, "ParentStep");
                if (!parentStepRef.IsEmpty)
                {
                    TriggerParentStepOnSubWorkflowComplete(ms, reference, States.Finished, parentStepRef);
                }
            }

            if (transactionDone)
            {
                // Auto-delete runs in its own transaction, after the parent step has been
                // triggered, and reuses the same flag to report completion.
                if (Template.AutoDelete)
                {
                    Cntx.StartTransaction();
                    transactionDone = false;
                    try
                    {
                        Cntx.DeleteInstance(this.reference);
                        transactionDone = true;
                    }
                    finally
                    {
                        Cntx.EndTransaction(transactionDone);
                    }
                }
            }
            // On success this is the handler's non-error result, not a new ErrorState.
            return error;
        }

        /// <summary>
        /// Create the view link for an object
        /// </summary>
        /// <param name="aRef"></param>
        /// <returns></returns>
        public string CreateObjectViewLink(AlfaReference aRef)
        {
            // An empty reference gives an empty link, so templates get blank text for a missing
            // object.
            if (aRef.IsEmpty)
                return "";

            string workView = "";
            // The class name drives each of the three view lookups below.
            string className = ms.GetClassAndStereotypeName(aRef);                  
            BookmarkType viewType = BookmarkType.ObjectView;            

            // First choice is the executing profile's view scheme. If that scheme customizes this
            // class with class settings that name an object view, that view is used. Any missing
            // piece along the chain leaves workView empty.
            if (!String.IsNullOrWhiteSpace(Template.ExecutingProfile))
            {
                AlfaUserProfile stdProfile = ms.UserManager.ReadProfile(Template.ExecutingProfile);
                if (stdProfile != null)
                {
                    if (!string.IsNullOrWhiteSpace(stdProfile.ViewScheme))
                    {
                        AlfaViewScheme vs = ms.ViewManager.GetViewScheme(stdProfile.ViewScheme);
                        if(vs != null)
                        {
                            AlfaClassCstm cs = vs.GetClassCustomization(className);
                            if ((cs != null) && (cs.ClassSettings != ""))
                            {
                                AlfaClassSettings cfg = ms.ViewManager.GetClassSettings(cs.Name, cs.ClassSettings);
                                if ((cfg != null) && (!String.IsNullOrWhiteSpace(cfg.ObjectView)))
                                {
                                    // Use customization view
                                    workView = cfg.ObjectView;
                                }
                            }
                        }
                    }                    
                }
            }

            // Second choice is the class's navigation view from the solution, which is skipped for
            // WorkflowStep. Only this source can switch the bookmark to a guided data view.
            if ((workView == "") && (className != "WorkflowStep"))
            {
                (AlfaViewType viewTypeAux, string view) = Cntx.ModelSource.Solution.GetClassNavigationView(className);
                workView = view;
                if ((viewTypeAux == AlfaViewType.GuidedDataView))
                {
                    viewType = BookmarkType.GuidedDataView;
                }
            }

            // Last choice covers Workflow and WorkflowStep with fixed object views. The bookmark
            // type is reset because the navigation lookup may have set a guided type while
            // returning an empty view. For any other class the view stays empty.
            if (workView == "")
            {
                viewType = BookmarkType.ObjectView;
                if (className == "Workflow")
                {
                    workView = "WF_ObjectView";
                }
                else if (className == "WorkflowStep")
                {
                    workView = "WFS_ObjectView";
                }
            }

            // The bookmark points at the object, opens under the executing profile and uses the
            // translated class name as caption. Its XML is wrapped in a "WorkflowMessage" web
            // message, and that message is turned into an express-view link.
            AppBookMark workMsg = new AppBookMark();
            workMsg.BaseReference = aRef.ToString();
            workMsg.Profile = Template.ExecutingProfile;
            workMsg.BookmarkType = viewType;
            workMsg.View = workView;
            workMsg.Caption = Tr.TranslateMM(className);

            string xmlMsg = AppBookMarkManager.CreateWebMessage(Cntx.ModelSource,
                "WorkflowMessage",
                workMsg.WriteXml(),
                "");

            return ms.CreateExpressViewLink("WorkMessage", xmlMsg);
        }



        /// <summary>
        /// Builds a link to the fixed "WF_UserWorkflowActivities" graphic view. It has no base
        /// reference and an untranslated caption, so every recipient gets the same link.
        /// </summary>
        public string CreateMyWorkflowActivitiesLink()
        {
            AppBookMark workMsg = new AppBookMark();
            workMsg.Version = 5;
            workMsg.Profile = Template.ExecutingProfile;
            workMsg.BookmarkType = BookmarkType.GraphicView;
            workMsg.View = "WF_UserWorkflowActivities";
            workMsg.BaseReference = "";
            workMsg.Caption = "My Workflow Activities";

            string xmlMsg = AppBookMarkManager.CreateWebMessage(ms,
                "WorkflowMessage",
                workMsg.WriteXml(),
                "");

            return ms.CreateExpressViewLink("WorkMessage", xmlMsg);
        }

        /// <summary>
        /// Builds a link that opens the "WFS_Explorer" explorer. When a step with a reference is
        /// given, the link carries a node path from the explorer root to that step, so the explorer
        /// opens on it. Otherwise no path is set.
        /// </summary>
        public string CreateWorkflowExplorerLink(AlfaWorkflowStep aStep)
        {
            AppBookMark workMsg = new AppBookMark();
            workMsg.Version = 5;
            workMsg.BookmarkType = BookmarkType.Explorer;
            workMsg.Caption = "Explorer: User's Workflow Activities";
            workMsg.Profile = this.Template.ExecutingProfile;
            workMsg.Explorer = "WFS_Explorer";
            workMsg.Function = "WFS_Explorer";
            if (aStep != null)
            { 
                if (!aStep.Reference.IsEmpty)
                {
                    workMsg.Path = ExplorerPathHelper.GetNodeReferencePathString(new AlfaReference[] { WF_EXPLORER_ROOT_REF, aStep.Reference });
                }
            }
            workMsg.BaseReference = "";

            string xmlMsg = AppBookMarkManager.CreateWebMessage(ms,
                "WorkflowMessage",
                 workMsg.WriteXml(),
                "");
                


            return ms.CreateExpressViewLink("WorkMessage", xmlMsg);
        }

        /// <summary>
        /// Returns the message of the most relevant closing event of a step, or "" when none
        /// exists.
        /// </summary>
        public static string GetStepLastMessage(AlfaModelSource ms, AlfaReference aStep)
        {
            // The query reads the Message and TimeStamp columns of the event table in descending
            // order, and the first row of the result is returned.
            AlfaSql query = new AlfaSql("WorkflowEventTable", "Message", "TimeStamp");
            query.SortOrder = SqlSortOrder.Descending;
            // The filter is written in prefix form. It is an AND of the step match with an OR over
            // five event types: canceled, confirmed, expired, refused and delegated. Other event
            // types of the step are ignored.
            query.Where =
                                    "(AND Step CONTAINS " + aStep.ToSqlString() +
                                    " (OR Type = '" +
                                    AlfaWorkflowEvent.Types.StepCanceled.ToString() + "'" +
                                    " Type = '" +
                                    AlfaWorkflowEvent.Types.StepConfirmed.ToString() + "'" +
                                    "  Type = '" +
                                    AlfaWorkflowEvent.Types.StepExpired.ToString() + "'" +
                                    "  Type = '" +
                                    AlfaWorkflowEvent.Types.StepRefused.ToString() + "'" +
                                    "  Type = '" +
                                    AlfaWorkflowEvent.Types.StepDelegated.ToString() + "'" +
                                    "))";
            AlfaDataSet ds = ms.GetDataSet(query);
            if (ds.Count > 0)
            {
                return ds.GetString(0, "Message");
            }
            return "";
        }

        /// <summary>
        /// Walks the candidate users in order and returns the first non-blank e-mail of a
        /// resolvable person. It returns String.Empty when none qualifies.
        /// </summary>
        private string GetSenderEMail(AlfaRefArray users)
        {
            int x = 0;
            while (x < users.Count)
            {
                PersonInfo pi = null;
                try
                {
                    // The index advances while the argument is evaluated, before the lookup runs.
                    // A lookup that throws is swallowed and the loop moves on to the next user.
                    pi = PersonManager.GetPersonInfo(Cntx, users[x++]);
                }
                catch (Exception)
                {

                }
                if (pi != null)
                {
                    string from = pi.EMail;
                    if (!String.IsNullOrWhiteSpace(from))
                        return from;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Collects the defined values of every e-mail-typed property of the referenced instance,
        /// in property order. A missing instance gives an empty array.
        /// </summary>
        public AlfaStrArray GetEmailsFromRef(AlfaReference aRef, bool bWithPersonEmail = true)
        {
            AlfaStrArray result = new AlfaStrArray();

            AlfaInstance instance = ms.GetInstance(aRef);
            if (instance == null)
                return result;

            AlfaClass personClass = ms.FindClassByName("Person");

            for (int i = 0; i < instance.Class.GlobalProperties.Count; i++)
            {
                if (instance.Class.GlobalProperties[i].Type == AlfaValueType.Email)
                {
                    string propname = instance.Class.GlobalProperties[i].Name;
                    // With bWithPersonEmail false, a Person reference contributes nothing. Callers
                    // use this for references they have already handled as persons, or as
                    // non-persons only.
                    if (bWithPersonEmail || (personClass.Id != aRef.ClassId))
                    {
                        AlfaEmailValue v = instance.GetEmailValue(propname);
                        if (v != null && v.Defined())
                        {
                            result.Add(v.Datum.ToString());
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the activity notification for this workflow
        /// </summary>
        /// <param name="toUsers"></param>
        /// <param name="aMsg"></param>
        public EMailInfoArray CreateNotifications(AlfaWorkflowStep aStep, AlfaReference anActor, AlfaRefArray toUsers, AlfaRefArray ccUsers, AlfaRefArray bccUsers, string aMsg, string eMailTempName)
        {
            // Every e-mail built below is added to this array, which is returned even when empty.
            EMailInfoArray result = new EMailInfoArray(1000);
            // Nothing is built when the template has notifications turned off or no e-mail
            // template name is given. Nothing is built when no recipients remain after duplicates
            // and empty references are dropped.
            if (!Template.UseEMailNotification || (eMailTempName == ""))
                return result;
            toUsers.RemoveDuplications();
            toUsers.RemoveEmpty();
            if(toUsers.Count == 0)
            {
                return result;
            }
            // The cc and bcc lists are optional and are only cleaned up when present.
            if(ccUsers != null)
            {
                ccUsers.RemoveDuplications();
                ccUsers.RemoveEmpty();
            }
            if (bccUsers != null)
            {
                bccUsers.RemoveDuplications();
                bccUsers.RemoveEmpty();
            }

            // El que envia el correo, si no viene asignado, es el propietario del workflow
            AlfaReference sender = AlfaReference.Empty;
            if (anActor.IsEmpty)
                sender = owner;
            else
                sender = anActor;

            // Candidate senders are tried in this order: actor, workflow owner, initiator,
            // template owner. A template-wide notification address takes priority over all of
            // them.
            AlfaRefArray senders = new AlfaRefArray();
            senders.Add(anActor);
            senders.Add(owner);
            senders.Add(initiator);
            senders.Add(Template.Owner);

            senders.RemoveDuplications();
            senders.RemoveEmpty();

            string from = "";

            if (Template.NotificationEMail != "")
            {
                from = Template.NotificationEMail;
            }
            else
            {
                from = GetSenderEMail(senders);
            }


            // The links do not depend on the recipient, so each is built once and reused in every
            // message.
            string workLink = CreateMyWorkflowActivitiesLink();
            string workLink2 = CreateWorkflowExplorerLink(aStep); 
            string workSrcObjectLink = CreateObjectViewLink(sourceArtifact);
            string workBaseObjectLink = CreateObjectViewLink(artifact);
            string workObjectLink = CreateObjectViewLink(reference);
            string stepLink = "";
            string stepObjectLink = "";
            string prevStepMessage = "";

            if (aStep != null) 
            { 
                stepLink = CreateObjectViewLink(aStep.Reference);
                stepObjectLink = CreateObjectViewLink(aStep.Artifact);  
                // With no explicit message, the step's own latest closing message is used. The
                // previous-step text is looked up only when the step carries none and has a
                // previous step. Otherwise the stored text is kept, even if it is empty.
                if (String.IsNullOrEmpty(aMsg))
                    aMsg = GetStepLastMessage(ms, aStep.Reference);
                if (String.IsNullOrEmpty(aStep.prevStepMessage) && !aStep.PreviousStep.IsEmpty)
                    prevStepMessage = GetStepLastMessage(ms, aStep.PreviousStep);
                else prevStepMessage = aStep.prevStepMessage;
            }

            // These two arrays grow together, one entry per recipient without an address. The
            // entry holds the login name for persons and "" for other objects. They collect
            // entries from both cc and bcc, and each message gets the full set.
            AlfaRefArray refNoEmailLogins = new AlfaRefArray();
            AlfaStrArray noEmailLogins = new AlfaStrArray();
            AlfaClass personClass = ms.FindClassByName("Person");

            AlfaStrArray ccEmails = new AlfaStrArray();
            if(ccUsers != null)
            {
                for (int i = 0; i < ccUsers.Count; i++)
                {
                    // A Person reference is resolved through the person manager. It adds its
                    // address if non-blank, or a no-email entry otherwise. An unresolvable person
                    // is silently dropped.
                    if (personClass.Id == ccUsers[i].ClassId)
                    {
                        PersonInfo personInfo = null;
                        try
                        {
                            personInfo = PersonManager.GetPersonInfo(Cntx, ccUsers[i]);
                        }
                        catch(Exception)
                        { }
                        if (personInfo != null)
                        {
                            if (!string.IsNullOrWhiteSpace(personInfo.EMail))
                            {
                                ccEmails.Add(personInfo.EMail);
                            }
                            else
                            {
                                refNoEmailLogins.Add(personInfo.Reference);
                                noEmailLogins.Add(personInfo.UserName);
                            }
                        }
                    }

                    // A non-Person reference uses the e-mail properties of its object. If it has
                    // none, it is recorded once as lacking an address. Blank values record it only
                    // if it is not already listed.
                    if(personClass.Id != ccUsers[i].ClassId)
                    {
                        AlfaStrArray refEmails = GetEmailsFromRef(ccUsers[i], false);
                        if(refEmails.Count == 0)
                        {
                            refNoEmailLogins.Add(ccUsers[i]);
                            noEmailLogins.Add("");
                        }
                        for(int j = 0; j < refEmails.Count; j++ )
                        {
                            if (!string.IsNullOrWhiteSpace(refEmails[j]))
                            {
                                ccEmails.Add(refEmails[j]);
                            }
                            else if (!refNoEmailLogins.Contains(ccUsers[i]))
                            {
                                refNoEmailLogins.Add(ccUsers[i]);
                                noEmailLogins.Add("");
                            }
                        }
                    }
                }
            }

            AlfaStrArray bccEmails = new AlfaStrArray();
            if (bccUsers != null)
            {
                // Same handling as for cc, collecting into the bcc address list.
                for (int i = 0; i < bccUsers.Count; i++)
                {
                    if (personClass.Id == bccUsers[i].ClassId)
                    {
                        PersonInfo personInfo = null;
                        try
                        {
                            personInfo = PersonManager.GetPersonInfo(Cntx, bccUsers[i]);
                        }
                        catch (Exception)
                        { }
                        if (personInfo != null)
                        {
                            if (!string.IsNullOrWhiteSpace(personInfo.EMail))
                            {
                                bccEmails.Add(personInfo.EMail);
                            }
                            else
                            {
                                refNoEmailLogins.Add(personInfo.Reference);
                                noEmailLogins.Add(personInfo.UserName);
                            }
                        }
                    }

                    if (personClass.Id != bccUsers[i].ClassId)
                    {
                        AlfaStrArray refEmails = GetEmailsFromRef(bccUsers[i], false);
                        if (refEmails.Count == 0)
                        {
                            refNoEmailLogins.Add(bccUsers[i]);
                            noEmailLogins.Add("");
                        }
                        for (int j = 0; j < refEmails.Count; j++)
                        {
                            if (!string.IsNullOrWhiteSpace(refEmails[j]))
                            {
                                bccEmails.Add(refEmails[j]);
                            }
                            else if(!refNoEmailLogins.Contains(bccUsers[i]))
                            {
                                refNoEmailLogins.Add(bccUsers[i]);
                                noEmailLogins.Add("");
                            }
                        }
                    }
                }
            }


            // Para cada persona relacionada con el destino de la notificación
            for (int i = 0; i < toUsers.Count; i++)
            {
                PersonInfo personInfo = null;
                try
                {
                    personInfo = PersonManager.GetPersonInfo(Cntx, toUsers[i]);
                }
                catch (Exception)
                {

                }
                if (personInfo != null)
                {
                    // A new converter per recipient keeps one recipient's prefixes and values out
                    // of another's. The prefixes expose the workflow, the sender and the recipient
                    // person to the template.
                    TextTemplateConverter convert = new TextTemplateConverter(Cntx.ModelSource, eMailTempName);

                    convert.AddObjectPrefix(reference, "Workflow");
                    convert.AddObjectPrefix(sender, "Sender");
                    convert.AddObjectPrefix(personInfo.Reference, "Person");

                    convert["Link:ObjectView"] = stepLink;
                    convert["Link:Workflow"] = workObjectLink;
                    convert["Link:WorkflowActivities"] = workLink;
                    convert["Link:WorkflowExplorer"] = workLink2;
                    convert["Link:WorkflowSourceObject"] = workSrcObjectLink;
                    convert["Link:WorkflowBaseObject"] = workBaseObjectLink;
                    convert["Link:StepBaseObject"] = stepObjectLink;
                    convert["Message:Text"] = aMsg;
                    convert["Object:ClassName"] = Cntx.GetClassName(artifact);
                    convert["Object:ClassCaption"] = Tr.TranslateMM(Cntx.GetClassCaption(artifact));
                    convert.SetLocale(personInfo.Locale);

                    // With a step, the "Object" prefix is the step's artifact and the
                    // step-specific fields are filled in. Without one, "Object" is the workflow's
                    // artifact.
                    if (aStep != null)
                    {
                        convert.AddObjectPrefix(aStep.Reference, "WorkflowStep");
                        convert.AddObjectPrefix(aStep.Artifact, "Object");
                        convert["Link:CurrentStep"] = stepLink;
                        convert["LastMessage:Text"] = prevStepMessage;
                    }
                    else
                    {
                        convert.AddObjectPrefix(artifact, "Object");
                    }

                    EMailInfo ei = new EMailInfo();
                    ei.FromEMail = from;
                    ei.ToEMail = personInfo.EMail;
                    ei.To = personInfo;
                    ei.ToRefstr = personInfo.Reference;
                    ei.ToUser = personInfo.UserName;
                    ei.CcEMails.Set(ccEmails);
                    ei.BccEMails.Set(bccEmails);
                    ei.ToRefsNoEMail.Set(refNoEmailLogins);
                    ei.ToUsersNoEmail.Set(noEmailLogins);
                    // The subject comes from the template caption. The body is rendered only after
                    // all values and the locale are set.
                    ei.Subject = convert.Caption;
                    ei.IsHtml = convert.IsHtml;
                    ei.Body = convert.Convert();

                    // The tag records which workflow template, text template and, if present, step
                    // produced the message.
                    WorkflowEmail wem = new WorkflowEmail();
                    wem.RuntimeWorkflowTemplate = Template;
                    wem.TextTemplate = eMailTempName;
                    if (aStep != null)
                    {
                        wem.StepReference = aStep.Reference;
                        wem.Step = aStep.Name;
                    }

                    ei.Tag = wem;

                    result.Add(ei);
                }

            }
            
            // Second pass, for non-Person recipients such as objects holding e-mail properties.
            // Each address found gets its own message.
            for(int i = 0; i < toUsers.Count; i++)
            {
                AlfaReference currentRef = toUsers[i];
                if(currentRef.ClassId != personClass.Id)
                {
                    AlfaStrArray destinationEmails = GetEmailsFromRef(currentRef, false);
                    // A placeholder empty address still yields one message, so an object without
                    // addresses keeps a message entry.
                    if(destinationEmails.Count == 0)
                    {
                        destinationEmails.Add("");
                    }
                    for (int j = 0; j < destinationEmails.Count; j++)
                    {
                        // No Person prefix or locale is set here, because there is no person
                        // record to draw them from.
                        TextTemplateConverter convert = new TextTemplateConverter(Cntx.ModelSource, eMailTempName);

                        convert.AddObjectPrefix(reference, "Workflow");
                        convert.AddObjectPrefix(sender, "Sender");

                        convert["Link:ObjectView"] = stepLink;
                        convert["Link:Workflow"] = workObjectLink;
                        convert["Link:WorkflowActivities"] = workLink;
                        convert["Link:WorkflowExplorer"] = workLink2;
                        convert["Link:WorkflowSourceObject"] = workSrcObjectLink;
                        convert["Link:WorkflowBaseObject"] = workBaseObjectLink;
                        convert["Link:StepBaseObject"] = stepObjectLink;
                        convert["Message:Text"] = aMsg;
                        convert["Object:ClassName"] = Cntx.GetClassName(artifact);
                        convert["Object:ClassCaption"] = Tr.TranslateMM(Cntx.GetClassCaption(artifact));

                        if (aStep != null)
                        {
                            convert.AddObjectPrefix(aStep.Reference, "WorkflowStep");
                            convert.AddObjectPrefix(aStep.Artifact, "Object");
                            convert["Link:CurrentStep"] = stepLink;
                            convert["LastMessage:Text"] = prevStepMessage;
                        }
                        else
                        {
                            convert.AddObjectPrefix(artifact, "Object");
                        }

                        EMailInfo ei = new EMailInfo();
                        ei.FromEMail = from;
                        ei.ToEMail = destinationEmails[j];
                        ei.CcEMails.Set(ccEmails);
                        ei.BccEMails.Set(bccEmails);
                        // The recipient is identified by the object reference, and the user name
                        // stays empty.
                        ei.ToRefstr = currentRef;
                        ei.ToUser = "";
                        if (!AlfaReference.IsNullOrEmpty(currentRef) &&
                            (currentRef.ClassId == personClass.Id))
                        {
                            AlfaInstance inst = ms.GetInstance(currentRef);
                            if (inst != null)
                            {
                                AlfaStrValue userName = inst.GetStrValue("USER_NAME");
                                if (userName != null && userName.Defined())
                                {
                                    ei.ToUser = userName.Datum;
                                }
                            }
                        }
                        ei.ToRefsNoEMail.Set(refNoEmailLogins);
                        ei.ToUsersNoEmail.Set(noEmailLogins);
                        ei.Subject = convert.Caption;
                        ei.IsHtml = convert.IsHtml;
                        ei.Body = convert.Convert();

                        // The message is tagged the same way as in the first pass.
                        WorkflowEmail wem = new WorkflowEmail();
                        wem.RuntimeWorkflowTemplate = Template;
                        wem.TextTemplate = eMailTempName;

                        if (aStep != null)
                        {
                            wem.StepReference = aStep.Reference;
                            wem.Step = aStep.Name;
                        }

                        ei.Tag = wem;

                        result.Add(ei);
                    }
                }
            }


            // The array holds first-pass messages followed by second-pass messages, in recipient
            // order.
            return result;

        }
    }
}
