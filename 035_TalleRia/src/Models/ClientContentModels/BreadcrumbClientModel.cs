/*
 * Models a breadcrumb for the client with a right-to-left flag and two separate step lists,
 * breadcrumbSteps and Steps.
 */
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    public class BreadcrumbClientModel : AlfaControlClientModelBase
    {
        public bool IsRightToLeftCulture;

        public IList<BreadcrumbStepClientModel> breadcrumbSteps { get; set; }

        /// <summary>
        /// Tags the model as a breadcrumb through the inherited Type.
        /// </summary>
        public BreadcrumbClientModel()
        {
            Type = "breadcrumb";
        }

        public IList<BreadcrumbStepClientModel> Steps { get; set; }
    }
}
