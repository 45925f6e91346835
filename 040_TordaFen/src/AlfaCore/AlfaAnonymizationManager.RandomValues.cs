/*
 * Anonymizes personal data, both one value at a time in memory and across whole audit tables with
 * SQL. AnonymizeValueTr and AnonymizeRichTextValue rewrite a single translated or rich-text value
 * in place, depending on its AnonymizationType. CreateRandomTextsTable and
 * CreateRandomStringsTable fill the TEXT_TABLE and STRING_TABLE pools of replacement text. These
 * tables must exist before AnonymizeAudit runs, because its randomize path,
 * UpdateTextFieldWithRandomValue, joins each column against one of them. AnonymizeAudit works one
 * property at a time, in ALFA_INSTID chunks, and builds separate SQL for SQL Server and for other
 * drivers. It reads the shared chunkSize, rand and personRefsToAnonymize members, and sets
 * chunkSize itself.
 */
using QuanoLix;
using MailKit.Security;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using MailKit;
using static QuanoLix.AlfaTurboLoader;

namespace AlfaCore
{
	public partial class AlfaAnonymizationManager : AlfaExecutable, QuanoLix.IAlfaAnonymizationManager, System.IDisposable
	{
		/// <summary>
		/// Returns the translation of aVal for baseCulture and changes its Datum in place, so the
		/// caller gets the same object with the new value. It returns that translation unchanged
		/// when the class or property is not translatable, the type is ToBeLeftUnchanged, or the
		/// value is undefined. If aVal is null it returns null.
		/// </summary>
		public AlfaTrValue AnonymizeValueTr(AlfaClass aClass, AlfaProperty aProperty, int baseCulture, AlfaValue aVal, QuanoLix.AnonymizationType anonymType, QuanoLix.AlfaReference aRef, bool bAudit)
		{
			AlfaTrValue aTrVal = null;

			if (aVal != null)
				aTrVal = aVal.GetTranslation(baseCulture);
			else
				return aTrVal;

			// A non-translatable property has no per-culture copy to anonymize, so the base value
			// is handed back untouched.
			if (!aClass.EnableInstanceTranslation || !aProperty.IsTranslatable)
				return aTrVal; //Not multi-culture instance	

			if (anonymType == AnonymizationType.ToBeLeftUnchanged)
				return aTrVal;

			if (aTrVal == null || !aTrVal.Defined())
				return aTrVal; //attribute is not defined so no translation needed

			string refStr = "";
			string aValStr = aTrVal.Datum.ToString();

			// The key replacement is cut to the property size. For example, a 20-character
			// reference string with Size 12 keeps only its first 12 characters.
			if (anonymType == AnonymizationType.ToBeReplacedByKey)
			{
				refStr = aRef.ToString();

				if (refStr.Length > aProperty.Size)
					refStr = refStr.Substring(0, aProperty.Size);
				aTrVal.Datum = refStr;
				return aTrVal;
			}

			if (anonymType == AnonymizationType.ToBeNullified)
			{
				aTrVal.Datum = null;
				return aTrVal;
			}

			if (anonymType == AnonymizationType.ToBeRandomized)
			{
				// The last argument joins the class id and the property name into one string, for
				// example a class id and "Email" giving "<id>Email".
				refStr = this.GetRandomTextForProperty(aValStr, aProperty.Type, bAudit, aRef.ClassId.ToString() + aProperty.Name);

				aTrVal.Datum = refStr;
				return aTrVal;
			}
			return aTrVal;
		}

		/// <summary>
		/// This is the rich-text counterpart of AnonymizeValueTr. It reads the value through
		/// GetRichTrValue using the default or configured culture code, and it applies no class or
		/// property translatability check.
		/// </summary>
		public AlfaTrValue AnonymizeRichTextValue(AlfaProperty aProperty, int baseCulture, AlfaValue aVal, AnonymizationType anonymType, QuanoLix.AlfaReference aRef, bool bAudit)
		{           
			AlfaTrValue aTrVal = null;

			// Unlike AnonymizeValueTr, this returns null rather than the current translation when
			// the value is to be left unchanged.
			if (anonymType == AnonymizationType.ToBeLeftUnchanged)
				return aTrVal;
			// Only AlfaTextValue instances carry rich text. Any other value type yields null.
			AlfaTextValue aTextVal = aVal as AlfaTextValue;
			if (aTextVal == null)
				return aTrVal;
			aTrVal = aTextVal.GetRichTrValue(baseCulture, this.ms.MultiCultureManager.DefaultOrConfigCultureCode);
			if (aTrVal == null || !aTrVal.Defined())
				return aTrVal; //attribute is not defined so no translation needed
			
			string refStr = "";
			string aValStr = aTrVal.Datum.ToString();

			if (anonymType == AnonymizationType.ToBeReplacedByKey) {
				refStr = aRef.ToString();

				if (refStr.Length > aProperty.Size)
					refStr = refStr.Substring(0, aProperty.Size);
				aTrVal.Datum = refStr;

				return aTrVal;
			}

			if (anonymType == AnonymizationType.ToBeNullified) {
				aTrVal.Datum = null;
				return aTrVal;
			}

			if (anonymType == AnonymizationType.ToBeRandomized) {
				refStr = this.GetRandomTextForProperty(aValStr, aProperty.Type, bAudit, aRef.ClassId.ToString() + aProperty.Name);
				aTrVal.Datum = refStr;
				return aTrVal;
			}
			return aTrVal;
		}

