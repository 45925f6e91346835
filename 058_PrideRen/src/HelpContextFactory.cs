/*
 * Builds the help subview for whatever view is currently shown. It first reduces the current view
 * name to an ID, then defines a graphic view holding a stacked panel with a search control, an
 * accordion wrapping a middle HTML control, and a footer HTML control. It creates the runtime view
 * from that definition and fills the footer with the help center index page. The middle control is
 * replaced by accordion entries loaded for the ID. Finally it registers and configures the
 * subview.
 */
using QuanoLix;
using PrideRen.Infrastructure;
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using AlfaCore;

namespace PrideRen
{
    internal class HelpContextFactory : AlfaPresentationAppSubViewFactory
    {
        /// <summary>
        /// The definition below and the subview are built from these names. UpdateControlValues
        /// matches controls by comparing against them, so renaming one changes which control gets
        /// filled.
        /// </summary>
        public static string HelpSubView = "HelpContextFactory_SubView";
        public static string HelpContextView = "helpContext_view";
        public static string HelpTopCtrl = "helpTopcontent";
        public static string HelpMiddleCtrl = "helpmiddlecontent";
        public static string HelpFooterCtrl = "helpfootercontent";
        public static string HelpAccordianContent = "HelpAccordianContent";
        public static string HelpParentPane = "panhlpParent"; 
        /// <summary>
        /// This holds the last colon-separated part of the current view name. Create sets it, and
        /// GetHelpLoadContent reads it.
        /// </summary>
        public string _currentUIID = string.Empty;
        public HelpContextFactory(IAlfaPresentationManagerAccessor aPmAccessor, IUserPresentationApplicationAccessor appAccessor) : base(aPmAccessor, appAccessor)
        {
        }
        public override SubView Create(AlfaPresentationApp app)
        {
            var su = pm.ModelSource.ServiceProvider.GetRequiredService<AlfaUrlManager>();
            var currentViewName = string.Empty;
            // The name comes from the current view's creation info. If that is blank and the view
            // is an explorer view, the first explorer's right view name is used instead. Otherwise
            // the name stays empty.
            if (!string.IsNullOrWhiteSpace(app.CurrentView.CreationInfo.ViewName))
                currentViewName = app.CurrentView.CreationInfo.ViewName;
            else if (app.CurrentView.IsExplorerView())
                currentViewName = app.CurrentView.GetFirstExplorer().RightView.CreationInfo.ViewName;
            // This must run before UpdateHlpCtrls, because filling the middle control reads
            // _currentUIID.
            UpdateCurrentViewID(currentViewName);
            var viewDef = InitiViewDef();
            CreateHelpViewPanel(viewDef);         
            // The runtime view is built from the definition, so the panel has to be added to it
            // before this point.
            AlfaView helpView = new AlfaView(pm.ModelSource, viewDef, HelpSubView);
            helpView = UpdateHlpCtrls(helpView);
            // The subview receives the names of the parent pane, the accordion and the footer
            // control.
            SubView subView = new HelpContextSubView(helpView, pm.ModelSource.ServiceProvider.GetRequiredService<AlfaCore.ModelSource.ModelSourceServices.IUserSessionModelSourceAccessor>(), HelpParentPane, HelpAccordianContent, HelpFooterCtrl);
            RegisterSubView(subView);
            // The subview sits in the main content area, stays open when the user clicks outside
            // it, and can be resized.
            subView.Boundary = Boundaries.MainContent;
            subView.Caption = Tr.Translate("Help");
            subView.ClickAway = false;
            subView.ResizeEnabled = true;
            return subView;
        }

        private void UpdateCurrentViewID(string sViewName)
        {
            // For example, "a:b:c" gives "c". A name with no colon is kept whole, and an empty
            // name gives an empty ID.
            var sViewArr = sViewName.Split(':').ToList();
            _currentUIID = sViewArr.Last();
        }

        private AlfaView UpdateHlpCtrls(AlfaView view)
        {
            foreach (AlfaControl ctrl in view.Controls)
            {
                UpdateInternalConrols(ctrl);
            }
            return view;
        }

        private void UpdateInternalConrols(AlfaControl anAlfaCtrl)
        {
            // Both controls are looked up by name under each top-level control. A null result is
            // ignored by UpdateControlValues.
            UpdateControlValues(anAlfaCtrl.FindControl(HelpFooterCtrl));
            UpdateControlValues(anAlfaCtrl.FindControl(HelpMiddleCtrl));
        }

