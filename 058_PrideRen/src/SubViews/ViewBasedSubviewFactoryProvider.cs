/*
 * Picks the subview factory for a view from two keyed ISubViewFactory<AlfaView> services. Views
 * flagged IsDataWorkbench get the data-workbench factory, and every other view gets the generic
 * one.
 */
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.SubViews;

class ViewBasedSubviewFactoryProvider(
    [FromKeyedServices(ViewBasedSubviewFactoryProvider.GenericViewBasedFactoryServiceKey)] ISubViewFactory<AlfaView> genericFactory,
    [FromKeyedServices(ViewBasedSubviewFactoryProvider.DataWorkBenchViewBasedFactoryServiceKey)] ISubViewFactory<AlfaView> dataWorkbenchFactory)
{
    /// <summary>
    /// These keys must match the ones used when the two factories are registered, because
    /// FromKeyedServices resolves each parameter by its key.
    /// </summary>
    internal const string GenericViewBasedFactoryServiceKey = "generic";
    internal const string DataWorkBenchViewBasedFactoryServiceKey = "dataworkbench";

    public ISubViewFactory<AlfaView> Create(AlfaView view) => view.IsDataWorkbench ? dataWorkbenchFactory : genericFactory;
}
