/*
 * Presents a project relation that delegates loading to ObjectRelationDataSet. Its selector
 * instead offers the projects whose Parent contains the relation's Object reference, sorted by
 * Name and Number, in a data tree.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Runtime.CompilerServices;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class OBRATIX_SubProjects : ObjectRelationDataSet 
{
	protected bool bShowUsage = true;
	
	public OBRATIX_SubProjects()
	{
	}

	[AlfaMethod("PresentationObjectHandler","OnGetData")]
	public override void OnGetData(AlfaPresentationDataSet anObject)
	{

	 base.OnGetData(anObject);
	}
	
	[AlfaMethod("PresentationObjectHandler","OnGetSelector")]
	public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
	{
		try
		{
			// The folder comes from the Object field of the presentation object's base reference.
			AlfaReference aFolderRef = Cntx.GetRefValue(anObject.BaseReference, "Object");
			AlfaSql asql = new AlfaSql("Project", "Name,Number", "Name,Number");
			asql.Where = "Parent CONTAINS '" + aFolderRef + "'";

			AlfaDataSet ds = Cntx.GetDataSet(asql);
			// With no sub-projects the selector info is left as it was.
			if(ds.Count == 0)
				return;

			ds.Caption = SolTr.Translate("Sub-Projects");
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(SolTr.Translate("Name"),0,90,true);
			ds.Info.CreateColInfo(SolTr.Translate("Number"),1,10,true);
			anInfo.SelectorInfo.DataSet = ds;
			anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataTree;
		}
		catch (Exception ex)
		{
			anObject.ErrorState.Set(ex, AppError.Error);
		}
	}
}
