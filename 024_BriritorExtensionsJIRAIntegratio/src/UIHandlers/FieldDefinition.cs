/*
 * Binds a JIRA field, identified by its id and name, to a data type name. It reads the fieldid,
 * fieldname and datatype attributes of one element, matching attribute names case-insensitively
 * and trimming the values, then leaves the reader on the element.
 */
using System.Xml;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
	public class FieldDefinition
	{
		#region Public properties

		public string FieldId { get; set; }
		public string FieldName { get; set; }
		public string DataType { get; set; }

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
					case "fieldid":
						FieldId = value;
						break;
					case "fieldname":
						FieldName = value;
						break;
					case "datatype":
						DataType = value;
						break;
				}
			}

			reader.MoveToElement();
		}
		#endregion Public methods
	}
}
