using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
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

        /// <summary>
        /// Merges the reports and folders of the uploaded report files into the model; public
        /// reports of the same name are overwritten, the others are kept.
        /// </summary>
        public void CmMergeReportsFromFile(PresentationEvent ev, List<Stream> streams)
        {
            MergeReportsFromFiles(streams, false);
        }

        /// <summary>
        /// Replaces the public reports and folders of the model by those of the uploaded files.
        /// </summary>
        public void CmReplaceReportsFromFile(PresentationEvent ev, List<Stream> streams)
        {
            MergeReportsFromFiles(streams, true);
        }

        /// <summary>
        /// The files are first read into one manager, so a replace removes only the public objects
        /// none of the files holds. A read failure is reported through the state and changes nothing.
        /// </summary>
        private void MergeReportsFromFiles(List<Stream> streams, bool bReplace)
        {
            state.Clear();
            try
            {
                AlfaReportManager fromFiles = new AlfaReportManager(ms);
                for (int i = 0; i < streams.Count; i++)
                {
                    AlfaReportManager fromFile = new AlfaReportManager(ms);
                    XmlTextReader r = new XmlTextReader(new StreamReader(streams[i], Encoding.UTF8));
                    // No resolver, so external entities of the uploaded file are not fetched.
                    r.XmlResolver = null;
                    fromFile.ReadXml(r);
                    fromFiles.MergeContent(fromFile, false, true);
                }
                ms.ReportManager.MergeContent(fromFiles, bReplace, false);
                SetChanges(null);
                RescanTree(null);
                state.TreeChanged = true;
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }
    }
}
