/*
 * Handles presentation events for an integration configuration object. When data is requested, it
 * names the Create button after the object's class and loads that class's display dataset. When an
 * instance is duplicated through CreateAsCopy, it copies the source into a target and renames it.
 * Both handlers record any exception on the presentation object's error state instead of letting
 * it escape.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using Briritor.Extensions.Helpers;
using System;
using System.Data;
using System.Linq.Expressions;
namespace Briritor.Extensions.AzureDevOpsInterface
{
    [AlfaClass("PresentationObjectHandler")]
	public class PO_CONF_ADO_INTEGRATION : AlfaExecutable
	{
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaClass lClassDef = Cntx.FindClassById((anObject.BaseReference.ClassId));
				// If the class id matches no class, the handler returns without a dataset and
				// without an error.
				if (lClassDef == null)
                    return;
				AlfaButton lBtnDef = anObject.FindButtonByName("Create");
				if (lBtnDef != null)
				{
					lBtnDef.ClassName = lClassDef.Name;
					// For example, a class captioned Connection gives the caption "Create
					// Connection...".
					lBtnDef.Caption = ExtensionsTr.Translate("Create", true) + " " + CommonUtil.GetClassTrCaption(lClassDef) + "...";
				}
                AlfaDataSet lDataSet = AlfaUtils.GetIntegrationConfigDisplaySet(lClassDef.Name, Cntx, false);
				anObject.DataSet = lDataSet;
            }
			catch (System.Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// Any other action name does nothing.
				if (anInfo.Name == "CreateAsCopy")
				{

					AlfaInstance lSrcInst = Cntx.GetInstance(aSrcRef);
					if (lSrcInst == null)
						throw new AlfaSolutionException(ExtensionsTr.Translate("Selected connection no longer exists.", true));
					// Uses a target that the caller already supplied, or else creates one of the
					// source's class. Storing it back in anInfo hands the copy to the caller.
					AlfaInstance lTargetInst = anInfo.Instance ?? Cntx.CreateInstance(lSrcInst.Class.Name);
					anInfo.Instance = lTargetInst;
					Cntx.ModelSource.CopyInstance(lSrcInst, lTargetInst, "Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,Connection,Organization,OAuth2RefreshToken,OAuth2Token,Expires_In,LastTokenUpdate");
					// The name is set after CopyInstance so the copy step cannot replace it. A
					// source named Main becomes "Copy of Main".
					lTargetInst.PutValue("Name", "Copy of " + Cntx.GetStrValue(lSrcInst, "Name"));
					ITPlanSolution.ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, lTargetInst);
				}
			}
			catch (System.Exception e)
			{

				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
