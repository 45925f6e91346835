/*
 * Serves five presentation handlers, registered through AlfaClass attributes, that show and edit
 * BusinessFunction objects and what uses them. The root and sub-function handlers load business
 * functions, either the top-level ones or the ConsistsOf children of the base object, and build
 * column headers for them. Their add handlers move, link or categorize functions, with a check
 * that rejects hierarchy loops. The usage matrix sets business processes against applications that
 * provide business services for the base function, and the usage report groups providers of one
 * class with their service captions. Each handler method catches any exception and records it in
 * the presentation object's ErrorState instead of throwing. The matrix keeps class ids in fields
 * that OnGetData sets and OnBeforeNavigate reads, so navigation depends on OnGetData having run
 * first on the same instance.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Web;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Linq;
using MibeNor;

namespace ITPlanSolution
{
    /// <summary>
    /// Lists the top-level business functions and handles importing a capability map and detaching
    /// functions from their parents.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class BFN_RootFunctions : ObjectRelationDataSet
   {
        public BFN_RootFunctions() : base() { }

        /// <summary>
        /// DataSet is cleared first and assigned only at the end, so if any step throws, the view
        /// is left with no data set and the error is recorded instead.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // A null indicates that we want to force a reload
                anObject.DataSet = null;

                ReadDefinition(anObject);

                string cProps = vx.GetClassShowProps("BusinessFunction");
                string sProps = vx.GetClassSortProps("BusinessFunction");
                cProps = ObjectDataSetDef.CombineShowSort(cProps, sProps);

                AlfaSql sql = new AlfaSql("BusinessFunction", cProps, sProps);
                // A root is a function with no BelongsTo parent that also has a LevelIDNum; a
                // parentless function without a LevelIDNum is left out of this list.
                sql.Where = "(AND BelongsTo IS NULL LevelIDNum IS NOT NULL)";

                AlfaDataSet ds = Cntx.GetDataSet(sql);
                // LevelIDNum is dropped after the query, so the loop below builds no column
                // definition for it.
                ds.RemoveColumn("LevelIDNum");

                // Create data set definition
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;

                // Turn off numbering of rows
                ds.Info.ShowRowNumbers = false;

                // Now create the col defs that the alfa expects
                for(int i=0; i < ds.Columns.Count; i++)
                {
                    // Each remaining column gets a header from the BusinessFunction property
                    // alias, passed through Tr.Translate, and a width from
                    // GetDataSetColDefaultWidth.
                    string cName = ds.Columns[i];
                    string cAlias = vx.GetClassPropertyAlias("BusinessFunction", cName);
                    int defWidth = GetDataSetColDefaultWidth("BusinessFunction", cName);

                    ds.Info.CreateColInfo(Tr.Translate(cAlias), ds.Columns.IndexOf(cName), defWidth);
                }

                // Assign set so that it is presented by the alfa
                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                // Any failure is stored on the presentation object, and DataSet stays null because
                // it was cleared at the start.
                anObject.ErrorState.Set(e, AppError.Exception);
            }

        }

        /// <summary>
        /// The action name picks the behaviour, and any name not listed here goes to the base
        /// handler.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "ImportCapabilityMap":

                        // The reference carried by the action is handed to a new CapabilityManager
                        // built on the same context.
                        CapabilityManager cManager = new CapabilityManager(Cntx);
                        cManager.ImportCapabilityMap(anInfo.Reference);

                        break;
                    case "MoveBusinessFunction":

                        // Reads the BelongsTo value of every object in anInfo.RefBlock, and the
                        // result has one row per object.
                        AlfaDataSet set = Cntx.GetDataSet(anInfo.RefBlock, "BelongsTo", "");

                        // Removes each object's BelongsTo link so it becomes a root function.
                        // Objects whose parent reference is empty are skipped.
                        for(int i=0; i< set.Count; i++)
                        {
                            AlfaReference parent = set.GetReference(i, "BelongsTo");
                            if (!parent.IsEmpty)
                            {
                                Cntx.RemoveRelation(set[i].Reference, "BelongsTo", parent);
                            }
                        }

                        break;
                    default:
                        base.OnAddInstance(anObject, anInfo);
                        break;
                }


            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        /// <summary>
        /// No case is handled here, so every action goes to the base handler, but inside this try
        /// so that an exception ends up in ErrorState.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    default:
                        base.OnExecuteAction(anObject, anInfo);
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

    }

    /// <summary>
    /// Lists and edits the ConsistsOf children of the base business function.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class BFN_SubFunctions : ObjectRelationDataSet
    {
        public BFN_SubFunctions() : base() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // A null indicates that we want to force a reload
                anObject.DataSet = null;

                // Check if instance has any ConsistsOf  
                AlfaRefArray consRA = Cntx.GetRefArrayValue(anObject.BaseReference, "ConsistsOf");
                // With no ConsistsOf entries the method returns before ReadDefinition, leaving
                // DataSet null.
                if (consRA.Count == 0) // nothing
                    return;

                ReadDefinition(anObject);

                string cProps = vx.GetClassShowProps("BusinessFunction");
                string sProps = vx.GetClassSortProps("BusinessFunction");
                cProps = ObjectDataSetDef.CombineShowSort(cProps, sProps);

                // The set is built straight from the child references rather than from a query,
                // using the same combined property lists as the root list.
                AlfaDataSet ds = Cntx.GetDataSet(consRA, cProps, sProps);
                // As in the root list, LevelIDNum is removed so it gets no column definition.
                ds.RemoveColumn("LevelIDNum");

                // Create data set definition
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;

                // Turn off numbering of rows
                ds.Info.ShowRowNumbers = false;

                // Now create the col defs that the alfa expects
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    string cName = ds.Columns[i];
                    string cAlias = vx.GetClassPropertyAlias("BusinessFunction", cName);
                    int defWidth = GetDataSetColDefaultWidth("BusinessFunction", cName);

                    ds.Info.CreateColInfo(Tr.Translate(cAlias), ds.Columns.IndexOf(cName), defWidth);
                }

                // Assign set so that it is presented by the alfa
                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }

        }
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // A newly created object is linked as a ConsistsOf child of the base object.
                Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Collects all objects reached from the base object by following BelongsTo
                // recursively. Adding any of them as a ConsistsOf child is rejected as a loop.
                AlfaRefArray beneathRA = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo");
                for (int i = 0; i < anInfo.RefBlock.Count; i++)
                {
                    AlfaReference progRef = anInfo.RefBlock[i];
                    if (beneathRA.Contains(progRef))
                    {
                        // The check runs per item inside the loop, so items earlier in RefBlock
                        // are already linked when a later one throws, and the rest are not
                        // processed.
                        throw new QuanoLix.AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the hierarchy."));
                    }
                    Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", progRef);
                }                
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }
     

        /// <summary>
        /// Has no cases of its own. Every action goes to the base handler, with exceptions recorded
        /// in ErrorState.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    default:
                        base.OnExecuteAction(anObject, anInfo);
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }


    }

    /// <summary>
    /// Lists business functions that have no Category and assigns a Category to the selected rows.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class BFN_UnassignedObjects : ObjectRelationDataSet
    {
        public BFN_UnassignedObjects() : base() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // A null indicates that we want to force a reload
                anObject.DataSet = null;

                ReadDefinition(anObject);

                string cProps = vx.GetClassShowProps("BusinessFunction");
                string sProps = vx.GetClassSortProps("BusinessFunction");

                // With no configured show properties it falls back to Name,Status sorted by Name.
                // Unlike the other lists, sort properties are not merged in and no column info is
                // built, so the set is shown as queried.
                if(cProps == "")
                {
                    cProps = "Name,Status";
                    sProps = "Name";
                }

                AlfaSql sql = new AlfaSql("BusinessFunction", cProps, sProps);
                sql.Where = "Category IS NULL";

                AlfaDataSet ds = Cntx.GetDataSet(sql);

                // Assign set so that it is presented by the alfa
                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The cast requires a data-set presentation object, and any other object raises
                // InvalidCastException, which is caught below. Each selected row gets a Category
                // relation to anInfo.Reference, and an empty selection does nothing.
                AlfaRefArray refs = ((AlfaPresentationDataSet)anObject).DataSet.Selection;
                for (int i = 0; i < refs.Count; i++)
                {
                    Cntx.AddRelation(refs[i], "Category", anInfo.Reference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

    }

    /// <summary>
    /// Builds a matrix for the base business function, with process providers of its business
    /// services along the top, application providers down the side, and cells where a process
    /// service meets an application service.
    /// </summary>
    [ AlfaClass("PresentationObjectHandler")]
    public class BFN_UsageMatrix : AlfaExecutable
    {
        

        /// <summary>
        /// Set in OnGetData and read again in OnBeforeNavigate. They hold 0 until OnGetData has run
        /// on this instance.
        /// </summary>
        int iBP;
        int iApp;

        public BFN_UsageMatrix() : base() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaMatrix anObject)
        {
            try
            {
                iBP = Cntx.GetClassId("BusinessProcess");
                iApp = Cntx.GetClassId("Application");

                AlfaReference busFunc = anObject.BaseReference;

                // Get BusinessServices
                AlfaSql busServiceSql = new AlfaSql("BusinessService", "Provider,ConsumedServices,ProvidedServices");
                // Selects every BusinessService whose Function contains the base reference, whose
                // string form is spliced into the clause.
                busServiceSql.Where = "Function Contains '" + busFunc + "'";
                AlfaDataSet busServices = Cntx.GetDataSet(busServiceSql);

                // Process providers
                AlfaRefArray allProviders = busServices.GetColumnRefArray("Provider");

                // The copy is filtered by RemoveIfClass with iBP and false. The result is used as
                // the process providers: its count sets the matrix width and bpSet supplies the
                // process headers.
                AlfaRefArray bpProviders = new AlfaRefArray(allProviders);
                bpProviders.RemoveIfClass(iBP, false);

                // Sorted by LevelIDNum, which is then dropped, so only LevelID and Name are left
                // to build each header image.
                AlfaDataSet bpSet = Cntx.GetDataSet(bpProviders, "LevelIDNum,LevelID,Name", "LevelIDNum");
                bpSet.RemoveColumn("LevelIDNum");

                AlfaRefArray appProviders = new AlfaRefArray(allProviders);
                appProviders.RemoveIfClass(iApp, false);

                // Applications are sorted by Name then Version, and ObjectState enum values are
                // translated because that text becomes a header attribute below.
                AlfaDataSet appSet = Cntx.GetDataSet(appProviders, "Name,Version,ObjectState", "Name,Version");
                appSet.TranslateEnumValues("ObjectState");

                // Setup matrix
                anObject.MatrixSize = new Size(bpProviders.Count + 1, appSet.Count + 1);

                MatrixAttribute att = null;

                // Horizontal - business services vs business processes
                // Vertical - business services vs applications

                // Business function first cell
                string bfName = Cntx.GetStrValue(busFunc, "Name");
                anObject.CreateItem(0, 0, new AlfaRefImage(busFunc, bfName));

                // Shift business processes up
                for (int i = 0; i < bpSet.Count; i++)
                {
                    // Process headers take positions 0,1 onward, one per bpSet row in LevelIDNum
                    // order.
                    anObject.CreateItem(0, i+1, bpSet.GetRefImage(i, " "));
                }

                // Shift applications left
                for (int i = 0; i < appSet.Count; i++)
                {
                    // Application headers take positions 1,0 onward, labelled with Name and
                    // Version joined by a space.
                    AlfaMatrixItem appCell = anObject.CreateItem(i + 1, 0, appSet.GetRefImage(i, "Name,Version", " "));

                    // Attributes to signify obsolate app
                    att = new MatrixAttribute(appSet.GetString(i, "ObjectState"), 0);
                    appCell.AddAttribute(att);
                }

                // Calculate usage matrix
                for (int i = 0; i < busServices.Count; i++)
                {
                    // Each pair of a process-provided service i and an application-provided
                    // service j yields a cell, so the work grows with the square of the service
                    // count, plus one BusinessSupport query per pair.
                    AlfaReference thisP = busServices.GetReference(i, "Provider");
                    if (thisP.ClassId == iBP)
                    {
                        for (int j = 0; j < busServices.Count; j++)
                        {
                            AlfaReference otherP = busServices.GetReference(j, "Provider");
                            if (otherP.ClassId == iApp)
                            {

                                // Rows.IndexOf finds the provider's position in the sorted header
                                // sets, and the +1 steps past the header row and column.
                                int appY = appSet.Rows.IndexOf(otherP);
                                int bpX = bpSet.Rows.IndexOf(thisP);

                                // Two items are created at the same position, one holding the
                                // process's service and one holding the application's service,
                                // each coloured from its provider's item definition.
                                AlfaMatrixItem bpCell = anObject.CreateItem(appY + 1, bpX + 1, "Business Service Request");
                                bpCell.Reference = busServices[i].Reference;
                                bpCell.BColor = anObject.GetItemDef(thisP).BColor;

                                AlfaMatrixItem appCell = anObject.CreateItem(appY + 1, bpX + 1, "Application Service");
                                appCell.Reference = busServices[j].Reference;
                                appCell.BColor = anObject.GetItemDef(otherP).BColor;

                                // Get the consumed and provided services of the business processes and application
                                AlfaRefArray bpServConsumed = busServices.GetRefArray(i, "ConsumedServices");
                                AlfaRefArray bpServProvided = busServices.GetRefArray(j, "ProvidedServices");

                                // Supported and Consumed are added only when both directions hold:
                                // the process service lists the application service in
                                // ConsumedServices and the application service lists the process
                                // service in ProvidedServices.
                                if(bpServConsumed.Contains(busServices[j].Reference) 
                                    && bpServProvided.Contains(busServices[i].Reference))
                                {
                                    // Attributes to signify supported
                                    att = new MatrixAttribute("Supported", 0);
                                    bpCell.AddAttribute(att);

                                    att = new MatrixAttribute("Consumed", 0);
                                    appCell.AddAttribute(att);
                                }

                                // Calculate if exists any business supporting relation for these entities
                                busServiceSql = new AlfaSql("BusinessSupport", "");
                                busServiceSql.Where = "(AND XObject Contains '" + thisP +
                                    "' Object Contains '" + otherP + "' BusinessServices ContainsOR '" +
                                    busServices[j].Reference + "')";
                                AlfaDataSet busSupport = Cntx.GetDataSet(busServiceSql);

                                // The count becomes text on both cells, created with 2 as its
                                // second argument where the other attributes use 0. For example,
                                // three matches give "BusSup = 3".
                                att = new MatrixAttribute(string.Format("BusSup = {0}", busSupport.Count), 2);
                                bpCell.AddAttribute(att);
                                appCell.AddAttribute(att);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        /// <summary>
        /// Chooses the object view from the class of the clicked service's Provider: processes open
        /// BSVC_ObjectView_Process and applications open BSVC_ObjectView. Any other class leaves
        /// anInfo.View as it was.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference provider = Cntx.GetRefValue(anInfo.Reference, "Provider");
                // Compares against iBP and iApp cached by OnGetData, so if OnGetData has not run
                // on this instance both are 0.
                if (provider.ClassId == iBP)
                {
                    anInfo.View = "ObjectView:BSVC_ObjectView_Process";
                }

                if (provider.ClassId == iApp)
                {
                    anInfo.View = "ObjectView:BSVC_ObjectView";
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }

        }


    }

    /// <summary>
    /// Lists providers of one class that serve the base function, as a header row per provider
    /// followed by one row per business service it provides.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class BFN_UsageReport : AlfaExecutable
    {
        public BFN_UsageReport() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                // ControlParameters gives the provider class name. Only Application,
                // BusinessProcess and MarketProduct produce data, and any other name leaves
                // DataSet null.
                string cName = anObject.ControlParameters;

                int iClass = Cntx.GetClassId(cName);

                SolutionOptions som = SolutionOptionsManager.GetOptions(Cntx);

                AlfaSql sql;
                AlfaDataSet src, set;
                AlfaReference lastBF;
                int i;

                switch(cName)
                {
                    case "Application":

                        // Get Business Services for the business function
                        sql = new AlfaSql("Application", "Application.Name,Application.Version,BusinessService.Caption," +
                            "BusinessFunction.LevelID,BusinessFunction.LevelIDNum,BusinessFunction.Name,BusinessService.RefStr", 
                            "Application.Name,Application.Version,BusinessFunction.LevelIDNum,BusinessFunction.Name");
                        // Joins each provider to its BusinessService through Provider and to the
                        // BusinessFunction through Function, filtered to the base function, so
                        // each src row is one provider and service pair.
                        sql.Join = "InnerJoin BusinessService ON BusinessService.Provider = Application.RefStr\r\n" +
                            "InnerJoin BusinessFunction ON BusinessService.Function = BusinessFunction.RefStr";
                        sql.Where = "BusinessFunction.RefStr = '" + anObject.BaseReference + "'";
                        src = Cntx.GetDataSet(sql);
                        BusinessServiceManager.ReplaceNameWithCaption(Cntx, src, "BusinessFunction.Name", "BusinessService.Caption");

                        // After the joins, the loop below reads only Application.Name for the
                        // provider label and BusinessFunction.Name for the service label.
                        src.JoinColumns("Application.Name,Application.Version", "Application.Name");
                        src.JoinColumns("BusinessFunction.LevelID,BusinessFunction.Name", "BusinessFunction.Name");

                        // Create set with missing header columns
                        set = src.CreateEmptyCopy(false);

                        // src is sorted by provider, so rows with the same reference are adjacent.
                        // A new reference adds a header row with the provider name and then a row
                        // for the service, while a repeated one fills only the row added at the
                        // top of the loop. For example, A with S1 and S2 and then B with S3 gives
                        // rows A, S1, S2, B, S3.
                        lastBF = AlfaReference.Empty;
                        for (i = 0; i < src.Count; i++)
                        {
                            set.AddEmptyRow();
                            if (!src[i].Reference.Equals(lastBF))
                            {
                                lastBF = src[i].Reference;
                                set[set.Count - 1].Reference = src[i].Reference;
                                set.PutValue(set.Count - 1, "Application.Name", src.GetString(i, "Application.Name"));

                                set.AddEmptyRow();
                                AlfaReference busServiceRef = new AlfaReference(src.GetString(i, "BusinessService.RefStr"));
                                set[set.Count - 1].Reference = busServiceRef;
                                set.PutValue(set.Count - 1, "BusinessFunction.Name", src.GetString(i, "BusinessFunction.Name"));                                
                            }
                            else
                            {
                                AlfaReference busServiceRef = new AlfaReference(src.GetString(i, "BusinessService.RefStr"));
                                set[set.Count - 1].Reference = busServiceRef;
                                set.PutValue(set.Count - 1, "BusinessFunction.Name", src.GetString(i, "BusinessFunction.Name"));
                            }
                            
                        }

                        // Now create the data set with new join column
                        set.SortColumns.Clear();
                        set.Info = new AlfaDataSetInfo();
                        set.Info.ShowRowNumbers = false;
                        // set was made by CreateEmptyCopy of src, and column indexes read from src
                        // are used for it, giving widths of 30 and 70.
                        set.Info.CreateColInfo(SolTr.Translate("Application"), src.GetColIndex("Application.Name"), 30);
                        set.Info.CreateColInfo(SolTr.Translate("Business Service"), src.GetColIndex("BusinessFunction.Name"), 70);

                        anObject.DataSet = set;                        


                        break;
                    // Same grouping as the Application case, with the process LevelID joined into
                    // the process name column.
                    case "BusinessProcess":

                        // Get Business Services for the business function
                        sql = new AlfaSql("BusinessProcess", "BusinessProcess.Name,BusinessProcess.LevelID,BusinessProcess.LevelIDNum,BusinessService.Caption," +
                            "BusinessFunction.LevelID,BusinessFunction.LevelIDNum,BusinessFunction.Name,BusinessService.RefStr",
                            "BusinessProcess.LevelIDNum,BusinessProcess.Name,BusinessFunction.LevelIDNum,BusinessFunction.Name");
                        sql.Join = "InnerJoin BusinessService ON BusinessService.Provider = BusinessProcess.RefStr\r\n" +
                            "InnerJoin BusinessFunction ON BusinessService.Function = BusinessFunction.RefStr";
                        sql.Where = "BusinessFunction.RefStr = '" + anObject.BaseReference + "'";
                        src = Cntx.GetDataSet(sql);
                        BusinessServiceManager.ReplaceNameWithCaption(Cntx, src, "BusinessFunction.Name", "BusinessService.Caption");

                        src.JoinColumns("BusinessProcess.LevelID,BusinessProcess.Name", "BusinessProcess.Name");
                        src.JoinColumns("BusinessFunction.LevelID,BusinessFunction.Name", "BusinessFunction.Name");

                        // Create set with missing header columns
                        set = src.CreateEmptyCopy(false);

                        // The same header-then-service pattern, keyed on the process row
                        // reference.
                        lastBF = AlfaReference.Empty;
                        for (i = 0; i < src.Count; i++)
                        {
                            set.AddEmptyRow();
                            if (!src[i].Reference.Equals(lastBF))
                            {
                                lastBF = src[i].Reference;
                                set[set.Count - 1].Reference = src[i].Reference;
                                set.PutValue(set.Count - 1, "BusinessProcess.Name", src.GetString(i, "BusinessProcess.Name"));

                                set.AddEmptyRow();
                                AlfaReference busServiceRef = new AlfaReference(src.GetString(i, "BusinessService.RefStr"));
                                set[set.Count - 1].Reference = busServiceRef;
                                set.PutValue(set.Count - 1, "BusinessFunction.Name", src.GetString(i, "BusinessFunction.Name"));
                            }
                            else
                            {
                                AlfaReference busServiceRef = new AlfaReference(src.GetString(i, "BusinessService.RefStr"));
                                set[set.Count - 1].Reference = busServiceRef;
                                set.PutValue(set.Count - 1, "BusinessFunction.Name", src.GetString(i, "BusinessFunction.Name"));
                            }
                        }

                        // Now create the data set with new join column
                        set.SortColumns.Clear();
                        set.Info = new AlfaDataSetInfo();
                        set.Info.ShowRowNumbers = false;
                        // The headers mirror the Application case, with the second column labelled
                        // as a service request.
                        set.Info.CreateColInfo(SolTr.Translate("Business Process"), src.GetColIndex("BusinessProcess.Name"), 30);
                        set.Info.CreateColInfo(SolTr.Translate("Business Service Request"), src.GetColIndex("BusinessFunction.Name"), 70);

                        anObject.DataSet = set;

                        break;
                    // A market product has no level columns, so only the function label is joined
                    // before grouping.
                    case "MarketProduct":
                        sql = new AlfaSql("MarketProduct", "MarketProduct.Name,BusinessService.Caption," +
                            "BusinessFunction.LevelID,BusinessFunction.LevelIDNum,BusinessFunction.Name,BusinessService.RefStr",
                            "MarketProduct.Name,BusinessFunction.LevelIDNum,BusinessFunction.Name");
                        sql.Join = "InnerJoin BusinessService ON BusinessService.Provider = MarketProduct.RefStr\r\n" +
                            "InnerJoin BusinessFunction ON BusinessService.Function = BusinessFunction.RefStr";
                        sql.Where = "BusinessFunction.RefStr = '" + anObject.BaseReference + "'";
                        src = Cntx.GetDataSet(sql);
                        BusinessServiceManager.ReplaceNameWithCaption(Cntx, src, "BusinessFunction.Name", "BusinessService.Caption");

                        src.JoinColumns("BusinessFunction.LevelID,BusinessFunction.Name", "BusinessFunction.Name");

                        // Create set with missing header columns
                        set = src.CreateEmptyCopy(false);

                        // Groups services under each market product in the same way as the cases
                        // above.
                        lastBF = AlfaReference.Empty;
                        for (i = 0; i < src.Count; i++)
                        {
                            set.AddEmptyRow();
                            if (!src[i].Reference.Equals(lastBF))
                            {
                                lastBF = src[i].Reference;
                                set[set.Count - 1].Reference = src[i].Reference;
                                set.PutValue(set.Count - 1, "MarketProduct.Name", src.GetString(i, "MarketProduct.Name"));

                                set.AddEmptyRow();
                                AlfaReference busServiceRef = new AlfaReference(src.GetString(i, "BusinessService.RefStr"));
                                set[set.Count - 1].Reference = busServiceRef;
                                set.PutValue(set.Count - 1, "BusinessFunction.Name", src.GetString(i, "BusinessFunction.Name"));
                            }
                            else
                            {
                                AlfaReference busServiceRef = new AlfaReference(src.GetString(i, "BusinessService.RefStr"));
                                set[set.Count - 1].Reference = busServiceRef;
                                set.PutValue(set.Count - 1, "BusinessFunction.Name", src.GetString(i, "BusinessFunction.Name"));
                            }
                        }

                        // Now create the data set with new join column
                        set.SortColumns.Clear();
                        set.Info = new AlfaDataSetInfo();
                        set.Info.ShowRowNumbers = false;
                        set.Info.CreateColInfo(SolTr.Translate("Market Product"), src.GetColIndex("MarketProduct.Name"), 30);
                        set.Info.CreateColInfo(SolTr.Translate("Business Service Request"), src.GetColIndex("BusinessFunction.Name"), 70);

                        anObject.DataSet = set;         
                        
                        
                        break;
                    // Any other class name produces no data set.
                    default:
                        break;


                }
            }
            catch (Exception e)
            {
                // Failures in any case are stored on the presentation object, and DataSet remains
                // null.
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

    }

}
