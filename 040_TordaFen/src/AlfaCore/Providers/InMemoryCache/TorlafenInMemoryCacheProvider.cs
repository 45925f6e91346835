/*
 * Receives create, delete, retrieve and update requests for metamodel content and forwards each
 * one, chosen by its Contents value, to one of fifteen per-kind handlers that all derive from the
 * same ProviderMMBase base. The handlers are built once in the constructor and held in readonly
 * fields. The four dispatch methods share one routing table in which sixteen kinds map to those
 * fifteen handlers. The dispatch methods are not async and return the handler's task as is, so an
 * exception a handler throws before returning, such as InvalidOperationException for a wrong value
 * type, surfaces from the dispatch call itself rather than from awaiting the task.
 */
using System.Threading.Tasks;
using AlfaCore.Providers.InMemoryCache.MetaModels;

namespace AlfaCore.Providers.InMemoryCache
{
    /// <summary>
    /// Torlafen In Memory Cache Provider.  
    /// </summary>
    public sealed class AlfaInMemoryCacheProvider : ProviderMMBase
    {
        /// <summary>
        /// Not assigned anywhere in this class; the dispatch below never reads it.
        /// </summary>
        private AlfaMetaModel _metaModel;
        private AlfaModelSource _modelSource;
        private AlfaModelSourceManager _modelSourceManager;
        /// <summary>
        /// Each handler field is typed as the base class, so dispatch only ever calls the four
        /// overridden methods; replacing a handler's implementation needs a change in the
        /// constructor alone, not in the switches.
        /// </summary>
        private readonly ProviderMMBase _envOptionsProvider;
        private readonly ProviderMMBase _multiCulturesProvider;
        private readonly ProviderMMBase _classModelProvider;
        private readonly ProviderMMBase _presentationModelProvider;
        private readonly ProviderMMBase _iconsProvider;
        private readonly ProviderMMBase _diagramsProvider;
        private readonly ProviderMMBase _publicationsProvider;
        private readonly ProviderMMBase _reportsProvider;
        private readonly ProviderMMBase _workflowsProvider;
        private readonly ProviderMMBase _adifSchemesProvider;
        private readonly ProviderMMBase _dbExtensionsProvider;
        private readonly ProviderMMBase _vocabulariesProvider;
        private readonly ProviderMMBase _referenceDataProvider;
        private readonly ProviderMMBase _aemf_TemplatesProvider;
        private readonly ProviderMMBase _dataWorkbenchesProvider;
        /// <summary>
        /// Each handler is created once here, but all of them read and write the one shared
        /// TorlafenInMemoryStorage.Instance, so a second provider instance sees and changes the
        /// same items as the first.
        /// </summary>
        public AlfaInMemoryCacheProvider()
        {
            // The ADIF scheme and event template handlers read AlfaInMemoryStorage.Instance in
            // their constructors, so building this provider creates the shared storage if it does
            // not exist yet; the order of these assignments has no effect on routing.
            _envOptionsProvider = new AlfaInMemoryEnvOptionsProvider();
            _multiCulturesProvider = new AlfaInMemoryMultiCulturesProvider();
            _classModelProvider = new AlfaInMemoryClassModelProvider();
            _presentationModelProvider = new AlfaInMemoryPresentationModelProvider();
            _iconsProvider = new AlfaInMemoryIconsProvider();
            _diagramsProvider = new AlfaInMemoryDiagramsProvider();
            _publicationsProvider = new AlfaInMemoryPublicationsProvider();
            _reportsProvider = new AlfaInMemoryReportsProvider();
            _workflowsProvider = new AlfaInMemoryWorkflowsProvider();
            _adifSchemesProvider = new AlfaInMemoryADIFSchemesProvider();
            _dbExtensionsProvider = new AlfaInMemoryDbExtensionsProvider(); 
            _vocabulariesProvider = new AlfaInMemoryVocabulariesProvider(); 
            _referenceDataProvider = new AlfaInMemoryReferenceDataProvider(); 
            // This handler takes AEMF_Templates content and keeps it in the storage's
            // EventTemplateArray, not in a dictionary named after the kind.
            _aemf_TemplatesProvider = new AlfaInMemoryAEMF_TemplatesProvider(); 
            _dataWorkbenchesProvider = new AlfaInMemoryDataWorkbenchesProvider(); 
        }

