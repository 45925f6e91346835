/*
 * Receives SCIM user and group lists over authorized POST actions and writes them into the
 * database through raw SQL run on one RestModelSource per request. updateuser and updategroup
 * first bulk-write the payload into session temp tables (names starting with #), then update,
 * number and MERGE those rows into the external user and external user group class tables.
 * updatebriritor reads those two class tables back: it matches external users to person rows,
 * reserves ids for unmatched ones, creates person and login detail rows, and rebuilds
 * person-to-profile relations. cleanimporttable empties the external user class table. Every
 * action creates its RestModelSource with CreateModelSource and clears it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using TalriVio.Code;
using System.Threading.Tasks;
using QuanoLix;
using AlfaCore;
using AlfaCore.Rest;
using CyriZa.Rest;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;
using SolnoLor.Code.SCIM;
using TalriVio.Models.Scim;
using System.Xml.Schema;

namespace TalriVio.Controllers
{
	[ApiController]
	[Route("api/scim/[action]")]
	[Authorize(AuthenticationSchemes = "Bearer")]
	public class ScimController : ApiControllerBase
	{
		private const string ProviderId = "AAD";
		/// <summary>
		/// Row count after which the Fill*Row helpers push the rows added so far with ApplyBulk;
		/// the last row of an import also flushes. For 12,000 users the flushes happen at rows
		/// 5000, 10000 and 12000, the last one holding 2000 rows.
		/// </summary>
		private const int BulkUpdateChunkSize = 5000;

		/// <summary>
		/// Names starting with # are SQL Server local temp tables, which exist only in the session
		/// that created them, so creating, filling and reading each of these tables has to go
		/// through the same rms.DB connection within one action.
		/// </summary>
		private readonly string _importTableName = "#SCIM_IMPORT";
		private readonly string _refstrsTableName = "#SCIM_USED_ALFAREFSTRS";
		private readonly string _importGroupTableName = "#SCIM_GROUP_IMPORT";

		public ScimController(
			ILogger<ScimController> logger,
			AlfaApiExecutor apiExecutor,
			IHttpContextAccessor httpContextAccessor) : base(logger, apiExecutor, httpContextAccessor)
		{
		}

		/// <summary>
		/// Deletes every row of the ALFA_EXTERNAL_USER class table itself rather than the
		/// #SCIM_IMPORT staging table. A failure of the delete is only logged and the action still
		/// returns OK; only errors raised before it, or a missing class, produce an error result.
		/// </summary>
		[HttpPost, ActionName("cleanimporttable")]
		public IActionResult CleanImportTable()
		{
			var sw = new Stopwatch();

			RestModelSource rms = null;
			var bRes = false;
			try
			{
				sw.Start();
				LogHelper.WriteDebug(LogSubjects.Database, "REST: update scim");

				var endpoints = RestEndPoints.API;

				rms = CreateModelSource(endpoints);
				rms.CheckRestMethodAccess(RestEndPointMethods.CreateObjects, AlfaError.REST_ERROR_METHOD_FORBIDDEN);
				var externalUserClass = rms.FindClassByName("ALFA_EXTERNAL_USER");
				if (externalUserClass == null)
				{
					LogHelper.WriteError(LogSubjects.Database, "REST call Exception: unable to find ALFA_EXTERNAL_USER Class");
					rms?.Clear();
					return ResponseErrorResult(new Exception("Unable to import external users, class not found"));
				}

				try
				{
					rms.DB.DeleteTableContent(externalUserClass.DBTableName);
					bRes = true;
				}
				catch (Exception ex)
				{
					bRes = false;
					LogHelper.WriteError(LogSubjects.Database, "REST call Exception: unable to clean ALFA_EXTERNAL_USER table: " + ex.Message);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Database, $"REST call Exception: {ex.Message}.");
				return ResponseErrorResult(ex);
			}
			finally
			{
				sw.Stop();
				LogHelper.WriteInfo(LogSubjects.Database, $"REST call Time required {sw.Elapsed}");
				var trans = rms?.DB?.Transaction;
				rms?.Clear();
			}

			return ResponseOkResult("OK");
		}

		/// <summary>
		/// Stages the posted users in #SCIM_IMPORT, copies their fields onto external user rows
		/// that already share an EXTERNALID, removes those from staging, numbers the remaining new
		/// rows with reserved instance ids and inserts them with a MERGE. An empty list returns OK
		/// without creating a model source. Each database step after the staging write has its own
		/// catch that only logs, so a failing update, numbering or MERGE still ends in OK; only
		/// errors outside those blocks, such as a failed CREATE TABLE, return an error result.
		/// </summary>
		[HttpPost, ActionName("updateuser")]
		public async Task<IActionResult> UpdateUser(ScimUpdateUsers scimUpdateUsers)
		{
			var sw = new Stopwatch();
			sw.Start();
			LogHelper.WriteDebug(LogSubjects.Database, "REST: update scim");

			if (scimUpdateUsers.Users.Count == 0)
			{
				LogHelper.WriteDebug(LogSubjects.Database, "REST: update scim, nothing to do user list is empty");
				sw.Stop();
				LogHelper.WriteError(LogSubjects.Database, $"REST call Time required, nothing to do {sw.Elapsed}");
				return ResponseOkResult("OK");
			}

			LogHelper.WriteDebug(LogSubjects.Database, "REST: update scim");
			Logger.LogTrace("Enter ScimUpdate");
			await RegisterZenviRexUser().ConfigureAwait(false);

			RestModelSource rms = null;
			var bRes = false;
			try
			{
				var endpoints = RestEndPoints.API;

				rms = CreateModelSource(endpoints);
				rms.CheckRestMethodAccess(RestEndPointMethods.CreateObjects, AlfaError.REST_ERROR_METHOD_FORBIDDEN);
				List<ScimUser> users = scimUpdateUsers.Users;
				var externalUserClass = rms.FindClassByName("ALFA_EXTERNAL_USER");
				if (externalUserClass == null)
				{
					LogHelper.WriteError(LogSubjects.Database, "REST call Exception: unable to find ALFA_EXTERNAL_USER Class");
					rms.Clear();
					return ResponseErrorResult(new Exception("Unable to import external users, class not found"));
				}

				// CREATE TABLE below fails if a table of this name already exists in the session,
				// so DeleteTable is called for the staging table name first.
				rms.DB.DeleteTable(_importTableName);

				var importUserCount = users.Count;
				var actualUserPosition = 0;
				var aPortion = 0;
				// ALFA_REFSTR, ALFA_MANAGER and ALFA_INSTID are not written by FillUserRow and
				// start as NULL; ALFA_INSTID is filled later by the numbering UPDATE, whose IS
				// NULL filter relies on it starting empty.
				var createScript =
				"CREATE TABLE " + _importTableName + " (\r\n" +
				"	EXTERNALID nvarchar(37) NULL,\r\n" +
				"	USERNAME nvarchar(65) NULL,\r\n" +
				"	DISPLAYNAME nvarchar(65) NULL,\r\n" +
				"	FAMILYNAME nvarchar(65) NULL,\r\n" +
				"	GIVENNAME nvarchar(65) NULL,\r\n" +
				"	ACTIVE bit NULL,\r\n" +
				"	EMAIL nvarchar(513) NULL,\r\n" +
				"	ALFA_REFSTR varchar(20) NULL,\r\n" +
				"	USERTYPE nvarchar(33) NULL,\r\n" +
				"	TITLE nvarchar(129) NULL,\r\n" +
				"	MANAGER nvarchar(65) NULL,\r\n" +
				"    MANAGERDISPLAYNAME nvarchar(513) NULL,\r\n" +
				"	COSTCENTER nvarchar(65) NULL,\r\n" +
				"	DEPARTMENT nvarchar(65) NULL,\r\n" +
				"	DIVISION nvarchar(65) NULL,\r\n" +
				"	EMPLOYEENUMBER nvarchar(25) NULL,\r\n" +
				"	ORGANIZATION nvarchar(65) NULL,\r\n" +
				"	ADDRESSCOUNTRY nvarchar(65) NULL,\r\n" +
				"	ADDRESSPOSTALCODE nvarchar(65) NULL,\r\n" +
				"	ADDRESSLOCALITY nvarchar(65) NULL,\r\n" +
				"	ADDRESSREGION nvarchar(65) NULL,\r\n" +
				"	ADDRESSSTREET nvarchar(65) NULL,\r\n" +
				"	ADDRESSFORMATTED nvarchar(129) NULL,\r\n" +
				"	PHONENUMBER nvarchar(65) NULL,\r\n" +
				"	EMPLOYEEHIREDATE datetime NULL,\r\n" +
				"	MOBILENUMBER nvarchar(65) NULL,\r\n" +
				"    ALFA_MANAGER varchar(20) NULL,\r\n" +
				"    LAST_UPDATE_UTC datetime NULL,\r\n" +
				"	ALFA_INSTID int null\r\n" +
				"	)";
				var createCommand = rms.DB.CreateCommandObject(createScript);
				rms.DB.ExecuteNonQuery(createCommand);
				// Rows added through FillUserRow reach the staging table when it calls ApplyBulk;
				// Close sits in finally so the writer is closed even if the loop throws.
				var dbWriter = rms.DB.CreateWriter(DbWriteOperation.Insert);
				dbWriter.Open(_importTableName);
				dbWriter.Init();
				try
				{
					// actualUserPosition runs from 1 to the user count so FillUserRow can tell
					// when it has the last user and must flush the final partial chunk; bRes and
					// aPortion go by ref because the result and the chunk counter carry over
					// between calls.
					foreach (var scimUser in users)
					{
						actualUserPosition++;
						FillUserRow(ref bRes, importUserCount, ref aPortion, actualUserPosition, dbWriter, scimUser);
					}
				}
				finally
				{
					//Close the DbWriter 
					dbWriter.Close();
				}

				// Joins on EXTERNALID, so every external user row whose EXTERNALID appears in
				// staging takes the staged values. LAST_UPDATE_UTC, MANAGERDISPLAYNAME and the
				// ALFA_* columns are not in the SET list, so existing rows keep their own values
				// there.
				var updateExistingScript =
				$"UPDATE e\r\n" +
				"   SET\r\n" +
				"    e.USERNAME = i.USERNAME, e.DISPLAYNAME = i.DISPLAYNAME, e.FAMILYNAME = i.FAMILYNAME, e.GIVENNAME = i.GIVENNAME,\r\n" +
				"    e.ACTIVE = i.ACTIVE, e.EMAIL = i.EMAIL, e.USERTYPE = i.USERTYPE, e.TITLE = i.TITLE,\r\n" +
				"    e.MANAGER = i.MANAGER, e.COSTCENTER = i.COSTCENTER, e.DEPARTMENT = i.DEPARTMENT, e.DIVISION = i.DIVISION,\r\n" +
				"    e.EMPLOYEENUMBER = i.EMPLOYEENUMBER, e.ORGANIZATION = i.ORGANIZATION, e.ADDRESSCOUNTRY = i.ADDRESSCOUNTRY, e.ADDRESSPOSTALCODE = i.ADDRESSPOSTALCODE,\r\n" +
				"    e.ADDRESSLOCALITY = i.ADDRESSLOCALITY, e.ADDRESSREGION = i.ADDRESSREGION, e.ADDRESSSTREET = i.ADDRESSSTREET, e.ADDRESSFORMATTED = i.ADDRESSFORMATTED,\r\n" +
				"    e.PHONENUMBER = i.PHONENUMBER, e.EMPLOYEEHIREDATE = i.EMPLOYEEHIREDATE, e.MOBILENUMBER = i.MOBILENUMBER\t  \r\n" +
				"\t  from " + externalUserClass.DBTableName + " e, " + _importTableName + " i \r\n" +
				" WHERE e.EXTERNALID = i.EXTERNALID";

				try
				{
					sw.Restart();
					LogHelper.WriteInfo(LogSubjects.Database, $"REST call first update command  {updateExistingScript}");
					var command = rms.DB.CreateCommandObject(updateExistingScript);
					rms.DB.ExecuteNonQuery(command);
				}
				catch (Exception ex)
				{
					LogHelper.WriteInfo(LogSubjects.Database, $"REST call Error first update  {sw.Elapsed}");
					LogHelper.WriteDebug(LogSubjects.Database, $"REST call Error first update ex {ex.Message}");
				}
				finally
				{
					sw.Stop();
					LogHelper.WriteInfo(LogSubjects.Database, $"REST call Time required until success {sw.Elapsed}");
				}

				// Staged rows whose EXTERNALID exists in the class table are removed, leaving only
				// users new to the class. For example, 10 staged users of which 7 already exist
				// leave 3 rows to number and insert. If the update above failed, those 7 are still
				// removed here and keep their old values.
				var deleteUpdatedExternalScimUsersFromImportTableScript =
				$"delete from \r\n {_importTableName} \r\n where EXTERNALID in \r\n" +
				$"  (select e.EXTERNALID from {_importTableName} i, {externalUserClass.DBTableName} e where i.EXTERNALID = e.EXTERNALID) ";
				try
				{
					sw.Restart();
					LogHelper.WriteInfo(LogSubjects.Database, $"REST call first update command  {deleteUpdatedExternalScimUsersFromImportTableScript}");
					var command = rms.DB.CreateCommandObject(deleteUpdatedExternalScimUsersFromImportTableScript);
					rms.DB.ExecuteNonQuery(command);
				}
				catch (Exception ex)
				{
					LogHelper.WriteInfo(LogSubjects.Database, $"REST call Error first update  {sw.Elapsed}");
					LogHelper.WriteDebug(LogSubjects.Database, $"REST call Error first update ex {ex.Message}");
				}
				finally
				{
					sw.Stop();
					LogHelper.WriteInfo(LogSubjects.Database, $"REST call Time required until success {sw.Elapsed}");
				}

				// Counts the new users left in staging; if the scalar result does not parse as an
				// int, the whole numbering step is skipped and the rows keep a NULL ALFA_INSTID.
				var getUpdatedRecords =
					$"select count(*) from {_importTableName}";
				try
				{
					sw.Restart();
					var command = rms.DB.CreateCommandObject(getUpdatedRecords);
					var countRecord = rms.DB.ExecuteScalar(command);
					if (int.TryParse(countRecord.ToString(), out var startCountRecord))
					{
						// Reserves two more ids than there are new rows. startId is used as an
						// offset: ROW_NUMBER starts at 1, so with startId 100 and 3 new rows the
						// rows get 101, 102 and 103.
						var startId = rms.DB.ModelSource.ReserveInstanceId(externalUserClass, startCountRecord + 2);
						LogHelper.WriteInfo(LogSubjects.Database, $"startId {startId} for class id {externalUserClass.Id} count {startCountRecord}");

						var sql = "select max(ALFA_INSTID) from " + externalUserClass.DBTableName;
						var cmd = rms.DB.CreateCommandObject(sql);
						var res = rms.DB.ExecuteScalar(cmd);

						// If existing rows already use ids above the reserved start, a second
						// reservation moves the counter past them. For example, with startId 100
						// and a max ALFA_INSTID of 120, 21 more ids are reserved and startId
						// becomes 120, so the new rows are numbered after the existing ones.
						if (int.TryParse(res.ToString(), out var maxResult))
						{
							LogHelper.WriteInfo(LogSubjects.Database, $"maxResult {maxResult} startId {startId} used for class id {externalUserClass.Id} count {startCountRecord}");

							// When the class table is empty, MAX returns NULL, which does not
							// parse, so no adjustment happens. When the max equals startId no
							// second reservation is needed, because numbering already begins at
							// startId + 1.
							if (maxResult > startId)
							{
								var newStartCount = maxResult - startId + 1;

								rms.DB.ModelSource.ReserveInstanceId(externalUserClass, newStartCount);
								startId = maxResult;
								LogHelper.WriteInfo(LogSubjects.Database, $"maxResult {maxResult} startId {startId} used for class id {externalUserClass.Id} count {startCountRecord}");
							}
						}

						// Rows are numbered in EXTERNALID order and joined back on EXTERNALID;
						// only rows with NULL ALFA_INSTID take part, which at this point is every
						// staged row.
						var scriptAssignInstIdToImportedScimUser =
							$"UPDATE a\r\n" +
							$"                              SET a.ALFA_INSTID = b.sequence\r\n" +
							$"                              FROM {_importTableName} a\r\n" +
							$"                              INNER JOIN\r\n" +
							$"                              (\r\n" +
							$"                                 SELECT ROW_NUMBER() OVER ( ORDER BY b.EXTERNALID ) + {startId} AS sequence, b.EXTERNALID\r\n" +
							$"                                 FROM {_importTableName} b\r\n" +
							$"                                 WHERE b.ALFA_INSTID IS NULL\r\n" +
							$"                              ) b ON b.EXTERNALID = a.EXTERNALID";
						// A failure here is only logged and the method goes on to the MERGE, which
						// then inserts rows whose ALFA_INSTID is still NULL.
						try
						{
							LogHelper.WriteInfo(LogSubjects.Database, $"REST call first update command  {scriptAssignInstIdToImportedScimUser}");
							var commandAssignInstId = rms.DB.CreateCommandObject(scriptAssignInstIdToImportedScimUser);
							rms.DB.ExecuteNonQuery(commandAssignInstId);
						}
						catch (Exception ex)
						{
							LogHelper.WriteInfo(LogSubjects.Database, $"REST call Error first update  {sw.Elapsed}");
							LogHelper.WriteDebug(LogSubjects.Database, $"REST call Error first update ex {ex.Message}");
						}
					}
				}
				catch (Exception ex)
				{
					LogHelper.WriteInfo(LogSubjects.Database, $"REST call Error first update  {sw.Elapsed}");
					LogHelper.WriteDebug(LogSubjects.Database, $"REST call Error first update ex {ex.Message}");
				}
				finally
				{
					sw.Stop();
					LogHelper.WriteInfo(LogSubjects.Database, $"REST call Time required until success {sw.Elapsed}");
				}

				// Inserts only; there is no WHEN MATCHED branch because existing users were
				// already updated and removed from staging. REFSTR is built from class id,
				// instance id and 0, so class 42 with ALFA_INSTID 101 gives 42-101-0; CONCAT
				// treats a NULL instance id as empty text. INSTGUID is a NEWID with its dashes
				// removed, and PROVIDERID is always 'SCIM' for rows inserted here.
				try
				{
					sw.Restart();
					var writeToExternalUserClassScript = 
						$"MERGE INTO {externalUserClass.DBTableName} /* WITH (UpdLock, HoldLock) */ AS TARGET USING {_importTableName} AS SOURCE   \r\n" +
						$" ON (TARGET.EXTERNALID = SOURCE.EXTERNALID)\r\n" +
						$" WHEN NOT MATCHED BY TARGET THEN\r\n" +
						$"  INSERT (REFSTR,INSTGUID,EXTERNALID,PROVIDERID\r\n" +
						$"           ,USERNAME,DISPLAYNAME,FAMILYNAME,GIVENNAME\r\n" +
						$"           ,ACTIVE,EMAIL\r\n" +
						$"		   ,USERTYPE\r\n" +
						$"           ,TITLE,MANAGER,COSTCENTER,DEPARTMENT\r\n" +
						$"           ,DIVISION,EMPLOYEENUMBER,ORGANIZATION,ADDRESSCOUNTRY\r\n" +
						$"           ,ADDRESSPOSTALCODE,ADDRESSLOCALITY,ADDRESSREGION,ADDRESSSTREET\r\n" +
						$"           ,ADDRESSFORMATTED,PHONENUMBER,EMPLOYEEHIREDATE,MOBILENUMBER\r\n" +
						$"		   ,ALFA_INSTID\r\n" +
						$"		   )\r\n" +
						$"     VALUES\r\n" +
						$"	 (\r\n" +
						$"		    (CONCAT ( '{externalUserClass.Id}-', SOURCE.ALFA_INSTID, '-0' ))\r\n" +
						$"			,(select replace(newid(), '-', '')) \r\n" +
						$"           ,SOURCE.EXTERNALID\r\n" +
						$"           ,'SCIM'\r\n" +
						$"           ,SOURCE.USERNAME\r\n" +
						$"		   ,SOURCE.DISPLAYNAME\r\n" +
						$"           ,SOURCE.FAMILYNAME\r\n" +
						$"           ,SOURCE.GIVENNAME\r\n" +
						$"           ,SOURCE.ACTIVE\r\n" +
						$"           ,SOURCE.EMAIL\r\n" +
						$"           ,SOURCE.USERTYPE\r\n" +
						$"           ,SOURCE.TITLE\r\n" +
						$"           ,SOURCE.MANAGER\r\n" +
						$"           ,SOURCE.COSTCENTER\r\n" +
						$"           ,SOURCE.DEPARTMENT\r\n" +
						$"           ,SOURCE.DIVISION\r\n" +
						$"           ,SOURCE.EMPLOYEENUMBER\r\n" +
						$"           ,SOURCE.ORGANIZATION\r\n" +
						$"           ,SOURCE.ADDRESSCOUNTRY\r\n" +
						$"           ,SOURCE.ADDRESSPOSTALCODE\r\n" +
						$"           ,SOURCE.ADDRESSLOCALITY\r\n" +
						$"           ,SOURCE.ADDRESSREGION\r\n" +
						$"           ,SOURCE.ADDRESSSTREET\r\n" +
						$"           ,SOURCE.ADDRESSFORMATTED\r\n" +
						$"           ,SOURCE.PHONENUMBER\r\n" +
						$"           ,SOURCE.EMPLOYEEHIREDATE\r\n" +
						$"           ,SOURCE.MOBILENUMBER\r\n" +
						$"           ,SOURCE.ALFA_INSTID\r\n" +
						$"		   );\r\n";
					try
					{
						LogHelper.WriteInfo(LogSubjects.Database, $"REST call first update command  {writeToExternalUserClassScript}");
						var command = rms.DB.CreateCommandObject(writeToExternalUserClassScript);
						rms.DB.ExecuteNonQuery(command);
					}
					catch (Exception ex)
					{
						LogHelper.WriteInfo(LogSubjects.Database, $"REST call Error first update  {sw.Elapsed}");
						LogHelper.WriteDebug(LogSubjects.Database, $"REST call Error first update ex {ex.Message}");
					}
				}
				catch (Exception ex)
				{
					LogHelper.WriteInfo(LogSubjects.Database, $"REST call Error first update {ex.Message} elapsed: {sw.Elapsed}");
				}
				finally
				{
					sw.Stop();
					LogHelper.WriteInfo(LogSubjects.Database, $"REST call Time required until success {sw.Elapsed}");
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Database, $"REST call Exception: {ex.Message}.");
				sw.Stop();
				LogHelper.WriteError(LogSubjects.Database, $"REST call Time required until failure {sw.Elapsed}");
				return ResponseErrorResult(ex);
			}
			finally
			{
				var trans = rms?.DB?.Transaction;
				rms?.Clear();
				sw.Stop();
				LogHelper.WriteInfo(LogSubjects.Database, $"REST call Time required until success {sw.Elapsed}");
			}

			return ResponseOkResult("OK");
		}

		#region UpdateGroup

		/// <summary>
		/// Flattens the posted groups into one staging row per group member, writes them to
		/// #SCIM_GROUP_IMPORT and then runs a single T-SQL batch that resolves person and profile
		/// references, assigns instance ids and merges the rows into the ALFA_EXTERNAL_USERGROUP
		/// table. An empty group list returns OK without database work. A failure of that batch is
		/// only logged and the action still returns OK; at the end, an open transaction is ended
		/// with bRes.
		/// </summary>
		[HttpPost, ActionName("updategroup")]
		public async Task<IActionResult> UpdateGroup(ScimUpdateGroups scimUpdateGroups)
		{
			var sw = new Stopwatch();
			sw.Start();
			LogHelper.WriteDebug(LogSubjects.Database, "REST: update scim");

			if (scimUpdateGroups.Groups.Count == 0)
			{
				LogHelper.WriteDebug(LogSubjects.Database, "REST: update scim, nothing to do group list is empty");
				sw.Stop();
				LogHelper.WriteError(LogSubjects.Database, $"REST call Time required, nothing to do {sw.Elapsed}");
				return ResponseOkResult("OK");
			}

			LogHelper.WriteDebug(LogSubjects.Database, "REST: update scim");
			Logger.LogTrace("Enter ScimUpdate");
			await RegisterZenviRexUser().ConfigureAwait(false);

			RestModelSource rms = null;
			// updating only, no TransactionBuilder here, so we just set it to true to avoid failure
			var bRes = true;
			try
			{
				var endpoints = RestEndPoints.API;

				rms = CreateModelSource(endpoints);
				rms.CheckRestMethodAccess(RestEndPointMethods.CreateObjects, AlfaError.REST_ERROR_METHOD_FORBIDDEN);
				var externalGroupClass = rms.FindClassByName("ALFA_EXTERNAL_USERGROUP");
				if (externalGroupClass == null)
				{
					LogHelper.WriteError(LogSubjects.Database, "REST call Exception: unable to find ALFA_EXTERNAL_USERGROUP Class");
					rms.Clear();
					return ResponseErrorResult(new Exception("Unable to import external groups, class not found"));
				}

				rms.DB.DeleteTable(_importGroupTableName);

				// Besides the SCIM fields, the staging table holds the columns the batch fills in:
				// REF_BASE, the resolved ALFA_PERSON_REFSTR and ALFA_PROFILE_REFSTR, and
				// ALFA_INSTID. ALFA_CLASS_ID is written per row and used when the batch builds
				// REF_BASE.
				var createScript = "CREATE TABLE " + _importGroupTableName + "(\r\n"+
					"[REF_BASE] [varchar](20) NULL,\r\n" +
					"[INSTGUID] [varchar](33) NULL,\r\n" +
					"[ENABLED] [bit] NULL,\r\n" +
					"[EXTERNAL_ID] [nvarchar](37) NULL,\r\n" +
					"[GROUP_NAME] [nvarchar](321) NULL,\r\n" +
					"[PROFILE_NAME] [nvarchar](33) NULL,\r\n" +
					"[USER_ID] [nvarchar](37) NULL,\r\n" +
					"[ALFA_PERSON_REFSTR] [varchar](20) NULL,\r\n" +
					"[ALFA_PROFILE_REFSTR] [varchar](20) NULL,\r\n" +
					"[ALFA_INSTID] [int] NULL,\r\n" +
					"ALFA_CLASS_ID int NULL)";

				var createCommand = rms.DB.CreateCommandObject(createScript);
				rms.DB.ExecuteNonQuery(createCommand);

				// we need a list of group to associated users combined together
				var groupRecords = new List<ScimGroupRecord>();
				// Each member becomes its own row, so a group with members u1 and u2 yields two
				// rows sharing name, id, profile and Enabled flag. A group without members still
				// yields one row, and a null or empty member id is stored too, both with UserId
				// 'Empty'; UpdateProfileReferencesFromGroups takes such rows as the signal to
				// delete all relations to that group's profile.
				foreach (var scimGroup in scimUpdateGroups.Groups)
				{
					if (scimGroup.Members.Count <= 0)
					{
						var groupRecord = new ScimGroupRecord
						{
							GroupName = scimGroup.DisplayName,
							GroupId = scimGroup.Id,
							ProfileName = scimGroup.AlfaProfile,
							Enabled = scimGroup.Enabled,
							UserId = "Empty"
						};
						groupRecords.Add(groupRecord);
						continue;
					}

					foreach (var m in scimGroup.Members)
					{
						var user = "Empty";
						if (!string.IsNullOrEmpty(m))
						{
							user = m;
						}

						var groupRecord = new ScimGroupRecord
						{
							GroupName = scimGroup.DisplayName,
							GroupId = scimGroup.Id,
							ProfileName = scimGroup.AlfaProfile,
							Enabled = scimGroup.Enabled,
							UserId = user
						};
						groupRecords.Add(groupRecord);
					}
				}

				var importRecordCount = groupRecords.Count;
				var actualRecordCount = 0;
				var aPortion = 0;

				// Same chunked writing as the user import: FillTempGroupRow flushes every
				// BulkUpdateChunkSize rows and at the last record, and Close runs in finally.
				var dbWriter = rms.DB.CreateWriter(DbWriteOperation.Insert);
				dbWriter.Open(_importGroupTableName);
				dbWriter.Init();
				try
				{
					foreach (var scimGroup in groupRecords)
					{
						actualRecordCount++;
						// FillTempGroupRow sets bRes to false when a bulk apply fails; that value
						// is what the finally block passes to EndTransactionInternal.
						FillTempGroupRow(ref bRes, importRecordCount, ref aPortion, actualRecordCount, dbWriter, scimGroup, externalGroupClass.Id);
					}
				}
				finally
				{
					//Close the DbWriter 
					dbWriter.Close();
				}

				// A staged row counts as known only when GROUP_NAME, PROFILE_NAME, USER_ID and
				// EXTERNAL_ID all match an existing group row with an ALFA_INSTID; any other row
				// gets a new id and REF_BASE. Rows whose USER_ID matches no EXTERNALID in
				// ALFA_EXTERNAL_USER keep a NULL ALFA_PERSON_REFSTR. Existing group rows absent
				// from this import are left in place, since the MERGE has no WHEN NOT MATCHED BY
				// SOURCE branch.
				try
				{
					// The steps run in this order. First person and profile references are
					// resolved by user id and profile name. Next, rows already known in the group
					// class take over their ALFA_INSTID and REFSTR. Then ids are reserved for the
					// rows that are still unknown, the unknown rows are numbered from
					// @OLDID + 1, and their REF_BASE is built. Only after all that does the MERGE
					// run, since it matches on REF_BASE.
					var mergeScript = $@"
BEGIN 
	DECLARE	@return_value int,
			@OLDID int,
			@new_records int,
			@aClassId int

	SELECT @aClassId = {externalGroupClass.Id};

	update t set t.ALFA_PERSON_REFSTR = s.ALFA_REFSTR
		from [{_importGroupTableName}] t, [ALFA_EXTERNAL_USER] s 
		where t.USER_ID = s.EXTERNALID;

	update t set t.ALFA_PROFILE_REFSTR = s.REFSTR
		from [{_importGroupTableName}] t, [ALFA_USERPROFILE] s 
		where t.PROFILE_NAME = s.NAME;	

	update t set t.ALFA_INSTID = s.ALFA_INSTID, t.REF_BASE = s.REFSTR
		from [{_importGroupTableName}] t, [ALFA_EXTERNAL_USERGROUP] s 
		where s.GROUP_NAME = t.GROUP_NAME AND s.PROFILE_NAME = t.PROFILE_NAME
            and t.USER_ID = s.USER_ID and t.EXTERNAL_ID = s.EXTERNAL_ID and s.ALFA_INSTID is not null;

	SELECT @new_records = COUNT(0) from {_importGroupTableName} i where i.ALFA_INSTID is null;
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

	UPDATE a SET a.ALFA_INSTID = b.sequence FROM {_importGroupTableName} a 
	INNER JOIN ( SELECT ROW_NUMBER() OVER ( ORDER BY b.EXTERNAL_ID ) + @OLDID AS sequence, b.INSTGUID
					FROM {_importGroupTableName} b WHERE b.ALFA_INSTID IS NULL)
			b ON b.INSTGUID = a.INSTGUID;

	UPDATE i set i.REF_BASE = (CONCAT ( i.ALFA_CLASS_ID,'-', i.ALFA_INSTID, '-0' )) from {_importGroupTableName} i where i.REF_BASE is null;

MERGE INTO {externalGroupClass.DBTableName} /* WITH (UpdLock, HoldLock) */ AS TARGET    
	USING {_importGroupTableName} AS SOURCE   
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

";
					// The whole batch runs as one command. The ALFAINSTID counter row for the
					// class is read under UPDLOCK and inserted with 0 when missing, then
					// spReserveInstanceID is called with the number of rows still lacking
					// ALFA_INSTID and sets @OLDID as output. New rows are joined back on INSTGUID,
					// a fresh AlfaGuid per staged row: @OLDID 50 and 3 new rows give 51, 52 and
					// 53, and class 17 gives REF_BASE 17-51-0. Matched rows are overwritten, with
					// UPDATE_ALLOWED taken from ENABLED and MANDATEMASK cleared.
					var mergeCommand = rms.DB.CreateCommandObject(mergeScript);
					rms.DB.ExecuteNonQuery(mergeCommand);
				}
				catch (Exception ex)
				{
					LogHelper.WriteError(LogSubjects.Database, $"REST call Exception: unable to fill ALFA_EXTERNAL_USERGROUP table {ex.Message}");
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Database, $"REST call Exception: {ex.Message}");
				sw.Stop();
				LogHelper.WriteError(LogSubjects.Database, $"REST call Time required until failure {sw.Elapsed}");
				return ResponseErrorResult(ex);
			}
			finally
			{
				// bRes starts true and only a failed bulk apply in FillTempGroupRow turns it
				// false; it is handed to EndTransactionInternal only if the connection has an open
				// transaction.
				if (rms?.DB?.Transaction != null)
				{
					rms.DB.EndTransactionInternal(bRes);
				}

				rms?.Clear();
			}

			sw.Stop();
			LogHelper.WriteError(LogSubjects.Database, $"REST call Time required until success {sw.Elapsed}");
			return ResponseOkResult("OK");
		}
		#endregion

		/// <summary>
		/// Turns the external user and group tables into application data in a fixed order: person
		/// references first, so that ids are reserved only for users with no person match;
		/// reference columns next, after new users have received an ALFA_REFSTR; then person rows,
		/// which need PERSON_ID and DETAIL_ID; then login details; then profile relations. Any
		/// exception escaping these steps returns an error result.
		/// </summary>
		[HttpPost, ActionName("updatebriritor")]
		public async Task<IActionResult> UpdateBriritor(ScimUpgrade scimUpgrade)
		{
			var sw = new Stopwatch();
			sw.Start();
			// duration adds up the stopwatch time of each phase, because sw is restarted between
			// phases; on failure the partial time of the failing phase is added before logging.
			var duration = TimeSpan.Zero;
			LogHelper.WriteDebug(LogSubjects.Database, "REST: update Briritor users from SCIM import");
			LogHelper.WriteDebug(LogSubjects.Database, "REST: update scim");
			Logger.LogTrace("Enter ScimUpdate");
			await RegisterZenviRexUser();

			RestModelSource rms = null;
			try
			{
				var endpoints = RestEndPoints.API;

				rms = CreateModelSource(endpoints);
				rms.CheckRestMethodAccess(RestEndPointMethods.CreateObjects, AlfaError.REST_ERROR_METHOD_FORBIDDEN);
				rms.CheckRestMethodAccess(RestEndPointMethods.UpdateObjects, AlfaError.REST_ERROR_METHOD_FORBIDDEN);

				// write import results to class external user
				// that is: through temporary table
				sw.Stop();
				duration = sw.Elapsed;
				LogHelper.WriteInfo(LogSubjects.Database, $"REST call Time required for connection init {sw.Elapsed}");
				sw.Restart();

				var personClass = rms.FindClassByName("Person");
				var loginDetail = rms.FindClassByName("ALFA_USERLOGIN_DETAIL");
				var externalUserClass = rms.FindClassByName("ALFA_EXTERNAL_USER");

				// #SCIM_USED_ALFAREFSTRS collects person REFSTRs claimed by an earlier matching
				// pass in UpdateWithPersonReference so later passes skip them; it is dropped and
				// recreated per call so it starts empty.
				rms.DB.DeleteTable(_refstrsTableName);

				var cr2 =
				"CREATE TABLE " + _refstrsTableName + " (\r\n" +
				"					EXTERNALID nvarchar(37) NULL,\r\n" +
				"					ALFA_REFSTR varchar(20) NULL\r\n" +
				"					)";
				var cmd2 = rms.DB.CreateCommandObject(cr2);
				rms.DB.ExecuteNonQuery(cmd2);


				UpdateWithPersonReference(rms, personClass, externalUserClass, scimUpgrade.UserNameMigration);

				UpdateWithNewPersonInstId(rms, personClass, loginDetail, externalUserClass);

				UpdateReferenceFieldsIfEnabledInConfig(rms, personClass, externalUserClass, scimUpgrade.ScimMappingUser);

				sw.Stop();
				duration += sw.Elapsed;
				LogHelper.WriteInfo(LogSubjects.Database, $"REST call Time required for temp import of data {sw.Elapsed}");
				sw.Restart();

				CreateNewUsersInPersonTable(rms, personClass, loginDetail, externalUserClass, scimUpgrade.ScimMappingUser, scimUpgrade.UserNameMigration);

				CreateNewUserDetailsTable(rms, personClass, loginDetail, externalUserClass);

				sw.Stop();
				duration += sw.Elapsed;
				LogHelper.WriteInfo(LogSubjects.Database, $"REST call Time required for updating of person data {sw.Elapsed}");
				sw.Restart();

				// write update results to profile relations
				UpdateProfileReferencesFromGroups(rms);

				sw.Stop();
				duration += sw.Elapsed;
				LogHelper.WriteInfo(LogSubjects.Database, $"REST call Time required for updating of profiles based on group data {sw.Elapsed}");
				sw.Restart();
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Database, $"REST call Exception: {ex.Message}");
				sw.Stop();
				duration += sw.Elapsed;
				LogHelper.WriteError(LogSubjects.Database, $"REST call Time required until failure {duration}");
				return ResponseErrorResult(ex);
			}
			finally
			{
				var trans = rms?.DB.Transaction;
				rms?.Clear();
			}

			sw.Stop();
			duration += sw.Elapsed;
			LogHelper.WriteInfo(LogSubjects.Database, $"REST call Time required until success {duration}");
			return ResponseOkResult("OK");
		}

		// scim groups into users groups table, since we must be session based with the dataset
		// update profile references afterwards
		private void UpdateProfileReferencesFromGroups(RestModelSource ms)
		{
			var externalGroupClass = ms.FindClassByName("ALFA_EXTERNAL_USERGROUP");
			if (externalGroupClass != null)
			{
				// Three statements on RELATIONS rows with PROPERTY 'PROFILES', limited to group
				// rows with UPDATE_ALLOWED = 1. First, every relation to a profile that has an
				// 'Empty' group row is deleted. Second, each person/profile pair from the group
				// table with no RELATIONS row for that pair is inserted. Third, relations to
				// profiles used by non-empty groups are deleted when no group row pairs that
				// person with that profile. Example: profile P from a group with members u1 and u2
				// keeps u1 to P and u2 to P, and a relation u3 to P is removed.
				var sql = $@"
delete from [RELATIONS] where PROPERTY = 'PROFILES' AND TOREF in 
	(select distinct ALFA_PROFILE_REFSTR from {externalGroupClass.DBTableName} where USER_ID = 'Empty' and UPDATE_ALLOWED = 1);

INSERT INTO RELATIONS ([FROMREF],[PROPERTY],[TOREF],[INTEGRITYP]) 
SELECT i.ALFA_PERSON_REFSTR, 'PROFILES', i.ALFA_PROFILE_REFSTR, 0 
FROM (SELECT g.ALFA_PERSON_REFSTR, g.ALFA_PROFILE_REFSTR
	FROM {externalGroupClass.DBTableName} g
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
			full outer JOIN {externalGroupClass.DBTableName} g  
			ON (r.FROMREF = g.ALFA_PERSON_REFSTR and r.TOREF = g.ALFA_PROFILE_REFSTR) 
			where r.TOREF  in (select distinct ALFA_PROFILE_REFSTR from {externalGroupClass.DBTableName} where UPDATE_ALLOWED = 1 and USER_ID <> 'Empty')
				and g.ALFA_PERSON_REFSTR is null and g.ALFA_PROFILE_REFSTR is null) d
			where RELATIONS.FROMREF = d.FROMREF and d.TOREF = RELATIONS.TOREF and RELATIONS.PROPERTY = 'PROFILES'); 

";
				LogHelper.WriteDebug(LogSubjects.Database, "REST call SQL " + sql);

				var cmd = ms.DB.CreateCommandObject(sql);
				// An exception from this batch is not caught here and reaches UpdateBriritor,
				// which returns an error result.
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Writes one complete group row with its own REFSTR and ALFA_INSTID taken from anId, which
		/// is post-incremented so consecutive calls get consecutive ids: anId 10 gives rows 10 and
		/// 11 and leaves anId at 12. The caller has to start anId at a reserved value. Chunk
		/// flushing, bRes and error handling work as in FillTempGroupRow.
		/// </summary>
		private void FillGroupRow(ref bool bRes, AlfaClass externalGroup, int importUserCount, ref int aPortion,
			int actualUserPosition, ref int anId, AlfaDbWriter dbWriter, ScimGroupRecord scimGroup)
		{
			try
			{
				dbWriter.AddRecord();
				int idxField = dbWriter.GetFieldIndex("INSTGUID");
				dbWriter.PutStringField(idxField, AlfaGuid.New());

				var newInst = anId++;
				var newId = $"{externalGroup.Id}-{newInst}-0";

				idxField = dbWriter.GetFieldIndex("REFSTR");
				dbWriter.PutStringField(idxField, newId);
				idxField = dbWriter.GetFieldIndex("ALFA_INSTID");
				dbWriter.PutIntField(idxField, newInst);
				idxField = dbWriter.GetFieldIndex("EXTERNAL_ID");
				dbWriter.PutStringField(idxField, scimGroup.GroupId);
				idxField = dbWriter.GetFieldIndex("PROFILE_NAME");
				dbWriter.PutStringField(idxField, scimGroup.ProfileName);
				idxField = dbWriter.GetFieldIndex("GROUP_NAME");
				dbWriter.PutStringField(idxField, scimGroup.GroupName);
				idxField = dbWriter.GetFieldIndex("USER_ID");
				dbWriter.PutStringField(idxField, scimGroup.UserId);

				aPortion++;

				if (aPortion == BulkUpdateChunkSize ||
				    actualUserPosition == importUserCount)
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
						throw new Exception("Unable to insert data in to ALFA_EXTERNAL_USERGROUP table." +
						                    Environment.NewLine +
						                    "Message: " + ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Database,
					$"REST call Exception: unable to update Group {scimGroup.GroupName} {ex.Message}.{Environment.NewLine}Abort execution.");
			}
		}

		/// <summary>
		/// Adds one staging row for a group/member pair and flushes when the chunk is full or the
		/// record is the last one (actualUserPosition equals importUserCount). REF_BASE,
		/// ALFA_INSTID and the two REFSTR columns stay NULL here; the merge batch fills them. A
		/// failed ApplyBulk sets bRes to false and throws, but the outer catch only logs, so the
		/// caller's loop continues with the next record with aPortion already reset to 0.
		/// </summary>
		private void FillTempGroupRow(ref bool bRes, int importUserCount, ref int aPortion, int actualUserPosition,
			AlfaDbWriter dbWriter, ScimGroupRecord scimGroup, int classId)
		{
			try
			{
				dbWriter.AddRecord();
				int idxField = dbWriter.GetFieldIndex("INSTGUID");
				dbWriter.PutStringField(idxField, AlfaGuid.New());

				idxField = dbWriter.GetFieldIndex("ALFA_CLASS_ID");
				dbWriter.PutIntField(idxField, classId);
				idxField = dbWriter.GetFieldIndex("EXTERNAL_ID");
				dbWriter.PutStringField(idxField, scimGroup.GroupId);
				idxField = dbWriter.GetFieldIndex("PROFILE_NAME");
				dbWriter.PutStringField(idxField, scimGroup.ProfileName);
				idxField = dbWriter.GetFieldIndex("GROUP_NAME");
				dbWriter.PutStringField(idxField, scimGroup.GroupName);
				idxField = dbWriter.GetFieldIndex("USER_ID");
				dbWriter.PutStringField(idxField, scimGroup.UserId);
				idxField = dbWriter.GetFieldIndex("ENABLED");
				dbWriter.PutBoolField(idxField, scimGroup.Enabled);

				aPortion++;

				if (aPortion == BulkUpdateChunkSize ||
				    actualUserPosition == importUserCount)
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
						throw new Exception("Unable to insert data in to ALFA_EXTERNAL_USERGROUP table." +
						                    Environment.NewLine +
						                    "Message: " + ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Database,
					$"REST call Exception: unable to update Group {scimGroup.GroupName} {ex.Message}.{Environment.NewLine}Abort execution.");
			}
		}

		/// <summary>
		/// Adds one staging row per SCIM user: EXTERNALID, names, ACTIVE, EMAIL and LAST_UPDATE_UTC
		/// are always written, while each optional field is written only when not null, so absent
		/// values stay NULL in the column. Flushing follows BulkUpdateChunkSize and the last
		/// position; a failed flush sets bRes false and its exception is logged by the outer catch,
		/// so the import loop keeps going.
		/// </summary>
		private void FillUserRow(ref bool bRes, int importUserCount, ref int aPortion, int actualUserPosition,
			AlfaDbWriter dbWriter, ScimUser scimUser)
		{
			try
			{
				dbWriter.AddRecord();
				var idxField = dbWriter.GetFieldIndex("EXTERNALID");
				dbWriter.PutStringField(idxField, scimUser.Identifier);
				idxField = dbWriter.GetFieldIndex("USERNAME");
				dbWriter.PutStringField(idxField, scimUser.UserName);
				idxField = dbWriter.GetFieldIndex("DISPLAYNAME");
				dbWriter.PutStringField(idxField, scimUser.DisplayName);
				idxField = dbWriter.GetFieldIndex("FAMILYNAME");
				dbWriter.PutStringField(idxField, scimUser.FamilyName);
				idxField = dbWriter.GetFieldIndex("GIVENNAME");
				dbWriter.PutStringField(idxField, scimUser.GivenName);
				idxField = dbWriter.GetFieldIndex("ACTIVE");
				dbWriter.PutBoolField(idxField, scimUser.Active);
				idxField = dbWriter.GetFieldIndex("EMAIL");
				dbWriter.PutStringField(idxField, scimUser.Email);

				if (scimUser.UserType != null)
				{
					idxField = dbWriter.GetFieldIndex("USERTYPE");
					dbWriter.PutStringField(idxField, scimUser.UserType);
				}

				if (scimUser.Title != null)
				{
					idxField = dbWriter.GetFieldIndex("TITLE");
					dbWriter.PutStringField(idxField, scimUser.Title);
				}

				if (scimUser.Manager != null)
				{
					idxField = dbWriter.GetFieldIndex("MANAGER");
					dbWriter.PutStringField(idxField, scimUser.Manager);					
				}

				if (scimUser.ManagerDisplayName != null)
				{
					idxField = dbWriter.GetFieldIndex("MANAGERDISPLAYNAME");
					dbWriter.PutStringField(idxField, scimUser.ManagerDisplayName);
				}

				if (scimUser.CostCenter != null)
				{
					idxField = dbWriter.GetFieldIndex("COSTCENTER");
					dbWriter.PutStringField(idxField, scimUser.CostCenter);
				}

				if (scimUser.Department != null)
				{
					idxField = dbWriter.GetFieldIndex("DEPARTMENT");
					dbWriter.PutStringField(idxField, scimUser.Department);
				}

				if (scimUser.Division != null)
				{
					idxField = dbWriter.GetFieldIndex("DIVISION");
					dbWriter.PutStringField(idxField, scimUser.Division);
				}

				if (scimUser.EmployeeNumber != null)
				{
					idxField = dbWriter.GetFieldIndex("EMPLOYEENUMBER");
					dbWriter.PutStringField(idxField, scimUser.EmployeeNumber);
				}

				if (scimUser.Organization != null)
				{
					idxField = dbWriter.GetFieldIndex("ORGANIZATION");
					dbWriter.PutStringField(idxField, scimUser.Organization);
				}

				if (scimUser.AddressCountry != null)
				{
					idxField = dbWriter.GetFieldIndex("ADDRESSCOUNTRY");
					dbWriter.PutStringField(idxField, scimUser.AddressCountry);
				}

				if (scimUser.AddressPostalCode != null)
				{
					idxField = dbWriter.GetFieldIndex("ADDRESSPOSTALCODE");
					dbWriter.PutStringField(idxField, scimUser.AddressPostalCode);
				}

				if (scimUser.AddressLocality != null)
				{
					idxField = dbWriter.GetFieldIndex("ADDRESSLOCALITY");
					dbWriter.PutStringField(idxField, scimUser.AddressLocality);
				}

				if (scimUser.AddressRegion != null)
				{
					idxField = dbWriter.GetFieldIndex("ADDRESSREGION");
					dbWriter.PutStringField(idxField, scimUser.AddressRegion);
				}

				if (scimUser.AddressStreet != null)
				{
					idxField = dbWriter.GetFieldIndex("ADDRESSSTREET");
					dbWriter.PutStringField(idxField, scimUser.AddressStreet);
				}

				if (scimUser.AddressFormatted != null)
				{
					idxField = dbWriter.GetFieldIndex("ADDRESSFORMATTED");
					dbWriter.PutStringField(idxField, scimUser.AddressFormatted);
				}

				if (scimUser.PhoneNumber != null)
				{
					idxField = dbWriter.GetFieldIndex("PHONENUMBER");
					dbWriter.PutStringField(idxField, scimUser.PhoneNumber);
				}

				if (scimUser.MobileNumber != null)
				{
					idxField = dbWriter.GetFieldIndex("MOBILENUMBER");
					dbWriter.PutStringField(idxField, scimUser.MobileNumber);
				}

				var userLastUpdateUtc = scimUser.LastUpdate;
				idxField = dbWriter.GetFieldIndex("LAST_UPDATE_UTC");
				dbWriter.PutDateTimeField(idxField, userLastUpdateUtc);
				aPortion++;

				if (aPortion == BulkUpdateChunkSize ||
				    actualUserPosition == importUserCount)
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
						throw new Exception("Unable to insert data in to ALFA_EXTERNAL_USER table." +
						                    Environment.NewLine +
						                    "Message: " + ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Database,
					$"REST call Exception: unable to find user {scimUser.UserName} {ex.Message}{Environment.NewLine}Abort execution.");
			}
		}

		/// <summary>
		/// Sets ALFA_REFSTR on external user rows from matching person rows in three passes of
		/// decreasing strictness: same user name and email, then same user name with a different
		/// email, then same email with a different user name for rows still unmatched. The first
		/// two passes record their matches in the claimed-REFSTR temp table, and the later passes
		/// skip persons listed there. Exceptions from the first three statements reach
		/// UpdateBriritor; the last two statements only log failures.
		/// </summary>
		private void UpdateWithPersonReference(RestModelSource ms, AlfaClass classPerson, AlfaClass classExternalUser, UserNameMigration usernameMigrationConfig)
		{
			// Here we try to find existing person from userName and email as primary mapping
			var updateRefstrFromExistingPersonScript =
				$@"update u
				set u.ALFA_REFSTR = p.REFSTR
				from {classPerson.DBTableName} p, {classExternalUser.DBTableName} u 
				where p.USER_NAME = u.USERNAME and p.EMAIL = u.EMAIL";
			LogHelper.WriteDebug(LogSubjects.Database, "REST call SQL " + updateRefstrFromExistingPersonScript);

			var cmd = ms.DB.CreateCommandObject(updateRefstrFromExistingPersonScript);
			cmd.ExecuteNonQuery();

			// Records the first-pass matches so the second and third passes leave those persons to
			// the external users already linked to them.
			var fillTempTableWithUsedPersonReferencesScript =
				$@"
      INSERT INTO {_refstrsTableName} (EXTERNALID, ALFA_REFSTR)
	         select u.EXTERNALID, u.ALFA_REFSTR from {classPerson.DBTableName} p, {classExternalUser.DBTableName} u 
             where p.USER_NAME = u.USERNAME and p.EMAIL = u.EMAIL";
			LogHelper.WriteDebug(LogSubjects.Database, "REST call SQL " + fillTempTableWithUsedPersonReferencesScript);

			var cmd2 = ms.DB.CreateCommandObject(fillTempTableWithUsedPersonReferencesScript);
			cmd2.ExecuteNonQuery();

			// Now we try to find users we did not find with mapping via primary mapping, because scim user has some attribute differences to existing person from same user
			var fillRemainingPersons1 =
				$@"update u 
                set u.ALFA_REFSTR = p.REFSTR
				from {classExternalUser.DBTableName} u, {classPerson.DBTableName} p
                where u.USERNAME = p.USER_NAME and u.EMAIL <> p.EMAIL and
                 (p.REFSTR not in (select  ALFA_REFSTR from {_refstrsTableName}))";
			LogHelper.WriteDebug(LogSubjects.Database, "REST call SQL " + fillRemainingPersons1);

			// Second pass: a person with the same user name but another email is taken only if its
			// REFSTR is not yet in the claimed list; for example external user jdoe with a changed
			// email gets person jdoe when pass one left that person unclaimed.
			var cmd3 = ms.DB.CreateCommandObject(fillRemainingPersons1);
			cmd3.ExecuteNonQuery();

			try
			{
				// Records the second-pass matches; the NOT IN check reads the claimed list as it
				// stood before this insert.
				var fillTempTableWithUsedPersonReferencesScript2 =
					$@"
      INSERT INTO {_refstrsTableName} (EXTERNALID, ALFA_REFSTR)
	         select u.EXTERNALID, u.ALFA_REFSTR from {classPerson.DBTableName} p, {classExternalUser.DBTableName} u 
             where p.USER_NAME = u.USERNAME and p.EMAIL <> u.EMAIL
	          and (p.REFSTR not in (select ALFA_REFSTR from {_refstrsTableName}))";
				LogHelper.WriteDebug(LogSubjects.Database, "REST call SQL " + fillTempTableWithUsedPersonReferencesScript2);

				var cmd4 = ms.DB.CreateCommandObject(fillTempTableWithUsedPersonReferencesScript2);
				cmd4.ExecuteNonQuery();

				// finally everything with matching email
				var fillRemainingPersons2 =
					$@"update e 
       set e.ALFA_REFSTR = p.REFSTR 
       from {classExternalUser.DBTableName} e, {classPerson.DBTableName} p
        where e.EMAIL = p.EMAIL and e.USERNAME <> p.USER_NAME and e.ALFA_REFSTR is null and 
       (p.REFSTR not in (select p.REFSTR from {classExternalUser.DBTableName} e, {classPerson.DBTableName} p 
        where e.USERNAME = p.USER_NAME and e.EMAIL = p.EMAIL)
	    and p.refstr in (select p.REFSTR from PERSON p where p.REFSTR not in (select ALFA_REFSTR from {_refstrsTableName})))
";
				LogHelper.WriteDebug(LogSubjects.Database, "REST call SQL " + fillRemainingPersons2);

				// Third pass touches only rows still without ALFA_REFSTR and skips persons that
				// any external user matches on both user name and email, as well as persons
				// already in the claimed list; its matches are not added to that list.
				var cmd5 = ms.DB.CreateCommandObject(fillRemainingPersons2);
				cmd5.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Database, "REST call Exception: " + ex.Message);
			}
		}

		/// <summary>
		/// For each enabled mapping of type Reference, resolves two columns of the external user
		/// class: the referencing column named by the mapping key and the column named by
		/// CompareTo. Distinct non-blank values of the first are collected in #TempManagerTable,
		/// each gets the ALFA_REFSTR of the external user whose compare column equals it, and that
		/// REFSTR is written to the column named ALFA_ plus the referencing column. Example: user A
		/// with MANAGER bob and user B with USERNAME bob and ALFA_REFSTR 7-12-0 give A an
		/// ALFA_MANAGER of 7-12-0.
		/// </summary>
		private void UpdateReferenceFieldsIfEnabledInConfig(RestModelSource ms, AlfaClass classPerson, AlfaClass classExternalUser, ScimMappingUser mappingUser)
		{
			foreach (var mapping in mappingUser.Mapping)
			{
				if (!mapping.Value.Enabled)
				{
					continue;
				}

				var propConfig = mapping.Value;
				var propertyType = propConfig.Type;
				switch (propertyType)
				{
					case PropertyType.Reference:
					{
						var scimPropertyName = mapping.Key; // manager
						var briritorCompareToPropertyColumn = propConfig.CompareTo; // userName
						var d = GetColumnDbNameFromClassByNameOrTechName(classExternalUser, scimPropertyName.ToUpperInvariant());
						var classInfoColumnCompareTo =
							GetColumnDbNameFromClassByNameOrTechName(classExternalUser, briritorCompareToPropertyColumn.ToUpperInvariant());

						// The IF OBJECT_ID check drops a #TempManagerTable left by an earlier
						// Reference mapping in the same session, since every mapping recreates it
						// under the same name.
						var sql =
							$@"IF OBJECT_ID(N'tempdb..#TempManagerTable') IS NOT NULL
begin
   drop table #TempManagerTable
end;

CREATE TABLE #TempManagerTable ({d} nvarchar(65), ALFA_REFSTR varchar(20) null );
insert into #TempManagerTable select distinct {d}, null from {classExternalUser.DBTableName} where (not IsNull({d}, '') = ''); 

update #TempManagerTable
	set ALFA_REFSTR=u.ALFA_REFSTR from #TempManagerTable t,{classExternalUser.DBTableName} u 
	where t.{d} = u.{classInfoColumnCompareTo};

update u set u.ALFA_{d} = t.ALFA_REFSTR from {classExternalUser.DBTableName} u, #TempManagerTable t
		where u.{d} = t.{d} AND u.{d} not like '{classPerson.Id}-';";
						LogHelper.WriteInfo(LogSubjects.Database, "REST call SQL " + sql);

						var cmd = ms.DB.CreateCommandObject(sql);
						cmd.ExecuteNonQuery();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Builds the person MERGE from fixed columns plus the enabled user mappings, fills
		/// PERSON_ID for external rows matched to existing persons, then updates matched person
		/// rows and inserts rows for external users that have both ALFA_REFSTR and PERSON_ID.
		/// DELETIONREQUESTED is the inverse of ACTIVE: 1 gives 0, while 0 or NULL gives 1. Inserted
		/// persons get LOGINDETAIL set to the reference built from DETAIL_ID, the same REFSTR that
		/// CreateNewUserDetailsTable inserts afterwards.
		/// </summary>
		private static void CreateNewUsersInPersonTable(RestModelSource ms, AlfaClass classPerson, AlfaClass classLoginDetail, AlfaClass classExternalUser,
			ScimMappingUser mappingUser, UserNameMigration usernameMigrationConfig)
		{
			var columsString = string.Empty;
			var columsValueString = string.Empty;
			var updateMappingString = "";
			// Each mapping adds fragments that start with a comma, so they can be appended after
			// the fixed SET, column and VALUES lists. A mapping whose source or target column
			// cannot be resolved is logged and left out.
			foreach (var mapping in mappingUser.Mapping)
			{
				if (@mapping.Value.Enabled)
				{
					var propConfig = @mapping.Value;
					var scimPropertyName = mapping.Key;
					var briritorPropertyColumn = propConfig.BriritorColumn;

					var classInfoColumn = GetColumnDbNameFromClassByNameOrTechName(classExternalUser, scimPropertyName.ToUpperInvariant());
					var classPersonColumn = GetColumnDbNameFromClassByNameOrTechName(classPerson, briritorPropertyColumn);

					if (!string.IsNullOrWhiteSpace(classPersonColumn) && !string.IsNullOrEmpty(classPersonColumn) &&
					    !string.IsNullOrWhiteSpace(classInfoColumn) && !string.IsNullOrEmpty(classInfoColumn))
					{
						// A person column named manager, in any case, takes the resolved reference
						// from the ALFA_ column filled by UpdateReferenceFieldsIfEnabledInConfig
						// instead of the raw SCIM text.
						if (string.Compare(classPersonColumn.ToLowerInvariant(), "manager", StringComparison.Ordinal) == 0)
						{
							// manager special case, since it is a reference
							updateMappingString += $",TARGET.{classPersonColumn} = SOURCE.ALFA_MANAGER" + Environment.NewLine;
							columsString += $",{classPersonColumn}" + Environment.NewLine;
							columsValueString += $",SOURCE.ALFA_{classInfoColumn}" + Environment.NewLine;
						}
						else
						{
							updateMappingString += $",TARGET.{classPersonColumn} = SOURCE.{classInfoColumn}" + Environment.NewLine;
							columsString += $",{classPersonColumn}" + Environment.NewLine;
							columsValueString += $",SOURCE.{classInfoColumn}" + Environment.NewLine;
						}
					}
					else
					{
						LogHelper.WriteError(LogSubjects.Database, $"Mapping for SCIM is ignored for property {briritorPropertyColumn}");
					}
				}
			}

			// Rows that received PERSON_ID in UpdateWithNewPersonInstId are skipped by the IS NULL
			// filter; the others take the ALFA_INSTID of the person their ALFA_REFSTR points to,
			// or NULL when there is none, which then keeps them out of the MERGE insert branch.
			var updatePersonIdScript =
				$"update {classExternalUser.DBTableName} set PERSON_ID = (select ALFA_INSTID from {classPerson.DBTableName} where REFSTR = ALFA_REFSTR) where PERSON_ID is null";
			LogHelper.WriteDebug(LogSubjects.Database, "REST call SQL " + updatePersonIdScript);
			var cmd0 = ms.DB.CreateCommandObject(updatePersonIdScript);
			var count0 = cmd0.ExecuteNonQuery();
			LogHelper.WriteInfo(LogSubjects.Database, $"REST call affected {count0} lines in person table");

			var createPersonScript =
				$"MERGE INTO {classPerson.DBTableName} /* WITH (UpdLock, HoldLock) */ AS TARGET    \r\n" +
				$"					USING {classExternalUser.DBTableName} AS SOURCE   \r\n" +
				$"					ON TARGET.REFSTR = SOURCE.ALFA_REFSTR AND SOURCE.ALFA_REFSTR IS NOT NULL\r\n" +
				$"					-- When rows are matched, update the rows if there is any change  \r\n" +
				$"					-- but only if something needs to be updated!!!  \r\n" +
				$"					WHEN MATCHED \r\n                    THEN   \r\n" +
				$"					   UPDATE SET TARGET.EMAIL = SOURCE.EMAIL,\r\n" +
				$"							TARGET.FIRSTNAME = SOURCE.GIVENNAME,\r\n" +
				$"							TARGET.NAME = SOURCE.FAMILYNAME,\r\n" +
				$"							TARGET.USER_NAME = SOURCE.USERNAME,\r\n" +
				$"							TARGET.DELETIONREQUESTED = case when SOURCE.ACTIVE=1 then 0 else 1 end\r\n" +
				$"							{updateMappingString}\r\n" +
				$"					--When no rows are matched, insert the incoming rows from source  \r\n" +
				$"					--table to target table  \r\n" +
				$"					WHEN NOT MATCHED BY TARGET AND SOURCE.ALFA_REFSTR IS NOT NULL AND SOURCE.PERSON_ID IS NOT NULL THEN   \r\n" +
				$"						INSERT \r\n" +
				$"						(\r\n" +
				$"						REFSTR,\r\n" +
				$"						INSTGUID,\r\n" +
				$"						FIRSTNAME,\r\n" +
				$"						NAME,\r\n" +
				$"						EMAIL,\r\n" +
				$"						USER_NAME,\r\n" +
				$"						A_TYPE,\r\n" +
				$"						DELETIONREQUESTED,\r\n" +
				$"						MANDATE_MASTER,\r\n" +
				$"						EXPANDACCESS,\r\n" +
				$"						BATCHACCESS,\r\n" +
				$"						DIAGRAMDESIGNERACCESS,\r\n" +
				$"						APIACCESS,\r\n" +
				$"						LOGINDETAIL, \r\n" +
				$"						APITOKENDURATION,\r\n" +
				$"						IS_BRIRITOR,\r\n" +
				$"						EXCLUDEDFROMANONYMIZATION,\r\n" +
				$"						STEREOTYPE,\r\n" +
				$"						SUPERUSER,\r\n" +
				$"						-- ID,\r\n" +
				$"						RECORDBESTNAVFLOW,\r\n" +
				$"						MANDATEMASK,\r\n" +
				$"						ALFA_INSTID\r\n" +
				$"						{columsString}\r\n" +
				$"						) \r\n" +
				$"						VALUES (\r\n" +
				$"						SOURCE.ALFA_REFSTR, \r\n" +
				$"						(select replace(newid(), '-', '')), \r\n" +
				$"						SOURCE.GIVENNAME,\r\n" +
				$"						SOURCE.FAMILYNAME,\r\n" +
				$"						SOURCE.EMAIL,\r\n" +
				$"						SOURCE.USERNAME,\r\n" +
				$"						2,\r\n" +
				$"						case when SOURCE.ACTIVE=1 then 0 else 1 end,\r\n" +
				$"						0,\r\n" +
				$"						0,\r\n" +
				$"						0,\r\n" +
				$"						0,\r\n" +
				$"						0,\r\n" +
				$"						(CONCAT ( '{classLoginDetail.Id}-', SOURCE.DETAIL_ID, '-0' )),\r\n" +
				$"						20,\r\n" +
				$"						0,\r\n" +
				$"						0,\r\n" +
				$"						'User',\r\n" +
				$"						0,\r\n" +
				$"						-- (CONCAT ( 'PERS-', SOURCE.PERSON_ID )),\r\n" +
				$"						0,\r\n" +
				$"						1,\r\n" +
				$"						SOURCE.PERSON_ID\r\n" +
				$"						{columsValueString}\r\n" +
				$"						);";
			LogHelper.WriteDebug(LogSubjects.Database, "REST call SQL " + createPersonScript);

			var cmd1 = ms.DB.CreateCommandObject(createPersonScript);
			var count = cmd1.ExecuteNonQuery();

			LogHelper.WriteInfo(LogSubjects.Database, $"REST call affected {count} lines in person table");
		}

		/// <summary>
		/// Returns the TechName of the class property found first by name, then by tech name, or an
		/// empty string when neither lookup yields one. Any exception from a lookup or from reading
		/// TechName is logged at debug level and swallowed, so callers must check for an empty
		/// result, as CreateNewUsersInPersonTable does.
		/// </summary>
		private static string GetColumnDbNameFromClassByNameOrTechName(AlfaClass alfaClass, string searchPropertyName)
		{
			var classPropertyColumn = string.Empty;
			try
			{
				// search for name directly and get tech name
				var alfaProperty = alfaClass.GetProperty(searchPropertyName);
				classPropertyColumn = alfaProperty.TechName;
			}
			catch (Exception)
			{
				LogHelper.WriteDebug(LogSubjects.Database, $"Search for Property {searchPropertyName} for class {alfaClass.Name} by name failed.");
			}

			if (string.IsNullOrEmpty(classPropertyColumn) || string.IsNullOrWhiteSpace(classPropertyColumn))
			{
				// search for tech name directly
				try
				{
					var alfaProperty = alfaClass.GetPropertyByTechName(searchPropertyName);
					classPropertyColumn = alfaProperty.TechName;
				}
				catch (Exception)
				{
					LogHelper.WriteDebug(LogSubjects.Database, $"Search for Property {searchPropertyName} for class {alfaClass.Name} by tech-name failed.");
				}
			}

			return classPropertyColumn;
		}

		/// <summary>
		/// Gives each external user without ALFA_REFSTR a new person id and login detail id from
		/// two reservations of the same size, taken in reader order with post-increment: start
		/// values 500 and 80 with three users yield 500/80, 501/81 and 502/82. Each user then gets
		/// ALFA_REFSTR built from the person class id and new person id, plus PERSON_ID, DETAIL_ID
		/// and an initial password and salt in WORD and WORD_ID, one UPDATE per user keyed by
		/// ALFA_INSTID.
		/// </summary>
		private static void UpdateWithNewPersonInstId(RestModelSource ms, AlfaClass classPerson, AlfaClass classLoginDetail, AlfaClass classExternalUser)
		{
			var count = (int) ms.DB.ExecuteScalar("select count (*) from " + classExternalUser.DBTableName + " where ALFA_REFSTR is NULL");
			var startPersonId = ms.DB.ModelSource.ReserveInstanceId(classPerson, count);
			var startDetailId = ms.DB.ModelSource.ReserveInstanceId(classLoginDetail, count);
			var ids = new Dictionary<int, UserIds>();
			var sql = "select ALFA_INSTID from " + classExternalUser.DBTableName + " where ALFA_REFSTR is NULL";

			IDbCommand cmd1 = null;
			IDataReader reader = null;
			try
			{
				cmd1 = ms.DB.CreateCommandObject(sql);
				reader = ms.DB.ExecuteReader(cmd1);
				while (reader.Read())
				{
					try
					{
						// Ids are taken before the row is added, so a row that fails, such as a
						// duplicate or NULL ALFA_INSTID, is logged and skipped but still uses up
						// one person id and one detail id.
						var userIds = new UserIds {PersonId = startPersonId++, DetailId = startDetailId++};

						var aIndex = reader.GetInt32(0);
						ids.Add(aIndex, userIds);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.REST, ex.Message, ex);
					}
				}
			}
			finally
			{
				// The reader is disposed before the update loop, so the UPDATE commands below
				// never run while its result set is open.
				reader?.Dispose();
				cmd1?.Dispose();
			}

			// One parameterized command is built once and reused; only the parameter values change
			// per user.
			var updateStringRefString = "update " + classExternalUser.DBTableName +
			                            " set ALFA_REFSTR = @alfaRefStr, PERSON_ID = @newPersonId, DETAIL_ID = @newDetailId, WORD = @pwd, WORD_ID = @salt where ALFA_INSTID = @InstId";
			var cmd3 = ms.DB.CreateCommandObject(updateStringRefString);

			var newIds = ids.ToArray();
			var eParId = cmd3.CreateParameter();
			eParId.DbType = DbType.String;
			eParId.ParameterName = "@alfaRefStr";
			var ePersonId = cmd3.CreateParameter();
			ePersonId.DbType = DbType.Int32;
			ePersonId.ParameterName = "@newPersonId";
			var eDetId = cmd3.CreateParameter();
			eDetId.DbType = DbType.Int32;
			eDetId.ParameterName = "@newDetailId";
			var ePParId = cmd3.CreateParameter();
			ePParId.DbType = DbType.Int32;
			ePParId.ParameterName = "@InstId";
			var pwd = cmd3.CreateParameter();
			pwd.DbType = DbType.String;
			pwd.ParameterName = "@pwd";
			var wordId = cmd3.CreateParameter();
			wordId.DbType = DbType.String;
			wordId.ParameterName = "@salt";

			cmd3.Parameters.Add(eParId);
			cmd3.Parameters.Add(ePersonId);
			cmd3.Parameters.Add(eDetId);
			cmd3.Parameters.Add(ePParId);
			cmd3.Parameters.Add(pwd);
			cmd3.Parameters.Add(wordId);
			for (var i = 0; i < newIds.Length; ++i)
			{
				var eRef = new AlfaReference(classPerson.Id + "-" + newIds[i].Value.PersonId + "-0");

				var newInitPassword = string.Empty;
				var newSaltValue = string.Empty;
				// Password and salt are produced per user for the new person reference and stored
				// on the external user row, from which CreateNewUserDetailsTable copies them into
				// PASSWORD and PASSWORD_ID.
				AlfaUserManager.GenerateInitPasswordAndCheckEnforceCriteria(ms, eRef, out newInitPassword, out newSaltValue);

				eParId.Value = eRef.ToString();
				ePersonId.Value = newIds[i].Value.PersonId;
				ePParId.Value = newIds[i].Key;
				eDetId.Value = newIds[i].Value.DetailId;
				pwd.Value = newInitPassword;
				wordId.Value = newSaltValue;

				cmd3.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Inserts a login detail row for each external user with both ALFA_REFSTR and DETAIL_ID
		/// whose detail REFSTR does not exist yet; existing detail rows are not changed, as there
		/// is no WHEN MATCHED branch. A_USER points to the person REFSTR, and PASSWORD and
		/// PASSWORD_ID come from WORD and WORD_ID set in UpdateWithNewPersonInstId. Example: detail
		/// class 9 and DETAIL_ID 80 give REFSTR 9-80-0.
		/// </summary>
		private static void CreateNewUserDetailsTable(RestModelSource ms, AlfaClass classPerson, AlfaClass classLoginDetail, AlfaClass classExternalUser)
		{
			var createUserDetailsScript =
				$"MERGE INTO {classLoginDetail.DBTableName} /* WITH (UpdLock, HoldLock) */ AS TARGET    \r\n" +
				$"					USING {classExternalUser.DBTableName} AS SOURCE   \r\n" +
				$"					ON (TARGET.REFSTR = (CONCAT ( '{classLoginDetail.Id}-', SOURCE.DETAIL_ID, '-0' )))   \r\n" +
				$"					--When no rows are matched, insert the incoming rows from source  \r\n" +
				$"					--table to target table  \r\n" +
				$"					WHEN NOT MATCHED BY TARGET AND SOURCE.ALFA_REFSTR IS NOT NULL AND SOURCE.DETAIL_ID IS NOT NULL THEN   \r\n" +
				$"						INSERT \r\n" +
				$"							(\r\n" +
				$"								REFSTR, \r\n" +
				$"								INSTGUID, \r\n" +
				$"								A_USER, \r\n" +
				$"								PASSWORD, \r\n" +
				$"								PASSWORD_ID,  \r\n" +
				$"								PASSWORDTIME, \r\n" +
				$"								CHANGEPASSWORD, \r\n" +
				$"								FAILEDLOGINCOUNT,\r\n" +
				$"								LOGIN_SOURCE, \r\n" +
				$"								PWD_REGENERATION_COUNT,\r\n" +
				$"								MANDATEMASK, \r\n" +
				$"								ALFA_INSTID\r\n" +
				$"							) \r\n" +
				$"							VALUES (\r\n" +
				$"								(CONCAT ( '{classLoginDetail.Id}-', SOURCE.DETAIL_ID, '-0' )), \r\n" +
				$"								(select replace(newid(), '-', '')),\r\n" +
				$"								SOURCE.ALFA_REFSTR,\r\n" +
				$"								SOURCE.WORD,\r\n" +
				$"								SOURCE.WORD_ID,\r\n" +
				$"								0, \r\n" +
				$"								0, \r\n" +
				$"								0,\r\n" +
				$"								'Developer',\r\n" +
				$"								0, \r\n" +
				$"								1,\r\n" +
				$"								SOURCE.DETAIL_ID\r\n" +
				$"							);";
			LogHelper.WriteDebug(LogSubjects.Database, "REST call SQL " + createUserDetailsScript);
			var cmd2 = ms.DB.CreateCommandObject(createUserDetailsScript);
			cmd2.ExecuteNonQuery();
		}
	}
}
