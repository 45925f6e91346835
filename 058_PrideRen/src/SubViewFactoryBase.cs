
namespace PrideRen;

/// <summary>
/// Provides Access to the surrounding PresentationManager and enables the express the type
/// of SubView the specific factory will create
/// </summary>
/// <typeparam name="T">The semantic object, the factory creates views for - for example TorlafenHtmlDoc for interactions with StructuredDocuments</typeparam>
internal abstract class SubViewFactoryBase<T> : ISubViewFactory<T>
{
    protected readonly Infrastructure.IAlfaPresentationManagerAccessor pmAccessor;
    /// <summary>
    /// Resolved through the accessor on every use rather than captured at construction.
    /// </summary>
    protected AlfaPresentationManager pm => pmAccessor.PresentationManager;
    public SubViewFactoryBase(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor)
    {
        pmAccessor = aPmAccessor;
    }

    public abstract SubView Create(T semanticObject);

    /// <summary>
    /// Registering adds the panel to the application's list, so its submit and close events are
    /// routed to it.
    /// </summary>
    protected void RegisterSubView(SubView aSubView)
    {
        pm.App.SubViews.RegisterSubView(aSubView);
    }
}
