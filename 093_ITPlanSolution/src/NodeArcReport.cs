/*
 * Turns two report queries into a diagram: node rows become items through NodeArcItemFactory and
 * nodes through DiagramNodeFactory, arc rows become links through ArcFactory, and both factories
 * feed one legend collection. OnEnterView loads the report definition from the view's diagram
 * control; OnGetDiagramData reads the user's settings from the view context and rebuilds the whole
 * diagram on each request. A saved layout, a NodeArcReportDiagram instance keyed by report, user,
 * master object and shared flag, replaces the automatic layout only when the settings stored with
 * it match the current ones. ExecuteChangeLayout and OnOpenPresentationDiagram save layouts;
 * ExecuteDeleteLayout removes one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ObdaLix;
using PrideRen;
using ITPlanSolution.Helpers;
using Newtonsoft.Json;
using BusOrientation = ObdaLix.ConnectorsBusRoutingLayout.BusOrientation;

namespace ITPlanSolution
{
    /// <summary>
    /// The instance fields hold per-request state: Clear resets the legend, item size and bundling
    /// values, and ReadCurrentSettings overwrites settings from the view context, so every diagram
    /// request starts from the report definition plus the user's current choices.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class NodeArcReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
    {
        /// <summary>
        /// Names of the settings controls; they double as keys into the view context, read by the
        /// Get*Setting helpers and written back by ApplySavedFilterSettings when a shared layout's
        /// settings are restored.
        /// </summary>
        private const string LayoutControlName = "LayoutBox";
        private const string ItemSizeControlName = "ItemSizeBox";
        private const string FormatControlName = "FormatBox";
        private const string LandscapeControlName = "LandscapeCheckBox";
        private const string BundlingStrengthControlName = "EdgeBundlingStrengthTextBox";
        private const string EdgeBundlingEnabledControlName = "EnableEdgeBundlingCheckBox";
        private const string BusOrientationControlName = "cbxBusOrientation";
        private const string BusCountControlName = "edtNumberOfBuses";

        /// <summary>
        /// Toolbox item sources used for nodes whose size definition is tiny; DiagramNodeFactory
        /// picks the compact source only when the size name is CompactItemName and the tiny source
        /// otherwise.
        /// </summary>
        private const string TinyItemSource = "ReportItems:TinyItem";
        private const string CompactItemSource = "ReportItems:CompactItem";

        /// <summary>
        /// Pseudo size name that OnGetSizeDefs appends to the size list; SetItemSize recognizes it
        /// and marks items as tiny without looking up a stored size definition.
        /// </summary>
        private const string CompactItemName = "_InternalCompactItem";

        /// <summary>
        /// Action names are matched in OnExecuteAction and also used to find the corresponding
        /// buttons on the presentation object.
        /// </summary>
        public const string ChangeLayoutActionName = "ChangeLayout";

        public const string DeleteLayoutActionName = "DeleteLayout";

        public const string LoadSharedSavedDiagramActionName = "LoadSharedSavedDiagram";

        /// <summary>
        /// Class of the instances that store saved layouts; the property names below are the
        /// columns that DiagramWhereClause filters on and that ReadDiagramData reads back.
        /// </summary>
        private const string DiagramClassName = "NodeArcReportDiagram";

        private const string ReportRefPropName = "ReportRef";

        private const string UserRefPropName = "UserRef";

        private const string IsSharedPropName = "IsShared";

        private const string ContextDataPropName = "ContextData";

        private const string MasterObjectPropName = "MASTEROBJECT";

        /// <summary>
        /// The ContextData property holds a JSON dictionary with one entry under this key, whose
        /// value is itself the JSON of the settings dictionary, so the stored settings are encoded
        /// twice.
        /// </summary>
        private const string SettingsContextDictionaryKey = "Settings";

        /// <summary>
        /// Only the change and delete buttons are listed; DisableAllActions disables exactly these
        /// before each rebuild, while the load-shared button is created on the fly in the caption
        /// bar.
        /// </summary>
        private static readonly string[] _actionNames = { ChangeLayoutActionName, DeleteLayoutActionName, };

        /// <summary>
        /// Replaced in Init from the diagram control's XML; ReadCurrentSettings later overwrites
        /// its LayoutName, ItemSizeName, FormatName and IsLandscape with the user's current
        /// choices, so these members hold view settings, not the stored definition.
        /// </summary>
        protected NodeArcReportDef reportDef = new NodeArcReportDef();

        /// <summary>
        /// Created in OnGetDiagramData from the presentation object and nulled by Clear; code that
        /// writes to the legend checks for null because it exists only during a rebuild.
        /// </summary>
        private AlfaPOLegend legend;

        /// <summary>
        /// Filled by NodeArcItemFactory and ArcFactory while rows are processed and rendered
        /// afterwards by CreateDiagramLegendContent; Clear swaps in a new collection so entries
        /// from a previous request do not carry over.
        /// </summary>
        private LegendCollection legendCollection = new LegendCollection();

        /// <summary>
        /// Legend entry for node colors; it shows the node icon when one is known and a colored
        /// rectangle otherwise.
        /// </summary>
        public class LegendNodeDescr : LegendItemDescrBase
        {
            public string IconName { get; set; }

            internal override void AddToLegendGroup(string aText, AlfaPOLegendGroup aGroup)
            {
                // With an icon name the entry gets text, back and border colors; the rectangle
                // branch passes BackColor for both fill and outline, so BorderColor plays no part
                // there.
                if (!IconName.IsEmptyOrNull())
                {
                    aGroup.CreateIcon(IconName, AlfaIconType.Small, aText, TextColor, BackColor, BorderColor);
                    return;
                }

                aGroup.CreateRectangle(aText, BackColor, BackColor, TextColor);
            }
        }

        /// <summary>
        /// Legend entry for arcs; it keeps a descriptor of the link so the legend can draw a sample
        /// line with that link's pen.
        /// </summary>
        public class LegendArcDescr : LegendItemDescrBase
        { 
            public AlfaPOLegendArcItemDescr Arc { get; set; }

            internal override void AddToLegendGroup(string aText, AlfaPOLegendGroup aGroup)
            {
                // A default connector line definition creates the image, and the assigned
                // ArcItemDescr then carries the styling taken from the diagram link.
                aGroup.CreateArcImage(new AlfaSvgConnectorLineDef(), aText, TextColor, BackColor, BorderColor).ArcItemDescr = Arc;
            }
        }

        /// <summary>
        /// Common colors of legend entries; subclasses decide how an entry is drawn into a legend
        /// group.
        /// </summary>
        public abstract class LegendItemDescrBase
        {
            public Color BackColor { get; set; }

            public Color BorderColor { get; set; }

            public Color TextColor { get; set; }

            internal abstract void AddToLegendGroup(string aText, AlfaPOLegendGroup aGroup);
        }

        /// <summary>
        /// Maps legend group name to a map of legend text to entry description; the first entry
        /// added for a given group and text is the one shown.
        /// </summary>
        public class LegendCollection : Dictionary<string, Dictionary<string, LegendItemDescrBase>>
        {
            internal void AddLegendItem(string aGroupName, string aText, string anIconName,
                Color aTextColor, Color aBackColor, Color aBorderColor)
            {
                // The entry is built in a lambda so that no descriptor is created when the group
                // already has this text.
                AddToCollection(aGroupName, aText, () => new LegendNodeDescr
                {
                    IconName = anIconName,
                    BackColor = aBackColor,
                    BorderColor = aBorderColor,
                    TextColor = aTextColor
                });
            }

            internal void AddLegendItem(string aGroupName, string aText, AlfaDiagramUserLink anArc,
                Color aTextColor, Color aBackColor, Color aBorderColor)
            {
                AddToCollection(aGroupName, aText, () => new LegendArcDescr
                {
                    Arc = new AlfaPOLegendArcItemDescr(anArc),
                    BackColor = aBackColor,
                    BorderColor = aBorderColor,
                    TextColor = aTextColor
                });
            }

            private void AddToCollection(string aGroupName, string aText, Func<LegendItemDescrBase> fnCreateItem)
            {
                // Groups are created on first use, so callers never need to register a group
                // before adding to it.
                var group = ContainsKey(aGroupName)
                    ? this[aGroupName]
                    : this[aGroupName] = new Dictionary<string, LegendItemDescrBase>();

                // Duplicate texts are ignored: if 40 arcs carry legend text "Depends on" in group
                // "Links", the legend holds one entry styled after the first of those arcs.
                if (!group.ContainsKey(aText))
                {
                    group[aText] = fnCreateItem();
                }
            }
        }

        /// <summary>
        /// GetDefinedBundlingQuality returns this value regardless of the view, and Clear resets
        /// the field to it.
        /// </summary>
        private const double defaultEdgeBundlingQuality = 0.9;

        /// <summary>
        /// Read from the view by GetDefinedBundlingStrength; a view value of double.MinValue counts
        /// as unset and becomes 0.
        /// </summary>
        protected double edgeBundlingStrength;

        protected double edgeBundlingQuality = defaultEdgeBundlingQuality;

        /// <summary>
        /// Comes from the virtual GetEdgeBundlingEnabled, which returns false in this class;
        /// IsSameLayout compares bundling strength and quality only when this is true.
        /// </summary>
        protected bool edgeBundlingEnabled;

        /// <summary>
        /// Margins used only by StandardCondensedLayouter to shrink the circle radius so nodes stay
        /// inside the layout rectangle.
        /// </summary>
        private const double topMargin = 10;

        /// <summary>
        /// Default node size of 50 by 20; Clear restores it, SetItemSize replaces it when a named
        /// size definition is found, and both layouters and DiagramNodeFactory read it as the
        /// fallback size.
        /// </summary>
        private double itemWidth = 50;

        private double itemHeight = 20;

        private const double minRowSpace = 2;
        private const double minColumnSpace = 2;
        /// <summary>
        /// Set by SetItemSize: true for the compact pseudo size or for a stored size definition
        /// marked Tiny.
        /// </summary>
        private bool isTiny;

        /// <summary>
        /// Comma-separated list of the saved-layout columns to fetch, built once in the constructor
        /// and passed to every fetch query.
        /// </summary>
        private readonly string diagramShowProps;

        /// <summary>
        /// Set by the load-shared action so the next rebuild merges the shared layout even though
        /// the settings differ; Init clears it, and OnGetDiagramData clears it when the settings
        /// have changed again since the click.
        /// </summary>
        private bool loadSharedDiagramWithDifferentFilter;

        /// <summary>
        /// Snapshot of the settings taken when the user asked for the shared layout;
        /// OnGetDiagramData compares against it to notice a later change of settings.
        /// </summary>
        private Dictionary<string, string> lastUsedDiagramContext;

        private BusOrientation busOrientation;
        private int busesCount;

        /// <summary>
        /// Hand-off between ExecuteChangeLayout and the next OnGetDiagramData: the saved diagram is
        /// kept here and returned once as is instead of being rebuilt.
        /// </summary>
        private bool bSkipGetData = false;
        private AlfaDiagram savedDiagram;

        /// <summary>
        /// Font size applied to an arc's text when the label size column is absent or empty in the
        /// row.
        /// </summary>
        private const float defaultArcLabelFontSize = 9;

        /// <summary>
        /// Embedded resource holding the XML definition of the report view.
        /// </summary>
        private const string ViewXmlDefResourcePath = "ITPlan.CustomReportHandlers.Resources.NodeArcReportView.xml";

        /// <summary>
        /// Panel holding the bus routing controls; InitViewControls hides it when the report
        /// definition does not enable bus routing.
        /// </summary>
        private const string BusRoutingParamsPanelName = "pnlConnectorsBusRouting";

        public NodeArcReport()
        {
            // Yields "ContextData,IsShared,UserRef", the columns that ReadDiagramData reads from
            // the fetched row.
            diagramShowProps = string.Join(
                ",",
                new[]
                    {
                        ContextDataPropName,
                        IsSharedPropName,
                        UserRefPropName
                    });
        }

        /// <summary>
        /// Builds the view definition for a report from the embedded XML resource.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            CreateViewInternal(ms, aReport, ViewXmlDefResourcePath);
        }

        public static AlfaViewDef LoadViewDefFromResource()
        {
            return LoadViewDefFromResource(ViewXmlDefResourcePath);
        }

        /// <summary>
        /// An empty resource yields null; otherwise the XML is scanned and each element named
        /// AlfaView is read into the same definition, so a resource without such an element yields
        /// an empty definition rather than null.
        /// </summary>
        public static AlfaViewDef LoadViewDefFromResource(string aResourceName)
        {
            string xml = SolutionCommonUtil.ReadResourceAsString(aResourceName);
            if (xml == string.Empty)
            {
                return null;
            }

            AlfaViewDef vdef = new AlfaViewDef();

            using (var reader = new StringReader(xml))
            using (var xmlReader = new XmlTextReader(reader))
            {
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaView")
                    {
                        vdef.ReadXml(xmlReader);
                    }
                }
            }

            return vdef;
        }

        /// <summary>
        /// Does nothing when the resource is missing; otherwise the view is named "Report_" plus
        /// the report's instance id, given the translated caption and a height of 600, and stored
        /// both as an object and as serialized XML.
        /// </summary>
        protected static void CreateViewInternal(AlfaModelSource ms, AlfaReport aReport, string aResourceName)
        {
            var vdef = LoadViewDefFromResource(aResourceName);
            if (vdef == null)
            {
                return;
            }

            vdef.Name = "Report_" + aReport.InstanceId;
            vdef.Caption = AlfaCore.Tr.TranslateMM(aReport.Caption);
            vdef.DesignType = AlfaViewDef.DesignTypes.Undefined;
            vdef.Height = 600;
            aReport.ViewDef = vdef;

            aReport.View = XmlSerializableUtils.WriteXml(vdef);
        }

        /// <summary>
        /// Searches all nested control definitions for the first Presentation/Diagram control,
        /// whereas GetDiagramControl looks only at the top-level controls.
        /// </summary>
        private static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
        {
            if (aViewDef == null)
            {
                return null;
            }

            AlfaControlDef graphicControlDef =
                aViewDef.TraverseControlDefs()
                    .FirstOrDefault(
                        c => c.Type == "Presentation" && c.SubType == "Diagram");

            return graphicControlDef;
        }

        /// <summary>
        /// Collects each indicator rule name and the strings found in the rule, arc and node
        /// queries; each scan has its own try block so one failing query does not stop the others,
        /// and failures are logged at debug level only.
        /// </summary>
        public virtual AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray translatableStrings = new AlfaStrArray();
            var gCtrlDef = GetGraphicControlDef(aReport.ViewDef);
            if (gCtrlDef == null || gCtrlDef.XmlDef.IsEmptyOrNull())
            {
                return translatableStrings;
            }

            var repDef = new NodeArcReportDef();
            // A fresh definition is read from the report's own view definition, because this can
            // run for any report and must not touch the reportDef field.
            repDef.ReadXml(gCtrlDef.XmlDef);

            try
            {
                for (int i = 0; i < repDef.IndicatorRules.Count; i++)
                {
                    try
                    {
                        // The cast throws for entries of another type; the inner catch logs it and
                        // moves on to the next rule.
                        var rule = (ReportIndicatorRule)repDef.IndicatorRules[i];
                        translatableStrings.Add(rule.Name);
                        AlfaTranslationScanner.ScanReportQuery(rule.Query, translatableStrings, Cntx.ModelSource);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Server, e.Message, e);
                    }
                }

                try
                {
                    AlfaTranslationScanner.ScanReportQuery(repDef.ArcQuery.Query.Trim(), translatableStrings, Cntx.ModelSource);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Server, e.Message, e);
                }

                try
                {
                    AlfaTranslationScanner.ScanReportQuery(repDef.NodeQuery.Query.Trim(), translatableStrings, Cntx.ModelSource);
                }
                catch (Exception)
                {
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Server, e.Message, e);
            }

            return translatableStrings;
        }

        /// <summary>
        /// Registers the arc query, node query and every indicator rule that implements
        /// IReportQuery with a translated caption; reports without a diagram control definition
        /// contribute nothing.
        /// </summary>
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            var report = aQueryInfoObj.Owner as AlfaReport;
            if (report == null)
            {
                return;
            }

            var gCtrlDef = GetGraphicControlDef(report.ViewDef);
            if (gCtrlDef == null || gCtrlDef.XmlDef.IsEmptyOrNull())
            {
                return;
            }

            var repDef = new NodeArcReportDef();
            repDef.ReadXml(gCtrlDef.XmlDef);

            try
            {
                aQueryInfoObj.AddQuery(repDef.ArcQuery, SolTr.Translate("Arc Query"));
                aQueryInfoObj.AddQuery(repDef.NodeQuery, SolTr.Translate("Node Query"));

                foreach (var request in repDef.IndicatorRules.OfType<IReportQuery>())
                {
                    aQueryInfoObj.AddQuery(request, SolTr.Translate("Indicator Rule Query"));
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Server, e.Message, e);
            }
        }

        // -------------------------------------------------------------------------------------------
        private void Init(IAlfaView aView)
        {
            Clear();
            reportDef = new NodeArcReportDef();
            // GetDiagramControl falls back to a temporary view when wj has no view definition yet;
            // a missing control or empty XML leaves the freshly created default definition in
            // place.
            AlfaControlDef diagCtrlDef = GetDiagramControl(wj, Cntx.ModelSource);
            if (diagCtrlDef != null && !diagCtrlDef.XmlDef.IsEmptyOrNull())
            {
                reportDef.ReadXml(diagCtrlDef.XmlDef);
            }

            InitViewControls(aView);
            // Entering the view drops any earlier request to load a shared layout, so it is not
            // forced onto a later visit.
            loadSharedDiagramWithDifferentFilter = false;
        }

        /// <summary>
        /// When bus routing is off, the bus panel and its children are hidden and the parent
        /// shrinks by the panel height, but not below the layout box height: parent 120, panel 50,
        /// layout box 80 gives max(70, 80) = 80.
        /// </summary>
        protected void InitViewControls(IAlfaView aView)
        {
            if (!reportDef.ConnectorsBusRouting)
            {
                var busRoutingControlsPanel = (AlfaControl)aView.FindControl(BusRoutingParamsPanelName);
                if (busRoutingControlsPanel != null)
                {
                    busRoutingControlsPanel.Visible = false;

                    var parent = busRoutingControlsPanel.Parent as AlfaControl;
                    int newPanelHeight = parent.Height - busRoutingControlsPanel.Height;

                    AlfaControl alfaControl = (AlfaControl)aView.FindControl(LayoutControlName);
                    // The parent height changes only when the layout box is found; otherwise the
                    // panel is hidden but the parent keeps its size.
                    if (alfaControl != null)
                    {
                        newPanelHeight = Math.Max(newPanelHeight, alfaControl.Height);
                        parent.Height = newPanelHeight;
                    }
                    
                    foreach (AlfaControl ctrl in busRoutingControlsPanel.Controls)
                    {
                        ctrl.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Resets everything a previous rebuild may have changed, so settings and legend entries do
        /// not leak between requests.
        /// </summary>
        private void Clear()
        {
            legendCollection = new LegendCollection();
            legend = null;
            itemWidth = 50;
            itemHeight = 20;
            edgeBundlingStrength = 0;
            edgeBundlingQuality = defaultEdgeBundlingQuality;
        }

        /// <summary>
        /// Uses a temporary view when the report has none and returns the first top-level
        /// Presentation/Diagram control, or null.
        /// </summary>
        public static AlfaControlDef GetDiagramControl(AlfaReport aReport, AlfaModelSource aMs)
        {
            AlfaViewDef vdef = aReport.ViewDef;
            if (vdef == null)
            {
                vdef = aReport.CreateTmpView(aMs);
            }

            AlfaControlDef diagCtrlDef =
                vdef.Controls.Cast<AlfaControlDef>()
                    .FirstOrDefault(
                        c => c.Type == "Presentation" && c.SubType == "Diagram");
            return diagCtrlDef;
        }

        // -------------------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            try
            {
                Init(aView);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetLayoutNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                var ds = Cntx.ModelSource.Solution.DiagramLayouterManager.CreateLayouterDataSet();
                // The row is created empty and its value then set to "Condensed", so the stored
                // value stays the internal name while the list shows the translated caption.
                var defRow = ds.AddRow(string.Empty);
                defRow[0].Set("Condensed");
                defRow[0].TranslatedDatum = DiagramUtility.GetDefaultLayoutCaption();
                ds.Sort(); // Sort layout names
                string layoutName = GetLayoutSetting(aView, "Condensed");
                ds.Select(layoutName, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetBusOrientation(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                var ds = Cntx.CreateStringDataSet(Enum.GetNames(typeof(BusOrientation)), false, false, false);
                BusOrientation orientation = GetBusOrientationSetting(aView);
                ds.Select(orientation.ToString(), true);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetNumberOfBuses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.Data = GetBusesCountSetting(aView).ToString();
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetSizeDefs(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = DiagramInformationFlowDef.GetFromDB(Cntx).CreateSizeDefDataSet(Cntx);

                //Create item in AlfaDataSet to pick size
                AlfaDataSetRow compactItem = ds.AddEmptyRow();
                compactItem[0].Set(CompactItemName);
                compactItem[0].TranslatedDatum = AlfaCore.Tr.Translate("Compact");

                string sizeName = GetItemSizeSetting(aView);
                ds.Select(sizeName, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetLandscape(IAlfaView aView, IAlfaControl aCtrl)
        {
            bool isLandscape = GetLandscapeSetting(aView);
            aCtrl.Data = isLandscape.ToString();
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetDiagramFormats(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = DiagramUtility.GetDiagramFormats(Cntx);
                string formatName = GetFormatSetting(aView);
                ds.Select(formatName, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetBundlingStrength(IAlfaView aView, IAlfaControl aCtrl)
        {
            var bundlingStrength = GetDefinedBundlingStrength(aView);
            aCtrl.Data = bundlingStrength.ToString("G");
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetEnableEdgeBundling(IAlfaView aView, IAlfaControl aCtrl)
        {
            var edgeBundlingEnabled = GetEdgeBundlingEnabled(aView);
            aCtrl.Data = edgeBundlingEnabled.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// False when there is no base object, so for reports without one the ability to save
        /// depends on the empty-reference test in OnGetDiagramData instead.
        /// </summary>
        private bool HasEditRightsOnBaseObject => !AlfaReference.IsNullOrEmpty(artifactRef) && Cntx.ModelSource.RightsManager.HasEditRights(artifactRef);


        // ------------------------------------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetDiagramData(AlfaPresentationDiagram anObject)
        {
            try
            {
                if (!bExecute)
                {
                    return;
                }

                // After ExecuteChangeLayout, this single request returns the diagram kept in the
                // field and clears both the field and the flag, so the designer opens exactly the
                // diagram that was saved.
                if (bSkipGetData == true)
                {
                    anObject.Diagram = this.savedDiagram;
                    this.savedDiagram = null;
                    bSkipGetData = false;
                    return;
                }

                // Buttons are disabled first and re-enabled only by SetButtonsStateAndCaption, so
                // an empty node set or an exception leaves them disabled.
                DisableAllActions(anObject);
                // Clear must come before ReadCurrentSettings, otherwise the reset would wipe the
                // settings just read from the view.
                Clear();
                ReadCurrentSettings(anObject);
                // The base object is the view's base reference when wj has no ApplyToClass,
                // otherwise the context value under BASEARTIFACTSELECTOR; it drives the queries,
                // the edit-rights check and the saved-layout key.
                artifactRef = wj.ApplyToClass.IsEmptyOrNull() 
                        ? anObject.View.BaseReference 
                        : anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);

                anObject.SetBaseReference(artifactRef);

                AlfaDiagram diag = anObject.CreateDiagram();
                legend = anObject.CreateLegend();
                anObject.Diagram = diag;
                // Orientation and format are applied before nodes are placed;
                // CreateAndRenderDiagramNodes takes the circle's bounds from the diagram's width
                // and height.
                diag.Landscape = reportDef.IsLandscape;
                diag.SetFormat(reportDef.FormatName);
                anObject.EnableConnectionsHighlighting = reportDef.EnableConnectionsHighlighting;

                if (reportDef.SelectionColor != Color.Empty)
                {
                    anObject.ItemSelectorColor = reportDef.SelectionColor;
                }

                if (reportDef.HighlightingColorOpaque != Color.Empty)
                {
                    // Opacity is scaled to an alpha byte and clamped: 0.4 gives 102, and 1.5 gives
                    // 382, which is clamped to 255.
                    int opacity = (int)(reportDef.HighlightingOpacity * 255);
                    var clr = reportDef.HighlightingColorOpaque;
                    anObject.ConnectionsHighlightingColor = Color.FromArgb(Math.Min(255, Math.Max(0, opacity)), clr.R, clr.G,
                        clr.B);
                }

                // The node query is required while the arc query is optional; a missing node query
                // is reported as an incomplete definition.
                if (string.IsNullOrEmpty(reportDef.NodeQuery?.Query))
                {
                    throw new AlfaSolutionException(SolTr.Translate("The report definition is incomplete."));
                }

                // Get data for nodes and arcs
                AlfaDataSet nodeDs = GetDataSet(anObject, reportDef.NodeQuery);
                // With no node rows the diagram stays empty, no legend is rendered and the layout
                // buttons remain disabled.
                if (nodeDs.Count == 0)
                {
                    return;
                }

                var items = CreateReportItems(anObject, nodeDs);
                // Item size is settled after items are built but before rendering, because the
                // layouters and the node factory read itemWidth and itemHeight.
                SetItemSize();

                // The returned map from reference to node is what ArcFactory uses to attach arcs,
                // so arcs can only join nodes rendered here.
                var reportNodes = CreateAndRenderDiagramNodes(diag, items);

                var arcQuery = reportDef.ArcQuery;
                AlfaDataSet arcDs = null;
                if (arcQuery.Query.HasContent())
                {
                    arcDs = GetDataSet(anObject, arcQuery);
                    CreateArcs(diag, arcDs, reportNodes);
                }

                // Rendered only after both factories have added their entries to the legend
                // collection.
                CreateDiagramLegendContent();

                bool canDeleteLayout = false;
                bool isSharedLayout = false;
                // Saving is allowed when there is no base object or the user may edit it.
                bool canSaveLayout = (AlfaReference.IsNullOrEmpty(artifactRef) || this.HasEditRightsOnBaseObject);

                // This local shadows the savedDiagram field; the field is used only for the
                // change-layout hand-off.
                var tmpTuple = GetSavedDiagramData(anObject);
                var savedDiagram = tmpTuple.Item1;
                var diagSupplement = tmpTuple.Item2;
                if (savedDiagram != null)
                {
                    isSharedLayout = diagSupplement.IsShared;

                    // If you wish to load a shared diagram by re-setting the filter conditions, you must
                    // check if you are indeed operating on a different report scope as previously.
                    // Otherwise the re-build of the page after the change of the context (settings) will
                    // load the most recent shared diagram preventing the creation of new objects in the diagram.
                    if (loadSharedDiagramWithDifferentFilter && !this.IsSameLayout(anObject, lastUsedDiagramContext))
                    {
                        loadSharedDiagramWithDifferentFilter = false;
                    }

                    // Deleting is refused only when the user cannot save and the layout is shared.
                    bool isRestrictedUse = !canSaveLayout && isSharedLayout;
                    canDeleteLayout = !isRestrictedUse;

                    // On a match, the saved positions are copied onto the freshly built nodes and
                    // the method returns before any layouter runs, so the saved layout wins over
                    // automatic layout.
                    if (loadSharedDiagramWithDifferentFilter || this.IsSameLayout(anObject, diagSupplement.DiagramContext))
                    {
                        MergeSavedDiagram(savedDiagram, diag);
                        anObject.Diagram = diag;
                        TruncateDiagramSize(diag);
                        SetButtonsStateAndCaption(anObject, canSaveLayout, canDeleteLayout, isSharedLayout);
                        return;
                    }
                    // Try to propose that the user can load a shared saved diagram
                    else if (isSharedLayout)
                    {
                        var buttonLoadShared = new AlfaButton(ButtonOperation.None)
                        {
                            Caption = AlfaCore.Tr.Translate("click here"),
                            Hint = AlfaCore.Tr.Translate("Display diagram with the enhanced layout."),
                            Name = LoadSharedSavedDiagramActionName,
                            RescanAfterExecution = true,
                            ApplyTo = "System",
                        };
                        // The caption bar shows a sentence followed by a "click here" button; its
                        // name is the load-shared action handled in OnExecuteAction.
                        anObject.CaptionBarInfo.AddInfo(AlfaCore.Tr.Translate("An enhanced layout is available for a different set of filter definitions. If you prefer loading this")); anObject.CaptionBarInfo.AddInfo(buttonLoadShared);
                    }
                }
                else
                {
                    // Without a saved layout, captions say "Shared" when the definition asks for
                    // shared layouts and the user has edit rights, the same rule applied when
                    // saving.
                    isSharedLayout = this.reportDef.IsSavedDiagramShared && this.HasEditRightsOnBaseObject;
                }

                SetButtonsStateAndCaption(anObject, canSaveLayout, canDeleteLayout, isSharedLayout);

                // The layouter runs when in-node rendering is on or a non-default layout is
                // chosen; with the default layout and no in-node rendering, the circle placement
                // from rendering is kept.
                bool inNodeRenderingEnabled = reportDef.EnableInNodeRendering || !DiagramUtility.IsDefaultLayout(anObject.LayouterDefName);
                bool useBusRouting = reportDef.ConnectorsBusRouting && busesCount > 0;

                if (inNodeRenderingEnabled)
                {
                    var layouter = new DiagramLayouter(Cntx);
                    // Bounds are taken from the diagram's initial logical size and recomputed
                    // after re-applying a named format that exists in the format list.
                    Size sz = diag.GetLogInitSize();
                    RectangleD bounds = new RectangleD(0, 0, sz.Width, sz.Height);

                    if ( ! this.reportDef.FormatName.IsEmptyOrNull() && AlfaDiagram.Formats.FindByName( this.reportDef.FormatName) != null )
                    {
                        diag.SetFormat( this.reportDef.FormatName );
                        sz = diag.GetLogInitSize();
                        bounds = new RectangleD(0, 0, sz.Width, sz.Height);
                    }

                    ApplyLayout(anObject, bounds);
                }

                // Bus routing needs bus routing enabled and at least one bus; when the layouter
                // ran, it is skipped if layouting left an error.
                if (useBusRouting) // Optional - works only on a diagram which has already been layouted by some other layouter
                {
                    if(! inNodeRenderingEnabled || !anObject.ErrorState.IsError) // if node layouting enabled, only render connectors if node layouting was successful.
                    {
                        var layoutr = new DiagramLayouter(Cntx);
                        layoutr.MakeBusRouting(diag, busOrientation, busesCount, anObject);
                    }
                }

                if (inNodeRenderingEnabled || useBusRouting)
                {
                    // Text boxes are moved after nodes and links have moved so labels follow their
                    // owners.
                    diag.MoveAllTextBoxes();
                }

                // Everything is shifted by 2 in each direction, then the diagram is trimmed to its
                // content with a 5 by 5 margin.
                DiagramUtility.MoveItems(diag, new AlfaDPoint(2, 2));

                TruncateDiagramSize(diag);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Copies the settings stored with the saved layout into the view context and rescans the
        /// view, so the next rebuild reads them through the Get*Setting helpers; only keys present
        /// in the stored settings are copied.
        /// </summary>
        private void ApplySavedFilterSettings(AlfaPresentationDiagram anObject)
        {
            var diagSupplement = GetSavedDiagramData(anObject).Item2;
            if (diagSupplement == null)
            {
                return;
            }

            var view = anObject.View;
            // Expects the settings entry written by GatherCurrentFilterContextSettings inside the
            // stored context.
            var contextDictionary = GetFilterSettingsFromSavedContextData(diagSupplement.DiagramContext);
            if (contextDictionary.ContainsKey("LayoutName"))
            {
                view.PutCntxValue(LayoutControlName, new AlfaStrValue((string)contextDictionary["LayoutName"]));
            }
            if (contextDictionary.ContainsKey("ItemSizeName"))
            {
                view.PutCntxValue(ItemSizeControlName, new AlfaStrValue((string)contextDictionary["ItemSizeName"]));
            }
            if (contextDictionary.ContainsKey("FormatName"))
            {
                view.PutCntxValue(FormatControlName, new AlfaStrValue((string)contextDictionary["FormatName"]));
            }
            if (contextDictionary.ContainsKey("IsLandscape"))
            {
                view.PutCntxValue(LandscapeControlName, new AlfaBoolValue((bool)contextDictionary["IsLandscape"]));
            }
            if (contextDictionary.ContainsKey("edgeBundlingStrength"))
            {
                view.PutCntxValue(BundlingStrengthControlName, new AlfaRealValue((double)contextDictionary["edgeBundlingStrength"]));
            }
            if (contextDictionary.ContainsKey("busOrientation"))
            {
                view.PutCntxValue(BusOrientationControlName, new AlfaStrValue((string)contextDictionary["busOrientation"]));
            }
            if (contextDictionary.ContainsKey("busesCount"))
            {
                // Newtonsoft deserializes integers inside a Dictionary<string, object> as Int64,
                // hence the cast to long; doubles and booleans come back as double and bool.
                view.PutCntxValue(BusCountControlName, new AlfaIntValue((long)contextDictionary["busesCount"]));
            }

            // The rescan and context update make the view pick up the new values before the
            // diagram is requested again.
            view.DeepRescan();
            view.UpdateContextInstance();
        }

        // ------------------------------------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            var aDiag = (AlfaPresentationDiagram)anObject;
            try
            {
                switch (anInfo.Name)
                {
                    case ChangeLayoutActionName:
                        ExecuteChangeLayout(aDiag, anInfo);
                        break;

                    case DeleteLayoutActionName:
                        ExecuteDeleteLayout(aDiag, anInfo);
                        break;

                    case LoadSharedSavedDiagramActionName:
                        // The flag is set and the current settings are snapshotted before
                        // ApplySavedFilterSettings overwrites them, so OnGetDiagramData can tell
                        // later whether the user changed anything.
                        loadSharedDiagramWithDifferentFilter = true;
                        lastUsedDiagramContext = GatherCurrentFilterContextSettings(aDiag);
                        ApplySavedFilterSettings(aDiag);
                        break;

                    default:
                        base.OnExecuteAction(aDiag, anInfo);
                        break;
                }
            }
            catch (Exception e)
            {
                aDiag.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnOpenPresentationDiagram")]
        private void OnOpenPresentationDiagram(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            AlfaDiagram aDiag = anObject.Diagram;
            if (aDiag == null)
            {
                return;
            }

            var aDiagManager = aDiag.DiagramManager as AlfaDiagramManager;
            if (aDiagManager == null)
            {
                return;
            }

            AlfaReference newDiagramRef = AlfaReference.Empty;
            // EndTransaction gets true only after every write succeeded; an early return or an
            // exception passes false.
            bool isTransStarted = false;
            Cntx.StartTransaction();
            try
            {
                // Reuses the first saved layout matching the current key, or creates a new
                // instance.
                newDiagramRef = GetOrCreateDiagramRef();
                if (AlfaReference.IsNullOrEmpty(newDiagramRef))
                {
                    return;
                }

                // Marks the runtime diagram as a saved-layout diagram with the new reference, so
                // SaveRuntimeDiagram writes it to that instance.
                aDiag.Name = wj.Name;
                aDiag.Reference = newDiagramRef;
                aDiag.ClassName = DiagramClassName;
                aDiag.Modified = true;
                aDiag.DiagramDefName = DiagramClassName;
                aDiag.KeepSemanticIntegrity = false;

                AlfaDiagramAttributes da = aDiag.Attributes;
                da.StraitConnection = false;
                da.RescanOnLoad = false;
                da.SaveWorkInProgress = false;
                
                // Internally hidden objects are made visible so the saved diagram contains every
                // object.
                foreach (AlfaDiagramObject aObj in aDiag.Objects)
                {
                    aObj.HiddenInternal = false;
                }

                aDiagManager.SaveRuntimeDiagram(aDiag, Cntx.ModelSource);

                // The settings dictionary is already JSON inside, so ContextData holds JSON
                // wrapping JSON.
                string contextSettingsJson = SettingsSerializer.SerializeObject(this.GatherCurrentFilterContextSettings(anObject));
                var newDiagInstance = Cntx.GetInstanceForUpdate(newDiagramRef);
                newDiagInstance.PutValue(ContextDataPropName, contextSettingsJson);

                // Stored as shared only when the definition asks for it and the user can edit the
                // base object.
                bool shareLayout = reportDef.IsSavedDiagramShared && this.HasEditRightsOnBaseObject;
                newDiagInstance.PutValue(IsSharedPropName, shareLayout);

                isTransStarted = true;
            }
            finally
            {
                Cntx.EndTransaction(isTransStarted);
            }

            anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, newDiagramRef, AlfaDiagramOpenInfo.OpenMode.Plain);
        }
        
        /// <summary>
        /// Subclasses can supply their own layout name; by default it is the definition's layout
        /// name.
        /// </summary>
        protected virtual string ReportSpecificLayoutName => reportDef.LayoutName;

        /// <summary>
        /// Precedence: view value, then ReportSpecificLayoutName, then the given default.
        /// </summary>
        protected virtual string GetLayoutSetting(IAlfaView aView, string aDefaultLayout)
        {
            return GetDefinedControlString(aView, LayoutControlName, ReportSpecificLayoutName, aDefaultLayout);
        }

        private string GetItemSizeSetting(IAlfaView aView)
        {
            return GetDefinedControlString(aView, ItemSizeControlName, string.Empty, string.Empty);
        }

        private string GetFormatSetting(IAlfaView aView)
        {
            return GetDefinedControlString(aView, FormatControlName, reportDef.FormatName, AlfaDiagramFormat.DefaultFormatName);
        }

        private bool GetLandscapeSetting(IAlfaView aView)
        {
            bool? isLanscape = ((AlfaView)aView).GetCntxBoolValueIfDefined(LandscapeControlName);
            if (isLanscape == null)
            {
                return reportDef.IsLandscape;
            }

            return isLanscape.GetValueOrDefault();
        }

        /// <summary>
        /// Returns the view value when set, else the report definition value, else the default;
        /// with an empty view value and a definition value of "Circular" the result is "Circular".
        /// </summary>
        private string GetDefinedControlString(IAlfaView aView, string aControlName, string aReportDefValue,
            string aDefaultValue)
        {
            string setting = aView.GetCntxStrValue(aControlName);
            if (setting.IsEmptyOrNull())
            {
                if (aReportDefValue.IsEmptyOrNull())
                {
                    return aDefaultValue;
                }
                else
                {
                    return aReportDefValue;
                }
            }

            return setting;
        }

        /// <summary>
        /// The view reports an unset real as double.MinValue, which is turned into a strength of 0.
        /// </summary>
        private double GetDefinedBundlingStrength(IAlfaView aView)
        {
            double edgeBundlingStrength = ((AlfaView)aView).GetCntxRealValue(BundlingStrengthControlName);
            if (edgeBundlingStrength == double.MinValue)
                edgeBundlingStrength = 0;

            return edgeBundlingStrength;
        }

        /// <summary>
        /// The quality is fixed at the default; the view argument plays no part.
        /// </summary>
        private double GetDefinedBundlingQuality(IAlfaView aView)
        {
            return defaultEdgeBundlingQuality;
        }

        /// <summary>
        /// An empty or unparsable view value falls back to the definition's orientation;
        /// Enum.TryParse here is case-sensitive and also accepts numeric strings.
        /// </summary>
        private BusOrientation GetBusOrientationSetting(IAlfaView aView)
        {
            string setting = aView.GetCntxStrValue(BusOrientationControlName);
            if (!setting.HasContent())
            {
                return reportDef.ConnectorsBusOrientation;
            }

            if (!Enum.TryParse(setting, out BusOrientation orientation))
            {
                return reportDef.ConnectorsBusOrientation;
            }

            return orientation;
        }

        /// <summary>
        /// The view reports an unset integer as int.MinValue, in which case the definition's
        /// preferred bus count is used.
        /// </summary>
        private int GetBusesCountSetting(IAlfaView aView)
        {
            var setting = aView.GetCntxIntValue(BusCountControlName);
            if (setting != int.MinValue)
                return setting;
            else
                return reportDef.PreferredConnectorsBusesNumber;
        }

        protected virtual bool GetEdgeBundlingEnabled(IAlfaView aView)
        {
            return false;
        }

        /// <summary>
        /// Copies the user's choices into reportDef and the bundling and bus fields; with no view
        /// nothing is read, so Init's definition values and Clear's defaults stay in effect.
        /// </summary>
        protected virtual void ReadCurrentSettings(AlfaPresentationDiagram anObject)
        {
            AlfaView aView = (AlfaView) anObject.View;
            if (aView == null)
            {
                return;
            }

            reportDef.LayoutName = GetLayoutSetting(aView, "Condensed");
            // An empty layout name is replaced by "Condensed" for the layouter.
            anObject.LayouterDefName = reportDef.LayoutName.IsEmptyOrNull() ? "Condensed" : reportDef.LayoutName;

            reportDef.ItemSizeName = GetItemSizeSetting(aView);
            reportDef.FormatName = GetFormatSetting(aView);
            reportDef.IsLandscape = GetLandscapeSetting(aView);

            edgeBundlingStrength = GetDefinedBundlingStrength(aView);
            edgeBundlingQuality = GetDefinedBundlingQuality(aView);
            edgeBundlingEnabled = GetEdgeBundlingEnabled(aView);

            busOrientation = GetBusOrientationSetting(aView);
            busesCount = GetBusesCountSetting(aView);
        }
        
        /// <summary>
        /// In-node rendering uses the box-in-box layout and ignores the bundling settings;
        /// otherwise MakeLayout receives the bundling descriptor.
        /// </summary>
        protected virtual void ApplyLayout(AlfaPresentationDiagram anObject, RectangleD aBounds)
        {
            var edgeBundlingDescriptor = new DiagramLayouter.EdgeBundlingDescriptor
            {
                EdgeBundlingEnabled = edgeBundlingEnabled,
                EdgeBundlingQuality = edgeBundlingQuality,
                EdgeBundlingStrength = edgeBundlingStrength
            };
            var diagramLayouter = new DiagramLayouter(Cntx);
            
            if (this.reportDef.EnableInNodeRendering)
            {
                diagramLayouter.MakeBoxInBoxLayout(anObject.Diagram, anObject.LayouterDefName, aBounds,
                    DiagramUtility.IsDefaultLayout(anObject.LayouterDefName), anObject);
            }
            else
            {
                diagramLayouter.MakeLayout(anObject.Diagram, anObject.LayouterDefName, aBounds, edgeBundlingDescriptor, anObject);
            }
        }

        private void TruncateDiagramSize(AlfaDiagram aDiagram)
        {
            DiagramUtility.TruncateDiagramSize(aDiagram, new AlfaDSize(5, 5));
        }

        /// <summary>
        /// Copies a saved layout onto a freshly built diagram in three passes: node positions and
        /// attached boxes, link routes and labels, then free objects drawn by the user; finally the
        /// result takes the saved reference and is saved again.
        /// </summary>
        private void MergeSavedDiagram(AlfaDiagram aSavedDiagram, AlfaDiagram aNewDiagram)
        {
            // Keyed by object reference; GroupBy with First keeps the first of duplicate
            // references so ToDictionary does not throw.
            var savedUserItems =
                aSavedDiagram.Objects.OfType<AlfaDiagramUserItem>()
                    .GroupBy(node => node.ObjRef)
                    .Select(gr => gr.First())
                    .ToDictionary(node => node.ObjRef);

            // The node list is copied first because MergeAttachedTextBox adds objects to the
            // diagram while the loop runs.
            var objectsEnumerator = aNewDiagram.Objects.OfType<AlfaDiagramUserItem>().ToArray();
            foreach (AlfaDiagramUserItem o in objectsEnumerator)
            {
                if (savedUserItems.TryGetValue(o.ObjRef, out AlfaDiagramUserItem svdObj))
                {
                    o.SetPosition(svdObj.Box, false);
                    foreach (AlfaDiagramTextBox source in svdObj.AttachedBoxes)
                    {
                        MergeAttachedTextBox(source, o);
                        // Marking the saved box keeps the third pass from cloning it again as a
                        // free object.
                        source.Data = "Already copied";
                    }
                }
            }

            // A saved link matches a new one only when start node, end node and the link's own
            // reference are all equal.
            var savedLinks =
                aSavedDiagram.Objects.OfType<AlfaDiagramUserLink>()
                    .GroupBy(arc => Tuple.Create(arc.From.ObjRef, arc.To.ObjRef, arc.ObjRef))
                    .Select(gr => gr.First())
                    .ToDictionary(arc => Tuple.Create(arc.From.ObjRef, arc.To.ObjRef, arc.ObjRef));

            foreach (var o in aNewDiagram.Objects.OfType<AlfaDiagramUserLink>().ToArray())
            {
                AlfaDiagramUserLink savedLink;
                if (!savedLinks.TryGetValue(Tuple.Create(o.From.ObjRef, o.To.ObjRef, o.ObjRef), out savedLink))
                {
                    continue;
                }

                // The saved route points replace the new route, and ports are updated to the new
                // points.
                o.Points.Clear();
                o.Points.AddRange(savedLink.Points);
                o.UpdatePortLocations();

                AlfaDiagramTextBox newBox = o.AttachedBoxes.Cast<AlfaDiagramTextBox>().FirstOrDefault();
                foreach (AlfaDiagramTextBox source in savedLink.AttachedBoxes)
                {
                    // A factory label belongs to the current data, so only its position is kept:
                    // saved box at (120,40) sized 60x14 and new box sized 80x14 give a box at
                    // (120,40) sized 80x14.
                    if (source.Data == "Created by factory")
                    {
                        // If the label column is now empty, the new link has no attached text
                        // box and the saved factory label is dropped.
                        if (newBox != null)
                        {
                            newBox.Box = new AlfaDRect(source.Box.Left, source.Box.Top, newBox.Box.Width, newBox.Box.Height);
                            newBox.DecorDef = null; // Clear the decor of the decorating def to prevent from
                            // re-creating a new instance of the decoration
                        }
                        source.Data = "Already copied";
                    }
                    else
                    {
                        MergeAttachedTextBox(source, o);
                        source.Data = "Already copied";
                    }
                }
            }

            // Everything else from the saved diagram, such as user-drawn shapes and free text,
            // except nodes, links, decoration boxes and boxes already copied, is cloned into the
            // new diagram.
            foreach (AlfaDiagramObject sObj in aSavedDiagram.Objects.Cast<AlfaDiagramObject>().Where(sobj =>
                !(sobj is AlfaDiagramUserItem) && !(sobj is AlfaDiagramUserLink) &&
                !(sobj is AlfaDiagramDecorBox) && sobj.Data != "Already copied"))
            {
                // A new object of the saved object's runtime type is created through its
                // parameterless constructor and filled by CloneDiagramObject.
                var newObject = (AlfaDiagramObject)Activator.CreateInstance(sObj.GetType());
                CloneDiagramObject(sObj, newObject);

                newObject.Initialized = true;
                newObject.ActionComplete = true;

                aNewDiagram.SetOwner(newObject);
                newObject.State = aNewDiagram.State;
                aNewDiagram.AddNewObject(newObject);
                newObject.New = true;

                newObject.Modified = true;
                newObject.UniqueId = aNewDiagram.GetUniqueId();
            }

            // Taking the saved reference makes the following save overwrite the stored layout;
            // without a diagram manager the method stops after this.
            aNewDiagram.Reference = aSavedDiagram.Reference;
            AlfaDiagramManager dm = aNewDiagram.DiagramManager as AlfaCore.AlfaDiagramManager;
            if (dm == null)
            {
                return;
            }

            dm.ChangeObject(aNewDiagram);
            dm.SaveRuntimeDiagram(aNewDiagram, Cntx.ModelSource);
        }

        /// <summary>
        /// Clones a saved text box into the diagram that owns obj, gives the clone a fresh id and
        /// unique id, and attaches it to obj.
        /// </summary>
        private void MergeAttachedTextBox(AlfaDiagramTextBox source, AlfaDiagramObject obj)
        {
            AlfaDiagram diag = obj.Owner;
            var newTextBox = (AlfaDiagramTextBox)Activator.CreateInstance(source.GetType());
            CloneDiagramObject(source, newTextBox);
            newTextBox.Initialized = true;
            newTextBox.ActionComplete = true;

            diag.SetOwner(newTextBox);
            newTextBox.State = obj.State;
            diag.AddNewObject(newTextBox);
            newTextBox.New = true;

            newTextBox.Modified = true;
            newTextBox.Id = diag.GetUniqueId();
            newTextBox.UniqueId = newTextBox.Id;

            obj.LinkAttachedTextBox(newTextBox);
        }

        /// <summary>
        /// Copies an object by writing the source to an XML string and reading the first element
        /// back into dest, so dest shares no object references with the source.
        /// </summary>
        private void CloneDiagramObject(AlfaDiagramObject source, AlfaDiagramObject dest)
        {
            string destData = null;
            using (StringWriter s = new StringWriter())
            {
                using (var dataWriter = (new AlfaXmlWriter(s)))
                {
                    source.WriteXml(dataWriter);
                    dataWriter.Flush();
                    s.Flush();
                    destData = s.ToString();
                }
            }

            using (var reader = new StringReader(destData))
            using (var dataReader = new XmlTextReader(reader))
            {
                while (dataReader.Read())
                {
                    if (dataReader.NodeType == XmlNodeType.Element)
                    {
                        dest.ReadXml(dataReader);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns (null, null) when no saved layout matches; otherwise the loaded diagram, which
        /// may be null, paired with its stored settings and shared flag.
        /// </summary>
        private Tuple<AlfaDiagram, SavedDiagramSupplement> GetSavedDiagramData(AlfaPresentationDiagram anObject)
        {
            Tuple<AlfaReference, SavedDiagramSupplement> result = ReadDiagramData();
            AlfaReference instRef = result.Item1;
            SavedDiagramSupplement savedSupp = result.Item2;
            if (instRef == null)
            {
                return new Tuple<AlfaDiagram, SavedDiagramSupplement>(null, null);
            }

            var savedDiag = anObject.LoadStaticDiagram(instRef);
            savedDiag?.SetCustomNodeImages();

            return new Tuple<AlfaDiagram, SavedDiagramSupplement>(savedDiag, savedSupp);
        }

        /// <summary>
        /// Disables the change and delete buttons when they exist on the presentation object.
        /// </summary>
        private void DisableAllActions(AlfaPresentationObject anObject)
        {
            var buttons = _actionNames.Select(actName => anObject.FindButtonByName(actName))
                .Where(b => b != null);
            foreach (var but in buttons)
            {
                but.Enabled = false;
            }
        }

        /// <summary>
        /// Enables change by save right and delete by delete right, switches captions between
        /// shared and personal wording, and moves buttons without a preferred location into the
        /// More group.
        /// </summary>
        private void SetButtonsStateAndCaption(AlfaPresentationObject anObject, 
            bool canSaveLayout, bool canDeleteSavedLayout, bool isSharedLayout)
        {
            var changeLayoutBtn = anObject.FindButtonByName(ChangeLayoutActionName);
            if (changeLayoutBtn != null)
            {
                changeLayoutBtn.Enabled = canSaveLayout;
                changeLayoutBtn.Caption = isSharedLayout ? AlfaCore.Tr.Translate("Change Shared Layout") : AlfaCore.Tr.Translate("Change Layout");
                changeLayoutBtn.Location = changeLayoutBtn.Location == ButtonLocation.NoPreference ? ButtonLocation.MoreGroup : changeLayoutBtn.Location;
            }
            var deleteLayoutBtn = anObject.FindButtonByName(DeleteLayoutActionName);
            if (deleteLayoutBtn != null)
            {
                deleteLayoutBtn.Caption = isSharedLayout ? AlfaCore.Tr.Translate("Delete Shared Layout") : AlfaCore.Tr.Translate("Delete Saved Layout");
                deleteLayoutBtn.Enabled = canDeleteSavedLayout;
                deleteLayoutBtn.Location = deleteLayoutBtn.Location == ButtonLocation.NoPreference ? ButtonLocation.MoreGroup : deleteLayoutBtn.Location;
            }
        }

        /// <summary>
        /// Snapshot built from fields already filled by ReadCurrentSettings, so it must run after
        /// that; IsSameLayout and ApplySavedFilterSettings read the same keys, so a key renamed
        /// here must be renamed there too.
        /// </summary>
        private Dictionary<string, string> GatherCurrentFilterContextSettings(AlfaPresentationDiagram anObject)
        {
            var contextDictionary = new Dictionary<string, object>
            {
                { "LayoutName", this.reportDef.LayoutName },
                { "LayouterDefName", anObject.LayouterDefName },
                { "ItemSizeName", this.reportDef.ItemSizeName },
                { "FormatName", this.reportDef.FormatName },
                { "IsLandscape", this.reportDef.IsLandscape },
                { "edgeBundlingStrength", this.edgeBundlingStrength },
                { "edgeBundlingQuality", this.edgeBundlingQuality },
                { "edgeBundlingEnabled", this.edgeBundlingEnabled },
                { "ConnectorsBusRouting", this.reportDef.ConnectorsBusRouting },
                { "busOrientation", this.busOrientation.ToString() },
                { "busesCount", this.busesCount }
            };

            // The settings dictionary is serialized and wrapped under the single settings key.
            return new Dictionary<string, string> {{ SettingsContextDictionaryKey, SettingsSerializer.SerializeObject(contextDictionary) } };
        }

        /// <summary>
        /// Performs the same save steps as OnOpenPresentationDiagram, then asks the client to open
        /// the designer on the saved diagram.
        /// </summary>
        private void ExecuteChangeLayout(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            AlfaDiagram aDiag = anObject.Diagram;
            if (aDiag == null)
            {
                return;
            }

            var aDiagManager = aDiag.DiagramManager as AlfaDiagramManager;
            if (aDiagManager == null)
            {
                return;
            }

            AlfaReference diagramRef = GetOrCreateDiagramRef();
            if (AlfaReference.IsNullOrEmpty(diagramRef))
            {
                return;
            }

            aDiag.Name = wj.Name;
            aDiag.Reference = diagramRef;
            aDiag.ClassName = DiagramClassName;
            aDiag.Modified = true;
            aDiag.DiagramDefName = DiagramClassName;
            aDiag.KeepSemanticIntegrity = false;

            AlfaDiagramAttributes da = aDiag.Attributes;
            da.StraitConnection = false;
            da.RescanOnLoad = false;
            da.SaveWorkInProgress = false;

            foreach (AlfaDiagramObject aObj in aDiag.Objects)
            {
                aObj.HiddenInternal = false;
            }

            aDiagManager.SaveRuntimeDiagram(aDiag, Cntx.ModelSource);

            string contextSettingsJson = SettingsSerializer.SerializeObject(this.GatherCurrentFilterContextSettings(anObject));
            var newDiagInstance = Cntx.GetInstanceForUpdate(diagramRef);
            newDiagInstance.PutValue(ContextDataPropName, contextSettingsJson);

            bool shareLayout = reportDef.IsSavedDiagramShared && this.HasEditRightsOnBaseObject;
            newDiagInstance.PutValue(IsSharedPropName, shareLayout);

            anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, diagramRef, AlfaDiagramOpenInfo.OpenMode.Plain);
            anInfo.NextOperation = ButtonOperation.Design_OpenPresentationDiagram;
            // The diagram is parked in the field and removed from the presentation object, so the
            // rebuild that follows returns it unchanged.
            bSkipGetData = true;
            this.savedDiagram = aDiag;
            anObject.Diagram = null;
        }

        /// <summary>
        /// Expects the settings entry written by GatherCurrentFilterContextSettings; the dictionary
        /// indexer throws if it is absent.
        /// </summary>
        private Dictionary<string, object> GetFilterSettingsFromSavedContextData(IDictionary<string, string> aContextDataDictionary)
        {
            string serializedSettings = aContextDataDictionary[SettingsContextDictionaryKey];
            return SettingsSerializer.DeserializeObject<Dictionary<string, object>>(serializedSettings);
        }

        /// <summary>
        /// Compares each stored setting with the current one; strings must match exactly, bundling
        /// numbers count only when bundling is enabled, and stored settings without the
        /// ConnectorsBusRouting key skip the bus checks.
        /// </summary>
        private bool IsSameLayout(AlfaPresentationDiagram anObject, IDictionary<string, string> aContextDataDictionary)
        {
            if (((AlfaView)anObject.View) == null)
            {
                return false;
            }

            var contextDictionary = GetFilterSettingsFromSavedContextData(aContextDataDictionary);
            if (!String.Equals((string)contextDictionary["LayoutName"], this.reportDef.LayoutName, StringComparison.InvariantCulture))
            {
                return false;
            }
            if (!String.Equals((string)contextDictionary["LayouterDefName"], anObject.LayouterDefName, StringComparison.InvariantCulture))
            {
                return false;
            }
            if (!String.Equals((string)contextDictionary["ItemSizeName"], this.reportDef.ItemSizeName, StringComparison.InvariantCulture))
            {
                return false;
            }
            if (!String.Equals((string)contextDictionary["FormatName"], this.reportDef.FormatName, StringComparison.InvariantCulture))
            {
                return false;
            }
            if ((bool)contextDictionary["IsLandscape"] != this.reportDef.IsLandscape)
            {
                return false;
            }
            if ((bool)contextDictionary["edgeBundlingEnabled"] != this.edgeBundlingEnabled)
            {
                return false;
            }
            if (this.edgeBundlingEnabled)
            {
                // Doubles are compared with a 0.00001 tolerance: stored 0.5 and current 0.500004
                // differ by 0.000004 and match.
                if (Math.Abs((double)contextDictionary["edgeBundlingStrength"] - this.edgeBundlingStrength) > 0.00001)
                {
                    return false;
                }
                if (Math.Abs((double)contextDictionary["edgeBundlingQuality"] - this.edgeBundlingQuality) > 0.00001)
                {
                    return false;
                }
            }

            if (contextDictionary.TryGetValue("ConnectorsBusRouting", out object val))
            {
                if (this.reportDef.ConnectorsBusRouting != (bool)val)
                {
                    return false;
                }

                if (reportDef.ConnectorsBusRouting)
                {
                    if (this.busOrientation != (BusOrientation)Enum.Parse(typeof(BusOrientation), (string)contextDictionary["busOrientation"]))
                    {
                        return false;
                    }

                    // Stored as Int64 after JSON deserialization, so it is unboxed as long before
                    // narrowing to int.
                    if (this.busesCount != (int)(long)contextDictionary["busesCount"])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes the first saved layout matching the current key and rescans the GUI so the
        /// diagram is rebuilt without it.
        /// </summary>
        private void ExecuteDeleteLayout(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            AlfaReference instRef = GetSavedDiagramRef();
            if (AlfaReference.IsNullOrEmpty(instRef))
            {
                return;
            }
            
            // Remove the instance from the DB
            Cntx.DeleteInstance(instRef);
            anInfo.RescanGUIAfterExecution = true;
        }
        
        /// <summary>
        /// In one report, the layout for nodes together with the connections is identified
        /// by the report reference because layout will apply to the item set defined by
        /// the report's queries. If the diagram is shared among the users, which have edit
        /// rights to the report, the user reference is omitted.
        /// Additionally, if the report has a master object (when the report is used within
        /// a class), the reference value to the master object is also used as part
        /// of the identifier so the layout can differ from object to object.
        /// </summary>
        /// <returns>Query string to use within the WHERE clause.</returns>
        private string DiagramWhereClause
        {
            get
            {
                string whereClause;
                // Without a base object: this report, the current user, and a master object that
                // is null or empty.
                if (AlfaReference.IsNullOrEmpty(this.artifactRef))
                {
                    string masterObjClause = $" (OR {MasterObjectPropName} IS NULL {MasterObjectPropName} = {AlfaReference.Empty.ToSqlString()} )";

                    whereClause = $"( AND {ReportRefPropName} = {wj.Reference.ToSqlString()} {UserRefPropName} = {Cntx.GetCurrentUser().Reference.ToSqlString()} {masterObjClause} )";
                }
                else
                {
                    // With a base object: this report and that master object, and either the
                    // current user's layout or a shared one; the clause uses prefix form, as in "(
                    // AND ReportRef = r ( MASTEROBJECT = m ) ( OR UserRef = u ( AND IsShared IS
                    // NOT NULL IsShared = true ) ) )".
                    string masterObjClause = String.Concat("( ", MasterObjectPropName, " = ", this.artifactRef.ToSqlString(), " )");
                    string sharedClause = String.Concat("( AND ", IsSharedPropName, " IS NOT NULL ",
                        IsSharedPropName, " = true", " )");
                    string userRefClause = String.Concat("( OR ", UserRefPropName, " = ",
                        Cntx.GetCurrentUser().Reference.ToSqlString(), " ", sharedClause, " )");

                    whereClause = $@"( AND {ReportRefPropName} = {wj.Reference.ToSqlString()} {masterObjClause} {userRefClause} )";
                }

                return whereClause;
            }
        }

        /// <summary>
        /// Query on the saved-layout class that fetches the diagramShowProps columns for rows
        /// matching DiagramWhereClause.
        /// </summary>
        private AlfaSql CreateFetchDiagramQuery()
        {
            return new AlfaSql(
                DiagramClassName, this.diagramShowProps, IsSharedPropName)
            {
                Where = DiagramWhereClause
            };
        }

        /// <summary>
        /// Uses only the first row, so when a personal and a shared layout both match, the row
        /// order of the query result decides; empty ContextData yields a null context.
        /// </summary>
        private Tuple<AlfaReference, SavedDiagramSupplement> ReadDiagramData()
        {
            var fetchQuery = CreateFetchDiagramQuery();
            var ds = Cntx.GetDataSet(fetchQuery);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                var row = ds[0];
                string serializedObject = row.GetString(ds.GetColIndex(ContextDataPropName));
                var context = serializedObject.HasContent() ? SettingsSerializer.DeserializeObject<Dictionary<string, string>>(serializedObject) : null;
                bool isShared = row.GetBool(ds.GetColIndex(IsSharedPropName));
                var creatorRef = row.GetReference(ds.GetColIndex(UserRefPropName));
                return new Tuple<AlfaReference, SavedDiagramSupplement>(row.Reference, new SavedDiagramSupplement { CreatorRef = creatorRef, DiagramContext = context, IsShared = isShared });
            }

            return new Tuple<AlfaReference, SavedDiagramSupplement>(null, null);
        }

        /// <summary>
        /// Same query as ReadDiagramData but returns just the first row's reference, or null.
        /// </summary>
        private AlfaReference GetSavedDiagramRef()
        {
            var fetchQuery = CreateFetchDiagramQuery();
            var ds = Cntx.GetDataSet(fetchQuery);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                return ds[0].Reference;
            }

            return null;
        }

        /// <summary>
        /// Returns the first matching saved layout, or creates one holding the report, current user
        /// and base object; ContextData and IsShared are written later by the callers.
        /// </summary>
        private AlfaReference GetOrCreateDiagramRef()
        {
            AlfaReference diagramRef = GetSavedDiagramRef();
            if (!AlfaReference.IsNullOrEmpty(diagramRef))
            {
                return diagramRef;
            }

            AlfaInstance diagramInstance = Cntx.CreateInstance(DiagramClassName);
            diagramInstance.PutValue(ReportRefPropName, wj.Reference);
            diagramInstance.PutValue(UserRefPropName, Cntx.GetCurrentUser().Reference);
            diagramInstance.PutValue(MasterObjectPropName, this.artifactRef);
            if (diagramInstance == null)
            {
                return null;
            }

            return diagramInstance.Reference;
        }
        
        /// <summary>
        /// Builds items from node rows with group fetching on, then applies indicator rules to them
        /// and adds the rules to the legend; the context gives rules the presentation object, base
        /// and context references.
        /// </summary>
        private ICollection<NodeArcReportItem> CreateReportItems(AlfaPresentationObject anObject,
            AlfaDataSet aNodeDs)
        {
            var factory = new NodeArcItemFactory(aNodeDs, this);

            var items = new ArrayList();
            foreach (var gItem in factory.GetItems(aNodeDs.Rows.Enumerate(), true))
            {
                items.Add(gItem);
            }

            NodeArcReportContext context = new NodeArcReportContext(Cntx)
            {
                PresentationObject = anObject,
                BaseReference = artifactRef,
                ContextReference = anObject.ContextReference
            };
            if (reportDef.IndicatorRules.Count > 0)
            {
                ReportIndicatorRuleManager rulesMan = new ReportIndicatorRuleManager(Cntx, context, true);
                rulesMan.Init();
                rulesMan.InitRules(reportDef.IndicatorRules);
                rulesMan.ApplyRules(items);

                if (reportDef.ShowLegend && legend != null)
                {
                    ReportIndicatorRule.AddToLegend(legend, reportDef.IndicatorRules);
                }
            }

            // The ArrayList handed to the rule manager is cast back to typed items for rendering.
            return items.Cast<NodeArcReportItem>().ToArray();
        }

        /// <summary>
        /// Creates one horizontal legend group per collection group with as many columns as
        /// entries, so each group shows on one row.
        /// </summary>
        private void CreateDiagramLegendContent()
        {
            if (!reportDef.ShowLegend || legend == null)
            {
                return;
            }

            foreach (var group in legendCollection)
            {
                AlfaPOLegendGroup legendGroup = legend.CreateGroup(group.Key);
                legendGroup.Layout = AlfaPOLegendLayoutType.Horizontal;

                Dictionary<string, LegendItemDescrBase> items = group.Value;
                legendGroup.ColumnCount = items.Count;
                foreach (var legendItem in items)
                {
                    legendItem.Value.AddToLegendGroup(legendItem.Key, legendGroup);
                }
            }
        }

        /// <summary>
        /// The compact pseudo size only sets isTiny and keeps the current width and height; a named
        /// size found in the stored definitions supplies width, height and tiny flag; otherwise
        /// nothing changes.
        /// </summary>
        private void SetItemSize()
        {
            if (reportDef.ItemSizeName == CompactItemName)
            {
                isTiny = true;
                return;
            }

            var itemSize = reportDef.ItemSizeName.HasContent()
                ? DiagramInformationFlowDef.GetFromDB(Cntx).SizeDefs
                    .Cast<UserItemSizeDef>().FirstOrDefault(el => el.Name == reportDef.ItemSizeName)
                : null;
            if (itemSize != null)
            {
                itemWidth = itemSize.Width;
                itemHeight = itemSize.Height;
                isTiny = itemSize.Tiny;
            }
        }

        /// <summary>
        /// Places nodes on a circle spanning the whole diagram; an empty item list yields an empty
        /// map.
        /// </summary>
        private IDictionary<AlfaReference, AlfaDiagramUserItem> CreateAndRenderDiagramNodes(AlfaDiagram aDiagram,
            ICollection<NodeArcReportItem> items)
        {
            if (!items.Any())
            {
                return new Dictionary<AlfaReference, AlfaDiagramUserItem>();
            }

            AlfaDRect rect = new AlfaDRect(new AlfaDPoint(0, 0), new AlfaDSize(aDiagram.Width, aDiagram.Height));
            INodeArcLayouter itemsLayouter = new StandardCondensedLayouter(items, this, rect);
            return RenderDiagramNodes(aDiagram, items, itemsLayouter);
        }

        /// <summary>
        /// Places nodes on a grid inside the area already occupied by the diagram's objects.
        /// </summary>
        private IDictionary<AlfaReference, AlfaDiagramUserItem> AddMoreDiagramNodes(AlfaDiagram aDiagram,
            ICollection<NodeArcReportItem> items)
        {
            if (!items.Any())
            {
                return new Dictionary<AlfaReference, AlfaDiagramUserItem>();
            }

            AlfaDRect rect = DiagramUtility.GetDiagramOccupiedRectangle(aDiagram);
            INodeArcLayouter itemsLayouter = new SequentialLayouter(items, this, rect);
            return RenderDiagramNodes(aDiagram, items, itemsLayouter);
        }

        /// <summary>
        /// Creates a node for each item and for each child, placing children inside their parent
        /// node; each node, child or not, takes the next position from the layouter.
        /// </summary>
        private IDictionary<AlfaReference, AlfaDiagramUserItem> RenderDiagramNodes(AlfaDiagram aDiagram, 
            ICollection<NodeArcReportItem> items, INodeArcLayouter layouter)
        {
            // Maps reference to the first node created for it; a later item with the same
            // reference still gets a node, but arcs attach to the first.
            var reportNodes = new Dictionary<AlfaReference, AlfaDiagramUserItem>();
            DiagramNodeFactory nodeFactory = new DiagramNodeFactory(aDiagram, this, Cntx.ModelSource.DiagramManager,
                reportDef.ItemSizeName);
            string childNodeSizeName = reportDef.GroupingDef.ChildNodeInitialSizeName.HasContent() ? reportDef.GroupingDef.ChildNodeInitialSizeName : reportDef.ItemSizeName;
            // The child factory is created lazily, only when some item has children, and uses the
            // grouping definition's child size name when set.
            Lazy<DiagramNodeFactory> childItemsNodeFactory = new Lazy<DiagramNodeFactory>(() => new DiagramNodeFactory(aDiagram, this, Cntx.ModelSource.DiagramManager, childNodeSizeName));

            foreach (var item in items)
            {
                var node = makeNodeFromItem(item, nodeFactory);
                if (item.Children != null)
                {
                    foreach (var child in item.Children)
                    {
                        AlfaDiagramUserItem kidNode = makeNodeFromItem(child, childItemsNodeFactory.Value);
                        kidNode.NodeInNodeContainingUserItem = node;
                    }
                }
            }

            return reportNodes;

            AlfaDiagramUserItem makeNodeFromItem(NodeArcReportItem item, DiagramNodeFactory aNodeFactory)
            {
                AlfaDPoint center = layouter.GetNextItemCenterPoint();
                AlfaDiagramUserItem node = aNodeFactory.CreateNode(center, item);
                AlfaReference itemRef = item.Reference;
                if (!reportNodes.ContainsKey(itemRef))
                {
                    reportNodes.Add(itemRef, node);
                }

                // The item takes the node's corner rounding before rendering, and counts as
                // rounded when that value is above zero.
                item.RoundSize = (int)node.RoundSize;
                item.Rounded = item.RoundSize > 0;
                item.RenderToDiagramItem(node, true, true, false, 1.0, true, reportDef.ItemIndicatorsFillPolicy);

                AlfaDiagramContainerShape contShape = node.Shape as AlfaDiagramContainerShape;
                // Container shapes are flagged as having custom content.
                if (contShape != null) contShape.CustomContent = true;
                return node;
            }
        }

        /// <summary>
        /// Passes arc creation to a new ArcFactory; the optional filter limits arcs to pairs of
        /// nodes both in the set.
        /// </summary>
        private void CreateArcs(AlfaDiagram aDiagram, AlfaDataSet anArcDs,
            IDictionary<AlfaReference, AlfaDiagramUserItem> aReportNodes, ISet<AlfaReference> aFilterNodeRefs = null)
        {
            var factory = new ArcFactory(anArcDs, this);
            factory.CreateArcs(aDiagram, aReportNodes, aFilterNodeRefs);
        }

        /// <summary>
        /// Returns null when the column is absent, the value is empty or it cannot be parsed as an
        /// HTML color, so callers can tell an unset color from a set one.
        /// </summary>
        private static Color? GetNullableColor(AlfaDataSetRow aRow, int aColumnIndex)
        {
            if (aColumnIndex < 0)
            {
                return null;
            }

            string colorValue = aRow.GetString(aColumnIndex);
            if (colorValue.IsEmptyOrNull())
            {
                return null;
            }

            try
            {
                return AlfaColorTranslator.FromHtml(colorValue);
            }
            catch
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Returns the parsed HTML color or the default: "#FF0000" gives red, while an empty value,
        /// an absent column or an unparsable string gives aDefaultColor.
        /// </summary>
        private static Color GetColorFromDataSetRow(AlfaDataSetRow aRow, int aColumnIndex, Color aDefaultColor)
        {
            if (aColumnIndex >= 0)
            {
                var colorValue = aRow.GetString(aColumnIndex);
                if (!colorValue.IsEmptyOrNull())
                {
                    try
                    {
                        return AlfaColorTranslator.FromHtml(colorValue);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }

            return aDefaultColor;
        }

        /// <summary>
        /// Accepts only AQL or a native SELECT statement and throws otherwise; the data set is
        /// fetched with the base object and context reference as parameters.
        /// </summary>
        private AlfaDataSet GetDataSet(AlfaPresentationObject anObject, ReportQueryDef aQueryDef)
        {
            string query = aQueryDef.Query;
            if (!AlfaSqlParser.IsAQL(query) && !NativeSqlParser.IsSelectStatement(query, Cntx.ModelSource, null))
            {
                throw new AlfaSolutionException(SolTr.Translate("Only SELECT SQL statements are allowed."));
            }

            return SqlReportHelper.GetReportDataSet(wj, anObject, aQueryDef, true, artifactRef, anObject.ContextReference, Cntx, false);
        }

        /// <summary>
        /// Parses the column text as an integer, else falls back to GetInt: "3" gives 3, while
        /// "3.5" fails the parse and goes to GetInt.
        /// </summary>
        private static Func<AlfaDataSetRow, int, int> StringColumnToIntConverter = (row, i) =>
        {
            int value;
            return int.TryParse(row.GetString(i), out value) ? value : row.GetInt(i);
        };

        /// <summary>
        /// Stored settings, shared flag and creator read from a saved-layout row.
        /// </summary>
        class SavedDiagramSupplement
        {
            internal IDictionary<string, string> DiagramContext;

            internal bool IsShared;

            internal AlfaReference CreatorRef;
        }

        /// <summary>
        /// Newtonsoft JSON with default settings and no type names, so dictionaries of objects come
        /// back holding string, bool, long and double values.
        /// </summary>
        private static class SettingsSerializer
        {
            private static JsonSerializerSettings serializerSettings => new JsonSerializerSettings();

            internal static string SerializeObject(object anObj)
            {
                return JsonConvert.SerializeObject(anObj, Newtonsoft.Json.Formatting.None, serializerSettings);
            }

            internal static T DeserializeObject<T>(string aSerializedStr)
            {
                return JsonConvert.DeserializeObject<T>(aSerializedStr, serializerSettings);
            }
        }

        /// <summary>
        /// Returns the references of nodes in the first diagram that have no node with the same
        /// reference in the second.
        /// </summary>
        private ISet<AlfaReference> GetRefsOfMissingNodes(AlfaDiagram aDiagramToExamine, AlfaDiagram aModelDiagram)
        {
            var existingRefs = aModelDiagram.Objects.OfType<AlfaDiagramUserItem>()
                .Select(n => n.ObjRef).ToHashSet();
            return aDiagramToExamine.Objects.OfType<AlfaDiagramUserItem>().Select(n => n.ObjRef)
                .Where(r => !existingRefs.Contains(r)).ToHashSet();
        }

        /// <summary>
        /// Supplies node center points one at a time, in the order nodes are rendered.
        /// </summary>
        interface INodeArcLayouter
        {
            AlfaDPoint GetNextItemCenterPoint();
        }

        /// <summary>
        /// Spaces nodes evenly on a circle; for an 800x600 rectangle at the origin with 50x20 items
        /// the radius is min(600-10-20-4, 800-50-4)/2 = 283 and the center is (308, 293); callers
        /// return before construction when there are no items.
        /// </summary>
        class StandardCondensedLayouter : INodeArcLayouter
        {
            private double _r;
            private double _centerX;
            private double _centerY;
            private double _currentItemAngle;
            private double _angleIncrement;

            internal StandardCondensedLayouter(ICollection<NodeArcReportItem> items, NodeArcReport aReport, AlfaDRect aLayoutRect)
            {
                _r = Math.Min(aLayoutRect.Height - topMargin - aReport.itemHeight -
                              minRowSpace * 2,
                    aLayoutRect.Width - aReport.itemWidth - minColumnSpace * 2) / 2;

                _centerX = _r + aLayoutRect.Left + aReport.itemWidth / 2;
                _centerY = _r + aLayoutRect.Top + aReport.itemHeight / 2;
                // With four items the step is a quarter turn, so the first center is (591, 293)
                // and the next three follow at 90 degree steps.
                _angleIncrement = 2 * Math.PI / items.Count;
                _currentItemAngle = 0.0;
            }

            public AlfaDPoint GetNextItemCenterPoint()
            {
                AlfaDPoint center = new AlfaDPoint(
                    _centerX + _r * Math.Cos(_currentItemAngle),
                    _centerY + _r * Math.Sin(_currentItemAngle));

                // The angle advances after each call, so children that also request points use up
                // further steps beyond the top-level count.
                _currentItemAngle += _angleIncrement;

                return center;
            }
        }

        /// <summary>
        /// Places nodes row by row with 2 units of spacing, starting a new row when the next node
        /// would cross the right edge and returning to the top row once past the bottom, so later
        /// nodes can overlap earlier ones.
        /// </summary>
        class SequentialLayouter : INodeArcLayouter
        {
            private AlfaDRect _rect;
            private double _currentX;
            private double _currentY;
            private double _incrementX;
            private double _incrementY;
            private double _top;
            private double _left;
            private double _itemHalfWidth;
            private double _itemHalfHeight;

            internal SequentialLayouter(ICollection<NodeArcReportItem> items, NodeArcReport aReport, AlfaDRect aLayoutRect)
            {
                _rect = new AlfaDRect(aLayoutRect);
                _itemHalfWidth = aReport.itemWidth / 2;
                _itemHalfHeight = aReport.itemHeight / 2;

                _currentX = _rect.Left + _itemHalfWidth;
                _currentY = _rect.Top + _itemHalfHeight;
                _top = _currentY;
                _left = _currentX;

                _incrementX = aReport.itemWidth + 2;
                _incrementY = aReport.itemHeight + 2;
            }

            public AlfaDPoint GetNextItemCenterPoint()
            {
                AlfaDPoint center = new AlfaDPoint(_currentX, _currentY);

                // For a rectangle 200 wide at x 0 with 50-wide items, centers are 25, 77 and 129;
                // the next would be 181, whose right edge 206 passes 200, so the row wraps.
                _currentX += _incrementX;
                if (_currentX + _itemHalfWidth > _rect.Right)
                {
                    _currentX = _left;
                    _currentY += _incrementY;
                    if (_currentY + _itemHalfHeight > _rect.Bottom)
                    {
                        _currentY = _top;
                    }
                }

                return center;
            }
        }

        /// <summary>
        /// Column indices of an arrow's style and size; -1 means the definition's default arrow
        /// applies.
        /// </summary>
        private class ArrowColIdx
        {
            internal int StyleColIndex;

            internal int SizeColIndex;
        }

        /// <summary>
        /// Creates links from arc rows; column indices are resolved once on first use, and an index
        /// of -1 for an optional column means the definition's default is used.
        /// </summary>
        class ArcFactory
        {
            #region fields
            private int arcFromRefColIndex;

            private int arcToRefColIndex;

            private int arcLabelColIndex;

            private int arcLabelPosColIndex;

            private int arcRefColIndex;

            private int arcColorColIndex;

            private int arcLabelBackColorColIndex;

            private int arcLabelBorderColorColIndex;

            private int arcLineStyleColIndex;

            private int arcLineWidthColIndex;

            private int arcLegendTextColIndex;

            private int arcLegendGroupColIndex;

            private int arcLabelTextColorColIndex;

            private int arcLabelTextSizeColIndex;

            private int arcViewColIndex;

            private int arcToolTipColIndex;

            private ArrowColIdx startArrowColIdx = new ArrowColIdx();

            private ArrowColIdx endArrowColIdx = new ArrowColIdx();

            private readonly NodeArcReportDef reportDef;

            private readonly AlfaDataSet arcDs;

            private readonly LegendCollection legendCollection;

            private bool bInitialized;

            /// <summary>
            /// Must equal the text MergeSavedDiagram checks to recognize labels created from data.
            /// </summary>
            internal const string FACTORY_CREATED_MARK = "Created by factory";

            /// <summary>
            /// Chosen in Initialize from the line width column's type.
            /// </summary>
            private Func<AlfaDataSetRow, int, int> columnToIntConverter;

            private static Func<AlfaDataSetRow, int, int> DefaultColumnToIntConverter = (row, i) => row.GetInt(i);
            #endregion fields

            #region constructor
            internal ArcFactory(AlfaDataSet anArcsDataSet, NodeArcReport aReport)
            {
                arcDs = anArcsDataSet;
                reportDef = aReport.reportDef;
                legendCollection = aReport.legendCollection;
            }
            #endregion constructor

            /// <summary>
            /// Creates one link per arc row whose end nodes were rendered; rows missing the start
            /// or end reference column make Initialize throw.
            /// </summary>
            internal void CreateArcs(AlfaDiagram aDiagram, IDictionary<AlfaReference, AlfaDiagramUserItem> aReportNodes, 
                ISet<AlfaReference> aFilterNodeRefs = null)
            {
                if (!bInitialized)
                {
                    Initialize();
                }

                var filterPredicate = new Func<AlfaReference, AlfaReference, bool>((a, b) => true);
                if (aFilterNodeRefs != null)
                {
                    filterPredicate = (a, b) => aFilterNodeRefs.Contains(a) && aFilterNodeRefs.Contains(b);
                }

                // Skips self-loops, arcs whose ends are not in the node map and arcs rejected by
                // the filter; duplicate rows yield duplicate links.
                var linkDataEnumerable = from row in arcDs.Rows.Enumerate()
                                         select new { row, nodeFrom = row.GetReference(arcFromRefColIndex) } into x
                                         select new { x.row, x.nodeFrom, nodeTo = x.row.GetReference(arcToRefColIndex) } into x
                                         where !x.nodeFrom.Equals(x.nodeTo) && aReportNodes.ContainsKey(x.nodeFrom) && aReportNodes.ContainsKey(x.nodeTo)
                                         && filterPredicate(x.nodeFrom, x.nodeTo)
                                         select new { NodeFrom = aReportNodes[x.nodeFrom], NodeTo = aReportNodes[x.nodeTo], x.row };

                foreach (var linkData in linkDataEnumerable)
                {
                    AlfaDataSetRow aRow = linkData.row;
                    // The link's own reference comes from the arc reference column when present,
                    // otherwise from the row reference.
                    AlfaReference arcInstanceRef = arcRefColIndex < 0 ? aRow.Reference : aRow.GetReference(arcRefColIndex);
                    AlfaDiagramUserLink aDiagUserLink = aDiagram.CreateConnection(linkData.NodeFrom, linkData.NodeTo, arcInstanceRef);
                    aDiagram.CreateConnectionPorts(aDiagUserLink);
                    aDiagUserLink.VisibleBackgroundShape = true;
                    aDiagUserLink.Source = AlfaDiagramUserLink.GenericLinkImage.ItemSource;
                    aDiagUserLink.ToolTip = arcToolTipColIndex < 0 ? string.Empty : aRow.GetString(arcToolTipColIndex, true) ?? string.Empty;
                    aDiagUserLink.NavigationUrl = arcViewColIndex < 0 ? string.Empty : aRow.GetString(arcViewColIndex) ?? string.Empty;

                    Color arcClr = GetColorFromDataSetRow(aRow, arcColorColIndex, reportDef.DefaultArcColor);

                    // The definition's width applies unless the width column exists and holds a
                    // value in this row.
                    int arcWidth = reportDef.DefaultArcLineWidth;
                    if (arcLineWidthColIndex >= 0 && aRow[arcLineWidthColIndex].Defined())
                    {
                        arcWidth = columnToIntConverter(aRow, arcLineWidthColIndex);
                    }

                    DashStyle style = GetEnumValueFromDataSetRow(aRow, arcLineStyleColIndex,
                        reportDef.DefaultArcLineStyle);
                    aDiagUserLink.PenAttr.Color = arcClr;
                    aDiagUserLink.PenAttr.Style = style;
                    aDiagUserLink.PenAttr.Width = arcWidth;
                    // The background uses the arc color too, so the link and its background shape
                    // share one color.
                    aDiagUserLink.BackColor = arcClr;

                    SetArcArrowStyle(aDiagUserLink.StartArrow, aRow, startArrowColIdx, reportDef.StartArrowDef);
                    SetArcArrowStyle(aDiagUserLink.EndArrow, aRow, endArrowColIdx, reportDef.EndArrowDef);

                    LinkDecoration arcDecoration = null;
                    // Labels are created only when the definition shows them, matching Initialize,
                    // which resolves label columns only in that case.
                    if (reportDef.ShowArcLabel)
                    {
                        arcDecoration = CreateArcLabel(aDiagram, aDiagUserLink, linkData.row);
                    }

                    // A legend entry needs both legend columns; label colors take precedence, and
                    // without a label the arc color is used for back and border.
                    if (reportDef.ShowLegend && arcLegendTextColIndex >= 0 && arcLegendGroupColIndex >= 0)
                    {
                        string legText = aRow.GetString(arcLegendTextColIndex, true);
                        string legGroup = aRow.GetString(arcLegendGroupColIndex, true);
                        legendCollection.AddLegendItem(legGroup, legText, aDiagUserLink, arcDecoration?.TextColor ?? Color.Empty,
                            arcDecoration?.BackColor ?? arcClr, arcDecoration?.BorderColor ?? arcClr);
                    }
                }
            }

            /// <summary>
            /// Looks up the style and size columns for one arrow, named from the definition's arrow
            /// prefix.
            /// </summary>
            private void GetArrowDefColIndices(AlfaDataSet aDs, ArrowColIdx anIndexData, string anArrowPrefix)
            {
                anIndexData.StyleColIndex =
                    aDs.GetColIndex(reportDef.GetArrowColumnName(NodeArcReportDef.DefArrowStyleColumnEnding,
                        anArrowPrefix));
                anIndexData.SizeColIndex =
                    aDs.GetColIndex(reportDef.GetArrowColumnName(NodeArcReportDef.DefArrowSizeColumnEnding,
                        anArrowPrefix));
            }

            /// <summary>
            /// Start and end reference columns are required and throw when missing; every other
            /// column is optional and yields -1 when absent.
            /// </summary>
            private void Initialize()
            {
                string colName = reportDef.GetColumnName(NodeArcReportDef.DefStartNodeRefColumn);
                arcFromRefColIndex = arcDs.GetColIndex(colName);
                if (arcFromRefColIndex < 0)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Arc start reference column '" + colName +
                                                                    "' was not found in the data set"));
                }

                colName = reportDef.GetColumnName(NodeArcReportDef.DefEndNodeRefColumn);
                arcToRefColIndex = arcDs.GetColIndex(colName);
                if (arcToRefColIndex < 0)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Arc end reference column '" + colName +
                                                                    "' was not found in the data set"));
                }

                if (reportDef.ShowArcLabel)
                {
                    arcLabelColIndex = arcDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefArcLabelColumn));
                    arcLabelPosColIndex =
                        arcDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefArcLabelPositionColumn));
                }

                arcRefColIndex = arcDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefArcRefColumn));
                arcColorColIndex = arcDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefArcColorColumn));
                arcLabelBackColorColIndex =
                    arcDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefArcLabelBackColorColumn));
                arcLabelTextColorColIndex =
                    arcDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefArcLabelTextColorColumn));
                arcLabelTextSizeColIndex =
                    arcDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefArcLabelTextSizeColumn));
                arcLabelBorderColorColIndex =
                    arcDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefArcLabelBorderColorColumn));
                arcLineStyleColIndex = arcDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefArcLineStyleColumn));
                arcViewColIndex = arcDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefArcViewColumn));
                arcToolTipColIndex = arcDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefArcToolTipColumn));

                arcLineWidthColIndex = arcDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefArcLineWidthColumn));
                // Integer and string width columns go through the parsing converter; other column
                // types are read with GetInt.
                if (arcLineWidthColIndex >= 0)
                {
                    var arcLineWidthType = arcDs.GetColumnType(arcLineWidthColIndex);
                    columnToIntConverter =
                        arcLineWidthType == AlfaValueType.Integer || arcLineWidthType == AlfaValueType.String
                            ? StringColumnToIntConverter
                            : DefaultColumnToIntConverter;
                }
                else
                {
                    columnToIntConverter = DefaultColumnToIntConverter;
                }

                if (reportDef.ShowLegend)
                {
                    arcLegendTextColIndex =
                        arcDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefArcLegendTextColumn));
                    arcLegendGroupColIndex =
                        arcDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefArcLegendGroupColumn));
                }

                GetArrowDefColIndices(arcDs, startArrowColIdx, NodeArcReportDef.StartArrowPropPrefix);
                GetArrowDefColIndices(arcDs, endArrowColIdx, NodeArcReportDef.EndArrowPropPrefix);
                bInitialized = true;
            }

            /// <summary>
            /// Adds a label only when the label column exists and the row's text is not empty; each
            /// label attribute falls back to the definition's default.
            /// </summary>
            private LinkDecoration CreateArcLabel(AlfaDiagram aDiagram, AlfaDiagramUserLink anArc, AlfaDataSetRow aRow)
            {
                if (arcLabelColIndex < 0)
                {
                    return null;
                }

                string labelText = aRow.GetString(arcLabelColIndex, true);
                if (!labelText.IsEmptyOrNull())
                {
                    AlfaDecorationPosition labelPos = GetEnumValueFromDataSetRow(aRow, arcLabelPosColIndex,
                        reportDef.DefaultArcLabelPosition);
                    Color arcLabClr = GetColorFromDataSetRow(aRow, arcLabelBackColorColIndex,
                        reportDef.DefaultArcLabelBackColor);
                    Color labelTextClr = GetColorFromDataSetRow(aRow, arcLabelTextColorColIndex,
                        reportDef.DefaultArcLabelTextColor);
                    // When the label text size column exists and that row has a value, it is
                    // used; otherwise the default size applies.
                    float labelTextSize = arcLabelTextSizeColIndex >= 0 && aRow[arcLabelTextSizeColIndex].Defined()
                        ? (float)aRow.GetReal(arcLabelTextSizeColIndex)
                        : defaultArcLabelFontSize;
                    Color labelBorderClr = GetColorFromDataSetRow(aRow, arcLabelBorderColorColIndex,
                        reportDef.DefaultArcLabelBorderColor);
                    // The label size is set on the link's text attributes, not on the decoration.
                    anArc.TextAttr.Size = labelTextSize;
                    var linkDecoration = new LinkDecoration
                    {
                        BorderColor = labelBorderClr,
                        Position = labelPos,
                        Text = labelText,
                        BackColor = arcLabClr,
                        TextColor = labelTextClr
                    };

                    // The decoration's text box is expected to be the last attached box, which is
                    // marked so a later merge can recognize it.
                    aDiagram.SetLinkDecoration(anArc, linkDecoration, "Decoration Box");

                    ((AlfaDiagramTextBox)anArc.AttachedBoxes[anArc.AttachedBoxes.Count - 1]).Data =
                        FACTORY_CREATED_MARK;

                    return linkDecoration;
                }

                return null;
            }

            /// <summary>
            /// Style and size are each read from their own column, falling back to the arrow
            /// definition's defaults.
            /// </summary>
            private void SetArcArrowStyle(AlfaLinkArrow anArrow, AlfaDataSetRow aRow, ArrowColIdx anIndices,
                NodeArcReportDef.ArcArrowDef anArrowDef)
            {
                var style = GetEnumValueFromDataSetRow(aRow, anIndices.StyleColIndex, anArrowDef.DefaultArrowStyle);
                var size = GetEnumValueFromDataSetRow(aRow, anIndices.SizeColIndex, anArrowDef.DefaultArrowSize);

                anArrow.Style = style;
                anArrow.Size = size;
            }

            /// <summary>
            /// Parses a string column into an enum: "Dash" gives DashStyle.Dash, while "dash", an
            /// empty value or an absent column gives the default, since this Enum.TryParse call is
            /// case-sensitive.
            /// </summary>
            private static T GetEnumValueFromDataSetRow<T>(AlfaDataSetRow aRow, int aColIndex, T aDefaultValue)
                    where T : struct
            {
                if (aColIndex < 0)
                {
                    return aDefaultValue;
                }

                if (!Enum.TryParse(aRow.GetString(aColIndex), out T val))
                {
                    return aDefaultValue;
                }

                return val;
            }
        }

        /// <summary>
        /// Creates diagram nodes for items, choosing node size and toolbox source from the size
        /// name given at construction and from the items' own sources.
        /// </summary>
        class DiagramNodeFactory
        {
            private readonly AlfaDiagram _diagram;

            private readonly AlfaDiagramManager _dm;
            private readonly double _itemHeight;
            private readonly double _itemWidth;
            private readonly bool _fullSizeItem;
            private readonly bool _itemSizeNameDefined;
            private readonly double _defaultItemWidth;
            private readonly double _defaultItemHeight;
            private readonly string _tinyItemSource;
            private readonly bool _isInNodeRenderingEnabled;

            internal DiagramNodeFactory(AlfaDiagram aDiagram, NodeArcReport aParentReport, AlfaDiagramManager aDiagramManager, string anItemSizeName)
            {
                _diagram = aDiagram;

                // A stored size definition supplies width, height and the tiny flag; an empty or
                // unknown name leaves full-size nodes with no defined size.
                if (anItemSizeName.HasContent())
                {
                    var itemSize = DiagramInformationFlowDef.GetFromDB(aParentReport.Cntx).GetItemSizeDef(anItemSizeName);
                    if (itemSize != null)
                    {
                        _itemHeight = itemSize.Height;
                        _itemWidth = itemSize.Width;
                        _fullSizeItem = !itemSize.Tiny;
                        _itemSizeNameDefined = true;
                    }
                    else
                    {
                        _fullSizeItem = true;
                        _itemSizeNameDefined = false;
                    }
                }
                else
                {
                    _fullSizeItem = true;
                    _itemSizeNameDefined = false;
                }

                if (!_fullSizeItem)
                {
                    // The tiny source is chosen only for tiny sizes: the compact source for the
                    // compact pseudo name, the tiny source otherwise.
                    _tinyItemSource = anItemSizeName == CompactItemName ? CompactItemSource : TinyItemSource;
                }

                // Report-level width and height serve as the size when neither a defined size nor
                // the toolbox item decides it.
                _defaultItemHeight = aParentReport.itemHeight;
                _defaultItemWidth = aParentReport.itemWidth;
                _isInNodeRenderingEnabled = aParentReport.reportDef.EnableInNodeRendering;
                _dm = aDiagramManager;
            }

            private bool TrySettingNodeSizeFromItemSource(NodeArcReportItem anItem, ref double itemWidth,
                ref double itemHeight)
            {
                if (anItem.ItemSource.HasContent())
                {
                    AlfaDiagramObjectImage itemImg = AlfaDiagramObjectImage.FromItemSource(anItem.ItemSource);
                    AlfaDiagram anItemInTbx = _diagram.FindToolboxItem(itemImg.GroupName, itemImg.Name);
                    if (anItemInTbx != null && anItemInTbx.Height > 0 && anItemInTbx.Width > 0)
                    {
                        itemHeight = anItemInTbx.Height;
                        itemWidth = anItemInTbx.Width;
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// With in-node rendering the toolbox item's size wins, then the defined size;
            /// otherwise the defined size wins, then the toolbox item; in both cases the report
            /// default is the last resort.
            /// </summary>
            internal AlfaDiagramUserItem CreateNode(AlfaDPoint aCenter, NodeArcReportItem anItem)
            {
                var rct = new AlfaDRect(aCenter, new AlfaDSize(0, 0));
                var itemWidth = _defaultItemWidth;
                var itemHeight = _defaultItemHeight;

                // from V10.6: Node size setting has a priority if the item size is defined
                // to deal with ITPB-2784
                if (_isInNodeRenderingEnabled)
                {
                    if (!TrySettingNodeSizeFromItemSource(anItem, ref itemWidth, ref itemHeight) && _itemSizeNameDefined)
                    {
                        itemWidth = _itemWidth;
                        itemHeight = _itemHeight;
                    }
                }
                else if (_itemSizeNameDefined)
                {
                    itemWidth = _itemWidth;
                    itemHeight = _itemHeight;
                }
                else
                {
                    TrySettingNodeSizeFromItemSource(anItem, ref itemWidth, ref itemHeight);
                }

                // The zero-sized rectangle at the center grows by half the size each way: center
                // (100,50) with 50x20 becomes (75,40) to (125,60).
                rct.Inflate(itemWidth / 2, itemHeight / 2);

                AlfaDiagramUserItem node;
                // Full-size nodes use the item's own source; tiny nodes use the tiny toolbox item
                // and copy its size, pen and brush when that item exists.
                if (_fullSizeItem)
                {
                    node = _diagram.CreateNode(anItem.Reference, anItem.ItemSource, rct);
                }
                else
                {
                    AlfaDiagram tinyItemFromTB = _dm.GetToolboxItem(_tinyItemSource);
                    if (tinyItemFromTB != null)
                    {
                        rct.Height = tinyItemFromTB.Height;
                        rct.Width = tinyItemFromTB.Width;
                    }

                    node = _diagram.CreateNode(anItem.Reference, _tinyItemSource, rct);
                    if (tinyItemFromTB?.BackgroundShape != null)
                    {
                        node.PenAttr.Set(tinyItemFromTB.BackgroundShape.PenAttr);
                        node.Shape.BackBrushType = tinyItemFromTB.BackgroundShape.BackBrushType;
                        node.Shape.BackBrushDef.Set(tinyItemFromTB.BackgroundShape.BackBrushDef);
                    }
                }

                // The final rectangle is assigned again after creation.
                node.Box = rct;
                node.VisibleBackgroundShape = true;

                // An icon from the item is placed in the node's "Icon" area, with its mask color
                // set to the lowercase name of the window text color.
                if (!anItem.IconName.IsEmptyOrNull())
                {
                    node.SetIcon("Icon", anItem.IconName, false);
                    var nodeIcon = node.GetNode("Icon");
                    if (nodeIcon?.Image != null)
                    {
                        nodeIcon.Image.MaskColor = SystemColors.WindowText.Name.ToLowerInvariant();
                    }
                }

                // Group details exist only for items built with in-node rendering and group
                // fetching on, so child nodes never get them.
                var groupNodeDetails = anItem.GroupDetails;
                if (groupNodeDetails != null)
                {
                    node.NodeInNodeResizing = groupNodeDetails.NodeResizing;
                    node.NodeInNodeChildItemsAreaName = groupNodeDetails.ChildItemsAreaName;
                    node.NodeInNodeChildNodePadding = groupNodeDetails.ChildNodePadding;
                    node.NodeInNodeMaximalNumberOfChildNodes = groupNodeDetails.MaximalNumberOfChildNodes;
                    node.NodeInNodeMinimalChildNodeSize = groupNodeDetails.MinimalChildNodeSize;
                    node.NodeInNodeMaximalContainerNodeSize =
                        new AlfaDSize(groupNodeDetails.MaximalContainerNodeWidth,
                            groupNodeDetails.MaximalContainerNodeHeight);
                }

                return node;
            }
        }

        /// <summary>
        /// One label slot: a node data column and the area where its text is drawn.
        /// </summary>
        class NodeLabelColIdx
        {
            internal int LabelColIndex;

            internal string LabelAreaName = string.Empty;
        }

        /// <summary>
        /// Turns node rows into items; column indices are resolved in the constructor, and -1 marks
        /// a column that is absent or switched off by the definition.
        /// </summary>
        class NodeArcItemFactory
        { 
            private readonly int nodeRefColIndex;

            private readonly int nodeShapeColIndex;

            private readonly int nodeBackgroundColIndex;

            private readonly int nodeToolTipColIndex;

            private readonly int nodeLegendTextColIndex;

            private readonly int nodeLegendGroupColIndex;

            private readonly int nodeIconNameColIndex;

            private readonly int nodeViewColIndex;

            private readonly int nodeTextColorColIndex;
            private readonly int nodeResizingPolicyColIdx;
            private readonly int minimalChildNodeSizeColIdx;
            private readonly int maximalNumberOfChildNodesColIdx;
            private readonly int childNodePaddingColIdx;
            private readonly int containerAreaNameColIdx;
            private readonly int maximalNodeWidthColIdx;
            private readonly int maximalNodeHeightColIdx;

            private ICollection<NodeLabelColIdx> nodeLabelsColIndices = new NodeLabelColIdx[0];

            private IDictionary<AlfaReference, string> iconNamesHash;

            private readonly AlfaDataSet nodeDs;

            private readonly NodeArcReportDef reportDef;
            private readonly IAlfaContext _cntx;

            private readonly EqualityComparer<AlfaDataSetRow> rowComparer;

            private readonly LegendCollection legendCollection;

            internal NodeArcItemFactory(AlfaDataSet aNodeDs, NodeArcReport aReport)
            {
                nodeDs = aNodeDs;
                reportDef = aReport.reportDef;
                _cntx = aReport.Cntx;
                legendCollection = aReport.legendCollection;
                nodeRefColIndex = nodeDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefNodeRefColumn));
                nodeShapeColIndex = nodeDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefNodeShapeColumn));
                nodeBackgroundColIndex = nodeDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefNodeBackColorColumn));
                nodeToolTipColIndex = nodeDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefNodeToolTipColumn));
                nodeTextColorColIndex = nodeDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefNodeTextColorColumn));
                // Legend, icon and view columns are read only when the legend is shown; otherwise
                // their values are ignored.
                if (reportDef.ShowLegend)
                {
                    nodeLegendTextColIndex = nodeDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefNodeLegendTextColumn));
                    nodeLegendGroupColIndex =
                        nodeDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefNodeLegendGroupColumn));
                    nodeIconNameColIndex = nodeDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefNodeIconNameColumn));
                    nodeViewColIndex = nodeDs.GetColIndex(reportDef.GetColumnName(NodeArcReportDef.DefNodeViewColumn));
                }
                else
                {
                    nodeLegendTextColIndex = -1;
                    nodeLegendGroupColIndex = -1;
                    nodeIconNameColIndex = -1;
                    nodeViewColIndex = -1;
                }

                // Grouping columns are named by the grouping definition and read only with in-node
                // rendering; an unnamed or missing column gives -1.
                if (reportDef.EnableInNodeRendering)
                {
                    var groupingDef = reportDef.GroupingDef;
                    nodeResizingPolicyColIdx = groupingDef.NodeResizingModelColumnName.HasContent() ? nodeDs.GetColIndex(groupingDef.NodeResizingModelColumnName) : -1;
                    minimalChildNodeSizeColIdx = groupingDef.MinimalChildNodeSizeColumnName.HasContent() ? nodeDs.GetColIndex(groupingDef.MinimalChildNodeSizeColumnName) : -1;
                    maximalNumberOfChildNodesColIdx = groupingDef.MaximalNumberOfChildNodesColumnName.HasContent() ? nodeDs.GetColIndex(groupingDef.MaximalNumberOfChildNodesColumnName) : -1;
                    childNodePaddingColIdx = groupingDef.ChildNodePaddingColumnName.HasContent() ? nodeDs.GetColIndex(groupingDef.ChildNodePaddingColumnName) : -1;
                    containerAreaNameColIdx = groupingDef.ContainerAreaNameColumnName.HasContent() ? nodeDs.GetColIndex(groupingDef.ContainerAreaNameColumnName) : -1;
                    maximalNodeWidthColIdx = groupingDef.MaximalContainerNodeWidthColumnName.HasContent() ? nodeDs.GetColIndex(groupingDef.MaximalContainerNodeWidthColumnName) : -1;
                    maximalNodeHeightColIdx = groupingDef.MaximalContainerNodeHeightColumnName.HasContent() ? nodeDs.GetColIndex(groupingDef.MaximalContainerNodeHeightColumnName) : -1;
                }
                else
                {
                    nodeResizingPolicyColIdx = -1;
                    minimalChildNodeSizeColIdx = -1;
                    maximalNumberOfChildNodesColIdx = -1;
                    childNodePaddingColIdx = -1;
                    containerAreaNameColIdx = -1;
                    maximalNodeWidthColIdx = -1;
                    maximalNodeHeightColIdx = -1;
                }

                // Rows are treated as duplicates when they share the node reference column value,
                // or the row reference when that column is absent.
                rowComparer = new NodeRowComparer(nodeRefColIndex);
                
                // Each key names a column and its value lists areas split by comma, space or
                // newline; "Name" with "Title, Footer" gives two slots, a key with no areas gives
                // one slot with an empty area, and columns missing from the data set are dropped.
                var nodeLabelsCollection = (NameValueCollection)reportDef.NodeLabelsCollection;
                var providedNodeLabels = (from aNodeLabelsKey in nodeLabelsCollection.AllKeys
                    let labelColIdx = nodeDs.GetColIndex(aNodeLabelsKey)
                    let areasList = nodeLabelsCollection[aNodeLabelsKey]
                    from areaName in areasList.Split(new[] { ',', ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).DefaultIfEmpty(string.Empty).Distinct()
                    select new { labelColIdx, areaName });

                nodeLabelsColIndices = providedNodeLabels.Where(a => a.labelColIdx >= 0)
                    .Select(a => new NodeLabelColIdx
                    {
                        LabelColIndex = a.labelColIdx,
                        LabelAreaName = a.areaName
                    })
                    .ToArray();
            }

            /// <summary>
            /// Equality and hash codes use the same reference, so Distinct removes duplicate nodes
            /// consistently.
            /// </summary>
            private class NodeRowComparer : EqualityComparer<AlfaDataSetRow>
            {
                private readonly int _refColumnIndex;

                internal NodeRowComparer(int refColumnIndex)
                {
                    _refColumnIndex = refColumnIndex;
                }

                /// <summary>
                /// Uses the node reference column when present, otherwise the row's own reference.
                /// </summary>
                public override bool Equals(AlfaDataSetRow x, AlfaDataSetRow y)
                {
                    if (_refColumnIndex >= 0)
                    {
                        return x.GetReference(_refColumnIndex).Equals(y.GetReference(_refColumnIndex));
                    }

                    return x.Reference.Equals(y.Reference);
                }

                public override int GetHashCode(AlfaDataSetRow obj)
                {
                    return (_refColumnIndex >= 0 ? obj.GetReference(_refColumnIndex) : obj.Reference).GetHashCode();
                }
            }

            /// <summary>
            /// A lazy iterator: icon names are computed on first enumeration, duplicate rows are
            /// skipped, and sub-rows become children fetched with grouping off, so children go one
            /// level deep.
            /// </summary>
            internal IEnumerable<NodeArcReportItem> GetItems(IEnumerable<AlfaDataSetRow> aRows, bool bGroupNodesFetching)
            {
                if (iconNamesHash == null)
                {
                    iconNamesHash = GetItemIconNames();
                }

                foreach (AlfaDataSetRow r in aRows.Distinct(rowComparer))
                {
                    AlfaReference itemRef = nodeRefColIndex >= 0 ? r.GetReference(nodeRefColIndex) : r.Reference;
                    // Empty label texts are skipped, and a slot without an area uses the
                    // definition's default area; if that is empty too, the label is dropped.
                    NodeArcReportItem.ItemLabel[] itemLabels = (from nli in nodeLabelsColIndices 
                                                                let labTxt = r.GetString(nli.LabelColIndex, true) 
                                                                let labAreaName = nli.LabelAreaName.IsEmptyOrNull() ? reportDef.DefaultNodeLabelAreaName : nli.LabelAreaName
                                                                where !labTxt.IsEmptyOrNull()  && !labAreaName.IsEmptyOrNull()
                                                                select new NodeArcReportItem.ItemLabel
                                                                {
                                                                    AreaName = labAreaName, 
                                                                    LabelText = labTxt
                                                                }).ToArray();
                    string iconName;
                    // Icon names come from the map built by GetItemIconNames; items without an
                    // entry get an empty name.
                    if (!iconNamesHash.TryGetValue(itemRef, out iconName)) // Explicit icon name
                    {
                        iconName = string.Empty;
                    }

                    string viewClassName = nodeViewColIndex >= 0 ? r.GetString(nodeViewColIndex) : string.Empty;

                    var item = new NodeArcReportItem
                    {
                        Reference = itemRef,
                        ItemLabels = itemLabels,
                        BackColor = GetColorFromDataSetRow(r, nodeBackgroundColIndex, reportDef.DefaultNodeBackgroundColor),
                        TextColor = GetNullableColor(r, nodeTextColorColIndex),
                        IconName = iconName,
                        View = viewClassName,
                    };

                    if (reportDef.ShowLegend && nodeLegendTextColIndex >= 0 && nodeLegendGroupColIndex >= 0)
                    {
                        string legText = r.GetString(nodeLegendTextColIndex, true);
                        string legGroup = r.GetString(nodeLegendGroupColIndex, true);

                        if (iconName.IsEmptyOrNull())
                        {
                            iconName = item.IconName;
                        } 

                        // A node legend entry needs both text and group; the item's back color
                        // becomes the entry's color.
                        if (!legText.IsEmptyOrNull() && !legGroup.IsEmptyOrNull())
                        {
                            legendCollection.AddLegendItem(legGroup, legText, iconName, Color.Empty, item.BackColor, Color.Empty);
                        }
                    }

                    // Source precedence: the row's shape column, then the definition's default; a
                    // source not found in the toolbox is cleared, and the source is then derived
                    // from the class name of the item's reference.
                    string itemSource = nodeShapeColIndex >= 0 ? r.GetString(nodeShapeColIndex) : null;
                    if (itemSource.IsEmptyOrNull()) // No explicit ItemSource
                    {
                        itemSource = reportDef.DefaultNodeShapeSource;
                    }

                    AlfaModelSource ms = _cntx.ModelSource;
                    AlfaDiagram fromToolbox = null;
                    if (itemSource.HasContent())
                    {
                        itemSource = itemSource.Trim();
                        fromToolbox = ms.DiagramManager.GetToolboxItem(itemSource);
                        if (fromToolbox == null)
                        {
                            itemSource = string.Empty;
                        }
                    }

                    if (itemSource.IsEmptyOrNull())
                    {
                        itemSource = DiagramUtility.GetItemSourceFromClassName(ms.GetClassName(itemRef));
                        fromToolbox = ms.DiagramManager.GetToolboxItem(itemSource);
                    }

                    item.ItemSource = itemSource;

                    // Group details are built only with in-node rendering for top-level rows.
                    if (reportDef.EnableInNodeRendering & bGroupNodesFetching)
                    {
                        var groupingDef = reportDef.GroupingDef;
                        string childItemsHostNodeName = containerAreaNameColIdx >= 0
                            ? r.GetString(containerAreaNameColIdx)
                            : string.Empty;
                        // Area precedence: the row's area column, then the definition's map from
                        // item source to area, then the default items area; an area the toolbox
                        // item has no node for is cleared.
                        if (childItemsHostNodeName.IsEmptyOrNull() &&
                            (itemSource.IsEmptyOrNull() ||
                             !groupingDef.DiagramItemToContainerAreaMap.TryGetValue(itemSource, out childItemsHostNodeName)))
                        {
                            childItemsHostNodeName = groupingDef.DefaultItemsAreaName;
                        }

                        if (fromToolbox != null && childItemsHostNodeName.HasContent() && fromToolbox.FindNode(childItemsHostNodeName) == null)
                        {
                            childItemsHostNodeName = string.Empty;
                        }

                        // Each numeric detail comes from its column when present, else from the
                        // grouping definition, and negatives are raised to 0.
                        item.GroupDetails = new NodeArcReportItem.GroupNodeDetails
                        {
                            ChildNodePadding = Math.Max(0, childNodePaddingColIdx >= 0
                                ? r.GetInt(childNodePaddingColIdx)
                                : groupingDef.ChildNodePadding),
                            MaximalNumberOfChildNodes = Math.Max(0, maximalNumberOfChildNodesColIdx >= 0
                                ? r.GetInt(maximalNumberOfChildNodesColIdx)
                                : groupingDef.MaximalNumberOfChildNodes),
                            MinimalChildNodeSize = Math.Max(0, minimalChildNodeSizeColIdx >= 0 ? r.GetInt(minimalChildNodeSizeColIdx) : groupingDef.MinimalChildNodeSize),
                            MaximalContainerNodeWidth = Math.Max(0, maximalNodeWidthColIdx >= 0 ? r.GetInt(maximalNodeWidthColIdx) : groupingDef.MaximalContainerNodeWidth),
                            MaximalContainerNodeHeight = Math.Max(0, maximalNodeHeightColIdx >= 0 ? r.GetInt(maximalNodeHeightColIdx) : groupingDef.MaximalContainerNodeHeight),
                            NodeResizing = nodeResizingPolicyColIdx >= 0 
                            ? Enum.TryParse(r.GetString(nodeResizingPolicyColIdx), out AlfaDiagramNodeInNodeResizeModel val) 
                                ? val 
                                : groupingDef.NodeResizing
                            : groupingDef.NodeResizing,
                            ChildItemsAreaName = childItemsHostNodeName
                        };
                    }

                    // Tooltips are set only for non-empty text.
                    if (nodeToolTipColIndex >= 0)
                    {
                        string toolTip = r.GetString(nodeToolTipColIndex, true);
                        if (!toolTip.IsEmptyOrNull())
                        {
                            item.Tooltip = toolTip;
                        }
                    }

                    // Child rows are materialized here so the item holds its children before it is
                    // yielded.
                    if (bGroupNodesFetching && r.Rows != null)
                    {
                        var containedItems = GetItems(r.Rows.Enumerate(), false).ToArray();
                        item.Children = containedItems;
                    }

                    yield return item;
                }
            }

            /// <summary>
            /// Builds a reference-to-icon map: an explicit icon column value first, then the icon
            /// of the node's class and stereotype, then, for classes with a searchable Icon
            /// property, the instance's Icon value fetched in one batch.
            /// </summary>
            private IDictionary<AlfaReference, string> GetItemIconNames()
            {
                //let us take into consideration too subsets of the node set
                var allNodes = nodeDs.Rows.Enumerate()
                    .SelectMany(r => r.Rows == null ? r.ToEnumerable() : r.ToEnumerable().Concat(r.Rows.Enumerate()))
                    .Distinct(rowComparer).ToArray();

                var iconNames = new Dictionary<AlfaReference, string>();
                var classIcons = new Dictionary<string, string>();
                var classHasIcons = new Dictionary<string, bool>();
                var arrayWithNodesLackingIconNames = new AlfaRefArray();
                foreach (AlfaDataSetRow r in allNodes)
                {
                    AlfaReference itemRef = nodeRefColIndex >= 0 ? r.GetReference(nodeRefColIndex) : r.Reference;
                    string iconName = nodeIconNameColIndex >= 0 ? r.GetString(nodeIconNameColIndex) : string.Empty;
                    // The first non-empty explicit icon for a reference is kept; rows without one
                    // fall through to the class-based lookup.
                    if (iconName.HasContent() && !iconNames.ContainsKey(itemRef))
                    {
                        iconNames.Add(itemRef, iconName);
                    }
                    else if (!itemRef.IsEmpty)
                    {
                        string className = _cntx.GetClassName(itemRef);
                        if (!className.IsEmptyOrNull())
                        {
                            bool classHasIcon;
                            // Whether a class has a searchable Icon property is cached per class
                            // name.
                            if (!classHasIcons.TryGetValue(className, out classHasIcon))
                            {
                                AlfaProperty propIcon = _cntx.FindProperty(className, "Icon");
                                classHasIcon = propIcon != null && propIcon.SupportsSqlSearch();
                                classHasIcons.Add(className, classHasIcon);
                            }

                            // Stereotype icons are cached per stereotype name, so each is looked
                            // up once.
                            string stereotype = _cntx.GetClassAndStereotypeName(itemRef, r.Stereotype);
                            if (!stereotype.IsEmptyOrNull())
                            {
                                string iconNameFromStereotype;
                                if (!classIcons.TryGetValue(stereotype, out iconNameFromStereotype))
                                {
                                    iconNameFromStereotype = _cntx.GetClassIcon(stereotype);
                                    classIcons.Add(stereotype, iconNameFromStereotype);
                                }

                                if (!iconNames.ContainsKey(itemRef))
                                {
                                    iconNames.Add(itemRef, iconNameFromStereotype);
                                }

                                // Nodes whose class has a searchable Icon property are gathered
                                // for the batch query below.
                                if (classHasIcon)
                                    arrayWithNodesLackingIconNames.Adjoin(itemRef);
                            }
                        }
                    }
                }

                // Try to improve the explicitness of the stereotype selection by getting icon names from the dataset
                AlfaDataSet iconNamesDs =
                    _cntx.GetDataSet(arrayWithNodesLackingIconNames, "Icon", string.Empty);
                // Non-empty Icon values from the batch query overwrite the stereotype-based names
                // for those references.
                int iconNameColIndex = iconNamesDs.Columns.IndexOf("Icon");
                foreach (var row in iconNamesDs.Rows.Enumerate())
                {
                    string iconName = row.GetString(iconNameColIndex);
                    if (iconName.HasContent())
                    {
                        iconNames[row.Reference] = iconName;
                    }
                }

                return iconNames;
            }
        }
    }
}
