/*
 * Describes a workspace-based configuration entry for the property grid: the template maps
 * workspace ID, configuration text, priority and tech info to grid rows, and the descriptor hides
 * or guards some of them.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

#pragma warning disable CS8618
namespace ZendeLin
{
    public class DefConfigTemplate
    {
        [AlfaDMember("Workspace", nameof(DefConfig.ID), IsReadOnly = true)]
        public string wsid;

        [AlfaDMember("Configuration", nameof(DefConfig.Config_Design), IsEditable = false,
                 DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string cnfg;

        [AlfaDMember("Priority", nameof(DefConfig.Priority), IsEditable = true)]
        public int prio;

        /// <summary>
        /// Tech info is read-only in expanded editing and is laid out with the IxviDexInfoTemplate
        /// design template.
        /// </summary>
        [AlfaDMember("Tech Info", nameof(DefConfig.TechInfo), EditInExpand = ExpandEditModes.ReadOnly,
                 DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin")]
        public int techInfo;
    }

    #region Descriptors

    public class DefConfigDescriptor : AlfaObjDescriptor
    {
        public DefConfigDescriptor(IAlfaPropertyGrid aGrid,
                 IDefMultipleConfigurable anOwner, DefConfig anObj)
            : base(aGrid, anObj, "Workspace-based Configuration",
                  "ZendeLin.DefConfigTemplate,ZendeLin")
        {
            // The entry whose ID is "Custom" has its Priority row hidden.
            if (anObj.ID == "Custom")
            {
                this.SetMemberVisible("Priority", false);
            }
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // The configuration text is shown in a text editor, but any attempt to change it
            // throws with the localized display name; every other member goes through the base
            // change logic.
            if (md.Name.Equals(nameof(DefConfig.Config_Design)))
            {
                // Cannot chnage member
                throw new Exception(string.Format(Tr.Translate("Member '{0}' cannot be changed."), md.DisplayName));
            }

            return base.ChangeMember(md, aVal);
        }
    }
    #endregion
}
