using QuanoLix;

namespace AlfaCore.Events
{
    public partial class EventManager
    {
        /// <summary>
        /// Stops the events of a template: its pending events are canceled, so that they are not
        /// executed, and a cyclic one is not registered again.
        /// </summary>
        public void StopEvents(string aTemplateName)
        {
            AlfaDataSet ds = ReadEventRows("(AND " + EventCommon.EVPROP_NAME + " = '" + AlfaSql.GetSqlString(aTemplateName) + "' "
                + StateCondition(new[] { EventStates.PENDING }) + ")");
            for (int i = 0; i < ds.Count; i++)
                UpdateEventRow(ds[i].Reference, inst => inst.PutValue(EventCommon.EVPROP_STATE, EventStates.CANCELED.ToString()));
        }
    }
}
