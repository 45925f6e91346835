using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ObdaLix;
using ObveVo;
using Microsoft.Extensions.DependencyInjection;
using MibeNor;
using Newtonsoft.Json;
using System.Reflection;
using QuanoLix.Cryptography;
using Microsoft.Extensions.Options;
using System.Web;

#if AlfaOpenApi
using AlfaOpenApiClient;
#endif
using DevExpress.DashboardWeb;
using Microsoft.AspNetCore.Http;
using ImageMagick;
using yWorks.Algorithms;
using DevExpress.DashboardCommon;

namespace PrideRen
{
    /// <summary>
    ///  Gestisce oggetto che permette di visualizzare oggetti alfa
    /// il nome signofica pagina di gestione oggetto Object View
    /// </summary>
    public partial class AlfaObjectView : AlfaCodeHandler
    {
        #region methods

        private void CreateLegacyToolbar(AlfaReference objDefRef)
        {
            AlfaViewDef viewDef = new AlfaViewDef();
            AlfaControlDef innerObj = new AlfaControlDef();
            viewDef.Controls.Add(innerObj);
            innerObj.Name = "ProfileToolBar";
            innerObj.Type = "Presentation";
            innerObj.SubType = "ObjectProfileToolBar";
            innerObj.Source = this.ProfileName;
            innerObj.Parameters = this.Name;
            AlfaView pv = new AlfaView(this.ms, viewDef, "OV_Toolbar");
            pv.SetBaseReference(BaseReference);
            pv.ObjectView = this;
            pv.Activator = View;
            pv.InitWithoutGetData();
            pv.CompleteInit();

            if (pv.Controls.Count > 0)
            {
                var aPreobj = pv.Controls[0].PresentationObject;
                if (aPreobj == null) return;
                aPreobj.View = View;
                Toolbar = aPreobj;

                int btnCount = Toolbar.Buttons.Count;

                #region List of workflows

                var filterBtn = Toolbar.Buttons.FirstOrDefault(bt => bt.Operation == ButtonOperation.ShowFilterControls);

                if (filterBtn == null)
                {
                    AlfaButton toAdd = new AlfaButton()
                    {
                        Id = $"{pv.Id}_0_{View.Id}B_{++btnCount}",
                        Operation = ButtonOperation.ShowFilterControls,
                        Hint = Tr.Translate("Filter this page"),
                        Picture = "Filter",
                        ApplyTo = AlfaButton.ButtonApplyToSystem,
                        Location = ButtonLocation.OnContentMenu,
                        Visible = false,
                        Enabled = false
                    };
                    Toolbar.Buttons.Add(toAdd);
                }

                // No caption => no visible
                var wfButs = Toolbar.Buttons.FindAll(b =>
                    b.Operation == ButtonOperation.RunCommand &&
                    !(b.Tag is AlfaWorkflowInfo));

                foreach (var button in wfButs)
                {
                    var btnparts = new QuanoLix.AlfaStrArray(button.View, ":");
                    if (btnparts.Count != 2 || btnparts[0] != "Workflow") continue;
                    var wfTemplate = ms.WorkflowManager.GetWorkflowTemplate(btnparts[1]);
                    if (wfTemplate == null || !ms.Solution.IsMatchWorkspaces(wfTemplate,null)) continue;

                    bool edit = false;
                    if (ms.RightsManager != null)
                    {
                        edit = ms.RightsManager.HasEditRights(BaseReference);
                    }
                    //Se ho edit oppure il wf và aperto sempre
                    if (!(edit || wfTemplate.ObjectPermission == AlfaWorkflowTemplate.Permissions.Allowed)) continue;

                    ms.GetClassAndStereotypeName(BaseReference);

                    if (!wfTemplate.CanStartForNewObject) continue;
                    {
                        button.Tag = new AlfaWorkflowInfo(wfTemplate, true);
                        button.ApplyTo = ButtonApplyTo.NewObject.ToString();
                        button.Caption = button.Caption.IsDefined() ? button.Caption
                            : Tr.TranslateMM(wfTemplate.CaptionForNewObject);
                        button.Id = wfTemplate.Reference.ToSqlString();
                        button.DisableInShowMode = false;
                        button.Location = ButtonLocation.Standard;
                        button.Picture = "Workflow";
                    }
                }

                if (Toolbar.Buttons.Find(b => b.Location == ButtonLocation.Standard) != null)
                {
                    AddSeparator(pv, ref btnCount);
                }

                #endregion

                if (!bAddAdministrativeButtons) return;

                CA_CustomizationManager caCstmzManager = ModelSource.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
                if (View.Application.TestMode == AlfaViewTestMode.CustomizeObjectView && ObjectViewDef != null)
                {
                    string btnId = $"{pv.Id}_0_{View.Id}ExpandSave_{++btnCount}";
                    AlfaButton btn = new AlfaButton
                    {
                        Id = btnId,
                        Caption = Tr.Translate((AlfaUIControlTexts.SaveExpandChanges).GetDescription()),
                        Location = ButtonLocation.OnContentMenu,
                        DisableInShowMode = false,
                        Hint = Tr.Translate(AlfaUIControlTexts.SaveExpandChanges),
                        Picture = "alfa alfa-icon-save-as-default-view",
                        Operation = ButtonOperation.CA_SaveExpand,
                        ApplyTo = AlfaButton.ButtonApplyToDesignTime.ToString(),
                        Name = "SaveCAExpandChanges",
                        RescanAfterExecution = false
                    };
                    SetButtonEnabled(btn);
                    Toolbar.Buttons?.Insert(0, btn);
                }

                /*--------------------------Gestione NON RAPIDA----------------------*/
                if (ObjectViewDef?.Entries.Cast<AlfaViewEntry>().Count() > 0 || ObjectViewDef?.Cockpits.Count > 0)
                {
                    if (bEnableAddContent)
                    {
                        // Add content
                        string btnId = $"{pv.Id}_0_{View.Id}B_{++btnCount}";
                        AlfaButton btn = new AlfaButton()
                        {
                            Id = btnId,
                            Caption = Tr.Translate((AlfaUIControlTexts.AddContent).GetDescription()),
                            Location = ButtonLocation.OnContentMenu,
                            DisableInShowMode = false,
                            Picture = "alfa alfa-icon-add-content",
                            Operation = ButtonOperation.CA_AddContent,

                        };
                        if (View.Application.TestMode == AlfaViewTestMode.CustomizeObjectView)
                            btn.ApplyTo = AlfaButton.ButtonApplyToDesignTime.ToString();
                        else
                            btn.ApplyTo = null;

                        Toolbar.Buttons.Add(btn);
                    }

                    if (bEnableUserPages)
                    {
                        string btnStrId = $"{pv.Id}_0_{View.Id}B_{++btnCount}";
                        AlfaButton btnNoei = new AlfaButton()
                        {
                            Id = btnStrId,
                            Caption = Tr.Translate((AlfaUIControlTexts.NewCAEndUserPage).GetDescription()),
                            Location = ButtonLocation.OnContentMenu,
                            Enabled = true,
                            DisableInShowMode = false,
                        };

                        if (View.Application.TestMode == AlfaViewTestMode.CustomizeObjectView)
                            btnNoei.ApplyTo = AlfaButton.ButtonApplyToDesignTime.ToString();
                        else
                            btnNoei.ApplyTo = null;

                        btnNoei.Picture = "alfa alfa-icon-new";
                        btnNoei.Operation = ButtonOperation.CA_AddPage;
                        Toolbar.Buttons.Add(btnNoei);

                        if (IsRestoreCAPageButtonEnabled())
                        {
                            string btnResId = $"{pv.Id}_0_{View.Id}B_{++btnCount}";
                            AlfaButton btnRes = new AlfaButton
                            {
                                Id = btnResId,
                                Caption = Tr.Translate((AlfaUIControlTexts.RestoreCAEndUserPage).GetDescription()),
                                Location = ButtonLocation.OnContentMenu,
                                Enabled = true,
                                DisableInShowMode = false,
                            };

                            if (View.Application.TestMode == AlfaViewTestMode.CustomizeObjectView)
                                btnRes.ApplyTo = AlfaButton.ButtonApplyToDesignTime.ToString();
                            else
                                btnRes.ApplyTo = null;

                            btnRes.Picture = "alfa alfa-icon-show-hide-page";
                            btnRes.Operation = ButtonOperation.CA_Restore;
                            Toolbar.Buttons.Add(btnRes);
                        }
                    }

                    // add to content repository button
                    string btnAtoCrId = $"{pv.Id}_0_{View.Id}B_{++btnCount}";
                    AlfaButton btnAtoCr = new AlfaButton()
                    {
                        Id = btnAtoCrId,
                        Caption = Tr.Translate((AlfaUIControlTexts.AddToContentRepository).GetDescription()),
                        Location = ButtonLocation.OnContentMenu,
                        Enabled = true,
                        DisableInShowMode = false,
                        ApplyTo = null,
                        Picture = "alfa alfa-icon-add-to-content-repository",
                        Operation = ButtonOperation.CA_AddToContentRepository
                    };
                    Toolbar.Buttons.Add(btnAtoCr);
                    SetButtonEnabled(btnAtoCr);

                    //Rename page button
                    string btnRenpId = $"{pv.Id}_0_{View.Id}B_{++btnCount}";
                    AlfaButton btnRenP = new AlfaButton()
                    {
                        Id = btnRenpId,
                        Caption = Tr.Translate((AlfaUIControlTexts.CARenamePage).GetDescription()),
                        Location = ButtonLocation.OnContentMenu,
                        Enabled = true,
                        DisableInShowMode = false,
                        ApplyTo = null,
                        Name = EnumCommonExtensions.GetEnumName(ButtonOperation.RenameCAContentPage),
                        Picture = "alfa alfa-icon-edit",
                        Operation = ButtonOperation.RenameCAContentPage
                    };
                    Toolbar.Buttons.Add(btnRenP);
                    SetButtonEnabled(btnRenP);
                    if (View.Application.TestMode == AlfaViewTestMode.CustomizeObjectView)
                        btnRenP.ApplyTo = AlfaButton.ButtonApplyToDesignTime.ToString();
                    else
                        btnRenP.ApplyTo = null;

                    //Delete page button
                    string btnDelId = $"{pv.Id}_0_{View.Id}B_{++btnCount}";
                    AlfaButton btnDel = new AlfaButton()
                    {
                        Id = btnDelId,
                        Caption = Tr.Translate((AlfaUIControlTexts.DeleteCAEndUserPage).GetDescription()),
                        Location = ButtonLocation.OnContentMenu,
                        Enabled = true,
                        DisableInShowMode = false,
                    };
                    if (View.Application.TestMode == AlfaViewTestMode.CustomizeObjectView)
                        btnDel.ApplyTo = AlfaButton.ButtonApplyToDesignTime.ToString();
                    else
                        btnDel.ApplyTo = null;
                    btnDel.Picture = "alfa alfa-icon-delete";
                    btnDel.Operation = ButtonOperation.CA_DeletePage;
                    Toolbar.Buttons.Add(btnDel);
                    SetButtonEnabled(btnDel);

                    // Export content button
                    var exportBtnId = $"{pv.Id}_0_{View.Id}B_{++btnCount}";
                    var exportBtn = new AlfaButton()
                    {
                        Id = exportBtnId,
                        Caption = Tr.Translate(AlfaUIControlTexts.ExportThisView),
                        Location = ButtonLocation.OnContentMenu,
                        Enabled = true,
                        DisableInShowMode = false,
                        ApplyTo = null,
                        Picture = "alfa alfa-icon-export",
                        Operation = ButtonOperation.RunCommand
                    };

                    //Children
                    Toolbar.Buttons.Add(exportBtn);

                    //"Esporta Tutto"
                    var exportBtnAllId = $"{pv.Id}_0_{View.Id}B_{++btnCount}";
                    var ebtn = exportBtn.CreateChildButton();
                    ebtn.Id = exportBtnAllId;
                    ebtn.Caption = Tr.Translate(AlfaUIControlTexts.ExportAllThisViews);
                    ebtn.Location = ButtonLocation.OnContentMenu;
                    ebtn.Enabled = true;
                    ebtn.DisableInShowMode = false;
                    ebtn.ApplyTo = null;
                    ebtn.Operation = ButtonOperation.RunCommand;

                    var importBtnId = $"{pv.Id}_0_{View.Id}B_{++btnCount}";
                    var importBtn = exportBtn.CreateChildButton();
                    importBtn.Id = importBtnId;
                    importBtn.Caption = Tr.Translate(AlfaUIControlTexts.ImportThisView);
                    importBtn.Location = ButtonLocation.OnContentMenu;
                    importBtn.Enabled = true;
                    importBtn.DisableInShowMode = false;
                    importBtn.ApplyTo = null;
                    importBtn.Operation = ButtonOperation.RunCommand;
                };
                //------------------------------------------------------------

                string btnRprId = $"{pv.Id}_0_{View.Id}B_{++btnCount}";
                AlfaButton btnRpr = new AlfaButton()
                {
                    Id = btnRprId,
                    Caption = Tr.Translate((AlfaUIControlTexts.RestoreCAContentPage).GetDescription()),
                    Location = ButtonLocation.OnContentMenu,
                    DisableInShowMode = false,
                    Picture = "alfa alfa-icon-restore-content-page",
                    Operation = ButtonOperation.ResetCustomView
                };

                if (View.Application.TestMode == AlfaViewTestMode.CustomizeObjectView)
                    btnRpr.ApplyTo = AlfaButton.ButtonApplyToDesignTime.ToString();
                else
                    btnRpr.ApplyTo = null;

                SetButtonEnabled(btnRpr);
                Toolbar.Buttons.Add(btnRpr);

            }
        }


