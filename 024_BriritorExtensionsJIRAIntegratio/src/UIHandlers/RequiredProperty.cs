/*
 * Reads the name, caption and datatype attributes of one RequiredProperty element into a property
 * entry of a data type definition. Attribute names match case-insensitively, values are trimmed
 * and other attributes are ignored. The reader is returned to the element so the caller's loop
 * continues from there.
 */
using System.Xml;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
	public class RequiredProperty
	{
		#region Public properties

		public string Name { get; set; }
		public string Caption { get; set; }
		public string DataTypeName { get; set; }

		#endregion Public properties

		#region Public methods
		public void ReadXmlAttributes(XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);

				string attName = reader.Name.ToLowerInvariant();
				string value = reader.Value.Trim();

				switch (attName)
				{
					case "name":
						Name = value;
						break;
					case "caption":
						Caption = value;
						break;
					case "datatype":
						DataTypeName = value;
						break;
				}
			}

			reader.MoveToElement();
		}

		#endregion Public methods
	}
}
