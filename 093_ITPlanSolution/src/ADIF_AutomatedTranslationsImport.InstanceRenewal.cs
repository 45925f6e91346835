/*
 * Two import handlers regenerate automated data translations. One works on a single instance named
 * by @InstanceRef. The other works in bulk over one class or every class, optionally narrowed to a
 * from/to culture pair and a last-update date. Both build the culture list from the model cultures
 * flagged as default or for instance translation, with the default culture first, and return early
 * when only one culture remains. Both store a secondary connection in the shared instCountDB field
 * and a translation manager in aMgr, and the finally block of each closes and clears the
 * connection. The single-instance path clears stale automated values, refreshes and reconciles
 * changed properties, then runs renew, update-from-new-texts and update-from-existing-texts in
 * that order before registering vocabulary translations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
public partial class ADIF_AutomatedTranslationsImport : AlfaExecutable
{

    [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
    public void UpdateInstanceTranslationsFromView(ADIF_Import anImport, ADIF_ImportEntry anEntry)
    {
        // The finally block below closes instCountDB on every exit, including the early returns
        // when there is a single culture or the class checks fail.
        try
        {

        // Checked first, so a disabled service stops the handler before the manager and connection
        // are created.
        if (!AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
        {
            throw new Exception(SolTr.Translate("The automated translation service is not defined."));
        }
        // aMgr is an object field replaced on every call. This method uses it later for
        // RefreshInstancesAutomatedText, RemoveNoTranslatableAutoTexts and
        // RegisterMMTranslationsInVocs.
        aMgr = new AlfaTranslationManager(anImport.Database.ModelSource);
        // The field is set true here and not changed in this method, so the two primary-language
        // branches below depend only on refCulture and the changed-property list.
        bSO_EnableTrToPrimary = true;

        AlfaIntArray allCultures = new AlfaIntArray();
        AlfaDatabase db = anImport.Database;
        // Every UPDATE and DELETE statement here, and the refresh, reconcile and bulk-insert
        // helpers, receive this connection.
        instCountDB = CreateInstanceIdConnection();        
        instCountDB.ModelSource = new AlfaSecondaryModelSource(db.ModelSource);

        // Fallback used only if no culture in the model is flagged as default.
        int defaultRefCulture = 1033;
        int i;
        // Builds allCultures from each default or instance-translated culture, keyed by base
        // culture. For example, inst-trans 1036 followed by default 1033 gives [1033, 1036]. A
        // base culture already present is not added again, so the default is moved to index 0 only
        // if its base culture was not added earlier.
        for (i = 0; i < db.ModelSource.MultiCultureManager.MMCultures.Count; i++)
        {
            AlfaMMCulture culture = db.ModelSource.MultiCultureManager.MMCultures[i];
            if (culture.IsInstTrans || culture.IsDefault)
            {
                if (culture.IsDefault)
                    defaultRefCulture = culture.BaseCulture;

                if (!allCultures.Contains(culture.BaseCulture))
                {
                    if (culture.IsDefault)
                    {
                        allCultures.AddAt(culture.BaseCulture, 0);
                    }
                    else
                        allCultures.Add(culture.BaseCulture);
                }
            }
        }
        int refCulture = defaultRefCulture;
        //nothing to do
        if (allCultures.Count <= 1)
            return;

        AlfaClassArray allClasses = new AlfaClassArray();
        string className = null;
        AlfaReference instRef = AlfaReference.Empty;
        // Holds one entry per '&'-separated item of @ChangedProps, with the cultures that changed
        // and which text kinds changed.
        List<ChangedAutoTrProps> changedAutoTrProps = new List<ChangedAutoTrProps>();

        AlfaClass xClass = null;
        // Filled from @Properties. Left empty, it is replaced by every auto-translatable property
        // further down.
        AlfaPropertyArray changedProperties = new AlfaPropertyArray();
        AlfaPropertyArray allAutoTrProps = new AlfaPropertyArray();

        if (anImport.Arguments != null && anImport.Arguments.UserArgs != null)
        {
            string cultStr = anImport.Arguments.UserArgs["@CurrentUIDataCulture"];
            if (!string.IsNullOrEmpty(cultStr) && cultStr != "NULL")
            {
                // The value 127 is mapped to the default culture's number before parsing.
                if (cultStr == "127")
                {
                    refCulture = defaultRefCulture;
                    cultStr = defaultRefCulture.ToString();
                }

                //check culture is active
                if (!int.TryParse(cultStr, out refCulture))
                {
                    refCulture = defaultRefCulture;
                }
                if (!allCultures.Contains(refCulture))
                {
                    refCulture = defaultRefCulture;
                }
            }

            // The instance reference is mandatory. Empty, "NULL", unparsable, empty-reference and
            // unknown-class cases all end in the same "not valid" message.
            string instRefStr = anImport.Arguments.UserArgs["@InstanceRef"];
            if (string.IsNullOrEmpty(instRefStr) || instRefStr == "NULL")
            {
                throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "InstanceRef", instRefStr));
            }

            try
            {
                instRef = new AlfaReference(instRefStr);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "InstanceRef", instRefStr));
            }
            if (AlfaReference.IsNullOrEmpty(instRef))
            {
                throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "InstanceRef", instRefStr));
            }
            xClass = db.ModelSource.FindClassById(instRef.ClassId);
            if (xClass == null)
            {
                throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "InstanceRef", instRefStr));
            }
            className = xClass.Name;

            // Each '&'-separated item has the form name[<sep>types]|culture|culture. For example,
            // "TITLE<sep>PlainText|1036|1031" gives name TITLE, cultures [1036, 1031], plain text
            // changed and rich text not changed.
            string changedProps = anImport.Arguments.UserArgs["@ChangedProps"];
            if (!string.IsNullOrEmpty(changedProps) && changedProps != "NULL")
            {
                string[] changes = changedProps.Split('&');
                foreach (string chStr in changes)
                {
                    string[] parts = chStr.Split('|');
                    // Split always returns at least one element, so every item, including an empty
                    // one, produces an entry.
                    if (parts.Length > 0)
                    {
                        List<int> cultures = new List<int>();                        
                        string propName = parts[0];
                        AlfaStrArray types = new AlfaStrArray(propName, "<sep>");
                        propName = types[0];

                        for (int ind = 1; ind < parts.Length; ind++)
                        {
                            string cultStri = parts[ind];
                            int cul = 0;
                            // An unparsable culture leaves cul at 0, and 0 is still added to the
                            // list.
                            int.TryParse(cultStri, out cul);
                            cultures.Add(cul); 
                        }
                                                
                        ChangedAutoTrProps chanProp = new ChangedAutoTrProps();
                        chanProp.propName = propName;
                        chanProp.cultures = cultures;
                        // With no type list, plain text is taken as changed. Rich text is also
                        // taken as changed when the class's effective rich-text setting is on for
                        // that property. An unknown property name leaves rich text false.
                        if (types.Count < 2)
                        {
                            chanProp.plainTextChanged = true;
                            AlfaProperty thisProp = xClass.GlobalProperties.Find(propName);
                            if (thisProp != null && xClass.GetEffectiveHasRichText(thisProp))
                            {
                                chanProp.richTextChanged = true;
                            }
                        }
                        else
                        {
                            // These are substring tests on the enum names, so a types part
                            // containing both names sets both flags.
                            chanProp.plainTextChanged = types[1].Contains(AlfaTranslationManager.AlfaTranslatableTextTypes.PlainText.ToString());
                            chanProp.richTextChanged = types[1].Contains(AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString());
                        }
                        changedAutoTrProps.Add(chanProp);
                    }
                }
            }

            // Names in @Properties that are not auto-translatable properties of the class are
            // dropped without error.
            allAutoTrProps = xClass.GetAutoTranslatableProperties();
            string properties = anImport.Arguments.UserArgs["@Properties"];
            if (!string.IsNullOrEmpty(properties) && properties != "NULL")
            {
                string[] props = properties.Split('&');
                for (int i1 = 0; i1 < props.Length; i1++)
                {
                    string prop = props[i1];
                    AlfaProperty property = allAutoTrProps.Find(prop);
                    if (property != null)
                        changedProperties.Add(property); 
                }
            }
        }
        else
        {
            throw new Exception(string.Format(SolTr.Translate("Arguments are required {0}"), "(InstanceRef,Properties)"));
        }

        // The class must allow instance translation, have auto-translatable properties, be visible
        // and not be read-only. Otherwise the handler throws before touching data.
        if (xClass == null || !xClass.EnableInstanceTranslation || !xClass.HasAutoTranslatableProperties ||
                        xClass.Visibility == Visibility.Hidden || xClass.Accessibility == AlfaAccessibility.ReadOnly)
        {
            throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "ClassName", className));
        }
        allClasses.Add(xClass);

        // An empty or unmatched @Properties list means all auto-translatable properties take part.
        if (changedProperties.Count == 0)
            changedProperties = allAutoTrProps;

        // The instance's lead language. A value of 0 or less is treated as no lead language in the
        // cleanup loop below.
        int leadLanguage = LeadLanguageManager.GetInstanceLeadLanguage((IAlfaContext)db.ModelSource.Context, instRef);

        // Runs only when the user edited in a non-default UI culture and change details were
        // supplied. It clears automated values for this instance in every culture other than
        // refCulture and the default.
        if (refCulture != defaultRefCulture && changedAutoTrProps.Count > 0 && bSO_EnableTrToPrimary)
        {
            foreach (ChangedAutoTrProps changedProp in changedAutoTrProps)
            {
                string propNameCh = changedProp.propName;
                if (changedProp.cultures != null)
                {
                    // Only properties that are also in changedProperties are cleaned. Others named
                    // in @ChangedProps are skipped here.
                    AlfaProperty prop = changedProperties.Find(propNameCh);
                    if (prop != null)
                    {
                        AlfaPropertyArray props = new AlfaPropertyArray();
                        props.Add(prop);
                        try
                        {
                            // props holds exactly one property, so this loop runs once.
                            for (int i2 = 0; i2 < props.Count; i2++)
                            {
                                //remove from other voc RICH TEXT if not in lead language
                                string sqlNonMainCult = "SELECT REFSTR, UIDATACULTURE, CULTURE, IS_RICH_TEXT FROM " + 
                                        "ALFA_INSTANCE_VOC_AUTO" +" A WHERE A.A_REF = '" + instRef.ToString().Replace("'", "''") + 
                                        "'  AND A.PROP_NAME = '" + props[i2].Name.Replace("'", "''") + "' AND UIDATACULTURE != " + refCulture + 
                                        " AND UIDATACULTURE != " + defaultRefCulture;
                                // The query reads the auto-vocabulary rows for this instance and
                                // property outside refCulture and the default. Single quotes in
                                // the embedded strings are doubled to keep the literals intact.
                                AlfaDataSet dsNonMainCult = Cntx.ModelSource.GetDataSetSql(sqlNonMainCult);
                                for (int i3 = 0; i3 < dsNonMainCult.Count; i3++)
                                {
                                    int cult = dsNonMainCult.GetInt(i3, "UIDATACULTURE");
                                    int dataCult = dsNonMainCult.GetInt(i3, "CULTURE");
                                    AlfaReference refStr = dsNonMainCult.GetReference(i3, "REFSTR");
                                    bool isRich = dsNonMainCult.GetBool(i3, "IS_RICH_TEXT");
                                    // The instance column is nulled unless the row's culture is
                                    // the lead language, and the vocabulary row is deleted in both
                                    // cases. For example, with lead 1036 and rows for 1036 and
                                    // 1031, only the 1031 column is cleared, but both rows are
                                    // deleted.
                                    if (leadLanguage <= 0 || cult != leadLanguage)
                                    {
                                        //remove instance automated staff
                                        if (!isRich)
                                        {
                                            // The plain-text column name is the property TechName,
                                            // an underscore and the culture, so TITLE with culture
                                            // 1031 gives TITLE_1031.
                                            string sql = "UPDATE " + xClass.DBTableName + " SET " + props[i2].TechName + "_" + cult +
                                                            " = NULL WHERE REFSTR = '" + instRef.ToString().Replace("'", "''") + "' ";
                                            instCountDB.ExecuteSql(sql);
                                        }
                                        else
                                        {
                                            if (!xClass.GetEffectiveHasRichText(prop))
                                            {
                                                // This continue also skips the vocabulary DELETE
                                                // below, so rich-text rows for a property without
                                                // effective rich text stay in place.
                                                continue;
                                            }
                                            //remove instance automated translation
                                            string propDBName = AlfaTranslationManager.GetDBColName(defaultRefCulture, cult, props[i2], true);
                                            string sql = "UPDATE " + xClass.DBTableName + " SET " + propDBName +
                                                            " = NULL WHERE REFSTR = '" + instRef.ToString().Replace("'", "''") + "' ";
                                            instCountDB.ExecuteSql(sql);
                                        }
                                    }
                                    //remove voca traslation                                        
                                    sqlNonMainCult = "DELETE FROM " + "ALFA_INSTANCE_VOC_AUTO" + " WHERE REFSTR = '" + refStr.ToString().Replace("'", "''") + "'";
                                    // Deletes the single vocabulary row by its own REFSTR.
                                    instCountDB.ExecuteSql(sqlNonMainCult);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The error is logged as info, then rethrown, which ends the whole
                            // handler. The finally block still closes the connection.
                            anImport.LogWriter.WriteInfo(ex.Message);
                            throw ex;
                        }
                    }
                }
            }
        }
        if (changedAutoTrProps.Count > 0)
        {
            anImport.LogWriter.WriteInfo(SolTr.Translate("Propagate changes to other automated translations."));
            // Always true here and passed to each refresh call.
            bool updPhys = true;
            foreach (ChangedAutoTrProps changedProp in changedAutoTrProps)
            {
                string propNameCh = changedProp.propName;
                List<int> cultures = changedProp.cultures;
                if (cultures != null)
                {
                    // The rich-text flag is dropped when the property is missing or has no
                    // effective rich text, so the rich refresh below is not attempted.
                    if (changedProp.richTextChanged)
                    {
                        AlfaProperty prop = xClass.GlobalProperties.Find(changedProp.propName);
                        if (prop == null || !xClass.GetEffectiveHasRichText(prop))
                        {
                            changedProp.richTextChanged = false;
                        }
                    }

                    bool isDefChanged = false;
                    List<int> nonUpdatedCults = null;
                    // A change in the default culture (127 or the default base culture) is handled
                    // differently. Other instance cultures whose current value is automated are
                    // collected, then the culture list is reduced to [127]. Since cultures is the
                    // same list stored in changedProp, this rewrite also makes the
                    // primary-language update further down skip the property.
                    if (cultures.Contains(127)
                        || cultures.Contains(anImport.Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture))
                    {
                        isDefChanged = true;
                        //setting as active only non updated translations
                        nonUpdatedCults = new List<int>();
                        for(int i3 = 0; i3 < anImport.Cntx.ModelSource.MultiCultureManager.MMCultures.Count; i3++)
                        {
                            if (anImport.Cntx.ModelSource.MultiCultureManager.MMCultures[i3].IsInstTrans && !anImport.Cntx.ModelSource.MultiCultureManager.MMCultures[i3].IsDefault)
                            {
                                int refCult = anImport.Cntx.ModelSource.MultiCultureManager.MMCultures[i3].BaseCulture;
                                if (!cultures.Contains(refCult))
                                {
                                    if (AlfaTranslationManager.IsAutomatedValue(anImport.Cntx.ModelSource, instRef, propNameCh, refCult, "all"))
                                    {
                                        nonUpdatedCults.Add(refCult);
                                    }
                                }
                            }
                        }
                        cultures.Clear();
                        cultures.Add(127);
                    }
                    // Reached only for changes outside the default culture. In this branch
                    // nonUpdatedCults is still null when passed on.
                    if (!isDefChanged)
                    {
                        for (int i4 = 0; i4 < cultures.Count; i4++)
                        {
                            try
                            {
                                //if RICH TEXT enabled
                                //1-refresh derivatives (for light and rich text), primary culture may be not changed
                                //2-refresh derivative RICH TEXT for non primary cultures, primary culture may be changed
                                if (changedProp.plainTextChanged)
                                {
                                    aMgr.RefreshInstancesAutomatedText(instRef, propNameCh, cultures[i4], updPhys,
                                        AlfaTranslationManager.AlfaTranslatableTextTypes.PlainText.ToString(),
                                        instCountDB, nonUpdatedCults);
                                }
                                if (changedProp.richTextChanged)
                                {
                                    aMgr.RefreshInstancesAutomatedText(instRef, propNameCh, cultures[i4], updPhys,
                                        AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString(),
                                        instCountDB, nonUpdatedCults);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Refresh failures are logged, and the loop moves on to the next
                                // culture instead of aborting.
                                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                                anImport.LogWriter.WriteError(string.Format(SolTr.Translate(
                                    "Error while updating old automated texts for instance '{0}': '{1}'"), instRef.ToString(), ex.Message));
                            }
                        }
                    }
                }
            }
            // Each changed property is reconciled on its own through the shared connection. A
            // failure here is logged and rethrown.
            anImport.LogWriter.WriteInfo(SolTr.Translate("Reconcile automated translations for changed properties"));
            foreach (ChangedAutoTrProps changedProp in changedAutoTrProps)
            {
                string propNameCh = changedProp.propName;
                try
                {
                    AlfaTranslationManager.ReconcileAutomatedTranslationsForClass(instCountDB, xClass,
                                    instRef, new AlfaStrArray(propNameCh));
                }
                catch (Exception ex)
                {
                    anImport.LogWriter.WriteInfo(ex.Message);
                    throw ex;
                }
            }
        }
        anImport.LogWriter.WriteInfo(SolTr.Translate("Removing old automated translations for no auto translatable instance properties"));
        // Runs whether or not any change details were supplied.
        aMgr.RemoveNoTranslatableAutoTexts(instRef);

        anImport.LogWriter.WriteInfo(SolTr.Translate("Checking values for all translatable culture settings."));
        anImport.LogWriter.WriteInfo(SolTr.Translate(string.Format("Checking class '{0}' values for instance '{1}'", className, instRef.ToString())));
        // Any of these returns skips renewal and vocabulary registration. HasTable is tested only
        // here, not in the earlier argument check.
        if (!xClass.EnableInstanceTranslation)
        {
            return;
        }
        if (xClass.Visibility == Visibility.Hidden)
        {
            return;
        }
        if (xClass.Accessibility == AlfaAccessibility.ReadOnly)
        {
            return;
        }
        if (!xClass.HasTable ||
            !xClass.HasAutoTranslatableProperties)
        {
            return;
        }

        string reNewError = SolTr.Translate("An error has occurred renewing automated data translations:\t'{0}'\tfor the instance :\t'{1}'.");
        string reNewOk = SolTr.Translate("Get new data translations for the object:\t'{0}'.");
        // Updates the primary language from the user's culture. This requires the lead language to
        // differ from the default, and the changed cultures to include refCulture but neither 127
        // nor the default. For example, with default 1033, refCulture 1036 and cultures [1036],
        // translations for 1036 and 1033 are fetched, then 1033 is updated from 1036.
        if (refCulture != defaultRefCulture && changedAutoTrProps.Count > 0 && bSO_EnableTrToPrimary)
        {
            if (leadLanguage != defaultRefCulture)
            {
                foreach (ChangedAutoTrProps changedProp in changedAutoTrProps)
                {
                    string propNameCh = changedProp.propName;
                    List<int> cultures = changedProp.cultures;
                    if (cultures != null)
                    {
                        AlfaProperty prop = changedProperties.Find(propNameCh);
                        if (prop != null)
                        {
                            AlfaPropertyArray props = new AlfaPropertyArray();
                            props.Add(prop);
                            if (!cultures.Contains(127) && !cultures.Contains(defaultRefCulture) && cultures.Contains(refCulture))
                            {
                                //add primary culture and refCulture
                                //get data and columns for primary culture and refCulture
                                AlfaIntArray refCultures = new AlfaIntArray();
                                // The order is refCulture first, then the default culture.
                                refCultures.Add(refCulture);
                                refCultures.Add(defaultRefCulture);

                                string titleGetNew = SolTr.Translate("Get data translations from '{0}' for the primary language for the object:\t'{1}'.");
                                try
                                {
                                    anImport.LogWriter.WriteInfo(string.Format(titleGetNew, refCulture, instRef.ToString()));
                                    // Called with true and the single property. The matching calls
                                    // later use false and all cultures.
                                    UpdatePropertyTranslationsAutomated(xClass, anImport, props,
                                        refCultures, defaultRefCulture, instRef, true, leadLanguage);
                                }
                                catch (Exception ex)
                                {
                                    throw ex;
                                }
                                titleGetNew = SolTr.Translate("Update data translations from '{0}' to the primary language for the object :\t'{1}'.");
                                try
                                {
                                    anImport.LogWriter.WriteInfo(string.Format(titleGetNew, refCulture, instRef.ToString()));
                                    UpdateAllPropertyTranslations(xClass, anImport, props,
                                        refCultures, defaultRefCulture, instRef, true, refCulture, leadLanguage);
                                }
                                catch (Exception ex)
                                {
                                    throw ex;
                                }
                            }
                        }
                    }
                }
            }
        }
        try
        {
            anImport.LogWriter.WriteInfo(string.Format(reNewOk, instRef.ToString()));
            // Renews automated translations for the selected properties in every active culture
            // for this instance only. DateTime.MaxValue is passed as the date argument.
            RenewPropertyTranslationsAutomated(xClass, anImport, changedProperties,
                allCultures, defaultRefCulture, DateTime.MaxValue, instRef, leadLanguage);
        }
        catch (Exception ex)
        {
            throw ex;
        }

        reNewError = SolTr.Translate("An error has occurred updating automated data translations:\t'{0}'\tfor the instance:\t'{1}'.");
        reNewOk = SolTr.Translate("Data translations with new texts have been updated for the instance:\t'{0}'.");
        try
        {
            anImport.LogWriter.WriteInfo(string.Format(reNewOk, xClass.Name));
            // The same helper as in the primary-language branch, called with false and the full
            // culture list.
            UpdatePropertyTranslationsAutomated(xClass, anImport, changedProperties,
                    allCultures, defaultRefCulture, instRef, false, leadLanguage);
        }
        catch (Exception ex)
        {
            throw ex;
        }

        reNewError = SolTr.Translate("An error has occurred updating automated data translations:\t'{0}'\tfor the instance :\t'{1}'.");
        reNewOk = SolTr.Translate("Data translations with existing texts have been updated for the object:\t'{0}'.");
        try
        {
            anImport.LogWriter.WriteInfo(string.Format(reNewOk, xClass.Name));
            // Passes 0 where the primary-language branch passed refCulture.
            UpdateAllPropertyTranslations(xClass, anImport, changedProperties,
                    allCultures, defaultRefCulture, instRef, false, 0, leadLanguage);
        }
        catch (Exception ex)
        {
            throw ex;
        }

            //set as active all new MM translations found in vocabularies
            try
            {
                // New translations found in vocabularies are collected as instances, then
                // bulk-inserted into the ALFA_VOCABULARIES class through the shared connection.
                List<AlfaInstance> instances = aMgr.RegisterMMTranslationsInVocs(instRef, instCountDB);
                if (instances != null && instances.Count > 0)
                {
                    AlfaClass vocCls = anImport.Database.ModelSource.FindClassByName("ALFA_VOCABULARIES");
                    AlfaTranslationManager.AddInstancesBulk(instances, instCountDB, vocCls);
                    instances.Clear();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        finally
        {
            // Clearing the field after closing ensures a later call does not reuse a closed
            // connection.
            if (instCountDB != null)
            {
                instCountDB.Close();
                instCountDB = null;
            }
        }
    }

    [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
    public void RenewAllInstancesTranslations(ADIF_Import anImport, ADIF_ImportEntry anEntry)
    {
        try
        {

        if (!AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
        {
            throw new Exception(SolTr.Translate("The automated translation service is not defined."));
        }

        aMgr = new AlfaTranslationManager(anImport.Database.ModelSource);
        AlfaIntArray allCultures = new AlfaIntArray();
        AlfaDatabase db = anImport.Database;
        instCountDB = CreateInstanceIdConnection();        
        instCountDB.ModelSource = new AlfaSecondaryModelSource(db.ModelSource);

        bSO_EnableTrToPrimary = true;

        int defaultRefCulture = 1033;
        // Builds the same default-first culture list as the single-instance handler.
        for (int i = 0; i < db.ModelSource.MultiCultureManager.MMCultures.Count; i++)
        {
            AlfaMMCulture culture = db.ModelSource.MultiCultureManager.MMCultures[i];
            if (culture.IsInstTrans || culture.IsDefault)
            {
                if (culture.IsDefault)
                    defaultRefCulture = culture.BaseCulture;

                if (!allCultures.Contains(culture.BaseCulture))
                {
                    if (culture.IsDefault)
                    {
                        allCultures.AddAt(culture.BaseCulture, 0);
                    }
                    else
                        allCultures.Add(culture.BaseCulture);
                }
            }
        }
        //nothing to do
        if (allCultures.Count <= 1)
            return;

        AlfaClassArray allClasses = new AlfaClassArray();
        int realFromCulture = int.MinValue, realToCulture = int.MinValue;
        string className = null;
        // Stays at MaxValue when @LastUpdateBefore is absent, and is otherwise passed on to each
        // class renewal.
        DateTime lastUpdatedDate = DateTime.MaxValue;
        bool allCus = true;
        bool allClasses1 = true;
        if (anImport.Arguments != null && anImport.Arguments.UserArgs != null)
        {
            className = anImport.Arguments.UserArgs["@ClassName"];
            if (className == "NULL")
                className = "";

            string lastUpdated = anImport.Arguments.UserArgs["@LastUpdateBefore"];
            if (lastUpdated == "NULL")
                lastUpdated = "";
            if (!string.IsNullOrEmpty(lastUpdated))
            {
                try
                {
                    // A value that does not match yyyyMMdd exactly is logged at debug level and
                    // turned into an argument error.
                    lastUpdatedDate = DateTime.ParseExact(lastUpdated, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception ex) 
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "LastUpdateBefore", lastUpdated));
                }
            }


            if (!string.IsNullOrEmpty(className))
            {
                allClasses1 = false;
            }

            // Supplying either culture argument switches to pair mode. The one left out then
            // parses to 0 and is rejected by the checks below unless 0 is an active culture.
            if ((anImport.Arguments.UserArgs["@FromCulture"] != null
                && anImport.Arguments.UserArgs["@FromCulture"] != "NULL")
                || (anImport.Arguments.UserArgs["@ToCulture"] != null
                && anImport.Arguments.UserArgs["@ToCulture"] != "NULL"))
            {
                allCus = false;
            }
            if (!allCus)
            {
                int.TryParse(anImport.Arguments.UserArgs["@FromCulture"], out realFromCulture);
                int.TryParse(anImport.Arguments.UserArgs["@ToCulture"], out realToCulture);
            }
        }

        if (!allClasses1)
        {
            // A named class must pass the same eligibility checks as in the single-instance
            // handler, or the handler throws.
            AlfaClass xClass = db.ModelSource.FindClassByName(className);
            if (xClass == null || !xClass.EnableInstanceTranslation || !xClass.HasAutoTranslatableProperties ||
                        xClass.Visibility == Visibility.Hidden || xClass.Accessibility == AlfaAccessibility.ReadOnly)
            {
                throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "ClassName", className));
            }
            allClasses.Add(xClass);
        }
        else
        {
            // All model classes. Ineligible ones are filtered out in the loop below.
            allClasses = anImport.Database.ModelSource.Classes;
        }

        if (!allCus)
        {
            if (!allCultures.Contains(realFromCulture))
            {
                throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "FromCulture", realFromCulture));
            }
            if (!allCultures.Contains(realToCulture))
            {
                throw new Exception(string.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "ToCulture", realToCulture));
            }
            //regenerate allCultures and leave only needed cultures
            int i = allCultures.Count - 1;
            while (i >= 0)
            {
                if (allCultures[i] != realFromCulture && allCultures[i] != realToCulture)
                {
                    allCultures.RemoveAt(i);
                }
                i--;
            }
        }

        if (allCus)
        {
            anImport.LogWriter.WriteInfo(SolTr.Translate("Checking values for all translatable culture settings."));
        }
        else
        {
            anImport.LogWriter.WriteInfo(SolTr.Translate(string.Format("Checking values for cultures '{0}' and '{1}'", realFromCulture, realToCulture)));
        }
        if (allClasses1)
        {
            anImport.LogWriter.WriteInfo(SolTr.Translate("Checking values for all translatable classes"));
        }
        else
        {
            anImport.LogWriter.WriteInfo(SolTr.Translate(string.Format("Checking class '{0}' values", className)));
        }
        for (int i1 = 0; i1 < allClasses.Count; i1++)
        {
            AlfaClass xClass = allClasses[i1];
            // Classes listed in MMClassesForTranslations are skipped, along with hidden,
            // read-only, tableless or non-auto-translatable ones.
            if (xClass.EnableInstanceTranslation &&
                !AlfaTranslationManager.MMClassesForTranslations.Contains(xClass.Name) &&
                xClass.Visibility != Visibility.Hidden && xClass.Accessibility != AlfaAccessibility.ReadOnly
                && xClass.HasTable && xClass.HasAutoTranslatableProperties)
            {
                AlfaPropertyArray allAutoTrProps = xClass.GetAutoTranslatableProperties();
                string reNewError = SolTr.Translate("An error has occurred renewing automated data translations:\t'{0}'\tfor the class :\t'{1}'.");
                string reNewOk = SolTr.Translate("An error has occurred renewing data translations with new texts for the class:\t'{0}'.");
                try
                {
                    anImport.LogWriter.WriteInfo(string.Format(reNewOk, xClass.Name));
                    // Class-wide overload with no instance reference. An exception is rethrown, so
                    // later classes are not processed.
                    RenewPropertyTranslationsAutomated(xClass, anImport, allAutoTrProps,
                        allCultures, defaultRefCulture, lastUpdatedDate);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        }
        finally
        {
            // Closes and clears the shared connection even when validation or renewal throws.
            if (instCountDB != null)
            {
                instCountDB.Close();
                instCountDB = null;
            }
        }
    }

    /// <summary>
    /// Returns true only when an active translation service exists and its
    /// TranslateContentExceedingHTMLLengthLimit flag is off. With no active service it returns
    /// false.
    /// </summary>
    bool ValidateHtmlLength()
    {
        AlfaTranslationServiceInfo activeTranslator = AlfaTranslationServicesManager.ActiveTranslateService;

        return activeTranslator != null && !activeTranslator.TranslateContentExceedingHTMLLengthLimit;
    }
}
}
