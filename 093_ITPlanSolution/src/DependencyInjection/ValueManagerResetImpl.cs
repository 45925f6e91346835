/*
 * Passes a reset of meta-model dependent services on to ValueManager.Reset.
 */
using AlfaCore.Infrastructure;

namespace ITPlanSolution.DependencyInjection
{
    public class ValueManagerResetImpl : IMetaModelDependentServiceResetter
    {
        /// <summary>
        /// Explicit implementation, so it is reachable only through the interface.
        /// </summary>
        void IMetaModelDependentServiceResetter.Reset()
        {
            ValueManager.Reset();
        }
    }
}
