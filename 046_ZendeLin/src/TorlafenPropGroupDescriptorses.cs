/*
 * Describes the grid entries for a property group and provides the descriptor that edits it. The
 * descriptor checks a new name through the class-model design manager. After the base
 * implementation accepts a change, it marks both the Expand manager and the design manager as
 * changed.
 */
using System;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using PrideRen;
using AlfaCore.ClassModelDefs;
namespace ZendeLin
{
    /// <summary>
    /// Template named by type string in AlfaPropGroupDescriptor's base call.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaPropGroupTemplate
    {
        /// <summary>
        /// Name is the member that AlfaPropGroupDescriptor.ChangeMember checks with
        /// CheckPropGroupName.
        /// </summary>
        [AlfaDMemberAttribute("Name","Name", EditInExpand=ExpandEditModes.All,
                    Description = "Specifies a name for the property group. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public string name = null;

        [AlfaDMemberAttribute("Caption","Caption_Design", EditInExpand = ExpandEditModes.All, 
                    Description = "Specifies a caption for the property group.")]
        public string caption = null;

        /// <summary>
        /// Edited through its own nested template named by DesignTemplate rather than as a plain
        /// int.
        /// </summary>
        [AlfaDMemberAttribute("Tech Info","TechInfo", EditInExpand = ExpandEditModes.All,
                        DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
                        Description = "Contains technical information about the implementation.")]
        public int techInfo;


        [AlfaDMemberAttribute("Accessibility", "Accessibility",
                        Description = "Specifies to what extent the enumeration can be modified.")]
        public AlfaAccessibility accessibility;

        [AlfaDMemberAttribute("Visibility", "Visibility",
                        Description = "Specifies whether the enumeration is visible in Briritor Expand.")]
        public Visibility visibility;
    }


    public class AlfaPropGroupDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Design manager passed in by the caller; it runs the name check and receives the change
        /// flag.
        /// </summary>
        private AlfaClassModelDesignManager mmm;

        #region Constructors
        public AlfaPropGroupDescriptor(IAlfaPropertyGrid aGrid, AlfaPropertyGroup anPropGrp,
                                        AlfaClassModelDesignManager aMmm)
            : base(aGrid, anPropGrp, "Property Group", "ZendeLin.AlfaPropGroupTemplate,ZendeLin")
        {
            mmm = aMmm;
        }
        #endregion Constructors

        #region MD

        /// <summary>
        /// Checks names before storing, then sets the change flags only when the base accepts the
        /// value.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
        {
            // Runs before the base stores the value, so the check sees the proposed name rather
            // than the current one.
            if (md.Name == "Name")
                mmm.CheckPropGroupName((string)aVal);

            if (!base.ChangeMember(md, aVal))
                return false;
            // Reached only when the base returns true, so a rejected change leaves both flags as
            // they were.
            ms.ExpandManager.Changed = true;
            mmm.PropertyGroupChanged = true;
            return true;
        }
        #endregion MD
    }
}