		public string GetAnonymizedUserName(string userName)
		{
			return UsernameHandler.GetAnonymizedUserName(userName);
		}

		public string GetAnonymizedTechName(string tName)
		{
			return UsernameHandler.GetAnonymizedTechName(tName);
		}

		/// <summary>
		/// Builds the list of anonymization rules that will actually be applied to aClass. A rule
		/// is kept only if its property exists, is persistent, is String, Text, RichText or Email,
		/// has no EnumInfo, and is not ToBeLeftUnchanged. Rules whose property name no longer
		/// resolves are skipped silently.
		/// </summary>
		public PropertyAnonymizationInfoArray GetFinalAnonProperties(AlfaClass aClass)
		{
			PropertyAnonymizationInfoArray aAnonProperties = new PropertyAnonymizationInfoArray();

			for (int i = 0; i < aClass.PropertyAnonymization.Count; i++) {
				PropertyAnonymizationInfo aPropAnon = aClass.PropertyAnonymization.GetItemAt(i);
				string aPropName = aPropAnon.PropName;
				AlfaProperty aProp = aClass.GetProperty(aPropName);
				if (aProp != null && aProp.IsPersistent) {
					if (aProp.Type == QuanoLix.AlfaValueType.String
                    || aProp.Type == QuanoLix.AlfaValueType.Text                    
                    || aProp.Type == QuanoLix.AlfaValueType.RichText
					|| aProp.Type == QuanoLix.AlfaValueType.Email
                    || aProp.Type == QuanoLix.AlfaValueType.String) {
						// Enumerated properties are left out, so anonymization never writes free
						// text into a value restricted to a list.
						if (string.IsNullOrEmpty(aProp.EnumInfo) && aPropAnon.AnonymType != AnonymizationType.ToBeLeftUnchanged)
							aAnonProperties.Add(aPropAnon);
					}
				}
			}
			return aAnonProperties;
		}

		/// <summary>
		/// Checks a list of person references before running a full anonymization. A null or empty
		/// list returns without doing anything. Otherwise it throws if the Person class exists but
		/// is not marked for anonymization, or if every reference is excluded by UsernameHandler.
		/// Only after both checks does it call AnonymizeMM(true).
		/// </summary>
		public void AnonymizePersonRef(AlfaRefArray aRefs)
		{
			try {
				if (aRefs == null || aRefs.Count == 0)
					return;

				// If no Person class is found, the configuration check is skipped and the
				// exclusion count still runs.
				AlfaClass aClass = ms.FindClassByName("Person");
				if (aClass != null && !aClass.ShouldBeAnonymized)
					throw new AlfaCoreException(Tr.Translate("The class PERSON is not configured to anonymize data."));

				// Only the count matters here. One non-excluded reference out of many is enough to
				// continue.
				int selectedUsersCount = 0;
				for (int i = 0; i < aRefs.Count; i++) {
					if (UsernameHandler.IsUserRefExcluded(aRefs[i].ToString()) == false)
						selectedUsersCount++;
				}

				if (selectedUsersCount == 0)
					throw new AlfaCoreException(Tr.Translate("Users are configured to be excluded from anonymization"));

				AnonymizeMM(true);
			} catch (Exception ex) {
				throw ex;
			}
		}

