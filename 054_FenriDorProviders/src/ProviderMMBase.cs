using System;
using System.Threading.Tasks;
using AlfaCore;
using static AlfaCore.AlfaMetaModelInfo;

namespace FenriDor.Providers
{
    /// <summary>
    /// Interface for meta model provider based on Torlafen Platform meta-model policy and structure.
    /// </summary>
    public abstract class ProviderMMBase : IProviderMM
    {
        /// <summary>
        /// Adding a new object in the meta-model.
        /// </summary>
        /// <typeparam name="T">The type of value to store.</typeparam>
        /// <param name="content">The object storage type.</param>
        /// <param name="value">The object itself.</param>
        /// <param name="key">If exists, an unique key for the object.</param>
        public abstract Task CreateAsync<T>(Contents content, T value, string key);

        /// <summary>
        /// Delete an individual object from the meta-model.
        /// </summary>
        /// <param name="content">The object storage type.</param>
        /// <param name="key">If exists, an unique key for the object.</param>
        public abstract Task DeleteAsync(Contents content, string key);

        /// <summary>
        /// Retrieve an object from the meta-model.
        /// </summary>
        /// <typeparam name="T">The type of value to store.</typeparam>
        /// <param name="content">The object storage type.</param>
        /// <param name="key">If exists, an unique key for the object.</param>
        /// <param name="defType">Key suffix string for select a sub collection.</param>
        public abstract Task<T> RetrieveAsync<T>(Contents content, string key, string defType);

        /// <summary>
        /// Update an existed object in the meta-model.
        /// </summary>
        /// <typeparam name="T">The type of value to store.</typeparam>
        /// <param name="content">The object storage type.</param>
        /// <param name="value">The object itself.</param>
        /// <param name="key">If exists, an unique key for the object.</param>
        public abstract Task UpdateAsync<T>(Contents content, T value, string key);

        /// <summary>
        /// Casts a value to T, throwing when it is not a T. A null value always fails the "is T"
        /// test, so null never reaches the default branch.
        /// </summary>
        protected T CastType<T>(object value)
        {
            // The "is" test is false for null even when T is a reference or nullable type, so null
            // input throws here.
            if (!(value is T))
            {
                throw new InvalidOperationException();
            }

            // After the check above value is non-null, so this always returns the cast value.
            return value == null ? default : (T)value;
        }
    }
}
