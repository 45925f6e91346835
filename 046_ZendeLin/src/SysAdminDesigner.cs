/*
 * Provides a system-administrator designer whose explorer tree holds a single node tagged with a
 * FederatedSsoConfiguration. That configuration is built from the SAML configuration path and the
 * self-signed certificate path given to the constructor. Init creates the explorer and the
 * property grid before building the tree. Selecting the node shows a descriptor whose edits mark
 * the grid and node for refresh, and the node's context menu runs CmGenerateSSOConfig, which
 * creates the configuration and shows its instructions. Dispose clears the configuration's
 * certificate file.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using System;

namespace ZendeLin
{
    public class SysAdminDesigner : ExpandWeb_Old.ExpandDesignerBase_OLD
    {
        public const string ModuleName = "SystemAdministrator";

        private FederatedSsoConfiguration _currentFederatedSsoConfiguration;

        private readonly string _samlConfigBasePath;
        private readonly string _selfSignedCertPath;

        public SysAdminDesigner(AlfaView aView, AlfaControl aControl, string samlConfigBasePath, string selfSignedCertPath) : base(aView, aControl)
        {
            _samlConfigBasePath = samlConfigBasePath;
            _selfSignedCertPath = selfSignedCertPath;
        }

        public override string GetExpandModuleName()
        {
            return ModuleName;
        }

        public override string GetExpandCaption()
        {
            return Tr.Translate("System Administrator Utilities");
        }

        public override void Init()
        {
            base.Init();
            // The explorer must exist before RescanTree, which assigns its root node.
            explorer = new AlfaExplorer(ms);

            grid = new AlfaPresentationPropertyGrid(ms, this)
            {
                Id = id + "_grid"
            };

            RescanTree();

            RestoreRunTimeSettings();
        }

        public void RescanTree()
        {
            try
            {
                // Each rescan replaces the root and builds a new configuration object, so anything
                // held by the previous one is dropped.
                explorer.rootNode = new AlfaExplNode();

                if (explorer.rootNode.CreateNode(Tr.Translate("Federated SSO Configuration")) is AlfaExplNode node)
                {
                    node.HasMenu = true;
                    _currentFederatedSsoConfiguration = new FederatedSsoConfiguration
                    {
                        SamlConfigBasePath = _samlConfigBasePath,
                        SelfSignedCertPath = _selfSignedCertPath
                    };
                    node.Tag = _currentFederatedSsoConfiguration;
                    node.Picture = @"folder_open";
                }
            }
            catch (Exception E)
            {
                LogHelper.WriteDebug(LogSubjects.Internal, E.Message, E);
            }
        }

        protected override WebDesignerMenu GetTreeNodeMenu(AlfaExplNode aNode)
        {
            WebDesignerMenu menu = new WebDesignerMenu();

            FillContextMenu(menu, aNode);
            state.Menu = menu;
            return menu;
        }

        /// <summary>
        /// Fill the context menu for the selected node.
        /// </summary>
        /// <param name="aMenu">The context menu</param>
        /// <param name="aNode">The selected node</param>
        public void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
           
            if (aNode.Tag is FederatedSsoConfiguration _)
            {
                aMenu.AddItem(Tr.Translate("Generate configuration"), "CmGenerateSSOConfig");
            }
        }

        public override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            state.GridChanged = true;
            // Get the propertygrid object we use to show the descriptor in:
            if ((aNode == null) || (grid == null))
            {
                return;
            }

            // The grid is cleared first, so a node that is not tagged with a configuration shows
            // nothing.
            grid.SelectedObject = null;

            var config = aNode.Tag as FederatedSsoConfiguration;

            if (config is { } currentConfig)
            {
                var descriptor = new FederatedSSOConfigurationDescriptor(grid, currentConfig);
                grid.SelectedObject = descriptor;
                descriptor.OnMemberChangeEvent += OnNodeChanged;
                descriptor.OnMethodChangeEvent += OnNodeChanged;
            }
        }

        /// <summary>
        /// Only refreshes the UI state, re-sending the grid and the selected node; the edited
        /// values stay on the configuration object.
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            state.Clear();
            state.GridChanged = true;
            AlfaExplNode node = SelectedNode;
            state.Node = node;
        }

        void CmGenerateSSOConfig(PresentationEvent ev)
        {
            // Earlier results are cleared first, so a failed run does not leave the previous
            // instructions behind.
            _currentFederatedSsoConfiguration.ClearResult();
            try
            {
                // The event argument is expected to be the request context; a failure is wrapped
                // and handed back through state.Exception instead of being thrown.
                _currentFederatedSsoConfiguration.CreateConfiguration((IAlfaRequestContext)ev.Arg);
                ShowText(ev, Tr.Translate("Configuration Instructions"), _currentFederatedSsoConfiguration.Instructions);
            }
            catch (Exception e)
            {
                state.Exception = new AlfaSolutionException(e);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // The null check covers a designer that is disposed before RescanTree has built a
            // configuration.
            _currentFederatedSsoConfiguration?.ClearCertificateFile();
        }
    }
}
