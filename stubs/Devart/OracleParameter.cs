// Stand-in for Devart dotConnect for Oracle's OracleParameter (not served by NuGet): only the
// members this product calls; OracleCommand hands the values on to ODP.NET.
using System;
using System.Data;
using System.Data.Common;

namespace Devart.Data.Oracle
{
    public class OracleParameter : DbParameter
    {
        private OracleDbType? oracleDbType;
        private DbType? dbType;
        private string parameterName = string.Empty;
        private string sourceColumn = string.Empty;
        private object providerValue;
        private bool hasProviderValue;

        public OracleParameter()
        {
        }

        public OracleParameter(string parameterName, OracleDbType oracleDbType)
        {
            ParameterName = parameterName;
            OracleDbType = oracleDbType;
        }

        public OracleParameter(string parameterName, OracleDbType oracleDbType, ParameterDirection direction)
            : this(parameterName, oracleDbType)
        {
            Direction = direction;
        }

        /// <summary>
        /// The Oracle type; setting it decides DbType too.
        /// </summary>
        public OracleDbType OracleDbType
        {
            get => oracleDbType ?? ToOracleDbType(DbType);
            set
            {
                oracleDbType = value;
                dbType = null;
            }
        }

        public override DbType DbType
        {
            get => dbType ?? (oracleDbType.HasValue ? ToDbType(oracleDbType.Value) : DbType.String);
            set
            {
                dbType = value;
                oracleDbType = null;
            }
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; }

        public override string ParameterName
        {
            get => parameterName;
            set => parameterName = value ?? string.Empty;
        }

        public override int Size { get; set; }

        public override string SourceColumn
        {
            get => sourceColumn;
            set => sourceColumn = value ?? string.Empty;
        }

        public override bool SourceColumnNullMapping { get; set; }

        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

        public override object Value { get; set; }

        /// <summary>
        /// The value in the provider's own type as the last execution left it, else Value.
        /// </summary>
        public object OracleValue => hasProviderValue ? providerValue : Value;

        public override void ResetDbType()
        {
            dbType = null;
            oracleDbType = null;
        }

        internal bool HasOracleDbType => oracleDbType.HasValue;

        internal bool HasDbType => dbType.HasValue;

        internal void SetResult(object value, object providerSpecificValue)
        {
            Value = value;
            providerValue = providerSpecificValue;
            hasProviderValue = true;
        }

        /// <summary>
        /// The name without a leading : or @.
        /// </summary>
        internal string BareName => BareNameOf(parameterName);

        internal static string BareNameOf(string name)
        {
            return string.IsNullOrEmpty(name) ? string.Empty : name.TrimStart(':', '@');
        }

        private static DbType ToDbType(OracleDbType type)
        {
            switch (type)
            {
                case OracleDbType.VarChar:
                    return DbType.AnsiString;
                case OracleDbType.NVarChar:
                case OracleDbType.Clob:
                case OracleDbType.NClob:
                    return DbType.String;
                case OracleDbType.Integer:
                    return DbType.Int32;
                case OracleDbType.Int16:
                    return DbType.Int16;
                case OracleDbType.Double:
                    return DbType.Double;
                case OracleDbType.Float:
                    return DbType.Single;
                case OracleDbType.Number:
                    return DbType.Decimal;
                case OracleDbType.TimeStamp:
                    return DbType.DateTime;
                case OracleDbType.Boolean:
                    return DbType.Boolean;
                case OracleDbType.Blob:
                case OracleDbType.Raw:
                    return DbType.Binary;
                default:
                    return DbType.Object;
            }
        }

        private static OracleDbType ToOracleDbType(DbType type)
        {
            switch (type)
            {
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                    return OracleDbType.VarChar;
                case DbType.Int16:
                case DbType.Byte:
                case DbType.SByte:
                    return OracleDbType.Int16;
                case DbType.Int32:
                    return OracleDbType.Integer;
                case DbType.Int64:
                case DbType.Decimal:
                case DbType.Currency:
                case DbType.VarNumeric:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:
                    return OracleDbType.Number;
                case DbType.Double:
                    return OracleDbType.Double;
                case DbType.Single:
                    return OracleDbType.Float;
                case DbType.Date:
                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                case DbType.Time:
                    return OracleDbType.TimeStamp;
                case DbType.Boolean:
                    return OracleDbType.Boolean;
                case DbType.Binary:
                    return OracleDbType.Blob;
                default:
                    return OracleDbType.NVarChar;
            }
        }
    }
}
