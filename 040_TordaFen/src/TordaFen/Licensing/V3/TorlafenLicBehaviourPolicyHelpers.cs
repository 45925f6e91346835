/*
 * Supplies five licence policy types, CUSTLicense, DEVLicense, PLMLicense, QALicense and
 * SUPLicense, whose method bodies are the same and differ only in type name. Each stores the
 * licence manager and the master licence items in fields inherited from AlfaLicense. Each then
 * answers three questions: object creation, commodity access and user login. Every answer first
 * asks the inherited HasActivePolicy about the group's licence items and returns null when it says
 * no, so null is distinct from a state whose Result is None. Otherwise the call goes to a fresh
 * LicObjectCreationPolicy, LicAccessPolicy or LicUserLoginPolicy together with the stored manager.
 */
namespace AlfaCore.Licensing.V3
{
    /// <summary>
    /// Holds no state of its own beyond the inherited manager and master items set in the
    /// constructor.
    /// </summary>
    public class CUSTLicense : AlfaLicense, IAlfaLicensePolicy
    {
        /// <summary>
        /// Both arguments are stored as given, without null checks. A null manager shows up only
        /// when the creation or access checker reads its model source.
        /// </summary>
        public CUSTLicense(AlfaLicenseManager olicMan, AlfaLicenseItems oMasterAlfaLicenseItems)
        {
            _licMan = olicMan;
            masterAlfaLicenseItems = oMasterAlfaLicenseItems;
        }

        /// <summary>
        /// Returns null when HasActivePolicy finds no active item. Otherwise the creation checker
        /// adds existing and weighted sub-item instances for the class and weighs iCount, the
        /// number about to be created, against each matching item's maximum.
        /// </summary>
        public AlfaLicenseValidationState ApplyObjectCreationPolicy(AlfaLicObjectCreationPolicies oAlfaObjCreationPolicies, string oAlfaclassName, int iCount)
        {
            if (!HasActivePolicy(oAlfaObjCreationPolicies.lstAlfaLicenseItems))
                return null;
            LicObjectCreationPolicy oLicObjCreationPolicy = new LicObjectCreationPolicy();
            return oLicObjCreationPolicy.CanCreateObject(oAlfaObjCreationPolicies, oAlfaclassName, _licMan, iCount);
        }

        /// <summary>
        /// Access is judged per user: the checker returns OK with the licensed expand modules only
        /// when an active, in-date item applies to alfaUserCurrent.
        /// </summary>
        public AlfaLicenseValidationState ApplyCommodityAccessPolicy(AlfaLicUserAccessPolicies oAlfaAccessPolicies, AlfaUser alfaUserCurrent, string sType)
        {
            if (!HasActivePolicy(oAlfaAccessPolicies.lstAlfaLicenseItems))
                return null;
            LicAccessPolicy oLicAccessPolicy = new LicAccessPolicy();
            return oLicAccessPolicy.CheckCommodityAccessibility(_licMan, oAlfaAccessPolicies, alfaUserCurrent);
        }

        /// <summary>
        /// Login rules live in LicUserLoginPolicy, not in this class. As with the other methods,
        /// null means that HasActivePolicy found nothing active.
        /// </summary>
        public AlfaLicenseValidationState ApplyUserLoginPolicy(AlfaLicUserLoginPolicies oAlfaUserLoginPolicies, AlfaUser alfaUserCurrent)
        {
            if (!HasActivePolicy(oAlfaUserLoginPolicies.lstAlfaLicenseItems))
                return null;
            LicUserLoginPolicy oLicUserAccessPolicy = new LicUserLoginPolicy();
            return oLicUserAccessPolicy.CanAllowUserLogin(_licMan, oAlfaUserLoginPolicies, alfaUserCurrent);
        }
    }

    /// <summary>
    /// Same contract as the other four types; its methods appear in a different order, which has no
    /// effect on results.
    /// </summary>
    public class DEVLicense : AlfaLicense, IAlfaLicensePolicy
    {
        public DEVLicense(AlfaLicenseManager olicMan, AlfaLicenseItems oMasterAlfaLicenseItems)
        {
            _licMan = olicMan;
            masterAlfaLicenseItems = oMasterAlfaLicenseItems;
        }

