/*
 * Context-menu handlers for a design tree that create new model items (widgets, conditions,
 * actions, presentation items and menu buttons, XML objects, object views with their cockpits, and
 * profile sections, groups and properties). Most handlers follow one path: read the selected tree
 * node, build the item, give it a unique name, mark its tech info as created, add it to the owning
 * collection (sorting it where the collection is sorted), rebuild or create the tree node, and
 * call SetChanges on the owning definition so the edit is tracked. In design light mode new items
 * are made private. Presentation and menu handlers record the change on the enclosing view
 * definition when one exists, otherwise on the presentation definition.
 */
using System;
using System.Data.Common;
using System.Dynamic;
using System.Reflection;
using System.Windows.Forms;

using DevExpress.Utils;

using BellaTra;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using AlfaCore.Widget;
using QuanoLix.Widgets;
using PrideRen;

using static ZendeLin.ZendeLinRunTimeEnv;

namespace AlfaDesign
{
  public partial class PresentationModelTreeManager : DesignTreeManager
  {
    #region Widgets
    /// <summary>
    /// Creates a view-type widget together with a private AlfaViewDef of type Widget that shares
    /// its name; the two point at each other through ViewDef and OwnerTag, and the tree rescan and
    /// change tracking receive the view definition rather than the widget.
    /// </summary>
    private void CmNewBriritorWidget(AlfaUniEntry anEntry)
    {
      // Without a selected node nothing is created.
      if (SelectedNode == null) return;

      AlfaWidget lItem = new AlfaWidget();
      lItem.Type = AlfaWidget.Types.View;
      // Outside design light mode the widget keeps the accessibility its constructor gives it.
      if (this.IsDesignLightMode) lItem.Accessibility = AlfaAccessibility.Private;

      lItem.Name = ms.ViewManager.GetWidgetUniqueName("Widget");

      lItem.TechInfo.ChangeTechInfoAsCreated();

      AlfaViewManager lViewManager = this.VM;

      AlfaViewDef lViewDef = new AlfaViewDef();
      lViewDef.Type = AlfaViewDef.Types.Widget;
      lViewDef.Name = lItem.Name;
      lViewDef.Accessibility = AlfaAccessibility.Private;
      // The back-reference lets code holding only the view definition reach its widget, while
      // lItem.ViewDef gives the opposite direction.
      lViewDef.OwnerTag = lItem;
      lItem.ViewDef = lViewDef;
      lViewDef.TechInfo.ChangeTechInfoAsCreated(false);
      lViewManager.Widgets.Add(lItem);
      // Sorting right after the add puts the new widget at its ordered place in the collection
      // instead of leaving it at the end.
      lViewManager.Widgets.Sort();

      RescanWidgets(lViewDef);
      SetChanges(lViewDef);
    }

    /// <summary>
    /// Creates a card-type widget, which gets no view definition, so the widget itself is passed to
    /// the rescan and to SetChanges.
    /// </summary>
    private void CmNewAdaptiveCardWidget(AlfaUniEntry anEntry)
    {
      if (SelectedNode == null) return;

      AlfaWidget lItem = new AlfaWidget();
      lItem.Type = AlfaWidget.Types.Card;
      if (this.IsDesignLightMode) lItem.Accessibility = AlfaAccessibility.Private;

      lItem.Name = ms.ViewManager.GetWidgetUniqueName("Widget");

      lItem.TechInfo.ChangeTechInfoAsCreated();

      ms.ViewManager.Widgets.Add(lItem);
      ms.ViewManager.Widgets.Sort();

      RescanWidgets(lItem);
      SetChanges(lItem);
    }

    /// <summary>
    /// Refreshes the card variables of the selected widget before rebuilding the widget nodes, so
    /// the rebuilt tree reflects the rescanned variables; a tag that is not an AlfaWidget reaches
    /// both calls as null through the as cast.
    /// </summary>
    private void CmRescanWidgetItems(AlfaUniEntry anEntry)
    {
      AlfaWidget lWidget = this.SelectedNode.Tag as AlfaWidget;
      AlfaWidgetManager.RescanCardVariables(lWidget);
      RescanWidgets(lWidget);
      SetChanges(lWidget);
    }
    #endregion

