/*
 * Copies a stored document belonging to a Visio diagram to the export path: ".vsd" takes the
 * diagram document, ".zip" takes its web content document, and any other extension writes nothing.
 * An empty reference yields a zero-length file; otherwise the document is downloaded to the
 * temporary folder and moved to the target path.
 */
using System.IO;

using QuanoLix;

namespace PrideRen;

/// <summary>
///     Export the document that is the picture of a Visio diagram.
/// </summary>
public class AlfaPresentationVisioDiagramExport : AlfaPresentationExport
{
    private AlfaPresentationVisioDiagram pvdObject;

    public AlfaPresentationVisioDiagramExport(AlfaPresentationVisioDiagram anObject) : base(anObject)
    {
        pvdObject = anObject;
    }

    public override void CreateExportFileWeb(string fileName, string fileExt, AlfaActionInfo anInfo)
    {
        switch (fileExt)
        {
            case ".vsd":
                {
                    AlfaReference docRef = pvdObject.GetDocDiagramReference();
                    CreateFileFromDocument(docRef, fileName);
                }
                break;
            case ".zip":
                {
                    AlfaReference docWebRef = pvdObject.GetDocWebContentReference();
                    CreateFileFromDocument(docWebRef, fileName);
                }
                break;
        }
    }

    public void CreateExportFileWin(nint hWnd, string fileName, string fileExt)
    {
        // Reuses the web export with an empty action info, which that method never reads.
        AlfaActionInfo actionInfo = new();
        CreateExportFileWeb(fileName, fileExt, actionInfo);
    }

    private void CreateFileFromDocument(AlfaReference aDocRef, string aFileName)
    {
        if (aDocRef.IsEmpty)
        {
            FileInfo fi2 = new(aFileName);
            fi2.Create().Close();
        }
        else
        {
            string tempPath = AlfaCore.AlfaRunTimeEnv.TmpPhysicalPath;
            AlfaCore.DocNodeInfo docNodeInfo = pvdObject.ModelSource.DocManager.GetNodeInfoFromRef(aDocRef);
            string fileName = tempPath + docNodeInfo.Name;
            pvdObject.ModelSource.DocManager.DownloadDocumentToFolder(docNodeInfo, tempPath);
            FileInfo fi = new(fileName);
            FileInfo fiNew = new(aFileName);
            // FileInfo.MoveTo without an overwrite flag throws when the destination exists, so an
            // earlier file at that path is removed first.
            if (fiNew.Exists)
                fiNew.Delete();
            fi.MoveTo(aFileName);
        }
    }
}
