/*
 * Declares a design-time template for a single icon definition with no logic. Its public fields (a
 * name, a caption, an int icon shown as a picture, and the inherited accessibility and visibility
 * settings) each carry AlfaDMember metadata.
 */
using QuanoLix;
using AlfaCore;
using System.ComponentModel;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaIconDefTemplate
    {

        [AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a name for the icon.")]
        public string name;

        [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.All, Description = "Enter a caption for the icon.")]
        public string caption;

        /// <summary>
        /// Unlike the button template's icon, this one allows editing in all expand modes. It keeps
        /// the same "Picture" key, HasPicture flag and SelectLargeIconDlg editor.
        /// </summary>
        [AlfaDMember("Icon", "Picture", EditInExpand = ExpandEditModes.All, IsEditable = true, HasPicture = true,
            DesignEditorType = AlfaPropGridEditorTypes.SelectLargeIconDlg, Description = "Select the icon that you want to add to the icon group.")]
        public int icon;

        //---- inherited properties ----
        #region Inherited properties
        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;
        #endregion

    } //class TorlafenIconDefTemplate
}