    #region Conditions
    /// <summary>
    /// Adds a condition named uniquely from the prefix "Condition", sorts the condition list and
    /// rebuilds the condition nodes around the new item.
    /// </summary>
    private void CmNewCondition(AlfaUniEntry entry)
    {
      if (SelectedNode == null) return;

      TreeNode lNode = SelectedNode;
      AlfaViewManager lViewManager = this.VM;

      AlfaConditionDef lItem = new AlfaConditionDef();
      lItem.Name = lViewManager.Conditions.GetUniqueName("Condition");
      if (this.IsDesignLightMode) lItem.Accessibility = AlfaAccessibility.Private;

      lItem.TechInfo.ChangeTechInfoAsCreated(false);
      // A group node carries the string tag "ConditionGroup", and its text becomes the group of
      // the new condition. A non-string tag leaves the group unset.
      if ((lNode.Tag as string) == "ConditionGroup")
      {
        lItem.Group = lNode.Text;
      }

      lViewManager.Conditions.Add(lItem);
      lViewManager.Conditions.Sort();

      RescanConditions(lItem);
      SetChanges(lItem);
    }
    #endregion

    #region Actions
    /// <summary>
    /// Same flow as conditions, with the prefix "Action"; a node tagged with the string
    /// "ActionGroup" hands its text to the new action as its group.
    /// </summary>
    private void CmNewAction(AlfaUniEntry entry)
    {
      if (SelectedNode == null) return;

      TreeNode lNode = SelectedNode;
      AlfaViewManager lViewManager = this.VM;

      AlfaActionDef lItem = new AlfaActionDef();
      lItem.Name = lViewManager.Actions.GetUniqueName("Action");
      if (this.IsDesignLightMode) lItem.Accessibility = AlfaAccessibility.Private;

      lItem.TechInfo.ChangeTechInfoAsCreated(false);
      if ((lNode.Tag as string) == "ActionGroup")
      {
        lItem.Group = lNode.Text;
      }

      lViewManager.Actions.Add(lItem);
      lViewManager.Actions.Sort();

      RescanActions(lItem);
      SetChanges(lItem);
    }
    #endregion

    #region Presentation
    /// <summary>
    /// Asks for a class and adds one presentation item for it to the presentation definition held
    /// in the selected node's tag; a tag of any other type makes the cast throw.
    /// </summary>
    private void CmNewPresentationItem(AlfaUniEntry anEntry)
    {
      if (SelectedNode == null) return;

      TreeNode lNode = SelectedNode;
      AlfaModelSource lModelSource = AlfaRunTimeEnv.ModelSource;
      AlfaPresentationDef lPresentationDef = (AlfaPresentationDef)lNode.Tag;

      AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
      dlg.Text = Tr.Translate("Select Class");

      // Class names are sorted so the dialog lists them alphabetically.
      AlfaStrArray classes = lModelSource.GetAllClassNames();
      classes.Sort();

      dlg.Items = classes;

      DialogResult dlgRes = dlg.ShowDialog();
      dlg.Dispose();
      // A cancelled dialog or an empty selection leaves the presentation unchanged.
      if (dlgRes != DialogResult.OK || dlg.SelectionCount == 0)
      {
        return;
      }

      string lClassName = (string)dlg.Selection[0];

      // Items are looked up by name, which is the class name, so each class can have at most one
      // presentation item; a second request shows an error and adds nothing.
      if (lPresentationDef.Items.FindByName(lClassName) != null)
      {
        AlfaGui.ShowError("The presentation item already exists for the selected object class.");
        return;
      }

      AlfaPresentationItemDef lItemDef = new AlfaPresentationItemDef(lClassName);
      lPresentationDef.Items.Add(lItemDef);

      // When the node lies under a view, the change is recorded on that view's definition,
      // otherwise on the presentation definition itself.
      TreeNode lNodeView = GetViewNode(lNode);
      if (lNodeView != null)
      {
        AlfaViewDef lItemViewDef = GetViewDefFromNode(lNodeView);
        SetChanges(lItemViewDef);
      }
      else
        SetChanges(lPresentationDef);

      this.RescanPresentationObjectNode(lNode, lItemDef);
    }

