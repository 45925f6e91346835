/*
 * Handles tree context-menu commands for presentation-model settings stored in each node's Tag. It
 * adds control or presentation-object settings to a view, decides which nodes offer cut, copy,
 * delete and paste, and copies a node to the clipboard as UTF-8 XML. The add commands start from
 * SelectedNode and resolve the view definition and its settings through GetViewSettings. They then
 * append the chosen item, mark the owning class settings changed, and build the child node between
 * BeginUpdate and EndUpdate. Before writing XML, copy walks up to the owning class settings node
 * and writes that class name into the copied settings. Cut is copy followed by delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using BellaTra;

namespace AlfaDesign;
#nullable disable
public partial class PresentationModelTreeManager : DesignTreeManager {

    #region View controls

    /// <summary>
    /// Returns both the view definition and the settings for the node, or two nulls for tags it
    /// does not handle. Each specific settings type is assigned to a ClassViewSettings variable, so
    /// the general ClassViewSettings test stays last; otherwise it would match the specific kinds
    /// first.
    /// </summary>
    private (AlfaViewDef, ClassViewSettings) GetViewSettings(TreeNode aNode) {
        AlfaViewDef viewDef = null;
        ClassViewSettings viewSettings = null;
        // A report node yields a result only when the report exists and has a view definition.
        // Otherwise both values stay null and the calling commands return without a message.
        if (aNode.Tag is ClassReportSettings reportSettings) {
            AlfaReport report = ms.ReportManager.GetReport(reportSettings.Name);
            if ((report != null) && (report.ViewDef != null)) {
                viewDef = report.ViewDef;
                viewSettings = reportSettings;
            }
        }
        else if (aNode.Tag is ClassEditorSettings editorSettings) {
            viewDef = VM.GetEditViewDef(editorSettings.Name);
            viewSettings = editorSettings;
        }
        else if (aNode.Tag is ClassCustomEditorSettings customEditorSettings) {
            viewDef = VM.GetCustomEditorDef(customEditorSettings.Name);
            viewSettings = customEditorSettings;
        }
        else if (aNode.Tag is ClassViewSettings graphicViewSettings) {
            viewDef = VM.GetGraphicViewDef(graphicViewSettings.Name);
            viewSettings = graphicViewSettings;
        }
        return (viewDef, viewSettings);
    }

    /// <summary>
    /// Lets the user pick one control of the selected view that has no control settings yet, then
    /// adds empty settings carrying that control's name. The menu entry argument is not read.
    /// </summary>
    private void CmCreateViewControlSettings(AlfaUniEntry entry) {
        List<string> controlSettingsOldTags = new List<string>();
        List<AlfaControlDef> controlSettings = new List<AlfaControlDef>();
        try {
            (AlfaViewDef viewDef, ClassViewSettings aViewCS) = GetViewSettings(SelectedNode);
            if ((viewDef == null) || (aViewCS == null))
                return;

            AlfaClassSettings aClassSettings = GetClassSettings(SelectedNode);
            // A control counts as a candidate only when no existing entry has the same Name. For
            // example, if the view has controls A, B and C and settings exist for B, only A and C
            // are offered.
            viewDef.GetAllControls().ForEach(c => {
                if (aViewCS.Controls.Find(cntrlSet => (cntrlSet.Name == c.Name)) == null) {
                    controlSettings.Add(c);
                    controlSettingsOldTags.Add(c.Tag);
                    // Candidates get a temporary Tag for the selection dialog. The old tags are
                    // kept in a parallel list, in the same order, so the finally block can put
                    // them back.
                    c.Tag = AlfaControlDef.ControlDefTagForViewControlSettingsDialog;
                }
            });

            // Every control already has settings, so there is nothing to add.
            if (controlSettings.Count == 0) {
                AlfaGui.ShowInfo(Tr.Translate("No controls found"));
                return;
            }

            DialogResult dialogResult;
            IList lstSelected;
            using (AlfaObjectSelectDlg selectionDlg = new AlfaObjectSelectDlg()) {
                selectionDlg.Items = controlSettings;
                selectionDlg.MultiSelect = false;
                dialogResult = selectionDlg.ShowDialog();
                lstSelected = selectionDlg.Selection;
            }
            // Cancelling, or confirming with nothing selected, leaves the settings untouched.
            if ((dialogResult != DialogResult.OK) || (lstSelected.Count == 0))
                return;

            AlfaControlDef aControl = lstSelected[0] as AlfaControlDef;
            ClassViewControlSettings controlSettingsItem = new ClassViewControlSettings();
            controlSettingsItem.Name = aControl.Name;
            aViewCS.Controls.Add(controlSettingsItem);
            // The owning class settings are marked changed before the node is built, so the new
            // entry is recorded even though only a nested list was modified.
            MS.ExpandManager.SetChanges(aClassSettings);
            BeginUpdate();
            CreateClassViewControlSettingsNode(SelectedNode, controlSettingsItem, controlSettingsItem);
            EndUpdate();
        }
        catch (Exception ex) {
            AlfaGui.ShowError(ex.Message);
        }
        finally {
            // Runs on success, early return and exception alike, restoring each candidate's Tag by
            // index. The bound check covers an exception thrown between adding a control and
            // recording its old tag.
            for (int i = 0; i < controlSettings.Count; i++) {
                if (i < controlSettingsOldTags.Count) {
                    string tag = controlSettingsOldTags[i];
                    controlSettings[i].Tag = tag;
                }
            }
        }
    }

    #endregion

    #region View presentation object

    /// <summary>
    /// Adds settings for one presentation object of the selected view that has none yet. The menu
    /// entry argument is not read.
    /// </summary>
    private void CmCreateViewPOSettings(AlfaUniEntry entry) {
        try {
            (AlfaViewDef viewDef, ClassViewSettings aViewCS) = GetViewSettings(SelectedNode);
            if ((viewDef == null) || (aViewCS == null))
                return;

            AlfaClassSettings aClassSettings = GetClassSettings(SelectedNode);
            AlfaStrArray pONames = new AlfaStrArray();
            // Collects only the names of presentation objects without a settings entry of the same
            // name.
            viewDef.PresentationObjects.ForEach(po => {
                if (aViewCS.POSettings.Find(poSet => (poSet.Name == po.Name)) == null)
                    pONames.Add(po.Name);
            });

            if (pONames.Count == 0) {
                AlfaGui.ShowInfo(Tr.Translate("No presentation objects found"));
                return;
            }

            IList lstSelected = new List<string>();
            // The dialog appears only when there are at least two candidates. A single candidate
            // is taken directly, so the user is not asked to confirm a one-item choice.
            if (pONames.Count > 1) {
                DialogResult dialogResult;
                using (AlfaObjectSelectDlg selectionDlg = new AlfaObjectSelectDlg()) {
                    selectionDlg.Items = pONames;
                    selectionDlg.MultiSelect = false;
                    dialogResult = selectionDlg.ShowDialog();
                    lstSelected = selectionDlg.Selection;
                }
                if ((dialogResult != DialogResult.OK) || (lstSelected.Count == 0))
                    return;
            }
            else
                lstSelected.Add(pONames[0]);

            // The selection holds names, not definition objects, so the new settings carry just
            // the name.
            string aPOName = lstSelected[0] as string;
            ClassPOSettings POSettingsItem = new ClassPOSettings();
            POSettingsItem.Name = aPOName;
            aViewCS.POSettings.Add(POSettingsItem);
            MS.ExpandManager.SetChanges(aClassSettings);
            BeginUpdate();
            CreateClassPOSettingsNode(SelectedNode, POSettingsItem, POSettingsItem);
            EndUpdate();
        }
        catch (Exception ex) {
            AlfaGui.ShowError(ex.Message);
        }
    }

    #endregion

    #region Presentation model

    /// <summary>
    /// Only in light design mode does the selected node matter. An executable object definition may
    /// change state only if it is not private and the license check on workspaces passes; every
    /// other case returns true.
    /// </summary>
    internal bool CanChangeState() {
        if (IsDesignLightMode) {
            if (SelectedNode.Tag is AlfaExecObjectDef aDef)
                return !aDef.IsPrivate && MS.LicenseManager.IsMatchWorkspaces_Design(aDef);
        }
        return true;
    }

    /// <summary>
    /// Content-area buttons, string-tagged group nodes and the default GUI scheme never allow cut.
    /// Outside design mode, application environment and workspace definitions and workspace view
    /// entries are also excluded.
    /// </summary>
    public override bool CanCreateCutEntry(TreeNode aNode) {
        if (IsContentAreaButton(aNode))
            return false;
        bool result = false;
        if ((aNode.Tag != null) && !(aNode.Tag is string) && !IsDefaultGuiScheme(aNode))
            if (IsDesignMode || !((aNode.Tag is AlfaAppEnvDef) || (aNode.Tag is AlfaWorkSpaceDef) || IsViewEntryWorkspace(aNode)))
                result = true;
        // Result stays false for a null Tag, so an empty node offers no cut.
        return result;
    }

    /// <summary>
    /// In design mode any node with a non-string Tag may be copied, except content-area buttons.
    /// Outside design mode, application environment and workspace definitions are left out. The
    /// listed settings arrays and the property tag constants are named explicitly in the same test.
    /// </summary>
    public override bool CanCreateCopyEntry(TreeNode aNode) {
        if (IsContentAreaButton(aNode))
            return false;
        bool result = false;
        if ((aNode.Tag != null) && !(aNode.Tag is string)) {
            if (IsDesignMode || (!((aNode.Tag is AlfaAppEnvDef) || (aNode.Tag is AlfaWorkSpaceDef)) ||
                (aNode.Tag is ClassOperSettingsArray) ||
                (CLASS_SETTINGS_PROPERTIES_TAG == aNode.Tag) || (CLASS_SETTINGS_CALCULATED_PROPERTIES_TAG == aNode.Tag) ||
                (aNode.Tag is ClassPOSettingsArray) ||
                (aNode.Tag is ClassContentAreaSettingsArrays) ||
                (aNode.Tag is ClassViewSettingsArray) ||
                (aNode.Tag is ClassReportSettingsArray) ||
                (aNode.Tag is ClassEditorSettingsArray) ||
                (aNode.Tag is ClassCustomEditorSettingsArray) ||
                (aNode.Tag is AlfaClassExtReportSettingsArray) ||
                (aNode.Tag is AlfaViewEntryArray) ||
                (aNode.Tag is AlfaClassPropGroups) ||
                (aNode.Tag is AlfaClassPropGroupsArray)
              ))
                result = true;
        }
        return result;
    }

    /// <summary>
    /// Delete differs from cut. It has no content-area button test, and outside design mode it
    /// excludes only application environment definitions. A workspace definition node can therefore
    /// be deleted here, though not cut.
    /// </summary>
    public override bool CanCreateDeleteEntry(TreeNode aNode) {
        if ((aNode.Tag != null) && !(aNode.Tag is string) && !IsDefaultGuiScheme(aNode))
            if (IsDesignMode || !(aNode.Tag is AlfaAppEnvDef))
                return true;
        return false;
    }

    /// <summary>
    /// Mirrors the copy test without the property group types, so the same node kinds that can be
    /// copied can usually receive a paste.
    /// </summary>
    public override bool CanCreatePasteEntry(TreeNode aNode) {
        if (IsContentAreaButton(aNode))
            return false;
        bool result = false;
        if ((aNode.Tag != null) && !(aNode.Tag is string)) {
            if (IsDesignMode || (!((aNode.Tag is AlfaAppEnvDef) || (aNode.Tag is AlfaWorkSpaceDef)) ||
                (aNode.Tag is ClassOperSettingsArray) ||
                (CLASS_SETTINGS_PROPERTIES_TAG == aNode.Tag) || (CLASS_SETTINGS_CALCULATED_PROPERTIES_TAG == aNode.Tag) ||
                (aNode.Tag is ClassPOSettingsArray) ||
                (aNode.Tag is ClassContentAreaSettingsArrays) ||
                (aNode.Tag is ClassViewSettingsArray) ||
                (aNode.Tag is ClassReportSettingsArray) ||
                (aNode.Tag is ClassEditorSettingsArray) ||
                (aNode.Tag is ClassCustomEditorSettingsArray) ||
                (aNode.Tag is AlfaClassExtReportSettingsArray) ||
                (aNode.Tag is AlfaViewEntryArray)
              ))
                result = true;
        }
        return result;
    }

    /// <summary>
    /// Both workspace-entry tests depend on the Tag being a view entry; any other tag gives false.
    /// </summary>
    private bool IsViewEntryWorkspace(TreeNode aNode) => (aNode.Tag is AlfaViewEntry) && (aNode.Tag as AlfaViewEntry).IsWorkspace;
    /// <summary>
    /// Only a GUI scheme flagged Default is protected. Other schemes and non-scheme nodes give
    /// false.
    /// </summary>
    private bool IsDefaultGuiScheme(TreeNode aNode) {
        bool result = false;
        if (aNode.Tag is AlfaGuiScheme)
            result = (aNode.Tag as AlfaGuiScheme).Default;
        return result;
    }

    #region Graphic views

    private bool IsViewEntryGraphicView(TreeNode aNode) => (aNode.Tag is AlfaViewEntry) && (aNode.Tag as AlfaViewEntry).IsGraphicView;
    private bool IsViewEntryReport(TreeNode aNode) => (aNode.Tag is AlfaViewEntry) && (aNode.Tag as AlfaViewEntry).IsReport;
    private bool IsViewEntryProfile(TreeNode aNode) => (aNode.Tag is AlfaViewEntry) && (aNode.Tag as AlfaViewEntry).IsProfile;
    private bool IsViewEntryContentPage(TreeNode aNode) => (aNode.Tag is AlfaViewEntry) && (aNode.Tag as AlfaViewEntry).IsPage;
    private bool IsViewEntryContentPropGroup(TreeNode aNode) => (aNode.Tag is AlfaViewEntry) && (aNode.Tag as AlfaViewEntry).IsPropertyGrid;
    /// <summary>
    /// Returns a workspace definition held directly by the node, or looks one up by name for a
    /// workspace view entry. Non-workspace entries and other tags return null.
    /// </summary>
    private AlfaWorkSpaceDef GetWorkspace(TreeNode aNode) {
        if (aNode.Tag is AlfaWorkSpaceDef)
            return aNode.Tag as AlfaWorkSpaceDef;
        else if (aNode.Tag is AlfaViewEntry) {
            AlfaViewEntry entry = aNode.Tag as AlfaViewEntry;
            if (entry.IsWorkspace)
                return VM.GetWorkSpaceDef(entry.Name);
        }
        return (AlfaWorkSpaceDef)null;
    }

    /// <summary>
    /// Checks a direct view definition first, then a cockpit or widget that carries one. A cockpit
    /// or widget without a view definition returns null, as does any other tag.
    /// </summary>
    private AlfaViewDef GetGraphicView(TreeNode aNode) {
        if (aNode.Tag is AlfaViewDef)
            return aNode.Tag as AlfaViewDef;
        else if (aNode.Tag is AlfaObjectCockpitDef cockpitDef && (cockpitDef.ViewDef != null))
            return cockpitDef.ViewDef;
        else if (aNode.Tag is AlfaWidget widget && (widget.ViewDef != null))
            return widget.ViewDef;
        return (AlfaViewDef)null;
    }
    private bool IsViewEntryPublic(TreeNode aNode) {
        // Only the parent decides public visibility. Under a cockpit, the grandparent is cast to
        // TorlafenObjectViewDef. A workspace that cannot be resolved, or any other parent, counts
        // as not public.
        if (aNode.Parent.Tag is AlfaObjectViewDef viewDef)
            return viewDef.IsPublic;
        else if (aNode.Parent.Tag is AlfaObjectCockpitDef cockpitDef)
            return ((AlfaObjectViewDef)aNode.Parent.Parent.Tag).IsPublic;
        else if (aNode.Parent.Tag is AlfaViewEntry viewEntry) {
            if (viewEntry.IsWorkspace) {
                AlfaWorkSpaceDef def = VM.GetWorkSpaceDef(viewEntry.Name);
                if (def != null)
                    return def.IsPublic;
            }
        }
        return false;
    }

    #endregion

    #region Clear User Settings

    private void CmClearUsrSettings(AlfaUniEntry entry) {
        TreeNode aNode = SelectedNode;
        if ((aNode == null) || (aNode.Tag is string))
            return;
        // Any non-string tag is cast straight to TorlafenViewDef here, so this entry fits only
        // view definition nodes. The owning class's saved view entries are removed only for the
        // current user.
        string aClassNameOrFullName = ((AlfaViewDef)SelectedNode.Tag).ClassName;
        MS.ContextInstanceManager.RemoveCurrentUserViewEntries(aClassNameOrFullName);

    }

    #endregion

    #region Cut, copy, delete and paste

    /// <summary>
    /// Delete runs on the same selected node right after the copy. The clipboard therefore holds
    /// the node's XML, including the class names written during the copy, before the node is
    /// removed.
    /// </summary>
    internal void CmCut(AlfaUniEntry anEntry) {
        CmCopy(anEntry);
        CmDelete(anEntry);
    }

    /// <summary>
    /// Serializes the selected node's settings to an XML string on the clipboard. Nodes whose Tag
    /// does not implement IAlfaXmlSerializable only get the workspace flag set and reset, and
    /// nothing is copied.
    /// </summary>
    internal void CmCopy(AlfaUniEntry aMenuEntry) {
        TreeNode aNode = SelectedNode;
        if ((aNode == null) || (aNode.Tag is string))
            return;

        // This call is paired with WorkspaceReadFlagReSet at the end of the method, and both
        // receive the same Tag object.
        WorkspaceReadFlagSet(aNode.Tag); // Резервируем чтение на запись в воркспейс

        if (aNode.Tag is IAlfaXmlSerializable) {
            MemoryStream streamW = new MemoryStream(1024);
            AlfaXmlWriter writer = new AlfaXmlWriter(streamW, Encoding.UTF8);
            writer.WriteStartDocument();

            // Операции
            if (aNode.Tag is ClassOperSettingsArray) {
                // Array nodes sit directly under the class settings node, so the class name is
                // read from the parent. Single items are one level deeper and read the
                // grandparent, while buttons and pages read the great-grandparent. Each cast
                // assumes this tree shape.
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Tag).ClassName;
                (aNode.Tag as ClassOperSettingsArray).DoForEach(c => c.ClassName = PreviousCopiedClassName);
            }

            // Презентационные объекты
            if (aNode.Tag is ClassPOSettingsArray) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Tag).ClassName;
                ClassPOSettingsArray aPOSettings = aNode.Tag as ClassPOSettingsArray;
                aPOSettings.DoForEach(c => c.ClassName = PreviousCopiedClassName);
                aPOSettings.DoForEach(c => c.ButtonSettings.ForEach(btnSet => btnSet.ClassName = PreviousCopiedClassName));
            }

            // Все представления класса
            if (aNode.Tag is ClassViewSettingsArray) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Tag).ClassName;
                (aNode.Tag as ClassViewSettingsArray).DoForEach(c => c.ClassName = PreviousCopiedClassName);
            }

            // Одно представление класса
            if (aNode.Tag is ClassViewSettings) {
                // Example: a single view's node sits under the views array node, which sits under
                // the class node. Parent.Parent.Tag is therefore the AlfaClassSettings that
                // supplies the name.
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Parent.Tag).ClassName;
                (aNode.Tag as ClassViewSettings).ClassName = PreviousCopiedClassName;
            }

            // Все отчеты класса
            if (aNode.Tag is ClassReportSettingsArray) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Tag).ClassName;
                (aNode.Tag as ClassReportSettingsArray).DoForEach(c => c.ClassName = PreviousCopiedClassName);
            }

            // Один отчет
            if (aNode.Tag is ClassReportSettings) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Parent.Tag).ClassName;
                (aNode.Tag as ClassReportSettings).ClassName = PreviousCopiedClassName;
            }

            // Все визуальные редакторы класса
            if (aNode.Tag is ClassCustomEditorSettingsArray) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Tag).ClassName;
                (aNode.Tag as ClassCustomEditorSettingsArray).DoForEach(c => c.ClassName = PreviousCopiedClassName);
            }

            // Один визуальный редактор
            if (aNode.Tag is ClassCustomEditorSettings) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Parent.Tag).ClassName;
                (aNode.Tag as ClassCustomEditorSettings).ClassName = PreviousCopiedClassName;
            }

            // Один редактор
            if (aNode.Tag is ClassEditorSettings) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Parent.Tag).ClassName;
                (aNode.Tag as ClassEditorSettings).ClassName = PreviousCopiedClassName;
            }

            // Все редакторы класса
            if (aNode.Tag is ClassEditorSettingsArray) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Tag).ClassName;
                (aNode.Tag as ClassEditorSettingsArray).DoForEach(c => c.ClassName = PreviousCopiedClassName);
            }

            // Один внешний отчет
            if (aNode.Tag is AlfaClassExtReportSettings) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Parent.Tag).ClassName;
                (aNode.Tag as AlfaClassExtReportSettings).ClassName = PreviousCopiedClassName;
            }

            // Все внешние отчеты класса
            if (aNode.Tag is AlfaClassExtReportSettingsArray) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Tag).ClassName;
                (aNode.Tag as AlfaClassExtReportSettingsArray).DoForEach(c => c.ClassName = PreviousCopiedClassName);
            }

            // Все входы в объект в рабочее пространство
            if (aNode.Tag is AlfaViewEntryArray) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Tag).ClassName;
                (aNode.Tag as AlfaViewEntryArray).DoForEach(c => c.ClassName = PreviousCopiedClassName);
            }

            // Один вход в объект в рабочее пространство
            if ((aNode.Tag is AlfaViewEntry) && (aNode.Parent.Parent != null) && (aNode.Parent.Parent.Tag is AlfaClassSettings)) {
                // Unlike the other branches, a single view entry is stamped only when its
                // grandparent really is class settings. Entries placed elsewhere are serialized
                // with their existing ClassName.
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Parent.Tag).ClassName;
                (aNode.Tag as AlfaViewEntry).ClassName = PreviousCopiedClassName;
            }

            // Одно презентационный объект
            if (aNode.Tag is ClassPOSettings) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Parent.Tag).ClassName;
                ClassPOSettings aPOSettings = aNode.Tag as ClassPOSettings;
                aPOSettings.ClassName = PreviousCopiedClassName;
                aPOSettings.ButtonSettings.ForEach(btnSet => btnSet.ClassName = PreviousCopiedClassName);
            }

            // Одно кнопка
            if (aNode.Tag is ClassButtonSettings) {
                // A button sits under its presentation object, which sits under the
                // presentation-objects array, which sits under the class node. That gives three
                // levels up.
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Parent.Parent.Tag).ClassName;
                (aNode.Tag as ClassButtonSettings).ClassName = PreviousCopiedClassName;
            }

            // Одна область содержания
            if (aNode.Tag is ClassContentAreaSettings) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Parent.Tag).ClassName;
                (aNode.Tag as ClassContentAreaSettings).ClassName = PreviousCopiedClassName;
            }

            // Области содержания
            if (aNode.Tag is ClassContentAreaSettingsArrays) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Tag).ClassName;
                ClassContentAreaSettingsArrays aCAs = aNode.Tag as ClassContentAreaSettingsArrays;
                aCAs.DoForEach(c => c.ClassName = PreviousCopiedClassName);
                // Nested pages are stamped as well, so every page in the copied XML names the same
                // class as its area.
                aCAs.DoForEach(c => {
                    c.Pages.ForEach(pgSet => pgSet.ClassName = PreviousCopiedClassName);
                });
            }

            // Одна страница
            if (aNode.Tag is ClassContentPageSettings) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Parent.Parent.Tag).ClassName;
                (aNode.Tag as ClassContentPageSettings).ClassName = PreviousCopiedClassName;
            }

            // Класс
            if (aNode.Tag is AlfaClassSettings) {
                // For a whole class node, only the name is remembered; nothing is rewritten. The
                // last matching branch decides PreviousCopiedClassName, which the manager keeps
                // after this call ends.
                PreviousCopiedClassName = (aNode.Tag as AlfaClassSettings).ClassName;
            }

            // Одна операция
            if (aNode.Tag is ClassOperSettings) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Parent.Tag).ClassName;
                (aNode.Tag as ClassOperSettings).ClassName = PreviousCopiedClassName;
            }

            // Одно свойство из набора
            if (aNode.Tag is AlfaClassPropSettings) {
                PreviousCopiedClassName = ((AlfaClassSettings)aNode.Parent.Parent.Tag).ClassName;
                (aNode.Tag as AlfaClassPropSettings).ClassName = PreviousCopiedClassName;
            }

            (aNode.Tag as IAlfaXmlSerializable).WriteXml(writer);

            // Flush pushes the buffered XML into the memory stream. The stream is then rewound to
            // position 0, because reading from the write position would return an empty string.
            writer.WriteEndDocument();
            writer.Flush();
            streamW.Position = 0;
            string str = new StreamReader(streamW, Encoding.UTF8).ReadToEnd();
            writer.Close();
            // The second argument asks Windows Forms to keep the text on the clipboard after the
            // application exits.
            Clipboard.SetDataObject(str, true);
        }

        // This reset is reached only when serialization completes; it releases the reservation
        // made at the start of the copy.
        WorkspaceReadFlagReSet(aNode.Tag); // Снимаем резервирование чтение на запись в воркспейс
    }

    #endregion

    #endregion

}
