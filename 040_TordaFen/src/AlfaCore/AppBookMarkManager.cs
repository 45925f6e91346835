using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Web;
using System.Text.RegularExpressions;

using QuanoLix;

namespace AlfaCore
{
    // *********************************** AppBookMarkManager ***********************************

    /// <summary>
    /// Helper class to access Briritor bookmarks
    /// </summary>
    /// 
    public class AppBookMarkManager
    {
        #region Shortcut Folder
        
        /// <summary>
	    /// Gets the shortcut folders of the given user.
	    /// </summary>
	    /// <param name="ms">The model source being used.</param>
	    /// <returns>The XML containing the folder names.</returns>
        public static AlfaDataSet GetUserShortcutFolders(AlfaModelSource ms)
        {
            AlfaSql sql = new AlfaSql("ALFA_SHORTCUT_FOLDER", "NAME", "NAME");
            sql.Where = "USER CONTAINS '"+ms.User.Reference+"'";

            return ms.GetDataSet(sql);
        }
        #endregion
        
        #region Bookmark

        /// <summary>
	    /// Gets the bookmarks of the given user.
	    /// </summary>
	    /// <param name="ms">The model source being used</param>
	    /// <param name="aUserRef">The reference of the user to be retrieved</param>
	    /// <param name="aFolderRef">The reference of the folder</param>
	    /// <param name="aCount">Max amount of records. Use -1 to get all</param>
	    /// <returns>The XML containing the bookmark names.</returns>
        public static AlfaDataSet GetUserBookmarks(AlfaModelSource ms, AlfaReference aUserRef, AlfaReference aFolderRef, int aCount)
        {
            // Results are ordered by POSITION and then by CREATION_DATE.
            AlfaSql sql = new AlfaSql("ALFA_SHORTCUT", "POSITION,CREATION_DATE,NAME,PROFILE,USER,VERSION,DESCRIPTION,PUBLIC", "POSITION,CREATION_DATE");
            // The filter is prefix-style "(AND a b c)". Without a folder it only matches bookmarks
            // that have no folder, not all bookmarks of the user.
            sql.Where = "(AND ";
            sql.Where = sql.Where + "USER CONTAINS '" + aUserRef + "' TYPE like 'Bookmark' ";
            if (!aFolderRef.IsEmpty) {
                sql.Where = sql.Where + "BELONGSTO CONTAINS '" + aFolderRef + "' ";
            } else {
                sql.Where += "BELONGSTO IS NULL ";
            }
            sql.Where += ")";
            // -1 means no limit on the number of records.
            sql.MaxRecCount = aCount;
            return ms.GetDataSet(sql);
        }
        /// <summary>
        /// Checks whether the given reference value refers to a bookmark. 
        /// </summary>
        /// <param name="ms">The model source being used</param>
        /// <param name="aRef">The given reference</param>
        /// <returns>true, if the given reference value refers to a bookmark</returns>
        public static bool IsBookmarkReference(AlfaModelSource ms, AlfaReference aRef)
        {
            bool res = false;
            // A null or empty reference returns false without looking up a class.
            if(!AlfaReference.IsNullOrEmpty(aRef))
            {
                AlfaClass cls = ms.FindClassById(aRef.ClassId);
                // If the class id is unknown, cls is null, the comparison is false, and the result
                // is false.
                res = (cls?.Name == AppBookMark.BookmarkClass);
            }
            return res;
        }
        /// <summary>
        /// Reads all bookmark instances from the ALFA_SHORTCUT table. 
        /// </summary>
        /// <param name="ms">The model source being used</param>
        /// <returns>List of AppBookMark containing a bookmark definition each</returns>
        public static List<AppBookMark> ReadAllBookmarks(AlfaModelSource ms)
        {
            var avRes = new List<AppBookMark>();
            // If the bookmark class does not exist in this model, an empty list is returned
            // without querying.
            if (!ms.Classes.Contains(AppBookMark.BookmarkClass)) {
                return avRes;
            }

            // Any failure while reading returns the bookmarks collected so far, possibly none,
            // instead of throwing.
            try {
                AlfaSql sql = new AlfaSql("ALFA_SHORTCUT", "CONTENT,NAME,DESCRIPTION,USER,PROFILE,BELONGSTO,CREATION_DATE", "");
                sql.Where = " TYPE like 'Bookmark' ";
                AlfaDataSet ds = ms.GetDataSet(sql);

                for(int i = 0; i < ds.Count; i++) {
                    string xml = ds.GetString(i, "CONTENT");

                    // Rows without CONTENT are skipped entirely.
                    if(!string.IsNullOrEmpty(xml)) {
                        AppBookMark av = new AppBookMark();
                        av.BookmarkRef = ds[i].Reference;

                        av.ReadXml(ms, xml);

                        // apply some properties in addition
                        string newName = ds.GetString(i, "NAME");
                        if (!string.IsNullOrEmpty(newName)) {
                            av.Caption = newName;
                        }

                        string description = ds.GetString(i, "DESCRIPTION");
                        if (!string.IsNullOrEmpty(description)) {
                            av.Comments = description;
                        }

                        AlfaReference refUser = ds.GetReference(i, "USER");
                        if (!AlfaReference.IsNullOrEmpty(refUser)) {
                            av.User = refUser;
                        }

                        string profile = ds.GetString(i, "PROFILE");
                        if (!string.IsNullOrEmpty(profile)) {
                            av.Profile = profile;
                        }

                        refUser = ds.GetReference(i, "BELONGSTO");
                        if (!AlfaReference.IsNullOrEmpty(refUser)) {
                            av.FolderRef = refUser;
                        }

                        DateTime created = ds.GetDate(i, "CREATION_DATE");
                        // MinValue and MaxValue mark an undefined date, so CreationDate keeps
                        // whatever ReadXml set.
                        if (created != DateTime.MinValue && created != DateTime.MaxValue) {
                            av.CreationDate = created;
                        }

                        if (av != null) {
                            avRes.Add(av);
                        }
                    }
                }
            }
            catch (Exception) {
                /* nothing*/
            }
            return avRes;
        }
        /// <summary>
		/// Reads the bookmark definition for the given instance in the ALFA_SHORTCUT table. 
		/// </summary>
		/// <param name="ms">The model source being used</param>
		/// <param name="aShortcutRef">The reference of the shortcut instance</param>
        /// <returns>AppBookMark containing the bookmark definition</returns>
        public static AppBookMark ReadBookmark(AlfaModelSource ms, AlfaReference aShortcutRef,
            Dictionary<AlfaReference, AlfaDataSet> bmkTrConfigDict = null)
        {
            AlfaInstance inst = ms.GetInstance(aShortcutRef);
            if (inst == null) {
                return null;
            }
            // A shortcut without CONTENT is treated as not a bookmark, and null is returned.
            AlfaTextValue val = inst.GetTextValue("CONTENT");
            if (val == null || !val.Defined()) {
                return null;
            }

            AppBookMark bm = new AppBookMark();
            bm.BookmarkRef = aShortcutRef;

            // The XML content is read first. The columns applied afterwards override what the XML
            // contains whenever they are defined.
            bm.ReadXml(ms, val.ToString());

            // apply some properties in addition
            AlfaStrValue nameVal = inst.GetStrValue("NAME");
            if (nameVal != null && nameVal.Defined()) {
                // The NAME column goes to Caption, as in ReadAllBookmarks, and also to Name,
                // which callers pass on as the usage entry point.
                bm.Name = nameVal.Datum;
                bm.Caption = nameVal.Datum;
            }

            val = inst.GetTextValue("DESCRIPTION");
            if (val != null && val.Defined()) {
                bm.Comments = val.Datum;
            }

            AlfaRefValue refVal = inst.GetRefValue("USER");
            if (refVal != null && refVal.Defined()) {
                bm.User = refVal.Datum;
            }

            nameVal = inst.GetStrValue("PROFILE");
            if (nameVal != null && nameVal.Defined()) {
                bm.Profile = nameVal.Datum;
            }

            refVal = inst.GetRefValue("BELONGSTO");
            if (refVal != null && refVal.Defined()) {
                bm.FolderRef = refVal.Datum;
            }

            AlfaDateTimeValue dtVal = inst.GetDateTimeValue("CREATION_DATE");
            if (dtVal != null && dtVal.Defined()) {
                bm.CreationDate = dtVal.Datum;
            }

            // translation settings
            AlfaDataSet ds = null;
            // A caller reading many bookmarks can pass preloaded translation settings keyed by
            // shortcut reference. A missing key leaves ds null, which means no Manual settings.
            if (bmkTrConfigDict != null) {
                bmkTrConfigDict.TryGetValue(aShortcutRef, out ds);
            } else {
                // Only rows marked Manual for DataTranslation count. Any other A_VALUE leaves both
                // NoAutoTranslate flags unset.
                string sql = "SELECT REFSTR, PROP_NAME FROM ALFA_INSTANCE_PROP_CONFIG " +
                    "WHERE A_VALUE = 'Manual' AND PROP_ATTRIBUTE = 'DataTranslation' AND INSTANCE_REF = " +
                    aShortcutRef.ToSqlString();
                ds = ms.GetDataSetSql(sql);
            }
            if (ds != null) {
                for (int i = 0; i < ds.Count; i++) {
                    // The REFSTR value read here is discarded.
                    ds.GetReference(i, "REFSTR");
                    string propName = ds.GetString(i, "PROP_NAME");
                    if (propName == "NAME") {
                        bm.NoAutoTranslateName = "Manual";
                    } else if (propName == "DESCRIPTION") {
                        bm.NoAutoTranslateDesc = "Manual";
                    }
                }
            }
            // Translations is always reset to empty, so a bookmark read here carries no
            // translation rows. Passing it straight back to CreateShortcut writes no translations.
            bm.Translations = "";

            return bm;
        }
        #endregion

