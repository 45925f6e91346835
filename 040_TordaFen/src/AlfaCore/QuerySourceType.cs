/*
 * Byte-backed query source kinds, numbered zero to two, with None at two.
 */
namespace AlfaCore
{
    public enum QuerySourceType : byte
    {
        Query    = 0,
        NativeSql= 1,
        None     = 2,
    }

}
