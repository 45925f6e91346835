/*
 * Adapts a project view to a single project stereotype and handles creating projects from a
 * template, copying them and deleting them. OnEnterView builds and initialises the ProjectManager
 * in mngr. InitPresentationObject then uses that manager to resolve the stereotype from the
 * CreateProjectSimple button's class, and UpdateButtonsDef rewrites button classes and captions
 * for it. The template and copy actions leave ProjectTemplate or BaseProject in Globals, and
 * OnAfterEdit reads or removes them when editing ends. For a monitored stereotype, a
 * template-based project can be followed by a milestone creation view.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;


namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CaptureProjectsReport : CaptureArtifactReport
    {
        /// <summary>
        /// Created in OnEnterView. The other handlers use it without a null check, so they rely on
        /// OnEnterView having run first.
        /// </summary>
        protected ProjectManager mngr;
        /// <summary>
        /// Stays null when the CreateProjectSimple button is missing or lists more than one class,
        /// and several handlers then keep their generic behaviour.
        /// </summary>
        protected ProjectStereotype stereotype;

        public CaptureProjectsReport() { }

        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                base.OnEnterView(aView);
                mngr = new ProjectManager(Cntx);
                mngr.Init();
            }
            catch (Exception anError)
            {
                aView.ErrorState.Set(anError);
            }
        }

        protected override void InitPresentationObject(AlfaPresentationObject anObject)
        {
            base.InitPresentationObject(anObject);
            AlfaButton button = anObject.FindButtonByName("CreateProjectSimple");
            if (button != null)
            {
                // ClassName may hold a comma-separated list, and a stereotype is resolved only
                // when it holds exactly one class. className starts as "Project" and is passed by
                // ref, so the parse can replace it.
                AlfaStrArray classNames = new AlfaStrArray(button.ClassName, ',');
                if (classNames.Count == 1)
                {
                    string className = "Project";
                    AlfaClass.ParseClassName(classNames[0], ref className);
                    stereotype = mngr.GetStereotype(className);
                }
            }
            // This runs even without a stereotype, which is the case that disables the template
            // button.
            UpdateButtonsDef(anObject);
        }

        [AlfaMethod("ViewHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "CreateProjectFromTemplate")
                {
                    // The new project gets its stereotype and ID, the default release status and
                    // the template's currency before the manager's creation hook runs.
                    AlfaInstance projectInst = Cntx.CreateInstance("Project");
                    if (stereotype != null)
                    {
                        projectInst.SetStereotypeAndID(stereotype.Name);
                    }
                    ArtifactManager.SetDefaultReleaseStatus(Cntx, projectInst);
                    
                    projectInst.PutValue("Currency", Cntx.GetRefValue(anInfo.Reference, "Currency"));

                    mngr.OnCreateNewProject(projectInst);
                    // The template reference is kept so that OnAfterEdit can read its
                    // MilestoneTemplate after editing.
                    anObject.Globals["ProjectTemplate"] = anInfo.Reference;

                    anInfo.Instance = projectInst;
                }
                else
                {
                    base.OnAddInstance(anObject, anInfo);
                }
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }

        [AlfaMethod("ViewHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                if (anInfo.Name == "CreateProjectAsCopy")
                {
                    // BaseProject is held only for the length of the edit and is removed in
                    // OnAfterEdit.
                    anObject.Globals["BaseProject"] = aSrcRef;
                    mngr.FillInitialProjectCopy(aSrcRef, anInfo.Reference);
                }
                else
                {
                    base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                }
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public override void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "CreateProjectFromTemplate":
                        {
                            string stereotypeName = Cntx.GetStrValue(anInfo.Reference, "Stereotype");
                            if (stereotypeName == "") return;
                            // This local stereotype is looked up from the saved project's
                            // Stereotype value and is separate from the view's stereotype field.
                            ProjectStereotype stereotype = mngr.GetStereotype(stereotypeName);
                            if ((stereotype == null) || (!stereotype.HasMonitoring)) return;

                            AlfaReference templRef = (AlfaReference)anObject.Globals["ProjectTemplate"];
                            if (templRef == null) return;

                            
                            // The earlier returns leave ProjectTemplate in place, but once this
                            // line is reached the marker is removed whether or not the edit
                            // succeeded.
                            anObject.Globals.Remove("ProjectTemplate", true);
                            if (!bRes) return;

                            string milestoneTemplate = Cntx.GetStrValue( templRef, "MilestoneTemplate");
                            if (milestoneTemplate == "") return;

                            anObject.Globals["MilestoneTemplate"] = milestoneTemplate;

                            // For example, a successful edit of a monitored project whose template
                            // has a non-empty MilestoneTemplate opens OBRATIX_CreateMilestones
                            // with that value in Globals.
                            anInfo.NextOperation = ButtonOperation.OpenView;
                            anInfo.View = "OBRATIX_CreateMilestones";
                            break;
                        }
                    case "CreateProjectAsCopy":
                        {
                            anObject.Globals.Remove("BaseProject");
                            break;
                        }
                }
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }

        [AlfaMethod("ViewHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                ProjectManager.DeleteProject(Cntx, anInfo.Reference);
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For the copy selector, the caption and the :STEREOTYPE SQL parameter, whose
                // value is wrapped in single quotes, limit the choice to the current stereotype.
                // Without a stereotype, the selector is left as it is.
                if (anInfo.Name == "CreateProjectAsCopy")
                {
                    if (stereotype != null)
                    {
                        string className = stereotype.Name;

                        string stereotypeCaption = AlfaCore.Tr.TranslateMM(stereotype.Caption);
                        anInfo.SelectorInfo.Caption = string.Format(SolTr.Translate("Select {0}"), stereotypeCaption);

                        anInfo.SelectorInfo.SqlParams.Add(":STEREOTYPE", "'" + className + "'");
                    }
                }
                else
                {
                    base.OnGetSelector(anObject, anInfo);
                }
            }
            catch (Exception anError)
            {
                anObject.ErrorState.Set(anError);
            }
        }

        /// <summary>
        /// Only buttons that exist are changed. With a stereotype, each button's class becomes
        /// "Project:" plus the stereotype name, and its caption names the translated stereotype
        /// caption. Without one, only the template button changes: it is disabled. The copy button
        /// also gets the stereotype selector definition.
        /// </summary>
        protected virtual void UpdateButtonsDef(AlfaPresentationObject anObject)
        {
            AlfaButton button = null;
            button = anObject.FindButtonByName("CreateProjectFromTemplate");
            if (button != null)
            {

                if (stereotype != null)
                {
                    button.ClassName = "Project:" + stereotype.Name;
                    button.Caption = string.Format(SolTr.Translate("Create New {0} Based on Project Template..."), AlfaCore.Tr.TranslateMM(stereotype.Caption));
                }
                else
                {
                    button.Enabled = false;
                }
            }
            if (stereotype != null)
            {
                button = anObject.FindButtonByName("CreateProject");
                if (button != null)
                {
                    button.ClassName = "Project:" + stereotype.Name;
                    button.Caption = string.Format(SolTr.Translate("Create New {0}..."), AlfaCore.Tr.TranslateMM(stereotype.Caption));
                }
                button = anObject.FindButtonByName("CreateProjectSimple");
                if (button != null)
                {
                    button.ClassName = "Project:" + stereotype.Name;
                    button.Caption = string.Format(SolTr.Translate("Create New {0}..."), AlfaCore.Tr.TranslateMM(stereotype.Caption));
                }
                button = anObject.FindButtonByName("CreateProjectAsCopy");
                if (button != null)
                {
                    button.ClassName = "Project:" + stereotype.Name;
                    button.Caption = string.Format(SolTr.Translate("Create New {0} as Copy..."), AlfaCore.Tr.TranslateMM(stereotype.Caption));
                    button.ObjectSelector = "StandardSelector:PRJ_Stereotype_SelectorDef";
                }
            }
            

        }

    }
}
