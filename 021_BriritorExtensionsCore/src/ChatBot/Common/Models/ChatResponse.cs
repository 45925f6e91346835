using QuanoLix;
using PrideRen.ChatBot;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    /// <summary>
    /// Assistant reply; each Setup method fills the command and the fields that command needs.
    /// </summary>
    public class ChatResponse 
        : ChatItem
    {
        public bool CloseConversation { get; set; }


        public ChatResponse(Owner anOwner)
            : base(anOwner)
        {
            // Each response gets a fresh id, unlike a plain ChatItem whose id comes from ReadXml
            // or the caller.
            Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Sets message to navigate to the specified report
        /// </summary>
        /// <param name="reportRef">Graphic view reference</param>
        /// <param name="baseRef">Base node reference as starting point</param>
        public void SetupNavigateReport(AlfaReference reportRef, AlfaReference baseRef = null)
        {
            command = Commands.NavigateReport;
            reference = reportRef;
            // An empty or null base keeps any base reference already set.
            if (!AlfaReference.IsNullOrEmpty(baseRef))
            {
                baseReference = baseRef;
            }
        }
        /// <summary>
        /// Sets message to navigate to the specified instance
        /// </summary>
        /// <param name="objRef">Instance reference</param>
        public void SetupNavigateArtifact(AlfaReference objRef)
        {
            command = Commands.NavigateArtefact;
            reference = objRef;
        }
        /// <summary>
        /// Sets message to navigate to the specified graphic view
        /// </summary>
        /// <param name="objRef">Graphic view reference</param>
        /// <param name="viewName">Graphic view designer name</param>
        public void SetupNavigateGraphicView(AlfaReference objRef, string viewName)
        {
            command = Commands.NavigateGraphicView;
            this.viewName = viewName;
            this.reference = objRef;
        }
        /// <summary>
        /// Sets message to navigate to the specified business function
        /// </summary>
        public void SetupNavigateBusinessFunction(string bfName)
        {
            command = Commands.NavigateBusinessFunction;
            viewName = bfName;
        }
        /// <summary>
        /// Sets message to show a method to create an object of the desired class with (or without)
        /// given stereotype
        /// </summary>
        public void SetupCreateArtifact(string className, string stereotypeName = "")
        {
            command = Commands.Create;
            this.className = className;
            // Empty stereotype means the class itself, with no stereotype filter.
            this.stereotypeName = stereotypeName;
        }
        /// <summary>
        /// Sets message to show a method to edit a specified instance
        /// </summary>
        public void SetupEditArtifact(AlfaReference objRef)
        {
            command = Commands.Edit;
            this.reference = objRef;
        }
        /// <summary>
        /// Sets message to start a workflow assigned to the specified class, stereotype and template name. If forNewObj is
        /// true, then it is to start the workflow for a new object of the specified class
        /// </summary>
        /// <param name="wfTempName">Workflow template name</param>
        /// <param name="baseClassName">Base class name of the desired workflow</param>
        /// <param name="baseStereotypeName">Base stereotype name of the desired workflow</param>
        /// <param name="forNewObj">Indicates whether if it is to start it only for new objects</param>
        public void SetupStartWorkflow(string wfTempName, string baseClassName, string baseStereotypeName, bool forNewObj)
        {
            command = Commands.StartWorkflow;
            this.ViewName = wfTempName;
            this.ClassName = baseClassName;
            this.StereotypeName = baseStereotypeName;
            // The workflow flag travels in Tag as "NEW" or "EXISTING"; consumers must compare
            // these exact strings.
            this.Tag = forNewObj ? "NEW" : "EXISTING";
        }
        /// <summary>
        /// Sets options list to message instance
        /// </summary>
        /// <param name="options"></param>
        /// <param name="messageText"></param>
        public void SetupSelectionOptions(List<SelectionOption> options, string messageText)
        {
            foreach (SelectionOption selOpt in options)
            {
                // Options accumulate; calling twice appends rather than replaces.
                this.Options.Add(new Option(selOpt.Caption, selOpt.Type));
            }
            this.MessageText = messageText;
        }
    }
}
