using System;
using TorlafenCore;
using PrideRen;
using QuanoLix;

namespace ZendeLin
{
    /// <summary>
    /// Design template listing the property grid fields of every link type; the groups gather the
    /// fields that belong to each kind of link.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
	public class GuideViewLinkTemplate
	{
        /// <summary>
        /// Link Type is read-only and shown through its converter, since the kind of link is fixed
        /// once created.
        /// </summary>
        [TorlafenDMember("Link Type", "LinkTypeStr", IsEditable = false, HasConverter = true, Group = "Link Details")]
        public string linkType;
        
        [TorlafenDMember("Link Destination", "AppLinkDestination", Group = "Application Link Details")]
        public string appLinkDest;
        
        /// <summary>
        /// View Name is read-only and converted, while Base Object stays editable.
        /// </summary>
        [TorlafenDMember("View Name", "ObjectName", Group = "Application Link Details", IsEditable = false, HasConverter = true)]
		public string viewName;
	
        [TorlafenDMember("Base Object", "BaseRef", Group = "Application Link Details", IsEditable = true)]
		public string baseRef;
		
        /// <summary>
        /// Arguments are edited in a string collection editor rather than as one text line.
        /// </summary>
        [TorlafenDMember("Application Link Arguments", "Arguments", Group = "Application Link Details", DesignEditorType = TorlafenPropGridEditorTypes.StringCollectionEditor)]
		public string arguments;
        
        [TorlafenDMember("Object Class", "ObjectClass", Group = "Create Object Details")]
        public string objectClass;

        [TorlafenDMember("Object Stereotype", "ObjectStereotype", Group = "Create Object Details")]
        public string objectStereotype;

        [TorlafenDMember("Workflow Template", "WfTemplateName", Group = "Start Workflow")]
		public string wfTemplateName;

        [TorlafenDMember("URL", "Url", Group = "External Link Details")]
		public string url;

		[TorlafenDMember("Email", "Email", Group = "External Link Details")]
		public string email;
			
		[TorlafenDMember("Email Link", "EmailLink", Group = "External Link Details")]
		public string emailLink;
        
        [TorlafenDMember("Help File Path", "FilePath", Group = "Help Link Details")]
		public string filePath;

        [TorlafenDMember("Document Path", "DocumentPath", Group = "Document Link Details")]
		public string documentPath;

	}
}
