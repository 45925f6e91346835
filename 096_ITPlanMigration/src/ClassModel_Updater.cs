/*
 * Design-script handlers that migrate a model's metadata and stored data. Each public method is a
 * separate handler that takes a design helper, and none calls another. Most follow one pattern:
 * walk the classes, properties, enums, views or XML objects of the model source, change settings
 * in memory, mark the owning manager as changed, then save through it. The rest run SQL directly
 * against instance or configuration tables. Many checks skip items already in the target state, so
 * a second run changes little or nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using ZendeLin;
using AlfaCore.DataWorkbench.DataWorkbenchCard;
using QuanoLix.Widgets;
using System.Collections.Concurrent;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public partial class ClassModel_Updater : AlfaExecutable
    {
        /// <summary>
        /// Points every property named like the object-state attribute, in any class, at the
        /// object-state enum. UpdateClass is called once per matching property, and the final save
        /// writes all changed classes in one go.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetReferenceToEnumForPropertyObjectState(AlfaMMDesignHelper aHelper)
        {
            string propName = ObjectStateManager.ObjectStateAttr;
            string enumName = ObjectStateManager.ObjectStateEnum;
            foreach (AlfaClass classDef in Cntx.ModelSource.Classes)
            {
                foreach (AlfaProperty prop in classDef.Properties)
                {
                    if (prop.Name == propName)
                    {
                        prop.EnumInfo = enumName;
                        aHelper.MMManager.UpdateClass(classDef);
                    }
                }
            }
            // The changed flag is set even when no property matched, so the save runs on every
            // call.
            aHelper.MMManager.ClassChanged = true;
            aHelper.MMManager.SaveIntoDatabase();
        }
        /// <summary>
        /// Copies the name, colour and hint of each object-state phase from an XML object into the
        /// object-state enum, then deletes that XML object.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateObjectStateEnumFormXmlObject(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            // Without the enum there is nothing to fill, so the XML object is left in place.
            AlfaEnum enumDef = Cntx.ModelSource.EnumManager.FindEnum(ObjectStateManager.ObjectStateEnum);
            if (enumDef != null)
            {
                AlfaCore.AlfaViewManager viewManager = Cntx.ModelSource.ViewManager;
                AlfaXmlObject xmlObject = Cntx.ModelSource.ViewManager.GetXmlObjectDef(ObjectStateManager.XMLOBJECT);
                if (xmlObject != null)
                {
                    ObjectPhaseArray xmlPhases = ObjectStateManager.GetPhasesFromXml(xmlObject);
                    // Enum items and XML phases are paired by position: item 0 gets phase 0, and
                    // so on. The shorter list bounds the loop, so with 5 items and 3 phases the
                    // last 2 items keep their values.
                    for (int n = 0; n < enumDef.Items.Count && n < xmlPhases.Count; n++)
                    {
                        AlfaEnumItem enumItem = enumDef.Items[n];
                        ObjectPhase xmlPhase = xmlPhases[n];
                        // The phase name becomes the item's native value, and one colour feeds
                        // both the chart and the background colour.
                        enumItem.NativeValue = xmlPhase.Name;
                        enumItem.ChartColor = xmlPhase.Color;
                        enumItem.BackgroundColor = xmlPhase.Color;
                        enumItem.Hint = xmlPhase.Hint;
                    }
                    // Enum changes are saved before the XML object is removed. Because the object
                    // is then gone, a second run finds no XML object and does nothing.
                    aHelper.MMManager.EnumChanged = true;
                    aHelper.MMManager.SaveIntoDatabase();
                    // The object is removed from the XmlObjects collection and from the view
                    // manager itself, and then the view manager is saved.
                    viewManager.XmlObjects.RemoveObject(xmlObject);
                    viewManager.RemoveObject(xmlObject);
                    viewManager.SaveIntoDatabase();
                }
            }
        }
        /// <summary>
        /// Makes a fixed set of standard property names read-only in every class that has them.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetPropertyAccessRights(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaStrArray propNameArray = new AlfaStrArray("ID,LEVELID,NAME,DESCRIPTION,STATUS,RESPONSIBLEUSER,SHORTNAME,VERSION,STARTDATE,ENDDATE,OBJECTSTATE,DOMAIN", ',');
            foreach (AlfaClass classDef in Cntx.ModelSource.Classes)
            {
                foreach (AlfaProperty prop in classDef.Properties)
                {
                    // Names are upper-cased before lookup, so "StartDate" matches STARTDATE in the
                    // list.
                    if (propNameArray.Contains(prop.Name.ToUpper()))
                    {
                        prop.AccessRight = PropAccessRight.ReadAccess;
                        aHelper.MMManager.UpdateClass(classDef);
                    }
                }
            }
            aHelper.MMManager.ClassChanged = true;
            // The expand manager is also flagged, so its data is saved with the class changes.
            aHelper.MS.ExpandManager.Changed = true;
            aHelper.MMManager.SaveIntoDatabase();
        }
        /// <summary>
        /// Makes selected properties read-only: two by name in every class, audit-style properties
        /// on classes below Artifact, and a per-class list of configured properties. It saves only
        /// if at least one property actually changed.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetPropertyAccessRightsForConfiguredClasses(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            bool setChanged = false;

            // These four names are matched after upper-casing and apply only to classes with an
            // Artifact parent.
            AlfaStrArray propNamesProject = new AlfaStrArray("CREATION_DATE,CREATION_USER,LAST_UPDATE,LAST_UPDATE_USER", ',');

            foreach (AlfaClass classDef in Cntx.ModelSource.Classes)
            {
                AlfaProperty prop = classDef.GlobalProperties.Find("LevelIDNum");
                if (prop != null)
                {
                    if(prop.AccessRight == PropAccessRight.ReadAccess)
                    {
                        continue;
                    }
                    setChanged = true;
                    prop.AccessRight = PropAccessRight.ReadAccess;
                    aHelper.MMManager.UpdateClass(classDef);
                }
                
                prop = classDef.GlobalProperties.Find("ARIS_GUID");
                if (prop != null)
                {
                    if (prop.AccessRight == PropAccessRight.ReadAccess)
                    {
                        continue;
                    }
                    setChanged = true;
                    prop.AccessRight = PropAccessRight.ReadAccess;
                    aHelper.MMManager.UpdateClass(classDef);
                }

                // Within Artifact descendants, properties that are already read-only are skipped,
                // so no change is flagged for them.
                if(classDef.HasParent("Artifact"))
                {
                    foreach (AlfaProperty propDef in classDef.Properties)
                    {
                        if(propDef.AccessRight != PropAccessRight.ReadAccess)
                        {
                            if (propNamesProject.Contains(propDef.Name.ToUpper()))
                            {
                                setChanged = true;
                                propDef.AccessRight = PropAccessRight.ReadAccess;
                                aHelper.MMManager.UpdateClass(classDef);
                            }
                            else if (propDef.Name == "Stereotype" && classDef.HasStereotypes)
                            {
                                setChanged = true;
                                propDef.AccessRight = PropAccessRight.ReadAccess;
                                aHelper.MMManager.UpdateClass(classDef);
                            }
                        }                        
                    }
                }
            }

            // Maps a class name to a comma-separated list of its property names. Class names that
            // don't resolve in the model are skipped, and so are property names not found among
            // the class's global properties.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            dict["Project"] = "StatusHistory,Type,CashoutBudgetComplete,BucketEqualAllocation,ScenarioType";
            dict["Demand"] = "StatusHistory";
            dict["BusinessService"] = "CostCoverage";            
            dict["ComplianceControl"] = "Type,InheritPolicies";            
            dict["ComponentCatalog"] = "StartDate";            
            dict["ContractPayment"] = "ExecutionDate,Volume,Type";
            dict["Device"] = "Category";
            dict["InterfaceSystem"] = "InterfaceType";
            dict["ProjectGroup"] = "SpendLimit";
            dict["ServiceContract"] = "FirstTimeUsage,Usage,Active";
            dict["ServiceContractContribution"] = "Contribution";
            dict["ServiceContractTemplate"] = "BasePrice,UsagePrice,OneTimeFee";            
            dict["SkillOffer"] = "Count,Rate";            

            foreach (KeyValuePair<string, string> kvp in dict)
            {
                string className = kvp.Key;
                string propNamesStr = kvp.Value;
                AlfaClass classDef = Cntx.ModelSource.FindClassByName(className);
                if (classDef == null)
                {
                    continue;
                }
                AlfaStrArray propNames = new AlfaStrArray(propNamesStr, ",");
                for (int n = 0; n < propNames.Count; n++)
                {
                    AlfaProperty prop = classDef.GlobalProperties.Find(propNames[n]);
                    // Only properties that are not yet read-only count as a change. This keeps
                    // setChanged false on a rerun, and then the save below is skipped.
                    if (prop != null && prop.AccessRight != PropAccessRight.ReadAccess)
                    {
                        prop.AccessRight = PropAccessRight.ReadAccess;
                        aHelper.MMManager.UpdateClass(classDef);
                        setChanged = true;
                    }
                }
            }

            if (setChanged)
            {
                aHelper.MMManager.ClassChanged = setChanged;
                aHelper.MS.ExpandManager.Changed = setChanged;
                aHelper.MMManager.SaveIntoDatabase();
            }
        }
        /// <summary>
        /// On every Artifact subclass that has its own table and exactly one parent, enables
        /// deleting the contents of the class table and of the audit table.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetAllowDeleteTable(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            foreach(string classname in Cntx.ModelSource.GetAllSubClassesNames("Artifact"))
            {
                AlfaClass classDef = Cntx.ModelSource.FindClassByName(classname);
                if(classDef != null && classDef.HasTable && classDef.Parents.Count == 1)
                {
                    classDef.AllowDeleteClassTableContent = true;
                    classDef.AllowDeleteAuditTableContent = true;
                    // Each class is marked as changed one by one, and then the whole meta model is
                    // saved once after the loop.
                    aHelper.MMManager.SetClassChanged(classDef);
                }
            }
            aHelper.SaveMetaModel();
        }
        /// <summary>
        /// Lets the model manager fill empty technical names of properties, and saves the meta
        /// model only if that set the class-changed flag.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdatePropertyEmptyTechNames(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            try
            {
                aHelper.DesignManager.MMManger.UpdatePropertyEmptyTechNames();
                if (aHelper.DesignManager.MMManger.ClassChanged)
                {
                    aHelper.SaveMetaModel();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level and not rethrown, so the script carries on.
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }
        }

        /// <summary>
        /// Rebuilds the instance table, and the audit table if the class is audited, for each class
        /// that has a translatable property but no instance translation. This is done for the
        /// configured data cultures.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CheckClassTranslatableProperties(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            QuanoLix.AlfaIntArray dataCulture = aHelper.MS.MultiCultureManager.DataCultures;
            // With no data cultures there is nothing to build per culture, so the method returns
            // without touching any class.
            if (dataCulture.Count == 0)
            {
                return;
            }
            List<AlfaClass> classes = new List<AlfaClass>();
            foreach (AlfaClass classDef in aHelper.DesignManager.MMManger.ModelSource.Classes)
            {
                // Classes with instance translation enabled are left out of the rebuild.
                if(classDef.EnableInstanceTranslation)
                {
                    continue;
                }                
                bool hasTranslatableProps = false;
                // Stops at the first translatable global property; one is enough to select the
                // class.
                for(int n = 0; n < classDef.GlobalProperties.Count; n++)
                {
                    if(classDef.GlobalProperties[n].IsTranslatable)
                    {
                        hasTranslatableProps = true;
                        break;
                    }
                }
                if(hasTranslatableProps)
                {
                    classes.Add(classDef);
                }
            }
            if(classes.Count > 0)
            { 
                // One aliases array is shared by every rebuild call in this loop, for instance
                // tables and audit tables alike.
                AlfaIntArray aliases = new AlfaIntArray();
                for (int n = 0; n < classes.Count; n++)
                {
                    // The class is passed as both the old and the new definition.
                    aHelper.MS.DB.RebuildInstanceTable(classes[n], classes[n], dataCulture, aliases);
                    if (classes[n].Audit)
                    {
                        aHelper.MS.DB.AuditManager.RebuildClassAuditTable(classes[n], classes[n], dataCulture, aliases);
                    }
                }
            }
        }
        /// <summary>
        /// Drops the Data Workbench main references table if it exists, then creates it again
        /// through the database layer. Any rows it held are lost.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RecreateDataWorkbenchMainRefsTable(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            aHelper.MS.DB.DeleteTableIfExists(DataWorkbenchDef.MAIN_TABLE_REFS);
            aHelper.MS.DB.CreateDWBMainRefsTable();
        }
        /// <summary>
        /// Gives data quality rules and rule groups an ID built from a prefix and the instance ID.
        /// For example, instance 42 becomes 'DQR-42' or 'DQRG-42'. Rows that already have an ID are
        /// not touched.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateDataQualityRuleID(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            string sql = " UPDATE DATAQUALITYRULE SET ID = CONCAT('DQR-',ALFA_INSTID) WHERE ID IS NULL \r\n";
            aHelper.MS.DB.ExecuteSql(sql);
            sql = " UPDATE DATAQUALITYRULEGROUP SET ID = CONCAT('DQRG-',ALFA_INSTID) WHERE ID IS NULL \r\n";
            aHelper.MS.DB.ExecuteSql(sql);
        }
        /// <summary>
        /// Turns off instance translation on the default culture when its base culture is 1033 and
        /// the flag is set, then saves. In any other case nothing is saved.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CheckDefaultCultureNotTranslatable(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaCore.AlfaMMCulture defaultCulture = aHelper.MS.MultiCultureManager.DefaultCulture;
            if (defaultCulture == null)
            {
                return;
            }
            if (defaultCulture.BaseCulture == 1033 && defaultCulture.IsInstTrans)
            {
                defaultCulture.IsInstTrans = false;
                aHelper.MS.ExpandManager.Changed = true;
                aHelper.MMManager.Changed = true;
                aHelper.MMManager.SaveIntoDatabase();
            }
        }
        /// <summary>
        /// Marks system, hidden XML objects that have no empty-database content as essential for
        /// the "EmptyDB" use case. Objects of any other accessibility or visibility are skipped.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateXmlObjects_PLAN28598(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            foreach (QuanoLix.AlfaXmlObject xmlObject in Cntx.ModelSource.ViewManager.XmlObjects)
            {
                if(xmlObject.Accessibility != AlfaAccessibility.System || xmlObject.Visibility != Visibility.Hidden)
                {
                    continue;
                }
                // Objects that already carry empty-database content are left unchanged.
                if (!string.IsNullOrEmpty(xmlObject.EmptyDBContent))
                {
                    continue;
                }
                xmlObject.EssentialForUseCases = "EmptyDB";
                Cntx.ModelSource.ViewManager.ChangeObject(xmlObject);
            }
            // The view manager is saved even when no object changed.
            Cntx.ModelSource.ViewManager.SaveIntoDatabase();
        }
        /// <summary>
        /// Adds "DeleteObjects, MMAccess, " to the AllowedMethods attribute of REST permission
        /// records that allow GetObjectsByFilter but have neither of those two methods yet. Records
        /// are updated in chunks of 500 by instance ID, with a temporary table holding the IDs of
        /// the current chunk.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateRESTAPIPermissions_PLAN30862(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            // funName holds the step in progress, so the error log names the step that failed.
            string funName = "Function entered";
            // A fresh GUID prefix makes the temporary table name differ on each run.
            string tmpTableName = "TMP" + AlfaGuid.New().Substring(0,25);
            try
            {
                int UPD_CHUNK_SIZE = 500;
                int lastID = 0;
                bool isOracle = Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle;
                funName = "Drop tmp table " + tmpTableName;
                // Drops the table first in case a table of that name is left over.
                Cntx.ModelSource.DB.DeleteTableIfExists(tmpTableName);

                // Builds the temporary table with the columns A_USER and ALFA_INSTID. Oracle uses
                // CREATE TABLE ... AS SELECT, and other databases use SELECT ... INTO. Any rows
                // copied here are cleared by the first DELETE inside the loop.
                string sql = @"{0} SELECT A_USER, ALFA_INSTID {1} FROM ALFA_USER_PERMISSIONS WHERE A_USER = '0'";
                if (isOracle)
                {
                    sql = string.Format(sql, "CREATE TABLE " + tmpTableName + " AS ", "");
                }
                else
                {
                    sql = string.Format(sql,"", " INTO " + tmpTableName + " " );
                }
                        
                funName = "Create tmp table " + tmpTableName;
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                funName = "Create tmp table index";
                Cntx.ModelSource.ExecuteNativeSqlDirect("CREATE INDEX " + tmpTableName + "I ON " + tmpTableName + "(ALFA_INSTID)");
                string deleteFromTemp = "DELETE FROM " + tmpTableName;
                // The next-chunk query takes matching records with an ID above lastID in ascending
                // order. It limits them to the chunk size with TOP on non-Oracle databases, or
                // with ROWNUM outside the ordered subquery on Oracle. {0} is replaced by lastID on
                // each pass.
                string insertIntoTemp = " INSERT INTO " + tmpTableName + " SELECT TMP.* FROM ( SELECT ";
                if (!isOracle)
                {
                    insertIntoTemp += $" TOP {UPD_CHUNK_SIZE} ";
                }
                insertIntoTemp += @" A_USER, ALFA_INSTID
								FROM ALFA_USER_PERMISSIONS 
								WHERE (CONTENT NOT LIKE '%MMAccess%' AND CONTENT NOT LIKE '%DeleteObjects%')
								AND CONTENT LIKE '%GetObjectsByFilter%' 
								AND CONTENT LIKE '%<RestPermissions%'
								AND ALFA_INSTID > {0}
								ORDER BY ALFA_INSTID ASC
							) TMP ";
                if (isOracle)
                {
                    insertIntoTemp += $" WHERE ROWNUM <= {UPD_CHUNK_SIZE}";
                }

                // Inserts the two methods at the start of the AllowedMethods value. Updated rows
                // then contain MMAccess, so the filter no longer selects them.
                string newContent =  " REPLACE(CONTENT,'AllowedMethods=\"', 'AllowedMethods=\"DeleteObjects, MMAccess, ') ";

                bool cont = true;
                // Worked example with 1200 matching records: passes 1 and 2 each take 500 and move
                // lastID to the highest ID in the chunk. Pass 3 takes 200, which is fewer than
                // 500, so it updates and then stops. With exactly 1000 records, a third pass finds
                // 0 and breaks without updating.
                while (cont)
                {
                    funName = "delete old records from tmp table";
                    // The previous chunk's IDs are cleared, so each update touches only the
                    // records just selected.
                    Cntx.ModelSource.ExecuteNativeSqlDirect(deleteFromTemp);
                    funName = "insert next chunk in tmp table";
                    string insertSql = string.Format(insertIntoTemp, lastID);
                    Cntx.ModelSource.ExecuteNativeSqlDirect(insertSql);
                    funName = "check num records to update";
                    string selSql = "SELECT COUNT(1) NUM_RECORDS, MAX(ALFA_INSTID) ALFA_INSTID FROM " + tmpTableName;
                    AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(selSql);
                    int numRecords = ds.GetInt(0, "NUM_RECORDS");
                    if(numRecords == 0)
                    {
                        cont = false;
                        break;
                    }
                    if (numRecords < UPD_CHUNK_SIZE)
                    {
                        cont = false;
                    }
                    // The highest ID in this chunk becomes the lower bound for the next chunk.
                    lastID = ds.GetInt(0, "ALFA_INSTID");

                    funName = "execute ALFA_USER_PERMISSIONS update";
                    string updSql = " UPDATE ALFA_USER_PERMISSIONS SET CONTENT = " + newContent + " ";
                    // Only permission rows whose instance ID is in the temporary table are
                    // rewritten.
                    updSql += " WHERE EXISTS ( SELECT 1 FROM " + tmpTableName + " T WHERE T.ALFA_INSTID = ALFA_USER_PERMISSIONS.ALFA_INSTID )";
                    Cntx.ModelSource.ExecuteNativeSqlDirect(updSql);
                }
                funName = "";
            }
            catch (Exception ex)
            {
                // The error is logged with the failing step and then rethrown, so the caller still
                // sees the failure.
                LogHelper.WriteError(LogSubjects.Core, "Error migrating RestAPIPermissions ('" + funName + "'): " + ex.Message, ex);
                throw;
            }
            finally
            {
                // The temporary table is dropped whether the method succeeds or fails. A failure
                // to drop is logged only at debug level, so it cannot replace the original
                // exception.
                try
                {
                    Cntx.ModelSource.DB.DeleteTableIfExists(tmpTableName);
                }
                catch (Exception ex2)
                {
                    LogHelper.WriteDebug(LogSubjects.Core, "MigrateRESTAPIPermissions_PLAN30862 - Error deleting tmp table '" + tmpTableName + "': " + ex2.Message);
                }
            }
        }
        /// <summary>
        /// Creates a ReadByUsers relation from each collaboration post to the persons counted as
        /// its readers, so existing posts show as read.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateUnreadTeamsCollaborations(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            try
            {
                // If any post already has a ReadByUsers relation, the method returns without
                // inserting anything.
                string checkSql = "SELECT P.REFSTR FROM RELATIONS R, TEAMSCOLLABORATIONPOST P WHERE P.REFSTR = R.FROMREF AND R.PROPERTY = N'ReadByUsers'";
                if(Cntx.ModelSource.GetDataSetSql(checkSql, 1).Count > 0)
                {
                    return;
                }
                string sql = "INSERT INTO RELATIONS (FROMREF,TOREF,PROPERTY,INTEGRITYP) ";
                // Every inserted row gets the property ReadByUsers and integrity flag 0.
                sql += " SELECT TMP.FROMREF, TMP.TOREF, N'ReadByUsers' AS PROPERTY, 0 AS INTEGRITYP FROM (";
                // Readers come from three sources: persons linked to the post's collaboration
                // through the Users relation, the collaboration's owner, and every person who
                // wrote any post in the same collaboration. UNION removes duplicate pairs across
                // the three.
                sql +=
                @"SELECT P.REFSTR AS FROMREF, PER.REFSTR AS TOREF FROM RELATIONS R, TEAMSCOLLABORATIONPOST P, PERSON PER 
 WHERE PER.REFSTR = R.TOREF AND R.FROMREF = P.COLLABORATION AND R.PROPERTY = N'Users' 
 UNION 
 SELECT P.REFSTR AS FROMREF, PER.REFSTR AS TOREF FROM TEAMSCOLLABORATION C, TEAMSCOLLABORATIONPOST P, PERSON PER 
 WHERE PER.REFSTR = C.OWNER AND P.COLLABORATION = C.REFSTR 
 UNION 
 SELECT P1.REFSTR AS FROMREF, PER.REFSTR AS TOREF FROM TEAMSCOLLABORATIONPOST P, TEAMSCOLLABORATIONPOST P1, PERSON PER 
 WHERE PER.REFSTR = P.POSTUSER AND P.COLLABORATION = P1.COLLABORATION ";                
                sql += " ) TMP ";
                // Pairs that already exist as ReadByUsers relations are not inserted again.
                sql += " WHERE NOT EXISTS (SELECT 1 FROM RELATIONS WHERE FROMREF = TMP.FROMREF AND TOREF = TMP.TOREF AND PROPERTY = N'ReadByUsers') ";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
            }
            catch(Exception ex)
            {
                // Errors are logged at debug level and swallowed.
                LogHelper.WriteDebug(LogSubjects.Core, "UpdateUnreadTeamsCollaborations " + ex.Message);
            }
        }
        /// <summary>
        /// Flags the default Data Workbench card widget as a workbench card. It then rewrites the
        /// card definitions in Data Workbench view configurations so each names that widget as its
        /// CardTemplate, followed by a space.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetWorkbenchCardWidgetIsDataWorkbenchTemplate(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = aHelper.MS;
            AlfaWidget widget = ms.ViewManager.Widgets.Find((w) => w.Name == DataWorkbenchCardWidgetConfiguration.DefaultDataWorkbenchWidgetCardName);
            if(widget != null)
            {
                if(!widget.IsWorkbenchCard)
                {
                    // The widget is changed and saved only if the flag was not already set.
                    widget.IsWorkbenchCard = true;
                    ms.ViewManager.ChangeObject(widget);
                    ms.ViewManager.SaveIntoDatabase();
                }
                // Adds a CardTemplate attribute right after the element name in Data Workbench
                // configurations whose card definition has no CardTemplate yet. This step runs
                // only when the widget exists.
                string sql1 = @"UPDATE ALFA_VIEW_CONFIG
SET PRES_OBJ_CONFIG = REPLACE(PRES_OBJ_CONFIG, '<DataWorkbenchCardDef ','<DataWorkbenchCardDef CardTemplate=""" + DataWorkbenchCardWidgetConfiguration.DefaultDataWorkbenchWidgetCardName + @""" ')
WHERE PRES_OBJ_CONFIG LIKE '%<DataWorkbenchCardDef %'
AND PRES_OBJ_CONFIG NOT LIKE '% CardTemplate=%'
AND VIEW_TYPE = 'DataWorkbench' ";
                ms.ExecuteNativeSqlDirect(sql1);                
            }
            // Puts a space after the closing quote of the CardTemplate value where none follows
            // it. For example, CardTemplate="X"Foo becomes CardTemplate="X" Foo, with X standing
            // for the default widget name. The subquery reads the same row through REFSTR, and
            // this statement runs even when the widget is missing.
            string sql2 = @"UPDATE ALFA_VIEW_CONFIG 
" +
$@"SET PRES_OBJ_CONFIG = (SELECT REPLACE(PRES_OBJ_CONFIG,'<DataWorkbenchCardDef CardTemplate=""{DataWorkbenchCardWidgetConfiguration.DefaultDataWorkbenchWidgetCardName}""','<DataWorkbenchCardDef CardTemplate=""{DataWorkbenchCardWidgetConfiguration.DefaultDataWorkbenchWidgetCardName}"" ')
" + @"	FROM ALFA_VIEW_CONFIG V
	WHERE V.REFSTR = ALFA_VIEW_CONFIG.REFSTR
	)
WHERE VIEW_TYPE = 'DataWorkbench'
AND PRES_OBJ_CONFIG LIKE '%<DataWorkbenchCardDef CardTemplate=""" + DataWorkbenchCardWidgetConfiguration.DefaultDataWorkbenchWidgetCardName + @"""%'
AND PRES_OBJ_CONFIG NOT LIKE '%<DataWorkbenchCardDef CardTemplate=""" + DataWorkbenchCardWidgetConfiguration.DefaultDataWorkbenchWidgetCardName + @""" %'";

            ms.ExecuteNativeSqlDirect(sql2);
        }
        /// <summary>
        /// Adds the object-details property group to every property that appears in any class
        /// settings entry's preview list for its class.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigratePreviewPropertiesToObjectDetailsGroup(AlfaMMDesignHelper aHelper)
        {
            string groupName = AlfaWorkflowManager.OBJECT_DETAILS_PROPERTY_GROUP_NAME;
            AlfaModelSource ms = aHelper.MS;
            for (int n = 0; n < ms.Classes.Count; n++)
            {
                AlfaClass aClass = ms.Classes[n];
                if(aClass == null)
                {
                    continue;
                }
                // Collects all class settings entries that belong to this class by name; each
                // entry's preview list is handled in turn.
                List<AlfaClassSettings> classSettingsList = ms.ViewManager.ClassSettingsArray.FindAll((c) => c.ClassName == aClass.Name);
                if(classSettingsList != null)
                {
                    for(int i = 0; i < classSettingsList.Count; i++)
                    {
                        AlfaClassSettings setting = classSettingsList[i];
                        if(!string.IsNullOrEmpty(setting.PreviewProperties))
                        {
                            // The preview list is comma separated, and names not found among the
                            // class's global properties are skipped.
                            AlfaStrArray previewProps = new AlfaStrArray(setting.PreviewProperties, ",");
                            for(int j = 0; j < previewProps.Count; j++)
                            {
                                string propName = previewProps[j];
                                AlfaProperty prop = aClass.GlobalProperties.Find((p) => p.Name == propName);
                                if (prop != null)
                                {
                                    // A property the class declares itself gets the group
                                    // directly. An inherited one gets it through the class's local
                                    // settings for that property, which are created if missing, so
                                    // the parent class is not changed.
                                    if(aClass.IsOwnProperty(prop.Name))
                                    {
                                        // The group is added only once, so rerunning marks nothing
                                        // as changed.
                                        if(!prop.Group.Contains(groupName))
                                        {
                                            prop.Group.Add(groupName);
                                            aClass.Changed = true;
                                            aHelper.MMManager.ClassChanged = true;
                                        }
                                    }
                                    else
                                    {
                                        AlfaPropertyLocalSettings localSett = aClass.GetCreatePropertyLocalSettings(prop.Name);
                                        if (!localSett.Group.Contains(groupName))
                                        {
                                            localSett.Group.Add(groupName);
                                            aClass.Changed = true;
                                            aHelper.MMManager.ClassChanged = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Saves only if at least one group was added, or if the class-changed flag was already
            // set before this method ran.
            if(aHelper.MMManager.ClassChanged)
            {
                aHelper.MMManager.SaveIntoDatabase();
            }
        }
    }
}