        /// <summary>
        /// Routes a create to the handler for the content kind and passes the same content value
        /// on, because each handler checks that it received its own kind and throws
        /// InvalidOperationException otherwise.
        /// </summary>
        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // The default label sits before the named cases, which C# permits because case order
            // does not matter; a value outside the enum, for example one cast from an integer,
            // also lands on default. Because every case returns or throws, the method needs no
            // return after the switch.
            switch (content)
            {
                // None and any value without a case throw NotImplementedException; a new Contents
                // member needs a case added in all four methods or it will fail here.
                case AlfaMetaModelInfo.Contents.None:
                default: throw new System.NotImplementedException();

                // T is inferred from value here, so the handler receives the same generic type the
                // caller used; the handler then decides by a runtime type check whether it accepts
                // the value.
                case AlfaMetaModelInfo.Contents.EnvOptions: return _envOptionsProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.MultiCultures: return _multiCulturesProvider.CreateAsync(content, value, key);
                // APICultures goes to the same handler as MultiCultures, so that handler has to
                // accept both kinds; routing it elsewhere would change where API cultures are
                // stored.
                case AlfaMetaModelInfo.Contents.APICultures: return _multiCulturesProvider.CreateAsync(content, value, key);  
                case AlfaMetaModelInfo.Contents.ClassModel: return _classModelProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.PresentationModel: return _presentationModelProvider.CreateAsync(content, value, key);  
                case AlfaMetaModelInfo.Contents.Icons: return _iconsProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Diagrams: return _diagramsProvider.CreateAsync(content, value, key);   
                case AlfaMetaModelInfo.Contents.Publications: return _publicationsProvider.CreateAsync(content, value, key);  
                case AlfaMetaModelInfo.Contents.Reports: return _reportsProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Workflows: return _workflowsProvider.CreateAsync(content, value, key);   
                // Worked trace: CreateAsync(ADIFSchemes, scheme, "k") reaches the ADIF handler,
                // which adds "k" to ADIF_SchemeArray; a second create with "k" throws
                // ArgumentException from Dictionary.Add, while UpdateAsync with "k" replaces the
                // entry.
                case AlfaMetaModelInfo.Contents.ADIFSchemes: return _adifSchemesProvider.CreateAsync(content, value, key); 
                case AlfaMetaModelInfo.Contents.DbExtensions: return _dbExtensionsProvider.CreateAsync(content, value, key); 
                case AlfaMetaModelInfo.Contents.Vocabularies: return _vocabulariesProvider.CreateAsync(content, value, key); 
                case AlfaMetaModelInfo.Contents.ReferenceData: return _referenceDataProvider.CreateAsync(content, value, key); 
                case AlfaMetaModelInfo.Contents.AEMF_Templates: return _aemf_TemplatesProvider.CreateAsync(content, value, key); 
                case AlfaMetaModelInfo.Contents.DataWorkbenches: return _dataWorkbenchesProvider.CreateAsync(content, value, key);
            }
        }

