/*
 * Creates, copies and changes design definitions from the node selected in the design tree: class
 * settings, custom editors, view schemes, selectors, presentation objects and condition states.
 * The Cm-prefixed handlers act on that node, and the Ce-prefixed ones only set an entry's Enabled
 * flag. Most create and copy handlers follow one order: read SelectedNode and its Tag, optionally
 * ask for a class in a modal selection dialog, build the definition with a unique name, add it to
 * its VM collection and usually sort it, call SetChanges, then rebuild the matching branch between
 * BeginUpdate and EndUpdate. In the handlers that check IsDesignLightMode, new objects are made
 * public and visible. State commands pass CheckAndSaveMMChanges first and save through
 * VM.SaveIntoDatabase. Exceptions raised inside the try blocks reach the user through
 * AlfaGui.ShowError.
 */
using System;

using System.ComponentModel;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using ADIF_Debugger;
using ZendeLin;
using BellaTra;
using System.Collections.Generic;
using QuanoLix.Cryptography;

namespace AlfaDesign
{
	public partial class PresentationModelTreeManager : DesignTreeManager
	{
        #region Class View Settings 
        #region Generate Custom Editor
        /// <summary>
        /// Lists only the model classes that have public properties, sorted by name, lets the user
        /// pick one, and passes the class found under that name to GenerateCustomEditor. Nothing
        /// happens when no node is selected, the dialog is cancelled or left empty, or the name no
        /// longer resolves to a class.
        /// </summary>
        private void CmGenerateCustomEditor(AlfaUniEntry entry)
        {
            try
            {
                if (SelectedNode == null)
                    return;

                AlfaViewManager lVm = this.VM;
                AlfaClass lClass = null;
                AlfaStrArray lClassNames = new AlfaStrArray();
                for (int c = 0; c < lVm.ModelSource.Classes.Count; c++)
                {
                    lClass = lVm.ModelSource.Classes[c];

                    if (lClass.HasPublicProperties)
                        lClassNames.Add(lClass.Name);
                }

                lClassNames.Sort();
                AlfaObjSelectComboDlg lDlg = new AlfaObjSelectComboDlg();
                lDlg.Text = Tr.Translate("Select Class");
                lDlg.Items = lClassNames;
                DialogResult lResult = lDlg.ShowDialog();
                lDlg.Dispose();
                if (lResult != DialogResult.OK || lDlg.SelectionCount == 0)//cancel이면.
                    return;

                string lClassName = (string)lDlg.Selection[0];
                // The dialog returns only the name, so the class is looked up again; a null result
                // ends the command without creating anything.
                lClass = lVm.ModelSource.FindClassByName(lClassName);
                if (lClass != null)
                {
                    this.GenerateCustomEditor(lClass);
                }
            }
            catch (Exception lE)
            {
                AlfaGui.ShowError(tree, lE);
            }
        }

        /// <summary>
        /// Builds a custom editor for the class through VM, registers it and opens it in the view
        /// designer, then returns the new definition. It is added and the list sorted before
        /// RescanCustomEditors runs, so the rebuilt branch already holds it. The designer opens
        /// only after EndUpdate.
        /// </summary>
        public AlfaViewDef GenerateCustomEditor(AlfaClass aClass)
        {
            var lViewDef = VM.GenerateCustomEditor(aClass);
            // Passes false, as the stereotype copy does; only the class settings copy and the view
            // scheme copy derive this argument from the license manager.
            lViewDef.TechInfo.ChangeTechInfoAsCreated(false);
            VM.CustomEditors.Add(lViewDef);
            VM.CustomEditors.Sort();
            SetChanges(lViewDef);
            BeginUpdate();
            RescanCustomEditors(lViewDef);
            EndUpdate();
            OpenViewDesigner(lViewDef);
            return lViewDef;
        }
        #endregion