		/// <summary>
		/// Makes sure TEXT_TABLE exists and holds generated sentence text, one row per AROWNUM. A
		/// newly created table is always filled. An existing table is refilled only when
		/// regenerateTexts is set and it currently holds fewer than TEXT_TABLE_RECORDS rows, in
		/// which case its rows are deleted first.
		/// </summary>
		public void CreateRandomTextsTable(bool regenerateTexts)
		{
			// create table and add TEXT_TABLE_RECORDS words
			string sqlStr = "";

			bool bDoTexts = regenerateTexts;
			bool noDelete = false;

			if (ms.DB.IsTableInDatabase(TEXT_TABLE) == false) {
				string sqlCommand = "CREATE TABLE " + TEXT_TABLE + "(\r\n" + 
										"AROWNUM " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ", \r\n" +
										"TEXT " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true) + ")";
				ms.DB.ExecuteSql(sqlCommand);
				bDoTexts = true;
			} else if (regenerateTexts) {
				// When the count query returns nothing, bDoTexts stays false and the existing rows
				// are kept.
				AlfaNativeSql af = new AlfaNativeSql("SELECT COUNT(1) AS NUM FROM " + TEXT_TABLE);
				AlfaDataSet ds = ms.GetDataSetSql(af);
				bDoTexts = false;
				if (!AlfaDataSet.IsNullOrEmpty(ds) && ds.Count > 0 && ds.GetInt(0, "NUM") < TEXT_TABLE_RECORDS)
					noDelete = true;

				if (noDelete) {
					sqlStr = "DELETE FROM " + TEXT_TABLE + " ";
					ms.ExecuteNativeSqlDirect(sqlStr, true);
					bDoTexts = true;
				}
			}
			if (bDoTexts) {
				// Rows are numbered 0 through TEXT_TABLE_RECORDS inclusive, and
				// UpdateTextFieldWithRandomValue matches on these numbers.
				for (int i = 0; i <= TEXT_TABLE_RECORDS; i++) {
					string txt = LoremIpsum(1, 10, 1, 5, 3, true);
					sqlStr = "INSERT INTO " + TEXT_TABLE + " (TEXT, AROWNUM) VALUES ('" + txt + "'," + i.ToString() + ")";		

					ms.ExecuteNativeSqlDirect(sqlStr, true);
				}
			}		
		}


