/*
 * Diagram editor settings for connections, the grid, layout warnings, rescanning, periodic saving,
 * page orientation and format, diagram and client sizes with a size unit string, and bringing the
 * selection to the front. Every member is nullable, so null marks a setting that was not given.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DiagramSettings
    {
        public bool? CenterConnections { get; set; }

        public bool? ElbowedConnections { get; set; }

        public bool? DrawGrid { get; set; }

        public bool? GridMode { get; set; }

        public int? GridSize { get; set; }

        public bool? WarnLayoutChanges { get; set; }

        public int? SmoothingLength { get; set; }

        public bool? AutomaticallyRescan { get; set; }

        public bool? SaveWorkInProgress { get; set; }

        public int? SavePeriod { get; set; }

        public bool? Landscape { get; set; }

        public string Format { get; set; }

        public int? Width { get; set; }

        public int? Height { get; set; }
        
        public string DiagramSizeUnit { get; set; }

        public int? ClientWidth { get; set; }

        public int? ClientHeight { get; set; }

        public bool? BringToFrontSelected { get; set; }
    }
}
