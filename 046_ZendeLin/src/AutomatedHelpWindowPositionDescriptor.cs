/*
 * Describes one AutomatedHelpWindowPos with three members: WindowPos, Width and Height.
 * AlfaGuiSchemeDescriptor creates this descriptor for each window-position property of a scheme.
 * The descriptor hides the size members when the object does not ask for them, limits Width and
 * Height to the range 20 to 90, and marks WindowPos's value list as exclusive.
 */
using System;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{

	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class AutomatedHelpWindowPositionTemplate
	{
		/// <summary>
		/// The second attribute argument is the member name that the descriptor's name checks and
		/// SetMemberVisible calls refer to.
		/// </summary>
		[AlfaDMember("Window Position", "WindowPos", EditInExpand = ExpandEditModes.ReadOnly)]
		public String windowPos;
		[AlfaDMember("Width", "Width", EditInExpand = ExpandEditModes.ReadOnly,
			Description = "Window Width in Percentage of Browser's Window Width")]
		public String width;
		[AlfaDMember("Height", "Height", EditInExpand = ExpandEditModes.ReadOnly,
			Description = "Window Height in Persent of the Browser's Window Height.")]
		public String height;
	}

	public class AutomatedHelpWindowPositionDescriptor : AlfaObjDescriptor
	{
		public AutomatedHelpWindowPositionDescriptor(IAlfaPropertyGrid aGrid, AlfaGuiScheme.AutomatedHelpWindowPos aWinPosObj, AlfaObjDescriptor aParent) :
			base(aGrid, aWinPosObj, "Automated Help Window Position", "ZendeLin.AutomatedHelpWindowPositionTemplate,ZendeLin", aParent)
		{
			// With a null object, all three members stay visible.
			if (aWinPosObj != null && !aWinPosObj.ShowSizeDescriptors)
			{
				SetMemberVisible("Width", false);
				SetMemberVisible("Height", false);
			}
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if (((MemberDescriptor)md).Name == "Width" || ((MemberDescriptor)md).Name == "Height")
			{
				// The value is cast to int before the range check. For example, 19 and 91 throw,
				// while 20 and 90 are accepted.
				int val = (int)aVal;
				if (val < 20 || val > 90)
					throw new Exception(Tr.Translate("Window dimensions must be between 20 and 90."));
			}
			return base.ChangeMember(md, aVal);
		}

		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (((MemberDescriptor)md).Name == "WindowPos")
				return true;
			return base.IsMemberCollectionExclusive(md);
		}

	}
}
