/*
 * Extends a search match with semantic fields, a list of pairs that may repeat keys, and a hit set
 * that ignores case, so Foo and foo count once.
 */
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class SemanticSearchMatch : SearchMatch
    {
        public string SemanticClasses { get; set; }
        public string Evaluation { get; set; }
        public string RoleType { get; set; }
        public string Boolean { get; set; }

        public List<KeyValuePair<string, string>> Misc { get; set; } = new List<KeyValuePair<string, string>>();
        public HashSet<string> Hits { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    }
}
