/*
 * Provides the designer tree's lookups and several context commands. One command gathers
 * translatable strings from XML object definitions into an HTML table. Another locates and selects
 * the tree node for a live presentation object. Two commands show or replace the usages of an HTF
 * editor's original editor, and another writes a CSV report of class operations and
 * presentation-object buttons. Many small helpers climb the Parent chain from a node until its Tag
 * has a given type. The code shares the view manager VM, the tree, SelectedNode and the root nodes
 * kept by the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;
using ZendeLin;

namespace AlfaDesign;

public partial class PresentationModelTreeManager : DesignTreeManager
{
    private void CmTranslateXmlObject(AlfaUniEntry anEntry)
    {
        SaveFileDialog dlg;
        DialogResult dr;
        AlfaViewManager VM = this.VM;
        dlg = new SaveFileDialog();
        dlg.Filter = "HTML files (*.html)|*.html";
        dlg.RestoreDirectory = true;
        // This is only the suggested name; the path the user picks is read back from dlg.FileName
        // when the HTML is written further down.
        dlg.FileName = "TranslationTable.html";        // By default
        dr = dlg.ShowDialog();
        dlg.Dispose();

        // Cancelling the dialog returns before any XML is parsed, so the gathering work is done
        // only once a target file exists.
        if (dr != DialogResult.OK)
            return;

        AlfaStrArray allStrings = new AlfaStrArray(10000);

        for (int i = 0; i < VM.XmlObjects.Count; i++)
        {
            AlfaXmlObject xo = VM.XmlObjects[i];

            // Gather translatable strings from object profiles, previews and selectors
            switch (xo.Group)
            {
                case "ObjectProfiles":
                case "ObjectPreviews":
                    ObjectProfileDef objp = new ObjectProfileDef();
                    objp.ReadXml(xo.XmlDef);
                    allStrings.Adjoin(objp.GetTranslatableStrings());
                    break;

                case "ObjectSelectors":
                    ObjectSelectorDef osd = new ObjectSelectorDef();
                    osd.ReadXml(xo.XmlDef, null);
                    allStrings.Adjoin(osd.GetTranslatableStrings());
                    break;
            }
        }
        try
        {
            // The wait cursor is set inside the try so that both the normal path and the catch
            // restore the default cursor.
            Cursor.Current = Cursors.WaitCursor;
            AlfaDataSet dataSet = new AlfaDataSet();

            dataSet.AddColumn("Native", AlfaValueType.String, true);
            dataSet.AddColumn("Translation", AlfaValueType.String, true);
            for (int i = 0; i < allStrings.Count; i++)
            {
                // Each gathered string becomes one row with its text in column 0, "Native". The
                // "Translation" column is left empty.
                dataSet.AddEmptyRow()[0].Set(allStrings[i]);
            }
            // Rows are sorted after all strings are added, so the file order comes from Sort and
            // not from the order of the XML objects.
            dataSet.Sort();
            PORenderSettings renderSettings = new PORenderSettings();
            new AlfaDataSetHtmlWriter(AlfaRunTimeEnv.ModelSource, renderSettings).WriteHtml(dlg.FileName, dataSet);
            Cursor.Current = Cursors.Default;
        }
        catch (Exception ex)
        {
            Cursor.Current = Cursors.Default;
            AlfaGui.ShowError(ex.Message);
        }
    }

    public virtual void FindPresentationObject(IPresentationObject anObjToFind)
    {
        // Data sets, HTML, matrices and Gantt diagrams are all found through VM.Presentations by
        // the definition name under presentationRoot. A missing definition or node ends the call
        // silently with no selection change.
        if (anObjToFind is AlfaPresentationDataSet ||
            anObjToFind is AlfaPresentationHtml ||
            anObjToFind is AlfaMatrix ||
            anObjToFind is AlfaPresentationGanttDiagram)
        {
            AlfaPresentationObject apo = (AlfaPresentationObject)anObjToFind;
            AlfaPresentationDef def = VM.Presentations.FindByName(apo.ObjectDef.Name);
            if (def == null)
                return;
            TreeNode node = FindNode(presentationRoot, def);
            if (node == null)
                return;
            // CollapseAll runs before EnsureVisible, so after the call only the path to the target
            // is expanded.
            tree.CollapseAll();
            node.EnsureVisible();
            SelectedNode = node;
            return;
        }
        if (anObjToFind is AlfaView)
        {
            AlfaView apo = (AlfaView)anObjToFind;
            AlfaViewDef def;

            // Instance editors are looked up among the edit views under editViewRoot. Every other
            // AlfaView is treated as a graphic view further down.
            if (apo.ViewDef.Type == AlfaViewDef.Types.InstanceEditor)
            {
                //Editor view
                def = VM.EditViews.FindByName(((AlfaPresentationObject)apo).ObjectDef.Name);
                if (def == null)
                    return;
                TreeNode node = FindNode(editViewRoot, def);
                if (node == null)
                    return;
                tree.CollapseAll();
                node.EnsureVisible();
                SelectedNode = node;
                return;
            }
            //Graph object
            def = VM.Views.FindByName(((AlfaPresentationObject)apo).ObjectDef.Name);
            if (def == null)
                return;

            // A graphic view is searched first under the content-area root, then under the
            // explorers root, and a node is created under viewsRoot only when both miss. For
            // example, a view shown only in an explorer is selected in the explorers branch and no
            // new node is made.
            TreeNode viewNode = FindViewNode(_contentAreaRoot, def);
            if (viewNode == null)
                viewNode = FindViewNode(explorersRoot, def);
            if (viewNode == null)
                viewNode = CreateGraphicViewNode(viewsRoot, def, anObjToFind);
            tree.CollapseAll();
            viewNode.EnsureVisible();
            SelectedNode = viewNode;
            return;
        }
        if (anObjToFind is AlfaPresentationExplorer)
        {
            AlfaPresentationExplorer apo = (AlfaPresentationExplorer)anObjToFind;
            AlfaExplorerDef def = VM.Explorers.FindByName(apo.ExplorerDef.Name);
            if (def == null)
                return;
            // Explorer definitions are searched under applRoot. As in the other branches, the node
            // is found by matching the definition itself, not its name.
            TreeNode parentNode = FindNode(applRoot, def);
            if (parentNode == null)
                return;
            tree.CollapseAll();
            parentNode.EnsureVisible();
            SelectedNode = parentNode;
            return;
        }
    }

    private void CmShowUsageForOriginalEditor(AlfaUniEntry anEntry)
    {
        TreeNode node;
        AlfaViewDef vdef;

        node = SelectedNode;
        // The command only acts when the selected node is tagged with a view definition that
        // HTFEditorManager recognises as an HTF editor. Any other selection returns without a
        // message.
        if (node == null || node.Tag == null || !(node.Tag is AlfaViewDef))
            return;

        vdef = node.Tag as AlfaViewDef;
        if (!HTFEditorManager.IsHTFEditor(ms, vdef))
            return;

        AlfaViewDef origEditor = HTFEditorManager.GetOriginalEditor(ms, vdef);

        if (origEditor != null)
        {
            // ShowObjectsUsage takes a list, so the single original editor is wrapped in a
            // one-element list.
            List<IDefAttributes> lst = new List<IDefAttributes>();
            lst.Add(origEditor);
            tree.ShowObjectsUsage(lst);
        }
    }

    private void CmReplaceAllUsagesForOriginalEditor(AlfaUniEntry anEntry)
    {
        var node = SelectedNode;
        if (node == null || node.Tag == null || !(node.Tag is AlfaViewDef))
            return;

        var vdef = node.Tag as AlfaViewDef;
        if (!HTFEditorManager.IsHTFEditor(ms, vdef))
            return;

        var origEditor = HTFEditorManager.GetOriginalEditor(ms, vdef);         

        if (origEditor != null)
        {
            // Every usage of the original editor's name is replaced with this editor's name and
            // type. The returned count decides whether the tree is refreshed.
            var count = new HTFEditorManager(VM).ReplaceAllUsages(origEditor.Name, vdef.Name, vdef.Type, IsDesignLightMode);
            if (count > 0)
            {
                AlfaGui.ShowInfo(string.Format(Tr.Translate("{0} editor usages updated"), count));
                // The edit-view rescan runs between BeginUpdate and EndUpdate so the tree is
                // rebuilt without redrawing at each step. It runs only when at least one usage
                // changed.
                BeginUpdate();
                RescanEditViews(SelectedNode.Tag);
                EndUpdate();
            }
            else
                AlfaGui.ShowInfo(Tr.Translate("There is no editor usages to update"));
        }

    }

    /// <summary>
    /// Walks from aNode up through its ancestors and returns the first node tagged with a wizard
    /// definition, or null at the root. The do-while reads aNode.Tag before any null test, so the
    /// start node must not be null.
    /// </summary>
    private TreeNode GetWizardNode(TreeNode aNode)
    {
        do
        {
            if (aNode.Tag is AlfaWizardDef)
                return aNode;
            aNode = aNode.Parent;
        } while (aNode != null);
        return null;
    }

    /// <summary>
    /// Get first parent node of type AlfaViewDef
    /// </summary>
    /// <param name="aNode"></param>
    /// <returns></returns>
    private TreeNode GetViewNode(TreeNode aNode)
    {
        do
        {
            // Both a view definition and a view entry whose IsGraphicView is true count as a view
            // node. A non-graphic view entry is passed over and the climb continues.
            if (aNode.Tag is AlfaViewDef ||
                aNode.Tag is AlfaViewEntry && ((AlfaViewEntry)aNode.Tag).IsGraphicView)
                return aNode;
            aNode = aNode.Parent;
        } while (aNode != null);
        return null;
    }

    /// <summary>
    /// Get first parent node of type AlfaPresentationDef
    /// </summary>
    /// <param name="aNode"></param>
    /// <returns></returns>
    private TreeNode GetPresentationObjectNode(TreeNode aNode)
    {
        do
        {
            if (aNode.Tag is AlfaPresentationDef)
                return aNode;
            aNode = aNode.Parent;
        } while (aNode != null);
        return null;
    }

    /// <summary>
    /// Only the node itself is checked, with no ancestor climb. A view entry is resolved to its
    /// definition by name through VM.GetGraphicViewDef, and any other tag yields null.
    /// </summary>
    private AlfaViewDef GetViewDefFromNode(TreeNode aNode)
    {
        if (aNode.Tag is AlfaViewDef)
            return (AlfaViewDef)aNode.Tag;
        if (aNode.Tag is AlfaViewEntry)
        {
            AlfaViewEntry ve = (AlfaViewEntry)aNode.Tag;
            return VM.GetGraphicViewDef(ve.Name);
        }
        return null;
    }

    /// <summary>
    /// Find first parent node whose tag type equals aType.
    /// </summary>
    /// <param name="aNode">The node to find from</param>
    /// <param name="aType">The type to find in node</param>
    /// <returns></returns>
    private TreeNode FindParentNodeByType(TreeNode aNode, object aType)
    {
        while (aNode != null)
        {
            // The match uses exact runtime type equality, unlike the `is` tests elsewhere, so a
            // subclass of the wanted type does not match. aType must be a Type object to ever be
            // equal. Nodes with a null Tag are skipped.
            if (aNode.Tag != null &&
                aNode.Tag.GetType().Equals(aType))
                return aNode;
            aNode = aNode.Parent;
        }
        return null;
    }

    #region Views Management

    /// <summary>
    /// Searches TreeNode.Tag to find instance of AlfaObjectViewDef
    /// </summary>
    /// <param name="aNode">The node to start search from</param>
    /// <returns>The node holding AlfaObjectViewDef or null if not found</returns>
    private TreeNode GetContentAreaNode(TreeNode aNode)
    {
        // Unlike the do-while helpers above, this while-loop form accepts a null start node and
        // then returns null.
        while (aNode != null)
        {
            if (aNode.Tag is AlfaObjectViewDef)
                return aNode;
            aNode = aNode.Parent;
        }
        return null;
    }

    /// <summary>
    /// Searches TreeNode.Tag to find instance of AlfaObjectViewDef
    /// </summary>
    /// <param name="aNode">The node to start search from</param>
    /// <returns>AlfaObjectViewDef or null if not found</returns>
    private AlfaObjectViewDef GetContentArea(TreeNode aNode)
    {
        while (aNode != null)
        {
            if (aNode.Tag is AlfaObjectViewDef oview)
                return oview;
            aNode = aNode.Parent;
        }
        return null;
    }

    private TreeNode GetClassSettingsNode(TreeNode aNode)
    {
        while (aNode != null)
        {
            if (aNode.Tag is AlfaClassSettings)
                return aNode;
            aNode = aNode.Parent;
        }
        return null;
    }

    private AlfaClassSettings GetClassSettings(TreeNode aNode)
    {
        while (aNode != null)
        {
            if (aNode.Tag is AlfaClassSettings aview)
                return aview;
            aNode = aNode.Parent;
        }
        return null;
    }

    /// <summary>
    /// Returns the nearest ancestor node whose tag is class content-area settings.
    /// GetClassContentAreaSettings below returns that tag itself.
    /// </summary>
    private TreeNode GetClassContentAreaSetNode(TreeNode aNode)
    {
        while (aNode != null)
        {
            if (aNode.Tag is ClassContentAreaSettings)
                return aNode;
            aNode = aNode.Parent;
        }
        return null;
    }

    /// <summary>
    /// Each of the getters that follow climbs from the given node to the nearest ancestor whose tag
    /// has the named settings type and returns that tag. They return null on a null start node or
    /// when no ancestor matches.
    /// </summary>
    private ClassPOSettings GetClassPOSettings(TreeNode aNode)
    {
        while (aNode != null)
        {
            if (aNode.Tag is ClassPOSettings potag)
                return potag;
            aNode = aNode.Parent;
        }
        return null;
    }

    private ClassViewSettings GetClassViewSettings(TreeNode aNode)
    {
        while (aNode != null)
        {
            if (aNode.Tag is ClassViewSettings ctag)
                return ctag;
            aNode = aNode.Parent;
        }
        return null;
    }

    private ClassContentAreaSettings GetClassContentAreaSettings(TreeNode aNode)
    {
        while (aNode != null)
        {
            if (aNode.Tag is ClassContentAreaSettings cctag)
                return cctag;
            aNode = aNode.Parent;
        }
        return null;
    }

    private TreeNode GetClassContentPageSetNode(TreeNode aNode)
    {
        while (aNode != null)
        {
            if (aNode.Tag is ClassContentPageSettings)
                return aNode;
            aNode = aNode.Parent;
        }
        return null;
    }

    private ClassContentPageSettings GetClassContentPageSettings(TreeNode aNode)
    {
        while (aNode != null)
        {
            if (aNode.Tag is ClassContentPageSettings ccptag)
                return ccptag;
            aNode = aNode.Parent;
        }
        return null;
    }

    private ClassObjectViewWorkspaceSettings GetClassObjectViewWorkspaceSettings(TreeNode aNode)
    {
        while (aNode != null)
        {
            if (aNode.Tag is ClassObjectViewWorkspaceSettings ccotag)
                return ccotag;
            aNode = aNode.Parent;
        }
        return null;
    }

    #endregion

    /// <summary>
    /// Matches any tag that implements IButtonContainer, including the start node itself. The start
    /// node must not be null because of the do-while form.
    /// </summary>
    private IButtonContainer GetButtonContainerFromNode(TreeNode aNode)
    {
        do
        {
            if (aNode.Tag is IButtonContainer)
                return (IButtonContainer)aNode.Tag;
            aNode = aNode.Parent;
        } while (aNode != null);
        return null;
    }

    /// <summary>
    /// The owner is taken from the parent of the currently selected node, not from aDef's own
    /// position, so this assumes the selected node holds aDef. Definitions other than presentation
    /// definitions have no owner and give null.
    /// </summary>
    public object GetEmbeddedObjectOwner(IDefAttributes aDef)
    {
        if (aDef is AlfaPresentationDef)
            return GetGraphicView(SelectedNode.Parent);

        return null;
    }

    private GuidedDataViewDef GetGuidedDataView(TreeNode aNode)
    {
        while (aNode != null)
        {
            if (aNode.Tag is GuidedDataViewDef gdv)
                return gdv;
            aNode = aNode.Parent;
        }
        return null;
    }


    /// <summary>
    /// List all class/stereotype operations and PO buttons in the app
    /// and save them to a CSV file chosen in a save dialog.
    /// </summary>
    /// <param name="anEntry"></param>
    private void SaveClassUsageReport(AlfaUniEntry anEntry)
    {

        AlfaDataSet anDSClassDetails = new AlfaDataSet();


        anDSClassDetails.AddColumn("ClassName", AlfaValueType.String, true);
        anDSClassDetails.AddColumn("Stereotype", AlfaValueType.String, true);
        anDSClassDetails.AddColumn("ClassOperationName", AlfaValueType.String, true);

        anDSClassDetails.AddColumn("POName", AlfaValueType.String, true);
        anDSClassDetails.AddColumn("POOperationName", AlfaValueType.String, true);

        //same caption for class operations and PO buttons
        anDSClassDetails.AddColumn("Caption", AlfaValueType.String, true);
        anDSClassDetails.AddColumn("Accessibility", AlfaValueType.String, true);
        anDSClassDetails.AddColumn("Selector Definition", AlfaValueType.String, true);
        anDSClassDetails.AddColumn("ClassSettingsName", AlfaValueType.String, true);

        anDSClassDetails.AddColumn("Default Editor Type", AlfaValueType.String, true);

        // The column index constants below must follow the AddColumn order above. Adding or
        // reordering a column without updating them writes values into the wrong column.
        anDSClassDetails.CreateDefaultInfo();

        int iColIdx_ClassName = 0;
        int iColIdx_Stereotype = 1;

        int iColIdx_ClassOperationName = 2;
        int iColIdx_POName = 3;
        int iColIdx_POOperationName = 4;

        int iColIdx_OperationCaption = 5;
        int iColIdx_Accessibility = 6;
        int iColIdx_SelctorDefined = 7;
        int iColIdx_ClassSettingsName = 8;

        int colDefaultEditorType = 9;

        var clsptManager = VM;

        // Class names from the model are joined with the classes named in class settings, and the
        // combined list is sorted so the report is grouped by class.
        AlfaStrArray allClasses = MS.GetAllClassNames(true);

        // adding VD Classese

        AlfaStrArray vdClassNames = clsptManager.ClassSettingsArray.GetAllClasses();
        allClasses.Adjoin(vdClassNames);

        allClasses.Sort();

        for (int i = 0; i < allClasses.Count; i++)
        {
            string classname, stereotype;
            stereotype = "";
            // ParseClassName returns the bare class name and fills stereotype through the ref
            // argument. When the name has no stereotype, stereotype stays at the empty string set
            // just above.
            classname = AlfaClass.ParseClassName(allClasses[i], ref stereotype);
            MS.FindClassByName(classname);

            // class settings of this class
            AlfaClassSettingsArray ClassSettings = new AlfaClassSettingsArray();

            // FindByClass fills ClassSettings with every settings entry for this class and
            // stereotype pair. A class can therefore contribute rows from several settings, and
            // each row is labelled with its ClassSettingsName.
            clsptManager.ClassSettingsArray.FindByClass(classname, stereotype, ClassSettings);

            if (ClassSettings.Count != 0)
            {
                for (int j = 0; j < ClassSettings.Count; j++)
                {
                    AlfaClassSettings _class = ClassSettings[j];

                    // Hidden class settings add no rows at all, neither operations nor buttons.
                    if (_class.Visibility != Visibility.Hidden)
                    {
                        // Each class operation produces one row. The PO name and PO operation
                        // columns stay empty so these rows can be told apart from button rows.
                        // Null text fields are written as empty strings.
                        _class.Operations.DoForEach(itmOperation =>
                        {
                            AlfaDataSetRow r1 = anDSClassDetails.AddEmptyRow();
                            r1[iColIdx_ClassName].Set(classname);
                            r1[iColIdx_Stereotype].Set(stereotype);
                            r1[iColIdx_ClassOperationName].Set(itmOperation.OperName ?? "");
                            r1[iColIdx_OperationCaption].Set(itmOperation.Caption ?? "");
                            r1[iColIdx_Accessibility].Set(itmOperation.AccessRight_Design ?? "");
                            r1[iColIdx_SelctorDefined].Set(itmOperation.Selector ?? "");
                            r1[iColIdx_ClassSettingsName].Set(_class.Name ?? "");

                            r1[colDefaultEditorType].Set(_class.DefaultEditorType.ToString() ?? "");
                        });


                        // Each button of each PO setting produces one row, with the
                        // class-operation column left empty. For example, a class with two
                        // operations and one PO holding three buttons gives five rows.
                        _class.POSettings.DoForEach(itmPOSettings =>
                        {
                            itmPOSettings.ButtonSettings.ForEach(itmPoButtonSettings =>
                            {
                                AlfaDataSetRow r2 = anDSClassDetails.AddEmptyRow();
                                r2[iColIdx_ClassName].Set(classname);
                                r2[iColIdx_Stereotype].Set(stereotype);
                                r2[iColIdx_POName].Set(itmPOSettings.Name ?? "");
                                r2[iColIdx_POOperationName].Set(itmPoButtonSettings.OperName ?? "");
                                r2[iColIdx_OperationCaption].Set(itmPoButtonSettings.Caption ?? "");
                                r2[iColIdx_Accessibility].Set(itmPoButtonSettings.AccessRight_Design ?? "");
                                r2[iColIdx_SelctorDefined].Set(itmPoButtonSettings.Selector ?? "");
                                r2[iColIdx_ClassSettingsName].Set(_class.Name ?? "");

                                r2[colDefaultEditorType].Set(_class.DefaultEditorType.ToString() ?? "");
                            });


                        });


                    }
                }
            }

        }


        // The save dialog opens only after the whole data set is built, so cancelling discards the
        // finished report.
        SaveFileDialog dlg = new SaveFileDialog
        {
            Filter = "Comma Separated Values (*.csv)|*.csv",
            RestoreDirectory = true,
            FileName = "ClassOperationReport.csv"        // By default
        };

        DialogResult drSave = dlg.ShowDialog();
        dlg.Dispose();

        if (drSave != DialogResult.OK)
            return;

        string aFileName = dlg.FileName;

        PORenderSettings renderSettings = new PORenderSettings();


        AlfaDataSetExcelWriter aWriter = new AlfaDataSetExcelWriter(ms, renderSettings);


        // The CSV is written by the data-set Excel writer using default render settings.
        aWriter.CreateCsvFile(anDSClassDetails, aFileName);

    }

    internal static bool HasRepositoryVisualization(EvaluationType evt)
    {
        // Evaluation types not added to the content repository have no repository visualization,
        // whatever their indicators are.
        if (!evt.AddToContentRepository)
            return false;

        // The result is true when at least one indicator is shown as a chart or a widget, and
        // false for an empty indicator list. Cast throws if any element is not an IndicatorType.
        return evt.IndicatorTypes.Cast<IndicatorType>().Any(indt =>
            indt.ViewType == IndicatorType.Visualizaitons.Chart ||
            indt.ViewType == IndicatorType.Visualizaitons.Widget);
    }

}
