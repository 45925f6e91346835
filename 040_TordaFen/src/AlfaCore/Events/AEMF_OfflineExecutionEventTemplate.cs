/*
 * Event template for offline execution. Its constructor presets no connection, no immediate
 * execution and result feedback on, and it uses the XML tag as the template's Name.
 */
using QuanoLix;

namespace AlfaCore.Events
{
    public class AEMF_OfflineExecutionEventTemplate:AEMF_EventTemplate
    {
        public const string XMLTAG = "AEMF_OfflineExecutionEventTemplate";

        public AEMF_OfflineExecutionEventTemplate()
        {
            ConnectionType = ConnectionTypes.None;
            ExecuteImmediately = false;
            SupportResulFeedback = true;
            Name = XMLTAG;
        }
        public override EventTypes EventType => EventTypes.Offline_Execution;

        public override string XmlElementTag => XMLTAG;

    }
}
