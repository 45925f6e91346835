/*
 * Resolves a subview from an operation name, which serves as the key for a keyed
 * IApplicationLevelSubviewFactory in the service provider; that factory's Create builds the
 * subview.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.SubViews;

internal class ApplicationLevelSubviewCreator
{
    private readonly IServiceProvider _serviceProvider;

    public ApplicationLevelSubviewCreator(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public SubView CreateFromOperation(string operation)
    {
        return GetFactory(operation).Create();
    }

    private IApplicationLevelSubviewFactory GetFactory(string serviceKey)
    {
        // A null or empty key throws before the lookup, and a key with no registered factory
        // throws PrideRenException.
        ArgumentException.ThrowIfNullOrEmpty(serviceKey, nameof(serviceKey));
        var operationConcrete = _serviceProvider.GetKeyedService<IApplicationLevelSubviewFactory>(serviceKey);

        if (operationConcrete is not null)
        {
            return operationConcrete;
        }

        throw new PrideRenException("The subview cannot be created: Button Operation not defined.");
    }
}
