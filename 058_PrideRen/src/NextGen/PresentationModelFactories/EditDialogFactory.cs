/*
 * Builds the dialog response model for a presentation object edited in a dialog, handling a wizard
 * or a plain view and throwing for any other type. For a view it combines the view model, a
 * rendered header and either OK/Cancel or multi-record navigation buttons. For a wizard it adds
 * step text, an optional step picker, help and image data, and Back/Forward buttons. Header HTML
 * for both passes through GetHtmlByCulture, which renders it for the model culture with context
 * parameters and keeps only the body. Frame sizes add fixed header and footer heights to the
 * content size.
 */
using System.Linq;
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Configuration;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using System.Drawing;
using System.Globalization;
using QuanoLix.Cryptography;
using AlfaCore.Infrastructure;
using PrideRen.Model;
using Microsoft.Extensions.Options;

namespace PrideRen.NextGen.PresentationModelFactories
{
	internal class EditDialogFactory : BasePresentationFactory 
	{
		/// <summary>
		/// Fixed heights added to the content height to size the whole dialog frame.
		/// </summary>
		private const int headerHeight = 30;
		private const int footerHeight = 62;
		private readonly IViewModelFactory _viewModelFactory;
		private readonly IAlfaPresentationManagerAccessor _pmAccessor;
		private readonly IRuntimePathManager _runtimePathManager;
		private readonly BriritorRuntimeOptions _runtimeOptions;
		
		public EditDialogFactory(IAlfaPresentationManagerAccessor pmAccessor, IViewModelFactory viewModelFactory, IRuntimePathManager runtimePathManager, IOptions<BriritorRuntimeOptions> rtOptions):base(pmAccessor)
		{
			_pmAccessor = pmAccessor;
			_viewModelFactory = viewModelFactory;
			_runtimePathManager = runtimePathManager;
			_runtimeOptions = rtOptions.Value;
		}
		
		public ResponseModelPart Create(IPresentationObject po)
		{
			EditDialogModel model;
			var idParts = new string[] {
				"editForm",
				po.Id,
				Base36Utility.CreateBase36Guid()
			};
			// Wizard is tested first; anything that is neither a wizard nor a view is rejected
			// with the concrete type name in the message.
			if (po is AlfaWizard wizard) {
				model = CreateWizardDialog(wizard);
			}
			else if (po is AlfaView view) {
				model = CreateEditDialog(view);
			}
			else {
				throw new InvalidOperationException($"Unexpected type for '{typeof(IPresentationObject)}' implementation in '{typeof(EditDialogFactory)}': '{po.GetType().FullName}'.");
			}
			// The id is the three parts joined with underscores, for example "editForm_" + po.Id +
			// "_" + the generated base-36 part.
			model.Id = string.Join('_', idParts);
			return model;
		}

		private EditDialogModel CreateEditDialog(AlfaView view)
		{
			var viewModel = (AlfaViewModel)_viewModelFactory.Create(view, false);
			// The button sequence is lazy; ToArray runs it once here.
			var dialogButtons = CreateEditDialogButtons(view).ToArray();
			var (headerHtml, viewHeaderHeight) = CreateEditorHeader(view);
			// In DevelopMV mode the view name is appended to the translated caption, e.g.
			// "Customer(CustomerView)".
			var dialogCaption = AlfaCore.Tr.TranslateMM(view.Caption) + ((_runtimeOptions.ApplicationRuntimeMode == RuntimeMode.DevelopMV) ? ("(" + view.Name + ")") : string.Empty);
			var dialogModel = new EditDialogModel
			{
				DialogCaption = dialogCaption,
				ViewModel = viewModel,
				HeaderHtml = headerHtml,
				HeaderHeight = headerHtml != null ? viewHeaderHeight : null,
				DialogButtons = dialogButtons,
				FrameHeight = viewHeaderHeight + headerHeight + footerHeight + view.Height,
				FrameWidth = view.Width,
				ContentHeight = view.Height,
				ContentWidth = view.Width,
				CrossClickEventName = PresentationEventType.Editor_Cancel.ToString(),
				PopupWindow = (view.ViewDef != null && view.ViewDef.PopupWindow)
			};
			
			// A ViewPosition of 0 leaves Position unset. Any other value is parsed
			// case-insensitively from its string form into PositionType, and ViewWidth is applied
			// only when that parse succeeds and the width is non-empty.
			if(view.ViewDef != null) {
				if (view.ViewDef.ViewPosition != 0) {
					if (Enum.TryParse(view.ViewDef.ViewPosition.ToString(), true, out PositionType positionType))
					{
						dialogModel.Position = positionType.ToString();
						if (!string.IsNullOrEmpty(view.ViewDef.ViewWidth))
						{
							dialogModel.ViewWidth = view.ViewDef.ViewWidth;
						}
					}
				}
			}
			
			return dialogModel;
		}

