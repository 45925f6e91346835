/*
 * Builds the page content for this provider as a tree of TelbeVo controls under one full-size div.
 * CreateContent creates that div, registers it as the page body and then fills it with the
 * tree-grid layout. CreateTestControls and CreateTableTest are other ways to fill the same div.
 * One builds a group of absolutely positioned input controls with chained tab order and
 * client-side onclick scripts, and the other builds a text input above an AriaDsTest control.
 * Every builder reads the root field, so CreateContent must assign it before any of them runs.
 */
namespace SolnoLor {
  public class Home2ContentProvider : ApplicationContentProvider {
    /// <summary>
    /// Container that holds all generated controls. It stays null until CreateContent runs, so the
    /// builder methods below must not be called before that.
    /// </summary>
    TelbeVo.GenericControl root=null;
    public Home2ContentProvider(QuanoLix.IAlfaRequestContext aContext, QuanoLix.IAlfaSessionState aSessionState) 
    :base (aContext, aSessionState) {
    }

    public override void CreateContent() {
      // The div is created with this provider as owner, and its 100% width and height make it fill
      // the body it is attached to.
      this.root = new TelbeVo.GenericControl(this, "div");
      this.root.Style["width"] = "100%";
      this.root.Style["height"] = "100%";
      // Registers the root under the page body id with empty text, so the root's rendered markup
      // is what fills the body.
      this.AddContentObject(SolnoLor.Common.HtmlPage.BodyId, this.root, "");
      // Only the tree-grid layout is built here; switching to CreateTestControls or
      // CreateTableTest changes which test content fills the same root.
      this.CreateTreeGridTest();
    }

