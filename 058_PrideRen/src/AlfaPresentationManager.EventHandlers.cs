using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ObdaLix;
using PrideRen.Helpers;
using PrideRen.Model;
using PrideRen.NextGen;
using PrideRen.NextGen.PresentationModelFactories;
using PrideRen.SubViews;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using MibeNor;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.PropertyGrid;
using MibeNor.ResourceProviders;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;

using static QuanoLix.ButtonOperation;


namespace PrideRen
{
	public partial class AlfaPresentationManager 
	{
		/// <summary>
		/// Handles events sent by a component outside of an HTML form.
		/// </summary>
		private PresentationEvent HandlePropertyGridEvent(PresentationEvent ev)
		{
			// Events from any other sender pass through untouched and are returned unchanged.
			if (ev.Sender is AlfaPresentationPropertyGrid poPropGrid)
			{
				try
				{
					// The grid runs the edit itself first, so a design error it raises is caught
					// below and reported as a validation result.
					poPropGrid.ExecuteEvent(ev);

					if (ev.Type == PresentationEventType.Action && ev.SubType == ButtonOperation.Select_PropPicker)
					{
						// Performs the rest of the execution that is done by the HandleEvent, without implicit sender
						// extraction because the sender has to be the PropertyGrid, while the result needs to
						// be the value of the property (what HandleEvent would do).
						HandleEvent(ev);
						// Returning here skips BuildGridEventResponse, so the picker result
						// produced by HandleEvent is not overwritten by a rebuilt grid.
						return ev;
					}
				}
				catch (AlfaDesignException dex)
				{
					// A design error becomes an invalid validation part tied to the control that
					// raised it, and the grid is not rebuilt for this event.
					PropertyGridValidationResultModel val = new PropertyGridValidationResultModel
					{
						Id = dex.SourcedFromControlID,
						ValidationErrorMessage = dex.Message,
						Caption = Tr.Translate("Error"),
						IsValid = false
					};

					ev.ResponseParts.Add(val);
					return ev;
				}

				// Always rebuild the response after event handling (even when Stop == true), except for the events specified in
				// _propertyGridRebuildResponseEventTypes.
				BuildGridEventResponse(poPropGrid, ev);
			}

			return ev;
		}

		/// <summary>
		/// Clears and rewrites the PM's response model part collection holding the up-to-date response for an event handling coming
		/// from the specified property grid control.
		/// </summary>
		private void BuildGridEventResponse(AlfaPresentationPropertyGrid poPropGrid, PresentationEvent ev)
		{
			// Only event types listed in _propertyGridRebuildResponseEventTypes get a rebuilt
			// response here; all others leave ResponseParts as the grid left them.
			if (!_propertyGridRebuildResponseEventTypes.Contains(ev.Type))
			{
				// This response building mustn't be done by PM.
				return;
			}

			PropertyGridModelFactory factory = GetModelFactory<PropertyGridModelFactory>();
			ResponseModelPart response = null;

			// Starting an edit answers with just the editor, not the whole grid. When no editor is
			// built, EmptyResponseModel.Default still gives the client a part.
			if (ev.Type == PresentationEventType.PropertyGrid_Cmd && AlfaPresentationPropertyGrid.GetCommand(ev) == "PropertyGrid_StartEdit")
			{
				// Respond with the editor construction JSON or null if no editor is to be built.

				response = factory.CreateCurrentEditorResponse(poPropGrid) ?? EmptyResponseModel.Default;
				ev.ResponseParts.Add(response);
			}
			else
			{
				// Every other listed event type sends the whole grid model again.
				response = factory.Create(poPropGrid.Control);
				ev.ResponseParts.Add(response);
			}
		}

