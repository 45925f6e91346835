/*
 * Places a report can be stored, the database or a resource; Database is zero.
 */
using QuanoLix;

namespace AlfaCore.ProvidersPOC
{
    public enum ReportStorageTypes
    {
        Database,
        Resource,
    }
}
