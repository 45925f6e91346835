/*
 * Builds the grid of logged e-mail messages from the ALFA_EMAIL_BUS table. Both constructors call
 * Init, which fills statesHash with a translated caption for each EMailInfo.States name. OnGetData
 * reads the filters: subject, start and end date, recipient, and the captions ticked in the Status
 * combo. It maps those captions back to state names through statesHash and builds a SQL query. It
 * then copies at most 300 result rows, newest first, under a single group row of a tree dataset,
 * mapping each STATE value back to its caption. When MandatorFieldsHaveValue reports a missing
 * filter, the query is replaced by one that returns no rows.
 */
using System;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;
using System.Runtime.InteropServices;

namespace ITPlanSolution
{
    [AlfaClass ("PresentationObjectHandler")]
    public class ADMIN_MessageLogging : AlfaExecutable
    {
        /// <summary>
        /// Set to true by the parameterless constructor and to the caller's choice by the other
        /// one; AdminMode reads and writes it.
        /// </summary>
        private bool bAdminMode;
        /// <summary>
        /// Overwritten on every OnGetData call with the MessageRecipient reference from the
        /// context.
        /// </summary>
        private AlfaReference selPerson = new AlfaReference();
        /// <summary>
        /// Holds the raw subject filter, which OnGetData then rewrites into a LIKE pattern in
        /// place.
        /// </summary>
        private string selSubject = "";
        /// <summary>
        /// Keys are state names as returned by ToString; values are translated captions. OnGetData
        /// searches it in both directions.
        /// </summary>
        Hashtable statesHash = new Hashtable();


        public ADMIN_MessageLogging()
        {
            bAdminMode = true;
            Init();
        }


        public ADMIN_MessageLogging(bool admin)
        {
            bAdminMode = admin;
            Init();
        }

        /// <summary>
        /// Runs from both constructors, so statesHash is filled before any OnGetData call.
        /// </summary>
        public void Init()
        {
            foreach (AlfaCore.EMailInfo.States state in Enum.GetValues(typeof(AlfaCore.EMailInfo.States)))
            {
                // Turns a name such as ABC_DEF into "abc def", then into "Abc Def" using the
                // current culture's title casing, before translating it.
                string string1 = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(state.ToString().ToLower().Replace("_", " "));
                statesHash[state.ToString()] = Tr.TranslateMM(string1);
            }
        }

        public bool AdminMode
        {
            get
            {
                return this.bAdminMode;
            }
            set
            {
                this.bAdminMode = value;
            }
        }

        /// <summary>
        /// A missing control or a null value gives "". Boolean controls give "Y" or "N"; any other
        /// type gives the view's value, trimmed.
        /// </summary>
        protected string GetControlValue(AlfaView aView, string aCtrlName)
        {
            IAlfaControl aControl = aView.FindControl(aCtrlName);

            if (aControl == null)
            {
                return "";
            }

            string sRet = "";

            switch (aControl.ControlDef.ValueType)
            {
                case AlfaValueType.Boolean:
                    bool bVal = aView.GetCntxBoolValue(aCtrlName);
                    sRet = "N";
                    if (bVal) sRet = "Y";
                    break;
                default:
                    sRet = aView.GetControlValue(aCtrlName, true);
                    break;
            }

            if (sRet == null)
            {
                return "";
            }

            return sRet.Trim();
        }

