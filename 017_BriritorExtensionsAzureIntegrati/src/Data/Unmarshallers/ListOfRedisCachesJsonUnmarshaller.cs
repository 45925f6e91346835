/*
 * Reads a JSON listing of Redis caches from disk into a ListOfRedisCachesResponse. The public
 * Unmarshall loads and cleans the text, and the root scan then reads the value array and the
 * nextlink property. Each object in the array becomes a RedisCache through UnmarshallRedisCache,
 * which hands the nested sku, access key, configuration, tenant setting and tag objects to
 * helpers. Every helper records reader.Depth on entry and reads until the object or array end at
 * that depth. Results collect in the thread-static _response, which the public Unmarshall creates
 * before parsing and returns afterwards.
 */
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using QuanoLix;
using System;
using System.IO;

namespace Briritor.Extensions.AzureIntegration.Data.Unmarshallers
{
    /// <summary>
    /// A singleton with a private constructor. The shared instance keeps no per-call state of its
    /// own, so concurrent callers rely on _response being thread-static.
    /// </summary>
    public class ListOfRedisCachesJsonUnmarshaller : AzureUnmarshaller<ListOfRedisCachesResponse>
    {
        /// <summary>
        /// Replaced on every Unmarshall call. The one instance exposed by Instance is shared by all
        /// callers, so the response is kept per thread.
        /// </summary>
        [ThreadStatic]
        private static ListOfRedisCachesResponse _response;

        public static ListOfRedisCachesJsonUnmarshaller Instance { get { return _instance; } }
        private static readonly ListOfRedisCachesJsonUnmarshaller _instance = new ListOfRedisCachesJsonUnmarshaller();

        private ListOfRedisCachesJsonUnmarshaller()
        {
        }

        /// <summary>
        /// Returns a new response on each call. A missing path throws from File.ReadAllText before
        /// parsing. JSON without value or nextlink yields a response with neither filled.
        /// </summary>
        public override ListOfRedisCachesResponse Unmarshall(string filePath)
        {
            // Created first, because the nextlink case and UnmarshallRedisCache both write into
            // it.
            _response = new ListOfRedisCachesResponse();
            string json = File.ReadAllText(filePath);
            json = json.CleanInvalidXmlCharsEx();

            using (StringReader reader = new StringReader(json))
            using (AlfaJsonReader jsonReader = new AlfaJsonReader(reader))
            {
                Unmarshall(jsonReader);
            }

            return _response;
        }

        /// <summary>
        /// Scans the root object and stops at the object end at the depth taken before the first
        /// Read. Names are lower-cased before matching. Besides the value array, it stores nextlink
        /// in NextPageLink. Other properties, including their nested contents, are read through
        /// token by token and passed over.
        /// </summary>
        private void Unmarshall(AlfaJsonReader reader)
        {
            int currentDepth = reader.Depth;
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value!.ToString()!.ToLowerInvariant())
                    {
                        case "value":
                            UnmarshallRedisCaches(reader);
                            break;
                        case "nextlink":
                            _response.NextPageLink = reader.ReadAsString();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Hands each object in the array to UnmarshallRedisCache, which reads it through its
        /// closing brace. Items that are not objects are skipped, and an empty array adds no
        /// caches.
        /// </summary>
        private void UnmarshallRedisCaches(AlfaJsonReader reader)
        {
            int currentDepth = reader.Depth;
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != currentDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallRedisCache(reader);
                }
            }
        }

