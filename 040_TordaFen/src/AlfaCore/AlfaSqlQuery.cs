/*
 * Holds the state that every ALFA query shares: the search and select trees, show and sort
 * property lists, class aliases, audit time and view flags. Subclasses supply the SQL text, XML
 * reading and tree preparation through the abstract members. After a query runs, PostAction and
 * LoadCalculatedProperties post-process the returned data set. They fill extended values, run the
 * instructions, translate captions and merge calculated property values that a second SQL query
 * fetches. The audit helpers switch table names and add time-range conditions whenever an audit
 * time is set. RenameClass parses query text, renames a class or its aliases and regenerates the
 * text, and the nested SelectListBuilderForDbView lazily yields the column expressions and aliases
 * used for database views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore.QuerySemanticAnalysis;
using gudusoft.gsqlparser;

namespace AlfaCore
{
    /// <summary>
    /// Base class with common functionality for
    /// queries based on the ALFA Query Language.
    /// </summary>
    public abstract partial class AlfaSqlQuery : IAlfaOrNativeQuery
    {
        public static string ShowSubQuery = "ShowSubQuery";
        /// <summary>
        /// Model source used for class lookups, data-set queries and solution options. Several
        /// methods dereference it without a null check, so it must be assigned before they are
        /// called.
        /// </summary>
        protected AlfaModelSource ms;
        protected QuanoLix.AlfaIntArray supportedCultures;
        /// <summary>
        /// Starts at -1 until the Locale property is set; this class only stores the value.
        /// </summary>
        private int locale = -1;
        private AlfaSqlItem searchRoot;
        private AlfaSqlItem selectRoot;
        protected AlfaQueryPropArray showProps = new AlfaQueryPropArray();
        protected AlfaQueryPropArray sortProps = new AlfaQueryPropArray();
        private QuanoLix.AlfaStrArray subClasses = new QuanoLix.AlfaStrArray();
        /// <summary>
        /// Starts at -1; this class stores the value but never interprets it.
        /// </summary>
        private int maxRecCount = -1;
        private AlfaRefArray whereRefs = new AlfaRefArray();
        /// <summary>
        /// Instruction text that PostAction runs on the result set and that
        /// GetInstructionsTextBlock wraps between its marker lines.
        /// </summary>
        private string instructions = "";
        private bool bRepeatValues;
        private object userData;
        private bool bDistinct;
        private SqlSortOrder sortOrder;
        private int mandates;
        private bool bAutoDSInfo;
        protected bool bReadStereotype;
        protected bool bReadDataQuality;
        protected bool bReadHasHierarchicalSubLevels;
        /// <summary>
        /// The zero character means no escape character is set; EscapeCharDefined tests exactly
        /// that.
        /// </summary>
        protected char escapeChar;
        protected AlfaQueryProperty hierarchicalDataWorkbenchHasSubLevelsCol;
        /// <summary>
        /// Maps an alias to a class name. RescanSearchRootClass resolves aliases through it and
        /// RenameClass rewrites it; SortedList keeps the keys ordered, so index-based loops walk
        /// them in key order.
        /// </summary>
        protected SortedList classAliasList = new SortedList();
        /// <summary>
        /// DateTime.MinValue means no audit time. Every audit helper below tests against it, and
        /// any other value switches to audit tables and adds time-range conditions.
        /// </summary>
        protected DateTime auditTime = DateTime.MinValue;
        /// <summary>
        /// Read by callers through ExecuteInstructions; PostAction runs the instructions whatever
        /// this flag holds.
        /// </summary>
        protected bool bExecuteInstructions = true;

        public bool SortByDefault { get; set; } = true;
        public bool UseTmpForBasesParam { get; set; } = true;
        /// <summary>
        /// Passed unchanged to the search root's SetParameters; a null value is handed on as it is.
        /// </summary>
        public Func<string, bool> ShouldSplitInOperatorExpression { get; set; }
        public bool HasTmpBases { get; set; }

        public string BasesParamTmpPreQueryText { get; set; }

        /// <summary>
        /// Checks if the given string is a keyword in the AQL Language.
        /// </summary>
        /// <param name="aWord"> The to be checked value.</param>
        /// <returns> Retruns 'true' is "aWord" is a defiend keywork in the AQL language. Returns "false" otherwise.</returns>
        public static bool IsKeyWord(string aWord)
        {
            return AlfaSqlToken.LookupTable.IsKeyWord(aWord);
        }

        /// <summary>
        /// returns SQL query
        /// </summary>
        /// <returns>the canonical sql query</returns>
        public abstract string GetSqlText();

        /// <summary>
        /// The name speaks for it self: If the query has to be displayed
        /// by the DB-Viewer, it cannot be all the properties asked for
        /// in the AQL. As part of the translations contain not renderable data
        /// like text for richtext fields, this function has to insert the
        /// in either case nessecary queries for choosing translations.
        /// </summary>
        /// <returns>adapted query string for db viewer</returns>
        public abstract string GetSqlTextForDbView(bool filterShowProperties, bool excludeReferenceProperties, bool excludeBooleanProperties, bool excludeColorProperties, bool excludeIcons, bool excludeLastUpdate);

        public abstract string GetSqlTextReferenceOnly();

        public abstract string GetBriritorText();

        public abstract bool IsSqlScalar();

        public DateTime AuditTime
        {
            get => auditTime;
            set => auditTime = value;
        }

        public int MaxRecCount
        {
            get => maxRecCount;
            set => maxRecCount = value;
        }

        public bool ForDbView { get; set; }
        public bool ForWorkBench { get; set; }
        public bool ForWorkBenchKanban { get; set; }

        public bool Distinct
        {
            get => bDistinct;
            set => bDistinct = value;
        }

        public bool ExecuteInstructions
        {
            get => bExecuteInstructions;
            set => bExecuteInstructions = value;
        }

        public SqlSortOrder SortOrder
        {
            get => sortOrder;
            set => sortOrder = value;
        }

        public AlfaQueryPropArray ShowProperties => showProps;

        public AlfaQueryProperty HierarchicalDataWorkbenchHasSubLevelsCol
        {
            get => hierarchicalDataWorkbenchHasSubLevelsCol;
            set => hierarchicalDataWorkbenchHasSubLevelsCol = value;
        }

        public AlfaRefArray WhereRefs => whereRefs;

        public int Locale
        {
            get => locale;
            set => locale = value;
        }

        public bool AutoDSInfo
        {
            get => bAutoDSInfo;
            set => bAutoDSInfo = value;
        }

        /// <summary>
        /// returns the list of the sortProps
        /// </summary>
        public AlfaQueryPropArray SortProperties
        {
            get => sortProps;
            set => sortProps = value;
        }

        /// <summary>
        /// Utility function for deriving methods
        /// </summary>
        /// <param name="aStr"> a given string </param>
        /// <returns> </returns>
        public string RemoveClassPrefix(string aStr)
        {
            // Only the first dot counts: "Person.Name" gives "Name", "A.B.C" gives "B.C", and a
            // string without a dot comes back unchanged.
            int idx = aStr.IndexOf(".");
            if (idx != -1)
            {
                return aStr.Substring(idx + 1);
            }

            return aStr;
        }

        public virtual string GetClassByAlias(string aClassName)
        {
            // The base implementation treats every name as a class name; RescanSearchRootClass
            // calls it only for non-standard queries, where a subclass may override it.
            return aClassName;
        }
        /// <summary>
        /// Removes all the query properties from the ShowProperties.
        /// </summary>
        public void ClearShowProperties()
        {
            showProps.Clear();
        }

        /// <summary>
        /// Used for concrete class visibility:
        /// Limits the queried concrete classes to a subset of the subclasses
        /// of the root class.
        /// </summary>
        public QuanoLix.AlfaStrArray SubClasses
        {
            get => subClasses;
            set => subClasses = value;
        }

        public bool RepeatValues
        {
            get => bRepeatValues;
            set => bRepeatValues = value;
        }

        public AlfaSqlItem SearchRoot
        {
            get => searchRoot;
            set => searchRoot = value;
        }

        public AlfaSqlItem SelectRoot
        {
            get => selectRoot;
            set => selectRoot = value;
        }

        public virtual AlfaSqlItem FromRoot => null;
        public virtual AlfaSqlItem WhereRoot => null;

        public virtual bool IsStandardQuery => true;
        public object UserData
        {
            get => userData;
            set => userData = value;
        }

        public int Mandates
        {
            get => mandates;
            set => mandates = value;
        }

        public string Instructions
        {
            get => instructions;
            set => instructions = value;
        }

        public bool ReadStereotype => bReadStereotype;
        public bool ReadDataQuality => bReadDataQuality;

        public bool ReadHasHierarchicalSubLevels
        {
            get => bReadHasHierarchicalSubLevels;
            set => bReadHasHierarchicalSubLevels = value;
        }

        public char EscapeChar
        {
            get => escapeChar;
            set => escapeChar = value;
        }

        public bool EscapeCharDefined => escapeChar != 0;

        /// <summary>
        /// The Class aliases map to class names.
        /// </summary>
        public SortedList ClassAliasList
        {
            get => classAliasList;
            set => classAliasList = value;
        }

        public abstract AlfaPropertyArray GetSelectProperties();
        public abstract void ReplaceClassAlias(string oldAlias, string newAlias);
        public abstract AlfaValue Aggregate(string aFun, AlfaValue val);
        internal abstract void PrepareQuery(AlfaClass aClass);
        public bool TextOnly { get; set; }

        /// <summary>
        /// Adds a property to the QueryTree.
        /// </summary>
        /// <param name="anItem"> Given item </param>
        /// <param name="qp">     Given property</param>
        public static void AddPathToItem_Ext(AlfaSqlItem anItem, AlfaQueryProperty qp)
        {
            // Node types not listed here are left untouched, so the property is silently not
            // added.
            switch (anItem.Type)
            {
                case SqlNodeType.Where:
                    // A Where node takes a property child only while it has no children; later
                    // calls on a filled Where node add nothing.
                    if (anItem.Children.Count == 0)
                    {
                        AlfaSqlItem cl = anItem.AddChild(SqlNodeType.Property);
                        cl.Name = qp.GetClassName();
                        cl.PropName = qp.Name;
                    }

                    break;
                case SqlNodeType.And:
                case SqlNodeType.Or:
                    // And and Or nodes collect any number of operands, so each call appends
                    // another property child carrying the class name and property name.
                    AlfaSqlItem child = anItem.AddChild(SqlNodeType.Property);
                    child.Name = qp.GetClassName();
                    child.PropName = qp.Name;
                    break;
                case SqlNodeType.Property:
                    // Under a property node the child carries only the property name, so it
                    // continues the path of its parent rather than naming a class again.
                    AlfaSqlItem prop = anItem.AddChild(SqlNodeType.Property);
                    prop.PropName = qp.Name;
                    break;
            }
        }

        public abstract void CreateSelectTree();
        public abstract AlfaSqlItem CreateSelectRoot();
        public abstract AlfaSqlItem CreateSearchRoot();
        public abstract string GetWhereText();
        public abstract void PrepareSearchRoot(AlfaClass aClass);

        /// <summary>
        /// reads an XML data
        /// </summary>
        /// <param name="anXmlStr">the query in the form of XML string</param>
        public abstract void ReadXml(string anXmlStr);

        public static DateTimeFormatInfo GetAuditTimeInfo()
        {
            // ToString with this format info uses the general pattern, that is the culture's short
            // date followed by this long time pattern, so audit times keep their milliseconds in
            // the SQL literal.
            DateTimeFormatInfo dtInfo = new CultureInfo("en-GB").DateTimeFormat;
            dtInfo.LongTimePattern = "HH:mm:ss.fff";
            return dtInfo;
        }

        public string GetRelationsTableName()
        {
            string tableName = "RELATIONS";
            // Relations are read from the audit copy of the table whenever an audit time is set,
            // independent of any class.
            if (auditTime != DateTime.MinValue)
            {
                tableName = "RELATIONS_AU";
            }

            return tableName;
        }

        public string GetTableName(AlfaClass aClass)
        {
            if (aClass == null)
            {
                return "";
            }
            string tableName = aClass.DBTableName;
            // Only classes marked for audit switch to their audit table; other classes keep their
            // normal table even when an audit time is set.
            if (auditTime != DateTime.MinValue && aClass.Audit)
            {
                tableName = aClass.AuditTableName;
            }

            return tableName;
        }

        public string GetAuditStatement(string aPrefix, string aTableName)
        {
            string stmt = "";
            if (auditTime != DateTime.MinValue)
            {
                // The same formatted string is used for both bounds so that the two comparisons
                // refer to one instant.
                string timeStr = auditTime.ToString(GetAuditTimeInfo());
                string prefix = "";
                if (aTableName != "")
                {
                    prefix = aTableName + ".";
                }

                // With aPrefix " AND" and table T the result reads " AND (T.AUDIT_TIME1 <= 't' AND
                // (T.AUDIT_TIME2 >= 't'  OR T.AUDIT_TIME2 IS NULL ))". That keeps rows valid at
                // time t, and a null end time means the row is still current. An empty table name
                // drops the "T." qualifier.
                stmt = aPrefix + " (" + prefix + "AUDIT_TIME1 <= '" + timeStr + "' AND (" + prefix + "AUDIT_TIME2 >= '" + timeStr + "'  OR " + prefix + "AUDIT_TIME2 IS NULL ))";
            }

            return stmt;
        }

        public string GetAuditStatement(string aPrefix, AlfaClass aClass, string aTableName)
        {
            string stmt = "";
            // Unlike the two-argument overload, this returns an empty string for a null or
            // non-audited class even when an audit time is set.
            if (auditTime != DateTime.MinValue && aClass != null && aClass.Audit)
            {
                // An empty table name falls back to the class table, which is the audit table here
                // because the class is audited.
                if (aTableName == "")
                {
                    aTableName = GetTableName(aClass);
                }
                stmt = GetAuditStatement(aPrefix, aTableName);
            }
            return stmt;
        }

        /// <summary>
        /// Re-reads the queried root class from the search root item
        /// and notifies all the query items that may depend on on this class.
        /// </summary>
        public void RescanSearchRootClass()
        {
            // Standard queries store the class name or alias directly on the search root; other
            // query kinds translate it first through GetClassByAlias.
            string nameOrAlias = SearchRoot.Name;
            if (!IsStandardQuery)
            {
                nameOrAlias = GetClassByAlias(SearchRoot.Name);
            }
            string className = nameOrAlias;
            // An alias is replaced by the class it maps to; a name that is not an alias key is
            // used as the class name itself.
            if (classAliasList.ContainsKey(nameOrAlias))
            {
                className = (string)classAliasList[nameOrAlias];
            }

            AlfaClass aClass = ms.FindClassByName(className);

            if (aClass == null)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("Cannot find the class: {0}"), className));
            }

            // The subclass rebuilds the search root for the resolved class; an unknown class
            // throws before the tree is touched.
            PrepareSearchRoot(aClass);
        }

        /// <summary>
        /// Checks that the search root item and its class are valid.
        /// </summary>
        public void RescanSortProperties()
        {
            // Validation only: it throws through RescanError when the root or its class is missing
            // and otherwise changes nothing.
            if (searchRoot == null || searchRoot.Class == null)
            {
                RescanError("Invalid root item.");
            }
        }

        /// <summary>
        /// Checks that the search root item and its class are valid.
        /// </summary>
        public void RescanSubClasses()
        {
            if (searchRoot == null || searchRoot.Class == null)
            {
                RescanError("Invalid root item.");
            }
        }

        public void SetParameters(NameValueCollection parameters, bool bConvertValues)
        {
            if (searchRoot == null)
            {
                // A query without a search root has no parameters, so setting them is a no-op.
                return;
            }

            searchRoot.SetParameters(parameters, bConvertValues, ShouldSplitInOperatorExpression);
        }

        public void GetParameterNames(QuanoLix.AlfaStrArray parNames)
        {
            if (searchRoot == null)
            {
                return;
            }

            searchRoot.GetParameterNames(parNames);
        }

        public AlfaQueryParamArray GetParameters()
        {
            AlfaQueryParamArray parameters = new AlfaQueryParamArray();
            if (searchRoot == null)
            {
                return parameters;
            }

            searchRoot.GetParameters(parameters);
            return parameters;
        }

        public AlfaSqlItemArray GetNodesWithParameters()
        {
            AlfaSqlItemArray nodes = new AlfaSqlItemArray();
            // Requires a search root: unlike GetParameters and GetParameterNames there is no null
            // test, so a null root raises a NullReferenceException.
            searchRoot.GetNodesWithParameters(nodes);
            return nodes;
        }

        public bool HasExtendedShowProperties()
        {
            for (int i = 0; i < showProps.Count; i++)
            {
                // A show entry counts as extended when it is not a plain property or carries an
                // aggregate or other function name.
                if (!showProps[i].IsProperty || showProps[i].Function != "")
                {
                    return true;
                }
            }

            return false;
        }

        public void LoadCalculatedProperties(AlfaDataSet ds)
        {
            try
            {
                // Returns early for a missing or empty data set or model source, so no SQL is
                // issued in those cases.
                if (ds == null || ds.Count == 0 || ms == null)
                    return;

                // The references of the rows already loaded form the IN list of the follow-up
                // query, so only those rows are fetched again.
                var refs = new AlfaRefArray(ds.GetRowReferences());

                var calculatedTechNames = new QuanoLix.AlfaStrArray();

                var calcPropertyToClasses = new Dictionary<string, AlfaPropertyArray>();

                for (int i = 0; i < ShowProperties.Count; i++)
                {
                    // First pass: groups the calculated show properties by class name and collects
                    // their tech names to ask the database which calculated views are valid.
                    AlfaQueryProperty prop = (AlfaQueryProperty)ShowProperties[i];
                    if (prop.IsProperty)
                    {
                        AlfaProperty property = prop.GetProperty(ms);
                        if (property != null && property.IsCalculated)
                        {
                            AlfaClass aClass = prop.GetClass(ms);
                            if (aClass != null)
                            {
                                AlfaPropertyArray props;
                                // TryGetValue leaves props null when the class is new, so a fresh
                                // array is created and stored back under the class name below.
                                if (!calcPropertyToClasses.TryGetValue(aClass.Name, out props))
                                    props = new AlfaPropertyArray();

                                props.Add(property);
                                if (!string.IsNullOrEmpty(property.TechName))
                                    calculatedTechNames.Add(property.TechName);

                                calcPropertyToClasses[aClass.Name] = props;
                            }
                        }
                    }
                }

                // One call for all tech names; the returned view list is passed to every
                // GetCalculatedPropertyQuery call below.
                QuanoLix.AlfaStrArray calcDbViews = ms.DB.GetValidCalculatedPropertyDbViews(calculatedTechNames);

                foreach (var item in calcPropertyToClasses)
                {
                    // Second pass: one SELECT per class, with one sub-query column per calculated
                    // property of that class.
                    AlfaClass aClass = ms.FindClassByName(item.Key);
                    AlfaPropertyArray propsOnClass = item.Value;

                    string q = string.Empty;
                    for (int i = 0; i < propsOnClass.Count; i++)
                    {
                        AlfaProperty prop = propsOnClass[i];
                        // A property whose sub-query comes back empty gets no column, and its
                        // values in ds stay unchanged.
                        string subQ = aClass.GetCalculatedPropertyQuery(ms, prop, null, false, null, calcDbViews);
                        if (!string.IsNullOrEmpty(subQ))
                        {
                            if (string.IsNullOrEmpty(q))
                            {
                                // For a class with two calculated properties Age and Score this
                                // builds "SELECT T.REFSTR, (qA) AS \"C.Age\", (qB) AS
                                // \"C.Score\"", where T is the table and C the class name. The
                                // column names match the "Class.Property" names looked up in both
                                // data sets below.
                                q = $"SELECT {aClass.DBTableName}.REFSTR, ";
                            }
                            else
                            {
                                q += ", ";
                            }

                            q += $"({subQ}) AS \"{aClass.Name}.{prop.Name}\"";
                        }
                    }
                    // If no sub query was produced, there is nothing to select for this class.
                    if (string.IsNullOrEmpty(q))
                        continue;
                    q += $"FROM {aClass.DBTableName}\r\n";
                    // The IN list comes from the helper, which splits the references of the loaded
                    // rows into an expression the query can use.
                    q += $"WHERE {aClass.DBTableName}.REFSTR IN ({ExtendedDataSetHelper.GetInExpressionAsSplitString(refs)})";
                    var dataSet = ms.GetDataSetSql(q);

                    // Column positions are looked up once per property name in ds and in the new
                    // dataSet; a property missing from either set gets no entry and is skipped
                    // when copying.
                    var colIndexesDS = new Dictionary<string, int>();
                    var colIndexesDS1 = new Dictionary<string, int>();
                    if (calcPropertyToClasses.ContainsKey(aClass.Name))
                    {
                        AlfaPropertyArray calcProps = calcPropertyToClasses[aClass.Name];
                        for (int i = 0; i < calcProps.Count; i++)
                        {
                            AlfaProperty prop = calcProps[i];

                            int index = -1;
                            string propName = aClass.Name + "." + prop.Name;
                            if (!colIndexesDS.TryGetValue(propName, out index))
                            {
                                index = ds.GetColIndex(propName);
                                if (index > -1)
                                    colIndexesDS[propName] = index;
                            }

                            if (!colIndexesDS1.TryGetValue(propName, out index))
                            {
                                index = dataSet.GetColIndex(propName);
                                if (index > -1)
                                    colIndexesDS1[propName] = index;
                            }
                        }

                        // Indexes the loaded rows by reference so each fetched row finds its
                        // target row without a scan.
                        var dsRows = new Hashtable();
                        for (int i = 0; i < ds.Count; i++)
                        {
                            AlfaDataSetRow row = ds[i];
                            dsRows[row.Reference] = row;
                        }

                        if (calcProps != null && calcProps.Count > 0)
                        {
                            // The REFSTR column becomes each fetched row's reference so it can be
                            // matched against the loaded rows.
                            dataSet.SetRowReferenceFromColumn("REFSTR");
                            // Rows are merged in parallel. The index dictionaries and dsRows are
                            // only read inside the loop, and cancelling the model source token
                            // stops the loop with an exception that the outer catch logs.
                            Parallel.ForEach(
                                dataSet.Rows.Where(row => !AlfaReference.IsNullOrEmpty(row.Reference)),
                                new ParallelOptions { CancellationToken = ms.CancelToken },
                                (row) =>
                                {
                                    AlfaReference refStr = row.Reference;
                                    if (!dsRows.ContainsKey(refStr))
                                        return;

                                    AlfaDataSetRow extendedRow = (AlfaDataSetRow)dsRows[refStr];
                                    if (extendedRow == null)
                                        return;

                                    for (int i = 0; i < calcProps.Count; i++)
                                    {
                                        AlfaProperty prop = calcProps[i];

                                        int index = -1;
                                        int index1 = -1;
                                        string propName = aClass.Name + "." + prop.Name;

                                        // A value is copied only when the column exists in both
                                        // data sets.
                                        if (colIndexesDS.TryGetValue(propName, out index) &&
                                            colIndexesDS1.TryGetValue(propName, out index1))
                                        {
                                            AlfaValue val = row.Values[index1];
                                            // Undefined or null values are not copied, so the
                                            // existing cell in ds keeps its value; copied values
                                            // are converted to the property's declared type first.
                                            if (val != null && val.Defined())
                                            {
                                                AlfaValue val1 = val.ConvertToValueType(prop.Type);
                                                extendedRow.Values[index] = val1;
                                            }
                                        }
                                    }
                                });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, cancellation included, is only logged; the data set may then be
                // partly filled and the caller is not told.
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }
        }

        /// <summary>
        /// Fills the extended data set, executes the instructions and translates the captions.
        /// </summary>
        public void PostAction(AlfaDataSet ds)
        {
            if (ds == null)
            {
                return;
            }

            // Order matters: extended values are filled before the instructions run on them, and
            // captions are translated afterwards.
            FillExtendedDataSet(ds);
            ds.ExecuteInstructions(instructions);
            ds.TraslateCaptions();

            // For flat results every column becomes a sort column; tree results keep their
            // existing sort setup.
            if (!ds.IsTree)
            {
                ds.SortColumns.Set(ds.Columns);
            }
        }

        public void FillExtendedDataSet(AlfaDataSet ds)
        {
            // Enum values are translated only when translations exist for the current culture.
            if (Tr.HasTranslationForCurrentCulture())
            {
                var list2 = new Hashtable();

                for (int i = 0; i < ShowProperties.Count; i++)
                {
                    AlfaQueryProperty qp = (AlfaQueryProperty)ShowProperties[i];
                    // Only plain, persisted properties qualify: sub-select fields, computed
                    // expressions and function columns are skipped.
                    if (!qp.IsSubSelectField && qp.IsProperty && string.IsNullOrEmpty(qp.Function))
                    {
                        AlfaClass aClass = ms.FindClassByName(qp.ClassName);
                        QuanoLix.AlfaStrArray sArray =
                            new QuanoLix.AlfaStrArray(qp.Name, '.');
                        AlfaProperty p = aClass.GetProperty(sArray[sArray.Count - 1]);
                        if (p != null && !p.IsCalculated && p.IsTranslatableMM)
                        {
                            // The column index equals the show-property index i, and the same
                            // Hashtable goes to every call for this data set.
                            ds.TranslateEnumValues(i, list2);
                        }
                    }
                }
            }

            // Without data-set info the extended fill is skipped, although the enum translation
            // above has already run.
            if (ds.Info == null)
            {
                return;
            }
            // Indicators are always filled; workbench mode adds reference images as values, and
            // kanban mode, only inside workbench mode, also adds image arrays.
            ExtendedDataSetHelper.DataSetFillOptions dataSetFillOptions = ExtendedDataSetHelper.DataSetFillOptions.FillIndicators;

            if (ForWorkBench)
            {
                dataSetFillOptions |= ExtendedDataSetHelper.DataSetFillOptions.RefImagesAsValues;
                if (ForWorkBenchKanban)
                {
                    dataSetFillOptions |= ExtendedDataSetHelper.DataSetFillOptions.RefImageArrayAsValues;
                }
            }

            ExtendedDataSetHelper.FillExtendedDataSetWithOptions(ms, ds, ShowProperties.ToList(),
                TextOnly, dataSetFillOptions, ForWorkBench, ForWorkBenchKanban);
        }

        /// <summary>
        /// Removes all tree items with a parameter value with the given name.
        /// </summary>
        /// <param name="aName"> Given name</param>
        public void RemoveItemsByParameter(string aName)
        {
            // Two phases: matching nodes are only marked while the node list is walked, then
            // removed together, so the tree is not changed during the scan.
            AlfaSqlItemArray nodes = new AlfaSqlItemArray();
            searchRoot.GetNodesWithParameters(nodes);
            for (int i = 0; i < nodes.Count; i++)
            {
                AlfaSqlItem n = nodes[i];
                for (int j = 0; j < n.Value.Count; j++)
                {
                    // One matching value is enough to delete the node, so the inner loop stops at
                    // the first match.
                    if (n.Value[j].Parameter == aName)
                    {
                        n.MarkAsDeleted();
                        break;
                    }
                }
            }
            searchRoot.RemoveItemsMarkedAsDeleted();
        }

        public string GetInstructionsTextBlock()
        {
            return GetInstructionsTextBlock(Instructions);
        }

        public static string GetInstructionsTextBlock(string anInstructions)
        {
            // For instructions "X" this yields "Instructions\r\nX\r\nEndOfInstructions\r\n".
            return "Instructions" + "\r\n" + anInstructions + "\r\n" + "EndOfInstructions" + "\r\n";
        }

        public static string CombineStatementAndInstructions(string aStatement, string anInstructions)
        {
            // The statement and the instruction block are separated by one line break.
            return aStatement + "\r\n" + GetInstructionsTextBlock(anInstructions);
        }

        protected void RescanError(string cause)
        {
            // The translated prefix and the cause are joined by a line break; the cause itself is
            // not translated.
            throw new AlfaCoreException(
                   Tr.Translate("Query Rescan Error:") + "\r\n" + cause);
        }

        protected void RemoveSubClasses(QuanoLix.AlfaStrArray toRemove)
        {
            for (int i = 0; i < toRemove.Count; i++)
            {
                // Removes each listed name from the concrete subclasses that the query is limited
                // to.
                subClasses.Detach(toRemove[i]);
            }
        }

        /// <summary>
        /// Get the XML representation of the query
        /// </summary>
        /// <returns> Return the query in the XML format.</returns>
        public string GetXmlText()
        {
            // A query without show properties serializes to an empty string even when it has sort
            // properties.
            if (showProps.Count == 0)
                return "";
            MemoryStream stream = null;
            try
            {
                stream = new MemoryStream();
                // The writer emits UTF-16 into memory; WriteXml flushes it before the stream is
                // rewound and read back as one string.
                QuanoLix.AlfaXmlWriter writer = new QuanoLix.AlfaXmlWriter(stream, System.Text.Encoding.Unicode);
                WriteXml(writer);
                stream.Position = 0;
                var rdr = new StreamReader(stream);
                return rdr.ReadToEnd();
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        public void WriteXml(QuanoLix.AlfaXmlWriter writer)
        {
            // Show properties are written before sort properties, each with its own element name,
            // inside one QueryDef element.
            writer.WriteStartElement("QueryDef");
            for (int i = 0; i < showProps.Count; i++)
            {
                ((AlfaQueryProperty)showProps[i]).WriteXml(writer, "ShowProperty");
            }
            for (int i = 0; i < sortProps.Count; i++)
            {
                ((AlfaQueryProperty)sortProps[i]).WriteXml(writer, "SortProperty");
            }
            writer.WriteEndElement();
            writer.Flush();
        }

        public static string RenameClass(AlfaModelSource targetMS, string anInputQuery, string anOldName, string aNewName)
        {
            // Empty input, an unknown target class or any parse or rename error returns the input
            // text unchanged.
            if (anInputQuery == "")
                return anInputQuery;
            AlfaClass newClass = targetMS.FindClassByName(aNewName);
            if (newClass == null)
            {
                return anInputQuery;
            }
            string retVal = anInputQuery;

            try
            {
                AlfaSqlParser aqlParser = AlfaSqlParser.GetParser(anInputQuery, targetMS);
                AlfaSqlQuery query = aqlParser.CreateQuery(anInputQuery);
                // In a standard query the class name sits on the search root, so only a matching
                // root is renamed and regenerated; otherwise the text is left as it was.
                if (query.IsStandardQuery)
                {
                    if (query.SearchRoot.Name == anOldName)
                    {
                        query.SearchRoot.Name = aNewName;
                        query.PrepareSearchRoot(newClass);
                        retVal = query.GetBriritorText();
                    }
                }
                else
                {
                    // Collects every alias that currently maps to the old class name, including an
                    // alias equal to the name itself.
                    QuanoLix.AlfaStrArray oldClassAliases = new QuanoLix.AlfaStrArray();
                    for (int i = 0; i < query.ClassAliasList.Count; i++)
                    {
                        string key = (string)query.ClassAliasList.GetKey(i);
                        if ((string)query.ClassAliasList[key] == anOldName)
                        {
                            oldClassAliases.Add(key);
                        }
                    }

                    if (oldClassAliases.Count > 0)
                    {
                        // If the new name is already an alias of another class, that alias is
                        // moved aside first. With "Order" taken, GetUniqueAliasName yields
                        // "Order1", the tree and list are rewritten to it, and the collected list
                        // is updated if it held "Order".
                        if (query.ClassAliasList.ContainsKey(aNewName))
                        {
                            string uniqueAlias = GetUniqueAliasName(aNewName, query.ClassAliasList);
                            string spareValue = (string)query.ClassAliasList[aNewName];
                            query.ReplaceClassAlias(aNewName, uniqueAlias);
                            query.ClassAliasList.Remove(aNewName);
                            query.ClassAliasList.Add(uniqueAlias, spareValue);
                            if (oldClassAliases.Contains(aNewName))
                            {
                                oldClassAliases.Remove(aNewName);
                                oldClassAliases.Add(uniqueAlias);
                            }
                        }

                        // An alias spelled like the old class name is renamed in the tree and now
                        // maps the new name to itself.
                        if (oldClassAliases.Contains(anOldName))
                        {
                            oldClassAliases.Remove(anOldName);
                            query.ReplaceClassAlias(anOldName, aNewName);
                            query.ClassAliasList.Remove(anOldName);
                            query.ClassAliasList.Add(aNewName, aNewName);
                        }

                        // Remaining aliases keep their spelling but now point to the new class.
                        for (int i = 0; i < oldClassAliases.Count; i++)
                        {
                            query.ClassAliasList[oldClassAliases[i]] = aNewName;
                        }

                        // The search root is rebuilt for the new class before the regenerated text
                        // is taken.
                        query.PrepareSearchRoot(newClass);
                        for (int i = 0; i < query.ShowProperties.Count; i++)
                        {
                            AlfaQueryProperty aProperty = (AlfaQueryProperty)query.ShowProperties[i];
                            // Show and sort properties that named the old class directly are
                            // switched to the new name; entries that use an alias stay as they
                            // are.
                            if (aProperty.ClassName == anOldName)
                            {
                                aProperty.ClassName = aNewName;
                            }
                        }

                        for (int i = 0; i < query.SortProperties.Count; i++)
                        {
                            AlfaQueryProperty aProperty = (AlfaQueryProperty)query.SortProperties[i];
                            if (aProperty.ClassName == anOldName)
                            {
                                aProperty.ClassName = aNewName;
                            }
                        }

                        retVal = query.GetBriritorText();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }
            return retVal;
        }

        private static bool CanShowInDbView(AlfaModelSource aMS, AlfaQueryProperty qp)
        {
            // Only entries of type "Property" whose class and property exist and that are
            // persisted can appear. Binary data and long text are excluded; every other case
            // returns false.
            if (qp.Type == "Property")
            {
                AlfaClass aClass = aMS.FindClassByName(qp.ClassName);
                if (aClass == null)
                {
                    return false;
                }
                AlfaProperty prop = aClass.GetProperty(qp.Name);
                if (prop == null)
                {
                    return false;
                }
                if (!prop.IsPersistent)
                {
                    return false;
                }
                if (prop.Type != AlfaValueType.Bindata && prop.Type != AlfaValueType.Text)
                {
                    return true;
                }
            }
            return false;
        }

        private static string GetUniqueAliasName(string aNamePrefix, SortedList classAliases)
        {
            string alias = aNamePrefix;
            // Returns the prefix itself when free; otherwise it appends 1, 2, ... until a name is
            // unused, so "Order" taken and "Order1" taken gives "Order2".
            if (!classAliases.ContainsKey(alias))
            {
                return alias;
            }
            int counter = 1;
            do
            {
                alias = aNamePrefix + counter.ToString(CultureInfo.InvariantCulture);
                counter++;
            } while (classAliases.ContainsKey(alias));
            return alias;
        }

        public void VisitAllQueryProperties(Action<QueryPropertyUsedActionArgs> anActionOnProperty)
        {
            // Reports properties in three passes: the search root's default properties, then show
            // and sort properties, then the whole search tree. One property may therefore be
            // reported several times.
            var semanticVisitor = new AqlSemanticAnalyzerVisitor(anActionOnProperty);
            semanticVisitor.VisitSearchRootDefaultProperties(this.searchRoot);
            this.VisitShowAndSortProperies(anActionOnProperty);
            this.VisitSemanticTree(anActionOnProperty);
        }

        protected void VisitShowAndSortProperies(Action<QueryPropertyUsedActionArgs> anActionOnProperty)
        {
            /// in case of sub queries, ShowProperties and SortProperties might contain doublets since
            /// sub queries all reference the same query.
            foreach (var qp in this.ShowProperties.Concat(this.SortProperties))
            {
                // Only class name and property name are passed, so the action cannot tell whether
                // the entry came from the show list or the sort list.
                QueryPropertyUsedActionArgs args = new QueryPropertyUsedActionArgs()
                {
                    ClassName = qp.ClassName,
                    PropertyName = qp.Name
                };
                anActionOnProperty(args);
            }
        }

        protected void VisitSemanticTree(Action<QueryPropertyUsedActionArgs> anActionOnProperty)
        {
            // A query without a search root reports nothing from its tree.
            if (this.searchRoot != null)
            {
                var semanticVisitor = new AqlSemanticAnalyzerVisitor(anActionOnProperty);
                semanticVisitor.VisitAllProperties(this.searchRoot);
            }
        }

        /// <summary>
        /// This function is going to replace the contents of GetDbViewDependencies Function
        /// (short name: DbViewDependencies) in the DbGenerator class, while still using the
        /// query text. (we don't want to do any refactoring yet).
        /// The amount of públic functions in this class shall be reduced for all the other moving
        /// parts such as  DbGenerator, DbCRUD,...
        /// When this function behaves the same exact way as the DbViewDependencies in the DbGenerator
        /// this function itself will be replaced with <see cref="VisitSemanticTree"/>
        /// </summary>
        /// <param name="anActionOnProperty"></param>
        /// <param name="filterShowProperties"></param>
        /// <param name="excludeReferenceProperties"></param>
        /// <param name="excludeBooleanProperties"></param>
        /// <param name="excludeColorProperties"></param>
        /// <param name="excludeIcons"></param>
        /// <param name="excludeLastUpdate"></param>
        public void TraverseDatabaseViewSemanticInformation(
            Action<QueryPropertyUsedActionArgs> anActionOnProperty,
            Action<ColumnAliasFoundActionArgs> anActionColumnAliasFound,
            bool filterShowProperties, bool excludeReferenceProperties, bool excludeBooleanProperties, bool excludeColorProperties, bool excludeIcons, bool excludeLastUpdate)
        {
            // With no subclass restriction only the first type of the search root is visited, and
            // a missing or table-less class is an error. Unknown or table-less subclasses are
            // skipped silently instead.
            if (this.SubClasses.Count == 0)
            {
                var baseClass = this.ms.FindClassByName(this.SearchRoot.TypeInfo[0]);
                if (baseClass == null || !baseClass.HasTable)
                {
                    throw new AlfaCoreException(Tr.Translate("SQL Error: The root class does not exist or does not have a table."));
                }
                var cls = EnumerableExtensions.ToEnumerable(baseClass);
                foreach (var cl in cls)
                {
                    VisitAll(cl);
                }
            }
            else
            {
                IEnumerable<AlfaClass> classes = this.SubClasses.Select(clName => this.ms.FindClassByName(clName))
                    .Where(cls => cls != null && cls.HasTable);
                foreach (AlfaClass cls in classes)
                {
                    VisitAll(cls);
                }
            }

            void VisitAll(AlfaClass cls)
            {
                // PrepareQuery runs for each visited class before the builder reads the query, so
                // each class sees its own prepared state.
                this.PrepareQuery(cls);
                SelectListBuilderForDbView selectListBuilder = new SelectListBuilderForDbView(this,
                                                                                              this.GetRootItemTableName(),
                                                                                              filterShowProperties,
                                                                                              excludeReferenceProperties,
                                                                                              excludeBooleanProperties,
                                                                                              excludeColorProperties,
                                                                                              excludeIcons,
                                                                                              excludeLastUpdate);
                // The builder yields lazily; the loop below drives it, so builder exceptions
                // surface while iterating.
                var resolvedAliases = selectListBuilder.BuildSelectColumnListInfo();

                foreach (var aliases in resolvedAliases)
                {
                    ColumnAliasFoundActionArgs aliasArgs = new ColumnAliasFoundActionArgs()
                    {
                        ColumnAlias = aliases.Item3,
                        Properties = new AlfaQueryProperty[] { aliases.Item1 },
                    };
                    // For each column the alias callback fires before the property callback, and a
                    // property can produce several columns and so several calls.
                    anActionColumnAliasFound(aliasArgs);

                    QueryPropertyUsedActionArgs args = new QueryPropertyUsedActionArgs()
                    {
                        ClassName = aliases.Item1.ClassName,
                        PropertyName = aliases.Item1.Name
                    };
                    anActionOnProperty(args);
                }

                // The search tree is walked once per visited class, so its properties are reported
                // again for every class.
                this.VisitSemanticTree(anActionOnProperty);
            }
            
        }

        protected abstract IEnumerable<Tuple<AlfaClass, string>> GetQueryClassesWithTableNamesForDbView();

        protected abstract string GetRootItemTableName();

        protected virtual bool CheckRichTextProperties()
        {
            // Rich text columns are always included outside DB view mode; in DB view mode the
            // solution option decides.
            bool retVal = true;
            if (this.ForDbView)
            {
                SolutionOptions sOptions = SolutionOptionsManager.GetOptions(this.ms.Context);
                retVal = sOptions.IncludeRichTextColumnsInDBView;
            }
            return retVal;
        }

        protected string AddRichTextColumnsToQueryText(string aPropTechName, string aTableName, bool bIsTranslatable)
        {
            string columns = "";
            if (CheckRichTextProperties())
            {
                // Returns text starting with ", " so it can be appended to a select list, or an
                // empty string when rich text is off.
                int baseCulture = ms.MultiCultureManager.DefaultCulture.BaseCulture;
                string rtCol = AlfaTranslationManager.GetDBColNameRTSufix(baseCulture, baseCulture);
                columns = columns + ", " + aTableName + "." + aPropTechName + rtCol;
                // A second rich text column for the data culture is added only for translatable
                // properties in translated data whose data culture is not the invariant LCID.
                if (ms.IsDataTranslated && bIsTranslatable && ms.DataCulture != CultureInfo.InvariantCulture.LCID)
                {
                    rtCol = AlfaTranslationManager.GetDBColNameRTSufix(baseCulture, ms.DataCulture);
                    columns = columns + ", " + aTableName + "." + aPropTechName + rtCol;
                }
            }
            return columns;
        }

        /// <summary>
        ///     This class should form the SELECT-Clause of the Query send to the DB-Viewer.
        /// </summary>
        protected class SelectListBuilderForDbView
        {
            private readonly AlfaSqlQuery _sqlQuery;
            private readonly AlfaModelSource _ms;
            /// <summary>
            /// Current table qualifier for generated column names; the lazy iterators below
            /// overwrite it per show property or class, so it reflects the item being enumerated.
            /// </summary>
            private string _tableName;
            private bool filterShowProperties;
            private bool excludeReferenceProperties;
            private bool excludeBooleanProperties;
            private bool excludeColorProperties;
            private bool excludeIcons;
            private bool excludeLastUpdate;
            /// <summary>
            /// Filled only while BuildSelectColumnListInfoForFilteredProps is enumerated, so
            /// GetFromTablesString must be called after the select list has been consumed. The set
            /// compares case-insensitively.
            /// </summary>
            private HashSet<string> _fromTables;
            private const string listElementsDelimiter = ", ";
            private const string aliasNameDelimiter = "\"";

            internal SelectListBuilderForDbView(AlfaSqlQuery aQuery, string anInitialTableName, bool aFilterShowProperties, bool anExcludeReferenceProperties, bool anExcludeBooleanProperties, bool anExcludeColorProperties, bool anExcludeIcons, bool anExcludeLastUpdate)
            {
                this._sqlQuery = aQuery;
                this._ms = aQuery.ms;
                this._tableName = anInitialTableName;
                this.filterShowProperties = aFilterShowProperties;
                this.excludeReferenceProperties = anExcludeReferenceProperties;
                this.excludeBooleanProperties = anExcludeBooleanProperties;
                this.excludeColorProperties = anExcludeColorProperties;
                this.excludeIcons = anExcludeIcons;
                this.excludeLastUpdate = anExcludeLastUpdate;
                this._fromTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }

            internal IEnumerable<Tuple<AlfaQueryProperty, string, string>> BuildSelectColumnListInfo()
            {
                // With explicit show properties only those are listed; otherwise all displayable
                // properties of the query classes are listed.
                if (this._sqlQuery.showProps.Count > 0)
                {
                    return this.BuildSelectColumnListInfoForShowProps();
                }
                else
                {
                    return this.BuildSelectColumnListInfoForFilteredProps();
                }
            }

            internal string GetSelectListString()
            {
                // Each entry becomes "expr AS \"alias\"", and entries are joined by ", ".
                var resolvedAliases = this.BuildSelectColumnListInfo()
                                          .Select(t => t.Item2 + " AS " + aliasNameDelimiter + t.Item3 + aliasNameDelimiter);
                var joinedSelectList = string.Join(listElementsDelimiter, resolvedAliases);
                return joinedSelectList;
            }

            internal string GetFromTablesString()
            {
                var joinedFromTables = string.Join(listElementsDelimiter, this._fromTables);
                return joinedFromTables;
            }

            private IEnumerable<AlfaQueryProperty> GetFilteredClassProperties(AlfaClass aClass)
            {
                if (aClass == null)
                {
                    yield break;
                }
                // The sorted global properties get REFSTR inserted at position 0 last, so the
                // order is REFSTR, then MANDATEMASK when the class has mandates, then the rest.
                AlfaPropertyArray props = new AlfaPropertyArray(aClass.GlobalProperties);
                props.Sort();
                if (aClass.HasMandates)
                {
                    props.Insert(0, aClass.GetProperty("MANDATEMASK"));
                }
                props.Insert(0, aClass.GetProperty("REFSTR"));
                // The column alias prefix is the caption, falling back to the class name, but the
                // current table name replaces both when it differs from the class's own table.
                string aClassAlias = aClass.Caption;
                if (string.IsNullOrEmpty(aClassAlias))
                {
                    aClassAlias = aClass.Name;
                }

                if (this._tableName != aClass.DBTableName)
                {
                    aClassAlias = this._tableName;
                }

                foreach (AlfaProperty p in props)
                {
                    // Each exclusion applies only when filterShowProperties is set; otherwise
                    // every property passes to the CanShowInDbView test.
                    if (this.filterShowProperties && this.excludeReferenceProperties && p.Type == AlfaValueType.Reference)
                    {
                        continue;
                    }

                    if (this.filterShowProperties && this.excludeBooleanProperties && p.Type == AlfaValueType.Boolean)
                    {
                        continue;
                    }

                    if (this.filterShowProperties && this.excludeColorProperties && (p.Name == "Color" || p.Name == "ForeColor"))
                    {
                        continue;
                    }

                    if (this.filterShowProperties && this.excludeIcons && (p.Name == "Icon"))
                    {
                        continue;
                    }

                    if (this.filterShowProperties && this.excludeLastUpdate &&
                        (p.Name == "LAST_UPDATE" || p.Name == "LAST_UPDATE_USER" ||
                         p.Name == "CREATION_DATE" || p.Name == "CREATION_USER"))
                    {
                        continue;
                    }

                    // A fresh query property is built per class property; properties that
                    // CanShowInDbView rejects are skipped rather than reported.
                    AlfaQueryProperty q = new AlfaQueryProperty(aClass.Name, p.Name);
                    q.ClassAlias = aClassAlias;
                    if (!AlfaSqlQuery.CanShowInDbView(this._ms, q))
                    {
                        continue;
                    }
                    yield return q;
                }
            }

            private IEnumerable<Tuple<string, string>> GetPropertyFieldNamesWithAliases(AlfaQueryProperty aShowProp, AlfaClass aClass)
            {
                // Unlike the filtered path, a missing property here is an error thrown during
                // enumeration.
                var aProp = aClass.GetProperty(aShowProp.Name);
                if (aProp == null)
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("The property {0}.{1} does not exist."), aShowProp.ClassName, aShowProp.Name));
                }

                // Every expression is qualified with the table name current at enumeration time.
                var baseDbColumnName = this._tableName + "." + aClass.DBFieldName(aProp);
                if (!aShowProp.Function.IsEmptyOrNull())
                {
                    var function = aShowProp.Function;
                    // Aliases are capped at 30 characters. For function "MAX" the name part gets
                    // 30 - 4 = 26 characters, leaving room for "MAX" and the space.
                    var availableAliasLength = 30 - (function.Length + 1);
                    yield return Tuple.Create(function + "(" + baseDbColumnName + ")" , 
                                              function + " " + aShowProp.GetDefaultShowNameForDbView(this._ms, true, availableAliasLength));
                }
                else
                {
                    string tmpAlias = aShowProp.GetDefaultShowNameForDbView(this._ms, true, 30);
                    yield return Tuple.Create(baseDbColumnName, tmpAlias);

                    // Translatable properties in translated data with instance translation enabled
                    // also get the data-culture column, suffixed with "_" and the culture number.
                    if (this._ms.IsDataTranslated && aProp.IsTranslatable && aClass.EnableInstanceTranslation)
                    {
                        // Cutting the alias to 25 characters leaves five for "_" and a four-digit
                        // culture number, keeping the alias within 30.
                        if (tmpAlias.Length > 25)
                        {
                            tmpAlias = tmpAlias.Substring(0, 25);
                        }
                        yield return Tuple.Create(baseDbColumnName + "_" + this._ms.DataCulture,
                                                  tmpAlias + "_" + this._ms.DataCulture);
                    }

                    if (this._sqlQuery.CheckRichTextProperties() && aClass.GetEffectiveHasRichText(aProp))
                    {
                        // The truncations are cumulative because tmpAlias is reassigned: 25 after
                        // the translated column, then 28, then 23 before the rich text suffixes
                        // are appended.
                        if (tmpAlias.Length > 28)
                        {
                            tmpAlias = tmpAlias.Substring(0, 28);
                        }

                        /// when viewing reports the default culture may change 
                        /// Currently the client can not alter the default, but once 
                        /// the clients have more freedom in switching them the project will break...
                        var rtCol = AlfaTranslationManager.GetDBColNameRTSufix(this._ms.MultiCultureManager.DefaultCulture.BaseCulture,
                                                                               this._ms.MultiCultureManager.DefaultCulture.BaseCulture);
                        yield return Tuple.Create(baseDbColumnName + rtCol,
                                                  tmpAlias + rtCol);

                        if (this._ms.IsDataTranslated && aProp.IsTranslatable && aClass.EnableInstanceTranslation)
                        {
                            if (tmpAlias.Length > 23)
                            {
                                tmpAlias = tmpAlias.Substring(0, 23);
                            }
                            rtCol = AlfaTranslationManager.GetDBColNameRTSufix(this._ms.MultiCultureManager.DefaultCulture.BaseCulture,
                                                                               this._ms.DataCulture);
                            yield return Tuple.Create(baseDbColumnName + rtCol,
                                                      tmpAlias + rtCol);
                        }
                    }
                }
            }

            private IEnumerable<Tuple<AlfaQueryProperty, string, string>> BuildSelectColumnListInfoForShowProps()
            {
                // Non-property show entries such as expressions are skipped and produce no
                // columns.
                foreach (AlfaQueryProperty qp in this._sqlQuery.showProps.Where(q => q.IsProperty))
                {
                    AlfaClass aClass = this._ms.FindClassByName(qp.ClassName);

                    if (aClass == null)
                    {
                        throw new AlfaCoreException(string.Format(Tr.Translate("The class {0} does not exist."), qp.ClassName));
                    }

                    // An explicit class alias on the show property wins over the class table name,
                    // which itself switches to the audit table when the query has an audit time.
                    this._tableName = qp.ClassAlias.HasContent() ? qp.ClassAlias : this._sqlQuery.GetTableName(aClass);
                    var translatedAliases = GetPropertyFieldNamesWithAliases(qp, aClass);
                    foreach (var aliases in translatedAliases)
                    {
                        yield return Tuple.Create(qp, aliases.Item1, aliases.Item2);
                    }
                }
            }

            private IEnumerable<Tuple<AlfaQueryProperty, string, string>> BuildSelectColumnListInfoForFilteredProps()
            {
                // Each class table is recorded for the FROM list and becomes the qualifier for
                // that class's columns before they are yielded.
                foreach (var (cls, tableName) in this._sqlQuery.GetQueryClassesWithTableNamesForDbView())
                {
                    this._fromTables.Add(tableName);
                    this._tableName = tableName;
                    foreach (var qp in this.GetFilteredClassProperties(cls))
                    {
                        var translatedAliases = GetPropertyFieldNamesWithAliases(qp, cls);
                        foreach (var aliases in translatedAliases)
                        {
                            yield return Tuple.Create(qp, aliases.Item1, aliases.Item2);
                        }
                    }
                }
            }
        }
    }
}
