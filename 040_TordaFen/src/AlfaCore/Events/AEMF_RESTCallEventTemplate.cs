using QuanoLix;
using System.Xml;

namespace AlfaCore.Events
{
    /// <summary>
    /// Event template for a REST call. It names a report, a connection report and a completion
    /// event, and an IsList flag, all serialized as XML attributes after the base template's own.
    /// </summary>
    public class AEMF_RESTCallEventTemplate : AEMF_EventTemplate
    {
        public const string XMLTAG = "RESTCallEventTemplate";

        public override string XmlElementTag => XMLTAG;

        public override EventTypes EventType => EventTypes.RestCall;

        public bool IsList { get; set; } = false;

        public string Report { get; set; } = "";

        public string CompletionEvent { get; set; } = "";

        public string ConnectionReport { get; set; } = "";

        

        public AEMF_RESTCallEventTemplate() : base()
        {
            
        }

        protected override void WriteXmlAttrs(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlAttrs(xmlWriter);

            // The literal "Report" must match the name used in ReadXmlAttrs.
            xmlWriter.WriteAttributeString("Report", Report);
            xmlWriter.WriteAttributeString(nameof(IsList), XmlConvert.ToString(IsList));
            xmlWriter.WriteAttributeString(nameof(ConnectionReport), ConnectionReport);
            xmlWriter.WriteAttributeString(nameof(CompletionEvent), CompletionEvent);
        }

        protected override void ReadXmlAttrs(XmlReader xmlReader)
        {
            base.ReadXmlAttrs(xmlReader);

            Report = XmlSerializableUtils.GetStringValue(xmlReader, "Report");
            // IsList falls back to false when the attribute is missing.
            IsList = XmlSerializableUtils.GetBoolean(xmlReader, nameof(IsList), false);
            ConnectionReport = XmlSerializableUtils.GetStringValue(xmlReader, nameof(ConnectionReport));
            CompletionEvent = XmlSerializableUtils.GetStringValue(xmlReader, nameof(CompletionEvent));
        }
    }
}
