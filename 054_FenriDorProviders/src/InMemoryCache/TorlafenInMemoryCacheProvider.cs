/*
 * Routes create, delete, retrieve and update calls for in-memory meta-model data to one
 * sub-provider per content kind, chosen by the Contents value. The constructor builds the fifteen
 * sub-providers once. Each of the four methods then uses the same switch to forward its arguments,
 * including content itself, unchanged. It returns the sub-provider's task as is, without awaiting
 * it. Contents.All and every value without a case throw NotImplementedException, so only the
 * listed kinds can be stored or read through this class.
 */
using System;
using System.Threading.Tasks;

using AlfaCore;
using QuanoLix;

using FenriDor.Providers.InMemoryCache.MetaModels;

namespace FenriDor.Providers.InMemoryCache
{
    /// <summary>
    /// Sealed, so the routing table below is the whole behaviour. Supporting a new content kind
    /// takes a new field, a line in the constructor and a case in each of the four switches;
    /// leaving any of those out makes just that operation fail for the kind.
    /// </summary>
    public sealed class AlfaInMemoryCacheProvider : ProviderMMBase
    {
        private AlfaMetaModel _metaModel;
        private AlfaModelSource _modelSource;
        private AlfaModelSourceManager _modelSourceManager;

        /// <summary>
        /// Each field is readonly and set only in the constructor, so the switches can call them
        /// without null checks and the same sub-provider answers every call for its kind for the
        /// life of this object.
        /// </summary>
        private readonly ProviderMMBase _envOptionsProvider;
        /// <summary>
        /// Serves two content kinds, MultiCultures and APICultures, so both share whatever that
        /// sub-provider keeps.
        /// </summary>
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
        /// Builds every sub-provider eagerly, giving each AlfaInMemoryCacheProvider instance its
        /// own set of sub-provider objects; whether two instances see the same stored data depends
        /// on those sub-providers, not on this class.
        /// </summary>
        public AlfaInMemoryCacheProvider()
        {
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
            _aemf_TemplatesProvider = new AlfaInMemoryAEMF_TemplatesProvider();
            _dataWorkbenchesProvider = new AlfaInMemoryDataWorkbenchesProvider();
        }