    private void CmNewPresentationButton(AlfaUniEntry anEntry)
    {
      if (SelectedNode == null) return;

      TreeNode lNode = SelectedNode;
      AlfaPresentationDef lPresentationDef = (AlfaPresentationDef)lNode.Tag;

      AlfaButton lButton = new AlfaButton();
      // The name comes from the current button count plus one, for example three existing buttons
      // give "MenuItem4", and the caption starts out equal to the name.
      lButton.Name = "MenuItem" + (lPresentationDef.Buttons.Count + 1).ToString();
      lButton.Caption = lButton.Name;
      lPresentationDef.Buttons.Add(lButton);

      TreeNode lNodeView = GetViewNode(lNode);
      if (lNodeView != null)
      {
        AlfaViewDef lItemViewDef = GetViewDefFromNode(lNodeView);
        SetChanges(lItemViewDef);
      }
      else
        SetChanges(lPresentationDef);

      this.RescanPresentationObjectNode(lNode, lButton);
    }

    /// <summary>
    /// Adds a child menu item under the button in the selected node; the child takes the parent's
    /// ClassName and its name counts the parent's menu items, so a parent with two items yields
    /// "MenuItem3".
    /// </summary>
    private void CmNewSubMenuItem(AlfaUniEntry anEntry)
    {
      if (SelectedNode == null) return;

      TreeNode lNode = SelectedNode;
      AlfaButton lParentButton = (AlfaButton)lNode.Tag;

      AlfaButton lButton = new AlfaButton(lParentButton.ClassName);
      lButton.Name = "MenuItem" + (lParentButton.MenuItems.Count + 1).ToString();
      lButton.Caption = lButton.Name;

      // CreateChildButton returns the button that is actually kept, so the local is replaced with
      // its result before the node is built.
      lButton = lParentButton.CreateChildButton(lButton);

      // The first branch handles buttons inside a presentation object, the second buttons inside a
      // content area; if neither ancestor is found the child exists on the parent button but no
      // node is created and no change is recorded.
      TreeNode lNodePres = this.GetPresentationObjectNode(lNode);
      if (lNodePres != null)
      {
        AlfaPresentationDef lPresentationDef = (AlfaPresentationDef)lNodePres.Tag;

        TreeNode lNodeView = GetViewNode(lNode);
        if (lNodeView != null)
        {
          AlfaViewDef lItemViewDef = GetViewDefFromNode(lNodeView);
          SetChanges(lItemViewDef);
        }
        else
          SetChanges(lPresentationDef);

        CreateButtonNode(lNode, lButton, lButton);
        return;
      }

      lNodePres = this.GetContentAreaNode(lNode);
      if (lNodePres != null)
      {
        AlfaObjectViewDef lViewDef = (AlfaObjectViewDef)lNodePres.Tag;
        // In a content area the change is always recorded on the object view definition that owns
        // the area.
        SetChanges(lViewDef);

        CreateButtonNode(lNode, lButton, lButton);
        return;
      }
    }

