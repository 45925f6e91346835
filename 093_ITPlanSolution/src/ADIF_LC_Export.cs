/*
 * Exports each application, with its assigned components spread across the entry's COMP_ columns,
 * as one output row per application. OnProcessEntry first calls UpdateEntry. UpdateEntry rebuilds
 * the scheme's XML descriptor from the entry's attributes and gives component attributes a shared
 * list of "name version" component values. OnProcessEntry then reads application and component
 * pairs sorted by application and folds consecutive rows of the same application into a single
 * row.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Text;

namespace ITPlanSolution
{
    [AlfaClass("ADIF_ExportHandler")]
    public class ADIF_LC_Export : AlfaExecutable
    {
        public ADIF_LC_Export()
        {
        }

        [AlfaMethod("ADIF_ExportHandler", "OnProcess")]
        public AlfaDataSet OnProcessEntry(ADIF_Export anImport, ADIF_ExportEntry anEntry)
        {
            // UpdateEntry runs before any rows are built, so the scheme descriptor and the
            // component value lists are refreshed on every export.
            UpdateEntry(anEntry);

            // One row per application and assigned component; applications without components
            // still appear once with a blank COMPNAME because both joins are LEFT. Ordering by
            // APPNAME then APPREF keeps each application's rows together, which the grouping loop
            // below relies on.
            string sSql = "SELECT APP.REFSTR APPREF, CONCAT(APP.NAME, CONCAT(' ', APP.VERSION)) APPNAME, CONCAT(C.NAME, CONCAT(' ', C.VERSION)) COMPNAME FROM APPLICATION APP\r\n" +
                "LEFT JOIN LOCALCOMPONENT LC ON LC.OWNER = APP.REFSTR AND LC.COMPONENT IS NOT NULL\r\n" +
                "LEFT JOIN COMPONENT C ON C.REFSTR = LC.COMPONENT AND C.NAME IS NOT NULL AND C.VERSION IS NOT NULL\r\n" +
                "WHERE APP.NAME IS NOT NULL AND APP.VERSION IS NOT NULL\r\n" +
                "ORDER BY APPNAME, APPREF";

            AlfaDataSet appcompDS = Cntx.ModelSource.GetDataSetSql(sSql);
            AlfaDataSet outputDS = Cntx.CreateDataSet() as AlfaDataSet;
            outputDS.AddColumn("APPNAME", AlfaValueType.String, false);
            // Column 0 is APPNAME, so the counter starts at 1 and ends one past the last COMP_
            // column. With three COMP_ attributes it becomes 4, and components fill indexes 1 to
            // 3.
            int compColCount = 1;
            for (int i = 0; i < ((ADIF_Entry)anEntry).Attributes.Count; i++)
            {
                // Only attributes whose Column starts with COMP_ become output columns, in
                // attribute order, and that order decides which component lands in which column.
                if (((ADIF_Entry)anEntry).Attributes[i].Column.StartsWith("COMP_"))
                {
                    outputDS.AddColumn(((ADIF_Entry)anEntry).Attributes[i].Column, AlfaValueType.String, false);
                    compColCount++;
                }
            }
            // The current application's reference starts empty, so a first row with a non-empty
            // APPREF opens a new output row.
            string sAppRef = "";
            int appIndex = 1;
            // Each source row either opens a new output row when APPREF changes or puts its
            // component into the next free COMP_ column. Components beyond the last COMP_ column
            // are dropped, and blank COMPNAME values don't use up a column.
            for (int i = 0; i < appcompDS.Count; i++)
            {
                string sNewAppRef = appcompDS.GetString(i, "APPREF");
                if (sNewAppRef != sAppRef)
                {
                    sAppRef = sNewAppRef;
                    outputDS.AddEmptyRow();
                    outputDS.PutValue(outputDS.Count - 1, "APPNAME", appcompDS.GetString(i, "APPNAME"));
                    // A new application starts filling again from the first component column.
                    appIndex = 1;
                    string sCompName = appcompDS.GetString(i, "COMPNAME");
                    if (appIndex < compColCount && !string.IsNullOrWhiteSpace(sCompName))
                    {
                        // Cells are addressed by column position here, so appIndex must stay in
                        // step with the order in which the columns were added above.
                        outputDS[outputDS.Count - 1][appIndex].Set(sCompName);
                        appIndex++;
                    }
                }
                else
                {
                    if (appIndex < compColCount)
                    {
                        string sCompName = appcompDS.GetString(i, "COMPNAME");
                        if (!string.IsNullOrWhiteSpace(sCompName))
                        {
                            outputDS[outputDS.Count - 1][appIndex].Set(sCompName);
                            appIndex++;
                        }
                    }
                }
            }

            return outputDS;
        }

        private void UpdateEntry(ADIF_ExportEntry anEntry)
        {
            // Rewrites the scheme's descriptor so that the first attribute is APPLICATION and each
            // later one is COMP_ plus its attribute index.
            ADIF_WaterSign waterSign = new ADIF_WaterSign(((ADIF_Entry)anEntry).Scheme.WaterSign);
            if (waterSign == null)
            {
                return;
            }

            // Existing descriptor children are removed so the attribute list is rebuilt from
            // scratch rather than appended to.
            waterSign.Root.InnerXml = "";
            ADIF_Range appValues = new ADIF_Range("COMPONENT");
            string sqlquery = "SELECT CONCAT(NAME, CONCAT(' ', VERSION)) FROM COMPONENT WHERE NAME IS NOT NULL AND VERSION IS NOT NULL ORDER BY NAME,VERSION";
            AlfaDataSet result = Cntx.ModelSource.GetDataSetSql(sqlquery);
            // When no component has both a name and a version, the range object gets no DataSet.
            if (!AlfaDataSet.IsNullOrEmpty(result))
            {
                appValues.DataSet = result;
            }

            for (int i = 0; i < ((ADIF_Entry)anEntry).Attributes.Count; i++)
            {
                ADIF_Attribute attr = (ADIF_Attribute)((ADIF_Entry)anEntry).Attributes[i];
                // Index 0 is always described as APPLICATION. Later attributes use their index, so
                // the second attribute becomes COMP_1.
                if (i == 0)
                {
                    System.Xml.XmlElement el = waterSign.CreateElement("Attribute");
                    waterSign.Root.AppendChild(el);
                    el.SetAttribute("TechName", "APPLICATION");
                    el.SetAttribute("Caption", attr.Caption);
                }
                else
                {
                    System.Xml.XmlElement el = waterSign.CreateElement("Attribute");
                    waterSign.Root.AppendChild(el);
                    el.SetAttribute("TechName", "COMP_" + i.ToString());
                    el.SetAttribute("Caption", attr.Caption);

                    // Ranges that an attribute already has are kept, and every attribute without
                    // one shares the same component list object.
                    if(attr.RangeObject == null)
                    {
                        attr.RangeObject = appValues;
                    }
                }
            }

            ((ADIF_Entry)anEntry).Scheme.WaterSign = waterSign.Root.OuterXml;
        }
    }
}
