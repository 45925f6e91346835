/*
 * Turns a life-cycle editor presentation model into one client model for the browser. Each phase,
 * including the active one, is mapped through ConvertPhase with the model's shared date format.
 * Captions are looked up by their English text as keys. The common view properties are applied
 * last, once the whole model has been built.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response.AlfaControlModels.LifeCycleEditor;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters;

public class LifeCycleEditorControlConverter : IPresentationModelToClientModelConverter<LifeCycleEditorModel>
{
  /// <summary>
  /// Used only by GetIconSrc, to resolve application-relative icon paths into URLs.
  /// </summary>
  private readonly IUrlHelper _urlHelper;

  public LifeCycleEditorControlConverter(IUrlHelper urlHelper)
  {
    _urlHelper = urlHelper;
  }

	/// <summary>
	/// Yields exactly one item. The async-enumerable shape matches the converter interface rather
	/// than any streaming need.
	/// </summary>
	public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(LifeCycleEditorModel lcModel)
  {
        var clientModel = new LifeCycleEditorClientModel
        {
            isRTL = lcModel.IsRtl,
            InvalidInputErrorMessage = lcModel.Captions["Invalid input."],
            InvalidStartDateErrorMessage = lcModel.Captions["Invalid start date."],
            InvalidEndDateErrorMessage = lcModel.Captions["Invalid end date."],
            YearsText = lcModel.Captions["Years"],
            MonthsText = lcModel.Captions["Months"],
            DaysText = lcModel.Captions["Days"],
            Phases = lcModel.Phases.Select(x => ConvertPhase(x, lcModel.DateFormat)).ToArray(),
            ActivePhase = lcModel.ActivePhase != null ? ConvertPhase(lcModel.ActivePhase, lcModel.DateFormat) : null,
            AlignButton = lcModel.ActivePhase == null ? null : new AlfaButtonControlClientModel()
            {
                ContainerId = lcModel.AlignButtonID,
                Options = new DxButtonClientModel()
                {
                    Disabled = true,
                    IsPrimary = false,
                    Text = lcModel.Captions["Align Active Period"],
                }
            }
        };
        // Runs after the initializer so the shared properties land on the finished client model.
        AlfaViewControlResponseCommonConverter.SetCommonProps(clientModel, lcModel);
        yield return clientModel;
  }

  /// <summary>
  /// Each phase gets three child controls, one switch and two date pickers, each bound to its own
  /// container ID. Both pickers share the editor-wide display format.
  /// </summary>
  private LifeCycleEditorPhaseClientModel ConvertPhase(ObjectPhaseModel objPhase, string dateFormat)
  {
    return new LifeCycleEditorPhaseClientModel()
    {
      PhaseID = objPhase.PhaseID,
      Color = objPhase.Color,
      Caption = objPhase.Name,
      Hint = objPhase.Hint,
      Position = objPhase.Position,
      DefLength = objPhase.Deflength,
      IsActivePeriodStart = objPhase.Activeperiodstart,
      IsActivePeriodEnd = objPhase.Activeperiodend,
      DurationId = objPhase.DurationID,
      ActiveCheckbox = new AlfaSwitchControlClientModel()
      {
        ContainerId = objPhase.ActiveCheckBoxID,
        Options = new DxSwitchClientModel()
        {
          Value = objPhase.Active,
          ElementAttr = new Dictionary<string, string>()
          {
            { "class", "phasechk" },
          },
        }
      },
      StartDate = new AlfaDatePickerControlClientModel()
      {
        ContainerId = objPhase.StartDatePickerID,
        Options = new DxDateBoxClientModel()
        {
          Value = objPhase.Start,
          DisplayFormat = dateFormat
        }
      },
      EndDate = new AlfaDatePickerControlClientModel()
      {
        ContainerId = objPhase.EndDatePickerID,
        Options = new DxDateBoxClientModel()
        {
          Value = objPhase.End,
          DisplayFormat = dateFormat
        }
      },
    };
  }

  /// <summary>
  /// Returns null for a null icon. A stock font icon's source is returned unchanged. Any other
  /// source is treated as a path under the app root, so "img/a.png" becomes
  /// _urlHelper.Content("~/img/a.png").
  /// </summary>
  private string GetIconSrc(MibeNor.Model.Response.IconModel icon)
  {
    if (icon != null)
      return icon.IconSourceType != MibeNor.Model.Response.IconModel.IconSourceTypes.StockFontIcon ? _urlHelper.Content("~/" + icon.IconSource) : icon.IconSource;

    return null;
  }
}
