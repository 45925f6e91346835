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
	/// Provides a descriptor class for importing from Active Directory.
	/// </summary>
    /// <seealso cref="ADIF_ADImportSetDescriptor"/>
	[AlfaClass("AlfaDesignTemplate")]
	public class ADIF_ADImportSetTemplate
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
        /// Defines the connection string of the import set.
        /// </summary>
		[AlfaDMember("Connection String", "ConnectionString", EditInExpand=ExpandEditModes.All,
			 DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public string ConnectionString;
        /// <summary>
        /// Defines the login name of the import set.
        /// </summary>
		[AlfaDMember("Login Name", "UserName", EditInExpand=ExpandEditModes.All)]
		public string userName;
        /// <summary>
        /// Defines the login password of the import set.
        /// </summary>
		[AlfaDMember("Login Password", "Password", EditInExpand=ExpandEditModes.All)]
		public string password;
        /// <summary>
        /// Defines the authentication mode of the import set.
        /// </summary>
		[AlfaDMember("Authentication Mode", "AuthenticationMode", HasConverter=true,
			 EditInExpand=ExpandEditModes.All)]
		public string authenticationMode;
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
	/// ADIF_ADImportSet.
	/// </summary>
    /// <seealso cref="ADIF_ADImportSetTemplate"/>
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
    /// <seealso cref="ADIF_DBImportSetDescriptor"/>
    /// <seealso cref="ADIF_FileImportSetDescriptor"/>
    public class ADIF_ADImportSetDescriptor : AlfaObjDescriptor
	{
        /// <summary>
        /// Overriden to initialize the ADIF_AdImportSet object.
        /// </summary>
        /// <param name="aGrid">ITorlafenPropertyGrid to be used.</param>
        /// <param name="anObject">ADIF_ADImportSet object.</param>
        /// <param name="aScheme">ADIF_Scheme object.</param>
        public ADIF_ADImportSetDescriptor(IAlfaPropertyGrid aGrid, ADIF_ADImportSet anObject,
			ADIF_Scheme aScheme) : base(aGrid, anObject, 
			"ADIF Active Directory Import Set Description", 
			"ZendeLin.ADIF_ADImportSetTemplate,ZendeLin", false, anObject)
		{
			// Called once at construction so the grid reflects the initial state before any edit.
			EnableFields();
		}
        /// <summary>
		/// Overriden to change a member of the ADIF_AdImportSet object.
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

			// The base result is kept so EnableFields can run after the change, whether or not the
			// base accepted it.
			bool ret= base.ChangeMember (md, aVal);
			// The grid is refreshed after every member change, so dependent fields are redrawn.
			EnableFields();
			return(ret);
		}
        /// <summary>
        /// Enables/disables specified fields.
        /// </summary>
        protected void EnableFields()
		{
			ADIF_ADImportSet aSet= (ADIF_ADImportSet)BaseObject;
			// The whole grid is redrawn on each call.
			grid.Refresh();
		}
        /// <summary>
        /// Overriden to indicate that the specified member has a combo box.
        /// </summary>
        /// <param name="md">The specified member.</param>
        /// <returns>True/False.</returns>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			// Only AuthenticationMode gets a pick list, matching HasConverter=true on its template
			// member.
			if(md.Name == "AuthenticationMode")
			{
				return(true);
			}
			return(base.HasMemberCollection(md));
		}
        /// <summary>
        /// Overriden to indicate that the specified member has an editable combo-box.
        /// </summary>
        /// <param name="md">The specified member.</param>
        /// <returns>True/False.</returns>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			// Exclusive: the user must pick one of the listed modes and cannot type a free value.
			if(md.Name == "AuthenticationMode")
			{
				return(true);
			}
			return(base.IsMemberCollectionExclusive(md));
		}
        /// <summary>
        /// Overriden to fill-in the combo box for the specified member.
        /// </summary>
        /// <param name="md">The specified member.</param>
        /// <returns>The StandardValuesCollection object.</returns>
        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if(md.Name == "AuthenticationMode")
			{
				// The modes are a fixed, comma-separated list split on ','. Their order is the
				// display order, and the list is not sorted. Adding a mode means editing this
				// string.
				AlfaStrArray strArr = new AlfaStrArray("None,Secure,Encryption,SecureSocketsLayer,ReadonlyServer,Anonymous,FastBind,Signing,Sealing,Delegation,ServerBind",',');
				// The list is never empty, so the base collection is never consulted for this
				// member.
				return(new TypeConverter.StandardValuesCollection(strArr));
			}
			return(base.GetMemberCollection(md));
		}
        /// <summary>
        /// Overriden to return objects for the collection editor.
        /// </summary>
        /// <param name="pd">TorlafenObjPropDescriptor object.</param>
        /// <param name="attrArray">IList object.</param>
        /// <returns>The IList object.</returns>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			// Only the Entries collection of the common import-set base is used.
			ADIF_ImportSet iSet = (ADIF_ImportSet)BaseObject;

			// "Entries" must match the TorlafenDMember name on ADIF_ADImportSetTemplate.entries.
			if (pd.Name == "Entries")
			{
				// The entries are copied in stored order into a separate list for the editor. An
				// empty set gives an empty list.
				ArrayList al= new ArrayList();
				for(int i= 0; i < iSet.Entries.Count; i++)
				{
					al.Add(iSet.Entries[i]);
				}
				return(al);
			}

			// Other properties get an empty list so callers never receive null.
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

			// Every item in resArray must be an ADIF_ImportEntry, or the cast throws.
			if (pd.Name == "Entries")
			{
				// A new array in editor order is returned. Assigning it to the set is up to the
				// caller.
				ADIF_ImportEntryArray en = new ADIF_ImportEntryArray();

				for (int i = 0; i < resArray.Count; i++)
				{
					en.Add((ADIF_ImportEntry)resArray[i]);
				}
				return(en);
			}
			// Null means this descriptor has no result for the property.
			return(null);
		}
	}
}
