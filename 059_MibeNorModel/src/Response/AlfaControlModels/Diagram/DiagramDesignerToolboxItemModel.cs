/*
 * One toolbox entry in the diagram designer, with caption, tooltip, command, icon image path and
 * an optional System.Drawing color. IsSeparator is a plain bool that defaults to false; the other
 * flags are nullable and stay null unless set.
 */
using System;
using System.Drawing;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DiagramDesignerToolboxItemModel
    {
        public String Caption { get; set; }
        public String Tooltip { get; set; }
        public String Command { get; set; }
        public bool IsSeparator { get; set; }
        public Color? IconColor { get; set; }
        public String Id { get; set; }
        public String ImageRelPath { get; set; }
        public bool? Visible { get; set; }
        public String ShapeSource { get; set; }
        public bool? Draggable { get; set; }
        public String CreateSign { get; set; }
        public bool? Semantic { get; set; }
        public bool? UserLink { get; set; }
    }
}
