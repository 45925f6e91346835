/*
 * Holds a single ChildAsset under a property of the same name.
 */
namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    public class ChildAssets
    {
        public ChildAsset ChildAsset { get; set; }
    }
}
