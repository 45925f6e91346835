/*
 * Holds the settings for registering an event: the template (as an object or only by name), the
 * referenced objects, trigger type, timing values, table usage, internal arguments and content,
 * plus caller, user and callback details. The template constructor fills both Template and
 * TemplateName, while the name constructor fills only the name.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.Rest.v2;

namespace AlfaCore.Events
{
    /// <include file="Includes/Includes.match" path="MW/Function[@name='EventRegisterInfo']" />
    public class EventRegisterInfo
    {
        internal string TemplateName = "";

        internal AEMF_EventTemplate Template;

        /// <summary>
        /// Reference fields start as AlfaReference.Empty instead of null, so an unset reference is
        /// still a usable value.
        /// </summary>
        public AlfaReference BaseObject = AlfaReference.Empty;

        public AlfaReference CntxObject = AlfaReference.Empty;

        public AlfaReference EventOwner = AlfaReference.Empty;

        public EventTriggerTypes TriggerType;

        public string SessionToken { get; set; }

        public DateTime StartTime;

        public int StartDelay;

        public int ExpectedExecutionTime;

        public bool CreateInDbDirect;

        public DatabaseTablesUsage TablesUsage { get; } = new();

        public Dictionary<string, string> InternalArgs = new();

        public string Content = "";

        internal string CallUser;

        internal string CallProfile;

        internal string CallMandate;

        public string EventUserName = "";

        public string EventUserProfile = "";

        public bool ExecuteImmediately { get; internal set; }

        internal AlfaRestConnectionInfo CallBackConnection;

        internal string OriginatingUserRef;

        /// <include file="Includes/Includes.match" path="MW/Method[@name='EventRegisterInfo']/*" />
        public EventRegisterInfo(AEMF_EventTemplate template)
        {
            Template = template;
            // TemplateName is copied from the template so that both constructors leave a usable
            // name.
            TemplateName = template.Name;
        }

        public EventRegisterInfo(string templateName)
        {
            // Template stays null here, because only the name is known.
            TemplateName = templateName;
        }
    }
}
