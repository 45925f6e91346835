/*
 * Parses the export configuration XML into data types, export templates and field definitions, and
 * answers which data type applies to a JIRA field. The constructor parses at once, so a
 * constructed instance is already loaded. Each DefinedJiraDataType is given this manager so it can
 * resolve its base type by name. A lookup first checks the explicit field definitions, then
 * matches on JIRA type, array item and custom type. The data type it finds then supplies the
 * definition and the template for the export.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using Briritor.Extensions.Helpers;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
	public class JIRAExportManager
	{
		#region Private fields

		private List<DefinedJiraDataType> _dataTypes = new List<DefinedJiraDataType>();
		private List<ExportTemplate> _exportTemplates = new List<ExportTemplate>();
		private List<FieldDefinition> _fieldDefinitions = new List<FieldDefinition>();
		private JIRAIntegrationConfig _config;

		#endregion Private fields

		#region Public properties

		public string ExportFormat { get; set; }

		public List<DefinedJiraDataType> DataTypes
		{
			get { return _dataTypes; }
			set { _dataTypes = value; }
		}

		public List<ExportTemplate> ExportTemplates
		{
			get { return _exportTemplates; }
		}

		public List<FieldDefinition> FieldDefinitions
		{
			get { return _fieldDefinitions; }
		}
		#endregion Public properties
		#region Ctor
		public JIRAExportManager(string xmlObject, JIRAIntegrationConfig config)
		{
			_config = config;

			ReadXml(xmlObject);
		}

		#endregion Ctor

		#region Private methods

		private void ReadXml(string xmlObj)
		{
			using (var stringReader = new StringReader(xmlObj))
			using (XmlReader reader = XmlReader.Create(stringReader))
			{
				ReadXml(reader);
			}

			Validate();
		}

		private void ReadXml(XmlReader reader)
		{
			// A fresh reader has Depth 0 and no current node, so the loop runs through the whole
			// document. It ends at the root's end tag, which also has depth 0. The section
			// elements are recognized at any depth.
			int depth = reader.Depth;

			//Self closing.
			if (reader.IsEmptyElement) { return; }

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						{
							if (string.Equals(reader.Name, "DataTypes", StringComparison.OrdinalIgnoreCase))
							{
								AddDataTypes(reader);
							}
							else if (string.Equals(reader.Name, "ExportTemplates", StringComparison.OrdinalIgnoreCase))
							{
								AddExportTemplates(reader);
							}
							else if (string.Equals(reader.Name, "FieldDefinitions", StringComparison.OrdinalIgnoreCase))
							{
								AddFieldDefinitions(reader);
							}

							break;
						}

					case XmlNodeType.EndElement:
						if (reader.Depth == depth) { return; }
						break;
				}
			}
		}
		/// <summary>
		/// Reads the attributes of the DataTypes element before reading its children.
		/// </summary>
		private void AddDataTypes(XmlReader reader)
		{
			ReadXmlAttributes(reader);

			int depth = reader.Depth;

			//Self closing.
			if (reader.IsEmptyElement) { return; }

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						{
							if (string.Equals(reader.Name, "DataType", StringComparison.OrdinalIgnoreCase))
							{
								AddDataType(reader);
							}

							break;
						}
					case XmlNodeType.EndElement:
						if (reader.Depth == depth) { return; }
						break;
				}
			}
		}
		private void ReadXmlAttributes(XmlReader reader)
		{
			// Only the attribute at index 0 is examined, so exportformat is picked up only when it
			// is the first attribute.
			if (reader.AttributeCount == 0) { return; }

			reader.MoveToAttribute(0);

			string attName = reader.Name.ToLowerInvariant();
			string value = reader.Value.Trim();

			if (attName.Equals("exportformat")) { ExportFormat = value; }

			reader.MoveToElement();
		}
		private void AddDataType(XmlReader reader)
		{
			// A base data type has to appear earlier in the DataTypes list, because GetDataType
			// searches only the types added so far. The base's Type then replaces whatever this
			// type declared.
			DefinedJiraDataType dataType = new DefinedJiraDataType(this, _config);

			dataType.ReadXml(reader);

			//If base data type is specified, get its type.
			if (string.IsNullOrEmpty(dataType.BaseDataTypeName) == false)
			{
				DefinedJiraDataType baseDataType = GetDataType(dataType.BaseDataTypeName);
				dataType.Type = baseDataType.Type;
			}

			DataTypes.Add(dataType);
		}
		private void AddExportTemplates(XmlReader reader)
		{
			int depth = reader.Depth;

			//Self closing.
			if (reader.IsEmptyElement) { return; }

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						{
							if (string.Equals(reader.Name, "ExportTemplate", StringComparison.OrdinalIgnoreCase))
							{
								ExportTemplate expTemplate = new ExportTemplate();

								expTemplate.ReadXml(reader);

								ExportTemplates.Add(expTemplate);
							}

							break;
						}
					case XmlNodeType.EndElement:
						if (reader.Depth == depth) { return; }
						break;
				}
			}
		}
		private void AddFieldDefinitions(XmlReader reader)
		{
			int depth = reader.Depth;

			//Self closing.
			if (reader.IsEmptyElement) { return; }

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						{
							if (string.Equals(reader.Name, "Definition", StringComparison.OrdinalIgnoreCase))
							{
								AddFieldDefinition(reader);
							}

							break;
						}
					case XmlNodeType.EndElement:
						if (reader.Depth == depth) { return; }
						break;
				}
			}
		}
		private void AddFieldDefinition(XmlReader reader)
		{
			FieldDefinition fieldDefinition = new FieldDefinition();

			fieldDefinition.ReadXmlAttributes(reader);

			FieldDefinitions.Add(fieldDefinition);
		}

		#endregion Private methods

		#region Public methods

		/// <summary>
		/// Null or empty names give null. Otherwise the name is matched ignoring case, and
		/// SingleOrDefault throws if two data types share the name.
		/// </summary>
		public DefinedJiraDataType GetDataType(string dataTypeName)
		{
			if (string.IsNullOrEmpty(dataTypeName)) { return null; }

			return DataTypes.SingleOrDefault(dt => dt.Name.ToLowerInvariant().Equals(dataTypeName.ToLowerInvariant()));
		}

		/// <summary>
		/// A FieldDefinition that matches both FieldId and FieldName exactly takes priority over
		/// matching by JIRA type.
		/// </summary>
		public DefinedJiraDataType GetDataType(IssueFieldMeta fieldMeta)
		{
			FieldDefinition fieldDef = FieldDefinitions.SingleOrDefault(x => x.FieldId.Equals(fieldMeta.FieldId) && x.FieldName.Equals(fieldMeta.FieldName));
			if (fieldDef != null)
			{
				return GetDataType(fieldDef.DataType);
			}

			return GetDataType(fieldMeta.JiraType, fieldMeta.JiraArrayItem, fieldMeta.JiraCustomType);
		}

		/// <summary>
		/// A null array item or custom type is treated as empty. With a custom type, an exact match
		/// on all three values wins. Failing that, arrays match on type and item and prefer an
		/// entry without a custom type, while other types need an entry whose item and custom type
		/// are both empty. Without a custom type, arrays match the same way and other types match
		/// on type alone. The type comparisons are case-sensitive, but the array test ignores case.
		/// Example: type array with item string picks the plain entry for those two values, or else
		/// the single entry of that pair that has a custom type.
		/// </summary>
		public DefinedJiraDataType GetDataType(string jiraType, string jiraArrayItem, string jiraCustomType)
		{
			jiraArrayItem = jiraArrayItem ?? string.Empty;
			jiraCustomType = jiraCustomType ?? string.Empty;

			if (string.IsNullOrEmpty(jiraCustomType) == false)
			{
				//Find exact match.
				DefinedJiraDataType dataType = DataTypes.SingleOrDefault(dt => dt.JiraTypeName.Equals(jiraType)
				&& dt.JiraArrayItem.Equals(jiraArrayItem)
				&& dt.JiraCustomTypeName.Equals(jiraCustomType));

				if (dataType != null) { return dataType; }

				//Match only custom type is defined, and arrays.
				if (jiraType.ToLowerInvariant().Equals("array"))
				{
					// Prefers the entry without custom type; otherwise ignores the custom type, so more
					// than one configured array entry with the same item type makes SingleOrDefault throw.
					return SingleDataTypePreferringNoCustomType(dt => dt.JiraTypeName.Equals(jiraType) && dt.JiraArrayItem.Equals(jiraArrayItem));
				}

				//Match only where Custom type is empty.
				return DataTypes.SingleOrDefault(dt => dt.JiraTypeName.Equals(jiraType)
				&& dt.JiraArrayItem == string.Empty
				&& dt.JiraCustomTypeName == string.Empty);
			}

			//Match only custom type is defined, and arrays.
			if (jiraType.ToLowerInvariant().Equals("array"))
			{
				return SingleDataTypePreferringNoCustomType(dt => dt.JiraTypeName.Equals(jiraType) && dt.JiraArrayItem.Equals(jiraArrayItem));
			}

			//No custom type defined, match only type.
			return SingleDataTypePreferringNoCustomType(dt => dt.JiraTypeName.Equals(jiraType));
		}

		/// <summary>
		/// The single matching entry without custom type, or else the single matching entry of any
		/// custom type; SingleOrDefault throws when more than one entry matches at either step.
		/// </summary>
		private DefinedJiraDataType SingleDataTypePreferringNoCustomType(Func<DefinedJiraDataType, bool> match)
		{
			return DataTypes.SingleOrDefault(dt => match(dt) && dt.JiraCustomTypeName == string.Empty)
				?? DataTypes.SingleOrDefault(match);
		}

		/// <summary>
		/// Looks up the data type by name, ignoring case, and asks it for its identifier type.
		/// </summary>
		public DataTypeIdentifierType GetIdentifierTypeValueForDataType(string dataTypeName)
		{
			return DataTypes.SingleOrDefault(dt => dt.Name.ToLowerInvariant().Equals(dataTypeName.ToLowerInvariant())).GetIdentifierTypeValueForDataType();
		}

		/// <summary>
		/// Resolves the named data type's chosen definition, then returns the caption of the
		/// required property with the given name.
		/// </summary>
		public string GetRequiredPropertyCaption(string reqPropName, string dataTypeName)
		{
			return DataTypes.SingleOrDefault(dt => dt.Name.ToLowerInvariant().Equals(dataTypeName.ToLowerInvariant())).GetDataTypeDefinition().GetRequiredPropertyCaption(reqPropName);
		}

		#endregion Public methods

		private void Validate()
		{
		}
	}
}
