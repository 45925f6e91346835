/*
 * Loads per-class static diagram settings from XML strings and looks them up by class name,
 * optionally narrowed by diagram type. StaticDiagramInfo holds one record of six string settings,
 * filled from the attributes of a StaticDiagramInfo element. SolutionDiagramInfo parses a whole
 * document into a list of such records, one per element, in document order. It resolves an object
 * reference to a class name through the context before searching. Lookups return the first match,
 * so a later record with the same key is never returned.
 */
using System.IO;
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public class StaticDiagramInfo
    {
        private string diagramType = "";
        private string className = "";
        private string diagramClassName = "";
        private string groupNamePrefix = "";
        /// <summary>
        /// Property starts as "Diagrams" and every other field as an empty string; ReadXml
        /// overwrites only the fields whose attributes are present.
        /// </summary>
        private string property = "Diagrams";
        private string backProperty = "";

        public StaticDiagramInfo()
        {
        }

        /// <summary>
        /// Property keeps its "Diagrams" default and BackProperty stays empty, since this
        /// constructor does not set them.
        /// </summary>
        public StaticDiagramInfo(string aDiagramType, string aClassName, string aDiagramClassName, string aGroupNamePrefix)
        {
            diagramType = aDiagramType;
            className = aClassName;
            diagramClassName = aDiagramClassName;
            groupNamePrefix = aGroupNamePrefix;
        }

        public string DiagramType
        {
            get
            {
                return diagramType;
            }

            set
            {
                diagramType = value;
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
        
        public string DiagramClassName
        {
            get
            {
                return diagramClassName;
            }

            set
            {
                diagramClassName = value;
            }
        }

        public string Property
        {
            get
            {
                return property;
            }

            set
            {
                property = value;
            }
        }

        public string GroupNamePrefix
        {
            get
            {
                return groupNamePrefix;
            }

            set
            {
                groupNamePrefix = value;
            }
        }

        public string BackProperty
        {
            get
            {
                return backProperty;
            }

            set
            {
                backProperty = value;
            }
        }
        
        /// <summary>
        /// Applies the attributes of each StaticDiagramInfo element met before the first end tag,
        /// so later elements overwrite earlier values. For "&lt;Root&gt;&lt;StaticDiagramInfo
        /// ClassName='A'/&gt;&lt;/Root&gt;" the self-closing element is reported as an Element, and
        /// reading stops at "&lt;/Root&gt;".
        /// </summary>
        public void ReadXml(string aStr)
        {
            XmlTextReader reader = null;
            StringReader stringReader = null;
            
            try
            {
                stringReader = new StringReader(aStr);
                reader = new XmlTextReader(stringReader);
                // With no resolver, external resources such as a referenced DTD are not fetched
                // while parsing.
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "StaticDiagramInfo")
                            {
                                ReadXml(reader);
                            }

                            break;
                        case XmlNodeType.EndElement:
                            // Returning here still runs the finally block, so both readers are
                            // closed.
                            return;
                    }
                }
            }
            finally
            {
                if (stringReader != null)
                    stringReader.Close();
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// The reader must already be positioned on the element; only attributes are read and the
        /// reader is not advanced. A missing attribute keeps the current value, but an attribute
        /// present with an empty value sets the field to "".
        /// </summary>
        public void ReadXml(XmlTextReader reader)
        {
            string s = reader.GetAttribute("DiagramType");

            if (s != null)
            {
                diagramType = s;
            }

            s = reader.GetAttribute("ClassName");

            if (s != null)
            {
                className = s;
            }

            s = reader.GetAttribute("DiagramClassName");

            if (s != null)
            {
                diagramClassName = s;
            }

            s = reader.GetAttribute("GroupNamePrefix");

            if (s != null)
            {
                groupNamePrefix = s;
            }

            s = reader.GetAttribute("Property");

            if (s != null)
            {
                property = s;
            }

            s = reader.GetAttribute("BackProperty");

            if (s != null)
            {
                backProperty = s;
            }
        }
        
        public static readonly string GroupNameSuffix = "Static Diagrams";
    }

    public class SolutionDiagramInfo
    {
        /// <summary>
        /// Holds StaticDiagramInfo records in document order; the capacity of 10 is only an initial
        /// size, not a limit.
        /// </summary>
        private System.Collections.ArrayList info = new System.Collections.ArrayList(10);

        /// <summary>
        /// The list stays empty until ReadXml is called, so every lookup returns null or throws
        /// before then.
        /// </summary>
        public SolutionDiagramInfo(bool bInit)
        {
        }
 
        public void ReadXml(string aStr)
        {
            // Clearing first makes each call replace the previous contents; if parsing throws
            // partway, the records read so far remain.
            info.Clear();
            XmlTextReader reader = null;
            StringReader stringReader = null;
            
            try
            {
                stringReader = new StringReader(aStr);
                reader = new XmlTextReader(stringReader);
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "StaticDiagramInfo")
                            {
                                // Each element gets a fresh record, so Property is "Diagrams"
                                // unless that element sets it.
                                StaticDiagramInfo i = new StaticDiagramInfo();
                                i.ReadXml(reader);
                                info.Add(i);
                            }

                            break;
                        // Unlike StaticDiagramInfo.ReadXml, end tags do not stop reading, so
                        // matching elements at any depth are collected.
                        case XmlNodeType.EndElement:
                            break;
                    }
                }
            }
            finally
            {
                if (stringReader != null)
                {
                    stringReader.Close();
                }

                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Linear scan with case-sensitive ordinal comparison; the first record matching both
        /// values wins.
        /// </summary>
        public StaticDiagramInfo Find(string aClassName, string aDiagramType)
        {
            for (int i = 0; i < info.Count; i++)
            {
                StaticDiagramInfo item = (StaticDiagramInfo)info[i];

                if (item.ClassName == aClassName && item.DiagramType == aDiagramType)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Ignores diagram type: with records for class "A" of types "X" then "Y", this returns the
        /// "X" record.
        /// </summary>
        public StaticDiagramInfo Find(string aClassName)
        {
            for (int i = 0; i < info.Count; i++)
            {
                StaticDiagramInfo item = (StaticDiagramInfo)info[i];

                if (item.ClassName == aClassName)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Throws when the context yields an empty class name or no record matches by class name
        /// alone; otherwise returns the first match.
        /// </summary>
        public StaticDiagramInfo GetDiagramInfo(IAlfaContext cntx, AlfaReference objRef)
        {
            string className = cntx.GetClassName(objRef.ClassId);

            if (className == "")
            {
                throw new AlfaSolutionException(SolTr.Translate("The semantic class has not been found ") +
                    "(ID = " + objRef.ClassId.ToString() + ")");
            }

            StaticDiagramInfo di = Find(className);

            if (di == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Static diagram information not found") +
                    " for class \"" + className + "\"");
            }

            return di;
        }

        /// <summary>
        /// Makes the same checks as the two-argument GetDiagramInfo but returns false instead of
        /// throwing, so true means that call would succeed for the same list.
        /// </summary>
        public bool HasDiagramInfo(IAlfaContext cntx, AlfaReference objRef)
        {
            string className = cntx.GetClassName(objRef.ClassId);

            if (className == "")
            {
                return false;
            }

            if (Find(className) == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Like the two-argument overload, but a record must match both class name and diagram
        /// type, and the error message names both.
        /// </summary>
        public StaticDiagramInfo GetDiagramInfo(IAlfaContext cntx, AlfaReference objRef, string aDiagramType)
        {
            string className = cntx.GetClassName(objRef.ClassId);

            if (className == "")
            {
                throw new AlfaSolutionException(SolTr.Translate("The semantic class has not been found ") +
                    "(ID = " + objRef.ClassId.ToString() + ")");
            }

            StaticDiagramInfo di = Find(className, aDiagramType);

            if (di == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Static diagram information not found") +
                    " for class \"" + className + "\" and type \"" + aDiagramType + "\"");
            }

            return di;
        }
    }
}