        public bool SetButtonEnabled(AlfaButton btn)
        {
            bool personalizeMode = View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;
            bool retVal = true;

            CA_CustomizationManager caCstmzManager = ModelSource.ServiceProvider.GetRequiredService<CA_CustomizationManager>();

            switch (btn.Operation)
            {
                case ButtonOperation.ResetCustomView:
                    retVal = IsRestoreCAPageButtonEnabled();
                    break;

                case ButtonOperation.CA_SaveExpand:
                     var cstmzStrings = caCstmzManager.GetCstmzStrings(this, ObjectViewDef.Reference, personalizeMode);
                    if (AlfaReference.IsNullOrEmpty(cstmzStrings.Item3))
                    {
                        retVal = false;
                        break;
                    }

                    if (ObjectViewDef.WriteXmlContent() == cstmzStrings.Item1)
                    {
                        retVal = false;
                        break;
                    }

                   break;

                case ButtonOperation.CA_DeletePage:
                case ButtonOperation.RenameCAContentPage:
                case ButtonOperation.CA_AddToContentRepository:
                {
                    AlfaButton selButton = TabRoot.GetSelectedButton();

                    if (selButton != null)
                        retVal = caCstmzManager.IsEndUserPage(this, objViewDef, selButton.Name);
                    break;
                }
            }

            btn.Enabled = retVal;
                
            return retVal;

        }


