/*
 * Holds a compliance manager definition: the classes it covers and two integer thresholds, 33 and
 * 66 by default. ReadXml fills them from the attributes of ComplianceManager elements, matching
 * element and attribute names case-insensitively.
 */
using System;
using System.IO;
using System.Xml;

using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanSolution
{
	public class ComplianceManagerDef
	{
		#region Constants
		public const string XMLOBJECTNAME = "ComplianceManager";
		#endregion
		#region Variables
		AlfaStrArray classes = new AlfaStrArray();
		int yellowThreshold = 33;
		int greenThreshold = 66;
		#endregion

		#region Constructors
		public ComplianceManagerDef()
		{
		}
		#endregion

		#region Properties
		public AlfaStrArray Classes
		{
			get { return classes; }
		}
		public int YellowThreshold
		{
			get { return yellowThreshold; }
		}
		public int GreenThreshold
		{
			get { return greenThreshold; }
		}
		#endregion

		#region Methods
		public void Clear()
		{
			classes.Clear();
		}

		/// <summary>
		/// Only the class list is cleared, so thresholds keep earlier values unless the XML sets
		/// them. An unparsable threshold is ignored. Other XML errors propagate after the finally
		/// block has run.
		/// </summary>
		public void ReadXml(string xmlDef)
		{
			Clear();
			if (xmlDef == "") {
				return;
			}

			StreamWriter writer = null;
			XmlTextReader xmlReader = null;
			try {
				MemoryStream stream = new MemoryStream();
				writer = new StreamWriter(stream);
				writer.Write(xmlDef);
				writer.Flush();
				stream.Position = 0;
				
				xmlReader = new XmlTextReader(stream);
				xmlReader.XmlResolver = null;
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element &&
						xmlReader.Name.ToUpperInvariant() == XMLOBJECTNAME.ToUpperInvariant())
					{
						// Read attributes
						for (int i=0; i<xmlReader.AttributeCount; i++) 
						{
							xmlReader.MoveToAttribute(i);
							string name = xmlReader.Name.ToUpperInvariant();
							string val = xmlReader.Value;
							if (name == "CLASSES") {
								// The value is split on commas into the class list.
								classes.Set(val, ',');
							}
							else if (name == "GREENTHRESHOLD") {
								try {
									greenThreshold = XmlConvert.ToInt32(val);
								}
								catch {
								}
							}
							else if (name == "YELLOWTHRESHOLD") {
								try {
									yellowThreshold = XmlConvert.ToInt32(val);
								}
								catch {
								}
							}
						}
						xmlReader.MoveToElement();
					}
				}
			}
			finally {
				try {
					if (writer != null) {
						writer.Close();
					}
				}
				catch {
				}
				try {
					if (xmlReader != null) {
						xmlReader.Close();
					}
				}
				catch {
				}
				// This runs even when reading fails. If green ends below yellow, both revert to
				// the defaults; for example, GreenThreshold="20" with YellowThreshold="50" gives
				// 66 and 33.
				if (greenThreshold < yellowThreshold) {// Inconsistent
					greenThreshold = 66;
					yellowThreshold = 33;
				}
			}
		}
		#endregion
	}
}
