/*
 * Holds a workflow simulator project's name, workflow name, initiator and artifact references, and
 * creation and last-update times as plain read/write properties. It also gives the element tag
 * used when the project is handled through IAlfaXmlSerializable.
 */
using System;
using QuanoLix;
using System.Xml;

namespace WorkflowSimulator
{
	public class WFSProject : IAlfaXmlSerializable
	{
		#region ITorlafenXmlSerializable Members

		/// <summary>
		/// Both names start as empty strings rather than null, but the setters store any value,
		/// including null, unchecked.
		/// </summary>
		string name = "";
		string wfName = "";
		/// <summary>
		/// Initiator and artifact start as TorlafenReference.Empty rather than null, so a new
		/// project always has both references set.
		/// </summary>
		AlfaReference initiator = AlfaReference.Empty;
		AlfaReference artifact = AlfaReference.Empty;
		/// <summary>
		/// Both timestamps take the local time at construction, and no setter refreshes LastUpdate,
		/// so callers must set it themselves.
		/// </summary>
		DateTime creationDate = DateTime.Now;
		DateTime lastUpdate = DateTime.Now;

		/// <summary>
		/// XmlElementTag returns this constant, so the tag can be read without an instance.
		/// </summary>
		public const string XMLTAG = "WFSProject";

		public string XmlElementTag
		{
			get
			{
				return XMLTAG;
			}
		}

		#endregion

		public WFSProject()
		{
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				this.name = value;
			}
		}

		public string WorkflowName
		{
			get
			{
				return wfName;
			}
			set
			{
				this.wfName = value;
			}
		}

		public AlfaReference Initiator
		{
			get
			{
				return initiator;
			}
			set
			{
				this.initiator = value;
			}
		}

		public AlfaReference Artifact
		{
			get
			{
				return artifact;
			}
			set
			{
				this.artifact = value;
			}
		}

		public DateTime CreationDate
		{
			get
			{
				return creationDate;
			}
			set
			{
				this.creationDate = value;
			}
		}

		public DateTime LastUpdate
		{
			get
			{
				return lastUpdate;
			}
			set
			{
				this.lastUpdate = value;
			}
		}

		public void ReadXml(XmlReader xmlReader)
		{
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
		}
	}
}
