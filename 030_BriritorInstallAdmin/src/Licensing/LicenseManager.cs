/*
 * Lets the user pick a licence file, decrypts it through EncryptionManager and turns its JSON into
 * an AlfaLic. ImportLicenseFile drives the dialog and calls ImportLicenseFromFile.
 * ImportLicenseFromFile accepts a file only when its header code matches a fixed value.
 */
using FenlaNex.Licensing.V_11_7;
using FenlaNex.Licensing.General;
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Forms;

namespace Briritor.Install.Admin.Licensing
{
    internal static class LicenseManager
    {
       

        public static AlfaLic ImportLicenseFile(out string licensePath)
        {
            AlfaLic license = null;

            var openFileDialog = new OpenFileDialog
            {
                Filter = "Briritor license file (*.alfaLic)|*.alfaLic",
                FilterIndex = 1,
                RestoreDirectory = false
            };

            // Cancelling the dialog, an empty file name or a rejected header all fall through to
            // the placeholder licence below.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                if (!string.IsNullOrWhiteSpace(openFileDialog.FileName))
                {

                    var openFileDialogFileName = openFileDialog.FileName;

                    var ok = LicenseManager.ImportLicenseFromFile(openFileDialogFileName, out AlfaLic outLicense);

                    if (ok)
                    {
                        licensePath = openFileDialogFileName;
                        license = outLicense;
                        return license;
                    }


                }
            }

            // Placeholder returned when nothing was imported: it expired yesterday (yyyy-MM-dd,
            // invariant culture), has version 0.0 and no environment or licence type, and
            // licensePath is set to empty.
            license = new AlfaLic
            {
                GeneralInfo =
                {
                    CustomerName = "License not recognized",
                    ValidUntil = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    LicensedVersion = "0.0", // to ensure it will fail
                    EnvType = EnvironmentType.None
                },

                LicenseType = LicenseType.None,
            };

            licensePath = string.Empty;

            return license;
        }

        public static bool ImportLicenseFromFile(string fileToBeImported, out AlfaLic importLicenseFile)
        {
           

            // Exceptions from reading or decrypting the file are not caught here and reach the
            // caller; one example is the damaged-format exception for a file shorter than its
            // header.
            var (magicCode, encryptedContent) = EncryptionManager.DecryptFromFile(fileToBeImported);

            if (magicCode == "LICA1109")
            { 

                var options = new JsonSerializerOptions(JsonSerializerDefaults.Web)
                {
                    Converters = { new JsonStringEnumConverter() }
                };

                var jsonString = encryptedContent;
                // Field names and enum strings come from the attributes on AlfaLic, so the JSON
                // keys must match those names.
                var license = JsonSerializer.Deserialize<AlfaLic>(jsonString); 

                importLicenseFile = license;

                return true;
            }

            importLicenseFile = null;
            return false;
        }
    }
}
