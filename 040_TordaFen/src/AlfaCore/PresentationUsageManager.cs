/*
 * Records which presentations a user opens (business functions, content areas, cockpits, reports,
 * views, wizards and data workbenches) as rows of a usage tracking table, and restores such rows
 * from a binary backup stream. Each Register method builds a record through Create and inserts it
 * via SaveInfoDatabase. It then either makes the record CurrentUsage or attaches it under the
 * current one as a sub-object. Closing the current record stamps an end time and updates its row,
 * passing that end time on to its sub-objects. CurrentUsage, CurrentEntryPoint and
 * CurrentEntryPointID are shared state read by each insert, so the order of calls decides how
 * records link to one another.
 */
using System;
using QuanoLix;
using System.IO;
using AlfaCore.Rest.v2;
using System.Linq;

namespace AlfaCore
{
    public class PresentationUsageManager
    {
        /// <summary>
        /// Table name used by the INSERT and UPDATE statements and to resolve the class id; Restore
        /// creates a table of the same name with a literal statement.
        /// </summary>
        public const string ALFATABLE_NAME = "ALFA_PRES_USAGE_TRACKING";
        public const string ALFATABLE_ALFAREPORT = "ALFA_REPORT";

        /// <summary>
        /// Column names below serve both as SQL column names and, prefixed with "@", as parameter
        /// names in SaveInfoDatabase, so a key in the parameter collection must equal its column
        /// constant.
        /// </summary>
        public const string ALFACOL_TRACKID = "TRACK_ID";
        public const string ALFACOL_PRES_NAME = "PRESENTATION_NAME";
        public const string ALFACOL_PRES_TYPE = "PRESENTATION_TYPE";
        public const string ALFACOL_ENTRYPOINT_TYPE = "ENTRYPOINT_TYPE";
        public const string ALFACOL_ENTRYPOINT_NAME = "ENTRYPOINT_NAME";
        public const string ALFACOL_NAVISRC_TRACKID = "NAVIGATION_SOURCE_TRACKID";
        public const string ALFACOL_NAVISRC_NAME = "NAVIGATION_SOURCE_NAME";
        public const string ALFACOL_NAVISRC_TYPE = "NAVIGATION_SOURCE_TYPE";
        public const string ALFACOL_BASEOBJECT_ID = "BASEOBJECT_ID";
        public const string ALFACOL_BASEOBJECT_NAME = "BASEOBJECT_NAME";
        public const string ALFACOL_BASEOBJECT_CLASS = "BASEOBJECT_CLASS";
        public const string ALFACOL_USER_ID = "USER_ID";
        public const string ALFACOL_USER_PROFILE = "USER_PROFILE";
        public const string ALFACOL_START = "START_TIME";
        public const string ALFACOL_END = "END_TIME";
        public const string ALFACOL_CONTEXT = "CONTEXT_INFO";
        public const string ALFACOL_DETAILS = "DETAILS";
        public const string ALFACOL_POLICY_ID = "POLICY_ID";
        public const string ALFACOL_SESSION_ID = "SESSIONS_ID";
        public const string ALFACOL_SUBSESSION_ID = "SUBSESSION_ID";
        public const string ALFACOL_MANDATEMASK = "MANDATEMASK";
        public const string ALFACOL_INSTGUID = "INSTGUID";
        public const string AFLACOL_REFSTR = "REFSTR";
        public const string ALFACOL_ALFA_INSTID = "ALFA_INSTID";
        public const string ALFACOL_PREPARE_TIME = "PREPARE_TIME";
        public const string ALFACOL_PREPARE_DURATION = "PREPARE_DURATION";

        /// <summary>
        /// ms supplies alias settings, database access, user and session data; cntx is used here
        /// only to look up the class id of the tracking table.
        /// </summary>
        internal AlfaModelSource ms;
        internal IAlfaContext cntx;
        /// <summary>
        /// Class id of the tracking table; -1 means not yet resolved, and SaveInfoDatabase retries
        /// the lookup on every save until it gets another value.
        /// </summary>
        public int _iDBClassID = -1;

