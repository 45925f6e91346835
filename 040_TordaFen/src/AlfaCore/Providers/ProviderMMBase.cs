/*
 * Abstract base for metamodel providers. Subclasses implement asynchronous create, retrieve,
 * update and delete of values addressed by a content kind and a string key, and can use CastType
 * to turn a loosely typed stored object into the requested type.
 */
using QuanoLix.Utilities;
using System;
using System.Threading.Tasks;

namespace AlfaCore.Providers
{
    public abstract class ProviderMMBase : IProviderMM
    {
        public abstract Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key);
        public abstract Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key);
        public abstract Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType);
        public abstract Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key);

        /// <summary>
        /// A null value becomes default(T), so a missing value gives null or zero instead of an
        /// error. A non-null object that is not a T throws InvalidOperationException.
        /// </summary>
        protected T CastType<T>(object value)
        {
            if(value is null)
            {
                return default;
            }

            if(value is not T)
            {
                throw new InvalidOperationException();
            }

            return (T)value;
        }
    }
}
