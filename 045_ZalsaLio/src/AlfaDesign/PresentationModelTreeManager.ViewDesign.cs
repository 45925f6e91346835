/*
 * Handles the context-menu commands of the presentation-model design tree that open editors,
 * designers and web-app test pages for the definition attached to the selected tree node. Most
 * commands read SelectedNode.Tag and first call CheckAndSaveMMChanges, stopping when it returns
 * false. They then either build an AlfaView in a customize test mode and show it in an
 * ObjectConfigurationDlg, or pass a query string to designManager.OpenWebAppDesignPage. An open
 * document whose Tag is the same definition object is selected again instead of being created
 * twice. Edits made in view designers and in the property grid come back through
 * OnDesignerViewNofification and OnPropGridChanged, which call SetChanges on the definition that
 * owns the edited view.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Web;


using BellaTra;
using PrideRen;
using PrideRen.DesignSupport;
using PrideRen.UIThemes;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ZendeLin.PropGridDescriptors.UIThemes;
using AlfaWin;

namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        public void OpenXmlTemplateEditor(AlfaXmlObject anObj)
        {
            // In design light mode a private XML object gets no editor, and the call returns
            // without any message.
            if (IsDesignLightMode && anObj.IsPrivate)
            {
                return;
            }
            
            // Open editors are matched by reference identity of their Tag with anObj. The first
            // match is brought to the front and the method returns, so one object never has two
            // template editors.
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control ctrl = designManager.Documents[i];
                if (ctrl is AlfaTemplateEditor && ctrl.Tag == anObj)
                {
                    designManager.SelectDocument(ctrl);
                    return;
                }
            }
            AlfaTemplateEditor ns = new AlfaTemplateEditor(designManager, anObj);
            ns.BaseObject = new DesignObjectInfo(anObj.Name, typeof(AlfaXmlObject)); ;
            // Tag must hold the object itself, because the search loop above matches on it the
            // next time this method is called for the same object.
            ns.Tag = anObj;
            ns.Name = anObj.Name;
            designManager.AddDocument(ns);            
        }

        /// <summary>
        /// The menu entry argument is not read. The object comes from SelectedNode.Tag, which must
        /// be an AlfaXmlObject; any other tag makes the cast throw, and the catch below reports it.
        /// </summary>
        private void CmSetFromXmlTemplate(AlfaUniEntry anEntry)
        {
            try
            {
                if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Do you really want to replace your configuration with the default configuration?")))
        {
            return;
        }

                AlfaXmlObject def = (AlfaXmlObject)SelectedNode.Tag;
                // XmlDef is replaced as a whole by XmlTemplate. SetChanges marks the object as
                // modified so it gets saved, and OpenXmlEditor then shows the result.
                def.XmlDef = def.XmlTemplate;
                this.SetChanges(def);
                this.OpenXmlEditor(def);
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(tree, exc);
            }
        }

        /// <summary>
        /// Builds an in-memory AlfaView for the selected AlfaViewDef in CustomizeEditor test mode
        /// and lets the user configure it in a modal ObjectConfigurationDlg.
        /// </summary>
        private void CmConfigureEditor(AlfaUniEntry anEntry)
        {
            try
            {
                if (!CheckAndSaveMMChanges())
  {
                    return;
  }

                AlfaViewDef aDef = (AlfaViewDef)SelectedNode.Tag;
                AlfaView testView = new AlfaView(ms, aDef, "edtView");
                testView.TestMode = AlfaViewTestMode.CustomizeEditor;
                testView.LocalViewScheme = null;

                // The customize base instance is created from aDef.ClassName, and show mode is
                // set, before Init runs on the view.
                testView.CreateBaseInstanceForCustomize(aDef.ClassName);
                testView.IsShowMode = true;
                testView.Init();

                // The dialog is modal with the tree as owner and is disposed once it closes.
                ObjectConfigurationDlg ocd = new ObjectConfigurationDlg(testView);
                ocd.ShowDialog(tree);
                ocd.Dispose();
            }
            catch (Exception x)
            {
                // Here only the message text is shown, without the tree as owner window.
                AlfaGui.ShowError(x.Message);
      }
      }

        /// <summary>
        /// Opens the web design page for customizing the selected view's editor. For example, a
        /// view named Order and a user named admin give
        /// "?Design_CustomizeEditor=Order&amp;UserName=admin".
        /// </summary>
        private void CmTestEditor(AlfaUniEntry anEntry)
        {
           try
            {
                if (!CheckAndSaveMMChanges())
                {
                    return;
                }
            AlfaViewDef def = (AlfaViewDef)SelectedNode.Tag;
                designManager.OpenWebAppDesignPage("?Design_CustomizeEditor=" + def.Name + "&UserName=" + ms.User.Name);
    }
            catch (Exception exc)
            {
                AlfaGui.ShowError(tree, exc);
            }
            }

        /// <summary>
        /// Works like CmTestEditor but requests the Design_CustomizeCustomEditor page for the
        /// selected view.
        /// </summary>
        private void CmTestCustomiEditor(AlfaUniEntry anEntry)
        {
            try
      {
                if (!CheckAndSaveMMChanges())
                {
                    return;
                }
            AlfaViewDef def = (AlfaViewDef)SelectedNode.Tag;
                designManager.OpenWebAppDesignPage("?Design_CustomizeCustomEditor=" + def.Name + "&UserName=" + ms.User.Name);
            }
            catch (Exception exc)
                 {
                AlfaGui.ShowError(tree, exc);
                }
            }

        /// <summary>
        /// Works like CmConfigureEditor, but takes the view from GetGraphicView for the selected
        /// node and builds the AlfaView from a "GraphicView:" string rather than from the
        /// definition object. IsShowMode and Init are not called here.
        /// </summary>
        private void CmConfigureView(AlfaUniEntry entry)
            {
            try
                {
                if (!CheckAndSaveMMChanges())
                    {
                    return;
                    }

                AlfaViewDef def = GetGraphicView(SelectedNode);

                AlfaView testView = new AlfaView(ms, "grView");
                testView.TestMode = AlfaViewTestMode.CustomizeEditor;
                testView.LocalViewScheme = null;

                testView.CreateBaseInstanceForCustomize(def.ClassName);

                // For example, a graphic view named Main yields the string "GraphicView:Main".
                testView.CreateFromString("GraphicView:" + def.Name);
              
                ObjectConfigurationDlg ocd = new ObjectConfigurationDlg(testView);
                ocd.ShowDialog(tree);
                ocd.Dispose();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(tree, ex);
    }
            }

        /// <summary>
        /// Uses GetViewDefFromNode and returns without any message when the selected node yields no
        /// view definition.
        /// </summary>
        private void CmTestView(AlfaUniEntry entry)
        {
            try
            {
                if (!CheckAndSaveMMChanges())
                    {
                    return;
                    }

                AlfaViewDef def = GetViewDefFromNode(SelectedNode);
                if (def == null) return;  
                 designManager.OpenWebAppDesignPage("?Design_CustomizeGraphicView=" + def.Name + "&UserName=" + ms.User.Name);
                }
            catch (Exception ex)
                {
                AlfaGui.ShowError(tree, ex);
                }
            }

        /// <summary>
        /// The selected node must carry an AlfaObjectViewDef. The view is built in
        /// CustomizeObjectView mode from the string "ObjectView:" followed by the definition's
        /// name.
        /// </summary>
        private void CmConfigureContentArea(AlfaUniEntry aMenuEntry)
                {
            try
                {
                if (!CheckAndSaveMMChanges())
                    {
                        return;
                    }

                AlfaObjectViewDef def = (AlfaObjectViewDef)SelectedNode.Tag;

                AlfaView testView = new AlfaView(ms, "grView");
                testView.TestMode = AlfaViewTestMode.CustomizeObjectView;
                testView.LocalViewScheme = null;

                testView.CreateBaseInstanceForCustomize(def.ClassName);

                testView.CreateFromString("ObjectView:" + def.Name);


                ObjectConfigurationDlg ocd = new ObjectConfigurationDlg(testView);
                ocd.ShowDialog(tree);
                ocd.Dispose();
                }
            catch (Exception x)
            {
                AlfaGui.ShowError(x.Message);
                }
                }

        /// <summary>
        /// Opens the web customize page for a content area. If the content area names a class, the
        /// user first picks an instance of it; then an Expand profile is chosen. Both values go
        /// into the query string, and cancelling either dialog ends the command.
        /// </summary>
        private void CmTestObjectView(AlfaUniEntry entry)
                {
            try
                {
                if (!CheckAndSaveMMChanges())
                    {
                        return;
                    }

                    // The as-cast means a node with any other tag type makes this command do
                    // nothing.
                    AlfaObjectViewDef def = SelectedNode.Tag as AlfaObjectViewDef;
                    if (def != null)
                    {
                    // The reference stays AlfaReference.Empty when no ClassName is set, so the
                    // page then opens without a chosen instance.
                    AlfaReference aReference = AlfaReference.Empty;
                    if (!string.IsNullOrEmpty(def.ClassName))
                    {
                        AlfaClass cls = ms.FindClassByName(def.ClassName);
                        if (cls == null)
                        {
                            throw new Exception(string.Format(Tr.Translate("Class '{0}' not found"), def.ClassName));
                        }
                        // Only classes backed by a database table can be listed, because instances
                        // are read by SQL from cls.DBTableName.
                        if (!cls.HasTable)
                        {
                            throw new Exception(string.Format(Tr.Translate("Invalid class '{0}' defined for the content area"), def.ClassName));
                        }
                        AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
                        dlg.Text = Tr.Translate("Select Instance");
                        // aLastInstIdx is the paging cursor. Each query fetches up to 100 rows
                        // whose ALFA_INSTID is greater than the last one seen.
                        int aLastInstIdx = 0;
                        AlfaRefImageArray aList = new AlfaRefImageArray();
                        bool continuePacking = true;
                        // Paging stops once at least 100 images have been gathered or a page
                        // returns fewer than 100 rows. Whole pages are added, so the list can
                        // exceed 100. For example, 90 collected images plus a page that adds 40
                        // readable images give 130.
                        while (aList.Count < 100 & continuePacking)
                        {
                            string SQL = string.Format("SELECT TOP 100 ALFA_INSTID, REFSTR FROM {0} WHERE ALFA_INSTID > {1} ORDER BY ALFA_INSTID ASC",
                                                       cls.DBTableName, aLastInstIdx);

                            AlfaDataSet aDs = ms.GetDataSetSql(SQL);

                            // A short page means the table is used up. That page is still
                            // processed before the loop ends.
                            if (aDs.Count < 100)
                            {
                                continuePacking = false;
                            }
                            // Row references come from the REFSTR column. The instances are loaded
                            // with GetInstances, and read rights are checked for the whole page in
                            // a single call.
                            aDs.SetRowReferenceFromColumn("REFSTR");
                            AlfaRefArray aRefArray = aDs.GetRowsReferences();

                            AlfaInstRefArray instArray = new AlfaInstRefArray(aRefArray);
                            ms.GetInstances(instArray);

                            Dictionary<AlfaReference, bool> accHash = ms.RightsManager.HasReadAccessRights(aRefArray);

                            for (int idx = 0; idx < aDs.Count; idx++)
                            {
                                // The cursor advances for every row, including rows that fail the
                                // rights check, so the next query skips past them.
                                aLastInstIdx = aDs.GetInt(idx, "ALFA_INSTID");
                                AlfaReference anId = aDs[idx].Reference;
                                // Only references whose entry in the returned rights map is true
                                // are offered, and only when an image can be built for them.
                                if (accHash.ContainsKey(anId) && accHash[anId])
                                {
                                    AlfaRefImage rImg = ms.GetRefImage(aRefArray[idx]);
                                    if (rImg != null)
                                    {
                                        aList.Add(rImg);
                                    }
                                }
                            }
                        }
                        // The list is sorted only after all pages are collected, so the dialog
                        // order does not follow ALFA_INSTID.
                        aList.Sort();
                        dlg.Items = aList;
                        DialogResult aRes = dlg.ShowDialog();
                        dlg.Dispose();

                        // Cancel or an empty selection ends the command. Only the first selected
                        // item is used.
                        if (aRes != DialogResult.OK || dlg.SelectionCount == 0)
                        {
                            return;
                        }
                        aReference = ((AlfaRefImage)dlg.Selection[0]).Reference;
                    }

                    // Only profiles with IsExpand count. With none, the else branch throws, and
                    // the catch shows that message.
                    List<AlfaUserProfileInfo> expandProfiles = ms.User.ExecutableProfiles.FindAll(p => { return p.IsExpand; });
                    if (expandProfiles != null && expandProfiles.Count > 0)
                    {
                        AlfaReference expandProfileRef = null;
                        string expandProfileName = string.Empty;
                        // A single profile is used directly without asking. Two or more profiles
                        // are offered in a selection dialog.
                        if (expandProfiles.Count == 1)
                        {
                            expandProfileRef = expandProfiles[0].Reference;
                            expandProfileName = expandProfiles[0].Name;
                        }
                        else
                        {
                            AlfaRefImageArray ai = new AlfaRefImageArray();
                            for (int i = 0; i < expandProfiles.Count; i++)
                            {
                                AlfaRefImage imgProfile = ms.GetRefImage(expandProfiles[i].Reference);
                                ai.Add(imgProfile);
                            }

                            AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
                            dlg.Text = Tr.Translate("Select Expand profile");
                            dlg.Items = ai;
                            DialogResult aRes = dlg.ShowDialog();
                            dlg.Dispose();

                            if (aRes != DialogResult.OK || dlg.SelectionCount == 0)
                            {
                                return;
                            }
                            else
                            {
                                AlfaRefImage imgProfile = (AlfaRefImage)dlg.Selection[0];
                                expandProfileRef = (AlfaReference)imgProfile.Reference;
                                // The profile name is looked up again by reference. If no profile
                                // matches, the name stays an empty string and is still sent as the
                                // profile parameter.
                                AlfaUserProfileInfo profileInfo = ms.User.ExecutableProfiles.Find(p => { return p.Reference == expandProfileRef; });
                                if (profileInfo != null)
                                {
                                    expandProfileName = profileInfo.Name;
                                }
                            }
                        }
                        // Parameter names come from the event enum name and
                        // DesignContextDefinitions. The instance reference is written with
                        // ToString, which gives AlfaReference.Empty's text when no class was set.
                        designManager.OpenWebAppDesignPage("?" + PresentationEventType.Design_CustomizeObjectView.ToString() + "=" + def.Name + "&" + DesignContextDefinitions.ParamUserName
                            + "=" + ms.User.Name + "&" + DesignContextDefinitions.ParamObjectReference + "=" + aReference.ToString() + "&" + DesignContextDefinitions.UserprofileParamName + "="
                            + expandProfileName);
                    }
                    else
                    {
                        throw new Exception(Tr.Translate("Your user does not have any Expand profile assigned."));
                    }
                    }
            }
                catch (Exception exc)
                {
                AlfaGui.ShowError(tree, exc);
                }
            }

        /// <summary>
        /// The entry starts disabled and is enabled for only three tag kinds. Each needs its
        /// definition to have no unsaved changes, plus design mode or public access. Wizards also
        /// need a non-empty reference and at least one step, and test !IsPrivate instead of
        /// IsPublic.
        /// </summary>
        private void CeConfigureEnabler(AlfaUniEntry entry)
                {
            entry.Enabled = false;

            TreeNode aNode = SelectedNode;
            object tag = SelectedNode.Tag;
            if (tag is AlfaWizardDef)
                    {
                AlfaWizardDef wd = tag as AlfaWizardDef;
                entry.Enabled = (!AlfaReference.IsNullOrEmpty(wd.Reference)) && !wd.Changed
                                && (wd.Steps.Count > 0) && (IsDesignMode || !wd.IsPrivate);
                    }
            else if (tag is AlfaViewEntry)
                    {
                AlfaViewDef vd = GetViewDefFromNode(SelectedNode);
                if (vd != null)
                {
                    entry.Enabled = !vd.Changed && (IsDesignMode || vd.IsPublic);
                }
            }
            else if (tag is AlfaObjectDef)
            {
                AlfaObjectDef cd = tag as AlfaObjectDef;
                entry.Enabled = !cd.Changed && (IsDesignMode || cd.IsPublic);
                }
            }

        /// <summary>
        /// A null node or tag gives false. Wizards, and wizard steps through their wizard node, are
        /// editable when public or protected. For nodes with a graphic view, developers may always
        /// edit. Cockpits follow their parent content area's public or protected flag, widgets
        /// follow their selector's IsPublic, and other views need IsPublic. Everything else gives
        /// false.
        /// </summary>
        private bool CanEditView(TreeNode aNode)
        {
            if (aNode == null || aNode.Tag == null) return false;

            if (aNode.Tag is AlfaWizardDef)
            {
                AlfaWizardDef wd1 = (AlfaWizardDef)aNode.Tag;
                return wd1.IsPublic || wd1.IsProtected;
            }
            if (aNode.Tag is AlfaWizardStep)
            {
                // A step has no access flags checked of its own; the enclosing wizard found by
                // GetWizardNode decides.
                AlfaWizardDef wd1 = (AlfaWizardDef)GetWizardNode(aNode).Tag;
                return wd1.IsPublic || wd1.IsProtected;
            }

            AlfaViewDef vDef = GetGraphicView(aNode);
            if (vDef != null)
            {
                if (ms.ExpandManager.IsDeveloper) return true;

                if (aNode.Tag is AlfaObjectCockpitDef)
                {
                    // The parent of a cockpit node is expected to carry the AlfaObjectViewDef of
                    // its content area.
                    AlfaObjectViewDef contentArea = (AlfaObjectViewDef)aNode.Parent.Tag;
                    return contentArea.IsPublic || contentArea.IsProtected;
                }

                if (vDef.DesignType == AlfaViewDef.DesignTypes.Widget)
                {
                    AlfaSelectorDef selectorDef = GetSelectorDefFromNode(aNode);
                    if (selectorDef != null && selectorDef.IsPublic) return true;
                }
                else if (vDef.IsPublic) return true;
            }

            return false;
        }
       
        /// <summary>
        /// Opens the designer only after the CanEditView check passes and the node yields a graphic
        /// view.
        /// </summary>
        private void CmEditView(AlfaUniEntry anEntry)
        {
            if (!CanEditView(SelectedNode)) return;
            AlfaViewDef vDef = GetGraphicView(SelectedNode);
            if (vDef != null)
            {
                OpenViewDesigner(vDef);
            }
        }
        /// <summary>
        /// Does not call CanEditView. It opens the designer only when the node's own tag is an
        /// AlfaViewDef of type FrameContent.
        /// </summary>
        private void CmEditWidget(AlfaUniEntry alfaUniEntry)
        {
            AlfaViewDef vDef = SelectedNode.Tag as AlfaViewDef;
                if (vDef != null && vDef.Type == AlfaViewDef.Types.FrameContent)
                {
                OpenViewDesigner(vDef);
            }
        }
        
        /// <summary>
        /// Adds a new secondary view whose name is generated unique and copied to its caption. The
        /// graphic-view branch and the wizard branch are checked independently, one after the
        /// other.
        /// </summary>
        private void CmAddSecondaryView(AlfaUniEntry anEntry)
        {
            if (!CanEditView(SelectedNode)) return;

            object aSelectedObj = SelectedNode.Tag;
            AlfaViewDef vDef = GetGraphicView(SelectedNode);
            TreeNode aNode;

            if (vDef != null)
            {
                SecondaryViewDef aSViewDef = new SecondaryViewDef(vDef);
                vDef.SecondaryViews.Add(aSViewDef);
                // The name comes from GetUniqueSecondaryViewName with an empty argument. The view
                // is then marked changed and its subtree rescanned so the new entry appears.
                aSViewDef.Name = vDef.GetUniqueSecondaryViewName("");
                aSViewDef.Caption = aSViewDef.Name;
                this.SetChanges(vDef);

                // Cockpit nodes need their own rescan method; other view nodes use RescanViewNode.
                if (aSelectedObj is AlfaObjectCockpitDef)
                {
                    RescanObjectCockpitNode(SelectedNode, aSViewDef);
                }
                else
                {
                    RescanViewNode(SelectedNode, aSViewDef);
                }
            }
            // GetWizardNode gives the enclosing wizard node, or null for nodes outside a wizard,
            // in which case nothing more happens.
            aNode = GetWizardNode(SelectedNode);

            if (aNode != null)
            {
                AlfaWizardDef aWiDef = (AlfaWizardDef)aNode.Tag;

                if (aWiDef != null)
                {
                    if (aSelectedObj is AlfaWizardStep)
                    {
                        AlfaWizardStep aStep = (AlfaWizardStep)aSelectedObj;
                        SecondaryViewDef aSVDef = new SecondaryViewDef(aStep);
                        aStep.SecondaryViews.Add(aSVDef);
                        aSVDef.Name = aStep.GetUniqueSecondaryViewName("");
                        aSVDef.Caption = aSVDef.Name;
                        // For a step, both the wizard and the step are marked changed.
                        this.SetChanges(aWiDef);
                        this.SetChanges(aStep);
                        RescanWizardStepNode(SelectedNode, aStep, aSVDef);
                    }
                    else
                        if (aSelectedObj is AlfaWizardDef)
                    {
                        SecondaryViewDef aSVDef = new SecondaryViewDef(aWiDef);
                        aWiDef.SecondaryViews.Add(aSVDef);
                        aSVDef.Name = aWiDef.GetUniqueSecondaryViewName("");
                        aSVDef.Caption = aSVDef.Name;
                        this.SetChanges(aWiDef);
                        RescanWizardNode(SelectedNode);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new cockpit beside the selected one under the same content area and migrates
        /// the old cockpit's content into it with Cockpit_10. The original cockpit stays in place.
        /// The new name is the content area's next unique cockpit name plus "_v10.0".
        /// </summary>
        private void CmMigrateCockpit10(AlfaUniEntry anEntry)
        {
            AlfaObjectCockpitDef cp_2003 = (AlfaObjectCockpitDef)SelectedNode.Tag;
            AlfaObjectViewDef caDef = (AlfaObjectViewDef)SelectedNode.Parent.Tag;

            AlfaObjectCockpitDef objCockpit = new AlfaObjectCockpitDef();
            objCockpit.Name = caDef.GetUniqueCockpitName() + "_v10.0";
            objCockpit.ClassName = caDef.ClassName;
            caDef.Cockpits.Add(objCockpit);
            objCockpit.ObjectView = caDef.Name;
            // The new view takes its access from the content area and its class from the cockpit.
            // OwnerTag links view to cockpit and cockpit to content area, and OnPropGridChanged
            // follows those links when it records changes.
            objCockpit.ViewDef = new AlfaViewDef();
            objCockpit.ViewDef.Accessibility = caDef.Accessibility;
            objCockpit.ViewDef.OwnerTag = objCockpit;
            objCockpit.ViewDef.ClassName = objCockpit.ClassName;
            objCockpit.OwnerTag = caDef;
            Cockpit_10 cp_10 = new Cockpit_10(MS, 600);
            cp_10.Migrate(cp_2003, objCockpit);
            // The new node is created under the same parent and selected. The content area is
            // marked changed because it owns the cockpit list.
            TreeNode node = CreateObjectCockpitNode(SelectedNode.Parent, objCockpit, objCockpit);
            SelectedNode = node;
            SetChanges(caDef);
            
            // Errors are listed before warnings, each under its own header. The text window
            // appears only when at least one of the two lists is non-empty.
            string s = "";
            if (cp_10.Errors.Count > 0)
            {
                s = "----------- " + Tr.Translate("Errors") + " --------------\r\n" +
               cp_10.Errors.ToText("\r\n") + "\r\n";
            }
            if (cp_10.Warnings.Count > 0)
            {
                s += "----------- " + Tr.Translate("Warnings") + " --------------\r\n" +
                cp_10.Warnings.ToText("\r\n") + "\r\n";
            }
            if (!string.IsNullOrEmpty(s))
            {
                AlfaGui.ShowText(Tr.Translate("Migration Results"), ref s, true);
            }            
        }

        /// <summary>
        /// Same guard-then-open flow as CmEditView, for cockpit nodes.
        /// </summary>
        private void CmOpenCockpitDesigner(AlfaUniEntry anEntry)
        {
            if (!CanEditView(SelectedNode)) return;

            AlfaViewDef vDef = GetGraphicView(SelectedNode);
            if (vDef != null)
            {
                OpenViewDesigner(vDef);
            }
        }

        /// <summary>
        /// A null view is ignored. An open designer whose Tag is the same view is selected instead
        /// of opening a new one. A new designer has its events wired before it is added and before
        /// ShowContent runs.
        /// </summary>
        public void OpenViewDesigner(AlfaViewDef aViewDef)
        {
            if (aViewDef == null)
            {
                return;
            }

            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control ctrl = designManager.Documents[i];
                if (ctrl is AlfaViewDesigner && ctrl.Tag == aViewDef)
                {
                    designManager.SelectDocument(ctrl);
                    return;
                }
            }
            AlfaViewDesigner designer = new AlfaViewDesigner(designManager, aViewDef);
            designer.Tag = aViewDef;
            designer.Name = aViewDef.Name;
            // Through these two handlers, designer edits reach SetChanges and the property grid,
            // and "go to definition" requests reach the tree.
            designer.DesignViewEvent += new AlfaDesignViewHandler(OnDesignerViewNofification);
            designer.DesignGoToDefEvent += new AlfaDesignViewHandler(OnDesignerViewGoToDef);
            designManager.AddDocument(designer);
            designer.ShowContent();
        }

        /// <summary>
        /// Marks the view changed when the event says so, then fills the property grid. With no
        /// control, the view-level descriptor is shown; otherwise a control descriptor is used,
        /// with the selector from the selected tree node when there is one. The caption is the view
        /// name, or view and control joined by a colon, e.g. "Main:btnOk".
        /// </summary>
        public void OnDesignerViewNofification(object sender, AlfaDesignViewEventArgs e)
        {
            if (e.IsChanged)
            {
                SetChanges(e.ViewDef);
            }

            AlfaObjDescriptor descriptor = null;
            if (e.ControlDef == null)
            {
                descriptor = new AlfaViewDesignerDescriptor(propGrid, e.ViewDef);
                designManager.SetGridCaption(e.ViewDef.Name);
            }
            else
            {
                AlfaSelectorDef selectorDef = GetSelectorDefFromNode(SelectedNode);
                if (selectorDef != null)
                {
                    descriptor = new AlfaViewControlDescriptor(propGrid, e.ViewDef, e.ControlDef, true, selectorDef);
                }
                if (descriptor == null)
                {
                    descriptor = new AlfaViewControlDescriptor(propGrid, e.ViewDef, e.ControlDef, true, (IAlfaDesignLightInfo)null);
                }
                designManager.SetGridCaption(e.ViewDef.Name + ":" + e.ControlDef.Name);
            }
            propGrid.SelectedObject = descriptor;
            // Every new descriptor gets both handlers, so each grid edit is routed to
            // OnPropGridChanged.
            descriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnPropGridChanged);
            descriptor.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnPropGridChanged);
        }

        /// <summary>
        /// Searches the tree from presentationRoot for the node matching the control's source. It
        /// selects that node when found and shows an error otherwise.
        /// </summary>
        protected void OnDesignerViewGoToDef(object sender, AlfaDesignViewEventArgs e)
        {
            TreeNode node = SearchTree(e.ControlDef.Source, presentationRoot);
            if (node != null)
            {
                node.EnsureVisible();
                SelectedNode = node;
                return;
            }
            AlfaGui.ShowError("The control's source (" + e.ControlDef.Source + ") could not be found!");
        }

        /// <summary>
        /// Finds which view an edit belongs to. The checks run in sequence and later ones overwrite
        /// earlier ones. When the grid shows a control descriptor, that control becomes the object
        /// to rescan. The change is recorded on the owner: the selector for selector-owned views,
        /// the content area for cockpit views after ChangeTechInfo, and the view itself otherwise.
        /// </summary>
        protected void OnPropGridChanged(object sender, AlfaDEventArgs e)
        {
            AlfaViewDef viewDef = null;
            object changedObj = null;
            if (e.Descriptor is AlfaViewDescriptor)
            {
                viewDef = (AlfaViewDef)e.Descriptor.BaseObject;
                changedObj = viewDef;
            }
            if (e.Descriptor is AlfaViewDesignerDescriptor)
            {
                viewDef = (AlfaViewDef)e.Descriptor.BaseObject;
                changedObj = viewDef;
            }
            if (e.Descriptor is AlfaViewControlDescriptor)
            {
                viewDef = ((AlfaViewControlDescriptor)e.Descriptor).ViewDef;
                changedObj = viewDef;
            }
            if (e.Descriptor.Grid.SelectedObject is AlfaViewControlDescriptor)
            {
                AlfaViewControlDescriptor controlDescriptor = (AlfaViewControlDescriptor)e.Descriptor.Grid.SelectedObject;
                viewDef = controlDescriptor.ViewDef;
                changedObj = controlDescriptor.ControlDef;
            }

            if (viewDef != null)
            {
                if (viewDef.OwnerTag is AlfaSelectorDef)
                {
                    SetChanges(viewDef.OwnerTag);
                }
                else if (viewDef.OwnerTag is AlfaObjectCockpitDef)
                {
                    AlfaObjectCockpitDef cockpitDef = (AlfaObjectCockpitDef)viewDef.OwnerTag;
                    cockpitDef.ChangeTechInfo();
                    AlfaObjectViewDef caDef = (AlfaObjectViewDef)cockpitDef.OwnerTag;
                    SetChanges(caDef);
                }
                else
                {
                    SetChanges(viewDef);
                }
                designManager.RescanDocument(changedObj);
                return;
            }

            // With no view found, the selected node's tag is cast to AlfaObjectDef, and the whole
            // design manager is rescanned instead of a single document.
            SetChanges((AlfaObjectDef)SelectedNode.Tag);
            designManager.Rescan();
        }

        /// <summary>
        /// Removes every edit view whose name contains "DialogShow" from both the manager and its
        /// EditViews list, then records the change and rescans the whole tree.
        /// </summary>
        public void CmAdmin(AlfaUniEntry anEntry)
        {
            AlfaViewManager viewMgr = VM;
            // The loop runs backwards so RemoveAt does not shift entries that have not been
            // visited yet.
            for (int i = viewMgr.EditViews.Count - 1; i >= 0; i--)
            {
                AlfaViewDef def = viewMgr.EditViews[i];
                if (def.Name.IndexOf("DialogShow") != -1)
                {
                    viewMgr.RemoveObject(def);
                    viewMgr.EditViews.RemoveAt(i);
                }
            }
            SetChanges(null);
            RescanTree(null);
        }

        /// <summary>
        /// Writes all edit views into a single HTML file chosen by the user. The CSS read from a
        /// resource is placed in a style block, then each view writes itself with WriteHtmlDoc in
        /// list order. Cancel writes nothing, and errors are shown as a message.
        /// </summary>
        public void CmEditViewHtmlDoc(AlfaUniEntry anEntry)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "HTML files (*.html)|*.html";
            dlg.RestoreDirectory = true;
            DialogResult aRes = dlg.ShowDialog();
            dlg.Dispose();

            if (aRes != DialogResult.OK) return;

            AlfaViewManager viewMgr = VM;
            try
            {
                FileInfo f1 = new FileInfo(dlg.FileName);
                // FileInfo.Create creates the file or truncates an existing one. The writer uses
                // Encoding.Unicode, which is UTF-16, and the using block closes the stream even on
                // errors.
                using (StreamWriter hw = new StreamWriter((Stream)f1.Create(), System.Text.Encoding.Unicode))
                {
                hw.WriteLine("<html>");
                hw.WriteLine("<head>");
                hw.WriteLine("<title>briritor Edit Views</title>");
                hw.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=iso-8859-1'>");

                hw.WriteLine("<style>");
                QuanoLixResources resDll = new QuanoLixResources();
                string css1 = resDll.GetResourceAsText(AlfaRunTimeEnv.InstanceViewResourcePathCss);
                hw.Write(css1);
                hw.WriteLine("</style>");
                hw.WriteLine("</head>");
                hw.WriteLine("<body>");
                for (int i = 0; i < viewMgr.EditViews.Count; i++)
                {
                    viewMgr.EditViews[i].WriteHtmlDoc(hw);
                }
                hw.WriteLine("</body>");
                hw.WriteLine("</html>");
                hw.Flush();
                hw.Close();
                }
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
        }
    }
}
