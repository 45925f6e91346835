/*
 * Stores binary data in the ALFA_BINDATA table as numbered portions, one row per (BINDATAGUID,
 * POS), each with a COMMITED flag. Writers call InitForWrite, then WriteBindataPortion for each
 * portion, then Dispose to close the shared writer. Readers ask GetBindataPortionCount and fetch
 * each portion with ReadBindataPortion. The delete, commit and guid-change methods open a
 * transaction only when db has none, end it only if they opened it, and commit only when their
 * work finished without an exception. UpdateDB copies each row's BINDATA into size-limited
 * portions in a new table that replaces ALFA_BINDATA.
 */
using System;
using QuanoLix;

namespace AlfaCore
{
    public class AlfaBindataManager :  IDisposable
    {
        public const string TABLE_NAME="ALFA_BINDATA";
        /// <summary>
        /// Connection used by every method; the transaction methods check its Transaction property
        /// to tell whether an outer transaction is open.
        /// </summary>
        protected AlfaDatabase db;
        /// <summary>
        /// Shared insert writer that InitForWrite creates and Dispose releases; WriteBindataPortion
        /// requires it.
        /// </summary>
        protected AlfaDbWriter dbWriter;

        public AlfaBindataManager(AlfaDatabase aDb)
        {
            db=aDb;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal, e.g. a'b becomes
        /// a''b; null becomes an empty literal.
        /// </summary>
        private static string EscapeSqlLiteral(string aValue)
        {
            return (aValue ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Describes the table layout; the primary key over BINDATAGUID and then POS allows one row
        /// per portion of each guid.
        /// </summary>
        public static AlfaDbTable CreateDbTable() 
        {
            AlfaDbTable dbTable = new AlfaDbTable(TABLE_NAME);
            dbTable.AddColumn(new AlfaDbColumn("BINDATAGUID", AlfaDbColumnType.String, 33, false));
            dbTable.AddColumn(new AlfaDbColumn("POS", AlfaDbColumnType.Integer, 0, false));
            dbTable.AddColumn(new AlfaDbColumn("COMMITED", AlfaDbColumnType.Bool, 0, true));
            dbTable.AddColumn(new AlfaDbColumn("BINDATA", AlfaDbColumnType.Blob));

            AlfaDbIndex dbIndex=new AlfaDbIndex("ID_BINDATATBL", AlfaDbIndexType.Primary, false, false);
            dbIndex.AddColumn("BINDATAGUID", 1);
            dbIndex.AddColumn("POS", 2);
            dbTable.AddIndex(dbIndex);
            return dbTable;
        }

        /// <summary>
        /// Migrates ALFA_BINDATA by copying it into TMP_BINDATA in portions and then swapping the
        /// tables. The copy reads through db and writes through a second connection, adb, created
        /// from db.Alias with a new guid and holding its own transaction. Only if that copy commits
        /// does a second transaction on db drop the old table, rename the new one and add the
        /// primary key; otherwise ALFA_BINDATA is left as it was.
        /// </summary>
        public void UpdateDB()
        {
            // TMP_BINDATA is rebuilt on each run, so rows left over from an earlier attempt don't
            // mix with this copy.
            db.DeleteTableIfExists("TMP_BINDATA");
            string sql;

            sql= "CREATE TABLE TMP_BINDATA (";
            sql=sql+"BINDATAGUID "+db.GetColumnTypeSqlName(AlfaDbColumnType.String,33, false )+",";
            sql=sql+"POS "+db.GetColumnTypeSqlName(AlfaDbColumnType.Integer,0, false )+",";
            sql=sql+"COMMITED "+db.GetColumnTypeSqlName(AlfaDbColumnType.Integer,0, true )+",";
            sql=sql+"BINDATA "+db.GetColumnTypeSqlName(AlfaDbColumnType.Blob,0, true )+")";

            db.ExecuteSql(sql);
            
            string sNewAlias=AlfaGuid.New();
            AlfaDatabase adb=AlfaDatabase.CreateDatabaseObject(db.Alias, sNewAlias);
            try
            {
                adb.IsDatabaseCompatibilityCheckRequired=false;
                adb.OpenBriritorConnection(false);
                bool bCommit=false;
                adb.StartTransactionInternal();

                AlfaDbReader dbr=null;
                AlfaDbWriter dbw=null;

                sql="SELECT BINDATAGUID,BINDATA FROM ALFA_BINDATA";

                try
                {
                    dbr=db.CreateReader();
                    dbr.Execute(sql);
                    dbr.Init();

                    dbw=adb.CreateWriter(DbWriteOperation.Insert);
                    dbw.Open("TMP_BINDATA");

                    // The portion size is IDocChunk mebibytes; e.g. IDocChunk 2 gives 2097152
                    // bytes, so a 5 MiB blob becomes portions 0 and 1 of 2 MiB each and portion 2
                    // of 1 MiB.
                    int chunkSize=db.Alias.IDocChunk*1024*1024;

                    while(dbr.NextRecord())
                    {
                        bool isNull;
                        string sGuid=dbr.GetStringField(0, out isNull);

                        // Rows with a null guid or a null blob are not copied, so they are gone
                        // once the tables are swapped.
                        if(!isNull)
                        {
                            AlfaBuffer bf=new AlfaBuffer();
                            int nSize=dbr.GetBlobField(1, bf, out isNull);

                            if(!isNull)
                            {
                                int nCounter=0;
                                int nPos=0;
                                // nPos counts the bytes already copied and nCounter numbers the
                                // portions from 0, which are the POS values ReadBindataPortion is
                                // asked for; an empty blob yields no rows.
                                while(nPos<nSize)
                                {
                                    int nLength = Math.Min(nSize - nPos, chunkSize);

                                    byte[] bData=new byte[nLength];
                                    bf.Read(bData, 0, nLength);

                                    dbw.AddRecord();
                                    dbw.PutStringField(0,sGuid);
                                    dbw.PutIntField(1,nCounter);
                                    // Migrated portions are written with COMMITED set to 1, so
                                    // DeleteNotCommitedBindata will not remove them.
                                    dbw.PutIntField(2,1);
                                    dbw.PutBlobField(3,bData);
                                    dbw.ApplyChanges();

                                    nPos+=nLength;
                                    nCounter=nCounter+1;
                                }
                            }
                        }
                    }

                    bCommit=true;
                }
                finally
                {
                    // Reader and writer are released before the transaction ends; adb commits only
                    // if the copy loop ran to completion.
                    if(dbr!=null)    dbr.Dispose();
                    if(dbw!=null)    dbw.Close();

                    adb.EndTransactionInternal(bCommit);
                    
                    if(bCommit)
                    {
                        // bCommit is reused for the swap transaction, so it must be reset before
                        // the swap starts.
                        bCommit=false;
                        db.StartTransactionInternal();
                        try
                        {
                            db.DeleteTable(AlfaBindataManager.TABLE_NAME);
                            db.RenameTable("TMP_BINDATA", AlfaBindataManager.TABLE_NAME);

                            // The key is added after the rename because TMP_BINDATA was created
                            // without one.
                            sql="ALTER TABLE ALFA_BINDATA ADD CONSTRAINT ID_BINDATATBL PRIMARY KEY (BINDATAGUID,POS)";
                            db.ExecuteSql(sql);

                            bCommit=true;
                        }
                        finally
                        {
                            db.EndTransactionInternal(bCommit);
                        }
                    }
                }
            }
            finally
            {
                adb.Close();
            }
        }

        /// <summary>
        /// Must run before WriteBindataPortion; the writer inserts into ALFA_BINDATA with
        /// BINDATAGUID and POS as its key columns.
        /// </summary>
        public void InitForWrite()
        {
            dbWriter = db.CreateWriter(DbWriteOperation.Insert);
            dbWriter.PrimaryKeyColumnNames=new AlfaStrArray("BINDATAGUID,POS");
            dbWriter.Open(TABLE_NAME);
            dbWriter.Init();

        }

        /// <summary>
        /// Deletes all portions of each guid, in one transaction when none is open. Exceptions are
        /// logged at debug level and not rethrown; a transaction this method opened is then ended
        /// without commit.
        /// </summary>
        public void DeleteBindatas(AlfaStrArray aBindataGuids) 
        {
            bool bWeStartedTransaction=false;
            if (db.Transaction==null)
            {
                bWeStartedTransaction=true;
                db.StartTransactionInternal();
            }

            bool bCommit=false;
            try
            {
                for(int i=0; i<aBindataGuids.Count; i++)
                    DeleteBindata(aBindataGuids[i]);
                bCommit=true;
            }
            catch(Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
            finally
            {
                if (bWeStartedTransaction)
                    db.EndTransactionInternal(bCommit);
            }
        }

        /// <summary>
        /// Removes every portion row of one guid. Like DeleteBindatas it logs exceptions without
        /// rethrowing them, and inside an outer transaction it neither starts nor ends one.
        /// </summary>
        public void DeleteBindata(string aBindataGuid) 
        {
            bool bWeStartedTransaction=false;
            if (db.Transaction==null)
            {
                bWeStartedTransaction=true;
                db.StartTransactionInternal();
            }

            bool bCommit=false;
            try
            {
                string sql;

                sql="DELETE FROM ALFA_BINDATA WHERE BINDATAGUID = '"+EscapeSqlLiteral(aBindataGuid)+"'";
                db.ExecuteSql(sql);


                bCommit=true;
            }
            catch(Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
            }
            finally
            {
                if (bWeStartedTransaction)
                    db.EndTransactionInternal(bCommit);
            }
        }


        /// <summary>
        /// Renames guids in pairs by index, so newGuids needs at least as many entries as oldGuids.
        /// Unlike the delete methods, it lets exceptions propagate, and a transaction opened here
        /// is then ended without commit.
        /// </summary>
        public void ChangeBindataGuids(AlfaStrArray oldGuids, AlfaStrArray newGuids) 
        {
            bool bWeStartedTransaction=false;
            if (db.Transaction==null)
            {
                bWeStartedTransaction=true;
                db.StartTransactionInternal();
            }

            bool bCommit=false;
            try
            {
                for(int i=0; i<oldGuids.Count; i++)
                    this.ChangeBindataGuid(oldGuids[i], newGuids[i]);

                bCommit=true;
            }
            finally
            {
                if (bWeStartedTransaction)
                    db.EndTransactionInternal(bCommit);
            }
        }

        /// <summary>
        /// Moves all portions of oldGuid to newGuid with one UPDATE, using StartTransaction and
        /// EndTransaction instead of the internal variants used in the rest of the class.
        /// </summary>
        public void ChangeBindataGuid(string oldGuid, string newGuid) 
        {
            bool bWeStartedTransaction=false;
            if (db.Transaction==null)
            {
                bWeStartedTransaction=true;
                db.StartTransaction();
            }

            bool bCommit=false;
            try
            {
                string sql;
                sql="UPDATE ALFA_BINDATA SET BINDATAGUID = '"+EscapeSqlLiteral(newGuid)+"' WHERE BINDATAGUID = '"+EscapeSqlLiteral(oldGuid)+"'";

                db.ExecuteSql(sql);


                bCommit=true;
            }
            finally
            {
                if (bWeStartedTransaction)
                    db.EndTransaction(bCommit);
            }


        }

        /// <summary>
        /// Commits several guids in one transaction when none is open; an exception from any guid
        /// propagates, and a transaction opened here is ended without commit.
        /// </summary>
        public void CommitBindatas(AlfaStrArray guids) 
        {
            bool bWeStartedTransaction=false;
            if (db.Transaction==null)
            {
                bWeStartedTransaction=true;
                db.StartTransactionInternal();
            }

            bool bCommit=false;
            try
            {
                for(int i=0; i<guids.Count; i++)
                    CommitBindata(guids[i]);

                bCommit=true;
            }
            finally
            {
                if (bWeStartedTransaction)
                    db.EndTransactionInternal(bCommit);
            }
        }

        /// <summary>
        /// Sets COMMITED to 1 on every portion of the guid, which keeps them from being removed by
        /// DeleteNotCommitedBindata.
        /// </summary>
        public void CommitBindata(string aGuid) 
        {
            bool bWeStartedTransaction=false;
            if (db.Transaction==null)
            {
                bWeStartedTransaction=true;
                db.StartTransactionInternal();
            }

            bool bCommit=false;
            try
            {
                string sql;
                sql="UPDATE ALFA_BINDATA SET COMMITED = 1 WHERE BINDATAGUID = '"+EscapeSqlLiteral(aGuid)+"'";

                db.ExecuteSql(sql);


                bCommit=true;
            }
            finally
            {
                if (bWeStartedTransaction)
                    db.EndTransactionInternal(bCommit);
            }
        }

        /// <summary>
        /// Counts how many listed guids have at least one stored portion; a guid listed twice
        /// counts twice.
        /// </summary>
        public int CheckBindatas(AlfaStrArray bindataGuids) 
        {
            int nCount=0;

            for(int i=0; i<bindataGuids.Count; i++)
            {
                if(CheckBindata(bindataGuids[i]))
                    nCount++;
            }

            return nCount;
        }

        /// <summary>
        /// True when any row exists for the guid; the reader is disposed even if the query throws.
        /// </summary>
        public bool CheckBindata(string bindataGuid) 
        {
            bool result=false;
            string sql;

            sql="SELECT * FROM ALFA_BINDATA WHERE BINDATAGUID = '"+EscapeSqlLiteral(bindataGuid)+"'";

            AlfaDbReader dbr=null;
            try
            {
                dbr=db.CreateReader();
                dbr.Execute(sql);
                dbr.Init();

                if (dbr.NextRecord()) 
                    result=true;
            }
            finally
            {
                if (dbr != null)
                    dbr.Dispose();
            }

            return result;
        }


        /// <summary>
        /// Removes every row whose COMMITED is 0; under SQL comparison rules, rows with NULL there
        /// are kept. Errors are printed to the console and rethrown, after a transaction opened
        /// here is ended without commit.
        /// </summary>
        public void DeleteNotCommitedBindata( ) 
        {
            bool bWeStartedTransaction=false;
            if (db.Transaction==null)
            {
                bWeStartedTransaction=true;
                db.StartTransactionInternal();
            }

            bool bCommit=false;
            try
            {
                string sql;

                sql="DELETE FROM ALFA_BINDATA WHERE COMMITED = 0";
                db.ExecuteSql(sql);

                bCommit=true;
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
            finally
            {
                if (bWeStartedTransaction)
                    db.EndTransactionInternal(bCommit);
            }
        }


        /// <summary>
        /// Number of stored portions for the guid; a null or DBNull result counts as 0. Portions
        /// written by UpdateDB are numbered from 0 to this count minus 1.
        /// </summary>
        public int GetBindataPortionCount(string aGuid)
        {
            string sql;
            sql="SELECT COUNT(BINDATAGUID) FROM ALFA_BINDATA WHERE BINDATAGUID = '"+EscapeSqlLiteral(aGuid)+"'";

            object obj=db.ExecuteScalar(sql);
            if(obj!=null && !(obj is DBNull))
                return Convert.ToInt32(obj);

            return 0;
        }


        /// <summary>
        /// Returns the blob at POS aPortion, or null when that portion does not exist.
        /// </summary>
        public byte[] ReadBindataPortion(string aGuid, int aPortion)
        {
            AlfaDbReader dbReader=db.CreateReader();
            try
            {
                string sql=string.Format("SELECT BINDATA FROM ALFA_BINDATA WHERE BINDATAGUID = '{0}' AND POS = {1}",
                                EscapeSqlLiteral(aGuid),
                                aPortion);
                
                dbReader.Execute(sql);
                dbReader.Init();
                if(dbReader.NextRecord())
                    return dbReader.ReadBlob(0);
            }
            finally
            {
                dbReader.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Inserts one portion through the writer from InitForWrite; field indexes 0 to 3 follow
        /// the column order in CreateDbTable. Throws when InitForWrite has not run, or when Dispose
        /// has already cleared the writer.
        /// </summary>
        public void WriteBindataPortion(string aGuid, byte[] bytes, int aPortion, bool bCommited) 
        {
            if(dbWriter==null)
                throw new AlfaCoreException(string.Format(Tr.Translate("{0} is not initialized."), "AlfaBindataManager: DB _writer"));

            dbWriter.AddRecord();
            dbWriter.PutStringField(0,aGuid);
            dbWriter.PutIntField(1,aPortion);
            dbWriter.PutBoolField(2, bCommited);
            dbWriter.PutBlobField(3,bytes);
            dbWriter.ApplyChanges();
        }

        /// <summary>
        /// Closes the shared writer and clears the field, so a second Dispose does nothing and
        /// later writes throw until InitForWrite runs again.
        /// </summary>
        public void Dispose()
        {
            if(dbWriter!=null)
                dbWriter.Close();
            dbWriter=null;
        }
    }
}
