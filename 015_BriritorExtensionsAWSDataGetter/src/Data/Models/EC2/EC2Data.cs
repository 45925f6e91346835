/*
 * Gathers EC2 tags, instances, images, volumes, classic and application load balancers, security
 * groups and subnets into one object for XmlSerializer output. Each list carries an XmlElement
 * name, so its items are written as repeated elements of that name with no wrapper. All lists are
 * created empty. The first six have no setter, while SecurityGroups and Subnets can be reassigned,
 * even to null.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.ELB;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class EC2Data
    {
        [XmlElement("AWS_EC2_TAGS")]
        public List<Tag> Tags => _tags;

        [XmlElement("AWS_EC2_INSTANCES")]
        public List<Instance> Instances => _instances;

        [XmlElement("AWS_EC2_IMAGES")]
        public List<Image> Images => _images;

        [XmlElement("AWS_EC2_VOLUMES")]
        public List<Volume> Volumes => _volumes;

        [XmlElement("AWS_EC2_CLASSIC_LOADBALANCERS")]
        public List<ClassicLoadBalancer> ClassicLoadBalancers => _classicLoadBalancers;

        [XmlElement("AWS_EC2_APPLICATION_LOADBALANCERS")]
        public List<ApplicationLoadBalancer> ApplicationLoadBalancers => _applicationLoadBalancers;

        [XmlElement("AWS_EC2_SECURITY_GROUPS")]
        public List<Ec2SecurityGroup> SecurityGroups { get; set; } = new();

        [XmlElement("AWS_EC2_SUBNETS")]
        public List<Ec2Subnet> Subnets { get; set; } = new();

        private List<Tag> _tags = new List<Tag>();
        private List<Instance> _instances = new List<Instance>();
        private List<Image> _images = new List<Image>();
        private List<Volume> _volumes = new List<Volume>();
        private List<ClassicLoadBalancer> _classicLoadBalancers = new List<ClassicLoadBalancer>();
        private List<ApplicationLoadBalancer> _applicationLoadBalancers = new List<ApplicationLoadBalancer>();
    }
}
