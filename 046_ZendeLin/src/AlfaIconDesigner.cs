/*
 * Builds the icon designer's explorer tree from the view manager's icon groups, and rebuilds the
 * whole tree on each RescanTree call, which Init and the upload both make.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Web designer of the icons: the explorer lists the icon groups and their icons, the property
    /// grid shows the selected one. The expand desktop creates it in its "IconDesigner" view.
    /// </summary>
    public partial class AlfaIconDesigner : WebDesignerBase
    {
        public const string ModuleName = "IconDesigner";

        public AlfaIconDesigner(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
            settingsKey = ModuleName;
        }

        public override string GetExpandModuleName()
        {
            return ModuleName;
        }

        public override string GetExpandCaption()
        {
            return Tr.Translate("Icon Designer");
        }

        public override void Init()
        {
            base.Init();
            // The explorer must exist before the RescanTree call below, which replaces its root
            // node.
            explorer = new AlfaExplorer(ms);
            grid = new AlfaPresentationPropertyGrid(ms, this) { Id = id + "_grid" };
            RescanTree(null);
        }

        public override void RescanTree(object aSelObj)
        {
            explorer.rootNode = new AlfaExplNode();
            // A created node that is null or not an AlfaExplNode is skipped together with
            // everything beneath it.
            if (explorer.rootNode.CreateNode(Tr.Translate("Icons")) is AlfaExplNode iconRoot)
            {
                // Each node's tag holds what the node stands for: this string for the root, the
                // group definition for a group and the icon for an icon.
                iconRoot.Tag = "Icons";
                AlfaIconGroupDefArray groups = ms.ViewManager.IconGroups;
                for (int i = 0; i < groups.Count; i++)
                {
                    if (iconRoot.CreateNode(groups[i].Name) is AlfaExplNode groupNode)
                    {
                        groupNode.Tag = groups[i];
                        for (int j = 0; j < groups[i].Icons.Count; j++)
                        {
                            if (groupNode.CreateNode(groups[i].Icons[j].Name) is AlfaExplNode node)
                            {
                                node.Tag = groups[i].Icons[j];
                                // Matching is by reference, so only the node of the passed icon
                                // object is selected, and passing null selects nothing.
                                if (groups[i].Icons[j] == aSelObj) explorer.SelectedNode = node;
                            }
                        }
                    }
                }
            }
        }
    }
}