    /// <summary>
    /// Adds a separator entry: a child button with transaction off, no operation and the caption
    /// "-", named "Sep" plus the parent's item count plus one, so a parent with two items yields
    /// "Sep3".
    /// </summary>
    private void CmNewMenuSeparator(AlfaUniEntry anEntry)
    {
      if (SelectedNode == null) return;

      TreeNode lNode = SelectedNode;
      AlfaButton lParentButton = (AlfaButton)lNode.Tag;

      AlfaButton lButton = new AlfaButton();
      lButton.Transaction = false;
      lButton.Operation = ButtonOperation.None;
      lButton.Name = "Sep" + (lParentButton.MenuItems.Count + 1).ToString();
      lButton.Caption = "-";

      lButton = lParentButton.CreateChildButton(lButton);

      TreeNode lNodePres = this.GetPresentationObjectNode(lNode);
      if (lNodePres != null)
      {
        AlfaPresentationDef lPresentationDef = (AlfaPresentationDef)lNodePres.Tag;

        TreeNode lNodeView = GetViewNode(lNode);
        if (lNodeView != null)
        {
          AlfaViewDef lItemViewDef = GetViewDefFromNode(lNodeView);
          SetChanges(lItemViewDef);
        }
        else
          SetChanges(lPresentationDef);

        // Unlike a sub-menu item, which passes the new button, the separator passes the parent
        // button as the third argument.
        CreateButtonNode(lNode, lButton, lParentButton);
        return;
      }

      lNodePres = this.GetContentAreaNode(lNode);
      if (lNodePres != null)
      {
        AlfaObjectViewDef lViewDef = (AlfaObjectViewDef)lNodePres.Tag;
        SetChanges(lViewDef);

        CreateButtonNode(lNode, lButton, lParentButton);
        return;
      }
    }
    #endregion

    #region XmlObject
    /// <summary>
    /// Duplicates the selected XML object with a unique name based on the source name; a missing
    /// selection or a tag that is not an AlfaXmlObject throws inside the try and is shown as an
    /// error against the tree.
    /// </summary>
    private void CmNewXMLObjectAsCopy(AlfaUniEntry entry)
    {
      try
      {
        AlfaViewManager lViewManager = this.VM;

        AlfaXmlObject lItem = new AlfaXmlObject((AlfaXmlObject)SelectedNode.Tag);
        lItem.Name = lViewManager.GetXmlObjectUniqueName(lItem.Name);
        lItem.TechInfo.ChangeTechInfoAsCreated();
        if (this.IsDesignLightMode)
        {
          lItem.Accessibility = AlfaAccessibility.Private;
          // In design light mode the copy is made private and visible, whatever the source had.
          lItem.Visibility = Visibility.Visible;
        }

        lViewManager.XmlObjects.Add(lItem);
        lViewManager.XmlObjects.Sort();

        // BeginUpdate and EndUpdate bracket the rescan and the expand so the tree redraws once.
        this.BeginUpdate();
        this.RescanXmlObjects(lItem);
        this.xmlObjectRoot.Expand();
        this.EndUpdate();

        SetChanges(lItem);
      }
      catch (Exception lEx)
      {
        AlfaGui.ShowError(tree, lEx);
      }
    }

