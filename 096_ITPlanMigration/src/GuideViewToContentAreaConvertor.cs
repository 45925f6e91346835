/*
 * Migrates a project's Guide View start views and Guide start pages into Home-page content areas
 * and user-profile menu items. Convert loads the project inside an in-memory transaction and
 * handles start views first: each view's tab pages, panels and linked controls become a saved
 * object view definition, and matching profiles are pointed at it. It then rebuilds each start
 * page's navigator tree and top menu as profile menu items. Profiles are matched by a GuidePage
 * equal to the view or page name, every modified profile is flagged Changed, and profiles are
 * written to the database only when no exception was raised. The viewControls field is a per-view
 * working set: controls are struck off as they migrate, and whatever remains is logged as not
 * migratable.
 */
using QuanoLix;
using AlfaCore;
using System.Collections.Generic;
using System.Linq;
using System;

namespace ITPlanMigration
{
	public class GuideViewToContentAreaConvertor
	{
		/// <summary>
		/// Model source used for class lookup, saving view definitions and reaching the user
		/// profiles; set once by the constructor.
		/// </summary>
		private AlfaModelSource _ms = null;
		/// <summary>
		/// Link destinations a picture or text control may point to and still become a content-area
		/// entry. BusinessFunction is absent, so such links from picture or text controls yield no
		/// entry in GetTargetItem.
		/// </summary>
		private List<GPAppLinkType> _supportedViewEntryTypes = new List<GPAppLinkType>() { GPAppLinkType.Report, GPAppLinkType.ObjectView, GPAppLinkType.GraphicView, GPAppLinkType.DataWorkbench };
		/// <summary>
		/// Controls of the start view being converted that have not been migrated yet.
		/// CreateContentAreaPage refills it for each view, the conversion steps remove what they
		/// handle, and LogNonMigratableControls reports the rest.
		/// </summary>
		AlfaControlDefArray viewControls = new AlfaControlDefArray();

		/// <summary>
		/// Constructor
		/// </summary>
		public GuideViewToContentAreaConvertor(AlfaModelSource ms)
		{
			_ms = ms;
		}

		/// <summary>
		/// Converts the existing Guide View into content areas for the Home page
		/// </summary>
		public void Convert()
		{
			// Projects not defined in the database are left untouched and nothing is saved.
			if (GPProject.IsProjectDefinedInDB(_ms))
			{
				_ms.StartInMemoryTransaction(true);
				bool commit = false;

				try
				{
					GPProject prj = GPProject.GetProjectFromDbForRuntime(_ms);
					// Start views go first, so a profile's first menu item may already be
					// retargeted to a content area before start-page navigation items are appended
					// after it.
					ConverGuideView(prj);
					ConverGuidePage(prj);
					prj.Dispose();
					commit = true;
				}
				catch (Exception ex)
				{
					commit = false;
					// The exception is only logged and not rethrown, so the caller gets no signal
					// that the conversion was dropped.
					LogHelper.WriteDebug(LogSubjects.DesignTime, ex.Message, ex);
				}
				finally
				{
					// Runs on success and on failure alike, passing the outcome so the in-memory
					// changes are ended with the matching flag.
					_ms.EndInMemoryTransaction(commit);

					if (commit)
					{
						// Profile changes reach the database only after a successful run.
						_ms.UserManager.SaveIntoDatabase();
					}
				}
			}
		}

		private void ConverGuidePage(GPProject aPrj)
		{
			AlfaClass cGuideF = _ms.FindClassByName("ALFA_GUIDEF");
			foreach (var startPage in aPrj.StartPages)
			{
				// GetUserProfiles already filters on GuidePage, so the check inside the loop is
				// always true for these profiles.
				var profiles = GetUserProfiles(startPage.Name);
				foreach (AlfaUserProfile p in profiles)
				{
					if (p.GuidePage.Equals(startPage.Name))
					{
						// A null parent means the navigator's top-level items land directly in the
						// profile's root menu.
						AddGuidePage(p, null, startPage.Navigator.Items);
						// A throwaway root collects the top menu; only the children of its
						// "TopMenu" wrapper are appended to the profile, flattened after the
						// navigator items.
						ProfileMenuItem guidePageMenuItem = new ProfileMenuItem("Guide View Navigation");
						ConvertTopMenuItem(startPage, guidePageMenuItem);
						var temp = guidePageMenuItem.Items.Find(x => x.Caption.Equals("TopMenu"));
						if (temp != null)
						{
							p.MenuItems.AddRange(temp.Items);
						}
						p.Changed = true;
					}
				}
			}
		}

