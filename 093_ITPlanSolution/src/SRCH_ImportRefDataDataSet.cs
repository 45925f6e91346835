/*
 * Backs a search page that lists reference-data objects of one chosen class from an external REST
 * source and lets the user copy selected ones into the local model. OnGetRefereceData reads the
 * connection, class and search text from the view, pages through the remote results into a new
 * dataset, builds per-culture translation columns and header bindings, and then calls GridColor to
 * compare each row with the local instance and set its colour and copy flag. OnExecuteAction
 * handles the "CopyData" action by passing the selected rows to the lazily created
 * ReferenceDataManager. It leaves the result on the dsReferenceData control Tag, which the next
 * data load reads, shows in the caption bar and clears. The baseClass field keeps the last
 * searched class between calls, and the "btnSarch" control Tag decides when that class is re-read
 * from the class combo.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Rest.v2;
using ZendeLin;
using PrideRen;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace ITPlanSolution
{
    /// <summary>
    /// Instance fields such as baseClass and the cached manager carry over between the handler
    /// methods called on the same instance.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class SRCH_ImportRefDataDataSet : AlfaExecutable
    {
        #region emptyLines
        /// <summary>
        /// Cache for the manager; it stays null until RefDataManager is first read.
        /// </summary>
        private ReferenceDataManager _refDataMngr = null;
        private ReferenceDataManager RefDataManager
        {
            get
            {
                // The manager is created once on first use, so every later call on this instance
                // shares the same Connections list and SelectedConnection.
                if (_refDataMngr == null)
                {
                    _refDataMngr = new ReferenceDataManager(Cntx.ModelSource);
                    // Init is called before the getter returns the manager, so no caller ever
                    // receives an uninitialised manager.
                    _refDataMngr.Init();
                }
                return _refDataMngr;
            }
        }
        /// <summary>
        /// Static fields initialise in textual order, so the separator and suffix parts must stay
        /// declared above the suffixes that are built from them.
        /// </summary>
        public static string aSeparator = "<sep>";
        public static string aSuffixPart_Tmp = "TMP";
        public static string aSuffixPart_TranslatedVal = "TRANSLATEDVAL";
        /// <summary>
        /// Dataset column names for translations are the property key, the separator, the LCID and
        /// a suffix. For property "name" in en-GB (LCID 2057), the plain translation column is
        /// "name&lt;sep&gt;2057&lt;sep&gt;TRANSLATEDVAL".
        /// </summary>
        public static string translatedValSuffix = aSeparator + aSuffixPart_TranslatedVal;
        /// <summary>
        /// This equals translatedValSuffix + aSuffixPart_Tmp, which is how OnGetRefereceData names
        /// its temporary display columns. A column added as the translation column name plus "TMP"
        /// is therefore found again by this suffix when headers are bound.
        /// </summary>
        public static string translatedValTmpSuffix = aSeparator + aSuffixPart_TranslatedVal + aSuffixPart_Tmp;

        public static string aSuffixPart_Auto = "AUTO";
        public static string aSuffixPart_AutoExcl = "AUTOEXCL";
        /// <summary>
        /// Marks copies of values that the REST source reports as auto-translated, e.g.
        /// "name&lt;sep&gt;2057&lt;sep&gt;AUTO&lt;sep&gt;TRANSLATEDVAL". The AUTOEXCL variant below
        /// holds values of properties excluded from auto-translation.
        /// </summary>
        public static string autoTranslatedValSuffix = aSeparator + aSuffixPart_Auto + aSeparator + "TRANSLATEDVAL";
        public static string autoTranslatedValExclSuffix = aSeparator + aSuffixPart_AutoExcl + aSeparator + "TRANSLATEDVAL";


        /// <summary>
        /// Internal name of the class being searched. It is set only when a search is triggered and
        /// is reused on later loads, so a refresh keeps the previous class.
        /// </summary>
        protected string baseClass = "";
        protected string baseClassCaption = "";
        /// <summary>
        /// Row-state background colours shared by CreateLegend and GridColor, so that the legend
        /// matches the grid.
        /// </summary>
        private string notInTargetBG = "#2DCB53"; //Green
        private string upToDateBG = "#FFFFFF"; //White
        private string differentMasterBG = "#4B3D3D";
        private string notUpToDateBG = "#2033A9"; //blue

        #endregion


        public SRCH_ImportRefDataDataSet()
        {
        }

        /// <summary>
        /// Parses an HTML colour string such as "#FFFFFF" into a Color through ColorTranslator.
        /// </summary>
        public Color GetColorFromHtmlRGB(string val)
        {
            return System.Drawing.ColorTranslator.FromHtml(val);
        }

        /// <summary>
        /// Get the REF for the connection with the name passed as a paramater
        /// </summary>
        /// <param name="aConnName"></param>
        /// <returns></returns>
        public AlfaDataSet GetDBConn(string aConnName)
        {
            // Looks up the connection row by NAME; the name goes through GetSqlString before it is
            // placed between the quotes. Callers read CONNECTION to resolve the REST details and
            // REFSTR as the connection reference.
            string sSql = "SELECT REFSTR, CONNECTION, ALLOWEDCLASSES FROM BRIRITOR_DBCONNECTION WHERE NAME = '" + AlfaSql.GetSqlString(aConnName) + "'";
            AlfaNativeSql ns = new AlfaNativeSql(sSql);
            // A name with no matching row gives no rows; OnGetRefereceData then finds no
            // connection info and reports "Connection details not found."
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(ns);
            return ds;
        }

        /// <summary>
        /// Returns the trimmed value of a control, or "" when the control is missing or its value
        /// is null. A Boolean becomes "Y" or "N", with an unset (null) value counted as "N". Every
        /// other value type goes through the view's own text getter.
        /// </summary>
        protected string GetControlValue(AlfaView aView, string aCtrlName)
        {
            IAlfaControl ctrl = aView.FindControl(aCtrlName);
            if (ctrl == null)
            {
                return "";
            }

            string val = "";
            switch (ctrl.ControlDef.ValueType)
            {
                case AlfaValueType.Boolean:
                    bool? b = aView.GetCntxBoolValue(aCtrlName);
                    val = "N";
                    if (b == true)
                    {
                        val = "Y";
                    }
                    break;
                case AlfaValueType.Reference:
                case AlfaValueType.String:
                default:
                    val = aView.GetControlValue(aCtrlName, true);
                    break;
            }
            if (val == null) return "";
            return val.Trim();
        }

        /// <summary>
        /// Runs for view actions and handles only "CopyData"; any other action name does nothing. A
        /// copy proceeds only when the dataset has rows, a selection exists and at least one
        /// selected row was marked CanCopy = "true" by GridColor. Exceptions are recorded in the
        /// error state and shown in the caption bar.
        /// </summary>
        [AlfaMethod("ViewHandler", nameof(OnExecuteAction))]
        public virtual void OnExecuteAction(AlfaPresentationDataSet anObject,
            AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "CopyData")
                {
                    // The presentation object is expected to be dataset-based; any other type
                    // fails the cast and lands in the catch below.
                    AlfaDataSet? ds = ((PageableDataSetBasedPO)anObject).DataSet;
                    if (ds == null || ds.Count == 0)
                        return;

                    AlfaRefArray selection = ds.Selection;
                    if (selection.Count == 0)
                        return;

                    // One copyable selected row is enough to proceed. Rows with CanCopy "false"
                    // (up to date, or from a different master) do not count.
                    bool canAnyCopy = false;

                    for (int i = 0; i < ds.Count; i++)
                    {
                        if ((ds[i].IsSelected) && (ds.GetString(i, "CanCopy") == "true"))
                        {
                            canAnyCopy = true;
                            break;
                        }                   
                    }

                    if (canAnyCopy == false)
                    {
                        // The message is parked on the grid control Tag because OnGetRefereceData
                        // reads that Tag after reloading, shows it instead of the row count and
                        // clears it.
                        anObject.View.FindControlByName("dsReferenceData").Tag = SolTr.Translate("The selected records cannot be imported.");
                        return;
                    }
                    string selConnName = GetControlValue(anObject.View, "cmbConnection");
                    string retString = "";
                    // The manager receives the whole dataset and the selection and reports back
                    // through retString. That text is shown now and again, through the Tag, after
                    // the reload.
                    RefDataManager.OnUpdateFromExternalRefData(ds, selection, out retString);
                    anObject.CaptionBarString = retString;

                    anObject.View.FindControlByName("dsReferenceData").Tag = retString;
                }
            }
            catch (Exception exc)
            {
                // The error is recorded on the presentation object and its message shown, so the
                // action ends without the exception propagating.
                anObject.ErrorState.Set(exc, AppError.Error);
                anObject.CaptionBarString = exc.Message;
                return;
            }
        }

       
        /// <summary>
        /// Fills the grid. It validates the connection, class and search input, pages the REST
        /// search into a new dataset, merges culture translations, binds headers, colours rows and
        /// sets a caption that summarises the result. Each early return leaves a hint in the
        /// caption bar. Any exception ends in the catch, which shows the message plus the current
        /// step.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetRefereceData(AlfaPresentationDataSet aPO)
        {
            // Holds a label for the call in progress, so an exception thrown during the REST
            // request is reported with "(GetObjects)" appended.
            string step = "";
            try
            {
                AlfaView view = aPO.View;
                AlfaReference ctxRef = view.ContextReference;

                // The legend is created before any validation, so it shows even when the load
                // stops early.
                CreateLegend(ref aPO);

                bool bDoSearch = false;
                // The search button Tag carries a bool flag. It is read once and reset to false,
                // so only the load right after a search re-reads the class combo.
                AlfaControl? btn = aPO.View.FindControlByName("btnSarch");
                if (btn != null)
                {
                    if (btn.Tag != null)
                    {
                        bDoSearch = (bool)btn.Tag;
                    }

                    btn.Tag = false;
                }

                if (bDoSearch == true)
                {
                    // Without a search, baseClass keeps the class from the last search.
                    baseClass = GetSelectedClass(view);
                }

                AlfaClass baseCls = Cntx.FindClassByName(baseClass);

                bDoSearch = false;

                // With no configured connections nothing can be searched, so this is checked
                // before the combo is read.
                if (RefDataManager.Connections.Count == 0)
                {
                    aPO.CaptionBarString = string.Format(SolTr.Translate("Configuration file is not valid."));
                    return;
                }

                // An empty connection choice stops the load with a prompt instead of a search.
                string selConnName = GetControlValue(aPO.View, "cmbConnection");

                if (string.IsNullOrEmpty(selConnName))
                {
                    aPO.CaptionBarString = string.Format(SolTr.Translate("Select the connection and the class and click Search."));
                    return;
                }

                // Converts user wildcards into SQL-style ones: "abc*" becomes "abc%", and an empty
                // box becomes "%" so that everything matches.
                string searchStr = GetControlValue(view, "edtSearch");

                if (searchStr != null)
                {
                    if (!string.IsNullOrEmpty(searchStr))
                    {
                        searchStr = searchStr.Replace('*', '%');
                    }
                    else
                    {
                        searchStr = "%";
                    }
                }
                else
                {
                    searchStr = "%";
                }

                // Builds a comma-joined list of the property names ticked in cmbSearchProps;
                // ticking Name and Code gives "Name,Code". Rows whose Name is undefined are
                // skipped, and an empty string is sent when nothing is ticked.
                string sSearchProps = "";
                AlfaDataSet dsSearchProps = view.GetControlDataSet("cmbSearchProps");

                if (dsSearchProps != null)
                {
                    for (int i = 0; i < dsSearchProps.Count; i++)
                    {
                        if (dsSearchProps[i].IsSelected)
                        {
                            AlfaStrValue strVal = (AlfaStrValue)dsSearchProps.GetValue(i, "Name");

                            if (strVal.Defined())
                            {
                                if (sSearchProps.Length > 0)
                                {
                                    sSearchProps = sSearchProps + ",";
                                }

                                sSearchProps = sSearchProps + strVal.Datum.ToString();
                            }
                        }
                    }
                }

                string connInfoStr = "";
                AlfaReference conRef = null;
                AlfaRestConnectionInfo? connInfo = null;


                //Get connection for external source
                AlfaDataSet retSet = GetDBConn(selConnName);
                // The first row whose CONNECTION text resolves to REST connection details wins.
                // Its REFSTR becomes the manager's SelectedConnection, which GridColor later
                // compares with each local instance's source.
                for (int i = 0; i < retSet.Count; i++)
                {
                    if (retSet != null && retSet.Count > 0)
                    {
                        connInfoStr = retSet.GetString(i, "CONNECTION");
                        connInfo = RefDataManager.FindAlfaRestConnection(connInfoStr);
                        if (connInfo != null)
                        {
                            conRef = retSet.GetReference(i, "REFSTR");
                            RefDataManager.SelectedConnection = conRef;
                            break;
                        }
                    }
                }               

                // Reached when no row matched, including when no connection has the selected name.
                if (connInfo == null)
                {
                    aPO.CaptionBarString = string.Format(SolTr.Translate("Connection details not found."));
                    return;
                }

                // A connection without a service address cannot be queried.
                if (string.IsNullOrEmpty(connInfo.Service))
                {
                    aPO.CaptionBarString = string.Format(SolTr.Translate("There is no server to connect to."));
                    return;
                }

                // baseClass stays empty until a search has mapped a class from the combo, so a
                // first load made without a search ends here.
                if (string.IsNullOrEmpty(baseClass))
                {
                    aPO.CaptionBarString = string.Format(SolTr.Translate("Select a base class and click search to find instances in the master."));
                    return;
                }                             

                // Paging state. skip is the offset of the next page, limit counts the rows
                // requested so far and rowsRead counts the rows actually added. The loop ends once
                // limit reaches SearchLimit.
                int limit = 0;
                int dataPortion = connInfo.DataPortion;

                int skip = 0;

                int dsLen = 0;
                // requestProps collects the property keys the source returns. dataSetProps,
                // tempProps and hdrNames are filled in lockstep, so index i in each refers to the
                // same grid column: its caption or key, its property name and its translated
                // header.
                AlfaStrArray requestProps = new AlfaStrArray();
                AlfaStrArray dataSetProps = new AlfaStrArray();
                AlfaStrArray hdrNames = new AlfaStrArray();
                AlfaDataSet ds = Cntx.CreateDataSet();                
                AlfaStrArray tempProps = new AlfaStrArray();

                // The class's PreviewProperties setting, split on commas, decides which properties
                // become visible columns after Data Source, and in what order.
                AlfaStrArray searchProps = new AlfaStrArray(Cntx.GetClassSettings(baseClass).PreviewProperties, ",");

                

                int rowsRead = 0;
                bool canContinue = true;                
                string retJsonSt = "";              

                if (!string.IsNullOrEmpty(searchStr))
                {
                    // The model's search manager adds its usual wildcards to the already converted
                    // string.
                    searchStr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchStr);
                }
                // Example with SearchLimit 100 and DataPortion 40: pages are requested at skip 0,
                // 40 and 80, and limit rises to 40, 80 and 120, so at most three requests are
                // made. If the third page returns 40 objects, the 21st finds rowsRead already at
                // 100, sets canContinue to false and the caption reports more than 100. If it
                // returns only 20, rowsRead ends at 100 with canContinue still true.
                while (limit < connInfo.SearchLimit && canContinue == true)
                {
                    int removedBcsOfPermission = 0;
                    step = "(GetObjects)";
                    retJsonSt = RefDataManager.GetObjects(connInfo, baseClass, sSearchProps, @searchStr, null, skip, dataPortion);
                    step = "";
                    // An empty response ends the load without setting the grid or a result
                    // caption.
                    if (string.IsNullOrEmpty(retJsonSt))
                        return;
                    
                    // Newtonsoft maps the JSON onto RestResponse. A null response or a page with
                    // no Objects stops the paging loop.
                    RestResponse restResp = JsonConvert.DeserializeObject<RestResponse>(retJsonSt);

                    if (restResp != null)
                    {
                        if (restResp != null && restResp.Objects != null && restResp.Objects.Count > 0)
                        {
                            // The column layout is built only from the first object of the first
                            // page. Its Values keys become string columns, and its translations
                            // define the per-culture columns.
                            if (skip == 0)
                            {
                                // The first object's exclusions decide which AUTOEXCL columns are
                                // created up front. A null list becomes an empty list so that
                                // Contains can be called on it.
                                List<string> propertiesExcludedFromAutoTranslation = restResp.Objects[0].PropertiesExcludedFromAutoTranslation;
                                if (propertiesExcludedFromAutoTranslation == null)
                                {
                                    propertiesExcludedFromAutoTranslation = new List<string>();

                                }
                                //Translations
                                RestObject ro = restResp.Objects[0];

                                if (ro.Values != null)
                                {
                                    foreach (KeyValuePair<string, object> val in ro.Values)
                                    {
                                        try
                                        {
                                            string actCol = val.Key;

                                            // Every returned key is remembered so that the preview
                                            // properties can later be matched against it, ignoring
                                            // case.
                                            requestProps.Add(actCol);

                                            ds.AddColumn(actCol, AlfaValueType.String);

                                        }
                                        catch (Exception exp)
                                        {

                                        }


                                    }
                                }

                                if (ro.Translations != null)
                                {
                                    for (int j = 0; j < ro.Translations.Count; j++)
                                    {
                                        //find the LCID code for the culture name translated in rest i.e. en-GB
                                        string locale = ro.Translations[j].DataCulture;
                                        //Get cultures from request
                                        List<string> autoTranslatedValues = ro.Translations[j].AutoTranslatedValues;

                                        if (autoTranslatedValues == null)
                                        {
                                            autoTranslatedValues = new List<string>();
                                        }

                                        // GetCultureInfo turns a culture name such as "en-GB" into
                                        // its LCID (2057), which becomes part of the column name.
                                        // An unknown culture name throws, and the whole load ends
                                        // in the outer catch.
                                        int lcid = System.Globalization.CultureInfo.GetCultureInfo(locale).LCID;

                                        if (ro.Translations[j].Values != null)
                                        {
                                            foreach (var val in ro.Translations[j].Values)
                                            {
                                                try
                                                {
                                                    string actCol = val.Key;
                                                    
                                                    // Each translated key gets a plain translation
                                                    // column. When the source lists the key as
                                                    // auto-translated, or as excluded from
                                                    // auto-translation, the matching extra column is
                                                    // added as well.
                                                    if (autoTranslatedValues.Contains(actCol))
                                                    {
                                                        ds.AddColumn(actCol + aSeparator + lcid.ToString() + autoTranslatedValSuffix, AlfaValueType.String);
                                                    }
                                                    if (propertiesExcludedFromAutoTranslation.Contains(actCol))
                                                    {
                                                        ds.AddColumn(actCol + aSeparator + lcid.ToString() + autoTranslatedValExclSuffix, AlfaValueType.String);
                                                    }
                                                    ds.AddColumn(actCol + aSeparator + lcid.ToString() + translatedValSuffix, AlfaValueType.String);
                                                }
                                                catch (Exception exp)
                                                {
                                                }
                                            }
                                        }


                                    }
                                }

                                // Bookkeeping columns. selectedConnection holds the connection
                                // reference for each row, and GridColor fills Data Source.
                                // LastUpdate and RefStr are added only when the source did not
                                // already send them.
                                ds.AddColumn("selectedConnection", AlfaValueType.String);

                                ds.AddColumn("Data Source", AlfaValueType.String);

                                if (!ds.Columns.Contains("LastUpdate"))
                                {
                                    ds.AddColumn("LastUpdate", AlfaValueType.String);
                                }

                                if (!ds.Columns.Contains("RefStr"))
                                {
                                    ds.AddColumn("RefStr", AlfaValueType.String);
                                }                                

                                // Data Source is always the first visible column, ahead of the
                                // preview properties matched below.
                                dataSetProps.Add("Data Source");

                                tempProps.Add("Data Source");
                                hdrNames.Add(SolTr.Translate("Data Source"));
                            }

                            // Objects rejected for permission reasons are counted in
                            // removedBcsOfPermission, which feeds the dsLen value that decides
                            // whether paging stops.
                            if (restResp.RejectedObjects != null)
                            {
                                removedBcsOfPermission += restResp.RejectedObjects.Count;
                            }

                            for (int i = 0; i < restResp.Objects.Count; i++)
                            {
                                // This is checked before each row is added, so the grid never
                                // holds more than SearchLimit rows. Reaching the limit marks the
                                // search as truncated.
                                if (rowsRead >= connInfo.SearchLimit)
                                {
                                    canContinue = false;
                                    break;
                                }
                                RestObject actObj = restResp.Objects[i];

                                List<GenericAttributeTmp> lst = new List<GenericAttributeTmp>();

                                // Each object becomes one new row, always the last one, which is
                                // why values are written at ds.Count - 1.
                                AlfaDataSetRow actRow = ds.AddEmptyRow();
                                rowsRead++;

                                // RefStr and LastUpdate are written only when present. GridColor
                                // later compares LastUpdate with the local instance.
                                if (!string.IsNullOrEmpty(actObj.RefStr))
                                {
                                    ds.PutValue(ds.Count - 1, "RefStr", actObj.RefStr);
                                }
                                if (!string.IsNullOrEmpty(actObj.LastUpdate))
                                {
                                    ds.PutValue(ds.Count - 1, "LastUpdate", actObj.LastUpdate);                              
                                }

                                // This list is per object and may be null. It decides which
                                // translations also fill the AUTOEXCL column.
                                List<string> propertiesExcludedFromAutoTranslation = actObj.PropertiesExcludedFromAutoTranslation;

                                if (actObj.Values != null)
                                {
                                    foreach (var val in actObj.Values)
                                    {
                                        try
                                        {
                                            string actCol = val.Key;                                          

                                            // Non-string values such as numbers or booleans are
                                            // converted to their invariant text form.
                                            string str = val.Value == null ? null : Convert.ToString(val.Value, System.Globalization.CultureInfo.InvariantCulture);
                                            // A null value leaves the cell empty. A failure while
                                            // writing one value is logged, and the row's other
                                            // values still load.
                                            if (str != null)
                                            {
                                                //make sure no non UTF-8 chars are inserted.
                                                str = str.CleanInvalidXmlChars();
                                                try
                                                {
                                                    ds.PutValue(ds.Count - 1, actCol, str);
                                                }
                                                catch (Exception exp)
                                                {
                                                    LogHelper.WriteInfo(LogSubjects.Data, "Get Reference Data from External Source column " + actCol + " error loading dataset: " + exp.Message, nameof(OnGetRefereceData));
                                                }
                                            }

                                        }
                                        catch (Exception exp)
                                        {

                                        }


                                    }
                                }              

                                if (actObj.GenericAttributes != null)
                                {
                                    AlfaClass gaCls = Cntx.FindClassByName("GenericAttribute");
                                    foreach (RestGenericAttribute restGAn in actObj.GenericAttributes)
                                    {
                                        List<string> autoTranslatedValuesGenAtrr = restGAn.PropertiesExcludedFromAutoTranslation;
                                        if (autoTranslatedValuesGenAtrr == null)
                                        {
                                            autoTranslatedValuesGenAtrr = new List<string>();
                                        }
                                        try
                                        {
                                            AlfaReference gaRef = new AlfaReference(restGAn.RefStr);

                                            GenericAttributeTmp tmpGA = new GenericAttributeTmp();

                                            GenericAttribute genericAttr = new GenericAttribute();
                                            genericAttr.Reference = gaRef;
                                            genericAttr.NameTranslations = new AlfaTrValueArray();
                                            if (restGAn.Values != null)
                                            {

                                                for (int j = 0; j < gaCls.GlobalProperties.Count; j++)
                                                {

                                                    string propInGrid = gaCls.GlobalProperties[j].Name;

                                                    object tmpStr;

                                                    string valStr = "";
                                                    if (restGAn.Values.TryGetValue(propInGrid, out tmpStr))
                                                    {
                                                        if (tmpStr != null)
                                                        {
                                                            valStr = (string)tmpStr;
                                                        }
                                                    }

                                                    if (propInGrid == "Name")
                                                    {
                                                        genericAttr.Name = valStr;
                                                        if (autoTranslatedValuesGenAtrr != null && autoTranslatedValuesGenAtrr.Contains(propInGrid))
                                                        {
                                                            tmpGA.excludedAutoTrans.Add("Name");
                                                        }                                                       
                                                    }

                                                    if (propInGrid == "Type")
                                                    {
                                                        genericAttr.SetType(valStr);
                                                    }

                                                    if (propInGrid == "Group")
                                                    {
                                                        genericAttr.Group = valStr;
                                                    }

                                                    if (propInGrid == "Value")
                                                    {
                                                        genericAttr.Value = valStr;
                                                        if (autoTranslatedValuesGenAtrr != null && autoTranslatedValuesGenAtrr.Contains(propInGrid))
                                                        {
                                                            tmpGA.excludedAutoTrans.Add("Value");
                                                        }
                                                    }
                                                }
                                            }

                                            if (restGAn.Translations != null)
                                            {
                                                foreach (RestValueTrans rt in restGAn.Translations)
                                                {
                                                    string locale = rt.DataCulture;
                                                    List<string> autoTranslatedValues = rt.AutoTranslatedValues;
                                                    if (autoTranslatedValues == null)
                                                    {
                                                        autoTranslatedValues = new List<string>();
                                                    }
                                                    //find the LCID code for the culture name translated in rest i.e. en-GB

                                                    int lcid = System.Globalization.CultureInfo.GetCultureInfo(locale).LCID;

                                                    foreach (KeyValuePair<string, object> val in rt.Values)
                                                    {
                                                        string actCol = val.Key;

                                                        AlfaTrValue trVal = new AlfaTrValue((string)val.Value, lcid);
                                                        genericAttr.NameTranslations.Add(trVal);

                                                        if (autoTranslatedValues.Contains(actCol))
                                                        {
                                                            tmpGA.autoTranslated.Add(actCol + "|" + lcid.ToString());

                                                        }
                                                    }

                                                }
                                            }

                                        }
                                        catch (Exception exp)
                                        {

                                        }

                                    }
                                }


                                // Translations are written per culture. Unlike the first-page
                                // setup, missing columns are created here, so a culture or key
                                // that first appears in a later object still gets its columns.
                                if (actObj.Translations != null)
                                {
                                    foreach (RestValueTrans rt in actObj.Translations)
                                    {
                                        //find the LCID code for the culture name translated in rest i.e. en-GB
                                        string locale = rt.DataCulture;

                                        List<string> autoTranslatedValues = rt.AutoTranslatedValues;

                                        if (autoTranslatedValues == null)
                                        {
                                            autoTranslatedValues = new List<string>();
                                        }

                                        int lcid = System.Globalization.CultureInfo.GetCultureInfo(locale).LCID;

                                        foreach (var val in rt.Values)
                                        {
                                            string str = (string)val.Value;

                                            string actCol = val.Key;

                                            // The plain translation column always receives the
                                            // value. The AUTO column receives it only when the
                                            // source lists the key as auto-translated. The
                                            // AUTOEXCL column receives it only when this object
                                            // excludes the key from auto-translation.
                                            if (str != null)
                                            {
                                                //make sure no non UTF-8 chars are inserted.
                                                str = str.CleanInvalidXmlChars();
                                                try
                                                {

                                                    //if the column does not exist, create it
                                                    if (ds.GetColIndex(actCol + aSeparator + lcid.ToString() + translatedValSuffix) < 0)
                                                    {
                                                        ds.AddColumn(actCol + aSeparator + lcid.ToString() + translatedValSuffix, AlfaValueType.String);
                                                    }

                                                    //if the column does not exist, create it
                                                    if (ds.GetColIndex(actCol + aSeparator + lcid.ToString() + autoTranslatedValSuffix) < 0)
                                                    {
                                                        ds.AddColumn(actCol + aSeparator + lcid.ToString() + autoTranslatedValSuffix, AlfaValueType.String);
                                                    }

                                                    //if the column does not exist, create it
                                                    if (ds.GetColIndex(actCol + aSeparator + lcid.ToString() + autoTranslatedValExclSuffix) < 0)
                                                    {
                                                        ds.AddColumn(actCol + aSeparator + lcid.ToString() + autoTranslatedValExclSuffix, AlfaValueType.String);
                                                    }

                                                    if (autoTranslatedValues.Contains(actCol))
                                                    {
                                                        ds.PutValue(ds.Count - 1, actCol + aSeparator + lcid.ToString() + autoTranslatedValSuffix, str);
                                                    }

                                                    if (propertiesExcludedFromAutoTranslation != null && propertiesExcludedFromAutoTranslation.Contains(actCol))
                                                    {
                                                        ds.PutValue(ds.Count - 1, actCol + aSeparator + lcid.ToString() + autoTranslatedValExclSuffix, str);
                                                    }

                                                    ds.PutValue(ds.Count - 1, actCol + aSeparator + lcid.ToString() + translatedValSuffix, str);

                                                }
                                                catch (Exception exp)
                                                {
                                                    LogHelper.WriteInfo(LogSubjects.Data, $"Get Reference Data from External Source column {actCol} error reading translation {lcid}" + ": " + exp.Message, nameof(OnGetRefereceData));
                                                }
                                            }
                                        }
                                    }
                                }

                                // Every row records the connection it came from. GridColor passes
                                // the row Tag to GenericAttributesChanged as a list of
                                // GenericAttributeTmp.
                                if (actRow != null)
                                {
                                    //Add the information about connection
                                    ds.PutValue(ds.Count - 1, "selectedConnection", conRef);
                                    
                                    actRow.Tag = lst;
                                }
                            } //for each object

                            // Moves to the next page; skip and limit grow by the same portion each
                            // time.
                            skip += dataPortion;

                            limit += dataPortion;
                            // dsLen is the row count plus rejections minus its previous value. For
                            // a first page of 40 rows with none rejected, this gives 40 + 0 - 0 =
                            // 40, so paging continues unless limit has reached SearchLimit.
                            dsLen = ds.Count + removedBcsOfPermission - dsLen;
                            if (dsLen == 0 || limit >= connInfo.SearchLimit)
                            {
                                break;
                            }

                        }

                        else
                        {
                            // A page with no objects ends paging.
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }

                }

                //Add translated in system/driver headers
                for (int i = 0; i < searchProps.Count; i++)
                {
                    string requiredPropertyName = searchProps[i];
                    AlfaProperty property = baseCls.GetProperty(requiredPropertyName);
                    string caption = Cntx.GetPropertyCaption(baseCls, property);
                    string trCaption = AlfaCore.Tr.TranslateMM(caption);

                    //Check the request has the defined properties
                    for (int j = 0; j < requestProps.Count; j++)
                    {
                        if (requiredPropertyName.ToLower() == requestProps[j].ToLower())
                        {
                            dataSetProps.Add(caption);
                            tempProps.Add(property.Name);
                            hdrNames.Add(trCaption);
                            break;
                        }
                    }
                }



                ds.Sort();

                // Column header bindings are rebuilt from scratch for this dataset by the
                // CreateColInfo calls below.
                ds.Info = new AlfaDataSetInfo();

                // Maps each current-culture translation column to the base column (the lower-case
                // property name) that it translates.
                Dictionary<string, string> transPropsDic = new Dictionary<string, string>();
                
                AlfaStrArray transProps = new AlfaStrArray();
                //For each column in the dataset find the corresponding translation if there is one
                //cycle on the values of the properties included in the request
                for (int i = 0; i < dataSetProps.Count; i++)
                {

                    // When reqProp is null, as for entries without a class property, no
                    // translation column is set up.
                    AlfaProperty reqProp = baseCls.GetProperty(tempProps[i]);

                    if (reqProp != null)
                    {
                        string reqLocColumnName = reqProp.Name.ToLower();

                        // Only the current model culture is used. With LCID 1031 and property
                        // "Name", the column looked up is "name<sep>1031<sep>TRANSLATEDVAL", and
                        // the display column added is that name plus "TMP".
                        string suffixByCulture = $"{reqProp.Name.ToLower()}{aSeparator}{Cntx.ModelSource.CurrentCulture.LCID}{translatedValSuffix}";
                        int suffixByCultureIndex = ds.GetColIndex(suffixByCulture);
                        if (suffixByCultureIndex > -1)
                        {
                            transPropsDic.Add(suffixByCulture, reqLocColumnName);
                            transProps.Add(suffixByCulture);
                            //create extra columns where to put the temporary val for translations
                            ds.AddColumn(suffixByCulture + aSuffixPart_Tmp, AlfaValueType.String, false);
                        }
                       
                    }
                }

                //Update culture translated to the default instance translated content
                //move culture and auto translated in the temp columns
                for (int i = 0; i < ds.Count; i++)
                {
                    //cycle on the values of the properties included in the DS
                    for (int j = 0; j < transProps.Count; j++)
                    {
                        // For every row and translation column, an empty translation falls back to
                        // the base column's text. Otherwise the translation is stored in the base
                        // column's translatable value under the LCID parsed from the column name.
                        // In both cases the result lands in the TMP column that the headers bind
                        // to.
                        string actualProp = transProps[j];
                        string translatable = "";
                        transPropsDic.TryGetValue(actualProp, out translatable);
                        string valToUpd = ds.GetString(i, actualProp);

                        if (string.IsNullOrEmpty(valToUpd))
                        {
                            if (!string.IsNullOrEmpty(translatable))
                            {
                                //i.e. OBJCLASSNAME
                                valToUpd = ds.GetString(i, translatable);
                            }
                        }
                        else
                        {
                            try
                            {
                                AlfaValue av = ds.GetValue(i, translatable);
                                if (av != null && av.Defined() && av is AlfaStrValue)
                                {
                                    AlfaStrValue strVal = av as AlfaStrValue;
                                    // Splitting "name<sep>1031<sep>TRANSLATEDVAL" on the separator
                                    // gives ["name", "1031", "TRANSLATEDVAL"], so element 1 is the
                                    // LCID.
                                    AlfaStrArray arr = new AlfaStrArray(actualProp, aSeparator);
                                    if (arr.Count > 1)
                                    {
                                        int lcid = 0;
                                        if (int.TryParse(arr[1], out lcid))
                                        {
                                            strVal.PutTranslation(valToUpd, lcid);
                                        }
                                    }

                                    // Writes the base value back with the added translation. A
                                    // failure here is ignored, and only the TMP column gets
                                    // filled.
                                    ds.PutValue(i, translatable, strVal);
                                }
                            }
                            catch (Exception exc)
                            {
                            }
                        }

                        ds.PutValue(i, actualProp + aSuffixPart_Tmp, valToUpd);

                    }

                }


                // Binds each visible column to the best available data column, trying in order the
                // current-culture TMP column, the current-culture translation column, the
                // lower-case property name and the exact property name. A column that none of
                // these finds is only logged and does not appear.
                for (int i = 0; i < dataSetProps.Count; i++)
                {
                    AlfaProperty reqProp = baseCls.GetProperty(tempProps[i]);

                    if (reqProp != null)
                    {
                        string reqLocColumnNameTmp = $"{reqProp.Name.ToLower()}{aSeparator}{Cntx.ModelSource.CurrentCulture.LCID}{translatedValTmpSuffix}";
                        int actSourceColNameTmp = ds.GetColIndex(reqLocColumnNameTmp);

                        if (actSourceColNameTmp > -1)
                        {
                            ds.Info.CreateColInfo(hdrNames[i], actSourceColNameTmp);
                        }
                        else
                        {
                            //culture translated not found
                            string reqLocColumnName = $"{reqProp.Name.ToLower()}{aSeparator}{Cntx.ModelSource.CurrentCulture.LCID}{translatedValSuffix}";
                            int actSourceColName = ds.GetColIndex(reqLocColumnName);
                            if (actSourceColName > -1)
                            {
                                ds.Info.CreateColInfo(hdrNames[i], actSourceColName);
                            }
                            else
                            {
                                //culture translated not found
                                actSourceColName = ds.GetColIndex(reqProp.Name.ToLower());
                                if (actSourceColName > -1)
                                {
                                    ds.Info.CreateColInfo(hdrNames[i], actSourceColName);
                                }
                                else
                                {
                                    //standard property either not translatable or translatable present last in the request
                                    //for translatable property if the property containing the language is not found the original property is used
                                    actSourceColName = ds.GetColIndex(tempProps[i]);
                                    if (actSourceColName > -1)
                                    {
                                        ds.Info.CreateColInfo(hdrNames[i], actSourceColName);
                                    }
                                    else
                                    {
                                        LogHelper.WriteDebug(LogSubjects.Data, "Import Data Search - Colum not found in dataset: " + tempProps[i]);
                                    }
                                }

                            }
                        }

                    }
                    else
                    {
                        //to cover data source and non standard props
                        int actSourceColName = ds.GetColIndex(tempProps[i]);
                        // Entries without a class property, such as Data Source, bind directly to
                        // the column of the same name.
                        if (actSourceColName > -1)
                        {
                            ds.Info.CreateColInfo(hdrNames[i], actSourceColName);
                        }
                        else
                        {
                            LogHelper.WriteDebug(LogSubjects.Data, "Import Data Search - Colum not found in dataset: " + tempProps[i]);
                        }
                    }
                }

                // Multi-select lets several rows be sent to CopyData at once.
                aPO.MultiSelect = true;
                // Colouring runs last because it needs the filled rows, and it adds the
                // fromRefConn and CanCopy columns that CopyData checks.
                GridColor(ref ds, ref aPO);

                ((PageableDataSetBasedPO)aPO).DataSet = ds;

                // A message left by OnExecuteAction on the grid Tag is read once and cleared, and
                // it replaces the usual count caption.
                string errorInfo = "";
                IAlfaControl? errCtrl = aPO.View.FindControlByName("dsReferenceData");
                if (errCtrl != null)
                {
                    errorInfo = (string)errCtrl.Tag;
                    errCtrl.Tag = null;
                }

                string cls = Cntx.GetClassCaption(baseClass);
                if (string.IsNullOrEmpty(errorInfo))
                {
                    // The caption reports no rows, a search truncated at SearchLimit, or the exact
                    // count, e.g. "37 <class> objects have been found."
                    if (rowsRead == 0)
                    {
                        aPO.CaptionBarString = string.Format(SolTr.Translate("No {0} instances have been found."), cls);
                    }
                    else if (canContinue == false)
                    {
                        aPO.CaptionBarString = string.Format(SolTr.Translate("More than {0} {1} objects have been found. Please redefine your search criteria."), connInfo.SearchLimit, cls);
                    }
                    else
                    {
                        aPO.CaptionBarString = string.Format(SolTr.Translate("{0} {1} objects have been found."), rowsRead, cls);
                    }
                }
                else
                {
                    aPO.CaptionBarString = errorInfo;
                }
            }
            catch (Exception exc)
            {
                // Builds the error caption from the exception text plus the step label. The text
                // is replaced by the Message attribute of the first element when the exception
                // message parses as a JSON object array, and an inner exception's message is put
                // in front.
                string ret = exc.Message + " " + step;
                try
                {
                    AlfaCore.Rest.v1.AlfaJsonObjectArray msgArr = new AlfaCore.Rest.v1.AlfaJsonObjectArray();
                    msgArr.ReadJson(exc.Message);

                    string tryMessage = msgArr[0].Attributes["Message"];
                    if (!string.IsNullOrEmpty(tryMessage))
                    {
                        ret = tryMessage + " " + step;
                    }
                }
                catch (Exception exc1)
                {
                    //could not get error meesage
                    LogHelper.WriteDebug(LogSubjects.Data, exc1.Message, exc1);
                }


                if (exc.InnerException != null)
                {
                    aPO.CaptionBarString = exc.InnerException.Message + " " + ret;
                }
                else
                {
                    aPO.CaptionBarString = ret;
                }
            }

        }

        /// <summary>
        /// Linear search for key using ordinal string equality; a null array gives false.
        /// </summary>
        private bool ContainsValue(string[] array, string key)
        {
            if (array == null)
            {
                return false;
            }

            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] == key)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps the caption chosen in cmbClass1 to a class name through the caption-to-name
        /// dictionary kept in the control Tag. An unknown or empty choice yields "", and the search
        /// then stops with a prompt to pick a class.
        /// </summary>
        protected string GetSelectedClass(AlfaView aView)
        {
            IAlfaControl ctrl = aView.FindControl("cmbClass1");
            AlfaDataSet ds = ctrl.DataSet;

            IDictionary<string, string> classes = new Dictionary<string, string>();
            if (ctrl != null)
            {
                classes = (Dictionary<string, string>)ctrl.Tag;
            }

            string cls = GetControlValue(aView, "cmbClass1");
            if (classes.ContainsKey(cls))
            {
                return classes[cls];
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Builds a four-entry legend with the colours GridColor applies: Master not in target,
        /// Target up to date, Target not up to date, and Target imported from a different master.
        /// Each rectangle has a black border.
        /// </summary>
        private void CreateLegend(ref AlfaPresentationDataSet aPO)
        {
            AlfaPOLegend legend = aPO.CreateLegend();

            string desc = "Data Source";

            AlfaPOLegendGroup classGroup1 = legend.CreateGroup(SolTr.Translate(desc));

            string action = SolTr.Translate("data not in Target");
            AlfaPOLegendItem leg = classGroup1.CreateRectangle(AlfaCore.Tr.Translate("Master") + ": " + action, GetColorFromHtmlRGB(this.notInTargetBG), System.Drawing.Color.Black);
            leg.DrawBorder = true;

            action = SolTr.Translate("data up to date");
            leg = classGroup1.CreateRectangle(AlfaCore.Tr.Translate("Target") + ": " + action, GetColorFromHtmlRGB(this.upToDateBG), System.Drawing.Color.Black);
            leg.DrawBorder = true;

            action = SolTr.Translate("data not up to date");
            leg = classGroup1.CreateRectangle(AlfaCore.Tr.Translate("Target") + ": " + action, GetColorFromHtmlRGB(this.notUpToDateBG), System.Drawing.Color.Black);
            leg.DrawBorder = true;

            action = SolTr.Translate("data imported from a different master");
            leg = classGroup1.CreateRectangle(AlfaCore.Tr.Translate("Target") + ": " + action, GetColorFromHtmlRGB(this.differentMasterBG), System.Drawing.Color.Black);
            leg.DrawBorder = true;

        }


        /// <summary>
        /// Approximates perceived brightness as the square root of the weighted squared channels
        /// (weights 0.299, 0.587 and 0.114), giving a value from 0 to 255; white gives 255.
        /// </summary>
        private int PerceivedBrightness(Color c)
        {
            return (int)Math.Sqrt(
            c.R * c.R * .299 +
            c.G * c.G * .587 +
            c.B * c.B * .114);
        }

        /// <summary>
        /// Chooses the text colour for a background: black above 130, white otherwise. The labelled
        /// blue #2033A9 (32, 51, 169) scores about 71 and gets white text, while white gets black.
        /// </summary>
        private Color ForeColor(Color c)
        {
            if (PerceivedBrightness(c) > 130)
                return Color.Black;
            else
                return Color.White;
        }
        
        /// <summary>
        /// Classifies every row against the local model and sets its colour, its Data Source text
        /// and its CanCopy flag. CopyData requires that flag to be "true" on at least one selected
        /// row.
        /// </summary>
        private void GridColor(ref AlfaDataSet ds, ref AlfaPresentationDataSet aPO)
        {            
            // Rows with no local match get placeholder references of this class with ids -1, -2,
            // -3 and so on, one per row, so each row still has a distinct reference.
            int classId = Cntx.GetClassId(baseClass);
            int id = -1;            
            string uniqueIdClsName = Cntx.ModelSource.Alias.AuthConfiguration.CompoundIDProperty;

            AlfaReference uniqueIdRef = null;                       
            // fromRefConn holds the connection that a matched local instance came from.
            // OnExecuteAction reads CanCopy back as the text "true" or "false".
            ds.AddColumn("fromRefConn", AlfaValueType.Reference, false);
            ds.AddColumn("CanCopy", AlfaValueType.String, false);

            for (int i = 0; i < ds.Count; i++)
            {
                // Finds the local instance that matches the row's unique index values. uniqueIdRef
                // receives the source connection recorded for that instance.
                AlfaReference rf = RefDataManager.FindBriritorInstanceByUniqueIndexes(baseClass, ds, i, out uniqueIdRef);
                if (!rf.IsEmpty)
                {
                    // A matched row starts white and takes the local reference; the checks below
                    // may recolour it.
                    ds[i].Reference = rf;
                    ds[i].RowInfo = new AlfaDataSetRowInfo(ForeColor(GetColorFromHtmlRGB(upToDateBG)), GetColorFromHtmlRGB(upToDateBG));
                    ds[i].RowInfo.FgColor = ForeColor(GetColorFromHtmlRGB(upToDateBG));

                    // The local instance supplies LastUpdate and the generic attributes for the
                    // comparisons below.
                    AlfaInstance instRf = Cntx.GetInstance(rf);                 
                    
                    if(!AlfaReference.IsNullOrEmpty(uniqueIdRef))
                    {
                        ds.PutValue(i, "fromRefConn", uniqueIdRef);
                    }

                    //reference data not from the same master
                    if (!AlfaReference.IsNullOrEmpty(uniqueIdRef) && !uniqueIdRef.Equals(RefDataManager.SelectedConnection))
                    {
                        // A local copy imported from another connection is marked and made not
                        // copyable, so it is not overwritten from this one.
                        ds.PutValue(i, "fromRefConn", uniqueIdRef);
                        ds.PutValue(i, "Data Source", SolTr.Translate("Target different master"));
                        ds[i].RowInfo = new AlfaDataSetRowInfo(ForeColor(GetColorFromHtmlRGB(differentMasterBG)), GetColorFromHtmlRGB(differentMasterBG));
                        ds[i].RowInfo.FgColor = ForeColor(GetColorFromHtmlRGB(differentMasterBG));
                        ds.PutValue(i, "CanCopy", "false");
                    }
                    else if (!string.IsNullOrEmpty(ds.GetString(i, "LastUpdate")) && long.Parse(instRf.GetLastUpdate()) < long.Parse(ds.GetString(i, "LastUpdate")))
                    {
                        // Reached when the source's LastUpdate is numerically newer than the local
                        // one, e.g. local 500 and source 700. Both values must parse as long, or
                        // the load ends in the outer catch of OnGetRefereceData.
                        ds.PutValue(i, "Data Source", SolTr.Translate("Target to Update"));
                        ds[i].RowInfo = new AlfaDataSetRowInfo(ForeColor(GetColorFromHtmlRGB(notUpToDateBG)), GetColorFromHtmlRGB(notUpToDateBG));
                        ds[i].RowInfo.FgColor = ForeColor(GetColorFromHtmlRGB(notUpToDateBG));
                        ds.PutValue(i, "CanCopy", "true");
                    }
                    else if (RefDataManager.GenericAttributesChanged(instRf, ds[i].Tag as List<GenericAttributeTmp>))
                    {
                        // The same update state applies when the timestamps do not call for an
                        // update but the manager reports that the generic attributes differ.
                        ds.PutValue(i, "Data Source", SolTr.Translate("Target to Update"));
                        ds[i].RowInfo = new AlfaDataSetRowInfo(ForeColor(GetColorFromHtmlRGB(notUpToDateBG)), GetColorFromHtmlRGB(notUpToDateBG));
                        ds[i].RowInfo.FgColor = ForeColor(GetColorFromHtmlRGB(notUpToDateBG)); ;
                        ds.PutValue(i, "CanCopy", "true");
                    }
                    else
                    {
                        // An up-to-date row stays white and is not copyable.
                        ds.PutValue(i, "Data Source", "Target");
                        ds.PutValue(i, "CanCopy", "false");
                    }
                }
                else
                {
                    // With no local instance the row turns green, gets a placeholder reference and
                    // is always copyable.
                    ds[i].RowInfo = new AlfaDataSetRowInfo(ForeColor(GetColorFromHtmlRGB(notInTargetBG)), GetColorFromHtmlRGB(notInTargetBG));
                    ds[i].RowInfo.FgColor = ForeColor(GetColorFromHtmlRGB(notInTargetBG));
                    // id-- yields -1 for the first unmatched row, then -2, and so on.
                    ds[i].Reference = new AlfaReference(classId, id--, 0);
                    ds.PutValue(i, "CanCopy", "true");
                    ds.PutValue(i, "Data Source", SolTr.Translate("Master"));
                }                
            }
        }
    }
}
