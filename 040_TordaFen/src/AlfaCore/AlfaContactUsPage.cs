/*
 * Holds the display and mail settings for a contact form page: titles, labels and placeholders,
 * flags that show or hide each input, flags that make inputs required, and the addresses,
 * templates and folder used when a submission is sent. Every value starts from its field
 * initializer and is then overwritten by ReadXml from the attributes of one XML element, matched
 * by attribute name, with unrecognised attributes skipped. The public properties expose the values
 * afterwards, and all of them except AttachmentsFolder can also be changed in code after loading.
 */
using QuanoLix;
using System;
using System.Xml;

namespace AlfaCore
{
    public class AlfaContactUsPage : IAlfaXmlSerializable
    {
        /// <summary>
        /// Name of the XML element whose attributes configure this page; XmlElementTag returns it,
        /// so the name is defined in one place.
        /// </summary>
        public const string XMLTAG = "ContactUsPage";
        private string sTitle = "";
        private string sDescription = "";
        /// <summary>
        /// The input visibility flags (ShowUserName, ShowTypeCombo, ShowComments, ShowUserEmail,
        /// ShowUserPhone) default to true, so an element that omits them still shows those inputs.
        /// </summary>
        private bool bShowUserName = true;
        private string sTypeLabel = "";
        private string sUserNameLabel = "";
        private bool bShowTypeCombo = true;
        private string sTypeComboDefaultText = "";
        private string sCommentsLabel = "";
        private string sCommentsPlaceHolder = "";
        private bool bShowComments = true;
        private bool bShowUserEmail = true;
        /// <summary>
        /// Required-field defaults: email, comments and type start as required and phone does not;
        /// each is overridden only by its own attribute.
        /// </summary>
        private bool bUserEmailMandatory = true;
        private bool bUserPhoneMandatory = false;
        private bool bCommentsMandatory = true;
        private bool bTypeMandatory = true;
        private string sUserPhoneLabel = "";
        private string sUserEmailLabel = "";
        private string sUserEmailPlaceHolder = "";
        private bool bShowUserPhone = true;
        private string sUserPhonePlaceHolder = "";
        /// <summary>
        /// Debug, ShowLogo, ShowContactPreference and ShowUserDataCheck start false, unlike the
        /// input visibility flags, so they turn on only when the element sets them.
        /// </summary>
        private bool bDebug = false;
        private bool bShowLogo = false;
        private bool bShowContactPreference = false;
        private string sContactPreferenceText = "";
        private string sContactPreferenceEmailText = "";
        private string sContactPreferencePhoneText = "";
        private string sAdditionalText = "";
        private bool bShowUserDataCheck = false;
        private string sUserDataCheckText = "";

        /// <summary>
        /// Mail settings: sending starts enabled, and the email template starts with the same name
        /// that ReadXml falls back to when the EmailTemplate attribute is empty.
        /// </summary>
        private string generalEmail = "";
        private string toEmail = "";
        private bool sendMail = true;
        private string eventTemplate = "";
        private string emailTemplate = "FeedbackBot_ContactForm";
        private bool bShowFeedbackThanks = true;
        /// <summary>
        /// Empty until ReadXml sees an AttachmentsFolder attribute; the matching property has no
        /// setter, so reading XML is the only way this value changes.
        /// </summary>
        private string attachmentsFolder = "";

        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        public string AttachmentsFolder { get => attachmentsFolder; }
        public bool ShowFeedbackThanks { get => bShowFeedbackThanks; set => bShowFeedbackThanks = value; }
        public bool SendMail { get => sendMail; set => sendMail = value; }
        public string GeneralEmail { get => generalEmail; set => generalEmail = value; }
        public string ToEmail { get => toEmail; set => toEmail = value; }
        public string EmailTemplate
        {
            get => emailTemplate; set => emailTemplate = value;
        }

