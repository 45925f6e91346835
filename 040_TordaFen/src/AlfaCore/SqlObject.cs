/*
 * Enums for SQL objects: the statement kind, a sort order that has None for no sorting, and string
 * case handling, where DontCare is zero.
 */
using QuanoLix;
using System.Xml.Serialization;
using AlfaCore.DB;

namespace AlfaCore
{
    public enum SqlObjectType
    {
        None = 0,
        Select=1,
        Update=2,
        ObjectUpdate=3,
        Delete=4,
        NativeSql=5,
    }

    public enum SqlSortOrder
    {
        Ascending = 0,
        Descending = 1,
        None = 2,
    }

    public enum SqlStringCase
    {
        DontCare = 0,
        Upper = 1,
        Lower = 2,
    }
}