		private void RescanApplication(PresentationEvent ev)
		{
			// With no ActionInfo, or no area set, the whole content area is rescanned.
			AlfaActionInfo.AreaToRescanType rescanType = ev.ActionInfo?.AreaToRescan ?? AlfaActionInfo.AreaToRescanType.WholeContentArea;

			if (rescanType != AlfaActionInfo.AreaToRescanType.WholeContentArea)
			{
				// Check if the current content item should be rescanned only.
				bool handled = false;

				// AreaToRescan is a flag set, so the current-item and navigation-menu parts can
				// both be added to one response.
				if (rescanType.HasFlag(AlfaActionInfo.AreaToRescanType.CurrentContentItem))
				{
					AlfaView view = GetViewFromSender(ev);

					// Refetching a single item needs both the hosting content area and the button
					// that hosts the view; without either, the default rescan runs instead.
					if (view?.HostingContentArea != null && view.HostingContentAreaItemButton != null)
					{
						ResponseModelPart part = GetModelFactory<ContentAreaModelFactory>().CreateRequestFetchSpecificItems(view.HostingContentArea, view.HostingContentAreaItemButton.Id.ToEnumerable());
						ev.ResponseParts.Add(part);
					}
					else
					{
						// If the view isn't a content item, rescan all anyway.
						RescanByDefault(ev);
					}

					handled = true;
				}

				// Check if there's need to rescan the navigation menu.
				if (rescanType.HasFlag(AlfaActionInfo.AreaToRescanType.NavigationMenu))
				{
					ResponseModelPart part = GetModelFactory<MainNavigationMenuModelFactory>().Create();
					ev.ResponseParts.Add(part);
					// When WholeContentArea is also among the flags, handled is reset to false, so
					// the default rescan still runs after the menu part.
					handled = !rescanType.HasFlag(AlfaActionInfo.AreaToRescanType.WholeContentArea);
				}

				if (handled)
				{
					return;
				}
			}

			RescanByDefault(ev);
		}

		private void RescanByDefault(PresentationEvent ev)
		{
			// A full view and subview rebuild happens only outside modal dialogs and while a
			// current view exists; otherwise only the sender is rebuilt.
			if (ModalLevel == 0 && App.CurrentView != null)
			{
				// Normal mode.
				CreateCurrentViewModel(ev);
				CreateSubViewModels(ev);
			}
			else
			{
				// Rescan only the sender.
				CreateResponseForEventSender(ev);
			}
		}

		// Shortcuts to create response
		private void CreateResponseForEventSender(PresentationEvent ev)
		{
			CreatePresModelForRescan(ev, ev.Sender);
		}

		/// <summary>
		/// Handles the double click event.
		/// </summary>
		private PresentationEvent HandleDoubleClickEvent(PresentationEvent ev)
		{
			AlfaButton findActionButton(AlfaPresentationObject po)
			{
				string doubleClickAction = po.ObjectDef.DoubleClickAction;
				if (!string.IsNullOrEmpty(doubleClickAction))
				{
					return po.FindButtonByName(doubleClickAction);
				}

				return null;
			}
			return HandleRedirectedToButtonEvent(ev, findActionButton);
		}

		/// <summary>
		/// Handles the click event on a navigation cell.
		/// </summary>
		private PresentationEvent HandleClickNavigationActionEvent(PresentationEvent ev)
		{
			return HandleRedirectedToButtonEvent(ev, po =>
			{
				string action = po.ObjectDef.ClickNavigationAction;
				AlfaButton button = string.IsNullOrEmpty(action) ? null : po.FindButtonByName(action);

				return (button ?? po.GetDefaultClickNavigationButton(ev));
			});
		}

		private PresentationEvent HandleRedirectedToButtonEvent(PresentationEvent ev, Func<AlfaPresentationObject, AlfaButton> getButtonToRedirectTo)
		{
			// The type is cleared first so that every early return below hands back an event that
			// nothing else will dispatch on.
			ev.Type = PresentationEventType.None; //Hack to prevent lookup below working on the type

			if (!(ev.Sender is AlfaPresentationObject po))
			{
				return ev;
			}

			// A null button means the object defines no action for this gesture, and the event
			// ends as a no-op.
			AlfaButton props = getButtonToRedirectTo(po);

			if (props == null)
			{
				return ev;
			}

			(bool proceedWithAction, AlfaReference reference) = po.PreprocessRedirectedToButtonEvent(ev, this, props);

			if (!proceedWithAction)
			{
				return ev;
			}

			// The event is rewritten into an ordinary button action, so HandleEvent runs it as if
			// the button itself had been clicked.
			ev.Type = PresentationEventType.Action;
			ev.SubType = props.Operation;
			ev.SetButton(props);
			ev.ActionInfo.Reference = reference;
			ev.Arg = reference.ToString();

			// The returned event replaces ev, because HandleEvent works on a clone and the caller
			// needs the handled copy.
			ev = HandleEvent(ev); //ev is cloned in HandleEvent

			return ev;
		}

