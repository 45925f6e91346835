#pragma warning disable IDE1006 // Naming Styles
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

using QuanoLix;
using TorlafenCore;
using PrideRen;
using TorlafenCore.UIThemes.Models;
using PrideRen.UIThemes.Models;

namespace ZendeLin.PropGridDescriptors.UIThemes
{
    /// <summary>
    /// Template for an editable style attribute. The second argument of each member attribute
    /// ("Name", "Type", "Value"...) is the key that FindMember looks up in the descriptors.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class UIStyleAttributeGridDesignDescriptor
    {
        [TorlafenDMember ("Name", "Name", Description = "Specifies a unique name for the user profile. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public string name;
        [TorlafenDMember ("Type", "Type", Description = "Select the required style attribute type.")]
        public string type;
        [TorlafenDMember ("Default Value", "Value", Description = "Provide required style attribute default value.")]
        public string value;
        [TorlafenDMember ("Caption", "Caption", Description = "Enter a caption for the selected style attribute.")]
        public string caption;
        [TorlafenDMember ("Description", "Description", Description = "Enter a description for the selected style attribute.")]
        public string description;
    }
    
    /// <summary>
    /// Sets which attribute fields can be edited, from design mode, the parent group's protection
    /// and type, and whether the attribute is referenced.
    /// </summary>
    public class UIStyleAttributes_DesignDescriptor: TorlafenObjDescriptor 
    {
        /// <summary>
        /// The last base argument names the template type by its assembly-qualified name, so
        /// renaming or moving UIStyleAttributeGridDesignDescriptor breaks it without a compile
        /// error.
        /// </summary>
        public UIStyleAttributes_DesignDescriptor (ITorlafenPropertyGrid aGrid, UIStyleAttributeGrid uiStyleAttributeGrid, UIStyleGroupGrid parentGroup): 
            base (aGrid, uiStyleAttributeGrid, "UI style attribute base", "ZendeLin.PropGridDescriptors.UIThemes.UIStyleAttributeGridDesignDescriptor,ZendeLin.PropGridDescriptors.UIThemes")
        {
            // These lookups are not null-checked, so the template must keep members keyed "Value",
            // "Name" and "Type".
            TorlafenMemberDescriptor torlafenMemberValue = FindMember ("Value");
            TorlafenMemberDescriptor torlafenMemberName = FindMember ("Name");
            TorlafenMemberDescriptor torlafenMemberType = FindMember ("Type");

            // Name and Type start disabled, so in the non-design, unprotected case they only open
            // up where the group-type checks below allow it.
            torlafenMemberType.IsEnabled = false;
            torlafenMemberName.IsEnabled = false;

            //design mode - all is allowed
            if (IsDesign)
            {
                torlafenMemberValue.IsEnabled = true;
                torlafenMemberName.IsEnabled = true;
                torlafenMemberType.IsEnabled = true;
            }
            //if (!IsDesign) and group accesibility is protected - no enable
            else if (!IsDesign && parentGroup.Accessibility == TorlafenAccessibility.Protected)
            {
                torlafenMemberValue.IsEnabled = false;
                torlafenMemberName.IsEnabled = false;
                torlafenMemberType.IsEnabled = false;
            }
            else
            {
                //enable only Name for Custom attributes group
                if (UIStyleGroup.IsCustomAttributeGroup(parentGroup.Type))
                {
                    torlafenMemberName.IsEnabled = true;
                }

                //enable type only for CustomAtrributes
                if (parentGroup.Type == UIStyleGroupType.CustomAttributes)
                {
                    torlafenMemberType.IsEnabled = true;
                }
            }

            // This runs after the mode checks, so a referenced attribute keeps Type locked even in
            // design mode.
            if(!TorlafenReference.IsNullOrEmpty(uiStyleAttributeGrid.Reference))
            {
                //do not allow type changes for referenced attributes
                torlafenMemberType.IsEnabled = false;
            }
              
            // Only Color and String get an editor here; any other type keeps the template's
            // default for Value.
            switch(uiStyleAttributeGrid.Type)
            {
                case UIStyleAttributeValueType.Color:
                    torlafenMemberValue.MemberAttribute.DesignEditorType = TorlafenPropGridEditorTypes.ColorPickerEditor;
                    // Color values are shown and parsed through ColorConverter, so the stored
                    // string must be in a form it accepts.
                    torlafenMemberValue.MemberAttribute.ConverterType = typeof (System.Drawing.ColorConverter);
                    break;
                case UIStyleAttributeValueType.String:
                    torlafenMemberValue.MemberAttribute.DesignEditorType = TorlafenPropGridEditorTypes.Text;
                    break;
            }

        }
    }

    /// <summary>
    /// Template for a style; the "UIStyleAttributes" member is not edited directly but opens an
    /// order editor over the style's attributes.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class UIStyleGridDesignDescriptor
    {
        [TorlafenDMember ("Name", "Name", Description = "Specifies a unique name for the user profile. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public string name;
        [TorlafenDMember ("Caption", "Caption", Description = "Enter a caption for the selected style.")]
        public string caption;
        [TorlafenDMember ("Sort style lists", "UIStyleAttributes", IsEditable = false, EditInExpand = ExpandEditModes.EverywhereOnLeftClick, DesignEditorType = TorlafenPropGridEditorTypes.ListboxItemOrderEditor, 
            Description = "Order list of items.")]
        public UIStyleAttributeGridList uIStyles = null;
    }
    
    /// <summary>
    /// Locks Name and Caption outside design mode when the parent group is protected, and feeds the
    /// attribute order editor.
    /// </summary>
    public class UIStyles_DesignDescriptor: TorlafenObjDescriptor 
    {
        public UIStyles_DesignDescriptor (ITorlafenPropertyGrid aGrid, UIStyleGrid uiStyleGrid, UIStyleGroupGrid parentGroup): 
            base (aGrid, uiStyleGrid, "UI theme style", "ZendeLin.PropGridDescriptors.UIThemes.UIStyleGridDesignDescriptor,ZendeLin.PropGridDescriptors.UIThemes")
        {
            if (!IsDesign && parentGroup.Accessibility == TorlafenAccessibility.Protected)
            {
                TorlafenMemberDescriptor memberName = FindMember("Name");
                TorlafenMemberDescriptor memberCaption = FindMember("Caption");

                // Only memberName is checked; Caption is assumed to exist whenever Name does.
                if (memberName != null)
                {
                    memberName.IsEnabled = false;
                    memberCaption.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Gives the order editor the attribute names sorted by Order, e.g. orders 2,0,1 on A,B,C
        /// give [B,C,A]. Other members get an empty list.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, IList attrArray)
        {
            //returnes all style atributes
            if (String.Equals( pd.Name, "UIStyleAttributes"))
            {
                //order by style.order
                var tmp = new ArrayList();
                (((UIStyleGrid)baseObject).UIStyleAttributes)
                    .OrderBy(item => item.Order)
                    .ToList<UIStyleAttributeGrid>()
                    .ForEach (item => {tmp.Add(item.Name);});
                    return tmp;
            }
            else
                return new TorlafenStrArray ();

        }

        /// <summary>
        /// Rebuilds the attribute list from the names in the order the editor returns, numbering
        /// Order from 0 upward.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, IList resArray)
        {
            //returns (sets) ordered style atributes
            if (String.Equals( pd.Name, "UIStyleAttributes"))
            {
                var items = ((UIStyleGrid)baseObject).UIStyleAttributes;
                var uiStyleAttributeGridList = new UIStyleAttributeGridList ();

                int order = 0;
                foreach(var item in resArray)
                {
                    //sets the new order
                    UIStyleAttributeGrid selUIStyleAttributeGrid = items.Find(baseitem => Equals(baseitem.Name, item));
                    selUIStyleAttributeGrid.Order = order;
                    uiStyleAttributeGridList.Add(selUIStyleAttributeGrid);
                    order ++;
                }
                // Attributes whose names are absent from resArray are not in the returned list.
                return uiStyleAttributeGridList;
            }
            else
                return null;

        }

    }
    
}
