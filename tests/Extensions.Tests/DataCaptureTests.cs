/*
 * Writes a data capture workbook with Utility.CreateXlxs and reads it back with
 * Utility.GetExcelInfo. It checks the runtime template reference, stored as a document property,
 * and the single row of the export sheet. During the test the global model source is the host's,
 * and in finally the previous one is restored and the temp folder deleted. A second test checks
 * the status view report: after selecting or unselecting all properties, its first field's
 * inclusion flag must match a definition freshly saved from the same property table.
 */
using System.Collections.Generic;
using System.IO;
using AlfaCore;
using Briritor.Extensions.Core;
using Briritor.Extensions.Core.DCT;
using QuanoLix;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 021: the data capture template's workbook, as the export writes it (the Export sheet and the
    /// runtime template's reference as a document property), is read back by the import's first
    /// step: the runtime template reference and the rows of the Export sheet.
    /// </summary>
    public class DataCaptureTests
    {
        [Fact]
        public void TheImportReadsTheRuntimeTemplateAndTheRowsOfTheExportedWorkbook()
        {
            var host = new ExtensionHost();
            AlfaModelSource previous = AlfaRunTimeEnv.ModelSource;
            // The global model source is replaced for the whole test and put back in finally, so
            // later tests see the value they had before.
            AlfaRunTimeEnv.ModelSource = host.MS;
            string dir = Path.Combine(Path.GetTempPath(), "dct021" + System.Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            try
            {
                var export = new ExcelDataSet { DataValidation = false, Visible = true };
                export.ds = new AlfaDataSet { Name = DCTExcelSheetConstants.DCTSheetName };
                export.ds.AddColumn("Operation", AlfaValueType.String, false);
                export.ds.AddColumn("Name", AlfaValueType.String, false);
                export.ds.Info = new AlfaDataSetInfo();
                // Each column info gives a column's index, 0 and 1, matching the order in which
                // the columns were added.
                export.ds.Info.CreateColInfo("Operation", 0);
                export.ds.Info.CreateColInfo("Name", 1);
                AlfaDataSetRow row = export.ds.AddEmptyRow();
                row[0].Set("Create");
                row[1].Set("Billing");

                // The reference is stored in its string form under RuntimeTemplateReference and
                // must be equal to the original after it is read back.
                var rtdct = new AlfaReference(4711, 12, 0);
                var ctx = new DCTCntx
                {
                    Cntx = host.MS.Context,
                    DataCaptureTemplate = new DataCaptureTemplate { FileNameBase = "Apps" },
                    tempDir = dir,
                };
                string file = Utility.CreateXlxs(ctx, new ExcelDataSetArray { export },
                    new Dictionary<string, string> { { DCTExcelSheetConstants.RuntimeTemplateReference, rtdct.ToString() } });

                ExcelInfo info = Utility.GetExcelInfo(new AlfaDataSetExcelReaderEx(file));
                Assert.Equal(rtdct, info.RTTReference);
                Assert.NotNull(info.dsExport);
                Assert.Equal(1, info.dsExport.Count);
                Assert.Equal("Create", info.dsExport.GetString(0, "Operation"));
                Assert.Equal("Billing", info.dsExport.GetString(0, "Name"));
            }
            finally
            {
                AlfaRunTimeEnv.ModelSource = previous;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SelectAllAndUnselectAllKeepTheStatusViewsFieldsInStepWithItsPropertyTable()
        {
            var def = new DCTStatusViewReportDef();
            // A null class gives the property table's columns with no rows; a single unselected
            // Status row is then added and saved as the layout.
            AlfaDataSet props = def.CreatePropsDataSet(new ExtensionHost().MS, null);
            props.AddEmptyRow();
            props.PutValue(0, "Name", "Status");
            props.PutValue(0, DCTStatusViewReportDef.PropSelectedCol, new AlfaBoolValue(false));
            def.SaveLayout(props);

            foreach (bool selectAll in new[] { true, false })
            {
                // In each pass the selection in the table is changed first; def's first field is
                // then compared with a fresh definition saved from that same table, once for
                // select all and once for unselect all.
                if (selectAll) def.SelectAllProps(props); else def.UnselectAllProps(props);
                // the fields as saving the property table now gives them
                var saved = new DCTStatusViewReportDef();
                saved.SaveLayout(props);
                Assert.Equal(saved.OrderedFields.FieldDef[0].IsIncludedInDataSet, def.OrderedFields.FieldDef[0].IsIncludedInDataSet);
            }
        }
    }
}
