/*
 * Exposes a single IFileProvider through the read-only Value property.
 */
using Microsoft.Extensions.FileProviders;

namespace MibeNor.ResourceProviders
{
	public interface IStaticFilesFileProviderAccessor
	{
		IFileProvider Value { get; }
	}
}
