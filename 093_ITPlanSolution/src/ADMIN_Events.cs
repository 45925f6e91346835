/*
 * Builds a tree-shaped list of event-bus records for a presentation view and runs the view's
 * action buttons. OnGetData reads filter values from the view's context object and loads the
 * visible event templates. It then queries the ALFA_EVENT_BUS table with SQL text built from those
 * filters and drops rows whose template is missing or whose time is out of range. Finally it lays
 * out one root row, optional group rows, one row per template and one leaf per event. Instance
 * fields carry the previous call's filters and displayed references, so an admin-mode refresh with
 * unchanged filters can report newly appeared events. OnExecuteAction copies an event as a new
 * pending one on Retry, or starts or stops monitoring events; both constructors run Init first so
 * state labels can be mapped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Security;
using System.Drawing;
using System.Text;
using Microsoft.Win32;

using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore.Events;
using AlfaCore.DatabaseTableUsageModel;

using PrideRen;
using MibeNor;
using ZendeLin;

using QuanoLix;
using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore.Events;
using AlfaCore.DatabaseTableUsageModel;
namespace ITPlanSolution
{
    /// <summary>
    /// Instances keep state between OnGetData calls. bInit and userRef are settled on the first
    /// call. The sel* fields and aRefs hold the previous call's filters and displayed event
    /// references for the comparison near the end of OnGetData.
    /// </summary>
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class ADMIN_Events : AlfaExecutable
    {
        /// <summary>
        /// False until the first OnGetData call resolves userRef; after that userRef is not read
        /// again, so a later change of the base reference has no effect on this instance.
        /// </summary>
        private bool bInit;
        /// <summary>
        /// When false, the query is limited to userRef's events and the context user filter is
        /// replaced by userRef. The USER_INFO column is left out, template rows get a reference
        /// with a negated class id, and no new references are reported.
        /// </summary>
        private bool bAdminMode;
        /// <summary>
        /// The user whose events are shown outside admin mode: the Person passed as base reference,
        /// or else the current user.
        /// </summary>
        private AlfaReference userRef = AlfaReference.Empty;
        /// <summary>
        /// Start and end of the date filter from the latest call; DateTime.MinValue means no bound,
        /// as the range checks below treat it.
        /// </summary>
        private DateTime selStartDate;
        private DateTime selEndDate;
        /// <summary>
        /// Parsed filter lists from the latest call; their ToString forms are compared with the
        /// next call's to detect a filter change.
        /// </summary>
        private AlfaStrArray selTypes = new AlfaStrArray();
        private AlfaStrArray selStates = new AlfaStrArray();
        private AlfaStrArray selNames = new AlfaStrArray();
        /// <summary>
        /// Connection filter of the latest call; an empty reference adds no condition to the query.
        /// </summary>
        private AlfaReference selConnection = AlfaReference.Empty;
        /// <summary>
        /// User filter of the latest call, used in the query only in admin mode.
        /// </summary>
        private AlfaReference selUser = AlfaReference.Empty;
        /// <summary>
        /// Event-bus references shown by the previous admin-mode call. Reloaded from the context
        /// "DataSet" value at the start of each call and written back at the end, so the list
        /// survives between calls through the context.
        /// </summary>
        private AlfaRefArray aRefs = new AlfaRefArray();
        /// <summary>
        /// Class looked up once by name and used to create temporary instances whose references
        /// identify group rows.
        /// </summary>
        private AlfaClass tmpClass = null;
        /// <summary>
        /// Maps readable state labels to the stored EventStates strings; filled by Init and used to
        /// turn incoming state labels back into database values.
        /// </summary>
        private Hashtable statuses = new Hashtable();
        /// <summary>
        /// One temporary-instance reference per group name. Entries are added once and reused on
        /// every later call, so a group row keeps the same reference across refreshes.
        /// </summary>
        private Dictionary<string, AlfaReference> aGroupRefs = new Dictionary<string, AlfaReference>();
        
        /// <summary>
        /// Initializes a new instance of <see cref="ADMIN_Events"/>
        /// </summary> 
        public ADMIN_Events()
        {
            // The parameterless constructor always starts in admin mode.
            this.bAdminMode = true;
            this.Init();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ADMIN_Events"/>
        /// </summary> 
        public ADMIN_Events(bool admin)
        {
            this.bAdminMode = admin;
            this.Init();
        }

        /// <summary>
        /// A change takes effect on the next OnGetData call; it does not re-resolve userRef once
        /// bInit is set.
        /// </summary>
        public bool AdminMode
        {
            get { return bAdminMode; }
            set { bAdminMode = value; }
        }
		
		 /// <summary>
		 /// Clears and refills the seven label-to-state pairs, so calling it again leaves the same
		 /// content rather than adding duplicates.
		 /// </summary>
		 public void Init()
        {
		statuses.Clear();
		    statuses["Executing"] = EventStates.EXECUTING.ToString();
            statuses["Pending"] = EventStates.PENDING.ToString();
            statuses["Error"] = EventStates.ERROR.ToString();
            statuses["Canceled"] = EventStates.CANCELED.ToString();
            statuses["Execution Error"] = EventStates.EXECUTION_ERROR.ToString();
            statuses["Finished"] = EventStates.FINISHED.ToString();
            statuses["Execution Forcefully Terminated"] = EventStates.EXECUTION_FORCEFULLY_TERMINATED.ToString();
        }

        /// <summary>
        /// Rebuilds the view's data set on each call. It reads filters, prunes templates and
        /// records, and then builds the tree in two passes. The first pass creates group and
        /// template rows for every remaining template in sorted order. The second adds one leaf per
        /// record under its template row, up to 300 records. Afterwards it counts each template's
        /// events, reports new references in admin mode and stores the displayed references back
        /// into the context.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData"),]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Any exception is stored in the view's ErrorState. Since the data set is assigned
            // near the end, a failure before that leaves the view without a new data set from this
            // call.
            try
            {
                // Optimization for performance: 
                if (tmpClass == null)
                {
                    //The class will be used for parent rows. Evaluate once. 
                    tmpClass = Cntx.ModelSource.FindClassByName("CntxDummy");
                }
                // name, type and state become SQL IN lists such as ('A','B'); an empty string
                // means that filter is not applied.
                string name = "";
                string type = "";
                string state = "";
                string search = "";
                // Each previous value is captured as text before the field is overwritten, so the
                // end of the method can tell whether any filter changed.
                AlfaReference refObj = Cntx.GetRefValue(anObject.ContextReference, "User");
                string prevUser = selUser.ToString();//the previously user
                selUser = refObj;

                refObj = Cntx.GetRefValue(anObject.ContextReference, "Connection");
                string prevConnection = selConnection.ToString();//the previously connection
                selConnection = refObj;

                string prevName = selNames.ToString();//the previously name string
                string prevType = selTypes.ToString();//the previously type string
                string prevState = selStates.ToString();//the previously state string

                // Free-text search matched later against MESSAGE and CALLBACK_MESSAGE.
                search = Cntx.GetStrValue(anObject.ContextReference, "SearchText");//the new search text
                // Outside admin mode the context user is ignored. This runs before the first-call
                // block below, so on the very first call userRef is still empty here; selUser only
                // reaches the query in admin mode.
                if (!bAdminMode)
                {
                    prevUser = userRef.ToString();
                    selUser = userRef;
                }
                DateTime prevStartDate = selStartDate;
                DateTime prevEndDate = selEndDate;
                // Reads back the references this method stored in the context on its previous
                // call.
                aRefs = Cntx.GetRefArrayValue(anObject.ContextReference, "DataSet");

                // Runs only on the first call; the base reference decides whose events a non-admin
                // view shows.
                if (!this.bInit)
                {
                    //Test if its passed from the relationtree 
                    if (Cntx.IsA(anObject.BaseReference, "Person"))
                    {
                        userRef = anObject.BaseReference;
                    }
                    else
                    {
                        userRef = Cntx.GetCurrentUser().Reference;
                    }
                    this.bInit = true;
                }

                // Dates come from the context each call; an unset date reads as DateTime.MinValue
                // and then imposes no bound.
                DateTime start = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
                DateTime end = Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");
                selStartDate = start;
                selEndDate = end;
                ////Names
                string names = Cntx.GetStrValue(anObject.ContextReference, "Names", false);
                // Names are separated by line breaks and each single quote is doubled. For example
                // "A" and "B'x" become ('A','B''x').
                selNames = new AlfaStrArray(names, "\r\n");
                if (selNames.Count > 0)
                {
                    name = "(";
                    for (int i = 0; i < selNames.Count; i++)
                    {
                        if (i > 0)
                        {
                            name += ",'" + selNames[i].Replace("'", "''") + "'";
                        }
                        else
                        {
                            name += "'" + selNames[i].Replace("'", "''") + "'";
                        }
                    }
                    name += ")";
                }
                ////States
                names = Cntx.GetStrValue(anObject.ContextReference, "States", false);
                // States are comma separated, unlike names.
                selStates = new AlfaStrArray(names, ",");
                state = "";
                if (selStates.Count > 0)
                {
                    state = "(";
                    for (int i = 0; i < selStates.Count; i++)
                    {
                        string state_lcl = selStates[i];
                        bool inner_check = false;

                        // Each incoming state is compared with every key; the first match replaces
                        // it with the stored enum string.
                        IDictionaryEnumerator eEnumerator = (IDictionaryEnumerator)statuses.GetEnumerator();
                        while (eEnumerator.MoveNext())
                        {
                            DictionaryEntry eachCode = (DictionaryEntry)eEnumerator.Current;
                            string etec = (string)eachCode.Key;
                            string descrp = (string)eachCode.Value;
                            // States arrive as translated display labels. Each one is mapped back
                            // to the stored enum string by comparing it with the translation of
                            // each key, for example the translated "Execution Error" becomes
                            // EventStates.EXECUTION_ERROR.ToString(). A label with no match is only
                            // upper-cased.
                            if (Tr.TranslateMM(etec) == state_lcl)
                            {
                                state_lcl = descrp;
                                inner_check = true;
                                break;
                            }
                        }

                        // An unmatched state is sent as its upper-case text, e.g. "pending"
                        // becomes "PENDING", which equals the stored form when the label already
                        // was the enum name.
                        if (inner_check == false)
                        {
                            state_lcl = state_lcl.ToUpper();
                        }

                        // The same quoting as for names, giving for example ('PENDING','ERROR').
                        if (i > 0)
                        {
                            state += ",'" + state_lcl.Replace("'", "''") + "'";
                        }
                        else
                        {
                            state += "'" + state_lcl.Replace("'", "''") + "'";
                        }

                    }
                    state += ")";
                }
                ////Types
                string strAux = Cntx.GetStrValue(anObject.ContextReference, "Types", false);
                if (strAux.Contains("\r\n"))
                {
                    selTypes = new AlfaStrArray(strAux, "\r\n");
                }
                else
                {
                    selTypes = new AlfaStrArray(strAux, ",");
                }
                type = "";
                if (selTypes.Count > 0)
                {
                    type = "(";
                    for (int i = 0; i < selTypes.Count; i++)
                    {
                        if (i > 0)
                        {
                            type += ",'" + selTypes[i].Replace("'", "''") + "'";
                        }
                        else
                        {
                            type += "'" + selTypes[i].Replace("'", "''") + "'";
                        }
                    }
                    type += ")";
                }

                // Only states or a set date count as query parameters. When present, templates
                // that end up with no matching record are removed from the tree. Name, type,
                // connection and search filters do not trigger this pruning.
                bool bhasQueryParameters = false;
                if (selStates.Count > 0 || start > DateTime.MinValue || end > DateTime.MinValue)
                {
                    bhasQueryParameters = true;
                }

                // Templates are read from the database only when the in-memory list is empty, so
                // later calls reuse the loaded list.
                if (Cntx.ModelSource.EventManager.EventTemplates.Count == 0)
                {
                    Cntx.ModelSource.EventManager.ReadFromDatabase();
                }
                AEMF_EventTemplateArray eTmp = Cntx.ModelSource.EventManager.EventTemplates;
                //Filtram dupa visibility
                AEMF_EventTemplateArray evts1 = new AEMF_EventTemplateArray();
                // Only templates marked Visible reach the tree.
                for (int m = 0; m < eTmp.Count; m++)
                {
                    if (eTmp[m].Visibility == Visibility.Visible)
                    {
                        evts1.Add(eTmp[m]);
                    }
                }
                int total = 0;
                int odd = 0;
                AEMF_EventTemplateArray evts = new AEMF_EventTemplateArray();
                // A template passes when its event type text occurs in the quoted type list and,
                // if names were given, when its name is one of selNames. The survivors are copied
                // to evts.
                for (int m = 0; m < evts1.Count; m++)
                {
                    total++;
                    string event_type = evts1[m].EventType.ToString();

                    if (!string.IsNullOrEmpty(type))
                    {
                        if (!type.Contains(event_type))
                        {
                            continue;
                        }
                    }

                    if (!string.IsNullOrEmpty(name))
                    {
                        if (!selNames.Contains(evts1[m].Name))
                        {
                            continue;
                        }                        
                    }
                    
                    evts.Add(evts1[m]);
                    odd++;
                }

                // The output columns; USER_INFO exists only in admin mode, which is why every
                // later access to it is guarded by bAdminMode.
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.IsTree = true;
                ds.AddColumn("ALFA_EVENT_BUS.REFSTR", AlfaValueType.Reference, true);
                ds.AddColumn("ALFA_EVENT_BUS.OCCURRENCE_TIME", AlfaValueType.DateTime, true);
                ds.AddColumn("ALFA_EVENT_BUS.START_TIME", AlfaValueType.DateTime, true);
                ds.AddColumn("ALFA_EVENT_BUS.CONNECTION_NAME", AlfaValueType.String, true);
                ds.AddColumn("ALFA_EVENT_BUS.STATE", AlfaValueType.String, true);
                ds.AddColumn("ALFA_EVENT_BUS.MESSAGE", AlfaValueType.String, true);
                ds.AddColumn("ALFA_EVENT_BUS.CALLBACK_STATE", AlfaValueType.String, true);                
                ds.AddColumn("ALFA_EVENT_BUS.CALLBACK_MESSAGE", AlfaValueType.String, true);                
                ds.AddColumn("ALFA_EVENT_BUS.A_COMMENT", AlfaValueType.String, true);                
                ds.AddColumn("ALFA_EVENT_BUS.TRIGGER_TYPE", AlfaValueType.String, true);
                ds.AddColumn("ALFA_EVENT_BUS.SENDER", AlfaValueType.String, true);
                if (bAdminMode)
                {
                    ds.AddColumn("ALFA_EVENT_BUS.USER_INFO", AlfaValueType.String, true);
                }
                ds.AddColumn("TreeNode", AlfaValueType.String, true);
                ds.AddColumn("ALFA_EVENT_BUS.EVENT_TYPE", AlfaValueType.String, true);

              // Tree rows are linked by row id with four levels. Row numbers are shown only when
              // the view is not embedded in another content area.
              ds.Info = new AlfaDataSetInfo();
              ds.TreeInfoType = DSTreeInfoType.RowId;
              ds.Info.TreeLevel = 4;
              ds.Info.ShowRowNumbers = (anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded);
              // The tree column gets a header of a single space passed through SolTr.Translate.
              ds.Info.CreateColInfo(SolTr.Translate(" "), ds.GetColIndex("TreeNode"));
                AlfaClass eblClass = Cntx.ModelSource.FindClassByTechName("ALFA_EVENT_BUS");

                string aux = SolTr.Translate("Event Type");
                ds.Info.CreateColInfo(aux, ds.GetColIndex("ALFA_EVENT_BUS.EVENT_TYPE"));
                ds.Info.CreateColInfo(SolTr.Translate("Event Reference"), ds.GetColIndex("ALFA_EVENT_BUS.REFSTR"));
                aux = SolTr.Translate("Event Status");
                ds.Info.CreateColInfo(aux, ds.GetColIndex("ALFA_EVENT_BUS.STATE"));
                ds.Info.CreateColInfo(SolTr.Translate("Event Callback Status"), ds.GetColIndex("ALFA_EVENT_BUS.CALLBACK_STATE"));
                aux = SolTr.Translate("Occurrence Time");
                // Both time columns use the full date/time pattern of the model's current culture.
                ds.Info.CreateColInfo(aux, ds.GetColIndex("ALFA_EVENT_BUS.OCCURRENCE_TIME")).ValueFormat = Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                ds.Info.CreateColInfo(SolTr.Translate("Start Time"), ds.GetColIndex("ALFA_EVENT_BUS.START_TIME")).ValueFormat = Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                aux = SolTr.Translate("Connection");
                ds.Info.CreateColInfo(aux, ds.GetColIndex("ALFA_EVENT_BUS.CONNECTION_NAME"));
                aux = SolTr.Translate("Comment");
                ds.Info.CreateColInfo(aux, ds.GetColIndex("ALFA_EVENT_BUS.A_COMMENT"));
                aux = SolTr.Translate("Trigger Type");
                ds.Info.CreateColInfo(aux, ds.GetColIndex("ALFA_EVENT_BUS.TRIGGER_TYPE"));
                aux = SolTr.Translate("Sender");
                ds.Info.CreateColInfo(aux, ds.GetColIndex("ALFA_EVENT_BUS.SENDER"));
                if (bAdminMode)
                {
                    aux = SolTr.Translate("User Information");
                    ds.Info.CreateColInfo(aux, ds.GetColIndex("ALFA_EVENT_BUS.USER_INFO"));
                }
                
                // Style used for the root row.
                AlfaDataSetRowInfo parentInfo = DSStyle.GetObjectGroupInfo(ds);

                // Wildcard expansion runs only for a non-empty search. Quotes are then doubled and
                // '*' becomes SQL '%', so a search "err*" ends up as err% in a LIKE clause.
                if (!string.IsNullOrEmpty(search))
                {
                    search = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(search);
                }
                search = search.Replace("'", "''");
                search = search.Replace("*", "%");

                //////////////
                string nativeString = ""; 
                // WHERE 1 = 1 lets every optional condition start with AND. The query is always
                // limited to one trigger type constant.
                nativeString += "SELECT S.* ";
                nativeString += " FROM ALFA_EVENT_BUS S WHERE 1 = 1 ";
                nativeString += " AND TRIGGER_TYPE = '" + EventTriggerTypes.BRIRITOR.ToString() + "' ";

                // Non-admin views see only events whose USER_ID is userRef.
                if (!bAdminMode)
                {
                    nativeString += " AND S.USER_ID = " + userRef.ToSqlString();
                }

                if (!string.IsNullOrEmpty(type))
                {
                    nativeString += " AND S.EVENT_TYPE IN " + type;
                }

                if (!string.IsNullOrEmpty(name))
                {
                    nativeString += " AND S.NAME IN " + name;
                }

                if (!string.IsNullOrEmpty(state))
                {
                    // A state filter matches when either the event state or the callback state is
                    // in the list.
                    nativeString += " AND ( S.STATE IN " + state + " OR S.CALLBACK_STATE IN " + state + ")";
                }
                
                // Connection and user conditions compare with LIKE against each reference's SQL
                // text form.
                if (!AlfaReference.IsNullOrEmpty(selConnection))
                {
                    nativeString += " AND S.CONNECTION LIKE " + selConnection.ToSqlString();
                }

                if (bAdminMode && !AlfaReference.IsNullOrEmpty(selUser))
                {
                    nativeString += " AND S.USER_ID LIKE " + selUser.ToSqlString();
                }         
                    
                if (!string.IsNullOrEmpty(search))
                {
                    nativeString += " AND ( S.MESSAGE LIKE '" + search +
                                        "' OR S.CALLBACK_MESSAGE LIKE '" + search + "') ";
                }
                // Records come back grouped by template name and newest first within a name. The
                // 300-record cap below keeps the first 300 in this order, and the leaves of each
                // template are added newest first.
                nativeString += " ORDER BY S.NAME ASC, S.OCCURRENCE_TIME DESC ";
                AlfaNativeSql qd = new AlfaNativeSql(nativeString);
                AlfaDataSet records = Cntx.ModelSource.GetDataSetSql(qd);
                
                // The index advances only when a row is kept, because RemoveAt shifts the next row
                // into the current position.
                int ind = 0;
                while (ind < records.Count)
                {
                    // Each record's template is looked up by NAME among the filtered templates;
                    // records of templates dropped by type, name or visibility are removed.
                    AEMF_EventTemplate el = evts.Find(delegate (AEMF_EventTemplate ev) { return ev.Name == records.GetString(ind, "NAME"); });
                    if (el == null)
                    {
                        records.Rows.RemoveAt(ind);
                        continue;
                    }
                    if (string.IsNullOrEmpty(el.EventType.ToString()))
                    {
                        records.Rows.RemoveAt(ind);
                        continue;
                    }
                    // Hide events if not admin mode (but only for private events - public or system can safely be displayed)
                    if (!bAdminMode && el.Visibility == Visibility.Hidden)
                    {
                        records.Rows.RemoveAt(ind);
                        continue;
                    }
                    // Rows earlier than the start date are dropped. The end bound applies only
                    // when an end date is set; with no start date no row is earlier than
                    // DateTime.MinValue.
                    DateTime qwe1 = records.GetDate(ind, "OCCURRENCE_TIME");
                    DateTime qwe2 = records.GetDate(ind, "OCCURRENCE_TIME");
                    // Filter daca e in range
                    if (qwe1 < start)
                    {
                        records.Rows.RemoveAt(ind);
                        continue;
                    }
                    if ((end != DateTime.MinValue) && (qwe2 > end))
                    {
                        records.Rows.RemoveAt(ind);
                        continue;
                    }
                    ind++;
                }
                // Drops templates with no remaining record, so state or date filtering does not
                // leave empty template nodes. Without those parameters every filtered template
                // appears even when it has no events.
                if (bhasQueryParameters)
                {
                    total = 0;
                    odd = 0;
                    int m = 0;
                    while (m < evts.Count)
                    {
                        bool got_state = false;
                        // A linear scan of all records per template; the cost grows with templates
                        // times records.
                        for (int i = 0; i < records.Count; i++)
                        {
                            if (records.GetString(i, "NAME") == evts[m].Name)
                            {
                                got_state = true;
                                break;
                            }
                        }
                        if (!got_state)
                        {
                            evts.RemoveAt(m);
                            continue;
                        }
                        odd++;
                        m++;
                    }
                }

                // Calculate the number of rows that are to be displayed.
                int breakAfter = records.Count;
                // Check if the table has more than MaxRows entries and display caption bar message in this case; limit the number of loops if necessary
                if (records.Count > 300)
                {
                    // Display caption bar notice if table has too many entries and store the fact in the parent presentation object
                    anObject.CaptionBarType = CaptionBarType.Warning;
                    anObject.CaptionBarString = " " + string.Format(SolTr.Translate("The first {0} results are displayed."), 300);
                }

                // count is the number of leaf rows built: all records, or 300 when there are more.
                int count = breakAfter;
                if (records.Count > 300)
                {
                    count = 300;
                }

                // The root row's label shows shown and total counts, e.g. 450 records give "Events
                // 300(450)".
                AlfaDataSetRow aux_row = ds.AddEmptyRow();
                aux_row.RowInfo = parentInfo;

                string event_name = SolTr.Translate("Events") + " " + count.ToString() + "(" + records.Count.ToString() + ")";
                aux_row.Values[ds.GetColIndex("TreeNode")].Set(event_name);
                aux_row.IsExpanded = true;
                aux_row.Reference = AlfaReference.Empty;
                // Each template becomes a "group<sep>name" string so a single sort orders groups
                // and the templates inside them. An ungrouped template uses its own name as the
                // group key, e.g. "Zeta<sep>Zeta", so it sorts among the group names.
                AlfaStrArray aNamesGroup = new AlfaStrArray();
                //Create the Grouping
                for (int m = 0; m < evts.Count; m++)
                {
                    string group = evts[m].Group;
                    if (string.IsNullOrEmpty(group))
                    {
                        group = evts[m].Name;
                    }
                    aNamesGroup.Add(group + "<sep>" + evts[m].Name);
                }
                aNamesGroup.Sort();
                for (int m = 0; m < aNamesGroup.Count; m++)
                {
                    // Splits the sorted string back into group key and template name at the
                    // separator.
                    int sepIndex = aNamesGroup[m].IndexOf("<sep>");
                    string group = aNamesGroup[m].Substring(0, sepIndex);
                    string eventName = aNamesGroup[m].Substring(sepIndex + "<sep>".Length);

                    AEMF_EventTemplate el = evts.Find(delegate (AEMF_EventTemplate ev) { return ev.Name == eventName; });
                    // For ungrouped templates the borrowed name is discarded, so the template row
                    // goes directly under the root row.
                    if (string.IsNullOrEmpty(el.Group))
                    {
                        group = null;
                    }
                    if (!(group == null))
                    {
                        // A group's reference is created only the first time its name is seen, in
                        // this or any earlier call.
                        if (!aGroupRefs.ContainsKey(group))
                        {
                            aGroupRefs.Add(group, Cntx.ModelSource.CreateTmpInstance(tmpClass).Reference);
                        }
                    }
                    AlfaDataSetRow parent = null;
                    if (!string.IsNullOrEmpty(group))
                    {
                        // Looks for an existing group row by Tag among the rows GetAllChildRows
                        // returns; one is created only if none is found, so each group appears
                        // once.
                        if (aux_row.HasChildren)
                        {
                            AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                            aux_row.GetAllChildRows(rows);
                            for (int i = 0; i < rows.Count; i++)
                            {
                                if (((string)rows[i].Tag) == group)
                                {
                                    parent = rows[i];
                                    break;
                                }
                            }
                        }
                        if (parent == null)
                        {
                            // A new group row takes its reference from aGroupRefs and its name as
                            // both Tag and label.
                            parent = aux_row.CreateSubRow();
                            parent.IsExpanded = true;
                            AlfaReference rgref = null;
                            aGroupRefs.TryGetValue(group, out rgref);
                            parent.Reference = rgref;
                            parent.Tag = group;
                            parent.Values[ds.GetColIndex("TreeNode")].Set(group);
                        }
                    }
                    else
                    {
                        parent = aux_row;
                    }

                    AlfaDataSetRow subParent = null;
                    // A template row is found by Tag, the template reference's text, so each
                    // template gets one row under its parent.
                    if (!string.IsNullOrEmpty(el.Name))
                    {
                        if (parent != null && parent.HasChildren)
                        {
                            AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                            parent.GetAllChildRows(rows);
                            for (int i = 0; i < rows.Count; i++)
                            {
                                if (((string)rows[i].Tag) == el.Reference.ToString())
                                {
                                    subParent = rows[i];
                                    break;
                                }
                            }
                        }
                        if (subParent == null)
                        {
                            subParent = parent.CreateSubRow();
                            // Outside admin mode the row reference negates the class id, e.g.
                            // class 12 and instance 5 give (-12, 5); in admin mode the template
                            // reference is used as is.
                            int eclass = el.Reference.ClassId * (-1);
                            int eref = el.Reference.InstanceId;
                            if(bAdminMode)
                                subParent.Reference = el.Reference;
                            else
                                subParent.Reference = new AlfaReference(eclass, eref);
                            subParent.Tag = el.Reference.ToString();
                            subParent.Values[ds.GetColIndex("TreeNode")].Set(el.Name);
                            subParent.IsExpanded = true;
                            //Create The chields for Rows
                            AlfaDataSetRow subParentChields = subParent.CreateSubRow();
                            subParentChields.Values[ds.GetColIndex("TreeNode")].Set(SolTr.Translate("Triggered Event(s)") + ": ");
                            subParentChields.RowInfo = new AlfaDataSetRowInfo(Color.Black, ColorTranslator.FromHtml("#F5F5F5"));
                            subParentChields.Reference = new AlfaReference(el.Reference.ClassId * (-1), el.Reference.InstanceId * (-1), 0);
                        }
                    }
                }
                AlfaClass class_event = Cntx.ModelSource.FindClassByName("ALFA_EVENT_TEMPLATE");
                aux_row.IsExpanded = true;
                //Create the nodes 
                for (int i = 0; i < count; i++)
                {
                    AEMF_EventTemplate el = evts.Find(delegate (AEMF_EventTemplate ev) { return ev.Name == records.GetString(i, "NAME"); });
                    AlfaDataSetRow root = null;
                    // Finds the template's group row under the root by Tag. If none exists, one is
                    // created here with its own header child, whose reference uses the class id
                    // times -2.
                    if (!string.IsNullOrEmpty(el.Group))
                    {
                        if (aux_row.HasChildren)
                        {
                            AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                            aux_row.GetAllChildRows(rows);
                            for (int j = 0; j < rows.Count; j++)
                            {
                                if (((string)rows[j].Tag) == el.Group)
                                {
                                    root = rows[j];
                                    break;
                                }
                            }
                        }
                        if (root == null)
                        {
                            root = aux_row.CreateSubRow();
                            root.Tag = el.Group;
                            AlfaReference rgref = null;
                            aGroupRefs.TryGetValue(el.Group, out rgref);
                            root.Reference = rgref;
                            root.Values[ds.GetColIndex("TreeNode")].Set(el.Group);

                            //Create The chields for Rows
                            AlfaDataSetRow root_chields = root.CreateSubRow();
                            root_chields.Values[ds.GetColIndex("TreeNode")].Set(SolTr.Translate("Triggered Event(s)") + ": ");
                            root_chields.RowInfo = new AlfaDataSetRowInfo(Color.Black, ColorTranslator.FromHtml("#F5F5F5"));
                            root_chields.Reference = new AlfaReference(el.Reference.ClassId * (-2), el.Reference.InstanceId * (-1), 0);
                        }
                        root.IsExpanded = true;
                    }
                    else
                    {
                        root = aux_row;
                    }

                    // Finds or creates the template row under root by its reference text, using
                    // the same reference rule as the grouping pass.
                    AlfaDataSetRow parent = null;
                    if (!string.IsNullOrEmpty(el.Name))
                    {
                        if (root.HasChildren)
                        {
                            AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                            root.GetAllChildRows(rows);
                            for (int j = 0; j < rows.Count; j++)
                            {
                                if (((string)rows[j].Tag) == el.Reference.ToString())
                                {
                                    parent = rows[j];
                                    break;
                                }
                            }
                        }
                        if (parent == null)
                        {
                            if (root == null)
                            {
                                parent = aux_row.CreateSubRow();
                            }
                            else
                            {
                                parent = root.CreateSubRow();
                            }
                            int eclass = el.Reference.ClassId * (-1);
                            int eref = el.Reference.InstanceId;
                            if (bAdminMode)
                                parent.Reference = el.Reference;
                            else
                                parent.Reference = new AlfaReference(eclass, eref);
                            parent.Tag = el.Reference.ToString();
                            parent.IsExpanded = true;
                            parent.Values[ds.GetColIndex("TreeNode")].Set(el.Name);
                        }
                    }
                    // The event leaf goes under the template row, or under root when the template
                    // has no name.
                    AlfaDataSetRow row = null;
                    if (parent != null)
                    {
                        parent.IsExpanded = true;
                        row = parent.CreateSubRow();
                    }
                    else
                    {
                        row = root.CreateSubRow();
                    }

                    row.IsExpanded = true;
                    // Leaf reference and Tag are the event record's REFSTR; these event-bus
                    // references are what the new-reference check and aRefs collect.
                    row.Reference = records.GetReference(i, "REFSTR");
                    row.Tag = records.GetReference(i, "REFSTR").ToString();
                    row.Values[ds.GetColIndex("ALFA_EVENT_BUS.REFSTR")].Set(records.GetReference(i, "REFSTR"));
                    row.Values[ds.GetColIndex("ALFA_EVENT_BUS.OCCURRENCE_TIME")].Set(records.GetDate(i, "OCCURRENCE_TIME"));
                    row.Values[ds.GetColIndex("ALFA_EVENT_BUS.START_TIME")].Set(records.GetDate(i, "START_TIME"));
                    string eventState = records.GetString(i, "STATE");
                    string callback_state = records.GetString(i, "CALLBACK_STATE");
                    // A row is marked "Error" when either state is one of four failure states. For
                    // example, STATE FINISHED with CALLBACK_STATE CANCELED still marks it.
                    if (eventState == EventStates.ERROR.ToString()
                        || callback_state == EventStates.ERROR.ToString()
                        || eventState == EventStates.EXECUTION_ERROR.ToString()
                        || callback_state == EventStates.EXECUTION_ERROR.ToString()
                        || eventState == EventStates.CANCELED.ToString()
                        || callback_state == EventStates.CANCELED.ToString()
                        || eventState == EventStates.EXECUTION_FORCEFULLY_TERMINATED.ToString()
                        || callback_state == EventStates.EXECUTION_FORCEFULLY_TERMINATED.ToString())
                    {
                        row.Category = "Error";
                    }

                    // The stored upper-case value is lowered, title-cased for the current culture
                    // and its underscores turned into spaces, e.g. "PENDING" becomes "Pending".
                    // The result is then passed to Tr.TranslateMM.
                    eventState = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(eventState.ToLower());
                    eventState = eventState.Replace("_", " ");

                    callback_state = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(callback_state.ToLower());
                    callback_state = callback_state.Replace("_", " ");

                    row.Values[ds.GetColIndex("ALFA_EVENT_BUS.STATE")].Set(Tr.TranslateMM(eventState));
                    row.Values[ds.GetColIndex("ALFA_EVENT_BUS.CALLBACK_STATE")].Set(Tr.TranslateMM(callback_state));
                    row.Values[ds.GetColIndex("ALFA_EVENT_BUS.EVENT_TYPE")].Set(Tr.TranslateMM(records.GetString(i, "EVENT_TYPE")));
                    row.Values[ds.GetColIndex("ALFA_EVENT_BUS.A_COMMENT")].Set(records.GetString(i, "A_COMMENT"));
                    row.Values[ds.GetColIndex("ALFA_EVENT_BUS.SENDER")].Set(records.GetString(i, "SENDER"));
                    row.Values[ds.GetColIndex("ALFA_EVENT_BUS.TRIGGER_TYPE")].Set(records.GetString(i, "TRIGGER_TYPE"));
                    AlfaReference usrID = records.GetReference(i, "USER_ID");
                    // USER_INFO is written only in admin mode, where the column exists; a missing
                    // value is shown as an empty string.
                    string StracceptPrivileges = records.GetString(i, "USER_INFO");
                    if (bAdminMode)//AND ESTE ADMIN
                    {
                        if (String.IsNullOrEmpty(StracceptPrivileges))
                        {
                            row.Values[ds.GetColIndex("ALFA_EVENT_BUS.USER_INFO")].Set("");
                        }
                        else
                        {
                            row.Values[ds.GetColIndex("ALFA_EVENT_BUS.USER_INFO")].Set(StracceptPrivileges);
                        }
                    }
                    // The connection name comes from a separate query per leaf, up to 300 queries
                    // per call. A record with no connection reference and no name found is
                    // labelled with Tr.Translate("Self").
                    AlfaReference ConnectionID = records.GetReference(i, "CONNECTION");
                    string ConnectionName = ""; 
                    string sqlQuery = "SELECT NAME FROM BRIRITOR_DBCONNECTION WHERE REFSTR = '" + ConnectionID.ToString() + "'";
                    AlfaDataSet ds1 = Cntx.ModelSource.GetDataSetSql(sqlQuery);
                    if (ds1 != null && (ds1.Count > 0))
                    {
                        ConnectionName = ds1.GetString(0, "NAME");
                    }
                    if (string.IsNullOrEmpty(ConnectionName) && AlfaReference.IsNullOrEmpty(ConnectionID))
                    {
                        ConnectionName = Tr.Translate("Self");
                    }
                    if (string.IsNullOrEmpty(ConnectionName))
                    {
                        row.Values[ds.GetColIndex("ALFA_EVENT_BUS.CONNECTION_NAME")].Set("");
                    }
                    else
                    {
                        row.Values[ds.GetColIndex("ALFA_EVENT_BUS.CONNECTION_NAME")].Set(ConnectionName);
                    }

                }
                // Sets TreeNode as the tree column and opens every row.
                ds.SetTreeColumns("TreeNode");
                ds.ExpandAllRows();

                // New references are reported only in admin mode and only when all seven filter
                // values equal the previous call's. After a filter change the list differs for
                // other reasons, so nothing is flagged.
                if (bAdminMode)
                {
                    anObject.NewReferences.Clear();
                    if (prevName == selNames.ToString() &&
                        prevType == selTypes.ToString() &&
                        prevState == selStates.ToString() &&
                        prevUser == selUser.ToString() &&
                        prevConnection == selConnection.ToString() &&
                        prevStartDate == selStartDate &&
                        prevEndDate == selEndDate)
                    {
                        // Scans every row, but only event-bus references that are non-empty and
                        // absent from the previous call's aRefs are reported; references are
                        // compared by their text.
                        for (int ridx = 0; ridx < ds.Count; ridx++)
                        {
                            AlfaReference req = ds[ridx].Reference;
                            if (req != null && Cntx.IsA(req, "ALFA_EVENT_BUS") && req.ToString() != AlfaReference.Empty.ToString())
                            {
                                bool r_already_displayed = false;
                                for (int eidx = 0; eidx < aRefs.Count; eidx++)
                                {
                                    if (aRefs[eidx].ToString() == req.ToString())
                                    {
                                        r_already_displayed = true;
                                        break;
                                    }
                                }
                                if (!r_already_displayed)
                                    anObject.NewReferences.Add(req);
                            }
                        }
                    }
                }
                else
                {
                    anObject.NewReferences.Clear();
                }
                AlfaRefArray r_in_ds = new AlfaRefArray();
                // Each header row's label gets its parent's child count minus one, leaving out the
                // header itself. For example, a header with four event siblings reads ": 4".
                // Headers are found by matching their label text.
                for (int i = 0; i < ds.Count; i++)
                {
                    //Totalul numarului de event-uri fire by template.
                    if(ds.GetString(i, "TreeNode") == (SolTr.Translate("Triggered Event(s)") + ": "))
                    {
                        ds[i].Values[ds.GetColIndex("TreeNode")].Set(SolTr.Translate("Triggered Event(s)") + ": " + (ds[i].Parent.ChildRowsCount - 1).ToString());
                    }
                }
                // The data set and the new references are handed to the view.
                anObject.DataSet = ds;
                anObject.View.NewReferences = anObject.NewReferences;

                // In admin mode aRefs is rebuilt from the event rows now displayed. Otherwise it
                // keeps the value read from the context at the start, and that value is written
                // back unchanged.
                if (bAdminMode)
                {
                    aRefs.Clear();
                    for (int ridx = 0; ridx < ds.Count; ridx++)
                    {
                        AlfaReference rr = ds[ridx].Reference;
                        if (rr != null && rr.ToString() != AlfaReference.Empty.ToString() && Cntx.IsA(rr, "ALFA_EVENT_BUS"))
                        {
                            aRefs.Add(rr);
                        }
                    }
                }
                // Stores the list in the context, where the next call reads it back at the start.
                Cntx.PutValue(anObject.ContextReference, "DataSet", aRefs);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Runs the view's buttons by action name; any other name does nothing.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            switch (anInfo.Name)
            {
                case "Retry":
                    {
                        // Retry copies the event behind anInfo.Reference into a new instance
                        // rather than changing the original.
                        AlfaInstance refEvent = Cntx.ModelSource.GetInstance(anInfo.Reference);
                        // A transaction is opened only when none is active. The finally block ends
                        // it with the success flag, so an exception in any step passes false.
                        bool needsTransaction = Cntx.ModelSource.GetActiveTransaction() == null;
                        if (needsTransaction)
                        {
                            Cntx.ModelSource.StartInMemoryTransaction(true);
                        }
                        bool success = false;
                        try
                        {
                            // All global properties are copied through a comma-separated name
                            // list.
                            AlfaInstance newEvent = Cntx.ModelSource.CreateInstance(refEvent.Class);
                            AlfaStrArray properties = refEvent.Class.GetGlobalPropertiesNames();
                            string props = "";
                            for(int i=0;i<properties.Count;i++)
                            {
                                if (i > 0)
                                {
                                    props += ",";
                                }
                                props += properties[i];
                            }
                            Cntx.ModelSource.CopyInstance(refEvent, newEvent, props);
                            // The execution results are reset and the copy is stamped with the
                            // current user, tracking name and time, so it is queued as a new
                            // pending event.
                            newEvent.PutValue("STATE", EventStates.PENDING);
                            newEvent.ClearValue("MESSAGE", false);
                            newEvent.ClearValue("CALLBACK_MESSAGE", false);
                            newEvent.ClearValue("CALLBACK_STATE", false);
                            newEvent.ClearValue("CALLBACK_TIME", false);
                            newEvent.ClearValue("EXECUTION_TIME", false);
                            newEvent.ClearValue("COMPLETION_TIME", false);
                            newEvent.ClearValue("COMPLETION_EVENT", false);
                            newEvent.PutValue("USER_ID", Cntx.ModelSource.User.Reference.ToString());
                            newEvent.PutValue("USER_INFO", Cntx.ModelSource.GetUserTrackingName());
                            newEvent.PutValue("OCCURRENCE_TIME", DateTime.Now);
                            // The arguments text is searched for the exact "EventCallbackID":
                            // "<old reference>" sequence, including the space after the colon.
                            // That sequence is replaced with the new event's reference; with other
                            // spacing the arguments stay unchanged.
                            AlfaValue thing = newEvent.GetValue("EVENT_ARGS");
                            if (thing != null && thing.Defined())
                            {
                                string val = thing.Datum as string;
                                if (!string.IsNullOrEmpty(val))
                                {
                                    string newVal = val.Replace("\"EventCallbackID\": \""
                                                + refEvent.Reference.ToString() + "\"",
                                                "\"EventCallbackID\": \"" + newEvent.Reference.ToString() + "\"");
                                    if (newVal != val)
                                    {
                                        thing.Set(newVal);
                                        newEvent.PutValue("EVENT_ARGS", thing);
                                    }
                                }
                            }
                            // The sender becomes the current alias name, and start time and
                            // executing server are cleared so no earlier run data carries over.
                            newEvent.PutValue("SENDER", Cntx.ModelSource.Alias.Name);
                            newEvent.ClearValue("START_TIME", false);
                            newEvent.ClearValue("EXECUTING_SERVER", false);

                            // Rows of ALFA_EVENT_TABLE whose EVENT column points at the original
                            // event are copied too, each pointed at the new event.
                            AlfaClass ecb = Cntx.ModelSource.FindClassByName("ALFA_EVENT_TABLE");
                            if (ecb != null)
                            {
                                try
                                {
                                    string qr = "SELECT REFSTR FROM " + ecb.DBTableName + " WHERE EVENT = '" + refEvent.Reference.ToString() + "'";
                                    AlfaDataSet amri = Cntx.ModelSource.GetDataSetSql(qr);
                                    if (amri.Count > 0)
                                    {
                                        string eprops = "";
                                        AlfaStrArray eproperties = ecb.GetGlobalPropertiesNames();
                                        for (int i = 0; i < eproperties.Count; i++)
                                        {
                                            if (i > 0)
                                            {
                                                eprops += ",";
                                            }
                                            eprops += eproperties[i];
                                        }

                                        for (int i = 0; i < amri.Count; i++)
                                        {
                                            AlfaReference refBus = amri.GetReference(i, "REFSTR");
                                            AlfaInstance newBusEvent = Cntx.ModelSource.CreateInstance(ecb);
                                            AlfaInstance oldBusEvent = Cntx.GetInstance(refBus);
                                            Cntx.ModelSource.CopyInstance(oldBusEvent, newBusEvent, eprops);
                                            newBusEvent.PutValue("EVENT", newEvent.Reference);
                                        }
                                    }
                                }
                                catch(Exception e)
                                {
                                    // The error is logged and rethrown, so success stays false
                                    // when the transaction is ended.
                                    LogHelper.WriteDebug(QuanoLix.LogSubjects.General, e.Message);
                                    throw;
                                }
                            }
                            // Reached only when every copy step finished.
                            success = true;
                        }
                        finally
                        {
                            if (needsTransaction)
                            {
                                Cntx.ModelSource.EndInMemoryTransaction(success, false);
                            }
                        }
                    }
                    break;
                case "TriggerMonitoringEventSingle":
                    {                        
                        // Registers a monitoring event with empty references and no extra data,
                        // then asks the view to refresh and shows a confirmation.
                        Cntx.ModelSource.EventManager.RegisterEvent("MonitoringEventSingle", AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty, null);
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        anInfo.Message = SolTr.Translate("Single Monitoring Event successfully triggered.");
                    }
                    break;
                case "TriggerMonitoringEventCyclic":
                    {                        
                        Cntx.ModelSource.EventManager.RegisterEvent("MonitoringEventCyclic", AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty, null);
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        anInfo.Message = SolTr.Translate("Cyclic monitoring event successfully triggered.");
                    }
                    break;
                case "StopMonitoringEventCyclic":
                    {
                        // Stops every cyclic monitoring event in one call, then refreshes the
                        // view.
                        Cntx.ModelSource.EventManager.StopEvents("MonitoringEventCyclic");
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        anInfo.Message = SolTr.Translate("All cyclic monitoring events have been stopped.");
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
