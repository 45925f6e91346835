/*
 * PowerPoint export formats: default, widescreen 16x9, standard 4x3, or another widescreen
 * variant.
 */
namespace AlfaCore
{
	public enum PowerPointExportFormat
	{
		Default,
		Widescreen_16x9,
		Standard_4x3,
		WidescreenX4,
	}
}
