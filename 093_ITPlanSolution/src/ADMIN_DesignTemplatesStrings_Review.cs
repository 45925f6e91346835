/*
 * Serves a review list of design-template strings read from the ALFA_DESIGNTEMPLATE_ORIGINALS
 * table, and lets reviewers mark strings as reviewed or copy one string's values onto others.
 * OnGetData reads the column definition through ReadDefinition, turns the filter values on the
 * context reference into one SQL query, and copies at most 300 result rows into a new dataset that
 * it hands to the presentation object. OnExecuteAction handles the MarkAsReviewed, Copy and Paste
 * actions. Copy stores a reference in copyFromRef, and Paste reads it later. Paste also fails
 * while lastDS is null, so data must have been loaded once and Copy must run before Paste can do
 * anything.
 */
using System;
using System.Data;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    /* Create new PO-HandlerClass */
    [AlfaClass("PresentationObjectHandler")]
    public class ADMIN_DesignTemplatesStrings_Review : AlfaSolutionPresentationObject
    {
        /// <summary>
        /// Reference stored by the Copy action and read by a later Paste action; it stays set on
        /// this handler instance until another Copy replaces it.
        /// </summary>
        AlfaReference copyFromRef = null;
        /// <summary>
        /// Admin flag set by the constructors and the AdminMode property; the default constructor
        /// turns it on.
        /// </summary>
        bool bAdminMode = false;
        /// <summary>
        /// Dataset built by the most recent successful OnGetData; Paste returns false while this is
        /// still null.
        /// </summary>
        AlfaDataSet lastDS = null;

        /// <summary>
        /// Default constructor: admin mode on and clipboard use off.
        /// </summary>
        public ADMIN_DesignTemplatesStrings_Review()
        {
            bAdminMode = true;
            bAllowClipboard = false;
            Init();
        }

        /// <summary>
        /// Same as the default constructor, except the caller chooses the admin flag.
        /// </summary>
        public ADMIN_DesignTemplatesStrings_Review(bool admin)
        {
            bAdminMode = admin;
            bAllowClipboard = false;
            Init();
        }

        public bool AdminMode
        {
            get { return bAdminMode; }
            set { bAdminMode = value; }
        }

        public void Init()
        {

        }

        /// <summary>
        /// Builds the cached definition vx from the presentation object's XML and then applies the
        /// user or view-scheme configuration to it. It rebuilds only when vx is null or the config
        /// instance reports a change; otherwise the cached definition is reused.
        /// </summary>
        protected override void ReadDefinition(AlfaPresentationDataSet anObject)
        {
            bool bUpdate = false;
            if (anObjConfInst != null)
            {
                // The flag is read and then reset to false at once, so one configuration change
                // causes exactly one rebuild.
                bUpdate = Cntx.GetBoolValue(anObjConfInst, "CONFIGCHANGED");
                anObjConfInst.PutValue("CONFIGCHANGED", false);
            }
            if (vx == null || bUpdate)
            {
                vx = new ObjectDataSetDef(Cntx);
                vx.IgnoreRefProperties = false;
                string s1 = Cntx.ModelSource.ViewManager.GetPresentationObjectXmlDef(anObject.ObjectDef);
                vx.ReadXml(s1);
                try
                {
                    // The model alias decides whether the configuration comes from the user or
                    // from the view scheme; the view scheme can depend on the view's local
                    // solution, if any.
                    if (Cntx.ModelSource.Alias.UserPOConfiguration)
                    {
                        // If either configuration read throws, the exception is swallowed, and vx
                        // keeps the definition read from the XML alone, because the assignment
                        // never completes.
                        vx = cnfgMan.ReadUserConfiguration(vx, anObject.Name);
                    }
                    else
                    {
                        vx = cnfgMan.ReadViewSchemeConfiguration(vx, anObject.Name, anObject.View?.LocalSolution);
                    }
                }
                catch
                {
                }
            }

            // A non-empty comment in the definition becomes the caption; OnGetData later replaces
            // the caption with the result count when it reaches that step.
            if (vx.Comment != "")
            {
                anObject.CaptionBarString = vx.Comment;
            }
        }

        /// <summary>
        /// Collects the filters from the context reference, builds the SQL, and fills a fixed set
        /// of output columns. Only the columns named in the definition get column infos. Any
        /// exception in the whole process is stored in the object's error state instead of being
        /// thrown.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                /* We are creating a dataset thus we have to unset the ignore ref properties for the HandleRef calls (HandleRef->HandleProperty->IsRefProperty) */
                anObject.Globals["IgnoreRefProperties"] = "false";

                // Column list taken from the definition; if reading the definition fails, the
                // catch below uses a built-in list instead.
                string PROPERTIES = "";
                try
                {
                    ReadDefinition(anObject);
                    PROPERTIES = vx.GetDataSetColumns();
                }
                catch (Exception)
                {
                    /* set a default list of columns for info tool etc. */
                    if (string.IsNullOrEmpty(PROPERTIES))
                    {
                        PROPERTIES = "ClassName,CS_FILENAME,REQUIRES_DISCUSSION,Original,FieldName,MemberName,CREATE_DATE,UPDATE_DATE,REVIEWER,COMMENTS";
                    }
                }

                // Filter values kept on the context reference; an unset date comes back as
                // DateTime.MinValue, and the SQL steps below skip such dates.
                AlfaReference ReviewerRef = Cntx.GetRefValue(anObject.ContextReference, "Reviewer");
                bool bShowReviewed = Cntx.GetBoolValue(anObject.ContextReference, "ShowReviewed");
                bool bShowEmptyOriginals = Cntx.GetBoolValue(anObject.ContextReference, "ShowEmptyOriginals");
                DateTime startDateTime = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
                DateTime endDateTime = Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");

                DateTime updateStartDateTime = Cntx.GetDateTimeValue(anObject.ContextReference, "UpdateStartDate");
                DateTime updateEndDateTime = Cntx.GetDateTimeValue(anObject.ContextReference, "UpdateEndDate");

                // Free-text filters are turned into LIKE patterns through the search manager's
                // auto-wildcard helper before they are escaped for SQL.
                string fieldDisplayName = Cntx.GetStrValue(anObject.ContextReference, "FieldDisplayName");
                if (!string.IsNullOrEmpty(fieldDisplayName))
                {
                    fieldDisplayName = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(fieldDisplayName);
                }

                string originalStr = Cntx.GetStrValue(anObject.ContextReference, "Original");
                if (!string.IsNullOrEmpty(originalStr))
                {
                    originalStr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(originalStr);
                }

                string classNameStr = Cntx.GetStrValue(anObject.ContextReference, "ClassNameString");
                if (!string.IsNullOrEmpty(classNameStr))
                {
                    classNameStr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(classNameStr);
                }

                // Comma-separated class names become an IN list; more than 1000 names are rejected
                // with a translated error, which ends up in the error state.
                string classNames = Cntx.GetStrValue(anObject.ContextReference, "ClassName");
                string classList = "";
                if (!string.IsNullOrEmpty(classNames))
                {
                    AlfaStrArray cnArr = new AlfaStrArray(classNames, ",");
                    if (cnArr.Count > 1000)
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Do not select more than {0} '{1}' elements."), 1000, SolTr.Translate("Class Name")));
                    }
                    // The whole string goes through GetSqlString first, and then each comma
                    // becomes quote-comma-quote; for example "A,B" becomes "IN ('A','B') ".
                    classList = "IN ('" + AlfaSql.GetSqlString(classNames).Replace(",", "','") + "') ";
                }

                // Member names become an IN list the same way, but with no limit on their count.
                string memberList = Cntx.GetStrValue(anObject.ContextReference, "MemberName");
                string memberNames = "";
                if (!string.IsNullOrEmpty(memberList))
                {
                    memberNames = "IN ('" + AlfaSql.GetSqlString(memberList).Replace(",", "','") + "') ";
                }

                string fieldNameStr = Cntx.GetStrValue(anObject.ContextReference, "FieldName");
                if (!string.IsNullOrEmpty(fieldNameStr))
                {
                    fieldNameStr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(fieldNameStr);
                }

                // The output dataset always has these 13 columns, whatever the definition says;
                // the loop below only decides which of them get column infos, and EndsWithBlanks
                // gets none there.
                AlfaDataSet outDS = Cntx.CreateDataSet("", "");
                outDS.IsTree = false;
                outDS.AddColumn("Original", AlfaValueType.Text, true);
                outDS.AddColumn("Length", AlfaValueType.Integer, true);
                outDS.AddColumn("EndsWithBlanks", AlfaValueType.Boolean, true);
                outDS.AddColumn("ClassName", AlfaValueType.String, true);
                outDS.AddColumn("CS_FILENAME", AlfaValueType.String, true);
                outDS.AddColumn("FieldName", AlfaValueType.String, true);
                outDS.AddColumn("FieldDisplayName", AlfaValueType.String, true);
                outDS.AddColumn("MemberName", AlfaValueType.String, true);
                outDS.AddColumn("CREATE_DATE", AlfaValueType.DateTime, true);
                outDS.AddColumn("REVIEWER", AlfaValueType.String, true);
                outDS.AddColumn("COMMENTS", AlfaValueType.Text, true);
                outDS.AddColumn("UPDATE_DATE", AlfaValueType.DateTime, true);
                outDS.AddColumn("REQUIRES_DISCUSSION", AlfaValueType.Boolean, true);

                outDS.Info = new AlfaDataSetInfo();
                // The number of fixed columns comes from the definition when there is one, and is
                // 0 otherwise.
                if (vx != null)
                {
                    outDS.Info.FixedColCount = vx.NumberOfFixedColumns;
                }
                else
                {
                    outDS.Info.FixedColCount = 0;
                }

                // The table's class is used only to look up the translated property captions for
                // the column headers.
                AlfaClass AlfaMenuClass = Cntx.ModelSource.FindClassByTechName("ALFA_DESIGNTEMPLATE_ORIGINALS");
                outDS.Info.MaxColWidth = 80;

                // Column infos are created in the order of the property list, so the list also
                // sets the display order.
                AlfaStrArray PropArr = new AlfaStrArray(PROPERTIES, ",");

                /* Prepare all columns */
                for (int icol = 0; icol < PropArr.Count; icol++)
                {
                    string propName = PropArr[icol];

                    // The entry "Original" adds three column infos in a row: Field Display Name,
                    // Original and Length. For example, "ClassName,Original" gives ClassName,
                    // Field Display Name, Original, Length. FieldDisplayName has no entry of its
                    // own.
                    if (propName == "Original")
                    {
                        DsInfoBase colInfoDisplayName = outDS.Info.CreateColInfo(SolTr.Translate("Field Display Name"), outDS.GetColIndex("FieldDisplayName"), 50);
                        outDS.Info.CreateColInfo(Tr.TranslateMM(AlfaMenuClass.GetPropertyCaption("Original", true)), outDS.GetColIndex("Original"), 50);
                        outDS.Info.CreateColInfo(SolTr.Translate("Length"), outDS.GetColIndex("Length"));
                    }
                    if (propName == "ClassName" || propName == "CS_FILENAME" || propName == "FieldName" || propName == "MemberName")
                    {
                        outDS.Info.CreateColInfo(Tr.TranslateMM(AlfaMenuClass.GetPropertyCaption(propName, true)), outDS.GetColIndex(propName), 50);
                    }
                    if (propName == "CREATE_DATE")
                    {
                        // Both date columns are shown in the full date-time pattern of the model's
                        // current culture.
                        DsInfoBase colInfo = outDS.Info.CreateColInfo(Tr.TranslateMM(AlfaMenuClass.GetPropertyCaption(propName, true)), outDS.GetColIndex("CREATE_DATE"));
                        colInfo.ValueFormat = Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                    }
                    if (propName == "UPDATE_DATE")
                    {
                        DsInfoBase colInfo = outDS.Info.CreateColInfo(Tr.TranslateMM(AlfaMenuClass.GetPropertyCaption(propName, true)), outDS.GetColIndex("UPDATE_DATE"));
                        colInfo.ValueFormat = Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                    }
                    if (propName == "REVIEWER")
                    {
                        outDS.Info.CreateColInfo(Tr.TranslateMM(AlfaMenuClass.GetPropertyCaption(propName, true)), outDS.GetColIndex(propName));
                    }
                    if (propName == "COMMENTS")
                    {
                        outDS.Info.CreateColInfo(Tr.TranslateMM(AlfaMenuClass.GetPropertyCaption(propName, true)), outDS.GetColIndex(propName));
                    }
                    if (propName == "REQUIRES_DISCUSSION")
                    {
                        outDS.Info.CreateColInfo(Tr.TranslateMM(AlfaMenuClass.GetPropertyCaption(propName, true)), outDS.GetColIndex(propName));
                    }
                }

                /* Fetch all data from the database */
                string strSQL = "SELECT S.*, B.ORIGINAL AS FIELDDISPLAYNAME ";
                // The table is joined to itself: B is the row with MEMBERNAME 'DisplayName' for
                // the same class and field, and supplies FIELDDISPLAYNAME. Because this is an
                // inner join, strings whose field has no such row are left out of the result.
                strSQL += " FROM ALFA_DESIGNTEMPLATE_ORIGINALS S ";
                strSQL += ", ALFA_DESIGNTEMPLATE_ORIGINALS B ";
                strSQL += " WHERE S.FIELDNAME = B.FIELDNAME AND S.CLASSNAME = B.CLASSNAME \r\n";
                strSQL += " AND B.MEMBERNAME = 'DisplayName' \r\n";

                /* filter strings */
                if (!string.IsNullOrEmpty(fieldDisplayName))
                {
                    // Escaping happens after the wildcard step, so the wildcard characters end up
                    // in the LIKE pattern.
                    fieldDisplayName = AlfaSql.GetSqlString(fieldDisplayName);
                    strSQL += " AND B.ORIGINAL LIKE '" + fieldDisplayName + "' \r\n";
                }
                if (!string.IsNullOrEmpty(originalStr))
                {
                    originalStr = AlfaSql.GetSqlString(originalStr);
                    strSQL += " AND S.ORIGINAL LIKE '" + originalStr + "' \r\n";
                }
                if (!string.IsNullOrEmpty(classNameStr))
                {
                    classNameStr = AlfaSql.GetSqlString(classNameStr);
                    strSQL += " AND S.CLASSNAME LIKE '" + classNameStr + "' \r\n";
                }
                if (!string.IsNullOrEmpty(classList))
                {
                    strSQL += " AND S.CLASSNAME " + classList + " \r\n";
                }
                if (!string.IsNullOrEmpty(memberNames))
                {
                    strSQL += " AND S.MEMBERNAME " + memberNames + " \r\n";
                }
                if (!string.IsNullOrEmpty(fieldNameStr))
                {
                    fieldNameStr = AlfaSql.GetSqlString(fieldNameStr);
                    strSQL += " AND S.FIELDNAME LIKE '" + fieldNameStr + "' \r\n";
                }

                /* filter active items */
                strSQL += " AND ( S.OBSOLETE IS NULL OR S.OBSOLETE = 0 ) \r\n";

                /* filter reviewed info */
                if (bShowEmptyOriginals)
                {
                    // When this option is set, only strings whose ORIGINAL is null are listed.
                    strSQL += " AND S.ORIGINAL IS NULL \r\n";
                }
                if (!AlfaReference.IsNullOrEmpty(ReviewerRef))
                {
                    // The reviewer filter compares S.REVIEWER with the reference's string form.
                    strSQL += " AND ( S.REVIEWER = '" + ReviewerRef.ToString() + "' )\r\n";
                }
                if (!bShowReviewed)
                {
                    // Unless reviewed strings are wanted, only rows with no UPDATE_DATE are kept;
                    // MarkAsReviewed and Paste both set UPDATE_DATE, so the rows they touch drop
                    // out after the refresh.
                    strSQL += " AND ( S.UPDATE_DATE IS NULL )\r\n";
                }
                // Both date ranges are inclusive at each end, and either end can be left open by
                // leaving it unset (MinValue).
                if (endDateTime != DateTime.MinValue)
                {
                    strSQL += " AND S.CREATE_DATE <= " + AlfaSql.GetDateTimeSql(endDateTime, Cntx.ModelSource.DatabaseDriver);
                }
                if (startDateTime != DateTime.MinValue)
                {
                    strSQL += " AND S.CREATE_DATE >= " + AlfaSql.GetDateTimeSql(startDateTime, Cntx.ModelSource.DatabaseDriver);
                }

                if (updateEndDateTime != DateTime.MinValue)
                {
                    strSQL += " AND S.UPDATE_DATE <= " + AlfaSql.GetDateTimeSql(updateEndDateTime, Cntx.ModelSource.DatabaseDriver);
                }
                if (updateStartDateTime != DateTime.MinValue)
                {
                    strSQL += " AND S.UPDATE_DATE >= " + AlfaSql.GetDateTimeSql(updateStartDateTime, Cntx.ModelSource.DatabaseDriver);
                }
                // Sorted by class, then display name, field, text and identifier path, so all
                // strings of one field appear together.
                strSQL += " ORDER BY S.CLASSNAME, FIELDDISPLAYNAME, S.FIELDNAME, S.ORIGINAL, S.IDENTIFIERPATH  ";

                // The query may return more rows than are shown: at most 300 are copied. For
                // example, 450 matches give a warning caption that reports 450 in total and 300
                // shown.
                AlfaDataSet myDS = Cntx.ModelSource.GetDataSetSql(strSQL);
                int rowCount = myDS.Count;
                int maxCount = rowCount;
                if (rowCount > 300)
                {
                    maxCount = 300;
                }
                if (rowCount > 300)
                {
                    anObject.CaptionBarType = CaptionBarType.Warning;
                    anObject.CaptionBarString = string.Format(SolTr.Translate("Total results {0}"), rowCount) + " " + string.Format(SolTr.Translate("The first {0} results are displayed."), 300);

                }
                else
                {
                    anObject.CaptionBarType = CaptionBarType.Info;
                    anObject.CaptionBarString = string.Format(SolTr.Translate("Total results {0}"), rowCount);
                }

                // Each displayed row carries the record's reference from REFSTR, and its string
                // form is kept in Tag.
                for (int ir = 0; ir < maxCount; ir++)
                {
                    AlfaDataSetRow outRow = outDS.AddEmptyRow();
                    outRow.IsExpanded = true;
                    outRow.Reference = myDS.GetReference(ir, "REFSTR");
                    outRow.Tag = myDS.GetReference(ir, "REFSTR").ToString();

                    string originalValue = myDS.GetString(ir, "ORIGINAL");
                    outRow.Values[outDS.GetColIndex("Original")].Set(originalValue);

                    // Length counts every character, trailing blanks included; "Save  " gives 6.
                    int totLen = originalValue.Length;
                    outRow.Values[outDS.GetColIndex("Length")].Set(totLen);

                    string str = myDS.GetString(ir, "CLASSNAME");
                    outRow.Values[outDS.GetColIndex("ClassName")].Set(str);

                    str = myDS.GetString(ir, "CS_FILENAME");
                    if (!string.IsNullOrEmpty(str))
                    {
                        outRow.Values[outDS.GetColIndex("CS_FILENAME")].Set(str);
                    }

                    str = myDS.GetString(ir, "FIELDNAME");
                    outRow.Values[outDS.GetColIndex("FieldName")].Set(str);

                    str = myDS.GetString(ir, "MEMBERNAME");
                    outRow.Values[outDS.GetColIndex("MemberName")].Set(str);

                    str = myDS.GetString(ir, "FIELDDISPLAYNAME");
                    outRow.Values[outDS.GetColIndex("FieldDisplayName")].Set(str);

                    /* ends with blanks */
                    bool bEndsWithBlanks = false;
                    // TrimEnd removes trailing white space, so any difference means the text ends
                    // in blanks; "Save " gives true and "Save" gives false.
                    if (originalValue.TrimEnd() != originalValue)
                    {
                        bEndsWithBlanks = true;
                    }
                    outRow.Values[outDS.GetColIndex("EndsWithBlanks")].Set(bEndsWithBlanks);

                    // Dates equal to MinValue are left unset, so missing dates show as empty
                    // cells.
                    DateTime dt = myDS.GetDate(ir, "CREATE_DATE");
                    if (dt != DateTime.MinValue)
                    {
                        outRow.Values[outDS.GetColIndex("CREATE_DATE")].Set(dt);
                    }
                    dt = myDS.GetDate(ir, "UPDATE_DATE");
                    if (dt != DateTime.MinValue)
                    {
                        outRow.Values[outDS.GetColIndex("UPDATE_DATE")].Set(dt);
                    }

                    bool bReqDisc = myDS.GetBool(ir, "REQUIRES_DISCUSSION");
                    outRow.Values[outDS.GetColIndex("REQUIRES_DISCUSSION")].Set(bReqDisc);
                    // Comments are read from the A_COMMENTS result column and are written only
                    // when they are not empty.
                    str = myDS.GetString(ir, "A_COMMENTS");
                    if (!string.IsNullOrEmpty(str))
                    {
                        outRow.Values[outDS.GetColIndex("COMMENTS")].Set(str);
                    }

                    // The stored reviewer reference is resolved to a user name; if no user is
                    // found, the cell stays empty.
                    AlfaReference ReviewerRef2 = myDS.GetReference(ir, "REVIEWER");
                    if (!AlfaReference.IsNullOrEmpty(ReviewerRef2))
                    {
                        AlfaUser usr = Cntx.ModelSource.UserManager.ReadUser(ReviewerRef2);
                        if (usr != null)
                        {
                            outRow.Values[outDS.GetColIndex("REVIEWER")].Set(usr.Name);
                        }
                    }

                }

                /* Save Final dataset to the PO */
                ((PageableDataSetBasedPO)anObject).DataSet = outDS;
                // Kept for Paste, which refuses to run until a dataset has been loaded.
                lastDS = outDS;

            }
            catch (System.Exception x)
            {
                // Errors are reported through the object's error state, and the previous dataset
                // is left in place.
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }

        //---------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            /* Endure that all default actions are executed */
            base.OnExecuteAction(anObject, anInfo);

            // The base handler runs first, so the default actions also run for names this switch
            // does not handle.
            switch (anInfo.Name)
            {
                /* Mark as reviewed clicked */
                case "MarkAsReviewed":
                    {
                        // Every selected instance is stamped with the current time and the current
                        // user as reviewer. An empty selection changes nothing but still shows the
                        // success message.
                        AlfaRefArray arr = anObject.GetSelection();
                        if (arr != null && arr.Count > 0)
                        {
                            for (int ir = 0; ir < arr.Count; ir++)
                            {
                                AlfaInstance inst = Cntx.ModelSource.GetInstanceForUpdate(arr[ir]);
                                inst.PutValue("UPDATE_DATE", DateTime.Now);
                                inst.PutValue("REVIEWER", Cntx.ModelSource.User.Reference);
                            }
                        }

                        anInfo.NextOperation = ButtonOperation.Refresh;
                        anInfo.Message = SolTr.Translate("The selected strings have been marked as reviewed.");
                    }
                    break;

                /* Copy an instance to use as master- has to be a DESIGNTEMPLATE_ORIGINALS instance */
                case "Copy":
                    // Only the reference is stored here, with no class check; Paste checks that
                    // the reference belongs to the ALFA_DESIGNTEMPLATE_ORIGINALS class.
                    copyFromRef = anInfo.Reference;

                    string msg = SolTr.Translate("Selected instance has been copied.");
                    anInfo.Message = msg;
                    anInfo.NextOperation = ButtonOperation.Refresh;
                    break;

                /* Copy from master and paste to selected */
                case "Paste":
                    AlfaRefArray selected = anObject.GetSelection();

                    string pasteMsg = "";
                    // The || short-circuits, so Paste is not called when nothing was copied; a
                    // false result from Paste gives the same not-found message.
                    if (AlfaReference.IsNullOrEmpty(copyFromRef) || !Paste(anInfo, selected))
                    {
                        pasteMsg = SolTr.Translate("The Design Template instance to copy from has not been found.");
                    }
                    else
                    {
                        pasteMsg = SolTr.Translate("The selected strings have updated.");
                    }
                    anInfo.Message = pasteMsg;
                    anInfo.NextOperation = ButtonOperation.Refresh;
                    break;
            }
        }

        /// <summary>
        /// Copy instance with string to selected string instances
        /// Update original value, comments, review status and date
        /// </summary>
        /// <param name="selected">selected instances</param>
        private bool Paste(AlfaActionInfo anInfo, AlfaRefArray selected)
        {
            // Returns true only when at least one selected instance other than the source was
            // given the source's values.
            bool copied = false;
            // No dataset has been loaded yet, so nothing is pasted.
            if (lastDS == null)
            {
                return copied;
            }
            // The source instance is read before the class check; the check below compares only
            // the class id of copyFromRef.
            AlfaInstance copiedInst = Cntx.ModelSource.GetInstance(copyFromRef);
            // A copied reference of any other class makes the paste fail.
            int classId = Cntx.GetClassId("ALFA_DESIGNTEMPLATE_ORIGINALS");
            if (copyFromRef.ClassId != classId)
            {
                return copied;
            }
            try
            {
                /* Load selected instances */
                AlfaInstArray updateArr = new AlfaInstArray();
                // Each selected reference is processed on its own, and selections that cannot be
                // used are skipped rather than failing the whole paste.
                for (int i = 0; i < selected.Count; i++)
                {
                    AlfaReference pasteToRef = selected[i];

                    /* Skip the instance copied from */
                    if (pasteToRef == copyFromRef)
                    {
                        // The source itself may be part of the selection; it is not overwritten
                        // with its own values.
                        continue;
                    }

                    /* Paste to selected instances */
                    AlfaInstance pasteInst = Cntx.GetInstanceForUpdate(pasteToRef);
                    // Targets that cannot be loaded for update, or whose class differs from the
                    // source's, are skipped.
                    if (pasteInst == null || pasteInst.ClassId != copiedInst.ClassId)
                    {
                        continue;
                    }

                    // The target's current text is kept in LASTORIGINAL, or that field is cleared,
                    // so LASTORIGINAL always holds the value from just before this paste.
                    AlfaValue original = pasteInst.GetValue("Original");
                    if (original != null && original.Defined())
                    {
                        pasteInst.PutValue("LASTORIGINAL", original);
                    }
                    else
                    {
                        pasteInst.ClearValue("LASTORIGINAL");
                    }
                    
                    // Original, COMMENTS and REQUIRES_DISCUSSION are each copied when the source
                    // has a defined value and cleared otherwise, so the target ends up matching
                    // the source in all three.
                    AlfaValue copiedOriginalValue = copiedInst.GetValue("Original");
                    if (copiedOriginalValue != null && copiedOriginalValue.Defined())
                    {
                        pasteInst.PutValue("Original", copiedOriginalValue);
                    }
                    else
                    {
                        pasteInst.ClearValue("Original");
                    }

                    /* copy comments and req discussion as well */
                    copiedOriginalValue = copiedInst.GetValue("COMMENTS");
                    if (copiedOriginalValue != null && copiedOriginalValue.Defined())
                    {
                        pasteInst.PutValue("COMMENTS", copiedOriginalValue);
                    }
                    else
                    {
                        pasteInst.ClearValue("COMMENTS");
                    }

                    copiedOriginalValue = copiedInst.GetValue("REQUIRES_DISCUSSION");
                    if (copiedOriginalValue != null && copiedOriginalValue.Defined())
                    {
                        pasteInst.PutValue("REQUIRES_DISCUSSION", copiedOriginalValue);
                    }
                    else
                    {
                        pasteInst.ClearValue("REQUIRES_DISCUSSION");
                    }

                    // The target is stamped like MarkAsReviewed does, so pasted strings count as
                    // reviewed.
                    pasteInst.PutValue("UPDATE_DATE", DateTime.Now);
                    pasteInst.PutValue("REVIEWER", Cntx.ModelSource.User.Reference);

                    updateArr.Add(pasteInst);
                }
                // For example, a selection that holds only the source, or only instances of
                // another class, leaves this array empty and gives false.
                if (updateArr.Count > 0)
                {
                    /* All instances updated */
                    copied = true;
                }
            }
            catch (Exception x)
            {
                // An exception is only logged as a debug message, and the paste reports false.
                LogHelper.WriteDebug(LogSubjects.Settings, x.Message);
                copied = false;
            }

            return copied;
        }
    }
}