    void CreateTestControls() {
      // The root is restyled for this layout: overflow-y auto lets the 820px-tall group box scroll
      // when the viewport is shorter.
      this.root.Style["width"] = "100%";
      this.root.Style["overflow-y"] = "auto";
      SolnoLor.Common.ContentProvider.AddAriaControlDescriptions(this.root);
      // Running tab index handed from control to control. Each control gets the current value
      // before CreateContent, and the value is read back from the control afterwards. Whatever
      // TabIndex the control holds after rendering therefore seeds the next control.
      int nTabOrder = 1;

      var pGroupBox1 = new TelbeVo.WebGroupBox(this, null);
      this.root.Controls.Add(pGroupBox1);

      pGroupBox1.ID = "_groupbox";
      pGroupBox1.Style["left"] = "20px";
      pGroupBox1.Style["top"] = "30px";
      pGroupBox1.Style["width"] = "520px";
      pGroupBox1.Style["height"] = "820px";
      pGroupBox1.Caption = "This is a group-box caption";
      // The group box is rendered before its children are added. The date picker, buttons,
      // comboboxes, edits and pickers below are attached to its Controls afterwards.
      pGroupBox1.CreateContent(true);


      // Controls inside the group box use two columns, at left 20px and 240px, and rows that step
      // down in 40px from top 20px.
      var pDatePicker1 = new TelbeVo.DatePickerHtmlControl(this);
      pGroupBox1.Controls.Add(pDatePicker1);
      pDatePicker1.TabIndex = nTabOrder;
      pDatePicker1.ID = "_dp";
      pDatePicker1.Style["position"] = "absolute";
      pDatePicker1.Style["left"] = "20px";
      pDatePicker1.Style["top"] = "20px";
      pDatePicker1.Style["width"] = "200px";
      pDatePicker1.Attributes["tabindex"] = "0";
      // Initial value is the server's local time when the content is built.
      pDatePicker1.Date = System.DateTime.Now;

      pDatePicker1.CreateContent(true);
      nTabOrder = pDatePicker1.TabIndex;

      var pBtn1 = new TelbeVo.WebButton(this);
      pGroupBox1.Controls.Add(pBtn1);
      pBtn1.TabIndex = nTabOrder;
      pBtn1.ID = "btn1";
      pBtn1.Style["position"] = "absolute";
      pBtn1.Style["left"] = "240px";
      pBtn1.Style["top"] = "20px";
      pBtn1.Style["width"] = "100px";
      pBtn1.Caption = "WebButton1";
      pBtn1.Attributes["tabindex"] = "0";
      pBtn1.CreateContent(true);
      nTabOrder = pBtn1.TabIndex;


      var pBtn2 = new TelbeVo.WebButton(this);
      pGroupBox1.Controls.Add(pBtn2);
      pBtn2.TabIndex = nTabOrder;
      pBtn2.ID = "btn2";
      pBtn2.Style["position"] = "absolute";
      pBtn2.Style["left"] = "360px";
      pBtn2.Style["top"] = "20px";
      pBtn2.Style["width"] = "100px";
      pBtn2.Caption = "WebButton2";
      pBtn2.Attributes["tabindex"] = "0";
      pBtn2.CreateContent(true);
      nTabOrder = pBtn2.TabIndex;

      var pCombobox = new TelbeVo.Combobox(this);
      pGroupBox1.Controls.Add(pCombobox);
      pCombobox.TabIndex = nTabOrder;
      pCombobox.ID = "cbx1";
      // Multi-select lets the three preselected items (6, 7 and 9) stay selected together.
      pCombobox.MultiSelect = true;
      pCombobox.Attributes["tabindex"] = "0";
      pCombobox.Style["position"] = "absolute";
      pCombobox.Style["left"] = "20px";
      pCombobox.Style["top"] = "60px";
      pCombobox.Style["width"] = "200px";
      // Each of the 500 items uses its index as the value. The caption is "Item number: " plus the
      // index, and the short caption is "it " plus the index, so item 7 gets value "7", caption
      // "Item number: 7" and short caption "it 7".
      for (int i = 0; i < 500; i++) {
        var pItem = pCombobox.Items.AddItem("Item number: " + i.ToString(), i.ToString());
        pItem.ShortCaption = "it " + i.ToString();
        if (i == 6 || i == 7 || i == 9)
          pItem.Selected = true;
      }
      pCombobox.CreateContent(true);
      nTabOrder = pCombobox.TabIndex;

      var pComboboxDisable = new TelbeVo.Combobox(this);
      pGroupBox1.Controls.Add(pComboboxDisable);
      pComboboxDisable.TabIndex = nTabOrder;
      pComboboxDisable.ID = "cbx2";
      pComboboxDisable.Attributes["tabindex"] = "0";
      pComboboxDisable.Style["position"] = "absolute";
      pComboboxDisable.Style["left"] = "240px";
      pComboboxDisable.Style["top"] = "60px";
      pComboboxDisable.Style["width"] = "200px";
      // This combobox is disabled and single-select, so only item 6 is preselected. Its long
      // captions are meant to exceed the 200px width.
      pComboboxDisable.Disabled = true;
      for (int i = 0; i < 500; i++) {
        var pItem = pComboboxDisable.Items.AddItem(i.ToString(System.Globalization.CultureInfo.InvariantCulture) + ". This is a rather long caption text of the item number: " + i.ToString(), i.ToString());
        pItem.ShortCaption = "it " + i.ToString();
        if (i == 6)
          pItem.Selected = true;
      }
      pComboboxDisable.CreateContent(true);
      nTabOrder = pComboboxDisable.TabIndex;

      var pEditSearch = new TelbeVo.EditSearch(this, null, true, false, null);
      pGroupBox1.Controls.Add(pEditSearch);
      pEditSearch.TabIndex = nTabOrder;
      pEditSearch.ID = "edtSrch1";
      pEditSearch.Attributes["tabindex"] = "0";
      pEditSearch.Style["position"] = "absolute";
      pEditSearch.Style["left"] = "20px";
      pEditSearch.Style["top"] = "100px";
      pEditSearch.Style["width"] = "200px";
      pEditSearch.CreateContent(true);
      nTabOrder = pEditSearch.TabIndex;

      var pFilePicker = new TelbeVo.FilePicker(this);
      pGroupBox1.Controls.Add(pFilePicker);
      pFilePicker.TabIndex = nTabOrder;
      pFilePicker.ID = "filePick1";
      pFilePicker.Multiple = true;
      pFilePicker.Attributes["tabindex"] = "0";
      pFilePicker.Style["position"] = "absolute";
      pFilePicker.Style["left"] = "240px";
      pFilePicker.Style["top"] = "100px";
      pFilePicker.Style["width"] = "200px";
      pFilePicker.CreateContent(true);
      nTabOrder = pFilePicker.TabIndex;

      var pColorPicker = new TelbeVo.ColorPicker(this);
      pGroupBox1.Controls.Add(pColorPicker);
      pColorPicker.TabIndex = nTabOrder;
      pColorPicker.Color = System.Drawing.Color.Tomato;
      pColorPicker.ID = "colorPicker1";
      pColorPicker.Attributes["tabindex"] = "0";
      pColorPicker.Style["position"] = "absolute";
      pColorPicker.Style["left"] = "240px";
      pColorPicker.Style["top"] = "140px";
      pColorPicker.Style["width"] = "200px";
      pColorPicker.CreateContent(true);
      nTabOrder = pColorPicker.TabIndex;

      var pEdit1 = new TelbeVo.Edit(this);
      pGroupBox1.Controls.Add(pEdit1);
      pEdit1.TabIndex = nTabOrder;
      pEdit1.ID = "edt1";
      // Multi-line edit is 60px tall at top 140px and ends at 200px, so the next control in the
      // left column starts at 220px.
      pEdit1.MultiLine = true;
      pEdit1.Attributes["tabindex"] = "0";
      pEdit1.Style["position"] = "absolute";
      pEdit1.Style["left"] = "20px";
      pEdit1.Style["top"] = "140px";
      pEdit1.Style["width"] = "200px";
      pEdit1.Style["height"] = "60px";
      pEdit1.CreateContent(true);
      nTabOrder = pEdit1.TabIndex;

      var pEdit2 = new TelbeVo.Edit(this);
      pGroupBox1.Controls.Add(pEdit2);
      pEdit2.TabIndex = nTabOrder;
      pEdit2.ID = "edt2";
      // The pattern accepts only digits or an empty value, so "123" matches and "12a" does not.
      pEdit2.Pattern = "[0-9]*";
      pEdit2.Attributes["tabindex"] = "0";
      pEdit2.Style["position"] = "absolute";
      pEdit2.Style["left"] = "240px";
      // Right column uses top 180px here because the color picker above occupies top 140px in that
      // column.
      pEdit2.Style["top"] = "180px";
      pEdit2.Style["width"] = "200px";
      pEdit2.CreateContent(true);
      nTabOrder = pEdit2.TabIndex;

      var pEdit3 = new TelbeVo.EditDropdown(this);
      pGroupBox1.Controls.Add(pEdit3);
      pEdit3.TabIndex = nTabOrder;
      pEdit3.Text = "Briritor";
      pEdit3.ID = "edt3";
      pEdit3.Attributes["tabindex"] = "0";
      pEdit3.Style["position"] = "absolute";
      pEdit3.Style["left"] = "20px";
      pEdit3.Style["top"] = "220px";
      pEdit3.Style["width"] = "200px";
      pEdit3.CreateContent(true);
      nTabOrder = pEdit3.TabIndex;

      // Unlike the other controls, the picture picker gets no tabindex attribute. It takes its tab
      // position only from the TabIndex property.
      var pPicturePicker = new TelbeVo.PicturePicker(this, null);
      pGroupBox1.Controls.Add(pPicturePicker);
      pPicturePicker.TabIndex = nTabOrder;
      pPicturePicker.ID = "pictpick";
      pPicturePicker.Style["position"] = "absolute";
      pPicturePicker.Style["left"] = "240px";
      pPicturePicker.Style["top"] = "220px";
      pPicturePicker.Style["width"] = "82px";
      pPicturePicker.Style["height"] = "60px";
      // Relative image path, resolved against the page's URL.
      pPicturePicker.PictureSrc = "runtime/image.jpeg";
      pPicturePicker.CreateContent(true);
      nTabOrder = pPicturePicker.TabIndex;

      // From here on, controls go directly into the root instead of the group box. Left 600px
      // keeps them clear of the group box, which spans 20px plus 520px and ends at 540px.
      var pListBox = new TelbeVo.WebListBox(this, null);
      this.root.Controls.Add(pListBox);
      pListBox.TabIndex = nTabOrder;
      pListBox.ID = "lbx1";
      pListBox.Attributes["tabindex"] = "0";
      pListBox.Style["position"] = "absolute";
      pListBox.Style["left"] = "600px";
      pListBox.Style["top"] = "20px";
      pListBox.Style["width"] = "200px";
      pListBox.Style["height"] = "200px";
      // Each caption is the index, a period and a long text. Items 6, 7 and 9 are preselected, as
      // in the first combobox.
      for (int i = 0; i < 500; i++) {
        var pItem = pListBox.Items.AddItem(i.ToString(System.Globalization.CultureInfo.InvariantCulture) + ". This is a rather long caption text of the item number: " + i.ToString(), i.ToString());
        if (i == 6 || i == 7 || i == 9)
          pItem.Selected = true;
      }
      pListBox.CreateContent(true);
      nTabOrder = pListBox.TabIndex;


      var pCheckedListBox = new TelbeVo.CheckedListBox(this);
      this.root.Controls.Add(pCheckedListBox);
      pCheckedListBox.TabIndex = nTabOrder;
      pCheckedListBox.ID = "chlbx1";
      pCheckedListBox.Attributes["tabindex"] = "0";
      pCheckedListBox.Style["position"] = "absolute";
      pCheckedListBox.Style["left"] = "820px";
      pCheckedListBox.Style["top"] = "20px";
      pCheckedListBox.Style["width"] = "200px";
      pCheckedListBox.Style["height"] = "200px";
      for (int i = 0; i < 500; i++) {
        var pItem = pCheckedListBox.Items.AddItem(i.ToString(System.Globalization.CultureInfo.InvariantCulture) + ". Item number: " + i.ToString(), i.ToString());
        if (i == 6 || i == 7 || i == 9)
          pItem.Selected = true;
      }
      pCheckedListBox.CreateContent(true);
      nTabOrder = pCheckedListBox.TabIndex;

      // The aria-label is assigned after CreateContent, unlike the tabindex attributes, which are
      // set before rendering.
      pCheckedListBox.Attributes["aria-label"] = "This is the aria label. One way per person, based on 2 people travelling on the same booking.";

      var pRbGrp = new TelbeVo.RadioButtonGroup(this);
      this.root.Controls.Add(pRbGrp);
      pRbGrp.TabIndex = nTabOrder;
      pRbGrp.ID = "rbg1";
      pRbGrp.Style["position"] = "absolute";
      pRbGrp.Style["left"] = "600px";
      pRbGrp.Style["top"] = "240px";
      pRbGrp.Style["width"] = "200px";
      pRbGrp.Style["height"] = "200px";
      // Twenty radio items, with item 6 preselected and item 2 marked as a separator.
      for (int i=0;i<20;i++) {
        var pItem = pRbGrp.Items.AddItem(i.ToString(System.Globalization.CultureInfo.InvariantCulture) + ". Item number " + i.ToString(), i.ToString());
        if (i==6)
          pItem.Selected = true;
        if (i==2)
          pItem.Separator = true;
      }
      pRbGrp.CreateContent(true);
      nTabOrder = pRbGrp.TabIndex;
      pRbGrp.Attributes["aria-label"] = "This is the aria label. One way per person, based on 2 people travelling on the same booking.";

      var pCheckbox = new TelbeVo.WebCheckBox(this);
      this.root.Controls.Add(pCheckbox);
      pCheckbox.TabIndex = nTabOrder;
      pCheckbox.ID = "chk1";
      pCheckbox.Checked = true;
      pCheckbox.Caption = "This is a check-box with quite a long caption";
      pCheckbox.Attributes["tabindex"] = "0";
      pCheckbox.Style["position"] = "absolute";
      pCheckbox.Style["left"] = "820px";
      pCheckbox.Style["top"] = "240px";
      pCheckbox.Style["width"] = "200px";
      pCheckbox.CreateContent(true);
      nTabOrder = pCheckbox.TabIndex;

      var pButtonGrpDisable = new TelbeVo.WebButton(this);
      this.root.Controls.Add(pButtonGrpDisable);
      pButtonGrpDisable.TabIndex = nTabOrder;
      pButtonGrpDisable.ID = "btn3";
      pButtonGrpDisable.Style["position"] = "absolute";
      pButtonGrpDisable.Style["left"] = "820px";
      pButtonGrpDisable.Style["top"] = "300px";
      pButtonGrpDisable.Style["width"] = "200px";
      pButtonGrpDisable.Caption = "Disable group";
      pButtonGrpDisable.Attributes["tabindex"] = "0";
      pButtonGrpDisable.CreateContent(true);
      nTabOrder = pButtonGrpDisable.TabIndex;

      // Collects the client-side variable names of the controls that pBtn1 switches. The list
      // omits pBtn1 and pButtonGrpDisable.
      var pCtrlNames = new System.Collections.Generic.List<string>();
      pCtrlNames.Add(pDatePicker1.JsVarName);
      pCtrlNames.Add(pCombobox.JsVarName);
      pCtrlNames.Add(pComboboxDisable.JsVarName);
      pCtrlNames.Add(pCheckedListBox.JsVarName);
      pCtrlNames.Add(pListBox.JsVarName);
      pCtrlNames.Add(pColorPicker.JsVarName);
      pCtrlNames.Add(pBtn2.JsVarName);
      pCtrlNames.Add(pFilePicker.JsVarName);
      pCtrlNames.Add(pEdit1.JsVarName);
      pCtrlNames.Add(pEdit2.JsVarName);
      pCtrlNames.Add(pEdit3.JsVarName);
      pCtrlNames.Add(pRbGrp.JsVarName);
      pCtrlNames.Add(pEditSearch.JsVarName);
      pCtrlNames.Add(pCheckbox.JsVarName);
      pCtrlNames.Add(pPicturePicker.JsVarName);      
      string sJS = "";
      // Builds one statement per name, each passing the date picker's bDisabled flag. For names A
      // and B with date picker D, the script is "A.Enable(D.bDisabled);B.Enable(D.bDisabled);".
      // Since the date picker is itself in the list, it receives its own flag.
      for (int i=0;i<pCtrlNames.Count; i++){
        string sCtrlName = pCtrlNames[i];
        sJS += sCtrlName + ".Enable(" + pDatePicker1.JsVarName + ".bDisabled);";
      }
      pBtn1.Attributes["onclick"] = sJS;
      // Clicking the second button passes the file picker's client-side object to the page's
      // ShowGetValue function.
      pBtn2.Attributes["onclick"] = "ShowGetValue(" + pFilePicker.JsVarName + ");";
      // Unlike pBtn1's script, this one passes each of the two controls its own bDisabled flag, so
      // the radio group and checked list box are switched independently of the date picker.
      pButtonGrpDisable.Attributes["onclick"] = pRbGrp.JsVarName + ".Enable(" + pRbGrp.JsVarName + ".bDisabled);" + pCheckedListBox.JsVarName + ".Enable(" + pCheckedListBox.JsVarName + ".bDisabled);";

      // The global TelbeVo scripts are added as a content object with an empty id, no control and
      // the scripts as text.
      var pScript = this.AddContentObject("", null, TelbeVo.ControlRenderingHelper.GetGlobalScripts());
      this.MoveContentObjectTop(pScript); //scripts must be first
    }

