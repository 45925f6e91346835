/*
 * Keeps links between instance texts and a shared vocabulary of machine-made translations, and
 * runs the background job that fetches low-confidence translations. RefreshInstancesAutomatedText
 * and RemoveChangedAutoTexts read and delete rows of ALFA_INSTANCE_VOC_AUTO. Each such row ties an
 * instance property in one culture to an ALFA_INSTANCE_VOCABULARY entry, and the work goes through
 * a passed AlfaDatabase with raw SQL or through the model source.
 * GetInstanceTranslationsForCultureADIF gets a text via Getranslation and builds an unsaved
 * vocabulary instance with LIKE-ready computed columns. The job runs from
 * RegisterGetAutoTranslationsJob, which stores the request as XML under "@Content", through
 * DoGetAutoTranslationsEvent or DoGetAutoTranslations, into ExecuteGetAutoTranslationsJob, which
 * records progress and its log in an ALFA_MMUPDATE_HISTORY instance. The entry points set the
 * shared ms field from the context before anything else uses it.
 */
using QuanoLix;
using AlfaCore.Design;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Data;
using System.Text.Json.Nodes;
using static AlfaCore.AlfaTranslationManager.AlfaTranslatableTextTypes;
using System.Linq;

using Microsoft.Extensions.Primitives;
using System.Xml.Serialization;
using Microsoft.Extensions.Options;



