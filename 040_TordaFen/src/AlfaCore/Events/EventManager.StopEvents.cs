/*
 * Cancels every stored event of one name: reads its rows, skips any not pending or executing, and
 * marks each remaining row canceled with one completion time.
 */
using System;
using QuanoLix;

namespace AlfaCore.Events
{
    public partial class EventManager
    {
        /// <summary>
        /// Cancels every pending or executing event of the name.
        /// </summary>
        public void StopEvents(string aName)
        {
            AlfaDataSet ds = ReadEventRows(EventCommon.EVPROP_NAME + " = '" + AlfaSql.GetSqlString(aName) + "'");
            // Taken once before the loop, so all rows canceled by one call get the same completion
            // time.
            DateTime now = DateTime.Now;
            for (int i = 0; i < ds.Count; i++)
            {
                // The stored state is trimmed before it is compared with the enum names.
                string state = ds.GetString(i, EventCommon.EVPROP_STATE).Trim();
                if (state != EventStates.PENDING.ToString() && state != EventStates.EXECUTING.ToString())
                    continue;
                UpdateEventRow(ds[i].Reference, inst =>
                {
                    inst.PutValue(EventCommon.EVPROP_STATE, EventStates.CANCELED.ToString());
                    inst.PutValue(EventCommon.EVPROP_COMPLETIONTIME, now);
                });
            }
        }
    }
}
