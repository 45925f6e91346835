/*
 * Property-grid descriptor for an external link that shows either the Email member or the Url and
 * Relative members, depending on the node's EmailLink flag. The choice is made when the descriptor
 * is built and made again after every member change, so switching the flag swaps the visible
 * fields at once.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	public class ExternalLinkDescriptor : DesignerNodeDescriptor
	{
		public ExternalLinkDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) :
			base(aGrid, aNode, aDesigner, "External Link", "ZendeLin.ExternalLinkTemplate,ZendeLin")
        {
            EnableFields();
        }

		public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
		{
            bool result = base.ChangeMember(md, aVal);
            // Runs after the base change so that the visibility reads the EmailLink value just
            // written.
            EnableFields();
            return result;
		}

        private void EnableFields()
        {
            GPExternalLink obj = this.baseObject as GPExternalLink;
            SetMemberVisible("Email", obj.EmailLink);
            SetMemberVisible("Url", !(obj.EmailLink));
            SetMemberVisible("Relative", !(obj.EmailLink));
        }
   }
}
