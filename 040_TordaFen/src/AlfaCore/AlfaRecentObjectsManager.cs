/*
 * Keeps a per-user table of recently used objects, one row per user, class id and instance id,
 * each with an update year and day, and moves it between the database, XML and a binary archive.
 * GetAlfaDbTable declares the layout, and the other methods build SQL or use the model source's DB
 * readers and writers against dbTableName and usrPropName, which the constructor sets. WriteToDB
 * and RestoreFromArchive each run their writes in an internal transaction that commits only after
 * the last step succeeded, and WriteToDBFromXml passes each parsed element to WriteToDB.
 * PutIntoStream and RestoreFromArchive share one binary format: an Int32 row count, then per row a
 * string user and four Int32 fields in column order.
 */
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Specializes the configuration manager base for the recent-objects table; ms, dbTableName and
    /// usrPropName are inherited from the base class and used by every method here.
    /// </summary>
    public class AlfaRecentObjectsManager : AlfaConfigurationManager
    {

        public AlfaRecentObjectsManager(AlfaModelSource aMs)
            : base(aMs)
        {
            // Rescan and the SQL-building methods read both names, and the table name matches the
            // one GetAlfaDbTable declares.
            dbTableName = "ALFA_RECENTOBJECTS";
            usrPropName = "USER_NAME"; 
        }
        public override AlfaDbTable GetAlfaDbTable()
        {
            // Columns are added in this order and every reader and writer below addresses them by
            // position: 0 user, 1 class id, 2 instance id, 3 year, 4 day. Reordering them would
            // shift every GetXxxField and PutXxxField index in this file.
            AlfaDbTable result = new AlfaDbTable("ALFA_RECENTOBJECTS");
            result.AddColumn(new AlfaDbColumn("USER_NAME", AlfaDbColumnType.String, 64, false));
            result.AddColumn(new AlfaDbColumn("CLASSID", AlfaDbColumnType.Integer, 0, false));
            result.AddColumn(new AlfaDbColumn("INSTID", AlfaDbColumnType.Integer, 0, false));
            result.AddColumn(new AlfaDbColumn("UPDATE_YEAR", AlfaDbColumnType.Integer, 0, false));
            result.AddColumn(new AlfaDbColumn("UPDATE_DAY", AlfaDbColumnType.Integer, 0, false));

            // The primary key over user, class id and instance id allows one row per user and
            // object, which is why WriteToDB deletes a matching row before inserting unless
            // bInsertOnly is set.
            AlfaDbIndex primary = new AlfaDbIndex("ID_RECENTOBJECTS", AlfaDbIndexType.Primary, false, false);
            primary.AddColumn("USER_NAME", 1);
            primary.AddColumn("CLASSID", 2);
            primary.AddColumn("INSTID", 3);
            result.AddIndex(primary);

            return result;
        }

        /// <summary>
        /// Deletes the row keyed by the user's string form plus both ids; a null user matches the
        /// empty name. Single quotes are doubled so a name like O'Neil becomes O''Neil and stays
        /// inside the SQL literal.
        /// </summary>
        public void Remove(AlfaReference anUser, int aClassID, int anInstID )
        {
            string sqlStr = "DELETE FROM " + dbTableName;
            sqlStr += " WHERE USER_NAME = '" + (anUser?.ToString() ?? "").Replace("'", "''") + "' AND CLASSID like '" + aClassID.ToString() + "' AND INSTID like '" + anInstID.ToString() + "'";
            ms.DB.ExecuteSql(sqlStr);
        }
       
        //Removes the entries of unknown users, unknown classes and no longer existing instances
        public override int Rescan()
        {
            //Get all users from the table
            AlfaSql rc_sql = new AlfaSql(AlfaUser.AlfaClass, "USER_NAME");
            // Rows of this data set are the existing user instances, and their references become
            // the list of known users.
            AlfaDataSet rc_ds = ms.GetDataSet(rc_sql);

            //1. Remove unknown users
            AlfaRefArray rc_users = rc_ds.GetRowsReferences();
            // Adding AlfaReference.Empty makes the empty reference count as a known user, so rows
            // matching it are not collected as unknown.
            rc_users.RemoveDuplications();
            rc_users.Add(AlfaReference.Empty);


            //2. Remove objects of unknown class

            //Check for empty user
            AlfaRefArray rc_unkUsers = new AlfaRefArray();
            //Check for unknown classes
            AlfaIntArray rc_unkClassIds = new AlfaIntArray();
            //Check for unknown instances
            AlfaIntArray rc_pairs = new AlfaIntArray();
            string sqlStr = "";
            // One pass over the table fills three lists: unknown users, unknown class ids, and
            // class/instance pairs stored flat, with the class id at an even index and its
            // instance id right after it.
            AlfaDbReader dbReader = ms.DB.CreateReader();
            try
            {
                dbReader.Execute("SELECT " + usrPropName + ",CLASSID,INSTID FROM " + dbTableName);
                bool fieldIsNull = false;
                while (dbReader.NextRecord())
                {
                    AlfaReference rc_ref = new AlfaReference(dbReader.GetStringField(0, out fieldIsNull));
                    // A row with an unknown user still goes on to the class and instance checks;
                    // its user gets its own OR clause later.
                    if (rc_users.IndexOf(rc_ref) == -1)
                        rc_unkUsers.Adjoin(rc_ref);

                    int rc_classId = dbReader.GetIntField(1, out fieldIsNull);
                    if (ms.FindClassById(rc_classId) == null)
                    {
                        rc_unkClassIds.Adjoin(rc_classId);
                        // Rows of an unknown class skip the instance lookup, because the CLASSID
                        // clause built below deletes every row of that class.
                        continue;
                    }
                    int rc_instId = dbReader.GetIntField(2, out fieldIsNull);

                    rc_pairs.Add(rc_classId);
                    rc_pairs.Add(rc_instId);
                }

                // The reader is disposed before the GetInstance lookups run, and set to null so
                // the finally block's null-conditional dispose skips it.
                dbReader.Dispose();
                dbReader = null;

                // Reads the flat list two at a time; for example [12, 7, 12, 9] yields references
                // (12,7) and (12,9), and each one with no instance adds a clause.
                for (int i = 0; i < rc_pairs.Count; i += 2)
                {
                    AlfaReference rc_instRef = new AlfaReference(rc_pairs[i], rc_pairs[i + 1]);
                    if (ms.GetInstance(rc_instRef) == null)
                    {
                        // All clauses are joined with OR, so one DELETE removes every row that
                        // matches any collected condition.
                        if (sqlStr != "")
                            sqlStr += " OR ";
                        sqlStr += "( CLASSID like '" + rc_instRef.ClassId.ToString() + "' AND INSTID like '" + rc_instRef.InstanceId.ToString() + "')";
                    }
                }

                for (int i = 0; i < rc_unkClassIds.Count; i++)
                {
                    if (sqlStr != "")
                        sqlStr += " OR ";
                    sqlStr += "( CLASSID like '" + rc_unkClassIds[i].ToString() + "')";
                }

                for (int i = 0; i < (int)rc_unkUsers.Count; i++)
                {
                    if (sqlStr != "")
                        sqlStr += " OR ";
                    sqlStr += "( " + usrPropName + " = '" + (rc_unkUsers[i]?.ToString() ?? "").Replace("'", "''") + "')";
                }

                // Returns whatever ExecuteSql reports for the combined DELETE, or 0 when no row
                // matched any condition and no statement was sent.
                if (sqlStr != "")
                {
                    sqlStr = "DELETE FROM " + dbTableName + " WHERE " + sqlStr;
                    return ms.DB.ExecuteSql(sqlStr);
                }
                return 0;
            }
            finally
            {
                dbReader?.Dispose();
            }
        }

        /// <summary>
        /// Inserts one row inside an internal transaction; unless bInsertOnly is set, it first
        /// deletes the row with the same key so the insert does not collide with the primary key.
        /// trOk turns true only after ApplyChanges, so any exception ends the transaction with
        /// false. A null user becomes '' in the delete but is passed unchanged to PutStringField.
        /// </summary>
        public void WriteToDB(string anUser, int aClassID, int anInstID, int anUpdateYear, int anUpdateDay, bool bInsertOnly)
        {
            AlfaDbWriter dbWriter = null;
            ms.DB.StartTransactionInternal();
            bool trOk = false;
            try
            {
                if (!bInsertOnly)
                {
                    string sqlStr = "DELETE FROM " + dbTableName;
                    sqlStr += " WHERE USER_NAME = '" + (anUser ?? "").Replace("'", "''") + "' AND CLASSID like '" + aClassID.ToString() + "' AND INSTID like '" + anInstID.ToString() + "'";
                    ms.DB.ExecuteSql(sqlStr);
                }

                // Fields are put by position, matching the column order from GetAlfaDbTable.
                dbWriter = ms.DB.CreateWriter(DbWriteOperation.Insert);
                dbWriter.Open(dbTableName);
                dbWriter.AddRecord();
                dbWriter.PutStringField(0, anUser);
                dbWriter.PutIntField(1, aClassID);
                dbWriter.PutIntField(2, anInstID);
                dbWriter.PutIntField(3, anUpdateYear);
                dbWriter.PutIntField(4, anUpdateDay);
                dbWriter.ApplyChanges();

                trOk = true;
            }
            finally
            {
                dbWriter?.Close();
                // The writer is closed before the transaction ends, and trOk decides whether it
                // commits.
                ms.DB.EndTransactionInternal(trOk);
            }
        }

        /// <summary>
        /// Returns [year, day] for the given key, or [0, 0] when no row matches; the values are
        /// used whatever fieldIsNull reports.
        /// </summary>
        public int[] ReadFromDb(AlfaReference anUser, int aClassID, int anInstID)
        {
            string sqlStr = "SELECT UPDATE_YEAR, UPDATE_DAY FROM " + dbTableName;
            sqlStr += " WHERE USER_NAME = '" + (anUser?.ToString() ?? "").Replace("'", "''") + "' AND CLASSID like '" + aClassID.ToString() + "' AND INSTID like '" + anInstID.ToString() + "'";
            AlfaDbReader dbReader = ms.DB.CreateReader();
            var result = new int[2] { 0, 0 };
            try
            {
                dbReader.Execute(sqlStr);
                dbReader.Init();
                bool fieldIsNull = false;
                if (dbReader.NextRecord())
                {
                    result[0] = dbReader.GetIntField(0, out fieldIsNull);
                    result[1] = dbReader.GetIntField(1, out fieldIsNull);
                }
            }
            finally
            {
                dbReader?.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Writes an AlfaRecentObjects root with one AlfaRecentObject element per row, using the
        /// column names as attribute names. SELECT * relies on the table's column order for the
        /// positional reads, and XmlConvert formats the numbers culture-invariantly. The writer is
        /// closed before the reader is disposed, also on error.
        /// </summary>
        public override void ReadFromDBToXml(Stream aStream)
        {
            AlfaDbReader dbReader = null;
            AlfaXmlWriter xmlWriter = null;
            try
            {
                xmlWriter = new AlfaXmlWriter(aStream, Encoding.UTF8);
                xmlWriter.WriteStartElement("AlfaRecentObjects");

                string sqlStr = "SELECT * FROM " + dbTableName;

                dbReader = ms.DB.CreateReader();
                dbReader.Execute(sqlStr);
                dbReader.Init();
                bool fieldIsNull = false;
                while (dbReader.NextRecord())
                {
                    xmlWriter.WriteStartElement("AlfaRecentObject");
                    xmlWriter.WriteAttributeString("USER_NAME"/*NOXLATE*/, dbReader.GetStringField(0, out fieldIsNull));
                    xmlWriter.WriteAttributeString("CLASSID"/*NOXLATE*/, XmlConvert.ToString(dbReader.GetIntField(1, out fieldIsNull)));
                    xmlWriter.WriteAttributeString("INSTID"/*NOXLATE*/, XmlConvert.ToString(dbReader.GetIntField(2, out fieldIsNull)));
                    xmlWriter.WriteAttributeString("UPDATE_YEAR"/*NOXLATE*/, XmlConvert.ToString(dbReader.GetIntField(3, out fieldIsNull)));
                    xmlWriter.WriteAttributeString("UPDATE_DAY"/*NOXLATE*/, XmlConvert.ToString(dbReader.GetIntField(4, out fieldIsNull)));
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
            finally
            {
                xmlWriter?.Close();
                dbReader?.Dispose();
            }
        }

        /// <summary>
        /// Returns true only if an AlfaRecentObjects element was seen, and stops at its end tag.
        /// Each AlfaRecentObject is written through WriteToDB with delete-then-insert, so every
        /// element runs in its own transaction.
        /// </summary>
        public override bool WriteToDBFromXml(Stream aStream)
        {
            XmlTextReader reader = null;
            bool fileIsOk = false;
            reader = new XmlTextReader(aStream);
            reader.XmlResolver = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("AlfaRecentObjects"))
                        fileIsOk = true;
                    if (reader.Name.Equals("AlfaRecentObject"))
                    {
                        // int.MinValue marks a missing or unparseable id, and such elements are
                        // skipped below; year and day default to -1 and are written as they are.
                        var classID = int.MinValue;
                        var instID = int.MinValue;
                        var updateYear = -1;
                        var updateDay = -1;
                        string user = "";
                        for (int i = 0; i < reader.AttributeCount; i++)
                        {
                            reader.MoveToAttribute(i);
                            if (reader.Name == "USER_NAME"/*NOXLATE*/)
                            {
                                user = reader.Value;
                            }
                            else if (reader.Name == "CLASSID"/*NOXLATE*/)
                            {
                                // A value XmlConvert cannot parse is ignored and leaves the
                                // default in place.
                                try { classID = XmlConvert.ToInt32(reader.Value); } catch { }
                            }
                            else if (reader.Name == "INSTID"/*NOXLATE*/)
                            {
                                try { instID = XmlConvert.ToInt32(reader.Value); } catch { }
                            }
                            else if (reader.Name == "UPDATE_YEAR"/*NOXLATE*/)
                            {
                                try { updateYear = XmlConvert.ToInt32(reader.Value); } catch { }
                            }
                            else if (reader.Name == "UPDATE_DAY"/*NOXLATE*/)
                            {
                                try { updateDay = XmlConvert.ToInt32(reader.Value); } catch { }
                            }
                        }
                        // Moves back from the last attribute to the element so the next Read
                        // continues after this element.
                        reader.MoveToElement();

                        // An element missing the user, class id or instance id is dropped without
                        // error.
                        if (user != "" && classID != int.MinValue && instID != int.MinValue)
                        {
                            WriteToDB(user, classID, instID, updateYear, updateDay, false);
                        }
                    }
                }
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("AlfaRecentObjects"))
                    break;
            }
            return fileIsOk;
        }

        /// <summary>
        /// Reads the archive format written by PutIntoStream. A count of 0 returns at once without
        /// opening a transaction; otherwise all rows are inserted in one transaction and applied
        /// together after the loop. The return value is the count read from the stream, including
        /// rows skipped for an empty user name.
        /// </summary>
        public int RestoreFromArchive(BinaryReader aReader)
        {
            int nRecents = aReader.ReadInt32();
            if (nRecents == 0)
                return 0;

            AlfaDbWriter dbWriter = null;
            ms.DB.StartTransactionInternal();
            bool trOk = false;
            try
            {
                dbWriter = ms.DB.CreateWriter(DbWriteOperation.Insert);
                dbWriter.Open(dbTableName);

                for (int row = 0; row < nRecents; row++)
                {
                    string userName = aReader.ReadString();
                    int classID = aReader.ReadInt32();
                    int instID = aReader.ReadInt32();
                    int updateYear = aReader.ReadInt32();
                    int updateDay = aReader.ReadInt32();

                    // All five fields are read before this check so a skipped row's bytes are
                    // still consumed and the next row starts at the right offset.
                    if (userName == "")
                        continue;

                    dbWriter.AddRecord();
                    dbWriter.PutStringField(0, userName);
                    dbWriter.PutIntField(1, classID);
                    dbWriter.PutIntField(2, instID);
                    dbWriter.PutIntField(3, updateYear);
                    dbWriter.PutIntField(4, updateDay);
                }

                dbWriter.ApplyChanges();
                trOk = true;
            }
            catch (System.Exception ex)
            {
                // The error is logged and rethrown; trOk stays false, so the finally block ends
                // the transaction without committing.
                LogHelper.WriteDebug(LogSubjects.Session, ex.Message, ex);
                throw;
            }
            finally
            {
                dbWriter?.Close();
                ms.DB.EndTransactionInternal(trOk);
            }

            return nRecents;
        }
        /// <summary>
        /// Writes an Int32 placeholder, then the rows, then seeks back to store the real count, so
        /// BaseStream must support seeking. For example, starting at position 100 the placeholder
        /// fills bytes 100 to 103; after 3 rows it seeks to 100, writes 3 and returns to the end.
        /// </summary>
        public override void PutIntoStream(BinaryWriter aWriter)
        {
            AlfaDbReader dbReader = null;
            try
            {
                /** We keep the file position where we will save the total number of records and  **/
                /** set 0. After recordset data fetching the real number of records will         **/
                /** be calculated and we will change a 0 to this real value                      **/
                long nRecordsPosition = aWriter.BaseStream.Position;
                int nGathered = 0; // This value will be changed later
                aWriter.Write(nGathered);
                try
                {
                    string sqlStr = "SELECT * FROM " + dbTableName;
                    dbReader = ms.DB.CreateReader();
                    dbReader.Execute(sqlStr);
                    dbReader.Init();
                    bool fieldIsNull = false;

                    while (dbReader.NextRecord())
                    {
                        nGathered++;
                        string user = dbReader.GetStringField(0, out fieldIsNull);
                        // A manager stored in the thread's named "Anonymization" data slot may
                        // replace non-empty user names; if it throws, the original name is
                        // written.
                        try //Anonymization
                        {
                            IAlfaAnonymizationManager anonymizationMan = System.Threading.Thread.GetData(System.Threading.Thread.GetNamedDataSlot("Anonymization")/*NOXLATE*/) as IAlfaAnonymizationManager;
                            if (anonymizationMan != null && !string.IsNullOrEmpty(user))
                                user = anonymizationMan.GetAnonymizedUserName(user);
                        }
                        catch (System.Exception)
                        {
                        }
                        // BinaryWriter writes the string length-prefixed, which matches ReadString
                        // in RestoreFromArchive.
                        aWriter.Write(user);
                        aWriter.Write(dbReader.GetIntField(1, out fieldIsNull));
                        aWriter.Write(dbReader.GetIntField(2, out fieldIsNull));
                        aWriter.Write(dbReader.GetIntField(3, out fieldIsNull));
                        aWriter.Write(dbReader.GetIntField(4, out fieldIsNull));
                    }
                    long nLastPosition = aWriter.BaseStream.Position;
                    aWriter.BaseStream.Position = nRecordsPosition;
                    aWriter.Write(nGathered);
                    aWriter.BaseStream.Position = nLastPosition;
                }
                catch (System.Exception ex)
                {
                    // On error the placeholder count may stay 0 while partial records follow it in
                    // the stream, so the error is passed on to fail the archive.
                    LogHelper.WriteDebug(LogSubjects.Session, ex.Message, ex);
                    throw;
                }
            }
            finally
            {
                dbReader?.Dispose();
            }
        }//public override void PutIntoStream(BinaryWriter writer)
    }
}
