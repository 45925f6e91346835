/*
 * Builds the response model for a panel control by copying base properties, building child models,
 * and flagging the panel def named "ws_links_panel". It marks a stack layout only when docking
 * yields child dock controls and IsStackLayout agrees; only then is the padding flag computed.
 */
using QuanoLix;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using ObveVo;
using System.Linq;
using System.Text.Json;

namespace PrideRen.Model
{
    internal class PanelModelFactory : ContainerControlModelFactory
    {
        public PanelModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, ChildControlsFactory childControlsFactory) : base(aPmAccessor, childControlsFactory)
        {
        }

        public override MibeNor.Model.Response.ResponseModelPart Create(AlfaControl aControl)
        {
            // IsStackLayout runs only when SplitControlsByDocking returns at least one child dock
            // control.
            bool lStackLayout = ControlDockingHelper.SplitControlsByDocking(aControl.Controls).childDockControls.Any() && (IsStackLayout(aControl));

            PanelModel panelModel = new PanelModel();
            SetBaseControlProps(panelModel, aControl);
            CreateChildControls(panelModel, aControl);

            panelModel.WsLinksPanel = ((AlfaObjectDef)aControl.ControlDef).Name == "ws_links_panel";
            panelModel.StackLayout = lStackLayout;

            if (lStackLayout)
            {
                panelModel.HorizontalPadding = GetHorizontalPadding(aControl.ControlDef);
            }

            return panelModel;
        }

        /// <summary>
        /// Left or Right docking returns true for any def type; otherwise only a PanelDef with
        /// HorizontalPadding set does, so a Top-docked non-PanelDef gives false.
        /// </summary>
        static bool GetHorizontalPadding(AlfaControlDef aDef)
        {
            if (aDef.Dock == "Left" || aDef.Dock == "Right")
                return true;

            return aDef is PanelDef panelDef && panelDef.HorizontalPadding;
        }
    }
}
