/*
 * Renders a record selector as two stacked layers. A 60 px top panel holds an optional class
 * combobox and an optional button for creating a missing object, and below it a SelectorContent
 * hosts the selector's search view. SelectorControl.CreateContent builds both, stores the
 * content's tab index on the selector and registers the client-side SelectorControl script. When
 * another class is picked, ChangeSelectorClass sets the class on the selector and sends partial
 * updates that replace or hide the create button and re-render the content layer by its ID. The
 * button helpers share the selector's current class name, which may carry a stereotype after a
 * colon.
 */
using System;
using System.Text;

using AlfaCore;
using PrideRen;
using QuanoLix;
using System.Globalization;

namespace TelbeVo
{
    /// <summary>
    /// Absolutely positioned wrapper around the selector's search view; its ID is derived from the
    /// selector Id so ChangeSelectorClass can replace its inner HTML after a class change.
    /// </summary>
    public class SelectorContent : GenericControl
    {
        private AlfaPresentationSelector selector = null;
        
        public SelectorContent(IContentProvider anOwner, AlfaPresentationSelector aSelector) : base(anOwner, "div")
        {
            selector = aSelector;
            ID = aSelector.Id + "_selcontent";
            this.Style["position"] = "absolute";
            // 60px matches the height of the top panel made by CreateTopPanelDiv, which is
            // drawn whether or not a class selector exists.
            this.Style["top"] = "60px";
            this.Style["left"] = "0px";
            this.Style["right"] = "0px";
            this.Style["bottom"] = "0px";
        }

        public void CreateContent()
        {

            // The search view's caption is emptied before the panel renders it.
            AlfaView v = selector.SearchView;
            v.Caption = "";

            ViewPanel vw = new ViewPanel(owner, v);
            vw.TabIndex = tabIndex++;
            vw.CreateContent(true);
            // The panel advances the tab counter while rendering its fields; copying it back lets
            // the caller continue numbering after the last field.
            tabIndex = vw.TabIndex;
            
            this.Controls.Add(vw);
            vw.Style["position"] = "absolute";
            vw.Style["top"] = "0px";
            vw.Style["left"] = "0px";
            vw.Style["right"] = "0px";
            vw.Style["bottom"] = "0px";
            
        }

    }

    public class SelectorControl : POControl
    {
        private AlfaPresentationSelector selector = null;

        public SelectorControl(IContentProvider anOwner, AlfaPresentationObject anObject) : base (anOwner, anObject)
        {
            // A direct cast, so the constructor throws for any non-null presentation object that
            // is not a selector.
            selector = (AlfaPresentationSelector)anObject;
            ClassName = "jsobj po";
            base.Style["border"] = "0px";
        }

        protected void AddEmbededScripts()
        {
            bool isMobile = owner.IsMobileBrowser;
            
            curCulture = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(127); //Invariant Culture
                StringBuilder sb = new StringBuilder();
                String str = "";

                str = String.Format("{0} = new SelectorControl(\"{0}\", \"{1}\", \"{2}\");", varName, selector.Id, ID);
                sb.AppendLine(str);

                owner.AddContentObject("", null, sb.ToString());
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }

