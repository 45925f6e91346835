using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.DataQuality;
using ObdaLix;
using PrideRen.AlfaViewRelatedClasses;
using MibeNor;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Syncfusion.DocIO.DLS;
using yWorks.Algorithms;

namespace PrideRen
{
    public partial class AlfaView : AlfaPresentationObject, IAlfaView
    {
        #region public method
        /// <summary>
        /// Automated Q27192:API The DeleteErroneousValues API should also clear the values and not only the Data in the Listview
        /// </summary>
        public void ClearControlValues(AlfaControl aControl)
        {
            // A null control is ignored: nothing is cleared and no context update or visibility
            // check runs.
            if (aControl == null)
            {
                return;
            }
            // Set only when a non-empty stored value is really removed, so the context update and
            // visibility rules run at most once per call, and not at all if every matching value
            // was already empty.
            var isChanged = false;
            AlfaControlArray aControlArray = new AlfaControlArray();
            // The array is filled by GetAllChildControls, and only those controls whose definition
            // has AllowClearValue set are touched.
            aControl.GetAllChildControls(aControlArray);
            for (int i = 0; i < aControlArray.Count; i++)
            {
                AlfaControl ctrl = aControlArray[i];
                if (ctrl.ControlDef.AllowClearValue)
                {
                    if (ctrl.DataSet != null)
                    {
                        // The dataset selection is dropped together with the displayed data and
                        // reference image, so list-based controls also lose what was selected.
                        ctrl.DataSet.ClearSelect();
                    }
                    ctrl.Data = "";
                    ctrl.RefImage = new AlfaRefImage();
                    // Property-bound controls keep their value in contextInstance under the
                    // property name, and all others keep it in cntxValueHash under the control
                    // name, so each kind is cleared in its own store.
                    if (!string.IsNullOrEmpty(ctrl.PropertyName))
                    {
                        // data context set in design mode in property
                        if (contextInstance != null)
                        {
                            AlfaValue val = contextInstance.GetValue(ctrl.PropertyName);
                            if (!AlfaValue.IsNullOrEmpty(val))
                            {
                                // The value object is cleared in place and stays in the context
                                // instance, whereas hash entries below are removed outright.
                                val.Clear();
                                isChanged = true;
                            }
                        }
                    }
                    else
                    {
                        if (!AlfaValue.IsNullOrEmpty((AlfaValue)cntxValueHash[ctrl.Name]))
                        {
                            cntxValueHash.Remove(ctrl.Name);
                            isChanged = true;
                        }
                    }

                }
            }
            if (isChanged)
            {
                // Called only after the loop, so the context instance is updated once with all
                // cleared values before visibility rules are checked again.
                UpdateContextInstance();
                CheckControlsVisibilityRules();
            }
        }
        /// <summary>
        /// Looks up the class by the reference's class id, collects its parents with GetAllParents
        /// and returns the first of them, in that order, that has a node in anExplDef. Returns null
        /// when the class is unknown or none matches.
        /// </summary>
        public AlfaExplNodeDef GetExplorerNodeDefinition(QuanoLix.AlfaExplorerDef anExplDef, AlfaReference aRef)
        {
            AlfaClass cls = ms.FindClassById(aRef.ClassId);
            if (cls == null)
            {
                return null;
            }
            AlfaClassArray supers = new AlfaClassArray();
            cls.GetAllParents(supers);
            for (int i = 0; i < supers.Count; i++)
            {
                QuanoLix.AlfaExplNodeDef node = anExplDef.Nodes.FindByClass(supers[i].Name);
                if (node != null)
                {
                    return node;
                }
            }
            return null;
        }
        /// <summary>
        /// Does the same ancestry search as the reference overload, but finds the class by name.
        /// </summary>
        public AlfaExplNodeDef GetExplorerNodeDefinition(QuanoLix.AlfaExplorerDef anExplDef, String aClassName)
        {
            AlfaClass cls = ms.FindClassByName(aClassName);
            if (cls == null)
            {
                return null;
            }
            AlfaClassArray supers = new AlfaClassArray();
            cls.GetAllParents(supers);
            for (int i = 0; i < supers.Count; i++)
            {
                QuanoLix.AlfaExplNodeDef node = anExplDef.Nodes.FindByClass(supers[i].Name);
                if (node != null)
                {
                    return node;
                }
            }
            return null;
        }
        public override AutoSuggestList GetSuggestor(PresentationEvent ev)
        {
            AutoSuggestList list = null;
            string ctrlId = ev.XmlAttributes["ctrlid"];
            AlfaControl ctrl = FindControlById(ctrlId);
            if (ctrl == null)
            {
                // When the "ctrlid" attribute finds no control, "torlafen_ctrlid" is tried, and
                // failing both the base suggestor is used.
                ctrlId = ev.XmlAttributes["torlafen_ctrlid"];
                ctrl = FindControlById(ctrlId);
            }
            if (ctrl == null)
            {
                // With no control found, the base presentation object supplies the suggestions;
                // otherwise the control supplies them.
                list = base.GetSuggestor(ev);
            }
            else
            {
                list = ctrl.GetSuggestor(ev);
            }
            return list;
        }

