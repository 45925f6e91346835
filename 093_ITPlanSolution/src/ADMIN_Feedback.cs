/*
 * Builds the feedback list that a presentation view shows, reading records from
 * ALFA_FEEDBACK_INFO. OnGetData reads the filter attributes of the view's context object and turns
 * them into SQL conditions. It then runs one query, drops rows by date and by business function in
 * memory, and copies up to 300 rows into a new dataset. That dataset's columns depend on admin
 * mode and on the last selected feedback type. InitTypes must run first: it caches the display
 * captions of the three feedback types, which are used to map the user's selections back to type
 * names and to build the caption bar text. The finished dataset is kept in lastDataset and handed
 * back unchanged on later calls unless the view's Tag is "B" or tmpClass is still null.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace ITPlanSolution
{
    /// <summary>
    /// The purpose of this excecutable is to load the list of feedback entries
    /// for admins. The classname is prefixed with "ADMIN" to avoid clash with 
    /// front-end objects.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ADMIN_Feedback : AlfaExecutable
    {
        /// <summary>
        /// Set once the fixed user in userRef has been resolved, so that user is chosen only on the
        /// first full data load.
        /// </summary>
        bool bInit;

        /// <summary>
        /// Copy of the dataset from the last full load, returned as is when the view does not ask
        /// for a rebuild.
        /// </summary>
        AlfaDataSet lastDataset;
        /// <summary>
        /// User whose feedback is shown when not in admin mode; fixed on the first full load and
        /// kept afterwards.
        /// </summary>
        AlfaReference userRef = AlfaReference.Empty;
        bool bAdminMode;
        /// <summary>
        /// Overwritten from the context "User" attribute on every load; outside admin mode it is
        /// then replaced by userRef before the SQL user filter uses it.
        /// </summary>
        AlfaReference selUser = AlfaReference.Empty;
        /// <summary>
        /// Reused as a scratch list for four attribute lists in turn (types, user profiles,
        /// ratings, view types), so after OnGetData it holds the view type list.
        /// </summary>
        AlfaStrArray selTypes = new AlfaStrArray();

        DateTime selStartDate;
        DateTime selEndDate;

        AlfaRefArray aRefs = new();

        /// <summary>
        /// Display captions of the three feedback types; they start empty and InitTypes fills them
        /// with the enum names, then with translated captions where available.
        /// </summary>
        string optionContact = "";
        string optionSpecific = "";
        string optionFAQVote = "";

        /// <summary>
        /// Maps each feedback type name to its display caption; used to caption the result by the
        /// last selected type.
        /// </summary>
        Dictionary<string, string> typesDic = new();
        /// <summary>
        /// Set only after InitTypes completes without an exception, so a failed load is retried on
        /// the next call.
        /// </summary>
        bool bTypesLoaded;


        /// <summary>
        /// Looked up once; while it is null, OnGetData treats the call as a first load and rebuilds
        /// the data whatever the view tag says.
        /// </summary>
        AlfaClass tmpClass;

        /// <summary>
        /// Default construction enables admin mode, which adds the user column and lets the user
        /// filter be left open.
        /// </summary>
        public ADMIN_Feedback() : base()
        {
            bAdminMode = true;
            Init();
        }

        /// <summary>
        /// Lets the caller choose admin mode; when false, the list is restricted to the resolved
        /// user.
        /// </summary>
        public ADMIN_Feedback(bool admin) : base()
        {
            bAdminMode = admin;
            Init();
        }

        /// <summary>
        /// Read by OnGetData on every load, so a change takes effect on the next rebuild. It does
        /// not reset userRef, which stays as first resolved.
        /// </summary>
        public bool AdminMode
        {
            get
            {
                return bAdminMode;
            }
            set
            {
                bAdminMode = value;
            }
        }

        public void Init()
        {
        }

        /// <summary>
        /// Loads the feedback type captions once. Enum names are the defaults, contact and specific
        /// captions come from the first feedback bot service's page titles, and the FAQ vote
        /// caption comes from the "Feedback_Type" enum item with native value
        /// "FeedbackVoteFAQItem".
        /// </summary>
        public void InitTypes()
        {
            if (bTypesLoaded)
            {
                return;
            }

            // Enum names are set first so each option still has a usable value when a later lookup
            // finds nothing or throws.
            optionFAQVote = FeedbackItemBase.AlfaFeedbackType.FAQVote.ToString();
            optionContact = FeedbackItemBase.AlfaFeedbackType.Contact.ToString();
            optionSpecific = FeedbackItemBase.AlfaFeedbackType.Specific.ToString();

            try
            {
                AlfaFeedbackBotConfig cfg = new AlfaFeedbackBotConfig(Cntx.ModelSource);
                cfg.Init();

                string s = "";

                // Only the first configured service supplies captions; an empty translated title
                // leaves the enum name in place.
                if (cfg.Services != null && cfg.Services.Count > 0)
                {
                    s = Tr.TranslateMM(cfg.Services[0].ContactUsPage.Title);
                    if (!string.IsNullOrEmpty(s))
                    {
                        optionContact = s;
                    }
                    s = Tr.TranslateMM(cfg.Services[0].SpecificFeedbackPage.Title);
                    if (!string.IsNullOrEmpty(s))
                    {
                        optionSpecific = s;
                    }
                }

                // The translated enum value is preferred. An empty translation falls back to the
                // native value, and only a non-empty result replaces the default.
                AlfaEnum en = Cntx.ModelSource.EnumManager.FindEnum("Feedback_Type");
                if (en != null)
                {
                    AlfaEnumItem end = en.Items.FindByNative("FeedbackVoteFAQItem");
                    if (end != null)
                    {
                        s = end.NativeValue;
                        string ss = end.TranslatedValue;
                        if(string.IsNullOrEmpty(ss))
                        {
                            ss = s;
                        }
                        if (!string.IsNullOrEmpty(ss))
                        {
                            optionFAQVote = ss;
                        }
                    }
                }

                // Dictionary.Add throws on a duplicate key, so clearing first keeps a repeated
                // load from failing.
                typesDic.Clear();
                typesDic.Add(FeedbackItemBase.AlfaFeedbackType.Specific.ToString(), optionSpecific);
                typesDic.Add(FeedbackItemBase.AlfaFeedbackType.FAQVote.ToString(), optionFAQVote);
                typesDic.Add(FeedbackItemBase.AlfaFeedbackType.Contact.ToString(), optionContact);

                // Reached only when everything above succeeded. An exception leaves the flag
                // false, while captions already assigned before it stay in the option fields.
                bTypesLoaded = true;
            }
            catch(Exception ex)
            {
                // Failures are logged and swallowed, so OnGetData still runs with whatever
                // captions were set.
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message);
            }
        }

        /// <summary>
        /// Fills the view's dataset: returns the cached result unless a rebuild is requested,
        /// validates that feedback types are selected, builds and runs the filtered query, then
        /// shapes and caps the rows. Errors are stored on the presentation object rather than
        /// thrown.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Marks a call made while tmpClass was still unset; such a call rebuilds even
                // without the "B" tag.
                bool bFake = false;
                if (tmpClass == null)
                {
                    tmpClass = this.Cntx.ModelSource.FindClassByName("CntxDummy");
                    bFake = true;
                }

                InitTypes();

                // A rebuild happens only when the view Tag is the string "B" or on a bFake call;
                // otherwise the cached dataset from the last rebuild is returned (null before any
                // rebuild).
                if(anObject.View.Tag as string != "B" && !bFake)
                {
                    anObject.DataSet = lastDataset;
                    return;
                }
                // Clearing the tag makes the next refresh reuse lastDataset unless "B" is set
                // again. This holds even if validation below returns early.
                anObject.View.Tag = "";

                AlfaReference refUser = this.Cntx.GetRefValue(anObject.ContextReference, "User");
                this.selUser = refUser;

                string sTypes = selTypes.ToString();
                string sUser = selUser.ToString();

                DateTime _selStartDate = selStartDate;
                DateTime _selEndDate = selEndDate;
                aRefs = this.Cntx.GetRefArrayValue(anObject.ContextReference, "DataSet");

                // On the first full load the fixed user is the base object when it is a Person,
                // otherwise the current user.
                if (!bInit)
                {

                    if (this.Cntx.IsA(anObject.BaseReference, "Person"))
                    {
                        userRef = anObject.BaseReference;
                    }
                    else
                    {
                        userRef = this.Cntx.GetCurrentUser().Reference;
                    }

                    bInit = true;
                }

                // When not in admin mode the selection is forced to the fixed user. The user filter
                // further down then restricts the rows to that user.
                if (!bAdminMode)
                {
                    string sUserRef = userRef.ToString();
                    selUser = userRef;
                }

                // Both dates are applied in memory after the query. A start date of
                // DateTime.MinValue keeps every row, and an end date of DateTime.MinValue means no
                // upper bound.
                DateTime startDate = this.Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
                DateTime stopDate = this.Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");

                // At least one item must be selected in the cbxFeedbackType control. Otherwise a
                // message goes to the caption bar and the method returns without assigning a
                // dataset.
                AlfaControl ctrlTypes = anObject.View.FindControlByName("cbxFeedbackType");
                if (ctrlTypes == null || ctrlTypes.DataSet.SelectedIndexes.Count == 0)
                {
                    anObject.CaptionBarString = SolTr.Translate("Feedback Type is mandatory");
                    return;
                }

                // The selected types arrive as text; an empty value stops the load with a message
                // and no dataset is assigned.
                string strTypes = this.Cntx.GetStrValue(anObject.ContextReference, "Types");
                if (string.IsNullOrEmpty(strTypes))
                {
                    anObject.CaptionBarString = SolTr.Translate("The Feedback Type attribute is mandatory.");
                    return;
                }


                // Lists are split on CRLF when the text contains one, otherwise on commas; the
                // same rule is used for every list attribute below.
                if (strTypes.Contains("\r\n"))
                {
                    selTypes = new AlfaStrArray(strTypes, "\r\n");
                }
                else
                {
                    selTypes = new AlfaStrArray(strTypes, ",");
                }
 
                // Builds an SQL IN list of type names. For example, the selected captions for
                // Specific and Contact give "('Specific','Contact')" and leave strLastType as
                // "Contact", the last item, which decides the column layout.
                string strSQLTypes = "";
                string strLastType = "";
                if (selTypes.Count > 0)
                {
                    strSQLTypes = "(";
                    for (int n = 0; n < selTypes.Count; n++)
                    {
                        if (n > 0)
                        {
                            strSQLTypes += ",";
                        }

                        string type = selTypes[n];
                        // Captions are mapped back to enum names by exact comparison; text
                        // matching no caption is passed to SQL as it is.
                        if(type == optionSpecific)
                        {
                            type = FeedbackItemBase.AlfaFeedbackType.Specific.ToString();
                        }
                        else if (type == optionFAQVote)
                        {
                            type = FeedbackItemBase.AlfaFeedbackType.FAQVote.ToString();
                        }
                        else if (type == optionContact)
                        {
                            type = FeedbackItemBase.AlfaFeedbackType.Contact.ToString();
                        }

                        strSQLTypes = strSQLTypes + "'" + AlfaSql.GetSqlString(type) + "'";
                        strLastType = type;
                    }
                    strSQLTypes += ")";
                }

                // The view name filter becomes a search pattern and later matches the part of
                // CURRENTVIEW after the colon.
                string viewName = this.Cntx.GetStrValue(anObject.ContextReference, "ViewName");
                viewName = this.Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(viewName);
    
                // Both variables read the "FunctionName" attribute. functionCaption becomes the
                // match pattern, while functionName only decides whether the function filter is
                // applied after the query.
                string functionName = this.Cntx.GetStrValue(anObject.ContextReference, "FunctionName");
                string functionCaption = this.Cntx.GetStrValue(anObject.ContextReference, "FunctionName");

                AlfaStrArray aFuncNames = new AlfaStrArray();
                string sSQlHelper = "";
                // Oracle needs FROM DUAL for a SELECT without a table, so the LIKE test queries
                // below run on that driver too.
                if (this.Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    sSQlHelper = " FROM DUAL ";
                }
                // Each business function is kept when its translated name or caption matches the
                // pattern. The database evaluates the LIKE, so its wildcard rules apply, and each
                // function can cost up to two queries.
                if (!string.IsNullOrEmpty(functionCaption))
                {
                    foreach (AlfaBFunction bfun in Cntx.ModelSource.ViewManager.BusinessFunctions)
                    {
                        // Functions already collected are skipped, so a name appears at most once
                        // in aFuncNames.
                        if (!aFuncNames.Contains(bfun.Name))
                        {
                            string sName = Tr.TranslateMM(bfun.Name);
                            string sCaption = Tr.TranslateMM(bfun.Caption);
                            functionCaption = this.Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(functionCaption);
                            string sSql = " SELECT 1 " + sSQlHelper + " WHERE '" + AlfaSql.GetSqlString(sName) + "' LIKE '" + AlfaSql.GetSqlString(functionCaption) + "' ";
                            if (this.Cntx.ModelSource.GetDataSetSql(sSql).Count > 0)
                            {
                                aFuncNames.Add(bfun.Name);
                                continue;
                            }
                            sSql = " SELECT 1 " + sSQlHelper + " WHERE '" + AlfaSql.GetSqlString(sCaption) + "' LIKE '" + AlfaSql.GetSqlString(functionCaption) + "' ";
                            if (this.Cntx.ModelSource.GetDataSetSql(sSql).Count > 0)
                            {
                                aFuncNames.Add(bfun.Name);
                                continue;
                            }
                        }
                    }
                }

                // The base object name and the base object reference each add a LIKE on BASEREF,
                // so when both are given a row must match both patterns.
                string baseObjectName = this.Cntx.GetStrValue(anObject.ContextReference, "BaseObject");
                baseObjectName = this.Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(baseObjectName);

                string baseObject = this.Cntx.GetStrValue(anObject.ContextReference, "BaseObjectRef");
                baseObject = this.Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(baseObject);

                // Raw "User" attribute text, used below for an exact match on A_USER in addition
                // to the selUser filter.
                string userContext = this.Cntx.GetStrValue(anObject.ContextReference, "User");

                // User profiles become a quoted IN list, for example "Admin,Guest" gives
                // "('Admin','Guest')".
                strTypes = this.Cntx.GetStrValue(anObject.ContextReference, "UserProfile");
                if (strTypes.Contains("\r\n"))
                {
                    selTypes = new AlfaStrArray(strTypes, "\r\n");
                }
                else
                {
                    selTypes = new AlfaStrArray(strTypes, ",");
                }

                string strContexts = "";
                if (selTypes.Count > 0)
                {
                    strContexts = "(";
                    for (int n = 0; n < selTypes.Count; n++)
                    {
                        if (n > 0)
                        {
                            strContexts += ",";
                        }
                        string viewContext = selTypes[n];
                        strContexts = strContexts + "'" + AlfaSql.GetSqlString(viewContext) + "'";
                    }
                    strContexts += ")";
                }

                // Ratings become a numeric IN list: each item is trimmed and parsed, and any
                // non-number becomes NULL. For example, "3, x" gives "(3,NULL)", and the NULL
                // entry matches no row.
                strTypes = this.Cntx.GetStrValue(anObject.ContextReference, "Rating");
                if (strTypes.Contains("\r\n"))
                {
                    selTypes = new AlfaStrArray(strTypes, "\r\n");
                }
                else
                {
                    selTypes = new AlfaStrArray(strTypes, ",");
                }

                string strRating = "";
                if (selTypes.Count > 0)
                {
                    strRating = "(";
                    for (int n = 0; n < selTypes.Count; n++)
                    {
                        if (n > 0)
                        {
                            strRating += ",";
                        }
                        string viewContext = selTypes[n];
                        strRating = strRating + (int.TryParse(viewContext?.Trim(), out int iRating) ? iRating.ToString() : "NULL");
                    }
                    strRating += ")";
                }

                // View types become a comma-joined list of internal prefixes without quotes; it is
                // split on commas again when the SQL is built.
                strTypes = this.Cntx.GetStrValue(anObject.ContextReference, "ViewType");
                if (strTypes.Contains("\r\n"))
                {
                    selTypes = new AlfaStrArray(strTypes, "\r\n");
                }
                else
                {
                    selTypes = new AlfaStrArray(strTypes, ",");
                }

                string strViewTypes = "";
                if (selTypes.Count > 0)
                {
                    for (int n = 0; n < selTypes.Count; n++)
                    {
                        if (n > 0)
                        {
                            strViewTypes += ",";
                        }
                        string viewContext = selTypes[n];

                        // Both sides go through translation, so a caption in the current language
                        // maps to its internal prefix; other text passes through unchanged.
                        if (Tr.TranslateMM(viewContext) == Tr.TranslateMM("Graphic View"))
                        {
                            viewContext = "GraphicView";
                        }else if (Tr.TranslateMM(viewContext) == Tr.TranslateMM("Object View"))
                        {
                            viewContext = "ObjectView";
                        }
                        else if (Tr.TranslateMM(viewContext) == Tr.TranslateMM("Object Cockpit"))
                        {
                            viewContext = "ObjectCockpit";
                        }
                        strViewTypes += viewContext;
                    }
                }

                #region Create DataSet
                // Columns depend on mode and on strLastType. USERNAME appears only in admin mode,
                // contact columns only for Contact, COMMENTS for every type but FAQVote, vote
                // columns for FAQVote, and STARS for Specific.
                AlfaDataSet dSet = this.Cntx.CreateDataSet("", "");
                dSet.IsTree = false;
                dSet.AddColumn("ID", AlfaValueType.String, true);
                dSet.AddColumn("A_DATE", AlfaValueType.DateTime, true);
                if (bAdminMode)
                {
                    dSet.AddColumn("USERNAME", AlfaValueType.String, true);
                }
                dSet.AddColumn("USERPROFILE", AlfaValueType.String, true);
                if (strLastType == FeedbackItemBase.AlfaFeedbackType.Contact.ToString())
                {
                    dSet.AddColumn("EMAIL", AlfaValueType.Email, true);
                    dSet.AddColumn("PHONE", AlfaValueType.String, true);
                    dSet.AddColumn("PREFERREDCONTACT", AlfaValueType.String, true);
                    dSet.AddColumn("COMMENTTYPE", AlfaValueType.String, true);
                }
                if (strLastType != FeedbackItemBase.AlfaFeedbackType.FAQVote.ToString())
                {
                    dSet.AddColumn("COMMENTS", AlfaValueType.String, true);
                }
                if (strLastType == FeedbackItemBase.AlfaFeedbackType.FAQVote.ToString())
                {
                    dSet.AddColumn("VOTE", AlfaValueType.String, true);
                    dSet.AddColumn("VERSION", AlfaValueType.String, true);
                    dSet.AddColumn("ALFAQUESTIONID", AlfaValueType.Real, true);
                }
                if (strLastType == FeedbackItemBase.AlfaFeedbackType.Specific.ToString())
                {
                    dSet.AddColumn("STARS", AlfaValueType.String, true);
                }
                dSet.AddColumn("VIEWTYPE_TMP", AlfaValueType.String, true);
                dSet.AddColumn("CURRENTVIEW", AlfaValueType.String, true);
                dSet.AddColumn("LASTFUNCTIONUSED", AlfaValueType.String, true);
                dSet.AddColumn("BASEREF", AlfaValueType.String, true);
                dSet.AddColumn("BOOKMARK", AlfaValueType.Reference, true);

                // Column captions are created only for columns that were added above, with the
                // same type conditions, so GetColIndex finds each one.
                dSet.Info = new AlfaDataSetInfo();

                AlfaClass aClass = this.Cntx.ModelSource.FindClassByTechName("ALFA_FEEDBACK_INFO");
                AlfaProperty aProperty = aClass.GetProperty("TYPE");
                string s = SolTr.Translate("Feedback Type");

                dSet.Info.CreateColInfo(SolTr.Translate("ID"), dSet.GetColIndex("ID"));
                // The occurrence time uses the model culture's full date and time pattern.
                dSet.Info.CreateColInfo(SolTr.Translate("Occurrence Time"), dSet.GetColIndex("A_DATE")).ValueFormat = this.Cntx.ModelSource.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                if (strLastType == FeedbackItemBase.AlfaFeedbackType.Contact.ToString())
                {
                    dSet.Info.CreateColInfo(SolTr.Translate("User Email"), dSet.GetColIndex("EMAIL"));
                    dSet.Info.CreateColInfo(SolTr.Translate("User Phone"), dSet.GetColIndex("PHONE"));
                    dSet.Info.CreateColInfo(SolTr.Translate("Preferred Contact Type"), dSet.GetColIndex("PREFERREDCONTACT"));
                    dSet.Info.CreateColInfo(SolTr.Translate("Comment Type"), dSet.GetColIndex("COMMENTTYPE"));
                }
                if (strLastType != FeedbackItemBase.AlfaFeedbackType.FAQVote.ToString())
                {
                    aProperty = aClass.GetProperty("COMMENTS");
                    s = SolTr.Translate("Comment");
                    dSet.Info.CreateColInfo(s, dSet.GetColIndex("COMMENTS"));
                }
                if(strLastType == FeedbackItemBase.AlfaFeedbackType.Specific.ToString())
                {
                    dSet.Info.CreateColInfo(SolTr.Translate("Star Ratings"), dSet.GetColIndex("STARS"));
                }
                if (strLastType == FeedbackItemBase.AlfaFeedbackType.FAQVote.ToString())
                {
                    dSet.Info.CreateColInfo(SolTr.Translate("Vote"), dSet.GetColIndex("VOTE"));
                    dSet.Info.CreateColInfo(SolTr.Translate("KB Version"), dSet.GetColIndex("VERSION"));
                    dSet.Info.CreateColInfo(SolTr.Translate("Internal Question IDs"), dSet.GetColIndex("ALFAQUESTIONID"));
                }
                if (bAdminMode)
                {
                    aProperty = aClass.GetProperty("USERNAME");
                    s = SolTr.Translate("User");
                    dSet.Info.CreateColInfo(s, dSet.GetColIndex("USERNAME"));
                }
                dSet.Info.CreateColInfo(SolTr.Translate("User Profile"), dSet.GetColIndex("USERPROFILE"));
                dSet.Info.CreateColInfo(SolTr.Translate("View Type"), dSet.GetColIndex("VIEWTYPE_TMP"));
                dSet.Info.CreateColInfo(SolTr.Translate("View Name"), dSet.GetColIndex("CURRENTVIEW"));
                dSet.Info.CreateColInfo(SolTr.Translate("Last Function Used"), dSet.GetColIndex("LASTFUNCTIONUSED"));
                dSet.Info.CreateColInfo(SolTr.Translate("Base Object"), dSet.GetColIndex("BASEREF"));
                dSet.Info.CreateColInfo(SolTr.Translate("Bookmark"), dSet.GetColIndex("BOOKMARK"));
                DSStyle.GetObjectGroupInfo(dSet);
                #endregion
                // "WHERE 1 = 1" lets each optional condition below be appended with " AND "
                // whatever came before.
                string strSql = "";
                strSql += "SELECT S.* ";
                strSql += " FROM ALFA_FEEDBACK_INFO S WHERE 1 = 1 ";
                // An exact match on the raw user text, applied whenever the "User" attribute is
                // non-empty.
                if(!string.IsNullOrEmpty(userContext))
                {
                    strSql += " AND S.A_USER = '" + AlfaSql.GetSqlString(userContext) + "'"; 
                }
                if (!string.IsNullOrEmpty(strSQLTypes))
                {
                    strSql += " AND S.A_TYPE IN " + strSQLTypes;
                }
                if (!string.IsNullOrEmpty(strContexts))
                {
                    strSql += " AND S.A_USER_PROFILE IN " + strContexts;
                }
                // The two BASEREF patterns are independent conditions, both applied when both are
                // given.
                if (!string.IsNullOrEmpty(baseObjectName))
                {
                    strSql += " AND S.BASEREF LIKE '" + AlfaSql.GetSqlString(baseObjectName) + "'";
                }

                if (!string.IsNullOrEmpty(baseObject))
                {
                    strSql += " AND S.BASEREF LIKE '" + AlfaSql.GetSqlString(baseObject) + "'";
                }

                if (!string.IsNullOrEmpty(strRating))
                {
                    strSql += " AND S.STARS IN " + strRating;
                }

                if (!string.IsNullOrEmpty(strViewTypes))
                {
                    // The view types are ORed, so a row matching any selected prefix is kept.
                    string[] aItems = strViewTypes.Split(',');
                    string sViewCond = "";
                    foreach (string sTmp in aItems)
                    {
                        if (sViewCond.Length > 0)
                        {
                            sViewCond += " OR ";
                        }
                        // CURRENTVIEW is stored as "Type:Name", so each prefix matches at the
                        // start. For example, "GraphicView" gives "S.CURRENTVIEW LIKE
                        // 'GraphicView:%'".
                        sViewCond += "S.CURRENTVIEW LIKE '" + AlfaSql.GetSqlString(sTmp) + ":%'";
                    }
                    strSql += " AND (" + sViewCond + ")";

                }

                // The view name matches the part after the colon, as "%:name".
                if (!string.IsNullOrEmpty(viewName))
                {
                    strSql += " AND S.CURRENTVIEW LIKE '%:" + AlfaSql.GetSqlString(viewName) + "'";
                }

                // Outside admin mode the user filter always applies with userRef. In admin mode it
                // applies only when a user was read from the context.
                if (!bAdminMode || !AlfaReference.IsNullOrEmpty(selUser))
                {
                    strSql += " AND S.A_USER LIKE " + selUser.ToSqlString();
                }

                // Newest first, so the 300-row cap below keeps the most recent entries.
                strSql += " ORDER BY S.A_DATE DESC ";

                AlfaNativeSql sql = new AlfaNativeSql(strSql);
                AlfaDataSet dSet2 = this.Cntx.ModelSource.GetDataSetSql(sql);

                int total = 0;
                int n2 = 0;
                // Rows are removed in place: after RemoveAt the index stays put, because the next
                // row has shifted into slot n2.
                while(n2 < dSet2.Count)
                {
                    DateTime a_date = dSet2.GetDate(n2, "A_DATE");
                    DateTime compDate = dSet2.GetDate(n2, "A_DATE");
                    if (a_date < startDate)
                    {
                        dSet2.Rows.RemoveAt(n2);
                        continue;
                    }
                    if(stopDate != DateTime.MinValue && compDate > stopDate)
                    {
                        dSet2.Rows.RemoveAt(n2);
                        continue;
                    }

                    // With a function filter set, rows whose last function is empty or not among
                    // the matched names are dropped. When no function matched, every row is
                    // dropped.
                    if (!string.IsNullOrEmpty(functionName))
                    {
                        string sLF = dSet2.GetString(n2, "LASTFUNCTIONUSED");
                        if(string.IsNullOrEmpty(sLF) || !aFuncNames.Contains(sLF))
                        {
                            dSet2.Rows.RemoveAt(n2);
                            continue;
                        }
                    }

                    n2++;
                }

                // The caption text is the display name of the last selected type, or the raw type
                // when the dictionary has no entry.
                string strTypesMM = "";
                if(typesDic.TryGetValue(strLastType, out strTypesMM))
                {

                }
                else
                {
                    strTypesMM = strLastType;
                }

                // At most 300 rows are shown. For example, 450 matches give "caption  300(450)",
                // which the warning text then replaces; 120 matches give "caption  120(120)".
                int iCount = dSet2.Count;

                int ii = iCount;
                if (iCount > 300)
                {
                    ii = 300;
                }

                string cap = strTypesMM + "  " + ii.ToString() + "(" + iCount.ToString() + ")";

                anObject.CaptionBarString = cap;

                if (iCount > 300)
                {
                    anObject.CaptionBarType = CaptionBarType.Warning;
                    anObject.CaptionBarString = " " + string.Format(SolTr.Translate("The first {0} results are displayed."), 300);
                }

                // parentRow is null here, so every feedback entry is added as a top-level row.
                for (int n = 0; n < ii; n++)
                {
                    string type = dSet2.GetString(n, "A_TYPE");

                    AlfaDataSetRow parentRow = null;
                    AlfaDataSetRow row = null;

                    if (parentRow == null)
                    {
                        row = dSet.AddEmptyRow();
                    }
                    else
                    {
                        row = parentRow.CreateSubRow();
                    }
                    row.IsExpanded = true;
                    // The REFSTR reference drives the row's reference, and its string form is kept
                    // in Tag.
                    row.Reference = dSet2.GetReference(n, "REFSTR");

                    row.Tag = ((AlfaReference)dSet2.GetReference(n, "REFSTR")).ToString();
                    row.Category = "";
                    // A row is marked "Document" when ALFA_DOC_ATTACHMENT holds a non-null
                    // document named after the class prefix and instance id. This costs one query
                    // per shown row, so up to 300 queries.
                    string fileName = string.Format(PrideRen.FeedbackBot.FeedbackBotClient.FeedbackAttachmentFileName, aClass.IDPrefix + "-" + ((AlfaReference)row.Reference).InstanceId.ToString());
                    string sqlDoc = $"select DOCUMENT from ALFA_DOC_ATTACHMENT WHERE OBJECT = '{((AlfaReference)row.Reference).ToString()}' AND NAME = '{fileName}' AND DOCUMENT IS NOT NULL ";
                    AlfaDataSet dsDoc = this.Cntx.ModelSource.GetDataSetSql(sqlDoc);
                    if (dsDoc.Count > 0)
                    {
                        row.Category = "Document";
                    }

                    row.Values[dSet.GetColIndex("ID")].Set(dSet2.GetString(n, "ID"));
                    row.Values[dSet.GetColIndex("A_DATE")].Set(dSet2.GetDate(n, "A_DATE"));
                    dSet2.GetReference(n, "A_USER");
                    string username = dSet2.GetString(n, "USERNAME");
                    string userprofile = dSet2.GetString(n, "USERPROFILE");

                    // In admin mode an empty user name is written as an empty string, so the cell
                    // is always set.
                    if (bAdminMode)
                    {
                        if (string.IsNullOrEmpty(username))
                        {
                            row.Values[dSet.GetColIndex("USERNAME")].Set("");
                        }
                        else
                        {
                            row.Values[dSet.GetColIndex("USERNAME")].Set(username);
                        }
                            
                    }
                    row.Values[dSet.GetColIndex("USERPROFILE")].Set(userprofile);

                    // Contact fields are copied only when non-empty, and the comment type is shown
                    // translated.
                    if(strLastType == FeedbackItemBase.AlfaFeedbackType.Contact.ToString())
                    {
                        string temp = dSet2.GetString(n, "EMAIL");
                        if(!string.IsNullOrEmpty(temp))
                        {
                            row.Values[dSet.GetColIndex("EMAIL")].Set(temp);
                        }
                        temp = dSet2.GetString(n, "PHONE");
                        if (!string.IsNullOrEmpty(temp))
                        {
                            row.Values[dSet.GetColIndex("PHONE")].Set(temp);
                        }
                        temp = dSet2.GetString(n, "PREFERREDCONTACT");
                        if (!string.IsNullOrEmpty(temp))
                        {
                            row.Values[dSet.GetColIndex("PREFERREDCONTACT")].Set(temp);
                        }
                        temp = dSet2.GetString(n, "COMMENTTYPE");
                        if (!string.IsNullOrEmpty(temp))
                        {
                            row.Values[dSet.GetColIndex("COMMENTTYPE")].Set(Tr.TranslateMM(temp));
                        }
                    }

                    if (strLastType != FeedbackItemBase.AlfaFeedbackType.FAQVote.ToString())
                    {
                        string temp = dSet2.GetString(n, "COMMENTS");
                        if (!string.IsNullOrEmpty(temp))
                        {
                            row.Values[dSet.GetColIndex("COMMENTS")].Set(temp);
                        }
                    }

                    if (strLastType == FeedbackItemBase.AlfaFeedbackType.FAQVote.ToString())
                    {
                        string temp = dSet2.GetString(n, "ALFAQUESTIONID");
                        if (!string.IsNullOrEmpty(temp))
                        {
                            row.Values[dSet.GetColIndex("ALFAQUESTIONID")].Set(temp);
                        }
                        // Only votes of -1, 0 or 1 are shown; other values leave the cell empty.
                        int iVote = dSet2.GetInt(n, "VOTE");
                        if (iVote > -2 && iVote < 2)
                        {
                            row.Values[dSet.GetColIndex("VOTE")].Set(iVote.ToString());
                        }
                        temp = dSet2.GetString(n, "VERSION");
                        if (!string.IsNullOrEmpty(temp))
                        {
                            row.Values[dSet.GetColIndex("VERSION")].Set(temp);
                        }
                    }

                    if (strLastType == FeedbackItemBase.AlfaFeedbackType.Specific.ToString())
                    {
                        // Only star values from 0 to 5 are shown and added to the total. Rows
                        // outside that range still count as rows for the average below.
                        int iStars = dSet2.GetInt(n, "STARS");
                        if (iStars >= 0 && iStars <= 5)
                        {
                            total += iStars;
                            row.Values[dSet.GetColIndex("STARS")].Set(iStars.ToString());
                        }
                    }

                    // CURRENTVIEW is split at the colon. For example, "ObjectView:Main" gives the
                    // view type "Object View", translated, and the name "Main". Text without a
                    // colon becomes the name with an empty type, and with more colons only the
                    // second part is kept as the name.
                    string current = dSet2.GetString(n, "CURRENTVIEW");
                    if (!string.IsNullOrEmpty(current))
                    {
                        string[] aTemp = current.Split(':');
                        string viewType = "";
                        string sViewName = current;
                        if (aTemp.Length > 1)
                        {
                            viewType = aTemp[0];
                            sViewName = aTemp[1];
                        }
                        if (viewType == "ObjectView")
                        {
                            viewType = "Object View";
                        }
                        else if (viewType == "ObjectCockpit")
                        {
                            viewType = "Object Cockpit";
                        }
                        else if (viewType == "GraphicView")
                        {
                            viewType = "Graphic View";
                        }
                        row.Values[dSet.GetColIndex("VIEWTYPE_TMP")].Set(Tr.TranslateMM(viewType));
                        row.Values[dSet.GetColIndex("CURRENTVIEW")].Set(sViewName);
                    }

                    current = dSet2.GetString(n, "BOOKMARK");
                    if (!string.IsNullOrEmpty(current))
                    {
                        row.Values[dSet.GetColIndex("BOOKMARK")].Set(current);
                    }

                    // A known business function is shown by its translated caption, otherwise by
                    // its stored name.
                    current = dSet2.GetString(n, "LASTFUNCTIONUSED");
                    if (!string.IsNullOrEmpty(current))
                    {
                        AlfaBFunction bfun = this.Cntx.ModelSource.ViewManager.BusinessFunctions.FindByName(current);
                        if (bfun != null && !string.IsNullOrEmpty(bfun.Caption))
                        {
                            current = Tr.TranslateMM(bfun.Caption);
                        }
                        row.Values[dSet.GetColIndex("LASTFUNCTIONUSED")].Set(current);
                    }

                    // The base object is shown by its image text, falling back to the reference
                    // string when no image is found or it is empty.
                    AlfaReference baseRef = dSet2.GetReference(n, "BASEREF");
                    if (!AlfaReference.IsNullOrEmpty(baseRef))
                    {
                        current = "";
                        AlfaRefImage imgrObj = this.Cntx.ModelSource.GetRefImage(baseRef);
                        if (imgrObj != null)
                        {
                            current = imgrObj.Image;
                        }
                        if (string.IsNullOrEmpty(current))
                        {
                            current = baseRef.ToString();
                        }
                        row.Values[dSet.GetColIndex("BASEREF")].Set(current);
                    }
                }

                // For Specific feedback an average row is appended. Its divisor is the number of
                // shown rows, counted before this row is added. For example, stars 4, 5 and an
                // out-of-range 9 give a total of 9 over 3 rows, shown as "3"; 4 and 3 give "3.5".
                if (strLastType == FeedbackItemBase.AlfaFeedbackType.Specific.ToString())
                {
                    Decimal avgRate = default(decimal);
                    int iRows = dSet.Count;
                    if (iRows > 0)
                    {
                        avgRate = (Decimal)total / iRows;
                    }

                    AlfaDataSetRow totalRow = dSet.AddEmptyRow();
                    totalRow.IsExpanded = true;
                    totalRow.Reference = AlfaReference.Empty;

                    totalRow.Tag = ((AlfaReference)AlfaReference.Empty).ToString();
                    totalRow.Values[dSet.GetColIndex("ID")].Set(SolTr.Translate("Average"));
                    totalRow.Values[dSet.GetColIndex("STARS")].Set(avgRate.ToString("0.##"));
                    totalRow.RowInfo = new AlfaDataSetRowInfo(Color.DarkRed, ColorTranslator.FromHtml("#F5F5F5"));
                    totalRow.RowInfo.FontStyle.Bold = true;
                }

                // The rebuilt result is stored via CopyFrom into a new dataset, so later calls
                // without the "B" tag return it.
                lastDataset = new AlfaDataSet();
                lastDataset.CopyFrom(dSet);
                anObject.DataSet = dSet;
            }
            catch (Exception ex)
            {
                // Any failure is recorded on the presentation object; the view's dataset is not
                // replaced, and lastDataset keeps the previous result.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
