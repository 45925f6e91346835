/*
 * Runs migration cleanup steps as design scripts on the model: it prunes and deduplicates
 * vocabulary rows, turns ObjectComments columns into references, copies enumeration hints,
 * rewrites a sample source-control configuration, drops redundant class and audit keys, and
 * gathers the results of a per-view presentation check. Each public step carries the same
 * AlfaMethod attribute and takes the design helper; some read the model source from Cntx, others
 * from the helper. Most steps return quietly when a class or stored object they need is missing.
 * Several steps mix raw SQL on the database with metamodel edits that are saved afterwards through
 * the helper or the manager.
 */
using System;
using AlfaCore;
using System.Collections.Generic;
using System.Globalization;
using QuanoLix;
using System.IO;
using System.Text.RegularExpressions;
using AlfaCore.ClassModelDefs;
using ZendeLin;
using MibeNor;
using System.Text;
using System.Reflection;
using ITPlanSolution;

namespace ITPlanMigration
{
    public partial class ClassModel_Updater : AlfaExecutable
    {
        /// <summary>
        /// Leaves one row for each HASHED_ID and CULTURE pair in ALFA_VOCABULARIES, keeping the one
        /// with the highest ALFA_INSTID. It builds three scratch tables in order (duplicated pairs,
        /// then the kept ID per pair, then the IDs to delete), so each later query depends on the
        /// one before it.
        /// </summary>
        private void RemoveDuplications(AlfaModelSource ms)
        {
            // Each scratch table name is "TMP" plus a new AlfaGuid, so runs that overlap do not
            // share tables.
            string tmpHashedIDsWithDuplications = "TMP" + AlfaGuid.New();
            string tmpHashedIDsWithDuplicationsAndMinID = "TMP" + AlfaGuid.New();
            string tmpHashedIDsToBeDeleted = "TMP" + AlfaGuid.New();
            try
            {
                // Drops any leftover tables before they are created with SELECT INTO, which needs
                // the target table to be absent.
                ms.DB.DeleteTableIfExists(tmpHashedIDsWithDuplications);
                ms.DB.DeleteTableIfExists(tmpHashedIDsWithDuplicationsAndMinID);
                ms.DB.DeleteTableIfExists(tmpHashedIDsToBeDeleted);

                //1. Find duplications
                string sql = "SELECT HASHED_ID, CULTURE\r\n" +
                                "FROM ALFA_VOCABULARIES\r\n" +
                                "GROUP BY HASHED_ID, CULTURE\r\n" +
                                "HAVING COUNT(1) > 1";
                AlfaDataSet ds = ms.GetDataSetSql(sql);
                // With no duplicates there is nothing to do; the finally block still drops the
                // scratch tables.
                if (ds.Count == 0) return;

                //Materialize duplications
                sql = "SELECT HASHED_ID, CULTURE INTO " + tmpHashedIDsWithDuplications + "\r\n" +
                                    "FROM ALFA_VOCABULARIES\r\n" +
                                    "GROUP BY HASHED_ID, CULTURE\r\n" +
                                    "HAVING COUNT(1) > 1";
                ms.DB.ExecuteSql(sql);
                // The index on HASHED_ID and CULTURE supports the join in the next step.
                string nextSql = $"CREATE INDEX {tmpHashedIDsWithDuplications}I1 ON {tmpHashedIDsWithDuplications}(HASHED_ID, CULTURE)";
                ms.DB.ExecuteSql(nextSql);

                //2. Find ID for each duplicated HashedID Language - just for identity function
                sql = $"SELECT V.CULTURE, V.HASHED_ID, MAX(V.ALFA_INSTID) ALFA_INSTID INTO {tmpHashedIDsWithDuplicationsAndMinID}\r\n" +
                        $"FROM {tmpHashedIDsWithDuplications} T, ALFA_VOCABULARIES V\r\n" +
                        $"WHERE T.HASHED_ID = V.HASHED_ID\r\n" +
                        $"AND T.CULTURE = V.CULTURE\r\n" +
                        $"GROUP BY V.CULTURE, V.HASHED_ID";
                ms.DB.ExecuteSql(sql);
                nextSql = $"CREATE INDEX {tmpHashedIDsWithDuplicationsAndMinID}I1 ON {tmpHashedIDsWithDuplicationsAndMinID}(HASHED_ID, CULTURE)";
                ms.DB.ExecuteSql(nextSql);
                nextSql = $"CREATE INDEX {tmpHashedIDsWithDuplicationsAndMinID}I2 ON {tmpHashedIDsWithDuplicationsAndMinID}(ALFA_INSTID)";
                ms.DB.ExecuteSql(nextSql);

                //3. Prepare list of ALFA_INSTIDs to be deleted that not reference cardinality 1:1
                sql = $"SELECT ALFA_INSTID INTO {tmpHashedIDsToBeDeleted}\r\n" +
                        $"FROM ALFA_VOCABULARIES\r\n" +
                        $"WHERE EXISTS (SELECT 1 FROM {tmpHashedIDsWithDuplicationsAndMinID} T WHERE ALFA_VOCABULARIES.CULTURE = T.CULTURE AND ALFA_VOCABULARIES.HASHED_ID = T.HASHED_ID)\r\n" +
                        $"AND NOT EXISTS (SELECT 1 FROM {tmpHashedIDsWithDuplicationsAndMinID} T WHERE ALFA_VOCABULARIES.CULTURE = T.CULTURE AND ALFA_VOCABULARIES.HASHED_ID = T.HASHED_ID AND T.ALFA_INSTID = ALFA_VOCABULARIES.ALFA_INSTID)";
                ms.DB.ExecuteSql(sql);

                nextSql = $"CREATE INDEX {tmpHashedIDsToBeDeleted}I1 ON {tmpHashedIDsToBeDeleted}(ALFA_INSTID)";
                ms.DB.ExecuteSql(nextSql);

                //4. Chunk delete from ALFA_VOCABULARIES statement, as there can be > 200000 HashedID LANGUAGE pairs to be deleted
                sql = "SELECT MIN(ALFA_INSTID) MINID, MAX(ALFA_INSTID) MAXID, COUNT(1) A_TOTAL FROM " + tmpHashedIDsToBeDeleted;
                ds = ms.GetDataSetSql(sql);
                if (ds.GetInt(0, "A_TOTAL") > 0)
                {
                    // The windows cover fixed ID ranges, not fixed row counts. Example: MINID 100
                    // and MAXID 120000 give windows 100–50099, 50100–100099 and 100100–150099,
                    // which is three DELETE statements; a window can hold fewer rows, or none.
                    int CHUNK_SIZE = 50000;
                    int maxID = ds.GetInt(0, "MAXID");
                    int idCount = ds.GetInt(0, "MINID");
                    int idMax = idCount + CHUNK_SIZE - 1;
                    // The last window may run past maxID; that is harmless because only IDs in the
                    // delete list match.
                    while (idCount <= maxID)
                    {
                        // Only listed IDs inside the current BETWEEN window are removed, so each
                        // statement touches at most CHUNK_SIZE IDs.
                        nextSql = $"DELETE FROM ALFA_VOCABULARIES\r\n " +
                                $" WHERE ALFA_INSTID in \r\n   " +
                                $" (select t.ALFA_INSTID \r\n    FROM {tmpHashedIDsToBeDeleted} t inner \r\n    join ALFA_VOCABULARIES d on d.ALFA_INSTID = t.ALFA_INSTID AND t.ALFA_INSTID BETWEEN {idCount} AND {idMax})";
                        ms.DB.ExecuteSql(nextSql);
                        idCount += CHUNK_SIZE;
                        idMax = idCount + CHUNK_SIZE - 1;
                    }
                }

            }
            catch (Exception e)
            {
                // Any failure is written to the debug log and not rethrown, so the calling script
                // goes on as if the cleanup had run.
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
            }
            finally
            {
                // The scratch tables are dropped on every path, including the early return and the
                // error path.
                ms.DB.DeleteTableIfExists(tmpHashedIDsWithDuplications);
                ms.DB.DeleteTableIfExists(tmpHashedIDsWithDuplicationsAndMinID);
                ms.DB.DeleteTableIfExists(tmpHashedIDsToBeDeleted);
            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RemoveUnusedVocabularies(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = Cntx.ModelSource;

            AlfaClass cls = ms.FindClassByName("ALFA_SYS_VOCABULARY");
            if (cls == null)
            {
                return;
            }
            AlfaClass cls2 = ms.FindClassByName("ALFA_VOCABULARIES");
            if (cls2 == null)
            {
                return;
            }
            // The DELETE uses the table names that the model gives for the two classes, with a
            // correlated NOT EXISTS on HASHED_ID.
            string sql = $"DELETE FROM {cls2.DBTableName} WHERE NOT EXISTS (SELECT 1 FROM {cls.DBTableName} S WHERE S.HASHED_ID = {cls2.DBTableName}.HASHED_ID)";
            ms.DB.ExecuteSql(sql);
            // Deduplication runs after the orphan delete, so it works on the smaller table.
            RemoveDuplications(ms);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RemoveVocabulariesWrongHash(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = Cntx.ModelSource;

            var cls = ms.FindClassByName("ALFA_SYS_VOCABULARY");
            if (cls == null)
            {
                return;
            }
            var cls2 = ms.FindClassByName("ALFA_VOCABULARIES");
            if (cls2 == null)
            {
                return;
            }


            //---------------------- 274255 HOPEFSULLY THIS WILL NOT BE NEEDED ANYMORE ------------------
            string sql = "SELECT REFSTR, ORIGINAL FROM " + cls2.DBTableName + " WHERE SOURCE = 'Extensions' AND HASHED_ID IN ('7513727B4D58B7AF04985BCC5D91E50BC569EEDD','5B306CC4E10367D695617561378BD49E7B823FF8')";
            AlfaDataSet ds = ms.GetDataSetSql(sql);
            AlfaRefArray refs = new AlfaRefArray();
            // If the query returns null, i < ds?.Count is false and the loop is skipped.
            for (int i = 0; i < ds?.Count; i++)
            {
                string orig = ds.GetString(i, "ORIGINAL");
                // The match is ordinal and case-sensitive, so "Update" is not selected.
                if (orig == "update" || orig == "complete")
                {
                    refs.Add(ds.GetReference(i, "REFSTR"));
                }
            }
            // Deleting by REFSTR removes only the rows that passed the ORIGINAL filter; with none,
            // no SQL is sent.
            if (refs.Count > 0)
            {
                sql = "DELETE FROM " + cls2.DBTableName + " WHERE REFSTR IN " + refs.ToString_AQL();

                ms.DB.ExecuteSql(sql);
            }
            //---------------------------------------------------------------------------------------------
        }


        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void ClearVocabulariesClasses(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = Cntx.ModelSource;

            AlfaClass cls = ms.FindClassByName("ALFA_SYS_VOCABULARY");
            if (cls == null)
            {
                return;
            }
            AlfaClass cls2 = ms.FindClassByName("ALFA_VOCABULARIES");
            if (cls2 == null)
            {
                return;
            }
            string sql = " TRUNCATE TABLE ALFA_SYS_VOCABULARY";
            ms.DB.ExecuteSql(sql);
            sql = " TRUNCATE TABLE ALFA_VOCABULARIES";
            ms.DB.ExecuteSql(sql);
            // Setting INSTCOUNTER back to 1 in ALFAINSTID for both class IDs makes new instance
            // IDs for these classes start again from the counter after the truncate.
            sql = $"UPDATE ALFAINSTID SET INSTCOUNTER = 1 WHERE CLASSID IN ({cls2.Id},{cls.Id})";
            ms.DB.ExecuteSql(sql);
        }


        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateObjectCommentsClass(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = Cntx.ModelSource;

            AlfaClass cls = Cntx.FindClassByName("ObjectComments");
            if (cls == null)
            {
                return;
            }

            AlfaProperty prp = null;
            AlfaProperty newPrp = null;

            AlfaPropertyArray newProps = new AlfaPropertyArray();

            //Add Object property
            prp = cls.GetProperty("Object");
            // Returns when Object is missing or is already a reference, so a second run makes no
            // changes.
            if (prp == null || prp.Type == AlfaValueType.Reference)
            {
                return;
            }
            // The new property copies every setting of the old one through Set and changes only
            // the type, so it keeps the original name.
            newPrp = new AlfaProperty();
            newPrp.Set(prp);
            newPrp.Type = AlfaValueType.Reference;
            newProps.Add(newPrp);

            // Renaming the old property frees the original name for the new reference property and
            // keeps the old data reachable as OBJECT_OLD.
            prp.Name = prp.Name + "_OLD";
            prp.TechName = prp.TechName + "_OLD";


            //Add SubObject property
            prp = cls.GetProperty("SubObject");
            newPrp = new AlfaProperty();
            newPrp.Set(prp);
            newPrp.Type = AlfaValueType.Reference;
            newProps.Add(newPrp);

            prp.Name = prp.Name + "_OLD";
            prp.TechName = prp.TechName + "_OLD";

            //Add Person property
            prp = cls.GetProperty("Person");
            newPrp = new AlfaProperty();
            newPrp.Set(prp);
            newPrp.Type = AlfaValueType.Reference;
            newProps.Add(newPrp);

            prp.Name = prp.Name + "_OLD";
            prp.TechName = prp.TechName + "_OLD";


            // Saves the renames first, then adds the new properties and saves again; the SQL below
            // needs both the _OLD columns and the new columns to exist. These metamodel saves
            // happen before the transaction, so a later failure does not undo them.
            aHelper.UpdateClass(cls);
            aHelper.SaveMetaModel();
            aHelper.MMManager.AddClassProperties(cls, newProps);
            aHelper.SaveMetaModel();


            // The flag is set only after every statement succeeds; an exception leaves it false,
            // EndTransaction rolls back, and the exception still propagates.
            var transactionSucceded = false;
            ms.Context.StartTransaction();
            try
            {
                // OBJECT and SUBOBJECT are copied as they are, while PERSON is looked up by
                // matching PERSON_OLD to PERSON.USER_NAME and storing that person's REFSTR. A user
                // name with no match leaves PERSON null.
                string sql = "UPDATE OBJECTCOMMENTS SET OBJECT=OBJECT_OLD, SUBOBJECT=SUBOBJECT_OLD";
                ms.DB.ExecuteSql(sql);
                sql = "UPDATE OBJECTCOMMENTS SET OBJECTCOMMENTS.PERSON = (SELECT PERSON.REFSTR FROM PERSON WHERE PERSON.USER_NAME = OBJECTCOMMENTS.PERSON_OLD)";
                ms.DB.ExecuteSql(sql);
                // Rows with no object or subobject are removed before the class scan, so only set
                // references are read.
                sql = "DELETE FROM OBJECTCOMMENTS WHERE OBJECT IS NULL OR SUBOBJECT IS NULL";
                ms.DB.ExecuteSql(sql);
                sql = "SELECT OBJECT,SUBOBJECT FROM OBJECTCOMMENTS";

                // The dictionaries serve as sets of distinct class IDs that appear in each column,
                // so each class is checked only once.
                var objDict = new Dictionary<int, int>();
                var subObjDict = new Dictionary<int, int>();
                var ds = ms.GetDataSetSql(sql);
                for (int i = 0; i < ds.Count; i++)
                {
                    var _obj = ds[i].GetReference(0);
                    var subObj = ds[i].GetReference(1);
                    // A reference whose ClassId is 0 is not added to either set.
                    if (_obj.ClassId != 0)
                    {
                        objDict[_obj.ClassId] = _obj.ClassId;
                    }
                    if (subObj.ClassId != 0)
                    {
                        subObjDict[subObj.ClassId] = subObj.ClassId;
                    }

                }

                DeleteUnknownObjectComments(objDict, "OBJECT");
                DeleteUnknownObjectComments(subObjDict, "SUBOBJECT");

                transactionSucceded = true;
            }
            finally
            {
                ms.Context.EndTransaction(transactionSucceded);
            }
        }

        /// <summary>
        /// Deletes comments whose reference in the given column points to a class or row that no
        /// longer exists. It relies on references being stored as text that starts with the class
        /// ID and a dash.
        /// </summary>
        private void DeleteUnknownObjectComments(Dictionary<int, int> idDict, string anObjColumn)
        {
            string sql;
            foreach (var a in idDict.Keys)
            {
                var cls = Cntx.FindClassById(a);
                // When the class is unknown or has no table, every comment referencing that class
                // ID is deleted. Example: ID 42 produces WHERE OBJECT LIKE '42-%'.
                if (cls == null || !cls.HasTable)
                {
                    sql = "DELETE FROM OBJECTCOMMENTS WHERE {0} LIKE '{1}-%'";
                    sql = string.Format(sql, anObjColumn, a.ToString(CultureInfo.InvariantCulture));
                    Cntx.ModelSource.DB.ExecuteSql(sql);
                }
                else
                {
                    // For a class with a table, a LEFT JOIN finds comments whose reference matches
                    // no REFSTR in that table, and only those rows are deleted.
                    sql = @"
DELETE FROM OBJECTCOMMENTS 
WHERE REFSTR IN (
SELECT OC.REFSTR FROM OBJECTCOMMENTS OC
LEFT JOIN {0} ON OC.{1} = {0}.REFSTR
WHERE {0}.REFSTR IS NULL AND OC.{1} LIKE '{2}-%'
)
";
                    // The invariant culture keeps the class ID digits free of culture-specific
                    // formatting inside the LIKE pattern.
                    sql = string.Format(sql, cls.DBTableName, anObjColumn, a.ToString(CultureInfo.InvariantCulture));
                    Cntx.ModelSource.DB.ExecuteSql(sql);
                }
            }
        }


        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void PushProtectedEnumerationHints(AlfaMMDesignHelper aHelper)
        {
            // Returns when the helper has no resource metamodel to copy from.
            if (aHelper != null && aHelper.ResourceMetaModel == null) return;
            foreach (AlfaEnum e in aHelper.MS.EnumManager.Enums)
            {

                if (AlfaDesignLightInfoUtiliies.IsProtected(e))
                {
                    AlfaEnum existingEnum = aHelper.ResourceMetaModel.ModelSource.EnumManager.FindEnum(e.Name);
                    // An enumeration that does not exist in the resource model is skipped.
                    if (existingEnum == null) continue;
                    if (string.IsNullOrWhiteSpace(e.Hint) && !string.IsNullOrWhiteSpace(existingEnum.Hint))
                    {
                        e.Hint = existingEnum.Hint;
                        e.Changed = true;
                        aHelper.MMManager.EnumChanged = true;
                    }

                    foreach (AlfaEnumItem item in e.Items)
                    {
                        // Items are matched by native value, not by name or position.
                        AlfaEnumItem existingItem = existingEnum.Items.FindByNative(item.NativeValue);
                        if (existingItem == null) continue;
                        if (string.IsNullOrWhiteSpace(item.Hint) && !string.IsNullOrWhiteSpace(existingItem.Hint))
                        {
                            item.Hint = existingItem.Hint;
                            // Marking both the enumeration and the manager as changed makes the
                            // save below pick up a change to a single item.
                            e.Changed = true;
                            aHelper.MMManager.EnumChanged = true;
                        }
                    }

                }

            }

            // The metamodel is saved only when some hint was copied.
            if (aHelper.MMManager.EnumChanged)
            {
                aHelper.SaveMetaModel();
            }
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CheckSourceControlIntegrationConfiguration(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = aHelper.MS;
            AlfaClassModelDesignManager cm = aHelper.MMManager;

            string newXmlDef;
            string newXmlTemplate;
            //XmlDoc means the file should be saved with the encoding="utf-8"
            string xmlDoc = "<?xml version=\"1.0\" encoding=\"utf-8\" ?> \r\n";



            newXmlDef = "<SourceControlIntegration Active =\"true\" SCConfig =\"GitAccess\">\r\n";
            newXmlDef += "  <Configurations>\r\n";
            newXmlDef += "    <SCConfig\r\n";
            newXmlDef += "      Name=\"GitAccess\"\r\n";
            newXmlDef += "      SourceControlType=\"Git\"\r\n";
            newXmlDef += "      Collection=\"https://git.example/BriritorGit\" \r\n";
            newXmlDef += "      Project=\"Briritor_MM\"\r\n";
            newXmlDef += "      Repository=\"Briritor_MM\"\r\n";
            newXmlDef += "      RepositoryPath=\"/test/\"/>\r\n";
            newXmlDef += "  </Configurations>\r\n";
            newXmlDef += "</SourceControlIntegration>";

            // tmp is the sample definition with the XML declaration in front, in the form the
            // stored template is compared against.
            var tmp = xmlDoc + newXmlDef;
            var xmlObj = ms.ViewManager.GetXmlObjectDef("SourceControlIntegration");
            if (xmlObj != null)
            {

                //First, we should check if the current config is the default one
                string storredConfig = xmlObj.XmlDef;

                //Prepare the config coming from the solution for comparison, erasing all whitespaces
                newXmlDef = System.Text.RegularExpressions.Regex.Replace(newXmlDef, @"\t|\n|\r", "");
                // Whitespace is removed on both sides so that layout and line endings do not
                // affect the comparison.
                newXmlDef = System.Text.RegularExpressions.Regex.Replace(newXmlDef, @"\s+", "");

                //Prepare the config stored in the model for comparison, erasing all whitespaces
                storredConfig = System.Text.RegularExpressions.Regex.Replace(storredConfig, @"\t|\n|\r", "");
                storredConfig = System.Text.RegularExpressions.Regex.Replace(storredConfig, @"\s+", "");

                //The storred config can be "<?xml version="1.0" encoding="utf-8" ?>"
                //Remove it for comparison
                var xmlEncoding = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                xmlEncoding = System.Text.RegularExpressions.Regex.Replace(xmlEncoding, @"\s+", "");
                // The definition may be stored with or without the declaration; the flag records
                // which, so that the replacement keeps the same form.
                bool hadTheEncoding = storredConfig.StartsWith(xmlEncoding);
                if (hadTheEncoding)
                {
                    storredConfig = storredConfig.Replace(xmlEncoding, "");
                }

                //Compared the storred with the sample config from the solution
                if (storredConfig == newXmlDef)
                {
                    //when user sets a config for the first time they will have to change the active to true
                    //Just set the value of the active to false for clarity 
                    newXmlDef = "";
                    // The declaration is added back only when the stored definition began with it.
                    if (hadTheEncoding)
                    {
                        newXmlDef += xmlDoc;
                    }
                    // The replacement sets Active to false and uses placeholder values for branch,
                    // repository, user and PAT.
                    newXmlDef += "<SourceControlIntegration Active =\"false\" SCConfig =\"GitAccess\" >\r\n";
                    newXmlDef += "  <Configurations>\r\n";
                    newXmlDef += "    <SCConfig\r\n";
                    newXmlDef += "      Name=\"GitAccess\"\r\n";
                    newXmlDef += "      Branch=\"$Branch\" \r\n";
                    newXmlDef += "      Repository=\"$Repository\"\r\n";
                    newXmlDef += "      UserName=\"$GitUser\"\r\n";
                    newXmlDef += "      UserPat=\"$GitPat\"\r\n";
                    newXmlDef += "\t   />\r\n";
                    newXmlDef += "  </Configurations>\r\n";
                    newXmlDef += "</SourceControlIntegration>";

                    xmlObj.XmlDef = newXmlDef;
                    xmlObj.Changed = true;
                }

                //Here you should check if the xmlTemplate property
                string storredConfigTemplate = xmlObj.XmlTemplate;

                //here you already have xmlDoc stored, no need to check for removal
                //erasing all whitespaces
                tmp = System.Text.RegularExpressions.Regex.Replace(tmp, @"\t|\n|\r", "");
                tmp = System.Text.RegularExpressions.Regex.Replace(tmp, @"\s+", "");
                // The template check is independent of the definition check, so either one, both
                // or neither can be replaced.
                if (System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(storredConfigTemplate, @"\t|\n|\r", ""), @"\s+", "") == tmp)
                {
                    //Revert template to the correct format
                    newXmlTemplate = "<?xml version=\"1.0\" encoding=\"utf-8\" ?> \r\n";
                    newXmlTemplate += "<SourceControlIntegration Active =\"false\" SCConfig =\"GitAccess\">\r\n";
                    newXmlTemplate += "  <Configurations>\r\n";
                    newXmlTemplate += "    <SCConfig\r\n";
                    newXmlTemplate += "      Name=\"GitAccess\"\r\n";
                    newXmlTemplate += "      Branch=\"$Branch\" \r\n";
                    newXmlTemplate += "      Repository=\"$Repository\"\r\n";
                    newXmlTemplate += "      UserName=\"$GitUser\"\r\n";
                    newXmlTemplate += "      UserPat=\"$GitPat\"\r\n";
                    newXmlTemplate += "\t   />\r\n";
                    newXmlTemplate += "  </Configurations>\r\n";
                    newXmlTemplate += "</SourceControlIntegration>";

                    xmlObj.XmlTemplate = newXmlTemplate;
                    xmlObj.Changed = true;
                }
            }

            // Saves to the database only when one of the two checks changed the object.
            if (xmlObj != null && xmlObj.Changed)
            {
                ms.ViewManager.SaveIntoDatabase(xmlObj);
            }

        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RemoveRedundantClassKeys(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = aHelper.MS;
            AlfaClassModelDesignManager cm = aHelper.MMManager;
            StringBuilder report = new StringBuilder();

            for (int i = 0; i < ms.Classes.Count; i++)
            {
                var cls = ms.Classes[i];
                if (!cls.HasTable)
                {
                    continue;
                }

                List<AlfaClassKey> delKeys = new List<AlfaClassKey>();
                List<AlfaClassKey> leftKeys = new List<AlfaClassKey>();
                List<AlfaClassKey> Akeys = new List<AlfaClassKey>();
                List<AlfaClassKey> Nkeys = new List<AlfaClassKey>();
                List<AlfaClassKey> Skeys = new List<AlfaClassKey>();
                List<AlfaClassKey> keys = new List<AlfaClassKey>();
                for (int j = 0; j < cls.Keys.Count; j++)
                {
                    var key = cls.Keys[j];
                    // Keys are grouped as private, public and other, and the groups are joined in
                    // that order, so a private key is kept over an equal public one.
                    if (key.Accessibility == AlfaAccessibility.Private)
                    {
                        Akeys.Add(key);
                    }
                    else if (key.Accessibility == AlfaAccessibility.Public)
                    {
                        Nkeys.Add(key);
                    }
                    else
                    {
                        Skeys.Add(key);
                    }
                }
                keys.AddRange(Akeys);
                keys.AddRange(Nkeys);
                keys.AddRange(Skeys);
                // The first key of each equal group goes to leftKeys; each later key equal to a
                // kept one goes to delKeys. Example: private K1 and public K2 with the same
                // settings keep K1 and delete K2.
                for (int j = 0; j < keys.Count; j++)
                {
                    var key = keys[j];
                    bool eq = false;
                    for (int k = 0; k < leftKeys.Count; k++)
                    {
                        var lKey = leftKeys[k];
                        if (ClassKeysAreEqual(key, lKey))
                        {
                            delKeys.Add(key);
                            eq = true;
                            break;
                        }
                    }
                    if (!eq)
                    {
                        leftKeys.Add(key);
                    }
                }

                if (delKeys.Count > 0)
                {
                    report.AppendLine(string.Format(SolTr.Translate("{0} keys removed for class {1}"), delKeys.Count, cls.Name));
                }

                // Deletions run after the scan so that cls.Keys is not changed while it is being
                // read.
                for (int j = 0; j < delKeys.Count; j++)
                {
                    cm.DeleteClassKey(cls, delKeys[j]);
                    cm.Changed = true;
                }


                if (cls.Audit)
                {
                    List<AlfaAuditKey> delAuditKeys = new List<AlfaAuditKey>();
                    List<AlfaAuditKey> leftAuditKeys = new List<AlfaAuditKey>();
                    List<AlfaAuditKey> AkeysA = new List<AlfaAuditKey>();
                    List<AlfaAuditKey> NkeysA = new List<AlfaAuditKey>();
                    List<AlfaAuditKey> SkeysA = new List<AlfaAuditKey>();
                    List<AlfaAuditKey> keysA = new List<AlfaAuditKey>();
                    for (int j = 0; j < cls.AuditKeys.Count; j++)
                    {
                        var key = cls.AuditKeys[j];
                        if (key.Accessibility == AlfaAccessibility.Private)
                        {
                            AkeysA.Add(key);
                        }
                        else if (key.Accessibility == AlfaAccessibility.Public)
                        {
                            NkeysA.Add(key);
                        }
                        else
                        {
                            SkeysA.Add(key);
                        }
                    }

                    // System audit indexes go into the list first, so any user audit key equal to
                    // one of them is marked for deletion.
                    AlfaAuditKeyArray systemAuditIndexes = DBAuditManager.GetSystemIndexes(cls);
                    if (systemAuditIndexes != null)
                    {
                        for (int j = 0; j < systemAuditIndexes.Count; j++)
                        {
                            var key = systemAuditIndexes[j];
                            keysA.Add(key);
                        }
                    }

                    keysA.AddRange(AkeysA);
                    keysA.AddRange(NkeysA);
                    keysA.AddRange(SkeysA);

                    for (int j = 0; j < keysA.Count; j++)
                    {
                        var key = keysA[j];
                        bool eq = false;
                        for (int k = 0; k < leftAuditKeys.Count; k++)
                        {
                            var lKey = leftAuditKeys[k];
                            // The audit comparison ignores Unique, so audit keys that differ only
                            // in uniqueness count as duplicates.
                            if (AuditKeysAreEqual(key, lKey))
                            {
                                delAuditKeys.Add(key);
                                eq = true;
                                break;
                            }
                        }
                        if (!eq)
                        {
                            leftAuditKeys.Add(key);
                        }
                    }

                    if (delAuditKeys.Count > 0)
                    {
                        report.AppendLine(string.Format(SolTr.Translate("{0} audit keys removed from class {1}"), delAuditKeys.Count, cls.Name));
                    }

                    for (int j = 0; j < delAuditKeys.Count; j++)
                    {
                        cm.DeleteAuditKey(cls, delAuditKeys[j]);
                        cm.Changed = true;
                    }
                }
            }

            // Saves once for all classes, and only if some key was deleted.
            if (cm.Changed)
            {
                cm.SaveIntoDatabase();
                // A failure while writing the report is ignored, so the changes already saved
                // stand.
                try
                {
                    aHelper.DesignManager.Tracer.WriteLogInfo(report.ToString());
                }
                catch (Exception)
                {
                }
            }
        }

        private bool ClassKeysAreEqual(AlfaClassKey key1, AlfaClassKey key2)
        {
            return key1.Descending == key2.Descending &&
                            key1.IsCaseIns == key2.IsCaseIns &&
                            key1.Unique == key2.Unique &&
                            key1.Visibility == key2.Visibility &&
                            key1.IsActivated == key2.IsActivated &&
                            key1.AllowNulls == key2.AllowNulls &&
                            AlfaClassKey.KeysPropertiesAreEqual(key1, key2);
        }

        private bool AuditKeysAreEqual(AlfaClassKey key1, AlfaClassKey key2)
        {
            return key1.Descending == key2.Descending &&
                            key1.IsCaseIns == key2.IsCaseIns &&
                            key1.Visibility == key2.Visibility &&
                            key1.IsActivated == key2.IsActivated &&
                            key1.AllowNulls == key2.AllowNulls &&
                            AlfaClassKey.KeysPropertiesAreEqual(key1, key2);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CheckWronglyRenamedEmbeddedObjects(AlfaMMDesignHelper aHelper)
        {
            AlfaDataSet resultDataSet = new AlfaDataSet();
            resultDataSet.AddColumn("Error", AlfaValueType.String, false);
            resultDataSet.AddColumn("ObjectType", AlfaValueType.String, false);
            resultDataSet.AddColumn("ObjectName", AlfaValueType.String, false);
            resultDataSet.AddColumn("Path", AlfaValueType.String, false);
            resultDataSet.AddColumn("Comment", AlfaValueType.String, false);
            // The columns must be added before CreateDefaultInfo, and before the per-view checks
            // add rows under these names.
            resultDataSet.CreateDefaultInfo();
            resultDataSet.Name = "WrongPresentationObjects";
            resultDataSet.Caption = "Wrong Presentation Objects";

            foreach (var view in Cntx.ModelSource.ViewManager.Views)
            {
                CheckWronglyRenamedEmbeddedObjects(aHelper, view, resultDataSet);
            }
            foreach (var rep in Cntx.ModelSource.ReportManager.Reports)
            {
                if (rep.ViewDef != null)
                {
                    CheckWronglyRenamedEmbeddedObjects(aHelper, rep.ViewDef, resultDataSet);
                }
            }

            if (resultDataSet.Count > 0)
            {
                aHelper.DesignManager.Tracer.UpdateErrors.Add(resultDataSet);
            }
        }

    }
}
