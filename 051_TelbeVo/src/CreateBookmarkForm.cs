/*
 * Builds the modal dialog for saving one or more bookmarks. It shows a bookmark selector when
 * several are given, then name and description inputs in several languages, a target folder list,
 * and a footer with an optional language selector plus Cancel and OK. The Bookmarks property must
 * be assigned before the dialog content or the frame size is produced, because
 * CreateDlgViewControls and GetFrameSize both read its Count. Each input takes the next value of
 * the shared tabIndex counter, and the counter is then read back from the control, so focus order
 * follows creation order. Per-culture inputs carry cur_lang and prop_name attributes that tie them
 * to a language and to the NAME or DESCRIPTION property.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public class CreateBookmarkForm: ModalDialogForm
    {
        /// <summary>
        /// Client-side variable name; the constructor copies it into varName, which
        /// AddEmbededScripts uses to name the script object.
        /// </summary>
        public const string JsVarName = "js_createbookmark";

        bool bAfterLogin = false;
        /// <summary>
        /// Bookmarks to be created; set through the Bookmarks property and read by
        /// CreateDlgViewControls and GetFrameSize.
        /// </summary>
        AppBookMarkArray bookmarks = null;

        public CreateBookmarkForm(IContentProvider anOwner):
            base(anOwner)
        {
            // The ID becomes the second argument of the client constructor call emitted by
            // AddEmbededScripts.
            this.ID = "createbookmark";
            this.varName = CreateBookmarkForm.JsVarName;
        }

        /// <summary>
        /// Fills the dialog body with a table of rows: an optional bookmark selector, a name label
        /// and inputs, a description label and inputs, and a folder label and combobox. Inputs for
        /// non-default cultures go into extra cells in the same row as the default-culture input
        /// and start hidden.
        /// </summary>
        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            AlfaModelSource modelSource = this.owner.App.ModelSource;
            GenericControl tableDiv = aViewDiv.CreateControl("table");
            AlfaCore.AlfaTranslationManager trMgr = new AlfaTranslationManager(modelSource);
            // Read once and reused for the hiding rules of both the name row and the description
            // row.
            bool translateToPrimaryLanguage = trMgr.CheckTranslateToPrimary();

            GenericControl row = null;
            GenericControl col = null;
            ValuePair item;
            Edit edBookmarkName;
            GenericControl globeCtrl;
            GenericControl globeCtrl2;
            Combobox choiceDesPlg;
            AlfaCore.AlfaDataSet sets;


            // The selector is rendered only when there is more than one bookmark; with exactly
            // one, the row is omitted and GetFrameSize adds no extra height.
            if (bookmarks.Count > 1)
            {
                //Select Options
                row = tableDiv.CreateControl("tr");
                col = row.CreateControl("td");

                RadioButtonGroup cmbx = new RadioButtonGroup(this.owner);
                col.Controls.Add(cmbx);
                cmbx.ID = "_cbm_viewsel";
                cmbx.AddClass("cbmctrl");
                cmbx.AddClass(FocusMarkerClass);

                for (int i = 0; i < bookmarks.Count; i++)
                {
                    AppBookMark v = bookmarks[i];
                    item = cmbx.Items.AddItem(v.CreateCaption);
                    // The first bookmark starts selected, so a choice always exists.
                    item.Selected = i==0;
                }
                // Tab index pattern: assign the next counter value, render, then continue from
                // whatever TabIndex the control holds afterwards, keeping tab order equal to
                // creation order.
                cmbx.TabIndex = tabIndex++;
                cmbx.CreateContent(true);
                tabIndex = cmbx.TabIndex;
            }

            // Each bookmark caption is also added to the view div as a plain div, outside the
            // table.
            for (int i = 0; i < bookmarks.Count; i++)
            {
                AppBookMark v = bookmarks[i];
                GenericControl ctrl = aViewDiv.CreateControl("div");
                ctrl.AddClass("cbmdivbmname");
                ctrl.InnerText = v.Caption;
            }

            row = tableDiv.CreateControl("tr");
            col = row.CreateControl("td");

            col.InnerText = Tr.Translate("Bookmark Name");

            row = tableDiv.CreateControl("tr");
            col = row.CreateControl("td");
            edBookmarkName = new Edit(this.owner);
            col.Controls.Add(edBookmarkName);
            col.AddClass("cbmctrltr");

            edBookmarkName.ID = "_cbm_name";
            edBookmarkName.AddClass("cbmctrl");
            edBookmarkName.AddClass(FocusMarkerClass);
            edBookmarkName.AddClass("_cbm_name");
            edBookmarkName.AddClass("_cbm_prop_tr");
            edBookmarkName.Placeholder = Tr.Translate("Type in text.");
            // cur_lang holds the default culture's base culture number, marking this as the
            // default-language input; its cell gets the same attribute.
            edBookmarkName.Attributes["cur_lang"] = modelSource.MultiCultureManager.DefaultCulture.BaseCulture.ToString();
            col.Attributes["cur_lang"] = modelSource.MultiCultureManager.DefaultCulture.BaseCulture.ToString();
            edBookmarkName.Attributes["prop_name"] = "NAME";
            edBookmarkName.TabIndex = tabIndex++;
            edBookmarkName.CreateContent(true);
            tabIndex = edBookmarkName.TabIndex;

            // iIndex is the default culture; 127 is the invariant culture identifier.
            int iIndex = modelSource.MultiCultureManager.DefaultCulture.BaseCulture;
            // When translation to the primary language is on and the data culture is a real
            // culture other than the default, the default-language cell is hidden. Example:
            // default 1033, data culture 1031 and translate-to-primary on hides this cell; a data
            // culture of 1033 or 127 leaves it visible.
            if (translateToPrimaryLanguage && modelSource.DataCulture != 127 && modelSource.DataCulture != iIndex)
                col.Style["display"] = "none";
            

            // Adds one hidden input cell for each culture that is not the default and has instance
            // translation, all in the same row as the default input.
            for (int i = 0; i < modelSource.MultiCultureManager.MMCultures.Count; i++)
            {
                if (!modelSource.MultiCultureManager.MMCultures[i].IsDefault &&
                    modelSource.MultiCultureManager.MMCultures[i].IsInstTrans)
                {
                    int curIndex = modelSource.MultiCultureManager.MMCultures[i].BaseCulture;
                    col = row.CreateControl("td");
                    Edit edBookmarkNamei = new Edit(this.owner);
                    // The suffix makes the client variable distinct per property and culture, e.g.
                    // _NAME_1031.
                    edBookmarkNamei.JsVarName += "_NAME_" + curIndex;
                    col.Controls.Add(edBookmarkNamei);
                    edBookmarkNamei.ID = "_cbm_name" + curIndex;
                    edBookmarkNamei.AddClass("cbmctrl");
                    edBookmarkNamei.AddClass(FocusMarkerClass);
                    edBookmarkNamei.AddClass("_cbm_name");
                    col.Style["display"] = "none";
                    // With a single bookmark and translate-to-primary on, the input for the
                    // current data culture is made visible and renamed _cbm_name_2 with to_primary
                    // set. Continuing the example, the 1031 cell becomes the visible name field
                    // while the default cell stays hidden.
                    if ((bookmarks.Count == 1 &&
                        curIndex == modelSource.DataCulture) && translateToPrimaryLanguage)
                    {
                        edBookmarkNamei.AddClass("_cbm_name_curUIDataCulture");
                        edBookmarkNamei.Attributes["to_primary"] = "true";
                        col.Style["display"] = "";
                        edBookmarkNamei.ID = "_cbm_name_2";
                    }
                    
                    edBookmarkNamei.AddClass("_cbm_prop_tr");
                    edBookmarkNamei.Placeholder = Tr.Translate("Type in text.");
                    edBookmarkNamei.Attributes["cur_lang"] = curIndex.ToString();
                    edBookmarkNamei.Attributes["prop_name"] = "NAME";
                    edBookmarkNamei.TabIndex = tabIndex++;
                    edBookmarkNamei.CreateContent(true);
                    tabIndex = edBookmarkNamei.TabIndex;

                    col.AddClass("cbmctrltr");
                    col.Attributes["cur_lang"] = curIndex.ToString();
                }
            }

            // The globe cell is appended to the same row after all language cells; it stays empty
            // when AddGlobeToControl returns no icon.
            col = row.CreateControl("td");
            globeCtrl = AddGlobeToControl(col, edBookmarkName, "NAME");



            row = tableDiv.CreateControl("tr");
            col = row.CreateControl("td");

            col.InnerText = Tr.Translate("Bookmark Description");

            row = tableDiv.CreateControl("tr");
            col = row.CreateControl("td");
            // The variable is reused for the description input; the name input is not referenced
            // again after its globe is created.
            edBookmarkName = new Edit(this.owner);
            col.Controls.Add(edBookmarkName);
            col.AddClass("cbmctrltr");

            edBookmarkName.MultiLine = true;
            edBookmarkName.ID = "_cbm_descr";
            edBookmarkName.AddClass("cbmctrl");
            edBookmarkName.AddClass(FocusMarkerClass);
            edBookmarkName.AddClass("_cbm_descr");
            edBookmarkName.AddClass("_cbm_prop_tr");
            edBookmarkName.Placeholder = Tr.Translate("Type in text.");
            edBookmarkName.TabIndex = tabIndex++;
            edBookmarkName.CreateContent(true);
            edBookmarkName.Attributes["cur_lang"] = modelSource.MultiCultureManager.DefaultCulture.BaseCulture.ToString();
            col.Attributes["cur_lang"] = modelSource.MultiCultureManager.DefaultCulture.BaseCulture.ToString();
            edBookmarkName.Attributes["prop_name"] = "DESCRIPTION";
            // Same hiding rule as the name row, using the iIndex default culture computed above.
            if (translateToPrimaryLanguage && modelSource.DataCulture != 127 && modelSource.DataCulture != iIndex)
                col.Style["display"] = "none";
            tabIndex = edBookmarkName.TabIndex;

            for (int i = 0; i < modelSource.MultiCultureManager.MMCultures.Count; i++)
            {
                if (!modelSource.MultiCultureManager.MMCultures[i].IsDefault &&
                    modelSource.MultiCultureManager.MMCultures[i].IsInstTrans)
                {
                    int curIndex = modelSource.MultiCultureManager.MMCultures[i].BaseCulture;
                    col = row.CreateControl("td");
                    Edit edBookmarkNamei = new Edit(this.owner);
                    edBookmarkNamei.JsVarName += "_DESC_" + curIndex;
                    col.Controls.Add(edBookmarkNamei);
                    col.AddClass("cbmctrltr");
                    edBookmarkNamei.MultiLine = true;
                    edBookmarkNamei.ID = "_cbm_descr" + curIndex;
                    edBookmarkNamei.AddClass("cbmctrl");
                    edBookmarkNamei.AddClass(FocusMarkerClass);
                    edBookmarkNamei.AddClass("_cbm_descr");
                    edBookmarkNamei.AddClass("_cbm_prop_tr");
                    edBookmarkNamei.Placeholder = Tr.Translate("Type in text.");
                    edBookmarkNamei.TabIndex = tabIndex++;
                    
                    col.Style["display"] = "none";
                    // Same visibility rule as for the name inputs; the matching description input
                    // becomes _cbm_descr_2.
                    if ((bookmarks.Count == 1 &&
                        curIndex == modelSource.DataCulture) && translateToPrimaryLanguage)
                    {
                        edBookmarkNamei.AddClass("_cbm_descr_curUIDataCulture");
                        edBookmarkNamei.Attributes["to_primary"] = "true";
                        col.Style["display"] = "";
                        edBookmarkNamei.ID = "_cbm_descr_2";
                    }                    
                    
                    edBookmarkNamei.CreateContent(true);
                    edBookmarkNamei.Attributes["cur_lang"] = curIndex.ToString();
                    col.Attributes["cur_lang"] = curIndex.ToString();
                    edBookmarkNamei.Attributes["prop_name"] = "DESCRIPTION";
                    tabIndex = edBookmarkNamei.TabIndex;
                }
            }

            col = row.CreateControl("td");
            globeCtrl2 = AddGlobeToControl(col, edBookmarkName, "DESCRIPTION");

            row = tableDiv.CreateControl("tr");
            col = row.CreateControl("td");

            col.InnerText = Tr.Translate("Create in Bookmark Folder:");
            
            row = tableDiv.CreateControl("tr");
            col = row.CreateControl("td");
            
            choiceDesPlg = new Combobox(this.owner);
            col.Controls.Add(choiceDesPlg);
            choiceDesPlg.ID = "_cbm_folder";
            choiceDesPlg.AddClass("cbmctrl");
            choiceDesPlg.AddClass(FocusMarkerClass);

            // Folders come from the model source of the owner's presentation manager.
            sets = AppBookMarkManager.GetUserShortcutFolders(this.owner.PresentationManager.ModelSource);

            // A blank first item, preselected, lets the user leave the folder unset; the folders
            // follow in the order returned.
            item = choiceDesPlg.Items.AddItem(" ");
            item.Selected = true;

            for(int i=0; i<sets.Count; i++)
            {
                choiceDesPlg.Items.AddItem(sets[i].ToString(true));
            }

            choiceDesPlg.TabIndex = tabIndex++;
            choiceDesPlg.CreateContent(true);
            tabIndex = choiceDesPlg.TabIndex;
        }
        
        /// <summary>
        /// Builds the footer. A language selector is added only when the ALFA_SHORTCUT class exists
        /// with instance translation enabled and at least one non-default culture has instance
        /// translation; Cancel and OK follow, with OK styled as primary.
        /// </summary>
        public override void CreateFooterControls(GenericControl aFooter)
        {
		    GenericControl item;
		    
		    bool bAdd = false;
	
		    foreach (AlfaMMCulture usrlng in this.owner.App.ModelSource.MultiCultureManager.MMCultures)
		    {
			    // Default cultures and cultures without instance translation are skipped; the
			    // first qualifying culture ends the search once the class check passes.
			    if (usrlng.IsDefault == true) { }
			    else if (usrlng.IsInstTrans == false) { }
                else 
			    {
				    AlfaClass bookmarkHead = owner.App.ModelSource.FindClassByName("ALFA_SHORTCUT");
				    if (bookmarkHead != null && bookmarkHead.EnableInstanceTranslation)
				    {
					    bAdd = true;
					    break;
				    }
			    }
		    }
		    if (bAdd)
		    {
			    item = this.CreateLanguageControl(aFooter, null);
			    // A null result is not added to the footer.
			    if (item != null) aFooter.Controls.Add(item);
		    }
		
		    CreateButton(aFooter, DlgResCancel, Tr.Translate("Cancel"));
            WebButton okButton = CreateButton(aFooter, DlgResOk, Tr.Translate("OK"));
            okButton.SetPrimaryStyle();
       }
       

        /// <summary>
        /// Returns a combobox listing the default culture and every culture with instance
        /// translation. Each item's caption is the three-letter Windows language name followed by
        /// the title-cased native name, and its value is the base culture number.
        /// </summary>
        private GenericControl CreateLanguageControl(GenericControl aFooter, AlfaView aView)
        {
            AlfaMultiCultureManager mcm = this.owner.App.ModelSource.MultiCultureManager;
            Combobox itm = new Combobox(this.owner);

            itm.ID = "LSelector_lang";

            // dc is the culture preselected in the selector; it starts as the default culture.
            int dc = mcm.DefaultCulture.BaseCulture;

            SolutionOptions solutionOpts = AlfaCore.SolutionOptionsManager.GetOptions(owner.App.ModelSource.Context);
            // It becomes the current data culture only when the solution enables translation to
            // primary and the user chose to capture content in the current UI language; a data
            // culture of 127, the invariant culture, falls back to the default. Example: data
            // culture 1036 with both settings on preselects 1036; with either off, the default
            // stays selected.
            if (solutionOpts.EnableTranslationToPrimaryLanguage)
            {
                AlfaUser usr = owner.App.ModelSource.User;
                if (usr != null)
                {
                    if (usr.UserSettings != null &&
                            usr.UserSettings.CaptureTranslatableContentInCurrentUILanguage)
                    {
               
                        dc = this.owner.App.ModelSource.DataCulture;
                        if (dc == 127) dc = mcm.DefaultCulture.BaseCulture;
                    }
                }
            }

            itm.Attributes["cur_lang"] = dc.ToString();
            for (int i=0; i<mcm.MMCultures.Count; i++)
            {
                AlfaMMCulture uLng = mcm.MMCultures[i];
                // Cultures that are neither default nor instance-translatable are left out of the
                // list.
                if (!(uLng.IsDefault || uLng.IsInstTrans)) continue;

                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(uLng.BaseCulture);
    		    string lcpt = ci.TextInfo.ToTitleCase(ci.NativeName);
                string cap = ci.ThreeLetterWindowsLanguageName + " " + lcpt;
                string idx =  uLng.BaseCulture.ToString();
                ValuePair pr = new ValuePair(cap, idx);

                pr.ShortCaption = ci.ThreeLetterWindowsLanguageName;

                if (uLng.BaseCulture == dc) pr.Selected = true;
                itm.Items.Add(pr);
            }
            itm.TabIndex = TabIndex++;
            itm.CreateContent(true);
            TabIndex = itm.TabIndex;

            itm.AddClass(FocusMarkerClass);
            itm.AddClass("edt_lang_selector");

            System.Globalization.CultureInfo dCi = new System.Globalization.CultureInfo(dc);
            // The tooltip names the preselected culture, shown through CultureInfo.DisplayName,
            // followed by a usage hint.
            itm.Attributes["title"] = dCi.DisplayName + ". " + Tr.Translate("Open the drop-down menu and select a different language to start capturing information in the selected language.");
            return itm;

        }

    	/// <summary>
    	/// Returns an image control placed in aParent that shows the translation mode of a bookmark
    	/// property, or null when no icon applies. The icon appears only when the property name is
    	/// non-empty, ALFA_SHORTCUT exists with instance translation enabled, more than one culture
    	/// counts as default or instance-translatable, and the property is found with a
    	/// DataTranslation other than None.
    	/// </summary>
    	public GenericControl AddGlobeToControl(GenericControl aParent, GenericControl aCtrl, string property)
        {
            AlfaModelSource modelSource = this.owner.App.ModelSource;
            GenericControl glb = null;
            AlfaClass shortCutClass = null;
	
            bool bShowGlb = false; 
            if (modelSource != null)
        	    shortCutClass = modelSource.FindClassByName("ALFA_SHORTCUT");
            
            // Counts the default culture and the instance-translatable ones. With only the default
            // culture, iCounter is 1 and no icon is shown; with one more culture it is 2 and the
            // icon can appear.
            int iCounter = 0;
            for (int i = 0; i < modelSource.MultiCultureManager.MMCultures.Count; i++)
            {
                if (modelSource.MultiCultureManager.MMCultures[i].IsDefault ||  modelSource.MultiCultureManager.MMCultures[i].IsInstTrans)
                    iCounter++;
            }

            if (shortCutClass != null) 
				bShowGlb = iCounter > 1 && shortCutClass.EnableInstanceTranslation;

    	    if ((!String.IsNullOrEmpty(property)) && bShowGlb)
    	    {
                if(shortCutClass != null)
                {
                    AlfaProperty pr = shortCutClass.GetProperty(property);
            	    if(pr != null && pr.DataTranslation != AlfaProperty.DataTranslatableOption.None) 
            	    {
            		    glb =  aParent.CreateControl("img");
            		    glb.ID = property + "_glb";

                        // Auto-translation requires both the class instance and this specific
                        // property to be auto-translatable.
                        bool bLocalAutoTranslatable = shortCutClass.IsInstanceAutoTranslatable;
                        if (bLocalAutoTranslatable)
                            bLocalAutoTranslatable = shortCutClass.IsPropertyAutoTranslatable(pr.Name);

            		    bool bAutoTranslatable = bLocalAutoTranslatable;


            		    string imgName1 = "Translation22x22.png";
                        string imgName2 = "Translation22x22_auto2.png";
                        string imgName3 = "Translation22x22_manu2.png";

                        string className = shortCutClass.Caption;
	                    if (String.IsNullOrEmpty(className)) className = shortCutClass.Name;
	                    className = Tr.TranslateMM(className);

                        string msg1 = Tr.Translate("This field will be translated to all secondary languages via the automated translation capability."); 
                        string msg1Modified = Tr.Translate("This field will be translated to all other (primary and secondary) languages via the automated translation capability."); 
	                    string msg2 = String.Format(Tr.Translate("This field will not be translated for this {0} via the automated translation capability. It may be manually translated. Select a language in the language selector at the bottom of the editor/wizard and enter the translation in this field."),className);
	                    string msg3 = Tr.Translate("This field may be manually translated. Select a language in the language selector at the bottom of this editor/wizard and enter the translation in this field.");
            		
                        // Automated translation must also be enabled globally, otherwise the icon
                        // falls back to the plain image. When translation to primary is active,
                        // the auto message mentions primary and secondary languages.
                        if (bLocalAutoTranslatable)
                        { 
                            AlfaCore.AlfaTranslationManager trMgr = new AlfaTranslationManager(modelSource);
                            if (!AlfaCore.AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
                            {
                                bLocalAutoTranslatable = false;
                            }
                            else if (trMgr.CheckTranslateToPrimary())
							{
                                msg1 = msg1Modified;
							}
                        }

                	    if (bLocalAutoTranslatable)
                	    {
                 		    // The auto branch shows the auto icon and message and keeps the manual
                 		    // icon and message in src_2 and tooltip_2. The other branch stores the
                 		    // reverse pairing, and current_value and next_value are swapped
                 		    // between Manual and empty.
                 		    if (bAutoTranslatable)
                		    {
                           glb.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath(imgName2);
                           glb.Attributes["src_2"] = AlfaRunTimeEnv.GetSystemIconFullPath(imgName3);
                           glb.Attributes["current_value"] = "Manual";
                           glb.Attributes["next_value"] = "";
                           glb.ClassName = "ctrl_glb";
                           glb.Tooltip = msg1;
                           glb.Attributes["tooltip_2"] = msg3;
                		    }
                		    else
                		    {
                           glb.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath(imgName3);
                           glb.Attributes["current_value"] = "";
                           glb.Attributes["next_value"] = "Manual";
                           glb.ClassName = "ctrl_glb_NotAutoTr";
                            glb.Attributes["src_2"] = AlfaRunTimeEnv.GetSystemIconFullPath(imgName2);
                           glb.Tooltip = msg3;
                           glb.Attributes["tooltip_2"] = msg1;
                    		}
                	    }
                	    else
                	    {
                            // Without automatic translation, only the plain icon and the manual
                            // translation hint are shown.
                            glb.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath(imgName1);
                		    glb.Tooltip = msg3;
                	    }
                	
                        // propName links the icon to its property; the icon is absolutely
                        // positioned at 25 by 25 pixels, and the parent cell is top-aligned.
                        glb.Attributes["propName"] = pr.Name;
                        glb.Style.Add("position", "absolute");
                        glb.Style.Add("border", "0px");
                        aParent.Style["vertical-align"] = "top";
                        glb.Style["visibility"] = "visible";
                
                        glb.Style["height"] = "25px";
                        glb.Style["width"] = "25px";
                        
            	    }
                }
    	    }
	
            return glb;
        }

        /// <summary>
        /// Emits the client constructor call, e.g. js_createbookmark = new
        /// CreateBookmarkForm("js_createbookmark", "createbookmark");
        /// </summary>
        protected override void AddEmbededScripts()
    	{
    	    string cmd = 
    	        String.Format("{0} = new CreateBookmarkForm(\"{0}\", \"{1}\");", this.varName, this.ID) + Environment.NewLine; 
    	    owner.AddContentObject("", null, cmd);
    	}

        public bool AfterLogin
        {
            get { return bAfterLogin; }
            set { bAfterLogin = value; }
        }

        public AppBookMarkArray Bookmarks
        {
            get { return bookmarks; }
            set { bookmarks = value; }
        }

        /// <summary>
        /// Width is fixed at 550. Height starts at 500 and grows for the selector when there are
        /// several bookmarks: 3 bookmarks give 500 + 10 + 3 × 22 = 576.
        /// </summary>
        protected override System.Drawing.Size GetFrameSize()
        {
            int iHeight = 500;
            if (bookmarks.Count > 1) iHeight += 10 + bookmarks.Count * 22;
            return new System.Drawing.Size(550, iHeight);
        }
    }
}
