/*
 * Builds a matrix report that links owner objects (rows) to architecture objects (columns), using
 * instances of a configurable connection class as the cells. The columns are headed by class or
 * "class:stereotype" entries. PrepareReportContext builds the column headers first, which fills
 * archClassDict, then the row headers, then a cell query over the connection class. The base
 * report runs that query and passes the result through FilterCellItemsDataSet and
 * HandleCellItemsDataSet. In matrix mode each cell is re-pointed to its architecture object and
 * gets image, icon and color from GetRefImageExDict. With RenderType "DataSet" a category tree is
 * built instead.
 */
using ITPlanSolution;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;

namespace ITPlanSolution
{
    /// <summary>
    /// Driven entirely by the AffectedArchReportDef settings; preparation also overwrites some
    /// definition fields (ColumnRefColumn, RowRefColumn, header and tooltip column names).
    /// </summary>
    public class AffectedArchReport : MatrixDiagramReport
    {
        /// <summary>
        /// Same object given to the base constructor, kept with its concrete type so the
        /// report-specific settings can be read and written.
        /// </summary>
        private AffectedArchReportDef reportDef;        
        /// <summary>
        /// Cell column that receives each architecture object's header key ("Class" or
        /// "Class:Stereotype"); it is set as ColumnRefColumn so each cell lands under the matching
        /// header.
        /// </summary>
        private const string InternalClassColumn = "___ClassName___";
        /// <summary>
        /// Cell column with the architecture object's image text; cell rows are sorted by it.
        /// </summary>
        private const string InternalImageColumn = "___Image___";
        /// <summary>
        /// Reference column holding the connection instance behind a matrix cell or behind a row of
        /// the presentation tree.
        /// </summary>
        private const string InternalArchColumn = "___ArchCon___";
        /// <summary>
        /// Filled only when RenderType is "DataSet"; it is reset to null on every preparation, so
        /// it stays null for other render types.
        /// </summary>
        private AlfaDataSet dsPresentation;
        /// <summary> Architecture classes by class name</summary>
        private Dictionary<string, AlfaClass> archClassDict = new Dictionary<string, AlfaClass>();
        /// <summary>
        /// Counter for the placeholder references of tree category rows; it is reset to 1 on each
        /// preparation, so numbering restarts with every build.
        /// </summary>
        private int dummyId = 1;
        //  Constructor
        public AffectedArchReport(IAlfaContext aCntx, AffectedArchReportDef aDef) : base(aCntx, aDef)
        {
            this.reportDef = aDef;
        }
        /// <summary>
        /// Lets callers read the connection reference from a cell or a presentation row without
        /// knowing the internal column name.
        /// </summary>
        public string GetArchColumn()
        {
            return AffectedArchReport.InternalArchColumn;
        }
        public AlfaDataSet GetPresentationDataSet()
        {
            return this.dsPresentation;
        }
        private void SetPseudoClassSettings()
        {
            // Header items that carry pseudo references are drawn with the configured header item
            // background color.
            this.PseudoClassSettings = new QuanoLix.AlfaClassSettings() { BackColor = this.reportDef.HeaderItemBackColor };
        }
        //  Utilities
        private AlfaReference GetDummyRef()
        {
            // Builds a reference from 0 and the current counter, then advances the counter, so the
            // category rows of one build get the distinct values 1, 2, 3 and so on.
            return new AlfaReference(0, this.dummyId++);
        }
        //  Preparation
        protected override void PrepareReportContext()
        {
            // Order matters here: CreateClassesDataSet must run before anything reads
            // archClassDict, and RowHeaders must exist before AddCellQuery reads the owner
            // references from them.
            this.dummyId = 1;
            this.dsPresentation = null;
            // In single-object mode the report covers only baseRef, so partial definition is
            // turned on and dragging content items is turned off.
            this.PartialDefinitionEnabled = this.reportDef.SingleObject;
            this.CanDragContentItem = !this.reportDef.SingleObject;
            this.SetPseudoClassSettings();
            this.ColHeaders = this.CreateClassesDataSet();
            this.RowHeaders = this.CreateOwnersDataSet();
            // Cells are placed in columns by the header key that HandleCellItemsDataSet writes
            // into the internal class column.
            this.reportDef.ColumnRefColumn = AffectedArchReport.InternalClassColumn;
            // With several owners, the owner property of each cell row selects its matrix row; in
            // single-object mode there is only one row, so no row column is set.
            if (!this.reportDef.SingleObject)
                this.reportDef.RowRefColumn = this.reportDef.OwnerProperty;
            this.AddCellQuery();
        }
        private void AddCellQuery()
        {
            // The single cell query is rebuilt from scratch. No query is left when the connection
            // class, owner property or architecture property is missing, or when there are no
            // owners, so no cells load.
            this.reportDef.CellQueries.Clear();
            if (this.reportDef.ConnectionClass.IsEmptyOrNull() || this.reportDef.OwnerProperty.IsEmptyOrNull() || this.reportDef.ArchitectureProperty.IsEmptyOrNull())
                return;
            AlfaRefArray ownerRefs = new AlfaRefArray();
            if (this.reportDef.SingleObject)
                ownerRefs.Add(this.baseRef);
            else
                ownerRefs = this.RowHeaders.GetRowsReferences();
            if (ownerRefs.Count == 0)
                return;
            // Example: owner property Project with type filter Type/Input gives "(AND Project IN
            // <owner refs> Type = 'Input')". Without both type settings the IN clause is used
            // alone.
            string exp = this.reportDef.OwnerProperty + " IN " + ownerRefs.ToString_AQL();
            if (!this.reportDef.TypeProperty.IsEmptyOrNull() && !this.reportDef.TypeValue.IsEmptyOrNull())
                exp = $"(AND {exp} {this.reportDef.TypeProperty} = '{this.reportDef.TypeValue}')";
            string showProps = "";
            if (!this.reportDef.ShowProps.IsEmptyOrNull())
                showProps = this.reportDef.ShowProps.Replace(",","\r\n");
            // The owner and architecture properties are always shown, because later steps look up
            // those columns by property name.
            string query = $@"
BRIRITOR_QUERY_400
FIND {this.reportDef.ConnectionClass}
WHERE {exp}
SHOW
	{this.reportDef.OwnerProperty}
	{this.reportDef.ArchitectureProperty}
	{showProps}
";
            this.reportDef.CellQueries.Add(new AlfaSearchEntry() { Query = query });
        }
        //  Data
        protected override string PreprocessSearchEntryQuery(AlfaSearchEntry aSearchEntry)
        {
            // Only trims the text; empty and non-empty queries are returned the same way.
            string query = aSearchEntry.Query.Trim();
            if (query.IsEmptyOrNull())
                return query;
            return query;
        }
        protected override void SetMatrixSize(Size aMatrixSize, Size aHeaderSize)
        {
            // Adds nothing to the base sizing.
            base.SetMatrixSize(aMatrixSize, aHeaderSize);
        }
        protected override void FilterCellItemsDataSet(AlfaDataSet ds)
        {
            // Removes connections whose architecture reference is a Project of type Scenario or
            // Baseline. This runs only when the architecture column exists and Project is one of
            // the configured header classes.
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return;
            int archRefColIdx = ds.GetColIndex(this.reportDef.ArchitectureProperty);
            if (archRefColIdx < 0)
                return;
            var projClass = this.Cntx.FindClassByName("Project");
            if (projClass == null)
                return;
            if (!this.archClassDict.ContainsValue(projClass))
                return;
            var sql = new AlfaSql("Project");
            sql.Where = "(OR Type = 'Scenario' Type = 'Baseline')";
            var dsProject = this.cntx.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(dsProject))
                return;
            // Used as a set of the matching project references, giving fast lookups per cell row.
            var dsProjRefDict = new Dictionary<AlfaReference,AlfaReference>();
            foreach (var row in dsProject.Rows)
                dsProjRefDict[row.Reference] = row.Reference;
            // Walks backwards so that RemoveAt does not shift rows that are still waiting to be
            // checked.
            for (int i = ds.Rows.Count - 1; i >= 0; i--)
            {
                var row = ds.Rows[i];
                var archRef = row.GetReference(archRefColIdx);
                if (dsProjRefDict.ContainsKey(archRef))
                    ds.Rows.RemoveAt(i);
           }
        }
        protected override void HandleCellItemsDataSet(AlfaDataSet ds)
        {
            // In DataSet mode the rows are not changed, so their references are still the
            // connection instances that CreatePresentationDataSet copies.
            if (this.reportDef.RenderType == "DataSet")
            {
                CreatePresentationDataSet(ds);
                return;
            }
            if (this.reportDef.ArchitectureProperty.IsEmptyOrNull())
                return;
            // The column layout travels in ds.Tag. Each added column's index is recorded there, so
            // the matrix knows where to read class key, connection, image, icon and color.
            var columnInfo = (ds.Tag as CustomReportColumnInfo);
            string columnName = AffectedArchReport.InternalClassColumn;
            ds.AddColumn(columnName);
            columnInfo.ColumnRefColumn = ds.GetColIndex(columnName);
            columnName = AffectedArchReport.InternalArchColumn;
            ds.AddColumn(columnName, AlfaValueType.Reference);
            columnInfo.RelItemRefColumn = ds.GetColIndex(columnName);
            columnName = AffectedArchReport.InternalImageColumn;
            ds.AddColumn(columnName);
            columnInfo.ImageColumn = ds.GetColIndex(columnName);
            columnName = "___Icon___";
            ds.AddColumn(columnName);
            columnInfo.IconColumn = ds.GetColIndex(columnName);
            columnName = "___BackColor___";
            ds.AddColumn(columnName);
            columnInfo.ColorColumn = ds.GetColIndex(columnName);
            if (!this.reportDef.SingleObject)
                columnInfo.RowRefColumn = ds.GetColIndex(this.reportDef.OwnerProperty);
            int colIdx = ds.GetColIndex(this.reportDef.ArchitectureProperty);
            var refs = ds.GetColumnRefArray(this.reportDef.ArchitectureProperty);
            // One lookup resolves image text, stereotype and icon for all architecture references
            // in the column.
            Dictionary<AlfaReference, AlfaRefImageEx> refImgDict = GetRefImageExDict(refs);
            foreach (var row in ds.Rows)
            {
                var actualRef = row.GetReference(colIdx);
                // The row's own reference (the connection instance) is saved into the internal
                // connection column first. The row then takes the architecture reference, so the
                // cell stands for the architecture object while its connection stays reachable.
                row[columnInfo.RelItemRefColumn].Set(row.Reference);
                row.Reference = actualRef;
                AlfaRefImageEx refImg;
                if (refImgDict.TryGetValue(actualRef, out refImg))
                {
                    string className = this.Cntx.GetClassName(actualRef.ClassId);
                    // Example: an Application object with stereotype Service gives
                    // "Application:Service". That key is used when it is a header, otherwise plain
                    // "Application". If neither is a header, the class column stays unset.
                    string stereotype = !refImg.Stereotype.IsEmptyOrNull() ? className + ":"+refImg.Stereotype : className;
                    if (this.archClassDict.ContainsKey(stereotype))
                        row[columnInfo.ColumnRefColumn].Set(stereotype);
                    else if (this.archClassDict.ContainsKey(className))
                        row[columnInfo.ColumnRefColumn].Set(className);
                    row[columnInfo.ImageColumn].Set(refImg.Image);
                    // icon and background
                    string icon = refImg.Icon;
                    // When the object has no Icon value, it falls back to the solution's picture
                    // for the class or class:stereotype key.
                    if (icon.IsEmptyOrNull())
                        icon = this.Cntx.ModelSource.Solution.GetClassPic(stereotype);
                    row[columnInfo.IconColumn].Set(icon);
                    var backColor = this.Cntx.ModelSource.Solution.GetClassBackgroundColor(stereotype);
                    // The background color is stored as HTML color text, because the column is a
                    // plain string column.
                    row[columnInfo.ColorColumn].Set(ColorTranslator.ToHtml(backColor));
                }
            }
            // Clearing the sort columns first makes the image column the only sort key.
            ds.SortColumns.Clear();
            ds.SortColumns.Add(AffectedArchReport.InternalImageColumn);
            ds.Sort();
        }
        private void CreatePresentationDataSet(AlfaDataSet ds)
        {
            // Without the connection class or the architecture property, dsPresentation stays
            // null.
            if (this.reportDef.ConnectionClass.IsEmptyOrNull())
                return;
            if (this.reportDef.ArchitectureProperty.IsEmptyOrNull())
                return;
            var connCls = this.Cntx.FindClassByName(this.reportDef.ConnectionClass);
            if (connCls == null)
                return;
            // Maps each architecture reference to the indexes of the connection rows that point to
            // it.
            Hashtable connRefHT = ds.CreateHashTableForColumn(this.reportDef.ArchitectureProperty);
            var pds = this.Cntx.CreateDataSet();
            // Tree keyed by row id with two levels: one category row per class or stereotype
            // caption, and one sub-row per architecture object.
            pds.IsTree = true;
            pds.TreeInfoType = DSTreeInfoType.RowId;
            pds.AddColumn("Name");
            pds.AddColumn(AffectedArchReport.InternalArchColumn, AlfaValueType.Reference);
            pds.Info = new AlfaDataSetInfo() { FixedColCount = 1, TreeLevel = 2 };
            pds.Info.CreateColInfo(SolTr.Translate("Name"), pds.GetColIndex("Name"), 50);
            AlfaDataSetRowInfo catInfo = DSStyle.GetCategoryInfo(pds);
            int archRefColIndex = pds.GetColIndex(AffectedArchReport.InternalArchColumn);
            string connClsCaption = AlfaCore.Tr.TranslateMM(connCls.Caption);
            AlfaStrArray showCols = AlfaStrArray.FromCommaString(this.reportDef.ShowProps);
            // add properties columns
            for (int i = 0; i < showCols.Count; i++)
            {
                // Extra columns are added only for ShowProps names that the connection class
                // really has. Each header is the connection class caption followed by the property
                // caption.
                var prop = connCls.GetProperty(showCols[i]);
                if (prop != null)
                {
                    pds.AddColumn(showCols[i], prop.Type);
                    pds.Info.CreateColInfo(connClsCaption + " " + this.Cntx.GetPropertyCaption(connCls, prop, true),
                        pds.GetColIndex(showCols[i]), 20);
                }
            }
            var classStructure = GetClassStructure(ds);
            AlfaStrArray captions = classStructure.Item1;
            Dictionary<string, List<AlfaRefImageEx>> sortedDict = classStructure.Item2;
            // Categories appear in alphabetical order of their translated captions.
            captions.Sort();
            for (int i = 0; i < captions.Count; i++)
            {
                var category = captions[i];
                // The category row stands for no model object, so it gets a placeholder reference.
                // It is added before its contents are checked, so a category whose class cannot be
                // resolved keeps a row without a name.
                AlfaDataSetRow catRow = pds.AddEmptyRow(this.GetDummyRef());
                catRow.RowInfo = catInfo;
                List<AlfaRefImageEx> categoryRefs;
                if (sortedDict.TryGetValue(category, out categoryRefs))
                {
                    if (categoryRefs.Count == 0)
                        continue;
                    // Objects inside a category are ordered by their image text.
                    categoryRefs.Sort(delegate (AlfaRefImageEx c1, AlfaRefImageEx c2) { return c1.Image.CompareTo(c2.Image); });
                    var refClass = this.Cntx.ModelSource.FindClassById(categoryRefs[0].Reference.ClassId);
                    if (refClass == null)
                        continue;
                    pds.PutValue(pds.Count - 1, "Name", category);
                    for (int j = 0; j < categoryRefs.Count; j++)
                    {
                        var refExt = categoryRefs[j];
                        AlfaDataSetRow row;
                        if (catRow != null)
                            row = catRow.CreateSubRow(); 
                        else
                            row = pds.AddEmptyRow();
                        AlfaReference refRef = refExt.Reference;
                        row.Reference = refRef;
                        string refClassName = this.Cntx.GetClassName(refRef);
                        // For the three business support classes, the displayed name comes from
                        // AffectedArchManager instead of the image text.
                        if (refClassName.Equals("StrategicBusinessSupport") || refClassName.Equals("TacticalBusinessSupport") || refClassName.Equals("BusinessSupport"))
                        {
                            string bshTitle = AffectedArchManager.GetBusinessSupportImage(Cntx, refRef);
                            row[pds.GetColIndex("Name")].Set(bshTitle);
                        }
                        else
                            row[pds.GetColIndex("Name")].Set(refExt.Image);
                        row.Category = "SEMOBJ"; 
                        // When an object has several connections, only the first matching
                        // connection row supplies the connection reference and the ShowProps
                        // values.
                        AlfaIntArray rows = (AlfaIntArray)connRefHT[refExt.Reference];
                        if (rows != null)
                        {
                            // The rows of ds still reference connection instances at this point,
                            // since HandleCellItemsDataSet returns before its swap in DataSet
                            // mode.
                            row[archRefColIndex].Set(ds[rows[0]].Reference);
                            for (int k = 0; k < showCols.Count; k++)
                            {
                                int showColIdx = pds.GetColIndex(showCols[k]);
                                if (showColIdx < 0)
                                    continue;
                                var val = ds.GetValue(rows[0], showCols[k]);
                                row[showColIdx].Set(val);
                            }
                        }
                    }
                }
            }
            pds.ExpandAllRows();
            // Stored for GetPresentationDataSet only after the tree is complete and expanded.
            this.dsPresentation = pds;
        }
        private (AlfaStrArray, Dictionary<string, List<AlfaRefImageEx>>) GetClassStructure(AlfaDataSet ds)
        {
            // Groups the resolved architecture objects by the translated caption of their class or
            // stereotype. The caption list keeps first-seen order; the caller sorts it.
            int colIdx = ds.GetColIndex(this.reportDef.ArchitectureProperty);
            var refs = ds.GetColumnRefArray(this.reportDef.ArchitectureProperty);
            Dictionary<AlfaReference, AlfaRefImageEx> refImgDict = GetRefImageExDict(refs);
            AlfaStrArray captions = new AlfaStrArray();
            Dictionary<string, List<AlfaRefImageEx>> sortedDict = new Dictionary<string, List<AlfaRefImageEx>>();
            foreach (var actRef in refImgDict.Keys)
            {
                AlfaRefImageEx refInfo = refImgDict[actRef];
                string group = GetClassStereotypeCaption(refInfo);
                group = AlfaCore.Tr.TranslateMM(group);
                List<AlfaRefImageEx> refSet;
                // The first object with a new caption creates the group and records the caption,
                // so each caption appears once in the list.
                if (!sortedDict.TryGetValue(group, out refSet))
                {
                    captions.Add(group);
                    refSet = new List<AlfaRefImageEx>();
                    sortedDict.Add(group, refSet);
                }
                refSet.Add(refInfo);
            }
            return (captions, sortedDict);
        }
        private string GetClassStereotypeCaption(AlfaRefImageEx aRefImage)
        {
            // Returns the class caption, replaced by the stereotype caption when the object's
            // stereotype is found with a non-empty caption. An unresolved class id yields
            // "Unknown", so all such objects share one group.
            AlfaClass cls = this.Cntx.FindClassById(aRefImage.Reference.ClassId);
            if (cls == null)
                return "Unknown";
            string caption = cls.Caption;
            if (cls.HasStereotypes)
            {
                string stereotype = aRefImage.Stereotype;
                if (!stereotype.IsEmptyOrNull())
                {
                    var ster = cls.Stereotypes.Find(stereotype);
                    if (ster != null && !ster.Caption.IsEmptyOrNull())
                        caption = ster.Caption;
                }
            }
            return caption;
        }
        protected override void CreateContentCellItems()
        {
            // Adds no behavior of its own.
            base.CreateContentCellItems();
        }
        //  Headers
        private AlfaDataSet CreateOwnersDataSet()
        {
            // In single-object mode the matrix has no owner rows, so an empty data set is
            // returned.
            if (this.reportDef.SingleObject)
                return this.Cntx.CreateDataSet();
            AlfaDataSet ds = null;
            // The same collection is passed to every row query's GetDataSet call.
            NameValueCollection keyValue = new NameValueCollection();
            foreach (AlfaSearchEntry serarchEntry in this.reportDef.RowQueries)
            {
                AlfaDataSet oneDs = GetDataSet(serarchEntry, keyValue);
                // The first query's result becomes the base even if it is empty; later results are
                // appended only when they have rows.
                if (ds == null)
                    ds = oneDs;
                else if (!AlfaDataSet.IsNullOrEmpty(oneDs))
                    ds.AddDataSet(oneDs);
            }
            SetColumnInfoToDataSet(ds);
            return ds;
        }
        private AlfaDataSet CreateClassesDataSet()
        {
            // archClassDict is cleared first so that headers from an earlier build do not remain.
            this.archClassDict.Clear();
            var ds = this.Cntx.CreateDataSet();
            if (this.reportDef.ArchitectureClasses.IsEmptyOrNull())
                return ds;
            string headerImageColumn = "__HeaderImage__";
            // The column names are written into the definition so that the base report reads the
            // header image, value and tooltip from these columns.
            this.reportDef.HeaderImageColumn = headerImageColumn;
            string headerValueColumn = "__HeaderValue__";
            this.reportDef.HeaderValueColumn = headerValueColumn;
            bool removeTooltipColumn = false;
            string tooltipColumn = this.reportDef.TooltipColumn;
            // Without a configured tooltip column, a temporary one is used while column info is
            // set, and the definition's setting is cleared again afterwards.
            if (String.IsNullOrEmpty(tooltipColumn))
            {
                tooltipColumn = "__Tooltip__";
                this.reportDef.TooltipColumn = tooltipColumn;
                removeTooltipColumn = true;
            }
            ds = this.Cntx.CreateDataSet();
            ds.AddColumn(headerImageColumn);
            ds.AddColumn(headerValueColumn);
            ds.AddColumn(tooltipColumn);
            foreach (string archClassName in AlfaStrArray.FromCommaString(this.reportDef.ArchitectureClasses))
            {
                string stereotype = "";
                // An entry may be "Class" or "Class:Stereotype"; the parser returns the class part
                // and fills stereotype.
                string className = AlfaClass.ParseClassName(archClassName, ref stereotype);
                var cls = this.Cntx.FindClassByName(className);
                // An entry naming an unknown class, or a stereotype the class does not have, gets
                // no header column.
                if(cls == null)
                    continue;
                string archClassName2 = archClassName;
                string caption, hint;
                if (stereotype.IsEmptyOrNull())
                {
                    caption = cls.Caption;
                    hint = cls.Hint;
                }
                else
                {
                    if (!cls.HasStereotypes)
                        continue;
                    var stereotypeObj = cls.Stereotypes.Find(stereotype);
                    if (stereotypeObj == null)
                        continue;
                    caption = stereotypeObj.Caption;
                    hint = stereotypeObj.Description;
                }
                AlfaDataSetRow row = ds.AddEmptyRow();
                // Header rows stand for classes rather than instances, so they take pseudo
                // references.
                row.Reference = GetNextPseudoRef();
                row[0].Set(AlfaCore.Tr.TranslateMM(caption)); // header image
                // The raw entry text is both the header value and the archClassDict key. It has to
                // equal the key HandleCellItemsDataSet composes, such as "Application:Service".
                row[1].Set(archClassName2);
                row[2].Set(AlfaCore.Tr.TranslateMM(hint));
                this.archClassDict[archClassName2] = cls;
            }
            SetColumnInfoToDataSet(ds);
            if (removeTooltipColumn) {
                this.reportDef.TooltipColumn = "";
            }
            // Headers are sorted by translated caption only when ClassesSorting is on; otherwise
            // they keep the configured order.
            if (this.reportDef.ClassesSorting) {
                ds.SortColumns.Add(headerImageColumn);
                ds.Sort();
            }                        
            return ds;
        }
        /// <summary>
        /// Creates dictionary with keys ref and values and AlfaRefImageEx container
        /// </summary>
        /// <param name="refs">Array  of unique references</param>
        /// <returns>Dictionary [Ref, RefImageEx]</returns>
        protected Dictionary<AlfaReference,AlfaRefImageEx> GetRefImageExDict(AlfaRefArray refs)
        {
            Dictionary<AlfaReference, AlfaRefImageEx> refImgExDict = new Dictionary<AlfaReference, AlfaRefImageEx>();
            AlfaRefArray workRefs = new AlfaRefArray(refs);
            AlfaModelSource ms = this.Cntx.ModelSource;
            // Each pass works on the class id returned by SortReferencesByClass and the references
            // it collected into refs2 for that class.
            while (workRefs.Count > 0)
            {
                AlfaRefArray refs2 = new AlfaRefArray();
                int classId = ms.SortReferencesByClass(workRefs, refs2);
                AlfaClass cls = this.Cntx.ModelSource.FindClassById(classId);
                if (cls == null) continue;
                // Icon values are read only for classes that define an Icon property.
                bool hasIconProp = cls.GetProperty("Icon")!=null; 
                Dictionary<string, AlfaRefArray> clsStereotype2RefsDict = new Dictionary<string, AlfaRefArray>();          
                // References are grouped by "Class" or "Class:Stereotype" because image properties
                // can be configured per stereotype. Classes without stereotypes or without a table
                // put all their references under the class name.
                if (cls.HasStereotypes == false || cls.HasTable == false)
                { //If class do not have stereotypes or table, use class name as parameter 
                    clsStereotype2RefsDict[cls.Name] = refs2;
                }else
                {
                    var nonMemoryRefs = new AlfaRefArray();
                    for (int i = 0; i < refs2.Count; i++)
                    {
                        var refv = refs2[i];
                        AlfaInstance inst = null;
                        if (inst == null)
                            inst = ms.FindInstanceInMemory(refv);
                        if (inst != null)
                        {
                            string className = cls.Name;
                            AlfaValue stereotype = inst.GetValue("Stereotype");
                            if (!AlfaValue.IsNullOrEmpty(stereotype))
                                className = cls.Name + ":" + stereotype.ToString();
                            else
                                className = cls.Name;
                            AlfaRefArray refa;
                            if (!clsStereotype2RefsDict.TryGetValue(className, out refa))
                            {
                                refa = new AlfaRefArray();
                                clsStereotype2RefsDict.Add(className, refa);
                            }
                            refa.Add(refv);
                        }
                        else
                            nonMemoryRefs.Add(refv);
                    }
                    if (nonMemoryRefs.Count > 0 )
                    {
                        // For references not found in memory, only the Stereotype column is read,
                        // to build their keys.
                        AlfaSelectSql selectSql = new AlfaSelectSql(cls.Name, nonMemoryRefs, "Stereotype", "");
                        AlfaDataSet clsds = ms.GetDataSet(selectSql);
                            for (int i = 0; i < clsds.Count; i++)
                        {
                            var refv = clsds[i].Reference;
                            string className = ms.GetClassAndStereotypeName(refv, clsds[i].Stereotype);
                            AlfaRefArray refa;
                            if (!clsStereotype2RefsDict.TryGetValue(className, out refa))
                            {
                                refa = new AlfaRefArray();
                                clsStereotype2RefsDict.Add(className, refa);
                            }
                            refa.Add(refv);
                        }
                    }
                }
                // Keys that resolve to the same image property list are merged, so each list is
                // queried once per class.
                Dictionary<string, AlfaRefArray> imgProps2RefsDict = new Dictionary<string, AlfaRefArray>();
                foreach (var entry in clsStereotype2RefsDict)
                {
                    string className = entry.Key;
                    AlfaRefArray refsInClass = entry.Value;
                    string imgProp = "";
                    AlfaClassSettings cs;
                    // Image properties are looked up in turn: solution settings for the exact key,
                    // then view manager defaults for the class, then the class default image
                    // property.
                    cs = ms.Solution.GetClassSettings(className, false);
                    if (cs != null && cs.ImageProperties != "")
                        imgProp = cs.ImageProperties;
                    if (imgProp == "")
                    {
                        cs = ms.ViewManager.GetDefaultClassSettings(cls.Name);
                        if (cs != null && cs.ImageProperties != "")
                            imgProp = cs.ImageProperties;
                    }
                    if (imgProp == "")
                        imgProp = cls.GetDefaultImageProperty();
                    AlfaRefArray refArr;
                    if (!imgProps2RefsDict.TryGetValue(imgProp, out refArr))
                    {
                        refArr = new AlfaRefArray();
                        imgProps2RefsDict.Add(imgProp, refArr);
                    }
                    refArr.Add(refsInClass);
                }
                foreach (var stereoEnry in imgProps2RefsDict)
                {
                    string key = stereoEnry.Key;
                    AlfaRefArray refs3 = stereoEnry.Value;
                    AlfaStrArray imageCols = new AlfaStrArray(key, ',');
                    bool selectSimple = true;
                    // The simple select is used only when every image property exists on the class
                    // and none is a reference array; otherwise the generic data set call is used.
                    for (int i = 0; i < imageCols.Count; i++)
                    { //если има масиви, не може да селектираме най-простия начин
                        var prop = cls.GetProperty(imageCols[i]);
                        if (prop == null || prop.Type == AlfaValueType.ReferenceArray)
                        {
                            selectSimple = false;
                            break;
                        }
                    }
                    if (hasIconProp)
                        imageCols.Adjoin("Icon");
                    AlfaDataSet outDS = null;
                    if (selectSimple == false)
                        outDS = ms.GetDataSet(refs3, imageCols.ToCommaString(), "");
                    else
                    {
                        AlfaSelectSql selectSql = new AlfaSelectSql(cls.Name, refs3, imageCols.ToCommaString(), "");
                        outDS = ms.GetDataSet(selectSql);
                    }
                    List<int> colIndexes = new List<int>(outDS.GetColIndexes(key).Cast<int>());
                    var iconIndex = outDS.GetColIndex("Icon");
                    for (int i = 0; i < outDS.Count; i++)
                    {
                        // Builds the image text from the image columns, passing a single space as
                        // the separator.
                        string img = outDS[i].GetRefImage(new AlfaIntArray(colIndexes), " ", false).Image;
                        AlfaRefImageEx refImgEx = new AlfaRefImageEx(outDS[i].Reference, img);
                        refImgEx.Stereotype = "";
                        // The row's stereotype index becomes a stereotype name only when it lies
                        // inside the class's stereotype list; otherwise the name stays empty.
                        if (outDS[i].Stereotype >= 0 && cls.HasStereotypes && outDS[i].Stereotype < cls.Stereotypes.Count)
                            refImgEx.Stereotype = cls.Stereotypes[outDS[i].Stereotype].Name;
                        // A reference met more than once keeps the last entry written.
                        refImgExDict[outDS[i].Reference] = refImgEx;
                        if (iconIndex != -1)
                            refImgEx.Icon = outDS[i].GetString(iconIndex, true);
                    }
                }

            }
            return refImgExDict;
        }
        public int CreateConnections(AlfaReference anOwnerRef, AlfaRefArray archRefs)
        {
            // The type filter and the type value are applied only when both TypeProperty and
            // TypeValue are set.
            bool addType = !this.reportDef.TypeProperty.IsEmptyOrNull() && !this.reportDef.TypeValue.IsEmptyOrNull();
            AlfaSql selectSql = new AlfaSql(this.reportDef.ConnectionClass, this.reportDef.ArchitectureProperty);
            selectSql.Where = this.reportDef.OwnerProperty + " = " + anOwnerRef.ToSqlString();
            if(addType)
                selectSql.Where = $"(AND {this.reportDef.TypeProperty} = '{this.reportDef.TypeValue}' {selectSql.Where})";
            // Architecture references already connected to this owner, under the same type filter.
            AlfaRefArray sysRefs = this.Cntx.GetDataSet(selectSql).GetColumnRefArray(this.reportDef.ArchitectureProperty);
            // Only the references that Difference leaves against the existing connections are
            // created. When none remain, nothing is written and 0 is returned.
            AlfaRefArray remArchRefs = archRefs.Difference(sysRefs);
            if (remArchRefs.Count == 0) return 0;
            foreach (AlfaReference anArchRef in remArchRefs)
            {
                // Each new connection gets both relations and, with a type filter, the type value,
                // so it matches the cell query and later calls.
                AlfaInstance inst = this.Cntx.CreateInstance(this.reportDef.ConnectionClass);
                this.Cntx.AddRelation(inst.Reference, this.reportDef.OwnerProperty, anOwnerRef);
                this.Cntx.AddRelation(inst.Reference, this.reportDef.ArchitectureProperty, anArchRef);
                if(addType)
                    inst.PutValue(this.reportDef.TypeProperty, this.reportDef.TypeValue);
            }
            return remArchRefs.Count;
        }
        public int AddAllDemandElements(AlfaReference anOwnerRef)
        {
            // Works only for Project owners; for any other class it returns 0 without changes.
            if (this.Cntx.GetClassName(anOwnerRef) != "Project")
                return 0;
            // Joins each demand to its DemandArch rows and collects the objects of the demands
            // assigned to this project.
            var sql = new AlfaSql("Demand", "Demand.Name,DemandArch.Object");
            sql.Join = "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR";
            sql.Where = "Demand.AssignedToProject CONTAINS " + anOwnerRef.ToSqlString();
            
            AlfaRefArray demandArchRefs = this.Cntx.GetDataSet(sql).GetColumnRefArray("DemandArch.Object");
            // Duplicates are removed because several demands may point to the same object.
            demandArchRefs.RemoveDuplications();
            return CreateConnections(anOwnerRef, demandArchRefs);
        }
        public int AddAllParentElements(AlfaReference anOwnerRef)
        {
            // Only a Project that has a Parent can inherit elements; otherwise 0 is returned.
            if (this.Cntx.GetClassName(anOwnerRef) != "Project")
                return 0;
            var parRef = this.Cntx.GetRefValue(anOwnerRef, "Parent");
            if (parRef.IsEmpty)
                return 0;
            var sql = new AlfaSql("ProjectArch", "ProjectArch.Object");
            sql.SetVersion5();
            // Takes only the ProjectArch objects of type Input on the parent project.
            sql.Where = @"(AND ProjectArch.Type = 'Input' " + "ProjectArch.Project CONTAINS " + parRef.ToSqlString()+")";
            AlfaRefArray demandArchRefs = this.Cntx.GetDataSet(sql).GetColumnRefArray("ProjectArch.Object");
            demandArchRefs.RemoveDuplications();
            return CreateConnections(anOwnerRef, demandArchRefs);
        }
        public void RemoveAllAissignedElements(AlfaReference anOwnerRef)
        {
            // Deletes every connection of the owner. When a type filter is set, the deletion is
            // limited to that type, so connections of other types stay.
            bool addType = !this.reportDef.TypeProperty.IsEmptyOrNull() && !this.reportDef.TypeValue.IsEmptyOrNull();
            var sql = new AlfaDeleteSql(this.reportDef.ConnectionClass);
            sql.Where = this.reportDef.OwnerProperty + " = " + anOwnerRef.ToSqlString();
            if (addType)
                sql.Where = $"(AND {this.reportDef.TypeProperty} = '{this.reportDef.TypeValue}' {sql.Where})";
            // Runs as one delete command on the model source rather than removing instances one by
            // one.
            this.Cntx.ModelSource.ExecuteCommandSql(sql);
        }
    }
}