        public override void CreateContent(bool bInsertScript)
        {
            GenericControl topDiv = null;

            // Without a search view nothing is rendered, not even the top panel or the script.
            if (selector == null || selector.SearchView == null)
                return;

            // The combobox is offered only when the selector definition has a class selector;
            // otherwise only the top panel with the create button is produced further down.
            if (selector.SelectorInfo.SelectorDef.HasClassSelector)
            {
                topDiv = CreateTopPanelDiv();
                GenericControl span = topDiv.CreateControl("span");
                span.InnerText = Tr.Translate("Search for:");
                span.Style["display"] = "inline-block";
                span.AddClass("torlafen_fleft");
                span.Style["margin"] = "4px 10px 4px 0px";

                Combobox cmb = new Combobox(owner);
                topDiv.Controls.Add(cmb);
                cmb.ID = "selector_cmb";
                // Without class selection the combobox gets no items and is disabled.
                if (selector.SelectorInfo.HasClassSelection)
                {
                    AlfaStrArray items = selector.GetClassesForComboBox();
                    int selIdx = selector.SelectedIndex;

                    for (int i = 0; i < items.Count; i++)
                    {
                        // Each item's value is its position in the list, which is the index
                        // ChangeSelectorClass later receives; e.g. with classes A, B, C and
                        // SelectedIndex 1, item B with value 1 starts selected.
                        ValuePair vp = new ValuePair(items[i], i.ToString());
                        if (i == selIdx) vp.Selected = true;
                        cmb.Items.Add(vp);
                    }

                    cmb.TabIndex = tabIndex++;
                    cmb.CreateContent(true);
                    tabIndex = cmb.TabIndex;

                    // A single choice leaves nothing to switch to, so the combobox is rendered but
                    // disabled.
                    if (items.Count == 1) cmb.Disabled = true;
                }
                else 
                {
                    cmb.Disabled = true;
                }

                cmb.AddClass("selector_cmb");
                cmb.AddClass(FocusMarkerClass);
                cmb.MultiSelect = false;
                cmb.Style["display"] = "inline-block";
                cmb.AddClass("torlafen_fleft");
                cmb.Style["width"] = "400px";
                cmb.Style["margin"] = "4px 10px 4px 4px";

            }

            // The top panel is always present, so the content's fixed 60 px offset holds whether
            // or not a combobox was added.
            if (topDiv == null) topDiv = CreateTopPanelDiv();
            WebButton crBtn = CreateCreateButton(owner, selector);
            if (crBtn != null)
            {
                topDiv.Controls.Add(crBtn);
            }
            else
            {
                // A hidden placeholder with the button's ID keeps an element in place that
                // ChangeSelectorClass can later replace through its outer HTML when a class with a
                // target view is chosen.
                GenericControl crControl = topDiv.CreateControl("div");
                crControl.Style["display"] = "none";
                crControl.ID = GetCreateButtonId(selector);
            }

            SelectorContent vw = new SelectorContent(owner, selector);
            vw.TabIndex = tabIndex++;
            // The tab index is stored on the selector so ChangeSelectorClass can rebuild the
            // content with the same starting index.
            selector.Control.RunTimeTabIndex = vw.TabIndex;
            vw.CreateContent();
            tabIndex = vw.TabIndex;
            
            this.Controls.Add(vw);

            if (bInsertScript) AddEmbededScripts();
        }

        private GenericControl CreateTopPanelDiv()
        {
            GenericControl topDiv = CreateControl("div");
            topDiv.ClassName = "selector_class";
            topDiv.Style["position"] = "absolute";
            topDiv.Style["top"] = "0px";
            topDiv.Style["left"] = "0px";
            topDiv.Style["right"] = "0px";
            topDiv.Style["height"] = "60px";
            return topDiv;
        }

        /// <summary>
        /// Returns null, meaning no button, when the selector definition is the empty placeholder,
        /// when the selector is activated from the generic search wrapper view, or when the current
        /// class has no configured new-object view. Exceptions thrown while checking the first two
        /// cases are swallowed and that check is passed over.
        /// </summary>
        private static WebButton CreateCreateButton(IContentProvider anOwner, AlfaPresentationSelector aSelector)
        {
            //RecSelector类上的"No Activation Button"属性为True时，aSelector.SelectorInfo.SelectorDef会出Exception，这里做一下过滤
            try
            {
                if (aSelector.SelectorInfo.SelectorDef.Name == "EMPTY_SelectorDef") return null;
            } catch(Exception ex) { ; }

            //Skip RecSelector under Search view
            try
            {
                if ((aSelector.Activator is AlfaView) && ((aSelector.Activator as AlfaView).ActiveView.Name == "SRCH_GenericSearchWraper")) 
                    return null;
            }
            catch (Exception ex) { ; }

            // An empty result here also covers a missing class name, since the target lookup
            // returns empty for it.
            String targetViewName = GetCreateButtonTargetViewName(aSelector);

            WebButton wb = null;
            if (!String.IsNullOrEmpty(targetViewName))
            {
                wb = new WebButton(anOwner);
                wb.ID = GetCreateButtonId(aSelector);

                String clsName = GetClassName(aSelector);
                String cap = Tr.TranslateMM(clsName);

                String curStType = ""; //Current Stereotype Type
                // A class name like Order:Urgent is split into class Order and stereotype Urgent;
                // parts after a second colon are ignored.
                if (clsName.Contains(":"))
                {
                    String[] tmParts = clsName.Split(':');
                    clsName = tmParts[0];
                    curStType = tmParts[1];
                }

                String curStCapEn = Tr.TranslateMM(curStType);
                // Caption precedence, lowest first: translated full name, translated stereotype
                // name, then the model caption of the stereotype or, without a stereotype, of the
                // class. For Order:Urgent with an Urgent stereotype on Order, its translated
                // caption wins; if the stereotype is not found, the translated name Urgent stays.
                if (!String.IsNullOrEmpty(curStCapEn)) cap = curStCapEn;

                AlfaClass cls = aSelector.ModelSource.FindClassByName(clsName);
                if (cls != null)
                {
                    if (!String.IsNullOrEmpty(curStType))
                    {
                        AlfaStereotype st = cls.Stereotypes.Find(curStType);
                        if (st != null) cap = Tr.TranslateMM(st.Caption);
                    } 
                    else 
                        cap = Tr.TranslateMM(cls.Caption);
                }

                wb.Caption = String.Format(Tr.Translate("Add Missing {0}"), cap);
                wb.AddClass("create_btn");
                wb.Style["display"] = "inline-block";
                wb.AddClass("torlafen_fleft");
                wb.Style["margin"] = "4px 10px 4px 4px";

                AlfaActionInfo ainf = new AlfaActionInfo();
                ainf.View = targetViewName;
                String link = ControlRenderingHelper.CreateViewNavigationLink(anOwner, "", ainf, 0, null);
                // The navigation link to the class's new-object view is stored on the button
                // element as an attribute.
                wb.Attributes["torlafen_view"] = link;
                wb.CreateContent(true);
            }
         
            return wb;

        }