		private PresentationEvent HandleEditDependencyEvent(PresentationEvent ev)
		{
			ev.Type = PresentationEventType.None; //Hack to prevent lookup below working on the type

			if (!(ev.Sender is AlfaPresentationObject po))
			{
				return ev;
			}

			// The payload must carry "rowId"; if it is absent, the indexer gives null and ToString
			// throws.
			AlfaReference reference = new AlfaReference(ev.EventPayload["rowId"].ToString());

			ev.ActionInfo = new AlfaActionInfo("editdependency", EditDependency);
			ev.ActionInfo.Reference = reference;
			ev.Type = PresentationEventType.Action;
			ev.SubType = EditDependency;
			ev.Arg = reference.ToString();

			ev = HandleEvent(ev); //ev is cloned in HandleEvent

			return ev;
		}

		private void MakeNavigateReferenceEvent(PresentationEvent ev, AlfaReference aRef)
		{
			ev.Type = PresentationEventType.Action;
			ev.SubType = Navigate;

			ev.ActionInfo = new AlfaActionInfo("Navigate", Navigate);
			ev.ActionInfo.Reference = aRef;

			AlfaInstance instance = ModelSource.GetInstance(ev.ActionInfo.Reference);

			if (instance == null)
			{
				throw new AlfaSolutionException(Tr.Translate("Object not found."));
			}

			// The link is looked up by class and stereotype name first, then by the plain class
			// name of the referenced class.
			string view = ModelSource.Solution.GetClassNavigationViewLink(instance.ClassAndStereotypeName);

			// Attempt the evaluation to the base class.
			if (view.IsEmptyOrNull())
			{
				AlfaClass aClass = ms.FindClassById(ev.ActionInfo.Reference.ClassId);
				view = ModelSource.Solution.GetClassNavigationViewLink(aClass.Name);
			}

			if (string.IsNullOrEmpty(view)) {
				// Navigation cannot go on without a view, so a missing link aborts with a
				// translated solution error.
				throw new AlfaSolutionException(Tr.Translate("Object view not defined."));
			}

			ev.ActionInfo.View = view;
			// Handing the event to the application with Stop cleared lets the navigate action be
			// processed from the top level.
			ev.Sender = App;
			ev.Stop = false;
		}

		/// <summary>
		/// Indicates whether the specified event is a global search event.
		/// </summary>
		private bool IsGlobalSearchEvent(PresentationEvent ev)
		{
			// An event counts as a global search only when the payload has a non-empty "glob_srch"
			// value.
			return ev.EventPayload != null && !string.IsNullOrEmpty(ev.EventPayload.Value<string>("glob_srch"));
		}

		private void DeleteControlPicture(PresentationEvent ev)
		{
			string controlId = ev.SenderId;

			try
			{
				// The view whose control is changed is taken from the current object, then from
				// the wizard's current page, then from the sending control's view.
				IPresentationObject curPresObj = GetCurrentPresentationObject();

				AlfaView uploader = null;
				if (curPresObj is AlfaView view)
				{
					uploader = view;
				}
				else if (curPresObj is AlfaWizard wiz)
				{
					uploader = wiz.CurrentView;
				}
				else if (curPresObj is AlfaPresentationApp app && app.SubViews != null)
				{
					uploader = GetAppSubViewPictureHost(app);
				}
				else if (ev.Sender is AlfaControl control)
				{
					uploader = control.View;
				}

				// A missing view, control id or control ends the call quietly; the finally block
				// still supplies an empty response.
				if (uploader == null) return;
				if (string.IsNullOrEmpty(controlId)) return;

				AlfaControl pictureControl = uploader.FindControlById(controlId);
				if (pictureControl == null) return;

				string targetPropName = pictureControl.ControlDef.PropertyName;

				AlfaProperty targetProp = uploader.BaseInstance.Class.GetProperty(targetPropName);
				// Only properties of the picture type can be cleared; anything else is reported to
				// the user as an error.
				if (targetProp == null || targetProp.Type != AlfaValueType.Picture) throw new AlfaSolutionException(string.Format(Tr.Translate("The target property {0} does not exist or does not have a picture type defined."), targetPropName));

				AlfaValue targetPropVal = uploader.BaseInstance.GetValue(targetPropName);
				if (targetPropVal == null) throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot remove the picture from {0}."), targetPropName));

				targetPropVal.Clear();
				pictureControl.Picture = string.Empty;
			}
			catch (Exception ex)
			{
				// Any failure turns the event into an error message with no rescan, so the page is
				// not redrawn over the message.
				ev.Type = PresentationEventType.Message_Show;
				ev.SubType = QuanoLix.ButtonOperation.Message;

				string errorMessage = ex.Message;
				ev.Message = errorMessage;
				ev.EventMessage = new EventMessage(errorMessage, MessageType.Error);

				ev.NeedRescan = false;
			}
			finally
			{
				// The client always gets at least one response part, even after an early return or
				// a failure.
				if (!ev.ResponseParts.Any()) ev.ResponseParts.Add(EmptyResponseModel.Default);
			}
		}

