namespace AlfaCore.Licensing
{
    /// <summary>
    /// Applies the policy groups of a licence to one request: creating objects of a class, a user
    /// logging in, a user opening licensed commodities. Each method returns the outcome of the
    /// check.
    /// </summary>
    public interface IAlfaLicensePolicy
    {
        /// <summary>
        /// Checks whether iCount more objects of the class oAlfaclassName may be created.
        /// </summary>
        AlfaLicenseValidationState ApplyObjectCreationPolicy(AlfaLicObjectCreationPolicies oAlfaObjCreationPolicies, string oAlfaclassName, int iCount);

        /// <summary>
        /// Checks whether the user may log in.
        /// </summary>
        AlfaLicenseValidationState ApplyUserLoginPolicy(AlfaLicUserLoginPolicies oAlfaUserLoginPolicies, AlfaUser alfaUserCurrent);

        /// <summary>
        /// Checks which commodities of type sType the user may access.
        /// </summary>
        AlfaLicenseValidationState ApplyCommodityAccessPolicy(AlfaLicUserAccessPolicies oAlfaAccessPolicies, AlfaUser alfaUserCurrent, string sType);
    }
}
