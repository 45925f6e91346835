/*
 * Builds solution managers and lets the model's view definitions substitute a configured class for
 * each built-in one. CreateManager looks up a solution manager definition by alias. Create then
 * loads the named class through the model's assembly manager, constructs it by reflection and
 * hands it the context. Each typed method passes its manager's type name as the alias. All but one
 * fall back to constructing the built-in manager when that yields null, while the service registry
 * manager throws instead.
 */
using System;
using AlfaCore;
using QuanoLix;
using ObdaLix;

namespace ITPlanSolution
{
    ///<summary>
    /// Use this class to instantiate your custom function managers.
    ///</summary>
    public partial class SolutionFactory
    {
        public static string DefaultSolutionAssembly = "ITPlan";

        /// <summary>
        /// Returns null when the definition lacks an assembly name or class, or when the class
        /// cannot be resolved; most callers then construct their built-in default.
        /// </summary>
        static private SolutionManager Create(IAlfaContext aCntx, AlfaSolutionManagerDef aSolManDef)
        {
            if (string.IsNullOrWhiteSpace(aSolManDef.AssemblyName) || string.IsNullOrWhiteSpace(aSolManDef.AssemblyClass))
            {
                return null;
            }

            Type AType = aCntx.ModelSource.AssemblyManager.GetClass(aSolManDef.AssemblyName, aSolManDef.AssemblyClass);
            if (AType == null)
            {
                return null;
            }

            // InvokeMember with CreateInstance and no arguments runs the parameterless
            // constructor, public or not, so the context is set only afterwards by SetContext; a
            // resolved class that is not a SolutionManager makes the cast throw
            // InvalidCastException.
            SolutionManager sm = (SolutionManager) AType.InvokeMember("",
                                          System.Reflection.BindingFlags.Public |
                                          System.Reflection.BindingFlags.NonPublic |
                                          System.Reflection.BindingFlags.Instance |
                                          System.Reflection.BindingFlags.CreateInstance,
                                          null, null, null);
            sm?.SetContext(aCntx);

            return sm;
        }

        static public SolutionManager CreateManager(IAlfaContext aCntx, string solManAlias)
        {
            // The alias is matched against definitions held by the view manager; a missing
            // definition yields null.
            AlfaSolutionManagerDef solManDef = aCntx.ModelSource.ViewManager.GetSolutionManagerDef(solManAlias);
            if (solManDef != null)
            {
                return Create(aCntx, solManDef);
            }

            return null;
        }

        static public ArtifactManager CreateArtifactManager(IAlfaContext aCntx)
        {
            // The alias is the short type name without namespace. A configured class that is a
            // SolutionManager but not an ArtifactManager makes the final cast throw
            // InvalidCastException rather than fall back.
            SolutionManager mgr = CreateManager(aCntx, typeof(ArtifactManager).Name);
            mgr ??= new ArtifactManager(aCntx);
            return (ArtifactManager) mgr;
        }

        public static AuthorizationManager CreateAuthorizationManager(IAlfaContext aCntx)
        {
            SolutionManager mgr = CreateManager(aCntx, typeof(AuthorizationManager).Name);
            mgr ??= new AuthorizationManager(aCntx);

            return (AuthorizationManager) mgr;
        }

        public static AttachmentManager CreateAttachmentManager(IAlfaContext aCntx)
        {
            SolutionManager mgr = CreateManager(aCntx, typeof(AttachmentManager).Name);
            mgr ??= new AttachmentManager(aCntx);

            return (AttachmentManager) mgr;
        }

        public static BusinessFunctionManager CreateBusinessFunctionManager(IAlfaContext aCntx)
        {
            SolutionManager mgr = CreateManager(aCntx, typeof(BusinessFunctionManager).Name);
            mgr ??= new BusinessFunctionManager(aCntx);
            return (BusinessFunctionManager) mgr;
        }

        public static DemandManager CreateDemandManager(IAlfaContext aCntx)
        {
            SolutionManager mgr = CreateManager(aCntx, typeof(DemandManager).Name);
            mgr ??= new DemandManager(aCntx);

            return (DemandManager) mgr;
        }

        public static ApplicationManager CreateApplicationManager(IAlfaContext aCntx)
        {
            SolutionManager mgr = CreateManager(aCntx, typeof(ApplicationManager).Name);
            mgr ??= new ApplicationManager(aCntx);

            return (ApplicationManager) mgr;
        }

        public static ComponentManager CreateComponentManager(IAlfaContext aCntx)
        {
            SolutionManager mgr = CreateManager(aCntx, typeof(ComponentManager).Name);
            mgr ??= new ComponentManager(aCntx);

            return (ComponentManager) mgr;
        }

        public static ComplianceManager CreateComplianceManager(IAlfaContext aCntx)
        {
            SolutionManager mgr = CreateManager(aCntx, typeof(ComplianceManager).Name);
            mgr ??= new ComplianceManager(aCntx);

            return (ComplianceManager) mgr;
        }

        public static BusinessProcessPlanManager CreateBusinessProcessPlanManager(IAlfaContext aCntx)
        {
            // Unlike the cast-based methods, 'as' turns a configured class of the wrong type into
            // null, so the built-in manager is used instead of an exception.
            var mgr = CreateManager(aCntx, typeof(BusinessProcessPlanManager).Name) as BusinessProcessPlanManager;
            mgr ??= new BusinessProcessPlanManager(aCntx);

            return mgr;
        }

        public static InformationFlowManager CreateInformationFlowManager(IAlfaContext aCntx)
        {
            SolutionManager mgr = CreateManager(aCntx, typeof(InformationFlowManager).Name);
            mgr ??= new InformationFlowManager(aCntx);

            return (InformationFlowManager) mgr;
        }

        public static ServiceManager CreateServiceManager(IAlfaContext aCntx)
        {
            var mgr = CreateManager(aCntx, typeof(ServiceManager).Name) as ServiceManager;
            mgr ??= new ServiceManager(aCntx);

            return mgr;
        }

        public static ServiceRegistryManager CreateServiceRegistryManager(IAlfaContext aCntx)
        {
            var managerName = nameof(ServiceRegistryManager);

            // There is no built-in fallback here: an undefined, unresolvable or wrongly typed
            // manager each end in AlfaSolutionException.
            var mgr = CreateManager(aCntx, managerName) as ServiceRegistryManager;
            if (mgr == null)
            {
                throw new AlfaSolutionException(
                    string.Format(SolTr.Translate("'{0}' is not defined or cannot be created!"), managerName));
            }

            return mgr;
        }

        public static ValueManager CreateValueManager(IAlfaContext aCntx)
        {
            SolutionManager mgr = CreateManager(aCntx, typeof(ValueManager).Name);
            mgr ??= new ValueManager(aCntx);

            return (ValueManager) mgr;
        }

        public static LicenseServerManager CreateLCSManager(IAlfaContext aCntx)
        {
            // The alias is LicenseServerManager, not the LCS name used in the method.
            SolutionManager mgr = CreateManager(aCntx, typeof(LicenseServerManager).Name);
            mgr ??= new LicenseServerManager(aCntx);

            return (LicenseServerManager) mgr;
        }

    }
}
