/*
 * Serves the presentation list of Component records and its buttons. OnGetData queries components
 * whose ResponsibleUserGroups contain the base object when that object is a UserGroup, and
 * otherwise those whose ResponsibleUser is the current person. Duplicate, add, delete and selector
 * events are routed by button name to a ComponentManager that is created on first use and then
 * reused. Every handler catches exceptions and records them on the presentation object's
 * ErrorState instead of rethrowing them. The Technopedia button check runs only on the first
 * OnGetData call of each handler instance.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class COM_UserComponents : ObjectRelationDataSet
	{
		/// <summary>
		/// Set by the first OnGetData call so the Technopedia button check runs once per handler
		/// instance, not on every refresh.
		/// </summary>
		protected bool bInitialized;
		protected ComponentManager _compMngr;

		public COM_UserComponents()
		{
			bAllowClipboard = false;
		}

		/// <summary>
		/// Creates the manager from Cntx on first access and returns the same instance afterwards,
		/// so every action on this handler shares one manager.
		/// </summary>
		protected ComponentManager ComponentMngr
		{
			get
			{
				if (_compMngr == null)
				{
					_compMngr = SolutionFactory.CreateComponentManager(Cntx);
				}
				return _compMngr;
			}
		}

		// <inheritdoc/>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				if (!bInitialized)
				{
					bInitialized = true;
					ComponentManager.CheckTechnopediaButtons(Cntx, anObject, true);
				}

				// Cleared before reading so that, if the query throws, the view is left with no
				// data rather than the previous result.
				anObject.DataSet = null;
				ReadDefinition(anObject);

				// Stays Empty when there is no RightsManager, and then the non-group query below
				// gets no Where filter.
				AlfaReference aUser = AlfaReference.Empty;
				if (Cntx.RightsManager != null)
				{
					aUser = Cntx.RightsManager.PersonRef;
				}
				// The stored flag only drives the checked state of the SetPropagation button,
				// which OnExecuteAction toggles.
				bool myObjectsFlag = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");
				AlfaButton myObjectsButton = anObject.FindButtonByName("SetPropagation");
				if (myObjectsButton != null)
				{
					myObjectsButton.Checked = myObjectsFlag;
				}

				AlfaDataSet dsComponents = null;
				// The configured columns always get PreviousVersion and NextVersion added, and the
				// same pair is handed to CreateDataSetInfo below.
				var columns = new AlfaStrArray(vx.GetDataSetColumns(), ',');
				var propsToAdjoin = new AlfaStrArray("PreviousVersion,NextVersion", ',');
				columns.Adjoin(propsToAdjoin);
				if (Cntx.GetClassName(anObject.BaseReference) == "UserGroup")
				{
					var sql = new AlfaSql("Component", columns.ToCommaString(), vx.SortProps);
					// For a group view, this returns components whose ResponsibleUserGroups
					// include this group's reference.
					sql.Where = "ResponsibleUserGroups ContainsOR '" + anObject.BaseReference + "'";
					sql.Mandates = Cntx.UserMandateMask;
					dsComponents = Cntx.GetDataSet(sql);
				}
				else
				{
					var sql = new AlfaSql("Component", columns.ToCommaString(), vx.SortProps);
					// With no current person, no Where is set, so every component allowed by the
					// mandate mask is returned.
					if (!aUser.IsEmpty)
					{
						sql.Where = "ResponsibleUser Contains '" + aUser + "'";
					}
					sql.Mandates = Cntx.UserMandateMask;
					dsComponents = Cntx.GetDataSet(sql);
				}
				vx.CreateDataSetInfo(dsComponents, propsToAdjoin);
				CommonUtil.TranslateStereotype(Cntx, dsComponents);

				// Runs after the stereotype translation and before the data set is attached to the
				// view.
				ICTObjectVersionManager.SetCategoryForInterimOperations(dsComponents, "");
				anObject.DataSet = dsComponents;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		// <inheritdoc/>
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.OnCreateInstance(anObject, anInfo);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		// <inheritdoc/>
		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				string btnName = anInfo.Name;
				// Button names not listed here fall through without any action, and
				// base.OnDuplicateInstance is not called for them.
				switch (btnName)
				{
				case "CreateNewVersion":
				case "CreateNewVersionSimple":
					{
						// The manager builds the new version from the source before the base
						// duplication runs, and the list is then refreshed so both versions
						// appear.
						ComponentMngr.CreateNewVersion(aSrcRef, anInfo.Reference);
						base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
						anInfo.NextOperation = ButtonOperation.Refresh;
						anInfo.Message = SolTr.Translate("A new version of the application was created.");
					}
					break;
				case "CreateAsCopy":
					{
						AlfaInstance aSrcComponent = Cntx.GetInstance(aSrcRef);
						if (aSrcComponent == null)
						{
							throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
						}
						// Copies from the loaded source instance into anInfo.Instance before the
						// base duplication fills in the rest.
						ComponentMngr.CreateComponentAsCopy(aSrcComponent, anInfo.Instance);
						base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
					}
					break;
				case "CreateFromTechnopedia_HW":
				case "CreateFromTechnopedia":
					{
						AlfaInstance aVendorProduct = Cntx.GetInstance(aSrcRef);
						if (aVendorProduct == null)
						{
							throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
						}
						// Unlike the other cases, this one does not call base.OnDuplicateInstance,
						// so the new instance is populated only from the vendor product.
						ComponentMngr.CopyComponentFromVendorProduct(Cntx, anInfo.Instance, aVendorProduct);
					}
					break;
				case "CreateNewVersionPredecessor":
					{
						// The third argument is true for a predecessor interim version and false
						// for a successor.
						ComponentMngr.CreateNewInterimVersion(aSrcRef, anInfo.Reference, true);
						base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
					}
					break;
				case "CreateNewVersionSuccessor":
					{
						ComponentMngr.CreateNewInterimVersion(aSrcRef, anInfo.Reference, false);
						base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
					}
					break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		// <inheritdoc/>
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string btnName = anInfo.Name;
				switch (btnName)
				{
				case "CopyFromComponent":
					{
						AlfaRefArray arrRef = anObject.GetSelection();
						// Acts only when exactly one row is selected, and returns quietly for zero
						// or several.
						if (arrRef.Count != 1) return;

						// The original target is saved before anInfo.Reference is replaced with
						// the selected source, because that overwrite would otherwise lose it.
						anObject.Globals["MergeWithObject"] = anInfo.Reference;
						anInfo.Reference = arrRef[0];
					}
					break;
				case "CreateNewVersionWithTechnopedia_HW":
				case "CreateNewVersionWithTechnopedia":
					{
						if (Cntx.GetInstance(anInfo.Reference) == null)
						{
							throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
						}
						AlfaReference aComponent = ComponentManager.GetSelectedComponent(anObject);
						// The new version built from the vendor product replaces both the instance
						// and the reference, so the rest of the add works on the new component.
						AlfaInstance aNewComponent = ComponentMngr.CreateNewVersionWithVendorProduct(aComponent, anInfo.Reference);

						anInfo.Instance = aNewComponent;
						anInfo.Reference = aNewComponent.Reference;
					}
					break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		// <inheritdoc/>
		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				ComponentMngr.DeleteComponent(anInfo.Reference);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		// <inheritdoc/>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string btnName = anInfo.Name;
				switch (btnName)
				{
				case "&MultiEdit":
					{
						AlfaDataSet ds = anObject.DataSet;
						if ((ds == null) || (ds.Count == 0))
						{
							throw new AlfaSolutionException(SolTr.Translate("There are no objects to edit."));
						}
						if (anObject.BaseReference.IsEmpty)
						{
							// With no base object, a temporary CntxDummy instance is created so
							// the multi-edit still has a context instance.
							AlfaInstance oCntxDummy = Cntx.CreateTmpInstance("CntxDummy");
							anInfo.Instance = oCntxDummy;
						}
						// Hands the whole current list to the multi-edit through Globals.
						anObject.Globals["MultiEditDataSet"] = ds;
					}
					break;
				case "&MultiEdit2":
					{
						if (!anObject.BaseReference.IsEmpty) break;
						AlfaInstance oCntxDummy = Cntx.CreateTmpInstance("CntxDummy");
						anInfo.Instance = oCntxDummy;
					}
					break;
				// Plain and simple edits skip base.OnBeforeEdit, and only unlisted buttons reach
				// it.
				case "&Edit":
					break;
				case "&EditSimple":
					break;
				default:
					{
						base.OnBeforeEdit(anObject, anInfo);
					}
					break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		// <inheritdoc/>
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string btnName = anInfo.Name;
				switch (btnName)
				{
				case "ShiftTime":
					{
						AlfaRefArray selectedObjects = anObject.GetSelection();
						ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, selectedObjects, anInfo);
					}
					break;
				case "SetPropagation":
					bool myObjectsFlag = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");
					// Toggles the stored flag, and the refresh of the context instance lets the
					// next OnGetData show the new checked state.
					Cntx.PutValue(anObject.ContextReference, "MyObjectsFlag", !myObjectsFlag);
					anObject.View.UpdateContextInstance();
					break;
				default:
					{
						base.OnExecuteAction(anObject, anInfo);
					}
					break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		// <inheritdoc/>
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string btnName = anInfo.Button.Name;
				// Before the vendor product selector opens, the selected component is checked so
				// the selector can be stopped early, with the error recorded on ErrorState.
				if ((btnName == "CreateNewVersionWithTechnopedia_HW") || (btnName == "CreateNewVersionWithTechnopedia"))
				{
					AlfaReference aComponent = ComponentManager.GetSelectedComponent(anObject);
					AlfaInstance oComponent = Cntx.GetInstance(aComponent);
					ComponentMngr.CheckNextVersion(oComponent);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
