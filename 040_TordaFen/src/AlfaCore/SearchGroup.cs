using System;
using System.Collections.Generic;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// A full-text search group of the search manager definition. A group of type "Sql" indexes
    /// the objects its queries return; a group of type "Object" indexes, per object of its base
    /// class, the objects its queries return for that object (the base reference).
    /// </summary>
    public partial class SearchGroup : AlfaCodeHandler
    {
        public const string XMLTAG = "SearchGroup";

        private string name = "";
        private string type = "Sql";
        private string baseClass = "";
        private AlfaStrArray profiles = new AlfaStrArray();
        private AlfaReference baseReference = AlfaReference.Empty;
        private List<AlfaSearchEntry> searchEntries = new List<AlfaSearchEntry>();
        private AlfaClassEntryArray classEntries = new AlfaClassEntryArray();

        public SearchGroup()
        {
        }

        /// <summary>
        /// Unique name of the group; it also names the index directory.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// "Sql" or "Object".
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Class (optionally with stereotype) whose objects own an index of an "Object" group.
        /// </summary>
        public string BaseClass
        {
            get { return baseClass; }
            set { baseClass = value; }
        }

        /// <summary>
        /// Profiles the group is shown to; empty means every profile.
        /// </summary>
        public AlfaStrArray Profiles
        {
            get { return profiles; }
        }

        /// <summary>
        /// Object the queries of an "Object" group are run for. Its reference replaces the
        /// ParamName of each query.
        /// </summary>
        public AlfaReference BaseReference
        {
            get { return baseReference; }
            set { baseReference = value ?? AlfaReference.Empty; }
        }

        /// <summary>
        /// Reads the attributes and the Query and ClassEntry children of a SearchGroup element and
        /// returns on its end element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            searchEntries.Clear();
            classEntries.Clear();
            profiles.Clear();

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "Name":
                        name = reader.Value;
                        break;
                    case "Type":
                        type = reader.Value.Trim();
                        break;
                    case "BaseClass":
                        baseClass = reader.Value.Trim();
                        break;
                    case "Profiles":
                        profiles = new AlfaStrArray(reader.Value, ",");
                        for (int j = profiles.Count - 1; j >= 0; j--)
                        {
                            profiles[j] = profiles[j].Trim();
                            if (profiles[j] == "") profiles.RemoveAt(j);
                        }
                        break;
                    case "AssemblyName":
                        assemblyName = reader.Value;
                        break;
                    case "AssemblyClass":
                        assemblyClass = reader.Value;
                        break;
                }
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement) return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == AlfaSearchEntry.XMLTAG)
                        {
                            AlfaSearchEntry entry = new AlfaSearchEntry();
                            entry.ReadXml(reader);
                            searchEntries.Add(entry);
                        }
                        else if (reader.Name == "ClassEntry")
                        {
                            AlfaClassEntry entry = new AlfaClassEntry();
                            entry.ReadXml(reader);
                            classEntries.Add(entry);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == XMLTAG) return;
                        break;
                }
            }
        }

        /// <summary>
        /// Marks the queries that cannot run: no query text, or a class the model does not know.
        /// </summary>
        public void RescanQueries(AlfaModelSource aMS)
        {
            foreach (AlfaSearchEntry entry in searchEntries)
            {
                bool bErrors = String.IsNullOrWhiteSpace(entry.Query);
                if (!bErrors && !String.IsNullOrEmpty(entry.ClassName))
                {
                    string sStereotype = "";
                    string sClassName = AlfaClass.ParseClassName(entry.ClassName, ref sStereotype);
                    bErrors = aMS.FindClassByName(entry.ClassName) == null && aMS.FindClassByName(sClassName) == null;
                }
                entry.HasErrors = bErrors;
            }
        }

        /// <summary>
        /// Query texts of the entries without errors, in definition order.
        /// </summary>
        public AlfaStrArray GetSearchQueries()
        {
            AlfaStrArray ret = new AlfaStrArray();
            foreach (AlfaSearchEntry entry in searchEntries)
            {
                if (!entry.HasErrors && !String.IsNullOrWhiteSpace(entry.Query))
                {
                    ret.Add(entry.Query);
                }
            }
            return ret;
        }

        /// <summary>
        /// Runs one query of the group and returns the objects to index. For an object group the
        /// ParamName of the query's entry is replaced by the quoted base reference.
        /// </summary>
        public AlfaDataSet GetIndexObjectsDataSet(AlfaModelSource aMS, string aQuery)
        {
            string sQuery = aQuery;
            AlfaSearchEntry entry = searchEntries.Find(e => e.Query == aQuery);
            if (entry != null && !baseReference.IsEmpty && !String.IsNullOrEmpty(entry.ParamName))
            {
                sQuery = sQuery.Replace(entry.ParamName, "'" + baseReference.ToString() + "'");
            }
            return aMS.GetDataSet(sQuery);
        }

        /// <summary>
        /// Reads the show properties of the entry (all properties of the object when it has none)
        /// of the object anObjRef. Returns null when the object no longer exists.
        /// </summary>
        public AlfaDataSet GetObjectProperties(AlfaModelSource aMS, IAlfaClassEntry anEntry, AlfaReference anObjRef)
        {
            if (anObjRef == null || anObjRef.IsEmpty) return null;

            string sProps = anEntry != null ? anEntry.ShowProps : "";
            if (String.IsNullOrWhiteSpace(sProps))
            {
                AlfaInstance inst = aMS.GetInstance(anObjRef);
                if (inst == null) return null;
                sProps = inst.Class.GetGlobalPropertiesNames().ToString(",");
            }
            else if (anEntry != null)
            {
                AlfaStrArray props = new AlfaStrArray(sProps, ",");
                props.RemovePrefix(anEntry.ClassName + ".");
                sProps = props.ToString(",");
            }

            AlfaRefArray refs = new AlfaRefArray();
            refs.Add(anObjRef);
            return aMS.GetDataSet(refs, sProps);
        }

        /// <summary>
        /// Class entry of the group for the class name, or null.
        /// </summary>
        public IAlfaClassEntry GetClassEntry(string aClassName)
        {
            return classEntries.Find(aClassName);
        }

        /// <summary>
        /// First query entry of the group for the class name, or null.
        /// </summary>
        public AlfaSearchEntry GetSearchEntryByClassName(string aClassName)
        {
            return searchEntries.Find(e => e.ClassName == aClassName);
        }
    }
}
