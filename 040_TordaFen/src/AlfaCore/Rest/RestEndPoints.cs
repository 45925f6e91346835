/*
 * Kinds of REST endpoint; API is zero and so the default.
 */
using QuanoLix;

namespace AlfaCore.Rest
{
    public enum RestEndPoints
    {
        API = 0,
        Licensing,
        Monitoring,
        Internal,
        Teams
    }
}
