/*
 * Builds filter condition strings for a named model class from restrictions defined in XML. On
 * first use, GetFilters loads the StandardSelectorFilterManager definition from the view manager,
 * and ReadXml parses it into a static list of BaseClassDef entries. Each entry holds the class
 * names it applies to and its PropertyDef restrictions. GetClassFilters keeps the entries that
 * list the requested class, drops properties the class lacks, and merges allowed and forbidden
 * values per property into one ClassFilters object. GetStringFilter renders these either as an
 * infix condition over technical names or in a prefix form over display names. The load and every
 * lookup share the static list under one lock.
 */
using System;
using System.Collections;
using System.Resources;
using System.IO;

using System.Xml;

using QuanoLix;
using AlfaCore;
using MibeNor;

namespace ITPlanSolution
{
    /// <summary>
    /// Класс предназначен для ограничения выбора свойств, например незавершённые заявки - задания в работе, визуализированные
    /// </summary>
    public class StandardSelectorFilterManager
    {
        /// <summary>
        /// Static list of BaseClassDef entries shared by every call in the process. The definition
        /// is fetched only while this field is null, so it is loaded once.
        /// </summary>
        private static ArrayList classes = null;
        /// <summary>
        /// Serialises the one-time load and every scan of the shared list.
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// Returns the BaseClassDef entries whose Classes contain className. When className is null
        /// or empty, it returns the shared list itself rather than a copy. The lock covers both the
        /// load and the scan, so two threads cannot load twice or read a half-filled list.
        /// </summary>
        private static ArrayList GetFilters(IAlfaContext aCntx, string className)
        {
            lock (lockObj)
            {
                if (classes == null)
                {
                    // The list is assigned before the definition is fetched. If GetXmlObjectDef
                    // returns null, only this first call returns null; later calls find an empty
                    // list and return no matches.
                    classes = new ArrayList();

                    AlfaXmlObject aXmlObject = aCntx.ModelSource.ViewManager.GetXmlObjectDef("StandardSelectorFilterManager");
                    if (aXmlObject == null) return null;
                    // Appends the parsed BaseClassDef entries to the list just created. Parse
                    // errors are swallowed inside ReadXml, which keeps whatever was read before
                    // the error.
                    ReadXml(aXmlObject.XmlDef);
                }

                if (string.IsNullOrEmpty(className)) return classes;

                ArrayList resClasses = new ArrayList();

                for (int idx = 0; idx < classes.Count; idx++)
                {
                    BaseClassDef aBase = (BaseClassDef)(classes[idx]);
                    // An entry that names several classes in ClassNames is returned for each of
                    // them.
                    if (aBase.Classes.IndexOf(className) != -1)
                        resClasses.Add(aBase);
                }

                return resClasses;
            } 
        }


