/*
 * Handles a project relation list. It narrows the selector to Project objects of type Project.
 * After the export action, it turns the file path left in the activator's Globals into a download.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.IO;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJG_Projects : ObjectRelationDataSet
    {
        public PRJG_Projects()
            : base()
        {
        }

        #region Events

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                anInfo.SelectorInfo.Caption = SolTr.Translate("Select Project");
                anInfo.SelectorInfo.AddClassSql("Project", "Type = 'Project'");
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public virtual void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            try
            {
                // Runs only for the ExportSelectedProjectAsMPP action and only when an activator
                // exists. A blank path means there is no file to offer.
                if (anInfo.Name == "ExportSelectedProjectAsMPP" && anObject.Activator != null)
                {
                    string filePath = (string)anObject.Activator.Globals["CreatedMPPFile"];
                    if (!string.IsNullOrWhiteSpace(filePath))
                    {
                        var fi = new FileInfo(filePath);
                        anInfo.NextOperation = ButtonOperation.DownloadFile;
                        // Only the file name is sent as the result, while the full path is
                        // registered in TmpFiles.
                        anInfo.ResultFile = fi.Name;
                        anObject.TmpFiles.Add(filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
        #endregion
    }
}
