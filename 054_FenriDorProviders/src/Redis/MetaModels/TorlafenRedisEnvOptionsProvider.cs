/*
 * Keeps environment option objects under string keys in the EnvOptions collection of the storage
 * object given to the constructor, and all four methods refuse any content kind other than
 * EnvOptions. Create goes through Add while update assigns through the indexer. Delete removes a
 * key only when it is present, and retrieve reads by key. No method awaits anything, so a rejected
 * request throws from the call itself rather than through the returned task.
 */
using AlfaCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.Redis.MetaModels
{
    public class AlfaRedisEnvOptionsProvider : ProviderMMBase
    {
        private readonly AlfaRedisMMStorage _storage;

        public AlfaRedisEnvOptionsProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }

        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // The content kind is checked before the value, so a wrong kind fails even when the
            // value has the right type.
            if (AlfaMetaModelInfo.Contents.EnvOptions != content) throw new InvalidOperationException();

            // A null value also fails this type test, so the cast below never yields null.
            if (value is not AlfaEnvOptions) throw new InvalidOperationException();

            _storage.EnvOptions.Add(key, value as AlfaEnvOptions);
            return Task.CompletedTask;

        }

        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            if (AlfaMetaModelInfo.Contents.EnvOptions != content) throw new InvalidOperationException();

            // Deleting a key that is absent does nothing and raises no error.
            if (_storage.EnvOptions.ContainsKey(key)) _storage.EnvOptions.Remove(key);

            return Task.CompletedTask;

        }

        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.EnvOptions != content) throw new InvalidOperationException();

            // A null defType throws NullReferenceException from Equals here, not
            // InvalidOperationException.
            if (!defType.Equals("EnvOptions")) throw new InvalidOperationException();

            return Task.FromResult(CastType<T>(_storage.EnvOptions[key]));
        }

        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            if (AlfaMetaModelInfo.Contents.EnvOptions != content) throw new InvalidOperationException();

            if (value is not AlfaEnvOptions) throw new InvalidOperationException();

            _storage.EnvOptions[key] = value as AlfaEnvOptions;
            return Task.CompletedTask;
        }
    }
}
