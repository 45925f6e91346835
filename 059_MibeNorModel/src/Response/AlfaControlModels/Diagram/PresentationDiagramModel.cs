/*
 * Presentation model for a diagram. The page size defaults to 2000 by 1000, Width and Height
 * default to zero, and Areas starts as an empty list.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class PresentationDiagramModel : PresentationObjectModel
    {
        public bool IsRightToLeftCulture {get;set;}
        public int PageWidth { get; set; } = 2000;
        public int PageHeight { get; set; } = 1000;
        public int Width {get;set;}
        public int Height {get;set;}
        public DGraph Diagram { get; set; }
        public List<DiagramActiveAreaModel> Areas { get; set; } = new List<DiagramActiveAreaModel>();
    }
}
