using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// PublicationRTSettings
    /// </summary>
    public class PublicationRTSettings
    {
        private AlfaPublicationDef selectedPublication;
        private bool bSingleDocument;

        /// <summary>
        /// Initializes a new instance of the <see cref="PublicationRTSettings"/> class.
        /// </summary>

        public PublicationRTSettings()
        {
        }
        /// <summary>
        /// Gets or sets a value indicating whether [single document].
        /// </summary>
        /// <value><c>true</c> if [single document]; otherwise, <c>false</c>.</value>

        public bool SingleDocument
        {
            get
            {
                return this.bSingleDocument;
            }
            set
            {
                this.bSingleDocument = value;
            }
        }
        /// <summary>
        /// Gets or sets the selected publication.
        /// </summary>
        /// <value>The selected publication.</value>

        public AlfaPublicationDef SelectedPublication
        {
            get
            {
                return this.selectedPublication;
            }
            set
            {
                this.selectedPublication = value;
            }
        }

        /// <summary>
        /// Restored together with the other values so a rescan does not reset icon or list view.
        /// </summary>
        public AlfaPresentationPublication.PublicationViewModes PublicationViewMode { get; set; }
    }
}
