namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// The gradient colour picker of the diagram designer: the brush as its start, middle and end
    /// colours (SC, MC, EC), direction and ratio (R), the pictures of the hue and saturation fields and the ids of its inner controls.
    /// </summary>
    public class DDColorPickerClientModel : AlfaControlClientModelBase
    {
        public bool? GradientEnabled { get; set; }

        public bool? IsGradient { get; set; }

        public string? SC { get; set; }

        public string? MC { get; set; }

        public string? EC { get; set; }

        public int? Direction { get; set; }

        public float? R { get; set; }

        public string? ColorSatPic { get; set; }

        public string? ColorHuePic { get; set; }

        public Dictionary<string, string>? Controls { get; set; }
    }
}
