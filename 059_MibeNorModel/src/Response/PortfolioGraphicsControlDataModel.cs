/*
 * Settings passed with portfolio graphics: IDs, sizes, selection outline, export and animation
 * flags, layout and server event names. Every value-type member is nullable, so an unset option
 * stays null instead of taking 0 or false.
 */
namespace MibeNor.Model.Response
{
    public class PortfolioGraphicsControlDataModel
    {
        public string PoId { get; set; }

        public bool? FixedSize { get; set; }

        public string MainDiv { get; set; }

        public string SelectionOutlineColor { get; set; }

        public double? SelectionOutlineWidth { get; set; }

        public bool? IsWebExport { get; set; }

        public bool? IsAnimationEnabled { get; set; }

        public int? OffMargin { get; set; }

        public int? MinTextHeight { get; set; }

        public int? MaxTextHeight { get; set; }

        public string LayoutType { get; set; }

        public int? PreferredWidth { get; set; }

        public int? PreferredHeight { get; set; }

        public string DrillDownServerEvent { get; set; }

        public string CommitSelectionServerEvent { get; set; }
    }
}
