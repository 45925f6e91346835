/*
 * Base for presentation objects: sets the "Presentation" type tag and adds optional toolbar and
 * caption bar models, a control ID and a container ID.
 */
using MibeNor.Model.Response.AlfaControlModels;

namespace MibeNor.Model.Response
{
    public class PresentationObjectModel : AlfaControlModelBase
    {
        public PresentationObjectModel()
            : base()
        {
            controlModelType = "Presentation";
        }

        /// <summary>
        /// Stored apart from Toolbar; nothing here ties the flag to Toolbar being set.
        /// </summary>
        public bool HasToolbar { get; set; }
        public string ControlId { get; set; }
        public PresentationObjectToolbarModel Toolbar { get; set; }

        public bool HasCaptionbar { get; set; }
        public PresentationObjectCaptionbarModel Captionbar { get; set; }

        public string PresentationObjectContainerId { get; set; }
    }
}
