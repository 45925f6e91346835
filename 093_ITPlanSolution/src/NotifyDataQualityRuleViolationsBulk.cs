/*
 * Builds and queues data-quality notification emails, one per person who is responsible for
 * objects with open rule findings. RescanViolatedRules drives the whole run. It selects active,
 * notifiable, unwaived findings into a chain of temporary tables on a dedicated connection: the
 * findings, then the recipients per object class, then the object images, then numbered rows. It
 * reads the numbered rows in pages and groups them by person. For each person,
 * AdaptEmailsSpecificUser fills the shared text template and GenerateEmails queues one message.
 * RegisterEmailsCommand turns queued messages into inserts tagged with a chunk number, and
 * UpdateFromTmpTables finally copies each flushed chunk into the email bus table as pending mail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Net;

using QuanoLix;
using AlfaCore;
using AlfaCore.DataQualityRules;
using PrideRen;

namespace ITPlanSolution
{
	#region NotifyDataQualityRuleViolations
	public class NotifyDataQualityRuleViolationsBulk
	{
		/// <summary>
		/// Host executable that receives a copy of every log line except debug output. The log
		/// helpers skip it when it is null.
		/// </summary>
		private AlfaServerExecutable serverExecutable;

		private IAlfaContext Cntx;
		private AlfaModelSource ms;
		private string webServer;

		/// <summary>
		/// Number of email chunks flushed so far. It is also the A_CHUNK value that
		/// RegisterEmailsCommand stamps on the chunk currently being built.
		/// </summary>
		private int totalchunks;
		/// <summary>
		/// Chunk numbers whose inserts were executed into the temporary email table.
		/// UpdateFromTmpTables copies only these chunks.
		/// </summary>
		private List<int> updatedChunks = new List<int>();

		/// <summary>
		/// Names of the temporary tables created in a run. They are only collected here, not
		/// dropped, so the owner of this object is expected to remove them.
		/// </summary>
		public AlfaStrArray TmpTablesToRemove { get; set; } = new AlfaStrArray();

		/// <summary>
		/// Single template converter reused for every recipient. Its placeholder values are
		/// overwritten on each call to AdaptEmailsSpecificUser, so it must be filled and converted
		/// before the next person is processed.
		/// </summary>
		private TextTemplateConverter ttcMail;
		/// <summary>
		/// Staging table for generated emails. Its name is fixed at construction with a millisecond
		/// timestamp, so one instance uses one staging table for its whole lifetime.
		/// </summary>
		string TMP_ALFA_EMAIL_BUS = "TMP_AEBUS_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
		/// <summary>
		/// Rendered body of the most recent template conversion. GenerateEmails reads it right
		/// after AdaptEmailsSpecificUser sets it.
		/// </summary>
		private string ttcMailBody = "";
		bool bGenerateResolutionViewLinks;
		bool bGenerateViewLink;

		/// <summary>
		/// Separate connection opened in RescanViolatedRules for all temporary-table work. It is
		/// closed and set back to null in that method's outer finally.
		/// </summary>
		protected AlfaDatabase instCountDB;

		/// <summary>
		/// Messages generated since the last flush. They are cleared after each chunk of ChunkSize
		/// users is written.
		/// </summary>
		List<EMailInfo> allEmails = new List<EMailInfo>();

		/// <summary>
		/// SQL insert statements built by RegisterEmailsCommand for the current chunk. They are run
		/// as one batch and then cleared.
		/// </summary>
		AlfaStrArray commands = new AlfaStrArray();
		/// <summary>
		/// The email options are read from the first registered message only. The resulting string
		/// is reused for every row that UpdateFromTmpTables copies.
		/// </summary>
		bool bOverridenInitialized;
		string lastOverridenSettings = "";

		/// <summary>
		/// Caps the detail rows written into one email. TotalFindings still reports the full count
		/// for the person.
		/// </summary>
		private int MAX_NUMBER_FINDINGS_IN_MAIL = 5;

		/// <summary>
		/// Caches the executable's context and its model source. Every later query and lookup goes
		/// through these.
		/// </summary>
		public NotifyDataQualityRuleViolationsBulk(AlfaServerExecutable se)
		{
			serverExecutable = se;
			Cntx = se.Cntx;
			ms = Cntx.ModelSource;
		}

		/// <summary>
		/// Each logging helper writes to the audit log subject and mirrors the message to the host
		/// executable when one is present. WriteDebug is the one helper that mirrors nothing.
		/// </summary>
		private void WriteError(string msg, Exception ex)
		{
			QuanoLix.LogHelper.WriteError(LogSubjects.Audit, msg, ex);
			if (serverExecutable != null)
			{
				serverExecutable.WriteError(msg);
			}
		}

		private void WriteError(string msg)
		{
			QuanoLix.LogHelper.WriteError(LogSubjects.Audit, msg);
			if (serverExecutable != null)
			{
				serverExecutable.WriteError(msg);
			}
		}

		private void WriteInfo(string msg)
		{
			QuanoLix.LogHelper.WriteInfo(LogSubjects.Audit, msg);
			if (serverExecutable != null)
			{
				serverExecutable.WriteInfo(msg);
			}
		}

		private void WriteWarning(string msg)
		{
			QuanoLix.LogHelper.WriteWarning(LogSubjects.Audit, msg);
			if (serverExecutable != null)
			{
				serverExecutable.WriteWarning(msg);
			}
		}

		private void WriteDebug(string msg)
		{
			QuanoLix.LogHelper.WriteDebug(LogSubjects.Audit, msg);
		}

		/// <summary>
		/// One finding as seen by one recipient, built from a row of the numbered temporary table.
		/// The same finding can appear several times, once per role through which a person is
		/// notified. The per-user loop removes these duplicates by FindingRef.
		/// </summary>
		internal class FindingData
		{
			public AlfaReference FindingRef;
			public AlfaReference DataQualityRef;
			public AlfaReference ObjectRef;
			public AlfaStrArray TargetProperties;
			public AlfaStrArray TargetClasses;
			public string ObjectId;
			public string RuleId;
			public string ObjectImage;
			public DateTime LastScanDate;
			public string DataQualityName;
			public string Severity;
			public int ClassId;
			public string PersonUserName;
			public string PersonName;
			public string PersonFirstName;
			public string PersonMail;
			public string ResolutionView;
			public string Resolution;
			public string PreferredLanguage;
			public string FullClassName;
			public int FindingInstId;
			public int SeverityEnumId;
		};

		/// <summary>
		/// Runs the whole notification pass. minSeverity defaults to Warning when empty, and Error
		/// is refused as a threshold. The web server address, the mail template and a sender
		/// account (system or failover) must be configured, otherwise an exception leaves the
		/// method after the outer finally closes the connection. Failures inside the
		/// temporary-table work are only logged, and the table names are still queued for removal.
		/// </summary>
		public void RescanViolatedRules(string minSeverity)
		{
			if (string.IsNullOrEmpty(minSeverity))
			{
				minSeverity = DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Warning);
			}

			string sMessage = Tr.Translate(AlfaLog.ADIF_NOTIFYDATAQUALITYRULES_STARTED.GetDescription());
			WriteInfo(sMessage);

			string notificationAccount = "";

			try
			{
				webServer = ms.GetWebServer();
				if (string.IsNullOrEmpty(webServer))
				{
					sMessage = Tr.Translate(AlfaError.ADIF_WEBSERVER_EMPTY.GetDescription());
					throw new AlfaCoreException(sMessage);
				}

				// All temporary tables below are created and filled on this connection, which runs
				// against a secondary model source wrapping the current one.
				instCountDB = Cntx.ModelSource.CreateSpecificDbConnectionForADIFExecution();

				instCountDB.ModelSource = new AlfaSecondaryModelSource(ms);

				// Must run before any email is built: it loads ttcMail and sets the link flags
				// that AdaptEmailsSpecificUser reads.
				GenerateInitialMailTemplates();

				DataQualityRulesManager.DataQualityRuleSeverity thresholdSeverity = DataQualityRulesManager.GetSeverityEnum(minSeverity);
				if (thresholdSeverity == DataQualityRulesManager.DataQualityRuleSeverity.Error)
				{
					sMessage = string.Format(Tr.Translate(AlfaError.ADIF_INVALIDSEVERITY.GetDescription()), minSeverity);
					throw new AlfaCoreException(sMessage);
				}

				if (ms.Alias.ServerOptions.SystemMailAccount == "" && ms.Alias.ServerOptions.FailoverMailAccount == "")
				{
					throw new AlfaCoreException(Tr.Translate(AlfaError.ADIF_SENDEREMAILNOTVALID.GetDescription()));
				}

				// Messages are sent from the system account even when only the failover account is
				// set. The check above only requires one of the two to be non-empty.
				notificationAccount = ms.Alias.ServerOptions.SystemMailAccount;

				// Used twice: as the page size for reading numbered finding rows, and as the
				// number of users per email flush.
				int ChunkSize = 500;
				int CountFindings = 0;

				// GUID suffixes make these four names unique per run, so parallel runs do not
				// collide on table names.
				string TMP_ALFA_EVENTS = "TMP_" + QuanoLix.AlfaGuid.New();
				string TMP_ALFA_EVENTS2 = "TMP_" + QuanoLix.AlfaGuid.New();
				string TMP_ALFA_EVENTS3 = "TMP_" + QuanoLix.AlfaGuid.New();
				string TMP_ALFA_EVENTS4 = "TMP_" + QuanoLix.AlfaGuid.New();

				try
				{
					instCountDB.DeleteTableIfExists(TMP_ALFA_EVENTS);
					instCountDB.DeleteTableIfExists(TMP_ALFA_EVENTS2);
					instCountDB.DeleteTableIfExists(TMP_ALFA_EVENTS3);
					instCountDB.DeleteTableIfExists(TMP_ALFA_EVENTS4);

					instCountDB.DeleteTableIfExists(TMP_ALFA_EMAIL_BUS);

					sMessage = string.Format(Tr.Translate(AlfaLog.ADIF_TMP_EMAILS_TABLE.GetDescription()));
					WriteDebug(sMessage);


					string sql = "";
					// Oracle creates a table from a query with CREATE TABLE ... AS, while the
					// other drivers use SELECT ... INTO. The clause is placed accordingly. The
					// WHERE 1=0 copies the column layout of ALFA_EMAIL_BUS without copying any
					// rows, and adds an A_CHUNK column.
					if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
					{
						sql = sql + " CREATE TABLE " + TMP_ALFA_EMAIL_BUS + " AS ";
					}

					sql = sql + "SELECT T.REFSTR, T.INSTGUID, T.ALFA_INSTID,T.SUBJECT,T.BODY,T.IS_HTML,T.TO_RECIPIENTS,T.CC_RECIPIENTS,T.BCC_RECIPIENTS,T.FROM_RECIPIENT, 0 AS A_CHUNK ";
					if (Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
					{
						sql = sql + " INTO " + TMP_ALFA_EMAIL_BUS + " ";
					}
					sql = sql + " FROM ALFA_EMAIL_BUS T WHERE 1=0";

					instCountDB.ExecuteSql(sql);
					// UpdateFromTmpTables filters by A_CHUNK once per chunk, which is what this
					// index serves.
					instCountDB.ExecuteSql($"CREATE INDEX {TMP_ALFA_EMAIL_BUS}_I1 ON {TMP_ALFA_EMAIL_BUS}(A_CHUNK) ");

					AlfaStrArray saSeveritiesToNotify = new AlfaStrArray();

					saSeveritiesToNotify.Add(DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Error));
					saSeveritiesToNotify.Add(DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Warning));
					saSeveritiesToNotify.Add(DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Warning));
					saSeveritiesToNotify.Add(DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Hint));

					if (thresholdSeverity == DataQualityRulesManager.DataQualityRuleSeverity.Warning)
					{
						saSeveritiesToNotify.Remove(DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Error));
					}
					else if (thresholdSeverity == DataQualityRulesManager.DataQualityRuleSeverity.Warning)
					{
						saSeveritiesToNotify.Remove(DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Warning));
						saSeveritiesToNotify.Remove(DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Error));
					}
					else if (thresholdSeverity == DataQualityRulesManager.DataQualityRuleSeverity.Hint)
					{
						saSeveritiesToNotify.Remove(DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Warning));
						saSeveritiesToNotify.Remove(DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Warning));
						saSeveritiesToNotify.Remove(DataQualityRulesManager.GetEnumName(ms, DataQualityRulesManager.DataQualityRuleSeverity.Error));
					}

					// We create a new table with all findings
					int CountLanguage = ms.CurrentCulture.LCID;
					AlfaMMCulture aCulture = ms.MultiCultureManager.GetCulture(CountLanguage);
					Hashtable htCollections = new Hashtable();
					AlfaClass emailBusClass = ms.FindClassByName(EMailManager.EMAIL_CLASS_NAME);
					// Translated columns are used only for a non-invariant culture whose
					// multi-culture entry enables instance translation. The blocks below also
					// require the rule class and the property itself to be translatable.
					bool bInstanceTranslation = (CountLanguage != CultureInfo.InvariantCulture.LCID && aCulture != null && aCulture.IsInstTrans);

					AlfaClass dataQualityClass = null;
					string sResolutionColumn = "D.RESOLUTION";

					// With translation, the resolution text comes from the culture-suffixed column
					// and falls back to the base column when that is null. For LCID 1031 and a
					// tech name X, this gives ISNULL(D.X_1031,D.X).
					if (bInstanceTranslation)
					{
						if (dataQualityClass == null)
						{
							dataQualityClass = Cntx.FindClassByName("DataQualityRule");
						}
						if (dataQualityClass != null && dataQualityClass.EnableInstanceTranslation)
						{
							AlfaProperty aProp = dataQualityClass.GetProperty("Resolution");
							if (aProp != null && aProp.Translatable)
							{
								if (CountLanguage != CultureInfo.InvariantCulture.LCID && aCulture != null && aCulture.IsInstTrans)
								{
									sResolutionColumn = $"ISNULL(D.{aProp.TechName}_{CountLanguage},D.{aProp.TechName})";
								}
							}
						}
					}

					// Same fallback for the rule name shown in mails. dataQualityClass is looked
					// up at most once, because it is already set when the resolution block ran.
					string sDataQualityNameColumn = "D.NAME";
					if (bInstanceTranslation)
					{
						if (dataQualityClass == null)
						{
							dataQualityClass = Cntx.FindClassByName("DataQualityRule");
						}
						if (dataQualityClass != null && dataQualityClass.EnableInstanceTranslation)
						{
							AlfaProperty aProp = dataQualityClass.GetProperty("Name");
							if (aProp != null && aProp.Translatable)
							{
								if (CountLanguage != CultureInfo.InvariantCulture.LCID && aCulture != null && aCulture.IsInstTrans)
								{
									sDataQualityNameColumn = $"ISNULL(D.{aProp.TechName}_{CountLanguage},D.{aProp.TechName})";
								}
							}
						}
					}

					sMessage = string.Format(Tr.Translate(AlfaLog.ADIF_TMP_FINDINGS_TABLE.GetDescription()));
					WriteDebug(sMessage);
					// CLASSID is the text of OBJECT before its first '-'. For OBJECT '123-45-0',
					// CHARINDEX gives 4, and SUBSTRING from 0 with length 4 yields '123'. This
					// first select takes one row per finding and per NotifyRoles relation of its
					// rule, with NOTIFYRESP 0 and the role type in ROLETYPEREF.
					sql = "SELECT CAST(SUBSTRING(O.OBJECT,0,CHARINDEX('-',O.OBJECT) ) AS INT) AS CLASSID, O.REFSTR FINDING_REF, O.ALFA_INSTID FINDING_INSTID\r\n";
					sql = sql + ", O.OBJECT, O.DATAQUALITYRULE, O.LASTSCANDATE, D.SEVERITY, R.TOREF AS ROLETYPEREF, CAST(0 AS BIT) AS NOTIFYRESP, D.NOTIFYRESPONSIBLEUSER \r\n ";
					sql = sql + ", D.RESOLUTIONVIEW, " + sResolutionColumn + " AS RESOLUTION, D.TARGETPROPERTIES, D.TARGETCLASSES \r\n ";
					sql = sql + ", " + sDataQualityNameColumn + " AS DATAQUALITYNAME, D.ID AS RULE_ID ";
					sql = sql + " INTO " + TMP_ALFA_EVENTS + " \r\n ";
					sql = sql + "FROM OBJECTDATAQUALITYFINDING O, DATAQUALITYRULE D, RELATIONS R \r\n ";
					sql = sql + "WHERE O.DATAQUALITYRULE = D.REFSTR \r\n ";
					sql = sql + "AND ISNULL(O.WAIVERGRANTED,0) = 0 \r\n ";
					sql = sql + "AND D.ISACTIVE = 1 \r\n ";
					sql = sql + "AND D.NOTIFICATIONSENABLED = 1 \r\n ";
					sql = sql + "AND D.REFSTR = R.FROMREF AND R.PROPERTY = 'NotifyRoles' \r\n ";
					// A missing VALIDFROM becomes yesterday and a missing VALIDTO becomes
					// tomorrow, so a null bound never excludes today.
					sql = sql + "AND Convert(date, getdate())  BETWEEN ISNULL(D.VALIDFROM, GETDATE()-1) AND ISNULL(D.VALIDTO, GETDATE()+1) \r\n ";
					sql = sql + "AND SEVERITY IN " + saSeveritiesToNotify.ToString_NativeSql() + " ";
					instCountDB.ExecuteSql(sql);

					// The second insert supplies NULL for ROLETYPEREF, so the column created by
					// SELECT INTO is redefined as nullable first.
					sql = "ALTER TABLE " + TMP_ALFA_EVENTS + " ALTER COLUMN ROLETYPEREF VARCHAR(20) NULL";
					instCountDB.ExecuteSql(sql);

					// Adds a second copy of the findings of rules that notify the object's
					// responsible user. These rows have no role type and NOTIFYRESP 1, so the role
					// joins below never match them and only the responsible-user insert uses them.
					sql = " INSERT INTO " + TMP_ALFA_EVENTS + " \r\n ";
					sql = sql + "SELECT CAST(SUBSTRING(O.OBJECT,0,CHARINDEX('-',O.OBJECT) ) AS INT) AS CLASSID, O.REFSTR FINDING_REF, O.ALFA_INSTID FINDING_INSTID \r\n";
					sql = sql + ", O.OBJECT, O.DATAQUALITYRULE, O.LASTSCANDATE, D.SEVERITY, NULL AS ROLETYPEREF, CAST(1 AS BIT) AS NOTIFYRESP, D.NOTIFYRESPONSIBLEUSER \r\n ";
					sql = sql + ", D.RESOLUTIONVIEW, " + sResolutionColumn + " AS RESOLUTION, D.TARGETPROPERTIES, D.TARGETCLASSES \r\n ";
					sql = sql + ", " + sDataQualityNameColumn + " AS DATAQUALITYNAME, D.ID AS RULE_ID ";
					sql = sql + "FROM OBJECTDATAQUALITYFINDING O, DATAQUALITYRULE D \r\n ";
					sql = sql + "WHERE O.DATAQUALITYRULE = D.REFSTR \r\n ";
					sql = sql + "AND ISNULL(O.WAIVERGRANTED,0) = 0 \r\n ";
					sql = sql + "AND D.ISACTIVE = 1 \r\n ";
					sql = sql + "AND D.NOTIFICATIONSENABLED = 1 \r\n ";
					sql = sql + "AND D.NOTIFYRESPONSIBLEUSER = 1 \r\n ";
					sql = sql + "AND Convert(date, getdate())  BETWEEN ISNULL(D.VALIDFROM, GETDATE()-1) AND ISNULL(D.VALIDTO, GETDATE()+1) \r\n ";
					sql = sql + "AND SEVERITY IN " + saSeveritiesToNotify.ToString_NativeSql() + " ";
					instCountDB.ExecuteSql(sql);

					instCountDB.ExecuteSql($"CREATE INDEX {TMP_ALFA_EVENTS}_I1 ON {TMP_ALFA_EVENTS}(CLASSID) ");
					instCountDB.ExecuteSql($"CREATE INDEX {TMP_ALFA_EVENTS}_I2 ON {TMP_ALFA_EVENTS}(OBJECT) ");
					instCountDB.ExecuteSql($"CREATE INDEX {TMP_ALFA_EVENTS}_I3 ON {TMP_ALFA_EVENTS}(NOTIFYRESP) ");

					sMessage = string.Format(Tr.Translate(AlfaLog.ADIF_READING_USER_DATA.GetDescription()));
					WriteDebug(sMessage);

					// Recipient lookup runs once per class, because each class has its own table
					// (C) holding the object's ID, stereotype and responsible user.
					sql = "SELECT CLASSID FROM " + TMP_ALFA_EVENTS + " GROUP BY CLASSID";
					AlfaDataSet ds = ms.GetDataSetSql(sql);

					// bWillInsert makes the first statement a SELECT INTO that creates
					// TMP_ALFA_EVENTS2. Every later statement inserts into it, so all statements
					// must produce the same column list in the same order.
					if (ds.Count > 0)
					{
						bool bWillInsert = false;

						// for every class id
						for (int x = 0; x < ds.Count; x++)
						{
							int classId = ds.GetInt(x, "CLASSID");
							AlfaClass aClass = Cntx.FindClassById(classId);

							if (aClass != null)
							{
								// The class name and the null fallbacks are cast to VARCHAR(255)
								// so that the column types are fixed by whichever class creates
								// the table, and later classes' rows still fit.
								string sClassName = "CAST('" + AlfaSql.GetSqlString(aClass.Name) + "' AS VARCHAR(255)) AS CLASS_NAME";
								string sStereotype = "CAST(NULL AS VARCHAR(255)) AS STEREOTYPE";
								AlfaProperty prop = aClass.GetProperty("Stereotype");
								if (prop != null)
								{
									sStereotype = " C." + prop.TechName + " AS STEREOTYPE";
								}

								string sId = "CAST(NULL AS VARCHAR(255)) AS OBJECT_ID";
								prop = aClass.GetProperty("ID");
								if (prop != null)
								{
									sId = " C." + prop.TechName + " AS OBJECT_ID";

									// The object ID uses the culture column with fallback to the
									// base column, under the same conditions as the rule name.
									if (bInstanceTranslation && aClass.EnableInstanceTranslation && prop.IsTranslatable)
									{
										sId = $" ISNULL(C.{prop.TechName}_{CountLanguage},C.{prop.TechName}) AS OBJECT_ID";
									}
								}

								sql = "";
								if (bWillInsert)
								{
									sql = sql + "INSERT INTO " + TMP_ALFA_EVENTS2 + " \r\n";
								}

								sql = sql + "SELECT T.*, " + sId + ", RT.NAME AS ROLE_NAME, P.REFSTR AS PERSON_REF, P.PREFERREDLANGUAGE, P.USER_NAME, P.NAME, P.FIRSTNAME, P.EMAIL \r\n";
								sql = sql + $", {sStereotype}, {sClassName} \r\n";

								if (!bWillInsert)
								{
									sql = sql + " INTO " + TMP_ALFA_EVENTS2 + " \r\n";
								}

								// Direct role holders: a ROLE row on the object whose role type
								// equals the rule's notify role, held by a person who has an email
								// address.
								sql = sql + $" FROM ROLE R, ROLETYPE RT, {TMP_ALFA_EVENTS} T, PERSON P, {aClass.TechName} C \r\n";
								sql = sql + "WHERE R.ROLETYPE = RT.REFSTR \r\n";
								sql = sql + "AND T.OBJECT = R.OBJECT \r\n";
								sql = sql + "AND T.OBJECT = C.REFSTR \r\n";
								sql = sql + "AND T.ROLETYPEREF = RT.REFSTR \r\n";
								sql = sql + "AND P.REFSTR = R.RESPONSIBLE \r\n";
								sql = sql + "AND P.EMAIL IS NOT NULL \r\n";
								sql = sql + $"AND T.CLASSID = {classId} ";

								// for each responsible role
								instCountDB.ExecuteSql(sql);

								bWillInsert = true;

								// for each responsible role based on organization units
								sql = "";
								// Roles held by an organization unit notify that unit's contact
								// person instead, again only when the contact has an email
								// address.
								sql = sql + " INSERT INTO " + TMP_ALFA_EVENTS2 + " \r\n";
								sql = sql + "SELECT T.*, " + sId + ", RT.NAME AS ROLE_NAME, P.REFSTR AS PERSON_REF, P.PREFERREDLANGUAGE, P.USER_NAME, P.NAME, P.FIRSTNAME, P.EMAIL \r\n";
								sql = sql + $", {sStereotype}, {sClassName} \r\n";
								sql = sql + $" FROM ROLE R, ROLETYPE RT, {TMP_ALFA_EVENTS} T, PERSON P, ORGAUNIT OU, {aClass.TechName} C \r\n";
								sql = sql + "WHERE R.ROLETYPE = RT.REFSTR \r\n";
								sql = sql + "AND T.OBJECT = R.OBJECT \r\n";
								sql = sql + "AND T.OBJECT = C.REFSTR \r\n";
								sql = sql + "AND T.ROLETYPEREF = RT.REFSTR \r\n";
								sql = sql + "AND OU.REFSTR = R.RESPONSIBLE \r\n";
								sql = sql + "AND P.REFSTR = OU.CONTACT AND P.EMAIL IS NOT NULL \r\n";
								sql = sql + $"AND T.CLASSID = {classId} ";
								instCountDB.ExecuteSql(sql);

								// for each responsible user
								sql = " INSERT INTO " + TMP_ALFA_EVENTS2 + " \r\n";
								sql = sql + "SELECT T.*, " + sId + ", 'Responsible User' AS ROLE_NAME, P.REFSTR AS PERSON_REF, P.PREFERREDLANGUAGE, P.USER_NAME, P.NAME, P.FIRSTNAME, P.EMAIL \r\n";
								sql = sql + $", {sStereotype}, {sClassName} \r\n";
								sql = sql + $" FROM {aClass.TechName} C, PERSON P, {TMP_ALFA_EVENTS} T \r\n";
								sql = sql + " WHERE P.REFSTR = RESPONSIBLEUSER \r\n";
								sql = sql + " AND T.OBJECT = C.REFSTR \r\n";
								sql = sql + " AND T.NOTIFYRESP = 1 \r\n ";
								sql = sql + $"AND T.CLASSID = {classId} \r\n";
								instCountDB.ExecuteSql(sql);
							}
						}

						// The next step groups by CLASS_NAME and STEREOTYPE and joins on OBJECT,
						// which these indexes serve.
						instCountDB.ExecuteSql($"CREATE INDEX {TMP_ALFA_EVENTS2}_I1 ON {TMP_ALFA_EVENTS2}(STEREOTYPE,CLASS_NAME) ");
						instCountDB.ExecuteSql($"CREATE INDEX {TMP_ALFA_EVENTS2}_I2 ON {TMP_ALFA_EVENTS2}(OBJECT) ");

						sMessage = string.Format(Tr.Translate(AlfaLog.ADIF_READING_OBJECTIMAGE.GetDescription()));
						WriteDebug(sMessage);

						bWillInsert = false;

						// Object images depend on class settings, and settings are looked up per
						// "Class:Stereotype" name. So images are built once per distinct
						// class/stereotype pair.
						sql = "SELECT  CLASS_NAME, STEREOTYPE FROM " + TMP_ALFA_EVENTS2 + " GROUP BY CLASS_NAME, STEREOTYPE";
						ds = ms.GetDataSetSql(sql);
						if (ds.Count > 0)
						{
							for (int i = 0; i < ds.Count; i++)
							{
								string sClassName = ds.GetString(i, "CLASS_NAME");
								string sStereotypes = ds.GetString(i, "STEREOTYPE");
								AlfaClass aClass = Cntx.FindClassByName(sClassName);
								if (!string.IsNullOrEmpty(sStereotypes))
								{
									sClassName = sClassName + ":" + sStereotypes;
								}

								// we must get Non localizable columns 

								AlfaClassSettings classSettings = Cntx.GetClassSettings(sClassName);
								AlfaStrArray imgProps;

								if (classSettings == null)
								{
									imgProps = new AlfaStrArray("Name", ",");
								}
								else
								{
									imgProps = new AlfaStrArray(classSettings.ImageProperties, ",");
								}

								string sObjectImage = "";

								// Properties missing on the class are skipped. Each found property
								// is appended with a space. For properties Name then Version, the
								// expression becomes CONCAT(CONCAT(C.<Name column>,' '),
								// C.<Version column>), and translated columns are wrapped in the
								// same ISNULL fallback as above.
								for (int n = 0; n < imgProps.Count; n++)
								{
									// we look for class property
									AlfaProperty aProp = aClass.GetProperty(imgProps[n]);
									if (aProp != null)
									{
										if (bInstanceTranslation && aClass.EnableInstanceTranslation && aProp.IsTranslatable)
										{
											if (string.IsNullOrEmpty(sObjectImage))
											{
												sObjectImage = $" ISNULL(C.{aProp.TechName}_{CountLanguage},C.{aProp.TechName})";
											}
											else
											{
												sObjectImage = $"CONCAT(CONCAT({sObjectImage},' '), ISNULL(C.{aProp.TechName}_{CountLanguage},C.{aProp.TechName}))";
											}
										}
										else
										{
											if (string.IsNullOrEmpty(sObjectImage))
											{
												sObjectImage = "C." + aProp.TechName;
											}
											else
											{
												sObjectImage = $"CONCAT(CONCAT({sObjectImage},' '), C.{aProp.TechName})";
											}
										}
									}
								}

								// A class with no usable image property still gets an OBJECT_IMAGE
								// column, as NULL, so every statement into TMP_ALFA_EVENTS3 has
								// the same shape.
								if (!string.IsNullOrEmpty(sObjectImage))
								{
									sObjectImage = " CAST( " + sObjectImage + " AS VARCHAR(MAX)) AS OBJECT_IMAGE";
								}
								else
								{
									sObjectImage = " CAST(NULL AS VARCHAR(MAX)) AS OBJECT_IMAGE";
								}

								sql = "";

								// Same create-then-insert pattern as for TMP_ALFA_EVENTS2, now
								// adding OBJECT_IMAGE to every row.
								if (bWillInsert)
								{
									sql = sql + "INSERT INTO " + TMP_ALFA_EVENTS3 + " \r\n";
								}

								sql = sql + "SELECT T.*, " + sObjectImage + "\r\n";

								if (!bWillInsert)
								{
									sql = sql + " INTO " + TMP_ALFA_EVENTS3 + " \r\n";
								}

								sql = sql + $"FROM {TMP_ALFA_EVENTS2} T, {aClass.TechName} C \r\n";
								sql = sql + " WHERE C.REFSTR = T.OBJECT \r\n";
								sql = sql + " AND T.CLASS_NAME = '" + AlfaSql.GetSqlString(aClass.Name) + "'\r\n";
								// Rows without a stereotype must be matched with IS NULL, because
								// a comparison with NULL is never true.
								if (string.IsNullOrEmpty(sStereotypes))
								{
									sql = sql + " AND T.STEREOTYPE IS NULL \r\n";
								}
								else
								{
									sql = sql + " AND T.STEREOTYPE ='" + AlfaSql.GetSqlString(sStereotypes) + "' ";
								}
								instCountDB.ExecuteSql(sql);

								bWillInsert = true;
							}

							sMessage = string.Format(Tr.Translate(AlfaLog.ADIF_ADD_ROWNUM.GetDescription()));
							WriteDebug(sMessage);

							// The ORDER BY uses a constant expression, so the numbering follows no
							// column. It only gives each row a distinct number from 1 upward,
							// which the paged reads below rely on.
							sql = $" SELECT CAST(ROW_NUMBER() OVER (ORDER BY CAST(GETDATE() AS TIMESTAMP)) AS INT) AS ROWNUMBER, T.* INTO {TMP_ALFA_EVENTS4} FROM {TMP_ALFA_EVENTS3} T";
							instCountDB.ExecuteSql(sql);

							instCountDB.ExecuteSql($"CREATE INDEX {TMP_ALFA_EVENTS4}_I1 ON {TMP_ALFA_EVENTS4}(ROWNUMBER) ");

							sMessage = string.Format(Tr.Translate(AlfaLog.ADIF_GROUPFINDINGS.GetDescription()));
							WriteDebug(sMessage);

							// Pages run from LastRowNum to LastRowNum+ChunkSize-1, so with 500 the
							// reads cover 0–499, 500–999 and so on. Numbering starts at 1, so the
							// first page holds at most 499 rows. The loop ends at the first empty
							// page.
							int LastRowNum = 0;

							AlfaDataSet dsEvents = GetNextChunkOfInstances(LastRowNum, TMP_ALFA_EVENTS4, ChunkSize);
							while (dsEvents.Count > 0)
							{
								LastRowNum = LastRowNum + ChunkSize;

								for (int i = 0; i < dsEvents.Count; i++)
								{
									AlfaReference PersonRef = dsEvents.GetReference(i, "PERSON_REF");
									FindingData aFinding = new FindingData();

									aFinding.PreferredLanguage = dsEvents.GetString(i, "PREFERREDLANGUAGE");
									aFinding.FindingRef = dsEvents.GetReference(i, "FINDING_REF");
									aFinding.DataQualityRef = dsEvents.GetReference(i, "DATAQUALITYRULE");
									aFinding.DataQualityName = dsEvents.GetString(i, "DATAQUALITYNAME");
									aFinding.ObjectRef = dsEvents.GetReference(i, "OBJECT");
									string sBuffer = dsEvents.GetString(i, "TARGETPROPERTIES");
									string sBufferClasses = dsEvents.GetString(i, "TARGETCLASSES");
									aFinding.TargetProperties = new AlfaStrArray(sBuffer, "\r\n");
									aFinding.TargetClasses = new AlfaStrArray(sBufferClasses, "\r\n");
									aFinding.ObjectId = dsEvents.GetString(i, "OBJECT_ID");
									aFinding.RuleId = dsEvents.GetString(i, "RULE_ID");
									aFinding.LastScanDate = dsEvents.GetDate(i, "LASTSCANDATE");
									aFinding.Severity = dsEvents.GetString(i, "SEVERITY");

									// SEVERITY is parsed as a name of the severity enum. A value
									// that is not such a name sorts as 0.
									if (Enum.TryParse(aFinding.Severity, out DataQualityRulesManager.DataQualityRuleSeverity sevEnum))
									{
										aFinding.SeverityEnumId = (int)sevEnum;
									}
									else
									{
										aFinding.SeverityEnumId = 0;
									}

									aFinding.ClassId = dsEvents.GetInt(i, "CLASSID");
									aFinding.ObjectImage = dsEvents.GetString(i, "OBJECT_IMAGE");
									aFinding.PersonUserName = dsEvents.GetString(i, "USER_NAME");
									aFinding.PersonName = dsEvents.GetString(i, "NAME");
									aFinding.PersonFirstName = dsEvents.GetString(i, "FIRSTNAME");
									aFinding.PersonMail = dsEvents.GetString(i, "EMAIL");
									aFinding.ResolutionView = dsEvents.GetString(i, "RESOLUTIONVIEW");
									aFinding.Resolution = dsEvents.GetString(i, "RESOLUTION");

									aFinding.FullClassName = dsEvents.GetString(i, "CLASS_NAME");
									aFinding.FindingInstId = dsEvents.GetInt(i, "FINDING_INSTID");

									// FullClassName gets the same "Class:Stereotype" form used for
									// class settings, and FindResolutionView receives it later.
									string sStereotypes = dsEvents.GetString(i, "STEREOTYPE");
									if (!string.IsNullOrEmpty(sStereotypes))
									{
										aFinding.FullClassName = aFinding.FullClassName + ":" + sStereotypes;
									}

									// Findings are grouped by recipient. One list per person
									// reference collects every row for that person across all
									// pages.
									List<FindingData> myRecord = (List<FindingData>)htCollections[PersonRef];
									if (myRecord == null)
									{
										myRecord = new List<FindingData>();
									}

									myRecord.Add(aFinding);
									htCollections[PersonRef] = myRecord;
								}

								dsEvents = GetNextChunkOfInstances(LastRowNum, TMP_ALFA_EVENTS4, ChunkSize);
							}

							if (htCollections.Count > 0)
							{
								sMessage = string.Format(Tr.Translate(AlfaLog.ADIF_GENERATE_EMAILS_TMP.GetDescription()));
								WriteDebug(sMessage);
							}
						}
					}

					// Produces one email per person. CountFindings counts emails, not findings, so
					// a flush happens after every ChunkSize recipients.
					foreach (DictionaryEntry aEntry in htCollections)
					{
						AlfaReference aUser = (AlfaReference)aEntry.Key;

						if (AlfaReference.IsNullOrEmpty(aUser))
						{
							continue;
						}

						List<FindingData> myRecord = (List<FindingData>)aEntry.Value;
						if (myRecord == null || myRecord.Count == 0)
						{
							continue;
						}

						// A person reached through several roles, or through a role and as
						// responsible user, gets the same finding several times. Only the first
						// row per FindingRef is kept.
						List<FindingData> findingsToProcess = new List<FindingData>();
						List<AlfaReference> processedFindings = new List<AlfaReference>();
						foreach (FindingData aRow in myRecord)
						{
							AlfaReference findingRef = aRow.FindingRef;
							if (!AlfaReference.IsNullOrEmpty(findingRef))
							{
								if (!processedFindings.Contains(findingRef))
								{
									findingsToProcess.Add(aRow);
									processedFindings.Add(findingRef);
								}
							}
						}
						// Highest severity enum value first, then highest instance id first within
						// a severity. Together with the mail limit, this decides which five
						// findings are detailed.
						findingsToProcess = findingsToProcess.OrderByDescending(o => o.SeverityEnumId).ThenByDescending(o => o.FindingInstId).ToList();

						GenerateEmails(notificationAccount, findingsToProcess, aUser);

						CountFindings++;

						// Flush: register the buffered emails as insert commands and run them in
						// one batch. The finally resets the buffers and advances totalchunks even
						// when the batch fails, and it still records the chunk in updatedChunks.
						if (CountFindings >= ChunkSize)
						{
							try
							{
								if (allEmails.Count > 0)
								{
									RegisterEmailsCommand(emailBusClass);
								}

								AlfaModelSource.ExecuteNativeSqlDirect(instCountDB, commands, true);
							}
							finally
							{
								CountFindings = 0;
								allEmails.Clear();
								commands.Clear();
								updatedChunks.Add(totalchunks);
								totalchunks++;
							}
						}
					}

					// for incomplete chunks
					if (CountFindings > 0)
					{
						try
						{
							if (allEmails.Count > 0)
							{
								RegisterEmailsCommand(emailBusClass);
							}

							AlfaModelSource.ExecuteNativeSqlDirect(instCountDB, commands, true);
						}
						finally
						{
							CountFindings = 0;
							allEmails.Clear();
							commands.Clear();
							updatedChunks.Add(totalchunks);
							totalchunks++;
						}
					}

					// Only after every chunk is staged are the rows copied into the email bus
					// table.
					UpdateFromTmpTables();

				}
				catch (Exception ex)
				{
					sMessage = Tr.Translate(AlfaError.ADIF_ERRORS_NOTIFYDATAQUALITY.GetDescription());
					WriteError(sMessage + ":" + ex.Message);
				}
				finally
				{
					// Runs even after a failure, so the owner can drop any table that was created.
					TmpTablesToRemove.Add(TMP_ALFA_EVENTS);
					TmpTablesToRemove.Add(TMP_ALFA_EVENTS2);
					TmpTablesToRemove.Add(TMP_ALFA_EVENTS3);
					TmpTablesToRemove.Add(TMP_ALFA_EVENTS4);

					TmpTablesToRemove.Add(TMP_ALFA_EMAIL_BUS);
				}
			}
			finally
			{
				// This log line is written whether or not the run succeeded.
				sMessage = string.Format(Tr.Translate(AlfaLog.ADIF_REGISTER_EMAILS.GetDescription()));
				WriteInfo(sMessage);

				if (instCountDB != null)
				{
					instCountDB.Close();
					instCountDB = null;
				}
			}
		}

		/// <summary>
		/// Copies each staged chunk into the email bus table as PENDING mail with the database's
		/// current time and mandate mask 1. Every row gets the option string taken from the first
		/// registered email. Chunks 0 to totalchunks-1 that are missing from updatedChunks are
		/// skipped. The copy runs on the model source's main connection rather than on instCountDB.
		/// </summary>
		private void UpdateFromTmpTables()
		{
			if (updatedChunks.Count == 0)
			{
				return;
			}

			string sMessage = string.Format(Tr.Translate(AlfaLog.ADIF_FINISHED.GetDescription()));
			WriteDebug(sMessage);

			for (int i = 0; i < totalchunks; i++)
			{
				if (updatedChunks.Contains(i))
				{
					string sql = " INSERT INTO " + EMailManager.EMAIL_CLASS_NAME + " (REFSTR, INSTGUID, STATE,OCCURRENCE_TIME,MANDATEMASK,ALFA_INSTID ";
					sql = sql + ",SUBJECT,BODY,IS_HTML,TO_RECIPIENTS,CC_RECIPIENTS,BCC_RECIPIENTS,FROM_RECIPIENT,EMAIL_OPTIONS) ";
					sql = sql + $" SELECT REFSTR, INSTGUID, 'PENDING',{AlfaSql.GetDbDateTime(Cntx.ModelSource.Alias.DatabaseDriver)},1,ALFA_INSTID,"
						+ $" SUBJECT,BODY,IS_HTML,TO_RECIPIENTS,CC_RECIPIENTS,BCC_RECIPIENTS,FROM_RECIPIENT,N'{AlfaSql.GetSqlString(lastOverridenSettings)}'"
						+ $" FROM {TMP_ALFA_EMAIL_BUS} WHERE A_CHUNK = {i}";

					Cntx.ModelSource.DB.ExecuteSql(sql);
				}
			}
		}

		/// <summary>
		/// Turns the buffered emails into insert statements for the staging table. A block of
		/// instance ids is reserved for the email class, and email i gets id+i as ALFA_INSTID. Null
		/// entries are skipped, but they still use up their id.
		/// </summary>
		private void RegisterEmailsCommand(AlfaClass emailBusClass)
		{
			int id = Cntx.ModelSource.DB.ReserveInstanceId(emailBusClass.Id, allEmails.Count + 1);

			for (int i = 0; i < allEmails.Count; i++)
			{
				int tablePK = i + id;
				EMailInfo aEmail = allEmails[i];
				if (aEmail != null)
				{
					// The option string is read once per instance, from the first email that
					// reaches this point. It is then reused for all later chunks by
					// UpdateFromTmpTables.
					if (!bOverridenInitialized)
					{
						aEmail.ReadOverridenSettings(ms, true);
						lastOverridenSettings = aEmail.EmailOptions;
						bOverridenInitialized = true;
					}

					int IsHtmlInt = 0;
					if (aEmail.IsHtml)
					{
						IsHtmlInt = 1;
					}

					string fromAccount = aEmail.FromEMail;
					string toAccount = aEmail.ToEMail;
					// CC and BCC lists are joined with ';' and written as SQL NULL when they are
					// empty, rather than as an empty string.
					string cc = aEmail.CcEMails.ToDelimeterString(";");
					string bcc = aEmail.BccEMails.ToDelimeterString(";");

					string ccSql = "NULL";
					if (!string.IsNullOrEmpty(cc))
					{
						ccSql = "'" + AlfaSql.GetSqlString(cc) + "'";
					}

					string bccSql = "NULL";
					if (!string.IsNullOrEmpty(bcc))
					{
						bccSql = "'" + AlfaSql.GetSqlString(bcc) + "'";
					}

					// The body is stored in encrypted string form, not as the rendered text.
					string mailBody = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.EncryptDataToString(aEmail.Body, "", false);

					// REFSTR follows the "classId-instanceId-0" form that the findings query
					// splits on '-'. Class 57 with reserved id 1000 gives "57-1000-0" for the
					// first email and "57-1002-0" for the third.
					string tmpAlfaInstid = emailBusClass.Id.ToString() + "-" + tablePK.ToString() + "-0";
					string internalSql = $" INSERT INTO {TMP_ALFA_EMAIL_BUS}  (REFSTR, INSTGUID, ALFA_INSTID ";
					internalSql = internalSql + ",SUBJECT,BODY,IS_HTML,TO_RECIPIENTS,CC_RECIPIENTS,BCC_RECIPIENTS,FROM_RECIPIENT,A_CHUNK) VALUES ";
					internalSql = internalSql + $@"('{tmpAlfaInstid}','{AlfaGuid.New()}',{tablePK}";
					internalSql = internalSql + $@",'{AlfaSql.GetSqlString(aEmail.Subject)}',N'{AlfaSql.GetSqlString(mailBody)}',{IsHtmlInt},'{AlfaSql.GetSqlString(toAccount)}',{ccSql},{bccSql},'{AlfaSql.GetSqlString(fromAccount)}'";
					// The row is tagged with the current chunk number, which UpdateFromTmpTables
					// later selects by.
					internalSql = internalSql + $@",{totalchunks})";

					commands.Add(internalSql);
				}
			}
		}

		/// <summary>
		/// Fills the shared template for one recipient and renders it into ttcMailBody. The person
		/// fields come from the first finding, since every finding in the list belongs to the same
		/// person. At most MAX_NUMBER_FINDINGS_IN_MAIL findings are detailed, as an HTML table or
		/// as plain-text blocks depending on the template.
		/// </summary>
		private void AdaptEmailsSpecificUser(AlfaReference userRef, List<FindingData> findings)
		{
			// Specific User
			ttcMail.AddObjectPrefix(userRef, "Person");

			// General info
			ttcMail["UserName"] = findings[0].PersonUserName;
			ttcMail["Person:Name"] = findings[0].PersonName;
			ttcMail["Person:FirstName"] = findings[0].PersonFirstName;
			ttcMail["TotalFindings"] = findings.Count.ToString();

			AlfaStrArray findingDetails = new AlfaStrArray();
			AlfaDataSet dsViewResolver = new AlfaDataSet();
			dsViewResolver.ModelSource = Cntx.ModelSource;

			// Individual instances details
			for (int i = 0; i < findings.Count; i++)
			{
				// With the limit of 5, findings 0 to 4 are listed and the rest only count toward
				// TotalFindings.
				if (i == MAX_NUMBER_FINDINGS_IN_MAIL)
				{
					break;
				}

				FindingData findingData = findings[i];

				// resolution link
				string resolutionLink = "";
				// Resolution links are built only when the template contains Link:FindingDetails.
				// The rule's own view, written as "Type:Name", is used first. Otherwise a view is
				// searched from the finding's target properties and classes.
				if (bGenerateResolutionViewLinks)
				{
					if (!string.IsNullOrEmpty(findingData.ResolutionView))
					{
						var viewFields = findingData.ResolutionView.Split(':');
						if (viewFields.Length > 1 && Enum.TryParse(viewFields[0], out AlfaViewType aType))
						{
							if (aType != AlfaViewType.None)
							{
								AlfaReference objRef = findingData.ObjectRef;
								resolutionLink = GetLink(aType, viewFields[1], objRef);
							}
						}
					}
					else
					{
						if (dsViewResolver.FindResolutionView(findingData.ObjectRef, findingData.TargetProperties, findingData.TargetClasses, true, out AlfaViewType aType, out string viewName, out string viewParams, findingData.FullClassName))
						{
							AlfaReference objRef = findingData.ObjectRef;
							AlfaLocalVars viewVars = new AlfaLocalVars();
							// View parameters arrive as "name:value" pairs separated by '|'. So
							// "a:1|b:2" becomes local variables a=1 and b=2, and a pair without
							// ':' is ignored.
							var viewParamsArray = viewParams.Split("|", StringSplitOptions.None);
							foreach (string sPair in viewParamsArray)
							{
								var viewParamFields = sPair.Split(":", StringSplitOptions.None);
								if (viewParamFields.Length > 1)
								{
									viewVars.Add(viewParamFields[0], viewParamFields[1]);
								}
							}

							resolutionLink = GetLink(aType, viewName, objRef, "", viewVars);
						}
					}
				}

				if (ttcMail.IsHtml)
				{
					// The table header is added only before the first row, so a mail with no
					// findings gets neither header nor closing tag.
					if (findingDetails.Count == 0)
					{
						findingDetails.Add("<table><tr>");
						findingDetails.Add("<th>" + WebUtility.HtmlEncode(Tr.Translate(AlfaUIControlTexts.RuleID.GetDescription())) + "</th>");
						findingDetails.Add("<th>" + WebUtility.HtmlEncode(Tr.Translate(AlfaUIControlTexts.ObjectID.GetDescription())) + "</th>");
						findingDetails.Add("<th>" + WebUtility.HtmlEncode(Tr.Translate(AlfaUIControlTexts.Object.GetDescription())) + "</th>");
						findingDetails.Add("<th>" + WebUtility.HtmlEncode(Tr.Translate(AlfaUIControlTexts.Severity.GetDescription())) + "</th>");
						findingDetails.Add("<th>" + WebUtility.HtmlEncode(Tr.Translate(AlfaUIControlTexts.ResolutionCaption.GetDescription())) + "</th>");
						findingDetails.Add("</tr>");
					}

					findingDetails.Add("<tr>");
					findingDetails.Add("<td>" + WebUtility.HtmlEncode(findingData.RuleId) + "</td>");
					findingDetails.Add("<td>" + WebUtility.HtmlEncode(findingData.ObjectId) + "</td>");
					findingDetails.Add("<td>" + WebUtility.HtmlEncode(findingData.ObjectImage) + "</td>");
					findingDetails.Add("<td>" + WebUtility.HtmlEncode(Tr.TranslateMM(findingData.Severity)) + "</td>");
					// With a link, the resolution text becomes the anchor text, falling back to
					// the HereLink caption. Without a link, the translated resolution text is
					// shown as plain text.
					if (!string.IsNullOrEmpty(resolutionLink))
					{
						string aBuffer = "";
						string sRes = findingData.Resolution;
						if (string.IsNullOrEmpty(sRes))
						{
							sRes = AlfaUIControlTexts.HereLink.GetDescription();
						}

						aBuffer = string.Format("<a href=\"{0}\">{1}</a>", resolutionLink, WebUtility.HtmlEncode(Tr.Translate(sRes)));
						findingDetails.Add("<td>" + aBuffer + "</td>");
					}
					else
					{
						findingDetails.Add("<td>" + WebUtility.HtmlEncode(Tr.TranslateMM(findingData.Resolution)) + "</td>");
					}
					findingDetails.Add("</tr>");
				}
				else
				{
					findingDetails.Add("- " + Tr.Translate(AlfaUIControlTexts.RuleID.GetDescription()) + ": " + findingData.RuleId);
					findingDetails.Add("- " + Tr.Translate(AlfaUIControlTexts.ObjectID.GetDescription()) + ": " + findingData.ObjectId);
					findingDetails.Add("- " + Tr.Translate(AlfaUIControlTexts.Object.GetDescription()) + ": " + findingData.ObjectImage);
					findingDetails.Add("- " + Tr.Translate(AlfaUIControlTexts.Severity.GetDescription()) + ": " + Tr.TranslateMM(findingData.Severity));
					if (!string.IsNullOrEmpty(resolutionLink))
					{
						string sRes = findingData.Resolution;
						if (string.IsNullOrEmpty(sRes))
						{
							sRes = AlfaUIControlTexts.HereLink.GetDescription();
						}

						findingDetails.Add("- " + Tr.Translate(sRes) + ": " + resolutionLink);
					}
					else
					{
						findingDetails.Add("- " + Tr.Translate(AlfaUIControlTexts.ResolutionCaption.GetDescription()) + ": " + Tr.TranslateMM(findingData.Resolution));
					}
					findingDetails.Add("");
				}
			}

			if (ttcMail.IsHtml && findingDetails.Count > 0)
			{
				findingDetails.Add("</table>");
			}

			// The same detail text is offered under three placeholder forms, so a template can
			// reference any of them.
			ttcMail["FindingDetails"] = findingDetails.ToText();
			ttcMail["HtmlEncoded:FindingDetails"] = findingDetails.ToText();
			ttcMail["Link:FindingDetails"] = findingDetails.ToText();

			// The overview link is only built when the template text asks for it. In HTML it
			// becomes an anchor with the HereLink caption.
			if (ttcMail.Text.Contains("Link:LinkToUserFindingsView"))
			{
				string viewName = "USER_NotifiedDataQualityFindings";
				string link = GetLink(AlfaViewType.SimpleFrame, viewName);
				if (!ttcMail.IsHtml)
				{
					ttcMail["Link:LinkToUserFindingsView"] = link;
				}
				else
				{
					ttcMail["Link:LinkToUserFindingsView"] = string.Format("<a href=\"{0}\">{1}</a>", link, WebUtility.HtmlEncode(Tr.Translate(AlfaUIControlTexts.HereLink.GetDescription())));
				}
			}

			ttcMailBody = ttcMail.Convert();
		}

		/// <summary>
		/// Links are absolute: the web server address read in RescanViolatedRules is prepended to
		/// the navigation path. So this works only after that address is set.
		/// </summary>
		private string GetLink(AlfaViewType linkTargetType, string linkTargetName, AlfaReference aRef = null, string parameters = "", AlfaLocalVars localVars = null, bool bReadOnly = false, string aGlobals = "")
		{
			string link = webServer + AlfaHtmlOperation.CreateViewNavigationLink(ms, linkTargetType, linkTargetName, aRef, parameters, localVars, bReadOnly, aGlobals);
			return link;
		}

		/// <summary>
		/// Queues one message for a person. Recipient, subject, format and body come from the first
		/// finding and from the template just rendered, so AdaptEmailsSpecificUser must run
		/// immediately before the message is built.
		/// </summary>
		private void GenerateEmails(string fromAccount, List<FindingData> findings, AlfaReference aUserRef)
		{
			if (findings == null || findings.Count == 0)
			{
				return;
			}

			string body = "";
			AdaptEmailsSpecificUser(aUserRef, findings);
			body = ttcMailBody;

			EMailInfo mailMessage = new EMailInfo();
			mailMessage.FromEMail = fromAccount;
			mailMessage.ToEMail = findings[0].PersonMail;
			mailMessage.Subject = ttcMail.Caption;
			mailMessage.IsHtml = ttcMail.IsHtml;
			mailMessage.Body = body;

			allEmails.Add(mailMessage);
		}

		/// <summary>
		/// Loads the DataQualityRuleNotification template and aborts the run when the converter
		/// reports it as "Unknown". The flags set here decide later whether resolution links are
		/// built.
		/// </summary>
		private void GenerateInitialMailTemplates()
		{
			SolutionOptionsManager.GetOptions(ms.Context);
			string subjectName = "DataQualityRuleNotification";

			ttcMail = new TextTemplateConverter(ms.Context.ModelSource, subjectName);
			if (ttcMail.GetTextTemplateName() == "Unknown")
			{
				throw new AlfaCoreException(string.Format(Tr.Translate(AlfaError.ADIF_MAILTEMPLATE_EMPTY.GetDescription()), subjectName));
			}

			bGenerateViewLink = ttcMail.Text.Contains("Link:LinkToUserFindingsView");
			bGenerateResolutionViewLinks = ttcMail.Text.Contains("Link:FindingDetails");
		}

		/// <summary>
		/// Returns rows numbered from lastRowNum to lastRowNum+chunk-1 inclusive. lastRowNum 500
		/// with chunk 500 reads rows 500 to 999.
		/// </summary>
		private AlfaDataSet GetNextChunkOfInstances(int lastRowNum, string tableName, int chunk)
		{
			int nextFinalRowNum = lastRowNum + chunk - 1;
			string sql = $"SELECT * FROM {tableName} WHERE ROWNUMBER BETWEEN {lastRowNum} AND {nextFinalRowNum} ";
			AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);

			return ds;
		}

		/// <summary>
		/// On Oracle, the date is written as a literal converted with TO_DATE and a 24-hour mask.
		/// Every other driver uses the library's own formatting.
		/// </summary>
		private string GetDateTimeSql(DateTime aDate, AlfaDbDriverType type)
		{
			switch (type)
			{
				case AlfaDbDriverType.Oracle:
					string sMask = "YYYY-MM-DD HH24:mi:ss";
					string dateFormat = aDate.ToString("yyyy-MM-dd HH:mm:ss");

					return $" TO_DATE('{dateFormat}', '{sMask}') ";
						
				default:
					return AlfaSql.GetDateTimeSql(aDate, type);
			}
		}
	}
	#endregion
}
