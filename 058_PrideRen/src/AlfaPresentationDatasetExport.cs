/*
 * Writes a presentation dataset to a file whose format follows the extension: spreadsheet, HTML,
 * CSV through a temporary spreadsheet, zip archive, slide presentation or PDF. Arguments are
 * validated first. A filter summary is attached only when IncludeFilterSummary is set and a view
 * exists. In web server mode, the output name is registered in the object's TmpFiles after the
 * switch, for listed and unlisted extensions alike. XML export delegates to the dataset object and
 * returns an empty string when there is no data.
 */
using System;
using System.IO;
using System.Runtime;
using System.Data;
using QuanoLix;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation.DataShaping;
using PrideRen.PowerPoint;
using Aspose.Cells;

namespace PrideRen
{
    public class AlfaPresentationDatasetExport : AlfaPresentationExport
    {
        private AlfaPresentationDataSet presDs;
        private string serializedFilterExpr;
        private DataShapingSortInformation[] sortingInfo;
        private int[] filteredRowsKeys;

        public AlfaPresentationDatasetExport(AlfaPresentationDataSet aPresDs) :
            base(aPresDs)
        {
            presDs = aPresDs;
        }

        public override void CreateExportFileWeb(string fileName, string fileExt, AlfaActionInfo anInfo)
        {
            ValidateExportArguments(fileExt, anInfo);
            AlfaDataSet dataSetInstance = presDs.DataSet;

            // Matching is done on the lowercased extension, so ".XLSX" and ".Csv" select the same
            // cases as their lowercase forms.
            switch (fileExt.ToLowerInvariant())
            {
                case ".xls":
                case ".xlsx":
                    FileInfo fileInfo = new FileInfo(fileName);

                    // The XLS data check follows the extension of the target file name rather than
                    // fileExt, so it runs only when the name itself ends in .xls in any case.
                    if (fileInfo.Extension.ToLowerInvariant().Equals(".xls"))
                    {
                        AlfaDataSetExcelWriter.CheckDataSet(dataSetInstance);
                    }

                    AlfaViewSummary filterSummary = null;

                    if (presDs.IncludeFilterSummary && presDs.View != null)
                    {
                        filterSummary = presDs.View.GetViewSummary(false);        
                    }

                    AlfaDataSetExcelWriter writer = new AlfaDataSetExcelWriter(presDs.ModelSource, presObect.RenderSettings);

                    // The writer's XLS flag comes from fileExt, so ".xls" gives true and ".xlsx"
                    // gives false.
                    writer.IsXLS = fileExt.ToLowerInvariant() == ".xls" ? true : false;
                    writer.Caption = caption;
                    writer.SubCaption = subCaption;
                    // Captions and header/footer are set only on this writer; the CSV writer below
                    // gets none of them.
                    writer.AddHeaderFooter = true;
                    writer.IsDataQualityView = presObect.IsDataQualityView;
                    
                    writer.WriteXls(fileName, dataSetInstance, presDs.Legend, filterSummary);

                    // After a large write, the large object heap is compacted once by the next
                    // full collection, which is forced right away; CompactOnce then reverts to the
                    // default mode.
                    GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                    GC.Collect();
                    break;

                case ".html":
                    AlfaViewSummary htmlFilterSummary = null;

                    if (presDs.IncludeFilterSummary && presDs.View != null)
                    {
                        htmlFilterSummary = presDs.View.GetViewSummary(false);
                    }

                    AlfaDataSetHtmlWriter htmlWriter = new AlfaDataSetHtmlWriter(presDs.ModelSource, presObect.RenderSettings);
                    htmlWriter.Caption = caption;
                    htmlWriter.SubCaption = subCaption;
                    htmlWriter.WriteHtml(fileName, dataSetInstance, presDs.Legend, htmlFilterSummary);
                    break;

                case ".csv":
                    // CSV is produced by first writing a workbook to a unique name in the target
                    // directory, then converting it with Aspose.Cells, then deleting it.
                    // Each CSV export uses its own temporary name.
                    string tmpFileName = Path.Combine(Path.GetDirectoryName(fileName), "ExportXLS_" + Guid.NewGuid().ToString("N") + ".xls");
                    FileInfo tmpfileInfo = new FileInfo(tmpFileName);

                    //Write to a temporary xls file
                    AlfaViewSummary datasetFilterSummary = null;

                    if (presDs.IncludeFilterSummary && presDs.View != null)
                    {
                        datasetFilterSummary = presDs.View.GetViewSummary(false);
                    }
                    
                    AlfaDataSetExcelWriter dsExcelwriter = new AlfaDataSetExcelWriter(presDs.ModelSource, presObect.RenderSettings);
                    dsExcelwriter.IsDataQualityView = presObect.IsDataQualityView;
                    dsExcelwriter.WriteXls(tmpFileName, dataSetInstance, presDs.Legend, datasetFilterSummary);

                    GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                    GC.Collect();

                    // Aspose.Cells reopens the temporary workbook and saves it as CSV under the
                    // requested name, and only then is the temporary file deleted.
                    Workbook book = new Workbook(tmpFileName);
                    book.Save(fileName, SaveFormat.Csv);
                    File.Delete(tmpFileName);
                    break;

                case ".zip":
                    // The lock is taken on the shared base type, so zip creation is serialized
                    // across every export instance in the process, including the HTML export that
                    // locks on the same type.
                    lock (typeof(AlfaPresentationExport))
                    {
                        presDs.CreateZipArchive(fileName);
                    }

                    GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                    GC.Collect();
                    break;

                case ".pptx":
                    (string pptCaption, string pptSubCaption) = GetCaptionAndSubCaption();
                    // The cell count is checked before any slides are built.
                    CheckCellsNumber(presDs);
                    var summaryItems = GetViewSummaryItems();
                    new DataSetPPPresentation(presDs, pptCaption, pptSubCaption, summaryItems).Export(fileName);
                    break;

                case ".pdf":

                    // A PDF is written only when the action info carries an ExportPageSetup;
                    // otherwise this case ends without output.
                    var pageSetup = anInfo.Argument as ExportPageSetup;
                    if (pageSetup != null)
                    {
                        (string dsCaption, string dsSubCaption) = GetCaptionAndSubCaption();
                        var dsSummaryItems = GetViewSummaryItems();

                        // The PDF exporter is disposed as soon as Export returns or throws.
                        using (DataSetPDFExporter pdfExporter = new DataSetPDFExporter(presDs, dsCaption, dsSubCaption, dsSummaryItems))
                        {
                            pdfExporter.Export(pageSetup, fileName);
                        }
                    }

                    break;
            }

            if (AlfaRunTimeEnv.AlfaMode == AlfaMode.WebServerMode)
            {
                // In web server mode, the produced file is recorded with the object's temporary
                // files.
                presObect.TmpFiles.Add(fileName);
            }
        }

        protected override AlfaStrArray GetExternalFilesForXmlExport()
        {

            return presDs.GetExternalFilesForXmlExport();
        }

        protected override string GetTextXmlExport()
        {
            // A missing or empty dataset yields an empty string without calling into the
            // presentation object.
            if (presDs.DataSet == null || presDs.DataSet.Count == 0)
                return "";
            else
                return presDs.GetTextXmlExport();
        }
    }
}
