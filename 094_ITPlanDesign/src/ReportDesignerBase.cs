/*
 * Supplies a base dialog for report designers that handles help requests and the caption above a
 * property grid. The constructors store the model source and create a help manager, and the
 * report-aware constructor also looks up the report's template to find a help index file. Derived
 * forms call InitBase with their grid and caption label to hook the grid's ShowHelp and the form's
 * HelpRequested events. Both help paths end in OpenDesignHelp, which opens a link under the help
 * manager's path through the shell and logs any failure.
 */
using System;
using System.Windows.Forms;

using QuanoLix; 
using PrideRen;
using BellaTra;
using ZendeLin;
using AlfaCore; 
using System.Diagnostics;

namespace ITPlanDesign
{
  public class ReportDesignerBase:Form
  {    
    protected AlfaModelSource ms;
    protected AlfaReport alfaReport;
    protected AlfaControlDef controlDef;
    protected TreeNode reportRoot;    
    protected AlfaStrArray errors = new AlfaStrArray();  
    protected AlfaContextMenu currentContextMenu;
    private AlfaPropertyGrid ctrlPropGrid;
    private Label ctrlGridCaption;
    private AlfaDesignHelpManager designHelpManager;
    /// <summary>
    /// Stays empty when no template is found, and then form-level help does nothing.
    /// </summary>
    private string helpIndexFile = ""; // Файл индекса справки.
    
    public ReportDesignerBase()
    {
      ms = new AlfaModelSource();
      designHelpManager = new AlfaDesignHelpManager(ms);
    }
    public ReportDesignerBase(AlfaModelSource aMS, AlfaReport aReport)
    {
      ms = aMS;
      designHelpManager = new AlfaDesignHelpManager(ms);
      alfaReport = aReport;
      // Must follow the assignments above, since the lookup reads both ms and alfaReport.
      SetHelpIndexFile();
    }
    public void InitBase(AlfaPropertyGrid aPropGrid , Label aCaptionLabel)
    {
      ctrlPropGrid = aPropGrid;
      ctrlGridCaption = aCaptionLabel;
      if (ctrlPropGrid != null)
      {
        ctrlPropGrid.ModelSource = ms;
        ctrlPropGrid.ShowHelp += new HelpEventHandler(OnGridHelpRequested);
      }
      // WinForms shows the title-bar help button only when both the minimize and maximize boxes
      // are off.
      HelpButton = true;
      MaximizeBox = false;
      MinimizeBox = false;
      HelpRequested += new HelpEventHandler(OnFormHelpRequested);
      
      SolFormsTr.TranslateControl(this);
    }
    private void SetHelpIndexFile()
    {
      if (ms == null || alfaReport == null)
        return;
      AlfaReportTemplate template = ms.ReportManager.Templates.FindByName(alfaReport.Template);
      if (template != null)
        helpIndexFile = template.GetAssistantHelpIndex();
    }
    protected void OnFormHelpRequested(object sender, HelpEventArgs args)
    {
      ShowFormHelp(sender, args);
    }
    protected void OnGridHelpRequested(object sender, HelpEventArgs args)
    {
      ShowPropertyGridHelp(sender, args);
    }
    private void ShowFormHelp(object sender, HelpEventArgs args)
    {
      if (helpIndexFile == "")
        return;
      string helpName = helpIndexFile;
      OpenDesignHelp(helpName);
    }
    private void ShowPropertyGridHelp(object sender, HelpEventArgs args)
    {
      // Property help opens only when the grid's selection is an AlfaObjDescriptor.
      if (!(((AlfaPropertyGrid)sender).SelectedObject is AlfaObjDescriptor))
        return;
      string helpName = ms.GetExpandHelpFile();
      OpenDesignHelp(helpName);
    }
    protected void SetGridCaption(TreeNode aSelectedNode)
    {
      // Clears the caption first, so it stays blank when there is no grid or selection.
      SetGridCaption("");
      if (ctrlPropGrid == null || ctrlPropGrid.SelectedObject == null)
        return;
      string text = aSelectedNode != null ? aSelectedNode.Text : "";
      // In developer mode the template class is appended: a node "Totals" with class "Sum" shows
      // "Totals (Sum_Grid)".
      if (ms.ExpandManager.IsDeveloper)
      {
        string idText = ctrlPropGrid.ObjectDescriptor.TemplateClassName;
        SetGridCaption(text + " (" + idText + "_Grid)");
      }
      else
        SetGridCaption(text);
    }
    private void SetGridCaption(string aText)
    {
      if (ctrlGridCaption != null)
        ctrlGridCaption.Text = aText;
    }
    protected void OpenDesignHelp(string aLink)
    {
      if (string.IsNullOrWhiteSpace(aLink))
        return;            
      if (designHelpManager == null)
        return;
      
      // The link is appended directly, so it must be relative to the help path.
      string path = designHelpManager.GetHelpPath() + aLink;
      if (string.IsNullOrWhiteSpace(path))
        return;
      try
      {
        // Shell execution opens the help document with its associated program.
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
      }
      catch (Exception e)
      {
        // A failed launch is only logged, so the designer keeps running.
        LogHelper.WriteDebug(LogSubjects.General, e.Message, e, false);
      }
    }    
  }
}
