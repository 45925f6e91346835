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
	/// Provides a descriptor class for importing from an XML file.
	/// </summary>
    /// <seealso cref="ADIF_XMLImportSetDescriptor"/>
	[AlfaClass("AlfaDesignTemplate")]
	public class ADIF_XMLImportSetTemplate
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
        /// Defines the file to be imported.
        /// </summary>
		[AlfaDMember("Import File", "ImportFile", EditInExpand=ExpandEditModes.All)]
		public string ImportFile;
        /// <summary>
        /// Defines the source XSD file.
        /// </summary>
		[AlfaDMember("Source XSD File", "XsdFile", EditInExpand=ExpandEditModes.All)]
		public string xsdFile;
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
        /// <summary>
        /// Retrieves the import data.
        /// </summary>
		[AlfaDMethod("ADIF_ImportHandler", "OnGetImportData", "Methods")]
		public void OnGetImportData()
		{
		}
	}

	/// <summary>
	/// Provides a <see cref="ICustomTypeDescriptor"/> implementation for
	/// ADIF_XmlImportSet.
	/// </summary>
    /// <seealso cref="ADIF_XMLImportSetTemplate"/>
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
    /// <seealso cref="ADIF_DBImportSetDescriptor"/>
    /// <seealso cref="ADIF_ADImportSetDescriptor"/>
    /// <seealso cref="ADIF_ADImportSetDescriptor"/>
    /// <seealso cref="ADIF_FileImportSetDescriptor"/>
    public class ADIF_XMLImportSetDescriptor : AlfaObjDescriptor
	{	
		#region --- Public methods ---
        /// <summary>
        /// Overriden to initialize the ADIF_XmlImportSet Descriptor.
        /// </summary>
		/// <param name="aGrid">ITorlafenPropertyGrid to be used.</param>
		/// <param name="anObject">ADIF_XmlImportSet object.</param>
		/// <param name="aScheme">ADIF_Scheme object.</param>
		public ADIF_XMLImportSetDescriptor(IAlfaPropertyGrid aGrid, ADIF_XmlImportSet anObject,
			ADIF_Scheme aScheme) : base(aGrid, anObject,
			"ADIF XML Import Set Description",
			"ZendeLin.ADIF_XMLImportSetTemplate,ZendeLin", false, anObject)
		{
		}
        /// <summary>
        /// Returns the object's Assembly class.
        /// </summary>
        /// <returns>AssemblyClass string.</returns>
        protected override string GetAssemblyClass()
        {
            // The assembly class comes from the owning scheme. The set's Scheme must therefore be
            // an ADIF_Scheme, or the cast throws.
            return (((ADIF_Scheme)((ADIF_ImportSet)baseObject).Scheme).AssemblyClass);
        }
        /// <summary>
        /// Returns the object's Assembly Name.
        /// </summary>
        /// <returns>AssemblyName string.</returns>
        protected override string GetAssemblyName()
        {
            // Taken from the same scheme as GetAssemblyClass, so that class and assembly name stay
            // consistent.
            return (((ADIF_Scheme)((ADIF_ImportSet)baseObject).Scheme).AssemblyName);
        }
        /// <summary>
		/// Overriden to change a member of the XmlImportSet object.
		/// </summary>
		/// <param name="md">TorlafenMemberDescriptor object.</param>
		/// <param name="aVal">New value of the member.</param>
		/// <returns>True is the change is done.</returns>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{	
			// The name is checked before the base applies it, with a limit of 128 characters.
			if (md.Name.Equals("Name"))
			{
				MMDesignUtils.CheckName((string)aVal, false, 128);
			}

			// Every member is applied by the base after the optional name check.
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
			// Only the Entries of the common import-set base are needed.
			ADIF_ImportSet iSet = (ADIF_ImportSet)BaseObject;

			// "Entries" must match the TorlafenDMember name on ADIF_XMLImportSetTemplate.entries.
			if (pd.Name == "Entries")
			{
				// The editor works on a copy of the list in stored order. An empty set gives an
				// empty list.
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

			// Each element of resArray must be an ADIF_ImportEntry, or the cast throws.
			if (pd.Name == "Entries")
			{
				// A new array in editor order is returned. The set's Entries is not replaced here.
				ADIF_ImportEntryArray en = new ADIF_ImportEntryArray();

				for (int i = 0; i < resArray.Count; i++)
				{
					en.Add((ADIF_ImportEntry)resArray[i]);
				}
				return(en);
			}
			// Null means no collection result for other properties.
			return(null);
		}
		#endregion
    }
}
