/*
 * Builds an import scheme at init time from the XML descriptor written by the matching export.
 * Entry 1 only loads the import file into a temp table whose columns are the descriptor's tech
 * names. Its OnComplete command copies each component cell, resolved to APPLICATION and COMPONENT
 * references, into Entry 2's temp table. Entry 2 creates LocalComponent instances from that table.
 * Before Entry 2 starts, it deletes the existing local components of every application in its
 * table, so an import replaces assignments. Any invalid descriptor or missing file name stops init
 * with an AlfaException.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using System;
using System.Text.RegularExpressions;
using System.Xml;

namespace ITPlanSolution
{
    [AlfaClass("ADIF_ImportHandler")]
    public class ADIF_LC_Import : AlfaExecutable
    {
        public ADIF_LC_Import()
        {
        }
        [AlfaMethod("ADIF_ImportHandler", "OnInit")]
        public void OnInitScheme(ADIF_ImportScheme aScheme)
        {
            // The same translated message is used for every descriptor format failure below.
            string sInvInputFormatMsg = SolTr.Translate("The import file has an incorrect import format and cannot be imported");
            XmlDocument waterSign = new ADIF_WaterSign(((ADIF_Scheme)aScheme).WaterSign);
            if (waterSign == null)
            {
                throw new AlfaException(sInvInputFormatMsg);
            }

            // The file name is required because it becomes Entry 1's ImportTable.
            if (string.IsNullOrEmpty(((ADIF_Scheme)aScheme).FileName))
            {
                throw new AlfaException((SolTr.Translate("Import file name is not defined")));
            }

            ((ADIF_SchemeBase)aScheme).Items.Clear();
            // Items were cleared just above, so a repeated init doesn't pile up entries. Entry 1
            // neither creates nor updates instances and only reads the file into its temp table.
            ADIF_ImportEntry tempEntry1 = new ADIF_ImportEntry(aScheme);
            ((ADIF_SchemeBase)aScheme).Items.Add(tempEntry1);
            ((ADIF_BaseObject)tempEntry1).Name = "Entry 1";
            tempEntry1.TableOwner = true;
            // Each entry gets its own temp table name, and both names are later substituted into
            // the SQL command texts.
            tempEntry1.TempDBTable = ADIF_Util.GetTempTableName(Cntx.ModelSource);
            tempEntry1.CreateInstances = false;
            tempEntry1.UpdateInstances = false;
            tempEntry1.ReadParameters = true;
            tempEntry1.ImportTable = ((ADIF_Scheme)aScheme).FileName;

            // Entry 2 only creates new LocalComponent instances and never updates existing ones.
            ADIF_ImportEntry tempEntry2 = new ADIF_ImportEntry(aScheme);
            ((ADIF_SchemeBase)aScheme).Items.Add(tempEntry2);
            ((ADIF_BaseObject)tempEntry2).Name = "Entry 2";
            ((ADIF_Entry)tempEntry2).ClassName = "LocalComponent";
            tempEntry2.TableOwner = true;
            tempEntry2.TempDBTable = ADIF_Util.GetTempTableName(Cntx.ModelSource);
            tempEntry2.CreateInstances = true;
            tempEntry2.UpdateInstances = false;

            ADIF_Attribute attr = null;

            // {0} is Entry 1's table, {1} a component column, and {2} Entry 2's table. A cell like
            // "Foo 1.0" matches the component named Foo with version 1.0, and cells that match no
            // application or component produce no row.
            string linkQuery = "INSERT INTO {2} (NAME, APP, COM, STANDARD)" +
                                "(SELECT CONCAT(COMP.NAME, CONCAT(' ', COMP.VERSION)),APP.REFSTR,COMP.REFSTR, 'true' FROM {0},COMPONENT COMP,APPLICATION APP" +
                                "\tWHERE {0}.APPLICATION = CONCAT(APP.NAME, CONCAT(' ', APP.VERSION)) AND {0}.{1} = CONCAT(COMP.NAME, CONCAT(' ', COMP.VERSION)))";

            string fillTempTableQuery = "";
            XmlNodeList attrs = waterSign.GetElementsByTagName("Attribute");
            for (int i = 0; i < attrs.Count; i++)
            {
                XmlElement entryEl1 = (XmlElement)attrs[i];
                string sTech = entryEl1.GetAttribute("TechName");
                string sCaption = entryEl1.GetAttribute("Caption");
                // An element lacking TechName or Caption is skipped and adds no attribute, but it
                // still takes its index, so the APPLICATION check applies only to the first
                // element in document order.
                if (!string.IsNullOrEmpty(sTech) && !string.IsNullOrEmpty(sCaption))
                {
                    if (i == 0)
                    {
                        // первый столбец - тех. наименование компонента приложения
                        if (!sTech.Equals("APPLICATION"))
                        {
                            throw new AlfaException(sInvInputFormatMsg);
                        }
                    }
                    else
                    {
                        // The tech name is pasted into the SQL text as a column name, and the
                        // pattern allows only letters, digits and underscores after COMP_, as in
                        // COMP_3.
                        if (!sTech.StartsWith("COMP_") || !Regex.IsMatch(sTech, "^COMP_[0-9A-Za-z_]+$"))
                        {
                            throw new AlfaException(sInvInputFormatMsg);
                        }
                        // One INSERT is built per component column and joined with CRLF, so three
                        // COMP_ columns give three statements in one command text.
                        if (fillTempTableQuery.Length > 0)
                        {
                            fillTempTableQuery += "\r\n";
                        }
                        fillTempTableQuery += string.Format(linkQuery, tempEntry1.TempDBTable, sTech, tempEntry2.TempDBTable);
                    }

                    // DBColumn is the temp table column and Column is the file header caption, so
                    // the file's captions must match those written by the export.
                    attr = new ADIF_Attribute();
                    attr.DBColumn = sTech;
                    attr.Column = sCaption;
                    attr.Size = 1000;
                    ((ADIF_Entry)tempEntry1).Attributes.Add(attr);
                }
            }

            // The INSERTs read Entry 1's filled table, so they are attached to Entry 1 as an
            // OnComplete command. If there are no component columns, the text is empty.
            ADIF_SqlCommand cmd = new ADIF_SqlCommand();
            ((ADIF_Entry)tempEntry1).SqlCommands.Add(cmd);
            cmd.Name = "Fill Second Table";
            cmd.CommandType = ADIF_SqlCommandType.DMLStatement;
            cmd.Type = "OnComplete";
            cmd.Text = fillTempTableQuery;

            // Entry 2 maps NAME to Name, APP to the Owner reference, COM to the Component
            // reference and the literal 'true' in STANDARD to Standard.
            attr = new ADIF_Attribute();
            attr.DBColumn = "NAME";
            attr.PropertyName = "Name";
            attr.Size = 1000;
            ((ADIF_Entry)tempEntry2).Attributes.Add(attr);

            attr = new ADIF_Attribute();
            attr.DBColumn = "APP";
            attr.PropertyName = "Owner";
            attr.DataType = ADIF_DataType.Reference;
            ((ADIF_Entry)tempEntry2).Attributes.Add(attr);

            attr = new ADIF_Attribute();
            attr.DBColumn = "COM";
            attr.PropertyName = "Component";
            attr.DataType = ADIF_DataType.Reference;
            ((ADIF_Entry)tempEntry2).Attributes.Add(attr);

            attr = new ADIF_Attribute();
            attr.DBColumn = "STANDARD";
            attr.PropertyName = "Standard";
            attr.DataType = ADIF_DataType.Boolean;
            ((ADIF_Entry)tempEntry2).Attributes.Add(attr);

            cmd = new ADIF_SqlCommand();
            ((ADIF_Entry)tempEntry2).SqlCommands.Add(cmd);
            cmd.Name = "Delete existing lc";
            cmd.CommandType = ADIF_SqlCommandType.DMLStatement;
            cmd.Type = "OnStart";
            // Every component assignment of each application present in Entry 2's table is
            // deleted. Applications missing from the file keep their existing local components.
            cmd.Text = string.Format("DELETE FROM LOCALCOMPONENT FROM {0} WHERE LOCALCOMPONENT.OWNER = {0}.APP AND LOCALCOMPONENT.COMPONENT IS NOT NULL", tempEntry2.TempDBTable);

            cmd = new ADIF_SqlCommand();
            ((ADIF_Entry)tempEntry2).SqlCommands.Add(cmd);
            cmd.Name = "Bind Statement";
            cmd.CommandType = ADIF_SqlCommandType.DMLStatement;
            cmd.Type = "DataBind";
            // Temp rows are matched to existing LOCALCOMPONENT rows by owner and component, and
            // those rows' REFSTR values are copied into them.
            cmd.Text = string.Format("UPDATE {0} SET REFSTR = LOCALCOMPONENT.REFSTR FROM LOCALCOMPONENT WHERE LOCALCOMPONENT.OWNER = {0}.APP AND LOCALCOMPONENT.COMPONENT = {0}.COM", tempEntry2.TempDBTable);

            string sWaterSign = XmlSerializableUtils.WriteXml(aScheme);
        }
    }
}
