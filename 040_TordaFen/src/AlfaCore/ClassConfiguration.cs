/*
 * Holds a class name, a stereotype and a list of excluded view names. ReadXml fills the name and
 * the views from the attributes of the current XML element. ToString returns the name, so
 * instances display by name.
 */
using System.Xml;

namespace AlfaCore
{
    /// <summary>
    /// Summary description for ClassConfiguration.
    /// </summary>
    public class ClassConfiguration
    {
        protected string name		= "";
        protected string stereotype = "";
        /// <summary>
        /// Filled in ReadXml from the ExcludedViews attribute, with ',' passed as the separator.
        /// </summary>
        protected QuanoLix.AlfaStrArray  excludedViews 	= new QuanoLix.AlfaStrArray();

    
        /// <summary>
        /// Constructor
        /// </summary>
        public ClassConfiguration()
        {
        }

        /// <summary>
        /// Name property
        /// </summary>
        public string Name
        {
            get {return name;}
            set {name = value;}
        }

        /// <summary>
        /// Stereotype property
        /// </summary>
        public string Stereotype
        {
            get {return stereotype;}
            set {stereotype = value;}
        }

        /// <summary>
        /// ExcludedViews property
        /// </summary>
        public QuanoLix.AlfaStrArray  ExcludedViews
        {
            get {return excludedViews;}
        }

        /// <summary>
        /// ReadXml method
        /// </summary>
        public virtual void ReadXml(XmlTextReader reader)
        {
            // Attributes
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                // Only Name and ExcludedViews are read; Stereotype is not set here, and other
                // attributes are ignored.
                switch (reader.Name)
                {
                    case "Name":
                        name = reader.Value;
                        break;
                    case "ExcludedViews":
                        ExcludedViews.Set(reader.Value, ',');
                        break;
                }
            }
            
            // Leaves the reader on the element rather than on its last attribute, without moving
            // past it, so callers continue from the same element.
            reader.MoveToElement();
        }

        /// <summary>
        /// ToString method
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }
}