        #region * Search  *
        /// <summary>
        /// Sets the searchable flag to true on the public class settings through AlfaPMDesigner,
        /// then reports success. The cursor is reset in finally, so it returns to default after an
        /// error as well.
        /// </summary>
        private void CmSearchableTrueClassSettings(AlfaUniEntry anEntry)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                AlfaPMDesigner.ChangePublicClassSettingsSearchable(this.ms, true);
                AlfaGui.ShowInfo(Tr.Translate(AlfaInfo.OPERATION_FINISHED_SUCCESSFULLY));
            }
            catch (Exception lE)
            {
                AlfaGui.ShowError(tree, lE);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Same as CmSearchableTrueClassSettings but clears the searchable flag; the two handlers
        /// differ only in that argument.
        /// </summary>
        private void CmSearchableFalseClassSettings(AlfaUniEntry anEntry)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                AlfaPMDesigner.ChangePublicClassSettingsSearchable(this.ms, false);
                AlfaGui.ShowInfo(Tr.Translate(AlfaInfo.OPERATION_FINISHED_SUCCESSFULLY));
            }
            catch (Exception lE)
            {
                AlfaGui.ShowError(tree, lE);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
        #endregion
        
        /// <summary>
        /// Creates class settings either for a class picked in a dialog, when the selected node's
        /// Tag is the string "ClassSettings", or else for the class named by the selected node's
        /// text. The Tag is cast to string and compared, so it must be a non-null string here; any
        /// other Tag throws and is shown as an error.
        /// </summary>
        private void CmNewClassSettings(AlfaUniEntry anEntry)
        {
            try
            {
                if (SelectedNode == null)
                    return;
                AlfaViewManager lVm = this.VM;

                string lClassName = "";
                if (((string)SelectedNode.Tag).Equals("ClassSettings"))
                {
                    AlfaObjSelectComboDlg lDlg = new AlfaObjSelectComboDlg();
                    lDlg.Text = Tr.Translate("Select Class");
                    AlfaStrArray lClassNames = new AlfaStrArray();
                    // In design light mode only public class names are offered; otherwise all
                    // class names are.
                    if (IsDesignLightMode)
                        lClassNames = AlfaRunTimeEnv.ModelSource.GetAllPublicClassNames(true);
                    else
                        lClassNames = AlfaRunTimeEnv.ModelSource.GetAllClassNames(true);
                    lClassNames.Sort();
                    lDlg.Items = lClassNames;
                    DialogResult lResult = lDlg.ShowDialog();
                    lDlg.Dispose();
                    if (lResult != DialogResult.OK || lDlg.SelectionCount == 0)//cancel이면.
                        return;
                    lClassName = (string)lDlg.Selection[0];
                }
                else
                    lClassName = SelectedNode.Text;

                // CreateClassSettings can return null, and then the tree and the change state are
                // left untouched.
                AlfaClassSettings lCs = this.CreateClassSettings(lClassName);
                if(lCs == null)
                    return;
                BeginUpdate();
                CreateClassSettingsTree(lCs);
                classSettingsRoot.Expand();
                EndUpdate();

                // This runs after EndUpdate, once the branch has been rebuilt.
                SelectedNode.EnsureVisible();
                SetChanges(lCs);
            }
            catch (Exception lE)
            {
                AlfaGui.ShowError(tree, lE);
            }
        }

        /// <summary>
        /// Copies the class settings on the selected node into a new entry that is not default. The
        /// copy gets a unique name derived from the original's and a fresh Guid, so it does not
        /// share identity with its source. It is added and the array re-sorted before
        /// CreateClassSettingsTree builds its nodes.
        /// </summary>
        private void CmNewClassSettingsAsCopy(AlfaUniEntry anEntry)
        {
            try
            {
                AlfaViewManager lVm = this.VM;
                // Assumes the selected node's Tag is a TorlafenClassSettings; any other tag throws
                // an InvalidCastException, which is shown as an error.
                AlfaClassSettings lCs = new AlfaClassSettings((AlfaClassSettings)SelectedNode.Tag);
                lCs.Name = lVm.GetClassSettingsUniqueName(lCs.Name);
                lCs.IsDefault = false;

                lCs.Guid = AlfaGuid.New();
                // False when there is no license manager, otherwise the inverse of
                // SupportWorkspace_Design; for example, a license manager that supports workspace
                // design gives false.
                bool lIsCreator = ms.LicenseManager != null ? !ms.LicenseManager.SupportWorkspace_Design : false;
                lCs.TechInfo.ChangeTechInfoAsCreated(lIsCreator);

                // Light mode makes the copy public and visible, whatever the source had.
                if (IsDesignLightMode)
                {
                    lCs.Accessibility = AlfaAccessibility.Public;
                    lCs.Visibility = QuanoLix.Visibility.Visible;
                }
                lVm.ClassSettingsArray.Add(lCs);
                lVm.ClassSettingsArray.Sort();
                BeginUpdate();
                CreateClassSettingsTree(lCs);
                classSettingsRoot.Expand();
                EndUpdate();
                SelectedNode.EnsureVisible();
                SetChanges(lCs);
            }
            catch (Exception lE)
            {
                AlfaGui.ShowError(tree, lE);
            }
        }
        /// <summary>
        /// Copies the selected class settings for the same class or for one of its stereotypes. The
        /// dialog lists the plain class name first, then one "Class:Stereotype" entry for each
        /// stereotype, so a class with two stereotypes yields three entries.
        /// </summary>
        private void CmNewClassSettingsStereotypeAsCopy(AlfaUniEntry entry)
        {
            try
            {
                AlfaClassSettings lBaseCs = (AlfaClassSettings)SelectedNode.Tag;
                AlfaClass lClass = MS.FindClassByName(lBaseCs.ClassName);

                AlfaStrArray lStrings = new AlfaStrArray();
                lStrings.Add(lClass.Name);
                for (int i = 0; i < lClass.Stereotypes.Count; i++)
                {
                    lStrings.Add(lClass.Name + ":" + lClass.Stereotypes[i].Name);
                }
                AlfaObjectSelectDlg lDlg = new AlfaObjectSelectDlg();
                lDlg.Items = lStrings;
                lDlg.ShowDialog(tree);
                lDlg.Dispose();
                var lItems = lDlg.Selection;
                // Cancel or an empty selection ends the command before anything is created.
                if (lDlg.DialogResult != DialogResult.OK || lItems.Count == 0)
                    return;
                string lSelectedString = (string)lItems[0];
                string i_Stereotype = "";
                // The chosen text goes into ParseClassName, and its return value becomes the class
                // name. i_Stereotype starts empty and is passed by ref; if it is still empty
                // afterwards, the choice is treated as the plain class below.
                lSelectedString = AlfaClass.ParseClassName(lSelectedString, ref i_Stereotype);

                AlfaClassSettings lCs = new AlfaClassSettings(lBaseCs);
                lCs.IsDefault = false;
                lCs.ClassName = lSelectedString;
                lCs.Stereotype = i_Stereotype;
                lCs.TechInfo.ChangeTechInfoAsCreated(false);
                // The name key is the class name alone, or the class name, an underscore and the
                // stereotype. With a class Order and stereotype Urgent the base is Order_Urgent,
                // which GetClassSettingsUniqueName then makes unique.
                if (i_Stereotype == "")
                    lCs.Name = VM.GetClassSettingsUniqueName(lSelectedString);
                else
                    lCs.Name = VM.GetClassSettingsUniqueName(lSelectedString + "_" + i_Stereotype);

                // The default lookup uses the same key as the name. The copy becomes default only
                // if no default exists under that key or the existing default has a different
                // stereotype.
                AlfaClassSettings lDefaultCs = null;
                if (i_Stereotype == "")
                    lDefaultCs = VM.GetDefaultClassSettings(lSelectedString);
                else
                    lDefaultCs = VM.GetDefaultClassSettings(lSelectedString + "_" + i_Stereotype);

                if (lDefaultCs == null || lDefaultCs.Stereotype != lCs.Stereotype)
                    lCs.IsDefault = true;
                lCs.Guid = AlfaGuid.New();

                if (IsDesignLightMode)
                {
                    lCs.Accessibility = AlfaAccessibility.Public;
                    lCs.Visibility = QuanoLix.Visibility.Visible;
                }
                VM.ClassSettingsArray.Add(lCs);
                VM.ClassSettingsArray.Sort();
                BeginUpdate();
                CreateClassSettingsTree(lCs);
                classSettingsRoot.Expand();
                EndUpdate();
                SelectedNode.EnsureVisible();
                SetChanges(lCs);
            }
            catch (Exception lE)
            {
                AlfaGui.ShowError(tree, lE);
            }
        }
        #endregion

        /// <summary>
        /// Sets node images recursively. A node holding a condition definition gets its picture
        /// from ExpandUtils plus its repository image, and the walk stops there without visiting
        /// that node's children. Any other node only passes the call to each child. Called on a
        /// root, it updates every condition node that is not itself below another condition node.
        /// </summary>
        internal override void SetNodeImage(TreeNode aNode)
        {
            AlfaConditionDef lCd = aNode.Tag as AlfaConditionDef;
            if (lCd != null)
            {
                aNode.SelectedImageKey = aNode.ImageKey = ExpandUtils.GetObjectExplNodePicture(lCd);
                SetRepositoryNodeImage(aNode);
                return;
            }
            foreach (TreeNode lNode in aNode.Nodes)
            {
                SetNodeImage(lNode);
            }
        }


        #region Set to Active/Plan/Retired
        /// <summary>
        /// Sets the selected executable definition to Active, or, on the condition root, every
        /// condition that passes the filter below, then saves through VM.SaveIntoDatabase.
        /// storedSelObj is recorded before CheckAndSaveMMChanges; when that returns false, nothing
        /// is changed. Afterwards the property grid and node image are refreshed and the change
        /// tracking is saved.
        /// </summary>
        private void CmSetStateToActive(AlfaUniEntry entry)
        {
            try
            {
                storedSelObj = SelectedNode.Tag;
                if (!CheckAndSaveMMChanges())
                    return;
                AlfaExecObjectDef lObjDef = SelectedNode.Tag as AlfaExecObjectDef;
                if (lObjDef != null)
                {
                    lObjDef.State = DefStates.Active;
                    lObjDef.Changed = true;
                    VM.SaveIntoDatabase();
                }
                else
                {
                    if (SelectedNode == conditionRoot)
                    {
                        for (int i = 0; i < VM.Conditions.Count; i++)
                        {
                            // Outside light mode every condition is changed; in light mode private
                            // ones are skipped. With three conditions of which one is private,
                            // light mode updates two and normal mode updates all three.
                            if (!VM.Conditions[i].IsPrivate || !IsDesignLightMode)
                            {
                                VM.Conditions[i].State = DefStates.Active;
                                VM.Conditions[i].Changed = true;
                            }
                        }
                        VM.SaveIntoDatabase();
                    }
                }
                // These refreshes run even when the node was neither an executable definition nor
                // the condition root, in which case no state was changed and nothing was saved.
                SetPropertyGridObject(SelectedNode);
                SetNodeImage(SelectedNode);
                AlfaMMChangesTracker.SaveMMChangesTracking();
                Cursor = Cursors.Default;
            }
            catch (Exception lE)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(tree, lE);
            }
        }

