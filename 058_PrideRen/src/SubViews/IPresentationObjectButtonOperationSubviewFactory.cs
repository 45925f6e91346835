/*
 * Creates a SubView for a given presentation object's button operations.
 */
namespace PrideRen.SubViews
{
	public interface IPresentationObjectButtonOperationSubviewFactory
	{
		SubView Create(AlfaPresentationObject presentationObject);
	}
}
