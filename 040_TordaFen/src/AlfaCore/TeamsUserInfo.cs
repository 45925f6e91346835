using System;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Presence status of one user together with the time it was recorded; immutable once
    /// constructed.
    /// </summary>
    public class TeamsUserInfo
    {
        /// <summary>
        /// User id for any user (not necessarily the current user)
        /// </summary>
        private string userId = "";

        /// <summary>
        /// Presence status
        /// </summary>
        private string status = "";

        /// <summary>
        /// Last update of the Presence Status                      
        /// </summary>
        private DateTime lastUpdate = DateTime.Now;

        public TeamsUserInfo()
        {
        }

        /// <summary>
        /// The date is stored as given; only the parameterless constructor stamps the local time of
        /// creation.
        /// </summary>
        public TeamsUserInfo(string userId, string status, DateTime date)
        {
            this.userId = userId;
            this.status = status;
            this.lastUpdate = date;
        }

        public string UserId
        {
            get
            {
                return userId;
            }
        }

        public string Status
        {
            get
            {
                return status;
            }
        }

        public DateTime LastUpdate
        {
            get
            {
                return lastUpdate;
            }
        }
    }
}
