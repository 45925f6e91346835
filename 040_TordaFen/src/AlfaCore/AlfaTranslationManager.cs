/*
 * Manages instance vocabulary translations against the model source's database. It archives
 * vocabularies, their update history and occurrence records to a binary stream and restores them
 * in the same section order. It also records, copies and clears automated data translations. The
 * archive is a series of count-prefixed sections, and which sections are present depends on flags
 * and the database version, so the writer and the reader must agree on them. An automated
 * translation is an AUTO_TRANS_TABLE row that links an instance, property and culture to a
 * TRANS_TABLE vocabulary entry, while AUTO_TRANS_INSTANCE_CONFIG rows mark properties as
 * manual-only. Instance methods work through ms and DBManager; static methods take the model
 * source as a parameter and build SQL text directly.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using QuanoLix;

namespace AlfaCore
{
    [AlfaClass("EvenCodeHandler")]
	public partial class AlfaTranslationManager : AlfaExecutable
	{
		public const int maxOriginalSize = 850; // 850 bytes or 425 characters
		/// <summary>
		/// Name of the vocabulary class looked up by FindClassByName and also of the table queried
		/// in raw SQL. It holds one row per original/translation pair between two cultures, and its
		/// COMPUTED_ORIGINAL column is used as a LIKE pattern.
		/// </summary>
		public const string TRANS_TABLE = "ALFA_INSTANCE_VOCABULARY";
		/// <summary>
		/// Links an instance reference, property and culture to a TRANS_TABLE entry through
		/// A_TR_REF. A row here marks that property value in that culture as automatically
		/// translated.
		/// </summary>
		public const string AUTO_TRANS_TABLE = "ALFA_INSTANCE_VOC_AUTO";
		public const string TRANS_TABLE_TMP = "INSTANCE_VOCABULARY_TMP";
		/// <summary>
		/// Per-instance property configuration. A row with PROP_ATTRIBUTE 'DataTranslation' and
		/// A_VALUE 'Manual' excludes that property of that instance from automated translation.
		/// </summary>
		public const string AUTO_TRANS_INSTANCE_CONFIG = "ALFA_INSTANCE_PROP_CONFIG";
        public const string NOT_TRANSLATED_PREFIX = "XXX_";

		/// <summary>
		/// Model source that supplies the database connection, culture setup, class lookup and SQL
		/// execution for every instance method.
		/// </summary>
		private AlfaModelSource ms;
		/// <summary>
		/// Translation database manager that DBManager returns when it is set; when it is null,
		/// DBManager builds one over ms.
		/// </summary>
		private AlfaDBTranslationManager _dbTrMan;
		/// <summary>
		/// Number of records saved by the last RestoreVocabularyTables call, summed from the
		/// results of SaveOriginals and SaveVocabulary.
		/// </summary>
		private int totalRecords;
		private bool bSO_EnableTrToPrimary;

		#region COnstructors

		
		/// <summary>
		/// Leaves ms null, so MS returns null and DBManager cannot reach a database; the overload
		/// that takes an AlfaModelSource sets it.
		/// </summary>
		public AlfaTranslationManager( )
		{
		}

        #endregion

		#region Public attributes


		public AlfaModelSource MS
		{
			get { return ms; }
		}
	
		public AlfaDBTranslationManager DBManager
		{
			// Returns the held manager if there is one. Otherwise it checks that the model
			// source's database is open, throws AlfaCoreException if not, and builds a manager
			// over ms. Without a held manager each access creates a fresh object, so a method that
			// reads DBManager several times works with separate manager instances.
			get
			{
				if(_dbTrMan != null) return _dbTrMan;

				if(!ms.DB.IsOpen()) throw new AlfaCoreException(Tr.Translate("No database connection established"));

				return new AlfaDBTranslationManager(ms); 
			}
		}

		public int TotalRecords
		{
			get { return totalRecords; }
		}

		#endregion
		#region SDI - Translation methods (not integrated in Alfa Script language yet)

		/// <summary>
		/// Archive current original vocabulary
		/// </summary>
		/// <param name="aWriter">Binary writer</param>
		/// <param name="originalsComp">Loaded AlfaVocCompilation instance</param>
        /// <param name="aSolutions">List of solutions to be archived</param>
        public void ArchiveOriginalsFromSolutions(BinaryWriter aWriter, AlfaVocCompilation originalsComp, AlfaStrArray aSolutions)
        {
            // A placeholder count is written first and patched later, because solutions missing
            // from the compilation are skipped and the real count is known only after the loop.
            // The stream must support seeking.
            int cant = 0;
            long beginPos = aWriter.BaseStream.Position;

            aWriter.Write(cant);

            for (int i = 0; i < aSolutions.Count; i++)
            {
                // The compilation is indexed by solution name. A null result means the solution
                // has no original vocabulary, so it is left out and not counted.
                AlfaVocabulary voc = originalsComp[aSolutions[i]];
                if (voc != null)
                {
                    voc.PutIntoStream(aWriter, true, true /* bLanguageNeutral*/);
                    cant++;
                }
            }

            // Seeks back to the placeholder, overwrites it with the real count, then returns to
            // the end so later writes follow the vocabularies. Example: five solutions of which
            // three exist give a prefix of 3 followed by three vocabulary records.
            long endPos = aWriter.BaseStream.Position;
            aWriter.BaseStream.Position = beginPos;
            aWriter.Write(cant);
            aWriter.BaseStream.Position = endPos;

        }
		
		/// <summary>
		/// Archive entir vocabulary tables
		/// </summary>
		/// <param name="aWriter">Binary writer</param>
		/// <param name="progressHook">Progress hook</param>
        /// <param name="bExpandFunction">Indica si se esta llamando desde ExpandDatabaseVocabularies</param>
        public bool ArchiveVocabularyTables(BinaryWriter aWriter, ProgressHook progressHook, bool bExpandFunction)
        {
            int cant = 0;

            // The archive holds up to three count-prefixed sections, in this order: vocabularies,
            // update history, occurrences. The first and last are written only when
            // bExpandFunction is true, and RestoreVocabularyTables must read the same sections for
            // the stream to line up.
            if (bExpandFunction)
            {

                if (progressHook != null)
                {
                    string info = Tr.Translate("Write Vocabularies") + "...";
                    if (!progressHook(new ProgressStatus(info, 0))) return false;
                }
                // Load all database vocabularies
                AlfaVocabularyArray vocs = new AlfaVocabularyArray();
                // Originals and the temporary translation compilation of every culture are
                // gathered into one array. The section therefore mixes originals and translations,
                // and restore tells them apart by the invariant culture.
                DBManager.ReadOriginalCompilation().GetAllVocabularies(vocs);
                CultureInfo[] cultures = DBManager.GetAllCultures();
                for (int j = 0; j < cultures.Length; j++)
                {
                    DBManager.ReadTmpTranslationCompilation(cultures[j].LCID, false).GetAllVocabularies(vocs);
                }
                cant = vocs.Count;
                aWriter.Write(cant);




                // A false return from the hook stops the method at once with false. The stream is
                // left partly written, with a count larger than the records that follow it.
                for (int i = 0; i < cant; i++)
                {
                    // Only the progress call is guarded. An exception from the hook or from
                    // building the message is logged at debug level, and the record is still
                    // written.
                    try
                    {
                        if (progressHook != null)
                        {
                            string info = Tr.Translate("Write Vocabularies") + " " + (i + 1).ToString() + "(" + cant.ToString() + ")...";
                            // Percent is computed before the record is written, so it runs from 0
                            // up to (cant-1)*100/cant. For cant = 4 the values are 0, 25, 50 and
                            // 75, and 100 is reported only after all sections. With cant = 0 the
                            // loop body never runs, so there is no division by zero.
                            int percent = (int)((i * 1.0 / (cant * 1.0)) * 100.0);

                            if (!progressHook(new ProgressStatus(info, percent))) return false;
                        }
                    }
                    catch(Exception e)
                    {
                        LogHelper.WriteDebug(QuanoLix.LogSubjects.Translation, e.Message, e);
                    }

                    vocs[i].PutIntoStream(aWriter, true, true /* bLanguageNeutral*/);
                }
            }

            // The update history section is always written. It is read with the invariant culture
            // and an empty filter, and it uses the same progress and cancel scheme as the
            // vocabularies.
            AlfaVocUpdateHistoryInfoArray hist = DBManager.ReadUpdateHistory(AlfaMultiCultureManager.Invariant, "");
            cant = hist.Count;

            if (progressHook != null)
            {
                string info = Tr.Translate("Write Vocabulary Update History") + "...";
                if (!progressHook(new ProgressStatus(info, 0))) return false;
            }

            aWriter.Write(cant);

            for (int i = 0; i < hist.Count; i++)
            {
                try
                {
                    if (progressHook != null)
                    {
                        string info = Tr.Translate("Write Vocabulary Update History") + " " + (i + 1).ToString() + "(" + cant.ToString() + ")...";
                        int percent = (int)((i * 1.0 / (cant * 1.0)) * 100.0);

                        if (!progressHook(new ProgressStatus(info, percent))) return false;
                    }
                }
                catch(Exception e)
                {
                    LogHelper.WriteDebug(QuanoLix.LogSubjects.Translation, e.Message, e);
                }
                hist[i].PutIntoStream(aWriter);
            }
            if (bExpandFunction)
            {
                // Like the vocabularies, occurrence records are part of the archive only when
                // bExpandFunction is true.
                List<AlfaVocEntryOccurrences> occ = DBManager.ReadVocOccurrences();
                cant = occ.Count;
                if (progressHook != null)
                {
                    string info = Tr.Translate("Write Vocabulary Occurrences") + "...";
                    if (!progressHook(new ProgressStatus(info, 0))) return false;
                }
                aWriter.Write(cant);

                for (int i = 0; i < occ.Count; i++)
                {
                    try
                    {
                        if (progressHook != null)
                        {
                            string info = Tr.Translate("Write Vocabulary Occurrences") + " " + (i + 1).ToString() + "(" + cant.ToString() + ")...";
                            int percent = (int)((i * 1.0 / (cant * 1.0)) * 100.0);

                            if (!progressHook(new ProgressStatus(info, percent))) return false;
                        }
                    }
                    catch(Exception e)
                    {
                        LogHelper.WriteDebug(QuanoLix.LogSubjects.Translation, e.Message,e);
                    }
                    occ[i].PutIntoStream(aWriter);
                }
            }
            if (progressHook != null)
            {
                // Final report with an empty message at 100 percent. Cancelling here still returns
                // false even though all data has been written.
                string info = Tr.Translate("");
                if (!progressHook(new ProgressStatus(info, 100))) return false;
            }
            return true;
        }


		/// <summary>
		/// Saves the archive with the vocabularies to the database
		/// </summary>
		/// <param name="aReader">Binary Reader</param>
		/// <param name="progressHook">Progress hook</param>
		/// <param name="bIsMenuFunction">True if the restore is called as a menu function</param>
		public bool RestoreVocabularyTables(BinaryReader aReader, ProgressHook progressHook,bool bIsMenuFunction)
		{
			totalRecords = 0;
			// When the vocabulary block below is skipped, the first Int32 read is taken as the
			// update history count, so the stream must then start at that section.
			int cant = 0;

            // Solo se hace restore si es menu function o si es una version anterior a Alfa 10.6
            if ((AlfaDBVersion.Version < 10060000) | bIsMenuFunction)
            {
                if (progressHook != null)
                {
                    string info = Tr.Translate("Restore Vocabularies") + "...";
                    if (!progressHook(new ProgressStatus(info, 0))) return false;
                }



                // Creates a temporal table with the original vocabularies
                if (!bIsMenuFunction)
                {
                   // A restore outside the menu function prepares an empty table for old
                   // originals. The menu function instead deletes the current originals and resets
                   // instance ids before the archived records are saved.
                   DBManager.CreateEmptyOldOriginalTable(); 
                }       
                else
                {
                    DBManager.DeleteContentsFromOriginals("", true);
                    DBManager.ResetVocInstanceIdsToRestoreVocs();
                }
                cant = aReader.ReadInt32();

                // Restore the vocabularies contents
                for (int i = 0; i < cant; i++)
                {
                    try
                    {
                        if (progressHook != null)
                        {
                            string info = Tr.Translate("Restore Vocabularies") + " " + (i + 1).ToString() + "(" + cant.ToString() + ")...";
                            int percent = (int)((i * 1.0 / (cant * 1.0)) * 100.0);

                            if (!progressHook(new ProgressStatus(info, percent))) return false;
                        }
                    }
                    catch(Exception e)
                    {
                        LogHelper.WriteDebug(QuanoLix.LogSubjects.Translation, e.Message, e);
                    }

                    AlfaVocabulary voc = new AlfaVocabulary();
                    voc.GetFromStream(aReader);
                    voc.ClearReferencesBeforeRestore();

                    // Looks at the culture of the vocabulary and calls the appropriate save method
                    if (voc.Culture == CultureInfo.InvariantCulture.LCID){
                        // The invariant culture marks an original vocabulary, and any other
                        // culture is a translation. Both save methods return a record count that
                        // is added to totalRecords.
                        totalRecords += SaveOriginals(voc, null);
                    }
                    else {
                        totalRecords+=SaveVocabulary(voc, null, false);
                    }
                }
            }

			// The history section is read only on databases at or above this version, and then the
			// stream must contain it.
			if(AlfaDBVersion.Version >= 10020003)
			{
				if(progressHook != null) 
				{
					string info = Tr.Translate("Restore Vocabulary Update History") + "...";
					if(!progressHook(new ProgressStatus(info,0))) return false;
				}

				// Restore the Update History
				cant = aReader.ReadInt32();

                // Records are collected first and saved together. The history table is emptied
                // even when the section holds zero records, so restoring an empty section leaves
                // no history at all.
                AlfaVocUpdateHistoryInfoArray updHistory = new AlfaVocUpdateHistoryInfoArray();

				for(int i=0;i<cant;i++) 
				{
					try
					{
						if(progressHook != null) 
						{
							string info = Tr.Translate("Restore Vocabulary Update History") + " " + (i+1).ToString() + "(" + cant.ToString() + ")...";
							int percent = (int)((i * 1.0 / (cant * 1.0)) * 100.0);
			
							if(!progressHook(new ProgressStatus(info,percent))) return false;
						}
					}
					catch(Exception e)
					{
                        LogHelper.WriteDebug(QuanoLix.LogSubjects.Translation, e.Message,e);
					}
					AlfaVocUpdateHistoryInfo info2 = new AlfaVocUpdateHistoryInfo();
					info2.GetFromStream(aReader);

                    updHistory.Add(info2);
					
				}
                // Empty the update history table for overriding the instance with FK in it.
                DBManager.EmptyHistoryTable();
                // Save the history into Base Model Source.
                if (updHistory.Count > 0)
                    DBManager.SaveHistory(updHistory);
			}
            // Occurrences are read only for the menu function on a recent enough database, while
            // ArchiveVocabularyTables writes them only in the expand case. The caller must pair
            // these flags so the reader does not run past the end of the stream or stop before
            // this section.
            if (bIsMenuFunction && AlfaDBVersion.Version >= 10090004)
            {
                if (progressHook != null)
                {
                    string info = Tr.Translate("Restore Vocabulary Occurrences") + "...";
                    if (!progressHook(new ProgressStatus(info, 0))) return false;
                }
                cant = aReader.ReadInt32();//Cantidad de registros

                List<AlfaVocEntryOccurrences> occ = new List<AlfaVocEntryOccurrences>();

                for (int i = 0; i < cant; i++)
                {
                    try
                    {
                        if (progressHook != null)
                        {
                            string info = Tr.Translate("Restore Vocabulary Occurrences") + " " + (i + 1).ToString() + "(" + cant.ToString() + ")...";
                            // Same progress scheme as the other sections: the percent reflects the
                            // records finished before this one.
                            int percent = (int)((i * 1.0 / (cant * 1.0)) * 100.0);

                            if (!progressHook(new ProgressStatus(info, percent))) return false;
                        }
                    }
                    catch(Exception e)
                    {
                        LogHelper.WriteDebug(QuanoLix.LogSubjects.Translation, e.Message, e);
                    }
                    AlfaVocEntryOccurrences info2 = new AlfaVocEntryOccurrences();

                    info2.GetFromStream(aReader);
                    occ.Add(info2);
                }
                // Only a non-empty list is saved. Unlike the history, existing occurrence rows are
                // not emptied first.
                if (occ.Count > 0)
                    DBManager.SaveVocabularyOccurrences(occ, null);
            }
            if (progressHook != null)
            {
                string info = Tr.Translate("");
                if (!progressHook(new ProgressStatus(info, 100))) return false;
            }

			return true;

		}
		#endregion

        #region Automated translation

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, and turns null
        /// into an empty string. For example, it's becomes it''s.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Decides whether data entered in the data culture should also be translated into the
        /// primary culture. It returns true only when the data culture differs from the default
        /// culture's base and belongs to a culture flagged as instance-translation or default.
        /// Example: data culture A, primary B, and A flagged IsInstTrans gives true; if A has
        /// neither flag the result is false. Any exception gives false.
        /// </summary>
        public bool CheckTranslateToPrimary()
        {
            bool bTranslateToPrimaryForDataTranslations = false;
            try
            {          
                // Check if primary culture is different from default culture (secondary)
                int defaultCulture = ms.DataCulture;
                // An invariant data culture falls back to the primary culture, and the comparison
                // below then yields false.
                if (defaultCulture == System.Globalization.CultureInfo.InvariantCulture.LCID)
                    defaultCulture = ms.MultiCultureManager.DefaultCulture.BaseCulture;
                int primaryCulture = ms.MultiCultureManager.DefaultCulture.BaseCulture;

                if (defaultCulture != primaryCulture)
                {
                    // Check if the default culture is an instance translation culture
                    QuanoLix.AlfaIntArray instCultures = new QuanoLix.AlfaIntArray();
                    for (int i = 0; i < ms.MultiCultureManager.MMCultures.Count; i++)
                    {
                        AlfaMMCulture cult = ms.MultiCultureManager.MMCultures[i];
                        if (cult.IsInstTrans || cult.IsDefault)
                            instCultures.Add(cult.BaseCulture);
                    }

                    if (instCultures.Contains(defaultCulture))
                        bTranslateToPrimaryForDataTranslations = true;
                }
            }
            catch (Exception)
            {
                bTranslateToPrimaryForDataTranslations = false;
            }

            return bTranslateToPrimaryForDataTranslations;
        }

        public bool ClearInstanceAutomatedTranslations()
        {
            // Clear previous automated translations
            QuanoLix.AlfaIntArray instCultures = new QuanoLix.AlfaIntArray();
            // Fallback kept only when no configured culture is flagged default; otherwise the loop
            // replaces it with the default culture's base.
            int primaryCulture = 1033; 

            for (int i = 0; i < ms.MultiCultureManager.MMCultures.Count; i++)
            {
                AlfaMMCulture cult = ms.MultiCultureManager.MMCultures[i];                
                if (cult.IsDefault)
                    primaryCulture = cult.BaseCulture;
                // Builds a distinct list of base cultures with the default one at the front.
                // Several cultures that share a base add it only once.
                if (!instCultures.Contains(cult.BaseCulture))                
                    if (cult.IsDefault)
                        instCultures.AddAt(cult.BaseCulture, 0);                    
                    else
                        instCultures.Add(cult.BaseCulture);
            }
            

            // Returns one row per class that has automated translations recorded.
            string strSql = "SELECT A_CLASS_ID " +
                            "FROM " + AlfaTranslationManager.AUTO_TRANS_TABLE + " " +
                            "GROUP BY A_CLASS_ID";
            AlfaDataSet ds = ms.GetDataSetSql(strSql);

            bool bTranslateReports = false;
            bool bTranslateWorkflows = false;
            bool bErrorDeleting = false;
            for (int i = 0; i < ds.Count; i++)
            {
                int iId = ds.GetInt(i, "A_CLASS_ID");
                // Non-positive class ids are skipped, and so are classes that are not found or
                // have no table.
                if (iId > 0)
                {
                    // Find the class related to the translations
                    AlfaClass cls = ms.FindClassById(iId);

                    if (cls != null && cls.HasTable)
                    {
                        string strTable = cls.DBTableName;

                        // Report and workflow classes set flags, so their managers refresh
                        // translations once the clearing succeeds.
                        if (cls.Name.StartsWith("ALFA_REPORT"))
                            bTranslateReports = true;

                        if (cls.Name.StartsWith("WORKFLOW"))
                            bTranslateWorkflows = true;

                        // Load the automated translated properties for the class
                        AlfaStrArray arrProperties = new AlfaStrArray();
                        strSql = "SELECT PROP_NAME " +
                                 "FROM " + AlfaTranslationManager.AUTO_TRANS_TABLE + " " +
                                 " WHERE A_CLASS_ID = " + iId + " GROUP BY PROP_NAME ";
                        AlfaDataSet dsProp = ms.GetDataSetSql(strSql);
                        for (int j = 0; j < dsProp.Count; j++)
                        {
                            string strPropName = dsProp.GetString(j, "PROP_NAME");
                            arrProperties.Add(strPropName);
                        }

                        // Update the instances and delete the automated translations
                        bool bNotDeletedAutoTr = false;
                        foreach (string strPropName in arrProperties)
                        {
                            // A property that is missing, has no technical column, or is not
                            // translatable, or belongs to a class without instance translation, is
                            // skipped. Its automated rows are still deleted below, because
                            // bNotDeletedAutoTr stays false for it.
                            AlfaProperty prop = cls.GlobalProperties.Find(strPropName);

                            // If current culture is not translatable, no previous automated translations should be present.
                            if (prop != null && !string.IsNullOrEmpty(prop.TechName) &&
                                cls.EnableInstanceTranslation && prop.Translatable)
                            {
                                for (int k = 0; k < instCultures.Count; k++)
                                {
                                    int iCult = instCultures[k];

                                    string strUpdate = "UPDATE " + strTable + " ";
                                    // The primary culture lives in the bare column and every other
                                    // culture in a column with the LCID as suffix. With tech name
                                    // DESCR and culture 1036, the statement sets DESCR_1036 to
                                    // NULL. Only rows whose REFSTR appears as A_REF in an
                                    // automated row for this property and culture are cleared, so
                                    // values without such a row stay.
                                    if (iCult == primaryCulture)
                                        strUpdate += " SET " + prop.TechName + " = NULL ";
                                    else
                                        strUpdate += " SET " + prop.TechName + "_" + iCult + " = NULL ";
                                    strUpdate += " WHERE EXISTS (SELECT 1 FROM " + AlfaTranslationManager.AUTO_TRANS_TABLE + " A " + " ";
                                    strUpdate += "   WHERE A.A_REF = " + strTable + ".REFSTR " + " ";
                                    strUpdate += "   AND A.PROP_NAME = '" + EscapeSqlLiteral(strPropName) + "' AND A.CULTURE = " + iCult + " ) ";
                                    try
                                    {
                                        ms.ExecuteNativeSqlDirect(strUpdate);
                                    }
                                    catch (Exception exceptUpdate)
                                    {
                                        // A failed update is logged and marks this class, so its
                                        // automated rows are kept. The loops still go on through
                                        // the remaining cultures and properties.
                                        LogHelper.WriteError(LogSubjects.Translation, exceptUpdate.Message, exceptUpdate);
                                        bNotDeletedAutoTr = true;
                                        bErrorDeleting = true;
                                    }
                                }
                            }
                        }

                        // Clear the translation table
                        if (!bNotDeletedAutoTr)
                        {
                            // Automated rows for the class are deleted only when every column
                            // update for that class succeeded.
                            string strSql2 = "DELETE FROM " + AlfaTranslationManager.AUTO_TRANS_TABLE + " WHERE A_CLASS_ID = " + iId;
                            ms.ExecuteNativeSqlDirect(strSql2);
                        }
                    }
                }
            }

            // Any failure returns false before report and workflow translations are refreshed.
            if (bErrorDeleting)
                return false;

            if (bTranslateReports)
                ms.ReportManager.UpdateTranslation();

            if (bTranslateWorkflows)
            {
                ms.WorkflowManager.UpdateTranslation();
                ms.WorkflowManager.UpdateWorkflowTranslation();
            }
            
            return true;
        }

        public void ClearAutomatedTranslationsForVocabularies()
        {
            // Clear previous automated translations
            QuanoLix.AlfaIntArray instCultures = new QuanoLix.AlfaIntArray();

            // Same distinct, default-first culture list as in ClearInstanceAutomatedTranslations.
            for (int i = 0; i < ms.MultiCultureManager.MMCultures.Count; i++)
            {
                AlfaMMCulture cult = ms.MultiCultureManager.MMCultures[i];
                if (!instCultures.Contains(cult.BaseCulture))
                {
                    if (cult.IsDefault)
                        instCultures.AddAt(cult.BaseCulture, 0);
                    else
                        instCultures.Add(cult.BaseCulture);
                }
            }
            // With one culture or none there is nothing translated to clear, and the refresh calls
            // at the end are skipped too.
            if (instCultures.Count <= 1)
                return; // Vocabularies are not translatable

            // Deletes automatically generated entries in every listed culture, the default
            // included. The table check runs again on each pass.
            for (int i = 0; i < instCultures.Count; i++)
            {
                string strTable = "ALFA_VOCABULARIES";
                if (ms.DB.IsTableInDatabase(strTable))
                {

                    string strUpdate = "DELETE FROM " + strTable + " " +
                        " WHERE AUTOMATED_TRANSLATION = 1 AND CULTURE =" + instCultures[i].ToString();

                    ms.ExecuteNativeSqlDirect(strUpdate);
                }
            }

            // Report and workflow translations are refreshed unconditionally once the deletes have
            // run.
            ms.ReportManager.UpdateTranslation();
            ms.WorkflowManager.UpdateTranslation();
            ms.WorkflowManager.UpdateWorkflowTranslation();
        }

        public static bool IsAutomatedValue(
            AlfaModelSource ms,
            AlfaReference aRef, 
            string propName, 
            int culture,
            string textType = "plain")
        {
            // Existence check that returns at most one row: it uses TOP 1 for other drivers and
            // appends ROWNUM < 2 for Oracle instead.
            string strSql = "SELECT TOP 1 REFSTR  ";
            if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                strSql = "SELECT REFSTR  ";
            strSql += " FROM " + AlfaTranslationManager.AUTO_TRANS_TABLE + 
                " WHERE PROP_NAME = '" + EscapeSqlLiteral(propName) + "' " +
                " AND CULTURE = " + culture.ToString() +
                " AND A_REF=" + aRef.ToSqlString();
            
            // 'rich' restricts the check to rich-text rows, 'plain' to rows where IS_RICH_TEXT is
            // 0 or null, and any other textType applies no filter.
            if (textType == AlfaTranslatableTextTypes.rich.ToString())
                strSql += "AND IS_RICH_TEXT = 1 ";
            else if(textType == AlfaTranslatableTextTypes.plain.ToString())
                strSql += "AND (IS_RICH_TEXT = 0 OR IS_RICH_TEXT IS NULL) ";
            if(ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
    	        strSql += " AND ROWNUM < 2 ";

            AlfaDataSet ds = ms.GetDataSetSql(strSql);
            // True when an automated row exists for this instance, property and culture.
            if (ds.Count > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Creates a config instance that marks the property as Manual for the given instance, the
        /// same marker IsInstancePropertyAutoTranslatable treats as excluded. Any exception,
        /// including one caused by a missing config class, is swallowed, so the caller gets no sign
        /// of failure.
        /// </summary>
        public static void CreateAutoTranslationExcluded(AlfaModelSource ms, AlfaInstance aInstance, string propName)
        {
            AlfaClass clsEx = ms.FindClassByName(AUTO_TRANS_INSTANCE_CONFIG);
            try
            {
                AlfaInstance inst = ms.CreateInstance(clsEx);
                inst.PutValue("PROP_NAME", propName);
                inst.PutValue("A_VALUE", "Manual");
                inst.PutValue("PROP_ATTRIBUTE", "DataTranslation");
                inst.PutValue("INSTANCE_REF", aInstance.Reference);
                inst.PutValue("LAST_CHANGED", System.DateTime.Now);
            }
            catch (Exception) { }
        }

        public static AlfaReference GetOldAutoTranslation(AlfaModelSource ms, string original, int from, int to)
        {
            // Looks for a vocabulary entry with this exact original between the two cultures.
            // Single quotes in the original are doubled for the literal.
            string strSql = "SELECT REFSTR FROM " + AlfaTranslationManager.TRANS_TABLE + " " +
                "WHERE ORIGINAL = '" + original.Replace("'", "''") + "' " +
                "AND FROM_CULTURE = " + from.ToString() + " AND TO_CULTURE=" + to.ToString();

            // The extra condition uses the stored COMPUTED_ORIGINAL as a prefix LIKE pattern
            // against the original. Only the concatenation syntax differs: CONCAT on SQL Server
            // and || elsewhere. The first match's reference is returned, or AlfaReference.Empty if
            // there is none.
            if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                strSql += " AND '" + original.Replace("'", "''") + "' LIKE CONCAT(COMPUTED_ORIGINAL,'%')";
            else
                strSql += " AND '" + original.Replace("'", "''") + "' LIKE COMPUTED_ORIGINAL||'%' "; 
            AlfaDataSet ds = ms.GetDataSetSql(strSql);
            if (ds.Count > 0)
               return ds.GetReference(0, "REFSTR");

            return AlfaReference.Empty;
        }

        public static void CreateAutoTranslation(AlfaModelSource ms, AlfaInstance aInstance, string propName, int culture)
        {
            // Needs a non-empty default value and a defined translation for the target culture;
            // otherwise nothing is recorded.
            AlfaValue val = aInstance.GetValue(propName);
            string defaltStr = "";
            string translation = "";
            if (val != null && val.Defined())
                defaltStr= (string) val.Datum;
            if (string.IsNullOrEmpty(defaltStr))
                return;

            AlfaTrValue trVal = val.GetTranslation(culture);
            if (trVal == null || !trVal.Defined())
                return;

            translation = trVal.Datum;

            AlfaClass autoTransClass = ms.FindClassByName(AlfaTranslationManager.AUTO_TRANS_TABLE);
            // Reuses an existing vocabulary entry for the same original and culture pair. A new
            // one is created only when none is found.
            AlfaReference existing = AlfaTranslationManager.GetOldAutoTranslation(ms, defaltStr, ms.MultiCultureManager.DefaultCulture.BaseCulture, culture);
            
            if (AlfaReference.IsNullOrEmpty(existing))
            {
                AlfaClass trClass = ms.FindClassByName(AlfaTranslationManager.TRANS_TABLE);
                AlfaInstance voc = ms.CreateInstance(trClass);
                voc.PutValue("TO_CULTURE", culture);
                voc.PutValue("FROM_CULTURE", ms.MultiCultureManager.DefaultCulture.BaseCulture);
                string translationUpd = translation;
                string defaltStrUpd = defaltStr;
                // The computed values are the texts cut to 400 characters, with a wildcard
                // substitution that depends on the driver and trailing spaces trimmed.
                // GetOldAutoTranslation later uses them as LIKE patterns. On SQL Server '[' opens
                // a character class in LIKE, and it is replaced by %. Elsewhere '_' matches any
                // single character and is replaced by %. Example on Oracle: 'Part_A  ' becomes
                // 'Part%A'.
                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    // 400 is the max of COMPUTED_ORIGINAL and COMPUTED_TRANSLATON.
                    if (translationUpd.Length > 400)
                        translationUpd = translationUpd.Substring(0, 400);
                    translationUpd = translationUpd.Replace("[", "%");
                    translationUpd = translationUpd.TrimEnd(' ');

                    if (defaltStrUpd.Length > 400)
                        defaltStrUpd = defaltStrUpd.Substring(0, 400);
                    defaltStrUpd = defaltStrUpd.Replace("[", "%");
                    defaltStrUpd = defaltStrUpd.TrimEnd(' ');
                }
                else
                {
                    if (translationUpd.Length > 400)
                        translationUpd = translationUpd.Substring(0, 400);
                    translationUpd = translationUpd.Replace("_", "%");
                    translationUpd = translationUpd.TrimEnd(' ');

                    if (defaltStrUpd.Length > 400)
                        defaltStrUpd = defaltStrUpd.Substring(0, 400);
                    defaltStrUpd = defaltStrUpd.Replace("_", "%");
                    defaltStrUpd = defaltStrUpd.TrimEnd(' ');
                }
                // The full texts go into ORIGINAL and TRANSLATION; only the computed columns are
                // shortened.
                voc.PutValue("ORIGINAL", defaltStr);
                voc.PutValue("TRANSLATION", translation);
                voc.PutValue("LAST_UPDATE", System.DateTime.Now);
                voc.PutValue("AUTOMATED_TRANSLATION", true);
                voc.PutValue("COMPUTED_TRANSLATION", translationUpd);
                voc.PutValue("COMPUTED_ORIGINAL", defaltStrUpd);
                // The new entry's reference is kept so the link created below points at it.
                existing = voc.Reference;
            }

            // Create new automated translation instance
            AlfaInstance inst = ms.CreateInstance(autoTransClass);
            inst.PutValue("A_REF", aInstance.Reference);
            inst.PutValue("CULTURE", culture);
            inst.PutValue("PROP_NAME", propName);
            inst.PutValue("A_TR_REF", existing);
            inst.PutValue("LAST_UPDATE", System.DateTime.Now);
            inst.PutValue("A_CLASS_ID", aInstance.Reference.ClassId);
            inst.PutValue("UIDATACULTURE", ms.MultiCultureManager.DefaultCulture.BaseCulture);

            // ID is cast to string, so when it is defined it must hold a string value; it is
            // stored only when defined.
            AlfaValue aVal = aInstance.GetValue("ID");
            if (aVal != null && aVal.Defined())
                inst.PutValue("A_INSTANCE_ID", (string) aVal.Datum);
        }

        public static bool IsInstancePropertyAutoTranslatable(AlfaModelSource ms, AlfaReference aRef, string propName)
        {
            // Any DataTranslation config row for this instance and property whose value is not
            // 'ManualAndAutomated', such as 'Manual', disables automation. With no such row the
            // property counts as auto-translatable. INSTANCE_REF is compared with the quoted
            // aRef.ToString(), the form RegisterInstancePropertyAutoTranslatable writes.
            string strSql = "SELECT 1 FROM " + AlfaTranslationManager.AUTO_TRANS_INSTANCE_CONFIG + " WHERE PROP_NAME = '" + EscapeSqlLiteral(propName) + "' " +
                "AND PROP_ATTRIBUTE = 'DataTranslation' AND A_VALUE != 'ManualAndAutomated' AND INSTANCE_REF = '" + aRef.ToString() + "'";


            AlfaDataSet ds = ms.GetDataSetSql(strSql);
            if (ds.Count > 0)
                return false;

            return true;
        }

        public static void RegisterAutomatedTranslationsFromInstance(AlfaModelSource ms,AlfaReference newRef, AlfaReference oldRef, string property = null)
        {
            // Copies automated-translation links from oldRef to newRef, optionally for one
            // property only. Links already on newRef are deleted first, so calling this again does
            // not leave duplicates.
            string strSql = "SELECT REFSTR FROM " + AlfaTranslationManager.AUTO_TRANS_TABLE + " " +
                "WHERE A_REF = " + newRef.ToSqlString();            
            if (!String.IsNullOrEmpty(property))
            {
                strSql += " AND PROP_NAME = '" + EscapeSqlLiteral(property) + "' ";
            }

            // delete first if there where already added reference instances.
            AlfaDataSet ds = ms.GetDataSetSql(strSql);
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference aRef = ds.GetReference(i, "REFSTR");
                ms.DeleteInstance(aRef);
            }
            
            AlfaInstance oldInst = ms.GetInstance(oldRef);
            AlfaInstance newInst = ms.GetInstance(newRef);

            // Each old link supplies its vocabulary reference, culture, UI data culture and
            // property.
            strSql = "SELECT A_TR_REF, CULTURE, UIDATACULTURE, PROP_NAME FROM " + AlfaTranslationManager.AUTO_TRANS_TABLE + " " +
                "WHERE A_REF = " + oldRef.ToSqlString();
            if (!String.IsNullOrEmpty(property))
            {
                strSql += " AND PROP_NAME = '" + EscapeSqlLiteral(property) + "' ";
            }

            ds = ms.GetDataSetSql(strSql);

            AlfaClass trClass = ms.FindClassByName(AlfaTranslationManager.AUTO_TRANS_TABLE);
            AlfaClass autoClass = ms.FindClassByName(AlfaTranslationManager.AUTO_TRANS_INSTANCE_CONFIG);

            for (int i = 0; i < ds.Count; i++)
            {
                
                string strPropName = ds.GetString(i, "PROP_NAME");

                int culture = ds.GetInt(i, "CULTURE");
                int uiCulture = ds.GetInt(i, "UIDATACULTURE");
                
                AlfaValue aVal = oldInst.GetValue(strPropName);
                AlfaValue aValNew = newInst.GetValue(strPropName);

                // check if the property is configured for manual translation only
                strSql = " SELECT * FROM " + AlfaTranslationManager.AUTO_TRANS_INSTANCE_CONFIG + 
                    " WHERE INSTANCE_REF = " + oldRef.ToSqlString() + 
                    " AND A_VALUE = 'Manual' AND PROP_ATTRIBUTE = 'DataTranslation' AND PROP_NAME = '" + EscapeSqlLiteral(strPropName) + "'";
                // A Manual config on the old instance takes precedence. The property is recorded
                // in this thread's DisableAutoDataTranslation slot and copied as a Manual config
                // for newRef, and no link is created.
                if(ms.GetDataSetSql(strSql).Count>0)
                {
                    // there is a manual config and no need to make translation;

                    // save thread data to be able to find them after MultiCultural changes
                    Dictionary<AlfaReference,AlfaStrArray> dictProp= System.Threading.Thread.GetData(System.Threading.Thread.GetNamedDataSlot("DisableAutoDataTranslation")) as Dictionary<AlfaReference, AlfaStrArray>;
                    // The slot holds, for each thread, a dictionary from instance reference to
                    // property names. The entry for newRef is taken out, extended without
                    // duplicates and put back.
                    if(dictProp==null)
                    {
                        dictProp=new Dictionary<AlfaReference,AlfaStrArray>();
                        AlfaStrArray arr=new AlfaStrArray();
                        arr.Add(strPropName);
                        dictProp.Add(newRef,arr);
                    }
                    else
                    {
                        AlfaStrArray arr = new AlfaStrArray();
                        if(dictProp.ContainsKey(newRef))
                        {
                            dictProp.TryGetValue(newRef,out arr);
                            dictProp.Remove(newRef);
                        }
                        if(!arr.Contains(strPropName))arr.Add(strPropName);
                        dictProp.Add(newRef,arr);
                    }
                    System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("DisableAutoDataTranslation"), dictProp);

                    AlfaInstance inst = ms.CreateInstance(autoClass);
                    inst.PutValue("A_VALUE", "Manual");
                    inst.PutValue("PROP_ATTRIBUTE", "DataTranslation");
                    inst.PutValue("INSTANCE_REF", newRef);
                    inst.PutValue("PROP_NAME", strPropName);
                    inst.PutValue("LAST_CHANGED", System.DateTime.Now);
                    continue;
                }
                else if (aVal != null && aValNew != null  && aVal.Defined() && aValNew.Defined())
                {
                    // Values that are undefined on either instance produce no link. For the
                    // default culture the base values are compared; for other cultures the
                    // translations in that culture are compared. A link is copied only when the
                    // text is unchanged: old and new 'Red' copies it, while a new value of 'Blue'
                    // skips it.
                    if (culture == ms.MultiCultureManager.DefaultCulture.BaseCulture)
                    {
                        // This compares the values by content, not by object reference.
                        if (!object.Equals(aVal.Datum, aValNew.Datum))
                            continue;
                    }
                    else
                    {
                        AlfaTrValue val = aVal.GetTranslation(culture);
                        AlfaTrValue valNew = aValNew.GetTranslation(culture);
                        if (val == null || valNew == null || !val.Defined() || !valNew.Defined() || val.Datum != valNew.Datum)
                            continue;
                    }
                    string strId = "";
                    AlfaValue idVal = newInst.GetValue("ID");
                    if (idVal != null && idVal.Defined())
                        strId = (string)idVal.Datum;

                    // The new link reuses the old A_TR_REF and UIDATACULTURE, but takes its class
                    // id and ID from the new instance.
                    AlfaInstance inst = ms.CreateInstance(trClass);
                    inst.PutValue("A_TR_REF", ds.GetReference(i, "A_TR_REF"));
                    inst.PutValue("A_REF", newRef);
                    inst.PutValue("CULTURE", ds.GetInt(i, "CULTURE"));
                    inst.PutValue("PROP_NAME", strPropName);
                    inst.PutValue("A_CLASS_ID", newRef.ClassId);
                    inst.PutValue("A_INSTANCE_ID", strId);
                    inst.PutValue("LAST_UPDATE", System.DateTime.Now);
                    inst.PutValue("UIDATACULTURE", uiCulture);
                }
            }
        }
        
        public static void RegisterInstancePropertyAutoTranslatable(AlfaModelSource ms,AlfaReference aRef, string propName, string value)
        {
            try
            {
                // Removes any existing DataTranslation config for this instance and property
                // first, so at most one remains. A value other than 'Manual' leaves no row, which
                // IsInstancePropertyAutoTranslatable reads as auto-translatable.
                string strSql = "DELETE FROM " + AlfaTranslationManager.AUTO_TRANS_INSTANCE_CONFIG + " WHERE PROP_NAME = '" + EscapeSqlLiteral(propName) + "' " +
                        "AND PROP_ATTRIBUTE = 'DataTranslation' AND INSTANCE_REF = '" + aRef.ToString() + "'";

                ms.DB.ExecuteSql(strSql);
                if (value == "Manual")
                {
                    AlfaClass cls = ms.FindClassByName(AUTO_TRANS_INSTANCE_CONFIG);
                    // The row is inserted through raw SQL, so the instance id is reserved
                    // explicitly and REFSTR is built as classId-instanceId-0. For class id 57 and
                    // reserved id 12 it is 57-12-0.
                    int iAlfaID = ms.ReserveInstanceId(cls.Id, 1);
                    String strFk = cls.Id.ToString() + "-" + iAlfaID.ToString() + "-" + (0).ToString();
                    strSql = "INSERT INTO ALFA_INSTANCE_PROP_CONFIG (PROP_NAME,PROP_ATTRIBUTE,A_VALUE,INSTANCE_REF,LAST_CHANGED,REFSTR,MANDATEMASK,ALFA_INSTID,INSTGUID)";
                    // Only the current-date function differs between drivers: GETDATE() on SQL
                    // Server and SYSDATE otherwise.
                    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    {
    	              strSql += " VALUES ('" + EscapeSqlLiteral(propName) + "','DataTranslation','" + EscapeSqlLiteral(value) + "','" + aRef.ToString() + "',GETDATE(),'" + strFk +
                           "'," + "1" + "," + iAlfaID.ToString() + ",'" + AlfaGuid.New() + "')";
                    }
                    else
	                    strSql += " VALUES ('" + EscapeSqlLiteral(propName) + "','DataTranslation','" + EscapeSqlLiteral(value) + "','" + aRef.ToString() + "',SYSDATE,'" + strFk + 
                            "'," + "1" + "," + iAlfaID.ToString() + ",'" + AlfaGuid.New() + "')";
                    ms.DB.ExecuteSql(strSql);
                }
            }
            catch (Exception e) 
            {
                // Errors are logged at debug level and swallowed. If the insert fails after the
                // delete succeeded, the property is left with no config row.
                LogHelper.WriteDebug(LogSubjects.Translation, e.Message, e);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Binds the manager to a model source. Every instance method, and DBManager when no
        /// manager is held, relies on ms being set here.
        /// </summary>
        public AlfaTranslationManager(AlfaModelSource aMs)
		{
			ms=aMs;
			// Inicializa el flag que indica si me debo fijar si hay que traducir los valores de Default a alguna cultura de instancia
			// (En el caso de que estén habilitadas las traducciones de instancia)
			bSO_EnableTrToPrimary = true;
		}

		/// <summary>
		/// Delegates to the database manager, so an open connection is needed when no manager is
		/// held.
		/// </summary>
		public System.DateTime GetLastScanDate() 
		{
			return DBManager.GetLastScanDate();
		}


		#endregion

	}
}
