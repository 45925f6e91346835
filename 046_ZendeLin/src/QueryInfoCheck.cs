/*
 * Gathers the queries stored in the model's wizards, views, editors, XML objects, selectors,
 * search groups, rights rules, diagrams, reports, workflows and custom explorers into a tree of
 * QueryInfo nodes, checks them, and can write them to a database table or a spreadsheet.
 * FindAllQueries fills the shared groups list with one QueryInfoTreeObject per category. Check
 * then builds role and indicator lookups, expands XML-based definitions into child query nodes,
 * sets each query's type to AQL or native, validates AQL show and sort properties against the
 * model, and passes error states up to parent nodes. LookForQueryUsage, SaveIntoDatabase and
 * ExportToExcel all read the groups list, so they see only what FindAllQueries, and for types and
 * states Check, have put there.
 */
using System.Collections;
using QuanoLix;
using AlfaCore;
using AlfaCore.Extensions;
using System;

namespace ZendeLin
{
    public class QueryInfoCheck
    {
        /// <summary>
        /// Model source behind every lookup, parse and database call in this class; set once in a
        /// constructor.
        /// </summary>
        private readonly AlfaModelSource ms;
        /// <summary>
        /// Top-level category nodes. FindAllQueries clears and refills this same instance, and
        /// every later step walks it.
        /// </summary>
        private QueryInfoObjectArray groups = new QueryInfoObjectArray();
        /// <summary>
        /// Maps each role type name to its reference. CreateHashtables fills it, and
        /// CheckQueryProperties treats a name whose entry is null as a role type that does not
        /// exist.
        /// </summary>
        private Hashtable roleTypeHash = new Hashtable();
        /// <summary>
        /// Maps "EvaluationTypeName/IndicatorTypeName" to the indicator type reference, so an
        /// Indicator query property's Name must be written in that two-part form to be found.
        /// </summary>
        private Hashtable indTypeHash = new Hashtable();
        /// <summary>
        /// When true, XML objects in the "ObjectSelectors" group are left out of XMLObjectsLookup
        /// and listed by ObjectSelectorsLookup instead, so each selector shows up under one group
        /// only.
        /// </summary>
        private bool bSeparateSelectors = true;
        /// <summary>
        /// When true, FindAllQueries has a SolutionHandler add solution queries into the same
        /// groups list before sorting.
        /// </summary>
        private bool bSearchSolutionQueries = true;
        /// <summary>
        /// When false, AlfaReportsLookup skips reports whose State is Retired.
        /// </summary>
        public bool IncludeRetiredObjects = false;
        /// <summary>
        /// When false, CheckSql marks queries already typed Native as Ignored, and InsertQueryInfo
        /// then writes no row for them.
        /// </summary>
        public bool IncludeNative = true;
        /// <summary>
        /// When false, CheckSql marks queries already typed AQL as Ignored; the type comes from
        /// SetQueryType, so the switch only takes effect after Check has classified the tree.
        /// </summary>
        public bool IncludeAQL = true;
        /// <summary>
        /// The CREATE TABLE, CREATE INDEX, INSERT and SELECT statements below spell this table name
        /// out literally, so renaming it means changing those strings as well.
        /// </summary>
        public const string TABLE_NAME = "ALFA_QUERY_CHECK"; 
        /// <summary>
        /// Takes the model source from the runtime environment and throws MS_NOT_OPENED when none
        /// is open, so an instance never starts without a model.
        /// </summary>
        public QueryInfoCheck()
        {
            ms = AlfaRunTimeEnv.ModelSource;
            if (ms == null)
            {
                throw new AlfaModelSourceException(AlfaError.MS_NOT_OPENED);
            }
        }
        /// <summary>
        /// Uses the given model source without a null check; a null value makes the first method
        /// that reads ms throw.
        /// </summary>
        public QueryInfoCheck(AlfaModelSource ms)
        {
            this.ms = ms;
        }

        /// <summary>
        /// Returns the live list, so a caller holding it sees the list emptied and refilled by a
        /// later FindAllQueries.
        /// </summary>
        public QueryInfoObjectArray Groups
        {
            get
            {
                return groups;
            }
        }
        /// <summary>
        /// Rebuilds the whole tree: each lookup adds one category node, some only for developers,
        /// solution queries may be appended, and SortRecursively then reorders everything.
        /// </summary>
        public void FindAllQueries()
        {
            // Clearing first keeps repeated calls from stacking duplicate category nodes.
            groups.Clear();
            WizardsLookup();
            DataWorkbenchsLookup();
            // Explorers, views, presentation objects and diagram descriptions are listed only when
            // the expand manager reports a developer.
            if (ms.ExpandManager.IsDeveloper)
            {
                ExplorersLookup();
            }
            if (ms.ExpandManager.IsDeveloper)
            {
                ViewsLookup();
            }
            EditViewsLookup();
            CustomEditorsLookup();
            if (ms.ExpandManager.IsDeveloper)
            {
                PresentationObjectsLookup();
            }
            ObjectViewsLookup();
            SelectorsLookup();
            TextTemplatesLookup();
            XMLObjectsLookup();
            // Without separate selectors the object selectors stay inside the XML Objects group,
            // which does not filter them out in that case.
            if (bSeparateSelectors)
            {
                ObjectSelectorsLookup();
            }
            AlfaSearchManagerLookup();
            RightsManagerLookup();
            if (ms.ExpandManager.IsDeveloper)
            {
                DiagramDefinitionsLookup();
            }
            AlfaReportsLookup();
            WorkflowsLookup();
            CustomBusinessFunctionsLookup();
            if (bSearchSolutionQueries)
            {
                // The handler adds its nodes directly into groups, so they are included in the
                // sort below.
                SolutionHandler sh = new SolutionHandler(ms);
                sh.GetSolutionQueries(groups);
            }
            // Sorting runs last so that nodes added by every lookup and by the solution handler
            // are ordered together.
            groups.SortRecursively();
        }

        /// <summary>
        /// Loads every role type name and every evaluation/indicator type name pair from the model
        /// into the two lookup tables that CheckQueryProperties reads. It runs at the start of each
        /// Check and does not clear the tables, so entries from an earlier call stay and matching
        /// keys are overwritten.
        /// </summary>
        private void CreateHashtables()
        {
            AlfaSql sql = null;
            AlfaDataSet ds = null;
            sql = new AlfaSql("RoleType","Name");
            ds = ms.GetDataSet(sql);
            int nameInd = -1;
            int iconsInd = -1;
            nameInd = ds.GetColIndex("Name");
            for (int i = 0; i < ds.Count; i++)
            {
                string name = ds[i].GetString(nameInd,false);
                // When two role types share a name, the row read last decides the stored
                // reference.
                roleTypeHash[name] = ds[i].Reference;
            }
            sql = new AlfaSql("IndicatorType","EvaluationType.Name,IndicatorType.Name,IndicatorType.Icons");
            // Because this is an inner join, an indicator type with no matching evaluation type is
            // not loaded, and any query property that names it is reported as missing.
            sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
            ds = ms.GetDataSet(sql);
            nameInd = ds.GetColIndex("EvaluationType.Name");
            // iconsInd holds the column index of IndicatorType.Name here; the Icons column is
            // selected but never read.
            iconsInd = ds.GetColIndex("IndicatorType.Name");
            for (int i = 0; i < ds.Count; i++)
            {
                string nameEval = ds[i].GetString(nameInd, false);
                string nameInd2 = ds[i].GetString(iconsInd, false);
                // For example, evaluation type "Quality" and indicator type "Speed" give the key
                // "Quality/Speed".
                string key = nameEval + "/" + nameInd2 ;
                indTypeHash[key] = ds[i].Reference;
            }
        }
        /// <summary>
        /// Walks a node and its whole subtree. A node with ComplexInfo has its XML expanded into
        /// child query nodes, and its own type is not set; any other node with a query gets its
        /// type set. The child loop runs after expansion and re-reads Count on each pass, so
        /// children added by ReduceComplexInfo are classified as well.
        /// </summary>
        public void ReduceComplexInfoAndSetQueryType(QueryInfo anInfo)
        {
            if (anInfo is QueryInfoObject)
            {
                QueryInfoObject obj = (QueryInfoObject)anInfo;
                if (obj.ComplexInfo != "")
                {
                    ReduceComplexInfo(obj);
                }
                else if (obj.Query != "")
                {
                    SetQueryType(obj);
                }
                for (int i = 0; i < obj.QueryInfos.Count; i++)
                {
                    QueryInfo subObj = obj.QueryInfos[i];
                    ReduceComplexInfoAndSetQueryType(subObj);
                }
            }
            else
            {
                // A plain QueryInfo is a leaf and only needs its type set.
                SetQueryType(anInfo);
            }
        }

