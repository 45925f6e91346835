using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using QuanoLix;

namespace AlfaCore.UAT
{
    /// <summary>
    /// User activity tracking: which profiles, business functions and reports each user used on
    /// which day. The entries wait in a queue and go into the table UAT (one row per object, user,
    /// day and usage type: the key column UAT_KEY ignores duplicates) when the queue is flushed.
    /// Also records the begin and end of a "happy flow" navigation in the presentation usage
    /// tracking.
    /// </summary>
    public class Manager
    {
        public const string TABLE_NAME = "UAT";
        private const int FLUSH_COUNT = 100;

        private readonly AlfaModelSource ms;
        private readonly List<Entry> queue = new List<Entry>();
        private readonly object queueLock = new object();
        private bool started;

        public Manager(AlfaModelSource aMS)
        {
            ms = aMS;
        }

        /// <summary>
        /// A usage tracking file may be stored gzip-compressed: such a file is decompressed into a
        /// temporary file, whose path goes into aDecompressedFile, and true is returned. A plain file
        /// gives false and is read as it is.
        /// </summary>
        public static bool GetDecompressedFile(string aFileName, ref string aDecompressedFile)
        {
            using (FileStream source = File.OpenRead(aFileName))
            {
                if (source.ReadByte() != 0x1f || source.ReadByte() != 0x8b)
                    return false;
                source.Position = 0;
                string tempFile = Path.GetTempFileName();
                using (System.IO.Compression.GZipStream unzip = new System.IO.Compression.GZipStream(source, System.IO.Compression.CompressionMode.Decompress))
                using (FileStream target = File.Create(tempFile))
                {
                    unzip.CopyTo(target);
                }
                aDecompressedFile = tempFile;
                return true;
            }
        }

        /// <summary>
        /// True while a happy flow navigation is recorded (between two ToggleRecording calls).
        /// </summary>
        public bool HappyFlowRecording { get; private set; }

        /// <summary>
        /// The presentation usage tracking row that was the newest when the recording began.
        /// </summary>
        public AlfaReference HappyNavBegin { get; private set; } = AlfaReference.Empty;

        /// <summary>
        /// The presentation usage tracking row that was the newest when the recording ended.
        /// </summary>
        public AlfaReference HappyNavClose { get; private set; } = AlfaReference.Empty;

        private bool IsEnabled
        {
            get { return started && ms.Alias != null && ms.Alias.EnableUserActivityTracking; }
        }

        /// <summary>
        /// Starts tracking when the alias enables it; bCreateTable creates the UAT table first
        /// when the database lacks it.
        /// </summary>
        public void Start(bool bCreateTable)
        {
            started = true;
            if (!IsEnabled)
                return;
            if (bCreateTable && !TableExists())
                CreateTable();
        }

        /// <summary>
        /// Writes the queued entries and stops tracking.
        /// </summary>
        public void Stop()
        {
            Flush();
            started = false;
        }

        public void RegisterProfile(AlfaUserProfile aProfile, AlfaUser aUser, DateTime aDate)
        {
            if (aProfile == null)
                return;
            Register(new Entry(ObjectTypes.Profile, aProfile.Name, GetUserId(aUser), aDate.Date, aProfile.UserActivityType));
        }

        public void RegisterFunction(AlfaBFunction aFun, AlfaUser aUser, DateTime aDate)
        {
            if (aFun == null)
                return;
            Register(new Entry(ObjectTypes.Function, aFun.Name, GetUserId(aUser), aDate.Date, aFun.UsageType));
        }

        public void RegisterReport(AlfaReport aReport, AlfaUser aUser, DateTime aDate)
        {
            if (aReport == null)
                return;
            Register(new Entry(ObjectTypes.Report, aReport.Name, GetUserId(aUser), aDate.Date, aReport.UserActivityType));
        }

        private static string GetUserId(AlfaUser aUser)
        {
            return aUser != null ? aUser.Reference.ToString() : "";
        }

        private void Register(Entry anEntry)
        {
            if (!IsEnabled)
                return;
            anEntry.Key = CreateKey(anEntry);
            bool bFlush;
            lock (queueLock)
            {
                queue.Add(anEntry);
                bFlush = queue.Count >= FLUSH_COUNT;
            }
            if (bFlush)
                Flush();
        }

