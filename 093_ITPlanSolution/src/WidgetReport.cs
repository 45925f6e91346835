/*
 * View handler that renders a widget report. It reads a WidgetReportDef from the XML of the root
 * control in the report's view definition and fills text and picture controls from query results.
 * OnEnterView calls Init, which upgrades legacy definitions, applies report-level size and style
 * to the presentation control, builds fieldDefHash keyed by control name and marks query-bound
 * controls to refresh on submit; control styles are then adjusted recursively. OnGetControlData
 * fills each control from the first row of its query and sets drill-down reference and tooltip
 * from optional columns. reportDef and fieldDefHash are set in Init, so OnGetControlData relies on
 * OnEnterView having run first.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using AlfaCore;
using PrideRen;
using System.Linq;
using System.Drawing;
using QuanoLix.Widgets;
using QuanoLix.Utilities;
using ZendeLin;
using ITPlanSolution.Helpers;





namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class WidgetReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
    {
        /// <summary>
        /// Field definitions keyed by FieldControlName, built at the end of Init. Duplicates by
        /// name collapse to the first occurrence through FieldEqualityComparerByName, so
        /// ToDictionary sees unique keys. The field is null until Init runs.
        /// </summary>
        private Dictionary<string, WidgetReportDef.WidgetFieldDef> fieldDefHash;
        /// <summary>
        /// Result of UpgradeLegacyWidgetDef in Init; when true, picture controls get the legacy
        /// default-style cleanup instead of their stored field style.
        /// </summary>
        private bool _legacyReport;

        #region Code to Populate ReportDefForm
        /// <summary>
        /// View definition for legacy Report Definition screen
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="aReport"></param>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport) {
            // Builds a report view with every button, toolbar and caption bar turned off, wires
            // its OnEnterView method, and registers a presentation object whose XmlDef is a
            // serialized empty WidgetReportDef. Both the def object and its XML form are then
            // stored on the report.
            AlfaViewDef aViewDef = new AlfaViewDef {
                HasCancelButton = false,
                HasOKButton = false,
                HasObjectCaption = false,
                HasActionButton = false,
                HasCaptionBar = false,
                HasDeleteButton = false,
                HasToolBar = false,
                HasDetachButton = false,
                HasEditButton = false,
                HasExportButton = false,
                HasNavigateButton = false,
                HasShowButton = false,
                HasZoomButton = false,
                CanCreateBookmark = false,
                CanCreateExpressView = false,
                IsConfigurable = false,
                Caption = string.Empty,
                Width = 50,
                Height = 50,
                Type = AlfaViewDef.Types.GraphicView,
                DesignType = AlfaViewDef.DesignTypes.ReportView,
                Name = "Widget_View",
                ObjectViewMode = ObjectViewMode.Maximized,
                AssemblyClass = typeof(WidgetReport).FullName,
                AssemblyName = typeof(WidgetReport).Assembly.GetName().Name,
                Accessibility = AlfaAccessibility.Visible,
                SaveContext = true
            };
            aViewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

            AlfaCore.Widget.AlfaWidgetManager.AddPresentationObjectDef(aViewDef).XmlDef =
                XmlSerializableUtils.WriteXml(new WidgetReportDef());

            aReport.ViewDef = aViewDef;
            aReport.View = XmlSerializableUtils.WriteXml(aViewDef);
        }
        #endregion

        /// <summary>
        /// Starts as an empty definition so that later code has a non-null reportDef even when the
        /// root control carries no XmlDef.
        /// </summary>
        private WidgetReportDef reportDef = new WidgetReportDef();

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView) {
            // Init must run before the control loop because InitControl reads fieldDefHash, which
            // Init builds.
            base.OnEnterView(aView);
            Init(aView);

            // Only top-level controls are listed here; InitControl recurses into nested controls.
            foreach (AlfaControl alfaControl in ((AlfaView)aView).Controls.OfType<AlfaControl>()) {
                InitControl(alfaControl);
            }
        }

        /// <summary>
        /// Adjusts control default style
        /// </summary>
        /// <param name="alfaControl"></param>
        private void InitControl(AlfaControl alfaControl) {
            // Text and static-text controls take the stored style only when the field definition
            // marks it as customized; otherwise they keep the style from the view.
            if ("WidgetText".Equals(alfaControl.Type) || "StaticText".Equals(alfaControl.Type)) {
                if (fieldDefHash.TryGetValue(alfaControl.Name, out var fieldDef) && fieldDef.StyleCustomized) {
                    alfaControl.Style.Set(fieldDef.FieldStyle, false);
                }
            }
            else if ("WidgetPicture".Equals(alfaControl.Type)) {
                // For legacy reports the stored picture style is ignored and only the old default
                // look is cleared.
                if (_legacyReport) {
                    SetLegacyPictureDefaultStyle(alfaControl.Style);
                }
                else if (fieldDefHash.TryGetValue(alfaControl.Name, out var fieldDef)) {
                    alfaControl.Style.Set(fieldDef.FieldStyle, false);
                }
            }

            // Recurses so that controls nested at any depth get the same treatment.
            if (alfaControl.Controls != null) {
                foreach (var subControl in alfaControl.Controls.OfType<AlfaControl>()) {
                    InitControl(subControl);
                }
            }
        }
        /// <summary>
        /// Only the exact legacy default look is replaced: a WhiteSmoke background with solid black
        /// borders on all four sides becomes transparent with no borders. Any other combination is
        /// left untouched.
        /// </summary>
        private static void SetLegacyPictureDefaultStyle(AlfaControlStyle aStyle) {
            if (aStyle.BgColor == Color.WhiteSmoke &&
                    IsLegacyPictureBorder(aStyle.BorderLeft) &&
                    IsLegacyPictureBorder(aStyle.BorderRight) &&
                    IsLegacyPictureBorder(aStyle.BorderTop) &&
                    IsLegacyPictureBorder(aStyle.BorderBottom)) {
                aStyle.BgColor = Color.Transparent;
                aStyle.SetAllBorders(AlfaBorders.NOBORDER, Color.Black);
            }
        }
        private static bool IsLegacyPictureBorder(AlfaBorderStyle aBorderStyle) {
            return aBorderStyle.Border == AlfaBorders.SOLID
                && aBorderStyle.Color == Color.Black;
        }

        private void Init(IAlfaView aView) {
            // Upgrades the view definition in place and remembers whether it was a legacy one.
            _legacyReport = AlfaCore.Widget.AlfaWidgetManager.UpgradeLegacyWidgetDef(wj.ViewDef);

            var rootControlDef = AlfaCore.Widget.AlfaWidgetManager.GetRootControlDef(wj.ViewDef);
            if (rootControlDef == null) {
                // Without a root control the report cannot be rendered, so entering the view fails
                // with a translated message.
                throw new AlfaSolutionException(SolTr.Translate("Please re-save report definition with Briritor Report Assistant."));
            }

            // When XmlDef is null, reportDef keeps its earlier value, initially an empty
            // definition.
            if (rootControlDef.XmlDef != null) {
                reportDef = new WidgetReportDef();
                reportDef.ReadXml(rootControlDef.XmlDef);

                // Make sure 'Page Object' is enabled for View-by-Default widgets with webconnector
                if (aView is AlfaView view) {
                    // Picks the first top-level control of type Presentation with subtype Widget;
                    // all size and style overrides below apply only when one exists.
                    var presentationCtrl = view.Controls.Cast<AlfaControl>().FirstOrDefault(c =>
                        c.Type == "Presentation" && c.SubType == "Widget");
                    if (presentationCtrl != null) {
                        // Only definitions with an empty WidgetDefVersion get the navigate button,
                        // and only when the control names a source presentation object that can be
                        // found.
                        if (string.IsNullOrEmpty(reportDef.WidgetDefVersion) && presentationCtrl.Source.HasContent()) {
                            var presentationDef = view.ViewDef.GetPresentationObject(presentationCtrl.Source);
                            if (presentationDef != null)
                                presentationDef.HasNavigateButton = true;
                        }

                        // first override with report-level dimensions if they are given
                        if (reportDef.Width > 0) {
                            // The chained assignment keeps the presentation control and the root
                            // control def the same size; zero or negative report values leave both
                            // unchanged.
                            presentationCtrl.Width = rootControlDef.Width = reportDef.Width;
                        }

                        if (reportDef.Height > 0) {
                            presentationCtrl.Height = rootControlDef.Height = reportDef.Height;
                        }

                        // next override with report-level style if it exists
                        var cStyle = presentationCtrl.Style;
                        // Merges the report-level style into the control's style before checking
                        // the background.
                        cStyle.Set(reportDef.Style, false);

                        // check if any style properties are missing; right now we're just checking BgColor here
                        if (cStyle.BgColor == System.Drawing.Color.Empty || cStyle.BgColor == System.Drawing.Color.Transparent) {
                            // try to use the widget view background color first
                            var widgetView = view.ViewDef;
                            // The view's own background color takes priority over the source
                            // widget's.
                            if (widgetView.BColorDefined) {
                                cStyle.BgColor = widgetView.BColor;
                            }
                            else {
                                // next try to use the source widget background color
                                string sourceWidgetName = AlfaCore.Widget.AlfaWidgetManager.GetSourceWidgetName(this.wj);
                                // If there is no source widget name, no widget definition, or no
                                // defined color on it, the background stays empty or transparent.
                                if (sourceWidgetName.HasContent()) {
                                    AlfaWidget sourceWidget = Cntx.ModelSource.ViewManager.GetWidgetDef(sourceWidgetName);
                                    if (sourceWidget != null)
                                        if (sourceWidget.ViewDef != null)
                                            if (sourceWidget.ViewDef.BColorDefined) {
                                                cStyle.BgColor = sourceWidget.ViewDef.BColor;
                                            }
                                }
                            }
                        }
                    }

                }

            }

            // widget def is updated already, let's just make a hash out of it
            fieldDefHash = reportDef.FieldDefs
                .Distinct(new FieldEqualityComparerByName())
                .ToDictionary(f => f.FieldControlName, f => f);

            // Runs after fieldDefHash is built because it reads it; if the view is not an
            // AlfaView, the cast yields null and the method returns at once.
            SetDynamicControlsRefreshOnSubmit(aView as AlfaView);
        }
        private void SetDynamicControlsRefreshOnSubmit(AlfaView aView) {
            if (aView == null) return;

            foreach (var ctrl in aView
                    .TraverseControls()
                    .Where(c => c.Type == "WidgetText" || c.Type == "WidgetPicture")) {
                // A text control refreshes on submit only when it has a non-static field
                // definition with a query; a picture control only when a picture query with the
                // same name has query text.
                if (ctrl.Type == "WidgetText") {
                    if (fieldDefHash.TryGetValue(ctrl.Name, out var fieldDef) && !fieldDef.IsStatic
                            && fieldDef.Query.HasContent()) {
                        ctrl.ControlDef.RefreshOnSubmit = true;
                    }
                }
                else {
                    var qry = reportDef.PictureQueries.FirstOrDefault(qry => string.Equals(ctrl.Name, qry.Name));
                    if (qry != null && qry.Query.HasContent()) {
                        ctrl.ControlDef.RefreshOnSubmit = true;
                    }
                }
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl) {
            // When the selector yields a base artifact that differs from artifactRef, it replaces
            // artifactRef and is written into the view context, so the queries run below use the
            // new artifact.
            var baseArtifact = GetBaseArtifactFromSelector(aView);
            if (baseArtifact != null && !baseArtifact.Equals(artifactRef)) {
                artifactRef = baseArtifact;
                aView.PutCntxValue(AlfaReport.BASEARTIFACTSELECTOR, new AlfaRefValue(baseArtifact));
            }

            var alfaControl = (AlfaControl)aCtrl;
            switch (alfaControl.Type) {
                case "WidgetText":
                    // Text controls without a field definition keep whatever data they already
                    // had.
                    if (fieldDefHash.TryGetValue(alfaControl.Name, out var fieldDef)) {
                        if (fieldDef.IsStatic) {
                            // Static text is translated and shown directly, and a null text shows
                            // as empty; no query is run.
                            alfaControl.Data = Tr.TranslateMM(fieldDef.StaticTextContent ?? string.Empty);
                            break;
                        }
                        // A non-static field without a query is shown as empty text.
                        if (string.IsNullOrEmpty(fieldDef.Query)) {
                            alfaControl.Data = string.Empty;
                            break;
                        }
                        SetTextControlDataFromDataset(alfaControl, aView as AlfaView, fieldDef);
                    }
                    break;

                case "WidgetPicture":
                    // A picture control is matched to the first picture query whose name equals
                    // the control name exactly; without a match, the control is left as it is.
                    var queryDef = reportDef.PictureQueries
                        .FirstOrDefault(q => string.Equals(aCtrl.Name, q.Name));
                    if (queryDef != null) {
                        SetPictureControlDataFromDataset(aCtrl as AlfaControl, aView as AlfaView, queryDef);
                    }
                    break;
            }
        }

        private void SetTextControlDataFromDataset(AlfaControl aCtrl, AlfaView aView, WidgetReportDef.WidgetFieldDef fieldDef) {
            // A value counts as a reference if it is one, or if it is a string that parses to a
            // non-empty AlfaReference; such values are skipped when choosing the displayed column.
            bool isRefValue(AlfaValue aValue) {
                if (aValue.IsReference())
                    return true;
                if (aValue.Type != AlfaValueType.String)
                    return false;
                return !AlfaReference.Empty.Equals(new AlfaReference(aValue.ToString()));
            }

            // Only row 0 of the result is used by everything below.
            var ds = SqlReportHelper.GetReportDataSet(wj, aView, fieldDef.Query, false, artifactRef, AlfaReference.Empty, Cntx, true);
            // No rows clears the text; font, color, drill-down and tooltip are then left
            // unchanged.
            if (AlfaDataSet.IsNullOrEmpty(ds)) {
                aCtrl.Data = string.Empty;
                return;
            }

            // take the data from the *content* column
            var dataColName = reportDef.GetColumnName("A_VALUE");
            // A mapped value column present in the result is used directly; otherwise the columns
            // are searched from the last one backwards.
            if (!string.IsNullOrEmpty(dataColName) && ds.Columns.Contains(dataColName)) {
                aCtrl.Data = Tr.TranslateMM(fieldDef.GetFormattedValue(ds.GetValue(0, dataColName)));
            }
            else {
                // iterate at reverse, so as to skip the Ref columns if there are more than one of string or integer type
                AlfaDataSetRow dsr = ds[0];
                // Example: for columns [Ref, Name, Count], Count is tried first and shown if it is
                // not a reference. If every column holds a reference, Data stays unchanged.
                for (int i = ds.Columns.Count - 1; i >= 0; i--) {
                    var val = dsr[i];
                    if (isRefValue(val))
                        continue;
                    aCtrl.Data = Tr.TranslateMM(fieldDef.GetFormattedValue(val));
                    break;
                }
            }

            // font size
            var fontSizeColName = reportDef.GetColumnName("A_FONTSIZE");
            if (!string.IsNullOrEmpty(fontSizeColName) && ds.Columns.Contains(fontSizeColName)) {
                // Only a positive size is applied; zero or a negative value keeps the current font
                // size.
                var fs = ds.GetInt(0, fontSizeColName);
                if (fs > 0) {
                    aCtrl.Style.Font.Size = fs;
                }
            }

            // font color
            var fontColorColName = reportDef.GetColumnName("A_FONTCOLOR");
            if (!string.IsNullOrEmpty(fontColorColName) && ds.Columns.Contains(fontColorColName)) {
                var fc = ds.GetString(0, fontColorColName, false);
                // A color string that cannot be parsed is ignored, and the current font color
                // stays.
                try {
                    aCtrl.Style.Font.Color = AlfaColorTranslator.FromHtml(fc);
                } catch (Exception) {
                }
            }

            // drill-down/reference image
            SetControlDrillDownProperties(aCtrl, ds);
        }
	    /// <summary>
	    /// Nothing happens without a query or without rows, so drill-down and tooltip are set only
	    /// when the query returns data.
	    /// </summary>
	    private void SetPictureControlDataFromDataset(AlfaControl aCtrl, AlfaView aView, ReportQueryDef queryDef) {
            if (queryDef == null || string.IsNullOrEmpty(queryDef.Query)) return;

            var ds = SqlReportHelper.GetReportDataSet(wj, aView, queryDef.Query, false, artifactRef, AlfaReference.Empty, Cntx, true);
            if (AlfaDataSet.IsNullOrEmpty(ds)) return;

		    var pictureColName = reportDef.GetColumnName("A_PICTURE");
            if (!string.IsNullOrEmpty(pictureColName) && ds.Columns.Contains(pictureColName)) {
			    // The icon name comes from the mapped picture column of the first row; an empty
			    // value leaves the picture unchanged.
			    var pictureName = ds.GetString(0, pictureColName);
		        if (!string.IsNullOrEmpty(pictureName)) {
				    SetWidgetPictureDefFromString(aCtrl, pictureName);
                }
		    }

            // drill-down/reference image
            SetControlDrillDownProperties(aCtrl, ds);
		}

        /// <summary>
        /// Whitespace-only input leaves the picture definition unchanged.
        /// </summary>
        private void SetWidgetPictureDefFromString(AlfaControl aCtrl, string aNameString) {
            if (string.IsNullOrWhiteSpace(aNameString)) return;
			
			WidgetPictureDef wpd = aCtrl.ControlDef.WidgetPictureDef;
			
			AlfaIconType resultIconType = wpd.IconType;
			string resultIconName = aNameString;
			// Splitting into at most two parts lets the name itself contain further colons.
			var parts = aNameString.Split(new char[] { ':' }, 2);
			if (parts.Length == 2) {
			    var explicitType = parts[0];
			    var explicitName = parts[1];
				AlfaIconType explicitIconType;
			    // The prefix must end in "Icon" and the remainder must parse as an AlfaIconType,
			    // with a non-blank name after the colon. If any check fails, the whole string
			    // becomes the icon name and the current icon type is kept.
			    if (!string.IsNullOrWhiteSpace(explicitName)
					&& explicitType.EndsWith("Icon")
					&& Enum.TryParse(explicitType.Substring(0, explicitType.Length - "Icon".Length),
						out explicitIconType)) {
					resultIconType = explicitIconType;
					resultIconName = explicitName;
				}
			}

			wpd.IconType = resultIconType;
			wpd.IconName = resultIconName;
        }
        private void SetControlDrillDownProperties(IAlfaControl aCtrl, AlfaDataSet ds) {
            // drill-down/reference image
            var refColName = reportDef.GetColumnName("A_OBJREF");
            if (!string.IsNullOrEmpty(refColName) && ds.Columns.Contains(refColName)) {
                // A drill-down reference is set only when the mapped reference column holds a
                // non-empty reference. The view name comes from the mapped view column if present,
                // otherwise it is empty.
                var objRef = ds.GetReference(0, refColName);
                if (!objRef.IsEmpty) {
                    var refViewColName = reportDef.GetColumnName("A_VIEW");
                    var viewName = !string.IsNullOrEmpty(refViewColName) && ds.Columns.Contains(refViewColName)
                        ? ds.GetString(0, refViewColName, false)
                        : string.Empty;
                    aCtrl.RefImage = new AlfaRefImage(objRef, viewName);
                }
            }

            // set tooltip
            var tooltipColName = reportDef.GetColumnName("A_TOOLTIP");
            if (!string.IsNullOrEmpty(tooltipColName) && ds.Columns.Contains(tooltipColName)) {
                var hint = ds.GetString(0, tooltipColName);
                // An empty tooltip value keeps the existing hint.
                if (!string.IsNullOrEmpty(hint)) {
                    aCtrl.Hint = hint;
                }
            }
        }
        #region Migration to .Net6
        public static void NormalizeViewDef(WidgetReportDef aReportDef, AlfaViewDef alfaViewDef) {
            // The upgrade still runs when aReportDef is null; only the size sync is skipped.
            if (alfaViewDef == null) {
                return;
            }

            // first upgrade the widget def
            AlfaCore.Widget.AlfaWidgetManager.UpgradeLegacyWidgetDef(alfaViewDef);

            if (aReportDef == null) {
                return;
            }

            // sync width and height in widget def
            if (aReportDef.Width > 0) {
                // Only positive report sizes overwrite the view size.
                alfaViewDef.Width = aReportDef.Width;
            }
            if (aReportDef.Height > 0) {
                alfaViewDef.Height = aReportDef.Height;
            }
        }
        #endregion Migration to .Net6

        #region ITranslatableReportTemplate Members

        /// <summary>
        /// Extracts the translatable strings:
        /// - static texts 
        /// - default picture
        /// </summary>
        /// <param name="aReport">Alfa Report</param>
        /// <returns>List of Strings</returns>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport) {
            // Returns an empty list when the report has no view definition or its root control has
            // no XML. Static texts are added first, then strings found in picture queries and
            // field queries.
            var result = new AlfaStrArray();

            var viewDef = aReport.ViewDef;
            if (viewDef == null) return result;

            // first upgrade the widget def
            AlfaCore.Widget.AlfaWidgetManager.UpgradeLegacyWidgetDef(viewDef);

            var rootControlDef = AlfaCore.Widget.AlfaWidgetManager.GetRootControlDef(viewDef);
            if (rootControlDef == null || string.IsNullOrEmpty(rootControlDef.XmlDef)) {
                return result;
            }
            var reportDef = new WidgetReportDef();
            reportDef.ReadXml(rootControlDef.XmlDef);

            // static texts
            foreach (var content in reportDef.FieldDefs
                .Where(fd => fd.IsStatic && fd.StaticTextContent.HasContent())
                .Select(fd => fd.StaticTextContent)) {
                result.Add(content);
            }

            // translatable strings from the queries
            // there are two types of queries:
            // 1) pre-defined custom queries (e.g. for image)
            // 2) standard widget text queries
            try {
                // An exception stops only this loop: it is logged, strings already collected are
                // kept, and the field-query loop still runs.
                for (int i = 0; i < reportDef.PictureQueries.Count; i++) {
                    AlfaTranslationScanner.ScanReportQuery(reportDef.PictureQueries[i].Query.Trim(), result, Cntx.ModelSource);
                }
            }
            catch (Exception e) {
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e, false);
            }
            try {
                for (int i = 0; i < reportDef.FieldDefs.Count; i++) {
                    // Field definitions without a query, such as static text, are skipped.
                    if (string.IsNullOrEmpty(reportDef.FieldDefs[i].Query)) continue;
                    AlfaTranslationScanner.ScanReportQuery(reportDef.FieldDefs[i].Query.Trim(), result, Cntx.ModelSource);
                }
            }
            catch (Exception e) {
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e, false);
            }

            return result;
        }
        #endregion
        #region IQueryOwner Members

        public void ScanForQueries(QueryInfoObject aQueryInfoObj) {
            // Only owners that are reports are scanned; the definition is read exactly as in
            // GetTranslatableStrings.
            if (!(aQueryInfoObj.Owner is AlfaReport aReport)) return;

            var viewDef = aReport.ViewDef;
            if (viewDef == null) return;

            // first upgrade the widget def
            AlfaCore.Widget.AlfaWidgetManager.UpgradeLegacyWidgetDef(viewDef);

            var rootControlDef = AlfaCore.Widget.AlfaWidgetManager.GetRootControlDef(viewDef);
            if (rootControlDef == null || string.IsNullOrEmpty(rootControlDef.XmlDef)) {
                return;
            }
            var reportDef = new WidgetReportDef();
            reportDef.ReadXml(rootControlDef.XmlDef);

            try {
                // Every field definition is added as a query, with a description naming the root
                // control; a failure is logged and ends the loop early.
                foreach (IReportQuery qry in reportDef.FieldDefs) {
                    aQueryInfoObj.AddQuery(
                        qry,
                        string.Format(SolTr.Translate("'{0}' control XML definition - Field Definition Query"), rootControlDef.Name)
                    );
                }
            }
            catch (Exception e) {
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e, false);
            }
        }

        #endregion

        #region Inner Comparer Class
        /// <summary>
        /// Treats field definitions as equal when their control names match exactly, which is
        /// case-sensitive. A null name hashes like an empty one, and two null names compare equal.
        /// </summary>
        private class FieldEqualityComparerByName : IEqualityComparer<WidgetReportDef.WidgetFieldDef> {
            public bool Equals(WidgetReportDef.WidgetFieldDef x, WidgetReportDef.WidgetFieldDef y) {
                return string.Equals(x.FieldControlName, y.FieldControlName);
            }

            public int GetHashCode(WidgetReportDef.WidgetFieldDef obj) {
                return (obj.FieldControlName ?? string.Empty).GetHashCode();
            }
        }
        #endregion
    }
}