		/// <summary>
		/// Walks a navigator tree recursively, mirroring folders as menu items and turning links
		/// into target items. App links go into the current menu level. Plain navigator items
		/// become sub-menus filled from their child items and their topics' links.
		/// </summary>
		private void AddGuidePage(AlfaUserProfile aProfile, ProfileMenuItem parentItem, GPNavigatorItemArray items)
		{
			foreach (var item in items)
			{
				if (item is GPNavigatorAppLink appLink)
				{
					// Chooses where the link's entries go: the profile root when at the top,
					// otherwise the enclosing sub-menu.
					ProfileMenuItemArray menu = null;
					if (parentItem == null)
					{
						menu = aProfile.MenuItems;
					}
					else
					{
						menu = parentItem.Items;
					}
					
					ProfileMenuItemArray functions = new ProfileMenuItemArray();
					ProfileMenuItemArray reports = new ProfileMenuItemArray();
					ProfileMenuItemArray graphViews = new ProfileMenuItemArray();
					ProfileMenuItemArray objViews = new ProfileMenuItemArray();

					AddTargetsNames(appLink, functions, reports, graphViews, objViews);
					// Entries are appended in a fixed order: object views, business functions,
					// reports, then graphic views.
					if (objViews.Count > 0)
					{
						menu.AddRange(objViews);
					}

					if (functions.Count > 0)
					{
						menu.AddRange(functions);
					}

					if (reports.Count > 0)
					{
						menu.AddRange(reports);
					}

					if (graphViews.Count > 0)
					{
						menu.AddRange(graphViews);
					}
				}
				else if (item is GPNavigatorItem subItem)
				{
					ProfileMenuItem subMenuItem = new ProfileMenuItem();
					subMenuItem.Caption = subItem.Text;
					if (parentItem == null)
					{
						aProfile.MenuItems.Add(subMenuItem);
					}
					else
					{
						parentItem.Items.Add(subMenuItem);
					}

					// Child folders are added before the topics' links, so nested sub-menus appear
					// above the links of this level.
					if (subItem.Items.Count > 0)
					{
						AddGuidePage(aProfile, subMenuItem, subItem.Items);
					}

					if (subItem.Topics.Count > 0)
					{
						foreach (GPTopicBase topic in subItem.Topics)
						{
							// Both topic kinds expose Links; any other topic type contributes
							// nothing.
							GPLinkArray links = new GPLinkArray();
							if (topic is GPTopic)
							{
								links.AddRange(((GPTopic)topic).Links);
							}

							if (topic is GPPersonalInfoTopic)
							{
								links.AddRange(((GPPersonalInfoTopic)topic).Links);
							}

							foreach (GPLink link in links)
							{
								ProfileMenuItemArray functions = new ProfileMenuItemArray();
								ProfileMenuItemArray reports = new ProfileMenuItemArray();
								ProfileMenuItemArray graphViews = new ProfileMenuItemArray();
								ProfileMenuItemArray objViews = new ProfileMenuItemArray();

								AddTargetsNames(link, functions, reports, graphViews, objViews);
								// Same ordering as for top-level links: object views, functions,
								// reports, graphic views.
								if (objViews.Count > 0)
								{
									subMenuItem.Items.AddRange(objViews);
								}

								if (functions.Count > 0)
								{
									subMenuItem.Items.AddRange(functions);
								}

								if (reports.Count > 0)
								{
									subMenuItem.Items.AddRange(reports);
								}

								if (graphViews.Count > 0)
								{
									subMenuItem.Items.AddRange(graphViews);
								}
							}
						}
					}
					// A folder that received no children is taken out of the profile's root menu
					// list.
					if (subMenuItem.Items.Count == 0)
					{
						aProfile.MenuItems.Remove(subMenuItem);
					}
				}
			}
		}

		/// <summary>
		/// Sorts a node's targets into four buckets, skipping a bucket passed as null. An app link
		/// adds at most one item, chosen by its AppLinkType; for example a Report link with Text
		/// "Sales report" and Report "Sales" adds Caption "Sales report", TargetType Report, Target
		/// "Sales". Topics add their own graphic view and report, captioned with the topic name,
		/// then recurse into their links.
		/// </summary>
		private void AddTargetsNames(GPDesignerNode aNode, ProfileMenuItemArray funcs, ProfileMenuItemArray reports, ProfileMenuItemArray graphViews, ProfileMenuItemArray objViews)
		{
			if (aNode is GPAppLink nodeLink)
			{
				if (funcs != null && nodeLink.AppLinkType == GPAppLinkType.BusinessFunction && nodeLink.BusinessFunction != "")
				{
					ProfileMenuItem func = new ProfileMenuItem();
					func.Caption = nodeLink.Text;
					// Business functions are mapped to the ContentArea view type.
					func.TargetType = AlfaViewType.ContentArea;
					func.Target = nodeLink.BusinessFunction;

					funcs.Add(func);
				}

				if (reports != null && nodeLink.AppLinkType == GPAppLinkType.Report && nodeLink.Report != "")
				{
					ProfileMenuItem report = new ProfileMenuItem();
					report.Caption = nodeLink.Text;
					report.TargetType = AlfaViewType.Report;
					report.Target = nodeLink.Report;

					reports.Add(report);
				}

				if (graphViews != null && nodeLink.AppLinkType == GPAppLinkType.GraphicView && nodeLink.GraphicView != "")
				{
					ProfileMenuItem gView = new ProfileMenuItem();
					gView.Caption = nodeLink.Text;
					gView.TargetType = AlfaViewType.GraphicView;
					gView.Target = nodeLink.GraphicView;

					graphViews.Add(gView);
				}

				if (objViews != null && nodeLink.AppLinkType == GPAppLinkType.ObjectView && nodeLink.ObjectView != "")
				{
					ProfileMenuItem objView = new ProfileMenuItem();
					objView.Caption = nodeLink.Text;
					objView.TargetType = AlfaViewType.ObjectView;
					objView.Target = nodeLink.ObjectView;

					objViews.Add(objView);
				}
			}
			else if (aNode is GPTopic nodeTopic)
			{
				if (graphViews != null && nodeTopic.GraphicView != "")
				{
					ProfileMenuItem gView = new ProfileMenuItem();
					gView.Caption = nodeTopic.Name;
					gView.TargetType = AlfaViewType.GraphicView;
					gView.Target = nodeTopic.GraphicView;

					graphViews.Add(gView);
				}

				if (reports != null && nodeTopic.Report != "")
				{
					ProfileMenuItem report = new ProfileMenuItem();
					report.Caption = nodeTopic.Name;
					report.TargetType = AlfaViewType.Report;
					report.Target = nodeTopic.Report;

					reports.Add(report);
				}

				for (int i = 0; i < nodeTopic.Links.Count; i++)
				{
					AddTargetsNames(nodeTopic.Links[i], funcs, reports, graphViews, objViews);
				}
			}
			else if (aNode is GPPersonalInfoTopic nodeTopic1)
			{
				// Personal-info topics have no targets of their own; only their links are
				// collected.
				for (int i = 0; i < nodeTopic1.Links.Count; i++)
				{
					AddTargetsNames(nodeTopic1.Links[i], funcs, reports, graphViews, objViews);
				}
			}
		}

