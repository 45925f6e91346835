/*
 * Describes how a UI style group is shown and edited in the property grid. The constructor locks
 * Name for private group types and locks Type once the group is referenced or holds styles. Type
 * is offered as a fixed drop-down: the three member-collection overrides send only "Type" to
 * GetAllowedGroups. The two conversion overrides turn enum values into their names and back, so
 * list entries and stored values stay in step.
 */
#pragma warning disable IDE1006 // Naming Styles
using System;
using System.Globalization;
using System.ComponentModel;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;
using AlfaCore.UIThemes.Models;
using PrideRen;
using PrideRen.UIThemes.Models;

namespace ZendeLin.PropGridDescriptors.UIThemes
{
    /// <summary>
    /// Type sets HasConverter, and the descriptor's conversion overrides handle exactly that member
    /// by name.
    /// </summary>
    public class UIStyleGroupGridDesignDescriptor
    {
        [AlfaDMember ("Name", "Name", Description = "Specifies a unique name for the user profile. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public string name;
        [AlfaDMember ("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a caption for the selected style group.")]
        public string caption;
        [AlfaDMember ("Type", "Type", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "Select the required style group to be defined.")]
        public UIStyleGroupType type;
        [AlfaDMember ("Accessibility", "Accessibility", Group="Protection Info", Accessibilities = Accessibilities.All , Description = "Select one of the predefined types")]
        public AlfaAccessibility accessibility;
        [AlfaDMember ("Visibility", "Visibility", Group="Protection Info", Description = "Specifies whether the configuration object is visible in Expand.")]
        public Visibility visibility;
        [AlfaDMember ("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "PrideRen.IxviDexInfoTemplate,PrideRen", Description = "Contains technical information about the implementation.")]
        public int techInfo;
    }
    
    public class UIStyleGroup_DesignDescriptor: AlfaObjDescriptor 
    {
        public UIStyleGroup_DesignDescriptor (IAlfaPropertyGrid aGrid, UIStyleGroupGrid uiStyleGroupGrid): 
            base (aGrid, uiStyleGroupGrid, "UI Style Group base", "ZendeLin.PropGridDescriptors.UIThemes.UIStyleGroupGridDesignDescriptor,ZendeLin.PropGridDescriptors.UIThemes")
        {
            //do not allow customeUI name setting for protected groups
            if (UIStyleGroup.IsPrivateGroup(uiStyleGroupGrid.Type))
            {
                AlfaMemberDescriptor memberName = FindMember("Name");
                if ( memberName != null)
                {
                    memberName.IsEnabled = false;
                }
            }

            //do not allow type chages for used and inherited objects or if styles were alredy selected
            if(!AlfaReference.IsNullOrEmpty(uiStyleGroupGrid.Reference) || uiStyleGroupGrid.UIStyles.Count > 0)
            {
                // Either a non-empty reference or at least one style locks Type, so Type stays
                // open only for an unreferenced group with no styles.
                AlfaMemberDescriptor memberType = FindMember("Type");
                if ( memberType != null)
                {
                    memberType.IsEnabled = false;
                }
            }

        }

        /// <summary>
        /// Returning true for Type here, together with the exclusive flag below, makes Type a
        /// choice from GetMemberCollection's fixed values. Every other member follows the base
        /// behaviour.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Type")
                return true;
            else
                return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "Type")
                return true;
            else
                return base.IsMemberCollectionExclusive(md);
        }

        public override TypeConverter.StandardValuesCollection GetMemberCollection (AlfaMemberDescriptor md)
        {
            if (md.Name == "Type")
            {
                return GetAllowedGroups();
            }
            else
                return base.GetMemberCollection (md);

        }

        /// <summary>
        /// Turns the chosen list entry back into the enum; for example "Custom" becomes
        /// UIStyleGroupType.Custom. val must be a string naming a UIStyleGroupType member, because
        /// Enum.Parse throws for any other name.
        /// </summary>
        public override object ConvertMemberFrom(AlfaMemberDescriptor md, CultureInfo ci, object val)
        {

            if (md.Name == "Type")
            {
                return Enum.Parse(typeof(UIStyleGroupType), (string)val);
            }
            else
                return base.ConvertMemberFrom(md,ci,val);
        }

        public override object ConvertMemberTo(AlfaMemberDescriptor md, CultureInfo ci, object val, Type aType)
        {

            if (md.Name == "Type")
            {
                if (val is UIStyleGroupType)
                {
                    UIStyleGroupType item = (UIStyleGroupType)val;
                    // Undefined is shown as no value: it maps to null rather than to its enum
                    // name.
                    if (item == UIStyleGroupType.Undefined)
                        return null;
                    else
                        return item.ToString();
                }
                else
                    return base.ConvertMemberTo(md,ci,val, aType);
            }
            else
                return base.ConvertMemberTo(md,ci,val, aType);

        }
        
        /// <summary>
        /// In design mode every group type is offered. Otherwise the list holds the protected types
        /// followed by the custom attribute types, in that order, with no de-duplication.
        /// </summary>
        private TypeConverter.StandardValuesCollection GetAllowedGroups()
        {

            if(IsDesign)
            {
                return new TypeConverter.StandardValuesCollection(UIStyleGroup.GetAllStyleGroupTypes());
            }
            else
            {
                var item = new List<UIStyleGroupType>();
                item.AddRange(UIStyleGroup.GetProtectedGroupTypes());
                item.AddRange(UIStyleGroup.GetCustomAttributeGroupTypes());
                return new TypeConverter.StandardValuesCollection(item);
            }
        }

    }
    
}
