/*
 * Ties an IDbCommand to a database's cancel-current-operation event, so that raising the event
 * cancels the command until this source is disposed.
 */
using System;
using System.Data;
using System.Security.Principal;
using QuanoLix;
using QuanoLix.Utilities;

namespace AlfaCore
{
    public sealed class DbCommandCancellationSource : IDisposable
    {
        private readonly AlfaDatabase _db;
        private readonly IDbCommand _cmd;

        public DbCommandCancellationSource(IDbCommand aCommand, AlfaDatabase aDatabase)
        {
            _cmd = aCommand;
            _db = aDatabase;
            _db.CancelCurrentOperationEvent += OnCancelCurrentOperation;
        }

        private void OnCancelCurrentOperation(object sender, EventArgs e)
        {
            _cmd.Cancel();
        }

        public void Dispose()
        {
            // Until this runs, the database event keeps the source and its command reachable, and
            // the command can still be cancelled.
            _db.CancelCurrentOperationEvent -= OnCancelCurrentOperation;
        }
    }
}
