/*
 * Holds the outcome of one license check: a Results code, a message, a policy reference, an
 * instance count and the licensed commodity, whose module list starts empty. The copy constructor
 * copies all of these except the licensed commodity.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore.Design;

namespace AlfaCore
{
    public partial class AlfaLicenseValidationState
    {
        /// <summary>
        /// Result is an auto-property with no initializer, so a new state reports None, the zero
        /// member. The later members pin their numbers explicitly, carrying on from the implicit 0
        /// to 4 of the first five.
        /// </summary>
        public enum Results
        {
            None,
            OK,
            Error,
            Warning,
            Selection,
            Declined = 5,
            Valid = 6,
            TokenError = 7,
            NotProvided = 8,
            New = 9,
            Incomplete = 10,
            Fatal = 11,
            Exit = 12,
            /// <summary>New results that the callers test for and that no validation produces yet (so no check passes because of them).</summary>
            Info = 13, MaxConcurrentLicenseUsersReached = 14,
        }

        #region Fields
        private int instanceCount = 0;
        private AlfaLicensedCommodity objLicensedCommodity;
        private string message = string.Empty;
        private AlfaReference policyReference = AlfaReference.Empty;
        #endregion

        #region Constructors

        public AlfaLicenseValidationState()
        {
        }

        /// <summary>
        /// The copy leaves LicensedCommodity null even when the source has one, so callers that
        /// need the module list must set it again.
        /// </summary>
        public AlfaLicenseValidationState(AlfaLicenseValidationState oSource) : this()
        {
            Result = oSource.Result;
            this.instanceCount = oSource.instanceCount;
            this.policyReference = oSource.policyReference;
            this.message = oSource.message;
        }

        #endregion

        public Results Result { get; set; }
        public string Message { get { return message; } set { message = value; } }
        public AlfaReference PolicyReference { get { return policyReference; } set { policyReference = value; } }
        public int InstanceCount { get { return instanceCount; } set { instanceCount = value; } }
        public AlfaLicensedCommodity LicensedCommodity { get { return objLicensedCommodity; } set { objLicensedCommodity = value; } }
    }

    public class AlfaLicensedCommodity
        {
            private List<ExpandModule.Types> ApplicableExpandModules = new();

            public List<ExpandModule.Types> ExpandModules { get { return ApplicableExpandModules; } set { ApplicableExpandModules = value; } }

            public AlfaLicensedCommodity() { }
        }

}