		/// <summary>
		/// The view holding a picture control on the application level: uploads and deletes are
		/// accepted only when exactly one subview is open and it is the user settings or personal
		/// info subview; null otherwise.
		/// </summary>
		private static AlfaView GetAppSubViewPictureHost(AlfaPresentationApp app)
		{
			if (app.SubViews != null)
			{
				List<AlfaView> subViews = app.SubViews.GetAllViews(false);
				if (subViews != null && subViews.Count == 1)
				{
					AlfaView appSubView = subViews[0];
					if (appSubView.Name == UserSettingsSubview.SubviewName || appSubView.Name == UserPersonalInfoSubview.SubviewName)
					{
						return appSubView.ActiveView;
					}
				}
			}
			return null;
		}

		private void UploadControlPicture(PresentationEvent ev)
		{
			string fileId = ev.FileIDs?.FirstOrDefault();
			if (string.IsNullOrEmpty(fileId))
			{
				// This guard sits outside the try blocks, so the caller sees the exception instead
				// of a message event.
				throw new InvalidOperationException("Upload control picture is called with no files uploaded.");
			}

			try
			{
				IPresentationObject curPresObj = GetCurrentPresentationObject();

				AlfaView uploader = null;
				if (curPresObj is AlfaView view)
				{
					uploader = view;
				}
				else if (curPresObj is AlfaWizard wiz)
				{
					uploader = wiz.CurrentView;
				}
				else if (curPresObj is AlfaPresentationApp app)
				{
					// Specific case where the Application's subview pane is also a viable source of file uploads.
					uploader = GetAppSubViewPictureHost(app);
				}

				if (uploader == null) return;
				string controlId = ev.SenderId;
				if (string.IsNullOrEmpty(controlId)) return;

				AlfaControl pictureControl = uploader.FindControlById(controlId);
				if (pictureControl == null) return;

				var fileProvider = BriritorServicesProvider.GetRequiredService<IUploadDownloadFileStorageProvider>();

				try
				{
					(PicType expectedValueType, IFileInfo uploadedFile) = fileProvider.ValidateAndParsePictureFileDownloadData(fileId, (100 * 1024));

					string targetPropName = pictureControl.ControlDef.PropertyName;

					AlfaProperty targetProp = uploader.BaseInstance.Class.GetProperty(targetPropName);
					if (targetProp == null || targetProp.Type != AlfaValueType.Picture) throw new AlfaSolutionException(string.Format(Tr.Translate("The target property {0} does not exist or does not have a picture type defined."), targetPropName));

					AlfaImage newPicture = new AlfaImage(uploadedFile) { SubType = expectedValueType };

					AlfaValue targetPropVal = uploader.BaseInstance.GetValue(targetPropName);
					if (targetPropVal == null) throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot save the picture to {0}."), targetPropName));

					targetPropVal.Set(newPicture);
					uploader.PreparePicture(pictureControl, (AlfaPicValue)targetPropVal);

					// Respond with the newly rebuilt control whose content belongs to the newly uploaded picture
					// and a validation response part, stating that validation has succeeded, causing the picture
					// control to set itself into an uploaded state and paint itself again.
					ResponseModelPart part = GetModelFactory<PicturePickerControlModelFactory>().CreateUploadValidationResult(pictureControl, uploadedFile);
					ev.ResponseParts.Add(part);
				}
				catch (Exception ex)
				{
					// By default, all response parts are emptied. Here we add a validation response, in order to show
					// to the user on the client site the exception being thrown. This is used since messages from a
					// page redesign won't necessarily be visible.
					// As an additional response, a message is also shown using a MSG response part. It will be visible when the
					// view upholding the uploader control is visible.
					ev.Type = PresentationEventType.Message_Show;
					ev.SubType = QuanoLix.ButtonOperation.Message;

					string errorMessage = ex.Message;
					ev.Message = errorMessage;
					ev.EventMessage = new EventMessage(errorMessage, MessageType.Error);

					ev.NeedRescan = false;
					// The invalid validation part is tied to the control id, so the error shows at
					// the uploader even when the message part is not visible.
					ev.ResponseParts.Add(new ValidationResultModel { Id = controlId, IsValid = false });
				}
				finally
				{
					// Remove the file from the file storage once we are done with uploading it.
					if (!fileProvider.RemoveFileAsync(fileId).Result)
					{
						LogHelper.WriteWarning(LogSubjects.General, "Could not remove uploaded file after processing: " + fileId);
					}
				}
			}
			finally
			{
				if (!ev.ResponseParts.Any()) ev.ResponseParts.Add(EmptyResponseModel.Default);
			}
		}

