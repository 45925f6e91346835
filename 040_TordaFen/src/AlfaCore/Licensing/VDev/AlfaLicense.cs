/*
 * Development license record, shaped much like the V5 one but without an instance type. It grants
 * every expand module and class, has unbounded counts and gives no design-time workspace support.
 * Validity needs the product version to start with Version and the expiry to lie after the check
 * date. ProductScopeManager treats this type as licensing every defined workspace, and
 * ReadLicense_V5 returns an instance of it.
 */
using QuanoLix;
using QuanoLix.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace AlfaCore.Licensing.VDev
{
    /// <summary>
    /// License record for versions 10.8 onwards. 
    /// </summary>

    [XmlRoot(ElementName = "License")]
    public class AlfaLicense : IAlfaLicense
    {
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
        public List<AlfaCore.Design.ExpandModule.Types> LicensedExpandModules = new List<Design.ExpandModule.Types>();
        public AlfaReference ExpandModuleLicPolicy = AlfaReference.Empty;
        public FenlaNex.Licensing.General.LicenseType LicensedEnvironment;

        public string IssuedFor => CustomerName;

        public DateTime ValidUntil;
        public string CustomerName = string.Empty;
        /// <summary>
        /// No default here: on a fresh instance Version is null, and StartsWith(null) throws
        /// ArgumentNullException in CheckValidity once a product version is found.
        /// </summary>
        public string Version;
        public FenlaNex.Licensing.General.EnvironmentType EnvironmentType;

        bool hasExpand;
        bool hasDeveloper;
        bool isPartner;

        private List<Workspace> workspaces = new List<Workspace>();

        public bool HasExpand => hasExpand;
        public bool HasDeveloper => hasDeveloper;
        public bool IsPartner
        {
            get => isPartner;
            set => isPartner = value;
        }

        public void SetIsPartner(bool hasPartnerSet)
        {
            isPartner = hasPartnerSet;
        }

        public KeyVersion LicVersion => KeyVersion.V5;

        /// <summary>
        /// Checks wheter the license is valid based on allowed briritor version and valid date
        /// </summary>
        public bool CheckValidity(DateTime aDate)
        {
            bool isValidVersion = false;
            bool isValidDate = false;

            Assembly entryAssembly = System.Reflection.Assembly.GetEntryAssembly();

            // With no entry assembly, or with no product version, the version check fails and so
            // does the license.
            if (entryAssembly != null)
            {
                string productVersion = SystemExtensions.GetProductVersion(entryAssembly);
                if (productVersion != null)
                {
                    if (productVersion.StartsWith(this.Version))
                    {
                        isValidVersion = true;
                    }
                    else
                    {
                        LogHelper.WriteWarning(LogSubjects.General,
                            $"The provided license is only valid for version {this.Version} of Briritor, while the installed version is {productVersion}.");
                    }
                }
            }
            else
            {
                LogHelper.WriteWarning(LogSubjects.General, $"License version can not be checked");
            }

            // Strict comparison; an unset ValidUntil is DateTime.MinValue, so it is never after
            // any date and the license counts as expired.
            if (this.ValidUntil > aDate)
            {
                isValidDate = true;
            }
            else
            {
                LogHelper.WriteWarning(LogSubjects.General,
                    "The provided license has expired on " + this.ValidUntil.ToShortDateString() + ".");
            }

            if (isValidDate & isValidVersion)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always false, unlike V5, which ties this to the environment and license type.
        /// </summary>
        public bool SupportWorkspaces_Design => false;

        public List<Workspace> Workspaces => workspaces;

        /// <summary>
        /// Each entry is the workspace's ToString, Name (ID), not its bare name: Name Risk with ID
        /// 7 gives 'Risk (7)'. A null or empty list gives an empty string.
        /// </summary>
        public string WorkspacesToSQLString
        {
            get
            {
                if (workspaces is null || !workspaces.Any())   return string.Empty;

                var whereClause = workspaces.Select(x => "'" + x.ToString().Replace("'", "''") + "'").ToList();

                return string.Join(",", whereClause);
            }
        }

        public void AddWorkspace(Workspace workspace)
        {
            workspaces.Add(workspace);
        }

        /// <summary>
        /// No limits apply: this method and the two below return the maximum or true for any
        /// argument.
        /// </summary>
        public int GetMaxClassInstancesCount(string aClassName)
        {
            return int.MaxValue;
        }

        public int GetMaxConcurrentUserCount()
        {
            return int.MaxValue;
        }

        public bool HasClasses(AlfaStrArray aCapability)
        {
            return true;
        }

        /// <summary>
        /// Every module is granted for any aType, with no Developer-mode condition as in V5.
        /// </summary>
        public bool HasExpandModule(AlfaCore.Design.ExpandModule.Types aType)
        {
            return true;
        }

        public void SetDeveloperAccess(bool hasAccess)
        {
            this.hasDeveloper = hasAccess;
        }

        public void SetExpandAccess(bool hasAccess)
        {
            this.hasExpand = hasAccess;
        }
    }
}
