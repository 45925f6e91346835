/*
 * Exposes an object view definition to a property grid and lists the design-time members of a view
 * entry. In design-light mode the descriptor's constructor hides six members. For any version
 * other than V110 it also calls SetMemberEditable with editing off. ChangeMember checks a new Name
 * against the grid's view manager before the base class applies it. GetObjectsForCollectionEditor
 * hands out copies of the ButtonNames, Entries and Cockpits collections, and
 * SetObjectsFromCollectionEditor builds fresh collections from the edited lists.
 * HasMemberCollection, IsMemberCollectionExclusive and GetMemberCollection work as a set that
 * supplies drop-down value lists for seven members.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;

namespace ZendeLin
{
    /// <summary>
    /// TorlafenObjectViewDefDescriptor.
    /// </summary>
    public class AlfaObjectViewDefDescriptor : AlfaObjDescriptor
    {
        #region Constructors

        /// <summary>
        /// The template is given as an assembly-qualified type name, so renaming
        /// TorlafenObjectViewDefTemplate or its assembly requires changing this string.
        /// </summary>
        public AlfaObjectViewDefDescriptor(IAlfaPropertyGrid aGrid, AlfaObjectViewDef anObj) :
            base(aGrid, anObj, "Object View Definition", "ZendeLin.AlfaObjectViewDefTemplate,ZendeLin")
        {
            // The hiding and locking below happen only in design-light mode; otherwise every
            // member keeps the visibility and edit state the base class gave it.
            if (IsDesignLight)
            {
                #region Category Appearance (Tab 1)

                // FindMember returns null when no such member exists, and each lookup is skipped
                // in that case. A found member is cast to AlfaObjPropDescriptor, so a descriptor
                // of another kind would throw here.
                AlfaMemberDescriptor amd = FindMember("AssemblyName");
                if (amd != null)
                {
                    ((AlfaObjPropDescriptor)amd).Visible = false;
                }

                amd = FindMember("AssemblyClass");
                if (amd != null)
                {
                    ((AlfaObjPropDescriptor)amd).Visible = false;
                }

                amd = FindMember("ShowView");
                if (amd != null)
                {
                    ((AlfaObjPropDescriptor)amd).Visible = false;
                }

                amd = FindMember("FormatSql");
                if (amd != null)
                {
                    ((AlfaObjPropDescriptor)amd).Visible = false;
                }

                amd = FindMember("XmlDef");
                if (amd != null)
                {
                    ((AlfaObjPropDescriptor)amd).Visible = false;
                }

                amd = FindMember("ShowTabs");
                if (amd != null)
                {
                    ((AlfaObjPropDescriptor)amd).Visible = false;
                }

                #endregion Category Appearance (Tab 1)

                // Only a V110 view keeps its edit state in design-light mode; for every other
                // version SetMemberEditable is called with false after the members have been
                // hidden.
                AlfaObjectViewDef ao = (AlfaObjectViewDef)anObj;
                if (ao.Version != AlfaObjectViewDef.Versions.V110)
                    SetMemberEditable("", false);
            }
        }

        #endregion Constructors

        #region member default values for standalone mode

        /// <summary>
        /// The value comes straight from the wrapped object, so the cast throws if baseObject is
        /// not an AlfaObjectViewDef.
        /// </summary>
        protected override string GetAssemblyClass()
        {
            return ((AlfaObjectViewDef)baseObject).AssemblyClass;
        }

        protected override string GetAssemblyName()
        {
            return ((AlfaObjectViewDef)baseObject).AssemblyName;
        }

        #endregion member default values for standalone mode

        #region Members

        /// <summary>
        /// Only Name is validated. If CheckName throws, the base call is never reached and the new
        /// value is not applied.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "Name")
                CheckName(md, (string)aVal);
            return base.ChangeMember(md, aVal);
        }

        /// <summary>
        /// Checks format first, allowing names up to 128 characters, then checks uniqueness. It
        /// returns quietly when no view has the name or when the match is the object being edited,
        /// so re-entering a view's own current name passes.
        /// </summary>
        public void CheckName(AlfaMemberDescriptor md, string aName)
        {
            // Name of object must have a valid name used in Briritor
            MMDesignUtils.CheckName(aName, false, 128);

            // The lookup covers all object views known to the grid's model source.
            AlfaObjectViewDef ov = grid.ModelSource.ViewManager.ObjectViews.FindByName(aName);
            if (ov == null)
                return;
            else if (ov != ((AlfaObjPropDescriptor)md).Owner.BaseObject)
                throw new ArgumentException(Tr.Translate("An object view with the same name already exists."), Tr.Translate("Name"));
        }

        /// <summary>
        /// Returns an object array which represents the elements of
        /// an embedded elements collection
        /// </summary>
        /// <param name="pd">The member for which the request is made.</param>
        /// <param name="attrArray">The current array.</param>
        /// <returns>Array with embedded values.</returns>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            // BaseObject is assumed to be a TorlafenObjectViewDef, and the cast throws otherwise.
            AlfaObjectViewDef or = (AlfaObjectViewDef)BaseObject;
            // Member names are matched exactly; each branch returns a collection separate from the
            // view's stored one, so the editor does not change the view directly.
            if (pd.Name == "ButtonNames")
                return or.ButtonNames;
            else if (pd.Name == "Entries")
            {
                // Entries are handed out in their reorder form through GetForReorder; the matching
                // setter turns the edited list back into entries with SetFromReorder.
                AlfaViewEntryArray res = new AlfaViewEntryArray();
                res.AddRange(or.Entries.GetForReorder());
                return res;
            }
            else if (pd.Name == "Cockpits")
            {
                // Set copies the cockpits into a new array, so edits made in the editor reach the
                // view only through SetObjectsFromCollectionEditor.
                AlfaObjectCockpitDefArray res = new AlfaObjectCockpitDefArray();
                res.Set(or.Cockpits);
                return res;
            }
            // Any other member gets an empty string array rather than null.
            return new AlfaStrArray();
        }

        /// <summary>
        /// Sets an embedded elements collection. Called by the design time if an embedded
        /// elements collecton was edited.       .
        /// </summary>
        /// <param name="pd">The member for which the request is made.</param>
        /// <param name="resArray">The edited array.</param>
        /// <returns>Embedded collection.</returns>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            // Each branch builds a new collection from the edited list and returns it; the view's
            // own collections are not changed here.
            AlfaObjectViewDef or = (AlfaObjectViewDef)BaseObject;
            if (pd.Name == "ButtonNames")
            {
                // Every edited element is cast to string, so a non-string element throws
                // InvalidCastException.
                AlfaStrArray names = new AlfaStrArray();
                for (int i = 0; i < resArray.Count; ++i)
                    names.Add((string)resArray[i]);
                return names;
            }
            else if (pd.Name == "Entries")
            {
                // The current entries are copied into res, and the edited reorder list is then
                // applied to that copy. This mirrors GetForReorder in the getter, so both methods
                // must use the same reorder form.
                AlfaViewEntryArray newEntries = new AlfaViewEntryArray();
                newEntries.AddRange(resArray);
                AlfaViewEntryArray res = new AlfaViewEntryArray();
                res.Set(or.Entries);
                res.SetFromReorder(newEntries);
                return res;
            }
            else if (pd.Name == "Cockpits")
            {
                // Cockpits are rebuilt from the edited list as given, with no merge against the
                // current ones.
                AlfaObjectCockpitDefArray res = new AlfaObjectCockpitDefArray();
                res.AddRange(resArray);
                return res;
            }
            // Unknown members yield null.
            return null;
        }

        /// <summary>
        /// Returns whether this object has any member with a collection.
        /// </summary>
        /// <param name="md">The member for which the request is made.</param>
        /// <returns></returns>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            // These seven names must match the branches of GetMemberCollection; a name listed here
            // but not handled there falls through to the base collection.
            if (md.Name == "Group")
                return true;
            else if (md.Name == "EditView")
                return true;
            else if (md.Name == "ShowView")
                return true;
            else if (md.Name == "Profile")
                return true;
            else if (md.Name == "ClassName")
                return true;
            else if (md.Name == "OriginalObjectView")
                return true;
            else if (md.Name == "PreventInplaceEditing_DesignTime")
                return true;

            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Returns whether the member has an exclusive collection.
        /// </summary>
        /// <param name="md">The member for which the request is made.</param>
        /// <returns></returns>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            // PreventInplaceEditing_DesignTime is the only one of the seven reported as exclusive;
            // its list is the fixed set "", "True", "False". The other six answer false.
            if (md.Name == "Group")
                return false;
            else if (md.Name == "EditView")
                return false;
            else if (md.Name == "ShowView")
                return false;
            else if (md.Name == "Profile")
                return false;
            else if (md.Name == "ClassName")
                return false;
            else if (md.Name == "OriginalObjectView")
                return false;
            else if (md.Name == "PreventInplaceEditing_DesignTime")
                return true;

            return base.IsMemberCollectionExclusive(md);
        }

        /// <summary>
        /// Returns a collection for the given member.
        /// </summary>
        /// <param name="md">The member for which the collection is requested.</param>
        /// <returns>The collection.</returns>
        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            // Every list below is built fresh on each call from the grid's current view manager,
            // so it reflects views added or removed since the last call.
            AlfaViewManager vm = grid.ModelSource.ViewManager;
            if (md.Name == "EditView")
            {
                // The capacity is preset to the edit view count. Names keep the view manager's
                // order and are not sorted.
                AlfaStrArray na = new AlfaStrArray(vm.EditViews.Count);
                for (int i = 0; i < vm.EditViews.Count; ++i)
                    na.Add(vm.EditViews[i].Name);
                return new StandardValuesCollection(na);
            }
            else if (md.Name == "ShowView")
                return new StandardValuesCollection(vm.GetXmlObjectsByGroup("ObjectProfiles"));
            else if (md.Name == "Group")
            {
                // The empty entry is inserted without sorting afterwards, so it stays first ahead
                // of the groups in their returned order.
                AlfaStrArray na = vm.GetObjectViewGroups();
                na.Insert(0, "");
                return new StandardValuesCollection(na);
            }
            else if (md.Name == "Profile")
                return new StandardValuesCollection(vm.GetXmlObjectsByGroup("ObjectProfiles"));
            else if (md.Name == "ClassName")
            {
                AlfaStrArray na = grid.ModelSource.GetAllClassNames(false, IsDesignLight, true, false);
                // The empty entry allows no class to be chosen. It is inserted before sorting, so
                // its final place depends on how TorlafenStrArray sorts.
                na.Insert(0, "");
                na.Sort();
                return new StandardValuesCollection(na);
            }
            else if (md.Name == "OriginalObjectView")
            {
                // Candidates are views with the same ClassName as this view, excluding the view
                // itself by name. Example: with views A and B of class X and C of class Y, editing
                // A yields "" and B.
                AlfaObjectViewDef objectview = (AlfaObjectViewDef)baseObject;
                AlfaStrArray ovnames = new AlfaStrArray();
                var all = vm.ObjectViews;
                for (int i = 0; i < all.Count; ++i)
                {
                    AlfaObjectViewDef ov = all[i];
                    if (ov.ClassName == objectview.ClassName
                        && ov.Name != objectview.Name)
                        ovnames.Add(ov.Name);
                }
                // The empty entry lets the member be cleared. Unlike the Group list, this list is
                // sorted after the insert.
                ovnames.Insert(0, "");
                ovnames.Sort();
                return new StandardValuesCollection(ovnames);
            }
            else if (md.Name == "PreventInplaceEditing_DesignTime")
            {
                // A fixed three-value list whose first entry is the empty string.
                AlfaStrArray names = new AlfaStrArray();
                names.Add("");
                names.Add("True");
                names.Add("False");
                return new StandardValuesCollection(names);
            }

            // Members not handled above fall back to the base class.
            return base.GetMemberCollection(md);
        }

        #endregion Members
    }

    /// <summary>
    /// The Design template for an Briritor View Entry.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaViewEntryTemplate
    {
        #region Design Representation

        /// <summary>
        /// Each field's attribute gives a display label, then a member name, then editing flags.
        /// Type is marked read-only, so it cannot be changed from the grid.
        /// </summary>
        [AlfaDMemberAttribute("Type", "Type", IsReadOnly = true, Description = "The type information is set to Report and may not be edited.")]
        public AlfaViewEntry.Types aType;

        [AlfaDMemberAttribute("Expand in Object Profile", "ExpandInProfile", ShowInExpand = true, EditInExpand = ExpandEditModes.All, Description = "Select False to display only the caption of the report in the object view. Select True to display the expanded report including its content in the object view.")]
        public bool bExpand;

        [AlfaDMemberAttribute("Visibility Conditions", "VisibilityConditions", Group = "Conditions", DesignEditorType = AlfaPropGridEditorTypes.ConditionUseEditor, Description = "")]
        public ExecutionObjectUseArray VisibilityConditions;

        /// <summary>
        /// Two members share the label "Name": this one can be edited in expand mode, while the
        /// next one is read-only there.
        /// </summary>
        [AlfaDMemberAttribute("Name", "Name", EditInExpand = ExpandEditModes.All)]
        public string aName;

        [AlfaDMemberAttribute("Name", "NameReadOnlyDescriptor", EditInExpand = ExpandEditModes.ReadOnly)]
        public string aNameReadOnly;
        
        [AlfaDMemberAttribute("Parameter", "Parameter", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.None)]
        public string aParam;

        [AlfaDMemberAttribute("Caption", "Caption", EditInExpand = ExpandEditModes.All)]
        public string aCaption;

        [AlfaDMemberAttribute("Description", "Description", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.None)]
        public string aDesc;

        [AlfaDMemberAttribute("Allow Moving Content Page Items", "AllowMoveContentPageItems", EditInExpand = ExpandEditModes.All)]
        public bool allowMove;

        /// <summary>
        /// Width is counted in twelfths of the line width; for example, 6 takes half a line and 12
        /// the full line.
        /// </summary>
        [AlfaDMemberAttribute("Width", "Width", Description = "Width in one twelves of total line width.", EditInExpand = ExpandEditModes.All)]
        public int width;

        /// <summary>
        /// Height uses the same twelfths scale, measured against the viewport height.
        /// </summary>
        [AlfaDMemberAttribute("Height", "Height", Description = "Height in one twelves of total viewport height.", EditInExpand = ExpandEditModes.All)]
        public int height;

        /// <summary>
        /// The property group uses the collection editor but is marked read-only.
        /// </summary>
        [AlfaDMemberAttribute("Property Group", "PropertyGroup_Design", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor,
            IsReadOnly = true, Description = "Specify the property group which is intended to be shown on the property section of class-based content area.")]
        public AlfaStrArray group;

        /// <summary>
        /// This member and the next two open the ordering dialog and are marked not editable, which
        /// limits them to reordering their existing items.
        /// </summary>
        [AlfaDMemberAttribute("Sort Content Page Items", "SubEntries", IsEditable = false, EditInExpand = ExpandEditModes.All,
            DesignEditorType = AlfaPropGridEditorTypes.OrderObjectsDlg, Description = "Specifies the sequence of the page content items.")]
        public AlfaObjectArray items;

        [AlfaDMemberAttribute("Sort Content Page Buttons", "Buttons", IsEditable = false, EditInExpand = ExpandEditModes.All,
            DesignEditorType = AlfaPropGridEditorTypes.OrderObjectsDlg, Description = "Specifies the sequence of the page button items.")]
        public AlfaObjectArray itmButtons;

        [AlfaDMemberAttribute("Sort Grouped Properties", "AddedGrpProperties", IsEditable = false, EditInExpand = ExpandEditModes.All,
            DesignEditorType = AlfaPropGridEditorTypes.OrderObjectsDlg, Description = "Specifies the sequence of properties.")]
        public AlfaStrArray GroupProperties;

        /// <summary>
        /// The preview image is chosen through the icon selector and carries a picture, while the
        /// preview report below is not directly editable and relies on its converter.
        /// </summary>
        [AlfaDMemberAttribute("Item preview image", "PreviewImage", Description = "Image shown in content item as a preview.",
            Group = "Content Item Preview", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, HasPicture = true, EditInExpand = ExpandEditModes.All)]
        public string prevImage;

        [AlfaDMemberAttribute("Item preview report", "PreviewReport", Description = "Report shown in content item as a preview.",
            Group = "Content Item Preview", IsEditable = false, HasConverter = true, EditInExpand = ExpandEditModes.All)]
        public string prevReport;

        /// <summary>
        /// Both colors share the Content Item Preview group; per their descriptions, the values are
        /// in HTML color format.
        /// </summary>
        [AlfaDMemberAttribute("Foreground color", "ForeColor", Description = "Item's foreground color in HTML format.",
            Group = "Content Item Preview", EditInExpand = ExpandEditModes.All)]
        public System.Drawing.Color foreColor;

        [AlfaDMemberAttribute("Background color", "BackColor", Description = "Item's background color in HTML format.",
            Group = "Content Item Preview", EditInExpand = ExpandEditModes.All)]
        public System.Drawing.Color backColor;

        /// <summary>
        /// Style group and style are editable and each has a converter, in the same preview group
        /// as the colors.
        /// </summary>
        [AlfaDMemberAttribute("Item preview image color Style Group", "StyleGroup", EditInExpand = ExpandEditModes.All, IsEditable = true,
          HasConverter = true, Group = "Content Item Preview", Description = "")]
        public string StyleGroup;

        [AlfaDMemberAttribute("Item preview image color Style", "Style", EditInExpand = ExpandEditModes.All, IsEditable = true,
           HasConverter = true, Group = "Content Item Preview", Description = "")]
        public string Style;

        /// <summary>
        /// Tech Info is read-only in expand mode and is shown through a separate template named by
        /// an assembly-qualified string, in the Expert group.
        /// </summary>
        [AlfaDMemberAttribute("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.ReadOnly,
            DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "For Briritor only. This information should not be edited.", Group = "Expert")]
        public int techInfo;
                
        /// <summary>
        /// This read-only name is in the Content Repository Item group, apart from the editable
        /// Name above.
        /// </summary>
        [AlfaDMemberAttribute("Name", "ConfigName", EditInExpand = ExpandEditModes.ReadOnly, Group = "Content Repository Item")]
        public string configName;

        // Item areas

        [AlfaDMemberAttribute("Target Content Area", "TargetContentArea", EditInExpand = ExpandEditModes.All, IsEditable = true, HasConverter = true, Group = "Item Owner", Description = "")]
        public string contentArea;

        /// <summary>
        /// The target page sits in the Item Owner group next to the target content area, and both
        /// are editable with converters.
        /// </summary>
        [AlfaDMemberAttribute("Target Content Page", "TargetContentPage", EditInExpand = ExpandEditModes.All, IsEditable = true, HasConverter = true, Group = "Item Owner", Description = "")]
        public string contentAreaPage;

        /// <summary>
        /// The default visibility can be edited in every expand mode.
        /// </summary>
        [AlfaDMemberAttribute("Default Visibility", "DefaultVisibility", EditInExpand = ExpandEditModes.All)]
        public Visibility defaultVisibility;
        #endregion Design Representation
    }
}
