/*
 * Lists the instances of one Artifact subclass, or of one class and stereotype pair, together with
 * their statutory (lead) language, and lets the user clear or change that language on the selected
 * objects. OnGetData builds a tree dataset from a native SQL query filtered by class, culture,
 * reference and search text. It caches a copy in lastDataset and only rebuilds when View.Tag is
 * "B". OnExecuteAction and OnAfterEdit work as a two-step flow: the first step builds a Yes/No
 * confirmation and renames the action to an "...OK" name. The "...OK" cases in OnExecuteAction
 * then write LEADLANGUAGE inside a transaction and set the tag so the next OnGetData call reloads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Globalization;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;


namespace ITPlanSolution
{
    /// <summary>
    /// The handler attribute on the class and the method attributes below name the presentation
    /// hooks under which OnGetData, OnExecuteAction and OnAfterEdit are bound.
    /// </summary>
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class ADMIN_InstanceLeadLanguageReview : AlfaExecutable
    {
        /// <summary>
        /// Copy of the dataset last built by OnGetData, handed back whenever View.Tag is not "B",
        /// so repeated data requests do not rerun the query.
        /// </summary>
        private AlfaDataSet lastDataset;
        /// <summary>
        /// Maps a translated display name to an internal name: class caption to class name, or
        /// "caption:stereotype caption" to "Class:Stereotype". OnGetData rebuilds it on every
        /// refresh and looks up the user's Class filter in it.
        /// </summary>
        private Dictionary<string, string> classes = new Dictionary<string, string>();

        public ADMIN_InstanceLeadLanguageReview() : base()
        {
        }

        /// <summary>
        /// Walks every descendant of Artifact that has a table and lists each one eligible for
        /// lead-language review. A class without stereotypes is tested with an empty stereotype,
        /// and a class with stereotypes is tested once per stereotype. An entry qualifies when
        /// configuration enables capture or when instances already carry a lead language. It reads
        /// through base.Cntx.
        /// </summary>
        public void InitClasses(IAlfaContext Cntx)
        {
            // Cleared first so classes that are no longer eligible drop out when the map is
            // rebuilt on a later refresh.
            classes.Clear();

            AlfaClass cl = base.Cntx.FindClassByName("Artifact");
            // GetAllChildren fills this array with the descendants of Artifact, and each is cast
            // back to AlfaClass below.
            AlfaClassArray children = new AlfaClassArray();
            cl.GetAllChildren(children);
            for (int i = 0; i < children.Count; i++)
            {
                AlfaClass cl1 = (AlfaClass)children[i];

                // Only classes with a table are kept, since OnGetData queries the class's
                // DBTableName directly.
                if (cl1.HasTable)
                {
                    // Classes that have stereotypes skip this block and appear only as
                    // "class:stereotype" entries in the loop below; the loop runs zero times when
                    // there are none.
                    if (cl1.Stereotypes.Count == 0)
                    {
                        bool bClassCanCaptureLeadLanguage = LeadLanguageManager.ClassConfigurationEnableLeadLanguageObjectCapture(base.Cntx, cl1.Name, "");
                        bool bExistingLeadLanguageObjects = false;

                        // The instance check runs only when configuration does not already enable
                        // capture, because either condition alone is enough to list the class.
                        if (!bClassCanCaptureLeadLanguage)
                        {
                            // check if class is already being lead language captured
                            bExistingLeadLanguageObjects = LeadLanguageManager.ClassInstancesWithLeadLanguage(base.Cntx, cl1.Name, "");
                        }

                        if (bClassCanCaptureLeadLanguage || bExistingLeadLanguageObjects)
                        {
                            // The display key is the translated caption, falling back to the
                            // translated class name when the caption translates to empty.
                            string name = Tr.TranslateMM(cl1.Caption);
                            if (string.IsNullOrEmpty(name))
                            {
                                name = Tr.TranslateMM(cl1.Name);
                            }

                            // When two classes share a display name, the first one found keeps the
                            // entry and later ones are not listed.
                            if (classes.ContainsKey(name) == false)
                            {
                                classes.Add(name, cl1.Name);
                            }
                        }
                    }

                    for (int j = 0; j < cl1.Stereotypes.Count; j++)
                    {
                        // The same two-way test as above, scoped to one stereotype of the class.
                        bool bClassStereotypeCanCaptureLeadLanguage = LeadLanguageManager.ClassConfigurationEnableLeadLanguageObjectCapture(base.Cntx, cl1.Name, cl1.Stereotypes[j].Name);
                        bool bExistingStereotypeLeadLanguageObjects = false;

                        if (!bClassStereotypeCanCaptureLeadLanguage)
                        {
                            bExistingStereotypeLeadLanguageObjects = LeadLanguageManager.ClassInstancesWithLeadLanguage(base.Cntx, cl1.Name, cl1.Stereotypes[j].Name);
                        }

                        if (bClassStereotypeCanCaptureLeadLanguage || bExistingStereotypeLeadLanguageObjects)
                        {
                            string name = Tr.TranslateMM(cl1.Caption);
                            string sName = Tr.TranslateMM(cl1.Stereotypes[j].Caption);
                            if (string.IsNullOrEmpty(name))
                            {
                                name = Tr.TranslateMM(cl1.Name);
                            }
                            if (string.IsNullOrEmpty(sName))
                            {
                                sName = Tr.TranslateMM(cl1.Stereotypes[j].Name);
                            }

                            // The composite key "name:sName" is checked before it is added, so the
                            // first class to claim a caption and stereotype caption wins.
                            if (classes.ContainsKey(name + ":" + sName) == false)
                            {
                                // Example: class "Risk" with caption "Risk Item" and stereotype
                                // "Major" gives key "Risk Item:Major" and value "Risk:Major",
                                // which OnGetData splits on ':' again.
                                classes.Add(name + ":" + sName, cl1.Name + ":" + cl1.Stereotypes[j].Name);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the review grid. It either returns the cached dataset or resolves the target
        /// class, composes a SQL query, loads at most 300 rows and fills Name, ID and statutory
        /// language per instance. Any failure, including a missing class filter, is reported
        /// through ErrorState.
        /// </summary>
        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // "B" is set by the write actions in OnExecuteAction. Any other tag, including
                // none, reuses the last built dataset instead of querying again.
                if ((string)anObject.View.Tag != "B")
                {
                    anObject.DataSet = lastDataset;
                    return;
                }

                // The tag is reset so later calls go back to the cached dataset until another
                // write sets it to "B" again.
                anObject.View.Tag = "";

                // The filters come from the context reference: a class display name, a culture
                // name, an object reference and free search text.
                string sClassName = Cntx.GetStrValue(anObject.ContextReference, "Class");
                string sCulture = Cntx.GetStrValue(anObject.ContextReference, "Culture");
                AlfaReference oRefValue = Cntx.GetRefValue(anObject.ContextReference, "ObjectRef");
                string sValue = Cntx.GetStrValue(anObject.ContextReference, "ObjectReference");

                // The search text gets the search manager's automatic wildcard, then its quotes
                // are doubled and '*' becomes the SQL LIKE wildcard '%', so "ab*" ends up as
                // "ab%".
                if (!string.IsNullOrEmpty(sValue))
                {
                    sValue = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(sValue);
                }

                sValue = sValue.Replace("'", "''");
                sValue = sValue.Replace("*", "%");

                // Translated so it can be compared against the translated keys built by
                // InitClasses.
                sClassName = Tr.TranslateMM(sClassName);

                // The class map is rebuilt on each refresh so the lookup below sees the current
                // configuration.
                InitClasses(Cntx);

                // The result is a tree dataset with four string columns. Only the first three get
                // column info captions, and "Data Source" is filled with "Target" at the end.
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.IsTree = true;

                ds.AddColumn("NAME", AlfaValueType.String);
                ds.AddColumn("ID", AlfaValueType.String);
                ds.AddColumn("LEADLANGUAGE", AlfaValueType.String);
                ds.AddColumn("Data Source", AlfaValueType.String);

                ds.Info = new AlfaDataSetInfo();
                ds.TreeInfoType = DSTreeInfoType.RowId;
                ds.Info.TreeLevel = 0;
                ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("NAME"));
                ds.Info.CreateColInfo(SolTr.Translate("ID"), ds.GetColIndex("ID"));
                ds.Info.CreateColInfo(SolTr.Translate("Statutory Language"), ds.GetColIndex("LEADLANGUAGE"));
                DSStyle.GetObjectGroupInfo(ds);

                AlfaDataSet rows = null;

                string sql = "";
                AlfaClass lastClass = null;
                string sCompareClassName = "";
                string sCompareStereotypeName = "";

                // The class is chosen in one of two ways: from the Class filter through the
                // classes map, or, when that filter is empty, from the class of ObjectRef together
                // with its Stereotype value.
                if (!string.IsNullOrEmpty(sClassName))
                {
                    // Both sides are translated again before comparing. The first matching key
                    // wins, and no match leaves sCompareClassName empty so lastClass stays null.
                    foreach (var kv in classes)
                    {
                        if (Tr.TranslateMM(kv.Key) == Tr.TranslateMM(sClassName))
                        {
                            sCompareClassName = kv.Value;
                            break;
                        }
                    }

                    // Example: "Risk:Major" splits into class "Risk" and stereotype "Major"; a
                    // value without ':' is used whole as the class name.
                    if (sCompareClassName.Contains(":"))
                    {
                        var parts = sCompareClassName.Split(':');
                        sCompareClassName = parts[0];
                        sCompareStereotypeName = parts[1];
                    }

                    if (!string.IsNullOrEmpty(sCompareClassName))
                    {
                        lastClass = Cntx.FindClassByName(sCompareClassName);
                        if (lastClass != null)
                        {
                            int id = lastClass.Id;
                        }
                    }
                }
                else
                {
                    if (!AlfaReference.IsNullOrEmpty(oRefValue))
                    {
                        lastClass = Cntx.FindClassById(oRefValue.ClassId);
                        if (lastClass != null)
                        {
                            sCompareClassName = lastClass.Name;
                            sCompareStereotypeName = Cntx.GetStrValue(oRefValue, "Stereotype");
                        }
                    }
                    else
                    {
                        if (!AlfaReference.IsNullOrEmpty(oRefValue))
                        {
                            lastClass = Cntx.FindClassById(oRefValue.ClassId);
                        }
                    }
                }

                // Neither filter produced a class, so the translated message is thrown and ends up
                // in ErrorState through the catch below.
                if (lastClass == null)
                {
                    throw new Exception(SolTr.Translate("Select a class to filter the search"));
                }

                // When the class lacks LEADLANGUAGE, ID or Stereotype, a NULL is selected under
                // the same alias so the row loop can read the same column names for any class.
                sql = sql + "SELECT REFSTR  ";
                if (lastClass.GlobalProperties.Contains("LEADLANGUAGE"))
                {
                    sql = sql + " , LEADLANGUAGE ";
                }
                else
                {
                    sql = sql + " , NULL AS LEADLANGUAGE ";
                }
                if (lastClass.GlobalProperties.Contains("ID"))
                {
                    sql = sql + " , ID ";
                }
                else
                {
                    sql = sql + " , NULL AS ID ";
                }
                if (lastClass.GlobalProperties.Contains("Stereotype"))
                {
                    sql = sql + " , STEREOTYPE ";
                }
                else
                {
                    sql = sql + " , NULL AS STEREOTYPE ";
                }

                // The table gets the alias C. The "1 = 1" lets every following filter be appended
                // uniformly with AND.
                sql = sql + " FROM " + lastClass.DBTableName + " C ";
                sql = sql + " WHERE 1 = 1 ";

                // The culture name is turned into its LCID, for example "de-DE" becomes 1031 and
                // gives "AND C.LEADLANGUAGE = 1031". An unknown name leaves id at 0, and that case
                // or a class without LEADLANGUAGE adds "1 = 0" so no rows are returned.
                if(!string.IsNullOrEmpty(sCulture))
                {
                    int id = 0;
                    try
                    {
                        id = CultureInfo.GetCultureInfo(sCulture).LCID;
                    }
                    catch (Exception)
                    { }

                    if (id > 0 && lastClass.GlobalProperties.Contains("LEADLANGUAGE"))
                    {
                        sql = sql + " AND C.LEADLANGUAGE = " + id.ToString();
                    }
                    else
                    {
                        sql = sql + " AND 1 = 0 ";
                    }
                }

                // With an object reference, the rows are narrowed to that reference string.
                if (!AlfaReference.IsNullOrEmpty(oRefValue))
                {
                    sql = sql + " AND C.REFSTR LIKE  '" + oRefValue.ToString().Replace("'", "''") + "' ";
                }

                // With a Stereotype column, rows must match the chosen stereotype exactly, or have
                // a NULL stereotype when none is chosen. Without the column, a requested
                // stereotype can never match, so "1 = 0" empties the result.
                if (lastClass.GlobalProperties.Contains("Stereotype"))
                {
                    if (!string.IsNullOrEmpty(sCompareStereotypeName))
                    {
                        sql = sql + " AND C.STEREOTYPE = '" + sCompareStereotypeName.Replace("'", "''") + "' ";
                    }
                    else
                    {
                        sql = sql + " AND C.STEREOTYPE IS NULL ";
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(sCompareStereotypeName))
                    {
                        sql = sql + " AND 1 = 0 ";
                    }
                }

                // The prepared search text is matched against either the reference string or the
                // ID.
                if (!string.IsNullOrEmpty(sValue))
                {
                    sql = sql + " AND ( C.REFSTR LIKE  '" + sValue + "' ";
                    sql = sql + " OR C.ID LIKE  '" + sValue + "') ";
                }

                // The final group keeps every row when the class or stereotype is configured for
                // capture. Otherwise it keeps only rows that already have a lead language, and
                // keeps nothing when the class has no LEADLANGUAGE column.
                bool bClassCanCaptureLeadLanguage = LeadLanguageManager.ClassConfigurationEnableLeadLanguageObjectCapture(Cntx, sCompareClassName, sCompareStereotypeName);
                String sCanCaptureFilter = " 1 = 1 ";
                if (!bClassCanCaptureLeadLanguage)
                {
                    sCanCaptureFilter = " 1 = 0 ";
                }

                sql = sql + " AND ( " + sCanCaptureFilter + " ";
                if (lastClass.GlobalProperties.Contains("LEADLANGUAGE"))
                {
                    sql = sql + " OR C.LEADLANGUAGE IS NOT NULL ";
                }
                sql = sql + " ) ";

                sql = sql + " ORDER BY REFSTR, ID, LEADLANGUAGE ";

                AlfaNativeSql query = new AlfaNativeSql(sql);

                rows = Cntx.ModelSource.GetDataSetSql(query);

                // At most 300 rows are shown. Example: 512 matches give resultSize 300 and the
                // caption "Records found: 300(512)".
                int actualSize = rows.Count;
                int resultSize = actualSize;

                if (actualSize > 300)
                {
                    anObject.CaptionBarType = CaptionBarType.Info;
                    anObject.CaptionBarString = " " + string.Format(SolTr.Translate("The first {0} results are displayed."), 300);
                    resultSize = 300;
                }

                string sCaptionBar = SolTr.Translate("Records found:") + " " + resultSize.ToString() + "(" + actualSize.ToString() + ")";
                anObject.CaptionBarString = sCaptionBar;

                // Each shown row keeps its reference and uses the reference string as its tag.
                // Rows are marked expanded for the tree view.
                for (int i = 0; i < resultSize; i++)
                {
                    AlfaReference oRef = rows.GetReference(i, "REFSTR");

                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Reference = rows.GetReference(i, "REFSTR");
                    row.Tag = rows.GetReference(i, "REFSTR").ToString();
                    row.IsExpanded = true;

                    // LEADLANGUAGE holds an LCID. Positive values are shown as culture names, so
                    // 1031 displays as "de-DE", and anything else leaves the cell empty.
                    int iCulture = rows.GetInt(i, "LEADLANGUAGE");
                    string sCultureName = "";
                    if (iCulture > 0)
                    {
                        sCultureName = CultureInfo.GetCultureInfo(iCulture).Name;
                    }
                    row.Values[ds.GetColIndex("LEADLANGUAGE")].Set(sCultureName);
                   
                    // Name and ID are read from the loaded instance rather than from the SQL row,
                    // and each cell is set only when the value is defined and non-empty.
                    AlfaInstance instance = Cntx.ModelSource.GetInstance(oRef);
                    AlfaValue valName = instance.GetValue("Name");
                    AlfaValue valID = instance.GetValue("ID");
                    AlfaValue valStereotype = instance.GetValue("STEREOTYPE");

                    string sName = "";
                    string sID = "";

                    if (valName != null && valName.Defined())
                    {
                        sName = (string)valName.Datum;
                    }
                    if (valID != null && valID.Defined())
                    {
                        sID = (string)valID.Datum;
                    }
                    if (!string.IsNullOrEmpty(sName))
                    {
                        row.Values[ds.GetColIndex("NAME")].Set(valName);
                    }
                    if (!string.IsNullOrEmpty(sID))
                    {
                        row.Values[ds.GetColIndex("ID")].Set(valID);
                    }
                }

                // Every row is labelled "Target" in the Data Source column.
                ds.SetColumnValue("Data Source", "Target");

                ds.ExpandAllRows();

                // Set the last dataset reference
                lastDataset = new AlfaDataSet();
                // A separate copy is kept for the cached path, while ds itself is handed to the
                // view.
                lastDataset.CopyFrom(ds);

                anObject.DataSet = ds;

            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown; they are reported to the view through its error
                // state.
                anObject.ErrorState.Set(ex);
            }

        }

        /// <summary>
        /// Returns the class caption of the referenced instance, or its name when the caption is
        /// empty, and passes the class out. If the instance is not found, it returns "" with a null
        /// class.
        /// </summary>
        private string GetInstanceClassName(AlfaReference aRef, IAlfaContext cntx, out AlfaClass lastClass)
        {
            AlfaInstance inst = cntx.GetInstance(aRef);
            lastClass = null;
            string sClassName = "";
            if (inst != null)
            {
                lastClass = inst.Class;

                // use localized name of the class if available
                sClassName = inst.Class.Name;
                if (!string.IsNullOrEmpty(inst.Class.Caption))
                {
                    sClassName = inst.Class.Caption;
                }
            }

            return sClassName;
        }
        /// <summary>
        /// Returns the instance's translated Stereotype value and passes its class out. An
        /// undefined value is translated as an empty string, and a missing instance gives "" with a
        /// null class.
        /// </summary>
        private string GetInstanceStereotype(AlfaReference aRef, IAlfaContext cntx, out AlfaClass lastClass)
        {
            AlfaInstance inst = cntx.GetInstance(aRef);
            lastClass = null;
            string sStereotype = "";
            if (inst != null)
            {
                lastClass = inst.Class;
                AlfaStrValue strVal = inst.GetStrValue("Stereotype");
                if (strVal != null && strVal.Defined())
                {
                    sStereotype = strVal.Datum;
                }
                sStereotype = Tr.TranslateMM(sStereotype);
            }

            return sStereotype;
        }


        /// <summary>
        /// Reads "Name" and falls back to "NAME" when that is empty. It returns "" when the
        /// instance is not found.
        /// </summary>
        private string GetInstanceName(AlfaReference aRef, IAlfaContext cntx)
        {
            AlfaInstance inst = cntx.GetInstance(aRef);

            string sName = "";

            if (inst != null)
            {
                sName = cntx.GetStrValue(inst, "Name");
                if (string.IsNullOrEmpty(sName))
                {
                    sName = cntx.GetStrValue(inst, "NAME");
                }
            }

            return sName;
        }






        /// <summary>
        /// Handles three action names. "ResetLeadLanguage" only prepares a confirmation.
        /// "ResetLeadLanguageOK" and "ChangeLeadLanguageOK" perform the writes. Other names do
        /// nothing.
        /// </summary>
        [AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string sName = anInfo.Name;

                switch (sName)
                {
                    // First step of a reset: it warns about clearing the language and adds a note
                    // when automated translations exist. The action is then renamed to
                    // ResetLeadLanguageOK, the case below that does the write.
                    case "ResetLeadLanguage":
                        AlfaRefArray ArrayRes = anObject.GetSelection();
                        // Automated translations are looked up for the base culture of the model's
                        // default culture.
                        int iEnglishBaseCulture = Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;

                        // get current language name
                        string currentCulture = Cntx.ModelSource.MultiCultureManager.DefaultCulture.DisplayName;

                        string messageStatutoryLanguageChange = String.Format(SolTr.Translate("This change will clear the object’s statutory language."), currentCulture);
                        string sqlAutomatedTranslationCheck = "";
                        // SQL Server limits to one row with TOP 1 and other drivers with ROWNUM <
                        // 2. Only the existence of a row matters, and only the first selected
                        // reference is checked.
                        if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            sqlAutomatedTranslationCheck = "SELECT TOP 1 REFSTR FROM ALFA_INSTANCE_VOC_AUTO WHERE A_REF = '" + ArrayRes[0].ToString() + "' AND CULTURE =" + iEnglishBaseCulture;
                        }
                        else
                        {
                            sqlAutomatedTranslationCheck = "SELECT REFSTR FROM ALFA_INSTANCE_VOC_AUTO WHERE A_REF = '" + ArrayRes[0].ToString() + "' AND CULTURE =" + iEnglishBaseCulture + " AND ROWNUM < 2";
                        }

                        //In AUTO.
                        AlfaDataSet rows = Cntx.ModelSource.GetDataSetSql(sqlAutomatedTranslationCheck);
                        if (rows.Count > 0)
                        {
                            messageStatutoryLanguageChange = messageStatutoryLanguageChange + " " + string.Format(SolTr.Translate("The automated translations for {0} will not be changed unless you explicitly validate the associated texts in the relevant object editor."), currentCulture);
                        }
                        messageStatutoryLanguageChange = messageStatutoryLanguageChange + " " + SolTr.Translate("Do you want to continue?");

                        anInfo.NextOperation = ButtonOperation.YesNo;
                        anInfo.ShowConfirmation = true;
                        // The replacement button copies XmlDef, Operation and Name from the
                        // current one. It differs only by carrying the composed confirmation
                        // message.
                        AlfaButton boYesNo = new AlfaButton();
                        boYesNo.XmlDef = anInfo.Button.XmlDef;
                        boYesNo.Operation = anInfo.Button.Operation;
                        boYesNo.ConfirmMessage = messageStatutoryLanguageChange;
                        boYesNo.Name = anInfo.Button.Name;
                        anInfo.Button = boYesNo;
                        anInfo.Name = "ResetLeadLanguageOK";

                        break;
                    case "ResetLeadLanguageOK":
                        AlfaRefArray ArrayResOK = anObject.GetSelection();
                        bool bEndTrans = false;
                        // All selected objects are cleared in one transaction. Any failure leaves
                        // bEndTrans false, so EndTransaction(false) discards every change, and the
                        // error is shown to the user.
                        Cntx.StartTransaction();
                        try
                        {
                            // Clear lead language on object
                            for (int i = 0; i < ArrayResOK.Count; i++)
                            {
                                // Each selected object is loaded for update and its LEADLANGUAGE
                                // is cleared.
                                AlfaInstance instanceReview = Cntx.ModelSource.GetInstanceForUpdate(ArrayResOK[i]);
                                instanceReview.ClearValue("LEADLANGUAGE", false);
                            }
                            bEndTrans = true;
                        }
                        catch (Exception ex)
                        {
                            anObject.ErrorState.Set(ex, AppError.Error);
                        }
                        Cntx.EndTransaction(bEndTrans);
                        // "B" makes the next OnGetData rebuild the grid from the database. It is
                        // set whether the transaction was committed or discarded.
                        anObject.View.Tag = "B";

                        break;
                    // Second step of a change. A negative LeadLanguage means nothing was chosen,
                    // so nothing is written. Zero clears the value and a positive LCID is stored,
                    // so 1036 writes 1036 on every selected object.
                    case "ChangeLeadLanguageOK":

                        if (anInfo.LeadLanguage < 0)
                        {
                            return;
                        }

                        int iCulture = anInfo.LeadLanguage;
                        AlfaRefArray ArrayLanguage = anObject.GetSelection();
                        bool bEndTransChange = false;
                        // As in the reset case, all selected objects are updated in one
                        // transaction that is committed only if the loop finishes.
                        Cntx.StartTransaction();
                        try
                        {
                            // Update lead language on object
                            for (int i = 0; i < ArrayLanguage.Count; i++)
                            {
                                AlfaInstance instanceChange = Cntx.ModelSource.GetInstanceForUpdate(ArrayLanguage[i]);
                                if (iCulture == 0)
                                {
                                    instanceChange.ClearValue("LEADLANGUAGE", false);
                                }
                                else
                                {
                                    instanceChange.PutValue("LEADLANGUAGE", iCulture);
                                }
                            }
                            bEndTransChange = true;
                        }
                        catch (Exception ex)
                        {
                            anObject.ErrorState.Set(ex, AppError.Error);
                        }
                        Cntx.EndTransaction(bEndTransChange);
                        anObject.View.Tag = "B";

                        break;

                    default:
                        break;
                }


            }
            catch (Exception)
            {
            }



        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            if (bRes)
            {
                if (anInfo.LeadLanguage < 0)
                {
                    return;
                }

                AlfaRefArray ArrayLanguage = anObject.GetSelection();

                int iCulture = anInfo.LeadLanguage;

                int iTempCulture = anInfo.LeadLanguage;
                string cultureName = "";
                // Zero means "clear". The automated-translation check then uses the default
                // culture's base culture and its display name. Otherwise the LCID itself is used,
                // for example 1031 gives the display name of German (Germany).
                if (iTempCulture == 0)
                {
                    iTempCulture = Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;
                    cultureName = Cntx.ModelSource.MultiCultureManager.DefaultCulture.DisplayName;
                }
                else
                {
                    // An LCID that CultureInfo rejects leaves cultureName empty rather than
                    // failing the edit.
                    try
                    {
                        cultureName = CultureInfo.GetCultureInfo(iTempCulture).DisplayName;
                    }
                    catch (Exception)
                    {
                    }
                }

                string messageStatutoryLanguageChange = String.Format(SolTr.Translate("This change will modify the object’s statutory language to {0}."), cultureName);
                // For a clear, the change message is replaced by the clearing message.
                if (iCulture == 0)
                {
                    messageStatutoryLanguageChange = String.Format(SolTr.Translate("This change will clear the object’s statutory language."), cultureName);
                }

                string sqlAutomatedTranslationCheck = "";
                // Same single-row existence check as in ResetLeadLanguage, against the first
                // selected object and the culture worked out above.
                if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    sqlAutomatedTranslationCheck = "SELECT TOP 1 REFSTR FROM ALFA_INSTANCE_VOC_AUTO WHERE A_REF = '" + ArrayLanguage[0].ToString() + "' AND CULTURE =" + iTempCulture;
                }
                else
                {
                    sqlAutomatedTranslationCheck = "SELECT REFSTR FROM ALFA_INSTANCE_VOC_AUTO WHERE A_REF = '" + ArrayLanguage[0].ToString() + "' AND CULTURE =" + iTempCulture + " AND ROWNUM < 2";
                }

                //In AUTO.
                AlfaDataSet rows = Cntx.ModelSource.GetDataSetSql(sqlAutomatedTranslationCheck);
                if (rows.Count > 0)
                {
                    messageStatutoryLanguageChange = messageStatutoryLanguageChange + " " + string.Format(SolTr.Translate("The automated translations for {0} will not be changed unless you explicitly validate the associated texts in the relevant object editor."), cultureName);
                }
                messageStatutoryLanguageChange = messageStatutoryLanguageChange + " " + SolTr.Translate("Do you want to continue?");

                anInfo.NextOperation = ButtonOperation.YesNo;
                anInfo.ShowConfirmation = true;
                AlfaButton boYesNo = new AlfaButton();
                boYesNo.XmlDef = anInfo.Button.XmlDef;
                boYesNo.Operation = anInfo.Button.Operation;
                boYesNo.ConfirmMessage = messageStatutoryLanguageChange;
                boYesNo.Name = anInfo.Button.Name;
                anInfo.Button = boYesNo;
                anInfo.Name = "ChangeLeadLanguageOK";
            }
        }
    }
}
