/*
 * Records who holds a check-out lock on an object and since when, in a form Json.NET can store.
 */
using Newtonsoft.Json;

namespace ZendeLin.MMRepository
{
    public class RepositoryObjectLock
    {
        public string ID { get; set; } = "";
        public string RepositoryUser { get; set; } = "";
        public string BriritorUser { get; set; } = "";
        /// <summary>
        /// Json.NET skips Message and Status, so after loading they fall back to "" and
        /// Unspecified.
        /// </summary>
        [JsonIgnore]
        public string Message { get; set; } = "";
        public DateTime CheckOutDate { get; set; }
        [JsonIgnore]
        public Statuses Status { get; set; } = Statuses.Unspecified;

        public RepositoryObjectLock() { }

        public enum Statuses
        {
            OwnLock,
            Unspecified,
            ObjectNotFound,
            ForeignLock,
            Error
        }
    }
}
