/*
 * Builds and stores, for each data column, a set of flag bits naming the chart roles that column
 * may fill. Initialize derives the flags from each column's value type and from query properties
 * typed as indicators. ReadXml and WriteXml keep the list as one container element holding an
 * AffinityElement per column, with the flags written as a plain integer.
 */
using QuanoLix;
using AlfaCore;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace ITPlanSolution
{
	public class BusinessChartColumnsDef
	{
		public IList<AffinityElement> AffinityElements { get; set; } = new List<AffinityElement>();
		public const string XMLTAG = "BusinessChartColumnsDef";

		/// <summary>
		/// Each value is a separate bit, so one column can hold several roles at once; they are
		/// combined with | and stored as their integer sum.
		/// </summary>
		[System.Flags]
		public enum Affinity
		{
			None = 0x00,
			SeriesColumns = 0x01,
			XColumns = 0x02,
			YColumn = 0x04,
			RefColumn = 0x08,
			ColorColumn = 0x10,
			ViewColumn = 0x20,
			SumColumns = 0x40,
			YSelectionColumn = 0x80,
			ChartTypeColumn = 0x100,
			ParentChildColumn = 0x200
		}

		public class AffinityElement
		{
			internal const string XMLTAG = nameof(AffinityElement);

			public string ColumnName { get; set; }
			public Affinity ColumnAffinity { get; set; }

			public void ReadXml(XmlTextReader reader)
			{
				for (int i = 0; i < reader.AttributeCount; i++)
				{
					reader.MoveToAttribute(i);
					switch (reader.Name)
					{
						case nameof(ColumnName):
							ColumnName = reader.Value;
							break;
						case nameof(ColumnAffinity):
							{
								// NumberStyles.None accepts only plain digits, so a signed or
								// padded value fails to parse and ColumnAffinity keeps its prior
								// value, None for a new element.
								if (int.TryParse(reader.Value, NumberStyles.None, CultureInfo.InvariantCulture, out var intAffinity))
									ColumnAffinity = (Affinity)intAffinity;
								break;
							}
					}
				}
			}

			public void WriteXml(AlfaXmlWriter xmlWriter)
			{
				xmlWriter.WriteStartElement(XMLTAG);

				xmlWriter.WriteAttributeString(nameof(ColumnName), ColumnName);
				// Written as an invariant integer so that the digits-only parse in ReadXml can
				// read it back.
				xmlWriter.WriteAttributeString(nameof(ColumnAffinity), XmlConvert.ToString((int)ColumnAffinity));

				xmlWriter.WriteEndElement();
			}
		}

		public bool IsEmpty => !AffinityElements.Any();

		public void Clear()
		{
			AffinityElements.Clear();
		}

		public void Initialize(AlfaDataSet dataSource,
							   AlfaQueryPropArray queryProps = null)
		{
			// The list is emptied before the null check, so a null data source leaves no elements
			// and IsEmpty true.
			AffinityElements.Clear();
			if (dataSource == null) return;
			for (int i = 0; i < dataSource.Columns.Count; i++)
			{
				string colName = dataSource.Columns[i];
				Affinity colAffinity = Affinity.None;

				// i seriesColumns e XColumn possono essere qualunque
				colAffinity |= Affinity.SeriesColumns;
				colAffinity |= Affinity.XColumns;

				if (queryProps != null)
				{
					AlfaQueryProperty property = queryProps.FindByName(colName);
					// A column whose query property is typed Indicator may be a Y column whatever
					// its value type.
					if (property != null && property.Type == "Indicator")
						colAffinity |= Affinity.YColumn;
				}

				// Types not listed here keep only the series and X bits, plus Y if set above; an
				// Integer column gets 0x01|0x02|0x04|0x80|0x200 = 647.
				switch (dataSource.GetColumnType(i))
				{
					case AlfaValueType.DateTime:
					case AlfaValueType.Integer:
						{
							colAffinity |= Affinity.YColumn;
							colAffinity |= Affinity.YSelectionColumn;
							colAffinity |= Affinity.ParentChildColumn;
							break;
						}
					case AlfaValueType.String:
						{
							colAffinity |= Affinity.RefColumn;
							colAffinity |= Affinity.ColorColumn;
							colAffinity |= Affinity.ViewColumn;
							colAffinity |= Affinity.SumColumns;
							colAffinity |= Affinity.YSelectionColumn;
							colAffinity |= Affinity.ChartTypeColumn;
							colAffinity |= Affinity.ParentChildColumn;
							break;
						}
					case AlfaValueType.Boolean:
						{
							colAffinity |= Affinity.RefColumn;
							colAffinity |= Affinity.ParentChildColumn;
							break;
						}
				}

				AffinityElements.Add(new AffinityElement
				{
					ColumnName = colName,
					ColumnAffinity = colAffinity
				});
			}
		}

		public void ReadXml(XmlTextReader reader)
		{
			reader.MoveToElement();
			// A self-closing container returns before the list is replaced, so any elements
			// already held stay.
			if (reader.IsEmptyElement)
				return;

			AffinityElements = new List<AffinityElement>();

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == AffinityElement.XMLTAG)
						{
							var element = new AffinityElement();
							element.ReadXml(reader);
							AffinityElements.Add(element);
						}
						break;
					// Child elements are read through their attributes only, so the first end tag
					// met is taken as this container's close.
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);

			foreach (AffinityElement affinityElement in AffinityElements)
			{
				affinityElement.WriteXml(xmlWriter);
			}

			xmlWriter.WriteEndElement();
		}
	}
}
