using QuanoLix;
using System;
using System.Xml;

////////////////////
// Definition of a workflow notification
////////////////////

namespace AlfaCore
{
    /// <summary>
    /// Marked Serializable; the XML form is produced separately by WriteXml and ReadXml.
    /// </summary>
    [Serializable()]
    public class AlfaWorkflowNotification : IAlfaXmlSerializable
    {
        #region XML Serializing

        /// <summary>
        /// This element name is used both by WriteXml and by the copy in SetFromWorkflow, so both
        /// must use the same tag.
        /// </summary>
        public const string XMLTAG = "AlfaWorkflowNotification";

        public String XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        /// <summary>
        /// Every template starts as "", which stands for "no template chosen". SetFromWorkflow and
        /// IsTextTemplateUsed both rely on that empty value.
        /// </summary>
        protected string eMailTempl_EnterStep = "";
        protected string eMailTempl_Pause = "";
        protected string eMailTempl_Withdraw = "";
        protected string eMailTempl_Resume = "";
        protected string eMailTempl_Refuse = "";
        protected string eMailTempl_Delegate = "";
        protected string eMailTempl_Escalate = "";
        protected string eMailTempl_Finish = "";
        protected string eMailTempl_ChangeOwner = "";
        protected string eMailTempl_Reminder = "";
        protected string eMailTempl_ReminderAlert = "";
        protected string eMailTempl_EnterStepFromRefuse = "";

        public AlfaWorkflowNotification()
        {

        }
        /// <summary>
        /// Returns true if txtTempl is assigned to any of the twelve events. The comparison is
        /// ordinal and case-sensitive. Passing "" matches every event that has no template, since
        /// unset fields hold "". A null argument returns false, but a null field throws, because
        /// Equals is called on the field.
        /// </summary>
        public bool IsTextTemplateUsed(string txtTempl)
        {
            if (eMailTempl_ChangeOwner.Equals(txtTempl) || eMailTempl_Delegate.Equals(txtTempl) || eMailTempl_EnterStep.Equals(txtTempl) ||
                eMailTempl_EnterStepFromRefuse.Equals(txtTempl) || eMailTempl_Escalate.Equals(txtTempl) || eMailTempl_Finish.Equals(txtTempl) || 
                eMailTempl_Pause.Equals(txtTempl) || eMailTempl_Refuse.Equals(txtTempl) || eMailTempl_Reminder.Equals(txtTempl) || 
                eMailTempl_ReminderAlert.Equals(txtTempl) || eMailTempl_Resume.Equals(txtTempl) || eMailTempl_Withdraw.Equals(txtTempl) )
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Gets or sets the e Mail template by enter step.
        /// </summary>
        /// <value>The e Mail template by enter step.</value>
        public string EMailTemplateByEnterStep
        {
            get { return eMailTempl_EnterStep; }
            set { eMailTempl_EnterStep = value; }
        }
        /// <summary>
        /// Gets or sets the e Mail template by resume.
        /// </summary>
        /// <value>The e Mail template by resume.</value>
        public string EMailTemplateByResume
        {
            get { return eMailTempl_Resume; }
            set { eMailTempl_Resume = value; }
        }
        /// <summary>
        /// Gets or sets the e Mail template by pause.
        /// </summary>
        /// <value>The e Mail template by pause.</value>
        public string EMailTemplateByPause
        {
            get { return eMailTempl_Pause; }
            set { eMailTempl_Pause = value; }
        }
        /// <summary>
        /// Gets or sets the e Mail template by withdraw.
        /// </summary>
        /// <value>The e Mail template by withdraw.</value>
        public string EMailTemplateByWithdraw
        {
            get { return eMailTempl_Withdraw; }
            set { eMailTempl_Withdraw = value; }
        }
        /// <summary>
        /// Gets or sets the e Mail template by refuse.
        /// </summary>
        /// <value>The e Mail template by refuse.</value>
        public string EMailTemplateByRefuse
        {
            get { return eMailTempl_Refuse; }
            set { eMailTempl_Refuse = value; }
        }
        /// <summary>
        /// Gets or sets the e Mail template by delegate.
        /// </summary>
        /// <value>The e Mail template by delegate.</value>
        public string EMailTemplateByDelegate
        {
            get { return eMailTempl_Delegate; }
            set { eMailTempl_Delegate = value; }
        }
        /// <summary>
        /// Gets or sets the e Mail template by escalate.
        /// </summary>
        /// <value>The e Mail template by escalate.</value>
        public string EMailTemplateByEscalate
        {
            get { return eMailTempl_Escalate; }
            set { eMailTempl_Escalate = value; }
        }
        /// <summary>
        /// Gets or sets the e Mail template by finish.
        /// </summary>
        /// <value>The e Mail template by finish.</value>
        public string EMailTemplateByFinish
        {
            get { return eMailTempl_Finish; }
            set { eMailTempl_Finish = value; }
        }
        /// <summary>
        /// Gets or sets the e Mail template by change owner.
        /// </summary>
        /// <value>The e Mail template by change owner.</value>
        public string EMailTemplateByChangeOwner
        {
            get { return eMailTempl_ChangeOwner; }
            set { eMailTempl_ChangeOwner = value; }
        }
        /// <summary>
        /// Gets or sets the e Mail template by reminder.
        /// </summary>
        /// <value>The e Mail template by reminder.</value>
        public string EMailTemplateByReminder
        {
            get { return eMailTempl_Reminder; }
            set { eMailTempl_Reminder = value; }
        }
        public string EMailTemplateByReminderAlert
        {
            get { return eMailTempl_ReminderAlert; }
            set { eMailTempl_ReminderAlert = value; }
        }
        public string EMailTemplateByEnterStepFromRefuse 
        {
            get { return eMailTempl_EnterStepFromRefuse; }
            set { eMailTempl_EnterStepFromRefuse = value; }
        }

        /// <summary>
        /// Writes every template as an attribute of one element, empty values included. ReadXml
        /// then finds all twelve attributes when it loads what this method wrote.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);

            writer.WriteAttributeString("EMailTemplateByEnterStep", this.eMailTempl_EnterStep);
            writer.WriteAttributeString("EMailTemplateByPause", this.eMailTempl_Pause);
            writer.WriteAttributeString("EMailTemplateByWithdraw", this.eMailTempl_Withdraw);
            writer.WriteAttributeString("EMailTemplateByResume", this.eMailTempl_Resume);
            writer.WriteAttributeString("EMailTemplateByChangeOwner", this.eMailTempl_ChangeOwner);
            writer.WriteAttributeString("EMailTemplateByRefuse", this.eMailTempl_Refuse);
            writer.WriteAttributeString("EMailTemplateByDelegate", this.eMailTempl_Delegate);
            writer.WriteAttributeString("EMailTemplateByEscalate", this.eMailTempl_Escalate);
            writer.WriteAttributeString("EMailTemplateByReminder", this.eMailTempl_Reminder);
            writer.WriteAttributeString("EMailTemplateByReminderAlert", this.eMailTempl_ReminderAlert);
            writer.WriteAttributeString("EMailTemplateByFinish", this.eMailTempl_Finish);
            writer.WriteAttributeString("EMailTemplateByEnterStepFromRefuse", this.eMailTempl_EnterStepFromRefuse);
            
            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the element itself. Attribute names are matched case-insensitively
        /// through ToUpperInvariant, and unknown attributes are ignored. A template whose attribute
        /// is absent keeps its current value rather than being reset to "", so reading into a used
        /// instance can mix old and new settings.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                // Each case label must be the upper-case form of the matching attribute name in
                // WriteXml. Otherwise the value is silently dropped on load.
                switch (reader.Name.ToUpperInvariant())
                {
                    case "EMAILTEMPLATEBYENTERSTEP":
                        this.eMailTempl_EnterStep = reader.Value;
                        break;
                    case "EMAILTEMPLATEBYPAUSE":
                        this.eMailTempl_Pause = reader.Value;
                        break;
                    case "EMAILTEMPLATEBYWITHDRAW":
                        this.eMailTempl_Withdraw = reader.Value;
                        break;
                    case "EMAILTEMPLATEBYRESUME":
                        this.eMailTempl_Resume = reader.Value;
                        break;
                    case "EMAILTEMPLATEBYCHANGEOWNER":
                        this.eMailTempl_ChangeOwner = reader.Value;
                        break;
                    case "EMAILTEMPLATEBYREFUSE":
                        this.eMailTempl_Refuse = reader.Value;
                        break;
                    case "EMAILTEMPLATEBYDELEGATE":
                        this.eMailTempl_Delegate = reader.Value;
                        break;
                    case "EMAILTEMPLATEBYESCALATE":
                        this.eMailTempl_Escalate = reader.Value;
                        break;
                    case "EMAILTEMPLATEBYREMINDER":
                        this.eMailTempl_Reminder = reader.Value;
                        break;
                    case "EMAILTEMPLATEBYREMINDERALERT":
                        this.eMailTempl_ReminderAlert = reader.Value;
                        break;
                    case "EMAILTEMPLATEBYFINISH":
                        this.eMailTempl_Finish = reader.Value;
                        break;
                    case "EMAILTEMPLATEBYENTERSTEPFROMREFUSE":
                        this.eMailTempl_EnterStepFromRefuse = reader.Value;
                        break;
                }
            }

