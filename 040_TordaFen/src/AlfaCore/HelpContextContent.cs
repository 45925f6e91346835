using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// One help entry: a heading and an HTML content shown for the views listed in Context_Views,
    /// ordered by Context_Priority (lower first). Context_Images and Context_Links name the
    /// images and pages in the content that are served from the help server. It is stored as JSON
    /// in the ALFA_HELPCONTEXTCONTENT class, keyed by Context_Id.
    /// </summary>
    public class HelpContextContent
    {
        public string Context_Id { get; set; }

        public string Context_Heading { get; set; }

        public string Context_Content { get; set; }

        public int Context_Priority { get; set; }

        public List<string> Context_Views { get; set; }

        public List<string> Context_Images { get; set; }

        public List<string> Context_Links { get; set; }

        /// <summary>
        /// The database instance the entry was read from; null for an entry not stored yet.
        /// </summary>
        public AlfaReference Reference { get; set; }

        /// <summary>
        /// Reads an entry from one object of an imported help JSON file. Keys are matched ignoring
        /// case, a missing key leaves its default, and a value of the wrong kind throws.
        /// </summary>
        public HelpContextContent GetHelpCntxtContent(JObject anObj)
        {
            HelpContextContent content = new HelpContextContent();
            if (anObj == null)
                return content;

            content.Context_Id = GetString(anObj, nameof(Context_Id));
            content.Context_Heading = GetString(anObj, nameof(Context_Heading));
            content.Context_Content = GetString(anObj, nameof(Context_Content));

            JToken priority = anObj.GetValue(nameof(Context_Priority), StringComparison.OrdinalIgnoreCase);
            if (priority != null && priority.Type != JTokenType.Null)
                content.Context_Priority = priority.Value<int>();

            content.Context_Views = GetStringList(anObj, nameof(Context_Views));
            content.Context_Images = GetStringList(anObj, nameof(Context_Images));
            content.Context_Links = GetStringList(anObj, nameof(Context_Links));

            return content;
        }

        private static string GetString(JObject anObj, string sKey)
        {
            JToken token = anObj.GetValue(sKey, StringComparison.OrdinalIgnoreCase);
            if (token == null || token.Type == JTokenType.Null)
                return null;
            return token.Value<string>();
        }

        /// <summary>
        /// An array gives one item per element; a single string gives a one-item list.
        /// </summary>
        private static List<string> GetStringList(JObject anObj, string sKey)
        {
            JToken token = anObj.GetValue(sKey, StringComparison.OrdinalIgnoreCase);
            if (token == null || token.Type == JTokenType.Null)
                return new List<string>();
            if (token.Type == JTokenType.Array)
                return token.Values<string>().ToList();
            return new List<string> { token.Value<string>() };
        }
    }
}
