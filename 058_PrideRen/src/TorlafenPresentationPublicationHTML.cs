using AlfaCore;
using ObdaLix;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Publication presentation built on the design tree; after loading it reapplies saved settings
    /// and hides the export button.
    /// </summary>
    public class AlfaPresentationPublicationHtml : AlfaPresentationDesignTree
    {
        private AlfaPublicationEntry pubEntry;
        private string publicationPath = "";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aControl"></param>
        public AlfaPresentationPublicationHtml(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
        }

        /// <summary>
        /// Gets or sets the publication path.
        /// </summary>
        /// <value>The publication path.</value>
        public string PublicationPath
        {
            get
            {
                return this.publicationPath;
            }
            set
            {
                this.publicationPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the pub entry.
        /// </summary>
        /// <value>The pub entry.</value>
        public AlfaPublicationEntry PubEntry
        {
            get
            {
                return this.pubEntry;
            }
            set
            {
                this.pubEntry = value;
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <returns></returns>
        public override bool GetObjectData()
        {
            //load data
            bool re = base.GetObjectData();

            //load settings
            this.RestoreRunTimeSettings();

            //remove export button
            this.RemoveExportButton();

            return re;
        }
    }
}
