/*
 * Builds, entirely in code, a column-chooser popup for a presentation object. Create fills an
 * AlfaViewDef through CreateControls with a top-docked panel holding an "Update" submit button and
 * a generic list that fills the remaining space. It then builds an AlfaView from that definition,
 * stores the presentation object and its ObjectDef in the view's globals, and initializes it
 * without fetching data. Finally it wraps the view in a DataSetCustomizeColumnsSubView, registers
 * it, and sets its caption, side, boundary and CSS class.
 */
using PrideRen.SubViews.PresObjButtonOpSubviews;
using QuanoLix;
using AlfaCore;
using PrideRen.ContentArea;
using PrideRen.Infrastructure;
using System.Globalization;

namespace PrideRen
{
    class DataSetCustomizeColumnsFactory : AlfaPresentationObjectSubViewFactory
    {
        /// <summary>
        /// Replaced on every Create call, so it only ever holds the definition of the most recently
        /// created view.
        /// </summary>
        private AlfaViewDef viewDef;

        public DataSetCustomizeColumnsFactory(IAlfaPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presentationHelper) : base(aPmAccessor, presentationHelper)
        { }

        public override SubView Create(AlfaPresentationObject po)
        {
            viewDef = new AlfaViewDef()
            {
                Name = DataSetCustomizeColumnsSubView.CustomizeDataSetColumns,
                Type = AlfaViewDef.Types.GraphicView,
            };
            CreateControls(viewDef);

            // The globals hold the presentation object under the base subview's key and its
            // ObjectDef under the customize-columns subview's key, so both are available from the
            // view itself.
            var v = new AlfaView(pm.ModelSource, viewDef, GetViewId(po, "dsccols"))
            {
                Globals =
               {
                   [AlfaPresentationObjectSubView.GlobalVarsObjectKey] = po,
                   [DataSetCustomizeColumnsSubView.POObjectDef] = po.ObjectDef
               }
            };
            // The view is initialized without the data fetch and only then completed.
            v.InitWithoutGetData();
            v.CompleteInit();
            v.SubCaption = Tr.Translate(AlfaUIControlTexts.NameWithParam.GetDescription());

            SubView sw = new DataSetCustomizeColumnsSubView(v);
            RegisterSubView(sw);
            sw.Caption = Tr.Translate(AlfaUIControlTexts.SelectColumnToDisplay.GetDescription());
            // Right-to-left cultures put the popup on the left and all others on the right, so it
            // stays on the trailing side of the layout.
            sw.Position = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? PositionType.Left : PositionType.Right;
            sw.Boundary = Boundaries.MainContent;
            sw.CssClass = "customize-columns-popup";
            return sw;
        }

        private void CreateControls(AlfaViewDef aView)
        {
            // The handler's assembly name and full type name are recorded in the definition, and
            // the OnEnterView method entry is registered next to them.
            aView.AssemblyName = typeof(DataSetCustomizeColumnsSubViewHandler).Assembly.GetName().Name;
            aView.AssemblyClass = typeof(DataSetCustomizeColumnsSubViewHandler).FullName;
            var method = new AlfaMethod("OnEnterView", "OnEnterView");
            aView.Methods.Add(method);
            // A single counter is passed by ref through both builders, so the call order sets the
            // tab order: the button gets 0 and the list gets 1.
            var tabIndex = 0;
            CreateButtonPanel(aView, ref tabIndex);
            CreateList(aView, ref tabIndex);
            aView.PropagateDesignLightInfo();          
        }

        private void CreateButtonPanel(AlfaViewDef aViewDef, ref int tabIndex)
        {
            var panel = new PanelDef();
            aViewDef.Controls.Add(panel);
            panel.StackedLayout = true;
            panel.Type = "Panel";
            panel.Name = "pan";
            panel.Dock = "Top";
            panel.Height = 60;

            var btn = new AlfaControlDef();
            panel.Controls.Add(btn);
            btn.Type = "Button";
            btn.Name = "btn";
            btn.Submit = true;
            btn.Top = 20;
            btn.Left = 0;
            btn.Height = 20;
            btn.AutoSize = true;
            btn.Caption = Tr.Translate("Update");
            btn.TabIndex = tabIndex++;
            // Maps the button's OnSubmit event to OnButtonClick; since Submit is set, pressing it
            // submits the view.
            var method = new AlfaMethod("OnSubmit", "OnButtonClick");
            btn.Methods.Add(method);
        }

        private void CreateList(AlfaViewDef aViewDef, ref int tabIndex)
        {
            AlfaControlDef list = new GenericListDef();
            aViewDef.Controls.Add(list);
            // Uses the name constant defined on DataSetCustomizeColumnsSubView, so the control
            // name and that constant always match.
            list.Name = DataSetCustomizeColumnsSubView.ListControlName;
            list.Dock = "Fill";
            list.RefreshOnSubmit = true;
            list.TabIndex = tabIndex++;
        }
    }
}