        /// <summary>
        /// Shared by the real button and the hidden placeholder, so both occupy the same element
        /// ID.
        /// </summary>
        private static String GetCreateButtonId(AlfaPresentationSelector aSelector)
        {
            return aSelector.Id + "_cbtn";
        }

        /// <summary>
        /// Returns the class settings' NewObjectButtonView for the current class, or an empty
        /// string when the class name is empty, no settings exist or the lookup throws; exceptions
        /// are logged at debug level and not rethrown.
        /// </summary>
        private static String GetCreateButtonTargetViewName(AlfaPresentationSelector aSelector)
        {
            String res = "";
            String clsName = GetClassName(aSelector);

            if (!String.IsNullOrEmpty(clsName))
            {
                try {

                    AlfaClassSettings clsSets = aSelector.ModelSource.Solution.GetClassSettings(clsName);

                    if (clsSets != null)
                        res = clsSets.NewObjectButtonView; 

                } catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex, false); }
            }

            return res;
        }

        /// <summary>
        /// Returns the selector's current class, or an empty string for a null selector.
        /// </summary>
        private static String GetClassName(AlfaPresentationSelector aSelector)
        {
            String res = "";

            if (aSelector != null)
                res = aSelector.CurrentClass;

            return res;
        }

        /// <summary>
        /// selIndex is the combobox item value, i.e. the item's position in GetClassesForComboBox,
        /// so this call must see the same list for the index to pick the intended class. The class
        /// is set first so the button and content built afterwards reflect it.
        /// </summary>
        public static void ChangeSelectorClass(IContentProvider anOwner, AlfaPresentationSelector aSelector, int selIndex)
        {
            AlfaStrArray items = aSelector.GetClassesForComboBox();
            String cls = items[selIndex];

            aSelector.SetClass(cls);

            ContentObject co = null;
            
            String varName = POControl.GetControlJsVarName(aSelector);

            WebButton crBtn = CreateCreateButton(anOwner, aSelector);
            if (crBtn != null)
            {
                // The new button replaces the existing element with the same ID, whether that is
                // an earlier button or the hidden placeholder, and the client then rebinds its
                // click handler.
                co = anOwner.AddContentObject(crBtn.ID, crBtn, "");
                co.HtmlInsertType = HtmlInsertType.OuterHtml;
                co.HtmlSourceType = HtmlSourceType.OuterHtml;

                anOwner.AddContentObject("", null, varName + ".AssignCreateButtonClickEvent()");
            }
            else
            {
                // No button for this class, so the client is told to hide whatever element carries
                // the button ID.
                anOwner.AddContentObject("", null, varName + ".HideCreateButton()");
            }

            //Change SelectorContent
            SelectorContent vw = new SelectorContent(anOwner, aSelector);
            // Reuses the tab index stored by CreateContent so the rebuilt content keeps its place
            // in tab order.
            vw.TabIndex = aSelector.Control.RunTimeTabIndex;
            vw.CreateContent();
            // Only the inner HTML of the existing content element is replaced, keeping its
            // positioned wrapper in the page.
            co = anOwner.AddContentObject(vw.ID, vw, "");
            co.HtmlInsertType = HtmlInsertType.InnerHtml;
            co.HtmlSourceType = HtmlSourceType.InnerHtml;
        }
    }
}
