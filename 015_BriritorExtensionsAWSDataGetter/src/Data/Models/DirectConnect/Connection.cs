/*
 * Models one Direct Connect connection and a response type that carries a list of them.
 * Connection.ReadJson fills a connection from a JSON reader one token at a time. It notes the
 * reader's depth on entry and reads forward. For each known property name, matched
 * case-insensitively, it copies the value, and it stops at the object end found at that same
 * depth. DescribeConnectionsData holds the parsed connections in a list that is exposed only
 * through a getter.
 */
using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Response;
using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.DirectConnect
{
    public class Connection
    {
        /// <summary>
        /// ReadJson never sets this; the code that builds the connection fills it.
        /// </summary>
        public string DataConnectionName { get; set; }

        public string Bandwidth { get; set; }

        public string ConnectionId { get; set; }

        public string ConnectionName { get; set; }

        public string ConnectionState { get; set; }

        public string LoaIssueTime { get; set; }

        public string Location { get; set; }

        public string OwnerAccount { get; set; }

        public string PartnerName { get; set; }

        public string Region { get; set; }

        /// <summary>
        /// Stays null when no vlan property is read; this is the one value read as a number rather
        /// than a string.
        /// </summary>
        public int? Vlan { get; set; }

        /// <summary>
        /// startDepth is the depth on entry, and only an object end at that same depth stops the
        /// loop, so ends of deeper nested objects pass through. Unknown properties are stepped over
        /// token by token. If a property appears twice, the later value is kept. If input runs out,
        /// the loop ends with whatever has been filled so far.
        /// </summary>
        public void ReadJson(AlfaJsonReader reader)
        {
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == startDepth)
                {
                    break;
                }

                if (reader.IsProperty)
                {
                    // Names are lower-cased before matching, so "BandWidth" and "bandwidth" fill
                    // the same property.
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "bandwidth":
                            Bandwidth = reader.ReadAsString();
                            break;
                        case "connectionid":
                            ConnectionId = reader.ReadAsString();
                            break;
                        case "connectionname":
                            ConnectionName = reader.ReadAsString();
                            break;
                        case "connectionstate":
                            ConnectionState = reader.ReadAsString();
                            break;
                        case "loaissuetime":
                            LoaIssueTime = reader.ReadAsString();
                            break;
                        case "location":
                            Location = reader.ReadAsString();
                            break;
                        case "owneraccount":
                            OwnerAccount = reader.ReadAsString();
                            break;
                        case "partnername":
                            PartnerName = reader.ReadAsString();
                            break;
                        case "region":
                            Region = reader.ReadAsString();
                            break;
                        case "vlan":
                            Vlan = reader.ReadAsInt32();
                            break;
                    }
                }
            }
        }
    }

    public class DescribeConnectionsData : DataGetterResponse
    {
        /// <summary>
        /// The field is read-only, so the list instance never changes; callers add entries through
        /// Connections rather than replacing the list.
        /// </summary>
        private readonly List<Connection> _connections = new List<Connection>();

        public List<Connection> Connections => _connections;
    }
}
