/*
 * Declares the attribute-driven design templates for navigator designer nodes. Every class
 * inherits from `DesignerNodeTemplate`, so each one carries the read-only ID and
 * creation/modification fields. `LinkTemplate` adds link text and hint, and its subclasses add the
 * details for application, external, internal, help and IDOC links. `TopMenuItemTemplate` builds
 * on the application link and also carries URL fields. The topic templates share
 * `TopicBaseTemplate`'s header, text and picture members. The classes contain only fields; their
 * attributes give each field a display name, a member name, a group and editing options.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Root template: every other class in this file derives from it, directly or through
    /// `LinkTemplate` or `TopicBaseTemplate`, and so inherits these General Information fields.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class DesignerNodeTemplate
    {
        [AlfaDMember("ID", "Id", IsReadOnly = true, Group = "General Information")]
        public string guid;

        /// <summary>
        /// Dates and times are kept as separate read-only strings, not as date-time values, and the
        /// grid cannot edit them.
        /// </summary>
        [AlfaDMember("Creation Date", "CreatedDate", IsReadOnly = true, Group = "General Information")]
        public string createdDate;

        [AlfaDMember("Creation Time", "CreatedTime", IsReadOnly = true, Group = "General Information")]
        public string createdTime;

        [AlfaDMember("Last Modified Date", "LastModifiedDate", IsReadOnly = true, Group = "General Information")]
        public string lastModifiedDate;

        [AlfaDMember("Last Modified Time", "LastModifiedTime", IsReadOnly = true, Group = "General Information")]
        public string lastModifiedTime;
    }

    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class LinkTemplate : DesignerNodeTemplate
    {
        [AlfaDMember("Text", "Text", Group = "Link Appearance")]
        public string text;

        [AlfaDMember("Hint", "Tooltip", Group = "Link Appearance")]
        public string tooltip;
    }

    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AppLinkTemplate : LinkTemplate
    {
        [AlfaDMember("Link Destination", "AppLinkType", Group = "Application Link Details")]
        public string appLinkType;

        [AlfaDMember("Business Function", "BusinessFunction", Group = "Application Link Details", IsEditable = false, HasConverter = true)]
        public string bizFuncName;

        [AlfaDMember("Report", "Report", Group = "Application Link Details", IsEditable = false, HasConverter = true)]
        public string reportName;

        [AlfaDMember("DataWorkbench", "DataWorkbench", Group = "Application Link Details", IsEditable = false, HasConverter = true)]
        public string workbenchName;

        [AlfaDMember("Graphic View", "GraphicView", Group = "Application Link Details", IsEditable = false, HasConverter = true)]
        public string graphicView;

        [AlfaDMember("Object Profile", "ObjectView", Group = "Application Link Details", IsEditable = false, HasConverter = true)]
        public string objectView;

        /// <summary>
        /// Unlike the destination members above, the base object is typed directly and has no
        /// converter.
        /// </summary>
        [AlfaDMember("Base Object", "BaseRef", Group = "Application Link Details", IsEditable = true)]
        public string baseRef;
        
        /// <summary>
        /// Uses the multi-line text editor, so arguments may span several lines.
        /// </summary>
        [AlfaDMember("Application Link Arguments", "Arguments", Group = "Application Link Details", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string arguments;
    }

    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class ExternalLinkTemplate : LinkTemplate
    {
        [AlfaDMember("External URL", "Url", Group = "External Link Details")]
        public string url;

        [AlfaDMember("Relative Link", "Relative", Group="External Link Details")]
        public string relativeLink;

        [AlfaDMember("Email", "Email", Group = "External Link Details")]
        public string email;

        [AlfaDMember("Email Link", "EmailLink", Group = "External Link Details")]
        public string emailLink;        
    }

    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class InternalLinkTemplate : LinkTemplate
    {
        [AlfaDMember("Navigator item", "NavigatorItemName", Group="Internal Link Details", IsEditable=false, HasConverter=true)]
        public string navItemName;

    }

    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class HelpLinkTemplate : LinkTemplate
    {
        [AlfaDMember("File Path", "FilePath", Group = "Help Link Details")]
        public string filePath;

    }

    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class IDocLinkTemplate : LinkTemplate
    {
        [AlfaDMember("Document Name", "DocumentName", Group = "Document Link Details", IsReadOnly=true)]
        public string docName;

        [AlfaDMember("Document Path", "DocumentPath", Group = "Document Link Details", IsEditable = true)]
        public string docPath;
    }

    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class TopMenuItemTemplate : AppLinkTemplate
    {
        [AlfaDMember("External URL", "Url", Group = "External Link Details")]
        public string url;

        [AlfaDMember("Relative Path", "Relative", Group = "External Link Details")]
        public string relative;

        /// <summary>
        /// Not editable as text; the custom editor type handles the sub-item list.
        /// </summary>
        [AlfaDMember("Sub-Items", "Items", Group = "Top Menu Item Details", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.Custom)]
        public string items;
    }
    
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class TopMenuTemplate : DesignerNodeTemplate
    {
        [AlfaDMember("Items", "Items", Group = "Top Menu Details", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.Custom)]
        public string items;
    }

    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class TopicBaseTemplate : DesignerNodeTemplate
    {
        [AlfaDMember("Name", "Name", Group = "Topic Details")]
        public string name;

        [AlfaDMember("Topic Header", "Header", Group = "Topic Details")]
        public string topicHeader;

        [AlfaDMember("Topic Text", "TopicText", Group = "Topic Details", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string topicPageText;

        /// <summary>
        /// The open-file dialog is limited to gif, jpg, jpe, jpeg and png files, and the chosen
        /// file must exist.
        /// </summary>
        [AlfaDMember("Topic Picture", "PictureSource", Group = "Topic Details", DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog, FileFilter = "Gif Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|JPE Files (*.jpe)|*.jpe|JPEG Files (*.jpeg)|*.jpeg|PNG Files (*.png)|*.png", FileMustExist = true)]
        public string pictureSource;

        [AlfaDMember("Topic Picture Alt", "PictureAlt", Group = "Topic Details")]
        public string pictureAlt;

        [AlfaDMember("Switch Off Frame Border", "FrameBorderOff", Group = "Topic Details")]
        public bool frameBorderOff;

        /// <summary>
        /// Declared as a bool but marked not editable with a converter, so its value comes from the
        /// converter's list.
        /// </summary>
        [AlfaDMember("Frame Style to Use", "FrameToUse", Group = "Topic Details", IsEditable = false, HasConverter = true)]
        public bool frameToUse;

    }

    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class TopicTemplate : TopicBaseTemplate
    {       
        [AlfaDMember("Stacked Link Layout", "StackLinksLayout", Group = "Topic Details")]
        public bool stackLinksLayout;

        [AlfaDMember("Links", "Links", Group = "Topic Details", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.Custom)]
        public string links;
        
        [AlfaDMember("Topics", "Topics", Group = "Topic Details", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.Custom)]
        public string topics;

        [AlfaDMember("Sub-Topic Column Width", "ColumnWidth", Group = "Topic Details")]
        public string columnWidth;

        /// <summary>
        /// The Report, GraphicView and Arguments member names in this group are the same as those
        /// in `AppLinkTemplate`, although they belong to a different group here.
        /// </summary>
        [AlfaDMember("Included Object Type", "InclObjType", Group = "Included Object Details")]
        public string inclObjType;

        [AlfaDMember("Report", "Report", Group = "Included Object Details", IsEditable = false, HasConverter = true)]
        public string reportName;

        [AlfaDMember("Graphic View", "GraphicView", Group = "Included Object Details", IsEditable = false, HasConverter = true)]
        public string graphicView;

        [AlfaDMember("Included Object Arguments", "Arguments", Group = "Included Object Details", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string arguments;

        [AlfaDMember("Included Object Height", "InclObjHeight", Group = "Included Object Details")]
        public string inclObjHeight;
    }

    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class PersInfoTopicTemplate : TopicBaseTemplate
    {
        [AlfaDMember("Custom String for Assignments", "CustomStringAssignments", Group = "Personal Info Details", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Custom string for assignments. If you would like dynamic counter inserted into the string, insert placeholder for it as {count}.")]
        public string customStringAssignments;

        [AlfaDMember("Custom String for MS Teams Meetings", "CustomStringMSTeamMeeting", Group = "Personal Info Details", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Custom string for MS Teams meetings. If you would like dynamic counter inserted into the string, insert placeholder for it as {count}.")]
        public string customStringMSTeamMeeting;

        [AlfaDMember("Custom String for Workflows", "CustomStringWorkflows", Group = "Personal Info Details", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Custom string for workflows. If you would like dynamic counter inserted into the string, insert placeholder for it as {count}.")]
        public string customStringWorkflows;

        [AlfaDMember("Custom String for User Collaborations", "CustomStringCollaborations", Group = "Personal Info Details", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Custom string for collaborations. If you would like dynamic counter inserted into the string, insert placeholder for it as {count}.")]
        public string customStringCollaborations;
    }
}
