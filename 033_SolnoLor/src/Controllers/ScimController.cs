/*
 * Receives users and groups from a SCIM provisioning client and stages them in SQL Server
 * temporary tables. It then folds them into the ALFA_EXTERNAL_USER and ALFA_EXTERNAL_USERGROUP
 * tables, and a final call turns those rows into person, login detail and PROFILES relation rows.
 * Each action builds a RestModelSource, checks REST rights and reopens the database connection. It
 * then bulk-writes rows through an AlfaDbWriter and runs T-SQL batches on the same model source.
 * Users and groups arrive through updateuser and updategroup. updatebriritor then links staged
 * users to existing persons, reserves instance ids for the rest and creates their records, so it
 * runs after both. cleanimporttable empties the external user table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http;
using SolnoLor.Code;
using SolnoLor.Code.SCIM;
using TalriVio.Models.Scim;
using QuanoLix;
using AlfaCore;
using AlfaCore.Rest;
using CyriZa.Rest;

namespace SolnoLor.Controllers
{
    /// <summary>
    /// Every action also carries AuthHeader and checks RestEndPointMethods rights on its model
    /// source before reading or writing data. Each action answers with ResponseOkResult("OK") or
    /// ResponseErrorResult. A caller therefore sees a failure only when an exception reaches the
    /// action's outer catch; errors that inner handlers log and swallow still end in OK.
    /// </summary>
    [Authorize]
    public class ScimController : ApiControllerBase
    {
        private const string ProviderId = "AAD";
        /// <summary>
        /// Tablename used to import external users (SCIM users)
        /// </summary>
        private readonly string importTableName = "#SCIM_IMPORT";
        /// <summary>
        /// Tablename used to store intermediate resolved refstrs
        /// </summary>
        private readonly string refstrsTableName = "#SCIM_USED_ALFAREFSTRS";
        /// <summary>
        /// Tablename used to import external groups (SCIM groups)
        /// </summary>
        private readonly string importGroupTableName = "#SCIM_GROUP_IMPORT";

        /// <summary>
        /// The Fill*Row helpers call ApplyBulk whenever this many rows are pending, and once more
        /// at the last row. With 12,000 users the writer is flushed after rows 5,000, 10,000 and
        /// 12,000, so at most 5,000 rows sit unsent in the writer at any time.
        /// </summary>
        private const int BulkUpdateChunkSize = 5000;

        /// <summary>
        /// Clean up the SCIM user and groups tables.
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ActionName("cleanimporttable")]
        [AuthHeader]
        public IHttpActionResult CleanImportTable()
        {
            Stopwatch sw = new Stopwatch();
            RestModelSource ms = null;
            bool bRes = false;
            try
            {
                sw.Start();
                LogHelper.WriteDebug(LogSubjects.REST, "REST: update scim");
                RestEndPoints restEndpoint = RestEndPoints.API;
                ms = CreateModelSource(restEndpoint);
                // The access check runs before any class lookup or delete. Whatever it raises is
                // caught by the outer catch and returned as an error result.
                ms.CheckRestMethodAccess(RestEndPointMethods.UpdateObjects, AlfaError.REST_ERROR_UPDATE_ACCESS_DENIED);
                // Closing and then opening the connection gives the action a freshly opened
                // connection on the model source's DB object before any statement runs.
                // UpdateUser, UpdateGroup and UpdateBriritor start the same way.
                ms.DB.Connection.Close();
                ms.DB.Connection.Open();

                // Without the ALFA_EXTERNAL_USER class there is no table name to clear, so the
                // action returns an error result instead of OK.
                AlfaClass aUserClass = ms.FindClassByName("ALFA_EXTERNAL_USER");
                if (aUserClass == null)
                {
                    LogHelper.WriteError(LogSubjects.REST, "REST call Exception: unable to find ALFA_EXTERNAL_USER Class");
                    ms?.Clear();

                    return ResponseErrorResult(new Exception("Unable to import external users, class not found"));
                }
                //delete the old data in table
                try
                {
                    // This empties the external user table named by the class, not the
                    // #SCIM_IMPORT staging table. Afterwards the UPDATE in the next updateuser
                    // call matches nothing, so every user in that call is treated as new and
                    // numbered afresh.
                    ms.DB.DeleteTableContent(aUserClass.DBTableName);

                    bRes = true;
                }
                catch (Exception ex)
                {
                    // A failure while clearing is only logged. bRes is not read afterwards, so the
                    // action still falls through to the OK response.
                    bRes = false;
                    LogHelper.WriteError(LogSubjects.REST, "REST call Exception: unable to clean ALFA_EXTERNAL_USER table: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.REST, "REST call Exception: " + ex.Message + ".");
                return ResponseErrorResult(ex);
            }
            finally
            {
                // Runs on every exit, including the early return for a missing class, so the
                // elapsed time is always logged and the model source cleared.
                sw.Stop();
                LogHelper.WriteInfo(LogSubjects.REST, $"REST call Time required {sw.Elapsed}");
                ms?.Clear();
            }

            return ResponseOkResult("OK");
        }

        /// <summary>
        /// Update the Scim users in import table.
        ///
        /// Syntax: {server}/api/scim/updateuser
        /// </summary>
        /// <param name="scimUpdateUsers">User data</param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("updateuser")]
        [AuthHeader]
        public IHttpActionResult UpdateUser( ScimUpdateUsers scimUpdateUsers )
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            LogHelper.WriteDebug(LogSubjects.REST, "REST: update scim");

            // An empty list returns OK before any model source or connection is created. A null
            // body or a null Users list throws here, outside the try, so this method does not turn
            // it into an error result.
            if (scimUpdateUsers.Users.Count == 0)
            {
                LogHelper.WriteDebug(LogSubjects.REST, "REST: update scim, nothing to do user list is empty");
                sw.Stop();
                LogHelper.WriteError(LogSubjects.REST, $"REST call Time required, nothing to do {sw.Elapsed}");
                return ResponseOkResult("OK");
            }

            RestModelSource ms = null;
            bool bRes = false;
            try
            {
                RestEndPoints restEndpoint = RestEndPoints.API;
                ms = CreateModelSource( restEndpoint );
                ms.CheckRestMethodAccess( RestEndPointMethods.UpdateObjects, AlfaError.REST_ERROR_UPDATE_ACCESS_DENIED );
                ms.DB.Connection.Close();
                ms.DB.Connection.Open();
                List<ScimUser> usersToUpdate = scimUpdateUsers.Users;

                // The class supplies the table name that every UPDATE, DELETE and MERGE below
                // targets, and the class id that is baked into new REFSTR values.
                AlfaClass aUserClass = ms.FindClassByName("ALFA_EXTERNAL_USER");
                if (aUserClass == null)
                {
                    LogHelper.WriteError(LogSubjects.REST, "REST call Exception: unable to find ALFA_EXTERNAL_USER Class");
                    if (ms is object)
                        ms.Clear();

                    return ResponseErrorResult(new Exception("Unable to import external users, class not found"));
                }

                // #SCIM_IMPORT is a local temporary table, visible only to the database session
                // that created it. Any leftover copy is removed so the CREATE TABLE below
                // succeeds. The bulk write and all later statements in this method rely on running
                // in that same session.
                ms.DB.DeleteTable(importTableName);
                int importUserCount = usersToUpdate.Count;
                int actualUserPosition = 0;
                int aPortion = 0;
                // EXTERNALID is the key every later statement joins on. ALFA_INSTID stays NULL
                // until the numbering step fills it, and FillUserRow never writes ALFA_REFSTR or
                // ALFA_MANAGER. MANAGERDISPLAYNAME and LAST_UPDATE_UTC are staged, but neither the
                // UPDATE nor the MERGE below copies them into the user table.
                string createImportTableQuery = @"CREATE TABLE " + importTableName + @" (
	EXTERNALID nvarchar(37) NULL,
	USERNAME nvarchar(65) NULL,
	DISPLAYNAME nvarchar(65) NULL,
	FAMILYNAME nvarchar(65) NULL,
	GIVENNAME nvarchar(65) NULL,
	ACTIVE bit NULL,
	EMAIL nvarchar(513) NULL,
	ALFA_REFSTR varchar(20) NULL,
	USERTYPE nvarchar(33) NULL,
	TITLE nvarchar(129) NULL,
	MANAGER nvarchar(65) NULL,
    MANAGERDISPLAYNAME nvarchar(513) NULL,
	COSTCENTER nvarchar(65) NULL,
	DEPARTMENT nvarchar(65) NULL,
	DIVISION nvarchar(65) NULL,
	EMPLOYEENUMBER nvarchar(25) NULL,
	ORGANIZATION nvarchar(65) NULL,
	ADDRESSCOUNTRY nvarchar(65) NULL,
	ADDRESSPOSTALCODE nvarchar(65) NULL,
	ADDRESSLOCALITY nvarchar(65) NULL,
	ADDRESSREGION nvarchar(65) NULL,
	ADDRESSSTREET nvarchar(65) NULL,
	ADDRESSFORMATTED nvarchar(129) NULL,
	PHONENUMBER nvarchar(65) NULL,
	EMPLOYEEHIREDATE datetime NULL,
	MOBILENUMBER nvarchar(65) NULL,
    ALFA_MANAGER varchar(20) NULL,
    LAST_UPDATE_UTC datetime NULL,
	ALFA_INSTID int null
	)";

                // Despite the variable name, this executes the CREATE TABLE statement built above.
                IDbCommand dropCmd = ms.DB.CreateCommandObject(createImportTableQuery);
                ms.DB.ExecuteNonQuery(dropCmd);

                AlfaDbWriter dbWriter = null;
                // The writer inserts into the staging table. Open and Init must come before the
                // first AddRecord call in FillUserRow.
                dbWriter = ms.DB.CreateWriter(DbWriteOperation.Insert);
                dbWriter.Open(importTableName);
                dbWriter.Init();

                try
                {
                    // actualUserPosition counts from 1, so at the last user it equals
                    // importUserCount and FillUserRow flushes the final partial chunk. FillUserRow
                    // catches its own errors, so a failing user is logged and the loop moves on to
                    // the next one.
                    foreach (ScimUser user in usersToUpdate)
                    {
                        actualUserPosition++;
                        FillUserRow(ref bRes, importUserCount, ref aPortion, actualUserPosition, dbWriter, user);
                    }
                }
                finally
                {
                    // Closing in finally releases the writer even when the loop throws, before the
                    // SQL steps use the staged rows.
                    dbWriter?.Close();
                }

                // Refreshes the profile columns of external users that already exist, matched on
                // EXTERNALID. ALFA_REFSTR, PERSON_ID and ALFA_INSTID are not touched, so person
                // links made by earlier updatebriritor runs survive a re-import.
                string updateStatement = $@"UPDATE e
   SET
    e.USERNAME = i.USERNAME, e.DISPLAYNAME = i.DISPLAYNAME, e.FAMILYNAME = i.FAMILYNAME, e.GIVENNAME = i.GIVENNAME,
    e.ACTIVE = i.ACTIVE, e.EMAIL = i.EMAIL, e.USERTYPE = i.USERTYPE, e.TITLE = i.TITLE,
    e.MANAGER = i.MANAGER, e.COSTCENTER = i.COSTCENTER, e.DEPARTMENT = i.DEPARTMENT, e.DIVISION = i.DIVISION,
    e.EMPLOYEENUMBER = i.EMPLOYEENUMBER, e.ORGANIZATION = i.ORGANIZATION, e.ADDRESSCOUNTRY = i.ADDRESSCOUNTRY, e.ADDRESSPOSTALCODE = i.ADDRESSPOSTALCODE,
    e.ADDRESSLOCALITY = i.ADDRESSLOCALITY, e.ADDRESSREGION = i.ADDRESSREGION, e.ADDRESSSTREET = i.ADDRESSSTREET, e.ADDRESSFORMATTED = i.ADDRESSFORMATTED,
    e.PHONENUMBER = i.PHONENUMBER, e.EMPLOYEEHIREDATE = i.EMPLOYEEHIREDATE, e.MOBILENUMBER = i.MOBILENUMBER	  
	  from {aUserClass.DBTableName} e, {importTableName} i 
 WHERE e.EXTERNALID = i.EXTERNALID";

                // Errors in this UPDATE are logged and swallowed, so the remaining steps still
                // run. The surrounding finally only records the elapsed time.
                try
                {
                    try
                    {
                        sw.Restart();
                        LogHelper.WriteInfo(LogSubjects.REST, "REST call first update command  " + updateStatement);
                        IDbCommand updCmd = ms.DB.CreateCommandObject(updateStatement);
                        ms.DB.ExecuteNonQuery(updCmd);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfo(LogSubjects.REST, $"REST call Error first update  {sw.Elapsed}");
                        LogHelper.WriteDebug(LogSubjects.REST, "REST call Error first update ex " + ex.Message);
                    }
                }
                finally
                {
                    sw.Stop();
                    LogHelper.WriteInfo(LogSubjects.REST, $"REST call Time required until success {sw.Elapsed}");
                }

                // Deletes staged rows whose EXTERNALID already exists in the user table, leaving
                // only new users. With 10 staged users of which 7 are known, 3 remain, and only
                // those 3 are counted, numbered and inserted below. This must run after the UPDATE
                // above, which still needs the known rows.
                string saveDeleteStatement = @"delete from 
 "
                                             + importTableName + $@" 
 where EXTERNALID in 
  (select e.EXTERNALID from " + importTableName + " i, " + aUserClass.DBTableName + @" e where i.EXTERNALID = e.EXTERNALID) ";

                try
                {
                    try
                    {
                        sw.Restart();
                        LogHelper.WriteInfo(LogSubjects.REST, "REST call first update command  " + saveDeleteStatement);
                        IDbCommand updCmd = ms.DB.CreateCommandObject(saveDeleteStatement);
                        ms.DB.ExecuteNonQuery(updCmd);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfo(LogSubjects.REST, $"REST call Error first update  {sw.Elapsed}");
                        LogHelper.WriteDebug(LogSubjects.REST, "REST call Error first update ex " + ex.Message);
                    }
                }
                finally
                {
                    sw.Stop();
                    LogHelper.WriteInfo(LogSubjects.REST, $"REST call Time required until success {sw.Elapsed}");
                }

                // The number of staged rows left after the delete sizes the instance id
                // reservation for the user class.
                string countStatement = @"select count(*) from " + importTableName;
                try
                {
                    try
                    {
                        sw.Restart();
                        //reserve instIds
                        IDbCommand countCmd = ms.DB.CreateCommandObject(countStatement);
                        var resultCount = ms.DB.ExecuteScalar(countCmd);
                        // If the count cannot be parsed, the reservation and numbering are skipped
                        // and the staged rows keep a NULL ALFA_INSTID.
                        if (int.TryParse(resultCount.ToString(), out int countResult))
                        {
                            // Reserves countResult + 2 ids. The returned startId is the base that
                            // ROW_NUMBER adds to below, so the first new user gets startId + 1.
                            // For example, with 3 new users and startId 850 they get 851, 852 and
                            // 853.
                            int startId = ms.DB.ModelSource.ReserveInstanceId(aUserClass, countResult + 2);
                            LogHelper.WriteInfo(LogSubjects.REST, $"startId {startId} for class id {aUserClass.Id} count {countResult}");

                            string maxResultStatement = @"select max(ALFA_INSTID) from " + aUserClass.DBTableName;
                            IDbCommand maxResultCmd = ms.DB.CreateCommandObject(maxResultStatement);
                            var rslt = ms.DB.ExecuteScalar(maxResultCmd);
                            // When MAX finds no rows it returns NULL, and if the scalar comes back
                            // as DBNull its ToString is an empty string. TryParse then fails and
                            // the adjustment below is skipped.
                            if (int.TryParse(rslt.ToString(), out int maxResult))
                            {
                                LogHelper.WriteInfo(LogSubjects.REST,
                                    $"maxResult {maxResult} startId {startId} used for class id {aUserClass.Id} count {countResult}");
                                // The counter can lag behind IDs already present in the table. If
                                // the table max is 900 and startId is 850, another 51 IDs are
                                // requested, which moves the counter past the existing rows, and
                                // the new users are numbered from 901 on.
                                // This only works if the new reservation begins after the previous
                                // one.
                                if (maxResult > startId)
                                {
                                    int requestNew = maxResult - startId + 1;
                                    ms.DB.ModelSource.ReserveInstanceId(aUserClass, requestNew);
                                    startId = maxResult;
                                    LogHelper.WriteInfo(LogSubjects.REST,
                                        $"maxResult {maxResult} startId {startId} used for class id {aUserClass.Id} count {countResult}");
                                }
                            }

                            // Numbers the rows that still lack ALFA_INSTID in EXTERNALID order,
                            // starting one above startId, and joins the numbers back on
                            // EXTERNALID. With EXTERNALIDs 'b', 'a', 'c' and startId 900, 'a' gets
                            // 901, 'b' 902 and 'c' 903.
                            string updateExternalIdStatement = string.Format(@"UPDATE a
                              SET a.ALFA_INSTID = b.sequence
                              FROM {0} a
                              INNER JOIN
                              (
                                 SELECT ROW_NUMBER() OVER ( ORDER BY b.EXTERNALID ) + {1} AS sequence, b.EXTERNALID
                                 FROM {2} b
                                 WHERE b.ALFA_INSTID IS NULL
                              ) b ON b.EXTERNALID = a.EXTERNALID", importTableName, startId, importTableName);

                            // A failed numbering UPDATE is logged and the MERGE still runs.
                            try
                            {
                                LogHelper.WriteInfo(LogSubjects.REST, "REST call first update command  " + updateExternalIdStatement);
                                IDbCommand updCmd = ms.DB.CreateCommandObject(updateExternalIdStatement);
                                ms.DB.ExecuteNonQuery(updCmd);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteInfo(LogSubjects.REST, $"REST call Error first update  {sw.Elapsed}");
                                LogHelper.WriteDebug(LogSubjects.REST, "REST call Error first update ex " + ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in the count, reservation or max query lands here and is
                        // logged. The step is skipped and the MERGE below still runs.
                        LogHelper.WriteInfo(LogSubjects.REST, $"REST call Error first update  {sw.Elapsed}");
                        LogHelper.WriteDebug(LogSubjects.REST, "REST call Error first update ex " + ex.Message);
                    }
                }
                finally
                {
                    sw.Stop();
                    LogHelper.WriteInfo(LogSubjects.REST, $"REST call Time required until success {sw.Elapsed}");
                }

                try
                {
                    try
                    {
                        sw.Restart();
                        // Inserts staged users whose EXTERNALID is not yet in the user table;
                        // after the delete above, that is every remaining row. REFSTR is "{class
                        // id}-{ALFA_INSTID}-0", so class 42 with id 901 gives "42-901-0". INSTGUID
                        // is a NEWID with its dashes stripped, and PROVIDERID is the literal
                        // 'SCIM'. ALFA_REFSTR is left NULL, so the user stays unlinked until
                        // updatebriritor matches it to a person or creates one.
                        string insertNewUserStatement = $@"MERGE INTO {aUserClass.DBTableName} /* WITH (UpdLock, HoldLock) */ AS TARGET USING {importTableName} AS SOURCE   
 ON (TARGET.EXTERNALID = SOURCE.EXTERNALID)
 WHEN NOT MATCHED BY TARGET THEN
  INSERT (REFSTR,INSTGUID,EXTERNALID,PROVIDERID
           ,USERNAME,DISPLAYNAME,FAMILYNAME,GIVENNAME
           ,ACTIVE,EMAIL
		   ,USERTYPE
           ,TITLE,MANAGER,COSTCENTER,DEPARTMENT
           ,DIVISION,EMPLOYEENUMBER,ORGANIZATION,ADDRESSCOUNTRY
           ,ADDRESSPOSTALCODE,ADDRESSLOCALITY,ADDRESSREGION,ADDRESSSTREET
           ,ADDRESSFORMATTED,PHONENUMBER,EMPLOYEEHIREDATE,MOBILENUMBER
		   ,ALFA_INSTID
		   )
     VALUES
	 (
		    (CONCAT ( '{aUserClass.Id}-', SOURCE.ALFA_INSTID, '-0' ))
			,(select replace(newid(), '-', '')) 
           ,SOURCE.EXTERNALID
           ,'SCIM'
           ,SOURCE.USERNAME
		   ,SOURCE.DISPLAYNAME
           ,SOURCE.FAMILYNAME
           ,SOURCE.GIVENNAME
           ,SOURCE.ACTIVE
           ,SOURCE.EMAIL
           ,SOURCE.USERTYPE
           ,SOURCE.TITLE
           ,SOURCE.MANAGER
           ,SOURCE.COSTCENTER
           ,SOURCE.DEPARTMENT
           ,SOURCE.DIVISION
           ,SOURCE.EMPLOYEENUMBER
           ,SOURCE.ORGANIZATION
           ,SOURCE.ADDRESSCOUNTRY
           ,SOURCE.ADDRESSPOSTALCODE
           ,SOURCE.ADDRESSLOCALITY
           ,SOURCE.ADDRESSREGION
           ,SOURCE.ADDRESSSTREET
           ,SOURCE.ADDRESSFORMATTED
           ,SOURCE.PHONENUMBER
           ,SOURCE.EMPLOYEEHIREDATE
           ,SOURCE.MOBILENUMBER
           ,SOURCE.ALFA_INSTID
		   );