namespace AlfaCore
{
    public partial class AlfaTranslationManager : AlfaExecutable
    {
        /// <summary>
        /// Propagates a changed translation to the instances that share the same automated translation
        /// </summary>
        public void RefreshInstancesAutomatedText(AlfaReference instanceRef, string propNameChanged, int cultureChanged, bool updateAllInstances, string textType, AlfaDatabase dbADIF = null, List<int> culturesNotChanged = null, string newText = null)
        {
            // The changed instance supplies the text to propagate. Rich and plain texts are read
            // through different accessors and are kept apart by the IS_RICH_TEXT column in every
            // query below.
            AlfaInstance textChangedInstance = ms.GetInstance(instanceRef);
            AlfaTrValue trValueInstance = null;

            if (textType == AlfaTranslatableTextTypes.rich.ToString())
            {
                // Rich text is read as a translation for cultureChanged, with the
                // default-or-config culture code passed as the second argument. The is-check
                // guards the cast, so a value of another type leaves trValueInstance null.
                AlfaValue aValue = textChangedInstance.GetValue(propNameChanged);
                if ((aValue is AlfaTextValue)&&(aValue!=null))
                {
                  
                    trValueInstance = (aValue as AlfaTextValue).GetRichTrValue(
                        cultureChanged, ms.MultiCultureManager.DefaultOrConfigCultureCode);
                }
            }
            else
            {
                // Plain text reads the stored translation of the property for the changed culture.
                trValueInstance = textChangedInstance.GetValueTranslation(propNameChanged, cultureChanged);
            }
           
            // trText stays empty when there is no translation or it is not Defined. An empty
            // trText later turns the propagation into NULL writes and clears.
            string trText = "";
            if (trValueInstance!=null)
            {
                if (trValueInstance.Defined())
                    trText = trValueInstance.Datum;
            }

            // newText defaults to the instance's own text and is used only for the vocabulary
            // update at the end.
            if (string.IsNullOrEmpty(newText))
                newText = trText;

            // Set only in the culture-127 branch below, where it selects the base-column form of
            // the writes.
            bool bRemoveWasPerformed = false;
            // Replacing empty texts with default language texts
            // All is replaced for this instances
            if (cultureChanged == 127 && string.IsNullOrEmpty(trText))
            {
                // In this branch the culture is remapped to the default base culture and
                // updateAllInstances is forced off, so no other instance sharing the vocabulary
                // entry is touched. Every path through the branch ends in a return, so the
                // propagation below never runs for it.
                cultureChanged = ms.MultiCultureManager.DefaultCulture.BaseCulture;
                bRemoveWasPerformed = true;

                updateAllInstances = false;

                // The class and property are resolved for column names: DBFieldName gives the base
                // column, and a culture suffix is appended to it.
                AlfaClass aClass = ms.FindClassById(instanceRef.ClassId);
                AlfaProperty aProp = aClass.GetProperty(propNameChanged);

                // Removing null
                string newTextForTrans = "NULL";

                // Removing all automated translations of this instance
                if (dbADIF != null)
                {
                    // Removes all automated links of this property on this instance for the
                    // current kind of text, so the instance no longer follows any shared
                    // vocabulary entry.
                    string deleteStr = " DELETE FROM ALFA_INSTANCE_VOC_AUTO";
                    deleteStr = deleteStr + " WHERE A_REF = " + instanceRef.ToSqlString();
                    deleteStr = deleteStr + " AND PROP_NAME = '" + propNameChanged.Replace("'", "''") + "'";

                    if (textType == AlfaTranslatableTextTypes.rich.ToString())
                    {
                        deleteStr += " AND IS_RICH_TEXT = 1";
                    }
                    else
                    {
                        deleteStr += " AND (IS_RICH_TEXT = 0 OR IS_RICH_TEXT IS NULL ) ";
                    }
                    dbADIF.ExecuteSql(deleteStr);

                    // Clearing the texts of the other cultures
                    if (culturesNotChanged != null)
                    {
                        // Each other listed culture is set to SQL NULL, and the changed culture
                        // itself is skipped. Plain columns are named field + "_" + culture, so
                        // field NAME and culture 1036 give NAME_1036. Rich columns get their
                        // suffix from GetDBColNameRTSufix for the pair of cultures.
                        for (int i = 0; i < culturesNotChanged.Count; i++)
                        {
                            int toCulture = culturesNotChanged[i];

                            if (cultureChanged != culturesNotChanged[i])
                            {
                                // Each culture's update runs in its own try, so a failing
                                // statement for one culture lets the others proceed.
                                try
                                {
                                    if (textType == AlfaTranslatableTextTypes.plain.ToString())
                                    {
                                        string updateStr = "UPDATE " + aClass.DBTableName;
                                        updateStr += " SET " + aClass.DBFieldName(propNameChanged) + "_" + culturesNotChanged[i].ToString() +
                                            " = " + newTextForTrans +
                                                " WHERE REFSTR = " + instanceRef.ToSqlString(); ;

                                        dbADIF.ExecuteSql(updateStr);
                                    }
                                    else // Updating RichTextField
                                    {
                                        string cultureSufixStr = GetDBColNameRTSufix(cultureChanged, toCulture);

                                        string updateStr = "UPDATE " + aClass.DBTableName;
                                        updateStr += " SET " + aClass.DBFieldName(propNameChanged) + cultureSufixStr +
                                            " = " + newTextForTrans +
                                                " WHERE REFSTR = " + instanceRef.ToSqlString(); ;

                                        dbADIF.ExecuteSql(updateStr);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }

                        }

                        {
                            // This return ends the method after the loop whenever a culture list
                            // was passed. Without a list, the outer return below ends it the same
                            // way.
                            return;
                        }
                    }
                }
                else
                {
                    // Without dbADIF the cleanup goes through ms.DB. This delete has no PROP_NAME
                    // filter, so it removes the automated rows of every property of the instance
                    // that match the rich or plain flag.
                    string deleteStr = " DELETE FROM ALFA_INSTANCE_VOC_AUTO";
                    deleteStr = deleteStr + " WHERE A_REF = " + instanceRef.ToSqlString();

                    if (textType == AlfaTranslatableTextTypes.rich.ToString())
                    {
                        deleteStr += " AND IS_RICH_TEXT = 1";
                    }
                    else
                    {
                        deleteStr += " AND (IS_RICH_TEXT = 0 OR IS_RICH_TEXT IS NULL ) ";
                    }
                    ms.DB.ExecuteSql(deleteStr);

                    // Clearing the texts of the other cultures
                    if (culturesNotChanged != null)
                    {
                        for (int i = 0; i < culturesNotChanged.Count; i++)
                        {
                            // Same per-culture NULL writes as the dbADIF branch, with the rich
                            // suffix built from the list entry directly.
                            if (cultureChanged != culturesNotChanged[i])
                            {
                                try
                                {
                                    if (textType == AlfaTranslatableTextTypes.plain.ToString())
                                    {
                                        string updateStr = "UPDATE " + aClass.DBTableName;
                                        updateStr += " SET " + aClass.DBFieldName(propNameChanged) + "_" + culturesNotChanged[i].ToString() +
                                            " = " + newTextForTrans +
                                                " WHERE REFSTR = " + instanceRef.ToSqlString(); ;

                                        ms.DB.ExecuteSql(updateStr);

                                    }
                                    else // Updating RichTextField
                                    {
                                        string cultureSufixStr = GetDBColNameRTSufix(cultureChanged, culturesNotChanged[i]);

                                        string updateStr = "UPDATE " + aClass.DBTableName;
                                        updateStr += " SET " + aClass.DBFieldName(propNameChanged) + cultureSufixStr +
                                            " = " + newTextForTrans +
                                                " WHERE REFSTR = " + instanceRef.ToSqlString(); ;

                                        ms.DB.ExecuteSql(updateStr);

                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }

                    }
                }
                return;
            }
            // With no text there is nothing to share, so only this instance's own links are
            // processed.
            if (string.IsNullOrEmpty(trText))
                updateAllInstances = false;


            // Selecting instances to update
            string getStr = "";
            if (updateAllInstances)
            {

                // The self-join finds every row B that points to the same vocabulary entry
                // (A_TR_REF) as a row A of this instance for the property and culture. The result
                // therefore holds this instance's own row plus every instance sharing the
                // translation. A NULL IS_RICH_TEXT counts as plain.
                getStr = " SELECT B.PROP_NAME, B.A_REF, B.A_TR_REF, B.REFSTR " +
                                            " FROM ALFA_INSTANCE_VOC_AUTO A, ALFA_INSTANCE_VOC_AUTO B " +
                                            " WHERE A.A_TR_REF = B.A_TR_REF " +
                                            " AND A.A_REF = " + instanceRef.ToSqlString() +
                                            " AND A.PROP_NAME = '" + propNameChanged.Replace("'", "''") + "' " +
                                            " AND A.CULTURE = " + cultureChanged.ToString() + " ";

                if (textType == AlfaTranslatableTextTypes.rich.ToString())
                {
                    getStr += " AND A.IS_RICH_TEXT = 1";
                }
                else
                {
                    getStr += " AND (A.IS_RICH_TEXT = 0 OR A.IS_RICH_TEXT IS NULL ) ";
                }
            }
            else
            {

                // Otherwise only this instance's own rows for the property and culture are
                // selected, so the loop below just deletes its links.
                getStr = " SELECT B.PROP_NAME, B.A_REF, B.A_TR_REF, B.REFSTR " +
                                            " FROM ALFA_INSTANCE_VOC_AUTO B " +
                                            " WHERE B.A_REF = " + instanceRef.ToSqlString() +
                                            " AND B.PROP_NAME = '" + propNameChanged.Replace("'", "''") + "' " +
                                            " AND B.CULTURE = " + cultureChanged.ToString() + " ";

                if (textType == AlfaTranslatableTextTypes.rich.ToString())
                {
                    getStr += " AND B.IS_RICH_TEXT = 1";
                }
                else
                {
                    getStr += " AND (B.IS_RICH_TEXT = 0 OR B.IS_RICH_TEXT IS NULL ) ";
                }
            }
            // Holds the vocabulary entry whose automated flag is cleared at the end. It is taken
            // from the first returned row only.
            AlfaReference voc_trans_ref = AlfaReference.Empty;

            // Each row carries the link's own REFSTR, the linked instance and property, and the
            // vocabulary reference.
            AlfaDataSet res = ms.GetDataSetSql(getStr);
            if (res.Count > 0)
            {
                for (int i = 0; i < res.Count; i++)
                {
                    if (i == 0)
                    {
                        voc_trans_ref = res.GetReference(i, "A_TR_REF");
                    }
                    // Rows with a null A_REF are skipped entirely, link deletion included.
                    AlfaReference remoteInstanceRef = res.GetReference(i, "A_REF");
                    if (remoteInstanceRef != (AlfaReference)null)
                    {
                        // The changed instance is excluded from text writes by comparing the
                        // string forms of the references, but its link row is still deleted below.
                        if (remoteInstanceRef.ToString() != instanceRef.ToString())
                        {
                            string foreignPropName = res.GetString(i, "PROP_NAME");
                            if (dbADIF != null)
                            {
                                try
                                {

                                    // Direct SQL path. Class and property are resolved per row
                                    // because sharing instances can belong to other classes and
                                    // use another property name.
                                    AlfaClass changingClass = ms.FindClassById(remoteInstanceRef.ClassId);
                                    AlfaProperty changingProp = changingClass.GetProperty(foreignPropName);

                                    // The value is either SQL NULL or a quoted literal. For a
                                    // String property, longer text is cut to the property Size
                                    // first: Size 10 and "Hello world!" (12 chars) give 'Hello
                                    // worl'. Quotes are doubled after the cut.
                                    string newTextForTrans = "NULL";
                                    if (!string.IsNullOrEmpty(trText))
                                    {
                                        newTextForTrans = trText;

                                        if (changingProp.Type == AlfaValueType.String && trText.Length > changingProp.Size)
                                            newTextForTrans = newTextForTrans.Substring(0, changingProp.Size);
                                        
                                        newTextForTrans = "'" + newTextForTrans.Replace("'", "''") + "'";
                                    }

                                    string updateStr = "";
                                    // Rich columns use the suffix for the pair of default base
                                    // culture and cultureChanged. Plain columns append "_" and the
                                    // culture number.
                                    if (textType == AlfaTranslatableTextTypes.rich.ToString())
                                    {
                                        string cultureSufixStr = GetDBColNameRTSufix(ms.MultiCultureManager.DefaultCulture.BaseCulture, cultureChanged); ;
                                        updateStr = "UPDATE " + changingClass.DBTableName;
                                        updateStr += " SET " + changingClass.DBFieldName(foreignPropName) + cultureSufixStr + " = " + newTextForTrans;
                                        updateStr += " WHERE REFSTR = " + remoteInstanceRef.ToSqlString();
                                    }
                                    else
                                    {
                                        if (!bRemoveWasPerformed)
                                        {
                                            updateStr = "UPDATE " + changingClass.DBTableName;
                                            updateStr += " SET " + changingClass.DBFieldName(foreignPropName) + "_" + cultureChanged.ToString() + " = " + newTextForTrans;
                                            updateStr += " WHERE REFSTR = " + remoteInstanceRef.ToSqlString();
                                        }
                                        else
                                            // When bRemoveWasPerformed because it is empty we need to set the default culture from instead of culture
                                        {
                                            // This form writes the base column without a culture
                                            // suffix when bRemoveWasPerformed is set.
                                            updateStr = "UPDATE " + changingClass.DBTableName;
                                            updateStr += " SET " + changingClass.DBFieldName(foreignPropName) + " = " + newTextForTrans;
                                            updateStr += " WHERE REFSTR = " + remoteInstanceRef.ToSqlString();
                                        }
                                    }
                                    // A failure for one sharing instance is swallowed, so the
                                    // remaining rows are still written and their links still
                                    // removed.
                                    dbADIF.ExecuteSql(updateStr);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            // multicultural translation
                            {
                                // Model path: the instance is opened for update, and the culture
                                // translation is put, or cleared when the text is empty.
                                AlfaInstance foreignInstance = ms.GetInstanceForUpdate(remoteInstanceRef);
                                if (!bRemoveWasPerformed)
                                {
                                    if (!string.IsNullOrEmpty(trText))
                                        foreignInstance.PutValueTranslation(foreignPropName, trText, cultureChanged);
                                    else
                                        foreignInstance.ClearValueTranslation(foreignPropName, cultureChanged);
                                }
                                else // When bRemoveWasPerformed because it is empty we need to set the default culture from instead of culture
                                {
                                    // With bRemoveWasPerformed the base value is written or
                                    // cleared instead of the culture translation.
                                    if (!string.IsNullOrEmpty(trText))
                                        foreignInstance.PutValue(foreignPropName, trText);
                                    else
                                        foreignInstance.ClearValue(foreignPropName, false);
                                }
                            }

                        }

                        {
                            // Erasing instance since it will be reteranslated
                            AlfaReference ADIFEntry = res.GetReference(i, "REFSTR");
                            // Every row with a non-null A_REF, the changed instance's own
                            // included, loses its automated link by REFSTR. The SQL form is
                            // limited to the current kind of text; the model form uses
                            // ms.DeleteInstance.
                            if (dbADIF != null)
                            {
                                string deleteStr = " DELETE FROM ALFA_INSTANCE_VOC_AUTO";
                                deleteStr += " WHERE REFSTR = " + ADIFEntry.ToSqlString();

                                if (textType == AlfaTranslatableTextTypes.rich.ToString())
                                {
                                    deleteStr += " AND IS_RICH_TEXT = 1";
                                }
                                else
                                {
                                    deleteStr += " AND (IS_RICH_TEXT = 0 OR IS_RICH_TEXT IS NULL)";
                                }

                                dbADIF.ExecuteSql(deleteStr);
                            }
                            else
                            {
                                ms.DeleteInstance(ADIFEntry);
                            }
                        }
                    }
                }

                // Only in the shared case is the vocabulary entry itself changed.
                // AUTOMATED_TRANSLATION becomes false, and when newText is not empty, TRANSLATION
                // and COMPUTED_TRANSLATION are replaced.
                if (updateAllInstances)
                {
                    string updateVocStr;
                    string newTextForTrans1;
                    string TextWith400Chars;

                    if (dbADIF != null)
                    {
                        updateVocStr = " UPDATE ALFA_INSTANCE_VOCABULARY SET AUTOMATED_TRANSLATION = 0 ";
                        if (!string.IsNullOrEmpty(newText))
                        {
                            // COMPUTED_TRANSLATION is derived from the quote-escaped text, cut to
                            // 400 chars, with "_" turned into "%" and trailing spaces trimmed, for
                            // any driver; "a_b  " gives "a%b".
                            newTextForTrans1 = newText.Replace("'", "''");

                            TextWith400Chars = newTextForTrans1;
                            if (TextWith400Chars.Length > 400)
                                TextWith400Chars = TextWith400Chars.Substring(0, 400);
                            TextWith400Chars = TextWith400Chars.Replace("_", "%");
                            TextWith400Chars = TextWith400Chars.TrimEnd(' ');
                            // Storing the translation
                            updateVocStr = updateVocStr + ", TRANSLATION = '" + newTextForTrans1 + "' ";
                            updateVocStr = updateVocStr + ", COMPUTED_TRANSLATION = '" + TextWith400Chars + "' ";
                        }
                        // The update targets the vocabulary entry taken from the first result row.
                        updateVocStr = updateVocStr + " WHERE REFSTR = " + voc_trans_ref.ToSqlString();

                        dbADIF.ExecuteSql(updateVocStr);
                    }
                    else
                    {
                        // Without dbADIF the same fields are set through the instance API, and the
                        // computed value is built from the unescaped text.
                        AlfaInstance voc_trans_inst = ms.GetInstanceForUpdate(voc_trans_ref);
                        voc_trans_inst.PutValue("AUTOMATED_TRANSLATION", false);
                        if (!string.IsNullOrEmpty(newText))
                        {
                            TextWith400Chars = newText;
                            if (TextWith400Chars.Length > 400)
                                TextWith400Chars = TextWith400Chars.Substring(0, 400);
                            TextWith400Chars = TextWith400Chars.Replace("_", "%");
                            TextWith400Chars = TextWith400Chars.TrimEnd(' ');
                            // Storing the translation
                            voc_trans_inst.PutValue("TRANSLATION", newText);
                            voc_trans_inst.PutValue("COMPUTED_TRANSLATION", TextWith400Chars);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes automated translation if instance was changed and is different 
        /// </summary>
        /// <param name="aRef"></param>
        /// <param name="propsToCheck"></param>
        public void RemoveChangedAutoTexts(AlfaReference aRef, Dictionary<string, AlfaIntArray> propsToCheck)
        {
            // A null or empty reference or a missing map means nothing to do. Each key is a
            // property name, and its value lists the cultures whose text changed.
            if (AlfaReference.IsNullOrEmpty(aRef) || propsToCheck == null)
                return;

            AlfaTranslationManager vm = new AlfaTranslationManager(ms);
            
            foreach (KeyValuePair<string, AlfaIntArray> itDicProps in propsToCheck)
            {
                // The name is quote-escaped once here and reused in every query of this iteration.
                string propName = itDicProps.Key.Replace("'", "''");
                AlfaIntArray cultures = itDicProps.Value;

                // If this instance was automated translated
                // verify if any translation text was changed
                // to call the Entried Different Automated Translation update

                bool bHasCultures = false;
                if (cultures.Count > 0)
                    bHasCultures = true;


                string cultToCheckStr = " (";
                
                AlfaIntArray natCultures = new AlfaIntArray();
                AlfaIntArray changedTransCultures = new AlfaIntArray();

                // A cheap existence check on the property's automated links. Properties with no
                // changed cultures or no links are skipped before the heavier queries.
                string getAutoStr = "SELECT 1 ";
                getAutoStr += " FROM ALFA_INSTANCE_VOC_AUTO \r\n";
                getAutoStr += " WHERE A_REF ='" + aRef.ToString().Replace("'", "''") + "' AND PROP_NAME ='" + propName + "' \r\n";

                bool bHasAutomaticEnteriesToCheck = false;
                AlfaDataSet automaticEntries = ms.GetDataSetSql(getAutoStr);

                if (automaticEntries != null && automaticEntries.Count > 0)
                {
                    bHasAutomaticEnteriesToCheck = true;
                }
                // Update query only if has data to check
                if (!bHasCultures || !bHasAutomaticEnteriesToCheck)
                    continue;

                // Culture 127 is mapped to the default base culture before it goes into the IN
                // list. With a base culture of 1031, cultures [127, 1036] give " (1031,1036) ".
                for (int i = 0; i < cultures.Count; i++)
                {
                    int cult = cultures[i];
                    if (cult == 127)
                    {
                        cult = ms.MultiCultureManager.DefaultCulture.BaseCulture;
                    }
                    if (i != 0)
                        cultToCheckStr += ",";
                    cultToCheckStr += cult.ToString();
                }
                cultToCheckStr += ") ";

                // First query the cultures
                getAutoStr = "SELECT CASE WHEN B.FROM_CULTURE = A.CULTURE THEN B.TO_CULTURE \r\n";
                getAutoStr += " ELSE B.FROM_CULTURE \r\n";
                getAutoStr += " END NATIVE_CULTURE, A.CULTURE \r\n";
                getAutoStr += " FROM ALFA_INSTANCE_VOC_AUTO A, ALFA_INSTANCE_VOCABULARY B \r\n";
                getAutoStr += " WHERE B.REFSTR = A.A_TR_REF \r\n";
                getAutoStr += " AND A_REF ='" + aRef.ToString().Replace("'", "''") + "' AND PROP_NAME ='" + propName + "' \r\n";
                getAutoStr += " AND CULTURE NOT IN " + cultToCheckStr + " ";

                // For each automated link of the property in a culture outside the changed list,
                // this returns the link's culture and the other side of its vocabulary pair:
                // TO_CULTURE when the link culture is FROM_CULTURE, else FROM_CULTURE.
                automaticEntries = ms.GetDataSetSql(getAutoStr);

                if (automaticEntries != null)
                {
                    for (int i = 0; i < automaticEntries.Count; i++)
                    {
                        int natCulture = automaticEntries.GetInt(i, "NATIVE_CULTURE");
                        int culture = automaticEntries.GetInt(i, "CULTURE");

                       // Both lists stay free of duplicates. The default base culture, when
                       // present, is inserted at position 0 so it comes first.
                       if (!natCultures.Contains(culture))
                       {
                           if (culture == ms.MultiCultureManager.DefaultCulture.BaseCulture)
                                natCultures.AddAt(culture, 0);
                            else
                                natCultures.Add(culture);
                       }
                       if (!changedTransCultures.Contains(natCulture))
                        {
                            if (natCulture == ms.MultiCultureManager.DefaultCulture.BaseCulture)
                                changedTransCultures.AddAt(natCulture, 0);
                            else
                                changedTransCultures.Add(natCulture);
                        }
                    }
                }

                
                AlfaRefArray cngTransInstances = new AlfaRefArray();
                // For each culture, remove automated entries
                for (int i = 0; i < cultures.Count; i++)
                {
                    // Links are deleted only for the changed cultures, with 127 again mapped to
                    // the base culture, so the instance stops following the shared entry only in
                    // those cultures. The delete has no IS_RICH_TEXT filter, so rich and plain
                    // links of that culture both go.
                    int culture = cultures[i];
                    if (culture == 127)
                    {
                        culture = ms.MultiCultureManager.DefaultCulture.BaseCulture;
                    }
                    string updateStr = "DELETE FROM ALFA_INSTANCE_VOC_AUTO WHERE A_REF='" + aRef.ToString().Replace("'", "''") + "'";
                    updateStr += " AND PROP_NAME = '" + propName + "'";
                    updateStr += " AND CULTURE = " + culture.ToString();

                    ms.DB.ExecuteSql(updateStr);
                }
            }
        }


        /// <summary>
        /// Returns a translation of originalValue from fromCulture to toCulture, or "" if none.
        /// When the text is non-empty and no vocabulary reference came back, it also prepares an
        /// unsaved vocabulary instance describing the pair in tmpInstance.
        /// </summary>
        public string GetInstanceTranslationsForCultureADIF(AlfaReference anAutoRef, string originalValue, int fromCulture, int toCulture, int defaultMMCulture, out AlfaInstance tmpInstance, bool bADIFCommit = false, AlfaDatabase dbInst = null, bool removeOld = false, bool getOnlyNewVal = false, string textType = "plain")
        {

            // tmpInstance stays null unless the vocabulary instance is built below, so callers
            // must check it before use.
            tmpInstance = null;
            string translationString = "";
            bool exceptionThrown = false;
            string fromCultureStr = "";
            try
            {
                AlfaReference autoTransRef = AlfaReference.Empty;
                try
                {
                    // Passing false makes Getranslation skip the stored vocabulary lookup and call
                    // GetAutomatedTranslation directly, which leaves autoTransRef Empty.
                    bool bGetLocalTrans = false;
                    fromCultureStr = Getranslation(bGetLocalTrans, originalValue, fromCulture, toCulture, out autoTransRef, getOnlyNewVal, textType);
                    // Getranslation returns the translations
                }
                catch (Exception getTransException)
                {
                    // The flag marks failures of the translation call. They are logged here and
                    // rethrown, and the outer catch rethrows them again, while failures in
                    // building tmpInstance are only logged.
                    exceptionThrown = true;
                    LogHelper.WriteError(QuanoLix.LogSubjects.Exception, getTransException.Message, getTransException);
                    throw getTransException;
                }

                // altCulture is fixed at 1, so this test reduces to a non-empty translation with
                // no vocabulary reference.
                int altCulture = 1;
                translationString = fromCultureStr;
                if (altCulture > 0 && !string.IsNullOrEmpty( translationString) && AlfaReference.IsNullOrEmpty(autoTransRef))
                {
                    tmpInstance = new AlfaInstance();

                    // The instance is set up in memory only, with a new Guid, id 0 and class
                    // defaults from InitValues. Nothing here stores it.
                    AlfaClass VocClass = ms.FindClassByName(TRANS_TABLE);
                    tmpInstance.Class = VocClass;
                    tmpInstance.ClassId = VocClass.Id;
                    tmpInstance.Guid = AlfaGuid.New();
                    tmpInstance.id = 0;
                    tmpInstance.InitValues(VocClass);

                    // found two "reserved" words in the translation string LIKE " and _ which couldn't be surpressed
                    // Replacing this literal " with [" in the code, since this character will never appear without  a _[ 
                    // also _ character is seen as a template in Oracle and SQLServer for one character. 
                    // There is a new way to compare without using LIKE. This way will replace the % by _. 
                    // The Computed_Original for "" is now a NULL, since LIKE_IT_is_ALWAYS = TRUE in this case. 
                    // The other strings outside this condition will be a little bit less prone to a match, but still match

                    string translationStrSc = translationString;
                    string originalStrSc = originalValue;
                    // The computed columns serve as LIKE patterns. On SQL Server "[" becomes "%",
                    // elsewhere "_" becomes "%"; then the text is cut to 400 chars and trailing
                    // spaces are trimmed. For a non-SQL Server driver "a_b  " becomes "a%b".
                    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    {
                        translationStrSc = translationStrSc.Replace("[", "%");
                    }
                    else
                    {
                        translationStrSc = translationStrSc.Replace("_", "%");
                    }

                    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    {
                        originalStrSc = originalStrSc.Replace("[", "%");
                    }
                    else
                    {
                        originalStrSc = originalStrSc.Replace("_", "%");
                    }

                    if (translationStrSc.Length > 400)
                        translationStrSc = translationStrSc.Substring(0, 400);

                    translationStrSc = translationStrSc.TrimEnd(' ');

                    if (originalStrSc.Length > 400)
                        originalStrSc = originalStrSc.Substring(0, 400);

                    originalStrSc = originalStrSc.TrimEnd(' ');
                    // Raw texts go to ORIGINAL and TRANSLATION, the patterns go to the COMPUTED_
                    // columns, and AUTOMATED_TRANSLATION marks the entry as machine-made.
                    tmpInstance.PutValue("ORIGINAL", originalValue);
                    tmpInstance.PutValue("TRANSLATION", translationString);
                    tmpInstance.PutValue("FROM_CULTURE", fromCulture);
                    tmpInstance.PutValue("TO_CULTURE", toCulture);
                    tmpInstance.PutValue("COMPUTED_ORIGINAL", originalStrSc);
                    tmpInstance.PutValue("COMPUTED_TRANSLATION", translationStrSc);
                    tmpInstance.PutValue("LAST_UPDATE", DateTime.Now);
                    tmpInstance.PutValue("AUTOMATED_TRANSLATION", true);
                }
            }
            catch (System.Exception e)
            {
                // Only errors flagged from the translation call escape. Any other error leaves
                // translationString as already set, and it is still returned.
                LogHelper.WriteDebug(QuanoLix.LogSubjects.Exception, e.Message, e);

                if (exceptionThrown)
                {
                    throw e;
                }
            }

            return translationString;
        }

        /// <summary>
        /// With bGetLocalTrans, first looks up the vocabulary in both directions and falls back to
        /// GetAutomatedTranslation. Without it, calls GetAutomatedTranslation directly with -1 as
        /// the fourth argument. autoTransRef is set only when a vocabulary row is found.
        /// </summary>
        private string Getranslation(bool bGetLocalTrans, string orig, int fromCulture, int toCulture, out AlfaReference autoTransRef, bool bOnlyNew=false, string textType = "plain")
        {
            string aText = "";
            autoTransRef = AlfaReference.Empty;

            if (bGetLocalTrans)
            {
                // The first SELECT matches entries stored in this direction and returns their
                // TRANSLATION. The UNION part matches entries stored the other way round and
                // returns their ORIGINAL. Both require orig to match the COMPUTED_ pattern
                // followed by "%", so a stored "a%b" matches "a_b" and "aXb tail".
                string str = orig.Replace("'", "''");

                string getTransStr = "SELECT REFSTR, TRANSLATION AS TEXT" +
                    " FROM ALFA_INSTANCE_VOCABULARY WHERE ORIGINAL LIKE N'" + str + "' AND FROM_CULTURE = " + fromCulture.ToString();
                // Oracle concatenates the pattern with ||, the other drivers with +.
                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    getTransStr += " AND '" + str + "' LIKE COMPUTED_ORIGINAL||'%' ";
                }
                else
                {
                    getTransStr += " AND '" + str + "' LIKE COMPUTED_ORIGINAL+'%' ";
                }

                getTransStr += " AND TO_CULTURE = " + toCulture.ToString() +

                    " UNION " +

                    " SELECT REFSTR, ORIGINAL AS TEXT" +
                    " FROM ALFA_INSTANCE_VOCABULARY WHERE TRANSLATION LIKE N'" + str + "' AND FROM_CULTURE = " + toCulture.ToString() + " AND TO_CULTURE = " + fromCulture.ToString();

                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    getTransStr += " AND '" + str + "' LIKE COMPUTED_TRANSLATION||'%' ";
                }
                else
                {
                    getTransStr += " AND '" + str + "' LIKE COMPUTED_TRANSLATION+'%' ";
                }

                AlfaDataSet res = null;

                // With bOnlyNew the lookup is skipped and res stays null, so the automated
                // translation is fetched even when a stored one exists.
                if (!bOnlyNew)
                    res = ms.GetDataSetSql(getTransStr);

                if (!AlfaDataSet.IsNullOrEmpty(res))
                {
                    // Only the first row is used when several entries match.
                    aText = res.GetString(0, "TEXT");

                    autoTransRef = new AlfaReference(res.GetString(0, "REFSTR"));
                }
                else
                {
                    aText = GetAutomatedTranslation(orig, toCulture, fromCulture, -1, textType);
                }
            }
            else
            {
                aText = GetAutomatedTranslation(orig, toCulture, fromCulture, -1, textType);
            }
            return aText;
        }
        /// <summary>
        /// Loads every original-to-translation pair for one culture from ALFA_VOCABULARIES into a
        /// dictionary. Returns an empty dictionary when the table is absent.
        /// </summary>
        public Dictionary<string, string> GetAllTranlations(int idCulture)
        {
            string aliasEntryName = "ALFA_VOCABULARIES";

            Dictionary<string, string> transDic = new Dictionary<string, string>();
            if (ms.DB.IsTableInDatabase(aliasEntryName))
            {
                // A row qualifies if either TRANSLATION or CUSTOMER_TRANSLATION is set, and
                // TRANSLATION wins when both are.
                string getStr = " SELECT DISTINCT B.ORIGINAL, " +
                    "CASE WHEN B.TRANSLATION IS NOT NULL THEN B.TRANSLATION " +
                    "ELSE B.CUSTOMER_TRANSLATION END AS TRANSLATION " +
                    " FROM " + aliasEntryName + " B " +
                    " WHERE (B.TRANSLATION IS NOT NULL OR B.CUSTOMER_TRANSLATION IS NOT NULL) " +
                    " AND B.CULTURE = " + idCulture.ToString();
                AlfaDbReader dbr = null;
                try
                {
                    dbr = ms.DB.CreateReader();
                    dbr.Execute(getStr);
                    while (dbr.NextRecord())
                    {
                        bool IsStringNull = false;
                        string original = dbr.GetStringField(0, out IsStringNull);
                        string translation = dbr.GetStringField(1, out IsStringNull);
                        string dicKey = original;

                        // Only the first translation read for an original is kept. Read errors are
                        // logged and caught, so a partial dictionary can be returned.
                        if (!transDic.ContainsKey(dicKey))
                        {
                            transDic.Add(dicKey, translation);
                        }
                    }

                }
                catch (System.Exception e)
                {
                    LogHelper.WriteDebug(QuanoLix.LogSubjects.Exception, e.Message, e);
                }
                finally
                {
                    dbr.Close();
                }

            }
            return transDic;

        }


        public int GetAutoTranslations(AlfaAccessibility accesibility, AlfaVocabularyArray vocs)
        {
            // Delegates to GetAllVocsAutoTranslations with Int32.MinValue as the second argument
            // and returns its count.
            return GetAllVocsAutoTranslations(accesibility, Int32.MinValue);
        }

        public static bool IsAutomatedTranslationsInstance(AlfaModelSource ms, AlfaReference aRef)
        {
            // Throws for a reference that does not resolve. Otherwise returns true only when TYPE
            // is "AutomatedTranslations", the value CreateHistoryEntry writes.
            AlfaInstance mmUpdInstance = ms.Context.GetInstance(aRef);
            if (mmUpdInstance == null)
            {
                throw new AlfaSystemException(AlfaError.INVALID_INSTANCE_REF);
            }

            if (ms.Context.GetStrValue(mmUpdInstance, "TYPE") == "AutomatedTranslations")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates an ALFA_MMUPDATE_HISTORY entry inside an in-memory transaction and returns its
        /// reference. done becomes true only after all values and the PERSON relation are set, so a
        /// throw passes false to EndInMemoryTransaction. The finally block still runs after the
        /// return.
        /// </summary>
        private static AlfaReference CreateHistoryEntry(AlfaModelSource ms, string aState, string user, string userRef)
        {
            bool done = false;
            ms.StartInMemoryTransaction(true);
            try
            {
                AlfaInstance historyInstance = ms.Context.CreateInstance("ALFA_MMUPDATE_HISTORY");
                historyInstance.PutValue("GUID", AlfaGuid.New());
                historyInstance.PutValue("NAME", Tr.Translate("Get Low-Confidence Translations"));
                historyInstance.PutValue("DESCRIPTION", Tr.Translate("Get Low-Confidence Translations"));
                historyInstance.PutValue("TYPE", "AutomatedTranslations");
                historyInstance.PutValue("UPDATE_DATETIME", DateTime.Now);
                historyInstance.PutValue("PRODUCT_VERSION", ms.EnvOptions.ProductVersion);
                historyInstance.PutValue("STATE", aState.ToString());
                historyInstance.PutValue("PERSON_NAME", user);

                // userRef is turned into a reference for the PERSON relation.
                ms.AddRelation(historyInstance.Reference, "PERSON", new AlfaReference(userRef));
                done = true;

                return historyInstance.Reference;
            }
            finally
            {
                ms.EndInMemoryTransaction(done, false);
            }
        }

        /// <summary>
        /// Sets the state of an existing history entry in its own in-memory transaction. Also
        /// stores the whole log file when it exists and the error text when one is given.
        /// </summary>
        private static void UpdateConfigHistory(AlfaModelSource ms, AlfaReference aRef, string aState, string logFileName, Exception error)
        {
            bool done = false;
            ms.StartInMemoryTransaction(true);
            try
            {
                AlfaInstance historyInstance = ms.Context.GetInstanceForUpdate(aRef);

                historyInstance.PutValue("STATE", aState.ToString());

                // LOG File
                if (!string.IsNullOrWhiteSpace(logFileName) && File.Exists(logFileName))
                {
                    using (System.IO.StreamReader stream = System.IO.File.OpenText(logFileName))
                    {
                        string logText = stream.ReadToEnd();
                        historyInstance.PutValue("UPDATE_LOG", logText);
                    }
                }

                // ERROR MESSAGE
                if (error != null)
                {
                    // Only one level of inner exception is unwrapped, so a wrapped error records
                    // its immediate cause's message and stack trace.
                    if (error.InnerException != null)
                    {
                        error = error.InnerException;
                    }
                    StringBuilder error_msg = new StringBuilder();
                    error_msg.AppendLine(error.Message);
                    error_msg.AppendLine(error.StackTrace);

                    historyInstance.PutValue("ERROR", error_msg.ToString());
                }
                done = true;

            }
            finally
            {
                ms.EndInMemoryTransaction(done, false);
            }
        }

        public void RegisterGetAutoTranslationsJob(AlfaTranslationManagerGetAutoTranslationsInfo anInfo)
        {
            String content = QuanoLix.XmlSerializableUtils.WriteXml(anInfo);

            AlfaCore.Events.AEMF_TaskEventTemplate evtTemplate = new AlfaCore.Events.AEMF_TaskEventTemplate();
            evtTemplate.Name = "Getting Automatic Translates";
            evtTemplate.AssemblyClass = "AlfaCore.AlfaTranslationManager";
            evtTemplate.AssemblyName = "TordaFen";
            evtTemplate.ConnectionType = AlfaCore.Events.AEMF_EventTemplate.ConnectionTypes.None;
            evtTemplate.FinishingMode = AlfaCore.Events.AEMF_EventTemplate.FinishingModes.FinishAfterCallback;
            evtTemplate.State = DefStates.Active;

            // Specify the callback method (executed by event handler agent) 
            evtTemplate.AddOnExecuteMethod("DoGetAutoTranslationsEvent");

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("@Content", content);
            ms.EventManager.RegisterEvent(evtTemplate, null, null, null, parameters, "", DateTime.MinValue, 0, AlfaCore.Events.EventTriggerTypes.BRIRITOR, "", "");
        }

        /// <summary>
        /// Event callback for RegisterGetAutoTranslationsJob. ms is taken from the context first
        /// because the job code uses it. Missing content or any job error comes back as an
        /// ErrorState instead of being thrown; otherwise the result is Ok.
        /// </summary>
        [AlfaMethod("EvenCodeHandler", "OnExecute")]
        public QuanoLix.ErrorState DoGetAutoTranslationsEvent(AlfaCore.Events.AEMF_TaskEventArg arg)
        {
            ms = Cntx.ModelSource;

            QuanoLix.ErrorState error = new QuanoLix.ErrorState();
            error.Error = QuanoLix.AppError.Ok;
            error.Message = Tr.Translate("Event processed.");
            try
            {
                string content;
                if (!arg.Parameters.TryGetValue("@Content", out content))
                {
                    throw new AlfaSystemException(Tr.Translate("Execution failed with an invalid 'Content' attribute."));
                }

                AlfaTranslationManagerGetAutoTranslationsInfo anInfo = new AlfaTranslationManagerGetAutoTranslationsInfo();
                QuanoLix.XmlSerializableUtils.ReadXml(anInfo, AlfaTranslationManagerGetAutoTranslationsInfo.XMLTAG, content);
                this.ExecuteGetAutoTranslationsJob(anInfo);
            }
            catch (Exception e)
            {
                error = new QuanoLix.ErrorState(e);
            }
            return error;
        }
       
        /// <summary>
        /// RPC entry with the same XML contract, read from aRPC.Arg. Unlike the event handler, it
        /// does not catch a deserialization error.
        /// </summary>
        public void DoGetAutoTranslations(RemoteProcedureCall aRPC)
        {

            this.ms = Cntx.ModelSource;

            AlfaTranslationManagerGetAutoTranslationsInfo anInfo = new AlfaTranslationManagerGetAutoTranslationsInfo();
            QuanoLix.XmlSerializableUtils.ReadXml(anInfo, AlfaTranslationManagerGetAutoTranslationsInfo.XMLTAG, aRPC.Arg);
            this.ExecuteGetAutoTranslationsJob(anInfo);
        }

        /// <summary>
        /// Runs one request: opens a temp log, ensures an expand manager, records a "Running"
        /// history entry, fetches the translations, then records "Finished" or "Error" with the
        /// log. Failures are logged and written to history, not rethrown.
        /// </summary>
        private void ExecuteGetAutoTranslationsJob(AlfaTranslationManagerGetAutoTranslationsInfo info)
        {
            AlfaReference historyRef = AlfaReference.Empty;

            AlfaLogWriter logWriter = new AlfaLogWriter();
            // The log name is a fresh Guid in the temp area, so separate runs write separate
            // files.
            string logFile = AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New() + ".log");
            logWriter.Open(logFile);

            bool createdMmTransEngine = false;
            try
            {
                // The expand manager is created only when absent and removed in finally only if
                // created here, so one set up by a caller is left in place.
                if (this.ms.ExpandManager == null)
                {
                    this.ms.CreateExpandManager(DeveloperMode.Expand);
                    createdMmTransEngine = true;
                }

                // If this throws, historyRef stays Empty and the catch skips the history update.
                historyRef = CreateHistoryEntry(this.ms, "Running", info.UserName, info.UserReference);

                int currentCulture = info.Culture;
                AlfaVocabulary voc = new AlfaVocabulary();
                voc.Source = info.Source;
                voc.Culture = currentCulture;
                AlfaVocabularyArray vocarr = new AlfaVocabularyArray();
                vocarr.Add(voc);

                logWriter.WriteInfo(string.Format(Tr.Translate("Get low-confidence translations for the culture {0} and source {1}. The action is being executed."), voc.Culture, voc.Source));
                int translations = 0;
                int defaultConfigCulture = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
                // The metamodel step applies only to METAMODEL and GUIDEPAGES sources. With
                // culture 1031, default config 1036 and source METAMODEL, both steps run and their
                // counts are added.
                if ((voc.Source == "METAMODEL") || (voc.Source == "GUIDEPAGES"))
                {
                    // 1033 = English (United States)
                    if ((currentCulture != 1033) && (defaultConfigCulture != 1033))
                        translations += GetMetamodelAutoTranslationsToDefaultMMConfigCulture(voc.Source, AlfaAccessibility.DefaultAccessibility, voc, AlfaTranslatableTextTypes.plain.ToString());

                }


                // The general step runs only when the requested culture differs from the default
                // config culture and is not 127. Culture 1031 with default config 1031 adds
                // nothing here.
                if ((defaultConfigCulture != currentCulture) && (currentCulture != 127))
                    translations += GetAutoTranslations(AlfaAccessibility.DefaultAccessibility, currentCulture, vocarr, defaultConfigCulture);

                logWriter.WriteInfo(
                    Tr.Translate("Execution finished") + ": " +
                        string.Format(Tr.Translate("{0} low confidence translations loaded."), translations)
                );

                // The log is closed before UpdateConfigHistory reads the file back into
                // UPDATE_LOG.
                logWriter.Close();
                if (!AlfaReference.IsNullOrEmpty(historyRef))
                {
                    UpdateConfigHistory(ms, historyRef, "Finished", logFile, null);
                }


            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(QuanoLix.LogSubjects.Exception, e.Message, e);
                logWriter.WriteError(e);
                logWriter.Close();
                if (!AlfaReference.IsNullOrEmpty(historyRef))
                {
                    UpdateConfigHistory(ms, historyRef, "Error", logFile, e);
                }


            }
            finally
            {
                // The temp log is deleted whatever the outcome, whether or not its content reached
                // the history entry.
                if (logFile != null && File.Exists(logFile))
                    File.Delete(logFile);

                if (createdMmTransEngine)
                    this.ms.ExpandManager = null;

            }
        }

        /// <summary>
        /// Event callback with the same content contract and error handling as
        /// DoGetAutoTranslationsEvent, but it runs ExecuteScanOriginalsJob.
        /// </summary>
        [AlfaMethod("EvenCodeHandler", "OnExecute")]
        public QuanoLix.ErrorState DoScanOriginalsEvent(AlfaCore.Events.AEMF_TaskEventArg arg)
        {
            ms = Cntx.ModelSource;

            QuanoLix.ErrorState error = new QuanoLix.ErrorState();
            error.Error = QuanoLix.AppError.Ok;
            error.Message = Tr.Translate("Event processed.");
            try
            {
                string content;
                if (!arg.Parameters.TryGetValue("@Content", out content))
                {
                    throw new AlfaSystemException(Tr.Translate("Execution failed with an invalid 'Content' attribute."));
                }

                AlfaTranslationManagerGetAutoTranslationsInfo anInfo = new AlfaTranslationManagerGetAutoTranslationsInfo();
                QuanoLix.XmlSerializableUtils.ReadXml(anInfo, AlfaTranslationManagerGetAutoTranslationsInfo.XMLTAG, content);
                this.ExecuteScanOriginalsJob(anInfo);
            }
            catch (Exception e)
            {
                error = new QuanoLix.ErrorState(e);
            }
            return error;
        }
        /// <summary>
        /// RPC entry matching DoGetAutoTranslations, but it runs ExecuteScanOriginalsJob. Errors
        /// from reading the XML are not caught here.
        /// </summary>
        public void DoScanOriginals(RemoteProcedureCall aRPC)
        {

            this.ms = Cntx.ModelSource;

            AlfaTranslationManagerGetAutoTranslationsInfo anInfo = new AlfaTranslationManagerGetAutoTranslationsInfo();
            QuanoLix.XmlSerializableUtils.ReadXml(anInfo, AlfaTranslationManagerGetAutoTranslationsInfo.XMLTAG, aRPC.Arg);
            this.ExecuteScanOriginalsJob(anInfo);
        }

    }
}
