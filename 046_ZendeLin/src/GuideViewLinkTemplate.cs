/*
 * Declares through AlfaDMember attributes the grid members of a guide view link, each with a
 * caption, a member name and a group. Link type, application link, object creation, workflow,
 * external link, help and document link settings each appear under their own group. The second
 * string is the member name that descriptor code matches on, as with "Email" or "DocumentPath" in
 * the other descriptors.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
	public class GuideViewLinkTemplate
	{
        /// <summary>
        /// Read-only in the grid and shown through a converter rather than as the raw string.
        /// </summary>
        [AlfaDMember("Link Type", "LinkTypeStr", IsEditable = false, HasConverter = true, Group = "Link Details")]
        public string linkType;
        
        [AlfaDMember("Link Destination", "AppLinkDestination", Group = "Application Link Details")]
        public string appLinkDest;
        
        /// <summary>
        /// Like the link type, this member is read-only and shown through a converter.
        /// </summary>
        [AlfaDMember("View Name", "ObjectName", Group = "Application Link Details", IsEditable = false, HasConverter = true)]
		public string viewName;
	
        /// <summary>
        /// The only member that sets IsEditable to true explicitly.
        /// </summary>
        [AlfaDMember("Base Object", "BaseRef", Group = "Application Link Details", IsEditable = true)]
		public string baseRef;
		
        /// <summary>
        /// Stored as one string but edited with the string-array editor.
        /// </summary>
        [AlfaDMember("Application Link Arguments", "Arguments", Group = "Application Link Details", DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray)]
		public string arguments;
        
        [AlfaDMember("Object Class", "ObjectClass", Group = "Create Object Details")]
        public string objectClass;

        [AlfaDMember("Object Stereotype", "ObjectStereotype", Group = "Create Object Details")]
        public string objectStereotype;

        [AlfaDMember("Workflow Template", "WfTemplateName", Group = "Start Workflow")]
		public string wfTemplateName;

        [AlfaDMember("URL", "Url", Group = "External Link Details")]
		public string url;

		[AlfaDMember("Email", "Email", Group = "External Link Details")]
		public string email;
			
		[AlfaDMember("Email Link", "EmailLink", Group = "External Link Details")]
		public string emailLink;
        
        [AlfaDMember("Help File Path", "FilePath", Group = "Help Link Details")]
		public string filePath;

        [AlfaDMember("Document Path", "DocumentPath", Group = "Document Link Details")]
		public string documentPath;

	}
}