        private void AddSeparator(AlfaView aView, ref int btnCount)
        {
            string btnId = $"{aView.Id}_0_{View.Id}B_{++btnCount}";

            AlfaButton btn = new AlfaButton
            {
                Id = btnId,
                Caption = "-",
                Location = ButtonLocation.Standard,
                DisableInShowMode = false,
                Picture = "",
                Operation = ButtonOperation.None,
                ApplyTo = null,

            };

            Toolbar.Buttons.Add(btn);
        }


        private void TryMergePageToolbarButtons(AlfaButton aBtn)
        {
        }

        private void CreateNotEmbeddedView(AlfaView aView, AlfaViewDef aViewDef, AlfaViewType aViewType, bool bGetData)
        {
            aView.SetViewDef(aViewDef);
            aView.SetBaseReference(this.BaseReference);
            aView.SetRightsMode();
            aView.FormatString = this.FormatString;

            string strBasicInstanceImage = GetBaseInstanceImage();

            if (String.IsNullOrEmpty(strBasicInstanceImage))
            {
                aView.Caption = Tr.TranslateMM(aViewDef.Caption);
            }
            else
            {
                aView.Caption = strBasicInstanceImage;
            }

            StandardHelpVisible = aViewDef.StandardHelpVisible;
            if (aViewDef.StandardHelpVisible)
            {
                aView.HelpFile = AlfaHelpManager.GetHelpFile(ms, aViewDef.HelpFile, aViewDef.HelpIndex);
            }
            else
            {
                aView.HelpFile = "";
            }

            string customHelpIndex = aViewDef.CustomHelpIndex;
            customHelpIndex = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, customHelpIndex);

