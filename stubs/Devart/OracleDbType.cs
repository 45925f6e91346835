// Stand-in for Devart dotConnect for Oracle's OracleDbType (not served by NuGet): only the members
// this product calls. On .NET the values are those of ODP.NET's OracleDbType, so a provider type
// read from an ODP.NET schema table converts to this enum.
#if NET
using Odp = Oracle.ManagedDataAccess.Client.OracleDbType;
#endif

namespace Devart.Data.Oracle
{
    public enum OracleDbType
    {
#if NET
        VarChar = (int)Odp.Varchar2,
        NVarChar = (int)Odp.NVarchar2,
        Integer = (int)Odp.Int32,
        Int = (int)Odp.Int32,
        Int16 = (int)Odp.Int16,
        Double = (int)Odp.Double,
        Float = (int)Odp.Single,
        Number = (int)Odp.Decimal,
        TimeStamp = (int)Odp.TimeStamp,
        Boolean = (int)Odp.Boolean,
        Blob = (int)Odp.Blob,
        Clob = (int)Odp.Clob,
        NClob = (int)Odp.NClob,
        Raw = (int)Odp.Raw,
        Cursor = (int)Odp.RefCursor,
#else
        VarChar = 126,
        NVarChar = 119,
        Integer = 112,
        Int = 112,
        Int16 = 111,
        Double = 108,
        Float = 122,
        Number = 107,
        TimeStamp = 123,
        Boolean = 134,
        Blob = 102,
        Clob = 105,
        NClob = 116,
        Raw = 120,
        Cursor = 121,
#endif
    }
}
