/*
 * Kinds of user account: standard, system or database.
 */
namespace AlfaCore
{
    public enum UserAccounts
    {
        Standard, 
        System,
        Database, 
    }
}
