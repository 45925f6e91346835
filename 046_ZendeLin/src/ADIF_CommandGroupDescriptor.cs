using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Provides a <see cref="ICustomTypeDescriptor"/> implementation for ADIF_CommandGroup Editor.
	/// </summary>
    /// <seealso cref="ADIF_CommandGroupTemplate"/>
    /// <seealso cref="ADIF_SqlCommandDescriptor"/>
    /// <seealso cref="ADIF_SqlCommandDescriptor"/>
	public class ADIF_CommandGroupDescriptor : AlfaObjDescriptor
	{				
		#region  --- Public methods ---
        /// <summary>
        /// Overriden to initialize the ADIF_CommandGroup Descriptor.
        /// </summary>
        /// <param name="aGrid">ITorlafenPropertyGrid to be used.</param>
        /// <param name="aGroup">ADIF_CommandGroup object.</param>
        /// <param name="anEntry">ADIF_Entry object.</param>
        public ADIF_CommandGroupDescriptor(IAlfaPropertyGrid aGrid, ADIF_CommandGroup aGroup, IAlfaDesignLightInfo anEntry)
            : base(aGrid, aGroup, "ADIF Command Group Description", "ZendeLin.ADIF_CommandGroupTemplate,ZendeLin", false, anEntry)
        {
        }
        /// <summary>
        /// Overriden to return objects for the collection editor.
        /// </summary>
        /// <param name="pd">TorlafenObjPropDescriptor object.</param>
        /// <param name="attrArray">IList object.</param>
        /// <returns>The IList object.</returns>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            // BaseObject is cast without a check, so this descriptor must only be built over an
            // ADIF_CommandGroup. Any other object fails here with an InvalidCastException.
            ADIF_CommandGroup aGroup = (ADIF_CommandGroup)BaseObject;

            // Property names are matched exactly and case-sensitively against the member names
            // declared in ADIF_CommandGroupTemplate. Renaming the template member without changing
            // this string silently drops the collection editor into the fallback branch.
            if (pd.Name == "SqlCommands")
            {
                // The commands are copied one by one into a new list. The editor then works on
                // this list, and the group's own array is not touched until the edit is applied.
                // The command objects themselves are shared, not duplicated.
                List<ADIF_SqlCommand> al = new List<ADIF_SqlCommand>();
                ADIF_SqlCommandArray acArr = aGroup.SqlCommands;

                // An empty SqlCommands array yields an empty list, which opens the editor with no
                // rows rather than failing.
                for (int i = 0; i < acArr.Count; i++)
                {
                    ADIF_SqlCommand arel;

                    arel = acArr[i];
                    al.Add(arel);
                }
                return (al);
            }

            // An unknown property gets an empty list instead of null, so callers can always
            // iterate the result.
            return (new AlfaStrArray());
        }
        /// <summary>
        /// Overriden to set the collection edit-result to the object.
        /// </summary>
        /// <param name="pd">TorlafenObjPropDescriptor object.</param>
        /// <param name="resArray">IList object.</param>
        /// <returns>Resulting collection.</returns>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            ADIF_CommandGroup aGroup = (ADIF_CommandGroup)BaseObject;

            // The result list is expected to hold only ADIF_SqlCommand items. Any other element
            // type throws at the cast below.
            if (pd.Name == "SqlCommands")
            {
                ADIF_SqlCommandArray acArr = new ADIF_SqlCommandArray();
                aGroup.SqlCommands.Clear();
                // The order of resArray is kept, so the order chosen in the editor becomes the
                // stored command order.
                for (int i = 0; i < resArray.Count; i++)
                {
                    ADIF_SqlCommand ac;

                    ac = (ADIF_SqlCommand)resArray[i];
                    acArr.Add(ac);
                }
                // A new array is returned rather than filled into the group. Storing it on the
                // object is left to the caller of this override.
                return (acArr);
            }

            // Null tells the caller that this descriptor has no collection result for the
            // property.
            return (null);
        }
        #endregion
    }

	/// <summary>
	/// Provides a descriptor class for ADIF _AttributeArray.
	/// </summary>
    /// <seealso cref="ADIF_AttributeArrayDescriptor"/>
    /// <seealso cref="ADIF_AttributeArrayDescriptor"/>
    /// <seealso cref="ADIF_AttributeDescriptor"/>
    [AlfaClass("AlfaDesignTemplate")]
	public class ADIF_AttributeArrayTemplate
	{
        /// <summary>
        /// Defines the attributes of a ADIF_AttributeArray.
        /// </summary>
		[AlfaDMember("Attributes", "Attributes", IsEditable=false,
			 EditInExpand=ExpandEditModes.All, 
			  DesignEditorType=AlfaPropGridEditorTypes.CollectionEditor,
			   Description="Defines an ordered list of attributes.")]
		public ADIF_AttributeArray attributes;
	}

	/// <summary>
	/// Implements a <see cref="ICustomTypeDescriptor"/> overriding the
	/// GetObjectsForChildEditor method for the ADIF_AttributeArray.
	/// </summary>
    /// <seealso cref="ADIF_AttributeArrayTemplate"/>
    /// <seealso cref="ADIF_AttributeDescriptor"/>
    public class ADIF_AttributeArrayDescriptor : AlfaObjDescriptor 
	{
        /// <summary>
        /// Overriden to initialize the ADIF_AttributeArray Descriptor.
        /// </summary>
        /// <param name="aGrid">ITorlafenPropertyGrid to be used.</param>
        /// <param name="anArray">ADIF_AttributeArray object.</param>
        /// <param name="anEntry">ADIF_Entry object.</param>
        public ADIF_AttributeArrayDescriptor(IAlfaPropertyGrid aGrid, ADIF_AttributeArray anArray,
		    ADIF_Entry anEntry) : base(aGrid, anArray, "ADIF Command Group Description",
		    "ZendeLin.ADIF_AttributeArrayTemplate,ZendeLin", false, anEntry)
		{
		}
        /// <summary>
        /// Overriden to return objects for the collection editor.
        /// </summary>
        /// <param name="pd">TorlafenObjPropDescriptor object.</param>
        /// <param name="attrArray">IList object.</param>
        /// <returns>The TorlafenStrArray object.</returns>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{	
			// "Attributes" must match the second argument of the TorlafenDMember attribute on
			// ADIF_AttributeArrayTemplate.attributes.
			if (pd.Name == "Attributes")
			{
                ArrayList al = new ArrayList();
                // The described object here is the array itself, not an owner holding it. That is
                // why baseObject is cast straight to ADIF_AttributeArray.
                ADIF_AttributeArray aaArr = (ADIF_AttributeArray)baseObject;
                for(int i=0; i<aaArr.Count; i++)
                {
                    // Items are added in index order, so the editor shows the attributes in their
                    // stored order.
                    al.Add(aaArr[i]);
                }
                return(al);
			}

			// For any other property an empty list is returned, so the editor gets a usable,
			// non-null collection.
			return(new AlfaStrArray());
		}
        /// <summary>
        /// Overriden to set the collection edit-result to the object.
        /// </summary>
        /// <param name="pd">TorlafenObjPropDescriptor object.</param>
        /// <param name="resArray">IList object.</param>
        /// <returns>Resulting collection.</returns>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{	
			// The edited items are gathered into a fresh ADIF_AttributeArray. A non-ADIF_Attribute
			// element in resArray throws at the cast.
			if (pd.Name == "Attributes")
			{
                ADIF_AttributeArray aaArr = new ADIF_AttributeArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    ADIF_Attribute aa;
                    aa = (ADIF_Attribute)resArray[i];
                    aaArr.Add(aa);
                }
                // Kept in editor order, since the template describes this as an ordered list.
                return (aaArr);
			}
			// Null means no result for an unrecognised property.
			return(null);
 		}
	}
}
