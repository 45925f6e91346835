using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/**
	* WelcomePaneDescriptor is the meta-object of a WelcomePane object and
	* contains the descriptors of the member properties.
	*
	*/
	public class WelcomePaneDescriptor : DesignerNodeDescriptor
	{
		public WelcomePaneDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) : 
			base(aGrid, aNode, aDesigner, "Welcome Panel", "ZendeLin.WelcomePaneTemplate,ZendeLin")
		{}

		public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
		{
			// The logo address must be a valid URL and must not be a javascript URL, otherwise the
			// change is refused.
			if(md.Name=="LogoUrl")
			{
				string str = (string) aVal;
				if(!(AlfaUrlManager.IsValidURL(str) && !AlfaUrlManager.IsJavascriptURL(str)))
					throw new AlfaSolutionException(Tr.Translate("Invalid URL"));
			}

			return base.ChangeMember(md, aVal);
		}		
	}
}
