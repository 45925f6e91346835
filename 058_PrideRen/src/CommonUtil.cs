/*
 * Static helpers for a model-driven solution layer: stereotype and caption translation, version
 * strings, hierarchical level IDs with sortable padded keys, creation and update stamps,
 * unique-key and date-range checks, HTML snapshot reports, tree-shaped and class-grouped data
 * sets, filters that hide retired objects, filling row stereotypes, and HTML app links. The class
 * holds no fields, so no state is shared between calls; each method works on the context, model
 * source, instance, query or data set passed in. Some methods depend on others: CreateLevelID
 * finds the highest sibling by sorting on LevelIDNum, which UpdateLevelIDNum and GetLevelIDNum
 * keep filled. SetCreateInfo ends by calling SetUpdateInfo. SetRowStereotypesFromInstanceLoad
 * first bulk-loads instances through LoadDataSetInstances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Drawing;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using System.IO;
using System.Text;
using System.Web;

namespace PrideRen
{
    /// <summary>
    /// Every member is static and the class declares no fields, so each call reads and writes only
    /// the objects the caller hands in.
    /// </summary>
    public class CommonUtil
    {
        #region stereotype

        /// <summary>
        /// Translates the column named "Stereotype" through the model source, returning without
        /// change when AlfaDataSet.IsNullOrEmpty reports the set or when that column is absent, so
        /// callers may pass any data set.
        /// </summary>
        public static void TranslateStereotype(IAlfaContext aCntx, AlfaDataSet ds)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds)) return;
            if (ds.GetColIndex("Stereotype") == -1) return;
            ds.TranslateStereotype(aCntx.ModelSource, "", "Stereotype");
        }

        /// <summary>
        /// Works like the previous overload, but the stereotype column is named by aStereotypeCol.
        /// </summary>
        public static void TranslateStereotype(IAlfaContext aCntx, AlfaDataSet ds, string aStereotypeCol)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds)) return;
            if (ds.GetColIndex(aStereotypeCol) == -1) return;
            ds.TranslateStereotype(aCntx.ModelSource, "", aStereotypeCol);
        }

        #endregion

        public static Color GetClassBgColor(IAlfaContext aCntx, string aClassName)
        {
            return aCntx.ModelSource.Solution.GetClassBackgroundColor(aClassName);
        }

        /// <summary>
        /// Resolves the class of aRef to its name through the context and then asks the solution
        /// for that class's background color, so the result matches GetClassBgColor for the same
        /// class name.
        /// </summary>
        public static Color GetClassColor(IAlfaContext aCntx, AlfaReference aRef)
        {
            return aCntx.ModelSource.Solution.GetClassBackgroundColor(aCntx.GetClassName(aRef));
        }

        /// <summary>
        /// Foreground counterpart of GetClassBgColor, also read from the solution by class name.
        /// </summary>
        public static Color GetClassTextColor(IAlfaContext aCntx, string aClassName)
        {
            return aCntx.ModelSource.Solution.GetClassForegroundColor(aClassName);
        }

        /// <summary>
        /// Any colon, wherever it stands, counts as the mark of an already qualified profile name:
        /// "Risk" becomes "Generic_Profile:Risk", while "Custom:Risk" is returned unchanged.
        /// </summary>
        public static string GetObjectProfileName(string aName)
        {
            if (aName.IndexOf(":") == -1) return "Generic_Profile:" + aName;
            return aName;
        }

        /// <summary>
        /// Builds "PersonName PersonFirstName (Name)" from the model source's user; parts that are
        /// empty still leave their separators, e.g. " (x)" when both person names are empty.
        /// </summary>
        public static string GetUserFullName(IAlfaContext aCntx)
        {
            var user = aCntx.ModelSource.User;
            string str = user.PersonName;
            str += " " + user.PersonFirstName;
            str += " (" + user.Name + ")";
            return str;
        }

        /// <summary>
        /// Joins TechName and EMail of the model source's user with one space.
        /// </summary>
        public static string GetUserAttributes(IAlfaContext aCntx)
        {
            var user = aCntx.ModelSource.User;
            string str = user.TechName;
            str += " " + user.EMail;
            return str;
        }

        #region version

        /// <summary>
        /// Returns "" when the class has no Version property or the stored value is empty;
        /// otherwise it delegates to the class overload, which appends ".1" and enforces the
        /// property's size.
        /// </summary>
        public static string CreateNextVersionString(IAlfaContext aCntx, AlfaInstance anInst)
        {
            if (anInst.Class.GetProperty("Version") == null) return "";
            string ver = aCntx.GetStrValue(anInst, "Version");
            if (ver == "") return ver;
            return CreateNextVersionString(aCntx, anInst.Class, ver);
        }

        public static string CreateNextVersionString(IAlfaContext aCntx, AlfaClass aClass, string aStr)
        {
            AlfaProperty prop = aClass.GetProperty("Version");
            if (prop == null) return "";
            if (aStr == "") return aStr;
            aStr += ".1";
            if (aStr.Length >= prop.Size)
                throw new AlfaSolutionException(string.Format(Tr.Translate("The Version attribute of {0} has an invalid length."),
                                                             Tr.TranslateMM(aClass.Caption)));
            return aStr;
        }

        /// <summary>
        /// Derives an earlier version string from aStr; it returns "" when the class has no Version
        /// property, and returns an empty input unchanged.
        /// </summary>
        public static string CreatePreviousVersionString(IAlfaContext aCntx, AlfaClass aClass, string aStr)
        {
            AlfaProperty prop = aClass.GetProperty("Version");
            if (prop == null) return "";
            if (aStr == "") return aStr;

            string res = aStr;   // unmodified version will be assigned if there is no other variant

            // Splits on '.', e.g. "2.3" gives ["2","3"]; a string with a single part such as "3"
            // skips the search and ends as "3 Prev".
            AlfaStrArray strArr = new AlfaStrArray(aStr, '.');
            if (strArr.Count > 1) // a secondary version should be stripped
            {
                // searching for the version number, starting from the end:
                // possibly in form A.1.1.1
                // so, the version we have to change should has the index 3. Else 2, else 1
                for (int i = strArr.Count - 1; i >= 0; i--)
                {
                    int i1;
                    // Walks from the last part to the left. Trace for "2.3": at i=1, "3" is
                    // lowered to 2, but it is the last part, so nothing is replaced and res stays
                    // "2.3"; at i=0, "2" is lowered to 1, the part after it is cut, and "1" is
                    // appended, giving "1.1". A part of 0 would drop to -1 and is skipped, so the
                    // search moves further left.
                    bool res1 = Int32.TryParse(strArr[i], out i1);
                    if (!res1) break; // the item in array can not be converted to number. The last number found already the last part of the version presented in string
                    i1 -= 1; // 2.1 - the previous version - 2.0
                    if (i1 >= 0)
                    {
                        // Only when later parts follow the changed number are they cut off, the
                        // part replaced by the lowered number, and ".1" appended; e.g. "A.2.1" becomes
                        // "A.1.1" at i=1.
                        if (strArr.Count - i > 1)
                        {
                            strArr.RemoveRange(i + 1, strArr.Count - i - 1);
                            strArr[i] = i1.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            strArr.Add("1");
                        }
                        res = strArr.ToDelimeterString(".");
                        // The first change ends the search; an unchanged result lets the next part
                        // to the left be tried.
                        if (res != aStr) break;
                    }
                }
            }


            if (res == aStr)   // the issue: we could not find a previous version - there is no anything to change. 
                               // moreover, if there is no change, the version number could not be changed, and we can not save the object
               res = aStr + " Prev";

            // Checked last, against the length of the input: when the stored version already
            // reaches the Version property's Size, the input is returned as it is, overriding both
            // a lowered value and the " Prev" suffix.
            if (aStr.Length >= prop.Size) res = aStr;

            return res;
        }

        #endregion

        /// <summary>
        /// Builds a new array on each call holding the three listed class names, so a caller may
        /// change it without affecting later calls.
        /// </summary>
        public static AlfaStrArray GetClassesToBeDeployed()
        {
            return new AlfaStrArray("Application,Component,Platform", ',');
        }

        #region sql handling

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. it's
        /// becomes it''s.
        /// </summary>
        public static string GetSqlStr(string aStr)
        {
            return aStr.Replace("'", "''");
        }

        /// <summary>
        /// Produces four LIKE conditions on aProp, one per line: the whole text matches the
        /// pattern, it starts with it, its last line after a CR LF matches it, or a line between
        /// two CR LFs matches it. No operator joins the lines here, so the caller must place them
        /// inside a combining expression. The pattern passes through AlfaSql.GetSqlString in each
        /// case.
        /// </summary>
        public static string GetSearchInTextSql(string aProp, string aPattern)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(aProp + " LIKE '" + AlfaSql.GetSqlString(aPattern) + "' ");
            builder.AppendLine(aProp + " LIKE '" + AlfaSql.GetSqlString(aPattern) + "%' ");
            builder.AppendLine(aProp + " LIKE '%\r\n" + AlfaSql.GetSqlString(aPattern) + "' ");
            builder.AppendLine(aProp + " LIKE '%\r\n" + AlfaSql.GetSqlString(aPattern) + "\r\n%'");
            return builder.ToString();
        }

        #endregion sql handling


        #region LevelId

        /// <summary>
        /// Assigns a hierarchical LevelID to the object behind aRef. A root (empty BelongsTo) gets
        /// the next number among root business processes of the same Model; a child gets its
        /// parent's LevelID plus the next number among the parent's ConsistsOf children. Both cases
        /// sort by LevelIDNum so that the last row holds the highest number, which requires that
        /// key to be filled on the existing objects. Any exception is caught by the outer catch and
        /// is not reported to the caller.
        /// </summary>
        public static void CreateLevelID(IAlfaContext cntx, AlfaReference aRef)
        {
            try
            {
                AlfaReference belongsTo = (AlfaReference)cntx.GetRefValue(aRef, "BelongsTo");

                if (belongsTo.IsEmpty)
                {
                    // getting the model
                    AlfaReference model = (AlfaReference)cntx.GetRefValue(aRef, "Model");
                    // Without a Model there is no scope to count within, so no LevelID is written.
                    if (model.IsEmpty) return;
                    AlfaSql sql = new AlfaSql("BusinessProcess", "LevelIDNum,LevelID", "LevelIDNum");
                    // Prefix-notation filter: objects in the same Model whose BelongsTo is empty.
                    sql.Where = "(AND Model CONTAINS '" + model + "' BelongsTo IS NULL)";
                    AlfaStrArray arr = cntx.GetDataSet(sql).GetColumnStrArray("LevelID", false);
                    string newStr = "1";
                    if (arr.Count > 0)
                    {
                        // for the root objects: searching for the maximal number
                        newStr = arr[arr.Count - 1];
                        // Example: roots "1", "2" and "3", sorted by LevelIDNum, leave "3" last,
                        // so the new root gets "4". When there are no roots the value is "1". When
                        // the last value does not parse, Int32.Parse throws before assigning,
                        // intVal stays 1, and the new root gets "1".
                        int intVal = 1;
                        try
                        {
                            intVal = Int32.Parse(newStr);
                            intVal++;
                        }
                        catch { }
                        newStr = intVal.ToString();
                    }
                    cntx.PutValue(aRef, "LevelID", newStr);
                    return;
                }

                // The parent's LevelID is read before its instance is looked up; if the instance
                // is missing, nothing is written.
                string belongsToLevelID = cntx.GetStrValue(belongsTo, "LevelID");
                AlfaInstance belongsToInst = cntx.GetInstance(belongsTo);
                if (belongsToInst == null) return;

                AlfaRefArray children = cntx.GetRefArrayValue(belongsToInst, "ConsistsOf");
                AlfaStrArray arr1 = cntx.GetDataSet(children, "LevelID,LevelIDNum", "LevelIDNum").GetColumnStrArray("LevelID", false);
                // A parent "2.3" with no children gives its first child "2.3.1".
                if (arr1.Count == 0)
                {
                    belongsToLevelID += ".1";
                    cntx.PutValue(aRef, "LevelID", belongsToLevelID);
                    return;
                }

                // Only the last dot-separated part of the highest child is used: a last child
                // "2.3.4" gives "2.3.5". A non-numeric last part makes Int32.Parse throw, and the
                // outer catch leaves the LevelID unset.
                AlfaStrArray strArr = new AlfaStrArray(arr1[arr1.Count - 1], '.');
                if (strArr.Count > 0)
                {
                    int n = Int32.Parse(strArr[strArr.Count - 1]);
                    n++;
                    belongsToLevelID += "." + n.ToString();
                    cntx.PutValue(aRef, "LevelID", belongsToLevelID);
                }
            }
            catch { }
        }

        /// <summary>
        /// Stores the sortable key of the instance's LevelID in LevelIDNum, writing "000" when
        /// LevelID is absent or undefined. This overload works directly on an AlfaInstance; the
        /// overload taking a reference goes through the context.
        /// </summary>
        public static void UpdateLevelIDNum(AlfaInstance anInst)
        {
            string s = "";
            AlfaValue v = anInst.GetValue("LevelID");
            if (v != null)
                if (v.Defined()) s = v.ToString();

            if (s == "")
            {
                anInst.PutValue("LevelIDNum", "000");
                return;
            }

            string num = GetLevelIDNum(s);
            anInst.PutValue("LevelIDNum", num);
        }

        /// <summary>
        /// Left-pads each dot-separated part to four characters and concatenates the parts, so
        /// string order follows numeric order: "2.10" gives "00020010", which sorts after
        /// "00020009" from "2.9". Parts of four or more characters are kept whole, so this ordering
        /// holds for numbers of up to four digits.
        /// </summary>
        public static string GetLevelIDNum(string aLevelID)
        {
            AlfaStrArray strArr = new AlfaStrArray(aLevelID, '.');
            string res = "";
            for (int i = 0; i < strArr.Count; i++)
            {
                string str = strArr[i];
                while (str.Length < 4) str = "0" + str;
                res += str;
            }
            return res;
        }

        /// <summary>
        /// Computes the same key as GetLevelIDNum, with the padding loop repeated inline, and reads
        /// and writes through the context for a reference; an empty LevelID gives "000".
        /// </summary>
        public static void UpdateLevelIDNum(IAlfaContext cntx, AlfaReference aRef)
        {
            string s = cntx.GetStrValue(aRef, "LevelID");
            if (s == "")
            {
                cntx.PutValue(aRef, "LevelIDNum", "000");
                return;
            }

            AlfaStrArray strArr = new AlfaStrArray(s, '.');
            string res = "";
            for (int i = 0; i < strArr.Count; i++)
            {
                string str = strArr[i];
                while (str.Length < 4) str = "0" + str;
                res += str;
            }
            cntx.PutValue(aRef, "LevelIDNum", res);
        }

        #endregion LevelId

        #region Information about creation

        /// <summary>
        /// An unset creation date reads as DateTime.MinValue, and only that value counts as new.
        /// </summary>
        public static bool IsNew(IAlfaContext cntx, AlfaReference aRef)
        {
            DateTime dt = cntx.GetDateTimeValue(aRef, CommonNames.Name_CreationDate);
            if (dt != DateTime.MinValue) return false;
            return true;
        }

        /// <summary>
        /// Stamps the creation date (today, without time) and the creator only when no creation
        /// date is recorded; unlike SetCreateInfo, it does not also write update info. The context
        /// must be an AlfaContext, because its ModelSource is reached through that cast.
        /// </summary>
        public static void SetCreateInfoIfNew(IAlfaContext cntx, AlfaReference aRef)
        {
            DateTime dt = cntx.GetDateTimeValue(aRef, CommonNames.Name_CreationDate);
            if (dt != DateTime.MinValue) return;

            AlfaInstance anInst = (cntx as AlfaContext).ModelSource.GetActualInstance(aRef);
            if (anInst == null) return;
            DateTime today = DateTime.Today;
            anInst.PutValue(CommonNames.Name_CreationDate, today);
            string str = cntx.GetCurrentUserName();
            // An empty current user name is replaced by a fixed fallback name, so CreatedByUser is
            // never left empty here.
            if (str == "")
                str = "BRIRITOR";
            anInst.PutValue(CommonNames.Name_CreatedByUser, str);
        }

        public static void SetCreateInfo(IAlfaContext cntx, AlfaReference aRef)
        {
            AlfaInstance anInst = (cntx as AlfaContext).ModelSource.GetActualInstance(aRef);
            if (anInst != null)
                SetCreateInfo(cntx, anInst);
        }

        /// <summary>
        /// Overwrites the creation date and creator unconditionally, then calls SetUpdateInfo, so a
        /// fresh object also carries matching update stamps.
        /// </summary>
        public static void SetCreateInfo(IAlfaContext cntx, AlfaInstance anInst)
        {
            DateTime today = DateTime.Today;
            anInst.PutValue(CommonNames.Name_CreationDate, today);
            string str = cntx.GetCurrentUserName();
            if (str == "")
                str = "BRIRITOR";
            anInst.PutValue(CommonNames.Name_CreatedByUser, str);
            SetUpdateInfo(cntx, anInst);
        }

        public static void SetUpdateInfo(IAlfaContext cntx, AlfaReference aRef)
        {
            AlfaInstance anInst = (cntx as AlfaContext).ModelSource.GetActualInstance(aRef);
            if (anInst != null)
                SetUpdateInfo(cntx, anInst);
        }

        /// <summary>
        /// Sets UpdateDate to today. When a current user exists, it also writes LastUpdate as
        /// "&lt;short date&gt; &lt;short time&gt; by &lt;user&gt;" in the current culture's formats
        /// and adds that line to ChangeHistory; with no current user, only UpdateDate is written.
        /// </summary>
        public static void SetUpdateInfo(IAlfaContext cntx, AlfaInstance anInst)
        {
            DateTime today = DateTime.Today;
            anInst.PutValue(CommonNames.Name_UpdateDate, today);

            AlfaUser user = cntx.GetCurrentUser();
            DateTime time = DateTime.Now;
            string chg = time.ToShortDateString() + " " + time.ToShortTimeString();

            if (user != null)
            {
                string str = cntx.GetCurrentUserName();
                if (str != "")
                    chg += " by " + str;
                else
                    chg += " by " + "BRIRITOR";
                anInst.PutValue("LastUpdate", chg);

                // A missing ChangeHistory value (null) leaves the history untouched, and an
                // undefined one is set to just the new stamp.
                AlfaTextValue val = anInst.GetTextValue("ChangeHistory");

                if (val != null)
                {
                    if (val.Defined())
                    {
                        AlfaStrArray strArr = new AlfaStrArray();
                        strArr.Set(val.Datum);
                        // The existing history is loaded into an array and searched for an entry
                        // equal to the new stamp; when one exists nothing is added, so several
                        // saves with identical stamp text add a single line. New entries go first,
                        // separated by CR LF.
                        if (strArr.IndexOf(chg) == -1)
                        {
                            chg += "\r\n" + val.Datum;
                            anInst.PutValue("ChangeHistory", chg);
                        }
                    }
                    else
                        anInst.PutValue("ChangeHistory", chg);
                }
            }
        }

        #endregion

        /// <summary>
        /// Enforces that the combination of the comma-separated properties in aPropStr is unique
        /// within the instance's class. It builds a prefix AND filter such as (AND Code = 'A1'
        /// Number = 7 ) and queries the class. It passes when no row matches or when the single
        /// match is aRef itself. It throws when the instance does not exist, when a property is
        /// unknown, or when a key value is undefined.
        /// </summary>
        public static void CheckKey(IAlfaContext cntx, AlfaReference aRef, string aPropStr)
        {
            AlfaModelSource ms = (cntx as AlfaContext).ModelSource;
            AlfaInstance anInst = ms.GetActualInstance(aRef);
            if (anInst == null) throw new AlfaSolutionException(Tr.Translate("The instance does not exist."));
            AlfaStrArray propStrArr = new AlfaStrArray(aPropStr, ',');
            AlfaClass aClass = anInst.Class;
            AlfaSql sql = new AlfaSql(aClass.Name, aPropStr);
            string str = "(AND ";
            for (int i = 0; i < propStrArr.Count; i++)
            {
                AlfaProperty prop = aClass.GetProperty(propStrArr[i]);
                if (prop == null) throw new AlfaSolutionException(string.Format(Tr.Translate("The property {0} does not exist."), propStrArr[i]));
                AlfaValue val = anInst.GetValue(propStrArr[i]);
                if (!val.Defined()) throw new AlfaSolutionException(Tr.Translate("The class key cannot be checked. The value is undefined."));
                // String values are quoted, with single quotes doubled by GetSqlStr, and integers
                // are written as their text; properties of any other type add no condition, so the
                // check then rests on the remaining properties.
                switch (prop.Type)
                {
                    case AlfaValueType.String: // The value type String:
                        {
                            string strVal = val.ToString();
                            str += propStrArr[i] + " = '" + CommonUtil.GetSqlStr(strVal) + "' ";
                        } break;

                    case AlfaValueType.Integer: // The value type Integer:
                        {
                            str += propStrArr[i] + " = " + val.ToString() + " ";
                        } break;
                }
            }
            str += ")";
            sql.Where = str;
            AlfaDataSet ds = ms.GetDataSet(sql);
            if (ds.Count == 0) return;
            AlfaRefArray refArr = ds.GetRowsReferences(); 
            // Two or more matching rows, or one matching row that is a different object, count as
            // a duplicate key.
            if ((refArr.Count > 1) || !refArr.Contains(aRef))
                throw new AlfaSolutionException(Tr.Translate("Unique key violation: ") + aPropStr);
        }

        #region Solution report

        /// <summary>
        /// Stores the HTML rendering of ds as a new Snapshot instance and returns its reference, or
        /// AlfaReference.Empty when the model has no Snapshot class. As a side effect, the caller's
        /// ds.Caption gets " (Snapshot &lt;date&gt; &lt;time&gt;)" appended, and that caption
        /// becomes the snapshot's Name. aSemRef is stored as text in ObjectID and aType in Type.
        /// </summary>
        public static AlfaReference CreateSnapshot(IAlfaContext aCntx, AlfaReference aSemRef, 
                                                   AlfaDataSet ds, string aType)
        {
            AlfaModelSource ms = (aCntx as AlfaContext).ModelSource;

            AlfaClass snapClass = ms.FindClassByName("Snapshot");
            if (snapClass == null) return AlfaReference.Empty;
            // Reserves one id for the class and creates the instance in memory; it reaches the
            // database only through InsertInstancesIntoDatabase at the end.
            int n = ms.ReserveInstanceId(snapClass, 1);
            AlfaInstance anInst = snapClass.CreateInstance(n);

            DateTime today = DateTime.Today;
            DateTime time = DateTime.Now;
            ds.Caption = ds.Caption + " (Snapshot " + time.ToShortDateString() + " " + time.ToShortTimeString() + ")";
            aCntx.PutValue(anInst, CommonNames.Name_Name, ds.Caption);
            aCntx.PutValue(anInst, CommonNames.Name_ObjectID, aSemRef.ToString());
            aCntx.PutValue(anInst, CommonNames.Name_Date, today);
            aCntx.PutValue(anInst, CommonNames.Name_Type, aType);

            PORenderSettings rprtSettings = new PORenderSettings();
            AlfaDataSetHtmlWriter writer = new AlfaDataSetHtmlWriter(aCntx.ModelSource, rprtSettings);
            MemoryStream memStream = new MemoryStream();
            // A StreamWriter created with Encoding.Unicode writes a byte order mark first, which
            // lets the StreamReader below detect UTF-16 without being told the encoding.
            TextWriter txtWriter = new StreamWriter(memStream, Encoding.Unicode);

            writer.WriteHtml(txtWriter, ds);
            txtWriter.Flush();
            StreamReader reader = new StreamReader(memStream);
            // The position must return to 0 after Flush; otherwise ReadToEnd would start at the
            // end of the stream and return an empty string.
            memStream.Position = 0;
            string str = reader.ReadToEnd();
            txtWriter.Close();
            aCntx.PutValue(anInst, CommonNames.Name_Text, str);
            AlfaInstArray arr = new AlfaInstArray();
            arr.Add(anInst);
            ms.InsertInstancesIntoDatabase(arr);
            return anInst.Reference;
        }

        /// <summary>
        /// Builds a complete HTML page from snapshot rows. The head holds the data set header
        /// markup, and the body is wired to page script handlers and starts with an export link.
        /// For each row, a non-empty Description is HTML-encoded inside a table, and the Text
        /// column is written unencoded, as markup.
        /// </summary>
        public static string CreateSnapshotReport(IAlfaContext aCntx, AlfaDataSet ds)
        {
            MemoryStream stream = null;
            try
            {
                PORenderSettings rprtSettings = new PORenderSettings();
                AlfaDataSetHtmlWriter writer = new AlfaDataSetHtmlWriter(aCntx.ModelSource, rprtSettings);

                stream = new MemoryStream();
                StreamWriter sw = new StreamWriter(stream, Encoding.Unicode);
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine("<title>Briritor Export</title>");
                sw.WriteLine(AlfaDataSetHtmlWriter.GetDataSetHeader(aCntx.ModelSource));
                sw.WriteLine("</head>");
                sw.WriteLine("");

                sw.WriteLine("<body onload='SolutionReportAdjustSize()' onresize='SolutionReportAdjustSize()' onclick='SolutionReportClick()'>");
                sw.WriteLine("<a style='font-family:Verdana;font-size:8pt;' href='AlfaProg?Export=1-1-0'>Export Snapshots</a>");
                sw.WriteLine("<br/><br/>");

                for (int i = 0; i < ds.Count; i++)
                {
                    string str = ds.GetString(i, CommonNames.Name_Description);
                    if (str != "")
                    {
                        str = System.Net.WebUtility.HtmlEncode(str);
                        sw.WriteLine("<table width='100%' border=0>");
                        sw.WriteLine("<tr><td style='font-family:Verdana;font-size:8pt;'>" + str + "</td></tr>");
                        sw.WriteLine("</table>");
                    }
                    str = ds.GetString(i, CommonNames.Name_Text);
                    sw.WriteLine(str);
                    sw.WriteLine("<br/><br/>");
                }

                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
                sw.Flush();

                StreamReader rd = new StreamReader(stream);
                stream.Position = 0;
                return rd.ReadToEnd();
            }
            finally
            {
                // The finally block closes the memory stream even when writing throws; the
                // StreamWriter is not closed on its own.
                if (stream != null)
                    stream.Close();
            }
        }

        #endregion Solution report

        #region tree data tree dataset

        /// <summary>
        /// Flattens a tree of aClassName objects, starting at roots and following aChildProps, into
        /// a data set with one Name column whose rows appear depth-first. Sort properties that are
        /// not shown are fetched as well, so the tree nodes can be sorted by them. Example: show
        /// "Name,Version" with sort "Date" fetches "Name,Version,Date" and gives sortIndexes [2].
        /// </summary>
        public static AlfaDataSet CreateTreeDataSet(IAlfaContext aCntx, string aClassName, string aChildProps, 
                                  string aShowProps, string aSortProps, AlfaRefArray roots)
        {
            AlfaStrArray showPropsStrArr = new AlfaStrArray(aShowProps, ',');
            // To sort after the column, we have to create the column before...
            AlfaStrArray sortPropsStrArr = new AlfaStrArray(aSortProps, ',');
            for (int i = 0; i < sortPropsStrArr.Count; i++)
            {
                if (showPropsStrArr.IndexOf(sortPropsStrArr[i]) == -1)
                    showPropsStrArr.Add(sortPropsStrArr[i]);
            }
            AlfaIntArray sortIndexes = new AlfaIntArray();
            for (int i = 0; i < sortPropsStrArr.Count; i++)
            {
                // The indexes refer to positions in the fetched property list that is passed to
                // AddClassEntry.
                int idx = showPropsStrArr.IndexOf(sortPropsStrArr[i]);
                if (idx >= 0) sortIndexes.Add(idx);
            }

            AlfaDataTree tree = new AlfaDataTree();
            tree.AddClassEntry(aClassName, aChildProps, showPropsStrArr.ToCommaString());
            aCntx.GetDataTree(roots, tree);
            AlfaDataSet ds = aCntx.CreateDataSet("", "");
            ds.AddColumn("Name", AlfaValueType.String, false); // sorting is done by the column 0.
            // Resetting to the caller's show list keeps sort-only properties out of the row text.
            showPropsStrArr = new AlfaStrArray(aShowProps, ',');
            // Roots keep the order in which the tree returns them; only child lists are sorted.
            for (int i = 0; i < tree.Roots.Count; i++)
                FillDataSetFromTreeNode(tree.Roots[i], ds, showPropsStrArr, sortIndexes, 0);

            return ds;
        }

        /// <summary>
        /// Adds one row for the node and then recurses into its children at level+1. The single
        /// cell carries two texts after the indent: the datum joins the defined raw values, and the
        /// translated text joins the translated text of every value present, defined or not.
        /// </summary>
        static void FillDataSetFromTreeNode(AlfaDataTreeNode aNode, AlfaDataSet dsTmp, AlfaStrArray aShowProps, AlfaIntArray aSortIndexes, int level)
        {
            AlfaDataSetRow newRow = dsTmp.AddEmptyRow();
            newRow.Reference = aNode.Reference;

            string str = "";
            // Each level adds ". . ", so level 2 starts with ". . . . ".
            for (int i = 0; i < level; i++)
                str += ". . ";
            string str1 = str;

            for (int i = 0; i < aShowProps.Count; i++)
            {
                AlfaValue val = aNode.GetValue(aShowProps[i]);
                // A shown property missing on the node adds no text.
                if (val != null)
                {
                    if (val.Defined())
                        str += " " + val.ToString();
                    str1 += " " + val.ToTranslatedString();
                }
            }
            newRow[0].Set(new AlfaStrValue(str, str1));

            if (aNode.Nodes != null)
            {
                // Sorts the children in place before recursing, so the tree passed in is changed
                // as well.
                if (aSortIndexes.Count != 0) aNode.Nodes.Sort(aSortIndexes);
                for (int i = 0; i < aNode.Nodes.Count; i++)
                    FillDataSetFromTreeNode(aNode.Nodes[i], dsTmp, aShowProps, aSortIndexes, level + 1);
            }
        }

        #endregion tree data tree dataset



        /// <summary>
        /// True only when a control bound to aProperty exists and is both visible and enabled.
        /// </summary>
        public static bool IsPropertyControlAvailable(IAlfaView aView, string aProperty)
        {
            IAlfaControl ctrl = aView.FindControlByProperty(aProperty);
            if (ctrl != null)
                if (ctrl.Visible && ctrl.Enabled) return true;
            return false;
        }

        /// <summary>
        /// Checks the date range only when both date controls are available on the view, so hidden
        /// or disabled fields are not checked.
        /// </summary>
        public static void CheckDates(IAlfaContext aCntx, IAlfaView aView, string aStartProp, string anEndProp)
        {
            if (IsPropertyControlAvailable(aView, aStartProp) && IsPropertyControlAvailable(aView, anEndProp))
                CheckDates(aCntx, aView.BaseReference, aStartProp, anEndProp);
        }

        #region dates
        /// <summary>
        /// Requires the start date to be strictly before the end date, so equal dates throw. It
        /// returns quietly when the class or either property is not found, or when either date is
        /// unset (MinValue). The message names both properties by caption.
        /// </summary>
        public static void CheckDates(IAlfaContext aCntx, AlfaReference aRef, string aStartProp, string anEndProp)
        {
            AlfaClass aClass = aCntx.ModelSource.FindClassById(aRef.ClassId);
            if (aClass == null) return;
            AlfaProperty aProp1 = aClass.GetProperty(aStartProp);
            AlfaProperty aProp2 = aClass.GetProperty(anEndProp);
            if ((aProp1 == null) || (aProp2 == null)) return;
            DateTime dt1 = aCntx.GetDateTimeValue(aRef, aStartProp);
            DateTime dt2 = aCntx.GetDateTimeValue(aRef, anEndProp);
            if ((dt1 == DateTime.MinValue) || (dt2 == DateTime.MinValue)) return;
            if (dt1 >= dt2)
                throw new AlfaSolutionException(
                    string.Format(Tr.Translate("Value of attribute {0} must be less than value of attribute {1}."),
                    aCntx.GetPropertyCaption(aClass, aProp1), aCntx.GetPropertyCaption(aClass, aProp2)));
        }

        /// <summary>
        /// Works like the four-argument overload, except that equal dates pass; only a start after
        /// the end throws.
        /// </summary>
        public static void CheckDates(IAlfaContext aCntx, AlfaReference aRef, string aStartProp, string anEndProp, string anAppendErrorMsg)
        {
            AlfaClass aClass = aCntx.ModelSource.FindClassById(aRef.ClassId);
            if (aClass == null) return;
            AlfaProperty aProp1 = aClass.GetProperty(aStartProp);
            AlfaProperty aProp2 = aClass.GetProperty(anEndProp);
            if ((aProp1 == null) || (aProp2 == null)) return;
            DateTime dt1 = aCntx.GetDateTimeValue(aRef, aStartProp);
            DateTime dt2 = aCntx.GetDateTimeValue(aRef, anEndProp);
            if ((dt1 == DateTime.MinValue) || (dt2 == DateTime.MinValue)) return;
            if (dt1 > dt2)
                throw new AlfaSolutionException(
                    string.Format(Tr.Translate("Value of attribute {0} must be less than value of attribute {1}."),
                    aCntx.GetPropertyCaption(aClass, aProp1), aCntx.GetPropertyCaption(aClass, aProp2)));
        }
        #endregion dates

        /// <summary>
        /// Requires the view to be an AlfaView. Controls whose definition type is not "Edit" are
        /// removed while walking backwards, so RemoveAt never shifts an element still to be
        /// visited.
        /// </summary>
        public static AlfaControlArray GetAllEditControls(IAlfaView aView)
        {
            AlfaControlArray arr = (aView as AlfaView).GetAllControls();
            for (int i = arr.Count - 1; i >= 0; i--)
            {
                if (arr[i].ControlDef.Type != "Edit")
                    arr.RemoveAt(i);
            }
            return arr;
        }

        /// <summary>
        /// Adds one "Property like 'text'" condition for each edit control that has a property name
        /// in Parameters and non-empty Data, separated by single spaces, e.g. "Name like 'Ord%'
        /// Code like 'A'". No operator is placed between the conditions.
        /// </summary>
        public static string GetSelectorSearchStr(IAlfaView aView)
        {
            AlfaControlArray arr = GetAllEditControls(aView);

            string res = "";
            for (int i = 0; i < arr.Count; i++)
            {
                AlfaControl aCtrl = arr[i];
                if ((aCtrl.Parameters == "") || (aCtrl.Data == null) || (aCtrl.Data == "")) continue;
                if (res != "") res += " ";
                res += aCtrl.Parameters + " like '" + AlfaSql.GetSqlString(aCtrl.Data) + "'";
            }
            return res;
        }

        /// <summary>
        /// Chooses the properties to show for a class in this order: the image properties of the
        /// default class settings, then the first String property among the class's global
        /// properties, then "Name".
        /// </summary>
        public static string GetDefaultShowProps(IAlfaContext aCntx, string aClassName)
        {
            AlfaClassSettings settings = aCntx.ModelSource.ViewManager.GetDefaultClassSettings(aClassName);
            if ((settings != null) && (settings.ImageProperties != ""))
                return settings.ImageProperties;

            AlfaClass aClass = aCntx.ModelSource.FindClassByName(aClassName);
            if (aClass != null)
            {
                for (int i = 0; i < aClass.GlobalProperties.Count; i++)
                {
                    AlfaProperty prop = aClass.GlobalProperties[i];
                    if (prop.Type == AlfaValueType.String)
                        return prop.Name;
                }
            }
            return "Name";
        }

        #region release status
        /// <summary>
        /// Rejects a status change the current user may not make. The check is skipped when the
        /// solution option is off, for master users, for new instances, and when the status is
        /// unchanged; otherwise the new Status must appear in the object's allowed status set from
        /// the release status manager.
        /// </summary>
        public static void CheckReleaseStatus(IAlfaContext aCntx, AlfaReference aRef, string anOldStatus)
        {
            SolutionOptions options = SolutionOptionsManager.GetOptions(aCntx);
            if (!options.CheckReleaseStatus) return;
            if (aCntx.ModelSource.User.IsMaster) return;
            if (aCntx.IsInstanceNew(aRef)) return;
            string str = aCntx.GetStrValue(aRef, CommonNames.Name_Status, false);
            if (anOldStatus == str) return;
            if (aCntx.ReleaseStatusManager.GetObjectStatusSet(aRef).IndexOf(str) == -1)
                throw new AlfaSolutionException(Tr.Translate("You do not have the access permissions required to set the release status to ") + str);
        }

        #endregion release status

        #region merge columns

        /// <summary>
        /// Appends each row's class caption, or its stereotype caption, to anImageColumn. A helper
        /// column named anImageColumn+"_Class" is filled per row and then joined with the format
        /// "{col} ({col_Class})", so "Order 7" in a business process row becomes "Order 7 (Business
        /// Process)". A null ds does nothing.
        /// </summary>
        public static void MergeImageWithClassCaption(IAlfaContext aCntx, AlfaDataSet ds, string anImageColumn)
        {
            if (ds == null) return;
            string resCol = anImageColumn + "_Class";
            ds.AddColumn(resCol, AlfaValueType.String, false);
            for (int i = 0; i < ds.Count; i++)
                ds.SetValue(i, resCol, GetClassTrCaption(aCntx, ds[i].Reference, ds[i].Stereotype));

            ds.JoinColumnsFormat(anImageColumn + "," + resCol, anImageColumn, "{" + anImageColumn + "} ({" + resCol + "})");
        }

        #endregion  merge columns

        #region translation



        /// <summary>Translates a Solution dataset (holding in the first column values which shall be translated with Tr).</summary>
        public static void TranslateSolutionDataSet(AlfaDataSet ds)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds)) return;
            for (int j = 0; j < ds.Count; j++)
            {
                // Column 0 must hold AlfaStrValue cells; undefined cells keep their translated
                // text.
                AlfaStrValue strVal = ds[j][0] as AlfaStrValue;
                if (strVal.Defined())
                    strVal.TranslatedDatum = Tr.Translate(strVal.Datum);
            }
        }

        /// <summary>Translates the columns of a data set with MM and Tr. (holding in the first column values which shall be translated with Tr).</summary>
        public static void TranslateMMDataSet(AlfaDataSet ds)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds)) return;
            for (int j = 0; j < ds.Count; j++)
            {
                // Same walk over column 0 as TranslateSolutionDataSet, but it uses Tr.TranslateMM.
                AlfaStrValue strVal = ds[j][0] as AlfaStrValue;
                if (strVal.Defined())
                    strVal.TranslatedDatum = Tr.TranslateMM(strVal.Datum);
            }
        }

        /// <summary>Translates the columns of a data set with MM and Tr. 
        /// (holding in the first column values which shall be translated with Tr).</summary>
        public static void TranslateMMDataSet(AlfaDataSet ds, int aCulture)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds)) return;
            for (int j = 0; j < ds.Count; j++)
            {
                // Passes aCulture to Tr.TranslateMM instead of using the default culture.
                AlfaStrValue strVal = ds[j][0] as AlfaStrValue;
                if (strVal.Defined())
                    strVal.TranslatedDatum = Tr.TranslateMM(strVal.Datum, aCulture);
            }
        }

        /// <summary>
        /// Returns a new array in the same order as native and leaves the input unchanged.
        /// </summary>
        public static AlfaStrArray TranslateMMStringArray(AlfaStrArray native)
        {
            AlfaStrArray res = new AlfaStrArray();
            for (int i = 0; i < native.Count; i++)
                res.Add(Tr.TranslateMM(native[i]));
            return res;
        }

        /// <summary>
        /// Pairs rows with translations by position: row j takes transl[j], so transl needs at
        /// least as many entries as ds has rows, in row order.
        /// </summary>
        public static void TranslateStringDataSet(AlfaDataSet ds, AlfaStrArray transl)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds)) return;
            for (int j = 0; j < ds.Count; j++)
            {
                AlfaStrValue strVal = ds[j][0] as AlfaStrValue;
                if (strVal.Defined())
                    strVal.TranslatedDatum = transl[j];
            }
        }

        /// <summary>
        /// Columns are chosen by the comma-separated names in collNames; the cell at index j of a
        /// row is taken to belong to ds.Columns[j]. Non-string and undefined cells are skipped.
        /// </summary>
        public static void TranslateMMDataSet(AlfaDataSet ds, string collNames)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds)) return;
            AlfaStrArray arr = new AlfaStrArray(collNames, ',');

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow row = ds[i];
                for (int j = 0; j < row.Values.Count; j++)
                {
                    string colName = ds.Columns[j];
                    if (arr.Contains(colName))
                    {
                        AlfaStrValue strVal = row.Values[j] as AlfaStrValue;
                        if (strVal != null && strVal.Defined())
                            strVal.TranslatedDatum = Tr.TranslateMM(strVal.Datum);
                    }
                }
            }
        }

        /// <summary>
        /// Translates every defined string cell in every column with Tr.TranslateMM.
        /// </summary>
        public static void TranslateMMDataSet_AllColumns(AlfaDataSet ds)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds)) return;
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow row = ds[i];
                for (int j = 0; j < row.Values.Count; j++)
                {
                    AlfaStrValue strVal = row.Values[j] as AlfaStrValue;
                    if (strVal != null && strVal.Defined())
                        strVal.TranslatedDatum = Tr.TranslateMM(strVal.Datum);
                }
            }
        }

        #endregion translation

        #region class captions

        /// <summary>
        /// Builds a Name data set sorted by translated class caption. Captions for the whole list
        /// are computed first and paired with the names by index as rows are added. After sorting,
        /// each caption is copied into the translated text of its Name cell and the helper column
        /// is removed, so the rows display captions while the datum keeps the class name.
        /// </summary>
        public static AlfaDataSet CreateClassTrCaptionsDataSet(IAlfaContext aCntx, AlfaStrArray classes)
        {
            AlfaStrArray strArr = GetClassTrCaptions(aCntx, classes);

            AlfaDataSet ds = aCntx.CreateDataSet("", "");
            ds.AddColumn(CommonNames.Name_Name, AlfaValueType.String, false);
            ds.AddColumn("TrCaption", AlfaValueType.String, false);

            for (int i = 0; i < classes.Count; i++)
            {
                AlfaDataSetRow row = ds.AddEmptyRow();
                row[0].Set(classes[i]);
                row[1].Set(strArr[i]);
            }
            ds.SortByColumn("TrCaption");

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaStrValue strVal = ds[i][0] as AlfaStrValue;
                if (strVal.Defined())
                    strVal.TranslatedDatum = ds.GetString(i, "TrCaption");
            }
            ds.RemoveColumn("TrCaption");
            return ds;
        }

        /// <summary>
        /// Uses the stereotype caption when the class has stereotypes and iStereotype is a valid
        /// index; -1 or an index out of range falls back to the class caption. Returns "" when the
        /// class id is unknown.
        /// </summary>
        public static string GetClassTrCaption(IAlfaContext aCntx, AlfaReference aRef, int iStereotype)
        {
            AlfaClass aClass = aCntx.ModelSource.FindClassById(aRef.ClassId);
            if (aClass == null) return "";
            if (aClass.HasStereotypes && iStereotype >= 0 && iStereotype < aClass.Stereotypes.Count)
            {
                AlfaStereotype stereotype = aClass.Stereotypes[iStereotype];
                if (stereotype != null)
                    return Tr.TranslateMM(stereotype.Caption);
            }

            return Tr.TranslateMM(aClass.Caption);
        }

        public static AlfaStrArray GetClassTrCaptions(IAlfaContext aCntx, AlfaStrArray classes)
        {
            AlfaStrArray strArr = new AlfaStrArray();
            for (int i = 0; i < classes.Count; i++)
                strArr.Add(GetClassTrCaption(aCntx, classes[i]));
            return strArr;
        }

        /// <summary>
        /// Accepts "Class" or "Class:Stereotype". Two parts give the translated stereotype caption,
        /// or the input unchanged when the class or stereotype is unknown. Any other number of
        /// parts is looked up as a whole class name, and the input is again returned unchanged when
        /// no class is found.
        /// </summary>
        public static string GetClassTrCaption(IAlfaContext aCntx, string aClassName)
        {
            AlfaStrArray arr = new AlfaStrArray(aClassName, ':');

            if (arr.Count == 2)
            {
                AlfaClass aClass = aCntx.ModelSource.FindClassByName(arr[0]);
                if (aClass == null) return aClassName;
                AlfaStereotype st = aClass.Stereotypes.Find(arr[1]);
                if (st == null) return aClassName;
                return Tr.TranslateMM(st.Caption);
            }

            AlfaClass aClass1 = aCntx.ModelSource.FindClassByName(aClassName);
            if (aClass1 != null)
                return GetClassTrCaption(aClass1);
            return aClassName;
        }

        public static string GetClassTrCaption(AlfaClass aClass)
        {
            return Tr.TranslateMM(aClass.Caption);
        }

        public static string GetClassTrCaption(IAlfaContext aCntx, AlfaReference aRef)
        {
            AlfaClass aClass = aCntx.ModelSource.FindClassById(aRef.ClassId);
            if (aClass == null) return "";
            return GetClassTrCaption(aClass);
        }
        #endregion class captions

        #region property captions

        /// <summary>
        /// Uses the same sorted-caption steps as CreateClassTrCaptionsDataSet, applied to the
        /// property names of aClass, with captions taken from the context.
        /// </summary>
        public static AlfaDataSet CreatePropTrCaptionsDataSet(IAlfaContext aCntx, AlfaClass aClass, AlfaStrArray propNames)
        {
            AlfaStrArray strArr = GetPropTrCaptions(aCntx, aClass, propNames);

            AlfaDataSet ds = aCntx.CreateDataSet("", "");
            ds.AddColumn("Name", AlfaValueType.String, false);
            ds.AddColumn("TrCaption", AlfaValueType.String, false);

            for (int i = 0; i < propNames.Count; i++)
            {
                AlfaDataSetRow row = ds.AddEmptyRow();
                row[0].Set(propNames[i]);
                row[1].Set(strArr[i]);
            }
            ds.SortByColumn("TrCaption");

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaStrValue strVal = ds[i][0] as AlfaStrValue;
                if (strVal.Defined())
                    strVal.TranslatedDatum = ds.GetString(i, "TrCaption");
            }
            ds.RemoveColumn("TrCaption");
            return ds;
        }

        public static AlfaStrArray GetPropTrCaptions(IAlfaContext aCntx, AlfaClass aClass, AlfaStrArray propNames)
        {
            AlfaStrArray strArr = new AlfaStrArray();
            for (int i = 0; i < propNames.Count; i++)
                strArr.Add(GetPropTrCaption(aCntx, aClass, propNames[i]));
            return strArr;
        }

        public static string GetPropTrCaption(IAlfaContext aCntx, string aClassName, string aPropName)
        {
            return aCntx.GetPropertyCaption(aClassName, aPropName);
        }

        public static string GetPropTrCaption(IAlfaContext aCntx, AlfaClass aClass, string aPropName)
        {
            return aCntx.GetPropertyCaption(aClass, aPropName);
        }

        #endregion property captions

        #region person external data source

        /// <summary>
        /// The only test is whether a view map entry exists for the
        /// "StandardSelector:PERS_SelectorDef" selector.
        /// </summary>
        public static bool PersonExternalSourceExists(IAlfaContext aCntx)
        {
            IAlfaMap map = aCntx.ModelSource.ViewManager.ViewMap.GetViewMapEntry("Selector", "StandardSelector:PERS_SelectorDef");
            if (map != null) return true;
            return false;
        }

        #endregion person external data source

        #region Data set

        /// <summary>
        /// Narrows the lists to properties every class in classes declares in dsDef: the first
        /// class sets both lists, and each later class intersects them. With no classes, both ref
        /// arguments keep their incoming values.
        /// </summary>
        public static void GetDataSetPropertiesIntersection(ObjectDataSetDef dsDef, AlfaStrArray classes, ref AlfaStrArray showProps, ref AlfaStrArray sortProps)
        {
            for (int i = 0; i < classes.Count; i++)
            {
                AlfaStrArray strArr = new AlfaStrArray(dsDef.GetClassShowProps(classes[i]), ',');
                if (i == 0) showProps = strArr;
                else showProps = showProps.Intersection(strArr);

                strArr = new AlfaStrArray(dsDef.GetClassSortProps(classes[i]), ',');
                if (i == 0) sortProps = strArr;
                else sortProps = sortProps.Intersection(strArr);
            }
        }

        public static AlfaDataSet CreateDataSet(IAlfaContext aCntx, AlfaClassEntry classEntry)
        {
            // Ohne das Datenbank Datum erzeugen wir ein DataSet, dass auch die Spalten in der
            // gew³nschten Reihenfolge enth‰lt.

            AlfaStrArray showPropsStrArr = new AlfaStrArray(classEntry.ShowProps, ',');
            // Without any ShowProps, the data set gets a single Name column.
            if (showPropsStrArr.Count==0) showPropsStrArr.Add("Name");
            AlfaStrArray sortPropsStrArr = new AlfaStrArray(classEntry.SortProps, ',');

            AlfaDataSet ds = aCntx.CreateDataSet("", "");
            ds.Info = new AlfaDataSetInfo();

            AlfaClass aClass = aCntx.ModelSource.FindClassByName(classEntry.ClassName);
            // For an unknown class, the data set has no columns but does have an empty Info.
            if (aClass == null) return ds;
            AlfaStrArray aliasStrArr = new AlfaStrArray(classEntry.PropAliases,',');

            for (int i = 0; i < showPropsStrArr.Count; i++)
            {
                AlfaProperty prop = aClass.GetProperty(showPropsStrArr[i]);
                // Unknown properties are skipped; the alias at list index i labels the column
                // just added.
                if (prop == null) continue;
                // A column is flagged as sortable when its property name also appears in
                // SortProps.
                ds.AddColumn(prop.Name, prop.Type, sortPropsStrArr.Contains(prop.Name));
                if (i < aliasStrArr.Count)
                    ds.Info.CreateColInfo(aliasStrArr[i], ds.GetColIndex(prop.Name));
            }
            return ds;
        }

        public static void CreateDataSetInfo(IAlfaContext aCntx, AlfaDataSet ds, AlfaClassEntry classEntry)
        {
            AlfaStrArray showPropsStrArr = new AlfaStrArray(classEntry.ShowProps, ',');
            CreateDataSetInfoForClass(aCntx, ds, classEntry.ClassName, showPropsStrArr);
        }

        /// <summary>
        /// Column captions are assigned by list index i, not by column name, so showProps must
        /// follow the data set's column order. Unknown properties use their own name, still passed
        /// through TranslateMM; Info is created when missing.
        /// </summary>
        public static void CreateDataSetInfoForClass(IAlfaContext aCntx, AlfaDataSet ds, string aClassName, AlfaStrArray showProps)
        {
            if (ds.Info == null)
                ds.Info = new AlfaDataSetInfo();

            AlfaClass aClass = aCntx.FindClassByName(aClassName);
            if (aClass == null) return;
            for (int i = 0; i < showProps.Count; i++)
            {
                string str = showProps[i];
                AlfaProperty prop = aClass.GetProperty(showProps[i]);
                if (prop != null)
                    str = aCntx.GetPropertyCaption(aClass, prop, false);
                ds.Info.CreateColInfo(Tr.TranslateMM(str), i);
            }
        }

        /// <summary>
        /// Adds one row per stereotype in the class's order, with the stereotype Name as datum and
        /// its translated caption as display text. An unknown class throws.
        /// </summary>
        public static AlfaDataSet CreateClassStereotypesDataSet(IAlfaContext aCntx, string aClassName)
        {
            AlfaClass aClass = aCntx.FindClassByName(aClassName);
            if (aClass == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Class {0} has not been found"), aClassName));
            AlfaDataSet ds = aCntx.CreateDataSet("Name", "Name");
            for (int i = 0; i < aClass.Stereotypes.Count; i++)
            {
                AlfaStereotype stereotype =   aClass.Stereotypes[i];
                AlfaDataSetRow row = ds.AddRow(stereotype.Name);
                row.Values[0].TranslatedDatum = Tr.TranslateMM(stereotype.Caption);
            }
            return ds;
        }

        /// <summary>
        /// Prefixes each property with the class name, e.g. "Order" and "Name,Date" give
        /// "Order.Name,Order.Date".
        /// </summary>
        public static string AddClass4Query(string aClassName, string aProps)
        {
            AlfaStrArray strArr = new AlfaStrArray(aProps, ',');
            for (int i = 0; i < strArr.Count; i++)
                strArr[i] = aClassName + '.' +  strArr[i];
            return strArr.ToCommaString();
        }

        public static AlfaDataSet GetDataSetEx(IAlfaContext aCntx, AlfaReference aRef, string aShowProps, string aSortProps)
        {
            AlfaRefArray refs = new AlfaRefArray(aRef);
            return GetDataSetEx(aCntx, refs, aShowProps, aSortProps);
        }

        /// <summary>
        /// Fetches aShowProps for references that may belong to different classes, running one
        /// query per class and merging the results. Empty refs give an empty data set with the
        /// requested columns.
        /// </summary>
        public static AlfaDataSet GetDataSetEx(IAlfaContext aCntx, AlfaRefArray refs, string aShowProps, string aSortProps)
        {
            if (refs.Count == 0) return aCntx.CreateDataSet(aShowProps, aSortProps);
            AlfaStrArray showPropsStrArr = new AlfaStrArray(aShowProps, ',');
            AlfaStrArray sortPropsStrArr = new AlfaStrArray(aSortProps, ',');
            // To sort after the column, we have to create the column before...
            showPropsStrArr.Adjoin(sortPropsStrArr);

            bool needAdjust = false;
            AlfaDataSet ds = null;
            AlfaRefArray srcRefs = new AlfaRefArray(refs);
            // Each pass moves the references of one class into refArr and returns that class's id,
            // and the loop ends when a pass yields no references. A class id without a name is
            // skipped.
            while (true)
            {
                AlfaRefArray refArr = new AlfaRefArray(100);
                int classId = aCntx.ModelSource.SortReferencesByClass(srcRefs, refArr);
                if (refArr.Count == 0) break;
                string str = aCntx.GetClassName(classId);
                if (str == "") continue;
                AlfaSelectSql sql = new AlfaSelectSql(str, refArr, showPropsStrArr.ToCommaString(), sortPropsStrArr.ToCommaString());
                AlfaDataSet dsTmp = aCntx.GetDataSet(sql);
                if (ds == null) ds = dsTmp;
                else
                {
                    ds.AddDataSet(dsTmp, false);
                    needAdjust = true;
                }
            }
            if (ds == null)  return aCntx.CreateDataSet(aShowProps, aSortProps);

            // Cut to the properties specified in the aShowProps:
            showPropsStrArr = new AlfaStrArray(aShowProps, ',');
            // Sort-only columns were needed for ordering inside the queries and are now removed.
            for (int j = 0; j < sortPropsStrArr.Count; j++)
            {
                if (!showPropsStrArr.Contains(sortPropsStrArr[j]))
                    ds.RemoveColumn(sortPropsStrArr[j]);
            }

            if (aSortProps != "")
            {
                // Each per-class query comes back sorted already, so a separate sort is needed
                // only after results from several classes are merged.
                if (needAdjust) ds.Sort();  //BEWARE: here we modify a table from another data set
                // legacy code
                if (ds.Columns.IndexOf("Stereotype")!=-1)
                    ds.TranslateStereotype(aCntx.ModelSource, "", "Stereotype");
                return ds;
            }

            // Without sort properties, rows are put back into the order of refs: rows are indexed
            // by reference, keeping the first row for each, then picked in refs order. References
            // with no row are dropped, and a reference listed twice adds the same row object
            // twice.
            Hashtable srcTabEntries = new Hashtable();
            for (int i = 0; i < ds.Count; i++)
            {
                if (srcTabEntries.ContainsKey(ds[i].Reference) == false)
                    srcTabEntries.Add(ds[i].Reference, ds[i]);
            }
            
            AlfaDataSet res = ds.CreateEmptyCopy(true);
            for (int i = 0; i < refs.Count; i++)
            {
                AlfaDataSetRow row = (AlfaDataSetRow)srcTabEntries[refs[i]];
                if (row != null)
                    res.Rows.Add(row);
            }

            // legacy code
            if (res.Columns.IndexOf("Stereotype") != -1)
                res.TranslateStereotype(aCntx.ModelSource, "", "Stereotype");
            return res;
        }
        
        #endregion Data set

        /// <summary>
        /// Builds a display text: "LevelID Name" when the class has LevelID (e.g. "1.2 Order"),
        /// otherwise "Name v.Version" (e.g. "Order v.3"), otherwise Name alone. Returns "" when the
        /// class or the instance is not found. LevelIDNum is fetched but removed before the text is
        /// combined.
        /// </summary>
        public static string GetInstanceImage(IAlfaContext aCntx, AlfaReference aRef)
        {
            AlfaClass aClass = aCntx.FindClassById(aRef.ClassId);
            if (aClass == null) return "";

            AlfaStrArray propsStrArr = new AlfaStrArray(CommonNames.Name_Name);
            if (aClass.HasProperty(CommonNames.Name_LevelID))
            {
                propsStrArr.Insert(0, CommonNames.Name_LevelID);
                propsStrArr.Insert(0, CommonNames.Name_LevelIDNum);
            }
            if (aClass.HasProperty(CommonNames.Name_Version))
                propsStrArr.Add(CommonNames.Name_Version);

            AlfaSql sql = new AlfaSql(aClass.Name, propsStrArr.ToCommaString(), "");
            sql.Where = "REFSTR = '" + aRef + "'";
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds)) return "";
            ds.RemoveColumn(CommonNames.Name_LevelIDNum);
            if (ds.Columns.Contains(CommonNames.Name_LevelID))
                return ds.GetCombinedString(0, CommonNames.Name_LevelID + "," + CommonNames.Name_Name, " ");
            if (ds.Columns.Contains(CommonNames.Name_Version))
                return ds.GetCombinedString(0, CommonNames.Name_Name + "," + CommonNames.Name_Version, " v.");

            return ds.GetCombinedString(0, CommonNames.Name_Name, " ");
        }

        /// <summary>
        /// Hides retired objects by adding (ObjectState NOT LIKE '&lt;retired&gt;' OR ObjectState
        /// IS NULL) to the query tree. Nothing is added when the user shows retired objects, when
        /// the class lacks ObjectState, or when no retired state name is configured. For
        /// non-standard queries the class is resolved through the alias list, and an unknown class
        /// throws.
        /// </summary>
        public static void UpdateSolutionQuery(IAlfaContext aCntx, AlfaSqlQuery aQuery)
        {
            if (aCntx.ModelSource.User.UserSettings.ShowRetiredObjects) return;
            AlfaClass aCache = null;
            if (aQuery.IsStandardQuery)
                aCache = aCntx.ModelSource.FindClassByName(aQuery.SearchRoot.Name);
            else
                aCache = aCntx.ModelSource.FindClassByName((string)aQuery.ClassAliasList[aQuery.SearchRoot.Name]);
            if (aCache == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("The class {0} has not been found."), aQuery.SearchRoot.Name));
            if (!aCache.HasProperty(CommonNames.Name_ObjectState)) return;
            string strState = ObjectStateManager.GetRetiredStateName(aCntx);
            if (strState == "") return;

            string str = aQuery.SearchRoot.Name;
            AlfaSqlItem whereRoot = aQuery.WhereRoot;
            // When the query has no WHERE node, one is created that holds only the OR.
            if (whereRoot == null)
            {

                whereRoot = aQuery.SearchRoot.AddChild(SqlNodeType.Where);
                AlfaSqlItem orNode = whereRoot.AddChild(SqlNodeType.Or);
                AlfaSqlItem propNode11 = orNode.AddChild(SqlNodeType.Property);
                propNode11.Type = SqlNodeType.Property;
                propNode11.Name = str;
                propNode11.PropName = CommonNames.Name_ObjectState;
                propNode11.Operator = "NOT LIKE";
                propNode11.Value.Add("'" + strState + "'");
                AlfaSqlItem propNode12 = orNode.AddChild(SqlNodeType.Property);
                propNode12.Type = SqlNodeType.Property;
                propNode12.Name = str;
                propNode12.PropName = CommonNames.Name_ObjectState;
                propNode12.Operator = "IS NULL";
                return;
            }

            // An empty WHERE node receives the OR as its only child.
            if (whereRoot.Children.Count == 0)
            {
                AlfaSqlItem item = whereRoot.AddChild(SqlNodeType.Or);
                AlfaSqlItem propNode12 = item.AddChild(SqlNodeType.Property);
                propNode12.Type = SqlNodeType.Property;
                propNode12.Name = str;
                propNode12.PropName = CommonNames.Name_ObjectState;
                propNode12.Operator = "NOT LIKE";
                propNode12.Value.Add("'" + strState + "'");
                AlfaSqlItem propNode13 = item.AddChild(SqlNodeType.Property);
                propNode13.Type = SqlNodeType.Property;
                propNode13.Name = str;
                propNode13.PropName = CommonNames.Name_ObjectState;
                propNode13.Operator = "IS NULL";
                return;
            }


            // With an existing condition, the first child is detached and re-added under a new AND
            // beside the OR, giving AND(OR(...), original); any further children of the WHERE node
            // stay where they are.
            AlfaSqlItem child = whereRoot.Children[0];
            whereRoot.Children.RemoveAt(0);
            AlfaSqlItem andNode1 = whereRoot.AddChild(SqlNodeType.And);
            AlfaSqlItem orNode1 = andNode1.AddChild(SqlNodeType.Or);
            AlfaSqlItem propNode111 = orNode1.AddChild(SqlNodeType.Property);
            propNode111.Type = SqlNodeType.Property;
            propNode111.Name = str;
            propNode111.PropName = CommonNames.Name_ObjectState;
            propNode111.Operator = "NOT LIKE";
            propNode111.Value.Add("'" + strState + "'");
            AlfaSqlItem propNode121 = orNode1.AddChild(SqlNodeType.Property);
            propNode121.Type = SqlNodeType.Property;
            propNode121.Name = str;
            propNode121.PropName = CommonNames.Name_ObjectState;
            propNode121.Operator = "IS NULL";
            andNode1.AddChild(child);
        }

        /// <summary>
        /// Adds the same filter to a textual AlfaSql. Versions below 500 use the bare column name,
        /// and later versions qualify it with the class, e.g. "Order.ObjectState". An existing
        /// Where becomes "(AND &lt;filter&gt; &lt;old&gt;)".
        /// </summary>
        public static void UpdateSolutionQuery(IAlfaContext aCntx, AlfaSql aQuery)
        {
            if (aCntx.ModelSource.User.UserSettings.ShowRetiredObjects) return;
            AlfaClass aClass = aCntx.ModelSource.FindClassByName(aQuery.Class);
            if (aClass == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("The class {0} has not been found."), aQuery.Class));
            if (!aClass.HasProperty(CommonNames.Name_ObjectState)) return;
            string strState = ObjectStateManager.GetRetiredStateName(aCntx);
            if (strState == "") return;
            string str = "";
            if (aQuery.GetVersion() < 500)
                str = "(OR " + CommonNames.Name_ObjectState + " IS NULL " + CommonNames.Name_ObjectState + " NOT LIKE '" + strState + "')";
            else
                str = "(OR " + aQuery.Class + "." + CommonNames.Name_ObjectState + " IS NULL " + aQuery.Class + "." + CommonNames.Name_ObjectState + " NOT LIKE '" + strState + "')";

            if (aQuery.Where == "")
                aQuery.Where = str;
            else
                aQuery.Where = "(AND " + str + " " + aQuery.Where + ")";
        }

        public static bool RequireRowStereotypes(string aQuery)
        {
            // Row stereotypes are required for non-AQL queries and for AQL queries that contain
            // group-by instructions.
            return !AlfaSqlParser.IsAQL(aQuery) || AlfaSqlParser.HasGroupByInstructions(aQuery);
        }

        /// <summary>
        /// Walks all rows, nested ones included, collecting the distinct references and, for each
        /// reference, every row that shows it. It then loads those instances through the model
        /// source in one call and returns both collections, so callers can map instance data back
        /// to rows.
        /// </summary>
        public static (RefHashArray markedReferences, Dictionary<AlfaReference, List<AlfaDataSetRow>> rowsPerRef) LoadDataSetInstances(AlfaModelSource ms, AlfaDataSet ds) 
        {
            var instanceConnectingRows = new Dictionary<AlfaReference, List<AlfaDataSetRow>>();
            var relevantRefs = new RefHashArray();

            // Collect all references required for the data set
            foreach (var row in ds.EnumerateRowsDeep())
            {
                AlfaReference rowRef = row.Reference;
                relevantRefs.Adjoin(rowRef);
                if (!instanceConnectingRows.TryGetValue(rowRef, out var rowsForReference))
                {
                    rowsForReference = new List<AlfaDataSetRow> { row };
                    instanceConnectingRows.Add(rowRef, rowsForReference);
                }
                else
                {
                    rowsForReference.Add(row);
                }
            }

            // Cast the collected references and load them
            var instanceReferences = new AlfaInstRefArray(relevantRefs.RefArray);
            ms.GetInstances(instanceReferences);

            return (relevantRefs, instanceConnectingRows);
        }

        /// <summary>
        /// This function sets the dataset's rows' stereotype entries to the corresponding data which is loaded from the instances.
        /// It is used in the context of data sets were the rows' stereotype entries are not desired.
        /// 
        /// As the instances are loaded on an AlfaReference base, no `AlfaSql` with class specific Alias list must be available.
        /// </summary>
        /// <param name="ms">The data model usable to run queries.</param>
        /// <param name="ds">The operated upon data set table to populate with the stereotype data from the actual instances.</param>
        public static void SetRowStereotypesFromInstanceLoad(AlfaModelSource ms, AlfaDataSet ds) 
        {
            var (relevantRefs, instanceConnectingRows) = LoadDataSetInstances(ms, ds);

            // The class ids of the collected references drive one stereotype lookup per class.
            var loadedClasses = relevantRefs.RefArray.GetClassIds();

            // Retrieve all the actual stereotype informations for the loades instances
            for (int i = 0; i < loadedClasses.Count; i++)
            {
                int classId = loadedClasses[i];
                AlfaClass aClass = ms.FindClassById(classId);
                if (aClass == null)
                    continue;

                AlfaRefArray refsOfClass = relevantRefs.RefArray.GetArrayIfClass(classId, true);

                // Pre-process a lookup-map for the stereotypes
                var stereotypesLookup = new Dictionary<string, int>();
                // Maps each stereotype Name to its index, which is the form row.Stereotype holds;
                // a repeated name keeps the later index.
                for (int j = 0; j < aClass.Stereotypes.Count; j++)
                    stereotypesLookup[aClass.Stereotypes[j].Name] = j;

                foreach (AlfaReference aRef in refsOfClass)
                {
                    // The value stays -1 when Stereotype is missing, is not a string, is
                    // undefined, or is not a known name. Unlike SetRowStereotypes, rows are
                    // overwritten even when they already had a stereotype.
                    int stereotype = -1;
                    AlfaValue value = ms.GetInstance(aRef).GetValue("Stereotype");
                    if (value != null)
                    {
                        AlfaStrValue strValue = value as AlfaStrValue;
                        if (strValue != null && strValue.Defined() && stereotypesLookup.TryGetValue(strValue.Datum, out int stereotypeIndex))
                            stereotype = stereotypeIndex;
                    }

                    if (instanceConnectingRows.TryGetValue(aRef, out var rowsReferencingThisReference))
                    {
                        foreach (var rowReferencingThisReference in rowsReferencingThisReference)
                        {
                            // Set the stereotype value on all the data set rows which reference this instance
                            rowReferencingThisReference.Stereotype = stereotype;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This functions loops through the DataSet and searches all Rows where Stereotype is undefined.
        /// All these Rows will be sorted in a HashTable with the reference of the row as key. 
        /// After that it creates for all classifications the string arrays with the respective references and executes
        /// for every reference a query. Out of the query result the stereotype value can be found for the respective 
        /// rows in the Hashtable.
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="ds"></param>
        public static void SetRowStereotypes(AlfaModelSource ms, AlfaDataSet ds)
        {
            // create hashmap of rows with undefined stereotype
            RefHashArray undefinedRefs = new RefHashArray();
            var hashRef2Rows = new Dictionary<AlfaReference, List<AlfaDataSetRow>>();

            foreach (var row in ds.EnumerateRowsDeep())
            {
                AlfaReference aRef = row.Reference;
                // Only rows whose Stereotype is -1 are gathered, keeping every such row per
                // reference.
                if (row.Stereotype == -1)
                {
                    undefinedRefs.Adjoin(aRef);

                    if(!hashRef2Rows.TryGetValue(aRef, out var rows)) 
                    {
                        rows = new List<AlfaDataSetRow> { row };
                        hashRef2Rows.Add(aRef, rows);
                    }
                    else
                    {
                        rows.Add(row);
                    }
                }
            }

            // convert references into classifications
            AlfaIntArray classIDs = undefinedRefs.RefArray.GetClassIds();
            // for all classifications create sql queries with the respective references and load stereotype from result.
            // results are used to update the first created hashmap entries.
            for (int i = 0; i < classIDs.Count; i++)
            {
                int classId = classIDs[i];
                AlfaClass aClass = ms.FindClassById(classId);
                if (aClass == null)
                    continue;
                // Rows of classes without stereotypes stay at -1, and no query is run for them.
                if (!aClass.HasStereotypes)
                    continue;

                // The references of one class are split into chunks no larger than the database's
                // IN-list limit, and each chunk becomes one IN expression passed as a parameter to
                // its own query; for example, 1200 references with a limit of 1000 give two
                // queries.
                foreach (var inExpression in undefinedRefs.RefArray.GetArrayIfClass(classId, true).ChunksOf(ms.DB.MaxNumberElementsInInExpression).Select(chunk => ms.DB.GetInExpressionForAlfaReferenceList(chunk)))
                {
                    string whereClause = $"(AND RefStr IN ({ExtendedDataSetHelper.NonConvertableInExpressionVariableName}) )";
                    AlfaSql sql = new AlfaSql(aClass.Name, string.Empty, string.Empty)
                    {
                        ShouldSplitInOperatorExpression = ExtendedDataSetHelper.ShouldConvertInExpression,
                        Where = whereClause
                    };
                    ExtendedDataSetHelper.SetNonConvertableInExpressionParameter(sql.Parameters, inExpression);
                    AlfaDataSet ds1 = ms.GetDataSet(sql);

                    if (AlfaDataSet.IsNullOrEmpty(ds1))
                        continue;

                    foreach (var row in ds1.Rows.Enumerate())
                    {
                        AlfaReference aRef = row.Reference;
                        // The stereotype index carried by each query row is copied to every
                        // gathered row with the same reference.
                        int stereotype = row.Stereotype;

                        if (hashRef2Rows.TryGetValue(aRef, out var rowsReferencingThisReference))
                        {
                            foreach (var rowReferencingThisReference in rowsReferencingThisReference)
                            {
                                rowReferencingThisReference.Stereotype = stereotype;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Combines the name and stereotype of a reference for display purposes. Used for displaying the combined value in the name column c1.
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="aNameCol"></param>
        /// <param name="aStereotypeCol"></param>
        public static void CombineNameAndStereotype(AlfaDataSet ds, string aNameCol, string aStereotypeCol)
        {
            // Translates the stereotype column, wraps each non-empty text in parentheses, then
            // joins it to the name with a space, so "Order" and "Internal" show as "Order
            // (Internal)".
            ds.TranslateStereotype(ds.ModelSource, "", aStereotypeCol);
            int iStereotypeCol = ds.GetColIndex(aStereotypeCol);
            for (int i = 0; i < ds.Count; i++)
            {
                string strStereotype = ds[i].GetString(iStereotypeCol, true);
                if (strStereotype != "")
                {
                    strStereotype = "(" + strStereotype + ")";
                    ds[i][iStereotypeCol].TranslatedDatum = strStereotype;
                }
            }
            ds.JoinColumns(aNameCol + "," + aStereotypeCol, aNameCol, " ");
        }

        /// <summary>
        /// Returns an HTML span that acts as a link. GraphicView, BusinessFunction and Report set
        /// their own target from aViewName, and any other type becomes an ObjectView link. The URL,
        /// built with security mode None, is placed into onclick and onkeydown calls to page
        /// script, and bNewTab adds true as a further argument. aText is HTML-encoded, and the
        /// color comes from the GUI scheme's link color.
        /// </summary>
        public static string CreateAppLink(AlfaModelSource ms, GPAppLinkType appLinkTYpe, string aViewName, AlfaReference aRef, string aText, bool bNewTab = false)
        {
            GPAppLink appLink = new GPAppLink(new GPProject() { SecMode = UrlSecurityMode.None });
            if (appLinkTYpe == GPAppLinkType.GraphicView)
            {
                appLink.AppLinkType = appLinkTYpe;
                appLink.GraphicView = aViewName;
            }
            else if (appLinkTYpe == GPAppLinkType.BusinessFunction)
            {
                appLink.AppLinkType = appLinkTYpe;
                appLink.BusinessFunction = aViewName;
            }
            else if (appLinkTYpe == GPAppLinkType.Report)
            {
                appLink.AppLinkType = appLinkTYpe;
                appLink.Report = aViewName;
            }
            else
            {
                appLink.AppLinkType = GPAppLinkType.ObjectView;
                appLink.ObjectView = aViewName;
            }

            appLink.BaseRef = aRef.ToString();
            string url = AlfaPresentationManager.GetGPLinkAttributeValue(appLink, ms, false);
            string sNewWindow = "";
            if (bNewTab)
                sNewWindow = ", true";
            string sClick = "onclick=\"window.guidePage.AppLinkClicked('" + url + "', event" + sNewWindow + ")\"";
            string sKeyDown = "onkeydown=\"window.guidePage.AppLinkKeyDown(event, '" + url + "'" + sNewWindow + ")\"";
            string str = "<span class=\"sol_app_link\" style=\"color:" + ColorTranslator.ToHtml(ms.GuiScheme.LinkForeColor) + ";cursor:pointer;\" " + sClick + " " + sKeyDown + ">";
            str += HttpUtility.HtmlEncode(aText);
            str += "</span>" + Environment.NewLine;
            return str;
        }

        /// <summary>
        /// Uses the default image properties of the class, joined by a space; returns "" when the
        /// class id is unknown.
        /// </summary>
        public static string GetInstanceImage(AlfaModelSource ms, AlfaReference aRef)
        {
            AlfaClass aClass = ms.FindClassById(aRef.ClassId);
            if (aClass == null) return "";

            string strImageProps = ms.ViewManager.GetDefaultImageProperties(aClass.Name);
            return ms.GetInstanceImage(aRef, strImageProps, " ");
        }

        #region input handling

        /// <summary>
        /// Flattens a JSON array of objects into one dictionary, e.g. [{"a":"1"},{"b":"2"}] gives
        /// a=1 and b=2. Blank input gives an empty dictionary, and array elements that are not
        /// objects are ignored. A name that appears twice makes Dictionary.Add throw, and JSON that
        /// is not an array makes JArray.Parse throw.
        /// </summary>
        public static Dictionary<string, string> GetKeyValueFromJArray(string input)
        {
            Dictionary<string, string> variables = new Dictionary<string, string>();

            if (string.IsNullOrWhiteSpace(input))
                return variables;

            JArray array = JArray.Parse(input);

            foreach (JObject jObject in array.Children<JObject>())
            {
                foreach (JProperty jProperty in jObject.Properties())
                {
                    string variable = jProperty.Name;
                    string value = (string)jProperty.Value;

                    variables.Add(variable, value);
                }
            }

            return variables;
        }
        #endregion
    }
}
