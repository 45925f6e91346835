/*
 * Lets a property grid edit a file export set. The template's attributes declare the shown
 * members, and unlike the database set it has no driver or connection members. The descriptor
 * names the template by its assembly-qualified type string and validates a new Name before the
 * base stores it. It serves the Entries list to the collection editor as a copied plain list and
 * takes the edited result back as a new ADIF_ExportEntryArray, which it returns without assigning
 * it to the set.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using MibeNor;
using PrideRen;
using AlfaCore;
using QuanoLix;

namespace ZendeLin
{
    // FileExportSet
    [AlfaClass("AlfaDesignTemplate")]
    public class ADIF_FileExportSetTemplate
    {
        [AlfaDMember("(Name)", "Name", EditInExpand = QuanoLix.ExpandEditModes.All)]
        public String Name;

        [AlfaDMember("Comments", "Comments", EditInExpand = QuanoLix.ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public String Comments;

        /// <summary>
        /// The grid cell itself is not editable; changes go through the collection editor keyed by
        /// the name "Entries".
        /// </summary>
        [AlfaDMember("Entries", "Entries", IsEditable = false, EditInExpand = QuanoLix.ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Defines an ordered list of entries.")]
        public ADIF_ExportEntryArray entries;

        [AlfaDMember("Is Active", "IsActive", EditInExpand = QuanoLix.ExpandEditModes.All, Description = "Defines if object is active.", IsEditable = true)]
        public Boolean bActive;

        [AlfaDMember("Visibility", "Visibility", ShowInExpand = false, Description = "Select one of the predefined types.")]
        public Visibility visibility;

        [AlfaDMember("Accessibility", "Accessibility", ShowInExpand = false, Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Execution Instructions", "ExecutionInstructions", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, ShowInExpand = false, Description = "Updated based on creating entries from data connection.")]
        public String executionInstructions;

        /// <summary>
        /// ReadOnly in the expanded view, so the assistant is shown but not changed there.
        /// </summary>
        [AlfaDMember("Assistant", "Assistant", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Description = "For internal use only.")]
        public String Assistant;
    }

    public class ADIF_FileExportSetDescriptor : AlfaObjDescriptor
    {
        public ADIF_FileExportSetDescriptor(IAlfaPropertyGrid aGrid, ADIF_FileExportSet anObject)
            : base(aGrid, anObject, "ADIF File Export Set Description", "ZendeLin.ADIF_FileExportSetTemplate,ZendeLin", false, anObject)
        {
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // Validation comes first, so the base is reached only after CheckName returns.
            if (md.Name.Equals("Name"))
                MMDesignUtils.CheckName((String)aVal, false, 128);

            return base.ChangeMember(md, aVal);
        }

        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            // The set is read through its ADIF_ExportSet base type, which is where Entries comes
            // from.
            ADIF_ExportSet m = (ADIF_ExportSet)BaseObject;
            if (pd.Name == "Entries")
            {
                // Same objects in the same order, in a list separate from m.Entries, so edits in
                // the editor do not alter the set until the result is written back.
                ArrayList res = new ArrayList();
                for (int i = 0; i < m.Entries.Count; i++)
                    res.Add(m.Entries[i]);
                return res;
            }
            // An unknown property yields an empty list, never null.
            return new ArrayList(); ;
        }

        public override Object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            ADIF_ExportSet m = (ADIF_ExportSet)BaseObject;
            if (pd.Name == "Entries")
            {
                // Casting each element means anything other than an ADIF_ExportEntry throws; an
                // empty editor result returns an empty array.
                ADIF_ExportEntryArray res = new ADIF_ExportEntryArray();
                for (int i = 0; i < resArray.Count; i++)
                    res.Add((ADIF_ExportEntry)resArray[i]);
                return res;
            }
            // Null here, while the getter answers the same case with an empty list.
            return null;
        }
    }
}
