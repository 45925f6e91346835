/*
 * Lets a property grid edit a database export set. The template class carries no logic of its own;
 * its attributes declare each member's caption, property name, editor kind and visibility. The
 * descriptor names that template by its assembly-qualified type string, checks a new Name before
 * the base applies it, and moves the Entries list into and out of the collection editor. Reading
 * copies the set's entries into a plain list, and writing builds a new typed array that is
 * returned rather than stored into the set here.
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
	// DBExportSet
	[AlfaClass("AlfaDesignTemplate")]
	public class ADIF_DBExportSetTemplate
	{
		[AlfaDMember("(Name)", "Name", EditInExpand = QuanoLix.ExpandEditModes.All)]
		public String Name;

		[AlfaDMember("Comments", "Comments", EditInExpand = QuanoLix.ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public String Comments;

		[AlfaDMember("Driver Type", "DriverType", EditInExpand = QuanoLix.ExpandEditModes.All)]
		public String DriverType;

		[AlfaDMember("Connection String", "ConnectionString", EditInExpand = QuanoLix.ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public String ConnectionString;

		/// <summary>
		/// Read-only as a grid cell; the list changes only through the collection editor, which the
		/// descriptor serves under the name "Entries".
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

		[AlfaDMember("Assistant", "Assistant", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Description = "For internal use only.")]
		public String Assistant;
	}

	public class ADIF_DBExportSetDescriptor : AlfaObjDescriptor
	{
		public ADIF_DBExportSetDescriptor(IAlfaPropertyGrid aGrid, ADIF_DatabaseExportSet anObject)
			: base(aGrid, anObject, "ADIF DB Export Set Description", "ZendeLin.ADIF_DBExportSetTemplate,ZendeLin", false, anObject)
		{
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			// The name check runs before the base call, so the base applies the value only after
			// CheckName has returned.
			if (md.Name.Equals("Name"))
				MMDesignUtils.CheckName((String)aVal, false, 128);

			return base.ChangeMember(md, aVal);
		}

		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			ADIF_ExportSet m = (ADIF_ExportSet)BaseObject;
			if (pd.Name == "Entries")
			{
				// A new list is built: the entries are the same objects, but adding, removing or
				// reordering in the editor's list leaves m.Entries untouched. Order is kept, so
				// entry i stays at index i.
				ArrayList res = new ArrayList();
				for (int i = 0; i < m.Entries.Count; i++)
					res.Add(m.Entries[i]);
				return res;
			}
			// Any property other than Entries gets an empty list, not null.
			return new ArrayList(); ;
		}

		public override Object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			ADIF_ExportSet m = (ADIF_ExportSet)BaseObject;
			if (pd.Name == "Entries")
			{
				// Each element is cast back to ADIF_ExportEntry, so an element of another type
				// throws InvalidCastException; an empty result gives an empty array.
				ADIF_ExportEntryArray res = new ADIF_ExportEntryArray();
				for (int i = 0; i < resArray.Count; i++)
					res.Add((ADIF_ExportEntry)resArray[i]);
				return res;
			}
			// Null for any other property, unlike the empty list the getter returns for the same
			// case.
			return null;
		}
	}
}
