/*
 * Builds the application-level help subview for the view the user currently has open. Create works
 * out a UI id from the current view name and builds a view definition. The definition holds a
 * panel with an optional search control, an accordion that wraps a middle HTML control, and a
 * footer HTML control. Create then instantiates the view and fills those controls from the model
 * source's help content manager. The UI id is kept in _currentUIID, which GetHelpLoadContent
 * reads, so it must be set before the controls are filled. The finished subview is registered
 * through SubviewFactoryHelper before it is returned.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.Infrastructure;
using MibeNor.Model.Configuration;
using System.Collections.Generic;
using System.Linq;


namespace PrideRen.SubViews
{
    internal class HelpContextSubviewFactory : IApplicationLevelSubviewFactory
    {
        private readonly IUserSessionModelSourceAccessor _msAccessor;
        private readonly IUserPresentationApplicationAccessor _appAccessor;
        private readonly SubviewFactoryHelper _svHelper;
        /// <summary>
        /// These names are shared by CreateHelpViewPanel, the FindControl lookups in
        /// UpdateInternalConrols and the HelpContextSubView constructor, so they must match for
        /// content to reach the right controls.
        /// </summary>
        private static string HelpSubView = "HelpContextFactory_SubView";
        private static string HelpContextView = "helpContext_view";
        private static string HelpMiddleCtrl = "helpmiddlecontent";
        private static string HelpFooterCtrl = "helpfootercontent";
        private static string HelpAccordianContent = "HelpAccordianContent";
        private static string HelpParentPane = "panhlpParent";
        /// <summary>
        /// Holds the last colon-separated segment of the current view name. Each Create call
        /// overwrites it, and it is the key used to look up help content.
        /// </summary>
        public string _currentUIID = string.Empty;
        public HelpContextSubviewFactory(IUserSessionModelSourceAccessor msAccessor, IUserPresentationApplicationAccessor appAccessor, SubviewFactoryHelper svHelper)
        {
            _msAccessor = msAccessor;
            _appAccessor = appAccessor;
            _svHelper = svHelper;
        }

        public SubView Create()
        {
            // The current view's name is used, and it is empty when there is no current view.
            var viewName = _appAccessor.PresentationApp.CurrentView?.CreationInfo.ViewName??string.Empty;
            // An unnamed explorer view takes its name from the first explorer's right view. If
            // that view is missing, the name stays empty.
            if (viewName == string.Empty && (_appAccessor.PresentationApp.CurrentView?.IsExplorerView() ?? false))
            {
                var rView = _appAccessor.PresentationApp.CurrentView.GetFirstExplorer()?.RightView;
                if (rView != null)
                {
                    viewName = rView.CreationInfo.ViewName;
                }
            }

            // Split always yields at least one element, so Last has a value. "Main:Orders" gives
            // "Orders", a name without a colon is used whole, and an empty name gives an empty id.
            _currentUIID = viewName.Split(':').Last();

            var definition = new AlfaViewDef
            {
                Name = HelpContextView,
                Type = AlfaViewDef.Types.GraphicView
            };



            // The definition's controls are added before the AlfaView is built from it, because
            // UpdateHlpCtrls searches the view's instantiated controls.
            CreateHelpViewPanel(definition);

            var helpView = new AlfaView(_msAccessor.UserModelSource, definition, HelpSubView);
            helpView = UpdateHlpCtrls(helpView);
            // The subview gets the parent pane, accordion and footer names. Its boundary, caption
            // and flags are set before it is registered.
            var subview = new HelpContextSubView(helpView, _msAccessor, HelpParentPane, HelpAccordianContent,
                HelpFooterCtrl)
            {
                Boundary = Boundaries.MainContent,
                Caption = Tr.Translate("Help"),
                ClickAway = false,
                ResizeEnabled = true
            };



            _svHelper.RegisterSubview(subview);
            return subview;
        }

        private AlfaView UpdateHlpCtrls(AlfaView view)
        {

            // Each top-level control is searched for both help controls. A lookup that finds
            // nothing yields null, which UpdateControlValues ignores.
            foreach (AlfaControl alfaCtrl in view.Controls)
            {
                UpdateInternalConrols(alfaCtrl);
            }

            return view;
        }


        private void UpdateInternalConrols(AlfaControl anAlfaCtrl)
        {
            UpdateControlValues(anAlfaCtrl.FindControl(HelpFooterCtrl));
            UpdateControlValues(anAlfaCtrl.FindControl(HelpMiddleCtrl));
        }

        private void UpdateControlValues(AlfaControl anAlfaCtrl)
        {
            if (anAlfaCtrl == null)
            {
                return;
            }
            // The footer is filled with the help centre's index.html page as rich text.
            if (string.Equals(anAlfaCtrl.Name, HelpFooterCtrl))
            {
                anAlfaCtrl.UseRichTextData = true;
                anAlfaCtrl.RichTextData = _msAccessor.UserModelSource.HelpContentManager.GetHelpCenterContent("index.html");
            }
            // The middle control acts as a template. Its parent, the accordion, gets a new child
            // list that no longer contains the template itself.
            if (string.Equals(anAlfaCtrl.Name, HelpMiddleCtrl))
            {
                var dict = GetHelpLoadContent();
                var acc = new AlfaControlArray();
                // The first entry is a hidden, empty placeholder that copies the template's type
                // and definition. It is added even when the dictionary is empty.
                var newCtrl = new AlfaControl()
                {
                    Type = anAlfaCtrl.Type,
                    UseRichTextData = true,
                    Caption = string.Empty,
                    RichTextData = string.Empty,
                    IsExpanded = false,
                    Visible = false
                };
                newCtrl.ControlDef = anAlfaCtrl.ControlDef;
                acc.Add(newCtrl);
                // Each help item becomes one collapsed entry, captioned with the key and showing
                // the value as rich text, in dictionary order. For example, two items give three
                // children, with the placeholder first.
                foreach (var (key, value) in dict)
                {
                    newCtrl = new AlfaControl()
                    {
                        Type = anAlfaCtrl.Type,
                        UseRichTextData = true,
                        Caption = key,
                        RichTextData = value,
                        IsExpanded = false
                    };
                    newCtrl.ControlDef = anAlfaCtrl.ControlDef;
                    acc.Add(newCtrl);
                }

                ((AlfaControl)anAlfaCtrl.Parent).Controls = acc;
            }
        }

        private void CreateHelpViewPanel(AlfaViewDef aViewDef)
        {
            // index starts at -1, so the pre-increments give tab indexes panel 0, button 1, search
            // 2, accordion 3, middle 4 and footer 5. Without the search control, the accordion
            // gets 2 and the middle and footer shift down by one.
            var index = -1;
            var panel = new PanelDef
            {
                StackedLayout = true,
                Type = "Panel",
                Name = HelpParentPane,
                Dock = "Fill",
                TabIndex = index += 1

            };


            var ctrlBtnSearch = new AlfaControlDef
            {
                Type = "Button",
                Name = "btn",
                Submit = true,
                Top = 20,
                DefaultSubmitButtonPosition = false,
                AutoSize = true,
                Caption = Tr.Translate("Context Search"),
                TabIndex = index += 1
            };
            // The search control is added only when a help search index is available.
            if (_msAccessor.UserModelSource.HelpSearchIndexIsAvailable())
            {
                var ctrlSearch = new AlfaControlDef
                {
                    Type = "SearchControl",
                    SubType = "Help",
                    TabIndex = index += 1,
                    Top = 30
                };
                panel.Controls.Add(ctrlSearch);
            }
            var ctrlAcc = new AlfaControlDef
            {
                Type = "Accordion",
                SubType = "Help",
                Name = HelpAccordianContent,
                TabIndex = index += 1,
                Top = 40
            };
            // The middle HTML control sits inside the accordion, where UpdateControlValues later
            // replaces it with the help entries.
            var ctrlHlp = CreateHlpCenterControl(HelpMiddleCtrl, index += 1);
            ctrlAcc.Controls.Add(ctrlHlp);
            panel.Controls.Add(ctrlAcc);
            // The footer is a direct child of the panel, placed below the accordion at Top 50.
            var ctrlFoot = CreateHlpCenterControl(HelpFooterCtrl, index += 1);
            ctrlFoot.Top = 50;
            panel.Controls.Add(ctrlFoot);

            aViewDef.Controls.Add(panel);
        }

        private AlfaControlDef CreateHlpCenterControl(string sCtrlName, int index)
        {
            var ctrl = new AlfaControlDef
            {
                Name = sCtrlName,
                Type = "Html",
                TabIndex = index
            };
            return ctrl;
        }
        /// <summary>
        /// Fetches the help items for _currentUIID, which UpdateControlValues enumerates as caption
        /// and rich-text pairs.
        /// </summary>
        private Dictionary<string, string> GetHelpLoadContent()
        {
            return _msAccessor.UserModelSource.HelpContentManager.GetHelpContentByID(_currentUIID);
        }
    }
}
