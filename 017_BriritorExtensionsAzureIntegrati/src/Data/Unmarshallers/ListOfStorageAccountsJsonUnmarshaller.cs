/*
 * Streams a saved JSON storage-account listing from a file into a ListOfStorageAccountsResponse,
 * token by token through an AlfaJsonReader. The root loop finds the value array,
 * UnmarshallStorageAccounts starts one account per object in it, and UnmarshallStorageAccount maps
 * known property names onto a StorageAccount. Nested objects for sku, endpoints, custom domain,
 * encryption and tags go to helpers. Every helper records the reader's depth on entry and reads
 * until the closing token at that depth, leaving the reader there so its caller's loop continues.
 * Finished accounts are appended to the per-thread _response, which Unmarshall(string) creates
 * first.
 */
#nullable enable
#pragma warning disable CS8602

using System.IO;
using QuanoLix;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using Newtonsoft.Json;

namespace Briritor.Extensions.AzureIntegration.Data.Unmarshallers
{
    /// <summary>
    /// Unmarshaller to parse ListOfStorageAccounts JSON response.
    /// </summary>
    public class ListOfStorageAccountsJsonUnmarshaller : AzureUnmarshaller<ListOfStorageAccountsResponse>
    {
        /// <summary>
        /// The singleton holds per-call state in _response, which is kept per thread so that
        /// concurrent calls do not interfere with each other.
        /// </summary>
        private static readonly ListOfStorageAccountsJsonUnmarshaller _instance = new ListOfStorageAccountsJsonUnmarshaller();
        /// <summary>
        /// UnmarshallStorageAccount adds to _response without a null check, so it must only run
        /// after Unmarshall(string) has assigned it on the current thread.
        /// </summary>
        [System.ThreadStatic]
        private static ListOfStorageAccountsResponse? _response;

        public static ListOfStorageAccountsJsonUnmarshaller Instance => _instance;

        private ListOfStorageAccountsJsonUnmarshaller()
        {
        }

        public override ListOfStorageAccountsResponse Unmarshall(string filePath)
        {
            _response = new ListOfStorageAccountsResponse();

            // The whole file is read and cleaned as one string before any token is read.
            using (var stream = new StringReader((File.ReadAllText(filePath)).CleanInvalidXmlCharsEx()))
            using (var reader = new AlfaJsonReader(stream))
            {
                Unmarshall(reader);
            }

            return _response;
        }

        private void Unmarshall(AlfaJsonReader reader)
        {
            // This is the depth before the first token, which the code expects the root object's
            // closing brace to report.
            int rootDepth = reader.Depth;
            while (reader.Read())
            {
                // A property named value in any case starts the account array; its tokens are
                // consumed by UnmarshallStorageAccounts, and the root loop resumes after the
                // array.
                if (reader.IsProperty && reader.Value.ToString().ToLowerInvariant()== "value")
                {
                    UnmarshallStorageAccounts(reader);
                }

                // Other root properties are read past and ignored; only the root's own closing
                // brace stops the loop.
                if (reader.IsObjectEnd && reader.Depth == rootDepth)
                {
                    break;
                }
            }
        }

        private void UnmarshallStorageAccounts(AlfaJsonReader reader)
        {
            // Depth is taken on the value property token, and the loop relies on the array's
            // closing bracket reporting that same depth, so deeper arrays inside accounts do not
            // end it.
            int storageAccountsDepth = reader.Depth;
            while (reader.Read())
            {
                // Each object start here begins one account; objects nested inside an account are
                // consumed by UnmarshallStorageAccount before control returns, so they never reach
                // this check.
                if (reader.IsObjectStart)
                {
                    UnmarshallStorageAccount(reader);
                }

                if (reader.IsArrayEnd && reader.Depth == storageAccountsDepth)
                {
                    break;
                }
            }
        }

