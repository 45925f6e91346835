/*
 * Wizard step handler that imports a service definition file. On entering the view it limits the
 * upload control to the file extension configured for the view's stereotype class. It also
 * restores, and locks, files that were already accepted on an earlier pass. On exit it records the
 * uploaded files in the wizard's globals and uses the first file to create a service, through the
 * OpenAPI path for JSON or the WSDL path. Any other file, or no file, sets an error and clears the
 * globals. The globals entry keyed by the control name serves as the marker that the step is done.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution.OpenAPI;
using System;
using System.IO;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class SVC_ImportFile_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// This is the upload control's ID. It is also the key under which the uploaded files are
        /// kept in the wizard's globals.
        /// </summary>
        String _FileControl = "flSelSvcDefinitionFiles";

        //Event handler to Enter View on Import Service File Assistant
        #region OnEnterView
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The class name is parsed out of the stereotype name and used to look up the
                // accepted file extension.
                string stereotypeName = ((AlfaView)aView).StereotypeName;
                String className = String.Empty;
                AlfaClass.ParseClassName(stereotypeName, ref className);

                TechServiceManager manager = new TechServiceManager(Cntx) 
                    {
                        BaseClass = Cntx.FindClassByName("Service"),
                    };
                TechServiceManagerXML txmlManager = manager.ReadTechSvcManagerXML();
                string fileExt = manager.GetFileExtensionForStereotype(className, txmlManager);

                AlfaControl uploadCtrl = aView.FindControl(_FileControl) as AlfaControl;
                if (uploadCtrl != null)
                    uploadCtrl.AcceptFiles = fileExt ?? "";

                // This runs after the extension is set, so a revisited step shows the earlier
                // upload disabled.
                PrepareFileControl(aView);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
        #endregion

        //Event handler to Exit View on Import Service File Assistant
        #region OnExitView
        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                // Once the files are recorded in the wizard globals, leaving the step again does
                // not import a second time.
                if (StepCompleted(aView))
                    return;

                UploadedFilesArray uploadedFiles;
                AlfaControl uploadCtrl = aView.FindControl("flSelSvcDefinitionFiles") as AlfaControl;
                if (uploadCtrl == null)
                    return;
                uploadedFiles = uploadCtrl.UserData as UploadedFilesArray;
                ((AlfaWizard)((AlfaPresentationObject)aView).Activator).Globals[_FileControl] = uploadedFiles;

                // The new service is attached to the instance referenced by the base object's
                // "Owner" property.
                AlfaReference aSvcReference = Cntx.GetInstance(aView.BaseReference).GetRefValue("Owner").Datum;

                string stereotypeName = ((AlfaView)aView).StereotypeName;
                String className = String.Empty;
                AlfaClass.ParseClassName(stereotypeName, ref className);

                TechServiceManager teManager = new TechServiceManager(Cntx);
                TechServiceManagerXML txmlManager = teManager.ReadTechSvcManagerXML();
                string fileExt = teManager.GetFileExtensionForStereotype(className, txmlManager);

                if (uploadedFiles != null)
                {
                    // Only the first uploaded file is imported, and any further files are ignored.
                    var fileInfo = new FileInfo(uploadedFiles[0].PhysFilePath);
                    AlfaStrArray arr = new AlfaStrArray() { uploadedFiles[0].PhysFilePath };
                    
                    // FileInfo.Extension includes the leading dot, so a match needs the configured
                    // extension to include it too. For example, "api.JSON" with ".json" configured
                    // matches, because the comparison ignores case.
                    if (String.Equals(fileInfo.Extension, ".json", StringComparison.OrdinalIgnoreCase)
                        && string.Equals(fileInfo.Extension, fileExt, StringComparison.OrdinalIgnoreCase))
                    { 
                        OpenAPIManager oaManager = new OpenAPIManager();
                        var actionInfo = new AlfaActionInfo
                        {
                            Reference = aView.BaseReference,
                            ResultFiles = new AlfaStrArray() { arr },
                            ClassName = ((AlfaView)aView).StereotypeName,
                        };

                        oaManager.CreateServiceFromOpenAPI(actionInfo, Cntx, aSvcReference);
                    }
                        
                    else if (String.Equals(fileInfo.Extension, ".wsdl", StringComparison.OrdinalIgnoreCase)
                        && string.Equals(fileInfo.Extension, fileExt, StringComparison.OrdinalIgnoreCase))
                    {
                        // "ServiceOperation" is passed as the class name for the operations
                        // created from the WSDL.
                        SolutionFactory.CreateServiceManager(Cntx).CreateServiceFromWSDL(aSvcReference, arr, aView.BaseReference, ((AlfaView)aView).StereotypeName, "ServiceOperation");
                    }
                    else
                    {
                        bRes = false;
                        string message = string.Format(SolTr.Translate("You must select a valid {0} file to import."), fileExt);
                        aView.ErrorState.SetError(message);
                        aView.ErrorState.Error = AppError.Error;
                        ((AlfaWizard)((AlfaPresentationObject)aView).Activator)?.Globals.Clear();
                        return;
                    }
                }
                else
                {
                    bRes = false;
                    string message = string.Format(SolTr.Translate("You must select a valid {0} file to import."), fileExt);
                    aView.ErrorState.SetError(message);
                    aView.ErrorState.Error = AppError.Error;
                    ((AlfaWizard)((AlfaPresentationObject)aView).Activator)?.Globals.Clear();
                }
                
            }
            catch (Exception exc)
            {
                bRes = false;
                aView.ErrorState.Set(exc, AppError.Error);
                ((AlfaWizard)((AlfaPresentationObject)aView).Activator)?.Globals.Clear();
            }
        }
        #endregion

        /// <summary>
        /// Returns true when any non-null value is stored under the control key, whatever its type.
        /// </summary>
        private Boolean StepCompleted(IAlfaView aView)
        {
            if (((AlfaWizard)((AlfaPresentationObject)aView)?.Activator)?.Globals[_FileControl] is not null)
                return true;
            return false;
        }

        void PrepareFileControl(IAlfaView aView)
        {
            AlfaControl uploadCtrl = ((aView?.FindControl(_FileControl)) as AlfaControl);
            object controlValue = ((AlfaWizard)((AlfaPresentationObject)aView)?.Activator)?.Globals[_FileControl];
            // There is nothing to restore until an earlier exit has stored files, and nothing to
            // do if the control is absent.
            if (controlValue is null)
                return;
            if(uploadCtrl is null)  
                return;

            // The control is disabled so the already imported file cannot be swapped out for
            // another.
            uploadCtrl.Enabled = false;
            uploadCtrl.UserData = (UploadedFilesArray)controlValue;
        }
    }
}
