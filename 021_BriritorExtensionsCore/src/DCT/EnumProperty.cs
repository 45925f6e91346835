using AlfaCore;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// A template column of an enum property with the enum's translated values (native and
    /// translated), read once before the rows are imported.
    /// </summary>
    public class EnumProperty
    {
        public string Name { get; set; }

        public AlfaDataSet EnumDataSet { get; set; }
    }
}