        /// <summary>
        /// Set up only by Init for the AlfaRest storage type; Clear drops the client.
        /// </summary>
        private AlfaCore.Rest.v2.AlfaRestClient restClient;
        private AlfaCore.Rest.v2.AlfaRestConnectionInfo restClientConn;
        /// <summary>
        /// Selected by the alias setting TrackPresentationUsage; None switches tracking off, making
        /// every Register method return null.
        /// </summary>
        public enum StorageTypes { None, LocalDB, AlfaRest,
        };
        public enum EntryPoints { None, GlobalSearch, GuidePage, GuideView, SplashScreen, MastheadMenu, MainMenu, Bookmark, Bot, ExternalLink, ExtendedAccess, WebMessage, Login,
        };
        /// <summary>
        /// Entry point and its name through which the user arrived; both are copied into every
        /// inserted row until SetCurrentEntryPoint changes them.
        /// </summary>
        public EntryPoints CurrentEntryPoint = EntryPoints.None;
        public string CurrentEntryPointID = "";
        /// <summary>
        /// Open top-level record, or null. New records take it as their navigation source, and it
        /// receives an end time when it is replaced.
        /// </summary>
        public PresentationUsageInfo CurrentUsage = null;

        public PresentationUsageManager(AlfaModelSource aModelSource)
        {
            ms = aModelSource;
            cntx = ms.Context;
        }