        /// <summary>
        /// Same flow as CmSetStateToActive with DefStates.Plan, including the light-mode filter on
        /// private conditions.
        /// </summary>
        private void CmSetStateToPlan(AlfaUniEntry entry)
        {
            try
            {
                storedSelObj = SelectedNode.Tag;
                if (!CheckAndSaveMMChanges())
                    return;

                AlfaExecObjectDef lObjDef = SelectedNode.Tag as AlfaExecObjectDef;
                if (lObjDef != null)
                {
                    lObjDef.State = DefStates.Plan;
                    lObjDef.Changed = true;
                    VM.SaveIntoDatabase();
                }
                else
                {
                    if (SelectedNode == conditionRoot)
                    {
                        for (int i = 0; i < VM.Conditions.Count; i++)
                        {
                            if (!VM.Conditions[i].IsPrivate || !IsDesignLightMode)
                            {
                                VM.Conditions[i].State = DefStates.Plan;
                                VM.Conditions[i].Changed = true;
                            }
                        }
                        VM.SaveIntoDatabase();
                    }
                }
                SetPropertyGridObject(SelectedNode);
                SetNodeImage(SelectedNode);
                AlfaMMChangesTracker.SaveMMChangesTracking();
                Cursor = Cursors.Default;
            }
            catch (Exception lE)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(tree, lE);
            }
        }

        /// <summary>
        /// Same flow as CmSetStateToActive with DefStates.Retired, including the same filter on
        /// conditions.
        /// </summary>
        private void CmSetStateToRetired(AlfaUniEntry entry)
        {
            try
            {
                storedSelObj = SelectedNode.Tag;
                if (!CheckAndSaveMMChanges())
                    return;
                AlfaExecObjectDef lObjDef = SelectedNode.Tag as AlfaExecObjectDef;
                if (lObjDef != null)
                {
                    lObjDef.State = DefStates.Retired;
                    lObjDef.Changed = true;
                    VM.SaveIntoDatabase();
                }
                else
                {
                    if (SelectedNode == conditionRoot)
                    {
                        for (int i = 0; i < VM.Conditions.Count; i++)
                        {
                            if (!VM.Conditions[i].IsPrivate || !IsDesignLightMode)
                            {
                                VM.Conditions[i].State = DefStates.Retired;
                                VM.Conditions[i].Changed = true;
                            }
                        }
                        VM.SaveIntoDatabase();
                    }
                }
                SetPropertyGridObject(SelectedNode);
                SetNodeImage(SelectedNode);
                AlfaMMChangesTracker.SaveMMChangesTracking();
                Cursor = Cursors.Default;
            }
            catch (Exception lE)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(tree, lE);
            }
        }

        /// <summary>
        /// On the condition root the entry is always enabled. Elsewhere lState starts as Active, so
        /// a node without an executable definition leaves the entry disabled. A definition
        /// currently in Plan or Retired enables it.
        /// </summary>
        private void CeSetToActive(AlfaUniEntry entry)
        {
            if (SelectedNode == conditionRoot)
            {
                entry.Enabled = true;
                return;
            }
            DefStates lState = DefStates.Active;
            AlfaExecObjectDef lCon = SelectedNode.Tag as AlfaExecObjectDef;
            if (lCon != null)
                lState = lCon.State;
            entry.Enabled = lState != DefStates.Active;
        }

        /// <summary>
        /// Mirror of CeSetToActive for Plan: always enabled on the condition root, and elsewhere
        /// enabled only for an executable definition whose state is not Plan.
        /// </summary>
        private void CeSetToPlan(AlfaUniEntry entry)
        {
            if (SelectedNode == conditionRoot)
            {
                entry.Enabled = true;
                return;
            }
            DefStates lState = DefStates.Plan;
            AlfaExecObjectDef lCon = SelectedNode.Tag as AlfaExecObjectDef;
            if (lCon != null)
                lState = lCon.State;
            entry.Enabled = lState != DefStates.Plan;
        }

        /// <summary>
        /// Mirror of CeSetToActive for Retired: a node without an executable definition keeps the
        /// default Retired, so the entry stays disabled.
        /// </summary>
        private void CeSetToRetired(AlfaUniEntry entry)
        {
            if (SelectedNode == conditionRoot)
            {
                entry.Enabled = true;
                return;
            }
            DefStates lState = DefStates.Retired;
            AlfaExecObjectDef lCon = SelectedNode.Tag as AlfaExecObjectDef;
            if (lCon != null)
                lState = lCon.State;
            entry.Enabled = lState != DefStates.Retired;
        }
        #endregion

        /// <summary>
        /// Opens the condition-use editor as a modal dialog owned by the tree. The usage is built
        /// from the selected condition's name with Type set to "Expression", and the form is
        /// disposed when it closes.
        /// </summary>
        private void CmTestCondition(AlfaUniEntry entry)
        {
            try
            {
                // Assumes the node holds a TorlafenConditionDef; otherwise lCon is null, and the
                // NullReferenceException is shown as an error.
                AlfaConditionDef lCon = SelectedNode.Tag as AlfaConditionDef;
                AlfaExecObjectUsage lExecObjectUsage = new AlfaExecObjectUsage();
                lExecObjectUsage.Name = lCon.Name;
                lExecObjectUsage.Type = "Expression";

                AlfaConditionUseEditor lForm = new AlfaConditionUseEditor(MS, lExecObjectUsage);
                lForm.ShowDialog(tree);
                lForm.Dispose();
            }
            catch (Exception lE)
            {
                AlfaGui.ShowError(tree, lE);
            }
        }

        /// <summary>
        /// Picks the object whose usage is shown, checking in this order: the Tag itself when it
        /// implements IDefAttributes, the class settings two levels up for a content repository
        /// entry, or the view definition found for an AlfaViewEntry node. When none yields an
        /// object, nothing is shown.
        /// </summary>
        protected void CmShowObjectUsage(AlfaUniEntry entry)
        {
            try
            {
                IDefAttributes i_Obj = null;
                if (SelectedNode.Tag is IDefAttributes)
                    i_Obj = (IDefAttributes)SelectedNode.Tag;
                else if (IsContentRepositoryEntry(SelectedNode))
                    i_Obj = SelectedNode.Parent.Parent.Tag as AlfaClassSettings;
                else if (SelectedNode.Tag is AlfaViewEntry)
                    i_Obj = GetViewDefFromNode(SelectedNode);

                if (i_Obj != null)
                {
                    // ShowObjectsUsage takes a list, so the single object is wrapped in one.
                    List<QuanoLix.IDefAttributes> lDefAttributeList = new List<QuanoLix.IDefAttributes>();
                    lDefAttributeList.Add(i_Obj);
                    tree.ShowObjectsUsage(lDefAttributeList);
                }
            }
            catch (Exception lE)
            {
                AlfaGui.ShowError(tree, lE);
            }
        }

        #region View Scheme     
        /// <summary>
        /// Adds a new view scheme with a unique name built from the "ViewScheme_" prefix and
        /// appends its node under viewSchemeRoot. Unlike the copy command, this does not sort
        /// ViewSchemes.
        /// </summary>
        private void CmNewViewScheme(AlfaUniEntry anEntry)
        {
            try
            {
                AlfaViewScheme lVs = new AlfaViewScheme();
                lVs.Name = VM.GetViewSchemeUniqueName("ViewScheme_");

                lVs.TechInfo.ChangeTechInfoAsCreated(false);
                VM.ViewSchemes.Add(lVs);
                SetChanges(lVs);
                if (IsDesignLightMode)
                {
                    lVs.Accessibility = AlfaAccessibility.Public;
                    lVs.Visibility = QuanoLix.Visibility.Visible;
                }
                BeginUpdate();
                CreateViewSchemeNode(viewSchemeRoot, lVs, lVs);
                EndUpdate();
            }
            catch (Exception lE)
            {
                AlfaGui.ShowError(tree, lE);
            }
        }
        #endregion

        #region Selector
        /// <summary>
        /// Adds a new selector with a unique "Selector_" name and a fresh Guid, then appends its
        /// node under selectorRoot. Light mode makes it public and visible after SetChanges has
        /// already been called.
        /// </summary>
        private void CmNewSelector(AlfaUniEntry anEntry)
        {
            try
            {
                AlfaSelectorDef lSelector = new AlfaSelectorDef();
                lSelector.Name = VM.GetSelectorUniqueName("Selector_");
                lSelector.Guid = AlfaGuid.New();

                lSelector.TechInfo.ChangeTechInfoAsCreated(false);
                VM.Selectors.Add(lSelector);
                SetChanges(lSelector);
                if (IsDesignLightMode)
                {
                    lSelector.Accessibility = AlfaAccessibility.Public;
                    lSelector.Visibility = QuanoLix.Visibility.Visible;
                }
                BeginUpdate();
                CreateSelectorNode(selectorRoot, lSelector, lSelector);
                EndUpdate();
            }
            catch (Exception lE)
            {
                AlfaGui.ShowError(tree, lE);
            }
        }

        /// <summary>
        /// Adds one class entry to the selector on the selected node and builds its internal search
        /// view: a collapsible top panel with a clearable "Search for" edit and a submit button,
        /// above a DataSet presentation that fills the rest. Assumes the selected node's Tag is a
        /// TorlafenSelectorDef; any other tag makes the cast throw, and nothing here catches it.
        /// </summary>
        private void CmNewSelectorClassEntry(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
                return;

            TreeNode lParent = SelectedNode;

            AlfaSelectorDef lSelector = (AlfaSelectorDef)lParent.Tag;

            AlfaObjSelectComboDlg lDlg = new AlfaObjSelectComboDlg();
            lDlg.Text = Tr.Translate("Select Class");
            // The second argument is the inverse of ms.ExpandManager.IsDeveloper. The list is then
            // reduced with Difference against the class names of the selector's existing entries,
            // and sorted.
            AlfaStrArray lClassNames = AlfaRunTimeEnv.ModelSource.GetAllClassNames(true, !ms.ExpandManager.IsDeveloper);
            AlfaStrArray lSelectedClassNames = lSelector.ClassEntries.GetClassNames();

            lClassNames = lClassNames.Difference(lSelectedClassNames);
            lClassNames.Sort();
            lDlg.Items = lClassNames;
            DialogResult lResult = lDlg.ShowDialog();
            lDlg.Dispose();
            if (lResult != DialogResult.OK || lDlg.SelectionCount == 0)//cancel이면.
                return;

            string lClassName = (string)lDlg.Selection[0];

            // The chosen class is both the entry's name and its only selectable class.
            AlfaSelectorClassEntry lClassEntry = new AlfaSelectorClassEntry(lClassName);
            lClassEntry.SelectableClasses.Add(lClassName);
            lSelector.ClassEntries.Add(lClassEntry);
            // SetChanges is called on the selector, not on the entry, right after the entry is
            // added.
            SetChanges(lSelector);
            lClassEntry.ViewDef = new AlfaViewDef();
            lClassEntry.ViewDef.Accessibility = AlfaAccessibility.Public;
            lClassEntry.ViewDef.Visibility = QuanoLix.Visibility.Visible;
            lClassEntry.ViewDef.Type = AlfaViewDef.Types.Internal;
            lClassEntry.ViewDef.DesignType = AlfaViewDef.DesignTypes.Undefined;
            lClassEntry.ViewDef.Name = QuanoLix.AlfaGuid.New();   //설계자의 사용을 막기 위하여 이름을 유니크하게 한다.
            lClassEntry.ViewDef.OwnerTag = lSelector;
            lClassEntry.ViewDef.SaveContext = true;
            // These two values name the handler class for this view, and OnEnterView below is
            // mapped to a method of the same name.
            lClassEntry.ViewDef.AssemblyName = "ITPlan";
            lClassEntry.ViewDef.AssemblyClass = "ITPlanSolution.CustomSelector_ViewHandler";
            //정의된 이벤트를 핸들러 메소드에 연결
            lClassEntry.ViewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

            if (!ms.ExpandManager.IsDeveloper)
            {
                lClassEntry.ViewDef.Accessibility = AlfaAccessibility.Public;
                lClassEntry.ViewDef.Visibility = QuanoLix.Visibility.Visible;
            }

            // Layout: a 60-high panel docked at the top holds the search edit at left 0 and 200
            // wide, and the submit button at left 210, leaving a 10-wide gap. Both sit at top 18
            // and are 20 high.
            AlfaControlDef lCd = new AlfaControlDef();
            lCd.Name = "Panel1";
            lCd.Type = "Panel";
            lCd.TabIndex = 0;
            lCd.Height = 60;
            lCd.Dock = "Top";
            lCd.Collapsable = true;
            lCd.HasClearButton = true;
            lClassEntry.ViewDef.Controls.Add(lCd);

            AlfaControlDef lCd1 = new AlfaControlDef();
            lCd1.Name = "@aName";
            lCd1.Type = "Edit";
            lCd1.TabIndex = 0;
            lCd1.AllowClearValue = true;
            lCd1.Caption = "Search for";
            lCd1.Height = 20;
            lCd1.Width = 200;
            lCd1.Left = 0;
            lCd1.Top = 18;
            lCd1.ValueType = AlfaValueType.String;
            lCd.Controls.Add(lCd1);

            AlfaControlDef lCd4 = new AlfaControlDef();
            lCd4.Name = "btnSubmit";
            lCd4.Type = "Button";
            // The button is marked both Submit and DefaultButton, and the dataset below sets
            // RefreshOnSubmit, which pairs the search button with the presentation.
            lCd4.Submit = true;
            lCd4.Caption = "Update";
            lCd4.TabIndex = 1;
            lCd4.Height = 20;
            lCd4.Width = 80;
            lCd4.Left = 210;
            lCd4.Top = 18;
            lCd4.DefaultButton = true;
            lCd.Controls.Add(lCd4);

            // lCd is reused for the second top-level control only after the panel has been added
            // to the view, so the panel's definition stays as built.
            lCd = new AlfaControlDef();
            lCd.Name = "dsSimple1";
            lCd.Type = "Presentation";
            lCd.SubType = "DataSet";
            lCd.Dock = "Fill";
            lCd.TabIndex = 1;
            lCd.RefreshOnSubmit = true;
            // OnGetCustomSqlDataSet is mapped to OnGetPresentationData, and the other two events
            // to methods of the same name. The dataset's query starts empty.
            lCd.Methods.Add(new AlfaMethod("OnGetCustomSqlDataSet", "OnGetPresentationData"));
            lCd.Methods.Add(new AlfaMethod("OnBeforeNavigate", "OnBeforeNavigate"));
            lCd.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
            lCd.XmlDef = "<DataSetDef Query=\"\" />";
            lClassEntry.ViewDef.Controls.Add(lCd);

            BeginUpdate();
            CreateSelectorClassEntryNode(lParent, lClassEntry, lClassEntry);
            EndUpdate();

            // Opens the designer through CmEditSelectorEntryView, which reads SelectedNode as it
            // stands at this point.
            CmEditSelectorEntryView(anEntry);
        }

        /// <summary>
        /// For a selector class entry node with children, the first child's Tag is taken as the
        /// view definition. Otherwise the node's own Tag is used if it is a view definition, and
        /// anything else returns without opening.
        /// </summary>
        private void CmEditSelectorEntryView(AlfaUniEntry anEntry)
        {
            AlfaViewDef lViewDef = null;
            if (SelectedNode.Tag is AlfaSelectorClassEntry && SelectedNode.Nodes.Count > 0)
            {
                lViewDef = (AlfaViewDef)SelectedNode.Nodes[0].Tag;
            }
            else
            {
                if (SelectedNode.Tag is AlfaViewDef)
                    lViewDef = (AlfaViewDef)SelectedNode.Tag;
            }

            if (lViewDef == null)
                return;
            OpenViewDesigner(lViewDef);
        }
        #endregion

        /// <summary>
        /// Copies the selected view scheme with a unique name derived from the original's and sets
        /// created info as the class settings copy does. It then adds and sorts ViewSchemes and
        /// rebuilds the branch; here SetChanges comes last.
        /// </summary>
        private void CmNewViewSchemeAsCopy(AlfaUniEntry anEntry)
        {
            try
            {
                AlfaViewManager lVm = this.VM;

                AlfaViewScheme lVS = new AlfaViewScheme((AlfaViewScheme)SelectedNode.Tag);
                lVS.Name = lVm.GetViewSchemeUniqueName(lVS.Name);

                bool lIsCreator = ms.LicenseManager != null ? !ms.LicenseManager.SupportWorkspace_Design : false;
                lVS.TechInfo.ChangeTechInfoAsCreated(lIsCreator);

                if (IsDesignLightMode)
                {
                    lVS.Accessibility = AlfaAccessibility.Public;
                    lVS.Visibility = QuanoLix.Visibility.Visible;
                }
                lVm.ViewSchemes.Add(lVS);
                lVm.ViewSchemes.Sort();
                BeginUpdate();
                CreateViewSchemesTree(lVS);
                viewSchemeRoot.Expand();
                EndUpdate();
                SetChanges(lVS);
            }
            catch (Exception lE)
            {
                AlfaGui.ShowError(tree, lE);
            }
        }

        /// <summary>
        /// Adds a presentation object in one of two places. Inside a view node, a name of PO_ plus
        /// a Guid is added to that view's PresentationObjects, and only that node is rescanned and
        /// expanded. Elsewhere a shared presentation with a unique name from "Presentation" and its
        /// own Guid is added to VM.Presentations, which is sorted and rescanned.
        /// </summary>
        private void CmNewPresentationObject(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null)
                return;

            AlfaViewDef lView;
            if (GetViewNode(SelectedNode) != null)
            {
                lView = GetViewDefFromNode(SelectedNode);
                AlfaPresentationDef lPd = new AlfaPresentationDef();
                lPd.Name = "PO_" + AlfaGuid.New();
                lView.PresentationObjects.Add(lPd);
                SetChanges(lView);
                RescanViewNode(SelectedNode, lPd);
                SelectedNode.Expand();
            }
            else
            {
                AlfaViewManager lVm = this.VM;
                AlfaPresentationDef lPd = new AlfaPresentationDef();
                lPd.Name = lVm.GetPresentationUniqueName("Presentation");
                lPd.Guid = AlfaGuid.New();
                // When the selected node's Tag is the string "PresentationGroup", the node's text
                // becomes the group; otherwise Group is left unset.
                if (SelectedNode.Tag is string && (string)SelectedNode.Tag == "PresentationGroup")
                {
                    lPd.Group = SelectedNode.Text;
                }
                lVm.Presentations.Add(lPd);
                lVm.Presentations.Sort();
                RescanPresentationObjects(lPd);
                SetChanges(lPd);
            }
        }
    }
}
