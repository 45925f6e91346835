using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlfaCore
{
    /// <summary>	Microsoft teams manager: the files folder of a channel. </summary>
    public partial class TeamsManager
    {
        /// <summary>
        /// The files folder of the channel (the drive item of the GetChannelFilesFolder endpoint,
        /// formatted with the team and channel id). Throws when Graph refuses the call.
        /// </summary>
        public TeamsDriveItem GetChannelFilesFolderId(string teamId, string channelId)
        {
            string token = GetNewToken(IsDelegated(TeamsIntegrationEndpointNames.GetChannelFilesFolder));
            string url = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.GetChannelFilesFolder), teamId, channelId);
            return JsonConvert.DeserializeObject<TeamsDriveItem>(CallREST_Endpoint_GET(token, url, this.proxy, this.timeout));
        }

        /// <summary>
        /// The files and folders in the folder itemId of the team's drive (the GetDriveContents
        /// endpoint, formatted with the team and item id; every page), those whose name contains
        /// searchString (ignoring case) when one is given. Throws when Graph refuses the call.
        /// </summary>
        public TeamsDriveItems GetSharePointDriveItems(string teamId, string itemId, string searchString)
        {
            string token = GetNewToken(IsDelegated(TeamsIntegrationEndpointNames.GetDriveContents));
            string url = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.GetDriveContents), teamId, itemId);
            TeamsDriveItems result = new TeamsDriveItems();
            while (!string.IsNullOrEmpty(url))
            {
                TeamsDriveItems page = JsonConvert.DeserializeObject<TeamsDriveItems>(CallREST_Endpoint_GET(token, url, this.proxy, this.timeout));
                if (page == null)
                    break;
                if (page.Items != null)
                    result.Items.AddRange(page.Items);
                url = page.NextLink;
            }
            if (!string.IsNullOrEmpty(searchString))
                result.Items = result.Items.FindAll(item => item.name != null && item.name.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0);
            return result;
        }
    }
}
