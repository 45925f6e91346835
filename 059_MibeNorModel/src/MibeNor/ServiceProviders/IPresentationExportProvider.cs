/*
 * Declares one method returning an untyped image object for an AlfaControlModelBase model.
 */
using MibeNor.Model.Response;

namespace MibeNor.ServiceProviders
{
	public interface IPresentationExportProvider
	{
		object GetImage(AlfaControlModelBase poModel);
	}
}
