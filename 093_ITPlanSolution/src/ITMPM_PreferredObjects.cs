/*
 * Lists a plan's preferred objects in three groups (ICT objects, applications and organizations),
 * each under a colored caption row. It also lets all applications of an application group be added
 * to that list in one step. OnGetData splits the PreferedObjects references by class into three
 * data sets built with the columns and sort order from vx, then appends the second and third to
 * the first.
 */
using System;
using System.Web;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITMPM_PreferredObjects : ObjectRelationDataSet
    {
        public ITMPM_PreferredObjects() {}
		
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
        	try {
				// ReadDefinition is called before vx supplies the columns, sort properties and
				// column info used below.
				ReadDefinition(anObject);
				
				AlfaRefArray laRefArray = Cntx.GetRefArrayValue(anObject.BaseReference, "PreferedObjects");
				
				// Each group works on its own copy of the reference array, so filtering one copy
				// by class leaves the others unchanged.
				AlfaRefArray ICTObjects = new AlfaRefArray(laRefArray);
				ICTObjects.RemoveIfClass(Cntx.GetClassId("ICTObject"), false);
				AlfaRefArray Applications = new AlfaRefArray(laRefArray);
				Applications.RemoveIfClass(Cntx.GetClassId("Application"), false);
				AlfaRefArray OrgUnits = new AlfaRefArray(laRefArray);
				OrgUnits.RemoveIfClass(Cntx.GetClassId("OrgaUnit"), false);
				AlfaDataSet ds1 = CommonUtil.GetDataSetEx(Cntx, ICTObjects, vx.GetDataSetColumns(), vx.SortProps);
				AlfaDataSet ds2 = CommonUtil.GetDataSetEx(Cntx, Applications, vx.GetDataSetColumns(), vx.SortProps);
				AlfaDataSet ds3 = CommonUtil.GetDataSetEx(Cntx, OrgUnits, vx.GetDataSetColumns(), vx.SortProps);
				
				// Caption rows are inserted only for non-empty groups. An empty first group still
				// receives the appended groups, just without its own caption.
				if (ds1.Count > 0)
				{
					AlfaDataSetRow groupRow = ds1.InsertRow(0);
					groupRow[0].Set(SolTr.Translate("ICT Objects"));
					groupRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.FromArgb(214,215,173));
				}
				
				if (ds2.Count > 0)
				{
					AlfaDataSetRow groupRow = ds2.InsertRow(0);
					groupRow[0].Set(SolTr.Translate("Applications"));
					groupRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.FromArgb(214,215,173));
					ds1.AddDataSet(ds2);
				}
				
				if (ds3.Count > 0)
				{
					AlfaDataSetRow groupRow = ds3.InsertRow(0);
					groupRow[0].Set(SolTr.Translate("Organizations"));
					groupRow.RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.FromArgb(214,215,173));
					ds1.AddDataSet(ds3);
				}
				
				// Column info is created after merging, so it applies to the combined data set.
				vx.CreateDataSetInfo(ds1);
				
				ds1.TranslateEnumValues("ObjectState,Status");
					
				anObject.DataSet = ds1;
			}
			catch (Exception exc) {
				anObject.ErrorState.Set(exc);
			}
        }
        
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        	try {
		        // For the AddApplicationGroup button, every application of the chosen group is
		        // added as a PreferedObjects relation of the base object. Other buttons fall back
		        // to the base handler.
		        if (anInfo.Button.Name == "AddApplicationGroup")
		        {
        			AlfaRefArray appRefs = Cntx.GetRefArrayValue(anInfo.Reference, "Applications");
        			for (int i = 0; i < appRefs.Count; i++)
        				Cntx.AddRelation(anObject.BaseReference, "PreferedObjects", appRefs[i]);
        		}
        		else
        			base.OnAddInstance(anObject, anInfo);
        	}
        	catch (Exception exc)
        	{
        		anObject.ErrorState.Set(exc);
        	}
        }
    }
}
