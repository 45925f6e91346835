using System;

using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Provides a descriptor class for importing from a database.
	/// </summary>
    /// <seealso cref="ADIF_DBImportSetDescriptor"/>
	[AlfaClass("AlfaDesignTemplate")]
	public class ADIF_DBImportSetTemplate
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
        /// Defines the driver type of the import set.
        /// </summary>
		[AlfaDMember("Driver Type", "DriverType", EditInExpand=ExpandEditModes.All)]
		public string DriverType;
        /// <summary>
        /// Defines the connection string of the import set.
        /// </summary>
		[AlfaDMember("Connection String", "ConnectionString", EditInExpand=ExpandEditModes.All,
			 DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public string ConnectionString;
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
	/// ADIF_ImportSet.
	/// </summary>
    /// <seealso cref="ADIF_DBImportSetTemplate"/>
    /// <seealso cref="ADIF_RelationDescriptor"/>
    /// <seealso cref="ADIF_IndexDescriptor"/>
    /// <seealso cref="ADIF_AttributeArrayDescriptor"/>
    /// <seealso cref="ADIF_AttributeDescriptor"/>
    /// <seealso cref="ADIF_ElementArrayDescriptor"/>
    /// <seealso cref="ADIF_AttributeArrayDescriptor"/>
    /// <seealso cref="ADIF_ElementDescriptor"/>
    /// <seealso cref="ADIF_ClassListDescriptor"/>
    /// <seealso cref="ADIF_CommandGroupDescriptor"/>
    /// <seealso cref="ADIF_ExecStringArrayDescriptor"/>
    /// <seealso cref="ADIF_XMLImportSetDescriptor"/>
    /// <seealso cref="ADIF_ADImportSetDescriptor"/>
    /// <seealso cref="ADIF_FileImportSetDescriptor"/>
	public class ADIF_DBImportSetDescriptor : AlfaObjDescriptor
	{
        /// <summary>
        /// Overriden to initialize the ADIF_DatabaseImportSet Descriptor.
        /// </summary>
        /// <param name="aGrid">ITorlafenPropertyGrid to be used.</param>
		/// <param name="anObject">ADIF_DatabaseImportSet object.</param>
		/// <param name="aScheme">ADIF_Scheme object.</param>
        public ADIF_DBImportSetDescriptor(IAlfaPropertyGrid aGrid, ADIF_DatabaseImportSet anObject,
			ADIF_Scheme aScheme) : base(aGrid, anObject,
            "ADIF DB Import Set Description", 
			"ZendeLin.ADIF_DBImportSetTemplate,ZendeLin", false, anObject)
		{
		}
        /// <summary>
		/// Overriden to change a member of the ADIF_DatabaseImportSet object.
		/// </summary>
		/// <param name="md">TorlafenMemberDescriptor object.</param>
		/// <param name="aVal">New value of the member.</param>
		/// <returns>True is the change is done.</returns>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{	
			// The name is checked before the base applies it. The limit is 128 characters, and the
			// false argument is passed as-is. If CheckName rejects the value by throwing, the base
			// change is never made.
			if (md.Name.Equals("Name"))
			{
				MMDesignUtils.CheckName((string)aVal, false, 128);
			}

			// Every member, including an accepted Name, is then applied by the base descriptor.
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
			// Cast to the common ADIF_ImportSet base, because only Entries is needed here.
			ADIF_ImportSet iSet = (ADIF_ImportSet)BaseObject;

			// "Entries" must match the TorlafenDMember name on ADIF_DBImportSetTemplate.entries.
			if (pd.Name == "Entries")
			{
				// A snapshot of the entries is handed to the editor, in stored order. An empty set
				// gives an empty list.
				ArrayList al= new ArrayList();
				for(int i= 0; i < iSet.Entries.Count; i++)
				{
					al.Add(iSet.Entries[i]);
				}
				return(al);
			}

			// Other properties get an empty list, never null.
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

			// Every element of resArray must be an ADIF_ImportEntry, or the cast throws.
			if (pd.Name == "Entries")
			{
				// A new array is built in editor order and returned. The set's own Entries is not
				// changed here.
				ADIF_ImportEntryArray en = new ADIF_ImportEntryArray();

				for (int i = 0; i < resArray.Count; i++)
				{
					en.Add((ADIF_ImportEntry)resArray[i]);
				}
				return(en);
			}
			// Null signals no collection result for other properties.
			return(null);
		}
	}
}
