/*
 * Manages widget-based reports and adaptive-card widget content. A widget report's view holds a
 * root Presentation/Widget control: legacy views that use a "WidgetControl" panel are upgraded to
 * it, and at load time the source widget's controls are copied beneath it, inside a sized
 * transparent panel when the widget lacks a single container panel. Reports locate their source
 * widget by the name kept in the report's Url. ReplaceWidgetRefsInWidgetReports fills that name
 * from the reference or name attribute in the root control's XML, and UpdateDependentReports
 * rewrites it when a widget is renamed. The adaptive-card part does a shallow structural check of
 * card JSON and rebuilds a widget's items from the card's template variables, reusing existing
 * items by name.
 */
using QuanoLix;
using QuanoLix.Utilities;
using QuanoLix.Widgets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static QuanoLix.LogHelper;
namespace AlfaCore.Widget
{
    public static class AlfaWidgetManager
    {
        public const String WidgetReportDefinitionTagName = "WidgetReportDef";
        public const String WidgetReportDefinitionSourceWidgetNameAttr = "SourceWidgetName";
        public const String WidgetReportDefinitionSourceWidgetRefAttr = "SourceWidgetRef";

        public const String WidgetReportRootControlType = "Presentation";
        public const String WidgetReportRootControlSubtype = "Widget";

        /// <summary>
        /// Only controls of these types receive the event stub and style override in
        /// SetWidgetViewDefinition.
        /// </summary>
        private static readonly String[] WidgetReportControlledViewItemTypes = new String[]
        {
            "Presentation",
            "WidgetText",
            "WidgetPicture"
        };

        /// <summary>
        /// Searches only the view's top-level controls and returns the first one with both type
        /// Presentation and subtype Widget; it returns null for a null view or when nothing
        /// matches.
        /// </summary>
        public static AlfaControlDef GetRootControlDef(AlfaViewDef viewDef)
        {
            if (viewDef == null) return null;
            return viewDef.Controls.Cast<AlfaControlDef>().FirstOrDefault(ctrl => WidgetReportRootControlType.Equals(ctrl.Type) && WidgetReportRootControlSubtype.Equals(ctrl.SubType));
        }

        /// <summary>
        /// Adds the root control together with presentation object "PO1", which the control names
        /// in its Source. Every button except navigate is switched off. The control is returned so
        /// that callers can set its XmlDef.
        /// </summary>
        public static AlfaControlDef AddPresentationObjectDef(AlfaViewDef aViewDef)
        {
            AlfaControlDef presentationControlDef = new AlfaControlDef()
            {
                Name = "WidgetPresentationControl",
                Type = WidgetReportRootControlType,
                SubType = WidgetReportRootControlSubtype,
                Dock = "Fill",
                RefreshOnSubmit = true,
                Source = "PO1"
            };
            presentationControlDef.Methods.Add(new AlfaMethod("OnGetControlData", "OnGetControlData"));
            aViewDef.Controls.Add(presentationControlDef);

            AlfaPresentationDef presentationObjectDef = new AlfaPresentationDef()
            {
                Name = "PO1",
                HasActionButton = false,
                HasDeleteButton = false,
                HasEditButton = false,
                HasShowButton = false,
                HasExportButton = false,
                HasNavigateButton = true,
                HasToolBar = false,
                HasCaptionBar = false,
                HasZoomButton = false
            };
            aViewDef.PresentationObjects.Add(presentationObjectDef);

            return presentationControlDef;
        }

        /// <summary>
        /// Returns false without touching the view when a root control exists and no legacy panel
        /// does. Otherwise it removes the legacy panel if there is one, creates the root control
        /// when it is missing or passes the existing one to Adjoin, and returns true.
        /// </summary>
        public static bool UpgradeLegacyWidgetDef(AlfaViewDef aViewDef)
        {
            AlfaControlDef widgetCtrlDef = GetRootControlDef(aViewDef);
            AlfaControlDef legacyWidgetRootControl = aViewDef.Controls.Cast<AlfaControlDef>().FirstOrDefault(c => c.Type == "Panel" && c.Name == "WidgetControl");
            if (widgetCtrlDef != null && legacyWidgetRootControl == null)
            {
                // This widget needs no upgrade
                return false;
            }

            aViewDef.Controls.Remove(legacyWidgetRootControl);
            if (widgetCtrlDef == null)
            {
                widgetCtrlDef = AddPresentationObjectDef(aViewDef);
            }
            else
            {
                aViewDef.Controls.Adjoin(widgetCtrlDef);
            }

            // The legacy panel's XML moves to the root. If there was no panel the root gets an
            // empty XmlDef, so a view that had neither control ends up with a new root that
            // SetWidgetViewDefinition then stops at.
            widgetCtrlDef.XmlDef = legacyWidgetRootControl?.XmlDef ?? String.Empty;
            return true;
        }

