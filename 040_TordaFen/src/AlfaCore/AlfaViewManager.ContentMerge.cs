/*
 * Merges, removes and duplicates the configuration definitions held by an AlfaViewManager.
 * MergeContent takes each definition collection of another manager and folds its items into the
 * matching collection here, so that a same-named item from the other manager replaces the local
 * one. RemoveConfiguration walks every container returned by GetAllContainers and drops the
 * definitions flagged public. The Copy methods clone a single explorer, workspace, view or style.
 * Each one writes the source to XML in memory and reads it back into a new instance, then renames
 * it, gives it a new guid and adds it to its collection in sorted order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;
using System.Linq;
using Newtonsoft.Json;
using QuanoLix;
using QuanoLix.Widgets;
using System.Data;
using MibeNor;
using gudusoft.gsqlparser;
using gudusoft.gsqlparser.stmt;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using AlfaCore.ModelSource;
using AlfaCore.ModelSource.ModelSourceServices;

namespace AlfaCore
{
    /// <summary>
    /// Manages View configurations in Alfanet server.
    /// </summary>
    public partial class AlfaViewManager : AlfaViewManagerDefs, IViewDefinitionsProviderService
    {
        #region Methods


        /// <summary>
        /// Merges by name, with the incoming side winning: for each item in a collection of fromVm,
        /// any local item with the same name is removed and the incoming item is added. Local items
        /// whose names are absent from fromVm stay untouched. Returns true as soon as any source
        /// collection holds at least one item, whether or not it replaced anything, so the result
        /// is false only when every merged collection of fromVm is empty.
        /// </summary>
        public bool MergeContent(AlfaViewManager fromVm)
        {
            // Set only inside the loops, so the appEnv copy below never makes the result true on
            // its own.
            bool iChanged = false;

            // The application environment is taken from fromVm before any definitions are merged,
            // regardless of whether anything else changes.
            this.appEnv.Set(fromVm.appEnv);

            // Merge AlfaApps
            for (int i=0; i<fromVm.applications.Count; i++)
            {
                // Applications follow a different rule from the other collections: the replaced
                // entry is not passed to RemoveObject, and its Reference is carried over to the
                // newcomer.
                AlfaAppDef lvApp = applications.FindByName(fromVm.Applications[i].Name);
                AlfaReference lvRef = AlfaReference.Empty;
                if (lvApp != null)
                {
                    // Captured before removal so the incoming definition inherits the local
                    // reference; with no local match it stays AlfaReference.Empty.
                    lvRef = lvApp.Reference;
                    applications.Remove(lvApp);
                }
                // The incoming application is added first and then gets its Reference, which
                // overwrites whatever Reference it carried from fromVm.
                AlfaAppDef lvNewApp = fromVm.Applications[i];
                applications.Add(lvNewApp);
                lvNewApp.Reference = lvRef;
                // Every merged application is flagged Changed, even one that was only added and
                // had no local counterpart.
                lvNewApp.Changed = true;
                iChanged = true;
            }

            // Merge Explorers
            for (int i = 0; i < fromVm.explorers.Count; i++)
            {
                // Same pattern as in every loop below: look up by name, remove the local match
                // from both the collection and the manager through RemoveObject, then add the
                // incoming item. Adding always happens, so an incoming name with no local match
                // simply grows the collection.
                AlfaExplorerDef lvExpl = explorers.FindByName(fromVm.explorers[i].Name);
                if (lvExpl != null)
                {
                    this.explorers.Remove(lvExpl);
                    this.RemoveObject(lvExpl);
                }
                this.explorers.Add(fromVm.explorers[i]);
                iChanged = true;
            }
            // Merge Workspaces
            for (int i = 0; i < fromVm.workSpaces.Count; i++)
            {
                AlfaWorkSpaceDef lvWS = workSpaces.FindByName(fromVm.workSpaces[i].Name);
                if (lvWS != null)
                {
                    this.workSpaces.Remove(lvWS);
                    this.RemoveObject(lvWS);
                }
                this.workSpaces.Add(fromVm.workSpaces[i]);
                iChanged = true;
            }
            // Merge Views
            for (int i = 0; i < fromVm.views.Count; i++)
            {
                AlfaViewDef lvView = views.FindByName(fromVm.views[i].Name);
                if (lvView != null)
                {
                    this.views.Remove(lvView);
                    this.RemoveObject(lvView);
                }
                this.views.Add(fromVm.views[i]);
                iChanged = true;
            }

            // Merge edit Views
            for (int i = 0; i < fromVm.editViews.Count; i++)
            {
                AlfaViewDef lvView = editViews.FindByName(fromVm.editViews[i].Name);
                if (lvView != null)
                {
                    this.editViews.Remove(lvView);
                    this.RemoveObject(lvView);
                }
                this.editViews.Add(fromVm.editViews[i]);
                iChanged = true;
            }

            // Merge Class Settings
            for (int i = 0; i < fromVm.classSetArray.Count; i++)
            {
                AlfaClassSettings lvView = classSetArray.FindByName(fromVm.classSetArray[i].Name);
                if (lvView != null)
                {
                    this.classSetArray.Remove(lvView);
                    this.RemoveObject(lvView);
                }
                this.classSetArray.Add(fromVm.classSetArray[i]);
                iChanged = true;
            }
            // Merge Presentations
            for (int i = 0; i < fromVm.presentations.Count; i++)
            {
                AlfaPresentationDef lvPres = presentations.FindByName(fromVm.presentations[i].Name);
                if (lvPres != null)
                {
                    this.presentations.Remove(lvPres);
                    this.RemoveObject(lvPres);
                }
                this.presentations.Add(fromVm.presentations[i]);
                iChanged = true;
            }
            // Merge Monitors
            for (int i = 0; i < fromVm.monitors.Count; i++)
            {
                AlfaStateMonitorDef lvMon = monitors.FindByName(fromVm.monitors[i].Name);
                if (lvMon != null)
                {
                    this.monitors.Remove(lvMon);
                    this.RemoveObject(lvMon);
                }
                this.monitors.Add(fromVm.monitors[i]);
                iChanged = true;
            }
            // Merge Solution Managers
            for (int i = 0; i < fromVm.solManagers.Count; i++)
            {
                // Solution managers are looked up with Find instead of FindByName; a null result
                // means no local match, exactly as in the other loops.
                AlfaSolutionManagerDef lvSolMan = solManagers.Find(fromVm.solManagers[i].Name);
                if (lvSolMan != null)
                {
                    this.solManagers.Remove(lvSolMan);
                    this.RemoveObject(lvSolMan);
                }
                this.solManagers.Add(fromVm.solManagers[i]);
                iChanged = true;
            }
            // Merge Styles
            for (int i = 0; i < fromVm.styles.Count; i++)
            {
                // FindByName is cast to AlfaStyleObject; a null result passes the cast, while a
                // same-named item of an incompatible type would throw InvalidCastException and
                // abort the merge part way.
                AlfaStyleObject lvStyle = (AlfaStyleObject)styles.FindByName(fromVm.styles[i].Name);
                if (lvStyle != null)
                {
                    this.styles.Remove(lvStyle);
                    this.RemoveObject(lvStyle);
                }
                this.styles.Add(fromVm.styles[i]);
                iChanged = true;
            }

            // Merge Xml Objects
            for (int i = 0; i < fromVm.xmlObjects.Count; i++)
            {
                AlfaXmlObject lvStyle = xmlObjects.FindByName(fromVm.xmlObjects[i].Name);
                if (lvStyle != null)
                {
                    this.xmlObjects.Remove(lvStyle);
                    this.RemoveObject(lvStyle);
                }
                this.xmlObjects.Add(fromVm.xmlObjects[i]);
                iChanged = true;
            }

            // Business functions, merged with the same replace-by-name rule as the collections
            // above.
            for (int i = 0; i < fromVm.businessFunctions.Count; i++)
            {
                AlfaBFunction lvFunc = businessFunctions.FindByName(fromVm.businessFunctions[i].Name);
                if (lvFunc != null)
                {
                    this.businessFunctions.Remove(lvFunc);
                    this.RemoveObject(lvFunc);
                }
                this.businessFunctions.Add(fromVm.businessFunctions[i]);
                iChanged = true;
            }


            // Merge Object Views
            for (int i = 0; i < fromVm.objectViews.Count; i++)
            {
                AlfaObjectViewDef lvView = objectViews.FindByName(fromVm.objectViews[i].Name);
                if (lvView != null)
                {
                    this.objectViews.Remove(lvView);
                    this.RemoveObject(lvView);
                }
                this.objectViews.Add(fromVm.objectViews[i]);
                iChanged = true;
            }

            // Merge Custom Editors
            for (int i = 0; i < fromVm.customEditors.Count; i++)
            {
                AlfaViewDef lvView = customEditors.FindByName(fromVm.customEditors[i].Name);
                if (lvView != null)
                {
                    this.customEditors.Remove(lvView);
                    this.RemoveObject(lvView);
                }
                this.customEditors.Add(fromVm.customEditors[i]);
                iChanged = true;
            }

            // Merge AlfaWidgets
            foreach (AlfaWidget widget in fromVm.widgets.Cast<AlfaWidget>())
            {
                // Widgets are enumerated through Cast, so an element of another type in
                // fromVm.widgets throws InvalidCastException here.
                AlfaWidget lvWidget = this.widgets.FindByName(widget.Name);
                if (lvWidget != null)
                {
                    this.widgets.Remove(lvWidget);
                    this.RemoveObject(lvWidget);
                }
                this.widgets.Add(widget);
                iChanged = true;
            }
            // Merge TextTemplates
            foreach (AlfaTextTemplate txtTmplt in fromVm.textTemplates)
            {
                // Text templates are merged by foreach over the source collection; the lookup and
                // replace rule is the same as in the indexed loops.
                AlfaTextTemplate lvTxtTmplt = this.textTemplates.FindByName(txtTmplt.Name);
                if (lvTxtTmplt != null)
                {
                    this.textTemplates.Remove(lvTxtTmplt);
                    this.RemoveObject(lvTxtTmplt);
                }
                this.textTemplates.Add(txtTmplt);
                iChanged = true;
            }

            // Merge IconGroups
            for (int i = 0; i < fromVm.iconGroups.Count; i++)
            {
                AlfaIconGroupDef lvIconGrp = iconGroups.FindByName(fromVm.iconGroups[i].Name);
                if (lvIconGrp != null)
                {
                    this.iconGroups.Remove(lvIconGrp);
                    this.RemoveObject(lvIconGrp);
                }
                this.iconGroups.Add(fromVm.iconGroups[i]);
                iChanged = true;
            }

            // Merge Wizards
            for (int i = 0; i < fromVm.wizards.Count; i++)
            {
                AlfaWizardDef lvWizard = wizards.FindByName(fromVm.wizards[i].Name);
                if (lvWizard != null)
                {
                    this.wizards.Remove(lvWizard);
                    this.RemoveObject(lvWizard);
                }
                this.wizards.Add(fromVm.wizards[i]);
                iChanged = true;
            }
            
            // Merge ViewSchemes
            for (int i = 0; i < fromVm.viewSchemes.Count; i++)
            {
                AlfaViewScheme lvScheme = viewSchemes.FindByName(fromVm.viewSchemes[i].Name);
                if (lvScheme != null)
                {
                    this.viewSchemes.Remove(lvScheme);
                    this.RemoveObject(lvScheme);
                }
                this.viewSchemes.Add(fromVm.viewSchemes[i]);
                iChanged = true;
            }
            
            // Merge Selectors
            for (int i = 0; i < fromVm.selectors.Count; i++)
            {
                AlfaSelectorDef lvSelector = selectors.FindByName(fromVm.selectors[i].Name);
                if (lvSelector != null)
                {
                    this.selectors.Remove(lvSelector);
                    this.RemoveObject(lvSelector);
                }
                this.selectors.Add(fromVm.selectors[i]);
                iChanged = true;
            }
            
            // Merge DecisionTrees
            for (int i = 0; i < fromVm.decisionTrees.Count; i++)
            {
                DecisionTreeDef lvDecisionTree = decisionTrees.FindByName(fromVm.decisionTrees[i].Name);
                if (lvDecisionTree != null)
                {
                    this.decisionTrees.Remove(lvDecisionTree);
                    this.RemoveObject(lvDecisionTree);
                }
                this.decisionTrees.Add(fromVm.decisionTrees[i]);
                iChanged = true;
            }

            // Merge VisualizationItems
            for (int i = 0; i < fromVm.visualizationItems.Count; i++)
            {
                // This collection is searched through its name indexer; the null test treats a
                // miss as "no local item", so the indexer must return null, not throw, for an
                // unknown name.
                VisualizationItem viItem = visualizationItems[fromVm.visualizationItems[i].Name];
                if (viItem != null)
                {
                    this.visualizationItems.Remove(viItem);
                    this.RemoveObject(viItem);
                }
                this.visualizationItems.Add(fromVm.visualizationItems[i]);
                iChanged = true;
            }

            // Merge GUI Schemes
            for (int i = 0; i < fromVm.guiSchemes.Count; i++)
            {
                AlfaGuiScheme lvGuiScheme = guiSchemes.FindByName(fromVm.guiSchemes[i].Name);
                if (lvGuiScheme != null)
                {
                    this.guiSchemes.Remove(lvGuiScheme);
                    this.RemoveObject(lvGuiScheme);
                }
                this.guiSchemes.Add(fromVm.guiSchemes[i]);
                iChanged = true;
            }

            // Merge Conditions
            for (int i = 0; i < fromVm.Conditions.Count; i++)
            {
                AlfaConditionDef lvCond = conditions.FindByName(fromVm.conditions[i].Name);
                if (lvCond != null)
                {
                    this.conditions.Remove(lvCond);
                    this.RemoveObject(lvCond);
                }
                this.conditions.Add(fromVm.conditions[i]);
                iChanged = true;
            }

            // Merge Widgets
            for (int i = 0; i < fromVm.widgets.Count; i++)
            {
                AlfaWidget widget = widgets.FindByName(fromVm.widgets[i].Name);
                if (widget != null)
                {
                    this.widgets.Remove(widget);
                    this.RemoveObject(widget);
                }
                this.widgets.Add(fromVm.widgets[i]);
                iChanged = true;
            }

            // Merge GuidedDataViews
            for (int i = 0; i < fromVm.guidedDataViews.Count; i++)
            {
                GuidedDataViewDef gdView = guidedDataViews.FindByName(fromVm.guidedDataViews[i].Name);
                if (gdView != null)
                {
                    this.guidedDataViews.Remove(gdView);
                    this.RemoveObject(gdView);
                }
                this.guidedDataViews.Add(fromVm.guidedDataViews[i]);
                iChanged = true;
            }

            // Merge CategorizedVisualItems
            for (int i = 0; i < fromVm.categorizedVisualItems.Count; i++)
            {
                // Looked up through the name indexer, as for visualization items; a null result
                // means the incoming item is only appended.
                CategorizedVisualItem cviItem = categorizedVisualItems[fromVm.categorizedVisualItems[i].Name];
                if (cviItem != null)
                {
                    this.categorizedVisualItems.Remove(cviItem);
                    this.RemoveObject(cviItem);
                }
                this.categorizedVisualItems.Add(fromVm.categorizedVisualItems[i]);
                iChanged = true;
            }
            // At this point fromVm's items are in this manager's collections; fromVm itself is not
            // cleared by this method.
            return (iChanged);
        }


        /// <summary>
        /// Removes Configuration
        /// </summary>
        public void RemoveConfiguration()
        {
            // Each element of the returned collection is a container of definitions. Only IList
            // containers are processed; anything else is skipped silently.
            AlfaNameObjectCollection lvConfigAreas = GetAllContainers();
            for (int i = 0; i < lvConfigAreas.Count; i++)
            {
                // ArrayList is tried first; because ArrayList also implements IList, the else
                // branch handles only the other IList implementations, with identical logic.
                ArrayList lvArrayList = lvConfigAreas[i] as ArrayList;
                if (lvArrayList != null)
                {
                    // Iterates from the end so removals do not shift the items still to be
                    // visited. Example: with 3 items, removing index 2 leaves indices 0 and 1
                    // where they were, whereas a forward loop would skip the item after each
                    // removed one.
                    for (int j = lvArrayList.Count - 1; j >= 0; j--)
                    {
                        // Every element is cast to AlfaObjectDef; a container holding other types
                        // would throw InvalidCastException here.
                        AlfaObjectDef lvDef = (AlfaObjectDef)lvArrayList[j];
                        // Only public definitions are dropped; non-public ones remain in their
                        // containers.
                        if (lvDef.IsPublic)
                        {
                            // Remove takes the object, not the index, so it drops the first
                            // element equal to lvDef, which for a unique item is the one at j.
                            lvArrayList.Remove(lvDef);
                            this.RemoveObject(lvDef);
                        }
                    }
                }
                else
                {
                    // Fallback for containers that are not ArrayList but still implement IList;
                    // same backward removal of public definitions.
                    IList lvConfigArray = lvConfigAreas[i] as IList;
                    if (lvConfigArray != null)
                    {
                        for (int j = lvConfigArray.Count - 1; j >= 0; j--)
                        {
                            AlfaObjectDef lvDef = (AlfaObjectDef)lvConfigArray[j];
                            if (lvDef.IsPublic)
                            {
                                lvConfigArray.Remove(lvDef);
                                this.RemoveObject(lvDef);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create a copy of an explorer definition.
        /// </summary>
        /// <param name="srcExplorer">The source explorer</param>
        /// <returns>A copy of the source explorer</returns>
        public AlfaExplorerDef CopyExplorer(AlfaExplorerDef srcExplorer)
        {
            // Cloning is done by serializing the source to XML and parsing it back, so the copy
            // holds only what WriteXml emits and ReadXml restores. The 1024 is only the stream's
            // initial capacity; it grows as needed.
            MemoryStream tmpStream = new MemoryStream(1024);
            AlfaXmlWriter tmpWriter = new AlfaXmlWriter(tmpStream, Encoding.UTF8);
            srcExplorer.WriteXml(tmpWriter);
            // Flush pushes buffered output into the stream before it is read back; without it the
            // reader could see a truncated document.
            tmpWriter.Flush();
            // Rewinds the stream, which the writer left at its end, so the reader starts at the
            // first byte.
            tmpStream.Position = 0;

            // The reader works on the same stream that the writer still holds; closing tmpWriter,
            // on both the success and failure paths, is what releases it.
            XmlTextReader tmpReader = new XmlTextReader(tmpStream);
            AlfaExplorerDef dstExplorer = new AlfaExplorerDef();
            try
            {
                // Scans every node and hands each element named AlfaExplorer to ReadXml on the new
                // instance; an element with any other name is skipped.
                while (tmpReader.Read())
                {
                    if (tmpReader.NodeType == XmlNodeType.Element && tmpReader.Name == "AlfaExplorer")
                        dstExplorer.ReadXml(tmpReader);
                }
            }
            catch (Exception ex)
            {
                // On a read failure the error text goes to the console and null is returned;
                // nothing is added to explorers in that case, so callers must handle null.
                Console.WriteLine(ex.Message);
                tmpWriter.Close();
                return (null);
            }
            tmpWriter.Close();

            // The copy gets a name derived from the source through GetExplorerUniqueName and a
            // fresh guid, so it does not collide with its source in the by-name and by-guid
            // lookups used elsewhere.
            dstExplorer.Name = GetExplorerUniqueName(srcExplorer.Name);
            dstExplorer.Guid = AlfaGuid.New();
            // Added and then sorted, so the collection order is kept after every copy.
            explorers.Add(dstExplorer);
            explorers.Sort();
            return (dstExplorer);
        }

        /// <summary>
        /// Clones a workspace definition by writing it to XML in memory and reading it back into a
        /// new AlfaWorkSpaceDef. Elements named AlfaWorkSpace are the ones parsed. Returns null
        /// after printing the error if reading fails, and in that case nothing is added.
        /// </summary>
        public AlfaWorkSpaceDef CopyWorkSpace(AlfaWorkSpaceDef srcWS)
        {
            MemoryStream tmpStream = new MemoryStream(1024);
            AlfaXmlWriter tmpWriter = new AlfaXmlWriter(tmpStream, Encoding.UTF8);
            srcWS.WriteXml(tmpWriter);
            tmpWriter.Flush();
            tmpStream.Position = 0;

            XmlTextReader tmpReader = new XmlTextReader(tmpStream);
            AlfaWorkSpaceDef dstWS = new AlfaWorkSpaceDef();
            try
            {
                while (tmpReader.Read())
                {
                    if (tmpReader.NodeType == XmlNodeType.Element && tmpReader.Name == "AlfaWorkSpace")
                        dstWS.ReadXml(tmpReader);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                tmpWriter.Close();
                return (null);
            }
            tmpWriter.Close();

            // The clone gets a unique workspace name and a new guid, then joins workSpaces, which
            // is re-sorted.
            dstWS.Name = GetWorkSpaceUniqueName(srcWS.Name);
            dstWS.Guid = AlfaGuid.New();
            workSpaces.Add(dstWS);
            workSpaces.Sort();
            return (dstWS);
        }
        


        /// <summary>
        /// Create a copy of viewdef.
        /// </summary>
        /// <param name="srcView">The source view</param>
        /// <returns>A copy of the source view</returns>
        public AlfaViewDef CopyView(AlfaViewDef srcView)
        {
            // Same XML round-trip as CopyExplorer, here reading elements named AlfaView.
            MemoryStream tmpStream = new MemoryStream(1024);
            AlfaXmlWriter tmpWriter = new AlfaXmlWriter(tmpStream, Encoding.UTF8);
            srcView.WriteXml(tmpWriter);
            tmpWriter.Flush();
            tmpStream.Position = 0;

            XmlTextReader tmpReader = new XmlTextReader(tmpStream);
            AlfaViewDef dstView = new AlfaViewDef();
            try
            {
                while (tmpReader.Read())
                {
                    if (tmpReader.NodeType == XmlNodeType.Element && tmpReader.Name == "AlfaView")
                        dstView.ReadXml(tmpReader);
                }
            }
            catch (Exception ex)
            {
                // Unlike the other copy methods, the failure is written to the debug log with the
                // exception instead of to the console; the result is still null and views is left
                // unchanged.
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                tmpWriter.Close();
                return (null);
            }
            tmpWriter.Close();

            // The view copy is renamed through GetViewUniqueName, given a new guid, added to views
            // and sorted, matching the other copy methods.
            dstView.Name = GetViewUniqueName(srcView.Name);
            dstView.Guid = AlfaGuid.New();
            views.Add(dstView);
            views.Sort();
            return (dstView);
        }


        /// <summary>
        /// Create a copy of aSrcDef.
        /// </summary>
        /// <param name="aSrcDef">The style def to copy</param>
        /// <returns>A copy of the style object</returns>
        public AlfaStyleObject CopyStyleObject(AlfaStyleObject aSrcDef)
        {
            // Same XML round-trip clone, here parsing elements named AlfaStyleObject into a fresh
            // AlfaStyleObject; null is returned on a read error, after the writer is closed.
            MemoryStream tmpStream = new MemoryStream(1024);
            AlfaXmlWriter tmpWriter = new AlfaXmlWriter(tmpStream, Encoding.UTF8);
            aSrcDef.WriteXml(tmpWriter);
            tmpWriter.Flush();
            tmpStream.Position = 0;

            XmlTextReader tmpReader = new XmlTextReader(tmpStream);
            AlfaStyleObject dstStyle = new AlfaStyleObject();
            try
            {
                while (tmpReader.Read())
                {
                    if (tmpReader.NodeType == XmlNodeType.Element && tmpReader.Name == "AlfaStyleObject")
                        dstStyle.ReadXml(tmpReader);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                tmpWriter.Close();
                return (null);
            }
            tmpWriter.Close();

            // Styles get a new unique name and a new guid, as for explorers, so the copy does not
            // collide with its source.
            dstStyle.Name = GetStyleObjectUniqueName(aSrcDef.Name);
            dstStyle.Guid = AlfaGuid.New();
            styles.Add(dstStyle);
            styles.Sort();
            return dstStyle;
        }


        #endregion

    }
}
