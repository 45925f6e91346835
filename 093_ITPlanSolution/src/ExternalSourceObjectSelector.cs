/*
 * Runs an object selector that searches an external source instead of the internal model, lists
 * the hits, and maps each hit the user picks to a Briritor instance. OnEnterView resolves the
 * source or source pool named by the selector definition. OnGetExternalSources and
 * OnGetSearchProperties fill the source and search-property lists and write the chosen values into
 * the view context. OnGetSimpleDataSet reads those context values, builds a search condition,
 * queries through a connector and assigns a reference to every row. OnExitView and
 * OnGetDraggedObject pass the picked references to SaveExtInstancesInBriritor, which finds or
 * creates the internal instances. dsExt, dsExtAllData, curExtObject and extConnector are shared
 * between these handlers, so a list load must happen before selection, preview or drag can return
 * anything.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Registered as a view handler. It relies on className, dsDef and selInfo from
    /// StandardObjectSelector: className picks the class mapping in the external source, dsDef
    /// names the source, and selInfo carries the multi-select flag and the final selection.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class ExternalSourceObjectSelector : StandardObjectSelector
    {
        /// <summary>
        /// Sentinel stored as the SearchProperty context value. It makes the search run over every
        /// searchable attribute instead of one. The untranslated text is the row key, and only the
        /// shown caption is translated, so comparisons against the context value keep working in
        /// any language.
        /// </summary>
        public const string SEARCHALL = "Search All Attributes";

        /// <summary>
        /// Every result set that OnGetSimpleDataSet hands to the view is added here. OnExitView
        /// walks all of them because the user may have picked rows in several searches before
        /// confirming.
        /// </summary>
        private AlfaObjectArray dsUsedArray = new AlfaObjectArray();
        /// <summary>
        /// Read only by GetDataSetSelection, which treats each entry as an AlfaRefArray.
        /// </summary>
        private AlfaObjectArray dsSelectionsHistory = new AlfaObjectArray();

        /// <summary>
        /// Rows shown in the list. Column info is created only for UseForShow attributes, and rows
        /// may be recoloured and re-referenced when internal matches are found.
        /// </summary>
        private AlfaDataSet dsExt;
        /// <summary>
        /// Same rows as dsExt, but with column info for every mapped attribute. The preview handler
        /// reads this set, so preview can show attributes that are hidden in the list.
        /// </summary>
        private AlfaDataSet dsExtAllData;

        /// <summary>
        /// Created anew and opened on every list load. GetExternalSourceDataSet and
        /// SaveExtInstancesInBriritor use whichever connector was created last.
        /// </summary>
        private AlfaExternalSourceConnector extConnector = null;
        /// <summary>
        /// Non-null only when the named pool holds two or more sources. In every other case
        /// extSource is used directly and the source chooser is hidden.
        /// </summary>
        private AlfaExternalSourcePool extSourcePool = null;
        private AlfaExternalObject curExtObject = null;
        private AlfaExternalSource extSource = null;

        /// <summary>
        /// Source caption last seen. OnGetSimpleDataSet compares the context value with it to
        /// detect that the user switched sources.
        /// </summary>
        private string extSourcePrevCapt = null;
        private AlfaPresentationDataSet presDataSet = null;

        /// <summary>
        /// Running count of rows given negative ids across searches. Each search numbers its rows
        /// after the previous ones, so negative references stay unique for the lifetime of this
        /// selector.
        /// </summary>
        private int iOffset = 0;
        /// <summary>
        /// Maps the combined key-column text of an external row to the negative reference first
        /// given to it. The same external object therefore keeps one reference across repeated
        /// searches.
        /// </summary>
        private System.Collections.Hashtable extRefKeyMap = new System.Collections.Hashtable();

        public ExternalSourceObjectSelector()
            : base()
        {
        }

        /// <summary>
        /// Fails early with a solution exception when the external source manager did not
        /// initialize. It reports the manager's own error messages when there are any, and a
        /// generic message otherwise.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            if (!Cntx.ModelSource.ExternalSourceManager.IsInitialized)
            {
                if (Cntx.ModelSource.ExternalSourceManager.ErrorMessages.Count > 0)
                    throw new AlfaSolutionException(Cntx.ModelSource.ExternalSourceManager.ErrorMessages.ToString("\r\n"));

                throw new AlfaSolutionException(SolTr.Translate("External source access: An error occurred when initializing the external source. Please review the configuration."));
            }

            if (dsDef == null)
                throw new AlfaSolutionException(SolTr.Translate("External source access: No Briritor class mapping has been defined in the XML object for the selector definition."));

            // The name is first tried as a pool, then as a single source.
            string extSourceName = dsDef.ExternalSource;

            extSourcePool = Cntx.ModelSource.ExternalSourceManager.SourcePools.Find(extSourceName);
            if (extSourcePool == null)
            {
                extSource = Cntx.ModelSource.ExternalSourceManager.Sources.Find(extSourceName);
            }
            else
            {
                // A pool with no sources is dropped, and extSource stays null, so the later list
                // load throws "definition cannot be found". A pool with exactly one source
                // collapses to that source so the chooser is not needed.
                if (extSourcePool.Sources.Count == 0)
                    extSourcePool = null;
                else if (extSourcePool.Sources.Count == 1)
                {
                    extSource = extSourcePool.Sources[0];
                    extSourcePool = null;
                }
            }

            // Without a pool there is nothing to choose, so the source combo and its panel are
            // hidden when the view has them.
            if (extSourcePool == null)
            {
                IAlfaControl cCtrl = aView.FindControl("cmbExtSource");
                if (cCtrl != null) cCtrl.Visible = false;

                cCtrl = aView.FindControl("extSourcePanel");
                if (cCtrl != null) cCtrl.Visible = false;
            }
        }

        /// <summary>
        /// Turns off the preview popup on every control of the view that has a presentation object.
        /// A failure is recorded in the view's error state instead of being thrown.
        /// </summary>
        public override void OnInitComplete(IAlfaView aView)
        {
            base.OnInitComplete(aView);

            try
            {
                AlfaControlArray controls = ((AlfaView)aView).GetAllControls();
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaControl cCtrl = controls[i];
                    if (cCtrl.PresentationObject != null)
                    {
                        cCtrl.PresentationObject.ShowPreviewPopup = false;
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Fills the source chooser; it does nothing when there is no pool.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetExternalSources(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (extSourcePool == null)
                    return;

                AlfaStrArray trCaptions = extSourcePool.GetSourceCaptions();
                // The dataset is built from the untranslated captions, so the stored context value
                // and FindByCaption keep using the raw caption. Only the display text is replaced
                // by the translations.
                AlfaStrArray trArr = CommonUtil.TranslateMMStringArray(trCaptions);
                AlfaDataSet curSet = Cntx.CreateStringDataSet(trCaptions, false, false, false);
                CommonUtil.TranslateStringDataSet(curSet, trArr);

                aCtrl.DataSet = curSet;

                // Restores the caption saved in the context when it still exists in the pool.
                // Otherwise the first caption is stored and selected, so the later handlers see a
                // valid source. extSourcePrevCapt is set here too, so the first list load does not
                // treat this as a change.
                extSourcePrevCapt = Cntx.GetStrValue(aView.ContextReference, "ExternalSource", false);
                if (extSourcePrevCapt != "" && trCaptions.IndexOf(extSourcePrevCapt) != -1)
                {
                    aCtrl.DataSet.Select(extSourcePrevCapt, true);
                }
                else if (trCaptions.Count > 0)
                {
                    Cntx.PutValue(aView.ContextReference, "ExternalSource", trCaptions[0]);
                    aCtrl.DataSet.Select(0, true);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Builds the search-property list. The SEARCHALL row comes first, followed by one row per
        /// UseForSearch attribute, keyed by ExternalName and shown with its translated caption. It
        /// returns without touching the control when no source or class mapping is found.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public override void OnGetSearchProperties(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (extSourcePool != null)
                {
                    string extSourceCapt = Cntx.GetStrValue(aView.ContextReference, "ExternalSource", false);
                    // An empty caption falls back to the pool's first source. A non-empty caption
                    // is looked up by caption and may yield null, which ends the handler.
                    if (extSourceCapt == "" && extSourcePool.Sources.Count > 0)
                    {
                        extSource = extSourcePool.Sources[0];
                    }

                    if (extSourceCapt != "")
                        extSource = extSourcePool.Sources.FindByCaption(extSourceCapt);
                }

                if (extSource == null)
                    return;

                curExtObject = extSource.Objects.FindFirstMapping(className);
                if (curExtObject == null)
                    return;

                AlfaDataSet curSet = new AlfaDataSet("", "");

                curSet.AddColumn("Name", AlfaValueType.String, false);

                curSet.Info = new AlfaDataSetInfo();
                curSet.Info.CreateColInfo("Name", 0);

                curSet.AddEmptyRow()[0].Set(new AlfaStrValue(ExternalSourceObjectSelector.SEARCHALL, SolTr.Translate(ExternalSourceObjectSelector.SEARCHALL)));

                for (int i = 0; i < curExtObject.Attributes.Count; i++)
                {
                    AlfaExternalAttribute attr = curExtObject.Attributes[i];
                    if (attr.UseForSearch)
                        curSet.AddEmptyRow()[0].Set(new AlfaStrValue(attr.ExternalName, Tr.TranslateMM(attr.ExternalCaption)));
                }

                aCtrl.DataSet = curSet;

                // A stored property that the current mapping lacks, for example one left over from
                // another source, is reset to SEARCHALL in both the context and the selection.
                string extProp = Cntx.GetStrValue(aView.ContextReference, "SearchProperty", false);
                if (!curExtObject.Attributes.Contains(extProp))
                {
                    Cntx.PutValue(aView.ContextReference, "SearchProperty", ExternalSourceObjectSelector.SEARCHALL);
                    extProp = ExternalSourceObjectSelector.SEARCHALL;
                }

                aCtrl.DataSet.Select(extProp, true);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Returns the ExternalName of each IsKey attribute, in attribute order. The result is
        /// empty when there is no current mapping or no key attribute. OnGetSimpleDataSet uses
        /// these names as the columns that identify a row.
        /// </summary>
        protected AlfaStrArray GetMappingKeyExtProps()
        {
            if (curExtObject == null)
                return new AlfaStrArray();

            AlfaStrArray names = new AlfaStrArray();
            for (int i = 0; i < curExtObject.Attributes.Count; i++)
            {
                if (curExtObject.Attributes[i].IsKey)
                {
                    names.Add(curExtObject.Attributes[i].ExternalName);
                }
            }

            return names;
        }

        /// <summary>
        /// Loads the list in stages: resolve the source and mapping, open a connector, turn the
        /// search text into an external condition and an optional internal condition, fetch rows,
        /// build column info, assign references, optionally match or add internal Person instances,
        /// then run a count query for the truncation warning. Every failure is turned into an error
        /// state with the dataset set to null, and the connector is closed on exit.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public override void OnGetSimpleDataSet(AlfaPresentationDataSet anObject)
        {
            presDataSet = anObject;
            // Set once Open succeeds. The catch uses it to tell a connection failure from a later
            // error.
            bool externalSourceConnected = false;
            try
            {
                anObject.CaptionBarString = "";
                AlfaStrArray mappingKeyExt = new AlfaStrArray();

                if (extSourcePool != null)
                {
                    string extSourceCapt = Cntx.GetStrValue(anObject.ContextReference, "ExternalSource");
                    // When the user has just switched sources, the new caption is recorded and the
                    // handler returns without loading and without setting a dataset. The next
                    // call, with matching captions, does the load.
                    if (extSourceCapt != extSourcePrevCapt)
                    {
                        extSourcePrevCapt = extSourceCapt;
                        return;
                    }

                    if (extSourceCapt != "")
                        extSource = extSourcePool.Sources.FindByCaption(extSourceCapt);
                }

                if (extSource == null)
                    throw new AlfaSolutionException(SolTr.Translate("External source access: The external source definition cannot be found."));

                curExtObject = extSource.Objects.FindFirstMapping(className);
                if (curExtObject == null)
                    throw new AlfaSolutionException(SolTr.Translate("External source access: The class mapping cannot be found."));

                extConnector = Cntx.ModelSource.ExternalSourceManager.CreateConnectorObject(extSource, Cntx.ModelSource);
                extConnector.ClassMapping = curExtObject;
                extConnector.Open();
                externalSourceConnected = true;

                string searchCond = Cntx.GetStrValue(anObject.ContextReference, "SearchString");
                string searchProp = Cntx.GetStrValue(anObject.ContextReference, "SearchProperty");
                bool searchInternal = Cntx.GetBoolValue(anObject.ContextInstance, "ShowInternal");

                string strCondition = "";

                // A lone "%" is turned into the "*" wildcard used throughout this method. The
                // internal condition later maps "*" back to "%".
                if (searchCond == "%")
                {
                    searchCond = "*";
                }

                StringBuilder internalCond = new StringBuilder();
                // The search text is taken as terms joined by " AND ". With auto wildcard on and
                // not ignored by the source, each term without "*" is wrapped: "smith AND jo*"
                // becomes "*smith*" and "jo*". Blank terms are left as they are.
                AlfaStrArray searchCondList = new AlfaStrArray(searchCond, " AND ");

                if (!string.IsNullOrEmpty(searchCond))
                {
                    if (Cntx.ModelSource.SearchManager.AutoWildCard && extConnector.Source.IgnoreAutoWildCard == false)
                    {
                        for (int i = 0; i < searchCondList.Count; i++)
                        {
                            string val = searchCondList[i].Trim();
                            if (string.IsNullOrEmpty(val))
                                continue;

                            if (!val.Contains("*"))
                            {
                                val = "*" + val + "*";
                                searchCondList[i] = val;
                            }
                        }
                    }
                }

                if (searchCondList.Count > 0)
                {
                    // For SEARCHALL, each non-blank term becomes one condition over all searchable
                    // external names, and these are combined into the final condition. When
                    // ShowInternal is set, a LIKE clause is added for every searchable attribute
                    // that has an AlfaProperty. For example, 2 terms and 3 such attributes give 6
                    // clauses.
                    if (searchProp == ExternalSourceObjectSelector.SEARCHALL)
                    {
                        AlfaStrArray extPropConds = new AlfaStrArray();
                        for (int i = 0; i < searchCondList.Count; i++)
                        {
                            string val = searchCondList[i].Trim();
                            if (val != "")
                            {
                                AlfaStrArray extPropNames = curExtObject.GetSearchExternalNames();
                                string cond = extConnector.GetConditionStatement(extPropNames, val, true);

                                extPropConds.Add(cond);
                            }

                            for (int j = 0; j < curExtObject.Attributes.Count; j++)
                            {
                                if (curExtObject.Attributes[j].UseForSearch)
                                {
                                    string alfaProp = curExtObject.Attributes[j].AlfaProperty;
                                    if (searchInternal && !string.IsNullOrEmpty(alfaProp))
                                    {
                                        internalCond.Append(string.Format(" {0} LIKE '{1}'", alfaProp, AlfaSql.GetSqlString(val)));
                                    }
                                }
                            }
                        }

                        strCondition = extConnector.GetConditionStatement(extPropConds, false);
                    }
                    else
                    {
                        // The external condition is built by the connector from the raw terms. The
                        // SQL-escaped copies in encVals are used only for the internal LIKE
                        // clauses on the mapped AlfaProperty, and those clauses are read later
                        // only when ShowInternal is set.
                        AlfaStrArray encVals = new AlfaStrArray(searchCondList.Count);
                        for (int i = 0; i < searchCondList.Count; i++)
                        {
                            encVals.Add(AlfaSql.GetSqlString(searchCondList[i]));
                        }

                        strCondition = extConnector.GetConditionStatement(searchProp, searchCondList, false);

                        AlfaExternalAttribute attr = curExtObject.Attributes.FindByExtName(searchProp);
                        if (attr != null && !string.IsNullOrWhiteSpace(attr.AlfaProperty))
                        {
                            for (int i = 0; i < encVals.Count; i++)
                            {
                                internalCond.Append(string.Format(" {0} LIKE '{1}'", attr.AlfaProperty, encVals[i]));
                            }
                        }
                    }
                }

                // A null result is replaced by empty sets whose columns are the external names of
                // attributes that have an AlfaProperty. The rest of the method can then always
                // assume two non-null sets.
                dsExt = GetExternalSourceDataSet(strCondition, false);

                dsExtAllData = new AlfaDataSet();
                dsExtAllData.CopyFrom(dsExt);

                if (dsExt == null)
                {
                    dsExt = Cntx.CreateDataSet();
                    dsExtAllData = Cntx.CreateDataSet();

                    for (int i = 0; i < curExtObject.Attributes.Count; i++)
                    {
                        if (string.IsNullOrWhiteSpace(curExtObject.Attributes[i].AlfaProperty))
                            continue;
                        dsExt.Columns.Add(curExtObject.Attributes[i].ExternalName);
                        dsExtAllData.Columns.Add(curExtObject.Attributes[i].ExternalName);
                    }
                }

                dsExt.ModelSource = Cntx.ModelSource;
                dsExt.Info = new AlfaDataSetInfo();
                dsExtAllData.ModelSource = Cntx.ModelSource;
                dsExtAllData.Info = new AlfaDataSetInfo();

                // Column info is keyed by column index and skipped for columns the result lacks.
                // dsExtAllData gets it for every attribute, while dsExt gets it only for
                // UseForShow attributes.
                for (int i = 0; i < curExtObject.Attributes.Count; i++)
                {
                    AlfaExternalAttribute attr = curExtObject.Attributes[i];

                    string showName = Tr.TranslateMM(attr.ExternalCaption);
                    int showWidth = attr.ShowWidth;

                    int colInd = dsExtAllData.GetColIndex(attr.ExternalName);
                    if (colInd >= 0)
                    {
                        dsExtAllData.Info.CreateColInfo(showName, colInd, showWidth, true);
                    }

                    if (attr.UseForShow)
                    {
                        colInd = dsExt.GetColIndex(attr.ExternalName);
                        if (colInd >= 0)
                        {
                            dsExt.Info.CreateColInfo(showName, colInd, showWidth, true);
                        }
                    }
                }

                dsExt.SortColumns.Set(dsExt.Columns);
                dsExtAllData.SortColumns.Set(dsExtAllData.Columns);

                if (!AlfaDataSet.IsNullOrEmpty(dsExt))
                {
                    // Set the reference based on the key mapping or generated negative IDs 
                    // - used by the Open Managed Object to show the object
                    int classId = Cntx.GetClassId(curExtObject.AlfaClass);

                    mappingKeyExt = GetMappingKeyExtProps();

                    for (int i = 0; i < dsExt.Count; i++)
                    {
                        // The key is the row's key-column values joined by spaces. An empty key
                        // means there are no key attributes or their values are empty.
                        string key = dsExt.GetCombinedString(i, mappingKeyExt.ToCommaString(), " ", true);
                        if (string.IsNullOrEmpty(key))  // If there is not key mapping - the negative id is generated
                        {
                            // Negative instance ids mark rows that exist only in the external
                            // source. SaveExtInstancesInBriritor looks these up or creates them.
                            // With iOffset 10, the rows get -11, -12 and so on.
                            dsExt[i].Reference = new AlfaReference(classId, -(i + iOffset + 1), 0);
                            dsExtAllData[i].Reference = new AlfaReference(classId, -(i + iOffset + 1), 0);
                        }
                        else
                        {
                            // A key seen in an earlier search reuses its stored reference, so a
                            // row selected in a previous search still matches when OnExitView
                            // compares references.
                            if (extRefKeyMap.Contains(key))
                            {
                                dsExt[i].Reference = (AlfaReference)extRefKeyMap[key];
                                dsExtAllData[i].Reference = (AlfaReference)extRefKeyMap[key];
                            }
                            else
                            {
                                dsExt[i].Reference = new AlfaReference(classId, -(i + iOffset + 1), 0);
                                dsExtAllData[i].Reference = new AlfaReference(classId, -(i + iOffset + 1), 0);
                                extRefKeyMap.Add(key, dsExt[i].Reference);
                            }
                        }
                    }

                    // For example, a first search of 3 rows gives -1, -2 and -3 and leaves iOffset
                    // at 3. A second search of 2 rows then gives -4 and -5.
                    iOffset = iOffset + dsExt.Count;
                }

                // Counted before internal-only rows are appended, so the truncation warning
                // compares external rows only.
                int totalCountExt = dsExt.Count;

                // With ShowInternal set, each external row is checked for an existing internal
                // instance. Found rows take the internal reference and a green marker; unmatched
                // rows keep their negative reference and get a yellow marker. Internal Person
                // records matching the search are then appended.
                if (searchInternal)
                {
                    string extKeyProp = Cntx.ModelSource.Alias.AuthConfiguration.CompoundIDProperty;

                    AlfaExternalAttribute userNameAttr = curExtObject.Attributes.FindByAlfaProp("USER_NAME");

                    string extKeyCond = "";

                    for (int i = 0; i < dsExt.Count; i++)
                    {
                        AlfaStrArray userNames = new AlfaStrArray();

                        if (userNameAttr != null)
                        {
                            string userName = dsExt.GetString(i, userNameAttr.ExternalName);
                            userNames.SetFromText(userName);
                            if (userNames.Count == 0) // No user no match
                                continue;

                            // When the user-name value holds several names and a compound-ID
                            // property is configured, the row keeps only the first name. The
                            // condition then matches any of the names against USER_NAME or against
                            // the compound property as a whole value, or as the middle, last or
                            // first item of a comma list. For "jdoe" that means 'jdoe',
                            // '%,jdoe,%', '%,jdoe' and 'jdoe,%'.
                            if (userNames.Count > 1 && !string.IsNullOrWhiteSpace(extKeyProp))
                            {
                                dsExt[i].Values[dsExt.GetColIndex(userNameAttr.ExternalName)].Set(userNames[0]);
                                dsExtAllData[i].Values[dsExt.GetColIndex(userNameAttr.ExternalName)].Set(userNames[0]);

                                StringBuilder extKeyCondBuilder = new StringBuilder();

                                extKeyCondBuilder.Append("(OR ");

                                for (int j = 0; j < userNames.Count; j++)
                                {
                                    string encVal = AlfaSql.GetSqlString(userNames[j]);

                                    extKeyCondBuilder.Append(string.Format(" USER_NAME LIKE '{0}'", encVal));
                                    extKeyCondBuilder.Append(string.Format(" {0} LIKE '{1}'", extKeyProp, encVal));
                                    extKeyCondBuilder.Append(string.Format(" {0} LIKE '%,{1},%'", extKeyProp, encVal));
                                    extKeyCondBuilder.Append(string.Format(" {0} LIKE '%,{1}'", extKeyProp, encVal));
                                    extKeyCondBuilder.Append(string.Format(" {0} LIKE '{1},%'", extKeyProp, encVal));
                                }

                                extKeyCondBuilder.Append(" )");

                                extKeyCond = extKeyCondBuilder.ToString();
                            }
                        }

                        // Otherwise the connector derives the condition from the row's mapping-key
                        // columns. An empty result stops the whole load with an exception, not
                        // just this row.
                        if (extKeyCond == "")
                        {
                            extKeyCond = extConnector.GetMappingKeyWhereStatement(dsExt, i);
                        }

                        if (extKeyCond == "")
                        {
                            throw new AlfaSolutionException(string.Format(SolTr.Translate("The selected external object ({0}) has detected an empty value for the mapping key. No action has been performed."), curExtObject.AlfaClass));
                        }

                        AlfaReference intRef = extConnector.FindBriritorInstance(curExtObject.AlfaClass, extKeyCond);
                        if (!intRef.IsEmpty)
                        {
                            dsExt[i].Reference = intRef;
                            dsExt[i].RowInfo = new AlfaDataSetRowInfo(Color.Gainsboro, Color.Green);
                            dsExt[i].RowInfo.FgColor = Color.Black;

                            dsExtAllData[i].Reference = intRef;
                            dsExtAllData[i].RowInfo = new AlfaDataSetRowInfo(Color.Gainsboro, Color.Green);
                            dsExtAllData[i].RowInfo.FgColor = Color.Black;
                        }
                        else
                        {
                            dsExt[i].RowInfo = new AlfaDataSetRowInfo(Color.Gainsboro, Color.Yellow);
                            dsExt[i].RowInfo.FgColor = Color.Black;

                            dsExtAllData[i].RowInfo = new AlfaDataSetRowInfo(Color.Gainsboro, Color.Yellow);
                            dsExtAllData[i].RowInfo.FgColor = Color.Black;
                        }

                        // Cleared so the next row does not reuse this row's compound-name
                        // condition.
                        extKeyCond = "";
                    }

                    // Queries Person for all mapped property names. The collected LIKE clauses are
                    // joined under one OR after "*" is turned into "%". Without clauses the query
                    // has no Where.
                    AlfaStrArray intPropNames = new AlfaStrArray(curExtObject.GetAllPropertyNames());

                    AlfaSql curSql = new AlfaSql("Person", intPropNames.ToCommaString(), "");

                    extKeyCond = internalCond.ToString().Replace("*", "%");

                    if (extKeyCond.Length > 0)
                    {
                        // Get records from internal that may or may not exists in the external source
                        curSql.Where = string.Format("(OR {0} )", extKeyCond.ToString());
                    }

                    AlfaDataSet intSearchDS = Cntx.GetDataSet(curSql);

                    if (intSearchDS != null)
                        intSearchDS.Info = new AlfaDataSetInfo();

                    // Each internal record whose reference is not already a row gets a new empty
                    // row in both sets with that reference. Column values are copied through the
                    // attribute whose ExternalName matches the column, read from the record by its
                    // AlfaProperty.
                    if (intSearchDS != null && intSearchDS.Count > 0)
                    {
                        for (int i = 0; i < intSearchDS.Count; i++)
                        {
                            AlfaReference curRef = intSearchDS[i].Reference;
                            if (dsExt.Rows.FindRowByReference(curRef) == null)
                            {
                                AlfaDataSetRow row = dsExt.AddEmptyRow();
                                row.Reference = intSearchDS[i].Reference;

                                dsExtAllData.AddEmptyRow().Reference = intSearchDS[i].Reference;

                                for (int j = 0; j < dsExtAllData.Columns.Count; j++)
                                {
                                    string strEosName = dsExtAllData.Columns[j];
                                    AlfaExternalAttribute attr = curExtObject.Attributes.FindByExtName(strEosName);

                                    if (attr != null)
                                    {
                                        AlfaValue val = intSearchDS.GetValue(i, attr.AlfaProperty);
                                        row.Values[j].Set(val);
                                    }
                                }

                                for (int j = 0; j < dsExt.Columns.Count; j++)
                                {
                                    string strEosName = dsExt.Columns[j];
                                    AlfaExternalAttribute attr = curExtObject.Attributes.FindByExtName(strEosName);

                                    if (attr != null)
                                    {
                                        AlfaValue val = intSearchDS.GetValue(i, attr.AlfaProperty);
                                        row.Values[j].Set(val);
                                    }
                                }
                            }
                        }
                    }
                }

                // With no rows, only the zero count is shown. The presentation's dataset is left
                // as it was, and the count query is not run.
                if (AlfaDataSet.IsNullOrEmpty(dsExt))
                {
                    anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), 0);
                    return;
                }

                // Recorded so OnExitView can resolve selections made in this result set later.
                dsUsedArray.Add(dsExt);

                anObject.DataSet = dsExt;
                anObject.MultiSelect = selInfo.MultiSelect;

                anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), dsExt.Count);

                // Selecting the count
                AlfaDataSet selectCountDS = GetExternalSourceDataSet(strCondition, true);
                int totalCount = 0;

                if (selectCountDS != null)
                {
                    // The count query is expected to return one row with a TOTAL column. More hits
                    // than rows fetched means the connector capped the result, so a warning is
                    // appended to the caption bar.
                    totalCount = int.Parse(selectCountDS.GetString(0, "TOTAL"));
                }

                if (totalCount > totalCountExt)
                {
                    anObject.CaptionBarString += " " + SolTr.Translate("A record count constraint has been applied. You may need to refine your search.");
                    anObject.CaptionBarType = CaptionBarType.Warning;
                }
            }
            catch (Exception ex)
            {
                // Errors raised before Open completes get a generic connection message, and later
                // errors show their own message. In both cases the list is emptied.
                if (!externalSourceConnected)
                {
                    anObject.ErrorState.SetError(SolTr.Translate("The connection to the external source could not be established. Please try again later or talk to your system administrator"));
                }
                else
                {
                    anObject.ErrorState.Set(ex, AppError.Error);
                    anObject.CaptionBarString = ex.Message;
                }

                anObject.DataSet = null;
            }
            finally
            {
                // Runs on every exit, including the early returns.
                if (extConnector != null)
                    extConnector.Close();
            }
        }

        /// <summary>
        /// Runs a fetch through the connector: rows for the condition, or, with bAll, the query the
        /// caller reads TOTAL from. SelectorTimeout is in seconds; a value of zero or less means a
        /// direct call with no limit. Otherwise, 30 becomes a 30000 ms wait on a background task.
        /// </summary>
        private AlfaDataSet GetExternalSourceDataSet(string aCondition, bool bAll)
        {
            int ms = curExtObject.SelectorTimeout * 1000;
            if (ms <= 0)
            {
                if (bAll)
                    return extConnector.GetExternalSourceDataSetAll(curExtObject.AlfaClass, aCondition);
                else
                    return extConnector.GetExternalSourceDataSet(curExtObject.AlfaClass, aCondition);
            }

            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken ct = cts.Token;
            try
            {
                Task<AlfaDataSet> t = Task<AlfaDataSet>.Factory.StartNew(() =>
                {
                    // The worker thread is given the model's culture explicitly, so the connector
                    // formats and parses values the same way as on the calling thread.
                    Thread.CurrentThread.CurrentCulture = Cntx.ModelSource.GetMMCultureInfo();

                    LogHelper.WriteInfo(LogSubjects.Settings, "GetExternalDataSet: " + extSource.Name);
                    try
                    {
                        if (bAll)

                            return extConnector.GetExternalSourceDataSetAll(curExtObject.AlfaClass, aCondition);
                        else
                            return extConnector.GetExternalSourceDataSet(curExtObject.AlfaClass, aCondition);
                    }
                    catch (Exception error)
                    {
                        LogHelper.WriteDebug(LogSubjects.Settings, "GetExternalDataSet Exception: " + error.Message, null);
                        // A failure inside the task surfaces from Wait as an AggregateException.
                        // The outer catch logs it and rethrows it to the caller.
                        throw;
                    }
                }, ct);
                GenericRunningTaskProxy taskProxy = new GenericRunningTaskProxy() { Task = t, TokenSource = cts };
                // The task and its token source are published on the model source as its current
                // async task. The timeout branch cancels it through that object, and the finally
                // always disposes and clears it.
                Cntx.ModelSource.AsyncTask = new RunningTaskHelper() { Proxy = taskProxy, RunningTask = t };

                t.Wait(ms, ct);

                // Wait returns after ms milliseconds even if the task is still running. A task
                // that has not completed by then is cancelled and reported as a selector time-out.
                if (t.IsCompleted)
                {
                    LogHelper.WriteInfo(LogSubjects.Settings, "GetExternalDataSet: Completed");
                    return t.Result;
                }
                else
                {
                    Cntx.ModelSource.AsyncTask.Cancel();
                    throw new AlfaSystemException(Tr.Translate("The external object selector execution time-out has expired."));
                }
            }
            catch (Exception error)
            {
                LogHelper.WriteDebug(LogSubjects.Settings, "GetExternalDataSet Exception: " + error.Message, null);
                throw;
            }
            finally
            {
                if (Cntx.ModelSource.AsyncTask != null)
                {
                    Cntx.ModelSource.AsyncTask.Dispose();
                    Cntx.ModelSource.AsyncTask = null;
                }
            }
        }

        /// <summary>
        /// Replaces the dragged references in place with internal ones. They are copied first
        /// because the caller's array is cleared and refilled, and only rows present in the current
        /// dsExt are resolved.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetDraggedObjects")]
        public void OnGetDraggedObject(PrideRen.AlfaView aView, AlfaRefArray refs)
        {
            try
            {
                AlfaRefArray extRefs = new AlfaRefArray(refs);
                refs.Clear();
                refs.Set(this.SaveExtInstancesInBriritor(dsExt, extRefs));
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Acts only when the view closes with a positive result and something is selected. Each
        /// shown result set resolves the selected references it contains, because references
        /// missing from a set are skipped in SaveExtInstancesInBriritor. The merged, de-duplicated
        /// internal references then replace the selection and become the only rows of dsExt.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            if (selInfo.Selection.Count == 0)
                return;

            try
            {
                AlfaRefArray srcRefs = new AlfaRefArray(selInfo.Selection);
                selInfo.Selection.Clear();

                AlfaRefArray refs = new AlfaRefArray();

                for (int i = 0; i < dsUsedArray.Count; i++)
                {
                    AlfaDataSet ds = (AlfaDataSet)dsUsedArray[i];
                    ds.Select(srcRefs, true);

                    AlfaRefArray storeRefs = SaveExtInstancesInBriritor(ds, srcRefs);
                    if (storeRefs.Count > 0)
                    {
                        refs.Adjoin(storeRefs);
                    }
                }

                refs.RemoveDuplications();

                dsExt.Clear();
                dsExt.ModelSource = Cntx.ModelSource;

                for (int i = 0; i < refs.Count; i++)
                {
                    dsExt.AddEmptyRow(refs[i]);
                }

                selInfo.Selection.Add(refs);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Maps each given reference found among ds's rows to an internal instance and returns the
        /// non-empty results; a null ds gives an empty array. Positive instance ids are already
        /// internal. Zero or negative ids are looked up by a user-name or mapping-key condition. A
        /// row with no match becomes a new instance that is inserted into the database.
        /// </summary>
        protected AlfaRefArray SaveExtInstancesInBriritor(AlfaDataSet ds, AlfaRefArray refs)
        {
            AlfaRefArray resultRefs = new AlfaRefArray();

            if (ds == null)
                return new AlfaRefArray();

            string compoundAttributePropertyName = Cntx.ModelSource.Alias.AuthConfiguration.CompoundIDProperty;

            bool isPerson = curExtObject.AlfaClass.Equals("Person");

            AlfaExternalAttribute userNameAttr = curExtObject.Attributes.FindByAlfaProp("USER_NAME");

            AlfaRefArray dsRefs = ds.GetRowsReferences();

            for (int i = 0; i < refs.Count; i++)
            {
                AlfaReference refKey = refs[i];
                AlfaReference intRef = AlfaReference.Empty;
                AlfaStrArray userNames = new AlfaStrArray();

                int ind = dsRefs.IndexOf(refKey);
                if (ind == -1)
                    continue;

                string key = "";

                // Only rows with no internal identity need a lookup. A key condition that is still
                // empty at the end aborts the whole call with an exception, so no later reference
                // is processed.
                if (refKey.InstanceId <= 0) 
                { 
                    if (isPerson && userNameAttr != null)
                    {
                        string userName = ds.GetString(ind, userNameAttr.ExternalName);
                        userNames.SetFromText(userName);
                        if (userNames.Count > 1 && !string.IsNullOrWhiteSpace(compoundAttributePropertyName))
                        {
                            ds[ind].Values[ds.GetColIndex(userNameAttr.ExternalName)].Set(userNames[0]);

                            StringBuilder extKeyCondBuilder = new StringBuilder();

                            extKeyCondBuilder.Append("(OR ");

                            for (int j = 0; j < userNames.Count; j++)
                            {
                                string encVal = AlfaSql.GetSqlString(userNames[j]);

                                extKeyCondBuilder.Append(string.Format(" USER_NAME LIKE '{0}'", encVal));
                                extKeyCondBuilder.Append(string.Format(" {0} LIKE '{1}'", compoundAttributePropertyName, encVal));
                                extKeyCondBuilder.Append(string.Format(" {0} LIKE '%,{1},%'", compoundAttributePropertyName, encVal));
                                extKeyCondBuilder.Append(string.Format(" {0} LIKE '%,{1}'", compoundAttributePropertyName, encVal));
                                extKeyCondBuilder.Append(string.Format(" {0} LIKE '{1},%'", compoundAttributePropertyName, encVal));
                            }

                            extKeyCondBuilder.Append(" )");

                            key = extKeyCondBuilder.ToString();
                        }
                    }

                    if (key == "")
                    {
                        key = extConnector.GetMappingKeyWhereStatement(ds, ind);
                    }

                    if (key == "")
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("The selected external object ({0}) has detected an empty value for the mapping key. No action has been performed."), curExtObject.AlfaClass));
                    }

                    intRef = extConnector.FindBriritorInstance(curExtObject.AlfaClass, key);
                }
                else
                {
                    intRef = refKey; 
                }

                if (intRef.IsEmpty)
                {
                    AlfaInstance newInst = extConnector.CreateBriritorInstance(ds, ind);
                    if (newInst != null)
                    {
                        AlfaInstArray insts = new AlfaInstArray();
                        insts.Add(newInst);

                        // A new Person is inserted together with its login-detail instance when it
                        // has one. The compound property gets all user names joined with commas,
                        // and EXTERNAL_ID comes from the row Tag when the Tag is a string.
                        // PASSWORD is emptied and TYPE is set to 2.
                        if (isPerson)
                        {
                            AlfaInstance loginInst = null;
                            AlfaReference loginDetails = Cntx.GetRefValue(newInst, "LOGINDETAIL");
                            if (!loginDetails.IsEmpty)
                            {
                                loginInst = Cntx.GetInstance(loginDetails);
                            }

                            if (loginInst != null)
                            {
                                insts.Add(loginInst);
                            }

                            if (userNames.Count > 0 && !string.IsNullOrWhiteSpace(compoundAttributePropertyName))
                            {
                                newInst.PutValue(compoundAttributePropertyName, userNames.ToCommaString());
                            }

                            if (ds[ind].Tag is string)
                            {
                                string val = (string)ds[ind].Tag;
                                newInst.PutValue("EXTERNAL_ID", val);
                            }

                            Cntx.PutValue(newInst, "PASSWORD", "");
                            Cntx.PutValue(newInst, "TYPE", 2);
                        }

                        // The instances are written straight to the database and then deleted from
                        // the active in-memory transaction when one exists. The new instance's
                        // reference is then used as the result.
                        Cntx.ModelSource.InsertInstancesIntoDatabase(insts);

                        AlfaMemTransaction tr = Cntx.ModelSource.GetActiveTransaction();
                        if (tr != null)
                        {
                            for (int j = 0; j < insts.Count; j++)
                            {
                                tr.DeleteInstance(insts[j]);
                            }
                        }

                        intRef = newInst.Reference;
                    }
                }
                else if (isPerson && ds[ind].Tag is string)
                {
                    // External ID should be always updated
                    try
                    {
                        // For an existing Person, EXTERNAL_ID is rewritten with a direct SQL
                        // update matched by reference. Any error from this update is swallowed, so
                        // it never blocks the selection.
                        string extIDval = (string)ds[ind].Tag;
                        AlfaUpdateSql updSql = new AlfaUpdateSql("Person");
                        updSql.Update = "EXTERNAL_ID = '" + AlfaSql.GetSqlString(extIDval) + "'";
                        updSql.Where = "REFSTR CONTAINS " + intRef.ToSqlString();
                        Cntx.ModelSource.ExecuteCommandSqlDirect(updSql, true);
                    }
                    catch { }
                }

                if (!intRef.IsEmpty)
                {
                    resultRefs.Adjoin(intRef);
                }
            }

            return resultRefs;
        }

        /// <summary>
        /// Returns the references added at history step index, computed as that entry minus the one
        /// before it. For example, with history [{A}, {A,B}], index 1 gives {B}. An index past the
        /// end gives an empty array.
        /// </summary>
        protected AlfaRefArray GetDataSetSelection(int index)
        {
            if (index >= dsSelectionsHistory.Count)
                return new AlfaRefArray();

            AlfaRefArray curRes = (AlfaRefArray)dsSelectionsHistory[index];
            if (dsSelectionsHistory.Count > 1)
            {
                AlfaRefArray prevRes = (AlfaRefArray)dsSelectionsHistory[index - 1];
                curRes = curRes.Difference(prevRes);
            }

            return curRes;
        }

        /// <summary>
        /// Builds a one-row preview for the hovered reference, or sets no preview when the
        /// reference is not a row of dsExtAllData. A positive instance id shows the class's
        /// comma-separated PreviewProperties read from the stored instance. Otherwise every
        /// external column is shown, named by its mapped AlfaProperty or, failing that, by its
        /// display caption. All values are written as strings.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPreviewDataSet")]
        public virtual void OnGetPreviewDataSet(AlfaPresentationDataSet aPO, AlfaActionInfo anInfo)
        {
            try
            {
                if (aPO.DataSet == null)
                    return;

                AlfaDataSet dsPreview = null;

                AlfaDataSetRow curRow = dsExtAllData.Rows.FindRowByReference(anInfo.Reference);
                if (curRow != null)
                {
                    AlfaDataSetRow prevRow = null;
                    dsPreview = new AlfaDataSet();

                    AlfaClass alfaClass = Cntx.ModelSource.FindClassById(anInfo.Reference.ClassId);
                    AlfaClassSettings classSettings = Cntx.GetClassSettings(alfaClass.Name);

                    if (anInfo.Reference.InstanceId > 0)
                    {
                        AlfaInstance inst = Cntx.ModelSource.GetInstance(anInfo.Reference);
                        string[] previewProps = classSettings.PreviewProperties.Split(new char[] { ',' });
                        for (int i = 0; i < previewProps.Length; i++)
                        {
                            string strProp = previewProps[i];
                            string strDisp = strProp;
                            AlfaProperty alfaProp = alfaClass.Properties.Find(strProp);

                            dsPreview.AddColumn(strDisp, alfaProp.Type, false);

                            if (prevRow == null)
                            {
                                prevRow = dsPreview.AddEmptyRow();
                            }

                            AlfaValue val = inst.GetValue(strDisp);

                            string tmpVal = "";
                            if (val.Datum != null)
                                tmpVal = val.Datum.ToString();

                            prevRow[i].Set(tmpVal);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < dsExtAllData.Columns.Count; i++)
                        {
                            string colName = dsExtAllData.Columns[i];
                            string colAlfProp = "";

                            for (int j = 0; j < curExtObject.Attributes.Count; j++)
                            {
                                AlfaExternalAttribute attr = curExtObject.Attributes[j];
                                if (attr.ExternalName == colName && !string.IsNullOrEmpty(attr.AlfaProperty))
                                {
                                    colAlfProp = attr.AlfaProperty;
                                    break;
                                }
                            }

                            string strDisp = colAlfProp;
                            if (string.IsNullOrEmpty(colAlfProp))
                            {
                                strDisp = dsExtAllData.Info.Columns[i].ShowName;
                            }

                            // The column type is taken from the row value, but the value is stored
                            // as its string form, and an empty string when there is no datum.
                            dsPreview.AddColumn(strDisp, curRow[i].Type, false);

                            if (prevRow == null)
                            {
                                prevRow = dsPreview.AddEmptyRow();
                            }

                            string tmpVal = "";
                            if (curRow[i].Datum != null)
                                tmpVal = curRow[i].Datum.ToString();

                            prevRow[i].Set(tmpVal);
                        }
                    }
                }

                anInfo.DataSet = dsPreview;
            }
            catch (Exception ex)
            {
                aPO.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
