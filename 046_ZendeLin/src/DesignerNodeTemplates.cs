using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using QuanoLix;
using TorlafenCore;
using TorlafenCore.Entitlements;
using TorlafenCore.Events;
using PrideRen;
using PrideRen.Descriptors;

namespace ZendeLin
{
    /// <summary>
    /// Base design template for designer nodes; its General Information members are read-only.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class DesignerNodeTemplate
    {
        [TorlafenDMember("ID", "Id", IsReadOnly = true, Group = "General Information")]
        public string guid;

        [TorlafenDMember("Creation Date", "CreatedDate", IsReadOnly = true, Group = "General Information")]
        public string createdDate;

        [TorlafenDMember("Creation Time", "CreatedTime", IsReadOnly = true, Group = "General Information")]
        public string createdTime;

        [TorlafenDMember("Last Modified Date", "LastModifiedDate", IsReadOnly = true, Group = "General Information")]
        public string lastModifiedDate;

        [TorlafenDMember("Last Modified Time", "LastModifiedTime", IsReadOnly = true, Group = "General Information")]
        public string lastModifiedTime;
    }

    /// <summary>
    /// Adds link text and hint, which every link template below inherits.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class LinkTemplate : DesignerNodeTemplate
    {
        [TorlafenDMember("Text", "Text", Group = "Link Appearance")]
        public string text;

        [TorlafenDMember("Hint", "Tooltip", Group = "Link Appearance")]
        public string tooltip;
    }

    /// <summary>
    /// Application link; the business function, report, workbench, graphic view and object profile
    /// members can only be picked from lists.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class AppLinkTemplate : LinkTemplate
    {
        [TorlafenDMember("Link Destination", "AppLinkType", Group = "Application Link Details")]
        public string appLinkType;

        [TorlafenDMember("Business Function", "BusinessFunction", Group = "Application Link Details", IsEditable = false, HasConverter = true)]
        public string bizFuncName;

        [TorlafenDMember("Report", "Report", Group = "Application Link Details", IsEditable = false, HasConverter = true)]
        public string reportName;

        [TorlafenDMember("DataWorkbench", "DataWorkbench", Group = "Application Link Details", IsEditable = false, HasConverter = true)]
        public string workbenchName;

        [TorlafenDMember("Graphic View", "GraphicView", Group = "Application Link Details", IsEditable = false, HasConverter = true)]
        public string graphicView;

        [TorlafenDMember("Object Profile", "ObjectView", Group = "Application Link Details", IsEditable = false, HasConverter = true)]
        public string objectView;

        [TorlafenDMember("Base Object", "BaseRef", Group = "Application Link Details", IsEditable = true)]
        public string baseRef;
        
        [TorlafenDMember("Application Link Arguments", "Arguments", Group = "Application Link Details", DesignEditorType = TorlafenPropGridEditorTypes.MemberTextEditor)]
        public string arguments;
    }

    /// <summary>
    /// External link using a URL, relative link or email target.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class ExternalLinkTemplate : LinkTemplate
    {
        [TorlafenDMember("External URL", "Url", Group = "External Link Details")]
        public string url;

        [TorlafenDMember("Relative Link", "Relative", Group="External Link Details")]
        public string relativeLink;

        [TorlafenDMember("Email", "Email", Group = "External Link Details")]
        public string email;

        [TorlafenDMember("Email Link", "EmailLink", Group = "External Link Details")]
        public string emailLink;        
    }

    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class InternalLinkTemplate : LinkTemplate
    {
        [TorlafenDMember("Navigator item", "NavigatorItemName", Group="Internal Link Details", IsEditable=false, HasConverter=true)]
        public string navItemName;

    }

    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class HelpLinkTemplate : LinkTemplate
    {
        [TorlafenDMember("File Path", "FilePath", Group = "Help Link Details")]
        public string filePath;

    }

    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class IDocLinkTemplate : LinkTemplate
    {
        [TorlafenDMember("Document Name", "DocumentName", Group = "Document Link Details", IsReadOnly=true)]
        public string docName;

        [TorlafenDMember("Document Path", "DocumentPath", Group = "Document Link Details", IsEditable = true)]
        public string docPath;
    }

    /// <summary>
    /// Top menu item combines application link details with external URL members and nested
    /// sub-items.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TopMenuItemTemplate : AppLinkTemplate
    {
        /// <summary>
        /// These fields repeat the member names "Url" and "Relative" used by ExternalLinkTemplate
        /// but sit on an application link branch.
        /// </summary>
        [TorlafenDMember("External URL", "Url", Group = "External Link Details")]
        public string url;

        [TorlafenDMember("Relative Path", "Relative", Group = "External Link Details")]
        public string relative;

        /// <summary>
        /// Sub-items are edited in a sub-designer, not typed directly.
        /// </summary>
        [TorlafenDMember("Sub-Items", "Items", Group = "Top Menu Item Details", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.MemberSubDesigner)]
        public string items;
    }
    
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TopMenuTemplate : DesignerNodeTemplate
    {
        [TorlafenDMember("Items", "Items", Group = "Top Menu Details", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.MemberSubDesigner)]
        public string items;
    }

