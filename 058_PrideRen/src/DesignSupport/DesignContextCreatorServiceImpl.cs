/*
 * Builds the query string that opens a page in design test mode. It appends the thread's culture
 * name, a design-page flag and a fresh context token. The token is first stored in an instance of
 * the design temporary class inside an in-memory transaction, so that a later request can be
 * checked against it. The single-argument constructor takes all three data services from the
 * administrative model source.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;

using System.Collections.Specialized;
using System.Web;

namespace PrideRen.DesignSupport
{
    internal class DesignContextCreatorServiceImpl : IDesignContextCreatorService
    {
        private readonly IAlfaClassInstancesService _alfaClassInstancesService;
        private readonly IAlfaClassesService _alfaClassesService;
        private readonly IAlfaTransactionsService _alfaTransactionsService;

        public DesignContextCreatorServiceImpl(IAdministrativeModelSourceAccessor msAccessor)
            : this(msAccessor.AdministrativeModelSource,
                   msAccessor.AdministrativeModelSource,
                   msAccessor.AdministrativeModelSource)
        { }
        public DesignContextCreatorServiceImpl(IAlfaClassInstancesService alfaClassInstancesService, IAlfaClassesService alfaClassesService, IAlfaTransactionsService alfaTransactionsService)
        {
            _alfaClassInstancesService = alfaClassInstancesService;
            _alfaClassesService = alfaClassesService;
            _alfaTransactionsService = alfaTransactionsService;
        }

        public string AddDesignTestFlowUrlArgs(string initialUrlArgs)
        {
            // Add appends rather than replaces, so a Locale or flag already in initialUrlArgs
            // stays next to the new one; for example "a=1" becomes
            // "?a=1&Locale=en-US&IsDesignPage=true&ContextArgs=<token>", and ToString URL-encodes
            // the values.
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

        private string CreateAndStoreStoreDesignToken()
        {
            var cl = _alfaClassesService.FindClassByName(DesignContextDefinitions.DesignTMPClassName);
            // A missing class throws here, before any transaction is opened.
            if(cl == null)
            {
                throw new AlfaCoreException(Tr.Translate("The class has not been found: ") + DesignContextDefinitions.DesignTMPClassName);
            }
            _alfaTransactionsService.StartInMemoryTransaction(true);
            var token = AlfaGuid.New();
            var allGood = false;
            try
            {
                // An empty class reference leads to a new instance being created; otherwise the
                // existing instance is fetched for update and its token is overwritten.
                var instance = cl.Reference.IsEmpty ?
                    _alfaClassInstancesService.CreateInstance(cl) :
                    _alfaClassInstancesService.GetInstanceForUpdate(cl.Reference);
                instance.PutValue(DesignContextDefinitions.ContextTokenClassPropName, token);
                allGood = true;
            }
            finally
            {
                // The transaction is kept only when the token was written; if an exception is
                // thrown, allGood stays false and the change is dropped.
                _alfaTransactionsService.EndInMemoryTransaction(allGood);
            }
            return token;
        }
    }
}
