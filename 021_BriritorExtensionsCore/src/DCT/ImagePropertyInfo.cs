using AlfaCore;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The image data set of the objects a reference or role column may name, read once per
    /// import and kept by the column's name.
    /// </summary>
    public class ImagePropertyInfo
    {
        public string PopertyName { get; set; }

        public AlfaDataSet ds { get; set; }
    }
}
