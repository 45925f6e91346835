using AlfaCore;
using AlfaCore.Infrastructure;
using MibeNor.Factories;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    public partial class AlfaPresentationManager
    {
        /// <summary>
        /// The form the classic web application uses: the path manager and the logger factory come
        /// from the model source's services, or from the host's where the source has none.
        /// </summary>
        public AlfaPresentationManager(AlfaModelSource aMS, IPresentationObject anObj)
            : this(aMS, anObj, (aMS.ServiceProvider ?? AlfaRunTimeEnv.HostServiceProvider).GetService<IRuntimePathManager>(),
                  (aMS.ServiceProvider ?? AlfaRunTimeEnv.HostServiceProvider).GetRequiredService<IBriritorLoggerFactory>())
        {
        }
    }
}
