/*
 * Grid descriptor for an internal link whose NavigatorItemName member is edited as an exclusive
 * list of the navigator item names of the current start page. HasMemberCollection and
 * IsMemberCollectionExclusive mark that member as having such a list, and GetMemberCollection
 * supplies the names. ChangeMember then looks up the item with the chosen name and attaches it to
 * the link before the base change stores the name.
 */
using System;
using System.Collections;
using System.ComponentModel;

using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;

namespace ZendeLin
{
	public class InternalLinkDescriptor : DesignerNodeDescriptor
	{
		public InternalLinkDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) :
			base(aGrid, aNode, aDesigner, "Link", "ZendeLin.InternalLinkTemplate,ZendeLin")
		{}

		public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
        {
            if (md.Name == "NavigatorItemName")
            {
                GPInternalLink link = (GPInternalLink)this.baseObject;
                // Casts the project's current page to GPStartPage and finds the item by its text,
                // so the name picked from the list leads back to its item.
                GPNavigatorItem found = ((GPStartPage)this.project.CurrentPage).Navigator.FindItemByText((string)aVal);
                link.NavigatorItem = found;
            }

			return base.ChangeMember(md, aVal);
		}

        /// <summary>
        /// Only NavigatorItemName gets a value list; other members follow the base rules.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "NavigatorItemName")
                return true;           
            return base.HasMemberCollection (md);
        }

        /// <summary>
        /// For NavigatorItemName, the list is marked as exclusive.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "NavigatorItemName")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }

        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "NavigatorItemName")
            {
                // Called with null, unlike the rename check in NavigatorItemDescriptor, which
                // passes the item being renamed.
                AlfaStrArray result = ((GPStartPage)this.project.CurrentPage).Navigator.GetAllItemsNames(null);
                TypeConverter.StandardValuesCollection values = new TypeConverter.StandardValuesCollection(result);
                return values;
            }
            return base.GetMemberCollection(md);
        }
    }
}
