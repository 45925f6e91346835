/*
 * Drives the "OrgaUnit" admin desktop. It reads the organisation units stored on the desktop into
 * xObjects, one column each, ordered by name, and skips rows where the LEFTJOIN found no unit.
 * Dimensions, cell elements and moves are all passed to OrgaUnitManager together with the current
 * context and dimension.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class ORG_AdminDesktop_ViewHandler : BaseAdminDesktop_ViewHandler
	{
		//##########################################################################
		//## Constructor
		//##########################################################################
		public ORG_AdminDesktop_ViewHandler() : base()
		{
			// Used in the WHERE clause of ReadDesktopXObjects so that only this desktop type's
			// rows are read.
			desktopType = "OrgaUnit";
		}

		protected override void ReadDesktopXObjects()
		{
			// Loads only while xObjects is empty, so repeated calls keep the first result.
			if (xObjects.Count > 0) return;

			var mobCommand = new AlfaSelectSql("AdminDesktop", desktopRef,
				"OrgaUnit.REFSTR,OrgaUnit.Name", "OrgaUnit.Name");
			mobCommand.Join = "LEFTJOIN OrgaUnit ON AdminDesktop.XObjects = OrgaUnit.REFSTR";
			mobCommand.Where = "AdminDesktop.Type = '" + desktopType + "'";

			var mobXDataset = Cntx.GetDataSet(mobCommand);
			for (int i = 0; i < mobXDataset.Count; i++)
			{
				var mobXRef = mobXDataset.GetReference(i, "OrgaUnit.REFSTR");
				if (!mobXRef.IsEmpty)
				{
					string mstrXName = mobXDataset.GetString(i, "OrgaUnit.Name");
					var mobXObject = new AlfaRefImage(mobXRef, mstrXName);
					xObjects.Add(mobXObject);
				}
			}
		}

		protected override AlfaDataSet GetDesktopDimensions()
		{
			return OrgaUnitManager.GetArchitectureDimensionsDataSet(Cntx);
		}

		protected override AlfaDataSet GetDesktopElements(AlfaReference aXObject, string aDimension)
		{
			return OrgaUnitManager.GetOrgaUnitDesktopElements(Cntx, aXObject, aDimension);
		}

		protected override void MoveObjects(AlfaReference aSrcObj, AlfaReference aTargetObj, AlfaReference anObjRef)
		{
			OrgaUnitManager.MoveObject(Cntx, dimension, aSrcObj, aTargetObj, anObjRef);
		}
	}
}
