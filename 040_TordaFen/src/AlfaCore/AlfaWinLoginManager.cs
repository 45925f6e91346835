using System;
using System.Xml;
using System.IO;
using System.Text;
using QuanoLix;
using System.Text.Json;
using System.Linq;

namespace AlfaCore
{
	/// <summary>A collection of Windows logon object information, collected from the BriritorServer.xml file</summary>
	public class AlfaWinLoginManager
	{
		/// <summary>A collection of Windows logon object information, collected from the BriritorServer.xml file
		/// </summary>
		public AlfaWinLoginManager()
		{
		}


		/// <summary>True if all users of domains that are not listed can sign in</summary>
		public bool AllowAllDomains
		{
			get
			{
				return allowAll;
			}
			set
			{
				allowAll = value;
			}
		}

		/// <summary>The list of domains and users that can sign in</summary>
		public WinDomainArray Domains
		{
			get { return domains;}
			set { domains = value; }
		}

		/// <summary>
		/// Checks whether a user given as domain\user can sign in
		/// </summary>
		/// <returns>True if a user can sign in else false.</returns>
		public bool IsAllowedUser(string usrFullName)
		{
			lock (this)
			{
				// Splits on the backslash; anything other than exactly one separator (no domain
				// part, or "A\B\C") yields a count other than 2 and is refused.
				AlfaStrArray strArray = new AlfaStrArray(usrFullName, '\\');

				if (strArray.Count != 2)
					return false;

				return (IsAllowedUser(strArray[0], strArray[1]));
			}
		}

		/// <summary>Determines if a MS Windows user is allowed to access Briritor.</summary>
		/// <remarks>A user is allowed to log on to Briritor if he is a member of an MS Windows Domain that
		/// is included in the list of Briritor Server domains. In addition, if the <see cref="AlfaWinLoginManager.AllowAllDomains">AllowAllDomains</see> property value is
		/// set to true (<c>AllowAll="1"</c> in <c>BriritorServer.xml</c>), users of domains that are not listed will be allowed to access and use Briritor.</remarks>
		/// <param name="domName">The MS Windows Domain name</param>
		/// <param name="usrName">The MS Windows User name</param>
		/// <returns>True if the user is allowed to access Briritor</returns>
		public bool IsAllowedUser(string domName, string usrName)
		{
			if (domName == "" || usrName == "")
				return false;

			WinDomain dom = domains.FindByName(domName);
			// A domain not in the list falls back to the manager-level AllowAll flag, which
			// defaults to true.
			if (dom == null)
				return allowAll;

			// Deny list applies only when the domain allows all; allow list applies only when it
			// does not. Names in both lists are upper-cased on read, so usrName is upper-cased
			// to match here.
			return dom.AllowAll && !dom.DenyUsers.Contains(usrName.ToUpperInvariant()) ||
				!dom.AllowAll && dom.AllowUsers.Contains(usrName.ToUpperInvariant());
		}

		/// <summary> Reads a new BriritorServer.xml by adding logon information for the Windows track.</summary>
		/// <param name="aFileName">The name of the BriritorServer.xml to read information from</param>
		public void ReadXml(string aFileName)
		{
			XmlTextReader reader = null;

			// Reset before the existence check, so a missing file leaves every unlisted domain
			// allowed. Domains are cleared before reading, so a reread replaces rather than appends.
			allowAll = true;

			if (!File.Exists(aFileName))
				return;

			try
			{
				reader = new XmlTextReader(new StreamReader(aFileName, System.Text.Encoding.UTF8));
				domains.Clear();
				ReadXml(reader);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}

		/// <summary>Reads a new BriritorServer.xml by adding logon information for the Windows track.</summary>
		/// <remarks>The method reads from BriritorServer.xml.</remarks>
		public void ReadXml()
		{
			// The file is looked up next to the application base directory, not the working
			// directory.
			string fileName = AppDomain.CurrentDomain.BaseDirectory + this.fileName;

			if (!File.Exists(fileName))
				return;

			XmlTextReader reader = null;

			try
			{
				reader = new XmlTextReader(new StreamReader(fileName, System.Text.Encoding.UTF8));
				// Like the file-name overload, this one clears the list first so a reread
				// replaces rather than appends.
				domains.Clear();
				ReadXml(reader);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}

		protected void WriteAuthorizationAttr(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteAttributeString("AllowAll", XmlConvert.ToString(allowAll));
		}

		protected void ReadAuthorizationAttr(XmlReader reader)
		{
			// An Authorization element with no attributes means allow all, matching the field
			// default.
			if (!reader.HasAttributes)
			{
				allowAll = true;
				return;
			}

			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "AllowAll")
					allowAll = XmlConvert.ToBoolean(reader.Value);
			}

			// Returns the reader to the element so the outer Read loop continues from the element,
			// not from an attribute.
			reader.MoveToElement();
		}