        /// <summary>
        /// Sets Type to AQL when the AQL parser recognizes the text, otherwise to Native when the
        /// native parser accepts it as a SELECT. An empty query, or one neither parser accepts,
        /// keeps its current Type.
        /// </summary>
        private void SetQueryType(QueryInfo anInfo)
        {
            if (anInfo.Query == "")
            {
                return;
            }
            if (AlfaSqlParser.IsAQL(anInfo.Query))
            {
                anInfo.Type = QueryInfo.QueryType.AQL;
            }
            else if (NativeSqlParser.IsSelectStatement(anInfo.Query.Replace("BRIRITOR_QUERY_NATIVESQL", ""), ms,null))
            {
                anInfo.Type = QueryInfo.QueryType.Native;
            }
        }

        /// <summary>
        /// Runs a full check over the groups that FindAllQueries collected, rebuilding the lookup
        /// tables first because CheckQueryProperties depends on them.
        /// </summary>
        public void Check()
        {
            this.CreateHashtables();
            for (int i = 0; i < groups.Count; i++)
            {
                // Expansion and typing have to come before Check for each group: expanded child
                // queries exist only after ReduceComplexInfo, and CheckSql reads the Type set
                // here.
                ReduceComplexInfoAndSetQueryType(groups[i] as QueryInfo);
                Check(groups[i] as QueryInfo);
            }
        }
        /// <summary>
        /// Checks a node's own query and then each child, and merges the results into the node's
        /// State. Once ErrorInQuery appears, from the node itself or any child, it is kept.
        /// Otherwise each child's state replaces the previous value, so the last child decides. For
        /// example, with no query of its own and children in Error then None, the result is None
        /// and obj.State is left unchanged. A None result never overwrites obj.State.
        /// </summary>
        public void Check(QueryInfo anInfo)
        {
            if (anInfo is QueryInfoObject)
            {
                QueryInfoObject obj = (QueryInfoObject)anInfo;
                QueryInfo.ErrorCodes state = QueryInfo.ErrorCodes.None;
                if (obj.Query != "")
                {
                    // CheckSql sets obj.State through SetStateFromErrorCode, and that becomes the
                    // starting value for the merge.
                    this.CheckSql(obj);
                    state = obj.State;
                }
                for (int i = 0; i < obj.QueryInfos.Count; i++)
                {
                    QueryInfo subObj = obj.QueryInfos[i];
                    Check(subObj);
                    if (state != QueryInfo.ErrorCodes.ErrorInQuery)
                    {
                        state = subObj.State;
                    }
                }
                if (state != QueryInfo.ErrorCodes.None)
                {
                    obj.State = state;
                }
            }
            else
            {
                // A leaf only needs its own query checked; there is nothing to merge.
                this.CheckSql(anInfo);
            }
        }

        /// <summary>
        /// Validates one query and records the outcome in ErrCode, Message and, at the end, State.
        /// AQL text is parsed and its show and sort properties are checked against the model.
        /// Empty, native and unrecognized text only get an explanatory Message, and ErrCode keeps
        /// whatever value it already had. When the query is ignored, the method returns before
        /// SetStateFromErrorCode, so State is not updated for it.
        /// </summary>
        public void CheckSql(QueryInfo queryInfo)
        {
            if (queryInfo == null)
                return;
            string query = queryInfo.Query;
            if (query == null)
            {
                return;
            }
            // Leading blanks, line breaks, tabs and backspace characters are stripped, so a query
            // made only of these characters takes the "empty" branch below.
            query = query.TrimStart(' ', '\r', '\n', '\t', '\b');
            if (queryInfo.Type == QueryInfo.QueryType.AQL && this.IncludeAQL == false)
            {
                queryInfo.ErrCode = QueryInfo.ErrorCodes.Ignored;
                return;
            }
            if (queryInfo.Type == QueryInfo.QueryType.Native && this.IncludeNative == false)
            {
                queryInfo.ErrCode = QueryInfo.ErrorCodes.Ignored;
                return;
            }
           
            // Detection runs again on the trimmed text rather than relying on the stored Type, so
            // AQL behind leading whitespace is still parsed.
            if (AlfaSqlParser.IsAQL(query))
            {
                try
                {
                    AlfaSqlQuery alfaQuery = AlfaSqlParser.GetParser(query, this.ms).CreateQuery(query);
                    if (alfaQuery == null)
                    {
                        queryInfo.ErrCode = QueryInfo.ErrorCodes.Error;
                    }
                    else
                    {
                        // RescanSearchRootClass runs before the property checks, which read
                        // ClassName and Name from the parsed show and sort properties.
                        alfaQuery.RescanSearchRootClass();
                        AlfaStrArray errors = new AlfaStrArray();
                        // Show and sort problems are collected in one list; each message is
                        // prefixed with "Show" or "Sort" so the reader can tell which part failed.
                        this.CheckQueryProperties(alfaQuery, alfaQuery.ShowProperties,"Show", errors);
                        this.CheckQueryProperties(alfaQuery, alfaQuery.SortProperties, "Sort", errors);
                        if (errors.Count > 0)
                        {
                            queryInfo.ErrCode = QueryInfo.ErrorCodes.Error;
                            queryInfo.Message = errors.ToText();
                        }
                        else
                        {
                            queryInfo.ErrCode = QueryInfo.ErrorCodes.None;
                        }
                    }
                }
                catch (Exception ex)
                {
                    queryInfo.ErrCode = QueryInfo.ErrorCodes.Error;
                    queryInfo.Message = ex.Message;
                }
            }
            else if (query == "")
            {
                queryInfo.Message = Tr.Translate("The query is empty.");
            }
            else if (queryInfo.Type == QueryInfo.QueryType.Native)
            {
                queryInfo.Message = Tr.Translate("Native SQL query");
            }
            else
            {
                queryInfo.Message = Tr.Translate("Unknown query format");
            }
            // State is derived from ErrCode only after every branch that did not return early has
            // finished.
            queryInfo.SetStateFromErrorCode();
        }

