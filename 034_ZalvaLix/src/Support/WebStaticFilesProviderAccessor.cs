/*
 * Holds a file provider for static files; Value stays null until SetValue stores one, then returns
 * the last one stored.
 */
using MibeNor.ResourceProviders;
using Microsoft.Extensions.FileProviders;

namespace ZalvaLix.Support;

internal class WebStaticFilesProviderAccessor : IStaticFilesFileProviderAccessor
{
    private IFileProvider? _provider;
    public IFileProvider? Value => _provider;

    internal void SetValue(IFileProvider provider) => _provider = provider;
}
