using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// JSON conversion of plain objects (rights rule contents, report settings ...).
    /// Hands on to <see cref="JsonUtils"/> (Newtonsoft.Json): null values are left out,
    /// reference loops are ignored, no type names are written.
    /// </summary>
    public static class AlfaJsonUtility
    {
        /// <summary>
        /// Returns the JSON text of <paramref name="anObject"/>.
        /// </summary>
        public static string Serialize(object anObject)
        {
            return JsonUtils.SerializeObject(anObject);
        }

        /// <summary>
        /// Reads an object of type <typeparamref name="T"/> from the JSON text <paramref name="aJson"/>;
        /// an empty text gives the default of <typeparamref name="T"/>.
        /// </summary>
        public static T Deserialize<T>(string aJson)
        {
            if (string.IsNullOrWhiteSpace(aJson))
                return default(T);
            return JsonUtils.DeserializeObject<T>(aJson);
        }
    }
}
