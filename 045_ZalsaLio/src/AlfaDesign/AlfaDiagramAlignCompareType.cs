/*
 * Internal byte enum with two explicit values and no zero member, so
 * default(AlfaDiagramAlignCompareType) matches neither value.
 */
namespace AlfaDesign
{
	internal enum AlfaDiagramAlignCompareType : byte
	{
		Vertical = 1,
		Horizontal = 2
	}
}