        /// <summary>
        /// Returns false when tracking is off or the storage type is not handled. LocalDB needs no
        /// preparation. For AlfaRest it builds and initializes a REST client, then uses a
        /// self-reflective connection when the alias names none, or looks up the named one; a null
        /// connection throws AlfaSystemException with a translated message.
        /// </summary>
        public bool Init()
        {
            if (ms.Alias.TrackPresentationUsage == StorageTypes.None)
                return false;
            switch (ms.Alias.TrackPresentationUsage)
            {
                case StorageTypes.LocalDB:
                    return true;
                case StorageTypes.AlfaRest:
                    restClient = new AlfaCore.Rest.v2.AlfaRestClient(ms);
                    restClient.Init();
                    if (string.IsNullOrWhiteSpace(ms.Alias.TrackPresentationUsageConnection))
                        restClientConn = restClient.CreateSelfReflectiveConnection();
                    else
                        restClientConn = restClient.FindAlfaRestConnection(ms.Alias.TrackPresentationUsageConnection);
                    if (null == restClientConn)
                        throw new AlfaSystemException(Tr.Translate("Connection definition not found."));
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Only the REST client is released; calling Init again creates a new one.
        /// </summary>
        public void Clear()
        {
            restClient = null;
        }
        /// <summary>
        /// Depends only on the alias setting, not on whether Init has run.
        /// </summary>
        public bool IsActive { get { return ms.Alias.TrackPresentationUsage != StorageTypes.None; } }

        #region Handle backup

        /// <summary>
        /// Reads one record in the order ArchiveEntry writes it, with version gates: session and
        /// subsession IDs exist only from 10040008, and backups from 10040001 up to below 10040008
        /// carry one extra string after the user ID that is read and dropped. Example: version
        /// 10040005 reads the user ID, skips one string and then reads the profile, with no session
        /// IDs. Restore calls this only for versions above 10040004.
        /// </summary>
        private void RestoreInfo(PresentationUsageInfo info, System.IO.BinaryReader dbReader, int adbVersion)
        {
            info.TrackID = dbReader.ReadString();
            info.PresType = dbReader.ReadString();
            info.PresName = dbReader.ReadString();
            info.EntryPointName = dbReader.ReadString();
            info.EntryPointType = dbReader.ReadString();
            info.NaviSrcID = dbReader.ReadString();
            info.NaviSrcType = dbReader.ReadString();
            info.NaviSrcName = dbReader.ReadString();
            info.BaseObjID = dbReader.ReadString();
            info.BaseObjName = dbReader.ReadString();
            info.BaseObjClass = dbReader.ReadString();
            if (adbVersion >= 10040008)
            {
                info.SessionID = dbReader.ReadString();
                info.SubSessionID = dbReader.ReadString();
            }
            info.UserID = dbReader.ReadString();
            if ((10040001 <= adbVersion && adbVersion < 10040008)) //user profile was before
            {
                dbReader.ReadString();//string userprofilename- ignore it, user name is part of userid
            }
            info.UserProfile = dbReader.ReadString();

            // Times travel as raw DateTime tick counts, so the rebuilt values carry no
            // DateTimeKind information.
            long lValue;
            lValue = dbReader.ReadInt64();
            info.StartTime = new DateTime(lValue);
            lValue = dbReader.ReadInt64();
            info.EndTime = new DateTime(lValue);
            info.Context = dbReader.ReadString();
            info.Details = dbReader.ReadString();
            info.PolicyID = dbReader.ReadString();

        }
        /// <summary>
        /// Writes the newest layout, which always includes SessionID and SubSessionID; changing the
        /// order or set of fields here requires a matching version gate in RestoreInfo.
        /// </summary>
        public void ArchiveEntry(PresentationUsageInfo info, System.IO.BinaryWriter aWriter)
        {
            aWriter.Write(info.TrackID);
            aWriter.Write(info.PresType);
            aWriter.Write(info.PresName);
            aWriter.Write(info.EntryPointName);
            aWriter.Write(info.EntryPointType);
            aWriter.Write(info.NaviSrcID);
            aWriter.Write(info.NaviSrcType);
            aWriter.Write(info.NaviSrcName);
            aWriter.Write(info.BaseObjID);
            aWriter.Write(info.BaseObjName);
            aWriter.Write(info.BaseObjClass);
            aWriter.Write(info.SessionID);
            aWriter.Write(info.SubSessionID);
            aWriter.Write(info.UserID);
            aWriter.Write(info.UserProfile);

            long lValue;
            lValue = info.StartTime.Ticks;
            aWriter.Write(lValue);
            lValue = info.EndTime.Ticks;
            aWriter.Write(lValue);

            aWriter.Write(info.Context);
            aWriter.Write(info.Details);
            aWriter.Write(info.PolicyID);
        }

        /// <summary>
        /// Reads columns by position, 0 to 19, so a query feeding this reader must select its
        /// columns in exactly this order.
        /// </summary>
        private void ReadEntry(AlfaDbReader dbReader, PresentationUsageInfo info)
        {
            int iField = 0;
            bool bNull;
            info.TrackID = dbReader.GetStringField(iField++, out bNull);
            info.PresType = dbReader.GetStringField(iField++, out bNull);
            info.PresName = dbReader.GetStringField(iField++, out bNull);
            info.EntryPointName = dbReader.GetStringField(iField++, out bNull);
            info.EntryPointType = dbReader.GetStringField(iField++, out bNull);
            info.NaviSrcID = dbReader.GetStringField(iField++, out bNull);
            info.NaviSrcType = dbReader.GetStringField(iField++, out bNull);
            info.NaviSrcName = dbReader.GetStringField(iField++, out bNull);
            info.BaseObjID = dbReader.GetStringField(iField++, out bNull);
            info.BaseObjName = dbReader.GetStringField(iField++, out bNull);
            info.BaseObjClass = dbReader.GetStringField(iField++, out bNull);
            info.SessionID = dbReader.GetStringField(iField++, out bNull);
            info.SubSessionID = dbReader.GetStringField(iField++, out bNull);
            info.UserID = dbReader.GetStringField(iField++, out bNull);
            info.UserProfile = dbReader.GetStringField(iField++, out bNull);
            info.StartTime = dbReader.GetDateTimeField(iField++, out bNull);
            info.EndTime = dbReader.GetDateTimeField(iField++, out bNull);
            info.Context = dbReader.GetStringField(iField++, out bNull);
            info.Details = dbReader.GetStringField(iField++, out bNull);
            info.PolicyID = dbReader.GetStringField(iField++, out bNull);
        }

        /// <summary>
        /// Writes fields by position, 0 to 19, in the order below. DateTime.MinValue marks an unset
        /// time and is written as an empty field rather than a timestamp.
        /// </summary>
        private void WriteEntry(AlfaDbWriter dbWriter, PresentationUsageInfo info)
        {
            int iField = 0;
            dbWriter.PutStringField(iField++, info.TrackID);
            dbWriter.PutStringField(iField++, info.PresType);
            dbWriter.PutStringField(iField++, info.PresName);
            dbWriter.PutStringField(iField++, info.EntryPointName);
            dbWriter.PutStringField(iField++, info.EntryPointType);
            dbWriter.PutStringField(iField++, info.NaviSrcID);
            dbWriter.PutStringField(iField++, info.NaviSrcType);
            dbWriter.PutStringField(iField++, info.NaviSrcName);
            dbWriter.PutStringField(iField++, info.BaseObjID);
            dbWriter.PutStringField(iField++, info.BaseObjName);
            dbWriter.PutStringField(iField++, info.BaseObjClass);
            dbWriter.PutStringField(iField++, info.SessionID);
            dbWriter.PutStringField(iField++, info.SubSessionID);
            dbWriter.PutStringField(iField++, info.UserID);
            dbWriter.PutStringField(iField++, info.UserProfile);
            if (info.StartTime != DateTime.MinValue)
                dbWriter.PutDateTimeField(iField++, info.StartTime);
            else
                dbWriter.PutEmptyField(iField++);
            if (info.EndTime != DateTime.MinValue)
                dbWriter.PutDateTimeField(iField++, info.EndTime);
            else
                dbWriter.PutEmptyField(iField++);
            dbWriter.PutStringField(iField++, info.Context);
            dbWriter.PutStringField(iField++, info.Details);
            dbWriter.PutStringField(iField++, info.PolicyID);
        }

        /// <summary>
        /// Returns false for backups older than 10040002, which hold no tracking section, or when
        /// the progress hook cancels. Otherwise it reads a record count; a count of zero returns
        /// true at once. For a nonzero count it creates the table and index even when bRestore is
        /// false, then reads every record so the stream ends up past this section. Records from
        /// backups up to 10040004 are read as AlfaValArray and discarded; newer ones are decoded
        /// and, when bRestore is set, bulk-inserted.
        /// </summary>
        public bool Restore(System.IO.BinaryReader aReader, int adbVersion, bool bRestore, ProgressHook aHook)
        {
            //older backups hold no such data -> skip processing
            if (adbVersion < 10040002)
                return false;

            int iCount = aReader.ReadInt32();

            //no data, nothing to do
            if (iCount == 0) return true;

            //create database
            string strSql = "CREATE TABLE ALFA_PRES_USAGE_TRACKING(\r\n";
            // Column sizes here are the bounds Create truncates to: 256 for the presentation name
            // and 1024 for the base object name.
            strSql += "TRACK_ID " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, false) + ", \r\n";
            strSql += "PRESENTATION_TYPE " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, false) + ", \r\n";
            strSql += "PRESENTATION_NAME " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 256, false) + ", \r\n";
            strSql += "ENTRYPOINT_TYPE " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ", \r\n";
            strSql += "ENTRYPOINT_NAME " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 256, true) + ", \r\n";
            strSql += "NAVIGATION_SOURCE_TRACKID " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ", \r\n";
            strSql += "NAVIGATION_SOURCE_TYPE " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ", \r\n";
            strSql += "NAVIGATION_SOURCE_NAME " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 1024, true) + ", \r\n";
            strSql += "BASEOBJECT_ID " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ", \r\n";
            strSql += "BASEOBJECT_NAME " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 1024, true) + ", \r\n";
            strSql += "BASEOBJECT_CLASS " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ", \r\n";
            strSql += "SESSIONS_ID " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ", \r\n";
            strSql += "SUBSESSION_ID " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ", \r\n";
            strSql += "USER_ID " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ", \r\n";
            strSql += "USER_PROFILE " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 256, true) + ", \r\n";
            strSql += "START_TIME " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Timestamp, 0, true) + ", \r\n";
            strSql += "END_TIME " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Timestamp, 0, true) + ", \r\n";
            strSql += "CONTEXT_INFO " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true) + ", \r\n";
            strSql += "DETAILS " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true) + ", \r\n";
            strSql += "POLICY_ID " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 256, true) + ", \r\n";
            strSql += "CONSTRAINT ALFA_PRES_USAGE_TRACKING_PK PRIMARY KEY(TRACK_ID)";
            strSql += ")";

            ms.DB.ExecuteSql(strSql);
            strSql = "CREATE INDEX ALFA_PRES_USAGE_TRACKING_K1 ON ALFA_PRES_USAGE_TRACKING (USER_ID,PRESENTATION_TYPE,PRESENTATION_NAME)";
            ms.DB.ExecuteSql(strSql);


            string strHook = string.Format(Tr.Translate("Restore Presentation Usage Records ({0})"), iCount);
            AlfaDbWriter dbWriter = null;
            // The writer exists only when bRestore is set, and every later use of dbWriter is
            // guarded by the same flag, so a run without restore only consumes the stream.
            if (bRestore)
            {
                dbWriter = ms.DB.CreateWriter(DbWriteOperation.InsertBatch);
                dbWriter.Open(ALFATABLE_NAME);
                dbWriter.Init();

                //start restoring
                if (null != aHook && !aHook((new ProgressStatus(strHook, 0))))
                    return false;
            }

            // Records collect in the bulk writer and are flushed every PROGRESS_STEP records and
            // at the last one, each flush in its own transaction; for example 12000 records flush
            // after records 5000, 10000 and 12000.
            int iCurrent = 0;
            const int PROGRESS_STEP = 5000;
            for (int i = 0; i < iCount; i++)
            {
                if (adbVersion <= 10040004)
                {
                    AlfaValArray recVal = new AlfaValArray();
                    recVal.GetFromStream(aReader);
                }
                else
                {
                    PresentationUsageInfo record = new PresentationUsageInfo();
                    RestoreInfo(record, aReader, adbVersion);

                    if (bRestore)
                    {
                        dbWriter.AddRecord();
                        WriteEntry(dbWriter, record);

                        iCurrent++;
                        if (iCurrent == PROGRESS_STEP || i == iCount - 1) //write transaction
                        {
                            if (null != aHook)
                            {
                                // The percentage uses the zero-based index: the flush at i = 4999
                                // of 12000 reports (4999 / 12000) * 100 truncated to 41, while the
                                // count passed alongside is 5000.
                                int iProgress = GetPercent(i, iCount);
                                if (!aHook((new ProgressStatus(strHook, iProgress, i + 1))))
                                    return false;
                            }

                            iCurrent = 0;

                            // bCommit stays false if ApplyBulk throws, so the finally block ends
                            // the transaction without commit and the exception then propagates.
                            bool bCommit = false;
                            ms.DB.StartTransactionInternal();
                            try
                            {
                                dbWriter.ApplyBulk();
                                bCommit = true;
                            }
                            finally
                            {
                                ms.DB.EndTransactionInternal(bCommit);
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Truncated percentage of x over aCount; aCount is nonzero here because Restore returns
        /// before this point on a zero count.
        /// </summary>
        private int GetPercent(int x, int aCount)
        {
            return (int)(((double)x * 1.0 / (double)aCount) * 100.0);
        }

        #endregion

        /// <summary>
        /// Returns the user reference as a string only when the alias setting
        /// TrackPresentaitonUsageUserID is on; otherwise an empty string, so no user is stored.
        /// </summary>
        internal string GetUserId()
        {
            if (ms.Alias.TrackPresentaitonUsageUserID)
                return ms.User.Reference.ToString();
            else
                return "";
        }

        /// <summary>
        /// Builds an unsaved record stamped with the database time. The base object's image text is
        /// looked up only for a non-empty reference whose class the model finds; otherwise the name
        /// stays empty. Navigation source fields come from CurrentUsage, so callers must call
        /// Create before closing or replacing the current record for the new one to point at its
        /// predecessor.
        /// </summary>
        private PresentationUsageInfo Create(string presType, string presName, AlfaReference baseObjID)
        {
            string strBaseObjName = "";
            if (!baseObjID.IsEmpty && ms.FindClassById(baseObjID.ClassId) != null)
            {
                AlfaRefImage img = ms.GetRefImage(baseObjID);
                strBaseObjName = img.Image;
            }

            presName = presName.Substring(0, Math.Min(256, presName.Length)); //shorten to not overshoot DB field limits
            strBaseObjName = strBaseObjName.Substring(0, Math.Min(1024, strBaseObjName.Length)); //shorten to not overshoot DB field limits

            PresentationUsageInfo info = new PresentationUsageInfo()
            {
                PresType = presType,
                PresName = presName,
                BaseObjID = baseObjID.ToString(),
                BaseObjName = strBaseObjName,
                BaseObjClass = ms.GetClassName(baseObjID),
                SessionID = ms.WebSessionID,
                SubSessionID = ms.WebSubsessionID,
                UserID = GetUserId(),
                UserProfile = ms.User.CurrentProfile.Name,
                StartTime = GetCurrentDBDateTime(),
            };

            //Set reference to navigation source
            if (CurrentUsage != null)
            {
                info.NaviSrcID = CurrentUsage.TrackID;
                info.NaviSrcType = CurrentUsage.PresType;
                info.NaviSrcName = CurrentUsage.PresName;
            }
            return info;
        }

        /// <summary>
        /// An empty TrackID means the record was never stored, so it is inserted; otherwise its end
        /// time and prepare data are updated. If the class id cannot be resolved or no instance id
        /// is reserved, the method returns without storing anything and TrackID stays empty.
        /// </summary>
        private void SaveInfoDatabase(PresentationUsageInfo info)
        {
            if (_iDBClassID == -1) //it is possible that initial creation of the track table failed -> just retry on next entry creation
                _iDBClassID = cntx.GetClassId(ALFATABLE_NAME);
            if (_iDBClassID == -1) //skip silently if the table is not yet created on DB
                return;

            AlfaNameObjectCollection dic = new AlfaNameObjectCollection();

            if (string.IsNullOrWhiteSpace(info.TrackID)) //insert
            {
                // The reserved value plus one is the new instance id: a result of 41 gives iNextId
                // 42 and, with class id 7, refUsageInfo "7-42-0"; a result of -1 gives 0 and
                // aborts the insert.
                int iNextId = ms.ReserveInstanceId(_iDBClassID, 1) + 1;
                if (iNextId <= 0)
                    return;

                // The same new GUID is used for both TRACK_ID and INSTGUID.
                info.TrackID = AlfaGuid.New();
                info.refUsageInfo = $"{_iDBClassID}-{iNextId}-0";
                info.Reference = new AlfaReference(_iDBClassID, iNextId);

                dic.Add(ALFACOL_TRACKID, info.TrackID);
                dic.Add(ALFACOL_INSTGUID, info.TrackID);
                dic.Add(AFLACOL_REFSTR, info.refUsageInfo);
                dic.Add(ALFACOL_MANDATEMASK, 1);
                dic.Add(ALFACOL_PRES_TYPE, info.PresType);
                dic.Add(ALFACOL_PRES_NAME, info.PresName);
                dic.Add(ALFACOL_START, info.StartTime);
                dic.Add(ALFACOL_SESSION_ID, info.SessionID);
                dic.Add(ALFACOL_SUBSESSION_ID, info.SubSessionID);
                // The user ID is taken again from GetUserId, and the stored profile is the
                // profile's reference, whereas info.UserProfile holds the profile's name.
                dic.Add(ALFACOL_USER_ID, GetUserId());
                dic.Add(ALFACOL_USER_PROFILE, ms.User.CurrentProfile.Reference.ToString());
                dic.Add(ALFACOL_ALFA_INSTID, iNextId);

                // Optional columns are added only when they have a value, so otherwise they are
                // absent from the column list and take the column's default or NULL.
                if (CurrentEntryPoint != EntryPoints.None)
                    dic.Add(ALFACOL_ENTRYPOINT_TYPE, CurrentEntryPoint.ToString());
                if (!string.IsNullOrWhiteSpace(CurrentEntryPointID))
                    dic.Add(ALFACOL_ENTRYPOINT_NAME, CurrentEntryPointID);

                if (!string.IsNullOrWhiteSpace(info.NaviSrcID))
                    dic.Add(ALFACOL_NAVISRC_TRACKID, info.NaviSrcID);
                if (!string.IsNullOrWhiteSpace(info.NaviSrcType))
                    dic.Add(ALFACOL_NAVISRC_TYPE, info.NaviSrcType);
                if (!string.IsNullOrWhiteSpace(info.NaviSrcName))
                    dic.Add(ALFACOL_NAVISRC_NAME, info.NaviSrcName);

                if (!string.IsNullOrWhiteSpace(info.BaseObjID))
                    dic.Add(ALFACOL_BASEOBJECT_ID, info.BaseObjID);
                if (!string.IsNullOrWhiteSpace(info.BaseObjName))
                    dic.Add(ALFACOL_BASEOBJECT_NAME, info.BaseObjName);
                if (!string.IsNullOrWhiteSpace(info.BaseObjClass))
                    dic.Add(ALFACOL_BASEOBJECT_CLASS, info.BaseObjClass);

                // new DateTime() equals DateTime.MinValue, the same unset marker WriteEntry
                // checks.
                if (info.PrepareTime != new DateTime())
                    dic.Add(ALFACOL_PREPARE_TIME, info.PrepareTime);

                // Both the column list and the "@"-prefixed parameter list come from the same keys
                // in the same order, so each column pairs with its own parameter.
                AlfaStrArray keys = new AlfaStrArray(dic.Keys);
                AlfaStrArray keysValues = new AlfaStrArray(keys);
                keysValues.AddPrefix("@");

                string strSql = $"INSERT INTO {ALFATABLE_NAME} ({keys.ToCommaString()}) VALUES({keysValues.ToCommaString()})";
                ms.ExecuteSqlWithParams(strSql, dic, true);
            }
            else //update
            {
                // The update sets END_TIME, plus PREPARE_TIME and a duration in seconds measured
                // from StartTime when a prepare time was recorded.
                dic.Add(ALFACOL_END, info.EndTime);
                if (info.PrepareTime != new DateTime())
                {
                    dic.Add(ALFACOL_PREPARE_TIME, info.PrepareTime);
                    int iDuration = Utils.ToSeconds(info.PrepareTime - info.StartTime);
                    dic.Add(ALFACOL_PREPARE_DURATION, iDuration);
                }
                // The SET clause is built before TRACK_ID is added to the parameters, so the key
                // appears only in the WHERE clause, e.g. "END_TIME = @END_TIME,PREPARE_TIME =
                // @PREPARE_TIME,PREPARE_DURATION = @PREPARE_DURATION".
                string U = "";
                for (int i = 0; i < dic.Count; i++)
                {
                    if (i > 0)
                        U += ",";
                    string K = dic.GetKey(i);
                    U += K + " = @" + K;
                }
                dic.Add(ALFACOL_TRACKID, info.TrackID);
                string strSql = $"UPDATE {ALFATABLE_NAME} SET {U} WHERE {ALFACOL_TRACKID} = @{ALFACOL_TRACKID}";
                ms.ExecuteSqlWithParams(strSql, dic, true);

                foreach (var subInfo in info.SubObjects) //pass EndTime of the main object to its children as we do not record individual EndTimes for all steps/pages
                {
                    subInfo.EndTime = info.EndTime;
                    // A child whose TrackID is still empty takes the insert path in this recursive
                    // call instead of being updated.
                    SaveInfoDatabase(subInfo);
                }
            }
        }

        /// <summary>
        /// Every start, end and prepare stamp in this class comes from this call, which reads the
        /// time through AlfaSql for the model source.
        /// </summary>
        public DateTime GetCurrentDBDateTime()
        {
            return AlfaSql.GetCurrentDbDateTime_AsDateTime(ms);
        }


        /// <summary>
        /// Closes the open record at the current database time, which also clears CurrentUsage, so
        /// the next registered record has no navigation source and carries the new entry point.
        /// </summary>
        public void SetCurrentEntryPoint(EntryPoints aEntryPoint, string aName)
        {
            var dbNow = GetCurrentDBDateTime();
            UnregisterCurrentObject(dbNow);
            CurrentEntryPoint = aEntryPoint;
            CurrentEntryPointID = aName;
        }
        /// <summary>
        /// Only the top-level record is saved here; its sub-objects receive the same end time
        /// through the update path of SaveInfoDatabase.
        /// </summary>
        private void UnregisterCurrentObject(DateTime endTime)
        {
            if (CurrentUsage != null)
            {
                CurrentUsage.EndTime = endTime;
                SaveInfoDatabase(CurrentUsage);

                CurrentUsage = null;
            }
        }
        /// <summary>
        /// Business functions, content areas and object cockpits are top-level records: the new
        /// record's start time becomes the previous record's end time, and the new record replaces
        /// CurrentUsage.
        /// </summary>
        public PresentationUsageInfo RegisterBFunction(string aName)
        {
            if (ms.Alias.TrackPresentationUsage == StorageTypes.None) return null;

            PresentationUsageInfo info = Create("BusinessFunction", aName, AlfaReference.Empty);
            // Create has already run, so the new record names the record being closed here as its
            // navigation source.
            UnregisterCurrentObject(info.StartTime);
            SaveInfoDatabase(info);
            CurrentUsage = info;
            return info;
        }
        /// <summary>
        /// Same flow as RegisterBFunction, using the view definition's name and the given base
        /// object.
        /// </summary>
        public PresentationUsageInfo RegisterContentArea(AlfaObjectViewDef aDef, AlfaReference baseObjRef)
        {
            if (ms.Alias.TrackPresentationUsage == StorageTypes.None) return null;

            PresentationUsageInfo info = Create("ContentArea", aDef.Name, baseObjRef);
            UnregisterCurrentObject(info.StartTime);
            SaveInfoDatabase(info);
            CurrentUsage = info;
            return info;
        }
        /// <summary>
        /// Same flow as RegisterBFunction, using the cockpit definition's name and the given base
        /// object.
        /// </summary>
        public PresentationUsageInfo RegisterObjectCockpit(AlfaObjectCockpitDef aDef, AlfaReference baseObjRef)
        {
            if (ms.Alias.TrackPresentationUsage == StorageTypes.None) return null;

            PresentationUsageInfo info = Create("ObjectCockpit", aDef.Name, baseObjRef);
            UnregisterCurrentObject(info.StartTime);
            SaveInfoDatabase(info);
            CurrentUsage = info;
            return info;
        }

        /// <summary>
        /// A report does not close the current record: it becomes a child that is ended together
        /// with it, or becomes CurrentUsage itself when none is open.
        /// </summary>
        public PresentationUsageInfo RegisterReport(AlfaReport aRep, AlfaReference baseObjRef)
        {
            if (ms.Alias.TrackPresentationUsage == StorageTypes.None) return null;

            PresentationUsageInfo info = Create("Report", aRep.Name, baseObjRef);
            SaveInfoDatabase(info);
            if (CurrentUsage != null)
                CurrentUsage.SubObjects.Add(info);
            else
                CurrentUsage = info;

            return info;
        }

        /// <summary>
        /// With bWholeView the current record is closed first, which leaves CurrentUsage null, so
        /// the view becomes the new current record; otherwise it behaves like RegisterReport.
        /// </summary>
        public PresentationUsageInfo RegisterView(AlfaViewDef aDef, AlfaReference baseObjRef, bool bWholeView = false)
        {
            if (ms.Alias.TrackPresentationUsage == StorageTypes.None) return null;

            PresentationUsageInfo info = Create("View", aDef.Name, baseObjRef);

            if (bWholeView)
                UnregisterCurrentObject(info.StartTime);

            SaveInfoDatabase(info);
            if (CurrentUsage != null)
                CurrentUsage.SubObjects.Add(info);
            else
                CurrentUsage = info;
            return info;
        }

        /// <summary>
        /// Stores two rows, one for the wizard and one for the step with the wizard as its parent,
        /// both with the same navigation source. Only the wizard record is linked into CurrentUsage
        /// and returned.
        /// </summary>
        public PresentationUsageInfo RegisterWizard(AlfaWizardDef aDef, AlfaWizardStep aStep, AlfaReference baseObjRef)
        {
            if (ms.Alias.TrackPresentationUsage == StorageTypes.None) return null;

            PresentationUsageInfo info = Create("Wizard", aDef.Name, baseObjRef);
            SaveInfoDatabase(info);

            PresentationUsageInfo stepInfo = Create("WizardStep", aStep.Name, baseObjRef);
            stepInfo.ParentName = aDef.Name;
            stepInfo.ParentType = "Wizard";
            SaveInfoDatabase(stepInfo);


            if (CurrentUsage != null)
                CurrentUsage.SubObjects.Add(info);
            else
                CurrentUsage = info;
            return info;
        }
        /// <summary>
        /// Same flow as RegisterReport, using the given definition name.
        /// </summary>
        public PresentationUsageInfo RegisterDataWorkbench(string aDefName, AlfaReference baseObjRef)
        {
            if (ms.Alias.TrackPresentationUsage == StorageTypes.None) return null;

            PresentationUsageInfo info = Create("DataWorkbench", aDefName, baseObjRef);
            SaveInfoDatabase(info);
            if (CurrentUsage != null)
                CurrentUsage.SubObjects.Add(info);
            else
                CurrentUsage = info;
            return info;
        }

        /// <summary>
        /// Only sets the value in memory; it reaches the database when the record is next saved,
        /// normally by the update on close, which also derives PREPARE_DURATION from it.
        /// </summary>
        public void UpdatePrepareTime(PresentationUsageInfo info)
        {
            info.PrepareTime = GetCurrentDBDateTime();
        }
    }
}
