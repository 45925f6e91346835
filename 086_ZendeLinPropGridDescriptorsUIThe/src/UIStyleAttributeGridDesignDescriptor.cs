/*
 * Describes how UI style attributes and UI styles are shown and edited in the property grid. Each
 * plain class with AlfaDMember fields is a template, and its assembly-qualified name is passed to
 * the AlfaObjDescriptor base. Each descriptor then adjusts members it looks up by the second
 * attribute argument. The attribute descriptor sets Name, Type and Value as enabled or locked from
 * design mode, the parent group and any reference, then picks the Value editor by attribute type.
 * The style descriptor hands attribute names to an ordering dialog and rewrites each attribute's
 * Order from the list that comes back.
 */
#pragma warning disable IDE1006 // Naming Styles
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

using QuanoLix;
using AlfaCore;
using PrideRen;
using AlfaCore.UIThemes.Models;
using PrideRen.UIThemes.Models;

namespace ZendeLin.PropGridDescriptors.UIThemes
{
    /// <summary>
    /// The grid reads these fields for their AlfaDMember attributes, not for data. The first
    /// argument is the shown label and the second is the member name, so the "Default Value" label
    /// is reached as "Value".
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class UIStyleAttributeGridDesignDescriptor
    {
        [AlfaDMember ("Name", "Name", Description = "Specifies a unique name for the user profile. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public string name;
        [AlfaDMember ("Type", "Type", Description = "Select the required style attribute type.")]
        public string type;
        [AlfaDMember ("Default Value", "Value", Description = "Provide required style attribute default value.")]
        public string value;
        [AlfaDMember ("Caption", "Caption", Description = "Enter a caption for the selected style attribute.")]
        public string caption;
        [AlfaDMember ("Description", "Description", Description = "Enter a description for the selected style attribute.")]
        public string description;
    }
    
    public class UIStyleAttributes_DesignDescriptor: AlfaObjDescriptor 
    {
        /// <summary>
        /// Locking runs in layers, and the order matters. Name and Type start disabled, then the
        /// design, protection or group-type branch sets them. The reference check runs last, so it
        /// can lock Type even in design mode.
        /// </summary>
        public UIStyleAttributes_DesignDescriptor (IAlfaPropertyGrid aGrid, UIStyleAttributeGrid uiStyleAttributeGrid, UIStyleGroupGrid parentGroup): 
            base (aGrid, uiStyleAttributeGrid, "UI style attribute base", "ZendeLin.PropGridDescriptors.UIThemes.UIStyleAttributeGridDesignDescriptor,ZendeLin.PropGridDescriptors.UIThemes")
        {
            // These lookups use the member names from the template's second attribute argument,
            // not the labels.
            AlfaMemberDescriptor alfaMemberValue = FindMember ("Value");
            AlfaMemberDescriptor alfaMemberName = FindMember ("Name");
            AlfaMemberDescriptor alfaMemberType = FindMember ("Type");

            alfaMemberType.IsEnabled = false;
            alfaMemberName.IsEnabled = false;

            //design mode - all is allowed
            if (IsDesign)
            {
                alfaMemberValue.IsEnabled = true;
                alfaMemberName.IsEnabled = true;
                alfaMemberType.IsEnabled = true;
            }
            //if (!IsDesign) and group accesibility is protected - no enable
            else if (!IsDesign && parentGroup.Accessibility == AlfaAccessibility.Protected)
            {
                // Value is switched off only in this branch. In the custom branch it keeps the
                // state the base constructor gave it.
                alfaMemberValue.IsEnabled = false;
                alfaMemberName.IsEnabled = false;
                alfaMemberType.IsEnabled = false;
            }
            else
            {
                //enable only Name for Custom attributes group
                if (UIStyleGroup.IsCustomAttributeGroup(parentGroup.Type))
                {
                    // Name opens for any group type that UIStyleGroup counts as a custom attribute
                    // group, while Type below needs exactly UIStyleGroupType.Custom. A group can
                    // therefore allow renaming without allowing retyping.
                    alfaMemberName.IsEnabled = true;
                }

                //enable type only for CustomAtrributes
                if (parentGroup.Type == UIStyleGroupType.Custom)
                {
                    alfaMemberType.IsEnabled = true;
                }
            }

            // This check comes after the branches above, so a referenced attribute has Type locked
            // even when design mode enabled it.
            if(!AlfaReference.IsNullOrEmpty(uiStyleAttributeGrid.Reference))
            {
                //do not allow type changes for referenced attributes
                alfaMemberType.IsEnabled = false;
            }
              
            // Only Color and String change the Value editor; any other type keeps the template's
            // editor and converter. Color pairs the color editor with
            // System.Drawing.ColorConverter so the stored string converts to and from a Color.
            switch(uiStyleAttributeGrid.Type)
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

    [AlfaClass("AlfaDesignTemplate")]
    public class UIStyleGridDesignDescriptor
    {
        [AlfaDMember ("Name", "Name", Description = "Specifies a unique name for the user profile. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public string name;
        [AlfaDMember ("Caption", "Caption", Description = "Enter a caption for the selected style.")]
        public string caption;
        /// <summary>
        /// The second argument "UIStyleAttributes" is the pd.Name that both collection-editor
        /// overrides below test. The attribute turns the member into an order dialog that is
        /// read-only in Expand.
        /// </summary>
        [AlfaDMember ("Sort style lists", "UIStyleAttributes", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.OrderObjectsDlg, 
            Description = "Order list of items.")]
        public UIStyleAttributeGridList uIStyles = null;
    }
    
    public class UIStyles_DesignDescriptor: AlfaObjDescriptor 
    {
        public UIStyles_DesignDescriptor (IAlfaPropertyGrid aGrid, UIStyleGrid uiStyleGrid, UIStyleGroupGrid parentGroup): 
            base (aGrid, uiStyleGrid, "UI theme style", "ZendeLin.PropGridDescriptors.UIThemes.UIStyleGridDesignDescriptor,ZendeLin.PropGridDescriptors.UIThemes")
        {
            // In design mode nothing is locked here. Outside it, a protected parent group locks
            // Name and Caption, and Caption is only touched when Name was found.
            if (!IsDesign && parentGroup.Accessibility == AlfaAccessibility.Protected)
            {
                AlfaMemberDescriptor memberName = FindMember("Name");
                AlfaMemberDescriptor memberCaption = FindMember("Caption");

                if (memberName != null)
                {
                    memberName.IsEnabled = false;
                    memberCaption.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Feeds the order dialog. For UIStyleAttributes it returns attribute names sorted by
        /// current Order: "Fore" with Order 2 and "Back" with Order 0 give ["Back", "Fore"]. Any
        /// other member gets an empty AlfaStrArray.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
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
                return new AlfaStrArray ();

        }

        /// <summary>
        /// Takes the names back from the dialog in the user's order and looks each one up by name
        /// among the style's attributes. It then renumbers Order in that sequence, so ["Fore",
        /// "Back"] gives Fore.Order 0 and Back.Order 1.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            //returns (sets) ordered style atributes
            if (String.Equals( pd.Name, "UIStyleAttributes"))
            {
                var items = ((UIStyleGrid)baseObject).UIStyleAttributes;
                var uiStyleAttributeGridList = new UIStyleAttributeGridList ();

                // The counter starts at 0 and rises by one per name, so the new orders are
                // consecutive whatever the earlier values were.
                int order = 0;
                foreach(var item in resArray)
                {
                    //sets the new order
                    UIStyleAttributeGrid selUIStyleAttributeGrid = items.Find(baseitem => Equals(baseitem.Name, item));
                    // Order is written on the existing attribute object, so the change is seen
                    // through the style's own items as well as through the new list.
                    selUIStyleAttributeGrid.Order = order;
                    uiStyleAttributeGridList.Add(selUIStyleAttributeGrid);
                    order ++;
                }
                // The returned list holds only the attributes named in resArray, in dialog order.
                // Members other than UIStyleAttributes get null.
                return uiStyleAttributeGridList;
            }
            else
                return null;

        }

    }
    
}
