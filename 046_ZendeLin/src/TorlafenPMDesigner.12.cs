using System;
using System.IO;
using System.Runtime.InteropServices;

using QuanoLix;
using TorlafenCore;
using PrideRen;

using TorlafenConstants = TorlafenCore.TorlafenConstants;
using TorlafenDataExchange = TorlafenCore.TorlafenDataExchange;
using TorlafenSqlUtility = TorlafenCore.TorlafenSqlUtility;

namespace ZendeLin
{
  public partial class TorlafenPMDesigner : ZendeLin.ExpandWeb_Old.ExpandDesignerBase_OLD
  {
    /// <summary>
    /// Builds a file name in the temporary folder from the selected node, records it in TmpFiles,
    /// returns the path through ev.Result and writes the XML for whatever the node stands for. Any
    /// exception is caught and stored in state rather than thrown.
    /// </summary>
    private void CmSaveAs(PresentationEvent ev)
    {
      state.Clear();
      try
      {
        TorlafenViewManager viewManager = ms.ViewManager;
        TorlafenExplNode selectedNode = SelectedNode;
        string strText = selectedNode.Text;
        object tag = selectedNode.Tag;

        // When the node has no tag, the file name is the bare node text, with no suffix and no
        // ".xml".
        if (tag != null)
        {
          string str;
          // A view or workspace entry is only a name, so it is swapped for the definition it
          // names. If no definition is found, tag becomes null: no suffix is added and the later
          // type branches do not match it.
          if ((object) (tag as TorlafenViewEntry) != null)
          {
            TorlafenViewEntry viewEntry = (TorlafenViewEntry) tag;
            switch (viewEntry.Type)
            {
              case TorlafenViewEntry.Types.View:
                tag = (object) viewManager.GetGraphicViewDef(viewEntry.Name);
                break;
              case TorlafenViewEntry.Types.WorkSpace:
                tag = (object) viewManager.GetWorkSpaceDef(viewEntry.Name);
                break;
            }
          }
          // Every matching check overwrites str, so the last match wins. The Editor check must
          // stay after the plain TorlafenViewDef check, or an editor would be labelled "_View".
          // Example: a view node "Orders" of type Editor gives "Orders_Editor.xml".
          str = "";
          if (tag is TorlafenPresentationDef) { str = "_PO"; }
          if (tag is TorlafenViewDef) { str = "_View"; }
          if (tag is TorlafenObjectViewDef) { str = "_ObjectView"; }
          if (tag is TorlafenObjectCockpitDef) { str = "_ObjectCockpit"; }
          if (tag is TorlafenAppDef) { str = "_Application"; }
          if (tag is TorlafenExplorerDef) { str = "_Explorer"; }
          if (tag is TorlafenWorkSpaceDef) { str = "_WorkSpace"; }
          if (tag is TorlafenXmlObject) { str = "_XmlObject"; }
          if (tag is TorlafenGuiScheme) { str = "_GuiScheme"; }
          if (tag is TorlafenViewDef && ((TorlafenViewDef) tag).Type == TorlafenViewDef.Types.Editor) { str = "_Editor"; }
          if (tag is TorlafenTextTemplate) { str = "_TextTemplate"; }
          if (tag is TorlafenStateMonitorDef) { str = "_MonitorTemplate"; }
          if (tag is TorlafenIconGroupDef) { str = "_IconGroupDef"; }
          if (tag is TorlafenCore.DataWorkbench.DataWorkbenchDef) { str = "_DataWorkbenchDef"; }
          if (tag is TorlafenWizardDef) { str = "_WizardDef"; }
          if (tag is TorlafenWizardStep) { str = "_WizardViewDef"; }
          if (tag is TorlafenWizardCheck) { str = "_CheckEntry"; }
          if (tag is TorlafenSelectorDef) { str = "_Selector"; }
          if (tag is TorlafenSelectorClassEntry) { str = "_SelectorClassEntry"; }
          // A string tag marks a group node and is used as the suffix itself. For example, node
          // "All" with tag "Applications" gives "AllApplications.xml".
          if (tag is string) { str = (string) tag; }
          strText = selectedNode.Text + str + ".xml";
        }

        strText = Path.Combine(TorlafenCore.TorlafenRunTimeEnv.TmpPhysicalPath, strText);
        // The path is recorded and handed back before anything is written, so it is listed even
        // when writing fails.
        TmpFiles.Add(strText);
        ev.Result = (object) strText;

        TorlafenXmlWriter xmlWriter1 = null;
        // Branch order matters: the first match decides the export, and the string-tag and
        // root-node branches sit between the type checks.
        if ((object) (tag as TorlafenAppEnvDef) != null)
        {
          viewManager.WriteXml(strText);
        }
        else if ((object) (tag as TorlafenAppDef) != null)
        {
          TorlafenAppDef anApp = (TorlafenAppDef) tag;
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            SaveApplicationDetails(anApp, xmlWriter1);
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if (tag as string == "Applications")
        {
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            for (int index = 0; index < selectedNode.Nodes.Count; ++index)
            {
              TorlafenAppDef anApp = (TorlafenAppDef) selectedNode.Nodes[index].Tag;
              SaveApplicationDetails(anApp, xmlWriter1);
            }
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if ((object) (tag as TorlafenExplorerDef) != null)
        {
          TorlafenExplorerDef anExpl = (TorlafenExplorerDef) tag;
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            anExpl.WriteXml(xmlWriter1);
            // Entries from all nodes of the explorer are merged first. Only the workspace entries
            // are then resolved, and after that the views those workspaces contain. This keeps
            // each workspace ahead of its views in the file.
            TorlafenViewEntryArray adjoin1 = new TorlafenViewEntryArray();
            for (int index = 0; index < anExpl.Nodes.Count; ++index)
              adjoin1.Adjoin(anExpl.Nodes[index].Entries);
            TorlafenViewEntryArray adjoin2 = new TorlafenViewEntryArray();
            for (int index1 = 0; index1 < adjoin1.Count; ++index1)
            {
              TorlafenViewEntry torlafenViewEntry = adjoin1[index1];
              if (torlafenViewEntry.IsWorkspace)
              {
                // Workspaces or views that cannot be found by name are skipped without error.
                TorlafenWorkSpaceDef workSpaceDef = viewManager.WorkSpaces.FindByName(torlafenViewEntry.Name);
                if (workSpaceDef != null)
                {
                  workSpaceDef.WriteXml(xmlWriter1);
                  for (int index2 = 0; index2 < workSpaceDef.Entries.Count; ++index2)
                    adjoin2.Adjoin(workSpaceDef.Entries[index2]);
                }
              }
            }
            for (int index = 0; index < adjoin2.Count; ++index)
            {
              TorlafenViewDef torlafenViewDef = viewManager.Views.FindByName(adjoin2[index].Name);
              if (torlafenViewDef != null)
                torlafenViewDef.WriteXml(xmlWriter1);
            }
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if (tag as string == "PresentationObjects")
        {
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            for (int index = 0; index < viewManager.Presentations.Count; ++index)
              viewManager.Presentations[index].WriteXml(xmlWriter1);
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if (tag as string == "PresentationGroup")
        {
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            string text = selectedNode.Text;
            for (int index = 0; index < viewManager.Presentations.Count; ++index)
            {
              // A presentation belongs to this group only when its Group equals the node text
              // exactly.
              if (viewManager.Presentations[index].Group == text)
                viewManager.Presentations[index].WriteXml(xmlWriter1);
            }
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if (tag as string == "TextTemplates")
        {
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            for (int index = 0; index < viewManager.TextTemplates.Count; ++index)
              viewManager.TextTemplates[index].WriteXml(xmlWriter1);
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if (tag as string == "Icon Gallery")
        {
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            for (int index = 0; index < viewManager.IconGroups.Count; ++index)
              viewManager.IconGroups[index].WriteXml(xmlWriter1);
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if ((object) (tag as TorlafenWorkSpaceDef) != null)
        {
          TorlafenWorkSpaceDef wsDef = (TorlafenWorkSpaceDef) tag;
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            wsDef.WriteXml(xmlWriter1);
            for (int index = 0; index < wsDef.Entries.Count; ++index)
            {
              TorlafenViewDef torlafenViewDef = viewManager.Views.FindByName(wsDef.Entries[index].Name);
              if (torlafenViewDef != null)
                torlafenViewDef.WriteXml(xmlWriter1);
            }
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if ((object) (tag as TorlafenViewDef) != null)
        {
          TorlafenViewDef torlafenViewDef1 = (TorlafenViewDef) tag;
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            torlafenViewDef1.WriteXml(xmlWriter1);
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if ((object) (tag as TorlafenObjectViewDef) != null)
        {
          TorlafenObjectViewDef torlafenObjectViewDef = (TorlafenObjectViewDef) tag;

          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            torlafenObjectViewDef.WriteXml(xmlWriter1);
            for (int index = 0; index < torlafenObjectViewDef.Entries.Count; ++index)
            {
              TorlafenViewEntry entry = torlafenObjectViewDef.Entries[index];

              switch (entry.Type)
              {
                case TorlafenViewEntry.Types.View:
                  // tag is reused only as a scratch variable here, because the branch has already
                  // been chosen.
                  tag = (object) viewManager.GetGraphicViewDef(entry.Name);
                  if (tag != null)
                    ((TorlafenViewDef) tag).WriteXml(xmlWriter1);
                  break;
                case TorlafenViewEntry.Types.WorkSpace:
                  TorlafenWorkSpaceDef workSpaceDef = viewManager.GetWorkSpaceDef(torlafenObjectViewDef.Entries[index].Name);
                  if (workSpaceDef != null)
                  {
                    workSpaceDef.WriteXml(xmlWriter1);
                    for (int index1 = 0; index1 < workSpaceDef.Entries.Count; ++index1)
                    {
                      // Only graphic-view entries of the workspace are resolved. Other entry kinds
                      // in the workspace are not exported.
                      if (workSpaceDef.Entries[index1].IsGraphicView)
                      {
                        TorlafenViewDef torlafenViewDef2 = viewManager.GetGraphicViewDef(workSpaceDef.Entries[index1]);
                        if (torlafenViewDef2 != null)
                          torlafenViewDef2.WriteXml(xmlWriter1);
                      }
                    }
                  }
                  break;
              }
            }
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }

        }
        else if ((object) (tag as TorlafenObjectCockpitDef) != null)
        {

          TorlafenObjectCockpitDef torlafenObjectViewDef = (TorlafenObjectCockpitDef) tag;

          try
          {
           xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
           xmlWriter1.WriteStartDocument();
           xmlWriter1.WriteStartElement("BriritorViewModel");
           torlafenObjectViewDef.WriteXml(xmlWriter1);
           for (int index = 0; index < torlafenObjectViewDef.Entries.Count; ++index)
           {
             TorlafenViewEntry entry = torlafenObjectViewDef.Entries[index];

             // Unlike object views, cockpits export only their direct view entries. Workspace
             // entries are ignored.
             if (entry.Type == TorlafenViewEntry.Types.View)
             {
               tag = (object) viewManager.GetGraphicViewDef(entry.Name);
               if (tag != null)
                 ((TorlafenViewDef) tag).WriteXml(xmlWriter1);
             }
           }
           xmlWriter1.WriteEndElement();
           xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }

        }
        else if (selectedNode == wizardRoot)
        {
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            for (int index = 0; index < viewManager.Wizards.Count; ++index)
              viewManager.Wizards[index].WriteXml(xmlWriter1);
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if (selectedNode == classSettingsRoot)
        {
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            for (int index = 0; index < viewManager.ClassSettingsArray.Count; ++index)
              viewManager.ClassSettingsArray[index].WriteXml(xmlWriter1);
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if (tag as string == "WizardGroup")
        {
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            for (int index = 0; index < viewManager.Wizards.Count; ++index)
            {
              // Wizards are matched to the group by comparing their Group to the node text
              // exactly.
              if (viewManager.Wizards[index].Group == selectedNode.Text)
                viewManager.Wizards[index].WriteXml(xmlWriter1);
            }
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if ((object) (tag as TorlafenObjectDef) != null)
        {
          TorlafenObjectDef torlafenObjectDef = (TorlafenObjectDef) tag;
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            torlafenObjectDef.WriteXml(xmlWriter1);
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if ((object) (selectedNode.Tag as TorlafenSelectorClassEntry) != null)
        {
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            ((TorlafenSelectorClassEntry) selectedNode.Tag).WriteXml(xmlWriter1);
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if (selectedNode.Nodes != null)
        {
          System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
          for (int index = 0; index < selectedNode.Nodes.Count; ++index)
          {
            if (selectedNode.Nodes[index].Tag != null && selectedNode.Nodes[index].Tag is TorlafenObjectDef)
              arrayList.Add(selectedNode.Nodes[index].Tag);
          }
          try
          {
            xmlWriter1 = new TorlafenXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            for (int index = 0; index < arrayList.Count; ++index)
              ((TorlafenObjectDef)arrayList[index]).WriteXml(xmlWriter1);
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Writes one complete document: the application, then its explorers, the workspaces reached
    /// from their nodes, and the views inside those workspaces. Explorers are looked up by name,
    /// and names with no matching explorer are skipped.
    /// </summary>
    internal void SaveApplicationDetails(TorlafenAppDef anApp, TorlafenXmlWriter writer)
    {
      TorlafenViewManager viewManager = ms.ViewManager;
      writer.WriteStartDocument();
      writer.WriteStartElement("BriritorViewModel");
      anApp.WriteXml(writer);
      TorlafenViewEntryArray torlafenViewEntryArray = new TorlafenViewEntryArray();
      for (int index = 0; index < anApp.Explorers.Count; ++index)
      {
        TorlafenExplorerDef explorer = viewManager.Explorers.FindByName(anApp.Explorers[index]);
        if (explorer != null)
        {
          explorer.WriteXml(writer);
          for (int index1 = 0; index1 < explorer.Nodes.Count; ++index1)
            torlafenViewEntryArray.Adjoin(explorer.Nodes[index1].Entries);
        }
      }
      TorlafenStrArray torlafenStrArray = new TorlafenStrArray();
      for (int index = 0; index < torlafenViewEntryArray.Count; ++index)
      {
        // Each entry is looked up as a workspace by name whatever its type. Entries that are not
        // workspaces simply find nothing.
        TorlafenWorkSpaceDef workSpaceDef = viewManager.WorkSpaces.FindByName(torlafenViewEntryArray[index].Name);
        if (workSpaceDef != null)
        {
          workSpaceDef.WriteXml(writer);
          for (int index1 = 0; index1 < workSpaceDef.Entries.Count; ++index1)
            torlafenStrArray.Adjoin(workSpaceDef.Entries[index1].Name);
        }
      }
      for (int index = 0; index < torlafenStrArray.Count; ++index)
      {
        TorlafenViewDef torlafenViewDef = viewManager.Views.FindByName(torlafenStrArray[index]);
        if (torlafenViewDef != null)
          torlafenViewDef.WriteXml(writer);
      }
      writer.WriteEndElement();
      writer.WriteEndDocument();
    }

    /// <summary>
    /// Creates an application with a unique name derived from "Application" and a new Guid. It then
    /// adds a matching tree node under applRoot.
    /// </summary>
    private void CmNewApplication(PresentationEvent ev)
    {
      state.Clear();
      try
      {
        TorlafenViewManager viewManager = ModelSource.ViewManager;
        TorlafenAppDef torlafenAppDef = new TorlafenAppDef();
        torlafenAppDef.Name = viewManager.GetApplicationUniqueName("Application");
        torlafenAppDef.Guid = TorlafenGuid.New();
        viewManager.Applications.Add(torlafenAppDef);
        // The collection is re-sorted after each add, so positions in Applications can shift.
        viewManager.Applications.Sort();
        SetChanges(torlafenAppDef);
        TorlafenExplNode child = applRoot.CreateNode(torlafenAppDef.Name) as TorlafenExplNode;
        child.Tag = (object) torlafenAppDef;
        child.Picture = "Application";
        child.HasMenu = true;
        PrepareTreeUpdate(applRoot, (object) torlafenAppDef);
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Replaces the selected application's explorer list with the names held in the temporary
    /// instance's "StringArray" value.
    /// </summary>
    private void CmManageAppExplorers(PresentationEvent ev)
    {
      state.Clear();
      if (SelectedNode == null)
        return;
      try
      {
        TorlafenViewManager viewManager = ModelSource.ViewManager;
        TorlafenExplNode selectedNode = SelectedNode;
        TorlafenAppDef tag = (TorlafenAppDef) SelectedNode.Tag;
        // The list is cleared first. If the value is null or empty, the application ends up with
        // no explorers.
        tag.Explorers.Clear();
        TorlafenStrCValue strCvalue = (TorlafenStrCValue) tmpInstance.GetStrCValue("StringArray");
        if (!TorlafenValue.IsNullOrEmpty((TorlafenValue) strCvalue))
        {
          TorlafenStrArray datum = strCvalue.Datum;
          for (int index = 0; index < datum.Count; ++index)
            tag.Explorers.Add(datum[index]);
        }
        SetChanges(tag);
        // The tree is rebuilt from the new list instead of being edited node by node.
        RescanApplications(SelectedNode);
        PrepareTreeUpdate(selectedNode, (object) tag);
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Creates an explorer with a unique name and a new Guid, and attaches it to the selected
    /// application. The selected node's tag must be a TorlafenAppDef, or the cast throws and the
    /// error is stored in state.
    /// </summary>
    private void CmNewExplorer(PresentationEvent ev)
    {
      state.Clear();
      if (SelectedNode == null)
        return;
      try
      {
        TorlafenViewManager viewManager = ModelSource.ViewManager;
        TorlafenExplorerDef torlafenExplorerDef = new TorlafenExplorerDef();
        torlafenExplorerDef.Name = viewManager.GetExplorerUniqueName("Explorer");
        torlafenExplorerDef.Guid = TorlafenGuid.New();
        TorlafenExplNode selectedNode = SelectedNode;
        TorlafenAppDef tag = (TorlafenAppDef) selectedNode.Tag;
        // The application refers to the explorer only by name, so the name must be final before it
        // is added here.
        tag.Explorers.Add(torlafenExplorerDef.Name);
        viewManager.Explorers.Add(torlafenExplorerDef);
        viewManager.Explorers.Sort();
        SetChanges(tag);
        TorlafenExplNode child = SelectedNode.CreateNode(torlafenExplorerDef.Name) as TorlafenExplNode;
        child.Tag = (object) torlafenExplorerDef;
        child.Picture = "Explorer";
        child.HasMenu = true;
        PrepareTreeUpdate(selectedNode, (object) torlafenExplorerDef);
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Only the explorer's name is removed from the parent application. The TorlafenExplorerDef
    /// stays in viewManager.Explorers, and other applications can still refer to it.
    /// </summary>
    private void CmRemoveExplorer(PresentationEvent ev)
    {
      state.Clear();
      if (SelectedNode == null)
        return;
      try
      {
        // The selected node must be an explorer whose parent node is tagged with its application.
        TorlafenExplNode parent = SelectedNode.Parent as TorlafenExplNode;
        TorlafenExplorerDef tag = (TorlafenExplorerDef) SelectedNode.Tag;
        TorlafenAppDef tag1 = (TorlafenAppDef) parent.Tag;
        tag1.Explorers.Remove(tag.Name);
        RescanApplications(parent);
        SelectNode(parent);
        parent.EnsureVisible();
        SetChanges(tag1);
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Adds a node named after the temporary instance's "String" value to the selected explorer. A
    /// null or empty value leaves everything unchanged.
    /// </summary>
    private void CmNewExplNode(PresentationEvent ev)
    {
      state.Clear();
      if (SelectedNode == null)
        return;
      try
      {
        TorlafenExplorerDef tag = (TorlafenExplorerDef) SelectedNode.Tag;
        string strValue = ModelSource.Context.GetStrValue((ITorlafenInstance)tmpInstance, "String");
        if (string.IsNullOrEmpty(strValue))
          return;
        TorlafenExplNodeDef torlafenExplNodeDef = new TorlafenExplNodeDef(strValue);
        // The node keeps a back-reference to its explorer, and this is set before the node is
        // added.
        torlafenExplNodeDef.Explorer = tag;
        tag.Nodes.Add((object) torlafenExplNodeDef);
        SetChanges(tag);
        // The whole application tree is rescanned, because the same explorer may appear under
        // several applications.
        RescanApplications(applRoot);
        PrepareTreeUpdate(applRoot, (object) torlafenExplNodeDef);
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }
  }
}