        /// <summary>
        /// A new checker is created for each call, so no counts or states carry over between calls.
        /// </summary>
        public AlfaLicenseValidationState ApplyObjectCreationPolicy(AlfaLicObjectCreationPolicies oAlfaObjCreationPolicies, string oAlfaclassName, int iCount)
        {
            if (!HasActivePolicy(oAlfaObjCreationPolicies.lstAlfaLicenseItems))
                return null;
            LicObjectCreationPolicy oLicObjCreationPolicy = new LicObjectCreationPolicy();
            return oLicObjCreationPolicy.CanCreateObject(oAlfaObjCreationPolicies, oAlfaclassName, _licMan, iCount);
        }

        public AlfaLicenseValidationState ApplyUserLoginPolicy(AlfaLicUserLoginPolicies oAlfaUserLoginPolicies, AlfaUser alfaUserCurrent)
        {
            if (!HasActivePolicy(oAlfaUserLoginPolicies.lstAlfaLicenseItems))
                return null;
            LicUserLoginPolicy oLicUserAccessPolicy = new LicUserLoginPolicy();
            return oLicUserAccessPolicy.CanAllowUserLogin(_licMan, oAlfaUserLoginPolicies, alfaUserCurrent);
        }

        /// <summary>
        /// When access is granted, the result carries the PolicyReference of the first item that
        /// granted it, tying the grant to a policy.
        /// </summary>
        public AlfaLicenseValidationState ApplyCommodityAccessPolicy(AlfaLicUserAccessPolicies oAlfaAccessPolicies, AlfaUser alfaUserCurrent, string sType)
        {
            if (!HasActivePolicy(oAlfaAccessPolicies.lstAlfaLicenseItems))
                return null;
            LicAccessPolicy oLicAccessPolicy = new LicAccessPolicy();
            return oLicAccessPolicy.CheckCommodityAccessibility(_licMan, oAlfaAccessPolicies, alfaUserCurrent);
        }
    }

    /// <summary>
    /// Identical to the other variants, so a change to any Apply method must be repeated in all
    /// five types to keep their results consistent.
    /// </summary>
    public class PLMLicense : AlfaLicense, IAlfaLicensePolicy
    {
        public PLMLicense(AlfaLicenseManager olicMan, AlfaLicenseItems oMasterAlfaLicenseItems)
        {
            _licMan = olicMan;
            masterAlfaLicenseItems = oMasterAlfaLicenseItems;
        }

        /// <summary>
        /// Passing an iCount greater than 1 judges a bulk creation as a whole. The checker warns
        /// rather than fails when at least one more instance would still fit.
        /// </summary>
        public AlfaLicenseValidationState ApplyObjectCreationPolicy(AlfaLicObjectCreationPolicies oAlfaObjCreationPolicies, string oAlfaclassName, int iCount)
        {
            if (!HasActivePolicy(oAlfaObjCreationPolicies.lstAlfaLicenseItems))
                return null;
            LicObjectCreationPolicy oLicObjCreationPolicy = new LicObjectCreationPolicy();
            return oLicObjCreationPolicy.CanCreateObject(oAlfaObjCreationPolicies, oAlfaclassName, _licMan, iCount);
        }

        public AlfaLicenseValidationState ApplyUserLoginPolicy(AlfaLicUserLoginPolicies oAlfaUserLoginPolicies, AlfaUser alfaUserCurrent)
        {
            if (!HasActivePolicy(oAlfaUserLoginPolicies.lstAlfaLicenseItems))
                return null;
            LicUserLoginPolicy oLicUserAccessPolicy = new LicUserLoginPolicy();
            return oLicUserAccessPolicy.CanAllowUserLogin(_licMan, oAlfaUserLoginPolicies, alfaUserCurrent);
        }

        public AlfaLicenseValidationState ApplyCommodityAccessPolicy(AlfaLicUserAccessPolicies oAlfaAccessPolicies, AlfaUser alfaUserCurrent, string sType)
        {
            if (!HasActivePolicy(oAlfaAccessPolicies.lstAlfaLicenseItems))
                return null;
            LicAccessPolicy oLicAccessPolicy = new LicAccessPolicy();
            return oLicAccessPolicy.CheckCommodityAccessibility(_licMan, oAlfaAccessPolicies, alfaUserCurrent);
        }
    }

