using QuanoLix;
using TorlafenCore;
using System.ComponentModel;

namespace ZendeLin
{
    /// <summary>
    /// Design template for a single icon placed in an icon group.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenIconDefTemplate
    {

        [TorlafenDMember("(Name)", "Name", EditInExpand = ExpandEditModes.AUTO, Description = "Enter a name for the icon.")]
        public string name;

        [TorlafenDMember("Caption", "Caption", EditInExpand = ExpandEditModes.VERTEDIT, Description = "Enter a caption for the icon.")]
        public string caption;

        /// <summary>
        /// Edited vertically with the Icon32 picture editor; the int value identifies the picture.
        /// </summary>
        [TorlafenDMember("Icon", "Picture", EditInExpand = ExpandEditModes.VERTEDIT, IsEditable = true, HasPicture = true,
            DesignEditorType = TorlafenPropGridEditorTypes.Icon32, Description = "Select the icon that you want to add to the icon group.")]
        public int icon;

        //---- inherited properties ----
        #region Inherited properties
        [TorlafenDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
        public TorlafenAccessibility accessibility;

        [TorlafenDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;
        #endregion

    } //class TorlafenIconDefTemplate
}