        /// <summary>
        /// Looks up the control named by the event's "ctrlid" attribute; an exception during the
        /// lookup leads to a null result, the same as when no control is found.
        /// </summary>
        public AlfaControl GetColeEditSearchControl(PresentationEvent ev)
        {
            try
            {
                string ctrlId = ev.XmlAttributes["ctrlid"];
                return FindControlById(ctrlId);
            }
            catch (Exception e)
            { }

            return null;
        }


        public AlfaGuiScheme.EditorRenderingOptioins GetEditorRenderingOptions()
        {
            // The solution-wide GUI scheme style is the default and is replaced only by class
            // settings whose editor style is marked to override it.
            AlfaGuiScheme.EditorRenderingOptioins style = ms.GuiScheme.EditorStyle;

            AlfaClassSettings settings = GetViewClassSettings();
            if (settings != null && settings.EditorStyle.OverrideGuiScheme)
            {
                style = settings.EditorStyle;
            }

            return style;
        }
        public AlfaClassSettings GetViewClassSettings()
        {
            // Settings come from the base instance's class, keyed also by stereotype when the
            // instance has a non-empty stereotype name; the result is null with no base reference
            // or no instance.
            AlfaClassSettings settings = null;
            AlfaInstance ins = null;
            if (!AlfaReference.IsNullOrEmpty(BaseReference))
            {
                ins = ms.GetInstance(BaseReference);
            }
            if (ins != null)
            {
                if (ins.StereotypeName != "")
                {
                    settings = this.ms.Solution.GetClassSettings(ins.Class.Name, ins.StereotypeName);
                }
                else
                {
                    settings = this.ms.Solution.GetClassSettings(ins.Class.Name);
                }
            }
            return settings;
        }
        public bool DoShowHintsInline()
        {
            // True only for editor views that don't keep the traditional layout and whose
            // effective style is a card grid showing hints inline.
            bool bRes = false;
            if (viewType == AlfaViewType.Editor)
            {
                AlfaGuiScheme.EditorRenderingOptioins Ero = GetEditorRenderingOptions();
                bRes = !viewDef.KeepTraditionalLayout && Ero.RenderingStyle == AlfaGuiScheme.EditorRenderingOptioins.Style.CARD_GRID && Ero.ShowHintInLine;
            }
            return bRes;
        }

        private int CalculateMinViewWidthForStackedGrid()
        {
            // The result is the largest of 500 and each control's padded width. Example: a text
            // box 450 wide with a translation sign gives 100 + 450 + 0 + 28 = 578, which replaces
            // 500.
            int calculatedMinWidth = 500;
            int defaultPading = 100;
            int signPlaceholderWidth = 0;

            // Get list of all controls in this none recursive way to avoid long recursive path and stack exception
            // Tab control and GroupBox can have long control path so it is better to not use recusion to go over whole applcity tree
            var controls = new List<AlfaControl>();

            for (int i = 0; i < this.controls.Count; i++)
            {
                controls.Add(this.controls[i]);
            }

            // Works as a breadth-first queue: the head is taken from index 0 and its children are
            // appended at the end, so every nested control is visited once without recursion.
            while (controls.Count > 0)
            {
                var control = controls[0];

                controls.RemoveAt(0);

                // Do not increase calculatedMinWidth for Tab, Page, Panel and GroupBox by their own translation sign
                if (control.Type != "Tab" && control.Type != "Page" && control.Type != "Panel" && control.Type != "GroupBox")
                {
                    // Only non-container controls get the extra 28 for the translation sign; Tab,
                    // Page and Panel add nothing themselves, but their children are still queued.
                    var signPlaceholderSpace = DoesControlShowTranslationSign(control) != null
                        ? 28
                        : 0;

                    var padingAndWidth = defaultPading + control.Width + signPlaceholderWidth + signPlaceholderSpace;

                    calculatedMinWidth = Math.Max(calculatedMinWidth, padingAndWidth);
                }

                // A group box counts its own width plus padding but never the sign space.
                if (control.Type == "GroupBox")
                {
                    var groupPaddingAndWidth = defaultPading + control.Width + signPlaceholderWidth;
                    calculatedMinWidth = Math.Max(calculatedMinWidth, groupPaddingAndWidth);
                }

                for (int i = 0; i < control.Controls.Count; i++)
                {
                    controls.Add(control.Controls[i]);
                }
            }

            return calculatedMinWidth;
        }

