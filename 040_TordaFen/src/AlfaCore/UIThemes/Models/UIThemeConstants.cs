/*
 * Lowercase image file extensions, without dots, that themes support.
 */
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore.UIThemes.Models
{
	public class UIThemeConstants
	{
		public static List<string> SupportedImageTypes = new List<string> { "svg", "jpg", "png", "jpeg" };
	}
}
