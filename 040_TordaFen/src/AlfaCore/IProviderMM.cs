/*
 * Asynchronous create, update, delete and retrieve operations on metamodel content. Each entry is
 * addressed by a content kind and a string key, and retrieve also takes a type string.
 */
using System.Threading.Tasks;

namespace AlfaCore
{
    public interface IProviderMM
	{
        Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key);

        Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key);

        Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key);

        Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType);
    }

}
