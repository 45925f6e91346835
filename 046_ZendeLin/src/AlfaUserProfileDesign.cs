/*
 * Declares property-grid design templates for profile menu items and user profiles, plus a
 * descriptor that lets a grid edit one ProfileMenuItem against its owning AlfaUserProfile. The
 * template classes only carry attributes: each field's AlfaDMember gives a display caption, then
 * the member name the descriptor matches on, with editing flags, grouping and help text. The
 * descriptor's base call binds the menu item to ProfileMenuItemTemplate by its assembly-qualified
 * type string. It chooses which members are visible once, in its constructor. After that it
 * supplies dropdown lists for TargetType_Design and Target, turns picked descriptions back into
 * enum names, and moves sub-item arrays to and from the collection editor, with the item's
 * TargetType deciding what Target may hold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Globalization;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.Design;
using AlfaCore.DataWorkbench;
using PrideRen;
using MibeNor;
using Designers = AlfaCore.Design.ExpandModule.Designers;

namespace ZendeLin
{
    /// <summary>
    /// Holds no logic; the grid reads the attributes to build menu item rows, and a field's own
    /// name need not match the member name given as the second AlfaDMember argument.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class ProfileMenuItemTemplate
    {
        [AlfaDMember("Caption", "Caption",
            Description = "Specifies the caption of the menu item displayed in the solution interface.")]
        public string caption;

        /// <summary>
        /// HasConverter with IsEditable false leaves the value list from
        /// ProfileMenuItemDescriptor.GetMemberCollection as the way to set Target.
        /// </summary>
        [AlfaDMember("Target", "Target", HasConverter = true, IsEditable = false,
            Description = "Specifies the functionality that is accessible via the menu item.")]
        public string target;

        /// <summary>
        /// Binds to the member TargetType_Design rather than TargetType, and the descriptor matches
        /// on that name to offer descriptions and store enum names.
        /// </summary>
        [AlfaDMember("Target Type", "TargetType_Design", HasConverter = true, IsEditable = false,
            Description = "Specifies the functionality type that is accessible via the menu item.")]
        public string targetType;

        [AlfaDMember("Arguments", "Arguments", IsEditable = true,
            Description = "For Briritor only. This information should not be edited.")]
        public string parameters;

        /// <summary>
        /// The collection editor for this member goes through GetObjectsForCollectionEditor and
        /// SetObjectsFromCollectionEditor in the descriptor.
        /// </summary>
        [AlfaDMember("Sub-Items", "Items", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor,
            Description = "Specifies the sequence of the menu items displayed in the solution interface.")]
        public ProfileMenuItemArray items;

        [AlfaDMember("Icon", "Icon", EditInExpand = ExpandEditModes.ReadOnly,
            DesignEditorType = AlfaPropGridEditorTypes.AlfaObjRefEdit,
            Description = "Specifies the icon for the menu item.")]
        public string icon;

        /// <summary>
        /// DesignTemplate names a nested template by type string, so the grid shows this int
        /// through that template.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly,
            DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
            Description = "For Briritor only. This information should not be edited.", Group = "Expert")]
        public int techInfo;

        [AlfaDMember("Visibility Conditions", "VisibilityConditions", Group = "Conditions",
            DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "")]
        public ExecutionObjectUseArray VisibilityConditions;
    }

    /// <summary>
    /// Adapts one ProfileMenuItem to the grid, keeping the item and its profile so value lists and
    /// conversions can read the item's current Type, TargetType and Items.
    /// </summary>
    public class ProfileMenuItemDescriptor : AlfaObjDescriptor
    {
        private ProfileMenuItem menuItem;
        /// <summary>
        /// Used only to build the target type list through GetTargetTypes_Design.
        /// </summary>
        private AlfaUserProfile profile;

        /// <summary>
        /// Visibility is fixed here from the item's state when the descriptor is built, so a later
        /// change to Type or Items does not show or hide rows until a new descriptor exists.
        /// Example: an Item with two sub-items shows Caption, Icon and Items and hides
        /// TargetType_Design, Target and Arguments; a Separator hides Caption and Icon, and because
        /// every other rule needs Type Item, it shows none of the six.
        /// </summary>
        public ProfileMenuItemDescriptor(IAlfaPropertyGrid aGrid, ProfileMenuItem anItem, AlfaUserProfile aProfile) :
            base(aGrid, anItem, "Profile Menu Item", "ZendeLin.ProfileMenuItemTemplate,ZendeLin")
        {
            menuItem = anItem;
            profile = aProfile;
            
            SetMemberVisible("Caption", menuItem.Type != ProfileMenuItem.Types.Separator);
            SetMemberVisible("Icon", menuItem.Type != ProfileMenuItem.Types.Separator);
            // Target, its type and its arguments are shown only for a leaf Item, one with no
            // sub-items.
            SetMemberVisible("TargetType_Design", menuItem.Type == ProfileMenuItem.Types.Item && menuItem.Items.Count == 0);
            SetMemberVisible("Target", menuItem.Type == ProfileMenuItem.Types.Item && menuItem.Items.Count == 0);
            SetMemberVisible("Arguments", menuItem.Type == ProfileMenuItem.Types.Item && menuItem.Items.Count == 0);
            SetMemberVisible("Items", menuItem.Type == ProfileMenuItem.Types.Item && menuItem.Items.Count > 0);
        }
        
        /// <summary>
        /// The raw value is applied first, and a false result from the base ends the call. For the
        /// type member, Target is cleared and the chosen description is reapplied as the enum name
        /// whose GetDescription matches it. When the type is ExpandDesigner, a Target description
        /// is reapplied as the matching Designers name. Any value with no match stays as first
        /// applied.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (!base.ChangeMember(md, aVal))
                return false;

            if (md.Name == "TargetType_Design")
            {
                // Clearing Target on a type change keeps a target picked for the old type from
                // being read against the new one.
                menuItem.Target = "";
                foreach (AlfaViewType q in Enum.GetValues(typeof(AlfaViewType)))
                    if (q.GetDescription() == aVal as string) 
                        return base.ChangeMember(md, q.ToString());
            }

            // The check reads the TargetType already stored, so designer names are converted only
            // once the type has been set to ExpandDesigner.
            if (md.Name == "Target" && menuItem.TargetType == AlfaViewType.ExpandDesigner)
            {
                foreach (Designers d in Enum.GetValues(typeof(Designers)))
                    if (d.GetDescription() == aVal as string)
                        return base.ChangeMember(md, d.ToString());
            }
            
            return base.ChangeMember(md, aVal);
        }

        /// <summary>
        /// Both dropdown members report a value list so the grid asks GetMemberCollection for their
        /// entries.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "TargetType_Design")
                return true;
            if (md.Name == "Target")
                return true;
            
            return base.HasMemberCollection(md);
        }
        /// <summary>
        /// The type list is marked exclusive and Target is not, so for Target the grid may take
        /// values beyond the offered names.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "TargetType_Design")
                return true;
            if (md.Name == "Target")
                return false;
            
            return base.IsMemberCollectionExclusive(md);
        }
        /// <summary>
        /// For Target, a stored Designers enum name under ExpandDesigner is shown as its
        /// description, the reverse of the mapping in ChangeMember. Example: a Target that parses
        /// as a Designers value shows that value's GetDescription text. Any other Target, including
        /// an undefined one or one that fails to parse, shows as stored. True is returned for
        /// Target either way, so the base is not asked.
        /// </summary>
        public override bool GetDisplayMemberValue(AlfaObjPropDescriptor pd, object val, out object displayVal)
        {
            if (menuItem != null && pd.Name == "Target")
            {
                Designers des;
                if (menuItem.TargetType == AlfaViewType.ExpandDesigner && QuanoLix.Utilities.StringExtensions.IsDefined(menuItem.Target) && 
                    Enum.TryParse(menuItem.Target, out des))
                {
                    displayVal = ((Designers)des).GetDescription();
                }
                else
                {
                    displayVal = menuItem.Target;
                }

                return true;
            }
            return base.GetDisplayMemberValue(pd, val, out displayVal);
        }
        
        /// <summary>
        /// The Target list depends on the current TargetType and is built from the collections for
        /// that type; the type list comes from the menu item itself with the profile passed in.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "TargetType_Design")
                return new TypeConverter.StandardValuesCollection(menuItem.GetTargetTypes_Design(profile));

            if (md.Name == "Target")
            {
                AlfaStrArray targets = new AlfaStrArray();
                switch (menuItem.TargetType)
                {
                    case AlfaViewType.BusinessFunction:
                        foreach (AlfaBFunction bf in ms.ViewManager.BusinessFunctions)
                            targets.Add(bf.Name);
                        break;
                    case AlfaViewType.Report:
                        foreach (AlfaReport rep in ms.ReportManager.Reports)
                            targets.Add(rep.Name);
                        break;
                    case AlfaViewType.DataWorkbench:
                        foreach (DataWorkbenchDef wb in ms.DataWorkbenchManager.DataWorkbenches)
                            targets.Add(wb.Name);
                        break;
                    case AlfaViewType.ObjectView:
                        // Views that have any base classes are left out, so only views with no
                        // base appear.
                        foreach (AlfaViewDef view in ms.ViewManager.Views.Where(vitm => !vitm.BaseClasses.Any()))
                            targets.Add(view.Name);
                        break;
                    // Both guide page types offer the same object view names.
                    case AlfaViewType.GuidePage:
                    case AlfaViewType.GuidePageView:
                        foreach (AlfaObjectViewDef view in ms.ViewManager.ObjectViews)
                            targets.Add(view.Name);
                        break;
                    // Designer targets return the item's own designer list straight away, so it
                    // skips the sorting and the blank entry added below.
                    case AlfaViewType.ExpandDesigner:
                        return new TypeConverter.StandardValuesCollection(menuItem.GetTargetDesigner_Design());
                }

                // Sorting first and then inserting an empty string at index 0 puts a blank choice
                // at the top for clearing Target. Example: reports B and A give "", A, B. A
                // TargetType with no case here yields a list holding only "".
                targets.Sort();
                targets.AddAt("", 0);
                return new TypeConverter.StandardValuesCollection(targets);
            }

            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// The Items list itself is handed to the editor, while any other member gets an empty
        /// string array.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            if (pd.Name == "Items")
            {
                return menuItem.Items;
            }
            return new AlfaStrArray();
        }

        public override object ConvertMemberFrom(AlfaMemberDescriptor md, CultureInfo ci, object val)
        {
            return base.ConvertMemberFrom(md, ci, val);
        }

        /// <summary>
        /// Builds a new array from the editor's result so the member receives a
        /// ProfileMenuItemArray; the cast throws InvalidCastException if an entry is not a
        /// ProfileMenuItem. Members other than Items get null.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "Items")
            {
                ProfileMenuItemArray aResCol = new ProfileMenuItemArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    aResCol.Add((ProfileMenuItem)resArray[i]);
                }
                return aResCol;
            }

            return null;
        }
    }

    /// <summary>
    /// Declares the user profile's grid members the same way as the menu item template; most are
    /// read-only in Expand through EditInExpand, and some have ShowInExpand set to hide or show
    /// them there.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaUserProfileTemplate
    {
        [AlfaDMember("Name", "Name", EditInExpand = ExpandEditModes.ReadOnly,
            Description =
                "Specifies a unique name for the user profile. The name may not have more than 64 characters, begin with an empty space, or include the following characters: < > / \\ ? = * |")]
        public string name;

        [AlfaDMember("Active", "Active", ShowInExpand = false,
            Description = "Specifies whether the user profile is activated.")]
        public bool bActive;

        [AlfaDMember("Description", "Description", EditInExpand = ExpandEditModes.ReadOnly,
            DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string description;

        [AlfaDMember("Standard Context-Sensitive Help Index", "HelpIndex",
            EditInExpand = ExpandEditModes.ReadOnly, Group = "Custom Help")]
        public int helpIndex;

        [AlfaDMember("Custom Context-Sensitive Help URL", "CustomHelpIndex",
            EditInExpand = ExpandEditModes.ReadOnly, Group = "Custom Help")]
        public int customHelpIndex;

        [AlfaDMember("Automated Assistant URL", "AutomatedHelpIndex", EditInExpand = ExpandEditModes.ReadOnly, Group = "Custom Help",
            Description = "Enter an external URL to configure the automated online Help for the object. For example http://urlname/main.html.")]
        public int automatedHelpIndex;

        [AlfaDMember("Automated Assistant Enabled", "AutomatedHelpEnabled", ShowInExpand = true,
            EditInExpand = ExpandEditModes.ReadOnly, Group = "Custom Help",
            Description = "Activates the automated help functionality for the user profile.")]
        public bool bAutomatedHelpEnabled;

        [AlfaDMember("Enable Feedback for View", "EnableCheckFeedbackSameObject", ShowInExpand = true,
            EditInExpand = ExpandEditModes.ReadOnly,
            Description = "Activates the functionality to check the feedback submitted for view for the user profile.")]
        public bool bEnableCheckFeedbackSameObject;

        [AlfaDMember("Enable FAQ Bot", "HelpBotEnabled", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly,
            Description = "Activates the user's FAQ Bot functionality for the user profile.")]
        public bool bHelpBotEnabled;

        [AlfaDMember("Enable Feedback Bot", "FeedbackBotEnabled", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly,
            Description = "Activates the Feedback Bot functionality for the user profile.")]
        public bool bFaqBotEnabled;

        [AlfaDMember("Standard Context-Sensitive Help Visible", "StandardHelpVisible",
            EditInExpand = ExpandEditModes.ReadOnly, Group = "Custom Help")]
        public bool standardHelpVisible;

        [AlfaDMember("Type", "Type", EditInExpand = ExpandEditModes.ReadOnly,
            Description = "Specifies the access permissions for the user profile.")]
        public string type;

        /// <summary>
        /// Flagged as neither editable nor shown in Expand, so the grid displays this value but
        /// does not change it.
        /// </summary>
        [AlfaDMember("User Activity Type", "UserActivityType", ShowInExpand = false, IsEditable = false, IsReadOnly = true)]
        public FunctionUsageType uaType;

        [AlfaDMember("Device Type", "ApplicableType", EditInExpand = ExpandEditModes.ReadOnly)]
        public AlfaUserProfile.ApplicableTypes appType;

        /// <summary>
        /// The rule in the description text, True only with Type ReadOnly, is not enforced by this
        /// template.
        /// </summary>
        [AlfaDMember("Use for Anonymous Users", "Anonymous", EditInExpand = ExpandEditModes.ReadOnly,
            Description =
                "Specifies the user profile as the default profile for anonymous users to access the solution with. The value True can only be set if the Type attribute is set to ReadOnly.")]
        public bool bAnonymous;

        [AlfaDMember("View Scheme", "ViewScheme", HasConverter = true,
            EditInExpand = ExpandEditModes.ReadOnly, IsEditable = false,
            Description = "Specifies the view scheme assigned to the user profile.")]
        public string viewScheme;

        [AlfaDMember("Guide Page", "GuidePage", HasConverter = true,
            EditInExpand = ExpandEditModes.ReadOnly,
            Description = "Specifies the navigation page that should be implemented as the solution start page.")]
        public string guidePage;

        /// <summary>
        /// Holds the same ProfileMenuItemArray type that the menu item descriptor edits per item as
        /// sub-items.
        /// </summary>
        [AlfaDMember("Menu Items", "MenuItems", EditInExpand = ExpandEditModes.ReadOnly,
            DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor,
            Description =
                "Specifies the sequence of the menu items in the menu bar of the solution interface. The menu items will be only shown if the Guide Page attribute is empty.")]
        public ProfileMenuItemArray menuItems;

        [AlfaDMember("Classes for New-Menu", "NewMenuClasses", EditInExpand = ExpandEditModes.ReadOnly,
            DesignEditorType = AlfaPropGridEditorTypes.ViewSourceEditor, Description = "")]
        public AlfaStrArray newMenuClasses;

        [AlfaDMember("Workflow Template", "Workflow", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly,
            Description = "Specifies the workflow template for the self administration capability.")]
        public string workflow;

        [AlfaDMember("Enable User Self-Administration", "SelfAdmin", ShowInExpand = true,
            Description = "Activates the self administration capability for the user profile.")]
        public bool bSelfAdmin;

        [AlfaDMember("Is Administrative User Profile", "IsAdmin", ShowInExpand = true, Description = "")]
        public bool bAdmin;

        [AlfaDMember("Is Expand Profile", "IsExpand", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public bool bExpand;

        /// <summary>
        /// The field name differs from its member name GuiSchemeName; the grid binds by the member
        /// name.
        /// </summary>
        [AlfaDMember("GUI Scheme", "GuiSchemeName", IsEditable = false, HasConverter = true, 
            EditInExpand = ExpandEditModes.ReadOnly,
            Description =
                "Specifies the GUI scheme implemented for the user profile. The default GUI scheme will be used if no GUI scheme is specified.")]
        public string reportName;

        [AlfaDMember("Allowed Guide Views", "AllowedGuideViews", IsEditable = false,
            DesignEditorType = AlfaPropGridEditorTypes.ViewSourceEditor,
            Description = "Specify guide views the user is allowed to navigate to.")]
        public AlfaStrArray allowedGuideViews;

        [AlfaDMember("Use WAI-ARIA", "UseAria", ShowInExpand = true,
            Description =
                "Specifies if WAI-ARIA specification for sight-impaired persons should be used when generating the application's HTML.")]
        public bool bUseAria;
        
        /// <summary>
        /// Like the other HasConverter members marked IsEditable false, its value comes from a list
        /// supplied by converter support outside this template.
        /// </summary>
        [AlfaDMember("Workflow Activities Explorer", "WfActivitiesExplorer", Group = "Workflow Activity Links",
            IsEditable = false, HasConverter = true,
            Description = "Specify the custom explorer to use for the user's workflow activities. Leave this field blank to use the standard functionality.")]
        public string WfActivitiesExplorer;

        [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly,
            DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
            Description = "For Briritor only. This information should not be edited.", Group = "Expert")]
        public int techInfo;
        
        /// <summary>
        /// The four Content Area flags share one group and are all shown in Expand.
        /// </summary>
        [AlfaDMember("Enable Add Content to Page", "EnablePageAddContent", Group = "Content Area", ShowInExpand = true,
            Description = "")]
        public bool EnablePageAddContent;

        [AlfaDMember("Enable End User Created Pages", "EnableCreatedPages", Group = "Content Area", ShowInExpand = true,
            Description = "")]
        public bool EnableCreatedPages;

        [AlfaDMember("Enable Hide Button on Contents Items", "EnableCIHideButton", Group = "Content Area",
            ShowInExpand = true, Description = "")]
        public bool EnableCIHideButton;

        [AlfaDMember("Allow Moving Content Page Items", "EnableCIMove", Group = "Content Area", ShowInExpand = true, Description = "")]
        public bool EnableCIMove;
    }
}
