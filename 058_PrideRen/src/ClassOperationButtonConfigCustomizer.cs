/*
 * Gives a base for hooks that adjust a class-operation button's configuration, each naming an
 * operation class through OperationClassName. The class-settings service comes either from the
 * user session's Solution or directly from the caller.
 */
using AlfaCore.ModelSource.ModelSourceServices;
using MibeNor;
using Microsoft.Extensions.Logging;

namespace PrideRen
{
    public abstract class ClassOperationButtonConfigCustomizer : IClassOperationButtonConfigCustomizer
    {
        protected readonly IAlfaClassSettingsService _alfaClassSettingsService;

        public abstract string OperationClassName { get; }

        protected ClassOperationButtonConfigCustomizer(IUserSessionModelSourceAccessor ma) : this(ma.UserModelSource.Solution)
        { }
        public ClassOperationButtonConfigCustomizer(IAlfaClassSettingsService alfaClassSettingsService)
        {
            _alfaClassSettingsService = alfaClassSettingsService;
        }
        /// <summary>
        /// Does nothing by default, so a subclass that does not override it leaves buttonConfig
        /// unchanged.
        /// </summary>
        public virtual void Customize(ButtonFactoryContext context, ButtonConfig buttonConfig)
        {
            return;
        }
    }
}
