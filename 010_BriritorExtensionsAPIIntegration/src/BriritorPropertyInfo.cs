/*
 * Target type and size for a property, defaulting to a String of size 32 with Text as its
 * ADIF_DataType.
 */
using QuanoLix;
using AlfaCore;
using Microsoft.OpenApi.Models;

namespace Briritor.Extensions.APIIntegration
{
    public class BriritorPropertyInfo
    {
        public AlfaValueType DataType { get; set; } = AlfaValueType.String;
        public int Size { get; set; } = 32;
        public ADIF_DataType ADIFDataType { get; set; } = ADIF_DataType.Text;
    }
}
