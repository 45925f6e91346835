/*
 * Models one CloudFormation stack. Its list children serialize as repeated XML elements under the
 * names in the attributes, while its tags are left out of serialization. Times are kept as
 * strings, and the nullable flag and timeout stay null until they are set. Every list starts
 * empty, so readers need no null check unless a setter assigns null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation
{
	public class Stack
	{
		public string DataConnectionName { get; set; }

		public string Region { get; set; }

		[XmlElement("AWS_CLOUDFORMATION_STACK_CAPABILITIES")]
		public List<Capability> Capabilities { get; set; } = new List<Capability>();

		public string CreationTime { get; set; }

		public string Description { get; set; }

		public bool? DisableRollback { get; set; }

		public string LastUpdatedTime { get; set; }

		[XmlElement("AWS_CLOUDFORMATION_STACK_NOTIFICATION_ARNS")]
		public List<NotificationARN> NotificationARNs { get; set; } = new List<NotificationARN>();

		[XmlElement("AWS_CLOUDFORMATION_STACK_OUTPUTS")]
		public List<Output> Outputs { get; set; } = new List<Output>();

		[XmlElement("AWS_CLOUDFORMATION_STACK_PARAMETERS")]
		public List<Parameter> Parameters { get; set; } = new List<Parameter>();

		public string StackId { get; set; }

		public string StackName { get; set; }

		public string StackStatus { get; set; }
		public string StackStatusReason { get; set; }

		public int? TimeoutInMinutes { get; set; }

        private List<Tag> _tags = new List<Tag>();
        /// <summary>
        /// Unlike the other lists, tags are not written to or read from the stack's XML. The
        /// explicit backing field still lets callers replace the whole list.
        /// </summary>
        [XmlIgnore]
		public List<Tag> Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }
    }
}
