/*
 * Exports the node selected in the designer's tree to an XML file in the runtime temp folder, and
 * handles commands that add applications, explorers and explorer nodes or change an application's
 * explorer list. CmSaveAs builds the file name from the node text plus a suffix chosen by the
 * tag's type. It records the path in TmpFiles and ev.Result, then picks one writer branch by tag
 * type, tag string or node identity. Most branches write a "BriritorViewModel" root holding the
 * chosen definition and the workspaces and views it references. SaveApplicationDetails does the
 * same walk for an application: explorers, then workspaces, then views. Every command first clears
 * state, and any exception thrown inside its try block goes to state.SetError instead of reaching
 * the caller.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ZendeLin
{
  public partial class AlfaPMDesigner : ZendeLin.ExpandWeb_Old.ExpandDesignerBase_OLD
  {
    /// <summary>
    /// Handles every kind of node in one method. The file name is fixed first, then exactly one
    /// branch of a long if/else chain writes the file. If SelectedNode is null, reading its Text
    /// throws, and the exception lands in state like any other failure.
    /// </summary>
    private void CmSaveAs(PresentationEvent ev)
    {
      // Clearing first means any error left in state afterwards comes from this command alone.
      state.Clear();
      try
      {
        AlfaViewManager viewManager = ms.ViewManager;
        AlfaExplNode selectedNode = SelectedNode;
        // Stays the bare node text when the tag is null, so such a node gets no suffix and no
        // ".xml" extension, e.g. node "Root" gives TmpPhysicalPath\Root.
        string strText = selectedNode.Text;
        object tag = selectedNode.Tag;

        if (tag != null)
        {
          string str;
          // A view entry is swapped for the definition it names, and only GraphicView and
          // Workspace entries are swapped. The swap also decides the writer branch further down,
          // so a workspace entry is saved through the AlfaWorkSpaceDef branch. If the lookup
          // returns null, tag becomes null, none of the suffix checks match, and node "Orders"
          // gives "Orders.xml".
          if ((object) (tag as AlfaViewEntry) != null)
          {
            AlfaViewEntry viewEntry = (AlfaViewEntry) tag;
            switch (viewEntry.Type)
            {
              case AlfaViewEntry.Types.GraphicView:
                tag = (object) viewManager.GetGraphicViewDef(viewEntry.Name);
                break;
              case AlfaViewEntry.Types.Workspace:
                tag = (object) viewManager.GetWorkSpaceDef(viewEntry.Name);
                break;
            }
          }
          // Every matching check overwrites str, so the last match wins. The Editor check must
          // stay after the plain TorlafenViewDef check, or an editor would be labelled "_View".
          // Example: a view node "Orders" of type Editor gives "Orders_Editor.xml".
          str = "";
          if (tag is AlfaPresentationDef) { str = "_PO"; }
          if (tag is AlfaViewDef) { str = "_View"; }
          if (tag is AlfaObjectViewDef) { str = "_ObjectView"; }
          if (tag is AlfaObjectCockpitDef) { str = "_ObjectCockpit"; }
          if (tag is AlfaAppDef) { str = "_Application"; }
          if (tag is AlfaExplorerDef) { str = "_Explorer"; }
          if (tag is AlfaWorkSpaceDef) { str = "_WorkSpace"; }
          if (tag is AlfaXmlObject) { str = "_XmlObject"; }
          if (tag is AlfaGuiScheme) { str = "_GuiScheme"; }
          if (tag is AlfaViewDef && ((AlfaViewDef) tag).Type == AlfaViewDef.Types.InstanceEditor) { str = "_Editor"; }
          if (tag is AlfaTextTemplate) { str = "_TextTemplate"; }
          if (tag is AlfaStateMonitorDef) { str = "_MonitorTemplate"; }
          if (tag is AlfaIconGroupDef) { str = "_IconGroupDef"; }
          if (tag is AlfaCore.DataWorkbench.DataWorkbenchDef) { str = "_DataWorkbenchDef"; }
          if (tag is AlfaWizardDef) { str = "_WizardDef"; }
          if (tag is AlfaWizardStep) { str = "_WizardViewDef"; }
          if (tag is AlfaWizardCheck) { str = "_CheckEntry"; }
          if (tag is AlfaSelectorDef) { str = "_Selector"; }
          if (tag is AlfaSelectorClassEntry) { str = "_SelectorClassEntry"; }
          // A string tag becomes the suffix itself, e.g. node text "Apps" with tag "Applications"
          // gives "AppsApplications.xml".
          if (tag is string) { str = (string) tag; }
          strText = selectedNode.Text + str + ".xml";
        }

        // The name is placed under the runtime temp folder.
        strText = Path.Combine(AlfaCore.AlfaRunTimeEnv.TmpPhysicalPath, strText);
        // The path is recorded in TmpFiles and ev.Result before anything is written. Both keep it
        // even when a branch below throws or when no branch writes a file.
        TmpFiles.Add(strText);
        ev.Result = strText;

        // One writer variable serves every branch. Each branch creates it inside its own try and
        // closes it in the matching finally, so a failing WriteXml still releases the file.
        AlfaXmlWriter xmlWriter1 = null;
        // The chain is tested top to bottom and the first match wins. Type tests, string tags and
        // node identity (wizardRoot, classSettingsRoot) are mixed, so moving a test can change
        // which branch handles a tag.
        if ((object) (tag as AlfaAppEnvDef) != null)
        {
          // The view manager writes the whole file itself from the path, with no AlfaXmlWriter
          // opened here.
          viewManager.WriteXml(strText);
        }
        else if ((object) (tag as AlfaAppDef) != null)
        {
          AlfaAppDef anApp = (AlfaAppDef) tag;
          try
          {
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
            // This overload passes asDocument true, so SaveApplicationDetails writes the document
            // start and root element itself.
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
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            for (int index = 0; index < selectedNode.Nodes.Count; ++index)
            {
              AlfaAppDef anApp = (AlfaAppDef) selectedNode.Nodes[index].Tag;
              // asDocument false keeps the applications under the single root opened above instead
              // of each starting its own document.
              SaveApplicationDetails(anApp, xmlWriter1, false);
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
        else if ((object) (tag as AlfaExplorerDef) != null)
        {
          AlfaExplorerDef anExpl = (AlfaExplorerDef) tag;
          try
          {
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            anExpl.WriteXml(xmlWriter1);
            // Collects the entries of all the explorer's nodes first, so each workspace is looked
            // up after the whole entry list is built.
            AlfaViewEntryArray adjoin1 = new AlfaViewEntryArray();
            for (int index = 0; index < anExpl.Nodes.Count; ++index)
              adjoin1.Adjoin(anExpl.Nodes[index].Entries);
            AlfaViewEntryArray adjoin2 = new AlfaViewEntryArray();
            for (int index1 = 0; index1 < adjoin1.Count; ++index1)
            {
              AlfaViewEntry alfaViewEntry = adjoin1[index1];
              // Only workspace entries are followed here, and other entry kinds are ignored.
              if (alfaViewEntry.IsWorkspace)
              {
                AlfaWorkSpaceDef workSpaceDef = viewManager.WorkSpaces.FindByName(alfaViewEntry.Name);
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
              // Views are found by the entry name in viewManager.Views. A null result, meaning no
              // view of that name, writes nothing.
              AlfaViewDef alfaViewDef = viewManager.Views.FindByName(adjoin2[index].Name);
              if (alfaViewDef != null)
                alfaViewDef.WriteXml(xmlWriter1);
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
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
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
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            string text = selectedNode.Text;
            for (int index = 0; index < viewManager.Presentations.Count; ++index)
            {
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
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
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
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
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
        else if ((object) (tag as AlfaWorkSpaceDef) != null)
        {
          AlfaWorkSpaceDef wsDef = (AlfaWorkSpaceDef) tag;
          try
          {
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            wsDef.WriteXml(xmlWriter1);
            for (int index = 0; index < wsDef.Entries.Count; ++index)
            {
              AlfaViewDef alfaViewDef = viewManager.Views.FindByName(wsDef.Entries[index].Name);
              if (alfaViewDef != null)
                alfaViewDef.WriteXml(xmlWriter1);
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
        else if ((object) (tag as AlfaViewDef) != null)
        {
          AlfaViewDef alfaViewDef1 = (AlfaViewDef) tag;
          try
          {
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            alfaViewDef1.WriteXml(xmlWriter1);
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if ((object) (tag as AlfaObjectViewDef) != null)
        {
          AlfaObjectViewDef alfaObjectViewDef = (AlfaObjectViewDef) tag;

          try
          {
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            alfaObjectViewDef.WriteXml(xmlWriter1);
            for (int index = 0; index < alfaObjectViewDef.Entries.Count; ++index)
            {
              AlfaViewEntry entry = alfaObjectViewDef.Entries[index];

              switch (entry.Type)
              {
                case AlfaViewEntry.Types.GraphicView:
                  // tag serves here only as a scratch variable, and nothing after the chain reads
                  // it.
                  tag = (object) viewManager.GetGraphicViewDef(entry.Name);
                  if (tag != null)
                    ((AlfaViewDef) tag).WriteXml(xmlWriter1);
                  break;
                case AlfaViewEntry.Types.Workspace:
                  AlfaWorkSpaceDef workSpaceDef = viewManager.GetWorkSpaceDef(alfaObjectViewDef.Entries[index].Name);
                  if (workSpaceDef != null)
                  {
                    workSpaceDef.WriteXml(xmlWriter1);
                    for (int index1 = 0; index1 < workSpaceDef.Entries.Count; ++index1)
                    {
                      if (workSpaceDef.Entries[index1].IsGraphicView)
                      {
                        // This lookup passes the whole entry rather than its name, unlike the
                        // lookup at the GraphicView case above.
                        AlfaViewDef alfaViewDef2 = viewManager.GetGraphicViewDef(workSpaceDef.Entries[index1]);
                        if (alfaViewDef2 != null)
                          alfaViewDef2.WriteXml(xmlWriter1);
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
        else if ((object) (tag as AlfaObjectCockpitDef) != null)
        {

          AlfaObjectCockpitDef alfaObjectViewDef = (AlfaObjectCockpitDef) tag;

          try
          {
           xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
           xmlWriter1.WriteStartDocument();
           xmlWriter1.WriteStartElement("BriritorViewModel");
           alfaObjectViewDef.WriteXml(xmlWriter1);
           for (int index = 0; index < alfaObjectViewDef.Entries.Count; ++index)
           {
             AlfaViewEntry entry = alfaObjectViewDef.Entries[index];

             if (entry.Type == AlfaViewEntry.Types.GraphicView)
             {
               tag = (object) viewManager.GetGraphicViewDef(entry.Name);
               if (tag != null)
                 ((AlfaViewDef) tag).WriteXml(xmlWriter1);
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
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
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
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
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
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            for (int index = 0; index < viewManager.Wizards.Count; ++index)
            {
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
        else if ((object) (tag as AlfaObjectDef) != null)
        {
          AlfaObjectDef alfaObjectDef = (AlfaObjectDef) tag;
          try
          {
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            alfaObjectDef.WriteXml(xmlWriter1);
            xmlWriter1.WriteEndElement();
            xmlWriter1.WriteEndDocument();
          }
          finally
          {
            if (xmlWriter1 != null)
              xmlWriter1.Close();
          }
        }
        else if ((object) (selectedNode.Tag as AlfaSelectorClassEntry) != null)
        {
          try
          {
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            ((AlfaSelectorClassEntry) selectedNode.Tag).WriteXml(xmlWriter1);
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
            if (selectedNode.Nodes[index].Tag != null && selectedNode.Nodes[index].Tag is AlfaObjectDef)
              arrayList.Add(selectedNode.Nodes[index].Tag);
          }
          try
          {
            xmlWriter1 = new AlfaXmlWriter(strText, System.Text.Encoding.UTF8);
            xmlWriter1.WriteStartDocument();
            xmlWriter1.WriteStartElement("BriritorViewModel");
            for (int index = 0; index < arrayList.Count; ++index)
              ((AlfaObjectDef)arrayList[index]).WriteXml(xmlWriter1);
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
        // Any failure, including failure to create the file, ends here. ev.Result still holds the
        // path.
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Writes a complete document with its own root element around the application.
    /// </summary>
    internal void SaveApplicationDetails(AlfaAppDef anApp, AlfaXmlWriter writer)
    {
      SaveApplicationDetails(anApp, writer, true);
    }

    /// <summary>
    /// With asDocument false, the caller owns the document start and the root element, so several
    /// applications can share one file. The order written is application, then explorers, then
    /// workspaces, then views.
    /// </summary>
    private void SaveApplicationDetails(AlfaAppDef anApp, AlfaXmlWriter writer, bool asDocument)
    {
      AlfaViewManager viewManager = ms.ViewManager;
      if (asDocument)
      {
        writer.WriteStartDocument();
        writer.WriteStartElement("BriritorViewModel");
      }
      anApp.WriteXml(writer);
      AlfaViewEntryArray alfaViewEntryArray = new AlfaViewEntryArray();
      // Explorers are held on the application by name and resolved through viewManager.Explorers.
      // Names with no match are skipped.
      for (int index = 0; index < anApp.Explorers.Count; ++index)
      {
        AlfaExplorerDef explorer = viewManager.Explorers.FindByName(anApp.Explorers[index]);
        if (explorer != null)
        {
          explorer.WriteXml(writer);
          for (int index1 = 0; index1 < explorer.Nodes.Count; ++index1)
            alfaViewEntryArray.Adjoin(explorer.Nodes[index1].Entries);
        }
      }
      AlfaStrArray alfaStrArray = new AlfaStrArray();
      // Every collected entry is looked up as a workspace by name, without the IsWorkspace test
      // used in the explorer branch of CmSaveAs. Entries with no workspace of that name write
      // nothing.
      for (int index = 0; index < alfaViewEntryArray.Count; ++index)
      {
        AlfaWorkSpaceDef workSpaceDef = viewManager.WorkSpaces.FindByName(alfaViewEntryArray[index].Name);
        if (workSpaceDef != null)
        {
          workSpaceDef.WriteXml(writer);
          for (int index1 = 0; index1 < workSpaceDef.Entries.Count; ++index1)
            alfaStrArray.Adjoin(workSpaceDef.Entries[index1].Name);
        }
      }
      for (int index = 0; index < alfaStrArray.Count; ++index)
      {
        AlfaViewDef alfaViewDef = viewManager.Views.FindByName(alfaStrArray[index]);
        if (alfaViewDef != null)
          alfaViewDef.WriteXml(writer);
      }
      if (asDocument)
      {
        writer.WriteEndElement();
        writer.WriteEndDocument();
      }
    }

    /// <summary>
    /// Adds an application with a unique name derived from "Application" and a new Guid, then adds
    /// a matching tree node under applRoot.
    /// </summary>
    private void CmNewApplication(PresentationEvent ev)
    {
      state.Clear();
      try
      {
        AlfaViewManager viewManager = ModelSource.ViewManager;
        AlfaAppDef alfaAppDef = new AlfaAppDef();
        alfaAppDef.Name = viewManager.GetApplicationUniqueName("Application");
        alfaAppDef.Guid = AlfaGuid.New();
        // The model is changed before the tree node is created. If node creation fails, the
        // application stays in the list and the error goes to state.
        viewManager.Applications.Add(alfaAppDef);
        // The list is re-sorted after every add.
        viewManager.Applications.Sort();
        SetChanges(alfaAppDef);
        // The as cast yields null when CreateNode returns another node type, and the next line
        // would then throw into the catch.
        AlfaExplNode child = applRoot.CreateNode(alfaAppDef.Name) as AlfaExplNode;
        child.Tag = (object) alfaAppDef;
        child.Picture = "Application";
        child.HasMenu = true;
        PrepareTreeUpdate(applRoot, (object) alfaAppDef);
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Replaces the selected application's explorer list with the string array held by tmpInstance
    /// under "StringArray". The selected node's tag must be an AlfaAppDef, or the cast throws into
    /// state.
    /// </summary>
    private void CmManageAppExplorers(PresentationEvent ev)
    {
      state.Clear();
      if (SelectedNode == null)
        return;
      try
      {
        AlfaViewManager viewManager = ModelSource.ViewManager;
        AlfaExplNode selectedNode = SelectedNode;
        AlfaAppDef tag = (AlfaAppDef) SelectedNode.Tag;
        // The list is cleared before the null check, so a null or empty value leaves the
        // application with no explorers. Example: a value of ["A","B"] leaves exactly A and B.
        tag.Explorers.Clear();
        AlfaStrCValue strCvalue = (AlfaStrCValue) tmpInstance.GetStrCValue("StringArray");
        if (!AlfaValue.IsNullOrEmpty((AlfaValue) strCvalue))
        {
          AlfaStrArray datum = strCvalue.Datum;
          for (int index = 0; index < datum.Count; ++index)
            tag.Explorers.Add(datum[index]);
        }
        SetChanges(tag);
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
        AlfaViewManager viewManager = ModelSource.ViewManager;
        AlfaExplorerDef alfaExplorerDef = new AlfaExplorerDef();
        alfaExplorerDef.Name = viewManager.GetExplorerUniqueName("Explorer");
        alfaExplorerDef.Guid = AlfaGuid.New();
        AlfaExplNode selectedNode = SelectedNode;
        AlfaAppDef tag = (AlfaAppDef) selectedNode.Tag;
        // The name goes on the application and the definition goes into viewManager.Explorers.
        // SaveApplicationDetails resolves the name through that list, so both steps are needed for
        // the explorer to be exported.
        tag.Explorers.Add(alfaExplorerDef.Name);
        viewManager.Explorers.Add(alfaExplorerDef);
        viewManager.Explorers.Sort();
        SetChanges(tag);
        // The new tree node is created under the selected application node, and the same as-cast
        // rule as in CmNewApplication applies.
        AlfaExplNode child = SelectedNode.CreateNode(alfaExplorerDef.Name) as AlfaExplNode;
        child.Tag = (object) alfaExplorerDef;
        child.Picture = "Explorer";
        child.HasMenu = true;
        PrepareTreeUpdate(selectedNode, (object) alfaExplorerDef);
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
        // The parent node's tag must be an AlfaAppDef. A node with no parent, or a parent with
        // another tag, throws, and the error goes to state.
        AlfaExplNode parent = SelectedNode.Parent as AlfaExplNode;
        AlfaExplorerDef tag = (AlfaExplorerDef) SelectedNode.Tag;
        AlfaAppDef tag1 = (AlfaAppDef) parent.Tag;
        tag1.Explorers.Remove(tag.Name);
        RescanApplications(parent);
        // Selection moves to the parent application node and that node is scrolled into view.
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
    /// Adds a node definition, named by the string held by tmpInstance under "String", to the
    /// selected explorer.
    /// </summary>
    private void CmNewExplNode(PresentationEvent ev)
    {
      state.Clear();
      if (SelectedNode == null)
        return;
      try
      {
        AlfaExplorerDef tag = (AlfaExplorerDef) SelectedNode.Tag;
        string strValue = ModelSource.Context.GetStrValue((IAlfaInstance)tmpInstance, "String");
        // A null or empty name leaves the explorer unchanged. The return happens inside try, so
        // state stays clear.
        if (string.IsNullOrEmpty(strValue))
          return;
        AlfaExplNodeDef alfaExplNodeDef = new AlfaExplNodeDef(strValue);
        // The back reference to the explorer is set before the node is added to it.
        alfaExplNodeDef.Explorer = tag;
        tag.Nodes.Add(alfaExplNodeDef);
        SetChanges(tag);
        // The rescan starts from applRoot rather than from the selected explorer's node.
        RescanApplications(applRoot);
        PrepareTreeUpdate(applRoot, (object) alfaExplNodeDef);
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }
  }
}