		private PresentationEvent PreprocessMoveEvent(PresentationEvent ev)
		{
			// A direct cast is used, so a sender that is not a matrix throws; only a null sender
			// reaches the check below.
			AlfaMatrix matrix = (AlfaMatrix)ev.Sender;
			if (matrix == null) return null;

			// The payload's "target" value is the id of the item or cell being dragged, even
			// though it is parsed into iToId.
			string targetParam = (string)ev.EventPayload["target"];
			if (string.IsNullOrEmpty(targetParam)) return null;

			int iToId = -1;
			if (!int.TryParse(targetParam, out iToId)) return null;

			int fromCol = -1;
			int fromRow = -1;
			AlfaMatrixItem fromItem = matrix.FindItemByID(iToId);
			if (fromItem == null)
			{
				AlfaMatrixCell fromCell = matrix.FindCellByID(iToId);
				if (fromCell != null)
				{
					fromCol = fromCell.Column;
					fromRow = fromCell.Row;
				}
			}
			else
			{
				fromCol = fromItem.Column;
				fromRow = fromItem.Row;
			}

			// The move goes on only when the source resolves to an item or a cell with a row and a
			// column.
			if (fromRow == -1 || fromCol == -1) return null;

			// The source is selected before iToId is reused for the drop target taken from
			// ev.Result.
			matrix.SetSelection(iToId);

			string target = ev.Result;

			if (string.IsNullOrEmpty(target)) return null;
			if (!int.TryParse(target, out iToId)) return null;

			AlfaMatrixItem toItem = matrix.FindItemByID(iToId);
			if (toItem == null) return null;

			// The clipboard is emptied so that it holds only this one entry, which the
			// restore-clipboard action then applies.
			matrix.ClearClipboard();
			POSelection posel = new POSelection(toItem.Reference);
			posel.Column = toItem.Column;
			posel.Row = toItem.Row;
			// When "ctrlkey" is present in the payload, the drop copies instead of moving.
			if (ev.EventPayload["ctrlkey"] != null)
				posel.Operation = Copy;
			else
				posel.Operation = Move;
			matrix.Clipboard.Add(posel);

			AlfaButton act = new AlfaButton();
			act.Operation = Paste;
			act.Name = "Move";
			act.Transaction = true;
			// The synthetic button takes its enable check from the target item, and it runs as a
			// transaction.
			act.EnableAction = toItem.ExecuteEnableAction;

			ev.SubType = Paste;
			ev.ActionInfo = new AlfaActionInfo(act);

			// A null return from any check above means the move is abandoned.
			return ev;
		}

