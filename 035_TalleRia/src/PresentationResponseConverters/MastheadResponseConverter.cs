/*
 * Converts a masthead presentation model into the client model that draws the main toolbar.
 * Convert wraps the toolbar in a single masthead client model and sends the model's item list
 * through ConvertToolbarItems. That method checks each item's runtime type, then asks the matching
 * injected converter for the widget options. It also maps the item's location string to a toolbar
 * side. An item of any other type aborts the whole conversion with an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxToolbar;
using TalleRia.Support;
using MibeNor.Model.Response;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;

namespace TalleRia.PresentationResponseConverters
{   
  /// <summary>
  /// All state is the converters and helpers set once in the constructor, so one instance holds no
  /// per-call data.
  /// </summary>
  public class MastheadResponseConverter : IPresentationModelToClientModelConverter<MastHeadModel>
  {
    private readonly IUrlHelper _urlHelper;
    private readonly IModelElementConverter<MenuModel, Models.ClientContentModels.DxMenu.MenuClientModel> _menuConverter;
    private readonly MastheadComboBoxButtonModelResponseConverter _cmbButtonConverter;
    private readonly MastheadProfileSwitcherModelResponseConverter _profileSwithcerConverter;
    private readonly IModelElementConverter<MastHeadTextInputAutoComplete, DxSearchBoxClientModel> _autoCompleteConverter;
    private readonly IModelElementConverter<MastheadComboBox, DxDropDownBoxClientModel> _cmbBoxConverter;
    private readonly IconSourceConverter _iconSourceConverter;
    private readonly ViewToStringRenderer _viewRenderer;

    public MastheadResponseConverter(IActionContextAccessor actionContextAccessor
                                     , IUrlHelperFactory urlHelperFactory
                                     , IModelElementConverter<MenuModel, Models.ClientContentModels.DxMenu.MenuClientModel> menuConverter
                                     , MastheadComboBoxButtonModelResponseConverter cmbButtonConverter
                                     , MastheadProfileSwitcherModelResponseConverter profileSwitcherConverter
                                     , IModelElementConverter<MastHeadTextInputAutoComplete, DxSearchBoxClientModel> autoCompleteConverter
                                     , IModelElementConverter<MastheadComboBox, DxDropDownBoxClientModel> cmbBoxConverter
                                     , IconSourceConverter iconSourceConverter
                                     , ViewToStringRenderer viewRenderer)
    {
      // The URL helper is built from the action context current at construction time, so an action
      // context must be available when this converter is created.
      _urlHelper = urlHelperFactory.GetUrlHelper(actionContextAccessor.ActionContext);
      _menuConverter = menuConverter;
      _cmbButtonConverter = cmbButtonConverter;
      _profileSwithcerConverter = profileSwitcherConverter;
      _autoCompleteConverter = autoCompleteConverter;
      _cmbBoxConverter = cmbBoxConverter;
      _iconSourceConverter = iconSourceConverter;
      _viewRenderer = viewRenderer;

    }


    /// <summary>
    /// Преобразовывает модель масштахфеда из модели презентационного уровня в модель клиентского уровня.
    /// </summary>
    /// <param name="mastHeadModel">Модель масштахфеда в том виде как ее отправил APW-автомат.</param>
    /// <returns></returns>
    public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(
      MastHeadModel mastHeadModel)
    {
      ToolbarClientModel mainToolbar = new ToolbarClientModel();
      // ToListAsync drains the whole item stream before the masthead is built. If one item throws,
      // nothing is yielded at all, so the caller never gets a half-filled toolbar.
      mainToolbar.Items = await ConvertToolbarItems(mastHeadModel.Items).ToListAsync();
      // The container id is a fixed element id. The click event name passes straight through from
      // the presentation model.
      AlfaMastheadClientModel masthead = new AlfaMastheadClientModel()
      {
        ContainerId = "main_toolbar_div",
        Content = mainToolbar,
        ClickServerEventName = mastHeadModel.MainToolbarActionEventName
      };
      // Exactly one element is produced per masthead model, despite the streaming return type.
      yield return masthead;
    }

    /// <summary>
    /// Items are converted lazily and in source order. The type tests run in a fixed sequence and
    /// the first match wins, so an item whose type derives from two of the tested types is handled
    /// by the earlier branch.
    /// </summary>
    private async IAsyncEnumerable<ToolbarItemBaseClientModel> ConvertToolbarItems(
      IEnumerable<MastheadItemBase> sourceItems)
    {
      foreach (var mastheadItem in sourceItems)
      {
        var combobBoxButtonModel = mastheadItem as MastheadComboBoxButtonModel;
        if (combobBoxButtonModel != null)
        {
          // Drop-down buttons are the only converter-backed items that copy a CSS class from the
          // source item, here from Class.
          ToolbarItemDropDownButtonClientModel cltModel = new ToolbarItemDropDownButtonClientModel()
          {
            Options = await _cmbButtonConverter.Convert(combobBoxButtonModel),
            Location = GetClientLocation(combobBoxButtonModel.Location),
            Name = combobBoxButtonModel.CustomId,
            CssClass = combobBoxButtonModel.Class
          };

          yield return cltModel;
          continue;
        }

        var combobBoxModel = mastheadItem as MastheadComboBox;
        if (combobBoxModel != null)
        {
          // No CssClass is set for combo boxes, so they get the toolbar item's default.
          ToolbarItemDropDownClientModel cltModel = new ToolbarItemDropDownClientModel()
          {
            Options = await _cmbBoxConverter.ConvertAsync(combobBoxModel),
            Location = GetClientLocation(combobBoxModel.Location),
            Name = combobBoxModel.CustomId,
          };
          yield return cltModel;
          continue;
        }

        var profileImageModel = mastheadItem as MastheadProfileSwitcherModel;
        if (profileImageModel != null)
        {
          // The profile switcher becomes a select box whose options come from its own dedicated
          // converter.
          ToolbarItemProfileSwitcherSelectBoxClientModel cltModel = new ToolbarItemProfileSwitcherSelectBoxClientModel()
          {
            Options = await _profileSwithcerConverter.Convert(profileImageModel),
            Location = GetClientLocation(profileImageModel.Location),
            Name = profileImageModel.CustomId,
          };

          yield return cltModel;
          continue;
        }

        var autoComplete = mastheadItem as MastHeadTextInputAutoComplete;
        if (autoComplete != null)
        {
          // The search box options come from the auto-complete converter, keyed by CustomId like
          // the other converter-backed items.
          ToolbarItemAutoCompleteClientModel cltModel = new ToolbarItemAutoCompleteClientModel()
          {
            Options = await _autoCompleteConverter.ConvertAsync(autoComplete),
            Location = GetClientLocation(autoComplete.Location),
            Name = autoComplete.CustomId,
          };
          yield return cltModel;
          continue;
        }

        var menu = mastheadItem as MastheadMenuModel;
        if (menu != null)
        {
          MenuModel sourceMenu = menu.Menu;
          // The source menu's own caption, command, icon and children are copied into a single
          // menu item. The menu converter therefore receives a one-item menu whose root entry
          // stands for the whole original menu.
          MenuItemModel menuOneMenu = new MenuItemModel()
          {
            Caption = sourceMenu.Caption,
            Command = sourceMenu.Command,
            Id = sourceMenu.Id,
            CustomId = sourceMenu.CustomId,
            Items = sourceMenu.Items,
            Tooltip = sourceMenu.Tooltip,
            ImageRelPath = sourceMenu.ImageRelPath,
            Icon = sourceMenu.Icon
          };
          MenuModel oneMenu = new MenuModel()
          {
            Items = new List<MenuItemModel>()
          };
          oneMenu.Items.Add(menuOneMenu);
          // Menu items get a fixed CSS class and no Name, unlike the other converter-backed items.
          var converterResult = new ToolbarItemMenuClientModel()
          {
            CssClass = "main_toolbar_btn",
            Location = GetClientLocation(menu.Location)
          };

          // Options is assigned after construction because it needs an await.
          converterResult.Options = await _menuConverter.ConvertAsync(oneMenu);
          yield return converterResult;
          continue;
        }

        var notificationButtonModel = mastheadItem as MastheadNotificationButtonModel;
        if (notificationButtonModel != null)
        {
          // The base class is always applied. For example, with HasNewNoficiations true the result
          // is "alfa-masthead-notifications-button alfa-has-new-notifications"; with false it
          // stays the base class only.
          string notificationCss = "alfa-masthead-notifications-button";
          if (notificationButtonModel.HasNewNoficiations)
          {
            notificationCss = $"{notificationCss} {"alfa-has-new-notifications"}";
          }
          // The toolbar item name is fixed, so every notification button gets the same name
          // whatever its Id. The inner button's class attribute marks it as having an icon.
          ToolbarItemButtonClientModel cltModel = new ToolbarItemButtonClientModel()
          {
            Location = GetClientLocation(notificationButtonModel.Location),
            Name = "notification-button",
            CssClass = notificationCss,
            Options = new DxButtonClientModel()
            {
              Id = notificationButtonModel.Id,
              Icon = notificationButtonModel.Icon.IconSource,
              Text = notificationButtonModel.Caption,
              Type = "normal",
              Hint = notificationButtonModel.Hint,
              HoverStateEnabled = true,
                          ElementAttr = new Dictionary<string, string>()
              {
                    { "class", $"{"dx-button-has-icon"}" }
              }
            }
          };
          yield return cltModel;
          continue;
        }

        var favoutriteModel = mastheadItem as MastHeadFavouriteButtonModel;
        if (favoutriteModel != null)
        {
          // Built like the notification button, but the name is fixed to a different value and the
          // CSS class comes from SelectorClass, with no state-based class added.
          ToolbarItemButtonClientModel cltModel = new ToolbarItemButtonClientModel()
          {
            Location = GetClientLocation(favoutriteModel.Location),
            Name = "alfa-masthead-favourite-button",
            CssClass = favoutriteModel.SelectorClass,
            Options = new DxButtonClientModel()
            {
              Id = favoutriteModel.Id,
              Icon = favoutriteModel.Icon.IconSource,
              Text = favoutriteModel.Caption,
              Type = "normal",
              Hint = favoutriteModel.Hint,
              HoverStateEnabled = true,
              ElementAttr =  new Dictionary<string, string>(){
                {"class", $"{"dx-button-has-icon"}"} 
              }
            }
          };
          yield return cltModel;
          continue;
        }

        // Any unhandled subtype stops the enumeration here. Because Convert buffers the items
        // first, the whole masthead conversion fails rather than skipping the item.
        throw new InvalidOperationException(
          $"Unknown model element {mastheadItem.GetType().FullName}");
      }
    }

    /// <summary>
    /// Maps server locations to toolbar sides: "Right" becomes "after", "Left" becomes "before",
    /// and "Center" becomes "center". Matching is exact and case-sensitive, so "right", an empty
    /// string or null all fall to the default "before".
    /// </summary>
    private string GetClientLocation(string location)
    {
      switch (location)
      {
        case "Right":
          return "after";
        case "Left":
          return "before";
        case "Center":
          return "center";
        default:
          return "before";
      }
    }
  }
}
