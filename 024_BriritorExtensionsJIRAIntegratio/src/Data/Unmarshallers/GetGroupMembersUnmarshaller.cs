/*
 * Turns a JSON file of group members into a GetGroupMembersResponse by streaming it token by token
 * through AlfaJsonReader. The public Unmarshall opens the file, resets the shared _response field
 * and hands the reader to a chain of private methods. The top-level object yields maxResults and
 * the values array, and each array element becomes one GroupMember appended to
 * _response.GroupMembers. Every member is stamped with the group name given to the constructor,
 * since no JSON property is read into GroupName.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Numerics;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetGroupMembersUnmarshaller : IResponseUnmarshaller<GetGroupMembersResponse>, IUnmarshaller<string, GetGroupMembersResponse>
    {
        /// <summary>
        /// Replaced at the start of each file-level Unmarshall call, so one instance can parse
        /// several files in turn and return a separate response object for each.
        /// </summary>
        private GetGroupMembersResponse _response;
        private string _groupName;

        public GetGroupMembersUnmarshaller(string groupName)
        {
            _groupName = groupName;
        }

        public GetGroupMembersResponse Unmarshall(string filePath)
        {
            _response = new GetGroupMembersResponse();

            using (StreamReader streamReader = new StreamReader(filePath))
            using (AlfaJsonReader alfaJsonReader = new AlfaJsonReader(streamReader))
                Unmarshall(alfaJsonReader);

            return _response;
        }

        void Unmarshall(AlfaJsonReader reader)
        {
            // Depth is recorded before the first Read, and the loop ends at an object end
            // reporting this same depth, or when Read returns false at the end of input.
            int initialDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != initialDepth))
            {
                if (reader.IsProperty)
                {
                    // Lowercasing makes the match case-insensitive, so "maxResults" and
                    // "MaxResults" both match "maxresults".
                    string responseProperty = reader.Value.ToString().ToLowerInvariant();
                    if (responseProperty.Equals("maxresults"))
                    {
                        _response.MaxResults = reader.ReadAsInt32();
                    }
                    else if (responseProperty.Equals("values"))
                    {
                        UnmarshallGroupMembers(reader);
                    }
                }
            }
        }

        void UnmarshallGroupMembers(AlfaJsonReader reader)
        {
            int initialDepth = reader.Depth;
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != initialDepth))
            {
                // Only object starts begin a member, and other tokens inside the array are passed
                // over.
                if (reader.IsObjectStart)
                {
                    UnmarshallGroupMember(reader);
                }
            }
        }

        void UnmarshallGroupMember(AlfaJsonReader reader)
        {
            int initialDepth = reader.Depth;

            var groupMember = new GroupMember();
            groupMember.GroupName = _groupName;
            // An object end at a different depth, such as the close of a nested object, does not
            // end the loop; only this member's own close at initialDepth does.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != initialDepth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "key":
                            groupMember.Name = reader.ReadAsString();
                            continue;

                        case "accountid":
                            groupMember.AccountId = reader.ReadAsString();
                            continue;

                        case "emailaddress":
                            groupMember.Email = reader.ReadAsString();
                            continue;

                        case "avatarurls":
                            // Skip consumes the whole value, including any nested object, so its
                            // inner keys cannot be mistaken for member properties.
                            reader.Skip();
                            continue;

                        case "displayname":
                            groupMember.DisplayName = reader.ReadAsString();
                            continue;

                        case "active":
                            groupMember.Active = reader.ReadAsBoolean();
                            continue;

                        case "timezone":
                            groupMember.TimeZone = reader.ReadAsString();
                            continue;

                        default:
                            reader.Skip();
                            continue;
                    }
                }
            }
            // The member is added after its closing token, so an entry with none of the listed
            // properties is still added with only GroupName set.
            _response.GroupMembers.Add(groupMember);
        }
    }
}
