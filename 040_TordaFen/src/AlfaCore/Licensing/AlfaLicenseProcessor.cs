using QuanoLix;
using AlfaCore.Licensing.V3;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// Keeps the bookkeeping of a license policy in the database of a model source.
    /// </summary>
    public class AlfaLicenseProcessor
    {
        private readonly AlfaModelSource ms;

        public AlfaLicenseProcessor(AlfaModelSource aModelSource)
        {
            ms = aModelSource;
        }

        /// <summary>
        /// Adds the number of objects just created under the policy to the policy's checksum
        /// counter (CHECKSUM). An empty policy reference or a count of zero changes nothing.
        /// </summary>
        public void UpdateCheckSum(AlfaReference aPolicyRef, int anInstanceCount)
        {
            if (AlfaReference.IsNullOrEmpty(aPolicyRef) || anInstanceCount == 0)
                return;

            if (ms.GetInstanceForUpdate(aPolicyRef) == null)
                return;

            AlfaIntValue current = ms.GetIntValue(aPolicyRef, AlfaLicenseConstants.ALFALIC_PROP_CHECKSUMCOUNT);
            int count = (current != null && current.Defined()) ? current.Datum : 0;
            ms.PutValue(aPolicyRef, AlfaLicenseConstants.ALFALIC_PROP_CHECKSUMCOUNT, count + anInstanceCount);
        }

        /// <summary>
        /// Would store uploaded licence content in ALFA_LICENSE. Storing licences is not part of
        /// this build: the upload is refused, and the text returned says so (blank would mean
        /// stored).
        /// </summary>
        public string SaveLicenseContentIntoDB(AlfaLicenseItems oLicItems)
        {
            return Tr.Translate("Licences cannot be issued or applied here.");
        }
    }
}
