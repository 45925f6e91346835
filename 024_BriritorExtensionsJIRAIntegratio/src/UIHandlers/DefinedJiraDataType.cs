/*
 * Describes one configured data type that is mapped to JIRA field types, and chooses which of its
 * Definition variants and which export template to use. ReadXml fills the mapping attributes and
 * collects DataTypeDefinition objects from a Definitions child. Resolution relies on the owning
 * JIRAExportManager to look up a base data type by name. It relies on the integration config for
 * identifier types and for data connection GDPR flags. GetExportTemplate builds on
 * GetDataTypeDefinition, which picks a variant by identifier type for reference objects, or
 * otherwise falls back to the variant named default.
 */
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Exceptions;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
	public class DefinedJiraDataType
	{
		private JIRAExportManager _parentExportMgr;
		private JIRAIntegrationConfig _config;

		#region Public properties

		public string Name { get; set; }
		public DataTypeType Type { get; set; }
		public string BaseDataTypeName { get; set; }
		public bool IsArray { get; set; }
		public string JiraTypeName { get; set; }
		public string JiraArrayItem { get; set; }
		public string JiraCustomTypeName { get; set; }
		public string IdentifierTypeAttrName { get; set; }

		public List<DataTypeDefinition> Definitions
		{
			get { return _definitions; }
			set { _definitions = value; }
		}

		#endregion Public properties

		#region Private fields

		private List<DataTypeDefinition> _definitions = new List<DataTypeDefinition>();

		#endregion Private fields


		#region Ctor
		public DefinedJiraDataType(JIRAExportManager parentExportMgr, JIRAIntegrationConfig config)
		{
			_parentExportMgr = parentExportMgr;
			_config = config;
		}

		#endregion Ctor

		#region Public methods
		public void ReadXml(XmlReader reader)
		{
			//Read DataType attributes.
			ReadXmlAttributes(reader);

			// Read after ReadXmlAttributes has returned the reader to the element, so this is the
			// DataType element's own depth.
			int depth = reader.Depth;

			//Self closing.
			if (reader.IsEmptyElement) { return; }

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						{
							if (string.Equals(reader.Name, "Definitions", StringComparison.OrdinalIgnoreCase))
							{
								AddDataTypeDefinitions(reader);
							}

							break;
						}
					case XmlNodeType.EndElement:
						if (reader.Depth == depth) { return; }
						break;
				}
			}
		}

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
					case "type":
						// The type value is compared case-insensitively. Any other value leaves
						// Type unchanged.
						switch (value.ToLowerInvariant())
						{
							case "scalar":
								Type = DataTypeType.Scalar;
								break;
							case "referenceobject":
								Type = DataTypeType.ReferenceObject;
								break;
							case "singlepropertyobject":
								Type = DataTypeType.SinglePropertyObject;
								break;
							case "multipropertyobject":
								Type = DataTypeType.MultiPropertyObject;
								break;
						}
						break;
					case "basedatatype":
						BaseDataTypeName = value;
						break;
					case "isarray":
						// Convert.ToBoolean accepts only true or false, in any letter case, and
						// throws FormatException for any other text.
						IsArray = Convert.ToBoolean(value);
						break;
					case "jiratype":
						JiraTypeName = value;
						break;
					case "jiraitems":
						JiraArrayItem = value;
						break;
					case "jiracustom":
						JiraCustomTypeName = value;
						break;
					case "identifiertypeattributename":
						IdentifierTypeAttrName = value;
						break;
				}
			}

			reader.MoveToElement();
		}

		#endregion Public methods

		#region Private methods

		private void AddDataTypeDefinitions(XmlReader reader)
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
								AddDataTypeDefinition(reader);
							}

							break;
						}
					case XmlNodeType.EndElement:
						if (reader.Depth == depth) { return; }
						break;
				}
			}
		}

		private void AddDataTypeDefinition(XmlReader reader)
		{
			DataTypeDefinition dataTypeDef = new DataTypeDefinition();

			dataTypeDef.ReadXml(reader);

			Definitions.Add(dataTypeDef);
		}

		#endregion Private methods

		#region Public methods

		/// <summary>
		/// When a base type is named, the answer comes wholly from the base's Type, even if this
		/// type declared its own. Without a base, this type's own Type decides.
		/// </summary>
		public bool IsReferenceObjectDataType()
		{
			//If base data type was inherrited (typically identifier type), check base data type.
			if (!string.IsNullOrEmpty(BaseDataTypeName))
			{
				if (_parentExportMgr.GetDataType(BaseDataTypeName).Type == DataTypeType.ReferenceObject)
				{
					return true;
				}

				return false;
			}
			else if (Type == DataTypeType.ReferenceObject)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Follows the same rule as IsReferenceObjectDataType, applied to MultiPropertyObject.
		/// </summary>
		public bool IsMultiPropertyObjectDataType()
		{
			//If base data type was inherrited (typically identifier type), check base data type.
			if (!string.IsNullOrEmpty(BaseDataTypeName))
			{
				if (_parentExportMgr.GetDataType(BaseDataTypeName).Type == DataTypeType.MultiPropertyObject)
				{
					return true;
				}

				return false;
			}
			else if (Type == DataTypeType.MultiPropertyObject)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Picks the variant in four ways. With no base and a reference object, it takes the
		/// definition named after the configured identifier type and throws if there is none. With
		/// no base otherwise, it takes default. With a reference-object base, it takes the
		/// identifier-named definition from both this type and the base, using the base's
		/// identifier attribute. With any other base, it takes both defaults. If this type has no
		/// match, the base's definition is used. Example: an array type whose base holds the only
		/// matching definition yields a copy of it with the translated array word appended to its
		/// caption.
		/// </summary>
		public DataTypeDefinition GetDataTypeDefinition()
		{
			DefinedJiraDataType baseDataType = null;
			DataTypeDefinition dataTypeDef = null;
			DataTypeDefinition baseDataTypeDef = null;

			if (string.IsNullOrEmpty(BaseDataTypeName) == false)
			{
				baseDataType = _parentExportMgr.GetDataType(BaseDataTypeName);
			}

			//If reference type fetch export template field and config.
			if (string.IsNullOrEmpty(BaseDataTypeName) && IsReferenceObjectDataType())
			{
				DataTypeIdentifierType identifierType = _config.ExportSettings.GetIdentifierTypeForDataType(IdentifierTypeAttrName);

				// Names are lowercased on both sides before comparing, and SingleOrDefault throws
				// if two definitions share the identifier name.
				dataTypeDef = Definitions.SingleOrDefault(d => d.Name.ToLowerInvariant().Equals(identifierType.ToString().ToLowerInvariant()));
				if (dataTypeDef == null)
				{
					throw new IntegrationException(string.Format(Constants.Messages.Error.UnknownDataTypeIdentifierType, identifierType, Name));
				}

				return dataTypeDef;
			}
			else if (string.IsNullOrEmpty(BaseDataTypeName) && IsReferenceObjectDataType() == false)
			{
				return GetDefaultDataTypeDefinition();
			}
			else if (baseDataType.IsReferenceObjectDataType())
			{
				DataTypeIdentifierType identifierType = _config.ExportSettings.GetIdentifierTypeForDataType(baseDataType.IdentifierTypeAttrName);

				//Fetch data type without array.
				baseDataTypeDef = baseDataType.GetDataTypeDefinition(identifierType.ToString().ToLowerInvariant());
				dataTypeDef = GetDataTypeDefinition(identifierType.ToString().ToLowerInvariant());
			}
			else
			{
				baseDataTypeDef = baseDataType.GetDefaultDataTypeDefinition();
				dataTypeDef = GetDefaultDataTypeDefinition();
			}

			// The copy made for arrays keeps the base's two template names, but leaves
			// CompatibleAlfaDataTypes and RequiredProperties empty.
			if (dataTypeDef == null)
			{
				if (IsArray)
				{
					return new DataTypeDefinition()
					{
						Name = baseDataTypeDef.Name,
						Caption = baseDataTypeDef.Caption + " " + ExtensionsTr.Tr(Constants.Array),
						CompatibleAlfaDataTypes = string.Empty,
						ExportTemplate = baseDataTypeDef.ExportTemplate,
						ExportTemplateGDPR = baseDataTypeDef.ExportTemplateGDPR
					};
				}
				else
				{
					return baseDataTypeDef;
				}
			}
			else
			{
				//If definition is found, return it.
				return dataTypeDef;
			}
		}

		private DataTypeDefinition GetDataTypeDefinition(string definitionName)
		{
			// definitionName must already be lowercase, since only the definition names are
			// lowercased before the comparison.
			return Definitions.SingleOrDefault(d => d.Name.ToLowerInvariant().Equals(definitionName));
		}

		private DataTypeDefinition GetDefaultDataTypeDefinition()
		{
			// Returns null when no definition is named default in any letter case. Duplicate
			// default definitions make SingleOrDefault throw.
			return Definitions.SingleOrDefault(d => d.Name.ToLowerInvariant().Equals("default"));
		}

		/// <summary>
		/// Resolves the variant and takes its template name, then finds that template among the
		/// manager's export templates by name, ignoring case. It returns the text of the template's
		/// definition for format, also ignoring case.
		/// </summary>
		public string GetExportTemplate(string format, string dcName)
		{
			DataTypeDefinition dataTypeDef = GetDataTypeDefinition();

			string exportTemplate = dataTypeDef.ExportTemplate;

			//For User & UserArray DataTypes use templates if specified for GDPR.
			if (Name.Equals("User") || Name.Equals("UserArray"))
			{
				// The data connection is found by exact name. Its GDPR flag switches to the GDPR
				// template name, and if that name is empty the method returns an empty string.
				bool gdpr = _config.DataConnections.Find(x => x.Name.Equals(dcName)).GDPR;
				if (gdpr)
				{
					exportTemplate = dataTypeDef.ExportTemplateGDPR;
				}
			}

			//no export template defined.
			if (string.IsNullOrEmpty(exportTemplate)) { return string.Empty; }

			// FirstOrDefault takes the first of several same-named templates, whereas the format
			// lookup below throws on duplicates because it uses SingleOrDefault.
			ExportTemplate expTemplate = _parentExportMgr.ExportTemplates.FirstOrDefault(x => x.Name.ToLowerInvariant().Equals(exportTemplate.ToLowerInvariant()));
			if (expTemplate == null)
			{
				throw new IntegrationException(string.Format(ExtensionsTr.Translate("Export Template {0} not found for data type {1}.", true), exportTemplate, Name));
			}

			TemplateDefinition exportDefinition = expTemplate.ExportDefinitions.SingleOrDefault(x => x.Format.ToLowerInvariant().Equals(format.ToLowerInvariant()));
			if (exportDefinition == null)
			{
				throw new IntegrationException(string.Format(ExtensionsTr.Translate("Export Template definition of format {0} not found for export template {1}.", true), format, expTemplate.Name));
			}

			return exportDefinition.Template;
		}

		/// <summary>
		/// Asks the config to map IdentifierTypeAttrName to an identifier type value.
		/// </summary>
		public DataTypeIdentifierType GetIdentifierTypeValueForDataType()
		{
			return _config.ExportSettings.GetIdentifierTypeForDataType(IdentifierTypeAttrName);
		}

		#endregion Public methods
	}
}
