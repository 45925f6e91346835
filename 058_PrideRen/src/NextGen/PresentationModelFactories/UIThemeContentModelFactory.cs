using System.Drawing;
using QuanoLix;
using AlfaCore;
using MibeNor.Model.UITheme;

namespace PrideRen.NextGen.PresentationModelFactories
{
	/// <summary>
	/// Builds the theme colours and logo of the next-generation UI from the GUI scheme of the
	/// user's model source. The mapping is inferred from the property names on both sides: the
	/// application header is the masthead, the navigation menu is the left navigation panel.
	/// Empty colours are left unset, so the client keeps its own default.
	/// </summary>
	public class UIThemeContentModelFactory
	{
		public UIThemeContentModel Create(AlfaModelSource aMS)
		{
			AlfaGuiScheme scheme = aMS?.GuiScheme;
			if (scheme == null)
			{
				return null;
			}
			string customLogo = string.IsNullOrEmpty(scheme.CustomLogoRelPath) ? null : scheme.CustomLogoRelPath;
			return new UIThemeContentModel()
			{
				BigLogo = customLogo,
				SmallLogo = customLogo,
				PrimaryColor = ToHtml(scheme.AppHeaderBackColor),
				MastheadTextColor = ToHtml(scheme.AppHeaderForeColor),
				MastheadBackgroundColor = ToHtml(scheme.AppHeaderBackColor),
				MastheadBorderColor = ToHtml(scheme.NaviMenuBoundaryLineColor),
				MastheadNewButtonBackgroundColor = ToHtml(scheme.AppHeaderBtnBackColorDropDownShown),
				MastheadNewButtonTextColor = ToHtml(scheme.AppHeaderBtnForeColorDropDownShown),
				PrimaryBackgroundHoverStateColor = ToHtml(scheme.SubmenuItemMouseOverBackColor),
				PrimarySelectedTextColor = ToHtml(scheme.NaviMenuTopItemForeColorDropDownShown),
				MainNavBackgroundColor = ToHtml(scheme.NavigationMenuBackColor),
				MainNavTextColor = ToHtml(scheme.NavigationMenuForeColor),
				MainNavBorderColor = ToHtml(scheme.NaviMenuBoundaryLineColor),
				LeftNavHoverTextColor = ToHtml(scheme.NaviMenuForeColorMouseHover)
			};
		}

		private static string ToHtml(Color aColor)
		{
			return aColor.IsEmpty ? null : AlfaColorTranslator.ToHtml(aColor);
		}
	}
}