    /// <summary>
    /// Creates an XML object whose group depends on the selected node: the node text for an
    /// "XmlObjectGroup" string tag, "SolutionManagers" for a solution manager definition, none
    /// otherwise.
    /// </summary>
    private void CmNewXmlObject(AlfaUniEntry anEntry)
    {
      if (SelectedNode == null) return;

      AlfaViewManager lViewManager = this.VM;

      AlfaXmlObject lItem = new AlfaXmlObject();
      if (this.IsDesignLightMode)
      {
        lItem.Accessibility = AlfaAccessibility.Private;
        lItem.Visibility = Visibility.Visible;
      }
      // This default name is kept unless the solution manager branch replaces it below.
      lItem.Name = lViewManager.GetXmlObjectUniqueName("XmlObject");

      if ((SelectedNode.Tag is string) && ((string)SelectedNode.Tag == "XmlObjectGroup"))
      {
        lItem.Group = SelectedNode.Text;
      }
      else if (SelectedNode.Tag is AlfaSolutionManagerDef)
      {

        // For a solution manager, its assembly class is loaded to pick a name and to fetch a
        // default XML definition from a method found under either of two names.
        lItem.Group = "SolutionManagers";

        try
        {
          AlfaSolutionManagerDef lDef = (AlfaSolutionManagerDef)SelectedNode.Tag;
          AlfaScriptCodeHandler lHandler = new AlfaScriptCodeHandler();
          lHandler.AssemblyName = lDef.AssemblyName;
          lHandler.AssemblyClass = lDef.AssemblyClass;
          lHandler.LoadMethods();
          lHandler.InitCodeExecutor(MS.AssemblyManager);
          if(lHandler.CodeExecutor != null && lHandler.CodeExecutor.AssemblyClass != null)
          {
            // The executor's class name is preferred; if the executor or its class is null, the
            // definition's own name is used, both made unique.
            lItem.Name = lViewManager.GetXmlObjectUniqueName(lHandler.CodeExecutor.AssemblyClass.Name);
          }
          else
          {
            lItem.Name = lViewManager.GetXmlObjectUniqueName(lDef.Name);
          }
          AlfaMethod lMethod = lHandler.FindMethod("GetDefaultXmlDef", "OnGetDefaultXmlDef");
          if (lMethod != null)
          {
            // The method runs with no arguments in the current context, and its result is cast to
            // string to become the XML definition.
            lItem.XmlDef = (string)lHandler.Execute(MS.Context, lMethod.MethodInfo, new object[] { }, typeof(string));
          }
        }
        catch (Exception lEx)
        {
          // Load or execution failures are only written to the debug log, so the object is still
          // created with the name it has by then.
          LogHelper.WriteDebug(QuanoLix.LogSubjects.Exception, lEx.Message, lEx);
        }
        // Only in the solution manager branch is a null XML definition turned into an empty
        // string.
        if (lItem.XmlDef == null) lItem.XmlDef = "";
      }

      lViewManager.XmlObjects.Add(lItem);
      lViewManager.XmlObjects.Sort();

      this.RescanXmlObjects(lItem);
      SetChanges(lItem);
    }
    #endregion

    #region Content Area - Object Views
    /// <summary>
    /// Lets the user pick a class for a new class-based object view; in design mode every class is
    /// offered, otherwise only classes whose visibility is Visible.
    /// </summary>
    private void CmNewContentArea_ClassBased(AlfaUniEntry anEntry)
    {
      string lClassName = "";

      AlfaObjSelectComboDlg dlgClass = new AlfaObjSelectComboDlg();
      dlgClass.Text = Tr.Translate("Select Class");
      AlfaStrArray classes = new AlfaStrArray();
      foreach (AlfaClass lClass in this.MS.Classes)
      {
        if (this.IsDesignMode || lClass.Visibility == Visibility.Visible)
        {
          classes.Add(lClass.Name);
        }
      }
      classes.Sort();
      dlgClass.Items = classes;
      DialogResult lRes = dlgClass.ShowDialog();
      dlgClass.Dispose();
      if (lRes != DialogResult.OK || dlgClass.SelectionCount == 0) return;
      lClassName = (string)dlgClass.Selection[0];

      // A blank or whitespace selection creates nothing.
      if (!string.IsNullOrWhiteSpace(lClassName))
        NewObjectView(lClassName);
    }

    private void CmNewContentArea_NonClassBased(AlfaUniEntry anEntry)
    {
      // An empty class name creates an object view that is not tied to any class.
      NewObjectView("");
    }

    /// <summary>
    /// Builds the object view, adds a content area node for it under the selected node, selects
    /// that node and records the change.
    /// </summary>
    private void NewObjectView(string aClassName = "")
    {
      if (SelectedNode == null) return;

      AlfaViewManager lViewManager = this.VM;


      string lParentName = "";
      // When the selected node is an "ObjectViewGroup" group node, its text becomes the parent
      // name given to the new view.
      if ((SelectedNode.Tag is string) && ((string)SelectedNode.Tag == "ObjectViewGroup"))
      {
        lParentName = SelectedNode.Text;
      }

      AlfaObjectViewDef lObjVw = this.CreateObjectView(aClassName, lParentName);
      TreeNode lNode = this.CreateContentAreaNode(SelectedNode, lObjVw, lObjVw);
      SelectedNode = lNode;
      SetChanges(lObjVw);
    }

