// Stand-in for Devart dotConnect for Oracle's OracleTransaction (not served by NuGet): only the
// members this product calls; on .NET the transaction is ODP.NET's.
using System.Data;
using System.Data.Common;
#if NET
using Odp = Oracle.ManagedDataAccess.Client;
#endif

namespace Devart.Data.Oracle
{
    public class OracleTransaction : DbTransaction
    {
        private readonly OracleConnection connection;
#if NET
        private readonly Odp.OracleTransaction inner;

        internal OracleTransaction(OracleConnection connection, Odp.OracleTransaction inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        internal Odp.OracleTransaction Inner => inner;

        public override IsolationLevel IsolationLevel => inner.IsolationLevel;

        public override void Commit()
        {
            inner.Commit();
        }

        public override void Rollback()
        {
            inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
#else
        private OracleTransaction(OracleConnection connection)
        {
            this.connection = connection;
        }

        public override IsolationLevel IsolationLevel => IsolationLevel.ReadCommitted;

        public override void Commit()
        {
            throw new System.PlatformNotSupportedException("No Oracle data provider is served for .NET Framework.");
        }

        public override void Rollback()
        {
            throw new System.PlatformNotSupportedException("No Oracle data provider is served for .NET Framework.");
        }
#endif

        protected override DbConnection DbConnection => connection;
    }
}
