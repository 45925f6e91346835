/*
 * Exposes an AlfaGuiScheme to the property grid, laying out its members from the template type
 * named in the constructor. Edits pass through ChangeMember, which validates the new value before
 * the base class applies it. After the base applies a change to either logo-link flag,
 * ChangeMember reruns EnableFields, because the visibility of the logo URL fields depends on those
 * flags. GetNextDescriptor builds a dedicated child descriptor, with this descriptor as its
 * parent, for each nested style object so it can be expanded in the grid.
 * PreventInplaceEditing_DesignTime gets a fixed three-entry value list through the three
 * collection overrides.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	public class AlfaGuiSchemeDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// The Name member is disabled for the default scheme, so it cannot be renamed from the
		/// grid. EnableFields runs once here so that the initial visibility matches the scheme's
		/// current flags.
		/// </summary>
		public AlfaGuiSchemeDescriptor(IAlfaPropertyGrid aGrid, AlfaGuiScheme aStyleObj) :
			base(aGrid, aStyleObj, "Briritor Style Object", "ZendeLin.AlfaGuiSchemeTemplate,ZendeLin")
		{
			bHasCollapseButton = true;
			((AlfaObjPropDescriptor)Members.Find("Name", false)).IsEnabled = !aStyleObj.Default;
			EnableFields();
		}

		/// <summary>
		/// Hides a logo URL field while its logo is linked to home. For example,
		/// ProductLogoLinkedToHome true hides ProductLogoURL. LoginLogoFileDesign is shown only on
		/// the default scheme. The cast relies on the base object being the AlfaGuiScheme passed to
		/// the constructor.
		/// </summary>
		void EnableFields()
		{
			AlfaGuiScheme owner = baseObject as AlfaGuiScheme;
			SetMemberVisible("ProductLogoURL", !owner.ProductLogoLinkedToHome);
			SetMemberVisible("CustomLogoURL", !owner.CustomLogoLinkedToHome);
			SetMemberVisible("LoginLogoFileDesign", owner.Default);
		}

		/// <summary>
		/// Every check throws before base.ChangeMember runs, so a rejected value is never written
		/// to the scheme.
		/// </summary>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if (((MemberDescriptor)md).Name == "Name")
			{
				// The name must pass MMDesignUtils.CheckName, called with false and a limit
				// argument of 128. It is then refused if it equals "Default Scheme" or if
				// ms.ViewManager.GuiSchemes already returns a scheme by that name.
				MMDesignUtils.CheckName((string)aVal, false, 128);
				if ((string)aVal == "Default Scheme" || ms.ViewManager.GuiSchemes.FindByName((string)aVal) != null)
					throw new Exception(Tr.Translate("Name already used or reserved."));
			}
			if (((MemberDescriptor)md).Name == "ProductLogoURL" || ((MemberDescriptor)md).Name == "CustomLogoURL")
			{
				// A null or empty URL skips the checks, so clearing the field is allowed. Any
				// other text must pass IsValidURL and must not be a javascript URL.
				string sURL = (string)aVal;
				if (!string.IsNullOrEmpty(sURL))
				{
					if (!AlfaUrlManager.IsValidURL(sURL) || AlfaUrlManager.IsJavascriptURL(sURL))
					{
						throw new AlfaSolutionException(Tr.Translate("Invalid URL"));
					}
				}
			}
			// EnableFields reads the flags from the scheme object, so it has to run after the base
			// call has stored the new value.
			bool bChanged = base.ChangeMember(md, aVal);
			if (((MemberDescriptor)md).Name == "ProductLogoLinkedToHome" || ((MemberDescriptor)md).Name == "CustomLogoLinkedToHome")
				EnableFields();
			return bChanged;
		}

		/// <summary>
		/// Maps a member's getter name to the descriptor that expands it. Names not listed here
		/// keep the base result.
		/// </summary>
		public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
		{
			AlfaObjDescriptor descr = null;
			AlfaGuiScheme styleObj = baseObject as AlfaGuiScheme;
			descr = base.GetNextDescriptor(attr);
			// If reflection finds no property with the getter name, descr keeps the result of the
			// base call made just above.
			switch (attr.Getter)
			{
				case "AutomatedHelpWinPosDefault":
				case "AutomatedHelpWinPosCockpit":
				case "AutomatedHelpWinPosHelpBot":
				case "AutomatedHelpWinPosChatBot":
				case "AutomatedHelpWinPosUserProfile":
				case "AutomatedHelpWinPosGraphicView":
				case "AutomatedHelpWinPosFeedbackBot":
				case "AutomatedHelpWinPosGuidePage":
				case "AutomatedHelpWinPosGuideView":
				case "CheckFeedbackObjectPosWizard":
				case "AutomatedHelpWinPosGuideViewPanel":
				case "AutomatedHelpWinPosBrodcastMessge":
				case "AutomatedHelpWinPosBusinessFunction":
				case "AutomatedHelpWinPosObjectView":
				case "AutomatedHelpWinPosEditor":
				case "AutomatedHelpWinPosWizard":
				case "AutomatedHelpWinPosReport":
				case "EventFeedbackPosWizard":
				case "AutomatedHelpWinPosMyLastEventFeedbackBot":
				case "AutomatedGuidedNavWindowPos":
					// One case block serves every AutomatedHelpWindowPos property: the getter is
					// looked up by name and invoked on the scheme. If the property's value is not
					// an AutomatedHelpWindowPos, the "as" cast passes null to the child
					// descriptor.
					PropertyInfo pi = styleObj.GetType().GetProperty(attr.Getter);
					if (pi != null)
					{
						AlfaGuiScheme.AutomatedHelpWindowPos winPos = pi.GetGetMethod().Invoke(styleObj, null) as AlfaGuiScheme.AutomatedHelpWindowPos;
						descr = new AutomatedHelpWindowPositionDescriptor(grid, winPos, this);
					}
					break;
				case "EditorStyle":
					pi = styleObj.GetType().GetProperty(attr.Getter);
					if (pi != null)
					{
						AlfaGuiScheme.EditorRenderingOptioins options = pi.GetGetMethod().Invoke(styleObj, null) as AlfaGuiScheme.EditorRenderingOptioins;
						descr = new EditorRenderingOptioinsDescriptor(grid, options, this);
					}
					break;
				case "ObjectPrifileToolbarStyle":
				case "PresObjectToolbarStyle":
					pi = styleObj.GetType().GetProperty(attr.Getter);
					if (pi != null)
					{
						AlfaGuiScheme.PresentationToolbarStyle toolbarStyle = pi.GetGetMethod().Invoke(styleObj, null) as AlfaGuiScheme.PresentationToolbarStyle;
						descr = new ToolbarStyleDescriptor(grid, toolbarStyle, this);
					}
					break;
				// The remaining nested objects are read through their typed properties, so no
				// reflection is needed.
				case "CommonContainerSkin":
					descr = new ControlStyleDescriptor(grid, styleObj.CommonContainerSkin, this);
					break;
				case "PrimaryButtonSkin":
					descr = new ControlStyleDescriptor(grid, styleObj.PrimaryButtonSkin, this);
					break;
				case "SecondaryButtonSkin":
					descr = new ControlStyleDescriptor(grid, styleObj.SecondaryButtonSkin, this);
					break;
				case "ViewControlsSkin":
					descr = new ControlStyleDescriptor(grid, styleObj.ViewControlsSkin, this);
					break;
				case "WinCaptStyles":
					descr = new WindowsCaptionStylesDescriptor(grid, styleObj.WinCaptStyles, this);
					break;
				case "CockpitContObjsBehaviour":
					descr = new CockpitContainedObjectsBehaviourDescriptor(grid, styleObj.CockpitContObjsBehaviour, this);
					break;
				case "TabBottomPaddings":
					descr = new TabBottomPaddingStyleDescriptor(grid, styleObj.TabBottomPaddings, this);
					break;
				case "MatrixItemInsetMarginsDesign":
					descr = new MarginsDesignDescriptor(grid, styleObj.MatrixItemInsetMarginsDesign, this);
					break;
				default:
					descr = base.GetNextDescriptor(attr);
					break;
			}
			return descr;
		}

		/// <summary>
		/// Only PreventInplaceEditing_DesignTime gains a value list. Every other member defers to
		/// the base class.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (((MemberDescriptor)md).Name == "PreventInplaceEditing_DesignTime")
				return true;
			return base.HasMemberCollection(md);
		}

		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (((MemberDescriptor)md).Name == "PreventInplaceEditing_DesignTime")
			{
				// The list has three entries, in this order: an empty string, "True", and "False".
				AlfaStrArray col = new AlfaStrArray();
				col.Add("");
				col.Add("True");
				col.Add("False");
				return new TypeConverter.StandardValuesCollection(col);
			}
			return base.GetMemberCollection(md);
		}

		/// <summary>
		/// Marks the three-entry list as exclusive for this member, matching the two overrides
		/// above.
		/// </summary>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (((MemberDescriptor)md).Name == "PreventInplaceEditing_DesignTime")
				return true;
			return base.IsMemberCollectionExclusive(md);
		}
	}
}
