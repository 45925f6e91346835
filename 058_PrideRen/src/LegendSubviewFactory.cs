/*
 * Builds a legend popup subview for a presentation object legend. The view definition is a data
 * navigator holding one LegendControlDef that fills the view. The view is initialized without
 * getting data and registered before its position, boundary, caption and CSS class are set.
 * LegendControlDef only carries the legend, with the control type set to Legend.
 */
using AlfaCore.ModelSource.ModelSourceServices;
using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;
using Microsoft.Extensions.DependencyInjection;
using System;
using QuanoLix.Cryptography;
using AlfaCore.ContentAreaRepository;
using PrideRen.Infrastructure;
using MibeNor.Model;
using System.Globalization;


namespace PrideRen
{
    internal class LegendSubviewFactory : SubViewFactoryBase<AlfaPOLegend>
    {
               
        public LegendSubviewFactory(IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor) { }
        /// <summary>
        /// The view id is derived from the presentation object id; for example, id po1 gives
        /// po1_legend_view.
        /// </summary>
        public static string GetLegendViewId(AlfaPresentationObject po) => (po.Id + "_legend_view");

        /// <summary>
        /// Set by Create and read by CreateControls, so Create assigns both before building the
        /// controls.
        /// </summary>
        private AlfaPOLegend legend;
        private AlfaViewDef viewDef;


        public override SubView Create(AlfaPOLegend aLegend)
        {
            legend = aLegend;
            viewDef = new AlfaViewDef();
            viewDef.Name = "legend_view";
            viewDef.Type = AlfaViewDef.Types.DataNavigator;
            CreateControls();
            var view = new AlfaView(pm.ModelSource, viewDef, GetLegendViewId(legend.PresObject));
            // The view is initialized without getting data and then completed before LegendSubView
            // wraps it.
            view.InitWithoutGetData();
            view.CompleteInit();
            SubView sv = new LegendSubView(view);
            RegisterSubView(sv);
            // In right-to-left cultures the popup is placed on the left; otherwise it is placed on
            // the right.
            sv.Position = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? PositionType.Left : PositionType.Right;
            sv.Boundary = Boundaries.MainContent;
            sv.Caption = Tr.Translate("Legend");
            sv.CssClass = "legend-popup";
            return sv;
        }




        #region UI of the subview

        private void CreateControls()
        {
            LegendControlDef configDataCtrl = new LegendControlDef(legend); 
            viewDef.Controls.Add(configDataCtrl);
            configDataCtrl.Dock = DockStyles.Fill;
            configDataCtrl.Name = "legend";
         
        }
      
        #endregion UI of the subview
    }



    public class LegendControlDef: AlfaControlDef
    {
        public AlfaPOLegend Legend { get; private set; }
        public LegendControlDef(AlfaPOLegend aLegend) {
            Type=AlfaControlTypes.Legend;
            Legend = aLegend;
        }
    }
}
