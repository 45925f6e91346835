/*
 * Two kinds of data action: an SQL query or an event template.
 */
using AlfaCore.DB;
using MibeNor;

namespace AlfaCore.DataActionRules
{
    public enum DataActionType
    {
        SQLQuery,
        EventTemplate
    }
}
