using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;

namespace PrideRen.NextGen.PresentationModelFactories
{
	/// <summary>
	/// Makes the dialog model of a selector view (the view opened to pick objects). Inferred from
	/// the handlers that show it and from EditDialogFactory: the selector closes with the events
	/// Selector_Close (OK, submits the selection) and Selector_Cancel (Cancel, the cross).
	/// </summary>
	internal class SelectorDialogFactory : BasePresentationFactory
	{
		private const int headerHeight = 30;
		private const int footerHeight = 62;
		private readonly IViewModelFactory _viewModelFactory;

		public SelectorDialogFactory(IAlfaPresentationManagerAccessor pmAccessor, IViewModelFactory viewModelFactory) : base(pmAccessor)
		{
			_viewModelFactory = viewModelFactory;
		}

		public ResponseModelPart Create(IPresentationObject po)
		{
			if (!(po is AlfaView view))
			{
				// Only a view can be shown as a selector.
				throw new InvalidOperationException($"Unexpected type for '{typeof(IPresentationObject)}' implementation in '{typeof(SelectorDialogFactory)}': '{po?.GetType().FullName}'.");
			}
			var viewModel = (AlfaViewModel)_viewModelFactory.Create(view, false);
			var model = new EditDialogModel
			{
				Id = string.Join("_", "selectorForm", po.Id, Base36Utility.CreateBase36Guid()),
				DialogCaption = AlfaCore.Tr.TranslateMM(view.Caption),
				ViewModel = viewModel,
				DialogButtons = CreateSelectorButtons(view).ToArray(),
				FrameHeight = headerHeight + footerHeight + view.Height,
				FrameWidth = view.Width,
				ContentHeight = view.Height,
				ContentWidth = view.Width,
				CrossClickEventName = PresentationEventType.Selector_Cancel.ToString(),
				PopupWindow = (view.ViewDef != null && view.ViewDef.PopupWindow)
			};
			return model;
		}

		/// <summary>
		/// Cancel and OK; the captions of the view definition are used where it names them.
		/// </summary>
		private IEnumerable<DialogButtonModel> CreateSelectorButtons(AlfaView view)
		{
			string cancelCaption = view.ViewDef?.CancelButtonCaption;
			yield return new DialogButtonModel
			{
				Caption = string.IsNullOrWhiteSpace(cancelCaption) ? AlfaCore.Tr.Translate("Cancel") : AlfaCore.Tr.TranslateMM(cancelCaption),
				EditorEventName = PresentationEventType.Selector_Cancel.ToString(),
				IsPrimary = false,
			};
			string okCaption = view.ViewDef?.OkButtonCaption;
			yield return new DialogButtonModel
			{
				Caption = string.IsNullOrWhiteSpace(okCaption) ? AlfaCore.Tr.Translate("OK") : AlfaCore.Tr.TranslateMM(okCaption),
				EditorEventName = PresentationEventType.Selector_Close.ToString(),
				IsPrimary = true,
				SubmitOnClick = true
			};
		}
	}
}
