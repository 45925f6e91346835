/*
 * Holds three on/off settings for voting on FAQ entries, all starting true, and loads them in
 * ReadXml from the attributes of one XML element.
 */
using QuanoLix;
using System;
using System.Xml;

namespace AlfaCore
{
    public class AlfaVoteFAQConfig : IAlfaXmlSerializable
    {
        public const string XMLTAG = "VoteFAQ";
        private bool askFAQFeedback = true;
        private bool sendFeedbackToBriritorRestAPI = true;
        /// <summary>
        /// Readable from outside only through ShowFAQFeedbackThanks, which has no setter, so
        /// ReadXml is the only place this value changes.
        /// </summary>
        private bool showFAQFeedbackThanks = true;

        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        public bool AskFAQFeedback { get => askFAQFeedback; set => askFAQFeedback = value; }
        public bool SendFeedbackToBriritorRestAPI { get => sendFeedbackToBriritorRestAPI; set => sendFeedbackToBriritorRestAPI = value; }
        public bool ShowFAQFeedbackThanks { get => showFAQFeedbackThanks; }

        public AlfaVoteFAQConfig()
        {
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
        }

        /// <summary>
        /// Each recognised attribute is parsed with XmlConvert.ToBoolean. A value other than true,
        /// false, 1 or 0 is caught and ignored, so AskFAQFeedback="off" leaves the setting true.
        /// Unknown attributes are skipped.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "AskFAQFeedback":
                        try
                        {
                            AskFAQFeedback = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;
                    case "SendFeedbackToBriritorRestAPI":
                        try
                        {
                            SendFeedbackToBriritorRestAPI = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;
                    case "ShowFAQFeedbackThanks":
                        try
                        {
                            showFAQFeedbackThanks = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;
                }
            }
            // Returns the reader from the attribute to the element node, so the caller's position
            // is unchanged.
            reader.MoveToElement();

            if (reader.IsEmptyElement)
                return;
        }
    }
}
