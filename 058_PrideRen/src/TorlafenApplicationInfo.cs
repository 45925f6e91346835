/*
 * Plain holder for the application's logo, caption and font settings; all fields are public and it
 * has no logic.
 */
using System.Drawing;
using QuanoLix;

namespace PrideRen
{
	public class AlfaApplicationInfo
	{
		public string LogoImageDatabank;
		public System.Drawing.Image LogoImage;
		public ImageAlign LogoImageAlign;
		public int LogoContentLeft;
		public int LogoContentHeight;
		public string Caption;
		public  string FontName;
		public  float FontSize;
		public  Color FontColor;
	};
}
