/*
 * Builds outgoing notification emails for a workflow from a named text template, maps a step to
 * its visualization settings, records workflow events, and collects the users and groups
 * responsible for a step. CreateNotifications turns user references and explicit address lists
 * into cc and bcc address lists, and into a parallel pair of "no email" lists, that every
 * generated mail shares. It then renders one mail per resolved "to" recipient, in three passes.
 * The AddEventEntry overloads all end in the event-object overload, which writes one event-table
 * row inside a transaction it opens only when none is active. GetResponsibleUsers appends to
 * caller-owned arrays from up to four sources and deduplicates them at the end.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
namespace AlfaCore
{
    // Disable comments warning (CS1591) for the class TorlafenWorkflow.
    #pragma warning disable CS1591
    // ReSharper disable once InconsistentNaming
    public partial class AlfaWorkflow
    {

        /// <summary>
        /// Returns the rendered mails in this order: Person "to" users, then expanded non-Person
        /// "to" references, then explicit "to" addresses. toUsers, toEmail, ccEmail and bccEmail
        /// are read without null checks, so callers must pass non-null arrays. ccUsers and bccUsers
        /// may be null. The caller's arrays are changed in place: they are deduplicated and
        /// cleaned, and some are cleared.
        /// </summary>
        public EMailInfoArray CreateNotifications( AlfaWorkflowStep aStep, AlfaReference anActor, AlfaRefArray toUsers,
            AlfaRefArray ccUsers, AlfaRefArray bccUsers, String aMsg, string eMailTempName, AlfaStrArray toEmail, AlfaStrArray ccEmail, AlfaStrArray bccEmail)
        {
            // Every early exit below returns this array empty.
            EMailInfoArray emailInfos = new EMailInfoArray(1000);

            // Exits before any lookup when the template turns email off or no text template name
            // is given.
            if (!Template.UseEMailNotification || eMailTempName == "" )
            {
                return emailInfos;
            }

            // Cleaning comes before the count check, so a list holding only empty references
            // counts as no recipients.
            toUsers.RemoveDuplications();
            toUsers.RemoveEmpty();
        
            // Example: toUsers holding only empty references and an empty toEmail leave both
            // counts at zero, so nothing is rendered.
            if (toUsers.Count == 0 && toEmail.Count == 0)
            {
                return emailInfos;
            }

            // Explicit "to" addresses win over referenced users. For example, toUsers=[A] with
            // toEmail=["x@y"] ends as one mail to x@y and none to A, because the two toUsers
            // passes below then find an empty list.
            if (toEmail.Count > 0 && toUsers != null)
            {
                toUsers.Clear();
            }

            // The same priority applies to cc: any explicit cc address drops all referenced cc
            // users.
            if (ccEmail.Count > 0 && ccUsers != null)
            {
                ccUsers.Clear();
            }

            // Cleaning runs after the optional clear, so it only has work to do when no explicit
            // cc address was given.
            if (ccUsers!=null) { 
             ccUsers.RemoveDuplications();
             ccUsers.RemoveEmpty();
            }

            // The same priority applies to bcc: any explicit bcc address drops all referenced bcc
            // users.
            if (bccEmail.Count > 0 && bccUsers != null)
            {
                bccUsers.Clear();
            }

            if (bccUsers != null)
            {
                bccUsers.RemoveDuplications();
                bccUsers.RemoveEmpty();
            }


            // Address lists are only deduplicated, not cleaned. Blank entries survive and are
            // handled later: blank cc and bcc entries go to the no-email lists, and blank "to"
            // entries still get a mail.
            if (toEmail != null)
            {
                toEmail.RemoveDuplications();
            }
            if (ccEmail != null)
            {
                ccEmail.RemoveDuplications();
            }
            if (bccEmail != null)
            {
                bccEmail.RemoveDuplications();
            }

            // The actor, or the workflow owner when no actor is given, fills the "Sender" prefix
            // in every rendered mail.
            AlfaReference cannonSender = AlfaReference.Empty;

            if (anActor.IsEmpty)
            {
                cannonSender = owner;
            }
            else {
                cannonSender = anActor;
            }
            
            // These are the candidate sender accounts, added as actor, workflow owner, initiator
            // and template owner, with duplicates and empty references removed. They are consulted
            // only when the template has no fixed notification address.
            AlfaRefArray postySenders = new AlfaRefArray();
            postySenders.Add(anActor);
            postySenders.Add(owner);
            postySenders.Add(initiator);
            postySenders.Add(Template.Owner);
            postySenders.RemoveDuplications();
            postySenders.RemoveEmpty();

            // A non-empty NotificationEMail on the template overrides any address derived from the
            // people involved.
            string fromEMail = "";
            if (Template.NotificationEMail != "")
            {
                fromEMail = Template.NotificationEMail;
            }
            else
            {
                fromEMail = GetSenderEMail(postySenders);
            }

            // Links are built once here and reused for every mail, so all recipients get the same
            // URLs.
            string myWorkflowActivities = CreateMyWorkflowActivitiesLink();
            string workflowExplorer = CreateWorkflowExplorerLink(aStep);
            string sourceObjView = CreateObjectViewLink(sourceArtifact);
            string objView = CreateObjectViewLink(artifact);
            string workflowView = CreateObjectViewLink(reference);
            // These step-dependent values stay empty strings when aStep is null, so the matching
            // template fields render empty.
            string linkCurrentStep = "";
            string stepObjView = "";
            string lastMessage = "";

            if (aStep != null)
            {
                linkCurrentStep = CreateObjectViewLink(aStep.Reference);
                stepObjView = CreateObjectViewLink(aStep.Artifact);

                // When the caller passes no message, the last message recorded for the current
                // step is used. Only the local copy of aMsg changes.
                if (string.IsNullOrEmpty(aMsg))
                {
                    aMsg = GetStepLastMessage(ms, aStep.Reference);
                }
                // A stored prevStepMessage wins. Only when it is null or empty and a previous step
                // exists is the message looked up from that step. Otherwise lastMessage takes
                // prevStepMessage as it is, which may be null or empty.
                if ( (String.IsNullOrEmpty(aStep.prevStepMessage )) && (!aStep.PreviousStep.IsEmpty)) {
                    lastMessage = GetStepLastMessage(ms, aStep.PreviousStep);
                }
                else { 
                    lastMessage = aStep.prevStepMessage;
                }
            }

            // These two lists are kept parallel. Every add to noEmailUsers below is paired with an
            // add to noEmailUsernames, so index i in both describes the same recipient. An empty
            // username is used when none is known.
            AlfaRefArray noEmailUsers = new AlfaRefArray();
            AlfaStrArray noEmailUsernames = new AlfaStrArray();

            // personClass is dereferenced below without a null check, so the model must define a
            // class named "Person". Its Id separates person references from every other kind of
            // reference.
            AlfaClass personClass = ms.FindClassByName("Person");

            // Collects cc addresses from ccUsers and ccEmail. The same list is attached to every
            // mail.
            AlfaStrArray ccEMails = new AlfaStrArray();

            if (ccUsers != null)
            {
                for (int i = 0; i < ccUsers.Count; i++)
                {
                    // For person references the address comes from PersonInfo. Lookup exceptions
                    // are swallowed, and a person whose lookup yields null lands in neither the cc
                    // list nor the no-email lists. A person found with a blank address is recorded
                    // with their username.
                    if (personClass.Id == ccUsers[i].ClassId)
                    {
                        PersonInfo personInfo = null;
                        try
                        {
                            personInfo = PersonManager.GetPersonInfo(this.Cntx, ccUsers[i]);
                        }
                        catch (Exception)
                        {
                            //do nothing
                        }
                        if (personInfo != null && !String.IsNullOrWhiteSpace(personInfo.EMail))
                        {
                            ccEMails.Add(personInfo.EMail);
                        }
                        else if (personInfo != null && String.IsNullOrWhiteSpace(personInfo.EMail))
                        {
                            noEmailUsers.Add(personInfo.Reference);
                            noEmailUsernames.Add(personInfo.UserName);
                        }
                    }
                    // Non-Person references are expanded into addresses. A reference with no
                    // addresses, or with blank ones, is recorded in the no-email lists. The
                    // Contains check keeps several blank addresses of one reference from adding it
                    // more than once.
                    if (personClass.Id != ccUsers[i].ClassId)
                    {
                        AlfaStrArray tmpCcEmails = GetEmailsFromRef(ccUsers[i], false);
                        
                        if (tmpCcEmails.Count == 0)
                        {
                            noEmailUsers.Add(ccUsers[i]);
                            noEmailUsernames.Add("");
                        }

                        for (int j=0;j<tmpCcEmails.Count;j++) { 
                          if (!String.IsNullOrWhiteSpace(tmpCcEmails[j])) {
                                ccEMails.Add(tmpCcEmails[j]);
                          }
                        else if (!noEmailUsers.Contains(ccUsers[i])) {
                                noEmailUsers.Add(ccUsers[i]);
                                noEmailUsernames.Add("");
                                }
                        
                        }
                    } 
                }
            }

            // Non-blank explicit cc addresses are added as given. Blank ones all map to one fixed
            // constructed reference, added only when not already present. For example, ["a@x", "
            // ", ""] gives ccEMails=["a@x"] plus a single no-email entry with an empty username.
            if (ccEmail != null)
            {
                for (int i = 0; i < ccEmail.Count; i++)
                {
                    AlfaReference notemailpersonref = new AlfaReference(-9999, -1, 0);
                    if (!String.IsNullOrWhiteSpace(ccEmail[i]))
                    {
                        ccEMails.Add(ccEmail[i]);
                    } else if (!noEmailUsers.Contains(notemailpersonref)) {
                        noEmailUsers.Add(notemailpersonref);
                        noEmailUsernames.Add("");
                    }
                }
            }

            // The bcc list is built the same way as the cc list and is likewise shared by every
            // mail.
            AlfaStrArray bccEMails = new AlfaStrArray();

            // This mirrors the ccUsers loop: person lookups go through PersonInfo, other
            // references are expanded with GetEmailsFromRef, and misses go to the no-email lists.
            if (bccUsers != null)
            {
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
                        {
                            //do nothing
                        }
                        if (personInfo != null && !String.IsNullOrWhiteSpace(personInfo.EMail))
                        {
                            bccEMails.Add(personInfo.EMail);
                        }
                        else if (personInfo != null && String.IsNullOrWhiteSpace(personInfo.EMail))
                        {
                            noEmailUsers.Add(personInfo.Reference);
                            noEmailUsernames.Add(personInfo.UserName);
                        }
                    }
                    if (personClass.Id != bccUsers[i].ClassId)
                    {
                        AlfaStrArray tmpBccEmails = GetEmailsFromRef(bccUsers[i], false);

                        if (tmpBccEmails.Count == 0)
                        {
                            noEmailUsers.Add(bccUsers[i]);
                            noEmailUsernames.Add("");
                        }

                        for (int j = 0; j < tmpBccEmails.Count; j++)
                        {
                            if (!String.IsNullOrWhiteSpace(tmpBccEmails[j]))
                            {
                                bccEMails.Add(tmpBccEmails[j]);
                            }
                            else if (!noEmailUsers.Contains(bccUsers[i])) {
                                noEmailUsers.Add(bccUsers[i]);
                                noEmailUsernames.Add("");
                            }

                        }
                    }
                }
            }

            // This mirrors the ccEmail loop. Blank bcc entries also map to the same fixed
            // reference the cc loop uses, so across cc and bcc it appears in noEmailUsers at most
            // once.
            if (bccEmail != null)
            {
                for (int i = 0; i < bccEmail.Count; i++)
                {
                    AlfaReference notemailpersonref = new AlfaReference(-9999, -1, 0);
                    if (!String.IsNullOrWhiteSpace(bccEmail[i]))
                    {
                        bccEMails.Add(bccEmail[i]);
                    }
                    else if (!noEmailUsers.Contains(notemailpersonref))
                    {
                        noEmailUsers.Add(notemailpersonref);
                        noEmailUsernames.Add("");
                    }
                }
            }



            // First pass: one mail for each "to" reference whose PersonInfo lookup returns a
            // value. A lookup that throws is treated as null and produces no mail. Only this pass
            // sets the Person prefix and the recipient's locale.
            for (int i=0;i<toUsers.Count;i++) { 
                PersonInfo personInfo = null;
                try {
                  personInfo = PersonManager.GetPersonInfo(Cntx, toUsers[i]);
                } catch (Exception) {
                    //do nothing
                }
                if (personInfo != null)
                {
                    // A new converter is made per recipient because the Person object and the
                    // locale differ for each one.
                    TextTemplateConverter converter = new TextTemplateConverter(Cntx.ModelSource, eMailTempName);

                    converter.AddObjectPrefix(reference, "Workflow");
                    converter.AddObjectPrefix(cannonSender, "Sender");
                    converter.AddObjectPrefix(personInfo.Reference, "Person");

                    // Link:ObjectView gets the current-step link, the same value later set as
                    // Link:CurrentStep. It is empty when there is no step.
                    converter["Link:ObjectView"] = linkCurrentStep;
                    converter["Link:Workflow"] = workflowView;
                    converter["Link:WorkflowActivities"] = myWorkflowActivities;
                    converter["Link:WorkflowExplorer"] = workflowExplorer;
                    converter["Link:WorkflowSourceObject"] = sourceObjView;
                    converter["Link:WorkflowBaseObject"] = objView;
                    converter["Link:StepBaseObject"] = stepObjView;

                    converter["Message:Text"] = aMsg;

                    // The class name and caption always describe the workflow artifact, even when
                    // the "Object" prefix below is set to the step's artifact.
                    converter["Object:ClassName"] = this.Cntx.GetClassName(artifact);
                    converter["Object:ClassCaption"] = Tr.TranslateMM(this.Cntx.GetClassCaption(artifact));

                    // Rendering uses the recipient's locale. The other two passes set no locale.
                    converter.SetLocale(personInfo.Locale);

                    // With a step, "Object" resolves to the step's artifact, and the current-step
                    // link and last message are filled. Without a step, "Object" is the workflow
                    // artifact and those two fields stay unset.
                    if (aStep != null)
                    {
                        converter.AddObjectPrefix(aStep.Reference, "WorkflowStep");
                        converter.AddObjectPrefix(aStep.Artifact, "Object");
                        converter["Link:CurrentStep"] = linkCurrentStep;
                        converter["LastMessage:Text"] = lastMessage;
                    }
                    else
                    {
                        converter.AddObjectPrefix(artifact, "Object");
                    }

                    // Sender, cc, bcc and both no-email lists are the same for every mail. Only
                    // the "to" fields and the rendered text differ.
                    EMailInfo emailInfo = new EMailInfo();
                    emailInfo.FromEMail = fromEMail;
                    emailInfo.ToEMail = personInfo.EMail;
                    emailInfo.To = personInfo;
                    emailInfo.ToRefstr = personInfo.Reference;
                    emailInfo.ToUser = personInfo.UserName;
                    emailInfo.CcEMails.Set(ccEMails);
                    emailInfo.BccEMails.Set(bccEMails);
                    emailInfo.ToRefsNoEMail.Set(noEmailUsers);
                    emailInfo.ToUsersNoEmail.Set(noEmailUsernames);

                    // The subject comes from the template's Caption, and the body from Convert
                    // after all fields above are set.
                    emailInfo.Subject = converter.Caption;
                    emailInfo.IsHtml = converter.IsHtml;
                    emailInfo.Body = converter.Convert();
                    // The tag records which workflow template, text template and step produced the
                    // mail, for whoever processes it later.
                    WorkflowEmail tag = new WorkflowEmail();
                    tag.RuntimeWorkflowTemplate = this.Template;
                    tag.TextTemplate = eMailTempName;
                    if (aStep != null)
                    {
                        tag.StepReference = aStep.Reference;
                        tag.Step = aStep.Name;
                    }
                    emailInfo.Tag = tag;
                    emailInfos.Add(emailInfo);
                }
            }
            // Second pass: each non-Person reference gets one mail per address from
            // GetEmailsFromRef. Each mail keeps the reference as ToRefstr. A reference with no
            // addresses still gets one mail with an empty ToEMail. For example, a reference
            // resolving to three addresses yields three mails.
            for (int i = 0; i < toUsers.Count; i++)
            {
                AlfaReference personref = toUsers[i];
                if (personref.ClassId != personClass.Id)
                {

                    AlfaStrArray emails = GetEmailsFromRef(personref,false);

                    if (emails.Count == 0) {
                        emails.Add("");
                    }
                    for (int emailpos = 0; emailpos < emails.Count; emailpos++)
                    {
                        // These mails set neither a Person prefix nor a locale, so the template
                        // renders with the converter's default locale.
                        TextTemplateConverter converter = new TextTemplateConverter(Cntx.ModelSource, eMailTempName);


                        converter.AddObjectPrefix(reference, "Workflow");
                        converter.AddObjectPrefix(cannonSender, "Sender");

                        converter["Link:ObjectView"] = linkCurrentStep;
                        converter["Link:Workflow"] = workflowView;
                        converter["Link:WorkflowActivities"] = myWorkflowActivities;
                        converter["Link:WorkflowExplorer"] = workflowExplorer;
                        converter["Link:WorkflowSourceObject"] = sourceObjView;
                        converter["Link:WorkflowBaseObject"] = objView;
                        converter["Link:StepBaseObject"] = stepObjView;

                        converter["Message:Text"] = aMsg;

                        converter["Object:ClassName"] = this.Cntx.GetClassName(artifact);
                        converter["Object:ClassCaption"] = Tr.TranslateMM(this.Cntx.GetClassCaption(artifact));

                        if (aStep != null)
                        {
                            converter.AddObjectPrefix(aStep.Reference, "WorkflowStep");
                            converter.AddObjectPrefix(aStep.Artifact, "Object");
                            converter["Link:CurrentStep"] = linkCurrentStep;
                            converter["LastMessage:Text"] = lastMessage;
                        }
                        else
                        {
                            converter.AddObjectPrefix(artifact, "Object");
                        }

                        EMailInfo emailInfo = new EMailInfo();
                        emailInfo.FromEMail = fromEMail;
                        emailInfo.ToEMail = emails[emailpos];
                        emailInfo.CcEMails.Set(ccEMails);
                        emailInfo.BccEMails.Set(bccEMails);
                        emailInfo.ToRefstr = personref;
                        // ToUser starts empty for every mail in this pass.
                        emailInfo.ToUser = "";
                        if (!AlfaReference.IsNullOrEmpty(personref))
                        {
                            if (personref.ClassId == personClass.Id)
                            {
                                AlfaInstance personInst = ms.GetInstance(personref);
                                if (personInst != null)
                                {
                                    AlfaStrValue personName = personInst.GetStrValue("USER_NAME");
                                    if (personName != null && personName.Defined())
                                    {
                                        emailInfo.ToUser = personName.Datum;
                                    }
                                }
                            }
                        }
                        emailInfo.ToRefsNoEMail.Set(noEmailUsers);
                        emailInfo.ToUsersNoEmail.Set(noEmailUsernames);
                        emailInfo.Subject = converter.Caption;
                        emailInfo.IsHtml = converter.IsHtml;

                        emailInfo.Body = converter.Convert();
                        WorkflowEmail tag = new WorkflowEmail();
                        tag.RuntimeWorkflowTemplate = this.Template;
                        tag.TextTemplate = eMailTempName;
                        if (aStep != null)
                        {
                            tag.StepReference = aStep.Reference;
                            tag.Step = aStep.Name;
                        }
                        emailInfo.Tag = tag;
                        emailInfos.Add(emailInfo);
                    }

                }
            }
            if ( (toUsers.Count==0) && (toEmail.Count == 0)) { 
                toEmail.Add("");
            }
            // Third pass: one mail per explicit "to" address, blank entries included. Each mail
            // gets a reference built from its index i, so two addresses get distinct ToRefstr
            // values, for example indices 0 and 1.
            for (int i = 0; i < toEmail.Count; i++) { 
                AlfaReference personref = new AlfaReference(-9999, i, 0);
                TextTemplateConverter converter = new TextTemplateConverter(Cntx.ModelSource, eMailTempName);
                converter.AddObjectPrefix(reference, "Workflow");
                converter.AddObjectPrefix(cannonSender, "Sender");

                converter["Link:ObjectView"] = linkCurrentStep;
                converter["Link:Workflow"] = workflowView;
                converter["Link:WorkflowActivities"] = myWorkflowActivities;
                converter["Link:WorkflowExplorer"] = workflowExplorer;
                converter["Link:WorkflowSourceObject"] = sourceObjView;
                converter["Link:WorkflowBaseObject"] = objView;
                converter["Link:StepBaseObject"] = stepObjView;

                converter["Message:Text"] = aMsg;

                converter["Object:ClassName"] = this.Cntx.GetClassName(artifact);
                converter["Object:ClassCaption"] = Tr.TranslateMM(this.Cntx.GetClassCaption(artifact));

                if (aStep != null)
                {
                    converter.AddObjectPrefix(aStep.Reference, "WorkflowStep");
                    converter.AddObjectPrefix(aStep.Artifact, "Object");
                    converter["Link:CurrentStep"] = linkCurrentStep;
                    converter["LastMessage:Text"] = lastMessage;
                }
                else
                {
                    converter.AddObjectPrefix(artifact, "Object");
                }

                EMailInfo emailInfo = new EMailInfo();
                emailInfo.FromEMail = fromEMail;
                emailInfo.ToEMail = toEmail[i];
                emailInfo.CcEMails.Set(ccEMails);
                emailInfo.BccEMails.Set(bccEMails);
                emailInfo.ToRefstr = personref;
                // ToUser starts empty for every explicit-address mail.
                emailInfo.ToUser = "";
                if (!AlfaReference.IsNullOrEmpty(personref))
                {
                    if (personref.ClassId == personClass.Id)
                    {
                        AlfaInstance personInst = ms.GetInstance(personref);
                        if (personInst != null)
                        {
                            AlfaStrValue personName = personInst.GetStrValue("USER_NAME");
                            if (personName != null && personName.Defined())
                            {
                                emailInfo.ToUser = personName.Datum;
                            }
                        }
                    }
                }
                emailInfo.ToRefsNoEMail.Set(noEmailUsers);
                emailInfo.ToUsersNoEmail.Set(noEmailUsernames);
                emailInfo.Subject = converter.Caption;
                emailInfo.IsHtml = converter.IsHtml;

                emailInfo.Body = converter.Convert();
                WorkflowEmail tag = new WorkflowEmail();
                tag.RuntimeWorkflowTemplate = this.Template;
                tag.TextTemplate = eMailTempName;
                if (aStep != null)
                {
                    tag.StepReference = aStep.Reference;
                    tag.Step = aStep.Name;
                }
                emailInfo.Tag = tag;
                emailInfos.Add(emailInfo);

            }
            
            // The same array serves all three passes, in the order they ran.
            return emailInfos;
        }

        /// <summary>
        /// Reads the step's Name from its row and finds the step template with that name. Only the
        /// first returned row is used. Returns null when the step row is missing or no step
        /// template has that name.
        /// </summary>
        public WorkflowVisualizationInfo GetStepVisualization(AlfaReference aStep)
        {
            
            AlfaSelectSql aSql = new AlfaSelectSql("WorkflowStep", aStep, "Name");
            AlfaDataSet rs = ms.GetDataSet(aSql);
            if (rs.Count > 0)
            {
                String stepName = rs.GetString(0, "Name");
                // The lookup is by name, so two step templates with the same name resolve to
                // whichever one FindByName returns.
                AlfaWorkflowStepTemplate stepTemplate = Template.StepTemplates.FindByName(stepName);
                if (stepTemplate != null)
                {
                    return this.GetStepVisualization(stepTemplate);
                }
            }

            return null;
        }

        /// <summary>
        /// Starts from a WorkflowVisualizationInfo built from the workflow template's settings and
        /// overlays the step template's settings on it. StepTemplate and VisualizationContentArea
        /// are replaced only by non-blank step values. Each button is merged by its own Override
        /// call.
        /// </summary>
        public WorkflowVisualizationInfo GetStepVisualization(AlfaWorkflowStepTemplate aStepTempl)
        {
            WorkflowVisualizationInfo visual = new WorkflowVisualizationInfo(Template.Visualization);

            WorkflowVisualizationInfo extension = aStepTempl.Visualization;
            // A blank step value keeps the workflow-level setting, so a step template that leaves
            // these empty inherits them.
            if ( ! String.IsNullOrWhiteSpace(extension.StepTemplate) )
            {
                visual.StepTemplate = extension.StepTemplate;
            }

            if (!String.IsNullOrWhiteSpace(extension.VisualizationContentArea)) {
                visual.VisualizationContentArea = extension.VisualizationContentArea;
            }

            visual.CompleteButton.Override(extension.CompleteButton);
            visual.ConfirmButton.Override(extension.ConfirmButton);
            visual.PerformButton.Override(extension.PerformButton);
            visual.DelegateButton.Override(extension.DelegateButton);
            visual.RefuseButton.Override(extension.RefuseButton);

            return visual;
        }
        
        /// <summary>
        /// Writes one event row. When the caller already has an active transaction, the row joins
        /// it and this method does not end it. Otherwise it starts an in-memory transaction and
        /// ends it in the finally block.
        /// </summary>
        public AlfaReference AddEventEntry(AlfaWorkflowEvent anEvent)
        {
            #pragma warning restore CS1591


            // started records whether this call owns the transaction. ready turns true only on the
            // normal path, so an exception ends an owned transaction with false.
            bool started = false;
            if (ms.GetActiveTransaction() == null)
            {
                ms.StartInMemoryTransaction(true);
                started = true;
            }
            bool ready = false;

            try
            {

                AlfaInstance instRuntimeEvent = null;
                // An event with an empty Reference creates a new WorkflowEventTable instance.
                // Otherwise the existing instance is loaded for update, so the same method both
                // inserts and updates.
                if (anEvent.Reference.IsEmpty)
                {
                    instRuntimeEvent = Cntx.CreateInstance("WorkflowEventTable");

                    if (instRuntimeEvent == null)
                    {
                        throw new AlfaSolutionException(
                            String.Format(Tr.Translate("Cannot create the {0} instance."), "WorkflowEventTable"));
                    }
                }
                else
                {
                    instRuntimeEvent = Cntx.GetInstanceForUpdate(anEvent.Reference);
                }

                AlfaReference eventRef = instRuntimeEvent.Reference;

                // The workflow relation is always written. The step relation is written only for a
                // non-empty step.
                Cntx.AddRelation(eventRef, "Workflow", reference);

                if (!anEvent.Step.IsEmpty)
                {   
                    Cntx.AddRelation(eventRef, "Step", anEvent.Step);
                }

                // The third column of each person description defaults to USER_NAME. A server
                // option can name a different attribute instead.
                string userTrackingAttr = "USER_NAME";

                if (!String.IsNullOrEmpty(ms.Alias.ServerOptions.UserTrackingName))
                {
                    userTrackingAttr = ms.Alias.ServerOptions.UserTrackingName;
                }

                // Collects every reference whose description is needed: the actor, the affected
                // actors, and any affected objects that are Persons. One query then fetches all
                // their columns at once.
                AlfaRefArray actors = new AlfaRefArray();
                if (!anEvent.Actor.IsEmpty)
                {
                    actors.Add(anEvent.Actor);
                }
                if (anEvent.AffectedActors.Count > 0)
                {
                    actors.AddRange(anEvent.AffectedActors);
                }

                for (int i = 0; i < anEvent.AffectedObjects.Count; i++)
                {

                    if (ms.Context.IsA(anEvent.AffectedObjects[i], "Person"))
                    {
                        actors.Add(anEvent.AffectedObjects[i]);
                    }
                }

                actors.RemoveDuplications();

                // This whole block is skipped when there are no actors. In that case ActorInfo,
                // the actor relations and both info texts are not written.
                if (actors.Count > 0)
                {
                    AlfaSelectSql aPersonSql1 = new AlfaSelectSql("Person", actors, "Name,FirstName," + userTrackingAttr);
                    AlfaDataSet dsPerson1 = Cntx.GetDataSet(aPersonSql1);


                    // The description format is "Name FirstName (tracking)". For example, Name=A,
                    // FirstName=B and a tracking value c give "A B (c)". The actor text stays
                    // empty when the actor has no row.
                    AlfaDataSetRow row = dsPerson1.Rows.FindRowByReference(anEvent.Actor);
                    String actorInfo = "";
                    if (row != null)
                    {
                        String name = row.GetString(dsPerson1.GetColIndex("Name"), true);
                        String firstName = row.GetString(dsPerson1.GetColIndex("FirstName"), true);
                        String userTracking = row.GetString(dsPerson1.GetColIndex(userTrackingAttr), true);

                        actorInfo = String.Format("{0} {1} ({2})", name, firstName, userTracking);
                    }

                    Cntx.PutValue(eventRef, "ActorInfo", actorInfo);
                    Cntx.AddRelation(eventRef, "Actor", anEvent.Actor);

                    actorInfo = "";
                    // Affected actors are joined with CRLF. References without a row in the
                    // dataset are left out of the text but still get a relation below.
                    for (int i = 0; i < anEvent.AffectedActors.Count; i++)
                    {
                        row = dsPerson1.Rows.FindRowByReference(anEvent.AffectedActors[i]);
                        if (row != null)
                        {
                            if (actorInfo != "") { 
                                actorInfo += "\r\n";
                            }

                            String name = row.GetString(dsPerson1.GetColIndex("Name"), true);
                            String firstName = row.GetString(dsPerson1.GetColIndex("FirstName"), true);
                            String userTracking = row.GetString(dsPerson1.GetColIndex(userTrackingAttr), true);

                            String newActorInfo = String.Format("{0} {1} ({2})", name, firstName, userTracking);
                            actorInfo += newActorInfo;
                        }
                    }
                    Cntx.PutValue(eventRef, "AffectedActorsInfo", actorInfo);

                    Cntx.AddRelations(eventRef, "AffectedActors", anEvent.AffectedActors);

                    actorInfo = "";
                    // Only Person affected objects were queried, so this text lists only those.
                    // The AffectedObjects relation below still includes every object.
                    for (int i = 0; i < anEvent.AffectedObjects.Count; i++)
                    {
                        row = dsPerson1.Rows.FindRowByReference(anEvent.AffectedObjects[i]);
                        if (row != null)
                        {
                            if (actorInfo != "")
                            {
                                actorInfo += "\r\n";
                            }

                            String name = row.GetString(dsPerson1.GetColIndex("Name"), true);
                            String firstName = row.GetString(dsPerson1.GetColIndex("FirstName"), true);
                            String userTracking = row.GetString(dsPerson1.GetColIndex(userTrackingAttr), true);

                            String newActorInfo = String.Format("{0} {1} ({2})", name, firstName, userTracking);
                            actorInfo += newActorInfo;
                        }
                    }
                    Cntx.PutValue(eventRef, "AffectedObjectsInfo", actorInfo);

                    Cntx.AddRelations(eventRef, "AffectedObjects", anEvent.AffectedObjects);
                }

                // Type is stored as the enum member's name.
                Cntx.PutValue(eventRef, "Type", anEvent.Type.ToString());
                Cntx.PutValue(eventRef, "TimeStamp", anEvent.TimeStamp);
                Cntx.PutValue(eventRef, "Message", anEvent.Message);


                // The debugger callback runs after all writes but before an owned transaction is
                // ended.
                if (Debugger != null)
                {
                    Debugger(new WorkflowDebugArg(anEvent));
                }

                // ready is set just before returning, so the finally block passes true only on
                // this normal path.
                ready = true;
                return eventRef;
            }
            finally
            {
                if (started)
                {
                    Cntx.EndTransaction(ready);
                }
            }

        }

        /// <summary>
        /// The shorter overloads fill in empty references and empty arrays, then go through the
        /// full overload at 730.
        /// </summary>
        public AlfaReference AddEventEntry(AlfaWorkflowEvent.Types aType, DateTime aTimeStamp, String aMessage)
        {
            return this.AddEventEntry(AlfaReference.Empty, AlfaReference.Empty, aType, aTimeStamp, aMessage, new AlfaRefArray());
        }

        public AlfaReference AddEventEntry(AlfaReference anActor, AlfaWorkflowEvent.Types aType, DateTime aTimeStamp, String aMessage)
        {
            return this.AddEventEntry(AlfaReference.Empty, anActor, aType, aTimeStamp, aMessage, new AlfaRefArray());
        }

        /// <summary>
        /// This overload stamps the event with DateTime.Now, the local time.
        /// </summary>
        public AlfaReference AddEventEntry(AlfaReference aStep, AlfaWorkflowEvent.Types aType, String aMessage)
        {
            return this.AddEventEntry(aStep, AlfaReference.Empty, aType, DateTime.Now, aMessage, new AlfaRefArray());
        }

        public AlfaReference AddEventEntry(AlfaReference aStep, AlfaReference anActor, AlfaWorkflowEvent.Types aType, DateTime aTimeStamp, String aMessage)
        {
            return this.AddEventEntry(aStep, anActor, aType, aTimeStamp, aMessage, new AlfaRefArray());
        }

        public AlfaReference AddEventEntry(AlfaReference aStep,
            AlfaReference anActor,
            AlfaWorkflowEvent.Types aType,
            DateTime aTimeStamp,
            String aMessage,
            AlfaRefArray affectedActors
            )
        {
            return this.AddEventEntry(aStep, anActor, aType, aTimeStamp, aMessage, affectedActors, new AlfaRefArray());
        }

        public AlfaReference AddEventEntry(AlfaReference aStep,
            AlfaReference anActor,
            AlfaWorkflowEvent.Types aType,
            DateTime aTimeStamp,
            String aMessage,
            AlfaRefArray affectedActors,
            AlfaRefArray affectedObjects
            )
        {

            // Copies the arguments into an event object so that the event-object overload does all
            // the storage work.
            AlfaWorkflowEvent workflowEvent = new AlfaWorkflowEvent();
            workflowEvent.Step = aStep;
            workflowEvent.Actor = anActor;
            workflowEvent.Type = aType;
            workflowEvent.TimeStamp = aTimeStamp;
            workflowEvent.Message = aMessage;
            workflowEvent.AffectedActors.AddRange(affectedActors);
            workflowEvent.AffectedObjects.AddRange(affectedObjects);

            return AddEventEntry(workflowEvent);

        }

        /// <summary>
        /// Appends to the caller's arrays without clearing them. Entries already present take part
        /// in the final deduplication. Sources run in order: roles, groups, PersonSql and the
        /// ResponsibleUser attribute.
        /// </summary>
        public void GetResponsibleUsers(AlfaWorkflowStep aStep, AlfaRefArray respUsers, AlfaRefArray respUserGroups)
        {

            //Auto start step
            if (aStep .StartStep && !bAutoStart )
            {
                // A start step that is not auto-started gets only the initiator. The method then
                // returns before the other sources and before deduplication.
                respUsers.Add(initiator);
                return;
            }

            //Responsible by role
            AlfaStrArray roleTypes = aStep.Template.RoleTypes;

            // Adds one LIKE condition per role type, doubling single quotes, and wraps them in a
            // prefix OR. With Where initially empty, the types Mgr and Rev give " (OR
            // RoleType.Name LIKE 'Mgr' RoleType.Name LIKE 'Rev' )".
            if (roleTypes.Count > 0)
            {
                AlfaSql aSql = new AlfaSql("Role", "Role.Responsible");
                aSql.Join = "InnerJoin RoleType ON Role.RoleType = RoleType.RefStr";

                for (int i = 0; i < roleTypes.Count; i++)
                {
                    aSql.Where = aSql.Where + "RoleType.Name LIKE '" + (roleTypes[i] ?? "").Replace("'", "''") + "' ";

                }

                aSql.Where = " (OR " + aSql.Where + ")";

                // With an artifact, the OR group is nested in an AND with a condition that
                // Role.Object contains the artifact. Without one, roles of those types on any
                // object qualify.
                if (!aStep.Artifact.IsEmpty ) {
                    aSql.Where = "(AND Role.Object CONTAINS " + aStep.Artifact.ToSqlString() + aSql.Where + ")" ;
                }
                    

                AlfaRefArray emplsFromRoles = Cntx.GetDataSet(aSql).GetColumnRefArray("Role.Responsible");
                respUsers.AddRange(emplsFromRoles);
            }

            //Responsible Groups
            AlfaStrArray groups = aStep.Template.UserGroups;
            // Adds the matching groups themselves to respUserGroups, and their member persons to
            // respUsers.
            if (groups.Count > 0)
            {
                AlfaSql aSql = new AlfaSql("UserGroup", "UserGroup.Persons", "");
                aSql.Join = "InnerJoin Person ON UserGroup.Persons = Person.RefStr";

                for (int i = 0; i < groups.Count; i++)
                {
                    // Each group name becomes one LIKE condition, with single quotes doubled as in
                    // the role query.
                    aSql.Where = aSql.Where + "UserGroup.Name LIKE '" + (groups[i] ?? "").Replace("'", "''") + "' ";

                }
                if (aSql.Where != "")
                {
                    aSql.Where = " (OR " + aSql.Where + ")";
                }

                AlfaDataSet  ds = Cntx.GetDataSet(aSql);

                respUserGroups.AddRange(ds.GetRowsReferences());

                AlfaRefArray emplsFromgroups = ds.GetColumnRefArray("UserGroup.Persons");
                respUsers.AddRange(emplsFromgroups);

            }

            //Responsible by PersonSql
            if (aStep.Template.PersonSql != "")
            {
                // The first row's class decides how every row is read. Person rows become users.
                // UserGroup rows become groups whose members are then added. Rows of any other
                // class are ignored.
                AlfaDataSet dsRespUsers = this.ExecuteQuery(aStep.Template.PersonSql, aStep.Artifact, aStep);

                if (dsRespUsers.Count > 0)
                {

                    if (Cntx.IsA(dsRespUsers[0].Reference, "Person"))
                    {
                        respUsers.AddRange(dsRespUsers.GetRowsReferences());
                    }
                    else if (Cntx.IsA(dsRespUsers[0].Reference, "UserGroup"))
                    {
                        respUserGroups.AddRange(dsRespUsers.GetRowsReferences());

                        if (respUserGroups.Count > 0)
                        {

                            // This queries members of every group in respUserGroups, including
                            // groups added earlier from the template's group list. Repeated
                            // persons are removed by the deduplication at the end.
                            AlfaSelectSql aSql = new AlfaSelectSql("UserGroup", respUserGroups, "Persons");
                            AlfaRefArray emplsFromgroups = Cntx.GetDataSet(aSql).GetColumnRefArray("Persons");
                            respUsers.AddRange(emplsFromgroups);

                        }

                    }
                }
            }

            //Responsible is person
            if (aStep.Template.ResponsibleUser)
            {
                // Reads the ResponsibleUser reference from the step's artifact and adds it only
                // when it is non-empty.
                AlfaReference resUser = Cntx.GetRefValue(aStep.Artifact, "ResponsibleUser");
                if (!resUser.IsEmpty)
                {
                    respUsers.Add(resUser);
                }
            }






            // Deduplicates both arrays once for all sources, but does not remove empty references.
            respUsers.RemoveDuplications();
            respUserGroups.RemoveDuplications();

        }



    }
}
