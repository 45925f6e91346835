/*
 * Turns a saved Command Central license response file into License objects gathered in one
 * response. Unmarshall reads and cleans the file, then the top-level loop looks for the
 * licenseKeyContainer property. UnmarshallLicenses steps through that property's array and hands
 * each object to UnmarshallLicense, which maps the known property names onto License fields and
 * appends the result. Each level stops at the end token whose depth matches the depth at which it
 * started.
 */
using System.IO;
using Briritor.Extensions.CommandCentralDataImport.Data.CommandCentralModels;
using Briritor.Extensions.CommandCentralDataImport.Data.Responses;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;
using QuanoLix;

namespace Briritor.Extensions.CommandCentralDataImport.Data.Unmarshallers
{
    public class ListOfLicensesJsonUnmarshaller : IJsonUnmarshaller
    {
        /// <summary>
        /// This response is shared by every call on the instance, so parsing a second file with the
        /// same unmarshaller appends to the licenses already collected.
        /// </summary>
        private ICommandCentralResponse _response = new CommandCentralResponse();

        public ICommandCentralResponse Unmarshall(string filePath)
        {
            // The file is read whole and passed through CleanInvalidXmlCharsEx before the reader
            // sees it.
            var content = File.ReadAllText(filePath).CleanInvalidXmlCharsEx();
            using (var textReader = new StringReader(content))
            using (var reader = new AlfaJsonReader(textReader))
            {
                Unmarshall(reader);
            }

            return _response;
        }

        private void Unmarshall(AlfaJsonReader reader)
        {
            // The reader starts at depth 0, so only the root object's end stops the scan.
            var ownerObjDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == ownerObjDepth)
                {
                    break;
                }

                // The match is case-insensitive, so "LicenseKeyContainer" is found as well as
                // "licensekeycontainer".
                if (!reader.IsProperty ||
                    reader.Value.ToString()
                        .ToLowerInvariant() != "licensekeycontainer")
                {
                    continue;
                }

                UnmarshallLicenses(reader);
            }
        }

        private void UnmarshallLicenses(AlfaJsonReader reader)
        {
            // The container property and its array's closing bracket share this depth, so arrays
            // nested inside a license do not end the loop early.
            var ownerObjDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == ownerObjDepth)
                {
                    break;
                }

                if (reader.IsObjectStart)
                {
                    UnmarshallLicense(reader);
                }
            }
        }

        private void UnmarshallLicense(AlfaJsonReader reader)
        {
            var ownerObjDepth = reader.Depth;
            var license = new License();

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == ownerObjDepth)
                {
                    break;
                }

                if (!reader.IsProperty)
                {
                    continue;
                }

                // Keys are compared after ToLowerInvariant, so "@ProductCode" maps the same as
                // "@productcode". Every field, the dates included, keeps the raw string that
                // ReadAsString returns, with no date parsing.
                switch (reader.Value.ToString().ToLowerInvariant())
                {
                    case "licensekey":
                        license.LicenseKey = reader.ReadAsString();
                        break;
                    case "@addedby":
                        license.AddedBy = reader.ReadAsString();
                        break;
                    case "@addeddate":
                        license.AddedDate = reader.ReadAsString();
                        break;
                    case "@alias":
                        license.Alias = reader.ReadAsString();
                        break;
                    case "@expirationdate":
                        license.ExpirationDate = reader.ReadAsString();
                        break;
                    case "@installationtype":
                        license.InstallationType = reader.ReadAsString();
                        break;
                    case "@licensekeytype":
                        license.LicenseKeyType = reader.ReadAsString();
                        break;
                    case "@os":
                        license.OS = reader.ReadAsString();
                        break;
                    case "@platformcodes":
                        license.PlatformCodes = reader.ReadAsString();
                        break;
                    case "@productcode":
                        license.ProductCode = reader.ReadAsString();
                        break;
                    case "@productname":
                        license.ProductName = reader.ReadAsString();
                        break;
                }
            }
            // The license is appended even if none of the listed keys appeared, giving an entry
            // with unset fields.
            _response.Data.Add(license);
        }
    }
}
