/*
 * Shows the mapping list of an AlfaPublicationEntry as one grid row that is edited through a
 * collection editor. GetObjectsForCollectionEditor gives the editor a copy of obj.Mappings, and
 * SetObjectsFromCollectionEditor writes the result back into the entry's own list. ChangeMember
 * and OwnsValue claim that row, so the generic member path leaves the list alone. The constructor
 * locks every row while the entry's top parent is Active.
 */
using AlfaCore;
using PrideRen;
using System.Collections;
using QuanoLix;

namespace ZendeLin
{
	[AlfaClass("AlfaDesignTemplate")]
	public class MappingInfoArrayTemplate
	{
		/// <summary>
		/// Both arguments are Mappings; the second one is the member name that the descriptor's
		/// md.Name and pd.Name checks compare against.
		/// </summary>
		[AlfaDMember("Mappings", "Mappings", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.AlfaObjIdListEdit, Description = "Defines an ordered list of items.")] public int items;
	}
	public class MappingInfoArrayDescriptor : AlfaObjDescriptor
	{
		public MappingInfoArrayDescriptor(IAlfaPropertyGrid aGrid, AlfaPublicationEntry anObject)
			: base(aGrid, anObject, "Publication description", "ZendeLin.MappingInfoArrayTemplate,ZendeLin")
		{
			EnableMembers();
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			AlfaPublicationEntry obj = (AlfaPublicationEntry)baseObject;

			if( md.Name == "Mappings" )
            {
				// Returns true without calling the base, so the list is never assigned as a whole
				// value. Changes reach it only through SetObjectsFromCollectionEditor.
				return true;
            }

			return base.ChangeMember(md, aVal);
		}

		public override bool OwnsValue(AlfaMemberDescriptor md)
		{
			if (md.Name == "Mappings")
				return true;

			return base.OwnsValue(md);
		}

        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
			AlfaPublicationEntry obj = (AlfaPublicationEntry)base.BaseObject;

			if (pd.Name == "Mappings")
			{
				ArrayList arr = new ArrayList();
				// Copies the items into a separate list, so adding, removing or reordering items
				// in the editor leaves obj.Mappings as it is until the result is written back.
				for (int i = 0; i < obj.Mappings.Count; i ++)
                {
					arr.Add(obj.Mappings[i]);
				}

				return arr;
			}

			return new ArrayList();
		}

        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
			if( pd.Name == "Mappings")
            {
                AlfaPublicationEntry obj = (AlfaPublicationEntry)base.BaseObject;
                ArrayList oldArr = obj.Mappings;
                // Refills the entry's existing list in place instead of replacing it. An element
                // that is not an AlfaMappingInfo makes the cast throw after the clear.
                oldArr.Clear();
                for (int i = 0; i < resArray.Count; i++)
                {
                    AlfaMappingInfo mi = (AlfaMappingInfo)resArray[i];
                    oldArr.Add(mi);
                }

                return new ArrayList();
            }

			return null;
		}

		protected void EnableMembers()
		{
			// When the top parent is in state Active, every member is disabled and made read-only.
			// Any other state enables and unlocks them all.
			bool bLock = ((AlfaPublicationEntry)baseObject).TopParent.State == AlfaReport.States.Active;

			for (int i = 0; i < Members.Count; i++)
			{
				AlfaObjPropDescriptor pd = (AlfaObjPropDescriptor)Members[i];
				pd.IsEnabled = !bLock;
				pd.IsEditable = !bLock;
			}

			grid.Refresh();
		}
	}
}
