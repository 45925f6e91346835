/*
 * Handles the list view of a connection class. When data is loaded, it finds the class behind the
 * view's base reference, relabels the Create button with a translated caption for that class, and
 * shows that class's integration configuration set. On a CreateAsCopy duplication, it copies a
 * fixed set of attributes from the selected instance into a new or supplied instance, renames it
 * and applies the default release status. Errors in both paths are placed on the presentation
 * object's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlanSolution;

namespace Briritor.Extensions.APIPortalInterface
{
    [AlfaClass("PresentationObjectHandler")]
    public class DBConnectionDataSet : AlfaExecutable
    {
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaClass classObj = Cntx.FindClassById(anObject.BaseReference.ClassId);
                if (classObj == null)
                {
                    // Without a resolvable class nothing is set, so the dataset and the button
                    // keep whatever they already had.
                    return;
                }
                AlfaButton buttonCreate = anObject.FindButtonByName("Create");
                if (buttonCreate != null)
                {
                    buttonCreate.ClassName = classObj.Name;
                    // If Create translates as itself and the class caption is Connection, the
                    // button reads Create Connection...
                    buttonCreate.Caption = ExtensionsTr.Translate("Create", true) + " " + CommonUtil.GetClassTrCaption(classObj) + "...";
                }
                AlfaDataSet integrationDataset = AlfaUtils.GetIntegrationConfigDisplaySet(classObj.Name, Cntx, false);
                anObject.DataSet = integrationDataset;
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }

        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {

        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {

        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {

            try
            {
                // Any other action name falls through and leaves the duplicate untouched.
                if (anInfo.Name == "CreateAsCopy")
                {
                    AlfaInstance srcInst = Cntx.GetInstance(aSrcRef);
                    if (srcInst == null)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Selected connection no longer exists."));
                    }
                    AlfaInstance newInst = anInfo.Instance;
                    // A caller-supplied instance is reused; otherwise one of the source's class is
                    // created, and either way it is handed back through anInfo.
                    if (newInst == null)
                    {
                        newInst = Cntx.CreateInstance(srcInst.Class.Name);
                    }
                    anInfo.Instance = newInst;
                    // Name is left out of this list because it is set on the next line; attributes
                    // not listed are not copied.
                    Cntx.ModelSource.CopyInstance(srcInst, newInst, "Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,Connection,AutoServiceUpdate,SharedDocumentTypes,SharedDocumentCategories");
                    // A source named Main becomes Copy of Main.
                    newInst.PutValue("Name", "Copy of " + Cntx.GetStrValue((IAlfaInstance)srcInst, "Name"));
                    ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, newInst);
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }


        }
    }
}
