/*
 * Permission kinds for the Teams integration: delegated, application or none.
 */
namespace AlfaCore
{
    public enum TeamsIntegrationPermissionTypes
    {
        Delegated,
        Application,
        None,
    }
}
