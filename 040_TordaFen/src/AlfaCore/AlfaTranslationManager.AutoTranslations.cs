/*
 * Methods on the translation manager that collect original strings, get translations for them and
 * write vocabulary records. ExecuteScanOriginalsJob rescans the originals and writes the counts
 * for the metamodel and guide-pages sources to a temporary log file. It also moves a history entry
 * from running to finished or error. GetMetamodelAutoTranslationsToDefaultMMConfigCulture keeps
 * the originals of one source and accessibility that come from the model's default culture and are
 * not yet translated into the runtime culture. For each one it reuses an instance-vocabulary match
 * or calls the automated service, then inserts the new vocabulary instances.
 * CreateDummyTranslationsForOriginalsWithoutTranslation fills gaps for each non-default culture
 * with prefixed copies, written through InsertVocabularyInstancesIntoDB inside one internal
 * transaction. GetAllVocsAutoTranslations picks which of the automated paths to run from the
 * default and target cultures and adds up their counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Collections;
using System.Web;
using System.IO;

using QuanoLix;

using ObdaLix;
using MibeNor;

using Syncfusion.XlsIO;
using System.Text;
using System.Text.RegularExpressions;
using ObveVo;

namespace AlfaCore
{
    public partial class AlfaTranslationManager : AlfaExecutable
    {
        /// <summary>
        /// Runs an originals rescan as a job and reports it through a history entry and a log file.
        /// Every exit path goes through the finally block, which deletes the log file and undoes
        /// any expand manager this call created.
        /// </summary>
        private void ExecuteScanOriginalsJob(AlfaTranslationManagerGetAutoTranslationsInfo info)
        {
            AlfaReference refH = AlfaReference.Empty;
            AlfaLogWriter lw = new AlfaLogWriter();
            // The log name is built from a new GUID, so separate runs never share a file. The file
            // exists only for this call, because finally deletes it after UpdateConfigHistory has
            // received its path.
            string strLogFileName = AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New() + ".log");
            lw.Open(strLogFileName);
            // Set only when this method creates the expand manager. This lets finally reset
            // ms.ExpandManager to null without discarding a manager that already existed.
            bool bCreatedExpand = false;
            try
            {
                // An expand manager is created in developer Expand mode only when none is
                // attached.
                if (ms.ExpandManager == null)
                {
                    ms.CreateExpandManager(AlfaCore.Design.DeveloperMode.Expand);
                    bCreatedExpand = true;
                }

                // If this call throws, refH stays AlfaReference.Empty and the catch block skips
                // the history update, because there is no entry to update.
                refH = CreateHistoryEntry(ms, AlfaAppServerInterfaceManager.EXECSTATE_RUNNING, info.UserName, info.UserReference);

                // The scan result is used here only to read the entry counts of two sources. No
                // translation work happens in this job.
                AlfaVocCompilation alfaAllVocs = ReadOriginals(null, true, true, AlfaTranslationManager.ScanExecutedBy.Undefined);


                lw.WriteInfo(Tr.Translate("Rescan originals from Expand. The action is being executed."));
                AlfaVocabulary metamodelVoc = alfaAllVocs.GetVocabulary(AlfaModelSource.METAMODEL_VOC_SOURCE);
                AlfaVocabulary guidePagesVoc = alfaAllVocs.GetVocabulary(AlfaModelSource.GUIDEPAGES_VOC_SOURCE);
                lw.WriteInfo(Tr.Translate("Execution finished"));
                // A source that is missing from the compilation writes no count line. For example,
                // with only the metamodel vocabulary present, one count line is logged.
                if (metamodelVoc != null)
                {
                    lw.WriteInfo(string.Format(Tr.Translate("{0} originals found for {1}."), metamodelVoc.Count, metamodelVoc.Source));
                }
                if (guidePagesVoc != null)
                {
                    lw.WriteInfo(string.Format(Tr.Translate("{0} originals found for {1}."), guidePagesVoc.Count, guidePagesVoc.Source));
                }
                // The writer is closed before the history update receives the file name, so the
                // log is complete when it is handed over.
                lw.Close();
                if (!AlfaReference.IsNullOrEmpty(refH))
                {
                    UpdateConfigHistory(ms, refH, AlfaAppServerInterfaceManager.EXECSTATE_FINISHED, strLogFileName, null);
                }
                return;
            }
            catch (Exception e1)
            {
                // A failure is written both to the debug log and to the job log, and the history
                // entry becomes EXECSTATE_ERR with the exception. As in the success path, this
                // happens only if an entry was created.
                LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, e1.Message, e1, false, "ExecuteScanOriginalsJob");
                lw.WriteError(e1);
                lw.Close();
                if (!AlfaReference.IsNullOrEmpty(refH))
                {
                    UpdateConfigHistory(ms, refH, AlfaAppServerInterfaceManager.EXECSTATE_ERR, strLogFileName, e1);
                }
                return;
            }
            finally
            {
                // Runs after both the success and error returns, so the temporary log never
                // outlives the job.
                if ( (strLogFileName != null) && System.IO.File.Exists(strLogFileName))
                {
                    File.Delete(strLogFileName);
                }
                if (bCreatedExpand)
                {
                    ms.ExpandManager = null;
                }
            }
        }



        /// <summary>
        /// Get the automated translations to the metamodel culture for the originals whose origin culture is
        /// the default culture in the model where the operation is defined
        /// </summary>
        /// <param name="inputSource">The input source for the new translations: METAMODEL or GUIDEPAGES</param>
        /// <param name="accesibility">The visibility for the new translations: public or protected</param>
        /// <param name="voc">The vocabulary to use; when null it is taken from the scanned originals</param>
        /// <param name="textType">The text type that will be sent to azure</param>
        /// <returns>The number of translations obtained</returns>
        /// <exception cref="AlfaCoreException">Automated translations are not enabled or the translation service failed</exception>
        public int GetMetamodelAutoTranslationsToDefaultMMConfigCulture(string inputSource, AlfaAccessibility accesibility, AlfaVocabulary voc, string textType = "plain")
        {
            // Counts distinct originals that received a non-empty translation, not database rows.
            // An original that appears several times adds one to the count but may produce several
            // vocabulary rows.
            int translationsInserted = 0;
            // idSourceCulture (the runtime culture) is the culture every record written here is
            // stored under (CULTURE). It is also the TO_CULTURE of the instance-vocabulary lookup,
            // while defaultCulture is the culture the originals come from.
            int idSourceCulture = AlfaRunTimeEnv.CULTURE; // Metamodel culture: English
            int defaultCulture = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
            // Target column: TRANSLATION by default. It becomes CUSTOMER_TRANSLATION when there is
            // no expand manager and the accessibility is Protected, or when an expand manager
            // exists but is not in developer mode. For example, no expand manager with Public
            // accessibility writes TRANSLATION.
            string translationFieldName = AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION.ToString();
            if (ms.ExpandManager == null && accesibility == AlfaAccessibility.Protected)
            {
                translationFieldName = AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString();
            }
            else
            if (ms.ExpandManager != null && !ms.ExpandManager.IsDeveloper)
            {
                translationFieldName = AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString();
            }

            // Checked after the column choice but before any scan or database access, so a
            // disabled service fails without side effects.
            if (!AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
            {
                throw new AlfaCoreException(Tr.Translate("Automated translations services are not enabled"));
            }

            // Scan the originals
            AlfaVocCompilation alfaAllVocs = ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Undefined);
            // Flattens the compilation into an indexed array that the candidate loop below walks.
            AlfaVocabularyArray alfaAllVocsArray = new AlfaVocabularyArray();
            alfaAllVocs.GetAllVocabularies(alfaAllVocsArray);
            if (voc == null)
            {
                voc = alfaAllVocs.GetVocabulary(inputSource);
            }
            AlfaDBTranslationManager dbManager = DBManager;
            // These three caches are keyed by the original text alone and hold the translation,
            // the old flag and the automated flag. Because of them, the lookup and service call
            // run once per distinct original, even when the same text appears under several rows.
            Dictionary<string, string> origTranslations = new Dictionary<string, string>();
            Dictionary<string, string> origTranslationsIsOld = new Dictionary<string, string>();
            Dictionary<string, bool> isAutomatedTranslation = new Dictionary<string, bool>();
            string nameVocTable = AlfaDBTranslationManager.DBTABLE_VOCS;
            // Without the vocabulary table the method returns 0 before any candidate is built or
            // any service call is made.
            if (!ms.DB.IsTableInDatabase(nameVocTable))
            {
                return translationsInserted;
            }

            // In-memory candidate list. Columns are added by name and later read and removed by
            // index.
            AlfaDataSet newTranslations = new AlfaDataSet();
            newTranslations.AddColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString(), AlfaValueType.String, true);
            newTranslations.AddColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString(), AlfaValueType.String, true);
            newTranslations.AddColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION.ToString(), AlfaValueType.String, false);
            newTranslations.AddColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString(), AlfaValueType.String, false);
            newTranslations.AddColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString(), AlfaValueType.String, false);
            newTranslations.AddColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE.ToString(), AlfaValueType.Integer, false);

            //
            // Build a vector with the originals have no translation: newTranslation
            //
            for (int i = 0; i < alfaAllVocsArray.Count; i++)
            {
                AlfaVocabulary v = alfaAllVocsArray[i];
                // Only vocabularies whose Source equals inputSource contribute candidates.
                if (v.Source != inputSource)
                {
                    continue;
                } //if ( v.Source != inputSource )

                foreach (KeyValuePair<string, AlfaVocEntry> origEntry in v.Entries)
                {
                    AlfaVocEntry e = origEntry.Value;
                    // An entry is kept only if all three conditions hold: its accessibility
                    // matches, its original is no longer than maxOriginalSize, and it originates
                    // in the default culture. For example, an original of maxOriginalSize + 1
                    // characters is skipped. The same text found in two vocabularies of the same
                    // source yields two candidate rows.
                    if (e.Accessibility != accesibility ||
                        e.Original.Length > maxOriginalSize ||
                        e.OrigCulture != defaultCulture)
                    {
                        continue;
                    }
                    AlfaDataSetRow r = newTranslations.AddEmptyRow();
                    r.Values[newTranslations.GetColIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString())].Set(e.Original);
                    r.Values[newTranslations.GetColIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString())].Set(v.Source);
                    r.Values[newTranslations.GetColIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString())].Set(accesibility.ToString());
                    // The origin culture is stored as text in an Integer column and read back with
                    // GetInt during matching and the later loop.
                    r.Values[newTranslations.GetColIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE.ToString())].Set(e.OrigCulture.ToString());
                }
            } //for int i = 0...

            //
            // Remove the originals having a translation in the DB
            //
            string sqlTranslations =
                " SELECT B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString() + ", " +
                " B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString() + ", " +
                " B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION.ToString() + "," +
                " B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString() + "," +
                " B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString() + "," +
                " B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE.ToString() + " " +
                " FROM " + nameVocTable + " B " +
                $" WHERE ( B.{AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString()} IS NOT NULL OR B.{AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION.ToString()} IS NOT NULL ) " +
                " AND B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString() + " = '" + (inputSource ?? "").Replace("'", "''") + "' " +
                " AND B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString() + " = '" + accesibility.ToString() + "' ";
            // A row in the database counts as an existing translation only if it is stored for the
            // runtime culture and has either TRANSLATION or CUSTOMER_TRANSLATION non-null. Source
            // and accessibility are already constrained above.
            sqlTranslations += " AND B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.CULTURE.ToString() + " = " + idSourceCulture.ToString();
            AlfaDbReader translationsReader = null;
            try
            {
                translationsReader = ms.DB.CreateReader();
                translationsReader.Execute(sqlTranslations);
                while (translationsReader.NextRecord())
                {
                    bool bIsNull = false;
                    // Only columns 0, 1, 4 and 5 are read. The two translation columns matter only
                    // through the WHERE clause.
                    string original = translationsReader.GetStringField(0, out bIsNull);
                    string source = translationsReader.GetStringField(1, out bIsNull);
                    string acces = translationsReader.GetStringField(4, out bIsNull);
                    int origCulture = translationsReader.GetIntField(5, out bIsNull);
                    // Scans from the end and removes at most one matching candidate per database
                    // row, then breaks. If a candidate was added twice, one database row removes
                    // only one copy. Accessibility is not compared here because the query already
                    // filtered on it.
                    for (int i = newTranslations.Count - 1; i >= 0; i--)
                    {
                        if (newTranslations.GetString(i, AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString()) == original &&
                            newTranslations.GetString(i, AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString()) == source &&
                            newTranslations.GetInt(i, AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE.ToString()) == origCulture)
                        {
                            newTranslations.Rows.RemoveAt(i);
                            break;
                        }
                    }
                }
                // The reader is closed here and closed again in finally, where any exception from
                // the second close is swallowed.
                translationsReader.Close();
                //
                // Get automated translations for the all the originals that don't have a translation in the DB
                //

            }
            catch (Exception e)
            {
                // Read failures are logged under the Database subject and rethrown, so no
                // translation is requested after a failed check.
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                throw e;
            }
            finally
            {
                try
                {
                    translationsReader.Close();
                }
                catch (Exception)
                {

                }
            }


            // Two data sets with the same eight columns. The first accumulates every processed
            // candidate for the final insert into the vocabulary class. The second holds a single
            // row at a time for SaveAutoTranslationForInstance and is rebuilt after each save.
            AlfaDataSet origTranslationsWithAutomTranslationsMMCulture = new AlfaDataSet(
                $"{AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL},{AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE},{AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION},{AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION},{AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY},{AlfaDBTranslationManager.DBVOCTABLE_COLS.ISOLD},{AlfaDBTranslationManager.DBVOCTABLE_COLS.ISAUTO},{AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE}", "");
            AlfaDataSet origInstTranslationsMMCulture = new AlfaDataSet(
                $"{AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL},{AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE},{AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION},{AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION},{AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY},{AlfaDBTranslationManager.DBVOCTABLE_COLS.ISOLD},{AlfaDBTranslationManager.DBVOCTABLE_COLS.ISAUTO},{AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE}", "");

            int newRow = 0;
            try
            {
                for (int i = 0; i < newTranslations.Count; i++)
                {
                    string origin = newTranslations.GetString(i, AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString(), false);
                    string source = newTranslations.GetString(i, AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString(), false);
                    string rowAccessibility = newTranslations.GetString(i, AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString(), false);
                    int origCulture = newTranslations.GetInt(i, AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE.ToString());
                    // Skips candidates already in the runtime culture, since there is nothing to
                    // translate, and candidates from a culture other than the default. If the
                    // default culture equals the runtime culture, every candidate is skipped and
                    // the method returns 0.
                    if (origCulture == idSourceCulture || origCulture != defaultCulture)
                    {
                        continue;
                    }
                    // The row is added before any translation is known. If no translation is
                    // found, it keeps only original, source, accessibility and origin culture, and
                    // the insert loop later skips it.
                    origInstTranslationsMMCulture.AddEmptyRow();
                    origInstTranslationsMMCulture.PutValue(origInstTranslationsMMCulture.Count - 1, AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString(), origin);
                    origInstTranslationsMMCulture.PutValue(origInstTranslationsMMCulture.Count - 1, AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString(), source);
                    origInstTranslationsMMCulture.PutValue(origInstTranslationsMMCulture.Count - 1, AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString(), rowAccessibility);
                    origInstTranslationsMMCulture.PutValue(origInstTranslationsMMCulture.Count - 1, AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE.ToString(), origCulture);

                    origTranslationsWithAutomTranslationsMMCulture.AddEmptyRow();
                    origTranslationsWithAutomTranslationsMMCulture.PutValue(origTranslationsWithAutomTranslationsMMCulture.Count - 1, AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString(), origin);
                    origTranslationsWithAutomTranslationsMMCulture.PutValue(origTranslationsWithAutomTranslationsMMCulture.Count - 1, AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString(), source);
                    origTranslationsWithAutomTranslationsMMCulture.PutValue(origTranslationsWithAutomTranslationsMMCulture.Count - 1, AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString(), rowAccessibility);
                    origTranslationsWithAutomTranslationsMMCulture.PutValue(origTranslationsWithAutomTranslationsMMCulture.Count - 1, AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE.ToString(), origCulture);

                    //
                    // Avoid storing in ALFA_VOCABULARIES using a record created in ALFA_INSTANCE_VOCABULARY
                    //
                    string keyDict = origin;
                    // Defaults for a fresh original: not old ("N"), no translation, not automated.
                    // A match in ALFA_INSTANCE_VOCABULARY switches the old flag to "S".
                    string origIsOld = "N";
                    string translation = "";
                    bool isAutomated = false;
                    // Only non-empty results enter the caches. An original whose lookup produced
                    // nothing is therefore tried again the next time the same text appears.
                    if (!origTranslations.ContainsKey(keyDict))
                    {
                        try
                        {
                            string dbTranslation = "";
                            try
                            {
                                // Single quotes are doubled so the text can sit inside SQL string
                                // literals, e.g. O'Neil becomes O''Neil.
                                string originalStr = origin.Replace("'", "''");
                                // First half of the union: instance-vocabulary rows going from the
                                // default culture to the runtime culture whose ORIGINAL equals the
                                // text and whose COMPUTED_ORIGINAL is a prefix of it.
                                string sqlCheckExtensionTranslation = " SELECT TRANSLATION, AUTOMATED_TRANSLATION FROM ALFA_INSTANCE_VOCABULARY ";
                                sqlCheckExtensionTranslation += $" WHERE ORIGINAL = '{originalStr}' ";
                                // String concatenation for the prefix test depends on the driver:
                                // CONCAT on SQL Server, the || operator otherwise.
                                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                {
                                    sqlCheckExtensionTranslation += $" AND '{originalStr}' LIKE CONCAT(COMPUTED_ORIGINAL,'%') ";
                                }// MySQL
                                else
                                {
                                    sqlCheckExtensionTranslation += $" AND '{originalStr}' LIKE COMPUTED_ORIGINAL||'%' ";
                                }
                                sqlCheckExtensionTranslation += $" AND FROM_CULTURE = {defaultCulture.ToString()} ";
                                sqlCheckExtensionTranslation += $" AND TO_CULTURE = {idSourceCulture.ToString()}";

                                // Inversa: UNION                                        
                                sqlCheckExtensionTranslation += $" UNION SELECT ORIGINAL AS TRANSLATION, AUTOMATED_TRANSLATION FROM ALFA_INSTANCE_VOCABULARY ";
                                // Second half: rows going the other way, where the text is the
                                // TRANSLATION. Selecting ORIGINAL AS TRANSLATION lets both halves
                                // share the column name read below.
                                sqlCheckExtensionTranslation += $" WHERE TRANSLATION = '{originalStr}' ";
                                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                {
                                    sqlCheckExtensionTranslation += $" AND '{originalStr}' LIKE CONCAT(COMPUTED_TRANSLATION,'%') ";
                                }// MySQL
                                else
                                {
                                    sqlCheckExtensionTranslation += $" AND '{originalStr}' LIKE COMPUTED_TRANSLATION||'%' ";
                                }
                                sqlCheckExtensionTranslation += $" AND TO_CULTURE = {defaultCulture.ToString()} ";
                                sqlCheckExtensionTranslation += $" AND FROM_CULTURE = {idSourceCulture.ToString()}";

                                // Only the first returned row is used. With no ORDER BY, the row
                                // chosen when several match is whatever the database returns
                                // first.
                                AlfaDataSet existentCustomTranslation = ms.GetDataSetSql(sqlCheckExtensionTranslation);
                                if (existentCustomTranslation != null && existentCustomTranslation.Count > 0)
                                {
                                    dbTranslation = existentCustomTranslation.GetString(0, AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION.ToString());
                                    isAutomated = existentCustomTranslation.GetBool(0, AlfaDBTranslationManager.DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString());
                                    origIsOld = "S";
                                    // A stored translation is cut to maxInDbStringWidth characters
                                    // before use.
                                    if (dbTranslation.Length > AlfaVocabulary.maxInDbStringWidth)
                                    {
                                        dbTranslation = dbTranslation.Substring(0, AlfaVocabulary.maxInDbStringWidth);
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                            // Reached when the lookup found nothing or threw, since that exception
                            // is swallowed. The service is then called, and a result that fails
                            // ValidateBraces against the original is discarded, so the original
                            // gets no translation and is not counted.
                            if (String.IsNullOrEmpty(dbTranslation))
                            {
                                translation = GetAutomatedTranslation(origin, idSourceCulture, defaultCulture, AlfaVocabulary.maxInDbStringWidth, textType);
                                isAutomated = true;
                                if (!ValidateBraces(origin, translation))
                                {
                                    translation = "";
                                }
                            }
                            else
                            {
                                translation = dbTranslation;
                            }

                        }
                        catch (Exception e)
                        {
                            // A message carrying the "<Azure Translation Error> " prefix has it
                            // removed, then HTML tags stripped and entities decoded. For example,
                            // "<Azure Translation Error> <b>Quota</b> &amp; more" becomes "Quota &
                            // more". Rethrowing ends the method: saves done for earlier candidates
                            // have already run, and the final vocabulary insert is never reached.
                            string errorMessage = e.Message;
                            string errorPrefix = "<Azure Translation Error> ";
                            if (errorMessage.StartsWith(errorPrefix))
                            {
                                errorMessage = errorMessage.Substring(errorPrefix.Length);
                                errorMessage = HttpUtility.HtmlDecode(Regex.Replace(errorMessage, "<(.|\n)*?>", ""));
                            }
                            throw new AlfaCoreException(errorMessage);
                        }

                        // Caching and counting happen together, so translationsInserted equals the
                        // number of cache entries added.
                        if (!String.IsNullOrEmpty(translation))
                        {
                            translationsInserted++;
                            newRow++;
                            origTranslations.Add(keyDict, translation);
                            origTranslationsIsOld.Add(keyDict, origIsOld);
                            isAutomatedTranslation.Add(keyDict, isAutomated);
                        }

                    }// !origTranslations.ContainsKey(key)
                    else
                    {
                        // A repeated original takes the translation and both flags from the first
                        // occurrence without another query or service call.
                        origTranslations.TryGetValue(keyDict, out translation);
                        origTranslationsIsOld.TryGetValue(keyDict, out origIsOld);
                        isAutomatedTranslation.TryGetValue(keyDict, out isAutomated);
                    }

                    // The translation goes into the column chosen at the top (TRANSLATION or
                    // CUSTOMER_TRANSLATION), and the flags are stored as "S"/"N" strings in both
                    // data sets.
                    if (!String.IsNullOrEmpty(translation))
                    {
                        origTranslationsWithAutomTranslationsMMCulture.PutValue(
                            origTranslationsWithAutomTranslationsMMCulture.Count - 1,
                            translationFieldName,
                            translation);

                        origTranslationsWithAutomTranslationsMMCulture.PutValue(
                            origTranslationsWithAutomTranslationsMMCulture.Count - 1,
                            AlfaDBTranslationManager.DBVOCTABLE_COLS.ISOLD.ToString(),
                            origIsOld);

                        if (isAutomated)
                        {
                            origTranslationsWithAutomTranslationsMMCulture.PutValue(
                                origTranslationsWithAutomTranslationsMMCulture.Count - 1,
                                AlfaDBTranslationManager.DBVOCTABLE_COLS.ISAUTO.ToString(),
                                "S");
                        }
                        else
                        {
                            origTranslationsWithAutomTranslationsMMCulture.PutValue(
                                origTranslationsWithAutomTranslationsMMCulture.Count - 1,
                                AlfaDBTranslationManager.DBVOCTABLE_COLS.ISAUTO.ToString(),
                                "N");
                        }
                        origInstTranslationsMMCulture.PutValue(
                            origInstTranslationsMMCulture.Count - 1,
                            translationFieldName,
                            translation);

                        origInstTranslationsMMCulture.PutValue(
                            origInstTranslationsMMCulture.Count - 1,
                            AlfaDBTranslationManager.DBVOCTABLE_COLS.ISOLD.ToString(),
                            origIsOld);
                        if (isAutomated)
                        {
                            origInstTranslationsMMCulture.PutValue(
                                origInstTranslationsMMCulture.Count - 1,
                                AlfaDBTranslationManager.DBVOCTABLE_COLS.ISAUTO.ToString(),
                                "S");
                        }
                        else
                        {
                            origInstTranslationsMMCulture.PutValue(
                                origInstTranslationsMMCulture.Count - 1,
                                AlfaDBTranslationManager.DBVOCTABLE_COLS.ISAUTO.ToString(),
                                "N");
                        }

                        // The single-row set records defaultCulture as origin culture, which
                        // matches origCulture because of the filters above.
                        origInstTranslationsMMCulture.PutValue(
                            origInstTranslationsMMCulture.Count - 1,
                            AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE.ToString(),
                            defaultCulture);
                    }
                    // Saved once per candidate, including candidates left without a translation.
                    // The set is then recreated, so each save sees exactly the current row.
                    dbManager.SaveAutoTranslationForInstance(origInstTranslationsMMCulture, idSourceCulture);
                    origInstTranslationsMMCulture.Clear();
                    origInstTranslationsMMCulture = new AlfaDataSet(
                        $"{AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL},{AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE},{AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION},{AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION},{AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY},{AlfaDBTranslationManager.DBVOCTABLE_COLS.ISOLD},{AlfaDBTranslationManager.DBVOCTABLE_COLS.ISAUTO},{AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE}", "");

                }//for int i = 0... translations.Count
                // If the vocabulary class is not found, the loop below breaks on its first pass.
                // Nothing is inserted, but the translation count is still returned.
                AlfaClass cVocabularies = ms.FindClassByName(AlfaDBTranslationManager.DBTABLE_VOCS);
                AlfaInstArray instancesToInsert = new AlfaInstArray();

                for (int j = 0; j < origTranslationsWithAutomTranslationsMMCulture.Count; j++)
                {
                    if (cVocabularies == null)
                    {
                        break;
                    }
                    // One instance id is reserved per row, before checking whether the row has any
                    // translation.
                    int intanceIdToUse = ms.ReserveInstanceId(cVocabularies, 1);

                    AlfaInstance newInstance = cVocabularies.CreateInstance(intanceIdToUse);
                    string original = origTranslationsWithAutomTranslationsMMCulture.GetString(j, AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString());
                    string translation = origTranslationsWithAutomTranslationsMMCulture.GetString(j, AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION.ToString());
                    string origIsOld = origTranslationsWithAutomTranslationsMMCulture.GetString(j, AlfaDBTranslationManager.DBVOCTABLE_COLS.ISOLD.ToString());
                    string isAuto = origTranslationsWithAutomTranslationsMMCulture.GetString(j, AlfaDBTranslationManager.DBVOCTABLE_COLS.ISAUTO.ToString());
                    string customerTranslation = origTranslationsWithAutomTranslationsMMCulture.GetString(j, AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString());
                    // Rows with neither a translation nor a customer translation are skipped. The
                    // others have both texts cut to maxInDbStringWidth.
                    if (!String.IsNullOrEmpty(translation) || !String.IsNullOrEmpty(customerTranslation))
                    {
                        if (translation.Length > AlfaVocabulary.maxInDbStringWidth)
                        {
                            translation = translation.Substring(0, AlfaVocabulary.maxInDbStringWidth);
                        }
                        if (customerTranslation.Length > AlfaVocabulary.maxInDbStringWidth)
                        {
                            customerTranslation = customerTranslation.Substring(0, AlfaVocabulary.maxInDbStringWidth);
                        }
                        string source = origTranslationsWithAutomTranslationsMMCulture.GetString(j, AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString());
                        string accessibility = origTranslationsWithAutomTranslationsMMCulture.GetString(j, AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString());
                        string orig_culture = origTranslationsWithAutomTranslationsMMCulture.GetString(j, AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE.ToString());

                        // Origin culture fallback: text that does not parse as an integer gives
                        // defaultCulture, and a parsed Int32.MinValue gives the runtime culture.
                        // For example, "" becomes defaultCulture.
                        int iOriginCulture = AlfaRunTimeEnv.CULTURE;
                        if (!Int32.TryParse(orig_culture, out iOriginCulture))
                        {
                            iOriginCulture = defaultCulture;
                        }
                        if (iOriginCulture == Int32.MinValue)
                        {
                            iOriginCulture = AlfaRunTimeEnv.CULTURE;
                        }
                        // The "S"/"N" string flag is turned back into a boolean
                        // AUTOMATED_TRANSLATION value.
                        if (isAuto == "S")
                        {
                            newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString(), true);
                        }
                        else
                        {
                            newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString(), false);
                        }
                        newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString(), original);
                        newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString(), source);
                        if (!String.IsNullOrEmpty(translation))
                        {
                            newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION.ToString(), translation);
                        }
                        if (!String.IsNullOrEmpty(customerTranslation))
                        {
                            newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString(), customerTranslation);
                        }
                        newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString(), accessibility);
                        // The hash key is built from source and original joined by an underscore.
                        // For example, source "S" with original "Save" hashes "S_Save".
                        newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.HASHED_ID.ToString(), AlfaDBTranslationManager.Sha1Hash(source + '_' + original));
                        // Stored under the runtime culture, which is the culture the translations
                        // were requested for.
                        newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.CULTURE.ToString(), idSourceCulture);
                        newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE.ToString(), iOriginCulture);
                        instancesToInsert.Add(newInstance);
                    }
                }

                if (instancesToInsert.Count > 0)
                {
                    // All new instances go to the database in one call after every candidate has
                    // been processed.
                    ms.InsertInstancesIntoDatabase(instancesToInsert);
                }
            }//try
            catch (Exception e)
            {
                // Any failure in the translation or insert phase is logged under the Database
                // subject and rethrown to the caller.
                LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                throw e;
            }

            return translationsInserted;
        }

        /// <summary>
        /// This method creates dummy translations for original strings without translation in the base culture of the model and assign them 
        /// the "Auto" flag. This way, even If the user can't access the Translation Service of Microsoft, all original strings will have a translation
        /// and won't be shown as missing original strings (which provide a bad user experience for such users)
        /// </summary>
        /// <returns>The number of dummy translations created</returns>
        public int CreateDummyTranslationsForOriginalsWithoutTranslation()
        {
            // Counts dummy rows created across all non-default cultures together.
            int dummyTranslationsCreated = 0;
            // Each dummy translation is this prefix followed by the original text unchanged.
            string dummyPrefix = NOT_TRANSLATED_PREFIX;
            AlfaClass cVocabularies = ms.FindClassByName(AlfaDBTranslationManager.DBTABLE_VOCS);
            // The default culture is skipped. Each other culture is checked separately against its
            // BaseCulture.
            for (int i = 0; i < ms.MultiCultureManager.MMCultures.Count; i++)
            {
                AlfaMMCulture culture = ms.MultiCultureManager.MMCultures[i];
                if (culture.IsDefault)
                {
                    continue;
                }
                string sql = "";
                // Selects non-obsolete originals from ALFA_SYS_VOCABULARY that have no
                // ALFA_VOCABULARIES row with the same HASHED_ID for this base culture and runtime
                // origin culture. Only metamodel originals with Protected or Public accessibility,
                // or the ITPlan and PLATFORM sources, qualify.
                sql += $" SELECT O.{AlfaDBTranslationManager.DBVOCTABLE_COLS.REFSTR}, O.{AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL}, O.{AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE}, O.{AlfaDBTranslationManager.DBVOCTABLE_COLS.HASHED_ID}, O.{AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY} \r\n";
                sql += $" FROM ALFA_SYS_VOCABULARY O \r\n";
                sql += $" WHERE NOT EXISTS(SELECT 1 FROM ALFA_VOCABULARIES V WHERE V.HASHED_ID = O.HASHED_ID AND {AlfaDBTranslationManager.DBVOCTABLE_COLS.CULTURE} = {culture.BaseCulture} AND {AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE} = {AlfaRunTimeEnv.CULTURE} ) \r\n";
                sql += $" AND O.OBSOLETE = 0";
                sql += $" AND ( ( SOURCE = '{AlfaModelSource.METAMODEL_VOC_SOURCE}' AND ACCESSIBILITY in ('Protected','Public')) OR SOURCE in ('ITPlan','PLATFORM') ) ";
                AlfaDataSet newOriginalsTranslationSet = ms.GetDataSetSql(sql);
                AlfaInstArray instancesToInsert = new AlfaInstArray();
                if (newOriginalsTranslationSet.Count > 0)
                {
                    // A block of ids is reserved in one call and handed out consecutively. For
                    // example, 3 rows with a reserved start of 100 use ids 100, 101 and 102.
                    int intanceIdToUse = ms.ReserveInstanceId(cVocabularies, newOriginalsTranslationSet.Count);
                    for (int j = 0; j < newOriginalsTranslationSet.Count; j++)
                    {
                        AlfaInstance newInstance = cVocabularies.CreateInstance(intanceIdToUse);
                        string original = newOriginalsTranslationSet.GetString(j, AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString());
                        string translation = dummyPrefix + original;
                        // Dummy rows record the runtime culture as origin and the non-default base
                        // culture as target, and are flagged automated.
                        int iOriginCulture = AlfaRunTimeEnv.CULTURE;
                        string source = newOriginalsTranslationSet.GetString(j, AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString());
                        string accessibility = newOriginalsTranslationSet.GetString(j, AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString());
                        // This hash is put on the instance, but InsertVocabularyInstancesIntoDB
                        // writes its own hash recomputed from source and original.
                        string hashId = newOriginalsTranslationSet.GetString(j, AlfaDBTranslationManager.DBVOCTABLE_COLS.HASHED_ID.ToString());

                        newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString(), true);
                        newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString(), original);
                        newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString(), source);
                        newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION.ToString(), translation);
                        newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString(), accessibility);
                        newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.HASHED_ID.ToString(), hashId);
                        newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.CULTURE.ToString(), culture.BaseCulture);
                        newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE.ToString(), iOriginCulture);
                        instancesToInsert.Add(newInstance);
                        dummyTranslationsCreated++;
                        intanceIdToUse++;
                    }
                }
                if (instancesToInsert.Count > 0)
                {
                    // Passing false makes the writer use each instance's own id, reference and
                    // GUID instead of reserving new ones.
                    InsertVocabularyInstancesIntoDB(instancesToInsert, false);
                }

            }
            return dummyTranslationsCreated;
        }


        /// <summary>
        /// Writes vocabulary instances straight to the vocabulary table with a batch writer inside
        /// an internal transaction. bCommitTransaction turns true only after the last ApplyBulk
        /// succeeds. An exception is logged, not rethrown, and the transaction is ended with false.
        /// </summary>
        public void InsertVocabularyInstancesIntoDB(AlfaInstArray insts, bool bReserveInstances)
        {
            bool bCommitTransaction = false;
            AlfaClass cVocabularies = ms.FindClassByName(AlfaDBTranslationManager.DBTABLE_VOCS);
            // Without the vocabulary class the method returns before any transaction is started.
            if (cVocabularies == null)
            {
                return;
            }
            ms.DB.StartTransactionInternal();
            int intanceIdToUse = 0;
            if (bReserveInstances)
            {
                // With reservation, record i1 gets instance id start + i1 and reference
                // "classId-instId-0". For example, class id 7, start 200 and i1 = 2 give
                // "7-202-0".
                intanceIdToUse = ms.DB.ModelSource.ReserveInstanceId(cVocabularies, insts.Count);
            }
            AlfaDbWriter vocWriter = null;
            try
            {
                string voctableName = cVocabularies.DBTableName;
                vocWriter = ms.DB.CreateWriter(DbWriteOperation.InsertBatch);
                vocWriter.Open(voctableName);
                Hashtable origTranslations = new Hashtable();
                int origTranslationsInserted = 0;
                // Records are flushed every 5000 and the remainder after the loop. For example,
                // 12000 records are applied at 5000 and 10000 inside the loop, and the last 2000
                // after it.
                int batchSize = 5000;
                for (int i1 = 0; i1 < insts.Count; i1++)
                {
                    AlfaInstance inst = insts[i1];
                    // Each column is read with a default when missing or undefined: empty strings
                    // for text, the runtime culture for both cultures, and false for the automated
                    // flag.
                    AlfaStrValue originalStr = inst.GetStrValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString());
                    string original = "";
                    if ( (originalStr != null) && originalStr.Defined())
                    {
                        original = originalStr.Datum;
                    }
                    originalStr = inst.GetStrValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString());
                    string source = "";
                    if (originalStr != null && originalStr.Defined())
                    {
                        source = originalStr.Datum;
                    }
                    originalStr = inst.GetStrValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString());
                    string acccessibility = "";
                    if (originalStr != null && originalStr.Defined())
                    {
                        acccessibility = originalStr.Datum;
                    }
                    originalStr = inst.GetStrValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION.ToString());
                    string translation = "";
                    if (originalStr != null && originalStr.Defined())
                    {
                        translation = originalStr.Datum;
                    }
                    originalStr = inst.GetStrValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString());
                    string customertranslation = "";
                    if (originalStr != null && originalStr.Defined())
                    {
                        customertranslation = originalStr.Datum;
                    }
                    AlfaIntValue origCultureValue = inst.GetIntValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE.ToString());
                    int orig_culture = AlfaRunTimeEnv.CULTURE;
                    if (origCultureValue != null && origCultureValue.Defined())
                    {
                        orig_culture = origCultureValue.Datum;
                    }
                    origCultureValue = inst.GetIntValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.CULTURE.ToString());
                    int orig_culture_to = AlfaRunTimeEnv.CULTURE;
                    if (origCultureValue != null && origCultureValue.Defined())
                    {
                        orig_culture_to = origCultureValue.Datum;
                    }
                    AlfaBoolValue origisautomated = inst.GetBoolValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString());
                    bool isautomated = false;
                    if (origisautomated != null && origisautomated.Defined())
                    {
                        isautomated = origisautomated.Datum;
                    }
                    // The written HASHED_ID is always recomputed from source and original,
                    // whatever hash the instance carries.
                    string hashId_ = AlfaDBTranslationManager.Sha1Hash(source + '_' + original);

                        vocWriter.AddRecord();
                        string refStr = "";
                        int instId_ = 0;
                        if (bReserveInstances)
                        {
                            instId_ = intanceIdToUse + i1;
                            refStr = cVocabularies.Id.ToString() + "-" + instId_.ToString() + "-0";                    
                        }
                        else
                        {
                            refStr = ((object)inst.Reference).ToString();
                            instId_ = inst.Id;
                        }
                         
                        vocWriter.PutStringField(vocWriter.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.REFSTR.ToString()), refStr, false);
                    // Reserved records get a new GUID. Otherwise the instance's own GUID is kept.
                    if (bReserveInstances)
                    {
                        vocWriter.PutStringField(vocWriter.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.INSTGUID.ToString()), AlfaGuid.New(), false);
                    }
                    else
                    {
                        vocWriter.PutStringField(vocWriter.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.INSTGUID.ToString()), inst.Guid, false);
                    }
                        vocWriter.PutStringField(vocWriter.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString()), original, false);
                        // Empty translation texts are left unset rather than written as empty
                        // strings.
                        if (!String.IsNullOrEmpty(translation))
                        {
                            vocWriter.PutStringField(vocWriter.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION.ToString()), translation, false);
                        }
                        if (!String.IsNullOrEmpty(customertranslation))
                        {
                            vocWriter.PutStringField(vocWriter.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString()), customertranslation, false);
                        }
                        vocWriter.PutStringField(vocWriter.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString()), source, false );
                        vocWriter.PutStringField(vocWriter.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString()), acccessibility);
                        vocWriter.PutStringField(vocWriter.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.HASHED_ID.ToString()), hashId_);
                        vocWriter.PutIntField(vocWriter.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString()), isautomated ? 1 : 0);
                        vocWriter.PutIntField(vocWriter.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE.ToString()), orig_culture);
                        vocWriter.PutIntField(vocWriter.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.CULTURE.ToString()), orig_culture_to);
                        // MANDATEMASK is written as 1 for every record.
                        vocWriter.PutIntField(vocWriter.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.MANDATEMASK.ToString()), 1);
                        vocWriter.PutIntField(vocWriter.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.ALFA_INSTID.ToString()), instId_);

                        origTranslationsInserted++;
                    // Resetting the counter after each flush keeps at most batchSize records
                    // pending in the writer.
                    if (origTranslationsInserted >= batchSize)
                    {
                        vocWriter.ApplyBulk();
                        origTranslationsInserted = 0;
                        
                    }
                }
                if (origTranslationsInserted > 0)
                {
                    vocWriter.ApplyBulk();
                }
                bCommitTransaction = true;
                return;
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
                bCommitTransaction = false;
                return;
            }
            finally
            {
                // If no error in the reading process do a commit
                if (vocWriter != null)
                {
                    vocWriter.Close();
                }
                // The writer is closed before the transaction ends, and the commit flag reflects
                // whether every batch was applied.
                ms.DB.EndTransactionInternal(bCommitTransaction);
            }
        }
        /// <summary>
        /// Requires automated translations to be enabled and throws otherwise. It returns the sum
        /// of translations obtained by the paths it runs. When neither the target nor the default
        /// culture is LANGUAGE_US, the metamodel and guide-pages originals are translated first;
        /// GetAutoTranslations then runs whenever the default and target cultures differ.
        /// </summary>
        public int GetAllVocsAutoTranslations(AlfaAccessibility accesibility, int idCultureTo)
        {
            int nTranslations = 0;
            if (!AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
            {
                throw new AlfaCoreException(Tr.Translate("Automated translations services are not enabled"));
            }
            int idCultureFrom = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
            // A target of 127 is treated as LANGUAGE_US before the comparisons below.
            if (idCultureTo == 127)
            {
                idCultureTo = AlfaLanguageManager.LANGUAGE_US;
            }
            // For example, when the default culture equals the target and one of them is
            // LANGUAGE_US, neither branch runs and 0 is returned.
            if (idCultureTo != AlfaLanguageManager.LANGUAGE_US && idCultureFrom != AlfaLanguageManager.LANGUAGE_US)
            {
                //
                // Handle META culture
                nTranslations += GetMetamodelAutoTranslationsToDefaultMMConfigCulture(AlfaModelSource.METAMODEL_VOC_SOURCE, accesibility, null);
                nTranslations += GetMetamodelAutoTranslationsToDefaultMMConfigCulture(AlfaModelSource.GUIDEPAGES_VOC_SOURCE, accesibility, null);

            }
            //
            // Handle the case where the origin culture is different from default

            if (idCultureFrom != idCultureTo)
            {
                // Called with no vocabulary and with the default culture as the origin culture.
                nTranslations += GetAutoTranslations(accesibility, idCultureTo, null, idCultureFrom);
            }
            return nTranslations;
        }

    }

}
