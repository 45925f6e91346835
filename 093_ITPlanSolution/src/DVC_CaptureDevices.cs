/*
 * Lists the devices tied to the authorization reference of the view's context object. A Person
 * selects devices where it is responsible user, and a UserGroup selects those where it is a
 * responsible group. A reference with class id 0 is replaced by the current user, whose devices
 * come through Deputy records. Queries use the user's mandate mask.
 */
using System;

using QuanoLix;
using PrideRen;
using AlfaCore;
using Array = System.Array;

namespace ITPlanSolution
{
/// <summary>Gerencia objeto de visualizacao de Dispositivos de Captura</summary>
[AlfaClassAttribute("PresentationObjectHandler")]
public class DVC_CaptureDevices : DVC_UserDevices
{
	///<summary>Construtor.</summary>
	public DVC_CaptureDevices() : base() {

	}

	///<summary>Prepara os dados da visao para a exibicao.</summary>
	[AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
	public override void OnGetData(AlfaPresentationDataSet anObject) {
		try {
			((PageableDataSetBasedPO)anObject).DataSet = null;
			// The DataSet was cleared just before, so every early return below leaves the view
			// empty.
			ReadDefinition(anObject);

			AlfaReference authRef = Cntx.GetRefValue(anObject.ContextReference,"Authorization");
			if (authRef.IsEmpty) return;
			AlfaDataSet ds = null;

			if (authRef.ClassId == Cntx.GetClassId("Person")) {
				AlfaSql sql = new AlfaSql("Device",vx.GetDataSetColumns(),vx.SortProps);
				sql.Where =	"ResponsibleUser Contains '" + authRef + "'";
				sql.Mandates = Cntx.UserMandateMask;
				ds = Cntx.GetDataSet(sql);
			}

			// Here the current user's Deputy records are read, and their Object references are
			// used to fetch the devices they point to.
			if (authRef.ClassId == 0) {
				authRef = Cntx.GetCurrentUser().Reference;
				AlfaSql sqlD = new AlfaSql("Deputy","Object");
				sqlD.Where = "(AND Object TypeOf '" + Cntx.GetClassId("Device") +
					"' Deputy Contains '" + authRef + "')";
				ds = Cntx.GetDataSet(sqlD);
				AlfaRefArray devRefs = ds.GetColumnRefArray("Object");
				// Duplicates are removed so each device is selected once; with none left the view
				// stays empty.
				devRefs.RemoveDuplications();
				if (devRefs.Count == 0) return;
				AlfaSelectSql sqlDev = new AlfaSelectSql("Device",devRefs,vx.GetDataSetColumns(),vx.SortProps);
				sqlDev.Mandates = Cntx.UserMandateMask;
				ds = Cntx.GetDataSet(sqlDev);
			}

			if (authRef.ClassId == Cntx.GetClassId("UserGroup")) {
				AlfaSql sql = new AlfaSql("Device",vx.GetDataSetColumns(),vx.SortProps);
				sql.Where = "ResponsibleUserGroups Contains '" + authRef  + "'";
				sql.Mandates = Cntx.UserMandateMask;
				ds = Cntx.GetDataSet(sql);
			}
			vx.CreateDataSetInfo(ds, null);
			((PageableDataSetBasedPO)anObject).DataSet = ds;
		}
		catch(Exception ex) {
			anObject.ErrorState.Set(ex);
		}
	}
}




}
