/*
 * Keeps class-model entries in three stores of the AlfaRedisMMStorage passed in: AlfaClassArray,
 * AlfaEnumArray and AlfaPropertyGroupArray values each have their own store. Every operation first
 * refuses any content kind other than ClassModel. Writes then pick the store from the runtime type
 * of the value, while reads pick it from the defType string, so a caller reading back must pass
 * the name that matches the type it wrote. Deletes look for the key in the three stores in a fixed
 * order. All work is synchronous and comes back as completed tasks.
 */
using QuanoLix;
using System.Threading.Tasks;

namespace AlfaCore.Providers.Redis.MetaModels
{
    /// <summary>
    /// Serves the ClassModel content kind from the Redis storage handed to the constructor, splitting it across
    /// three stores: classes, enumerations and property groups.
    /// </summary>
    public class AlfaRedisClassModelProvider : ProviderMMBase
    {
        /// <summary>
        /// Holds the three stores; set once by the constructor and readonly after that.
        /// </summary>
        private readonly AlfaRedisMMStorage _storage;

        public AlfaRedisClassModelProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }   

        public override Task CreateAsync<T>
            (AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.ClassModel != content)
            {
                throw new System.InvalidOperationException();
            }

            // The runtime type of value chooses the store. A null value fails all three is tests
            // and ends in the exception below, the same as any other type.
            if (value is AlfaClassArray)
            {
                // Creation goes through the store's Add, while UpdateAsync assigns through the
                // indexer; what Add does with a key already present is up to the store.
                _storage.ClassArray.Add(key, value as AlfaClassArray);
            }
            else if (value is AlfaEnumArray)
            {
                _storage.EnumArray.Add(key, value as AlfaEnumArray);
            }
            else if (value is AlfaPropertyGroupArray)
            {
                _storage.PropertyGroupArray.Add(key, value as AlfaPropertyGroupArray);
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
            if (AlfaMetaModelInfo.Contents.ClassModel != content)
            {
                throw new System.InvalidOperationException();
            }

            // Only the first store holding the key is cleared. If "K" sits in both ClassArray and
            // EnumArray, one call removes it from ClassArray alone and a second call is needed for
            // EnumArray. A key held by no store is ignored.
            if (_storage.ClassArray.ContainsKey(key))
            {
                _storage.ClassArray.Remove(key);
            }
            else if (_storage.EnumArray.ContainsKey(key))
            {
                _storage.EnumArray.Remove(key);
            }
            else if (_storage.PropertyGroupArray.ContainsKey(key))
            {
                _storage.PropertyGroupArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(
            AlfaMetaModelInfo.Contents content,
            string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.ClassModel != content)
            {
                throw new System.InvalidOperationException();
            }

            T entity;
            // The defType text, not T, picks the store: "Class" reads ClassArray, "Enumeration"
            // EnumArray and "PropertyGroup" PropertyGroupArray. The match is case-sensitive, and a
            // null defType falls to default.
            switch (defType)
            {
                case "Class":
                    entity = CastType<T>(_storage.ClassArray[key]);
                    break;
                case "Enumeration":
                    entity = CastType<T>(_storage.EnumArray[key]);
                    break;
                case "PropertyGroup":
                    entity = CastType<T>(_storage.PropertyGroupArray[key]);
                    break;
                default:
                    // Any other name, null included, throws NotImplementedException rather than
                    // the InvalidOperationException used for a wrong content kind.
                    throw new System.NotImplementedException();
            }

            return Task.FromResult(entity);
        }

        public override Task UpdateAsync<T>
            (AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.ClassModel != content)
            {
                throw new System.InvalidOperationException();
            }

            // Uses the same type test as CreateAsync, but assigns through the indexer instead of
            // calling Add.
            if (value is AlfaClassArray)
            {
                _storage.ClassArray[key] = value as AlfaClassArray;
            }
            else if (value is AlfaEnumArray)
            {
                _storage.EnumArray[key] = value as AlfaEnumArray;
            }
            else if (value is AlfaPropertyGroupArray)
            {
                _storage.PropertyGroupArray[key] = value as AlfaPropertyGroupArray;
            }
            else
            {
                throw new System.InvalidOperationException();
            }

            return Task.CompletedTask;
        }
    }
}
