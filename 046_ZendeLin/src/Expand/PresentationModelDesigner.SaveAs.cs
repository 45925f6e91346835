/*
 * Exports the definitions behind the selected designer tree node to an XML file in the runtime
 * temp folder, and adds applications, explorers and explorer nodes to the view manager. CmSaveAs
 * resolves the node's Tag, builds a file name from the node text and a type-specific suffix, and
 * records the path. It then picks one branch, by Tag type, marker string or node identity, to
 * write a document under a BriritorViewModel root. Application exports go through
 * SaveApplicationDetails, which follows an application to its explorers, their workspaces and the
 * views those workspaces list. Every command clears state first and reports exceptions through
 * state.SetError instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin.Expand
{
  public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner
  {
    /// <summary>
    /// Exports the selected node to a temp XML file and returns the file path in ev.Result; the
    /// caller gets that path even if writing fails, with the failure recorded in state.
    /// </summary>
    void CmSaveAs(PresentationEvent ev)
    {
      // Clearing first means an error left by an earlier command cannot be mistaken for a failure
      // of this export.
      state.Clear();
      try
      {
        AlfaViewManager viewMgr = ms.ViewManager;
        AlfaExplNode node = SelectedNode;
        // When the Tag is null this stays the bare node text, with no suffix and no .xml
        // extension, and no type branch below can match.
        string dialogName = node.Text;
        object nodeObj = node.Tag;
        if (nodeObj != null)
        {
          // A view entry is only a reference, so it is swapped for the graphic view or workspace
          // definition it names; other entry types keep the entry itself, and a failed lookup
          // leaves nodeObj null.
          if (nodeObj is AlfaViewEntry)
          {
            AlfaViewEntry entry = (AlfaViewEntry)nodeObj;
            switch (entry.Type)
            {
              case AlfaViewEntry.Types.GraphicView: nodeObj = viewMgr.GetGraphicViewDef(entry.Name); break;
              case AlfaViewEntry.Types.Workspace: nodeObj = viewMgr.GetWorkSpaceDef(entry.Name); break;
            }
          }

          // These tests have no else, so the last matching test sets the suffix; an InstanceEditor
          // view gets "_View" here and then "_Editor" below.
          string objExt = "";
          if (nodeObj is AlfaPresentationDef) objExt = "_PO";
          if (nodeObj is AlfaViewDef) objExt = "_View";
          if (nodeObj is AlfaObjectViewDef) objExt = "_ObjectView";
          if (nodeObj is AlfaObjectCockpitDef) objExt = "_ObjectCockpit";
          if (nodeObj is AlfaAppDef) objExt = "_Application";
          if (nodeObj is AlfaExplorerDef) objExt = "_Explorer";
          if (nodeObj is AlfaWorkSpaceDef) objExt = "_WorkSpace";
          if (nodeObj is AlfaXmlObject) objExt = "_XmlObject";
          if (nodeObj is AlfaGuiScheme) objExt = "_GuiScheme";
          // This runs after the plain AlfaViewDef test so it can replace "_View" for instance
          // editors.
          if (nodeObj is AlfaViewDef && ((AlfaViewDef)nodeObj).Type == AlfaViewDef.Types.InstanceEditor) objExt = "_Editor";
          if (nodeObj is AlfaTextTemplate) objExt = "_TextTemplate";
          if (nodeObj is AlfaStateMonitorDef) objExt = "_MonitorTemplate";
          if (nodeObj is AlfaIconGroupDef) objExt = "_IconGroupDef";
          if (nodeObj is DataWorkbenchDef) objExt = "_DataWorkbenchDef";

          if (nodeObj is AlfaWizardDef) objExt = "_WizardDef";
          if (nodeObj is AlfaWizardStep) objExt = "_WizardViewDef";
          if (nodeObj is AlfaWizardCheck) objExt = "_CheckEntry";

          if (nodeObj is AlfaSelectorDef) objExt = "_Selector";
          if (nodeObj is AlfaSelectorClassEntry) objExt = "_SelectorClassEntry";

          // Folder nodes carry a marker string as their Tag, and that marker becomes the suffix;
          // node text "Apps" with Tag "Applications" gives "AppsApplications.xml".
          if (nodeObj is string) objExt = (string)nodeObj;

          dialogName = node.Text + objExt + ".xml";
        }

        // Path.Combine throws on characters that are invalid in a path, and the catch turns that
        // into a state error.
        dialogName = System.IO.Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, dialogName);
        // The path is recorded before anything is written, so it is listed even when no branch
        // writes a file or writing fails.
        tmpFiles.Add(dialogName);
        ev.Result = dialogName;
        // Shared by every branch: each branch creates it inside its own try, and its finally
        // closes it only if construction succeeded, which also leaves any partly written file
        // closed.
        AlfaXmlWriter xmlWriter = null;
        // The view manager writes this definition itself, so no root element is opened here.
        if (nodeObj is AlfaAppEnvDef)
        {
          viewMgr.WriteXml(dialogName);
        }
        else if (nodeObj is AlfaAppDef)
        {
          AlfaAppDef anApp = (AlfaAppDef)nodeObj;
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            // The three-argument-free overload opens and closes its own document and
            // BriritorViewModel root.
            SaveApplicationDetails(anApp, xmlWriter);
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (nodeObj is string && ((string)nodeObj) == "Applications")
        {
          // Exports every application under one root. Each child Tag is cast to AlfaAppDef, so a
          // child with another Tag type throws and the export ends in the catch.
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");
            for (int i = 0; i < node.Nodes.Count; ++i)
            {
              AlfaAppDef anApp = (AlfaAppDef)(node.Nodes[i]).Tag;
              // Passing false stops SaveApplicationDetails from opening a second document, so all
              // applications share the root opened above.
              SaveApplicationDetails(anApp, xmlWriter, false);
            }
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (nodeObj is AlfaExplorerDef)
        {
          AlfaExplorerDef explorer = (AlfaExplorerDef)nodeObj;
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            // Every export wraps its definitions in one BriritorViewModel root element.
            // WriteEndElement and WriteEndDocument close it before the finally block closes the
            // writer.
            xmlWriter.WriteStartElement("BriritorViewModel");

            // The explorer is written first, followed by the workspaces and views it reaches.
            explorer.WriteXml(xmlWriter);

            AlfaViewEntryArray views = new AlfaViewEntryArray();
            // Gathers the entries of every node of the explorer into one array before any lookups
            // run.
            for (int i = 0; i < explorer.Nodes.Count; ++i) views.Adjoin(explorer.Nodes[i].Entries);
            AlfaViewEntryArray workSpaceViews = new AlfaViewEntryArray();
            for (int i = 0; i < views.Count; ++i)
            {
              AlfaViewEntry entry = views[i];
              // Only workspace entries are followed. Other entry types in the explorer's nodes are
              // not written by this branch.
              if (entry.IsWorkspace)
              {
                AlfaWorkSpaceDef workspace = viewMgr.WorkSpaces.FindByName(entry.Name);
                if (workspace != null)
                {
                  workspace.WriteXml(xmlWriter);
                  for (int j = 0; j < workspace.Entries.Count; ++j)
                  {
                    // Entries are collected across all workspaces first, so every workspace
                    // definition comes before any view definition in the file.
                    workSpaceViews.Adjoin(workspace.Entries[j]);
                  }
                }
              }
            }
            for (int i = 0; i < workSpaceViews.Count; ++i)
            {
              // Names that have no view definition are skipped instead of failing the export.
              AlfaViewDef aView = viewMgr.Views.FindByName(workSpaceViews[i].Name);
              if (aView != null)
              {
                aView.WriteXml(xmlWriter);
              }
            }

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (nodeObj is string && ((string)nodeObj) == "PresentationObjects")
        {
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");
            // Writes every presentation in the view manager, whatever node under the marker was
            // chosen.
            for (int i = 0; i < viewMgr.Presentations.Count; ++i)
            {
              viewMgr.Presentations[i].WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if(xmlWriter != null)  xmlWriter.Close();
          }
        }
        else if (nodeObj is string && ((string)nodeObj) == "PresentationGroup")
        {
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");
            // The group filter compares the node text with each presentation's Group using
            // ordinal, case-sensitive string equality.
            string nodeName = node.Text;

            for (int i = 0; i < viewMgr.Presentations.Count; ++i)
            {
              if (viewMgr.Presentations[i].Group == nodeName) viewMgr.Presentations[i].WriteXml(xmlWriter);
            }

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (nodeObj is string && ((string)nodeObj) == "TextTemplates")
        {
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");
            for (int i = 0; i < viewMgr.TextTemplates.Count; ++i)
            {
              viewMgr.TextTemplates[i].WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (nodeObj is string && ((string)nodeObj) == "Icon Gallery")
        {
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");
            for (int i = 0; i < viewMgr.IconGroups.Count; ++i)
            {
              viewMgr.IconGroups[i].WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (nodeObj is AlfaWorkSpaceDef)
        {
          AlfaWorkSpaceDef workSpace = (AlfaWorkSpaceDef)nodeObj;
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");

            // The workspace definition comes first, followed by each listed view found by name;
            // names with no definition are skipped.
            workSpace.WriteXml(xmlWriter);
            for (int i = 0; i < workSpace.Entries.Count; ++i)
            {
              AlfaViewDef aView = viewMgr.Views.FindByName(workSpace.Entries[i].Name);
              if (aView != null) aView.WriteXml(xmlWriter);
            }

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (nodeObj is AlfaViewDef)
        {
          AlfaViewDef aView = (AlfaViewDef)nodeObj;
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");

            aView.WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (nodeObj is AlfaObjectViewDef)
        {
          AlfaObjectViewDef aView = (AlfaObjectViewDef)nodeObj;
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");

            aView.WriteXml(xmlWriter);

            // Each entry is handled by type. Graphic views are written directly. A workspace is
            // written along with its graphic-view entries, and any other entry type is ignored.
            for (int i=0; i<aView.Entries.Count; ++i)
            {
              AlfaViewEntry entry = aView.Entries[i];
              switch (entry.Type)
              {
                case AlfaViewEntry.Types.GraphicView:
                  {
                    AlfaViewDef view = viewMgr.GetGraphicViewDef(entry.Name);
                    if (view != null)
                    {
                      view.WriteXml(xmlWriter);
                    }
                    break;
                  }
                case AlfaViewEntry.Types.Workspace:
                  {
                    // Same name as entry.Name, since entry is aView.Entries[i].
                    AlfaWorkSpaceDef workSpace = viewMgr.GetWorkSpaceDef(aView.Entries[i].Name);
                    if (workSpace != null)
                    {
                      workSpace.WriteXml(xmlWriter);

                      for (int j = 0; j < workSpace.Entries.Count; ++j)
                      {
                        if (workSpace.Entries[j].IsGraphicView)
                        {
                          // This overload takes the workspace entry itself rather than its name.
                          AlfaViewDef view = viewMgr.GetGraphicViewDef(workSpace.Entries[j]);
                          if (view != null) view.WriteXml(xmlWriter);
                        }
                      }
                    }
                    break;
                  }
              }
            }

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (nodeObj is AlfaObjectCockpitDef)
        {
          AlfaObjectCockpitDef aView = (AlfaObjectCockpitDef)nodeObj;
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");

            aView.WriteXml(xmlWriter);

            // Unlike the object view branch, a cockpit exports only its graphic-view entries;
            // workspace entries are not followed.
            for (int i = 0; i < aView.Entries.Count; ++i)
            {
              AlfaViewEntry entry = aView.Entries[i];
              if(entry.Type == AlfaViewEntry.Types.GraphicView)
              {
                AlfaViewDef view = viewMgr.GetGraphicViewDef(entry.Name);
                if (view != null)
                {
                  view.WriteXml(xmlWriter);
                }
              }
            }

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (node == wizardRoot)
        {
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");

            // Writes every wizard, regardless of group.
            for (int i = 0; i < viewMgr.Wizards.Count; ++i)
            {
              viewMgr.Wizards[i].WriteXml(xmlWriter);
            }

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (node == classSettingsRoot)
        {
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");

            for (int i = 0; i < viewMgr.ClassSettingsArray.Count; ++i)
            {
              viewMgr.ClassSettingsArray[i].WriteXml(xmlWriter);
            }

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (nodeObj is string && ((string)nodeObj) == "WizardGroup")
        {
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");

            for (int i = 0; i < viewMgr.Wizards.Count; ++i)
            {
              // Only wizards whose Group equals the node text are written, compared
              // case-sensitively.
              if (viewMgr.Wizards[i].Group == node.Text) viewMgr.Wizards[i].WriteXml(xmlWriter);
            }

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (nodeObj is AlfaObjectDef)
        {
          AlfaObjectDef obj = (AlfaObjectDef)nodeObj;
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");

            obj.WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (node.Tag is AlfaSelectorClassEntry)
        {
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");

            ((AlfaSelectorClassEntry)node.Tag).WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
        else if (node.Nodes != null)
        {
          ArrayList objects = new ArrayList();
          for (int i = 0; i < node.Nodes.Count; ++i)
          {
            if (node.Nodes[i].Tag != null && node.Nodes[i].Tag is AlfaObjectDef)
            {
              objects.Add(node.Nodes[i].Tag);
            }
          }
          try
          {
            xmlWriter = new AlfaXmlWriter(dialogName, System.Text.Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("BriritorViewModel");

            for (int i = 0; i < objects.Count; ++i)
            {
              ((AlfaObjectDef)objects[i]).WriteXml(xmlWriter);
            }

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter != null) xmlWriter.Close();
          }
        }
      }
      catch (System.Exception e)
      {
        // Every failure is reported through state, including casts, lookups, path building and
        // writer errors, so the command never throws to its caller.
        state.SetError(e);
      }
    }

    /// <summary>
    /// Writes an application export as a complete document of its own; used by the
    /// single-application branch of CmSaveAs.
    /// </summary>
    internal void SaveApplicationDetails(AlfaAppDef anApp, AlfaXmlWriter writer)
    {
      SaveApplicationDetails(anApp, writer, true);
    }

    /// <summary>
    /// Writes the application, its explorers, their workspaces and those workspaces' views, in that
    /// order. With asDocument false, the caller owns the document and root, which lets several
    /// applications share one file.
    /// </summary>
    private void SaveApplicationDetails(AlfaAppDef anApp, AlfaXmlWriter writer, bool asDocument)
    {
      AlfaViewManager viewMgr = ms.ViewManager;
      if (asDocument)
      {
        writer.WriteStartDocument();
        writer.WriteStartElement("BriritorViewModel");
      }

      anApp.WriteXml(writer);

      AlfaViewEntryArray expViews = new AlfaViewEntryArray();
      // Applications refer to explorers by name; a name with no explorer definition is skipped,
      // along with everything it would reach.
      for (int i = 0; i < anApp.Explorers.Count; ++i)
      {
        AlfaExplorerDef anExplorer = viewMgr.Explorers.FindByName(anApp.Explorers[i]);
        if (anExplorer != null)
        {
          anExplorer.WriteXml(writer);
          for (int j = 0; j < anExplorer.Nodes.Count; ++j) expViews.Adjoin(anExplorer.Nodes[j].Entries);
        }
      }
      // Views are gathered as names here, whereas the explorer export in CmSaveAs gathers entries.
      AlfaStrArray views = new AlfaStrArray();
      for (int i = 0; i < expViews.Count; ++i)
      {
        // Every explorer entry is tried as a workspace by name, whatever its type. Names that are
        // not workspaces return null and are skipped.
        AlfaWorkSpaceDef workspace = viewMgr.WorkSpaces.FindByName(expViews[i].Name);
        if (workspace != null)
        {
          workspace.WriteXml(writer);
          for (int j = 0; j < workspace.Entries.Count; ++j)
          {
            views.Adjoin(workspace.Entries[j].Name);
          }
        }
      }
      // Runs after all workspaces are written, so view definitions follow every workspace in the
      // output.
      for (int i = 0; i < views.Count; ++i)
      {
        AlfaViewDef aView = viewMgr.Views.FindByName(views[i]);
        if (aView != null)
        {
          aView.WriteXml(writer);
        }
      }

      if (asDocument)
      {
        writer.WriteEndElement();
        writer.WriteEndDocument();
      }
    }

    /// <summary>
    /// Creates an application with a unique name and a new Guid, registers it, and adds a tree node
    /// for it under the applications root.
    /// </summary>
    void CmNewApplication(PresentationEvent ev)
    {
      state.Clear();
      try
      {
        AlfaViewManager viewMgr = ModelSource.ViewManager;
        AlfaAppDef app = new AlfaAppDef();
        // The manager derives a unique name from the base "Application", so repeated commands
        // never add duplicate names.
        app.Name = viewMgr.GetApplicationUniqueName("Application");
        app.Guid = AlfaGuid.New();
        viewMgr.Applications.Add(app);
        // Sorting after adding keeps the application collection ordered by the collection's own
        // comparison.
        viewMgr.Applications.Sort();
        SetChanges(app);
        AlfaExplNode node = applRoot.CreateNode(app.Name) as AlfaExplNode;
        // The Tag links the tree node to its definition; CmSaveAs and the other commands read it
        // back from the selected node.
        node.Tag = (object)app;
        node.Picture = "Application";
        node.HasMenu = true;

        PrepareTreeUpdate(applRoot, app);
      }
      catch (System.Exception e)
      {
        state.SetError(e);
      }
    }

    /// <summary>
    /// Adds an explorer to the application on the selected node. That node's Tag must be an
    /// AlfaAppDef, or the cast throws and the error goes to state.
    /// </summary>
    void CmNewExplorer(PresentationEvent ev)
    {
      state.Clear();
      if (SelectedNode == null) return;

      try
      {
        AlfaViewManager viewMgr = ModelSource.ViewManager;
        AlfaExplorerDef anExplorer = new AlfaExplorerDef();
        anExplorer.Name = viewMgr.GetExplorerUniqueName("Explorer");
        anExplorer.Guid = AlfaGuid.New();

        AlfaExplNode activeNode = SelectedNode;
        AlfaAppDef actApp = (AlfaAppDef)activeNode.Tag;
        // The application keeps only the explorer's name. SaveApplicationDetails follows this name
        // through viewMgr.Explorers, so both additions are needed for the explorer to be exported
        // with the app.
        actApp.Explorers.Add(anExplorer.Name);

        viewMgr.Explorers.Add(anExplorer);
        viewMgr.Explorers.Sort();
        SetChanges(actApp);
        // The new tree node goes under the selected application node, with its Tag set to the
        // explorer definition.
        AlfaExplNode node = SelectedNode.CreateNode(anExplorer.Name) as AlfaExplNode;
        node.Tag = (object)anExplorer;
        node.Picture = "Explorer";
        node.HasMenu = true;

        PrepareTreeUpdate(activeNode, anExplorer);
      }
      catch (System.Exception e)
      {
        state.SetError(e);
      }
    }

    /// <summary>
    /// Detaches the selected explorer from its parent application. The selected node's Tag must be
    /// an explorer, and its parent's Tag an application.
    /// </summary>
    void CmRemoveExplorer(PresentationEvent ev)
    {
      state.Clear();
      if (SelectedNode == null) return;

      try
      {
        AlfaExplNode appNode = SelectedNode.Parent as AlfaExplNode;
        AlfaExplorerDef anExplorer = (AlfaExplorerDef)SelectedNode.Tag;
        AlfaAppDef actApp = (AlfaAppDef)appNode.Tag;
        // Only the name reference in the application is removed; viewMgr.Explorers is not changed
        // here.
        actApp.Explorers.Remove(anExplorer.Name);

        // The application's subtree is rebuilt from its definitions instead of removing the single
        // node, then the application node is selected and scrolled into view.
        RescanApplications(appNode);
        SelectNode(appNode);
        appNode.EnsureVisible();
        SetChanges(actApp);
      }
      catch (System.Exception e)
      {
        state.SetError(e);
      }
    }

    /// <summary>
    /// Adds an explorer node definition to the explorer on the selected node, named from the
    /// "String" value of tmpInstance.
    /// </summary>
    void CmNewExplNode(PresentationEvent ev)
    {
      state.Clear();
      if (SelectedNode == null) return;
      try
      {
        AlfaExplorerDef expl = (AlfaExplorerDef)SelectedNode.Tag;
        string value = ModelSource.Context.GetStrValue(tmpInstance, "String");
        // A null or empty name returns before anything is changed; the return is inside the try,
        // so no error is recorded.
        if (string.IsNullOrEmpty(value)) return;
        AlfaExplNodeDef def = new AlfaExplNodeDef(value);
        // The definition gets a back-reference to its explorer before being added to it.
        def.Explorer = expl;
        expl.Nodes.Add(def);
        SetChanges(expl);
        // The whole applications subtree is rebuilt, because the new node definition affects every
        // application that shows this explorer.
        RescanApplications(applRoot);
        PrepareTreeUpdate(applRoot, def);
      }
      catch (System.Exception e)
      {
        state.SetError(e);
      }
    }
  }
}