		private void HandleDrillDownRequest(PresentationEvent e)
		{
			if (e.Sender == null)
			{
				return;
			}

			if (!(e.Sender is AlfaPresentationObject po))
			{
				return;
			}

			// Take the drill-down target from the event, it may contain multiple references
			var refsToken = e.EventPayload["refs"];

			if (refsToken == null)
			{
				return;
			}

			if (refsToken.Type == Newtonsoft.Json.Linq.JTokenType.Array)
			{
				// Array entries that give null or empty references are dropped, so Refs can end up
				// empty.
				var refStrs = refsToken.ToObject<String[]>();

				// Clears on this.Refs and sets the new values.
				e.Refs.Set(refStrs.Select(s => new AlfaReference(s)).Where(r => !AlfaReference.IsNullOrEmpty(r)).ToArray());
			}
			else if (refsToken.Type == Newtonsoft.Json.Linq.JTokenType.String)
			{
				// A single string replaces any references already on the event, and is added only
				// if it is non-empty.
				e.Refs.Clear();
				var @ref = new AlfaReference(refsToken.ToObject<String>());
				if (!AlfaReference.IsNullOrEmpty(@ref))
				{
					e.Refs.Add(@ref);
				}
			}

			if (e.Refs.Count == 0)
			{
				return;
			}

			po.SetSelection(e.Refs);

			// Use explicitely evaluated target ref in the successive method calls

			if (po.View != null && po.View.IsDataWorkbench && po.View.ViewDef is AlfaViewDef
				&& (po.View.ViewDef as AlfaViewDef).OwnerTag is DataWorkbench.AlfaDataWorkbench)
			{
				// The flag tells the data workbench view that this navigation comes from a
				// drill-down.
				po.View.Globals[DataWorkbench.AlfaDataWorkbench.IsNavToDrillDown] = true;
			}

			// try to use "Navigate" button
			var navButton = po.GetContextMenu().Cast<AlfaButton>()
							.Where(b => b.Operation == ButtonOperation.Navigate)
							.FirstOrDefault();

			// Data sets fall back to a new Navigate button when their context menu has none; other
			// objects without one do nothing.
			if (navButton == null && !(po is AlfaPresentationDataSet))
			{
				// not a navigation button found, do nothing
				return;
			}

			if (navButton == null)
			{
				navButton = new AlfaButton(ButtonOperation.Navigate);
			}

			AlfaActionInfo aci = e.ActionInfo = new AlfaActionInfo(navButton);
			e.Type = PresentationEventType.Action;
			e.SubType = navButton.Operation;

			// Only the first reference is navigated to, even when several were selected.
			aci.Reference = e.Refs[0];

			// Call the switch statement etc. with locally evaluated target ref
			try
			{
				HandleEvent(e);
			}
			finally
			{
				// The client always gets at least one response part, even when HandleEvent throws.
				if (!e.ResponseParts.Any()) e.ResponseParts.Add(EmptyResponseModel.Default);
			}
		}

		/// <summary>
		/// Creates a subview that handles user's settings for portfolio and opens its subview pane.
		/// </summary>
		private void ShowUserSettingsPane(PresentationEvent e)
		{
			ShowAppSubviewPane(e, UserSettings.ToString());
		}

		/// <summary>
		/// Creates a subview that handles user's personal info and opens its subview pane.
		/// </summary>
		private void ShowUserPersonalInfoPane(PresentationEvent e)
		{
			ShowAppSubviewPane(e, UserPersonalInfo.ToString());
		}

		/// <summary>
		/// Creates a subview that presents special help information about the subject context, and opens its subview pane.
		/// </summary>
		private void ShowHelpContext(PresentationEvent e)
		{
			ShowAppSubviewPane(e, AlfaViewType.Help.ToString());
		}

		/// <summary>
		/// Creates a Subview and a subview pane for it. The intent of this particular subview pane is to show
		/// a list of small groups of properties determined through the specified operation, which would be used
		/// to build the subview.
		/// </summary>
		private void ShowAppSubviewPane(PresentationEvent e, string op)
		{
			// The operation name selects which application-level subview is built.
			var subView = BriritorServicesProvider.GetRequiredService<PrideRen.SubViews.ApplicationLevelSubviewCreator>().CreateFromOperation(op);

			var responsePart = GetModelFactory<SubViewModelFactory>().Create(subView);

			// A null part means no pane is opened and nothing is added to the response.
			if (responsePart != null)
			{
				e.ResponseParts.Add(responsePart);
			}
		}

		/// <summary>
		/// Dispatches the event type for the customized column list subview.
		/// </summary>
		private void ShowCustomizeDSColumnsPane(PresentationEvent e)
		{
			if (e.Sender != null && e.Sender is AlfaPresentationObject po)
			{
				ShowPresSubview(e, po, CustomizeDSColumns, false);
			}
		}

		private void ShowCustomizeDWColumnsPane(PresentationEvent e)
		{
			if (e.Sender != null && e.Sender is AlfaPresentationObject po)
			{
				ShowPresSubview(e, po, CustomizeDWColumns, true);
			}
		}

		private void ShowCustomizeBusinessChartSettingsPane(PresentationEvent e)
		{
			if (e.Sender != null && e.Sender is AlfaPresentationObject po)
			{
				ShowPresSubview(e, po, CustomizeBusinessChartSettings, true);
			}
		}

