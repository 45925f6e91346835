/*
 * Concrete ADIF event template for exports, adding only its XML element tag and the
 * StartAdifExport event type to the shared ADIF settings.
 */
namespace AlfaCore.Events
{
    public class AEMF_AdifExportEventTemplate : AEMF_AdifEventTemplate
    {
        public const string XMLTAG = "AdifExportEventTemplate";

        public override string XmlElementTag => XMLTAG;

        public override EventTypes EventType => EventTypes.Briritor_StartAdifExport;

        public AEMF_AdifExportEventTemplate() : base()
        {
            
        }
    }
}
