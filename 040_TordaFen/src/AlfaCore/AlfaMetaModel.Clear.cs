namespace AlfaCore {
    public partial class AlfaMetaModel {
        /// <summary>
        /// Lets go of what a read left in this meta model: its vocabularies, their update history,
        /// the ADIF schemes and the reference data.
        /// </summary>
        public void Clear() {
            this.vocabularies.Clear();
            this.vocHistory.Clear();
            this.adifSchemes = null;
            this.referenceDataManager = null;
        }
    }
}
