/*
 * A plain holder for an id and a name, both strings.
 */
namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    public class JGroup
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