		/// <summary>
		/// Recreates TMP_ANON_USER_TABLE empty on every call, with USER_TEXT and RANDOM string
		/// columns of 260 characters. Any rows from an earlier run are lost.
		/// </summary>
		public void CreatePersonRefsTable()
		{
			string sqlCommand = "CREATE TABLE " + TMP_ANON_USER_TABLE + "(\r\n" +
									"USER_TEXT " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 260, true) + ", \r\n" +
									"RANDOM " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 260, true) + ")";
			// A leftover table under the older fixed name is dropped as well, so only the current
			// table remains.
			string oldTmpTable = "ALFA_TMP_ANON_USER";
			if (ms.DB.IsTableInDatabase(oldTmpTable)) {
				string sqlClearTables_L = "DROP TABLE " + oldTmpTable;
				ms.DB.ExecuteSql(sqlClearTables_L);
			}

			if (ms.DB.IsTableInDatabase(TMP_ANON_USER_TABLE)) {
				string sqlClearTables_L = "DROP TABLE " + TMP_ANON_USER_TABLE;
				ms.DB.ExecuteSql(sqlClearTables_L);
			}

			ms.DB.ExecuteSql(sqlCommand);

			// A failure to create the USER_TEXT index is only logged at debug level. The table
			// stays usable, just without the index.
			try {
				string sqlCreateIndex = "CREATE INDEX " + TMP_ANON_USER_TABLE + "1 ON " + TMP_ANON_USER_TABLE + "(USER_TEXT)";
				ms.DB.ExecuteSql(sqlCreateIndex);
			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.Anonymization, ex.Message, ex);
			}
		}

		/// <summary>
		/// Works like CreateRandomTextsTable for STRING_TABLE, with the same create and refill
		/// rules. Each row instead holds exactly 4000 characters taken only from a-z, A-Z and 0-9.
		/// </summary>
		public void CreateRandomStringsTable(bool regenerateTexts)
		{
			// create table and add string words
			string sqlStr = "";

			bool bDoTexts = regenerateTexts;
			bool noDelete = false;

			if (ms.DB.IsTableInDatabase(STRING_TABLE) == false) {
				string sqlCommand = "CREATE TABLE " + STRING_TABLE + "(\r\n" +
										"AROWNUM " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ", \r\n" +
										"TEXT " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true) + ")";
				ms.DB.ExecuteSql(sqlCommand);
				bDoTexts = true;
			} else if (regenerateTexts) {
				AlfaNativeSql af = new AlfaNativeSql("SELECT COUNT(1) AS NUM FROM " + STRING_TABLE);
				AlfaDataSet ds = ms.GetDataSetSql(af);
				bDoTexts = false;
				if (!AlfaDataSet.IsNullOrEmpty(ds) && ds.Count > 0 && ds.GetInt(0, "NUM") < TEXT_TABLE_RECORDS)
					noDelete = true;

				if (noDelete) {
					sqlStr = "DELETE FROM " + STRING_TABLE + " ";
					ms.ExecuteNativeSqlDirect(sqlStr, true);
					bDoTexts = true;
				}
			}
			if (bDoTexts) {
				for (int i = 0; i <= TEXT_TABLE_RECORDS; i++) {
					String txt = "";

					int stringSize = 4000;
					// Each pass appends a 128-character password and strips anything that is not a
					// letter or a digit, so one pass can add fewer than 128 characters. The loop
					// repeats until at least 4000 remain, and the extra is cut off below.
					while (txt.Length < stringSize) {
						txt += GeneratePassword(128, 0);
						txt = Regex.Replace(txt, "[^a-zA-Z0-9]", match => "");
					}
					if (stringSize < txt.Length)
						txt = txt.Substring(0, stringSize);
					sqlStr = "INSERT INTO " + STRING_TABLE + " (TEXT, AROWNUM) VALUES ('" + txt + "'," + i.ToString() + ")";
					ms.ExecuteNativeSqlDirect(sqlStr, true);
				}
			}
		}

		/// <summary>
		/// Anonymizes the audit table of aClass in place, one anonymizable and auditable property
		/// at a time. Rows are handled in ALFA_INSTID ranges when total exceeds maxChunkSize, and
		/// in a single unfiltered pass otherwise. Nothing runs unless the class is audited, total
		/// is positive and at least one property survives GetFinalAnonProperties.
		/// </summary>
		public void AnonymizeAudit(AlfaClass aClass, int total)
		{
                        
			PropertyAnonymizationInfoArray aAnonProps = this.GetFinalAnonProperties(aClass);
			// These are the cultures that have their own translated columns. The default culture
			// is excluded because it lives in the base column.
			AlfaIntArray AllCultures = new AlfaIntArray();
			for (int i = 0; i < ms.MultiCultureManager.MMCultures.Count; i++) {
				if (ms.MultiCultureManager.MMCultures[i].IsInstTrans && !ms.MultiCultureManager.MMCultures[i].IsDefault) {
					AllCultures.Add(ms.MultiCultureManager.MMCultures[i].BaseCulture);
				}
			}
			if (aClass.Audit) {
				if (total > 0) {     

					int startAtChunk = 0;
					// A chunkSize of 0 means no ID range filter. It also drives the single-pass
					// case of the loop below.
					chunkSize = 0;

					if (total > maxChunkSize)
						chunkSize = maxChunkSize;

					if (aAnonProps == null || aAnonProps.Count == 0)
						return;

					bool bOpenTrans = false;

					// bOpenTrans is passed as true only when SomePersonRefsToAnonymize is false.
					if (!SomePersonRefsToAnonymize)
						bOpenTrans = true;

					// One random offset is drawn per call and shared by every property and chunk.
					// Within a call, equal first and last characters therefore always pick the
					// same pool row.
					int randomNumber = rand.Next(TEXT_TABLE_RECORDS - 1);

					for (int i = 0; i < aAnonProps.Count; i++) {
						AlfaProperty aProp = aClass.GetProperty(aAnonProps[i].PropName);
						if (aProp != null && aProp.Auditable) {
							int maxId = 0;
							int minId = -1; //id row of the first rec in the set
							startAtChunk = 0;
							string filter = "";							
							// Chunks for which GetMaxIdNextChunk reports maxId -1 are skipped,
							// moving forward by chunkSize until startAtChunk reaches total.
							if (chunkSize > 0) {
								GetMaxIdNextChunk(startAtChunk, chunkSize, aClass.AuditTableName, aClass.DBFieldName(aProp), out minId, out maxId);
								while (maxId == -1 && startAtChunk < total) {
									startAtChunk += chunkSize;
									GetMaxIdNextChunk(startAtChunk, chunkSize, aClass.AuditTableName, aClass.DBFieldName(aProp), out minId, out maxId);
								}
							}
							// In the unchunked case maxId starts at 0 and minId at -1. The
							// chunkSize <= 0 test lets exactly one pass run, and maxId is then set
							// to -1 to end the loop.
							while (maxId > -1)
							{
								if (minId <= maxId || chunkSize <= 0) {
									if (chunkSize > 0) {
										filter = " AND ALFA_INSTID BETWEEN " + minId.ToString() + " AND " + maxId.ToString() + "";
									}
																		
									// For Person, rows of persons flagged
									// EXCLUDEDFROMANONYMIZATION = 1 are never touched. When a
									// person list is set, only those REFSTR values are changed.
									if (aClass.Name == "Person") {
										
										filter += " AND REFSTR NOT IN (SELECT REFSTR FROM PERSON WHERE EXCLUDEDFROMANONYMIZATION = 1 ) ";
										if (SomePersonRefsToAnonymize)
											filter += " AND REFSTR IN " + personRefsToAnonymize.ToString_NativeSql();
									}
									
									if (aAnonProps[i].AnonymType == AnonymizationType.ToBeReplacedByKey) {
										string newVal = "REFSTR";
										// Both forms keep the first Size characters. SQL Server
										// SUBSTRING starting at 0 with length Size+1 returns Size
										// characters, so for Size 10 a 36-character REFSTR becomes
										// its first 10 characters, the same as SUBSTR(REFSTR, 1,
										// 10).
										if (aProp.Type == AlfaValueType.String) {
											if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
												newVal = " SUBSTRING(REFSTR, 0, " + aProp.Size.ToString() + "+1) ";
											else
												newVal = " SUBSTR(REFSTR, 1, " + aProp.Size.ToString() + ") ";
										}

										string aSqlStr = "UPDATE " + aClass.AuditTableName + " SET " + aClass.DBFieldName(aProp) + "=" + newVal + " WHERE " + aClass.DBFieldName(aProp) + " IS NOT NULL ";

										aSqlStr += filter;
										ms.ExecuteNativeSqlDirect(aSqlStr, bOpenTrans);

										// The rich-text columns of the default culture and of each
										// translated culture get the same REFSTR-based value as
										// the base column.
										if (aClass.GetEffectiveHasRichText(aProp)) {
											List<int> cults = new List<int>();
											cults.Add(ms.MultiCultureManager.DefaultOrConfigCultureCode);
											if (aClass.EnableInstanceTranslation && aProp.IsTranslatable) {
												for (int j = 0; j < AllCultures.Count; j++)
													cults.Add(AllCultures[j]);
											}

											for (int j = 0; j < cults.Count; j++) {
												string colName = AlfaTranslationManager.GetDBColName(ms.MultiCultureManager.DefaultOrConfigCultureCode, cults[j], aProp, true); // include the rich text part

												aSqlStr = "UPDATE " + aClass.AuditTableName + " SET " + colName + "=" + newVal + " WHERE " + colName + " IS NOT NULL ";
												aSqlStr += filter;
												ms.ExecuteNativeSqlDirect(aSqlStr, bOpenTrans);
											}
										}


										// Translated columns are named as the base column plus "_"
										// and the culture code, for example FIELD_1036.
										if (aClass.EnableInstanceTranslation && aProp.IsTranslatable) {
											for (int j = 0; j < AllCultures.Count; j++) {
												aSqlStr = "UPDATE " + aClass.AuditTableName + " SET " + aClass.DBFieldName(aProp) + "_" + AllCultures[j].ToString() + "=" + newVal + " WHERE " + aClass.DBFieldName(aProp) + "_" + AllCultures[j].ToString() + " IS NOT NULL ";
												aSqlStr += filter;
												ms.ExecuteNativeSqlDirect(aSqlStr, bOpenTrans);

											}
										}
									} else if (aAnonProps[i].AnonymType == AnonymizationType.ToBeNullified) {
										string aSqlStr = "UPDATE " + aClass.AuditTableName + " SET " + aClass.DBFieldName(aProp) + "=NULL WHERE " + aClass.DBFieldName(aProp) + " IS NOT NULL ";									
										aSqlStr += filter;
										ms.ExecuteNativeSqlDirect(aSqlStr, bOpenTrans);


										if (aClass.GetEffectiveHasRichText(aProp)) {
											List<int> cults = new List<int>();
											cults.Add(ms.MultiCultureManager.DefaultOrConfigCultureCode);
											if (aClass.EnableInstanceTranslation && aProp.IsTranslatable) {
												for (int j = 0; j < AllCultures.Count; j++)
													cults.Add(AllCultures[j]);
											}

											for (int j = 0; j < cults.Count; j++) {
												string colName = AlfaTranslationManager.GetDBColName(ms.MultiCultureManager.DefaultOrConfigCultureCode, cults[j], aProp, true); // include the rich text part

												aSqlStr = "UPDATE " + aClass.AuditTableName + " SET " + colName + "=NULL WHERE " + colName + " IS NOT NULL ";
												aSqlStr += filter;
												ms.ExecuteNativeSqlDirect(aSqlStr, bOpenTrans);
											}
										}


										if (aClass.EnableInstanceTranslation && aProp.IsTranslatable) {
											for (int j = 0; j < AllCultures.Count; j++) {
												aSqlStr = "UPDATE " + aClass.AuditTableName + " SET " + aClass.DBFieldName(aProp) + "_" + AllCultures[j].ToString() + "=NULL WHERE " + aClass.DBFieldName(aProp) + "_" + AllCultures[j].ToString() + " IS NOT NULL ";
												aSqlStr += filter;
												ms.ExecuteNativeSqlDirect(aSqlStr, bOpenTrans);

											}
										}									
									}
									else if (aAnonProps[i].AnonymType == AnonymizationType.ToBeRandomized) {
										// Randomization is handed off with the same filter and
										// offset, so it covers exactly the rows chosen for this
										// chunk.
										UpdateTextFieldWithRandomValue(aClass, aProp, true, filter, bOpenTrans, AllCultures, randomNumber);	
									}
									// The next range starts just after the current maxId. If
									// chunking is on, GetMaxIdNextChunk recomputes both bounds.
									startAtChunk += chunkSize;
									minId = maxId+1;
									if (chunkSize > 0) {
										GetMaxIdNextChunk(startAtChunk, chunkSize, aClass.AuditTableName, aClass.DBFieldName(aProp), out minId, out maxId);
										while (maxId == -1 && startAtChunk < total) {
											startAtChunk += chunkSize;											
											GetMaxIdNextChunk(startAtChunk, chunkSize, aClass.AuditTableName, aClass.DBFieldName(aProp), out minId, out maxId);
										}
									}
									else {
										maxId = -1;
									}
								}
								else
									break;
								
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces every non-null value of one column, and of its rich-text and translated
		/// columns, with text from TEXT_TABLE (for Text properties) or STRING_TABLE (for all other
		/// types). The pool row is chosen from randomNumber plus the character codes of the value's
		/// first and last characters, modulo TEXT_TABLE_RECORDS. bUpdateAudit selects the audit
		/// table or the main table.
		/// </summary>
		private void UpdateTextFieldWithRandomValue(AlfaClass aClass, AlfaProperty aProperty, bool bUpdateAudit, string aFilter, bool bOpenTrans, AlfaIntArray allCultures, int randomNumber)
		{
			List<int> cults = new List<int>();
			cults.Add(ms.MultiCultureManager.DefaultOrConfigCultureCode);
			if (aClass.EnableInstanceTranslation && aProperty.IsTranslatable) {
				for (int i = 0; i < allCultures.Count; i++)
					cults.Add(allCultures[i]);
			}

			String sqlStrU = "";
			string table = "";
			if (bUpdateAudit)
				table = aClass.AuditTableName;
			else
				table = aClass.DBTableName;

			string field = aClass.DBFieldName(aProperty);

			string tableNameTextSentences = "";
			bool useText = false;
			// useText is true for every type except Text. In that case the pool value is cut to
			// the original length, which keeps the result within the column size.
			if (aProperty.Type == AlfaValueType.Text) {
				tableNameTextSentences = TEXT_TABLE;
			} else {
				tableNameTextSentences = STRING_TABLE; // must truncate to avoid no room for string
				useText = true;
			}

			if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer) {
				sqlStrU = "";
				sqlStrU = sqlStrU + " UPDATE " + table + " \r\n";
				if (useText)
					sqlStrU = sqlStrU + " SET " + field + " = SUBSTRING(T.TEXT, 1, LEN(" + table + "." + field + "))\r\n";
				else
					sqlStrU = sqlStrU + " SET " + field + " = T.TEXT \r\n";
				sqlStrU = sqlStrU + " FROM " + tableNameTextSentences + " T\r\n";
				// For example, with randomNumber 100 and the value "Bob", the codes are 66 and 98,
				// so the row is 264 % TEXT_TABLE_RECORDS. With 200 records that would be row 64.
				sqlStrU = sqlStrU + " WHERE T.AROWNUM = ((" + randomNumber.ToString() + "+ ASCII(SUBSTRING(" + table + "." + field + ", 1, 1)) + ASCII(SUBSTRING(" + table + "." + field + ", LEN(" + table + "." + field + "), 1))) % " + TEXT_TABLE_RECORDS.ToString() +") \r\n";
				sqlStrU = sqlStrU + " AND " + table + "." + field + " IS NOT NULL\r\n";
				sqlStrU += aFilter;
				ms.ExecuteNativeSqlDirect(sqlStrU, bOpenTrans);
			} else {
				// Each temporary table name is "TMP" plus 15 GUID characters, 18 characters in
				// all. Fresh names keep separate calls from colliding.
				string tmpX4 = "TMP" + AlfaGuid.New().Replace("-", "").Substring(0, 15);
				string tmpX5 = "TMP" + AlfaGuid.New().Replace("-", "").Substring(0, 15);

				ms.DB.DeleteTableIfExists(tmpX4);
				ms.DB.DeleteTableIfExists(tmpX5);
				// create a temporary table with original string value and row identifier from the audit table

				sqlStrU = " CREATE TABLE " + tmpX4 + " AS \r\n";
				// This snapshot stores each row's ROWID, original value and length. The length is
				// needed to read the last character in the next step.
				sqlStrU += " SELECT ROWID AS RID, " + field + " AS DESCRIPTION , LENGTH(" + field + ") LEN1 \r\n";
				sqlStrU = sqlStrU + " FROM " + table + " \r\n";
				sqlStrU = sqlStrU + " WHERE " + field + " IS NOT NULL \r\n";
				sqlStrU += aFilter;
				ms.ExecuteNativeSqlDirect(sqlStrU, bOpenTrans);

				sqlStrU = " CREATE TABLE " + tmpX5 + " AS   \r\n";
				sqlStrU += " SELECT A.RID, T.TEXT\t\t  \r\n";
				sqlStrU = sqlStrU + " FROM " + tableNameTextSentences + " T, " + tmpX4 + " A\t\r\n";
				// This is the same row-selection formula as the SQL Server branch, written with
				// MOD and SUBSTR and computed from the snapshot instead of the live column.
				sqlStrU = sqlStrU + " WHERE T.AROWNUM = (MOD(" + randomNumber.ToString() + " + ASCII(SUBSTR(A.DESCRIPTION, 1, 1)) + ASCII(SUBSTR(A.DESCRIPTION, LEN1, 1))," + TEXT_TABLE_RECORDS.ToString() + "))\t \r\n";
				ms.ExecuteNativeSqlDirect(sqlStrU, bOpenTrans);

				sqlStrU = "";
				// The MERGE writes the chosen text back by matching on ROWID. The two temporary
				// tables are dropped again afterwards.
				sqlStrU = sqlStrU + " MERGE INTO " + table + " T1\t \r\n";
				sqlStrU = sqlStrU + " USING(SELECT * FROM " + tmpX5 + ") T2 \r\n";
				sqlStrU += " ON(T1.ROWID = T2.RID \r\n";
				sqlStrU += " )  \r\n";
				if (useText)
					sqlStrU = sqlStrU + " WHEN MATCHED THEN UPDATE SET T1." + field + " = SUBSTR(T2.TEXT,1,LENGTH(T1." + field + "))  \r\n";
				else
					sqlStrU = sqlStrU + " WHEN MATCHED THEN UPDATE SET T1." + field + " = T2.TEXT \r\n";				
				
				ms.ExecuteNativeSqlDirect(sqlStrU, bOpenTrans);

				ms.DB.DeleteTableIfExists(tmpX4);
				ms.DB.DeleteTableIfExists(tmpX5);
			}

			// clean the data from the properties that have rich text

			if (aClass.GetEffectiveHasRichText(aProperty)) {
				// Rich-text columns are handled for the default culture and for each translated
				// culture. The same row-selection formula runs on each column's own first and last
				// characters.
				for (int i = 0; i < cults.Count; i++) {
					field = AlfaTranslationManager.GetDBColName(ms.MultiCultureManager.DefaultOrConfigCultureCode, cults[i], aProperty, true); // include the rich text part

					if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer) {
						sqlStrU = "";
						sqlStrU = sqlStrU + " UPDATE " + table + " \r\n";
						if (useText)
							sqlStrU = sqlStrU + " SET " + field + " = SUBSTRING(T.TEXT, 1, LEN(" + table + "." + field + "))\r\n";
						else
							sqlStrU = sqlStrU + " SET " + field + " = T.TEXT \r\n";
						sqlStrU = sqlStrU + " FROM " + tableNameTextSentences + " T\r\n";
						sqlStrU = sqlStrU + " WHERE T.AROWNUM = ((" + randomNumber.ToString() + "+ ASCII(SUBSTRING(" + table + "." + field + ", 1, 1)) + ASCII(SUBSTRING(" + table + "." + field + ", LEN(" + table + "." + field + "), 1))) % " + TEXT_TABLE_RECORDS.ToString() + ") \r\n";
						sqlStrU = sqlStrU + " AND " + table + "." + field + " IS NOT NULL\r\n";
						sqlStrU += aFilter;
						ms.ExecuteNativeSqlDirect(sqlStrU, bOpenTrans);
					} else {
						string tmpX1 = "TMP" + AlfaGuid.New().Replace("-", "").Substring(0, 15);
						string tmpX2 = "TMP" + AlfaGuid.New().Replace("-", "").Substring(0, 15);

						ms.DB.DeleteTableIfExists(tmpX1);
						ms.DB.DeleteTableIfExists(tmpX2);
						// create a temporary table with original string value and row identifier from the audit table

						sqlStrU = " CREATE TABLE " + tmpX1 + " AS \r\n";
						sqlStrU += " SELECT ROWID AS RID, " + field + " AS DESCRIPTION , LENGTH(" + field + ") LEN1 \r\n";
						sqlStrU = sqlStrU + " FROM " + table + " \r\n";
						sqlStrU = sqlStrU + " WHERE " + field + " IS NOT NULL \r\n";
						sqlStrU += aFilter;
						ms.ExecuteNativeSqlDirect(sqlStrU, bOpenTrans);

						sqlStrU = " CREATE TABLE " + tmpX2 + " AS   \r\n";
						sqlStrU += " SELECT A.RID, T.TEXT\t\t  \r\n";
						sqlStrU = sqlStrU + " FROM " + tableNameTextSentences + " T, " + tmpX1 + " A\t\r\n";
						sqlStrU = sqlStrU + " WHERE T.AROWNUM = (MOD(" + randomNumber.ToString() + " + ASCII(SUBSTR(A.DESCRIPTION, 1, 1)) + ASCII(SUBSTR(A.DESCRIPTION, LEN1, 1))," + TEXT_TABLE_RECORDS.ToString() + "))\t \r\n";
						ms.ExecuteNativeSqlDirect(sqlStrU, bOpenTrans);

						sqlStrU = "";
						sqlStrU = sqlStrU + " MERGE INTO " + table + " T1\t \r\n";
						sqlStrU = sqlStrU + " USING(SELECT * FROM " + tmpX2 + ") T2 \r\n";
						sqlStrU += " ON(T1.ROWID = T2.RID \r\n";
						sqlStrU += " )  \r\n";
						if (useText)
							sqlStrU = sqlStrU + " WHEN MATCHED THEN UPDATE SET T1." + field + " = SUBSTR(T2.TEXT,1,LENGTH(T1." + field + "))  \r\n";
						else
							sqlStrU = sqlStrU + " WHEN MATCHED THEN UPDATE SET T1." + field + " = T2.TEXT  \r\n";
						
						ms.ExecuteNativeSqlDirect(sqlStrU, bOpenTrans);

						ms.DB.DeleteTableIfExists(tmpX1);
						ms.DB.DeleteTableIfExists(tmpX2);
					}
				}
			}

			// clean the data from the properties that are translatable
			if (aClass.EnableInstanceTranslation && aProperty.IsTranslatable) {
				// Each translated plain column, named FIELD_<culture>, gets the same treatment as
				// the base column. Its own value picks its pool row.
				for (int i = 0; i < allCultures.Count; i++) {
					field = aClass.DBFieldName(aProperty) + "_" + allCultures[i].ToString();

					if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer) {
						sqlStrU = "";
						sqlStrU = sqlStrU + " UPDATE " + table + " \r\n";
						if (useText)
							sqlStrU = sqlStrU + " SET " + field + " = SUBSTRING(T.TEXT, 1, LEN(" + table + "." + field + "))\r\n";
						else
							sqlStrU = sqlStrU + " SET " + field + " = T.TEXT \r\n";
						sqlStrU = sqlStrU + " FROM " + tableNameTextSentences + " T\r\n";
						sqlStrU = sqlStrU + " WHERE T.AROWNUM = ((" + randomNumber.ToString() + "+ ASCII(SUBSTRING(" + table + "." + field + ", 1, 1)) + ASCII(SUBSTRING(" + table + "." + field + ", LEN(" + table + "." + field + "), 1))) % " + TEXT_TABLE_RECORDS.ToString() + ") \r\n";
						sqlStrU = sqlStrU + " AND " + table + "." + field + " IS NOT NULL\r\n";
						sqlStrU += aFilter;
						ms.ExecuteNativeSqlDirect(sqlStrU, bOpenTrans);
					} else {
						string tmpX1 = "TMP" + AlfaGuid.New().Replace("-", "").Substring(0, 15);
						string tmpX2 = "TMP" + AlfaGuid.New().Replace("-", "").Substring(0, 15);

						ms.DB.DeleteTableIfExists(tmpX1);
						ms.DB.DeleteTableIfExists(tmpX2);
						// create a temporary table with original string value and row identifier from the audit table

						sqlStrU = " CREATE TABLE " + tmpX1 + " AS \r\n";
						sqlStrU += " SELECT ROWID AS RID, " + field + " AS DESCRIPTION , LENGTH(" + field + ") LEN1 \r\n";
						sqlStrU = sqlStrU + " FROM " + table + " \r\n";
						sqlStrU = sqlStrU + " WHERE " + field + " IS NOT NULL \r\n";
						sqlStrU += aFilter;
						ms.ExecuteNativeSqlDirect(sqlStrU, bOpenTrans);

						sqlStrU = " CREATE TABLE " + tmpX2 + " AS   \r\n";
						sqlStrU += " SELECT A.RID, T.TEXT\t\t  \r\n";
						sqlStrU = sqlStrU + " FROM " + tableNameTextSentences + " T, " + tmpX1 + " A\t\r\n";
						sqlStrU = sqlStrU + " WHERE T.AROWNUM = (MOD(" + randomNumber.ToString() + " + ASCII(SUBSTR(A.DESCRIPTION, 1, 1)) + ASCII(SUBSTR(A.DESCRIPTION, LEN1, 1))," + TEXT_TABLE_RECORDS.ToString() + "))\t \r\n";
						ms.ExecuteNativeSqlDirect(sqlStrU, bOpenTrans);

						sqlStrU = "";
						sqlStrU = sqlStrU + " MERGE INTO " + table + " T1\t \r\n";
						sqlStrU = sqlStrU + " USING(SELECT * FROM " + tmpX2 + ") T2 \r\n";
						sqlStrU += " ON(T1.ROWID = T2.RID \r\n";
						sqlStrU += " )  \r\n";
						if (useText)
							sqlStrU = sqlStrU + " WHEN MATCHED THEN UPDATE SET T1." + field + " = SUBSTR(T2.TEXT,1,LENGTH(T1." + field + "))  \r\n";
						else
							sqlStrU = sqlStrU + " WHEN MATCHED THEN UPDATE SET T1." + field + " = T2.TEXT  \r\n";
						
						ms.ExecuteNativeSqlDirect(sqlStrU, bOpenTrans);
						ms.DB.DeleteTableIfExists(tmpX1);
						ms.DB.DeleteTableIfExists(tmpX2);
					}
				}
			}
		}
	}
}
