using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
    /// The Visio diagram types of the solution (the DEFNAME of an ALFA_VISIODIAGRAM instance): each
    /// a diagram description with its caption and templates, and the classes whose objects may hold
    /// a diagram of that type. Stored in the repository as the XML object VisioDiagramSupportDef,
    /// like the other solution configurations:
    /// &lt;VisioDiagramSupportDef&gt;&lt;AlfaDiagramDescription Name=".." Caption=".." Templates="a.vst,b.vst" Classes="Application,Process"/&gt;...
    /// </summary>
    public class VisioDiagramSupportDef
    {
        public const string XMLOBJNAME = "VisioDiagramSupportDef";
        public const string XMLTAG = "VisioDiagramSupportDef";

        readonly AlfaModelSource ms;
        readonly AlfaDiagramDescriptionArray diagramDefs = new AlfaDiagramDescriptionArray();
        // the master classes of each diagram definition, by definition name
        readonly Dictionary<string, AlfaStrArray> defClasses = new Dictionary<string, AlfaStrArray>();

        private VisioDiagramSupportDef(AlfaModelSource aMS)
        {
            ms = aMS;
        }

        /// <summary>
        /// The definition stored in the repository; null when none is stored.
        /// </summary>
        public static VisioDiagramSupportDef GetDef(IAlfaContext aCntx)
        {
            AlfaXmlObject aoXML = aCntx.ModelSource.ViewManager.GetXmlObjectDef(XMLOBJNAME);
            if (aoXML == null || string.IsNullOrEmpty(aoXML.XmlDef))
                return null;
            VisioDiagramSupportDef def = new VisioDiagramSupportDef(aCntx.ModelSource);
            def.ReadXml(aoXML.XmlDef);
            return def;
        }

        /// <summary>The diagram definition of that name; null when there is none.</summary>
        public AlfaDiagramDescription GetDiagramDef(string aName)
        {
            return diagramDefs.FindByName(aName);
        }

        /// <summary>
        /// The diagram definitions an object of the class may hold: those naming the class or one
        /// of its parents. A new array, which the caller may extend.
        /// </summary>
        public AlfaDiagramDescriptionArray GetClassDiagramDefs(string aClassName)
        {
            AlfaDiagramDescriptionArray result = new AlfaDiagramDescriptionArray();
            AlfaClass cls = ms != null ? ms.FindClassByName(aClassName) : null;
            foreach (AlfaDiagramDescription def in diagramDefs)
            {
                AlfaStrArray classes;
                if (!defClasses.TryGetValue(def.Name, out classes))
                    continue;
                for (int i = 0; i < classes.Count; i++)
                {
                    if (classes[i] == aClassName || (cls != null && cls.HasParent(classes[i])))
                    {
                        result.Add(def);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>True when objects of the class may hold a Visio diagram of some type.</summary>
        public bool DiagramsAvailable(string aClassName)
        {
            return GetClassDiagramDefs(aClassName).Count > 0;
        }

        void ReadXml(string aDef)
        {
            using (StringReader stringReader = new StringReader(aDef))
            using (XmlTextReader reader = new XmlTextReader(stringReader))
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element || reader.Name != AlfaDiagramDescription.XMLTAG)
                        continue;
                    string classes = reader.GetAttribute("Classes") ?? "";
                    AlfaDiagramDescription def = new AlfaDiagramDescription();
                    def.ReadXml(reader);
                    diagramDefs.Add(def);
                    defClasses[def.Name] = new AlfaStrArray(classes, ',');
                }
            }
        }
    }
}
