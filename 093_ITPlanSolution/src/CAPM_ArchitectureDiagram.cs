/*
 * Draws a diagram in three horizontal bands: business capabilities, business processes and ICT
 * objects. Each band lays out one node per object in rows. GetDiagramObjects builds a
 * CapabilityUsage from the capability references in the presentation globals and stores the three
 * object lists, and CreateReportDiagram draws the bands from those stored lists. The Refresh
 * action sets a flag so that the next OnGetData skips rebuilding the usage and only reads the
 * current selection. UpdateDiagramBySelection then disables every node not related to the selected
 * object. The selected object is saved to and restored from the runtime settings as a
 * "SelectedObject:<reference>" entry.
 */
using System;
using System.Drawing;

using AlfaCore;
using QuanoLix;
using PrideRen;
namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class CAPM_ArchitectureDiagram : AlfaCore.AlfaExecutable
  {
    /// <summary>
    /// Null until GetDiagramObjects finds capability references. While it is null, selection
    /// filtering is skipped.
    /// </summary>
    private CapabilityUsage usage = null;
    /// <summary>
    /// Set by the Refresh action and cleared by the next OnGetData, which then reuses the lists
    /// already computed.
    /// </summary>
    private bool bRefreshBySelection = false;
    /// <summary>
    /// Used as the outer margin of the whole diagram, on both sides and at top and bottom.
    /// </summary>
    private int margin = 5;
    private int minRowSpace = 2;                // vertical spacing between data items (if they are in same column)
    private int minColumnSpace = 2;             // horizontal spacing between data items (if they are on the same row)
    private int areaMargin = 5;                 // spacing between data items and crossing rectangle of row or column
    /// <summary>
    /// Space above the first item row inside a band, left for the band caption.
    /// </summary>
    private int areaTopMargin = 10;
    private int areaSpacing = 5;                // vertical spacing between rectangles of rows or columns
    // Item size in architecture diagram
    private int itemWidth = 50;
    private int itemHeight = 20;
    // Object selected by context action services
    private AlfaReference selectedObject = AlfaReference.Empty;

    /// <summary>
    /// The three lists are filled by GetDiagramObjects and drawn as the three bands in
    /// CreateReportDiagram.
    /// </summary>
    private AlfaRefImageArray capRefs = new AlfaRefImageArray();
    private AlfaRefImageArray procRefs = new AlfaRefImageArray();
    private AlfaRefImageArray ictRefs = new AlfaRefImageArray();

    public CAPM_ArchitectureDiagram()
    {
    }

    private void Init(AlfaReference contextRef)
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDiagram anObject)
    {
      try
      {
        // Restoring comes first so a saved selected object is in place before GetDiagramObjects
        // checks it.
        if (anObject.RestoreSettings)
        {
          RestoreSettings(anObject);
        }
        QuanoLix.AlfaDiagram diagram;

        if (!bRefreshBySelection)
        {
          Init(anObject.ContextReference);
          GetDiagramObjects(anObject);
        }
        else
        {
          // Only the first selected element is used as the focus. With no selection the filter is
          // cleared.
          AlfaRefArray selection = anObject.GetSelection();
          if (selection.Count != 0)
          {
            selectedObject = selection[0];
          }
          else
          {
            selectedObject = AlfaReference.Empty;
          }
          bRefreshBySelection = false;
        }

        diagram = CreateDiagram(anObject, anObject.BaseReference);
        if (diagram != null)
        {
          // The diagram is marked dirty and rescanned after all nodes are created, before nodes
          // are enabled or disabled by selection.
          diagram.Dirty = true;
          diagram.Rescan();
        }
        UpdateDiagramBySelection(diagram);
        anObject.Diagram = diagram;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public virtual void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
    {
      try
      {
        switch(anInfo.Name)
        {
          case "Refresh":
            // Only records the request. The redraw happens in the next OnGetData.
            bRefreshBySelection = true;
            break;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnSaveRunTimeSettings")]
    public void OnSaveRunTimeSettings(AlfaPresentationObject anObject)
    {
      try
      {
        AlfaStrArray solutionSettings = new AlfaStrArray();
        // Saved as "SelectedObject:" plus the reference, which is the format RestoreSettings
        // splits on ':'.
        solutionSettings.Add("SelectedObject:" + this.selectedObject);
        anObject.RunTimeSettings.SolutionSettings = solutionSettings;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Restore App settings or runtime arguments
    /// </summary>
    private bool RestoreSettings(AlfaPresentationObject anObject)
    {
      if (anObject.RunTimeSettings == null)
      {
        return false;
      }
      if (anObject.RunTimeSettings.SolutionSettings == null)
      {
        return false;
      }

      // A malformed or wrongly typed settings entry is ignored, leaving the current selection
      // unchanged. The method still returns true.
      try
      {
        AlfaStrArray solutionSettings = (AlfaStrArray)anObject.RunTimeSettings.SolutionSettings;

        for (int i = 0; i < solutionSettings.Count; i++)
        {
          AlfaStrArray setting = new AlfaStrArray(solutionSettings[i], ':');
          if (setting[0] == "SelectedObject")
          {
            this.selectedObject = new AlfaReference(setting[1]);
          }
        }
      }
      catch
      {
      }

      return true;
    }

    private void UpdateDiagramBySelection(QuanoLix.AlfaDiagram aDiagram)
    {
      if (aDiagram == null || usage == null)
      {
        return;
      }
      int i;

      // With no selection, every node is enabled again.
      if (selectedObject.IsEmpty)
      {
        for(i = 0; i < aDiagram.Objects.Count; i++)
        {
          aDiagram.Objects[i].Enabled = true;
        }
        return;
      }

      AlfaRefArray objRefs = new AlfaRefArray();
      AlfaRefArray procRefs = new AlfaRefArray();
      AlfaRefArray ictObjRefs = new AlfaRefArray();
      string className = Cntx.GetClassName(selectedObject);
      // A capability (Domain or BusinessFunction) keeps itself, its processes and its ICT objects.
      // A process keeps itself and its ICT objects. An ICT object keeps only itself. For any other
      // class all three lists stay empty, so every node with a reference is disabled.
      switch(className)
      {
        case "Domain":
        case "BusinessFunction":
          objRefs.Add(selectedObject);
          procRefs = usage.GetProcessesByCapability(selectedObject).GetReferences();
          ictObjRefs = usage.GetICTObjectsByCapability(selectedObject).GetReferences();
          break;
        case "BusinessProcess":
          procRefs.Add(selectedObject);
          ictObjRefs = usage.GetICTObjectsByProcess(selectedObject).GetReferences();
          break;
        case "ICTObject":
          ictObjRefs.Add(selectedObject);
          break;
      }
      AlfaRefArray refs = objRefs.Union(procRefs);
      refs = refs.Union(ictObjRefs);
      for(i = 0; i < aDiagram.Objects.Count; i++)
      {
        AlfaDiagramObject diaObj = aDiagram.Objects[i];
        AlfaReference objRef = diaObj.ObjRef;
        // Nodes without an object reference, such as the band rectangles, are left as they are.
        if (! objRef.IsEmpty)
        {
          if (refs.IndexOf(objRef) != -1)
          {
            diaObj.Enabled = true;
          }
          else
          {
            diaObj.Enabled = false;
          }
        }
      }
    }

    /// <summary>
    /// Creates a report diagram structure.
    /// </summary>
    /// <param name="aBaseRef">Base reference of a report</param>
    protected QuanoLix.AlfaDiagram CreateDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
    {
      // Create a new AlfaDiagram.
      QuanoLix.AlfaDiagram dia = anObject.CreateDiagram();
      dia.BaseReference = aBaseRef;
      dia.Landscape = true;
      dia.SetFormat(AlfaDiagramFormat.DefaultFormatName);

      CreateReportDiagram(dia);

      return dia;
    }

    private void GetDiagramObjects(AlfaPresentationObject anObject)
    {
      string state = Cntx.GetStrValue(anObject.ContextReference, "ApplicationState");
      DateTime date = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");
      // A missing Date on the context falls back to today for both application and business
      // support dates.
      if (date == DateTime.MinValue)
      {
        date = DateTime.Today;
      }

      AlfaRefArray capRefs = (AlfaRefArray)anObject.Globals["Capabilities"];
      // Without capability references, the usage and lists from any earlier call are kept.
      if (capRefs == null)
      {
        return;
      }
      this.usage = new CapabilityUsage(Cntx);
      this.usage.ConsiderApplications = true;
      this.usage.ConsiderFunctions = true;
      this.usage.ConsiderICTObjects = true;
      this.usage.ConsiderServices = true;
      this.usage.ConsiderProcesses = true;
      this.usage.ConsiderOrgaUnits = true;
      this.usage.AppDate = date;
      this.usage.BusinessSupportDate = date;
      this.usage.AppState = state;
      this.usage.Create(capRefs);

      this.capRefs = this.usage.GetCapabilities();
      this.procRefs = this.usage.GetProcesses();
      this.ictRefs = this.usage.GetICTObjects();

      // The remembered selection is kept only if it still appears in the matching list for its
      // class. Otherwise, or for an unknown class, it is cleared.
      string className = Cntx.GetClassName(selectedObject);
      switch (className)
      {
        case "Domain":
        case "BusinessFunction":
          if (this.capRefs.IndexOf(selectedObject) == -1)
          {
            selectedObject = AlfaReference.Empty;
          }
          break;
        case "BusinessProcess":
          if (this.procRefs.IndexOf(selectedObject) == -1)
          {
            selectedObject = AlfaReference.Empty;
          }
          break;
        case "ICTObject":
          if (this.ictRefs.IndexOf(selectedObject) == -1)
          {
            selectedObject = AlfaReference.Empty;
          }
          break;
        default:
          selectedObject = AlfaReference.Empty;
          break;
      }
    }

    private void CreateReportDiagram(QuanoLix.AlfaDiagram aDiagram)
    {
      AlfaReference baseRef = aDiagram.BaseReference;
      string baseClassName = Cntx.GetClassName(baseRef.ClassId);
      AlfaDPoint startPoint = new AlfaDPoint(margin, margin);
      // y collects each band's height plus areaSpacing, so each band starts just below the
      // previous one. The final total only ever enlarges the diagram height.
      int y = margin;

      y += DrawObjects(aDiagram, startPoint, this.capRefs, "DomainItems:Domain", SolTr.Translate("Business Capabilities"));
      y += areaSpacing;
      startPoint.Y = y;
      y += DrawObjects(aDiagram, startPoint, this.procRefs, "ProcessItem:BusinessProcess", SolTr.Translate("Business Processes"));
      y += areaSpacing;
      startPoint.Y = y;
      y += DrawObjects(aDiagram, startPoint, this.ictRefs, "FrameworkItem:ICTObject", SolTr.Translate("ICT Objects"));
      y += margin;

      if (aDiagram.Height < y)
      {
        aDiagram.Height = y;
      }
    }

    private int DrawObjects(QuanoLix.AlfaDiagram aDiagram,AlfaDPoint aStartPoint, AlfaRefImageArray objRefs, string aSource, string aCaption)
    {
      // Worked example: a diagram 500 wide gives a usable width of 480, so 480 / (50 + 2) = 9
      // items fit per row. With 20 objects, 20 / 9 = 2 rows plus one for the remainder gives 3
      // rows, and the height is 10 + 5 + 2 * 22 + 20 = 79.
      int width = aDiagram.Width - margin * 2 - areaMargin * 2;
      int objCount = objRefs.Count;
      int columnCount = 1;
      int maxItemsPerColumn = 1;
      if (objCount > 0)
      {
        maxItemsPerColumn = width / (itemWidth + minColumnSpace);
        columnCount = objCount / maxItemsPerColumn;
        if (objCount % maxItemsPerColumn != 0)
        {
          columnCount++;
        }
      }
      // An empty list still gets a band one item row high, with columnCount and maxItemsPerColumn
      // both 1.
      int height = areaTopMargin + areaMargin + (columnCount - 1) * (itemHeight + minRowSpace) + itemHeight;
      int areaWidth = aDiagram.Width - margin * 2;

      QuanoLix.AlfaDRect rect = new AlfaDRect(aStartPoint, new AlfaDSize(areaWidth, height));
      QuanoLix.AlfaDiagramNode node = (QuanoLix.AlfaDiagramNode)aDiagram.CreateObject("Rectangle", rect);
      node.Text = aCaption;
      node.BackColor = Color.AntiqueWhite;
      node.TextAttr.Bold = true;
      node.TextAttr.Size = 14;
      node.TextAttr.Color = Color.DarkGray;

      AlfaDPoint startPoint = aStartPoint;
      AlfaDSize size = new AlfaDSize(itemWidth, itemHeight);
      for (int columnIndex = 0; columnIndex < columnCount; columnIndex ++)
      {
        startPoint.Y = aStartPoint.Y + areaTopMargin + columnIndex * (itemHeight + minRowSpace);
        for (int itemIndex = 0; itemIndex < maxItemsPerColumn; itemIndex ++)
        {
          // Items fill each row left to right. The loop stops at objCount, so the last row may be
          // only partly filled.
          int index = columnIndex * maxItemsPerColumn + itemIndex;
          if (index >= objCount)
          {
            break;
          }
          startPoint.X = aStartPoint.X + areaMargin + itemIndex * (itemWidth + minColumnSpace);
          AlfaDRect objRect = new AlfaDRect(startPoint, size);
          AlfaRefImage objRef = objRefs[index];
          // Each node is bound to its object's reference, which is what UpdateDiagramBySelection
          // matches against. The tooltip is the object's image text.
          AlfaDiagramNode diaNode = aDiagram.CreateNode(objRef.Reference, aSource, objRect, false);
          diaNode.ToolTip = objRef.Image;
        }
      }
      // Returns the band height so the caller can place the next band.
      return height;
    }
  }
}