		private EditDialogModel CreateWizardDialog(AlfaWizard wizard) {
			var view = wizard.CurrentView;
			var viewModel = (AlfaViewModel)_viewModelFactory.Create(view, false);
			var dialogButtons = CreateWizardButtons(wizard, view).ToArray();
			var dialogHeader = CreateWizardDialogHeader(wizard);
			string forwardButtonState;
			var step = wizard.CurrentStep;
			// Straight wizards show "Step n of total", where total is the button count and n is
			// the selected button's one-based position. With 5 buttons and the third selected, the
			// text is "Step 3 of 5". An index of -1 gives 0, which is shown as step 1.
			if (wizard.WizardDef.Type == AlfaWizardType.Straight) {
				var totalStepsNumber = wizard.Buttons.Count;
				var currentStepNumber = wizard.Buttons.IndexOfObject(wizard.SelectedButton) + 1;
				if (currentStepNumber == 0) {
					currentStepNumber = 1;
				}
				forwardButtonState = string.Format(AlfaCore.Tr.Translate("Step {0} of {1}"), currentStepNumber, totalStepsNumber);
			}
			else {
				// Other wizard types show the step's LevelId instead; with no current step the
				// placeholder stays empty.
				forwardButtonState = string.Format(AlfaCore.Tr.Translate("Step {0}"), step?.LevelId);
			}

			// A non-empty caption of the selected button is appended, e.g. "Step 3 of 5: Address".
			var currentStepName = wizard.SelectedButton.Caption;
			if (!string.IsNullOrEmpty(currentStepName)) {
				forwardButtonState += ": " + currentStepName;
			}
			
			// A step colour is sent only when a step exists and its caption colour is not
			// transparent.
			string headerColor = (step != null && step.CaptionColor != Color.Transparent)
				? AlfaColorTranslator.ToHtml(step.CaptionColor)
				: null;
			
			var dialogCaption = AlfaCore.Tr.TranslateMM(wizard.Caption) + ((_runtimeOptions.ApplicationRuntimeMode == RuntimeMode.DevelopMV) ? ("(" + wizard.Name + ")") : string.Empty);
			
			//steps selector
			string stepsListCaption = null;
			string stepsListHint = null;
			ListBoxModel stepsList = null;
			if (wizard.ShowSteps)
			{
				stepsListCaption = AlfaCore.Tr.Translate("Go to Step:");
				
				var allSteps = wizard.GetStepNames();
				var currentIndex = wizard.GetCurrentStepIndex();
				// The current step's caption prefixes the hint only when the index lies within the
				// step list.
				var currentStep = (currentIndex >= 0 && currentIndex < allSteps.Count) ? allSteps[currentIndex].Caption + ". " : string.Empty;
				
				// Each item's value is its zero-based index as an invariant string. Only the item
				// at the current index is selected, and picking one raises Wizard_NavigateToItem
				// with that value as "buttonId".
				stepsList = new ListBoxModel {
					Items = allSteps.Select((el, index) => new SelectItemModel {
						Caption = el.Caption,
						Value = index.ToString(CultureInfo.InvariantCulture),
						Selected = index == currentIndex
					}).ToArray()
				};
				
				stepsListHint = currentStep + AlfaCore.Tr.Translate("Open the drop-down menu in order to select a different wizard step.");
			}

			// Unlike the view dialog, the wizard frame height ignores any header height: wizard
			// height + 30 + 62, e.g. 400 gives 492.
			return new EditDialogModel
			{
				DialogCaption = dialogCaption,
				DialogButtons = dialogButtons,
				HeaderHtml = dialogHeader,
				ViewModel = viewModel,
				WizardImage = wizard.ImageString,
				WizardSelectedButtonHint = wizard.SelectedButton.Hint,
				WizardHelpLinkHref = wizard.GetHelpFile(),
				WizardHelpLinkText = AlfaCore.Tr.Translate("Click to access help for this wizard step"),
				WizardStepInfo = forwardButtonState,
				WizardStepCaptionColor = headerColor,
				ExitButtonHint = wizard.SelectedButton.ButtonValuesForHtml["ExitButtonHint"] as string,
				FrameWidth = wizard.WizardDef.Width,
				FrameHeight = wizard.WizardDef.Height + headerHeight + footerHeight,
				ContentWidth = wizard.WizardDef.Width,
				ContentHeight = wizard.WizardDef.Height,
				CrossClickEventName = PresentationEventType.Wizard_Cancel.ToString(),
				
				StepsList = stepsList,
				StepsListCaption = stepsListCaption,
				StepsListHint = stepsListHint,
				StepsListServerEventTypeName = PresentationEventType.Wizard_NavigateToItem.ToString(),
				StepsListServerEventParamName = "buttonId",
			};
		}


