namespace PrideRen
{
	[TorlafenCore.TorlafenClass("TorlafenDesignTemplate")]
	public class SplashScreenPageTemplate
	{
		[QuanoLix.TorlafenDMember("Caption", "Caption")]
		public bool caption;
		/// <summary>
		/// Shown as "Height x Width", the format ParseSizeString expects.
		/// </summary>
		[QuanoLix.TorlafenDMember("Table Layout (HxW)", "TableLayout")]
		public bool tableLayout;
	}

	public class SplashScreenPageDescriptor : TorlafenObjDescriptor
	{
		public SplashScreenPageDescriptor(ITorlafenPropertyGrid aGrid, SplashScreenPage aPage) : base(aGrid, aPage, "Splash Screen Page", "PrideRen.SplashScreenPageTemplate,PrideRen")
		{
		}
	}
}
