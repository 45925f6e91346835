/*
 * Writes the view manager's definition collections to XML and checks another manager for
 * definitions it shares with this one. WriteXmlMultipleFiles splits containers from
 * GetAllContainers across files: either one file per container, or a Presentation folder with one
 * file per object definition. WriteXml streams every collection, in a fixed order, under a single
 * BriritorViewModel element into a writer the caller supplies. CompareContent walks most of
 * another manager's collections, looks each entry up here, and builds a text list of the matches.
 */
using System.IO;
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore.ModelSource.ModelSourceServices;
using System.Collections;
using System.Text;

namespace AlfaCore;

public partial class AlfaViewManager : AlfaViewManagerDefs, IViewDefinitionsProviderService
{
    /// <summary>
    /// The flag picks the layout: true writes aPath/&lt;key&gt;.xml for each container, false
    /// writes aPath/Presentation/&lt;container&gt;/&lt;object&gt;.xml for each object definition.
    /// </summary>
    public void WriteXmlMultipleFiles(string aPath, bool bArraysIntoSingleFile)
    {
        if (bArraysIntoSingleFile)
        {
            // Every container must be an AlfaObjectArray, because the cast below throws for any
            // other type.
            AlfaNameObjectCollection containers = GetAllContainers();
            for (int i = 0; i < containers.Count; i++)
            {
                AlfaObjectArray container = (AlfaObjectArray)containers[i];
                string key = containers.GetKey(i);
                // The container key is used as the file name unchanged and as the root element
                // name, so it must be valid for both.
                string fileName = Path.Combine(aPath, key + ".xml");
                AlfaXmlWriter? writer = null;
                // The finally block closes the writer even when an item's WriteXml throws. That
                // exception still propagates and stops the loop, so later containers are not
                // written.
                try
                {
                    writer = new AlfaXmlWriter(fileName, Encoding.UTF8);
                    writer.WriteStartDocument();
                    writer.WriteBriritorComment();
                    writer.WriteStartElement(key);
                    // The foreach cast lets null entries through, and the check below skips them.
                    // A non-null entry that does not implement IAlfaXmlSerializable makes the cast
                    // throw.
                    foreach (IAlfaXmlSerializable item in (ArrayList)container)
                    {
                        if (item != null)
                        {
                            item.WriteXml(writer);
                        }
                    }
                    // The container's children sit inside one element named after the key, so for
                    // key "Views" the file has a root <Views> holding each item's own XML.
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Close();
                    }
                }
            }
            // Returning here keeps the per-object Presentation layout below from also being
            // written.
            return;
        }

