/*
 * Turns an imported 11.7 license file into the V5 license string. ImportLicenseFromFile decrypts
 * the file and checks its header. It maps the designer flags, workspace flags, license type,
 * environment and partner flag onto a V5 AlfaLicense, then calls WriteLicense_V5 to build the
 * string. The string and the license's key fields come back through the out tuple. The string is
 * an encrypted key-version header, a dot, and the license JSON encrypted to Base64 with the
 * machine name as the second argument.
 */
using FenlaNex.Licensing.General;
using Newtonsoft.Json;
using System;

namespace AlfaCore.Licensing.VDev
{
    public static class LicenseManager
    {
        /// <summary>
        /// License creation for versions 10.8 onwards
        /// </summary>
     
        public static string WriteLicense_V5(AlfaCore.Licensing.V5.AlfaLicense license)
        {
            // The header is the encrypted JSON of a LicenseVersion set to V5; ReadKeyHeader
            // decrypts it back, and falls back to V0 on any failure.
            string keyVersionHeader = LicenseUtils.WriteKeyHeader(new LicenseVersion { Version = KeyVersion.V5 });
            // The whole license is serialized with default Json.NET settings, then encrypted with
            // Environment.MachineName passed as the second argument.
            string licBase64 = FenlaNex.Licensing.General.EncryptionManager.EncryptToBase64(JsonConvert.SerializeObject(license), Environment.MachineName);

            // The Base64 payload contains no dot, so everything after the last dot is the license.
            // For example, header H and payload P give H.P.
            string licStr = keyVersionHeader + "." + licBase64;
            return licStr;
        }

        /// <summary>
        /// Any exception while building the license is reported as ALFALICENSE_VALIDLICFILENOTFOUND
        /// instead of being rethrown.
        /// </summary>
        public static IAlfaLicense ReadLicense_V5(string encryptedLicense)
        {
            try
            {
                return new AlfaLicense();
			}
            catch
            {
                throw new AlfaException(AlfaError.ALFALICENSE_VALIDLICFILENOTFOUND);
            }
        }