            if (!String.IsNullOrEmpty(customHelpIndex)
                && Uri.IsWellFormedUriString(customHelpIndex, UriKind.Absolute))
            {
                aView.CustomHelpFile = customHelpIndex;
            }
            else
            {
                aView.CustomHelpFile = "";
            }

            string automatedHelpIndex = aViewDef.AutomatedHelpIndex;
            automatedHelpIndex = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, automatedHelpIndex);
            automatedHelpIndex = AlfaCore.AutomatedHelp.GetAutomatedHelpFile(ms, automatedHelpIndex);

            if (String.IsNullOrEmpty(automatedHelpIndex))
            {
                aView.AutomatedHelpFile = "";
            }
            else
            {
                aView.AutomatedHelpFile = automatedHelpIndex;
            }

            aView.HasHeader = aViewDef.HasObjectCaption && aViewDef.ShowHeader;

            //obviamente se l'oggetto è instanza di classe cosa lo mostro a fare l'header?
            if (BaseReference.InstanceId < 0)
                aView.HasHeader = false;

            aView.ViewType = aViewType;

            if (objViewDef != null)
            {
                aView.ViewDef.IsCustomizable = objViewDef.IsCustomizable;
            }

            aView.InitWithoutGetData();
            aView.CompleteInit();
        }

        private AlfaView InitiateViewCreationForContentAreaItem(AlfaButton aBtn)
        {
            var viewDef = aBtn.OvRuntimeOptions().ViewDef;
            var rtInfo = aBtn.OvRuntimeOptions().CAInfo;

            if (rtInfo == null)
                rtInfo = currentRTInfo;

            if (viewDef == null)
            {
                throw new PrideRenException(Tr.Translate("Can not navigate to item"));
            }
            
            string viewId = this.Id + "_" + aBtn.Id;
            AlfaView innerView = new AlfaView(ms, viewId);

            innerView.HostingContentAreaItemButton = aBtn;
            innerView.HostingContentArea = this;

            innerView.SetViewDef(viewDef);
            innerView.Id = viewId;
            innerView.SetBaseReference(rtInfo.BaseReference);
            innerView.SetCalculatedPropertyViewNamesForGroupBoxControls();
            innerView.SetRightsMode();
            innerView.FormatString = rtInfo.FormatString;
            innerView.HasHeader = false;
            innerView.ViewType = AlfaViewType.Internal;

            if (aBtn.OvRuntimeOptions().ViewEntry != null)
            {
                innerView.ConfigName = aBtn.OvRuntimeOptions().ViewEntry.ConfigName;
            }

            innerView.HostingContentAreaItemType = GetPageItemType(aBtn);
            return innerView;
        }

        private void CreateProprtyGroupViewButtons(List<AlfaViewDef> viewDefs)
        {
            var aParentButton = contentRoot.FindButtonByName("Profile_Content_Page");
            for (int i = viewDefs.Count - 1; i >= 0; i--)
            {
                AlfaViewDef viewDef = viewDefs[i];
                AlfaButton btn = CreatePropertyGroupViewButton(aParentButton, viewDef, true);
                if (viewDef.ViewEntry != null)
                    btn.OvRuntimeOptions().PersistentNameForContentArea = viewDef.ViewEntry.Name.EnsureValidId();
            }
        }

        private AlfaButton CreatePropertyGroupViewButton(AlfaButton aParentButton,
            AlfaViewDef aViewDef, bool bInserFirst)
        {
            AlfaButton childView = bInserFirst ?
                aParentButton.CreateChildButton(0) : aParentButton.CreateChildButton();

            childView.View = "PropertyGroupItem";
            childView.OvRuntimeOptions().ViewDef = aViewDef;
            childView.Caption = aViewDef.Caption;
            childView.Id = this.Id + "_prop_goup_view_btn_" + aParentButton.MenuItems.Count.ToString(CultureInfo.InvariantCulture);
               
            return childView;
        }

        public static AlfaView.HostingContentAreaItemTypes GetPageItemType(AlfaButton aBtn)
        {
            var retVal = AlfaView.HostingContentAreaItemTypes.NotEmbedded;
            ObjectViewRuntimeTagOptions opts = aBtn.OvRuntimeOptions();

            if (opts.ViewEntry?.Type == QuanoLix.AlfaViewEntry.Types.Cockpit ||
                opts.ViewEntry?.Type == QuanoLix.AlfaViewEntry.Types.Widget)
                return AlfaView.HostingContentAreaItemTypes.Widget;

            if (opts.ViewEntry?.Type == QuanoLix.AlfaViewEntry.Types.CategorizedVisualItem)
                return AlfaView.HostingContentAreaItemTypes.CategorizedVisualItem;

            switch (opts.ViewDef.Name)
            {
                case "workspace_view_def":
                    retVal = AlfaView.HostingContentAreaItemTypes.Workspace;
                    break;
                case "property_group_view_def":
                    retVal = AlfaView.HostingContentAreaItemTypes.PropertyGroup;
                    break;
                case "error_view_def":
                    retVal = AlfaView.HostingContentAreaItemTypes.Error;
                    break;
                default:
                    retVal = AlfaView.HostingContentAreaItemTypes.GraphicView;
                    break;
            }

            return retVal;
        }

        public static string GetContentItemId(string viewId, string parentButtonID, string buttonId)
        {
            return String.Join("-", viewId, parentButtonID, buttonId);
        }

        public static string GetContentItemEmbeddedPresObjId(string viewId, string parentButtonID, string buttonId)
        {
            return String.Join("_", AlfaObjectView.GetContentItemId(viewId, parentButtonID, buttonId), "pres_obj");
        }

        public string GetObjectViewFullName()
        {
            return this.Name;
        }

        private void ApplyObjectViewFilter(string anXmlObjName)
        {
            if (BaseReference.IsEmpty)
                return;

            var instance = ms.GetActualInstance(BaseReference);
            if (instance == null)
                return;

            ObjectViewFilterManager objManager = new ObjectViewFilterManager(ModelSource.Context);
            try
            {
                objManager.Init(anXmlObjName);
            }
            catch
            {
                return;
            }

            objManager.ApplyFilters(this, instance);
        }

        #endregion

        #region executionConditions

        public bool ExecutionConditions(ExecutionObjectUseArray usages, string owner)
        {
            //se sono qui dentro, ho già verificato che ho i diritti di accesso
            //ora devo verificare le execution conditions, quindi non devo verificare le richieste se sono un non owner


            for (int i = 0; i < usages.Count; i++)
            {
                if (ExecutionCondition(usages[i], owner) == false)
                    return false;
            }

            return true;
        }

        protected bool ExecutionCondition(AlfaExecObjectUsage usage, string owner)
        {
            if (usage == null || usage.IsEmpty)
                return true;

            AlfaNameValueCollection evalValues = new AlfaNameValueCollection();
            //prendo tutte le view presenti
            AlfaControlArray allCtrl = view.GetAllControls();
            for (int i = 0; i < allCtrl.Count; i++)
            {
                string value = view.GetControlValue(allCtrl[i].Name);
                if (!String.IsNullOrWhiteSpace(value))
                    evalValues.Add(allCtrl[i].Name, value);
            }

            return view.ModelSource.ExecuteCondition(usage, owner, evalValues, view.BaseReference, view.ContextReference).IsOk;
        }

        #endregion //executionConditions
    }
}