        /// <summary>
        /// Collects the restrictions for one class and never returns null. The result is empty when
        /// className is empty, the class is unknown, it has no TechName, or no definition was
        /// loaded. Otherwise it holds at most one ClassFilters, because one object is reused for
        /// all matching entries and classNames stops it being added twice.
        /// </summary>
        private static ArrayList GetClassFilters(IAlfaContext aCntx, string className)
        {
            if (string.IsNullOrEmpty(className)) return new ArrayList();

            AlfaClass aClass = aCntx.ModelSource.FindClassByName(className);

            if (aClass == null || string.IsNullOrEmpty(aClass.TechName)) return new ArrayList();

            ArrayList aBaseList = GetFilters(aCntx, className);
            if (aBaseList == null) return new ArrayList();
            ArrayList finalFilters = new ArrayList();
            AlfaStrArray alfaPropNames = new AlfaStrArray();
            AlfaStrArray classNames = new AlfaStrArray();
            // Created for the first matching entry and shared after that, so values from every
            // matching BaseClassDef merge into the same per-property records. Example: entry A
            // allows Open,New and entry B allows New,Closed for Status; the merged record allows
            // Open, New, Closed.
            ClassFilters aClassFilters = null;

            for (int i = 0; i < aBaseList.Count; i++)
            {
                BaseClassDef aBase = (BaseClassDef)(aBaseList[i]);
                if (aBase != null && aBase.Properties != null)
                {
                    if (aClassFilters == null)
                    {
                        aClassFilters = new ClassFilters();
                        aClassFilters.ClassName = aClass.Name;
                        aClassFilters.ClassTechName = aClass.TechName;
                        aClassFilters.PropertiesToFilter = new ArrayList();
                    }

                    for (int idx = 0; idx < aBase.Properties.Count; idx++)
                    {
                        PropertyDef aProp = (PropertyDef)(aBase.Properties[idx]);
                        // A property named in the definition but absent from the class is skipped
                        // without error.
                        AlfaProperty ap = aClass.GetProperty(aProp.PropName);

                        if (ap != null)
                        {
                            ClassPropertyValues cpv = null;

                            // alfaPropNames mirrors the names already held in PropertiesToFilter,
                            // so the linear search runs only when a record is known to exist.
                            if (alfaPropNames.Contains(ap.Name))
                            {
                                for (int idx1 = 0; idx1 < aClassFilters.PropertiesToFilter.Count; idx1++)
                                {
                                    if (((ClassPropertyValues)(aClassFilters.PropertiesToFilter[idx1])).PropName == ap.Name)
                                    {
                                        cpv = (ClassPropertyValues)(aClassFilters.PropertiesToFilter[idx1]);
                                        break;
                                    }
                                }
                            }

                            bool bAddPropToList = false;

                            if (cpv == null)
                            {
                                bAddPropToList = true;

                                cpv = new ClassPropertyValues();
                                cpv.PropName = ap.Name;
                                cpv.PropTechName = ap.TechName;
                                cpv.AllowedValues = new AlfaStrArray();
                                cpv.ForbiddenValues = new AlfaStrArray();
                            }

                            // Counts only values not already present, so a duplicate within or
                            // across entries is stored once.
                            int addedValuesCount = 0;

                            for (int idx1 = 0; idx1 < aProp.AllowedValues.Count; idx1++)
                            {
                                if (!cpv.AllowedValues.Contains(aProp.AllowedValues[idx1]))
                                {
                                    addedValuesCount++;
                                    cpv.AllowedValues.Add(aProp.AllowedValues[idx1]);
                                }
                            }

                            for (int idx1 = 0; idx1 < aProp.ForbiddenValues.Count; idx1++)
                            {
                                if (!cpv.ForbiddenValues.Contains(aProp.ForbiddenValues[idx1]))
                                {
                                    addedValuesCount++;
                                    cpv.ForbiddenValues.Add(aProp.ForbiddenValues[idx1]);
                                }
                            }

                            // A new record is kept only if it received at least one value. An
                            // existing record is already in the list and just gains the values
                            // merged above. A property with no allowed or forbidden values
                            // therefore produces no condition.
                            if (addedValuesCount > 0 & bAddPropToList)
                            {
                                aClassFilters.PropertiesToFilter.Add(cpv);
                                alfaPropNames.Add(ap.Name);
                            }
                        }
                    }

                    // Checked after each entry, but it is always the same object, so it is added
                    // the first time it has a property and never again.
                    if (!classNames.Contains(aClassFilters.ClassName) && aClassFilters.PropertiesToFilter.Count > 0)
                    {
                        finalFilters.Add(aClassFilters);
                        classNames.Add(aClassFilters.ClassName);
                    }
                }
            }

            return finalFilters;
        }

