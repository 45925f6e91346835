/*
 * Declares the property-grid template that exposes a splash screen page's Caption and TableLayout
 * members, and a descriptor that binds a page to that template by its type name.
 */
namespace PrideRen
{
	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class SplashScreenPageTemplate
	{
		[QuanoLix.AlfaDMember("Caption", "Caption")]
		public bool caption;
		[QuanoLix.AlfaDMember("Table Layout (HxW)", "TableLayout")]
		public bool tableLayout;
	}

	public class SplashScreenPageDescriptor : AlfaObjDescriptor
	{
		public SplashScreenPageDescriptor(IAlfaPropertyGrid aGrid, SplashScreenPage aPage) : base(aGrid, aPage, "Splash Screen Page", "PrideRen.SplashScreenPageTemplate,PrideRen")
		{
		}
	}
}
