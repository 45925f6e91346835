/*
 * Fills a workbench card widget's control with an adaptive card model built from a widget
 * definition and a card definition. GetCardData wraps the work so that, on failure, the control
 * gets an empty card model before the exception propagates. GetCardDataImpl validates the control
 * and widget, then collects one value per widget item into a name-keyed dictionary. Caption,
 * description, unit and an aggregated computed value come from the card definition. It then asks
 * the builder for the model and, when allowed, adds a drill-down link into the workbench.
 * Aggregate computes that value from the workbench's records, and GetCardUnit resolves the unit
 * text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Widgets;
using AlfaCore;
using AlfaCore.Adaptivecards;
using AlfaCore.DataWorkbench;
using AlfaCore.DataWorkbench.DataWorkbenchCard;
using AlfaCore.Infrastructure;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen;
using PrideRen.DataWorkbench;
using ITPlan.ObjectViews.IndicatorWidgetViews;
using Microsoft.Extensions.DependencyInjection;

namespace ITPlan.DataWorkbench;

internal class DataWorkbenchCardViewHandler
{
    #region Constructors

    /// <summary>
    /// Only the model source is kept; all lookups, queries and services go through it.
    /// </summary>
    internal DataWorkbenchCardViewHandler(IAlfaContext cntx)
    {
        _ms = cntx.ModelSource;
    }

    #endregion

    #region Package Internal

    internal void GetCardData(
        AlfaPresentationWidget anObject, 
        DataWorkbenchCardDef cardDefinition, 
        string         widgetName,
        AlfaDataWorkbench workbench
        )
    {
        try
        {
            GetCardDataImpl(anObject, cardDefinition, widgetName, workbench);
        }
        catch (Exception)
        {
            // A fresh Base36 id goes into the empty model, so each failure yields a distinct
            // placeholder card instead of leaving the previous model on the control.
            var invalidSubgraphId = Base36Utility.CreateBase36Guid();
            anObject.Control.UserData = new AdaptiveCardControlData(string.Empty, new Dictionary<string, string>(),
                                                                      new Dictionary<string, double>(),
                                                                      new Dictionary<string, int>(), false, null,
                                                                      invalidSubgraphId);
            // Rethrows with the original stack trace after the placeholder is set.
            throw;
        }
    }

    #endregion

    #region Privates

    private void GetCardDataImpl(
        AlfaPresentationWidget anObject, 
        DataWorkbenchCardDef cardDefinition, 
        string         widgetName,
        AlfaDataWorkbench workbench
        )
    {
        // Checks run in this order: control, widget name, widget definition, then card type. Each
        // failure throws a translated AlfaSolutionException.
        var control = anObject.Control;
        if (control == null)
        {
            throw new AlfaSolutionException(Tr.Translate(DataWorkbenchSemanricHandlerTexts.WIDGET_CONTROL_NULL));
        }
        if (string.IsNullOrEmpty(widgetName))
        {
            throw new AlfaSolutionException(Tr.Translate(DataWorkbenchSemanricHandlerTexts.WIDGET_NAME_MISSING));
        }
        var widgetDef = _ms.ViewManager.GetWidgetDef(widgetName);
        if (widgetDef == null)
        {
            throw new AlfaSolutionException(string.Format(Tr.Translate(DataWorkbenchSemanricHandlerTexts.WIDGET_NOT_FOUND), widgetName));
        }
        if (widgetDef.Type != AlfaWidget.Types.Card)
        {
            throw new AlfaSolutionException(Tr.Translate(DataWorkbenchSemanricHandlerTexts.INVALID_WIDGET_TYPE));
        }

        // Keyed by widget item name; Add throws if two items share a name.
        Dictionary<string, object> propertyValues = new Dictionary<string, object>();
        IRuntimePathManager runtimePathManager = _ms.ServiceProvider.GetRequiredService<IRuntimePathManager>();
        var builder = new AdaptiveCardModelBuildHelper(_ms.ServiceProvider.GetRequiredService<IUserSessionModelSourceAccessor>(), runtimePathManager );
        // The aggregate runs at most once, and only if some item asks for ComputedValue, so no
        // aggregate is computed for a card that never shows it.
        var lazyComputedValue =
            new Lazy<AlfaValue>(() => { return Aggregate(cardDefinition, workbench); });


        foreach (AlfaWidgetItem item in widgetDef.Items)
        {
            var name = item.Name;
            if (string.IsNullOrEmpty(name))
            {
                throw new AlfaSolutionException(Tr.Translate(DataWorkbenchSemanricHandlerTexts.ITEM_NAME_NOT_DEFINED));
            }
            AlfaWidgetItemMappingType type = item.MappingType;
            switch (type)
            {
                case AlfaWidgetItemMappingType.Attribute:
                {
                    if (item.Type == AlfaWidgetItemType.Common)
                    {
                        // An empty card caption falls back to the widget name; a null description
                        // becomes empty.
                        string effectiveCardCaption = !string.IsNullOrEmpty(cardDefinition.Caption)
                                                          ? cardDefinition.Caption
                                                          : widgetName;
                        string effectiveCardDescription = cardDefinition.Description ?? string.Empty;

                        string unit = GetCardUnit(cardDefinition.UseDefaultCurrencyAsMeasurementUnit, cardDefinition.Unit);
                        // Only these four property names are accepted for common attribute items;
                        // any other name throws.
                        var alfaValue = item.PropertyName switch
                        {
                            "Caption" => AlfaValue.MakeValue(effectiveCardCaption),
                            "Description" => AlfaValue.MakeValue(effectiveCardDescription),
                            "Unit" => AlfaValue.MakeValue(unit),
                            "ComputedValue" => lazyComputedValue.Value,
                            _ =>
                                throw new AlfaSolutionException(
                                    string.Format(
                                        Tr.Translate(DataWorkbenchSemanricHandlerTexts.INVALID_PROPERTY_NAME), item.PropertyName))
                        };
                        var value = builder.ConvertAlfaValueToAdaptiveCardCompatible(alfaValue, type);
                        propertyValues.Add(name, value);
                    }
                    else
                    {
                        builder.AddCommonItem(item, propertyValues);
                    }
                    break;
                }
                // Method and runtime items are resolved entirely by the builder.
                case AlfaWidgetItemMappingType.Method:
                case AlfaWidgetItemMappingType.Runtime:
                {
                    builder.AddCommonItem(item, propertyValues);
                    break;
                }
                case AlfaWidgetItemMappingType.TextOrValue:
                {
                    // The computed value of the card context class is not passed on as configured.
                    // A copy keeping the item's name and value, but carrying the card definition's
                    // UIItem and UIGroup, is handed to the builder instead.
                    if (item.Type == AlfaWidgetItemType.Common &&
                        item.ClassName == "CntxDataworkBenchCard" &&
                        item.PropertyName == "ComputedValue")
                    {
                        var overriddenItem = new AlfaWidgetItem()
                                      {
                                          Name = item.Name,
                                          Type = AlfaWidgetItemType.Common,
                                          MappingType = AlfaWidgetItemMappingType.TextOrValue,
                                          UIItem = cardDefinition.UIItem,
                                          UIGroup = cardDefinition.UIGroup,
                                          Value = item.Value
                                      };
                        builder.AddCommonItem(overriddenItem, propertyValues);
                    }
                    else
                    {
                        builder.AddCommonItem(item, propertyValues);
                    }
                    break;
                }
                default:
                    // Any other mapping type is rejected.
                    throw new
                        AlfaSolutionException(string.Format(Tr.Translate(DataWorkbenchSemanricHandlerTexts.MAPPING_TYPE_NOT_SUPPORTED),
                                                    type.ToString()));
            }
        }
        // Drill-down is offered only when the control's view is embedded in a hosting content area
        // and the workbench configuration is a card.
        bool drillDown = (control.View.HostingContentAreaItemType != AlfaView.HostingContentAreaItemTypes.NotEmbedded) &&
                         workbench.Cnfg.IsCard();
        AdaptiveCardControlData modelFromCombinedData = builder.BuildAdaptiveCardModel(widgetDef.Content,
                                                                                          propertyValues, drillDown, widgetDef.BackgroundColor );
        if (drillDown)
        {
            var dataWorkbenchDef = workbench.Def;
            // The link targets the workbench view name adjusted to its configuration and tagged
            // with the SwitchToDefaultView event, and it carries the current view's saved globals.
            var viewName = AlfaViewDef.AdjustViewNameToConfiguration(dataWorkbenchDef.Name, dataWorkbenchDef.ConfigName,
                                                                      true, AlfaDataWorkbench.EventType.SwitchToDefaultView.ToString());
            var globals = anObject.View.Application.SaveGlobals(anObject.View);
                var url = AlfaHtmlOperation.CreateViewNavigationLink(_ms, AlfaViewType.DataWorkbench, viewName,
                                                                            anObject.BaseReference, string.Empty,
                                                                            null, false, globals);
                modelFromCombinedData.DrillDownUrl = url;
            
        }
        control.UserData = modelFromCombinedData;
        var reference = control.PresentationObject;
        // The caption and caption bar each get a single non-breaking space, so the caption bar
        // stays on while showing no visible text.
        var captionString = new string('\u00A0', 1);
        reference.Caption = captionString;
        reference.CaptionBarString = captionString;
        reference.ObjectDef.HasCaptionBar = true;
    }

    /// <summary>
    /// With useDefaultCurrency, the unit is the image of the first Currency row whose IsDefault is
    /// 1, and unitRef is ignored; otherwise it is the image of unitRef. No default currency, or an
    /// empty reference, gives an empty string.
    /// </summary>
    private string GetCardUnit(bool useDefaultCurrency, AlfaReference unitRef)
    {
        if (useDefaultCurrency)
        {
            var sql = new AlfaSql(CURRENCY_CLASSNAME, string.Empty);
            sql.Where = "(AND IsDefault = 1)";
            AlfaDataSet currency = _ms.GetDataSet(sql);
            if (currency.Rows.Count > 0)
            {
                var reference = currency.Rows[0].Reference;
                return _ms.GetRefImage(reference).Image;
            }
            return string.Empty;
        }
        else
        {
            if (unitRef.IsEmpty)
            {
                return string.Empty;
            }
            return _ms.GetRefImage(unitRef).Image;
        }
    }

    private static AlfaValue Aggregate(DataWorkbenchCardDef cardDefinition, AlfaDataWorkbench workbench)
    {
        string attributeName = cardDefinition.PropertyNameForOperation;
        string colType = cardDefinition.ColumnTypeForOperation;
        // Count needs no column type. Without an attribute it counts the workbench's main
        // references; with one it asks GetRecordCount for that attribute, its column type and the
        // card's group filter.
        if (cardDefinition.Operation == DataWorkbenchCardDef.GroupingOperation.Count)
        {
            return AlfaValue.MakeValue(string.IsNullOrEmpty(attributeName)
                                     ? workbench.MainRefs.Count
                                     : workbench.GetRecordCount(attributeName, colType, cardDefinition.GroupFilter));
        }

        // Every other operation needs both an attribute and a column type.
        if (string.IsNullOrEmpty(attributeName) || string.IsNullOrEmpty(colType))
        {
            throw new
                AlfaSolutionException(string.Format(Tr.Translate(DataWorkbenchSemanricHandlerTexts.WIDGET_NOT_CONFIGURED_FOR_OPERATION),
                                               cardDefinition.Operation.ToString()));
        }
        switch (cardDefinition.Operation)
        {
            case DataWorkbenchCardDef.GroupingOperation.Average:
            {
                // LINQ Average, Max and Min over nullable doubles skip null entries and return
                // null when no value remains, which here yields an empty real value rather than
                // zero.
                var rawValue = workbench.GetNumericColumnValues(attributeName, colType).Average();
                if (rawValue == null)
                {
                    return new AlfaRealValue();
                }
                return AlfaValue.MakeValue(rawValue ?? 0);
            }
            case DataWorkbenchCardDef.GroupingOperation.Sum:
            {
                // Sum over nullable doubles skips nulls and gives 0 for an empty sequence.
                var rawValue = workbench.GetNumericColumnValues(attributeName, colType).Sum();
                if (rawValue == null)
                {
                    return new AlfaRealValue();
                }
                return AlfaValue.MakeValue(rawValue ?? 0);
            }
            case DataWorkbenchCardDef.GroupingOperation.Maximum:
            {
                var rawValue = workbench.GetNumericColumnValues(attributeName, colType).Max();
                if (rawValue == null)
                {
                    return new AlfaRealValue();
                }
                return AlfaValue.MakeValue(rawValue ?? 0);
            }
            case DataWorkbenchCardDef.GroupingOperation.Minimum:
            {
                var rawValue = workbench.GetNumericColumnValues(attributeName, colType).Min();
                if (rawValue == null)
                {
                    return new AlfaRealValue();
                }
                return AlfaValue.MakeValue(rawValue ?? 0);
            }
            case DataWorkbenchCardDef.GroupingOperation.Median:
            {
                // Null values are dropped and the rest are sorted ascending before the middle is
                // taken.
                double[] sortedList = workbench.GetNumericColumnValues(attributeName, colType)
                                               .Where(dv => dv.HasValue)
                                               .Select(dv => dv ?? 0)
                                               .OrderBy(v => v)
                                               .ToArray();
                var itemCount = sortedList.Length;
                if (itemCount == 0)
                {
                    return new AlfaRealValue();

                }
                // DivRem returns the quotient into rem and the remainder into mod. For 4 values
                // rem is 2 and mod is 0, so indexes 1 and 2 are averaged; for 5 values rem is 2
                // and mod is 1, so index 2 is returned.
                var (rem, mod) = Math.DivRem(itemCount, 2);
                return AlfaValue.MakeValue(mod == 0
                                       ? sortedList.Skip(rem - 1).Take(2).Average()
                                       : sortedList[(rem)]);

            }
            // Any operation without a branch above throws.
            default:
                throw new
                    AlfaSolutionException(string.Format(Tr.Translate(DataWorkbenchSemanricHandlerTexts.WORKBENCH_OPERATION_NOT_IMPLEMENTED),
                                                              cardDefinition.Operation.ToString()));
        }
    }

    #endregion

    #region Privates

    /// <summary>
    /// Class queried for the default currency in GetCardUnit.
    /// </summary>
    private const string CURRENCY_CLASSNAME = "Currency";
    private readonly AlfaModelSource _ms;

    private const string IS_DEFAULT_PROPERTY_NAME = "IsDefault";

    #endregion
}
