/*
 * Declares a design manager whose one member saves into the database.
 */
namespace AlfaCore
{
    using System.Diagnostics.CodeAnalysis;

    using AlfaCore.ModelSource.ModelSourceServices;

    using QuanoLix;

    public interface IAlfaDesignManager
    {
        void SaveIntoDatabase();
    }
}
