/*
 * Builds a details view for one column value that was picked in an augmented report, and gets the
 * group buttons ready for that value. OnEnterView runs first. It stores the dataset class name,
 * the translation table and the picked column index and value in fields. OnGetPresentationData
 * later relies on all of them. That method reads a class-to-group mapping from an XML object and
 * points the create and add buttons at the mapped group. It then keeps the rows of the shared
 * filter table that match the pick, reloads their ID and Name from the dataset class, and shows
 * one column for each earlier pick plus the current one.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Briritor.Extensions.Core
{
    [AlfaClass("ViewHandler")]
    public class AugmentedReportsDetailsObject : AlfaExecutable
    {
        /// <summary>
        /// Read from the activator globals on entering the view; it names both the mapping entry to
        /// look for and the class queried for the filtered IDs.
        /// </summary>
        string AugmentedAIDatasetClassName;
        protected AlfaDataSet Translateds;
        /// <summary>
        /// The index and value picked for this view. They are kept as strings and converted when
        /// the rows are filtered.
        /// </summary>
        private ColumnSelection colSelect;

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            AugmentedAIDatasetClassName = aView.Activator.Globals["AugmentedAIDatasetClassName"] as String;
            colSelect = new ColumnSelection();
            String caption = aView.Activator.Globals["ARObjectViewCaption"] as String;
            String subCaption = aView.Activator.Globals["ARObjectViewDesc"] as String;
            Translateds = aView.Activator.Globals["AITranslateds"] as AlfaDataSet;
            if (!String.IsNullOrEmpty(caption))
            {
                ((AlfaView)aView).Caption = Tr.TranslateMM(caption);
            }
            if (!String.IsNullOrEmpty(subCaption))
            {
                ((AlfaView)aView).SubCaption = Tr.TranslateMM(subCaption);
            }

            // Values passed to the view through its external hash take priority over the globals.
            // When the hash exists, its missing keys stay null and the globals are not used as a
            // fallback.
            if (((AlfaView)aView).ExternalValueHash != null)
            {
                colSelect.ColumnIndex = ((Hashtable)((AlfaView)aView).ExternalValueHash)["@ColumnIndex"]?.ToString();
                colSelect.ColumnValue = ((Hashtable)((AlfaView)aView).ExternalValueHash)["@ColumnValue"]?.ToString();
            }
            else
            {
                colSelect.ColumnIndex = aView.Activator.Globals["SelectedColumnIndex"]?.ToString();
                colSelect.ColumnValue = aView.Activator.Globals["SelectedColumnValue"]?.ToString();
            }
        }
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDataSet anObject)
        {
            AlfaDataSet ds1 = new AlfaDataSet();
            AlfaDataSet filtertabletemp = anObject.View.Activator.Globals["filterTableDS"] as AlfaDataSet;
            AlfaButton btn = anObject.FindButtonByName("CreateObjectGroup");
            AlfaButton btn1 = anObject.FindButtonByName("AddObjectGroup");
            // The mapping XML is deserialized into a ClassGroupMap on every presentation request,
            // so edits to the XML object apply the next time the view is drawn.
            AlfaXmlObject xmlobj = CommonUtils.GetXmlObject(Cntx, "AugmentedAIClassGroupMapping");
            ClassGroupMap classGroupMap = new ClassGroupMap();
            bool isGroup = false;
            XmlSerializer ser = new XmlSerializer(typeof(ClassGroupMap));
            using (Stream strm = FileHelper.GetStreamFromString(xmlobj.XmlDef))
            {
                classGroupMap = (ClassGroupMap)ser.Deserialize(strm);
            }
            // Each entry whose ClassName equals the dataset class rewrites the buttons and the
            // globals. If more than one entry matches, the last one wins. The globals written here
            // are what the action handlers in the companion class read.
            classGroupMap.ClassGroupMapping.ForEach(a =>
            {
                if (a.ClassName == AugmentedAIDatasetClassName)
                {
                    btn.ClassName = a.ClassGroupName;
                    btn1.ClassName = a.ClassGroupName;
                    btn1.SelectedClass = a.ClassGroupName;
                    isGroup = true;
                    anObject.Activator.Globals["AIClassGroupName"] = a.ClassGroupName;
                    anObject.Activator.Globals["AIClassName"] = a.ClassName;
                    anObject.Activator.Globals["AIClassProperties"] = a.Property;
                    anObject.Activator.Globals["AIGroupProperty"] = a.GroupProperty;
                    AlfaClass clsObj = Cntx.FindClassByName(a.ClassGroupName);
                    btn.Caption = string.Format(ExtensionsTr.Translate("Create {0} for the selection", true), Tr.TranslateMM(clsObj.Caption));
                    btn1.Caption = string.Format(ExtensionsTr.Translate("Add Selection to {0}", true), Tr.TranslateMM(clsObj.Caption));
                }
            });
            // With no matching mapping, the buttons keep their unset group class, and the whole
            // Action button is disabled so that no group can be created or extended.
            if (isGroup.Equals(false))
            {
                anObject.FindButtonByName("Action").Enabled = false;
            }
            try
            {
                // Convert.ToInt32 turns a null index into 0, so a missing index compares against
                // the first column of the filter table.
                int columnindex = Convert.ToInt32(colSelect.ColumnIndex);
                FileHelper.WriteLogs("Augmented Reports Details Object Column " + columnindex + "," + colSelect.ColumnValue, Cntx.LogWriter, AlfaLogEntryType.INFO, null);

                List<string> changeList = new List<string>();
                bool isRange = false;
                // A value made of the Range prefix and a colon is read as a numeric interval
                // "low~high". A null value throws here and ends up in the catch below.
                if (colSelect.ColumnValue.StartsWith(RangeVariance.Range + ":"))
                {
                    isRange = true;
                    changeList = colSelect.ColumnValue.Replace(RangeVariance.Range + ":", string.Empty).Split('~').ToList();
                }
                foreach (AlfaDataSetRow row in filtertabletemp.Rows)
                {
                    if (isRange)
                    {
                        // The interval includes its low end and excludes its high end. For
                        // "10~20", a cell of 10 is kept and a cell of 20 is not. Both sides are
                        // parsed with the invariant culture, so the decimal point is always '.'.
                        if (Convert.ToDouble(row[columnindex].Datum, CultureInfo.InvariantCulture) >= Convert.ToDouble(changeList[0], CultureInfo.InvariantCulture) && Convert.ToDouble(row[columnindex].Datum, CultureInfo.InvariantCulture) < Convert.ToDouble(changeList[1], CultureInfo.InvariantCulture))
                        {
                            ds1.AddRow(row, false);
                        }
                    }
                    else
                    {
                        // Only the cell is trimmed before the exact, case-sensitive comparison;
                        // the picked value is used as it is.
                        if (row[columnindex].Datum.ToString().Trim() == colSelect.ColumnValue)
                        {
                            ds1.AddRow(row, false);
                        }

                    }
                }
                // Column 0 of the filter table is taken as the instance ID that is looked up again
                // below.
                List<string> idlsit = new List<string>();
                for (int i = 0; i < ds1.Rows.Count; i++)
                {
                    idlsit.Add(ds1.Rows[i][0].Datum.ToString());
                }
                // The stored list is copied before the current pick is appended, so the global
                // list keeps only the earlier picks.
                List<ColumnSelection> colSelectList = new List<ColumnSelection>(anObject.View.Activator.Globals["colSelectList"] as List<ColumnSelection>);
                colSelectList.Add(colSelect);
                FileHelper.WriteLogs("Augmented Reports Details Object Count " + ds1.Columns.Count + "," + ds1.Rows.Count.ToString() + " colSelectList Count " + colSelectList.Count.ToString(), Cntx.LogWriter, AlfaLogEntryType.INFO, null);


                // Quotes inside IDs are doubled for the SQL literal. For example, the IDs a and
                // O'B become the text a','O''B, which yields ID IN ('a','O''B').
                string idsadd = String.Join("','", idlsit.Select(id => id.Replace("'", "''")));
                AlfaSql sql = new AlfaSql(AugmentedAIDatasetClassName, "ID,Name", "");
                sql.Where = "ID IN ('" + idsadd + "')";

                AlfaDataSet ds = Cntx.GetDataSet(sql);
                AlfaDataSet res = new AlfaDataSet();
                // The result starts with the query's first two columns, ID and Name. Pick columns
                // are added after them, starting at index 2.
                res.Columns.Add(ds.Columns[0]);
                res.Info = new AlfaDataSetInfo();
                AlfaDataSetColInfo colInfo = res.Info.CreateColInfo(ds.Columns[0], 0);
                res.Columns.Add(ds.Columns[1]);
                colInfo = res.Info.CreateColInfo(ds.Columns[1], 1);

                AugmentedReportsXMLDef reportDefxml = anObject.View.Activator.Globals["AugmentedAIReportDefXml"] as AugmentedReportsXMLDef;
                int count = 2;
                // Each pick adds one centered column whose caption comes from the column name at
                // the pick's index in the filter table.
                colSelectList.ForEach(a =>
                {
                    string Caption = string.Empty;
                    string xmlname = string.Empty;
                    var isEditedCaption = false;

                    // A report field whose editable caption differs from its default caption
                    // supplies the caption text. It is used only if a row of Translateds also
                    // matches the column below.
                    reportDefxml?.augmentedReportsFields?.augmentedReportsFieldDef?.ForEach(row =>
                    {
                        int c = Convert.ToInt32(a.ColumnIndex);
                        if (reportDefxml.ClassName + "." + row.Name == filtertabletemp.Columns[c])
                        {
                            if (row.EditableCaption != row.Caption)
                            {
                                isEditedCaption = true;
                                xmlname = row.EditableCaption;
                            }
                        }
                    });

                    // Every matching translation row overwrites Caption. If no row matches, the
                    // column gets an empty caption.
                    foreach (AlfaDataSetRow row in Translateds.Rows)
                    {
                        string value = reportDefxml.ClassName + "." + row[0].Datum.ToString();
                        int coloumnindex = Convert.ToInt32(a.ColumnIndex);
                        if (value == filtertabletemp.Columns[coloumnindex])
                        {
                            // Indicator and RoleType rows keep the text in column 3 untranslated;
                            // other types pass it through TranslateMM. When column 3 is null, both
                            // fall back to the raw name in column 0.
                            if (isEditedCaption)
                            {
                                Caption = Tr.TranslateMM(xmlname);
                            }
                            else if (row[1].Datum.ToString() == "Indicator" || row[1].Datum.ToString() == "RoleType")
                            {
                                if (row[3].Datum != null)
                                {
                                    Caption = row[3].Datum.ToString();
                                }
                                else
                                {
                                    Caption = row[0].Datum.ToString();
                                }

                            }
                            else
                            {
                                if (row[3].Datum != null)
                                {
                                    Caption = Tr.TranslateMM(row[3].Datum.ToString());
                                }
                                else
                                {
                                    Caption = row[0].Datum.ToString();
                                }

                            }
                        }
                    }
                    res.Columns.Add(Caption);
                    colInfo = res.Info.CreateColInfo(Caption, count);
                    colInfo.Alignment = HorizontalAlignment.Center;

                    count++;
                });

                // One output row is made for each instance the query returned, not for each
                // filtered source row, so IDs with no instance are dropped.
                for (int i = 0; i < ds.Rows.Count; i++)
                {
                    AlfaDataSetRow newRow = res.AddEmptyRow();
                    newRow.Reference = ds.Rows[i].Reference;
                    // When the class settings give no image properties, the view manager's
                    // defaults for the class are used.
                    string imageProperties = Cntx.GetClassSettings(AugmentedAIDatasetClassName)?.ImageProperties;
                    if (string.IsNullOrWhiteSpace(imageProperties))
                    {
                        imageProperties = Cntx.ModelSource.ViewManager.GetDefaultImageProperties(AugmentedAIDatasetClassName);
                    }
                    string imgField = Cntx.GetInstanceImage(newRow.Reference, imageProperties, " ");
                    newRow[0].Set(ds.Rows[i][0]);
                    // The second column, whose header comes from the Name column, holds the
                    // instance image text rather than the name.
                    newRow[1].Set(imgField);


                    for (int j = 0; j < colSelectList.Count; j++)
                    {
                        // Every row shows the same picked values, which includes the raw range
                        // text for interval picks.
                        newRow[j + 2].Set(colSelectList[j].ColumnValue);
                    }
                }
                anObject.DataSet = res;
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the user then gets one translated message asking them
                // to start over, in place of the underlying error.
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
                throw new AlfaException(ExtensionsTr.Translate("Phase 2 and 3 of the Portfolio Diagnostics Report are no longer available. Please start over again.", true));
            }

        }
    }
}
