/*
 * Loads custom relation and class entry definitions once per process from the
 * "CustomRelationsManager" XML object and serves them from static hashtables. It also builds data
 * sets of a base object's related objects. The first GetClassRelations call triggers loading under
 * a shared lock. GetClassEntry reads the same table without loading, so it returns null until some
 * GetClassRelations call has run. GetCustomRelationDataSet resolves the related class, then runs
 * the relation's query or expands the forward reference property, applying class entry show, sort
 * and alias settings.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    public class AlfaCustomRelationsManager
    {
        //class name -> TorlafenCustomRelationArray
        static Hashtable relations = new Hashtable();
        /// <summary>
        /// Maps class name to AlfaClassEntry; when a class name repeats, the first entry is kept.
        /// </summary>
        static Hashtable classEntries = new Hashtable();
        /// <summary>
        /// Set even when no XML definition exists, so a failed lookup is not retried.
        /// </summary>
        static bool bInitialized = false;
        private static readonly object LockObject = new object();

        private static void Init(AlfaModelSource aMS)
        {
            // Monitor locks are reentrant, so Init can take this lock again while
            // GetClassRelations already holds it on the same thread.
            lock (LockObject)
            {
                if (!bInitialized)
                {
                    Read(aMS);
                    bInitialized = true;
                }
            }
        }

        private static void Read(AlfaModelSource aMS)
        {
            AlfaXmlObject lXO = aMS.ViewManager.GetXmlObjectDef("CustomRelationsManager");
            if (lXO == null)
                return;
            string aXml = lXO.XmlDef;
            MemoryStream lMStream = null;
            StreamWriter lWriter = null;
            XmlTextReader lReader = null;
            try
            {
                lMStream = new MemoryStream();
                lWriter = new StreamWriter(lMStream);
                lWriter.Write(aXml);
                lWriter.Flush();
                lMStream.Position = 0;
                lReader = new XmlTextReader(lMStream);
                lReader.XmlResolver = null;
                while (lReader.Read())
                {
                    switch (lReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (lReader.Name == "CustomRelation")
                            {
                                AlfaCustomRelation lRel = new AlfaCustomRelation();
                                lRel.ReadXml(lReader);
                                // Relations whose class is not in the model are dropped. The break
                                // leaves the switch, which also skips the ClassEntry check for
                                // this element.
                                if (aMS.FindClassByName(lRel.ClassName) == null)
                                    break;
                                AlfaCustomRelationArray lRelArr = 
                                    (AlfaCustomRelationArray)relations[lRel.ClassName];
                                if (lRelArr == null)
                                {
                                    lRelArr = new AlfaCustomRelationArray();
                                    relations.Add(lRel.ClassName, lRelArr);
                                }
                                // A second relation with the same name for the same class is
                                // ignored, so the first definition wins.
                                if (lRelArr.FindByName(lRel.Name) == null)
                                    lRelArr.Add(lRel);
                            }
                            if (lReader.Name == "ClassEntry")
                            {
                                AlfaClassEntry lClassEntry = new AlfaClassEntry();
                                lClassEntry.ReadXml(lReader);
                                if (!classEntries.ContainsKey(lClassEntry.ClassName))
                                    classEntries.Add(lClassEntry.ClassName, lClassEntry);
                            }
                            break;
                        // Reading ends at the first end tag this loop reads. Later siblings load
                        // only if each ReadXml call consumes its own element's end tag.
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                if (lMStream != null)
                    lMStream.Close();
                if (lWriter != null)
                    lWriter.Close();
                if (lReader != null)
                    lReader.Close();
            }
        }

        public static AlfaCustomRelationArray GetClassRelations(AlfaModelSource aMS, string aClassName)
        {
            lock (LockObject)
            {
                Init(aMS);
                return (AlfaCustomRelationArray)relations[aClassName];
            }
        }
        public static AlfaClassEntry GetClassEntry(string aClassName)
        {
            lock (LockObject)
                return (AlfaClassEntry)classEntries[aClassName];
        }

        public static AlfaDataSet GetCustomRelationDataSet(AlfaModelSource ms, AlfaReference aBaseRef, AlfaCustomRelation aRel)
        {
            AlfaClass lBaseClass = ms.FindClassById(aBaseRef.ClassId);
            if (lBaseClass == null)
                return null;
            AlfaClass lRelClass = null;
            // A forward relation needs a public reference property with at least one type name,
            // and the related class comes from the first name. A backward relation takes its class
            // from aRel.TypeInfo. A relation with neither property gives null.
            if (aRel.Property != "")
            {
                AlfaProperty lProp = lBaseClass.GetProperty(aRel.Property);
                if (lProp == null || !lProp.IsPublic || 
                    lProp.Type != AlfaValueType.Reference || lProp.TypeInfo.Count == 0)
                    return null;
                lRelClass = ms.FindClassByName(lProp.TypeInfo[0]);
                if (lRelClass == null)
                    return null;
            }
            else if (aRel.BackProperty != "")
            {
                lRelClass = ms.FindClassByName(aRel.TypeInfo);
                if (lRelClass == null)
                    return null;
            }
            else
                return null;

            // A query takes precedence over the property. Text recognized as AQL goes to
            // GetDataSet; anything else goes to GetDataSetSql.
            if (aRel.Query != null)
            {
                string lQuery = AlfaSql.GetParametrizedSql(ms, aRel.Query.Query, 
                    aBaseRef, AlfaReference.Empty, null);
                if (AlfaSqlParser.IsAQL(lQuery))
                    return ms.GetDataSet(lQuery);
                else
                    return ms.GetDataSetSql(lQuery);
            }
            else if (aRel.Property != "")
            {
                AlfaRefCValue lValue = ms.GetRefCValue(aBaseRef, aRel.Property);
                if (lValue == null)
                    return null;
                AlfaRefArray lArr = lValue.GetReferences();
                // A null value or an empty reference list gives null rather than an empty data
                // set.
                if (lArr.Count == 0)
                    return null;
                AlfaClassEntry lEntry = AlfaCustomRelationsManager.GetClassEntry(lRelClass.Name);
                string lShowProps = aRel.ShowProps;
                // Whenever a class entry exists, its show and sort properties replace the
                // relation's own, even when the entry's values are empty.
                if (lEntry != null)
                    lShowProps = lEntry.ShowProps;
                string lSortProps = aRel.SortProps;
                if (lEntry != null)
                    lSortProps = lEntry.SortProps;
                AlfaDataSet lResult = ms.GetDataSet(lArr, lShowProps, lSortProps);
                lResult.Info = new AlfaDataSetInfo();
                lResult.Info.ShowRowNumbers = false;
                for (int ii = 0; ii < lResult.Columns.Count; ++ii)
                {
                    string lColName = lResult.Columns[ii];
                    if (lEntry != null)
                    {
                        string lAlias = lEntry.GetPropertyAlias(lColName);
                        // The alias replaces the column caption only when it is non-empty.
                        if (lAlias != "")
                            lColName = lAlias;
                    }
                    // The width is looked up with the original column name, not the alias.
                    int lColWidth = AlfaDataSet.GetDataSetColDefaultWidth(lRelClass, lResult.Columns[ii]);
                    lResult.Info.CreateColInfo(lColName, ii, lColWidth);
                }
                return lResult;
            }
            // Backward relations without a query reach this point and return null.
            return null;
        }
    }
}