";

                        try
                        {
                            LogHelper.WriteInfo(LogSubjects.REST,
                                "REST call first update command  " + insertNewUserStatement);
                            IDbCommand updCmd = ms.DB.CreateCommandObject(insertNewUserStatement);
                            ms.DB.ExecuteNonQuery(updCmd);
                        }
                        catch (Exception ex)
                        {
                            // A failed MERGE is logged and swallowed, so the response is still OK.
                            LogHelper.WriteInfo(LogSubjects.REST, $"REST call Error first update  {sw.Elapsed}");
                            LogHelper.WriteDebug(LogSubjects.REST,
                                "REST call Error first update ex " + ex.Message);
                        }
                    }
                    catch (Exception)
                    {
                        // This handler logs only the elapsed time and drops the exception itself.
                        LogHelper.WriteInfo(LogSubjects.REST, $"REST call Error first update  {sw.Elapsed}");
                    }
                }
                finally
                {
                    sw.Stop();
                    LogHelper.WriteInfo(LogSubjects.REST, $"REST call Time required until success {sw.Elapsed}");
                }

                // Reached even when individual SQL steps failed, because each step logs and
                // swallows its own errors.
                bRes = true;
            }
            catch (Exception ex)
            {
                // Only failures outside the swallowed steps arrive here, such as the access check,
                // table creation or writer setup. They end the request with an error result.
                LogHelper.WriteError(LogSubjects.REST, "REST call Exception: " + ex.Message + ".");
                sw.Stop();
                LogHelper.WriteError(LogSubjects.REST, $"REST call Time required until failure {sw.Elapsed}");
                return ResponseErrorResult(ex);
            }
            finally
            {
                // Clears the model source on every path out of the try, including the early return
                // for a missing class.
                ms?.Clear();
                sw.Stop();
                LogHelper.WriteInfo(LogSubjects.REST, $"REST call Time required until success {sw.Elapsed}");
            }

            return ResponseOkResult("OK");
        }

        /// <summary>
        /// Update the Scim groups in import table.
        ///
        /// Syntax: {server}/api/scim/updategroup
        ///
        /// </summary>
        /// <param name="scimUpdateGroups">List of groups</param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("updategroup")]
        [AuthHeader]
        public IHttpActionResult UpdateGroup(ScimUpdateGroups scimUpdateGroups)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            LogHelper.WriteInfo(LogSubjects.REST, "REST: update scim");

            // An empty list returns OK without touching the group table, so stored memberships
            // stay as they are.
            if (scimUpdateGroups.Groups.Count == 0)
            {
                LogHelper.WriteInfo(LogSubjects.REST, "REST: update scim, nothing to do group list is empty");
                sw.Stop();
                LogHelper.WriteInfo(LogSubjects.REST, $"REST call Time required, nothing to do {sw.Elapsed}");
                return ResponseOkResult("OK");
            }

            RestModelSource ms = null;
            // bRes starts true and becomes false only when a chunk flush or the SQL batch fails.
            // The finally passes it to EndTransactionInternal when the model source has an open
            // transaction.
            bool bRes = true;
            try
            {
                RestEndPoints restEndpoint = RestEndPoints.API;
                ms = CreateModelSource(restEndpoint);
                ms.CheckRestMethodAccess(RestEndPointMethods.UpdateObjects, AlfaError.REST_ERROR_UPDATE_ACCESS_DENIED);
                ms.DB.Connection.Close();
                ms.DB.Connection.Open();

                // The class supplies the class id written into every staged row and the table that
                // the MERGE targets.
                AlfaClass aUserGroupClass = ms.FindClassByName("ALFA_EXTERNAL_USERGROUP");

                if (aUserGroupClass == null)
                {
                    LogHelper.WriteError(LogSubjects.REST, "REST call Exception: unable to find ALFA_EXTERNAL_USERGROUP Class");
                    if (ms != null)
                        ms.Clear();
                    return ResponseErrorResult(new Exception("Unable to import external groups, class not found"));
                }

                // Removes any leftover staging table so the CREATE TABLE succeeds. As with the
                // user import, the staged rows are only visible within this session.
                ms.DB.DeleteTable(importGroupTableName);
                // Holds one row per group member. REF_BASE becomes the REFSTR of the target row,
                // and INSTGUID is the per-row key used when numbering new rows. Both ALFA_*_REFSTR
                // columns are resolved in SQL. ALFA_CLASS_ID is stored on each row so the batch
                // can build REF_BASE from it.
                string createGroupImportTableQuery = @"CREATE TABLE " + importGroupTableName + @"(
[REF_BASE] [varchar](20) NULL,
[INSTGUID] [varchar](33) NULL,
[ENABLED] [bit] NULL,
[EXTERNAL_ID] [nvarchar](37) NULL,
[GROUP_NAME] [nvarchar](321) NULL,
[PROFILE_NAME] [nvarchar](33) NULL,
[USER_ID] [nvarchar](37) NULL,
[ALFA_PERSON_REFSTR] [varchar](20) NULL,
[ALFA_PROFILE_REFSTR] [varchar](20) NULL,
[ALFA_INSTID] [int] NULL,
ALFA_CLASS_ID int NULL)";
                IDbCommand dropCmd = ms.DB.CreateCommandObject(createGroupImportTableQuery);
                ms.DB.ExecuteNonQuery(dropCmd);


                // Flattens groups into one record per member. A null or empty member id and a
                // group without members both become USER_ID 'Empty'. For example, group A with
                // members u1 and u2 plus group B with none yield (A,u1), (A,u2) and (B,Empty).
                // UpdateProfileReferencesFromGroups later treats the 'Empty' rows as a request to
                // clear the profile.
                var scimGroups = scimUpdateGroups.Groups;
                List<ScimGroupRecord> scimGroupRecordlist = new List<ScimGroupRecord>();
                foreach (var group in scimGroups)
                {
                    if (group.Members.Count > 0)
                    {
                        foreach (string userId in group.Members)
                        {
                            string fixUserId = "Empty";
                            if (!string.IsNullOrEmpty(userId))
                            {
                                fixUserId = userId;
                            }
                            var c = new ScimGroupRecord()
                            {
                                GroupName = group.DisplayName,
                                GroupId = group.Id,
                                ProfileName = group.AlfaProfile,
                                Enabled = group.Enabled,
                                UserId = fixUserId
                            };
                            scimGroupRecordlist.Add(c);
                        }
                    }
                    else
                    {
                        var c = new ScimGroupRecord()
                        {
                            GroupName = group.DisplayName,
                            GroupId = group.Id,
                            ProfileName = group.AlfaProfile,
                            Enabled = group.Enabled,
                            UserId = "Empty"
                        };
                        scimGroupRecordlist.Add(c);
                    }
                }

                // This counts member records, not groups, so the final flush happens right after
                // the last member row has been added.
                int userCount = scimGroupRecordlist.Count;
                int aPortion = 0;
                int actPos = 0;

                AlfaDbWriter dbWriter = ms.DB.CreateWriter(DbWriteOperation.Insert);
                dbWriter.Open(importGroupTableName);
                dbWriter.Init();

                try
                {
                    foreach (var group in scimGroupRecordlist)
                    {
                        actPos++;
                        // FillTempGroupRow catches its own errors. A failed chunk flush sets bRes
                        // to false and the loop goes on with the next record.
                        FillTempGroupRow(ref bRes, userCount, ref aPortion, actPos, dbWriter, group, aUserGroupClass.Id);
                    }
                }
                finally
                {
                    // The writer is closed before the batch runs, so the batch sees every staged
                    // row.
                    dbWriter.Close();
                }

                try
                {
                    // The first part of the batch resolves each staged row. The person REFSTR
                    // comes from the external user whose EXTERNALID equals USER_ID, and the
                    // profile REFSTR comes from a match on profile name. When a stored group row
                    // with the same name, profile, user and external id already has an instance
                    // id, that id and its REFSTR are reused, so the MERGE updates that row instead
                    // of inserting a new one. Rows still lacking ALFA_INSTID are then counted as
                    // new.
                    string insertStatement = string.Format(@"
BEGIN 
	DECLARE	@return_value int,
			@OLDID int,
			@new_records int,
			@aClassId int

	SELECT @aClassId = {0};

	update t set t.ALFA_PERSON_REFSTR = s.ALFA_REFSTR
		from [{1}] t, [ALFA_EXTERNAL_USER] s 
		where t.USER_ID = s.EXTERNALID;

	update t set t.ALFA_PROFILE_REFSTR = s.REFSTR
		from [{2}] t, [ALFA_USERPROFILE] s 
		where t.PROFILE_NAME = s.NAME;	

	update t set t.ALFA_INSTID = s.ALFA_INSTID, t.REF_BASE = s.REFSTR
		from [{3}] t, [ALFA_EXTERNAL_USERGROUP] s 
		where s.GROUP_NAME = t.GROUP_NAME AND s.PROFILE_NAME = t.PROFILE_NAME
            and t.USER_ID = s.USER_ID and t.EXTERNAL_ID = s.EXTERNAL_ID and s.ALFA_INSTID is not null;

	SELECT @new_records = COUNT(0) from {4} i where i.ALFA_INSTID is null;
	SELECT @OLDID = INSTCOUNTER FROM ALFAINSTID WITH (UPDLOCK) WHERE CLASSID = @aClassId;

	IF (@OLDID is null)
		BEGIN
            INSERT INTO ALFAINSTID (CLASSID ,INSTCOUNTER) VALUES (@aClassId ,0)
			-- UPDATE ALFAINSTID SET INSTCOUNTER = 1 WHERE CLASSID = @aClassId;
		END	

	EXEC	@return_value = [dbo].[spReserveInstanceID]
			@aClassId = @aClassId,
			@aCount = @new_records,
			@OLDID = @OLDID OUTPUT;

	UPDATE a SET a.ALFA_INSTID = b.sequence FROM {5} a 
	INNER JOIN ( SELECT ROW_NUMBER() OVER ( ORDER BY b.EXTERNAL_ID ) + @OLDID AS sequence, b.INSTGUID
					FROM {6} b WHERE b.ALFA_INSTID IS NULL)
			b ON b.INSTGUID = a.INSTGUID;

	UPDATE i set i.REF_BASE = (CONCAT ( i.ALFA_CLASS_ID,'-', i.ALFA_INSTID, '-0' )) from {7} i where i.REF_BASE is null;

MERGE INTO {8} /* WITH (UpdLock, HoldLock) */ AS TARGET    
	USING {9} AS SOURCE   
	ON TARGET.REFSTR = SOURCE.REF_BASE AND SOURCE.REF_BASE IS NOT NULL
	-- When rows are matched, update the rows if there is any change  
	-- but only if something needs to be updated!!!  
	WHEN MATCHED 
                THEN   
	   UPDATE SET TARGET.[INSTGUID] = SOURCE.INSTGUID,
			TARGET.EXTERNAL_ID = SOURCE.EXTERNAL_ID,
			TARGET.GROUP_NAME = SOURCE.GROUP_NAME,
			TARGET.PROFILE_NAME = SOURCE.PROFILE_NAME,
			TARGET.USER_ID = SOURCE.USER_ID,
			TARGET.ALFA_PERSON_REFSTR = SOURCE.ALFA_PERSON_REFSTR,							
			TARGET.ALFA_PROFILE_REFSTR = SOURCE.ALFA_PROFILE_REFSTR,
			TARGET.MANDATEMASK =  NULL,
			TARGET.ALFA_INSTID = SOURCE.ALFA_INSTID,
            TARGET.UPDATE_ALLOWED = SOURCE.ENABLED
	--When no rows are matched, insert the incoming rows from source  
	--table to target table  
	WHEN NOT MATCHED BY TARGET THEN
	   
		INSERT  ([REFSTR]
                ,[INSTGUID]
                ,[EXTERNAL_ID]
                ,[GROUP_NAME]
                ,[PROFILE_NAME]
                ,[USER_ID]
                ,[ALFA_PERSON_REFSTR]
                ,[ALFA_PROFILE_REFSTR]
                ,[UPDATE_ALLOWED]
                ,[MANDATEMASK]
                ,[ALFA_INSTID])
            VALUES
                (SOURCE.REF_BASE
                ,SOURCE.INSTGUID
                ,SOURCE.EXTERNAL_ID
                ,SOURCE.GROUP_NAME
                ,SOURCE.PROFILE_NAME
                ,SOURCE.USER_ID
                ,SOURCE.ALFA_PERSON_REFSTR
                ,SOURCE.ALFA_PROFILE_REFSTR
                ,SOURCE.ENABLED
                ,NULL
                ,SOURCE.ALFA_INSTID);
	--SELECT	@new_records as N'new_records';
	--SELECT	@OLDID as N'@OLDID';
	--SELECT	@return_value as N'Error';
END

", aUserGroupClass.Id, importGroupTableName, importGroupTableName, importGroupTableName, importGroupTableName, importGroupTableName, importGroupTableName, importGroupTableName,
 aUserGroupClass.DBTableName, importGroupTableName         );

                    // The rest of the batch runs in the same command. The counter row is read WITH
                    // (UPDLOCK), or inserted at 0 if it is missing, and spReserveInstanceID
                    // returns @OLDID. New rows are numbered from @OLDID + 1 in EXTERNAL_ID order
                    // and joined back on the unique INSTGUID. With @OLDID 120 and three new rows,
                    // REF_BASE runs from "{class}-121-0" to "{class}-123-0". The MERGE updates
                    // matched rows, resets MANDATEMASK and copies ENABLED into UPDATE_ALLOWED. It
                    // has no delete branch, so memberships absent from this call stay stored.
                    IDbCommand updCmd = ms.DB.CreateCommandObject(insertStatement);
                    ms.DB.ExecuteNonQuery(updCmd);

                }
                catch (Exception ex)
                {
                    // A failed batch is logged and sets bRes to false, but the action still
                    // answers OK.
                    bRes = false;
                    LogHelper.WriteError(LogSubjects.REST, "REST call Exception: unable to clean ALFA_EXTERNAL_USERGROUP table " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.REST, "REST call Exception: " + ex.Message);
                sw.Stop();
                LogHelper.WriteError(LogSubjects.REST, $"REST call Time required until failure {sw.Elapsed}");
                return ResponseErrorResult(ex);
            }
            finally
            {
                // EndTransactionInternal is called only when the DB object reports an open
                // transaction, and it receives the outcome recorded in bRes.
                if (ms != null && ms.DB.Transaction != null)
                {
                    ms.DB.EndTransactionInternal(bRes);
                }

                ms?.Clear();
            }

            sw.Stop();
            LogHelper.WriteInfo(LogSubjects.REST, $"REST call Time required until success {sw.Elapsed}");
            return ResponseOkResult("OK");
        }

        /// <summary>
        /// Post call to finalize ALFA_EXTERNAL_USER and ALFA_EXTERNAL_USERGROUP tables. This call needs to be done at the and of SCIM export.
        ///
        /// Syntax: {server}/api/scim/updatebriritor?DB={databasename}
        ///
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ActionName("updatebriritor")]
        [AuthHeader]
        public IHttpActionResult UpdateBriritor( ScimUpgrade scimUpgrade )
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // The stopwatch is restarted for each phase, so completeTime adds the segments
            // together to give the total request time.
            TimeSpan completeTime = TimeSpan.Zero;
            LogHelper.WriteInfo(LogSubjects.REST, "REST: update Briritor users from SCIM import");
            RestModelSource ms = null;
            bool bRes = false;
            try
            {
                RestEndPoints restEndpoint = RestEndPoints.API;
                ms = CreateModelSource( restEndpoint);
                // Delete rights are required as well because the last phase deletes rows from
                // RELATIONS.
                ms.CheckRestMethodAccess(RestEndPointMethods.UpdateObjects, AlfaError.REST_ERROR_UPDATE_ACCESS_DENIED);
                ms.CheckRestMethodAccess(RestEndPointMethods.DeleteObjects, AlfaError.REST_ERROR_UPDATE_ACCESS_DENIED);
                ms.DB.Connection.Close();
                ms.DB.Connection.Open();
                sw.Stop();
                completeTime = sw.Elapsed;
                LogHelper.WriteInfo(LogSubjects.REST,
                   $"REST call Time required for connection init {sw.Elapsed}");
                sw.Restart();
                // These lookups are not checked for null. A missing class surfaces as an exception
                // once its table name is used, and the catch below turns that into an error
                // result.
                AlfaClass aUserClass = ms.FindClassByName("Person");
                AlfaClass aClassLoginDetail = ms.FindClassByName("ALFA_USERLOGIN_DETAIL");
                AlfaClass aClassExternalUser = ms.FindClassByName("ALFA_EXTERNAL_USER");
                // #SCIM_USED_ALFAREFSTRS records which person REFSTRs were handed out while
                // matching, so that later matching passes do not give the same person to a second
                // external user. It is recreated on each call.
                ms.DB.DeleteTable(refstrsTableName);
                string createRefStrTableQuery = @"CREATE TABLE " + refstrsTableName + @" (
					EXTERNALID nvarchar(37) NULL,
					ALFA_REFSTR varchar(20) NULL
					)";

                IDbCommand refstrsTable = ms.DB.CreateCommandObject(createRefStrTableQuery);
                ms.DB.ExecuteNonQuery(refstrsTable);

                // The order matters. Existing persons are matched first, so only users that are
                // still unlinked get new ids. Reference columns such as ALFA_MANAGER are resolved
                // after both steps because they copy the ALFA_REFSTR values those steps set.
                UpdateWithPersonReference(ms, aUserClass, aClassExternalUser, scimUpgrade.UserNameMigration);
                UpdateWithNewPersonInstId(ms, aUserClass, aClassLoginDetail, aClassExternalUser);
                UpdateReferenceFieldsIfEnabledInConfig(ms, aUserClass, aClassExternalUser, scimUpgrade.ScimMappingUser);

                sw.Stop();
                completeTime += sw.Elapsed;
                LogHelper.WriteInfo(LogSubjects.REST,
                    $"REST call Time required for temp import of data {sw.Elapsed}");
                sw.Restart();

                // Persons are created before login details. Both steps build references from the
                // same DETAIL_ID, so a new person's LOGINDETAIL value equals the REFSTR of the
                // detail row created next.
                CreateNewUsersInPersonTable(ms, aUserClass, aClassLoginDetail, aClassExternalUser, scimUpgrade.ScimMappingUser, scimUpgrade.UserNameMigration);
                CreateNewUserDetailsTable(ms, aUserClass, aClassLoginDetail, aClassExternalUser);

                sw.Stop();
                completeTime += sw.Elapsed;
                LogHelper.WriteInfo(LogSubjects.REST,
                    $"REST call Time required for updating of person data {sw.Elapsed}");
                sw.Restart();

                //update profile relations
                UpdateProfileReferencesFromGroups(ms);

                sw.Stop();
                completeTime += sw.Elapsed;
                LogHelper.WriteInfo(LogSubjects.REST,
                    $"REST call Time required for updating of profiles based on group data {sw.Elapsed}");
                sw.Restart();
            }
            catch (Exception ex)
            {
                // An exception in any phase skips the remaining phases. Statements from earlier
                // phases are not undone by this method.
                LogHelper.WriteError(LogSubjects.REST, "REST call Exception: " + ex.Message);
                sw.Stop();
                completeTime += sw.Elapsed;
                LogHelper.WriteError(LogSubjects.REST, $"REST call Time required until failure {completeTime}");
                return ResponseErrorResult(ex);
            }
            finally
            {
                ms?.Clear();
            }

            sw.Stop();
            completeTime += sw.Elapsed;
            LogHelper.WriteInfo(LogSubjects.REST, $"REST call Time required until success {completeTime}");
            return ResponseOkResult("OK");
        }


        /// <summary>
        /// Brings PROFILES relations (FROMREF person, TOREF profile) into line with the
        /// ALFA_EXTERNAL_USERGROUP rows whose UPDATE_ALLOWED is 1. Relations to profiles without
        /// such rows are left alone, and nothing happens at all if the class is missing.
        /// </summary>
        private void UpdateProfileReferencesFromGroups(RestModelSource ms)
        {
            var aGroupClass = ms.FindClassByName("ALFA_EXTERNAL_USERGROUP");
            if (aGroupClass != null)
            {
                // The batch has three steps. First, profiles with an enabled 'Empty' row lose all
                // their PROFILES relations. Second, each enabled row with a resolved person gets
                // its relation if it is missing. Third, for profiles that have enabled member
                // rows, relations without a matching group row are deleted. For example, if
                // profile P has rows for u1 and u2 while RELATIONS holds u1 and u3, u2 is inserted
                // and u3 removed.
                string profileRelationsQuery = @"
delete from [RELATIONS] where PROPERTY = 'PROFILES' AND TOREF in 
	(select distinct ALFA_PROFILE_REFSTR from " + aGroupClass.DBTableName + @" where USER_ID = 'Empty' and UPDATE_ALLOWED = 1);

INSERT INTO RELATIONS ([FROMREF],[PROPERTY],[TOREF],[INTEGRITYP]) 
SELECT i.ALFA_PERSON_REFSTR, 'PROFILES', i.ALFA_PROFILE_REFSTR, 0 
FROM (SELECT g.ALFA_PERSON_REFSTR, g.ALFA_PROFILE_REFSTR
	FROM " + aGroupClass.DBTableName + @" g
	WHERE NOT EXISTS (
		SELECT 1
		FROM RELATIONS r
		WHERE g.ALFA_PERSON_REFSTR = r.FROMREF and g.ALFA_PROFILE_REFSTR = r.TOREF
			AND g.ALFA_PERSON_REFSTR is not null AND g.UPDATE_ALLOWED = 1 
	) AND g.ALFA_PERSON_REFSTR is not null AND g.UPDATE_ALLOWED = 1) i;

delete from RELATIONS 
		where exists 
		(select d.FROMREF, d.TOREF from (SELECT g.ALFA_PERSON_REFSTR, g.ALFA_PROFILE_REFSTR, r.FROMREF, r.TOREF
			FROM RELATIONS r
			full outer JOIN " + aGroupClass.DBTableName + @" g  
			ON (r.FROMREF = g.ALFA_PERSON_REFSTR and r.TOREF = g.ALFA_PROFILE_REFSTR) 
			where r.TOREF  in (select distinct ALFA_PROFILE_REFSTR from " + aGroupClass.DBTableName + @" where UPDATE_ALLOWED = 1 and USER_ID <> 'Empty')
				and g.ALFA_PERSON_REFSTR is null and g.ALFA_PROFILE_REFSTR is null) d
			where RELATIONS.FROMREF = d.FROMREF and d.TOREF = RELATIONS.TOREF and RELATIONS.PROPERTY = 'PROFILES'); 

";
                LogHelper.WriteDebug(LogSubjects.REST, "REST call SQL " + profileRelationsQuery);
                var profileRelationsCmd = ms.DB.CreateCommandObject(profileRelationsQuery);
                // Exceptions from this batch are not caught here and reach the catch in
                // UpdateBriritor.
                profileRelationsCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Executes the insertion of the given row data into RestModelSource Object.
        /// </summary>
        /// <param name="bRes"></param>
        /// <param name="externalGroup"></param>
        /// <param name="importUserCount"></param>
        /// <param name="aPortion"></param>
        /// <param name="actualUserPosition"></param>
        /// <param name="anId"></param>
        /// <param name="dbWriter"></param>
        /// <param name="scimGroup"></param>
        private void FillGroupRow(ref bool bRes, AlfaClass externalGroup, int importUserCount, ref int aPortion, int actualUserPosition, ref int anId, AlfaDbWriter dbWriter, ScimGroupRecord scimGroup)
        {
            // Any exception, including the wrapped one thrown after a failed flush, is caught by
            // this method's outer catch and logged. The caller's loop therefore continues, with
            // bRes left false.
            try
            {
                dbWriter.AddRecord();
                int fieldIndex = dbWriter.GetFieldIndex("INSTGUID");
                dbWriter.PutStringField(fieldIndex, AlfaGuid.New());

                // The post-increment gives this row the current counter value. With anId 500 the
                // row gets instance id 500 and REFSTR "{class id}-500-0", and the caller's counter
                // moves on to 501.
                var anVal = anId++;
                string refstr = string.Format("{0}-{1}-0", externalGroup.Id, anVal);

                fieldIndex = dbWriter.GetFieldIndex("REFSTR");
                dbWriter.PutStringField(fieldIndex, refstr);
                fieldIndex = dbWriter.GetFieldIndex("ALFA_INSTID");
                dbWriter.PutIntField(fieldIndex, anVal);

                fieldIndex = dbWriter.GetFieldIndex("EXTERNAL_ID");
                dbWriter.PutStringField(fieldIndex, scimGroup.GroupId);

                fieldIndex = dbWriter.GetFieldIndex("PROFILE_NAME");
                dbWriter.PutStringField(fieldIndex, scimGroup.ProfileName);

                fieldIndex = dbWriter.GetFieldIndex("GROUP_NAME");
                dbWriter.PutStringField(fieldIndex, scimGroup.GroupName);

                fieldIndex = dbWriter.GetFieldIndex("USER_ID");
                dbWriter.PutStringField(fieldIndex, scimGroup.UserId);

                aPortion++;
                // Flushes when a full chunk of BulkUpdateChunkSize rows is pending, or when this
                // is the last record because the position matches the total.
                if (aPortion == BulkUpdateChunkSize || actualUserPosition == importUserCount)
                {
                    aPortion = 0;
                    try
                    {
                        dbWriter.ApplyBulk();
                        bRes = true;
                    }
                    catch (Exception ex)
                    {
                        bRes = false;
                        throw new Exception(
                            "Unable to insert data in to ALFA_EXTERNAL_USERGROUP table." + Environment.NewLine +
                            "Message: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.REST,
                    "REST call Exception: unable to update Group " + scimGroup.GroupName + " " + ex.Message + "." +
                    Environment.NewLine + "Abort execution.");
            }
        }

        /// <summary>
        /// Adds one staging row for UpdateGroup without any instance id. ALFA_CLASS_ID lets the SQL
        /// batch build REF_BASE, and the fresh INSTGUID gives each member row a unique key even
        /// though EXTERNAL_ID repeats within a group. Errors, including a failed flush, are caught
        /// and logged here, so the caller continues with bRes set to false.
        /// </summary>
        private void FillTempGroupRow(ref bool bRes, int importUserCount, ref int aPortion, int actualUserPosition, AlfaDbWriter dbWriter, ScimGroupRecord scimGroup, int classId)
        {
            try
            {
                dbWriter.AddRecord();
                int fieldIndex = dbWriter.GetFieldIndex("INSTGUID");
                dbWriter.PutStringField(fieldIndex, AlfaGuid.New());

                fieldIndex = dbWriter.GetFieldIndex("ALFA_CLASS_ID");
                dbWriter.PutIntField(fieldIndex, classId);

                fieldIndex = dbWriter.GetFieldIndex("EXTERNAL_ID");
                dbWriter.PutStringField(fieldIndex, scimGroup.GroupId);

                fieldIndex = dbWriter.GetFieldIndex("PROFILE_NAME");
                dbWriter.PutStringField(fieldIndex, scimGroup.ProfileName);

                fieldIndex = dbWriter.GetFieldIndex("GROUP_NAME");
                dbWriter.PutStringField(fieldIndex, scimGroup.GroupName);

                fieldIndex = dbWriter.GetFieldIndex("USER_ID");
                dbWriter.PutStringField(fieldIndex, scimGroup.UserId);

                fieldIndex = dbWriter.GetFieldIndex("ENABLED");
                dbWriter.PutBoolField(fieldIndex, scimGroup.Enabled);

                aPortion++;
                // Uses the same flush rule as FillUserRow: every BulkUpdateChunkSize rows and once
                // at the final record, whose position equals importUserCount.
                if (aPortion == BulkUpdateChunkSize || actualUserPosition == importUserCount)
                {
                    aPortion = 0;
                    try
                    {
                        dbWriter.ApplyBulk();
                        bRes = true;
                    }
                    catch (Exception ex)
                    {
                        bRes = false;
                        throw new Exception(
                            "Unable to insert data in to ALFA_EXTERNAL_USERGROUP table." + Environment.NewLine +
                            "Message: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.REST,
                    "REST call Exception: unable to update Group " + scimGroup.GroupName + " " + ex.Message + "." +
                    Environment.NewLine + "Abort execution.");
            }
        }

        /// <summary>
        /// Executes the insertion of the given row data into RestModelSource Object.
        /// </summary>
        /// <param name="bRes"></param>
        /// <param name="importUserCount"></param>
        /// <param name="aPortion"></param>
        /// <param name="actualUserPosition"></param>
        /// <param name="dbWriter"></param>
        /// <param name="scimUser"></param>
        private void FillUserRow(ref bool bRes, int importUserCount, ref int aPortion, int actualUserPosition, AlfaDbWriter dbWriter, ScimUser scimUser)
        {
            try
            {
                // Identity, name, ACTIVE and EMAIL fields are written for every user. The optional
                // string fields below are set only when they are non-null, so a missing attribute
                // leaves that column unset for the record.
                dbWriter.AddRecord();
                int fieldIndex = dbWriter.GetFieldIndex("EXTERNALID");
                dbWriter.PutStringField(fieldIndex, scimUser.Identifier);

                fieldIndex = dbWriter.GetFieldIndex("USERNAME");
                dbWriter.PutStringField(fieldIndex, scimUser.UserName);

                fieldIndex = dbWriter.GetFieldIndex("DISPLAYNAME");
                dbWriter.PutStringField(fieldIndex, scimUser.DisplayName);

                fieldIndex = dbWriter.GetFieldIndex("FAMILYNAME");
                dbWriter.PutStringField(fieldIndex, scimUser.FamilyName);

                fieldIndex = dbWriter.GetFieldIndex("GIVENNAME");
                dbWriter.PutStringField(fieldIndex, scimUser.GivenName);

                fieldIndex = dbWriter.GetFieldIndex("ACTIVE");
                dbWriter.PutBoolField(fieldIndex, scimUser.Active);

                fieldIndex = dbWriter.GetFieldIndex("EMAIL");
                dbWriter.PutStringField(fieldIndex, scimUser.Email);

                if (scimUser.UserType != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("USERTYPE");
                    dbWriter.PutStringField(fieldIndex, scimUser.UserType);
                }

                if (scimUser.Title != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("TITLE");
                    dbWriter.PutStringField(fieldIndex, scimUser.Title);
                }

                if (scimUser.Manager != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("MANAGER");
                    dbWriter.PutStringField(fieldIndex, scimUser.Manager);
                }

                if (scimUser.ManagerDisplayName != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("MANAGERDISPLAYNAME");
                    dbWriter.PutStringField(fieldIndex, scimUser.ManagerDisplayName);
                }

                if (scimUser.CostCenter != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("COSTCENTER");
                    dbWriter.PutStringField(fieldIndex, scimUser.CostCenter);
                }

                if (scimUser.Department != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("DEPARTMENT");
                    dbWriter.PutStringField(fieldIndex, scimUser.Department);
                }

                if (scimUser.Division != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("DIVISION");
                    dbWriter.PutStringField(fieldIndex, scimUser.Division);
                }

                if (scimUser.EmployeeNumber != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("EMPLOYEENUMBER");
                    dbWriter.PutStringField(fieldIndex, scimUser.EmployeeNumber);
                }

                if (scimUser.Organization != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("ORGANIZATION");
                    dbWriter.PutStringField(fieldIndex, scimUser.Organization);
                }

                if (scimUser.AddressCountry != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("ADDRESSCOUNTRY");
                    dbWriter.PutStringField(fieldIndex, scimUser.AddressCountry);
                }

                if (scimUser.AddressPostalCode != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("ADDRESSPOSTALCODE");
                    dbWriter.PutStringField(fieldIndex, scimUser.AddressPostalCode);
                }

                if (scimUser.AddressLocality != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("ADDRESSLOCALITY");
                    dbWriter.PutStringField(fieldIndex, scimUser.AddressLocality);
                }

                if (scimUser.AddressRegion != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("ADDRESSREGION");
                    dbWriter.PutStringField(fieldIndex, scimUser.AddressRegion);
                }

                if (scimUser.AddressStreet != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("ADDRESSSTREET");
                    dbWriter.PutStringField(fieldIndex, scimUser.AddressStreet);
                }

                if (scimUser.AddressFormatted != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("ADDRESSFORMATTED");
                    dbWriter.PutStringField(fieldIndex, scimUser.AddressFormatted);
                }

                if (scimUser.PhoneNumber != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("PHONENUMBER");
                    dbWriter.PutStringField(fieldIndex, scimUser.PhoneNumber);
                }

                if (scimUser.MobileNumber != null)
                {
                    fieldIndex = dbWriter.GetFieldIndex("MOBILENUMBER");
                    dbWriter.PutStringField(fieldIndex, scimUser.MobileNumber);
                }

                // LastUpdate is a DateTime value, so it is always written, even when the client
                // sent no timestamp.
                DateTime aDateTime = scimUser.LastUpdate;
                fieldIndex = dbWriter.GetFieldIndex("LAST_UPDATE_UTC");
                dbWriter.PutDateTimeField(fieldIndex, aDateTime);

                aPortion++;
                // A chunk is flushed after BulkUpdateChunkSize rows or at the last user. A failure
                // is rethrown with the table name and then caught by this method's own outer
                // catch.
                if (aPortion == BulkUpdateChunkSize || actualUserPosition == importUserCount)
                {
                    aPortion = 0;
                    try
                    {
                        dbWriter.ApplyBulk();
                        bRes = true;
                    }
                    catch (Exception ex)
                    {
                        bRes = false;
                        throw new Exception("Unable to insert data in to ALFA_EXTERNAL_USER table." + Environment.NewLine +
                                            "Message: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged with the user name. The caller's loop continues with the
                // next user, and bRes stays false if a flush failed.
                LogHelper.WriteError(LogSubjects.REST, "REST call Exception: unable to find user " + scimUser.UserName + " " + ex.Message +
                                                  Environment.NewLine + "Abort execution.");
            }
        }

        /// <summary>
        /// Links external users to existing persons in three passes of decreasing strictness. Each
        /// person REFSTR assigned in the first two passes is recorded in #SCIM_USED_ALFAREFSTRS, so
        /// later passes skip persons that are already claimed.
        /// </summary>
        private void UpdateWithPersonReference(RestModelSource ms, AlfaClass classPerson, AlfaClass classExternalUser, UserNameMigration usernameMigrationConfig)
        {
            // Pass 1 links users whose USERNAME and EMAIL both equal those of a person.
            string sqlStr = $@"update u
				set u.ALFA_REFSTR = p.REFSTR
				from {classPerson.DBTableName} p, {classExternalUser.DBTableName} u 
				where p.USER_NAME = u.USERNAME and p.EMAIL = u.EMAIL";
            LogHelper.WriteDebug(LogSubjects.REST, "REST call SQL " + sqlStr);
            IDbCommand cmd = ms.DB.CreateCommandObject(sqlStr);
            cmd.ExecuteNonQuery();

            // Records the exact matches so passes 2 and 3 cannot hand those persons to a different
            // external user.
            string sqlStrStoreRefs = $@"
      INSERT INTO {refstrsTableName} (EXTERNALID, ALFA_REFSTR)
	         select u.EXTERNALID, u.ALFA_REFSTR from {classPerson.DBTableName} p, {classExternalUser.DBTableName} u 
             where p.USER_NAME = u.USERNAME and p.EMAIL = u.EMAIL";
            LogHelper.WriteDebug(LogSubjects.REST,
                "REST call SQL " + sqlStrStoreRefs);
            IDbCommand cmdStoreRefs = ms.DB.CreateCommandObject(sqlStrStoreRefs);
            cmdStoreRefs.ExecuteNonQuery();

            // Pass 2 links users whose user name matches a person that has a different email,
            // provided that person was not claimed in pass 1. A person exactly matched by another
            // external user is never reassigned here.
            string sqlStrAgain = $@"update u 
                set u.ALFA_REFSTR = p.REFSTR
				from {classExternalUser.DBTableName} u, {classPerson.DBTableName} p
                where u.USERNAME = p.USER_NAME and u.EMAIL <> p.EMAIL and
                 (p.REFSTR not in (select  ALFA_REFSTR from {refstrsTableName}))";
            LogHelper.WriteDebug(LogSubjects.REST, "REST call SQL " + sqlStrAgain);
            IDbCommand cmdAgain = ms.DB.CreateCommandObject(sqlStrAgain);
            cmdAgain.ExecuteNonQuery();

            // Errors in pass 2's recording and in pass 3 are logged and swallowed. Errors in the
            // first three statements propagate to UpdateBriritor and end the request.
            try
            {
                string sqlStrStorInsertRefs = $@"
      INSERT INTO {refstrsTableName} (EXTERNALID, ALFA_REFSTR)
	         select u.EXTERNALID, u.ALFA_REFSTR from {classPerson.DBTableName} p, {classExternalUser.DBTableName} u 
             where p.USER_NAME = u.USERNAME and p.EMAIL <> u.EMAIL
	          and (p.REFSTR not in (select ALFA_REFSTR from {refstrsTableName}))";
                LogHelper.WriteDebug(LogSubjects.REST,
                    "REST call SQL " + sqlStrStorInsertRefs);
                IDbCommand cmdStorInsertRefs = ms.DB.CreateCommandObject(sqlStrStorInsertRefs);
                cmdStorInsertRefs.ExecuteNonQuery();

                // Pass 3 links users that are still unlinked to a person with the same email but a
                // different user name. The person must not be an exact match of any external user
                // and must not already be claimed.
                string sqlStrAgainEm = $@"update e 
       set e.ALFA_REFSTR = p.REFSTR 
       from {classExternalUser.DBTableName} e, {classPerson.DBTableName} p
        where e.EMAIL = p.EMAIL and e.USERNAME <> p.USER_NAME and e.ALFA_REFSTR is null and 
       (p.REFSTR not in (select p.REFSTR from {classExternalUser.DBTableName} e, {classPerson.DBTableName} p 
        where e.USERNAME = p.USER_NAME and e.EMAIL = p.EMAIL)
	    and p.refstr in (select p.REFSTR from PERSON p where p.REFSTR not in (select ALFA_REFSTR from {refstrsTableName})))
";
                LogHelper.WriteDebug(LogSubjects.REST,
                    "REST call SQL " + sqlStrAgainEm);
                IDbCommand cmdAgainEm = ms.DB.CreateCommandObject(sqlStrAgainEm);
                cmdAgainEm.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.REST, "REST call Exception: " + ex.Message);
            }

        }

        /// <summary>
        /// For each enabled Reference mapping, turns a value held in an external user column into
        /// the person REFSTR of the external user it names. If the mapping "manager" compares
        /// against "userName", a row with MANAGER 'm1' gets ALFA_MANAGER set to the ALFA_REFSTR of
        /// the user whose USERNAME is 'm1'. Mappings of other types are ignored.
        /// </summary>
        private void UpdateReferenceFieldsIfEnabledInConfig(RestModelSource ms, AlfaClass classPerson, AlfaClass classExternalUser, ScimMappingUser mappingUser)
        {
            foreach (KeyValuePair<string, PropertyConfig> mapping in mappingUser.Mapping)
            {
                if (mapping.Value.Enabled)
                {
                    var config = mapping.Value;
                    var type = config.Type;
                    switch (type)
                    {
                        case PropertyType.Reference:
                            string graphPropertyName = mapping.Key;
                            // Mapping keys and CompareTo values are upper-cased before the lookup.
                            // The resolved column names are placed directly into the SQL text
                            // below.
                            string graphColumnName = GetColumnDbNameFromClassByNameOrTechName(classExternalUser, graphPropertyName.ToUpperInvariant() );
                            string graphReferenceKey = GetColumnDbNameFromClassByNameOrTechName(classExternalUser, config.CompareTo.ToUpperInvariant() );
                            // The temp table is dropped first because the loop creates it once per
                            // Reference mapping. It collects distinct non-empty values and
                            // resolves each one to the ALFA_REFSTR of the matching user. The
                            // result is written to ALFA_{column}, so that column must exist. A
                            // value with no matching user writes NULL.
                            string updateReferenceIdColumns = 
$@"IF OBJECT_ID(N'tempdb..#TempManagerTable') IS NOT NULL
begin
   drop table #TempManagerTable
end;

CREATE TABLE #TempManagerTable ({graphColumnName} nvarchar(65), ALFA_REFSTR varchar(20) null );
insert into #TempManagerTable select distinct {graphColumnName}, null from {classExternalUser.DBTableName} where (not IsNull({graphColumnName}, '') = ''); 

update #TempManagerTable
	set ALFA_REFSTR=u.ALFA_REFSTR from #TempManagerTable t,{classExternalUser.DBTableName} u 
	where t.{graphColumnName} = u.{graphReferenceKey};

update u set u.ALFA_{graphColumnName} = t.ALFA_REFSTR from {classExternalUser.DBTableName} u, #TempManagerTable t
		where u.{graphColumnName} = t.{graphColumnName} AND u.{graphColumnName} not like '{classPerson.Id}-';";

                            LogHelper.WriteInfo(LogSubjects.REST,
                            "REST call SQL " + updateReferenceIdColumns);
                            IDbCommand cmdStorInsertRefs3 = ms.DB.CreateCommandObject(updateReferenceIdColumns);
                            cmdStorInsertRefs3.ExecuteNonQuery();

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates persons for newly numbered external users and refreshes persons already linked,
        /// using one MERGE whose column lists are extended by the enabled mappings.
        /// </summary>
        private static void CreateNewUsersInPersonTable(RestModelSource ms, AlfaClass classPerson, AlfaClass classLoginDetail, AlfaClass classExternalUser, ScimMappingUser mappingUser, UserNameMigration usernameMigrationConfig)
        {
            string extendedName = string.Empty;
            string extendedNameInsert = string.Empty;
            string extendedNameSelect = string.Empty;

            foreach (KeyValuePair<string, PropertyConfig> mapping in mappingUser.Mapping)
            {
                if (mapping.Value.Enabled)
                {
                    var config = mapping.Value;
                    var graphPropertyName = mapping.Key;
                    var value = config.BriritorColumn;

                    var graphColumnName = GetColumnDbNameFromClassByNameOrTechName(classExternalUser, graphPropertyName.ToUpperInvariant() );
                    var briritorColumnName = GetColumnDbNameFromClassByNameOrTechName(classPerson, value);

                    // Each fragment starts with a comma because it is appended after a fixed
                    // column list. For example, a mapping from TITLE to a person column JOB adds
                    // ",TARGET.JOB = SOURCE.TITLE" to the update list, ",JOB" to the insert
                    // columns and ",SOURCE.TITLE" to the values.
                    if (!string.IsNullOrWhiteSpace(briritorColumnName) && !string.IsNullOrEmpty(briritorColumnName)
                        && !string.IsNullOrWhiteSpace(graphColumnName) && !string.IsNullOrEmpty(graphColumnName))
                    {
                        // A person column named manager is filled from the resolved reference
                        // column. The update uses SOURCE.ALFA_MANAGER, while the insert uses
                        // SOURCE.ALFA_{graph column}.
                        if (string.Compare(briritorColumnName.ToLowerInvariant(), "manager", StringComparison.Ordinal) == 0)
                        {
                            extendedName = extendedName + $",TARGET.{briritorColumnName} = SOURCE.ALFA_MANAGER" + Environment.NewLine;
                            extendedNameInsert = extendedNameInsert + $"," + briritorColumnName + Environment.NewLine;
                            extendedNameSelect = extendedNameSelect + $",SOURCE.ALFA_{graphColumnName}" + Environment.NewLine;
                        }
                        else
                        {
                            extendedName = extendedName + $",TARGET.{briritorColumnName} = SOURCE.{graphColumnName}" + Environment.NewLine;
                            extendedNameInsert = extendedNameInsert + $"," + briritorColumnName + Environment.NewLine;
                            extendedNameSelect = extendedNameSelect + $",SOURCE.{graphColumnName}" + Environment.NewLine;
                        }
                    }
                    else
                    {
                        // A mapping whose person column or external user column cannot be resolved
                        // is left out of the MERGE and only logged.
                        LogHelper.WriteError(LogSubjects.REST,
                            "Mapping for SCIM is ignored for property " + value);
                    }
                }
            }

            // update existing userIds from person table
            string updateExistingUserSql = $"update {classExternalUser.DBTableName} set PERSON_ID = (select ALFA_INSTID from {classPerson.DBTableName} where REFSTR = ALFA_REFSTR) where PERSON_ID is null";

            LogHelper.WriteDebug(LogSubjects.REST,
                "REST call SQL " + updateExistingUserSql);

            // Fills PERSON_ID for users linked to an existing person by copying that person's
            // ALFA_INSTID. Users given new ids already have PERSON_ID from
            // UpdateWithNewPersonInstId. A row whose REFSTR matches no person gets NULL again.
            var updateExternalUserCmd = ms.DB.CreateCommandObject(updateExistingUserSql);
            var affectedLines = updateExternalUserCmd.ExecuteNonQuery();

            LogHelper.WriteInfo(LogSubjects.REST, $"REST call affected {affectedLines} lines in person table");

            // merge new lines person based on the part where there is no alfa_refstr

            string sqlNewPerson = string.Format(
                @"MERGE INTO {0} /* WITH (UpdLock, HoldLock) */ AS TARGET    
					USING {1} AS SOURCE   
					ON TARGET.REFSTR = SOURCE.ALFA_REFSTR AND SOURCE.ALFA_REFSTR IS NOT NULL
					-- When rows are matched, update the rows if there is any change  
					-- but only if something needs to be updated!!!  
					WHEN MATCHED 
                    THEN   
					   UPDATE SET TARGET.EMAIL = SOURCE.EMAIL,
							TARGET.FIRSTNAME = SOURCE.GIVENNAME,
							TARGET.NAME = SOURCE.FAMILYNAME,
							TARGET.USER_NAME = SOURCE.USERNAME,
							TARGET.DELETIONREQUESTED = case when SOURCE.ACTIVE=1 then 0 else 1 end
							{2}
					--When no rows are matched, insert the incoming rows from source  
					--table to target table  
					WHEN NOT MATCHED BY TARGET AND SOURCE.ALFA_REFSTR IS NOT NULL AND SOURCE.PERSON_ID IS NOT NULL THEN   
						INSERT 
						(
						REFSTR,
						INSTGUID,
						FIRSTNAME,
						NAME,
						EMAIL,
						USER_NAME,
						A_TYPE,
						DELETIONREQUESTED,
						MANDATE_MASTER,
						EXPANDACCESS,
						BATCHACCESS,
						DIAGRAMDESIGNERACCESS,
						APIACCESS,
						LOGINDETAIL, 
						APITOKENDURATION,
						IS_BRIRITOR,
						EXCLUDEDFROMANONYMIZATION,
						STEREOTYPE,
						SUPERUSER,
						-- ID,
						RECORDBESTNAVFLOW,
						MANDATEMASK,
						ALFA_INSTID
						{3}
						) 
						VALUES (
						SOURCE.ALFA_REFSTR, 
						(select replace(newid(), '-', '')), 
						SOURCE.GIVENNAME,
						SOURCE.FAMILYNAME,
						SOURCE.EMAIL,
						SOURCE.USERNAME,
						2,
						case when SOURCE.ACTIVE=1 then 0 else 1 end,
						0,
						0,
						0,
						0,
						0,
						(CONCAT ( '{4}-', SOURCE.DETAIL_ID, '-0' )),
						20,
						0,
						0,
						'User',
						0,
						-- (CONCAT ( 'PERS-', SOURCE.PERSON_ID )),
						0,
						1,
						SOURCE.PERSON_ID
						{5}
						);", classPerson.DBTableName, classExternalUser.DBTableName, extendedName, extendedNameInsert,
                classLoginDetail.Id, extendedNameSelect);

            // The MERGE joins on ALFA_REFSTR. Matched persons get email, names and user name
            // overwritten, and DELETIONREQUESTED is set to 0 when ACTIVE is 1, otherwise 1,
            // including when ACTIVE is NULL. Unmatched rows with ALFA_REFSTR and PERSON_ID are
            // inserted with fixed defaults, ALFA_INSTID taken from PERSON_ID, and LOGINDETAIL
            // "{detail class}-{DETAIL_ID}-0". Rows without ALFA_REFSTR are neither updated nor
            // inserted.
            LogHelper.WriteDebug(LogSubjects.REST,
                "REST call SQL " + sqlNewPerson);

            var newPersonCmd = ms.DB.CreateCommandObject(sqlNewPerson);
            // The affected count covers both updated and inserted person rows.
            var newPersonAffected = newPersonCmd.ExecuteNonQuery();

            LogHelper.WriteInfo(LogSubjects.REST, $"REST call affected {newPersonAffected} lines in person table");
        }

        /// <summary>
        /// Resolves a property to its TechName, first by name and then by tech name. Lookup
        /// exceptions, including one raised when a lookup yields no property, are logged at debug
        /// level and swallowed. The method returns an empty string when both lookups fail, and
        /// callers check for that.
        /// </summary>
        private static string GetColumnDbNameFromClassByNameOrTechName(AlfaClass alfaClass, string searchPropertyName)
        {
            var graphColumnName = string.Empty;
            try
            {
                var graphProp = alfaClass.GetProperty(searchPropertyName);
                graphColumnName = graphProp.TechName;
            }
            catch (Exception )
            {
                LogHelper.WriteDebug(LogSubjects.REST,
                    "Search for Property " + searchPropertyName + " for class " + alfaClass.Name +
                    " by name failed.");
            }

            //if nothing found try to resolve by tech name
            if (string.IsNullOrEmpty(graphColumnName) || string.IsNullOrWhiteSpace(graphColumnName))
            {
                // Runs only when the name lookup gave nothing usable. It accepts a value that is
                // already a column name, such as a configured BriritorColumn.
                try
                {
                    var graphProp = alfaClass.GetPropertyByTechName(searchPropertyName);
                    graphColumnName = graphProp.TechName;
                }
                catch (Exception )
                {
                    LogHelper.WriteDebug(LogSubjects.REST,
                        "Search for Property " + searchPropertyName + " for class " + alfaClass.Name +
                        " by tech-name failed.");
                }
            }

            return graphColumnName;
        }

        private static void UpdateWithNewPersonInstId(RestModelSource ms, AlfaClass classPerson,
            AlfaClass classLoginDetail, AlfaClass classExternalUser)
        {
            // Counts the users still without a person link. The same count sizes both
            // reservations, so each such user gets one person id and one login detail id.
            int aCount = (int)ms.DB.ExecuteScalar("select count (*) from " + classExternalUser.DBTableName + " where ALFA_REFSTR is NULL");
            // ReserveInstanceId's return value is used as the first id here, with post-increment.
            // With a count of 2, personStart 300 and detailStart 75, the users get (300, 75) and
            // (301, 76).
            int personStart = ms.DB.ModelSource.ReserveInstanceId(classPerson, aCount);
            int detailStart = ms.DB.ModelSource.ReserveInstanceId(classLoginDetail, aCount);

            Dictionary<int, UserIds> userPersonIdentification = new Dictionary<int, UserIds>();
            // read the external users which have no alfa_refstr yet
            string updateExternalUserStr =
                "select ALFA_INSTID from " + classExternalUser.DBTableName + " where ALFA_REFSTR is NULL";

            // All rows are read into the dictionary before any update runs. The reader is disposed
            // at the end of the using block, so the update loop below works only from the buffered
            // ids.
            using (IDbCommand updateExternalUserCmd = ms.DB.CreateCommandObject(updateExternalUserStr))
            using (var reader = ms.DB.ExecuteReader(updateExternalUserCmd))
                while (reader.Read())
                {
                    try
                    {
                        // The counters advance before the row's ALFA_INSTID is read. A row that
                        // fails to read, or whose ALFA_INSTID is a duplicate key, still uses up
                        // one person id and one detail id.
                        var newIdSet = new UserIds()
                        {
                            PersonId = personStart++,
                            DetailId = detailStart++
                        };
                        var oldInstId = reader.GetInt32(0);
                        // Keys are the external users' ALFA_INSTID values. A repeated value makes
                        // Add throw, and the catch logs it and skips that row.
                        userPersonIdentification.Add(oldInstId, newIdSet);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                    }
                }
            // assign the new person references, ids and initial passwords
            string updateStringPerson =
                $"update {classExternalUser.DBTableName} set ALFA_REFSTR = @alfaRefStr, PERSON_ID = @newPersonId, DETAIL_ID = @newDetailId, WORD = @pwd, WORD_ID = @salt where ALFA_INSTID = @InstId";
            // Writes the new person REFSTR, person id, detail id and the generated password and
            // salt into the external user row, which CreateNewUsersInPersonTable and
            // CreateNewUserDetailsTable then read.
            var updateExternalUserCmd2 = ms.DB.CreateCommandObject(updateStringPerson);

            var userList = userPersonIdentification.ToArray();

            // The parameters are created once and only their values change per user, so the same
            // command object runs once for each new user.
            IDbDataParameter parRefStr = updateExternalUserCmd2.CreateParameter();
            parRefStr.DbType = DbType.String;
            parRefStr.ParameterName = "@alfaRefStr";
            IDbDataParameter parPersonId = updateExternalUserCmd2.CreateParameter();
            parPersonId.DbType = DbType.Int32;
            parPersonId.ParameterName = "@newPersonId";
            IDbDataParameter parDetailId = updateExternalUserCmd2.CreateParameter();
            parDetailId.DbType = DbType.Int32;
            parDetailId.ParameterName = "@newDetailId";
            IDbDataParameter parInstId = updateExternalUserCmd2.CreateParameter();
            parInstId.DbType = DbType.Int32;
            parInstId.ParameterName = "@InstId";
            IDbDataParameter parPwd = updateExternalUserCmd2.CreateParameter();
            parPwd.DbType = DbType.String;
            parPwd.ParameterName = "@pwd";
            IDbDataParameter parSalt = updateExternalUserCmd2.CreateParameter();
            parSalt.DbType = DbType.String;
            parSalt.ParameterName = "@salt";

            updateExternalUserCmd2.Parameters.Add(parRefStr);
            updateExternalUserCmd2.Parameters.Add(parPersonId);
            updateExternalUserCmd2.Parameters.Add(parDetailId);
            updateExternalUserCmd2.Parameters.Add(parInstId);
            updateExternalUserCmd2.Parameters.Add(parPwd);
            updateExternalUserCmd2.Parameters.Add(parSalt);

            for (int i = 0; i < userList.Length; i++)
            {
                // The new person REFSTR follows the "{class id}-{instance id}-0" pattern. With
                // person class 7 and id 300 it is "7-300-0".
                var newId = new AlfaReference($"{classPerson.Id}-{userList[i].Value.PersonId}-0");
                // The initial password and salt are generated for the new person's reference and
                // stored as WORD and WORD_ID, which become PASSWORD and PASSWORD_ID of the login
                // detail.
                AlfaUserManager.GenerateInitPasswordAndCheckEnforceCriteria(ms, newId,
                    out string pwd, out string salt);

                parRefStr.Value = newId.ToString();
                parPersonId.Value = userList[i].Value.PersonId;
                parInstId.Value = userList[i].Key;
                parDetailId.Value = userList[i].Value.DetailId;
                parPwd.Value = pwd;
                parSalt.Value = salt;

                // Each new user costs one UPDATE round trip, keyed on the user's ALFA_INSTID.
                updateExternalUserCmd2.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Creates a login detail row for each external user that has a person link and a
        /// DETAIL_ID. The row's REFSTR is built from DETAIL_ID exactly as the person's LOGINDETAIL
        /// value is. Users linked to an existing person have no DETAIL_ID, so they are skipped. The
        /// MERGE has no matched branch, so existing details are never changed.
        /// </summary>
        private static void CreateNewUserDetailsTable(RestModelSource ms, AlfaClass classPerson, AlfaClass classLoginDetail, AlfaClass classExternalUser)
        {
            //new users to be created
            string sqlNewUserDetail =string.Format(
                @"MERGE INTO {0} /* WITH (UpdLock, HoldLock) */ AS TARGET    
					USING {1} AS SOURCE   
					ON (TARGET.REFSTR = (CONCAT ( '{2}-', SOURCE.DETAIL_ID, '-0' )))   
					--When no rows are matched, insert the incoming rows from source  
					--table to target table  
					WHEN NOT MATCHED BY TARGET AND SOURCE.ALFA_REFSTR IS NOT NULL AND SOURCE.DETAIL_ID IS NOT NULL THEN   
						INSERT 
							(
								REFSTR, 
								INSTGUID, 
								A_USER, 
								PASSWORD, 
								PASSWORD_ID,  
								PASSWORDTIME, 
								CHANGEPASSWORD, 
								FAILEDLOGINCOUNT,
								LOGIN_SOURCE, 
								PWD_REGENERATION_COUNT,
								MANDATEMASK, 
								ALFA_INSTID
							) 
							VALUES (
								(CONCAT ( '{3}-', SOURCE.DETAIL_ID, '-0' )), 
								(select replace(newid(), '-', '')),
								SOURCE.ALFA_REFSTR,
								SOURCE.WORD,
								SOURCE.WORD_ID,
								0, 
								0, 
								0,
								'Developer',
								0, 
								1,
								SOURCE.DETAIL_ID
							);", classLoginDetail.DBTableName, classExternalUser.DBTableName, classLoginDetail.Id, classLoginDetail.Id);

            // New detail rows point A_USER at the person REFSTR, copy the stored password and
            // salt, and start with zero failed logins, no forced password change and LOGIN_SOURCE
            // 'Developer'.
            LogHelper.WriteDebug(LogSubjects.REST,
                "REST call SQL " + sqlNewUserDetail);

            var newPersonCmd = ms.DB.CreateCommandObject(sqlNewUserDetail);
            // Exceptions are not caught here and reach UpdateBriritor, which returns an error
            // result. The persons created just before this remain in the table.
            newPersonCmd.ExecuteNonQuery();
        }
    }
}
