/*
 * Finds the objects returned by a monitor's stored query that have no Assignment created by this
 * monitor yet. It creates one assignment per such object for that object's responsible person, and
 * can email each person a summary. Init loads the system-wide monitor defaults and the default
 * assignee and originator persons; RunMonitor reads these, so Init must have succeeded before it
 * runs. RunMonitor checks the monitor's end date and schedule, runs the query and drops objects
 * that are already assigned. It then groups the remaining rows by person and, for each person,
 * creates the assignments in a separate transaction before sending mail.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Net;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using ITPlanSolution;

namespace GaldaTo
{
    /// <summary>
    /// Classe <c>ConsistencyMonitorJob</c> es una clase destinada a ser usada como
    /// tarea asíncrona. Revisa que los objetos de un tipo en particular tengan sus
    /// respectivas asignaciones (assignaments).
    /// </summary>
    [AlfaClass("ClassHandler")]
    public class ConsistencyMonitorJob : ObjectMonitorJob
    {
        /// <summary>
        /// Definiciones por defecto para monitores.
        /// </summary>
        protected SystemMonitorDefaultDef defaultInfo;

        /// <summary>
        /// Persona por defecto responsable ante las asignaciones.
        /// </summary>
        protected PersonInfo defaultAsignee;

        /// <summary>
        /// Persona quien origina las asignaciones.
        /// </summary>
        protected PersonInfo defaultOriginator;

        public ConsistencyMonitorJob() : base()
        {
        }

        /// <summary>
        /// Inicializa la tarea.
        /// </summary>
        /// <returns>Si se pudo inicializar, <c>true</c>, en caso contrario, <c>false</c>.</returns>
        public override bool Init()
        {
            // If the base initialisation fails, the defaults below are never loaded and the job
            // reports failure.
            if (!base.Init())
            {
                return false;
            }
            defaultInfo = SystemMonitorDefaultDef.GetFromDB(Cntx);
            // These resolved persons are the last fallbacks in RunMonitor. Rows with no usable
            // responsible user go to defaultAsignee, and defaultOriginator is used when the
            // monitor itself names no originator.
            defaultAsignee = PersonManager.GetPersonInfo(Cntx, defaultInfo.Assignee);
            defaultOriginator = PersonManager.GetPersonInfo(Cntx, defaultInfo.Originator);

            return true;
        }

        /// <summary>
        /// Ejecuta el monitor. Revisa que los objetos de un tipo en particular tengan sus
        /// respectivas asignaciones (assignaments).
        /// </summary>
        /// <param name="aBatchJobRef">Referencia de la instancia monitor.</param>
        /// <returns>Si termina exitosamente, <c>true</c>, en caso contrario, <c>false</c>.</returns>
        /// <is_change_tracking_implemented>False</is_change_tracking_implemented>
        protected override bool RunMonitor(AlfaReference aBatchJobRef)
        {
            IAlfaLogWriter log = Cntx.LogWriter;

            // monitorRef and monitorInst are kept in inherited fields because later steps relate
            // each new assignment back to monitorRef as its CreatorObject.
            monitorRef = aBatchJobRef;
            monitorInst = Cntx.GetInstance(monitorRef);
            if (monitorInst == null)
            {
                return false;
            }

            // The profile name starts as the system default and is replaced by the NAME of the
            // monitor's own Profile when one is set. It is later passed to the assignment and
            // start-page link builders.
            monitorProfileName = defaultInfo.Profile;
            AlfaReference profileRef = Cntx.GetRefValue(monitorRef, "Profile");
            if (!profileRef.IsEmpty)
            {
                monitorProfileName = Cntx.GetStrValue(profileRef, "NAME");
            }

            // DateTime.MinValue means no end date is set. A monitor whose end date is today still
            // runs, and one that ended yesterday stops here.
            DateTime curDate = DateTime.Today;
            DateTime endDate = Cntx.GetDateTimeValue(monitorInst, "EndDate");
            if (endDate != DateTime.MinValue)
            {
                if (endDate < curDate)
                {
                    return false;
                }
            }
            DateTime startDate = Cntx.GetDateTimeValue(monitorInst, "StartDate");
            string frequency = Cntx.GetStrValue(monitorInst, "Frequency");
            // The monitor does real work only on the day GetNextExecutionDate returns for its
            // start date and frequency. On any other day the run ends with false.
            if (MonitorManager.GetNextExecutionDate(startDate, frequency) != curDate)
            {
                return false;
            }


            string name = Cntx.GetStrValue(monitorInst, "Name");
            string query = Cntx.GetStrValue(monitorInst, "InlineQuery");
            // Without an inline query there is nothing to check, so the run is logged and reported
            // as unsuccessful.
            if (query == "")
            {
                log.WriteInfo(Tr.Translate("--- Consistency Monitor: ") + name + " : " + Tr.Translate("An Briritor query has not been defined for the monitor."));
                return false;
            }

            // Collects the objects that already own an Assignment whose CreatorObject contains
            // this monitor. Because every assignment created below gets that relation, a later run
            // does not assign the same object again.
            AlfaSql sql = new AlfaSql("Assignment", "BelongsTo", "");
            sql.Where = "CreatorObject Contains " + monitorRef.ToSqlString();
            AlfaRefArray objWithAs = Cntx.GetDataSet(sql).GetColumnRefArray("BelongsTo");
            objWithAs.RemoveEmpty();
            objWithAs.RemoveDuplications();

            RefHashArray objWithoutAs = new RefHashArray();

            GeneralQueryExecutor queryExecutor=new GeneralQueryExecutor(Cntx.ModelSource);

            AlfaRefArray objs = queryExecutor.ExecuteQuery(query, "", AlfaReference.Empty, AlfaReference.Empty).GetRowsReferences();

            int numObjHasAs = 0;
            int numEmpty = 0;
            // Sorts each query row into one of three cases. Empty references are counted as
            // invalid, already-assigned objects are counted, and the rest are collected. Example:
            // rows A, empty, B, A, with A already assigned, give numEmpty 1, numObjHasAs 2 and
            // objWithoutAs holding B.
            for (int i = 0; i < objs.Count; i++)
            {
                AlfaReference objRef = objs[i];

                if (objRef.IsEmpty)
                {
                    numEmpty++;
                    continue;
                }

                if (objWithAs.Contains(objRef))
                {
                    numObjHasAs++;
                }
                else
                {
                    objWithoutAs.Adjoin(objRef);
                }
            }
            if (numEmpty > 0)
            {
                log.WriteWarning(Tr.Translate("--- Consistency Monitor: ") + name + " : " + numEmpty.ToString() + " " + Tr.Translate("rows with empty or invalid object's reference returned by query"));
            }
            if (numObjHasAs > 0)
            {
                log.WriteInfo(Tr.Translate("--- Consistency Monitor: ") + name + " : " + numObjHasAs.ToString() + " " + Tr.Translate("objects already have assignments"));
            }

            // Having no unassigned objects counts as a successful run.
            if (objWithoutAs.RefArray.Count == 0)
            {
                log.WriteInfo(Tr.Translate("--- Consistency Monitor: ") + name + " : " + Tr.Translate("There are no objects for monitor"));
                return true;
            }

            // The class of the first unassigned object is used for the whole set. The select below
            // reads every collected reference as that class.
            AlfaReference monitoredRef = objWithoutAs.RefArray[0];
            string monitoredClass =  Cntx.GetClassName(monitoredRef);
            if (monitoredClass == "")
            {
                log.WriteError(Tr.Translate("--- Consistency Monitor: ") + name + " : " + Tr.Translate("Class not found for monitored objects") + "(" + monitoredRef.ToString() + ")");
                return false;
            }

            // The caption columns come from the class's ImageProperties when that setting is
            // non-empty; otherwise the Name property is used.
            string captionProp = "Name";
            AlfaClassSettings settings = Cntx.ModelSource.Solution.GetClassSettings(monitoredClass, false);
            if(settings!=null)
            {
                if(settings.ImageProperties != "")
                {
                    captionProp = settings.ImageProperties;
                }
            }

            // Each row of ds is later addressed by its index r, and the groups built below store
            // these indexes.
            string visibleProps = captionProp + ",ID,ResponsibleUser";
            AlfaSelectSql sql2 = new AlfaSelectSql(monitoredClass, objWithoutAs.RefArray, visibleProps, "");
            AlfaDataSet ds = Cntx.GetDataSet(sql2);

            // The distinct responsible users and the monitor's own default assignee and originator
            // are resolved together, in a single PersonManager call.
            AlfaRefArray responsibleList = ds.GetColumnRefArray("ResponsibleUser");
            responsibleList.RemoveEmpty();
            responsibleList.RemoveDuplications();

            AlfaReference defAssigneeRef = Cntx.GetRefValue(monitorInst, "DefaultAssignee");
            AlfaReference defOriginatorRef = Cntx.GetRefValue(monitorInst, "DefaultOriginator");

            if (!defAssigneeRef.IsEmpty)
            {
                responsibleList.Adjoin(defAssigneeRef);
            }
            if (!defOriginatorRef.IsEmpty)
            {
                responsibleList.Adjoin(defOriginatorRef);
            }

            PersonInfoArray responsibleInfo = PersonManager.GetPersonInfo(Cntx, responsibleList);

            PersonInfo assigneeInfo = null;
            PersonInfo originatorInfo = null;
            PersonInfo noAssigneeInfo = new PersonInfo();

            // Assignee fallback: the monitor's DefaultAssignee when it resolves to a person,
            // otherwise the system default loaded by Init.
            if (!defAssigneeRef.IsEmpty)
            {
                assigneeInfo = responsibleInfo.Find(defAssigneeRef);
            }
            if (assigneeInfo == null)
            {
                assigneeInfo = defaultAsignee;
            }

            if (!defOriginatorRef.IsEmpty)
            {
                originatorInfo = responsibleInfo.Find(defOriginatorRef);
            }
            // Originator fallback: the monitor's DefaultOriginator, then the system default, then
            // a system person created under the name "ConsistencyMonitor".
            if (originatorInfo == null)
            {
                originatorInfo = defaultOriginator;
            }
            if (originatorInfo == null)
            {
                originatorInfo = PersonManager.CreateSystemPersonInfo(Cntx, "ConsistencyMonitor");
            }

            // Groups row indexes by the person who will receive them, keyed by the PersonInfo
            // instance. A row whose ResponsibleUser does not resolve goes to assigneeInfo, or to
            // the noAssigneeInfo marker when that is null too. Example: rows 0 and 2 owned by P
            // and row 1 with no owner give P mapped to 0 and 2, and the assignee mapped to 1.
            Hashtable targetHash = new Hashtable();
            for (int r = 0; r < ds.Count; r++)
            {
                AlfaReference responsibleRef = ds.GetReference(r, "ResponsibleUser");

                PersonInfo tInfo = null;
                if (!responsibleRef.IsEmpty)
                {
                    tInfo = responsibleInfo.Find(responsibleRef);
                }
                if (tInfo == null)
                {
                    tInfo = assigneeInfo;
                }
                if (tInfo == null)
                {
                    tInfo = noAssigneeInfo;
                }

                AlfaIntArray personObj = (AlfaIntArray)targetHash[tInfo];
                if (personObj == null)
                {
                    personObj = new AlfaIntArray();
                    targetHash.Add(tInfo, personObj);
                }
                personObj.Add(r);
            }

            // A negative correction period falls back to 7 days. Zero is kept, which makes the
            // assignments due today.
            int correctionPeriod = Cntx.GetIntValue(monitorInst, "CorrectionPeriod");
            if (correctionPeriod < 0)
            {
                correctionPeriod = 7;
            }
            bool mandatory = Cntx.GetBoolValue(monitorInst, "Mandatory");
            string assignementType = AssignmentType.Optional;

            if (mandatory)
            {
                assignementType = AssignmentType.Mandatory;
            }

            // Only a template configured on the monitor sets monitorHasTextTemplate. That flag
            // later makes the template's caption the mail subject instead of the mail template's
            // caption.
            string assignmentTextTemplate = Cntx.GetStrValue(monitorInst, "TextTemplate");
            bool monitorHasTextTemplate = false;
            if (assignmentTextTemplate == "")
            {
                assignmentTextTemplate = "ConsistencyMonitorDefault";
            }
            else
            {
                monitorHasTextTemplate = true;
            }

            TextTemplateConverter assignmentTextConverter = new TextTemplateConverter(Cntx.ModelSource, assignmentTextTemplate);

            //Mail settings
            TextTemplateConverter mailConverter = null;
            string mailCaption = "";
            // The mail converter exists only when the solution option enables assignment mails.
            // The mail step below is guarded by the same flag.
            bool sendMail = SolutionOptionsManager.GetOptions(Cntx).SendAssignmentMails;
            if (sendMail)
            {
                mailConverter = new TextTemplateConverter(Cntx.ModelSource, "ConsistencyMonitorMail");
            }

            AlfaReference defaultOriginatorRef = AlfaReference.Empty;
            if (originatorInfo != null)
            {
                defaultOriginatorRef = originatorInfo.Reference;
            }

            foreach (DictionaryEntry entry in targetHash)
            {
                PersonInfo responsibleInfoRec = (PersonInfo)entry.Key;
                AlfaIntArray objects = (AlfaIntArray)entry.Value;
                
                // Rows with no assignee at all create nothing. Their captions are only listed in a
                // warning.
                if (responsibleInfoRec == noAssigneeInfo)
                {
                    AlfaStrArray captions = new AlfaStrArray();
                    for (int i = 0; i < objects.Count; i++)
                    {
                        int rNo = objects[i];

                        string objCaption = ds.GetCombinedString(rNo, captionProp, " ", true);

                        captions.Add(objCaption);
                    }
                    string warnMessage = "--- Consistency Monitor: " + name + " : There are no assignee for the following objects:";
                    warnMessage += "\r\n";
                    warnMessage += captions.ToText();
                    log.WriteWarning(warnMessage);
                    continue;
                } 

                // The originator's sender address becomes the From address of the mail sent to
                // this person.
                string originatorName =  originatorInfo.GetSenderMail();
                string responsibleMail = responsibleInfoRec.EMail;
                string responsibleName = responsibleInfoRec.FirstName +" "+ responsibleInfoRec.Name;

                AlfaStrArray txBody = new AlfaStrArray();

                bool commited = false;
                // Each person's assignments are created in a separate transaction. commited
                // becomes true only after every object in the group succeeds. If an exception
                // escapes, the finally block rolls back this group and logs it, and the exception
                // leaves RunMonitor, so later groups are not processed.
                Cntx.StartTransaction();
                AlfaRefArray newAssigns= new AlfaRefArray();
                try
                {
                    for (int i = 0; i < objects.Count; i++)
                    {
                        int rNo = objects[i];

                        AlfaReference rowRef = ds[rNo].Reference;
                        AlfaReference personRef = responsibleInfoRec.Reference;
                        string objCaption = ds.GetCombinedString(rNo, captionProp, " ", true);
                        string objectID = ds.GetString(rNo, "ID");

                        // The due date is today plus the correction period. With the default of 7
                        // it falls one week from today.
                        DateTime execDate = curDate.AddDays(correctionPeriod);

                        string assignmentCaption = name + " " + objCaption;

                        string desc = "";

                        //Text template
                        if (assignmentTextConverter != null)
                        {
                            // One converter is reused for every object, so each pass overwrites
                            // its object prefix, locale and placeholder values before Convert.
                            assignmentTextConverter.AddObjectPrefix(rowRef, "Object");
                            assignmentTextConverter.SetLocale(responsibleInfoRec.Locale);
                            assignmentTextConverter["Object:Image"] = objCaption;
                            assignmentTextConverter["Object:ObjectType"] = CommonUtil.GetClassTrCaption(Cntx, monitoredClass);
                            desc = assignmentTextConverter.Convert();

                            if (monitorHasTextTemplate)
                            {
                                // mailCaption is overwritten for every object, so the caption
                                // rendered for the last object is kept.
                                mailCaption = assignmentTextConverter.Caption;
                            }
                        }
                        // The assignment instance is created first so that its reference can be
                        // passed to CreateAssignment. The CreatorObject relation added afterwards
                        // is what the query at the start of RunMonitor relies on in later runs.
                        var objFile = Cntx.CreateInstance("Assignment");

                        AlfaReference asignRef = objFile.Reference;
                        newAssigns.Add( asignRef);
                        objFile.PutValue("Description", desc);
                        //register assignment
                        AssignmentManager.CreateAssignment(Cntx, asignRef, assignmentCaption, assignementType, execDate, rowRef, defaultOriginatorRef, personRef);

                        Cntx.AddRelation(asignRef, "CreatorObject", monitorRef);

                        string assignViewUrl = AssignmentManager.CreateObjectViewLink(Cntx, asignRef, "", monitorProfileName);
                        // The HTML body gets one anchor per assignment, separated by a line break,
                        // with its description HTML-encoded. The plain-text body gets the
                        // description, the link and a blank line.
                        if (mailConverter != null)
                        {
                            if (mailConverter.IsHtml)
                            {
                                if (txBody.Count > 0)
                                {
                                    txBody.Add("<br/>");
                                }
                                txBody.Add(string.Format("<a href=\"{0}\">{1}</a>", assignViewUrl, WebUtility.HtmlEncode(desc)));
                            }
                            else
                            {
                                txBody.Add(desc);
                                txBody.Add(assignViewUrl);
                                txBody.Add("");
                            }
                        }
                    }
                    commited = true;
                }
                finally
                {
                    Cntx.EndTransaction(commited);
                    if (commited)
                    {
                        string message = string.Format("{0} assignments created for person {1} ({2})", objects.Count, responsibleName, responsibleMail);
                        log.WriteInfo(Tr.Translate("--- Consistency Monitor: ") + name + " : " + message);
                    }
                    else
                    {
                        log.WriteInfo(Tr.Translate("--- Consistency Monitor: ") + name + " : " + Tr.Translate("Transaction Rollback"));
                    }
                }

                //Register mail
                if (commited && sendMail)
                {
                    // Mail is sent only after the group's transaction committed. The collected
                    // links fill the Link:Assignments placeholder, and the start-page link fills
                    // both the home and received-assignments placeholders.
                    mailConverter.SetLocale(responsibleInfoRec.Locale);
                    mailConverter.AddObjectPrefix(responsibleInfoRec.Reference, "Person");
                    string homeStartPageUrl = AssignmentManager.CreateAssignmentsLink(Cntx, monitorProfileName);
                    string assignViewUrls = txBody.ToText();
                    mailConverter["Link:HomeStart"] = homeStartPageUrl;
                    mailConverter["Link:ReceivedAssignments"] = homeStartPageUrl;
                    mailConverter["Link:Assignments"] = assignViewUrls;

                    string mailCap = mailConverter.Caption;
                    if (monitorHasTextTemplate)
                    {
                        mailCap = mailCaption;
                    }
                    string txMail = mailConverter.Convert();

                    try
                    {
                        // A failure while sending is logged and does not undo the assignments that
                        // were already committed. The loop then moves on to the next person.
                        Cntx.SendMail("", originatorName, responsibleMail, mailCap, txMail, "", "", mailConverter!=null && mailConverter.IsHtml);
                    }
                    catch (Exception ex)
                    {
                        log.WriteError(SolTr.Translate("An error has occurred registering the email: ") + ex.Message);
                    }
                }
            }

            // true is returned once every group has been handled, including groups with no
            // assignee, which only produce warnings.
            return true;
        }

        /// <summary>
        /// Devuelve "ConsistencyMonitor", nombre de la clase asociada al monitor.
        /// </summary>
        protected override string MonitorClassName { get => "ConsistencyMonitor"; }
    }
}
