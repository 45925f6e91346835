using Microsoft.Extensions.FileProviders;

namespace MibeNor.ResourceProviders
{
	/// <summary>
	/// The file provider of the model source runtime files; the web host puts it before wwwroot
	/// in a CompositeFileProvider, so its files take precedence.
	/// </summary>
	public interface IBriritorModelSourceFileProvider : IFileProvider
	{
	}
}