    /// <summary>
    /// Copies the selected object view as a private, visible view with a unique name, and gives
    /// each referenced workspace its own private copy so the two views do not share one.
    /// </summary>
    private void CmNewObjectViewAsCopy(AlfaUniEntry anEntry)
    {
      try
      {
        AlfaViewManager lViewManager = this.VM;

        AlfaObjectViewDef lItem = new AlfaObjectViewDef((AlfaObjectViewDef)SelectedNode.Tag);
        lItem.Accessibility = AlfaAccessibility.Private;
        lItem.Visibility = Visibility.Visible;
        lItem.Name = lViewManager.GetObjectViewUniqueName(lItem.Name);
        // The value passed on is true only when a license manager exists and does not support
        // workspace design; with no license manager it is false.
        bool lCreateAsUndo = ms.LicenseManager != null ? !ms.LicenseManager.SupportWorkspace_Design : false;
        lItem.TechInfo.ChangeTechInfoAsCreated(lCreateAsUndo);
        lViewManager.ObjectViews.Add(lItem);

        //Workspaces must be handled off as they are stored in the project or model
        for (int xViwEntryId = lItem.Entries.Count - 1; xViwEntryId >= 0; xViwEntryId -= 1)
        {
          // The loop runs from the last entry down so that RemoveAt below cannot shift entries not
          // yet visited; every entry is made private.
          lItem.Entries[xViwEntryId].Accessibility = AlfaAccessibility.Private;
          if (lItem.Entries[xViwEntryId].Type == AlfaViewEntry.Types.Workspace)
          {
            // A workspace entry whose workspace definition cannot be found is dropped from the
            // copy.
            AlfaWorkSpaceDef lWSDef = lViewManager.GetWorkSpaceDef(lItem.Entries[xViwEntryId].Name);
            if (lWSDef == null)
            {
              lItem.Entries.RemoveAt(xViwEntryId);
              continue;
            }

            AlfaWorkSpaceDef lCopyWSDef = new AlfaWorkSpaceDef(lWSDef);
            lCopyWSDef.TechInfo.ChangeTechInfoAsCreated();
            lCopyWSDef.Name = lCopyWSDef.Name;
            // The copied workspace gets a unique name, and the entry is renamed to it below so the
            // new view points at the copy instead of the source workspace.
            lCopyWSDef.Name = lViewManager.GetWorkSpaceUniqueName(lCopyWSDef.Name);
            lCopyWSDef.Accessibility = AlfaAccessibility.Private;
            lCopyWSDef.Visibility = Visibility.Visible;

            for (int i = 0; i < lCopyWSDef.Entries.Count; i++)
            {
              lCopyWSDef.Entries[i].Accessibility = AlfaAccessibility.Private;
            }
            lViewManager.WorkSpaces.Add(lCopyWSDef);
            lItem.Entries[xViwEntryId].Name = lCopyWSDef.Name;
          }
        }
        // Every control in each cockpit's view definition is set private and visible; cockpits
        // without a view definition are skipped.
        for (int lCckpId = 0; lCckpId < lItem.Cockpits.Count; ++lCckpId)
        {
          if (lItem.Cockpits[lCckpId].ViewDef != null)
          {
            AlfaControlDefArray lAllControls = lItem.Cockpits[lCckpId].ViewDef.GetAllControls();
            for (int i = 0; i < lAllControls.Count; i++)
            {
              lAllControls[i].Accessibility = AlfaAccessibility.Private;
              lAllControls[i].Visibility = Visibility.Visible;
            }
          }
        }
        this.BeginUpdate();
        this.RescanObjectViews(lItem);
        this._contentAreaRoot.Expand();
        this.EndUpdate();
        // Brings the node that is still selected back into view after the content area root
        // expands.
        SelectedNode.EnsureVisible();

        SetChanges(lItem);
      }
      catch (Exception lEx)
      {
        AlfaGui.ShowError(tree, lEx);
      }
    }

