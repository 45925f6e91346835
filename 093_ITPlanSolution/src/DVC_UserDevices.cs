/*
 * Lists Device objects for a data set view. For a UserGroup base it shows devices whose
 * ResponsibleUserGroups contain that group; otherwise it shows devices whose ResponsibleUser is
 * the signed-in person. Each handler catches exceptions and records them in the presentation
 * object's ErrorState instead of rethrowing. The MyObjectsFlag context value sets the checked
 * state of the SetPropagation button when data is loaded, and the SetPropagation action flips it
 * and refreshes the context instance. Edit and duplicate handlers prepare multi-edit targets and
 * copy device data.
 */
namespace ITPlanSolution
{
	using System;
	using System.Web;
	using AlfaCore;
	using QuanoLix;
	using PrideRen;

	[AlfaClass("PresentationObjectHandler")]
	public class DVC_UserDevices : ObjectRelationDataSet
	{
		public DVC_UserDevices()
		{
			// Clipboard operations are turned off for this view.
			bAllowClipboard = false;
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// The data set is cleared first, so a failure later in loading leaves no stale
				// rows displayed.
				anObject.DataSet = null;
				ReadDefinition(anObject);
				AlfaReference perRef = AlfaReference.Empty;

				// With no rights manager, perRef stays empty; the non-group query then gets no
				// Where clause and returns every device allowed by the mandate mask.
				if (Cntx.RightsManager != null)
				{
					perRef = Cntx.RightsManager.PersonRef;
				}

				bool v = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");

				AlfaButton myObjectsButton = anObject.FindButtonByName("SetPropagation");

				if(myObjectsButton!=null)
				{
					myObjectsButton.Checked = v;
				}

				AlfaDataSet ds = null;


				if (Cntx.GetClassName(anObject.BaseReference) == "UserGroup")
				{
					AlfaSql mySql = new AlfaSql("Device",
						vx.GetDataSetColumns(), vx.SortProps);

					mySql.Where = "ResponsibleUserGroups ContainsOR '" + anObject.BaseReference + "'";
					// Mandates limit both queries to objects covered by the current user's mandate
					// mask.
					mySql.Mandates = Cntx.UserMandateMask;

					ds = Cntx.GetDataSet(mySql);
				}
				else
				{
					AlfaSql mySql = new AlfaSql("Device",
						vx.GetDataSetColumns(), vx.SortProps);
					
					if (!(perRef.IsEmpty))
					{
						mySql.Where = "ResponsibleUser Contains '" + perRef + "'";
					}

					mySql.Mandates = Cntx.UserMandateMask;
					ds = Cntx.GetDataSet(mySql);

				}

				vx.CreateDataSetInfo(ds, null);
				anObject.DataSet = ds;
			}
			catch (Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.OnCreateInstance(anObject, anInfo);
			}
			catch (Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.OnDeleteInstance(anObject, anInfo);
			}
			catch (Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string s = anInfo.Name;

				switch (s)
				{
					// Multi-edit fails with a translated message when no rows are loaded. With an
					// empty base reference, a temporary CntxDummy instance becomes the edit
					// target. The loaded data set is stored in Globals under MultiEditDataSet.
					case "&MultiEdit":
						AlfaDataSet ds = anObject.DataSet;

						if ((ds == null || ds.Count == 0))
						{
							throw new AlfaSolutionException(SolTr.Translate(
								"There are no objects to edit."));
						}

						if ((anObject.BaseReference.IsEmpty))
						{
							AlfaInstance ins = Cntx.CreateTmpInstance("CntxDummy");
							anInfo.Instance = ins;
						}
				
						anObject.Globals["MultiEditDataSet"] = ds;

						break;

					// The second multi-edit variant only supplies the dummy instance when the base
					// reference is empty and stores nothing in Globals.
					case "&MultiEdit2":
						{
							if (!(anObject.BaseReference.IsEmpty))
							{
								break;
							}

							AlfaInstance instance = Cntx.CreateTmpInstance("CntxDummy");

							anInfo.Instance = instance;

							break;
						}

					// Plain and simple edit return without calling the base handler.
					case "&Edit":
						break;

					case "&EditSimple":
						break;
					default:
						base.OnBeforeEdit(anObject, anInfo);
						break;
				}
			}
			catch (Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// Only CreateAsCopy is handled; any other duplicate action does nothing, not even
				// the base handling.
				if(anInfo.Name == "CreateAsCopy")
				{
					AlfaInstance srcInst = Cntx.GetInstance(aSrcRef);

					if (srcInst == null)
					{
						throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));

					}

					// Device data is copied into the new instance before the base duplicate logic
					// runs.
					DeviceManager.CreateAsCopy(Cntx, srcInst, anInfo.Instance, false);

					base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
				}
			}
			catch (Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string a1 = anInfo.Name;

				switch (a1)
				{
					case "ShiftTime":
						ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(),
							 anInfo);
						break;

					case "SetPropagation":
						// The flag is inverted and the context instance refreshed, so the next
						// OnGetData reads the new value for the button state.
						bool v = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");

						Cntx.PutValue(anObject.ContextReference, "MyObjectsFlag", !v);
						anObject.View.UpdateContextInstance();
						break;

					default:
						base.OnExecuteAction(anObject, anInfo);
						break;
				}
			}
			catch (Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}
	}
}
