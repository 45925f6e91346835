/*
 * Converts version-5 licenses between an AlfaLicense object and an encrypted text form, and builds
 * that text from an imported license file. ImportLicenseFromFile decrypts the file, accepts only
 * one key-version tag, and maps the file's model onto a new AlfaLicense: designer modules,
 * workspaces, access rights, environment, instance type and the partner flag. It then passes that
 * license to WriteLicense_V5, so the returned content is meant to be read back by ReadLicense_V5
 * given the same key. Both methods use the machine name whenever the key is null or empty.
 */
using System;
using QuanoLix;
using Newtonsoft.Json;
using Types = AlfaCore.Design.ExpandModule.Types;

namespace AlfaCore.Licensing.V5
{
    public static class Utils
    {
        public static string WriteLicense_V5(AlfaLicense license, string encryptionKey = "")
        {
            // An empty key falls back to the machine name, so text written without a key is tied
            // to the name of the machine that wrote it.
            if (string.IsNullOrEmpty(encryptionKey))
                encryptionKey = Environment.MachineName;

            var header = LicenseUtils.WriteKeyHeader(new LicenseVersion { Version = KeyVersion.V5 });
            var lic = FenlaNex.Licensing.General.EncryptionManager.EncryptToBase64(
                JsonConvert.SerializeObject(license), encryptionKey);
            // The result is the version header, a dot, then the encrypted JSON of the whole
            // license object.
            return header + "." + lic;
        }

        public static IAlfaLicense ReadLicense_V5(string encryptedLicense, string encryptionKey = "")
        {
            // Same fallback as in WriteLicense_V5, so omitting the key on both sides uses the
            // machine name for both.
            if (string.IsNullOrEmpty(encryptionKey))
                encryptionKey = Environment.MachineName;

            try
            {
                return JsonConvert.DeserializeObject<AlfaLicense>(
                    FenlaNex.Licensing.General.EncryptionManager.DecryptFromBase64(encryptedLicense,
                        encryptionKey));
            }
            catch
            {
                // If the given key fails to decrypt or deserialize, the machine name is tried
                // next. When no key was given, this repeats the same attempt.
                try
                {
                    return JsonConvert.DeserializeObject<AlfaLicense>(
                        FenlaNex.Licensing.General.EncryptionManager.DecryptFromBase64(encryptedLicense,
                            Environment.MachineName));
                }
                catch
                {
                    // Every failure from either attempt ends here as WRONG_KEY, and the original
                    // exception is dropped.
                    throw new AlfaException(AlfaError.WRONG_KEY);
                }
            }
        }

