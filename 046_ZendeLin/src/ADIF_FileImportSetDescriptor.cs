using System;

using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Provides a descriptor class for importing from files.
	/// </summary>
    /// <seealso cref="ADIF_FileImportSetDescriptor"/>
	[AlfaClass("AlfaDesignTemplate")]
	public class ADIF_FileImportSetTemplate
	{
        /// <summary>
        /// Defines the name of the import set.
        /// </summary>
		[AlfaDMember("(Name)", "Name", EditInExpand=ExpandEditModes.All)]
		public string Name;
        /// <summary>
        /// Defines the comments of the import set.
        /// </summary>
		[AlfaDMember("Comments", "Comments", EditInExpand=ExpandEditModes.All,
			 DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public string Comments;
        /// <summary>
        /// Defines the entries of the import set.
        /// </summary>
		[AlfaDMember("Entries", "Entries", IsEditable=false,
			 EditInExpand=ExpandEditModes.All,
			  DesignEditorType=AlfaPropGridEditorTypes.CollectionEditor,
			   Description="Defines an ordered list of entries.")]
		public ADIF_ImportEntryArray entries;
        /// <summary>
        /// Defines if the import set is active.
        /// </summary>
		[AlfaDMember("Is Active", "IsActive", IsEditable=true,
			 EditInExpand=ExpandEditModes.All, Description="Defines if object is active.")]
		public bool bActive;
        /// <summary>
        /// Defines the visibility of the import set.
        /// </summary>
		[AlfaDMember("Visibility", "Visibility", ShowInExpand=false,
			 Description="Select one of the predefined types.")]
		public Visibility visibility;
        /// <summary>
        /// Defines the accessibility of the import set.
        /// </summary>
		[AlfaDMember("Accessibility", "Accessibility", ShowInExpand=false,
			 Description="Select one of the predefined types.")]
		public AlfaAccessibility accessibility;
        /// <summary>
        /// Defines the execution instructions of the import set.
        /// </summary>
		[AlfaDMember("Execution Instructions", "ExecutionInstructions",
			 DesignEditorType=AlfaPropGridEditorTypes.TextEditor, ShowInExpand=false,
			  Description="Updated based on creating entries from data connection.")]
		public string executionInstructions;
        /// <summary>
        /// Defines the assistant of the import set.
        /// </summary>
		[AlfaDMember("Assistant", "Assistant", EditInExpand=ExpandEditModes.ReadOnly,
			 Description="For internal use only.")]
		public string Assistant;
	}

	/// <summary>
	/// Provides a <see cref="ICustomTypeDescriptor"/> implementation for
	/// ADIF_FileImportSet.
	/// </summary>
    /// <seealso cref="ADIF_FileImportSetTemplate"/>
    /// <seealso cref="ADIF_Relation"/>
    /// <seealso cref="ADIF_RelationDescriptor"/>
    /// <seealso cref="ADIF_Index"/>
    /// <seealso cref="ADIF_IndexDescriptor"/>
    /// <seealso cref="ADIF_Attribute"/>
    /// <seealso cref="ADIF_AttributeArrayDescriptor"/>
    /// <seealso cref="ADIF_AttributeDescriptor"/>
    /// <seealso cref="ADIF_Element"/>
    /// <seealso cref="ADIF_ElementArrayDescriptor"/>
    /// <seealso cref="ADIF_MapAttribute"/>
    /// <seealso cref="ADIF_AttributeArrayDescriptor"/>
    /// <seealso cref="ADIF_MapElement"/>
    /// <seealso cref="ADIF_ElementDescriptor"/>
    /// <seealso cref="ADIF_ClassList"/>
    /// <seealso cref="ADIF_ClassListDescriptor"/>
    /// <seealso cref="ADIF_CommandGroup"/>
    /// <seealso cref="ADIF_CommandGroupDescriptor"/>
    /// <seealso cref="ADIF_ExecStringArray"/>
    /// <seealso cref="ADIF_ExecStringArrayDescriptor"/>        
    /// <seealso cref="ADIF_XMLImportSetDescriptor"/>
    /// <seealso cref="ADIF_DBImportSetDescriptor"/>
    /// <seealso cref="ADIF_ADImportSetDescriptor"/>
    public class ADIF_FileImportSetDescriptor : AlfaObjDescriptor
	{
        /// <summary>
        /// Overriden to initialize the ADIF_FileImportSet Descriptor.
        /// </summary>
        /// <param name="aGrid">ITorlafenPropertyGrid to be used.</param>
        /// <param name="anObject">ADIF_FileImportSet object.</param>
        /// <param name="aScheme">ADIF_Scheme object.</param>
        public ADIF_FileImportSetDescriptor(IAlfaPropertyGrid aGrid, ADIF_FileImportSet anObject,
			ADIF_Scheme aScheme) : base(aGrid, anObject, 
            "ADIF File Import Set Description", 
			"ZendeLin.ADIF_FileImportSetTemplate,ZendeLin", false, anObject)
		{
		}
        /// <summary>
		/// Overriden to change a member of the ADIF_FileImportSet object.
		/// </summary>
		/// <param name="md">TorlafenMemberDescriptor object.</param>
		/// <param name="aVal">New value of the member.</param>
		/// <returns>True is the change is done.</returns>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{	
			// The name is checked before the change is applied, with a limit of 128 characters.
			if (md.Name.Equals("Name"))
			{
				MMDesignUtils.CheckName((string)aVal, false, 128);
			}

			// All members, including an accepted Name, are applied by the base.
			return(base.ChangeMember(md, aVal));
		}
        /// <summary>
        /// Overriden to return objects for the collection editor.
        /// </summary>
        /// <param name="pd">TorlafenObjPropDescriptor object.</param>
        /// <param name="attrArray">IList object.</param>
        /// <returns>The IList object.</returns>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			// The cast is to ADIF_ImportSet, because only its Entries are read here.
			ADIF_ImportSet iSet = (ADIF_ImportSet)BaseObject;

			// "Entries" must match the TorlafenDMember name on ADIF_FileImportSetTemplate.entries.
			if (pd.Name == "Entries")
			{
				// The editor gets a copy of the entry list in stored order. The entries themselves
				// are shared.
				ArrayList al= new ArrayList();
				for(int i= 0; i < iSet.Entries.Count; i++)
				{
					al.Add(iSet.Entries[i]);
				}
				return(al);
			}

			// Other properties get an empty list rather than null.
			return(new ArrayList());
		}
        /// <summary>
        /// Overriden to set the collection edit-result to the object.
        /// </summary>
        /// <param name="pd">TorlafenObjPropDescriptor object.</param>
        /// <param name="resArray">IList object.</param>
        /// <returns>Resulting collection.</returns>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray) 	
		{
			ADIF_ImportSet iSet = (ADIF_ImportSet)BaseObject;

			// The result must hold only ADIF_ImportEntry items, or the cast throws.
			if (pd.Name == "Entries")
			{
				// A fresh array is built in editor order and returned, leaving the set's Entries
				// to the caller.
				ADIF_ImportEntryArray en = new ADIF_ImportEntryArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    en.Add((ADIF_ImportEntry)resArray[i]);
                }
                return (en);
			}
			// Null signals no result for other properties.
			return(null);
		}
	}
}
