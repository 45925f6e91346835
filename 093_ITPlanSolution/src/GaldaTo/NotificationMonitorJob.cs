/*
 * Emails notifications about the objects returned by a monitor's object query to the people
 * returned by a recipient query that runs once per object. Init loads the system monitor defaults,
 * which RunMonitor uses for the profile name and the consolidation setting. RunMonitor first
 * checks the end date, the schedule and an optional job-name filter. It stores the new
 * last-execution time, runs the object query with the previous time as a variable and expands user
 * groups into persons. It then inverts the results into one object list per recipient and renders
 * a template per object, sending either one mail per object or one consolidated mail. The static
 * aLogMonitorName carries the current monitor's label into the log messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using ITPlanSolution;

namespace GaldaTo
{
    /// <summary>
    /// Classe <c>NotificationMonitorJob</c> es una clase destinada a ser usada como
    /// tarea asíncrona. Envía notificaciones a los usuarios monitoreados.
    /// </summary>
    [AlfaClass("ClassHandler")]
    public class NotificationMonitorJob : ObjectMonitorJob
    {
        /// <summary>
        /// Being static, this label is shared by every instance and holds whichever monitor ran
        /// last. It is the monitor name, prefixed by the monitor ID when one is set.
        /// </summary>
        public static string aLogMonitorName = "";

        /// <summary>
        /// Definiciones por defecto para monitores.
        /// </summary>
        protected SystemMonitorDefaultDef defaultInfo;

        public NotificationMonitorJob() : base()
        {
        }

        /// <summary>
        /// Inicializa la tarea.
        /// </summary>
        /// <returns>Si se pudo inicializar, <c>true</c>, en caso contrario, <c>false</c>.</returns>
        public override bool Init()
        {
            if(!base.Init())
            {
                return false;
            }
            defaultInfo = SystemMonitorDefaultDef.GetFromDB(Cntx);

            return true;
        }

        /// <summary>
        /// Ejecuta el monitor. Envía notificaciones a los usuarios monitoreados.
        /// </summary>
        /// <param name="aBatchJobRef">Referencia de la instancia monitor.</param>
        /// <returns>Si termina exitosamente, <c>true</c>, en caso contrario, <c>false</c>.</returns>
        /// <is_change_tracking_implemented>False</is_change_tracking_implemented>
        protected override bool RunMonitor(AlfaReference aBatchJobRef)
        {
            IAlfaLogWriter log = Cntx.LogWriter;

            monitorRef = aBatchJobRef;
            monitorInst = Cntx.GetInstance(monitorRef);
            if (monitorInst == null)
            {
                return false;
            }

            // The default profile name is replaced by the NAME of the monitor's Profile when one
            // is set; CreateObjectViewLink may use it when building links.
            monitorProfileName = defaultInfo.Profile;
            AlfaReference profileRef = Cntx.GetRefValue(monitorRef, "Profile");
            if (!profileRef.IsEmpty)
            {
                monitorProfileName = Cntx.GetStrValue(profileRef, "NAME");
            }

            //Is the monitor ready to run.
            DateTime curDate = DateTime.Today;
            DateTime endDate = Cntx.GetDateTimeValue(monitorInst, "EndDate");
            // MinValue means no end date. The monitor still runs on its end date and stops from
            // the following day.
            if (endDate != DateTime.MinValue)
            {
                if (endDate < curDate)
                {
                    return false;
                }
            }
            DateTime startDate = Cntx.GetDateTimeValue(monitorInst, "StartDate");
            string frequency = Cntx.GetStrValue(monitorInst, "Frequency");
            // Work is done only on the date GetNextExecutionDate returns for the start date and
            // frequency.
            if (MonitorManager.GetNextExecutionDate(startDate, frequency) != curDate)
            {
                return false;
            }

            string aMonitorName = Cntx.GetStrValue(monitorInst, "Name");
            aLogMonitorName = aMonitorName;
            string aMonitorID = Cntx.GetStrValue(monitorInst, "ID");
            if (!string.IsNullOrEmpty(aMonitorID))
            {
                aLogMonitorName = aMonitorID + " " + aMonitorName;
            }
            // When the job was given name arguments, a monitor with a non-blank name runs only if
            // one argument matches it, ignoring case. Example: with the argument "daily", a
            // monitor named "Daily" runs and one named "Weekly" is skipped. A blank monitor name
            // always runs.
            if (this.JobName_OptionalArgValue.Count > 0 &&
                !string.IsNullOrWhiteSpace(aMonitorName) &&
                !this.JobName_OptionalArgValue.Any(s => s.Equals(aMonitorName, StringComparison.OrdinalIgnoreCase)))
            {
                log.WriteInfo($"{SolTr.Translate("--- Notification Monitor: ")} {aLogMonitorName} : {SolTr.Translate(" is not currently executed.")}");
                return false;
            }

            string query = Cntx.GetStrValue(monitorInst, "InlineQuery");
            if (query == "")
            {
                log.WriteInfo(SolTr.Translate("--- Notification Monitor: ") + aLogMonitorName + " : " + SolTr.Translate("The object query must be defined for the notification monitor."));
                return false;
            }

            string rcvrQuery = Cntx.GetStrValue(monitorInst, "RecipientQuery");
            if (rcvrQuery == "")
            {
                log.WriteInfo(SolTr.Translate("--- Notification Monitor: ") + aLogMonitorName + " : " + SolTr.Translate("The recipient query must be defined for the notification monitor."));
                return false;
            }

            // The stored time is read before SetLastExecution runs, so the queries below receive
            // the previous run's time. A monitor that never ran uses the current time instead.
            DateTime lastExecution = Cntx.GetDateTimeValue(monitorInst, "LastExecution");
            if(lastExecution == DateTime.MinValue)
            {
                lastExecution = DateTime.Now;
            }
            string lastExecutionSql = AlfaSql.GetDateTimeSql(lastExecution, Cntx.ModelSource.DatabaseDriver);
            bool committed = false;
            // SetLastExecution runs in its own committed transaction, before any query or mail.
            Cntx.StartTransaction();
            try 
            {
                SetLastExecution();
                committed = true;
            }
            finally 
            {
                Cntx.EndTransaction(committed);
            }

            // The same SQL date value is offered under both the colon and the at-sign variable
            // names.
            AlfaNameValueCollection evalVariables = new AlfaNameValueCollection();
            evalVariables.Add(":LAST_EXECUTION", lastExecutionSql);
            evalVariables.Add("@LAST_EXECUTION", lastExecutionSql);

            Hashtable userGrpHash = new Hashtable();

            List<Tuple<AlfaReference, RefHashArray>> notifiedObjectsRecipients = new List<Tuple<AlfaReference, RefHashArray>>();

            int userGrpClassId = Cntx.GetClassId("UserGroup");
            int personClassId = Cntx.GetClassId("Person");

            GeneralQueryExecutor queryExecutor = new GeneralQueryExecutor(Cntx.ModelSource);

            AlfaDataSet notifiedObjects = queryExecutor.ExecuteQuery(query, "", AlfaReference.Empty, AlfaReference.Empty, evalVariables);
            RefHashArray processed = new RefHashArray();
            // Duplicate object rows are skipped, so the recipient query runs at most once per
            // object. Every distinct object is added to processed, even one with no recipients.
            for (int i = 0; i < notifiedObjects.Count; i++)
            {
                AlfaReference notifiedObjRef = notifiedObjects[i].Reference;
                if (processed.Contains(notifiedObjRef))
                {
                    continue;
                }
                else
                {
                    processed.Adjoin(notifiedObjRef);
                    evalVariables["@BASE"] = "";
                    // The recipient query receives the current object as its base reference. @BASE
                    // is set to an empty string before each call.
                    AlfaDataSet recipientsDS = queryExecutor.ExecuteQuery(rcvrQuery, "", notifiedObjRef, AlfaReference.Empty, evalVariables);
                    if (!AlfaDataSet.IsNullOrEmpty(recipientsDS))
                    {
                        RefHashArray recipientsHash = new RefHashArray();
                        AlfaRefArray rcvrs = recipientsDS.GetRowsReferences();
                        // Only UserGroup and Person references from the recipient rows are used.
                        // Each group's Persons are read once per run and cached in userGrpHash.
                        AlfaRefArray userGroups = rcvrs.GetArrayIfClass(userGrpClassId, true);
                        for (int u = 0; u < userGroups.Count; u++)
                        {
                            AlfaReference userGrp = userGroups[u];
                            AlfaRefArray usersInGroup = (AlfaRefArray)userGrpHash[userGrp];
                            if (usersInGroup == null)
                            {
                                usersInGroup = Cntx.GetRefArrayValue(userGrp, "Persons");
                                userGrpHash.Add(userGrp, usersInGroup);
                            }
                            recipientsHash.Adjoin(usersInGroup);
                        }
                        AlfaRefArray users = rcvrs.GetArrayIfClass(personClassId, true);
                        recipientsHash.Adjoin(users);

                        notifiedObjectsRecipients.Add(new Tuple<AlfaReference, RefHashArray>(notifiedObjRef, recipientsHash));
                    }
                }
            }

            AlfaRefImageArray notifiedObjectImages = Cntx.ModelSource.GetRefImages(processed.RefArray, " ");
            Hashtable htImages = new Hashtable();
            for (int im = 0; im < notifiedObjectImages.Count; im++)
            {
                AlfaRefImage imgRec = notifiedObjectImages[im];
                htImages[imgRec.Reference] = imgRec.Image;
            }

            RefHashArray teceiversHash = new RefHashArray();
            Hashtable rcvrs_ntfObjsHash = new Hashtable();
            // Inverts the object-to-recipients lists into recipient-to-objects lists.
            // teceiversHash gathers each distinct recipient the first time it appears. Example: A
            // with p1 and p2, plus B with p2, gives p1 mapped to A and p2 mapped to A and B.
            foreach (Tuple<AlfaReference, RefHashArray> curNtfRcvrs in notifiedObjectsRecipients)
            {
                AlfaReference ntfObjRef = curNtfRcvrs.Item1;
                RefHashArray rcvrs = curNtfRcvrs.Item2;
                for (int r = 0; r < rcvrs.RefArray.Count; r++)
                {
                    AlfaReference rcvrRef = rcvrs.RefArray[r];
                    RefHashArray forRcvr = (RefHashArray)rcvrs_ntfObjsHash[rcvrRef];
                    if (forRcvr == null)
                    {
                        forRcvr = new RefHashArray();
                        rcvrs_ntfObjsHash[rcvrRef] = forRcvr;
                        teceiversHash.Adjoin(rcvrRef);
                    }
                    forRcvr.Adjoin(ntfObjRef);
                }
            }

            PersonInfoArray receiversInfo = PersonManager.GetPersonInfo(Cntx, teceiversHash.RefArray);
            TextTemplateConverter textConverter = null;
            // A template typed into the monitor takes precedence over a named TextTemplate. An
            // empty TextTemplate falls back to "NotificationMonitorDefault".
            string inlTempl = Cntx.GetStrValue(monitorInst, "InlineTemplate");
            if (inlTempl != "")
            {
                textConverter = new TextTemplateConverter(Cntx.ModelSource);
                textConverter.Text = inlTempl;
                textConverter.Caption = SolTr.Translate("Notification Monitor");
            }
            else 
            {
                string textTemplate = Cntx.GetStrValue(monitorInst, "TextTemplate");
                if (textTemplate == "")
                {
                    textTemplate = "NotificationMonitorDefault";
                }
                textConverter = new TextTemplateConverter(Cntx.ModelSource, textTemplate);
            }
            if (textConverter != null)
            {
                if(string.IsNullOrEmpty(textConverter.Caption))
                {
                    textConverter.Caption = SolTr.Translate("Notification Monitor");
                }
            }
            string captionTempl = textConverter.Caption +" ("+ aMonitorName + ")";
            // Every notification is sent from the address of the system person "MonitorManager".
            string monitorMailAddress = PersonManager.CreateSystemPersonInfo(Cntx, "MonitorManager").EMail;

            for (int p = 0; p < receiversInfo.Count; p++)
            {
                PersonInfo recipientRecord = receiversInfo[p];
                string recipientEmail = recipientRecord.EMail;
                RefHashArray recipientNotifiedObjects = (RefHashArray)rcvrs_ntfObjsHash[recipientRecord.Reference];
                // A recipient with no collected objects gets no mail.
                if (recipientNotifiedObjects == null 
                    || recipientNotifiedObjects.Count == 0)
                {
                    continue;
                }
                // One converter serves all recipients and objects. Its locale, links, image, type
                // and object prefixes are reset for each object before Convert.
                textConverter.SetLocale(recipientRecord.Locale);
                 
                AlfaStrArray txBodys = new AlfaStrArray();
                AlfaStrArray capDatas = new AlfaStrArray();
                for (int i = 0; i < recipientNotifiedObjects.RefArray.Count; i++)
                {
                    AlfaReference notifiedObjRef = recipientNotifiedObjects.RefArray[i];
                    string notifiedObjClassName = Cntx.GetClassName(notifiedObjRef);
                    string notifiedObjImage = (string)htImages[notifiedObjRef];
                    if (string.IsNullOrEmpty(notifiedObjImage))
                    {
                        // An object with no image text is shown as a translated "Unknown Object".
                        notifiedObjImage = SolTr.Translate("Unknown Object");
                    }
                    string assignViewUrl = CreateObjectViewLink(notifiedObjRef);

                    textConverter["Link:ObjectView"] = assignViewUrl;
                    textConverter["Object:Image"] = notifiedObjImage;
                    textConverter["Object:ObjectType"] = CommonUtil.GetClassTrCaption(Cntx, notifiedObjClassName);
                    textConverter.AddObjectPrefix(notifiedObjRef, "Object");
                    textConverter.AddObjectPrefix(recipientRecord.Reference, "Person");
                    textConverter.AddObjectPrefix(recipientRecord.Reference, "Receiver");

                    string notificationBody = textConverter.Convert();
                    txBodys.Add(notificationBody);

                    if (textConverter != null)
                    {
                        if (string.IsNullOrEmpty(textConverter.Caption))
                        {
                            textConverter.Caption = SolTr.Translate("Notification Monitor");
                        }
                    }
                    string capData = textConverter.Caption + " (" + aMonitorName + ")";
                    capDatas.Add(capData);
                }

                try
                {
                    // In consolidated mode all bodies are joined with a blank line into a single
                    // mail, and the caption rendered for the first object becomes its subject.
                    // Example: three objects produce one mail instead of three.
                    if (defaultInfo.ConsolidatedNotificationMail && txBodys.Count > 0)
                    {
                        string[] fData = new string[1];
                        fData[0] = txBodys.ToDelimeterString("\n\n");
                        txBodys.Clear();
                        txBodys.Add(fData[0]);

                        fData[0] = capDatas[0];
                        capDatas.Clear();
                        capDatas.Add(fData[0]);
                    }
                    // Otherwise body i is sent with caption i, so each object gets its own mail.
                    for (int i = 0; i < txBodys.Count; i++)
                    {
                        Cntx.SendMail("", monitorMailAddress, recipientEmail, capDatas[i], txBodys[i], "", "", textConverter != null && textConverter.IsHtml);
                    }
                }
                catch (Exception ex)
                {
                    // A send error is logged, and the loop continues with the remaining
                    // recipients.
                    if (Cntx.LogWriter != null)
                    {
                        Cntx.LogWriter.WriteError(SolTr.Translate("An error has occurred registering the email: ") + ex.Message);
                    }
                }
                LogHelper.WriteDebug(LogSubjects.Jobs, SolTr.Translate("--- Notification Monitor: ") + aLogMonitorName + " : " + SolTr.Translate("An email has been sent to: ") + " " + recipientRecord.Name + SolTr.Translate(" Email:") + " " + recipientEmail);
                log.WriteInfo(SolTr.Translate("--- Notification Monitor: ") + aLogMonitorName + " : " + SolTr.Translate("An email has been sent to: ") + recipientRecord.Name + SolTr.Translate(" Email:") + recipientEmail);
                string message = string.Format(SolTr.Translate("{0} monitor(s) of '{1}' have been executed"), aLogMonitorName, MonitorClassName);
                LogHelper.WriteDebug(LogSubjects.Jobs, message);
            }
            return true;
        }

        /// <summary>
        /// Devuelve "NotificationMonitor", nombre de la clase asociada al monitor.
        /// </summary>
        protected override string MonitorClassName { get => "NotificationMonitor"; }
    }
}
