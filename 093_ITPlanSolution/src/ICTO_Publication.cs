/*
 * Exports data for the user: it builds an export definition from the call's arguments, writes a
 * timestamped XML export into a temporary directory, zips it, and uploads the zip as a document
 * into the user's publication folder through ICTO_PublicationIntern. The temporary directory is
 * deleted whether or not the upload succeeds. The uploaded document is then opened for update in
 * an in-memory transaction. There it gets a show name, a creation date and an expiry date three
 * days later, plus a relation to the requesting user.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PublicationHandler")]
    public class ICTO_Publication : AlfaExecutable
    {
        #region  Constructors

        public ICTO_Publication()
            : base()
        {
        }

        #endregion

        [AlfaMethod("PublicationHandler", "OnExport")]
        public void CreateExport(AlfaRPCObject anObject)
        {
            AlfaModelSource aModelSource = Cntx.ModelSource;
            // A null definition ends the call quietly, so no temporary directory is created.
            AlfaExportDef anExportDef = AlfaExportDef.CreateFromXml(aModelSource, anObject.Args);

            if (anExportDef == null) // "Cancel" is selected, no export definition is selected.
                return;
            AlfaReference user = anObject.User;
            // Create export
            anExportDef.Header.FullDatabase = false;
            string sDirPath = AlfaExportImport.CreateTmpExportDir();
            // Generate a human readable but unique file name:
            DateTime aDateTime = System.DateTime.Now;
            // Day and month are padded to two digits and the year is left unpadded; hour, minute
            // and second take two digits and milliseconds three, giving the form
            // Export_DDMMYYYY_HHMMSSmmm.
            string fileName = "Export_" + aDateTime.Day.ToString("D2") + aDateTime.Month.ToString("D2") + aDateTime.Year.ToString() + "_" +
                aDateTime.Hour.ToString("D2") + aDateTime.Minute.ToString("D2") + aDateTime.Second.ToString("D2") + aDateTime.Millisecond.ToString("D3");
            // The backslash join puts the XML inside the temporary directory, which the finally
            // block below removes.
            anExportDef.Header.OutputFile = sDirPath + "\\" + fileName + ".xml";

            // Assigned only inside the try, so an exception there propagates after cleanup and the
            // null check below only sees a completed upload call.
            AlfaReference documentRef;
            try
            {
                ICTO_PublicationIntern aPublicationIntern = new ICTO_PublicationIntern(Cntx);
                aPublicationIntern.ExportToFile(anExportDef);

                // The zip reuses the timestamped base name, and the returned name is what gets
                // uploaded.
                string sPublicationFileName = aPublicationIntern.CreatePublicationZip(anExportDef, fileName + ".zip");

                AlfaReference anUserPublicationFolderRef = aPublicationIntern.GetUserPublicationFolder();
                var PublicationLevelNode = aModelSource.DocManager.GetNodeInfoFromRef(anUserPublicationFolderRef);
                documentRef = aModelSource.DocManager.UploadDocument(PublicationLevelNode, sPublicationFileName, null, null, null,null).Reference;
            }
            finally
            {
                // The temporary folder is removed in every case, also when the upload
                // returned no document or an error occurred.
                AlfaExportImport.DeleteTmpExportDir(sDirPath);
            }
            if (documentRef == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("The publication cannot be created."));
            }
            // The transaction commits only if trstate reaches true, so a missing document or any
            // failing write ends it without committing.
            aModelSource.StartInMemoryTransaction(true);
            bool trstate = false;
            try
            {
                AlfaInstRef documentRefIns = new AlfaInstRef(documentRef);
                aModelSource.GetInstanceForUpdate(documentRefIns);
                AlfaInstance anInst = documentRefIns.Instance;
                if (anInst == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The document cannot be found."));
                }
                anInst.PutValue("SHOW_NAME", anExportDef.Name);
                // aDateTime is the same moment used in the file name; only its date part is
                // stored, and the expiry falls three days after it.
                anInst.PutValue("CREATION_DATE", aDateTime.Date);
                anInst.PutValue("EXPIRE_DATE", aDateTime.Date.AddDays(3));
                // Add relation to the user who created the publication
                aModelSource.AddRelation(documentRef, "USER", user);
                trstate = true;
            }
            finally
            {
                aModelSource.EndInMemoryTransaction(trstate, false);
            }
        }
    }
}
