/*
 * Byte-backed relation kinds, numbered zero to three, from None through Shadow.
 */
namespace AlfaCore
{
    public enum RelationType : byte
    {
        None     = 0,
        SQL      = 1,
        Embeded  = 2,
        Shadow   = 3
    }

}
