using System.IO;
using System.Reflection;
using System.Xml;
using AlfaCore;
using AlfaCore.Design;
using FenmeTo;
using PrideRen;
using QuanoLix;
using ZendeLin.Expand;

namespace ITPlanDesign.Tests
{
    /// <summary>
    /// A report's web designer opened from the report designer's tree, as in WebReportDesignerTests:
    /// the tree (whose Designer is the ReportDesigner) has the report as its selected node and is
    /// the Activator of the designer's view.
    /// </summary>
    internal static class ReportTreeDesigner
    {
        /// <summary>The view aViewName of the web designer that the report tree opens for aReport.</summary>
        public static AlfaView OpenView(AlfaModelSource ms, AlfaReport aReport, string aViewName)
        {
            AlfaViewDef treeViewDef = new AlfaViewDef { Name = "ReportDesigner", CheckRights = false };
            AlfaView treeView = new AlfaView(ms, treeViewDef, "ReportDesigner") { Globals = new AlfaGlobalVars("View") };
            AlfaPresentationDesignTree tree = new AlfaPresentationDesignTree(treeView, null);
            tree.Init();
            ReportDesigner designer = new ReportDesigner(ms, ExpandModule.Designers.Reports);
            designer.DesignTree = tree;
            tree.Designer = designer;
            tree.SelectedNode = new AlfaExplNode { Tag = aReport };

            AlfaView editor = new AlfaView(ms, aViewName) { Globals = treeView.Globals.CreateNext("Editor") };
            editor.Activator = tree;
            return editor;
        }

        /// <summary>The designer's own tree, with a grid for the selected node's properties, filled by aHandler.</summary>
        public static AlfaPresentationDesignTree DesignTree(AlfaModelSource ms, WebReportDesignerBase aHandler, AlfaView anEditor)
        {
            AlfaView designView = new AlfaView(ms, new AlfaViewDef { Name = "Designer", CheckRights = false }, "Designer") { Globals = anEditor.Globals };
            AlfaPresentationDesignTree designTree = new AlfaPresentationDesignTree(designView, null);
            designTree.Init();
            designTree.Grid = new AlfaPresentationPropertyGrid(ms, null);
            aHandler.OnGetExplorerNodes(designTree);
            return designTree;
        }

        /// <summary>Pastes aFragment, as the designer's clipboard holds it (a DefFragment), onto aNode.</summary>
        public static void Paste(WebReportDesignerBase aHandler, AlfaExplNode aNode, string aFragment)
        {
            MethodInfo paste = typeof(WebReportDesignerBase).GetMethod("PasteReportObject", BindingFlags.NonPublic | BindingFlags.Instance);
            using (XmlTextReader reader = new XmlTextReader(new StringReader("<DefFragment>" + aFragment + "</DefFragment>")))
                paste.Invoke(aHandler, new object[] { null, reader, aNode });
        }
    }
}
