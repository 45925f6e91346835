/*
 * Groups the hits found in one database view: the view itself plus lists of matched class,
 * stereotype and class instance entities. Each constructor adds one entry to the instance list and
 * one to either the class list or the stereotype list, and leaves the other list empty. The lists
 * are public and settable, so callers can append further hits later.
 */
using System.Collections.Concurrent;
using AlfaCore;

namespace Briritor.Extensions.Core.ChatBot.FacetSearch.AdHocReport
{
    public class AdHocReportDbView
    {
        public AlfaDbView AlfaView { get; set; }
        public List<AdHocReportClassEntity> ClassEntityHits { get; set; } = new List<AdHocReportClassEntity>();
        public List<AdHocReportStereotypeEntity> StereotypeEntityHits { get; set; } = new List<AdHocReportStereotypeEntity>();
        
        public List<AdHocReportClassInstanceEntity> ClassInstEntityHits { get; set; } = new List<AdHocReportClassInstanceEntity>();

        public AdHocReportDbView(AlfaDbView view, AdHocReportClassEntity classEntity, AdHocReportClassInstanceEntity classInstEntity)
        {
            AlfaView = view;
            ClassEntityHits.Add(classEntity);
            ClassInstEntityHits.Add(classInstEntity);
        }

        public AdHocReportDbView(AlfaDbView view, AdHocReportStereotypeEntity stereotypeEntity, AdHocReportClassInstanceEntity classInstEntity)
        {
            AlfaView = view;
            StereotypeEntityHits.Add(stereotypeEntity);
            ClassInstEntityHits.Add(classInstEntity);
        }
    }
}
