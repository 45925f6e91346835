/*
 * Builds the server-side markup for a modal dialog that edits either a wizard or a single view,
 * held as one presentation object. CreateContent sets the translated caption and the help hook.
 * CreateDlgViewControls fills the body with a header, a ViewPanel and an optional collapse-tabs
 * button. CreateFooterControls fills the footer with language, step and action controls. Each
 * created control takes the next value from the inherited tab-index counter, so tab order follows
 * creation order unless it is moved on purpose. Element IDs and the client script variable all
 * come from the object's Id.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using System.Linq;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Web.UI;

using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    /// <summary>
    /// Modal dialog around one presentation object. Every non-wizard branch casts the object to
    /// AlfaView, so the object must be either an AlfaWizard or an AlfaView.
    /// </summary>
    public class EditorForm : ModalDialogForm
    {
        #region Private fields

        /// <summary>
        /// An OK button appears only when this flag and the view definition's HasOKButton are both
        /// true, so this flag can hide the button but never add one.
        /// </summary>
        bool bHasOKBtn = true;
        /// <summary>
        /// Works like the OK flag: both this and the view definition's HasCancelButton must be true
        /// for a Cancel button.
        /// </summary>
        bool bHasCancelBtn = true;

        /// <summary>
        /// The wizard or view being edited. Any other type would fail the AlfaView casts with an
        /// InvalidCastException.
        /// </summary>
        IPresentationObject po = null;

        /// <summary>
        /// Fixed pixel allowances that GetFrameSize adds to the content height for the dialog
        /// caption and the footer.
        /// </summary>
        int headerHeight = 30;
        int footerHeight = 62;

        /// <summary>
        /// When set, the view's data language is not refreshed, and the user-setting override in
        /// the language combo is skipped, so the currently chosen data language stays in effect.
        /// </summary>
        bool bLanguageChanged = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Derives the dialog ID and the client variable name from the object's Id, so the object
        /// must not be null. For example, Id "42" gives ID "editForm_42" and variable
        /// "var_editForm_42".
        /// </summary>
        public EditorForm(IContentProvider anOwner, IPresentationObject anObj)
            : base(anOwner)
        {
            po = anObj;
            ID = "editForm_" + anObj.Id;
            varName = GetVarName(anObj);
            bExtendedFooter = true;
            HasMaximizeButton = true;
        }

        public bool LanguageChanged
        {
            get { return bLanguageChanged; }
            set { bLanguageChanged = value; }
        }

        #endregion

        #region Public methods

        public bool HasOKButton
        {
            get { return bHasOKBtn; }
            set { bHasOKBtn = value; }
        }

        public bool HasCancelButton
        {
            get { return bHasCancelBtn; }
            set { bHasCancelBtn = value; }
        }

        /// <summary>
        /// Calls the base first so the dialog controls exist, then sets the caption. In Edit
        /// web-app mode the definition name is appended, e.g. "Customer (CustEdit)"; otherwise only
        /// the translated caption is shown.
        /// </summary>
        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);

            AlfaWizard wizard = null;
            AlfaView view = null;
            // For a wizard, caption and help settings are taken from its current view.
            if (po is AlfaWizard)
            {
                wizard = (AlfaWizard)po;
                view = wizard.CurrentView;
            }
            else
                view = (AlfaView)po;

            string caption = "";
            if (owner.App.WebAppMode == AlfaWebAppMode.Edit)
            {
                // Add name attribute of translated view so we can easily see what this form is
                if (wizard != null)
                    caption = Tr.TranslateMM(wizard.Caption) + " (" + wizard.Name + ")";
                else
                    caption = Tr.TranslateMM(view.Caption) + " (" + view.ViewDef.Name + ")";
            }
            else
            {
                if (wizard != null)
                    caption = Tr.TranslateMM(wizard.Caption);
                else
                    caption = Tr.TranslateMM(view.Caption);
            }
            
            SetDlgCaption(caption);

            // Create control context help
            if (view.ViewDef.ShowHelpIconInCaption)
            {
                // The help button calls ShowHelp on the client object that AddEmbededScripts
                // creates under varName, so both must use the same name.
                dlgHelpButton.Attributes["onclick"] = varName + ".ShowHelp()";
            }
        }

        protected override void AddEmbededScripts()
        {
            // With Id "42" this emits: var_editForm_42 = new EditorForm("var_editForm_42",
            // "editForm_42", "42");
            string script_str = string.Format("{0} = new EditorForm(\"{0}\", \"{1}\", \"{2}\");", varName, this.ID, po.Id) + Environment.NewLine;
            owner.AddContentObject("", null, script_str);
        }

        /// <summary>
        /// Overridable; this implementation adds no script files.
        /// </summary>
        public virtual JsFiles GetJsFileNames()
        {
            return new JsFiles();
        }

        public CssFiles GetCssFileNames()
        {
            return new CssFiles();
        }

        /// <summary>
        /// Static so other code can compute the same client variable name from the object without
        /// an instance.
        /// </summary>
        public static string GetVarName(IPresentationObject po)
        {
            return "var_editForm_" + po.Id;
        }

        /// <summary>
        /// Static ID builders. They must match the IDs assigned in CreateDlgViewControls and
        /// CreateFooterControls, because both use them.
        /// </summary>
        public static string GetViewDivId(IPresentationObject po)
        {
            return "editForm_view_div_" + po.Id;
        }

        public static string GetFooterId(IPresentationObject po)
        {
            return "editForm_footer_" + po.Id;
        }

        /// <summary>
        /// Fills the body with three parts in order: a wizard or editor header, then the ViewPanel,
        /// then the collapse-all-tabs button. Does nothing when no object is set.
        /// </summary>
        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            if (po == null)
                return;

            AlfaWizard wizard = null;
            AlfaView view = null;
            string viewType = "";
            if (po is AlfaWizard)
            {
                wizard = (AlfaWizard)po;
                view = wizard.CurrentView;
                viewType = "wizard";
            }
            else
            {
                view = (AlfaView)po;

                // Refreshes the data language only while LanguageChanged is false, so a language
                // switched by the user is not overwritten. CreateLeadLanguageControl applies the
                // same rule.
                if (!LanguageChanged)
                    view.RefreshDataLanguage();

                viewType = "editor";
            }

            // The client side locates the body through this ID, which GetViewDivId also builds for
            // other callers.
            aViewDiv.ID = GetViewDivId(po);

            if (wizard != null)
            {
                // comments block ONLY for Wizard
                this.CreateWizardHeader(aViewDiv, wizard);
            }
            else
            {
                this.CreateEditorHeader(aViewDiv, view);
            }

            // Keeps the index from before the ViewPanel uses its numbers. The collapse button,
            // created later, gets this earlier index so it comes before the panel's controls in
            // tab order.
            int tabIndex = this.tabIndex++; // Store current tabindex for collapse all tabs button

            // Create view panel
            ViewPanel viewPanel = new ViewPanel(owner, view);
            // The panel starts at the counter's next value and reports back the index after its
            // own controls, which becomes the shared counter.
            viewPanel.TabIndex = this.tabIndex;
            viewPanel.CreateContent(true);
            // Update the main tabIndex
            this.tabIndex = viewPanel.TabIndex;
            aViewDiv.Controls.Add(viewPanel);
            // Tells the client whether the panel belongs to a wizard or a standalone editor.
            viewPanel.Attributes["viewtype"] = viewType;

            // Create editor context help
            if (view.ViewType == AlfaViewType.Editor && view.ViewDef.ShowHelpIconInCaption)
            {
                viewPanel.Attributes["showhelp"] = "true";
            }

            // Returns at once for editors, because wizard is null for them.
            this.CreateWizardHiddenTexts(viewPanel, wizard);

            this.CreateCollapseAllTabsButton(aViewDiv, view, tabIndex);
        }
                
        /// <summary>
        /// Sets the footer ID and adds the wizard navigation or the editor buttons. Does nothing
        /// when no object is set.
        /// </summary>
        public override void CreateFooterControls(GenericControl aFooter)
        {
            if (po != null)
            {
                aFooter.ID = GetFooterId(po);

                if (po is AlfaWizard)
                {
                    AlfaWizard wizard = (AlfaWizard)po;
                    CreateWizardButtons(aFooter, wizard);
                }
                else
                    CreateEditorButtons(aFooter, (AlfaView)po);
            }
        }

        /// <summary>
        /// Adds a warning div to the footer's parent rather than to the footer itself. Returns null
        /// when the parent is missing or not a GenericControl. Any exception is swallowed, which
        /// also gives null. An empty text still adds the div with an empty paragraph.
        /// </summary>
        private GenericControl CreateLeadLanguagePlaceHolder(GenericControl aFooter, String text)
        {
            GenericControl result = null;
            try
            {
                if (aFooter.Parent != null && aFooter.Parent is GenericControl)
                {
                    GenericControl footer = (GenericControl)aFooter.Parent;
                    if (footer != null)
                    {
                        result = footer.CreateControl("div");
                        result.ClassName = "edt_footer_leadlanguage";
                        GenericControl newP = result.CreateControl("p");
                        newP.InnerText = text;
                        newP.Style["vertical-align"] = "top";
                        newP.Style["font-weight"] = "bold";
                        newP.Style["color"] = "red";
                        newP.Style["padding"] = "0px 2px 0px 0px";

                        if (result != null)
                            footer.Controls.Add(result);
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Decides whether to show the lead-language warning and returns the placeholder div.
        /// Returns null, adding nothing, when the view is not in Edit mode.
        /// </summary>
        private GenericControl CreateLeadLanguageControl(GenericControl aFooter)
        {
            bool needDisplayWarning = false;

            AlfaView aView = null;
            if (po is AlfaWizard)
            {
                AlfaWizard aWizard = (AlfaWizard)po;
                aView = aWizard.CurrentView;
            }
            else
            {
                aView = (AlfaView)po;

                if (!LanguageChanged)
                    aView.RefreshDataLanguage();
            }

            // Only views in edit mode get the lead-language div; other modes return before
            // anything is added.
            if (aView.ViewMode != AppViewMode.Edit)
                return null;

            // Check whether programmatic name exists
            int leadLanguage = 0;

            // The lead language is read from the LEADLANGUAGE value of the instance behind the
            // base reference. If there is no reference or the value is undefined, it stays 0 and
            // no warning is shown.
            AlfaReference baseRef = aView.BaseReference;
            if(!AlfaReference.IsNullOrEmpty(baseRef))
            {
                AlfaInstance inst = aView.ModelSource.GetInstance(baseRef);
                AlfaIntValue leadLan = inst.GetIntValue("LEADLANGUAGE");
                if(leadLan!= null && leadLan.Defined())
                {
                    leadLanguage = leadLan.Datum;
                }
            }
            

            
            if (leadLanguage != 0)
            {
                // current ModelSource DataCulture
                int currentMMCulture = aView.ModelSource.DataCulture;

                // A data culture of 127 is replaced by the default culture's base culture before
                // comparing.
                if (currentMMCulture == 127)
                    currentMMCulture = aView.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;

                //
                //  check exceptions from UserSettings.CaptureTranslatableContentInCurrentUILanguage
                //
                bool bTranslatableContentInCurrentUILanguage = false;
                SolutionOptions options = SolutionOptionsManager.GetOptions(aView.ModelSource.Context);
                // With the solution option and the user setting both on, the lead language is
                // compared with the current data culture. For example, lead 9 against data culture
                // 7 shows the warning.
                if (options.EnableTranslationToPrimaryLanguage)
                {
                    AlfaUser user = aView.ModelSource.User;
                    if (user != null)
                    {
                        if (user.UserSettings != null && user.UserSettings.CaptureTranslatableContentInCurrentUILanguage)
                        {
                            bTranslatableContentInCurrentUILanguage = true;
                            if (currentMMCulture != leadLanguage)
                            {
                                needDisplayWarning = true;
                            }
                        }
                    }
                }

                // Otherwise the lead language is compared with the default culture's base culture.
                // Lead 9 against default 7 warns; lead 7 against default 7 does not.
                if (!bTranslatableContentInCurrentUILanguage)
                {
                    // Check do we need to display warning that current view content not entered in lead languege
                    if (leadLanguage != aView.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture)
                        needDisplayWarning = true;
                }
            }

            if (needDisplayWarning)
            {
                string warning = Tr.Translate(Tr.Translate("The statutory language is not the same as the current interface language"));
                // Without a warning, the placeholder is still created with empty text.
                return CreateLeadLanguagePlaceHolder(aFooter, warning);
            }
            else
                return CreateLeadLanguagePlaceHolder(aFooter,"");
        }

        /// <summary>
        /// Content size plus the fixed header and footer allowances. For example, a view of 600x400
        /// with HeaderHeight 50 gives 600 x (400+50+30+62) = 600x542. A HeaderHeight of -1 adds
        /// nothing. Wizards use the definition's size and no header height.
        /// </summary>
        protected override Size GetFrameSize()
        {
            int width = 0;
            int height = 0;
            if (po is AlfaWizard)
            {
                AlfaWizard wizard = (AlfaWizard)po;
                width = wizard.WizardDef.Width;
                height = wizard.WizardDef.Height;
            }
            else
            {
                AlfaView view = (AlfaView)po;
                width = view.Width;
                height = view.Height;
                if (view.HeaderHeight != -1)
                    height += view.HeaderHeight;
            }
            height += headerHeight;
            height += footerHeight;
            return new Size(width, height);
        }

        /// <summary>
        /// Copies the selected button's exit hint into a panel attribute for the client. Any
        /// failure, such as a missing button, a missing key or a non-string value, is only logged
        /// at debug level, and the attribute is then left unset.
        /// </summary>
        void CreateWizardHiddenTexts(ViewPanel aViewPanel, AlfaWizard aWizard)
        {
            if (aWizard == null || aWizard.CurrentStep == null)
                return;

            AlfaWizardStep currentStep = aWizard.CurrentStep;

            //Tooltip for Button "ButtonExit" on a wizard
            try
            {
                // Exit button tooltip
                string exitButtonHint = (string)aWizard.SelectedButton.ButtonValuesForHtml["ExitButtonHint"];
                aViewPanel.Attributes["btnclose_hint"] = exitButtonHint;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, null, false);
            }
        }

        /// <summary>
        /// Builds the wizard comment block. Without HeaderHtml it shows step info, an optional
        /// image, the hint and a help link. With HeaderHtml it renders that template for the
        /// current culture. Nothing is built when there is no current step or the comments panel is
        /// off.
        /// </summary>
        void CreateWizardHeader(GenericControl aParent, AlfaWizard aWizard)
        {
            if (aWizard.CurrentStep == null || !aWizard.ShowCommentsPanel)
                return;

            AlfaWizardStep currentStep = aWizard.CurrentStep;

            GenericControl outerDisplay = aParent.CreateControl("div");
            outerDisplay.ClassName = "edt_comment";

            string selectedButtonCaption = aWizard.SelectedButton.Caption;

            string titleToDisplay;
            if (String.IsNullOrEmpty(currentStep.HeaderHtml))
            {
                titleToDisplay = "";

                if (aWizard.WizardDef.Type == AlfaWizardType.Straight)
                {
                    // For Straight wizards the step number is the selected button's 1-based
                    // position among the buttons. When IndexOfObject returns -1 the sum is 0 and
                    // is forced to 1. For example, the third of five buttons gives "Step 3 of 5:
                    // <caption>".
                    int amountOfsteps = aWizard.Buttons.Count;
                    int currentStepNumber = aWizard.Buttons.IndexOfObject(aWizard.SelectedButton) + 1;
                    if (currentStepNumber == 0) currentStepNumber = 1; // error in step count, set it to 1
                   
                    titleToDisplay = String.Format(Tr.Translate("Step {0} of {1}"), currentStepNumber, amountOfsteps);
                    if (!String.IsNullOrEmpty(selectedButtonCaption))
                        titleToDisplay += ": " + selectedButtonCaption;
                }
                else
                {
                    // Other wizard types show the step's LevelId instead of a position, and no
                    // total.
                    titleToDisplay = String.Format(Tr.Translate("Step {0}"), currentStep.LevelId);
                    if (!String.IsNullOrEmpty(selectedButtonCaption))
                        titleToDisplay += ": " + selectedButtonCaption;
                }


                if (!String.IsNullOrEmpty(aWizard.ImageString))
                {
                    GenericControl spanImage = outerDisplay.CreateControl("span");
                    spanImage.Style["display"] = "inline-block";
                    spanImage.InnerHtml = aWizard.ImageString;
                    outerDisplay.Controls.Add(GenericControl.CreateClearDiv());
                }

                if (!String.IsNullOrEmpty(titleToDisplay))
                {
                    GenericControl span_step = outerDisplay.CreateControl("span");
                    span_step.ClassName = "wzd_step_info";

                    // Ticket #31162 Wizard Panel stepping information has white font when it should be black. Fix wizard step color.
                    if (currentStep.CaptionColor != Color.Transparent)
                        span_step.Style.Add("color", ColorTranslator.ToHtml(currentStep.CaptionColor));

                    span_step.InnerText = titleToDisplay;

                    outerDisplay.Controls.Add(GenericControl.CreateClearDiv());
                }

                string hint = aWizard.SelectedButton.Hint;
                if (!string.IsNullOrWhiteSpace(hint))
                {
                    GenericControl span_stepcomment = outerDisplay.CreateControl("span");
                    span_stepcomment.ClassName = "wzd_step_comment";

                    // Encoding comes first, so the hint text cannot inject markup. Newlines are
                    // then turned into breaks, so those breaks are the only tags added.
                    hint = WebUtility.HtmlEncode(hint);
                    hint = Utils.ReplaceNewLinesWithHtmlBreaks(hint);

                    span_stepcomment.InnerHtml = hint;
                    outerDisplay.Controls.Add(GenericControl.CreateClearDiv());
                }

                string href = aWizard.GetHelpFile();
                if (!string.IsNullOrEmpty(href))
                {
                    GenericControl span_stephelp = outerDisplay.CreateControl("a");
                    span_stephelp.AddClass("wzd_step_help");
                    span_stephelp.AddClass(FocusMarkerClass);
                    span_stephelp.InnerText = Tr.Translate("Click to access help for this wizard step");
                    span_stephelp.Attributes["href"] = href;
                    span_stephelp.Attributes["target"] = "_blank";

                    // The help link takes the next tab index and advances the shared counter.
                    span_stephelp.SetTabIndexAttribute(TabIndex++);
                }

            }
            else
            {
                //Html Editor with Header
                AlfaNameValueCollection paramList = new AlfaNameValueCollection();
                // Template parameters: @BASE gets the step's base reference in SQL form, and
                // @CURRENT_STEP gets the selected button's caption.
                paramList["@BASE"] = currentStep.BaseReference.ToSqlString();
                paramList["@CURRENT_STEP"] = selectedButtonCaption;

                string htmlToDisplay = GetHtmlByCulture(currentStep.HeaderHtml, paramList, aWizard.CurrentView);
                // If the culture-specific rendering is empty, for example because the template
                // failed to parse, the raw HeaderHtml is shown as is.
                if (string.IsNullOrEmpty(htmlToDisplay))
                    outerDisplay.InnerHtml = currentStep.HeaderHtml;
                else
                    outerDisplay.InnerHtml = htmlToDisplay;
            }
        }

        /// <summary>
        /// Adds a comment div only when the view has header HTML and it renders to something
        /// non-empty. The div height is fixed to the view's HeaderHeight, which GetFrameSize also
        /// adds to the dialog height.
        /// </summary>
        void CreateEditorHeader(GenericControl aParent, AlfaView aView)
        {
            string hdrHtml = aView.GetHeaderHtml();
            if (string.IsNullOrEmpty(hdrHtml))
                return;
            
            AlfaNameValueCollection paramList = new AlfaNameValueCollection();
            // Only @BASE is supplied for editors; there is no step caption here.
            paramList["@BASE"] = aView.BaseReference.ToSqlString();

            string htmlToDisplay = GetHtmlByCulture(hdrHtml, paramList, aView);
            if (!string.IsNullOrEmpty(htmlToDisplay))
            {
                GenericControl commentsDiv = aParent.CreateControl("div");
                commentsDiv.ClassName = "edt_comment";
                commentsDiv.InnerHtml = htmlToDisplay;
                commentsDiv.Style["height"] = aView.HeaderHeight.ToString() + "px";
            }
        }

        /// <summary>
        /// Adds the collapse button only when the rendering options enable it and the view has
        /// tabs. The client-side ViewPanel object initialises the button through its ID, view Id
        /// plus "_coll_all_tabs_btn".
        /// </summary>
        void CreateCollapseAllTabsButton(GenericControl aParent, AlfaView aView, int aTabIndex)
        {
            AlfaGuiScheme.EditorRenderingOptioins renderingOptions = aView.GetEditorRenderingOptions();

            if (renderingOptions.ShowCollapseTabsButton && aView.HasTabs)
            {
                GenericControl collapseDiv = aParent.CreateControl("div");

                collapseDiv.ID = aView.Id + "_coll_all_tabs_btn"; // add _coll_all_tabs_btn suffix
                collapseDiv.SetTabIndexAttribute(aTabIndex);
                collapseDiv.AddClass("edt_stack_collapse_all_tabs");

                // Add image
                GenericControl img = collapseDiv.CreateControl("img");
                // The icon path comes from the runtime environment's system icon folder.
                img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("pg_toolbtn_collapseall.png");

                // Add JS script
                string jsScript = ViewPanel.JsVarName(aView) + ".InitCollapseAllTabsBtn('" + collapseDiv.ID + "')";
                // The script targets the panel's client variable, so it must run after the
                // ViewPanel script that defines that variable.
                owner.AddContentObject("", null, jsScript);
            }
        }

        /// <summary>
        /// Renders header HTML for the model's current culture with the given parameters. Parse
        /// errors are ignored, which can leave an empty document and an empty result; callers treat
        /// that as nothing to show. Temp-file download errors are also ignored. A non-empty result
        /// is reduced to its body content.
        /// </summary>
        string GetHtmlByCulture(string aHtml, AlfaNameValueCollection aParams, AlfaView aView)
        {
            AlfaXHtmlDocument hdrHtmlDoc = new AlfaXHtmlDocument(owner.App.ModelSource);
            hdrHtmlDoc.AllowNavigation = true;
            hdrHtmlDoc.TmpPath = AlfaRunTimeEnv.TmpRelativePath;
            try
            {
                hdrHtmlDoc.ReadFromString(aHtml);
            }
            catch { }

            string htmlToDisplay = hdrHtmlDoc.GetHtmlByCulture(owner.App.ModelSource.MMCulture, aParams);

            if (!string.IsNullOrEmpty(htmlToDisplay))
            {
                try
                {
                    hdrHtmlDoc.DownloadTempFiles(AlfaRunTimeEnv.TmpPhysicalPath, aView);
                }
                catch { }

                htmlToDisplay = HtmlContentValidator.ParseHtmlAndGetBody(htmlToDisplay);
            }

            return htmlToDisplay;
        }

        /// <summary>
        /// Footer order for wizards: lead-language div, language selector or empty placeholder,
        /// step chooser, then Forward and an optional Back. The lead-language div is attached to
        /// the footer's parent inside its own method.
        /// </summary>
        private void CreateWizardButtons(GenericControl aFooter, AlfaWizard aWizard)
        {
            GenericControl newControl = null;
            AlfaView aView = aWizard.CurrentView;


            // determine information in lead language
            newControl = CreateLeadLanguageControl(aFooter);

            if (aView.ViewType == AlfaViewType.Editor && aView.NeedLanguageSelector())
            {
                newControl = CreateLanguageControl(aFooter, aView);
                if (newControl != null)
                    aFooter.Controls.Add(newControl);
            }
            else
            {
                // Without a language selector an empty placeholder div with the same class is
                // added, so the footer keeps the same set of elements.
                newControl = CreateLanguagePlaceHolder();
                aFooter.Controls.Add(newControl);
            }

            if (aWizard.ShowSteps)
            {
                newControl = CreateWizardStepsControl(aFooter, aWizard);
                if (newControl != null)
                    aFooter.Controls.Add(newControl);
            }

            // Forward is created before Back, so it gets the earlier tab position.
            newControl = CreateButton(aFooter, "forward", aWizard.NextButtonName);
            ((WebButton)newControl).SetPrimaryStyle();

            if (aWizard.WizardDef.HasBackButton)
                {
                newControl = CreateButton(aFooter, "back", Tr.Translate("< Back"));
                // Back is shown but disabled when the wizard reports that going back is not
                // allowed.
                newControl.Disabled = !aWizard.BackButtonState;
            }
        }

        /// <summary>
        /// Multi-editors get Next (or Finish on the last base reference) and Previous, with
        /// Previous disabled on the first reference. Other views get optional Cancel and OK, where
        /// each requires both the view definition flag and this form's flag.
        /// </summary>
        private void CreateEditorButtons(GenericControl aFooter, AlfaView aView)
        {
            GenericControl newControl = null;

            if (aView.NeedLanguageSelector())
            {
                // determine information in lead language
                newControl = CreateLeadLanguageControl(aFooter);

                newControl = CreateLanguageControl(aFooter, aView);
                if (newControl != null)
                    aFooter.Controls.Add(newControl);
            }

            if (aView.IsMultiEditor)
            {
                WebButton btn;
                if (aView.HasNextBaseReference)
                    btn = CreateButton(aFooter, "next", Tr.Translate("Next >"));
                else
                    btn = CreateButton(aFooter, "next", Tr.Translate("Finish"));
                btn.SetPrimaryStyle(); 

                btn = CreateButton(aFooter, "previous", Tr.Translate("< Previous"));
                if (!aView.HasPreviousBaseReference)
                    btn.Disabled = true;
            }
            else
            {
                WebButton btnOK = null;
                WebButton btnCancel = null;
                if (aView.ViewDef.HasCancelButton && bHasCancelBtn)
                {
                    string cancelButtonCaption = string.IsNullOrWhiteSpace(aView.ViewDef.CancelButtonCaption) ? Tr.Translate("Cancel") : Tr.TranslateMM(aView.ViewDef.CancelButtonCaption);
                    btnCancel = CreateButton(aFooter, DlgResCancel, cancelButtonCaption);
                }
                
                if (aView.ViewDef.HasOKButton && bHasOKBtn)
                {
                    string okButtonCaption = string.IsNullOrWhiteSpace(aView.ViewDef.OkButtonCaption) ? Tr.Translate("OK") : Tr.TranslateMM(aView.ViewDef.OkButtonCaption);
                    btnOK = CreateButton(aFooter, DlgResOk, okButtonCaption);
                    btnOK.SetPrimaryStyle();
                }
                // Cancel is created first, then the tab indices are swapped. OK takes the index
                // Cancel was created with, and Cancel takes the counter's current value, so OK
                // comes ahead of Cancel in tab order.
                if (btnOK != null && btnCancel != null)
                {
                    btnOK.TabIndex = btnCancel.TabIndex;
                    btnOK.SetTabIndexAttribute(btnCancel.TabIndex);
                    btnCancel.TabIndex = TabIndex;
                    btnCancel.SetTabIndexAttribute(TabIndex);
                }
            }
        }

        /// <summary>
        /// Wizards always have a footer. Views have one only when they have a button, a language
        /// selector or multi-editor navigation, which matches what CreateEditorButtons can add.
        /// </summary>
        protected override bool HasFooter()
        {
            bool res = false;
            if (po is AlfaWizard)
            {
                res = true;
            }
            else
            {
                AlfaView view = (AlfaView)po;
                res = (view.ViewDef.HasCancelButton || view.ViewDef.HasOKButton || view.NeedLanguageSelector() || view.IsMultiEditor);
            }
            return res;
        }

        /// <summary>
        /// Empty div that stands in for the language selector.
        /// </summary>
        GenericControl CreateLanguagePlaceHolder()
        {
            GenericControl newControl = new GenericControl("div");
            newControl.ClassName = "edt_lang_selector";
            return newControl;
        }

        /// <summary>
        /// Builds the data-language combo. The selected culture is the view's DataCulture, or the
        /// default base culture when that is Invariant. For views that have not changed language,
        /// the user-setting branch then uses the model's data culture, replacing 127 with the
        /// default base culture.
        /// </summary>
        GenericControl CreateLanguageControl(GenericControl aFooter, AlfaView aView)
        {
            AlfaMultiCultureManager mmMan = owner.App.ModelSource.MultiCultureManager;

            Combobox combo = new Combobox(owner);
            combo.ID = aView.Id + "_lang";

            int currentMMCulture = 127;
            if (aView.DataCulture != AlfaMultiCultureManager.Invariant)
                currentMMCulture = aView.DataCulture;
            else
                currentMMCulture = mmMan.DefaultCulture.BaseCulture;

            if (!(po is AlfaWizard))
            {
                if (!bLanguageChanged )
                {
                    //
                    //  UserSettings.CaptureTranslatableContentInCurrentUILanguage
                    //
                    SolutionOptions options = SolutionOptionsManager.GetOptions(aView.ModelSource.Context);
                    if (options.EnableTranslationToPrimaryLanguage)
                    {
                        AlfaUser user = aView.ModelSource.User;
                        if (user != null)
                        {
                            if (user.UserSettings != null && user.UserSettings.CaptureTranslatableContentInCurrentUILanguage)
                            {
                                currentMMCulture = aView.ModelSource.DataCulture;
                                if (currentMMCulture == 127)
                                    currentMMCulture = mmMan.DefaultCulture.BaseCulture;
                            }
                        }
                    }
                }
            }

            combo.Attributes["cur_lang"] = currentMMCulture.ToString();

            //Add languages to combobox
            for (int i = 0; i < mmMan.MMCultures.Count; i++)
            {
                AlfaMMCulture mmCulture = mmMan.MMCultures[i];
                // Only translation cultures and the default culture are listed; all others are
                // skipped.
                if (!mmCulture.IsInstTrans && !mmCulture.IsDefault)
                {
                    // not translation, act as invariant
                    continue;
                }
                // The caption is the three-letter Windows language name plus the title-cased
                // native name, and the value is the base culture id as text. CultureInfo throws
                // for an id that .NET does not support.
                CultureInfo cultureInfo = new CultureInfo(mmCulture.BaseCulture);
                string nativeName = (cultureInfo.TextInfo.ToTitleCase(cultureInfo.NativeName));
                string translatedName = cultureInfo.ThreeLetterWindowsLanguageName + " " + nativeName;
                ValuePair pair = new ValuePair(translatedName, mmCulture.BaseCulture.ToString());
                pair.ShortCaption = cultureInfo.ThreeLetterWindowsLanguageName;

                if (mmCulture.BaseCulture == currentMMCulture)
                    pair.Selected = true;

                combo.Items.Add(pair);
            }

            // The combo takes the next tab index. The counter then continues from the index the
            // combo reports after building its content.
            combo.TabIndex = this.TabIndex++;
            combo.CreateContent(true);
            this.TabIndex = combo.TabIndex;
            combo.AddClass(FocusMarkerClass);
            combo.AddClass("edt_lang_selector");

            // The tooltip names the selected culture in the display language of .NET, followed by
            // a translated hint.
            CultureInfo currentCulture = new CultureInfo(currentMMCulture);
            combo.Attributes["title"] = currentCulture.DisplayName + ". " + Tr.Translate("Open the drop-down menu and select a different language to start capturing information in the selected language.");

            return combo;
        }

        /// <summary>
        /// Returns null, so no chooser is added, when the wizard has at most one step. Otherwise
        /// builds a one-row table with a label and a combo. Item values are zero-based step indices
        /// as text, and cur_step holds the current index.
        /// </summary>
        GenericControl CreateWizardStepsControl(GenericControl aFooter, AlfaWizard aWizard)
        {
            List<StepData> steps = aWizard.GetStepNames();
            if (steps.Count <= 1)
                return null;

            GenericControl result = new GenericControl(owner, "table");
            result.ClassName = "wzd_steps_tbl";
            
            GenericControl tr = result.CreateControl("tr");
            GenericControl td = tr.CreateControl("td");
            td.InnerText = Tr.Translate("Go to Step:");
            td.Style["vertical-align"] = "middle";
            td.Style["font-weight"] = "bold";
            td.Style["padding"] = "0px 4px 0px 0px";

            td = tr.CreateControl("td");

            Combobox combo = new Combobox(owner);
            td.Controls.Add(combo);
            combo.ID = aWizard.Id + "_steps";

            int currentStepIndex = aWizard.GetCurrentStepIndex();
            combo.Attributes["cur_step"] = currentStepIndex.ToString();

            string currentStepTitle = "";

            for (int i = 0; i < steps.Count; i++)
            {
                string ccpt = steps[i].Caption;
                ValuePair pair = new ValuePair(ccpt, i.ToString());

                if (i == currentStepIndex)
                {
                    pair.Selected = true;
                    currentStepTitle = ccpt;
                }

                // Colours a step item only when its caption colour is set, that is, not
                // Color.Empty.
                if (steps[i].CaptionColor != Color.Empty)
                    pair.Color = ColorTranslator.ToHtml(steps[i].CaptionColor);

                combo.Items.Add(pair);
            }

            // The same tab-index handoff as in the language combo, so the step chooser follows the
            // language selector in tab order.
            combo.TabIndex = this.TabIndex++;
            combo.CreateContent(true);
            this.TabIndex = combo.TabIndex;
            combo.AddClass(FocusMarkerClass);
            combo.AddClass("wzd_steps");
            combo.Attributes["title"] = currentStepTitle + ". " + Tr.Translate("Open the drop-down menu in order to select a different wizard step.");

            return result;
        }

        #endregion
    }
}
