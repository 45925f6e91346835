/*
 * Saves and restores one user's column setup for an editable class view: which property rows are
 * selected, their order and how many columns are frozen, tied to the class the setup was made for.
 * SaveUserConfiguration reads the current dataset into a private record and serialises it to XML.
 * It stores the XML through POConfigurationManager, keyed by the current user, the report name and
 * a fixed object type. ApplyUserConfiguration loads that record back and rebuilds the dataset from
 * it, ignoring a record saved for another class.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace PrideRen
{
	public class EditableClassView_UserConfigurationManager
	{
		/// <summary>
		/// Together with the user name and reportName, this selects the stored record.
		/// </summary>
		private const string ConfiguredObjectType = "MultiEditReport";

		private readonly IAlfaContext cntx;
		private readonly string reportName;

		public EditableClassView_UserConfigurationManager(IAlfaContext aContext, string aReportName)
		{
			cntx = aContext;
			reportName = aReportName;
		}

		public (AlfaDataSet, int) ApplyUserConfiguration(IAlfaView aView,
			AlfaDataSet aPropsDataSet, string aClassName, int aDefaultNumberOfFrozenColumns)
		{
			var configRecord = ReadUserConfiguration(aView);
			// With no stored record, or one made for another class, the caller's dataset and
			// default count come back unchanged.
			if (configRecord == null || configRecord.className != aClassName)
			{
				return (aPropsDataSet, aDefaultNumberOfFrozenColumns);
			}

			var idsHelper = new EditableClassViewReportDef.PropertiesDataSetHelper(
				configRecord.orderedFields, aPropsDataSet, configRecord.includedFields);

			var orderedDs = aPropsDataSet.CreateEmptyCopy(true);
			// OrderBy is stable, so rows that the helper ranks equally keep their original order.
			var orderedPropRecords = aPropsDataSet.Rows.Enumerate().OrderBy(
				r => idsHelper.GetOrderedRowIndex(r));
			foreach (var pr in orderedPropRecords)
			{
				orderedDs.AddRow(pr, false);
				// Selection is set by row index right after the Add, so Count minus one addresses
				// the row just added.
				EditableClassViewReportDef.SetPropSelected(orderedDs, orderedDs.Count - 1, idsHelper.IsRowIncluded(pr));
			}
			// The stored count wins over the default. A record saved with zero frozen columns
			// omits the attribute and restores as 0.
			return (orderedDs, configRecord.numberOfFrozenColumns);
		}

		public void SaveUserConfiguration(IAlfaView aView,
			EditableClassView_ConfigurationData aConfigurationData, string aClassName)
		{
			var includedIds = new List<EditableClassViewReportDef.EditableClassViewFieldIdDef>();
			var orderedIds = new List<EditableClassViewReportDef.EditableClassViewFieldIdDef>();
			var propsDs = aConfigurationData.PropertiesDs;
			// Every row goes into orderedIds in its current order, and selected rows also go into
			// includedIds. Each row's Tag must be an AlfaQueryProperty, or the cast throws.
			for (int i = 0; i < propsDs.Count; i++)
			{
				var idDef = EditableClassViewReportDef.CreateEditableClassViewFieldIdDef(
					(AlfaQueryProperty)propsDs[i].Tag);
				orderedIds.Add(idDef);
				if (EditableClassViewReportDef.IsPropertySelected(i, propsDs))
				{
					includedIds.Add(idDef);
				}
			}

			var config = new EditableClassView_UserConfiguration()
			{
				className = aClassName,
				includedFields = includedIds,
				orderedFields = orderedIds,
				numberOfFrozenColumns = aConfigurationData.NumberOfFrozenColumns
			};

			WriteUserConfiguration(aView, config);
		}

		private EditableClassView_UserConfiguration? ReadUserConfiguration(IAlfaView aView)
		{
			string cnfStr = cntx.ModelSource.POConfigurationManager.ReadFromDB(
				cntx.GetCurrentUserName(), reportName, ConfiguredObjectType);
			// An empty or missing stored string means no configuration.
			if (cnfStr.IsEmptyOrNull())
			{
				return null;
			}

			var result = new EditableClassView_UserConfiguration();
			XmlSerializableUtils.ReadXml(result, EditableClassView_UserConfiguration.XMLTAG, cnfStr);
			return result;
		}

		private void WriteUserConfiguration(IAlfaView aView, EditableClassView_UserConfiguration aConfig)
		{
			string cnf = XmlSerializableUtils.WriteXml(aConfig);
			cntx.ModelSource.POConfigurationManager.WriteToDB(cntx.GetCurrentUserName(),
				reportName, ConfiguredObjectType, cnf);
		}

		/// <summary>
		/// Serialised as one XMLTAG element with optional className and numberOfFrozenColumns
		/// attributes and optional includedFields and orderedFields child elements; empty or zero
		/// values are not written.
		/// </summary>
		private class EditableClassView_UserConfiguration : IAlfaXmlSerializable
		{
			internal const string XMLTAG = "EditableClassView_UserConfiguration";

			internal string className = string.Empty;
			internal int numberOfFrozenColumns;
			internal IList<EditableClassViewReportDef.EditableClassViewFieldIdDef> includedFields
				= new List<EditableClassViewReportDef.EditableClassViewFieldIdDef>();
			internal IList<EditableClassViewReportDef.EditableClassViewFieldIdDef> orderedFields
				= new List<EditableClassViewReportDef.EditableClassViewFieldIdDef>();

			public string XmlElementTag => XMLTAG;
			public void WriteXml(AlfaXmlWriter writer)
			{
				writer.WriteStartElement(XMLTAG);
				if (className.HasContent())
				{
					writer.WriteAttributeString(nameof(className), className);
				}
				if (numberOfFrozenColumns > 0)
				{
					writer.WriteAttributeString(nameof(numberOfFrozenColumns),
						numberOfFrozenColumns.ToString(CultureInfo.InvariantCulture));
				}

				if (includedFields.Any())
				{
					EditableClassViewReportDef.WriteEditableFields(writer, nameof(includedFields), includedFields);
				}
				if (orderedFields.Any())
				{
					EditableClassViewReportDef.WriteEditableFields(writer, nameof(orderedFields), orderedFields);
				}
				writer.WriteEndElement();
			}

			public void ReadXml(XmlReader reader)
			{
				// Expects the reader on the XMLTAG element. Unknown attributes are skipped, and a
				// frozen count that is negative or not an invariant-culture integer leaves the
				// field at 0.
				for (int i = 0; i < reader.AttributeCount; i++)
				{
					reader.MoveToAttribute(i);
					switch (reader.Name)
					{
						case nameof(className):
							className = reader.Value;
							break;
						case nameof(numberOfFrozenColumns):
							if (int.TryParse(
									reader.Value, NumberStyles.Integer,
									CultureInfo.InvariantCulture, out var frozenColumnsCount)
								&& frozenColumnsCount >= 0)
							{
								numberOfFrozenColumns = frozenColumnsCount;
							}

							break;
					}
				}
				// Leaving the attribute is needed so that IsEmptyElement describes the element
				// itself; an empty element has no children to read.
				reader.MoveToElement(); // back to XMLTAG

				if (reader.IsEmptyElement)
				{
					return;
				}

				// Returns at the first end tag reached. For this to stop at the closing XMLTAG,
				// ReadEditableFields must read each child through its own end tag.
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							ReadXmlElement(reader);
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}

			/// <summary>
			/// Child elements with other names are ignored.
			/// </summary>
			private void ReadXmlElement(XmlReader reader)
			{
				switch (reader.Name)
				{
					case nameof(includedFields):
						EditableClassViewReportDef.ReadEditableFields(reader, includedFields);
						break;
					case nameof(orderedFields):
						EditableClassViewReportDef.ReadEditableFields(reader, orderedFields);
						break;
				}
			}
		}
	}
}
