/*
 * Shows a class's graphic view settings in the property grid through a small template of name,
 * caption and description. The descriptor only passes the settings object and the template's
 * assembly-qualified name to the base class, then keeps both settings objects.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;
using ZendeLin;



namespace ZendeLin
{
    // ################################
    // ClassViewSettingsTemplate
    // ################################
    public class ClassViewSettingsTemplate
    {
        [QuanoLix.AlfaDMemberAttribute("Graphic View Name", "Name", IsReadOnly = true)]
        public string controlName;

        /// <summary>
        /// Unlike the other fields, vv has no AlfaDMemberAttribute.
        /// </summary>
        public QuanoLix.ViewAccessRight vv;

        [QuanoLix.AlfaDMemberAttribute("Caption", "Caption", ShowInExpand = true, EditInExpand = QuanoLix.ExpandEditModes.All, Description = "")]
        public string caption;

        [QuanoLix.AlfaDMemberAttribute("Description", "Description", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = QuanoLix.ExpandEditModes.All, Description = "")]
        public string description;
    }


    // ################################
    // ClassViewSettingsDescriptor
    // ################################
    public class ClassViewSettingsDescriptor : AlfaObjDescriptor
    {
        private AlfaClassSettings clsSet;
        private ClassViewSettings vSet;

        /// <summary>
        /// The template string in "Type,Assembly" form is how the base class finds
        /// ClassViewSettingsTemplate. The constructor adds no member rules of its own.
        /// </summary>
        public ClassViewSettingsDescriptor(IAlfaPropertyGrid aGrid, AlfaClassSettings clsSet, ClassViewSettings vSet)
            : base(aGrid, vSet, "Briritor Graphic View Settings", "ZendeLin.ClassViewSettingsTemplate,ZendeLin", false, clsSet)
        {
            this.clsSet = clsSet;
            this.vSet = vSet;
        }
    }
}
