/*
 * Grid descriptor for a search field, built on AppLinkDescriptor, that shows LookAheadColumsStr
 * only while UseLookAhead is set. It checks that member's text before it is stored. Visibility is
 * set in the constructor and set again after each change that passes the check.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	public class SearchDescriptor : AppLinkDescriptor
	{
		public SearchDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) :
			base(aGrid, aNode, aDesigner, "Search Field", "ZendeLin.SearchTemplate,ZendeLin")
		{
            EnableFields();
		}

        private void EnableFields()
        {
            GPSearch obj = this.baseObject as GPSearch;
            SetMemberVisible("LookAheadColumsStr", obj.UseLookAhead);
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
        {
            // GPSearch.CheckLookAheadColumnsString decides; per the message, an empty string or a
            // list such as "1,3,4" passes, and a failure throws before anything is stored.
            if ((md.Name == "LookAheadColumsStr") && !(GPSearch.CheckLookAheadColumnsString((string)aVal, null)))
            {
                throw new AlfaSolutionException(Tr.Translate("Invalid input: The data input either should be empty or a list of comma-separated integer numbers."));
            }
            bool result = base.ChangeMember(md, aVal);
            EnableFields();
            return result;
        }
    }
}
