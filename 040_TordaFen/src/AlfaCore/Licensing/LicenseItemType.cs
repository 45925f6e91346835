/*
 * Kinds of licence item, covering login aggregates, user counts, anonymous login, and access to
 * objects, views, functions, APIs and extensions; None is zero.
 */
namespace AlfaCore.Licensing
{
    public enum LicenseItemType
    {
        None = 0,
        SimpleLoginAggregate,
        DailyLoginAggregate,
        ConcurrentUser,
        SimpleUser,
        ObjectAccess,
        ViewAccess,
        BusinessFunctionAccess,
        APIAccess,
        ADIFAccess,
        ExpandAccess,
        EventAccess,
        ExtensionAccess,
        AnonymousLogin,
    }
}
