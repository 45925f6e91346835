/*
 * Wraps rows of the ALFA_SPLASHSCREEN class, each storing a view definition as XML text together
 * with a user reference, a profile reference and two flags. The constructor turns one instance
 * into a SplashScreen by parsing the view definition and resolving user and profile names, while
 * the static methods query the row for the current user and current profile to decide whether it
 * is shown, to read its view or to write it. A bookmark folder with a fixed name is found or
 * created on demand. The file also contains StdImportContainer, which groups import instances of
 * one class by the value of a key attribute and keeps deletions in a separate table, and the
 * exception type used for import errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Describes the IT splash screen content as a BoViewDef object,
    /// considering the current user and current user profile.
    /// </summary>
    public class SplashScreen : IDefAttributes, IAlfaXmlSerializable
    {
        private const string DbClassName = "ALFA_SPLASHSCREEN";
        private const string DbUserRefPropName = "USR";
        private const string DbProfileRefPropName = "PRF";
        private const string DbViewDefPropName = "VIEWDEF";
        public const string DbUsedFlagPropName = "USED";
        public const string DbIgnorCommonContainerSkinPropName = "IGNORE_COMMON_STYLE";
        public const string EditorContextClass = "CntxSplashScreen";

        public const string BookmarksFolderName = "_SPLASHSCREEN_BOOKMARKS";
        public const string BookmarkType = "SPLASHSCREEN_BOOKMARK";

        /// <summary>
        /// The serialization members are empty; all state comes from the constructor's instance.
        /// </summary>
        public string XmlElementTag
        {
            get
            {
                return "";
            }
        }

        public const string ViewName = "_SPLASH_SCREEN_VIEW_NAME_";

        private AlfaViewDef viewDef = null;
        private string userName = "";
        private string profileName = "";
        private bool bUsed = false;
        private bool bIgnoreCommonStyle = false;
        private AlfaModelSource ms = null;
        private AlfaReference reference = AlfaReference.Empty;

        /// <summary>
        /// The view definition is parsed before the try block, because GetViewDef handles its own
        /// parse failures. Any exception inside the try leaves the remaining fields at their
        /// defaults instead of failing construction.
        /// </summary>
        public SplashScreen(AlfaModelSource anMs, AlfaInstance anInst)
        {
            this.reference = anInst.Reference;
            ms = anMs;
            viewDef = GetViewDef(anInst);
            try
            {
                AlfaBoolValue locVal;
                locVal = anInst.GetBoolValue(DbUsedFlagPropName);
                if (locVal != null && locVal.Defined())
                {
                    bUsed = locVal.Datum;
                }

                // This reads the ignore-common-style flag into its own field, leaving the USED value
                // intact.
                locVal = anInst.GetBoolValue(DbIgnorCommonContainerSkinPropName);
                if (locVal != null && locVal.Defined())
                {
                    bIgnoreCommonStyle = locVal.Datum;
                }

                AlfaRefValue locRefVal;
                locRefVal = anInst.GetRefValue(DbUserRefPropName);
                if (locRefVal != null && locRefVal.Defined())
                {
                    AlfaReference locRef = locRefVal.Datum;
                    // The user name is the Name value of the referenced user instance, and stays
                    // empty when the reference, the instance or the value is missing.
                    AlfaInstance locInst = ms.GetInstance(locRef);
                    if (locInst != null)
                    {
                        AlfaStrValue locNameVal = locInst.GetStrValue("Name");
                        if (locNameVal != null && locNameVal.Defined())
                        {
                            userName = locNameVal.Datum;
                        }
                    }
                }
                locRefVal = anInst.GetRefValue(DbProfileRefPropName);
                if (locRefVal != null && locRefVal.Defined())
                {
                    AlfaReference locRef = locRefVal.Datum;
                    AlfaInstance locInst = ms.GetInstance(locRef);
                    if (locInst != null)
                    {
                        // The profile name is read from the profile instance's NAME value.
                        AlfaStrValue locNameVal = locInst.GetStrValue("NAME");
                        if (locNameVal != null && locNameVal.Defined())
                        {
                            profileName = locNameVal.Datum;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public AlfaViewDef ViewDef
        {
            get
            {
                return viewDef;
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }
        }

        public string PrfileName
        {
            get
            {
                return profileName;
            }
        }

        private bool Used
        {
            get
            {
                return bUsed;
            }
        }


        #region IAlfaXmlSerializable/IAlfaEditableObject/IDefAttributes Members

        public string Name
        {
            get
            {
                // Combines both names with a space, e.g. user "u1" and profile "p1" give "u1 p1";
                // the setter ignores any value.
                return userName + " " + profileName;
            }
            set
            {
            }
        }

        // IAlfaEditableObject
        public bool Changed
        {
            // Always reports no changes, and the setter ignores any value.
            get
            {
                return false;
            }
            set
            {
            }
        }

        public AlfaReference Reference
        {
            get
            {
                return reference;
            }
            set
            {
            }
        }

        public bool CachedDef
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        #endregion

        #region Static methods

        /// <summary>
        /// True only when the model defines the ALFA_SPLASHSCREEN class; the static queries below
        /// depend on that table.
        /// </summary>
        public static bool ClassInDb(AlfaModelSource ms)
        {
            return ms.FindClassByName(SplashScreen.DbClassName) != null;
        }

        public static bool IsFunctionalityEnabled(AlfaModelSource ms)
        {
            return ms.User.UserSettings.EnableSplashScreen;
        }

        /// <summary>
        /// Requires the user setting to be on and the class to exist; then only the USED value of
        /// the first row for the current user and profile is read. It counts as shown when it is
        /// the integer 1 or the boolean true, so 0, false, an undefined value or any other type
        /// leaves the result false. Failures are logged and also give false.
        /// </summary>
        public static bool IsShown(AlfaModelSource ms)
        {
            bool answ = false;
            if (IsFunctionalityEnabled(ms) && ClassInDb(ms))
            {
                try
                {
                    string qry = "select REFSTR,USED " +
                        " from ALFA_SPLASHSCREEN" +
                        " where USR=" + ms.User.Reference.ToSqlString() +
                        " and PRF=" + ms.User.CurrentProfile.Reference.ToSqlString();
                    GeneralQueryExecutor qe = new GeneralQueryExecutor(ms);
                    AlfaDataSet ds = qe.ExecuteQuery(qry, "", AlfaReference.Empty, AlfaReference.Empty, null, null);
                    if (!AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        AlfaValue locVal = ds.GetValue(0, DbUsedFlagPropName);
                        if (locVal != null && locVal.Defined())
                        {
                            try
                            {
                                if (locVal.Type == AlfaValueType.Integer)
                                    if (((AlfaIntValue)locVal).Datum == 1)
                                        answ = true;
                                if (locVal.Type == AlfaValueType.Boolean)
                                    if (((AlfaBoolValue)locVal).Datum)
                                        answ = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.Model, ex.Message, ex, false);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Model, ex.Message, ex, false);
                }

            }
            return answ;
        }

        /// <summary>
        /// Returns one SplashScreen for every row in the table, whatever its user or profile, and
        /// skips rows whose instance cannot be loaded. Each constructor call also loads the
        /// referenced user and profile instances.
        /// </summary>
        public static List<SplashScreen> GetAllSplashScreens(AlfaModelSource ms)
        {
            List<SplashScreen> answ = new List<SplashScreen>();
            string qry = "select REFSTR" +
                " from ALFA_SPLASHSCREEN";
            GeneralQueryExecutor qe = new GeneralQueryExecutor(ms);
            AlfaDataSet ds = qe.ExecuteQuery(qry, "", AlfaReference.Empty, AlfaReference.Empty, null, null);
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaInstance inst = ms.GetInstance(ds[i].Reference);
                if (inst != null)
                {
                    SplashScreen item = new SplashScreen(ms, inst);
                    answ.Add(item);
                }
            }
            return answ;
        }

        /// <summary>
        /// Updates the first row for the current user and profile, or creates a new instance when
        /// there is none; if neither a row nor the class exists, nothing is written.
        /// </summary>
        public static void UpdateSplashScreenView(AlfaModelSource ms, string xmlViewDef, bool bUsed, bool bIgnoreCommonStyle)
        {
            string qry = "select REFSTR from ALFA_SPLASHSCREEN where USR=" + ms.User.Reference.ToSqlString() +
                " and PRF=" + ms.User.CurrentProfile.Reference.ToSqlString();
            GeneralQueryExecutor qe = new GeneralQueryExecutor(ms);
            AlfaDataSet ds = qe.ExecuteQuery(qry, "", AlfaReference.Empty, AlfaReference.Empty, null, null);
            AlfaInstance inst = null;
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                inst = ms.GetInstanceForUpdate(ds[0].Reference);
            }
            else
            {
                AlfaClass locCls = ms.FindClassByName(SplashScreen.DbClassName);
                if (locCls != null)
                {
                    inst = ms.CreateInstance(locCls);
                }
            }
            if (inst != null)
            {
                // User and profile are written as references through the model source, while the
                // flags and the view XML text go directly onto the instance.
                ms.PutValue(inst, DbUserRefPropName, ms.User.Reference);
                ms.PutValue(inst, DbProfileRefPropName, ms.User.CurrentProfile.Reference);
                inst.PutValue(DbUsedFlagPropName, bUsed);
                inst.PutValue(DbIgnorCommonContainerSkinPropName, bIgnoreCommonStyle);
                inst.PutValue(DbViewDefPropName, xmlViewDef);
            }
        }

        /// <summary>
        /// Returns an empty view definition named ViewName when the current user and profile have
        /// no row.
        /// </summary>
        public static AlfaViewDef GetViewDef(AlfaModelSource ms)
        {
            AlfaViewDef answ = GetViewDef(GetInstance(ms));
            return answ;
        }

        /// <summary>
        /// Always returns a non-null AlfaViewDef whose name is set to ViewName. The VIEWDEF text is
        /// encoded as UTF-8 into a memory stream and parsed; empty text is skipped, and a parse
        /// error is swallowed, leaving whatever the definition had read up to that point.
        /// </summary>
        public static AlfaViewDef GetViewDef(AlfaInstance anInst)
        {
            AlfaViewDef answ = new AlfaViewDef();
            answ.Name = SplashScreen.ViewName;
            if (anInst != null)
            {
                AlfaTextValue locVal = anInst.GetTextValue(DbViewDefPropName);
                if (locVal != null && locVal.Defined())
                {
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(1024);
                    try
                    {
                        byte[] buff = Encoding.UTF8.GetBytes(locVal.Datum);
                        if (buff.Length > 0)
                        {
                            ms.Write(buff, 0, buff.Length);
                            ms.Seek(0, SeekOrigin.Begin);
                            XmlTextReader reader = new XmlTextReader(ms);
                            reader.XmlResolver = null;
                            // Moves the reader onto the first node so that AlfaViewDef.ReadXml
                            // starts on content rather than before the document.
                            reader.Read();
                            answ.ReadXml(reader);
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        ms.Dispose();
                    }
                }
            }
            return answ;
        }

        /// <summary>
        /// Looks up the row by current user and profile reference and uses only the first match;
        /// returns null when there is none.
        /// </summary>
        public static AlfaInstance GetInstance(AlfaModelSource ms)
        {
            AlfaInstance inst = null;
            string qry = "select REFSTR from ALFA_SPLASHSCREEN where USR=" + ms.User.Reference.ToSqlString() +
                " and PRF=" + ms.User.CurrentProfile.Reference.ToSqlString();
            GeneralQueryExecutor qe = new GeneralQueryExecutor(ms);
            AlfaDataSet ds = qe.ExecuteQuery(qry, "", AlfaReference.Empty, AlfaReference.Empty, null, null);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                inst = ms.GetInstance(ds[0].Reference);
            }
            return inst;
        }

        /// <summary>
        /// Looks for a bookmark folder whose NAME equals BookmarksFolderName and returns the first
        /// match; otherwise it creates the folder with that name and returns the new reference.
        /// </summary>
        public static AlfaReference EnsureBookmarkFolder(AlfaModelSource ms)
        {
            AlfaReference answ = AlfaReference.Empty;
            string qry = "select REFSTR, NAME from " + AppBookMark.FolderClass + " where NAME = '" + SplashScreen.BookmarksFolderName + "'";
            GeneralQueryExecutor qe = new GeneralQueryExecutor(ms);
            AlfaDataSet ds = qe.ExecuteQuery(qry, "", AlfaReference.Empty, AlfaReference.Empty, null, null);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                answ = ds[0].Reference;
            }
            else
            {
                AlfaClass locCls = ms.FindClassByName(AppBookMark.FolderClass);
                AlfaInstance inst = ms.CreateInstance(locCls);
                inst.PutValue("NAME", BookmarksFolderName);
                answ = inst.Reference;
            }
            return answ;
        }


        #endregion

        #region IAlfaXmlSerializable Members

        public void ReadXml(XmlReader xmlReader)
        {
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
        }

        #endregion
    }

    public class StdImportException : System.Exception
    {
        public StdImportException(string aMsg) : base(aMsg) { }
    }

    /// <summary>
    /// Collects the rows to import for one class: keyed instances to create or update in Instances
    /// and keyed deletions in InstancesToDelete. The two tables are independent, so the same key
    /// may appear in both.
    /// </summary>
    public class StdImportContainer
    {
        private string className = "";
        private int newInstCount = 0;
        private int oldInstCount = 0;
        private int runTimeInstId = 0;
        
        private System.Collections.Hashtable instances = new System.Collections.Hashtable();
        private System.Collections.Hashtable toDelete = new System.Collections.Hashtable();
        
        public StdImportContainer()
        {
        }

        public StdImportContainer(string aClassName)
        {
            className = aClassName;
        }

        public string ClassName
        {
            get{return className;}
            set{className = value;}
        }
        public int NewInstanceCount
        {
            get{return newInstCount;}
            set{newInstCount = value;}
        }
        public int OldInstanceCount
        {
            get{return oldInstCount;}
            set{oldInstCount = value;}
        }
        public int RunTimeInstId
        {
            get { return runTimeInstId; }
            set { runTimeInstId = value; }
        }
        public System.Collections.Hashtable Instances
        {
            get { return instances; }
        }

        public System.Collections.Hashtable InstancesToDelete
        {
            get { return toDelete; }
        }

        /// <summary>
        /// Passes instances.Count + 1 to ReserveInstanceId, e.g. 4 when three instances have been
        /// added, so it should be called after all instances are added; the returned value becomes
        /// RunTimeInstId.
        /// </summary>
        public void InitForImport(AlfaModelSource ms)
        {
            AlfaClass locCls = ms.FindClassByName(className);
            runTimeInstId = ms.ReserveInstanceId(locCls, instances.Count + 1);
        }

        /// <summary>
        /// The key is the string form of the instance's value for aKey. A missing or empty value
        /// returns false, and so does a key already present in the target table, which keeps the
        /// first instance, e.g. two rows with key "A1": the first returns true and the second
        /// false.
        /// </summary>
        public bool AddInstance(StdImportInstance impInst, string aKey)
        {
            AlfaValue locValue = impInst.GetValue(aKey);
            if (AlfaValue.IsNullOrEmpty(locValue))
                return false;
            // Deletion rows are checked for duplicates only against other deletions, never against
            // Instances.
            if (impInst.Delete)
            {
                if(toDelete.ContainsKey(locValue.ToString()))
                    return false;
                toDelete.Add(locValue.ToString(), impInst);
                return true;
            }
            if(instances.ContainsKey(locValue.ToString()))
                return false;
            instances.Add(locValue.ToString(), impInst);
            return true;
        }
    }
}
