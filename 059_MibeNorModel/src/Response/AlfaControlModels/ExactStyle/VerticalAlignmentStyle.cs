/*
 * Lists vertical alignments, and None is implicitly zero, the default value.
 */
namespace MibeNor.Model.Response.AlfaControlModels.ExactStyle
{
	public enum VerticalAlignmentStyle
	{
		None,
		Top,
		Middle,
		Bottom,
	}
}
