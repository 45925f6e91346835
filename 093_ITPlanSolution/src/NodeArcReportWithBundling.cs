/*
 * Extends NodeArcReport with three compact circular layouts that always use edge bundling. The
 * layout list shows an empty entry followed by these layouts. ApplyLayout checks whether the
 * diagram's layouter name is one of them. If it is, ApplyLayout builds its own circular layouter
 * definition with bundling on and the spacing values loaded by ReadCurrentSettings; any other name
 * goes to the base class. Spacing comes from the report definition, where int.MinValue means unset
 * and gives 50 for node distance or 40 for arc length.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ObdaLix;
using PrideRen;
using ITPlan.CustomReportHandlers;
using ITPlan.ReportHandlers;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class NodeArcReportWithBundling : NodeArcReport
    {
        /// <summary>
        /// Stored as the enum name, so it matches what Enum.TryParse reads back in ApplyLayout.
        /// </summary>
        private static string DefaultLayout = CoreLayouterType.CompactSingleCycle.ToString();

        /// <summary>
        /// Maps each compact layout to its untranslated caption: the keys decide which layouts take
        /// the bundling path, and the values are shown after translation.
        /// </summary>
        private static Dictionary<CoreLayouterType, string> _compactLayouts =
            new Dictionary<CoreLayouterType, string>
            {
                { CoreLayouterType.CompactSingleCycle, "Single Cycle" },
                { CoreLayouterType.CompactCircular, "Circular" },
                { CoreLayouterType.CompactRadial, "Radial" }
            };

        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            // Builds the view from the embedded XML resource named here, through the inherited
            // CreateViewInternal.
            CreateViewInternal(ms, aReport, "ITPlan.CustomReportHandlers.Resources.NodeArcBundlingReportView.xml");
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetMinNodeDistance(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The control receives the number as text, for example "50" when the report definition
            // leaves it unset.
            int nd = GetMinNodeDistance(aView);

            aCtrl.Data = nd.ToString();
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetMinArcLength(IAlfaView aView, IAlfaControl aCtrl)
        {
            int nd = GetMinArcLength(aView);

            aCtrl.Data = nd.ToString();
        }

        public override AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray texts = base.GetTranslatableStrings(aReport);
            
            // The captions are added so they appear among the translatable strings;
            // OnGetLayoutNames translates them for display.
            foreach (string text in _compactLayouts.Values)
            {
                texts.Adjoin(text);
            }

            return texts;
        }

        public override void OnGetLayoutNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = Cntx.CreateDataSet(string.Empty, string.Empty);
                ds.AddColumn("Name", AlfaValueType.String, false);
                // This first empty row gives the list a blank entry ahead of the layouts.
                ds.AddEmptyRow();

                foreach (KeyValuePair<CoreLayouterType, string> kvp in _compactLayouts)
                {
                    AlfaValue lName = ds.AddEmptyRow()[0];
                    // The stored value is the enum name and the shown text is the translated
                    // caption, e.g. value CompactRadial shown as the translation of "Radial".
                    lName.Set(kvp.Key.ToString());
                    lName.TranslatedDatum = SolTr.Translate(kvp.Value);
                }

                ds.Sort();
                string layoutName = GetLayoutSetting(aView, DefaultLayout);
                // Selects the saved layout name if it has content, otherwise CompactSingleCycle.
                ds.Select(layoutName.HasContent() ? layoutName : DefaultLayout, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception x)
            {
                // Errors are recorded on the view instead of being thrown, and the control is left
                // without this data set.
                aView.ErrorState.Set(x);
            }
        }

        protected override bool GetEdgeBundlingEnabled(IAlfaView aView)
        {
            // Always on for this report, whatever the view holds.
            return true;
        }

        /// <summary>
        /// Starting values used until ReadCurrentSettings runs with a view; they match the
        /// fallbacks in the two getters below.
        /// </summary>
        int _minNodeDistance = 50;
        int _minArcLength = 40;
        protected override void ApplyLayout(AlfaPresentationDiagram anObject, RectangleD aBounds)
        {
            // A name that does not parse, or that parses to a layout outside the three compact
            // keys, goes to the base layouter.
            if (Enum.TryParse(anObject.LayouterDefName, out CoreLayouterType layoutType) && _compactLayouts.ContainsKey(layoutType))
            {
                // make sure that bundling is always `on`, regardless if the layouter has bundling in its parameters or not
                ObdaLixDescr descr = new ObdaLixDescr { LayouterType = layoutType };
                descr.SetLayouterDef(layoutType);
                // The cast relies on SetLayouterDef producing a CircularLayouterDef for these
                // three types; bundling quality and strength come from inherited fields.
                CircularLayouterDef layouterDef = (CircularLayouterDef)descr.Layouter;
                layouterDef.EdgeBundling = true;
                layouterDef.EdgeBundlingQuality = edgeBundlingQuality;
                layouterDef.EdgeBundlingStrength = edgeBundlingStrength;
                // Spacing is set on two sub-layouters: node distance on the single-cycle one,
                // minimal edge length on the balloon one.
                layouterDef.SingleCycleLayouter.MinimalNodeDistance = _minNodeDistance;
                layouterDef.BalloonLayouter.MinimalEdgeLength = _minArcLength;
                                
                DiagramLayouter dl = new DiagramLayouter(Cntx);
                dl.MakeLayout(anObject.Diagram, descr, aBounds, anObject);
            }
            else
                base.ApplyLayout(anObject, aBounds);
        }

        protected override string ReportSpecificLayoutName => DefaultLayout;

        protected override string GetLayoutSetting(IAlfaView aView, string aDefaultLayout)
        {
            // Ignores the caller's default and always falls back to CompactSingleCycle.
            return base.GetLayoutSetting(aView, DefaultLayout);
        }

        protected override void ReadCurrentSettings(AlfaPresentationDiagram anObject)
        {
            base.ReadCurrentSettings(anObject);

            AlfaView view = anObject.View;
            // Without a view the previous values stay in force, initially 50 and 40.
            if (view == null)
            {
                return;
            }

            _minNodeDistance = GetMinNodeDistance(view);
            _minArcLength = GetMinArcLength(view);
        }

        private int GetMinNodeDistance(IAlfaView aView)
        {
            // int.MinValue marks an unset value: unset gives 50, while a stored 0 or 80 is
            // returned unchanged; the view argument is not used.
            int nd = reportDef.MinNodeDistance;
            if (nd != int.MinValue)
            {
                return nd;
            }
                       
            return 50;
        }

        private int GetMinArcLength(IAlfaView aView)
        {
            // Same rule as above, falling back to 40.
            int nd = reportDef.MinArcLength;
            if (nd != int.MinValue)
            {
                return nd;
            }

            return 40;
        }
    }
}
