using System.Xml;

using QuanoLix;

using AlfaCore;

namespace BellaTra
{
	/// <summary>
	/// A pair of source and target property names used when binding two classes.
	/// </summary>
	internal class BindClassesPropertyPair
	{
		private string fromPropName = "";
		private string toPropName = "";
		private AlfaValue val;
		
		internal BindClassesPropertyPair()
		{
		}

		internal BindClassesPropertyPair(string aFromPropName, string aToPropName)
		{
			fromPropName = aFromPropName;
			toPropName = aToPropName;
			val = null;
		}

		/// <summary>
		/// Equality compares only the two names and ignores Value, so pairs with the same names but
		/// different values count as equal.
		/// </summary>
		public override bool Equals(object anObject)
		{
			BindClassesPropertyPair cmp = (BindClassesPropertyPair) anObject;

			return cmp.fromPropName == fromPropName &&
				   cmp.toPropName == toPropName;
		}

		public override int GetHashCode()
		{
			// The hash of the joined names always agrees with Equals. Collisions such as "ab"+"c"
			// and "a"+"bc" are allowed because Equals still tells them apart.
			return (fromPropName + toPropName).GetHashCode();
		}

		internal string FromPropName
		{
			set	{fromPropName = value;}
			get {return fromPropName;}
		}

		internal string ToPropName
		{
			set	{toPropName = value;}
			get {return toPropName;}
		}

		/// <summary>
		/// Value is neither written to nor read from XML, so it is lost on a save and load.
		/// </summary>
		internal AlfaValue Value
		{
			set	{val = value;}
			get {return val;}
		}

		#region Serialization

		/// <summary>
		/// Serializes the element to XML.
		/// </summary>
		/// <param name="xmlWriter">The <see cref="TorlafenXmlWriter"/> object to write to.</param>
		public void WriteToXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("BindClassesPropertyPair");
			xmlWriter.WriteAttributeString("FromProperty", fromPropName);
			xmlWriter.WriteAttributeString("ToProperty", toPropName);
			xmlWriter.WriteEndElement();
		}


		/// <summary>
		/// Populates the element from an XML nodes.
		/// </summary>
		/// <param name="xmlReader">The <see cref="XmlReader"/> object to read from.</param>
		public void ReadFromXml(XmlReader xmlReader)
		{
			// Attributes are matched by name, so their order does not matter. Unknown attributes
			// are ignored, and a missing one keeps its current value.
			for (int i=0; i<xmlReader.AttributeCount; i++)
			{
				xmlReader.MoveToAttribute(i);
				if (xmlReader.Name == "FromProperty")
				{
					fromPropName = xmlReader.Value;
				}
				else if (xmlReader.Name == "ToProperty")
				{
					toPropName = xmlReader.Value;
				}
			}
		}

		#endregion
	}
}