        /// <summary>
        ///     Imports a license from the provided file name
        /// </summary>
        /// <param name="fileToBeImported">full file path to the licence file</param>
        /// <returns>true if the import was successfull</returns>
        public static (bool, string) ImportLicenseFromFile(string fileToBeImported, string encryptionKey,
            out (string licenseContent, string customerName, FenlaNex.Licensing.General.LicenseType licensedEnv,
                FenlaNex.Licensing.General.EnvironmentType envType,
                FenlaNex.Licensing.General.InstanceType instType, DateTime validUntil, string version)
                importLicenseFile)
        {
            // The decrypted file yields a key-version tag and the raw JSON payload. Nothing in
            // this method catches errors thrown while reading or decrypting the file.
            var (keyVersion, keyData) = FenlaNex.Licensing.General.EncryptionManager.DecryptFromFile(
                fileToBeImported);

            // Only this tag is parsed. Any other tag skips straight to the unsupported-format
            // result.
            if (keyVersion == "LICA1109")
            {
                var licItem =
                    JsonConvert.DeserializeObject<FenlaNex.Licensing.V_11_7.AlfaLic>(keyData);

                // A null result from deserialization also falls through to the unsupported-format
                // result.
                if (licItem != null)
                {
                    // ParseExact needs the date as four-digit year, two-digit month and two-digit
                    // day joined by hyphens. Any other text throws a FormatException that is not
                    // caught here.
                    var license = new AlfaLicense
                    {
                        ValidUntil = DateTime.ParseExact(licItem.GeneralInfo.ValidUntil, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                        Version = licItem.GeneralInfo.LicensedVersion,
                        LicensedEnvironment = licItem.LicenseType,
                        CustomerName = licItem.GeneralInfo.CustomerName,
                        InstanceType = licItem.GeneralInfo.InstType
                    };

                    // Each true designer flag adds exactly one expand module, in this fixed order.
                    if (licItem.Designers.Class)
                        license.LicensedExpandModules.Add(Types.ClassDesigner);
                    if (licItem.Designers.Presentation)
                        license.LicensedExpandModules.Add(Types.PMDesigner);
                    if (licItem.Designers.Icon)
                        license.LicensedExpandModules.Add(Types.IconDesigner);
                    if (licItem.Designers.Report)
                        license.LicensedExpandModules.Add(Types.ReportDesigner);
                    if (licItem.Designers.Publication)
                        license.LicensedExpandModules.Add(Types.PublicationDesigner);
                    if (licItem.Designers.Workflow)
                        license.LicensedExpandModules.Add(Types.WFDesigner);
                    if (licItem.Designers.Survey)
                        license.LicensedExpandModules.Add(Types.SRVDesigner);
                    if (licItem.Designers.Diagram)
                        license.LicensedExpandModules.Add(Types.DiagramDesigner);
                    if (licItem.Designers.BusinessFunction)
                        license.LicensedExpandModules.Add(Types.FunctionDesinger);
                    if (licItem.Designers.Adif)
                        license.LicensedExpandModules.Add(Types.ADIFDesigner);
                    if (licItem.Designers.Administrator)
                        license.LicensedExpandModules.Add(Types.AdminDesigner);
                    if (licItem.Designers.Utilities)
                        license.LicensedExpandModules.Add(Types.UtilDesigner);
                    if (licItem.Designers.Reusable)
                        license.LicensedExpandModules.Add(Types.AEMFDesigner);
                    if (licItem.Designers.DataWorkbench)
                        license.LicensedExpandModules.Add(Types.DataWorkbenchDesigner);

                    // These two modules are added whatever the flags say, so an imported license
                    // never has an empty module list.
                    license.LicensedExpandModules.Add(Types.SystemAdministrator);
                    license.LicensedExpandModules.Add(Types.ManagersMenu);

                    // Each true workspace flag adds one workspace with a fixed name and product
                    // code.
                    if (licItem.Workspaces.Fastlane)
                        license.AddWorkspace(
                            new Workspace { Name = "IT Transformation Server - FastLane", ProductCode = "AFLXX" });
                    if (licItem.Workspaces.Enterprise)
                        license.AddWorkspace(
                            new Workspace { Name = "IT Transformation Server - Enterprise", ProductCode = "DBPX4" });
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

                    // Both internal license types grant developer and expand access.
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

                    // External app access grants expand access only. Any other license type sets
                    // neither flag here.
                    if (licItem.LicenseType == FenlaNex.Licensing.General.LicenseType.ExternalAppAccess)
                    {
                        license.SetExpandAccess(true);
                    }

                    // Only the five listed environment types are copied. Any other value leaves
                    // EnvironmentType as the new license already had it.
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

                    // The partner flag is copied just before serialization, so it is part of the
                    // written license text.
                    license.SetIsPartner(licItem.GeneralInfo.IsPartner);

                    // The content returned is the license re-encrypted with the caller's key, or
                    // the machine name when that key is empty.
                    importLicenseFile = (WriteLicense_V5(license, encryptionKey),
                        license.CustomerName,
                        license.LicensedEnvironment,
                        license.EnvironmentType,
                        license.InstanceType,
                        license.ValidUntil,
                        license.Version);

                    return (true, "License was imported successfully");
                }
            }

            // On failure every output is empty or None. The date is the current local time rather
            // than a real expiry, so callers must check the returned flag before using these
            // values.
            importLicenseFile = ("", "", FenlaNex.Licensing.General.LicenseType.None,
                FenlaNex.Licensing.General.EnvironmentType.None,
                FenlaNex.Licensing.General.InstanceType.None, DateTime.Now, "");
            return (false, "The License file format is currently not supported!");
        }
    }
    
}
