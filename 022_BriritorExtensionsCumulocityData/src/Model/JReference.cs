/*
 * Wraps one managed object, as one entry of a JReferences list read from inventory JSON.
 */
namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    public class JReference
    {
        public JManagedObject managedObject { get; set; }
    }
}