        /// <summary>
        /// For widget reports the Url holds the source widget name;
        /// ReplaceWidgetRefsInWidgetReports and UpdateDependentReports are what write it.
        /// </summary>
        public static String GetSourceWidgetName(AlfaReport aReport)
        {
            return aReport.Url;
        }

        /// <summary>
        /// Runs the upgrade first, so the root control can be found in legacy views. It then
        /// replaces the root's children with copies of the source widget's controls and marks the
        /// widget item types.
        /// </summary>
        public static void SetWidgetViewDefinition(AlfaReport aReport, AlfaViewDef aViewDef, AlfaModelSource aModelSource)
        {
            UpgradeLegacyWidgetDef(aViewDef);
            AlfaControlDef widgetCtrlDef = GetRootControlDef(aViewDef);
            if (widgetCtrlDef == null || widgetCtrlDef.XmlDef.IsEmptyOrNull()) return;

            // First try to get source widget by name, since refs games may result in bad widget name in report
            String sourceWidgetName = GetSourceWidgetName(aReport);
            // With no name in the report: if the XML has no name either, the report is left as is;
            // if the XML does have a name, the user is told to re-save the report.
            if (sourceWidgetName.IsEmptyOrNull())
            {
                // Get name from the report def
                sourceWidgetName = XmlSerializableUtils.FindAttributeValue(widgetCtrlDef.XmlDef, WidgetReportDefinitionTagName, WidgetReportDefinitionSourceWidgetNameAttr);
                if (sourceWidgetName.IsEmptyOrNull()) return;
                throw new AlfaException(Tr.Translate("Please re-save the report definition via the report assistant."));
            }

            AlfaWidget aWidget = aModelSource.ViewManager.GetWidgetDef(sourceWidgetName);
            // An unknown widget, or one without a view, returns before anything is cleared, so the
            // root keeps its previous children.
            if (aWidget == null || aWidget.ViewDef == null) return;
            // Clearing first makes each call a rebuild rather than an append.
            widgetCtrlDef.Controls.Clear();
            // Read before widgetCtrlDef may be switched to the wrapper panel below.
            String rootControlName = widgetCtrlDef.Name;
            // && binds tighter than ||. For example, two labels get wrapped in a panel sized like
            // the widget view, a single Panel is copied directly, and zero controls leave the root
            // empty.
            if (aWidget.ViewDef.Controls.Count > 1 || aWidget.ViewDef.Controls.Count == 1 && aWidget.ViewDef.Controls[0].Type != "Panel")
            {
                // Widget view def does not have a container panel so we should create one.
                AlfaControlDef panelForWidget = new AlfaControlDef()
                {
                    Type = "Panel",
                    Width = aWidget.ViewDef.Width,
                    Height = aWidget.ViewDef.Height,
                    BgColor = Color.Transparent
                };

                widgetCtrlDef.Controls.Add(panelForWidget);
                widgetCtrlDef = panelForWidget;
            }

            foreach (AlfaControlDef child in aWidget.ViewDef.Controls)
            {
                // Each child is added as a new AlfaControlDef filled through Set, not as the
                // widget's own object.
                AlfaControlDef aCtrl = new AlfaControlDef();
                aCtrl.Set(child);
                widgetCtrlDef.Controls.Add(aCtrl);
            }

            // Starts from the wrapper panel when one was made, otherwise from the root control.
            AlfaControlDef.ApplyRecursive(widgetCtrlDef, ctrlDef => WidgetReportControlledViewItemTypes.Contains(ctrlDef.Type), ctrlDef => ApplyWidgetControlSettings(ctrlDef, rootControlName));
        }

