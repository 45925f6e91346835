/*
 * Turns a SubView presentation object into a SubViewModel response part, including its nested view
 * model and its top and bottom toolbars. The view model comes from the injected IViewModelFactory.
 * Toolbar icons are resolved either as stock font icons or through the runtime path manager.
 */
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
	public class SubViewModelFactory : BasePresentationFactory
	{
		private readonly IViewModelFactory _viewModelFactory;
		private IRuntimePathManager _pathManager;

		public SubViewModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, IViewModelFactory aViewModelFactory, IRuntimePathManager pathManager) : base(aPmAccessor)
		{
			_viewModelFactory = aViewModelFactory;
			_pathManager = pathManager;
		}

		/// <summary>
		/// Returns null when the panel has no view, so callers must handle a missing model.
		/// </summary>
		public ResponseModelPart Create(SubView sPanel)
		{
			SubViewModel openViewModel = null;
			if (sPanel.View != null)
			{
				// The split-off filters are set on the view before the nested view model is
				// created, so that creation sees them.
				sPanel.View.SplitOffFilter = sPanel.SplitOffViewFilters;
				// The view id becomes the Command of every toolbar button, so a client click can
				// be traced back to the view that raised it.
				string senderId = sPanel.View.Id;

				openViewModel = new SubViewModel()
				{
					Id = SubView.GetModelId(sPanel.View),
					Caption = sPanel.Caption.TranslateMM(),
					Width = sPanel.Width,
					Subcaption = sPanel.View.SubCaption,
					ViewModel = _viewModelFactory.Create(sPanel.View, sPanel.SplitOffViewFilters) as AlfaViewModel,
					Position = sPanel.Position.ToString(),
					Boundary = sPanel.Boundary.ToString(),
					ClickAway = sPanel.ClickAway,
					CloseEventTypeName = PresentationEventType.SystemAction_SubView_Close.ToString(),
					CssClass = sPanel.CssClass,
					TopToolbarItems = CreateToolbar(sPanel.TopToolbar, senderId),
					BottomToolbarItems = CreateToolbar(sPanel.BottomToolbar, senderId),
					HasCloseButton = sPanel.HasCloseButton,
					Height = sPanel.Height,
					ResizeEnabled = sPanel.ResizeEnabled
				};
				
				// StackLayout is assigned after the object initializer, directly from the panel's
				// stacked view layout.
				openViewModel.StackLayout = sPanel.StackedViewLayout;
			}

			return openViewModel;
		}

		private IList<SubViewModel.SubviewToolbarItemModel> CreateToolbar(IList<SubView.ToolbarButton> presToolbar, string viewId)
		{
			// A null toolbar stays null in the model instead of becoming an empty list.
			if (presToolbar == null)
				return null;
			return presToolbar.Select(button => CreateToolbarItem(button, viewId)).ToArray();

		}

		private SubViewModel.SubviewToolbarItemModel CreateToolbarItem(SubView.ToolbarButton button, string senderId)
		{
			// Positions are mapped one to one, and any unmapped position throws rather than
			// falling back to a default.
			SubViewModel.SubviewToolbarButtonPosition position = button.ButtonPosition switch
			{
				SubView.ToolbarButtonPosition.Left => SubViewModel.SubviewToolbarButtonPosition.Left,
				SubView.ToolbarButtonPosition.Right => SubViewModel.SubviewToolbarButtonPosition.Right,
				SubView.ToolbarButtonPosition.Center => SubViewModel.SubviewToolbarButtonPosition.Center,
				_ => throw new System.InvalidOperationException("Unknown button position."),
			};
			AlfaButton aButton = button.Button;
			string aIconName = aButton.Picture;
			string iconType = null;
			string iconSrc = null;
			// A null or empty picture leaves both the icon source and the icon type null.
			if (!string.IsNullOrEmpty(aIconName))
			{
				// "stock:save" gives icon source "save" of type StockFontIcon. Any other name is
				// resolved to a virtual path.
				if (aIconName.StartsWith("stock:"))
				{
					iconType = IconModel.IconSourceTypes.StockFontIcon.ToString();
					iconSrc = aIconName.Substring("stock:".Length);
				}
				else
				{
					iconType = IconModel.IconSourceTypes.IconRelativePath.ToString();
					iconSrc = _pathManager.GetSystemIconVirtualPath(aIconName);
				}
			}
			return new SubViewModel.SubviewToolbarItemModel(new MenuItemModel
			{
				Caption = aButton.Caption,
				EventType = aButton.ClientEvent,
				Command = senderId,
				Icon = iconSrc,
				IconType = iconType,
				IsIconAfterCaption = aButton.PictureFollowsCaption
			}, position);
		}
	}
}