        // Dictionary에 값 넣기
        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // The switch picks the target from content alone; the value, key and type argument T
            // are not inspected here, so any type check is left to the sub-provider.
            switch ((AlfaMetaModelInfo.Contents)content)
            {
                // This method is not marked async, so this throw happens during the call itself
                // rather than inside a returned task; code that starts the call and awaits the
                // task later sees the exception at the call.
                case AlfaMetaModelInfo.Contents.All: // 일단은 무조건 한 세트로 저장
                    throw new NotImplementedException();    // 한 개의 값으로 생성하지 않음

                case AlfaMetaModelInfo.Contents.EnvOptions:
                    return _envOptionsProvider.CreateAsync<T>(content, value, key);

                // Both culture kinds reach the same sub-provider, and content is forwarded
                // unchanged, so that sub-provider still receives MultiCultures or APICultures as
                // asked.
                case AlfaMetaModelInfo.Contents.MultiCultures:
                    return _multiCulturesProvider.CreateAsync<T>(content, value, key);
                case AlfaMetaModelInfo.Contents.APICultures:
                    return _multiCulturesProvider.CreateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.ClassModel:
                    return _classModelProvider.CreateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.PresentationModel:
                    return _presentationModelProvider.CreateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.Icons:
                    return _iconsProvider.CreateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.Diagrams:
                    return _diagramsProvider.CreateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.Publications:
                    return _publicationsProvider.CreateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.Reports:
                    return _reportsProvider.CreateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.Workflows:
                    return _workflowsProvider.CreateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.ADIFSchemes:
                    return _adifSchemesProvider.CreateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.DbExtensions:
                    return _dbExtensionsProvider.CreateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.Vocabularies:
                    return _vocabulariesProvider.CreateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.ReferenceData:
                    return _referenceDataProvider.CreateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.AEMF_Templates:
                    return _aemf_TemplatesProvider.CreateAsync<T>(content, value, key);
                
                case AlfaMetaModelInfo.Contents.DataWorkbenches:
                    return _dataWorkbenchesProvider.CreateAsync<T>(content, value, key);

                // Reached by any Contents value with no case above, again thrown synchronously
                // rather than as a faulted task.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Forwards removal of key to the sub-provider for content; nothing here checks that the
        /// key exists, so the result for a missing key is whatever that sub-provider does.
        /// </summary>
        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            switch ((AlfaMetaModelInfo.Contents)content)
            {
                // Rejected for the same reason as in CreateAsync: a whole set is not handled as a
                // single keyed value, so it cannot be deleted by one key either.
                case AlfaMetaModelInfo.Contents.All: // 일단은 무조건 한 세트로 저장
                    throw new NotImplementedException();    // 한 개의 값으로 생성하지 않음

                case AlfaMetaModelInfo.Contents.EnvOptions:
                    return _envOptionsProvider.DeleteAsync(content, key);

                case AlfaMetaModelInfo.Contents.MultiCultures:
                    return _multiCulturesProvider.DeleteAsync(content, key);
                // Deletes through the multi-cultures sub-provider, with content still set to
                // APICultures.
                case AlfaMetaModelInfo.Contents.APICultures:
                    return _multiCulturesProvider.DeleteAsync(content, key);

                case AlfaMetaModelInfo.Contents.ClassModel:
                    return _classModelProvider.DeleteAsync(content, key);

                case AlfaMetaModelInfo.Contents.PresentationModel:
                    return _presentationModelProvider.DeleteAsync(content, key);

                case AlfaMetaModelInfo.Contents.Icons:
                    return _iconsProvider.DeleteAsync(content, key);

                case AlfaMetaModelInfo.Contents.Diagrams:
                    return _diagramsProvider.DeleteAsync(content, key);

                case AlfaMetaModelInfo.Contents.Publications:
                    return _publicationsProvider.DeleteAsync(content, key);

                case AlfaMetaModelInfo.Contents.Reports:
                    return _reportsProvider.DeleteAsync(content, key);

                case AlfaMetaModelInfo.Contents.Workflows:
                    return _workflowsProvider.DeleteAsync(content, key);

                case AlfaMetaModelInfo.Contents.ADIFSchemes:
                    return _adifSchemesProvider.DeleteAsync(content, key);

                case AlfaMetaModelInfo.Contents.DbExtensions:
                    return _dbExtensionsProvider.DeleteAsync(content, key);

                case AlfaMetaModelInfo.Contents.Vocabularies:
                    return _vocabulariesProvider.DeleteAsync(content, key);

                case AlfaMetaModelInfo.Contents.ReferenceData:
                    return _referenceDataProvider.DeleteAsync(content, key);

                case AlfaMetaModelInfo.Contents.AEMF_Templates:
                    return _aemf_TemplatesProvider.DeleteAsync(content, key);

                case AlfaMetaModelInfo.Contents.DataWorkbenches:
                    return _dataWorkbenchesProvider.DeleteAsync(content, key);

                // Any kind without a case fails here before a sub-provider is touched.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// defType is passed through untouched; a sub-provider may use it to choose among several
        /// stores for one content kind, and the conversion of the stored value to T also happens
        /// there.
        /// </summary>
        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            switch ((AlfaMetaModelInfo.Contents)content)
            {
                // Reading the whole set by one key is not supported, matching the create path.
                case AlfaMetaModelInfo.Contents.All: // 일단은 무조건 한 세트로 저장
                    throw new NotImplementedException();    // 한 개의 값으로 생성하지 않음

                case AlfaMetaModelInfo.Contents.EnvOptions:
                    return _envOptionsProvider.RetrieveAsync<T>(content, key, defType);

                case AlfaMetaModelInfo.Contents.MultiCultures:
                    return _multiCulturesProvider.RetrieveAsync<T>(content, key, defType);
                // APICultures is read through the multi-cultures sub-provider, which gets content
                // set to APICultures.
                case AlfaMetaModelInfo.Contents.APICultures:
                    return _multiCulturesProvider.RetrieveAsync<T>(content, key, defType);

                case AlfaMetaModelInfo.Contents.ClassModel:
                    return _classModelProvider.RetrieveAsync<T>(content, key, defType);

                case AlfaMetaModelInfo.Contents.PresentationModel:
                    return _presentationModelProvider.RetrieveAsync<T>(content, key, defType);

                case AlfaMetaModelInfo.Contents.Icons:
                    return _iconsProvider.RetrieveAsync<T>(content, key, defType);

                case AlfaMetaModelInfo.Contents.Diagrams:
                    return _diagramsProvider.RetrieveAsync<T>(content, key, defType);

                case AlfaMetaModelInfo.Contents.Publications:
                    return _publicationsProvider.RetrieveAsync<T>(content, key, defType);

                case AlfaMetaModelInfo.Contents.Reports:
                    return _reportsProvider.RetrieveAsync<T>(content, key, defType);

                case AlfaMetaModelInfo.Contents.Workflows:
                    return _workflowsProvider.RetrieveAsync<T>(content, key, defType);

                case AlfaMetaModelInfo.Contents.ADIFSchemes:
                    return _adifSchemesProvider.RetrieveAsync<T>(content, key, defType);

                case AlfaMetaModelInfo.Contents.DbExtensions:
                    return _dbExtensionsProvider.RetrieveAsync<T>(content, key, defType);

                case AlfaMetaModelInfo.Contents.Vocabularies:
                    return _vocabulariesProvider.RetrieveAsync<T>(content, key, defType);

                case AlfaMetaModelInfo.Contents.ReferenceData:
                    return _referenceDataProvider.RetrieveAsync<T>(content, key, defType);

                case AlfaMetaModelInfo.Contents.AEMF_Templates:
                    return _aemf_TemplatesProvider.RetrieveAsync<T>(content, key, defType);

                case AlfaMetaModelInfo.Contents.DataWorkbenches:
                    return _dataWorkbenchesProvider.RetrieveAsync<T>(content, key, defType);

                // A kind without a case throws NotImplementedException instead of returning a
                // default T.
                default:
                    throw new NotImplementedException();
            }
        }

        // Dictionary에 해당하는 키의 value를 업데이트
        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // Same routing table as CreateAsync; keeping the four switches in step matters,
            // because a case present in one but missing in another makes only that operation throw
            // for the kind.
            switch ((AlfaMetaModelInfo.Contents)content)
            {
                case AlfaMetaModelInfo.Contents.All: // 일단은 무조건 한 세트로 저장
                    throw new NotImplementedException();    // 한 개의 값으로 생성하지 않음

                case AlfaMetaModelInfo.Contents.EnvOptions:
                    return _envOptionsProvider.UpdateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.MultiCultures:
                    return _multiCulturesProvider.UpdateAsync<T>(content, value, key);

                // APICultures updates go through the multi-cultures sub-provider as well.
                case AlfaMetaModelInfo.Contents.APICultures:
                    return _multiCulturesProvider.UpdateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.ClassModel:
                    return _classModelProvider.UpdateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.PresentationModel:
                    return _presentationModelProvider.UpdateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.Icons:
                    return _iconsProvider.UpdateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.Diagrams:
                    return _diagramsProvider.UpdateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.Publications:
                    return _publicationsProvider.UpdateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.Reports:
                    return _reportsProvider.UpdateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.Workflows:
                    return _workflowsProvider.UpdateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.ADIFSchemes:
                    return _adifSchemesProvider.UpdateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.DbExtensions:
                    return _dbExtensionsProvider.UpdateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.Vocabularies:
                    return _vocabulariesProvider.UpdateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.ReferenceData:
                    return _referenceDataProvider.UpdateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.AEMF_Templates:
                    return _aemf_TemplatesProvider.UpdateAsync<T>(content, value, key);

                case AlfaMetaModelInfo.Contents.DataWorkbenches:
                    return _dataWorkbenchesProvider.UpdateAsync<T>(content, value, key);

                // Any kind without a case fails here, synchronously.
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
