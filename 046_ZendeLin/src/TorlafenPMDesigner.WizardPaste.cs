/*
 * These methods paste clipboard XML into a designer tree of view schemes, GUI schemes, object
 * views, cockpits, secondary views, text templates and wizards. Each one reads the XmlReader
 * forward to the first element it handles and skips all other nodes. A branch that overwrites an
 * existing definition first sets ev.Message and returns while ev.Result is blank, and acts only on
 * a later call. A branch that adds something builds a new object, usually under a unique name.
 * Each change then goes through SetChanges and a rescan or tree update. A reader that runs out
 * with no match ends in an AlfaSolutionException with pasteErrorMsg.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Xml;
using ZendeLin.ExpandWeb_Old;

namespace ZendeLin
{
  public partial class AlfaPMDesigner : ExpandDesignerBase_OLD
  {
    #region View Scheme

    /// <summary>
    /// Replaces the view scheme on the selected node with the first TorlafenViewScheme element from
    /// the clipboard XML. The call runs twice: first with an empty ev.Result, when it only sets the
    /// confirmation message and returns, then again once the user has answered.
    /// </summary>
    private void PasteInViewScheme(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      // The node's Tag must be an AlfaViewScheme, or the cast throws. The name is captured here,
      // before ReadXml can overwrite it.
      AlfaViewScheme aDef = (AlfaViewScheme)aNode.Tag;
      string sName = aDef.Name;
      // The tech info is wrapped in a new IxviDexInfo now, while it still holds the values from
      // before the paste, so it can be put back after ReadXml.
      IxviDexInfo techInfo = new IxviDexInfo(aDef.TechInfo);

      // Only the first element named AlfaViewScheme is used; nodes before it are skipped and
      // anything after it is never read.
      while (xmlReader.Read())
      {
        if ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name == "AlfaViewScheme"))
        {
          // Any non-blank Result, whatever its text, lets the replacement go ahead; a blank one
          // returns before aDef is touched.
          if (string.IsNullOrWhiteSpace(ev.Result))
          {
            ev.Message = Tr.Translate("Would you like to replace the view scheme definition?");
            return;
          }
          // ReadXml overwrites the definition in place; restoring Name and TechInfo afterwards
          // keeps the node's identity, and ChangeTechInfo then marks that kept tech info as
          // changed.
          aDef.ReadXml(xmlReader);
          aDef.Name = sName;
          aDef.TechInfo = techInfo;
          aDef.TechInfo.ChangeTechInfo();
          // In design light mode the pasted values are overridden, so the scheme always ends up
          // ReadOnly and Visible there.
          if (IsDesignLightMode)
          {
            aDef.Accessibility = AlfaAccessibility.ReadOnly;
            aDef.Visibility = QuanoLix.Visibility.Visible;
          }
          // Order matters here: the change is recorded first, then the scheme's subtree is
          // rebuilt, then the tree update under viewSchemeRoot is prepared for the changed object.
          SetChanges(aDef);
          RescanViewScheme(aDef);
          PrepareTreeUpdate(viewSchemeRoot, aDef);
          return;
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    #endregion View Scheme

    #region Styles

    /// <summary>
    /// Works in two modes chosen by the node. Pasting on styleRoot creates a new AlfaGuiScheme
    /// named by GetNewName and adds it with no confirmation. Pasting on an existing scheme node
    /// replaces that scheme in place, after confirmation.
    /// </summary>
    private void PasteInStyleObject(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      AlfaViewManager viewManager = ModelSource.ViewManager;
      AlfaGuiScheme guiScheme = null;
      bool bRoot = (aNode == styleRoot);
      if (bRoot)
      {
        guiScheme = new AlfaGuiScheme(AlfaGuiScheme.GetNewName());
      }
      else
      {
        guiScheme = (AlfaGuiScheme)aNode.Tag;
      }
      // These values come from the scheme before the paste, which in the root case is the freshly
      // created one, so the new scheme keeps its generated name and default flag.
      string sName = guiScheme.Name;
      bool bDefault = guiScheme.Default;
      AlfaAccessibility accessibility = guiScheme.Accessibility;
      QuanoLix.Visibility visibility = guiScheme.Visibility;
      IxviDexInfo techInfo = new IxviDexInfo(guiScheme.TechInfo);

      bool bReplaced = false;
      while (xmlReader.Read())
      {
        if ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name == "AlfaGuiScheme"))
        {
          // Only a replacement asks for confirmation; adding under the root overwrites nothing.
          if ((aNode != styleRoot) && string.IsNullOrWhiteSpace(ev.Result))
          {
            ev.Message = Tr.Translate("Would you like to replace the GUI scheme definition?");
            return;
          }

          guiScheme.ReadXml(xmlReader);
          guiScheme.Name = sName;
          // The previous Default flag is put back, so a paste cannot change which scheme is the
          // default.
          guiScheme.Default = bDefault;
          guiScheme.TechInfo = techInfo;
          guiScheme.TechInfo.ChangeTechInfo();

          // New schemes take accessibility and visibility from the XML, except in light mode. An
          // existing scheme gets its previous values back, so the paste never changes them.
          if (bRoot)
          {
            if (IsDesignLightMode)
            {
              guiScheme.Accessibility = AlfaAccessibility.ReadOnly;
              guiScheme.Visibility = QuanoLix.Visibility.Visible;
            }
          }
          else
          {
            guiScheme.Accessibility = accessibility;
            guiScheme.Visibility = visibility;
          }

          SetChanges(guiScheme);

          // A new scheme must be added to GuiSchemes before the root is rescanned. For a replaced
          // scheme, the node and a changed-grid flag are recorded in state instead.
          if (bRoot)
          {
            viewManager.GuiSchemes.Add(guiScheme);
            RescanStylesRoot();
          }
          else
          {
            state.GridChanged = true;
            state.Node = aNode;
          }

          PrepareTreeUpdate(styleRoot, guiScheme);

          // Unlike the other methods, this one uses a flag and break rather than return, so the
          // error below is thrown only when no AlfaGuiScheme element was found.
          bReplaced = true;
        }

        if (bReplaced)
          break;
      }

      if (!bReplaced)
        throw new AlfaSolutionException(pasteErrorMsg);
    }

    #endregion Styles

    #region Object View

    /// <summary>
    /// Adds the first TorlafenObjectView from the clipboard as a new view in the group given by
    /// aGroup. Nothing is replaced, so no confirmation is asked.
    /// </summary>
    private void PasteInObjectViewRoot(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode, string aGroup)
    {
      // The pasted view is always added as a new entry, so the XML's name and group do not have to
      // match anything already present.
      AlfaViewManager viewManager = ModelSource.ViewManager;

      while (xmlReader.Read())
      {
        if ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name == "AlfaObjectView"))
        {
          AlfaObjectViewDef ov = new AlfaObjectViewDef();
          ov.ReadXml(xmlReader);
          // GetObjectViewUniqueName takes the pasted name as its base, so pasting the same view
          // twice gives two distinct views.
          ov.Name = viewManager.GetObjectViewUniqueName(ov.Name);
          ov.Group = aGroup;
          // The tech info read from the XML is marked as newly created, since the definition is
          // new to this model.
          ov.TechInfo.ChangeTechInfoAsCreated(false);
          if (IsDesignLightMode)
          {
            ov.Accessibility = AlfaAccessibility.ReadOnly;
            ov.Visibility = QuanoLix.Visibility.Visible;
          }

          viewManager.ObjectViews.Add(ov);
          // The list is sorted after each add, so the new view takes its sorted place rather than
          // the end.
          viewManager.ObjectViews.Sort();
          SetChanges(ov);
          RescanObjectViews(ov);
          PrepareTreeUpdate(objectViewRoot, ov);
          return;
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Acts on the first recognised element. AlfaObjectView replaces the whole definition after
    /// confirmation. AlfaWorkSpace, AlfaViewEntry, AlfaObjectCockpit and Button each add a child
    /// without asking. Every branch returns, so at most one element is applied.
    /// </summary>
    private void PasteInObjectView(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      AlfaViewManager viewManager = ModelSource.ViewManager;
      AlfaObjectViewDef objView = (AlfaObjectViewDef)aNode.Tag;
      // Name and tech info are captured here, but only the AlfaObjectView replacement branch
      // restores them.
      string sName = objView.Name;
      IxviDexInfo techInfo = new IxviDexInfo(objView.TechInfo);

      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element)
        {
          if (xmlReader.Name == "AlfaObjectView")
          {
            if (string.IsNullOrWhiteSpace(ev.Result))
            {
              ev.Message = Tr.Translate("Would you like to replace the object view definition?");
              return;
            }

            objView.ReadXml(xmlReader);
            objView.Name = sName;
            objView.TechInfo = techInfo;
            objView.TechInfo.ChangeTechInfo();
            if (IsDesignLightMode)
            {
              objView.Accessibility = AlfaAccessibility.ReadOnly;
              objView.Visibility = QuanoLix.Visibility.Visible;
            }
            SetChanges(objView);
            // After the rescan the node is selected, scrolled into view and expanded, so the
            // replaced content shows at once.
            RescanObjectViewNode(aNode, objView);
            SelectNode(aNode);
            aNode.EnsureVisible();
            aNode.IsExpanded = true;
            return;
          }
          else if (xmlReader.Name == "AlfaWorkSpace")
          {
            // The workspace becomes a model-wide workspace under a unique name, and only then is
            // it referenced from this view.
            AlfaWorkSpaceDef aWorkSpaceDef = new AlfaWorkSpaceDef();
            aWorkSpaceDef.ReadXml(xmlReader);
            aWorkSpaceDef.Name = viewManager.GetWorkSpaceUniqueName(aWorkSpaceDef.Name);
            aWorkSpaceDef.TechInfo.ChangeTechInfoAsCreated(false);
            viewManager.WorkSpaces.Add(aWorkSpaceDef);
            SetChanges(aWorkSpaceDef);

            AlfaViewEntry anEntry = new AlfaViewEntry();
            anEntry.Type = AlfaViewEntry.Types.Workspace;
            // The entry must use the name as it is after GetWorkSpaceUniqueName. If the pasted
            // name was already taken, the workspace is renamed, and the entry has to point at that
            // new name.
            anEntry.Name = aWorkSpaceDef.Name;
            objView.Entries.Add(anEntry);
            SetChanges(objView);

            RescanObjectViewNode(aNode, objView);
            SelectNode(aNode);
            aNode.EnsureVisible();
            aNode.IsExpanded = true;
            return;
          }
          else if (xmlReader.Name == "AlfaViewEntry")
          {
            AlfaViewEntry entry = new AlfaViewEntry();
            entry.ReadXml(xmlReader);

            // The entry is only read here; adding it and refreshing the tree are left to
            // PasteViewEntry, which gets the same event and node.
            PasteViewEntry(ev, entry, aNode);
            return;
          }
          else if (xmlReader.Name == "AlfaObjectCockpit")
          {
            AlfaObjectCockpitDef cockpit = new AlfaObjectCockpitDef();
            cockpit.ReadXml(xmlReader);
            // The class check runs before anything is added, so a cockpit for another class leaves
            // objView unchanged and raises an error instead.
            if (objView.ClassName != cockpit.ClassName)
            {
              throw new AlfaSolutionException(Tr.Translate("The cockpit and the object view are defined for different classes."));
            }

            // The pasted cockpit's name is discarded and replaced by GetUniqueCockpitName, so it
            // cannot clash with the view's existing cockpits.
            cockpit.Name = objView.GetUniqueCockpitName();
            objView.Cockpits.Add(cockpit);
            SetChanges(objView);

            CreateObjectCockpitNode(aNode, cockpit, cockpit);
            SelectNode(aNode);
            aNode.EnsureVisible();
            aNode.IsExpanded = true;
            return;
          }
          else if (xmlReader.Name == "Button")
          {
            AlfaButton button = new AlfaButton();
            button.ReadXml(xmlReader);
            // Buttons are appended as read; no name check is made.
            objView.Buttons.Add(button);
            SetChanges(objView);

            RescanObjectViewNode(aNode, objView);
            SelectNode(aNode);
            aNode.EnsureVisible();
            aNode.IsExpanded = true;
            return;
          }
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    #endregion Object View

    #region Object Cockpit

    private void PasteInObjectCockpit(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      // The cockpit's parent tree node must carry the object view that owns it; both casts throw
      // if the tree has another shape.
      AlfaObjectCockpitDef cockpit = (AlfaObjectCockpitDef)aNode.Tag;
      AlfaObjectViewDef objView = (AlfaObjectViewDef)((AlfaExplNode)aNode.Parent).Tag;
      string sName = cockpit.Name;
      IxviDexInfo techInfo = new IxviDexInfo(cockpit.TechInfo);

      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element)
        {
          if (xmlReader.Name == "AlfaObjectCockpit")
          {
            if (string.IsNullOrWhiteSpace(ev.Result))
            {
              ev.Message = Tr.Translate("Would you like to replace the cockpit definition?");
              return;
            }

            cockpit.ReadXml(xmlReader);
            cockpit.Name = sName;
            cockpit.TechInfo = techInfo;
            // After the in-place overwrite and the restored name and tech info, the change is
            // recorded on the owning object view.
            SetChanges(objView);
            RescanObjectCockpitNode(aNode, cockpit);
            SelectNode(aNode);
            return;
          }
          else if (xmlReader.Name == "SecondaryViewDef")
          {
            // The graphic view is looked up from this.SelectedNode, not from aNode. The new
            // secondary view is named from the cockpit's name made unique within that view, so the
            // pasted name is not kept.
            AlfaViewDef graphicView = GetGraphicView(this.SelectedNode);
            SecondaryViewDef item = new SecondaryViewDef(graphicView);
            item.ReadXml(xmlReader);
            item.Name = graphicView.GetUniqueSecondaryViewName(cockpit.Name);
            graphicView.SecondaryViews.Add(item);
            // Both the graphic view that now holds the item and the cockpit are marked changed.
            SetChanges(graphicView);
            SetChanges(cockpit);

            RescanObjectCockpitNode(aNode, cockpit);
            SelectNode(aNode);
            return;
          }
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    #endregion Object Cockpit

    #region Secondary View

    /// <summary>
    /// The parent node decides who owns the secondary view. Under a cockpit, the grandparent is its
    /// object view. Under a wizard step, the grandparent is the wizard. Directly under a wizard,
    /// the parent is the wizard. Any other parent falls through to the error.
    /// </summary>
    private void PasteInSecondaryView(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      SecondaryViewDef item = (SecondaryViewDef)aNode.Tag;
      AlfaExplNode pNode = (AlfaExplNode)aNode.Parent;
      if (pNode.Tag is AlfaObjectCockpitDef)
      {
        AlfaObjectCockpitDef of = (AlfaObjectCockpitDef)pNode.Tag;
        pNode = (AlfaExplNode)aNode.Parent.Parent;

        AlfaObjectViewDef objView = (AlfaObjectViewDef)pNode.Tag;
        // The item is overwritten in place, and its old name is put back after ReadXml.
        string name = item.Name;

        while (xmlReader.Read())
        {
          if ((xmlReader.NodeType != XmlNodeType.Element) || (xmlReader.Name != "SecondaryViewDef"))
          {
            continue;
          }

          if (string.IsNullOrWhiteSpace(ev.Result))
          {
            ev.Message = Tr.Translate("Would you like to replace the secondary view definition?");
            return;
          }

          // The graphic view is taken from the selected node only once the user has confirmed,
          // just before the overwrite.
          AlfaViewDef graphicView = GetGraphicView(this.SelectedNode);
          item.ReadXml(xmlReader);
          item.Name = name;
          SetChanges(graphicView);
          SetChanges(item);
          SetChanges(objView);

          SelectNode(aNode);
          return;
        }
      }
      else if (pNode.Tag is AlfaWizardStep || pNode.Tag is AlfaWizardDef)
      {
        AlfaWizardStep step = null;
        // With a step as parent, pNode is moved up one level, so the wizard check below looks at
        // the step's parent. With a wizard as parent, step stays null and pNode is already the
        // wizard node.
        if (pNode.Tag is AlfaWizardStep)
        {
          step = (AlfaWizardStep)pNode.Tag;
          pNode = (AlfaExplNode)aNode.Parent.Parent;
        }
        AlfaWizardDef wizard = null;
        if (pNode.Tag is AlfaWizardDef)
        {
          wizard = (AlfaWizardDef)pNode.Tag;
        }
        string name = item.Name;

        while (xmlReader.Read())
        {
          if ((xmlReader.NodeType != XmlNodeType.Element) || (xmlReader.Name != "SecondaryViewDef"))
          {
            continue;
          }

          if (string.IsNullOrWhiteSpace(ev.Result))
          {
            ev.Message = Tr.Translate("Would you like to replace the secondary view definition?");
            return;
          }

          item.ReadXml(xmlReader);
          item.Name = name;
          SetChanges(wizard);
          SetChanges(item);
          // The step is marked changed only when the secondary view hangs under a step.
          if (step != null)
            SetChanges(step);

          SelectNode(aNode);
          return;
        }
      }

      // Reached either when the parent is of no handled type or when no SecondaryViewDef element
      // is found.
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    #endregion Secondary View

    #region Text Template

    /// <summary>
    /// Adds the first TorlafenTextTemplate from the clipboard as a new template in aGroup, with a
    /// unique name and tech info marked as created.
    /// </summary>
    private void PasteInTextTemplateRoot(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode, string aGroup)
    {
      AlfaViewManager viewManager = ModelSource.ViewManager;

      while (xmlReader.Read())
      {
        if ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name == "AlfaTextTemplate"))
        {
          // Same add pattern as for object views: a unique name from the pasted one, the target
          // group from aGroup, and tech info marked as created.
          AlfaTextTemplate ov = new AlfaTextTemplate();
          ov.ReadXml(xmlReader);
          ov.Name = viewManager.GetTextTemplateUniqueName(ov.Name);
          ov.Group = aGroup;
          ov.TechInfo.ChangeTechInfoAsCreated(false);
          if (IsDesignLightMode)
          {
            ov.Accessibility = AlfaAccessibility.ReadOnly;
            ov.Visibility = QuanoLix.Visibility.Visible;
          }
          viewManager.TextTemplates.Add(ov);
          // Sorting after the add keeps TextTemplates ordered, and the tree rescan below relies on
          // that order.
          viewManager.TextTemplates.Sort();
          SetChanges(ov);
          RescanTextTemplates(ov);
          PrepareTreeUpdate(textTemplateRoot, ov);
          return;
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Replaces the template with a new object rather than overwriting it. Name, group, Reference
    /// and tech info carry over from the old one, and the new object takes the old one's list
    /// index.
    /// </summary>
    private void PasteInTextTemplate(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      AlfaViewManager viewManager = ModelSource.ViewManager;
      AlfaTextTemplate textTemplate = (AlfaTextTemplate)aNode.Tag;
      string sName = textTemplate.Name;
      string sGroup = textTemplate.Group;

      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element)
        {
          if (xmlReader.Name == "AlfaTextTemplate")
          {
            if (string.IsNullOrWhiteSpace(ev.Result))
            {
              ev.Message = Tr.Translate("Would you like to replace the text template definition?");
              return;
            }

            // A new AlfaTextTemplate is read from the XML instead of overwriting the existing one.
            AlfaTextTemplate newTextTemplate = new AlfaTextTemplate();
            newTextTemplate.ReadXml(xmlReader);
            newTextTemplate.Name = sName;
            newTextTemplate.Group = sGroup;
            if (IsDesignLightMode)
            {
              newTextTemplate.Accessibility = AlfaAccessibility.ReadOnly;
              newTextTemplate.Visibility = QuanoLix.Visibility.Visible;
            }
            newTextTemplate.Reference = textTemplate.Reference;
            newTextTemplate.TechInfo = textTemplate.TechInfo;
            newTextTemplate.TechInfo.ChangeTechInfo();

            // Swapping at the same index keeps the list order: a template at index 3 is removed
            // and the new one inserted at 3. The node's Tag is then pointed at the new object so
            // later actions on the node reach it.
            int ix = viewManager.TextTemplates.IndexOf(textTemplate);
            viewManager.TextTemplates.RemoveAt(ix);
            viewManager.TextTemplates.Insert(ix, newTextTemplate);
            aNode.Tag = newTextTemplate;

            // The whole template root is rescanned here, while adding a locale text or query below
            // only rescans this template's node.
            RescanTextTemplates(textTemplateRoot);
            SetChanges(newTextTemplate);
            PrepareTreeUpdate(textTemplateRoot, newTextTemplate);
            return;
          }
          else if (xmlReader.Name == "AlfaLocaleTextTemplate")
          {
            AlfaLocaleTextTemplate subTextTemplate = new AlfaLocaleTextTemplate();
            subTextTemplate.ReadXml(xmlReader);
            // Locale texts are appended as read, with no name check. Queries get a name made
            // unique within the template's Queries.
            textTemplate.LocaleTexts.Add(subTextTemplate);
            SetChanges(textTemplate);

            RescanTextTemplateNode(aNode);
            SelectNode(aNode);
            aNode.EnsureVisible();
            aNode.IsExpanded = true;
            return;
          }
          else if (xmlReader.Name == "Query")
          {
            // The query is built with the parent template's IsHtml flag, so it matches the
            // template's format whatever the source template was.
            AlfaTextTemplateQuery query = new AlfaTextTemplateQuery(textTemplate.IsHtml);
            query.ReadXml(xmlReader);
            query.Name = textTemplate.Queries.GetUniqueName(query.Name);
            textTemplate.Queries.Add(query);
            SetChanges(textTemplate);

            RescanTextTemplateNode(aNode);
            SelectNode(aNode);
            aNode.EnsureVisible();
            aNode.IsExpanded = true;
            return;
          }
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    private void PasteInLocaleTextTemplate(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      // The node's parent must carry the AlfaTextTemplate that owns this locale text.
      AlfaLocaleTextTemplate subTextTemplate = (AlfaLocaleTextTemplate)aNode.Tag;
      AlfaTextTemplate textTemplate = (AlfaTextTemplate)((AlfaExplNode)aNode.Parent).Tag;
      string name = subTextTemplate.Name;

      while (xmlReader.Read())
      {
        if ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name == "AlfaLocaleTextTemplate"))
        {
          if (string.IsNullOrWhiteSpace(ev.Result))
          {
            ev.Message = Tr.Translate("Would you like to replace the locale text template definition?");
            return;
          }

          AlfaLocaleTextTemplate newSubTextTemplate = new AlfaLocaleTextTemplate();
          newSubTextTemplate.ReadXml(xmlReader);

          // The new locale text replaces the old one at the same position in LocaleTexts, keeping
          // the list order.
          int ix = textTemplate.LocaleTexts.IndexOfObject(subTextTemplate);
          textTemplate.LocaleTexts.RemoveAt(ix);
          textTemplate.LocaleTexts.Insert(ix, newSubTextTemplate);
          aNode.Tag = newSubTextTemplate;
          // The node text is refreshed from DisplayName because the pasted locale text keeps its
          // own name from the XML, which may differ from the old one.
          aNode.Text = newSubTextTemplate.DisplayName;
          SetChanges(textTemplate);

          SelectNode(aNode);
          return;
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    private void PasteInTextTemplateQuery(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      AlfaTextTemplateQuery query = (AlfaTextTemplateQuery)aNode.Tag;
      AlfaTextTemplate textTemplate = (AlfaTextTemplate)((AlfaExplNode)aNode.Parent).Tag;
      string name = query.Name;

      while (xmlReader.Read())
      {
        if ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name == "Query"))
        {
          if (string.IsNullOrWhiteSpace(ev.Result))
          {
            ev.Message = Tr.Translate("Would you like to replace the text template query definition?");
            return;
          }

          // The replacement query is built with the parent template's IsHtml. It takes the old
          // query's name and index, and the node's Tag is pointed at it.
          AlfaTextTemplateQuery newQuery = new AlfaTextTemplateQuery(textTemplate.IsHtml);
          newQuery.ReadXml(xmlReader);
          newQuery.Name = query.Name;

          int ix = textTemplate.Queries.IndexOfObject(query);
          textTemplate.Queries.RemoveAt(ix);
          textTemplate.Queries.Insert(ix, newQuery);
          aNode.Tag = newQuery;
          SetChanges(textTemplate);

          SelectNode(aNode);
          return;
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    #endregion Text Template

    #region Wizard

    private void PasteInWizardRoot(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      AlfaViewManager viewManager = ModelSource.ViewManager;

      while (xmlReader.Read())
      {
        if ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name == "AlfaWizard"))
        {
          // The pasted wizard is always added as new, with a unique name and tech info marked as
          // created.
          AlfaWizardDef ov = new AlfaWizardDef();
          ov.ReadXml(xmlReader);
          ov.Name = viewManager.GetWizardUniqueName(ov.Name);
          ov.TechInfo.ChangeTechInfoAsCreated(false);
          if (IsDesignLightMode)
          {
            ov.Accessibility = AlfaAccessibility.ReadOnly;
            ov.Visibility = QuanoLix.Visibility.Visible;
          }
          // A fresh Guid is assigned, so the pasted wizard never shares its Guid with the wizard
          // it was copied from.
          ov.Guid = AlfaGuid.New();
          viewManager.Wizards.Add(ov);
          viewManager.Wizards.Sort();
          SetChanges(ov);
          RescanWizards(ov);
          PrepareTreeUpdate(wizardRoot, ov);
          return;
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    /// <summary>
    /// Replaces the wizard after confirmation, or adds a pasted step or secondary view to it
    /// without asking. The first recognised element decides.
    /// </summary>
    private void PasteInWizardDef(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      AlfaWizardDef wizard = (AlfaWizardDef)aNode.Tag;
      string name = wizard.Name;
      IxviDexInfo techInfo = new IxviDexInfo(wizard.TechInfo);

      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element)
        {
          if (xmlReader.Name == "AlfaWizard")
          {
            if (string.IsNullOrWhiteSpace(ev.Result))
            {
              ev.Message = Tr.Translate("Would you like to replace the wizard definition?");
              return;
            }

            wizard.ReadXml(xmlReader);
            wizard.Name = name;
            wizard.TechInfo = techInfo;
            wizard.TechInfo.ChangeTechInfo();
            if (IsDesignLightMode)
            {
              wizard.Accessibility = AlfaAccessibility.ReadOnly;
              wizard.Visibility = QuanoLix.Visibility.Visible;
            }
            SetChanges(wizard);
            // The refresh depends on bIsRootManager and wizardRoot. When not root manager, only
            // this wizard's node is rescanned. When root manager with a wizard root, the wizard
            // list is rescanned and updated under wizardRoot. Otherwise only the node is
            // rescanned.
            if (!bIsRootManager)
            {
              RescanWizardNode(aNode);
              PrepareTreeUpdate(aNode, wizard);
            }
            else if (wizardRoot != null)
            {
              RescanWizards(aNode);
              PrepareTreeUpdate(wizardRoot, wizard);
            }
            else
            {
              RescanWizardNode(aNode);
              PrepareTreeUpdate(wizardRoot, wizard);
            }
            return;
          }
          else if (xmlReader.Name == "AlfaWizardStep")
          {
            AlfaWizardStep step = new AlfaWizardStep();
            step.ReadXml(xmlReader);
            // A step is renamed only when its name already exists in the wizard. The new name then
            // comes from GetUniqueStepName, not from the pasted name.
            if (wizard.Steps.FindByName(step.Name) != null)
            {
              step.Name = wizard.GetUniqueStepName();
            }
            wizard.AddStep(step);
            SetChanges(wizard);
            RescanWizardNode(aNode);
            PrepareTreeUpdate(aNode, step);
            return;
          }
          else if (xmlReader.Name == "SecondaryViewDef")
          {
            SecondaryViewDef item = new SecondaryViewDef(wizard);
            item.ReadXml(xmlReader);
            // Secondary views pasted on the wizard belong to the wizard and get a name made unique
            // within it.
            item.Name = wizard.GetUniqueSecondaryViewName(item.Name);
            wizard.SecondaryViews.Add(item);
            SetChanges(wizard);
            RescanWizardNode(aNode);
            PrepareTreeUpdate(aNode, item);
            return;
          }
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    private void PasteInWizardStepDef(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      AlfaWizardStep step = (AlfaWizardStep)aNode.Tag;
      // GetWizardNode finds the wizard node above aNode. Every change in this method is recorded
      // on that wizard, and it is that wizard node that gets rescanned.
      AlfaExplNode nd = GetWizardNode(aNode);
      AlfaWizardDef wizard = (AlfaWizardDef)nd.Tag;
      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element)
        {
          if (xmlReader.Name == "AlfaWizardStep")
          {
            if (string.IsNullOrWhiteSpace(ev.Result))
            {
              ev.Message = Tr.Translate("Would you like to replace the wizard step definition?");
              return;
            }

            // The step is overwritten in place, and its name is put back afterwards so the
            // wizard's references to it by name stay valid.
            string name = step.Name;
            step.ReadXml(xmlReader);
            step.Name = name;
            SetChanges(wizard);
            RescanWizardNode(nd);
            PrepareTreeUpdate(nd, step);
            return;
          }
          else if (xmlReader.Name == "AlfaWizardCondition")
          {
            AlfaWizardCondition item = new AlfaWizardCondition();
            item.ReadXml(xmlReader);
            // Pasted conditions are appended to the step's PreConditions with no name check.
            step.PreConditions.Add(item);
            SetChanges(wizard);
            RescanWizardNode(nd);
            PrepareTreeUpdate(nd, item);
            return;
          }
          else if (xmlReader.Name == "SecondaryViewDef")
          {
            // The new secondary view is owned by the step, but its name is made unique through the
            // wizard, so names stay distinct across the whole wizard.
            SecondaryViewDef item = new SecondaryViewDef(step);
            item.ReadXml(xmlReader);
            item.Name = wizard.GetUniqueSecondaryViewName(item.Name);
            step.SecondaryViews.Add(item);
            SetChanges(wizard);
            RescanWizardNode(nd);
            PrepareTreeUpdate(nd, item);
            return;
          }
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    private void PasteInWizardCheck(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
    {
      // The check is overwritten in place with no name restored. The change is recorded on the
      // enclosing wizard found through GetWizardNode.
      AlfaWizardCheck item = (AlfaWizardCheck)aNode.Tag;
      AlfaExplNode nd = GetWizardNode(aNode);
      AlfaWizardDef wizard = (AlfaWizardDef)nd.Tag;
      while (xmlReader.Read())
      {
        if ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name == "AlfaWizardCheck"))
        {
          if (string.IsNullOrWhiteSpace(ev.Result))
          {
            ev.Message = Tr.Translate("Would you like to replace the wizard check definition?");
            return;
          }

          item.ReadXml(xmlReader);
          SetChanges(wizard);
          RescanWizardNode(nd);
          PrepareTreeUpdate(nd, item);
          return;
        }
      }
      throw new AlfaSolutionException(pasteErrorMsg);
    }

    #endregion Wizard
  }
}
