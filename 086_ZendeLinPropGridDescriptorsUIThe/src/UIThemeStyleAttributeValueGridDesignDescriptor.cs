/*
 * Describes how one style attribute's value inside a theme is shown in the property grid. The
 * template makes Name, Caption and Type read-only so only Value can be edited. The descriptor then
 * picks the Value editor from the attribute's type.
 */
#pragma warning disable IDE1006 // Naming Styles
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.UIThemes;
using AlfaCore.UIThemes.Models;
using PrideRen;
using PrideRen.UIThemes.Models;

namespace ZendeLin.PropGridDescriptors.UIThemes
{
    [AlfaClass("AlfaDesignTemplate")]
    public class UIThemeStyleAttributeValueGridDesignDescriptor
    {
        [AlfaDMember ("Name", "Name", IsReadOnly = true, Description = "Specifies a unique name for the user profile. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public string name;
        [AlfaDMember ("Caption", "Caption", IsReadOnly = true)]
        public string caption;
        [AlfaDMember ("Type", "Type", IsReadOnly = true)]
        public string type;
        [AlfaDMember ("Value", "Value", Description = "Provide required style attribute value for the selected theme.")]
        public string value;
    }
    
    public class UIThemeStyleAttributeValueGrids_DesignDescriptor: AlfaObjDescriptor 
    {
        public UIThemeStyleAttributeValueGrids_DesignDescriptor (IAlfaPropertyGrid aGrid, UIThemeStyleAttributeValueGrid uiThemeGroupItemGrid): 
            base (aGrid, uiThemeGroupItemGrid, "UI theme group item base", "ZendeLin.PropGridDescriptors.UIThemes.UIThemeStyleAttributeValueGridDesignDescriptor,ZendeLin.PropGridDescriptors.UIThemes")
        {
            AlfaMemberDescriptor alfaMemberValue = FindMember ("Value");

            // Color gets the color editor and System.Drawing.ColorConverter, String gets no
            // special editor, and any other type keeps the template's settings.
            switch(uiThemeGroupItemGrid.Type)
            {
                case UIStyleAttributeValueType.Color:
                    alfaMemberValue.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.ColorEditor;
                    alfaMemberValue.MemberAttribute.ConverterType = typeof (System.Drawing.ColorConverter);
                    break;
                case UIStyleAttributeValueType.String:
                    alfaMemberValue.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.None;
                    break;
            }

        }
    }
}