        public string EventTemplate { get => eventTemplate; set => eventTemplate = value; }
        public bool Debug { get => bDebug; set => bDebug = value; }
        public bool ShowLogo { get => bShowLogo; set => bShowLogo = value; }
        public string Title { get => sTitle; set => sTitle = value; }
        public string Description { get => sDescription; set => sDescription = value; }
        public bool ShowUserName { get => bShowUserName; set => bShowUserName = value; }
        public string TypeLabel { get => sTypeLabel; set => sTypeLabel = value; }
        public string UserNameLabel { get => sUserNameLabel; set => sUserNameLabel = value; }
        public bool ShowTypeCombo { get => bShowTypeCombo; set => bShowTypeCombo = value; }
        public string TypeComboDefaultText { get => sTypeComboDefaultText; set => sTypeComboDefaultText = value; }
        public bool ShowComments { get => bShowComments; set => bShowComments = value; }
        public string CommentsLabel { get => sCommentsLabel; set => sCommentsLabel = value; }
        public string CommentsPlaceHolder { get => sCommentsPlaceHolder; set => sCommentsPlaceHolder = value; }
        public bool ShowUserEmail { get => bShowUserEmail; set => bShowUserEmail = value; }
        public bool UserPhoneMandatory { get => bUserPhoneMandatory; set => bUserPhoneMandatory = value; }
        public bool TypeMandatory { get => bTypeMandatory; set => bTypeMandatory = value; }
        public bool CommentsMandatory { get => bCommentsMandatory; set => bCommentsMandatory = value; }
        public bool UserEmailMandatory { get => bUserEmailMandatory; set => bUserEmailMandatory = value; }
        public string UserEmailLabel { get => sUserEmailLabel; set => sUserEmailLabel = value; }
        public string UserPhoneLabel { get => sUserPhoneLabel; set => sUserPhoneLabel = value; }
        public string UserEmailPlaceHolder { get => sUserEmailPlaceHolder; set => sUserEmailPlaceHolder = value; }
        public bool ShowUserPhone { get => bShowUserPhone; set => bShowUserPhone = value; }
        public string UserPhonePlaceHolder { get => sUserPhonePlaceHolder; set => sUserPhonePlaceHolder = value; }
        public bool ShowContactPreference { get => bShowContactPreference; set => bShowContactPreference = value; }
        public string ContactPreferenceText { get => sContactPreferenceText; set => sContactPreferenceText = value; }
        public string ContactPreferenceEmailText { get => sContactPreferenceEmailText; set => sContactPreferenceEmailText = value; }
        public string ContactPreferencePhoneText { get => sContactPreferencePhoneText; set => sContactPreferencePhoneText = value; }
        public string AdditionalText { get => sAdditionalText; set => sAdditionalText = value; }
        public bool ShowUserDataCheck { get => bShowUserDataCheck; set => bShowUserDataCheck = value; }
        public string UserDataCheckText { get => sUserDataCheckText; set => sUserDataCheckText = value; }

        /// <summary>
        /// Leaves every field at its initializer value; the configured values are applied by
        /// ReadXml.
        /// </summary>
        public AlfaContactUsPage()
        {
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
        }

