/*
 * Finds or creates the IDOC:\SYSTEM\DCT document folder, uploads files into it and turns document
 * references into node information. UploadIntoIdoc calls GetDCTFolder first, so the folder chain
 * exists before the upload. GetUploadedFiles goes through GetDocNodeInfo to wrap one document as a
 * single uploaded-file entry. Each method works through an AlfaDocMan created on the context's
 * model source.
 */
#region using

using System;
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;

#endregion using

namespace Briritor.Extensions.Core.DCT
{
    public class DCTDocManager
    {
        public static DocNodeInfo GetDCTFolder(IAlfaContext aCntx)
        {
            AlfaDocMan oAlfaDocMan = new AlfaDocMan(aCntx.ModelSource);
            var folderName = "DCT";
            var parentFolderPath = @"IDOC:\SYSTEM\";
            var idocfolderPath = parentFolderPath + folderName;
            var parentFolder = oAlfaDocMan.FindFolderByPath(parentFolderPath);
            var idocfolder = oAlfaDocMan.FindFolderByPath(idocfolderPath);
            bool isAlreadyCreated = false;

            // When the path lookup finds nothing, the method first checks folders created in the
            // current in-memory transaction, so a DCT folder created there earlier is reused
            // instead of being created again. Each folder's PATH is compared with any trailing
            // backslash trimmed.
            if (idocfolder == null || AlfaReference.IsNullOrEmpty(idocfolder.Reference))
            {
                var folderClass = aCntx.FindClassByName("ALFA_IDOC_FOLDER");
                // The loop does not stop at the first match, so the last matching instance wins.
                foreach (AlfaInstance inst in aCntx.ModelSource.MemTransaction.CreatedInstances)
                {
                    if (inst.Class.Id == folderClass.Id && aCntx.GetStrValue(inst, "PATH").TrimEnd("\\").Equals(idocfolderPath))
                    {
                        idocfolder = oAlfaDocMan.FindDocumentByReference(inst.Reference);
                        isAlreadyCreated = true;
                    }
                }

                if (!isAlreadyCreated)
                {
                    // If the SYSTEM folder is missing, it is created under the IDOC root first,
                    // because the DCT folder needs an existing parent.
                    if (parentFolder == null)
                    {
                        var idocRootFolder = oAlfaDocMan.FindFolderByPath(@"IDOC:\");
                        parentFolder = oAlfaDocMan.CreateFolder(idocRootFolder, "SYSTEM", null);
                    }

                    idocfolder = oAlfaDocMan.CreateFolder(parentFolder, folderName, null);
                }
            }

            return idocfolder;
        }

        /// <summary>
        /// Builds the uploaded files list for the given document reference.
        /// </summary>
        private UploadedFilesArray GetUploadedFiles(IAlfaContext aCntx, string sAlfaFileRef)
        {
            DocNodeInfo oDocNodeInfo = GetDocNodeInfo(aCntx.ModelSource, sAlfaFileRef);

            UploadedFilesArray oUploadedFilesArray = new UploadedFilesArray();
            // An empty or unresolved reference returns an empty array, not null.
            if (oDocNodeInfo == null)
            {
                return oUploadedFilesArray;
            }

            //Prepare UploadedFile
            UploadedFile ufWord = new UploadedFile();
            ufWord.FileName = oDocNodeInfo.Name;
            ufWord.PhysFilePath = oDocNodeInfo.Path;

            oUploadedFilesArray.Add(ufWord);

            return oUploadedFilesArray;
        }

        public static DocNodeInfo GetDocNodeInfo(AlfaModelSource oAlfaModelSource, string sAlfaFileRef)
        {
            AlfaDocMan oAlfaDocMan = new AlfaDocMan(oAlfaModelSource);

            AlfaReference oAlfaRef = new AlfaReference(sAlfaFileRef);
            // An empty reference returns null without asking the document manager.
            if (AlfaReference.IsNullOrEmpty(oAlfaRef))
            {
                return null;
            }

            DocNodeInfo oDocNodeInfo = oAlfaDocMan.GetNodeInfoFromRef(oAlfaRef);

            return oDocNodeInfo;
        }

        public static AlfaReference UploadIntoIdoc(IAlfaContext aCntx, string filePath,string fileName)
        {
            DocNodeInfo oFolderNodeInfo = GetDCTFolder(aCntx);
            AlfaDocMan oAlfaDocMan = new AlfaDocMan(aCntx.ModelSource);
            return oAlfaDocMan.UploadDocument(oFolderNodeInfo, filePath, fileName).Reference;
        }
    }
}
