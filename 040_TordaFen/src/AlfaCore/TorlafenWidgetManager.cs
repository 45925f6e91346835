/*
 * Builds and maintains the view definitions of widget reports, where a report's Url holds the name
 * of its source widget. SetWidgetViewDefinition first upgrades any legacy panel definition. It
 * then finds the Presentation/Widget root control and copies the named widget's controls into it,
 * sometimes inside a transparent wrapper panel. Finally it forces the control-data method and a
 * style override on the widget item types. ReplaceWidgetRefsInWidgetReports fills empty Urls from
 * the root control's XML, UpdateDependentReports follows widget renames, and both flag the reports
 * they alter through Changed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.ApplicationLog;
using QuanoLix.BusinessModel;
using AlfaServerBusinessLogic.Common;
using QuanoLix.Utilities;
using QuanoLix.Utilities.GuidUtils;
using QuanoLix.Utilities.StringUtils;

namespace AlfaCore
{
    public static class AlfaWidgetManager
    {
        /// <summary>
        /// These tag and attribute names are searched in the root control's XmlDef to find the
        /// source widget, either by name or by reference.
        /// </summary>
        public const string WidgetReportDefinitionTagName = "WidgetReportDef";
        public const string WidgetReportDefinitionSourceWidgetNameAttr = "SourceWidgetName";
        public const string WidgetReportDefinitionSourceWidgetRefAttr = "SourceWidgetRef";

        public const string WidgetReportRootControlType = "Presentation";
        public const string WidgetReportRootControlSubtype = "Widget";

        #region Root Definition Helpers
        /// <summary>
        /// Returns null for a null view or when no control matches both type and subtype; if
        /// several match, the first one wins.
        /// </summary>
        public static AlfaControlDef GetRootControlDef(AlfaViewDef viewDef)
        {
            return viewDef?.Controls.Cast<AlfaControlDef>().FirstOrDefault(
                ctrl => WidgetReportRootControlType.Equals(ctrl.Type) && WidgetReportRootControlSubtype.Equals(ctrl.SubType));
        }

        /// <summary>
        /// Adds the root control and the presentation object it points to through Source, both
        /// under fixed names, so calling this twice adds a second pair with the same names.
        /// </summary>
        public static AlfaControlDef AddPresentationObjectDef(AlfaViewDef aViewDef)
        {
            var control = new AlfaControlDef
            {
                Name = "WidgetPresentationControl",
                Type = WidgetReportRootControlType,
                SubType = WidgetReportRootControlSubtype,
                Dock = "Fill",
                RefreshOnSubmit = true,
                Source = "PO1"
            };
            control.Methods.Add(new AlfaMethod("OnGetControlData", "OnGetControlData"));
            aViewDef.Controls.Add(control);

            var po = new AlfaPresentationDef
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
            aViewDef.PresentationObjects.Add(po);

            return control;
        }
        #endregion
        #region Legacy Widget Definition Support
        /// <summary>Upgrades a legacy widget XML def to the latest format.</summary>
        /// <param name="aViewDef">View definition to upgrade the contained widget def.</param>
        /// <returns><c>true</c> if the legacy def was successfully upgraded, <c>false</c> otherwise.</returns>
        public static bool UpgradeLegacyWidgetDef(AlfaViewDef aViewDef)
        {
            var rootControl = GetRootControlDef(aViewDef);
            var legacyControl = aViewDef.Controls.Cast<AlfaControlDef>().FirstOrDefault(c =>
                c.Type == "Panel" && c.Name == "WidgetControl");
            // Worked cases: if a root exists and there is no legacy panel, the method returns
            // false and touches nothing. If there is neither a root nor a legacy panel, it creates
            // a root with an empty XmlDef and returns true. If a legacy panel exists, it is
            // removed and its XmlDef moves onto the root.
            if (rootControl != null && legacyControl == null) return false; // normal scenario: no action required

            aViewDef.Controls.Remove(legacyControl);
            if (rootControl == null)
                rootControl = AddPresentationObjectDef(aViewDef);
            else
                aViewDef.Controls.Adjoin(rootControl);

            rootControl.XmlDef = legacyControl?.XmlDef ?? string.Empty;
            return true;
        }

        public static string GetSourceWidgetName(AlfaReport aReport) => aReport.Url;
        #endregion
        #region Content Transformations
        /// <summary>
        /// Only controls of these types receive the forced settings from
        /// ApplyWidgetControlSettings.
        /// </summary>
        private static readonly string[] WidgetReportControlledViewItemTypes =
        {
            "Presentation",
            "WidgetText", "WidgetPicture"
        };

        public static void SetWidgetViewDefinition(AlfaReport aReport, AlfaViewDef aViewDef, AlfaModelSource aModelSource)
        {
            UpgradeLegacyWidgetDef(aViewDef);
            var rootControl = GetRootControlDef(aViewDef);
            // There is nothing to build without a root control whose XML holds a widget
            // definition.
            if (rootControl == null || rootControl.XmlDef.IsEmptyOrNull()) return;

            var widgetName = GetSourceWidgetName(aReport);
            // An empty Url with a widget name still present in the XML throws, asking for the
            // report to be re-saved; with no name in either place the method returns without
            // changes.
            if (widgetName.IsEmptyOrNull())
            {
                widgetName = rootControl.XmlDef.FindAttributeValue(WidgetReportDefinitionTagName, WidgetReportDefinitionSourceWidgetNameAttr);
                if (widgetName.IsEmptyOrNull()) return;
                throw new AlfaException(Tr.Translate("Please re-save the report definition via the report assistant."));
            }

            var widgetDef = aModelSource.ViewManager.GetWidgetDef(widgetName);
            if (widgetDef == null) return;

            // Existing children are discarded, so each call rebuilds the root's content from the
            // current widget.
            rootControl.Controls.Clear();
            var rootControlName = rootControl.Name;
            // A transparent panel sized like the widget wraps the content unless the widget holds
            // exactly one Panel. For example, two controls or a single non-Panel control get a
            // wrapper, while one Panel is copied straight under the root; zero controls gives no
            // wrapper and nothing copied.
            if (widgetDef.Controls.Count > 1 || widgetDef.Controls.Count == 1 && widgetDef.Controls[0].Type != "Panel")
            {
                var panel = new AlfaControlDef
                {
                    Type = "Panel",
                    Width = widgetDef.Width,
                    Height = widgetDef.Height,
                    BgColor = Color.Transparent
                };
                rootControl.Controls.Add(panel);
                rootControl = panel;
            }

            foreach (AlfaControlDef widgetControl in widgetDef.Controls)
            {
                var ctrlDef = new AlfaControlDef();
                // New definitions are filled through Set instead of adding the widget's own
                // control objects to the report view.
                ctrlDef.Set(widgetControl);
                rootControl.Controls.Add(ctrlDef);
            }

            // The walk starts at the root or at the wrapper panel, and the settings go only to
            // controls whose Type is in the controlled list.
            AlfaControlDef.ApplyRecursive(
                rootControl,
                ctrlDef => WidgetReportControlledViewItemTypes.Contains(ctrlDef.Type),
                ctrlDef => ApplyWidgetControlSettings(ctrlDef, rootControlName));
        }

        // Returns true if changes were applied.
        public static bool ReplaceWidgetRefsInWidgetReports(AlfaModelSource ms)
        {
            // Names are cached per reference, but failed lookups are not, so a missing widget is
            // looked up again for every report that refers to it.
            var nameCache = new Dictionary<AlfaReference, string>();
            var result = false;
            // Only widget reports that have a view but no Url are handled, so reports that are
            // already linked keep their Url.
            foreach (AlfaReport report in ms.ReportManager.Reports.Cast<AlfaReport>().Where(
                r => r.IsWidgetReport && r.ViewDef != null && r.Url.IsEmptyOrNull()))
            {
                var rootControl = GetRootControlDef(report.ViewDef);
                if (rootControl == null || rootControl.XmlDef == null || rootControl.XmlDef.IsEmptyOrNull()) continue;

                try
                {
                    var sourceWidgetRef = rootControl.XmlDef.FindAttributeValue(WidgetReportDefinitionTagName, WidgetReportDefinitionSourceWidgetRefAttr);
                    // The reference attribute takes precedence: when it is present, the name
                    // attribute is never read, even if the reference cannot be resolved.
                    if (!sourceWidgetRef.IsEmptyOrNull())
                    {
                        var srcRef = new AlfaReference(sourceWidgetRef);
                        if (!srcRef.IsEmpty)
                        {
                            if (!nameCache.TryGetValue(srcRef, out var name))
                            {
                                var widgetDef = ms.ViewManager.GetWidgetDef(srcRef);
                                if (widgetDef != null && !widgetDef.Name.IsEmptyOrNull())
                                {
                                    name = widgetDef.Name;
                                    nameCache.Add(srcRef, name);
                                }
                            }

                            if (!name.IsEmptyOrNull())
                            {
                                report.Url = name;
                                report.Changed = true;
                                result = true;
                            }
                        }
                    }
                    else
                    {
                        var widgetName = rootControl.XmlDef.FindAttributeValue(WidgetReportDefinitionTagName, WidgetReportDefinitionSourceWidgetNameAttr);
                        if (!widgetName.IsEmptyOrNull())
                        {
                            report.Url = widgetName;
                            report.Changed = true;
                            result = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one report is logged, and the loop goes on to the remaining
                    // reports.
                    LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex, false);
                }
            }

            return result;
        }

        public static void UpdateDependentReports(AlfaModelSource ms, string widgetOldName, string widgetNewName)
        {
            // Matching uses string.Equals, so it is ordinal and case-sensitive, and a null old
            // name matches reports whose Url is null.
            foreach (AlfaReport report in ms.ReportManager.Reports.Cast<AlfaReport>().Where(
                r => r.IsWidgetReport && string.Equals(r.Url, widgetOldName)))
            {
                report.Url = widgetNewName;
                report.Changed = true;
            }
        }

        private static void ApplyWidgetControlSettings(AlfaControlDef ctrlDef, string rootControlName)
        {
            // Replaces any existing methods with the single OnGetControlData handler, the same one
            // AddPresentationObjectDef gives the root control.
            ctrlDef.Methods = new AlfaMethodArray { new AlfaMethod("OnGetControlData", "OnGetControlData") };
            ctrlDef.OverrideStyle = true;
        }
        #endregion
    }
}
