/*
 * Exports an HTML presentation. ".html" writes the exported HTML to the file as UTF-8; ".zip"
 * builds an archive under a process-wide lock; other extensions write nothing. In web server mode,
 * the output name is always added to the object's temporary files, and XML export delegates to the
 * HTML object.
 */
using QuanoLix;
using AlfaCore;
using System.IO;
using System.Text;

namespace PrideRen
{
    public class AlfaPresentationHtmlExport : AlfaPresentationExport
    {
        private AlfaPresentationHtml presHtml;

        public AlfaPresentationHtmlExport(AlfaPresentationHtml aPresHtml) :
            base(aPresHtml)
        {
            presHtml = aPresHtml;
        }

        public override void CreateExportFileWeb(string fileName, string fileExt, AlfaActionInfo anInfo)
        {
            // Extension matching is case-sensitive, so ".HTML" writes nothing.
            switch (fileExt)
            {
                case ".html":
                    string htmlFileContent = "";
                    // Without an HTML object, an empty file is still written.
                    if (presHtml != null)
                    {
                        htmlFileContent = presHtml.GetExportHtml(anInfo);
                    }
                    FileInfo fileInfo = new FileInfo(fileName);
                    // FileInfo.Create replaces any existing file, and Encoding.UTF8 makes the
                    // writer emit a byte order mark.
                    using (StreamWriter writer = new StreamWriter(fileInfo.Create(), Encoding.UTF8))
                    {
                        writer.Write(htmlFileContent);
                        writer.Flush();
                    }
                    break;

                case ".zip":
                    // This is the same lock the dataset export uses, so zip archives from either
                    // class are built one at a time.
                    lock (typeof(AlfaPresentationExport))
                    {
                        presHtml.CreateZipArchive(fileName);
                    }
                    break;
            }

            if (AlfaRunTimeEnv.AlfaMode == AlfaMode.WebServerMode)
            {
                presObect.TmpFiles.Add(fileName);
            }
        }

        protected override AlfaStrArray GetExternalFilesForXmlExport()
        {

            return presHtml.GetExternalFilesForXmlExport();
        }

        protected override string GetTextXmlExport()
        {
            return presHtml.GetTextXmlExport();
        }
    }
}
