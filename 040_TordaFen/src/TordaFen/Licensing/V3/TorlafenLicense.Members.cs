using System;
using System.Collections.Generic;

namespace AlfaCore.Licensing.V3
{
    public partial class AlfaLicense
    {
        private readonly List<Workspace> workspaces = new List<Workspace>();

        /// <summary>
        /// A V3 licence names no design workspaces, so it grants no design access to them.
        /// </summary>
        public bool SupportWorkspaces_Design => false;

        /// <summary>
        /// A V3 licence lists no workspaces: the list stays empty.
        /// </summary>
        public List<Workspace> Workspaces => workspaces;

        /// <summary>
        /// A V3 licence carries no partner flag, so it is not a partner licence.
        /// </summary>
        public bool IsPartner => false;

        /// <summary>
        /// The environment the licence was read for.
        /// </summary>
        public string IssuedFor => EnvName;

        /// <summary>
        /// Valid on aDate when one of the licence's policy items is active and its validity
        /// period covers that day. A licence without policy items is not valid.
        /// </summary>
        bool IAlfaLicense.CheckValidity(DateTime aDate)
        {
            if (masterAlfaLicenseItems == null)
                return false;
            return IsValidOn(masterAlfaLicenseItems.UserLoginPolicies, aDate)
                || IsValidOn(masterAlfaLicenseItems.ObjectCreationPolicies, aDate)
                || IsValidOn(masterAlfaLicenseItems.UserAccessPolicies, aDate);
        }

        private static bool IsValidOn(AlfaLicenseItemPolicies policies, DateTime aDate)
        {
            if (policies?.lstAlfaLicenseItems == null)
                return false;
            return policies.lstAlfaLicenseItems.Exists(item => item != null && item.IsActive
                && aDate.Date >= item.ValidFrom.Date && aDate.Date <= item.ValidTo.Date);
        }
    }
}