		/// <summary>
		/// For each start view, builds a content area and saves it only when it received at least
		/// one page. A view without pages instead gets its linked controls added as a "Home" entry
		/// in the user menu.
		/// </summary>
		private void ConverGuideView(GPProject aPrj)
		{
			AlfaClass cGuideF = _ms.FindClassByName("ALFA_GUIDEF");
			foreach (var startView in aPrj.StartViews)
			{
				AlfaObjectViewDef pageContentArea = CreateContentArea(startView);
				// CreateContentArea returns null only for a null start view.
				if (pageContentArea != null)
				{
					if (pageContentArea.Entries.Count == 0)
					{
						LogHelper.WriteDebug(LogSubjects.DesignTime, $"There is no tab/page in '{ startView.Name }'.");
						AddLinksToUserMenu(startView);
						continue;
					}

					LogHelper.WriteDebug(LogSubjects.DesignTime, $"Content area '{ pageContentArea.Name }' has been created.");
					// Saved as an object view definition under the ALFA_GUIDEF class, keyed by the
					// "<view>_Home" name.
					_ms.ViewManager.SaveInstance(cGuideF, pageContentArea, pageContentArea.Name, DefTypes.ObjectView);
					AssignCAToUserProfile(startView.Name, pageContentArea.Name);
				}
			}
		}

		/// <summary>
		/// Retargets the first menu item of every profile whose guide page is this view so that it
		/// opens the new content area. The earlier entries are left in place.
		/// </summary>
		private void AssignCAToUserProfile(string guideViewName, string caName)
		{
			AlfaUserProfileArray profiles = GetUserProfiles(guideViewName);
			foreach (AlfaUserProfile profile in profiles)
			{
				if (profile.GuidePage.Equals(guideViewName))
				{
					// Relies on the profile's menu already having at least one item.
					var homeMenuItem = profile.MenuItems.First();
					homeMenuItem.TargetType = AlfaViewType.ContentArea;
					homeMenuItem.Target = caName;
					profile.Changed = true;
				}
			}
		}

		/// <summary>
		/// Returns a new array holding the profiles whose GuidePage equals the given name; it is
		/// empty when none match.
		/// </summary>
		private AlfaUserProfileArray GetUserProfiles(string guideViewName)
		{
			AlfaUserProfileArray profiles = new AlfaUserProfileArray();
			foreach (AlfaUserProfile profile in _ms.UserManager.Profiles)
			{
				if (profile.GuidePage.Equals(guideViewName))
				{
					profiles.Add(profile);
				}
			}
			return profiles;
		}

		/// <summary>
		/// Fallback for views that produced no content-area page. It adds a single "Home" item at
		/// the top of the profile menu pointing at the view's linked controls.
		/// </summary>
		private void AddLinksToUserMenu(GPStartView startView)
		{
			List<AlfaControlDef> allLinks = GetAllLinks(startView.ViewDef);
			// Unlike the other steps, the profile is found by the view's name, not by GuidePage.
			AlfaUserProfile profile = _ms.UserManager.Profiles.Find(startView.Name);
			if (profile == null || allLinks.Count == 0)
			{
				return;
			}

			ProfileMenuItem homePageProfile = new ProfileMenuItem(startView.Name + "_" + "Home");
			homePageProfile.Caption = "Home";
			// One link makes "Home" itself the target; several links become sub-items of "Home",
			// each captioned with its control's caption.
			if (allLinks.Count == 1)
			{
				homePageProfile.TargetType = GetViewType(allLinks[0].LinkDef.AppLinkDestination);
				homePageProfile.Target = allLinks[0].LinkDef.ObjectName;
			}
			else
			{
				foreach (var link in allLinks)
				{
					var subMenu = homePageProfile.CreateSubItem(link.Caption);
					subMenu.TargetType = GetViewType(link.LinkDef.AppLinkDestination);
					subMenu.Target = link.LinkDef.ObjectName;
				}
			}
			// Inserted at position 0 so it becomes the first item of the menu.
			profile.MenuItems.Insert(0, homePageProfile);
			profile.Changed = true;
		}

		/// <summary>
		/// Creates Content Area from Guide View structure
		/// </summary>
		private AlfaObjectViewDef CreateContentArea(GPStartView startView)
		{
			if (startView == null)
			{
				return null;
			}

			// The definition is named "<view>_Home", for example "Sales_Home", and grouped under
			// "Migrated Home Page Content Areas". Its pages are filled in before it is returned,
			// and CreateContentAreaPage also updates profile menus as a side effect.
			AlfaObjectViewDef contentArea = new AlfaObjectViewDef();
			contentArea.Name = $"{startView.Name}_Home";
			contentArea.Group = "Migrated Home Page Content Areas";
			contentArea.Caption = startView.Name;
			contentArea.TechInfo.ChangeTechInfoAsCreated(false);
			contentArea.Accessibility = AlfaAccessibility.Protected;
			contentArea.Visibility = Visibility.Visible;
			CreateContentAreaPage(startView, contentArea);

			return contentArea;
		}

