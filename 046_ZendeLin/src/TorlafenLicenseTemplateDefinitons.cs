/*
 * Property-grid layouts for license templates and their items, with the descriptors that edit
 * them. LicenseTemplate and LicenseTemplateItems hold only fields, and their AlfaDMember
 * attributes give each member's label, member name, editor and description. Each descriptor binds
 * one of them through the type-name string it passes to the AlfaObjDescriptor base, together with
 * the object under edit. LicenseTemplateDescriptor checks a template rename for clashes and for
 * the name rule, and copies the new name into matching license details.
 * LicenseItemTemplateDescriptor turns several item members into pick lists built from the parent
 * template's parameter names.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Licensing;
using PrideRen;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace ZendeLin
{
    /// <summary>
    /// Generic class to handle Torlafen License templates
    /// </summary>
    /// 
    [AlfaClass("AlfaDesignTemplate")]
    public class LicenseTemplate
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
        /// Parameters
        /// </summary>
        /// 
        [AlfaDMember("Parameters", "Parameters", Description = "Specify the list of parameters for the license template.", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor)]
        public String parameters;

        /// <summary>
        /// Active
        /// </summary>
        /// 
        [AlfaDMember("Active", "Active", Description = "Specifies whether the license template is active.")]
        public Boolean isActive;

        /// <summary>
        /// Status
        /// </summary>
        /// 
        [AlfaDMember("Status", "Status", Description = "Specifies whether the license template is in development, validation or production.")]
        public String status;

        /// <summary>
        /// Tech Info
        /// </summary>
        /// 
        [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.All, DesignTemplate = "PrideRen.IxviDexInfoTemplate,PrideRen", Description = "For Briritor only. This information should not be edited.")]
        public Int32 techInfo;
    }

    /// <summary>
    /// Descriptor for the Torlafen License Template
    /// </summary>
    public class LicenseTemplateDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Template under edit, kept so that ChangeMember does not report a clash when the only
        /// match is this template itself.
        /// </summary>
        AlfaLicenseTemplate _aLicSelTemplate = null;
        public LicenseTemplateDescriptor(IAlfaPropertyGrid aGrid, AlfaLicenseTemplate aLicTemplate)
                    : base(aGrid, aLicTemplate, "Torlafen License Template", "ZendeLin.LicenseTemplate,ZendeLin")
        {
            _aLicSelTemplate = aLicTemplate;
        }

        /// <summary>
        /// Extra checks run only for the Name member. Every other member goes straight to the base
        /// change.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "Name")
            {
                // if name has changed then check if its not duplicate.
                String newName = (String)aVal;
                // The search ignores case, so renaming to 'ABC' finds an existing 'abc'. The
                // result is the first match, or null when nothing matches.
                AlfaLicenseTemplate template = ms.anLicenseTemplateManager.AnLicenseTemplates.Find(item => String.Equals(item.Name, newName, StringComparison.OrdinalIgnoreCase));

                // A match that is the edited template itself is allowed, so changing only the case
                // of its own name, such as 'abc' to 'ABC', passes.
                if ((template != null) && (template != this._aLicSelTemplate))
                    throw new Exception(Tr.Translate("License template with name '") + newName + "' " + Tr.Translate("already exists."));

                // The name check here uses a limit of 64, as the member description shown to
                // users says.
                MMDesignUtils.CheckName(newName, false, 64);

                // The descriptor's Data is read as the name before the change. Every template
                // whose name equals it, ignoring case, and that has a license detail gets the new
                // name in sName. These assignments happen before base.ChangeMember runs.
                string sSrcName = (string)((AlfaObjPropDescriptor)md).Data;
                ms.anLicenseTemplateManager.AnLicenseTemplates.ForEach
                                (item =>
                {
                    if (String.Equals(item.Name, sSrcName, StringComparison.OrdinalIgnoreCase) &&
                        (item.AlfaLicenseDetail != null))
                    {
                        item.AlfaLicenseDetail.sName = newName;
                    }
                });
            }


            // Returns the base result. The checks above do not return false; they throw.
            if (!base.ChangeMember(md, aVal))
                return false;

            return true;
        }
    }
    /// <summary>
    ///  To handle Torlafen License template Items
    /// </summary>
    /// 
    [AlfaClass("AlfaDesignTemplate")]
    public class LicenseTemplateItems
    {
        /// <summary>
        /// Shown read-only in this grid.
        /// </summary>
        [AlfaDMember("Name", "Name", EditInExpand = ExpandEditModes.All, Description = "Specifies a unique name for the license template.", IsReadOnly = true)]
        public String name;

        /// <summary>
        /// This member and the others named in isApplicable become pick lists of parameter names.
        /// </summary>
        [AlfaDMember("Briritor System ID", "CustomerDataBaseId", Description = "Placeholder to capture customer's unique system ID.", HasConverter = true)]
        public String uniqueDatabaseid;

        [AlfaDMember("License Category", "sLicenseCategory", Description = "Specifies the license category.", IsReadOnly = true)]
        public String sLicenseCategory;

        [AlfaDMember("License Type", "LicenseType", Description = "Specifies the license type.")]
        public String sLicenseType;

        [AlfaDMember("Valid From", "sValidFrom", Description = "Specify the variable for capturing the value for the Valid From attribute.", HasConverter = true)]
        public String sValidFrom;

        [AlfaDMember("Valid To", "sValidTo", Description = "Specify the variable for capturing the value for the Valid To attribute. This field is optional if the Duration attribute is defined.", HasConverter = true)]
        public String sValidTo;

        [AlfaDMember("Duration", "sDuration", Description = "Specify a placeholder to capture the duration of the license. This field is optional if the Valid To field is defined.", HasConverter = true)]
        public String sDuration;

        [AlfaDMember("Serial Number", "SerialNumber", Description = "Non-editable placeholder to display a unique serial number for the license file.", HasConverter = true, IsReadOnly = true)]
        public String serialnumber;

        [AlfaDMember("License usage reporting frequency in days", "sLicRefreshFrequency", Description = "Specify frequency in days for license usage reporting.", HasConverter = true)]
        public String sLicUsageReportingDays;

    }

    /// <summary>
    /// Descriptor for the Torlafen License template Items
    /// </summary>
    public class LicenseItemTemplateDescriptor : AlfaObjDescriptor
    {
        AlfaLicenseItems _anLicTempItems = new AlfaLicenseItems();
        /// <summary>
        /// Parent template whose parameters fill the pick lists. It may be null, and then each list
        /// holds only the blank entry.
        /// </summary>
        AlfaLicenseTemplate _anParentLicTemplate = null;

        /// <summary>
        /// The item object goes to the base with the LicenseTemplateItems type name. Only the
        /// parent template is kept here.
        /// </summary>
        public LicenseItemTemplateDescriptor(IAlfaPropertyGrid aGrid, AlfaLicenseItems aLicTemplates, AlfaLicenseTemplate anParentLicTemplate)
            : base(aGrid, aLicTemplates, "Torlafen License Templates", "ZendeLin.LicenseTemplateItems,ZendeLin")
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
                // The list starts with a single space so that a blank choice exists. Each parent
                // parameter whose bBackParam is false is then added in order, so parameters A
                // (false) and B (true) give ' ' and 'A'.
                List<string> lstParameters = new List<string> { " " };
                
                // The null-conditional steps let a missing parent, parameter list or inner list
                // leave only the blank entry.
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
            // Compared, ignoring case, with descriptor member names, which are the second
            // attribute argument, not field names. 'sValidFrom' and 'SVALIDFROM' both match, while
            // 'sLicenseCategory' and 'LicenseType' do not.
            if (string.Equals(sPropertyName, "CustomerDataBaseId", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(sPropertyName, "sValidFrom", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(sPropertyName, "sValidTo", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(sPropertyName, "sDuration", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(sPropertyName, "SerialNumber", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(sPropertyName, "sLicRefreshFrequency", StringComparison.OrdinalIgnoreCase)
                )
            {
                return true;
            }
            return false;
        }
    }
}
