/*
 * Handles creation, editing, copying, versioning and deletion of Application objects, and passes
 * most of the work to an ApplicationManager that is built lazily. StartClassOperation first runs
 * the base relation handling and then branches on the operation name. The edit branch only saves
 * the current Name, Version, Status and ICTObject in fields of this handler object.
 * OnChangeMandates is a separate path: it recomputes mandate masks on the information flows and
 * business-support records that reference the application.
 */
using System;
using QuanoLix;
using AlfaCore;




namespace ITPlanSolution
{
    [AlfaClass("ClassHandler")]
    public class Application_ClassHandler: ClassHandler_Standard 
    {
        //*************************************************************************************
        #region Events and functions for IHandler

        #region ClassOper

        public const string CLSOPER_CREATE = "CreateApplication";
        public const string CLSOPER_CREATEASCOPY = "CreateApplicationAsCopy";
        public const string CLSOPER_CREATEVARIANT = "CreateApplicationVariant";
        public const string CLSOPER_CREATEVERSION = "CreateApplicationVersion";
        public const string CLSOPER_EDIT = "EditApplication";
        public const string CLSOPER_DELETE = "DeleteApplication";

        #endregion

        
        #region AppManager

        /// <summary>
        /// Lazy defers the SolutionFactory call until appManager is first read, so Cntx is only
        /// read at that point. Lazy's default mode builds the manager once even if several threads
        /// read it at the same time.
        /// </summary>
        private System.Lazy<ApplicationManager> _lazyAppManager;
        private ApplicationManager appManager { get { return _lazyAppManager.Value; } }
        #endregion

        public Application_ClassHandler() 
        {
            _lazyAppManager = new System.Lazy<ApplicationManager>(() => init());
        }

        private ApplicationManager init()
        {
            return SolutionFactory.CreateApplicationManager(Cntx);
        }
        /// <summary>
        /// These override the base defaults ("PrideRen" and "PrideRen.RuntimeEditorHandler") so the
        /// runtime editor resolves to a class in the ITPlan assembly.
        /// </summary>
        public override string AssemblyName => "ITPlan";
        public override string AssemblyClass => "ITPlanSolution.ApplicationRuntimeEditorHandler";


        /// <summary>
        /// Makes the same manager call as the CreateApplication class operation below.
        /// </summary>
        [AlfaMethod("ClassHandler", "OnAfterCreateInstance")]
        public void OnAfterCreateInstance(AlfaInstance anInst)
        {
            appManager.CreateApplication(anInst);
        }

        public override QuanoLix.AlfaViewDef GenerateRuntimeEditor(ClassOperation clsOper, AlfaInstance anInst)
        {
            return base.GenerateRuntimeEditor(clsOper, anInst);
        }


        private string oldVersion = "";
        private string releaseStatus = "";
        QuanoLix.AlfaReference ictObject = QuanoLix.AlfaReference.Empty;

        AlfaValue oldName;

        public override void StartClassOperation(ClassOperationStartInfo startInfo, ClassOperationEndInfo endInfo)
        {
            // The base call runs first, so any relations configured on the operation are created
            // or cleared before the application-specific step.
            base.StartClassOperation(startInfo, endInfo);
           
            AlfaInstance anInst = startInfo.Instance;
            AlfaRefArray sources = startInfo.Sources;
            string operation = startInfo.Operation.Name;


            switch (operation)
            {
                case CLSOPER_CREATE:
                    appManager.CreateApplication(anInst);
                    break;
                case CLSOPER_CREATEASCOPY:
                    // The first source is taken as the object to copy, so Sources must hold at
                    // least one entry; a reference that no longer resolves raises a translated
                    // error.
                    AlfaInstance otherInst = Cntx.GetInstance(sources[0]);
                    if (otherInst == null)
                    {
                        throw new QuanoLix.AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                    }
                    appManager.CreateApplicationAsCopy(otherInst, anInst);
                    break;
                case CLSOPER_CREATEVARIANT:
                    // The first source is the object the variant is made from; "Var" is passed as
                    // a fixed argument to the manager.
                    appManager.CreateNewVariant(sources[0], anInst.Reference, "Var");
                    break;
                case CLSOPER_CREATEVERSION:
                    appManager.CreateNewVersion(sources[0], anInst.Reference);
                    break;
                case CLSOPER_EDIT:
                    // Saves the pre-edit values in fields; this branch performs no other action.
                    oldName = Cntx.GetValue(anInst, "Name").GetCopy();
                    oldVersion = Cntx.GetStrValue(anInst, "Version");
                    releaseStatus = Cntx.GetStrValue(anInst, "Status", false);
                    ictObject = Cntx.GetRefValue(anInst, "ICTObject");
                    
                    break;
                case CLSOPER_DELETE:
                    appManager.DeleteApplication(anInst.Reference);
                    break;
            }


        }