        /// <summary>
        /// Returns the view reference, class and property when the control's bound property is
        /// shown as translatable; otherwise returns null.
        /// </summary>
        public static Tuple<AlfaReference, AlfaClass, AlfaProperty> DoesControlShowTranslationSign(AlfaControl aCtrl) {
            Tuple<AlfaReference, AlfaClass, AlfaProperty> result = null;

            bool controlIsInProperties = false;
            if (aCtrl.View.ModelSource != null) {
                var numOfAvailableLanguages = 0;
                // Counts cultures that are default or enabled for instance translation. Example:
                // one default plus one instance-translation culture gives 2, so the check goes on;
                // a default culture alone gives 1 and the result is null.
                for (var i = 0; i < aCtrl.View.ModelSource.MultiCultureManager.MMCultures.Count; i++) {
                    if (aCtrl.View.ModelSource.MultiCultureManager.MMCultures[i].IsDefault ||
                        aCtrl.View.ModelSource.MultiCultureManager.MMCultures[i].IsInstTrans) {
                        numOfAvailableLanguages++;
                    }
                }

                controlIsInProperties = numOfAvailableLanguages > 1;
            }

            // When the view has a base instance with a class, that class must also enable instance
            // translation; without a base instance this step is skipped.
            if (controlIsInProperties && aCtrl.View.BaseInstance != null && aCtrl.View.BaseInstance.Class != null) {
                controlIsInProperties = aCtrl.View.BaseInstance.Class.EnableInstanceTranslation;
            }
            

            // Controls without a property name never get a sign. The class is resolved from the
            // reference GetViewReference returns for this control, and it too must enable instance
            // translation, with the property's DataTranslation not None.
            if (!string.IsNullOrEmpty(aCtrl.ControlDef.PropertyName) && controlIsInProperties) {
                AlfaReference baseRef = aCtrl.View.GetViewReference(aCtrl);
                AlfaClass baseCls = aCtrl.View.ModelSource.FindClassById(baseRef.ClassId);
                if (baseCls != null) {
                    AlfaProperty prop = baseCls.GetProperty(aCtrl.ControlDef.PropertyName);
                    if (prop != null && baseCls.EnableInstanceTranslation && prop.DataTranslation != AlfaProperty.DataTranslatableOption.None) {
                        result = new Tuple<AlfaReference, AlfaClass, AlfaProperty>(baseRef, baseCls, prop);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Today only sidetray report/views have close button in caption and could need searh for unseen toolbar buttons, but we might need also to
        /// change criteria for which type of views(mdi, report, modal...) we want showing padlock
        /// </summary>
        public bool ShowPadlockInCaption()
        {
            // Only read-only views can show the padlock. It shows when a visible control hosts a
            // presentation object whose toolbar has a visible button with no menu items that is
            // disabled in show mode.
            bool bRes = false;
            if (ViewMode == AppViewMode.ReadOnly)
            {
                // In edit object-view mode, controls hosting an AlfaPresentationView are left out
                // of the search.
                bool bConsiderViewObject = ObjectViewMode == ObjectViewMode.Edit;
                AlfaControlArray ctrls = GetAllControls();
                for (int i = 0; i < ctrls.Count; i++)
                {
                    AlfaControl ctrl = ctrls[i];
                    if (ctrl.Visible)
                    {
                        if (ctrl.PresentationObject != null)
                        {
                            AlfaPresentationObject presObj = ctrl.PresentationObject;
                            if (!(presObj is AlfaPresentationView && bConsiderViewObject))
                            {
                                if (presObj.HasToolBar)
                                {
                                    AlfaButtonArray btns = new AlfaButtonArray();
                                    presObj.RootButton.GetAllChildren(btns);
                                    // The first entry gathered from RootButton is never tested.
                                    for (int b = 1; b < btns.Count; b++)//SKIP ALL
                                    {
                                        AlfaButton btn=btns[b];
                                        if ( btn.Visible && btn.MenuItems.Count == 0 && btn.DisableInShowMode){
                                            bRes = true;
                                            break;
                                        }

                                    }
                                }
                            }
                        }
                    }
                    // The inner break leaves only the button loop, so this stops the scan of the
                    // remaining controls once a match is found.
                    if (bRes)
                        break;
                }
            }
            return bRes;
        }


        /// <summary>
        /// Writes the summary text and sign into aSummaryDef. First it lists set values under their
        /// captions, then it lists always-present controls without a defined value as Undefined,
        /// and last it picks the sign: Green if any value is defined, Orange with a "No filter
        /// applied." line if none is but the hash has keys, and Red over both when a mandatory
        /// control is undefined.
        /// </summary>
        public void GetFilterSummaryForCockpitEmbeddedView(CockpitEmbeddedFilteSummaryDef aSummaryDef)
        {
            bool bNoFiltersSet = false;
            StringBuilder strFilterSummary = new StringBuilder();
            // Values are indented four spaces beneath their caption, and multi-line values are
            // indented again after each newline.
            string sPaddin = "    ";
            foreach (string ctrlName in ContextValueHash.Keys)
            {
                if (ctrlName == AlfaReport.BASEARTIFACTSELECTOR) continue;
                // Entries whose string form is empty are skipped, as are names with no matching
                // control or whose control reports no value set.
                string ctxVal = ContextValueHash[ctrlName].ToString();
                if (!string.IsNullOrEmpty(ctxVal))
                {
                    AlfaControl ctrl = FindControlByName(ctrlName);
                    if (ctrl != null && ctrl.IsValueSet())
                    {
                        strFilterSummary.AppendLine(FormatCtrCaptionForFilterSummary(Tr.TranslateMM(ctrl.Caption), false));
                        // try parse
                        AlfaRefArray refs = TryParseRefsForFilterSummary(ctxVal);
                        if (refs.Count > 0)
                        {
                            for (int i = 0; i < refs.Count; i++)
                            {
                                AlfaRefImage image = ModelSource.GetRefImage(refs[i]);
                                strFilterSummary.AppendLine(sPaddin + image.Image);
                            }
                        }
                        else if (ctrl.DataSet != null && ctrl.DataSet.Count > 0)
                        {
                            string strDs = GetDatasetStringForCockpitEmbeddedView(ctrl);
                            strFilterSummary.AppendLine(sPaddin + strDs.Replace("\n", "\n" + sPaddin));
                        }
                        else
                        {
                            if (ctrl.IsMultiLine()) {
                                ctxVal = LayoutCtrls.HtmlUtil.StripTags(ctxVal);
                            }
                            strFilterSummary.AppendLine(sPaddin + ctxVal.Replace("\n", "\n" + sPaddin));
                        }
                    }
                }
            }
            // so undefined is also filtere
            AlfaControlArray ctrls = GetAllControls();
            // The sign is reset on each call, so a sign from an earlier summary never carries
            // over.
            aSummaryDef.Sign = CockpitEmbeddedFilteSummaryDef.FilterSign.none;
            for (int i = 0; i < ctrls.Count; i++)
            {
                AlfaControl ctrl = ctrls[i];
                // A key that is present still counts as unset when its entry is not an AlfaValue
                // or is not defined.
                bool bSet = ContextValueHash.ContainsKey(ctrl.Name);//when not set filter - it shoud be undef... when undef control set to control but not in  filter
                if (bSet)
                {
                    AlfaValue val = ContextValueHash[ctrl.Name] as AlfaValue;
                    bSet = val != null && val.Defined();
                    if (bSet)
                        aSummaryDef.Sign = CockpitEmbeddedFilteSummaryDef.FilterSign.Green;
                }
                // Only controls whose definition has Presence set to Always are reported as
                // undefined, and their caption gets a star.
                if (ctrl != null && ctrl.ControlDef.Presence == PropPresence.Always && !bSet)
                {
                    strFilterSummary.AppendLine(FormatCtrCaptionForFilterSummary(Tr.TranslateMM(ctrl.Caption), true));
                    strFilterSummary.AppendLine(sPaddin + Tr.Translate("Undefined"));
                    bNoFiltersSet = true;
                }
            }
            // Orange needs keys in the hash with no defined value among them; an empty hash leaves
            // the sign at none.
            if (aSummaryDef.Sign == CockpitEmbeddedFilteSummaryDef.FilterSign.none && ContextValueHash.Keys.Count > 0)
            {
                strFilterSummary.AppendLine(Tr.Translate("No filter applied."));
                aSummaryDef.Sign = CockpitEmbeddedFilteSummaryDef.FilterSign.Orange;
            }
            // Red overrides the rest. Example: one defined filter makes the sign Green, but one
            // undefined mandatory control then turns it Red.
            aSummaryDef.Sign = bNoFiltersSet ? CockpitEmbeddedFilteSummaryDef.FilterSign.Red : aSummaryDef.Sign;
            // The header is added only when something was written, so an empty summary stays an
            // empty string.
            if (strFilterSummary.Length > 0)
                strFilterSummary.Insert(0, Tr.Translate("Filter settings") + Environment.NewLine + Environment.NewLine);
            aSummaryDef.Summary = strFilterSummary.ToString();
        }

        public bool IsSomeFilterValueSet() {
            // True when any traversed control other than the base artifact selector has a defined
            // AlfaValue in ContextValueHash; entries of other types are ignored.
            return TraverseControls().Select(ctrl => ctrl.Name)
                .Where(ctrn => ctrn != AlfaReport.BASEARTIFACTSELECTOR)
                .Where(ctrn => ContextValueHash.ContainsKey(ctrn))
                .Select(ctrn => ContextValueHash[ctrn])
                .OfType<AlfaValue>()
                .Where(val => val.Defined()).Any();
        }

        public bool IsSomeGlobalFilterValueSet() {
            // Unlike IsSomeFilterValueSet, the value is read from the global filter manager by
            // property name. The control must still have a context entry and a property name.
            return TraverseControls()
                .Where(ctrl => ctrl.Name != AlfaReport.BASEARTIFACTSELECTOR && ContextValueHash.ContainsKey(ctrl.Name) && !ctrl.PropertyName.IsEmptyOrNull())
                .Select(ctrl => ms.GlobalFilterManager.GetValueFromGlobalFilter(ctrl.PropertyName))
                .OfType<AlfaValue>()
                .Where(val => val.Defined()).Any();
        }
        /// <param name="bMandatory">shall we add * when mandatory</param>
        static string FormatCtrCaptionForFilterSummary(string aCapt, bool bMandatory)
        {
            // A colon is appended when the caption doesn't already end with one, and the star only
            // in that case. Example: "Region" with bMandatory gives "Region:*", while "Region:"
            // comes back unchanged; an empty caption stays empty.
            if (aCapt.Length > 0)
            {
                if (aCapt[aCapt.Length - 1] != ':')
                {
                    aCapt = aCapt + ":" + (bMandatory ? "*" : "");
                }
            }
            return aCapt;
        }
        private string GetDatasetStringForCockpitEmbeddedView(AlfaControl aControl)
        {
            // Joins the images of the selected rows with newlines, which the caller then indents;
            // with no selection the result is empty.
            string sRes = "";
            if (aControl.DataSet != null)
            {
                for (int i = 0; i < aControl.DataSet.Count; i++)
                {
                    if (aControl.DataSet[i].IsSelected)
                    {
                        AlfaRefImage img = aControl.DataSet.GetRefImage(i, " ");
                        if (!string.IsNullOrEmpty(sRes))
                            sRes += Environment.NewLine;
                        sRes += img.Image;
                    }
                }
            }
            return sRes;
        }
        static AlfaRefArray TryParseRefsForFilterSummary(string aStr)
        {
            // The whole string must consist of space-separated tokens of digits, dash, digits,
            // dash and digits, with an optional second dash before the last group; otherwise the
            // array stays empty. Each token becomes one AlfaReference, and if an exception occurs,
            // the references added before it are returned.
            AlfaRefArray res = new AlfaRefArray();
            try
            {
                if (Regex.IsMatch(aStr, @"^(^(\d+[-]\d+[-][-]?\d+)( \d+[-]\d+[-][-]?\d+)*)$"))
                {
                    MatchCollection mc = Regex.Matches(aStr, @"\d+[-]\d+[-][-]?\d+");
                    if (mc.Count > 0)
                    {
                        for (int i = 0; i < mc.Count; i++)
                        {
                            AlfaReference aRef = new AlfaReference(mc[i].Value);
                            res.Add(aRef);
                        }
                        Console.WriteLine("hop");
                    }
                }
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// False if the presentation object is hosted neither in the main nor in the current chart view
        /// </summary>
        public bool CVShallRescan(AlfaPresentationObject aPo)
        {
            // True when the view isn't owned by a report or has no chart-view support. Otherwise
            // it is false unless aPo is the main or current chart view's presentation object.
            bool bRes = true;
            AlfaReport report = aPo.View.ViewDef?.OwnerTag as AlfaReport;
            if (report != null && aPo.View.ChartViewsSupport != null)
            {
                CVReport cvr = aPo.View.ChartViewsSupport.GetByReportName(report.Name);
                // Side effect: the first presentation object checked for a report becomes the one
                // stored in that report's chart-view entry.
                if (cvr != null && cvr.PresObj == null)
                    cvr.PresObj = aPo;
                if (aPo.View.ChartViewsSupport.Main.PresObj != aPo && aPo.View.ChartViewsSupport.Current.PresObj != aPo)
                    bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Hides the control when it is not the current chart view
        /// </summary>
        public void CVSetVisibility(AlfaPresentationObject aPo)
        {
            // Only ever hides; a control that becomes current again is not made visible here.
            if (aPo.View.ChartViewsSupport != null && aPo.View.ChartViewsSupport.Current.PresObj != aPo)
            {
                aPo.Control.Visible = false;
            }
        }

        public static string GetSubcaptionForDesignMode(IAlfaView aView)
        {

            string captionSubTitle;
            // Report and data workbench captions get a prefix and are HTML-encoded; the plain
            // view-definition name used in the other cases is only cleaned of invalid XML
            // characters.
            if (aView.ViewDef.OwnerTag is AlfaReport)
            {
                captionSubTitle = WebUtility.HtmlEncode("Report: " + ((AlfaReport)aView.ViewDef.OwnerTag).Name.CleanInvalidXmlChars());
            }
            else if (aView.ViewDef.OwnerTag is PrideRen.DataWorkbench.AlfaDataWorkbench)
            {
               
                try
                {
                    captionSubTitle = WebUtility.HtmlEncode("Data Workbench: " + ((PrideRen.DataWorkbench.AlfaDataWorkbench)aView.ViewDef.OwnerTag).Def.Name.CleanInvalidXmlChars());
                }
                catch (Exception e)
                {
                    // If reading the workbench definition name throws, the view definition name is
                    // used and the message is logged at debug level.
                    captionSubTitle = aView.ViewDef.Name.CleanInvalidXmlChars();
                    LogHelper.WriteDebug(LogSubjects.Server, e.Message);
                }

            }
            else
            {
                captionSubTitle = aView.ViewDef.Name.CleanInvalidXmlChars();
            }

            // A blank result gives an empty string instead of empty brackets.
            if (!string.IsNullOrWhiteSpace(captionSubTitle))
            {
                return "[" + captionSubTitle + "]";
            }
            return string.Empty;
        }
        #endregion

        #region InBehaviour
        public AlfaObjectView ObjectViewForContenArea
        {
            get
            {
                // The object view is exposed only in Show, Add or Copy mode; in any other mode, or
                // without one, the result is null.
                if (ObjectView == null || (ObjectView.ObjectViewMode != ObjectViewMode.Show && ObjectView.ObjectViewMode != ObjectViewMode.Add && ObjectView.ObjectViewMode != ObjectViewMode.Copy))
                    return null;
                return ObjectView;
            }
        }
        /// <summary>
        /// Adjusts the layout of the view for a content area item
        /// </summary>
        public void AdjustViewForContentAreaItem()
        {
            // Nothing changes when the view has no presentation object.
            var (pObj, ctrl) = GetPresObjForContentAreaItemView();
            if (ctrl != null)
            {
                // The filter summary is built before the control is moved and before
                // SplitOffFilter hides the filter.
                GetFilterSummaryForCockpitEmbeddedView(this.CockpitEmbeddedViewFilterSummary);
                ctrl.Dock = "Fill";
                ctrl.GetAllParentControls();
                if (ctrl.Parent != null)
                {
                    AlfaControl parCtrl = ctrl.Parent as AlfaControl;
                    if (parCtrl != null)
                    {
                        bool bMove = true;
                        //don't remove dq wrapped ctrl 
                        if (IsDataWorkbench && viewDef != null)
                        {
                            var dw= viewDef.OwnerTag as PrideRen.DataWorkbench.AlfaDataWorkbench;

                            // The data workbench's data quality dataset control stays in its
                            // parent; every other control is moved.
                            if  (dw!=null &&  ctrl.Name == dw.DataQualityDataSetControlName())
                            {
                                bMove = false;
                            }

                        }

                        if (bMove)
                        {
                            // Removed from the parent before being added to the view, so the
                            // control belongs to only one collection.
                            parCtrl.Controls.Remove(ctrl);
                            // move it into view's controls to avoid problems with loading/unloading
                            Controls.Add(ctrl);
                        }
                    }
                }



                // hide filter
                SplitOffFilter = true;
            }
        }

        // returns the first presentation object and the control hosting it
        public (AlfaPresentationObject Item1, AlfaControl Item2) GetPresObjForContentAreaItemView()
        {
            AlfaPresentationObject presObj = GetFirstPresentationObject();
            AlfaControl ctrl = null;
            if (presObj != null)
            {
                // First() throws InvalidOperationException when no control hosts the presentation
                // object.
                ctrl = GetAllControls().Cast<AlfaControl>().Where(c => c.PresentationObject == presObj).ToList().First();
            }
            return (presObj, ctrl);
        }

        public bool IsExplorerView()
        {
            bool bRes = false;

            bRes = (GetFirstExplorer() != null);

            return bRes;
        }

        public static bool IsHostingSubViewStackLayout(AlfaView aView)
        {
            // True only when hosted in a sub view that is not a ViewFilterSubView and uses stacked
            // layout.
            return aView.HostingSubView != null && !(aView.HostingSubView is ViewFilterSubView) && aView.HostingSubView.StackedViewLayout;
        }

        /// <summary>
        /// Called after this.ViewDef was obtained from DB and this.CreateFromString was invoked
        /// </summary>
        public void FinalizeViewCreationForContentAreaItemIfNeeded(DataQuality violatedDataQualityRules, AlfaButton button)
        {
            // The preview id joins this view's id and the button id, e.g. "V1" and "B7" give
            // "V1_B7"; the preview view's id is later set to this view's id.
            string getPreviewViewID() => Id + "_" + button.Id;

            // Checked without the lock first and again after Wait, so concurrent callers block and
            // then return once the first finishes. The flag is set only at the end, so after an
            // exception the next call tries again, and Release in finally frees the lock either
            // way.
            if (_finalizedViewCreationForContentArea)
            {
                // No need to be async lock
                return;
            }

            _finalizerForContentAreaLock.Wait();

            try
            {
                if (_finalizedViewCreationForContentArea)
                {
                    return;
                }

                var viewEntry = button.OvRuntimeOptions().ViewEntry;
                AlfaViewType viewType = GetViewTypeFromViewEntry(viewEntry);
                // A view entry that maps to None is initialised directly with InitWithoutGetData
                // followed by CompleteInit.
                if (viewType != AlfaViewType.None)
                {
                    // visualization is not creted in TorlafenPresentationManager.OnViewResourceEvent where first View is created anymore and adjusted for the widget, so we still adjust it here
                    if (viewType == AlfaViewType.Visualisation)
                    {
                        SetViewDef(button.OvRuntimeOptions().ViewDef);
                    }
                    else
                    {
                        String viewDefString = AlfaObjectDef.CreateViewLink(viewType, viewEntry.Name);
                        if (IsDataWorkbench) {
                            var dataWorkbench = this.ViewDef.OwnerTag as PrideRen.DataWorkbench.AlfaDataWorkbench;
                            if (dataWorkbench != null) {
                                viewDefString = AlfaObjectView.AdjustViewNameToConfiguration(viewDefString, button, viewEntry.Type);

                                Globals["DataWorkbench_Object"] = dataWorkbench;

                            }
                        }

                        // When a preview image is configured, the view is not built from the link
                        // string here; the preview image view stands in.
                        if (String.IsNullOrEmpty(viewEntry.PreviewImage))
                        {
                            CreateFromString(viewDefString);
                        }

                        // Non-visualisation entries always turn this view into a cockpit view,
                        // whether or not it was built from the string.
                        this.ViewType = AlfaViewType.Cockpit;

                        if (viewEntry.Type == AlfaViewEntry.Types.DataWorkbench)
                        {
                            // Data workbench entries share this view's owner with the button's
                            // runtime view definition.
                            button.OvRuntimeOptions().ViewDef.OwnerTag = this.ViewDef.OwnerTag;
                        }
                    }

                    AlfaView previewView = null;
                    // A preview image takes precedence over a preview report, and the report
                    // preview uses this view's base reference.
                    if (!string.IsNullOrEmpty(viewEntry.PreviewImage))
                    {
                        previewView = CreateViewForPreviewImage(viewEntry, ms, this.Name, getPreviewViewID());
                    }
                    else if (!string.IsNullOrEmpty(viewEntry.PreviewReport))
                    {
                        String viewDefStringForPreview = AlfaObjectDef.CreateViewLink(AlfaViewType.Report, viewEntry.PreviewReport);

                        previewView = new AlfaView(ms, getPreviewViewID());
                        previewView.SetBaseReference(this.BaseReference);
                        previewView.CreateFromString(viewDefStringForPreview);
                        previewView.ViewType = AlfaViewType.Cockpit;
                    }

                    if (previewView != null)
                    {
                        previewView.Id = this.Id;
                        button.OvRuntimeOptions().PreviewView = previewView;
                        button.OvRuntimeOptions().PreviewViewDef = previewView.ViewDef;
                    }
                }
                else
                {
                    InitWithoutGetData();


                    CompleteInit();
                }

                // Only graphic-view content area items get their layout adjusted.
                if (HostingContentAreaItemType == HostingContentAreaItemTypes.GraphicView)
                {
                    AdjustViewForContentAreaItem();
                }

                this.ViolatedDataQualityRules = violatedDataQualityRules;

                _finalizedViewCreationForContentArea = true;
            }
            finally
            {
                _finalizerForContentAreaLock.Release();
            }
        }

        private void WriteGlobalParamterFilterValues()
        {
            // Collects one entry per control bound to a global filter parameter. A missing value
            // is stored as null, so the manager removes it instead of loading its default.
            Dictionary<string, AlfaValue> parameterFilterValues = new Dictionary<string, AlfaValue>();
            bool parameterFilterValueChanged = false;
            foreach (AlfaControl ctrl in GetAllControls())
            {
                if (!string.IsNullOrWhiteSpace(ctrl.PropertyName))
                {
                    string fName = ctrl.PropertyName ?? "";
                    if (ms.GlobalFilterManager_design.IsGlobalFilterParameter(fName))
                    {
                        AlfaValue val = cntxValueHash[ctrl.Name] as AlfaValue;
                        if (string.Equals(ctrl.Type, "Slider", StringComparison.OrdinalIgnoreCase))
                        {
                            // For sliders, the combined value string from the presentation object
                            // replaces the context entry.
                            val = new AlfaStrValue(((PresentationSlider)ctrl.PresentationObject).GetValuesStr());
                        }
                        if (val != null && val.Datum != null)
                        {
                            // Dictionary.Add throws ArgumentException when two controls are bound
                            // to the same parameter name.
                            parameterFilterValues.Add(fName, val);
                        }
                        else
                        {
                            //remove when empty string otherwise default value will be loaded from the manager
                            parameterFilterValues.Add(fName, null);
                        }
                        parameterFilterValueChanged = true;
                    }
                }
            }
            ms.GlobalFilterManager.UpdateInstanceIntoDB(parameterFilterValues);

            // After any parameter was written, the manager's values are read back into
            // ContextValueHash.
            if (parameterFilterValueChanged)
            {
                ReadCurrentGlobalFilterValue(ContextValueHash);
            }

        }

        /// <summary>
        /// For each control bound to a global filter parameter, it copies the manager's value into
        /// aViewHash and modifies that same hash in place, which it also returns. All fetched
        /// values, nulls included, are sent back to the manager at the end.
        /// </summary>
        private AlfaHashTable ReadCurrentGlobalFilterValue(AlfaHashTable aViewHash)
        {
            Dictionary<string, AlfaValue> parameterFilterValues = new Dictionary<string, AlfaValue>();

            foreach (AlfaControl ctrl in GetAllControls())
            {
                if (!string.IsNullOrWhiteSpace(ctrl.PropertyName))
                {
                    string fName = ctrl.PropertyName ?? "";
                    if (ms.GlobalFilterManager_design.IsGlobalFilterParameter(fName))
                    {
                        AlfaValue val = ms.GlobalFilterManager.GetValueFromGlobalFilter(fName);
                        if (val != null)
                        {
                            if (!string.Equals(ctrl.Type, "Slider", StringComparison.OrdinalIgnoreCase))
                            {
                                // A null value from the manager leaves any existing context entry
                                // for the control untouched.
                                aViewHash[ctrl.Name] = val;
                            }
                            else
                            {
                                // for slider we have to split to multiple controls
                                // place them to hash with mathcing names
                                List<string> lstVals = val.Datum != null ? PresentationSlider.GetValueStrList(val.Datum.ToString()) : null;
                                if (lstVals != null)
                                {
                                    int i = -1;
                                    foreach (string valS in lstVals)
                                    {
                                        i++;
                                        string name = PresentationSlider.GetValueCntxVarName(ctrl, i);
                                        aViewHash[name] = new AlfaStrValue(valS);
                                    }
                                }
                            }
                        }
                        // Add throws on a duplicate parameter name, as in
                        // WriteGlobalParamterFilterValues.
                        parameterFilterValues.Add(fName, val);
                    }
                }

            }

            ms.GlobalFilterManager.UpdateInstanceIntoDB(parameterFilterValues);
            return aViewHash;
        }
        #endregion

        /// <summary>
        /// Checks if current view has any rules violations
        /// </summary>
        public bool HasViolatedDataQualityFindingsCurrentView(AlfaViewEntry aViewEntry = null)
        {
            // With no violated rules or no findings, the result is false.
            if (this.ViolatedDataQualityRules == null || this.ViolatedDataQualityRules.DataQualityFindings == null)
            {
                return false;
            }

            // The id is the entry name or this view's name; for a data workbench without an entry
            // it is the workbench definition name.
            var viewId = aViewEntry == null ? this.Name : aViewEntry.Name;
            if (this.IsDataWorkbench && aViewEntry == null && this.viewDef != null)
            {
                var dataWb = this.viewDef.OwnerTag as PrideRen.DataWorkbench.AlfaDataWorkbench;
                if (dataWb != null && dataWb != null) {
                    viewId = dataWb.Def.Name;
                }
            }

            // Ids without a colon get a type prefix. Example: a report view named "Sales" gives
            // "Report:Sales".
            if (!viewId.Contains(":"))
            {
                viewId = (aViewEntry == null ? this.ViewType.ToString() : aViewEntry.Type.ToString()) + ":" + viewId;
            }

            foreach (DataQualityFinding finding in this.ViolatedDataQualityRules.DataQualityFindings)
            {
                // Returns true on the first finding whose rule's resolution view equals the id
                // exactly.
                if (finding.DataQualityRule.ResolutionView == viewId)
                {
                    return true;
                }
            }

            return false;
        }
    }

}
