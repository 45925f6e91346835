using Microsoft.Extensions.Caching.Distributed;
using System;
using QuanoLix;

namespace PrideRen.Infrastructure.DistributedCache
{
  /// <summary>
  /// Extension methods to work with JSON encoded cache values (the objects themselves in an
  /// InProcessObjectsCache).
  /// </summary>
  internal static class DistributedCacheExtensions
  {
    public static void Set(this IDistributedCache cache, string key, object value)
    {
      // Uses default entry options, which set no expiration.
      cache.Set(key, value, new DistributedCacheEntryOptions());
    }

    public static void Set(this IDistributedCache cache, string key, object value, DistributedCacheEntryOptions options)
    {
      if (cache is InProcessObjectsCache objects)
      {
        objects.SetObject(key, value, options);
        return;
      }
      try
      {
        string strSerializedValue = JsonUtils.SerializeObject(value, false, true);
        cache.SetString(key, strSerializedValue, options);
      }
      catch (Exception ex)
      {
        // The original exception becomes the inner one. Its message and inner exception are
        // copied, but its type and stack trace are lost.
        throw new Exception(ex.Message, ex.InnerException);
      }
    }
    /// <summary>
    /// Returns false when the key is missing or the JSON deserializes to null. For value types the
    /// result is true even when the stored value equals the default.
    /// </summary>
    public static bool TryGetValue<T>(this IDistributedCache cache, string key, out T value)
    {
      if (cache is InProcessObjectsCache objects)
      {
        // An object of another type (a login state asked for as a user session) is none.
        value = objects.GetObject(key) is T found ? found : default;
        return value != null;
      }
      try
      {
        string strSerializedValue = cache.GetString(key);

        if (strSerializedValue == null)
        {
          value = default;
          return false;
        }

        value = JsonUtils.DeserializeObject<T>(strSerializedValue, true);
        return value != null;
      }
      catch (Exception ex)
      {
        throw new Exception(ex.Message, ex.InnerException);
      }
    }
  }
}
