using System;
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace AlfaCore
{
    public static class DbTransactionExtensions
    {
        private static readonly ConditionalWeakTable<IDbTransaction, string> _assignedIds = new ConditionalWeakTable<IDbTransaction, string>();
        private static long _lastAssignedId;

        /// <summary>
        /// Id of the transaction, used in log lines and as the ending of temporary table names, so
        /// it holds only letters and digits. For a SQL Server transaction it is the server's
        /// transaction id (read from the private fields of the client); any other transaction gets
        /// a number of its own that stays the same for its whole life.
        /// </summary>
        public static string GetTransactionId(this IDbTransaction aTrans)
        {
            if (aTrans == null)
                return "";
            try
            {
                object internalTrans = GetField(aTrans, "_internalTransaction");
                object id = internalTrans != null ? GetField(internalTrans, "_transactionId") : null;
                if (id != null)
                    return id.ToString();
            }
            catch (Exception)
            {
                // not a SQL Server transaction or another client version: fall back below
            }
            return _assignedIds.GetValue(aTrans, t => "TR" + Interlocked.Increment(ref _lastAssignedId).ToString());
        }

        private static object GetField(object anObject, string aName)
        {
            for (Type type = anObject.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(aName, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                    return field.GetValue(anObject);
            }
            return null;
        }
    }
}