    /// <summary>
    /// Adds a cockpit to the object view in the selected node: unique cockpit name, the view's
    /// class, the view's name as owner, and a default view definition built from the view's
    /// accessibility and the solution option for GUI scheme style.
    /// </summary>
    private void CmNewObjectCockpit(AlfaUniEntry anEntry)
    {
      try
      {
        if (SelectedNode == null) return;

        AlfaViewManager lViewManager = this.VM;

        AlfaObjectViewDef lObjVw = (AlfaObjectViewDef)SelectedNode.Tag;

        AlfaObjectCockpitDef lCockpit = new AlfaObjectCockpitDef();
        lCockpit.Name = lObjVw.GetUniqueCockpitName();
        lCockpit.ClassName = lObjVw.ClassName;
        lObjVw.Cockpits.Add(lCockpit);
        lCockpit.ObjectView = lObjVw.Name;
        SolutionOptions lSolOptions = SolutionOptionsManager.GetOptions(ms.Context);
        lCockpit.ViewDef = lCockpit.CreateDefaultViewDef(lObjVw.Accessibility, lSolOptions.UseGUISchemeStyleForNewCockpits);
        // Cockpit and view definition are linked in both directions, and the cockpit also records
        // the object view as its owner.
        lCockpit.ViewDef.OwnerTag = lCockpit;
        lCockpit.ViewDef.ClassName = lCockpit.ClassName;
        lCockpit.OwnerTag = lObjVw;
        TreeNode lNodeCockpit = CreateObjectCockpitNode(SelectedNode, lCockpit, lCockpit);
        SelectedNode = lNodeCockpit;

        // The change is recorded on the object view, which owns the cockpit.
        SetChanges(lObjVw);
      }
      catch (Exception lEx)
      {
        AlfaGui.ShowError(lEx.Message);
      }
    }

    /// <summary>
    /// Adds an "Attribute Section" profile entry to either an object view or a cockpit, depending
    /// on the selected node's tag; other tags do nothing.
    /// </summary>
    private void CmNewProfileView(AlfaUniEntry aMenuEntry)
    {
      try
      {
        AlfaViewManager lViewManager = this.VM;
        if (SelectedNode.Tag is AlfaObjectViewDef)
        {
          AlfaViewEntry lItem = new AlfaViewEntry();
          lItem.Name = "Attribute Section";
          lItem.Type = AlfaViewEntry.Types.Profile;
          lItem.Profile = new ObjectProfileDef();
          AlfaObjectViewDef lItemViewDef = (AlfaObjectViewDef)SelectedNode.Tag;
          lItemViewDef.Entries.Add(lItem);

          this.SetChanges(lItemViewDef);

          this.BeginUpdate();
          TreeNode lNode = this.CreateViewEntryNode(this.SelectedNode, lItem, lItem);
          this.EndUpdate();
          SelectedNode = lNode;
          SelectedNode.EnsureVisible();
        }
        else if (SelectedNode.Tag is AlfaObjectCockpitDef)
        {
          AlfaObjectCockpitViewEntry lItem = new AlfaObjectCockpitViewEntry();
          lItem.Name = "Attribute Section";
          lItem.Type = AlfaViewEntry.Types.Profile;
          lItem.Profile = new ObjectProfileDef();
          ((AlfaObjectCockpitDef)this.SelectedNode.Tag).Entries.Adjoin(lItem);

          // For a cockpit, the change belongs to the object view in the parent node, so that
          // node's tag must be an AlfaObjectViewDef.
          SetChanges((AlfaObjectViewDef)this.SelectedNode.Parent.Tag);

          this.BeginUpdate();
          TreeNode lNode = this.CreateViewEntryNode(this.SelectedNode, lItem, lItem);
          this.EndUpdate();
          SelectedNode = lNode;
          SelectedNode.EnsureVisible();
        }
      }
      catch (Exception lEx)
      {
        AlfaGui.ShowError(lEx.Message);
      }
    }

