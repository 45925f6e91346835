namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// An icon: its source (an URL, or the class of a font icon), its size and behaviour and the
    /// link it opens.
    /// </summary>
    public class IconClientModel : AlfaControlClientModelBase
    {
        public string? Src { get; set; }

        public string? IconSourceType { get; set; }

        public string? AltText { get; set; }

        public int PercentOfContainer { get; set; }

        public string? Behaviour { get; set; }

        public string? MainDimention { get; set; }

        public string? BgColor { get; set; }

        public string? Link { get; set; }

        public string? Hint { get; set; }
    }
}
