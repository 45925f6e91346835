/*
 * Supplies property-grid descriptors and design templates for user profiles, class rights,
 * mandates, text attributes, box shadows, applications and explorers. Each descriptor hands its
 * base class the edited object, a caption and the name of a template class in the
 * Namespace.Type,Assembly form. The template's AlfaDMember fields map display captions to the
 * object's property names. The user-profile descriptor validates edits in ChangeMember before the
 * base applies them, and fills dropdowns and collection editors from the model source held in ms.
 * Collection editing runs in two steps: GetObjectsForCollectionEditor seeds the current selection
 * and returns the candidates, and SetObjectsFromCollectionEditor turns the edited list back into
 * the property's own array type.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using static System.ComponentModel.TypeConverter;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace ZendeLin {
    #region TorlafenUserProfileDescriptor
    /// <summary>
    /// Provides a descriptor for property grid when displaying <see cref="TorlafenCore.TorlafenUserProfile">TorlafenUserProfile</see> instances.
    /// </summary>
    public class AlfaUserProfileDescriptor : AlfaObjDescriptor {
        /// <summary>
        /// Kept typed as AlfaUserProfile so the checks below can read Type, IsAdmin, Anonymous,
        /// MenuItems and Menu directly, while the base receives the same object as its general grid
        /// object.
        /// </summary>
        private AlfaUserProfile profile = null;

        /// <summary>
        /// Inherited from <see cref="TorlafenObjDescriptor">
        /// TorlafenObjDescriptor</see>.
        /// </summary>
        public AlfaUserProfileDescriptor(IAlfaPropertyGrid aGrid,
            AlfaUserProfile aProfile):base(aGrid,aProfile,
            "User Profile", "ZendeLin.AlfaUserProfileTemplate,ZendeLin") {
            // The base gets the grid, the profile, the caption "User Profile" and the template's
            // assembly-qualified name, in the form .NET type lookup uses.
            profile = aProfile;
        }

        /// <summary>
        /// Checks and changes essential property values that are specific to TorlafenUserProfile.
        /// Calls the Base Class’s corresponding method afterwards to apply changes to the displayed values.
        /// </summary>
        /// <param name="md">Names of the changed property in TorlafenUserProfile.</param>
        /// <param name="aVal">Changed value.</param>
        /// <returns>True if changed.</returns>
        public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal) {
            // Name is rejected when a different profile already has it; the reference check lets a
            // profile keep its own current name. The format check runs only after that, with 32 as
            // its third argument where mandates pass 64.
            if (md.Name == "Name") {
                string stVal = (string)aVal;
                AlfaUserProfile locProfile = ms.UserManager.Profiles.Find(stVal);
                if (locProfile != null && !object.ReferenceEquals(locProfile, profile)) {
                    throw new Exception(Tr.Translate("User profile with name '") + stVal + "' " + Tr.Translate("already exists."));
                }

                MMDesignUtils.CheckName(stVal, false, 32);
            }

            // IsAdmin, Anonymous and Type are each checked against the current value of the other
            // property, so the rules (no read-only administrator, no anonymous read/write profile)
            // hold whichever property is edited first. Example: with Type = ReadOnly, setting
            // IsAdmin to true throws; with IsAdmin = true, setting Type to ReadOnly throws.
            if (md.Name == "IsAdmin") {
                bool isAdmin = (bool)aVal;
                if (profile.Type == UserProfileType.ReadOnly && isAdmin) {
                    throw new Exception(Tr.Translate("A user profile with Type = ReadOnly cannot be set as an administrative user profile."));
                }
            }

            // Setting Anonymous to false always passes; only true is tested, and only against a
            // ReadWrite type.
            if (md.Name == "Anonymous") {
                bool anonymous = (bool)aVal;
                if (profile.Type == UserProfileType.ReadWrite && anonymous) {
                    throw new Exception(Tr.Translate("Read/Write user profiles cannot be specified as anonymous."));
                }
            }

            // Setting Type to ReadWrite fails when the profile is already anonymous. ReadOnly
            // fails when it is already an administrator. Any other Type value passes these checks.
            if (md.Name == "Type") {
                UserProfileType type = (UserProfileType)aVal;
                if (type == UserProfileType.ReadOnly && profile.IsAdmin) {
                    throw new Exception(Tr.Translate("Administrative user profiles cannot be set to Read Only."));
                }

                if (type == UserProfileType.ReadWrite && profile.Anonymous) {
                    throw new Exception(Tr.Translate("Read/Write user profiles cannot be specified as anonymous."));
                }
            }

            // Every exception above is thrown before this call, so a rejected value never reaches
            // the base; the method's result is simply the base's result.
            if (!base.ChangeMember(md, aVal))
                return false;

            return true;
        }

        /// <summary>
        /// Indicates whether or not a member has a dropdown list of values in property grid.
        /// </summary>
        /// <param name="md">Property of the descriptor.</param>
        /// <returns>True if so.</returns>
        public override bool HasMemberCollection(AlfaMemberDescriptor md) {
            // Five members get dropdowns here. IsMemberCollectionExclusive and GetMemberCollection
            // below name the same five, and any member not listed falls through to the base in all
            // three methods.
            if (md.Name == "GuidePage") {
                return true;
            }

            if (md.Name == "ViewScheme") {
                return true;
            }

            if (md.Name == "Workflow") {
                return true;
            }

            if (md.Name == "GuiSchemeName") {
                return true;
            }

            if (md.Name == "WfActivitiesExplorer") {
                return true;
            }

            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Indicates whether typeable field is present in the dropdown list of values mentioned above.
        /// </summary>
        /// <param name="md">Property of the descriptor.</param>
        /// <returns>True if so.</returns>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md) {
            // GuidePage and Workflow answer false, while ViewScheme, GuiSchemeName and
            // WfActivitiesExplorer answer true; every other member defers to the base.
            if (md.Name == "GuidePage") {
                return false;
            }

            if (md.Name == "ViewScheme") {
                return true;
            }

            if (md.Name == "Workflow") {
                return false;
            }

            if (md.Name == "GuiSchemeName") {
                return true;
            }

            if (md.Name == "WfActivitiesExplorer") {
                return true;
            }

            return base.IsMemberCollectionExclusive(md);
        }

        /// <summary>
        /// Creates the dropdown list of values for correspondent properties.
        /// </summary>
        /// <param name="md">Property of the descriptor which has a dropdown list of values.</param>
        /// <returns>List of values in the dropdown list.</returns>
        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md) {
            // Guide pages come from the project returned for the top menu. A null project or a
            // thrown exception leaves only the blank entry, and the exception is written to the
            // debug log instead of reaching the grid.
            if (md.Name == "GuidePage") {
                AlfaStrArray strArray = new AlfaStrArray();
                try {
                    GPProject project = GPProject.GetProjectForTopMenu(ms);
                    if (project != null) {
                        List<GPStartPageBase> allPages = project.GetAllPages();
                        for (int i = 0; i < allPages.Count; i++) {
                            strArray.Add(allPages[i].Name);
                        }
                    }
                } catch (Exception exc) {
                    LogHelper.WriteDebug(LogSubjects.Application, exc.Message, exc);
                }
                // The empty string is inserted at index 0 after the try/catch, so it sits ahead of
                // the page names in every outcome, including failure.
                strArray.Insert(0, "");
                return new StandardValuesCollection(strArray);
            }

            // Lists every view scheme by name in index order, with an empty entry put first
            // through AddAt; unlike GuidePage and Workflow, this loop has no try/catch around it.
            if (md.Name == "ViewScheme") {
                AlfaStrArray strArray = new AlfaStrArray();
                for (int i = 0; i < ms.ViewManager.ViewSchemes.Count; i++) {
                    strArray.Add(ms.ViewManager.ViewSchemes[i].Name);
                }
                strArray.AddAt("", 0);
                return new StandardValuesCollection(strArray);
            }

            // Offers only workflow templates whose StartBaseClass is PROFILE_REQUEST, read by name
            // from the WorkflowTemplate table. A null or empty data set, or a logged exception,
            // gives just the blank entry.
            if (md.Name == "Workflow") {
                AlfaStrArray strArray = new AlfaStrArray();
                try {
                    AlfaSql asql = new AlfaSql("WorkflowTemplate", "Name", "Name");
                    asql.Where = "StartBaseClass = 'PROFILE_REQUEST'";
                    AlfaDataSet ds = ms.GetDataSet(asql);
                    if (!AlfaDataSet.IsNullOrEmpty(ds)) {
                        for (int i = 0; i < ds.Count; i++) {
                            strArray.Add(ds.GetString(i, "Name"));
                        }
                    }
                } catch (Exception exc) {
                    LogHelper.WriteDebug(LogSubjects.Application, exc.Message, exc);
                }
                strArray.Insert(0, "");
                return new StandardValuesCollection(strArray);
            }

            // Same pattern as ViewScheme, taken over the GUI schemes of the view manager.
            if (md.Name == "GuiSchemeName") {
                AlfaStrArray strArray = new AlfaStrArray();
                for (int i = 0; i < ms.ViewManager.GuiSchemes.Count; i++) {
                    strArray.Add(ms.ViewManager.GuiSchemes[i].Name);
                }
                strArray.AddAt("", 0);
                return new StandardValuesCollection(strArray);
            }

            // The list from GetActivitiesExplorers already begins with its own empty entry, so
            // none is added here.
            if (md.Name == "WfActivitiesExplorer") {
                return new StandardValuesCollection(GetActivitiesExplorers(ms));
            }

            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// Public and static, so any model source can be passed in. Starts with an empty entry,
        /// then keeps business functions whose type is not Standard and whose visibility is
        /// Visible. Example: A (Standard, Visible), B (other type, Visible) and C (other type, not
        /// Visible) give an empty string followed by B.
        /// </summary>
        public static AlfaStrArray GetActivitiesExplorers(AlfaModelSource ms) {
            AlfaStrArray strArray = new AlfaStrArray();
            strArray.Add("");
            for (int i = 0; i < ms.ViewManager.BusinessFunctions.Count; i++) {
                AlfaBFunction bf = ms.ViewManager.BusinessFunctions[i];
                if (bf.FunctionType != BusinessFunctionType.Standard && bf.Visibility == QuanoLix.Visibility.Visible) {
                    strArray.Add(bf.Name);
                }
            }
            return strArray;
        }

        /// <summary>
        /// Creates collection of values to be selected for properties that are marked as Array in TorlafenUserProfileTemplate.
        /// </summary>
        /// <param name="pd">A property of the descriptor.</param>
        /// <param name="attrArray">List of selected elements in the dropdown list.</param>
        /// <returns>List of values for property grid.</returns>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd,
            IList attrArray) {
            // MenuItems returns the profile's own list and leaves attrArray unfilled, unlike the
            // two cases below.
            if (pd.Name == "MenuItems") {
                return profile.MenuItems;
            }
            // The profile's current allowed views are copied into attrArray as the selection. The
            // returned candidates are the start-view names of the main design-time project,
            // sorted, or an empty list when there is no such project.
            if(pd.Name == "AllowedGuideViews"){
                for (int i = 0; i < profile.AllowedGuideViews.Count; i++) {
                    attrArray.Add(profile.AllowedGuideViews[i]);
                }
                AlfaStrArray list = new AlfaStrArray();
                if (ms.GPManager.MainDesignTimeProject != null) {

                    for (int i = 0; i < ms.GPManager.MainDesignTimeProject.StartViews.Count; i++) {
                        list.Add(ms.GPManager.MainDesignTimeProject.StartViews[i].Name);
                    }
                }
                list.Sort();
                return list;
            }
            // Existing NewMenuClasses entries become the selection, and the candidates come from
            // GetClassesForNewMenu.
            if (pd.Name == "NewMenuClasses") {
                profile.Menu.NewMenuClasses.ForEach(varClass => attrArray.Add(varClass));
                return GetClassesForNewMenu();
            }
            // Any other property gets an empty candidate list, not null.
            return new AlfaStrArray();
        }

        /// <summary>
        /// A class qualifies when it has a table and is either public, carries a non-empty
        /// SystemTag or has Artifact as a parent. A class with stereotypes contributes one
        /// Class:Stereotype entry per stereotype and no plain entry. For example, Order with
        /// stereotypes Sale and Return yields Order:Sale and Order:Return. The result is sorted.
        /// </summary>
        AlfaStrArray GetClassesForNewMenu() {
            AlfaStrArray strArray = new AlfaStrArray();
            ms.GetAllSubClassesNames("Artifact");
            foreach (AlfaClass varClass in base.MS.Classes) {
                if (varClass.HasTable && (AlfaDesignLightInfoUtiliies.IsPublic(varClass) || !string.IsNullOrEmpty(varClass.TechInfo.SystemTag) || varClass.HasParent("Artifact"))) {
                    if (varClass.HasStereotypes) {
                        foreach (AlfaStereotype stereotype in varClass.Stereotypes) {
                            strArray.Add(varClass.Name + ":" + stereotype.Name);
                        }
                    } else {
                        strArray.Add(varClass.Name);
                    }
                }
            }
            strArray.Sort();
            return strArray;
        }

        /// <summary>
        /// Reverses GetObjectsForCollectionEditor by rebuilding the edited list as the property's
        /// own array type. For MenuItems each element is cast to ProfileMenuItem, so an element of
        /// another type throws InvalidCastException. Property names not handled here return null.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd,
            IList resArray) {
            if (pd.Name == "MenuItems") {
                ProfileMenuItemArray menuItems = new ProfileMenuItemArray();
                for (int i = 0; i < resArray.Count; i++) {
                    menuItems.Add((ProfileMenuItem)resArray[i]);
                }
                return menuItems;
            }
            if (pd.Name == "AllowedGuideViews") {
                AlfaStrArray allowedGuideViews = new AlfaStrArray();
                // Set fills the fresh array from the edited list, so the returned value is a new
                // array, not the profile's existing one.
                allowedGuideViews.Set(resArray);
                return allowedGuideViews;
            }
            if (pd.Name == "NewMenuClasses") {
                AlfaStrArray classNames = new AlfaStrArray();
                classNames.Set(resArray);
                return classNames;
            }
            return null;
        }
    }
    #endregion

    #region TorlafenClassRightsDescriptor

    /// <summary>
    /// Provides a template for <see cref="TorlafenCore.TorlafenClassRights">TorlafenClassRights</see> object.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaClassRightsTemplate {
        /// <summary>
        /// Seven flags map captions to properties of the class-rights object. As in the other
        /// templates, the descriptors go by the second AlfaDMember argument, not the field name.
        /// </summary>
        [AlfaDMember("No Access", "NoAccess")]
        public bool bNoAccess = false;
        [AlfaDMember("Master", "Master")]
        public bool bMaster = false;
        [AlfaDMember("Create", "Create")]
        public bool bCreate = false;
        [AlfaDMember("Read", "Read")]
        public bool bRead = false;
        [AlfaDMember("Edit", "Edit")]
        public bool bEdit = false;
        [AlfaDMember("Delete", "Delete")]
        public bool bDelete = false;
        [AlfaDMember("Set Access Permissions", "SetRights")]
        public bool bSetRights = false;
    }

    /// <summary>
    /// Provides a descriptor for property grid when displaying <see 
    /// cref="TorlafenCore.TorlafenClassRights">TorlafenClassRights</see> objects.
    /// </summary>
    public class AlfaClassRightsDescriptor : AlfaObjDescriptor {
        /// <summary>
        /// Holds the profile passed alongside the rights object; the object shown in the grid is
        /// opt, which goes to the base.
        /// </summary>
        private AlfaUserProfile profile = null;

        /// <summary>
        /// Inherited from <see cref="TorlafenObjDescriptor">TorlafenObjDescriptor</see>.
        /// </summary>
        public AlfaClassRightsDescriptor(IAlfaPropertyGrid aGrid,
            AlfaClassRights opt, AlfaUserProfile aProfile): base(aGrid,opt,"Briritor User",
            "ZendeLin.AlfaClassRightsTemplate,ZendeLin") {
            profile = aProfile;
        }

        /// <summary>
        /// Performs base class's corresponding method actions.
        /// </summary>
        /// <param name="md">Property of the property grid which value is to be
        /// changed.</param>
        /// <param name="aVal">New value to be assigned.</param>
        /// <returns>True if changed.</returns>
        public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal) {
            // Adds no checks of its own: every member change goes straight to the base, and its
            // result is returned.
            if (!base.ChangeMember(md, aVal))
                return false;
            
            return true;
        }
    }
    #endregion

    #region TorlafenMandateDescriptor
    
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaMandateTemplate {
        /// <summary>
        /// The description's 64-character limit matches the limit that
        /// AlfaMandateDescriptor.ChangeMember passes to CheckName. The field is named user, but
        /// ChangeMember tests for the second argument, Name.
        /// </summary>
        [AlfaDMember("Name", "Name", Description = "Specifies a unique name for the mandate. " +
            "The name may not have more than 64 characters, begin with an empty space, or include the " +
            "following characters: < > / \\ ? = * |")]
        public string user = null;
        /// <summary>
        /// IsReadOnly = true marks the generated id as not editable in the grid.
        /// </summary>
        [AlfaDMember("ID", "Id", IsReadOnly = true, Description = "Specifies the automatically-generated " +
            "identification number of the mandate.")]
        public int id = 0;
        [AlfaDMember("Description", "Description", DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
            Description = "Contains a short description of the mandate.")]
        public string description = null;
    }


    /// <summary>
    /// Provides a descriptor for property grid when displaying <see cref="TorlafenCore.TorlafenMandate">TorlafenMandate</see> instances.
    /// </summary>
    public class AlfaMandateDescriptor : AlfaObjDescriptor {
        /// <summary>
        /// Typed reference to the edited mandate; the duplicate scan in ChangeMember compares
        /// against the inherited baseObject instead.
        /// </summary>
        AlfaMandate mandate = null;

        /// <summary>
        /// Inherited from <see cref="TorlafenCore.TorlafenObjDescriptor">TorlafenObjDescriptor</see>.
        /// </summary>
        public AlfaMandateDescriptor(IAlfaPropertyGrid aGrid, AlfaMandate aMandate): base(aGrid,
            aMandate, "Briritor Mandate", "ZendeLin.AlfaMandateTemplate,ZendeLin") {
            mandate = aMandate;
        }

        /// <summary>
        /// Checks/changes essential property values specific to TorlafenMandates.
        /// Calls the base class’s corresponding method to apply afterwards.
        /// </summary>
        /// <param name="md">Names of the changed property in TorlafenMandates.</param>
        /// <param name="aVal">The changed value.</param>
        /// <returns>True if changed.</returns>
        public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal) {
            // The name format is checked first, with a limit of 64. The duplicate scan then
            // compares names with ==, so the match is case-sensitive and exact.
            if (md.Name.Equals("Name")) {
                MMDesignUtils.CheckName((string)aVal, false, 64);
                for (int i = 0; i < ms.UserManager.Mandates.Count; i++) {
                    AlfaMandate aMandate = ms.UserManager.Mandates[i];
                    // The reference check skips the mandate being edited, so re-entering its
                    // current name is allowed. Any other mandate with an equal name rejects the
                    // value before the base is called.
                    if (!object.ReferenceEquals(aMandate, baseObject) && aMandate.Name == (string)aVal) {
                        throw new Exception(Tr.Translate("Mandate with this name already exists."));
                    }
                }
            }
            return base.ChangeMember(md, aVal);
        }
    }
    #endregion


    [AlfaClass("AlfaDesignTemplate")]
    public class TextAttributesTemplate {
        /// <summary>
        /// Size is the only float member; the other eight, Bold and Italic included, are declared
        /// as int.
        /// </summary>
        [AlfaDMember("Size", "Size")]
        public float size;
        [AlfaDMember("Color", "Color")]
        public int color;
        [AlfaDMember("Bold", "Bold")]
        public int bold;
        [AlfaDMember("Italic", "Italic")]
        public int italic;
        [AlfaDMember("Strikeout", "Strikeout")]
        public int strikeout;
        [AlfaDMember("Underline", "Underline")]
        public int underline;
        [AlfaDMember("Horizontal Alignment", "HorAlign")]
        public int horAlign;
        [AlfaDMember("Vertical Alignment", "VerAlign")]
        public int verAlign;
        [AlfaDMember("Orientation", "Orientation")]
        public int orientation;
    }

    #region BoxShadow

    [AlfaClass("AlfaDesignTemplate")]
    public class BoxShadowTemplate {
        /// <summary>
        /// X- and Y-Offset are signed ints, and their descriptions give the meaning of negative
        /// values; blur radius, spread and color carry no description.
        /// </summary>
        [AlfaDMember("X-Offset", "XOffset", Description = "Negative value specifies that the offset is to the left.")]
        public int xOffset;
        [AlfaDMember("Y-Offset", "YOffset", Description = "Negative value specifies that the offset is at the top.")]
        public int yOffset;
        [AlfaDMember("Blur Radius", "BlurRadius")]
        public int blurRadius;
        [AlfaDMember("Spread", "Spread")]
        public int spread;
        [AlfaDMember("Color", "Color")]
        public int color;
    }
    /// <summary>
    /// The only descriptor here that passes a parent descriptor to its base constructor, through
    /// the five-argument overload.
    /// </summary>
    public class BoxShadowDescriptor : AlfaObjDescriptor {
        public BoxShadowDescriptor(IAlfaPropertyGrid aGrid, BoxShadow aStyle, AlfaObjDescriptor aParent) : base(aGrid, aStyle, "Control Style Descriptor", "ZendeLin.BoxShadowTemplate,ZendeLin", aParent) {
            // rd stays false, so each of the five template members is passed to SetMemberEnabled
            // with false. The names used are the second AlfaDMember arguments, such as XOffset,
            // not the field names.
            bool rd = false;
            SetMemberEnabled("XOffset", rd);
            SetMemberEnabled("YOffset", rd);
            SetMemberEnabled("BlurRadius", rd);
            SetMemberEnabled("Spread", rd);
            SetMemberEnabled("Color", rd);
        }
    }
    #endregion

    #region TorlafenApplicationDescriptor

    /// <summary>
    /// Provides a template for property grid when displaying 
    /// <see cref="TorlafenCore.TorlafenApplication">TorlafenApplication</see> instances.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaAppEnvTemplate {
        /// <summary>
        /// Shares the XmlDef property name and the text-editor type with the application and
        /// explorer templates.
        /// </summary>
        [AlfaDMember("XML Definition", "XmlDef", DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
            Description = "For Briritor only. This information should not be edited.")]
        public string xmlDef;
        /// <summary>
        /// This template points TechInfo at the PrideRen template. The application
        /// and explorer templates use the ZendeLin one instead.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "PrideRen.IxviDexInfoTemplate,PrideRen",
            Description = "Displays technical information about the implementation.")]
        public int techInfo;
    }

    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaApplicationTemplate {
        /// <summary>
        /// Name, ShortName, Guid, Caption, SeqNum and Comment appear with the same property names
        /// in the explorer template below.
        /// </summary>
        [AlfaDMember("Name", "Name")]
        public string name;
        [AlfaDMember("Short Name", "ShortName")]
        public string shortName;
        [AlfaDMember("Type", "AppType")]
        public AlfaAppType appType;
        [AlfaDMember("GUID", "Guid", IsReadOnly = true)]
        public string guid;
        [AlfaDMember("Caption", "Caption")]
        public string caption;
        [AlfaDMember("Sequence Number", "SeqNum")]
        public int seqNum;
        [AlfaDMember("Description", "Comment", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string comment;
        /// <summary>
        /// Assembly and Assembly Class are marked IsEditable = false here and in the explorer
        /// template.
        /// </summary>
        [AlfaDMember("Assembly", "AssemblyName", IsEditable = false)]
        public string assembly;
        /// <summary>
        /// CodeClassType links this member to the ApplicationHandler class that the TorlafenDMethod
        /// events below also name.
        /// </summary>
        [AlfaDMember("Assembly Class", "AssemblyClass", IsEditable = false, CodeClassType = "ApplicationHandler")]
        public string assemblyClass;
        [AlfaDMember("Visible", "Visible")]
        public bool bVisible;
        [AlfaDMember("Hide Explorers", "HideExplorers")]
        public bool bHideExplorers;
        /// <summary>
        /// Min. Width, Min. Height and both icons are grouped under Graphic; Background Color
        /// carries no group.
        /// </summary>
        [AlfaDMember("Min. Width", "MinWidth", Group = "Graphic")]
        public int minWidth;
        [AlfaDMember("Min. Height", "MinHeight", Group = "Graphic")]
        public int minHeight;
        [AlfaDMember("Background Color", "BColor")]
        public System.Drawing.Color bColor;
        /// <summary>
        /// Each icon member names its own selection dialog type, matching the size in its
        /// description: 22x22 for the small icon, 32x32 for the large one.
        /// </summary>
        [AlfaDMember("Small Icon", "SmallIcon", Group = "Graphic", IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.SelectIconDlg,
            Description = "Defines the name of the icon (22x22).")]
        public string smallIcon;
        [AlfaDMember("Large Icon", "LargeIcon", Group = "Graphic", IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.SelectLargeIconDlg,
            Description = "Defines the name of the icon (32x32).")]
        public string largeIcon;
        /// <summary>
        /// Base Classes and Explorers both use the collection editor; Explorers is described as an
        /// ordered list.
        /// </summary>
        [AlfaDMember("Base Classes", "BaseClasses", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor,
            Description = "Defines a list of classes required to open this view.")]
        public AlfaStrArray baseClasses;
        [AlfaDMember("XML Definition", "XmlDef", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string xmlDef;
        [AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
            Description = "Contains information about the implementation.")]
        public int techInfo;
        /// <summary>
        /// HasConverter is set on the help index here, and on ContextClass, SearchView and
        /// HelpIndex in the explorer template.
        /// </summary>
        [AlfaDMember("Standard Context-Sensitive Help Index", "HelpIndex", HasConverter = true)]
        public string helpIndex;
        [AlfaDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
        public bool bCachedDef;
        [AlfaDMember("Explorers", "Explorers", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor,
            Description = "Defines an ordered list of explorers.")]
        public AlfaStrArray explorers;

        /// <summary>
        /// Each AlfaDMethod names the handler class, the event name and "Methods". The event name
        /// need not match the C# method, as OnGetUserRole on OnGetRights shows.
        /// </summary>
        [AlfaDMethod("ApplicationHandler", "OnEnter", "Methods", Description = "Event fired after application is opened.")]
        public void OnEnter() { }
        [AlfaDMethod("ApplicationHandler", "OnExit", "Methods", Description = "Event fired before application is closed.")]
        public void OnExit() { }
        [AlfaDMethod("ApplicationHandler", "OnGetUserRole", "Methods", Description = "To get role of user.")]
        public void OnGetRights() { }
    }
    #endregion

    #region TorlafenExplorerDescriptor

    /// <summary>
    /// Provides a template for property grid when displaying 
    /// <see cref="TorlafenCore.TorlafenExplorer">TorlafenExplorer</see> instances.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaExplorerTemplate {
        /// <summary>
        /// Only this template writes the Name caption in parentheses.
        /// </summary>
        [AlfaDMember("(Name)", "Name")]
        public string name;
        [AlfaDMember("Short Name", "ShortName")]
        public string shortName;
        [AlfaDMember("GUID", "Guid", IsReadOnly = true)]
        public string guid;
        [AlfaDMember("Caption", "Caption")]
        public string caption;
        [AlfaDMember("Sequence Number", "SeqNum")]
        public int seqNum;
        [AlfaDMember("Description", "Comment", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string comment;
        /// <summary>
        /// The fields aClassName and aSearchView map to ContextClass and SearchView, the names the
        /// grid members go by.
        /// </summary>
        [AlfaDMember("Context Class", "ContextClass", HasConverter = true)]
        public string aClassName;
        [AlfaDMember("Search View", "SearchView", HasConverter = true)]
        public string aSearchView;
        [AlfaDMember("Parameter", "Parameters", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string parameters;
        [AlfaDMember("XML Definition", "XmlDef", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string xmlDef;
        [AlfaDMember("Assembly", "AssemblyName", IsEditable = false)]
        public string assembly;
        /// <summary>
        /// CodeClassType names ExplorerHandler, the same class that every AlfaDMethod at the end of
        /// this template refers to.
        /// </summary>
        [AlfaDMember("Assembly Class", "AssemblyClass", IsEditable = false, CodeClassType = "ExplorerHandler")]
        public string assemblyClass;
        [AlfaDMember("Visible", "Visible")]
        public bool bVisible;
        /// <summary>
        /// Both Can Create flags sit in the Expert group, with EditInExpand set to ReadOnly.
        /// </summary>
        [AlfaDMember("Can Create Bookmark", "CanCreateBookmark", EditInExpand = ExpandEditModes.ReadOnly, Group = "Expert")]
        public bool bBookmark;
        [AlfaDMember("Can Create Express View", "CanCreateExpressView", EditInExpand = ExpandEditModes.ReadOnly, Group = "Expert")]
        public bool bExpressView;
        [AlfaDMember("Has Rescan Button", "HasRescanButton")]
        public bool bHasRescanButton;
        [AlfaDMember("Explorer Type", "ExplorerType", Description = "Explorer or Object View with/without Selector")]
        public ExplorerType explType;
        [AlfaDMember("Has Object View", "HasObjectView", Description = "If set to True, the object view will be displayed to the right of the explorer.")]
        public bool bHasObjectView;
        [AlfaDMember("Expandable", "IsRootExpandable")]
        public bool bExpandable;
        /// <summary>
        /// Stored in a field called navigator, while the member is known by its second argument,
        /// ObjectSelector.
        /// </summary>
        [AlfaDMember("Object Selector", "ObjectSelector", Description = "The name of the object selector for the selector-based object view.")]
        public string navigator;
        [AlfaDMember("Details Navigation Type", "DetailsNavigationType")]
        public string detailsNavType;
        [AlfaDMember("Appearance", "Appearance", Description = "Used only in Web.")]
        public ExplorerAppearance explAppearance;
        [AlfaDMember("Base Classes", "BaseClasses", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor,
            Description = "Defines a list of classes required to open this view.")]
        public AlfaStrArray baseClasses;
        [AlfaDMember("Item Height", "ItemHeight", Description = "To manage word wrap in explorer node.")]
        public int itemHeight;
        [AlfaDMember("Standard Context-Sensitive Help Index", "HelpIndex", HasConverter = true)]
        public string helpIndex;
        /// <summary>
        /// TechInfo here, as in the application template, points at the ZendeLin
        /// IxviDexInfoTemplate rather than the PrideRen one used by AlfaAppEnvTemplate.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
            Description = "Contains information about the implementation.")]
        public int techInfo;
        [AlfaDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
        public bool bCachedDef;
        /// <summary>
        /// Seven ExplorerHandler events follow, and several differ from their method names, for
        /// example OnGetSubNodes on OnGetExplorerNodes and OnGetSearchResult on OnGetSearchDataSet.
        /// </summary>
        [AlfaDMethod("ExplorerHandler", "OnEnter", "Methods", Description = "Event fired after explorer is created.")]
        public void OnEnter() { }
        [AlfaDMethod("ExplorerHandler", "OnExit", "Methods", Description = "Event fired before explorer is closed.")]
        public void OnExit() { }
        [AlfaDMethod("ExplorerHandler", "OnGetSubNodes", "Methods", Description = "Event fired to get explorer nodes.")]
        public void OnGetExplorerNodes() { }
        [AlfaDMethod("ExplorerHandler", "OnGetSearchResult", "Methods", Description = "Event fired to get result for explorer search page.")]
        public void OnGetSearchDataSet() { }
        [AlfaDMethod("ExplorerHandler", "OnStartSearch", "Methods", Description = "Event fired to initialize explorer search manager for a selected object.")]
        public void OnStartSearch() { }
        [AlfaDMethod("ExplorerHandler", "OnSaveRunTimeSettings", "Methods", Description = "To save solution specific presentation object settings.")]
        public void OnSaveRunTimeSettings() { }
        [AlfaDMethod("ExplorerHandler", "OnNavigateToNodeByPath", "Methods", Description = "Event fired to navigate to an specific explorer node.")]
        public void OnNavigateToNodeByPath() { }
    }
    #endregion


}
