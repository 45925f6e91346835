using QuanoLix;

namespace TordaFen.ModelSource.ModelSourceServices
{
    /// <summary>
    /// The shorter EndInMemoryTransaction overload passes false for bOnlyChangedProperties.
    /// </summary>
    public interface ITorlafenTransactionsService
    {
        bool StartInMemoryTransaction(bool isPersistent);
        TorlafenTransactionResult EndInMemoryTransaction(bool bCommit) => EndInMemoryTransaction(bCommit, false);
        TorlafenTransactionResult EndInMemoryTransaction(bool bCommit, bool bOnlyChangedProperties);
    }
}
