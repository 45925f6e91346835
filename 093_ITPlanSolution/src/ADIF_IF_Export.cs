/*
 * Builds an export data set in which each application, shown as "name version", is followed by the
 * names of the applications its information flows lead to, spread across APP_ columns. UpdateEntry
 * first rebuilds the entry's scheme XML. In it, the first attribute maps to APPLICATION and each
 * later attribute to APP_i, with a shared value range of all application names. OnProcessEntry
 * then runs one query and folds its rows into one result row per application.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;

namespace ITPlanSolution
{
	[AlfaClass("ADIF_ExportHandler")]
	public class ADIF_IF_Export : AlfaExecutable
	{
		[AlfaMethod("ADIF_ExportHandler", "OnProcess")]
		public AlfaDataSet OnProcessEntry(ADIF_Export anImport, ADIF_ExportEntry anEntry)
		{
			UpdateEntry(anEntry);

			// The LEFT JOINs keep applications with no outgoing flow as a single row with a null
			// APPNAME2. Ordering by APPNAME1 and then APPREF keeps all rows of one application
			// adjacent, which the grouping loop below depends on.
			string sql = "SELECT APP1.REFSTR APPREF,CONCAT(APP1.NAME, CONCAT(' ', APP1.VERSION)) APPNAME1, CONCAT(APP2.NAME, CONCAT(' ', APP2.VERSION)) APPNAME2 FROM APPLICATION APP1\r\n" +
				"LEFT JOIN INFORMATIONFLOW IFL ON IFL.FROMOWNER = APP1.REFSTR\r\n" +
				"LEFT JOIN APPLICATION APP2 ON IFL.TOOWNER = APP2.REFSTR AND APP2.NAME IS NOT NULL AND APP2.VERSION IS NOT NULL\r\n" +
				"WHERE APP1.NAME IS NOT NULL AND APP1.VERSION IS NOT NULL\r\n" +
				"ORDER BY APPNAME1, APPREF";

			AlfaDataSet srcDs = Cntx.ModelSource.GetDataSetSql(sql);
			AlfaDataSet resDs = Cntx.CreateDataSet();
			resDs.AddColumn("APPNAME", AlfaValueType.String, false);
			// colCount is APPNAME plus every attribute whose Column starts with APP_, so target
			// values may go into column indexes 1 through colCount - 1.
			int colCount = 1;
			for (int i = 0; i < anEntry.Attributes.Count; i++)
			{
				if (anEntry.Attributes[i].Column.StartsWith("APP_"))
				{
					resDs.AddColumn(anEntry.Attributes[i].Column, AlfaValueType.String, false);
					colCount++;
				}
			}

			string curApp = "";
			int colIdx = 1;
			// A new result row starts whenever APPREF changes, and later rows of the same
			// application fill the next free column. Example: application A flows to B, C and D
			// with colCount 3; B lands in column 1, C in column 2, and D is dropped.
			for (int i = 0; i < srcDs.Count; i++)
			{
				string s1 = srcDs.GetString(i, "APPREF");
				if (s1 != curApp)
				{
					curApp = s1;
					resDs.AddEmptyRow();
					resDs.PutValue(resDs.Count - 1, "APPNAME", srcDs.GetString(i, "APPNAME1"));
					colIdx = 1;
					string s2 = srcDs.GetString(i, "APPNAME2");
					// A blank target name, such as one from an application without flows, is
					// skipped without using up a column.
					if (colIdx < colCount && !string.IsNullOrWhiteSpace(s2))
					{
						resDs[resDs.Count - 1][colIdx].Set(s2);
						colIdx++;
					}
				}
				else
				{
					if (colIdx < colCount)
					{
						string s2 = srcDs.GetString(i, "APPNAME2");
						if (!string.IsNullOrWhiteSpace(s2))
						{
							resDs[resDs.Count - 1][colIdx].Set(s2);
							colIdx++;
						}
					}
				}
			}

			return resDs;
		}

		private void UpdateEntry(ADIF_ExportEntry anEntry)
		{
			ADIF_WaterSign scheme = new ADIF_WaterSign(anEntry.Scheme.WaterSign);
			if (scheme == null)
			{
				return;
			}
			// The scheme root is emptied and rebuilt from the entry's attributes in order.
			scheme.Root.InnerXml = "";
			ADIF_Range range = new ADIF_Range("APPLICATION");
			string sql = "SELECT CONCAT(NAME, CONCAT(' ', VERSION)) FROM APPLICATION WHERE NAME IS NOT NULL AND VERSION IS NOT NULL ORDER BY NAME,VERSION";
			AlfaDataSet rangeDs = Cntx.ModelSource.GetDataSetSql(sql);
			if (!AlfaDataSet.IsNullOrEmpty(rangeDs))
			{
				range.DataSet = rangeDs;
			}

			for (int i = 0; i < anEntry.Attributes.Count; i++)
			{
				ADIF_Attribute attr = anEntry.Attributes[i];
				// The first attribute maps to APPLICATION. Every later attribute gets APP_ plus
				// its position, so the third attribute becomes APP_2. Only attributes that have no
				// range yet receive the shared range.
				if (i == 0)
				{
					XmlElement el1 = scheme.CreateElement("Attribute");
					scheme.Root.AppendChild(el1);
					el1.SetAttribute("TechName", "APPLICATION");
					el1.SetAttribute("Caption", attr.Caption);
				}
				else
				{
					XmlElement el1 = scheme.CreateElement("Attribute");
					scheme.Root.AppendChild(el1);
					el1.SetAttribute("TechName", "APP_" + i.ToString());
					el1.SetAttribute("Caption", attr.Caption);
					if (attr.RangeObject == null)
					{
						attr.RangeObject = range;
					}
				}
			}

			anEntry.Scheme.WaterSign = scheme.Root.OuterXml;
		}
	}
}
