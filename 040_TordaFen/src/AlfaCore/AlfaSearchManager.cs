/*
 * Keeps the named full-text search groups read from the model's "SearchManager" XML definition,
 * and uses them to build, query, delete and render per-group index directories. Init clears and
 * refills the groups table through ReadDefinition and ReadXml, and asks every group to rescan its
 * queries. It then prunes ALFA_TEXTSEARCH records whose NAME no longer matches a group.
 * CreateGroupIndex, DeleteTextSearchIndex and SearchGroup each resolve a directory through
 * GetIndexDir, which depends on GetDataCulture. The writing paths hold a process-wide
 * per-directory lock through EnterWrite and ExitWrite. GetDocumentHtml turns one search hit into
 * an HTML page, with HighlightText marking the found words.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

using QuanoLix;
using QuanoLix.Utilities;
using System.Net;

namespace AlfaCore
{
    public class AlfaSearchManager
    {
        /// <summary>
        /// Reset to false at the start of ReadXml and after a parse failure in ReadDefinition, so
        /// only an Active attribute in the current definition turns search on.
        /// </summary>
        private bool bActive;
        /// <summary>
        /// Unlike bActive, ReadXml does not reset this flag, so a definition without an
        /// AutoWildCard attribute keeps the previous value.
        /// </summary>
        private bool bAutoWildCard;
        /// <summary>
        /// Default 1000; ReadXml replaces any parsed value outside 1..50000 with 10000.
        /// </summary>
        private int highlightCount = 1000;
        /// <summary>
        /// Maps each group name to its SearchGroup. Hashtable enumeration order is not defined, so
        /// the name lists built from it come back in no set order.
        /// </summary>
        Hashtable groups = new Hashtable();
        /// <summary>
        /// Passed as the result limit to every AlfaSearchEngine.Search call; nothing in this class
        /// changes it.
        /// </summary>
        private int _objectCount = 100;

        /// <summary>
        /// Default 1033, replaced by the Language attribute when it parses as a 16-bit integer.
        /// </summary>
        private int language = 1033;

        public AlfaSearchManager()
        {
        }

        public bool IsActive { get => bActive; set => bActive = value; }
        public bool AutoWildCard { get => bAutoWildCard; set => bAutoWildCard = value; }

        /// <summary>
        /// Wraps the text in asterisks only when auto wildcard is on, the text is non-empty and it
        /// has no asterisk yet. For example, "pump" becomes "*pump*", while "pu*mp" and null are
        /// returned unchanged.
        /// </summary>
        public string GetSearchStringWithAutoWildCard(string aSearchString)
        {
            string ret = aSearchString;

            if(bAutoWildCard && !String.IsNullOrEmpty(aSearchString) && aSearchString.IndexOf("*") == -1)
            {
                ret = "*" + aSearchString + "*";
            }

            return ret;
        }

        public int HighlightCount { get => highlightCount; set => highlightCount = value; }
        public int Language { get => language; set => language = value; }

        /// <summary>
        /// Reloads the group definitions and rebuilds each group's queries. Stale index records are
        /// pruned at once, except under a web model source. There the prune runs from the finally
        /// block, and only when the caller forces it. Neither prune runs after a failed parse.
        /// </summary>
        public void Init(AlfaModelSource aMS, bool bForceRescanSearchManager = false)
        {
            // True only while the prune in the finally block is still due. It is cleared when the
            // parse failed, when the prune already ran in the try block, or when an exception
            // escapes.
            bool bRescanManager = bForceRescanSearchManager;
            try
            {
                // ReadXml clears the table too, but clearing here also covers a missing or empty
                // definition, which never reaches ReadXml and so leaves no groups.
                groups.Clear();
                // A definition that fails to parse must not prune index records against its partly
                // read groups, so neither prune runs after it.
                bool bDefinitionRead = ReadDefinition(aMS);
                bRescanManager &= bDefinitionRead;
                // Runs even after a failed parse, on whatever groups were read before the failure.
                RescanGroups(aMS);

                // With no groups, for example after a missing definition, the prune below deletes
                // every ALFA_TEXTSEARCH record of the current data culture, because no NAME
                // matches.
                if (bDefinitionRead && aMS as AlfaWebModelSource == null)
                {
                    RescanSearchManager(aMS);
                    // Clearing the flag stops the finally block from pruning a second time.
                    bRescanManager = false;
                }
            }
            catch (Exception)
            {
                // Any exception, including one from RescanGroups, cancels the deferred prune
                // before it is rethrown.
                bRescanManager = false;
                throw;
            }
            finally
            {
                if (bRescanManager)
                {
                    RescanSearchManager(aMS);
                }
            }
        }

        /// <summary>
        /// Reads the NAME of every ALFA_TEXTSEARCH record of the current data culture and deletes
        /// each record whose NAME is not a current group name. A failed delete is logged and the
        /// loop goes on. Failures outside the loop are logged and swallowed, so no exception leaves
        /// this method.
        /// </summary>
        public void RescanSearchManager(AlfaModelSource aMS)
        {
            try
            {
                int nDataCulture = GetDataCulture(aMS);
                AlfaStrArray aSg = GetSearchGroupNames();
                AlfaSql sql = new AlfaSql("ALFA_TEXTSEARCH", "NAME");
                sql.Where = " CULTURE = " + nDataCulture.ToString();
                AlfaDataSet ads = aMS.GetDataSet(sql);

                for (int i = 0; i < ads.Count; i++)
                {
                    string sg = ads.GetString(i,"NAME");
                    if(aSg.IndexOf(sg) == -1)
                    {
                        // The lock key is the group's directory for an empty base reference, so
                        // this delete waits for a CreateGroupIndex or DeleteTextSearchIndex
                        // running on that same directory. Object-based index directories carry a
                        // base-reference suffix and so use other keys.
                        string sXdir = GetIndexDir(aMS, sg, AlfaReference.Empty);
                        EnterWrite(sXdir);
                        try
                        {
                            AlfaDeleteSql delSql = new AlfaDeleteSql("ALFA_TEXTSEARCH");
                            // Deletes by the record's reference string rather than by NAME. The
                            // last argument passes whether the database is outside a transaction.
                            delSql.Where = " (AND RefStr = '" + ads[i].Reference?.ToString() + "' CULTURE = " + nDataCulture.ToString() + ")";
                            aMS.ExecuteCommandSqlDirect(delSql, !aMS.DB.IsInTransaction);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                        }
                        finally
                        {
                            ExitWrite(sXdir);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// Calls each group's RescanQueries in hashtable order. The first exception stops the loop
        /// and propagates to Init.
        /// </summary>
        void RescanGroups(AlfaModelSource aMS)
        {
            IDictionaryEnumerator e = groups.GetEnumerator();
            while (e.MoveNext())
            {
                SearchGroup sg = (SearchGroup)e.Value;
                sg.RescanQueries(aMS);
            }
        }


        /// <summary>
        /// Reads the names from the group objects, which match the keys because ReadXml stores each
        /// group under its own Name.
        /// </summary>
        public AlfaStrArray GetSearchGroupNames()
        {
            AlfaStrArray ret = new AlfaStrArray();
            IDictionaryEnumerator e = groups.GetEnumerator();
            while (e.MoveNext())
            {
                SearchGroup sg = (SearchGroup)e.Value;
                ret.Add(sg.Name);
            }
            return ret;
        }

        /// <summary>
        /// A group of the given type is kept when the profile name is empty or the group lists no
        /// profiles. Otherwise it must list the profile: a group with profiles {"A"} is dropped for
        /// "B" but kept for "".
        /// </summary>
        public AlfaStrArray GetSearchGroupNamesByType(string aType, string aProfileName)
        {
            AlfaStrArray ret = new AlfaStrArray();
            IDictionaryEnumerator e = groups.GetEnumerator();
            while (e.MoveNext())
            {
                SearchGroup sg = (SearchGroup)e.Value;
                if (sg.Type == aType)
                {
                    if (aProfileName != "" && sg.Profiles.Count > 0)
                    {
                        if (!sg.Profiles.Contains(aProfileName))
                            continue;
                    }

                    ret.Add(sg.Name);
                }
            }
            return ret;
        }

        public AlfaStrArray GetSqlSearchGroupNames(string aClassName, string aProfileName)
        {
            string sStereotype = "";
            string sClassName = AlfaClass.ParseClassName(aClassName, ref sStereotype);
            AlfaStrArray ret = GetSearchGroupNamesByType("Sql", aProfileName);
            // Walks backwards so that RemoveAt(i) only shifts entries already checked.
            for (int i = ret.Count - 1; i >= 0; i--)
            {
                SearchGroup sg = GetSearchGroup(ret[i]);
                if (sg == null)
                {
                    ret.RemoveAt(i); continue;
                }

                // With an empty class name every Sql group stays. Otherwise a group stays if it
                // has a search entry or a class entry for either the full name or the name
                // returned by ParseClassName.
                if (aClassName != "")
                {
                    if (sg.GetSearchEntryByClassName(aClassName) == null && 
                        sg.GetSearchEntryByClassName(sClassName) == null &&
                        sg.GetClassEntry(aClassName) == null &&
                        sg.GetClassEntry(sClassName) == null)
                    {
                        ret.RemoveAt(i);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Keeps the Object-type groups whose BaseClass equals the instance's class name or its
        /// class-and-stereotype name. An unresolved reference gives an empty list.
        /// </summary>
        public AlfaStrArray GetSearchGroupNamesByObject(AlfaModelSource aMS, AlfaReference anObjRef, string aProfileName)
        {

            AlfaInstance objInst = aMS.GetInstance(anObjRef);

            if (objInst == null)
            {
                return new AlfaStrArray();
            }

            string sFullClassName = objInst.ClassAndStereotypeName;

            AlfaStrArray ret = GetSearchGroupNamesByType("Object", aProfileName);

            for (int i = ret.Count - 1; i >= 0; i--)
            {
                SearchGroup sg = GetSearchGroup(ret[i]);
                if (sg == null)
                {
                    ret.RemoveAt(i); continue;
                }

                if (sg.BaseClass != objInst.Class.Name && sg.BaseClass != sFullClassName)
                {
                    ret.RemoveAt(i); continue;
                }
            }
            return ret;
        }

        /// <summary>
        /// The Hashtable indexer gives null for an unknown name, so callers check for null rather
        /// than catch.
        /// </summary>
        public SearchGroup GetSearchGroup(string aGroupName)
        {
            return (SearchGroup)groups[aGroupName];
        }

        /// <summary>
        /// Parses the "SearchManager" XML definition. A missing or empty definition returns without
        /// touching the flags. A parse error logs, deactivates search and returns false, keeping any
        /// groups read before the failure.
        /// </summary>
        bool ReadDefinition(AlfaModelSource aMS)
        {
            // The definition text is written into this stream as UTF-8 and read back by the XML
            // reader. The finally block closes the stream on every path.
            MemoryStream ms = new MemoryStream();
            try
            {
                AlfaXmlObject searchDef = aMS.ViewManager.GetXmlObjectDef("SearchManager");

                if (searchDef == null)
                {
                    // A missing definition counts as success, so Init still prunes against the now
                    // empty group table.
                    return true;
                }
                string sDef = searchDef.XmlDef;
                if (sDef.IsEmptyOrNull())
                {
                    return true;
                }

                StreamWriter sw = new StreamWriter(ms, Encoding.UTF8);
                sw.Write(sDef);
                sw.Flush();
                // Rewinds the stream after writing, so that the reader starts at the first byte.
                ms.Position = 0;

                XmlTextReader reader = new XmlTextReader(ms);
                // With no resolver, external DTDs and entities referenced by the definition are
                // not fetched.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Only a SearchManager element is handed to ReadXml. A second such
                            // element would clear the groups read from the first.
                            if (reader.Name == "SearchManager")
                            {
                                ReadXml(reader);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                bActive = false;
                return false;
            }
            finally
            {
                if (ms != null)
                    ms.Close();
            }
            return true;
        }

        /// <summary>
        /// Expects the reader on the SearchManager element. Groups and bActive are reset, while the
        /// other settings keep their values when their attribute is absent or fails to parse; each
        /// parse error is only logged.
        /// </summary>
        void ReadXml(XmlTextReader reader)
        {
            groups.Clear();
            bActive = false;

            //cod for handling of attributes
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "Active":
                        try
                        {
                            bActive = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
                        }
                        break;
                    case "AutoWildCard":
                        try
                        {
                            bAutoWildCard = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
                        }
                        break;
                    case "HighlightCount":
                        try
                        {
                            highlightCount = int.Parse(reader.Value);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
                        }

                        // Runs even after a failed parse, so the kept value is range-checked too.
                        // For example, "0" or "60000" both end as 10000.
                        if( highlightCount <= 0 || highlightCount > 50000)
                        {
                            highlightCount = 10000;
                        }
                        break;
                    case "Language":
                        try
                        {
                            // Values beyond the Int16 range fail here and leave the previous
                            // language in place.
                            language = XmlConvert.ToInt16(reader.Value);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
                        }
                        break;
                }
            }

            // Returns from the last attribute to the element, so IsEmptyElement and the loop below
            // see the element itself. An empty <SearchManager/> yields no groups.
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;

            // The first pass sees the SearchManager element itself and skips it. The first
            // EndElement this loop meets ends the read, so where SearchGroup.ReadXml leaves the
            // reader decides which end tag that is.
            do
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "SearchGroup")
                        {
                            SearchGroup sg = new SearchGroup();
                            sg.ReadXml(reader);
                            // A duplicate name throws up to ReadDefinition, which logs it,
                            // deactivates search and returns false; groups read before the
                            // duplicate stay in the table.
                            if (groups[sg.Name] != null)
                            {
                                throw new AlfaSolutionException(String.Format(Tr.Translate("The search group {0} already exists."), sg.Name));
                            }
                            groups.Add(sg.Name, sg);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            } while (reader.Read());
        }

        /// <summary>
        /// Uses an empty base reference, which the overload below accepts only for Sql-type groups.
        /// </summary>
        public void CreateGroupIndex(AlfaModelSource aMS, string aGroupName)
        {
            CreateGroupIndex(aMS, aGroupName, AlfaReference.Empty);
        }
        
        /// <summary>
        /// Rebuilds one index from scratch under the directory lock. It deletes and recreates the
        /// directory, feeds each non-empty query result to the engine, indexes, then stamps the
        /// ALFA_TEXTSEARCH record. With no queries it returns right after recreating the directory,
        /// leaving it empty and the record untouched.
        /// </summary>
        public void CreateGroupIndex(AlfaModelSource aMS, string aGroupName, AlfaReference aBaseRef)
        {
            SearchGroup sg = GetSearchGroup(aGroupName);
            if (sg == null)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot find the search group definition {0}"), aGroupName));
            }

            // Only Sql-type groups may be indexed without a base reference; any other type needs
            // the object the index belongs to.
            if (sg.Type != "Sql" && aBaseRef.IsEmpty)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("The group definition {0} is object-based but the base reference is empty."), aGroupName));
            }

            sg.InitCodeExecutor(aMS.AssemblyManager);
            sg.BaseReference = aBaseRef;
            
            string sIndexDir = GetIndexDir(aMS, aGroupName, aBaseRef);
            EnterWrite(sIndexDir);
            bool bCreateIndex = true;
            try
            {
                DirectoryInfo di = new DirectoryInfo(sIndexDir);
                if (di.Exists)
                {
                    // Deleting recursively first means no files from an earlier build remain in
                    // the new index.
                    di.Delete(true);
                }
                di.Create();

                AlfaStrArray aSqlQueries = sg.GetSearchQueries();
                if (aSqlQueries.Count == 0) return;
                AlfaSearchEngine aSE = new AlfaSearchEngine(aMS);
                aSE.IndexDir = sIndexDir;

                for (int i = 0; i < aSqlQueries.Count; i++)
                {
                    AlfaDataSet ads = sg.GetIndexObjectsDataSet(aMS, aSqlQueries[i]);
                    // Set again after each fetch, so that every query starts with the group's
                    // BaseReference equal to aBaseRef, whatever the fetch left in it.
                    sg.BaseReference = aBaseRef;
                    if (AlfaDataSet.IsNullOrEmpty(ads)) continue;

                    aSE.CreateIndex(ads, bCreateIndex);
                    // The first non-empty dataset creates the index and later ones add to it. If
                    // every dataset is empty, CreateIndex never runs, but PerformIndexing still
                    // does.
                    bCreateIndex = false;
                }
                aSE.PerformIndexing();
                // Reached only when indexing did not throw, so LAST_UPDATE is stamped only after a
                // complete build.
                CreateUpdateIndexInstance(aMS, aGroupName, aBaseRef);
            }
            finally
            {
                ExitWrite(sIndexDir);
            }
        }

        /// <summary>
        /// Finds the ALFA_TEXTSEARCH record for the group, culture and base reference, creating one
        /// when none exists, and sets LAST_UPDATE to the current time inside an in-memory
        /// transaction.
        /// </summary>
        void CreateUpdateIndexInstance(AlfaModelSource aMS, string aGroupName, AlfaReference aBaseRef)
        {
            string sClassName = "ALFA_TEXTSEARCH";
            AlfaClass aClass = aMS.FindClassByName(sClassName);
            if (aClass == null)
            {
                throw new AlfaSolutionException(String.Format(Tr.Translate("The class {0} has not been found."), sClassName));
            }

            int nDataCulture = GetDataCulture(aMS);

            AlfaSql sql = new AlfaSql(sClassName, "NAME,TYPE,OBJECT,LAST_UPDATE");
            if (aBaseRef.IsEmpty)
            {
                // Single quotes in the group name are doubled for the query text, so O'Neil
                // becomes O''Neil.
                sql.Where = "(AND NAME = '" + aGroupName.Replace("'", "''") + "' OBJECT IS NULL CULTURE = " + nDataCulture.ToString() + ")";
            }
            else
            {
                sql.Where = "(AND NAME = '" + aGroupName.Replace("'", "''") + "' OBJECT CONTAINS '" + aBaseRef + "' CULTURE = " + nDataCulture.ToString() + ")";
            }
            AlfaDataSet ads = aMS.GetDataSet(sql);


            aMS.StartInMemoryTransaction(true);
            // Becomes true only after every step succeeds, so a throw ends the transaction with
            // false.
            bool bCommit = false;
            try
            {
                AlfaInstance aInst = null;
                if (ads.Count == 0)
                {
                    aInst = aMS.CreateInstance(aClass);
                    if (aInst == null)
                    {
                        throw new AlfaSolutionException(String.Format(Tr.Translate("Cannot create {0} instance."), sClassName));
                    }
                    aInst.PutValue("NAME", aGroupName);
                    if (aBaseRef.IsEmpty)
                    {
                        aInst.PutValue("TYPE", "Sql");
                    }
                    else
                    {
                        aInst.PutValue("TYPE", "Object");
                        aInst.PutValue("OBJECT", aBaseRef);
                    }
                    aInst.PutValue("CULTURE", nDataCulture);
                }
                else
                {
                    // When several records match, only the first one is updated.
                    AlfaInstRef insRef = new AlfaInstRef(ads[0].Reference);
                    aMS.GetInstanceForUpdate(insRef);
                    if (insRef.Instance == null)
                    {
                        throw new AlfaSolutionException(String.Format(Tr.Translate("Cannot get the {0} instance for update"), sClassName));
                    }
                    aInst = insRef.Instance;
                }
                aInst.PutValue("LAST_UPDATE", DateTime.Now);
                bCommit = true;
            }
            finally
            {
                aMS.EndInMemoryTransaction(bCommit, false);
            }
        }

        /// <summary>
        /// Deletes the group's records for this culture and base reference, then its index
        /// directory, all under the directory lock. If the record delete throws, the directory is
        /// left in place.
        /// </summary>
        public void DeleteTextSearchIndex(AlfaModelSource aMS, string aGroupName, AlfaReference aBaseRef)
        {
            string sIndexDir = GetIndexDir(aMS, aGroupName, aBaseRef);
            EnterWrite(sIndexDir);
            try
            {
                int nDataCulture = GetDataCulture(aMS);
                AlfaDeleteSql sql = new AlfaDeleteSql("ALFA_TEXTSEARCH");
                if (!aBaseRef.IsEmpty)
                {
                    sql.Where = "(AND NAME = '" + aGroupName.Replace("'", "''") + "' OBJECT CONTAINS '" + aBaseRef + "'  CULTURE = " + nDataCulture.ToString() + ")";
                }
                else
                {
                    sql.Where = "(AND NAME = '" + aGroupName.Replace("'", "''") + "' OBJECT IS NULL CULTURE = " + nDataCulture.ToString() + ")";
                }

                aMS.ExecuteCommandSqlDirect(sql);
                DirectoryInfo di = new DirectoryInfo(sIndexDir);
                if (di.Exists)
                {
                    di.Delete(true);
                }
            }
            finally
            {
                ExitWrite(sIndexDir);
            }
        }
        /// <summary>
        /// Static, so it is shared by every instance in the process. The key is an index directory
        /// path; the value -1 is only a marker, since only the presence of the key matters.
        /// </summary>
        internal static Hashtable locks = new Hashtable();
        /// <summary>
        /// Guards every read and write of locks.
        /// </summary>
        internal static readonly object LockObject = new object();

        /// <summary>
        /// Builds root + [culture + "\"] + sanitized group name + ["_" + base reference]. For
        /// example, "My Group.v2" with the default culture and no base reference gives root +
        /// "My_Group_v2". Under another culture N it gives root + "N\My_Group_v2".
        /// </summary>
        public string GetIndexDir(AlfaModelSource aMS, string aGroupName, AlfaReference aBaseRef)
        {
            aGroupName = aGroupName.Replace(" ", "_");
            aGroupName = aGroupName.Replace("\\", "_");
            aGroupName = aGroupName.Replace("/", "_");
            aGroupName = aGroupName.Replace("%", "_");
            aGroupName = aGroupName.Replace("?", "_");
            aGroupName = aGroupName.Replace("~", "_");
            aGroupName = aGroupName.Replace("<", "_");
            aGroupName = aGroupName.Replace(">", "_");
            aGroupName = aGroupName.Replace(".", "_");
            aGroupName = aGroupName.Replace(",", "_");
            aGroupName = aGroupName.Replace(":", "_");
            aGroupName = aGroupName.Replace("\"", "_");


            string ret = aMS.GetSearchIndexDir();
            
            // A root shorter than two characters throws. A root without a trailing slash or
            // backslash gets a backslash.
            if(ret != "" && ret.Length >= 2)
            {
                if (ret[ret.Length - 1] != '\\' && ret[ret.Length - 1] != '/')
                {
                    ret = ret + "\\";
                }
            }else
            {
                throw new AlfaSolutionException(Tr.Translate("Full-text search index directory does not exist."));
            }

            int nDataCulture = GetDataCulture(aMS);

            // The default culture's index sits directly under the root; every other culture gets
            // its own subfolder.
            if(nDataCulture != aMS.MultiCultureManager.DefaultCulture.BaseCulture)
            {
                ret = ret + nDataCulture.ToString() + "\\";
            }
            
            ret += aGroupName;

            if (!aBaseRef.IsEmpty)
            {
                // Only the group name goes through the replacements above; the base reference text
                // is appended as its ToString gives it.
                ret = ret + "_" + aBaseRef;
            }

            return ret;
        }

        /// <summary>
        /// An invariant data culture maps to the default culture's base culture, so invariant and
        /// default data share the same records and directories. The initial value is always
        /// overwritten.
        /// </summary>
        public static int GetDataCulture(AlfaModelSource aMS)
        {
            int nRet = System.Globalization.CultureInfo.InvariantCulture.LCID;

            if (aMS.DataCulture == System.Globalization.CultureInfo.InvariantCulture.LCID)
            {                
                nRet = aMS.MultiCultureManager.DefaultCulture.BaseCulture;
            }
            else
            {
                nRet = aMS.DataCulture;
            }

            return nRet;
        }

        public AlfaSearchResult SearchGroup(AlfaModelSource aMS, string aGroupName, string aQueryText, int aMandateMask, int aFuzziness)
        {
            return SearchGroup(aMS, aGroupName, aQueryText, AlfaReference.Empty, aMandateMask, aFuzziness);
        }
        
        /// <summary>
        /// Searches an existing index without taking the directory lock. The query is trimmed and
        /// loses leading '*', '~' and '?'; for example "  *~pump " becomes "pump", while trailing
        /// wildcards such as "pu*" stay.
        /// </summary>
        public AlfaSearchResult SearchGroup(AlfaModelSource aMS, string aGroupName, string aQueryText, AlfaReference aBaseRef, int aMandateMask, int aFuzziness)
        {
            SearchGroup aSearchGroup = GetSearchGroup(aGroupName);

            if (aSearchGroup == null)
            {
                throw new AlfaSolutionException(String.Format(Tr.Translate("The search group {0} does not exist."), aGroupName));
            }

            aSearchGroup.InitCodeExecutor(aMS.AssemblyManager);

            char[] trimChars = { '*', '~', '?' };
            aQueryText = aQueryText.Trim();
            aQueryText = aQueryText.TrimStart(trimChars);
            aQueryText = aQueryText.Trim();

            string sIndexDir = GetIndexDir(aMS, aGroupName, aBaseRef);
            DirectoryInfo di = new DirectoryInfo(sIndexDir);
            // A search on a group that was never indexed, or whose index was deleted, throws
            // instead of returning an empty result.
            if(!di.Exists)
            {
                throw new AlfaSolutionException(String.Format(Tr.Translate("The index for the search group {0} does not exist."), aGroupName));
            }
            AlfaSearchEngine aSE = new AlfaSearchEngine(aMS)
            {
                IndexDir = sIndexDir,
                Fuzziness = aFuzziness
            };

            return aSE.Search(aGroupName, aMandateMask, aQueryText, _objectCount);
        }

        /// <summary>
        /// Builds an HTML page for hit iPos. The heading is the class caption plus the highlighted
        /// native image. The body lists highlighted property values of the live object, or, when
        /// none are available, the hit's stored TEXT.
        /// </summary>
        public string GetDocumentHtml(AlfaModelSource aMS, AlfaSearchResult aRes, int iPos)
        {
            SearchGroup aSearchGroup = GetSearchGroup(aRes.SearchGroup);
            if (aSearchGroup == null)
            {
                throw new IndexOutOfRangeException(Tr.Translate("Cannot find the search group."));
            }

            if (aRes.Count == 0)
            {
                throw new AlfaSolutionException(Tr.Translate("Search result is empty"));
            }
        
            if (iPos < 0 || iPos >= aRes.Count)
            {
                throw new IndexOutOfRangeException(Tr.Translate("Index is out of range of search result."));
            }            

            AlfaReference aRef = aRes.DataSet[iPos].Reference;

            AlfaClass aClass = aMS.FindClassById(aRef.ClassId);
            string sClassName = "";
            if (aClass != null) sClassName = aClass.Name;



            string sImage = aRes.DataSet.GetString(iPos, "IMAGE");
            string sImageNative = aRes.DataSet.GetString(iPos, "IMAGE_NATIVE");
            // Set by highlighting IMAGE. The native image is highlighted only when IMAGE contained
            // a found word, and that result seeds bFoundDB.
            bool bMustCompareImages = false;
            sImage = System.Net.WebUtility.HtmlEncode(sImage);
            sImage = HighlightText(aRes, sImage, ref bMustCompareImages);

            bool bFoundDB = false;

            sImageNative = System.Net.WebUtility.HtmlEncode(sImageNative);
            if (bMustCompareImages)
            {
                sImageNative = HighlightText(aRes, sImageNative, ref bFoundDB);
            }

            string sObject = "";
            IAlfaClassEntry classEntry = aSearchGroup.GetClassEntry(sClassName);
            if (classEntry == null) classEntry = aSearchGroup.GetSearchEntryByClassName(sClassName);

            // The column order of this dataset decides the order of the listed properties.
            AlfaDataSet aDs = aSearchGroup.GetObjectProperties(aMS, classEntry, aRef);

            if (!AlfaDataSet.IsNullOrEmpty(aDs))
            {
                AlfaStrArray arSp = new AlfaStrArray();

                if (classEntry != null)
                {
                    arSp = new AlfaStrArray(classEntry.ShowProps, ",");
                    arSp.RemovePrefix(sClassName + ".");
                }

                for (int ic = 0; ic < aDs.Columns.Count; ic++)
                {
                    string sProp = aDs.Columns[ic];

                    //attributes can become obsolete during execution of the program
                    //in this case we ignore their value which is not up to date
                    AlfaValue aVal = aDs[0][ic];
                    try
                    {
                        AlfaInstance aInstProp = aMS.GetInstance(aRef);
                        if (aInstProp != null)
                        {
                            // Prefers the current value of the instance when the property still
                            // exists on its class, and falls back to the value in the dataset
                            // otherwise or on any exception.
                            if (aInstProp.Class.GlobalProperties.Contains(sProp))
                            {
                                aVal = aInstProp.GetValue(sProp);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        aVal = aDs[0][ic];
                    }


                    string sVal = aVal.ToString();

                    // Under any other data culture, only a defined translation for that culture is
                    // shown. A value with no translation becomes empty and is skipped.
                    if (aMS.DataCulture != 127 &&
                       aMS.DataCulture != aMS.MultiCultureManager.DefaultCulture.BaseCulture)
                    {
                        sVal = "";
                        AlfaTrValue aTrVal = aVal.GetTranslation(aMS.DataCulture);
                        if (aTrVal != null && aTrVal.Defined())
                        {
                            sVal = aTrVal.Datum;
                        }
                    }

                    if (sVal == "") continue;

                    sVal = System.Net.WebUtility.HtmlEncode(sVal);
                    bool bpresent = false;
                    sVal = HighlightText(aRes, sVal, ref bpresent);
                    if(bpresent) bFoundDB = true;

                    // A property is listed when its value contains a found word or it is named in
                    // ShowProps, with the "ClassName." prefix removed. A found property's heading
                    // uses its translated caption rather than its raw name.
                    if (bpresent || arSp.Contains(sProp))
                    {
                        if (aClass != null)
                        {
                            AlfaProperty prop = aClass.GetProperty(sProp);
                            if (prop != null)
                            {
                                sProp = Tr.TranslateMM(aClass.GetPropertyCaption(prop, true));
                            }
                        }

                        sProp = System.Net.WebUtility.HtmlEncode(sProp);
                        sObject = sObject + "<span><B>" + sProp + "</B></span><br/>" + sVal + "<br/><br/>";
                    }
                }

                // No found word in the native image or in any property value means the stored
                // index no longer matches the data, so a red notice heads the page.
                if(!bFoundDB)
                {
                    //Search index not up-to-date. Not a match found in DB.
                    string sMsg = Tr.Translate("The search index is not up-to-date. No match has been found in the database.");
                    sObject = "<span style=\"color:red;\">" + sMsg + "</span><br/><br/>" + sObject;
                }
            }
            else
            {
                sObject = aRes.DataSet.GetString(iPos, "TEXT");
                sObject = System.Net.WebUtility.HtmlEncode(sObject);
                // Drops the native image from the start of TEXT, since it already appears in the
                // heading.
                if(sObject.IndexOf(sImageNative) == 0)
                {
                    sObject = sObject.Remove(0, sImageNative.Length);
                }
                sObject = HighlightText(aRes, sObject, ref bFoundDB);
            }
            // Without a resolved class the heading still starts with ": " before the image.
            sObject = "<html>\r\n<body>\r\n<p class='text'><b>" + (aClass != null ? Tr.TranslateMM(aClass.Caption) : "") + ": " + sImageNative + "</b></p><p class='text'>" + sObject + "</p></body>\r\n</html>";
            return sObject;
        }

        /// <summary>
        /// bFound reports whether any found word occurs in the text. Words are HTML-encoded so they
        /// match the already encoded text.
        /// </summary>
        public static string HighlightText(AlfaSearchResult aRes, string aText, ref bool bFound)
        {
            bFound = false;

            string strBoldOn = "<span style=\"background-color:LemonChiffon;\"><B>";
            string strBoldOff = "</B></span>";

            TxtSrchNode tn = new TxtSrchNode(aText);
            for (int i = 0; i < aRes.FoundWords.Count; i++)
            {
                string sWord = aRes.FoundWords[i];
                sWord = System.Net.WebUtility.HtmlEncode(sWord);

                bool bFoundCurr = false;
                // FindWord's return value is compared with the result's HighlightCount; once it
                // reaches that count, the remaining words are not searched.
                int hcount = TxtSrchNode.FindWord(tn, sWord, aRes.HighlightCount, ref bFoundCurr);
                if(bFoundCurr)
                {
                    bFound = true;
                }
                // Rewinds to the head node, so the next word and the final walk both start from
                // the beginning of the text.
                tn = TxtSrchNode.GetFirstNode(tn);
                if (hcount >= aRes.HighlightCount)
                    break;
            }

            AlfaStrArray aHL = new AlfaStrArray(1000);
            aText = "";
            while (tn != null)
            {
                if (tn.IsWord)
                {
                    aText = aText + strBoldOn + tn.Text + strBoldOff;
                }
                else
                {
                    aText += tn.Text;
                }
                tn = tn.Next;

                // Text is gathered in pieces of at least 20000 characters, or whatever remains at
                // the end. Each piece then gets its newlines turned into HTML breaks and is
                // appended back.
                if(aText.Length >= 20000 || tn == null)
                {
                    aHL.Add(aText);
                    aText = "";
                }
            }

            for (int i = 0; i < aHL.Count; i++)
            {
                aText += Utils.ReplaceNewLinesWithHtmlBreaks(aHL[i]);
            }
            return aText;
        }

        /// <summary>
        /// Polls every 200 ms until no one holds the key, then claims it; there is no timeout. Keys
        /// match only as exact strings. Every call must be paired with ExitWrite in a finally, as
        /// the callers here do, because a key entered twice without an exit is never free.
        /// </summary>
        public static void EnterWrite(string aKey)
        {
            while (true)
            {
                lock (LockObject)
                {
                    if (!locks.ContainsKey(aKey))
                    {
                        locks.Add(aKey, -1);
                        break;
                    }
                }
                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Hashtable.Remove does nothing for an absent key, so an extra exit has no effect.
        /// </summary>
        public static void ExitWrite(string aKey)
        {
            lock (LockObject)
            {
                locks.Remove(aKey);
            }
        }

        /// <summary>
        /// Returns the ALFA_TEXTSEARCH records of the current data culture for every group: those
        /// with no OBJECT for an empty base reference, otherwise those whose OBJECT contains the
        /// reference.
        /// </summary>
        public AlfaDataSet GetQueryInstances(AlfaModelSource aMS, AlfaReference aBaseRef)
        {
            string sClassName = "ALFA_TEXTSEARCH";
            AlfaClass aClass = aMS.FindClassByName(sClassName);
            if (aClass == null)
            {
                throw new AlfaSolutionException(String.Format(Tr.Translate("The class {0} has not been found."), sClassName));
            }

            int nDataCulture = GetDataCulture(aMS);

            AlfaSql sql = new AlfaSql(sClassName, "NAME,TYPE,OBJECT,LAST_UPDATE");

            if (aBaseRef.IsEmpty)
            {
                sql.Where = "(AND OBJECT IS NULL CULTURE = " + nDataCulture.ToString() + ") ";
            }
            else
            {
                sql.Where = "(AND OBJECT CONTAINS '" + aBaseRef + "'  CULTURE = " + nDataCulture.ToString() + ")";
            }

            return aMS.GetDataSet(sql);
        }
    }
}
