/*
 * Holds a lifecycle read from XML: the class names it applies to, a default phase name and an
 * ordered list of ObjectPhase entries. ReadXml takes the settings from the element's attributes
 * and the phases from its child elements, and the lookup methods then search that phase list by
 * name. ReadXml clears the phases, but it replaces the class names and the default only when the
 * matching attribute is present.
 */
using System.Xml;

namespace AlfaCore
{
    public class ObjectLifeCycle
    {
        private QuanoLix.AlfaStrArray classNames = new QuanoLix.AlfaStrArray();

        private ObjectPhaseArray phases = new ObjectPhaseArray();
        private string defPhaseName = "";

        private QuanoLix.AlfaStrArray tmpClassNames = new QuanoLix.AlfaStrArray();
        #region public member functions

        public ObjectLifeCycle()
        {
        }

		public QuanoLix.AlfaStrArray ClassNames
		{
			get { return this.classNames; }
		}

        public QuanoLix.AlfaStrArray TmpClassNames
        {
            get { return this.tmpClassNames; }
        }

		public string DefaultStatusName
		{
			get { return this.defPhaseName; }
		}

		public ObjectPhaseArray Phases
		{
			get { return this.phases; }
		}

        public void ReadXml(XmlTextReader reader )
        {
            phases.Clear();
            // Attributes are read first, which leaves the reader on an attribute; MoveToElement
            // below returns it to the element so that IsEmptyElement is meaningful.
            for(int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch(reader.Name)
                {
                    case "ClassNames":
                        // A value of "A,B" becomes two entries, split on the comma.
                        this.classNames =
                            new QuanoLix.AlfaStrArray(reader.Value,
                            ',');
                        break;
                    // DefaultStatus and DefaultPhase are aliases; if both appear, the later
                    // attribute wins.
                    case "DefaultStatus":
                    case "DefaultPhase":
                        this.defPhaseName = reader.Value;
                        break;
                    default:
                        break;
                }
            }
            reader.MoveToElement();
            if(reader.IsEmptyElement)
                return;
            while(reader.Read())
            {
                switch(reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Three element names are accepted for a phase; each is parsed by
                        // ObjectPhase.ReadXml and appended in document order.
                        if (reader.Name == "Phase"
                            || reader.Name == "ObjectStatusDef"
                            || reader.Name == "ObjectStateDef")
                        {
                            ObjectPhase phase = new ObjectPhase();
                            phase.ReadXml(reader);
                            phases.Add(phase);
                        }
                        else if (!reader.IsEmptyElement)
                        {
                            // Any other non-empty element is skipped by reading until the end tag
                            // at its own depth, so its children are never taken as phases.
                            int depth = reader.Depth;
                            while (reader.Read()
                                && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
                            {
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // The first end tag reached at this level closes the lifecycle element and
                        // ends reading.
                        return;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Linear search by exact name; returns the first match, or null when no phase has that
        /// name.
        /// </summary>
        public ObjectPhase GetObjectStatusDef(string aStatus)
        {
            for(int i = 0; i < phases.Count; i++)
            {
                ObjectPhase def = phases[i];
                if(def.Name == aStatus)
                    return def;
            }
            return null;
        }

        public QuanoLix.AlfaStrArray GetStatusNames()
        {
            // Builds a new array in phase order, so adding to it does not alter the lifecycle;
            // duplicate names are kept.
            QuanoLix.AlfaStrArray names = new QuanoLix.AlfaStrArray();
            for (int i = 0; i < phases.Count; i++)
            {
                ObjectPhase def = phases[i];
                names.Add(def.Name);
            }
            return names;
        }
        #endregion
    }

}