		/// <summary>
		/// Create the home page of the content area.
		/// </summary>
		private void CreateContentAreaPage(GPStartView view, AlfaObjectViewDef ca)
		{
			// Resets the working set for this view; every control of the view starts out as not
			// yet migrated.
			viewControls.Clear();
			AlfaControlDefArray allCtrls = view.ViewDef.GetAllControls();
			viewControls = view.ViewDef.GetAllControls();
			// Only the first Tab control is converted; its pages become content-area pages.
			AlfaControlDef tab = allCtrls.Cast<AlfaControlDef>().Where(c => c.Type == ControlTypeNames.Tab).FirstOrDefault();
			if (tab == null)
			{
				// It is possible to be migrated without tab.
				CreateDefaultContentArea(view, ca);
				return;
			}

			//ignore tab item.
			viewControls.Remove(tab);

			AlfaControlDefArray allPages = new AlfaControlDefArray();
			tab.GetAllControls(allPages);
			AlfaControlDefArray pages = new AlfaControlDefArray();
			// Keeps only Page controls among all controls under the tab, including nested ones.
			pages.AddRange(allPages.Cast<AlfaControlDef>().Where(c => c.Type == ControlTypeNames.Page));

			//tab item convert to item page
			foreach (var page in pages)
			{
				// Each page becomes a content-area page entry named after the page control, filled
				// with that page's converted items.
				AlfaViewEntry itemPage = ca.Entries.AddPage(page.Name);
				itemPage.Caption = page.Caption;
				CreateContentAreaItem(itemPage, page);
				viewControls.Remove(page);
			}

			// left navigation controls.
			CreateLeftNavigation(view, pages[0]);
			// The no-tab path returns before this, so nothing is logged there.
			LogNonMigratableControls(view.Name);
		}

		/// <summary>
		/// Log non-migratable control names.
		/// </summary>
		/// <param name="viewName">Guide View name.</param>
		private void LogNonMigratableControls(string viewName)
		{
			if(viewControls.Count == 0)
			{
				return;
			}

			// Each leftover control is logged by name as a JSON list of ControlInfo objects
			// prefixed with "GTC:".
			List<string> ctrlNames = viewControls.Select(c => c.Name).ToList();
			var infos = new List<ControlInfo>();
			foreach (var ctrl in viewControls)
			{
				ControlInfo ctrlInfo = new ControlInfo();
				ctrlInfo.Name = ctrl.Name;
				infos.Add(ctrlInfo);
			}

			var nonMigratableControls = JsonUtils.SerializeObject(infos, false);
			LogHelper.WriteDebug(LogSubjects.DesignTime, $"GTC:List of non-migratable controls in '{viewName}':{nonMigratableControls}");
		}

		/// <summary>
		/// Create the left navigation menu of the start view.
		/// </summary>
		/// <param name="view">Startview.</param>
		/// <param name="page">Page control.</param>
		private void CreateLeftNavigation(GPStartView view, AlfaControlDef page)
		{
			// The left-navigation tree and the "TopMenu" wrapper are built under a temporary root.
			// When both are empty, no profile is touched.
			ProfileMenuItem DynamicDefinedMenu = new ProfileMenuItem("Guide View Navigation");
			ConvertLeftNavigationPanel(page, DynamicDefinedMenu);
			ConvertTopMenuItem(view, DynamicDefinedMenu);
			if (DynamicDefinedMenu.Items.Count == 0)
			{
				viewControls.Remove(page);
				return;
			}

			AlfaUserProfileArray profiles = GetUserProfiles(view.Name);
			foreach (AlfaUserProfile profile in profiles)
			{
				if (profile == null)
				{
					continue;
				}

				// The "TopMenu" wrapper is detached from the temporary root. Its children are
				// appended after the left-navigation entries, flat in the profile menu rather than
				// nested under a "TopMenu" item.
				ProfileMenuItem temp = DynamicDefinedMenu.Items.Find(m => m.Caption.Equals("TopMenu"));
				DynamicDefinedMenu.Items.Remove(temp);
				profile.MenuItems.AddRange(DynamicDefinedMenu.Items);
				if (temp != null)
				{
					profile.MenuItems.AddRange(temp.Items);
				}
				profile.Changed = true;
			}
			viewControls.Remove(page);
		}

		/// <summary>
		/// Creates a single Home page from all controls of the Guide View.
		/// Used when the Guide has not any tab item.
		/// </summary>
		/// <param name="view">Start view.</param>
		/// <param name="ca">Content area.</param>
		private void CreateDefaultContentArea(GPStartView view, AlfaObjectViewDef ca)
		{
			// A synthetic page holds the view's top-level controls, so the whole view becomes a
			// single content-area page named and captioned "Home".
			AlfaControlDef page = new AlfaControlDef();
			page.Controls.AddRange(view.ViewDef.Controls);

			AlfaViewEntry itemPage = ca.Entries.AddPage("Home");
			itemPage.Caption = "Home";
			CreateContentAreaItem(itemPage, page);

			// left navigation controls.
			CreateLeftNavigation(view, page);
		}

		/// <summary>
		/// Create Content Area item from Guide View.
		/// </summary>
		/// <param name="entry">Content Area Page</param>
		/// <param name="page">Guide View Page</param>
		private void CreateContentAreaItem(AlfaViewEntry entry, AlfaControlDef page)
		{
			// The page entry's sub-entries get panel entries first, followed by entries for loose
			// linked controls.
			List<AlfaViewEntry> items = ConvertToItem(page);
			entry.SubEntries.AddRange(items);
		}