        /// <summary>
        /// Builds one condition string for className. Native mode names properties by TechName and
        /// joins terms infix, prefixing every clause with AND, so a non-empty result starts with
        /// AND. Otherwise display names are used, with each operator written before its operands.
        /// Example, for Status with TechName ST, forbidden Closed and allowed Open and New (spacing
        /// trimmed): native gives AND (ST &lt;&gt; 'Closed' OR ST IS NULL) AND (ST = 'Open' OR ST =
        /// 'New'); non-native gives ( AND (OR Status &lt;&gt; 'Closed' Status IS NULL) (OR Status =
        /// 'Open' Status = 'New')).
        /// </summary>
        public static string GetStringFilter(IAlfaContext aCntx, string className, bool isNative)
        {
            ArrayList classFilters = GetClassFilters(aCntx, className);
            
            string res = "";

            for (int i = 0; i < classFilters.Count; i++)
            {
                ClassFilters aClassFilters = (ClassFilters)(classFilters[i]);
                if (aClassFilters != null && aClassFilters.PropertiesToFilter != null && aClassFilters.PropertiesToFilter.Count > 0)
                {
                    for (int idx=0; idx<aClassFilters.PropertiesToFilter.Count; idx++) 
                    {
                        ClassPropertyValues aProp = (ClassPropertyValues)(aClassFilters.PropertiesToFilter[idx]);
                        string propName = aProp.PropName;

                        if (isNative) propName = aProp.PropTechName;
                        
                        string finalForbiddenVS = "";
                        string finalAllowedVS = "";
                        
                        for (int idx1=0; idx1<aProp.ForbiddenValues.Count; idx1++) 
                        {
                            string s = "";
                            string apostrof = "";

                            string alrAllowed = aProp.ForbiddenValues[idx1];
                            bool bAddOROnly = false;

                            // An empty value, or NULL in any letter case, forbids null itself. It
                            // gives IS NOT NULL with no null alternative.
                            if (string.IsNullOrEmpty(alrAllowed) || alrAllowed.ToUpper() == "NULL")
                            {
                                s = " IS NOT NULL ";
                            }
                            else
                            {
                                // A value containing % is matched as a LIKE pattern. Single quotes
                                // are doubled, so O'Brien becomes 'O''Brien'.
                                if (alrAllowed.Contains("%")) s = " NOT LIKE '" + alrAllowed.Replace("'", "''") + "' ";
                                else s = " <> '" + alrAllowed.Replace("'", "''") + "' ";
                                // Pairing these terms with IS NULL keeps rows whose property is
                                // null, which a bare <> or NOT LIKE would not match in SQL.
                                bAddOROnly = true;
                            }

                            // Only the native form needs an explicit AND between forbidden terms;
                            // the prefix form lists them side by side under the enclosing AND.
                            if (isNative && !string.IsNullOrEmpty(finalForbiddenVS)) apostrof = "AND "; 
                            if (bAddOROnly)
                            {
                                if (isNative)
                                    finalForbiddenVS = finalForbiddenVS + apostrof + " (" + propName + " " + s + " OR " + propName + " IS NULL) ";
                                else
                                    finalForbiddenVS = finalForbiddenVS + apostrof + " (OR " + propName + " " + s + " " + propName + " IS NULL) ";
                            }
                            else
                            {
                                finalForbiddenVS = finalForbiddenVS + apostrof + " " + propName + " " + s;
                            }
                        }
                        
                        // For each property the forbidden clause is appended first and the allowed
                        // clause second; in native mode each is joined with AND.
                        if (aProp.ForbiddenValues.Count > 0 && !string.IsNullOrEmpty(finalForbiddenVS))
                        {
                            if (!isNative) res = " " + res + " " + finalForbiddenVS + " ";
                            else res = " " + res + " AND " + finalForbiddenVS + " ";
                        }
                        
                        for (int idx1=0; idx1<aProp.AllowedValues.Count; idx1++) 
                        {
                            string s = "";
                            string apostrof = "";
                            
                            string alrAllowed = aProp.AllowedValues[idx1];

                            // An empty allowed value, or NULL in any case, admits null rows
                            // through IS NULL.
                            if (string.IsNullOrEmpty(alrAllowed) || alrAllowed.ToUpper() == "NULL")
                            {
                                s = " IS NULL ";
                            }
                            else if (alrAllowed.Contains("%")) s = " LIKE '" + alrAllowed.Replace("'", "''") + "' ";
                            else s = " = '" + alrAllowed.Replace("'", "''") + "' ";

                            // Allowed values are alternatives. Native terms are joined with OR,
                            // while the prefix form gets a single leading OR when wrapped below.
                            if (isNative && !string.IsNullOrEmpty(finalAllowedVS)) apostrof = " OR ";
                            finalAllowedVS = finalAllowedVS + apostrof + " " + propName + " " + s;
                        }
                        
                        if (aProp.AllowedValues.Count > 0 && !string.IsNullOrEmpty(finalAllowedVS))
                        {
                            string sOR = "";
                            if (!isNative) sOR = " OR ";
                            finalAllowedVS = " (" + sOR + finalAllowedVS + ") ";
                        }
                                            
                        if (aProp.AllowedValues.Count > 0 && !string.IsNullOrEmpty(finalAllowedVS))
                        {
                            if (!isNative) res = " " + res + " " + finalAllowedVS + " ";
                            else res = " " + res + " AND " + finalAllowedVS + " ";
                        }
                    }
                }
            }

            // The prefix form is always wrapped, so a class with no restrictions still yields (
            // AND ) with spaces, while the native form stays empty.
            if (!isNative) res = " ( AND " + res + ") ";

            return res;
        }

