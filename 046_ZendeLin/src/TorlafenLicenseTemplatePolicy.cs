using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using QuanoLix;
using TorlafenCore;
using PrideRen;
using System.Collections;
using TorlafenCore.Licensing;
using System.Xml.Serialization;

namespace ZendeLin
{
    /// <summary>
    /// Generic class to handle Torlafen License templates
    /// </summary>
    /// 
    [TorlafenClass("TorlafenDesignTemplate")]
    public class LicenseTemplatePolicy
    {
        /// <summary>
        /// Policy Type
        /// </summary>
        /// 
        [TorlafenDMember("Policy Type", "PolicyType", Description = "Determines the policy type.", IsReadOnly = true)]
        public String policyType;

        /// <summary>
        /// Active
        /// </summary>
        [TorlafenDMember("Active", "Active", Description = "Activate or deactivate the policy.")]
        public String active;

        /// <summary>
        /// Sub-Items
        /// </summary>
        [TorlafenDMember("Sub-Items", "TorlafenLicenseItems", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.ATTRIBUTES, Description = "To arrange policy items")]
        public TorlafenLicenseItem[] items;       

    }

    /// <summary>
    /// Descriptor for the license template policy
    /// </summary>
    public class LicenseTemplatePolicyDescriptor : TorlafenObjDescriptor
    {
        TorlafenLicenseItemPolicies aLTemplate = null;
        /// <summary>
        /// Matches the second name given to the Sub-Items member, which the collection editor
        /// passes as the descriptor name.
        /// </summary>
        string subItems = "TorlafenLicenseItems";
        public LicenseTemplatePolicyDescriptor(ITorlafenPropertyGrid aGrid, TorlafenLicenseItemPolicies aLicTemplate)
            : base(aGrid, aLicTemplate, "Torlafen License Template Policy", "ZendeLin.LicenseTemplatePolicy,ZendeLin")
        {
            aLTemplate = aLicTemplate;
        }

