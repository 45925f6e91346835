using QuanoLix;
using TorlafenCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// Stores icon arrays in the shared IconArray under the IconArray category. Unlike the other
    /// providers, _storage is public here.
    /// </summary>
    public class TorlafenInMemoryIconsProvider : ProviderMMBase
    {
        public readonly TorlafenInMemoryStorage _storage;

        public TorlafenInMemoryIconsProvider()
        {
            _storage = TorlafenInMemoryStorage.Instance;
        }

        public override Task CreateAsync<T>(TorlafenCore.TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (content != TorlafenMetaModelInfo.Contents.IconArray)
            {
                throw new InvalidOperationException();
            }
            if (!(value is TorlafenIconArray))
            {
                throw new InvalidOperationException();
            }
            // Add throws ArgumentException on a duplicate key.
            _storage.IconArray.Add(key, value as TorlafenIconArray);

            return Task.CompletedTask;
        }

        public override Task DeleteAsync(TorlafenMetaModelInfo.Contents content, string key)
        {
            if (content != TorlafenMetaModelInfo.Contents.IconArray)
            {
                throw new InvalidOperationException();
            }
            // Deleting an absent key has no effect.
            if (_storage.IconArray.ContainsKey(key))
            {
                _storage.IconArray.Remove(key);
            }

            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(TorlafenMetaModelInfo.Contents content, string key, string defType)
        {
            if (content != TorlafenMetaModelInfo.Contents.IconArray)
            {
                throw new InvalidOperationException();
            }
            // defType must equal "Icon" exactly. A null defType throws NullReferenceException.
            if (!defType.Equals("Icon"))
            {
                throw new InvalidOperationException();
            }

            // A missing key throws KeyNotFoundException. A key stored with null returns null, or
            // the CastType result for null.
            var iconArray = CastType<T>(_storage.IconArray[key]);

            return Task.FromResult(iconArray);
        }

        public override Task UpdateAsync<T>(TorlafenMetaModelInfo.Contents content, T value, string key)
        {
            if (content != TorlafenMetaModelInfo.Contents.IconArray)
            {
                throw new InvalidOperationException();
            }
            // A null value passes this check and is stored as null under the key, so the entry
            // keeps existing. Every non-null value must be a TorlafenIconArray.
            if (value != null && !(value is TorlafenIconArray))
            {
                throw new InvalidOperationException();
            }
            _storage.IconArray[key] = value as TorlafenIconArray;

            return Task.CompletedTask;
        }
    }
}
