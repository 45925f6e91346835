/*
 * Turns the current user's profile menu into a navigation menu model for the client. Create first
 * rebuilds the profile's bookmark menu and assigns runtime ids. It then walks the menu
 * recursively, turning each visible profile item into a MenuItemModel with its own context menu.
 * Last, it adds localized texts, right-to-left layout choices and a product logo taken from the
 * current theme. CreateLinkForOpenInNewTab later finds a menu item by the runtime id that Create
 * placed in the model and returns a new-tab navigation to its authorized link.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;

using AlfaCore.Infrastructure;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model;

internal class MainNavigationMenuModelFactory : BasePresentationFactory
{
	private readonly IRuntimePathManager _pathManager;

	private readonly IUserSessionModelSourceAccessor _modelSourceAccessor;

	private readonly ILoginLogoutProcessor _loginLogoutProcessor;

	private const string MoreVerticalIcon = "more_vertical";

	/// <summary>
	/// Drag counter shared by every Item and FirstLevelItem that this instance builds. It is
	/// post-incremented, so the first item gets -1 and the next gets 0, and so on. Create never
	/// resets it, so a second Create on the same instance keeps counting. Groups do not use it and
	/// always take a fixed DragId of 0.
	/// </summary>
	private int _iDragID = -1;

	public MainNavigationMenuModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, IRuntimePathManager pathManager,
		IUserSessionModelSourceAccessor modelSourceAccessor, ILoginLogoutProcessor loginLogoutProcessor)
		: base(aPmAccessor)
	{
		_pathManager = pathManager;
		_modelSourceAccessor = modelSourceAccessor;
		_loginLogoutProcessor = loginLogoutProcessor;
	}

	public ResponseModelPart Create()
	{
		var mainNavigationMenuModel = new MainNavigationMenuModel();
		mainNavigationMenuModel.Menu.Items = new List<MenuItemModel>();
		// The bookmark menu is rebuilt before GenerateRuntimeIds runs, so ids are assigned to the
		// menu as it now stands. Model Ids and the open-in-new-tab lookup both depend on those
		// runtime ids.
		var menu = this._modelSourceAccessor.UserModelSource.User.CurrentProfile.Menu;
		pm.App.RecreateBookmarkMenu(menu);
		menu.GenerateRuntimeIds();
		foreach (var mi in menu.Items)
		{
			this.CreateProfileMenuItem(mi, mainNavigationMenuModel.Menu.Items);
		}
		// Items that fail the workspace or visibility checks are never added, so the item marked
		// checked is the first top-level item that was actually emitted.
		if (mainNavigationMenuModel.Menu.Items.Count > 0)
		{
			mainNavigationMenuModel.Menu.Items[0].Checked = true;
		}
		mainNavigationMenuModel.SaveClientStateEventName = PresentationEventType.MainNavigationSection_SaveClientState.ToString();
		mainNavigationMenuModel.GetClientStateEventName = PresentationEventType.MainNavigationSection_GetClientState.ToString();
		mainNavigationMenuModel.SearchPlaceholder = Tr.Translate("Search Navigation");
		// In right-to-left cultures the resize handle moves to the left and the collapse icon
		// points right. Otherwise the handle is on the right and the icon points left.
		mainNavigationMenuModel.ResizableHandleLocation = (CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? "left" : "right");
		mainNavigationMenuModel.NoDataText = Tr.Translate("No data to display");
		mainNavigationMenuModel.LeftNavCollapseIconPath = _pathManager.GetSystemIconVirtualPath(CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? "svg/chevron-right-double.svg" : "svg/chevron-left-double.svg");
		mainNavigationMenuModel.SearchIconPath = "alfa alfa-icon-search";
		var userModelSource = this._modelSourceAccessor.UserModelSource;
		var currentUIThemeReference = userModelSource.User.GetCurrentUIThemeReference(this._modelSourceAccessor.UserModelSource);
		var currrentStyleAttributeValue = userModelSource.ThemeManager.GetCurrrentStyleAttributeValue(currentUIThemeReference, "Global", "Global", "BigLogoTooltip");
		var currrentStyleAttributeValue2 = userModelSource.ThemeManager.GetCurrrentStyleAttributeValue(currentUIThemeReference, "Global", "Global", "BigLogoUrl");
		// Choice of logo link: a non-blank BigLogoUrl theme value wins. Otherwise the link of the
		// profile's first menu item is used when one exists. Otherwise the link stays null.
		string anchorHref = null;
		if (!string.IsNullOrWhiteSpace(currrentStyleAttributeValue2))
		{
			anchorHref = currrentStyleAttributeValue2;
		}
		else if (userModelSource.User.CurrentProfile != null && userModelSource.User.CurrentProfile.MenuItems.Count > 0)
		{
			ProfileMenuItem profileMenuItem = userModelSource.User.CurrentProfile?.MenuItems[0];
			anchorHref = ApplicationLinkFactory.GetLink(userModelSource, profileMenuItem.TargetType, profileMenuItem.Target);
		}
		string bigLogoRelativePath = string.Empty;
		string smallLogoRelativePath = string.Empty;
		// Each logo path stays an empty string unless the theme supplies a non-empty value, which
		// is then resolved through the icon manager's type.
		string currrentStyleAttributeValue3 = userModelSource.ThemeManager.GetCurrrentStyleAttributeValue(currentUIThemeReference, "Global", "Global", "BigLogo");
		if (!string.IsNullOrEmpty(currrentStyleAttributeValue3))
		{
			AlfaIconType iconType = userModelSource.IconManager.GetIconType(currrentStyleAttributeValue3);
			bigLogoRelativePath = _pathManager.GetGalleryIconVirtualPath(currrentStyleAttributeValue3, iconType);
		}
		string currrentStyleAttributeValue4 = userModelSource.ThemeManager.GetCurrrentStyleAttributeValue(currentUIThemeReference, "Global", "Global", "SmallLogo");
		if (!string.IsNullOrEmpty(currrentStyleAttributeValue4))
		{
			AlfaIconType iconType2 = userModelSource.IconManager.GetIconType(currrentStyleAttributeValue4);
			smallLogoRelativePath = _pathManager.GetGalleryIconVirtualPath(currrentStyleAttributeValue4, iconType2);
		}
		// without a licence (CurrentLicense null: not licensed) the product logo is the system one
		bool isPartner = userModelSource.LicenseManager.CurrentLicense?.IsPartner == true;
		ProductLogoModel productLogo = new ProductLogoModel
		{
			IsSystemLogo = true,
			BigLogoRelativePath = bigLogoRelativePath,
			SmallLogoRelativePath = smallLogoRelativePath,
			AnchorHref = anchorHref,
			NavigateHomeOnClick = string.IsNullOrWhiteSpace(currrentStyleAttributeValue2),
			ImageAltText = (userModelSource.UseAria ? Tr.Translate("Briritor Product Logo") : null),
			ToolTipText = currrentStyleAttributeValue,
			CustomId = "MastHeadLogo",
			IsPartner = (isPartner ? Tr.Translate(AlfaInfo.PartnerEdition) : "")
		};
		mainNavigationMenuModel.ProductLogo = productLogo;
		return mainNavigationMenuModel;
	}

	/// <summary>
	/// Walks up at most MaximumAllowedSubfoldersDepths - 1 ancestors of pi. It returns true as soon
	/// as an ancestor is missing or is not a bookmark folder, and false if every checked ancestor
	/// is a folder. Example with a maximum of 3: the parent and grandparent are checked, and if
	/// both are folders the result is false. With a maximum of 1 or less the loop never runs and
	/// the result is always false.
	/// </summary>
	private bool IsCreateBookmarkSubfolderMenuItemEnabled(ProfileMenuItem pi)
	{
		var context = this._modelSourceAccessor.UserModelSource.Context;
		var profileMenuItem = pi.Parent;
		for (int i = AppBookMark.MaximumAllowedSubfoldersDepths - 1; i > 0; i--)
		{
			if (profileMenuItem == null || !context.IsA(profileMenuItem.BaseReference, AppBookMark.FolderClass))
			{
				return true;
			}
			profileMenuItem = profileMenuItem.Parent;
		}
		return false;
	}

	/// <summary>
	/// Skipping an item here drops its whole subtree, because children are only visited from inside
	/// this method.
	/// </summary>
	private void CreateProfileMenuItem(ProfileMenuItem pi, IList<MenuItemModel> container, int iLevel = 0)
	{
		if (!this._modelSourceAccessor.UserModelSource.Solution.IsMatchWorkspaces(pi))
		{
			return;
		}
		if (!pi.IsVisible(this._modelSourceAccessor.UserModelSource))
		{
			return;
		}
		// An item counts as foreign-owned when its owner reference is empty or differs from the
		// current user. Foreign-owned items get their bookmark commands disabled.
		var profileMenuItemIsForeignOwned = AlfaReference.IsNullOrEmpty(pi.Owner) || !pi.Owner.Equals(this._modelSourceAccessor.UserModelSource.User.Reference);
		switch (pi.Type)
		{
			case ProfileMenuItem.Types.Item:
			case ProfileMenuItem.Types.FirstLevelItem:
				{
					
					var modelItemParent = new MenuItemModel();
					container.Add(modelItemParent);
					modelItemParent.Caption = Tr.TranslateMM(pi.Caption);
					modelItemParent.DragId = this._iDragID++;
					modelItemParent.Id = pi.RuntimeId;
					modelItemParent.DragRef = (!AlfaReference.IsNullOrEmpty(pi.BaseReference) ? ((object)pi.BaseReference)?.ToString() : null);
					modelItemParent.IsExpanded = pi.Expanded;
					modelItemParent.IsSelected = pi.Selected;
					if (!string.IsNullOrWhiteSpace(pi.Icon))
					{
						AlfaIconType iconType = this._modelSourceAccessor.UserModelSource.IconManager.GetIconType(pi.Icon);
						if (iconType != AlfaIconType.FaviconByReference)
						{
							// Favicon-by-reference icons skip this block, so such items keep no
							// Icon or IconType.
							modelItemParent.Icon = (string.IsNullOrEmpty(pi.Icon) ? "" : this._pathManager.GetGalleryIconVirtualPath(pi.Icon, iconType));
							modelItemParent.IconType = iconType.ToString();
						}
					}
					if (!string.IsNullOrEmpty(pi.Target))
					{
						modelItemParent.Command = ApplicationLinkFactory.GetLink(this._modelSourceAccessor.UserModelSource, pi.TargetType, pi.Target, pi.TargetReference);
					}
					var iLevel2 = iLevel + 1;
					// The child list is created only when the profile item has children. If every
					// child is then filtered out, the model ends up with an empty list rather than
					// null.
					foreach (ProfileMenuItem mi in pi.Items)
					{
						if (modelItemParent.Items == null)
						{
							modelItemParent.Items = new List<MenuItemModel>();
						}
						this.CreateProfileMenuItem(mi, modelItemParent.Items, iLevel2);
					}
					// The folder test comes before the bookmark test. Each of the three branches
					// sets HasContextMenu and adds one "more" entry whose sub-items hold the
					// actual commands.
					if (this._modelSourceAccessor.UserModelSource.Context.IsA(pi.BaseReference, AppBookMark.FolderClass))
					{
						modelItemParent.HasContextMenu = true;
						// Create Subfolder is also disabled once the folder already sits at the
						// deepest allowed nesting.
						bool isDisabled = profileMenuItemIsForeignOwned || !this.IsCreateBookmarkSubfolderMenuItemEnabled(pi);
						var contextMenuParent = new MenuItemModel
						{
							Icon = "alfa alfa-icon-more-menu"
						};
						modelItemParent.ContextMenu.Items.Add(contextMenuParent);
						
						var menuItemCreateSubfolder = new MenuItemModel
						{
							Caption = Tr.Translate("Create Subfolder"),
							Command = PresentationEventType.Bookmark_CreateSubFolder.ToString(),
							Icon = "alfa alfa-icon-new"
						};
						// The bookmark commands carry the base reference string as their Id, not
						// the runtime id.
						menuItemCreateSubfolder.Id = pi.BaseReference.ToRefString();
						menuItemCreateSubfolder.IsDisabled = isDisabled;
						var modelItemCreateSubfolder = menuItemCreateSubfolder;
						contextMenuParent.Items.Add(modelItemCreateSubfolder);
						
						var menuItemEdit = new MenuItemModel
						{
							Caption = Tr.Translate("Edit"),
							Command = PresentationEventType.Bookmark_Edit.ToString(),
							Icon = "alfa alfa-icon-edit"
						};
						menuItemEdit.Id = pi.BaseReference.ToRefString();
						menuItemEdit.IsDisabled = profileMenuItemIsForeignOwned;
						var modelItemEdit = menuItemEdit;
						contextMenuParent.Items.Add(modelItemEdit);
						var menuItemDelete = new MenuItemModel
						{
							Caption = Tr.Translate("Delete"),
							Command = PresentationEventType.Bookmark_Delete.ToString(),
							Icon = "alfa alfa-icon-delete"
						};
						menuItemDelete.Id = pi.BaseReference.ToRefString();
						menuItemDelete.IsDisabled = profileMenuItemIsForeignOwned;
						var modelItemDelete = menuItemDelete;
						contextMenuParent.Items.Add(modelItemDelete);
					}
					else if (this._modelSourceAccessor.UserModelSource.Context.IsA(pi.BaseReference, AppBookMark.BookmarkClass))
					{
						modelItemParent.HasContextMenu = true;
						var contextMenuParent2 = new MenuItemModel
						{
							Icon = "alfa alfa-icon-more-menu"
						};
						modelItemParent.ContextMenu.Items.Add(contextMenuParent2);
						var menuItemEdit2 = new MenuItemModel
						{
							Caption = Tr.Translate("Edit"),
							Command = PresentationEventType.Bookmark_Edit.ToString(),
							Icon = "alfa alfa-icon-edit"
						};
						menuItemEdit2.Id = pi.BaseReference.ToRefString();
						menuItemEdit2.IsDisabled = profileMenuItemIsForeignOwned;
						var modelItemEdit2 = menuItemEdit2;
						contextMenuParent2.Items.Add(modelItemEdit2);
						var menuItemDelete2 = new MenuItemModel
						{
							Caption = Tr.Translate("Delete"),
							Command = PresentationEventType.Bookmark_Delete.ToString(),
							Icon = "alfa alfa-icon-delete"
						};
						menuItemDelete2.Id = pi.BaseReference.ToRefString();
						menuItemDelete2.IsDisabled = profileMenuItemIsForeignOwned;
						var modelItemDelete2 = menuItemDelete2;
						contextMenuParent2.Items.Add(modelItemDelete2);
					}
					else
					{
						modelItemParent.HasContextMenu = true;
						var contextMenuParent3 = new MenuItemModel
						{
							Icon = "alfa alfa-icon-more-menu"
						};
						modelItemParent.ContextMenu.Items.Add(contextMenuParent3);
						// Only leaf items offer "Open in new Tab". A non-bookmark item with
						// children still gets a "more" entry, but it has no commands.
						if (pi.Items.Count == 0)
						{
							MenuItemModel modelOpenInNewTab = new MenuItemModel
							{
								Id = pi.RuntimeId,
								Caption = Tr.Translate("Open in new Tab"),
								Command = PresentationEventType.MainNavigationMenu_OpenItemInNewTab.ToString(),
								Icon = "alfa alfa-icon-new-tab"
							};
							contextMenuParent3.Items.Add(modelOpenInNewTab);
						}
					}
					break;
				}
			case ProfileMenuItem.Types.Group:
				{
					string publicCaption = Tr.TranslateMM(pi.Caption);
					// Groups are draggable with a fixed DragId of 0. The icon path is resolved
					// even when pi.Icon is empty.
					MenuItemModel modelGroup = new MenuItemModel
					{
						Caption = publicCaption,
						Icon = _pathManager.GetGalleryIconVirtualPath(pi.Icon, _modelSourceAccessor.UserModelSource.IconManager.GetIconType(pi.Icon)),
						CanDrag = true,
						DragRef = (!AlfaReference.IsNullOrEmpty(pi.BaseReference) ? (((object)pi.BaseReference)?.ToString()) : null),
						DragId = 0,
						Id = pi.RuntimeId,
						IsExpanded = pi.Expanded,
						IsSelected = pi.Selected
					};
					container.Add(modelGroup);
					string publicFolderCaption = AlfaUIControlTexts.BookMarkGalleryPublicFolderCaption.GetDescription();
					// A group whose caption contains the public folder caption gets no context
					// menu. Every other group offers folder creation and the all-favorites view.
					if (!pi.Caption.Contains(publicFolderCaption))
					{
						modelGroup.HasContextMenu = true;
						MenuItemModel contextMenuModel = new MenuItemModel
						{
							Icon = "alfa alfa-icon-more-menu"
						};
						contextMenuModel.Items.Add(new MenuItemModel
						{
							Caption = Tr.Translate("Create New Folder"),
							Command = PresentationEventType.Bookmark_CreateRootFolder.ToString(),
							Icon = "alfa alfa-icon-new"
						});
						contextMenuModel.Items.Add(new MenuItemModel
						{
							Caption = Tr.Translate(AlfaUIControlTexts.BookMarkGalleryAllFavoritesButtonCaption.GetDescription()),
							Command = PresentationEventType.Bookmark_Show.ToString(),
							Icon = "alfa alfa-icon-manage-favorites"
						});
						modelGroup.ContextMenu.Items.Add(contextMenuModel);
					}
					// Sorting on a descending boolean puts the child whose caption equals the
					// public folder caption first, and the rest follow in caption order. Example:
					// Zeta, the public folder, Alpha becomes the public folder, Alpha, Zeta. The
					// untranslated captions are compared, and children are always built at level
					// 1.
					var children = pi.Items.OrderByDescending((ProfileMenuItem c) => c.Caption == publicFolderCaption).ThenBy((ProfileMenuItem c) => c.Caption).ToList();
					if (children.Any())
					{
						modelGroup.Items = new List<MenuItemModel>();
						foreach (var child in children)
						{
							CreateProfileMenuItem(child, modelGroup.Items, 1);
						}
					}
					break;
				}
			case ProfileMenuItem.Types.Separator:
				// Separators carry no id and no context menu, so they cannot be targets of menu
				// commands.
				container.Add(new MenuItemModel
				{
					IsSeparator = true,
					Id = null,
					HasContextMenu = false
				});
				break;
		}
	}

	/// <summary>
	/// Returns the empty default response when the id is empty, when no item in the whole menu tree
	/// has that runtime id, or when the matching item has no target.
	/// </summary>
	public ResponseModelPart CreateLinkForOpenInNewTab(string profileMenuItemID, string userSessionID)
	{
		if (string.IsNullOrEmpty(profileMenuItemID))
		{
			return EmptyResponseModel.Default;
		}
		ProfileMenuItem profileMenuItem = this._modelSourceAccessor.UserModelSource.User.CurrentProfile.Menu.TraverseMenuItems().FirstOrDefault((ProfileMenuItem mi) => mi.RuntimeId == profileMenuItemID);
		if (string.IsNullOrEmpty(profileMenuItem?.Target))
		{
			return EmptyResponseModel.Default;
		}
		string link = ApplicationLinkFactory.GetLink(this._modelSourceAccessor.UserModelSource, profileMenuItem.TargetType, profileMenuItem.Target, profileMenuItem.TargetReference);
		// Result blocks until the authorization task finishes. A failed task surfaces here as an
		// AggregateException.
		string url = this._loginLogoutProcessor.PassAuthorization(userSessionID, link).Result;
		return NextGen.NavigateUrlModelFactory.Create(url, NavigationTargetOptions.NewTab);
	}
}
