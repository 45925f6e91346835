/*
 * Provides the ODBC cursor, which relies entirely on base cursor behaviour.
 */
using AlfaCore;

namespace AlfaODBCDriver
{
    public class AlfaOdbcCursor: AlfaDbCursor
    {
        public AlfaOdbcCursor(AlfaDatabase aDb) : base(aDb)
        {

        }
    }
}
