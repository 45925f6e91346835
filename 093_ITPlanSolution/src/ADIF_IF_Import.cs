/*
 * Turns the Attribute elements stored in an import scheme's XML into two import entries. Entry 1
 * stages the file rows in a temporary table with one column per attribute. After staging, its
 * OnComplete SQL inserts one information-flow row per application pair into Entry 2's temporary
 * table. Entry 2 then maps those staged rows onto InformationFlow instances: at its start it
 * deletes existing flows from the same source applications, and it binds to existing flows by
 * matching their endpoints.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Text.RegularExpressions;
using System.Xml;

namespace ITPlanSolution
{
	[AlfaClass("ADIF_ImportHandler")]
	public class ADIF_IF_Import : AlfaExecutable
	{
		[AlfaMethod("ADIF_ImportHandler", "OnInit")]
		public void OnInitScheme(ADIF_ImportScheme aScheme)
		{
			string invalidFile = SolTr.Translate("The import file has an incorrect import format and cannot be imported");
			XmlDocument el0Doc = new ADIF_WaterSign(aScheme.WaterSign);
			if (el0Doc == null)
			{
				throw new AlfaException(invalidFile);
			}

			// The file name becomes Entry 1's ImportTable, so it must be set.
			if (string.IsNullOrEmpty(aScheme.FileName))
			{
				throw new AlfaException(SolTr.Translate("Import file name is not defined"));
			}

			// Existing items are cleared so that running initialisation again rebuilds the scheme
			// instead of appending duplicate entries.
			aScheme.Items.Clear();
			ADIF_ImportEntry entry1 = new ADIF_ImportEntry(aScheme);
			aScheme.Items.Add(entry1);
			entry1.Name = "Entry 1";
			entry1.TableOwner = true;
			entry1.TempDBTable = ADIF_Util.GetTempTableName(Cntx.ModelSource);
			// Entry 1 only stages data: it neither creates nor updates instances.
			entry1.CreateInstances = false;
			entry1.UpdateInstances = false;
			entry1.ReadParameters = true;
			entry1.ImportTable = aScheme.FileName;

			ADIF_ImportEntry entry2 = new ADIF_ImportEntry(aScheme);
			aScheme.Items.Add(entry2);
			entry2.Name = "Entry 2";
			entry2.ClassName = "InformationFlow";
			entry2.TableOwner = true;
			entry2.TempDBTable = ADIF_Util.GetTempTableName(Cntx.ModelSource);
			entry2.CreateInstances = true;
			entry2.UpdateInstances = false;

			ADIF_Attribute attr = null;
			// Placeholders: {0} is Entry 1's temp table, {1} one APP_ column, {2} Entry 2's temp
			// table and {3} the state name. A flow's dates are the overlap of both applications'
			// spans, meaning the later start and the earlier end. Example: starts 5 and 8 with
			// ends 20 and 15 give the span 8 to 15.
			string scriptAttr = "INSERT INTO {2} (FROMAPP, TOAPP, STARTDATE, ENDDATE, STATE)\r\n" +
				"(SELECT APP1.REFSTR, APP2.REFSTR,\r\n" +
				"CASE\r\n" +
				"        WHEN APP1.STARTDATE >= APP2.STARTDATE THEN APP1.STARTDATE\r\n" +
				"        ELSE  APP2.STARTDATE\r\n" +
				"END s,\r\n" +
				"CASE\r\n" +
				"        WHEN APP1.ENDDATE <= APP2.ENDDATE THEN APP1.ENDDATE\r\n" +
				"        ELSE  APP2.ENDDATE\r\n" +
				"END e,\r\n" +
				"'{3}'\r\n" +
				"FROM {0},APPLICATION APP1,APPLICATION APP2\r\n" +
				"WHERE {0}.APPLICATION = CONCAT(APP1.NAME, CONCAT(' ', APP1.VERSION)) AND {0}.{1} = CONCAT(APP2.NAME, CONCAT(' ', APP2.VERSION)))";
			string state = ObjectStateManager.GetPlanStateName(Cntx);

			string scriptFill = "";

			// Elements missing TechName or Caption are skipped, but the index still advances. So
			// if the first element is skipped, the second one is checked against the APP_ pattern
			// instead of APPLICATION.
			XmlNodeList el0 = el0Doc.GetElementsByTagName("Attribute");
			for (int i = 0; i < el0.Count; i++)
			{
				XmlElement el1 = (XmlElement)el0[i];
				string techName = el1.GetAttribute("TechName");
				string caption = el1.GetAttribute("Caption");
				if (!string.IsNullOrEmpty(techName) && !string.IsNullOrEmpty(caption))
				{
					if (i == 0)
					{
						if (!techName.Equals("APPLICATION"))
						{
							throw new AlfaException(invalidFile);
						}
					}
					else
					{
						if (!Regex.IsMatch(techName, "^APP_[0-9]+$"))
						{
							throw new AlfaException(invalidFile);
						}

						if (scriptFill.Length != 0)
						{
							scriptFill += "\r\n";
						}
						// Each APP_ column adds one INSERT, separated by line breaks, to a single
						// command. Single quotes in the state are doubled so it stays a valid SQL
						// literal, and a null state formats as an empty literal.
						scriptFill += string.Format(scriptAttr, entry1.TempDBTable, techName, entry2.TempDBTable, state?.Replace("'", "''"));
					}

					// The caption is stored as Column and the tech name as DBColumn, with a
					// 1000-character size for every staged column.
					attr = new ADIF_Attribute();
					attr.DBColumn = techName;
					attr.Column = caption;
					attr.Size = 1000;
					entry1.Attributes.Add(attr);
				}
			}

			// The fill script runs OnComplete of Entry 1, after staging. If no APP_ attribute was
			// found, its text stays empty.
			ADIF_SqlCommand cmd = new ADIF_SqlCommand();
			entry1.SqlCommands.Add(cmd);
			cmd.Name = "Fill Second Table";
			cmd.CommandType = ADIF_SqlCommandType.DMLStatement;
			cmd.Type = "OnComplete";
			cmd.Text = scriptFill;

			// Entry 2 maps its temp-table columns onto flow properties; FROMAPP and TOAPP carry
			// application references.
			attr = new ADIF_Attribute();
			attr.DBColumn = "FROMAPP";
			attr.PropertyName = "FromOwner";
			attr.DataType = ADIF_DataType.Reference;
			entry2.Attributes.Add(attr);

			attr = new ADIF_Attribute();
			attr.DBColumn = "TOAPP";
			attr.PropertyName = "ToOwner";
			attr.DataType = ADIF_DataType.Reference;
			entry2.Attributes.Add(attr);

			attr = new ADIF_Attribute();
			attr.DBColumn = "STARTDATE";
			attr.PropertyName = "StartDate";
			attr.DataType = ADIF_DataType.String;
			entry2.Attributes.Add(attr);

			attr = new ADIF_Attribute();
			attr.DBColumn = "ENDDATE";
			attr.PropertyName = "EndDate";
			attr.DataType = ADIF_DataType.String;
			entry2.Attributes.Add(attr);

			attr = new ADIF_Attribute();
			attr.DBColumn = "STATE";
			attr.PropertyName = "ObjectState";
			attr.DataType = ADIF_DataType.Integer;
			attr.Size = 64;
			entry2.Attributes.Add(attr);

			cmd = new ADIF_SqlCommand();
			entry2.SqlCommands.Add(cmd);
			cmd.Name = "Delete existing IFs";
			cmd.CommandType = ADIF_SqlCommandType.DMLStatement;
			cmd.Type = "OnStart";
			// Every existing flow whose source application appears in the staged rows is deleted,
			// so an import replaces those applications' flows instead of adding to them.
			cmd.Text = string.Format("DELETE FROM INFORMATIONFLOW FROM {0} WHERE INFORMATIONFLOW.FROMOWNER = {0}.FROMAPP",
				entry2.TempDBTable);

			cmd = new ADIF_SqlCommand();
			entry2.SqlCommands.Add(cmd);
			cmd.Name = "Bind Statement";
			cmd.CommandType = ADIF_SqlCommandType.DMLStatement;
			cmd.Type = "DataBind";
			// A staged row takes the REFSTR of an existing flow with the same source and target.
			cmd.Text = string.Format("UPDATE {0} SET REFSTR = INFORMATIONFLOW.REFSTR FROM INFORMATIONFLOW WHERE INFORMATIONFLOW.FROMOWNER = {0}.FROMAPP AND INFORMATIONFLOW.TOOWNER = {0}.TOAPP",
				entry2.TempDBTable);

			var serXml = XmlSerializableUtils.WriteXml(aScheme);
		}
	}
}
