/*
 * Response part listing caption bar items, which can be text, link or exception items. It also
 * holds a tab index and its view and object ids.
 */
using System.Collections.Generic;
using MibeNor.Model.Response.AlfaControlModels.TreeDiagram;

namespace MibeNor.Model.Response.AlfaControlModels
{
    public class PresentationObjectCaptionbarModel : ResponseModelPart
    {
        public IList<PresentationObjectCaptionbarItemBaseModel> Items { get; set; }
        public int TabIndex { get; set; }
        public string ParentViewId { get; set; }
        public string PresentationObjectId { get; set; }
    }
}
