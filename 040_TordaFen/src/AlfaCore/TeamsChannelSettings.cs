using System;
using System.Collections.Generic;
using System.Xml;

namespace AlfaCore
{
    /// <summary>
    /// Channel settings of a Teams app registration, read from the attributes of its
    /// ChannelSettings element.
    /// </summary>
    public class TeamsChannelSettings
    {
        /// <summary>The attributes of the ChannelSettings element, by name (case-insensitive).</summary>
        public Dictionary<string, string> Settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the attributes of the element the reader stands on; a repeated name keeps the last
        /// value. The reader is left on the element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    Settings[reader.Name] = reader.Value;
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
        }
    }
}
