/*
 * Base definition for explorers: it holds a name, its translated form, a base class list and an
 * initialized flag. Its XML hooks do nothing, and subclasses such as GroupExplorerDef override
 * them to fill these fields.
 */
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    public class ExplorerBaseDef
    {
        /// <summary>
        /// Set only by a subclass's ReadXml, so a plain ExplorerBaseDef always reports false.
        /// </summary>
        protected bool bInitialized;
        protected AlfaStrArray baseClasses = new AlfaStrArray();
        protected string name = "";
        protected string trName = "";

        #region Constructors

        public ExplorerBaseDef()
        {
        }

        #endregion

        #region Properties

        public bool Initialized {get  {return bInitialized;}}
        public string Name {get {return name;}}
        public string TranslatedName
        {
            get { return this.trName; }
            set { this.trName = value; }
        }
        public AlfaStrArray BaseClasses { 
            get { return baseClasses; }
            set { baseClasses = value; }
        }

        #endregion

        #region Xml Operations

        public virtual void ReadXml(string aStr)
        {
        }
        public virtual void ReadXml(XmlTextReader reader)
        {
        }
        public virtual void WriteXml(AlfaXmlWriter xmlWriter)
        {
        }

        #endregion
    }
}