        // The Presentation folder is created if needed, and its path is the base for one subfolder
        // per container.
        string presentationPath = Utils.CheckCreateDirectory(aPath, "Presentation");
        AlfaNameObjectCollection allContainers = GetAllContainers();
        IEnumerator keys = allContainers.Keys.GetEnumerator();
        while (keys.MoveNext())
        {
            string containerName = keys.Current.ToString();
            // Unlike the branch above, a container that is not an AlfaObjectArray is skipped here
            // rather than causing an error.
            if (allContainers[containerName] is AlfaObjectArray objectArray)
            {
                string containerPath = Utils.CheckCreateDirectory(presentationPath, containerName);
                foreach (object item in (ArrayList)objectArray)
                {
                    // Only AlfaObjectDef entries get a file, and other entries are ignored. The
                    // using declaration disposes the writer at the end of each iteration, so each
                    // file is closed before the next one opens.
                    if (item is AlfaObjectDef objectDef)
                    {
                        using AlfaXmlWriter writer = new AlfaXmlWriter(Path.Combine(containerPath, Utils.ToValidFileName(objectDef.Name) + ".xml"), Encoding.UTF8);
                        writer.WriteStartDocument();
                        writer.WriteBriritorComment();
                        // The object writes its own root element, with no wrapping element as in
                        // the single-file branch. The file name comes from the object's Name,
                        // passed through Utils.ToValidFileName.
                        objectDef.WriteXml(writer);
                        writer.WriteEndDocument();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The caller must start the document, because this method only adds the BriritorViewModel
    /// element and its children to the open writer.
    /// </summary>
    public void WriteXml(AlfaXmlWriter writer)
    {
        // Everything goes under one BriritorViewModel root. The order of the loops below sets the
        // order of the child elements in the file.
        writer.WriteStartElement("BriritorViewModel");
        // Writing has a side effect: an app environment with an empty Guid is given a new one
        // before it is serialized, and it keeps that value afterwards.
        if (appEnv.Guid == "")
        {
            appEnv.Guid = AlfaGuid.New();
        }
        appEnv.WriteXml(writer);
        foreach (AlfaAppDef application in applications)
        {
            application.WriteXml(writer);
        }
        foreach (AlfaExplorerDef explorer in explorers)
        {
            explorer.WriteXml(writer);
        }
        foreach (AlfaWorkSpaceDef workSpace in workSpaces)
        {
            workSpace.WriteXml(writer);
        }
        foreach (AlfaViewDef view in views)
        {
            // Only entries in views are stamped with the runtime version before writing. Edit
            // views and custom editors are written as they are.
            view.SetControlsVersion(AlfaRunTimeEnv.Version);
            view.WriteXml(writer);
        }
        foreach (AlfaClassSettings classSettings in classSetArray)
        {
            classSettings.WriteXml(writer);
        }
        foreach (AlfaViewDef editView in editViews)
        {
            editView.WriteXml(writer);
        }
        foreach (AlfaPresentationDef presentation in presentations)
        {
            presentation.WriteXml(writer);
        }
        foreach (AlfaStateMonitorDef monitor in monitors)
        {
            monitor.WriteXml(writer);
        }
        foreach (AlfaSolutionManagerDef solManager in solManagers)
        {
            solManager.WriteXml(writer);
        }
        foreach (AlfaXmlObject xmlObject in xmlObjects)
        {
            xmlObject.WriteXml(writer);
        }
        foreach (AlfaBFunction businessFunction in businessFunctions)
        {
            businessFunction.WriteXml(writer);
        }
        foreach (AlfaObjectViewDef objectView in objectViews)
        {
            objectView.WriteXml(writer);
        }
        foreach (AlfaViewDef customEditor in customEditors)
        {
            customEditor.WriteXml(writer);
        }
        foreach (AlfaTextTemplate textTemplate in textTemplates)
        {
            textTemplate.WriteXml(writer);
        }
        foreach (AlfaIconGroupDef iconGroup in iconGroups)
        {
            iconGroup.WriteXml(writer);
        }
        foreach (AlfaWizardDef wizard in wizards)
        {
            wizard.WriteXml(writer);
        }
        foreach (AlfaViewScheme viewScheme in viewSchemes)
        {
            viewScheme.WriteXml(writer);
        }
        foreach (AlfaSelectorDef selector in selectors)
        {
            selector.WriteXml(writer);
        }
        foreach (DecisionTreeDef decisionTree in decisionTrees)
        {
            decisionTree.WriteXml(writer);
        }
        foreach (VisualizationItem visualizationItem in visualizationItems)
        {
            visualizationItem.WriteXml(writer);
        }
        foreach (AlfaGuiScheme guiScheme in guiSchemes)
        {
            guiScheme.WriteXml(writer);
        }
        foreach (AlfaConditionDef condition in conditions)
        {
            condition.WriteXml(writer);
        }
        foreach (AlfaActionDef action in actions)
        {
            action.WriteXml(writer);
        }
        foreach (AlfaWidget widget in widgets)
        {
            widget.WriteXml(writer);
        }
        foreach (GuidedDataViewDef guidedDataView in guidedDataViews)
        {
            guidedDataView.WriteXml(writer);
        }
        foreach (CategorizedVisualItem categorizedVisualItem in categorizedVisualItems)
        {
            categorizedVisualItem.WriteXml(writer);
        }
        // This closes BriritorViewModel. Ending the document is left to the caller.
        writer.WriteEndElement();
    }

    /// <summary>
    /// Despite the name, this reports overlap rather than differences. Each entry of fromVm that
    /// also exists here adds one line "&lt;Label&gt;: &lt;Name&gt;\r\n" to diffText, and the result
    /// is true if at least one line was added. For example, if fromVm has views A and B and this
    /// manager has B, the text "View: B\r\n" is appended and the method returns true.
    /// </summary>
    public bool CompareContent(AlfaViewManager fromVm, ref string diffText)
    {
        bool found = false;
        foreach (AlfaAppDef application in fromVm.applications)
        {
            if (applications.FindByName(application.Name) != null)
            {
                // diffText is appended to and never cleared, so lines from earlier calls stay in
                // front of the new ones.
                diffText = diffText + "Application: " + application.Name + "\r\n";
                found = true;
            }
        }
        foreach (AlfaExplorerDef explorer in fromVm.explorers)
        {
            if (explorers.FindByName(explorer.Name) != null)
            {
                diffText = diffText + "Explorer: " + explorer.Name + "\r\n";
                found = true;
            }
        }
        // This section reads the WorkSpaces property on both managers, while WriteXml iterates the
        // workSpaces field directly.
        foreach (AlfaWorkSpaceDef workSpace in fromVm.WorkSpaces)
        {
            if (WorkSpaces.FindByName(workSpace.Name) != null)
            {
                diffText = diffText + "WorkSpace: " + workSpace.Name + "\r\n";
                found = true;
            }
        }
        foreach (AlfaViewDef view in fromVm.views)
        {
            if (views.FindByName(view.Name) != null)
            {
                diffText = diffText + "View: " + view.Name + "\r\n";
                found = true;
            }
        }
        foreach (AlfaViewDef editView in fromVm.editViews)
        {
            if (editViews.FindByName(editView.Name) != null)
            {
                // Edit views share the "View:" label with ordinary views, so the text does not
                // tell the two kinds apart.
                diffText = diffText + "View: " + editView.Name + "\r\n";
                found = true;
            }
        }
        foreach (AlfaClassSettings classSettings in fromVm.classSetArray)
        {
            // Class settings match on class name together with stereotype, but the line shows only
            // the class name, so two stereotypes of one class give identical lines.
            if (classSetArray.FindByClass(classSettings.ClassName, classSettings.Stereotype) != null)
            {
                diffText = diffText + "ClassView: " + classSettings.ClassName + "\r\n";
                found = true;
            }
        }
        foreach (AlfaPresentationDef presentation in fromVm.presentations)
        {
            if (presentations.FindByName(presentation.Name) != null)
            {
                diffText = diffText + "Presentation Object: " + presentation.Name + "\r\n";
                found = true;
            }
        }
        foreach (AlfaStateMonitorDef monitor in fromVm.monitors)
        {
            if (monitors.FindByName(monitor.Name) != null)
            {
                diffText = diffText + "StateMonitor: " + monitor.Name + "\r\n";
                found = true;
            }
        }
        foreach (AlfaSolutionManagerDef solManager in fromVm.solManagers)
        {
            // Solution managers are looked up with Find by name instead of FindByName.
            if (solManagers.Find(solManager.Name) != null)
            {
                diffText = diffText + "SolutionManager: " + solManager.Name + "\r\n";
                found = true;
            }
        }
        foreach (AlfaViewDef customEditor in fromVm.customEditors)
        {
            if (customEditors.FindByName(customEditor.Name) != null)
            {
                diffText = diffText + "CustomEditor: " + customEditor.Name + "\r\n";
                found = true;
            }
        }
        foreach (AlfaTextTemplate textTemplate in fromVm.textTemplates)
        {
            if (textTemplates.FindByName(textTemplate.Name) != null)
            {
                diffText = diffText + "TextTemplate: " + textTemplate.Name + "\r\n";
                found = true;
            }
        }
        foreach (AlfaIconGroupDef iconGroup in fromVm.iconGroups)
        {
            if (iconGroups.FindByName(iconGroup.Name) != null)
            {
                diffText = diffText + "IconGroupDef: " + iconGroup.Name + "\r\n";
                found = true;
            }
        }
        foreach (AlfaSelectorDef selector in fromVm.selectors)
        {
            // Selectors are matched by passing the name to Contains.
            if (selectors.Contains(selector.Name))
            {
                diffText = diffText + "SelectorDef: " + selector.Name + "\r\n";
                found = true;
            }
        }
        foreach (DecisionTreeDef decisionTree in fromVm.decisionTrees)
        {
            // This uses Contains with fromVm's object itself, so a match depends on how that
            // collection compares entries. Visualization items, GUI schemes and conditions below
            // are matched the same way.
            if (decisionTrees.Contains(decisionTree))
            {
                diffText = diffText + "DecisionTreeDef: " + decisionTree.Name + "\r\n";
                found = true;
            }
        }
        foreach (VisualizationItem visualizationItem in fromVm.visualizationItems)
        {
            if (visualizationItems.Contains(visualizationItem))
            {
                diffText = diffText + "VisualizationItem: " + visualizationItem.Name + "\r\n";
                found = true;
            }
        }
        foreach (AlfaGuiScheme guiScheme in fromVm.guiSchemes)
        {
            if (guiSchemes.Contains(guiScheme))
            {
                diffText = diffText + "GUIScheme: " + guiScheme.Name + "\r\n";
                found = true;
            }
        }
        foreach (AlfaConditionDef condition in fromVm.conditions)
        {
            if (conditions.Contains(condition))
            {
                diffText = diffText + "Conditions: " + condition.Name + "\r\n";
                found = true;
            }
        }
        foreach (AlfaWidget widget in fromVm.widgets)
        {
            if (widgets.FindByName(widget.Name) != null)
            {
                diffText = diffText + "Widget: " + widget.Name + "\r\n";
                found = true;
            }
        }
        foreach (GuidedDataViewDef guidedDataView in fromVm.guidedDataViews)
        {
            if (guidedDataViews.FindByName(guidedDataView.Name) != null)
            {
                diffText = diffText + "GuidedDataView: " + guidedDataView.Name + "\r\n";
                found = true;
            }
        }
        foreach (CategorizedVisualItem categorizedVisualItem in fromVm.categorizedVisualItems)
        {
            // Categorized items are looked up through the name indexer, and any non-null result
            // counts as a match.
            if (categorizedVisualItems[categorizedVisualItem.Name] != null)
            {
                diffText = diffText + "CategorizedVisualItem: " + categorizedVisualItem.Name + "\r\n";
                found = true;
            }
        }
        // The result is false when no entry of fromVm matched, including when all of its checked
        // collections are empty.
        return found;
    }
}
