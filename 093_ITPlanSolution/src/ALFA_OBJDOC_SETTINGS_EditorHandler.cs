/*
 * Edits the document-publishing settings of one user and user profile for an object profile view,
 * and stores them as XML in an ALFA_OBJDOC_SETTINGS instance. OnEnterView finds or creates that
 * instance, reads its XMLDEF into docInfo and fills the editor controls. OnGetPageFormats and
 * OnGetSettings then supply the page-format list and a tree of profile attributes, menu entries or
 * cockpit controls with Include and Orientation columns. OnExitView reads the controls and the
 * tree back into docInfo, saves the XML only when something changed, and disposes docInfo. The
 * handlers share docInfo, dsSettings and the page-format data sets through fields, so OnEnterView
 * has to run before the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.ObjectPublication;

namespace ITPlanSolution
{
    /// <summary>
    /// The AlfaClass and AlfaMethod attributes tie this class and its public handlers to the view
    /// events named in them. Instance fields carry state from OnEnterView through the data
    /// callbacks to OnExitView.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class ALFA_OBJDOC_SETTINGS_EditorHandler : AlfaExecutable 
    {
        /// <summary>
        /// Instance of the viewed object, loaded from objRef in OnEnterView; in mandate mode its
        /// Mandates decide whether showType becomes MandateProfile.
        /// </summary>
        protected AlfaInstance objInst;
        /// <summary>
        /// Reference of the object whose view is being configured, taken from the view's
        /// BaseReference. FillDataSet loads the instance again through it to get the class and
        /// stereotype name.
        /// </summary>
        protected AlfaReference objRef = AlfaReference.Empty;
        /// <summary>
        /// ALFA_OBJDOC_SETTINGS instance that holds the XML. It is either found by the query in
        /// OnEnterView or newly created there, and OnExitView deletes it when it is still new and
        /// the view closes with a false result. It stays Empty for users who are neither named nor
        /// master users.
        /// </summary>
        protected AlfaReference docRef = AlfaReference.Empty;
        /// <summary>
        /// Current user's reference; both it and the profile reference below are part of the lookup
        /// key, so each user and profile pair gets its own settings record.
        /// </summary>
        protected AlfaReference userRef = AlfaReference.Empty;
        /// <summary>
        /// Reference of the user's current profile, matched with CONTAINS in the lookup and written
        /// to USER_PROFILE on a new record.
        /// </summary>
        protected AlfaReference userProfileRef = AlfaReference.Empty;
        /// <summary>
        /// Class name of the viewed object, written to CLASS and compared by equality in the lookup
        /// query.
        /// </summary>
        protected string className = "";

        /// <summary>
        /// Object view from the profile toolbar. It supplies the object profile name used as a key,
        /// the view mode, the content menu root that FillDataSet walks and, for cockpits, the view
        /// that holds the cockpit control.
        /// </summary>
        private AlfaObjectView objView;
        /// <summary>
        /// Left at its default value unless mandate mode is on and the user's mandate check on
        /// objInst does not give Master rights; in that case it is MandateProfile. FillDataSet
        /// passes it to ProfileGroupDef.GetProperties to choose which properties are listed.
        /// </summary>
        private AlfaShowType showType;
        // profile
        private ObjectProfileDef profileDef;
        private AlfaViewCstm attrCstm;
        /// <summary>
        /// Settings being edited. It is created and possibly read from XMLDEF in OnEnterView, read
        /// by the data callbacks, and serialized and then disposed in OnExitView.
        /// </summary>
        private ObjectPublishInfo docInfo;
        /// <summary>
        /// Tree shown in the settings grid. OnGetSettings builds it on its first call and reuses it
        /// afterwards; OnExitView and the select-all buttons read it. It is null until
        /// OnGetSettings has run.
        /// </summary>
        private AlfaDataSet dsSettings;
        /// <summary>
        /// Page-format list for DOC and PDF documents, with native values A4, A3, Letter and Legal;
        /// built in OnEnterView.
        /// </summary>
        private AlfaDataSet dsDocPageFormats;
        /// <summary>
        /// Page-format list for PPTX documents, built by PowerPointPublisher in OnEnterView;
        /// OnGetPageFormats picks between this list and the one above.
        /// </summary>
        private AlfaDataSet dsPPTPageFormats;

        public ALFA_OBJDOC_SETTINGS_EditorHandler()
        {
        }

        /// <summary>
        /// Loads or creates the settings record and fills every editor control from docInfo. The
        /// lookup runs only for named and master users; for any other user, docInfo keeps the
        /// values of a newly constructed ObjectPublishInfo. Errors are set on the view's ErrorState
        /// and are not thrown.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Both references are read before the lookup because they form two of its four key
                // fields and are also written into a new record.
                userRef = Cntx.ModelSource.User.Reference;
                userProfileRef = Cntx.ModelSource.User.CurrentProfile.Reference;

                objRef = aView.BaseReference;

                className = Cntx.GetClassName(objRef);
                // The activator must be an AlfaProfileToolBar, and the cast throws otherwise. Such
                // a failure, like the explicit throw for a null ObjectView, happens before docInfo
                // exists, so the catch returns without filling any control.
                AlfaProfileToolBar profileToolBar = (AlfaProfileToolBar)aView.Activator;
                if (profileToolBar.ObjectView == null)
                    throw new AlfaSolutionException(SolTr.Translate("Object View is set to null."));
                profileDef = profileToolBar.ProfileDef;
                objView = profileToolBar.ObjectView;
                objInst = Cntx.GetInstance(objRef);
                // showType changes only when mandate mode is active and CheckInstanceMandates
                // returns anything other than Master for the user's mandate mask.
                if (Cntx.RightsManager.MandateMode && Cntx.ModelSource.MandateManager.CheckInstanceMandates(objInst.Mandates, Cntx.ModelSource.User.MandateMask) != AccessRights.Master)
                    showType = AlfaShowType.MandateProfile;

                // docInfo is created before the user-type check, so later steps have values to
                // display even when no record is read.
                docInfo = new ObjectPublishInfo();

                AlfaUser currentUser = Cntx.GetCurrentUser();

                // Only named and master users have a stored record. OnExitView uses the same test
                // to choose between writing XMLDEF and writing to the activator's Globals.
                if(currentUser.Type == UserType.NamedUser || currentUser.Type == UserType.Master)
                {
                    AlfaSql sql = new AlfaSql("ALFA_OBJDOC_SETTINGS", "XMLDEF");
                    // The query matches USER and USER_PROFILE with CONTAINS on the two references,
                    // and matches CLASS and OBJECT_PROFILE by equality with the quoted names. Only
                    // the XMLDEF column is requested.
                    sql.Where = $"(AND USER CONTAINS {userRef.ToSqlString()} USER_PROFILE CONTAINS {userProfileRef.ToSqlString()} CLASS = '{className}' OBJECT_PROFILE = '{objView.ObjectViewDef.Name}')";
                    AlfaDataSet ds = Cntx.GetDataSet(sql);
                    // When nothing matches, a new instance is created and its four key fields are
                    // filled so the same query finds it next time. docInfo keeps its constructed
                    // defaults.
                    if (ds.Count == 0)
                    {
                        AlfaInstance refInst = Cntx.CreateInstance("ALFA_OBJDOC_SETTINGS");
                        docRef = refInst.Reference;
                        Cntx.PutValue(refInst, "CLASS", className);
                        Cntx.PutValue(refInst, "USER", userRef);
                        Cntx.PutValue(refInst, "USER_PROFILE", userProfileRef);
                        Cntx.PutValue(refInst, "OBJECT_PROFILE", objView.ObjectViewDef.Name);
                    }
                    else
                    {
                        // When several records match, only the first is used. It is fetched for
                        // update before it is read, because OnExitView later writes XMLDEF back to
                        // the same reference.
                        docRef = ds[0].Reference;
                        Cntx.GetInstanceForUpdate(docRef);
                        string docStr = Cntx.GetStrValue(docRef, "XMLDEF");
                        // The stored XML is read into the existing docInfo under the root name
                        // "AlfaObjectPublishInfo".
                        XmlSerializableUtils.ReadXml(docInfo, "AlfaObjectPublishInfo", docStr);
                    }
                }




            }
            catch (Exception e)
            {
                // An error is only reported on the view; the controls below are still filled from
                // whatever docInfo holds, unless the failure happened before it was created.
                aView.ErrorState.Set(e);
                if (docInfo == null)
                    return;
            }

            AlfaStrArray values;
            AlfaStrArray alTranslatedValues;
            string sFontType = string.Empty;
            // init gui values:
            SetControlTextValue(aView, "edtDocumentTitle", docInfo.DocumentTitle);
            // Paragraph spacing is shown through float.ToString, and OnExitView parses it back
            // with float.TryParse; both use the current culture.
            SetControlTextValue(aView, "edtParagraphSpacing", docInfo.ParagraphSpacing.ToString());
            // The view two activators up decides the choice list: in cockpit mode only DOC and PDF
            // are offered, otherwise PPTX as well. If a cockpit settings record holds "PPTX", no
            // entry matches it, and SetControlDropDownValue falls back to the first entry, DOC.
            if (((IAlfaView)aView.Activator.Activator).ViewDef.ObjectViewMode == ObjectViewMode.Cockpit)
            {
                values = new AlfaStrArray(
                     "DOC",
                     "PDF"
                    );
                SetControlDropDownValue(aView, "cmbDocumentType", values, docInfo.DocumentType);
            }
            else
            {
                values = new AlfaStrArray(
                     "DOC",
                     "PDF",
                     "PPTX"
                    );
                SetControlDropDownValue(aView, "cmbDocumentType", values, docInfo.DocumentType);
            }
            // + page format depends on selected doc format
            values = new AlfaStrArray(
                 "Portrait",
                 "Landscape"
                );
            // The native values stay "Portrait" and "Landscape" while the captions pass through
            // SolTr.Translate. OnExitView reads the native selection, so the stored orientation
            // does not depend on the display language.
            alTranslatedValues = new AlfaStrArray();
            alTranslatedValues.Add(SolTr.Translate("Portrait"));
            alTranslatedValues.Add(SolTr.Translate("Landscape"));
            SetControlDropDownValue(aView, "cmbPageOrientation", values, alTranslatedValues, docInfo.PageOrientation);
            // create default dataset for page formats:

            CreatePageFormatDataSets();

            // standard text
            InstalledFontCollection fonts = new InstalledFontCollection();
            // The values array is cleared and reused for the font list. Its first native entry,
            // "Use Default", is the exact string OnExitView tests to set the default-font flags.
            values.Clear();
            values.Add("Use Default");
            alTranslatedValues = new AlfaStrArray();
            alTranslatedValues.Add(SolTr.Translate("Use Default"));

            // Each installed font family is added with its name as both the native value and the
            // caption, in the order the collection returns them.
            foreach (FontFamily fontFamily in fonts.Families)
            {
                values.Add(fontFamily.Name);
                alTranslatedValues.Add(fontFamily.Name);
            }
            fonts.Dispose();

            // An empty string is passed when the default flag is set. If that selects no entry, as
            // also happens when a stored font family is no longer installed, the first entry "Use
            // Default" is selected.
            sFontType = string.Empty;
            if (!docInfo.UseDefaultPageViewStandardFont)
                sFontType = docInfo.PageViewStandardFont.FontFamily.Name;

            SetControlDropDownValue(aView, "cmbStandardTextFontType", values, alTranslatedValues, sFontType);

            // page view names
            sFontType = string.Empty;
            if (!docInfo.UseDefaultPageViewNameFont)
                sFontType = docInfo.PageViewNameFont.FontFamily.Name;

            SetControlDropDownValue(aView, "cmbPageViewNamesFontType", values, alTranslatedValues, sFontType);

            // pageview comments
            sFontType = string.Empty;
            if (!docInfo.UseDefaultPageViewCommentFont)
                sFontType = docInfo.PageViewCommentFont.FontFamily.Name;

            SetControlDropDownValue(aView, "cmbPageViewCommentsFontType", values, alTranslatedValues, sFontType);

            // footer
            sFontType = string.Empty;
            if (!docInfo.UseDefaultFooterFont)
                sFontType = docInfo.FooterFont.FontFamily.Name;

            SetControlDropDownValue(aView, "cmbFooterFontType", values, alTranslatedValues, sFontType);

            AlfaControl edtFooterFontSize = (AlfaControl)aView.FindControl("edtFooterFontSize");

            // Sizes are shown as Font.Size. The fonts OnExitView creates use GraphicsUnit.Point,
            // so for those fonts this equals the SizeInPoints that OnExitView falls back to.
            SetControlTextValue(aView, "edtStandardTextFontSize", docInfo.PageViewStandardFont.Size.ToString());
            SetControlTextValue(aView, "edtPageViewNamesFontSize", docInfo.PageViewNameFont.Size.ToString());
            SetControlTextValue(aView, "edtPageViewCommentsFontSize", docInfo.PageViewCommentFont.Size.ToString());
            SetControlTextValue(aView, "edtFooterFontSize", docInfo.FooterFont.Size.ToString());

            // Check boxes receive bool.ToString(), "True" or "False", which OnExitView reads back
            // with Boolean.Parse.
            SetControlCheckValue(aView, "cbxPageViewCommentsInclude", docInfo.IncludeComments);
            SetControlCheckValue(aView, "cbxIncludeFooterCaptions", docInfo.IncludeFooterPropertyCaptions);
            SetControlCheckValue(aView, "cbxFooterTimestamp", docInfo.IncludeFooterTimeStamp);
            SetControlCheckValue(aView, "cbxFooterObjectImageProperty", docInfo.IncludeFooterObjectImgProperty);

            AlfaControl cbxFooterAliasName = (AlfaControl)aView.FindControl("cbxFooterAliasName");

            SetControlCheckValue(aView, "cbxFooterAliasName", docInfo.IncludeFooterAliasName);
            SetControlCheckValue(aView, "cbxFooterUserName", docInfo.IncludeFooterUserName);
        }

        /// <summary>
        /// Writes a control's Data only when the control exists in the view; names that are not
        /// found are skipped without an error, so a view may leave out any of these fields.
        /// </summary>
        private void SetControlTextValue(IAlfaView aView, string aControlName, string aValue)
        {
            AlfaControl pCtrl = (AlfaControl)aView.FindControl(aControlName);

            if (pCtrl != null)
                pCtrl.Data = aValue;
        }

        /// <summary>
        /// Same lookup as SetControlTextValue, storing the flag as "True" or "False".
        /// </summary>
        private void SetControlCheckValue(IAlfaView aView, string aControlName, bool bChecked)
        {
            AlfaControl pCtrl = (AlfaControl)aView.FindControl(aControlName);
            if (pCtrl != null)
                pCtrl.Data = bChecked.ToString();
        }

        /// <summary>
        /// Overload without captions: the native values are shown as they are.
        /// </summary>
        private void SetControlDropDownValue(IAlfaView aView, string aControlName, AlfaStrArray aValueRange, string aValToSelect)
        {
            SetControlDropDownValue(aView, aControlName, aValueRange, null, aValToSelect);
        }

        /// <summary>
        /// Builds a string data set from the native values, applies the captions when they are
        /// given, selects aValToSelect and, if that selected nothing, selects row 0. For example,
        /// values "Use Default" and "Arial" with aValToSelect "Arial" select row 1, while "Tahoma"
        /// when no such entry exists selects row 0.
        /// </summary>
        private void SetControlDropDownValue(IAlfaView aView, string aControlName, AlfaStrArray aValueRange, AlfaStrArray aTrValueRange, string aValToSelect)
        {
            AlfaControl pCtrl = (AlfaControl)aView.FindControl(aControlName);

            if (pCtrl != null)
            {
                AlfaDataSet ds = Cntx.CreateStringDataSet(aValueRange, false, false);
                if (aTrValueRange != null)
                    CommonUtil.TranslateStringDataSet(ds, aTrValueRange);
                ds.Select(aValToSelect, true);

                if (ds.Selection.Count == 0)
                    ds.Select(0, true);

                pCtrl.DataSet = ds;
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnChangeDocumentType(IAlfaView aView, IAlfaControl aBtn)
        {
        }

        /// <summary>
        /// Supplies the page-format drop-down from one of the two shared lists, chosen by the
        /// native selection of cmbDocumentType. If it is called before OnEnterView has built the
        /// lists, dsToUse is null, and the resulting exception goes to the view's ErrorState.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetPageFormats(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet dsToUse;
                if (GetDropDownNativeSelectedValue(aView, "cmbDocumentType") == "PPTX")
                    dsToUse = dsPPTPageFormats;
                else
                    dsToUse = dsDocPageFormats;

                // The lists are fields reused on every call, so the earlier selection is cleared
                // first; without this, a format chosen before switching document types could
                // remain selected as well.
                dsToUse.SelectAll(false);
                // docInfo.PageSize is selected when the list contains it, otherwise row 0. For
                // example, PageSize "Letter" selects Letter in the DOC list, and a PPTX list
                // without a "Letter" entry falls back to its first row.
                dsToUse.Select(docInfo.PageSize, true);

                if (dsToUse.Selection.Count == 0)
                    dsToUse.Select(0, true);

                aCtrl.DataSet = dsToUse;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Supplies the settings tree. The first call builds dsSettings; later calls only change
        /// the Orientation column's visibility and return the same data set, so checks and
        /// orientations edited in the grid survive a change of document type.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetSettings(AlfaPresentationDataSet anObject)
        {
            try
            {
                // bIsPowerPoint is true for every document type except "PPTX", and it is used as
                // the Orientation column's visibility. The column therefore shows for DOC and PDF,
                // hides for PPTX, and also shows when no document type is selected.
                bool bIsPowerPoint = GetDropDownNativeSelectedValue(anObject.View, "cmbDocumentType") != "PPTX"; // If not PP then doc

                if (dsSettings != null)
                {
                    // We just need to update the visibility of the orientation column
                    int col = dsSettings.GetColIndex("Orientation");
                    dsSettings.Info.GetColInfo(col).IsVisible = bIsPowerPoint;
                    anObject.DataSet = dsSettings;
                }
                else
                {
                    // The data set is a tree, so profile groups, workspaces and their children can
                    // hold sub-rows.
                    AlfaDataSet ds = Cntx.CreateDataSet("", "");
                    ds.IsTree = true;

                    // Name holds the row caption, Include the check state, and Orientation the
                    // per-entry orientation that GetCustomOrientation later stores through
                    // docInfo.SetOrientation.
                    ds.AddColumn("Name", AlfaValueType.String);
                    ds.AddColumn("Include", AlfaValueType.Boolean);
                    ds.AddColumn("Orientation", AlfaValueType.String);

                    ds.Info = new AlfaDataSetInfo();
                    ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"));
                    ds.Info.CreateColInfo(SolTr.Translate("Show in Document"), ds.GetColIndex("Include"), 15, false);

                    AlfaDataSetColInfo orientInfo = ds.Info.CreateColInfo(SolTr.Translate("View Orientation"), ds.GetColIndex("Orientation"), 20, false);

                    AlfaDataSet orientationRange = Cntx.CreateDataSet();
                    // The orientation choices start with an empty entry, and row 0 of the range is
                    // selected. Their native values are the strings stored by
                    // docInfo.SetOrientation and read back by GetOrientation.
                    AlfaStrArray values = new AlfaStrArray(
                        "",
                        "Portrait",
                        "Landscape",
                        "Portrait Separate Page",
                        "Landscape Separate Page"
                      );
                    AlfaStrArray alTranslatedValues = new AlfaStrArray();
                    alTranslatedValues.Add(SolTr.Translate(""));
                    alTranslatedValues.Add(SolTr.Translate("Portrait"));
                    alTranslatedValues.Add(SolTr.Translate("Landscape"));
                    alTranslatedValues.Add(SolTr.Translate("Portrait Separate Page"));
                    alTranslatedValues.Add(SolTr.Translate("Landscape Separate Page"));
                    orientationRange = Cntx.CreateStringDataSet(values, false, false);
                    CommonUtil.TranslateStringDataSet(orientationRange, alTranslatedValues);
                    orientationRange.Select(0, true);
                    orientInfo.Range = orientationRange;

                    orientInfo.IsVisible = bIsPowerPoint;

                    // A cockpit view lists its cockpit controls; any other view lists profile
                    // attributes followed by its content-menu entries.
                    if (objView.ObjectViewMode == ObjectViewMode.Cockpit)
                        FillDataSetForCockpit(ds);
                    else
                        FillDataSet(ds);
                    // Runs after the rows exist so that every Name cell, sub-rows included, gets a
                    // translated display value.
                    TranslateMMDataSet(ds, "Name");
                    dsSettings = ds;
                    anObject.DataSet = dsSettings;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Expands all rows, then walks rows by index up to ds.Count and sets each defined cell of
        /// the column to its Datum passed through Tr.TranslateMM. An unknown column name makes it
        /// return without changing anything.
        /// </summary>
        public void TranslateMMDataSet(AlfaDataSet ds, string aColName)
        {
            ds.ExpandAllRows();
            int col = ds.GetColIndex(aColName);
            if (col == -1)
                return;
            for (int r = 0; r<ds.Count; r++)
            {
                AlfaStrValue value = (AlfaStrValue)ds[r][col];
                if (value.Defined())
                    value.TranslatedDatum = Tr.TranslateMM(value.Datum);
            }
        }

        /// <summary>
        /// Lists the visible child controls of the cockpit control in tab order. A FlowPanel gives
        /// one top-level row per control except "&lt;break&gt;" captions, always checked. A
        /// TableLayoutPanel gives a checked group row only for collapsable controls, named from
        /// control.Data. With no cockpit control, or any other panel type, ds stays empty.
        /// </summary>
        private void FillDataSetForCockpit(AlfaDataSet ds)
        {
            AlfaDataSetRowInfo objectGroupInfo = DSStyle.GetObjectGroupInfo(ds);

            AlfaControl cockpitControl = ObjectCockpitPublisher.GetCockpitControl(objView.View);
            if (cockpitControl == null)
                return;
            // Only visible AlfaControl children are kept, sorted by ControlDef.TabIndex so that
            // row order follows tab order.
            List<AlfaControl> controls = new List<AlfaControl>(cockpitControl.Controls.OfType<AlfaControl>().Where(c => c.Visible).OrderBy(c => c.ControlDef.TabIndex));

            int nIncludeColIndex = ds.GetColIndex("Include");
            int nNameColIndex = ds.GetColIndex("Name");
            int nOrientColIndex = ds.GetColIndex("Orientation");

            if(cockpitControl.Type == "FlowPanel")
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaControl control = controls[i];
                    if (!control.Caption.Equals("<break>", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string caption = control.Caption;

                        // An empty caption falls back to the control name, so each row has a
                        // visible label.
                        if (string.IsNullOrEmpty(caption))
                            caption = control.Name;

                        AlfaDataSetRow row = ds.AddEmptyRow();
                        row.Values[nNameColIndex].Set(caption);
                        row.CreateCellInfo(nIncludeColIndex, false);
                        // Non-presentation controls are tagged with the control itself, which
                        // OnExitView turns into a Control-type customization entry.
                        if (control.Type != "Presentation")
                        {
                            row.CreateCellInfo(nOrientColIndex, false);
                            row.Tag = control;
                        }
                        else
                        {
                            string obj = control.Source;
                            // ParseViewLink returns the link type and leaves the rest of the
                            // Source text in obj, which is trimmed and used as the entry name. An
                            // ObjectView link becomes an ObjectView entry, a WorkSpace link
                            // becomes a Report entry, and any other link leaves the tag null.
                            AlfaViewType viewType = AlfaObjectDef.ParseViewLink(ref obj);
                            obj = obj.Trim();

                            row.CreateCellInfo(nOrientColIndex, false);
                            AlfaViewEntry viewEntry = null;

                            switch (viewType)
                            {
                                case AlfaViewType.ObjectView:
                                    viewEntry = new AlfaViewEntry(obj, AlfaViewEntry.Types.ObjectView);
                                    break;
                                case AlfaViewType.WorkSpace:
                                    viewEntry = new AlfaViewEntry(obj, AlfaViewEntry.Types.Report);
                                    break;
                                default:
                                    break;
                            }
                            row.Tag = viewEntry;
                        }

                        // Every FlowPanel row starts checked; stored settings are not consulted
                        // here.
                        row.Values[nIncludeColIndex].Set(true);
                    }
                }
            }
            else if (cockpitControl.Type == "TableLayoutPanel")
            {
                // Holds the column count, three, so that the loop below creates cell info for
                // Name, Include and Orientation.
                int nLastCellInRow = ds.Columns.Count;
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaControl control = controls[i];
                    // Only collapsable controls are listed; all others in a TableLayoutPanel get
                    // no row.
                    if (control.ControlDef.Collapsable)
                    {
                        AlfaDataSetRow row = ds.AddEmptyRow();
                        row.Values[nNameColIndex].Set(control.Data);
                        row.Values[nIncludeColIndex].Set(true);
                        row.RowInfo = objectGroupInfo;
                        row.Tag = control;

                        // Cell info is created for every column, with the flag false only for the
                        // Include column.
                        for (int j = 0; j < nLastCellInRow; j++)
                        {
                            row.CreateCellInfo(j, !(nIncludeColIndex == j));
                        }

                    }
                }
            }
        }

        private AlfaDataSetCellInfo GetCellInfoFromStyle(AlfaControlStyle aStyle)
        {
            AlfaDataSetCellInfo cellInfo = new AlfaDataSetCellInfo();
            cellInfo.BgColor = aStyle.BgColor;
            cellInfo.FgColor = aStyle.Font.Color;

            HorizontalAlignment alignment = HorizontalAlignment.Center;
            if (aStyle.Font.HorAlign == HorAlignment.Left)
                alignment = HorizontalAlignment.Left;
            else if (aStyle.Font.HorAlign == HorAlignment.Right)
                alignment = HorizontalAlignment.Right;

            cellInfo.Alignment = alignment;
            cellInfo.Font = aStyle.Font.CreateFont();

            return cellInfo;
        }

        /// <summary>
        /// Builds the non-cockpit tree in three passes: profile attribute rows first, then one row
        /// per content-menu item through AddEntryIntoDataSet, then stored orientations and group
        /// styling. The Include state of profile rows comes from the ExcludedControls of the
        /// profile customization in docInfo.DocCstm.
        /// </summary>
        private void FillDataSet(AlfaDataSet ds)
        {
            // Column indexes for Orientation and Include, used for every row below.
            int byteNrOrientCol = ds.GetColIndex("Orientation");
            int byteNrIncludeCol = ds.GetColIndex("Include");

            // The document customization read from docInfo. Its profile customization decides
            // which attribute rows start checked, and its entries decide which menu rows do.
            AlfaObjectViewCstm cstm = docInfo.DocCstm;
            AlfaDataSetRowInfo objectGroupInfo = DSStyle.GetObjectGroupInfo(ds);

            AlfaDataSetRow attrRow = null;
            string sClassName = Cntx.GetInstance(objRef).ClassAndStereotypeName;
            // Properties the solution excludes for this class and stereotype are left out of every
            // group and of the single-property entries.
            AlfaStrArray excludedProps = Cntx.ModelSource.Solution.GetClassExcludedProperties(sClassName);
            bool bFound = false;

            if (profileDef != null)
            {
                for (int i = 0; i < profileDef.Entries.Count; i++)
                {

                    var entry = profileDef.Entries[i];
                    if (entry is ProfileGroupDef)
                    {
                        ProfileGroupDef group = (ProfileGroupDef)entry;
                        // The list is walked from the end so that RemoveAt does not shift entries
                        // that have not been checked yet.
                        ArrayList properties = group.GetProperties(showType);
                        for (int j = properties.Count - 1; j >= 0; j--)
                        {
                            ProfilePropertyDef prop = (ProfilePropertyDef)properties[j];
                            if (excludedProps.Contains(prop.PropName) || (attrCstm != null && attrCstm.ExcludedControls.Contains(prop.Name)))
                                properties.RemoveAt(j);
                        }

                        // A group with no properties left adds no row and does not change attrRow.
                        if (properties.Count == 0)
                            continue;

                        AlfaViewEntryCstm viewEntryCstm = cstm.GetProfileCstm();

                        // A non-custom group reuses the current attribute row. For example,
                        // entries PlainA, PlainB, CustomC give one "Attributes" row holding the
                        // properties of A and B, followed by a "C" row. A plain group that follows
                        // a custom one adds its properties under that custom group's row.
                        if (attrRow == null || group.IsCustom)
                        {
                            attrRow = ds.AddEmptyRow();
                            attrRow.Tag = group.Name;
                            if (group.IsCustom)
                            {
                                attrRow.Values[ds.GetColIndex("Name")].Set(group.Caption);
                                attrRow.Tag = group.Name;
                                // The row is checked when the group name is in the profile
                                // customization's ExcludedControls, which is the list OnExitView
                                // fills from checked rows; the check state therefore mirrors that
                                // list.
                                bool bIsIncluded = viewEntryCstm != null && viewEntryCstm.ExcludedControls.Contains(group.Name);
                                attrRow.Values[byteNrIncludeCol].Set(bIsIncluded);
                                if (bIsIncluded)
                                    bFound = true;
                            }
                            else
                            {
                                attrRow.Values[ds.GetColIndex("Name")].Set(SolTr.Translate("Attributes"));
                                // "Attributes" is both the name looked up in ExcludedControls and
                                // the key OnExitView adds for this row.
                                attrRow.Tag = "Attributes";
                                bool bIsIncluded = viewEntryCstm != null && viewEntryCstm.ExcludedControls.Contains("Attributes");
                                attrRow.Values[byteNrIncludeCol].Set(bIsIncluded);
                                if (bIsIncluded)
                                    bFound = true;
                            }
                        }
                        for (int k = 0; k < properties.Count; k++)
                        {
                            ProfilePropertyDef prop = (ProfilePropertyDef)properties[k];
                            AlfaDataSetRow propRow = attrRow.CreateSubRow();
                            propRow.Values[ds.GetColIndex("Name")].Set(prop.Caption);
                            bool bIsIncluded = viewEntryCstm != null && viewEntryCstm.ExcludedControls.Contains(prop.Name);
                            propRow.Values[byteNrIncludeCol].Set(bIsIncluded);
                            if (bIsIncluded)
                                bFound = true;
                            propRow.Tag = prop.Name;
                        }
                    }
                    else
                    {
                        // Entries that are not groups are cast to ProfilePropertyDef and skipped
                        // when excluded. They go under the current attribute row; if none exists
                        // yet, a row with an empty name and no tag is created for them.
                        ProfilePropertyDef prop = (ProfilePropertyDef)profileDef.Entries[i];
                        if (excludedProps.Contains(prop.PropName))
                            continue;
                        if (attrCstm != null && attrCstm.ExcludedControls.Contains(prop.Name))
                            continue;

                        if (attrRow == null)
                        {
                            attrRow = ds.AddEmptyRow();
                            attrRow.Values[ds.GetColIndex("Name")].Set("");
                        }
                        AlfaViewEntryCstm viewEntryCstm = cstm.GetProfileCstm();
                        AlfaDataSetRow propRow = attrRow.CreateSubRow();
                        propRow.CreateCellInfo(byteNrOrientCol, true);
                        propRow.Values[ds.GetColIndex("Name")].Set(prop.Caption);
                        bool bIsIncluded = viewEntryCstm != null && viewEntryCstm.ExcludedControls.Contains(prop.Name);
                        propRow.Values[byteNrIncludeCol].Set(bIsIncluded);
                        if (bIsIncluded)
                            bFound = true;
                        propRow.Tag = prop.Name;
                    }
                }
                if (attrRow != null)
                {
                    string orient = docInfo.GetOrientation("Atributes");
                    ds.PutValue(0, "Orientation", orient);

                    // Overwrites only the last attribute row created, setting it to whether any
                    // profile row anywhere was included. This is skipped if profileDef has no
                    // usable entries, since attrRow is still null.
                    attrRow.Values[byteNrIncludeCol].Set(bFound);
                }
            }

            // adding children:
            AlfaButton aMenuItem = objView.ContentRoot;

            // Every content-menu item of the object view becomes a top-level row, with the object
            // view definition as its parent for the entry lookup and cstm as its customization.
            for (int i = 0; i < aMenuItem.MenuItems.Count; i++)
            {
                AddEntryIntoDataSet(ds, aMenuItem.MenuItems[i], null, objView.ObjectViewDef, cstm);
            }

            // When the first row is a profile row, which is identified by its string tag, it gets
            // its stored orientation, its children get Orientation cell info, and it receives
            // group styling.
            if (ds.Count > 0)
            {
                AlfaDataSetRow attRow = ds[0];
                if (attRow.Tag is string)
                {
                    // more than just title groups, set alignment:
                    attRow.CreateCellInfo(byteNrIncludeCol, true);
                    for (int i = 0; i < attRow.Rows.Count; i++)
                    {
                        attRow.Rows[i].CreateCellInfo(byteNrOrientCol, true);
                    }

                    string tag = (string)attRow.Tag;
                    string lblOrientation = docInfo.GetOrientation(tag);
                    attRow.Values[byteNrOrientCol].Set(lblOrientation);
                    attRow.RowInfo = objectGroupInfo;
                }
            }
            // Offset 1 skips row 0, which was handled above; every other top-level row and every
            // sub-row gets its stored orientation, and rows with children are styled as groups.
            // For rows Attributes, ViewA and WorkspaceB holding Report1, processing starts at
            // ViewA.
            SetCustomOrientationAndStyle(ds.Rows, byteNrIncludeCol, byteNrOrientCol, 1, objectGroupInfo);
        }

        /// <summary>
        ///  Adds a row for the menu entry and returns whether it or one of its children is included
        /// </summary>
        private bool AddEntryIntoDataSet(AlfaDataSet ds, AlfaButton aBtn, AlfaDataSetRow aParentRow, object aParent, AlfaViewSchemeItem aParentCstm)
        {
            // For AlfaViewEntry tags, buttonTag becomes the entry name string, so the workspace
            // recursion never runs for them.
            AlfaViewEntry.Types type = AlfaViewEntry.Types.Workspace;
            // sName is the definition name used to look up entries and customizations, while the
            // row shows the button Caption.
            string sName = "";
            string sTranslatedName = aBtn.Caption;
            object buttonTag = aBtn.Tag;

            // determine type and name:
            if (buttonTag is AlfaWorkSpaceDef)
            {
                type = AlfaViewEntry.Types.Workspace;
                sName = ((AlfaWorkSpaceDef)buttonTag).Name;
            }
            else if (buttonTag is AlfaViewDef)
            {
                type = AlfaViewEntry.Types.ObjectView;
                sName = ((AlfaViewDef)buttonTag).Name;
            }
            else if (buttonTag is AlfaReport)
            {
                type = AlfaViewEntry.Types.Report;
                sName = ((AlfaReport)buttonTag).Name;
            }
            else if (buttonTag is AlfaViewEntry)
            {
                type = ((AlfaViewEntry)buttonTag).Type;
                sName = ((AlfaViewEntry)buttonTag).Name;
                buttonTag = ((AlfaViewEntry)buttonTag).Name;
            }
            else
                return false;

            // Buttons whose tag is none of the four handled types have returned false above,
            // adding no row and counting as not included.
            AlfaViewEntry entry = null;
            AlfaViewEntryCstm entryCstm = null;

            // try to get the group:
            if (aParent is AlfaObjectViewDef)
            {
                // Top-level entries are found by type and name in the object view definition, or
                // created when absent, and their customization is looked up in the object view's
                // customization entries. aParentCstm is cast to AlfaObjectViewCstm here;
                // FillDataSet passes docInfo.DocCstm.
                entry = ((AlfaObjectViewDef)aParent).Entries.Find(type, sName);
                if (entry == null)
                    entry = new AlfaViewEntry(sName, type);
                entryCstm = ((AlfaObjectViewCstm)aParentCstm).Entries.Find(entry);
            }
            else if (aParent is AlfaWorkSpaceDef)
            {
                // For workspace children, the customization comes from the parent's entry
                // customization when one exists; otherwise entryCstm stays null, and the row
                // starts unchecked unless a child is included.
                entry = ((AlfaWorkSpaceDef)aParent).Entries.Find(type, sName);
                if (entry == null)
                    entry = new AlfaViewEntry(sName, type);
                entryCstm = null;
                if (aParentCstm is AlfaViewEntryCstm)
                    entryCstm = ((AlfaViewEntryCstm)aParentCstm).Entries.Find(entry);
            }
            else
                return false;
            AlfaDataSetRow row = null;

            // Top-level entries become root rows, and workspace children become sub-rows of the
            // row passed in.
            if (aParentRow == null)
                row = ds.AddEmptyRow();
            else
                row = aParentRow.CreateSubRow();

            row.Values[ds.GetColIndex("Name")].Set(sTranslatedName);
            // The tag is the AlfaViewEntry, and OnExitView reads its Type and Name to rebuild the
            // customization.
            row.Tag = entry;

            // A row starts checked only when a customization entry exists and is not marked
            // excluded.
            bool bInclude = entryCstm != null && !entryCstm.IsExcluded;

            // Object views that the solution excludes are always unchecked, whatever their
            // customization says.
            if (entry.Type == AlfaViewEntry.Types.ObjectView && Cntx.ModelSource.Solution.IsViewExcluded(entry.Name))
                bInclude = false;

            // Workspaces recurse into their menu items with this row as parent and their own
            // customization as the children's source; one included child marks the workspace
            // included as well.
            if (buttonTag is AlfaWorkSpaceDef)
            {
                AlfaWorkSpaceDef workSpaceDef = (AlfaWorkSpaceDef)buttonTag;

                for (int i = 0; i < aBtn.MenuItems.Count; i++)
                {
                    if (AddEntryIntoDataSet(ds, aBtn.MenuItems[i], row, workSpaceDef, entryCstm))
                        bInclude = true;
                }
            }

            row.Values[ds.GetColIndex("Include")].Set(bInclude);

            return bInclude;
        }

        /// <summary>
        /// Walks rows recursively and stores any Orientation cell that differs from docInfo's
        /// stored value; it returns true when at least one value changed. For example, a stored ""
        /// and a cell holding "Landscape" lead to SetOrientation and a true result.
        /// </summary>
        private bool GetCustomOrientation(AlfaDataSetRowArray aRowArray, int orientColumn)
        {
            bool bChanged = false;
            foreach (AlfaDataSetRow row in aRowArray)
            {
                string sEntryName = "";
                // The key is the button name, entry name or control name according to the tag
                // type, and any other tag is cast to string. This is the same key rule
                // SetCustomOrientationAndStyle uses, so saved values are found again.
                if (row.Tag is AlfaButton)
                    sEntryName = ((AlfaButton)row.Tag).Name;
                else if (row.Tag is AlfaViewEntry)
                    sEntryName = ((AlfaViewEntry)row.Tag).Name;
                else if (row.Tag is AlfaControl)
                    sEntryName = ((AlfaControl)row.Tag).Name;
                else
                    sEntryName = (string)row.Tag;

                string oldOrientation = docInfo.GetOrientation(sEntryName);
                string orientation = row.GetString(orientColumn, false);
                if (oldOrientation != orientation)
                {
                    docInfo.SetOrientation(sEntryName, orientation);
                    bChanged = true;
                }

                // Children are processed after their parent, and a change found in any of them
                // also sets the result.
                if (row.Rows != null)
                    if (GetCustomOrientation(row.Rows, orientColumn))
                        bChanged = true;
            }
            return bChanged;
        }

        /// <summary>
        /// Writes docInfo's stored orientation into each row from iRowOffset onward. Child levels
        /// always start at 0, and a row with children is styled as a group after its children are
        /// filled.
        /// </summary>
        private void SetCustomOrientationAndStyle(AlfaDataSetRowArray aRowArray, int includeColumn, int orientColumn, int iRowOffset, AlfaDataSetRowInfo anObjectGroupInfo)
        {
            for (int i = iRowOffset; i < aRowArray.Count; i++)
            {
                AlfaDataSetRow row = aRowArray[i];
                string sEntryName = "";
                if (row.Tag is AlfaButton)
                    sEntryName = ((AlfaButton)row.Tag).Name;
                else if (row.Tag is AlfaViewEntry)
                    sEntryName = ((AlfaViewEntry)row.Tag).Name;
                else if (row.Tag is AlfaControl)
                    sEntryName = ((AlfaControl)row.Tag).Name;
                else
                    sEntryName = (string)row.Tag;

                string orientation = docInfo.GetOrientation(sEntryName);
                row.Values[orientColumn].Set(orientation);

                // Cell info and group row info are applied only to rows that have children.
                if (row.Rows != null)
                {
                    SetCustomOrientationAndStyle(row.Rows, includeColumn, orientColumn, 0, anObjectGroupInfo);
                    row.CreateCellInfo(includeColumn, true);
                    row.CreateCellInfo(orientColumn, true);
                    row.RowInfo = anObjectGroupInfo;
                }
            }
        }

        /// <summary>
        /// With a false result, a newly created record is deleted and nothing is saved. Otherwise
        /// the customization entries are rebuilt from the tree, every control is read back, and the
        /// XML is written only if something changed. The finally block disposes docInfo on every
        /// path, so no handler in this class may use it after this method.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            Font defaultPageViewFont = null;
            try
            {
                AlfaObjectViewCstm cstm = docInfo.DocCstm;

                // A record created in OnEnterView is removed on cancel so that it does not remain
                // with empty XML.
                if (Cntx.IsInstanceNew(docRef) == true && !bRes)
                    Cntx.DeleteInstance(docRef);

                if (!bRes)
                    return; // Do not set any customization data if view is closing due to cancel

                // Without a built tree the method returns here, so none of the font, title or
                // check-box controls are read either.
                if (dsSettings == null)
                    return;

                ((ArrayList)cstm.Entries).Clear();

                bool bChanged = false;

                AlfaDataSet ds = dsSettings;

                // Orientation changes are collected first; bChanged starts from their result and
                // is only raised further below.
                bChanged = GetCustomOrientation(ds.Rows, ds.GetColIndex("Orientation"));

                for (int row = 0; row < ds.Count; row++)
                {
                    AlfaDataSetRow settingsRow = ds[row];

                    // Each top-level row is dispatched by tag type: strings for profile rows,
                    // AlfaViewEntry for menu entries and cockpit presentation controls, and
                    // AlfaControl for other cockpit controls.
                    if (settingsRow.Level == 0) // only roots:
                    {
                        if (settingsRow.Tag is string)
                        {
                            // Only direct children are checked, so a checked group row with no
                            // checked child stores nothing.
                            if (HasCheckedChildren(settingsRow)) // at least 1 sub-row marked for exclusion make the parent tag/group array
                            {
                                // Each qualifying profile row inserts its own Class-type entry,
                                // named after the object profile, at position 0. The group tag is
                                // added first and then the tags of the checked descendants. For
                                // example, Attributes with Name checked and Owner unchecked gives
                                // ExcludedControls "Attributes" and "Name".
                                AlfaViewEntryCstm profileCstm = new AlfaViewEntryCstm(AlfaViewEntry.Types.Class, objView.ObjectViewDef.Name);
                                ((ArrayList)cstm.Entries).Insert(0, profileCstm);

                                ((AlfaViewCstm)profileCstm).ExcludedControls.Add((string)settingsRow.Tag);
                                AlfaDataSetRowArray childrenRows = new AlfaDataSetRowArray();
                                settingsRow.GetAllChildRows(childrenRows);
                                for (int i = 0; i < childrenRows.Count; i++)
                                {
                                    AlfaDataSetRow childRow = childrenRows[i];
                                    if (childRow == settingsRow) // no need for equal row
                                        continue;

                                    // Outside the orientation comparison, the Changed flag of
                                    // descendant rows is the only way tree edits here raise
                                    // bChanged.
                                    if (childRow.Changed)
                                        bChanged = true;

                                    if (childRow.GetBool(ds.GetColIndex("Include")))
                                        ((AlfaViewCstm)profileCstm).ExcludedControls.Add((string)childRow.Tag);
                                }
                            }
                        }
                        else if (settingsRow.Tag is AlfaViewEntry)
                        {
                            // A checked entry row gets a customization entry of its own type and
                            // name.
                            AlfaViewEntry viewEntry = (AlfaViewEntry)settingsRow.Tag;
                            AlfaViewEntryCstm viewEntryCstm = null;
                            // First check if the parent entry is checked for include:
                            if (settingsRow.GetBool(ds.GetColIndex("Include")))
                            {
                                viewEntryCstm = new AlfaViewEntryCstm(viewEntry.Type, viewEntry.Name);
                                ((ArrayList)cstm.Entries).Add(viewEntryCstm);
                            }

                            // Entry rows without children end here.
                            if (settingsRow.Rows == null || settingsRow.Rows.Count == 0)
                                continue;
                            // Then process any children
                            AlfaDataSetRowArray childrenRows = new AlfaDataSetRowArray();
                            settingsRow.GetAllChildRows(childrenRows);
                            for (int i = 0; i < childrenRows.Count; i++)
                            {
                                AlfaDataSetRow childRow = childrenRows[i];
                                if (childRow == settingsRow) // no need for equal row
                                    continue;

                                if (childRow.Changed)
                                    bChanged = true;

                                // Child tags are cast to AlfaViewEntry; AddEntryIntoDataSet tags
                                // every sub-row it creates with one. Every returned row other than
                                // settingsRow itself is attached directly under the top-level
                                // customization.
                                AlfaViewEntry viewChildEntry = (AlfaViewEntry)childRow.Tag;
                                AlfaViewEntryCstm viewChildEntryCstm = null;

                                if (childRow.GetBool(ds.GetColIndex("Include")))
                                {
                                    // A checked child forces the parent's customization to exist
                                    // even when the parent row is unchecked, so the child always
                                    // has a place to be stored.
                                    if (viewEntryCstm == null)
                                    {
                                        viewEntryCstm = new AlfaViewEntryCstm(viewEntry.Type, viewEntry.Name);
                                        ((ArrayList)cstm.Entries).Add(viewEntryCstm);
                                    }

                                    viewChildEntryCstm = new AlfaViewEntryCstm(viewChildEntry.Type, viewChildEntry.Name);
                                    ((ArrayList)viewEntryCstm.Entries).Add(viewChildEntryCstm);
                                }
                            }
                        }
                        else  if (settingsRow.Tag is AlfaControl)
                        {
                            // Cockpit controls produce a Control-type entry named after the
                            // control, and only when the row is checked.
                            AlfaControl control = (AlfaControl)settingsRow.Tag;
                             AlfaViewEntryCstm viewControlCstm = null;

                            if (settingsRow.GetBool(ds.GetColIndex("Include")))
                            {
                                viewControlCstm = new AlfaViewEntryCstm(AlfaViewEntry.Types.Control, control.Name);
                                ((ArrayList)cstm.Entries).Add(viewControlCstm);
                            }
                        }
                    }
                }


                string sFontType;
                string sFontSize;
                float fFontSize;

                // The scheme's DSFont is the base for every "Use Default" choice; it is disposed
                // in the finally block.
                defaultPageViewFont = Cntx.ModelSource.GuiScheme.DSFont.CreateFont();

                //standard Text font:

                sFontType = GetDropDownNativeSelectedValue(aView, "cmbStandardTextFontType");
                // The size falls back to the font's current size in points when the size control
                // is absent. A present value that float.TryParse rejects throws, the catch reports
                // it on the view, and nothing further is saved.
                sFontSize = GetControlValue(aView, "edtStandardTextFontSize");

                fFontSize = docInfo.PageViewStandardFont.SizeInPoints;

                if (sFontSize != null)
                {
                    bool bTest = float.TryParse(sFontSize, out fFontSize);
                    if (!bTest)
                        throw new AlfaSolutionException(SolTr.Translate("The font size for the standard text must be an integer."));
                }

                // A null font type means the drop-down is absent, and the font is then left as it
                // is.
                if (sFontType != null )
                {
                    // Choosing "Use Default" sets the flag and rebuilds the font in the default
                    // family at the chosen size when family or size differ; the standard-text
                    // default uses the regular style.
                    if (sFontType == "Use Default")
                    {
                        docInfo.UseDefaultPageViewStandardFont = true;
                        if (docInfo.PageViewStandardFont.FontFamily != defaultPageViewFont.FontFamily || docInfo.PageViewStandardFont.Size != fFontSize)
                        {
                            if (docInfo.PageViewStandardFont != null)
                                docInfo.PageViewStandardFont.Dispose();

                            docInfo.PageViewStandardFont = new Font(defaultPageViewFont.FontFamily, fFontSize, GraphicsUnit.Point);
                            bChanged = true;
                        }
                    }
                    else
                    {
                        if (docInfo.PageViewStandardFont.FontFamily.ToString() != sFontType|| docInfo.PageViewStandardFont.Size != fFontSize)
                        {
                            FontStyle fs = FontStyle.Regular;
                            // GetProperFontStyle has to accept the family, and it can change fs
                            // from Regular; a family it rejects stops the save with an error. The
                            // old font is disposed before it is replaced.
                            if (!ObjectPublishInfo.GetProperFontStyle(sFontType, ref fs))
                                throw new AlfaSolutionException(SolTr.Translate("The font '" + sFontType + "' could not be properly loaded.\r\nPlease specify another font for 'Standard Text'."));
                            docInfo.UseDefaultPageViewStandardFont = false;
                            if (docInfo.PageViewStandardFont != null)
                                docInfo.PageViewStandardFont.Dispose();
                            docInfo.PageViewStandardFont = new Font(sFontType, fFontSize, fs, GraphicsUnit.Point);
                            bChanged = true;
                        }
                    }
                }

                // Page View Names font:

                sFontType = GetDropDownNativeSelectedValue(aView, "cmbPageViewNamesFontType");
                sFontSize = GetControlValue(aView, "edtPageViewNamesFontSize");

                fFontSize = docInfo.PageViewNameFont.SizeInPoints;

                if (sFontSize != null)
                {
                    bool bTest = float.TryParse(sFontSize, out fFontSize);
                    if (!bTest)
                        throw new AlfaSolutionException(SolTr.Translate("The font size for the page view names must be an integer."));
                }

                if (sFontType != null)
                {
                    if (sFontType == "Use Default")
                    {
                        docInfo.UseDefaultPageViewNameFont = true;
                        if (docInfo.PageViewNameFont.FontFamily != defaultPageViewFont.FontFamily || docInfo.PageViewNameFont.Size != fFontSize)
                        {
                            if (docInfo.PageViewNameFont != null)
                                docInfo.PageViewNameFont.Dispose();


                            // The default family is used in bold for page view names; comments and
                            // the footer below use italic.
                            docInfo.PageViewNameFont = new Font(defaultPageViewFont.FontFamily, fFontSize, FontStyle.Bold, GraphicsUnit.Point);
                            bChanged = true;
                        }
                    }
                    else
                    {
                        if(docInfo.PageViewNameFont.FontFamily.ToString() != sFontType || docInfo.PageViewNameFont.Size != fFontSize)
                        {
                            FontStyle fs = FontStyle.Regular;
                            if (!ObjectPublishInfo.GetProperFontStyle(sFontType, ref fs))
                                throw new AlfaSolutionException(SolTr.Translate("The font '" + sFontType + "' could not be properly loaded.\r\nPlease specify another font for 'Page View Names'."));

                            if (docInfo.PageViewNameFont != null)
                                docInfo.PageViewNameFont.Dispose();

                            docInfo.PageViewNameFont = new Font(sFontType, fFontSize, fs, GraphicsUnit.Point);
                            docInfo.UseDefaultPageViewNameFont = false;
                            bChanged = true;
                        }
                    }
                }

                //PageViewComments
                sFontType = GetDropDownNativeSelectedValue(aView, "cmbPageViewCommentsFontType");
                sFontSize = GetControlValue(aView, "edtPageViewCommentsFontSize");

                fFontSize = docInfo.PageViewCommentFont.SizeInPoints;

                if (sFontSize != null)
                {
                    bool bTest = float.TryParse(sFontSize, out fFontSize);
                    if (!bTest)
                        throw new AlfaSolutionException(SolTr.Translate("The font size for the page view names must be an integer."));
                }

                if (sFontType != null)
                {
                    if (sFontType == "Use Default")
                    {
                        docInfo.UseDefaultPageViewCommentFont = true;
                        if (docInfo.PageViewCommentFont.FontFamily != defaultPageViewFont.FontFamily || docInfo.PageViewCommentFont.Size != fFontSize)
                        {
                            if (docInfo.PageViewCommentFont != null)
                                docInfo.PageViewCommentFont.Dispose();

                            // The page view comment default is italic in the scheme's font family.
                            docInfo.PageViewCommentFont = new Font(defaultPageViewFont.FontFamily, fFontSize, FontStyle.Italic, GraphicsUnit.Point);
                            bChanged = true;
                        }
                    }
                    else
                    {
                        if (docInfo.PageViewCommentFont.FontFamily.ToString() != sFontType || docInfo.PageViewCommentFont.Size != fFontSize)
                        {
                            FontStyle fs = FontStyle.Regular;
                            if (!ObjectPublishInfo.GetProperFontStyle(sFontType, ref fs))
                                throw new AlfaSolutionException(SolTr.Translate("The font '" + sFontType + "' could not be properly loaded.\r\nPlease specify another font for 'Page View Comments'."));
                            docInfo.UseDefaultPageViewCommentFont = false;
                            if (docInfo.PageViewCommentFont != null)
                                docInfo.PageViewCommentFont.Dispose();
                            docInfo.PageViewCommentFont = new Font(sFontType, fFontSize, fs, GraphicsUnit.Point);
                            bChanged = true;
                        }
                    }
                }

                //doc title:
                string sVal = "";

                // The title is stored when its control exists and its text differs from the
                // current title.
                sVal = GetControlValue(aView, "edtDocumentTitle");
                if (sVal != null)
                {
                    if (sVal != docInfo.DocumentTitle)
                    {
                        docInfo.DocumentTitle = sVal;
                        bChanged = true;
                    }
                }

                //doc type:
                sVal = GetControlValue(aView, "cmbDocumentType");
                // The document type is read with GetControlValue instead of the native selection
                // that the other drop-downs use.
                if (sVal != null)
                {
                    if (sVal != docInfo.DocumentType)
                    {
                        docInfo.DocumentType = sVal;
                        bChanged = true;
                    }
                }

                //page format:
                sVal = GetDropDownNativeSelectedValue(aView, "cmbPageFormat");
                // The page format is stored as its native value, for example "A4", whatever
                // caption is shown.
                if (sVal != null)
                {
                    if (sVal != docInfo.PageSize)
                    {
                        docInfo.PageSize = sVal;
                        bChanged = true;
                    }
                }


                // page orientation:
                sVal = GetDropDownNativeSelectedValue(aView, "cmbPageOrientation");
                if (sVal != null)
                {
                    // The orientation is stored as its native value, "Portrait" or "Landscape".
                    if (sVal != docInfo.PageOrientation )
                    {
                        docInfo.PageOrientation = sVal;
                        bChanged = true;
                    }
                }

                //comments
                bool bVal = false;
                sVal = GetControlValue(aView, "cbxPageViewCommentsInclude");
                if (sVal != null)
                {
                    // Boolean.Parse accepts the "True" and "False" that SetControlCheckValue
                    // writes; any other text throws and ends the save through the catch.
                    bVal = System.Boolean.Parse(sVal);
                    if(bVal != docInfo.IncludeComments)
                    {
                        docInfo.IncludeComments = bVal;
                        bChanged = true;
                    }
                }

                // paragraph spacing
                sVal = GetControlValue(aView, "edtParagraphSpacing");

                if (sVal != null)
                {
                    // Paragraph spacing must parse as a float, so "1.5" is accepted in a culture
                    // that uses a period and text is rejected with an error.
                    float fRes = 0.0f;
                    bVal = float.TryParse(sVal, out fRes);
                    if (!bVal)
                        throw new AlfaSolutionException(SolTr.Translate("The font size for the paragraph spacing must be an integer."));

                    // Exact float comparison; any parsed value that differs from the current one
                    // counts as a change.
                    if (fRes != docInfo.ParagraphSpacing)
                    {
                        docInfo.ParagraphSpacing = fRes;
                        bChanged = true;
                    }
                }

                // footer:

                sFontType = GetDropDownNativeSelectedValue(aView, "cmbFooterFontType");
                sFontSize = GetControlValue(aView, "edtFooterFontSize");

                fFontSize = docInfo.FooterFont.SizeInPoints;

                if (sFontSize != null)
                {
                    bool bTest = float.TryParse(sFontSize, out fFontSize);
                    if (!bTest)
                        throw new AlfaSolutionException(SolTr.Translate("The font size for the footer must be an integer."));
                }

                if (sFontType != null)
                {
                    if (sFontType == "Use Default")
                    {
                        docInfo.UseDefaultFooterFont = true;
                        if (docInfo.FooterFont.FontFamily != defaultPageViewFont.FontFamily || docInfo.FooterFont.Size != fFontSize)
                        {
                            if (docInfo.FooterFont != null)
                                docInfo.FooterFont.Dispose();

                            docInfo.FooterFont = new Font(defaultPageViewFont.FontFamily, fFontSize, FontStyle.Italic, GraphicsUnit.Point);
                            bChanged = true;
                        }
                    }
                    else
                    {
                        if (docInfo.FooterFont.FontFamily.ToString() != sFontType || docInfo.FooterFont.Size != fFontSize)
                        {
                            FontStyle fs = FontStyle.Regular;
                            if (!ObjectPublishInfo.GetProperFontStyle(sFontType, ref fs))
                                throw new AlfaSolutionException(SolTr.Translate("The font '" + sFontType + "' could not be properly loaded.\r\nPlease specify another font for 'Footer Font'."));
                            docInfo.UseDefaultFooterFont = false;
                            if (docInfo.FooterFont != null)
                                docInfo.FooterFont.Dispose();
                            docInfo.FooterFont = new Font(sFontType, fFontSize, fs, GraphicsUnit.Point);
                            bChanged = true;
                        }
                    }
                }
                // The remaining footer check boxes follow the same parse, compare and store
                // pattern.
                sVal = GetControlValue(aView, "cbxIncludeFooterCaptions");
                if (sVal != null)
                {
                    bVal = System.Boolean.Parse(sVal);
                    if (bVal != docInfo.IncludeFooterPropertyCaptions)
                    {
                        docInfo.IncludeFooterPropertyCaptions = bVal;
                        bChanged = true;
                    }
                }

                sVal = GetControlValue(aView, "cbxFooterTimestamp");
                if (sVal != null)
                {
                    bVal = System.Boolean.Parse(sVal);
                    if (bVal != docInfo.IncludeFooterTimeStamp)
                    {
                        docInfo.IncludeFooterTimeStamp = bVal;
                        bChanged = true;
                    }
                }

                sVal = GetControlValue(aView, "cbxFooterObjectImageProperty");
                if (sVal != null)
                {
                    bVal = System.Boolean.Parse(sVal);
                    if (bVal != docInfo.IncludeFooterObjectImgProperty)
                    {
                        docInfo.IncludeFooterObjectImgProperty = bVal;
                        bChanged = true;
                    }
                }

                sVal = GetControlValue(aView, "cbxFooterAliasName");
                if (sVal != null)
                {
                    bVal = System.Boolean.Parse(sVal);
                    if (bVal != docInfo.IncludeFooterAliasName)
                    {
                        docInfo.IncludeFooterAliasName = bVal;
                        bChanged = true;
                    }
                }

                sVal = GetControlValue(aView, "cbxFooterUserName");
                if (sVal != null)
                {
                    bVal = System.Boolean.Parse(sVal);
                    if (bVal != docInfo.IncludeFooterUserName)
                    {
                        docInfo.IncludeFooterUserName = bVal;
                        bChanged = true;
                    }
                }

                // write data if anything changed:
                if (bChanged)
                {
                    // Named and master users get the XML written to XMLDEF of docRef. Other users
                    // get it placed in the activator's Globals under "ALFA_OBJDOC_SETTINGS", and
                    // nothing is written to the model.
                    String strDoc = XmlSerializableUtils.WriteXml(docInfo);
                    AlfaUser currentUser = Cntx.GetCurrentUser();
                    if(currentUser.Type == UserType.NamedUser || currentUser.Type == UserType.Master)
                        Cntx.PutValue(docRef, "XMLDEF", strDoc);
                    else
                        aView.Activator.Globals["ALFA_OBJDOC_SETTINGS"] = strDoc;
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
            finally
            {
                // docInfo is disposed even after a cancel or an error, so its fonts are released
                // on every exit.
                if (docInfo != null)
                    docInfo.Dispose();
                if (defaultPageViewFont != null)
                    defaultPageViewFont.Dispose();
            }
        }

        /// <summary>
        /// Returns the native value of the first selected row. It returns null when the control is
        /// absent, has no data set or has nothing selected, and callers then leave the setting
        /// unchanged.
        /// </summary>
        private string GetDropDownNativeSelectedValue(IAlfaView aView, string aControlName)
        {
            string sName = null;
            AlfaControl pCtrl = (AlfaControl)aView.FindControl(aControlName);

            if (pCtrl != null)
            {
                AlfaDataSet ds = aView.GetControlDataSet(aControlName);
                if (ds != null)
                {
                    for (int i = 0; i < ds.Count; i++)
                    {
                        if (ds[i].IsSelected)
                            return ds[i].ToString(false);
                    }
                }
            }
            return sName;
        }

        /// <summary>
        /// Returns null when the view has no control of that name, and otherwise the view's value
        /// for it with the second argument true.
        /// </summary>
        private string GetControlValue(IAlfaView aView, string aControlName)
        {
            string sValue = null;
            AlfaControl pCtrl = (AlfaControl)aView.FindControl(aControlName);

            if (pCtrl != null)
                sValue = aView.GetControlValue(aControlName, true);
            return sValue;
        }

        /// <summary>
        /// Checks every row at every level of the settings tree; dsSettings must already have been
        /// built by OnGetSettings.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnSelectAll(IAlfaView aView, IAlfaControl aBtn)
        {
            PerformSelectionStateChange(dsSettings.Rows, true);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnUnselectAll(IAlfaView aView, IAlfaControl aBtn)
        {
            PerformSelectionStateChange(dsSettings.Rows, false);
        }

        /// <summary>
        /// Sets Include on each row and then recurses into its children, so the whole tree ends in
        /// one state.
        /// </summary>
        private void PerformSelectionStateChange(AlfaDataSetRowArray aRows, bool bSelectAll)
        {
            int nSelIndex = dsSettings.GetColIndex("Include");
            for (int r = 0; r < aRows.Count; r++)
            {
                AlfaDataSetRow row = aRows[r];

                row[nSelIndex].Set(bSelectAll);
                if (row.Rows != null)
                    PerformSelectionStateChange(row.Rows, bSelectAll);
            }
        }

        /// <summary>
        /// Looks only at direct children and stops at the first checked one. For example, children
        /// false, true, false return true after the second child.
        /// </summary>
        private bool HasCheckedChildren(AlfaDataSetRow aParentRow)
        {
            bool bFound = false;

            if (aParentRow.Rows != null)
            {
                int nSelIndex = dsSettings.GetColIndex("Include");
                for (int i = 0; i < aParentRow.Rows.Count; i++)
                {
                    if (aParentRow.Rows[i].GetBool(nSelIndex))
                    {
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }

        /// <summary>
        /// The DOC and PDF list uses A4, A3, Letter and Legal as native values with captions passed
        /// through SolTr.Translate. Nothing is selected here; OnGetPageFormats selects the stored
        /// format.
        /// </summary>
        private void CreatePageFormatDataSets()
        {
            dsPPTPageFormats = PowerPointPublisher.CreatePPTFormatsDataset(Cntx);
            AlfaStrArray values = new AlfaStrArray(
                "A4",
                "A3",
                "Letter",
                "Legal"
               );
            AlfaStrArray alTranslatedValues = new AlfaStrArray();
            alTranslatedValues.Add(SolTr.Translate("A4"));
            alTranslatedValues.Add(SolTr.Translate("A3"));
            alTranslatedValues.Add(SolTr.Translate("Letter"));
            alTranslatedValues.Add(SolTr.Translate("Legal"));
            dsDocPageFormats = Cntx.CreateStringDataSet(values, false, false);
            CommonUtil.TranslateStringDataSet(dsDocPageFormats, alTranslatedValues);
        }
    }
}
