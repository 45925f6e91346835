/*
 * Fills culture-specific translation columns of metamodel class tables from vocabulary tables, and
 * builds SQL that copies vocabulary matches into instance translation columns one block at a time.
 * GetLowConfidenceTranslationsForMM first works out which cultures to translate between. It then
 * calls GetAutoTranslations for each source/target pair, and finally clears and refills each
 * auto-translatable column of every eligible class from ALFA_VOCABULARIES. ExecuteUpdate stages
 * vocabulary matches for one window of instance ids in a temporary table and updates the target
 * column from it, running its SQL mostly through the instCountDB field.
 * GetLowConfidenceTranslationsForMM sets that field and aMgr at its start, and closes and clears
 * instCountDB in its finally block. RenewMetaModelLowConfidenceTranslations is the import-handler
 * entry that runs the same flow in renew mode.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using SolTr=AlfaCore.Tr;

namespace ITPlanSolution
{
	/// <summary>
	/// Importer for Automated Translations
	/// </summary>
	public partial class ADIF_AutomatedTranslationsImport : AlfaCore.AlfaExecutable
	{
            /// <summary>
            /// Genera las traducciones de instancia según las reglas de vocabulario. (Método interno SQL básico)
            /// 
            /// </summary>
            /// <param name="temporary_table">Temporary_table</param>
            /// <param name="blockSize">BlockSize</param>
            /// <param name="db">DB</param>
            /// <param name="currCulture">CurrCulture</param>
            /// <param name="toCulture">ToCulture</param>
            /// <param name="original">Original</param>
            /// <param name="translation">Translation</param>
            /// <param name="DBTableName">DBTableName</param>
            /// <param name="currID">CurrID</param>
            private Tuple<bool,bool> ExecuteUpdate(string temporary_table, int blockSize, AlfaCore.AlfaDatabase db, int currCulture, int toCulture,string original, string translation,string DBTableName, int currID, int propSize, string propName, AlfaClass aClass, QuanoLix.AlfaReference aInstRef = null, bool bTranslationToPrimaryStep = false, bool bValidateHtmlTranslation = false,string translationRT ="", string originalRT = "")
            {

                // A propSize of int.MaxValue or int.MinValue means no length limit. Any other size
                // is raised by one here and used as the length argument of SUBSTR/SUBSTRING below,
                // e.g. a property of size 50 yields SUBSTR(T.TRANSLATION,0,51).
                if (propSize!= int.MaxValue && propSize != int.MinValue)
                    propSize++;


                // Any leftover table of the same name is dropped, because the statement below
                // creates it again and would fail if it already existed.
                this.instCountDB.DeleteTableIfExists(temporary_table);

                string instIdQueryMSAccess;

                // Builds one statement that creates the temporary table from a union of two
                // selects: CREATE TABLE ... AS SELECT on non-Access drivers, SELECT ... INTO on
                // Access. Each row holds the text to match (ORIGINAL), the text to write
                // (TRANSLATION), the vocabulary REFSTR, the instance id and the instance REFSTR.
                string sqlQuery = $"";
                if (this.Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.Access)
                {
                    sqlQuery +=" CREATE TABLE "+temporary_table+" AS \r\n";
                }

                sqlQuery += " SELECT TMP.* \r\n";
                if (this.Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Access)
                {
                    sqlQuery +=" INTO "+temporary_table+" \r\n";
                }

                sqlQuery+=" FROM ( \r\n";

                // First branch, forward direction: the instance's source column matches a
                // vocabulary ORIGINAL recorded from currCulture to toCulture, and that entry's
                // TRANSLATION becomes the value to write.
                sqlQuery+=" SELECT T.ORIGINAL, ";
                if (propSize != int.MaxValue && propSize != int.MinValue)
                {
                    if (this.Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.Access)
                    {
                        sqlQuery+=" SUBSTR(T.TRANSLATION,0," + propSize.ToString()+") AS TRANSLATION, ";
                    }
                    else
                    {
                        sqlQuery +=" SUBSTRING(T.TRANSLATION,0," + propSize.ToString() + ") AS TRANSLATION, ";

                    }
                }
                else
                    sqlQuery +=" T.TRANSLATION, ";

                // The literal 'NULL' string is selected as INST_ID when the class has no ID global
                // property, so both branches keep the same column list.
                instIdQueryMSAccess ="'NULL'";
                if (aClass.GlobalProperties.Contains("ID"))
                    instIdQueryMSAccess ="C.ID";
                sqlQuery +=" T.REFSTR, "+instIdQueryMSAccess+" AS INST_ID, C.REFSTR AS INST_REFSTR \r\n";

                sqlQuery +="FROM ALFA_INSTANCE_VOCABULARY T, "+DBTableName+" C \r\n";
                if (this.Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.Access)
                {
                    // Besides matching ORIGINAL, the source value must start with
                    // COMPUTED_ORIGINAL. Access writes the same prefix test with CONCAT instead of
                    // the || operator and uses equality for the first test.
                    sqlQuery +="WHERE C."+original+" LIKE T.ORIGINAL \r\n";
                    sqlQuery +="AND C."+original+" LIKE T.COMPUTED_ORIGINAL||'%' \r\n";
                }
                else
                {
                    sqlQuery +="WHERE C."+original+" = T.ORIGINAL \r\n";
                    sqlQuery +="AND C."+original+" LIKE CONCAT(T.COMPUTED_ORIGINAL,'%') \r\n";
                }

                // With HTML validation on, in both branches, instances whose rich-text original
                // column is filled but whose rich-text translation column is empty are left out.
                if (bValidateHtmlTranslation)
                    sqlQuery += $"AND ( C.{originalRT} IS NULL OR C.{translationRT} IS NOT NULL ) \r\n";

                sqlQuery +="AND T.FROM_CULTURE = "+currCulture.ToString()+" \r\n";
                sqlQuery +="AND T.TO_CULTURE = "+toCulture.ToString()+" \r\n";
                
                // Instances whose LEADLANGUAGE already equals the target culture are not
                // translated; a NULL lead language still qualifies.
                if (aClass.GlobalProperties.Contains("LEADLANGUAGE"))
                    sqlQuery +="AND  (C.LEADLANGUAGE IS NULL OR C.LEADLANGUAGE  != "+toCulture.ToString()+") \r\n";

                // Instances with no source text are left out. Access also excludes empty strings,
                // as it does for the target and vocabulary columns below.
                sqlQuery +="AND C."+original+" IS NOT NULL \r\n";
                if (this.Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Access)
                    sqlQuery +=" AND C."+original+" != '' \r\n";

                // Outside the translation-to-primary step, only instances with no value yet in the
                // target column are picked, so existing translations are kept. In that step they
                // are overwritten.
                if (!bTranslationToPrimaryStep)
                {
                    sqlQuery +="AND (C."+translation+" IS NULL \r\n";
                    if (this.Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Access)
                        sqlQuery +=" OR C."+translation+" = ''  \r\n";

                    sqlQuery +=" )  \r\n";                
                }

                // Only vocabulary entries that have both a translation and a computed translation
                // qualify.
                sqlQuery+="AND T.TRANSLATION IS NOT NULL AND T.COMPUTED_TRANSLATION IS NOT NULL  \r\n";
                if (this.Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Access)
                    sqlQuery+=" AND T.TRANSLATION != '' AND T.COMPUTED_TRANSLATION != '' \r\n";

                // A non-empty instance reference restricts the run to that one instance. Otherwise
                // the block is the id window (currID - blockSize, currID], e.g. currID 1000 and
                // blockSize 500 cover ALFA_INSTID 501 to 1000.
                if (! QuanoLix.AlfaReference.IsNullOrEmpty(aInstRef))
                    sqlQuery +=" AND C.REFSTR = "+aInstRef.ToSqlString()+" ";
                else
                {
                    sqlQuery +="AND C.ALFA_INSTID <="+currID.ToString()+"\r\n";
                    sqlQuery +=" AND C.ALFA_INSTID >"+(currID-blockSize).ToString()+"\r\n";

                }

                // Instances whose own property config sets DataTranslation for this property to
                // anything but ManualAndAutomated are excluded. Single quotes in propName are
                // doubled to keep the SQL string literal intact.
                sqlQuery +=" AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_PROP_CONFIG WHERE INSTANCE_REF= C.REFSTR AND PROP_NAME = '"+propName?.Replace("'","''")+"' AND PROP_ATTRIBUTE = 'DataTranslation' AND A_VALUE != 'ManualAndAutomated' ) \r\n";

                // Oracle combines the branches with UNION ALL, which keeps duplicate rows; the
                // other drivers use UNION, which removes them.
                if (this.Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                    sqlQuery+=" UNION ALL \r\n";
                else
                    sqlQuery+=" UNION \r\n";

                // Second branch, reverse direction: the source column matches the TRANSLATION of
                // an entry recorded from toCulture into currCulture. That entry's ORIGINAL is
                // written, with columns swapped so the layout matches the first branch.
                sqlQuery+=" SELECT T.TRANSLATION AS ORIGINAL, ";
                if (propSize != int.MaxValue && propSize != int.MinValue)
                {
                    if (this.Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.Access)
                        sqlQuery +=" SUBSTR(T.ORIGINAL,0," + propSize.ToString()+") AS TRANSLATION, ";
                    else
                    {
                        sqlQuery +=" SUBSTRING(T.ORIGINAL,0," + propSize.ToString() + ") AS TRANSLATION, ";
                    }
                }
                else
                    sqlQuery +=" T.ORIGINAL AS TRANSLATION, ";

                sqlQuery +=" T.REFSTR, "+instIdQueryMSAccess+" AS INST_ID, C.REFSTR AS INST_REFSTR \r\n";

                sqlQuery +="FROM ALFA_INSTANCE_VOCABULARY T, "+DBTableName+" C \r\n";
                // Oracle compares with LIKE here, while the other drivers require exact equality.
                if (this.Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                    sqlQuery +="WHERE C."+original+" LIKE T.TRANSLATION \r\n";
                else
                    sqlQuery +="WHERE C."+original+"=T.TRANSLATION \r\n";

                // In this branch currCulture is the entry's target culture and toCulture its
                // source culture, the reverse of the first branch.
                sqlQuery +="AND T.TO_CULTURE = "+currCulture.ToString()+" \r\n";

                if (bValidateHtmlTranslation)
                    sqlQuery += $"AND ( C.{originalRT} IS NULL OR C.{translationRT} IS NOT NULL ) \r\n";

                if (aClass.GlobalProperties.Contains("LEADLANGUAGE"))
                    sqlQuery +="AND  (C.LEADLANGUAGE IS NULL OR C.LEADLANGUAGE  != "+toCulture.ToString()+") \r\n";

                sqlQuery +="AND T.FROM_CULTURE = "+toCulture.ToString()+" \r\n";
                sqlQuery +="AND C."+original+" IS NOT NULL  \r\n";
                if (this.Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Access)
                    sqlQuery +=" AND C."+original+" != '' \r\n";

                if (!bTranslationToPrimaryStep)
                {
                    sqlQuery +="AND (C."+translation+" IS NULL  \r\n";
                    if (this.Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Access)
                        sqlQuery +=" OR C."+translation+" = ''  \r\n";

                    sqlQuery +=" )  \r\n";                
                }

                // Mirrors the forward checks: the entry's ORIGINAL, which this branch writes, must
                // be present along with its computed form.
                sqlQuery+="AND T.ORIGINAL IS NOT NULL AND T.COMPUTED_ORIGINAL IS NOT NULL \r\n";
                if (this.Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Access)
                    sqlQuery+=" AND T.ORIGINAL != '' AND T.COMPUTED_ORIGINAL != '' \r\n";

                if (! QuanoLix.AlfaReference.IsNullOrEmpty(aInstRef))
                    sqlQuery +=" AND C.REFSTR = "+aInstRef.ToSqlString()+" ";
                else
                {
                    sqlQuery +="AND C.ALFA_INSTID <="+currID.ToString();
                    sqlQuery +=" AND C.ALFA_INSTID >"+(currID-blockSize).ToString();
                }
                sqlQuery +=" AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_PROP_CONFIG WHERE INSTANCE_REF= C.REFSTR AND PROP_NAME = '"+propName?.Replace("'","''")+"' AND PROP_ATTRIBUTE = 'DataTranslation' AND A_VALUE != 'ManualAndAutomated' ) \r\n";
                sqlQuery +=" ) TMP \r\n";

                // The row count of the staging statement decides whether any index or update is
                // built.
                int iNumCopies = instCountDB.ExecuteSql(sqlQuery);

                // On Oracle the count is taken from a COUNT(1) over the new temporary table
                // instead of from the execute result.
                if (this.Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                    iNumCopies = this.Cntx.ModelSource.GetDataSetSql("SELECT COUNT(1) AS A_TOTAL FROM "+temporary_table).GetInt(0,"A_TOTAL");

                // With no staged rows, nothing more runs and the method returns (false, false).
                if (iNumCopies > 0)
                {
                    // Index names are made unique from a new GUID with its dashes removed, cut to
                    // 23 characters, so that with the 7-character IND_TMP prefix each name is 30
                    // characters long.
                    string index_name = QuanoLix.AlfaGuid.New();
                    index_name = index_name.Replace("-","");
                    index_name = index_name.Substring(0,23);

                    // Indexes on REFSTR and INST_REFSTR support the correlated lookups of the
                    // update that follows.
                    sqlQuery = " CREATE INDEX IND_TMP"+index_name+" ON "+temporary_table+"(REFSTR)";
                    this.instCountDB.ExecuteSql(sqlQuery);

                    index_name = QuanoLix.AlfaGuid.New();
                    index_name = index_name.Replace("-","");
                    index_name = index_name.Substring(0,23);    //Oracle nessecita limitarlo a 30

                    sqlQuery = " CREATE INDEX IND_TMP"+index_name+" ON "+temporary_table+"(INST_REFSTR)";
                    this.instCountDB.ExecuteSql(sqlQuery);

                    // The update sets each instance's target column to one staged TRANSLATION
                    // whose ORIGINAL matches the instance's source column and whose INST_REFSTR is
                    // the instance REFSTR. ROWNUM < 2 or TOP 1 keeps the subquery to a single row
                    // when several entries match.
                    string sqlUpdate = "";
                    string sqlInnerSelect = "";
                    sqlInnerSelect +="UPDATE  "+DBTableName+"\r\n";
                    sqlInnerSelect +="SET "+translation+" = \r\n";

                    if (this.Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.Access)
                        sqlInnerSelect+=" (SELECT \r\n";
                    else
                        sqlInnerSelect+=" (SELECT TOP 1 \r\n";

                    sqlInnerSelect+="T.TRANSLATION \r\n";
                    sqlInnerSelect+="FROM "+temporary_table+" T \r\n";


                    // Oracle matches the staged ORIGINAL with LIKE, the other drivers with
                    // equality.
                    if (this.Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                        sqlInnerSelect +="WHERE "+DBTableName+"."+original+" LIKE T.ORIGINAL \r\n";
                    else
                        sqlInnerSelect +="WHERE "+DBTableName+"."+original+"=T.ORIGINAL \r\n";

                    sqlInnerSelect +="AND "+DBTableName+".REFSTR=T.INST_REFSTR \r\n";

                    // The WHERE EXISTS guard limits the update to rows that have a staged match.
                    // Without it, the scalar subquery would return no row for the others and set
                    // their column to NULL.
                    if (this.Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.Access)
                    {
                        sqlInnerSelect+=" AND ROWNUM < 2 ) ";
                        sqlUpdate+=sqlInnerSelect+ "  WHERE EXISTS ( SELECT 1 FROM "+temporary_table+" T WHERE "+DBTableName+"."+original+" LIKE T.ORIGINAL AND "+DBTableName+".REFSTR=T.INST_REFSTR ) ";
                    }
                    else
                    {
                        sqlInnerSelect+=") WHERE EXISTS ( SELECT 1 FROM "+temporary_table+" T WHERE "+DBTableName+"."+original+"=T.ORIGINAL AND "+DBTableName+".REFSTR=T.INST_REFSTR ) ";
                        sqlUpdate+=sqlInnerSelect;
                    }
                    // rows is the count returned by ExecuteSql for the update, used only for the
                    // second result value.
                    int rows = instCountDB.ExecuteSql(sqlUpdate);

                    // The first value reports that matches were staged. The second is true unless
                    // HTML validation was requested, in which case it is true only when the update
                    // reported at least one row.
                    return new Tuple<bool, bool>(true, !bValidateHtmlTranslation || rows>0);

                }

                return new Tuple<bool,bool>(false,false);

            }

            /// <summary>
            /// Recupera las traducciones de baja confianza para textos de metamodelo mediante el webservice
            /// 
            /// </summary>
            /// <param name="anImport">AnImport</param>
            /// <param name="anEntry">AnEntry</param>
            /// <param name="bIsRenew">BIsRenew</param>
            private void GetLowConfidenceTranslationsForMM(ADIF_Import anImport, ADIF_ImportEntry anEntry, bool bIsRenew = false)
            {
                // The try/finally closes and clears the instance-id connection opened below on
                // every exit, including the early return and any exception.
                try
                {
                    // Without an enabled automated translation service, the whole run stops with
                    // an error before any connection is opened.
                    if(! AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
                        throw new Exception(SolTr.Translate("The automated translation service is not defined."));
                    
                    this.aMgr = new  AlfaTranslationManager( anImport.Database.ModelSource);
                    AlfaIntArray translationCultures = new AlfaIntArray();

                    AlfaDatabase db = anImport.Database;

                    // instCountDB is a separate connection whose model source wraps the import
                    // database's one; ExecuteUpdate runs its SQL on this connection.
                    this.instCountDB = CreateInstanceIdConnection();
                    this.instCountDB.ModelSource = new AlfaSecondaryModelSource(db.ModelSource);

                    // Both values stay 1033 when no metamodel culture is marked default. Otherwise
                    // metaModelDefauLanguage takes the default culture's base culture, and
                    // defaultCulture takes the configured culture of the manager's default
                    // culture.
                    int defaultCulture = 1033;
                    int metaModelDefauLanguage = 1033;
                    for(int idx=0;idx<db.ModelSource.MultiCultureManager.MMCultures.Count;idx++)
                    {
                        AlfaMMCulture currCult = db.ModelSource.MultiCultureManager.MMCultures[idx];

                        if(currCult.IsDefault)
                        {
                            metaModelDefauLanguage = currCult.BaseCulture;
                            defaultCulture = db.ModelSource.MultiCultureManager.DefaultCulture.ConfigCulture;
                        }

                        // Each base culture is listed once, with the default one moved to the
                        // front, e.g. base cultures 1036 and 3082 with 3082 as default give [3082,
                        // 1036].
                        if(! translationCultures.Contains(currCult.BaseCulture))
                        {
                            if(currCult.IsDefault)
                                translationCultures.AddAt(currCult.BaseCulture,0);
                            else
                                translationCultures.Add(currCult.BaseCulture);
                        }
                    }

                    // With at most one culture there is nothing to translate between, so the
                    // method returns before reading the arguments.
                    if(translationCultures.Count <= 1)
                        return;

                    int currentCulture =1033;

                    int toCulture = int.MinValue;
                    string vocabulary = "";
                    bool bCopyCustomersEMToAllCultures = true;
                    // The argument string "NULL" means the argument was not given. An @ToCulture
                    // value switches from translating into every culture to translating into that
                    // one culture, parsed as an integer.
                    if(anImport.Arguments != null && anImport.Arguments.UserArgs != null)
                    {
                        vocabulary = anImport.Arguments.UserArgs["@Vocabulary"];
                        if(vocabulary == "NULL")
                            vocabulary = "";

                        if(anImport.Arguments.UserArgs["@ToCulture"] != null && anImport.Arguments.UserArgs["@ToCulture"] != "NULL")
                            bCopyCustomersEMToAllCultures = false;

                        if(! bCopyCustomersEMToAllCultures)
                            int.TryParse(anImport.Arguments.UserArgs["@ToCulture"],out toCulture);
                    }

                    // The vocabulary defaults to Customer, and only Standard or Customer are
                    // accepted.
                    if(String.IsNullOrEmpty(vocabulary))
                        vocabulary = "Customer";

                    if(vocabulary != "Standard" && vocabulary != "Customer")
                        throw new Exception(String.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"),"Vocabulary",vocabulary) + ": "+SolTr.Translate("Valid values are Standard or Customer"));

                    // A single target must be one of the collected cultures. The list is then cut
                    // down to that target and 1033 (currentCulture), walking backwards so RemoveAt
                    // does not skip entries.
                    if(!bCopyCustomersEMToAllCultures)
                    {
                        if(! translationCultures.Contains(toCulture))
                            throw new Exception(String.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"),"ToCulture",toCulture));

                        for(int idx=translationCultures.Count-1;idx>=0;idx--)
                        {
                            if(translationCultures[idx] != currentCulture && translationCultures[idx] != toCulture)
                                translationCultures.RemoveAt(idx);

                        }
                    }

                    // Culture 1033 is always put in the list, at the front, so it is both a
                    // possible target and a second source below, e.g. [3082, 1036] becomes [1033,
                    // 3082, 1036].
                    if(! translationCultures.Contains(1033))
                        translationCultures.AddAt(1033,0);
                    

                    // The initial System value is always replaced. Standard is stored as Public
                    // and not on the customer vocabulary; Customer is stored as Private and on the
                    // customer vocabulary.
                    AlfaAccessibility customerImportVocaulary = AlfaAccessibility.System;

                    // Marcamos como acceso A o C
                    bool storeOnCustomerVocabulary = true;
                    if( vocabulary == "Standard")
                    {
                        storeOnCustomerVocabulary  = false;
                        customerImportVocaulary  = AlfaAccessibility.Public;
                    }
                    else
                    {
                        storeOnCustomerVocabulary  = true;
                        customerImportVocaulary   =  AlfaAccessibility.Private;
                    }

                    AlfaDBTranslationManager translationManager = new AlfaDBTranslationManager(db.ModelSource);

                    // numCalls totals the values returned by GetAutoTranslations. It is reported
                    // as service calls in verbose mode and, in renew mode, decides whether the
                    // column update phase runs.
                    int numCalls=0;

                    List<string> translatedCultures = new List<string>();

                    // When the default culture is not 1033, the pair default-to-1033 is handled
                    // first. Each pair done is recorded as a "from_to" key so the loops below skip
                    // it.
                    if(defaultCulture != 1033)
                    {
                        // Si no estoy en Inglés hago recorrido de Vocabulario Inglés

                        int eligCulture = 1033;

                        string txtInfo="";
                        if(!bIsRenew)
                            txtInfo = String.Format(SolTr.Translate("Get low confidence translations for {0} vocabularies from {1} to {2}) "),vocabulary,defaultCulture,eligCulture);
                        else
                            txtInfo = String.Format(SolTr.Translate("Renew low confidence translations for {0} vocabularies from {1} to {2}) "),vocabulary,defaultCulture,eligCulture);
                        
                        anImport.LogWriter.WriteInfo(txtInfo);
                        
                        numCalls+=GetAutoTranslations(customerImportVocaulary,eligCulture,defaultCulture,storeOnCustomerVocabulary, db.ModelSource,anImport.LogWriter,null,bIsRenew);
                        
                        translatedCultures.Add(defaultCulture.ToString()+"_"+eligCulture.ToString());
                    }

                    // Every collected culture is then reached from the default culture and from
                    // 1033, skipping identical cultures and pairs already done. With default 3082
                    // and list [1033, 3082, 1036], the calls are 3082_1033, 3082_1036, 1033_3082
                    // and 1033_1036. With default 1033, the second outer pass finds every pair
                    // already recorded.
                    List<int> enumeratedCultures = new List<int>();
                    enumeratedCultures.Add(defaultCulture);
                    enumeratedCultures.Add(1033);

                    for(int idx1=0;idx1<enumeratedCultures.Count;idx1++)
                    {
                        int convertFromCulture = enumeratedCultures[idx1];

                        for(int idx2=0;idx2<translationCultures.Count;idx2++)
                        {
                            int convertToCulture = translationCultures[idx2];

                            if(convertToCulture == convertFromCulture)
                                continue;
                    
                            if(translatedCultures.Contains(convertFromCulture.ToString()+"_"+convertToCulture.ToString()))
                                continue;

                            string txtInfo="";
                            if(!bIsRenew)
                                txtInfo = String.Format(SolTr.Translate("Get low confidence translations for {0} vocabularies from {1} to {2}) "),vocabulary,convertFromCulture,convertToCulture);
                            else
                                txtInfo = String.Format(SolTr.Translate("Renew low confidence translations for {0} vocabularies from {1} to {2}) "),vocabulary,convertFromCulture,convertToCulture);

                            anImport.LogWriter.WriteInfo(txtInfo);
                            // GetAutoTranslations takes the target culture before the source
                            // culture.
                            numCalls+=GetAutoTranslations(customerImportVocaulary,convertToCulture,convertFromCulture,storeOnCustomerVocabulary, db.ModelSource,anImport.LogWriter,null,bIsRenew);

                            translatedCultures.Add(convertFromCulture.ToString()+"_"+convertToCulture.ToString());

                        }
                    }

                    if(anImport.LogWriter.IsVerboseMode)
                    {
                        string txtInfo = String.Format(SolTr.Translate("{0} calls to translate service."),numCalls);

                        anImport.LogWriter.WriteInfo(txtInfo);
                    }


                    // In renew mode, the class columns are rewritten only when at least one
                    // translation call was counted; a normal run always rewrites them.
                    if(numCalls>0 || !bIsRenew)
                    {
                        // Para cada clase de sistema
                        for(int idx=0;idx<AlfaTranslationManager.MMClassesForTranslations.Count;idx++)
                        {
                            // Classes not found in the model, without instance translation,
                            // hidden, system-accessible, without a table or without
                            // auto-translatable properties are skipped.
                            AlfaClass aClass = db.ModelSource.FindClassByName(AlfaTranslationManager.MMClassesForTranslations[idx]);
                            
                            if(aClass == null || !aClass.EnableInstanceTranslation)
                                continue;

                            if(aClass.Visibility == QuanoLix.Visibility.Hidden)
                                continue;

                            if(aClass.Accessibility == QuanoLix.AlfaAccessibility.System)
                                continue;

                            if(!aClass.HasTable)
                                continue;

                            if(!aClass.HasAutoTranslatableProperties)
                                continue;

                            string txtInfo = String.Format(SolTr.Translate("Update automated translations for class: {0}"),aClass.Name);
                            anImport.LogWriter.WriteInfo(txtInfo);

                            AlfaPropertyArray apArray = aClass.GetAutoTranslatableProperties();

                            // translationType stays "plain", so the rich-text flag passed to
                            // GetDBColNameSufix is false for every property. isRichText, taken
                            // from the property type, only controls truncation of the copied
                            // value.
                            string translationType = "plain";

                            // para todas las propiedades traducibles
                            for(int idx2=0;idx2<apArray.Count;idx2++)
                            {
                                bool isRichText = (apArray[idx2].Type == AlfaValueType.Text);

                                // pTextLength is the property size plus one, used as the length
                                // argument of SUBSTR/SUBSTRING on rich-text values.
                                int pTextLength = apArray[idx2].Size+1;

                                string origColumnName = apArray[idx2].TechName;

                                // The source column is the property's column for the default
                                // culture, named by appending the suffix GetDBColNameSufix
                                // returns.
                                string sufix = AlfaTranslationManager.GetDBColNameSufix(metaModelDefauLanguage,defaultCulture,translationType ==  AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString());

                                origColumnName+=sufix;

                                // Targets are metamodel cultures that are default or flagged for
                                // instance translation and also remain in translationCultures.
                                // When the default is 1033, 1033 itself is never a target.
                                for(int idx3=0;idx3<db.ModelSource.MultiCultureManager.MMCultures.Count;idx3++)
                                {
                                    int convertToCulture = db.ModelSource.MultiCultureManager.MMCultures[idx3].BaseCulture;

                                    if(convertToCulture == defaultCulture && defaultCulture == 1033)
                                        continue;
                                    
                                    if(!db.ModelSource.MultiCultureManager.MMCultures[idx3].IsInstTrans && !db.ModelSource.MultiCultureManager.MMCultures[idx3].IsDefault)
                                        continue;


                                    if(! translationCultures.Contains(convertToCulture))
                                        continue;

                                    // The target column is the property's column for this target
                                    // culture, named the same way as the source column.
                                    string objectColumnName = apArray[idx2].TechName;

                                    string sufix2 = AlfaTranslationManager.GetDBColNameSufix(metaModelDefauLanguage,convertToCulture,translationType ==  AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString());

                                    objectColumnName+=sufix2;

                                    // The target column is first cleared to NULL, limited by
                                    // condition2 when one applies, so rows without a vocabulary
                                    // match end up NULL rather than keeping an old value.
                                    string sqlUpdate= " UPDATE "+aClass.DBTableName+" SET "+objectColumnName+"= NULL";

                                    // condition2 is set only for 1033 and the default culture: for
                                    // 1033 it selects rows that are Public and Visible, for the
                                    // default culture the remaining rows. Classes with both
                                    // columns test them directly; publication and workflow
                                    // template definitions test their XMLDEF text. Other classes
                                    // skip these two cultures entirely, so their columns are
                                    // neither cleared nor refilled.
                                    string condition2="";

                                    // Las traducciones liberadas entran sin necesidad de importar.
                                    if(convertToCulture == 1033 ||  convertToCulture == defaultCulture)
                                    {
                                        if(aClass.GlobalProperties.Contains("ACCESSIBILITY") && aClass.GlobalProperties.Contains("VISIBILITY"))
                                        {
                                            if(convertToCulture == 1033)
                                                condition2+=" WHERE "+aClass.DBTableName+".ACCESSIBILITY = 'Public' AND "+aClass.DBTableName+".VISIBILITY = 'Visible' ";
                                            else if(convertToCulture == defaultCulture)
                                                condition2+=" WHERE NOT ("+aClass.DBTableName+".ACCESSIBILITY = 'Public' AND "+aClass.DBTableName+".VISIBILITY = 'Visible') ";
                                        }
                                        else if(aClass.Name == "ALFA_PUBLICATION_DEF" || aClass.Name == "WorkflowTemplate")
                                        {
                                            if(convertToCulture == 1033)
                                                condition2+=" WHERE "+aClass.DBTableName+".XMLDEF LIKE '%Accessibility=\"Public\" Visibility=\"Visible\"%' ";
                                            else if(convertToCulture == defaultCulture)
                                                condition2+=" WHERE "+aClass.DBTableName+".XMLDEF NOT LIKE '%Accessibility=\"Public\" Visibility=\"Visible\"%' ";
                                        }
                                        else if(aClass.Name == "Workflow")
                                        {
                                            // Workflow and WorkflowStep wrap the template XMLDEF
                                            // test in NOT EXISTS, which inverts it. For 1033 they
                                            // select rows with no public, visible template; for
                                            // the default culture, rows with no template lacking
                                            // that marker.
                                            condition2+=" WHERE NOT EXISTS (SELECT 1 FROM WORKFLOWTEMPLATE T WHERE "+aClass.DBTableName+".TEMPLATE = T.REFSTR ";// Sólo tienen acceso los ejemplares de plantillas bajo visibilidad de cultura
                                            if(convertToCulture == 1033)
                                                condition2+=" AND T.XMLDEF LIKE '%Accessibility=\"Public\" Visibility=\"Visible\"%' ";
                                            else if(convertToCulture == defaultCulture)
                                                condition2+=" AND T.XMLDEF NOT LIKE '%Accessibility=\"Public\" Visibility=\"Visible\"%' ";

                                            condition2+=" )  ";
                                        }
                                        else if(aClass.Name == "WorkflowStep")
                                        {
                                            condition2+=" WHERE NOT EXISTS (SELECT 1 FROM WORKFLOWTEMPLATE T, WORKFLOW W WHERE "+aClass.DBTableName+".WORKFLOW = W.REFSTR AND W.TEMPLATE = T.REFSTR ";// Sólo tienen acceso los ejemplares de plantillas bajo visibilidad de cultura
                                            if(convertToCulture == 1033)
                                                condition2+=" AND T.XMLDEF LIKE '%Accessibility=\"Public\" Visibility=\"Visible\"%' ";
                                            else if(convertToCulture == defaultCulture)
                                                condition2+=" AND T.XMLDEF NOT LIKE '%Accessibility=\"Public\" Visibility=\"Visible\"%' ";

                                            condition2+=" )  ";
                                        }
                                        else
                                            continue;
                                    }


                                    sqlUpdate+=condition2;
                                    db.ModelSource.ExecuteNativeSqlDirect(sqlUpdate);
                                                    
                                    // Automated vocabulary rows for this class, culture and
                                    // property are deleted before the column is refilled; single
                                    // quotes in the property name are doubled.
                                    sqlUpdate =" DELETE FROM ALFA_INSTANCE_VOC_AUTO WHERE A_CLASS_ID = "+aClass.Id.ToString()+" AND CULTURE = "+convertToCulture.ToString()+" AND PROP_NAME = '"+apArray[idx2].TechName?.Replace("'","''")+"' ";

                                    db.ModelSource.ExecuteNativeSqlDirect(sqlUpdate);

                                    //Update de las comunes
                                    if(db.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Access)
                                    {
                                        // Each row takes the first METAMODEL vocabulary entry from
                                        // the default culture into the target whose ORIGINAL
                                        // equals the source column, preferring TRANSLATION and
                                        // falling back to CUSTOMER_TRANSLATION. Rich-text values
                                        // are cut to pTextLength. Access uses TOP 1 and SUBSTRING.
                                        sqlUpdate =" UPDATE "+aClass.DBTableName+" SET "+objectColumnName+"= (";

                                        if(isRichText)
                                            sqlUpdate+="SELECT TOP 1 SUBSTRING(CASE WHEN TRANSLATION IS NOT NULL THEN TRANSLATION ELSE CUSTOMER_TRANSLATION END,0,"+pTextLength.ToString()+") FROM ALFA_VOCABULARIES WHERE CULTURE = "+convertToCulture.ToString()+" AND ORIG_CULTURE = "+defaultCulture.ToString()+" AND SOURCE = 'METAMODEL' AND ORIGINAL = "+aClass.DBTableName+"."+origColumnName+" )";
                                        else
                                            sqlUpdate+="SELECT TOP 1 CASE WHEN TRANSLATION IS NOT NULL THEN TRANSLATION ELSE CUSTOMER_TRANSLATION END FROM ALFA_VOCABULARIES WHERE CULTURE = "+convertToCulture.ToString()+" AND ORIG_CULTURE = "+defaultCulture.ToString()+" AND SOURCE = 'METAMODEL' AND ORIGINAL = "+aClass.DBTableName+"."+origColumnName+" )";
                                    }
                                    else
                                    {
                                        // Non-Access drivers limit the subquery with ROWNUM < 2.
                                        // Here plain text compares ORIGINAL with LIKE, while rich
                                        // text uses equality.
                                        sqlUpdate =" UPDATE "+aClass.DBTableName+" SET "+objectColumnName+"= (";

                                        if(isRichText)
                                            sqlUpdate+="SELECT SUBSTR(CASE WHEN TRANSLATION IS NOT NULL THEN TRANSLATION ELSE CUSTOMER_TRANSLATION END,0,"+pTextLength.ToString()+") FROM ALFA_VOCABULARIES WHERE CULTURE = "+convertToCulture.ToString()+" AND ORIG_CULTURE = "+defaultCulture.ToString()+" AND SOURCE = 'METAMODEL' AND ORIGINAL = "+aClass.DBTableName+"."+origColumnName+" AND ROWNUM < 2)";
                                        else
                                            sqlUpdate+="SELECT CASE WHEN TRANSLATION IS NOT NULL THEN TRANSLATION ELSE CUSTOMER_TRANSLATION END FROM ALFA_VOCABULARIES WHERE  CULTURE = "+convertToCulture.ToString()+" AND ORIG_CULTURE = "+defaultCulture.ToString()+" AND SOURCE = 'METAMODEL' AND ORIGINAL LIKE "+aClass.DBTableName+"."+origColumnName+" AND ROWNUM < 2)";
                                    }

                                    // condition2 already starts with WHERE, so the EXISTS guard is
                                    // joined to it with AND; otherwise the guard opens the WHERE
                                    // clause.
                                    if(! String.IsNullOrEmpty(condition2))
                                    {
                                        sqlUpdate+=condition2;
                                        sqlUpdate+=" AND ";
                                    }
                                    else
                                        sqlUpdate+=" WHERE ";

                                        
                                    // The EXISTS guard skips rows without a vocabulary entry
                                    // instead of writing NULL from an empty subquery. Oracle
                                    // matches with LIKE, the others with equality.
                                    if(db.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                                        sqlUpdate+=" EXISTS ( SELECT 1 FROM ALFA_VOCABULARIES WHERE   CULTURE = "+convertToCulture.ToString()+" AND ORIG_CULTURE = "+defaultCulture.ToString()+" AND SOURCE = 'METAMODEL' AND ORIGINAL LIKE "+aClass.DBTableName+"."+origColumnName+" )";
                                    else
                                        sqlUpdate+=" EXISTS ( SELECT 1 FROM ALFA_VOCABULARIES WHERE   CULTURE = "+convertToCulture.ToString()+" AND ORIG_CULTURE = "+defaultCulture.ToString()+" AND SOURCE = 'METAMODEL' AND ORIGINAL = "+aClass.DBTableName+"."+origColumnName+" )";
                                                    

                                    db.ModelSource.ExecuteNativeSqlDirect(sqlUpdate);

                                    // Copy to standard if is default culture (old language)
                                    if( vocabulary == "Standard" && defaultCulture != 1033 && convertToCulture != 1033 && db.ModelSource.MultiCultureManager.DataCultures.Contains(1033))
                                    {
                                        // This second fill reads the property's column suffixed
                                        // "_1033" and entries recorded from 1033. It runs after
                                        // the default-culture fill, so any row it matches gets the
                                        // 1033-based translation instead.
                                        string origColumnName2 =apArray[idx2].TechName+"_"+1033.ToString() ;

										if(db.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Access)
										{
											sqlUpdate =" UPDATE "+aClass.DBTableName+" SET "+objectColumnName+"= (";

											if(isRichText)                                            
												sqlUpdate+="SELECT TOP 1 SUBSTRING(CASE WHEN TRANSLATION IS NOT NULL THEN TRANSLATION ELSE CUSTOMER_TRANSLATION END,0,"+pTextLength.ToString()+") FROM ALFA_VOCABULARIES WHERE CULTURE = "+convertToCulture.ToString()+" AND ORIG_CULTURE = "+1033.ToString()+" AND  SOURCE = 'METAMODEL' AND ORIGINAL = "+aClass.DBTableName+"."+origColumnName2+" )";
											else
												sqlUpdate+="SELECT TOP 1 CASE WHEN TRANSLATION IS NOT NULL THEN TRANSLATION ELSE CUSTOMER_TRANSLATION END FROM ALFA_VOCABULARIES WHERE CULTURE = "+convertToCulture.ToString()+" AND ORIG_CULTURE = "+1033.ToString()+" AND SOURCE = 'METAMODEL' AND ORIGINAL = "+aClass.DBTableName+"."+origColumnName2+" )";
										}
										else
										{
											sqlUpdate =" UPDATE "+aClass.DBTableName+" SET "+objectColumnName+"= (";

											if(isRichText)
												sqlUpdate+="SELECT SUBSTR(CASE WHEN TRANSLATION IS NOT NULL THEN TRANSLATION ELSE CUSTOMER_TRANSLATION END,0,"+pTextLength.ToString()+") FROM ALFA_VOCABULARIES WHERE CULTURE = "+convertToCulture.ToString()+" AND ORIG_CULTURE = "+1033.ToString()+" AND  SOURCE = 'METAMODEL' AND ORIGINAL = "+aClass.DBTableName+"."+origColumnName2+" AND ROWNUM < 2)";
											else
												sqlUpdate+="SELECT CASE WHEN TRANSLATION IS NOT NULL THEN TRANSLATION ELSE CUSTOMER_TRANSLATION END FROM ALFA_VOCABULARIES WHERE  CULTURE = "+convertToCulture.ToString()+" AND ORIG_CULTURE = "+1033.ToString()+" AND SOURCE = 'METAMODEL' AND ORIGINAL LIKE "+aClass.DBTableName+"."+origColumnName2+" AND ROWNUM < 2)";
										}

										// Uses the same WHERE/AND joining and EXISTS guard as the
										// default-culture fill, here keyed on 1033 and the "_1033"
										// column.
										if(! String.IsNullOrEmpty(condition2))
										{
											sqlUpdate+=condition2;
											sqlUpdate+=" AND ";
										}
										else
											sqlUpdate+=" WHERE ";

                                            
										if(db.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
											sqlUpdate+=" EXISTS ( SELECT 1 FROM ALFA_VOCABULARIES WHERE CULTURE = "+convertToCulture.ToString()+" AND ORIG_CULTURE = "+1033.ToString()+" AND SOURCE = 'METAMODEL' AND ORIGINAL LIKE "+aClass.DBTableName+"."+origColumnName2+" )";
										else
											sqlUpdate+=" EXISTS ( SELECT 1 FROM ALFA_VOCABULARIES WHERE CULTURE = "+convertToCulture.ToString()+" AND ORIG_CULTURE = "+1033.ToString()+" AND SOURCE = 'METAMODEL' AND ORIGINAL = "+aClass.DBTableName+"."+origColumnName2+" )";

                                        db.ModelSource.ExecuteNativeSqlDirect(sqlUpdate);
                                    }

                                
                                }

                            }

                        }
                    }
                }
                finally
                {
                    // Clearing the field after Close leaves no closed connection held in the
                    // shared field.
                    if(this.instCountDB != null)
                    {
                        this.instCountDB.Close();
                        this.instCountDB = null;
                    }

                }

            }

                /// <summary>
                /// Métodos internos
                /// 
                /// </summary>
                /// <param name="anImport">AnImport</param>
                /// <param name="anEntry">AnEntry</param>
                [ AlfaMethod("ADIF_ImportHandler", "OnProcess")]
                public void RenewMetaModelLowConfidenceTranslations(ADIF_Import anImport, ADIF_ImportEntry anEntry)
            {
                // Renew mode changes the log wording to Renew and makes the class column update
                // depend on at least one counted translation call.
                this.GetLowConfidenceTranslationsForMM(anImport, anEntry,true);
            }





	}
}
