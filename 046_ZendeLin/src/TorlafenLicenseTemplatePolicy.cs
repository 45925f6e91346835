/*
 * Property-grid layouts for a license template's policy, its policy items and its sub-items, with
 * the descriptors that edit the policy and policy items. The classes hold only fields, and their
 * AlfaDMember attributes give label, member name, editor and description. Each descriptor passes
 * the object under edit and a type-name string to the AlfaObjDescriptor base.
 * LicenseTemplatePolicyDescriptor fills the Sub-Items check-objects dialog from the policy's
 * AlfaLicenseItems. It then turns the dialog's ordered result back into an array whose Priority
 * values follow that order. LicenseTemplatePolicyItemDescriptor offers pick lists of the parent
 * template's parameter names for several members, and checks a rename against the parent before
 * the base change runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Collections;
using AlfaCore.Licensing;
using System.Xml.Serialization;

namespace ZendeLin
{
    /// <summary>
    /// Generic class to handle Torlafen License templates
    /// </summary>
    /// 
    [AlfaClass("AlfaDesignTemplate")]
    public class LicenseTemplatePolicy
    {
        /// <summary>
        /// Policy Type
        /// </summary>
        /// 
        [AlfaDMember("Policy Type", "PolicyType", Description = "Determines the policy type.", IsReadOnly = true)]
        public String policyType;

        /// <summary>
        /// Active
        /// </summary>
        [AlfaDMember("Active", "Active", Description = "Activate or deactivate the policy.")]
        public String active;

        /// <summary>
        /// Sub-Items
        /// </summary>
        [AlfaDMember("Sub-Items", "AlfaLicenseItems", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg, Description = "To arrange policy items")]
        public AlfaLicenseItem[] items;       

    }

    /// <summary>
    /// Descriptor for the license template policy
    /// </summary>
    public class LicenseTemplatePolicyDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Policy under edit; its AlfaLicenseItems seed the collection editor.
        /// </summary>
        AlfaLicenseItemPolicies aLTemplate = null;
        /// <summary>
        /// Member name that picks out the Sub-Items member. It equals the second argument of that
        /// member's AlfaDMember attribute and is compared with the descriptor's Name, ignoring
        /// case.
        /// </summary>
        string subItems = "AlfaLicenseItems";
        /// <summary>
        /// The policy goes to the base with the LicenseTemplatePolicy type name and is also kept
        /// here for the collection editor calls.
        /// </summary>
        public LicenseTemplatePolicyDescriptor(IAlfaPropertyGrid aGrid, AlfaLicenseItemPolicies aLicTemplate)
            : base(aGrid, aLicTemplate, "Torlafen License Template Policy", "ZendeLin.LicenseTemplatePolicy,ZendeLin")
        {
            aLTemplate = aLicTemplate;
        }

        /// <summary>
        /// For the Sub-Items member this gives the editor a new list holding the policy's items, so
        /// adding to or reordering that list leaves the policy's own collection as it was. Any
        /// other member gets null.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            if (string.Equals(pd.Name, subItems, StringComparison.OrdinalIgnoreCase))
            {
                List<AlfaLicenseItem> lstItems = aLTemplate.AlfaLicenseItems.ToList<AlfaLicenseItem>();               
                return lstItems;
            }
            return null;
        }

        /// <summary>
        /// For the Sub-Items member, builds the new sub-item array from the editor's result in the
        /// order the editor returned it. Any other member gets null.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            if (string.Equals(pd.Name, subItems, StringComparison.OrdinalIgnoreCase))
            {
                // Collected in a new list so the returned array has exactly the entries of
                // resArray, in the same order; an empty result gives an empty array.
                List<AlfaLicenseItem> lstItems = new List<AlfaLicenseItem>();

                for (int iCntr = 0; iCntr < resArray.Count; iCntr++)
                {
                    // Every entry must be a TorlafenLicenseItem; any other type gives null and
                    // setting its priority throws.
                    var item = resArray[iCntr] as AlfaLicenseItem;
                    // Priority is the zero-based position in the result. A dialog order C, A, B
                    // gives C 0, A 1 and B 2. The items are the same objects the editor returned,
                    // changed in place before being added.
                    item.Priority = iCntr;
                    lstItems.Add(item);
                }
                // The array is returned to the caller, not written to aLTemplate here.
                return lstItems.ToArray();
            }
            return null;
        }
    }

    /// <summary>
    /// Generic class to handle Torlafen License templates policy item
    /// </summary>
    /// 
    [AlfaClass("AlfaDesignTemplate")]
    public class LicenseTemplatePolicyItem
    {
        /// <summary>
        /// Name property
        /// </summary>
        /// 
        [AlfaDMember("Name", "Name", EditInExpand = ExpandEditModes.All, Description = "Specifies a unique name for the license template. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public String name;

        /// <summary>
        /// Description
        /// </summary>
        /// 
        [AlfaDMember("Description", "Description", Description = "Specifies the description for the license template.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public String description;        
                
        /// <summary>
        /// Max Count
        /// </summary>
        /// 
        [AlfaDMember("Maximum Count", "sMaxCount", Description = "Maximum license count.", HasConverter = true)]
        public Int32 smaxcount;
              
        /// <summary>
        /// ValidFrom
        /// </summary>
        /// 
        [AlfaDMember("Valid From", "sValidFrom", Description = "Specify a placeholder to capture a valid start date. This field is optional if it is specified on the license template level.", HasConverter = true)]
        public String svalidFrom;       

        /// <summary>
        /// ValidTo
        /// </summary>
        /// 
        [AlfaDMember("Valid To", "sValidTo", Description = "Specify a placeholder to capture a valid end date. This field is optional if it is specified on the license template level.", HasConverter = true)]
        public String svalidTo;

        /// <summary>
        /// Active
        /// </summary>
        /// 
        [AlfaDMember("Active", "IsActive", Description = "Make the license items is active.")]
        public Boolean active;

        /// <summary>
        /// Enum LicenseItemType
        /// </summary>
        /// 
        [AlfaDMember("Type", "Type", Description = "Specifies the license type.")]
        public LicenseItemType type;

        /// <summary>
        /// renewdays
        /// </summary>
        /// 
        [AlfaDMember("Renewal Days", "sRenewalDays", Description = "Specifies the renewal days.", HasConverter = true)]
        public Int32 srenewaldays;

        /// <summary>
        /// Enforcement level
        /// </summary>
        [AlfaDMember("Enforcement Level", "EnforcementLevel", Description = "Specify the enforcement level that is applied to the license when the license threshold has been reached.")]
        public EnforcementLevel enforcementlevel;      

        /// <summary>
        /// Class names
        /// </summary>
        [AlfaDMember("Class Names", "ClassNames", Description = "List the class names.", HasConverter = true)]
        public String ClassNames;

        /// <summary>
        /// Userprofile
        /// </summary>
        [AlfaDMember("User Profile Names", "UserProfileNames", Description = "List of user profile names.", HasConverter = true)]
        public string UserProfileNames;

        /// <summary>
        /// User Query
        /// </summary>
        [AlfaDMember("User Query", "sUserQuery", Description = "Query to retrieve user information.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public String UserQuery;

        /// <summary>
        /// User Profile Query
        /// </summary>
        [AlfaDMember("User Profile Query", "sUserProfileQuery", Description = "Query to identify the user profiles that are relevant for the license item.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public String UserProfileQuery;

        /// <summary>
        /// Consumption Query
        /// </summary>
        [AlfaDMember("Policy Consumption Query", "sConsumptionQuery", Description = "Query to calculate the usage of appiled license item.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public String ConsumptionQuery;
       
    }

    /// <summary>
    /// Descriptor for the policy item template
    /// </summary>
    public class LicenseTemplatePolicyItemDescriptor : AlfaObjDescriptor
    {
        AlfaLicenseItem _anLicTempItem = new AlfaLicenseItem();
        /// <summary>
        /// Parent template used both for the parameter pick lists and for the name clash check in
        /// ChangeMember.
        /// </summary>
        AlfaLicenseTemplate _anParentLicTemplate = null;

        /// <summary>
        /// The policy item goes to the base with the LicenseTemplatePolicyItem type name. Only the
        /// parent template is kept here.
        /// </summary>
        public LicenseTemplatePolicyItemDescriptor(IAlfaPropertyGrid aGrid, AlfaLicenseItem aLicItem, AlfaLicenseTemplate anParentLicTemplate)
            : base(aGrid, aLicItem, "Torlafen License Template Policy Item", "ZendeLin.LicenseTemplatePolicyItem,ZendeLin")
        {
            _anParentLicTemplate = anParentLicTemplate;
        }

        /// <summary>
        /// Members named in isApplicable report a collection here and an exclusive one in
        /// IsMemberCollectionExclusive, so their values come from GetMemberCollection. Other
        /// members fall back to the base.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (isApplicable(md.Name))
            {
                return true;
            }

            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (isApplicable(md.Name))
            {
                return true;
            }

            return base.IsMemberCollectionExclusive(md);
        }

        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (isApplicable(md.Name))
            {
                // The blank first entry is followed by the names of parent parameters whose
                // bBackParam is false, in the parent's order. With no parent, or no parameter
                // list, only the blank remains.
                List<string> lstParameters = new List<string> { " " };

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
            // Names are compared, ignoring case, with descriptor member names. The pick lists
            // cover maximum count, valid from and to, class names, user profile names and renewal
            // days. Name, Type, the queries and the enforcement level go to the base.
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

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // A rename is checked for a clash first and then for the name rule with a limit of 64;
            // the base change runs only when both pass.
            if (md.Name == "Name")
            {
                // The cast expects the new value to be a string.
                String name = (String)aVal;
                // A true result from CheckNameUnique leads to the exception, so here true means
                // the name is in use. The parent is used without a null check, unlike in
                // GetMemberCollection, so a rename needs a parent template.
                bool chkTempItemName = _anParentLicTemplate.CheckNameUnique(name);

                if (chkTempItemName)
                    throw new Exception(Tr.Translate("License template Policy Item with name '") + name + "' " + Tr.Translate("already exists."));

                MMDesignUtils.CheckName(name, false, 64);
            }

            // Returns false only when the base refuses the change.
            if (!base.ChangeMember(md, aVal))
                return false;

            return true;
        }
    }

    /// <summary>
    /// Generic class to handle Torlafen License templates policy sub-item
    /// </summary>
    /// 
    [AlfaClass("AlfaDesignTemplate")]
    public class LicenseTemplatePolicySubItem
    {
        /// <summary>
        /// Name property
        /// </summary>
        [AlfaDMember("Name", "Name", EditInExpand = ExpandEditModes.All, Description = "Specifies a unique name for the license template. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public String name;

        /// <summary>
        /// Class Name
        /// </summary>
        [AlfaDMember("Class Name", "ClassName", Description = "List the class names.", HasConverter = true)]
        public String className;

        /// <summary>
        /// Weight
        /// </summary>
        [AlfaDMember("Weight", "sWeight", Description = "Specify an integer to define the weighting applied to the license item count.", HasConverter = true)]
        public Int32 weight;              

        /// <summary>
        /// Query
        /// </summary>
        [AlfaDMember("Query", "sQuery", Description = "Query to retrieve the count of the items.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string Query;

        /// <summary>
        /// User Query
        /// </summary>
        [AlfaDMember("User Query", "sUserQuery", Description = "To list down the users for which this subitem query is applied on.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public String UserQuery;

        /// <summary>
        /// User Profile Query
        /// </summary>
        [AlfaDMember("User Profile Query", "sUserProfileQuery", Description = "Query to identify the user profiles that are relevant for the license item.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public String UserProfileQuery;

        /// <summary>
        /// Functionalities
        /// </summary>
        [AlfaDMember("List of functionalities", "Functionalities", Description = "Comma seperate list of functionalities.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public String Functionalities;
    }
    
}
