/*
 * Holds the relation and tick-column names used by the profile and group listener handlers.
 */
using QuanoLix;


namespace ITPlanSolution
{
    internal class DEVEXDBD_ListenersCommonData
    {
        internal const string ListenersPropName = "Listeners";
        internal const string ListenColName = "Listen";
    }
}
