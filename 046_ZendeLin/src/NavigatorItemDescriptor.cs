/*
 * Grid descriptor for a navigator item that blocks a Text value already used by another item in
 * the start page's navigator. It also serves the collection editor for two lists, Items and
 * Topics. Getting a list returns the item's own list. Setting builds a new typed array from the
 * edited entries: GPNavigatorItemArray for Items and GPTopicArray for Topics. Both methods return
 * null for any other property.
 */
using System;
using System.Collections;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/**
	* NavigatorItemDescriptor is the meta-object of a NavigatorItem object and
	* contains the descriptors of the member properties.
	*
	*/
	public class NavigatorItemDescriptor : DesignerNodeDescriptor
	{
		public NavigatorItemDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) :
			base(aGrid, aNode, aDesigner, "Navigator Item", "ZendeLin.NavigatorItemTemplate,ZendeLin")
		{
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
		{
			GPNavigatorItem g = (GPNavigatorItem)this.baseObject;

			// The item itself is passed to GetAllItemsNames in this check. A matching name throws
			// before base.ChangeMember runs, so the old text stays.
			if ((md.Name == "Text") && (((GPStartPage)this.project.CurrentPage).Navigator.GetAllItemsNames(g).IndexOf(aVal as string) >= 0))
			{
				throw new AlfaSolutionException(Tr.Translate("A navigator item with this name already exists."));
			}

			return base.ChangeMember(md, aVal);
		}

        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            IList arr = null;
            if (pd.Name == "Items")
            {
                arr = ((GPNavigatorItem)this.BaseObject).Items;
            }
            // Items and Topics are separate ifs; since the names differ, at most one branch fills
            // arr.
            if (pd.Name == "Topics")
            {
                arr = ((GPNavigatorItem)this.BaseObject).Topics;
            }

            return arr;
        }

        public override Object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            Object result = null;
            if (pd.Name == "Items")
            {
                GPNavigatorItemArray arr = new GPNavigatorItemArray();
                result = arr;
                for(int i = 0; i < resArray.Count; i++)
                {
                    arr.Add((GPDesignerNode)resArray[i]);
                }
            }
            // Topics entries must be GPTopicBase; each is cast and appended in editor order.
            if (pd.Name == "Topics")
            {
                GPTopicArray arr = new GPTopicArray();
                result = arr;
                for (int i = 0; i < resArray.Count; i++)
                {
                    arr.Add((GPTopicBase)resArray[i]);
                }
            }
            return result;
        }
    }
}
