/*
 * Attribute holding the design-time metadata a property grid uses for a member: its label, getter
 * name, read-only and editable flags, editors, converters, file dialog filter, grouping, casing
 * and password display. Only the display name and the getter are fixed by the constructor. Every
 * other value has a default here and can be changed through named arguments, since the setters are
 * public.
 */
using System;

namespace QuanoLix
{
    /// <summary>
    /// Summary description for TorlafenDMemberAttribute.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.All)]
    public class AlfaDMemberAttribute : System.Attribute
    {
        private string displayName = "";
        /// <summary>
        /// Read-only and assigned only in the constructor, so the getter name cannot be changed
        /// with a named argument.
        /// </summary>
        private readonly string getter = "";
        private bool isReadOnly = false;
        /// <summary>
        /// Members are editable by default; IsReadOnly is a separate flag with its own default of
        /// false.
        /// </summary>
        private bool isEditable = true;
        private string codeClassType = "";
        private string description = "";
        private bool bHasConverter = false;
        private System.Type converterType;
        private System.Type editorType;
        private string editorWin = "";
        private string editorWeb = "";
        private string designTemplate = "";
        /// <summary>
        /// This field and dConvType have no initializer, so they keep the enum's default value
        /// (zero) until they are set.
        /// </summary>
        private AlfaPropGridEditorTypes dEditorType;
        private AlfaPropGridConverterTypes dConvType;

        private bool bHasPicture = false;

        /// <summary>
        /// Uses the "description (pattern)|pattern" filter format.
        /// GridUploadFile.AdjustFileFilterToWeb turns it into ".*": splitting on the parentheses
        /// gives "All files ", "*.*" and "|*.*". Only "*.*" starts with '*', and removing that '*'
        /// leaves ".*".
        /// </summary>
        private string fileFilter = "All files (*.*)|*.*";
        private bool fileMustExist = true;

        //Common, Style, Behavior, ...
        private string group = "Common";

        //Modal or Expand
        private string editStyle = "Modal";

        // Only in web
        private bool bShowInWebOnly = false;

        //defines if member should be shown in expand edit or not (true by default)
        private bool bShowInExpand = true;
        // Do rescan of object if this property changed with Property Editor
        private bool bRescanAfterChange = false;

        // character casing for edit-fields
        private AlfaCharacterCasing charCasing;

        // Password field in edit-field
        private bool bPassword = false;

        /// <summary>
        /// Access rights for user groups
        /// </summary>
        public Accessibilities Accessibilities { get; set; }

        /// <summary>
        /// Defines where member should be shown in expand edit dialog
        /// </summary>
        public ExpandEditModes EditInExpand { get; set; } = ExpandEditModes.All;

        /// <summary>
        /// Exposed as MasterProperty; it is empty unless a value is set.
        /// </summary>
        private string masterProp = "";

        /// <summary>
        /// aGetter names the member that the value is read through. The constructor stores it
        /// unchanged, and it is exposed as Getter.
        /// </summary>
        public AlfaDMemberAttribute(string aDisplayName, string aGetter)
        {

            displayName = aDisplayName;
            getter = aGetter;
        }

        /// <summary>
        /// Defaults to "Common" when no group is set.
        /// </summary>
        public virtual string Group
        {
            get { return group; }
            set { group = value; }
        }

        public bool RescanAfterChange
        {
            get { return bRescanAfterChange; }
            set { bRescanAfterChange = value; }
        }

        public bool ShowInExpand
        {
            get { return bShowInExpand; }
            set { bShowInExpand = value; }
        }

        public bool ShowInWebOnly
        {
            get { return bShowInWebOnly; }
            set { bShowInWebOnly = value; }
        }

        public virtual string DisplayName
        {
            get { return displayName; }
        }

        public virtual string Getter
        {
            get { return getter; }
        }

        public string EditorWin
        {
            get { return editorWin; }
            set { editorWin = value; }
        }

        public string EditorWeb
        {
            get { return editorWeb; }
            set { editorWeb = value; }
        }

        /// <summary>
        /// Defaults to "Modal"; the field comment names Expand as the other style.
        /// </summary>
        public virtual string EditStyle
        {
            get { return editStyle; }
            set { editStyle = value; }
        }

        public virtual System.Type EditorType
        {
            get { return editorType; }
            set { editorType = value; }
        }

        public AlfaPropGridEditorTypes DesignEditorType
        {
            get { return dEditorType; }
            set { dEditorType = value; }
        }

        public AlfaPropGridConverterTypes DesignConverterType
        {
            get { return dConvType; }
            set { dConvType = value; }
        }

        /// <summary>
        /// This flag is separate from ConverterType: setting ConverterType does not set
        /// HasConverter.
        /// </summary>
        public virtual bool HasConverter
        {
            get { return bHasConverter; }
            set { bHasConverter = value; }
        }

        public virtual bool HasPicture
        {
            get { return bHasPicture; }
            set { bHasPicture = value; }
        }

        public virtual string Description
        {
            get { return description; }
            set { description = value; }
        }

        public virtual bool IsReadOnly
        {
            get { return isReadOnly; }
            set { isReadOnly = value; }
        }

        public virtual bool IsEditable
        {
            get { return isEditable; }
            set { isEditable = value; }
        }

        public virtual string CodeClassType
        {
            get { return codeClassType; }
            set { codeClassType = value; }
        }

        /// <summary>
        /// Read back by the grid's file editor; the web side converts it with
        /// GridUploadFile.AdjustFileFilterToWeb.
        /// </summary>
        public virtual string FileFilter
        {
            get { return fileFilter; }
            set { fileFilter = value; }
        }

        public virtual bool FileMustExist
        {
            get { return fileMustExist; }
            set { fileMustExist = value; }
        }

        public virtual string DesignTemplate
        {
            get { return designTemplate; }
            set { designTemplate = value; }
        }

        public virtual System.Type ConverterType
        {
            get { return converterType; }
            set { converterType = value; }
        }

        /// <summary>
        /// Defaults to the zero value of AlfaCharacterCasing.
        /// </summary>
        public AlfaCharacterCasing CharCasing
        {
            get { return charCasing; }
            set { charCasing = value; }
        }

        public bool IsPassword
        {
            get { return bPassword; }
            set { bPassword = value; }
        }

        public string MasterProperty
        {
            get { return masterProp; }
            set { masterProp = value; }
        }
    }
}
