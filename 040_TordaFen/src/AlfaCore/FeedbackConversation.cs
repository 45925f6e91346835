/*
 * Holds one feedback conversation as an ordered list of feedback items and moves it between
 * memory, XML text and a stored database instance. SaveToInstance appends the newest item, writes
 * the dates, user, feedback type and a fallback counter onto the instance, then stores the whole
 * conversation as the XML from GetXml. ReadFromInstance feeds that XML back through ReadXml, which
 * appends the items it finds to the list. WriteXml and ReadXml must stay in step: each of the
 * three item types handled here is written under its own tag and recognized by that tag when read.
 * Close copies the last item's time into LastUpdate and marks the conversation closed.
 */
using FlexCel.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using System.IO;
using Newtonsoft.Json;
using QuanoLix;

namespace AlfaCore
{
    #region FeedbackConversation
    /// <summary>
    /// classe que representa uma conversa de feedback
    /// 
    /// após a conclusão de uma conversa, ela deve ser fechada
    /// </summary>
    public class FeedbackConversation:List<FeedbackItemBase>, IFeedbackConversation
    {
        public const string XmlTagName = "FeedbackConversation";
        /// <summary>
        /// Starts as AlfaReference.Empty and is neither written by WriteXml nor read by ReadXml, so
        /// it does not survive a round trip through the XML.
        /// </summary>
        public QuanoLix.AlfaReference Reference { get; set; } = QuanoLix.AlfaReference.Empty;
        /// <summary>
        /// Dt de criação da conversa
        /// </summary>
        protected DateTime timeStamp = DateTime.UtcNow;
        /// <summary>
        /// Read-only; holds the construction time in UTC unless ReadXml replaces it with a parsable
        /// TimeStamp attribute.
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                return timeStamp;
            }
        }
        /// <summary>
        /// Dt da ultima modificação da conversa
        /// </summary>
        protected DateTime lastUpdate = DateTime.UtcNow;
        /// <summary>
        /// Starts at construction time in UTC; Close replaces it with the last item's TimeStamp,
        /// and ReadXml with the stored LastUpdate attribute. Adding items does not change it.
        /// </summary>
        public DateTime LastUpdate
        {
            get
            {
                return lastUpdate;
            }
            set
            {
                lastUpdate = value;
            }
        }
        /// <summary>
        /// retorna verdade se a conversa não tiver nenhum item
        /// </summary>
        public bool IsEmpty
        {
            get { return (this.Count == 0);}
        }

        /// <summary>
        /// Only Close and ReadXml change the state; WriteXml writes it by enum name and ReadXml
        /// parses it back by the same name.
        /// </summary>
        public ConversationState State { get; private set; } = ConversationState.Ongoing;

        public enum ConversationState
        { 
            Ongoing,
            Closed
        }

        /// <summary>
        /// Concatenates the ToString of each item of the three known types, with a separator line
        /// after every item except the one at the last index; items of any other type add nothing.
        /// Example: three contact items give text, separator, text, separator, text. An empty list
        /// gives the word Empty followed by a newline.
        /// </summary>
        public override string ToString()
        {
            string retstr = "";
            if (this.Count == 0)
            {
                retstr = "Empty" + Environment.NewLine;
            }
            else
            {
                for (int i = 0; i < Count; ++i)
                {
                    if (this[i] is FeedbackSpecificItem)
                    {
                        FeedbackSpecificItem itstr = this[i] as FeedbackSpecificItem;
                        retstr += itstr.ToString();
                        if (i < Count - 1)
                            retstr += "/////////////" + Environment.NewLine;
                    }
                    else if (this[i] is FeedbackVoteFAQItem)
                    {
                        FeedbackVoteFAQItem itstr = this[i] as FeedbackVoteFAQItem;
                        retstr += itstr.ToString();
                        if (i < Count - 1)
                            retstr += "/////////////" + Environment.NewLine;
                    }
                    else if (this[i] is FeedbackContactItem)
                    {
                        FeedbackContactItem itstr = this[i] as FeedbackContactItem;
                        retstr += itstr.ToString();
                        if (i < Count -1)
                            retstr += "/////////////" + Environment.NewLine;
                    }
                }
            }

            return retstr;
        }

        /// <summary>
        /// If the last item is not one of the three known types, LastUpdate keeps its value while
        /// the state still becomes Closed; an empty conversation only changes state. A second call
        /// recomputes the same values.
        /// </summary>
        public void Close()
        {
            /////somente atualiza a dt de modificação com a data do ultimo elemento
            if (!IsEmpty)
            {
                if (this[Count - 1] is FeedbackSpecificItem)
                {
                    FeedbackSpecificItem itstr = this[Count - 1] as FeedbackSpecificItem;
                    lastUpdate = itstr.TimeStamp;
                }
                else if (this[Count - 1] is FeedbackVoteFAQItem)
                {
                    FeedbackVoteFAQItem itstr = this[Count - 1] as FeedbackVoteFAQItem;
                    lastUpdate = itstr.TimeStamp;
                }
                else if (this[Count - 1] is FeedbackContactItem)
                {
                    FeedbackContactItem itstr = this[Count - 1] as FeedbackContactItem;
                    lastUpdate = itstr.TimeStamp;
                }
            }
            State = ConversationState.Closed;
        }

        /// <summary>
        /// carrega a conversa a partir do XML
        /// </summary>
        public void ReadXml(string xml)
        {
            // The text is encoded to UTF-8 bytes and the stream is rewound before the reader is
            // created, so reading starts at the first byte. Items are appended to any already in
            // the list; nothing is cleared first.
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(xml);
                stream.Write(bytes, 0, bytes.Length);
                stream.Seek(0, System.IO.SeekOrigin.Begin);

                using (XmlTextReader reader = new XmlTextReader(stream))
                {
                    ReadXml(reader);
                    return;
                }
            }
        }

        /// <summary>
        /// Skips nodes until the first FeedbackConversation element; if there is none, the reader
        /// is consumed to its end and nothing changes. Only that first conversation element is
        /// processed.
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType is XmlNodeType.Element && xmlReader.Name == XmlTagName)
                {
                    // Each date or state attribute that is absent or cannot be parsed fails inside
                    // its own try, so that field keeps its current value and the rest still loads.
                    string attrib = xmlReader.GetAttribute("TimeStamp");
                    try
                    {
                        timeStamp = XmlConvert.ToDateTime(attrib, XmlDateTimeSerializationMode.Utc);
                    }
                    catch { }

                    attrib = xmlReader.GetAttribute("LastUpdate");
                    try
                    {
                        lastUpdate = XmlConvert.ToDateTime(attrib, XmlDateTimeSerializationMode.Utc);
                    }
                    catch { }

                    attrib = xmlReader.GetAttribute("State");
                    try
                    {
                        State = (ConversationState)Enum.Parse(typeof(ConversationState), attrib);
                    }
                    catch { }

                    // The subtype is read once for the conversation and given to every child item
                    // read below, so all items get the same subtype, the one the first item had
                    // when written. An absent or unknown value gives None.
                    attrib = xmlReader.GetAttribute("FeedbackSubType");
                    FeedbackItemBase.FeedbackSubType feed = FeedbackItemBase.FeedbackSubType.None;
                    try
                    {
                        if (attrib == FeedbackItemBase.FeedbackSubType.ContactForm.ToString())
                        {
                            feed = FeedbackItemBase.FeedbackSubType.ContactForm;
                        }
                        if (attrib == FeedbackItemBase.FeedbackSubType.VoteFAQ.ToString())
                        {
                            feed = FeedbackItemBase.FeedbackSubType.VoteFAQ;
                        }

                        if (attrib == FeedbackItemBase.FeedbackSubType.VoteFAQ_Skip.ToString())
                        {
                            feed = FeedbackItemBase.FeedbackSubType.VoteFAQ_Skip;
                        }
                        if (attrib == FeedbackItemBase.FeedbackSubType.Specific.ToString())
                        {
                            feed = FeedbackItemBase.FeedbackSubType.Specific;
                        }
                    }
                    catch { }

                    // Makes sure the reader sits on the element node before IsEmptyElement is
                    // checked; a self-closing conversation element has no items and ends the read
                    // here.
                    xmlReader.MoveToElement();

                    if (xmlReader.IsEmptyElement)
                    {
                        return;
                    }

                    // Each child item is added to the list first and then fills itself from the
                    // attributes of the current element, leaving the reader there so the next Read
                    // moves past it. Elements with other names are skipped, and the loop ends at
                    // the closing FeedbackConversation tag.
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType is XmlNodeType.Element)
                        {
                            switch (xmlReader.Name)
                            {
                                case FeedbackContactItem.XmlTagName:
                                    FeedbackContactItem feedContItem = new FeedbackContactItem();
                                    feedContItem.FeedSubType = feed;
                                    Add(feedContItem);
                                    feedContItem.ReadXml(xmlReader);
                                    break;

                                case FeedbackVoteFAQItem.XmlTagName:
                                    FeedbackVoteFAQItem feedresult = new FeedbackVoteFAQItem();
                                    feedresult.FeedSubType = feed;
                                    Add(feedresult);
                                    feedresult.ReadXml(xmlReader);
                                    break;

                                case FeedbackSpecificItem.XmlTagName:
                                    FeedbackSpecificItem feedbackspe = new FeedbackSpecificItem();
                                    feedbackspe.FeedSubType = feed;
                                    Add(feedbackspe);
                                    feedbackspe.ReadXml(xmlReader);
                                    break;
                            }
                        }

                        if (xmlReader.NodeType is XmlNodeType.EndElement && xmlReader.Name == XmlTagName)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flush must come before the seek so that everything the writer buffered is in the stream
        /// when it is read back from position zero. The capacity of 1024 bytes only sizes the first
        /// buffer; the stream grows for longer conversations.
        /// </summary>
        public string GetXml()
        {
            string retstr = "";
            using (MemoryStream stream = new MemoryStream(1024))
            {
                using (QuanoLix.AlfaXmlWriter mWriter = new QuanoLix.AlfaXmlWriter(stream, System.Text.Encoding.UTF8))
                {
                    WriteXml(mWriter);
                    mWriter.Flush();
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    retstr = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8).ReadToEnd();
                    return retstr;
                }
            }
        }

        /// <summary>
        /// FeedbackSubType is taken from the first item only and is omitted for an empty
        /// conversation, which ReadXml then treats as None. Items are dispatched by type with
        /// FeedbackSpecificItem checked first; an item of any other type is not written and so is
        /// absent after the next load.
        /// </summary>
        public void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlTagName);
       
            xmlWriter.WriteAttributeString("TimeStamp", XmlConvert.ToString(timeStamp, XmlDateTimeSerializationMode.Utc));
            xmlWriter.WriteAttributeString("LastUpdate", XmlConvert.ToString(lastUpdate, XmlDateTimeSerializationMode.Utc));
            xmlWriter.WriteAttributeString("State", State.ToString());

            if (Count > 0)
                xmlWriter.WriteAttributeString("FeedbackSubType", this[0].FeedSubType.ToString());

            for (int i = 0; i < Count; ++i)
            {
                if (this[i] is FeedbackSpecificItem)
                {             
                    ((this[i] as FeedbackSpecificItem)).WriteXml(xmlWriter);                    
                }
                else if (this[i] is FeedbackVoteFAQItem)
                {
                     ((this[i] as FeedbackVoteFAQItem)).WriteXml(xmlWriter);
                }
                else if (this[i] is FeedbackContactItem)
                {
                     ((this[i] as FeedbackContactItem)).WriteXml(xmlWriter);
                }
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Property names on the stored conversation instance, used by SaveToInstance and
        /// ReadFromInstance.
        /// </summary>
        public class DbScheme
        {
            public const string DbConversationsClassName = "ALFA_FEEDBACKBOT_CONVERSATION";

            public const string TimestampProp = "TIMESTAMP";
            public const string LastUpdate = "LASTUPDATE";
            public const string UseeProp = "USER";
            public const string UseeProfileProp = "USER_PROFILE";
            public const string XMLProp = "XML";
            public const string Fallback = "FALLBACK_COUNT";
            public const string FeedbackType = "FEEDBACK_TYPE";
        }

        public class DbSchemeFeedbackClass
        {
            public const string DbFeedbackClassName = "ALFA_FEEDBACK_INFO";

            public const string Refstr = "REFSTR";
            public const string Date = "A_DATE";
            public const string UserName = "USERNAME";
            public const string UserProfile = "USERPROFILE";
            public const string Email = "EMAIL";
            public const string Phone = "PHONE";
            public const string PreferredContact = "PREFERREDCONTACT";
            public const string CommentType = "COMMENTTYPE";
            public const string Comments = "COMMENTS";
            public const string Vote = "VOTE";
            public const string Version = "VERSION";
            public const string AlfaQuestionId = "ALFAQUESTIONID";
            public const string Stars = "STARS";
            public const string CurrentView = "CURRENTVIEW";
            public const string FunctionName = "LASTFUNCTIONUSED";
            public const string Bookmark = "BOOKMARK";
            public const string BaseObjectReference = "BASEREF";
            public const string XMLProp = "XML";

        }

        /// <summary>
        ///  Carrega a conversa a partir da instancia do db
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="conv"></param>
        /// <param name="anInst"></param>
        public static void ReadFromInstance(AlfaModelSource ms, FeedbackConversation conv, AlfaInstance anInst)
        {
            //le a classe
            AlfaTextValue xmlDt = anInst.GetTextValue(DbScheme.XMLProp);
            // An instance without stored XML leaves the conversation untouched; otherwise the
            // parsed items are appended to whatever conv already holds.
            if (xmlDt.Defined())
            {
                conv.ReadXml(xmlDt.Datum);
            }
        }

        /// <summary>
        /// Salva a conversa no db
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="conv"></param>
        /// <param name="anInst"></param>
        public static void SaveToInstance(AlfaModelSource ms, FeedbackConversation conv, AlfaInstance anInst, bool fallbackTriggered, FeedbackItemBase feedback)
        {
            // The new item is appended before anything is written so the XML saved at the end
            // already contains it. The two dates are stored as they stand, since adding the item
            // does not move LastUpdate.
            conv.Add(feedback);
            /// data de criação da conversa
            anInst.PutValue(DbScheme.TimestampProp, conv.timeStamp);
            /// data da ultima modificação da conversa
            anInst.PutValue(DbScheme.LastUpdate, conv.lastUpdate);

            // The user and profile come from the item's own User field when it is one of the three
            // known types, so that field and its CurrentProfile must be set; any other item type
            // falls back to the user of the model source.
            var fci = feedback as FeedbackContactItem;
            var fsi = feedback as FeedbackSpecificItem;
            var fvi = feedback as FeedbackVoteFAQItem;
            if (fci != null)
            {
                anInst.PutValue(DbScheme.UseeProp, fci.User.Reference);
                anInst.PutValue(DbScheme.UseeProfileProp, fci.User.CurrentProfile.Reference);
            }
            else if(fsi != null)
            {
                anInst.PutValue(DbScheme.UseeProp, fsi.User.Reference);
                anInst.PutValue(DbScheme.UseeProfileProp, fsi.User.CurrentProfile.Reference);
            }
            else if (fvi != null)
            {
                anInst.PutValue(DbScheme.UseeProp, fvi.User.Reference);
                anInst.PutValue(DbScheme.UseeProfileProp, fvi.User.CurrentProfile.Reference);
            }
            else
            {
                anInst.PutValue(DbScheme.UseeProp, ms.User.Reference);
                anInst.PutValue(DbScheme.UseeProfileProp, ms.User.CurrentProfile.Reference);
            }

            // The feedback type is taken from the newest item on every save, so it always reflects
            // the latest answer.
            anInst.PutValue(DbScheme.FeedbackType, feedback.FeedSubType.ToString());

            // A save without fallback resets the counter to 0, and each save with fallback adds
            // one to the stored value, so it counts fallbacks in a row. Example: stored 2 with
            // fallbackTriggered true writes 3; a following save with false writes 0. A missing or
            // undefined value counts as 0, so the first fallback writes 1.
            if (!fallbackTriggered)
            {
                anInst.PutValue(DbScheme.Fallback, 0);
            }
            else
            {
                AlfaIntValue fallbackRes = anInst.GetIntValue(DbScheme.Fallback);

                int fallbackCount = 0;
                if (fallbackRes!= null && fallbackRes.Defined())
                {
                    fallbackCount = fallbackRes.Datum;
                }
                fallbackCount++;
                anInst.PutValue(DbScheme.Fallback, fallbackCount);
            }

            //salva o xml
            //salva com a nova resposta
            var xmlStr = conv.GetXml();
            // The whole XML is rewritten on every save, so the stored text always covers the full
            // list including the new item.
            anInst.PutValue(DbScheme.XMLProp, xmlStr);
        }
    }
    
    #endregion    
}
