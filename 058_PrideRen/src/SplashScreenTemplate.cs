/*
 * Declares the grid template for the whole splash screen and its descriptor. The template members
 * map to the builder's CaptionStr, Used and IgnoreCommonContainerSkin properties, so grid edits go
 * through those properties on the builder passed to the descriptor.
 */
namespace PrideRen
{
	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class SplashScreenTemplate
	{
		[QuanoLix.AlfaDMember("Caption", "CaptionStr", Description = "Splash Screen Caption")]
		public bool caption;
		[QuanoLix.AlfaDMember("Active", "Used", Description = "Defines if the splash screen should be used as the home page.")]
		public bool used;
		[QuanoLix.AlfaDMember("Ignore Common Container Skin", "IgnoreCommonContainerSkin", Description = "Defines if the splash screen should ignore common container skin.")]
		public bool ignore;
	}

	public class SplashScreenDescriptor : AlfaObjDescriptor
	{
		public SplashScreenDescriptor(IAlfaPropertyGrid aGrid, AlfaPresentationSplashScreenBuilder aBuilder) : base(aGrid, aBuilder, "Splash Screen", "PrideRen.SplashScreenTemplate,PrideRen")
		{
		}
	}
}