        #region Shortcut
        
        /// <summary>
        ///  Check if the shortcut or bookmark with given id currently exists
        /// </summary>
        /// <param name="ms">The model source being used</param>
        /// <param name="aShortcutRef">The reference of the shortcut instance</param>
        /// <returns>The type of the shortcut instance or empty string if there's no such shortcut</returns>
        public static String GetShortcutType (AlfaModelSource ms, AlfaReference aShortcutRef)
		{
			// The lookup goes by reference alone, so any shortcut type is returned, such as
			// Bookmark or ExpressView.
			AlfaRefArray refs = new AlfaRefArray(aShortcutRef);
            AlfaDataSet ds = ms.GetDataSet(refs, "TYPE", "TYPE");
            refs.Clear();
            if(ds.Count > 0) {
                return ds.GetString(0, "TYPE");
            }
            // An empty string means no instance exists for the reference.
            return "";
        }
        /// <summary>
		/// Creates the shortcut instance in the ALFA_SHORTCUT table. 
		/// </summary>
		/// <param name="ms">The model source being used</param>
		/// <param name="aType">The type of the shortcut: ExpressView or Bookmark</param>
		/// <param name="aBookmark">The bookmark definition of the express view</param>
		/// <returns>The created instance reference</returns>
		public static AlfaReference CreateShortcut(AlfaModelSource ms, string aType, AppBookMark aBookmark)
		{
			// check if express view already exists
			string techName = aBookmark.BaseReference;
			// Empty parts are skipped, so two bookmarks that differ only in which part is empty
			// can produce the same techName.
			if(aBookmark.ObjectView != "")
				techName += ":" + aBookmark.ObjectView;
			if(aBookmark.ObjectViewEntry != "")
				techName += ":" + aBookmark.ObjectViewEntry;
			if(aBookmark.Profile != "")
				techName += ":"+ aBookmark.Profile;
			if(aBookmark.Module != "")
				techName += ":" + aBookmark.Module;
			if(aBookmark.Function != "")
				techName += ":" + aBookmark.Function;

			AlfaSql sql = new AlfaSql("ALFA_SHORTCUT", "NAME");
			// The duplicate check applies to every aType, but TECH_NAME is only written for
			// ExpressView. In practice it only finds existing express views of the same user.
			sql.Where = "(AND USER CONTAINS '" + aBookmark.User + "' TECH_NAME like '" + AlfaSql.GetSqlString(techName) + "')";

			AlfaDataSet ds = ms.GetDataSet(sql);
			if(ds.Count > 0)
			{
				throw new AlfaCoreException(Tr.Translate("An express view already exists."));
			}

           AlfaReference newInstRef = AlfaReference.Empty;

            // Every write below belongs to one in-memory transaction. It is committed only if no
            // exception occurred, otherwise it is rolled back.
            ms.StartInMemoryTransaction(true);
            Exception exc = null;
            try
            {
                AlfaClass cls = ms.FindClassByName("ALFA_SHORTCUT");
                if(cls == null)
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("Class '{0}' has not been found."), "ALFA_SHORTCUT"));
                }
                AlfaInstance inst = ms.CreateInstance(cls);
                if(inst == null)
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("Cannot create the instance of '{0}'"), "ALFA_SHORTCUT"));
                }

                string strXML = aBookmark.WriteXml();

                inst.PutValue("NAME", aBookmark.Caption);
                inst.PutValue("PROFILE", aBookmark.Profile);
                inst.PutValue("USER", aBookmark.User);
                inst.PutValue("CONTENT", strXML);
                inst.PutValue("TYPE", aType);
                inst.PutValue("VERSION", aBookmark.Version);
                inst.PutValue("DESCRIPTION", aBookmark.Comments);
                inst.PutValue("BOOKMARK_TYPE", Enum.GetName(typeof(BookmarkType), aBookmark.BookmarkType));
                // BELONGSTO is left unset for an empty folder, so GetUserBookmarks finds the
                // bookmark through its "BELONGSTO IS NULL" branch.
                if(!aBookmark.FolderRef.IsEmpty)
                    inst.PutValue("BELONGSTO", aBookmark.FolderRef);

                // A bookmark without a creation date is stamped with today's date (no time part),
                // and the caller's object is updated as well.
                if (aBookmark.CreationDate == DateTime.MinValue) {
                    aBookmark.CreationDate = DateTime.Today;
                }
                inst.PutValue("CREATION_DATE", aBookmark.CreationDate);

                if(aType == "ExpressView")
                {
					inst.PutValue("REFSPATH", aBookmark.BaseReference.ToString());
					inst.PutValue("TECH_NAME", techName);
				}

                // handle translations
                string colSep = "<sep1/>"; //(from AppBookMark)
                string rowSep = "<sep2/>";
                // Translations is a list of rows separated by "<sep2/>", each holding
                // "PROP_CULTURE<sep1/>text". For example,
                // "NAME_1031<sep1/>Hallo<sep2/>DESCRIPTION_1033<sep1/>" sets the NAME translation
                // for culture 1031 and clears the DESCRIPTION translation for 1033. An empty
                // Translations string yields one empty row, which the inner try absorbs.
                foreach (string s in Regex.Split(aBookmark.Translations, rowSep)) {
                    string[] arr = Regex.Split(s, colSep);
                    string[] nameCulture = arr[0].Split('_');
                    // A malformed row or a rejected property name is ignored on its own, so a
                    // single bad entry does not roll back the whole shortcut.
                    try {
                        string txt = arr.Length > 1 ? arr[1] : "";
                        string propName = nameCulture[0];

                        // If the culture suffix is missing or not numeric, cult stays 0 and the
                        // text is applied with culture 0.
                        int cult = 0;
                        if (nameCulture.Length > 1) {
                            int.TryParse(nameCulture[1], out cult);
                        }

                        // Entries with culture 127 are not written as instance translations here,
                        // while InsertTranslateEvent maps the same value to the default culture's
                        // base culture, so both loops must keep treating 127 the same way.
                        if (cult == 127) {
                            continue;
                        }

                        // An entry with empty text removes an existing translation instead of
                        // storing an empty string.
                        if (string.IsNullOrEmpty(txt)) {
                            inst.ClearValueTranslation(propName, cult);
                        } else {
                            inst.PutValueTranslation(propName, txt, cult);
                        }
                    } catch (Exception) {
                        
                    }
                }

                newInstRef = inst.Reference;

                // Automatic translation runs only when the class and its properties allow it, at
                // least one non-default culture has instance translation switched on, and the
                // translation service is enabled.
                bool autoTranslate = false;
                if (cls.IsInstanceAutoTranslatable && cls.HasAutoTranslatableProperties) {
                    int cntAutoTranslatedCultures = 0;
                    foreach (AlfaMMCulture culture in ms.MultiCultureManager.MMCultures) {
                        if (!culture.IsDefault && culture.IsInstTrans) {
                            cntAutoTranslatedCultures++;
                        }
                    }
                    if (cntAutoTranslatedCultures > 0 && AlfaTranslationServicesManager.AutomatedTranslationsEnabled) {
                        autoTranslate = true;
                    }
                }

                if (autoTranslate) {
                    // The Manual markers are stored only when automatic translation is active,
                    // because they exist to keep the service from overwriting hand-made texts.
                    if (aBookmark.NoAutoTranslateName == "Manual" || aBookmark.NoAutoTranslateDesc == "Manual") {
                        AlfaClass trPropClass = ms.FindClassByName("ALFA_INSTANCE_PROP_CONFIG");
                        if (trPropClass == null) {
                            throw new AlfaCoreException(string.Format(Tr.Translate("Class '{0}' has not been found."), "ALFA_INSTANCE_PROP_CONFIG"));
                        }
                        if (aBookmark.NoAutoTranslateName == "Manual") {
                            AlfaInstance trPropInst = ms.CreateInstance(trPropClass);
                            if (trPropInst == null) {
                                throw new AlfaCoreException(string.Format(Tr.Translate("Cannot create the instance of '{0}'"), "ALFA_INSTANCE_PROP_CONFIG"));
                            }
                            trPropInst.PutValue("INSTANCE_REF", newInstRef);
                            trPropInst.PutValue("PROP_NAME", "NAME");
                            trPropInst.PutValue("A_VALUE", aBookmark.NoAutoTranslateName);
                            trPropInst.PutValue("LAST_CHANGED", DateTime.Now);
                            trPropInst.PutValue("PROP_ATTRIBUTE", "DataTranslation");
                        }
                        if (aBookmark.NoAutoTranslateDesc == "Manual") {
                            AlfaInstance trPropInst = ms.CreateInstance(trPropClass);
                            if (trPropInst == null) {
                                throw new AlfaCoreException(string.Format(Tr.Translate("Cannot create the instance of '{0}'"), "ALFA_INSTANCE_PROP_CONFIG"));
                            }
                            trPropInst.PutValue("INSTANCE_REF", newInstRef);
                            trPropInst.PutValue("PROP_NAME", "DESCRIPTION");
                            trPropInst.PutValue("A_VALUE", aBookmark.NoAutoTranslateDesc);
                            trPropInst.PutValue("LAST_CHANGED", DateTime.Now);
                            trPropInst.PutValue("PROP_ATTRIBUTE", "DataTranslation");
                        }
                    }
                    // The event is queued inside the same in-memory transaction after newInstRef
                    // is set, so it always points to the shortcut being created.
                    InsertTranslateEvent(ms, cls, aBookmark, newInstRef);
                }
            }
            catch(Exception ex)
            {
                exc = ex;
            }
            finally
            {
                try
                {
                    // The second argument is false in both callers of this pattern; only the first
                    // argument decides between commit and rollback.
                    ms.EndInMemoryTransaction(exc == null, false);
                }
                catch(Exception ex)
                {
                    // An error while ending the transaction replaces any earlier exception, so the
                    // first cause can be lost.
                    exc = ex;
                }
            }
            if(exc != null)
            {
                // Rethrowing with "throw exc" resets the stack trace to this line.
                throw exc;
            }
            // BookmarkRef is only set after a successful commit, so a failed create leaves the
            // caller's bookmark unchanged.
            aBookmark.BookmarkRef = newInstRef;
            return newInstRef;
        }

        /// <summary>
        /// Inserts a database event for translation of instance
        /// </summary>
        /// <param name="ms">The model source being used</param>
        /// <param name="aClass">Class to which the translatable instance belongs</param>
        /// <param name="aBookmark">The translatable bookmark</param>
        /// <param name="aRef">The reference of the translatable instance</param>
        private static void InsertTranslateEvent(AlfaModelSource ms, AlfaClass aClass, AppBookMark aBookmark, AlfaReference aRef)
        {
            Dictionary<string, string> eventContent = new Dictionary<string, string>();

            string autoTranslateProps = "";
            string changedProps = "";

            var trMgr = new AlfaTranslationManager(ms);

            // prepare changed properties list
            AlfaIntArray cultsTrNames = new AlfaIntArray();
            AlfaIntArray cultsTrDescTxts = new AlfaIntArray();

            string colSep = "<sep1/>"; //(from AppBookMark)
            string rowSep = "<sep2/>";
            // This parsing must match the loop in CreateShortcut, because the cultures collected
            // here describe the translations that were just written there.
            string[] rows = Regex.Split(aBookmark.Translations, rowSep);
            for (int i = 0; i < rows.Length; i++) {
                string[] arr = Regex.Split(rows[i], colSep);
                string[] nameCulture = arr[0].Split('_');
                string txt = arr.Length > 1 ? arr[1] : "";
                string propName = nameCulture[0];

                int cult = 0;
                if (nameCulture.Length > 1) {
                    int.TryParse(nameCulture[1], out cult);
                }
                // Culture 127 is reported as the default culture's base culture, so it shows up in
                // the changed-properties list under a real culture number even though
                // CreateShortcut never stored it as a translation.
                if (cult == 127) {
                    cult = ms.MultiCultureManager.DefaultCulture.BaseCulture;
                }

                if (!string.IsNullOrEmpty(txt)) {
                    if (propName == "NAME") {
                        cultsTrNames.Add(cult);
                    } else if (propName == "DESCRIPTION") {
                        cultsTrDescTxts.Add(cult);
                    }
                }
            }

            //determine autotranslateable properties
            AlfaStrArray autoTransPropNames = new AlfaStrArray();
            if (aClass.EnableInstanceTranslation && aClass.IsPropertyTranslatable("NAME")) {
                autoTransPropNames.Add("NAME");
            }
            if (aClass.EnableInstanceTranslation && aClass.IsPropertyTranslatable("DESCRIPTION")) {
                autoTransPropNames.Add("DESCRIPTION");
            }

            for (int i = 0; i < autoTransPropNames.Count; i++) {
                string propName = autoTransPropNames[i];
                if (!string.IsNullOrEmpty(propName)) {
                    AlfaIntArray cultsInPropTrText = new AlfaIntArray();
                    if (propName == "NAME") {
                        cultsInPropTrText = cultsTrNames;
                    } else if (propName == "DESCRIPTION") {
                        cultsInPropTrText = cultsTrDescTxts;
                    }
                    if (cultsInPropTrText != null && cultsInPropTrText.Count > 0) {
                        if (!string.IsNullOrEmpty(changedProps)) {
                            changedProps += "&";
                        }
                        changedProps += propName;
                        for (int k = 0; k < cultsInPropTrText.Count; k++) {
                            // changedProps has the form "PROP|cult|cult&PROP|cult". For example,
                            // NAME translated into 1031 and 1036 plus DESCRIPTION into 1033 gives
                            // "NAME|1031|1036&DESCRIPTION|1033".
                            changedProps += ("|" + cultsInPropTrText[k].ToString());
                        }
                    }
                }

                bool propTrInst = aClass.IsPropertyAutoTranslatable(propName);
                if (propTrInst) {
                    propTrInst = AlfaTranslationManager.IsInstancePropertyAutoTranslatable(ms, aRef, propName);
                }
                if (propTrInst) {
                    // Any non-empty NoAutoTranslate value excludes the property, not only
                    // "Manual", so this check is wider than the one that writes
                    // ALFA_INSTANCE_PROP_CONFIG rows.
                    if (propName == "NAME" && !string.IsNullOrEmpty(aBookmark.NoAutoTranslateName)) {
                        propTrInst = false;
                    } else if (propName == "DESCRIPTION" && !string.IsNullOrEmpty(aBookmark.NoAutoTranslateDesc)) {
                        propTrInst = false;
                    }
                }
                if (propTrInst) {
                    // autoTranslateProps is '&'-joined property names, for example
                    // "NAME&DESCRIPTION", or empty when nothing qualifies. The event is still
                    // registered in that case.
                    if (!string.IsNullOrEmpty(autoTranslateProps)) {
                        autoTranslateProps += "&";
                    }
                    autoTranslateProps += propName;
                }
            }

            //prepare event content
            eventContent.Add("@InstanceRef", aRef.ToString());
            eventContent.Add("@Properties", autoTranslateProps);
            eventContent.Add("@ChangedProps", changedProps);
            // The current data culture is sent only when the system settings ask for translation
            // into the primary culture.
            if (trMgr.CheckTranslateToPrimary()) {
                // translation into the current data culture requested by system settings
                eventContent.Add("@CurrentUIDataCulture", ms.DataCulture.ToString());
            }

            // A failure to register the event is only logged, so CreateShortcut still commits the
            // shortcut without a translation job.
            try {
                ms.EventManager.RegisterEvent("GetAutomatedTranslations_For_Instance", aRef, AlfaReference.Empty, AlfaReference.Empty, eventContent, "", new DateTime(), 0, false, Events.EventTriggerTypes.BRIRITOR, "", "", null, null);
            } catch (Exception ex) {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }
        }

        /// <summary>
		/// Creates a web message instance in the ALFA_WEB_MESSAGE table. 
		/// </summary>
		/// <param name="ms">The model source being used</param>
        /// <param name="aName">The use case name of the message type</param>
        /// <param name="aContent">The XML containing the message to be sent to the web client</param>
		/// <returns>The created instance GUID</returns>
        public static string CreateWebMessage(AlfaModelSource ms, string aName, string aContent)
        {
            // The type is stored as an empty string.
            return CreateWebMessage(ms, aName, aContent, "");
        }
        /// <summary>
		/// Creates a web message instance in the ALFA_WEB_MESSAGE table. 
		/// </summary>
		/// <param name="ms">The model source being used</param>
        /// <param name="aName">The use case name of the message type</param>
        /// <param name="aContent">The XML containing the message to be sent to the web client</param>
        /// <param name="aType">The type of the message</param>
		/// <returns>The created instance GUID</returns>
        public static string CreateWebMessage(AlfaModelSource ms, string aName, string aContent, string aType)
        {
            string guid = "";
            ms.StartInMemoryTransaction(true);
            Exception exc = null;
            try
            {
                AlfaClass cls = ms.FindClassByName("ALFA_WEB_MESSAGE");
                if (cls == null)
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("Class '{0}' has not been found."), "ALFA_WEB_MESSAGE"));
                }
                AlfaInstance inst = ms.CreateInstance(cls);
                if (inst == null)
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("Cannot create the instance of '{0}'"), "ALFA_WEB_MESSAGE"));
                }

                // The GUID is generated here and returned to the caller, which uses it to find the
                // message again through GetWebMessageContent or GetWebMessageReference.
                guid = AlfaGuid.New();
                inst.PutValue("NAME", aName);
                inst.PutValue("GUID", guid);
                inst.PutValue("CONTENT", aContent);
                inst.PutValue("TYPE", aType);
            }
            catch (Exception ex)
            {
                exc = ex;
            }
            finally
            {
                try
                {
                    ms.EndInMemoryTransaction(exc == null, false);
                }
                catch (Exception ex)
                {
                    exc = ex;
                }
            }
            if (exc != null)
            {
                throw exc;
            }
            // An empty string is returned only if no exception occurred before the GUID was
            // assigned; any failure is rethrown instead.
            return guid;
        }
        /// <summary>
        /// Gets the content of the bookmark.
        /// </summary>
        /// <param name="aMS">The model source being used.</param>
        /// <param name="aRef">The reference of the shortcut.</param>
		/// <param name="aGuid">The GUID of the shortcut instance (out).</param>
        /// <returns>The XML content of the bookmark</returns>
        public static string GetBookmarkContent(AlfaModelSource aMS, AlfaReference aRef, out string aGuid)
        {
            aGuid = "";
            string sql = string.Format("SELECT INSTGUID,CONTENT FROM ALFA_SHORTCUT WHERE REFSTR = '{0}'", aRef);
            AlfaDataSet ds = aMS.GetDataSetSql(sql);
            if(ds.Count > 0)
            {
                // INSTGUID is the instance GUID column and differs from the GUID column written by
                // CreateWebMessage.
                aGuid = ds.GetString(0, "INSTGUID");
                return ds.GetString(0, "CONTENT");
            }
            // A missing shortcut throws instead of returning null, unlike ReadBookmark.
            throw new AlfaCoreException(Tr.Translate("Cannot find the bookmark."));
        }
        /// <summary>
        /// Gets the content of a web message.
        /// </summary>
        /// <param name="aMS">The model source being used.</param>
        /// <param name="aGuid">The GUID of the message.</param>
		/// <param name="aRef">The reference of the message instance (out).</param>
        /// <returns>The XML content of the web message</returns>
        public static string GetWebMessageContent(AlfaModelSource aMS, string aGuid, out AlfaReference aRef)
        {
            aRef = AlfaReference.Empty;
            // A null GUID is searched as an empty string.
            string sql = string.Format("SELECT REFSTR,CONTENT FROM ALFA_WEB_MESSAGE WHERE GUID = '{0}'", AlfaSql.GetSqlString(aGuid ?? ""));
            AlfaDataSet ds = aMS.GetDataSetSql(sql);
            if(ds.Count > 0)
            {
                aRef = ds.GetReference(0, "REFSTR");
                return ds.GetString(0, "CONTENT");
            }
            // A missing message throws WEB_MESSAGE_INSTANCE_NOT_FOUND so callers can tell this
            // case apart from other errors.
            throw new AlfaException(AlfaError.WEB_MESSAGE_INSTANCE_NOT_FOUND, Tr.Translate("Cannot find the Web message."));
        }
        /// <summary>
        /// Gets the content of a web message.
        /// </summary>
        /// <param name="aMS">The model source being used.</param>
        /// <param name="aRef">The reference of the message instance.</param>
		/// <param name="aGuid">The GUID of the message instance (out).</param>
        /// <returns>The XML content of the web message</returns>
        public static string GetWebMessageContent(AlfaModelSource aMS, AlfaReference aRef, out string aGuid)
        {
            aGuid = "";
            string sql = string.Format("SELECT INSTGUID,CONTENT FROM ALFA_WEB_MESSAGE WHERE REFSTR = '{0}'", aRef);
            AlfaDataSet ds = aMS.GetDataSetSql(sql);
            if(ds.Count > 0)
            {
                aGuid = ds.GetString(0, "INSTGUID");
                return ds.GetString(0, "CONTENT");
            }
            throw new AlfaException(AlfaError.WEB_MESSAGE_INSTANCE_NOT_FOUND, Tr.Translate("Cannot find the Web message."));
        }
        /// <summary>
        /// Gets the web message guid for the given instance reference.
        /// </summary>
        /// <param name="aMS">The model source being used.</param>
        /// <param name="aRef">The reference of the message instance.</param>
        /// <returns>The GUID of the web message instance or empty string</returns>
        public static string GetWebMessageGuid(AlfaModelSource aMS, AlfaReference aRef)
        {
            AlfaSql sql = new AlfaSql("ALFA_WEB_MESSAGE", "GUID", "");
            // GUID is the column set by CreateWebMessage, not INSTGUID.
            sql.Where = "RefStr = '" + aRef + "'";
            AlfaDataSet ds = aMS.GetDataSet(sql);
            if(ds.Count > 0)
            {
                return ds.GetString(0, "GUID");
            }
            // An empty string means no message has this reference.
            return "";
        }
        /// <summary>
        /// Gets the web message reference for the given guid.
        /// </summary>
        /// <param name="aMS">The model source being used.</param>
        /// <param name="aGuid">The web message GUID.</param>
        /// <returns>The web message reference or null reference</returns>
        public static AlfaReference GetWebMessageReference(AlfaModelSource aMS, string aGuid)
        {
            AlfaSql sql = new AlfaSql("ALFA_WEB_MESSAGE", "GUID", "");
            sql.Where = "GUID = '" + AlfaSql.GetSqlString(aGuid ?? "") + "'";
            AlfaDataSet ds = aMS.GetDataSet(sql);
            if(ds.Count > 0)
            {
                return ds[0].Reference;
            }
            // Empty means no message has this GUID.
            return AlfaReference.Empty;
        }
        #endregion
    }
    // *********************************** BookmarkContext ***********************************
	/// <summary>
	/// A BookmarkContext is an object that contains a context key and value.
	/// </summary>
    public class BookmarkContext
    {
        private string key = "";
        private string value = "";
		/// <summary>
		/// Constructor of the class BookmarkContext
		/// </summary>
        public BookmarkContext(){}
        /// <summary>
		/// Constructor of the class BookmarkContext
		/// </summary>
		/// <param name="aKey">The key of the context</param>
		/// <param name="aValue">The value of the context</param>
        public BookmarkContext(string aKey, string aValue)
        {
            key = aKey;
            value = aValue;
        }
        /// <summary>
		/// Gets or sets the key of the context.
		/// </summary>
		/// <returns>The key of the context</returns>
		/// <param name="value">The new key value</param>
        public string Key
        {
            get{
                return key;
            }
            set{
                key = value;
            }
        }
        /// <summary>
		/// Gets or sets the value of the context.
		/// </summary>
		/// <returns>The value of the context</returns>
		/// <param name="value">The new value</param>
        public string Value
        {
            get{
                return value;
            }
            set{
                this.value = value;
            }
        }
		/// <summary>
		/// Reads the BookmarkContext from Xml
		/// </summary>
		/// <param name="reader">The XmlReader to be read</param>
        public void ReadXml(XmlReader reader)
        {
            // Attributes other than Key and Value are ignored. A missing attribute keeps its
            // previous value, which starts as an empty string.
            for(int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if(reader.Name == "Key")
                {
                    key = reader.Value;
                }
                else if(reader.Name == "Value")
                {
                    value = reader.Value;
                }
            }
            // The reader is moved back to the element so that IsEmptyElement and the skip loop
            // start from it.
            reader.MoveToElement();
		    if(reader.IsEmptyElement)
		    {
			    return;
		    }
		    // Child content is skipped up to the first end element, which leaves the reader on
		    // this element's end tag only when the children contain no nested elements.
		    while(reader.Read())
		    {
			    if(reader.NodeType == XmlNodeType.EndElement)
			    {
				    return;
			    }
		    }
        }
		/// <summary>
		/// Writes the BookmarkContext to the specified stream
		/// </summary>
		/// <param name="xmlWriter">The XmlWriter used to write the BookmarkContext</param>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // The element and attribute names must match those checked in ReadXml.
            xmlWriter.WriteStartElement("BookmarkContext");
            xmlWriter.WriteAttributeString("Key", key);
            xmlWriter.WriteAttributeString("Value", value);
            xmlWriter.WriteEndElement();
        }
    }
    // *********************************** AppBookmarkLink ***********************************
    /// <summary>
	/// An AppBookmarkLink contains a bookmark and the notification object link.
	/// </summary>
    public class AppBookmarkLink
    {
        AppBookMark bm;
        /// <summary>
        /// MsgGuid and Link start as empty strings, while the bookmark stays null unless it is
        /// given.
        /// </summary>
        string msgGuid = "";
        string link = "";
		/// <summary>
        /// Constructor of the class AppBookmarkLink
		/// </summary>
        public AppBookmarkLink(){}
		/// <summary>
		/// Constructor of the class AppBookmarkLink
		/// </summary>
		/// <param name="aBookmark">The bookmark</param>
        public AppBookmarkLink(AppBookMark aBookmark)
        {
            bm = aBookmark;
        }
		/// <summary>
		/// Gets or sets the bookmark.
		/// </summary>
		/// <returns>The bookmark</returns>
		/// <param name="value">The new bookmark value</param>
        public AppBookMark Bookmark
        {
            get{
                return bm;
            }
            set{
                bm = value;
            }
        }
		/// <summary>
		/// Gets or sets the message guid.
		/// </summary>
		/// <returns>The message guid (empty string if not available)</returns>
		/// <param name="value">The new message guid value</param>
        public string MsgGuid
        {
            get{
                return msgGuid;
            }
            set{
                msgGuid = value;
            }
        }
		/// <summary>
		/// Gets or sets the link.
		/// </summary>
		/// <returns>The link</returns>
		/// <param name="value">The new link value</param>
        public string Link
        {
            get{
                return link;
            }
            set{
                link = value;
            }
        }
    }
}
