/*
 * Grid descriptor for a navigator that serves the collection editor for its Items list.
 * GetObjectsForCollectionEditor hands the editor the navigator's current item list.
 * SetObjectsFromCollectionEditor builds a new GPNavigatorItemArray from the edited entries and
 * returns it. For any other property both methods return null.
 */
using System;
using System.Collections;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/**
	* NavigatorDescriptor is the meta-object of a Navigator object and
	* contains the descriptors of the member properties.
	*
	*/
    public class NavigatorDescriptor : DesignerNodeDescriptor
    {
        public NavigatorDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) :
            base(aGrid, aNode, aDesigner, "Navigator", "ZendeLin.NavigatorTemplate,ZendeLin")
        {}

        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            IList arr = null;
            if (pd.Name == "Items")
            {
                arr = ((GPNavigator)this.BaseObject).Items;
            }
            return arr;
        }

        public override Object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            GPNavigatorItemArray arr = null;
            if (pd.Name == "Items")
            {
                arr = new GPNavigatorItemArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    // Each entry is cast to GPDesignerNode and added in editor order; an entry of
                    // another type throws InvalidCastException.
                    arr.Add((GPDesignerNode)resArray[i]);
                }
            }
            return arr;
        }
    }
}