        private void UnmarshallStorageAccount(AlfaJsonReader reader)
        {
            // Depth is taken on the account's opening brace and matched against its closing brace
            // below.
            int storageAccountDepth = reader.Depth;
            var instance = new StorageAccount();
            while (reader.Read())
            {
                // Every property token up to the account's closing brace reaches this switch,
                // including those inside nested objects without a case of their own, so fields
                // wrapped in an intermediate object still match by name. A matching name inside
                // such an object is assigned to the account too.
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "sku":
                            this.UnmarshallSku(reader, instance);
                            break;
                        case "kind":
                            instance.Kind = reader.ReadAsString();
                            break;
                        case "provisioningstate":
                            instance.ProvisioningState = reader.ReadAsString();
                            break;
                        case "primaryendpoints":
                            this.UnmarshallPrimaryEndpoints(reader, instance);
                            break;
                        case "primarylocation":
                            instance.PrimaryLocation = reader.ReadAsString();
                            break;
                        case "statusofprimary":
                            instance.StatusOfPrimary = reader.ReadAsString();
                            break;
                        case "lastgeofailovertime":
                            instance.LastGeoFailoverTime = reader.ReadAsString();
                            break;
                        case "secondarylocation":
                            instance.SecondaryLocation = reader.ReadAsString();
                            break;
                        case "statusofsecondary":
                            instance.StatusOfSecondary = reader.ReadAsString();
                            break;
                        case "creationtime":
                            instance.CreationTime = reader.ReadAsString();
                            break;
                        case "customdomain":
                            this.UnmarshallCustomDomain(reader, instance);
                            break;
                        case "secondaryendpoints":
                            this.UnmarshallSecondaryEndpoints(reader, instance);
                            break;
                        case "encryption":
                            this.UnmarshallEncryption(reader, instance);
                            break;
                        case "accesstier":
                            instance.AccessTier = reader.ReadAsString();
                            break;
                        case "id":
                            instance.Id = reader.ReadAsString();
                            // ResourceGroup is derived from Id as soon as Id is read, so it is set
                            // only when the account has an id property.
                            instance.ResourceGroup = this.GetResourceGroupFromId(instance.Id);
                            break;
                        case "name":
                            instance.Name = reader.ReadAsString();
                            break;
                        case "type":
                            instance.Type = reader.ReadAsString();
                            break;
                        case "location":
                            instance.Location = reader.ReadAsString();
                            break;
                        case "tags":
                            // Tags copy Name and ResourceGroup as they stand when tags is reached,
                            // so if tags precedes name or id in the JSON, those tag fields keep
                            // the account's earlier values.
                            this.UnmarshallTags(reader, instance);
                            break;
                    }
                }

                if (reader.IsObjectEnd && reader.Depth == storageAccountDepth)
                {
                    break;
                }
            }

