/*
 * Holds a single ChildDevice under a property of the same name.
 */
namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    public class ChildDevices
    {
        public ChildDevice ChildDevice { get; set; }
    }
}
