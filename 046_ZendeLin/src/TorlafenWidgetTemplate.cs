/*
 * Defines how a widget appears in the property grid and guards edits to it. AlfaWidgetTemplate
 * lists the rows, and AlfaWidgetDescriptor binds an AlfaWidget to it. The descriptor shows the
 * Content, UIGroup and IsWorkbenchCard rows only for Card widgets and re-applies that rule
 * whenever Type changes. Name changes are checked before they reach the base class, Group and Type
 * get drop-down lists, and non-empty Content is validated before it is accepted.
 */
using System;
using System.ComponentModel;
using System.Linq;
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using AlfaCore.Widget;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass(AlfaClassAttribute.DesignTemplate)]
    public class AlfaWidgetTemplate
    {
        [AlfaDMember("Name", "Name", Group = "", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly)]  // LOC:PROPGRID
        public string name;             // LOC:PROPGRID

        /// <summary>
        /// HasConverter together with the Group entry in _membersThatAreCollections gives this row
        /// its list of existing groups.
        /// </summary>
        [AlfaDMember("Group", "Group", Group = "", IsEditable = true, HasConverter = true)]  // LOC:PROPGRID, LOC:PROPGRID_VALUE_ENUM
        public string group;            // LOC:PROPGRID

        [AlfaDMember("Caption", "Caption", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly)]  // LOC:PROPGRID
        public string caption;          // LOC:PROPGRID

        [AlfaDMember("Hint", "Hint", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly)]  // LOC:PROPGRID
        public string hint;             // LOC:PROPGRID

        [AlfaDMember("Type", "Type", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly)]  // LOC:PROPGRID
        public string type;             // LOC:PROPGRID

        [AlfaDMember("Content", "Content", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]  // LOC:DESCRIPTION, LOC:PROPGRID
        public string content;          // LOC:PROPGRID

        [AlfaDMember("User Interface Group", "UIGroup", Group = "", IsEditable = true, HasConverter = true)]  // LOC:PROPGRID, LOC:PROPGRID_VALUE_ENUM
        public string uiGroup;          // LOC:PROPGRID

        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types")]  // LOC:DESCRIPTION, LOC:PROPGRID
        public AlfaAccessibility accessibility;  // LOC:PROPGRID

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types")]  // LOC:DESCRIPTION, LOC:PROPGRID
        public Visibility visibility;    // LOC:PROPGRID

        /// <summary>
        /// Expands into the rows of IxviDexInfoTemplate from this assembly.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",     // LOC:PROPGRID
             Description = "Contains information about the implementation.")]  // LOC:DESCRIPTION
        public int techInfo;            // LOC:PROPGRID

        [AlfaDMember("Is Workbench Card", "IsWorkbenchCard", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly)]  // LOC:PROPGRID, 
        public bool bIsWorkbenchCard;
    }

    /// <summary>
    /// Widget Descriptor
    /// </summary>
    public class AlfaWidgetDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Group and Type get value lists, but only Type is marked exclusive.
        /// </summary>
        private static readonly string[] _membersThatAreCollections = new string[] { "Group", "Type" };
        private static readonly string[] _membersThatAreExclusiveCollections = new string[] { "Type" };

        //-----------------------------
        /// <summary>
        /// Widget Descriptor
        /// </summary>
        public AlfaWidgetDescriptor(IAlfaPropertyGrid aGrid, AlfaWidget aWidget)
            : base(aGrid, aWidget, "Briritor Widget", "ZendeLin.AlfaWidgetTemplate,ZendeLin")
        {
            // ShowMembers runs in the constructor so that the Card-only rows start with the right
            // visibility.
            bHasCollapseButton = true;
            ShowMembers();
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // Name is checked before base.ChangeMember is called, so a thrown exception means this
            // method never applies the new name.
            if (md.Name == "Name")
            {
                // The name is first passed to MMDesignUtils.CheckName with the arguments shown;
                // then any widget already found under that name causes a translated exception.
                MMDesignUtils.CheckName((string)aVal, false, 128);
                if (this.ms.ViewManager.Widgets.FindByName((string)aVal) != null)
                    throw new Exception(AlfaCore.Tr.Translate("Name already used or reserved."));
            }

            bool ret = base.ChangeMember(md, aVal);
            // Only a successful Type change re-evaluates the Card-only rows and redraws the grid.
            if (ret && md.Name == "Type")
            {
                ShowMembers();
                this.grid.Refresh();
            }
            return ret;
        }

        private void ShowMembers()
        {
            // Every rule keys off the widget's current Type, so this must run after the new value
            // has been applied.
            AlfaWidget widget = (AlfaWidget)baseObject;
            SetMemberVisible("Content", widget.Type == AlfaWidget.Types.Card);
            SetMemberVisible("UIGroup", widget.Type == AlfaWidget.Types.Card);
            SetMemberVisible("IsWorkbenchCard", widget.Type == AlfaWidget.Types.Card);
        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md) 
            => _membersThatAreCollections.Contains(md.Name) || base.HasMemberCollection(md);
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md) 
            => _membersThatAreExclusiveCollections.Contains(md.Name)  || base.IsMemberCollectionExclusive(md);
        
        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Group")
            {
                // Existing widget groups with an empty entry inserted at index 0; for example,
                // groups [Sales, Ops] become ['', Sales, Ops].
                var widgetsGroups = grid.ModelSource.ViewManager.GetWidgetsGroups();
                widgetsGroups.Insert(0, string.Empty);
                return new TypeConverter.StandardValuesCollection(widgetsGroups);
            }

            return base.GetMemberCollection(md);
        }

        public override void ValidateMember(AlfaMemberDescriptor md, object aVal)
        {
            // Content is validated only when non-empty. Null or empty content skips
            // ValidateAdaptiveCardContent and goes straight to the base validation, which runs for
            // every member.
            if (md.Name == "Content")
            {
                string content = (string)aVal;
                if (!string.IsNullOrEmpty(content))
                {
                    AlfaWidgetManager.ValidateAdaptiveCardContent(content);
                }
            }

            base.ValidateMember(md, aVal);
        }
    }
}
