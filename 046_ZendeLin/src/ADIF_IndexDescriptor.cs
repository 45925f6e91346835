using System;
using System.ComponentModel;
using System.Drawing.Design;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Provides a descriptor class for importing index.
    /// </summary>
    /// <seealso cref="ADIF_IndexDescriptor" />
    /// <seealso cref="ADIF_RelationDescriptor" />
    [AlfaClass("AlfaDesignTemplate")]
    public class ADIF_IndexTemplate
    {
        /// <summary>
        /// Defines the Columns element of a ADIF_Index.
        /// </summary>
        [AlfaDMember("Columns", "Columns", EditInExpand = ExpandEditModes.All)]
        public string Columns;
    }

    /// <summary>
    /// Implements a <see cref="ICustomTypeDescriptor"/> overriding the ChangeMember method.
    /// </summary>
    /// <seealso cref="ADIF_IndexTemplate" />
    /// <seealso cref="ADIF_RelationDescriptor" />
    public class ADIF_IndexDescriptor : AlfaObjDescriptor
    {
        #region *** Fields ***
        /// <summary>
        /// The import entry given to the constructor. It is also passed to the base as design info.
        /// </summary>
        private ADIF_ImportEntry parentEntry;   // parent entry
        #endregion

        #region *** Public methods ***
        /// <summary>
        /// Overriden to initialize the ADIF_Index Descriptor.
        /// </summary>
		/// <param name="aGrid">ITorlafenPropertyGrid to be used.</param>
		/// <param name="anObject">ADIF_Index object.</param>
		/// <param name="aParentEntry">ADIF_ImportEntry object.</param>
		public ADIF_IndexDescriptor(IAlfaPropertyGrid aGrid, ADIF_Index anObject,
			ADIF_ImportEntry aParentEntry) : base(aGrid, anObject,
			"ADIF Index Description",
			"ZendeLin.ADIF_IndexTemplate,ZendeLin", false, aParentEntry)
		{
            // Kept so the descriptor can reach the entry that owns this index.
            this.parentEntry= aParentEntry;
		}
        /// <summary>
		/// Overriden to change a member of the Index object.
		/// </summary>
		/// <param name="md">TorlafenMemberDescriptor object.</param>
		/// <param name="aVal">New value of the member.</param>
		/// <returns>True is the change is done.</returns>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			// Index members get no extra validation; changes go straight to the base.
			return(base.ChangeMember(md, aVal));
		}
        #endregion
    }
}
