/*
 * Static helpers used to export reports, sharing no state. They create and delete a uniquely named
 * temporary directory and build file names with invalid characters replaced and the current time
 * appended. They zip files with paths relative to a directory and copy a named template out of the
 * internal document store. They also upload a finished file into the SYSTEM\USER_REPORTS folder,
 * creating it if needed, and tag the file with a display name, creation and expiry dates, and the
 * current user.
 */
using QuanoLix;
using AlfaCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Immutable;
using System.IO;
using System.IO.Compression;

namespace ITPlanSolution
{
    public class CustomReportExportManager
    {
        public CustomReportExportManager() { }

        public static string CreateTmpExportDir()
        {
            // The new id is appended to TmpPhysicalPath without adding a separator, so each call
            // gives a fresh directory.
            string exportTmpDir = AlfaRunTimeEnv.TmpPhysicalPath + AlfaGuid.New();
            Directory.CreateDirectory(exportTmpDir);
            return exportTmpDir;
        }

        /// <summary>
        /// Only the report-and-image part is filtered. With report "Q/1" and image "A", this gives
        /// "Q_1_A_" followed by the current time in dateFormat, so the format itself must produce
        /// valid file-name characters.
        /// </summary>
        public static string CreateTmpExportFileName(string reportName, string baseObjImage, string dateFormat)
        {
            string exportName = reportName + "_" + baseObjImage;
            exportName = FilterFileName(exportName);
            var dtNow = DateTime.Now;
            exportName = string.Format("{0}_{1}", exportName, dtNow.ToString(dateFormat));
            return exportName;
        }

        /// <summary>
        /// Replaces each character that the platform forbids in file names with an underscore, one
        /// character at a time.
        /// </summary>
        public static string FilterFileName(string fileName)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalidChars.Length; i++)
            {
                fileName = fileName.Replace(invalidChars[i], '_');
            }
            return fileName;
        }

        /// <summary>
        /// An empty name becomes Export_ followed by day, month, year, an underscore and hours,
        /// minutes and seconds. Entries are stored relative to outputDir, so its own path does not
        /// appear inside the archive.
        /// </summary>
        public static string CreateZipFile(AlfaStrArray fileNames, string outputDir, string aZipFileName)
        {
            if (aZipFileName == "")
            {
                var dtNow = DateTime.Now;
                aZipFileName = "Export_" + dtNow.Day.ToString("D2") + dtNow.Month.ToString("D2") + dtNow.Year.ToString() + "_" + dtNow.TimeOfDay.Hours.ToString("D2") + dtNow.TimeOfDay.Minutes.ToString("D2") + dtNow.TimeOfDay.Seconds.ToString("D2") + ".zip";
            }

            aZipFileName = outputDir + "\\" + aZipFileName;
            string relativeDir = outputDir + "\\";
            ZipUtils.UpdateZipFileWithRelativePath(aZipFileName, fileNames.GetAsArray(), relativeDir, "");
            return aZipFileName;
        }

        public static void DeleteTmpExportDir(string aDirName)
        {
            Directory.Delete(aDirName, true);
        }

        public static DocNodeInfo GetUserTemplate(AlfaModelSource ms, string aTemplateName)
        {
            string templatePath = @"IDOC:\SYSTEM\REPORT_TEMPLATES\" + aTemplateName;
            return ms.DocManager.FindDocumentByPath(templatePath);
        }

        /// <summary>
        /// Throws when the template is missing. Otherwise the download lands in tmpPath under the
        /// template's name and is then renamed to fileName; File.Move throws if that target already
        /// exists.
        /// </summary>
        public static string DownloadTemplateToFile(AlfaModelSource ms, string templateName, string tmpPath, string fileName)
        {
            var docInfoUserTemplate = GetUserTemplate(ms, templateName);
            if (docInfoUserTemplate == null)
            {
                throw new AlfaSolutionException(SolTr.Translate($"Template: {templateName} for report is not found."));
            }
            ms.DocManager.DownloadDocumentToFolder(docInfoUserTemplate, tmpPath);
            fileName = tmpPath + "\\" + fileName;
            System.IO.File.Move(tmpPath + "\\" + templateName, fileName);
            return fileName;
        }

        /// <summary>
        /// Uses two in-memory transactions, one to upload the file and one to set its attributes.
        /// Each is ended with bDone still false if its body throws.
        /// </summary>
        public static void UploadReportFile(AlfaModelSource ms, string tmpDir, string fileName, string showName)
        {
            ms.StartInMemoryTransaction(true);
            bool bDone = false;
            AlfaReference exportedFileRef = AlfaReference.Empty;
            try
            {
                AlfaReference tmpFolderRef = GetUserPublicationFolder(ms);
                DocNodeInfo newDocInfo = new DocNodeInfo(DocNodeType.Document, tmpFolderRef);
                exportedFileRef = ms.DocManager.UploadDocument(newDocInfo, fileName).Reference;
                bDone = true;
            }
            finally
            {
                ms.EndInMemoryTransaction(bDone, false);
            }
            if (exportedFileRef == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("A document cannot be created for the configured report."));
            }
            ms.StartInMemoryTransaction(true);
            bDone = false;
            try
            {
                ms.GetInstanceForUpdate(new AlfaInstRef(exportedFileRef));
                ms.PutValue(exportedFileRef, "SHOW_NAME", showName);
                ms.PutValue(exportedFileRef, "CREATION_DATE", DateTime.Now.Date);
                // The expiry is set three days after today's date.
                ms.PutValue(exportedFileRef, "EXPIRE_DATE", DateTime.Now.Date.AddDays(3));
                ms.AddRelation(exportedFileRef, "USER", ms.Context.GetCurrentUser().Reference);
                bDone = true;
            }
            finally
            {
                ms.EndInMemoryTransaction(bDone, false);
            }
        }

        /// <summary>
        /// Finds or creates SYSTEM at the top level and then USER_REPORTS inside it, and throws if
        /// either creation returns null.
        /// </summary>
        public static AlfaReference GetUserPublicationFolder(AlfaModelSource ms)
        {
            DocNodeInfo node = ms.DocManager.FindFolderByName(null, "SYSTEM");
            if (node == null) node = ms.DocManager.CreateFolder(null, "SYSTEM", null);
            if (node == null) throw new AlfaSolutionException(Tr.Translate("The 'SYSTEM' folder does not exist in the Internal Document Selector."));

            DocNodeInfo tmpFolderInfo = ms.DocManager.FindFolderByName(node, "USER_REPORTS");
            if (tmpFolderInfo == null) tmpFolderInfo = ms.DocManager.CreateFolder(node, "USER_REPORTS", null);
            if (tmpFolderInfo == null) throw new AlfaSolutionException(Tr.Translate("The folder SYSTEM\\USER_REPORTS does not exist in the Document Explorer."));

            return tmpFolderInfo.Reference;
        }
    }
}
