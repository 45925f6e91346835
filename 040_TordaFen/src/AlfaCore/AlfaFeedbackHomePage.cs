/*
 * Holds the settings for a feedback start page: intro texts, whether a specific-feedback option
 * and a contact option are offered, and their titles, descriptions and icon names. ReadXml fills
 * these from the attributes of one XML element. The icon getters substitute default names when a
 * stored icon is empty, and DefaultTab combines the two show flags with a caller-supplied flag to
 * choose which tab key starts active.
 */
using QuanoLix;
using System;
using System.Xml;

namespace AlfaCore
{
    public class AlfaFeedbackHomePage : IAlfaXmlSerializable
    {
        public const string XMLTAG = "FeedbackHomePage";
        private bool bShowLogo = false;
        private string introTitle = "";
        private string introDescription = "";
        private bool bShowSpecificFeedbackOption = false;
        /// <summary>
        /// The icon fields start at the same values as the default_ constants below, and the
        /// getters fall back to those constants whenever a field is null or empty.
        /// </summary>
        private string specificFeedbackIcon = "FeedbackRating";
        private string specificFeedbackTitle = "";
        private string specificFeedbackDescription = "";
        private string contactOptionTitle = "";
        private string contactOptionIcon = "FeedbackContactForm";
        private string contactOptionDescription = "";
        public const string default_specificFeedbackIcon = "FeedbackRating";
        public const string default_contactOptionIcon = "FeedbackContactForm";
        /// <summary>
        /// Both options start hidden, so when neither show attribute is set, DefaultTab returns
        /// give_feedback.
        /// </summary>
        private bool bShowContactOption = false;

        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }
        /// <summary>
        /// A null or empty stored icon is not exposed. For example, after ReadXml sees
        /// SpecificFeedbackIcon="", the field holds "" but this getter returns FeedbackRating. The
        /// setter stores the value unchanged.
        /// </summary>
        public string SpecificFeedbackIcon
        {
            get
            {
                if (String.IsNullOrEmpty(specificFeedbackIcon))
                {
                    return default_specificFeedbackIcon;
                }
                else
                {
                    return specificFeedbackIcon;
                }
            }
            set => specificFeedbackIcon = value;
        }
        /// <summary>
        /// Same fallback as SpecificFeedbackIcon, with FeedbackContactForm as the default.
        /// </summary>
        public string ContactOptionIcon
        {
            get
            {
                if (String.IsNullOrEmpty(contactOptionIcon))
                {
                    return default_contactOptionIcon;
                }
                else
                {
                    return contactOptionIcon;
                }
            }
            set => contactOptionIcon = value;
        }


        /// <summary>
        /// Picks the tab key to open first. A true bIsFAQVote takes precedence and gives
        /// last_faq_vote. Otherwise a single shown option decides: ShowContactOption true with
        /// ShowSpecificFeedbackOption false gives contact, and the reverse gives specific_feedback.
        /// When both or neither are shown, the initial give_feedback is kept.
        /// </summary>
        public string DefaultTab(bool bIsFAQVote)
        {
            string sActiveTab = "give_feedback";

            if (bIsFAQVote )
            {
                sActiveTab = "last_faq_vote";
            }
            else
            {
                if (ShowContactOption && !ShowSpecificFeedbackOption)
                    sActiveTab = "contact";
                else if (!ShowContactOption && ShowSpecificFeedbackOption)
                    sActiveTab = "specific_feedback";
            }


            return sActiveTab;
        }
        public bool ShowLogo { get => bShowLogo; set => bShowLogo = value; }
        public string IntroTitle { get => introTitle; set => introTitle = value; }
        public string IntroDescription { get => introDescription; set => introDescription = value; }
        public bool ShowSpecificFeedbackOption { get => bShowSpecificFeedbackOption; set => bShowSpecificFeedbackOption = value; }
        public string SpecificFeedbackTitle { get => specificFeedbackTitle; set => specificFeedbackTitle = value; }
        public string SpecificFeedbackDescription { get => specificFeedbackDescription; set => specificFeedbackDescription = value; }
        public bool ShowContactOption { get => bShowContactOption; set => bShowContactOption = value; }
        public string ContactOptionTitle { get => contactOptionTitle; set => contactOptionTitle = value; }
        public string ContactOptionDescription { get => contactOptionDescription; set => contactOptionDescription = value; }

        public AlfaFeedbackHomePage()
        {
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
        }

        /// <summary>
        /// Reads only the attributes of the current element. Booleans that fail to parse are
        /// ignored by the empty catch blocks, unknown attributes are skipped, and the reader is
        /// then returned to the element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {

            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "ShowLogo":
                        try
                        {
                            bShowLogo = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;

                    case "IntroTitle":
                        IntroTitle = reader.Value;
                        break;

                    case "IntroDescription":
                        IntroDescription = reader.Value;
                        break;
                    // ShowSpecificFeedbackOption and ShowContactOption are the inputs DefaultTab
                    // reads, so these two attributes decide the starting tab.
                    case "ShowSpecificFeedbackOption":
                        try
                        {
                            ShowSpecificFeedbackOption = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;

                    case "SpecificFeedbackTitle":
                        SpecificFeedbackTitle = reader.Value;
                        break;
                    case "SpecificFeedbackDescription":
                        SpecificFeedbackDescription = reader.Value;
                        break;

                    case "ShowContactOption":
                        try
                        {
                            ShowContactOption = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;

                    case "ContactOptionTitle":
                        ContactOptionTitle = reader.Value;
                        break;
                    case "ContactOptionIcon":
                        ContactOptionIcon = reader.Value;
                        break;
                    case "SpecificFeedbackIcon":
                        SpecificFeedbackIcon = reader.Value;
                        break;

                    case "ContactOptionDescription":
                        ContactOptionDescription = reader.Value;
                        break;



                }
            }


            reader.MoveToElement();

            if (reader.IsEmptyElement)
                return;
        }
    }
}
