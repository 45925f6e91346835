/*
 * Handles presentation events for a stack's list of items. New and duplicated items are tied to
 * the stack and take on its object state, which is read once and cached in a field. Deletes are
 * checked and edits are refused for items of other stacks. Navigation is redirected to the view
 * that matches the class of the referenced component. Actions rescan the stack or set or clear an
 * excluded flag. Each handler catches its exceptions and records them in the presentation object's
 * error state rather than letting them escape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlfaCore;
using ObdaLix;
using QuanoLix;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution 
{
	[AlfaClass("PresentationObjectHandler")]
	public class STK_Base: AlfaExecutable
	{
		/// <summary>
		/// Cached ObjectState of the base stack, where empty means not yet read. It is filled on
		/// first use and never reset, so later creates and duplicates in the same handler instance
		/// reuse that first value.
		/// </summary>
		protected string stackObjectState = "";
		#region Methods

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public virtual void OnGetData(AlfaPresentationObject anObject)
		{
		}
				
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Links the new instance to the stack that is this presentation's base object.
				anInfo.Instance.PutValue("Stack", anObject.BaseReference);

				if (stackObjectState == "")
				{
					stackObjectState = Cntx.GetStrValue(anObject.BaseReference, "ObjectState");
				}
				
				anInfo.Instance.PutValue("ObjectState", stackObjectState);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public virtual void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				string className = Cntx.GetClassName(aSrcRef);
				
				// Only this action name is handled, and any other duplicate action passes through
				// with no change.
				if (anInfo.Name == "CreateStackItemFromComponent")
				{
					StackManager.CreateStackItemFromComponent(Cntx, anObject.BaseReference, aSrcRef, anInfo.Reference);

					if (stackObjectState == "")
					{
						stackObjectState = Cntx.GetStrValue(anObject.BaseReference, "ObjectState");
					}
					
					anInfo.Instance.PutValue("ObjectState", stackObjectState);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public virtual void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// If the check throws, the exception is recorded as an error on the presentation
				// object instead of being propagated.
				StackManager.CanDeleteStackItem(Cntx, anInfo.Reference);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public virtual void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Navigating to the stack that is already shown is rejected with a translated
				// message.
				if (anInfo.Reference.Equals(anObject.BaseReference))
				{
					throw new AlfaSolutionException(SolTr.Translate("The object is already in focus."));
				}

				string className = Cntx.GetClassName(anInfo.Reference);
				switch (anInfo.Name)
				{
					case "ComponentDetails":
						// For an item or element, the target becomes the component it references,
						// and the view is chosen by that component's class. A PlatformElement is
						// followed one level further to its own Component. For example, item, then
						// PlatformElement P, then P.Component C opens C in COM_ObjectView.
						// className is not updated after that extra step, so at most one of the
						// following tests matches. If none matches, the reference and view stay as
						// the caller set them.
						if (className == "StackItem" || className == "StackElement")
						{
							AlfaReference component = Cntx.GetRefValue(anInfo.Reference, "Component");
							
							if (component.IsEmpty)
							{
								throw new AlfaSolutionException(SolTr.Translate("The item does not reference a component."));
							}

							className = Cntx.GetClassName(component);

							if (className == "PlatformElement")
							{
								component = Cntx.GetRefValue(component, "Component");
								anInfo.View = "ObjectView:COM_ObjectView";
								anInfo.Reference = component;
							}

							if (className == "LocalComponent")
							{
								anInfo.View = "ObjectView:COML_ObjectView";
								anInfo.Reference = component;
							}

							if (className == "Component")
							{
								anInfo.View = "ObjectView:COM_ObjectView";
								anInfo.Reference = component;
							}
							
							if (className == "StandardPlatform")
							{
								anInfo.View = "ObjectView:SPL_ObjectView";
								anInfo.Reference = component;
							}
						}
						else if (className == "StandardPlatform")
						{
							anInfo.View = "ObjectView:SPL_ObjectView";
						}
						else if (className == "PlatformElement")
						{
							anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Component");
							anInfo.View = "ObjectView:COM_ObjectView";
						}
						
						break;

					case "StackElementDetails":
						// Elements owned by another stack still open, but read-only.
						if (!Cntx.GetRefValue(anInfo.Reference, "Stack").Equals(anObject.BaseReference))
						{
							anInfo.ViewMode = AppViewMode.ReadOnly;
						}
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public virtual void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The same ownership test as in navigation, but here it blocks the edit with an
				// error.
				if (!Cntx.GetRefValue(anInfo.Reference, "Stack").Equals(anObject.BaseReference))
				{
					throw new AlfaSolutionException(SolTr.Translate("The stack item belongs to another stack and therefore cannot be edited."));
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference stack = anObject.BaseReference;

				switch (anInfo.Name)
				{
					case "RescanStack":
						// The message returned by the rescan is passed back through anInfo,
						// together with the next button operation.
						string message = StackManager.RescanObjectStack(Cntx, stack);
						anInfo.NextOperation = ButtonOperation.Create;
						anInfo.Message = message;
						break;
					case "IncludeInStack":
						// Include and Exclude act on the selected rows. The "All" variants read
						// the selection but pass only the stack to StackManager.
						AlfaRefArray refIncludeArray = anObject.GetSelection();
						StackManager.SetExcludedFlag(Cntx, stack, refIncludeArray, false);
						break;
					case "ExcludeFromStack":
						AlfaRefArray refExcludeArray = anObject.GetSelection();
						StackManager.SetExcludedFlag(Cntx, stack, refExcludeArray, true);
						break;
					case "IncludeAllInStack":
						AlfaRefArray refIncludeAllArray = anObject.GetSelection();
						StackManager.SetExcludedFlagForAll(Cntx, stack, false);
						break;
					case "ExcludeAllFromStack":
						AlfaRefArray refExcludeAllArray = anObject.GetSelection();
						StackManager.SetExcludedFlagForAll(Cntx, stack, true);
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
		#endregion
	}
}
