/*
 * Fills one connection's settings from an XmlReader positioned on its DataConnection element.
 * Attributes become properties, and a nested Regions element supplies the region list.
 * DataGetterConfig creates each instance and calls ReadXml. Its validation later sets IsValid to
 * false on connections it rejects.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter
{
	public class DataConnection
	{
		#region Properties
		public string Name { get; set; }
		public bool IsActive { get; set; }
		public string AWSAccessKey { get; set; }
		public string AWSSecretKey { get; set; }
		public string AWSAccount { get; set; }
		public string ServerCertificatePath { get; set; }
		public string Proxy { get; set; }
		public List<string> Regions { get; set; }
		public bool IsValid { get; set; }
		public bool ShouldRetry { get; set; }
		/// <summary>
		/// These three values are used when the element omits the matching attribute.
		/// </summary>
		public int MaxThreadCount { get; set; } = -1;
		public int MaxRetries { get; set; } = 5;
		public int MaxWaitTime { get; set; } = 10;
		#endregion
		
		public DataConnection()
		{
			// DataGetterConfig validation clears this flag when it finds a problem with the
			// connection.
			IsValid = true;
		}
		
		internal void ReadXml(XmlReader reader)
		{
			// Attribute names are lowered, so matching ignores case, and unknown attributes are
			// ignored. The ServiceCertificatePath attribute fills ServerCertificatePath.
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				string name = reader.Name.ToLower();
				string value = reader.Value.Trim();

				switch(name)
				{
					case "name":
						Name = value;
						break;
					case "isactive":
						// Only a case-insensitive "true" activates the connection; "yes", "1" or a
						// missing attribute leave it false.
						IsActive = !string.IsNullOrEmpty(value) && string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
						break;
					case "awsaccesskey":
						AWSAccessKey = value;
						break;
					case "awssecretkey":
						AWSSecretKey = value;
						break;
					case "awsaccount":
						AWSAccount = value;
						break;
					case "servicecertificatepath":
						ServerCertificatePath = value;
						break;
					case "proxy":
						Proxy = value;
						break;
					case "maxthreadcount":
						// Convert throws FormatException on empty or non-numeric text, which
						// aborts the whole parse.
						MaxThreadCount = Convert.ToInt32(value);
						break;
					case "retry":
						ShouldRetry = Convert.ToBoolean(value);
						break;
					case "maxretries":
						MaxRetries = Convert.ToInt32(value);
						break;
					case "maxwaittime":
						MaxWaitTime = Convert.ToInt32(value);
						break;
				}
			}
			// Returns to the element so that IsEmptyElement describes it rather than the last
			// attribute visited.
			reader.MoveToElement();

			if (reader.IsEmptyElement)
			{
				// For <DataConnection .../> there are no children, and Regions stays null.
				return;
			}
			
			Regions = new List<string>();
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (string.Equals(reader.Name, "Regions", StringComparison.OrdinalIgnoreCase))
						{
							AddRegions(reader);
						}
						break;
					case XmlNodeType.EndElement:
						// Stops at the first end tag met here; AddRegions has already consumed
						// </Regions> and everything inside it.
						return;
				}
			}
		}

		private void AddRegions(XmlReader reader)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (string.Equals(reader.Name, "Region", StringComparison.OrdinalIgnoreCase))
						{
							// An empty Region element such as <Region/> has no text node and is
							// skipped.
							if (reader.IsEmptyElement)
							{
								break;
							}
							reader.Read(); // Need to read inside the opening and closing tag of the Region element
							// For <Region> eu-west-1 </Region> the text node yields "eu-west-1"
							// after trimming.
							Regions.Add(reader.Value.Trim());
						}
						break;
					case XmlNodeType.EndElement:
						if (string.Equals(reader.Name, "Regions", StringComparison.OrdinalIgnoreCase))
						{
							return;
						}
						break;
				}
			}
		}
	}
}