		/// <summary>
		/// Returns (null, 0) when the view has no header HTML or rendering yields nothing.
		/// Otherwise it returns the body HTML with the view's header height, clamped to at least 0.
		/// </summary>
		private (string html, int height) CreateEditorHeader(AlfaView view)
		{
			var headerHtml = view.GetHeaderHtml();
			if (string.IsNullOrEmpty(headerHtml))
				return (null, 0);
			AlfaNameValueCollection baseReferenceContextParams = new AlfaNameValueCollection
			{
				{ "@BASE", view.BaseReference.ToSqlString() }
			};
			string html = GetHtmlByCulture(headerHtml, baseReferenceContextParams, view);
			return !string.IsNullOrEmpty(html)
				? (html, Math.Max(0, view.HeaderHeight))
				: (null, 0);
		}
		
		/// <summary>
		/// A new XHTML document is built on each call from the model source. Errors while reading
		/// the markup or downloading its temp files are ignored, so rendering goes on with whatever
		/// was read. Non-empty output is reduced to its body content; empty output is returned as
		/// is.
		/// </summary>
		private string GetHtmlByCulture(string headerHtml, AlfaNameValueCollection parameters, AlfaView view)
		{
			var modelSource = _pmAccessor.PresentationManager.ModelSource;
			AlfaXHtmlDocument _xhtml = new AlfaXHtmlDocument(modelSource);
			_xhtml.AllowNavigation = true;
			_xhtml.TmpPath = _runtimePathManager.GetTempFolderPhysicalPath();
			try
			{
				_xhtml.ReadFromString(headerHtml);
			}
			catch
			{
			}
			string html = _xhtml.GetHtmlByCulture(modelSource.MMCulture, parameters);
			if (!string.IsNullOrEmpty(html))
			{
				try
				{
					_xhtml.DownloadTempFiles(AlfaRunTimeEnv.TmpPhysicalPath, view);
				}
				catch
				{
				}
				// Parse header html & extract <body> content.
				html = HtmlContentValidator.ParseHtmlAndGetBody(html);
			}
			return html;
		}

		private IEnumerable<DialogButtonModel> CreateEditDialogButtons(AlfaView view)
		{
			// Multi-editors step through several base references, so they get Next/Finish and
			// Previous instead of OK/Cancel.
			if (!view.IsMultiEditor) {
				return CreateSingleEditorDialogButtons(view);
			}
			else {
				return CreateMultiEditorDialogButtons(view);
			}
		}

