using DevExtreme.AspNet.Mvc;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// <see href='https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxSlider/Configuration/'/>
    /// Sowohl Displaywert als auch Rohwert werden auf Basis des gerenderten Bootstraptextes initialisiert. Dies kann aber 
    /// in der JS-Datei anhand der eingehenden Parameter korrigiert werden.
    /// </summary>

    /// <summary>
    /// Das Tooltip zeigt den Displaywert, also den real zurückzuliefernden Wert an.
    /// </summary>

    public class DxSliderClientModel : DxBaseControlClientModel
    {
        // Minimum
        public double? Min { get; set; }

        // Maximum
        public double? Max { get; set; }

        // Der Wert, mit dem es gestartet wird.

        public double? Value { get; set; }

        // Step-Größe
        public double? Step { get; set; }

        /// <summary>
        /// Only the visibility of the slider labels is set from here, so Label needs no further
        /// members.
        /// </summary>
        public DxSliderLabel Label { get; set; } // Nur der Selector für die Sichtbarkeit

        /// <summary>
        /// Per the class notes, the tooltip shows the display value, which is the value actually
        /// returned, not the raw position.
        /// </summary>
        public DxSliderTooltip Tooltip { get; set; } 
    }

    /// <summary>
    /// Wraps label visibility so it serializes as a nested object under the slider's label option.
    /// </summary>
    public class DxSliderLabel
    {
        public bool? Visible { get; set; }
    }

    public class DxSliderTooltip
    {
        /// <summary>
        /// Enabled defaults to true, so a new tooltip object turns the tooltip on unless it is
        /// switched off.
        /// </summary>
        public bool? Enabled { get; set; } = true;
        public SliderTooltipShowMode? ShowMode { get; set; }
    }
}