        /// <summary>
        /// Parses a definition string and appends each BaseClassDef found under a
        /// StandardSelectorFilterManager element to the shared list. Every exception is caught and
        /// ignored, so malformed XML only shortens the list.
        /// </summary>
        public static void ReadXml(string aStr)
        {
            aStr = aStr.Trim();
            if (aStr == "") return;

            MemoryStream aMemStream = null;
            StreamWriter aStreamWriter = null;
            XmlTextReader xmlReader = null;

            try
            {
                aMemStream = new MemoryStream();
                // XmlTextReader is built here from a stream. The Flush and the rewind of Position
                // to 0 are both needed, or the reader would see no data.
                aStreamWriter = new StreamWriter(aMemStream);
                aStreamWriter.Write(aStr);
                aStreamWriter.Flush();

                aMemStream.Position = 0;

                xmlReader = new XmlTextReader(aMemStream);
                // With no resolver, external DTDs and entities referenced by the text are not
                // fetched.
                xmlReader.XmlResolver = null;

                while (xmlReader.Read())
                {

                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (xmlReader.Name == "StandardSelectorFilterManager")
                            {
                                ReadXml(xmlReader);
                            }

                            break;

                        case XmlNodeType.EndElement:
                            // The nested reader consumes the manager element's own end tag, so an
                            // end tag reached here closes an enclosing element and ends the parse.
                            // When the manager element is the root, the loop ends at the end of
                            // input instead.
                            return;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (aMemStream != null) aMemStream.Close();
                if (aStreamWriter != null) aStreamWriter.Close();
                if (xmlReader != null) xmlReader.Close();
            }
        }

        /// <summary>
        /// Reads the manager element's children and adds a BaseClassDef for each such child. It
        /// returns at the first end tag at this level, normally the manager element's own, and
        /// leaves the reader on it.
        /// </summary>
        private static void ReadXml(XmlTextReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
            }

            // Moves back from the last attribute to the element node, because IsEmptyElement is
            // only meaningful there.
            reader.MoveToElement();

            // A self-closing element has no children and no end tag, so reading further would
            // consume the nodes that follow it.
            if (reader.IsEmptyElement) return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "BaseClassDef")
                        {
                            BaseClassDef aBase = new BaseClassDef();
                            aBase.ReadXml(reader);
                            // BaseClassDef.ReadXml leaves the reader on that entry's end tag, so
                            // the next Read continues with its siblings.
                            classes.Add(aBase);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
    }

    /// <summary>
    /// One rule block: the class names it applies to, and the property restrictions for each of
    /// them.
    /// </summary>
    public class BaseClassDef
    {
        bool bInitialized = false;
        ArrayList properties = new ArrayList();
        AlfaStrArray classes = new AlfaStrArray();

        public BaseClassDef()
        {
        }
     
        public ArrayList Properties
        {
            get { return properties; }
        }

        public AlfaStrArray Classes
        {
            get { return classes; }
        }

        public bool Initialized
        {
            get { return bInitialized; }
        }

        /// <summary>
        /// Parses a string holding a BaseClassDef element into this instance. Unlike the manager's
        /// string reader, it lets exceptions reach the caller. Initialized is set before parsing,
        /// so it is true even if parsing fails.
        /// </summary>
        public void ReadXml(string aStr)
        {
            bInitialized = true;

            MemoryStream aMemStream = null;
            StreamWriter aStreamWriter = null;
            XmlTextReader xmlReader = null;

            try
            {
                aMemStream = new MemoryStream();
                aStreamWriter = new StreamWriter(aMemStream);
                aStreamWriter.Write(aStr);
                aStreamWriter.Flush();

                aMemStream.Position = 0;

                xmlReader = new XmlTextReader(aMemStream);
                xmlReader.XmlResolver = null;

                while (xmlReader.Read())
                {

                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (xmlReader.Name == "BaseClassDef")
                            {
                                ReadXml(xmlReader);
                            }

                            break;

                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                if (aMemStream != null) aMemStream.Close();
                if (aStreamWriter != null) aStreamWriter.Close();
                if (xmlReader != null) xmlReader.Close();
            }
        }

        public void ReadXml(XmlTextReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                // ClassNames is comma-separated and replaces the current list. Without it the
                // entry keeps an empty list, and GetFilters never matches it.
                if (reader.Name == "ClassNames")
                {
                    this.classes = new AlfaStrArray(reader.Value, ',');
                }                
            }

            reader.MoveToElement();

            if (reader.IsEmptyElement) return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "PropertyDef")
                        {
                            PropertyDef prop = new PropertyDef();
                            // Depth and emptiness are taken before PropertyDef.ReadXml runs,
                            // because it leaves the reader on an attribute, where Depth is one
                            // deeper and IsEmptyElement is false.
                            int propDepth = reader.Depth;
                            bool propHasContent = !reader.IsEmptyElement;
                            prop.ReadXml(reader);
                            properties.Add(prop);

                            // A PropertyDef written with an end tag has its content and end tag
                            // passed over here.
                            if (propHasContent)
                            {
                                while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == propDepth)) { }
                            }
                        }

