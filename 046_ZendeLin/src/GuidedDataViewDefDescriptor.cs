/*
 * Describes guided data views to the property grid. The template lists the members and the
 * descriptor adds the editing rules. When a name is changed, it is checked before the base class
 * applies it, and a name already used by another guided data view is rejected. The entry sequence
 * goes through a reorder round trip: the collection editor gets a copy of the entries, and a new
 * array is built from the current entries in the order the editor returns. Group and ClassName get
 * non-exclusive drop-down lists taken from the model's view manager and class list. In
 * design-light mode, four technical members are hidden once, at construction.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

using QuanoLix;
using AlfaCore;

using MibeNor;
using ZendeLin;
using System.Collections.Generic;
using PrideRen;

namespace ZendeLin
{
    // ################################
    // GuidedDataViewDefTemplate
    // ################################
    [AlfaClass("AlfaDesignTemplate")]
    public class GuidedDataViewDefTemplate
    {
        [QuanoLix.AlfaDMemberAttribute("(Name)", "Name", EditInExpand = QuanoLix.ExpandEditModes.All, Description = @"Enter a technical name for the guided data view. Special characters are not allowed.")]
        public string name;

        [QuanoLix.AlfaDMemberAttribute("Class Name", "ClassName", IsReadOnly = true, Description = @"Displays the object class that the guided data view is configured for.")]
        public string className;

        [QuanoLix.AlfaDMemberAttribute("Caption", "Caption", HasConverter = false, EditInExpand = QuanoLix.ExpandEditModes.ReadOnly)]
        public string caption;

        [QuanoLix.AlfaDMemberAttribute("Format String", "FormatString", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = QuanoLix.ExpandEditModes.All, Description = @"Enter a comma-separated list of the standard or custom properties that should be displayed in the header of the object profile.")]
        public string formatStr;

        [QuanoLix.AlfaDMemberAttribute("Format SQL", "FormatSql", IsEditable = true, ShowInExpand = false, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string formatSql;

        [QuanoLix.AlfaDMemberAttribute("Group", "Group", HasConverter = true, EditInExpand = QuanoLix.ExpandEditModes.All, Description = @"Create a new guided data view group by entering a name in the field. The new object view group will be created and the selected guided data view will be automatically located below the new group. Or select an existing object view group in the selector. The selected guided data view will be automatically located below the existing group.")]
        public string group;

        [QuanoLix.AlfaDMemberAttribute("Description", "Comment", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = QuanoLix.ExpandEditModes.All, Description = @"Enter text in order to provide information about the guided data view.")]
        public string comment;

        [QuanoLix.AlfaDMemberAttribute("Can Be Configured", "IsCustomizable", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Group = "Expert")]
        public bool bCustomizable;  // can user use this view

        [QuanoLix.AlfaDMemberAttribute("XML Definition", "XmlDef", ShowInExpand = false, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string xmlDef;

        [QuanoLix.AlfaDMemberAttribute("Item Sequence", "Entries", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, EditInExpand = QuanoLix.ExpandEditModes.All, Description = "Define the sequence of the items that have been configured for the guided data view.")]
        public AlfaViewEntryArray entries;

        [QuanoLix.AlfaDMemberAttribute("Standard Context-Sensitive Help Index", "HelpIndex", EditInExpand = QuanoLix.ExpandEditModes.All, Description = @"Enter the name of the customized online Help for the guided data view that you have configured. The Help file is stored externally. Specify the location of the external help file with the following syntax:  CUSTOM_HELP:<URL> For example: CUSTOM_HELP:http://helphost/report1.html The external help file will be displayed for the configured report/object profile when the user clicks the context-sensitive Help link in the standard Briritor Help menu.", Group = "Custom Help")]
        public string helpIndex;

        [QuanoLix.AlfaDMemberAttribute("Custom Context-Sensitive Help URL", "CustomHelpIndex", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Description = "Enter the name of the customized online Help for the object view that you have configured. The Help file is stored externally. Specify the location of the external help file detailing the URL (for example: http://helphost/report1.html). The external help file will be displayed for the configured report/object profile when the user clicks the context-sensitive Custom Help link in the standard Briritor Help menu.", Group = "Custom Help")]
        public string customHelpIndex;

        [QuanoLix.AlfaDMemberAttribute("Standard Context-Sensitive Help Visible", "StandardHelpVisible", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Description = @"Select False if the link to the standard online help should not be available and should not be displayed in the Help selector.", Group = "Custom Help")]
        public bool standardHelpVisible;

        [QuanoLix.AlfaDMemberAttribute("Automated Assistant URL", "AutomatedHelpIndex", ShowInExpand = true, EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Description = @"Enter an external URL to configure the automated online Help for the object. For example http://urlname/main.html.", Group = "Custom Help")]
        public string automatedHelpIndex;

        [QuanoLix.AlfaDMemberAttribute("Visibility", "Visibility", Description = @"Select one of the predefined types.")]
        public Visibility visibility;

        [QuanoLix.AlfaDMemberAttribute("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "For Briritor only. This information should not be edited.")]
        public int techInfo;

        [QuanoLix.AlfaDMemberAttribute("Accessibility", "Accessibility", Description = @"Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

        [QuanoLix.AlfaDMemberAttribute("Cached Definition", "CachedDef", ShowInExpand = false)]
        public bool bCachedDef;   // has a cached definition been stored    
    }


    // ################################
    // GuidedDataViewDefDescriptor
    // ################################
    public class GuidedDataViewDefDescriptor : AlfaObjDescriptor
    {
        //----------------------------------------------
        public GuidedDataViewDefDescriptor(IAlfaPropertyGrid aGrid, GuidedDataViewDef anObj)
                                    : base(aGrid, anObj, "Guided Data View Definition", "ZendeLin.GuidedDataViewDefTemplate,ZendeLin")
        //----------------------------------------------
        {
            // In design-light mode these members are hidden. FindMember may return null, and the
            // checks skip any key the template does not define, such as AssemblyName and
            // AssemblyClass, which GuidedDataViewDefTemplate lacks.
            if (this.IsDesignLight == true)
            {
                AlfaMemberDescriptor md;
                md = this.FindMember("AssemblyName");
                if (md != null) md.Visible = false;
                md = this.FindMember("AssemblyClass");
                if (md != null) md.Visible = false;
                md = this.FindMember("FormatSql");
                if (md != null) md.Visible = false;
                md = this.FindMember("XmlDef");
                if (md != null) md.Visible = false;
            }
        }

        //----------------------------------------------
        protected override string GetAssemblyClass()
        //----------------------------------------------
        {
            // Reads the value from the described object by casting baseObject to
            // AlfaObjectViewDef.
            return ((AlfaObjectViewDef)baseObject).AssemblyClass;
        }

        //----------------------------------------------
        protected override string GetAssemblyName()
        //----------------------------------------------
        {
            return ((AlfaObjectViewDef)baseObject).AssemblyName;
        }

        //-------------------------------------------------------
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        //-------------------------------------------------------
        {
            // The check runs before base.ChangeMember. Because CheckName throws on a bad or
            // duplicate name, the base call is never reached and the value is not applied.
            if (md.Name == "Name")
                CheckName(md, (string)aVal);

            return base.ChangeMember(md, aVal);
        }

        //-------------------------------------------------------
        public void CheckName(AlfaMemberDescriptor md, string aName)
        //-------------------------------------------------------
        {
            MMDesignUtils.CheckName(aName, false, 128); // throws errors

            // Looks up an existing guided data view with the requested name in the model's view
            // manager.
            QuanoLix.GuidedDataViewDef gdv = grid.ModelSource.ViewManager.GuidedDataViews.FindByName(aName);

            // No match means the name is free.
            if (gdv == null)
                return;

            // A match that is the object being edited is accepted. For example, renaming view B to
            // "B" finds B itself and passes, while renaming it to "A" when view A exists throws an
            // ArgumentException with the parameter name "Name".
            if (gdv != md.Owner.BaseObject)
                throw new ArgumentException(Tr.Translate("An guided data view with the same name already exists."), Tr.Translate("Name"));
        }

        //-------------------------------------------------
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        //-------------------------------------------------
        {
            GuidedDataViewDef gdvDef = (QuanoLix.GuidedDataViewDef)this.BaseObject;

            // Only Entries has collection-editor content, and every other property gets an empty
            // AlfaStrArray.
            if (pd.Name == "Entries")
            {
                AlfaViewEntryArray entryArray = new AlfaViewEntryArray();
                // The editor receives a new array holding what GetForReorder returns, not the
                // Entries collection itself.
                entryArray.AddRange(gdvDef.Entries.GetForReorder());
                return entryArray;
            }

            return new AlfaStrArray();
        }
        
        //-------------------------------------------------
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        //-------------------------------------------------
        {
            GuidedDataViewDef gdvDef = (QuanoLix.GuidedDataViewDef)this.BaseObject;

            if (pd.Name == "Entries")
            {
                // The editor's result is copied in its returned order, and that order is what
                // SetFromReorder receives.
                AlfaViewEntryArray origEntryArray = new AlfaViewEntryArray();
                origEntryArray.AddRange(resArray); // do not change order of list !

                AlfaViewEntryArray newEntryArray = new AlfaViewEntryArray();
                // A new array is filled from the current entries and then reordered. The return
                // value is this new array, and properties other than Entries return null.
                newEntryArray.Set(gdvDef.Entries);

                newEntryArray.SetFromReorder(origEntryArray);
                return newEntryArray;
            }

            return null;
        }

        //-----------------------------------------------------
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        //-----------------------------------------------------
        {
            // Both Group and ClassName get drop-down lists.
            if (md.Name == "Group")
                return true;

            if (md.Name == "ClassName")
                return true;

            return base.HasMemberCollection(md);
        }

        //-----------------------------------------------------
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        //-----------------------------------------------------
        {
            // Non-exclusive, so names not on the list can also be used.
            if (md.Name == "Group")
                return false; // would allow also to insert another group

            // ClassName is non-exclusive in the same way as Group.
            if (md.Name == "ClassName")
                return false;

            return base.IsMemberCollectionExclusive(md);
        }

        //-----------------------------------------------------
        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        //-----------------------------------------------------
        {
            AlfaViewManager vm = this.grid.ModelSource.ViewManager;

            if (md.Name == "Group")
            {
                // Groups keep the order the view manager returns, and "" is put in front as the
                // first choice.
                AlfaStrArray anArray = vm.GetGuidedDataViewGroups();
                anArray.Insert(0, "");
                return new StandardValuesCollection(anArray);
            }

            if (md.Name == "ClassName")
            {
                // The list depends on IsDesignLight, which is passed as the second argument. Here
                // "" is inserted before Sort runs, so its final place depends on the sort, unlike
                // the Group list and the selector list, where the empty entry is added last.
                AlfaStrArray anArray = grid.ModelSource.GetAllClassNames(false, IsDesignLight, true, false);
                anArray.Insert(0, "");
                anArray.Sort();
                return new StandardValuesCollection(anArray);
            }

            return base.GetMemberCollection(md);
        }
    }
}
