using System;

namespace AlfaCore.Providers.Bridge
{
    public partial class AlfaMMStorageManagerBridge
    {
        /// <summary>
        /// Replaces one keyed value in the provider. The container names the content area
        /// (an AlfaMetaModelInfo.Contents name, e.g. "PresentationModel"); a content area outside
        /// the scope of metaModelInfo is left alone.
        /// </summary>
        public void UpdateMetaModel<T>(AlfaMetaModelInfo metaModelInfo, T Value, string key, string container)
        {
            AlfaMetaModelInfo.Contents content;
            if (!Enum.TryParse<AlfaMetaModelInfo.Contents>(container ?? "", true, out content) || content == AlfaMetaModelInfo.Contents.None)
                throw new ArgumentException("Unknown meta model container: " + container, nameof(container));

            if (metaModelInfo != null && (metaModelInfo.Content & content) == 0)
                return;

            _provider.UpdateAsync<T>(content, Value, key);
        }

        /// <summary>
        /// Replaces every stored section with the in-memory one: the stored sections are removed,
        /// then all are written again (the providers refuse to create a key that exists).
        /// </summary>
        public void UpdateAllMetaModel()
        {
            RemoveAllMetaModel();
            WriteAllMetaModel();
        }
    }
}
