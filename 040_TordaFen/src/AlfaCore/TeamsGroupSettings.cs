using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Team (group) settings of a Teams app registration, read from the attributes of its
    /// GroupSettings element.
    /// </summary>
    public class TeamsGroupSettings
    {
        /// <summary>True when users may create a team from the product.</summary>
        public bool CanCreateGroup = false;

        /// <summary>How often the state of a team being created is polled.</summary>
        public int CreateTeamRetries = 5;

        /// <summary>Wait between two polls, in seconds.</summary>
        public int CreateTeamRetriesDelay = 10;

        /// <summary>
        /// Reads the attributes of the element the reader stands on; a missing attribute keeps its
        /// default.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            bool bValue;
            if (XmlSerializableUtils.GetBoolValue(reader, "CanCreateGroup", out bValue))
            {
                CanCreateGroup = bValue;
            }

            int iValue;
            if (XmlSerializableUtils.GetIntValue(reader, "CreateTeamRetries", out iValue))
            {
                CreateTeamRetries = iValue;
            }
            if (XmlSerializableUtils.GetIntValue(reader, "CreateTeamRetriesDelay", out iValue))
            {
                CreateTeamRetriesDelay = iValue;
            }
        }
    }
}
