/*
 * Keeps one model source's data workbench definitions and report groups in memory. It reads them
 * from two database classes and saves them back; each row holds a name and the definition's XML in
 * a content column. ReadFromDatabase clears every list and then rebuilds the definitions from the
 * rows. AddObject, ChangeObject and RemoveObject change the lists between loads. RemoveObject
 * queues the reference of any already stored definition, so that SaveIntoDatabase can delete those
 * rows and then write new or changed definitions, all inside one in-memory transaction. The
 * lookups try the in-memory lists first and then query the database. MergeContent folds another
 * set of definitions in by name, following system and public accessibility rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using QuanoLix;

namespace AlfaCore.DataWorkbench
{
    public class DataWorkbenchManager
    {
        /// <summary>
        /// Every database step goes through this model source, and each database method returns
        /// early when its DB is null.
        /// </summary>
        public AlfaModelSource MS { get; protected set; }

        /// <summary>
        /// ReadReportsForDataWorkbench replaces this array with a new instance, and Clear empties
        /// it.
        /// </summary>
        public AlfaReportArray ReportConfig;
        public DataWorkbenchDefArray DataWorkbenches { get; private set; }
        public DataWorkbenchReportGroupDefArray ReportGroups { get; private set; }

        /// <summary>
        /// Holds the references of removed definitions that already had a database row.
        /// SaveIntoDatabase deletes those rows and then empties the list.
        /// </summary>
        public AlfaRefArray RemovedObjects;

        /// <summary>
        /// Every collection starts empty. Nothing is loaded until ReadFromDatabase or
        /// ReadReportsForDataWorkbench is called.
        /// </summary>
        public DataWorkbenchManager(AlfaModelSource ms)
            :base()
        {
            MS = ms;

            DataWorkbenches = new DataWorkbenchDefArray();
            ReportGroups = new DataWorkbenchReportGroupDefArray();

            ReportConfig = new AlfaReportArray();
			RemovedObjects = new AlfaRefArray();
		}

        //****************************************************
        // Reports for DataWorkbench
        //****************************************************

        /// <summary>
        /// Vystup reportov potrebnych pre DW sa nacita do DataWorkbenchManager.ReportConfig,
        /// </summary>
        public void ReadReportsForDataWorkbench()
        {
            // Without a database nothing is read, and the current ReportConfig is left as it is.
            if (MS.DB == null)
                return;

            // A new array object is assigned instead of the old one being filled, so code still
            // holding the previous array will not see the new reports.
            ReportConfig = AlfaReportManager.ReadReportsForDataWorkbench(MS);
        }

        //****************************************************
        // Update operations
        //****************************************************

        /// <summary>
        /// Vycisti vsetky datastrukturu. 
        /// </summary>
        public void Clear()
        {
            // RemovedObjects is emptied as well, so any deletions queued since the last save are
            // dropped.
            DataWorkbenches.Clear();
            ReportGroups.Clear();
            RemovedObjects.Clear();

            ReportConfig.Clear();
        }

        /// <summary>
        /// A null argument is ignored. Setting Changed makes the next SaveIntoDatabase write this
        /// definition even though it already has a reference.
        /// </summary>
        public void ChangeObject(DataWorkbenchDef anObj)
        {
            if (anObj == null)
                return;

            anObj.Changed = true;
            anObj.TechInfo.ChangeTechInfoAsCreated(false);
        }
        /// <summary>
        /// Works the same way for report groups, but updates the tech info through ChangeTechInfo
        /// instead of ChangeTechInfoAsCreated(false).
        /// </summary>
        public void ChangeObject(DataWorkbenchReportGroupDef anObj)
        {
            if (anObj == null)
                return;

            anObj.Changed = true;
            anObj.TechInfo.ChangeTechInfo();
        }
        /// <summary>
        /// Names are not checked for duplicates. Changed is not set here either, but a definition
        /// with an empty reference is still written on save, because saving treats an empty
        /// reference as new.
        /// </summary>
        public void AddObject(DataWorkbenchDef aDef)
        {
            DataWorkbenches.Add(aDef);
        }
        public void AddObject(DataWorkbenchReportGroupDef aDef)
        {
            ReportGroups.Add(aDef);
        }
        /// <summary>
        /// A definition that was never saved has an empty reference and simply leaves the list. A
        /// stored one also has its reference queued for deletion and its removal logged.
        /// </summary>
        public void RemoveObject(DataWorkbenchDef aDef)
        {
            DataWorkbenches.Remove(aDef);
            if (!aDef.Reference.IsEmpty)
            {
                RemovedObjects.Adjoin(aDef.Reference);
                AlfaMMChangesTracker.LogObjectDeleted(aDef);
            }
        }
        public void RemoveObject(DataWorkbenchReportGroupDef aDef)
        {
            ReportGroups.Remove(aDef);
            if (!aDef.Reference.IsEmpty)
            {
                RemovedObjects.Adjoin(aDef.Reference);
                AlfaMMChangesTracker.LogObjectDeleted(aDef);
            }
        }

        //****************************************************
        // Nacitanie z databazy
        //****************************************************

        //Nazov triedy v TorlafenOn ktora obsahuje ulozene data DataWorkbench.
        public const string CLASS_DW_NAME = "ALFA_DATAWORKBENCH";

        public const string PROP_NAME = "NAME";
        public const string PROP_CONTENT = "CONTENT";

        /// <summary>
        /// Rebuilds both lists from the database, with the report groups read after the
        /// workbenches.
        /// </summary>
        public void ReadFromDatabase()
        {
            if (MS.DB == null)
                return;

            // Clear runs before the class check, so if the workbench class is missing the manager
            // ends up empty.
            Clear();
            if (!MS.Classes.Contains(CLASS_DW_NAME))
                return;

            AlfaSql s = new AlfaSql(CLASS_DW_NAME, PROP_NAME + "," + PROP_CONTENT, PROP_NAME); //chceme aby bol konzistentny cas na dev, prod servroch, nie podla id.
            AlfaDataSet ds = MS.GetDataSet(s);

            for (int i = 0; i < ds.Count; i++)
            {
                // Each row becomes one definition carrying that row's reference, so a later save
                // updates the same row instead of creating a new one.
                DataWorkbenchDef aDef = ReadObject(ds, i);
                if (aDef != null)
                    AddObject(aDef);
            }

            //READ report groups:
            if (!MS.Classes.Contains(CLASS_DW_REP_GROUP))
                return;

            // This point is reached only when the report group class exists. Otherwise the method
            // has already returned, and the web service report read below does not run either.
            s = new AlfaSql(CLASS_DW_REP_GROUP, PROP_NAME + "," + PROP_CONTENT, PROP_NAME); //chceme aby bol konzistentny cas na dev, prod servroch, nie podla id.
            ds = MS.GetDataSet(s);

            for (int i = 0; i < ds.Count; i++)
            {
                DataWorkbenchReportGroupDef aGr = ReadReportGroupObject(ds, i);
                
                if (aGr != null)
                    AddObject(aGr);
            }

            // Reports for DataWorkbench:
            // WebService - reporty sa citaju vzdy ku aktualnej konfiguracii. Ak je nejaka aktializacia, tak je nutne ReadReportsForDataWorkbench suvisle po Execute scriptu nacitat.
            // PresentationManager - Reporty sa nacitavaju PresentationManager.Reports, aktualna konfiguracia do .Config, a pri rozhodnani sa o zobrazeni Workbenchu sa prepise konfiguracia ReportConfig.
            	            
            if (AlfaRunTimeEnv.IsWebService)
                ReadReportsForDataWorkbench();
        }

        public const string CLASS_DW_REP_GROUP = "ALFA_DATAWORKBENCH_REP_GROUP";
        /// <summary>
        /// Stores the row's reference, then fills the group from the row's XML content, using the
        /// group's own XmlElementTag as the expected root.
        /// </summary>
        private DataWorkbenchReportGroupDef ReadReportGroupObject(AlfaDataSet ds, int iRow)
        {
            DataWorkbenchReportGroupDef aDef = new DataWorkbenchReportGroupDef();
            aDef.Reference = ds[iRow].Reference;

            string sXML = ds.GetString(iRow, PROP_CONTENT);
            XmlSerializableUtils.ReadXml(aDef, aDef.XmlElementTag, sXML);

            return aDef;
        }
        /// <summary>
        /// Also used by the name and reference lookups with row 0. Each call returns a new object
        /// that is not added to DataWorkbenches.
        /// </summary>
        private DataWorkbenchDef ReadObject(AlfaDataSet ds, int iRow)
        {
            DataWorkbenchDef aDef = new DataWorkbenchDef();
            aDef.Reference = ds[iRow].Reference;

            string sXML = ds.GetString(iRow, PROP_CONTENT);
            XmlSerializableUtils.ReadXml(aDef, aDef.XmlElementTag, sXML);

            return aDef;
        }


        //****************************************************
        // Ulozenie do databazy                         
        //****************************************************

        public void SaveIntoDatabase()
        {
            if (MS.DB == null)
                return;

            // Both classes must exist. If either is missing nothing is saved, and the queued
            // deletions stay in RemovedObjects for a later call.
            if (!MS.Classes.Contains(CLASS_DW_NAME))
                return;

            if (!MS.Classes.Contains(CLASS_DW_REP_GROUP))
                return;

            MS.StartInMemoryTransaction(true);
            // Passed to EndInMemoryTransaction in the finally block. It becomes true after
            // deletions and again after all writes finish.
            bool bCommit = false;
            try
            {
                for (int i = 0; i < RemovedObjects.Count; i++)
                {
                    AlfaReference aRef = RemovedObjects[i];
                    MS.DeleteInstance(aRef);
                    bCommit = true;
                }
                // Clearing here, once all deletes have been issued, stops a second save from
                // deleting the same rows again.
                RemovedObjects.Clear();

                for (int i = 0; i < DataWorkbenches.Count; i++)
                {
                    // Each call skips definitions that are neither changed nor new, so a workbench
                    // with a reference and Changed false costs no database write.
                    SaveIntoDatabase(DataWorkbenches[i]);
                }

                for (int i = 0; i < ReportGroups.Count; i++)
                {
                    SaveIntoDatabase(ReportGroups[i]);
                }

                bCommit = true;
            }
            finally
            {
                // Runs even when a step throws, so the in-memory transaction is always closed.
                MS.EndInMemoryTransaction(bCommit, false);
            }
        }

        /// <summary>
        /// Writes one definition into its row. Examples: Changed false with a reference set returns
        /// at once; Changed false with an empty reference creates a row; Changed true with a
        /// reference updates that row.
        /// </summary>
        public void SaveIntoDatabase(DataWorkbenchDef aDef)
        {
            if (MS.DB == null)
                return;

            if (!aDef.Changed && !aDef.Reference.IsEmpty)
                return;

            AlfaInstance i = null;
            if (aDef.Reference.IsEmpty)
            {
                i = MS.Context.CreateInstance(CLASS_DW_NAME);
                // The new instance's reference is stored back on the definition, so the next save
                // takes the update branch.
                aDef.Reference = i.Reference;
            }
            else
            {
                i = MS.GetInstanceForUpdate(aDef.Reference);
            }

            // The name is stored in its own column so that GetDataWorkbench can find the row with
            // a SQL filter on NAME.
            i.PutValue(PROP_NAME, aDef.Name);

            // The whole definition is kept as XML in the content column, which ReadObject
            // deserializes again when reading.
            string sXML = XmlSerializableUtils.WriteXml(aDef);
            i.PutValue(PROP_CONTENT, sXML);
        }

        /// <summary>
        /// Follows the same rules as the workbench overload, but stores the row in the report group
        /// class.
        /// </summary>
        public void SaveIntoDatabase(DataWorkbenchReportGroupDef aDef)
        {
            if (MS.DB == null)
                return;

            if (!aDef.Changed && !aDef.Reference.IsEmpty)
                return;

            AlfaInstance i = null;
            if (aDef.Reference.IsEmpty)
            {
                i = MS.Context.CreateInstance(CLASS_DW_REP_GROUP);
                aDef.Reference = i.Reference;
            }
            else
            {
                i = MS.GetInstanceForUpdate(aDef.Reference);
            }

            i.PutValue(PROP_NAME, aDef.Name);

            string sXML = XmlSerializableUtils.WriteXml(aDef);
            i.PutValue(PROP_CONTENT, sXML);
        }


        public void WriteXml(AlfaXmlWriter writer)
        {           
            // Workbenches are written before report groups, all inside one
            // TorlafenDataWorkbenchManager element.
            writer.WriteStartElement("AlfaDataWorkbenchManager");

            for (int i = 0; i < DataWorkbenches.Count; i++)
            {
                var aDef = DataWorkbenches[i];
                aDef.WriteXml(writer);
            }
            
            for(int i = 0; i < ReportGroups.Count; i++)
            {
                var aDef = ReportGroups[i];
                aDef.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a standalone UTF-8 file containing the document start, the writer's comment, the
        /// manager element and the document end.
        /// </summary>
        public void WriteXml(string aFileName)
        {
            AlfaXmlWriter writer = null;
            try
            {
                writer = new AlfaXmlWriter(aFileName, System.Text.Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteBriritorComment();

                WriteXml(writer);

                writer.WriteEndDocument();
            }
            finally
            {
                // The null check covers a constructor that throws before the writer exists.
                // Otherwise the file is closed even if writing fails.
                if (writer != null)
                    writer.Close();
            }
        }



        /// <summary>
        /// Vrati pozadovany Dataworkbench, ak neexistuje vrati null
        /// </summary>
        /// <param name="aName"></param>
        /// <returns></returns>
        public DataWorkbenchDef GetDataWorkbench(string aName)
        {
            // Looks in memory first. If nothing is found, it falls back to a query on the NAME
            // column, and a result read from the database is not cached in DataWorkbenches.
            DataWorkbenchDef toRet = DataWorkbenches.FindByName(aName);
            if (toRet != null)
                return toRet;

            // toRet is null here, so without a database the result is null.
            if (MS.DB == null)
                return toRet;

            if (!MS.Classes.Contains(CLASS_DW_NAME))
                return null;

            //ziskaj z DB pokial je v databaze 
            AlfaSql s = new AlfaSql(CLASS_DW_NAME, PROP_CONTENT);
            // The name goes through AlfaSql.GetSqlString before it is placed between quotes in the
            // filter.
            s.Where = "NAME = '" + AlfaSql.GetSqlString(aName) + "'";
            AlfaDataSet ds = MS.GetDataSet(s);
            // If several rows share the name, only the first returned row is used.
            if (ds.Count != 0)
                return ReadObject(ds, 0);

            return null;
        }

        /// <summary>
        /// Uses the same memory-first, then database order as GetDataWorkbench, but matches on the
        /// reference instead of the name.
        /// </summary>
        public DataWorkbenchDef GetDataWorkbenchByReference(AlfaReference aRef)
        {
            DataWorkbenchDef toRet = DataWorkbenches.FindByReference(aRef);
            if (toRet != null)
                return toRet;

            if (MS.DB == null)
                return null;

            if (!MS.Classes.Contains(CLASS_DW_NAME))
                return null;

            AlfaSql s = new AlfaSql(CLASS_DW_NAME, PROP_CONTENT); 
            // The filter compares the REFSTR column with the reference's string form, produced by
            // string concatenation.
            s.Where = "REFSTR = '" + aRef+"'";
            AlfaDataSet ds = MS.GetDataSet(s);
            if (ds.Count != 0)
                return ReadObject(ds, 0);

            return null;
        }

        /// <summary>
        /// Vrati pozadovany DataworkbenchReportGroup, ak neexistuje vrati null
        /// </summary>
        /// <param name="aName"></param>
        /// <returns></returns>
        public DataWorkbenchReportGroupDef GetDataWorkbenchReportGroup(string aName)
        {
            // Works the same way as GetDataWorkbench, but for report groups and their class.
            DataWorkbenchReportGroupDef toRet = ReportGroups.FindByName(aName);
            if (toRet != null)
                return toRet;

            if (MS.DB == null)
                return toRet;

            if (!MS.Classes.Contains(CLASS_DW_REP_GROUP))
                return null;
		
			//ziskaj z DB pokial je v databaze
			AlfaSql s = new AlfaSql(CLASS_DW_REP_GROUP, PROP_CONTENT);
            s.Where = "NAME = '" + AlfaSql.GetSqlString(aName) + "'";
            AlfaDataSet ds = MS.GetDataSet(s);
            if (ds.Count != 0)
                return ReadReportGroupObject(ds, 0);

            return null;
        }


        /// <summary>
        ///  manualna editacia dataworkbenchu v konfiguracii - konfiguracia je prazdna
        /// </summary>
        /// <param name="cnfg"></param>
        public void CreateDefaultConfig(DataWorkbenchConfig cnfg)
        {
            // Appends one perspective marked as current. Perspectives already in cnfg are kept.
            DataWorkbenchDataSetDef aPers = new DataWorkbenchDataSetDef();
            aPers.IsCurrent = true;
            cnfg.Perspectives.Add(aPers);
        }

        /// <summary>
        /// Removes every public workbench and leaves all others. Stored ones are queued for
        /// deletion on the next save.
        /// </summary>
        public void RemoveConfiguration()
        {
            // The loop walks backwards so that RemoveAt does not shift the indices still to be
            // visited.
            for (int i = DataWorkbenches.Count - 1; i >= 0; i--)
            {
                DataWorkbenchDef dbDef = DataWorkbenches[i];
                if (dbDef.Accessibility == AlfaAccessibility.Public)
                {
                    DataWorkbenches.RemoveAt(i);

                    RemoveObject(dbDef);
                }
            }
        }

        //**************************************
        // VERSION_CONFIG
        //**************************************

        public bool IsEmpty()
        {
			// Only the two definition lists count. Pending deletions and ReportConfig are ignored.
			if(DataWorkbenches.Count == 0 &&  ReportGroups.Count == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Matches source and target by name. Example with bSystem false: a public source A missing
        /// from the target is copied in, while a target A that is not public is left untouched.
        /// With bSystem true every match is overwritten.
        /// </summary>
        public void MergeContent(DataWorkbenchDefArray srcArray, bool bReplace, bool bSystem, AlfaMMUpdateObjectInfoArray updateInfo = null)
        {
            for (int i = 0; i < srcArray.Count; i++)
            {
                DataWorkbenchDef srcTempl = srcArray[i];
                DataWorkbenchDef trgTempl = DataWorkbenches.FindByName(srcTempl.Name);
                if (trgTempl == null)
                {
                    if (bSystem || srcTempl.IsPublic())
                    {
                        trgTempl = new DataWorkbenchDef();
                        // The copy goes through XML under the given tag. The new definition has an
                        // empty reference and Changed true, so the next save creates its row.
                        XmlSerializableUtils.Copy(srcTempl, "AlfaDataWorkbench", trgTempl);
                        trgTempl.Changed = true;
                        DataWorkbenches.Add(trgTempl);
                    }
                    continue;
                }

                if (bSystem || (trgTempl.IsPublic() && srcTempl.IsPublic()))
                {
                    XmlSerializableUtils.Copy(srcTempl, "AlfaDataWorkbench", trgTempl);
                    trgTempl.Changed = true;
                    continue;
                }
            }

            if (bReplace)
            {
                //Vymazat tie src ktore nie su v trg
                for (int i = DataWorkbenches.Count - 1; i >= 0; i--)
                {
                    // Example for a target name that is absent from the source: a system merge
                    // removes it when it is not public, while a non-system merge removes it only
                    // when it is public.
                    DataWorkbenchDef trgTempl = DataWorkbenches[i];
                    if (srcArray.Find(dw => trgTempl.Name == dw.Name) == null)
                    {
                        if ((bSystem && !trgTempl.IsPublic()) || (!bSystem && trgTempl.IsPublic()))
                        {
                            DataWorkbenches.RemoveAt(i);
                            // This class's RemoveObject queues the reference of a stored
                            // definition for deletion on the next save.
                            RemoveObject(trgTempl);
                        }
                    }
                }
            }

            if (updateInfo != null)
            {
                foreach (AlfaMMUpdateObjectInfo oInfo in updateInfo.GetInfos("WorkflowTemplate"))
                {
                    if (oInfo.Mode == AlfaMMUpdateObjectInfo.Modes.Delete)
                    {
                        // Delete entries are looked up by name through MS.DataWorkbenchManager,
                        // and only system merges or public definitions are removed.
                        DataWorkbenchDef foundDW = MS.DataWorkbenchManager.DataWorkbenches.FindByName(oInfo.Name);

                        if (foundDW != null && (bSystem || foundDW.IsPublic()))
                        {
                            // This calls the array's own RemoveObject rather than this class's
                            // RemoveObject, which is the one that adds references to
                            // RemovedObjects.
                            MS.DataWorkbenchManager.DataWorkbenches.RemoveObject(foundDW);
                            AlfaMMChangesTracker.LogObjectDeleted(foundDW);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies the same matching, replace and delete rules as the workbench overload, copying
        /// groups under the DataWorkbenchReportGroup tag.
        /// </summary>
        public void MergeContent(DataWorkbenchReportGroupDefArray srcArray, bool bReplace, bool bSystem, AlfaMMUpdateObjectInfoArray updateInfo = null)
        {
            for (int i = 0; i < srcArray.Count; i++)
            {
                DataWorkbenchReportGroupDef srcTempl = srcArray[i];
                DataWorkbenchReportGroupDef trgTempl = ReportGroups.FindByName(srcTempl.Name);
                if (trgTempl == null)
                {
                    if (bSystem || srcTempl.IsPublic())
                    {
                        trgTempl = new DataWorkbenchReportGroupDef();
                        XmlSerializableUtils.Copy(srcTempl, "DataWorkbenchReportGroup", trgTempl);
                        trgTempl.Changed = true;
                        ReportGroups.Add(trgTempl);
                    }
                    continue;
                }

                if (bSystem || (trgTempl.IsPublic() && srcTempl.IsPublic()))
                {
                    XmlSerializableUtils.Copy(srcTempl, "DataWorkbenchReportGroup", trgTempl);
                    trgTempl.Changed = true;
                    continue;
                }
            }

            if (bReplace)
            {
                //Vymazat tie src ktore nie su v trg
                for (int i = ReportGroups.Count - 1; i >= 0; i--)
                {
                    DataWorkbenchReportGroupDef trgTempl = ReportGroups[i];
                    if (srcArray.Find(dw => trgTempl.Name == dw.Name) == null)
                    {
                        if ((bSystem && !trgTempl.IsPublic()) || (!bSystem && trgTempl.IsPublic()))
                        {
                            ReportGroups.RemoveAt(i);
                            RemoveObject(trgTempl);
                        }
                    }
                }
            }

            if (updateInfo != null)
            {
                foreach (AlfaMMUpdateObjectInfo oInfo in updateInfo.GetInfos("DataWorkbenchReportGroup"))
                {
                    if (oInfo.Mode == AlfaMMUpdateObjectInfo.Modes.Delete)
                    {
                        DataWorkbenchReportGroupDef foundDWRG = MS.DataWorkbenchManager.ReportGroups.FindByName(oInfo.Name);

                        if (foundDWRG != null && (bSystem || foundDWRG.IsPublic()))
                        {
                            // As in the workbench overload, removal goes through the array's
                            // RemoveObject, not this class's RemoveObject.
                            MS.DataWorkbenchManager.ReportGroups.RemoveObject(foundDWRG);
                            AlfaMMChangesTracker.LogObjectDeleted(foundDWRG);
                        }
                    }
                }
            }
        }

		public const string CA_CR_DWBItem_NamePrefix = "DataWorkbench_i_";
		public const string CA_CR_DWBPrototype_NamePrefix = "DataWorkbench_c_";

		private const string DWUSAGE_CONFIG_PROP_NAME = "PRES_OBJ_CONFIG";
		private const string DWUSAGE_CLIENTSETTINGS_PROP_NAME = "CLIENTSIDESETTINGS";
		public const string CLASS_DWUSAGE_NAME = "ALFA_VIEW_CONFIG";

		public static string CHART_COUNT_COLUMN_NAME = "<Record Count>";

		public static string CHART_NAV_TO_COLUMN = "DwbNavToColumn";
		public static string ampToReplaceTag = "_amp_to_replace_";
	}
}
