/*
 * Drives the property grid for one AlfaViewEntry. On construction it decides which members are
 * shown and which can be edited, based on the entry's Type, on whether the owning view definition
 * is a GuidedDataViewDef, and on the parent entry's Type. Afterwards ChangeMember checks and
 * adapts edits before the base class applies them. GetMemberCollection supplies drop-down lists
 * for several members, and the two collection-editor overrides convert between typed arrays and
 * plain IList. The ovDef and parentEntry fields are set only by the constructors and are read by
 * the visibility pass, ChangeMember and GetMemberCollection.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.UIThemes.Models;
using PrideRen;
using System;
using System.Collections;
using System.ComponentModel;

namespace ZendeLin
{
    /// <summary>
    /// The base object is always cast to AlfaViewEntry in the overrides below, so this descriptor
    /// must only wrap view entries.
    /// </summary>
    public class AlfaViewEntryDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Stays null when the first constructor is used. Then IsGuidedDataView is false, and
        /// GetMemberCollection falls back to base for PropertyGroup_Design and AddedGrpProperties.
        /// </summary>
        private ObjectViewBaseDef ovDef;
        /// <summary>
        /// Only the third constructor sets this; the other two leave it null, so parent-dependent
        /// rules behave as if there were no parent.
        /// </summary>
        private AlfaViewEntry parentEntry;
        public AlfaViewEntryDescriptor(IAlfaPropertyGrid aGrid, AlfaViewEntry anEntry, string aName, string aTemplType, bool bReadOnly)
            : base(aGrid, anEntry, aName, aTemplType)
        {
            // Here ovDef and parentEntry are both still null, so DefaultVisibility can only be
            // shown when the entry itself is an ObjectView.
            CheckVisibilityOnCreation(anEntry);

            if (bReadOnly)
            {
                // Read-only is applied after the visibility pass, so it comes after the per-member
                // editable settings for Name and Parameter made there.
                SetMemberEditable("", false);
            }
        }

        public AlfaViewEntryDescriptor(IAlfaPropertyGrid aGrid, AlfaViewEntry anEntry, ObjectViewBaseDef aDef, bool bReadOnly)
            : base(aGrid, anEntry, "Briritor View Entry", "ZendeLin.AlfaViewEntryTemplate,ZendeLin")
        {
            ovDef = aDef;
            CheckVisibilityOnCreation(anEntry);

            if (bReadOnly)
            {
                SetMemberEditable("", false);
            }
        }

        public AlfaViewEntryDescriptor(IAlfaPropertyGrid aGrid, AlfaViewEntry anEntry, 
            ObjectViewBaseDef aDef, bool bReadOnly, AlfaViewEntry parentEntry)
            : base(aGrid, anEntry, "Briritor View Entry", "ZendeLin.AlfaViewEntryTemplate,ZendeLin")
        {
            ovDef = aDef;
            // This must be assigned before CheckVisibilityOnCreation, because the
            // DefaultVisibility rule reads parentEntry; swapping the two lines would hide
            // DefaultVisibility for children of an ObjectView.
            this.parentEntry = parentEntry;
            CheckVisibilityOnCreation(anEntry);
            if (bReadOnly)
            {
                SetMemberEditable("", false);
            }
        }

        /// <summary>
        /// The property descriptor is ignored; every icon name resolves through GetDefaultIcon.
        /// </summary>
        public override AlfaIcon GetIconForValue(string anIconName, AlfaObjPropDescriptor pd)
        {
            return GetDefaultIcon(anIconName);
        }


        /// <summary>
        /// Evaluates to false when ovDef is null.
        /// </summary>
        private bool IsGuidedDataView
        {
            get
            {
                return ovDef != null && ovDef is GuidedDataViewDef;
            }
        }

        /// <summary>
        /// Example: a Label in a non-guided view ends with Caption, Width, PreviewImage,
        /// PreviewReport, ForeColor, BackColor, StyleGroup and Style shown, and with Height and
        /// Name hidden, with NameReadOnlyDescriptor shown in place of Name.
        /// </summary>
        private void CheckVisibilityOnCreation(AlfaViewEntry anEntry)
        {
            // All of these conditions must hold. Example: a Button whose parent is an ObjectView
            // shows DefaultVisibility, but the same Button with a null parent hides it, as does
            // any entry in a guided data view.
            SetMemberVisible("DefaultVisibility", 
                !IsGuidedDataView &&
                anEntry.Type != AlfaViewEntry.Types.ImageSlider &&
                anEntry.Type != AlfaViewEntry.Types.Line &&
                anEntry.Type != AlfaViewEntry.Types.CodeMirror &&
                anEntry.Type != AlfaViewEntry.Types.JsDoubleList &&
                anEntry.Type != AlfaViewEntry.Types.Replicator &&
                (anEntry.Type == AlfaViewEntry.Types.ObjectView || (parentEntry != null && parentEntry.Type == AlfaViewEntry.Types.ObjectView)));
         
            SetMemberVisible("ExpandInProfile", false);

            SetMemberVisible("TargetContentArea", false);
            SetMemberVisible("TargetContentPage", false);

            // Name is set again from bName further down, and that later call decides the final
            // state; Group stays hidden either way, because bName excludes it as well.
            SetMemberVisible("Name", !(anEntry.Type == AlfaViewEntry.Types.Group));
            SetMemberVisible("PropertyGroup_Design", anEntry.Type == AlfaViewEntry.Types.Group);
            SetMemberVisible("Caption", anEntry.Type == AlfaViewEntry.Types.ObjectView ||
                anEntry.Type == AlfaViewEntry.Types.Button ||
                anEntry.Type == AlfaViewEntry.Types.Label ||
                anEntry.Type == AlfaViewEntry.Types.Memo ||
                anEntry.Type == AlfaViewEntry.Types.Replicator ||
                anEntry.Type == AlfaViewEntry.Types.Image ||
                anEntry.Type == AlfaViewEntry.Types.Group ||
                anEntry.Type == AlfaViewEntry.Types.JsButton);

            SetMemberVisible("AllowMoveContentPageItems", anEntry.Type == AlfaViewEntry.Types.ObjectView || 
                anEntry.Type == AlfaViewEntry.Types.Page);

            // Width also depends on the view not being guided, while Height does not. Label and
            // Panel get Width but never Height.
            SetMemberVisible("Width", (anEntry.Type == AlfaViewEntry.Types.Button || 
                                       anEntry.Type == AlfaViewEntry.Types.Image || 
                                       anEntry.Type == AlfaViewEntry.Types.Label || 
                                       anEntry.Type == AlfaViewEntry.Types.Group || 
                                       anEntry.Type == AlfaViewEntry.Types.Memo || 
                                       anEntry.Type == AlfaViewEntry.Types.NumericUpDown ||
                                       anEntry.Type == AlfaViewEntry.Types.Panel || 
                                       anEntry.Type == AlfaViewEntry.Types.RichTextbox || 
                                       anEntry.Type == AlfaViewEntry.Types.JsButton) 
              && 
              !IsGuidedDataView);

            SetMemberVisible("Height", anEntry.Type == AlfaViewEntry.Types.Button ||
                                       anEntry.Type == AlfaViewEntry.Types.Image ||
                                       anEntry.Type == AlfaViewEntry.Types.Group ||
                                       anEntry.Type == AlfaViewEntry.Types.Memo ||
                                       anEntry.Type == AlfaViewEntry.Types.NumericUpDown ||
                                       anEntry.Type == AlfaViewEntry.Types.RichTextbox ||
                                       anEntry.Type == AlfaViewEntry.Types.JsButton);

            SetMemberVisible("Description", anEntry.Type == AlfaViewEntry.Types.ObjectView);
            SetMemberVisible("Buttons", anEntry.Type == AlfaViewEntry.Types.ObjectView);
            SetMemberVisible("SubEntries", anEntry.Type == AlfaViewEntry.Types.ObjectView);
            SetMemberVisible("AddedGrpProperties", anEntry.Type == AlfaViewEntry.Types.Group);

            // Parameter is set visible again with the same condition further down. Since it is
            // editable only when the entry is not a Replicator, a Parameter shown for a Replicator
            // is read-only.
            SetMemberVisible("Parameter", anEntry.Type == AlfaViewEntry.Types.Replicator);

            // The types listed here show NameReadOnlyDescriptor instead of the editable Name
            // member.
            bool bName = !(anEntry.Type == AlfaViewEntry.Types.Replicator || anEntry.Type == AlfaViewEntry.Types.Slider ||
                anEntry.Type == AlfaViewEntry.Types.Image || anEntry.Type == AlfaViewEntry.Types.Memo ||
                anEntry.Type == AlfaViewEntry.Types.Label || anEntry.Type == AlfaViewEntry.Types.NumericUpDown ||
                anEntry.Type == AlfaViewEntry.Types.Group || anEntry.Type == AlfaViewEntry.Types.RichTextbox ||
                anEntry.Type == AlfaViewEntry.Types.JsButton);
            SetMemberVisible("Name", bName);
            SetMemberVisible("NameReadOnlyDescriptor", !bName);			
            // Replicator and Slider also get Name marked non-editable, on top of being hidden by
            // bName.
            SetMemberEditable("Name",  anEntry.Type != AlfaViewEntry.Types.Replicator && anEntry.Type != AlfaViewEntry.Types.Slider);
            SetMemberEditable("Parameter",  anEntry.Type != AlfaViewEntry.Types.Replicator);
            SetMemberVisible("Parameter", anEntry.Type == AlfaViewEntry.Types.Replicator);

            // PreviewImage, PreviewReport, ForeColor, BackColor, StyleGroup and Style all share
            // the same five entry types: ControlLibrary, Image, Memo, Label and Replicator.
            SetMemberVisible("PreviewImage", anEntry.Type == AlfaViewEntry.Types.ControlLibrary ||
                anEntry.Type == AlfaViewEntry.Types.Image || anEntry.Type == AlfaViewEntry.Types.Memo ||
                anEntry.Type == AlfaViewEntry.Types.Label ||
                anEntry.Type == AlfaViewEntry.Types.Replicator);

            SetMemberVisible("PreviewReport", anEntry.Type == AlfaViewEntry.Types.ControlLibrary ||
                anEntry.Type == AlfaViewEntry.Types.Image || anEntry.Type == AlfaViewEntry.Types.Memo ||
                anEntry.Type == AlfaViewEntry.Types.Label ||
                anEntry.Type == AlfaViewEntry.Types.Replicator);

            SetMemberVisible("ForeColor", anEntry.Type == AlfaViewEntry.Types.ControlLibrary ||
                anEntry.Type == AlfaViewEntry.Types.Image || anEntry.Type == AlfaViewEntry.Types.Memo ||
                anEntry.Type == AlfaViewEntry.Types.Label ||
                anEntry.Type == AlfaViewEntry.Types.Replicator);

            SetMemberVisible("BackColor", anEntry.Type == AlfaViewEntry.Types.ControlLibrary ||
                anEntry.Type == AlfaViewEntry.Types.Image || anEntry.Type == AlfaViewEntry.Types.Memo ||
                anEntry.Type == AlfaViewEntry.Types.Label ||
                anEntry.Type == AlfaViewEntry.Types.Replicator);

            SetMemberVisible("StyleGroup", anEntry.Type == AlfaViewEntry.Types.ControlLibrary ||
                anEntry.Type == AlfaViewEntry.Types.Image || anEntry.Type == AlfaViewEntry.Types.Memo ||
                anEntry.Type == AlfaViewEntry.Types.Label ||
                anEntry.Type == AlfaViewEntry.Types.Replicator);

            SetMemberVisible("Style", anEntry.Type == AlfaViewEntry.Types.ControlLibrary ||
                anEntry.Type == AlfaViewEntry.Types.Image || anEntry.Type == AlfaViewEntry.Types.Memo ||
                anEntry.Type == AlfaViewEntry.Types.Label ||
                anEntry.Type == AlfaViewEntry.Types.Replicator);

            // ConfigName is only shown when the entry already carries a non-empty ConfigName.
            SetMemberVisible("ConfigName", !string.IsNullOrEmpty(anEntry.ConfigName));
        }

        /// <summary>
        /// Every check below runs before base.ChangeMember. An exception therefore stops the change
        /// before the base class applies it.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "PropertyGroup_Design")
            {
                // The grid passes property groups as one comma-separated string. Example: "A,B,A"
                // with groups A and B defined passes the check and becomes the array A,B. An
                // unknown part throws AlfaException naming that part, and a value that is not a
                // string is passed on unchanged.
                string propGrpsAsStr = aVal as string;
                if (propGrpsAsStr != null)
                {
                    AlfaPropertyGroupArray PropGrps = ms.ClassModelManager.PropertyGroups;
                    AlfaStrArray parts = new AlfaStrArray(propGrpsAsStr, ",");
                    for (int i = 0; i < parts.Count; i++)
                    {
                        if (PropGrps.Find(p => p.Name == parts[i]) == null) throw new AlfaException(String.Format(Tr.Translate(AlfaError.MM_INVALID_PROPERTY_GROUP), parts[i]));
                    }
                    parts.RemoveDuplications();
                    aVal = parts;
                }
            }

            AlfaViewEntry ent = (AlfaViewEntry)baseObject;

            if (md.Name == "Name")
            {
                // ent.Name still holds the old name at this point, so the layout customization
                // gets both the old and the new page name before base applies the rename.
                if (ent.Type == AlfaViewEntry.Types.Page)
                {
                    ContentAreaRepository.CA_ExpandCustomizationManager.AdaptUserDefinedLayoutPageName((AlfaObjectViewDef)ovDef, ent.Name, (string)aVal);
                }
            }
            else if (md.Name == "Width")
            {
                // Example: 13 or 0 throws ArgumentException, while 12 passes. The cast assumes the
                // grid delivers an int.
                int w = (int)aVal;
                if (w < 1 || w > 12)
                {
                    throw new ArgumentException(Tr.Translate("Item's width must be between 1 and 12."), "Width");
                }
                // The layout is only adapted when the parent is a Page; that parent is handed over
                // as the content area, with int.MinValue in the height slot.
                if (parentEntry != null && parentEntry.Type == AlfaViewEntry.Types.Page)
                {
                    AlfaViewEntry contentArea = parentEntry;
                    ContentAreaRepository.CA_ExpandCustomizationManager.AdaptUserDefinedLayoutWidthHeight((AlfaObjectViewDef)ovDef, contentArea, ent, w, int.MinValue);
                }
            }
            else if (md.Name == "Height")
            {
                int h = (int)aVal;
                if (h < 1 || h > 12)
                {
                    throw new ArgumentException(Tr.Translate("Item's height must be between 1 and 12."), "Height");
                }
                // Mirrors the Width branch, with int.MinValue in the width slot this time.
                if (parentEntry != null && parentEntry.Type == AlfaViewEntry.Types.Page)
                {
                    AlfaViewEntry contentArea = parentEntry;
                    ContentAreaRepository.CA_ExpandCustomizationManager.AdaptUserDefinedLayoutWidthHeight((AlfaObjectViewDef)ovDef, contentArea, ent, int.MinValue, h);
                }
            }
            // This check is outside the else-if chain above. A new StyleGroup clears the entry's
            // Style, because the Style choices are listed per group.
            if (string.Equals(md.Name, "StyleGroup"))
            {
                ent.Style = string.Empty;
            }

            return base.ChangeMember(md, aVal);
        }


        /// <summary>
        /// PropertyGroup_Design, AddedGrpProperties, PreviewReport, StyleGroup and Style get
        /// drop-down values from GetMemberCollection. TargetContentArea and TargetContentPage are
        /// flagged here, but their lists come from the base implementation.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "PropertyGroup_Design") return true;
            if (md.Name == "AddedGrpProperties") return true;
            if (md.Name == "PreviewReport") return true;
            if (string.Equals(md.Name, "StyleGroup") || string.Equals(md.Name, "Style")) return true;
            if (string.Equals(md.Name, "TargetContentArea") || string.Equals(md.Name, "TargetContentPage")) return true;
            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Returns true for the same seven names that HasMemberCollection flags; all other names
        /// defer to the base class.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "PropertyGroup_Design") return true;
            if (md.Name == "TargetContentArea") return true;
            if (md.Name == "TargetContentPage") return true;
            if (md.Name == "AddedGrpProperties") return true;
            if (md.Name == "PreviewReport") return true;
            if (string.Equals(md.Name, "StyleGroup") || string.Equals(md.Name, "Style")) return true;
            return base.IsMemberCollectionExclusive(md);
        }


        /// <summary>
        /// Most lists are de-duplicated where noted, sorted, and start with "" as a blank choice;
        /// the Style list has no blank entry. When no list can be built, the base result is
        /// returned.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "PropertyGroup_Design")
            {
                // Looks up the class named by the view definition; with no ovDef or no matching
                // class, the base list is used.
                AlfaClass cls = ovDef != null ? ms.FindClassByName(ovDef.ClassName) : null;
                if (cls != null)
                {
                    AlfaStrArray res1 = cls.GetPropertyGroups();
                    res1.RemoveDuplications();
                    res1.Sort();
                    res1.Insert(0, "");

                    return new TypeConverter.StandardValuesCollection(res1);
                }
            }

            if (md.Name == "AddedGrpProperties")
            {
                AlfaViewEntry ent = (AlfaViewEntry)this.BaseObject;
                AlfaClass cls = ovDef != null ? ms.FindClassByName(ovDef.ClassName) : null;
                if (cls != null)
                {
                    // The entry's own Name is used as the property group name, which matches
                    // AddedGrpProperties being shown only for Group entries.
                    AlfaStrArray res1 = cls.GetPropertiesByGroup(ent.Name);
                    res1.RemoveDuplications();
                    res1.Sort();
                    res1.Insert(0, "");

                    return new TypeConverter.StandardValuesCollection(res1);
                }
            }

            if (md.Name == "PreviewReport")
            {
                AlfaStrArray reportsArray = new AlfaStrArray();

                reportsArray.Insert(0, "");
                // Reads report names through the grid's ModelSource. A null dataset leaves a list
                // holding only "", and the names are not sorted here.
                AlfaSql sql = new AlfaSql("ALFA_REPORT", "NAME", "NAME");
                AlfaDataSet ds = grid.ModelSource.GetDataSet(sql);

                if (ds != null)
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaDataSetRow row = ds[i];
                        reportsArray.Add(row.GetString(0, true));
                    }

                return new TypeConverter.StandardValuesCollection(reportsArray);
            }

            if (string.Equals(md.Name, "StyleGroup"))
            {
                // Lists every style group name known to the ThemeManager.
                UIStyleGroupList styleGrps = ms.ThemeManager.StyleGroups;
                AlfaStrArray tmp = new AlfaStrArray();

                styleGrps.ForEach(aStyleGrp => {
                    tmp.Add(aStyleGrp.Name);
                });

                tmp.Sort();
                tmp.Insert(0, "");

                return new TypeConverter.StandardValuesCollection(tmp);
            }           
            if (string.Equals(md.Name, "Style"))
            {
                AlfaViewEntry ent = (AlfaViewEntry)this.baseObject;
                // With a blank or whitespace StyleGroup there is nothing to filter by, so the base
                // list is returned.
                if (!string.IsNullOrWhiteSpace(ent.StyleGroup))
                {
                    UIStyleList tmp = ms.ThemeManager.GetAllStyles(ent.StyleGroup);
                    AlfaStrArray combi = new AlfaStrArray();

                    tmp.ForEach(aStyles => {
                        combi.Add(aStyles.Name);
                    });

                    combi.Sort();

                    return new TypeConverter.StandardValuesCollection(combi);
                }
            }
            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// Copies the matching collection of the entry into a new ArrayList for the editor, with
        /// names compared case-insensitively. Any other member gets an empty list.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            AlfaViewEntry ent = (AlfaViewEntry)this.BaseObject;

            if (string.Equals(pd.Name, "SubEntries", StringComparison.OrdinalIgnoreCase))
            {
                ArrayList l = new ArrayList();
                foreach (AlfaViewEntry e in ent.SubEntries)
                {
                    l.Add(e);
                }
                return l;
            }

            if (string.Equals(pd.Name, "Buttons", StringComparison.OrdinalIgnoreCase))
            {
                ArrayList l = new ArrayList();
                foreach (AlfaButton e in ent.Buttons)
                {
                    l.Add(e);
                }
                return l;
            }

            if (string.Equals(pd.Name, "AddedGrpProperties", StringComparison.OrdinalIgnoreCase))
            {
                ArrayList l = new ArrayList();
                foreach (string e in ent.AddedGrpProperties)
                {
                    l.Add(e);
                }
                return l;
            }

            return new ArrayList();
        }

        /// <summary>
        /// Each editor item is cast back to the array's element type, so an item of another type
        /// throws InvalidCastException. A member name not handled here returns null.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            AlfaViewEntry screen = (AlfaViewEntry)this.BaseObject;

            if (string.Equals(pd.Name, "SubEntries", StringComparison.OrdinalIgnoreCase))
            {
                AlfaViewEntryArray res = new AlfaViewEntryArray();
                foreach (object a in resArray)
                {
                    res.Add((AlfaViewEntry)a);
                }
                return res;
            }

            if (string.Equals(pd.Name, "Buttons", StringComparison.OrdinalIgnoreCase))
            {
                AlfaButtonArray res = new AlfaButtonArray();
                foreach (object a in resArray)
                {
                    res.Add((AlfaButton)a);
                }
                return res;
            }

            if (string.Equals(pd.Name, "AddedGrpProperties", StringComparison.OrdinalIgnoreCase))
            {
                AlfaStrArray res = new AlfaStrArray();
                foreach (object a in resArray)
                {
                    res.Add((string)a);
                }
                return res;
            }

            return null;
        }


    }

}
