/*
 * Toolbox with an Id and an item list that starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DiagramDesignerToolboxModel
    {
        public String Id { get; set; }
        public IList<DiagramDesignerToolboxItemModel> Items { get; set; } = new List<DiagramDesignerToolboxItemModel>();
    }
}
