/*
 * Shows a project dependency by the names of its From and To objects and offers its Type from the
 * ProjectDependencyType enumeration. The names are read once on entry, and the controls are filled
 * from those cached values.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Linq;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class PRJDPND_EditorHandler : AlfaExecutable
	{
		String objName1 = "";
		String objName2 = "";
		public PRJDPND_EditorHandler()
		{
		}
		[AlfaMethodAttribute("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				// A single transactional query fetches both endpoint names. When it returns no
				// rows, both names stay empty.
				AlfaDataSet ds = Cntx.GetTransactionalDataSet(aView.BaseReference, "From.Name,To.Name", "");
				if (ds.Count == 0)
				{
					return;
				}
				objName1 = ds.GetString(0, "From.Name");
				objName2 = ds.GetString(0, "To.Name");
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		[AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
		public void OnGetObjectProperty(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Only edtFrom and edtTo are filled. Controls with any other name are left
				// unchanged.
				switch (aCtrl.Name)
				{
					case "edtFrom":
						aCtrl.Data = objName1;
						break;
					case "edtTo":
						aCtrl.Data = objName2;
						break;
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		[AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
		public void OnGetType(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				String value = Cntx.GetStrValue(aView.BaseReference, "Type");
				AlfaDataSet range = Cntx.CreateEnumDataSet("ProjectDependencyType", false, false);
				if (range.Count == 0)
				{
					return;
				}
				// An empty Type is set to the first enumeration entry and written to the instance,
				// so the selection below always matches an existing entry. If the enumeration is
				// empty, the method returns before this point and the control gets no data.
				if (value == "")
				{
					value = range.GetString(0, "Name");
					Cntx.PutValue(aView.BaseReference, "Type", value);
				}
				range.Select(value, true);
				aCtrl.DataSet = range;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
	}
}