    /// <summary>
    /// The constructor parameter is named olicMng here, but it fills the same inherited field as in
    /// the other types.
    /// </summary>
    public class QALicense : AlfaLicense, IAlfaLicensePolicy
    {
        public QALicense(AlfaLicenseManager olicMng, AlfaLicenseItems oMasterAlfaLicenseItems)
        {
            _licMan = olicMng;
            masterAlfaLicenseItems = oMasterAlfaLicenseItems;
        }

        /// <summary>
        /// Delegation is the same as in the other types, including the null return when no policy
        /// item is active.
        /// </summary>
        public AlfaLicenseValidationState ApplyObjectCreationPolicy(AlfaLicObjectCreationPolicies oAlfaObjCreationPolicies, string oAlfaclassName, int iCount)
        {
            if (!HasActivePolicy(oAlfaObjCreationPolicies.lstAlfaLicenseItems))
                return null;
            LicObjectCreationPolicy oLicObjCreationPolicy = new LicObjectCreationPolicy();
            return oLicObjCreationPolicy.CanCreateObject(oAlfaObjCreationPolicies, oAlfaclassName, _licMan, iCount);
        }

        public AlfaLicenseValidationState ApplyUserLoginPolicy(AlfaLicUserLoginPolicies oAlfaUserLoginPolicies, AlfaUser alfaUserCurrent)
        {
            if (!HasActivePolicy(oAlfaUserLoginPolicies.lstAlfaLicenseItems))
                return null;
            LicUserLoginPolicy oLicUserAccessPolicy = new LicUserLoginPolicy();
            return oLicUserAccessPolicy.CanAllowUserLogin(_licMan, oAlfaUserLoginPolicies, alfaUserCurrent);
        }

        public AlfaLicenseValidationState ApplyCommodityAccessPolicy(AlfaLicUserAccessPolicies oAlfaAccessPolicies, AlfaUser alfaUserCurrent, string sType)
        {
            if (!HasActivePolicy(oAlfaAccessPolicies.lstAlfaLicenseItems))
                return null;

            LicAccessPolicy oLicAccessPolicy = new LicAccessPolicy();
            return oLicAccessPolicy.CheckCommodityAccessibility(_licMan, oAlfaAccessPolicies, alfaUserCurrent);
        }
    }

    /// <summary>
    /// Same policy contract as the other four types, built on the same three shared checkers.
    /// </summary>
    public class SUPLicense : AlfaLicense, IAlfaLicensePolicy
    {
        public SUPLicense(AlfaLicenseManager olicMng, AlfaLicenseItems oMasterAlfaLicenseItems)
        {
            _licMan = olicMng;
            masterAlfaLicenseItems = oMasterAlfaLicenseItems;
        }

        public AlfaLicenseValidationState ApplyObjectCreationPolicy(AlfaLicObjectCreationPolicies oAlfaObjCreationPolicies, string oAlfaclassName, int iCount)
        {
            if (!HasActivePolicy(oAlfaObjCreationPolicies.lstAlfaLicenseItems))
                return null;
            LicObjectCreationPolicy oLicObjCreationPolicy = new LicObjectCreationPolicy();
            return oLicObjCreationPolicy.CanCreateObject(oAlfaObjCreationPolicies, oAlfaclassName, _licMan, iCount);
        }

        public AlfaLicenseValidationState ApplyUserLoginPolicy(AlfaLicUserLoginPolicies oAlfaUserLoginPolicies, AlfaUser alfaUserCurrent)
        {
            if (!HasActivePolicy(oAlfaUserLoginPolicies.lstAlfaLicenseItems))
                return null;
            LicUserLoginPolicy oLicUserAccessPolicy = new LicUserLoginPolicy();
            return oLicUserAccessPolicy.CanAllowUserLogin(_licMan, oAlfaUserLoginPolicies, alfaUserCurrent);
        }

        public AlfaLicenseValidationState ApplyCommodityAccessPolicy(AlfaLicUserAccessPolicies oAlfaAccessPolicies, AlfaUser alfaUserCurrent, string sType)
        {
            if (!HasActivePolicy(oAlfaAccessPolicies.lstAlfaLicenseItems))
                return null;

            LicAccessPolicy oLicAccessPolicy = new LicAccessPolicy();
            // The access checker receives only the manager, the policy group and the user.
            return oLicAccessPolicy.CheckCommodityAccessibility(_licMan, oAlfaAccessPolicies, alfaUserCurrent);
        }
    }

}
