/*
 * Merges incoming definitions into the current model: event templates into the event manager, ADIF
 * schemes into the stored scheme set, and vocabularies into translation compilations. In each
 * merge, a system update (bSystem) may overwrite more than a normal one, and the accessibility of
 * source and target decides whether an object is copied, kept or marked as an error. Event
 * templates pass through a merge, an optional removal of target-only templates and the Delete
 * entries of an update-info list; schemes are merged, saved, then deleted the same way. Helpers
 * clear competing IsDefault flags on class settings, run a one-time SQL copy of translations into
 * EXTENSIONS vocabulary rows, and return a meta-model object only when a filter yields exactly
 * one.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZendeLin
{
    public partial class AlfaMMDesignManager
    {
        /// <summary>
        /// Merges srcArray into the event manager's templates by name in place, so nothing is
        /// returned. A system merge (bSystem) can overwrite any target, while a normal merge only
        /// overwrites System or Protected targets. Failing cases are marked Error on their change
        /// info.
        /// </summary>
        public void MergeAEMFEventTemplates(AEMF_EventTemplateArray srcArray, bool bReplace, bool bSystem, AlfaMMUpdateObjectInfoArray updateInfo = null)
        {
            // The target is the live template collection, so every AddObject and RemoveObject
            // below changes what later lookups in this method see.
            AEMF_EventTemplateArray trgArray = ms.EventManager.EventTemplates;
            AlfaMMObjectChangesInfoArray objInfoArray = new AlfaMMObjectChangesInfoArray();
            //1. for each object in scrArray

            for (int i = 0; i < srcArray.Count; i++)
            {
                AEMF_EventTemplate srcObj = srcArray[i];
                // Lookup is by name; a null result means the template is new to the target.
                AEMF_EventTemplate trgObj = trgArray[srcObj.Name];

                // A change-info entry is recorded for every source template before any decision,
                // so a new template is logged with a null target.
                AlfaMMObjectChangesInfo objInfo = objInfoArray.Add(srcObj, trgObj, srcObj.Name);
                if (trgObj == null)//in Torlafen-Config nu exista template-ul
                {
                    // A new template is created only when the whole merge is a system one or the
                    // template itself is System. Example: bSystem false with a Public source gives
                    // Error.
                    if (bSystem || srcObj.Accessibility == AlfaAccessibility.System)
                    {
                        // The template is created from the source's XML element tag so it has the
                        // same concrete type before its content is copied into it.
                        trgObj = EventManager.CreateTemplate(srcObj.XmlElementTag);
                        XmlSerializableUtils.Copy(srcObj, srcObj.XmlElementTag, trgObj);
                        // Changed marks the template for persistence, since Copy alone does not
                        // flag it.
                        trgObj.Changed = true;
                        ms.EventManager.AddObject(trgObj);
                    }
                    else//insert public in Torlafen-Config - eroare = nu copiem
                    {
                        objInfo.State = AlfaMMObjectChangesInfo.States.Error;
                    }
                }
                else//exista template-ul in Torlafen-Config
                {
                    switch (trgObj.Accessibility)
                    {
                        case AlfaAccessibility.System://rescriere peste sistem - eroare
                            // A System target may only be overwritten by a system merge or by a
                            // System source; TechInfo is then taken from the source as well.
                            if (bSystem || srcObj.Accessibility == AlfaAccessibility.System)
                            {
                                XmlSerializableUtils.Copy(srcObj, srcObj.XmlElementTag, trgObj);//rescriem peste template-ul din Torlafen-Config
                                trgObj.TechInfo.SetFromLatest(srcObj.TechInfo);
                                trgObj.Changed = true;
                                objInfo.State = AlfaMMObjectChangesInfo.States.Different;
                            }
                            else
                            {
                                objInfo.State = AlfaMMObjectChangesInfo.States.Error;
                            }
                            break;
                        case AlfaAccessibility.Protected://rescriere peste company

                            // In a system merge a Protected target is overwritten but its TechInfo
                            // is kept and no state is set on objInfo.
                            if (bSystem)//System update - putem rescrie peste public sau company, dar nu peste private
                            {
                                XmlSerializableUtils.Copy(srcObj, srcObj.XmlElementTag, trgObj);//rescriem peste template-ul din Torlafen-Config
                                trgObj.Changed = true;
                            }
                            else
                            {
                                // In a normal merge a Protected target is not copied into; only
                                // the attribute comparison, the TechInfo update and the Changed
                                // flag are applied, and a Private source gives Error.
                                if (srcObj.Accessibility != AlfaAccessibility.Private)
                                {
                                    //marcheaza si el atributele ca fiind modificate pt log
                                    CompareMMObjectAttributes(objInfo, true);
                                    trgObj.TechInfo.SetFromLatest(srcObj.TechInfo);
                                    trgObj.Changed = true;
                                    objInfo.State = AlfaMMObjectChangesInfo.States.Different;
                                }
                                else
                                {
                                    objInfo.State = AlfaMMObjectChangesInfo.States.Error;
                                }
                            }
                            break;
                        case AlfaAccessibility.Private:

                            // A Private target is touched only in a system merge; any other merge
                            // reports Error.
                            if (bSystem)
                            {
                                XmlSerializableUtils.Copy(srcObj, srcObj.XmlElementTag, trgObj);//rescriem peste template-ul din Torlafen-Config
                                trgObj.Changed = true;
                            }
                            else
                            {
                                objInfo.State = AlfaMMObjectChangesInfo.States.Error;
                            }
                            break;
                    }
                }
            }

            //2. if bReplace, sterge din Torlafen-Config ce e in plus
            if (bReplace)
            {
                // Walks backwards so that, if removal shrinks trgArray, the indices still to be
                // visited stay valid.
                for (int i = trgArray.Count - 1; i >= 0; i--)
                {
                    AEMF_EventTemplate trgObj = trgArray[i];

                    // Only templates whose names are absent from srcArray are removal candidates.
                    if (srcArray[trgObj.Name] == null)//nu exista in source obiectul
                    {
                        // A system merge removes extra non-System templates, while a normal merge
                        // removes extra System ones. Example: bSystem true and an extra Private
                        // template is removed, but an extra System template is kept.
                        if (bSystem && trgObj.Accessibility != AlfaAccessibility.System ||
                            !bSystem && trgObj.Accessibility == AlfaAccessibility.System)
                        {
                            ms.EventManager.RemoveObject(trgObj);
                        }
                    }
                }
            }

            // Delete entries from the update info are applied after the merge, so a template just
            // added or copied above can still be removed here.
            if (updateInfo != null)
            {
                //evaluare obiectele sterse in stand
                IEnumerable<AlfaMMUpdateObjectInfo> metaObjectListAr = updateInfo.GetInfos("EventTemplate");
                foreach (AlfaMMUpdateObjectInfo objInfo in metaObjectListAr)
                {
                    if (objInfo.Mode == AlfaMMUpdateObjectInfo.Modes.Delete)
                    {
                        // The template is found by name in the current collection, which already
                        // holds the merge results.
                        AEMF_EventTemplate curr = ms.EventManager.EventTemplates.Find(delegate (AEMF_EventTemplate t) { return t.Name == objInfo.Name; });

                        if (curr != null)//exista obiectul in back-up
                        {
                            // Only Public templates are deleted in a normal merge; a system merge
                            // deletes any match, and each deletion is logged.
                            if (bSystem || curr.IsPublic())//System update - stergem si public (ex: vechile formulare din stand)
                            {
                                ////////// 18a.delete event template

                                ms.EventManager.RemoveObject(curr);
                                AlfaMMChangesTracker.LogObjectDeleted(curr);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the stored schemes, merges srcSchemes into them, saves the whole set, then applies
        /// Delete entries. A null srcSchemes skips the merge, yet the stored set is still saved and
        /// deletions still run.
        /// </summary>
        private void MergeConfigADIFSchemes(ADIF_SchemeArray srcSchemes, bool bSystem, AlfaMMUpdateObjectInfoArray objectInfoArray = null)
        {
            //restore ADIF schemes
            ADIF_SchemeArray trgSchemes = ADIF_SchemeManager.ReadFromDatabase(ms.Context);
            // This list only collects change info for the attribute comparison of item-merged
            // schemes.
            AlfaMMObjectChangesInfoArray objInfoArray = new AlfaMMObjectChangesInfoArray();

            if (srcSchemes != null)
            {
                //1. for each object in scrArray
                for (int i = 0; i < srcSchemes.Count; i++)
                {
                    ADIF_Scheme srcScheme = srcSchemes[i];
                    // Private source schemes are ignored in a normal merge.
                    if (srcScheme.Accessibility == AlfaAccessibility.Private && !bSystem)//private
                        continue;
                    // Matching is by scheme name.
                    ADIF_Scheme trgScheme = trgSchemes.FindByName(srcScheme.Name);

                    if (trgScheme == null)//in Torlafen-Config nu exista form
                    {
                        //insert doar daca e system sau company
                        if (srcScheme.Accessibility == AlfaAccessibility.System || bSystem)
                            trgSchemes.Add(srcScheme);
                    }
                    else//exista form-ul in Torlafen-Config
                    {
                        if (bSystem) //rescriem peste system sau company sau private
                        {
                            // The copy tag follows the concrete scheme type; a scheme of neither
                            // type is not copied, but it is still flagged Changed.
                            if (srcScheme is ADIF_ImportScheme)
                                XmlSerializableUtils.Copy(srcScheme, "ADIF_ImportScheme", trgScheme);
                            else if (srcScheme is ADIF_ExportScheme)
                                XmlSerializableUtils.Copy(srcScheme, "ADIF_ExportScheme", trgScheme);
                            trgScheme.Changed = true;
                        } else if (trgScheme.Accessibility != AlfaAccessibility.Private)
                        {
                            // When both sides are System, the source scheme object replaces the
                            // target outright and takes over its Reference, so the stored scheme
                            // keeps its identity when saved.
                            if (trgScheme.Accessibility == AlfaAccessibility.System && srcScheme.Accessibility == AlfaAccessibility.System)
                            {
                                trgSchemes.Remove(trgScheme);
                                trgSchemes.Add(srcScheme);
                                srcScheme.Reference = trgScheme.Reference;
                                srcScheme.Changed = true;
                            }
                            else
                            {
                                // Otherwise the target is kept, and only System items of the
                                // source are merged into it, with the target marked changed for
                                // saving.
                                trgScheme.Changed = true;
                                //adaugam itemii System care nu exista
                                for (int j = 0; j < srcScheme.Items.Count; j++)
                                {
                                    ADIF_BaseObject srcItem = srcScheme.Items[j] as ADIF_BaseObject;
                                    if (srcItem != null)
                                    {
                                        //doar item-ul System
                                        if (srcItem.Accessibility == AlfaAccessibility.System)
                                        {
                                            // A System item with the same name is removed and the
                                            // source item is added, so the source version wins and
                                            // the item ends up at the end of the list.
                                            ADIF_BaseObject trgItem = trgScheme.Items.FindByName(srcItem.Name) as ADIF_BaseObject;
                                            if (trgItem == null)
                                                trgScheme.Items.Add(srcItem);
                                            else
                                            {
                                                trgScheme.Items.Remove(trgItem);
                                                trgScheme.Items.Add(srcItem);
                                            }
                                        }
                                    }
                                }


                                // The attribute comparison runs only for item-merged schemes,
                                // after their items were replaced.
                                AlfaMMObjectChangesInfo objInfo = objInfoArray.Add(srcScheme, trgScheme, srcScheme.Name);
                                CompareMMObjectAttributes(objInfo, true);
                            }
                        }
                    }
                }

            }

            // The save runs before the deletions below, so deleted schemes still pass through this
            // save first.
            ADIF_SchemeManager.SaveIntoDatabase(ms, trgSchemes, true);

            //evaluare obiectele sterse in stand
            if (objectInfoArray != null)
            {
                IEnumerable<AlfaMMUpdateObjectInfo> metaObjectListAr = objectInfoArray.GetInfos("ADIFScheme");
                foreach (AlfaMMUpdateObjectInfo objInfo in metaObjectListAr)
                {
                    if (objInfo.Mode == AlfaMMUpdateObjectInfo.Modes.Delete)
                    {
                        // The search is made in the merged set in memory, but deletion is done in
                        // the database by the scheme's Reference.
                        ADIF_Scheme curr = trgSchemes.FindByName(objInfo.Name);

                        if (curr != null)//exista obiectul in back-up
                        {
                            // A normal merge deletes only Public schemes; a system merge deletes
                            // any match.
                            if (bSystem || curr.IsPublic())//System update - stergem si public
                            {
                                ADIF_SchemeManager.DeleteScheme(ms, curr.Reference);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes defCS the only default among stand settings of its class and stereotype: every
        /// other default with a different name is cleared and saved through ChangeObject. Entries
        /// sharing defCS's name are left untouched.
        /// </summary>
        private void RescanDefaultClassSettings(AlfaViewManager stndVM, AlfaClassSettings defCS)
        {
            AlfaClassSettingsArray defCSArray = new AlfaClassSettingsArray();
            stndVM.ClassSettingsArray.FindByClass(defCS.ClassName, defCS.Stereotype, defCSArray);
            for (int i = 0; i < defCSArray.Count; i++)
            {
                AlfaClassSettings currDefCS = defCSArray[i];
                if (currDefCS.IsDefault && currDefCS.Name != defCS.Name)
                {
                    currDefCS.IsDefault = false;
                    stndVM.ChangeObject(currDefCS);
                }
            }
        }

        /// <summary>
        /// Remove the flag IsDefault for all Public ClassSettings from Stand that are
        /// also flagged in Config and Private in Stand
        /// </summary>
        private void RescanDefaultClassSettings(AlfaViewManager stndVM, AlfaViewManager cnfgVM)
        {
            //1. search all ClassSettings from Config that are flaged Default
            Dictionary<string, AlfaClassSettings> defaultClassSettings = new Dictionary<string, AlfaClassSettings>();
            // Collects the config defaults keyed by full class name; TryAdd keeps the first
            // default found for a class and ignores later ones.
            for (int i = 0; i < cnfgVM.ClassSettingsArray.Count; i++)
            {
                AlfaClassSettings configCS = cnfgVM.ClassSettingsArray[i];
                string fullClassName = AlfaClass.ToFullClassName(configCS.ClassName, configCS.Stereotype);
                if (configCS.IsDefault)
                    defaultClassSettings.TryAdd(fullClassName, configCS);
            }

            //2. iterate over the config default class settings
            foreach (KeyValuePair<string, AlfaClassSettings> pair in defaultClassSettings)
            {
                AlfaClassSettings configDefault = pair.Value;

                //search all class settings with the same class in stand
                AlfaClassSettingsArray foundClassSettings = new AlfaClassSettingsArray();
                stndVM.ClassSettingsArray.FindByClass(configDefault.ClassName, configDefault.Stereotype, foundClassSettings);
                for (int i = 0; i < foundClassSettings.Count; i++)
                {
                    AlfaClassSettings standClassSetting = foundClassSettings[i];
                    // A conflict exists when the stand has a Public default under another name
                    // while the config default is Private. Example: stand "A" Public default and
                    // config "B" Private default for the same class leads to clearing the default
                    // flag on the stand setting named "B".
                    if (standClassSetting.IsDefault && standClassSetting.Name != configDefault.Name &&
                        standClassSetting.IsPublic && configDefault.IsPrivate)
                    {
                        // The stand setting looked up is the one named like the config default,
                        // not the conflicting one just found.
                        AlfaClassSettings correspondingProgramsDefinition = stndVM.ClassSettingsArray.FindByName(configDefault.Name);
                        if (correspondingProgramsDefinition != null)
                        {
                            correspondingProgramsDefinition.IsDefault = false;
                            stndVM.ChangeObject(correspondingProgramsDefinition);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies translations from ITPlan vocabulary rows into new EXTENSIONS rows through a
        /// temporary table, reserving instance ids for them. It does nothing when the vocabulary
        /// class is missing or EXTENSIONS rows already exist.
        /// </summary>
        public void MigrateExtensions()
        {
            AlfaClass voclzClass = ms.FindClassByName("ALFA_VOCABULARIES");
            if (voclzClass == null) return;

            AlfaInstArray addedInsts = new AlfaInstArray();

            string queryText = "SELECT COUNT(1) TOTAL FROM ALFA_VOCABULARIES WHERE SOURCE = 'EXTENSIONS'";
            AlfaDataSet dscAlfaVoc = ms.GetDataSetSql(queryText);
            // SOURCE = 'EXTENSIONS' rows in TORLAFEN_VOCABULARIES act as the marker that this
            // migration already ran, so it only inserts when none exist; a partial earlier run
            // that wrote any such row prevents a rerun.
            if (dscAlfaVoc.GetInt(0, "TOTAL") == 0) //insert only first time we update
            {
                // A fresh table name made of "T" plus part of a new guid keeps concurrent runs
                // from sharing the temporary table.
                string tblName_ALFA_SYS_VOCABULARY = "T" + AlfaGuid.New().Replace("-", "").Substring(0, 23);

                // SELECT INTO creates the table, so any leftover table with that name is dropped
                // first.
                ms.DB.DeleteTableIfExists(tblName_ALFA_SYS_VOCABULARY);

                // Joins each system vocabulary entry of source EXTENSIONS to the ITPlan rows with
                // the same ORIGINAL, taking the id and accessibility from the system table and the
                // translations per culture from the vocabulary. GROUP BY collapses duplicate
                // combinations.
                queryText = " SELECT B.HASHED_ID AS ID_SYS, A.ORIGINAL, 'EXTENSIONS' AS SOURCE, A.TRANSLATION, A.CUSTOMER_TRANSLATION, B.ACCESSIBILITY, A.AUTOMATED_TRANSLATION, A.CULTURE " +
                               " INTO " + tblName_ALFA_SYS_VOCABULARY + " " +
                               " FROM ALFA_VOCABULARIES A, ALFA_SYS_VOCABULARY B " +
                               " WHERE B.SOURCE = 'EXTENSIONS' AND A.SOURCE = 'ITPlan' AND A.ORIGINAL = B.ORIGINAL " +
                               " GROUP BY B.HASHED_ID, A.ORIGINAL, A.TRANSLATION, A.CUSTOMER_TRANSLATION, B.ACCESSIBILITY, A.AUTOMATED_TRANSLATION, A.CULTURE ";

                // The affected row count of the SELECT INTO is used as the number of rows to
                // insert.
                int totalTranslations = ms.DB.ExecuteSql(queryText);

                //getting the ID
                if (totalTranslations > 0)
                {
                    // ROW_NUMBER and ROWNUM both start at 1, so the rows get ids firstInstID + 1
                    // through firstInstID + N. Example: firstInstID 500 and 3 rows give 501, 502
                    // and 503.
                    int firstInstID = ms.ReserveInstanceId(voclzClass.Id, totalTranslations + 1);

                    //now we proceed with the insert
                    string queryInsert = " INSERT INTO ALFA_VOCABULARIES (REFSTR, INSTGUID, ORIGINAL, SOURCE, TRANSLATION, CUSTOMER_TRANSLATION, ACCESSIBILITY, AUTOMATED_TRANSLATION, CULTURE, HASHED_ID, MANDATEMASK, ALFA_INSTID) " +
                                            " SELECT ";
                    // REFSTR is built as class id, instance id and 0 joined by dashes, for example
                    // "12-501-0". SQL Server uses CONCAT, and every other driver uses the ||
                    // operator.
                    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        queryInsert = queryInsert + " CONCAT('" + voclzClass.Id.ToString() + "-',CONCAT(TMP1.ALFA_INSTID,'-0')) AS REFSTR, \r\n";
                    else
                        queryInsert = queryInsert + " '" + voclzClass.Id.ToString() + "-'||TMP1.ALFA_INSTID||'-0' AS REFSTR, \r\n";

                    queryInsert += " TMP1.INSTGUID, TMP1.ORIGINAL, 'EXTENSIONS' AS SOURCE, TMP1.TRANSLATION, TMP1.CUSTOMER_TRANSLATION, TMP1.ACCESSIBILITY, TMP1.AUTOMATED_TRANSLATION, TMP1.CULTURE, TMP1.ID_SYS AS HASHED_ID, TMP1.MANDATEMASK, TMP1.ALFA_INSTID";
                    queryInsert += " FROM (\t \r\n";
                    queryInsert += " SELECT TMP.*, ";
                    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    {
                        // Each row gets a random GUID without dashes as INSTGUID; the non-SQL
                        // Server branch uses ROWNUM and dbms_random, which are Oracle constructs.
                        queryInsert = queryInsert + " " + firstInstID.ToString() + " + ROW_NUMBER() OVER (ORDER BY TMP.ORIGINAL) AS ALFA_INSTID ";
                        queryInsert += " , SUBSTRING(REPLACE(CONVERT(varchar(255), NEWID()),'-',''), 0, 33) AS INSTGUID\t\r\n";
                    }
                    else
                    {
                        queryInsert = queryInsert + " " + firstInstID.ToString() + " + ROWNUM AS ALFA_INSTID ";
                        queryInsert += " , dbms_random.string('X', 33) AS INSTGUID\t\r\n";
                    }

                    queryInsert += " , 1 MANDATEMASK\t\r\n";

                    queryInsert = queryInsert + " FROM " + tblName_ALFA_SYS_VOCABULARY + " TMP) TMP1 \r\n";

                    ms.DB.ExecuteSql(queryInsert);
                }

                // The temporary table is dropped after the insert, and also when no translation
                // rows were found.
                ms.DB.DeleteTableIfExists(tblName_ALFA_SYS_VOCABULARY);
            }
        }

        /// <summary>
        /// Merges translations of valid configurator sources into target vocabularies, one per
        /// culture and source. Callers may pass originals, target compilations and a shared
        /// vocsList to reuse across calls, and defer saving with bSaveInDB false. Every path that
        /// completes returns true.
        /// </summary>
        public bool MergeConfigVocabularies(AlfaVocabularyArray srcConfigVocs, bool bReplaceCustomTranslation,
                                            bool bSaveInDB = true, AlfaVocCompilation originalsComp = null,
                                            AlfaVocCompilationArray trgComps = null, List<AlfaVocabulary> vocsList = null)
        {
            if (originalsComp == null)
                originalsComp = trManager.ReadOriginals(null, true, false);

            // Only the Config part of the originals is used as the reference for updating
            // translations.
            AlfaVocCompilation originalsAndCust = originalsComp.GetConfigCompilation();

            if (trgComps == null)
                trgComps = trManager.ReadTranslations(false);

            if (vocsList == null)
                vocsList = new List<AlfaVocabulary>();

            List<AlfaVocabulary> vocsToLog = new List<AlfaVocabulary>();

            for (int i = 0; i < srcConfigVocs.Count; i++)
            {
                AlfaVocabulary srcConfigVoc = srcConfigVocs[i];

                if (AlfaVocSource.IsValidSource(srcConfigVoc.Source))    //we read only configurator vocabularies
                {
                    //only the Config part of originals and customer translations is enough for translations in Config
                    AlfaVocabulary voc = originalsAndCust.GetVocabulary(srcConfigVoc.Source);
                    if (voc != null)
                    {
                        // Sources with no known originals are skipped entirely.
                        if (voc.Count > 0)
                        {

                            // A vocabulary already collected in vocsList is reused first, so
                            // repeated calls keep accumulating into the same object before the
                            // compilation is consulted.
                            AlfaVocabulary trgVoc = vocsList.Find(v => (v.Culture == srcConfigVoc.Culture && v.Source == srcConfigVoc.Source));

                            if (trgVoc == null)
                            {
                                trgVoc = trgComps.GetVocabulary(srcConfigVoc.Culture, srcConfigVoc.Source);

                                if (trgVoc == null)
                                    trgVoc = trgComps.AddVocabulary(srcConfigVoc.Culture, srcConfigVoc.Source);
                            }
                            bool translationsUpdated = false;

                            // GUIDEPAGES vocabularies are updated with the fourth argument set to
                            // true; all other sources pass false.
                            if (trgVoc.Source.Equals("GUIDEPAGES"))
                            {
                                translationsUpdated = trgVoc.UpdateTranslations(bReplaceCustomTranslation, voc,
                                                                       srcConfigVoc, true, true, tracer.UpdateErrors, false, (vocsList != null));
                            }
                            else
                            {
                                translationsUpdated = trgVoc.UpdateTranslations(bReplaceCustomTranslation, voc,
                                                                       srcConfigVoc, false, true, tracer.UpdateErrors, false, (vocsList != null));
                            }
                            if (translationsUpdated)
                            {
                                // Any earlier entry for the same source and culture is replaced,
                                // so vocsList holds at most one vocabulary per pair.
                                AlfaVocabulary processedVoc = vocsList.Find(v => (v.Source == trgVoc.Source && v.Culture == trgVoc.Culture));
                                if (processedVoc != null)
                                    vocsList.Remove(processedVoc);
                                vocsList.Add(trgVoc);
                            }
                        }
                    }
                }
            }


            // Saving happens once for all updated vocabularies, and only when at least one was
            // collected.
            if (bSaveInDB && vocsList.Count > 0)
                trManager.SaveVocabulary(vocsList, tracer.UpdateErrors);

            return true;
        }

        /// <summary>
        /// Returns the matching object only when the filtered meta-model yields exactly one; zero
        /// or several matches give null.
        /// </summary>
        public static IDefAttributes GetMetaModelObject(AlfaModelSource srcMS, AlfaMetaModelInfo anInfo)
        {
            List<IDefAttributes> objectList = GetFilteredMetaModel(srcMS, anInfo, true).GetAllObjectsInSingleArray();
            if (objectList.Count == 1)
                return objectList[0];

            return null;
        }
    }
}
