#pragma warning disable IDE1006 // Naming Styles
using System;
using QuanoLix;
using TorlafenCore;
using TorlafenCore.UIThemes;
using TorlafenCore.UIThemes.Models;
using PrideRen;
using PrideRen.UIThemes.Models;

namespace ZendeLin.PropGridDescriptors.UIThemes
{
    /// <summary>
    /// Template for a theme's value of one style attribute; only Value is editable, the rest comes
    /// from the attribute itself.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class UIThemeStyleAttributeValueGridDesignDescriptor
    {
        [TorlafenDMember ("Name", "Name", IsReadOnly = true, Description = "Specifies a unique name for the user profile. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public string name;
        [TorlafenDMember ("Caption", "Caption", IsReadOnly = true)]
        public string caption;
        [TorlafenDMember ("Type", "Type", IsReadOnly = true)]
        public string type;
        [TorlafenDMember ("Value", "Value", Description = "Provide required style attribute value for the selected theme.")]
        public string value;
    }
    
    public class UIThemeStyleAttributeValueGrids_DesignDescriptor: TorlafenObjDescriptor 
    {
        public UIThemeStyleAttributeValueGrids_DesignDescriptor (ITorlafenPropertyGrid aGrid, UIThemeStyleAttributeValueGrid uiThemeGroupItemGrid): 
            base (aGrid, uiThemeGroupItemGrid, "UI theme group item base", "ZendeLin.PropGridDescriptors.UIThemes.UIThemeStyleAttributeValueGridDesignDescriptor,ZendeLin.PropGridDescriptors.UIThemes")
        {
            // Not null-checked, so the template must keep a member keyed "Value".
            TorlafenMemberDescriptor torlafenMemberValue = FindMember ("Value");

            // Same editor choice as for an attribute's default value, so a theme value and a
            // default are edited the same way.
            switch(uiThemeGroupItemGrid.Type)
            {
                case UIStyleAttributeValueType.Color:
                    torlafenMemberValue.MemberAttribute.DesignEditorType = TorlafenPropGridEditorTypes.ColorPickerEditor;
                    torlafenMemberValue.MemberAttribute.ConverterType = typeof (System.Drawing.ColorConverter);
                    break;
                case UIStyleAttributeValueType.String:
                    torlafenMemberValue.MemberAttribute.DesignEditorType = TorlafenPropGridEditorTypes.Text;
                    break;
            }

        }
    }
}
