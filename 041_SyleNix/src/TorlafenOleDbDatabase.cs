/*
 * Forms the common base for OLE DB drivers. It owns the OleDbConnection, the shared transaction
 * attached to each command it creates, and the data adapter and parameter objects. Parameters are
 * named with the "@" prefix that ParamPrefix reports, and the OLE DB writer is the default writer,
 * which subclasses may replace.
 */
using System;
using System.Data;
using System.Data.OleDb;

using QuanoLix;
using AlfaCore;

namespace SyleNix
{
    /// <summary>
    /// Base class of the OLE DB database drivers.
    /// </summary>
    public abstract class AlfaOleDbDatabase : AlfaDatabase
    {

        /// <summary>
        /// Starts with an empty connection object, so conn is set before any connection string is
        /// supplied.
        /// </summary>
        public AlfaOleDbDatabase()
            : base()
        {
            conn = new OleDbConnection();
        }

        public override bool IsBlobManageable
        {
            get { return false; }
        }

        public override char ParamPrefix
        {
            get { return '@'; }
        }

        /// <summary>
        /// Clears trans before returning the new connection, so commands built afterwards are not
        /// tied to a transaction from the previous connection.
        /// </summary>
        protected override IDbConnection CreateConnectionObject(String aConnString)
        {
            trans = null;
            return new OleDbConnection(aConnString);
        }

        public override IDbDataAdapter CreateAdapterObject()
        {
            return new OleDbDataAdapter();
        }

        public override AlfaDbWriter CreateWriter(DbWriteOperation anOperation)
        {
            return new AlfaOleDbWriter(this, anOperation);
        }

        /// <summary>
        /// Binds to the Connection property and to the current trans, which is null from
        /// CreateConnectionObject until a transaction starts.
        /// </summary>
        protected override IDbCommand CreateCommandObject()
        {
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = (OleDbConnection)Connection;
            cmd.Transaction = (OleDbTransaction)trans;
            return cmd;
        }

        protected override IDbCommand CreateCommandObject(IDbConnection dbConnection)
        {
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = (OleDbConnection)dbConnection;
            cmd.Transaction = (OleDbTransaction)trans;
            return cmd;
        }

        /// <summary>
        /// Treats aProviderType as a DbType value; a size of 0 or less leaves Size unset.
        /// </summary>
        public override IDbDataParameter CreateParameterObject(String parName, String srcClnName, int aProviderType, int aSize, bool isNullable)
        {
            OleDbParameter par = new OleDbParameter();
            par.IsNullable = isNullable;
            par.ParameterName = '@' + parName;
            par.SourceColumn = srcClnName;
            par.DbType = (DbType)aProviderType;
            if (aSize > 0) par.Size = aSize;
            return par;
        }

        /// <summary>
        /// Chosen when a DbType is passed; the cast to OleDbType keeps the numeric value of the
        /// DbType member, not its name.
        /// </summary>
        public IDbDataParameter CreateParameterObject(String parName, String srcClnName, DbType aDataType, int aSize, bool isNullable)
        {
            OleDbParameter par = new OleDbParameter();
            par.IsNullable = isNullable;
            par.ParameterName = '@' + parName;
            par.SourceColumn = srcClnName;
            par.OleDbType = (OleDbType)aDataType;
            if (aSize > 0) par.Size = aSize;
            return par;
        }

        /// <summary>
        /// Every exception is classified as Unknown.
        /// </summary>
        public override AlfaDbExceptionType GetExceptionType(Exception ex)
        {
            return AlfaDbExceptionType.Unknown;
        }
    }
}
