/*
 * Handles two presentation-object events for integration connection configuration. OnGetData
 * resolves the class to show, either from the presentation object's base reference or by the fixed
 * name in _BaseClassName. It then retitles the Create button for that class and installs a data
 * set built by AlfaUtils. OnDuplicateInstance, when the action is CreateAsCopy, builds a copy of a
 * selected connection named "Copy of" plus the source name and copies its connection details. Both
 * methods record any exception in the object's ErrorState instead of letting it escape.
 */
using System;
using ITPlanSolution;
using Alfa = AlfaCore;
using AlfaCore;
using PrideRen;
using QuanoLix;
using ZendeLin;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.APIIntegration
{
    [AlfaClass("PresentationObjectHandler")]
    public class PO_CONF_GAI_INTEGRATION : AlfaExecutable
    {
        /// <summary>
        /// Fallback class name, used only when the presentation object carries no base reference.
        /// </summary>
        private static string _BaseClassName = "GAI_DBConnection";

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaClass aClass = null;
                if (!AlfaReference.IsNullOrEmpty(anObject.BaseReference))
                {
                    aClass = this.Cntx.FindClassById(anObject.BaseReference.ClassId);
                }
                else
                {
                    aClass = this.Cntx.FindClassByName(_BaseClassName);
                }

                // With no class found, the handler returns without setting a data set or an error,
                // leaving the view as it was.
                if (aClass == null)
                {
                    return;
                }
                
                AlfaButton createButton = anObject.FindButtonByName("Create");
                if (createButton != null)
                {
                    createButton.ClassName = aClass.Name;
                    // Example: for a class whose caption is "Orders", the button shows the
                    // translated "Create", a space, then "Orders...".
                    createButton.Caption = ExtensionsTr.Translate("Create", true) + " " + CommonUtil.GetClassTrCaption(aClass) + "...";
                }

                // The cast requires anObject to be a PageableDataSetBasedPO; otherwise the
                // InvalidCastException is caught below and stored in ErrorState.
                AlfaDataSet DS = Briritor.Extensions.Helpers.AlfaUtils.GetIntegrationConfigDisplaySet(aClass.Name, Cntx, false);
                ((PageableDataSetBasedPO)anObject).DataSet = DS;
            }
            catch (Exception error)
            {
                anObject.ErrorState.Set(error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Any other action name does nothing and leaves anInfo untouched.
                if (anInfo.Name == "CreateAsCopy")
                {
                    AlfaCore.AlfaInstance srcInstance = Cntx.GetInstance(aSrcRef);

                    if (srcInstance == null)
                    {
                        // Thrown when the selected source has vanished; the catch below turns it
                        // into the object's error state.
                        throw new AlfaSolutionException(ExtensionsTr.Translate("Selected connection no longer exists.", true));
                    }

                    // Reuse an instance already supplied with the action; only when none is
                    // supplied is a new one created, of the source's own class.
                    AlfaCore.AlfaInstance newCopyInstance = anInfo.Instance;
                    if (newCopyInstance == null)
                    {
                        newCopyInstance = Cntx.CreateInstance(srcInstance.Class.Name);
                    }

                    // Assigned before copying, so even if a later step throws, anInfo already
                    // points at the new instance.
                    anInfo.Instance = newCopyInstance;
                    Cntx.ModelSource.CopyInstance(srcInstance, newCopyInstance, "Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,Connection,OAuth2RefreshToken,OAuth2Token,Expires_In,LastTokenUpdate,OASResourceBundleSet,OASResourceBundleItem");
                    // For a source named "Orders" the copy is named "Copy of Orders"; this
                    // overwrites whatever Name the copy held after CopyInstance.
                    newCopyInstance.PutValue("Name", "Copy of " + Cntx.GetStrValue(srcInstance, "Name"));

                    ITPlanSolution.ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, newCopyInstance);

                    // Runs last, once the new instance has its Name and release status, copying
                    // connection details from the source reference onto the new instance's
                    // reference.
                    Briritor.Extensions.Helpers.IntegrationConnManager.CreateIntegrationConnectionDetailsCopy(Cntx, newCopyInstance.Reference, srcInstance.Reference);
                }
            }
            catch (Exception error)
            {
                anObject.ErrorState.Set(error);
            }
        }
    }
}
