/*
 * Builds and maintains the administration explorer tree and answers the designer's context-menu,
 * property-grid and command requests against it. The tree holds user profiles with their nested
 * menu items, mandates, and standard and custom business functions. RescanTree creates the root
 * and the folder nodes that the installed expand modules and the designer type allow, and the
 * Rescan methods fill those folders from the user manager and the view manager. Each node's Tag
 * holds either the model object it shows or a marker string such as "BFGroup", and nearly every
 * handler decides what to do from that Tag. The Cm handlers act on SelectedNode, change the model,
 * raise the change flags and then call PrepareTreeUpdate or a rescan. Copy, cut and paste pass the
 * data as an XML string kept in the expand manager's Clipboard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;
using static AlfaCore.Design.ExpandModule;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin
{
  /// <summary>
  /// Explorer-based designer for profiles, mandates and business functions. Its commands are
  /// private Cm methods named by the command strings that FillContextMenu attaches to menu items.
  /// </summary>
  public class AdminDesigner : ExpandDesigner
  {
    #region Constants
    private const string ModuleName = "AdminDesigner";
    #endregion
    /// <summary>
    /// Folder node for user profiles. It stays null unless the admin expand module is present and
    /// the designer type is Admin or Users. Several methods compare nodes to it by reference.
    /// </summary>
    private AlfaExplNode profileRoot = null;
    /// <summary>
    /// Folder node for mandates. RescanTree creates it only with the admin expand module and a
    /// designer type of Admin or Mandate.
    /// </summary>
    private AlfaExplNode mandateRoot = null;
    /// <summary>
    /// Folder for functions whose FunctionType is Standard. RescanTree creates it together with
    /// customBFRoot when the function designer module is present.
    /// </summary>
    private AlfaExplNode bfRoot = null;
    /// <summary>
    /// Folder for every non-standard business function, shown under the caption "Custom Explorers".
    /// </summary>
    private AlfaExplNode customBFRoot = null;
    public AdminDesigner(AlfaModelSource ms, Designers aDesignerType)
      : base(ms, aDesignerType)
    {
      // pasteErrorMsg is the inherited message that the paste helpers throw when the clipboard XML
      // has no element they can use.
      pasteErrorMsg = Tr.Translate("Clipboard does not contain content that can be pasted here.");
    }

    /// <summary>
    /// Opens the multi-selector editor and offers the sorted names of all business functions.
    /// Hidden ones are dropped unless the expand manager reports a developer.
    /// </summary>
    private void CmAddBusinessFunction(PresentationEvent e)
    {
      CreateEditEvent(e, "CmAddBusinessFunction", "PM_Multi_Selector", DefaultEditorType.SimpleEditor, true);
      AlfaViewManager vm = (AlfaViewManager)ModelSource.ViewManager;
      AlfaStrArray range = new AlfaStrArray();
      for (int i = 0; i < vm.BusinessFunctions.Count; i++)
      {
        // For a non-developer, a function with Visibility.Hidden is skipped. Any other visibility
        // is listed.
        if (ms.ExpandManager.IsDeveloper == true || vm.BusinessFunctions[i].Visibility != Visibility.Hidden)
        {
          range.Add(vm.BusinessFunctions[i].Name);
        }
      }
      range.Sort();
      View.Globals["PM_Selector_Range"] = range;
    }

    /// <summary>
    /// Opens a single-selector editor listing every graphic view name in sorted order, with no
    /// visibility filter. FillContextMenu offers it on function nodes in design mode.
    /// </summary>
    private void CmAddViews(PresentationEvent e)
    {
      CreateEditEvent(e, "CmAddViews", "PM_Single_Selector", DefaultEditorType.SimpleEditor, true);
      AlfaViewManager vm = (AlfaViewManager)ModelSource.ViewManager;
      AlfaStrArray range = new AlfaStrArray();
      for (int i = 0; i < vm.Views.Count; i++)
      {
        range.Add(vm.Views[i].Name);
      }
      range.Sort();
      Globals["PM_Selector_Range"] = range;
    }

    /// <summary>
    /// Same pattern as CmAddViews, but the range is built from the applications of the view
    /// manager.
    /// </summary>
    private void CmAddApplications(PresentationEvent e)
    {
      CreateEditEvent(e, "CmAddApplications", "PM_Single_Selector", DefaultEditorType.SimpleEditor, true);
      AlfaViewManager vm = (AlfaViewManager)ModelSource.ViewManager;
      AlfaStrArray range = new AlfaStrArray();
      for (int i = 0; i < vm.Applications.Count; i++)
      {
        range.Add(vm.Applications[i].Name);
      }
      range.Sort();
      Globals["PM_Selector_Range"] = range;
    }

    /// <summary>
    /// Same pattern as CmAddViews, but the range is built from the explorers of the view manager.
    /// </summary>
    private void CmAddExplorers(PresentationEvent e)
    {
      CreateEditEvent(e, "CmAddExplorers", "PM_Single_Selector", DefaultEditorType.SimpleEditor, true);
      AlfaViewManager vm = (AlfaViewManager)ModelSource.ViewManager;
      AlfaStrArray range = new AlfaStrArray();
      for (int i = 0; i < vm.Explorers.Count; i++)
      {
        range.Add(vm.Explorers[i].Name);
      }
      range.Sort();
      Globals["PM_Selector_Range"] = range;
    }

    /// <summary>
    /// Same pattern as CmAddViews, but the range is built from the object views of the view
    /// manager.
    /// </summary>
    private void CmAddObjectView(PresentationEvent e)
    {
      CreateEditEvent(e, "CmAddObjectView", "PM_Single_Selector", DefaultEditorType.SimpleEditor, true);
      AlfaViewManager vm = (AlfaViewManager)ModelSource.ViewManager;
      AlfaStrArray range = new AlfaStrArray();
      for (int i = 0; i < vm.ObjectViews.Count; i++)
      {
        range.Add(vm.ObjectViews[i].Name);
      }
      range.Sort();
      Globals["PM_Selector_Range"] = range;
    }

    /// <summary>
    /// Rebuilds the tree from a new root node on each call, so every node created earlier is
    /// replaced. The folder fields are reassigned only in the branches that run.
    /// </summary>
    public override void RescanTree(object aSelObj)
    {
      Explorer.rootNode = new AlfaExplNode(Tr.Translate("Admin"));
      Explorer.rootNode.Tag = "Admin";
      Explorer.rootNode.Picture = "folder_open.gif";
      Explorer.rootNode.Icon = "dlt dlt-icon-folder-open";
      Explorer.rootNode.IsExpanded = true;
      Explorer.rootNode.HasMenu = true;
      // Profiles and mandates appear only with the admin expand module. Designer type Admin shows
      // both folders, Users shows only profiles, and Mandate shows only mandates.
      if (ModelSource.ExpandManager.HasExpandModule(Types.AdminDesigner) == true)
      {
        if (DesignerType == Designers.Admin || DesignerType == Designers.Users)
        {
          profileRoot = Explorer.rootNode.CreateNode(Tr.Translate("User Profiles")) as AlfaExplNode;
          profileRoot.Tag = "Profiles";
          profileRoot.Picture = "Group.gif";
          profileRoot.Icon = "dlt dlt-icon-folder";
          profileRoot.HasMenu = true;
          RescanProfiles();
        }
        if (DesignerType == Designers.Admin || DesignerType == Designers.Mandate)
        {
          mandateRoot = Explorer.rootNode.CreateNode(Tr.Translate("Mandates")) as AlfaExplNode;
          mandateRoot.Tag = "Mandates";
          mandateRoot.Picture = "Group.gif";
          mandateRoot.Icon = "dlt dlt-icon-folder";
          mandateRoot.HasMenu = true;
          RescanMandates();

        }
      }

      // Both business-function folders depend only on the function designer module, not on the
      // designer type.
      if (ModelSource.ExpandManager.HasExpandModule(Types.FunctionDesinger) == true)
      {
        bfRoot = Explorer.rootNode.CreateNode(Tr.Translate("Standard Business Functions")) as AlfaExplNode;
        bfRoot.Tag = "BusinessFunctions";
        bfRoot.Picture = "Group.gif";
        bfRoot.Icon = "dlt dlt-icon-folder";
        bfRoot.HasMenu = true;
        customBFRoot = Explorer.rootNode.CreateNode(Tr.Translate("Custom Explorers")) as AlfaExplNode;
        customBFRoot.Tag = "CustomBusinessFunctions";
        customBFRoot.Picture = "Group.gif";
        customBFRoot.Icon = "dlt dlt-icon-folder";
        customBFRoot.HasMenu = true;

        // Fills bfRoot and customBFRoot in one pass over the view manager's business functions.
        RescanBusinessFunctions();
      }

    }

    /// <summary>
    /// Clears the profile folder and adds one node per profile. Each node is built with its full
    /// menu-item subtree.
    /// </summary>
    private void RescanProfiles()
    {
      profileRoot.ClearNodes();
      for (int i = 0; i < ms.UserManager.Profiles.Count; i++)
      {
        AlfaUserProfile prof = ms.UserManager.Profiles[i];
        AlfaExplNode node = CreateProfileNode(prof);
        BuildProfileNode(node);
      }
    }

    /// <summary>
    /// The profile object becomes the node's Tag. GetProfileNode and the menu code locate profile
    /// nodes by that Tag type.
    /// </summary>
    private AlfaExplNode CreateProfileNode(AlfaUserProfile aProfile)
    {
      AlfaExplNode node = profileRoot.CreateNode(aProfile.Name) as AlfaExplNode;
      node.Tag = aProfile;
      node.HasMenu = true;
      node.Picture = "UserProfile.gif";
      node.Icon = "alfa alfa-icon-profile";
      return node;
    }

    /// <summary>
    /// Clears the node's children and refreshes its text from the profile name. It then rebuilds
    /// the menu subtree with no item selected.
    /// </summary>
    private void BuildProfileNode(AlfaExplNode aProfileNode)
    {
      aProfileNode.ClearNodes();
      AlfaUserProfile prof = (AlfaUserProfile)aProfileNode.Tag;
      aProfileNode.Text = prof.Name;
      BuildMenu(aProfileNode, null);
    }

    /// <summary>
    /// Walks the profile's top-level MenuItems. aSelObj is passed down so that the node whose item
    /// matches it becomes SelectedNode.
    /// </summary>
    private void BuildMenu(AlfaExplNode aProfileNode, object aSelObj)
    {
      AlfaUserProfile prof = aProfileNode.Tag as AlfaUserProfile;
      for (int i = 0; i < prof.MenuItems.Count; i++)
      {
        ProfileMenuItem mi = prof.MenuItems[i];
        BuildMenuItemNode(aProfileNode, mi, aSelObj);
      }
    }

    /// <summary>
    /// Creates the node for one menu item, then recurses depth-first into its Items. A tree of any
    /// depth is therefore mirrored one node per item.
    /// </summary>
    private void BuildMenuItemNode(AlfaExplNode aParentNode, ProfileMenuItem aMenuItem, object aSelObj)
    {
      string caption = GetMenuItemCaption(aMenuItem);
      AlfaExplNode node = aParentNode.CreateNode(caption) as AlfaExplNode;
      node.HasMenu = true;
      node.Tag = aMenuItem;
      SetMenuItemNodeImage(node, aMenuItem);
      for (int i = 0; i < aMenuItem.Items.Count; i++)
      {
        BuildMenuItemNode(node, aMenuItem.Items[i], aSelObj);
      }
      // This is a reference comparison, because aSelObj is typed object. Only the very same item
      // instance selects the node.
      if (aMenuItem == aSelObj)
      {
        SelectedNode = node;
      }
    }

    /// <summary>
    /// Rebuilds an existing node in place from its Tag item. It clears the children, resets text
    /// and image, and recreates each child node recursively from the child item's Caption.
    /// </summary>
    private void BuildMenuItemNode(AlfaExplNode aNode)
    {
      aNode.ClearNodes();
      ProfileMenuItem mi = aNode.Tag as ProfileMenuItem;
      aNode.HasMenu = true;
      aNode.Text = mi.Caption;
      SetMenuItemNodeImage(aNode, mi);
      for (int i = 0; i < mi.Items.Count; i++)
      {
        AlfaExplNode n = aNode.CreateNode(mi.Items[i].Caption) as AlfaExplNode;
        n.Tag = mi.Items[i];
        BuildMenuItemNode(n);
      }

    }

    /// <summary>
    /// Returns the item's Caption as it is. BuildMenuItemNode and PasteInMenuItem take node
    /// captions from here.
    /// </summary>
    private string GetMenuItemCaption(ProfileMenuItem aMenuItem)
    {
      string caption = (aMenuItem.Caption);
      return caption;
    }

    /// <summary>
    /// An item with at least one child gets "Menu.gif", and a leaf gets "MenuButton.gif". Callers
    /// therefore re-run this on a parent whose child count may have moved between zero and one.
    /// </summary>
    private void SetMenuItemNodeImage(AlfaExplNode aNode, ProfileMenuItem anItem)
    {
      if (anItem.Items.Count > 0)
      {
        aNode.Picture = "Menu.gif";
      }
      else
      {
        aNode.Picture = "MenuButton.gif";
      }
    }

    /// <summary>
    /// Clears the mandate folder and adds one node per mandate of the user manager.
    /// </summary>
    private void RescanMandates()
    {
      mandateRoot.ClearNodes();
      for (int i = 0; i < ms.UserManager.Mandates.Count; i++)
      {
        AlfaMandate mnd = ms.UserManager.Mandates[i];
        CreateMandateNode(mnd);
      }
    }

    /// <summary>
    /// Mandate nodes get a picture but no Icon, unlike the profile and folder nodes.
    /// </summary>
    private AlfaExplNode CreateMandateNode(AlfaMandate aMandate)
    {
      AlfaExplNode node = mandateRoot.CreateNode(aMandate.Name) as AlfaExplNode;
      node.Tag = aMandate;
      node.Picture = "Mandate.gif";
      node.HasMenu = true;
      return node;
    }

    /// <summary>
    /// Standard functions go under bfRoot, grouped by their Group value, and only in design or
    /// design-light mode. Non-standard functions always go under customBFRoot. Group nodes come
    /// first in sorted order and ungrouped functions follow directly under the folder.
    /// </summary>
    private void RescanBusinessFunctions()
    {
      // bfRoot is checked before clearing, but customBFRoot is cleared directly. Both are created
      // together in RescanTree.
      if (bfRoot != null)
        bfRoot.ClearNodes();
      customBFRoot.ClearNodes();
      AlfaViewManager vm = (AlfaViewManager)ModelSource.ViewManager;
      vm.Sort();
      AlfaStrArray standardGroups = new AlfaStrArray();
      AlfaStrArray customGroups = new AlfaStrArray();
      AlfaBFunctionArray sortBFunctions = new AlfaBFunctionArray();

      //Fill arrays
      for (int i = 0; i < vm.BusinessFunctions.Count; i++)
      {
        AlfaBFunction fun = vm.BusinessFunctions[i];
        if (fun.FunctionType != BusinessFunctionType.Standard)
        {
          sortBFunctions.Add(fun);
          // Only non-empty group names are collected with Adjoin. Functions with an empty Group
          // are attached to the folder itself later.
          if (fun.Group != "")
            customGroups.Adjoin(fun.Group);
        }
        else
        {
          if (fun.Group != "")
            standardGroups.Adjoin(fun.Group);
        }    
      }

      // Outside design and design-light mode the standard folder is left empty after the clear
      // above.
      if (IsDesignMode || IsDesignLightMode)
      {
        standardGroups.Sort();
        for (int i = 0; i < standardGroups.Count; i++)
        { 
          bool createGroup = false;
          // In full design mode every group gets a node. In light mode a group is created only if
          // at least one of its standard functions is not Hidden. For example, a group whose two
          // functions are both Hidden gets no node in light mode.
          if (IsDesignMode)
          {
            createGroup = true;
          }
          else
          {
            for (int j = 0; j < vm.BusinessFunctions.Count; j++)
            {
              AlfaBFunction fun = vm.BusinessFunctions[j];
              if (fun.FunctionType == BusinessFunctionType.Standard && fun.Group == standardGroups[i])
              {
                if (fun.Visibility != Visibility.Hidden)
                {
                  createGroup = true;
                  break;
                }
              }
            }
          }  

          if (createGroup == true)
          {
            AlfaExplNode grp = bfRoot.CreateNode(standardGroups[i]) as AlfaExplNode;
            grp.Tag = "BFGroup";
            grp.Picture = "Group.gif";
            grp.Icon = "dlt dlt-icon-folder";
            grp.HasMenu = true;

            for (int j = 0; j < vm.BusinessFunctions.Count; j++)
            {
              AlfaBFunction fun = vm.BusinessFunctions[j];
              if (fun.FunctionType == BusinessFunctionType.Standard && fun.Group == standardGroups[i])
              {
                // Full design mode lists every function in the group, while light mode skips
                // Hidden ones.
                if (IsDesignLightMode == false || fun.Visibility != Visibility.Hidden)
                {
                  CreateFunctionNode(grp, fun);
                }
              }
            }
          }
        }

        // Standard functions without a group are attached straight to bfRoot, using the same
        // visibility rule as the grouped ones.
        for (int i = 0; i < vm.BusinessFunctions.Count; i++)
        {
          AlfaBFunction fun = vm.BusinessFunctions[i];
          if (fun.FunctionType == BusinessFunctionType.Standard && fun.Group == "")
          {
            if (IsDesignLightMode == false || fun.Visibility != Visibility.Hidden)
            {
              CreateFunctionNode(bfRoot, fun);
            }
          }
        }

      }
        
      // Custom groups and their functions are shown in every mode and ignore Visibility.
      customGroups.Sort();
      for (int i =0; i < customGroups.Count; i++)
      {
        AlfaExplNode grp = customBFRoot.CreateNode(customGroups[i]) as AlfaExplNode;
        grp.Tag = "CBFGroup";
        grp.Picture = "Group.gif";
        grp.Icon = "dlt dlt-icon-folder";
        grp.HasMenu = true;

        for (int j = 0; j < vm.BusinessFunctions.Count; j++)
        {
          AlfaBFunction fun = vm.BusinessFunctions[j];
          if (fun.FunctionType != BusinessFunctionType.Standard && fun.Group == customGroups[i])
          {
            CreateFunctionNode(grp, fun);
          }
        }
      }

      // Ungrouped custom functions are added to customBFRoot after all custom group nodes.
      for (int i = 0; i < vm.BusinessFunctions.Count; i++)
      {
        AlfaBFunction fun = vm.BusinessFunctions[i];
        if (fun.FunctionType != BusinessFunctionType.Standard && fun.Group == "")
        {
          CreateFunctionNode(customBFRoot, fun);
        }
      }
    }

    /// <summary>
    /// Creates a function node whose picture depends on Accessibility. Accessibility values other
    /// than Private, Protected and Public keep the plain "BusinessFunction.gif". The node's item
    /// children are then built from the function's Items.
    /// </summary>
    private void CreateFunctionNode(AlfaExplNode aParentNode, AlfaBFunction aFun)
    {
      AlfaViewManager vm = ModelSource.ViewManager;
      AlfaExplNode node = aParentNode.CreateNode(aFun.Name) as AlfaExplNode;
      node.Tag = aFun;
      node.Picture = "BusinessFunction.gif";
      if (aFun.Accessibility == AlfaAccessibility.Private)
      {
        node.Picture = "BusinessFunction_private.gif";
      }
      else if (aFun.Accessibility == AlfaAccessibility.Protected)
      {
        node.Picture = "BusinessFunction_protected.gif";
      }
      else if (aFun.Accessibility == AlfaAccessibility.Public)
      {
        node.Picture = "BusinessFunction_public.gif";
      }
      node.HasMenu = true;
      CreateBFItemsNodes(node);
    }

    /// <summary>
    /// A function's Items are strings. Each becomes a child node whose text is that raw string and
    /// whose Tag is resolved by SetBusinessFunctionNodeTag.
    /// </summary>
    private void CreateBFItemsNodes(AlfaExplNode aFunNode)
    {
      aFunNode.ClearNodes();
      AlfaBFunction fun = aFunNode.Tag as AlfaBFunction;

      

      for (int i = 0; i < fun.Items.Count; i++)
      {
        AlfaExplNode n = aFunNode.CreateNode(fun.Items[i]) as AlfaExplNode;
        n.HasMenu = true;
        string viewName = fun.Items[i];
        SetBusinessFunctionNodeTag(n, viewName);
      }
    }

    /// <summary>
    /// Resolves one item string to the view object it names and sets the node's Tag and picture by
    /// view kind.
    /// </summary>
    private void SetBusinessFunctionNodeTag(AlfaExplNode aNode, string aName)
    {
      AlfaViewManager vm = ModelSource.ViewManager;
      AlfaViewType vt = AlfaViewType.None;
      try
      {
        // aName is passed by ref, so the lookups below use whatever value ParseViewLink leaves in
        // it rather than the original string.
        vt = AlfaObjectDef.ParseViewLink(ref aName);
      }
      catch (Exception e)
      {
        // A parse failure is only logged. vt then stays None, no case matches, and the node keeps
        // no Tag or picture.
        LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
      }

      switch (vt)
      {
        case AlfaViewType.GraphicView:
          {
            // FindByName's result is stored even when it is null. The node then has a picture but
            // a null Tag, and CeDelete disables Delete for it.
            aNode.Tag = vm.Views.FindByName(aName);
            aNode.Picture = "View.png";
            break;
          }
        case AlfaViewType.Application:
          {
            aNode.Tag = vm.Applications.FindByName(aName);
            aNode.Picture = "Application.gif";
            break;
          }
        case AlfaViewType.Explorer:
          {
            aNode.Tag = vm.Explorers.FindByName(aName);
            aNode.Picture = "Explorer.gif";
            break;
          }
        case AlfaViewType.ObjectView:
          {
            AlfaObjectViewDef view = vm.ObjectViews.FindByName(aName);
            // For object views the Tag and picture are set only when the view is found. The
            // picture name includes the accessibility, so a Public view gets
            // "ObjectViewPublic.png".
            if (view != null)
            {
              aNode.Tag = view;
              aNode.Picture = "ObjectView" + view.Accessibility.ToString() + ".png";
            }
            break;
          }

      }
      // Every item node gets a context menu, whatever the outcome of the lookup.
      aNode.HasMenu = true;
    }

    /// <summary>
    /// Rebuilds the item children of a function node, like CreateBFItemsNodes. Its children also
    /// get HasMenu, because SetBusinessFunctionNodeTag sets it. The cast throws if the node's Tag
    /// is not an AlfaBFunction.
    /// </summary>
    private void RescanFunction(AlfaExplNode aNode)
    {
      aNode.ClearNodes();
      AlfaBFunction fun = (AlfaBFunction)aNode.Tag;
      for (int i = 0; i < fun.Items.Count; i++)
      {
        AlfaExplNode n = aNode.CreateNode(fun.Items[i]) as AlfaExplNode;
        string viewName = fun.Items[i];
        SetBusinessFunctionNodeTag(n, viewName);
      }
    }

    /// <summary>
    /// Rebuilds a group node from every function whose Group equals the node's text. Unlike
    /// RescanBusinessFunctions, it does not filter by FunctionType or Visibility.
    /// </summary>
    private void RescanBFGroup(AlfaExplNode aNode)
    {
      AlfaViewManager vm = (AlfaViewManager)ModelSource.ViewManager;
      aNode.ClearNodes();
      string grName = aNode.Text;
      for (int i = 0; i < vm.BusinessFunctions.Count; i++)
      {
        AlfaBFunction fun = vm.BusinessFunctions[i];
        if (fun.Group != grName)
        {
          continue;
        }
        CreateFunctionNode(aNode, fun);
      }
    }

    /// <summary>
    /// Walks up the parent chain from aNode itself and returns the first node tagged with a
    /// profile. It returns null for nodes outside a profile subtree, such as function nodes or the
    /// root, and for a null argument.
    /// </summary>
    private AlfaExplNode GetProfileNode(AlfaExplNode aNode)
    {
      while (aNode != null)
      {
        if (aNode.Tag is AlfaUserProfile)
        {
          return aNode;
        }
        aNode = aNode.Parent as AlfaExplNode;
      }
      return null;
    }

    /// <summary>
    /// Builds the context menu for aNode, testing the cases in a fixed order: mandate folder,
    /// mandate, profile folder, profile, menu item, standard folder, standard group, function,
    /// function item, and custom folder or group. A null node returns before anything is added.
    /// Every other path ends with the navigation menu.
    /// </summary>
    public override void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
    {
      if (aNode == null)
      {
        return;
      }

      WebDesignerMenuItem mi = null;

      if (aNode == mandateRoot)
      {
        aMenu.AddItem(Tr.Translate("New Mandate"), "CmCreateMandate");
        aMenu.AddItem(Tr.Translate("Reload User Profiles and Mandates"), "CmReloadProfilesMandates");
        aMenu.AddSeparator();
      }
      else if (aNode.Tag is AlfaMandate)
      {
        mi = aMenu.CreateDeleteItem();
        CeDelete(mi);
        aMenu.AddSeparator();
      }
      else if (aNode == profileRoot)
      {
        aMenu.AddItem(Tr.Translate("New User Profile"), "CmCreateProfile");
        aMenu.AddItem(Tr.Translate("Reload User Profiles and Mandates"), "CmReloadProfilesMandates");
        aMenu.AddSeparator();
        mi = aMenu.CreatePasteItem();
        CePaste(mi);
        aMenu.AddSeparator();
      }
      else
      {
        AlfaUserProfile prof = aNode.Tag as AlfaUserProfile;
        if (prof != null)
        {
          // Running or configuring with a profile is offered only when an expand manager exists.
          // Both items are disabled while the expand manager reports unsaved changes.
          if (ms.ExpandManager != null)
          {
            mi = aMenu.AddItem(Tr.Translate("Run Application with Selected User Profile"), "CmRunApplication");
            mi.Enabled = !ms.ExpandManager.Changed;
            mi = aMenu.AddItem(Tr.Translate("Configure User Profile"), "CmCustomizeApplication");
            mi.Enabled = !ms.ExpandManager.Changed;
            aMenu.AddSeparator();
          }
          aMenu.AddItem(Tr.Translate("Create Default Menu..."), "CmCreateDefaultProfileMenu");
          aMenu.AddSeparator();
          aMenu.AddItem(Tr.Translate("Create Menu Item..."), "CmCreateMenuItem");
          aMenu.AddItem(Tr.Translate("Add Separator..."), "CmCAddMenuSeparator");
          // Bookmarks can be added only when the profile's Menu has no top-level item of type
          // Bookmarks. Only that top level is searched.
          if (prof.Menu.Items.Find((ProfileMenuItem i) => { return i.Type == ProfileMenuItem.Types.Bookmarks; }) == null)
          {
            aMenu.AddItem(Tr.Translate("Add Bookmarks Menu..."), "CmCAddBookmarksMenu");
          }
          aMenu.AddItem(Tr.Translate("Show Usage.."), "CmShowObjectUsage");
          aMenu.AddSeparator();
          AddEditMenu(aMenu);
          aMenu.AddSeparator();
        }
        else
        {
          ProfileMenuItem item = aNode.Tag as ProfileMenuItem;
          if (item != null)
          {
            // Subordinate items and separators are offered only under items whose CanHaveChildren
            // is true. Cut, copy, paste and delete are offered for every menu item.
            if (item.CanHaveChildren == true)
            {
              aMenu.AddItem(Tr.Translate("Create Subordinate Menu Item..."), "CmCreateMenuItem");
              aMenu.AddItem(Tr.Translate("Add Separator..."), "CmCAddMenuSeparator");
              aMenu.AddSeparator();
            }
            mi = aMenu.CreateCutItem();
            CeCut(mi);
            mi = aMenu.CreateCopyItem();
            CeCopy(mi);
            mi = aMenu.CreatePasteItem();
            CePaste(mi);
            mi = aMenu.CreateDeleteItem();
            CeDelete(mi);
            aMenu.AddSeparator();
          }
          else if (aNode == bfRoot)
          {
            if (IsDesignMode)
            {
              aMenu.AddItem(Tr.Translate("Read from File..."), "CmReadFromFile");
              aMenu.AddItem(Tr.Translate("Merge from File..."), "CmMergeFromFile");
              aMenu.AddItem(Tr.Translate("Save As..."), "CmSaveAs");
              aMenu.AddItem(Tr.Translate("Show Business Functions Report"), "CmShowBFReport");
              aMenu.AddSeparator();
              aMenu.AddItem(Tr.Translate("New Function..."), "CmNewFunction");
              aMenu.AddSeparator();
              AddEditMenu(aMenu);
              aMenu.AddSeparator();
            }
          }
          else if (aNode.Tag is string && ((string)aNode.Tag).Equals("BFGroup"))
          {
            if (IsDesignMode)
            {
              aMenu.AddItem(Tr.Translate("New Function..."), "CmNewFunction");
              aMenu.AddItem(Tr.Translate("Save As..."), "CmSaveAs");
              aMenu.AddSeparator();
            }
          }
          else if (aNode.Tag is AlfaBFunction)
          {
            aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
            aMenu.AddSeparator();
            AlfaBFunction fun = aNode.Tag as AlfaBFunction;
            if (IsDesignMode)
            {
              aMenu.AddItem(Tr.Translate("Add Graphic View..."), "CmAddViews");
              aMenu.AddItem(Tr.Translate("Add Application..."), "CmAddApplications");
              aMenu.AddItem(Tr.Translate("Add Explorer..."), "CmAddExplorers");
              aMenu.AddItem(Tr.Translate("Add Object View..."), "CmAddObjectView");

              aMenu.AddSeparator();
            }
            // Outside design mode, Save As is offered only for functions whose Accessibility is
            // Public.
            if (IsDesignMode == true || fun.Accessibility == AlfaAccessibility.Public)
            {
              aMenu.AddItem(Tr.Translate("Save As..."), "CmSaveAs");
              aMenu.AddSeparator();
            }
            // Outside design mode only Delete is offered here. CeDelete enables it for public
            // functions only.
            if (IsDesignMode == true)
            {
              AddEditMenu(aMenu);
              aMenu.AddSeparator();
            }
            else
            {
              mi = aMenu.CreateDeleteItem();
              CeDelete(mi);
              aMenu.AddSeparator();
            }
          }
          else if (aNode.Parent != null && aNode.Parent.Tag is AlfaBFunction)
          {
            aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
            aMenu.AddSeparator();
            if (IsDesignMode == true)
            {
              aMenu.AddItem(Tr.Translate("Remove Item..."), "CmRemoveView");
              aMenu.AddSeparator();
            }

            AddEditMenu(aMenu);
            aMenu.AddSeparator();
            
          }
          else if (aNode == customBFRoot || (aNode.Tag is string && ((string)aNode.Tag).Equals("CBFGroup")))
          {
            aMenu.AddItem(Tr.Translate("New Custom Explorer..."), "CmNewCustomExplorer");
            if (IsDesignMode)
            {
              aMenu.AddSeparator();
              aMenu.AddItem(Tr.Translate("Save As..."), "CmSaveAs");
              aMenu.AddSeparator();
            }
            
          }
        }
      }
      aMenu.CreateNavigationMenu();
    }

    /// <summary>
    /// Adds cut, copy, paste and delete. Each is enabled by its Ce method from SelectedNode, not
    /// from the node whose menu is being built.
    /// </summary>
    private void AddEditMenu(WebDesignerMenu aMenu)
    {
      WebDesignerMenuItem mi = aMenu.CreateCutItem();
      CeCut(mi);
      mi = aMenu.CreateCopyItem();
      CeCopy(mi);
      mi = aMenu.CreatePasteItem();
      CePaste(mi);
      mi = aMenu.CreateDeleteItem();
      CeDelete(mi);
    }

    /// <summary>
    /// Enables Delete from the type of the selected node's Tag. Profiles, users, menu items,
    /// application definitions, class rights and mandates can always be deleted.
    /// </summary>
    private void CeDelete(WebDesignerMenuItem anItem)
    {
      anItem.Enabled = false;
      AlfaExplNode node = SelectedNode;
      if (node == null || node.Tag == null)
      {
        anItem.Enabled = false;
        return;
      }
      if (node.Tag is AlfaUser || node.Tag is AlfaUserProfile || node.Tag is ProfileMenuItem || node.Tag is AlfaAppDef || node.Tag is ClassRights || node.Tag is AlfaMandate)
      {
        anItem.Enabled = true;
        return;
      }
      if (node.Tag is AlfaObjectDef)
      {
        AlfaObjectDef vm = node.Tag as AlfaObjectDef;
        // Object definitions and business functions are deletable when Public or in design mode.
        // For example, a Private function in design-light mode gets a disabled Delete.
        anItem.Enabled = vm.Accessibility == AlfaAccessibility.Public || IsDesignMode;
        return;
      }
      if (node.Tag is AlfaBFunction)
      {
        AlfaBFunction fun = node.Tag as AlfaBFunction;
        anItem.Enabled = fun.Accessibility == AlfaAccessibility.Public || IsDesignMode;
        return;
      }
      anItem.Enabled = false;
    }

    /// <summary>
    /// Cut is enabled only for user profiles and profile menu items.
    /// </summary>
    private void CeCut(WebDesignerMenuItem anItem)
    {
      anItem.Enabled = false;
      AlfaExplNode node = SelectedNode;
      if (node == null)
      {
        return;
      }
      if (node.Tag is AlfaUserProfile)
      {
        anItem.Enabled = true;
      }

      if (node.Tag is ProfileMenuItem)
      {
        anItem.Enabled = true;
      }
    }

    /// <summary>
    /// Copy is enabled only for user profiles and profile menu items, matching the types CmCopy
    /// serializes first.
    /// </summary>
    private void CeCopy(WebDesignerMenuItem anItem)
    {
      anItem.Enabled = false;
      AlfaExplNode node = SelectedNode;
      if (node == null)
      {
        return;
      }
      if (node.Tag is AlfaUserProfile)
      {
        anItem.Enabled = true;
      }
      if (node.Tag is ProfileMenuItem)
      {
        anItem.Enabled = true;
      }
    }

    /// <summary>
    /// Paste is disabled when the shared clipboard is empty or whitespace.
    /// </summary>
    private void CePaste(WebDesignerMenuItem anItem)
    {
      anItem.Enabled = false;
      if (String.IsNullOrWhiteSpace(ModelSource.ExpandManager.Clipboard))
      {
        return;
      }
      // Once the clipboard holds text, the item stays enabled for any selected node. The checks
      // below only set it to true again.
      anItem.Enabled = true;
      AlfaExplNode node = SelectedNode;
      if (node == null)
      {
        return;
      }
      if (node.Tag is AlfaUserProfile)
      {
        anItem.Enabled = true;
      }
      if (node == profileRoot)
      {
        anItem.Enabled = true;
      }
      if (node.Tag is ProfileMenuItem)
      {
        anItem.Enabled = true;
      }
    }

    /// <summary>
    /// Supplies the confirmation text for replacing or merging business functions from a file.
    /// Other commands, or no tagged selection, get an empty prompt.
    /// </summary>
    public override string GetCommandPrompt(string aCmd)
    {
      if (SelectedNode == null || SelectedNode.Tag == null)
      {
        return "";
      }
      string prompt = "";
      if (aCmd == "CmReadFromFile")
      {
        prompt = Tr.Translate("Would you like to replace business functions with the business functions from the file?");
      }
      else if (aCmd == "CmMergeFromFile")
      {
        prompt = Tr.Translate("Would you like to merge existing business functions with the business functions from file?");
      }
      return prompt;
    }

    /// <summary>
    /// Picks a property-grid descriptor from the node's Tag type with type patterns, and returns
    /// null for any other Tag such as the folder marker strings.
    /// </summary>
    public override AlfaObjDescriptor GetPropertyGridDescriptor(AlfaExplNode aNode)
    {
      AlfaObjDescriptor d = null;
      switch (aNode.Tag)
      {
        case AlfaScriptCodeHandler _:
          d = new AlfaScriptExecutorDescriptor(Grid, (AlfaScriptCodeHandler)aNode.Tag);
          break;
        // A profile gets a descriptor only when its node sits directly under profileRoot.
        case AlfaUserProfile _ when aNode.Parent == profileRoot:
          d = new AlfaUserProfileDescriptor(Grid, (AlfaUserProfile)aNode.Tag);
          break;
        case ProfileMenuItem _:
          // A menu item's descriptor also needs its owning profile, found by walking up to the
          // nearest profile node. Menu-item nodes are only ever created inside a profile subtree
          // here.
          AlfaUserProfile prof = (AlfaUserProfile)this.GetProfileNode(aNode).Tag;
          ProfileMenuItem item = (ProfileMenuItem)aNode.Tag;
          d = new ProfileMenuItemDescriptor(Grid, item, prof);
          break;
        case AlfaMandate _:
          d = new AlfaMandateDescriptor(Grid, (AlfaMandate)aNode.Tag);
          break;
        case AlfaBFunction _:
          ((AlfaBFunction)aNode.Tag).SetTag();
          d = new AlfaBFunctionDescriptor(Grid, (AlfaBFunction)aNode.Tag);
          break;
        case AlfaViewDef _:
          ((AlfaViewDef)aNode.Tag).SetTag();
          d = new AlfaViewSimpleDescriptor(Grid, (AlfaViewDef)aNode.Tag);
          break;
      }
      return d;
    }

    /// <summary>
    /// Property changes need no tree update in this designer, so nothing happens.
    /// </summary>
    public override void OnNodeChanged(AlfaExplNode aNode, AlfaObjPropDescriptor pd)
    {
      return;
    }

    #region Event Handlers

    /// <summary>
    /// Deletes the selected object in two passes. With an empty ev.Result it only sets a
    /// confirmation message and returns, and the confirmed repeat call does the deletion. Menu
    /// items and function item nodes are removed without confirmation.
    /// </summary>
    private void CmDelete(PresentationEvent ev)
    {
      AlfaViewManager viewMgr = ModelSource.ViewManager;
      try
      {
        // The selection is not checked for null here. Any exception, including one from a missing
        // selection, is caught below and shown.
        AlfaExplNode node = SelectedNode;
        if (node.Tag is AlfaMandate)
        {
          AlfaMandate fun = (AlfaMandate)node.Tag;
          if (String.IsNullOrWhiteSpace(ev.Result))
          {
            ev.Message = String.Format(Tr.Translate("Are you sure that you want to delete the mandate {0}?"), fun.Name);
            return;
          }
          ms.UserManager.RemoveMandate(fun);
          ms.ExpandManager.Changed = true;
          node.Remove();
          SelectNode(mandateRoot);
        } 
        else if (node.Tag is AlfaUserProfile)
        {
          AlfaUserProfile prof = (AlfaUserProfile)node.Tag;
          if (String.IsNullOrWhiteSpace(ev.Result))
          {
            ev.Message = String.Format(Tr.Translate("Are you sure that you want to delete the user profile '{0}'?"), prof.Name);
            return;
          }
          ms.UserManager.RemoveProfile(prof);
          ms.ExpandManager.Changed = true;
          node.Remove();
          SelectNode(profileRoot);
        }
        else if (node.Tag is ProfileMenuItem)
        {
          DeleteProfileMenuItem();
        }
        else if (node.Tag is AlfaBFunction)
        {
          AlfaExplNode parNode = node.Parent as AlfaExplNode;
          AlfaBFunction fun = (AlfaBFunction)node.Tag;
          if (String.IsNullOrWhiteSpace(ev.Result))
          {
            ev.Message = String.Format(Tr.Translate("Would you like to irrevocably delete the business function {0}?"), fun.Name);
            return;
          }

          // The function is removed from the BusinessFunctions list and also from the view manager
          // itself.
          viewMgr.BusinessFunctions.RemoveObject(fun);
          viewMgr.RemoveObject(fun);
          SetChanges(null);
          node.Remove();
          // The parent node is captured before node.Remove() so that selection can move to it
          // afterwards.
          SelectNode(parNode);
        }
        else if (node.Tag is AlfaObjectDef)
        {
          AlfaExplNode parNode = node.Parent as AlfaExplNode;
          AlfaBFunction fun = parNode.Tag as AlfaBFunction;
          // The item is removed by the node's text. This is the raw item string that
          // CreateBFItemsNodes used as the text, so it matches the stored entry.
          fun.Items.Remove(node.Text);
          SetChanges(fun);
          CreateBFItemsNodes(parNode);
          SelectNode(parNode);
        }
      }
      catch (Exception e)
      {
        ShowErrorMessage(ev, e);
      }
    }

    /// <summary>
    /// Copy runs on every call, so the clipboard is filled on the confirmation pass even if the
    /// deletion is never confirmed.
    /// </summary>
    private void CmCut(PresentationEvent ev)
    {
      CmCopy(ev);
      CmDelete(ev);
    }

    /// <summary>
    /// Serializes the selected object to UTF-8 XML in memory and stores the text in the expand
    /// manager's Clipboard. Tags that match none of the branches leave the clipboard unchanged.
    /// </summary>
    private void CmCopy(PresentationEvent ev)
    {
      try
      {
        AlfaExplNode node = SelectedNode;
        if (node == null || node.Tag == null)
        {
          return;
        }
        if (node.Tag is AlfaUserProfile)
        {
          AlfaUserProfile prof = (AlfaUserProfile)node.Tag;
          // This local MemoryStream named ms hides the model-source member ms inside the block.
          // That is why the clipboard is reached through ModelSource below.
          MemoryStream ms = new MemoryStream(1024);
          AlfaXmlWriter writer = new AlfaXmlWriter(ms, System.Text.Encoding.UTF8);
          writer.WriteStartDocument();
          // Profiles are written with WriteContentXml, which is the counterpart of the
          // ReadContentXml calls in the profile paste helpers.
          prof.WriteContentXml(writer);
          writer.WriteEndDocument();
          writer.Flush();
          // After the flush the stream position is at the end. Rewinding lets the reader return
          // the whole document.
          ms.Position = 0;
          StreamReader sr = new StreamReader(ms, System.Text.Encoding.UTF8);
          string content = sr.ReadToEnd();
          writer.Close();
          ModelSource.ExpandManager.Clipboard = content;
        }
        else if (node.Tag is ProfileMenuItem)
        {
          ProfileMenuItem item = (ProfileMenuItem)node.Tag;
          MemoryStream ms = new MemoryStream(1024);
          AlfaXmlWriter writer = new AlfaXmlWriter(ms, System.Text.Encoding.UTF8);
          writer.WriteStartDocument();
          item.WriteXml(writer);
          writer.WriteEndDocument();
          writer.Flush();
          ms.Position = 0;
          StreamReader sr = new StreamReader(ms, System.Text.Encoding.UTF8);
          string cnt = sr.ReadToEnd();
          writer.Close();
          ModelSource.ExpandManager.Clipboard = cnt;
        }
        else if (node.Tag is IAlfaXmlSerializable)
        {
          // Any other tag implementing IAlfaXmlSerializable is copied the same way, through its
          // WriteXml.
          MemoryStream ms = new MemoryStream(1024);
          AlfaXmlWriter writer = new AlfaXmlWriter(ms, System.Text.Encoding.UTF8);
          writer.WriteStartDocument();
          ((IAlfaXmlSerializable)node.Tag).WriteXml(writer);
          writer.WriteEndDocument();
          writer.Flush();
          ms.Position = 0;
          StreamReader sr = new StreamReader(ms, System.Text.Encoding.UTF8);
          string cnt = sr.ReadToEnd();
          writer.Close();
          ModelSource.ExpandManager.Clipboard = cnt;
        }
      }
      catch (Exception ex)
      {
        ShowErrorMessage(ev, ex);
      }
      
      
    }

    /// <summary>
    /// Turns the clipboard string back into a stream and gives an XML reader to the paste helper
    /// that matches the selected node.
    /// </summary>
    private void CmPaste(PresentationEvent ev)
    {
      AlfaExplNode node = SelectedNode;
      if (node == null) return;

          string xml = ms.ExpandManager.Clipboard;
      if (string.IsNullOrWhiteSpace(xml))
      {
        ShowErrorMessage(ev, Tr.Translate("Clipboard is empty"));
        return;
      }
      MemoryStream stream = null;

      try
      {
        stream = new MemoryStream(1024);
        StreamWriter sw = new StreamWriter(stream, System.Text.Encoding.UTF8);
        sw.Write(xml);
        sw.Flush();
        stream.Position = 0;

       
        XmlTextReader rd = new XmlTextReader(stream);
        // With XmlResolver set to null, the reader does not resolve external DTDs or entities
        // referenced by the pasted text.
        rd.XmlResolver = null;
        if (node == profileRoot)
        {
          PasteInProfileRoot(ev, rd, node);
        }
        else if (node.Tag is AlfaUserProfile)
        {
          PasteInUserProfile(ev, rd, node);
        }
        else if (node.Tag is ProfileMenuItem)
        {
          PasteInMenuItem(ev, rd, node);
        }
        // This second chain is independent of the profile chain above. No node can match both,
        // because bfRoot carries a string Tag and function nodes carry an AlfaBFunction.
        if (node == bfRoot)
        {
          PasteInBusinessFunctionRoot(ev, rd, node);
        }
        else if (node.Tag is AlfaBFunction)
        {
          PasteInBusinessFunction(ev, rd, node);
        }

      }
      catch (Exception e)
      {
        if (!(e is AlfaSolutionException))
        {
          // Exceptions of other types are wrapped in AlfaSolutionException before being shown.
          e = new AlfaSolutionException(e);
        }
        ShowErrorMessage(ev, e);
      }
      finally
      {
        if (stream != null)
        {
          stream.Close();
        }
      }

    }

    /// <summary>
    /// Creates a profile with a unique name derived from "NewProfile", adds its node under
    /// profileRoot, and builds its menu subtree.
    /// </summary>
    private void CmCreateProfile(PresentationEvent ev)
    {
      try
      {
        string name = ms.UserManager.GetProfileUniqueName("NewProfile");
        AlfaUserProfile prof = ms.UserManager.CreateProfile(name);
        ms.ExpandManager.Changed = true;
        AlfaExplNode node = CreateProfileNode(prof);
        node.Tag = prof;
        this.BuildProfileNode(node);
        PrepareTreeUpdate(profileRoot, prof);
      }
      catch (Exception e)
      {
        ShowErrorMessage(ev, e);
      }
    }

    /// <summary>
    /// The mandate is always created with the fixed name "New Mandate". No unique name is derived
    /// here.
    /// </summary>
    private void CmCreateMandate(PresentationEvent ev)
    {
      try
      {
        string name = "New Mandate";
        AlfaMandate mnd = ms.UserManager.CreateMandate(name);
        ms.ExpandManager.Changed = true;
        CreateMandateNode(mnd);
        PrepareTreeUpdate(mandateRoot, mnd);
      }
      catch (Exception e)
      {
        ShowErrorMessage(ev, e);
      }
    }

    /// <summary>
    /// Works from any node inside a profile subtree. It regenerates the profile's default menu and
    /// then rebuilds that profile's node children from the result.
    /// </summary>
    private void CmCreateDefaultProfileMenu(PresentationEvent ev)
    {
      try
      {
        if (SelectedNode == null)
        {
          return;
        }
        AlfaExplNode profileNode = GetProfileNode(SelectedNode);
        if (profileNode == null)
        {
          return;
        }
        AlfaUserProfile prof = (AlfaUserProfile)profileNode.Tag;
        prof.Menu.CreateDefaultMenu(true);
        profileNode.Nodes.Clear();
        this.BuildProfileNode(profileNode);
      
        
        // The change flags are set after the tree update is prepared. An exception earlier in the
        // block leaves them unset.
        PrepareTreeUpdate(profileNode, profileNode);
        prof.Changed = true;
        ms.ExpandManager.Changed = true;
      }
      catch (Exception e)
      {
        ShowErrorMessage(ev, e);
      }
    }

    /// <summary>
    /// With no selection GetProfileNode receives null and returns null, so the method exits before
    /// SelectedNode is dereferenced.
    /// </summary>
    private void CmCreateMenuItem(PresentationEvent ev)
    {
      try
      {
        AlfaExplNode profileNode = GetProfileNode(SelectedNode);
        if (profileNode == null)
        {
          return;
        }
        AlfaUserProfile prof = (AlfaUserProfile)profileNode.Tag;
        // With the profile selected the item becomes a top-level entry. Otherwise the selection
        // must be a menu item and the new item becomes its child.
        if (SelectedNode.Tag is AlfaUserProfile)
        {
          ProfileMenuItem item = prof.AddMenuItem("New Menu Item");
          AlfaExplNode node = profileNode.CreateNode(item.Caption) as AlfaExplNode;
          node.Tag = item;
          node.HasMenu = true;
          SetMenuItemNodeImage(node, item);

          this.PrepareTreeUpdate(profileNode, item);
        }
        else
        {
          ProfileMenuItem selItem = (ProfileMenuItem)SelectedNode.Tag;
          ProfileMenuItem item = selItem.CreateSubItem("Subordinate Menu Item", ProfileMenuItem.Types.Item);
          AlfaExplNode node = this.SelectedNode.CreateNode(item.Caption) as AlfaExplNode;
          node.Tag = item;
          node.HasMenu = true;
          SetMenuItemNodeImage(node, item);
          // The parent's icon is refreshed only when this is its first child, because that is when
          // it turns from a leaf into a submenu.
          if (selItem.Items.Count == 1)
          {
            SetMenuItemNodeImage(SelectedNode, selItem);
          }

          PrepareTreeUpdate(SelectedNode, item);
        }
        prof.Changed = true;
        ms.ExpandManager.Changed = true;
      }
      catch (Exception e)
      {
        ShowErrorMessage(ev, e);
      }
    }

    private void CmCAddMenuSeparator(PresentationEvent ev)
    {
      if (SelectedNode == null)
      {
        return;
      }
      AlfaExplNode profileNode = GetProfileNode(SelectedNode);
      if (profileNode == null)
      {
        return;
      }
      AlfaUserProfile prof = (AlfaUserProfile)profileNode.Tag;
      // The separator is added to the profile's top-level list when the profile is selected, and
      // under the selected menu item otherwise, matching where the tree node is placed.
      ProfileMenuItem item = SelectedNode.Tag is AlfaUserProfile
        ? prof.AddMenuItem(ProfileMenuItem.Types.Separator, "-")
        : ((ProfileMenuItem)SelectedNode.Tag).CreateSubItem("-", ProfileMenuItem.Types.Separator);
      // Both branches attach the new node under SelectedNode and scroll it into view.
      if (SelectedNode.Tag is AlfaUserProfile)
      {
        AlfaExplNode node = this.SelectedNode.CreateNode(item.Caption) as AlfaExplNode;
        node.Tag = item;
        SetMenuItemNodeImage(node, item);
        node.EnsureVisible();
      }
      else
      {
        ProfileMenuItem selItem = (ProfileMenuItem)this.SelectedNode.Tag;
        AlfaExplNode node = this.SelectedNode.CreateNode(item.Caption) as AlfaExplNode;
        node.Tag = item;
        SetMenuItemNodeImage(node, item);
        node.EnsureVisible();
      }
      prof.Changed = true;
      ms.ExpandManager.Changed = true;
    }

    /// <summary>
    /// Adds an item of type Bookmarks captioned "Bookmarks" through prof.AddMenuItem.
    /// FillContextMenu offers this only on profile nodes that do not yet have one.
    /// </summary>
    private void CmCAddBookmarksMenu(PresentationEvent ev)
    {
      if (SelectedNode == null)
      {
        return;
      }
      AlfaExplNode profileNode = GetProfileNode(SelectedNode);
      if (profileNode == null)
      {
        return;
      }
      AlfaUserProfile prof = (AlfaUserProfile)profileNode.Tag;
      ProfileMenuItem item = prof.AddMenuItem(ProfileMenuItem.Types.Bookmarks, "Bookmarks");
      if (SelectedNode.Tag is AlfaUserProfile)
      {
        AlfaExplNode node = this.SelectedNode.CreateNode(item.Caption) as AlfaExplNode;
        node.Tag = item;
        SetMenuItemNodeImage(node, item);
        node.EnsureVisible();
      }
      else
      {
        ProfileMenuItem selItem = (ProfileMenuItem)this.SelectedNode.Tag;
        AlfaExplNode node = this.SelectedNode.CreateNode(item.Caption) as AlfaExplNode;
        node.Tag = item;
        SetMenuItemNodeImage(node, item);
        node.EnsureVisible();
      }
      prof.Changed = true;
      ms.ExpandManager.Changed = true;
    }

    /// <summary>
    /// Removes the selected menu item from its parent's list. That list is the profile's top-level
    /// MenuItems when the parent node is the profile, and otherwise the parent item's Items.
    /// </summary>
    private void DeleteProfileMenuItem()
    {
      AlfaExplNode node = this.SelectedNode;
      AlfaExplNode profileNode = GetProfileNode(node);
      if (profileNode == null)
      {
        return;
      }
      AlfaUserProfile prof = (AlfaUserProfile)profileNode.Tag;
      ProfileMenuItem item = (ProfileMenuItem)node.Tag;
      AlfaExplNode parNode = node.Parent as AlfaExplNode;

      if (parNode.Tag is AlfaUserProfile)
      {
        prof.MenuItems.Remove(item);
      }
      else
      {
        ((ProfileMenuItem)parNode.Tag).Items.Remove(item);
        // The parent's image is recomputed, since it may have just lost its last child.
        SetMenuItemNodeImage(parNode, (ProfileMenuItem)parNode.Tag);
      }
      prof.Changed = true;
      ms.ExpandManager.Changed = true;
     
      // The tree node is removed only after the model and the change flags are updated.
      node.Remove();

      PrepareTreeUpdate(parNode, parNode.Tag);
    }

    /// <summary>
    /// Reads the whole clipboard document and keeps only the profile built from the last
    /// AlfaUserProfile element reached. If none is found, it throws with pasteErrorMsg.
    /// </summary>
    private void PasteInProfileRoot(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      AlfaUserProfile prof = null;
      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element)
        {
          if (xmlReader.Name == "AlfaUserProfile")
          {
            prof = new AlfaUserProfile();
            prof.ReadContentXml(xmlReader);
          }
        }
      }
      if (prof == null)
      {
        throw new AlfaSolutionException(pasteErrorMsg);
      }
      // The pasted profile never keeps its own name. It gets a unique name derived from "New
      // Profile".
      prof.Name = ms.UserManager.GetProfileUniqueName("New Profile");
      ms.UserManager.Profiles.Add(prof);
      prof.Changed = true;
      ms.ExpandManager.Changed = true;
      AlfaExplNode node = CreateProfileNode(prof);
      node.Tag = prof;
      BuildProfileNode(node);
      PrepareTreeUpdate(aNode, prof);
    }

    /// <summary>
    /// A pasted profile overwrites the content of the selected profile but keeps its current name.
    /// A pasted MenuItem is appended as a top-level item. The first matching element decides the
    /// outcome.
    /// </summary>
    private void PasteInUserProfile(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      AlfaUserProfile prof = (AlfaUserProfile)aNode.Tag;
      AlfaExplNode parNode = aNode.Parent as AlfaExplNode;
      string profName = prof.Name;
      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element)
        {
          if (xmlReader.Name == "AlfaUserProfile")
          {
            prof.ReadContentXml(xmlReader);
            prof.Name = profName;
            prof.Changed = true;
            ms.ExpandManager.Changed = true;
            BuildProfileNode(aNode);
            this.PrepareTreeUpdate(parNode, prof);
            return;
          }
          else if (xmlReader.Name == "MenuItem")
          {
            ProfileMenuItem item = new ProfileMenuItem();
            item.ReadXml(xmlReader);
            prof.MenuItems.Add(item);
            prof.Changed = true;
            ms.ExpandManager.Changed = true;
            BuildProfileNode(aNode);
            this.PrepareTreeUpdate(parNode, item);
            return;
          }
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Counts the steps from aNode up to the nearest profile node. An item directly under a profile
    /// gives (1, profile), its child gives (2, profile), and no profile ancestor gives (-1, null).
    /// </summary>
    private (int,AlfaUserProfile) GetLevelsToAlfaUserProfileNode(IAlfaExplNode aNode, int level = 0)
    {
      AlfaUserProfile p = aNode.Tag as AlfaUserProfile;
      if (p != null)
      {
        return (level,p);
      }
      if (aNode.Parent != null)
      {
        ++level;
        return GetLevelsToAlfaUserProfileNode(aNode.Parent,level);
      }
      return (-1,null);
    }

    /// <summary>
    /// Pastes a menu item as the last child of the selected item, within the depth limit
    /// ProfileMenuItem.MAX_USER_PROFILE_ITEM_SUBLEVELS.
    /// </summary>
    private void PasteInMenuItem(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      if (! (aNode.Tag is ProfileMenuItem))
      {
        return;
      }

      AlfaUserProfile prof = null;
      // subLevels is the selected item's distance from its profile node. It stays 1 when the
      // parent node is the profile itself.
      int subLevels = 1;
      if (aNode.Parent.Tag is AlfaUserProfile)
      {
        prof = (AlfaUserProfile)aNode.Parent.Tag;
      }
      else
      {
        var levelsToUserProfile = GetLevelsToAlfaUserProfileNode(aNode);
        // Pasting is refused outright if the selected item already sits deeper than the limit.
        if(levelsToUserProfile.Item1 > ProfileMenuItem.MAX_USER_PROFILE_ITEM_SUBLEVELS)
        {
          throw new AlfaSolutionException(Tr.Translate(AlfaError.EXPAND_PASTE_MAX_USERPROFILEITEM_SUBLEVELS));
        }
        subLevels = levelsToUserProfile.Item1;
        prof = levelsToUserProfile.Item2;
      }
      string profName = prof.Name;
      ProfileMenuItem selectedNode = (ProfileMenuItem)aNode.Tag;
      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element)
        {
          if (xmlReader.Name == "MenuItem")
          {
            ProfileMenuItem item = new ProfileMenuItem();
            item.ReadXml(xmlReader);

            // The condition reduces to GetDepth() + subLevels > MAX_USER_PROFILE_ITEM_SUBLEVELS.
            // With a limit M and a selected item at level 2, a pasted item whose GetDepth() is d
            // is rejected when d + 2 > M.
            if(item.GetDepth()+1+ subLevels > ProfileMenuItem.MAX_USER_PROFILE_ITEM_SUBLEVELS+1)
            {
              throw new AlfaSolutionException(Tr.Translate(AlfaError.EXPAND_PASTE_MAX_USERPROFILEITEM_SUBLEVELS));
            }
            selectedNode.Items.Add(item);
            prof.Changed = true;
            ms.ExpandManager.Changed = true;
            string caption = GetMenuItemCaption(item);
            AlfaExplNode n = aNode.CreateNode(caption) as AlfaExplNode;
            n.Tag = item;
            n.HasMenu = true;
            SetMenuItemNodeImage(n, item);
            ProfileMenuItem mi = aNode.Tag as ProfileMenuItem;
            if (mi != null)
            {
              // The selected item may have just gained its first child, so its image is
              // recomputed.
              SetMenuItemNodeImage(aNode, mi);
            }
              
            // The pasted item's own subtree is mirrored under its new node by the recursive
            // builder.
            for (int i = 0; i < item.Items.Count; i++)
            {
              this.BuildMenuItemNode(n, item.Items[i], null);
            }
            this.PrepareTreeUpdate(aNode, item);
            return;
          }
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Adds the first AlfaBFunction found in the clipboard as a new function under a unique name,
    /// then rebuilds both function folders.
    /// </summary>
    private void PasteInBusinessFunctionRoot(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      AlfaViewManager vm = ModelSource.ViewManager;


      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element)
        {
          if (xmlReader.Name == "AlfaBFunction")
          {
            AlfaBFunction fun = new AlfaBFunction();
            fun.ReadXml(xmlReader);
            // The copied TechInfo is reset as newly created before the function joins the list.
            fun.TechInfo.ChangeTechInfoAsCreated(false);
            fun.Name = vm.GetBusinessFunctionUniqueName(fun.Name);
            vm.BusinessFunctions.Add(fun);
            vm.BusinessFunctions.Sort();
            this.SetChanges(fun);
            this.RescanBusinessFunctions();
            this.PrepareTreeUpdate(bfRoot, fun);
            return;
          }
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Replaces the selected function's definition with the pasted one. It asks for confirmation
    /// first, when the first AlfaBFunction element is reached. The confirmed repeat call comes back
    /// through CmPaste with a fresh reader.
    /// </summary>
    private void PasteInBusinessFunction(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      AlfaBFunction fun = (AlfaBFunction)aNode.Tag;
      AlfaExplNode parNode = aNode.Parent as AlfaExplNode;
      AlfaViewManager vm = ModelSource.ViewManager;
      string funName = fun.Name;
      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element)
        {
          if (xmlReader.Name == "AlfaBFunction")
          {
            if (String.IsNullOrWhiteSpace(ev.Result))
            {
              ev.Message = Tr.Translate("Would you like to replace the business function definition?");
              return;
            }
            AlfaBFunction fun2 = new AlfaBFunction();
            fun2.ReadXml(xmlReader);
            // The replacement keeps the old function's name, Reference and TechInfo object, and
            // ChangeTechInfo is then applied to that shared TechInfo.
            fun2.Name = funName;
            fun2.Reference = fun.Reference;
            fun2.TechInfo = fun.TechInfo;
            fun2.TechInfo.ChangeTechInfo();
            int index = vm.BusinessFunctions.IndexOfObject(fun);
            // Inserting at the old index pushes the old function one place down, so RemoveAt(index
            // + 1) removes exactly it. For example, with the old function at 3, the new one lands
            // at 3, the old moves to 4 and is removed.
            vm.BusinessFunctions.Insert(index, fun2);
            vm.BusinessFunctions.RemoveAt(index + 1);
            aNode.Tag = fun2;
            SetChanges(fun2);
            this.RescanBusinessFunctions();
            this.PrepareTreeUpdate(bfRoot, fun2);
            return;
          }
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Adds a function with a unique name derived from "BF_" under the selected node. When that
    /// node is a standard group, the group's text becomes the function's Group.
    /// </summary>
    private void CmNewFunction(PresentationEvent ev)
    {
      try
      {
        AlfaViewManager viewMgr = ModelSource.ViewManager;
        AlfaExplNode node = SelectedNode;
        AlfaBFunction fun = new AlfaBFunction();
        fun.Name = viewMgr.GetBusinessFunctionUniqueName("BF_");
        viewMgr.BusinessFunctions.Add(fun);
        // The list is sorted before Group is set and before the node is created. The new node is
        // simply appended to the selected node's children.
        viewMgr.BusinessFunctions.Sort();
        if (node.Tag is string && ((string)node.Tag).Equals("BFGroup"))
        {
          fun.Group = node.Text;
        }
        AlfaExplNode n = node.CreateNode(fun.Name) as AlfaExplNode;
        n.Tag = fun;
        n.HasMenu = true;
        n.Picture = "BusinessFunction";
        if (fun.Accessibility == AlfaAccessibility.Private)
        {
          n.Picture = "BusinessFunction_private";
        }
        else if (fun.Accessibility == AlfaAccessibility.Protected)
        {
          n.Picture = "BusinessFunction_protected";
        }
        else if (fun.Accessibility == AlfaAccessibility.Public)
        {
          n.Picture = "BusinessFunction_public";
        }
        
        this.SetChanges(fun);
        PrepareTreeUpdate(node, fun);
      }
      catch (Exception e)
      {
        ShowErrorMessage(ev, e);
      }
    }

    /// <summary>
    /// Creates a Public, Visible, SwitchOnce function of type CustomExplorer.
    /// RescanBusinessFunctions therefore treats it as non-standard and places it under
    /// customBFRoot.
    /// </summary>
    private void CmNewCustomExplorer(PresentationEvent ev)
    {
      try
      {
        AlfaViewManager viewMgr = ModelSource.ViewManager;
        AlfaExplNode node = SelectedNode;
        AlfaBFunction fun = new AlfaBFunction();
        fun.Accessibility = AlfaAccessibility.Public;
        fun.UsageType = FunctionUsageType.SwitchOnce;
        fun.Visibility = Visibility.Visible;
        fun.FunctionType = BusinessFunctionType.CustomExplorer;
        fun.Name = viewMgr.GetBusinessFunctionUniqueName("BF_");
        viewMgr.BusinessFunctions.Add(fun);
        viewMgr.BusinessFunctions.Sort();
        // Only a custom group node passes its text on as the Group. On customBFRoot the function
        // stays ungrouped.
        if (node.Tag is string && ((string)node.Tag).Equals("CBFGroup"))
        {
          fun.Group = node.Text;
        }
        AlfaExplNode n = node.CreateNode(fun.Name) as AlfaExplNode;
        n.Tag = fun;
        n.HasMenu = true;
        n.Picture = "BusinessFunction";
        if (fun.Accessibility == AlfaAccessibility.Private)
        {
          n.Picture = "BusinessFunction_private";
        }
        else if (fun.Accessibility == AlfaAccessibility.Protected)
        {
          n.Picture = "BusinessFunction_protected";
        }
        else if (fun.Accessibility == AlfaAccessibility.Public)
        {
          n.Picture = "BusinessFunction_public";
        }

        this.SetChanges(fun);
        PrepareTreeUpdate(node, fun);
      }
      catch (Exception e)
      {
        ShowErrorMessage(ev, e);
      }
    }

    /// <summary>
    /// Removes the selected item string from the parent function's Items and drops its node
    /// directly. FillContextMenu offers this command only for item nodes under a function, in
    /// design mode.
    /// </summary>
    private void CmRemoveView(PresentationEvent ev)
    {
      if (SelectedNode == null)
      {
        return;
      }
      AlfaExplNode parNode = this.SelectedNode.Parent as AlfaExplNode;
      AlfaViewManager viewMgr = ModelSource.ViewManager;
      AlfaBFunction fun = (AlfaBFunction)SelectedNode.Parent.Tag;
      fun.Items.Remove(SelectedNode.Text);
      parNode.Nodes.Remove(SelectedNode);
      this.SetChanges(fun);
      PrepareTreeUpdate(parNode, fun);
    }

    /// <summary>
    /// Writes functions to an XML file in the temporary folder, named from the node text plus the
    /// current day, month and year, as Text_DD_MM_YYYY.xml. The path goes into tmpFiles and
    /// ev.Result before anything is written.
    /// </summary>
    private void CmSaveAs(PresentationEvent ev)
    {
      AlfaXmlWriter writer = null;
      try
      {
        AlfaViewManager viewMgr = ms.ViewManager;
        AlfaExplNode node = SelectedNode;
        DateTime d = DateTime.Today;
        // D2 pads the day and month to two digits, so day 5 becomes "05".
        string dt = d.Day.ToString("D2") + "_" + d.Month.ToString("D2") + "_" + d.Year.ToString();
        string name = node.Text + "_" + dt + ".xml";
        name = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, name);
        tmpFiles.Add(name);
        ev.Result = name;
        if (node == bfRoot || node == customBFRoot)
        {
          writer = new AlfaXmlWriter(name, System.Text.Encoding.UTF8); 
          writer.WriteStartDocument();
          writer.WriteStartElement("BriritorViewModel");
          for (int i = 0; i < viewMgr.BusinessFunctions.Count; i++)
          {
            AlfaBFunction fun = viewMgr.BusinessFunctions[i];
            // bfRoot exports only Standard functions and customBFRoot exports only the others, all
            // wrapped in one BriritorViewModel element.
            if ((node == bfRoot && fun.FunctionType == BusinessFunctionType.Standard) || (node == customBFRoot && fun.FunctionType != BusinessFunctionType.Standard))
            {
              fun.WriteXml(writer);
            }
          }   
          writer.WriteEndElement();
          writer.WriteEndDocument();
          writer.Flush();
        }
        else if (node.Tag is string && (((string)node.Tag).Equals("BFGroup") || ((string)node.Tag).Equals("CBFGroup")))
        {
          writer = new AlfaXmlWriter(name, System.Text.Encoding.UTF8);
          writer.WriteStartDocument();
          writer.WriteStartElement("BriritorViewModel");
          for (int i = 0; i < viewMgr.BusinessFunctions.Count; i++)
          {
            AlfaBFunction fun = viewMgr.BusinessFunctions[i];
            // A group exports every function whose Group equals its text, of either function type.
            if (fun.Group.Equals(node.Text))
            {
              fun.WriteXml(writer);
            }
          }
          writer.WriteEndElement();
          writer.WriteEndDocument();
          writer.Flush();
        }
        else if (node.Tag is AlfaBFunction)
        {
          writer = new AlfaXmlWriter(name, System.Text.Encoding.UTF8);
          writer.WriteStartDocument();
          writer.WriteStartElement("BriritorViewModel");
          ((AlfaBFunction)node.Tag).WriteXml(writer);
          writer.WriteEndElement();
          writer.WriteEndDocument();
          writer.Flush();
        }
        // Node types outside these branches write no file, but ev.Result already holds the path.
        return;
      }
      catch (Exception e)
      {
        ShowErrorMessage(ev, e);
        return;
      }
      finally
      {
        if (writer != null)
        {
          writer.Close();
        }
      }
    }

    /// <summary>
    /// Replaces every business function with those read from aStream. It then rebuilds the folders
    /// and selects bfRoot, or customBFRoot when bfRoot does not exist.
    /// </summary>
    public void CmReadFromFile(PresentationEvent ev, Stream aStream)
    {
      try
      {
        AlfaExplNode node = SelectedNode;
        AlfaViewManager viewMgr = ms.ViewManager;
        XmlTextReader reader = new XmlTextReader(new StreamReader(aStream, System.Text.Encoding.UTF8));
        reader.XmlResolver = null;

         // Iterating from the end keeps the remaining indices valid, even if RemoveObject also
         // drops the entry from BusinessFunctions.
         for (int i = viewMgr.BusinessFunctions.Count-1; i >=0 ; i--)
         {
           viewMgr.RemoveObject(viewMgr.BusinessFunctions[i]);
         }
         viewMgr.BusinessFunctions.Clear();
         // EmptyBySave is reset before the new content is read.
         viewMgr.EmptyBySave = false;
        viewMgr.ReadBusinessModelXml(reader);
        this.RescanBusinessFunctions();
        this.SetChanges(null);
        if (bfRoot != null)
        {
          this.SelectNode(bfRoot);

        } else
        {
          this.SelectNode(customBFRoot);

        }
      }
      catch (Exception e)
      {
        ShowErrorMessage(ev, e);
      }
    }
    /// <summary>
    /// Reads aStream into a separate view manager first, then merges its content into the current
    /// one with MergeContent. Existing functions are not cleared beforehand.
    /// </summary>
    public void CmMergeFromFile(PresentationEvent ev, Stream aStream)
    {
      try
      {
        AlfaExplNode node = SelectedNode;
        AlfaViewManager viewMgr = ms.ViewManager;
        XmlTextReader reader = new XmlTextReader(new StreamReader(aStream, System.Text.Encoding.UTF8));
        reader.XmlResolver = null;


        AlfaViewManager nv = new AlfaViewManager(AlfaRunTimeEnv.ModelSource);
        nv.ReadXml(reader);

        viewMgr.MergeContent(nv);

        this.RescanBusinessFunctions();
        this.SetChanges(null);
        if (bfRoot != null)
        {
          this.SelectNode(bfRoot);

        }
        else
        {
          this.SelectNode(customBFRoot);

        }
      }
      catch (Exception e)
      {
        ShowErrorMessage(ev, e);
      }
    }

    /// <summary>
    /// Builds a three-column dataset of name, caption and usage type, one row per business
    /// function, and shows it through the usage editor.
    /// </summary>
    private void CmShowBFReport(PresentationEvent ev)
    {
      try
      {
        AlfaViewManager vm = ModelSource.ViewManager;
        AlfaDataSet ds = ModelSource.Context.CreateDataSet();  
        ds.AddColumn("Function", AlfaValueType.String, true);
        ds.AddColumn("Caption", AlfaValueType.String, true);
        ds.AddColumn("UsageType", AlfaValueType.String, true);
        ds.Info = new AlfaDataSetInfo();
        ds.Info.CreateColInfo(Tr.Translate("Function Name"), ds.GetColIndex("Function"));
        ds.Info.CreateColInfo(Tr.Translate("Caption"), ds.GetColIndex("Caption"));
        ds.Info.CreateColInfo(Tr.Translate("Usage Type"), ds.GetColIndex("UsageType"));

        for (int i = 0; i < vm.BusinessFunctions.Count; i++)
        {
          AlfaBFunction fun = vm.BusinessFunctions[i];
          // Each iteration adds exactly one row to a dataset that starts empty, so row index i
          // matches function index i in PutValue.
          ds.AddEmptyRow();
          ds.PutValue(i,"Function",fun.Name);
          ds.PutValue(i, "Caption", fun.Caption);
          ds.PutValue(i,"UsageType",fun.UsageType.ToString());

        }
        // The dataset is published under EXP_ShowUsage before the edit event that names that key
        // is created.
        View.Globals["EXP_ShowUsage"] = ds;
        CreateEditEvent(ev, "CmShowObjectUsage", "EXP_ShowUsage", DefaultEditorType.SimpleEditor, true);
      }
      catch (Exception e)
      {
        ShowErrorMessage(ev, e);
      }
    }

    #endregion
    /// <summary>
    /// Completing the start assistant needs no action in this designer.
    /// </summary>
    protected override void StartAssistant_Complete(PresentationEvent e)
    {
    }

    /// <summary>
    /// This override does nothing. Business functions are merged through CmMergeFromFile instead.
    /// </summary>
    protected override void MergeFromFile(AlfaStrArray files, bool bReplace = false)
    {
    }
  }
}
