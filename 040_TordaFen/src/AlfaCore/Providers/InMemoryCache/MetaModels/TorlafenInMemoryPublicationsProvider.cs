/*
 * Declares connection state, current branch, online/offline switching and local repository reset.
 */
using System;
using System.Threading.Tasks;

namespace AlfaCore.Providers.InMemoryCache.MetaModels
{
    public class AlfaInMemoryPublicationsProvider : ProviderMMBase
    {
        private readonly AlfaInMemoryStorage _storage;

        public AlfaInMemoryPublicationsProvider() => _storage = AlfaInMemoryStorage.Instance;

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Publications != content) throw new InvalidOperationException();
            // A null value also fails the is test and throws here; once the check passes, the as
            // cast cannot yield null.
            if (!(value is AlfaPublicationDefArray)) throw new InvalidOperationException();
            _storage.PublicationArray.Add(key, value as AlfaPublicationDefArray);
            return Task.CompletedTask;
        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.Publications != content) throw new InvalidOperationException();
            // The ContainsKey guard makes deleting an absent key a silent no-op.
            if (_storage.PublicationArray.ContainsKey(key)) _storage.PublicationArray.Remove(key);
            return Task.CompletedTask;
        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.Publications != content) throw new InvalidOperationException();
            // Only the exact literal "Publication" is accepted; since Equals is called on defType,
            // a null defType throws NullReferenceException rather than InvalidOperationException.
            if (!defType.Equals("Publication")) throw new InvalidOperationException();
            return Task.FromResult(CastType<T>(_storage.PublicationArray[key]));
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.Publications != content) throw new InvalidOperationException();
            if (!(value is AlfaPublicationDefArray)) throw new InvalidOperationException();
            _storage.PublicationArray[key] = value as AlfaPublicationDefArray;
            return Task.CompletedTask;
        }
    }
}
