/*
 * Background of a diagram template: a type string plus basic and node styles.
 */
using System;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DTemplateBackground
    {
        public string Type { get; set; }
        public DBasicStyle BasicStyle { get; set; }
        public DNodeStyle NodeStyle { get; set; }
    }
}
