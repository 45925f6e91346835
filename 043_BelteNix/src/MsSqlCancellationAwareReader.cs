/*
 * Wraps a SqlDataReader behind IDataReader. Column accessors and metadata pass straight through.
 * Read, NextResult and GetSchemaTable instead call their async counterparts with a stored
 * CancellationToken and block on Result, so callers of the synchronous interface can still have
 * those steps cancelled. The token is fixed at construction, so one wrapper honours one token for
 * its whole lifetime. Disposing the wrapper disposes the inner reader once.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Microsoft.Data.SqlClient;

namespace BelteNix
{
    class MsSqlCancellationAwareReader : IDataReader
    {
        /// <summary>
        /// The wrapped reader, which this wrapper owns: Dispose releases it, so callers should not
        /// dispose it separately.
        /// </summary>
        private readonly SqlDataReader _internalReader;
        /// <summary>
        /// Only the three async-backed methods observe this token; the plain column getters ignore
        /// it.
        /// </summary>
        private readonly CancellationToken _cancelToken;

        public MsSqlCancellationAwareReader(SqlDataReader reader, CancellationToken token)
        {
            _internalReader = reader;
            _cancelToken = token;
        }

        public object this[int i] => _internalReader[i];

        public object this[string name] => _internalReader[name];

        public int Depth => _internalReader.Depth;

        public bool IsClosed => _internalReader.IsClosed;

        public int RecordsAffected => _internalReader.RecordsAffected;

        public int FieldCount => _internalReader.FieldCount;

        public void Close() => _internalReader.Close();

        public bool GetBoolean(int i) => _internalReader.GetBoolean(i);

        public byte GetByte(int i) => _internalReader.GetByte(i);

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => _internalReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);

        public char GetChar(int i) => _internalReader.GetChar(i);

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => _internalReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);

        public IDataReader GetData(int i) => _internalReader.GetData(i);

        public string GetDataTypeName(int i) => _internalReader.GetDataTypeName(i);

        public DateTime GetDateTime(int i) => _internalReader.GetDateTime(i);

        public decimal GetDecimal(int i) => _internalReader.GetDecimal(i);

        public double GetDouble(int i) => _internalReader.GetDouble(i);

        [return: DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.PublicProperties)]
        public Type GetFieldType(int i) => _internalReader.GetFieldType(i);

        public float GetFloat(int i) => _internalReader.GetFloat(i);

        public Guid GetGuid(int i) => _internalReader.GetGuid(i);

        public short GetInt16(int i) => _internalReader.GetInt16(i);

        public int GetInt32(int i) => _internalReader.GetInt32(i);

        public long GetInt64(int i) => _internalReader.GetInt64(i);

        public string GetName(int i) => _internalReader.GetName(i);

        public int GetOrdinal(string name) => _internalReader.GetOrdinal(name);

        /// <summary>
        /// Blocking on Result means a cancellation or failure surfaces wrapped in an
        /// AggregateException rather than as the inner exception itself.
        /// </summary>
        public DataTable GetSchemaTable() => _internalReader.GetSchemaTableAsync(_cancelToken).Result;

        public string GetString(int i) => _internalReader.GetString(i);

        public object GetValue(int i) => _internalReader.GetValue(i);

        public int GetValues(object[] values) => _internalReader.GetValues(values);

        public bool IsDBNull(int i) => _internalReader.IsDBNull(i);

        /// <summary>
        /// Moving to the next result set honours the token the same way Read does.
        /// </summary>
        public bool NextResult() => _internalReader.NextResultAsync(_cancelToken).Result;

        /// <summary>
        /// Each row advance checks the token, so a long scan stops at the next Read after
        /// cancellation; returns false once no rows remain.
        /// </summary>
        public bool Read() => _internalReader.ReadAsync(_cancelToken).Result;

        #region IDisposable Support
        /// <summary>
        /// Guards Dispose(bool) so repeated calls do nothing after the first.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only the explicit path, with disposing true, touches the inner reader; a false
                // argument just sets the flag.
                if (disposing)
                {
                    _internalReader.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The class declares no finalizer, so this call has no effect on cleanup here.
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
