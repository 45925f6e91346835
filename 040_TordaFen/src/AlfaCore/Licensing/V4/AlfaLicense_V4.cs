using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using QuanoLix;
using QuanoLix.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Environment = System.Environment;
using ExpandModule = AlfaCore.Design.ExpandModule;

namespace AlfaCore.Licensing.V4
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [Obsolete]
    [System.Xml.Serialization.XmlRoot(ElementName = "License")]
    public class AlfaLicense : IAlfaLicense
    {
        #region Public Functions
        /// <summary>
        /// Checks if the license is valid for this version and date
        /// </summary>
        /// <param name="aDate">Current date to compare with, should be UTC</param>
        /// <returns>bool that signals licence validity for this version or date</returns> 
        public new bool CheckValidity(DateTime aDate)
        {
            bool versionValid = false;
            bool dateValid = false;

            // check the version
            System.Reflection.Assembly entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                string aVersion = entryAssembly.GetProductVersion();
                if (aVersion != null)
                {
                    if (aVersion.StartsWith(Version))
                        versionValid = true;
                    else
                        LogHelper.WriteWarning(LogSubjects.Model, $"The provided license is only valid for version {Version} of Briritor, while the installed version is {aVersion}.");
                }
            }
            else
            {
                LogHelper.WriteWarning(LogSubjects.Model, "License version can not be checked");
            }

            // check validation date
            if (ValidUntil > aDate)
                dateValid = true;
            else
                LogHelper.WriteWarning(LogSubjects.Model, "The provided license has expired on " + ValidUntil.ToShortDateString() + ".");

            if (versionValid && dateValid)
                return true;
            return false;
        }

        /// <summary>
        /// Returns true if the license supports the creation of a workspace
        /// </summary>
        public bool SupportWorkspaces_Design => (LicensedEnvironment == FenlaNex.Licensing.General.LicenseType.InternalConfigAccess) && (EnvironmentType == FenlaNex.Licensing.General.EnvironmentType.Internal);

        /// <summary>
        /// Returns the workspaces the license support
        /// </summary>
        public List<Workspace> Workspaces
        {
            get { return workspaces; }
        }

        /// <summary>
        /// Adds a capabilty to the capability list of the current license
        /// </summary>
        /// <param name="workspace">Workspace</param>
        public void AddWorkspace(Workspace workspace)
        {
            workspaces.Add(workspace);
        }

        /// <summary>
        /// Retrieves the maximum number of instances allowed for this class
        /// </summary>
        /// <param name="aClassName">Name of the class to be checked</param>
        /// <returns>The number of instances</returns>
        /// <remarks>Has to be adapted based on the agreed license pricing model</remarks>
        public int GetMaxClassInstancesCount(string aClassName)
        {
            return int.MaxValue;
        }

        /// <summary>
        /// Retrievs the maximum number of concurrent user login
        /// </summary>
        /// <returns>int defining the number of users></returns>
        /// <remarks>This is no longer supported, therefore it has been removed from the license</remarks>
        public int GetMaxConcurrentUserCount()
        {
            return int.MaxValue;
        }

        /// <summary>
        /// Returns true if the license includes all the capabilities
        /// </summary>
        /// <param name="aCapability">Array with the capabilities to be checked</param>
        /// <returns>TRUE if all capabilities are included</returns>
        public bool HasClasses(AlfaStrArray aCapability)
        {
            return true;
        }

        /// <summary>
        /// Checks if the license holds information about a specific expand module
        /// </summary>
        /// <param name="aType">Expand Module Type to check for</param>
        public bool HasExpandModule(ExpandModule.Types aType)
        {
            if (LicensedExpandModules.Count <= 0 && (AlfaRunTimeEnv.LicenseManager._CurrentLicMode == LicenseMode.Developer))
                return true;

            return LicensedExpandModules.Contains(aType);
        }

        /// <summary>
        /// Reflects what the license enables the user to change
        /// </summary>
        /// <param name="hasAccess"></param>
        public void SetDeveloperAccess(bool hasAccess)
        {
            hasDeveloper = hasAccess;
        }

        /// <summary>
        /// Reflects what the license enables the user to change
        /// </summary>
        public void SetExpandAccess(bool hasAccess)
        {
            hasExpand = hasAccess;
        }
        #endregion

        #region Public Properties

        public string IssuedFor => string.Empty;

        /// <summary>Gets a value indicating whether this license allows expand modifications.</summary>
        public bool HasExpand => hasExpand;

        /// <summary>Gets a value indicating whether this license allows developer modifications.</summary>
        public bool HasDeveloper => hasDeveloper;

        public KeyVersion LicVersion => KeyVersion.V4;
        bool IAlfaLicense.IsPartner => false;
        #endregion
        #region Fields

        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
        public List<ExpandModule.Types> LicensedExpandModules =
            new List<ExpandModule.Types>();

        public AlfaReference ExpandModuleLicPolicy = AlfaReference.Empty;

        public FenlaNex.Licensing.General.LicenseType LicensedEnvironment = FenlaNex.Licensing.General.LicenseType.None;

        public FenlaNex.Licensing.General.EnvironmentType EnvironmentType = FenlaNex.Licensing.General.EnvironmentType.None;

        public string CustomerName = string.Empty;

        private List<Workspace> workspaces =
            new List<Workspace>();

        /// <summary>
        /// States if this license has the right to use expand modules
        /// </summary>
        private bool hasExpand;

        /// <summary>
        /// States if this license has the right to use developer mode
        /// </summary>
        private bool hasDeveloper;

        /// <summary>
        /// States the date at which the license ceases to be valid
        /// </summary>
        public new DateTime ValidUntil;

        public string Version;
        #endregion
    }

    [Obsolete]
    public static class Utils
    {
        public static string WriteLicense_V4(AlfaLicense license)
        {
            var header = LicenseUtils.WriteKeyHeader(new LicenseVersion { Version = KeyVersion.V4 });
            var lic = FenlaNex.Licensing.General.EncryptionManager.EncryptToBase64(JsonConvert.SerializeObject(license),
                Environment.MachineName);
            return header + "." + lic;
        }

        public static IAlfaLicense ReadLicense_V4(string encryptedLicense)
        {
            try
            {
                return JsonConvert.DeserializeObject<AlfaLicense>(FenlaNex.Licensing.General.EncryptionManager.DecryptFromBase64(encryptedLicense, Environment.MachineName));
            }
            catch
            {
                throw new AlfaException(AlfaError.WRONG_KEY);
            }
        }

        /// <summary>
        /// Imports a license from the provided file name
        /// </summary>
        /// <param name="fileToBeImported">full file path to the licence file</param>
        /// <returns>true if the import was successfull</returns>
        public static (bool, string) ImportLicenseFromFile(string fileToBeImported,
            out (string licenseContent, string customerName, FenlaNex.Licensing.General.LicenseType licensedEnv, FenlaNex.Licensing.General.EnvironmentType envType, DateTime validUntil, string version) importLicenseFile)
        {
            var result = FenlaNex.Licensing.General.EncryptionManager.DecryptFromFile(fileToBeImported);
            var keyVersion = result.Item1;
            var keyData = result.Item2;

            if (keyVersion == "LICA1106")
            {
                var licItem =
                    JsonConvert.DeserializeObject<FenlaNex.Licensing.V4.AlfaLic>(keyData);

                if (licItem != null)
                {
                    var license = new AlfaLicense
                    {
                        ValidUntil = licItem.GeneralInfo.ValidUntil,
                        Version = licItem.GeneralInfo.LicensedVersion,
                        LicensedEnvironment = licItem.LicenseType,
                        CustomerName = licItem.GeneralInfo.CustomerName
                    };

                    if (licItem.Designers.Class)
                        license.LicensedExpandModules.Add(ExpandModule.Types.ClassDesigner);
                    if (licItem.Designers.Presentation)
                        license.LicensedExpandModules.Add(ExpandModule.Types.PMDesigner);
                    if (licItem.Designers.Icon)
                        license.LicensedExpandModules.Add(ExpandModule.Types.IconDesigner);
                    if (licItem.Designers.Report)
                        license.LicensedExpandModules.Add(ExpandModule.Types.ReportDesigner);
                    if (licItem.Designers.Publication)
                        license.LicensedExpandModules.Add(ExpandModule.Types.PublicationDesigner);
                    if (licItem.Designers.Workflow)
                        license.LicensedExpandModules.Add(ExpandModule.Types.WFDesigner);
                    if (licItem.Designers.Survey)
                        license.LicensedExpandModules.Add(ExpandModule.Types.SRVDesigner);
                    if (licItem.Designers.Diagram)
                        license.LicensedExpandModules.Add(ExpandModule.Types.DiagramDesigner);
                    if (licItem.Designers.BusinessFunction)
                        license.LicensedExpandModules.Add(ExpandModule.Types.FunctionDesinger);
                    if (licItem.Designers.Adif)
                        license.LicensedExpandModules.Add(ExpandModule.Types.ADIFDesigner);
                    if (licItem.Designers.Administrator)
                        license.LicensedExpandModules.Add(ExpandModule.Types.AdminDesigner);
                    if (licItem.Designers.Utilities)
                        license.LicensedExpandModules.Add(ExpandModule.Types.UtilDesigner);
                    if (licItem.Designers.Reusable)
                        license.LicensedExpandModules.Add(ExpandModule.Types.AEMFDesigner);
                    if (licItem.Designers.DataWorkbench)
                        license.LicensedExpandModules.Add(ExpandModule.Types.DataWorkbenchDesigner);

                    license.LicensedExpandModules.Add(ExpandModule.Types.SystemAdministrator);
                    license.LicensedExpandModules.Add(ExpandModule.Types.ManagersMenu);

                    if (licItem.Workspaces.Fastlane)
                        license.AddWorkspace(
                            new Workspace { Name = "IT Transformation Server - FastLane", ProductCode = "AFLXX" });
                    if (licItem.Workspaces.Accelerator)
                        license.AddWorkspace(
                            new Workspace { Name = "IT Transformation Server - Accelerator", ProductCode = "DBPX4" });
                    if (licItem.Workspaces.EnterpriseArchitecture)
                        license.AddWorkspace(new Workspace { Name = "Enterprise Architecture Management", ProductCode = "ABTEX" });
                    if (licItem.Workspaces.StrategicPortfolio)
                        license.AddWorkspace(new Workspace { Name = "Strategic Portfolio Management", ProductCode = "ABTSX" });
                    if (licItem.Workspaces.ContractManagement)
                        license.AddWorkspace(new Workspace { Name = "Contract Management", ProductCode = "ABTCX" });
                    if (licItem.Workspaces.TargetArchitecture)
                        license.AddWorkspace(new Workspace { Name = "Target Architecture Planning", ProductCode = "ABTTX" });
                    if (licItem.Workspaces.LeanPortfolio)
                        license.AddWorkspace(new Workspace { Name = "Lean Portfolio Management", ProductCode = "ABTLX" });
                    if (licItem.Workspaces.RiskManagement)
                        license.AddWorkspace(new Workspace { Name = "Risk Management", ProductCode = "ABTRX" });

                    if (licItem.LicenseType == FenlaNex.Licensing.General.LicenseType.InternalAppAccess)
                    {
                        license.SetDeveloperAccess(true);
                        license.SetExpandAccess(true);
                    }

                    if (licItem.LicenseType == FenlaNex.Licensing.General.LicenseType.InternalConfigAccess)
                    {
                        license.SetDeveloperAccess(true);
                        license.SetExpandAccess(true);
                    }

                    if (licItem.LicenseType == FenlaNex.Licensing.General.LicenseType.ExternalAppAccess)
                    {
                        license.SetExpandAccess(true);
                    }

                    switch (licItem.GeneralInfo.EnvType)
                    {
                        case FenlaNex.Licensing.General.EnvironmentType.FastLane:
                            license.EnvironmentType = FenlaNex.Licensing.General.EnvironmentType.FastLane;
                            break;
                        case FenlaNex.Licensing.General.EnvironmentType.Accelerator:
                            license.EnvironmentType = FenlaNex.Licensing.General.EnvironmentType.Accelerator;
                            break;
                        case FenlaNex.Licensing.General.EnvironmentType.Enterprise:
                            license.EnvironmentType = FenlaNex.Licensing.General.EnvironmentType.Enterprise;
                            break;
                        case FenlaNex.Licensing.General.EnvironmentType.OnPremises:
                            license.EnvironmentType = FenlaNex.Licensing.General.EnvironmentType.OnPremises;
                            break;
                        case FenlaNex.Licensing.General.EnvironmentType.Internal:
                            license.EnvironmentType = FenlaNex.Licensing.General.EnvironmentType.Internal;
                            break;
                    }

                    importLicenseFile = (WriteLicense_V4(license),
                        license.CustomerName,
                        license.LicensedEnvironment,
                        license.EnvironmentType,
                        license.ValidUntil,
                        license.Version);

                    return (true, "License was imported successfully");
                }
            }

            importLicenseFile = ("", "", FenlaNex.Licensing.General.LicenseType.None, FenlaNex.Licensing.General.EnvironmentType.None, DateTime.Now, "");
            return (false, "The License file format is currently not supported!");
        }
    }
}