        /// <summary>
        /// Adds one message to errors for each show or sort property that does not resolve. Model
        /// properties must name an existing class and property. For standard queries, dotted names
        /// are followed through reference properties. Role type and indicator properties must
        /// appear in the tables built by CreateHashtables. Properties of any other non-model type
        /// are not checked. Messages use the property's default caption so the user sees the
        /// displayed name.
        /// </summary>
        public void CheckQueryProperties(AlfaSqlQuery aQuery,AlfaQueryPropArray aQueryProps, string aMessagePrefix,AlfaStrArray errors)
        {
            for(int i = 0;i< aQueryProps.Count;i++)
            {
                AlfaQueryProperty qProp = aQueryProps[i];
                string caption = qProp.GetDefaultShowName(ms, true);
                if (qProp.IsProperty == true)
                {
                    // A missing class is reported on its own; the property name is not checked in
                    // that case.
                    AlfaClass ac = ms.FindClassByName(qProp.ClassName);
                    if (ac == null)
                    {
                        string err = string.Format(Tr.Translate("{0}: Property '{1}': Class '{2}' doesn't exist"), aMessagePrefix,caption,qProp.ClassName);
                        errors.Add(err);
                    }
                    //logic for checking the calculated properties 
                    else if (aQuery is AlfaSqlQuery_Std &&  qProp.Name.Contains("."))
                    {
                        // The dotted name is split into segments, and each segment is looked up on
                        // the class reached by the one before it, starting from the property's own
                        // class.
                        AlfaStrArray pathList = new AlfaStrArray(qProp.Name, '.');
                        AlfaClass cursorClass = ac;
                        bool bError = false;

                        string propName = "";
                        string lastClassName = "";
                        // Example: "Customer.Address.City" on Order. Customer is a reference, so
                        // its first type name gives the next class. Address does the same, and
                        // City is looked up there. If City does not exist, the message names
                        // segment "City" and the class reached through Address.
                        for (int j = 0; j < pathList.Count; j++)
                        {
                            lastClassName = cursorClass.Name;
                            propName = pathList[j];
                            AlfaProperty prop = cursorClass.GetProperty(propName);
                            if (prop == null)
                            {
                                bError = true;
                                break;
                            }
                            // A segment that is not a reference ends the walk without recording an
                            // error, and any segments after it are not examined.
                            if (prop.IsReference() == false)
                            {
                                //error:For previous segments in sub-property traversal only Object or Bag is accepted as prop.Type
                                break;
                            }
                            // A reference with no type information gives no class to continue
                            // from, so the path counts as invalid.
                            if (prop.TypeInfo.Count == 0)
                            {
                                bError = true;
                                break;
                            }
                            // Only the first type name is followed, even when TypeInfo lists
                            // several.
                            cursorClass = ms.FindClassByName(prop.TypeInfo[0]);
                            if (cursorClass == null)
                            {
                                bError = true;
                                break;
                            }
                        }
                        // propName and lastClassName still hold the failing segment and the class
                        // where it was looked up, because the loop broke right after setting them.
                        if (bError)
                        {
                            string err = string.Format(Tr.Translate("{0}: Property '{1}': Invalid property '{2}' in class '{3}'"), 
                                aMessagePrefix, caption, propName, lastClassName);
                            errors.Add(err);
                        }
                        
                    }
                    else if(ac.GetProperty(qProp.Name) == null)
                    {
                        string err = string.Format(Tr.Translate("{0}: Property '{1}': Class property '{2}' doesn't exist in class '{3}'"), 
                            aMessagePrefix, caption, qProp.Name, qProp.ClassName);
                        errors.Add(err);
                    }
                }
                else
                {
                    if (qProp.Type == "RoleType")
                    {
                        // Hashtable returns null for a missing key, so an unknown name lands here
                        // instead of throwing.
                        if (roleTypeHash[qProp.Name] == null)
                        {
                            string err = string.Format(Tr.Translate("{0}: Property '{1}': Role type '{2}' doesn't exist"), 
                                aMessagePrefix, caption, qProp.Name);
                            errors.Add(err);
                        }
                    }
                    else if (qProp.Type == "Indicator")
                    {
                        // The name must match the "evaluation/indicator" key format used to build
                        // indTypeHash.
                        if (indTypeHash[qProp.Name] == null)
                        {
                            string err = string.Format(Tr.Translate("{0}: Property '{1}': Indicator '{2}' doesn't exist"), 
                                aMessagePrefix, caption, qProp.Name);
                            errors.Add(err);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Chooses how to expand a node whose Query holds an XML definition. Any other ComplexInfo
        /// value adds no children, and because SetQueryType is skipped for such nodes, their type
        /// stays as it was.
        /// </summary>
        private void ReduceComplexInfo(QueryInfoObject anObject)
        {
            string complexInfo = anObject.ComplexInfo;
            switch (complexInfo)
            {
                case "ObjectDataSetDef":
                    {
                        CreateObjectDataSetDefStructure(anObject);
                        break;
                    }
                case "ObjectSelectorDef":
                    {
                        CreateObjectSelectorDefStructure(anObject);
                        break;
                    }
                case "GroupExplorerDef":
                    {
                        CreateGroupExplorerDefStructure(anObject);
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds one child query for a search entry with a non-empty query. AQL text and native
        /// SELECT text are used as they are. Any other text is treated as a WHERE clause and
        /// wrapped in a query over the entry's class with its show and sort properties. The child's
        /// name is the prefix plus the search name, or the class name when the search has no name.
        /// For example, prefix "Root", an empty Name and class "Person" give "Root Person"; if both
        /// are empty the name is just "Root".
        /// </summary>
        private void AddSearchEntryQuery(QueryInfoObject anObject, string aNamePrefix, AlfaSearchEntry aSearch)
        {
            if (aSearch.Query != "")
            {
                string aql = "";
                if (AlfaSqlParser.IsAQL(aSearch.Query))
                {
                    aql = aSearch.Query;                    
                }
                else if (NativeSqlParser.IsSelectStatement(aSearch.Query, ms,null))
                {
                    aql = aSearch.Query;
                }
                else
                {
                    string aliasName = "";
                    // ParseClassName takes the alias off the class name; the alias it returns is
                    // not used here.
                    string className = AlfaClass.ParseClassName(aSearch.ClassName, ref aliasName);
                    AlfaSql sql = new AlfaSql(className, aSearch.ShowProps, aSearch.SortProps);
                    sql.Where = aSearch.Query;
                    aql = sql.GetQuery();
                }
                QueryInfo queryInfo = new QueryInfo();
                string name = aSearch.Name;
                if (name == "")
                {
                    name = aSearch.ClassName;
                }
                if (name != "")
                {
                    name = " " + name;
                }
                name = aNamePrefix + name;
                queryInfo.Name = name;
                queryInfo.Query = aql;
                anObject.AddChildInfo(queryInfo);
            }
        }
        /// <summary>
        /// Uses the entry's class name as the prefix for every search-entry query under it, so
        /// sibling queries of one class can be told apart by search name.
        /// </summary>
        private void AddClassEntryQueries(QueryInfoObject anObject, AlfaClassEntry aClassEntry)
        {
            string name = aClassEntry.ClassName;
            for (int j = 0; j < aClassEntry.Queries.Count; j++)
            {
                AlfaSearchEntry aSearch = (AlfaSearchEntry)aClassEntry.Queries[j];
                AddSearchEntryQuery(anObject, name, aSearch);
            }
        }
        /// <summary>
        /// Reads the data set definition XML held in anObject.Query and adds a child for each
        /// class-entry query, then one for the main data set query. Any exception, from reading the
        /// XML or building a query, marks the parent as Error with the exception message; children
        /// added before the failure stay in place.
        /// </summary>
        private void CreateObjectDataSetDefStructure(QueryInfoObject anObject)
        {
            ObjectDataSetDef dataSetDef = new ObjectDataSetDef(ms.Context);
            try
            {
                dataSetDef.ReadXml(anObject.Query);
                for (int i = 0; i < dataSetDef.Entries.Count; i++)
                {
                    AlfaClassEntry entry = (AlfaClassEntry)dataSetDef.Entries[i];
                    this.AddClassEntryQueries(anObject, entry);
                }
                // Search for main query
                if (dataSetDef.DataSetSql != "")
                {
                    string aql = "";
                    if (AlfaSqlParser.IsAQL(dataSetDef.DataSetSql))
                    {
                        aql = dataSetDef.DataSetSql;
                    }
                    else if (NativeSqlParser.IsSelectStatement(dataSetDef.DataSetSql,this.ms,null))
                    {
                        aql = dataSetDef.DataSetSql;
                    }
                    else
                    {
                        AlfaSql sql = null;
                        // When an entry exists for the data set's own class, its show and sort
                        // properties are used to build the wrapped query; otherwise the
                        // definition's own properties are used.
                        AlfaClassEntry rootEntry = dataSetDef.Entries.Find(dataSetDef.ClassName);
                        if (rootEntry != null)
                        {
                            sql = new AlfaSql(rootEntry.ClassName, rootEntry.ShowProps, rootEntry.SortProps);
                        }
                        else
                        {
                            sql = new AlfaSql(dataSetDef.ClassName, dataSetDef.ShowProps,dataSetDef.SortProps);
                        }
                        sql.Where = dataSetDef.DataSetSql;
                        aql = sql.GetQuery();
                    }
                    // The main query becomes a child named after the data set class only when some
                    // query text was produced.
                    if (aql != "")
                    {
                        QueryInfo queryInfo = new QueryInfo();
                        string name = dataSetDef.ClassName;
                        queryInfo.Name = name;
                        queryInfo.Query = aql;
                        anObject.AddChildInfo(queryInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrCode = QueryInfo.ErrorCodes.Error;
                anObject.Message = ex.Message;
            }
        }

        /// <summary>
        /// Reads the selector definition XML and builds children under the parent: the lookahead
        /// query, if there is one, and then one intermediate node per class definition. Each class
        /// node holds that class's data set query and the queries of its explorer definitions.
        /// Class nodes are not part of the path, and they are added only when they have content. An
        /// exception marks the parent as Error.
        /// </summary>
        private void CreateObjectSelectorDefStructure(QueryInfoObject anObject)
        {
            ObjectSelectorDef selectorDef = new ObjectSelectorDef();
            try
            {
                selectorDef.ReadXml(anObject.Query, ms);
                anObject.Owner = selectorDef;
                if (selectorDef.LookaheadQuery != "")
                {
                    QueryInfo queryInfo = new QueryInfo();
                    queryInfo.Owner = selectorDef;
                    queryInfo.Name = anObject.Name;
                    // The lookahead child keeps the selector's Name; only its Caption carries the
                    // suffix that sets it apart.
                    queryInfo.Caption = anObject.Name + " (Lookahead Query)";
                    queryInfo.Query = selectorDef.LookaheadQuery;
                    anObject.AddChildInfo(queryInfo);
                }
                // Class definitions
                for (int i = 0; i < selectorDef.ClassDefs.Count; i++)
                {
                    SelectorClassDef classDef = selectorDef.ClassDefs[i];
                    QueryInfoObject classInfo = new QueryInfoObject();
                    classInfo.Name = classDef.ClassName;
                    classInfo.Owner = classDef;
                    classInfo.IncludeInPath = false;

                    // Class Dataset Sql AQL
                    if (classDef.DataSetSql != "")
                    {
                        string aql = "";
                        if (AlfaSqlParser.IsAQL(classDef.DataSetSql))
                        {
                            aql = classDef.DataSetSql;
                        }
                        else if (NativeSqlParser.IsSelectStatement(classDef.DataSetSql, this.ms, null))
                        {
                            aql = classDef.DataSetSql;
                        }
                        else
                        {
                            // Each show property entry may carry a suffix after a colon, and only
                            // the part before the colon is kept. For example, "Name:Full name,Age"
                            // becomes "Name,Age" before the query is built.
                            AlfaStrArray showProps = new AlfaStrArray(classDef.ShowProperties, ',');
                            for (int j = 0; j < showProps.Count; j++)
                            {
                                AlfaStrArray colDef = new AlfaStrArray(showProps[j], ':');
                                showProps[j] = colDef[0];
                            }
                            AlfaSql sql = new AlfaSql(classDef.ClassName, showProps.ToCommaString(), classDef.SortProperties);
                            sql.Where = classDef.DataSetSql;
                            aql = sql.GetQuery();
                        }
                        if (aql != "")
                        {
                            QueryInfo queryInfo = new QueryInfo();
                            string name = classDef.ClassName;
                            queryInfo.Name = name;
                            queryInfo.Query = aql;
                            classInfo.AddChildInfo(queryInfo);
                        }
                    }
                    for (int k = 0; k < classDef.ExplorerDefs.Count; k++)
                    {
                        ExplorerBaseDef baseDef = (ExplorerBaseDef)classDef.ExplorerDefs[k];
                        // Only explorer and group explorer definitions are scanned; other explorer
                        // definition types add nothing.
                        if (baseDef is ExplorerDef)
                        {
                            ExplorerDef aDef = (ExplorerDef)classDef.ExplorerDefs[k];
                            QueryInfoObject info = ScanForQueries(aDef);
                            if (!QueryInfoObject.IsNullOrEmpty(info))
                            {
                                classInfo.AddChildInfo(info);
                            }
                        }
                        else if (baseDef is GroupExplorerDef)
                        {
                            GroupExplorerDef aDef = (GroupExplorerDef)classDef.ExplorerDefs[k];
                            QueryInfoObject info = ScanForQueries(aDef);
                            if (!QueryInfoObject.IsNullOrEmpty(info))
                            {
                                classInfo.AddChildInfo(info);
                            }
                        }
                    }
                    if (!QueryInfoObject.IsNullOrEmpty(classInfo))
                    {
                        anObject.AddChildInfo(classInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrCode = QueryInfo.ErrorCodes.Error;
                anObject.Message = ex.Message;
            }
        }
        /// <summary>
        /// Reads the group explorer XML, stores the definition as the node's Owner, and adds the
        /// group, group-group and group-object queries. An exception marks the node as Error.
        /// </summary>
        private void CreateGroupExplorerDefStructure(QueryInfoObject anObject)
        {
            GroupExplorerDef explorerDef = new GroupExplorerDef();
            try
            {
                explorerDef.ReadXml(anObject.Query);
                anObject.Owner = explorerDef;
                AddQueryInfoForGroupExplorer(anObject, explorerDef);
            }
            catch (Exception ex)
            {
                anObject.ErrCode = QueryInfo.ErrorCodes.Error;
                anObject.Message = ex.Message;
            }
        }
        /// <summary>
        /// Adds the Wizards category. Every lookup below follows this pattern: build one tree node,
        /// skip hidden definitions in expand mode, let each definition scan itself, keep only
        /// results that are not empty, and add the category node even when it ends up with no
        /// children.
        /// </summary>
        public void WizardsLookup()
        {
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "Wizards";
            info.Caption = Tr.Translate("Wizards");
            info.TreeName = "Presentation";
            info.State = QueryInfo.ErrorCodes.None;
            foreach (AlfaWizardDef aDef in ms.ViewManager.Wizards)
            {
                // Hidden definitions are skipped only in expand mode; outside that mode, hidden
                // ones are listed as well.
                if (ms.ExpandManager.IsExpand &&
                    aDef.Visibility == Visibility.Hidden)
                {
                    continue;
                }
                QueryInfoObject info2 = aDef.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info.AddChildInfo(info2);
                }
            }
            groups.Add(info);
        }
        /// <summary>
        /// Adds the Data Workbenches category under its own tree name, with the same visibility
        /// filter as the other lookups.
        /// </summary>
        public void DataWorkbenchsLookup()
        {
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "DataWorkbenches";
            info.Caption = Tr.Translate("Data Workbenches");
            info.TreeName = "Data Workbenches";
            info.State = QueryInfo.ErrorCodes.None;
            foreach (AlfaCore.DataWorkbench.DataWorkbenchDef aDef in ms.DataWorkbenchManager.DataWorkbenches)
            {
                if (ms.ExpandManager.IsExpand &&
                    aDef.Visibility == Visibility.Hidden)
                {
                    continue;
                }
                QueryInfoObject info2 = aDef.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info.AddChildInfo(info2);
                }
            }
            groups.Add(info);
        }
        /// <summary>
        /// The node's Name, "Applications", differs from its displayed caption, "Explorers".
        /// </summary>
        public void ExplorersLookup()
        {
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "Applications";
            info.Caption = Tr.Translate("Explorers");
            info.TreeName = "Presentation";
            info.State = QueryInfo.ErrorCodes.None;
            for (int i = 0; i < ms.ViewManager.Explorers.Count; i++)
            {
                AlfaExplorerDef explorerDef = ms.ViewManager.Explorers[i];
                if (ms.ExpandManager.IsExpand == true &&
                   explorerDef.Visibility == Visibility.Hidden)
                {
                    continue;
                }
                QueryInfoObject info2 = explorerDef.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info.AddChildInfo(info2);
                }
            }
            groups.Add(info);
        }
        /// <summary>
        /// This group's Name, "ObjectViews", is the same as the one set in ObjectViewsLookup; only
        /// the Caption tells the two groups apart.
        /// </summary>
        public void ViewsLookup()
        {
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "ObjectViews";
            info.Caption = Tr.Translate("Views");
            info.TreeName = "Presentation";
            info.State = QueryInfo.ErrorCodes.None;
            foreach (AlfaViewDef aDef in ms.ViewManager.Views)
            {
                if (ms.ExpandManager.IsExpand &&
                    aDef.Visibility == Visibility.Hidden)
                {
                    continue;
                }
                QueryInfoObject info2 = aDef.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info.AddChildInfo(info2);
                }
            }
            groups.Add(info);
        }
        /// <summary>
        /// Lists edit views under the "Editors" category.
        /// </summary>
        public void EditViewsLookup()
        {
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "Editors";
            info.Caption = Tr.Translate("Editors");
            info.TreeName = "Presentation";
            info.State = QueryInfo.ErrorCodes.None;
            foreach (AlfaViewDef aDef in ms.ViewManager.EditViews)
            {
                if (ms.ExpandManager.IsExpand &&
                    aDef.Visibility == Visibility.Hidden)
                {
                    continue;
                }
                QueryInfoObject info2 = aDef.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info.AddChildInfo(info2);
                }
            }
            groups.Add(info);
        }
        /// <summary>
        /// Lists custom editors; these are view definitions taken from a separate collection.
        /// </summary>
        public void CustomEditorsLookup()
        {
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "CustomEditors";
            info.Caption = Tr.Translate("Custom Editors");
            info.TreeName = "Presentation";
            info.State = QueryInfo.ErrorCodes.None;
            foreach (AlfaViewDef aDef in ms.ViewManager.CustomEditors)
            {
                if (ms.ExpandManager.IsExpand &&
                    aDef.Visibility == Visibility.Hidden)
                {
                    continue;
                }
                QueryInfoObject info2 = aDef.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info.AddChildInfo(info2);
                }
            }

            groups.Add(info);
        }
        /// <summary>
        /// Lists presentation definitions; FindAllQueries calls this only for developers.
        /// </summary>
        public void PresentationObjectsLookup()
        {
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "PresentationObjects";
            info.Caption = Tr.Translate("Presentation Objects");
            info.TreeName = "Presentation";
            info.State = QueryInfo.ErrorCodes.None;
            foreach (AlfaPresentationDef aDef in ms.ViewManager.Presentations)
            {
                if (ms.ExpandManager.IsExpand &&
                    aDef.Visibility == Visibility.Hidden)
                {
                    continue;
                }
                QueryInfoObject info2 = aDef.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info.AddChildInfo(info2);
                }
            }
            groups.Add(info);
        }
        /// <summary>
        /// Lists XML objects except the search and rights managers, which have their own groups,
        /// and except object selectors when those are listed separately.
        /// </summary>
        public void XMLObjectsLookup()
        {
            AlfaStrArray searchNames = new AlfaStrArray("SearchManager,RightsManager", ',');
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "XmlObjects";
            info.Caption = Tr.Translate("XML Objects");
            info.TreeName = "Presentation";
            info.State = QueryInfo.ErrorCodes.None;
            foreach (AlfaXmlObject aDef in ms.ViewManager.XmlObjects)
            {
                if (bSeparateSelectors && aDef.Group == "ObjectSelectors")
                {
                    continue;
                }
                if (ms.ExpandManager.IsExpand && 
                    aDef.Visibility == Visibility.Hidden)
                {
                    continue;
                }
                if (searchNames.Contains(aDef.Name))
                {
                    continue;
                }
                QueryInfoObject info2 = aDef.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info.AddChildInfo(info2);
                }
            }

            groups.Add(info);
        }
        /// <summary>
        /// Lists selector definitions from the view manager under the "Selectors" category.
        /// </summary>
        public void SelectorsLookup()
        {
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "Selectors";
            info.Caption = Tr.Translate("Selectors");
            info.TreeName = "Presentation";
            info.State = QueryInfo.ErrorCodes.None;
            foreach (AlfaSelectorDef aDef in ms.ViewManager.Selectors)
            {
                if (ms.ExpandManager.IsExpand &&
                    aDef.Visibility == Visibility.Hidden)
                {
                    continue;
                }
                QueryInfoObject info2 = aDef.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info.AddChildInfo(info2);
                }
            }
            groups.Add(info);
        }
        /// <summary>
        /// Lists text templates under the "Text Templates" category.
        /// </summary>
        public void TextTemplatesLookup()
        {
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "TextTemplates";
            info.Caption = Tr.Translate("Text Templates");
            info.TreeName = "Presentation";
            info.State = QueryInfo.ErrorCodes.None;
            foreach (AlfaTextTemplate aDef in ms.ViewManager.TextTemplates)
            {
                if (ms.ExpandManager.IsExpand &&
                    aDef.Visibility == Visibility.Hidden)
                {
                    continue;
                }
                QueryInfoObject info2 = aDef.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info.AddChildInfo(info2);
                }
            }
            groups.Add(info);
        }
        /// <summary>
        /// Lists only the XML objects in the "ObjectSelectors" group. For each one, the scanned
        /// result's first child replaces the wrapper node and is renamed to the XML object's name,
        /// which removes one tree level. This assumes a non-empty result has a QueryInfoObject as
        /// its first child; anything else makes the cast throw.
        /// </summary>
        public void ObjectSelectorsLookup()
        {
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            // The Name "XmlObjects" is also used by XMLObjectsLookup; the Caption tells the two
            // apart.
            info.Name = "XmlObjects";
            info.Caption = Tr.Translate("Object Selectors");
            info.TreeName = "Presentation";
            info.State = QueryInfo.ErrorCodes.None;
            foreach (AlfaXmlObject aDef in ms.ViewManager.XmlObjects)
            {
                if (aDef.Group != "ObjectSelectors")
                {
                    continue;
                }
                if (ms.ExpandManager.IsExpand &&
                    aDef.Visibility == Visibility.Hidden)
                {
                    continue;
                }
                QueryInfoObject info2 = aDef.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info2 = (QueryInfoObject)info2.QueryInfos[0];
                    info2.Name = aDef.Name;
                    info.AddChildInfo(info2);
                }
            }
            groups.Add(info);
        }
        /// <summary>
        /// In expand mode the group is added only when a SearchManager XML object exists and is not
        /// hidden; outside expand mode it is always added. One child is added per search group that
        /// exists and has queries.
        /// </summary>
        public void AlfaSearchManagerLookup()
        {
            if (ms.ExpandManager.IsExpand)
            {
                AlfaXmlObject aDef = ms.ViewManager.XmlObjects.FindByName("SearchManager");
                if (aDef == null ||
                    aDef.Visibility == Visibility.Hidden)
                {
                    return;
                }
            }
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "SearchManager";
            info.Caption = Tr.Translate("Search Manager");
            info.TreeName = "Presentation";
            // NodePath gives the location of this group in the presentation tree, listed as
            // comma-separated node names.
            info.NodePath.Set("SearchManager,XmlObjects", ',');
            info.State = QueryInfo.ErrorCodes.None;
            {
                AlfaSearchManager searchManager = ms.SearchManager;
                AlfaStrArray names = searchManager.GetSearchGroupNames();
                for (int j = 0; j < names.Count; j++)
                {
                    string name = names[j];
                    SearchGroup sg = searchManager.GetSearchGroup(name);
                    if (sg == null)
                    {
                        continue;
                    }
                    QueryInfoObject info2 = sg.ScanForQueries();
                    if (!QueryInfoObject.IsNullOrEmpty(info2))
                    {
                        info.AddChildInfo(info2);
                    }
                }
                groups.Add(info);
            }
        }
        /// <summary>
        /// Adds a node for each rights rule with a non-empty query; the rule name becomes the
        /// node's Caption. It uses the same expand-mode check as the search manager. The group is
        /// added inside the try, so if reading the manager definition throws, no group is added and
        /// the exception propagates after the manager is disposed.
        /// </summary>
        public void RightsManagerLookup()
        {
            if (ms.ExpandManager.IsExpand)
            {
                AlfaXmlObject aDef = ms.ViewManager.XmlObjects.FindByName("RightsManager");
                if (aDef == null ||
                    aDef.Visibility == Visibility.Hidden)
                {
                    return;
                }
            }
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "RightsManager";
            info.Caption = Tr.Translate("Rights Manager");
            info.TreeName = "Presentation";
            info.NodePath.Set("RightsManager,Administration,XmlObjects", ',');
            info.State = QueryInfo.ErrorCodes.None;
            {
                AlfaRightsManager manager = new AlfaRightsManager(ms);
                try
                {
                    manager.ReadManagerDef();
                    if (manager.ManagerDef != null &&
                        manager.ManagerDef.Rules.Count > 0)
                    {
                        for (int j = 0; j < manager.ManagerDef.Rules.Count; j++)
                        {
                            AlfaRightsRule rule = manager.ManagerDef.Rules[j];
                            if (rule.Query != "")
                            {
                                QueryInfoObject info2 = new QueryInfoObject();
                                // The rule is kept as Owner, so the node can be traced back to the
                                // rule it came from.
                                info2.Owner = rule;
                                info2.Caption = rule.Name;
                                info2.OwnerType = QueryInfo.OwnerTypes.Unknown;
                                info2.Query = rule.Query;
                                info.AddChildInfo(info2);
                            }
                        }
                    }
                    groups.Add(info);
                }
                finally
                {
                    if (manager != null)
                    {
                        manager.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Lists object view definitions, with the usual visibility filter in expand mode.
        /// </summary>
        public void ObjectViewsLookup()
        {
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "ObjectViews";
            info.Caption = Tr.Translate("Object Views");
            info.TreeName = "Presentation";
            info.State = QueryInfo.ErrorCodes.None;
            for (int i = 0; i < ms.ViewManager.ObjectViews.Count; i++)
            {
                AlfaObjectViewDef objectView = ms.ViewManager.ObjectViews[i];
                if (ms.ExpandManager.IsExpand &&
                    objectView.Visibility == Visibility.Hidden)
                {
                    continue;
                }
                QueryInfoObject info2 = objectView.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info.AddChildInfo(info2);
                }
            }
            groups.Add(info);
        }
        /// <summary>
        /// Lists diagram descriptions without any visibility filter; FindAllQueries calls this only
        /// for developers.
        /// </summary>
        public void DiagramDefinitionsLookup()
        {
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "Descriptions";
            info.Caption = Tr.Translate("Diagram Descriptions");
            info.TreeName = "Diagrams";
            info.State = QueryInfo.ErrorCodes.None;
            for (int i = 0; i < ms.DiagramManager.DiagramDefs.Count; i++)
            {
                AlfaDiagramDescription description = ms.DiagramManager.DiagramDefs[i];
                QueryInfoObject info2 = description.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info.AddChildInfo(info2);
                }
            }
            groups.Add(info);
        }
        /// <summary>
        /// Lists reports, leaving out retired ones unless IncludeRetiredObjects is set. Reports are
        /// scanned through ScanReportForQueries, which passes the model source to each report.
        /// </summary>
        public void AlfaReportsLookup()
        {

            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "Reports";
            info.Caption = Tr.Translate("Reports");
            info.TreeName = "Reports";
            info.State = QueryInfo.ErrorCodes.None;
            {
                AlfaReportArray aarrayOfReports = ms.ReportManager.Reports;
                for (int i = 0; i < aarrayOfReports.Count; i++)
                {
                    AlfaReport anAlfaReport = (AlfaReport)aarrayOfReports[i];
                    if (!IncludeRetiredObjects && anAlfaReport.State == AlfaReport.States.Retired)
                        continue;
                    QueryInfoObject info2 = ScanReportForQueries(anAlfaReport);
                    if (!QueryInfoObject.IsNullOrEmpty(info2))
                    {
                        info.AddChildInfo(info2);
                    }
                }
            }
            groups.Add(info);
        }
        /// <summary>
        /// Scans one report's queries, giving the report this instance's model source.
        /// </summary>
        public QueryInfoObject ScanReportForQueries(AlfaReport aReport)
        {
            return aReport.ScanForQueries(this.ms);
        }
        /// <summary>
        /// Lists design-time workflow templates, with no visibility filter.
        /// </summary>
        public void WorkflowsLookup()
        {
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = "WorkflowTemplates";
            info.Caption = Tr.Translate("Workflow Templates");
            info.TreeName = "Workflow";
            info.State = QueryInfo.ErrorCodes.None;
            AlfaWorkflowTemplateArray aarrayOfTemplates = ms.WorkflowManager.DesignTimeTemplates;
            for (int i = 0; i < aarrayOfTemplates.Count; i++)
            {
                AlfaWorkflowTemplate awtTemplate = (AlfaWorkflowTemplate)aarrayOfTemplates[i];
                QueryInfoObject info2 = awtTemplate.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info.AddChildInfo(info2);
                }
            }
            groups.Add(info);
        }
        /// <summary>
        /// Lists queries from custom-explorer business functions; standard functions add nothing.
        /// Unlike the other groups, the node's Name is also passed through translation, so it
        /// changes with the UI language.
        /// </summary>
        public void CustomBusinessFunctionsLookup()
        {
            QueryInfoTreeObject info = new QueryInfoTreeObject();
            info.Name = Tr.Translate("Custom Explorers");
            info.Caption = Tr.Translate("Custom Explorers");
            info.TreeName = "Functions";
            info.State = QueryInfo.ErrorCodes.None;
            for (int i = 0; i < ms.ViewManager.BusinessFunctions.Count; i++)
            {
                AlfaBFunction bFunction = ms.ViewManager.BusinessFunctions[i];
                QueryInfoObject info2 = null;
                switch (bFunction.FunctionType)
                {
                    case BusinessFunctionType.Standard:
                       break;
                    case BusinessFunctionType.CustomExplorer:
                    {
                        ExplorerDef aDef = null;
                        // If ReadXml throws, the error is only logged and aDef stays assigned, so
                        // the scan below still runs on whatever the definition holds after the
                        // failed read.
                        try
                        {
                            aDef = new ExplorerDef();
                            aDef.ReadXml(bFunction.XmlDef);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Model, ex.Message, ex);
                        }
                        if (aDef != null)
                        {
                            info2 = ScanForQueries(aDef);
                            info2.Name = bFunction.Name;
                            info2.Owner = bFunction;
                            // Unlike explorers scanned inside selectors, this node is included in
                            // the path, so the function's name shows up there.
                            info2.IncludeInPath = true;
                        }
                    }
                        break; 
                }
                if (!QueryInfoObject.IsNullOrEmpty(info2))
                {
                    info.AddChildInfo(info2);
                }
            }
            groups.Add(info);
        }
        /// <summary>
        /// Builds a node for an explorer definition: root queries get the prefix "Root", and each
        /// class entry's queries get that class name as prefix. The node itself is left out of the
        /// path.
        /// </summary>
        private QueryInfoObject ScanForQueries(ExplorerDef anExplDef)
        {
            QueryInfoObject info = new QueryInfoObject();
            info.Name = anExplDef.Name;
            info.Owner = anExplDef;
            info.IncludeInPath = false;

            string name = "Root";
            for (int j = 0; j < anExplDef.RootQueries.Count; j++)
            {
                AlfaSearchEntry aSearch = (AlfaSearchEntry)anExplDef.RootQueries[j];
                this.AddSearchEntryQuery(info, name, aSearch);
            }
            for (int k = 0; k < anExplDef.Entries.Count; k++)
            {
                AlfaClassEntry aClassEntry = (AlfaClassEntry)anExplDef.Entries[k];
                AddClassEntryQueries(info, aClassEntry);
            }
            return info;
        }
        /// <summary>
        /// Builds a node for a group explorer definition with up to three queries, also left out of
        /// the path.
        /// </summary>
        private QueryInfoObject ScanForQueries(GroupExplorerDef anExplDef)
        {
            QueryInfoObject info = new QueryInfoObject();
            info.Name = anExplDef.Name;
            info.Owner = anExplDef;
            info.IncludeInPath = false;
            AddQueryInfoForGroupExplorer(info, anExplDef);
            return info;
        }
        /// <summary>
        /// Adds "Group" and "Group Group" queries over the group class and a "Group Object" query
        /// over the object class. Each SQL fragment is used as a WHERE clause, and an empty
        /// fragment adds no child.
        /// </summary>
        private void AddQueryInfoForGroupExplorer(QueryInfoObject anExplObject, GroupExplorerDef anExplDef)
        {
            string sql = "";
            sql = GetAlfaSql(anExplDef.GroupClassName, anExplDef.GroupShowProps, anExplDef.GroupSortProps, anExplDef.GroupDataSetSql);
            this.AddQueryInfo(anExplObject, sql, "Group");
            sql = GetAlfaSql(anExplDef.GroupClassName, anExplDef.GroupShowProps, anExplDef.GroupSortProps, anExplDef.GroupGroupSql);
            this.AddQueryInfo(anExplObject, sql, "Group Group");
            sql = GetAlfaSql(anExplDef.ObjectClassName, anExplDef.ObjectShowProps, anExplDef.ObjectSortProps, anExplDef.GroupObjectSql);
            this.AddQueryInfo(anExplObject, sql, "Group Object");
        }
        /// <summary>
        /// Returns "" for an empty WHERE so the caller can skip it. Unlike AddSearchEntryQuery, the
        /// text is always wrapped as a WHERE clause, with no check for AQL or native SELECT.
        /// </summary>
        private string GetAlfaSql(string aClassName, string aShowProps, string aSortProps, string aWhere)
        {
            if (aWhere == "")
            {
                return "";
            }
            AlfaSql sql = new AlfaSql(aClassName, aShowProps, aSortProps);
            sql.Where = aWhere;
            return sql.GetQuery();
        }
        /// <summary>
        /// Adds a named child only for non-empty query text.
        /// </summary>
        private void AddQueryInfo(QueryInfoObject anObject, string aQuery, string anInfoName)
        {
            if (aQuery != "")
            {
                QueryInfo queryInfo = new QueryInfo();
                queryInfo.Name = anInfoName;
                queryInfo.Query = aQuery;
                anObject.AddChildInfo(queryInfo);
            }
        }
      
        /// <summary>
        /// Builds a tree data set with one top row per category and one sub-row per descendant
        /// node, each row tagged with its QueryInfo. Every entry in groups must be a
        /// QueryInfoTreeObject, or the cast throws.
        /// </summary>
        public AlfaDataSet LookForQueryUsage(string aQuery)
        {
            const string captionProp = "Caption";
            const string namePropName = "Name";
            const string queryPropName = "Query";
            const string typePropName = "Type";
            AlfaDataSet dataSet = new AlfaDataSet();
            // Caption, Name, Query and Type columns are defined, and each gets column info so the
            // tree can be displayed.
            dataSet.IsTree = true;
            dataSet.AddColumn(captionProp, AlfaValueType.String, true);
            dataSet.AddColumn(namePropName, AlfaValueType.String, true);
            dataSet.AddColumn(queryPropName, AlfaValueType.String, true);
            dataSet.AddColumn(typePropName, AlfaValueType.String, true);
            dataSet.Info = new AlfaDataSetInfo();
            dataSet.Info.CreateColInfo(captionProp, dataSet.GetColIndex(captionProp));
            dataSet.Info.CreateColInfo(namePropName, dataSet.GetColIndex(namePropName));
            dataSet.Info.CreateColInfo(queryPropName, dataSet.GetColIndex(queryPropName));
            dataSet.Info.CreateColInfo(typePropName, dataSet.GetColIndex(typePropName));

            for (int i = 0; i < groups.Count; i++)
            {
                QueryInfoTreeObject qiObject = (QueryInfoTreeObject)groups[i];
                AlfaDataSetRow row = dataSet.AddEmptyRow();
                row.Tag = qiObject;
                row.Values[dataSet.GetColIndex(captionProp)].Set(qiObject.Caption);
                row.Values[dataSet.GetColIndex(namePropName)].Set(qiObject.Name);
                this.LookForQueryUsage(aQuery, qiObject.QueryInfos, dataSet, row);
            }
            return dataSet;
        }
        /// <summary>
        /// Walks depth first: a sub-row is created for each node, and QueryInfoObject children are
        /// added beneath it, mirroring the query tree.
        /// </summary>
        private void LookForQueryUsage(string aQuery, QueryInfoArray objects, AlfaDataSet ds, AlfaDataSetRow parentRow)
        {
            foreach (QueryInfo qi in objects)
            {
                AlfaDataSetRow row = parentRow.CreateSubRow();
                row.Tag = qi;
                row.Values[ds.GetColIndex("Caption")].Set(qi.Caption);
                row.Values[ds.GetColIndex("Name")].Set(qi.Name);
                row.Values[ds.GetColIndex("Query")].Set(qi.Query);
                if (qi is QueryInfoObject)
                {
                    this.LookForQueryUsage(aQuery, ((QueryInfoObject) qi).QueryInfos, ds, row);
                }
            }
        }
         
        /// <summary>
        /// Drops and recreates ALFA_QUERY_CHECK and writes one row per eligible query in the tree.
        /// Rows are written only for the direct children of each group; InsertQueryInfo recurses
        /// into deeper levels. The category nodes themselves are never written.
        /// </summary>
        public void SaveIntoDatabase()
        {
            AlfaDatabase db = ms.DB;
            db.DeleteTableIfExists(TABLE_NAME);
            //Create table
            string sqlMain = "CREATE TABLE ALFA_QUERY_CHECK(\r\n";
            // Oracle needs its own identity column syntax; every other driver gets IDENTITY(1,1).
            if (ms.DatabaseDriver == AlfaDbDriverType.Oracle)
            {
                sqlMain += "ID NUMBER(10,0) GENERATED BY DEFAULT ON NULL AS IDENTITY START WITH 1 INCREMENT BY 1 MINVALUE 1 NOMAXVALUE, \r\n"; 
            }
            else
            {
                sqlMain += "ID int IDENTITY(1, 1) NOT NULL, \r\n";
            }
            // These column lengths (64, 64, 64, 16, 256, 256) match the parameter sizes and
            // LimitLength calls in InsertQueryInfo; change them together, or truncation and column
            // size will disagree.
            sqlMain += "OBJECT_TYPE " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, false) + ", \r\n";
            sqlMain += "OBJECT_NAME " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, false) + ", \r\n";
            sqlMain += "QUERY_PATH " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, false) + ", \r\n";
            sqlMain += "QUERY_TYPE " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 16, false) + ", \r\n";
            sqlMain += "QUERY_CAPTION " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 256, false) + ", \r\n";
            sqlMain += "QUERY_NAME " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 256, false) + ", \r\n";
            sqlMain += "ORIGINAL_QUERY " + db.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, false) + " \r\n";
            sqlMain += ")";

            db.ExecuteSql(sqlMain);
            string sqlIndex = "CREATE INDEX ALFA_QUERY_CHECK_K1 ON ALFA_QUERY_CHECK (OBJECT_TYPE,OBJECT_NAME,QUERY_NAME)";
            db.ExecuteSql(sqlIndex);

            for (int i = 0; i < groups.Count; i++)
            {
                QueryInfoObject qiObject = groups[i];
                for (int j = 0; j < qiObject.QueryInfos.Count; j++)
                {
                    QueryInfo qi = qiObject.QueryInfos[j];
                    if (qi != null)
                    {
                        // The group caption becomes OBJECT_TYPE and the child's Name becomes
                        // OBJECT_NAME for that child and everything under it. The empty path is
                        // stored as "Unknown".
                        InsertQueryInfo(qi, qiObject.Caption, qi.Name, "", this.ms.DB);
                    }
                }
            }

        }

        /// <summary>
        /// Inserts a row for this node when it is not Ignored, has a known type and has non-blank
        /// query text, then recurses into its children whether or not the node itself was written.
        /// Children inherit objType and objName, and their QUERY_PATH is their parent's Name. For
        /// example, under group "Reports", child "Sales" with child "Main" gives a row with
        /// OBJECT_TYPE Reports, OBJECT_NAME Sales, QUERY_PATH Sales and QUERY_NAME Main.
        /// </summary>
        private void InsertQueryInfo(QueryInfo aQueryInfo, string objType, string objName, string queryPath, AlfaDatabase db)
        {
            if (aQueryInfo.ErrCode != QueryInfo.ErrorCodes.Ignored &&              
                aQueryInfo.Type != QueryInfo.QueryType.Unknown && !string.IsNullOrWhiteSpace(aQueryInfo.Query))
            {
                string sql = @"INSERT INTO ALFA_QUERY_CHECK (OBJECT_TYPE,OBJECT_NAME, QUERY_PATH, QUERY_TYPE, QUERY_NAME, QUERY_CAPTION, ORIGINAL_QUERY)
									  VALUES
                             (@OBJECT_TYPE
                             ,@OBJECT_NAME
                             ,@QUERY_PATH
                             ,@QUERY_TYPE
                             ,@QUERY_NAME
                             ,@QUERY_CAPTION
                             ,@ORIGINAL_QUERY
                             )";
                // Oracle parameters are marked with a colon instead of @; the column list and
                // values are otherwise the same.
                if (ms.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    sql = @"INSERT INTO ALFA_QUERY_CHECK (OBJECT_TYPE,OBJECT_NAME, QUERY_PATH, QUERY_TYPE, QUERY_NAME, QUERY_CAPTION, ORIGINAL_QUERY)
									  VALUES
                             (:OBJECT_TYPE
                             ,:OBJECT_NAME
                             ,:QUERY_PATH
                             ,:QUERY_TYPE
                             ,:QUERY_NAME
                             ,:QUERY_CAPTION
                             ,:ORIGINAL_QUERY
                             )";
                }

                System.Data.IDbDataParameter param1 = db.CreateParameterObject("OBJECT_TYPE", "OBJECT_TYPE", db.GetColumnTypeSqlVal(AlfaDbColumnType.String), 64, false);
                System.Data.IDbDataParameter param2 = db.CreateParameterObject("OBJECT_NAME", "OBJECT_NAME", db.GetColumnTypeSqlVal(AlfaDbColumnType.String), 64, false);
                System.Data.IDbDataParameter param3 = db.CreateParameterObject("QUERY_PATH", "QUERY_PATH", db.GetColumnTypeSqlVal(AlfaDbColumnType.String), 64, false);
                System.Data.IDbDataParameter param4 = db.CreateParameterObject("QUERY_TYPE", "QUERY_TYPE", db.GetColumnTypeSqlVal(AlfaDbColumnType.String), 16, false);
                System.Data.IDbDataParameter param5 = db.CreateParameterObject("QUERY_NAME", "QUERY_NAME", db.GetColumnTypeSqlVal(AlfaDbColumnType.String), 256, false);
                System.Data.IDbDataParameter param6 = db.CreateParameterObject("QUERY_CAPTION", "QUERY_CAPTION", db.GetColumnTypeSqlVal(AlfaDbColumnType.String), 256, false);
                System.Data.IDbDataParameter param7 = db.CreateParameterObject("ORIGINAL_QUERY", "ORIGINAL_QUERY", db.GetColumnTypeSqlVal(AlfaDbColumnType.Text), 0, false);

                // Values are cut to the column lengths used in CREATE TABLE so the insert stays
                // within the column sizes.
                param1.Value = objType.LimitLength(64).EnsureNotEmpty();
                param2.Value = objName.LimitLength(64).EnsureNotEmpty();
                if (string.IsNullOrEmpty(queryPath) || string.IsNullOrWhiteSpace(queryPath))
                {
                    param3.Value = "Unknown";
                }
                else
                {
                    param3.Value = queryPath.LimitLength(64).EnsureNotEmpty();
                }
                param4.Value = aQueryInfo.Type.ToString().LimitLength(16);
                // A node without a name takes the object name, so QUERY_NAME always gets a value.
                if (string.IsNullOrEmpty(aQueryInfo.Name) || string.IsNullOrWhiteSpace(aQueryInfo.Name))
                {
                    param5.Value = objName.LimitLength(256).EnsureNotEmpty();
                }
                else
                {
                    param5.Value = aQueryInfo.Name.LimitLength(256).EnsureNotEmpty();
                }
                param6.Value = aQueryInfo.Caption.EnsureNotEmpty().LimitLength(256);
                param7.Value = aQueryInfo.Query.EnsureNotEmpty();
                // The command is disposed after the single insert; a new command and new
                // parameters are created for every row.
                using (System.Data.IDbCommand cmd = db.CreateCommandObject(sql))
                {
                    cmd.Parameters.Add(param1);
                    cmd.Parameters.Add(param2);
                    cmd.Parameters.Add(param3);
                    cmd.Parameters.Add(param4);
                    cmd.Parameters.Add(param5);
                    cmd.Parameters.Add(param6);
                    cmd.Parameters.Add(param7);
                    cmd.ExecuteNonQuery();

                }

            }

            //now insert child queries of this QueryInfo

            QueryInfoObject queryInfoObject = aQueryInfo as QueryInfoObject;

            if (queryInfoObject == null)
            {
                return;
            }
            foreach (QueryInfo qi in queryInfoObject.QueryInfos)
            {
                // A missing Parent gives a null path, which the blank check above stores as
                // "Unknown".
                InsertQueryInfo(qi, objType, objName,qi.Parent?.Name, db);
            }
          
        }

        /// <summary>
        /// Rebuilds the table from the current tree, reads all of its rows, including the generated
        /// ID, and writes them to the given file. It therefore shows only the types and states that
        /// Check has set.
        /// </summary>
        public void ExportToExcel(string aFileName)
        {
            SaveIntoDatabase();
            string sql = "SELECT * FROM ALFA_QUERY_CHECK";
            AlfaDataSet ds = ms.DB.GetDataSet(sql);
            ds.CreateDefaultInfo();
            PrideRen.PORenderSettings settings = new PrideRen.PORenderSettings();
            var writer = new PrideRen.AlfaDataSetExcelWriter(ms, settings);

            writer.WriteXls(aFileName, ds);
        }
    }
}