            // Moves the reader back from the last attribute to the owning element, so the caller
            // can continue reading from a known position.
            reader.MoveToElement();
        }
        #endregion

        /// <summary>
        /// Replaces this notification's settings with those of srcNotification, except the step
        /// templates and the reminder templates. Enter-step and enter-step-from-refuse always keep
        /// this workflow's values. The two reminder templates keep this workflow's values only when
        /// they are non-empty; an empty one takes the source's value.
        /// </summary>
        public void SetFromWorkflow(AlfaWorkflowNotification srcNotification)
        {
            // Saved before the copy because XmlSerializableUtils.Copy overwrites every field that
            // the XML round trip carries, including these four.
            string enterStep = this.eMailTempl_EnterStep;
            string enterStepFromRefuse = this.eMailTempl_EnterStepFromRefuse;
            string reminder = this.eMailTempl_Reminder;
            string reminderAlert = this.eMailTempl_ReminderAlert;

            XmlSerializableUtils.Copy(srcNotification, XMLTAG, this);

            // The enter-step templates are restored unconditionally, so even an empty local value
            // wins over the source's.
            this.eMailTempl_EnterStep = enterStep;
            this.eMailTempl_EnterStepFromRefuse = enterStepFromRefuse;
            // An empty local reminder counts as "not set", so the template copied from the source
            // stays. For example, a local "" and a source "R1" give "R1", while a local "R2" and a
            // source "R1" give "R2".
            if (reminder != "")
            {
                this.eMailTempl_Reminder = reminder;
            }
            if (reminderAlert != "")
            {
                this.eMailTempl_ReminderAlert = reminderAlert;
            }
        }
    }
}
