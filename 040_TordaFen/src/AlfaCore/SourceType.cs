/*
 * Byte-backed source kinds whose values skip numbers: None is three and Parameter is six.
 */
namespace AlfaCore
{
    public enum SourceType : byte
    {
        Query    = 0,
        NativeSql= 1,
        None     = 3,
        Parameter = 6,
    }

}