		public void ReadXml(XmlReader reader)
		{
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "Domain")
					{
						// Domain elements are read from their attributes only; any order of Domain
						// and Authorization elements is accepted.
						WinDomain dom = new WinDomain();
						dom.ReadXml(reader);
						domains.Add(dom);
					}
					if (reader.Name == "Authorization")
					{
						ReadAuthorizationAttr(reader);
					}
				}
			}
		}

		public void WriteXml(string aFileName)
		{
			AlfaXmlWriter xmlWriter = null;

			try
			{
				xmlWriter = new AlfaXmlWriter(aFileName, System.Text.Encoding.UTF8);
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteBriritorComment();
				this.WriteXml(xmlWriter);
				xmlWriter.WriteEndDocument();
			}
			finally
			{
				if (xmlWriter != null)
					xmlWriter.Close();
			}
		}

		public void WriteXml(AlfaXmlWriter writer)
		{
			// Calls WriteStartDocument again after the file-name overload already did; both must
			// stay consistent with how AlfaXmlWriter handles repeated calls.
			writer.WriteStartDocument();
			writer.WriteStartElement("Authorization");

			WriteAuthorizationAttr(writer);

			for (int i = 0; i < domains.Count; i++)
				domains[i].WriteXml(writer);

			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		public class WinDomain
		{
			/// <summary>Information about a Windows domain and its users that can sign in to Briritor. 
			/// An instance of the WinDomain object will be declared in each Domain element
			/// in BriritorServer.xml</summary>
			public WinDomain()
			{
			}

			/// <summary> Create a new instance</summary>
			/// <param name="aName">The domain name</param>
			public WinDomain(string aName)
			{
				name = aName;
			}

			/// <summary>Create a new instance</summary>
			/// <param name="aName">The domain name</param>
			/// <param name="allowAllUsers">The value of AllowAll</param>
			public WinDomain(string aName, bool allowAllUsers)
			{
				name = aName;
				allowAll = allowAllUsers;
			}


			/// <summary>The name of the Windows domain</summary>
			public string Name
			{
				get
				{
					return name;
				}

				set
				{
					name = value;
				}
			}

			/// <summary>True if all users are given logon rights</summary>
			public bool AllowAll
			{
				get
				{
					return allowAll;
				}

				set
				{
					allowAll = value;
				}
			}

			/// <summary>Contains all user names that have been given logon rights
			/// This array requires AllowAll to be false to be applied,
			/// while DenyUsers only applies if AllowAll is true</summary>
			public AlfaStrArray AllowUsers
			{
				get
				{
					return allowUsers;
				}

				set
				{
					allowUsers = value;
				}
			}

			/// <summary>Contains all user names that have been denied logon rights,
			/// while all other users have been given logon rights. 
			/// This property only applies if AllowAll is set to true</summary>
			public AlfaStrArray DenyUsers
			{
				get
				{
					return denyUsers;
				}

				set
				{
					denyUsers = value;
				}
			}

			public void ReadXml(XmlReader reader)
			{
				if (!reader.HasAttributes)
					return;

				for (int i = 0; i < reader.AttributeCount; i++)
				{
					reader.MoveToAttribute(i);
					if (reader.Name == "AllowAll")
						allowAll = XmlConvert.ToBoolean(reader.Value);
					else if (reader.Name == "Name")
						name = reader.Value.ToUpperInvariant();
					else if (reader.Name == "AllowUsers")
					{
						// A comma list such as "bob,ann" becomes ["BOB","ANN"] after the loop
						// below.
						allowUsers = new AlfaStrArray(reader.Value, ',');

						for (int j = 0; j < allowUsers.Count; j++)
							allowUsers[j] = allowUsers[j].ToUpperInvariant();
					}
					else if (reader.Name == "DenyUsers")
					{
						denyUsers = new AlfaStrArray(reader.Value, ',');

						for (int j = 0; j < denyUsers.Count; j++)
							denyUsers[j] = denyUsers[j].ToUpperInvariant();
					}
				}

				reader.MoveToElement();
			}

			public void WriteXml(AlfaXmlWriter xmlWriter)
			{
				xmlWriter.WriteStartElement("Domain");
				xmlWriter.WriteAttributeString("Name", name);
				xmlWriter.WriteAttributeString("AllowAll", XmlConvert.ToString(allowAll));

				// Empty lists are omitted, so reading back leaves the default empty arrays.
				if (allowUsers.Count > 0)
					xmlWriter.WriteAttributeString("AllowUsers", allowUsers.ToCommaString());

				if (denyUsers.Count > 0)
					xmlWriter.WriteAttributeString("DenyUsers", denyUsers.ToCommaString());

				xmlWriter.WriteEndElement();
			}

			private string name;
			private AlfaStrArray allowUsers = new AlfaStrArray();
			private AlfaStrArray denyUsers = new AlfaStrArray();
			/// <summary>
			/// A new domain allows all its users unless the file says otherwise.
			/// </summary>
			private bool allowAll = true;
		}


		/// <summary>A list of logon information about Windows domains and their
		/// users that can sign in to Briritor</summary>
		public class WinDomainArray : AlfaObjectArray
		{
			/// A list of logon information about Windows domains and their
			/// users that can sign in to Briritor
			public WinDomainArray() :
				base(4)
			{
			}

			public WinDomainArray(int aSize) :
				base(aSize)
			{
			}

			public WinDomain this[int index]
			{
				get
				{
					return (WinDomain)base[index];
				}
				set
				{
					base[index] = value;
				}
			}

			public WinDomain FindByName(string aName)
			{
				// Case-insensitive match; throws if aName is null.
				string value = aName.ToUpperInvariant();

				for (int i = 0; i < this.Count; i++)
					if (value.Equals(this[i].Name.ToUpperInvariant()))
						return this[i];

				return null;
			}
		}


		private string fileName = "BriritorServer.xml";
		private bool allowAll = true;
		private WinDomainArray domains = new WinDomainArray();
	}
}
