/*
 * Drives a presentation object that lists integration connections of one class. On load it finds
 * the class from the object's base reference, relabels the Create button for that class and fills
 * the object with the display set from GetIntegrationConfigDisplaySet. Creating and adding do
 * nothing extra here. Duplicating with the CreateAsCopy action copies a chosen set of attributes
 * from the source connection into a new instance and names it "Copy of" plus the source name.
 * Errors in these handlers go to the object's error state and are not rethrown.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using System;
using Briritor.Extensions.Helpers;
using static Briritor.Extensions.Helpers.AlfaUtils;

namespace Briritor.Extensions.APIGatewayInterface.Editors
{
    [AlfaClass("PresentationObjectHandler")]
    public class DBConnectionDataSet : AlfaExecutable
    {
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaClass oClass = Cntx.FindClassById(anObject.BaseReference.ClassId);
                // An unknown class id ends the call with no data set and no error.
                if (oClass == null) return;
                AlfaButton oBtn = anObject.FindButtonByName("Create");
                if (oBtn != null)
                {
                    oBtn.ClassName = oClass.Name;
                    oBtn.Caption = Extensions.Helpers.ExtensionsTr.Translate("Create", true) + " " + CommonUtil.GetClassTrCaption(oClass) + "...";
                }
                AlfaDataSet ads = GetIntegrationConfigDisplaySet(oClass.Name, Cntx, false);
                anObject.DataSet = ads;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.None);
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
                // Any other duplicate action passes through unchanged.
                if (anInfo.Name == "CreateAsCopy")
                {
                    AlfaInstance aCnctn = Cntx.GetInstance(aSrcRef);
                    if (aCnctn == null)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Selected connection no longer exists."));
                    }
                    AlfaInstance aNewInstance = anInfo.Instance;
                    // An instance the caller already supplied is reused, and a new one of the
                    // source's class is created only when none is given. Either way it is written
                    // back to anInfo.
                    if (aNewInstance == null)
                    {
                        aNewInstance = Cntx.CreateInstance(aCnctn.Class.Name);
                    }
                    anInfo.Instance = aNewInstance;
                    // Only these comma-separated attributes are copied. Name is set on its own
                    // below, so the copy's name differs from the source's.
                    string sAttrs = "Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,Connection,AutoServiceUpdate,SharedDocumentTypes,SharedDocumentCategories";
                    Cntx.ModelSource.CopyInstance(aCnctn, aNewInstance, sAttrs);
                    aNewInstance.PutValue("Name", "Copy of " + Cntx.GetStrValue(aCnctn, "Name"));
                    ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, aNewInstance);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.None);
            }
        }
    }
}