        /// <summary>
        /// Builds one RedisCache and appends it to _response.RedisCaches once the loop ends. A
        /// repeated property overwrites the earlier value, and unknown ones fall to the default
        /// case.
        /// </summary>
        private void UnmarshallRedisCache(AlfaJsonReader reader)
        {
            int currentDepth = reader.Depth;
            RedisCache cache = new RedisCache();
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value!.ToString()!.ToLowerInvariant())
                    {
                        case "name":
                            cache.Name = reader.ReadAsString();
                            break;
                        // ResourceGroup is derived from the id at once, so later tags can copy it.
                        case "id":
                            cache.Id = reader.ReadAsString();
                            cache.ResourceGroup = GetResourceGroupFromId(cache.Id);
                            break;
                        case "type":
                            cache.Type = reader.ReadAsString();
                            break;
                        case "location":
                            cache.Location = reader.ReadAsString();
                            break;
                        // Tags take cache.Name and cache.ResourceGroup as already read. If tags
                        // come before name or id in the object, those tag fields stay unfilled.
                        case "tags":
                            UnmarshallTags(reader, cache);
                            break;
                        case "sku":
                            UnmarshallSku(reader, cache);
                            break;
                        case "redisversion":
                            cache.RedisVersion = reader.ReadAsString();
                            break;
                        case "provisioningstate":
                            cache.ProvisioningState = reader.ReadAsString();
                            break;
                        case "hostname":
                            cache.HostName = reader.ReadAsString();
                            break;
                        case "port":
                            cache.Port = reader.ReadAsInt32();
                            break;
                        case "sslport":
                            cache.SslPort = reader.ReadAsInt32();
                            break;
                        case "accesskeys":
                            UnmarshallAccessKeys(reader, cache);
                            break;
                        case "redisconfiguration":
                            UnmarshallRedisConfiguration(reader, cache);
                            break;
                        case "enablenonsslport":
                            cache.EnableNonSslPort = reader.ReadAsBoolean();
                            break;
                        case "tenantsettings":
                            UnmarshallTenantSettings(reader, cache);
                            break;
                        case "shardcount":
                            cache.ShardCount = reader.ReadAsInt32();
                            break;
                        case "subnetid":
                            cache.SubnetId = reader.ReadAsString();
                            break;
                        case "staticip":
                            cache.StaticIP = reader.ReadAsString();
                            break;
                        default:
                            break;
                    }
                }
            }

            _response.RedisCaches.Add(cache);
        }

        /// <summary>
        /// Reads name, family and capacity from the sku object. A later sku property replaces
        /// rc.Sku entirely.
        /// </summary>
        private void UnmarshallSku(AlfaJsonReader reader, RedisCache rc)
        {
            int currentDepth = reader.Depth;
            RedisCacheSku sku = new RedisCacheSku();
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value!.ToString()!.ToLowerInvariant())
                    {
                        case "name":
                            sku.Name = reader.ReadAsString();
                            break;
                        case "family":
                            sku.Family = reader.ReadAsString();
                            break;
                        case "capacity":
                            sku.Capacity = reader.ReadAsInt32();
                            break;
                        default:
                            break;
                    }
                }
            }

            rc.Sku = sku;
        }

        /// <summary>
        /// Keeps both keys from the nested object and replaces rc.AccessKeys with the new instance.
        /// </summary>
        private void UnmarshallAccessKeys(AlfaJsonReader reader, RedisCache rc)
        {
            int currentDepth = reader.Depth;
            RedisAccessKeys keys = new RedisAccessKeys();
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value!.ToString()!.ToLowerInvariant())
                    {
                        case "primarykey":
                            keys.PrimaryKey = reader.ReadAsString();
                            break;
                        case "secondarykey":
                            keys.SecondaryKey = reader.ReadAsString();
                            break;
                        default:
                            break;
                    }
                }
            }

            rc.AccessKeys = keys;
        }

        /// <summary>
        /// Each property of the configuration object becomes a RedisConfigurationSetting, with its
        /// name as Key and its value read as a string, in document order. Duplicate names give
        /// duplicate entries, and entries already in rc.RedisConfiguration are kept.
        /// </summary>
        private void UnmarshallRedisConfiguration(AlfaJsonReader reader, RedisCache rc)
        {
            int currentDepth = reader.Depth;
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    string? settingName = reader.Value!.ToString();
                    RedisConfigurationSetting s = new RedisConfigurationSetting { Key = settingName, Value = reader.ReadAsString() };
                    rc.RedisConfiguration.Add(s);
                }
            }
        }

        /// <summary>
        /// Follows the same key/value rule as the configuration helper and appends to
        /// rc.TenantSettings.
        /// </summary>
        private void UnmarshallTenantSettings(AlfaJsonReader reader, RedisCache rc)
        {
            int currentDepth = reader.Depth;
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    string? settingName = reader.Value!.ToString();
                    RedisTenantSetting s = new RedisTenantSetting { Key = settingName, Value = reader.ReadAsString() };
                    rc.TenantSettings.Add(s);
                }
            }
        }

        /// <summary>
        /// Each tag property becomes a Tag with Key from the name, Value read as a string and
        /// ResourceType always the fixed text RedisCache. ResourceName and ResourceGroup are copied
        /// from rc at the moment of the call.
        /// </summary>
        private void UnmarshallTags(AlfaJsonReader reader, RedisCache rc)
        {
            int currentDepth = reader.Depth;
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    string? tagKey = reader.Value!.ToString();
                    Tag tag = new Tag();
                    tag.Key = tagKey;
                    tag.Value = reader.ReadAsString();
                    tag.ResourceName = rc.Name;
                    tag.ResourceType = "RedisCache";
                    tag.ResourceGroup = rc.ResourceGroup;

                    rc.Tags.Add(tag);
                }
            }
        }
    }
}
