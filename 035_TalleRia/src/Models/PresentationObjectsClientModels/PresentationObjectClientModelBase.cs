/*
 * Base class for presentation object client models. It tags each model as a presentation control
 * and adds control and object ids, and each subclass must name its own client presentation type.
 */
using System;
using TalleRia.Models.ClientContentModels;

namespace TalleRia.Models.PresentationObjectsClientModels
{
    public abstract class PresentationObjectClientModelBase : AlfaControlClientModelBase
    {
        public PresentationObjectClientModelBase() 
        {
          
            Type = "presentation-control";

        }
        public string ControlId { get; set; }
        public string PresentationObjectId { get; set; }


        public abstract string ClientPresentationType { get; }
    }
}
