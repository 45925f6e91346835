using System;
using System.ComponentModel;
using System.Drawing.Design;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Provides a descriptor class for importing relation.
	/// </summary>
    /// <seealso cref="ADIF_RelationDescriptor" />
    /// <seealso cref="ADIF_IndexDescriptor" />
	[AlfaClass("AlfaDesignTemplate")]
	public class ADIF_RelationTemplate
	{
        /// <summary>
        /// Defines the From Class element of a ADIF_RelationTemplate.
        /// </summary>
		[AlfaDMember("From Class", "FromClass", HasConverter=true,
						 EditInExpand=ExpandEditModes.All)]
		public string FromClass;
        /// <summary>
        /// Defines the From Column element of a ADIF_RelationTemplate.
        /// </summary>
		[AlfaDMember("From Column", "FromColumn",
						 EditInExpand=ExpandEditModes.All)]
		public string FromColumn;
        /// <summary>
        /// Defines the To Class element of a ADIF_RelationTemplate.
        /// </summary>
		[AlfaDMember("To Class", "ToClass", HasConverter=true,
						 EditInExpand=ExpandEditModes.All)]
		public string ToClass;
        /// <summary>
        /// Defines the To Column element of a ADIF_RelationTemplate.
        /// </summary>
		[AlfaDMember("To Column", "ToColumn",
						 EditInExpand=ExpandEditModes.All)]
		public string ToColumn;
        /// <summary>
        /// Defines the relation name element of a ADIF_RelationTemplate.
        /// </summary>
		[AlfaDMember("Relation Name", "Name", HasConverter=true,
						 EditInExpand=ExpandEditModes.All)]
        public string Name;
        /// <summary>
        /// Defines the Clear Before Create element of a ADIF_RelationTemplate.
        /// </summary>
        [AlfaDMember("Clear Before Create", "ClearBeforeCreate",
						 EditInExpand=ExpandEditModes.All)]
        public bool bClearBeforeCreate;
	}

	/// <summary>
	/// Implements a <see cref="ICustomTypeDescriptor"/> overriding the 
	/// GetMemberCollection, HasMemberCollection, IsMemberCollectionExclusive, 
	/// ChangeMember methods.
	/// </summary>
    /// <seealso cref="ADIF_RelationTemplate" />
    /// <seealso cref="ADIF_IndexDescriptor" />
	public class ADIF_RelationDescriptor : AlfaObjDescriptor
	{
        #region *** Fields ***
        /// <summary>
        /// This keeps the entry passed to the constructor. The base receives the same entry as its
        /// design info.
        /// </summary>
        private ADIF_ImportEntry parentEntry;   // parent entry
        #endregion

        #region *** Public methods ***
        /// <summary>
        /// Overriden to initialize the ADIF_Relation Descriptor.
        /// </summary>
        /// <param name="aGrid">ITorlafenPropertyGrid to be used.</param>
        /// <param name="anObject">ADIF_Relation object.</param>
        /// <param name="aParentEntry">ADIF_ImportEntry object.</param>
		public ADIF_RelationDescriptor(IAlfaPropertyGrid aGrid, ADIF_Relation anObject,
			ADIF_ImportEntry aParentEntry) : base(aGrid, anObject,
			"ADIF Relation Description",
			"ZendeLin.ADIF_RelationTemplate,ZendeLin", false, aParentEntry)
		{
            // Stored so the descriptor can reach the import entry the relation belongs to.
            this.parentEntry= aParentEntry;
		}

        /// <summary>
		/// Overriden to change a member of the Relation object.
		/// </summary>
		/// <param name="md">TorlafenMemberDescriptor object.</param>
		/// <param name="aVal">New value of the member.</param>
		/// <returns>True is the change is done.</returns>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			// No relation-specific checks are made; every change goes straight to the base
			// handling.
			return(base.ChangeMember(md, aVal));
        }

        /// <summary>
        /// Overriden to indicate that the specified member has a combo box.
        /// </summary>
        /// <param name="md">The specified member.</param>
        /// <returns>True/False.</returns>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            // FromClass, ToClass and Name get a pick list. Their template members are declared
            // with HasConverter=true for this.
            if(md.Name == "FromClass")
                return(true);

            if(md.Name == "ToClass")
                return(true);

            if (md.Name == "Name")
                return (true);
           

            return(base.HasMemberCollection(md));
        }

        /// <summary>
        /// Overriden to indicate that the specified member has an editable combo-box.
        /// </summary>
        /// <param name="md">The specified member.</param>
        /// <returns>True/False.</returns>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            // These three members are exclusive, so the user must choose from the list and cannot
            // type a free value.
            if (md.Name == "FromClass")
                return (true);

            if (md.Name == "ToClass")
                return (true);

            if (md.Name == "Name")
                return (true);

            // Every other member keeps whatever the base descriptor decides.
            return (base.IsMemberCollectionExclusive(md));
        }

        /// <summary>
        /// Overriden to fill-in the combo box for the specified member.
        /// </summary>
        /// <param name="md">The specified member.</param>
        /// <returns>The StandardValuesCollection object.</returns>
        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            // The relation is read on each call, so the Name list always follows the current
            // FromClass value.
            ADIF_Relation aRel = (ADIF_Relation)baseObject;

            if (md.Name == "Name")
            {
                // With no FromClass chosen there is no class to inspect, and the Name member falls
                // through to the base list.
                if(aRel.FromClass != "")
                {
                    // FindClassByName returns null for an unknown class name. In that case the
                    // Name list also falls back to the base.
                    AlfaClass fromClass = ms.FindClassByName(aRel.FromClass);
                    if (fromClass != null)
                    {
                        AlfaPropertyArray propArr = fromClass.GlobalProperties;
                        // The array is pre-sized to the property count, which is the upper bound
                        // on reference properties.
                        AlfaStrArray aNames = new AlfaStrArray(propArr.Count);
                        for (int i = 0; i < propArr.Count; i++)
                        {
                            AlfaProperty prop = (AlfaProperty)propArr[i];
                            // Only reference properties are offered as relation names. A class
                            // with none leaves the list empty.
                            if (prop.IsReference())
                                aNames.Add(prop.Name);
                        }
                        aNames.Sort();
                        // An empty list is not returned, so the base collection is used instead of
                        // an empty combo box.
                        if (aNames.Count > 0)
                            return (new TypeConverter.StandardValuesCollection(aNames));
                    }
                }
            }
            // Both class members share one list. It holds every model class that has a table,
            // sorted by name.
            if (md.Name == "FromClass" || md.Name== "ToClass")
			{
                // The initial capacity of 1000 is only a sizing hint. It does not cap the number
                // of classes listed.
                AlfaStrArray strArr = new AlfaStrArray(1000);
                for (int i = 0; i < ms.Classes.Count; i++)
                {
                    AlfaClass aClass = (AlfaClass)ms.Classes[i];
                    if (aClass.HasTable)
                        strArr.Add(aClass.Name);
                }
                strArr.Sort();
                // A model with no table classes falls back to the base collection.
                if (strArr.Count > 0)
                    return (new TypeConverter.StandardValuesCollection(strArr));
            }
            // Reached for other members, and also for the empty cases above.
            return (base.GetMemberCollection(md));
        }
        #endregion
	}
}
