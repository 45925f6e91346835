/*
 * Stores diagrams and diagram definitions, as AlfaDiagramArray and AlfaDiagramDescriptionArray
 * objects, in two separate dictionaries of the shared AlfaInMemoryStorage singleton under the
 * Diagrams content value. Create and Update route by the runtime type of the value, and Retrieve
 * routes by the defType string. Delete looks the key up in DiagramArray first and in
 * DiagramDefinitionArray second. The two dictionaries are keyed independently, so a diagram and a
 * definition may share a key.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryDiagramsProvider : ProviderMMBase
    {
        private readonly AlfaInMemoryStorage _storage;

        public AlfaInMemoryDiagramsProvider()
        {
            _storage = AlfaInMemoryStorage.Instance;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.Diagrams)
            {
                throw new InvalidOperationException();
            }
            // A null value matches neither type and ends in InvalidOperationException. A duplicate
            // key within the chosen dictionary makes Add throw ArgumentException.
            if (value is AlfaDiagramArray)
            {
                _storage.DiagramArray.Add(key, value as AlfaDiagramArray);
            }
            else if (value is AlfaDiagramDescriptionArray)
            {
                _storage.DiagramDefinitionArray.Add(key, value as AlfaDiagramDescriptionArray);
            }
            else
            {
                throw new InvalidOperationException();
            }

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.Diagrams)
            {
                throw new InvalidOperationException();
            }
            // Each call removes at most one entry. With key "Main" in both dictionaries, the first
            // delete removes the diagram and a second delete removes the definition.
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

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (content != AlfaMetaModelInfo.Contents.Diagrams)
            {
                throw new InvalidOperationException();
            }

            T cm;
            // "DiagramDefinition" reads from DiagramDefinitionArray, which holds
            // TorlafenDiagramDescriptionArray values. Any other defType, including null, throws
            // InvalidOperationException.
            switch (defType)
            {
                // A missing key throws KeyNotFoundException here, after defType has chosen the
                // dictionary.
                case "Diagram": cm = CastType<T>(_storage.DiagramArray[key]); break;
                case "DiagramDefinition": cm = CastType<T>(_storage.DiagramDefinitionArray[key]); break;
                default:
                    throw new InvalidOperationException();
            }

            return Task.FromResult(cm);
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (content != AlfaMetaModelInfo.Contents.Diagrams)
            {
                throw new InvalidOperationException();
            }
            // Indexer assignment inserts or overwrites, so the type of the value alone decides
            // which dictionary receives the key.
            if (value is AlfaDiagramArray)
            {
                _storage.DiagramArray[key] = value as AlfaDiagramArray;
            }
            else if (value is AlfaDiagramDescriptionArray)
            {
                _storage.DiagramDefinitionArray[key] = value as AlfaDiagramDescriptionArray;
            }
            else
            {
                throw new InvalidOperationException();
            }

            return Task.CompletedTask;
        }
    }
}