        private void UpdateControlValues(AlfaControl anAlfaCtrl)
        {
            if (anAlfaCtrl == null)
                return;
            if (string.Equals(anAlfaCtrl.Name, HelpFooterCtrl))
            {
                // The footer shows the help center index page as rich text.
                anAlfaCtrl.UseRichTextData = true;
                anAlfaCtrl.RichTextData = pm.ModelSource.HelpContentManager.GetHelpCenterContent("index.html");                
            }
            if (string.Equals(anAlfaCtrl.Name, HelpMiddleCtrl))
            {
                // The parent's children are replaced by a new list. It starts with a hidden, empty
                // header entry, followed by one collapsed entry per help item, with the caption
                // from the key and the rich text from the value. All entries share the middle
                // control's type and definition. With an empty dictionary, only the hidden header
                // remains.
                Dictionary<String, String> helpContentDic = GetHelpLoadContent();
                AlfaControlArray accordianControlArray = new AlfaControlArray();
                AlfaControl headerControl = new AlfaControl
                {
                    Type = anAlfaCtrl.Type,
                    UseRichTextData = true,
                    Caption = String.Empty,
                    RichTextData = string.Empty,
                    IsExpanded = false,
                    Visible = false
                };
                headerControl.ControlDef = anAlfaCtrl.ControlDef;
                accordianControlArray.Add(headerControl);
                foreach (KeyValuePair<String, String> valuePair in helpContentDic)
                {
                    AlfaControl accordianControl = new AlfaControl
                    {
                        Type = anAlfaCtrl.Type,
                        UseRichTextData = true,
                        Caption = valuePair.Key,
                        RichTextData = valuePair.Value,
                        IsExpanded = false,
                    };
                    accordianControl.ControlDef = anAlfaCtrl.ControlDef;
                    accordianControlArray.Add(accordianControl);
                }
                (anAlfaCtrl.Parent as AlfaControl).Controls = accordianControlArray;
            }
        }

        private AlfaViewDef InitiViewDef()
        {
            var viewDef = new AlfaViewDef()
            {
                Name = HelpContextView,
                Type = AlfaViewDef.Types.GraphicView
            };
            return viewDef;
        }

        private void CreateHelpViewPanel(AlfaViewDef aViewDef)
        {
            // One counter gives increasing tab indices in the order controls are defined, starting
            // at 0 for the panel.
            int index = -1;
            PanelDef panelDef = new PanelDef();
            panelDef.StackedLayout = true;
            panelDef.Type = "Panel";
            panelDef.Name = HelpParentPane;
            panelDef.Dock = "Fill";
            panelDef.TabIndex = ++index;            

            AlfaControlDef btnLinkControl = new AlfaControlDef();
            btnLinkControl.Type = "Button";
            btnLinkControl.Name = "btn";
            btnLinkControl.Submit = true;
            btnLinkControl.Top = 20;
            btnLinkControl.DefaultSubmitButtonPosition = false;
            btnLinkControl.AutoSize = true;
            btnLinkControl.Caption = Tr.Translate("Context Search");
            btnLinkControl.TabIndex = ++index;

            AlfaControlDef searchControl = new AlfaControlDef();
            searchControl.Type = "SearchControl";
            searchControl.SubType = "Help";
            searchControl.TabIndex = ++index;
            searchControl.Top = 30;
            panelDef.Controls.Add(searchControl);

            AlfaControlDef accordianHelpCenter = new AlfaControlDef();
            accordianHelpCenter.Type = "Accordion";
            accordianHelpCenter.SubType = "Help";
            accordianHelpCenter.Name = HelpAccordianContent;
            accordianHelpCenter.TabIndex = ++index;
            accordianHelpCenter.Top = 40;
            // The middle HTML control is nested in the accordion definition. Its parent's children
            // are the ones UpdateControlValues later replaces.
            var helpMiddleContentCtrl = CreateHlpCenterControl(HelpMiddleCtrl, ++index);          
            accordianHelpCenter.Controls.Add(helpMiddleContentCtrl);
            panelDef.Controls.Add(accordianHelpCenter);
            var helpFooterContenttCtrl = CreateHlpCenterControl(HelpFooterCtrl, ++index);
            helpFooterContenttCtrl.Top = 50;
            panelDef.Controls.Add(helpFooterContenttCtrl);
            aViewDef.Controls.Add(panelDef);
        }       

        /// <summary>
        /// This only defines a named HTML control. Its content is filled later by
        /// UpdateControlValues.
        /// </summary>
        private AlfaControlDef CreateHlpCenterControl(string sCtrlName, int index)
        {
            var helpCenterCtrl = new AlfaControlDef
            {
                Name = sCtrlName,
                Type = "Html",
                TabIndex = index
            };
            return helpCenterCtrl;
        }

        private Dictionary<String, String> GetHelpLoadContent()
        {
            // The dictionary maps captions to rich-text bodies for the current ID, and its
            // enumeration order becomes the accordion order.
            return pm.ModelSource.HelpContentManager.GetHelpContentByID(_currentUIID);
        }
    }
}
