/*
 * Holds diagrams and their description records in memory for the Diagrams content kind, in two
 * stores reached through AlfaInMemoryStorage.Instance: DiagramArray and DiagramDefinitionArray.
 * Writes choose the store by the runtime type of the value, reads choose it by the defType string,
 * and deletes probe the diagram store before the definition store. So a value created as
 * AlfaDiagramDescriptionArray under key k must be read back with defType "DiagramDefinition";
 * asking for "Diagram" looks in the other store. Every method rejects other content kinds with
 * InvalidOperationException before it touches storage.
 */
using QuanoLix;
using System.Threading.Tasks;

namespace AlfaCore.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryDiagramsProvider : ProviderMMBase
    {
        /// <summary>
        /// Read once from AlfaInMemoryStorage.Instance in the constructor, and used for both
        /// diagram stores.
        /// </summary>
        private readonly AlfaInMemoryStorage _storage;

        public AlfaInMemoryDiagramsProvider()
        {
            _storage = AlfaInMemoryStorage.Instance;
        }   

        public override Task CreateAsync<T>(
            AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Diagrams != content)
            {
                throw new System.InvalidOperationException();
            }

            // The value type picks the store: TorlafenDiagramArray goes to the diagram store, and
            // TorlafenDiagramDescriptionArray goes to the definition store.
            if (value is AlfaDiagramArray)
            {
                // Inserts through Add, while UpdateAsync uses the indexer for the same two stores.
                _storage.DiagramArray.Add(key, value as AlfaDiagramArray);
            }
            else if (value is AlfaDiagramDescriptionArray)
            {
                _storage.DiagramDefinitionArray.Add(
                    key, value as AlfaDiagramDescriptionArray);
            }
            else
            {
                throw new System.InvalidOperationException();
            }

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(
            AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.Diagrams != content)
            {
                throw new System.InvalidOperationException();
            }

            // If a key exists in both stores, one call removes only the diagram entry, and a
            // second call then removes the definition. Keys found in neither store are ignored.
            if (_storage.DiagramArray.ContainsKey(key))
            {
                _storage.DiagramArray.Remove(key);
            }
            else if (_storage.DiagramDefinitionArray.ContainsKey(key))
            {
                _storage.DiagramDefinitionArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(
            AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.Diagrams != content)
            {
                throw new System.InvalidOperationException();
            }

            T entity;
            // "Diagram" reads the diagram store and "DiagramDefinition" reads the definition
            // store. Null or any other string reaches the default branch and throws
            // InvalidOperationException.
            switch (defType)
            {
                case "Diagram":
                    entity = CastType<T>(_storage.DiagramArray[key]);
                    break;
                case "DiagramDefinition":
                    entity = CastType<T>(_storage.DiagramDefinitionArray[key]);
                    break;
                default:
                    throw new System.InvalidOperationException();
            }

            return Task.FromResult(entity);
        }

        public override Task UpdateAsync<T>(
            AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Diagrams != content)
            {
                throw new System.InvalidOperationException();
            }

            // Uses the same type dispatch as CreateAsync but assigns through the indexer. Null or
            // unrelated types reach the throw.
            if (value is AlfaDiagramArray)
            {
                _storage.DiagramArray[key] = value as AlfaDiagramArray;
            }
            else if (value is AlfaDiagramDescriptionArray)
            {
                _storage.DiagramDefinitionArray[key] =
                    value as AlfaDiagramDescriptionArray;
            }
            else
            {
                throw new System.InvalidOperationException();
            }

            return Task.CompletedTask;
        }
    }
}
