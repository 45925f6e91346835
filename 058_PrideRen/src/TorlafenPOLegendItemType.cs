/*
 * Kinds of legend item, from a plain shape (0) to an arc image (5).
 */
namespace PrideRen
{
	public enum AlfaPOLegendItemType
	{
		Shape = 0,
		ShapeWithCaption = 1,
		Icon = 2,
		POImage = 3,
		PObject = 4,
		ArcImage = 5,
	}
}