        /// <summary>
        /// Returns a success flag and a message. In order, the out tuple holds the V5 license
        /// string, customer name, license type, environment type, expiry date and licensed version.
        /// </summary>
        public static (bool, string) ImportLicenseFromFile(string fileToBeImported, out (
            string,
            string,
            LicenseType,
            EnvironmentType,
            DateTime,
            string) importLicenseFile)
        {
            // There is no try block here, so a failure while reading or decrypting the file
            // reaches the caller instead of giving a false result.
            var (header, licenseContent) = FenlaNex.Licensing.General.EncryptionManager.DecryptFromFile(fileToBeImported);

            // Only this header is accepted; any other header falls through to the
            // unsupported-format result at the end.
            if (header == "LICA1107")
            {
                // If the content deserializes to null, for example a JSON null literal, this also
                // falls through to the unsupported-format result.
                var alfaLicense11_7 = Newtonsoft.Json.JsonConvert.DeserializeObject<FenlaNex.Licensing.V_11_7.AlfaLic>(licenseContent);

                if (alfaLicense11_7 != null)
                {
                    // Expiry, version, license type and customer name are copied as they are. The
                    // file's version replaces the V5 default, so CheckValidity compares the
                    // product version against it.
                    var alfaLicense = new AlfaCore.Licensing.V5.AlfaLicense()
                    {
                        ValidUntil = alfaLicense11_7.GeneralInfo.ValidUntil,
                        Version = alfaLicense11_7.GeneralInfo.LicensedVersion,
                        LicensedEnvironment = alfaLicense11_7.LicenseType,
                        CustomerName = alfaLicense11_7.GeneralInfo.CustomerName,
                    }; ;

                    // Each designer flag adds one module type. For example, Class and Report set
                    // give ClassDesigner and ReportDesigner, plus the two modules added
                    // unconditionally below.
                    if (alfaLicense11_7.Designers.Class)
                    {
                        alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.ClassDesigner);
                    }
                    if (alfaLicense11_7.Designers.Presentation)
                    {
                        alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.PMDesigner);
                    }
                    if (alfaLicense11_7.Designers.Icon)
                    {
                        alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.IconDesigner);
                    }
                    if (alfaLicense11_7.Designers.Report)
                    {
                        alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.ReportDesigner);
                    }
                    if (alfaLicense11_7.Designers.Publication)
                    {
                        alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.PublicationDesigner);
                    }
                    if (alfaLicense11_7.Designers.Workflow)
                    {
                        alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.WFDesigner);
                    }
                    if (alfaLicense11_7.Designers.Survey)
                    {
                        alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.SRVDesigner);
                    }
                    if (alfaLicense11_7.Designers.Diagram)
                    {
                        alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.DiagramDesigner);
                    }
                    if (alfaLicense11_7.Designers.BusinessFunction)
                    {
                        alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.FunctionDesinger);
                    }
                    if (alfaLicense11_7.Designers.Adif)
                    {
                        alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.ADIFDesigner);
                    }
                    if (alfaLicense11_7.Designers.Administrator)
                    {
                        alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.AdminDesigner);
                    }
                    if (alfaLicense11_7.Designers.Utilities)
                    {
                        alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.UtilDesigner);
                    }
                    if (alfaLicense11_7.Designers.Reusable)
                    {
                        alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.AEMFDesigner);
                    }
                    if (alfaLicense11_7.Designers.DataWorkbench)
                    {
                        alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.DataWorkbenchDesigner);
                    }
                    // These two are added whatever the designer flags are, so an imported module
                    // list is never empty and V5's empty-list Developer rule never applies to it.
                    alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.SystemAdministrator);
                    alfaLicense.LicensedExpandModules.Add(Design.ExpandModule.Types.ManagersMenu);

                    // Each workspace flag adds a Workspace with a fixed name and product code and
                    // an empty ID. ProductScopeManager matches license workspaces by Name, so a
                    // name that differs from the stored definition licenses nothing there.
                    if (alfaLicense11_7.Workspaces.Fastlane)
                    {
                        alfaLicense.AddWorkspace(new Workspace { Name = "IT Transformation Server - FastLane", ProductCode = "AFLXX" });
                    }
                    if (alfaLicense11_7.Workspaces.Enterprise)
                    {
                        alfaLicense.AddWorkspace(new Workspace { Name = "IT Transformation Server - Enterprise", ProductCode = "DBPX4" });
                    }
                    if (alfaLicense11_7.Workspaces.EnterpriseArchitecture)
                    {
                        alfaLicense.AddWorkspace(new Workspace { Name = "Enterprise Architecture Management", ProductCode = "ABTEX" });
                    }
                    if (alfaLicense11_7.Workspaces.StrategicPortfolio)
                    {
                        alfaLicense.AddWorkspace(new Workspace { Name = "Strategic Portfolio Management", ProductCode = "ABTSX" });
                    }
                    if (alfaLicense11_7.Workspaces.ContractManagement)
                    {
                        alfaLicense.AddWorkspace(new Workspace { Name = "Contract Management", ProductCode = "ABTCX" });
                    }
                    if (alfaLicense11_7.Workspaces.TargetArchitecture)
                    {
                        alfaLicense.AddWorkspace(new Workspace { Name = "Target Architecture Planning", ProductCode = "ABTTX" });
                    }
                    if (alfaLicense11_7.Workspaces.LeanPortfolio)
                    {
                        alfaLicense.AddWorkspace(new Workspace { Name = "Lean Portfolio Management", ProductCode = "ABTLX" });
                    }
                    if (alfaLicense11_7.Workspaces.RiskManagement)
                    {
                        alfaLicense.AddWorkspace(new Workspace { Name = "Risk Management", ProductCode = "ABTRX" });
                    }

                    // Internal app and internal config licenses get developer and expand access,
                    // external app licenses get expand access only, and any other type keeps both
                    // flags false.
                    if (alfaLicense11_7.LicenseType == LicenseType.InternalAppAccess)
                    {
                        alfaLicense.SetDeveloperAccess(true);
                        alfaLicense.SetExpandAccess(true);
                    }
                    if (alfaLicense11_7.LicenseType == LicenseType.InternalConfigAccess)
                    {
                        alfaLicense.SetDeveloperAccess(true);
                        alfaLicense.SetExpandAccess(true);
                    }
                    if (alfaLicense11_7.LicenseType == LicenseType.ExternalAppAccess)
                    {
                        alfaLicense.SetExpandAccess(true);
                    }

                    // Only the five listed environment values are copied; any other value leaves
                    // EnvironmentType at its default.
                    switch (alfaLicense11_7.GeneralInfo.EnvType)
                    {
                        case EnvironmentType.FastLane:
                            alfaLicense.EnvironmentType = EnvironmentType.FastLane;
                            break;
                        case EnvironmentType.Accelerator:
                            alfaLicense.EnvironmentType = EnvironmentType.Accelerator;
                            break;
                        case EnvironmentType.Enterprise:
                            alfaLicense.EnvironmentType = EnvironmentType.Enterprise;
                            break;
                        case EnvironmentType.OnPremises:
                            alfaLicense.EnvironmentType = EnvironmentType.OnPremises;
                            break;
                        case EnvironmentType.Internal:
                            alfaLicense.EnvironmentType = EnvironmentType.Internal;
                            break;
                        default:
                            break;
                    }

                    // The partner flag is copied last, through the setter method.
                    alfaLicense.SetIsPartner(alfaLicense11_7.GeneralInfo.IsPartner);

                    // The tuple reports the fields as they stand after mapping, next to the string
                    // written with this machine's name.
                    importLicenseFile = (WriteLicense_V5(alfaLicense), alfaLicense.CustomerName, alfaLicense.LicensedEnvironment,
                        alfaLicense.EnvironmentType, alfaLicense.ValidUntil, alfaLicense.Version);

                    return (true, "License was imported successfully");
                }
            }


            // On failure the tuple holds empty strings, None types and the current time, so only
            // the boolean shows whether the import succeeded.
            importLicenseFile = ("", "", LicenseType.None, EnvironmentType.None, DateTime.Now, "");
            return (false, "The License file format is currently not supported!");
        }
    }
}
