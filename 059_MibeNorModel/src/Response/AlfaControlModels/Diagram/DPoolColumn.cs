/*
 * One pool column with a caption, an optional width and a color.
 */
using System;
namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DPoolColumn
    {
        public String Caption { get; set; }

        public int? Width { get; set; }

        public String Color { get; set; }
    }
}
