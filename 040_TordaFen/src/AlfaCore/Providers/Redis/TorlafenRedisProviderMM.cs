/*
 * Routes meta-model create, retrieve, update and delete calls to one of fifteen specialised Redis
 * providers, choosing the provider by the content kind passed in. The constructor builds every
 * sub-provider from the same AlfaRedisMMStorage, so all of them share one set of Redis services.
 * Each public operation is a switch that forwards its arguments unchanged and returns the
 * sub-provider's Task directly, without awaiting it. Contents.None, and any value without a case,
 * throws NotImplementedException. MultiCultures and APICultures both go to the multi-culture
 * provider.
 */
using System;
using System.Threading.Tasks;
using QuanoLix;
using AlfaCore.Providers.Redis.MetaModels;

namespace AlfaCore.Providers.Redis
{
    /// <summary>
    /// Implements ProviderMMBase by delegation only: it stores no meta-model data and does no Redis
    /// work itself. Adding a new Contents value means adding a case to all four switches, otherwise
    /// calls for that value throw.
    /// </summary>
    public sealed class AlfaRedisProviderMM : ProviderMMBase
    {
        /// <summary>
        /// The sub-providers are typed as ProviderMMBase, so the calls below go through the base
        /// class's overridable operations. Each field is assigned once, in the constructor, and is
        /// never replaced.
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
        /// Every sub-provider receives the same storage instance, so they all read and write
        /// through the same AlfaRedisMMService fields and the same database. The constructor has no
        /// null check; storage is passed on as is.
        /// </summary>
        public AlfaRedisProviderMM(AlfaRedisMMStorage storage)
        {
            _envOptionsProvider = new AlfaRedisEnvOptionsProvider(storage);
            _multiCulturesProvider = new AlfaRedisMultiCulturesProvider(storage);
            _classModelProvider = new AlfaRedisClassModelProvider(storage);
            _presentationModelProvider = new AlfaRedisPresentationModelProvider(storage);
            _iconsProvider = new AlfaRedisIconsProvider(storage);
            _diagramsProvider = new AlfaRedisDiagramsProvider(storage);
            _publicationsProvider = new AlfaRedisPublicationsProvider(storage);
            _reportsProvider = new AlfaRedisReportsProvider(storage);
            _workflowsProvider = new AlfaRedisWorkflowsProvider(storage);
            _adifSchemesProvider = new AlfaRedisADIFSchemesProvider(storage);
            _dbExtensionsProvider = new AlfaRedisDbExtensionsProvider(storage);
            _vocabulariesProvider = new AlfaRedisVocabulariesProvider(storage);
            _referenceDataProvider = new AlfaRedisReferenceDataProvider(storage);
            _aemf_TemplatesProvider = new AlfaRedisAEMF_TemplatesProvider(storage);
            _dataWorkbenchesProvider = new AlfaRedisDataWorkbenchesProvider(storage);
        }

        /// <summary>
        /// The method is not async, so any NotImplementedException thrown here reaches the caller
        /// when the method is called, not when a Task is awaited. On a matching case, the
        /// sub-provider's Task is returned as is, so its result and any fault reach the caller
        /// unchanged.
        /// </summary>
        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            switch (content)
            {
                // None has no provider, and it throws here rather than being routed anywhere.
                case AlfaMetaModelInfo.Contents.None:
                    throw new NotImplementedException();
                case AlfaMetaModelInfo.Contents.EnvOptions:
                    return _envOptionsProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.MultiCultures:
                    return _multiCulturesProvider.CreateAsync(content, value, key);
                // APICultures shares the multi-culture provider with MultiCultures. content is
                // forwarded unchanged, so that provider receives APICultures rather than
                // MultiCultures. For example, CreateAsync(APICultures, v, "k") becomes
                // _multiCulturesProvider.CreateAsync(APICultures, v, "k").
                case AlfaMetaModelInfo.Contents.APICultures:
                    return _multiCulturesProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.ClassModel:
                    return _classModelProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.PresentationModel:
                    return _presentationModelProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Icons:
                    return _iconsProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Diagrams:
                    return _diagramsProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Publications:
                    return _publicationsProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Reports:
                    return _reportsProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Workflows:
                    return _workflowsProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.ADIFSchemes:
                    return _adifSchemesProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.DbExtensions:
                    return _dbExtensionsProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Vocabularies:
                    return _vocabulariesProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.ReferenceData:
                    return _referenceDataProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.AEMF_Templates:
                    return _aemf_TemplatesProvider.CreateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.DataWorkbenches:
                    return _dataWorkbenchesProvider.CreateAsync(content, value, key);
            }

            // Reached for any Contents value without a case, including values added to the enum
            // later or integers cast to it. Such calls throw synchronously, just as None does.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Follows the same routing as CreateAsync, including the shared multi-culture provider and
        /// the synchronous throw for None or unmatched values. key is passed through untouched.
        /// </summary>
        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            switch (content)
            {
                case AlfaMetaModelInfo.Contents.None:
                    throw new NotImplementedException();
                case AlfaMetaModelInfo.Contents.EnvOptions:
                    return _envOptionsProvider.DeleteAsync(content, key);
                case AlfaMetaModelInfo.Contents.MultiCultures:
                    return _multiCulturesProvider.DeleteAsync(content, key);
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
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Routes the same way as the other operations and also forwards defType unchanged,
        /// together with the caller's type argument T. This method adds no conversion or check on
        /// the result; the sub-provider's Task&lt;T&gt; is handed back directly.
        /// </summary>
        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            switch (content)
            {
                case AlfaMetaModelInfo.Contents.None:
                    throw new NotImplementedException();
                case AlfaMetaModelInfo.Contents.EnvOptions:
                    return _envOptionsProvider.RetrieveAsync<T>(content, key, defType);
                case AlfaMetaModelInfo.Contents.MultiCultures:
                    return _multiCulturesProvider.RetrieveAsync<T>(content, key, defType);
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
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Mirrors CreateAsync case for case, differing only in the method it calls on the chosen
        /// sub-provider, so the two switches must be kept in step when a content kind is added or
        /// moved.
        /// </summary>
        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            switch (content)
            {
                case AlfaMetaModelInfo.Contents.None:
                    throw new NotImplementedException();
                case AlfaMetaModelInfo.Contents.EnvOptions:
                    return _envOptionsProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.MultiCultures:
                    return _multiCulturesProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.APICultures:
                    return _multiCulturesProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.ClassModel:
                    return _classModelProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.PresentationModel:
                    return _presentationModelProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Icons:
                    return _iconsProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Diagrams:
                    return _diagramsProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Publications:
                    return _publicationsProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Reports:
                    return _reportsProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Workflows:
                    return _workflowsProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.ADIFSchemes:
                    return _adifSchemesProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.DbExtensions:
                    return _dbExtensionsProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.Vocabularies:
                    return _vocabulariesProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.ReferenceData:
                    return _referenceDataProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.AEMF_Templates:
                    return _aemf_TemplatesProvider.UpdateAsync(content, value, key);
                case AlfaMetaModelInfo.Contents.DataWorkbenches:
                    return _dataWorkbenchesProvider.UpdateAsync(content, value, key);
            }

            // This is the fall-through for UpdateAsync. An unlisted content value throws here
            // before any sub-provider is called.
            throw new NotImplementedException();
        }
    }
}
