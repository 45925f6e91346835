/*
 * Holds an icon, an href string and a return action as settable properties.
 */
using AlfaCore;

namespace PrideRen;

public class SVGImageCreatingEventArgs
{
	public enum OnReturnAction
	{
		None,
		EmbegImage,
		SetHref
	}

	public DSIconInfo IconInfo { get; set; }
	public string HRef { get; set; }
	public OnReturnAction OnReturn { get; set; }
}
