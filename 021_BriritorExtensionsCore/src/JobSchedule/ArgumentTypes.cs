/*
 * Names the kinds of scheduled jobs; the first four members share names and values 0 to 3 with
 * JobScheduleTypes.
 */
namespace Briritor.Extensions.Core.JobSchedule
{
    public enum ArgumentTypes
    {
        None,
        ADIFImport,
        ADIFExport,
        RescanIndicators,
        RescanColorRules,
        FullTextSearchUtil,
        ClearADIFSessionContent,
        AlfaWorkflow,
        Publication,
        EvleVia
    }
}