        /// <summary>
        /// Only widget reports that have a view and an empty Url are considered. The reference
        /// attribute is used when present, and the name attribute only when there is no reference
        /// attribute. Returns true if any report's Url was set, and such reports are flagged
        /// Changed.
        /// </summary>
        public static bool ReplaceWidgetRefsInWidgetReports(AlfaModelSource ms)
        {
            Dictionary<AlfaReference, String> nameByRefMap = new Dictionary<AlfaReference, String>();
            bool hasChange = false;
            foreach (AlfaReport aReport in ms.ReportManager.Reports.Cast<AlfaReport>().Where(r => r.IsWidgetReport && r.ViewDef != null && r.Url.IsEmptyOrNull()))
            {
                AlfaControlDef widgetCtrlDef = GetRootControlDef(aReport.ViewDef);
                // Reports without a root control or without XML are skipped.
                if (widgetCtrlDef?.XmlDef == null || widgetCtrlDef.XmlDef.IsEmptyOrNull()) continue;
                try
                {
                    String widgetRef = XmlSerializableUtils.FindAttributeValue(widgetCtrlDef.XmlDef, WidgetReportDefinitionTagName, WidgetReportDefinitionSourceWidgetRefAttr);
                    if (!widgetRef.IsEmptyOrNull())
                    {
                        AlfaReference widget = new AlfaReference(widgetRef);
                        if (widget.IsEmpty) continue;
                        String aWidgetName;
                        // Successful lookups are cached, so each widget is fetched once; failed
                        // lookups are not cached and are tried again for each report.
                        if (!nameByRefMap.TryGetValue(widget, out aWidgetName))
                        {
                            var aWidget = ms.ViewManager.GetWidgetDef(widget);
                            if (aWidget != null && !aWidget.Name.IsEmptyOrNull())
                            {
                                aWidgetName = aWidget.Name;
                                nameByRefMap.Add(widget, aWidget.Name);
                            }
                        }

                        // Still null when the lookup failed, in which case the report is left
                        // unchanged.
                        if (!aWidgetName.IsEmptyOrNull())
                        {
                            aReport.Url = aWidgetName;
                            aReport.Changed = true;
                            hasChange = true;
                        }
                    }
                    else
                    {
                        String aWidgetName = XmlSerializableUtils.FindAttributeValue(widgetCtrlDef.XmlDef, WidgetReportDefinitionTagName, WidgetReportDefinitionSourceWidgetNameAttr);
                        if (!aWidgetName.IsEmptyOrNull())
                        {
                            aReport.Url = aWidgetName;
                            aReport.Changed = true;
                            hasChange = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure affects only the current report: it is logged at debug level and
                    // the loop moves on.
                    LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
                }
            }
            return hasChange;
        }

        /// <summary>
        /// Matches the Url by exact, case-sensitive comparison; a null old name matches reports
        /// whose Url is null.
        /// </summary>
        public static void UpdateDependentReports(AlfaModelSource ms, String widgetOldName, String widgetNewName)
        {
            foreach (AlfaReport aReport in ms.ReportManager.Reports.Cast<AlfaReport>().Where(r => r.IsWidgetReport && String.Equals(r.Url, widgetOldName)))
            {
                aReport.Url = widgetNewName;
                aReport.Changed = true;
            }
        }

        /// <summary>
        /// Replaces any existing method list with just the single OnGetControlData stub.
        /// </summary>
        private static void ApplyWidgetControlSettings(AlfaControlDef ctrlDef, String rootControlName)
        {
            // Add dynamic event stub so events will be correctly handled
            ctrlDef.Methods = new AlfaMethodArray {new AlfaMethod("OnGetControlData", "OnGetControlData")};
            ctrlDef.OverrideStyle = true;
        }

        /// <summary>
        /// Throws when a mapped property has child properties, which limits mapping to one level
        /// below each card variable.
        /// </summary>
        private static void ValidateMappedProperty(Adaptivecards.PropertiesSchema propToValidate)
        {
            // Restrict one level mapping only for now, since otherwise it will complicate the mapping substantially.
            if (propToValidate.ChildProperties.Any())
                throw new AlfaCoreException(Tr.Translate("Ony first level properties are supported in adaptive cards Briritor mapping."));
        }

        /// <summary>
        /// Mapped properties are always assigned, even an empty list. Only when at least one exists
        /// is the item turned into a class-based multi-value item with fixed property and class
        /// names and cleared icon, UI and value fields; otherwise its other settings stay as they
        /// were.
        /// </summary>
        private static void SetupGroupWidgetItem(AlfaWidgetItem item, List<AlfaWidgetItemMappedProperty> mps)
        {
            item.MappedProperties = mps;
            if (!mps.Any()) return;

            item.Type = AlfaWidgetItemType.MultiValueItem;
            item.MappingType = AlfaWidgetItemMappingType.Class_Based;
            item.IconName = String.Empty;
            item.IconType = AlfaIconType.Stream;
            item.PropertyName = "Indicators";
            item.UIGroup = String.Empty;
            item.UIItem = String.Empty;
            item.Value = String.Empty;
            item.ClassName = "EvaluationType";
            item.ContainerObjectMarkupRange = default;
        }

        /// <summary>
        /// Text that cannot be parsed as a JSON object is wrapped in the validation exception. The
        /// rest checks only structure: type must be the string "AdaptiveCard", $schema a non-empty
        /// string, version any string, and body an array.
        /// </summary>
        public static void ValidateAdaptiveCardContent(String content)
        {
            JObject adaptiveCardContentJson;

            try
            {
                adaptiveCardContentJson = JsonConvert.DeserializeObject<JObject>(content);
            }
            catch (Exception e)
            {
                throw new Exceptions.AlfaWidgetContentValidationException(e, Tr.Translate("The adaptive card content is not a valid JSON."));
            }

            bool seemsLikeValid = false;
            try
            {
                // Each failed check returns early, but the finally block then throws, so the
                // method returns normally only when every check passes. An exception raised inside
                // the try is likewise replaced by the validation exception.
                if (!adaptiveCardContentJson.TryGetValue("type", out var aTypeToken)) return;
                if (aTypeToken.Type != JTokenType.String) return;
                if ((String)aTypeToken != "AdaptiveCard") return;

                if (!adaptiveCardContentJson.TryGetValue("$schema", out var aSchemaToken)) return;
                if (aSchemaToken.Type != JTokenType.String) return;
                if (String.IsNullOrEmpty((String)aSchemaToken)) return;

                if (!adaptiveCardContentJson.TryGetValue("version", out var aVersionToken)) return;
                if (aVersionToken.Type != JTokenType.String) return;

                if (!adaptiveCardContentJson.TryGetValue("body", out var aBodyToken)) return;
                if (aBodyToken.Type != JTokenType.Array) return;

                seemsLikeValid = true;
            }
            finally
            {
                if (!seemsLikeValid)
                    throw new Exceptions.AlfaWidgetContentValidationException(Tr.Translate("The adaptive card content is not valid."));
            }
        }

        /// <summary>
        /// Rebuilds the item list from the card's template variables, in the order the finder
        /// returns them. Items whose name no longer appears are dropped, items that are still
        /// present are kept with their settings, and unknown names become new items. Mapped
        /// properties under each variable are reused by name or created.
        /// </summary>
        public static void RescanCardVariables(AlfaWidget aWidget)
        {
            AlfaWidgetItemArray items = aWidget.Items;
            List<AlfaWidgetItem> oldItems = new List<AlfaWidgetItem>(items);
            items.Clear();

            Adaptivecards.PropertiesSchema variables = Adaptivecards.AdaptivecardsTemplateVariablesFinder.FindAllVariables(aWidget.Content);
            foreach (KeyValuePair<String, Adaptivecards.PropertiesSchema> kvp in variables.ChildProperties)
            {
                String name = kvp.Key;
                Adaptivecards.PropertiesSchema varSchema = kvp.Value;
                // Matched by name; if the old list holds duplicate names, only the first is
                // reused.
                AlfaWidgetItem? hasItem = oldItems.FirstOrDefault(itm => itm.Name == name);
                if (hasItem != null)
                {
                    // Existing item, adjust and keep
                    hasItem.ContainerObjectMarkupRange = varSchema.ContainerObjectMarkupRange;
                    items.Add(hasItem);

                    List<AlfaWidgetItemMappedProperty> mps = new List<AlfaWidgetItemMappedProperty>();
                    foreach (KeyValuePair<String, Adaptivecards.PropertiesSchema> mpSchemaKvp in varSchema.ChildProperties)
                    {
                        Adaptivecards.PropertiesSchema mpSchema = mpSchemaKvp.Value;
                        ValidateMappedProperty(mpSchema);

                        String mpName = mpSchemaKvp.Key;
                        // An existing mapped property keeps its settings and gets only its markup
                        // range updated; a new name gets a fresh property.
                        var existingMp = hasItem.MappedProperties.FirstOrDefault(p => p.Name == mpName) ?? new AlfaWidgetItemMappedProperty { Name = mpName };
                        existingMp.ContainerObjectMarkupRange = mpSchema.ContainerObjectMarkupRange;
                        mps.Add(existingMp);
                    }

                    SetupGroupWidgetItem(hasItem, mps);
                }
                else
                {
                    // New item, just add
                    hasItem = new AlfaWidgetItem
                    {
                        Name = name,
                        ContainerObjectMarkupRange = varSchema.ContainerObjectMarkupRange
                    };

                    items.Add(hasItem);

                    List<AlfaWidgetItemMappedProperty> mps = new List<AlfaWidgetItemMappedProperty>();
                    foreach (KeyValuePair<String, Adaptivecards.PropertiesSchema> mpSchemaKvp in varSchema.ChildProperties)
                    {
                        Adaptivecards.PropertiesSchema mpSchema = mpSchemaKvp.Value;
                        ValidateMappedProperty(mpSchema);

                        AlfaWidgetItemMappedProperty existingMp = new AlfaWidgetItemMappedProperty
                        {
                            Name = mpSchemaKvp.Key,
                            ContainerObjectMarkupRange = mpSchema.ContainerObjectMarkupRange
                        };
                        mps.Add(existingMp);
                    }

                    SetupGroupWidgetItem(hasItem, mps);
                }
            }
        }
    }

    /// <summary>
    /// Adds no members to AlfaControlDef.
    /// </summary>
    public class WidgetControlDef : AlfaControlDef { }
}