        /// <summary>
        /// Mandate masks of related objects are rebuilt by OR-ing masks. A GetInt result of
        /// Int32.MinValue means "no value" and is treated as no bits.
        /// </summary>
        [AlfaMethod("ClassHandler", "OnStartOperation")]
        public void OnChangeMandates(QuanoLix.AlfaReference aRef , int aMask)
        {
            // Any exception is caught below and dropped. Masks already written before the failure
            // stay in place, and the caller gets no error.
            try
            {
                AlfaSql sql = new AlfaSql("InformationFlow", "APP1.MANDATEMASK,APP2.MANDATEMASK");
                sql.Join = @"LeftJoin Application AS APP1 ON InformationFlow.FromOwner = APP1.RefStr
LeftJoin Application AS APP2 ON InformationFlow.ToOwner = APP2.RefStr";
                // Selects every information flow whose FromOwner or ToOwner contains this
                // application's reference.
                sql.Where = string.Format("(OR InformationFlow.FromOwner Contains '{0}' InformationFlow.ToOwner Contains '{0}')", aRef);
                AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(sql);
                for (int k = 0; k < ds.Count; k++)
                {
                    int mask1 = ds.GetInt(k, "APP1.MANDATEMASK");
                    int mask2 = ds.GetInt(k, "APP2.MANDATEMASK");
                    // The incoming aMask is not used for flows; each flow gets the union of its
                    // two ends. Example: mask1 = 3 and mask2 = MinValue give 3 | 0 = 3.
                    var finalMask = (mask1 == Int32.MinValue ? 0 : mask1) | (mask2 == Int32.MinValue ? 0 : mask2);
                    
                    //使用分流架構被傳入的mask無法修改到from跟to物件connection的物件mask
                    AlfaMandateManager.SetInstanceMandateMask(Cntx.ModelSource , ds[k].Reference ,finalMask );
                }

                // The same update is applied to each of the three business-support classes,
                // matched through their Object property.
                AlfaStrArray arr = new AlfaStrArray("StrategicBusinessSupport,TacticalBusinessSupport,BusinessSupport", ',');
                for (int jj = 0; jj < arr.Count; jj++)
                {
                    string cName = arr[jj];
                    sql = new AlfaCore.AlfaSql(cName, "BusinessProcess.MANDATEMASK,OrgaUnit.MANDATEMASK,MarketProduct.MANDATEMASK");
                    sql.Join = "LeftJoin BusinessProcess ON " + cName + @".XObject = BusinessProcess.RefStr
LeftJoin OrgaUnit ON " + cName + @".YObject = OrgaUnit.RefStr
LeftJoin MarketProduct ON " + cName + @".YObject = MarketProduct.RefStr";
                    sql.Where = string.Format(cName + ".Object Contains '{0}'", aRef);
                    ds = Cntx.GetDataSet(sql);
                    for (int k = 0; k < ds.Count; k++)
                    {
                        // The start value is aMask, OR-ed with the process mask and with one of
                        // the other two masks. Because p2 starts as MinValue, the OrgaUnit mask is
                        // always read; the MarketProduct mask is used only when the OrgaUnit mask
                        // is missing. Example: aMask = 1, p1 = 4, OrgaUnit missing and
                        // MarketProduct = 2 give 1 | 4 | 2 = 7.
                        int mask = aMask;
                        int p1 = ds.GetInt(k, "BusinessProcess.MANDATEMASK");
                        int p2 = Int32.MinValue;
                        if (p2 == Int32.MinValue) p2 = ds.GetInt(k, "OrgaUnit.MANDATEMASK");
                        if (p2 == Int32.MinValue) p2 = ds.GetInt(k, "MarketProduct.MANDATEMASK");
                        if (p1 != Int32.MinValue) mask = aMask | p1;
                        if (p2 != Int32.MinValue) mask |= p2;
                        AlfaMandateManager.SetInstanceMandateMask(Cntx.ModelSource , ds[k].Reference ,mask);


                    }
                }
                
            }
            catch (Exception ee) 
            {
                string s = ee.Message;
            }

            
        }

        #endregion
    }
}
