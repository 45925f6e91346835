/*
 * Declares how an in-memory transaction is started and then ended; ending takes a commit flag and
 * returns a transaction result.
 */
using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IAlfaTransactionsService
    {
        bool StartInMemoryTransaction(bool isPersistent);
        AlfaTransactionResult EndInMemoryTransaction(bool bCommit, bool bOnlyChangedProperties = false);
    }
}
