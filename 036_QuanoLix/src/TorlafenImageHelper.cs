using System.Drawing;

namespace QuanoLix
{
    /// <summary>
    /// Contains uselfull methods that can be applied to all types of Torlafen images.
    /// </summary>
    public static class AlfaImageHelper
    {
        /// <summary>
        /// Creates System.Drawing.Image instance from TorlafenImage instance.
        /// </summary>
        /// <param name="anTorlafenImage">TorlafenImage instance from which the System.Drawing.Image should be created.</param>
        /// <returns>System.Drawing.Image instance created from TorlafenImage instance.</returns>
        public static Image FromAlfaImage(AlfaImage anAlfaImage)
        {
            // Cloning makes a copy that stays usable after the stream is disposed;
            // Image.FromStream needs its stream kept open for the image's whole life.
            using (AlfaBuffer stream = new AlfaBuffer(anAlfaImage.Bytes))
            {
                using (Image backImage = Image.FromStream(stream))
                {
                    // The caller owns the returned clone and must dispose it.
                    return (Image)backImage.Clone();
                }
            }
        }
    }
}