		/// <summary>
		/// Buttons are yielded in a fixed order: guided-data close, Cancel, OK. With no ViewDef
		/// both Cancel and OK appear. A blank custom caption falls back to the translated default;
		/// a custom one goes through TranslateMM.
		/// </summary>
		private IEnumerable<DialogButtonModel> CreateSingleEditorDialogButtons(AlfaView view) {
			var viewDef = view.ViewDef;
			if (!view.OptionalGuidedDataView.IsEmptyOrNull()) {
				var closeViewButton = new DialogButtonModel {
					Caption = AlfaCore.Tr.Translate(AlfaUIControlTexts.GDVCelosePopup.GetDescription()),
					EditorEventName = "Editor_Close",
					IsPrimary = false,
					SubmitOnClick = true,
					ContextInfo = "GDV",
				};
				yield return closeViewButton;
			}
			if (viewDef == null || viewDef.HasCancelButton) {
				var cancelCaption = viewDef?.CancelButtonCaption;
				
				var cancelButton = new DialogButtonModel {
					Caption = string.IsNullOrWhiteSpace(cancelCaption) ? AlfaCore.Tr.Translate("Cancel") : AlfaCore.Tr.TranslateMM(cancelCaption),
					EditorEventName = "Editor_Cancel",
					IsPrimary = false,
				};
				yield return cancelButton;
			}

			if (viewDef == null || viewDef.HasOKButton) {
				var okCaption = viewDef?.OkButtonCaption;
				
				var okButton = new DialogButtonModel
				{
					Caption = string.IsNullOrWhiteSpace(okCaption) ? AlfaCore.Tr.Translate("OK") : AlfaCore.Tr.TranslateMM(okCaption),
					EditorEventName = "Editor_Close",
					IsPrimary = true,
					SubmitOnClick = true
				};
				yield return okButton;
			}
		}
		
		/// <summary>
		/// Exactly one of Next or Finish comes first. Both raise Editor_Next, but only Next is
		/// primary. Previous always follows and is disabled when there is no previous base
		/// reference; null leaves Disabled unset rather than false.
		/// </summary>
		private IEnumerable<DialogButtonModel> CreateMultiEditorDialogButtons(AlfaView view) 
		{
			if (view.HasNextBaseReference) {
				var nextButton = new DialogButtonModel {
					Caption = AlfaCore.Tr.Translate("Next >"),
					EditorEventName = "Editor_Next",
					IsPrimary = true,
					SubmitOnClick = true
				};
				yield return nextButton;
			}
			else {
				var finishButton = new DialogButtonModel {
					Caption = AlfaCore.Tr.Translate("Finish"),
					EditorEventName = "Editor_Next",
					SubmitOnClick = true
				};
				yield return finishButton;
			}
			var prevButton = new DialogButtonModel {
				Caption = AlfaCore.Tr.Translate("< Previous"),
				EditorEventName = "Editor_Previous",
				Disabled = view.HasPreviousBaseReference ? null : true,
				SubmitOnClick = true
			};
			yield return prevButton;
		}

		private string CreateWizardDialogHeader(AlfaWizard wizard)
		{
			AlfaWizardStep step = wizard.CurrentStep;
			if (step == null || !wizard.ShowCommentsPanel) {
				return null;
			}
			var buttonCaption = wizard.SelectedButton.Caption;
			var headerHtml = step.HeaderHtml;
			if (!string.IsNullOrEmpty(headerHtml)) {
				AlfaNameValueCollection headerContextParams = new AlfaNameValueCollection
				{
					{ "@BASE", step.BaseReference.ToSqlString() },
					{ "@CURRENT_STEP", buttonCaption },
				};
				var html = GetHtmlByCulture(headerHtml, headerContextParams, wizard.CurrentView);
				if (!string.IsNullOrEmpty(html)) {
					headerHtml = html;
				}
			}
			return headerHtml;
		}
		
		/// <summary>
		/// The configure button appears only in the CustomizeWizard test mode and Back only when
		/// the definition has one. Forward is always last, primary, and captioned with the wizard's
		/// next-button name.
		/// </summary>
		private IEnumerable<DialogButtonModel> CreateWizardButtons(AlfaWizard wizard, AlfaView aView)
		{
			if (pm.App.TestMode == AlfaViewTestMode.CustomizeWizard) {
				yield return new DialogButtonModel {
						Caption = AlfaCore.Tr.Translate("Configue..."),
						EditorEventName = PresentationEventType.CustomizeView_Show.ToString(),
						Disabled = false,
						SubmitOnClick = true
					}
				;
			}
			
			if (wizard.WizardDef.HasBackButton) {
				yield return new DialogButtonModel {
						Caption = AlfaCore.Tr.Translate("< Back"),
						EditorEventName = PresentationEventType.Wizard_Back.ToString(),
						Disabled = wizard.BackButtonState ? null : true,
						SubmitOnClick = true
					}
				;
			}

			yield return new DialogButtonModel {
					Caption = wizard.NextButtonName,
					EditorEventName = PresentationEventType.Wizard_Forward.ToString(),
					IsPrimary = true,
					SubmitOnClick = true
				}
			;
		}
	}
}