        /// <summary>
        /// Delete dispatch; the same routing as CreateAsync, so any change to which handler owns a
        /// kind must be made in all four switches together.
        /// </summary>
        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            // The same Contents value that selects the handler is passed on to it; for ADIF
            // schemes and event templates a missing key is ignored rather than reported, so a
            // completed delete gives no sign of whether anything was removed.
            switch (content)
            {
                case AlfaMetaModelInfo.Contents.None:
                default: throw new System.NotImplementedException();

                case AlfaMetaModelInfo.Contents.EnvOptions: return _envOptionsProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.MultiCultures: return _multiCulturesProvider.DeleteAsync(content, key);
                // Deleting APICultures content goes through the MultiCultures handler, matching
                // where CreateAsync and UpdateAsync send the same kind, so delete reaches the
                // handler that stored the item.
                case AlfaMetaModelInfo.Contents.APICultures: return _multiCulturesProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.ClassModel: return _classModelProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.PresentationModel: return _presentationModelProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.Icons: return _iconsProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.Diagrams: return _diagramsProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.Publications: return _publicationsProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.Reports: return _reportsProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.Workflows: return _workflowsProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.ADIFSchemes: return _adifSchemesProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.DbExtensions: return _dbExtensionsProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.Vocabularies: return _vocabulariesProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.ReferenceData: return _referenceDataProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.AEMF_Templates: return _aemf_TemplatesProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.DataWorkbenches: return _dataWorkbenchesProvider.DeleteAsync(content, key);
            }
        }

        /// <summary>
        /// Read dispatch; defType is passed through unchanged and each handler checks it against
        /// its own expected name, for example "ADIFScheme" or "EventTemplate".
        /// </summary>
        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            // Unlike the other three methods, T cannot be inferred from any argument because it
            // appears only in the return type, so each case names it explicitly when calling the
            // handler.
            switch (content)
            {
                case AlfaMetaModelInfo.Contents.None:
                default: throw new System.NotImplementedException();

                case AlfaMetaModelInfo.Contents.EnvOptions: return _envOptionsProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.MultiCultures: return _multiCulturesProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.APICultures: return _multiCulturesProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.ClassModel: return _classModelProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.PresentationModel: return _presentationModelProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.Icons: return _iconsProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.Diagrams: return _diagramsProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.Publications: return _publicationsProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.Reports: return _reportsProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.Workflows: return _workflowsProvider.RetrieveAsync<T>(content, key, defType);
                // Example: RetrieveAsync<ADIF_SchemeArray>(ADIFSchemes, "k", "ADIFScheme") returns
                // the stored item, while the same call with defType "EventTemplate" throws
                // InvalidOperationException, because that name is accepted only by the handler
                // behind the AEMF_Templates case.
                case AlfaMetaModelInfo.Contents.ADIFSchemes: return _adifSchemesProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.DbExtensions: return _dbExtensionsProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.Vocabularies: return _vocabulariesProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.ReferenceData: return _referenceDataProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.AEMF_Templates: return _aemf_TemplatesProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.DataWorkbenches: return _dataWorkbenchesProvider.RetrieveAsync<T>(content, key, defType);
            }
        }

        /// <summary>
        /// Update dispatch; unlike create, the handlers shown here store by indexer, so an update
        /// of a missing key adds it instead of failing.
        /// </summary>
        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            switch (content)
            {
                case AlfaMetaModelInfo.Contents.None:
                default: throw new System.NotImplementedException();

                case AlfaMetaModelInfo.Contents.EnvOptions: return _envOptionsProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.MultiCultures: return _multiCulturesProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.APICultures: return _multiCulturesProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.ClassModel: return _classModelProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.PresentationModel: return _presentationModelProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Icons: return _iconsProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Diagrams: return _diagramsProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Publications: return _publicationsProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Reports: return _reportsProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Workflows: return _workflowsProvider.UpdateAsync(content, value, key);
                // Trace for one key: UpdateAsync(ADIFSchemes, a, "k") on an empty store adds "k";
                // a later CreateAsync with "k" then throws from Dictionary.Add, so once update has
                // written a key, only another update, or a delete followed by a create, can change
                // it.
                case AlfaMetaModelInfo.Contents.ADIFSchemes: return _adifSchemesProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.DbExtensions: return _dbExtensionsProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Vocabularies: return _vocabulariesProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.ReferenceData: return _referenceDataProvider.UpdateAsync(content, value, key);
                // As in create, this handler rejects a null or wrongly typed value with
                // InvalidOperationException before touching EventTemplateArray, so a failed update
                // leaves the old entry in place.
                case AlfaMetaModelInfo.Contents.AEMF_Templates: return _aemf_TemplatesProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.DataWorkbenches: return _dataWorkbenchesProvider.UpdateAsync(content, value, key); 
            }
        }
    }
}