		/// <summary>
		/// Collects the page's controls that are not left-docked, then converts panels before
		/// single controls. ConvertPanel removes each panel and its descendants from the
		/// collection, which keeps those controls from also being converted one by one by
		/// GetTargetItems.
		/// </summary>
		private List<AlfaViewEntry> ConvertToItem(AlfaControlDef page)
		{
			List<AlfaViewEntry> contentAreaItems = new List<AlfaViewEntry>();
			List<AlfaViewEntry> convertedItems = null;
			AlfaControlDefArray contentAreaCtrls = new AlfaControlDefArray();
			GetPageControls(page, contentAreaCtrls);
			convertedItems = ConvertPanel(contentAreaCtrls);
			if (convertedItems != null)
			{
				contentAreaItems.AddRange(convertedItems);
			}
			
			convertedItems = GetTargetItems(contentAreaCtrls);
			if (convertedItems != null)
			{
				contentAreaItems.AddRange(convertedItems);
			}
			return contentAreaItems;
		}

		/// <summary>
		/// Makes at most one entry per panel. The panel and all its descendants are struck from
		/// both lists whether or not the panel migrates, so controls in a rejected panel are
		/// neither converted nor logged.
		/// </summary>
		private List<AlfaViewEntry> ConvertPanel(AlfaControlDefArray contentAreaCtrls)
		{
			List<AlfaViewEntry> panelEntries = new List<AlfaViewEntry>();
			//Find all panel controls to create view entry per panel control
			var panelControls = contentAreaCtrls.Where(ctrl => ctrl.Type == ControlTypeNames.Panel).ToList();
			foreach (var panel in panelControls)
			{
				AlfaViewEntry panelEntry = null;
				List<AlfaControlDef> panelCtrls = new List<AlfaControlDef>();
				AlfaControlDefArray toBeRemoved = new AlfaControlDefArray();
				panel.GetAllControlsAsList(panelCtrls);
				contentAreaCtrls.Remove(panel);//panel have been converted then remove it
				viewControls.Remove(panel);
				//Remove panel controls from the content area and the non-migratable controls list
				foreach (var panelCtrl in panelCtrls)
				{
					contentAreaCtrls.Remove(panelCtrl);
					viewControls.Remove(panelCtrl);
				}

				if (IsPanelMigratable(panel))
				{
					//[Indicator][Text][Report] to be converted as a report with preview
					var pictureCtrl = panelCtrls.FirstOrDefault(c => c.Type == ControlTypeNames.GVPicture);
					var textCtrl = panelCtrls.FirstOrDefault(c => c.Type == ControlTypeNames.GVText);
					var presentationCtrl = panelCtrls.FirstOrDefault(c => c.Type == ControlTypeNames.Presentation);
					// Text plus presentation: the entry comes from the text control's hyperlink
					// and is renamed to the presentation's report when one is found. The entry is
					// null if the text has no supported hyperlink.
					if (textCtrl != null && presentationCtrl != null)
					{
						toBeRemoved.Add(textCtrl);
						panelEntry = GetTargetItem(textCtrl);
						var reportName = GetPresentationReport(presentationCtrl);
						if (panelEntry != null && !string.IsNullOrWhiteSpace(reportName))
						{
							panelEntry.Name = reportName;
						}
					}
					//[Indicator][Text][Graphic View]
					else if (textCtrl != null && pictureCtrl != null)
					{
						// The text control's link wins when it names an object; otherwise the
						// picture's link is used, and the picture's icon becomes the preview
						// image.
						var hyperlinkDef = !string.IsNullOrWhiteSpace(textCtrl.LinkDef?.ObjectName) ? textCtrl.LinkDef : pictureCtrl.LinkDef;
						panelEntry = CreateViewEntry(textCtrl.Caption, hyperlinkDef);
						if (panelEntry != null)
						{
							panelEntry.PreviewImage = pictureCtrl.PictDef?.IconName;
						}
					}
					//[Indicator][Text]
					else if (presentationCtrl != null)
					{
						toBeRemoved.Add(presentationCtrl);
						// A lone presentation becomes a report entry named after the report in its
						// Source.
						panelEntry = GetTargetItem(presentationCtrl);
					}

					if (panelEntry != null)
					{
						//To create big panels, when the height is big than default.
						if (panel.Height > 300)
						{
							panelEntry.Height = 6;
							panelEntry.Width = panel.Width > 700 ? 12 : 6;
						}
						panelEntries.Add(panelEntry);
					}
				}
			}
			return panelEntries;
		}

