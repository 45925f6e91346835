/*
 * Database cursor that writes DateTime fields only when the year check passes.
 */
using AlfaCore;
using System;
using System.Data.Common;
using System.Runtime.Versioning;

namespace BelteNix {
    public class AlfaDbMsSqlCursor : AlfaDbCursor {
        public AlfaDbMsSqlCursor(AlfaDatabase aDb) : base(aDb) { }

        public override void PutDateTimeField(int iField, DateTime val) {
            // Values that fail the year check are skipped silently, with nothing written.
            if (AlfaDateTimeValue.IsYearOk(val))
                PutFieldValue(iField, val, Type.GetType("System.DateTime"));
        }
    }
}