                        break;

                    // This end tag belongs to BaseClassDef, because the content and end tag of
                    // each PropertyDef are passed over above. Returning here hands the reader back at
                    // the right level.
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
    }

    /// <summary>
    /// A single property restriction, read only from attributes: PropName plus comma-separated
    /// AllowedValues and ForbiddenValues. Missing attributes leave an empty name and empty lists.
    /// </summary>
    public class PropertyDef
    {
        string propName = "";
        AlfaStrArray allowedValues = new AlfaStrArray();
        AlfaStrArray forbiddenValues = new AlfaStrArray();


        public PropertyDef()
        {
        }

        public string PropName
        {
            get
            {
                return propName;
            }

            set
            {
                propName = value;
            }
        }

        public AlfaStrArray AllowedValues
        {
            get
            {
                return allowedValues;
            }

            set
            {
                allowedValues = value;
            }
        }

        public AlfaStrArray ForbiddenValues
        {
            get
            {
                return forbiddenValues;
            }

            set
            {
                forbiddenValues = value;
            }
        }

        /// <summary>
        /// Reads attributes only and leaves the reader on the last one; BaseClassDef.ReadXml skips
        /// any child content.
        /// </summary>
        public void ReadXml(XmlTextReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "AllowedValues":
                        this.allowedValues = new AlfaStrArray(reader.Value, ',');
                        break;

                    case "ForbiddenValues":
                        this.forbiddenValues = new AlfaStrArray(reader.Value, ',');
                        break;

                    case "PropName":
                        this.propName = reader.Value;
                        break;
                }
            }    
        }
    }

    /// <summary>
    /// Merged restrictions for one model class, built by GetClassFilters and read by
    /// GetStringFilter.
    /// </summary>
    class ClassFilters 
    {
        string className = "";
        string classTechName = "";
        ArrayList propertiesToFilter = new ArrayList();

        public ClassFilters()
        {
        }

        public ArrayList PropertiesToFilter
        {
            set
            {
                propertiesToFilter = value;
            }

            get
            {
                return propertiesToFilter;
            }
        }

        public string ClassName
        {
            get
            {
                return className;
            }

            set
            {
                className = value;
            }
        }

        public string ClassTechName
        {
            get
            {
                return classTechName;
            }

            set
            {
                classTechName = value;
            }
        }
    }

    /// <summary>
    /// Allowed and forbidden values for one property. PropName is used in the prefix form and
    /// PropTechName in the native form.
    /// </summary>
    class ClassPropertyValues
    {
        string propName = "";
        string propTechName = "";
        AlfaStrArray allowedValues = new AlfaStrArray();
        AlfaStrArray forbiddenValues = new AlfaStrArray();

        public ClassPropertyValues()
        {
        }

        public string PropName
        {
            get
            {
                return propName;
            }

            set
            {
                propName = value;
            }
        }

        public string PropTechName
        {
            get
            {
                return propTechName;
            }

            set
            {
                propTechName = value;
            }
        }

        public AlfaStrArray AllowedValues
        {
            get
            {
                return allowedValues;
            }

            set
            {
                allowedValues = value;
            }
        }

        public AlfaStrArray ForbiddenValues
        {
            get
            {
                return forbiddenValues;
            }

            set
            {
                forbiddenValues = value;
            }
        }
    }
}
