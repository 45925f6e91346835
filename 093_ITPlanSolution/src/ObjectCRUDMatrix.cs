/*
 * Builds a CRUD matrix for a presentation grid. Rows are objects of one class, optionally with
 * their business services nested beneath them, and columns are business data items. Each cell
 * holds letter codes for the usages stored in BusinessDataUsage records. OnGetData reads the
 * context flags, then calls SetBaseObjects to collect the objects, services and data in scope for
 * the base object's class. It then calls SetAdjustment to narrow those sets to the user-chosen
 * subsets, and builds the grid, optionally sorted by usage counts, turned into a tree or
 * transposed. OnBeforeEdit publishes the instance and seeds the adjusted subsets.
 * OnBeforeNavigate's Validate action builds a summary of data without a creator or deleter, or
 * with several. All steps share the instance fields, so their call order matters.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Data;

using System.Drawing;
using Syncfusion.XlsIO;

using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    /// <summary>
    /// Registered as a presentation object handler. Fields such as the adjusted subsets and the
    /// per-class map used by SetAdjustment keep their values between handler calls for as long as
    /// the same instance serves them.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectCRUDMatrix : AlfaExecutable
    {
        /// <summary>
        /// Class whose instances form the matrix rows; SetBaseObjects overwrites it for every
        /// recognised base class.
        /// </summary>
        public string ObjectClassName { get { return objectClassName; } }
        /// <summary>
        /// Every candidate row object found by SetBaseObjects before any user adjustment is
        /// applied.
        /// </summary>
        public AlfaRefArray BaseAllRefs
        {
            get { return baseAllRefs; }
            set { baseAllRefs = value; }
        }
        /// <summary>
        /// Every business data item in scope; at the end of SetBaseObjects it is rebuilt from the
        /// rows loaded into dsData.
        /// </summary>
        public AlfaRefArray BusinessDataAllRefs
        {
            get { return bdAllRefs; }
            set { bdAllRefs = value; }
        }
        /// <summary>
        /// User-chosen subset of row objects; an empty array means no filtering, as SetAdjustment
        /// then uses all refs.
        /// </summary>
        public AlfaRefArray BaseAdjustedRefs
        {
            get { return baseAdjustedRefs; }
            set { baseAdjustedRefs = value; }
        }

        /// <summary>
        /// User-chosen subset of business data; as with objects, an empty array means every data
        /// item in scope is shown.
        /// </summary>
        public AlfaRefArray BusinessDataAdjustedRefs
        {
            get { return bdAdjustedRefs; }
            set { bdAdjustedRefs = value; }
        }

        /// <summary>
        /// Backing field of BaseAllRefs; replaced wholesale by SetBaseObjects on each OnGetData.
        /// </summary>
        protected AlfaRefArray baseAllRefs = new AlfaRefArray();
        /// <summary>
        /// Effective row set: the adjusted subset intersected with baseAllRefs, or baseAllRefs
        /// itself when no subset is set.
        /// </summary>
        protected AlfaRefArray baseRefs = new AlfaRefArray();
        /// <summary>
        /// Subset chosen for the current objectClassName; SetAdjustment swaps it in and out of
        /// adjustedRefsMap when the class changes.
        /// </summary>
        protected AlfaRefArray baseAdjustedRefs = new AlfaRefArray();
        /// <summary>
        /// Data subset paired with baseAdjustedRefs and stored under the class name plus "_BD" in
        /// adjustedRefsMap.
        /// </summary>
        protected AlfaRefArray bdAdjustedRefs = new AlfaRefArray();
        /// <summary>
        /// Effective column set. GetBDataCRUDs returns one cell per entry in this order, and
        /// SwapDataSetAxises takes row references from it by position.
        /// </summary>
        protected AlfaRefArray bdRefs = new AlfaRefArray();
        /// <summary>
        /// Backing field of BusinessDataAllRefs; SetBDataForBServices adjoins to it instead of
        /// replacing it.
        /// </summary>
        protected AlfaRefArray bdAllRefs = new AlfaRefArray();
        /// <summary>
        /// Business services allowed to appear as child rows; services outside it are skipped when
        /// the tree is built.
        /// </summary>
        protected AlfaRefArray bsRefs = new AlfaRefArray();
        /// <summary>
        /// Row objects with Name and Version; OnGetData creates rows in this dataset's order.
        /// </summary>
        protected AlfaDataSet dsBaseObjs;
        /// <summary>
        /// Business data details (Name, Version, Type.Name) with row references set to the data
        /// items; used for column captions.
        /// </summary>
        protected AlfaDataSet dsData;
        /// <summary>
        /// Services in scope with their names, loaded by SetBaseObjects or SetBDataForBServices.
        /// </summary>
        protected AlfaDataSet dsBServices;

        /// <summary>
        /// Read from the ShowServices context flag on each OnGetData, then forced on when
        /// bAllwaysUseBusinessServices is set.
        /// </summary>
        protected bool bUseBusinessServices = false;
        /// <summary>
        /// Only ever set to true, in the BusinessFunction case of SetBaseObjects; nothing in this
        /// class resets it afterwards.
        /// </summary>
        protected bool bAllwaysUseBusinessServices = false;
        /// <summary>
        /// Read from ShowAllData in the BusinessFunction and BusinessObject cases; widens the set
        /// of services or data collected.
        /// </summary>
        protected bool bShowAllData = false;
        protected AlfaInstance anAdjustCntxObj = null;

        protected bool bSelectAllObjs = false;
        protected bool bSelectAllBDs = false;
        /// <summary>
        /// When set, business data become rows and objects (and services) become columns.
        /// </summary>
        protected bool bSwapAxises = false;
        /// <summary>
        /// When set, object rows are ordered by the key built in GetCRUDSortID.
        /// </summary>
        protected bool bCRUDSort = false;
        protected bool bShowIO = false;

        /// <summary>
        /// Starts as "Application" and keeps its previous value when SetBaseObjects meets an
        /// unrecognised base class.
        /// </summary>
        protected string objectClassName = "Application";
        /// <summary>
        /// Class name of anObject.BaseReference; it selects the branch taken in SetBaseObjects.
        /// </summary>
        protected string baseClassName = "";
        /// <summary>
        /// Object state filter; an empty string adds no state clause to any query.
        /// </summary>
        protected string objState = "";
        /// <summary>
        /// Comma list of properties whose values are joined to name objects in the validation
        /// summary.
        /// </summary>
        protected string showProps = "";

        // Orange_dark / Red (amber also can be used).
        protected Color errorColor = Color.FromArgb(232, 66, 36);
        protected Color warningColor = Color.Yellow;

        public ObjectCRUDMatrix()
        { }

        /// <summary>
        /// Fills anObject.DataSet with the matrix. Steps: read the flags, collect the sets in
        /// scope, apply the adjustment, build one column per business data, one row per object with
        /// CRUD cells, then optionally sort, nest services and transpose. The column header info is
        /// built last.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Any failure is recorded in anObject.ErrorState instead of propagating, so the grid
            // keeps whatever DataSet it had before.
            try
            {
                // Every flag below is read from the context instance, so nothing can be built
                // without it.
                if (anObject.ContextReference.IsEmpty)
                    throw new AlfaSolutionException(SolTr.Translate("Context instance is empty"));
                string sShowMode = Cntx.GetStrValue(anObject.ContextReference, "ShowMode");

                // These flags are read before SetBaseObjects because its branches test
                // bUseBusinessServices and objState.
                bSwapAxises = Cntx.GetBoolValue(anObject.ContextReference, "SwapAxises");
                bCRUDSort = Cntx.GetBoolValue(anObject.ContextReference, "CRUDSort");
                objState = Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);
                bUseBusinessServices = Cntx.GetBoolValue(anObject.ContextReference, "ShowServices");
                bShowIO = Cntx.GetBoolValue(anObject.ContextReference, "ShowIO");

                // Must run before SetAdjustment, which intersects the baseAllRefs and bdAllRefs
                // that this call fills.
                SetBaseObjects(anObject);
                // bAllwaysUseBusinessServices is only set inside SetBaseObjects, so this override
                // must follow that call; a BusinessFunction base therefore always gets the service
                // tree.
                if (bAllwaysUseBusinessServices)
                    bUseBusinessServices = true;
                // Produces baseRefs and bdRefs, which every loop below filters by.
                SetAdjustment(anObject);
                // Column 0 (__Name) holds the row caption; the data columns follow in dsData row
                // order, keeping only items in bdRefs.
                AlfaStrArray strCols = new AlfaStrArray();
                strCols.Add("__Name");
                string objRowTitle = CommonUtil.GetClassTrCaption(Cntx, objectClassName);
                // Swapped, the first column lists business data. Unswapped with services, the
                // caption notes that the rows mix objects and services.
                if (bSwapAxises)
                {
                    objRowTitle = CommonUtil.GetClassTrCaption(Cntx, "BusinessData");
                }
                else
                    if (bUseBusinessServices)
                    objRowTitle = objRowTitle + "/" + SolTr.Translate("Business Services");
                AlfaDataSet dsTemp;
                AlfaDataSet dsTemp2;
                AlfaDataSetColInfo info;

                for (int i = 0; i < dsData.Count; i++)
                {
                    if (bdRefs.IndexOf(dsData[i].Reference) != -1)
                    {
                        // Example: Name "Orders", Version "2,1", Type "Sales" gives "Orders 2,1",
                        // then "Orders 2.1 (Sales)". Commas are replaced because strCols is joined
                        // with ToCommaString, and a comma would split one caption into two
                        // columns.
                        string str = dsData.GetCombinedString(i, "Name,Version", " ", true);
                        string str2 = dsData.GetString(i, "Type.Name");
                        str = str.Replace(",", ".");
                        // With no type name the caption keeps only name and version.
                        if (str2 != null)
                        {
                            str2 = str2.Replace(",", ".");
                            str = str + " (" + str2 + ")";
                        }
                        strCols.Add(str);
                    }
                }

                // The hidden sort column is appended last, so its index is Columns.Count - 1 when
                // it is filled below.
                if (bCRUDSort)
                    strCols.Add("__CRUDSortId");
                dsTemp = Cntx.CreateDataSet(strCols.ToCommaString(), "");
                // Service child rows are created in this empty copy and then attached under their
                // object row. They get the same value slots but are not added as top-level rows of
                // dsTemp.
                dsTemp2 = dsTemp.CreateEmptyCopy(false);
                // One row per object of dsBaseObjs that survived the adjustment; each row's
                // reference is the object so later steps can find it again.
                for (int i = 0; i < dsBaseObjs.Count; i++)
                {
                    AlfaReference objectRef = dsBaseObjs[i].Reference;
                    if (baseRefs.IndexOf(objectRef) != -1)
                    {
                        AlfaDataSetRow objRow = dsTemp.AddEmptyRow();
                        objRow.Reference = objectRef;
                        string objName = dsBaseObjs.GetCombinedString(i, "Name,Version", " ", true);
                        objName = objName.Replace(",", ".");
                        objRow[0].Set(objName);

                        // One string per bdRefs entry, empty where the object has no usage of that
                        // data; entry j goes into column j + 1, past the caption column.
                        AlfaStrArray CRUDs = GetBDataCRUDs(objectRef, bShowIO);

                        for (int j = 0; j < CRUDs.Count; j++)
                        {
                            string CRUDsString = CRUDs[j];
                            objRow.Values[j + 1].Set(CRUDsString);
                        }
                        if (bCRUDSort)
                        {
                            // Built from the same cell strings so the sort key matches what is
                            // displayed.
                            string idStr = GetCRUDSortID(CRUDs);
                            objRow.Values[dsTemp.Columns.Count - 1].Set(idStr);
                        }
                    }
                }
                if (bCRUDSort)
                {
                    // The key's fixed-width digits make a string sort follow the numeric counts.
                    // The helper column is dropped straight away so it never appears in the grid.
                    dsTemp.SortByColumn("__CRUDSortId", true);
                    dsTemp.RemoveColumn("__CRUDSortId");
                }
                if (bUseBusinessServices)
                {
                    // Rows are found again by reference because sorting may have reordered dsTemp
                    // away from dsBaseObjs order.
                    int objIdx = -1;
                    dsTemp.IsTree = true;
                    for (int i = 0; i < dsBaseObjs.Count; i++)
                    {
                        AlfaReference objectRef = dsBaseObjs[i].Reference;
                        if (baseRefs.IndexOf(objectRef) != -1)
                        {
                            objIdx = dsTemp.GetRowsReferences().IndexOf(objectRef);
                            if (objIdx != -1)
                            {
                                AlfaDataSetRow objRow = dsTemp.Rows[objIdx];
                                // Only services also present in bsRefs are nested; any other
                                // service the object provides is skipped.
                                AlfaDataSet usedServices = BusinessServiceManager.GetObjectProvidedServices(Cntx, objectRef);
                                for (int j = 0; j < usedServices.Count; j++)
                                {
                                    AlfaReference serviceRef = usedServices[j].Reference;
                                    if (bsRefs.IndexOf(serviceRef) != -1)
                                    {
                                        string serviceName = usedServices.GetString(j, "Name");
                                        // Each service row gets the same caption-plus-cells layout
                                        // as its object row, filled by the same GetBDataCRUDs
                                        // call.
                                        AlfaDataSetRow serviceRow = dsTemp2.AddEmptyRow();
                                        serviceRow.Reference = serviceRef;
                                        serviceRow.Values[0].Set(serviceName);
                                        objRow.AddRow(serviceRow);
                                        AlfaStrArray CRUDs = GetBDataCRUDs(serviceRef, bShowIO);
                                        for (int k = 0; k < CRUDs.Count; k++)
                                            serviceRow.Values[k + 1].Set(CRUDs[k]);
                                    }
                                }
                                // Expanded so the nested services are visible without user action.
                                dsTemp.ExpandRow(objIdx);
                            }
                        }
                    }
                }
                // Assigned early; the swap or flat header code below replaces it with the final
                // dataset.
                anObject.DataSet = dsTemp;
                dsTemp.Info = new AlfaDataSetInfo();
                dsTemp.Info.ShowRowNumbers = false;
                if (bSwapAxises)
                {
                    // Rows are expanded before the swap. The header loop below reads dsTemp.Rows[i
                    // - 1].Level for column i of the result, so it relies on rows and columns
                    // lining up one to one.
                    dsTemp.ExpandAllRows();
                    AlfaDataSet resDS = SwapDataSetAxises(dsTemp, bdRefs);
                    // Builds two-level headers. Example: rows App1, SvcA, SvcB, App2 give a group
                    // "App1" over a blank-captioned column 1 and columns SvcA and SvcB, then a
                    // group "App2" over column 4.
                    if (bUseBusinessServices)
                    {
                        resDS.Info = new AlfaDataSetInfo();
                        info = resDS.Info.CreateColInfo("", -1);
                        info.CreateColInfo(objRowTitle, 0, 40, true);
                        for (int i = 1; i < resDS.Columns.Count; i++)
                        {
                            if (dsTemp.Rows[i - 1].Level == 0)
                            {
                                info = resDS.Info.CreateColInfo(resDS.Columns[i], -1);
                                info.CreateColInfo("", i);
                            }
                            else
                                info.CreateColInfo(resDS.Columns[i], i);
                        }
                        // The caption column stays fixed. The early return skips the flat header
                        // code below, which would otherwise replace these grouped headers.
                        resDS.Info.FixedColCount = 1;
                        anObject.DataSet = resDS;
                        return;
                    }
                    else
                        dsTemp = resDS;
                }
                dsTemp.Info = new AlfaDataSetInfo();
                dsTemp.Info.ShowRowNumbers = false;
                // Flat headers: caption column 40 wide, every data column 30 wide, each taken from
                // its column name.
                info = dsTemp.Info.CreateColInfo(objRowTitle, 0, 40, true);
                for (int i = 1; i < dsTemp.Columns.Count; i++)
                    info = dsTemp.Info.CreateColInfo(dsTemp.Columns[i], i, 30, true);
                dsTemp.Info.FixedColCount = 1;
                anObject.DataSet = dsTemp;
                anObject.RunTimeSettings.Clear();
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Transposes a grid whose first column holds row captions. Each other column becomes a
        /// row, and the captions become the new column names. Example: columns __Name, Orders,
        /// Invoices with rows App1 and App2 give columns __Name, App1, App2 and rows Orders and
        /// Invoices. The rows take references aColumnObjRefs[0] and [1].
        /// </summary>
        protected AlfaDataSet SwapDataSetAxises(AlfaDataSet ds, AlfaRefArray aColumnObjRefs)
        {
            // The values of column 0 become the new column names, behind a leading __Name for the
            // former column captions.
            AlfaStrArray columns = ds.GetColumnStrArray(0, false);
            columns.Insert(0, "__Name");
            AlfaDataSet resDS = Cntx.CreateDataSet();
            for (int i = 0; i < columns.Count; i++)
                resDS.AddColumn(columns[i], AlfaValueType.String, false);
            // i2 counts only data columns, since __Name is skipped, so it indexes aColumnObjRefs
            // by data-column position.
            int i2 = -1;
            for (int i = 0; i < ds.Columns.Count; i++)
            {
                string colName = ds.Columns[i];
                if (colName != "__Name")
                {
                    AlfaDataSetRow row = resDS.AddEmptyRow();
                    row[0].Set(colName);
                    i2 = i2 + 1;
                    row.Reference = aColumnObjRefs[i2];
                    // Value j of the old column lands in column j + 1 of the new row, past its
                    // caption.
                    for (int j = 0; j < ds.Rows.Count; j++)
                    {
                        AlfaValue val = ds.GetValue(j, colName);
                        row[j + 1].Set(val);
                    }
                }
            }
            return resDS;
        }

        /// <summary>
        /// Counts how many cells contain each of C, R, U, D and P, zero-pads each count to three
        /// digits and joins them in that order. Example: cells "CR", "R", "", "RU  IO" give C=1,
        /// R=3, U=1, D=0, P=0 and "001003001000000". The I/O suffix contains none of these letters.
        /// </summary>
        protected string GetCRUDSortID(AlfaStrArray aCRUDs)
        {
            int countC = 0;
            int countR = 0;
            int countU = 0;
            int countD = 0;
            int countP = 0;
            string ret = "";
            for (int j = 0; j < aCRUDs.Count; j++)
            {
                string crudStr = aCRUDs[j];
                if (crudStr.IndexOf("C") != -1)
                    countC = countC + 1;
                if (crudStr.IndexOf("R") != -1)
                    countR = countR + 1;
                if (crudStr.IndexOf("U") != -1)
                    countU = countU + 1;
                if (crudStr.IndexOf("D") != -1)
                    countD = countD + 1;
                if (crudStr.IndexOf("P") != -1)
                    countP = countP + 1;
            }
            // The padding keeps every count three digits wide for counts below 1000, so string
            // order equals numeric order, with creators compared first.
            if (countC < 10)
                ret = ret + "00";
            else
                if (countC < 100)
                ret = ret + "0";
            ret = ret + countC.ToString();

            if (countR < 10)
                ret = ret + "00";
            else
                if (countR < 100)
                ret = ret + "0";
            ret = ret + countR.ToString();

            if (countU < 10)
                ret = ret + "00";
            else
                if (countU < 100)
                ret = ret + "0";
            ret = ret + countU.ToString();

            if (countD < 10)
                ret = ret + "00";
            else
                if (countD < 100)
                ret = ret + "0";
            ret = ret + countD.ToString();

            if (countP < 10)
                ret = ret + "00";
            else
                if (countP < 100)
                ret = ret + "0";
            ret = ret + countP.ToString();
            return ret;
        }

        /// <summary>
        /// Publishes this handler under "ObjectCRUDMatrix" in the presentation's Globals. It also
        /// seeds the adjusted subsets with the sets currently shown, so an edit starts from the
        /// visible rows and columns.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public virtual void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                anObject.Globals["ObjectCRUDMatrix"] = this;
                baseAdjustedRefs = baseRefs;
                bdAdjustedRefs = bdRefs;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
        }
        /// <summary>
        /// Only the "Validate" navigation does work. For each shown business data item it counts
        /// creating and deleting usages by objects of objectClassName. It adds summary rows when
        /// there is no creator or deleter, or more than one, and when an object joined to the data
        /// has no usage in the counted set. The tree is stored in Globals for display.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "Validate")
                {
                    AlfaDataSet summaryDS = Cntx.CreateDataSet("Object,MessageType,Description", "Object,MessageType,Description");

                    // The class id restricts usage rows to objects of objectClassName through the
                    // TypeOf clause.
                    int clsId = Cntx.GetClassId(objectClassName);
                    for (int i = 0; i < bdRefs.Count; i++)
                    {
                        AlfaReference dataRef = bdRefs[i];
                        AlfaSql sql = new AlfaSql("BusinessDataUsage", "BusinessDataUsage.Object,BusinessDataUsage.Create,BusinessDataUsage.Read,BusinessDataUsage.Update,BusinessDataUsage.Delete,BusinessDataUsage.Processing", "");
                        // The filter is prefix form "(AND clause clause ...)": each clause is
                        // appended before the closing parenthesis. With no state, data X and class
                        // id N it reads "(AND BusinessDataUsage.Data = 'X'
                        // BusinessDataUsage.Object TypeOf 'N' )".
                        sql.Where = "(AND BusinessDataUsage.Data = '" + dataRef.ToString() + "'";
                        sql.Where = sql.Where + " BusinessDataUsage.Object TypeOf '" + clsId.ToString() + "' ";
                        if (objState == "")
                            sql.Where = sql.Where + ")";
                        else
                            sql.Where = sql.Where + objectClassName + ".ObjectState like '" + objState + "')";
                        // The join to the object class lets the ObjectState clause refer to
                        // objectClassName.ObjectState.
                        sql.Join = "InnerJoin " + objectClassName + " ON BusinessDataUsage.Object = " + objectClassName + ".RefStr ";

                        AlfaDataSet dsObjs = Cntx.GetDataSet(sql);
                        // The caption is built like a matrix column caption, but commas are kept
                        // and the type name is compared with "" rather than null.
                        int dataIdx = dsData.Rows.IndexOf(dataRef);
                        string dataName = dsData.GetCombinedString(dataIdx, "Name,Version", " ", true);
                        string typeName = dsData.GetString(dataIdx, "Type.Name");
                        if (typeName != "")
                            dataName = dataName + " (" + typeName + ")";
                        AlfaRefArray createObjRefs = new AlfaRefArray();
                        AlfaRefArray readObjRefs = new AlfaRefArray();
                        AlfaRefArray updateObjRefs = new AlfaRefArray();
                        AlfaRefArray deleteObjRefs = new AlfaRefArray();
                        AlfaRefArray processingObjRefs = new AlfaRefArray();
                        int createCount = 0;
                        int readCount = 0;
                        int updateCount = 0;
                        int deleteCount = 0;
                        int processingCount = 0;
                        // Distinct objects that have a counted usage of this data; the
                        // direct-relationship check below compares against it.
                        AlfaRefArray uniqueObjRefs = dsObjs.GetColumnRefArray("BusinessDataUsage.Object");
                        uniqueObjRefs.RemoveDuplications();

                        // Counts are per usage row, so one object with two creating usage rows
                        // counts twice.
                        for (int k = 0; k < dsObjs.Count; k++)
                        {
                            if (dsObjs.GetBool(k, "BusinessDataUsage.Create"))
                            {
                                createCount++;
                                createObjRefs.Add(dsObjs.GetReference(k, "BusinessDataUsage.Object"));
                            }
                            if (dsObjs.GetBool(k, "BusinessDataUsage.Read"))
                            {
                                readCount++;
                                readObjRefs.Add(dsObjs.GetReference(k, "BusinessDataUsage.Object"));
                            }
                            if (dsObjs.GetBool(k, "BusinessDataUsage.Update"))
                            {
                                updateCount++;
                                updateObjRefs.Add(dsObjs.GetReference(k, "BusinessDataUsage.Object"));
                            }
                            if (dsObjs.GetBool(k, "BusinessDataUsage.Delete"))
                            {
                                deleteObjRefs.Add(dsObjs.GetReference(k, "BusinessDataUsage.Object"));
                                deleteCount++;
                            }
                            if (dsObjs.GetBool(k, "BusinessDataUsage.Processing"))
                            {
                                processingObjRefs.Add(dsObjs.GetReference(k, "BusinessDataUsage.Object"));
                                processingCount++;
                            }
                        }

                        // Tree form lets the objects behind a message nest under it; dsObjsAux
                        // serves as the factory for those child rows.
                        summaryDS.IsTree = true;
                        AlfaDataSet dsObjsAux = summaryDS.CreateEmptyCopy(false);
                        // Exactly one creator produces no row. More than one gives a yellow
                        // Warning listing each creator, and none gives a red Error.
                        if (createCount > 1)
                        {
                            AlfaDataSetRow dataRow = summaryDS.AddEmptyRow();
                            dataRow.Reference = bdRefs[i];
                            summaryDS.SetValue(dataRow, "Object", dataName);
                            summaryDS.SetValue(dataRow, "MessageType", SolTr.Translate("Warning"));
                            // Count - 1 is the row just added, so the colour applies to that row's
                            // MessageType cell.
                            summaryDS.CreateCellInfo(summaryDS.Count - 1, summaryDS.GetColIndex("MessageType"), Color.Black, Color.Yellow);
                            summaryDS.SetValue(dataRow, "Description", SolTr.Translate("The business data can be created by multiple objects."));
                            // Creator names are loaded with showProps and joined with spaces,
                            // matching how objects are named elsewhere in the summary.
                            AlfaDataSet dsLeads = Cntx.GetDataSet(createObjRefs, showProps, "");
                            for (int k = 0; k < dsLeads.Count; k++)
                            {
                                AlfaReference leadRef = dsLeads[k].Reference;
                                AlfaDataSetRow leadRow = dsObjsAux.AddEmptyRow();
                                leadRow.Reference = leadRef;
                                string leadName = dsLeads.GetCombinedString(k, showProps, " ", true);
                                dsObjsAux.SetValue(leadRow, "Object", leadName);
                                dataRow.AddRow(leadRow);
                            }
                            dataRow.RowInfo = new AlfaDataSetRowInfo();
                        }
                        else if (createCount == 0)
                        {
                            AlfaDataSetRow dataRow = summaryDS.AddEmptyRow();
                            dataRow.Reference = bdRefs[i];
                            summaryDS.SetValue(dataRow, "Object", dataName);
                            summaryDS.SetValue(dataRow, "MessageType", SolTr.Translate("Error"));
                            summaryDS.CreateCellInfo(summaryDS.Count - 1, summaryDS.GetColIndex("MessageType"), Color.White, Color.Red);
                            summaryDS.SetValue(dataRow, "Description", SolTr.Translate("The business data cannot be created by any object."));
                            dataRow.RowInfo = new AlfaDataSetRowInfo();
                        }

                        // Same rule for deleters, except that no deleter at all is only a Warning.
                        if (deleteCount > 1)
                        {
                            AlfaDataSetRow dataRow = summaryDS.AddEmptyRow();
                            dataRow.Reference = bdRefs[i];
                            summaryDS.SetValue(dataRow, "Object", dataName);
                            summaryDS.SetValue(dataRow, "MessageType", SolTr.Translate("Warning"));
                            summaryDS.CreateCellInfo(summaryDS.Count - 1, summaryDS.GetColIndex("MessageType"), Color.Black, Color.Yellow);
                            summaryDS.SetValue(dataRow, "Description", SolTr.Translate("The business data can be deleted by multiple objects."));
                            AlfaDataSet dsLeads = Cntx.GetDataSet(deleteObjRefs, showProps, "");
                            for (int k = 0; k < dsLeads.Count; k++)
                            {
                                AlfaReference leadRef = dsLeads[k].Reference;
                                AlfaDataSetRow leadRow = dsObjsAux.AddEmptyRow();
                                leadRow.Reference = leadRef;
                                string leadName = dsLeads.GetCombinedString(k, showProps, " ", true);
                                dsObjsAux.SetValue(leadRow, "Object", leadName);
                                dataRow.AddRow(leadRow);
                            }
                            dataRow.RowInfo = new AlfaDataSetRowInfo();
                        }
                        else if (deleteCount == 0)
                        {
                            AlfaDataSetRow dataRow = summaryDS.AddEmptyRow();
                            dataRow.Reference = bdRefs[i];
                            summaryDS.SetValue(dataRow, "Object", dataName);
                            summaryDS.SetValue(dataRow, "MessageType", SolTr.Translate("Warning"));
                            summaryDS.CreateCellInfo(summaryDS.Count - 1, summaryDS.GetColIndex("MessageType"), Color.Black, Color.Yellow);
                            summaryDS.SetValue(dataRow, "Description", SolTr.Translate("The business data cannot be deleted by any object."));
                            dataRow.RowInfo = new AlfaDataSetRowInfo();
                        }

                        // Second query: objects of objectClassName joined to a usage record of
                        // this data, without the class-id clause of the first query. Each object
                        // not found among uniqueObjRefs gets its own Error row.
                        sql = new AlfaSql(objectClassName, showProps, "");
                        sql.Join = "INNERJOIN BusinessDataUsage ON BusinessDataUsage.Object = " + objectClassName + ".REFSTR";
                        sql.Where = "(AND BusinessDataUsage.Data = '" + dataRef.ToString() + "'";

                        if (objState == "")
                            sql.Where = sql.Where + ")";
                        else
                            sql.Where = sql.Where + " ObjectState like '" + objState + "')";
                        AlfaDataSet dsDirectObjs = Cntx.GetDataSet(sql);
                        for (int k = 0; k < dsDirectObjs.Count; k++)
                        {
                            AlfaReference objRef = dsDirectObjs[k].Reference;
                            if (!uniqueObjRefs.Contains(objRef))
                            {
                                AlfaDataSetRow dataRow = summaryDS.AddEmptyRow();
                                dataRow.Reference = bdRefs[i];
                                summaryDS.SetValue(dataRow, "Object", dataName);
                                summaryDS.SetValue(dataRow, "MessageType", SolTr.Translate("Error"));
                                summaryDS.CreateCellInfo(summaryDS.Count - 1, summaryDS.GetColIndex("MessageType"), Color.Black, Color.Yellow);
                                summaryDS.SetValue(dataRow, "Description", SolTr.Translate("The business data is associated with the object (through direct relationship)."));
                                AlfaDataSetRow leadRow = dsObjsAux.AddEmptyRow();
                                leadRow.Reference = objRef;
                                // The child row's name comes from the row's reference image rather
                                // than from showProps.
                                string leadName = dsDirectObjs.GetRefImage(k, " ").Image;
                                dsObjsAux.SetValue(leadRow, "Object", leadName);
                                dataRow.AddRow(leadRow);
                                dataRow.RowInfo = new AlfaDataSetRowInfo();
                            }
                        }
                    }
                    // Summary headers: the combined caption in column 0 (width 40), the message
                    // type (20) and the description (100).
                    summaryDS.Info = new AlfaDataSetInfo();
                    string caption = CommonUtil.GetClassTrCaption(Cntx, "BusinessData") + "/" + CommonUtil.GetClassTrCaption(Cntx, objectClassName);
                    summaryDS.Info.CreateColInfo(SolTr.Translate(caption), 0, 40, true);
                    summaryDS.Info.CreateColInfo(SolTr.Translate("Type"), 1, 20, true);
                    summaryDS.Info.CreateColInfo(SolTr.Translate("Description"), 2, 100, true);
                    // Only produced on Validate; other code reads it from Globals under
                    // "CRUD_SummaryDS".
                    anObject.Globals["CRUD_SummaryDS"] = summaryDS;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Per-class memory of user subsets: objects under the class name and data under the class
        /// name plus "_BD", for example "Component" and "Component_BD".
        /// </summary>
        Hashtable adjustedRefsMap = new Hashtable();
        /// <summary>
        /// Class used on the last call; empty until the first call records it.
        /// </summary>
        string objectClassNamePrevious = string.Empty;
        /// <summary>
        /// Picks the user subsets for the current class, restoring or clearing them when the class
        /// has changed. It then intersects them with the sets in scope to give baseRefs and bdRefs,
        /// and stores them for the class when it has not changed.
        /// </summary>
        protected virtual void SetAdjustment(AlfaPresentationDataSet anObject)
        {
            // Fallback only: SetBaseObjects normally sets objectClassName, and the context's
            // ObjectClass is read just when it is still empty.
            if (string.IsNullOrEmpty(objectClassName))
                objectClassName = Cntx.GetStrValue(anObject.ContextReference, "ObjectClass");

            // On the first call the class is recorded and classChanged stays false, so the current
            // subsets are stored below.
            bool classChanged = false;
            if (string.IsNullOrEmpty(objectClassNamePrevious))
                objectClassNamePrevious = objectClassName;
            else
                classChanged = !objectClassName.Equals(objectClassNamePrevious);

            // On a class change, the subsets stored for the new class are restored, or empty ones
            // (show everything) are used. The previous class's arrays are not stored on this path;
            // the map keeps what an earlier unchanged call stored.
            if (classChanged)
            {
                if (adjustedRefsMap[objectClassName] != null)
                {
                    // The "_BD" entry is always written together with the class-name entry, so it
                    // is present whenever this one is.
                    baseAdjustedRefs = (AlfaRefArray)adjustedRefsMap[objectClassName];
                    bdAdjustedRefs = (AlfaRefArray)adjustedRefsMap[objectClassName + "_BD"];
                }
                else
                {
                    baseAdjustedRefs = new AlfaRefArray();
                    bdAdjustedRefs = new AlfaRefArray();
                }
                objectClassNamePrevious = ObjectClassName;
            }
            else if (string.IsNullOrEmpty(objectClassNamePrevious))
                objectClassNamePrevious = ObjectClassName;

            // Example: adjusted {A, B} and all {B, C} give baseRefs {B}. An empty subset falls
            // back to all, but an empty intersection stays empty and shows no rows.
            if (baseAdjustedRefs.Count > 0)
                baseRefs = baseAdjustedRefs.Intersection(baseAllRefs);
            else
                baseRefs = baseAllRefs;

            if (bdAdjustedRefs.Count > 0)
                bdRefs = bdAdjustedRefs.Intersection(bdAllRefs);
            else
                bdRefs = bdAllRefs;

            // Stored only when the class is unchanged. After a change, the restored or new arrays
            // are stored on the next call for that class.
            if (!classChanged)
            {
                // Hashtable.Add throws on an existing key, so known classes are overwritten
                // through the indexer and only new ones are added.
                if (adjustedRefsMap[objectClassName] != null)
                {
                    adjustedRefsMap[objectClassName] = baseAdjustedRefs;
                    adjustedRefsMap[objectClassName + "_BD"] = bdAdjustedRefs;
                }
                else
                {
                    adjustedRefsMap.Add(objectClassName, baseAdjustedRefs);
                    adjustedRefsMap.Add(objectClassName + "_BD", bdAdjustedRefs);
                }
            }
        }

        /// <summary>
        /// Switches on the base object's class. Each case sets objectClassName and showProps and
        /// fills dsBaseObjs and baseAllRefs, and fills the data refs directly or through
        /// SetBDataForBServices. After the switch, details for bdAllRefs are loaded into dsData,
        /// and bdAllRefs is rebuilt from the rows actually found.
        /// </summary>
        protected virtual void SetBaseObjects(AlfaPresentationDataSet anObject)
        {
            baseClassName = Cntx.GetClassName(anObject.BaseReference.ClassId);

            string caseStr = baseClassName;
            switch (caseStr)
            {
                // Domain: the rows are the domain's applications.
                case "Domain":
                    objectClassName = "Application";
                    showProps = "Name,Version";
                    // With services, every application in the domain is a candidate row, and the
                    // data columns come only from usage records of the services they provide.
                    if (bUseBusinessServices)
                    {
                        AlfaSql sql = new AlfaSql(objectClassName, "Name,Version", "Name,Version");
                        sql.Where = "(AND Domain = '" + anObject.BaseReference.ToString() + "'";
                        if (objState != "")
                            sql.Where = sql.Where + " ObjectState = '" + objState + "'";
                        sql.Where = sql.Where + ")";
                        dsBaseObjs = Cntx.GetDataSet(sql);
                        baseAllRefs = dsBaseObjs.GetRowsReferences();
                        baseAllRefs.RemoveDuplications();
                        AlfaDataSet bsUsages = BusinessServiceManager.GetObjectProvidedServices(Cntx, baseAllRefs);
                        bsRefs = bsUsages.GetRowsReferences();
                        bsRefs.RemoveDuplications();
                        SetBDataForBServices(bsRefs);
                    }
                    else
                    {
                        // Without services, the inner join keeps only applications that have at
                        // least one usage record. The data columns are the data those records
                        // point to.
                        AlfaSql sql = new AlfaSql(objectClassName, "BusinessDataUsage.Data");
                        sql.Join = "INNERJOIN BusinessDataUsage ON BusinessDataUsage.Object = " + objectClassName + ".REFSTR";
                        sql.Where = "(AND " + objectClassName + ".Domain = '" + anObject.BaseReference.ToString() + "'";
                        if (objState != "")
                            sql.Where = sql.Where + " " + objectClassName + ".ObjectState = '" + objState + "'";
                        sql.Where = sql.Where + ")";
                        dsBaseObjs = Cntx.GetDataSet(sql);
                        bdAllRefs = dsBaseObjs.GetColumnRefArray("BusinessDataUsage.Data");
                        bdAllRefs.RemoveDuplications();
                        baseAllRefs = dsBaseObjs.GetRowsReferences();
                        baseAllRefs.RemoveDuplications();
                        // The join returned one row per usage, so the refs are deduplicated and
                        // reloaded to give one Name,Version row per object.
                        dsBaseObjs = Cntx.GetDataSet(baseAllRefs, "Name,Version", "Name,Version");
                    }
                    break;
                // ApplicationGroup: like Domain, but membership is tested on ApplicationGroups.
                // The LEFTJOIN here keeps group applications with no usage record as rows with
                // empty cells.
                case "ApplicationGroup":
                    objectClassName = "Application";
                    showProps = "Name,Version";
                    if (bUseBusinessServices)
                    {
                        AlfaSql sql = new AlfaSql(objectClassName, "Name,Version", "Name,Version");
                        sql.Where = "(AND ApplicationGroups = '" + anObject.BaseReference.ToString() + "'";
                        if (objState != "")
                            sql.Where = sql.Where + " ObjectState = '" + objState + "'";
                        sql.Where = sql.Where + ")";
                        dsBaseObjs = Cntx.GetDataSet(sql);
                        baseAllRefs = dsBaseObjs.GetRowsReferences();
                        baseAllRefs.RemoveDuplications();
                        AlfaDataSet bsUsages = BusinessServiceManager.GetObjectProvidedServices(Cntx, baseAllRefs);
                        bsRefs = bsUsages.GetRowsReferences();
                        bsRefs.RemoveDuplications();
                        SetBDataForBServices(bsRefs);
                    }
                    else
                    {
                        AlfaSql sql = new AlfaSql(objectClassName, "BusinessDataUsage.Data");
                        sql.Join = "LEFTJOIN BusinessDataUsage ON BusinessDataUsage.Object = " + objectClassName + ".REFSTR";
                        sql.Where = "(AND " + objectClassName + ".ApplicationGroups CONTAINS '" + anObject.BaseReference.ToString() + "'";
                        if (objState != "")
                            sql.Where = sql.Where + " " + objectClassName + ".ObjectState = '" + objState + "'";
                        sql.Where = sql.Where + ")";
                        dsBaseObjs = Cntx.GetDataSet(sql);
                        bdAllRefs = dsBaseObjs.GetColumnRefArray("BusinessDataUsage.Data");
                        bdAllRefs.RemoveDuplications();
                        baseAllRefs = dsBaseObjs.GetRowsReferences();
                        baseAllRefs.RemoveDuplications();
                        dsBaseObjs = Cntx.GetDataSet(baseAllRefs, "Name,Version", "Name,Version");
                    }
                    break;
                // Application or Component: the rows are every object of the base's own class that
                // uses any data the base object uses, so the base appears beside its neighbours.
                case "Application":
                case "Component":
                    objectClassName = baseClassName;
                    showProps = "Name,Version";
                    AlfaSql sql2 = new AlfaSql("BusinessDataUsage", "Data");
                    sql2.Where = "Object = '" + anObject.BaseReference.ToString() + "'";
                    AlfaDataSet dsData1 = Cntx.GetDataSet(sql2);
                    bdAllRefs = dsData1.GetColumnRefArray("Data");
                    bdAllRefs.RemoveDuplications();

                    // With no data the datasets are emptied and the method returns before the
                    // dsData load, leaving an empty grid.
                    if (bdAllRefs.Count == 0)
                    {
                        dsBaseObjs = Cntx.CreateDataSet("", "");
                        dsData = Cntx.CreateDataSet("", "");
                        return;
                    }
                    // Both branches build the same row set; the service branch also collects the
                    // services the rows provide and the data those services use.
                    if (bUseBusinessServices)
                    {
                        sql2 = new AlfaSql(objectClassName, "BusinessDataUsage.Data");
                        sql2.Join = "INNERJOIN BusinessDataUsage ON BusinessDataUsage.Object = " + objectClassName + ".REFSTR";
                        // CONTAINSOR with the comma list matches usage rows whose Data is any of
                        // the base object's data.
                        sql2.Where = "(AND BusinessDataUsage.Data CONTAINSOR '" + bdAllRefs.ToCommaString() + "'";
                        if (objState != "")
                            sql2.Where = sql2.Where + " " + objectClassName + ".ObjectState = '" + objState + "'";
                        sql2.Where = sql2.Where + ")";
                        dsBaseObjs = Cntx.GetDataSet(sql2);
                        baseAllRefs = dsBaseObjs.GetRowsReferences();
                        baseAllRefs.RemoveDuplications();
                        dsBaseObjs = Cntx.GetDataSet(baseAllRefs, "Name,Version", "Name,Version");
                        AlfaDataSet bsUsages = BusinessServiceManager.GetObjectProvidedServices(Cntx, baseAllRefs);
                        bsRefs = bsUsages.GetRowsReferences();
                        bsRefs.RemoveDuplications();
                        SetBDataForBServices(bsRefs);
                    }
                    else
                    {
                        sql2 = new AlfaSql(objectClassName, "BusinessDataUsage.Data");
                        sql2.Join = "INNERJOIN BusinessDataUsage ON BusinessDataUsage.Object = " + objectClassName + ".REFSTR";
                        sql2.Where = "(AND BusinessDataUsage.Data CONTAINSOR '" + bdAllRefs.ToCommaString() + "'";
                        if (objState != "")
                            sql2.Where = sql2.Where + " " + objectClassName + ".ObjectState = '" + objState + "'";
                        sql2.Where = sql2.Where + ")";
                        dsBaseObjs = Cntx.GetDataSet(sql2);
                        baseAllRefs = dsBaseObjs.GetRowsReferences();
                        baseAllRefs.RemoveDuplications();
                        dsBaseObjs = Cntx.GetDataSet(baseAllRefs, "Name,Version", "Name,Version");
                    }
                    break;
                // ComponentCategory or ComponentGroup: the rows are components in the group or
                // category, built the same way as the Domain case.
                case "ComponentCategory":
                case "ComponentGroup":
                    objectClassName = "Component";
                    showProps = "Name,Version";
                    if (bUseBusinessServices)
                    {
                        AlfaSql sql = new AlfaSql(objectClassName, "Name,Version", "Name,Version");
                        sql.Where = "(AND ";
                        if (baseClassName.Equals("ComponentGroup"))
                            sql.Where = sql.Where + " ComponentGroups contains '" + anObject.BaseReference.ToString() + "'";
                        else
                            sql.Where = sql.Where + " Category Contains '" + anObject.BaseReference.ToString() + "'";
                        if (objState != "")
                            sql.Where = sql.Where + " ObjectState = '" + objState + "'";
                        sql.Where = sql.Where + ")";
                        dsBaseObjs = Cntx.GetDataSet(sql);
                        baseAllRefs = dsBaseObjs.GetRowsReferences();
                        baseAllRefs.RemoveDuplications();
                        AlfaDataSet bsUsages = BusinessServiceManager.GetObjectProvidedServices(Cntx, baseAllRefs);
                        bsRefs = bsUsages.GetRowsReferences();
                        bsRefs.RemoveDuplications();
                        SetBDataForBServices(bsRefs);
                    }
                    else
                    {
                        AlfaSql sql = new AlfaSql(objectClassName, "BusinessDataUsage.Data");
                        sql.Join = "LEFTJOIN BusinessDataUsage ON BusinessDataUsage.Object = " + objectClassName + ".REFSTR";
                        sql.Where = "(AND ";
                        if (baseClassName == "ComponentGroup")
                            sql.Where = sql.Where + " " + objectClassName + ".ComponentGroups CONTAINS '" + anObject.BaseReference.ToString() + "'";
                        else
                            sql.Where = sql.Where + " " + objectClassName + ".Category = '" + anObject.BaseReference.ToString() + "'";
                        if (objState != "")
                            sql.Where = sql.Where + " " + objectClassName + ".ObjectState = '" + objState + "'";
                        sql.Where = sql.Where + ")";
                        dsBaseObjs = Cntx.GetDataSet(sql);
                        bdAllRefs = dsBaseObjs.GetColumnRefArray("BusinessDataUsage.Data");
                        bdAllRefs.RemoveDuplications();
                        baseAllRefs = dsBaseObjs.GetRowsReferences();
                        baseAllRefs.RemoveDuplications();
                        dsBaseObjs = Cntx.GetDataSet(baseAllRefs, "Name,Version", "Name,Version");
                    }
                    break;
                // BusinessFunction: the rows are the providers of the function's services. The row
                // class comes from the context's ObjectClass, defaulting to Application, and
                // service mode is forced on.
                case "BusinessFunction":
                    bAllwaysUseBusinessServices = true;
                    showProps = "Name";
                    objectClassName = Cntx.GetStrValue(anObject.ContextReference, "ObjectClass");
                    if (objectClassName.Trim() == "")
                        objectClassName = "Application";
                    bShowAllData = Cntx.GetBoolValue(anObject.ContextReference, "ShowAllData");
                    int objClsId = Cntx.GetClassId(objectClassName);
                    AlfaSql bsSql = new AlfaSql("BusinessService", "Name,Provider,Provider.ObjectState", "");
                    bsSql.Where = "(AND Function = '" + anObject.BaseReference.ToString() + "' ";
                    bsSql.Where = bsSql.Where + " Provider typeOf '" + objClsId.ToString() + "')";
                    dsBServices = Cntx.GetDataSet(bsSql);
                    // The state filter is applied to the loaded services by their provider's
                    // ObjectState, not in the query.
                    if (objState != "")
                    {
                        for (int j = 0; j < dsBServices.Count; j++)
                        {
                            if (dsBServices.GetString(j, "Provider.ObjectState") != objState)
                            {
                                // Stepping j back after RemoveAt makes the row that moved into
                                // position j get checked too.
                                dsBServices.Rows.RemoveAt(j);
                                j = j - 1;
                            }
                        }
                    }
                    // Distinct providers become the matrix rows; the function's services become
                    // the allowed child rows.
                    baseAllRefs = dsBServices.GetColumnRefArray("Provider");
                    baseAllRefs.RemoveDuplications();
                    dsBaseObjs = Cntx.GetDataSet(baseAllRefs, "Name,Version", "Name,Version");
                    bsRefs = dsBServices.GetRowsReferences();
                    // Data columns come from the function's services only, before bShowAllData has
                    // a chance to widen bsRefs.
                    SetBDataForBServices(bsRefs);

                    // ShowAllData nests every service the providers offer. The columns stay
                    // limited to the data of the function's services, which were collected above.
                    if (bShowAllData)
                    {
                        AlfaDataSet bsUsages = BusinessServiceManager.GetObjectProvidedServices(Cntx, baseAllRefs);
                        bsRefs = bsUsages.GetRowsReferences();
                        bsRefs.RemoveDuplications();
                        dsBServices = Cntx.GetDataSet(bsRefs, "Name", "Name");
                        bsRefs = dsBServices.GetRowsReferences();
                    }
                    break;

                // BusinessObject: the data columns are business data whose Type is in the list
                // returned for the base business object.
                case "BusinessObject":
                    showProps = "Name,Version";
                    objectClassName = Cntx.GetStrValue(anObject.ContextReference, "ObjectClass");
                    if (objectClassName.Trim() == "")
                        objectClassName = "Application";
                    bShowAllData = Cntx.GetBoolValue(anObject.ContextReference, "ShowAllData");
                    bdAllRefs = BusinessObjectManager.GetAllChildBusinessObjects(Cntx, anObject.BaseReference);
                    AlfaSql bdSql = new AlfaSql("BusinessData", "");
                    bdSql.Where = "Type CONTAINSOR '" + bdAllRefs.ToCommaString() + "'";
                    AlfaDataSet ds = Cntx.GetDataSet(bdSql);
                    bdAllRefs = ds.GetRowsReferences();
                    bdAllRefs.RemoveDuplications();
                    // With no matching data every set is emptied and the method returns before the
                    // dsData load.
                    if (bdAllRefs.Count == 0)
                    {
                        baseAllRefs = new AlfaRefArray();
                        dsBaseObjs = Cntx.CreateDataSet();
                        dsBServices = Cntx.CreateDataSet();
                        dsData = Cntx.CreateDataSet();
                        return;
                    }
                    // With services, the rows are providers of services that use any of the data,
                    // filtered by provider class and state. The child rows are then every service
                    // those providers offer, not only the ones using the data.
                    if (bUseBusinessServices)
                    {
                        objClsId = Cntx.GetClassId(objectClassName);
                        bdSql = new AlfaSql("BusinessService", "BusinessService.Name,BusinessService.Provider,BusinessDataUsage.Data");
                        // Two joins separated by a line break: one to the provider class for its
                        // ObjectState, one to the usage records of the services.
                        bdSql.Join = "INNERJOIN " + objectClassName + " ON BusinessService.Provider = " + objectClassName + ".REFSTR\r\n" +
                            "INNERJOIN BusinessDataUsage ON BusinessDataUsage.Object = BusinessService.REFSTR";
                        bdSql.Where = "(AND BusinessDataUsage.Data CONTAINSOR '" + bdAllRefs.ToCommaString() + "'";
                        if (objState != "")
                            bdSql.Where = bdSql.Where + " " + objectClassName + ".ObjectState = '" + objState + "'";
                        bdSql.Where = bdSql.Where + ")";
                        dsBServices = Cntx.GetDataSet(bdSql);
                        bsRefs = dsBServices.GetRowsReferences();
                        bsRefs.RemoveDuplications();
                        dsBServices = Cntx.GetDataSet(bsRefs, "Name,Provider", "Name");
                        baseAllRefs = dsBServices.GetColumnRefArray("Provider");
                        baseAllRefs.RemoveDuplications();
                        dsBaseObjs = Cntx.GetDataSet(baseAllRefs, "Name,Version", "Name,Version");
                        baseAllRefs = dsBaseObjs.GetRowsReferences();
                        baseAllRefs.RemoveDuplications();
                        AlfaDataSet bsUsages = BusinessServiceManager.GetObjectProvidedServices(Cntx, baseAllRefs);
                        bsRefs = bsUsages.GetRowsReferences();
                    }
                    else
                    {
                        // Without services, the rows are objects of objectClassName with a usage
                        // record of any of the data, deduplicated and reloaded with Name,Version.
                        bdSql = new AlfaSql(objectClassName, "BusinessDataUsage.Data", "");
                        bdSql.Join = "INNERJOIN BusinessDataUsage ON BusinessDataUsage.Object = " + objectClassName + ".REFSTR";
                        bdSql.Where = "(AND BusinessDataUsage.Data CONTAINSOR '" + bdAllRefs.ToCommaString() + "'";
                        if (objState != "")
                            bdSql.Where = bdSql.Where + " " + objectClassName + ".ObjectState = '" + objState + "'";
                        bdSql.Where = bdSql.Where + ")";
                        dsBaseObjs = Cntx.GetDataSet(bdSql);
                        if (bShowAllData)
                        {
                            bdAllRefs.Adjoin(dsBaseObjs.GetColumnRefArray("BusinessDataUsage.Data"));
                            bdAllRefs.RemoveDuplications();
                        }
                        baseAllRefs = dsBaseObjs.GetRowsReferences();
                        baseAllRefs.RemoveDuplications();
                        dsBaseObjs = Cntx.GetDataSet(baseAllRefs, "Name,Version", "Name,Version");
                    }
                    break;
                // Unrecognised base classes change nothing, so the sets and objectClassName keep
                // their values from earlier calls.
                default:
                    break;
            }
            if (bdAllRefs.Count != 0)
            {
                // One native query loads name, version and type name for all data at once. The
                // WHERE join to BUSINESSOBJECT keeps only data whose type row exists.
                string sqlText = $"SELECT BD.REFSTR BDREFSTR, BD.NAME BDName, BD.Version BDVersion, BO.NAME BONAME FROM BUSINESSDATA BD, BUSINESSOBJECT BO WHERE BD.A_TYPE = BO.REFSTR AND BD.REFSTR IN {bdAllRefs.ToString_NativeSql()}";
                dsData = Cntx.ModelSource.GetDataSetSql(sqlText);
                // Row references come from the BDREFSTR column, which is then dropped. The renames
                // expect upper-case column names from the result and give the same names the other
                // datasets use.
                dsData.SetRowReferenceFromColumn("BDREFSTR");
                dsData.RemoveColumn("BDREFSTR");
                dsData.RenameColumn("BDNAME", "Name");
                dsData.RenameColumn("BDVERSION", "Version");
                dsData.RenameColumn("BONAME", "Type.Name");
            }
            else
            {
                // With no data an empty dataset with the same three columns is built, so code
                // reading Name, Version or Type.Name still finds them.
                dsData = Cntx.CreateDataSet();
                dsData.AddColumn("Name", AlfaValueType.String, false);
                dsData.AddColumn("Version", AlfaValueType.String, false);
                dsData.AddColumn("Type.Name", AlfaValueType.String, false);
            }
            // bdAllRefs becomes the refs of the rows actually loaded, dropping any data the query
            // above did not return.
            bdAllRefs = dsData.GetRowsReferences();
        }

        /// <summary>
        /// Reads every usage record of the given services and adjoins each service ref to bsRefs
        /// and each used data ref to bdAllRefs, then loads the services' names into dsBServices.
        /// bdAllRefs is extended, not replaced.
        /// </summary>
        protected void SetBDataForBServices(AlfaRefArray bsRefs)
        {
            // With no services nothing is queried, and dsBServices keeps its previous content.
            if (bsRefs.Count == 0)
                return;
            string sql = $"SELECT BDU.OBJECT ANOBJECT, BDU.DATA ADATA FROM BUSINESSDATAUSAGE BDU, BUSINESSSERVICE BS WHERE BDU.OBJECT = BS.REFSTR AND BS.REFSTR IN {bsRefs.ToString_NativeSql()}";
            AlfaDataSet usages = Cntx.ModelSource.GetDataSetSql(sql);
            for (int i = 0; i < usages.Count; i++)
            {
                AlfaReference objRef = usages.GetReference(i, "ANOBJECT");
                bsRefs.Adjoin(objRef);
                objRef = usages.GetReference(i, "ADATA");
                bdAllRefs.Adjoin(objRef);
            }
            dsBServices = Cntx.GetDataSet(bsRefs, "Name", "");
        }

        protected string GetCrudString(int idx, AlfaDataSet dsBSUsages, bool bAppendIO)
        {
            string crudStr = "";
            if (dsBSUsages.GetBool(idx, "Create"))
                crudStr = crudStr + "C";
            if (dsBSUsages.GetBool(idx, "Read"))
                crudStr = crudStr + "R";
            if (dsBSUsages.GetBool(idx, "Update"))
                crudStr = crudStr + "U";
            if (dsBSUsages.GetBool(idx, "Delete"))
                crudStr = crudStr + "D";
            if (dsBSUsages.GetBool(idx, "Processing"))
                crudStr = crudStr + "P";
            if (bAppendIO)
            {
                string ioStr = "";
                if (dsBSUsages.GetBool(idx, "IsInput"))
                    ioStr = ioStr + "I";
                if (dsBSUsages.GetBool(idx, "IsOutput"))
                    ioStr = ioStr + "O";
                if (ioStr != "")
                    crudStr = crudStr + "  " + ioStr;
            }
            return crudStr;
        }

        /// <summary>
        /// Returns one string per bdRefs entry, in bdRefs order, so the list length always equals
        /// bdRefs.Count. Each entry is taken from the object's usage of that data, or is "" when
        /// there is none.
        /// </summary>
        protected AlfaStrArray GetBDataCRUDs(AlfaReference objRef, bool bAppendIO)
        {
            AlfaStrArray ret = new AlfaStrArray();
            AlfaSql sql = new AlfaSql("BusinessDataUsage", "Data,Create,Read,Update,Delete,Processing,IsInput,IsOutput", "");
            // Loads every usage record of the object at once instead of one query per data item.
            sql.Where = "Object contains '" + objRef.ToString() + "'";
            AlfaDataSet dsBSUsages = Cntx.GetDataSet(sql);
            AlfaRefArray usedBDatasRefs = dsBSUsages.GetColumnRefArray("Data");
            for (int j = 0; j < bdRefs.Count; j++)
            {
                // The position in the Data column array is used as the row index into dsBSUsages.
                // When one data item has several usage rows, only the first one found is shown.
                int usageIdx = usedBDatasRefs.IndexOf(bdRefs[j]);
                string crudStr = "";
                if (usageIdx != -1)
                {
                    crudStr = GetCrudString(usageIdx, dsBSUsages, bAppendIO);
                }
                ret.Add(crudStr);
            }
            return ret;
        }
    }
}