        /// <summary>
        /// Expects the reader on the element's start tag. It walks the attributes by index, assigns
        /// each recognised one, ignores the rest and then moves back to the element. It reads no
        /// child nodes and does not advance past the element, so moving on remains the caller's
        /// job.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {

            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                // Positioning on attribute i makes reader.Name and reader.Value refer to that
                // attribute for the switch below.
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    // Boolean attributes are parsed with XmlConvert.ToBoolean, which accepts true,
                    // false, 1 and 0 and is case-sensitive. Any other text throws, the exception
                    // is swallowed, and the field keeps its earlier value: Debug="yes" or
                    // Debug="True" leaves bDebug false, while Debug="1" sets it true.
                    case "Debug":
                        try
                        {
                            bDebug = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;
                    case "ShowLogo":
                        try
                        {
                            bShowLogo = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;

                    // String attributes are stored exactly as written, so an attribute that is
                    // present but empty replaces the default with an empty string.
                    case "Title":
                        sTitle = reader.Value;
                        break;

                    case "ToEmail":
                        toEmail = reader.Value;
                        break;
                    case "GeneralEmail":
                        generalEmail = reader.Value;
                        break;
                    // Only this string has a fallback. An empty EmailTemplate is replaced by the
                    // initializer's template name, so reading XML cannot leave it empty.
                    // EventTemplate below has no such fallback and may end up empty.
                    case "EmailTemplate":
                        EmailTemplate = reader.Value;
                        if (String.IsNullOrEmpty(EmailTemplate))
                        {
                            EmailTemplate = "FeedbackBot_ContactForm";
                        }
                        break;

                    case "EventTemplate":
                        EventTemplate = reader.Value;
                        break;

                    // SendMail and ShowFeedbackThanks are assigned through their properties, which
                    // only wrap the fields, so this has the same effect as the direct field writes
                    // used in other cases.
                    case "SendMail":
                        try
                        {
                            SendMail = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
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

                    case "Description":
                        sDescription = reader.Value;
                        break;

                    case "ShowUserName":
                        try
                        {
                            bShowUserName = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;

                    // The Mandatory flags are stored independently of the Show flags; ReadXml does
                    // not relate a field's required setting to its visibility.
                    case "UserEmailMandatory":
                        try
                        {
                            bUserEmailMandatory = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;
                    case "UserPhoneMandatory":
                        try
                        {
                            bUserPhoneMandatory = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;
                    case "TypeMandatory":
                        try
                        {
                            bTypeMandatory = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;

                    case "CommentsMandatory":
                        try
                        {
                            bCommentsMandatory = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;


                    case "UserNameLabel":
                        sUserNameLabel = reader.Value;
                        break;

                    case "TypeLabel":
                        sTypeLabel = reader.Value;
                        break;
                    case "UserPhoneLabel":
                        UserPhoneLabel = reader.Value;
                        break;

                    case "UserEmailLabel":
                        UserEmailLabel = reader.Value;
                        break;

                    case "TypeComboDefaultText":
                        sTypeComboDefaultText = reader.Value;
                        break;

                    case "ShowTypeCombo":
                        try
                        {
                            bShowTypeCombo = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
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

                    case "CommentsLabel":
                        sCommentsLabel = reader.Value;
                        break;

                    // The attribute is matched under both spellings, so configs written with
                    // "ComentsPlaceHolder" or "CommentsPlaceHolder" both set the placeholder.
                    case "ComentsPlaceHolder":
                    case "CommentsPlaceHolder":
                        sCommentsPlaceHolder = reader.Value;
                        break;

                    case "ShowUserEmail":
                        try
                        {
                            bShowUserEmail = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;
                    case "ShowUserPhone":
                        try
                        {
                            bShowUserPhone = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;
                    case "UserEmailPlaceHolder":
                        sUserEmailPlaceHolder = reader.Value;
                        break;
                    case "UserPhonePlaceHolder":
                        sUserPhonePlaceHolder = reader.Value;
                        break;

                    // The contact preference texts are stored whether or not ShowContactPreference
                    // is true, because the flag and each text come from separate attributes.
                    case "ShowContactPreference":
                        try
                        {
                            bShowContactPreference = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (System.Exception)
                        {
                        }
                        break;
                    case "ContactPreferenceText":
                        sContactPreferenceText = reader.Value;
                        break;
                    case "ContactPreferenceEmailText":
                        sContactPreferenceEmailText = reader.Value;
                        break;
                    case "ContactPreferencePhoneText":
                        sContactPreferencePhoneText = reader.Value;
                        break;

                    case "AdditionalText":
                        sAdditionalText = reader.Value;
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
                        sUserDataCheckText = reader.Value;
                        break;
                }
            }


            // Returns the reader from the last attribute to the element node, so the caller sees
            // the node it passed in. With no attributes the reader is already there and this call
            // changes nothing.
            reader.MoveToElement();

            if (reader.IsEmptyElement)
                return;
        }
    }
}
