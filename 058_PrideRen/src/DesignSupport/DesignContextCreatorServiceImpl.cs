using QuanoLix;
using TorlafenCore;
using TorlafenCore.ModelSource.ModelSourceServices;

using System.Collections.Specialized;
using System.Web;

namespace PrideRen.DesignSupport
{
    internal class DesignContextCreatorServiceImpl : IDesignContextCreatorService
    {
        private readonly ITorlafenClassInstancesService _torlafenClassInstancesService;
        private readonly ITorlafenClassesService _torlafenClassesService;
        private readonly ITorlafenTransactionsService _torlafenTransactionsService;

        /// <summary>
        /// All three services come from the one administrative model source, so the token is
        /// written with administrative rights.
        /// </summary>
        public DesignContextCreatorServiceImpl(IAdministrativeModelSourceAccessor msAccessor)
            : this(msAccessor.AdministrativeModelSource,
                   msAccessor.AdministrativeModelSource,
                   msAccessor.AdministrativeModelSource)
        { }
        public DesignContextCreatorServiceImpl(ITorlafenClassInstancesService torlafenClassInstancesService, ITorlafenClassesService torlafenClassesService, ITorlafenTransactionsService torlafenTransactionsService)
        {
            _torlafenClassInstancesService = torlafenClassInstancesService;
            _torlafenClassesService = torlafenClassesService;
            _torlafenTransactionsService = torlafenTransactionsService;
        }

        /// <summary>
        /// Returns a query string that starts with "?" and carries the locale of the current
        /// thread, the design-page flag and a newly stored one-time token.
        /// </summary>
        public string AddDesignTestFlowUrlArgs(string initialUrlArgs)
        {
            NameValueCollection args = HttpUtility.ParseQueryString(initialUrlArgs);
            args.Add("Locale", System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            args.Add(DesignContextDefinitions.IsDesignPageParamName, "true");
            var designToken = CreateAndStoreStoreDesignToken();
            AddContextTokenArg(args, designToken);
            return "?" + args.ToString();
        }

        private void AddContextTokenArg(NameValueCollection args, string designToken)
        {
            args.Add(DesignContextDefinitions.ParamContextArgs, designToken);
        }

        /// <summary>
        /// Stores the token in the single instance of the design temporary class, creating that
        /// instance when the class has none, so a newer token replaces the older one.
        /// </summary>
        private string CreateAndStoreStoreDesignToken()
        {
            var cl = _torlafenClassesService.FindClassByName(DesignContextDefinitions.DesignTMPClassName);
            if(cl == null)
            {
                throw new TorlafenCoreException(Tr.Translate("The class has not been found: ") + DesignContextDefinitions.DesignTMPClassName);
            }
            // The in-memory transaction is committed only when allGood is set; a failure while
            // creating or writing the instance rolls it back and the exception still propagates.
            _torlafenTransactionsService.StartInMemoryTransaction(true);
            var token = TorlafenGuid.New();
            var allGood = false;
            try
            {
                var instance = cl.Reference.IsEmpty ?
                    _torlafenClassInstancesService.CreateInstance(cl) :
                    _torlafenClassInstancesService.GetInstanceForUpdate(cl.Reference);
                instance.PutValue(DesignContextDefinitions.ContextTokenClassPropName, token);
                allGood = true;
            }
            finally
            {
                _torlafenTransactionsService.EndInMemoryTransaction(allGood);
            }
            return token;
        }
    }
}
