/*
 * Backs an import search screen. The user picks a database connection, then a class that the
 * connection allows. The text properties that the class's REST definition reports are offered as
 * search attributes, with a label summing up the chosen ones. OnEnterView must run first: it
 * creates the reference-data and settings managers and caches the context instance that every
 * other handler reads. The handlers share state through fields, above all baseClass, classNames,
 * searchProps and bInit. While bInit is true, saved connection, class, search string and
 * properties are put back into the controls; OnGetSearchPattern is the only place that sets it to
 * false.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Rest.v2;
using ZendeLin;
using PrideRen;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ITPlanSolution
{
    /// <summary>
    /// Event handlers are bound to view events by the AlfaMethod attribute. Because they read and
    /// write the same fields, what one handler does depends on which handlers the view has already
    /// run.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class SRCH_ImportDataSimple_ViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Context instance of the view, holding ClassName, ConnectionName, SearchString and
        /// SearchProperties; assigned in OnEnterView.
        /// </summary>
        protected AlfaInstance cntxInst;
        protected AlfaView view;
        protected AlfaInstance configInst;
        /// <summary>
        /// Restores and saves the Name, SearchString and SearchProperties search settings for a
        /// class.
        /// </summary>
        protected SolutionSearchManager settingMngr;
        /// <summary>
        /// Supplies the Connections list, REST connection lookup and class definitions; created and
        /// initialised in OnEnterView.
        /// </summary>
        protected ReferenceDataManager refDataMngr;
        /// <summary>
        /// Set by OnSearch; CreateSearchAttributesText declares a local of the same name and takes
        /// its value from the search button's Tag instead.
        /// </summary>
        private bool bSearchClicked;

        public bool SearchClicked
        {
            get { return bSearchClicked; }
            set { bSearchClicked = value; }
        }
        /// <summary>
        /// Classes the current connection allows for import, filled by LoadClasses;
        /// GetSearchProperties ignores any class not in this list.
        /// </summary>
        protected AlfaStrArray classNames = new AlfaStrArray();
        /// <summary>
        /// Class to preselect in the class combo; LoadClasses resets it to baseClass on each call.
        /// </summary>
        protected string curClass = "";
        protected string curStereotype = "";

        protected System.Collections.Hashtable selectorHash = new System.Collections.Hashtable();
        protected int iMaxRecCount = 300;
        /// <summary>
        /// Persistent properties of the selected class whose names the REST definition reports as
        /// String or Text; rebuilt and sorted by GetSearchProperties.
        /// </summary>
        protected AlfaPropertyArray searchProps = new AlfaPropertyArray();
        /// <summary>
        /// Class the search works on; starts as an empty string and is set to null when OnEnterView
        /// finds no connection.
        /// </summary>
        private string baseClass = "";
        /// <summary>
        /// True while saved values are being restored into the controls; OnGetSearchPattern clears
        /// it.
        /// </summary>
        private bool bInit = true;
        /// <summary>
        /// Maps translated class caption to class name for the class combo; two allowed classes
        /// with the same translated caption make Add throw, and the calling handler records the
        /// error on the view.
        /// </summary>
        private IDictionary<string, string> aDicClasses = new Dictionary<string, string>();

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                refDataMngr = new ReferenceDataManager(Cntx.ModelSource);
                // Initialised before any other use of the manager in this class.
                refDataMngr.Init();
                settingMngr = new SolutionSearchManager(Cntx);
                view = (AlfaView)aView;

                cntxInst = Cntx.GetInstance(aView.ContextReference);

                // Runs before the reads below, so those reads see whatever this call places on the
                // context instance.
                settingMngr.RestoreClassSearchSettings(cntxInst, "Name,SearchString,SearchProperties");

                string sClassName = Cntx.GetStrValue(aView.ContextReference, "ClassName");
                string connName = Cntx.GetStrValue(cntxInst, "ConnectionName");

                // On the first entry nothing is set here; OnGetConnections later takes the saved
                // class as baseClass. On later entries an empty connection resets the class and
                // every saved search value, so the screen starts over.
                if (!bInit)
                {
                    if (string.IsNullOrEmpty(connName))
                    {
                        baseClass = null;
                        curClass = null;

                        Cntx.ClearValue(cntxInst, "ClassName");
                        Cntx.ClearValue(cntxInst, "ConnectionName");
                        Cntx.ClearValue(cntxInst, "SearchProperties");
                        Cntx.ClearValue(cntxInst, "SearchString");
                    }
                    else
                    {
                        baseClass = sClassName;
                        curClass = baseClass;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors go to the view's error state instead of being thrown to the caller.
                aView.ErrorState.Set(e);
            }
        }

        public void LoadClasses(IAlfaView aView)
        {
            // Stays empty when there is no connection or no matching row; the empty list then
            // matches no class.
            string allowed = "";

            classNames.Clear();
            curClass = baseClass;

            string conn = Cntx.GetStrValue(cntxInst, "ConnectionName");

            if (!string.IsNullOrEmpty(conn))
            {
                var ds = GetDBConn(conn);
                if (ds != null && ds.Count > 0)
                {
                    // ALLOWEDCLASSES holds class names separated by CRLF; only the first row of
                    // the query is used.
                    allowed = ds.GetString(0, "ALLOWEDCLASSES");
                }
            }
            for (int c = 0; c < Cntx.ModelSource.Classes.Count; ++c)
            {
                var cls = Cntx.ModelSource.Classes[c];
                // Wrapping both sides in CRLF matches whole names only. For example,
                // "Server\r\nApplication" becomes "\r\nServer\r\nApplication\r\n", which contains
                // "\r\nServer\r\n" but not "\r\nApp\r\n".
                if (("\r\n" + allowed + "\r\n").Contains("\r\n" + cls.Name + "\r\n"))
                {
                    AlfaClassSettings aClassSettings = Cntx.GetClassSettings(cls.Name);
                    // A listed class is also required to have class settings that allow updates
                    // from external reference data.
                    if (aClassSettings != null && aClassSettings.AllowUpdateByExtRefData)
                    {
                        classNames.Add(cls.Name);
                    }
                }
            }
            aDicClasses.Clear();
            for (int i = 0; i < classNames.Count; i++)
            {
                aDicClasses.Add(Tr.TranslateMM(Cntx.FindClassByName(classNames[i]).Caption), classNames[i]);
            }

            // While restoring, the saved ClassName is preselected rather than baseClass.
            if (bInit)
            {
                curClass = Cntx.GetStrValue(cntxInst, "ClassName");
            }

            IAlfaControl cmbClass1 = aView.FindControl("cmbClass1");
            cmbClass1.DataSet = CommonUtil.CreateClassTrCaptionsDataSet(Cntx, classNames);
            // The caption-to-name map built above goes into the combo's Tag.
            cmbClass1.Tag = aDicClasses;
            cmbClass1.DataSet.SelectAll(false);

            // Selection is cleared first, so at most curClass ends up selected, and only when
            // baseClass is not an empty string.
            if (baseClass != "")
            {
                cmbClass1.DataSet.Select(curClass, true);
            }           
        }

        /// <summary>
        /// Looks up the Briritor_DBConnection row named by the view's ConnectionName, keeping only
        /// non-retired statuses when a release status definition exists. The first row, ordered by
        /// Name, is matched by its Connection column against the reference-data manager's
        /// connections. The RefStr is returned and the out values are filled only when the matching
        /// connection is active; otherwise the method returns null and the out values stay null.
        /// </summary>
        public AlfaReference GetConnection(IAlfaView aView, out string server, out string name, out string allowedClasses)
        {
            AlfaReference aResult = null;
            name = null;
            allowedClasses = null;
            server = null;
            string connName = Cntx.GetStrValue(aView.ContextReference, "ConnectionName");
            string className = "Briritor_DBConnection";

            AlfaReleaseStatusDef rsDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(className);
            AlfaSql aSql = new AlfaSql(className, "RefStr,Name,Connection,AllowedClasses,Status", "Name");
            // The clause opens a parenthesis that is closed below, after the optional status
            // filter is appended; the name is passed through GetSqlString before being embedded.
            aSql.Where = " ( Name LIKE '" + AlfaSql.GetSqlString(connName) + "' ";

            if (rsDef != null)
            {
                var ss = rsDef.GetNonRetiredStatuses();
                // Restricts to the comma-joined list of statuses that are not retired.
                if (ss.Count > 0)
                    aSql.Where += "AND Status" + " CONTAINSOR '" + ss.ToCommaString() + "'";
            }

            aSql.Where += " ) ";

            var aDset = Cntx.GetDataSet(aSql);
            aDset.TranslateMMStrings("Status");

            if (aDset.Count > 0)
            {
                for (int i = 0; i < refDataMngr.Connections.Count; i++)
                {
                    var conn = refDataMngr.Connections[i];

                    if (aDset.GetString(0, "Connection") == conn.Name)
                    {
                        aResult = aDset.GetReference(0, "RefStr");
                        if (conn.IsActive)
                        {
                            name = conn.Name;
                            server = conn.Service;
                            allowedClasses = aDset.GetString(0, "AllowedClasses");
                            return aResult;
                        }
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Fills the class combo when the view requests its data.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                LoadClasses(aView);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Reloads the class list on a button click with the same logic as OnGetClasses.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public virtual void OnLoadClasses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                LoadClasses(aView);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
                LogHelper.WriteDebug(LogSubjects.Error, "SRCH_ImportDataSimple_ViewHandler.OnLoadClasses: " + e.Message);
            }

        }

        /// <summary>
        /// Lists the names of connection rows whose Connection matches an active entry in the
        /// reference-data manager; the inner break adds each row at most once. While restoring, it
        /// selects the saved connection and, if a class was saved, takes it as baseClass. The list
        /// is then given to the control if it is cmbConnection, and classes are loaded when a base
        /// class is known.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetConnections(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet cws = new AlfaDataSet("Name");

                string className = "Briritor_DBConnection";

                AlfaReleaseStatusDef rsDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(className);
                // Unlike GetConnection, there is no name filter here: every non-retired row is
                // read.
                AlfaSql aSql = new AlfaSql(className, "Name,Connection,AllowedClasses,Status", "Name");

                if (rsDef != null)
                {
                    var ss = rsDef.GetNonRetiredStatuses();
                    if (ss.Count > 0)
                        aSql.Where = ("Status" + " CONTAINSOR '" + ss.ToCommaString() + "'");
                }

                var aDset = Cntx.GetDataSet(aSql);
                aDset.TranslateMMStrings("Status");

                for (int i = 0; i < aDset.Count; i++)
                {
                    for (int j = 0; j < refDataMngr.Connections.Count; j++)
                    {
                        var conn = refDataMngr.Connections[j];

                        if (conn.IsActive && aDset.GetString(i, "Connection") == conn.Name)
                        {
                            cws.InsertRow(cws.Count);
                            cws.PutValue(cws.Count - 1, "Name", aDset.GetString(i, "Name"));
                            break;
                        }
                    }
                }

                if (cws != null)
                {
                    cws.SelectAll(false);

                    if (bInit)
                    {
                        string sCnctName = Cntx.GetStrValue(aView.ContextReference, "ConnectionName");

                        for (int i = 0; i < cws.Count; i++)
                        {
                            if (cws.GetString(i, "Name") == sCnctName)
                            {
                                cws.Select(i, true);

                                string sClassName = Cntx.GetStrValue(aView.ContextReference, "ClassName");
                                // Without a saved class, baseClass keeps its current value and no
                                // class list is loaded below.
                                if (String.IsNullOrEmpty(sClassName))
                                {
                                    break;
                                }

                                baseClass = sClassName;
                                break;
                            }
                        }

                    }

                    // Only the connection combo receives the list; other controls bound to this
                    // event get nothing.
                    if (aCtrl != null && aCtrl.Name == "cmbConnection")
                        aCtrl.DataSet = cws;

                    // load allowed classes to be imported
                    aCtrl.Enabled = true;
                    if (!string.IsNullOrEmpty(baseClass))
                        LoadClasses(aView);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
                LogHelper.WriteDebug(LogSubjects.Error, "SRCH_ImportDataSimple_ViewHandler.OnGetConnections: " + e.Message);
            }
        }

        /// <summary>
        /// Refreshes the attribute summary and, while restoring, puts the saved search string into
        /// the control. It then ends the restore phase for all handlers, so any handler that runs
        /// after it no longer reads saved values.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetSearchPattern(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                CreateSearchAttributesText(aView);

                if (bInit && GetSelectedClass((AlfaView)aView) == Cntx.GetStrValue(cntxInst, "ClassName"))
                {
                    aCtrl.Data = Cntx.GetStrValue(cntxInst, "SearchString");
                }

                bInit = false;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
                LogHelper.WriteDebug(LogSubjects.Error, "SRCH_ImportDataSimple_ViewHandler.OnGetSearchPattern: " + e.Message);
            }
        }

        /// <summary>
        /// Writes the search attribute summary into the staticSearchAttributes label. A non-empty
        /// error message takes precedence over everything else, and an empty property list gives a
        /// fixed notice. Otherwise the selected names are listed with a prefix that depends on the
        /// search button's Tag. Only names with a translation are counted. With five selected
        /// translated names A to E, the loop stops after D with pCount at 4, giving "A, B, C,
        /// D...". If none are counted, a prompt to select attributes is shown instead.
        /// </summary>
        private void CreateSearchAttributesText(IAlfaView aView, string errorMsg = "")
        {
            IAlfaControl label = aView.FindControl("staticSearchAttributes");
            if (label == null)
                return;

            if (!String.IsNullOrEmpty(errorMsg))
            {
                label.Data = errorMsg;
                return;
            }

            AlfaDataSet ds = aView.GetControlDataSet("cmbSearchProps");
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                label.Data = SolTr.Translate("No search criteria has been defined.");
                return;
            }

            string res = "";
            bool bSearchClicked = true;
            // Without the button or a Tag, the prefix stays as the one used after a search.
            AlfaControl srch_button = (AlfaControl)((AlfaView)aView).FindControlByName("btnSarch");
            if (srch_button != null && srch_button.Tag != null)
            {
                bSearchClicked = (bool)srch_button.Tag;
            }

            if (bSearchClicked)
                res = SolTr.Translate("You have searched in: ");
            else
                res = SolTr.Translate("Search Properties: ");

            int pCount = 0;

            for (int i = 0; i < ds.Count; i++)
            {
                if (ds[i].IsSelected)
                {
                    if (pCount > 0)
                        res += ", ";

                    AlfaStrValue v = (AlfaStrValue)ds.GetValue(i, "Name");
                    if (v.Defined() && v.TranslationDefined())
                    {
                        res += v.TranslatedDatum;
                        pCount++;
                    }

                    if (pCount > 3)
                    {
                        res += "...";
                        break;
                    }
                }
            }

            if (pCount == 0)
                res = SolTr.Translate("Select attributes to filter your search");

            label.Data = res;
        }

        /// <summary>
        /// Saves the search settings under baseClass and stores the trimmed connection combo value.
        /// It then sets the clicked control's Tag to true, which CreateSearchAttributesText reads
        /// when that control is btnSarch, and refreshes the summary.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public virtual void OnSearch(AlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                settingMngr.SaveClassSearchSettings(cntxInst, baseClass, "Name,SearchString,SearchProperties");

                cntxInst.PutValue("ConnectionName", GetControlValue(aView, "cmbConnection"));

                bSearchClicked = true;
                aCtrl.Tag = true;

                CreateSearchAttributesText(aView);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
                LogHelper.WriteDebug(LogSubjects.Error, "SRCH_ImportDataSimple_ViewHandler.OnSearch: " + e.Message);
            }
        }

        /// <summary>
        /// Reads the connection row with exactly this name through raw SQL; LoadClasses uses its
        /// ALLOWEDCLASSES column.
        /// </summary>
        public AlfaDataSet GetDBConn(string aConnName)
        {
            string sqlString = "SELECT REFSTR, CONNECTION, ALLOWEDCLASSES FROM BRIRITOR_DBCONNECTION WHERE NAME = '" + (AlfaSql.GetSqlString(aConnName)) + "'";
            return Cntx.ModelSource.GetDataSetSql(sqlString);
        }


        /// <summary>
        /// Gives "" for a missing control or a null value. Boolean controls give "Y" or "N" from
        /// the context value; other controls give their value, trimmed.
        /// </summary>
        protected string GetControlValue(AlfaView aView, string aCtrlName)
        {
            IAlfaControl uiCtrl = aView.FindControl(aCtrlName);
            if (uiCtrl == null)
                return "";

            string val = "";
            switch (uiCtrl.ControlDef.ValueType)
            {
                case AlfaValueType.Boolean:
                    bool bVal = aView.GetCntxBoolValue(aCtrlName);
                    val = "N";
                    if (bVal)
                        val = "Y";
                    break;
                default:
                    val = aView.GetControlValue(aCtrlName, true);
                    break;
            }
            if (val == null) return "";

            return val.Trim();
        }

        /// <summary>
        /// Takes the class from the saved ClassName on the context instance, not from the view's
        /// controls.
        /// </summary>
        protected string GetSelectedClass(AlfaView aView)
        {
            return Cntx.GetStrValue(cntxInst, "ClassName");
        }

        /// <summary>
        /// Rebuilds searchProps for the selected class and sets baseClass to that class even when
        /// it is empty. It stops early for an empty class, a class not loaded into classNames (so
        /// LoadClasses must have run), a class unknown to the model, or no active connection. Each
        /// property name returned by the REST definition is matched case-insensitively to a global
        /// property of the class, and only persistent properties are kept.
        /// </summary>
        protected void GetSearchProperties(IAlfaView aView)
        {
            searchProps.Clear();

            string sClassName = GetSelectedClass((AlfaView)aView);

            baseClass = sClassName;

            if (sClassName == "")
                return;

            if (!classNames.Contains(sClassName))
                return;

            string extTag = "";
            // ParseClassName returns the class name with the tag part moved into extTag; the model
            // lookup uses the returned name.
            string resSClassName = AlfaClass.ParseClassName(sClassName, ref extTag);
            AlfaClass cls = Cntx.ModelSource.FindClassByName(resSClassName);
            if (cls == null)
                return;

            // get the connection refstr
            string name, server, allowedClasses;
            AlfaReference aRefStrCnt = GetConnection(aView, out name, out server, out allowedClasses);
            if (AlfaReference.IsNullOrEmpty(aRefStrCnt))
                return;
            // The server of the connection is passed as the repository name.
            AlfaStrArray textProperties = GetTextProperties(cls.Name, server, aRefStrCnt);
            for (int i = 0; i < textProperties.Count; i++)
            {
                AlfaProperty prop = null;
                // get the proper case for this property
                for (int j = 0; j < cls.GlobalProperties.Count; j++)
                {
                    if (cls.GlobalProperties[j].Name.ToLower() == textProperties[i].ToLower())
                    {
                        // Replaces the REST name with the model's spelling, for example "hostname"
                        // with "HostName".
                        textProperties[i] = cls.GlobalProperties[j].Name;
                        prop = cls.GlobalProperties[j];
                        break;
                    }
                }

                if (prop != null && prop.IsPersistent)
                {
                    searchProps.Add(prop);
                }
            }
            searchProps.Sort();
        }

        /// <summary>
        /// Reads the class definition of baseClass, the field, through the REST connection found
        /// for aRefStrConn, and returns the Name of every row whose Type is exactly "String" or
        /// "Text". A row that fails to read is logged and skipped. A missing connection, an empty
        /// class or a null definition throws, and every error is rethrown with an "Error getting
        /// class properties" prefix.
        /// </summary>
        public AlfaStrArray GetTextProperties(string aClassName, string aRepName, AlfaReference aRefStrConn)
        {
            AlfaStrArray resPropertyList = new AlfaStrArray();
            try
            {

                AlfaRestConnectionInfo cInfo = refDataMngr.FindAlfaRestConnection(aRefStrConn);
                if (cInfo == null)
                    throw new System.Exception(SolTr.Translate("Connection details not found."));

                if (String.IsNullOrEmpty(baseClass))
                    throw new System.Exception(SolTr.Translate("The class cannot be empty."));

                // activate the connection
                refDataMngr.SelectedConnection = aRefStrConn;

                AlfaDataSet ds = refDataMngr.ReadClassDefinition(cInfo, baseClass);
                if (ds != null)
                {
                    for (int i = 0; i < ds.Count; i++)
                    {
                        string itemType = "";
                        string itemName = "";
                        try
                        {
                            itemType = ds.GetString(i, "Type");
                            itemName = ds.GetString(i, "Name");

                            //for now we only take into account string and text types
                            if (itemType == "String" || itemType == "Text")
                            {
                                resPropertyList.Add(itemName);
                            }
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
                        }
                    }
                }
                else
                    throw new Exception(string.Format(SolTr.Translate("Search properties of class '{0}' could not be loaded calling the REST API endpoint 'Get Classes'."), baseClass));
            }
            catch (Exception e)
            {
                throw new Exception(SolTr.Translate("Error getting class properties") + " " + e.Message);
            }



            return resPropertyList;
        }

        /// <summary>
        /// Fills the search property list. Errors from GetSearchProperties are kept as a message;
        /// if no properties result, that message goes to the label and the control is emptied.
        /// Otherwise each property becomes a row holding its name and caption. The selection is
        /// then taken from the saved SearchProperties, and the rows are sorted, assigned and summed
        /// up.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetSearchProperties(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string sErrorMsg = "";
                try
                {
                    GetSearchProperties(aView);
                }
                catch (Exception e)
                {
                    sErrorMsg = e.Message;
                }

                if (searchProps.Count == 0)
                {
                    CreateSearchAttributesText(aView, sErrorMsg);
                    aCtrl.DataSet = null;
                    return;
                }



                AlfaDataSet ds = Cntx.CreateDataSet();
                ds.AddColumn("Name", AlfaValueType.String, false);

                for (int i = 0; i < searchProps.Count; i++)
                {
                    AlfaProperty prop = searchProps[i];
                    AlfaStrValue ssval = new AlfaStrValue(prop.Name, Cntx.GetPropertyCaption(baseClass, prop, true));
                    ds.AddEmptyRow();
                    ds[ds.Count - 1][0].Set(ssval);
                }

                AlfaStrArray oldSelection = Cntx.GetStrArrayValue(cntxInst, "SearchProperties");

                // When nothing is saved, every non-public property is selected and only those
                // names are stored. Because oldSelection is still empty afterwards, result stays
                // false below and every row ends up selected.
                if (oldSelection.Count == 0)
                {
                    if (ds.Count > 0)
                    {
                        // first time
                        AlfaStrArray aStrArr = new AlfaStrArray();
                        for (int i = 0; i < searchProps.Count; i++)
                        {
                            if (!searchProps[i].IsPublic)
                            {
                                aStrArr.Add(searchProps[i].Name);
                                ds.Select(searchProps[i].Name, true);
                            }
                        } 
                        if (aStrArr.Count != 0)
                        { 
                            cntxInst.PutValue("SearchProperties", aStrArr);
                        }
                    }
                }
                else
                {
                    // Before to do "Select" make sure if the Attribute is still exist in model
                    for (int i = oldSelection.Count - 1; i >= 0; --i)
                    {
                        if (searchProps.Find(oldSelection[i]) == null)
                        {
                            oldSelection.RemoveAt(i);
                        }
                    }
                    for (int i = oldSelection.Count - 1; i >= 0; i--)
                    {
                        ds.Select(oldSelection[i], true);
                    }
                    cntxInst.PutValue("SearchProperties", oldSelection);
                }

                // let's check if still have someting not exist anymore
                bool result = false;
                for (int i = 0; i < oldSelection.Count; i++)
                {
                    if (searchProps.Contains(oldSelection[i]))
                    {
                        ds.Select(oldSelection[i], true);
                        result = true;
                    }
                }
                // When no saved name is still present, every row is selected.
                if (!result)
                    ds.SelectAll(true);


                ds.SortColumns.Set(ds.Columns);
                ds.Sort();

                aCtrl.DataSet = ds;

                CreateSearchAttributesText(aView);

                // While restoring, the saved SearchProperties value is also put into the control.
                if (bInit)
                    aCtrl.Data = Cntx.GetStrValue(cntxInst, "SearchProperties");
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
                LogHelper.WriteDebug(LogSubjects.Error, "SRCH_ImportDataSimple_ViewHandler.OnGetSearchProperties: " + e.Message);
                aCtrl.DataSet = null;
                // The saved selection is discarded as well, along with the control's data.
                Cntx.ClearValue(cntxInst, "SearchProperties");
            }
        }
    }
}
