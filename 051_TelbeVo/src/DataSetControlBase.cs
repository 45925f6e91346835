/*
 * Renders a dataset presentation as an HTML container whose attributes, such as selection mode,
 * tree flags and inline-edit state, drive a client-side object of the same name. The constructor
 * reads the presentation dataset, makes sure a dataset exists and sets these attributes, while
 * subclasses supply the layout and embedded scripts. CreateContent builds the toolbar container
 * and then calls CreateDataset, which calls the subclass's CreateLayout. Page and sort events
 * rebuild the whole content and queue it to replace the element's inner HTML. CreateEditableCell
 * picks an inplace editor for each editable cell, advancing the shared tab-index counter and
 * recording the first editor as the input focus. Static helpers apply client selections and save
 * run-time settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace TelbeVo;

public abstract class DataSetControlBase : POControl, IPOPageableControl
{
    /// <summary>
    /// The presentation dataset given to the constructor, which is also the object passed to the
    /// base class; Ds and Pager both read through it.
    /// </summary>
    protected PrideRen.AlfaPresentationDataSet poDataSet = null;

    protected int defRowHeight = 27;
    protected int padding = 4;
    protected int numWidth = 0;
    protected int treeWidth = 22;
    protected int fixedWidth = 0;
    protected int fixedHeight = 0;

    /// <summary>
    /// Copied from the presentation's InlineEdit flag in the constructor. It is emitted as the
    /// inline_edit attribute, adds the ds_editor class, expands tree rows, and decides whether
    /// CreateDataset queues the focus script.
    /// </summary>
    protected bool bInlineEdit = false;
    /// <summary>
    /// Set at the end of the constructor from the control, the parent selector and the modal level.
    /// </summary>
    protected bool bCommitSelection = true;

    protected string dsType = "";
    /// <summary>
    /// ID of the first inplace editor that CreateEditableCell adds. Once it is set, later cells
    /// leave it unchanged.
    /// </summary>
    protected string inpFocus = "";
    /// <summary>
    /// True only when the dataset is a tree and the presentation reports a big tree; it mirrors the
    /// big_tree attribute.
    /// </summary>
    protected bool bBigTree = false;
    protected bool bActiveDS = true;

    protected string sysImgPath = "img";

    /// <summary>
    /// The container returned by CreateToolBars in the latest CreateContent call.
    /// </summary>
    protected GenericControl containerDiv = null;

    protected bool bIE = false;

    /// <summary>
    /// Created in the constructor for this control. CreateSystemTool uses it to fill the page list
    /// of the system tool.
    /// </summary>
    protected POControlPager controlPager = null;

    /// <summary>
    /// Set by PageChanged. While it is false, CreateSystemTool renders the system tool hidden.
    /// </summary>
    protected bool bPOTool = false;

    /// <summary>
    /// The container's element ID, used by PageChanged to put focus back after a re-render.
    /// </summary>
    protected string containerDivId = "";

    /// <summary>
    /// The order of steps matters. InitializeDs runs before a missing dataset is replaced, so an
    /// override may see a null DataSet. Every later step relies on Ds being non-null.
    /// </summary>
    public DataSetControlBase(IContentProvider anOwner, PrideRen.AlfaPresentationDataSet anObj) : base(anOwner, anObj)
    {
        bIE = anOwner.IsIE;
        poDataSet = anObj;
        controlPager = new POControlPager(this);

        InitializeDs(anObj);

        // After this step Ds is never null for the rest of the constructor. CreateDefaultInfo then
        // runs on either the existing dataset or the new one.
        if (poDataSet.DataSet == null)
            poDataSet.DataSet = new AlfaCore.AlfaDataSet();
        poDataSet.DataSet.CreateDefaultInfo();

        AddClass("ds_container_div");
        AddClass("jsobj");
        AddClass("po");

        // The element ID equals the client-side variable name. GetJSHooksNamesForInplaceControls
        // builds hook names from the same GetControlJsVarName call, so editor callbacks reach this
        // control's client object.
        VarName = GetControlJsVarName(anObj);
        ID      = varName;
            
        bInlineEdit = anObj.InlineEdit;

        if (poDataSet.Control != null)
        {
            if (poDataSet.Control.IsMaster)
                Attributes["submit"] = "true";

            // A fixed pixel height is set only in the Normal view mode.
            if (viewMode == QuanoLix.ObjectViewMode.Normal)
                Style["height"] = presObj.Control.Height + "px";

            if (bInlineEdit)
            {
                AddClass("ds_editor");
            }

            Attributes["ctrlid"] = anObj.Control.Id;
        }

        // Defaults to single selection. Multiple selection comes only outside Browser web-app
        // mode, or later in CreateDataset from the view's selector info.
        Attributes["selection_mode"] = "single";

        if (PO.Application.WebAppMode != AlfaCore.AlfaWebAppMode.Browser)
        {
            if (poDataSet.MultiSelect)
                Attributes["selection_mode"] = "multiple";
        }

        Ds?.GenerateRowID();

        if (Ds != null && Ds.Info != null)
        {
            // Row numbers are forced on for every dataset this control renders.
            Ds.Info.ShowRowNumbers = true;
            Ds.Info.SetColInfoLevel();

            // Inline-edit trees have all rows expanded so that every editable row is rendered.
            if (bInlineEdit && Ds.IsTree)
                Ds.ExpandAllRows();

            if (Ds.IsTree)
            {
                Attributes["is_tree"] = "1";

                if (poDataSet.IsBigTree())
                {
                    Attributes["big_tree"] = "1";
                    bBigTree = true;
                }
            }
        }

        // True only when a control exists and at least one holds: there is no parent selector, no
        // modal level is open, or the control is the simple selector.
        bCommitSelection = PO.Control != null && 
                           (poDataSet.GetParentSelector() == null || 
                            anOwner.PresentationManager.ModalLevel == 0 || 
                            IsDsSimpleSelector());
    }

    protected abstract void AddEmbededScripts();
    protected abstract void CreateLayout(GenericControl aContainer);

    /// <summary>
    /// True when the control definition is named dsSimple or dsSimple1, has type Presentation, and
    /// its view carries a selector definition marked as a selector. Any exception while walking
    /// this chain is logged at debug level and gives false.
    /// </summary>
    private bool IsDsSimpleSelector()
    { 
        bool bResult = false;
        try
        {
            bResult = (PO.Control != null &&
                       (PO.Control.ControlDef.Name == "dsSimple" || PO.Control.ControlDef.Name == "dsSimple1") && 
                       PO.Control.ControlDef.Type == "Presentation" &&
                       PO.Control.View != null &&
                       PO.Control.View.SelectorInfo != null &&
                       PO.Control.View.SelectorInfo.SelectorDef != null &&
                       PO.Control.View.SelectorInfo.SelectorDef.IsSelector);
        }
        catch (Exception err)
        {
            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Presentation, err.Message);
            bResult = false;
        }
        return bResult;
    }

    public string DSType
    {
        get { return dsType; }
        set { dsType = value; }
    }

    public string SysImagePath
    {
        get { return sysImgPath; }
        set { sysImgPath = value; }
    }

    public bool ActiveDS
    {
        get { return bActiveDS; }
        set { bActiveDS = value; }
    }

    /// <summary>
    /// Always the presentation's current DataSet, so it reflects any replacement made after
    /// construction.
    /// </summary>
    public virtual AlfaCore.AlfaDataSet Ds
    {
        get { return poDataSet.DataSet; }
    }

    public POControlPager ControlPager
    {
        get { return controlPager; }
    }

    public PrideRen.POPager Pager
    {
        get { return poDataSet.Pager; }
    }

    /// <summary>
    /// Hook called from the base constructor before the default dataset info is created. It runs
    /// before the derived constructor body.
    /// </summary>
    protected virtual void InitializeDs(PrideRen.AlfaPresentationDataSet aPoDataSet)
    {
    }

    /// <summary>
    /// The base content is created first, then the attributes. The toolbar builder returns the
    /// container that gets the focus classes and the layout. If the container has no ID it becomes
    /// the presentation Id plus "_contdiv", for example "ds1" gives "ds1_contdiv".
    /// </summary>
    public override void CreateContent(bool bInsertScript)
    {
        base.CreateContent(bInsertScript);

        Attributes["dstype"]     = dsType;
        Attributes["inline_edit"] = XmlConvert.ToString(bInlineEdit);

        GenericControl container = CreateToolBars();

        container.AddClass(FocusableClass);
        container.AddClass(FocusMarkerClass);

        if (String.IsNullOrEmpty(container.ID))
            container.ID = poDataSet.Id + "_contdiv";
        containerDivId = container.ID;

        containerDiv = container;
        
        string dsLocalizationElementName = AlfaCore.Tr.Translate("Dataset Presentation");
        // Keyboard navigation is enabled only outside the Normal view mode, using the translated
        // label as the element name.
        if(viewMode != QuanoLix.ObjectViewMode.Normal)
            ClientKeyNavHelper.EnableKeyNavigation(container, "", dsLocalizationElementName);

        CreateDataset(container, bInsertScript);
        // Runs after the layout is built, so the filtered dataset is reset only once rendering has
        // used it.
        poDataSet.ResetFilteredDs();
    }

    /// <summary>
    /// The layout is created before the selection attributes, and a selector's multi-select setting
    /// overrides the mode set in the constructor. Selectable class IDs are joined with spaces into
    /// one attribute, and the attribute is left out when the list is empty.
    /// </summary>
    protected void CreateDataset(GenericControl aContainer, bool bInsertScript)
    {
        CreateLayout(aContainer);
            
        if (PO.View != null && PO.View.SelectorInfo != null)
        {
            if (PO.View.SelectorInfo.MultiSelect)
                Attributes["selection_mode"] = "multiple";

            QuanoLix.AlfaStrArray selClassesArr = PO.View.SelectorInfo.GetSelectableClassesId(owner.App.ModelSource);
            if (selClassesArr.Count > 0)
                Attributes["selectable_classes"] = selClassesArr.ToString(" ");
        }

        if (bInsertScript)
        {
            AddEmbededScripts();

            // The focus call is queued only outside inline edit and only after some editor has set
            // inpFocus during layout.
            if (!bInlineEdit)
            {
                if (!String.IsNullOrEmpty(inpFocus))
                    owner.AddContentObject("", null, String.Format("{0}.FocusInplaceControl();", varName));
            }
        }
    }

    /// <summary>
    /// Builds a call such as "grid1.UpdateEditableFlag(true)", with the flag lower-cased and no
    /// trailing semicolon. It returns an empty string when the dataset is null or empty.
    /// </summary>
    public string GetUpdateEditableFlagScript()
    {
        string script = "";

        if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(Ds))
            script = VarName + ".UpdateEditableFlag(" + bInlineEdit.ToString(CultureInfo.InvariantCulture).ToLowerInvariant() + ")";

        return script;
    }

    /// <summary>
    /// The selection is cleared and settings are saved before the re-render. Setting bPOTool makes
    /// the system tool visible from this render on.
    /// </summary>
    public void PageChanged(PrideRen.PresentationEvent ev)
    {
        poDataSet.ClearSelect();
        poDataSet.SaveRunTimeSettings();

        bPOTool = true;

        // If starttabindex is missing or not an integer, TabIndex keeps its current value.
        string tabIndex = ev.XmlAttributes["starttabindex"];
        int start_tabindex=1;
        if (int.TryParse(tabIndex, out start_tabindex))
            TabIndex = start_tabindex;
        
        CreateContent(true);

        // The rebuilt control replaces the inner HTML of the element with this control's ID. A
        // second queued script then focuses the container whose ID CreateContent has just stored.
        ContentObject co = Owner.AddContentObject(ID, this, "", HtmlInsertType.InnerHtml);
        co.HtmlSourceType = HtmlSourceType.InnerHtml;
        co.DisposeRoot = true;

        Owner.AddContentObject("", null, string.Format("ViewUtil.SetFocusControlById(\"{0}\");", containerDivId));
    }

    public abstract string GetAfterPageChangedScript(PrideRen.PresentationEvent ev, bool bPageChanged);
    public abstract string GetAfterHandleSortEventScript(PrideRen.PresentationEvent ev);

    /// <summary>
    /// Adds a system tool only for a non-empty dataset. It is shown when there is a legend, the
    /// control can print, or there is more than one page, for example PageCount 3. Any web-export
    /// rendering mode turns it off.
    /// </summary>
    protected void CreateSystemTool(GenericControl aContainer)
    {
        if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(poDataSet.DataSet))
        {
            bool bShowPager = poDataSet.HasLegend ||
                              (poDataSet.Control != null && poDataSet.Control.ControlDef.CanPrint) ||
                              (poDataSet.Pager.PageCount > 1);
            if(poDataSet.RenderForWebExport != PrideRen.WebExportRenderingOptions.None)
                bShowPager = false;

            if (bShowPager)
            {
                POTool posys = new POTool(owner, this.PO, this.ID);
                posys.HasLegend = poDataSet.HasLegend;
                // Printing is offered only for a printable control whose view is not a diagram.
                // Zoom is always off.
                posys.HasPrint = poDataSet.Control != null && poDataSet.Control.ControlDef.CanPrint && this.PO.View.ViewType != QuanoLix.AlfaViewType.Diagram;
                posys.HasZoom = false;
                controlPager.SetPOToolPages(posys);
                posys.CreateContent(true);

                // The tool is still added to the container but hidden, unless a page change has
                // happened and ARIA mode is off.
                if(!bPOTool || poDataSet.ModelSource.UseAria)
                    posys.Style["display"] = "none";

                aContainer.Controls.Add(posys);
            }
        }
    }

    /// <summary>
    /// ev.Result holds row indexes separated by spaces. For example " 2 5 x " gives the list [2,
    /// 5], because tokens that are not integers are skipped. An empty result passes an empty list,
    /// and a null sender returns without changes.
    /// </summary>
    public static void CommitSelection(IContentProvider cp, PrideRen.PresentationEvent ev)
    {
        PrideRen.AlfaPresentationDataSet presDs = (PrideRen.AlfaPresentationDataSet)ev.Sender;
        if (presDs == null)
            return;

        List<int> rows = new List<int>();

        if (!String.IsNullOrEmpty(ev.Result))
        {
            QuanoLix.AlfaStrArray rowNum = new QuanoLix.AlfaStrArray(ev.Result.Trim(), ' ');
            for (int i = 0; i < rowNum.Count; i++)
            {
                int rowIndex;
                if (int.TryParse(rowNum[i], out rowIndex))
                {
                    rows.Add(rowIndex);
                }
            }
        }

        presDs.SetClientSelection(cp.PresentationManager, rows);

        // When the presentation has a toolbar, a script is queued that refreshes which toolbar
        // items are enabled for the new selection.
        if (presDs.HasToolBar)
        {
            string script = POToolBar.GetEnablerScript(cp, presDs);
            cp.AddContentObject("", null, script);
        }
    }
    
    /// <summary>
    /// Saving is skipped for an empty dataset, and also inside a modal dialog when the presentation
    /// belongs to a parent selector.
    /// </summary>
    public static void SaveSettings(IContentProvider aCP, PrideRen.AlfaPresentationDataSet aPO)
    {
        if (AlfaCore.AlfaDataSet.IsNullOrEmpty(aPO.DataSet))
            return;

        if (aCP.PresentationManager.ModalLevel != 0 && aPO.GetParentSelector() != null)
            return;

        aPO.SaveRunTimeSettings();
    }

    /// <summary>
    /// A cell counts as read-only if its info says so or if the presentation is not in inline-edit
    /// mode.
    /// </summary>
    protected bool IsCellReadOnly(AlfaCore.AlfaDataSetCellInfo aCellInfo)
    {
        return (aCellInfo.ReadOnly || !poDataSet.InlineEdit);
    }

    /// <summary>
    /// Transparent and Empty both count as having no color, so neither produces a style.
    /// </summary>
    public static bool IsColorEmpty(Color aColor)
    {
        if (aColor == Color.Transparent || aColor == Color.Empty)
            return true;

        return false;
    }

    /// <summary>
    /// Marks the row as editable and returns a new cell. The editor is chosen in this order: a
    /// type-ahead choice style gives an EditSearch, a non-empty range gives a Combobox, and
    /// otherwise the value type decides. Reference values and unknown types give a cell with no
    /// editor. When bSetTabIndex is false, editors get tab index -1 and the counter does not move.
    /// </summary>
    public GenericControl CreateEditableCell(GenericControl tr, AlfaCore.AlfaDataSetCellInfo aCellInfo, AlfaCore.AlfaValue aVal, int aRowIndex, bool bSetTabIndex = true )
    {
        tr.Attributes["editable"] = "1";

        GenericControl td = tr.CreateControl("td");
        td.AddClass("ds_td");

        if (!IsColorEmpty(aCellInfo.BgColor))
            td.Style["background-color"] = ColorTranslator.ToHtml(aCellInfo.BgColor);

        if (!IsColorEmpty(aCellInfo.FgColor))
            td.Style["color"] = ColorTranslator.ToHtml(aCellInfo.FgColor);

        GenericControl editableControl = null;

        (string valueChangedVal, string submitVal) = GetJSHooksNamesForInplaceControls(presObj);

        if (aCellInfo.ChoicePresentationStyle == QuanoLix.InplaceEditChoicePresentationStyle.TypeAhead ||
            aCellInfo.ChoicePresentationStyle == QuanoLix.InplaceEditChoicePresentationStyle.TypeAheadWithSelector)
        {
            // The post-increment passes the current TabIndex and then advances it. The field is
            // then synced to the editor's TabIndex as it stands after CreateContent.
            EditSearch edit = CreateInplaceEditSearch(td.Owner, poDataSet, aCellInfo, aVal, aRowIndex, bSetTabIndex ? TabIndex++ : -1);
            if (bSetTabIndex)
                tabIndex = edit.TabIndex;
            editableControl = edit;
        }
        else if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(aCellInfo.Range))
        {
            Combobox list = new Combobox(td.Owner);
            list.DsControl       = true;
            string[] aMultipleChoiceVals = null;

            // For a multi-select list, the selected values come either from formatted text split
            // on CRLF, for example "A\r\nB" gives ["A", "B"], or from a copy of a string array.
            if (aCellInfo.ChoicePresentationStyle == QuanoLix.InplaceEditChoicePresentationStyle.MultiselectFixedList)
            {
                list.MultiSelect = true;
                if (aVal.Defined() && aVal.Type == QuanoLix.AlfaValueType.TextFormattedOriginal)                 
                {
                    aMultipleChoiceVals = System.Text.RegularExpressions.Regex.Split(((AlfaCore.AlfaTextValue)aVal).Datum, "\r\n");
                }
                if (aVal.Defined() && aVal.Type == QuanoLix.AlfaValueType.StringArray)                
                {
                    QuanoLix.AlfaStrArray values = (QuanoLix.AlfaStrArray)aVal.Datum;
                    aMultipleChoiceVals = new string[values.Count];
                    for (var i = 0; i < values.Count; i++)
                    {
                        aMultipleChoiceVals[i] = values[i];
                    }
                }
            }           

            list.Style["background-color"] = "white";
            list.ID = aCellInfo.ID;

            if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.TriggerValueChanged)
                list.ClientSelChangedFuncName = valueChangedVal;
            else if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.SubmitDataSet)
                list.ClientSelChangedFuncName = submitVal;

            // This local shadows the field and holds the length of the longest translated range
            // string. The min-width later becomes the smaller of length times 12 and 200 pixels,
            // for example 10 characters give 120px and 20 characters give 200px.
            int numWidth = 0;

            AlfaCore.AlfaDataSet rangeDs = aCellInfo.Range;
            for (int i = 0; i < rangeDs.Count; i++)
            {
                AlfaCore.AlfaValue rngVal = rangeDs[i][0];
                string rngString = rngVal.ToTranslatedString();

                numWidth = Math.Max(numWidth, rngString.Length);
                // Each item's value is the range row index as a string, not the displayed text.
                ValuePair item = new ValuePair(rngString, i.ToString());
                list.Items.Add(item);
                // Matching rule: references and ref-images are compared with the range row's
                // Reference. Multi-select compares the raw strings against the split values. Any
                // other value compares its ToString with the range value's ToString.
                if(aVal.Defined() && aVal.Type == QuanoLix.AlfaValueType.Reference)
                {
                    if (rangeDs[i].Reference.Equals(((AlfaCore.AlfaRefValue)aVal).Datum))
                        item.Selected = true;
                }
                else if(aVal.Defined() && aVal.Type == QuanoLix.AlfaValueType.RefImage)
                {
                    if (rangeDs[i].Reference.Equals((QuanoLix.AlfaReference)((AlfaCore.AlfaRefImageValue)aVal).Datum))
                        item.Selected = true;
                }
                else if (list.MultiSelect && aMultipleChoiceVals != null)
                {
                    item.Selected = aMultipleChoiceVals.Contains(rngVal.ToString());
                }
                else
                {
                    if (aVal.ToString() == rngVal.ToString())
                        item.Selected = true;
                }
            }

            // The counter reads back whatever TabIndex the list holds after CreateContent, so the
            // next cell continues from there. Every editor type below follows the same pattern.
            if (bSetTabIndex)
            {
                list.TabIndex = tabIndex++;
                list.CreateContent(true);
                tabIndex = list.TabIndex;
            }
            else
            {
                list.TabIndex = -1;
                list.CreateContent(true);
            }

            editableControl = list;
            editableControl.Style["min-width"] = Math.Min(numWidth * 12, 200) + "px";
        }
        else
        {
            switch (aVal.Type)
            {
                case QuanoLix.AlfaValueType.Boolean:                        
                    WebCheckBox checkb = new WebCheckBox(td.Owner);
                    checkb.DsControl = true;
                    checkb.ID = aCellInfo.ID;
                    if (aVal.Defined() && ((AlfaCore.AlfaBoolValue)aVal).Datum)
                        checkb.Checked = true;
                    if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.TriggerValueChanged)
                        checkb.OnClientValueChanged = valueChangedVal;
                    else if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.SubmitDataSet)
                        checkb.OnClientValueChanged = submitVal;
                    if (bSetTabIndex)
                    {
                        checkb.TabIndex = tabIndex++;
                        checkb.CreateContent(true);
                        tabIndex = checkb.TabIndex;
                    }
                    else
                    {
                        checkb.TabIndex = -1;
                        checkb.CreateContent(true);
                    }
                    editableControl = checkb;
                    editableControl.Style["min-width"] = "50px";                    
                    break;

                case QuanoLix.AlfaValueType.DateTime:
                    {
                        DatePickerHtmlControl dateTimePicker = new DatePickerHtmlControl(td.Owner);
                        dateTimePicker.DsControl = true;
                        dateTimePicker.ID        = aCellInfo.ID;
                        if (aVal.Defined())
                            dateTimePicker.Date = ((AlfaCore.AlfaDateTimeValue)aVal).Datum;

                        if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.TriggerValueChanged)
                            dateTimePicker.OnClientValueChanged = valueChangedVal;
                        else if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.SubmitDataSet)
                            dateTimePicker.OnClientValueChanged = submitVal;

                        if (bSetTabIndex)
                        {
                            dateTimePicker.TabIndex = tabIndex++;
                            dateTimePicker.CreateContent(true);
                            tabIndex = dateTimePicker.TabIndex;
                        }
                        else
                        {
                            dateTimePicker.TabIndex = -1;
                            dateTimePicker.CreateContent(true);
                        }
                        editableControl = dateTimePicker;
                        editableControl.Style["min-width"] = "100px";
                    }
                    break;

                case QuanoLix.AlfaValueType.Integer:
                case QuanoLix.AlfaValueType.Real:
                    Edit edit = new Edit(td.Owner);
                    edit.DsControl = true;
                    edit.ID        = aCellInfo.ID;
                    edit.Text      = aVal.ToString();
                    edit.Placeholder = ControlRenderingHelper.GetPlaceholder(aVal.Type);

                    if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.TriggerValueChanged)
                        edit.OnClientValueChanged = valueChangedVal;
                    else if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.SubmitDataSet)
                        edit.OnClientValueChanged = submitVal;

                    if (bSetTabIndex)
                    {
                        edit.TabIndex = tabIndex++;
                        edit.CreateContent(true);
                        tabIndex = edit.TabIndex;
                    }
                    else
                    {
                        edit.TabIndex = -1;
                        edit.CreateContent(true);
                    }
                    editableControl = edit;
                    editableControl.Style["min-width"] = "100px";
                    break;
                case QuanoLix.AlfaValueType.String:
                case QuanoLix.AlfaValueType.Text:
                case QuanoLix.AlfaValueType.Url:
                    switch (aCellInfo.SubType)
                    {
                        default:
                            Edit edt = new Edit(td.Owner);
                            edt.DsControl = true;
                            edt.ID = aCellInfo.ID;
                            edt.Text = aVal.ToString();

                            if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.TriggerValueChanged)
                                edt.OnClientValueChanged = valueChangedVal;
                            else if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.SubmitDataSet)
                                edt.OnClientValueChanged = submitVal;

                            if (bSetTabIndex)
                            {
                                edt.TabIndex = tabIndex++;
                                edt.CreateContent(true);
                                tabIndex = edt.TabIndex;
                            }
                            else
                            {
                                edt.TabIndex = -1;
                                edt.CreateContent(true);
                            }
                            editableControl = edt;
                            // Text editors default to a 200px min-width. A width restriction
                            // replaces this only when it is set, meaning not -1, and the column is
                            // edit-exclusive.
                            int edtMinWidth = 200;
                            if (aCellInfo.WidthRestriction != -1 && aCellInfo.EditColExclusive)
                                edtMinWidth = aCellInfo.WidthRestriction;
                            editableControl.Style["min-width"] = edtMinWidth.ToString(CultureInfo.InvariantCulture) + "px";
                            break;
                        case AlfaCore.AlfaDataSetColSubType.Color:
                            ColorPicker clrPicker = new ColorPicker(td.Owner);
                            clrPicker.DsControl = true;
                            clrPicker.ID = aCellInfo.ID;
                            if (aVal.Defined())
                            {
                                // A value that is not a valid HTML color is ignored, and the
                                // picker keeps its default color.
                                try { clrPicker.Color = ColorTranslator.FromHtml(aVal.ToString()); }
                                catch { }
                            }
                            if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.TriggerValueChanged)
                                clrPicker.OnClientValueChanged = valueChangedVal;
                            else if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.SubmitDataSet)
                                clrPicker.OnClientValueChanged = submitVal;

                            if (bSetTabIndex)
                            {
                                clrPicker.TabIndex = tabIndex++;
                                clrPicker.CreateContent(true);
                                tabIndex = clrPicker.TabIndex;
                            }
                            else
                            {
                                clrPicker.TabIndex = -1;
                                clrPicker.CreateContent(true);
                            }
                            editableControl = clrPicker;
                            editableControl.Style["min-width"] = "100px";
                            break;
                    }
                    break;
                case QuanoLix.AlfaValueType.TextFormattedOriginal:
                case QuanoLix.AlfaValueType.StringArray:
                    EditDropdown edd = new EditDropdown(td.Owner);
                    edd.DsControl = true;
                    edd.ID = aCellInfo.ID;
                    edd.Text = aVal.ToString();

                    if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.TriggerValueChanged)
                        edd.OnClientValueChanged = valueChangedVal;
                    else if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.SubmitDataSet)
                        edd.OnClientValueChanged = submitVal;

                    // With the same width restriction, the full text is also shown as a tooltip,
                    // because the field may be narrower than its content.
                    if (aCellInfo.WidthRestriction != -1 && aCellInfo.EditColExclusive)
                        edd.Attributes["title"] = edd.Text;

                    if (bSetTabIndex)
                    {
                        edd.TabIndex = tabIndex++;
                        edd.CreateContent(true);
                        tabIndex = edd.TabIndex;
                    }
                    else
                    {
                        edd.TabIndex = -1;
                        edd.CreateContent(true);
                    }
                    editableControl = edd;
                    int minw = 200;
                    if (aCellInfo.WidthRestriction != -1 && aCellInfo.EditColExclusive)
                        minw = aCellInfo.WidthRestriction;
                    editableControl.Style["min-width"] = minw.ToString(CultureInfo.InvariantCulture) + "px";
                    break;
                case QuanoLix.AlfaValueType.Reference:
                    break;
                default:
                    break;
            }
        }

        // Every editor gets the inplace classes, its column, and the row's rid copied from the row
        // element. That means the row must already carry rid when this is called.
        if (editableControl != null)
        {
            td.Controls.Add(editableControl);
            editableControl.AddClass("ds_inplace_control");
            editableControl.AddClass(FocusMarkerClass);
            editableControl.Attributes["icol"] = aCellInfo.Col.ToString();
            editableControl.Attributes["rid"]  = tr.Attributes["rid"];
            // The first editor created becomes the input focus, both on the server and in the
            // input_focus attribute.
            if (String.IsNullOrEmpty(inpFocus))
            {
                inpFocus = editableControl.ID;
                Attributes["input_focus"] = editableControl.ID;
            }

            if (aVal.Type == QuanoLix.AlfaValueType.Boolean)
            {
                editableControl.AddClass("ds_edt_bool");
            }

            // In Service web-app mode the editor gets a form name built from column and row, for
            // example column 3 and row 7 give "_ipc_3_7".
            if (PO.Application.WebAppMode == AlfaCore.AlfaWebAppMode.Service)
            {
                editableControl.SetName("_ipc_" + aCellInfo.Col.ToString(CultureInfo.InvariantCulture) + "_" + aRowIndex.ToString(CultureInfo.InvariantCulture));
            }
        }

        return td;
    }

    /// <summary>
    /// Builds IDs such as "ds1_Cell_12_3" from the presentation Id "ds1", the row's RowID 12 and
    /// column 3. It uses RowID, not the row's position.
    /// </summary>
    public static string MakeCellId(PrideRen.AlfaPresentationObject aPo, AlfaCore.AlfaDataSetRow aRow, AlfaCore.AlfaDataSetCellInfo aCellInfo)
    {
        return aPo.Id + "_Cell_" + aRow.RowID.ToString() + "_" + aCellInfo.Col.ToString();
    }

    /// <summary>
    /// Returns "&lt;var&gt;.ValueChanged" and "&lt;var&gt;.Submit", where &lt;var&gt; is the
    /// presentation's client variable name.
    /// </summary>
    private static (string valueChangedVal, string submitVal) GetJSHooksNamesForInplaceControls(PrideRen.AlfaPresentationObject presDs)
    {
        string containerId = GetControlJsVarName(presDs);
        string valueChangedHookFunctionName = containerId + ".ValueChanged";
        string submitHookFunctionName = containerId + ".Submit";

        return (valueChangedHookFunctionName, submitHookFunctionName);
    }

    private static EditSearch CreateInplaceEditSearch(IContentProvider anOwner, PrideRen.AlfaPresentationObject presObj, AlfaCore.AlfaDataSetCellInfo aCellInfo, AlfaCore.AlfaValue aVal, int iRowIndex, int aTabIndex = -1)
    {
        (string valueChangedVal, string submitVal) = GetJSHooksNamesForInplaceControls(presObj);

        // A type-ahead field with a selector (the hierarchical popup) hides its dropdown button.
        bool hideDropdownButton = aCellInfo.ChoicePresentationStyle == QuanoLix.InplaceEditChoicePresentationStyle.TypeAheadWithSelector;

        // The positional true passed after the dropdown flag is kept as given.
        var edit = new EditSearch(anOwner, presObj.View.Id, presObj.Control?.Id, hideDropdownButton, true);
        edit.DsControl = true;
        edit.Style["background-color"] = "white";
        edit.ID = aCellInfo.ID;

        var ctrl = presObj.Control;

        if (ctrl != null)
            edit.Attributes["parent_ds_ctrl"] = ctrl.Id;

        // A single ref-image value is used directly. For an array, the first element is shown with
        // its Image cut at the first " (+", and the count of the others is appended. For example,
        // three references give "Alpha (+2)".
        AlfaCore.AlfaRefImageValue riVal = aVal as AlfaCore.AlfaRefImageValue;
        if (riVal != null)
        {
            edit.RefImage = riVal.Datum;
        }
        else if (aVal.Defined() && aVal is AlfaCore.AlfaRefImageArrayValue riArrVal)
        {
            edit.RefImage = riArrVal.Datum[0];

            var str = new QuanoLix.AlfaStrArray(riArrVal.Datum[0].Image, " (+");
            edit.RefImage.Image = str[0];

            if (riArrVal.Datum.Count > 1)
            {
                edit.RefImage.Image += $" (+{(riArrVal.Datum.Count - 1)})";
            }
        }

        if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.TriggerValueChanged)
            edit.ClientSelChangedFuncName = valueChangedVal;
        else if (aCellInfo.ValueChangeBehaviour == AlfaCore.DsInfoBase.ValueChangeAction.SubmitDataSet)
            edit.ClientSelChangedFuncName = submitVal;


        // A tab index of -1, the default, leaves the editor out of the tab order.
        if (aTabIndex != -1)
        {
            edit.TabIndex = aTabIndex;
        }
        else
        {
            edit.TabIndex = -1;
        }
        edit.CreateContent(true);
        edit.Style["min-width"] = "100px";
        // The column and row index are set here because this editor can be created outside
        // CreateEditableCell, which would otherwise add them.
        edit.Attributes["icol"] = aCellInfo.Col.ToString(CultureInfo.InvariantCulture);
        edit.Attributes["rid"] = iRowIndex.ToString(CultureInfo.InvariantCulture);
        return edit;
    }

    /// <summary>
    /// Rebuilds one type-ahead editor for the row and column named in the event. The tabindex
    /// attribute must hold an integer, because int.Parse throws otherwise. The cell ID comes from
    /// MakeCellId, so it matches the ID used when the grid was first rendered.
    /// </summary>
    public static EditSearch CreateInplaceEditSearchFromEvent(IContentProvider anOwner, PrideRen.PresentationEvent ev, PrideRen.AlfaPresentationDataSet presDs)
    {
        int iRowIndex = ev.ActionInfo.Row;
        AlfaCore.AlfaDataSetRow row = presDs.DataSet[iRowIndex];
        int iCol = ev.ActionInfo.Column;
        int tab_index = int.Parse(ev.XmlAttributes["tabindex"]);

        AlfaCore.AlfaDataSetCellInfo cell_info = PrideRen.AlfaPresentationDataSet.GetWebCellInfo(presDs.DataSet.Info, row, presDs.DataSet.GetColInfo(presDs.DataSet.Columns[iCol]));
        cell_info.ID = MakeCellId(presDs, row, cell_info);

        AlfaCore.AlfaValue val = presDs.DataSet.GetValue(iRowIndex, presDs.DataSet.Columns[iCol]);

        EditSearch edit = CreateInplaceEditSearch(anOwner, presDs, cell_info, val, iRowIndex, tab_index);
        return edit;
    }
    /// <summary>
    /// ev.Result must hold the clicked column index, and indexes outside the column range are
    /// ignored. Any exception is caught and dropped, so nothing from a failed sort is queued after
    /// the point of failure.
    /// </summary>
    public void HandleSortEvent(PrideRen.PresentationEvent ev)
    {
        try
        {
            if (Ds == null) return;

            int clickedCol = int.Parse(ev.Result);
            if (clickedCol < 0 || clickedCol >= Ds.Columns.Count)
                return;

            // Sorting starts from the first page with no selected row. The selected row is then
            // restored from the saved selection, and the page moves to show it.
            poDataSet.Pager.CurrentPage = 0;
            poDataSet.SelectedRow = -1;

            Ds.SortByColumn(Ds.Columns[clickedCol]);

            // Row IDs are regenerated after the sort only outside inline edit.
            if (!poDataSet.InlineEdit)
                Ds.GenerateRowID();

            ArrayList selectedRows = poDataSet.GetSelection();

            if (selectedRows.Count > 0)
            {
                poDataSet.SelectedRow = poDataSet.DataSet.Rows.IndexOf(selectedRows[0]);
                poDataSet.SetCurrentPageByRowNuber(poDataSet.SelectedRow);
            }

            poDataSet.SaveRunTimeSettings();

            CreateContent(true);

            // As in PageChanged, the rebuilt control replaces the element's inner HTML. The
            // subclass's follow-up script is queued only when it is not empty.
            ContentObject co = Owner.AddContentObject(ID, this, "", HtmlInsertType.InnerHtml);
            co.HtmlSourceType = HtmlSourceType.InnerHtml;
            co.DisposeRoot = true;

            string script = GetAfterHandleSortEventScript(ev);
            if(!String.IsNullOrEmpty(script)) 
                Owner.AddContentObject(null, null, script);
        }
        catch
        {
        }
    }

}