        private static string CreateKey(Entry anEntry)
        {
            string key = string.Format("{0}|{1}|{2}|{3:yyyyMMdd}|{4}", (byte)anEntry.ObjectType, anEntry.ObjectName, anEntry.UserID, anEntry.Date, (int)anEntry.Type);
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Writes the queued entries into the UAT table; an entry already stored (same key) is
        /// dropped by the key's IGNORE_DUP_KEY.
        /// </summary>
        public void Flush()
        {
            List<Entry> entries;
            lock (queueLock)
            {
                if (queue.Count == 0)
                    return;
                entries = new List<Entry>(queue);
                queue.Clear();
            }
            if (ms.DB == null)
                return;
            try
            {
                foreach (Entry e in entries)
                {
                    ms.DB.ExecuteSql("INSERT INTO " + TABLE_NAME + " (UAT_KEY,OBJTYPE,OBJNAME,USERID,UATYPE,UADAY) VALUES ('"
                        + AlfaSql.GetSqlString(e.Key) + "'," + (int)e.ObjectType + ",'" + AlfaSql.GetSqlString(e.ObjectName) + "','"
                        + AlfaSql.GetSqlString(e.UserID) + "'," + (int)e.Type + "," + ToDay(e.Date) + ")");
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }
        }

        private static int ToDay(DateTime aDate)
        {
            return aDate.Year * 10000 + aDate.Month * 100 + aDate.Day;
        }

        private static DateTime FromDay(int aDay)
        {
            return new DateTime(aDay / 10000, aDay / 100 % 100, aDay % 100);
        }

        private bool TableExists()
        {
            AlfaStrArray names = ms.DB.GetAllTableNames();
            if (names == null)
                return false;
            foreach (string name in names)
            {
                if (string.Equals(name, TABLE_NAME, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private void CreateTable()
        {
            AlfaDbTable table = new AlfaDbTable(TABLE_NAME);
            table.AddColumn(new AlfaDbColumn("UAT_KEY", AlfaDbColumnType.String, 33, false));
            table.AddColumn(new AlfaDbColumn("OBJTYPE", AlfaDbColumnType.Integer, 0, false));
            table.AddColumn(new AlfaDbColumn("OBJNAME", AlfaDbColumnType.String, 255, false));
            table.AddColumn(new AlfaDbColumn("USERID", AlfaDbColumnType.String, 64, false));
            table.AddColumn(new AlfaDbColumn("UATYPE", AlfaDbColumnType.Integer, 0, false));
            table.AddColumn(new AlfaDbColumn("UADAY", AlfaDbColumnType.Integer, 0, false));
            ms.DB.CreateTable(table);
            ms.DB.UpdateIgnoreDuplicateIndex(TABLE_NAME, "UAT_KEY", "UAT_KEY");
        }

        private List<Entry> ReadEntries(string aWhere)
        {
            Flush();
            List<Entry> entries = new List<Entry>();
            if (ms.DB == null || !TableExists())
                return entries;
            string sql = "SELECT UAT_KEY,OBJTYPE,OBJNAME,USERID,UATYPE,UADAY FROM " + TABLE_NAME;
            if (!string.IsNullOrEmpty(aWhere))
                sql += " WHERE " + aWhere;
            AlfaDataSet ds = ms.GetDataSetSql(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                Entry e = new Entry((ObjectTypes)(byte)ds.GetInt(i, "OBJTYPE"), ds.GetString(i, "OBJNAME"), ds.GetString(i, "USERID"),
                    FromDay(ds.GetInt(i, "UADAY")), (FunctionUsageType)(byte)ds.GetInt(i, "UATYPE"));
                e.Key = ds.GetString(i, "UAT_KEY");
                entries.Add(e);
            }
            return entries;
        }

        /// <summary>
        /// The highest usage level (Viewer &lt; DataEntry &lt; Functional &lt; Expert) of the
        /// functions and reports used by the users who worked with the profile; NoUsage when they
        /// used none.
        /// </summary>
        public FunctionUsageType GetMaxType(AlfaUserProfile aProfile)
        {
            if (aProfile == null)
                return FunctionUsageType.NoUsage;
            string where = "OBJTYPE IN (" + (int)ObjectTypes.Function + "," + (int)ObjectTypes.Report + ") AND USERID IN (SELECT USERID FROM "
                + TABLE_NAME + " WHERE OBJTYPE=" + (int)ObjectTypes.Profile + " AND OBJNAME='" + AlfaSql.GetSqlString(aProfile.Name) + "')";
            FunctionUsageType[] levels = { FunctionUsageType.Expert, FunctionUsageType.Functional, FunctionUsageType.DataEntry, FunctionUsageType.Viewer };
            int used = 0;
            foreach (Entry e in ReadEntries(where))
                used |= (int)e.Type & (int)FunctionUsageType.All;
            foreach (FunctionUsageType level in levels)
            {
                if ((used & (int)level) != 0)
                    return level;
            }
            return FunctionUsageType.NoUsage;
        }

        /// <summary>
        /// Writes the number of entries, then every entry of the table. False when the hook asks to
        /// stop.
        /// </summary>
        public bool ArchiveTable(BinaryWriter aWriter, ProgressHook aHook)
        {
            string title = Tr.Translate("Save User Activity...");
            if (aHook != null && !aHook(new ProgressStatus(title, 0)))
                return false;
            List<Entry> entries = ReadEntries(null);
            aWriter.Write(entries.Count);
            foreach (Entry e in entries)
                e.WriteIntoStream(aWriter);
            return aHook == null || aHook(new ProgressStatus(title, 100));
        }

        /// <summary>
        /// Reads what ArchiveTable wrote (the number of entries, then the entries) and writes the
        /// entries into the UAT table, created first when the database lacks it. False when the hook
        /// asks to stop.
        /// </summary>
        public bool RestoreTable(BinaryReader aReader, ProgressHook aHook)
        {
            string title = Tr.Translate("Restore User Activity...");
            if (aHook != null && !aHook(new ProgressStatus(title, 0)))
                return false;
            int count = aReader.ReadInt32();
            List<Entry> entries = new List<Entry>(count);
            for (int i = 0; i < count; i++)
            {
                Entry e = new Entry();
                e.ReadFromStream(aReader);
                entries.Add(e);
            }
            if (entries.Count > 0)
            {
                if (!TableExists())
                    CreateTable();
                lock (queueLock)
                    queue.AddRange(entries);
                Flush();
            }
            return aHook == null || aHook(new ProgressStatus(title, 100));
        }

        /// <summary>
        /// Merges monthly files (a FileHeader, then for every day that has entries, at the day's
        /// offset, the number of entries and the entries) into one such file. Entries with the same
        /// key are kept once; all must belong to the month of the first file.
        /// </summary>
        public void MergeToFiles(string[] fileNames, string targetFileName)
        {
            FileHeader header = null;
            SortedDictionary<int, List<Entry>> days = new SortedDictionary<int, List<Entry>>();
            HashSet<string> keys = new HashSet<string>();
            foreach (string fileName in fileNames)
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
                {
                    FileHeader fileHeader = new FileHeader();
                    fileHeader.ReadFromStream(reader);
                    if (header == null)
                    {
                        header = new FileHeader();
                        header.Create(new DateTime(fileHeader.Year, fileHeader.Month, 1));
                    }
                    else if (fileHeader.Year != header.Year || fileHeader.Month != header.Month)
                    {
                        throw new AlfaCoreException(string.Format(Tr.Translate("The file {0} holds {1}, not {2}."), fileName, fileHeader, header));
                    }
                    for (int day = 1; day <= fileHeader.Offsets.Length; day++)
                    {
                        if (fileHeader[day] == 0)
                            continue;
                        reader.BaseStream.Position = fileHeader[day];
                        int count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            Entry e = new Entry();
                            e.ReadFromStream(reader);
                            if (!keys.Add(e.Key))
                                continue;
                            List<Entry> dayEntries;
                            if (!days.TryGetValue(day, out dayEntries))
                            {
                                dayEntries = new List<Entry>();
                                days.Add(day, dayEntries);
                            }
                            dayEntries.Add(e);
                        }
                    }
                }
            }
            if (header == null)
                return;
            using (BinaryWriter writer = new BinaryWriter(File.Create(targetFileName)))
            {
                header.WriteIntoStream(writer);
                foreach (KeyValuePair<int, List<Entry>> day in days)
                {
                    header[day.Key] = writer.BaseStream.Position;
                    writer.Write(day.Value.Count);
                    foreach (Entry e in day.Value)
                        e.WriteIntoStream(writer);
                }
                writer.BaseStream.Position = 0;
                header.WriteIntoStream(writer);
            }
        }

        /// <summary>
        /// Starts or ends the recording of a happy flow: the newest presentation usage tracking row
        /// of the user becomes HappyNavBegin at the start and HappyNavClose at the end.
        /// </summary>
        public void ToggleRecording()
        {
            if (!HappyFlowRecording)
            {
                HappyNavBegin = GetLastPresentationTrackRef();
                HappyNavClose = AlfaReference.Empty;
                HappyFlowRecording = true;
            }
            else
            {
                HappyNavClose = GetLastPresentationTrackRef();
                HappyFlowRecording = false;
            }
        }

        private AlfaReference GetLastPresentationTrackRef()
        {
            string userId = ms.User != null ? ms.User.Reference.ToString() : "";
            string sql = "SELECT REFSTR FROM " + PresentationUsageManager.ALFATABLE_NAME + " WHERE " + PresentationUsageManager.ALFACOL_USER_ID
                + "='" + AlfaSql.GetSqlString(userId) + "' ORDER BY " + PresentationUsageManager.ALFACOL_START + " DESC";
            AlfaDataSet ds = ms.GetDataSetSql(sql, 1);
            return ds.Count > 0 ? ds[0].Reference : AlfaReference.Empty;
        }
    }
}