    /// <summary>
    /// Adds a "New Group" to the profile of the selected view entry, recording the change on the
    /// object view found through the content area ancestor; an entry without a profile gets
    /// nothing.
    /// </summary>
    private void CmNewProfileGroup(AlfaUniEntry aMenuEntry)
    {
      try
      {
        AlfaObjectViewDef lItemViewDef = (AlfaObjectViewDef)this.GetContentAreaNode(this.SelectedNode).Tag;
        AlfaViewEntry lItem = (AlfaViewEntry)this.SelectedNode.Tag;
        if (lItem.Profile != null)
        {
          ProfileGroupDef lGroup = new ProfileGroupDef();
          lGroup.Caption = "New Group";
          lItem.Profile.Entries.Add(lGroup);

          this.SetChanges(lItemViewDef);

          this.BeginUpdate();
          this.RescanProfileNode(this.SelectedNode, lGroup);
          this.EndUpdate();
        }
      }
      catch (Exception lEx)
      {
        AlfaGui.ShowError(lEx.Message);
      }
    }

    /// <summary>
    /// Adds a "New Property" either to the profile of a selected view entry or to a selected
    /// profile group.
    /// </summary>
    private void CmNewProfileProperty(AlfaUniEntry aMenuEntry)
    {
      try
      {
        TreeNode lNode = this.SelectedNode;
        AlfaObjectViewDef lItemViewDef = (AlfaObjectViewDef)this.GetContentAreaNode(lNode).Tag;
        ProfilePropertyDef lProperty = new ProfilePropertyDef();
        lProperty.Caption = "New Property";
        if (lNode.Tag is AlfaViewEntry)
        {
          ((AlfaViewEntry)lNode.Tag).Profile.Entries.Add(lProperty);
        }
        else if (lNode.Tag is ProfileGroupDef)
        {
          ((ProfileGroupDef)lNode.Tag).Entries.Add(lProperty);
          // For a group, the rescan starts from the group's parent node.
          lNode = lNode.Parent;
        }

        // SetChanges and the rescan also run when the tag is neither type and no property was
        // added.
        this.SetChanges(lItemViewDef);

        this.RescanProfileNode(lNode, lProperty);
      }
      catch (Exception lEx)
      {
        AlfaGui.ShowError(lEx.Message);
      }
    }

    /// <summary>
    /// Opens the caption and description dialog for the graphic view of the selected node; only an
    /// OK result marks the expand manager as changed.
    /// </summary>
    private void CmSpecifyCaptionAndDescriptionOfView(AlfaUniEntry entry)
    {
      try
      {
        AlfaViewDef lViewDef = this.GetGraphicView(SelectedNode);
        ViewConfigDlg dlg = new ViewConfigDlg(ms, lViewDef);
        dlg.ShowDialog(tree);
        dlg.Dispose();
        if (dlg.DialogResult == DialogResult.OK)
        {
          ms.ExpandManager.Changed = true;
        }
      }
      catch (Exception lEx)
      {
        AlfaGui.ShowError(lEx.Message);
      }
    }

    /// <summary>
    /// After the user confirms, removes every view entry from the selected cockpit, records the
    /// change on the parent object view and clears the cockpit's child nodes; a null selection or a
    /// non-cockpit tag returns early.
    /// </summary>
    private void CmDeleteObjectCockpitViews(AlfaUniEntry entry)
    {
      try
      {
        if ((SelectedNode == null) || !(SelectedNode.Tag is AlfaObjectCockpitDef)) return;

        AlfaObjectCockpitDef lCockpitDef = (AlfaObjectCockpitDef)SelectedNode.Tag;

        if (!AlfaGui.ShowInfoYesNo(Tr.Translate("Are you sure that you want to delete all views from the cockpit?"),
          lCockpitDef.Name))
          return;

        lCockpitDef.Entries.Clear();
        AlfaObjectViewDef lItemViewDef = (AlfaObjectViewDef)SelectedNode.Parent.Tag;

        SetChanges(lItemViewDef);

        BeginUpdate();
        SelectedNode.Nodes.Clear();
        EndUpdate();
      }
      catch (Exception lEx)
      {
        AlfaGui.ShowError(lEx.Message);
      }
    }
    #endregion
  }
}
