/*
 * Bundles the five services that ButtonPermissionStrategy needs, so they can be passed to its deps
 * constructor as a single object.
 */
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;
using MibeNor;

namespace PrideRen
{
    /// <summary>
    /// The properties are init-only, and any property left unset reaches the strategy as null.
    /// </summary>
    public class ButtonStrategyDependencies
    {
        public IClassOperationService ClassOperationService { get; init; }

        public IWorkflowTemplateProviderService WorkflowTemplateProviderService { get; init; }

        public IWorkSpaceValidatorService WorkSpaceValidatorService { get; init; }

        public IRightsValidatorService RightsValidatorService { get; init; }

        public IClassOperationSettingService ClassOperationSettingService { get; init; }
    }
}
