/*
 * Lets a property grid edit an XML export set, with the same member layout as the file export set.
 * The template's attributes declare captions, property names and editors. The descriptor checks a
 * new Name before the base stores it and copies the Entries list into and out of the collection
 * editor. The constructor hands only the grid and the set to the base.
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
	// XMLExportSet
	[AlfaClass("AlfaDesignTemplate")]
	public class ADIF_XMLExportSetTemplate
	{
		[AlfaDMember("(Name)", "Name", EditInExpand = QuanoLix.ExpandEditModes.All)]
		public String Name;

		[AlfaDMember("Comments", "Comments", EditInExpand = QuanoLix.ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public String Comments;

		/// <summary>
		/// Changed only through the collection editor, under the name "Entries" that the descriptor
		/// matches.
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
		/// ReadOnly in the expanded view.
		/// </summary>
		[AlfaDMember("Assistant", "Assistant", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Description = "For internal use only.")]
		public String Assistant;
	}

	public class ADIF_XMLExportSetDescriptor : AlfaObjDescriptor
	{
		public ADIF_XMLExportSetDescriptor(IAlfaPropertyGrid aGrid, ADIF_XmlExportSet anObject, ADIF_Scheme aScheme)
			: base(aGrid, anObject, "ADIF XML Export Set Description", "ZendeLin.ADIF_XMLExportSetTemplate,ZendeLin", false, anObject)
		{
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			// CheckName runs before the base call, so the base applies the value only after the
			// check returns.
			if (md.Name.Equals("Name"))
				MMDesignUtils.CheckName((String)aVal, false, 128);

			return base.ChangeMember(md, aVal);
		}

		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			ADIF_ExportSet m = (ADIF_ExportSet)BaseObject;
			if (pd.Name == "Entries")
			{
				// The copy keeps entry order but is a separate list, so adding or removing in the
				// editor leaves m.Entries as it was.
				ArrayList res = new ArrayList();
				for (int i = 0; i < m.Entries.Count; i++)
					res.Add(m.Entries[i]);
				return res;
			}
			// Properties other than Entries get an empty list.
			return new ArrayList(); ;
		}

		public override Object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			ADIF_ExportSet m = (ADIF_ExportSet)BaseObject;
			if (pd.Name == "Entries")
			{
				// Every element is cast to ADIF_ExportEntry, so an element of another type throws;
				// the new array is returned for the caller to store.
				ADIF_ExportEntryArray res = new ADIF_ExportEntryArray();
				for (int i = 0; i < resArray.Count; i++)
					res.Add((ADIF_ExportEntry)resArray[i]);
				return res;
			}
			// Unknown properties return null.
			return null;
		}
	}
}
