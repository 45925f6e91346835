using TalleRia.Models.ClientContentModels.SimpleControlModels;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Slider model typed "Slider" with items, a mode, open and locked image sources, range and
    /// lock flags, a compare value, a date format and a maximum unit name length.
    /// </summary>
    public class AlfaSliderClientModel : AlfaControlClientModelBase
    {
        public AlfaSliderClientModel()
        {
            Type = "Slider";
        }

        public IList<AlfaSliderItemClientModel> Items { get; set; }

        public string SliderMode { get; set; }

        public string SliderOpenSrc { get; set; }

        public string SliderLockedSrc { get; set; }

        public int MaxUnitNameLength { get; set; }

        public bool IsRange { get; set; }

        public bool IsLockable { get; set; }

        public double CompareValue { get; set; }

        public string DateFormat { get; set; }
    }
}
