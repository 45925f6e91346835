/*
 * Parses a configuration section's XML node with the framework's NameValueSectionHandler and
 * returns the resulting NameValueCollection unchanged, so the section is read as plain key/value
 * settings.
 */
using System.Configuration;
using System.Xml;
using System.Collections.Specialized;

namespace SolnoLor
{
	public class AlfaConfigSectionHandler : IConfigurationSectionHandler
	{
		public object Create(object parent, object input, XmlNode node)
		{            
            NameValueSectionHandler nameValueHandler = new NameValueSectionHandler();            
            NameValueCollection configuration = (NameValueCollection)nameValueHandler.Create(parent,input, node);
            return configuration;
		}
	}
}
