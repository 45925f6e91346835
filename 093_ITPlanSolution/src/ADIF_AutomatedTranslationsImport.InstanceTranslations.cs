/*
 * Copies translations into ALFA_INSTANCE_VOCABULARY in two phases during an import step. The first
 * phase takes rows of ALFA_VOCABULARIES for each culture and stores them as instance vocabulary
 * from the fixed culture 1033 and from the default culture's configured culture. The second phase
 * scans the translatable columns of qualifying class tables and stores the text pairs found
 * between cultures. Both phases use three work tables over the one connection held in instCountDB.
 * They drop texts the vocabulary already holds, keep one row per source text and culture pair,
 * reserve a block of instance ids and insert with SQL built per database driver. The connection is
 * closed in a finally block, and ReserveInstanceId uses that same field.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Import for automated translations and instance vocabulary translations .
	/// </summary>
	public partial class ADIF_AutomatedTranslationsImport : AlfaExecutable
	{
		/// <summary>
		/// Stores all automated translation for instances as instance vocabulary entries
		/// </summary>
		/// <param name="anImport">Import.</param>
		/// <param name="anEntry">An entry.</param>
		[AlfaMethod("ADIF_ImportHandler", "OnProcess")]
		public void StoreAllInstancesTranslations(ADIF_Import anImport, ADIF_ImportEntry anEntry) 
        {
          // The finally below closes the id connection on every exit, including the early returns
          // when there are too few cultures.
          try
          {
          	string msg = ""; 
            AlfaDatabase DB = anImport.Database;

		    // Fails the whole import entry before any database work when no automated translation
		    // service is configured.
		    if (!AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
                throw new Exception(SolTr.Translate("The automated translation service is not defined."));

            aMgr  = new AlfaTranslationManager(anImport.Database.ModelSource);
            bSO_EnableTrToPrimary = true;

            // instCountDB is the connection every work-table statement and id reservation below
            // runs on; it is a class field, so ReserveInstanceId works only while it is set.
            instCountDB= CreateInstanceIdConnection();
            
            // The vocabulary class is looked up once: its Id is passed when reserving ids and
            // forms the prefix of each inserted REFSTR, in both phases.
            AlfaClass aClass = Cntx.ModelSource.FindClassByName("ALFA_INSTANCE_VOCABULARY");

            // The three work tables are dropped and recreated for every culture pair and batch, so
            // their contents never carry over between iterations.
            String sTempTable = "INSTANCE_VOCABULARY_TMP";
            String sTempTable1 = "INSTANCE_VOCABULARY_TMP1";
            String sTempTable2 = "INSTANCE_VOCABULARY_TMP2";
            
            // Merge customer and automated translations in default language  
            AlfaIntArray lDefMMCulturesForTranslation = new AlfaIntArray();
            // lMMCultures gets the base culture of every multi-culture entry and drives the first
            // phase; lDefMMCulturesForTranslation keeps only the default culture and cultures with
            // instance translation, without duplicates, and drives the second phase.
            AlfaIntArray lMMCultures = new AlfaIntArray();
            // iDefCulture is used only when building column name suffixes in the second phase.
            int iDefCulture = DB.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;
            // Starts at 1033 and is replaced by the default culture's ConfigCulture when a default
            // culture is found.
            int iDefBaseInterface = 1033;
            
            for
                    (
                    int i = 0;
                    i < DB.ModelSource.MultiCultureManager.MMCultures.Count;
                    i++
                    )
            {
                // Example: entries A (default, base 7, config 1031), B (instance translation, base
                // 12) and C (neither, base 10) give lMMCultures [7, 12, 10],
                // lDefMMCulturesForTranslation [7, 12] and iDefBaseInterface 1031.
                AlfaMMCulture aCulture = DB.ModelSource.MultiCultureManager.MMCultures[i];
								lMMCultures.Add(aCulture.BaseCulture);
		        if(!aCulture.IsInstTrans && !aCulture.IsDefault)
		            continue;
						if(aCulture.IsDefault)
		        {
		            iDefBaseInterface= aCulture.ConfigCulture;
            		}
						if(lDefMMCulturesForTranslation.Contains(aCulture.BaseCulture))
		            continue;
		        // The default culture is put at index 0, so in the second phase, which only pairs
		        // an earlier index with a later one, it is always the source culture.
		        if(aCulture.IsDefault)
		            lDefMMCulturesForTranslation.AddAt(aCulture.BaseCulture,0);
		        else
		            lDefMMCulturesForTranslation.Add(aCulture.BaseCulture);
            }

                        // With a single culture there is nothing to translate between; returning
                        // here skips both phases.
                        if (lMMCultures.Count <= 1)
                            return;

            // The source cultures for the first phase are 1033 and, when different, the default
            // culture's configured culture; with the example above each of 7, 12 and 10 is filled
            // from both 1033 and 1031, six pairs.
            List<int> lConfigCultures = new List<int>();
            lConfigCultures.Add(1033);
            if (iDefBaseInterface != 1033)
                lConfigCultures.Add(iDefBaseInterface);
            for (int k = 0; k < lConfigCultures.Count; k++)
            {
                int iConfigCulture = lConfigCultures[k];
                for(int j=0;j<lMMCultures.Count;j++)
                {
                    int iCulture = lMMCultures[j];
                    // A culture is never paired with itself.
                    if (iCulture == iConfigCulture)
                        continue;

                    msg = SolTr.Translate("An error has occurred storing automated data translations:\t'{0}'\tfor the vocabulary \t from :\t'{3}' \t to \t'{4}' .");

                    try
                    {
                        // msg is the format used by the insert's catch below: {0} is the error
                        // text, {1} the source culture and {2} the target culture.
                        msg =
                            SolTr.Translate("An error has occurred storing vocabulary translations:\t'{0}'\t for the vocabulary\t from :\t'{1}' \t to \t'{2}' .");
                        // Dropping the work tables first lets the CREATE TABLE and SELECT INTO
                        // statements below run even when an earlier pair left them behind.
                        instCountDB.DeleteTableIfExists(sTempTable);
                        instCountDB.DeleteTableIfExists(sTempTable1);
                        instCountDB.DeleteTableIfExists(sTempTable2);
												string sSql = "";
												// Oracle builds the candidate rows in steps:
												// vocabulary translations without a customer
												// translation, then customer translations, then
												// removal of texts already stored for this pair in
												// either direction.
												if(Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
												{
													sSql =" CREATE TABLE "+sTempTable2+" AS \r\n";
													sSql +=" SELECT T.AUTOMATED_TRANSLATION, T.ORIGINAL, T.TRANSLATION \r\n";
													sSql +=" FROM ALFA_VOCABULARIES T \r\n";
													sSql +=" WHERE T.TRANSLATION IS NOT NULL AND T.CUSTOMER_TRANSLATION IS NULL  \r\n";
													// TRANSLATION is taken only where no customer
													// translation exists. The insert below takes
													// CUSTOMER_TRANSLATION wherever it exists.
													// So each row contributes a single text.
													sSql += " AND T.CULTURE ="+iCulture.ToString()+" \r\n";
													instCountDB.ExecuteSql(sSql);
													
													sSql =" INSERT INTO "+sTempTable2+" \r\n";
													sSql +=" SELECT T.AUTOMATED_TRANSLATION, T.ORIGINAL, T.CUSTOMER_TRANSLATION \r\n";
													sSql +=" FROM ALFA_VOCABULARIES T \r\n";
													sSql +=" WHERE T.CUSTOMER_TRANSLATION IS NOT NULL  \r\n";
													sSql += " AND T.CULTURE ="+iCulture.ToString()+" \r\n";
													instCountDB.ExecuteSql(sSql);

													// Removes candidates whose text already appears as
													// ORIGINAL for this direction; the next statement
													// removes those already stored as TRANSLATION for
													// the reverse direction, so running the import again
													// adds no duplicates.
													sSql = " DELETE FROM "+sTempTable2+" \r\n";
													sSql += " WHERE EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY V WHERE V.ORIGINAL LIKE "+sTempTable2+".ORIGINAL AND FROM_CULTURE = "+iConfigCulture.ToString()+" AND TO_CULTURE = "+iCulture.ToString()+")";
													instCountDB.ExecuteSql(sSql);
													sSql = " DELETE FROM "+sTempTable2+" \r\n";
													sSql += " WHERE EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY V WHERE V.TRANSLATION LIKE "+sTempTable2+".ORIGINAL AND TO_CULTURE = "+iConfigCulture.ToString()+" AND FROM_CULTURE = "+iCulture.ToString()+")";
													instCountDB.ExecuteSql(sSql);
													
													// Only built here; it runs at the shared ExecuteSql
													// after the branch, numbering rows with ROWNUM into
													// ROWNUM1.
													sSql =" CREATE TABLE "+sTempTable+" AS \r\n";
													sSql += " SELECT AUTOMATED_TRANSLATION, ORIGINAL, TRANSLATION, "+iConfigCulture.ToString()+" FROM_CULTURE, "+iCulture.ToString()+" TO_CULTURE \r\n";
													sSql += " , ROWNUM AS ROWNUM1 FROM "+sTempTable2;
													
												}
												else
												{
													// Other drivers do the same selection in one SELECT
													// INTO: non-empty translations without a customer
													// translation, joined by UNION with non-empty
													// customer translations, both filtered against the
													// vocabulary in either direction and numbered by
													// ORIGINAL.
													sSql += " SELECT VOC.AUTOMATED_TRANSLATION, VOC.ORIGINAL, VOC.TRANSLATION, "+iConfigCulture.ToString()+" FROM_CULTURE, "+iCulture.ToString()+" TO_CULTURE \r\n";
													sSql += " , ROW_NUMBER() OVER (ORDER BY ORIGINAL) AS ROWNUM1 ";		
													sSql += " INTO "+sTempTable+"\r\n";
													sSql += " FROM ( \r\n";
													sSql += " SELECT T.AUTOMATED_TRANSLATION, T.ORIGINAL, T.TRANSLATION \r\n";
													sSql += " FROM ALFA_VOCABULARIES T \r\n";
													sSql += " WHERE T.TRANSLATION IS NOT NULL AND T.TRANSLATION NOT LIKE '' AND (T.CUSTOMER_TRANSLATION IS NULL OR T.CUSTOMER_TRANSLATION LIKE '' ) \r\n";
													sSql += " AND T.CULTURE ="+iCulture.ToString()+" \r\n";
													sSql += " AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE ";
													// The LIKE against the stored COMPUTED_ORIGINAL
													// prefix pattern is combined with exact ORIGINAL
													// equality; a row counts as existing only when both
													// hold.
													sSql += " T.ORIGINAL LIKE CONCAT(COMPUTED_ORIGINAL,'%') ";
													sSql += " AND ORIGINAL = T.ORIGINAL AND FROM_CULTURE = "+iConfigCulture.ToString()+" AND TO_CULTURE = "+iCulture.ToString()+") \r\n";
													sSql += " AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE ";
													sSql += " T.ORIGINAL LIKE CONCAT(COMPUTED_TRANSLATION,'%') ";
													sSql += " AND TRANSLATION = T.ORIGINAL AND TO_CULTURE = "+iConfigCulture.ToString()+" AND FROM_CULTURE = "+iCulture.ToString()+") \r\n";
													// UNION also drops rows that are identical in all
													// three columns.
													sSql += " UNION \r\n";
													sSql += " SELECT T.AUTOMATED_TRANSLATION, T.ORIGINAL, T.CUSTOMER_TRANSLATION \r\n";
													sSql += " FROM ALFA_VOCABULARIES T  \r\n";
													sSql += " WHERE CUSTOMER_TRANSLATION IS NOT NULL AND CUSTOMER_TRANSLATION NOT LIKE  '' \r\n";
													sSql += " AND T.CULTURE ="+iCulture.ToString()+" \r\n";
													sSql += " AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE ";
													sSql += " T.ORIGINAL LIKE CONCAT(COMPUTED_ORIGINAL,'%') ";
													sSql += " AND ORIGINAL = T.ORIGINAL AND FROM_CULTURE = "+iConfigCulture.ToString()+" AND TO_CULTURE = "+iCulture.ToString()+") \r\n";
													sSql += " AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE ";
													sSql += " T.ORIGINAL LIKE CONCAT(COMPUTED_TRANSLATION,'%') ";
													sSql += " AND TRANSLATION = T.ORIGINAL AND TO_CULTURE = "+iConfigCulture.ToString()+" AND FROM_CULTURE = "+iCulture.ToString()+")	 \r\n";
													sSql += " ) VOC \r\n";
												}
                        // Runs the statement that fills the first work table for either driver.
                        int iCountRecs = instCountDB.ExecuteSql(sSql);
                        
                        if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
                        {
	                        sSql = "";  
													// Keeps one row per ORIGINAL and culture pair: the
													// group's highest ROWNUM1 is joined back to take
													// that row's TRANSLATION, and AUTOMATED_TRANSLATION
													// becomes 1 if any row of the group had it. Example:
													// rows 3 (automated, "Ouvrir") and 4 (not automated,
													// "Ouvre") for the same text give "Ouvre" with the
													// flag 1.
													sSql += " SELECT T.AUTOMATED_TRANSLATION, T.ORIGINAL, T.FROM_CULTURE, T.TO_CULTURE, A.TRANSLATION \r\n";
													sSql += " INTO "+sTempTable1+"\r\n";
													sSql += " FROM ( \r\n";
													sSql += " SELECT CAST(MAX(CAST(AUTOMATED_TRANSLATION as INT)) AS BIT) AS AUTOMATED_TRANSLATION,";
													sSql += "ORIGINAL, FROM_CULTURE, TO_CULTURE, MAX(ROWNUM1) AS ROWNUM1 \r\n";
													sSql += " FROM "+sTempTable+"\r\n";
													sSql += " GROUP BY ORIGINAL, FROM_CULTURE, TO_CULTURE ";
													sSql += " ) T, "+sTempTable+" A ";
													sSql += " WHERE T.ROWNUM1 = A.ROWNUM1 ";
												}
												else
												{
													sSql = "";
													// ROWNUM < 1 selects nothing, so this creates an
													// empty sTempTable1 with the right columns for the
													// insert below.
													sSql = " CREATE TABLE "+sTempTable1+" AS \r\n";
													sSql += " SELECT AUTOMATED_TRANSLATION, ORIGINAL, FROM_CULTURE, TO_CULTURE, TRANSLATION \r\n";
													sSql += " FROM "+sTempTable+" WHERE ROWNUM < 1";
													instCountDB.ExecuteSql(sSql);
													
													instCountDB.DeleteTableIfExists(sTempTable2);
													sSql = "";
													sSql = " CREATE TABLE "+sTempTable2+" AS \r\n";
													sSql += " SELECT AUTOMATED_TRANSLATION, ORIGINAL, FROM_CULTURE, TO_CULTURE, TRANSLATION \r\n";
													sSql += " FROM "+sTempTable;
													instCountDB.ExecuteSql(sSql);
													
													
													sSql =  "";
													// Among rows with equal ORIGINAL (compared with
													// DBMS_LOB.COMPARE) and the same culture pair, all
													// but the row with the lowest ROWID are deleted,
													// giving one row per text as on the other drivers.
													sSql += " DELETE FROM "+sTempTable2+" A ";
													sSql += " WHERE EXISTS ( ";
													sSql += " SELECT 1 FROM "+sTempTable2+" B ";
													sSql += " WHERE DBMS_LOB.COMPARE(A.ORIGINAL, B.ORIGINAL) = 0 ";
													sSql += " AND A.FROM_CULTURE = B.FROM_CULTURE ";
													sSql += " AND A.TO_CULTURE = B.TO_CULTURE ";
													sSql += " AND A.ROWID > B.ROWID";
													sSql += " )";
													iCountRecs = instCountDB.ExecuteSql(sSql);
													
													
	                        sSql = "";
													sSql += " INSERT INTO "+sTempTable1+" SELECT * FROM "+sTempTable2;							
												}
												
                       // On other drivers this runs the SELECT INTO, on Oracle the final INSERT;
                       // its count decides whether any ids are reserved.
                       iCountRecs = instCountDB.ExecuteSql(sSql);
                        
                        if (iCountRecs > 0)
                        {
                            // Reserves one more id than there are rows; the insert numbers rows
                            // from 1, so the ids used run from iStartInstId + 1 to iStartInstId +
                            // iCountRecs. Example: a start of 500 and 3 rows give ids 501, 502 and
                            // 503.
                            int iStartInstId = ReserveInstanceId(aClass, iCountRecs + 1);

                            string sCurrentDate = AlfaSql.GetDateTimeSql(DateTime.Now, DB.Alias.DatabaseDriver);
																						
                            sSql = "";
                            sSql += " INSERT INTO ALFA_INSTANCE_VOCABULARY (LAST_UPDATE, AUTOMATED_TRANSLATION, ORIGINAL, TRANSLATION, COMPUTED_ORIGINAL, COMPUTED_TRANSLATION, FROM_CULTURE, TO_CULTURE, ALFA_INSTID, MANDATEMASK, INSTGUID, REFSTR) \r\n";
                            sSql += " SELECT " + sCurrentDate + ", TMP1.AUTOMATED_TRANSLATION, TMP1.ORIGINAL, TMP1.TRANSLATION, ";
                            // COMPUTED_ORIGINAL and COMPUTED_TRANSLATION store a leading part of
                            // each text, cut by the substring call with length 401, with '[' on
                            // SQL Server or '_' elsewhere replaced by '%'; the NOT EXISTS checks
                            // use these values as LIKE prefix patterns.
                            if (DB.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                sSql += "RTRIM(REPLACE(SUBSTRING(TMP1.ORIGINAL,0,401),'[','%')), RTRIM(REPLACE(SUBSTRING(TMP1.TRANSLATION,0,401),'[','%')), ";
                            else
                                sSql += "RTRIM(REPLACE(SUBSTR(TMP1.ORIGINAL,0,401),'_','%')), RTRIM(REPLACE(SUBSTR(TMP1.TRANSLATION,0,401),'_','%')), ";
                            sSql += " TMP1.FROM_CULTURE, TMP1.TO_CULTURE, TMP1.ALFA_INSTID, TMP1.MANDATEMASK, TMP1.INSTGUID, ";
                            // REFSTR joins the vocabulary class id, the new instance id and 0 with
                            // hyphens, such as 42-501-0 for class 42 and id 501.
                            if (DB.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                sSql += " CONCAT('" + aClass.Id.ToString() + "-',CONCAT(TMP1.ALFA_INSTID,'-0')) AS REFSTR \r\n";
                            else
                                sSql += " '" + aClass.Id.ToString() + "-'||TMP1.ALFA_INSTID||'-0' AS REFSTR \r\n";
                            sSql += " FROM (	 \r\n";
                            sSql += " SELECT TMP.*, ";
                            if (DB.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                            {
                                sSql += " " + iStartInstId.ToString() + " + ROW_NUMBER() OVER (ORDER BY TMP.ORIGINAL) AS ALFA_INSTID ";
                                // INSTGUID is computed per row: a NEWID with its hyphens removed
                                // on SQL Server, a dbms_random string elsewhere.
                                sSql += " , SUBSTRING(REPLACE(CONVERT(varchar(255), NEWID()),'-',''), 0, 33) AS INSTGUID	\r\n";
                            }
                            else                                                                                                                                    
                            {
                                sSql += " " + iStartInstId.ToString() + " + ROWNUM AS ALFA_INSTID ";
                                sSql += " , dbms_random.string('X', 33) AS INSTGUID	\r\n";
                            }
                            sSql += " , 1 MANDATEMASK	\r\n";
                            sSql += " FROM " + sTempTable1 + " TMP) TMP1 \r\n";
                            // A failed insert for one culture pair is written to the import log,
                            // and the loop goes on with the next pair.
                            try
                            {
                                instCountDB.ExecuteSql(sSql);
                            }
                            catch (Exception e)
                            {
                                anImport.LogWriter.WriteError(string.Format(msg,e.Message, iConfigCulture, iCulture));
                            }
                            
                        }

                    }
                    catch (Exception e)
                    {
                        // Any other failure for a pair is written to the debug log and ends the
                        // whole method; the finally still closes the connection.
                        LogHelper.WriteDebug(LogSubjects.Model, e.Message,
                     e, false);
                        throw e;
                    }
                }
            }

          	// The second phase needs at least two cultures that are the default or have instance
          	// translation; otherwise the method ends here.
          	if (lDefMMCulturesForTranslation.Count <= 1)
            	return;
				for (int j = 0; j < DB.ModelSource.Classes.Count; j++)
        {
          AlfaClass aCurrentClass = DB.ModelSource.Classes[j];
          // Only classes that are visible, accessible, stored in a table, enabled for instance
          // translation, have auto-translatable properties and are not listed in
          // MMClassesForTranslations are scanned.
          if ((aCurrentClass.Visibility == Visibility.Hidden) || (aCurrentClass.Accessibility == AlfaAccessibility.None) || !aCurrentClass.HasTable || !aCurrentClass.EnableInstanceTranslation || !aCurrentClass.HasAutoTranslatableProperties ||
            	  AlfaTranslationManager.MMClassesForTranslations.Contains(aCurrentClass.Name)
            	  ) 
            continue;

        	  		msg = SolTr.Translate("An error has occurred storing automated data translations:\t'{0}'\tfor the class :\t'{1}').");	
		          //get record count				  
            int maxRowNumber = -1;
            try
            {
                // A failure to read the row count is logged with the class name, and only that
                // class is skipped.
                maxRowNumber = GetMaxRowNumber(aCurrentClass.Name);
            }
            catch (Exception e)
            {
            	  LogHelper.WriteDebug(LogSubjects.Model, e.Message,
               e, false);       
                anImport.LogWriter.WriteError(string.Format(msg,e.Message,aCurrentClass.Name));
                continue;
            }
            // A negative count skips the class; a count of 0 passes, but the batch loop below then
            // never runs.
            if (maxRowNumber < 0)
                continue;

            //get table fields
            AlfaPropertyArray lPropertyArr = aCurrentClass.GetAutoTranslatableProperties();
            msg = SolTr.Translate("An error has occurred storing automated data translations:\t'{1}') \t from :\t'{2}' \t to '{3}' .");	
				

            for (int k = 0; k < lPropertyArr.Count; k++)
            {
            		//Get customer and automated translations identifiers
				    List<string> lVocs = new List<string>();
				    // Plain text is always scanned; rich text only when the property has it, and
				    // the column suffix differs between the two.
				    lVocs.Add(AlfaTranslationManager.AlfaTranslatableTextTypes.plain.ToString());
				    if (aCurrentClass.GetEffectiveHasRichText(lPropertyArr[k]))
				    	lVocs.Add(AlfaTranslationManager.AlfaTranslatableTextTypes.rich.ToString());
				    foreach(string aVoc in lVocs)
				    {		          
				        for(int i=0;i<lDefMMCulturesForTranslation.Count;i++)
				        {
				            int iCulture = lDefMMCulturesForTranslation[i];
				            for(int l=0;l<lDefMMCulturesForTranslation.Count;l++)
				            {
				                // Only pairs with i < l are used, so each culture pair is scanned
				                // once, from the culture earlier in the list to the later one;
				                // equal culture values are skipped too.
				                if(i>=l)
				                    continue;
				                int iPositionInRowNum = 0;
				                if(lDefMMCulturesForTranslation[l] == iCulture)
				                    continue;
				                int iToCulture = lDefMMCulturesForTranslation[l];
				                string vocFromCol = lPropertyArr[k].TechName;
				                // The source and target column names are the property's TechName
				                // plus a suffix derived from the default culture, the chosen
				                // culture and the text kind.
				                vocFromCol += AlfaTranslationManager.GetDBColNameSufix(iDefCulture,iCulture,aVoc == "rich" ? true : false);
				                string vocToCol = lPropertyArr[k].TechName;
				                vocToCol += AlfaTranslationManager.GetDBColNameSufix(iDefCulture,iToCulture,aVoc == "rich" ? true : false);
				
				                // Rows are read in batches of 5000 instance ids: each pass raises
				                // the limit before querying and filters ALFA_INSTID up to it.
				                // Example: maxRowNumber 12000 gives passes with limits 5000, 10000
				                // and 15000. Rows from earlier batches are read again, but the NOT
				                // EXISTS checks drop texts already inserted.
				                while (iPositionInRowNum < maxRowNumber)
				                {
				                    iPositionInRowNum = iPositionInRowNum + 5000;
				
																instCountDB.DeleteTableIfExists(sTempTable);
				                        instCountDB.DeleteTableIfExists(sTempTable1);
				                        instCountDB.DeleteTableIfExists(sTempTable2);
				                        
				                        string sSql = "";
				                        if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
				                        {
				                            sSql = sSql + " SELECT T." + vocFromCol + " AS ORIGINAL, T." + vocToCol + " AS TRANSLATION, " + iCulture.ToString() + " FROM_CULTURE, " + iToCulture.ToString() + " TO_CULTURE \r\n";
				                            sSql += " , ROW_NUMBER() OVER (ORDER BY REFSTR) AS ROWNUM1 ";
				                            sSql = sSql + " INTO " + sTempTable + "\r\n";
				                        }
				                        else
				                        {          
				                            sSql = sSql + " SELECT T." + vocFromCol + " AS ORIGINAL, T." + vocToCol + " AS TRANSLATION, " + iCulture.ToString() + " FROM_CULTURE, " + iToCulture.ToString() + " TO_CULTURE \r\n";
				                            sSql += " , ROWNUM AS ROWNUM1 ";
				                        }
				                        sSql = sSql + " FROM " + aCurrentClass.DBTableName + " T \r\n";
				                        // Not check for empty string
				                        if (Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
				                            sSql = sSql + " WHERE T." + vocFromCol + " IS NOT NULL AND T." + vocFromCol + " NOT LIKE '' AND T." + vocToCol + " IS NOT NULL AND T." + vocToCol + " NOT LIKE ''   \r\n";
				                        else
				                            sSql = sSql + " WHERE T." + vocFromCol + " IS NOT NULL AND T." + vocToCol + " IS NOT NULL \r\n";

				                        // Don't add automated translations already existing in voc 
				                        if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
				                        {                    
				                            // A text is left out when the vocabulary already holds
				                            // it as ORIGINAL for this direction or as TRANSLATION
				                            // for the reverse one.
				                            sSql = sSql + " AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE T." + vocFromCol + " LIKE CONCAT(COMPUTED_ORIGINAL,'%') AND ORIGINAL = T." + vocFromCol + " AND FROM_CULTURE = " + iCulture.ToString() + " AND TO_CULTURE = " + iToCulture.ToString() + ") \r\n";
				                            sSql = sSql + " AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE T." + vocFromCol + " LIKE CONCAT(COMPUTED_TRANSLATION,'%') AND TRANSLATION = T." + vocFromCol + " AND FROM_CULTURE = " + iToCulture.ToString() + " AND TO_CULTURE = " + iCulture.ToString() + ") \r\n";
				                        }
				                        else
				                        {
				                            // Oracle makes the same check with LIKE on the stored
				                            // text and TO_CHAR of the column matched against the
				                            // prefix patterns.
				                            sSql = sSql + " AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE ORIGINAL LIKE T." + vocFromCol + " AND FROM_CULTURE = " + iCulture.ToString() + " AND TO_CULTURE = " + iToCulture.ToString() + " \r\n";
				                            sSql = sSql + " AND TO_CHAR(T." + vocFromCol + ") LIKE COMPUTED_ORIGINAL||'%' ) \r\n";
				                            sSql = sSql + " AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE TRANSLATION LIKE T." + vocFromCol + " AND FROM_CULTURE = " + iToCulture.ToString() + " AND TO_CULTURE = " + iCulture.ToString() + " \r\n";
                            sSql = sSql + " AND TO_CHAR(T." + vocFromCol + ") LIKE COMPUTED_TRANSLATION||'%' ) \r\n";
				                        }
				 			  
				                        sSql = sSql + " AND T.ALFA_INSTID <= " + iPositionInRowNum.ToString();
				                        int iCountRecs = 0;
				                        if(Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
				                        {
				                            try
				                            {
				                                // The CREATE TABLE with ROWNUM < 1 makes an empty
				                                // table shaped like the query, which then runs as an
				                                // INSERT into it; an exception from the CREATE is
				                                // ignored, leaving sSql as the plain query.
				                                string sTempSql = " CREATE TABLE "+sTempTable+" AS "+ sSql +" AND ROWNUM < 1";
				                                instCountDB.ExecuteSql(sTempSql);
				                                sSql = " INSERT INTO "+sTempTable+" "+sSql;
				                            }
				                            catch (Exception)
				                            {
				                            }
				                        }
				                        iCountRecs = instCountDB.ExecuteSql(sSql);				
																if (iCountRecs > 0)
				                        {
	                        if(Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
	                        {
													sSql = "";  
													// As in the first phase, one row per text and
													// culture pair is kept, the one with the highest
													// ROWNUM1, and its TRANSLATION is used.
													sSql += " SELECT T.ORIGINAL, T.FROM_CULTURE, T.TO_CULTURE, A.TRANSLATION \r\n";
													sSql += " INTO "+sTempTable1+"\r\n";
													sSql += " FROM ( \r\n";
													sSql += " SELECT ORIGINAL, FROM_CULTURE, TO_CULTURE, MAX(ROWNUM1) AS ROWNUM1 \r\n";
													sSql += " FROM "+sTempTable+"\r\n";
													sSql += " GROUP BY ORIGINAL, FROM_CULTURE, TO_CULTURE ";
													sSql += " ) T, "+sTempTable+" A ";
													sSql += " WHERE T.ROWNUM1 = A.ROWNUM1 ";
												}
												else
												{
													// Oracle copies the batch, creates an empty
													// sTempTable1 and deletes duplicate texts, keeping
													// the lowest ROWID, as in the first phase.
													instCountDB.DeleteTableIfExists(sTempTable2);
													sSql = "";
													sSql = " CREATE TABLE "+sTempTable2+" AS \r\n";
													sSql += " SELECT ORIGINAL, FROM_CULTURE, TO_CULTURE, TRANSLATION \r\n";
													sSql += " FROM "+sTempTable;
													instCountDB.ExecuteSql(sSql);
													
													sSql = "";
													sSql = " CREATE TABLE "+sTempTable1+" AS \r\n";
													sSql += " SELECT ORIGINAL, FROM_CULTURE, TO_CULTURE, TRANSLATION \r\n";
													sSql += " FROM "+sTempTable+" WHERE ROWNUM < 1";
													instCountDB.ExecuteSql(sSql);
													
													sSql =  "";
													sSql += " DELETE FROM "+sTempTable2+" A ";
													sSql += " WHERE EXISTS ( ";
													sSql += " SELECT 1 FROM "+sTempTable2+" B ";
													sSql += " WHERE DBMS_LOB.COMPARE(A.ORIGINAL, B.ORIGINAL) = 0 ";
													sSql += " AND A.FROM_CULTURE = B.FROM_CULTURE ";
													sSql += " AND A.TO_CULTURE = B.TO_CULTURE ";
													sSql += " AND A.ROWID > B.ROWID";
													sSql += " )";
													instCountDB.ExecuteSql(sSql);
													
													sSql = "";
													sSql += " INSERT INTO "+sTempTable1+" SELECT * FROM "+sTempTable2;											
												}	
                    iCountRecs = instCountDB.ExecuteSql(sSql);

                    if (iCountRecs > 0)
                    {
                        // Ids are reserved against the vocabulary class, not the scanned class,
                        // with the same +1 numbering as in the first phase.
                        int iStartInstId = ReserveInstanceId(aClass, iCountRecs + 1);

                        string sCurrentDate = AlfaSql.GetDateTimeSql(DateTime.Now, DB.Alias.DatabaseDriver);

                        sSql = "";
                        sSql += " INSERT INTO ALFA_INSTANCE_VOCABULARY (LAST_UPDATE, AUTOMATED_TRANSLATION, ORIGINAL, TRANSLATION, FROM_CULTURE, TO_CULTURE, ALFA_INSTID, MANDATEMASK, INSTGUID, COMPUTED_ORIGINAL, COMPUTED_TRANSLATION, REFSTR) \r\n";
                        // Rows taken from class tables are always stored with
                        // AUTOMATED_TRANSLATION 0.
                        sSql += " SELECT " + sCurrentDate + ", 0, TMP1.ORIGINAL, TMP1.TRANSLATION, TMP1.FROM_CULTURE, TMP1.TO_CULTURE, TMP1.ALFA_INSTID, TMP1.MANDATEMASK, TMP1.INSTGUID, ";
                        if (DB.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                            sSql += "RTRIM(REPLACE(SUBSTRING(TMP1.ORIGINAL,0,401),'[','%')), RTRIM(REPLACE(SUBSTRING(TMP1.TRANSLATION,0,401),'[','%')), ";
                        else
                            sSql += "RTRIM(REPLACE(SUBSTR(TMP1.ORIGINAL,0,401),'_','%')), RTRIM(REPLACE(SUBSTR(TMP1.TRANSLATION,0,401),'_','%')), ";
                        if (DB.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                            sSql += " CONCAT('" + aClass.Id.ToString() + "-',CONCAT(TMP1.ALFA_INSTID,'-0')) AS REFSTR \r\n";
                        else
                            sSql += " '" + aClass.Id.ToString() + "-'||TMP1.ALFA_INSTID||'-0' AS REFSTR \r\n";
                        sSql += " FROM (	 \r\n";
                        sSql += " SELECT TMP.*, ";
                        if (DB.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            sSql += " " + iStartInstId.ToString() + " + ROW_NUMBER() OVER (ORDER BY TMP.ORIGINAL) AS ALFA_INSTID ";
                            sSql += " , SUBSTRING(REPLACE(CONVERT(varchar(255), NEWID()),'-',''), 0, 33) AS INSTGUID	\r\n";
                        }
                        else
                        {
                            sSql += " " + iStartInstId.ToString() + " + ROWNUM AS ALFA_INSTID ";
                            sSql += " , dbms_random.string('X', 33) AS INSTGUID	\r\n";
                        }
                        sSql += " , 1 MANDATEMASK	\r\n";
                        sSql += " FROM " + sTempTable1 + " TMP) TMP1 \r\n";
                        // Unlike the first phase, a failed insert here is rethrown and ends the
                        // method.
                        try
                        {
                            instCountDB.ExecuteSql(sSql);
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }

                    }                        
				                        }
				                    }
				                }
				            }		        	
				        }
				    }
        }	
        // Drops the work tables once both phases finish.
        instCountDB.DeleteTableIfExists(sTempTable);
        instCountDB.DeleteTableIfExists(sTempTable1);
        instCountDB.DeleteTableIfExists(sTempTable2);
          }
          finally
          {
            if(instCountDB != null)
            {
              // Closing and nulling the field ends use of ReserveInstanceId for this run.
              instCountDB.Close();
              instCountDB = null;
            }
          }
        }
		    /// <summary>
        /// Reserves an instance id for a class and also defines if it reservers instance ids in seqpool or in seqitems counter
        /// </summary>
        /// <param name="aClass">Class for which to reserve an instance id.</param>
        /// <param name="aCount">Number of reserved instance ids for that class.</param>
        /// <returns>Starting instance id.</returns>
        public int ReserveInstanceId(AlfaClass aClass, int aCount)
        {
            // Delegates to the connection in instCountDB, so it can only be called while
            // StoreAllInstancesTranslations holds that connection; the returned value is the base
            // that the inserts add row numbers to.
            return instCountDB.ReserveInstanceId(aClass.Id, aCount);
        }

        /// <summary>
        /// Gets automated translations set on apply for translation messages for #MM
        /// </summary>
        /// <param name="anImport">Import.</param>
        /// <param name="anEntry">An entry.</param>
        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void GetAutoTranslationsForMM(ADIF_Import anImport, ADIF_ImportEntry anEntry) 
        {
            // Runs GetLowConfidenceTranslationsForMM with false as its third argument; what that
            // argument selects is decided inside that method.
            GetLowConfidenceTranslationsForMM(anImport, anEntry, false);
        }
	}
}
