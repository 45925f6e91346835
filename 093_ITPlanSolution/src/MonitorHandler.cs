/*
 * Supplies the rows a state monitor displays. Every public method is registered through AlfaMethod
 * as an OnGetData handler of the StateMonitorHandler class, and each receives the monitor and a
 * data-info object. Each handler builds an AlfaSql query over the monitor's context class,
 * selecting anInfo's joint show properties and copying anInfo.Where. It joins that class to the
 * monitor's object class by matching a RefStr against a reference column, passes the query to
 * aMonitor.GetHandlerDataSet, and stores the result in anInfo.DataSet. Failures are caught and
 * recorded on aMonitor.ErrorState rather than thrown to the caller.
 */
using System.Data;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ObdaLix;

namespace ITPlanSolution
{
    /// <summary>
    /// Declares no fields, so the handlers share no state between calls; all input comes in through
    /// the two parameters, and all output goes back through anInfo.DataSet or aMonitor.ErrorState.
    /// </summary>
    [AlfaClass("StateMonitorHandler")]
    public class MonitorHandler : AlfaExecutable
    {
        /// <summary>
        /// Returns TimeStatus rows owned by objects of the monitor's object class, since
        /// TimeStatus.Owner holds the owner's RefStr. With ObjectClassName "Application" the join
        /// reads "InnerJoin Application ON Application.RefStr = TimeStatus.Owner". ObjectClassName
        /// is not restricted here, so whatever class the monitor names is used in the join.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetLifeCycle(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        { 
             try
             {
                // The join below hard-codes TimeStatus columns, so a monitor set up for another
                // context class is rejected. The exception is caught below and lands in
                // ErrorState, and this call then leaves anInfo.DataSet unassigned.
                if (aMonitor.ContextClassName != "TimeStatus")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetLifeCycle' has wrong context class name: {0}."), aMonitor.ContextClassName));

                // The query's main class must match the context class checked above.
                // GetJointShowProperties supplies the columns the monitor shows, and anInfo.Where
                // passes the monitor's filter through unchanged.
                AlfaSql QQ = new AlfaSql("TimeStatus", anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                QQ.Join = "InnerJoin " + aMonitor.ObjectClassName + " ON " + aMonitor.ObjectClassName + ".RefStr = TimeStatus.Owner";
                
                // GetHandlerDataSet receives both the query and anInfo, and what it returns
                // replaces whatever anInfo.DataSet held before.
                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                // Any exception, including the context check above, is recorded with severity
                // AppError.Error instead of propagating. Callers must therefore inspect
                // aMonitor.ErrorState to detect a failure.
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }
        
        /// <summary>
        /// Returns InformationFlow rows in which an object of the monitor's object class appears at
        /// either end of the flow.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetInformationFlows(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "InformationFlow")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetInformationFlows' has wrong context class name: {0}."), aMonitor.ContextClassName));

                AlfaSql QQ = new AlfaSql("InformationFlow", anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                // The ON condition groups both comparisons under a prefix OR, so a flow joins when
                // the object's RefStr equals InformationFlow.From or InformationFlow.To. With
                // "Application" it reads "InnerJoin Application ON (OR Application.RefStr =
                // InformationFlow.From Application.RefStr = InformationFlow.To)".
                QQ.Join = "InnerJoin " + aMonitor.ObjectClassName + " ON (OR " + aMonitor.ObjectClassName + ".RefStr = InformationFlow.From " + aMonitor.ObjectClassName + ".RefStr = InformationFlow.To)";

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Returns Demand rows linked to objects through the DemandArch table, which holds a Demand
        /// reference and an Object reference. Two chained inner joins run from Demand to DemandArch
        /// to the object class, so a demand with no DemandArch row is left out.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetDemands(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "Demand")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetDemands' has wrong context class name: {0}."), aMonitor.ContextClassName));

                AlfaSql QQ = new AlfaSql("Demand", anInfo.GetJointShowProperties());
                // The two join clauses are separated by a line break, and each uses the joined
                // table's REFSTR as the key. For ObjectClassName "Application" the second clause
                // reads "INNERJOIN Application ON DemandArch.Object = Application.REFSTR".
                QQ.Join = "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR\r\n"+
                          "INNERJOIN " + aMonitor.ObjectClassName + " ON DemandArch.Object = " + aMonitor.ObjectClassName + ".REFSTR";
                QQ.Where = anInfo.Where;

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Follows the same shape as OnGetDemands, with ProjectArch as the link table:
        /// Project.REFSTR matches ProjectArch.Project, and ProjectArch.Object matches the monitored
        /// object's REFSTR.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetProject(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "Project")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetProject' has wrong context class name: {0}."), aMonitor.ContextClassName));

                AlfaSql QQ = new AlfaSql("Project", anInfo.GetJointShowProperties());
                QQ.Join = "INNERJOIN ProjectArch ON ProjectArch.Project = Project.REFSTR\r\n"+
                          "INNERJOIN " + aMonitor.ObjectClassName + " ON ProjectArch.Object = " + aMonitor.ObjectClassName + ".REFSTR";
                QQ.Where = anInfo.Where;

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }
        
        /// <summary>
        /// Returns BusinessSupport rows for one of four object classes. BusinessSupport refers to
        /// related objects through three different columns, so the column used in the join depends
        /// on ObjectClassName.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetBusinessSupports(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "BusinessSupport")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetBusinessSupports' has wrong context class name: {0}."), aMonitor.ContextClassName));
                // Only these four classes have a column assigned below. Rejecting any other class
                // keeps join from staying empty, which would leave the ON clause with nothing
                // after its "=".
                if (aMonitor.ObjectClassName != "Application" && 
                    aMonitor.ObjectClassName != "BusinessProcess" && 
                    aMonitor.ObjectClassName != "OrgaUnit" && 
                    aMonitor.ObjectClassName != "MarketProduct")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetBusinessSupports' cannot handle class {0}."), aMonitor.ObjectClassName));

                // Picks the BusinessSupport column that references the object class: Object for
                // Application, YObject for MarketProduct and OrgaUnit, and XObject for
                // BusinessProcess. For "OrgaUnit" the join becomes "InnerJoin OrgaUnit ON
                // OrgaUnit.RefStr = BusinessSupport.YObject".
                string join = "";
                if (aMonitor.ObjectClassName == "Application")
                    join = "BusinessSupport.Object";
                if (aMonitor.ObjectClassName == "MarketProduct" || aMonitor.ObjectClassName == "OrgaUnit")
                    join = "BusinessSupport.YObject";
                if (aMonitor.ObjectClassName == "BusinessProcess")
                    join = "BusinessSupport.XObject";

                AlfaSql QQ = new AlfaSql("BusinessSupport", anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                QQ.Join = "InnerJoin " + aMonitor.ObjectClassName + " ON " + aMonitor.ObjectClassName + ".RefStr = " + join;

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Returns the TimeStatus rows of BusinessSupport records that refer to the monitored
        /// object. It combines the Owner link of OnGetLifeCycle with the column choice of
        /// OnGetBusinessSupports.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetBusinessSupportsLifeCycle(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "TimeStatus")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetBusinessSupportsLifeCycle' has wrong context class name: {0}."), aMonitor.ContextClassName));
                if (aMonitor.ObjectClassName != "Application" && 
                    aMonitor.ObjectClassName != "BusinessProcess" && 
                    aMonitor.ObjectClassName != "OrgaUnit" && 
                    aMonitor.ObjectClassName != "MarketProduct")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetBusinessSupportsLifeCycle' cannot handle class {0}."), aMonitor.ObjectClassName));

                string join = "";
                if (aMonitor.ObjectClassName == "Application")
                    join = "BusinessSupport.Object";
                if (aMonitor.ObjectClassName == "MarketProduct" || aMonitor.ObjectClassName == "OrgaUnit")
                    join = "BusinessSupport.YObject";
                if (aMonitor.ObjectClassName == "BusinessProcess")
                    join = "BusinessSupport.XObject";

                AlfaSql QQ = new AlfaSql("TimeStatus", anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                // Chains two joins: TimeStatus.Owner to BusinessSupport.RefStr, then the selected
                // BusinessSupport column to the object's RefStr. For "BusinessProcess" the second
                // join reads "InnerJoin BusinessProcess ON BusinessProcess.RefStr =
                // BusinessSupport.XObject".
                QQ.Join = "InnerJoin BusinessSupport ON BusinessSupport.RefStr = TimeStatus.Owner InnerJoin " + aMonitor.ObjectClassName + " ON " + aMonitor.ObjectClassName + ".RefStr = " + join;

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Mirrors OnGetBusinessSupports for TacticalBusinessSupport rows and also accepts
        /// ICTObject as a fifth object class.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetTacticalBusinessSupports(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "TacticalBusinessSupport")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetITMasterPlanMapStates' has wrong context class name: {0}."), aMonitor.ContextClassName));
                if (aMonitor.ObjectClassName != "Application" && 
                    aMonitor.ObjectClassName != "ICTObject" && 
                    aMonitor.ObjectClassName != "BusinessProcess" && 
                    aMonitor.ObjectClassName != "OrgaUnit" && 
                    aMonitor.ObjectClassName != "MarketProduct")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetITMasterPlanMapStates' cannot handle class {0}."), aMonitor.ObjectClassName));

                string join = "";
                // ICTObject and Application both map to TacticalBusinessSupport.Object, while the
                // remaining classes use YObject or XObject as in the non-tactical handler.
                if (aMonitor.ObjectClassName == "Application" || aMonitor.ObjectClassName == "ICTObject")
                    join = "TacticalBusinessSupport.Object";
                if (aMonitor.ObjectClassName == "MarketProduct" || aMonitor.ObjectClassName == "OrgaUnit")
                    join = "TacticalBusinessSupport.YObject";
                if (aMonitor.ObjectClassName == "BusinessProcess")
                    join = "TacticalBusinessSupport.XObject";

                AlfaSql QQ = new AlfaSql("TacticalBusinessSupport", anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                QQ.Join = "InnerJoin " + aMonitor.ObjectClassName + " ON " + aMonitor.ObjectClassName + ".RefStr = " + join;

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Returns the TimeStatus rows owned by TacticalBusinessSupport records that point at the
        /// monitored object. It accepts the same five classes, with the same column mapping, as
        /// OnGetTacticalBusinessSupports.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetTacticalBusinessSupportsLifeCycle(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "TimeStatus")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetITMasterPlanMapStatesLifeCycle' has wrong context class name: {0}."), aMonitor.ContextClassName));
                if (aMonitor.ObjectClassName != "Application" && 
                    aMonitor.ObjectClassName != "ICTObject" && 
                    aMonitor.ObjectClassName != "BusinessProcess" && 
                    aMonitor.ObjectClassName != "OrgaUnit" && 
                    aMonitor.ObjectClassName != "MarketProduct")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetITMasterPlanMapStatesLifeCycle' cannot handle class {0}."), aMonitor.ObjectClassName));

                string join = "";
                if (aMonitor.ObjectClassName == "Application" || aMonitor.ObjectClassName == "ICTObject")
                    join = "TacticalBusinessSupport.Object";
                if (aMonitor.ObjectClassName == "MarketProduct" || aMonitor.ObjectClassName == "OrgaUnit")
                    join = "TacticalBusinessSupport.YObject";
                if (aMonitor.ObjectClassName == "BusinessProcess")
                    join = "TacticalBusinessSupport.XObject";

                AlfaSql QQ = new AlfaSql("TimeStatus", anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                // With ObjectClassName "ICTObject" the whole join reads "InnerJoin
                // TacticalBusinessSupport ON TacticalBusinessSupport.RefStr = TimeStatus.Owner
                // InnerJoin ICTObject ON ICTObject.RefStr = TacticalBusinessSupport.Object".
                QQ.Join = "InnerJoin TacticalBusinessSupport ON TacticalBusinessSupport.RefStr = TimeStatus.Owner InnerJoin " + aMonitor.ObjectClassName + " ON " + aMonitor.ObjectClassName + ".RefStr = " + join;

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Returns Component rows whose ICTObject column references an ICTObject. The join names
        /// ICTObject literally, so the check below requires the monitor's object class to be
        /// exactly that class.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetComponents(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "Component")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetComponents' has wrong context class name: {0}."), aMonitor.ContextClassName));
                if (aMonitor.ObjectClassName != "ICTObject")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetComponents' cannot handle class {0}."), aMonitor.ObjectClassName));

                AlfaSql QQ = new AlfaSql("Component", anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                QQ.Join = "InnerJoin ICTObject ON ICTObject.RefStr = Component.ICTObject";

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Follows the pattern of OnGetComponents for Application rows, joined through
        /// Application.ICTObject to ICTObject.RefStr.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetApplications(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "Application")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetApplications' has wrong context class name: {0}."), aMonitor.ContextClassName));
                if (aMonitor.ObjectClassName != "ICTObject")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetApplications' cannot handle class {0}."), aMonitor.ObjectClassName));

                AlfaSql QQ = new AlfaSql("Application", anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                QQ.Join = "InnerJoin ICTObject ON ICTObject.RefStr = Application.ICTObject";

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Returns StandardPlatform rows linked to an ICTObject or a MasterPlatform.
        /// StandardPlatform has a separate reference column for each of these, and the right one is
        /// chosen below.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetStandardPlatforms(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "StandardPlatform")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetStandardPlatforms' has wrong context class name: {0}."), aMonitor.ContextClassName));
                if (aMonitor.ObjectClassName != "ICTObject" && aMonitor.ObjectClassName != "MasterPlatform")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetStandardPlatforms' cannot handle class {0}."), aMonitor.ObjectClassName));

                // MasterPlatform joins on StandardPlatform.MasterPlatforms and ICTObject joins on
                // StandardPlatform.ICTObject. For MasterPlatform the join reads "InnerJoin
                // MasterPlatform ON MasterPlatform.RefStr = StandardPlatform.MasterPlatforms".
                string join = "";
                if (aMonitor.ObjectClassName == "MasterPlatform")
                    join = "StandardPlatform.MasterPlatforms";
                if (aMonitor.ObjectClassName == "ICTObject")
                    join = "StandardPlatform.ICTObject";

                AlfaSql QQ = new AlfaSql("StandardPlatform", anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                QQ.Join = "InnerJoin " + aMonitor.ObjectClassName + " ON " + aMonitor.ObjectClassName + ".RefStr = " + join;

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }
 
        /// <summary>
        /// Works in the reverse direction of OnGetStandardPlatforms, returning MasterPlatform rows.
        /// It joins through MasterPlatform.ICTObject for ICTObject and through
        /// MasterPlatform.Platforms for StandardPlatform.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetMasterPlatforms(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "MasterPlatform")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetMasterPlatforms' has wrong context class name: {0}."), aMonitor.ContextClassName));
                if (aMonitor.ObjectClassName != "ICTObject" && aMonitor.ObjectClassName != "StandardPlatform")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetMasterPlatforms' cannot handle class {0}."), aMonitor.ObjectClassName));

                string join = "";
                if (aMonitor.ObjectClassName == "ICTObject")
                    join = "MasterPlatform.ICTObject";
                if (aMonitor.ObjectClassName == "StandardPlatform")
                    join = "MasterPlatform.Platforms";

                AlfaSql QQ = new AlfaSql("MasterPlatform", anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                QQ.Join = "InnerJoin " + aMonitor.ObjectClassName + " ON " + aMonitor.ObjectClassName + ".RefStr = " + join;

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Returns the Component rows an Application uses, via the LocalComponent table:
        /// LocalComponent.Component points at the Component and LocalComponent.Owner points at the
        /// Application.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetPlatformComponents(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "Component")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetPlatformComponents' has wrong context class name: {0}."), aMonitor.ContextClassName));
                if (aMonitor.ObjectClassName != "Application")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetPlatformComponents' cannot handle class {0}."), aMonitor.ObjectClassName));

                AlfaSql QQ = new AlfaSql("Component", anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                // ObjectClassName is spliced into the string, but the check above allows only
                // Application, so the second join always reads "InnerJoin Application ON
                // Application.REFSTR = LocalComponent.Owner".
                QQ.Join = "InnerJoin LocalComponent ON LocalComponent.Component = Component.RefStr InnerJoin " + aMonitor.ObjectClassName + " ON " + aMonitor.ObjectClassName + ".REFSTR = LocalComponent.Owner";

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Returns StandardPlatform rows reached from an Application or a Component through its
        /// platform. The object's Platform column points at a Platform row, and that row's
        /// ConsistsOf column points at the StandardPlatform.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetPlatformStandardPlatforms(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "StandardPlatform")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetPlatformStandardPlatforms' has wrong context class name: {0}."), aMonitor.ContextClassName));
                if (aMonitor.ObjectClassName != "Application" && aMonitor.ObjectClassName != "Component")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetPlatformStandardPlatforms' cannot handle class {0}."), aMonitor.ObjectClassName));

                AlfaSql QQ = new AlfaSql("StandardPlatform", anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                // For "Component" this reads "InnerJoin Platform ON Platform.ConsistsOf =
                // StandardPlatform.RefStr InnerJoin Component ON Component.Platform =
                // Platform.RefStr". Both accepted classes must therefore carry a Platform column.
                QQ.Join = "InnerJoin Platform ON Platform.ConsistsOf = StandardPlatform.RefStr InnerJoin " + aMonitor.ObjectClassName + " ON " + aMonitor.ObjectClassName + ".Platform = Platform.RefStr";

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }
        
        /// <summary>
        /// Returns the ProjectGroup rows referenced by the monitored object's ProjectGroups column.
        /// ObjectClassName is not checked, so the join assumes the named class has that column.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetProjectGroups(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "ProjectGroup")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetProjectGroups' has wrong context class name: {0}."), aMonitor.ContextClassName));

                AlfaSql QQ = new AlfaSql("ProjectGroup", anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                QQ.Join = "InnerJoin " + aMonitor.ObjectClassName + " ON " + aMonitor.ObjectClassName + ".ProjectGroups = ProjectGroup.RefStr";

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }
        
        /// <summary>
        /// Returns Demand rows assigned to a Project through Demand.AssignedToProject. The join
        /// names Project literally, and ObjectClassName is neither checked nor used.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetProjectDemands(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "Demand")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetProjectDemands' has wrong context class name: {0}."), aMonitor.ContextClassName));

                AlfaSql QQ = new AlfaSql("Demand", anInfo.GetJointShowProperties());
                QQ.Join = "INNERJOIN Project ON Demand.AssignedToProject = Project.REFSTR";
                QQ.Where = anInfo.Where;

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }
        
        /// <summary>
        /// Returns ValueNode rows linked to monitored objects through the ValueNodeArch table. It
        /// follows the same two-step pattern as OnGetDemands and OnGetProject.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
        public void OnGetValueNodes(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
        {
            try
            {
                if (aMonitor.ContextClassName != "ValueNode")
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Monitor Handler Method 'OnGetValueNodes' has wrong context class name: {0}."), aMonitor.ContextClassName));

                AlfaSql QQ = new AlfaSql("ValueNode", anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                QQ.Join = "InnerJoin ValueNodeArch ON ValueNodeArch.ValueNode = ValueNode.REFSTR\r\n"+
                          "InnerJoin " + aMonitor.ObjectClassName + " ON ValueNodeArch.Object = " + aMonitor.ObjectClassName + ".REFSTR";

                anInfo.DataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);
            }
            catch (System.Exception e)
            {
                aMonitor.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Collects objects of the context class that are tied to a Domain in either direction:
        /// those whose own Domain column refers to a Domain, and those listed in a Domain's
        /// AssociatedObjects. Unlike the other handlers, it accepts any context class and does not
        /// use ObjectClassName.
        /// </summary>
        [AlfaMethod("StateMonitorHandler", "OnGetData")]
       public void OnGetDomainObjects(StateMonitor aMonitor, StateMonitorDataInfo anInfo)
       {
           try
           { 
                // The first query returns context rows whose Domain column holds a Domain's
                // REFSTR. With ContextClassName "Application" the join is "InnerJoin Domain ON
                // Application.Domain = Domain.REFSTR".
                AlfaSql QQ = new AlfaSql(aMonitor.ContextClassName, anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                QQ.Join = "InnerJoin Domain ON " + aMonitor.ContextClassName + ".Domain = Domain.REFSTR";
                // If this query throws, the second query is never run, and the catch below records
                // the error.
                AlfaDataSet DomainObjectsDataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);

                // A fresh AlfaSql is built for the second query with the same columns and filter,
                // so both result sets share one column layout before they are combined.
                QQ = new AlfaSql(aMonitor.ContextClassName, anInfo.GetJointShowProperties());
                QQ.Where = anInfo.Where;
                QQ.Join = "InnerJoin Domain ON Domain.AssociatedObjects = " + aMonitor.ContextClassName + ".REFSTR";
                AlfaDataSet AssociatedObjectsDataSet = aMonitor.GetHandlerDataSet(QQ, anInfo);

                // The associated-objects rows are merged into DomainObjectsDataSet, which then
                // becomes the handler's single result.
                DomainObjectsDataSet.AddDataSet(AssociatedObjectsDataSet, false);

                anInfo.DataSet = DomainObjectsDataSet;
           }
           catch (System.Exception e)
           {
               aMonitor.ErrorState.Set(e, AppError.Error);
           }
       }
    }

}
