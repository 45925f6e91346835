/*
 * Trims each object view's menu when the view is entered, and builds the custom relation buttons.
 * Every handler here first runs the shared ArtifactObjectView.OnEnter, which removes generic
 * buttons that have nothing to show for the current object and turns the custom relations
 * placeholder into real buttons. The subclass then removes or recaptions buttons for its own
 * class, based on configuration, user rights, stereotypes or values read from the viewed object.
 * Buttons are found by name under the view's ContentRoot and removed through their parent. Each
 * lookup is checked for null, so a button the view does not define is simply skipped.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using MibeNor;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace ITPlanSolution
{
    /// <summary>
    /// Handler for application objects. After the shared trimming, it hides component module
    /// entries when no local component module stereotype is configured, and hides business support
    /// entries that the IT map definition does not assign to "Application".
    /// </summary>
    [AlfaClass("ObjectViewHandler")]
    public class APP_ObjectView : ArtifactObjectView
    {
        public APP_ObjectView()
        {
        }

        [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
        public override void OnEnter(AlfaObjectView anObjView)
        {
            // The shared trimming runs before the try block. Any exception in the steps below is
            // swallowed, and the buttons not yet handled stay as they were.
            base.OnEnter(anObjView);
            try
            {
                string className = Cntx.GetClassName(anObjView.BaseReference);
                // An empty string means no local component module stereotype is set, and only in
                // that case is a component modules entry removed.
                string localComponentModule = ComponentManager.GetLocalComponentModuleStereotype(Cntx);
                if (localComponentModule == "")
                {
                    AlfaButton btn = anObjView.ContentRoot.FindButtonByName("COM_ComponentModules");
                    // For the "SolutionApplication" class, only the solution-specific button name
                    // is removed. The generic "COM_ComponentModules" button, if present, is then
                    // left alone.
                    if (className == "SolutionApplication")
                        btn = anObjView.ContentRoot.FindButtonByName("COM_SOL_ComponentModules");
                    if (btn != null)
                        btn.Parent.RemoveChildButton(btn);
                }

                // The TBSProviders and OBSProviders lists decide the two support entries. When
                // "Application" is absent from a list, the matching button is removed.
                var mapDef = ITMapDef.CreateMapDef(Cntx);
                if (!mapDef.TBSProviders.Contains("Application"))
                {
                    AlfaButton btn = anObjView.ContentRoot.FindButtonByName("APP_TacticalBusinessSupport");
                    if (btn != null)
                        btn.Parent.MenuItems.Remove(btn);
                }
                if (!mapDef.OBSProviders.Contains("Application"))
                {
                    AlfaButton btn = anObjView.ContentRoot.FindButtonByName("APP_BusinessSupport");
                    if (btn != null)
                        btn.Parent.MenuItems.Remove(btn);
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Base handler shared by every object view handler here. It removes generic menu buttons whose
    /// feature has nothing to offer for the current object, and expands the custom relations
    /// placeholder into one button per visible relation.
    /// </summary>
    [AlfaClass("ObjectViewHandler")]
    public class ArtifactObjectView : AlfaExecutable
    {
        [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
        public virtual void OnEnter(AlfaObjectView anObjView)
        {
            // If the instance cannot be resolved, no generic button is trimmed. Subclasses still
            // go on with their own steps after this returns.
            AlfaInstance baseInstance = Cntx.GetInstance(anObjView.BaseReference);
            if (baseInstance == null) return;

            AlfaButton btn = null;

            btn = anObjView.ContentRoot.FindButtonByName("ObjectMandates");
            if (btn != null)
            {
                // The mandates button stays only when the rights manager is in mandate mode and
                // the object's class has mandates. If either is false, the button goes.
                if (!Cntx.RightsManager.MandateMode || !baseInstance.Class.HasMandates)
                    btn.Parent.MenuItems.Remove(btn);
            }

            btn = anObjView.ContentRoot.FindButtonByName("CustomReports");
            if (btn != null)
            {
                // hasReports can only become true through the "ObjectReportsDataSet" child.
                // Without that child, or when the object has no profile reports, the whole
                // CustomReports button is removed, together with any other children it has.
                bool hasReports = false;
                AlfaButton profileReports = btn.FindButtonByName("ObjectReportsDataSet");

                if (profileReports != null)
                {
                    if (!AlfaReportManager.HasObjectProfileReports(Cntx, anObjView.BaseReference))
                        btn.MenuItemNames.Remove(profileReports.Name);
                    else
                        hasReports = true;
                }

                if (!hasReports)
                    btn.Parent.MenuItems.Remove(btn);
            }

            btn = anObjView.ContentRoot.FindButtonByName("SRCH_FullTextSearch");
            if (btn != null)
            {
                // Search groups are looked up for this object and the current user's profile. An
                // empty result removes the full-text search button.
                string profile = Cntx.GetCurrentUserProfileName();
                AlfaStrArray searchGroups = Cntx.ModelSource.SearchManager.GetSearchGroupNamesByObject(Cntx.ModelSource, anObjView.BaseReference, profile);
                if (searchGroups.Count == 0)
                    btn.Parent.MenuItems.Remove(btn);
            }

            // Custom relation buttons are built at this point, between the search and value node
            // checks. The method edits the custom relations menu in place.
            CreateCustomRelationViews(anObjView);

            btn = anObjView.ContentRoot.FindButtonByName("ObjectValueNodes");
            if (btn != null)
            {
                // The value nodes entry is kept only when the value manager returns at least one
                // stereotype for this instance.
                var stereotypes = SolutionFactory.CreateValueManager(Cntx).GetStereotypes4MappingClass(baseInstance);
                if (stereotypes.Count == 0)
                    btn.Parent.MenuItems.Remove(btn);

            }

            btn = anObjView.ContentRoot.FindButtonByName("AffectingComplianceProjects");
            if (btn != null)
            {
                // Membership is tested on the class name, so only classes listed in
                // ComplianceClasses keep the affecting compliance projects entry.
                if (!SolutionFactory.CreateComplianceManager(Cntx).ComplianceClasses.Contains(baseInstance.Class.Name))
                    btn.Parent.MenuItems.Remove(btn);
            }

            btn = anObjView.ContentRoot.FindButtonByName("VISIOD_Diagrams");
            if (btn != null)
            {
                // A null definition leaves the diagrams button in place. Only a definition
                // reporting no diagrams for the class removes it.
                var mapDef = VisioDiagramSupportDef.GetDef(Cntx);
                if (mapDef != null && !mapDef.DiagramsAvailable(baseInstance.Class.Name))
                    btn.Parent.MenuItems.Remove(btn);
            }

            btn = anObjView.ContentRoot.FindButtonByName("ARIS_DiagramLinks");
            if (btn != null)
            {
                // This entry depends only on whether the ARIS API configuration is active, not on
                // the viewed object.
                if (!ArisApiConfig.GetConfig(Cntx).IsActive)
                    btn.Parent.MenuItems.Remove(btn);
            }
        }

        /// <summary>
        /// Replaces the "SYS_VIEW_CustomRelationsManagement" placeholder with one child button per
        /// custom relation of the object's class that the current profile may see. The
        /// placeholder's parent is the container that receives the new buttons.
        /// </summary>
        private void CreateCustomRelationViews(AlfaObjectView anObjView)
        {
            AlfaButton viewManageButton = anObjView.ContentRoot.FindButtonByName("SYS_VIEW_CustomRelationsManagement");
            if (viewManageButton == null) return;

            AlfaButton cusrelButton = viewManageButton.Parent;
            if (cusrelButton == null) return;

            // An unknown class id removes the whole container, not just the placeholder.
            AlfaClass cls = Cntx.ModelSource.FindClassById(anObjView.BaseReference.ClassId);
            if (cls == null)
            {
                cusrelButton.Parent.MenuItems.Remove(cusrelButton);
                return;
            }

            AlfaCustomRelationArray customRelations = null;
            try
            {
                // A failing lookup leaves customRelations null, which is handled exactly like
                // having no relations.
                customRelations = AlfaCustomRelationsManager.GetClassRelations(Cntx.ModelSource, cls.Name);
            }
            catch { }

            if (customRelations == null || customRelations.Count == 0)
            {
                // With no relations, the placeholder is dropped. The container is dropped too once
                // it holds no other items.
                cusrelButton.MenuItems.RemoveObject(viewManageButton);
                if (cusrelButton.MenuItems.Count == 0)
                    cusrelButton.Parent.MenuItems.Remove(cusrelButton);
            }
            else
            {
                // The placeholder is removed here as well. It serves only as the template whose
                // Tag is copied into every created button.
                cusrelButton.MenuItems.RemoveObject(viewManageButton);
                for (int i = 0; i < customRelations.Count; i++)
                {
                    AlfaCustomRelation customRelation = customRelations[i];
                    // A relation with an empty profile list is shown to everyone. Otherwise the
                    // current user's profile must appear in the list.
                    if (customRelation.Profiles.Count == 0 || customRelation.Profiles.Contains(Cntx.GetCurrentUserProfileName()))
                    {
                        AlfaButton customRelationButton = cusrelButton.CreateChildButton();
                        customRelationButton.Tag = viewManageButton.Tag;
                        customRelationButton.Caption = customRelation.Caption;
                        // Names and ids use the index in the full relation list, so hidden
                        // relations leave gaps. For example, if only relations 0 and 2 are visible
                        // under container id "CR", the buttons become "CustomRelation_0" with id
                        // "CR_0" and "CustomRelation_2" with id "CR_2". Parameters carries the
                        // relation's name.
                        customRelationButton.Name = "CustomRelation_" + i.ToString();
                        customRelationButton.Parameters = customRelation.Name;
                        customRelationButton.SetId(cusrelButton.Id + "_" + i.ToString());
                    }
                }
            }
        }
    }

    [AlfaClass("ObjectViewHandler")]
    public class CMPLD_ObjectView : ArtifactObjectView
    {
        public CMPLD_ObjectView()
        {
        }

        [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
        public override void OnEnter(AlfaObjectView anObjView)
        {
            base.OnEnter(anObjView);
            // For a negative instance id the method ends after one pass of the shared trimming.
            // Otherwise the shared trimming runs a second time.
            if (anObjView.BaseReference.InstanceId < 0)
                return;

            base.OnEnter(anObjView);
        }
    }

    [AlfaClass("ObjectViewHandler")]
    public class CMPLI_EvaluationObjectView : ArtifactObjectView
    {
        public CMPLI_EvaluationObjectView()
        {
        }

        [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
        public override void OnEnter(AlfaObjectView anObjView)
        {
            base.OnEnter(anObjView);
        }
    }

    /// <summary>
    /// Hides the compliance report button unless the compliance project behind the viewed object
    /// has the approved, closed or RetiredStatusSet status.
    /// </summary>
    [AlfaClass("ObjectViewHandler")]
    public class CMPLI_ObjectView : ArtifactObjectView
    {
        public CMPLI_ObjectView()
        {
        }

        [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
        public override void OnEnter(AlfaObjectView anObjView)
        {
            base.OnEnter(anObjView);
            var cmm = SolutionFactory.CreateComplianceManager(Cntx);
            AlfaReference complianceProjectRef = AlfaReference.Empty;
            string className = Cntx.GetClassName(anObjView.BaseReference);
            // A control set instance is itself the project, while a control instance points to it
            // through "CSInstance". Any other class throws, and because this method has no catch,
            // the exception leaves OnEnter.
            if (className == "ComplianceControlSetInstance")
            {
                complianceProjectRef = anObjView.BaseReference;
            }
            else if (className == "ComplianceControlInstance")
            {
                complianceProjectRef = Cntx.GetRefValue(anObjView.BaseReference, "CSInstance");
            }
            else
            {
                throw new AlfaSolutionException(SolTr.Translate("The compliance project was not found."));
            }

            string projectStatus = "";
            // Only the project's Status column is read. If no row comes back, projectStatus stays
            // "".
            AlfaSelectSql selSql = new AlfaSelectSql("ComplianceControlSetInstance", complianceProjectRef, "Status");
            AlfaDataSet dataSet = Cntx.GetDataSet(selSql);
            if (dataSet.Count > 0)
            {
                projectStatus = dataSet.GetString(0, "Status", false);
            }

            // The report button survives only for the three statuses from the compliance manager's
            // CMPLIStatusDef. Any other value, including "", removes it.
            if (projectStatus != cmm.CMPLIStatusDef.ApprovedStatus && projectStatus != cmm.CMPLIStatusDef.ClosedStatus && projectStatus != cmm.CMPLIStatusDef.RetiredStatusSet)
            {
                AlfaButton reportButton = anObjView.ContentRoot.FindButtonByName("CMPLI_Report");
                if (reportButton != null)
                    reportButton.Parent.MenuItems.Remove(reportButton);
            }
        }
    }

    /// <summary>
    /// Removes the structure, solution structure and platform matrix report buttons unless the
    /// viewed object's "Stereotype" equals the configured local component module stereotype.
    /// </summary>
    [AlfaClass("ObjectViewHandler")]
    public class COML_ObjectView : ArtifactObjectView
    {
        public COML_ObjectView()
        {
        }

        [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
        public override void OnEnter(AlfaObjectView anObjView)
        {
            base.OnEnter(anObjView);
            string localComponentModule = ComponentManager.GetLocalComponentModuleStereotype(Cntx);
            string baseComponentModule = Cntx.GetStrValue(anObjView.BaseReference, "Stereotype");
            // Example: with local "X", an object with stereotype "Y" loses the three buttons and
            // one with "X" keeps them. With local "", they are removed for every object.
            if (localComponentModule == "" || localComponentModule != baseComponentModule)
            {
                AlfaButton btn = anObjView.ContentRoot.FindButtonByName("COML_Structure");
                if (btn != null)
                    btn.Parent.RemoveChildButton(btn);

                btn = anObjView.ContentRoot.FindButtonByName("COML_SOL_Structure");
                if (btn != null)
                    btn.Parent.RemoveChildButton(btn);

                btn = anObjView.ContentRoot.FindButtonByName("COML_PlatformMatrixReport");
                if (btn != null)
                    btn.Parent.RemoveChildButton(btn);
            }
        }
    }

    /// <summary>
    /// Removes the component modules button when no local component module stereotype is
    /// configured.
    /// </summary>
    [AlfaClass("ObjectViewHandler")]
    public class COM_ObjectView : ArtifactObjectView
    {
        public COM_ObjectView()
        {
        }

        [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
        public override void OnEnter(AlfaObjectView anObjView)
        {
            base.OnEnter(anObjView);
            string localComponentModule = ComponentManager.GetLocalComponentModuleStereotype(Cntx);
            if (localComponentModule == "")
            {
                AlfaButton btn = anObjView.ContentRoot.FindButtonByName("COM_ComponentModules");
                if (btn != null)
                    btn.Parent.RemoveChildButton(btn);
            }
        }
    }

    [AlfaClass("ObjectViewHandler")]
    public class DEVEXDBD_ObjectView : ArtifactObjectView
    {
        /// <summary>
        /// Name of the listeners button, which is removed for users whose rights on the viewed
        /// instance lack the Edit flag.
        /// </summary>
        const string ListenersDefWorkspaceName = "DEVEXDBD_Listeners";

        [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
        public override void OnEnter(AlfaObjectView anObjView)
        {
            base.OnEnter(anObjView);
            if (Cntx.GetInstance(anObjView.BaseReference) == null) return;

            var rights = Cntx.RightsManager.GetInstanceRights(anObjView.BaseReference);
            // If the Edit flag is set, the method stops and the listeners button stays. Otherwise
            // the button is removed below.
            if (rights.HasFlag(AccessRights.Edit))
                return;

            AlfaButton btn = anObjView.ContentRoot.FindButtonByName(ListenersDefWorkspaceName);
            if (btn != null)
                btn.Parent.RemoveChildButton(btn);
        }
    }

    [AlfaClass("ObjectViewHandler")]
    public class DOM_ObjectView : ArtifactObjectView
    {
        public DOM_ObjectView()
        {
        }

        [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
        public override void OnEnter(AlfaObjectView anObjView)
        {
            base.OnEnter(anObjView);

            AlfaButton btn = null;

            AlfaInstance inst = Cntx.GetInstance(anObjView.BaseReference);
            if (inst == null) return;

            // An object with a non-empty "BelongsTo" reference loses its mandates button, even if
            // the base handler kept it.
            var ownerOrganizationRef = Cntx.GetRefValue(inst, "BelongsTo");
            if (!ownerOrganizationRef.IsEmpty)
            {
                btn = anObjView.ContentRoot.FindButtonByName("ObjectMandates");
                if (btn != null)
                    btn.Parent.MenuItems.Remove(btn);
            }

            DomainManager dMngr = new DomainManager(Cntx);
            string stName = inst.StereotypeName;

            // When the stereotype is known, the target architecture button stays only if some
            // allowed artifact name starts with "SystemBuildingBlock". An unknown stereotype
            // leaves the button untouched.
            ArtifactStereotype currentStereotype = dMngr.FindStereotype(stName);
            if (currentStereotype != null)
            {
                bool allowTargetArch = false;
                for (int i = 0; i < currentStereotype.AllowedArifacts.Count; i++)
                {
                    if (currentStereotype.AllowedArifacts[i].StartsWith("SystemBuildingBlock"))
                    {
                        allowTargetArch = true;
                        break;
                    }
                }
                if (!allowTargetArch)
                {
                    btn = anObjView.ContentRoot.FindButtonByName("DOM_TargetArchitecture");
                    if (btn != null)
                    {
                        btn.Parent.RemoveChildButton(btn);
                    }
                }
            }

            ArtifactStereotypeArray subStereotypes = dMngr.GetSubStereotypes(stName);
            if (subStereotypes.Count > 0)
            {
                btn = anObjView.ContentRoot.FindButtonByName("DOM_SubDomains");
                if (btn != null)
                {
                    // The sub-stereotypes' CaptionPlural values, after Tr.TranslateMM, are joined
                    // in list order with ", " between them.
                    string caption = "";
                    for (int i = 0; i < subStereotypes.Count; i++)
                    {
                        if (caption != "") caption += ", ";
                        caption += Tr.TranslateMM(subStereotypes[i].CaptionPlural);
                    }
                    // The joined caption is used only when the button has no caption of its own. A
                    // configured caption is kept.
                    btn.Caption = String.IsNullOrWhiteSpace(btn.Caption) ? caption : btn.Caption;
                }
            }
        }
    }

    [AlfaClass("ObjectViewHandler")]
    public class DSCG_ObjectView : ArtifactObjectView
    {
        public DSCG_ObjectView()
        {
        }

        [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
        public override void OnEnter(AlfaObjectView anObjView)
        {
            base.OnEnter(anObjView);
            AlfaInstance inst = Cntx.ModelSource.GetInstance(anObjView.BaseReference);
            if (inst == null) return;

            AlfaButton btn = null;

            // An instance with a non-empty "Root" reference loses the structure button. Only
            // instances without one keep it.
            var rootRef = Cntx.GetRefValue(inst, "Root");
            if (!rootRef.IsEmpty)
            {
                btn = anObjView.ContentRoot.FindButtonByName("DSCG_Structure");
                if (btn != null)
                    btn.Parent.RemoveChildButton(btn);
            }
        }
    }

    [AlfaClass("ObjectViewHandler")]
    public class DVC_ObjectView : ArtifactObjectView
    {
        public DVC_ObjectView()
        {
        }

        [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
        public override void OnEnter(AlfaObjectView anObjView)
        {
            base.OnEnter(anObjView);
        }
    }

    /// <summary>
    /// Applies the same "SystemBuildingBlock" target architecture rule as the domain handler, using
    /// the ICT object stereotypes. It then drops the strategic and tactical support entries that
    /// the map definition does not assign to "ICTObject".
    /// </summary>
    [AlfaClass("ObjectViewHandler")]
    public class ICTO_ObjectView : ArtifactObjectView
    {
        public ICTO_ObjectView()
        {
        }

        [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
        public override void OnEnter(AlfaObjectView anObjView)
        {
            base.OnEnter(anObjView);
            // Everything after the shared trimming is inside a catch-all, so a failure here leaves
            // the later buttons as they were.
            try
            {
                AlfaInstance inst = Cntx.GetInstance(anObjView.BaseReference);
                if (inst == null) return;

                string stName = inst.StereotypeName;

                ICTObjectManager icto_mngr = new ICTObjectManager(Cntx);
                ArtifactStereotype currentStereotype = icto_mngr.FindStereotype(stName);
                if (currentStereotype != null)
                {
                    bool allowTargetArch = false;
                    for (int i = 0; i < currentStereotype.AllowedArifacts.Count; i++)
                    {
                        if (currentStereotype.AllowedArifacts[i].StartsWith("SystemBuildingBlock"))
                        {
                            allowTargetArch = true;
                            break;
                        }
                    }
                    if (!allowTargetArch)
                    {
                        AlfaButton btn = anObjView.ContentRoot.FindButtonByName("ICTO_TargetArchitecture");
                        if (btn != null)
                        {
                            btn.Parent.RemoveChildButton(btn);
                        }
                    }
                }

                var mapDef = ITMapDef.CreateMapDef(Cntx);
                // Each provider list decides one support entry. When "ICTObject" is missing from a
                // list, that entry's button is removed.
                if (!mapDef.SBSProviders.Contains("ICTObject"))
                {
                    AlfaButton btn = anObjView.ContentRoot.FindButtonByName("ICTO_StrategicBusinessSupport");
                    if (btn != null)
                        btn.Parent.MenuItems.Remove(btn);
                }

                if (!mapDef.TBSProviders.Contains("ICTObject"))
                {
                    AlfaButton btn = anObjView.ContentRoot.FindButtonByName("ICTO_TacticalBusinessSupport");
                    if (btn != null)
                        btn.Parent.MenuItems.Remove(btn);
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Adjusts the sub-organizations button using orga unit stereotypes, and removes provided
    /// business support entries that the map definition does not assign to "OrgaUnit".
    /// </summary>
    [AlfaClass("ObjectViewHandler")]
    public class ORG_ObjectView : ArtifactObjectView
    {
        public ORG_ObjectView()
        {
        }

        [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
        public override void OnEnter(AlfaObjectView anObjView)
        {
            base.OnEnter(anObjView);
            try
            {
                AlfaButton btn = null;

                AlfaInstance inst = Cntx.GetInstance(anObjView.BaseReference);
                if (inst == null) return;

                OrgaUnitManager ou_mngr = new OrgaUnitManager(Cntx);
                // The sub-organization step runs only when the orga unit manager has stereotypes.
                if (ou_mngr.HasStereotypes)
                {
                    string stName = inst.StereotypeName;
                    ArtifactStereotypeArray subStereotypes = ou_mngr.GetSubStereotypes(stName);
                    btn = anObjView.ContentRoot.FindButtonByName("ORG_SubOrganizations");
                    if (btn != null)
                    {
                        if (subStereotypes.Count == 0)
                        {
                            // With no sub-stereotypes, the button is removed only for an instance
                            // with a stereotype name. An instance with an empty or blank
                            // stereotype keeps it.
                            if (!string.IsNullOrWhiteSpace(stName))
                                btn.Parent.RemoveChildButton(btn);
                        }
                        else
                        {
                            string caption = "";
                            for (int i = 0; i < subStereotypes.Count; i++)
                            {
                                if (caption != "") caption += ", ";
                                caption += Tr.TranslateMM(subStereotypes[i].CaptionPlural);
                            }
                            // As with domains, the joined sub-stereotype captions fill the button
                            // caption only when it has none.
                            btn.Caption = String.IsNullOrWhiteSpace(btn.Caption) ? caption : btn.Caption;
                        }

                    }
                }

                // Each of the three provider lists decides one support entry. When "OrgaUnit" is
                // missing from a list, that entry's button is removed.
                var mapDef = ITMapDef.CreateMapDef(Cntx);
                if (!mapDef.SBSProviders.Contains("OrgaUnit"))
                {
                    btn = anObjView.ContentRoot.FindButtonByName("ORG_ProvidedStrategicBusinessSupport");
                    if (btn != null)
                        btn.Parent.MenuItems.Remove(btn);
                }

                if (!mapDef.TBSProviders.Contains("OrgaUnit"))
                {
                    btn = anObjView.ContentRoot.FindButtonByName("ORG_ProvidedTacticalBusinessSupport");
                    if (btn != null)
                        btn.Parent.MenuItems.Remove(btn);
                }

                if (!mapDef.OBSProviders.Contains("OrgaUnit"))
                {
                    btn = anObjView.ContentRoot.FindButtonByName("ORG_ProvidedBusinessSupport");
                    if (btn != null)
                        btn.Parent.MenuItems.Remove(btn);
                }
            }
            catch { }
        }
    }
}