    void CreateTableTest() {
      this.CreateTable(this.root);
    }

    /// <summary>
    /// Builds a plain text input with tab index 0, followed by an AriaDsTest control with tab index
    /// 1, so keyboard focus moves from the input to the data control.
    /// </summary>
    void CreateTable(TelbeVo.GenericControl aParent) {
      TelbeVo.GenericControl inputEl = aParent.CreateControl("input");
      inputEl.Attributes["type"]  = "text";
      inputEl.Style["position"] = "absolute";
      inputEl.Style["top"] = "10px";
      inputEl.Style["left"] = "10px";
      inputEl.Style["width"] = "100px";
      inputEl.SetTabIndexAttribute(0);

      AriaDsTest ads = new AriaDsTest(this);
      // The AriaDsTest control is added to this.root, which CreateTableTest also passes in as
      // aParent.
      this.root.Controls.Add( ads);
      ads.SetTabIndexAttribute(1);
      // With all four offsets set on an absolute element, the control stretches to its container
      // minus 20px on each side. Top 40px places it below the input at top 10px.
      ads.Style["position"] = "absolute";
      ads.Style["top"] = "40px";
      ads.Style["left"] = "20px";
      ads.Style["bottom"] = "20px";
      ads.Style["right"] = "20px";

      // Rendering happens after the position and tab index are set, so the control is built with
      // its final attributes.
      ads.CreateContent(true);
    }

    void CreateTreeGridTest() {
      this.CreateTreeGrid(this.root);
    }

    /// <summary>
    /// The parameter named root hides the field of the same name, so every use of root in this
    /// method refers to the argument.
    /// </summary>
    void CreateTreeGrid(TelbeVo.GenericControl root) {
      // Same leading text input as in CreateTable, at tab index 0, placed above the tree grid.
      TelbeVo.GenericControl inputEl = root.CreateControl("input");
      inputEl.Attributes["type"]  = "text";
      inputEl.Style["position"] = "absolute";
      inputEl.Style["top"] = "10px";
      inputEl.Style["left"] = "10px";
      inputEl.Style["width"] = "100px";
      inputEl.SetTabIndexAttribute(0);


      // Unlike CreateTable, no tab index attribute is set on the AriaTreeDsTest control. It is
      // stretched to the container with 20px margins and top 40px, below the input.
      AriaTreeDsTest ads = new AriaTreeDsTest(this);
      root.Controls.Add( ads);
      ads.Style["position"] = "absolute";
      ads.Style["top"] = "40px";
      ads.Style["left"] = "20px";
      ads.Style["bottom"] = "20px";
      ads.Style["right"] = "20px";

      ads.CreateContent(true);
    }
  }
}
