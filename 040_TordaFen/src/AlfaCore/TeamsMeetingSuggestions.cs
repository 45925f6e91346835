using System.Collections.Generic;
using Microsoft.Graph.Models;
using Newtonsoft.Json;

namespace AlfaCore
{
    /// <summary>
    /// Result of the Graph findMeetingTimes action: the suggested slots, or the reason why there
    /// are none.
    /// </summary>
    public class TeamsMeetingSuggestions
    {
        [JsonProperty("emptySuggestionsReason")]
        public string EmptySuggestionsReason { get; set; } = "";

        [JsonProperty("meetingTimeSuggestions")]
        public List<MeetingTimeSuggestion> MeetingTimeSuggestions { get; set; } = new List<MeetingTimeSuggestion>();

        /// <summary>Reads the JSON response of findMeetingTimes; null for an empty text.</summary>
        public static TeamsMeetingSuggestions Deserialize(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<TeamsMeetingSuggestions>(json);
        }
    }
}