		/// <summary>
		/// Checks whether the panel can be migrated.
		/// </summary>
		/// <param name="panel">Panel.</param>		
		/// <returns>Is migratable.</returns>
		private bool IsPanelMigratable(AlfaControlDef panel)
		{
			List<AlfaControlDef> controls = new List<AlfaControlDef>();
			panel.GetAllControlsAsList(controls);			
			List<string> links = controls.Where(c => !string.IsNullOrWhiteSpace(c.LinkDef?.ObjectName)).Select(l => l.LinkDef.ObjectName).ToList();
			// A panel migrates only with at most one presentation and one or two linked controls
			// that all name the same object. For example, a text and a picture both linking to
			// "Orders" pass, while a third linked control or a second object name fails.
			if (controls.Where(c => c.Type == ControlTypeNames.Presentation).Count() > 1 ||
				links.Count == 0 ||
				links.Count > 2 ||
				links.Distinct().Count() > 1)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Creates nodes of left panel.
		/// </summary>
		/// <param name="page">Starting page.</param>
		/// <param name="aProfileMenuItem">User profile menyu.</param>
		private void ConvertLeftNavigationPanel(AlfaControlDef page, ProfileMenuItem aProfileMenuItem)
		{
			// Builds menu items from the left-docked panel's text controls, ordered by absolute
			// Top. A text without a link heads a row. If another control on the same row has a
			// link, the row becomes a leaf using that link; otherwise it becomes a folder with the
			// row picture's icon. Later linked texts go into the most recent folder, or into the
			// root while no folder exists yet.
			List<AlfaControlDef> leftNavigationCtrls = GetPageLeftNavigationControls(page);
			if (leftNavigationCtrls == null)
			{
				return;
			}

			ProfileMenuItem treeNode = null;
			for (int i = 0; i < leftNavigationCtrls.Count; i++)
			{
				AlfaControlDef alfaControlDef = leftNavigationCtrls[i];

				if (!IsLinkSupported(alfaControlDef))
				{
					continue;
				}

				if (alfaControlDef.LinkDef.IsEmpty)
				{
					// The row partner is found by an equal absolute Top among all left-navigation
					// controls, pictures included.
					AlfaControlDef target = leftNavigationCtrls.FirstOrDefault(ctrl => ctrl.Top == alfaControlDef.Top && !ctrl.LinkDef.IsEmpty);
					//create target item
					if (target != null)
					{
						ProfileMenuItem targetItem = aProfileMenuItem.CreateSubItem(alfaControlDef.Caption);
						targetItem.TargetType = GetViewType(target.LinkDef.AppLinkDestination);
                        targetItem.Target = GetTarget(target);
						targetItem.VisibilityConditions = target.VisibilityConditions;
						//remove from list
						viewControls.Remove(target);
						// Removing the partner keeps it from being processed again as a separate
						// linked item in a later iteration.
						leftNavigationCtrls.Remove(target);
					}
					else
					{
						//no target
						treeNode = aProfileMenuItem.CreateSubItem(alfaControlDef.Caption);
						var pictControl = leftNavigationCtrls.FirstOrDefault(ctrl => ctrl.Top == alfaControlDef.Top && ctrl.Type == ControlTypeNames.GVPicture);
						treeNode.Icon = pictControl?.PictDef?.IconName;
					}
				}
				else if (!alfaControlDef.LinkDef.IsEmpty && treeNode == null)
				{
					//item not in a folder
					ProfileMenuItem targetItem = aProfileMenuItem.CreateSubItem(alfaControlDef.Caption);
					targetItem.TargetType = GetViewType(alfaControlDef.LinkDef.AppLinkDestination);
					targetItem.Target = GetTarget(alfaControlDef);
					targetItem.VisibilityConditions = alfaControlDef.VisibilityConditions;
				}
				else if (treeNode != null)
				{
					//item is in a folder
					ProfileMenuItem targetItem = treeNode.CreateSubItem(alfaControlDef.Caption);
					targetItem.TargetType = GetViewType(alfaControlDef.LinkDef.AppLinkDestination);
					targetItem.Target = GetTarget(alfaControlDef);
					targetItem.VisibilityConditions = alfaControlDef.VisibilityConditions;
				}

				// Every supported control handled here is struck from the not-migrated set,
				// including folder headers.
				viewControls.Remove(alfaControlDef);
			}
		}

		private string GetTarget(AlfaControlDef alfaControlDef)
		{
			// A non-blank ObjectName is the target. Otherwise Workflows links map to
			// "WFS_Explorer", and any other type yields an empty or blank string.
			string rst = alfaControlDef?.LinkDef?.ObjectName;
			if (!string.IsNullOrWhiteSpace(rst))
			{
				return rst;
			}

			GuideViewLinkDef.Type linkType = alfaControlDef.LinkDef.LinkType;
			rst = linkType switch
            {
                GuideViewLinkDef.Type.Workflows => "WFS_Explorer",
                GuideViewLinkDef.Type.Application => alfaControlDef?.LinkDef?.ObjectName,
                _ => string.Empty
            };
			return rst;
		}

		private bool IsLinkSupported(AlfaControlDef alfaControlDef)
		{
			// Only text controls are used as navigation entries, and SET_EQ links are excluded.
			if (alfaControlDef.Type != ControlTypeNames.GVText || alfaControlDef.LinkDef.LinkType == GuideViewLinkDef.Type.SET_EQ)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Adds a "TopMenu" child under the given item only when the page has a top menu with
		/// items. Callers look up a child with Caption "TopMenu", so the names must stay matched.
		/// </summary>
		private void ConvertTopMenuItem(GPStartPageBase page, ProfileMenuItem aProfileMenuItem)
		{
			if (page.TopMenu == null)
			{
				return;
			}
			if (page.TopMenu.Items.Count == 0)
			{
				return;
			}

			ProfileMenuItem topMenu = aProfileMenuItem.CreateSubItem("TopMenu");
			foreach (GPTopMenuItem item in page.TopMenu.Items)
			{
				GenerateTopMenuItem(item, topMenu);
			}
		}

		private void GenerateTopMenuItem(GPTopMenuItem item, ProfileMenuItem pMenu)
		{
			// Recurses through the whole top menu; items without a Link get no target and act as
			// folders for their sub-items.
			ProfileMenuItem newPmenu = pMenu.CreateSubItem(item.Text);
			if (item.Link != null)
			{
				newPmenu.TargetType = GetViewType(item.AppLinkType);
				newPmenu.Target = GetTarget(item.AppLinkType, item);
			}
			foreach (GPTopMenuItem subItem in item.Items)
			{
				GenerateTopMenuItem(subItem, newPmenu);
			}
		}

		/// <summary>
		/// BusinessFunction and any unlisted type map to ContentArea, and DataWorkbench maps to
		/// Workflow.
		/// </summary>
		private AlfaViewType GetViewType(GPAppLinkType appLinkType)
		{
			AlfaViewType appLinkTypeNew;
			switch (appLinkType)
			{
				case GPAppLinkType.Report:
					appLinkTypeNew = AlfaViewType.Report;
					break;
				case GPAppLinkType.GraphicView:
					appLinkTypeNew = AlfaViewType.GraphicView;
					break;
				case GPAppLinkType.ObjectView:
					appLinkTypeNew = AlfaViewType.ObjectView;
					break;
				case GPAppLinkType.BusinessFunction:
					appLinkTypeNew = AlfaViewType.ContentArea;
					break;
				case GPAppLinkType.DataWorkbench:
					appLinkTypeNew = AlfaViewType.Workflow;
					break;
				default:
					appLinkTypeNew = AlfaViewType.ContentArea;
					break;
			}
			return appLinkTypeNew;
		}

		/// <summary>
		/// Used for content-area entries, unlike GetViewType, which is used for menu items;
		/// unlisted types fall back to Report.
		/// </summary>
		private AlfaViewEntry.Types GetViewEntryType(GPAppLinkType appLinkType)
		{
			AlfaViewEntry.Types viewType;
			switch (appLinkType)
			{
				case GPAppLinkType.Report:
					viewType = AlfaViewEntry.Types.Report;
					break;
				case GPAppLinkType.GraphicView:
					viewType = AlfaViewEntry.Types.GraphicView;
					break;
				case GPAppLinkType.ObjectView:
					viewType = AlfaViewEntry.Types.ObjectView;
					break;
				case GPAppLinkType.DataWorkbench:
					viewType = AlfaViewEntry.Types.DataWorkbench;
					break;
				case GPAppLinkType.BusinessFunction:
					viewType = AlfaViewEntry.Types.BusinessFunction;
					break;
				default:
					viewType = AlfaViewEntry.Types.Report;
					break;
			}
			return viewType;
		}

		/// <summary>
		/// Picks the item's property that matches the link type; unlisted types fall back to
		/// BusinessFunction.
		/// </summary>
		private string GetTarget(GPAppLinkType appLinkType, GPTopMenuItem item)
		{
			switch (appLinkType)
			{
				case GPAppLinkType.Report:
					return item.Report;
				case GPAppLinkType.GraphicView:
					return item.GraphicView;
				case GPAppLinkType.ObjectView:
					return item.ObjectView;
				case GPAppLinkType.BusinessFunction:
					return item.BusinessFunction;
				case GPAppLinkType.DataWorkbench:
					return item.DataWorkbench;
				default:
					return item.BusinessFunction;
			}
		}

		/// <summary>
		/// Gets view entry with global contect menu from control def.
		/// </summary>
		/// <param name="allCtrls">All controls.</param>
		/// <returns>View entry</returns>
		private List<AlfaViewEntry> GetTargetItems(AlfaControlDefArray allCtrls)
		{
			// Converts each control independently, skipping those that give no entry. Controls
			// already consumed by ConvertPanel are no longer in the list.
			List<AlfaViewEntry> rst = new List<AlfaViewEntry>();
			for (int i = 0; i < allCtrls.Count; i++)
			{
				var temp = allCtrls[i];
				AlfaViewEntry newItem = GetTargetItem(temp);
				if (newItem != null)
				{
					rst.Add(newItem);
				}
			}
			return rst;
		}

		private AlfaViewEntry GetTargetItem(AlfaControlDef aCtrlDef)
		{
			AlfaViewEntry vEntry = null;
			// Presentations always give a Report entry, even when GetPresentationReport returns
			// null. Pictures and texts need a supported Application hyperlink, and other control
			// types give nothing.
			switch (aCtrlDef.Type)
			{
				case ControlTypeNames.Presentation:
					{
						vEntry = new AlfaViewEntry(GetPresentationReport(aCtrlDef), AlfaViewEntry.Types.Report);
						vEntry.Accessibility = AlfaAccessibility.Protected;
					}
					break;
				case ControlTypeNames.GVPicture:
					{
						if (HasPictureHyperLink(aCtrlDef))
						{
							AlfaViewEntry.Types viewType = GetViewEntryType(aCtrlDef.LinkDef.AppLinkDestination);
							vEntry = new AlfaViewEntry(aCtrlDef.LinkDef.ObjectName, viewType);
							vEntry.Accessibility = AlfaAccessibility.Protected;
							vEntry.PreviewImage = aCtrlDef.PictDef.IconName;
						}
					}
					break;
				case ControlTypeNames.GVText:
					{
						if (HasTextHyperLink(aCtrlDef))
						{
							AlfaViewEntry.Types viewType = GetViewEntryType(aCtrlDef.LinkDef.AppLinkDestination);
							vEntry = new AlfaViewEntry(aCtrlDef.LinkDef.ObjectName, viewType);
							vEntry.Accessibility = AlfaAccessibility.Protected;
							vEntry.Caption = aCtrlDef.Caption;
						}
					}
					break;
			}

			if (vEntry != null)
			{
				// Each entry gets height 6, and its width depends on the control: for example a
				// 750-wide control gets 12 and a 500-wide one gets 6.
				vEntry.Height = 6;
				vEntry.Width = aCtrlDef.Width > 700 ? 12 : 6;
			}

			return vEntry;
		}

		/// <summary>
		/// Create view entry for the control type GVPicture.
		/// </summary>
		/// <param name="caption">Caption.</param>
		/// <param name="linkDef">Link definition.</param>		
		/// <returns>AlfaViewEntry.</returns>
		private AlfaViewEntry CreateViewEntry(string caption, GuideViewLinkDef linkDef)
		{
			// No Height or Width is set here, so ConvertPanel sizes these entries only for tall
			// panels.
			var viewType = GetViewEntryType(linkDef.AppLinkDestination);
			return new AlfaViewEntry(linkDef.ObjectName, viewType) 
			{ 
				Accessibility = AlfaAccessibility.Protected, 
				Caption = caption
			};
		}

		private AlfaViewEntry GetEmptyTarget()
		{
			return null;
		}

		/// <summary>
		/// Checks if the picture control has a supported hyperlink
		/// </summary>
		/// <param name="ctrl">target control</param>
		/// <returns></returns>
		private bool HasPictureHyperLink(AlfaControlDef ctrl)
		{
			// Requires both a link and a picture definition, an Application link type, and a
			// destination in _supportedViewEntryTypes.
			if (ctrl.LinkDef != null && ctrl.PictDef != null && ctrl.LinkDef.LinkType == GuideViewLinkDef.Type.Application && _supportedViewEntryTypes.Contains(ctrl.LinkDef.AppLinkDestination))
			{
				return true;
			}
			return false;
		}

		private string GetPresentationReport(AlfaControlDef aCtrlDef)
		{
			if (aCtrlDef.Source != null)
			{
				// Only Sources starting with "Report:" qualify; the second ':'-separated part is
				// returned, so "Report:Sales" gives "Sales". Any other Source gives null.
				if (aCtrlDef.Source.StartsWith("Report:"))
				{
					AlfaStrArray arg = new AlfaStrArray(aCtrlDef.Source, ':');
					return arg[1];
				}
			}
			return null;
		}

		/// <summary>
		/// Checks if the Text control has a supported hyperlink
		/// </summary>
		/// <param name="ctrl">target control</param>
		/// <returns></returns>
		private bool HasTextHyperLink(AlfaControlDef ctrl)
		{
			// Same rule as for pictures, but without requiring a picture definition.
			if (ctrl.LinkDef != null && ctrl.LinkDef.LinkType == GuideViewLinkDef.Type.Application && _supportedViewEntryTypes.Contains(ctrl.LinkDef.AppLinkDestination))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Collects all controls of the page except the left docked ones.
		/// </summary>
		/// <param name="aCntrlDef">Starting Page Tag.</param>
		/// <param name="contentAreaCtrls">Collected controls.</param>
		private void GetPageControls(AlfaControlDef aCntrlDef, AlfaControlDefArray contentAreaCtrls)
		{
			// Depth-first, parent before children. A left-docked control is skipped together with
			// its whole subtree, since the continue comes before the recursive call.
			if (aCntrlDef.Controls != null)
			{
				for (int i = 0; i < aCntrlDef.Controls.Count; i++)
				{
					if (aCntrlDef.Controls[i].Dock == MibeNor.Model.Response.ControlDockingStyles.Left)
					{
						continue;
					}
					contentAreaCtrls.Add(aCntrlDef.Controls[i]);
					GetPageControls(aCntrlDef.Controls[i], contentAreaCtrls);
				}
			}
		}

		/// <summary>
		/// Get page left navigation controls.
		/// </summary>
		/// <param name="aCntrlDef">Page control.</param>
		/// <returns>List of left nav controls.</returns>
		private List<AlfaControlDef> GetPageLeftNavigationControls(AlfaControlDef aCntrlDef)
		{
			AlfaControlDefArray allCtrls = new AlfaControlDefArray();
			aCntrlDef.GetAllControls(allCtrls);
			// Uses only the first left-docked control found under the page, and the docked panel
			// itself is not part of the returned list.
			AlfaControlDef leftPanel = allCtrls.FirstOrDefault(ctrl => ctrl.Dock == MibeNor.Model.Response.ControlDockingStyles.Left);
			if (leftPanel == null)
			{
				return null;
			}

			List<AlfaControlDef> ctrls = new List<AlfaControlDef>();
			GetAllLeftNavigationCtrls(leftPanel, ctrls);
			// Only text and picture controls are kept, then sorted by absolute Top so rows read
			// top to bottom.
			ctrls = ctrls.Where(ctrl => ctrl.Type == ControlTypeNames.GVText || ctrl.Type == ControlTypeNames.GVPicture).ToList();
			ctrls = ctrls.OrderBy(ctrl => ctrl.Top).ToList();
			return ctrls;
		}

		/// <summary>
		/// Gets all left navigation controls.
		/// </summary>
		/// <param name="aCntrlDef">Left panel control def.</param>
		/// <param name="allCtrls">All ctrls.</param>
		private void GetAllLeftNavigationCtrls(AlfaControlDef aCntrlDef, List<AlfaControlDef> allCtrls)
		{
			if (aCntrlDef.Controls != null)
			{
				for (int i = 0; i < aCntrlDef.Controls.Count; i++)
				{
					// Rewrites Top in place to include each ancestor's offset within the left
					// panel. For example, panel Top 100, group Top 20 and text Top 5 become 120
					// and 125. Running this twice over the same tree would add the offsets again.
					aCntrlDef.Controls[i].Top = aCntrlDef.Top + aCntrlDef.Controls[i].Top;
					allCtrls.Add(aCntrlDef.Controls[i]);
					GetAllLeftNavigationCtrls(aCntrlDef.Controls[i], allCtrls);
				}
			}
		}

		/// <summary>
		/// Gets all controls with link definitions.
		/// </summary>
		/// <param name="aCntrlDef">View definition.</param>
		private List<AlfaControlDef> GetAllLinks(AlfaViewDef aCntrlDef)
		{
			List<AlfaControlDef> allLinks = new List<AlfaControlDef>();
			var ctrls = aCntrlDef.GetAllControls();
			foreach (var ctrl in ctrls)
            {
				// Any control whose link names an object counts, whatever its type or link type.
				if (ctrl.LinkDef != null && !string.IsNullOrWhiteSpace(ctrl.LinkDef.ObjectName))
                {
					allLinks.Add(ctrl);
                }
            }
			return allLinks;
		}
	}
}
