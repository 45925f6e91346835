using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Web designer of the reports: the explorer lists the model's reports, the property grid
    /// shows the selected one. The expand desktop creates it in its "ReportDesigner" view.
    /// </summary>
    public class AlfaReportDesigner : WebDesignerBase
    {
        public const string ModuleName = "ReportDesigner";

        public AlfaReportDesigner(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
            settingsKey = ModuleName;
        }

        public override string GetExpandModuleName()
        {
            return ModuleName;
        }

        public override string GetExpandCaption()
        {
            return Tr.Translate("Report Designer");
        }

        public override void Init()
        {
            base.Init();
            explorer = new AlfaExplorer(ms);
            grid = new AlfaPresentationPropertyGrid(ms, this) { Id = id + "_grid" };
            RescanTree(null);
        }

        public override void RescanTree(object aSelObj)
        {
            explorer.rootNode = new AlfaExplNode();
            if (explorer.rootNode.CreateNode(Tr.Translate("Reports")) is AlfaExplNode reportRoot)
            {
                reportRoot.Tag = "Reports";
                AlfaReportArray reports = ms.ReportManager.Reports;
                for (int i = 0; i < reports.Count; i++)
                {
                    if (reportRoot.CreateNode(reports[i].Name) is AlfaExplNode node)
                    {
                        node.Tag = reports[i];
                        if (reports[i] == aSelObj) explorer.SelectedNode = node;
                    }
                }
            }
        }
    }
}
