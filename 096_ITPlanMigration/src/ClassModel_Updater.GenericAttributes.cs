/*
 * Design-script handlers that migrate model data straight through SQL and the model source. The
 * largest one copies generic attributes kept on class instances onto per-class configuration
 * records, then points each old attribute's BASE at its copy. The others fill in null dates and
 * flags, add a commented endpoint block to an XML definition, rework a report button, fix one
 * class operation's source class, rewrite ID columns, and move or delete vocabulary rows tagged
 * 'Extensions'. The handlers share no fields and all work through Cntx.ModelSource, so nothing
 * here forces a call order between them.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using AlfaCore;
using ZendeLin;
using QuanoLix;
using PrideRen;
using MibeNor;
using System.Text;
using System.Text.RegularExpressions; 
using System.Linq;
using System.Xml.Linq;

namespace ITPlanMigration
{
	public partial class ClassModel_Updater : AlfaExecutable
	{
        /// <summary>
        /// Builds class-level generic attributes in four stages: index the ones already on class
        /// configurations, create the missing ones for every class whose instances carry attributes
        /// with BASE null, insert them in batches, then set BASE on the old rows through a
        /// temporary mapping table.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateGenericAttributes(AlfaMMDesignHelper aHelper)
        {
            // Both classes are used without a null check, so the method requires the model to
            // define them.
            AlfaClass gaClass = Cntx.ModelSource.FindClassByName("GenericAttribute");
            AlfaClass ccClass = Cntx.ModelSource.FindClassByName("ClassConfiguration");

            // The temporary table name is unique per run. It is dropped before use and again in
            // the finally block, so an aborted run leaves no table behind.
            string tmpTable = "TMP" + AlfaGuid.New();
            // Records whether the temporary table was created; it gates the final BASE update.
            bool gaAdded = false;
            try
            {
                Cntx.ModelSource.DB.DeleteTableIfExists(tmpTable);
                // Holds class+stereotype pairs already warned about, so each missing class setting
                // is reported only once.
                List<string> CSWarning = new List<string>();
                AlfaInstArray instsClasses = new AlfaInstArray();
                AlfaStrArray sqlCmds = new AlfaStrArray();
                // Maps name+type+className+stereotype to a class-level attribute reference. A null
                // stereotype adds nothing to the concatenation, so "Cost", "Number",
                // "Application", null gives the key "CostNumberApplication".
                Hashtable newGAs = new Hashtable();

                //Existing generic attributes based attribtes (NAME, A_TYPE, CLASSNAME, STEREOTYPE)
                string gaBaseSQL = $"SELECT G.REFSTR, G.NAME, G.A_TYPE, CC.CLASSNAME, CC.STEREOTYPE FROM {gaClass.DBTableName} G, {ccClass.DBTableName} CC WHERE G.OWNER = CC.REFSTR ";
                // Joins each attribute to the ClassConfiguration row that owns it (OWNER =
                // REFSTR), seeding the map with attributes that already exist at class level.
                AlfaDataSet dataSet = Cntx.ModelSource.GetDataSetSql(gaBaseSQL);
                for (int i = 0; i < dataSet.Count; i++)
                {
                    AlfaReference gaRef = dataSet.GetReference(i, "REFSTR");
                    string name = dataSet.GetString(i, "NAME");
                    string className = dataSet.GetString(i, "CLASSNAME");
                    string stereotype = dataSet.GetString(i, "STEREOTYPE");
                    string type = dataSet.GetString(i, "A_TYPE");
                    string key = name + type + className + stereotype;
                    newGAs[key] = gaRef;
                }

                //Key: GA ref, Value: Ref for reference GA
                Hashtable revertedGAs = new Hashtable();
                // Maps className+stereotype to a configuration reference. A configuration without
                // a stereotype is keyed by the class name alone.
                Hashtable classCCs = new Hashtable();

                gaBaseSQL = "SELECT REFSTR, CLASSNAME, STEREOTYPE FROM " + ccClass.DBTableName;
                dataSet = Cntx.ModelSource.GetDataSetSql(gaBaseSQL);
                for (int i = 0; i < dataSet.Count; i++)
                {
                    AlfaReference ccRef = dataSet.GetReference(i, "REFSTR");
                    string className = dataSet.GetString(i, "CLASSNAME");
                    string stereotype = dataSet.GetString(i, "STEREOTYPE");
                    string key = className + stereotype;
                    classCCs[key] = ccRef;
                }

                // Extracts the class id that precedes the first '-' of OWNER, using only
                // attributes that have no BASE yet and are not owned by configurations. For
                // example, OWNER "123-456" gives CHARINDEX 4 and SUBSTRING(OWNER,1,3) = "123".
                // GROUP BY returns each class once.
                gaBaseSQL = $"SELECT SUBSTRING(OWNER,1,CHARINDEX('-',OWNER)-1) CLASSID \r\n" +
                            $" FROM {gaClass.DBTableName} WHERE BASE IS NULL \r\n" +
                            $" AND OWNER NOT LIKE '{ccClass.Id}-%' \r\n" +
                            $" GROUP BY SUBSTRING(OWNER,1,CHARINDEX('-',OWNER)-1)";
                dataSet = Cntx.ModelSource.GetDataSetSql(gaBaseSQL);
                for (int i = 0; i < dataSet.Count; i++)
                {
                    string classId = dataSet.GetString(i, "CLASSID");
                    // int.Parse throws on a non-numeric prefix, which aborts the whole migration
                    // (the finally block still drops the table). Ids that no model class matches
                    // are skipped.
                    AlfaClass classDef = Cntx.ModelSource.FindClassById(int.Parse(classId));
                    if (classDef == null)
                    {
                        continue;
                    }

                    // A class without a Stereotype property selects a typed NULL, so the result
                    // set keeps the same shape and the keys carry no stereotype.
                    string stereotypeColumn = "CAST(C.STEREOTYPE AS varchar(255)) AS STEREOTYPE";
                    if (!classDef.GlobalProperties.Contains("Stereotype"))
                    {
                        stereotypeColumn = "CAST(NULL AS varchar(255)) AS STEREOTYPE";
                    }

                    //Those class instances not having a stereotype or those having stereotype as the class name can have the class setting without stereotype
                    string searchSterStr1 = " ( ( C.STEREOTYPE IS NOT NULL AND C.STEREOTYPE = STEREOTYPE) OR (C.STEREOTYPE IS NULL AND STEREOTYPE IS NULL )) ";
                    if (!classDef.GlobalProperties.Contains("Stereotype"))
                    {
                        searchSterStr1 = " STEREOTYPE IS NULL ";
                    }
                    // Together with the subquery's CLASSNAME filter, this matches only when the
                    // instance's stereotype equals the class name, and it then picks the
                    // configuration that has no stereotype.
                    string searchSterStr2 = " STEREOTYPE IS NULL AND CLASSNAME = C.STEREOTYPE ";
                    // In these subquery conditions, an unqualified STEREOTYPE is the
                    // configuration's column and C.STEREOTYPE is the instance's. Without a
                    // Stereotype property, both conditions fall back to the configuration that has
                    // no stereotype.
                    if (!classDef.GlobalProperties.Contains("Stereotype"))
                    {
                        searchSterStr2 = " STEREOTYPE IS NULL ";
                    }

                    //Name translations
                    string translationColumns = "";
                    // Adds one column per data culture, named TechName_culture. A TechName "NAME"
                    // and culture 1033 gives ", G.NAME_1033". The same names are read back when
                    // the new instance's Name value is built.
                    if (gaClass.EnableInstanceTranslation)
                    {
                        // Assumes the GenericAttribute class has a Name property; a null result
                        // would throw on the next line.
                        AlfaProperty nameProp = gaClass.GlobalProperties.Find("Name");
                        if (nameProp.Translatable)
                        {
                            AlfaIntArray cultures = Cntx.ModelSource.MultiCultureManager.DataCultures;
                            for (int c = 0; c < cultures.Count; c++)
                            {
                                int culture = cultures[c];
                                translationColumns += $", G.{nameProp.TechName}_{culture}";
                            }
                        }
                    }

                    // Class names have quotes doubled for the SQL literal. Each scalar subquery
                    // must match at most one configuration row, or the database rejects the
                    // statement.
                    string selectSQL = $"SELECT G.REFSTR, G.NAME {translationColumns}, G.A_TYPE, G.A_GROUP, CAST('{classDef.Name.Replace("'", "''")}' AS varchar(255)) CLASSNAME, {stereotypeColumn} \r\n";
                    selectSQL += $" , (SELECT REFSTR FROM {ccClass.DBTableName} WHERE CLASSNAME = '{classDef.Name.Replace("'", "''")}' AND {searchSterStr1} ) CC_REF \r\n";
                    selectSQL += $" , (SELECT REFSTR FROM {ccClass.DBTableName} WHERE CLASSNAME = '{classDef.Name.Replace("'", "''")}' AND {searchSterStr2} ) MAIN_CC_REF \r\n";
                    selectSQL += " FROM GENERICATTRIBUTE G, " + classDef.DBTableName + " C \r\n" +
                                " WHERE G.OWNER = C.REFSTR AND G.BASE IS NULL \r\n ";
                    // SELECT INTO with WHERE 1 = 0 creates an empty table shaped like REFSTR. This
                    // happens only for the first class processed, and the table is indexed on both
                    // lookup columns used by the final UPDATE.
                    if (!gaAdded)
                    {
                        Cntx.ModelSource.DB.ExecuteSql("SELECT REFSTR, REFSTR AS GA_BASE INTO " + tmpTable + " FROM GENERICATTRIBUTE WHERE 1 = 0");
                        Cntx.ModelSource.DB.ExecuteSql($"CREATE INDEX {tmpTable}I1 ON {tmpTable}(REFSTR)");
                        Cntx.ModelSource.DB.ExecuteSql($"CREATE INDEX {tmpTable}I2 ON {tmpTable}(GA_BASE)");
                    }
                    // The flag is set even if the class yields no rows, so the final UPDATE runs
                    // once any class passes the lookup.
                    gaAdded = true;
                    AlfaDataSet setClassGA = Cntx.ModelSource.GetDataSetSql(selectSQL);

                    // Creates at most one class-level attribute per key, because every created key
                    // is added to the map before the next row is read.
                    for (int j = 0; j < setClassGA.Count; j++)
                    {
                        string name = setClassGA.GetString(j, "NAME");
                        string className = classDef.Name;
                        string stereotype = setClassGA.GetString(j, "STEREOTYPE");
                        string group = setClassGA.GetString(j, "A_GROUP");
                        string type = setClassGA.GetString(j, "A_TYPE");
 
                        AlfaReference ccRef = setClassGA.GetReference(j, "CC_REF");
                        AlfaReference mainCcRef = setClassGA.GetReference(j, "MAIN_CC_REF");
                        // className comes from the model class, not from the query's CLASSNAME
                        // column, so the key matches the form used in the revert pass below.
                        string key = name + type + className + stereotype;  

                        // Skips keys that already exist at class level or were created earlier in
                        // this run.
                        if (!newGAs.ContainsKey(key))
                        {
                            // Fallback: with no configuration for "Server"+"Server", it uses the
                            // one keyed "Server". If altKey "CostNumberServer" already exists, the
                            // row is skipped so no second copy is made.
                            AlfaReference tmpCCRef = (AlfaReference)classCCs[className + stereotype];
                            if (AlfaReference.IsNullOrEmpty(tmpCCRef) && className == stereotype)
                            {
                                tmpCCRef = (AlfaReference)classCCs[className];
                                string altKey = name + type + className;
                                if (newGAs.ContainsKey(altKey))
                                {
                                    continue;
                                }
                            }

                            // Without a configuration the row is not migrated, and unless its key
                            // already exists it gets no BASE mapping either.
                            if (AlfaReference.IsNullOrEmpty(tmpCCRef))
                            {
                                if (!CSWarning.Contains(className + stereotype))
                                {
                                    CSWarning.Add(className + stereotype); 
                                    string message = string.Format(ITPlanSolution.SolTr.Translate("Class setting for Class '{0}' and Stereotype '{1}' not found. Related generic attributes will not be migrated."), className, stereotype);
                                    // A failing tracer is ignored so the debug log entry below is
                                    // still written.
                                    try
                                    {
                                        aHelper.DesignManager.Tracer.WriteLogWarning(message);
                                    }
                                    catch (Exception) { }
                                    LogHelper.WriteDebug(LogSubjects.General, message);
                                }
                                continue;
                            }
 
                            // Reserves one id per attribute. Instances are only built in memory
                            // here and inserted in batches after all classes are processed.
                            int id = Cntx.ModelSource.ReserveInstanceId(gaClass, 1);
                            AlfaInstance inst = gaClass.CreateInstance(id);
                            AlfaStrValue value = new AlfaStrValue(name);

                            // Copies each non-empty per-culture name onto the Name value as a
                            // translation for that culture.
                            if (gaClass.EnableInstanceTranslation)
                            {
                                AlfaProperty nameProp = gaClass.GlobalProperties.Find("Name");
                                if (nameProp.Translatable)
                                {
                                    AlfaIntArray cultures = Cntx.ModelSource.MultiCultureManager.DataCultures;
                                    for (int c = 0; c < cultures.Count; c++)
                                    {
                                        int culture = cultures[c];
                                        string cultName = setClassGA.GetString(j, $"{nameProp.TechName}_{culture}");
                                        if (!string.IsNullOrEmpty(cultName))
                                        {
                                            value.PutTranslation(cultName, culture);
                                        }
                                    }
                                }
                            }

                            inst.PutValue("Name", value);
                            inst.PutValue("Type", type);
                            // Owning the new attribute by the class configuration is what makes it
                            // class-level rather than instance-level.
                            inst.PutValue("Owner", tmpCCRef);
                            if (!string.IsNullOrEmpty(group))
                            {
                                inst.PutValue("Group", group);
                            }

                            if (AlfaReference.IsNullOrEmpty(ccRef))
                            {
                                ccRef = mainCcRef;
                            }

                            // Registering the new reference lets later rows with the same key skip
                            // creation, and lets the revert pass map old attributes to it.
                            newGAs[key] = inst.Reference;
                            instsClasses.Add(inst);
                        }
                    }

                    //At the end, migrate reverted ga references
                    string revSQL = $"SELECT G.REFSTR, G.NAME, G.A_TYPE, {stereotypeColumn} FROM {gaClass.DBTableName} G, {classDef.DBTableName} C WHERE C.REFSTR = G.OWNER AND G.BASE IS NULL ";
                    // Re-reads this class's instance attributes. Their BASE is still null, because
                    // BASE is written only after every class has been processed.
                    AlfaDataSet revDataSet = Cntx.ModelSource.GetDataSetSql(revSQL);

                    for (int j = 0; j < revDataSet.Count; j++)
                    {
                        AlfaReference gaRef = revDataSet.GetReference(j, "REFSTR");
                        string name = revDataSet.GetString(j, "NAME");
                        string className = classDef.Name;
                        string stereotype = revDataSet.GetString(j, "STEREOTYPE");
                        string type = revDataSet.GetString(j, "A_TYPE");
                        string key = name + type + className + stereotype;

                        // Maps each old attribute to an existing or newly created class-level
                        // attribute with the same key.
                        if (newGAs.ContainsKey(key))
                        {
                            AlfaReference newGAsRef = (AlfaReference)newGAs[key];
                            revertedGAs[gaRef] = newGAsRef;
                        }
                        else if (AlfaReference.IsNullOrEmpty((AlfaReference)classCCs[className + stereotype]) && className == stereotype)
                        {
                            string altKey = name + type + className;
                            if (newGAs.ContainsKey(altKey))
                            {
                                AlfaReference altNewGAsRef = (AlfaReference)newGAs[altKey];
                                revertedGAs[gaRef] = altNewGAsRef;
                            }
                        }
                    }
                }

                // Inserts in batches of 500. For example, 1,234 instances give inserts of 500 and
                // 500 in the loop, and the remaining 234 after it.
                AlfaInstArray toBeSavedInstances = new AlfaInstArray();

                int c1 = 0;
                while (c1 < instsClasses.Count)
                {
                    AlfaInstance dmInst = instsClasses[c1++];
                    toBeSavedInstances.Add(dmInst);

                    if (toBeSavedInstances.Count >= 500)
                    {
                        Cntx.ModelSource.InsertInstancesIntoDatabase(toBeSavedInstances, true);
                        toBeSavedInstances.Clear();
                    }
                }

                if (toBeSavedInstances.Count > 0)
                {
                    Cntx.ModelSource.InsertInstancesIntoDatabase(toBeSavedInstances, true);
                }

                //Process the reverted
                IDictionaryEnumerator rge = revertedGAs.GetEnumerator();
                while (rge.MoveNext())
                {
                    AlfaReference oldGAsRef = (AlfaReference)rge.Key;
                    AlfaReference newGAsRef = (AlfaReference)rge.Value;
 
                    // Only pairs where both references are non-empty are written to the temporary
                    // table.
                    if (!AlfaReference.IsNullOrEmpty(oldGAsRef) && !AlfaReference.IsNullOrEmpty(newGAsRef))
                    {
                        // Reference strings are embedded as quoted SQL literals.
                        sqlCmds.Add((string)$"INSERT INTO {tmpTable} (REFSTR, GA_BASE) VALUES ('{oldGAsRef.ToString()}','{newGAsRef.ToString()}')");
                    }
                }
                
                // Groups the INSERTs into BEGIN…END blocks. c1 is incremented before the modulo
                // test, so a block is sent after the 500th and 1000th statements; 1,234 statements
                // give blocks of 500, 500 and a final 234.
                string allsqlCmds = "";
                c1 = 0;
                while (c1 < sqlCmds.Count)
                {
                    allsqlCmds += sqlCmds[c1++] + "\r\n";

                    if (c1 % 500 == 0)
                    {
                        Cntx.ModelSource.DB.ExecuteSql("BEGIN \r\n" + allsqlCmds + " END \r\n");
                        allsqlCmds = "";
                    }
                }
                if (!string.IsNullOrEmpty(allsqlCmds))
                {
                    Cntx.ModelSource.DB.ExecuteSql("BEGIN \r\n" + allsqlCmds + " END \r\n");
                }

                if (gaAdded)
                {
                    // Sets BASE only on rows that have a mapping (EXISTS), so unmapped rows keep
                    // NULL. The OWNER filter excludes configuration-owned attributes, including
                    // those just inserted.
                    string sqlRevGA = $"UPDATE {gaClass.DBTableName} \r\n" +
                            $" SET BASE = (SELECT TOP 1 T2.GA_BASE \r\n " +
                            $"\tFROM {tmpTable} T2 \r\n" +
                            $"\tWHERE T2.REFSTR = {gaClass.DBTableName}.REFSTR )\r\n" +
                            $" WHERE OWNER NOT LIKE '{ccClass.Id}-%' AND BASE IS NULL \r\n" +
                            $" AND EXISTS (SELECT 1 FROM {tmpTable} T2 WHERE T2.REFSTR = {gaClass.DBTableName}.REFSTR) ";
                    Cntx.ModelSource.DB.ExecuteSql(sqlRevGA);
                }

                // Gives every attribute with no group a default group, whether or not it was
                // migrated above.
                Cntx.ModelSource.DB.ExecuteSql("UPDATE " + gaClass.DBTableName + " SET PROPERTYGROUP = 'Generic Attributes' WHERE PROPERTYGROUP IS NULL");
            }
            finally
            {
                //remove temporal table
                Cntx.ModelSource.DB.DeleteTableIfExists(tmpTable); 
            }
        }

        /// <summary>
        /// Fills null creation and update dates in ten metadata tables. Each UPDATE has its own
        /// try, so a missing table or column is logged and the rest still run.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateAlfaPM_AlfaMMCreateDate(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaStrArray updateTables = new AlfaStrArray();
            updateTables.Add("ALFA_MM_CLASS_INFO");
            updateTables.Add("ALFA_MM_STEREOTYPE_INFO");
            updateTables.Add("ALFA_MM_PROP_INFO");
            updateTables.Add("ALFA_MM_ENUM_INFO");
            updateTables.Add("ALFA_MM_RELATION_INFO");
            updateTables.Add("ALFA_MM_CAPABILITY");
            updateTables.Add("ALFA_MM_INTEGRITY_INFO");
            updateTables.Add("ALFA_MM_CULTURE_INFO");
            updateTables.Add("ALFA_MM_CLASSKEY_INFO");
            updateTables.Add("ALFA_MM_AUDITKEY_INFO");
            for (int c = 0; c < updateTables.Count; c++)
            {
                try
                {
                    // The current-date expression is built for the configured database driver.
                    // Only rows still null are touched, so a second run changes only rows that
                    // remain null.
                    Cntx.ModelSource.DB.ExecuteSql((string)$"UPDATE {updateTables[c]} SET CREATION_DATE = {AlfaSql.GetDbDateTime(Cntx.ModelSource.Alias.DatabaseDriver)} WHERE CREATION_DATE IS NULL");
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.General, "UpdateAlfaPM_AlfaMMCreateDate " + ex.Message, ex);
                }

                try
                {
                    Cntx.ModelSource.DB.ExecuteSql((string)$"UPDATE {updateTables[c]} SET LAST_UPDATE = {AlfaSql.GetDbDateTime(Cntx.ModelSource.Alias.DatabaseDriver)} WHERE LAST_UPDATE IS NULL");
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.General, "UpdateAlfaPM_AlfaMMCreateDate " + ex.Message, ex);
                }
            }

        }

        /// <summary>
        /// Adds a commented-out block of endpoint settings to the MicrosoftTeamsIntegrationConfig
        /// XML object, and saves it only if the result still parses.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateMicrosoftTeamsIntegrationConfig_PLAN30607(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaXmlObject xmlObject = Cntx.ModelSource.ViewManager.XmlObjects.FindByName("MicrosoftTeamsIntegrationConfig");
            if (xmlObject != null)
            {
                // Holds a label for the parse step in progress. It is cleared after each
                // successful parse, so the log names the step that failed.
                string error = "";
                try
                {
                    // This patch must be sure it is only apply once
                    if (!xmlObject.XmlDef.Contains("<EndpointSettings "))
                    {
                        error = "- Validate initial Xml definition"; 
                        // Parsed only to validate the stored XML; an exception skips the change.
                        XDocument x = XDocument.Parse(xmlObject.XmlDef);
                        error = "";
                        string  tmpXmlDef = xmlObject.XmlDef;
                        // Thirteen endpoint names, split on commas.
                        AlfaStrArray xmlEndpoints = new AlfaStrArray("CreateTeam,GetTeam,AddTeamMember,GetTeamMembers,GetChannels" +
                            ",CreateChannel,CreateChannelTab,GetChannel,GetLinkToChannel" +
                            ",GetChannelMembers,AddChannelMember,ReadUsers,ReadUser", ",");
                        // The elements are wrapped in an XML comment, so they have no effect. The
                        // guard above still finds "<EndpointSettings " inside that comment, so a
                        // later run does not insert them again.
                        string xmlEndpointConfig = "\r\n\t\t<!-- MS Teams functionality uses Delegated Permissions by default. Uncomment to override delegated default settings -->\r\n";
                        xmlEndpointConfig += "\t\t<!--\r\n";
                        for (int i=0; i<xmlEndpoints.Count; i++)
                        {
                            // The two user-reading endpoints also get a Scope attribute.
                            if (xmlEndpoints[i] == "ReadUsers" || xmlEndpoints[i] == "ReadUser")
                            {
                                xmlEndpointConfig += "\t\t<EndpointSettings Name=\"" + xmlEndpoints[i] + "\" Scope=\"user.read.all\" PermissionType=\"Application\" /> \r\n";
                            }
                            else
                            {
                                xmlEndpointConfig += "\t\t<EndpointSettings Name=\"" + xmlEndpoints[i] + "\" PermissionType=\"Application\" /> \r\n";
                            }
                        }
                        xmlEndpointConfig += "\t\t-->\r\n\t\t";
                        string endInfoTag = "</MicrosoftTeamsIntegrationInfo>";
                        // The block goes just before the closing info tag. If that tag is absent,
                        // Replace leaves the text unchanged.
                        tmpXmlDef = tmpXmlDef.Replace(endInfoTag, xmlEndpointConfig + endInfoTag);

                        error = "- Validate Xml definition to configure";
                        // The result is validated before it is assigned, so malformed XML is never
                        // stored.
                        x = XDocument.Parse(tmpXmlDef);
                        error = "";
                        xmlObject.XmlDef = tmpXmlDef;
                        // The object is marked changed in the view manager before
                        // SaveIntoDatabase, which persists the manager's objects.
                        Cntx.ModelSource.ViewManager.ChangeObject(xmlObject);
                        Cntx.ModelSource.ViewManager.SaveIntoDatabase();
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.General, "MicrosoftTeamsIntegrationConfig XmlDef could not be parsed " + error + ": " + ex.Message);
                }
            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void InitIsMasterOriginalSysVocEntry(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            try
            {
                // Touches only null flags, so running it again has no further effect. Errors go to
                // the debug log only.
                string updateSQL = "UPDATE ALFA_SYS_VOCABULARY SET IS_MASTER_ORIGINAL = 0 WHERE IS_MASTER_ORIGINAL IS NULL";
                Cntx.ModelSource.DB.ExecuteSql(updateSQL);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message);
            }
        }

        /// <summary>
        /// For custom reports whose view has the editable class presentation control, replaces its
        /// btnConfigure button with a btnStructure navigation button and ensures the control
        /// handles OnExecuteAction.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateEditableClassViewConfigButton(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            bool reportChanged = false;
            for (int i = 0; i < Cntx.ModelSource.ReportManager.Reports.Count; i++)
            {
                AlfaReport report = Cntx.ModelSource.ReportManager.Reports[i];
                if (report.Type == AlfaReport.Types.Custom)
                {
                    AlfaViewDef viewDef = report.ViewDef;
                    if (viewDef == null)
                    {
                        continue;
                    }
                    AlfaControlDef editableControl = viewDef.FindControl("EditableClassPresentationControl");
                    if (editableControl == null)
                    {
                        continue;
                    }
                    string presName = editableControl.Source;
                    if (string.IsNullOrEmpty(presName))
                    {
                        continue;
                    }
                    AlfaPresentationDef editableClassDef = viewDef.PresentationObjects.FindByName(presName);
                    if (editableClassDef == null)
                    {
                        continue;
                    }
                    AlfaButton configButton = editableClassDef.Buttons.FindByName("btnConfigure");
                    if (configButton == null)
                    {
                        continue;
                    }

                    // If btnStructure already exists, the old button is dropped so there are not
                    // two. Otherwise btnConfigure is renamed and reconfigured in place.
                    if (editableClassDef.Buttons.FindByName("btnStructure") != null)
                    {
                        editableClassDef.Buttons.Remove(configButton);
                    }
                    else
                    {
                        configButton.Name = "btnStructure";
                        configButton.Operation = ButtonOperation.Navigate;
                        configButton.Picture = "dlt-icon-layout-details_Teal";
                        configButton.Caption = "Structure";
                        configButton.ApplyTo = "BaseInstance";
                        configButton.View = "";
                    }

                    // Looks up the same control found above by the same name, so it is not null
                    // here.
                    AlfaControlDef editableClassPresentationControl = viewDef.FindControl("EditableClassPresentationControl");
                    if (editableClassPresentationControl != null)
                    {
                        if (editableClassPresentationControl.Methods.Find("OnExecuteAction") == null)
                        {
                            // Adds the method only if it is absent, so repeated runs do not
                            // duplicate it.
                            editableClassPresentationControl.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
                        }
                    }

                    // Any report reaching this point had btnConfigure removed or renamed, so it
                    // really changed.
                    report.Changed = true;
                    reportChanged = true;
                }
            }

            if (reportChanged)
            {
                // All reports are saved once, after the loop, and only if at least one changed.
                Cntx.ModelSource.ReportManager.SaveIntoDatabase(false);
            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateClassOperation(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            //Migrate Data quality rule operation
            AlfaClass ritClass = Cntx.ModelSource.FindClassByName("DataQualityRule");
            if (ritClass == null)
            {
                return;
            }

            // Returns quietly if the class or the operation is missing.
            ClassOperation editOperation = ritClass.Operations.Find(o => o.Name == "EditDataQualityRule");

            if (editOperation == null)
            {
                return;
            }

            // Saves only when the source class differs, so a repeated run writes nothing.
            if (editOperation.SourceClass != "DataQualityRule")
            {
                editOperation.SourceClass = "DataQualityRule";
                ritClass.Changed = true;
                // The manager's change flag is set before SaveIntoDatabase, alongside the class's
                // own Changed flag.
                aHelper.MMManager.ClassChanged = true;
                aHelper.MMManager.SaveIntoDatabase();
            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateIdRefereceDataClasses(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            List<string> classTables = new AlfaStrArray();

            classTables.Add("ALFA_USERPROFILE");

            classTables.Add("BUSINESSQUESTION");
            classTables.Add("BUSINESSQUESTIONGROUP");

            classTables.Add("DATAQUALITYRULE");
            classTables.Add("DATAQUALITYRULEGROUP");

            classTables.Add("CONSISTENCYMONITOR");
            classTables.Add("SYSTEMDATEMONITOR");
            classTables.Add("NOTIFICATIONMONITOR");

            foreach (string tableName in classTables)
            {
                try
                {
                    // Keeps the prefix up to and including the first '-' and appends ALFA_INSTID.
                    // For ID "DQR-17" with ALFA_INSTID 42, CHARINDEX gives 4 and SUBSTRING(ID,0,5)
                    // yields "DQR-" (position 0 does not exist, so four characters remain), giving
                    // "DQR-42". IDs without '-' are left as they are.
                    string sql = $"UPDATE {tableName}\r\n" +
                        $" SET ID = CONCAT(SUBSTRING(ID,0,CHARINDEX('-',ID)+1), ALFA_INSTID)\r\n" +
                        $" WHERE ID LIKE'%-%'";
                    Cntx.ModelSource.DB.ExecuteSql(sql);
                }
                catch (Exception ex)
                {
                    // Each table has its own try, so a failing table is logged at debug level and
                    // the others still run.
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                }
            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateExtensionsSourceVocs(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            string TMP_TABLE = "TMP_MIGRATE_EXTENSIONS_VOCS";
            try
            {
                // The fixed name is dropped first in case an earlier run left it behind.
                Cntx.ModelSource.DB.DeleteTableIfExists(TMP_TABLE); 

                // Captures each Extensions row's current hash together with the hash it would get
                // as an ITPlan row: the SHA1 of 'ITPlan_' + ORIGINAL, as hex without a 0x prefix
                // (CONVERT style 2).
                string insertSQL = "SELECT HASHED_ID, CONVERT(VARCHAR(MAX), HASHBYTES('SHA1', CAST('ITPlan'+'_'+ORIGINAL as varchar(max))) , 2) AS NEW_HASHED_ID ";
                insertSQL = insertSQL + " INTO " + TMP_TABLE + " ";
                insertSQL += " FROM ALFA_VOCABULARIES WHERE SOURCE = 'Extensions' ";
                Cntx.ModelSource.DB.ExecuteSql(insertSQL);

                // Re-tags rows to ITPlan with the recomputed hash, except where some vocabulary
                // row already holds that new hash. Those rows stay tagged Extensions.
                string updateSQL = "UPDATE ALFA_VOCABULARIES SET SOURCE = 'ITPlan' \r\n";
                updateSQL += ", HASHED_ID = CONVERT(VARCHAR(MAX), HASHBYTES('SHA1', CAST('ITPlan'+'_'+ORIGINAL as varchar(max))) , 2) \r\n";
                updateSQL += " WHERE SOURCE = 'Extensions' \r\n";
                updateSQL = updateSQL + " AND NOT EXISTS (SELECT 1 FROM " + TMP_TABLE + " T, ALFA_VOCABULARIES V1 \r\n";
                updateSQL += " WHERE T.HASHED_ID = ALFA_VOCABULARIES.HASHED_ID AND V1.HASHED_ID = T.NEW_HASHED_ID  ) ";
                Cntx.ModelSource.DB.ExecuteSql(updateSQL);

                // Occurrence and system-vocabulary rows still tagged Extensions are deleted after
                // the re-tagging step.
                string deleteSQL = "DELETE FROM ALFA_VOC_OCCURRENCES WHERE SOURCE = 'Extensions' ";
                Cntx.ModelSource.DB.ExecuteSql(deleteSQL);

                deleteSQL = "DELETE FROM ALFA_SYS_VOCABULARY WHERE SOURCE = 'Extensions' ";
                Cntx.ModelSource.DB.ExecuteSql(deleteSQL);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message);
            }
            finally
            {
                // Cleanup errors are caught here so they cannot escape the finally block.
                try
                {
                    Cntx.ModelSource.DB.DeleteTableIfExists(TMP_TABLE);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                }
            }

        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void DeleteExtensionsSourceVocs(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            // All three deletes share one try, so a failure stops the deletes that follow it, and
            // the error is only debug-logged.
            try
            {
                string deleteSQL = "DELETE FROM ALFA_SYS_VOCABULARY WHERE SOURCE = 'Extensions' ";
                Cntx.ModelSource.DB.ExecuteSql(deleteSQL);

                deleteSQL = "DELETE FROM ALFA_VOCABULARIES WHERE SOURCE = 'Extensions' ";
                Cntx.ModelSource.DB.ExecuteSql(deleteSQL);

                deleteSQL = "DELETE FROM ALFA_VOC_OCCURRENCES WHERE SOURCE = 'Extensions' ";
                Cntx.ModelSource.DB.ExecuteSql(deleteSQL);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message);
            }

        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateInstanceIdVocs(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            // Resets the instance counter of each of three vocabulary classes to one more than the
            // highest ALFA_INSTID in its table. A class the model does not define is skipped.
            AlfaClass voc_occClass = Cntx.ModelSource.FindClassByName("ALFA_VOC_OCCURRENCES");
            if (voc_occClass != null)
            {
                string sqlMax = "SELECT MAX(ALFA_INSTID) MAXID FROM " + voc_occClass.DBTableName;
                int nextId = Cntx.ModelSource.GetDataSetSql(sqlMax).GetInt(0,"MAXID");
                // int.MinValue is treated as no value, so an empty table sets the counter to 1. A
                // maximum of 41 sets it to 42.
                if (nextId == int.MinValue)
                {
                    nextId = 0;
                }
                nextId++;
                sqlMax = " UPDATE ALFAINSTID SET INSTCOUNTER = " + nextId + " WHERE CLASSID = '" + voc_occClass.Id + "'";
                Cntx.ModelSource.DB.ExecuteSql(sqlMax);
            }

            AlfaClass sys_vocClass = Cntx.ModelSource.FindClassByName("ALFA_SYS_VOCABULARY");
            if (sys_vocClass != null)
            {
                string sqlMax = "SELECT MAX(ALFA_INSTID) MAXID FROM " + sys_vocClass.DBTableName;
                int nextId = Cntx.ModelSource.GetDataSetSql(sqlMax).GetInt(0, "MAXID");
                if (nextId == int.MinValue)
                {
                    nextId = 0;
                }
                nextId++;
                sqlMax = " UPDATE ALFAINSTID SET INSTCOUNTER = " + nextId + " WHERE CLASSID = '" + sys_vocClass.Id + "'";
                Cntx.ModelSource.DB.ExecuteSql(sqlMax);
            }

            AlfaClass vocClass = Cntx.ModelSource.FindClassByName("ALFA_VOCABULARIES");
            if (vocClass != null)
            {
                string sqlMax = "SELECT MAX(ALFA_INSTID) MAXID FROM " + vocClass.DBTableName;
                int nextId = Cntx.ModelSource.GetDataSetSql(sqlMax).GetInt(0, "MAXID");
                if (nextId == int.MinValue)
                {
                    nextId = 0;
                }
                nextId++;
                sqlMax = " UPDATE ALFAINSTID SET INSTCOUNTER = " + nextId + " WHERE CLASSID = '" + vocClass.Id + "'";
                Cntx.ModelSource.DB.ExecuteSql(sqlMax);
            }
        }

    }
}
