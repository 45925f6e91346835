/*
 * Groups CloudFormation tags, stacks and stack resource summaries into one object, whose lists
 * serialize to XML under the element names given in the attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation
{
	public class CloudFormationData
	{
		[XmlElement("AWS_CLOUDFORMATION_TAGS")]
		public List<Tag> Tags
		{
			get{ return _tags; }
		}

		[XmlElement("AWS_CLOUDFORMATION_STACKS")]
		public List<Stack> Stacks
		{
			get{ return _stacks; }
		}

		[XmlElement("AWS_CLOUDFORMATION_STACK_RESOURCES")]
		public List<StackResourceSummary> StackResourceSummaries
		{
			get{ return _stackResourceSummaries; }
		}

        /// <summary>
        /// Each list is created with the object and has no setter, so callers add items to it in
        /// place and it is never null.
        /// </summary>
        private List<Tag> _tags = new List<Tag>();
        private List<Stack> _stacks = new List<Stack>();
		private List<StackResourceSummary> _stackResourceSummaries = new List<StackResourceSummary>();
	}
}
