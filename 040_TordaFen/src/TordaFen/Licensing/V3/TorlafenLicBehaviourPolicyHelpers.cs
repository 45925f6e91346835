namespace TordaFen.Licensing.V3
{
    /// <summary>
    /// Each licence type class below applies the same three policies. A null result means the
    /// policy list has no active item, which is not a failure.
    /// </summary>
    public class CUSTLicense : TorlafenLicense, ITorlafenLicensePolicy
    {
        public CUSTLicense(TorlafenLicenseManager olicMan, TorlafenLicenseItems oMasterTorlafenLicenseItems)
        {
            _licMan = olicMan;
            masterTorlafenLicenseItems = oMasterTorlafenLicenseItems;
        }

        /// <summary>
        /// iCount is how many records are about to be created of the class named by oAlfaclassName.
        /// </summary>
        public TorlafenLicenseValidationState ApplyObjectCreationPolicy(TorlafenLicObjectCreationPolicies oTorlafenObjCreationPolicies, string oAlfaclassName, int iCount)
        {
            if (!HasActivePolicy(oTorlafenObjCreationPolicies.lstTorlafenLicenseItems))
                return null;
            LicObjectCreationPolicy oLicObjCreationPolicy = new LicObjectCreationPolicy();
            return oLicObjCreationPolicy.CanCreateObject(oTorlafenObjCreationPolicies, oAlfaclassName, _licMan, iCount);
        }

        /// <summary>
        /// sType is not read; access is decided from the policies and the user alone.
        /// </summary>
        public TorlafenLicenseValidationState ApplyCommodityAccessPolicy(TorlafenLicUserAccessPolicies oTorlafenAccessPolicies, TorlafenUser torlafenUserCurrent, string sType)
        {
            if (!HasActivePolicy(oTorlafenAccessPolicies.lstTorlafenLicenseItems))
                return null;
            LicAccessPolicy oLicAccessPolicy = new LicAccessPolicy();
            return oLicAccessPolicy.CheckCommodityAccessibility(_licMan, oTorlafenAccessPolicies, torlafenUserCurrent);
        }

        public TorlafenLicenseValidationState ApplyUserLoginPolicy(TorlafenLicUserLoginPolicies oTorlafenUserLoginPolicies, TorlafenUser torlafenUserCurrent)
        {
            if (!HasActivePolicy(oTorlafenUserLoginPolicies.lstTorlafenLicenseItems))
                return null;
            LicUserLoginPolicy oLicUserAccessPolicy = new LicUserLoginPolicy();
            return oLicUserAccessPolicy.CanAllowUserLogin(_licMan, oTorlafenUserLoginPolicies, torlafenUserCurrent);
        }
    }

    /// <summary>
    /// Same policy handling as the other licence types; only the type it stands for differs.
    /// </summary>
    public class DEVLicense : TorlafenLicense, ITorlafenLicensePolicy
    {
        public DEVLicense(TorlafenLicenseManager olicMan, TorlafenLicenseItems oMasterTorlafenLicenseItems)
        {
            _licMan = olicMan;
            masterTorlafenLicenseItems = oMasterTorlafenLicenseItems;
        }

        public TorlafenLicenseValidationState ApplyObjectCreationPolicy(TorlafenLicObjectCreationPolicies oTorlafenObjCreationPolicies, string oAlfaclassName, int iCount)
        {
            if (!HasActivePolicy(oTorlafenObjCreationPolicies.lstTorlafenLicenseItems))
                return null;
            LicObjectCreationPolicy oLicObjCreationPolicy = new LicObjectCreationPolicy();
            return oLicObjCreationPolicy.CanCreateObject(oTorlafenObjCreationPolicies, oAlfaclassName, _licMan, iCount);
        }

        public TorlafenLicenseValidationState ApplyUserLoginPolicy(TorlafenLicUserLoginPolicies oTorlafenUserLoginPolicies, TorlafenUser torlafenUserCurrent)
        {
            if (!HasActivePolicy(oTorlafenUserLoginPolicies.lstTorlafenLicenseItems))
                return null;
            LicUserLoginPolicy oLicUserAccessPolicy = new LicUserLoginPolicy();
            return oLicUserAccessPolicy.CanAllowUserLogin(_licMan, oTorlafenUserLoginPolicies, torlafenUserCurrent);
        }

        public TorlafenLicenseValidationState ApplyCommodityAccessPolicy(TorlafenLicUserAccessPolicies oTorlafenAccessPolicies, TorlafenUser torlafenUserCurrent, string sType)
        {
            if (!HasActivePolicy(oTorlafenAccessPolicies.lstTorlafenLicenseItems))
                return null;
            LicAccessPolicy oLicAccessPolicy = new LicAccessPolicy();
            return oLicAccessPolicy.CheckCommodityAccessibility(_licMan, oTorlafenAccessPolicies, torlafenUserCurrent);
        }
    }

    /// <summary>
    /// Same policy handling as the other licence types; only the type it stands for differs.
    /// </summary>
    public class PLMLicense : TorlafenLicense, ITorlafenLicensePolicy
    {
        public PLMLicense(TorlafenLicenseManager olicMan, TorlafenLicenseItems oMasterTorlafenLicenseItems)
        {
            _licMan = olicMan;
            masterTorlafenLicenseItems = oMasterTorlafenLicenseItems;
        }

        public TorlafenLicenseValidationState ApplyObjectCreationPolicy(TorlafenLicObjectCreationPolicies oTorlafenObjCreationPolicies, string oAlfaclassName, int iCount)
        {
            if (!HasActivePolicy(oTorlafenObjCreationPolicies.lstTorlafenLicenseItems))
                return null;
            LicObjectCreationPolicy oLicObjCreationPolicy = new LicObjectCreationPolicy();
            return oLicObjCreationPolicy.CanCreateObject(oTorlafenObjCreationPolicies, oAlfaclassName, _licMan, iCount);
        }

        public TorlafenLicenseValidationState ApplyUserLoginPolicy(TorlafenLicUserLoginPolicies oTorlafenUserLoginPolicies, TorlafenUser torlafenUserCurrent)
        {
            if (!HasActivePolicy(oTorlafenUserLoginPolicies.lstTorlafenLicenseItems))
                return null;
            LicUserLoginPolicy oLicUserAccessPolicy = new LicUserLoginPolicy();
            return oLicUserAccessPolicy.CanAllowUserLogin(_licMan, oTorlafenUserLoginPolicies, torlafenUserCurrent);
        }

        public TorlafenLicenseValidationState ApplyCommodityAccessPolicy(TorlafenLicUserAccessPolicies oTorlafenAccessPolicies, TorlafenUser torlafenUserCurrent, string sType)
        {
            if (!HasActivePolicy(oTorlafenAccessPolicies.lstTorlafenLicenseItems))
                return null;
            LicAccessPolicy oLicAccessPolicy = new LicAccessPolicy();
            return oLicAccessPolicy.CheckCommodityAccessibility(_licMan, oTorlafenAccessPolicies, torlafenUserCurrent);
        }
    }

    /// <summary>
    /// Same policy handling as the other licence types; only the type it stands for differs.
    /// </summary>
    public class QALicense : TorlafenLicense, ITorlafenLicensePolicy
    {
        public QALicense(TorlafenLicenseManager olicMng, TorlafenLicenseItems oMasterTorlafenLicenseItems)
        {
            _licMan = olicMng;
            masterTorlafenLicenseItems = oMasterTorlafenLicenseItems;
        }

        public TorlafenLicenseValidationState ApplyObjectCreationPolicy(TorlafenLicObjectCreationPolicies oTorlafenObjCreationPolicies, string oAlfaclassName, int iCount)
        {
            if (!HasActivePolicy(oTorlafenObjCreationPolicies.lstTorlafenLicenseItems))
                return null;
            LicObjectCreationPolicy oLicObjCreationPolicy = new LicObjectCreationPolicy();
            return oLicObjCreationPolicy.CanCreateObject(oTorlafenObjCreationPolicies, oAlfaclassName, _licMan, iCount);
        }

        public TorlafenLicenseValidationState ApplyUserLoginPolicy(TorlafenLicUserLoginPolicies oTorlafenUserLoginPolicies, TorlafenUser torlafenUserCurrent)
        {
            if (!HasActivePolicy(oTorlafenUserLoginPolicies.lstTorlafenLicenseItems))
                return null;
            LicUserLoginPolicy oLicUserAccessPolicy = new LicUserLoginPolicy();
            return oLicUserAccessPolicy.CanAllowUserLogin(_licMan, oTorlafenUserLoginPolicies, torlafenUserCurrent);
        }

        public TorlafenLicenseValidationState ApplyCommodityAccessPolicy(TorlafenLicUserAccessPolicies oTorlafenAccessPolicies, TorlafenUser torlafenUserCurrent, string sType)
        {
            if (!HasActivePolicy(oTorlafenAccessPolicies.lstTorlafenLicenseItems))
                return null;

            LicAccessPolicy oLicAccessPolicy = new LicAccessPolicy();
            return oLicAccessPolicy.CheckCommodityAccessibility(_licMan, oTorlafenAccessPolicies, torlafenUserCurrent);
        }
    }

    /// <summary>
    /// Same policy handling as the other licence types; only the type it stands for differs.
    /// </summary>
    public class SUPLicense : TorlafenLicense, ITorlafenLicensePolicy
    {
        public SUPLicense(TorlafenLicenseManager olicMng, TorlafenLicenseItems oMasterTorlafenLicenseItems)
        {
            _licMan = olicMng;
            masterTorlafenLicenseItems = oMasterTorlafenLicenseItems;
        }

        public TorlafenLicenseValidationState ApplyObjectCreationPolicy(TorlafenLicObjectCreationPolicies oTorlafenObjCreationPolicies, string oAlfaclassName, int iCount)
        {
            if (!HasActivePolicy(oTorlafenObjCreationPolicies.lstTorlafenLicenseItems))
                return null;
            LicObjectCreationPolicy oLicObjCreationPolicy = new LicObjectCreationPolicy();
            return oLicObjCreationPolicy.CanCreateObject(oTorlafenObjCreationPolicies, oAlfaclassName, _licMan, iCount);
        }

        public TorlafenLicenseValidationState ApplyUserLoginPolicy(TorlafenLicUserLoginPolicies oTorlafenUserLoginPolicies, TorlafenUser torlafenUserCurrent)
        {
            if (!HasActivePolicy(oTorlafenUserLoginPolicies.lstTorlafenLicenseItems))
                return null;
            LicUserLoginPolicy oLicUserAccessPolicy = new LicUserLoginPolicy();
            return oLicUserAccessPolicy.CanAllowUserLogin(_licMan, oTorlafenUserLoginPolicies, torlafenUserCurrent);
        }

        public TorlafenLicenseValidationState ApplyCommodityAccessPolicy(TorlafenLicUserAccessPolicies oTorlafenAccessPolicies, TorlafenUser torlafenUserCurrent, string sType)
        {
            if (!HasActivePolicy(oTorlafenAccessPolicies.lstTorlafenLicenseItems))
                return null;

            LicAccessPolicy oLicAccessPolicy = new LicAccessPolicy();
            return oLicAccessPolicy.CheckCommodityAccessibility(_licMan, oTorlafenAccessPolicies, torlafenUserCurrent);
        }
    }

}
