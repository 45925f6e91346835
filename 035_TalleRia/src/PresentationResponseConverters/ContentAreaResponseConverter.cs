/*
 * Turns a content-area model into one client model for a tabbed multi-view. Each page becomes a
 * client page with its own toolbar. Only the selected page has its items converted and its view
 * rendered as the item template. When there are several pages, tab buttons and a "more" drop-down
 * are added to the area toolbar. ConvertItemsAsync maps single items: it converts each item's
 * toolbar, builds a preview response through a lazily resolved view-hosting converter, attaches
 * the toolbar to that preview as a script, and maps data-quality findings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.AlfaContentArea;
using TalleRia.Models.ClientContentModels.DxMenu;
using TalleRia.Models.ClientContentModels.DxToolbar;
using TalleRia.Support;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace TalleRia.PresentationResponseConverters;

public class ContentAreaResponseConverter : IPresentationModelToClientModelConverter<ContentAreaModel>
{
	private readonly ControlModelConverter _controlConverter;
	private readonly IPresentationModelToClientModelConverter<PresentationObjectToolbarModel> _toolbarConverter;
	private readonly ViewToStringRenderer _viewRender;
	private readonly MenuItemModelResponseConverter _menuItemModelResponseConverter;
	private readonly IUrlHelper _urlHelper;
	private readonly IIconSourceUrlProvider _iconUrlProvider;
	/// <summary>
	/// The converter is taken from the service provider only when Value is first read in
	/// ConvertItemsAsync, not when this object is built.
	/// </summary>
	private readonly Lazy<ViewHostingModelConverter> _viewHostingModelConverter;

	private const int MaxContentPageButtons = 3;

	public ContentAreaResponseConverter(
		ControlModelConverter controlConverter,
		IPresentationModelToClientModelConverter<PresentationObjectToolbarModel> toolbarConverter,
		MenuItemModelResponseConverter menuItemModelResponseConverter,
		ViewToStringRenderer viewRender,
		IActionContextAccessor actionContextAccessor,
		IUrlHelperFactory urlHelperFactory,
		IIconSourceUrlProvider iconUrlProvider,
		IServiceProvider serviceProvider
	)
	{
		_toolbarConverter = toolbarConverter;
		_controlConverter = controlConverter;
		_menuItemModelResponseConverter = menuItemModelResponseConverter;
		_viewRender = viewRender;
		// The helper is bound to the current action context, which the null-forgiving operator
		// assumes exists, so this object must be built during a request.
		_urlHelper = urlHelperFactory.GetUrlHelper(actionContextAccessor.ActionContext!);
		_iconUrlProvider = iconUrlProvider;
		_viewHostingModelConverter = new Lazy<ViewHostingModelConverter>(() => serviceProvider.GetRequiredService<ViewHostingModelConverter>());
	}

	/// <summary>
	/// A null source yields an empty sequence. Items are converted and yielded one at a time, in
	/// source order.
	/// </summary>
	public async IAsyncEnumerable<AlfaContentItemClientModel> ConvertItemsAsync(IEnumerable<ContentItemModel> sourceItems)
	{
		if (sourceItems is null)
		{
			yield break;
		}

		var viewHostingModelConverter = _viewHostingModelConverter.Value;

		foreach (var itemModel in sourceItems!)
		{
			AlfaPresentationToolbarContentClientModel? itemToolbar = null;

			if (itemModel.Toolbar != null)
			{
				// Only the first model the toolbar converter yields is used, and the cast throws
				// if it is of another type.
				itemToolbar = (AlfaPresentationToolbarContentClientModel)await _toolbarConverter.Convert(itemModel.Toolbar).FirstAsync();
			}

			// If there is no ItemModel attached to this entry, PreviewViewModel will be null
			var previewViewModel = await CreatePreviewViewModelAsync(itemModel, viewHostingModelConverter);

			// A categorized visual item always gets a fresh empty response, replacing any preview
			// built above, so its toolbar script goes into that empty response.
			var isCategorizedVisualItem = itemModel.CategorizedVisualItemModel != null;
			if (isCategorizedVisualItem)
			{
				previewViewModel = new AlfaResponseClientModel();
			}

			// The toolbar becomes a script only when there is a preview to carry it. Otherwise the
			// toolbar reaches the client only through the Toolbar property.
			if (previewViewModel != null && itemToolbar != null)
			{
				previewViewModel.AddScript(new AlfaScriptBlockClientModel()
				{
					scriptType = itemToolbar.Type,
					content = itemToolbar,
				});
			}

			var clientItem = new AlfaContentItemClientModel()
			{
				ButtonID = itemModel.ButtonID,
				ItemHtmlElementID = itemModel.ContentItemID,
				Caption = itemModel.Caption,
				CaptionLink = itemModel.CaptionLink,
				CaptionId = itemModel.CaptionId,
				AdjustToContent = itemModel.AdjustToContent,
				Toolbar = itemToolbar,
				DataQualityHint = CreateDataQualityHintClientModel(itemModel.DataQualityFindings),
				DataQualityHintButtonId = itemModel.DataQualityHintButtonId,
				PreviewViewModel = previewViewModel,
				IsCategorizedVisualItem = isCategorizedVisualItem
			};

			yield return clientItem;
		}
	}

	public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(ContentAreaModel model)
	{
		// Icons that are not already SVG text or a URL are resolved to a URL. This changes the
		// incoming model in place.
		if (model.InfoIcon != null &&
			model.InfoIcon.IconSourceType != IconModel.IconSourceTypes.Svgtxt &&
			model.InfoIcon.IconSourceType != IconModel.IconSourceTypes.Url)
		{
			model.InfoIcon.IconSource = this._iconUrlProvider.GetIconSourceUrl(model.InfoIcon.IconSource);
		}

		var pages = model.Pages ?? Array.Empty<ContentPageModel>();
		// A missing index falls back to 0, so the first page is selected by default and the value
		// is never null from here on.
		int? selectedIndex = model.SelectedTabIndex ?? 0;
		var views = new List<AlfaContentPageClientModel>();
		for (int i = 0; i < pages.Count; i++)
		{
			var viewItem = pages[i];

			var viewClientItem = new AlfaContentPageClientModel()
			{
				ID = viewItem.PageID,
				ButtonID = viewItem.ButtonID,
			};

			// Page toolbars are built for every page, but items are converted only for the
			// selected one. For example, with 3 pages and index 1, pages 0 and 2 get empty item
			// arrays.
			viewClientItem.ToolbarOptions = await CreatePageToolbar(viewItem);

			// Optimization: directly render current page
			viewClientItem.Items = selectedIndex == i && viewItem.Items != null ?
				await ConvertItemsAsync(viewItem.Items).ToArrayAsync() : Array.Empty<AlfaContentItemClientModel>();

			// Every page toolbar points at the same page-toolbar container of the area.
			if (viewClientItem.ToolbarOptions != null)
			{
				viewClientItem.ToolbarOptions.ContainerId = model.ContentAreaPageToolbarId;
			}
			views.Add(viewClientItem);
		}

		string? itemTemplate = null;
		// The template is rendered only for an in-range index. For example, an index of 5 with 3
		// pages gives no template, and no page has its items converted.
		if (selectedIndex != null && selectedIndex.Value >= 0 && selectedIndex.Value < pages.Count)
		{
			itemTemplate = await _viewRender.RenderAsync("ContentAreaPageView", pages[(int)selectedIndex], partial: true);
		}

		AlfaContentAreaClientModel clientModel = new AlfaContentAreaClientModel()
		{
			ContainerId = model.ContentAreaID,
			ToolbarContainerId = model.ContentAreaToolbarId,
			PageToolbarContainerId = model.ContentAreaPageToolbarId,
			ViewID = model.ViewID,
			FetchItemEvent = model.FetchItemEvent,
			ChangePageCaptionEvent = model.ChangePageCaptionEvent,
			OpenItemEvent = model.OpenItemEvent,
			SaveCustomSettingsEvent = model.SaveCustomSettingsEvent,
			KeepConfigEvent = model.KeepConfigEvent,
			UpdateConfigEvent = model.UpdateConfigEvent,
			DWBSwitchPerspectiveCommand = model.DWBSwitchPerspectiveCommand,
			LayoutCsmDataTag = model.LayoutCsmDataTag,
			ItemsAdded = model.ItemsAdded,
			AdjustItemHeightToContMarkerClass = "_capihemc",
			MultiViewOptions = new DxMultiViewClientModel()
			{
				DataSource = views,
				ItemTemplate = itemTemplate,
				SelectedIndex = selectedIndex,
			},
			IsReadOnly = model.IsReadOnly,
			TableOfContentMode = model.TableOfContentMode
		};

		// Malformed JSON is swallowed and leaves LayoutCsmData unset, while an empty or null
		// string sets it to null explicitly.
		try
		{
			clientModel.LayoutCsmData = !string.IsNullOrEmpty(model.LayoutCsmData)
				? JsonConvert.DeserializeObject<Dictionary<string, object>>(model.LayoutCsmData)
				: null;
		}
		catch
		{
			// intentionally left blank
		}

		// With several pages, both tabs and the select list are added. With zero pages, neither is
		// added.
		if (pages.Count > 1)
		{
			await AddPageTabs(pages, selectedIndex, clientModel);
			AddPageSelectList(pages, selectedIndex, clientModel, model.MoreTextCaption);
		}
		else if (pages.Count == 1)
		{
			// Tabs are shown for a single page only when the setting is explicitly false. A null
			// setting hides them like true does.
			var autoHideTabsWhenOnePage = (bool?)(model.AutoHideContentPageTabs);
			if (autoHideTabsWhenOnePage == false)
			{
				// Add required content page tab controls to the surrounding toolbar
				await AddPageTabs(pages, selectedIndex, clientModel);
			}
		}

		yield return (clientModel);
	}

	/// <summary>
	/// Returns null when the item has no preview model. Otherwise the view-hosting converter fills
	/// a new response.
	/// </summary>
	private async Task<AlfaResponseClientModel?> CreatePreviewViewModelAsync(ContentItemModel itemModel, ViewHostingModelConverter viewHostingModelConverter)
	{
		var itemViewHostingModel = itemModel.PreviewItemModel;
		if (itemViewHostingModel is null)
		{
			return null;
		}

		AlfaResponseClientModel previewResp = new AlfaResponseClientModel();
		await viewHostingModelConverter.Convert(itemViewHostingModel, previewResp);

		return previewResp;
	}

	/// <summary>
	/// A null findings model gives no hint. Otherwise every field is derived from the findings:
	/// severity, the first finding's view and object, and colors.
	/// </summary>
	private DataQualityHintClientModel? CreateDataQualityHintClientModel(DataQualityFindingsModel? dqfModel)
	{
		if (dqfModel is null)
		{
			return null;
		}

		return new DataQualityHintClientModel()
		{
			Hint = dqfModel.MaxSeverity(),
			ViewName = dqfModel.FirstFindingResolutionView(),
			BaseObjRef = dqfModel.FirstFindingObjectRef(),
			BgColor = dqfModel.BgColor(),
			Color = dqfModel.Color(),
			BorderColor = dqfModel.BorderColor(),
			ServerEventName = dqfModel.ServerEventTypeName,
		};
	}

	/// <summary>
	/// Adds the page id, a fixed breadcrumb container id, and a graphics type copied from the
	/// toolbar type. Pages without a toolbar yield null.
	/// </summary>
	private async Task<AlfaPresentationToolbarContentClientModel?> CreatePageToolbar(ContentPageModel page)
	{
		if (page.Toolbar != null)
		{
			var pageToolbar = (AlfaPresentationToolbarContentClientModel)await _toolbarConverter.Convert(page.Toolbar).FirstAsync();
			pageToolbar.PageId = page.PageID;
			pageToolbar.BreadcrumbDivId = "breadcrumb_div";
			pageToolbar.GraphicsType = pageToolbar.Type;
			return pageToolbar;
		}

		Task.CompletedTask.Wait();
		return null;
	}

	/// <summary>
	/// A missing toolbar or an empty right-side menu gives an empty menu model, not null. Otherwise
	/// the result is one vertical menu placed "after", holding a single more-icon item whose
	/// children are the converted right-side menu items. A null right-side menu passes the check
	/// and leaves those children null.
	/// </summary>
	private ToolbarItemMenuClientModel? CreatePageContextMenu(PresentationObjectToolbarModel? pageToolbar)
	{
		if (pageToolbar is null || pageToolbar.RightSideMenu?.Items.Count == 0)
		{
			return new ToolbarItemMenuClientModel();
		}

		// Erstelle a 3-dotted menu button
		var model = new ToolbarItemMenuClientModel
		{
			Location = "after",
			Options = new MenuClientModel
			{
				Orientation = "vertical",
			},
		};

		var menuItem = new DxMenuItemClientModel
		{
			Icon = DxIcons.GetClientSideClassAttribute(DxIcons.AutoRenamedDlt.Name.MoreMenu),
			Items = pageToolbar.RightSideMenu?.Items.Select(mi => _menuItemModelResponseConverter.Convert(mi)).ToList(),
		};

		model.Options.Items.Add(menuItem);

		return model;
	}

	/// <summary>
	/// Adds one "before" button per page to the area toolbar, in page order. For example, with
	/// index 1 the second button gets the extra selected class and type "default", while the others
	/// get "normal".
	/// </summary>
	private async Task AddPageTabs(IList<ContentPageModel> pages, int? selectedIndex, AlfaContentAreaClientModel clientModel)
	{
		// Create one container item for every page
		for (int i = 0; i < pages.Count; i++)
		{
			string cssClass = "ca-btn-sortable";
			if (i == selectedIndex)
			{
				cssClass += " ca-item-selected";
			}

			var toolbarBtn = new ToolbarItemButtonClientModel()
			{
				Options = new DxButtonClientModel
				{
					Text = pages[i].Caption,
					ElementAttr = new Dictionary<string, string>
					{
						{ "class", cssClass },
						{ "id", pages[i].ButtonID },
					},
				},
				Location = "before",
			};

			if (pages[i].IsNewExpandItem)
			{
				// Pages flagged as new expand items get a partial-view template in place of the
				// plain text button.
				toolbarBtn.Options.Template = await _viewRender.RenderAsync("ContentAreaPageTabTemplateView", pages[i], partial: true);
			}

			if (selectedIndex != null && i == selectedIndex.Value)
			{
				toolbarBtn.Options.Type = "default";
			}
			else
			{
				toolbarBtn.Options.Type = "normal";
			}

			clientModel.ToolbarOptions.Items.Add(toolbarBtn);
		}
	}

	/// <summary>
	/// Builds a drop-down of all pages keyed by their index as a string ("0", "1", …) and captioned
	/// with the page caption. It also appends every page's button id to TabSelectList, in the same
	/// order.
	/// </summary>
	private void AddPageSelectList(IList<ContentPageModel> pages, int? selectedIndex, AlfaContentAreaClientModel clientModel, string moreTextCaption)
	{
		var model = new List<DxDropDownButtonItemClientModel>();
		for (int i = 0; i < pages.Count; i++)
		{
			var item = new DxDropDownButtonItemClientModel
			{
				Key = i.ToString(),
				Value = pages[i].Caption,
			};
			clientModel.TabSelectList.Add(pages[i].ButtonID);
			model.Add(item);
		}

		var selectButton = new ToolbarItemDropDownButtonClientModel()
		{
			Options = new DxDropDownButtonClientModel()
			{
				Text = moreTextCaption,
				DataSource = model,
				DropDownOptions = new DxPopupClientModel()
				{
					MinWidth = "160px",
				},
				ElementAttr = new Dictionary<string, string>() { { "class", "ca-toolbar-more" } },
			},
			Location = "before",
		};
		// The drop-down follows the tab buttons because AddPageTabs runs first.
		clientModel.ToolbarOptions.Items.Add(selectButton);

	}
}
