/*
 * Persisted card-view settings: extends the base settings with a serializable flag for whether the
 * filter/sort panel is shown, and builds the storage key with the "CV" tag.
 */
using System.Runtime.Serialization;

namespace PrideRen
{
    [DataContract]
    public class CVWebSettings : DSBasedWebSettings
    {
        private bool bFilterSortPanelShown = false;

        public CVWebSettings() : base()
        {
        }

        [DataMember]
        public bool FilterSortPanelShown
        {
            get { return bFilterSortPanelShown; }
            set { bFilterSortPanelShown = value; }
        }

        public static string CreateHashKey(AlfaPresentationDataSet aPO)
        {
            return DSBasedWebSettings.CreateHashKey(aPO, "CV");
        }
    }
}
