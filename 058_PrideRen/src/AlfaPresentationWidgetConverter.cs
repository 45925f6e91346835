using System;
using System.Drawing;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Renders a presentation widget to an image for Word and object publications.
    /// </summary>
    public class AlfaPresentationWidgetConverter
    {
        private readonly AlfaPresentationWidget widget;

        public AlfaPresentationWidgetConverter(AlfaPresentationWidget aWidget)
        {
            if (aWidget == null)
                throw new ArgumentNullException(nameof(aWidget));
            widget = aWidget;
        }

        /// <summary>
        /// The widget as an image rendered through the HTML export, at its web export settings' size.
        /// Inferred from the callers, which treat it like the diagram converters' GetBitmap (null or
        /// under 10 pixels high means nothing to show) and dispose of it.
        /// </summary>
        public Image GetWidgetImage()
        {
            return AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(widget, widget.BaseReference, (System.Collections.Generic.ICollection<string>)null);
        }
    }
}
