/*
 * Builds the model for the application's top bar, and separately the update commands that refresh
 * it after it is shown. Create reads the current model source, user profile and navigation
 * toolbar. It adds the new-menu, search and user-menu buttons to that toolbar so the masthead
 * items can carry their ids, then puts the search, category, profile, new, notification, help,
 * favourite and user-menu items together in display order. CreateMastheadUpdateCommands reports
 * only the notification button state. GetSearchArgs parses the view's stored JSON arguments, so a
 * rebuilt masthead keeps the last search text and category selection.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Infrastructure;
using AlfaCore.UserNotifications;
using PrideRen.Infrastructure;
using PrideRen.Model;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Configuration;
using MibeNor.Model.Response;
using MibeNor.Model.Response.Masthead;
using MibeNor.Model.Response.Masthead.UpdateCommands;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Web;

namespace PrideRen.Model
{
    public class MastHeadModelFactory : BasePresentationFactory
    {
        private static Dictionary<AlfaGuiScheme.SAGLogoImage, string> _sysLogoImages = new Dictionary<AlfaGuiScheme.SAGLogoImage, string>
        {
            { AlfaGuiScheme.SAGLogoImage.Professional, "alfa/logos/briritor_logo_small_white.svg" },
            { AlfaGuiScheme.SAGLogoImage.Enterprise, "alfa/logos/briritor_logo_small_white.svg" },
            { AlfaGuiScheme.SAGLogoImage.Premium, "alfa/logos/briritor_logo_premium.svg" },
            { AlfaGuiScheme.SAGLogoImage.Ultimate, "alfa/logos/briritor_logo.svg" }
        };

        private static string DefaultBriritorLogo = "alfa/logos/briritor_logo_medium.svg";

        private static string FeedbackIcon = "svg/feedback.svg";

        /// <summary>
        /// Positions 0 to 6 map to logo levels, and positions 3 through 6 all map to Ultimate, so
        /// every index from 3 up resolves to the same level.
        /// </summary>
        private static AlfaGuiScheme.SAGLogoImage[] _sysLogoBriritorBySAG = new AlfaGuiScheme.SAGLogoImage[7]
        {
            AlfaGuiScheme.SAGLogoImage.Professional,
            AlfaGuiScheme.SAGLogoImage.Enterprise,
            AlfaGuiScheme.SAGLogoImage.Premium,
            AlfaGuiScheme.SAGLogoImage.Ultimate,
            AlfaGuiScheme.SAGLogoImage.Ultimate,
            AlfaGuiScheme.SAGLogoImage.Ultimate,
            AlfaGuiScheme.SAGLogoImage.Ultimate
        };

        private readonly IRuntimePathManager _pathManager;
        private readonly IUserEventsNotificationManager _notificationManager;
        private int btnIdCounter = 0;

        /// <summary>
        /// Copied once from the runtime options in the constructor and read only when the user menu
        /// tooltip is built.
        /// </summary>
        private bool _debugMode = false;

        public MastHeadModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, IRuntimePathManager pathManager,
            IUserEventsNotificationManager notificationManager, IOptions<BriritorRuntimeOptions> rtOptions) : base(aPmAccessor)
        {
            _pathManager = pathManager;
            _notificationManager = notificationManager;
            _debugMode = rtOptions.Value.Debug;
        }

        /// <summary>
        /// Builds the whole masthead in one pass over the current presentation manager state. The
        /// navigation toolbar is created first because several items take their ids from buttons on
        /// it. The later Add calls put extra buttons into its menu so that every id sent to the
        /// client belongs to a button in this toolbar.
        /// </summary>
        public ResponseModelPart Create()
        {
            AlfaModelSource model = base.pm.App.ModelSource;
            AlfaGuiScheme guiScheme = model.GuiScheme;
            List<MastheadItemBase> list = new List<MastheadItemBase>();
            AlfaButton tb = base.pm.App.CreateNavigationToolBar();
            // Looked up here and used at the end as the id and the hint of the Sign out item.
            AlfaButton logoutBtn = tb.FindButtonByName("Logout");
            MastheadProfileSwitcherModel profileSwitcher = new MastheadProfileSwitcherModel
            {
                Caption = Tr.TranslateMM("Profile"),
                Location = "Left",
                CustomId = "ProfileSwitcher"
            };
            // Profiles are read from the toolbar's User menu. If that menu has no Profiles entry,
            // the switcher is still added to the list, with no items.
            AlfaButton profilesMenu = tb.MenuItems.FindByName("User").MenuItems.FindByName("Profiles");
            if (profilesMenu != null)
            {
                // Shortcut keys run from 1 to 9, because the counter advances only while it is
                // below 10. With twelve profiles, the first nine get "1" to "9" and the last three
                // get null.
                int profilesIndx = 1;
                foreach (AlfaButton mi in profilesMenu.MenuItems)
                {
                    // Each switcher item keeps the id of its profile menu button, and only the
                    // selected profile gets the check icon.
                    profileSwitcher.Items.Add(new MastheadProfileSwitcherItem
                    {
                        Id = mi.Id,
                        Caption = mi.Caption,
                        Description = mi.Hint,
                        Selected = mi.Selected,
                        Icon = mi.Selected ? _pathManager.GetGalleryIconVirtualPath("check", AlfaIconType.System) : null,
                        KbShortcutKey = (profilesIndx >= 10 ? null : (profilesIndx++).ToString())
                    });
                }
            }

            AlfaButton newMenu = null;
            // A NewMenu button is created only when the profile has new-menu classes. Without it,
            // newButton.Id stays null.
            if (model.User.CurrentProfile != null && model.User.CurrentProfile.NewMenuClasses.Count > 0)
            {
                newMenu = ((IButton)AlfaButtonFactory.Create<NewMenu>()).GetAlfaButton();
                tb.MenuItems.Add(newMenu);
            }
            string imageUrl = _pathManager.GetSystemIconVirtualPath("svg/plus.svg");
            MastheadComboBoxButtonModel newButton = new()
            {
                Location = "Right",
                Icon = "alfa alfa-icon-new",
                DisplayAsButton = true,
                ShowArrowIcon = false,
                Caption = AlfaCore.Tr.Translate("New"),
                CustomId = "MastHeadNew",
                Id = newMenu?.Id,
                Class = "masthead-new-btn"
            };

            // Two passes. The first filters the profile's new-menu class names, and the second
            // turns the names that remain into combo items.
            if (model.User.CurrentProfile != null)
            {
                List<string> newMenuClasses = new List<string>();
                foreach (string profileClassName in model.User.CurrentProfile.Menu.NewMenuClasses)
                {
                    string profileStereoptypeName = string.Empty;

                    // ParseClassName returns the bare class name and fills the stereotype name
                    // through the ref argument. A blank stereotype is treated below as no
                    // stereotype.
                    string parsedClassName = AlfaClass.ParseClassName(profileClassName, ref profileStereoptypeName);

                    ClassOperation createOperation = model.Solution
                        .GetClassOperation(profileClassName, ButtonOperation.Create);

                    if (createOperation != null)
                    {
                        // Classes whose create operation has NoAccess are dropped. Classes with no
                        // create operation at all pass this check.
                        if (model.Solution.GetClassOperationSettings(profileClassName, createOperation.Name).AccessRight == ButtonAccessRight.NoAccess)
                        {
                            continue;
                        }


                    }

                    if (!string.IsNullOrWhiteSpace(profileStereoptypeName))
                    {
                        newMenuClasses.Add(profileClassName);
                        continue;
                    }
                    else
                    {
                        // A plain class name is dropped when the profile list also holds an entry
                        // starting with that name and a colon. For example, with "Order" and
                        // "Order:Urgent" only "Order:Urgent" is kept. The scan covers the
                        // profile's full list, so the plain name is dropped even if that
                        // stereotyped entry was removed above.
                        if (model.User.CurrentProfile.Menu.NewMenuClasses.Any(s => s.StartsWith(parsedClassName + ":", StringComparison.Ordinal)))
                        {
                            continue;
                        }

                        newMenuClasses.Add(profileClassName);
                    }


                }

                newMenuClasses = newMenuClasses.ToList();

                // One counter serves both branches, so keys 1 to 9 follow the order of the
                // filtered list and every entry after the ninth gets null.
                int kbShortcutNumber = 1;
                newMenuClasses.ForEach(c =>
                {
                    string profileStereoptypeName = string.Empty;

                    string parsedClassName = AlfaClass.ParseClassName(c, ref profileStereoptypeName);

                    AlfaClass classs = model.FindClassByName(parsedClassName);
                    if (!string.IsNullOrWhiteSpace(profileStereoptypeName))
                    {
                        // If the stereotype is not found on the class, no item is added and no
                        // shortcut number is used up.
                        AlfaStereotype st = classs.Stereotypes.Find(profileStereoptypeName);
                        if (st != null)
                        {
                            MastheadComboBoxButtonItem newMenuItem = new MastheadComboBoxButtonItem();
                            newMenuItem.Caption = AlfaCore.Tr.TranslateMM(st.Caption);
                            newMenuItem.Selected = false;
                            string icon = model.Solution.GetClassPic(c);
                            newMenuItem.Icon = _pathManager.GetGalleryIconVirtualPath(icon, model.IconManager.GetIconType(icon));
                            // Value keeps the full profile entry, stereotype included, rather than
                            // the parsed class name.
                            newMenuItem.Value = c;
                            newMenuItem.KbShortcutKey = (kbShortcutNumber >= 10 ? null : (kbShortcutNumber++).ToString());
                            newButton.Items.Add(newMenuItem);
                        }
                    }
                    else
                    {
                        MastheadComboBoxButtonItem newMenuItem = new MastheadComboBoxButtonItem();
                        newMenuItem.Caption = AlfaCore.Tr.TranslateMM(classs.Caption);
                        newMenuItem.Selected = false;
                        string icon = model.Solution.GetClassPic(c);
                        newMenuItem.Icon = _pathManager.GetGalleryIconVirtualPath(icon, model.IconManager.GetIconType(icon));
                        newMenuItem.Value = c;
                        newMenuItem.KbShortcutKey = (kbShortcutNumber >= 10 ? null : (kbShortcutNumber++).ToString());
                        newButton.Items.Add(newMenuItem);
                    }
                });
            }

            MastHeadFavouriteButtonModel favouriteButton = null;
            // The favourite button appears only when the current profile has a Continue menu item.
            // With no current profile the null-conditional yields null, so no button is added.
            if (model.User.CurrentProfile?.MenuItems.Find(item => item.Type == ProfileMenuItem.Types.Continue) != null)
            {
                favouriteButton = new MastHeadFavouriteButtonModel
                {
                    Icon = new IconModel
                    {
                        IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                        IconSource = "alfa alfa-icon-add-to-favorites"
                    },
                    Id = "CreateBookmark",
                    Location = "Right",
                    Hint = AlfaCore.Tr.Translate("Add to Favorites")
                };
            }

            MastheadComboBoxButtonModel helpButton = new()
            {
                Location = "Right",
                Icon = "alfa alfa-icon-help",
                ShowArrowIcon = false,
                Items = new List<MastheadComboBoxButtonItem>(),
                Class = "alfa-masthead-help-button"
            };

            // Help, Suggestions and Report an Issue each appear only when their server or URL is
            // set and not blank. About is always added, so the help menu has at least one item.
            if (!string.IsNullOrWhiteSpace(model.GetHelpServer()))
            {
                helpButton.Items.Add(new MastheadComboBoxButtonItem
                {
                    Caption = AlfaCore.Tr.Translate("Help"),
                    Value = "Help",
                    Icon = "alfa alfa-icon-help-menu-item"
                });
            }

            if (!string.IsNullOrWhiteSpace(model.GetSuggestionUrl()))
            {
                helpButton.Items.Add(new MastheadComboBoxButtonItem
                {
                    Caption = AlfaCore.Tr.Translate("Suggestions and Ideas"),
                    Value = "Suggestions",
                    Icon = _pathManager.GetSystemIconVirtualPath(FeedbackIcon)
                });
            }
            if (!string.IsNullOrWhiteSpace(model.GetSupportUrl()))
            {
                helpButton.Items.Add(new MastheadComboBoxButtonItem
                {
                    Caption = AlfaCore.Tr.Translate("Report an Issue"),
                    Value = "Support",
                    Icon = "dlt dlt-icon-alarm"
                });
            }

            helpButton.Items.Add(new MastheadComboBoxButtonItem
            {
                Caption = Tr.Translate("About Briritor"),
                Value = "About",
                Icon = "alfa alfa-icon-tooltip"
            });

            // The notification button starts with both flags false. CreateMastheadUpdateCommands
            // builds the command that carries the flags reported by the notification manager.
            bool hasNewNotifications = false;
            bool hasNewItems = false;
            MastheadNotificationButtonModel notificationHistoryButton = new()
            {
                HasNewNoficiations = hasNewNotifications,
                IsNewItem = hasNewItems,
                Icon = new IconModel()
                {
                    IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                    IconSource = "alfa alfa-icon-notifications"
                },
                Id = "MastHeadNotificationsButton",
                Location = "Right",
                Hint = Tr.Translate("Notifications")
            };

            // Restores the previous search from the current view's context arguments. When none is
            // stored, both values are null, so the box starts empty and no category is selected.
            var searchArgs = GetSearchArgs(base.pm.App.CurrentView.ContextArgs);
            string defaultSearchText = searchArgs.SearchText;
            // The selected categories arrive as one comma-separated string and are matched against
            // each item's Value below.
            AlfaStrArray selIds = AlfaStrArray.FromCommaString(searchArgs.SelectedCategoryId);
            AlfaValArray classes = model.Solution.GetAllSearchableClasses();
            MastheadComboBox categoryBox = new MastheadComboBox
            {
                Location = "Center",
                Placeholder = Tr.Translate("Category"),
                CustomId = "SearchCategory",
                Id = "SearchCategory1",
                Items = new List<MastheadComboBoxItem>(),
                Rectangle = new ControlRectangle
                {
                    Width = 150,
                    Height = 42
                },
                NoDataText = Tr.Translate("No data to display"),
                Visible = classes.Count != 0
            };

            // Each searchable class becomes a category. Caption uses the translated datum and
            // Value the raw datum text, and an item starts selected when its Value is among the
            // restored ids.
            foreach (AlfaValue v in classes)
            {
                MastheadComboBoxItem mastheadComboBoxItem = new MastheadComboBoxItem();
                mastheadComboBoxItem.Caption = v.TranslatedDatum.ToString();
                mastheadComboBoxItem.Value = v.Datum.ToString();
                if (selIds.Contains(mastheadComboBoxItem.Value))
                {
                    mastheadComboBoxItem.Selected = true;
                }

                categoryBox.Items.Add(mastheadComboBoxItem);
            }

            // Sorting runs after all items are built, so the display order follows the translated
            // caption, not the order of the searchable classes.
            categoryBox.Items = categoryBox.Items.OrderBy((MastheadComboBoxItem i) => i.Caption).ToList();
            MastHeadTextInputAutoComplete search = new MastHeadTextInputAutoComplete
            {
                Location = "Center",
                Placeholder = Tr.Translate("Search"),
                Rectangle = new ControlRectangle
                {
                    Width = 250,
                    Height = 42
                },
                Icon = "alfa alfa-icon-search",
                Group = true,
                Items = new List<MastHeadTextInputAutoCompleteItem>(),
                Id = "Search1",
                CustomId = "SearchBox",
                NoDataText = Tr.Translate("No data to display"),
                Visible = classes.Count != 0,
                Value = defaultSearchText
            };
            // The params name the category box and the search box by their Id values, which are
            // the same keys GetSearchArgs looks for.
            search.Params.Add("SearchCategory1");
            search.Params.Add("Search1");
            // Both search buttons go into the navigation toolbar. Only the SearchMenu button is
            // attached to the search box, as an invisible button carrying its id.
            AlfaButton btnSearchMenu = ((IButton)AlfaButtonFactory.Create<SearchMenu>()).GetAlfaButton();
            tb.MenuItems.Add(btnSearchMenu);
            AlfaButton btnSearchMenuItem = ((IButton)AlfaButtonFactory.Create<SearchMenuItem>()).GetAlfaButton();

            tb.MenuItems.Add(btnSearchMenuItem);

            search.Controls.Add(new ButtonModel()
            {
                Id = btnSearchMenu.Id,
                Name = Tr.TranslateMM(btnSearchMenu.Name),
                Caption = Tr.TranslateMM(btnSearchMenu.Caption),
                BriritorType = "Button",
                Invisible = true
            });
            list.Add(search);
            list.Add(categoryBox);
            list.Add(profileSwitcher);
            // When no class survived the filtering, the new button is hidden but still added to
            // the list.
            if (newButton.Items.Count == 0)
            {
                newButton.Visible = false;
            }

            list.Add(newButton);
            list.Add(notificationHistoryButton);
            list.Add(helpButton);

            if (favouriteButton != null)
            {
                list.Add(favouriteButton);
            }

            AlfaButton btnUser = ((IButton)AlfaButtonFactory.Create<UserMenu>()).GetAlfaButton();
            tb.MenuItems.Add(btnUser);
            // With no user picture the path stays empty. That switches both the menu caption and
            // the profile item below to their no-picture forms.
            string profileImageVirtualRelativePath = string.IsNullOrWhiteSpace(this.pm.App.UserButtonPicture)
                ? string.Empty
                : _pathManager.GetTempFileVirtualPath(this.pm.App.UserButtonPicture);

            // In debug mode the user menu tooltip shows the model alias name; otherwise it is
            // empty.
            string tooltip = _debugMode ? model.Alias.Name : string.Empty;
            MastheadMenuModel userMenu = new MastheadMenuModel
            {
                Location = "Right",
                Menu = new MenuModel
                {
                    ImageRelPath = profileImageVirtualRelativePath,
                    Tooltip = tooltip,
                    CustomId = "userMenu1",
                    Items = new List<MenuItemModel>()
                }
            };
            if (string.IsNullOrWhiteSpace(profileImageVirtualRelativePath))
            {
                // The caption becomes initials: the first character of the first name followed by
                // the first character of the surname. For example, "Ab" and "Cd" give "AC", and an
                // empty name part adds nothing.
                userMenu.Menu.Caption = string.Concat(model.User.PersonFirstName.Take(1).Concat(model.User.PersonName.Take(1)));
            }

            // The personal info item needs the platform setting on and a non-anonymous user. Its
            // id comes from the User button on the user menu when that button exists; otherwise Id
            // is left unset.
            if (model.Solution.PlatformConfiguration.ShowPersonalInfoMenu && model.User != null && model.User.Type != AlfaCore.UserType.Anonymous)
            {
                MenuItemModel profile = new MenuItemModel
                {
                    Caption = model.User.PersonFullName,
                    Tooltip = model.User.PersonFullName
                };
                AlfaButton profileButton = btnUser.FindButtonByName("User");
                if (profileButton != null)
                {
                    profile.Id = profileButton.Id;
                }

                if (string.IsNullOrWhiteSpace(profileImageVirtualRelativePath))
                {
                    profile.Icon = "alfa alfa-icon-profile";
                }
                else
                {
                    profile.ImageRelPath = profileImageVirtualRelativePath;
                }

                userMenu.Menu.Items.Add(profile);
            }

            // The settings and my-content items take their ids from buttons on the user menu
            // created above.
            AlfaButton btnSettings = btnUser.FindButtonByName("UserSettings");
            MenuItemModel userSettings = new()
            {
                Caption = Tr.Translate("User settings"),
                Icon = "alfa alfa-icon-settings",
                Id = btnSettings.Id
            };
            userMenu.Menu.Items.Add(userSettings);
            AlfaButton myContentItems = btnUser.FindButtonByName("MyContentItems");
            MenuItemModel myContentMenuItem = new MenuItemModel
            {
                Caption = Tr.Translate(AlfaUIControlTexts.MyContentItemsMenuCaption.GetDescription()),
                Icon = "alfa alfa-icon-my-content-items",
                Id = myContentItems.Id
            };
            userMenu.Menu.Items.Add(myContentMenuItem);
            // Sign out reuses the Logout button found on the navigation toolbar at the start, with
            // that button's hint as its tooltip.
            MenuItemModel signOut = new MenuItemModel
            {
                Caption = Tr.Translate("Sign out"),
                Id = logoutBtn.Id,
                Icon = "alfa alfa-icon-logout",
                Tooltip = logoutBtn.Hint
            };
            userMenu.Menu.Items.Add(signOut);
            list.Add(userMenu);
            // Items keeps the order in which they were added: search, category, profile switcher,
            // new, notifications, help, the optional favourite button, then the user menu.
            return new MastHeadModel
            {
                IsReducedHeight = guiScheme.MainToolbarReducedHeight,
                Items = list.ToArray(),
                MainToolbarActionEventName = PresentationEventType.MainAppToolbarClick.ToString()
            };
        }

        /// <summary>
        /// Asks the notification manager about the current user and model, and wraps the two flags
        /// it returns in a single notification-button update command.
        /// </summary>
        public ResponseModelPart CreateMastheadUpdateCommands()
        {
            var aModel = pm.ModelSource;

            bool hasNewNotifications = false;
            bool hasNewItems = false;

            (hasNewNotifications, hasNewItems) = _notificationManager.CheckForUnreadItemsAndUpdateLastCheckedTime(aModel.User, aModel);

            var notificationButtonUpdateCommand = new MastheadCommandUpdateNotificationsButtonState()
            {
                HasNewNotifications = hasNewNotifications,
                HasNewItem = hasNewItems,
            };

            MastheadUpdateModel mastHeadUpdates = new MastheadUpdateModel()
            {
                Commands = new MastheadUpdateCommandBase[] { notificationButtonUpdateCommand },
            };

            return mastHeadUpdates;
        }


        /// <summary>
        /// Reads the search text and the selected category ids from a JSON array of objects. For
        /// example, [{"Search1":"abc"},{"SearchCategory1":"1,2"}] gives ("abc", "1,2"). Blank
        /// input, or input without "Search1" anywhere, returns (null, null) without parsing.
        /// </summary>
        public static (string SearchText, string SelectedCategoryId) GetSearchArgs(string input)
        {
            if (string.IsNullOrWhiteSpace(input) || !input.Contains("Search1"))
            {
                return (null, null);
            }

            Dictionary<string, string> argsDict = new();
            string searchString = null;
            string selectedCategoryId = null;

            // The properties of every object are merged into one dictionary. Children<JObject>
            // skips array elements that are not objects, invalid JSON makes JArray.Parse throw,
            // and a property name repeated across objects makes Add throw.
            JArray array = JArray.Parse(input);
            foreach (var obj in array.Children<JObject>())
            {
                foreach (JProperty jsonProperty in obj.Properties())
                {
                    string name = jsonProperty.Name;
                    string value = (string)jsonProperty.Value;
                    argsDict.Add(name, value);
                }
            }

            // A missing key leaves its value null.
            argsDict.TryGetValue("Search1", out searchString);
            argsDict.TryGetValue("SearchCategory1", out selectedCategoryId);

            return (searchString, selectedCategoryId);
        }
    }
}
