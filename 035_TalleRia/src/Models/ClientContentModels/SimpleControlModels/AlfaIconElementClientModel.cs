/*
 * Describes an icon for the client by source type, source value and CSS class.
 */
namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

public class AlfaIconElementClientModel
{
    public string IconSourceType { get; set; }
    public string IconSource { get; set; }
    public string IconClass { get; set; }

    public static class IconSourceTypes
    {
        /// <summary>
        /// nameof makes each constant equal its own name, so StockFontIcon holds "StockFontIcon".
        /// </summary>
        public const string StockFontIcon = nameof(StockFontIcon);
        public const string IconRelativePath = nameof(IconRelativePath);
        public const string Embedded = nameof(Embedded);
    }
}