            // The account is added after the loop, even when the loop ends because the input ran
            // out before the closing brace.
            _response.StorageAccounts.Add(instance);
        }

        private void UnmarshallSku(AlfaJsonReader reader, StorageAccount sa)
        {
            // Depth is taken on the sku property token. This helper and each one below rely on the
            // nested object's closing brace reporting the depth of its property name, and on the
            // reader being left on that brace for the caller.
            int depth = reader.Depth;
            var instance = new StorageAccountSku();
            while (reader.Read())
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "name":
                            instance.Name = reader.ReadAsString();
                            break;
                        case "tier":
                            instance.Tier = reader.ReadAsString();
                            break;
                    }
                }

                if (reader.IsObjectEnd && reader.Depth == depth)
                {
                    break;
                }
            }
            // A Sku object is assigned even when neither name nor tier was present, replacing any
            // earlier value on the account.
            sa.Sku = instance;
        }

        private void UnmarshallPrimaryEndpoints(AlfaJsonReader reader, StorageAccount sa)
        {
            int depth = reader.Depth;
            var instance = new PrimaryEndpoints();
            while (reader.Read())
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "blob":
                            instance.Blob = reader.ReadAsString();
                            break;
                        case "queue":
                            instance.Queue = reader.ReadAsString();
                            break;
                        case "table":
                            instance.Table = reader.ReadAsString();
                            break;
                        case "file":
                            instance.File = reader.ReadAsString();
                            break;
                    }
                }

                if (reader.IsObjectEnd && reader.Depth == depth)
                {
                    break;
                }
            }
            sa.PrimaryEndpoints = instance;
        }

        private void UnmarshallCustomDomain(AlfaJsonReader reader, StorageAccount sa)
        {
            int depth = reader.Depth;
            var instance = new CustomDomain();
            while (reader.Read())
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "name":
                            instance.Name = reader.ReadAsString();
                            break;
                        case "usesubdomain":
                            // This is one of the two boolean fields read here, along with Enabled
                            // in UnmarshallEncryptionService; ReadAsBoolean reads its value token.
                            instance.UseSubDomain = reader.ReadAsBoolean();
                            break;
                    }
                }

                if (reader.IsObjectEnd && reader.Depth == depth)
                {
                    break;
                }
            }
            sa.CustomDomain = instance;
        }

        private void UnmarshallSecondaryEndpoints(AlfaJsonReader reader, StorageAccount sa)
        {
            int depth = reader.Depth;
            var instance = new SecondaryEndpoints();
            while (reader.Read())
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "blob":
                            instance.Blob = reader.ReadAsString();
                            break;
                        case "queue":
                            instance.Queue = reader.ReadAsString();
                            break;
                        case "table":
                            instance.Table = reader.ReadAsString();
                            break;
                        case "file":
                            instance.File = reader.ReadAsString();
                            break;
                    }
                }

                if (reader.IsObjectEnd && reader.Depth == depth)
                {
                    break;
                }
            }
            sa.SecondaryEndpoints = instance;
        }

        private void UnmarshallEncryption(AlfaJsonReader reader, StorageAccount sa)
        {
            int depth = reader.Depth;
            var instance = new Encryption();
            while (reader.Read())
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "services":
                            // The services object holds one object per service kind, each handed
                            // to UnmarshallEncryptionService.
                            this.UnmarshallEncyptionServices(reader, instance);
                            break;
                        case "keysource":
                            instance.KeySource = reader.ReadAsString();
                            break;
                    }
                }

                if (reader.IsObjectEnd && reader.Depth == depth)
                {
                    break;
                }
            }
            sa.Encryption = instance;
        }

        private void UnmarshallEncyptionServices(AlfaJsonReader reader, Encryption encryption)
        {
            int depth = reader.Depth;
            var instance = new EncryptionServices();
            while (reader.Read())
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "blob":
                            // Each service kind gets its own EncryptionService; kinds absent from
                            // the JSON leave their field unset.
                            instance.BlobEncryptionService = UnmarshallEncryptionService(reader);
                            break;
                        case "queue":
                            instance.QueueEncryptionService = UnmarshallEncryptionService(reader);
                            break;
                        case "table":
                            instance.TableEncryptionService = UnmarshallEncryptionService(reader);
                            break;
                        case "file":
                            instance.FileEncryptionService = UnmarshallEncryptionService(reader);
                            break;
                    }
                }

                if (reader.IsObjectEnd && reader.Depth == depth)
                {
                    break;
                }
            }
            encryption.EncryptionServices = instance;
        }

        private EncryptionService UnmarshallEncryptionService(AlfaJsonReader reader)
        {
            // The object is returned rather than assigned, so the caller chooses which of the four
            // service fields receives it.
            int depth = reader.Depth;
            var instance = new EncryptionService();
            while (reader.Read())
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLowerInvariant())
                    {
                        case "enabled":
                            instance.Enabled = reader.ReadAsBoolean();
                            break;
                        case "lastenabledtime":
                            instance.LastEnabledTime = reader.ReadAsString();
                            break;
                    }
                }

                if (reader.IsObjectEnd && reader.Depth == depth)
                {
                    break;
                }
            }

            return instance;
        }

        private void UnmarshallTags(AlfaJsonReader reader, StorageAccount sa)
        {
            int depth = reader.Depth;
            // Tags have no fixed schema, so every property of the tags object becomes one Tag. For
            // example, {"env":"prod"} gives Key env and Value prod.
            while (reader.Read())
            {
                if (reader.IsProperty)
                {
                    // The key keeps the property name's original case, unlike the lowercased
                    // matching used for known fields.
                    var key = reader.Value.ToString();
                    var tag = new Tag();
                    tag.Key = key;
                    tag.Value = reader.ReadAsString();
                    tag.ResourceName = sa.Name;
                    // Every tag built here gets the same fixed resource type label.
                    tag.ResourceType = "StorageAccount";
                    tag.ResourceGroup = sa.ResourceGroup;
                    sa.Tags.Add(tag);
                }

                if (reader.IsObjectEnd && reader.Depth == depth)
                {
                    break;
                }
            }
        }
    }
}
