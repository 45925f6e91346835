/*
 * Attaches uploaded files to model objects: the file is first uploaded into a document folder,
 * then a separate attachment instance records its name, type, owning object and document
 * reference. Snapshots go into ALFA_SNAPSHOTS under SYSTEM, and both folders are created when
 * missing. The upload and the attachment creation each run in their own transaction.
 */
using QuanoLix;
using AlfaCore;
using System;

namespace ITPlanSolution {

    public class DocumentAttachmentManager {
        /// <summary>
        /// Class of the instances that UploadFile creates to link an object to its document.
        /// </summary>
        public static string DocAttachmenClass ="ALFA_DOC_ATTACHMENT";

        IAlfaContext cntx;

        public DocumentAttachmentManager(IAlfaContext aCntx) {
            cntx =aCntx;
        }

        /// <summary>
        /// Uploads the file as a snapshot of the object. !The aDocName can be duplicated!
        /// </summary>
        public void CreateSnapshot(AlfaReference anObj, string aDocName,string aFileName) {
            DocNodeInfo folder = GetSnapshotFolder();
            // The attachment reference returned by UploadFile is dropped here.
            UploadFile(anObj,aDocName, "Snapshot",aFileName,folder);
        }

        public AlfaReference UploadFile(AlfaReference anObj, string aDocName,string aDocType,string aFileName, DocNodeInfo aFolder) {
             cntx.StartTransaction();
            // Stays false if UploadDocument throws, so the finally block ends the transaction with
            // false.
            bool isOk=false;
            AlfaReference     docRef =AlfaReference.Empty;
            try {
                            docRef = cntx.ModelSource.DocManager.UploadDocument(aFolder,aFileName,null,default(DateTime?),null,null).Reference;
                isOk =true;
            }
            finally {
                cntx.EndTransaction(isOk);
            }

            // The upload transaction has already ended here, so a null reference throws before the
            // second transaction starts.
            if(docRef ==null) {
                throw new AlfaSolutionException(SolTr.Translate("The document cannot be uploaded to the Internal Document Selector."));
            }

            cntx.StartTransaction();
             isOk=false;
            try {
                AlfaInstance instance = cntx.CreateInstance(DocAttachmenClass);
                instance.PutValue("NAME", aDocName);
                instance.PutValue("TYPE", aDocType);
                instance.PutValue("OBJECT", anObj);
                instance.PutValue("DOCUMENT", docRef);
                
                isOk =true;
                // The finally block still runs after this return, ending the transaction with true
                // before the caller gets the reference.
                return instance.Reference;
            } finally {
                cntx.EndTransaction(isOk);
            }

        }

        public DocNodeInfo GetSnapshotFolder() {
            AlfaModelSource msource =cntx.ModelSource;
            // Looking up before creating means later calls reuse the existing folder instead of
            // adding another.
            DocNodeInfo folder = msource.DocManager.FindFolderByName(null,"SYSTEM");
            if (folder == null) {
                folder = msource.DocManager.CreateFolder(null,"SYSTEM",null);
            }
            if (folder == null) {
                throw new AlfaSolutionException(AlfaCore.Tr.Translate("The 'SYSTEM' folder does not exist in the Internal Document Selector."));
            }

            DocNodeInfo userReports = msource.DocManager.FindFolderByName(folder,"ALFA_SNAPSHOTS");
            if (userReports == null) {
                userReports = msource.DocManager.CreateFolder(folder,"ALFA_SNAPSHOTS",null);
            }

            if (userReports == null) {
                throw new AlfaSolutionException(AlfaCore.Tr.Translate("The folder SYSTEM\\USER_REPORTS does not exist in the Internal Document Selector."));
            }
            return userReports;
        }

    }
}
