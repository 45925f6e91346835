using AlfaCore.DatabaseTableUsageModel;
using QuanoLix;

namespace AlfaCore.Events
{
    public partial class EventManager
    {
        /// <summary>
        /// The event templates the designer offers to create a template from: an empty template of
        /// each kind CreateTemplate knows, named by its kind.
        /// </summary>
        public AEMF_EventTemplateArray ReadEventPrototypes()
        {
            AEMF_EventTemplateArray prototypes = new AEMF_EventTemplateArray();
            string[] tags =
            {
                AEMF_AdifImportEventTemplate.XMLTAG, AEMF_AdifExportEventTemplate.XMLTAG, AEMF_RESTCallEventTemplate.XMLTAG,
                AEMF_TaskEventTemplate.XMLTAG, AEMF_WorkflowEventTemplate.XMLTAG, AEMF_PublicationEventTemplate.XMLTAG,
                AEMF_OfflineExecutionEventTemplate.XMLTAG,
            };
            foreach (string tag in tags)
            {
                AEMF_EventTemplate prototype = CreateTemplate(tag);
                prototype.Name = tag;
                prototypes.Add(prototype);
            }
            return prototypes;
        }

        /// <summary>The database tables the event's ADIF scheme uses become the event's table usage.</summary>
        public void UpdateTableUsageFromAdifScheme(AEMF_AdifEventTemplate anEvent)
        {
            anEvent.TablesUsage.Clear();
            ADIF_Scheme scheme = string.IsNullOrEmpty(anEvent.Scheme) ? null : ADIF_SchemeManager.ReadScheme(MS.Context, anEvent.Scheme);
            if (scheme != null)
                anEvent.TablesUsage.Add(scheme.TablesUsage);
        }

        /// <summary>
        /// The parameters of the event's ADIF scheme become the event's parameters (copies) when the
        /// event supports parameters; otherwise it has none.
        /// </summary>
        public void UpdateParametersFromAdifScheme(AEMF_AdifEventTemplate anEvent)
        {
            anEvent.Parameters.Clear();
            if (!anEvent.SupportParameters || string.IsNullOrEmpty(anEvent.Scheme))
                return;
            ADIF_Scheme scheme = ADIF_SchemeManager.ReadScheme(MS.Context, anEvent.Scheme);
            if (scheme == null)
                return;
            foreach (AlfaParameterDef parameter in scheme.Parameters)
                anEvent.Parameters.Add(new AlfaParameterDef(parameter));
        }
    }
}
