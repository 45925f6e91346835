/*
 * Base for chat bot managers that read a definition from XML and save it back. A derived class
 * supplies the parsing and ToXml, and must assign _xmlObject before Save is called. Save stores a
 * fresh ToXml result in that object and marks it changed.
 */
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using System.IO;
using System.Xml;

namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    public abstract class ChatBotManager
    {
        public AlfaChatBotConfig BotConfig { get; }
        protected IAlfaContext _cntx;
        protected AlfaXmlObject _xmlObject;

        public ChatBotManager(IAlfaContext cntx)
        {
            _cntx = cntx;
            // Builds the bot config from the context's model source; the other constructor reuses
            // a config supplied by the caller.
            BotConfig = new AlfaChatBotConfig(_cntx.ModelSource);
        }

        public ChatBotManager(IAlfaContext cntx, AlfaChatBotConfig config)
        {
            _cntx = cntx;
            BotConfig = config;
        }

        protected abstract void ReadXml(XmlReader reader);

        protected void ReadXml(string xmlDef)
        {
            using (StringReader textReader = new StringReader(xmlDef))
            {
                using (XmlReader reader = XmlReader.Create(textReader))
                {
                    ReadXml(reader);
                }
            }
        }

        public abstract string ToXml();

        public void Save()
        {
            _xmlObject.XmlDef = ToXml();
            _xmlObject.Changed = true;
            CommonUtils.SaveXmlObjectToDB(_cntx, _xmlObject, true);
        }
    }
}
