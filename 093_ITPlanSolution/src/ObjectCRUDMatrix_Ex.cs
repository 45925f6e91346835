/*
 * Builds a CRUD matrix for a presentation object by crossing business data with the applications
 * and components that use it, and with the business services they provide. OnGetData drives the
 * flow. ReadData picks the objects, data and services that match the class of the base reference,
 * and fills dataUsageHash with one usage code per object and data pair. SetAdjustment then
 * snapshots these sets and removes excluded rows, and CreateDataSetXY or CreateDataSetYX lays the
 * codes out in one orientation. serviceHash holds row indices into dsServices, so dsServices must
 * keep the order it had when the hash was built. OnBeforeEdit passes the unfiltered sets through
 * Globals, and OnBeforeNavigate builds a create/delete validation summary for the Validate action.
 */
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using PrideRen;
using MibeNor;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
    /// Class that represent a CRUD matrix composed by analysis of Application Lifecular Mgmt (ALM) model 
    /// 
    /// - Business Data / Application (Component)
    /// Defines the create(C), read(R), update(U) and/or delete(D) usage for business data owned by applications (vertical axis) 
    /// and components (horizontal axis).
    /// In case that the business data belongs to a business object ('BusinessData'.'Type'), then the business object is represented and 
    /// the applications and/or components as fourth level.
    /// In case that the business data is single ('BusinessData'.'Type' is empty), then the business data is represented and 
    /// the applications and/or components as third level. 
    /// 
    /// - Business Services / Application (Component)
    /// Defines the create(C), read(R), update(U) and/or delete(D) usage for business data owned by applications (vertical axis) 
    /// that are related to business services performed by applications and/or components (horizontal axis).
    /// 
    /// - Business Data (Column) / Business Services/ Application (Component)
    /// Defines the create(C), read(R), update(U) and/or delete(D) usage for business data owned by applications and/or components (vertical axis) 
    /// and business data that are CRUD by business services performed by applications and/or components (horizontal axis).
    /// 
    /// Additionally, processing(P), input(I) and output(O) is shown.
    /// </summary>
    /// <remarks>
    /// The topology of this presentation analysis is horizontal without aggregated columns.
    /// The result dataset is the direct cross evaluation, without aggregation, of the CRUD matrix. 
    /// </remarks>
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class ObjectCRUDMatrix_Ex : AlfaExecutable
    {

        /// <summary>
        /// Applications and components on the object axis. ReadObjects builds them from the
        /// references collected in ReadData, and SetAdjustment then reduces them.
        /// </summary>
        protected AlfaDataSet dsObjects = null;
        /// <summary>
        /// One row per business data, each with a display Name from ReadBusinessData. Its row order
        /// fixes the order of the data columns in the XY layout and of the data rows in the YX
        /// layout.
        /// </summary>
        protected AlfaDataSet dsData = null;
        /// <summary>
        /// Business services sorted by Name, or null when no services were read. serviceHash stores
        /// indices into this set, so its row order must not change after the hash is built.
        /// </summary>
        protected AlfaDataSet dsServices = null;
        /// <summary>
        /// Read again from the context instance's SwapAxises flag on every OnGetData. False lays
        /// objects out as rows and data as columns; true lays data out as rows and objects with
        /// their services as columns.
        /// </summary>
        protected bool bSwapAxises = false;
        /// <summary>
        /// When false, ReadData skips the service queries for every class except BusinessFunction,
        /// whose path reads services either way.
        /// </summary>
        protected bool bShowServices = false;

        /// <summary>
        /// Maps a provider reference to an AlfaIntArray of dsServices row indices, one for each
        /// service that provider offers. Whether this hash is empty decides whether the layouts
        /// build a flat table or a tree with grouped headers.
        /// </summary>
        protected Hashtable serviceHash = new Hashtable();
        /// <summary>
        /// Keyed by "object_data" reference strings, with the usage code from CreateDataUsageHash
        /// as the value. Both layouts rebuild the same key from their row and column references, so
        /// a cell stays blank when no usage row exists for that pair.
        /// </summary>
        protected Hashtable dataUsageHash = new Hashtable();

        /// <summary>
        /// Object state filter with its single quotes already doubled, so it can sit inside the
        /// quoted SQL literals in ReadData and ReadObjects. Null or empty means no state filter is
        /// applied.
        /// </summary>
        protected string objState = "";

        /// <summary>
        /// Temporary CntxCRUDMatrix instance, created on the first OnBeforeEdit and reused for
        /// every later edit by this handler.
        /// </summary>
        protected AlfaInstance tmpInst;

        /// <summary>
        /// Copies of dsObjects and dsData taken in SetAdjustment before excluded rows are removed.
        /// OnBeforeEdit publishes these copies so that excluded entries can be written back.
        /// </summary>
        protected AlfaDataSet dsObjectsOriginal;
        protected AlfaDataSet dsDataOriginal;
        /// <summary>
        /// References hidden from the data axis. ReadData does not clear this list, so exclusions
        /// added through the property stay in force on each later OnGetData of this handler.
        /// </summary>
        protected AlfaRefArray excludedData = new AlfaRefArray();
        public AlfaRefArray ExcludedData { get { return excludedData; } }
        /// <summary>
        /// Works like excludedData, but for the application and component axis.
        /// </summary>
        protected AlfaRefArray excludedObjects = new AlfaRefArray();
        public AlfaRefArray ExcludedObjects { get { return excludedObjects; } }

        protected Color errorColor = Color.FromArgb(232, 66, 36);
        protected Color warningColor = Color.Yellow;

        public ObjectCRUDMatrix_Ex()
        {
        }

        /// <summary>
        /// Handler for the presentation's data request. It reads the ShowServices, SwapAxises and
        /// ObjectState settings from the context instance, reloads the model data, applies the
        /// exclusions and assigns the finished matrix. The AdjustContent and Validate buttons are
        /// enabled only when both objects and data were found. Any exception, including the one for
        /// an empty context reference, is stored in the presentation's ErrorState instead of
        /// propagating to the caller.
        /// </summary>
        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // The data set is cleared first, so an early return or an exception never leaves the
            // matrix from a previous call in place.
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                // Checks that the context CRUDMatrix instance is defined.
                if (((AlfaPresentationObject)anObject).ContextReference.IsEmpty)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Context instance is empty"));
                }

                // Reads the parameter that defines if services have to be evaluated too.
                bShowServices = Cntx.GetBoolValue(((AlfaPresentationObject)anObject).ContextReference, "ShowServices");

                // Defines the axises for the intercepted data and objects.
                bSwapAxises = Cntx.GetBoolValue(((AlfaPresentationObject)anObject).ContextReference, "SwapAxises");

                // Defines filter for object state.
                objState = Cntx.GetStrValue(((AlfaPresentationObject)anObject).ContextReference, "ObjectState", false)?.Replace("'", "''");

                // Reads data from the model based on the class name.
                ReadData(anObject);

                // On every path that finds nothing, ReadData returns with dsObjects or dsData
                // still null, so this single check covers them all; no matrix is assigned in that
                // case.
                if (AlfaDataSet.IsNullOrEmpty(dsObjects) || AlfaDataSet.IsNullOrEmpty(dsData))
                {
                    ((AlfaPresentationObject)anObject).EnableButton("AdjustContent", false);
                    ((AlfaPresentationObject)anObject).EnableButton("Validate", false);
                    return;
                } 
                else
                {
                    ((AlfaPresentationObject)anObject).EnableButton("AdjustContent", true);
                    ((AlfaPresentationObject)anObject).EnableButton("Validate", true);
                }

                // Removes the excluded entities.
                SetAdjustment(anObject);

                // Creates the matrix on the chosen axises based on the intercepted mutually interrelated data, objects and services.
                if (!bSwapAxises)
                {
                    ((PageableDataSetBasedPO)anObject).DataSet = CreateDataSetXY();
                }
                else
                {
                    ((PageableDataSetBasedPO)anObject).DataSet = CreateDataSetYX();
                }

                ((AlfaPresentationObject)anObject).RunTimeSettings.Clear();
            }
            catch (Exception e)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Lays objects down and data across. The columns are "__Name" followed by one column per
        /// dsData row, in dsData order. There is one row per object and, when services exist, one
        /// child row per service that object provides. Example: data A and B give the columns
        /// __Name, A, B; an application providing one service gets a row and one child row, and
        /// SetRowDataUsageXY fills each of them.
        /// </summary>
        protected AlfaDataSet CreateDataSetXY()
        {
            AlfaStrArray strs = new AlfaStrArray();
            string firstLevelName = SolTr.Translate("Applications(Components)");
            // When services may appear as child rows, the caption of the first column names both
            // levels.
            if (bShowServices)
            {
                firstLevelName += "/" + SolTr.Translate("Business Services");
            }
            strs.Add("__Name");
            for (int i = 0; i < dsData.Count; i++)
            {
                // Column names are the data display names. SetRowDataUsageXY relies on column i +
                // 1 belonging to dsData row i.
                strs.Add(dsData.GetString(i, "Name"));
            }
            // The column list is passed as one comma-joined string, and the sort list is left
            // empty.
            AlfaDataSet ds = Cntx.CreateDataSet(strs.ToCommaString(), "");
            int nameIdx = ds.GetColIndex("__Name");
            for (int g = 0; g < dsObjects.Count; g++)
            {
                AlfaReference refA = dsObjects[g].Reference;
                AlfaDataSetRow row = ds.AddEmptyRow();
                // The row reference is the object reference that SetRowDataUsageXY uses as the
                // first half of each usage key.
                row.Reference = refA;
                string name = dsObjects.GetString(g, "Name");
                row[nameIdx].Set(name);
                // В колонка от данните задай създаване, четене, коригиране и изтриване.
                SetRowDataUsageXY(ds, row);
                // След това за всяка услуга си направи колонка.
                if (serviceHash.Count > 0)
                {
                    // An object that provides no services has no entry in the hash and gets no
                    // child rows.
                    AlfaIntArray services = (AlfaIntArray)serviceHash[refA];
                    if (services != null)
                    {
                        for (int i = 0; i < services.Count; i++)
                        {
                            int service = services[i];
                            name = dsServices.GetString(service, "Name");
                            AlfaDataSetRow subRow = row.CreateSubRow();
                            // The child row carries the service reference, so its cells show the
                            // service's own usage of each data, not its provider's usage.
                            subRow.Reference = dsServices[service].Reference;
                            subRow[nameIdx].Set(name);
                            // В колонка от данните отгоре задай създаване, четене, коригиране и изтриване.
                            SetRowDataUsageXY(ds, subRow);
                        }
                    }
                }
            }

            ds.SortColumns.Set(ds.Columns);
            // Създай Info и колоната от обектите.
            ds.Info = new AlfaDataSetInfo();
            ds.Info.ShowRowNumbers = false;
            // Only the name column is fixed; the data columns after it scroll.
            ds.Info.FixedColCount = 1;
            if (serviceHash.Count > 0)
            {
                // The result becomes a two-level tree only when services exist, and all rows are
                // expanded so the service rows are shown at once.
                ds.IsTree = true;
                ds.Info.TreeLevel = 2;
                ds.ExpandAllRows();
            }
            // Започни описанието на колоните в Info. За всяка колона създай колона в ColInfo
            AlfaDataSetColInfo infoCol = ds.Info.CreateColInfo(firstLevelName, 0, 40, true);
            // Every data column gets width 30; the name column header, created just above, gets
            // width 40.
            for (int i = 1; i < ds.Columns.Count; i++)
            {
                ds.Info.CreateColInfo(ds.Columns[i], i, 30, true);
            }

            // Marks __Name as the column that shows the tree structure.
            ds.SetTreeColumns("__Name");
            return ds;
        }

        /// <summary>
        /// Lays data down and objects with their services across. There is one column per object,
        /// followed directly by one column per service it provides, and one row per dsData entry.
        /// cols holds the reference of each value column in the same order as the column names, so
        /// column nameIdx + i + 1 belongs to cols[i]. Example: application X with services S1 and
        /// S2, followed by component Y, gives the columns __Name, X, S1, S2, Y.
        /// </summary>
        protected AlfaDataSet CreateDataSetYX()
        {
            AlfaStrArray strs = new AlfaStrArray();
            string firstLevelName = SolTr.Translate("Business Data");
            strs.Add("__Name");
            AlfaRefArray cols = new AlfaRefArray();
            // Направи всички обекти
            for (int g = 0; g < dsObjects.Count; g++)
            {
                // В горните редове направи всички обекти и техните услуги, след което    
                AlfaReference refA = dsObjects[g].Reference;
                cols.Add(refA);
                strs.Add(dsObjects.GetString(g, "Name"));
                // След това за всяка услуга си направи колонка.
                if (serviceHash.Count > 0)
                {
                    // Looked up only when some services were read. Without an entry, only the
                    // object's own column is added.
                    AlfaIntArray services = (AlfaIntArray)serviceHash[refA];
                    if (services != null)
                    {
                        for (int i = 0; i < services.Count; i++)
                        {
                            int service = services[i];
                            cols.Add(dsServices[service].Reference);
                            strs.Add(dsServices.GetString(service, "Name"));
                        }
                    }
                }
            }

            AlfaDataSet ds = Cntx.CreateDataSet(strs.ToCommaString(), "");
            // The row loop below fills the value columns relative to this index.
            int nameIdx = ds.GetColIndex("__Name");
            // В колоните отляво, сложи всички данни, в които влизат тези обекти.
            for (int d = 0; d < dsData.Count; d++)
            {
                AlfaReference refData = dsData[d].Reference;

                AlfaDataSetRow row = ds.AddEmptyRow();
                row.Reference = refData;
                string name = dsData.GetString(d, "Name");
                row[nameIdx].Set(name);

                for (int i = 0; i < cols.Count; i++)
                {
                    // The key joins the column's object or service reference with the row's data
                    // reference. This matches the "object_data" key built in CreateDataUsageHash,
                    // so the cell for data D under column S1 shows the code stored for "S1_D".
                    string key = cols[i]?.ToString() + "_" + refData?.ToString(); // обект _ данни
                    string data = (string)dataUsageHash[key];
                    if (!string.IsNullOrEmpty(data))
                    {
                        // Pairs without a stored code leave the cell empty.
                        row[nameIdx + i + 1].Set(data);
                    }
                }
            }

            ds.SortColumns.Set(ds.Columns);

            // Създай Info и колоната от обектите.
            ds.Info = new AlfaDataSetInfo();
            ds.Info.ShowRowNumbers = false;
            ds.Info.FixedColCount = 1;
            // Without services the header has one level. With services, an empty-captioned root
            // sits over the name column so that it lines up with the two-level object groups that
            // follow.
            if (serviceHash.Count == 0)
            {
                ds.Info.CreateColInfo(firstLevelName, 0, 40, true);
            }
            else
            {
                ds.Info.CreateColInfo("", -1).CreateColInfo(firstLevelName, nameIdx, 40, true);
            }

            // Започни описанието на колоните в Info. За всяка колона създай колона в ColInfo
            int colIdx = 1;
            // Header entries are created only for level-0 object rows. colIdx advances in the same
            // order as the value columns were added above, so each caption lands on its own
            // column.
            for (int i = 0; i < dsObjects.Count; i++)
            {
                if (dsObjects[i].Level == 0)
                {
                    AlfaDataSetColInfo infoColRoot = null;
                    string name = dsObjects.GetString(i, "Name");
                    if (serviceHash.Count == 0)
                    {
                        ds.Info.CreateColInfo(name, colIdx++);
                    }
                    else
                    {
                        // With services, each object becomes a group header. Its first sub-column,
                        // with an empty caption, holds the object's own usage, and the next
                        // sub-columns hold its services.
                        infoColRoot = ds.Info.CreateColInfo(name, -1);
                        infoColRoot.CreateColInfo("", colIdx++);
                    }
                    // When serviceHash is empty this yields null, and only the object's column is
                    // added.
                    AlfaIntArray services = (AlfaIntArray)serviceHash[dsObjects[i].Reference];
                    if (services != null)
                    {
                        for (int s = 0; s < services.Count; s++)
                        {
                            int service = services[s];
                            name = dsServices.GetString(service, "Name");
                            if (infoColRoot != null)
                                infoColRoot.CreateColInfo(name, colIdx++);
                            else
                                ds.Info.CreateColInfo(name, colIdx++);
                        }
                    }
                }
            }
            ds.SortColumns.Set(ds.Columns);
            return ds;
        }

        /// <summary>
        /// Попълва реда с използването на данните. 
        /// Задай CRUD и P съобразно dataUsageHash, в който са ключ конкантенацията на оъекта на приложение и данните.
        /// </summary>
        private void SetRowDataUsageXY(AlfaDataSet ds, AlfaDataSetRow aRow)
        {
            // The row reference is an object or a service. Cells are written from the column after
            // __Name onward, in dsData order, which matches the column order CreateDataSetXY
            // created.
            AlfaReference refA = aRow.Reference;
            // Следващият е първият след Name. 
            int startColIdx = ds.GetColIndex("__Name") + 1;
            // Спрямо данните в dataUsageHash, изпълнявай данните за CRUD и P.
            for (int i = 0; i < dsData.Count; i++)
            {
                AlfaReference refData = dsData[i].Reference;
                // The concatenation uses the string form of each reference. A lookup only hits
                // when that form equals the ANOBJECT and ADATA strings used as keys in
                // CreateDataUsageHash.
                string key = refA + "_" + refData; // обект _ данни
                string create = (string)dataUsageHash[key];
                // Pairs without a usage row leave the cell empty, while a usage row with no flag
                // set shows "?".
                if (!string.IsNullOrEmpty(create))
                {
                    aRow[startColIdx + i].Set(create);
                }
            }
        }

        /// <summary>
        /// Transposes a matrix with objects as rows and data as columns. The values of the input's
        /// first column, read with GetColumnStrArray, become the columns after __Name. Each input
        /// column after the first becomes a row, and its reference is taken from dsData by
        /// position. The input's data columns must therefore be in dsData order, as CreateDataSetXY
        /// creates them. Headers are grouped when services exist.
        /// </summary>
        protected AlfaDataSet SwapDataSetAxises(AlfaDataSet ds)
        {
            AlfaStrArray strs = ds.GetColumnStrArray(0, false);
            strs.Insert(0, "__Name");

            AlfaDataSet rds = Cntx.CreateDataSet();
            for (int i = 0; i < strs.Count; i++)
            {
                rds.AddColumn(strs[i], AlfaValueType.String, false);
            }
            for (int i = 1; i < ds.Columns.Count; i++)
            {
                string col = ds.Columns[i];
                AlfaDataSetRow newRow = rds.AddEmptyRow();
                newRow[0].Set(col);
                // Input column i belongs to dsData row i - 1, because column 0 is the name column.
                newRow.Reference = dsData[i - 1].Reference;
                for (int j = 0; j < ds.Rows.Count; j++)
                {
                    AlfaValue val = ds.GetValue(j, col);
                    // The value from input row j goes to the column right after the name column,
                    // offset by j.
                    newRow[j + 1].Set(val);
                }
            }

            rds.Info = new AlfaDataSetInfo();
            if (serviceHash.Count == 0)
            {
                rds.Info.CreateColInfo(SolTr.Translate("Business Data"), rds.GetColIndex("__Name"), 50);
            }
            else
            {
                rds.Info.CreateColInfo("", -1).CreateColInfo(SolTr.Translate("Business Data"), rds.GetColIndex("__Name"), 50);
            }
            // For each top-level input row that has child rows, a caption is created over one
            // sub-caption per child. A top-level row without children gets a single caption.
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds[i].Level == 0)
                {
                    if (ds[i].Rows != null && ds[i].Rows.Count > 0)
                    {
                        AlfaDataSetColInfo infoCol = rds.Info.CreateColInfo(ds.GetString(i, "__Name"), -1, 10);
                        AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                        ds[i].GetAllChildRows(rows);
                        for (int j = 0; j < rows.Count; j++)
                        {
                            infoCol.CreateColInfo(rows[j].GetString(0, true), i);
                        }
                    }
                    else
                    {
                        rds.Info.CreateColInfo(ds.GetString(i, "__Name"), i + 1, 10);
                    }
                }
            }

            return rds;
        }

        /// <summary>
        /// Prepares the matrix for editing. The temporary CntxCRUDMatrix instance becomes the
        /// action's instance, and Globals receive this handler together with the data and object
        /// sets as they were before the exclusions.
        /// </summary>
        [AlfaMethodAttribute("PresentationObjectHandler", "OnBeforeEdit")]
        public virtual void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The instance is created only once per handler, so repeated edits share the same
                // temporary instance.
                if (tmpInst == null)
                {
                    AlfaClass cls = Cntx.FindClassByName("CntxCRUDMatrix");
                    tmpInst = Cntx.ModelSource.CreateTmpInstance(cls);
                }
                anInfo.Instance = tmpInst;
                ((AlfaPresentationObject)anObject).Globals["CRUDMatrix"] = this;

                // Необходими са оригиналните данни на CRUD матрицата, за да се запишат при Undelete.
                ((AlfaPresentationObject)anObject).Globals["dsData"] = dsDataOriginal;
                ((AlfaPresentationObject)anObject).Globals["dsObjects"] = dsObjectsOriginal;
            }
            catch (Exception e)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {

        }

        /// <summary>
        /// Handles only the Validate action. For each shown data, usage rows are gathered from
        /// applications, from components, and from business services through their providing
        /// application or component. The rows are then counted by flag. A data created or deleted
        /// by more than one object gets a yellow warning with one child row per such object. A data
        /// with no creator gets a red error, and one with no deleter gets a yellow warning. The
        /// summary is stored in Globals["CRUD_SummaryDS"].
        /// </summary>
        [AlfaMethodAttribute("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Провери данните за валидност.
                // Направи изходен набор с колони Обект, Тип на съобщение и Описание.
                // 1. Ако повече от 1 обект има C операция, направи ред ЖЪЛТО с предупреждение
                // и подредове на обектите с C операция;
                // 2. Ако никой обект няма C операция, направи ред ЧЕРВЕНО с грешка;
                // 3. Ако повече от 1 обект има D операция, направи ред ЖЪЛТО с предупреждение
                // и подредове на обектите с D операция;
                // 4. Ако никой обект няма D операция, направи ред ЖЪЛТО с предупреждение.
                if(anInfo.Name == "Validate")
                {
                    // With an empty matrix nothing is built, and the Globals entry keeps whatever
                    // value it had before.
                    if (AlfaDataSet.IsNullOrEmpty(dsData) || AlfaDataSet.IsNullOrEmpty(dsObjects))
                    {
                        return;
                    }
                    AlfaDataSet summaryInfo = Cntx.CreateDataSet("Object,MessageType,Description", "Object,MessageType,Description");
                    string firstLevelName;
                    // Iterates dsData after SetAdjustment, so excluded data are not validated.
                    for (int d = 0; d < dsData.Count; d++)
                    {
                        AlfaReference refData = dsData[d].Reference;
                        // cdDs collects the results of the four queries below for the current
                        // data. It is null only until the first query returns.
                        AlfaDataSet cdDs = null;
                        AlfaDataSet ds = null;
                        // Get consumers from applications.
                        AlfaSql sql = new AlfaSql("BusinessDataUsage",
                            "BusinessDataUsage.Object,BusinessDataUsage.Create,BusinessDataUsage.Read,BusinessDataUsage.Update,BusinessDataUsage.Delete,Application.Name,Application.Version", "");
                        sql.Join = "INNERJOIN Application ON BusinessDataUsage.Object = Application.REFSTR";
                        // Each query is restricted to usage rows of the current data reference.
                        sql.Where = "BusinessDataUsage.Data = '" + refData + "'";
                        ds = Cntx.GetDataSet(sql);
                        ds.JoinColumns("Application.Name,Application.Version", "Application.Name", " v.");
                        ds.RenameColumn("Application.Name", "Name");
                        if(cdDs == null)
                        {
                            cdDs = ds;
                        }
                        else
                        {
                            cdDs.AddDataSet(ds, false);
                        }

                        // Get consumers from business services providers.
                        sql = new AlfaSql("BusinessDataUsage",
                            "BusinessDataUsage.Object,BusinessDataUsage.Create,BusinessDataUsage.Read,BusinessDataUsage.Update,BusinessDataUsage.Delete,Application.Name,Application.Version", "");
                        // In rows from this query, Name is the providing application, while
                        // BusinessDataUsage.Object stays the service reference. The child rows
                        // below therefore point at the service but show its provider's name.
                        sql.Join = "INNERJOIN BusinessService ON BusinessDataUsage.Object = BusinessService.REFSTR\r\n" +
                            "INNERJOIN Application ON BusinessService.Provider = Application.REFSTR";
                        sql.Where = "BusinessDataUsage.Data = '" + refData + "'";
                        ds = Cntx.GetDataSet(sql);
                        ds.JoinColumns("Application.Name,Application.Version", "Application.Name", " v.");
                        ds.RenameColumn("Application.Name", "Name");
                        if (cdDs == null)
                        {
                            cdDs = ds;
                        }
                        else
                        {
                            cdDs.AddDataSet(ds, false);
                        }

                        // Get consumers from components.
                        sql = new AlfaSql("BusinessDataUsage",
                            "BusinessDataUsage.Object,BusinessDataUsage.Create,BusinessDataUsage.Read,BusinessDataUsage.Update,BusinessDataUsage.Delete,Component.Name,Component.Version", "");
                        sql.Join = "INNERJOIN Component ON BusinessDataUsage.Object = Component.REFSTR";
                        sql.Where = "BusinessDataUsage.Data = '" + refData + "'";
                        ds = Cntx.GetDataSet(sql);
                        ds.JoinColumns("Component.Name,Component.Version", "Component.Name", " v.");
                        ds.RenameColumn("Component.Name", "Name");
                        if (cdDs == null)
                        {
                            cdDs = ds;
                        }
                        else
                        {
                            cdDs.AddDataSet(ds, false);
                        }

                        // Get consumers from business services providers.
                        sql = new AlfaSql("BusinessDataUsage",
                            "BusinessDataUsage.Object,BusinessDataUsage.Create,BusinessDataUsage.Read,BusinessDataUsage.Update,BusinessDataUsage.Delete,Component.Name,Component.Version", "");
                        sql.Join = "INNERJOIN BusinessService ON BusinessDataUsage.Object = BusinessService.REFSTR\r\n" +
                            "INNERJOIN Component ON BusinessService.Provider = Component.REFSTR";
                        sql.Where = "BusinessDataUsage.Data = '" + refData + "'";
                        ds = Cntx.GetDataSet(sql);
                        ds.JoinColumns("Component.Name,Component.Version", "Component.Name", " v.");
                        ds.RenameColumn("Component.Name", "Name");
                        if (cdDs == null)
                        {
                            cdDs = ds;
                        }
                        else
                        {
                            cdDs.AddDataSet(ds, false);
                        }

                        string dataName = dsData.GetString(d, "Name");

                        AlfaRefImageArray refImageCreate = new AlfaRefImageArray();
                        AlfaRefImageArray refImageRead = new AlfaRefImageArray();
                        AlfaRefImageArray refImageUpdate = new AlfaRefImageArray();
                        AlfaRefImageArray refImageDelete = new AlfaRefImageArray();
                        AlfaRefImageArray refImageProcessing = new AlfaRefImageArray();

                        int nCreates = 0, nReads = 0, nUpdates = 0, nDeletes = 0;

                        // Example: two applications with Create set and one component with Delete
                        // set give nCreates 2 and nDeletes 1. The result is one warning row with
                        // two child rows for the creators and no message about deletion.
                        for (int i = 0; i < cdDs.Count; i++)
                        {
                            if (cdDs.GetBool(i, "BusinessDataUsage.Create"))
                            {
                                nCreates++;
                                refImageCreate.Add(new AlfaRefImage(cdDs.GetReference(i, "BusinessDataUsage.Object"), cdDs.GetString(i, "Name")));
                            }
                            if (cdDs.GetBool(i, "BusinessDataUsage.Read"))
                            {
                                nReads++;
                                refImageRead.Add(new AlfaRefImage(cdDs.GetReference(i, "BusinessDataUsage.Object"), cdDs.GetString(i, "Name")));
                            }
                            if (cdDs.GetBool(i, "BusinessDataUsage.Update"))
                            {
                                nUpdates++;
                                refImageUpdate.Add(new AlfaRefImage(cdDs.GetReference(i, "BusinessDataUsage.Object"), cdDs.GetString(i, "Name")));
                            }
                            if (cdDs.GetBool(i, "BusinessDataUsage.Delete"))
                            {
                                refImageDelete.Add(new AlfaRefImage(cdDs.GetReference(i, "BusinessDataUsage.Object"), cdDs.GetString(i, "Name")));
                                nDeletes++;
                            }
                        }
                        summaryInfo.IsTree = true;
                        // emptyDs provides child rows with the summary's columns. These rows are
                        // attached under a warning row rather than added at the top level.
                        AlfaDataSet emptyDs = summaryInfo.CreateEmptyCopy(false);
                        // Exactly one creator produces no row; exactly one deleter is treated the
                        // same way below.
                        if (nCreates > 1)
                        {
                            AlfaDataSetRow row = summaryInfo.AddEmptyRow();
                            row.Reference = refData;
                            summaryInfo.SetValue(row, "Object", dataName);
                            summaryInfo.SetValue(row, "MessageType", SolTr.Translate("Warning"));
                            // The colour is applied to the MessageType cell of the row just added,
                            // which is why the row index is Count - 1.
                            summaryInfo.CreateCellInfo(summaryInfo.Count - 1, summaryInfo.GetColIndex("MessageType"), Color.Black, Color.Yellow);
                            summaryInfo.SetValue(row, "Description", SolTr.Translate("The business data can be created by multiple objects."));

                            for (int i = 0; i < refImageCreate.Count; i++)
                            {
                                AlfaRefImage refImage = (AlfaRefImage)refImageCreate[i];
                                AlfaDataSetRow childRow = emptyDs.AddEmptyRow();
                                childRow.Reference = refImage.Reference;
                                emptyDs.SetValue(childRow, "Object", refImage.Image);
                                row.AddRow(childRow);
                            }
                        }
                        else if (nCreates == 0)
                        {
                            AlfaDataSetRow row = summaryInfo.AddEmptyRow();
                            row.Reference = refData;
                            summaryInfo.SetValue(row, "Object", dataName);
                            summaryInfo.SetValue(row, "MessageType", SolTr.Translate("Error"));
                            summaryInfo.CreateCellInfo(summaryInfo.Count - 1, summaryInfo.GetColIndex("MessageType"), Color.White, Color.Red);
                            summaryInfo.SetValue(row, "Description", SolTr.Translate("The business data cannot be created by any object."));
                        }
                        // Deletion is checked separately from creation, so a single data can
                        // produce two summary rows.
                        if (nDeletes > 1)
                        {
                            AlfaDataSetRow row = summaryInfo.AddEmptyRow();
                            row.Reference = refData;
                            summaryInfo.SetValue(row, "Object", dataName);
                            summaryInfo.SetValue(row, "MessageType", SolTr.Translate("Warning"));
                            summaryInfo.CreateCellInfo(summaryInfo.Count - 1, summaryInfo.GetColIndex("MessageType"), Color.Black, Color.Yellow);
                            summaryInfo.SetValue(row, "Description", SolTr.Translate("The business data can be deleted by multiple objects."));

                            for (int i = 0; i < refImageDelete.Count; i++)
                            {
                                AlfaRefImage refImage = (AlfaRefImage)refImageDelete[i];
                                AlfaDataSetRow childRow = emptyDs.AddEmptyRow();
                                childRow.Reference = refImage.Reference;
                                emptyDs.SetValue(childRow, "Object", refImage.Image);
                                row.AddRow(childRow);
                            }
                        }
                        else if (nDeletes == 0)
                        {
                            AlfaDataSetRow row = summaryInfo.AddEmptyRow();
                            row.Reference = refData;
                            summaryInfo.SetValue(row, "Object", dataName);
                            summaryInfo.SetValue(row, "MessageType", SolTr.Translate("Warning"));
                            summaryInfo.CreateCellInfo(summaryInfo.Count - 1, summaryInfo.GetColIndex("MessageType"), Color.Black, Color.Yellow);
                            summaryInfo.SetValue(row, "Description", SolTr.Translate("The business data cannot be deleted by any object."));
                        }
                    }

                    // Header widths are 40 for the object name column, 20 for the message type and
                    // 100 for the description.
                    summaryInfo.Info = new AlfaDataSetInfo();
                    firstLevelName = SolTr.Translate("Business Data / Application (Component)");
                    summaryInfo.Info.CreateColInfo(SolTr.Translate(firstLevelName), 0, 40, true);
                    summaryInfo.Info.CreateColInfo(SolTr.Translate("Type"), 1, 20, true);
                    summaryInfo.Info.CreateColInfo(SolTr.Translate("Description"), 2, 100, true);

                    ((AlfaPresentationObject)anObject).Globals["CRUD_SummaryDS"] = summaryInfo;
                }
            }
            catch (Exception e)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Snapshots dsObjects and dsData into the original sets before anything is removed, then
        /// deletes every row whose reference is in an exclusion list. The loops run from the end,
        /// so RemoveAt does not shift rows that are still to be checked. serviceHash is keyed by
        /// provider reference, so a removed object also loses its service rows or columns in both
        /// layouts.
        /// </summary>
        protected virtual void SetAdjustment(AlfaPresentationDataSet anObject)
        {
            // OnGetData calls this only after it has checked that dsObjects and dsData are not
            // empty.
            dsObjectsOriginal = Cntx.CreateDataSet();
            dsObjectsOriginal.CopyFrom(dsObjects);
            dsDataOriginal = Cntx.CreateDataSet();
            dsDataOriginal.CopyFrom(dsData);

            if(dsObjects != null && excludedObjects.Count > 0)
            {
                for(int i = dsObjects.Count - 1; i >= 0; i--)
                {
                    if(excludedObjects.Contains(dsObjects[i].Reference))
                    {
                        dsObjects.Rows.RemoveAt(i);
                    }
                }
            }
            if (dsData != null && excludedData.Count > 0)
            {
                for (int i = dsData.Count - 1; i >= 0; i--)
                {
                    if (excludedData.Contains(dsData[i].Reference))
                    {
                        dsData.Rows.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Resets all read state, then picks the starting objects from the class of the base
        /// reference. Application and Component start from themselves; ApplicationGroup and
        /// ComponentGroup start from the members linked through the group relation. Domain starts
        /// from the applications and components of the domain, and ComponentCategory from the
        /// components in the category. These six classes continue in the shared code after the
        /// switch. BusinessFunction and BusinessObject build their own sets and return inside the
        /// switch, and any other class returns with nothing read.
        /// </summary>
        protected virtual void ReadData(AlfaPresentationDataSet anObject)
        {
            dsObjects = null;
            dsServices = null;
            dsData = null;
            // Both hashes are emptied so that an early return never leaves usage or services from
            // a previous object.
            serviceHash.Clear();
            dataUsageHash.Clear();
            AlfaReference refA = ((AlfaPresentationObject)anObject).BaseReference;
            string clsName = Cntx.GetClassName(refA);

            int serviceClassId = Cntx.GetClassId("BusinessService");
            int appClassId = Cntx.GetClassId("Application");
            int compClassId = Cntx.GetClassId("Component");

            // За обект от клас Application или Component, инициализирай списъка с едно заявление на instance e обекта.
            string sql = "";
            AlfaSql drabeDex = null;
            AlfaRefArray appCompRefs = new AlfaRefArray();
            AlfaRefArray childRefs = new AlfaRefArray();
            AlfaRefArray serviceRefs = new AlfaRefArray();
            AlfaDataSet iDs = null;
            switch (clsName)
            {
                case "Application":
                case "Component":
                    appCompRefs.Add(refA);
                    break;
                case "ApplicationGroup":
                    if (!string.IsNullOrEmpty(objState))
                    {
                        // With a state filter, the join to APPLICATION limits the members to that
                        // state. Without it, the FROMREF prefix built from the Application class
                        // id limits them to applications.
                        sql = string.Format("SELECT FROMREF FROM RELATIONS INNER JOIN APPLICATION APP ON (APP.REFSTR = FROMREF AND APP.OBJECTSTATE = '{0}') WHERE TOREF = '{1}' AND PROPERTY = N'ApplicationGroups'", objState, refA);
                    }
                    else
                    {
                        sql = string.Format("SELECT FROMREF FROM RELATIONS WHERE FROMREF LIKE '{0}-%' AND TOREF = '{1}' AND PROPERTY = N'ApplicationGroups'", appClassId, refA);
                    }
                    iDs = Cntx.ModelSource.GetDataSetSql(sql);
                    appCompRefs = iDs.GetColumnRefArray("FROMREF");
                    appCompRefs.RemoveDuplications();
                    break;
                case "Domain":
                    if (!string.IsNullOrEmpty(objState))
                    {
                        sql = string.Format("SELECT REFSTR FROM APPLICATION WHERE DOMAIN = '{0}' AND OBJECTSTATE = '{1}'", refA, objState);
                    }
                    else
                    {
                        sql = string.Format("SELECT REFSTR FROM APPLICATION WHERE DOMAIN = '{0}'", refA);
                    }
                    iDs = Cntx.ModelSource.GetDataSetSql(sql);
                    appCompRefs = iDs.GetColumnRefArray("REFSTR");
                    appCompRefs.RemoveDuplications();
                    if (!string.IsNullOrEmpty(objState))
                    {
                        sql = string.Format("SELECT REFSTR FROM COMPONENT WHERE DOMAIN = '{0}' AND OBJECTSTATE = '{1}'", refA, objState);
                    }
                    else
                    {
                        sql = string.Format("SELECT REFSTR FROM COMPONENT WHERE DOMAIN = '{0}'", refA);
                    }
                    iDs = Cntx.ModelSource.GetDataSetSql(sql);
                    // Domain collects applications first and then adds the components to the same
                    // list.
                    appCompRefs.Adjoin(iDs.GetColumnRefArray("REFSTR"));
                    break;
                case "ComponentGroup":
                    if (!string.IsNullOrEmpty(objState))
                    {
                        // Works like ApplicationGroup, but with the ComponentGroups relation and
                        // the Component class.
                        sql = string.Format("SELECT FROMREF FROM RELATIONS INNER JOIN COMPONENT COMP ON (COMP.REFSTR = FROMREF AND COMP.OBJECTSTATE = '{0}') WHERE TOREF = '{1}' AND PROPERTY = N'ComponentGroups'", objState, refA);
                    }
                    else
                    {
                        sql = string.Format("SELECT FROMREF FROM RELATIONS WHERE TOREF = '{0}' AND PROPERTY = N'ComponentGroups' AND FROMREF LIKE '{1}-%'", refA, compClassId);
                    }
                    iDs = Cntx.ModelSource.GetDataSetSql(sql);
                    appCompRefs = iDs.GetColumnRefArray("FROMREF");
                    appCompRefs.RemoveDuplications();
                    break;
                case "ComponentCategory":
                    if (!string.IsNullOrEmpty(objState))
                    {
                        sql = string.Format("SELECT REFSTR FROM COMPONENT WHERE CATEGORY = '{0}' AND OBJECTSTATE = '{1}'", refA, objState);
                    }
                    else
                    {
                        sql = string.Format("SELECT REFSTR FROM COMPONENT WHERE CATEGORY = '{0}'", refA);
                    }
                    iDs = Cntx.ModelSource.GetDataSetSql(sql);
                    appCompRefs = iDs.GetColumnRefArray("REFSTR");
                    appCompRefs.RemoveDuplications();
                    // За всички приложения на приложения заяви редове от BUSINESSDATAUSAGE за данни.
                    break;
                // BusinessFunction reads the services of the function, their providers and the
                // data they use. It runs two passes, one for application providers and one for
                // component providers. In this path serviceRefs holds data references from ADATA,
                // childRefs holds service references, and appCompRefs holds providers.
                case "BusinessFunction":
                    // За обекта от клас BusinessFunction инициализира списъка с заявлени instance-и, които са
                    // Application или Component, както и списъка с данните, които са свързани
                    // с дадената бизнес функция.
                    // Също така инициализирай списъка с бизнес услуги

                    sql = "SELECT BS.REFSTR BSREFSTR, BS.PROVIDER APROVIDER, BDU.DATA ADATA\r\n" +
"FROM BUSINESSSERVICE BS\r\n" +
"INNER JOIN BUSINESSDATAUSAGE BDU ON BDU.OBJECT = BS.REFSTR\r\n" +
"INNER JOIN APPLICATION APP ON BS.PROVIDER = APP.REFSTR\r\n" +
"WHERE BS.A_FUNCTION = '{0}'";
                    sql = string.Format(sql, refA);
                    if (!string.IsNullOrEmpty(objState))
                    {
                        sql += string.Format(" AND APP.OBJECTSTATE = '{0}'", objState);
                    }
                    iDs = Cntx.ModelSource.GetDataSetSql(sql);
                    appCompRefs = iDs.GetColumnRefArray("APROVIDER");
                    appCompRefs.RemoveDuplications();
                    serviceRefs = iDs.GetColumnRefArray("ADATA");
                    serviceRefs.RemoveDuplications();
                    childRefs = iDs.GetColumnRefArray("BSREFSTR");
                    childRefs.RemoveDuplications();

                    sql = "SELECT BS.REFSTR BSREFSTR, BS.PROVIDER APROVIDER, BDU.DATA ADATA\r\n" +
"FROM BUSINESSSERVICE BS\r\n" +
"INNER JOIN BUSINESSDATAUSAGE BDU ON BDU.OBJECT = BS.REFSTR\r\n" +
"INNER JOIN COMPONENT COMP ON BS.PROVIDER = COMP.REFSTR\r\n" +
"WHERE BS.A_FUNCTION = '{0}'";
                    sql = string.Format(sql, refA);
                    if (!string.IsNullOrEmpty(objState))
                    {
                        sql += string.Format(" AND COMP.OBJECTSTATE = '{0}'", objState);
                    }
                    iDs = Cntx.ModelSource.GetDataSetSql(sql);
                    appCompRefs.Adjoin(iDs.GetColumnRefArray("APROVIDER"));
                    serviceRefs.Adjoin(iDs.GetColumnRefArray("ADATA"));
                    childRefs.Adjoin(iDs.GetColumnRefArray("BSREFSTR"));

                    // Without providers or data there is nothing to show, and dsObjects and dsData
                    // stay null.
                    if (appCompRefs.Count == 0) { return; }
                    if (serviceRefs.Count == 0) { return; }

                    dsData = ReadBusinessData(serviceRefs);

                    {
                        // Usage is restricted to the function's services as objects. Only service
                        // child rows or columns carry codes, and the providers' own cells stay
                        // blank.
                        sql = string.Format("SELECT BDU.DATA ADATA, BDU.OBJECT ANOBJECT, BDU.A_CREATE ACREATE, BDU.A_READ AREAD, BDU.A_UPDATE AUPDATE, BDU.A_DELETE ADELETE, BDU.PROCESSING PROCESSING, BDU.ISINPUT INPUT, BDU.ISOUTPUT OUTPUT FROM BUSINESSDATAUSAGE BDU WHERE BDU.DATA IN {0} AND BDU.OBJECT IN {1}", serviceRefs.ToString_NativeSql(), childRefs.ToString_NativeSql());
                        iDs = Cntx.ModelSource.GetDataSetSql(sql);
                        // An empty result returns before dsObjects is set, so OnGetData shows no
                        // matrix.
                        if (AlfaDataSet.IsNullOrEmpty(iDs)) { return; }
                        CreateDataUsageHash(iDs);
                    }

                    dsServices = ReadBusinessServices(childRefs);
                    // In this path serviceHash is built whether or not ShowServices is on.
                    serviceHash = dsServices.CreateHashTableForColumn("Provider");
                    dsObjects = ReadObjects(appCompRefs);
                    return;
                // BusinessObject takes every BusinessData whose type is this object as its data.
                // Usage comes from applications and components that use the data directly and,
                // with ShowServices, from services whose providers are applications or components.
                case "BusinessObject":
                    // За обекта от клас BusinessObject инициализира списъка с редове на данните BusinessData, които са свързани
                    // с дадения бизнес обект.
                    sql = string.Format("SELECT REFSTR FROM BUSINESSDATA WHERE A_TYPE = '{0}'", refA);
                    iDs = Cntx.ModelSource.GetDataSetSql(sql);
                    serviceRefs = iDs.GetColumnRefArray("REFSTR");
                    serviceRefs.RemoveDuplications();
                    // An object with no typed data returns with dsData still null.
                    if (serviceRefs.Count == 0) { return; }
                    dsData = ReadBusinessData(serviceRefs);

                    sql = "SELECT BDU.DATA ADATA, BDU.OBJECT ANOBJECT, BDU.A_CREATE ACREATE, BDU.A_READ AREAD, BDU.A_UPDATE AUPDATE, BDU.A_DELETE ADELETE, BDU.PROCESSING PROCESSING, BDU.ISINPUT INPUT, BDU.ISOUTPUT OUTPUT FROM BUSINESSDATAUSAGE BDU\r\n" +
"INNER JOIN APPLICATION APP ON APP.REFSTR = BDU.OBJECT\r\n" +
"WHERE BDU.DATA IN {0}";
                    sql = string.Format(sql, serviceRefs.ToString_NativeSql());
                    if (!string.IsNullOrEmpty(objState))
                    {
                        sql += string.Format(" AND APP.OBJECTSTATE = '{0}'", objState);
                    }
                    AlfaDataSet dsApp = Cntx.ModelSource.GetDataSetSql(sql);
                    sql = "SELECT BDU.DATA ADATA, BDU.OBJECT ANOBJECT, BDU.A_CREATE ACREATE, BDU.A_READ AREAD, BDU.A_UPDATE AUPDATE, BDU.A_DELETE ADELETE, BDU.PROCESSING PROCESSING, BDU.ISINPUT INPUT, BDU.ISOUTPUT OUTPUT FROM BUSINESSDATAUSAGE BDU\r\n" +
"INNER JOIN COMPONENT COMP ON COMP.REFSTR = BDU.OBJECT\r\n" +
"WHERE BDU.DATA IN {0}";
                    sql = string.Format(sql, serviceRefs.ToString_NativeSql());
                    if (!string.IsNullOrEmpty(objState))
                    {
                        sql += string.Format(" AND COMP.OBJECTSTATE = '{0}'", objState);
                    }
                    // Application and component usage rows are merged into one set before their
                    // objects are collected from ANOBJECT.
                    dsApp.AddDataSet(Cntx.ModelSource.GetDataSetSql(sql), false);
                    appCompRefs = dsApp.GetColumnRefArray("ANOBJECT");
                    appCompRefs.RemoveDuplications();

                    if (bShowServices)
                    {
                        sql = "SELECT BDU.DATA ADATA, BDU.OBJECT ANOBJECT, BDU.A_CREATE ACREATE, BDU.A_READ AREAD, BDU.A_UPDATE AUPDATE, BDU.A_DELETE ADELETE, BDU.PROCESSING PROCESSING, BDU.ISINPUT INPUT, BDU.ISOUTPUT OUTPUT, BS.REFSTR BSREF, APP.REFSTR APPREF FROM BUSINESSDATAUSAGE BDU\r\n" +
"INNER JOIN BUSINESSSERVICE BS ON BS.REFSTR = BDU.OBJECT\r\n" +
"INNER JOIN APPLICATION APP ON APP.REFSTR = BS.PROVIDER\r\n" +
"WHERE BDU.DATA IN {0}";
                        sql = string.Format(sql, serviceRefs.ToString_NativeSql());
                        if (!string.IsNullOrEmpty(objState))
                        {
                            sql += string.Format(" AND APP.OBJECTSTATE = '{0}'", objState);
                        }
                        AlfaDataSet ds2 = Cntx.ModelSource.GetDataSetSql(sql);
                        // Each service row adds the service to childRefs and its provider to
                        // appCompRefs. The helper columns are then removed, so ds2 has the same
                        // columns as dsApp before the merge.
                        childRefs.Adjoin(ds2.GetColumnRefArray("BSREF"));
                        appCompRefs.Adjoin(ds2.GetColumnRefArray("APPREF"));
                        ds2.RemoveColumn("BSREF");
                        ds2.RemoveColumn("APPREF");
                        dsApp.AddDataSet(ds2, false);

                        sql = "SELECT BDU.DATA ADATA, BDU.OBJECT ANOBJECT, BDU.A_CREATE ACREATE, BDU.A_READ AREAD, BDU.A_UPDATE AUPDATE, BDU.A_DELETE ADELETE, BDU.PROCESSING PROCESSING, BDU.ISINPUT INPUT, BDU.ISOUTPUT OUTPUT, BS.REFSTR BSREF, COMP.REFSTR COMPREF FROM BUSINESSDATAUSAGE BDU\r\n" +
"INNER JOIN BUSINESSSERVICE BS ON BS.REFSTR = BDU.OBJECT\r\n" +
"INNER JOIN COMPONENT COMP ON COMP.REFSTR = BS.PROVIDER\r\n" +
"WHERE BDU.DATA IN {0}";
                        sql = string.Format(sql, serviceRefs.ToString_NativeSql());
                        if (!string.IsNullOrEmpty(objState))
                        {
                            sql += string.Format(" AND COMP.OBJECTSTATE = '{0}'", objState);
                        }
                        ds2 = Cntx.ModelSource.GetDataSetSql(sql);
                        childRefs.Adjoin(ds2.GetColumnRefArray("BSREF"));
                        appCompRefs.Adjoin(ds2.GetColumnRefArray("COMPREF"));
                        ds2.RemoveColumn("BSREF");
                        ds2.RemoveColumn("COMPREF");
                        dsApp.AddDataSet(ds2, false);
                    }
                    if (AlfaDataSet.IsNullOrEmpty(dsApp)) { return; }
                    CreateDataUsageHash(dsApp);
                    // Services are read only when ShowServices is on and at least one service was
                    // found; otherwise serviceHash stays empty and both layouts stay flat.
                    if (bShowServices && childRefs.Count > 0)
                    {
                        dsServices = ReadBusinessServices(childRefs);
                        serviceHash = dsServices.CreateHashTableForColumn("Provider");
                    }
                    dsObjects = ReadObjects(appCompRefs);
                    return;
            }

            // Shared path for the six starting classes. With no starting objects, nothing is read.
            if (appCompRefs.Count == 0) { return; }
            // With ShowServices, the services provided by the starting objects are added to
            // appCompRefs, so the next query also finds the data those services use.
            if (bShowServices)
            {
                drabeDex = new AlfaSql("BusinessService", "");
                drabeDex.Where = string.Format("Provider IN {0}", appCompRefs.ToString_AQL());
                iDs = Cntx.GetDataSet(drabeDex);
                appCompRefs.Adjoin(iDs.GetRowsReferences());
            }
            // serviceRefs receives the distinct data used by any starting object or by its
            // services.
            sql = string.Format("SELECT DISTINCT BDU.DATA ADATA FROM BUSINESSDATAUSAGE BDU WHERE BDU.OBJECT IN {0} AND BDU.DATA IS NOT NULL", appCompRefs.ToString_NativeSql());
            iDs = Cntx.ModelSource.GetDataSetSql(sql);
            if (AlfaDataSet.IsNullOrEmpty(iDs)) { return; }
            serviceRefs = iDs.GetColumnRefArray("ADATA");
            if (serviceRefs.Count == 0) { return; }
            dsData = ReadBusinessData(serviceRefs);
            AlfaDataSet ds3 = null;
            // Application usage is read unless the start class is component-based, and component
            // usage unless it is application-based; Domain reads both. For each of the six classes
            // at least one of these queries runs, so ds3 is set before it is used below.
            if (!clsName.Equals("Component") && !clsName.Equals("ComponentGroup") && !clsName.Equals("ComponentCategory"))
            {
                sql = "SELECT BDU.DATA ADATA, BDU.OBJECT ANOBJECT, BDU.A_CREATE ACREATE, BDU.A_READ AREAD, BDU.A_UPDATE AUPDATE, BDU.A_DELETE ADELETE, BDU.PROCESSING PROCESSING, BDU.ISINPUT INPUT, BDU.ISOUTPUT OUTPUT FROM BUSINESSDATAUSAGE BDU\r\n" +
"INNER JOIN APPLICATION APP ON APP.REFSTR = BDU.OBJECT\r\n" +
"WHERE BDU.DATA IN {0}";
                sql = string.Format(sql, serviceRefs.ToString_NativeSql());
                if (!string.IsNullOrEmpty(objState))
                {
                    sql += string.Format(" AND APP.OBJECTSTATE = '{0}'", objState);
                }
                ds3 = Cntx.ModelSource.GetDataSetSql(sql);
            }
            if (!clsName.Equals("Application") && !clsName.Equals("ApplicationGroup"))
            {
                sql = "SELECT BDU.DATA ADATA, BDU.OBJECT ANOBJECT, BDU.A_CREATE ACREATE, BDU.A_READ AREAD, BDU.A_UPDATE AUPDATE, BDU.A_DELETE ADELETE, BDU.PROCESSING PROCESSING, BDU.ISINPUT INPUT, BDU.ISOUTPUT OUTPUT FROM BUSINESSDATAUSAGE BDU\r\n" +
"INNER JOIN COMPONENT COMP ON COMP.REFSTR = BDU.OBJECT\r\n" +
"WHERE BDU.DATA IN {0}";
                sql = string.Format(sql, serviceRefs.ToString_NativeSql());
                if (!string.IsNullOrEmpty(objState))
                {
                    sql += string.Format(" AND COMP.OBJECTSTATE = '{0}'", objState);
                }
                AlfaDataSet compDs = Cntx.ModelSource.GetDataSetSql(sql);
                if (ds3 != null)
                {
                    ds3.AddDataSet(compDs, false);
                }
                else
                {
                    ds3 = compDs;
                }
            }
            // The object list is rebuilt from the usage rows. It therefore covers every
            // application or component using any of the collected data, not only the starting
            // objects. Example: if application A uses data D and component K also uses D, both A
            // and K appear whenever the component query runs.
            appCompRefs = ds3.GetColumnRefArray("ANOBJECT");
            appCompRefs.RemoveDuplications();

            // Adds service usage in the same way as the BusinessObject path, skipping the provider
            // class the start class excludes.
            if (bShowServices)
            {
                if (!clsName.Equals("Component") && !clsName.Equals("ComponentGroup") && !clsName.Equals("ComponentCategory"))
                {
                    sql = "SELECT BDU.DATA ADATA, BDU.OBJECT ANOBJECT, BDU.A_CREATE ACREATE, BDU.A_READ AREAD, BDU.A_UPDATE AUPDATE, BDU.A_DELETE ADELETE, BDU.PROCESSING PROCESSING, BDU.ISINPUT INPUT, BDU.ISOUTPUT OUTPUT, BS.REFSTR BSREF, APP.REFSTR APPREF FROM BUSINESSDATAUSAGE BDU\r\n" +
"INNER JOIN BUSINESSSERVICE BS ON BS.REFSTR = BDU.OBJECT\r\n" +
"INNER JOIN APPLICATION APP ON APP.REFSTR = BS.PROVIDER\r\n" +
"WHERE BDU.DATA IN {0}";
                    sql = string.Format(sql, serviceRefs.ToString_NativeSql());
                    if (!string.IsNullOrEmpty(objState))
                    {
                        sql += string.Format(" AND APP.OBJECTSTATE = '{0}'", objState);
                    }
                    AlfaDataSet ds2 = Cntx.ModelSource.GetDataSetSql(sql);
                    childRefs.Adjoin(ds2.GetColumnRefArray("BSREF"));
                    appCompRefs.Adjoin(ds2.GetColumnRefArray("APPREF"));
                    ds2.RemoveColumn("BSREF");
                    ds2.RemoveColumn("APPREF");
                    ds3.AddDataSet(ds2, false);
                }
                if (!clsName.Equals("Application") && !clsName.Equals("ApplicationGroup"))
                {
                    sql = "SELECT BDU.DATA ADATA, BDU.OBJECT ANOBJECT, BDU.A_CREATE ACREATE, BDU.A_READ AREAD, BDU.A_UPDATE AUPDATE, BDU.A_DELETE ADELETE, BDU.PROCESSING PROCESSING, BDU.ISINPUT INPUT, BDU.ISOUTPUT OUTPUT, BS.REFSTR BSREF, COMP.REFSTR COMPREF FROM BUSINESSDATAUSAGE BDU\r\n" +
"INNER JOIN BUSINESSSERVICE BS ON BS.REFSTR = BDU.OBJECT\r\n" +
"INNER JOIN COMPONENT COMP ON COMP.REFSTR = BS.PROVIDER\r\n" +
"WHERE BDU.DATA IN {0}";
                    sql = string.Format(sql, serviceRefs.ToString_NativeSql());
                    if (!string.IsNullOrEmpty(objState))
                    {
                        sql += string.Format(" AND COMP.OBJECTSTATE = '{0}'", objState);
                    }
                    AlfaDataSet ds2 = Cntx.ModelSource.GetDataSetSql(sql);
                    childRefs.Adjoin(ds2.GetColumnRefArray("BSREF"));
                    appCompRefs.Adjoin(ds2.GetColumnRefArray("COMPREF"));
                    ds2.RemoveColumn("BSREF");
                    ds2.RemoveColumn("COMPREF");
                    ds3.AddDataSet(ds2, false);
                }
            }
            if (AlfaDataSet.IsNullOrEmpty(ds3)) { return; }
            // Only one call fills the hash on each path, because CreateDataUsageHash clears it
            // first.
            CreateDataUsageHash(ds3);
            if (bShowServices && childRefs.Count > 0)
            {
                dsServices = ReadBusinessServices(childRefs);
                serviceHash = dsServices.CreateHashTableForColumn("Provider");
            }
            // Objects are read last, so dsObjects stays null on every early return above.
            dsObjects = ReadObjects(appCompRefs);
        }

        /// <summary>
        /// Read data usage on data.
        /// </summary>
        protected void CreateDataUsageHash(AlfaDataSet ds)
        {
            dataUsageHash.Clear();
            if (AlfaDataSet.IsNullOrEmpty(ds)) { return; }
            for (int i = 0; i < ds.Count; i++)
            {
                // The key uses the reference strings exactly as the query returns them, in
                // object-then-data order.
                string refObj = ds.GetString(i, "ANOBJECT");
                string refData = ds.GetString(i, "ADATA");
                string key = refObj + "_" + refData;
                string val = "";
                if (ds.GetBool(i, "ACREATE"))
                {
                    val += "C";
                }
                else
                {
                    val += " ";
                }
                if (ds.GetBool(i, "AREAD"))
                {
                    val += "R";
                }
                else
                {
                    val += " ";
                }
                if (ds.GetBool(i, "AUPDATE"))
                {
                    val += "U";
                }
                else
                {
                    val += " ";
                }
                if (ds.GetBool(i, "ADELETE"))
                {
                    val += "D";
                }
                else
                {
                    val += " ";
                }
                if (ds.GetBool(i, "PROCESSING"))
                {
                    val += "P";
                }
                else
                {
                    val += " ";
                }
                // A fixed space separates the CRUD and P part from the input and output part.
                val += " ";
                if (ds.GetBool(i, "INPUT"))
                {
                    val += "I";
                }
                else
                {
                    val += " ";
                }
                if (ds.GetBool(i, "OUTPUT"))
                {
                    val += "O";
                }
                else
                {
                    val += " ";
                }
                // A usage row with no flag still shows "?", so it cannot be mistaken for a pair
                // that has no row at all.
                if(string.IsNullOrEmpty(val.Trim()))
                {
                    val = "?";
                }
                dataUsageHash[key] = val;
            }
            ds = null;
        }

        /// <summary>
        /// Reads display names for application and component references. A query runs for a class
        /// only when the copy of refs filtered by RemoveIfClass for that class id is not empty.
        /// Each result merges Name and Version into Name with " v." between them, and the two
        /// results are joined. With objState set, the state condition is added to the reference
        /// list.
        /// </summary>
        protected AlfaDataSet ReadObjects(AlfaRefArray refs)
        {
            // Stays null when neither class query runs, so callers then get null for dsObjects.
            AlfaDataSet ds = null;
            int classId = Cntx.GetClassId("Application");
            AlfaRefArray appRefs = new AlfaRefArray(refs);
            appRefs.RemoveIfClass(classId, false);
            if (appRefs.Count > 0)
            {
                AlfaSql sql = new AlfaSql("Application", "Name,Version", "Name,Version");
                if (!string.IsNullOrEmpty(objState))
                {
                    // The grouped condition combines the reference list with the object state
                    // condition.
                    sql.Where = string.Format("(AND REFSTR IN {0} ObjectState = '{1}')", refs.ToString_AQL(), objState);
                }
                else
                {
                    sql.Where = string.Format("REFSTR IN {0}", refs.ToString_AQL());
                }
                AlfaDataSet ads = Cntx.GetDataSet(sql);
                ads.JoinColumns("Name,Version", "Name", " v.");
                if (ds == null)
                {
                    ds = ads;
                }
                else
                {
                    ds.AddDataSet(ads, false);
                }
            }
            classId = Cntx.GetClassId("Component");
            AlfaRefArray compRefs = new AlfaRefArray(refs);
            compRefs.RemoveIfClass(classId, false);
            if (compRefs.Count > 0)
            {
                AlfaSql sql = new AlfaSql("Component", "Name,Version", "Name,Version");
                if (!string.IsNullOrEmpty(objState))
                {
                    sql.Where = string.Format("(AND REFSTR IN {0} ObjectState = '{1}')", refs.ToString_AQL(), objState);
                }
                else
                {
                    sql.Where = string.Format("REFSTR IN {0}", refs.ToString_AQL());
                }
                AlfaDataSet ads = Cntx.GetDataSet(sql);
                ads.JoinColumns("Name,Version", "Name", " v.");
                if (ds == null)
                {
                    ds = ads;
                }
                else
                {
                    ds.AddDataSet(ads, false);
                }
            }
            return ds;
        }

        /// <summary>
        /// Reads the given business data together with their business object. The display Name
        /// joins the data name, " v.", the version, " - " and the business object name. For
        /// example, data "Order", version "2" with business object "Sales" reads "Order v.2 -
        /// Sales".
        /// </summary>
        protected AlfaDataSet ReadBusinessData(AlfaRefArray aDataRefs)
        {
            AlfaSql sql = new AlfaSql("BusinessData", "BusinessData.Name,BusinessData.Version,BusinessObject.Name", "BusinessData.Name,BusinessData.Version");
            // The left join keeps single data that has no business object type as well.
            sql.Join = "LEFTJOIN BusinessObject ON BusinessData.Type = BusinessObject.REFSTR";
            sql.Where = string.Format("BusinessData.REFSTR IN {0}", aDataRefs.ToString_AQL());
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            ds.JoinColumns("BusinessData.Name,BusinessData.Version", "BusinessData.Name", " v.");
            ds.JoinColumns("BusinessData.Name,BusinessObject.Name", "BusinessData.Name", " - ");
            ds.RenameColumn("BusinessData.Name", "Name");
            return ds;
        }

        /// <summary>
        /// Reads the given services with their provider and business function. The display Name is
        /// the service's own name when it is not empty, and otherwise the function name. The inner
        /// join returns only services with a matching function. The result is sorted by Name before
        /// it is returned, and callers build serviceHash on this sorted order.
        /// </summary>
        protected AlfaDataSet ReadBusinessServices(AlfaRefArray refs)
        {
            AlfaSql sql = new AlfaSql("BusinessService", "BusinessService.Provider,BusinessService.Name,BusinessFunction.Name", "");
            sql.Join = "INNERJOIN BusinessFunction ON BusinessService.Function = BusinessFunction.REFSTR";
            sql.Where = string.Format("BusinessService.REFSTR IN {0}", refs.ToString_AQL());
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                string serviceName = ds.GetString(i, "BusinessService.Name");
                if (serviceName != "")
                {
                    ds.PutValue(i, "BusinessFunction.Name", serviceName);
                }
            }
            ds.RemoveColumn("BusinessService.Name");
            ds.RenameColumn("BusinessFunction.Name", "Name");
            // Renamed to the column name the callers pass to CreateHashTableForColumn.
            ds.RenameColumn("BusinessService.Provider", "Provider");
            ds.SortColumns.Clear(); ds.SortColumns.Add("Name");
            ds.Sort();
            return ds;
        }
    }
}
