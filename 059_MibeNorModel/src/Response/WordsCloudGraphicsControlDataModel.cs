/*
 * Settings and data for word cloud graphics: IDs, size, font and padding, export and animation
 * flags, server event names and the word data. WordsData is an array of string-keyed dictionaries,
 * so each entry's fields are looked up by key; SVGOptions works the same way for SVG settings.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class WordsCloudGraphicsControlDataModel
    {
        public string PoId { get; set; }

        public bool? FixedSize { get; set; }

        public string MainDiv { get; set; }

        public string svgExportResultAttributeName { get; set; }

        public double? SelectionOutlineWidth { get; set; }

        public bool? IsWebExport { get; set; }

        public bool? IsAnimationEnabled { get; set; }

        public int? OffMargin { get; set; }

        public string DrillDownServerEvent { get; set; }

        public string CommitSelectionServerEvent { get; set; }

        /// <summary>
        /// Null until set; nothing here checks which keys each dictionary holds.
        /// </summary>
        public Dictionary<string, object>[] WordsData { get; set; }
        public double? Width { get; set; }
        public double? Height { get; set; }
        public string Font { get; set; }
        public double? Padding { get; set; }
        public string DivId { get; set; }
        public int? ModalLevel { get; set; }
        public Dictionary<string, object> SVGOptions { get; set; }
        public string GraphicsType { get; set; }
        public string Title { get; set; }
    }
}
