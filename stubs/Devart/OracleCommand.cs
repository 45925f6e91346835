// Stand-in for Devart dotConnect for Oracle's OracleCommand (not served by NuGet): only the
// members this product calls; on .NET each execution is run by an ODP.NET command built from
// this one, and output values are copied back to the parameters.
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
#if NET
using System.Data.SqlTypes;
using Odp = Oracle.ManagedDataAccess.Client;
using OdpTypes = Oracle.ManagedDataAccess.Types;
#endif

namespace Devart.Data.Oracle
{
    public class OracleCommand : DbCommand
    {
        /// <summary>The size given to string output parameters that have none.</summary>
        private const int DefaultOutputSize = 4000;

        private readonly OracleParameterCollection parameters = new OracleParameterCollection();
        private OracleConnection connection;
        private OracleTransaction transaction;
        private string commandText = string.Empty;

        public OracleCommand()
        {
        }

        public override string CommandText
        {
            get => commandText;
            set => commandText = value ?? string.Empty;
        }

        public override int CommandTimeout { get; set; } = 30;

        public override CommandType CommandType { get; set; } = CommandType.Text;

        [Browsable(false)]
        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;

        /// <summary>
        /// Binds parameters to the :name placeholders by name. Parameters that all have names are
        /// bound by name anyway; without names they are bound by position.
        /// </summary>
        public bool PassParametersByName { get; set; }

        /// <summary>
        /// dotConnect's number of rows fetched a round trip (0 for the default). It is kept;
        /// ODP.NET sizes its fetches in bytes and uses its own default.
        /// </summary>
        public int FetchSize { get; set; }

        public new OracleParameterCollection Parameters => parameters;

        protected override DbConnection DbConnection
        {
            get => connection;
            set => connection = (OracleConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => parameters;

        protected override DbTransaction DbTransaction
        {
            get => transaction;
            set => transaction = (OracleTransaction)value;
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new OracleParameter();
        }

        public override int ExecuteNonQuery()
        {
            return Run(0, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// Runs the command once for each of the first count elements of the array values of
        /// its parameters.
        /// </summary>
        public int ExecuteArray(int count)
        {
            return Run(count, command => command.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            return Run(0, command => command.ExecuteScalar());
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Run(0, command => (DbDataReader)command.ExecuteReader(behavior));
        }

#if NET
        internal static OracleException Wrap(Odp.OracleException ex)
        {
            return new OracleException(ex.Message, ex.Number, ex);
        }

        private T Run<T>(int arrayBindCount, Func<Odp.OracleCommand, T> execute)
        {
            var inner = connection?.Inner;
            if (inner == null || inner.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The command's connection is not open.");
            }

            using (var command = inner.CreateCommand())
            {
                command.CommandText = commandText;
                command.CommandType = CommandType;
                command.CommandTimeout = CommandTimeout;
                command.BindByName = PassParametersByName || (parameters.Count > 0 && parameters.Items.All(p => p.BareName.Length > 0));
                if (transaction != null)
                {
                    command.Transaction = transaction.Inner;
                }
                if (arrayBindCount > 0)
                {
                    command.ArrayBindCount = arrayBindCount;
                }

                var bound = parameters.Items.Select(p => command.Parameters.Add(ToOdp(command, p))).ToList();
                try
                {
                    T result = execute(command);
                    for (int i = 0; i < bound.Count; i++)
                    {
                        var parameter = parameters.Items[i];
                        if (parameter.Direction != ParameterDirection.Input)
                        {
                            parameter.SetResult(FromOdp(bound[i].Value), bound[i].Value);
                        }
                    }
                    return result;
                }
                catch (Odp.OracleException ex)
                {
                    throw Wrap(ex);
                }
            }
        }

        private static Odp.OracleParameter ToOdp(Odp.OracleCommand command, OracleParameter parameter)
        {
            var result = command.CreateParameter();
            result.ParameterName = parameter.BareName;
            if (parameter.HasOracleDbType)
            {
                result.OracleDbType = (Odp.OracleDbType)(int)parameter.OracleDbType;
            }
            else if (parameter.HasDbType)
            {
                result.DbType = parameter.DbType;
            }
            result.Direction = parameter.Direction;
            result.IsNullable = parameter.IsNullable;
            result.SourceColumn = parameter.SourceColumn;
            if (parameter.Size > 0)
            {
                result.Size = parameter.Size;
            }
            else if (parameter.Direction != ParameterDirection.Input && IsText(parameter))
            {
                result.Size = DefaultOutputSize;
            }
            result.Value = ToOdpValue(parameter.Value);
            return result;
        }

        private static bool IsText(OracleParameter parameter)
        {
            var type = parameter.OracleDbType;
            return type == OracleDbType.VarChar || type == OracleDbType.NVarChar;
        }

        private static object ToOdpValue(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case OracleNumber number:
                    return number.IsNull ? (object)DBNull.Value : number.Value;
                case OracleTimeStamp timeStamp:
                    return timeStamp.IsNull ? (object)DBNull.Value : timeStamp.Value;
                case byte[] bytes:
                    return bytes;
                case string text:
                    return text;
                case Array array:
                    {
                        var converted = new object[array.Length];
                        for (int i = 0; i < array.Length; i++)
                        {
                            converted[i] = ToOdpValue(array.GetValue(i));
                        }
                        return converted;
                    }
                default:
                    return value;
            }
        }

        private static object FromOdp(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case INullable nullable when nullable.IsNull:
                    return DBNull.Value;
                case OdpTypes.OracleString text:
                    return text.Value;
                case OdpTypes.OracleDecimal number:
                    return OdpTypes.OracleDecimal.SetPrecision(number, 28).Value;
                case OdpTypes.OracleDate date:
                    return date.Value;
                case OdpTypes.OracleTimeStamp timeStamp:
                    return timeStamp.Value;
                case OdpTypes.OracleBinary binary:
                    return binary.Value;
                case OdpTypes.OracleClob clob:
                    return clob.Value;
                case OdpTypes.OracleBlob blob:
                    return blob.Value;
                default:
                    return value;
            }
        }
#else
        private T Run<T>(int arrayBindCount, Func<IDbCommand, T> execute)
        {
            throw new PlatformNotSupportedException("No Oracle data provider is served for .NET Framework; the Devart stand-in runs commands on .NET only.");
        }
#endif
    }
}