        public override IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, IList attrArray)
        {
            if (string.Equals(pd.Name, subItems, StringComparison.OrdinalIgnoreCase))
            {
                // Throws if the policy has no item array, since ToList needs a source.
                List<TorlafenLicenseItem> lstItems = aLTemplate.TorlafenLicenseItems.ToList<TorlafenLicenseItem>();               
                return lstItems;
            }
            // Members other than the sub-items return null, so no other collection editor is
            // handled here.
            return null;
        }

        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, IList resArray)
        {
            if (string.Equals(pd.Name, subItems, StringComparison.OrdinalIgnoreCase))
            {
                // The editor's order becomes the item priority, so three items come back as
                // priorities 0, 1 and 2.
                List<TorlafenLicenseItem> lstItems = new List<TorlafenLicenseItem>();

                for (int iCntr = 0; iCntr < resArray.Count; iCntr++)
                {
                    // Every entry must be a TorlafenLicenseItem; any other type gives null and
                    // setting its priority throws.
                    var item = resArray[iCntr] as TorlafenLicenseItem;
                    item.Priority = iCntr;
                    lstItems.Add(item);
                }
                return lstItems.ToArray();
            }
            return null;
        }
    }

    /// <summary>
    /// Generic class to handle Torlafen License templates policy item
    /// </summary>
    /// 
    [TorlafenClass("TorlafenDesignTemplate")]
    public class LicenseTemplatePolicyItem
    {
        /// <summary>
        /// Name property
        /// </summary>
        /// 
        [TorlafenDMember("Name", "Name", EditInExpand = ExpandEditModes.UPDATE_AFTER_EDIT, Description = "Specifies a unique name for the license template. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public String name;

        /// <summary>
        /// Description
        /// </summary>
        /// 
        [TorlafenDMember("Description", "Description", Description = "Specifies the description for the license template.", DesignEditorType = TorlafenPropGridEditorTypes.DESCRIPTION)]
        public String description;        
                
        /// <summary>
        /// Max Count
        /// </summary>
        /// 
        [TorlafenDMember("Maximum Count", "sMaxCount", Description = "Maximum license count.", HasConverter = true)]
        public Int32 smaxcount;
              
        /// <summary>
        /// ValidFrom
        /// </summary>
        /// 
        [TorlafenDMember("Valid From", "sValidFrom", Description = "Specify a placeholder to capture a valid start date. This field is optional if it is specified on the license template level.", HasConverter = true)]
        public String svalidFrom;       

        /// <summary>
        /// ValidTo
        /// </summary>
        /// 
        [TorlafenDMember("Valid To", "sValidTo", Description = "Specify a placeholder to capture a valid end date. This field is optional if it is specified on the license template level.", HasConverter = true)]
        public String svalidTo;

        /// <summary>
        /// Active
        /// </summary>
        /// 
        [TorlafenDMember("Active", "IsActive", Description = "Make the license items is active.")]
        public Boolean active;

        /// <summary>
        /// Enum LicenseItemType
        /// </summary>
        /// 
        [TorlafenDMember("Type", "Type", Description = "Specifies the license type.")]
        public LicenseItemType type;

        /// <summary>
        /// renewdays
        /// </summary>
        /// 
        [TorlafenDMember("Renewal Days", "sRenewalDays", Description = "Specifies the renewal days.", HasConverter = true)]
        public Int32 srenewaldays;

        /// <summary>
        /// Enforcement level
        /// </summary>
        [TorlafenDMember("Enforcement Level", "EnforcementLevel", Description = "Specify the enforcement level that is applied to the license when the license threshold has been reached.")]
        public EnforcementLevel enforcementlevel;      

        /// <summary>
        /// Class names
        /// </summary>
        [TorlafenDMember("Class Names", "ClassNames", Description = "List the class names.", HasConverter = true)]
        public String ClassNames;

        /// <summary>
        /// Userprofile
        /// </summary>
        [TorlafenDMember("User Profile Names", "UserProfileNames", Description = "List of user profile names.", HasConverter = true)]
        public string UserProfileNames;

        /// <summary>
        /// User Query
        /// </summary>
        [TorlafenDMember("User Query", "sUserQuery", Description = "Query to retrieve user information.", DesignEditorType = TorlafenPropGridEditorTypes.FORMULA)]
        public String UserQuery;

        /// <summary>
        /// User Profile Query
        /// </summary>
        [TorlafenDMember("User Profile Query", "sUserProfileQuery", Description = "Query to identify the user profiles that are relevant for the license item.", DesignEditorType = TorlafenPropGridEditorTypes.FORMULA)]
        public String UserProfileQuery;

        /// <summary>
        /// Consumption Query
        /// </summary>
        [TorlafenDMember("Policy Consumption Query", "sConsumptionQuery", Description = "Query to calculate the usage of appiled license item.", DesignEditorType = TorlafenPropGridEditorTypes.FORMULA)]
        public String ConsumptionQuery;
       
    }

    /// <summary>
    /// Descriptor for the policy item template
    /// </summary>
    public class LicenseTemplatePolicyItemDescriptor : TorlafenObjDescriptor
    {
        /// <summary>
        /// The parent template provides the parameter pick lists and the name check for this item.
        /// </summary>
        TorlafenLicenseItem _anLicTempItem = new TorlafenLicenseItem();
        TorlafenLicenseTemplate _anParentLicTemplate = null;

        public LicenseTemplatePolicyItemDescriptor(ITorlafenPropertyGrid aGrid, TorlafenLicenseItem aLicItem, TorlafenLicenseTemplate anParentLicTemplate)
            : base(aGrid, aLicItem, "Torlafen License Template Policy Item", "ZendeLin.LicenseTemplatePolicyItem,ZendeLin")
        {
            _anParentLicTemplate = anParentLicTemplate;
        }

        public override bool HasMemberCollection(TorlafenMemberDescriptor md)
        {
            if (isApplicable(md.Name))
            {
                return true;
            }

            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
        {
            if (isApplicable(md.Name))
            {
                return true;
            }

            return base.IsMemberCollectionExclusive(md);
        }

        public override TypeConverter.StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md)
        {
            if (isApplicable(md.Name))
            {
                // A single space leads the list so that no parameter can be chosen; bBackParam
                // parameters are left out below.
                List<string> lstParameters = new List<string> { " " };

                // Any null link from the parent down to its parameter list gives a list holding
                // only the blank entry.
                _anParentLicTemplate?.ParametersList?.ParameterList?.ToList()
                    ?.ForEach(item =>
                    {
                        if (item.bBackParam)
                            return;
                        lstParameters.Add(item.Name);
                    });

                return new System.ComponentModel.TypeConverter.StandardValuesCollection(lstParameters);
            }
            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// To list down the property whose has pick from the list collection
        /// </summary>
        private bool isApplicable(string sPropertyName)
        {
            // Names are compared without regard to case; each must match the second name of a
            // member attribute in LicenseTemplatePolicyItem.
            if (string.Equals(sPropertyName, "sMaxCount", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(sPropertyName, "sValidFrom", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(sPropertyName, "sValidTo", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(sPropertyName, "ClassNames", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(sPropertyName, "UserProfileNames", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(sPropertyName, "sRenewalDays", StringComparison.OrdinalIgnoreCase)
                )
            {
                return true;
            }
            return false;
        }        

        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            // A rename is checked for a clash first and then for the name rule with a limit of 32;
            // the base change runs only when both pass.
            if (md.Name == "Name")
            {
                String name = (String)aVal;
                // Here true means the name is already taken; this throws if no parent template was
                // given.
                bool chkTempItemName = _anParentLicTemplate.CheckNameUnique(name);

                if (chkTempItemName)
                    throw new Exception(Tr.Translate("License template Policy Item with name '") + name + "' " + Tr.Translate("already exists."));

                MMDesignUtils.CheckName(name, false, 32);
            }

            // Reached only when no check above threw, so a rejected name never reaches the base
            // change.
            if (!base.ChangeMember(md, aVal))
                return false;

            return true;
        }
    }

    /// <summary>
    /// Generic class to handle Torlafen License templates policy sub-item
    /// </summary>
    /// 
    [TorlafenClass("TorlafenDesignTemplate")]
    public class LicenseTemplatePolicySubItem
    {
        /// <summary>
        /// Name property
        /// </summary>
        [TorlafenDMember("Name", "Name", EditInExpand = ExpandEditModes.UPDATE_AFTER_EDIT, Description = "Specifies a unique name for the license template. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public String name;

        /// <summary>
        /// Class Name
        /// </summary>
        [TorlafenDMember("Class Name", "ClassName", Description = "List the class names.", HasConverter = true)]
        public String className;

        /// <summary>
        /// Weight
        /// </summary>
        [TorlafenDMember("Weight", "sWeight", Description = "Specify an integer to define the weighting applied to the license item count.", HasConverter = true)]
        public Int32 weight;              

        /// <summary>
        /// Query
        /// </summary>
        [TorlafenDMember("Query", "sQuery", Description = "Query to retrieve the count of the items.", DesignEditorType = TorlafenPropGridEditorTypes.FORMULA)]
        public string Query;

        /// <summary>
        /// User Query
        /// </summary>
        [TorlafenDMember("User Query", "sUserQuery", Description = "To list down the users for which this subitem query is applied on.", DesignEditorType = TorlafenPropGridEditorTypes.FORMULA)]
        public String UserQuery;

        /// <summary>
        /// User Profile Query
        /// </summary>
        [TorlafenDMember("User Profile Query", "sUserProfileQuery", Description = "Query to identify the user profiles that are relevant for the license item.", DesignEditorType = TorlafenPropGridEditorTypes.FORMULA)]
        public String UserProfileQuery;

        /// <summary>
        /// Functionalities
        /// </summary>
        [TorlafenDMember("List of functionalities", "Functionalities", Description = "Comma seperate list of functionalities.", DesignEditorType = TorlafenPropGridEditorTypes.DESCRIPTION)]
        public String Functionalities;
    }
    
}