        // Returns true if all the mandatory filter fields have a non-empty value.
        bool MandatorFieldsHaveValue(AlfaPresentationDataSet anObject)
        {
            // DateTime.MinValue is treated as "no date entered" for both bounds.
            DateTime startDate = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
            DateTime endDate = Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");
            AlfaReference personRef = (AlfaReference)Cntx.GetRefValue(anObject.ContextReference, "MessageRecipient");

            if (startDate == DateTime.MinValue)
            {
                return false;
            }

            if (endDate == DateTime.MinValue)
            {
                return false;
            }

            // The recipient counts as set only when the reference is neither null nor empty.
            if (AlfaReference.IsNullOrEmpty(personRef))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any exception raised while building the query or the grid is caught and stored in
        /// ErrorState as AppError.Error instead of propagating.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
		 public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                string subject = Cntx.GetStrValue(anObject.ContextReference, "Subject", false); ;
                DateTime startDate = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
                DateTime endDate = Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");


                // Collects the ticked states as quoted, comma-separated state names, for example
                // 'A','B'.
                string strStates = "";
                string strSqlStates = "";

                strStates = "";

                // get the Status set on the CheckedComboBoxControl
                PrideRen.AlfaControl aControl = (PrideRen.AlfaControl)anObject.View.FindControl("Status");
                // Only a control of type CheckedComboBox adds a state filter; if it is missing or
                // of another type, no STATE condition is added.
                if ((aControl != null) && ((aControl.Type == "CheckedComboBox")))
                {
                    for (int lIndex = 0; lIndex < aControl.DataSet.Count; lIndex++)
                    {
                        if (aControl.DataSet[lIndex].IsSelected)
                        {
                            if (!string.IsNullOrEmpty(strStates))
                            {
                                strStates = strStates + ",";
                            }

                            // The item text is a translated caption, so a linear scan of
                            // statesHash finds the state name whose caption equals it. If no
                            // caption matches, the text itself is used.
                            string sVal2 = aControl.DataSet[lIndex].ToString(true);
                            IDictionaryEnumerator en = statesHash.GetEnumerator();
                            while (en.MoveNext())
                            {
                                string key3 = (string)en.Key;
                                if ((string)(en.Value) == sVal2)
                                {
                                    sVal2 = key3;
                                    break;
                                }
                            }

                            // Doubling single quotes keeps a quote in the value inside the SQL
                            // string literal.
                            strStates = strStates + "'" + (sVal2 ?? "").Replace("'", "''") + "'";
                        }
                    }
                }

                if (!string.IsNullOrEmpty(strStates))
                {                  
                    // Two ticked states give " ('A','B') ", ready to follow STATE IN.
                    strSqlStates = " (" + strStates + ") ";
                }

                selSubject = subject;
                selPerson = (AlfaReference)this.Cntx.GetRefValue(anObject.ContextReference, "MessageRecipient");
                // Starts as "%". If the recipient reference is set but no instance is found, it
                // stays "%", and the pattern '%;%;%' then matches every row, because the built
                // recipient string always contains four semicolons.
                string eMail = "%";
                if (!AlfaReference.IsNullOrEmpty(selPerson))
                {
                    AlfaInstance person = this.Cntx.ModelSource.GetInstance(selPerson);
                    if (person != null)
                        eMail = this.Cntx.GetStrValue(person.Reference, "EMail");
                }

                AlfaDataSet aDataSet = this.Cntx.CreateDataSet("", "");
                // The tree has one group row whose children are the message rows, with the
                // hierarchy held by row ids at tree level 1.
                aDataSet.IsTree = true;

                aDataSet.AddColumn("ALFA_EMAIL_BUS.FROM_RECIPIENT", AlfaValueType.String, true);
                aDataSet.AddColumn("ALFA_EMAIL_BUS.TO_RECIPIENTS", AlfaValueType.String, true);
                aDataSet.AddColumn("ALFA_EMAIL_BUS.CC_RECIPIENTS", AlfaValueType.String, true);
                aDataSet.AddColumn("ALFA_EMAIL_BUS.BCC_RECIPIENTS", AlfaValueType.String, true);
                aDataSet.AddColumn("ALFA_EMAIL_BUS.SUBJECT", AlfaValueType.String, true);
                aDataSet.AddColumn("ALFA_EMAIL_BUS.OCCURRENCE_TIME", AlfaValueType.DateTime, true);
                aDataSet.AddColumn("ALFA_EMAIL_BUS.COMPLETION_TIME", AlfaValueType.DateTime, true);
                aDataSet.AddColumn("ALFA_EMAIL_BUS.EXECUTION_TIME", AlfaValueType.DateTime, true);
                aDataSet.AddColumn("ALFA_EMAIL_BUS.STATE", AlfaValueType.String, true);
                aDataSet.AddColumn("ALFA_EMAIL_BUS.EXECUTION_MESSAGE", AlfaValueType.String, true);
                // Receives the constant "Target" for every row in SetColumnValue near the end.
                aDataSet.AddColumn("Data Source", AlfaValueType.String, true);
                aDataSet.AddColumn("TreeNode", AlfaValueType.String, true);

                aDataSet.Info = new AlfaDataSetInfo();
                aDataSet.TreeInfoType = DSTreeInfoType.RowId;
                aDataSet.Info.TreeLevel = 1;

                AlfaClass aClass = Cntx.ModelSource.FindClassByName("ALFA_EMAIL_BUS");
                // The tree column gets a translated single space as its header.
                aDataSet.Info.CreateColInfo(SolTr.Translate(" "), aDataSet.GetColIndex      ("TreeNode"));
                aDataSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("FROM_RECIPIENT", true)), aDataSet.GetColIndex("ALFA_EMAIL_BUS.FROM_RECIPIENT"));
                aDataSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("TO_RECIPIENTS", true)), aDataSet.GetColIndex("ALFA_EMAIL_BUS.TO_RECIPIENTS"));
                aDataSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("CC_RECIPIENTS", true)), aDataSet.GetColIndex("ALFA_EMAIL_BUS.CC_RECIPIENTS"));
                aDataSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("BCC_RECIPIENTS", true)), aDataSet.GetColIndex("ALFA_EMAIL_BUS.BCC_RECIPIENTS"));
                aDataSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("SUBJECT", true)), aDataSet.GetColIndex("ALFA_EMAIL_BUS.SUBJECT"));
                // The date columns display with the model culture's full date and time pattern.
                aDataSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("OCCURRENCE_TIME", true)), aDataSet.GetColIndex("ALFA_EMAIL_BUS.OCCURRENCE_TIME")).ValueFormat = this.Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                aDataSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("EXECUTION_TIME", true)), aDataSet.GetColIndex("ALFA_EMAIL_BUS.EXECUTION_TIME")).ValueFormat = this.Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                aDataSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("COMPLETION_TIME", true)), aDataSet.GetColIndex("ALFA_EMAIL_BUS.COMPLETION_TIME")).ValueFormat = this.Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;            
                aDataSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("STATE", true)), aDataSet.GetColIndex("ALFA_EMAIL_BUS.STATE"));
                aDataSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption("EXECUTION_MESSAGE", true)), aDataSet.GetColIndex("ALFA_EMAIL_BUS.EXECUTION_MESSAGE"));
 
                // Style used for the "Records found" group row.
                AlfaDataSetRowInfo objectGroupInfo = DSStyle.GetObjectGroupInfo(aDataSet);

                string sqlString = "";

                // Without both dates and a recipient, a warning is shown and WHERE 1 = 0 returns
                // nothing. The grid then shows only the group row with a count of 0.
                if (!MandatorFieldsHaveValue(anObject))
                {
                    anObject.CaptionBarType = CaptionBarType.Warning;
                    anObject.CaptionBarString = SolTr.Translate("Define the mandatory search filters in order to execute the search.");

                    sqlString += "SELECT * FROM ALFA_EMAIL_BUS ";
                    sqlString += " WHERE 1 = 0";
                }
                else
                {
                    sqlString += "SELECT * FROM ALFA_EMAIL_BUS ";
                    // WHERE 1 = 1 lets every optional filter below be appended with a plain AND.
                    sqlString += " WHERE 1 = 1";

                    // The search manager adds wildcards, quotes are doubled, and user '*' becomes
                    // the SQL '%'. If the result is empty, no SUBJECT condition is added.
                    selSubject = this.Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(this.selSubject);
                    selSubject = selSubject.Replace("'", "''");
                    selSubject = selSubject.Replace("*", "%");
                    if (!string.IsNullOrEmpty(selSubject))
                        sqlString = sqlString + " AND SUBJECT LIKE '" + selSubject + "' ";

                    if (!string.IsNullOrEmpty(strSqlStates))
                        sqlString = sqlString + " AND STATE IN " + strSqlStates;

                    // The Oracle branch concatenates with || and NVL; other drivers use + and
                    // ISNULL. The recipient logic is the same in both branches.
                    if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                    {
                        if (!string.IsNullOrEmpty(eMail))
                        {
                            // Wrapping all recipient lists in ';' matches only whole entries. With
                            // TO "a@x;b@x" and CC and BCC null, the string is ";a@x;b@x;;;". It
                            // matches '%;b@x;%' but not '%;@x;%'.
                            sqlString = sqlString + " AND ';'||NVL(TO_RECIPIENTS,'') ||';'||NVL(CC_RECIPIENTS,'')||';'||NVL(BCC_RECIPIENTS,'')||';' LIKE '%;" + eMail.Replace("'", "''") + ";%' ";
                        }
                        else
                        {
                            // When the person has no e-mail address, rows addressed to the
                            // server's test mail account are shown instead. If that account is
                            // also empty, only rows with no recipients at all are shown.
                            string testMailAccount = Cntx.ModelSource.Alias.ServerOptions.TestMailAccount;
                            if (!string.IsNullOrEmpty(testMailAccount))
                            {
                                sqlString = sqlString + " AND ';'||NVL(TO_RECIPIENTS,'') ||';'||NVL(CC_RECIPIENTS,'')||';'||NVL(BCC_RECIPIENTS,'')||';' LIKE '%;" + testMailAccount.Replace("'", "''") + ";%' ";
                            }
                            else
                            {
                                sqlString += " AND TO_RECIPIENTS IS NULL AND CC_RECIPIENTS IS NULL AND BCC_RECIPIENTS IS NULL ";
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(eMail))
                        {
                            // Same whole-entry match as the Oracle branch, written with SQL Server
                            // style + and ISNULL.
                            sqlString = sqlString + " AND ';'+ISNULL(TO_RECIPIENTS,'') +';'+ISNULL(CC_RECIPIENTS,'')+';'+ISNULL(BCC_RECIPIENTS,'')+';' LIKE '%;" + eMail.Replace("'", "''") + ";%' ";
                        }
                        else
                        {
                            string testMailAccount = Cntx.ModelSource.Alias.ServerOptions.TestMailAccount;
                            if (!string.IsNullOrEmpty(testMailAccount))
                            {
                                sqlString = sqlString + " AND ';'+ISNULL(TO_RECIPIENTS,'') +';'+ISNULL(CC_RECIPIENTS,'')+';'+ISNULL(BCC_RECIPIENTS,'')+';' LIKE '%;" + testMailAccount.Replace("'", "''") + ";%' ";
                            }
                            else
                            {
                                sqlString += " AND TO_RECIPIENTS IS NULL AND CC_RECIPIENTS IS NULL AND BCC_RECIPIENTS IS NULL ";
                            }
                        }
                    }

                    // Both bounds are inclusive on OCCURRENCE_TIME, and AlfaSql.GetDateSql formats
                    // each date literal for the active driver.
                    if (startDate > DateTime.MinValue)
                        sqlString = sqlString + " AND OCCURRENCE_TIME >= " + AlfaSql.GetDateSql(startDate, Cntx.ModelSource.Alias.DatabaseDriver);
                    if (endDate > DateTime.MinValue)
                        sqlString = sqlString + " AND OCCURRENCE_TIME <= " + AlfaSql.GetDateSql(endDate, Cntx.ModelSource.Alias.DatabaseDriver);

                    // Sorting newest first means the 300-row cap below keeps the most recent
                    // messages.
                    sqlString += " ORDER BY OCCURRENCE_TIME DESC ";
                }

                // Fetches every matching row; only the first 300 are copied into the grid.
                AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql(sqlString);
                int nCount = ds.Count;

                // With more than 300 matches, a warning says only the first 300 are shown. The
                // mandatory-filter warning cannot also be active, because that query returns no
                // rows.
                if (nCount > 300)
                {
                    anObject.CaptionBarType = CaptionBarType.Warning;
                    anObject.CaptionBarString = " " + string.Format(SolTr.Translate("The first {0} results are displayed."), 300);
                }

                int max = Math.Min(nCount, 300);

                AlfaDataSetRow recordsRow = aDataSet.AddEmptyRow();
                recordsRow.RowInfo = objectGroupInfo;
                // The count shown is the number of displayed rows. For example, 450 matches
                // produce "Records found: 300" together with the warning.
                string resultsString = SolTr.Translate("Records found:") + " " + max.ToString();
                recordsRow.Values[aDataSet.GetColIndex("TreeNode")].Set(resultsString);
                recordsRow.IsExpanded = true;
                // The group row points at no instance; only its child rows carry references.
                recordsRow.Reference = AlfaReference.Empty;
                recordsRow.IsExpanded = true;

                for (int i = 0; i < max; i++)
                {
                    AlfaDataSetRow row = recordsRow.CreateSubRow();
                    row.IsExpanded = true;

                    // Each child row carries the message instance from the REFSTR column, and its
                    // Tag holds the same reference as a string.
                    row.Reference = ds.GetReference(i, "REFSTR");
                    row.Tag = ds.GetReference(i, "REFSTR").ToString();

                    string sSubject = ds.GetString(i, "SUBJECT");
                    row.Values[aDataSet.GetColIndex("ALFA_EMAIL_BUS.SUBJECT")].Set(sSubject);

                    row.Values[aDataSet.GetColIndex("ALFA_EMAIL_BUS.FROM_RECIPIENT")].Set(ds.GetString(i, "FROM_RECIPIENT"));
                    row.Values[aDataSet.GetColIndex("ALFA_EMAIL_BUS.TO_RECIPIENTS")].Set(ds.GetString(i, "TO_RECIPIENTS"));
                    row.Values[aDataSet.GetColIndex("ALFA_EMAIL_BUS.CC_RECIPIENTS")].Set(ds.GetString(i, "CC_RECIPIENTS"));
                    row.Values[aDataSet.GetColIndex("ALFA_EMAIL_BUS.BCC_RECIPIENTS")].Set(ds.GetString(i, "BCC_RECIPIENTS"));

                    row.Values[aDataSet.GetColIndex("ALFA_EMAIL_BUS.OCCURRENCE_TIME")].Set(ds.GetDate(i, "OCCURRENCE_TIME"));
                    row.Values[aDataSet.GetColIndex("ALFA_EMAIL_BUS.COMPLETION_TIME")].Set(ds.GetDate(i, "COMPLETION_TIME"));
                    row.Values[aDataSet.GetColIndex("ALFA_EMAIL_BUS.EXECUTION_TIME")].Set(ds.GetDate(i, "EXECUTION_TIME"));

                    row.Values[aDataSet.GetColIndex("ALFA_EMAIL_BUS.EXECUTION_MESSAGE")].Set(ds.GetString(i, "EXECUTION_MESSAGE"));
                    // A STATE value found in statesHash is shown as its translated caption; any
                    // other value is shown as stored.
                    string sVal = ds.GetString(i, "STATE");
                    if (statesHash[sVal] != null)
                    {
                        sVal = statesHash[sVal] as string;
                    }
                    row.Values[aDataSet.GetColIndex("ALFA_EMAIL_BUS.STATE")].Set(sVal);

                }

                // Runs after all rows exist, so every row gets "Target"; the tree column and
                // expansion are set last.
                aDataSet.SetColumnValue("Data Source", "Target");
                aDataSet.SetTreeColumns("TreeNode");
                aDataSet.ExpandAllRows();

                ((PageableDataSetBasedPO)anObject).DataSet = aDataSet;

            }
            catch(Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }

        }

        /// <summary>
        /// Prefers the instance class caption and falls back to the class name. It returns "" when
        /// no instance is found for the reference.
        /// </summary>
        private string GetInstanceClassName(AlfaReference aRef, IAlfaContext cntx)
        {
            AlfaInstance inst = cntx.GetInstance(aRef);
            string result = "";
            if (inst != null)
            {
                result = inst.Class.Name;
                if (!string.IsNullOrEmpty(inst.Class.Caption))
                {
                    result = inst.Class.Caption;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the "Name" property and, if that is empty, "NAME". It returns "" when no instance
        /// is found.
        /// </summary>
        private string GetInstanceName(AlfaReference aRef, IAlfaContext cntx)
        {
            AlfaInstance inst = cntx.GetInstance(aRef);
            string result = "";
            if (inst != null)
            {
                result = cntx.GetStrValue(inst, "Name");
                if (string.IsNullOrEmpty(result))
                {
                    result = cntx.GetStrValue(inst, "NAME");
                }
            }
            return result;
        }

    }
}
