/*
 * Holds the settings for a feedback page with a title, rating and comments labels, flags for
 * showing stars, a comments box and a user-data check, plus the mail address, templates,
 * attachments folder and debug flag used on submission. ReadXml fills the values from the
 * attributes of one XML element. Anything not present keeps its initializer value, and
 * AttachmentsFolder changes only through that method.
 */
using QuanoLix;
using System;
using System.Xml;

namespace AlfaCore
{
    public class AlfaSpecificFeedbackPage : IAlfaXmlSerializable
    {
        /// <summary>
        /// Element name for this page, returned by XmlElementTag.
        /// </summary>
        public const string XMLTAG = "SpecificFeedbackPage";
        private string title = "";
        private string ratingLabel = "";
        private string comentsLabel = "";
        private string eventTemplate = "";
        private string comentsPlaceHolder = "";
        private string userDataCheckText = "";
        private string toEmail = "";
        private bool sendMail = true;
        /// <summary>
        /// Default template name. ReadXml restores this same string when the EmailTemplate
        /// attribute is empty, so the two literals must be kept in step.
        /// </summary>
        private string emailTemplate = "FeedbackBot_SpecificFeedback";
        private bool bShowFeedbackThanks = true;
        private string attachmentsFolder = "";
        private bool debug = false;
        /// <summary>
        /// Unlike the contact page, the stars, comments and user-data check start hidden and show
        /// only when their attributes parse as true.
        /// </summary>
        private bool bShowStars = false;
        private bool bShowComments = false;
        private bool bShowUserDataCheck = false;

        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        /// <summary>
        /// No setter: only ReadXml writes attachmentsFolder.
        /// </summary>
        public string AttachmentsFolder { get => attachmentsFolder; }
        public bool SendMail { get => sendMail; set => sendMail = value; }
        public string EventTemplate { get => eventTemplate; set => eventTemplate = value; }
        public bool ShowFeedbackThanks { get => bShowFeedbackThanks; set => bShowFeedbackThanks = value; }
        public string ToEmail { get => toEmail; set => toEmail = value; }
        public string EmailTemplate
        {
            get => emailTemplate; set => emailTemplate = value;
        }
        public bool Debug { get => debug; set => debug = value; }
        public string Title { get => title; set => title = value; }
        public string RatingLabel { get => ratingLabel; set => ratingLabel = value; }
        public bool ShowStars { get => bShowStars; set => bShowStars = value; }
        public string CommentsLabel { get => comentsLabel; set => comentsLabel = value; }
        public bool ShowComments { get => bShowComments; set => bShowComments = value; }
        public string CommentsPlaceHolder { get => comentsPlaceHolder; set => comentsPlaceHolder = value; }
        public string UserDataCheckText { get => userDataCheckText; set => userDataCheckText = value; }
        public bool ShowUserDataCheck { get => bShowUserDataCheck; set => bShowUserDataCheck = value; }

        public AlfaSpecificFeedbackPage()
        {
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
        }

        /// <summary>
        /// Follows the same attribute walk as the other page classes. Each attribute is matched by
        /// name, strings are copied as written, and booleans go through XmlConvert.ToBoolean with
        /// failures ignored. The reader ends back on the element without reading any children.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {

            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    // A value such as SendMail="no" throws inside ToBoolean and is dropped,
                    // leaving sendMail true; SendMail="0" turns it off.
                    case "SendMail":
                        try
                        {
                            SendMail = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;
                    case "ToEmail":
                        ToEmail = reader.Value;
                        break;

                    // An empty EmailTemplate attribute does not clear the template. It is reset to
                    // FeedbackBot_SpecificFeedback, which is this page's own default rather than
                    // the contact form's.
                    case "EmailTemplate":
                        EmailTemplate = reader.Value;
                        if (String.IsNullOrEmpty(EmailTemplate))
                        {
                            EmailTemplate = "FeedbackBot_SpecificFeedback";
                        }
                        break;

                    case "EventTemplate":
                        EventTemplate = reader.Value;
                        break;

                    // Title is written to the field directly; the Title property only wraps the
                    // field, so either route gives the same result.
                    case "Title":
                        title = reader.Value;
                        break;

                    case "ShowFeedbackThanks":
                        try
                        {
                            ShowFeedbackThanks = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;
                    case "AttachmentsFolder":
                        attachmentsFolder = reader.Value;
                        break;

                    case "RatingLabel":
                        ratingLabel = reader.Value;
                        break;

                    case "ShowStars":
                        try
                        {
                            bShowStars = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;
                    case "Debug":
                        try
                        {
                            debug = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;

                    case "CommentsLabel":
                        comentsLabel = reader.Value;
                        break;

                    case "ShowComments":
                        try
                        {
                            bShowComments = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;

                    // This page reads the attribute as "CommentsPlaceHolder"; the contact page also
                    // reads the old spelling "ComentsPlaceHolder".
                    case "CommentsPlaceHolder":
                        comentsPlaceHolder = reader.Value;
                        break;
                    case "ShowUserDataCheck":
                        try
                        {
                            bShowUserDataCheck = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;
                    case "UserDataCheckText":
                        userDataCheckText = reader.Value;
                        break;
                }
            }


            // Puts the reader back on the element node after the last attribute, so the caller
            // continues from where it started.
            reader.MoveToElement();

            if (reader.IsEmptyElement)
                return;
        }
    }
}
