/*
 * Keeps a chat conversation as an ordered list of chat items with an id, creation and last-update
 * UTC timestamps, an Ongoing or Closed state and a storage reference. WriteXml writes a
 * Conversation element holding these attributes and each item's ChatItem element; ReadXml finds
 * the first such element and appends one ChatItem per child, and Clone round-trips through that
 * XML. SaveToInstance stores state, timestamps, current user and profile, the preprocessed-item
 * count and the full XML on a model instance, which ReadFromInstance reads back. The static
 * queries find ongoing conversations for the current user or one conversation by id.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.ChatBot;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class Conversation
        : List<ChatItemBase>, IConversation
    {
        public const string XmlTagName = "Conversation";

        public string Id { get; set; }
        /// <summary>
        /// Read-only from outside; only Close and ReadXml change the underlying field.
        /// </summary>
        public DateTime TimeStamp { get => timeStamp;}
        public DateTime LastUpdate { get => lastUpdate; set => lastUpdate = value; }
        protected DateTime timeStamp = DateTime.UtcNow;
        protected DateTime lastUpdate = DateTime.UtcNow;

        public bool IsEmpty { get { return Count == 0; } }


        /// <summary>
        /// Starts as Ongoing, the enum's first value; only Close and ReadXml change it.
        /// </summary>
        public ConversationState State { get; private set; }
        /// <summary>
        /// Not part of the XML; GetConversation sets it to the record the conversation was loaded
        /// from, and a Clone keeps it Empty.
        /// </summary>
        public AlfaReference Reference { get; set; } = AlfaReference.Empty;

        public enum ConversationState
        {
            Ongoing,
            Closed
        }

        public Conversation()
        {
            // A fresh id for each instance; ReadXml overwrites it with the stored one.
            Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Overrides default ToString method to return all conversation by chat items
        /// </summary>
        /// <returns>String representing the whole conversation</returns>
        public override string ToString()
        {
            string aString = "";
            if (Count == 0)
            {
                aString = "Empty" + Environment.NewLine;
            }
            else
            {
                // Items are separated by a line of slashes with none after the last, so three
                // items give two separators.
                for (int i = 0; i < Count; i++)
                {
                    ChatItem aChatItem = this[i] as ChatItem;
                    aString += aChatItem.ToString();
                    if (i < Count - 1)
                    {
                        aString = aString + "/////////////" + Environment.NewLine;
                    }
                }
            }
            return aString;
        }
        /// <summary>
        /// Closes the conversation
        /// </summary>
        public void Close()
        {
            if (!IsEmpty)
            {
                // The creation timestamp becomes the last item's timestamp; an empty conversation
                // keeps its construction time.
                var anItem = this[Count - 1] as ChatItem;
                timeStamp = anItem.TimeStamp;
            }

            State = ConversationState.Closed;
        }
        public void ReadXml(string xml)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                var xmlBytes = UTF8Encoding.UTF8.GetBytes(xml);
                ms.Write(xmlBytes, 0, xmlBytes.Length);
                ms.Seek(0, SeekOrigin.Begin);
                // DtdProcessing.Prohibit makes the reader throw an XmlException if the text
                // contains a DOCTYPE.
                using (var reader = new XmlTextReader(ms) { DtdProcessing = DtdProcessing.Prohibit })
                {
                    ReadXml(reader);
                }
            }
        }
        public void ReadXml(XmlReader xmlReader)
        {
            // Skips forward to the first Conversation element; any later one is ignored because of
            // the return below.
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == XmlTagName)
                {
                    string ts = xmlReader.GetAttribute("TimeStamp");
                    // GetAttribute returns null for a missing attribute, the conversion then
                    // throws, the empty catch swallows it and timeStamp keeps its previous value;
                    // LastUpdate and State below follow the same rule.
                    try
                    {
                        timeStamp = XmlConvert.ToDateTime(ts, XmlDateTimeSerializationMode.Utc);
                    }
                    catch
                    {
                    }

                    // Not wrapped in a try: a missing Id attribute sets Id to null.
                    Id = xmlReader.GetAttribute("Id");

                    ts = xmlReader.GetAttribute("LastUpdate");
                    try
                    {
                        lastUpdate = XmlConvert.ToDateTime(ts, XmlDateTimeSerializationMode.Utc);
                    }
                    catch
                    {
                    }

                    ts = xmlReader.GetAttribute("State");
                    try
                    {
                        State = (Conversation.ConversationState)Enum.Parse(typeof(Conversation.ConversationState), ts);
                    }
                    catch
                    {

                    }

                    xmlReader.MoveToElement();
                    if (!xmlReader.IsEmptyElement)
                    {
                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == ChatItem.XmlTagName)
                            {
                                // Every stored item comes back as a plain ChatItem, owner Unknown
                                // until its ItemOwner attribute is read; items are appended, so
                                // reading into a non-empty conversation keeps the old items in
                                // front.
                                var anItem = new ChatItem(ChatItemBase.Owner.Unknown);
                                Add(anItem);
                                anItem.ReadXml(xmlReader);
                            }
                            // ChatItem.ReadXml stops on its own end tag, so the next Read moves to
                            // the following sibling; this closing Conversation tag ends the item
                            // list.
                            if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == XmlTagName) break;
                        }
                    }
                    return;
                }
            }
        }
        public string GetXml()
        {
            // Writes into a UTF-8 memory buffer, rewinds and reads it back as a string, the same
            // way as ChatItem.GetXml.
            string xml = "";
            using (MemoryStream ms = new MemoryStream(1024))
            {
                using (QuanoLix.AlfaXmlWriter xmlWriter = new QuanoLix.AlfaXmlWriter(ms, Encoding.UTF8))
                {
                    WriteXml(xmlWriter);
                    xmlWriter.Flush();
                    ms.Seek(0, SeekOrigin.Begin);
                    xml = new StreamReader(ms, System.Text.Encoding.UTF8).ReadToEnd();
                }
            }
            return xml;
        }
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlTagName);
            xmlWriter.WriteAttributeString("Id", Id);
            xmlWriter.WriteAttributeString("TimeStamp", XmlConvert.ToString(timeStamp, XmlDateTimeSerializationMode.Utc));
            xmlWriter.WriteAttributeString("LastUpdate", XmlConvert.ToString(lastUpdate, XmlDateTimeSerializationMode.Utc));
            xmlWriter.WriteAttributeString("State", Enum.GetName(typeof(Conversation.ConversationState), State));
            // Each item goes through ChatItem.WriteXml, so every element of the list is expected
            // to be a ChatItem.
            for (int i = 0; i < Count; i++)
            {
                var anItem = this[i] as ChatItem;
                anItem.WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Clones this instance
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The new instance's fresh Id, timestamps and state are all overwritten by ReadXml
            // from the written XML.
            Conversation result = new Conversation();
            XmlTextReader xmlReader = null;
            AlfaXmlWriter xmlWriter = null;
            MemoryStream ms = new MemoryStream(1024);
            try
            {
                ms = new MemoryStream(1024);
                xmlWriter = new AlfaXmlWriter(ms, Encoding.UTF8);
                this.WriteXml(xmlWriter);
                xmlWriter.Flush();
                // Rewinds the buffer so the reader parses the XML just written.
                ms.Position = 0;
                xmlReader = new XmlTextReader(ms);
                result.ReadXml(xmlReader);
            }
            finally
            {
                // Disposed in finally so the writer, reader and stream are released even when
                // writing or reading throws.
                xmlWriter?.Dispose();
                xmlReader?.Dispose();
                ms?.Dispose();
            }
            return result;
        }
        public static void ReadFromInstance(AlfaModelSource ms, Conversation conv, AlfaInstance anInst)
        {
            // "XML" is the property SaveToInstance writes through DbScheme.XMLProp; when no value
            // is defined the conversation is left unchanged.
            var xml = anInst.GetTextValue("XML");
            if (xml.Defined())
            {
                conv.ReadXml(xml.Datum);
            }
        }

        public static void SaveToInstance(AlfaModelSource ms, Conversation conv, AlfaInstance anInst)
        {
            // Counts items whose PreprocessedIntent is true; five items with two flagged store 2.
            var intentsNbr = conv.Count(x => x.PreprocessedIntent);
            anInst.PutValue(DbScheme.TimestampProp, conv.timeStamp);
            anInst.PutValue(DbScheme.LastUpdate, conv.lastUpdate);
            // Stored as the enum name, "Ongoing" or "Closed", the text GetOngoingConverations
            // compares against.
            anInst.PutValue(DbScheme.StateProp, conv.State.ToString());

            // Ties the record to the model source's current user and that user's current profile,
            // not to anything inside the conversation.
            anInst.PutValue(DbScheme.UseeProp, ms.User.Reference);
            anInst.PutValue(DbScheme.UseeProfileProp, ms.User.CurrentProfile.Reference);
            anInst.PutValue(DbScheme.PreprocessedIntentsProp, intentsNbr);
            var convXml = conv.GetXml();
            anInst.PutValue(DbScheme.XMLProp, convXml);
        }
        public static AlfaRefArray GetOngoingConverations(AlfaModelSource ms)
        {
            var result = new AlfaRefArray();
            var aSql = new AlfaSql(DbScheme.DbConversationsClassName, DbScheme.LastUpdate, DbScheme.LastUpdate);
            // Matches only records whose user and profile properties contain the current user and
            // current profile and whose state is "Ongoing".
            aSql.Where = $"(AND {DbScheme.UseeProp} CONTAINS {ms.User.Reference.ToSqlString()} {DbScheme.UseeProfileProp} CONTAINS {ms.User.CurrentProfile.Reference.ToSqlString()} {DbScheme.StateProp} = '{Conversation.ConversationState.Ongoing.ToString()}')";
            AlfaDataSet aSet = ms.GetDataSet(aSql);
            if (aSet.Count > 0)
            {
                // References are added from the last row of the data set back to the first, giving
                // reverse row order; an empty set returns an empty array.
                for (int cr = aSet.Count - 1; cr >= 0; cr--)
                {
                    AlfaReference objRef = aSet[cr].Reference;
                    result.Add(objRef);
                }
            }
            return result;
        }
        public static Conversation GetConversation(AlfaModelSource ms, string id)
        {
            var aSql = new AlfaSql(DbScheme.DbConversationsClassName, "");
            // Doubling single quotes keeps the id inside the SQL string literal, so a'b becomes
            // a''b; a null id becomes an empty string.
            var safeId = (id ?? "").Replace("'", "''");
            // Matches the text Id="..." anywhere in the stored XML, the form WriteXml produces for
            // the Conversation element's Id attribute.
            aSql.Where += $"(AND {DbScheme.XMLProp} LIKE '%Id=\"{safeId}\"%')";
            var aSet = ms.GetDataSet(aSql);
            // No match leaves Rows empty; there is then no conversation to return.
            if (aSet.Count == 0)
            {
                return null;
            }
            // Only the first matching row is used.
            var aRef = new AlfaReference(aSet.Rows[0].Reference);
            var anInst = ms.GetInstance(aRef);
            var result = new Conversation();
            Conversation.ReadFromInstance(ms, result, anInst);
            // Set after loading so the returned conversation carries the reference of the record
            // it came from.
            result.Reference = aRef;
            return result;
        }

        /// <summary>
        /// Storage class and property names used by SaveToInstance, ReadFromInstance and the
        /// queries above.
        /// </summary>
        public class DbScheme
        {
            public const string DbConversationsClassName = "ALFA_CHATBOTCONVERSATION";
            public const string DbIntentsClassName = "ALFA_CHATBOTINTENTS";
            public const string StateProp = "STATE";
            public const string TimestampProp = "TIMESTAMP";
            public const string LastUpdate = "LASTUPDATE";
            public const string UseeProp = "USER";
            public const string UseeProfileProp = "USER_PROFILE";
            public const string PreprocessedIntentsProp = "PREPROCESSED_INTENTS_COUNT";
            public const string XMLProp = "XML";
        }
    }
}