    /// <summary>
    /// Shared topic members for portal topic nodes; the picture must be an existing gif, jpg, jpe,
    /// jpeg or png file.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TopicBaseTemplate : DesignerNodeTemplate
    {
        [TorlafenDMember("Name", "Name", Group = "Topic Details")]
        public string name;

        [TorlafenDMember("Topic Header", "Header", Group = "Topic Details")]
        public string topicHeader;

        [TorlafenDMember("Topic Text", "TopicText", Group = "Topic Details", DesignEditorType = TorlafenPropGridEditorTypes.MemberTextEditor)]
        public string topicPageText;

        [TorlafenDMember("Topic Picture", "PictureSource", Group = "Topic Details", DesignEditorType = TorlafenPropGridEditorTypes.MemberFileBrowser, FileFilter = "Gif Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|JPE Files (*.jpe)|*.jpe|JPEG Files (*.jpeg)|*.jpeg|PNG Files (*.png)|*.png", FileMustExist = true)]
        public string pictureSource;

        [TorlafenDMember("Topic Picture Alt", "PictureAlt", Group = "Topic Details")]
        public string pictureAlt;

        [TorlafenDMember("Switch Off Frame Border", "FrameBorderOff", Group = "Topic Details")]
        public bool frameBorderOff;

        [TorlafenDMember("Frame Style to Use", "FrameToUse", Group = "Topic Details", IsEditable = false, HasConverter = true)]
        public bool frameToUse;

    }

    /// <summary>
    /// Topic that can hold links, sub-topics and one included report or graphic view.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class TopicTemplate : TopicBaseTemplate
    {       
        [TorlafenDMember("Stacked Link Layout", "StackLinksLayout", Group = "Topic Details")]
        public bool stackLinksLayout;

        [TorlafenDMember("Links", "Links", Group = "Topic Details", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.MemberSubDesigner)]
        public string links;
        
        [TorlafenDMember("Topics", "Topics", Group = "Topic Details", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.MemberSubDesigner)]
        public string topics;

        [TorlafenDMember("Sub-Topic Column Width", "ColumnWidth", Group = "Topic Details")]
        public string columnWidth;

        [TorlafenDMember("Included Object Type", "InclObjType", Group = "Included Object Details")]
        public string inclObjType;

        [TorlafenDMember("Report", "Report", Group = "Included Object Details", IsEditable = false, HasConverter = true)]
        public string reportName;

        [TorlafenDMember("Graphic View", "GraphicView", Group = "Included Object Details", IsEditable = false, HasConverter = true)]
        public string graphicView;

        [TorlafenDMember("Included Object Arguments", "Arguments", Group = "Included Object Details", DesignEditorType = TorlafenPropGridEditorTypes.MemberTextEditor)]
        public string arguments;

        [TorlafenDMember("Included Object Height", "InclObjHeight", Group = "Included Object Details")]
        public string inclObjHeight;
    }

    /// <summary>
    /// Personal info topic; each custom string may contain the {count} placeholder for a dynamic
    /// counter.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class PersInfoTopicTemplate : TopicBaseTemplate
    {
        [TorlafenDMember("Custom String for Assignments", "CustomStringAssignments", Group = "Personal Info Details", DesignEditorType = TorlafenPropGridEditorTypes.MemberTextEditor, Description = "Custom string for assignments. If you would like dynamic counter inserted into the string, insert placeholder for it as {count}.")]
        public string customStringAssignments;

        [TorlafenDMember("Custom String for MS Teams Meetings", "CustomStringMSTeamMeeting", Group = "Personal Info Details", DesignEditorType = TorlafenPropGridEditorTypes.MemberTextEditor, Description = "Custom string for MS Teams meetings. If you would like dynamic counter inserted into the string, insert placeholder for it as {count}.")]
        public string customStringMSTeamMeeting;

        [TorlafenDMember("Custom String for Workflows", "CustomStringWorkflows", Group = "Personal Info Details", DesignEditorType = TorlafenPropGridEditorTypes.MemberTextEditor, Description = "Custom string for workflows. If you would like dynamic counter inserted into the string, insert placeholder for it as {count}.")]
        public string customStringWorkflows;

        [TorlafenDMember("Custom String for User Collaborations", "CustomStringCollaborations", Group = "Personal Info Details", DesignEditorType = TorlafenPropGridEditorTypes.MemberTextEditor, Description = "Custom string for collaborations. If you would like dynamic counter inserted into the string, insert placeholder for it as {count}.")]
        public string customStringCollaborations;
    }
}
