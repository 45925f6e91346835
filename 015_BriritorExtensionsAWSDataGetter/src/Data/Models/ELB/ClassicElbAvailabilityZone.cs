using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    // Summary:
    //Describes an Availability Zone of a load balancer.    
    public class ClassicElbAvailabilityZone
    {
        // Summary:
        //The name of the Availability Zone.
        //
        // Returns:
        //The name of the Availability Zone.        
        public string Value { get; set; }
       /// <summary>
       /// Reads the element's text directly rather than child elements. An empty element leaves
       /// Value null.
       /// </summary>
       public void ReadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;
            reader.Read();
            this.Value = reader.Value.Trim();
        }
    }
}