		private void ShowCustomizeGanttSettingsPane(PresentationEvent e)
		{
			if (e.Sender != null && e.Sender is AlfaPresentationObject po)
			{
				ShowPresSubview(e, po, ButtonOperation.CustomizeGanttSettings, true);
			}
		}

		private void ShowCustomizeDataQualitySettingsPane(PresentationEvent e)
		{
			if (e.Sender != null && e.Sender is AlfaPresentationObject po)
			{
				ShowPresSubview(e, po, CustomizeDataQualitySettings, true);
			}
		}

		private void ShowHidePageSubView(PresentationEvent e)
		{
			if (e.Sender != null && e.Sender is AlfaProfileToolBar tb)
			{
				ShowPresSubview(e, tb, CA_ShowHidePage, false);
			}
		}

		private void AddPageSubView(PresentationEvent e)
		{
			if (e.Sender != null && e.Sender is AlfaProfileToolBar tb)
			{
				ShowPresSubview(e, tb, CA_AddPage, false);
			}
		}


		private void EditPageSubView(PresentationEvent e)
		{
			if (e.Sender != null && e.Sender is AlfaProfileToolBar tb)
			{
				ShowPresSubview(e, tb, CA_EditPage, false);
			}
		}

		private void ShowAddContentSubView(PresentationEvent e)
		{
			if (e.Sender != null && e.Sender is AlfaProfileToolBar tb)
			{
				ShowPresSubview(e, tb, CA_AddContent, false);
			}
		}



		private void ShowDisgnPOSettingsSubView(PresentationEvent e)
		{
			if (e.Sender != null && e.Sender is AlfaPresentationObject po)
			{
				ShowPresSubview(e, po, Design_POSettings, false);
			}
		}



		private void ShowCustomizeKanbanSettingsPane(PresentationEvent e)
		{
			if (e.Sender != null && e.Sender is AlfaPresentationObject po)
			{
				ShowPresSubview(e, po, CustomizeKanbanSettings, true);
			}
		}


		private void ShowPortfolioSettingsPane(PresentationEvent e)
		{
			if (e.Sender != null && e.Sender is AlfaPresentationObject po)
			{
				ShowPresSubview(e, po, CustomizePortfolioReportSettings, true);
			}
		}

		private void ShowCardSettingsPane(PresentationEvent e)
		{
			if (e.Sender != null && e.Sender is AlfaPresentationObject po)
			{
				ShowPresSubview(e, po, CustomizeCardSettings, true);
			}
		}


		/// <summary>
		/// Creates a subview pane containing the subview. The intent of the subview pane and its subview is showing
		/// a form with values from the selected presentation object. It's created by the operation passed as a parameter.
		/// </summary>
		private void ShowPresSubview(PresentationEvent e, AlfaPresentationObject po, ButtonOperation op, bool bChekForDWB)
		{
			if (bChekForDWB)
			{
				// Panes that set bChekForDWB require the view definition to be owned by a data
				// workbench and throw otherwise.
				if ((po.View.ViewDef as AlfaViewDef).OwnerTag is DataWorkbench.AlfaDataWorkbench == false)
				{
					throw new Exception(Tr.Translate("Data Worbench not found."));
				}
			}

			var subview = BriritorServicesProvider.GetRequiredService<PrideRen.SubViews.PresObjButtonOpSubviews.PresentationObjectButtonOperationSubviewCreator>().Create(po, op);
			var responsePart = GetModelFactory<SubViewModelFactory>().Create(subview);

			if (responsePart != null)
			{
				e.ResponseParts.Add(responsePart);
			}
		}

		private void ShowViewFilter(PresentationEvent e)
		{
			if (e.Sender is AlfaPresentationObject po)
			{
				// A view opens its own filter; any other object uses the filter of the view that
				// hosts it.
				AlfaView view = po as AlfaView ?? po.View;
				DoShowViewFilter(view, e);
			}
		}

		private void DoShowViewFilter(AlfaView view, PresentationEvent e)
		{
			// The provider picks a factory for this view, and that factory then builds the filter
			// subview for the same view.
			var subview = BriritorServicesProvider.GetRequiredService<ViewBasedSubviewFactoryProvider>().Create(view).Create(view);

			var responsePart = GetModelFactory<SubViewModelFactory>().Create(subview);

			if (responsePart != null)
			{
				e.ResponseParts.Add(responsePart);
			}
		}
	}
}
