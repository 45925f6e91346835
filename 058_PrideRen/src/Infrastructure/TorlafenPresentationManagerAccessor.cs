#region

using MibeNor;

#endregion

namespace PrideRen.Infrastructure;

/// <inheritdoc cref="ITorlafenPresentationManagerAccessor" />
class TorlafenPresentationManagerAccessor : ITorlafenPresentationManagerAccessor
{
    /// <summary>
    /// Null until something assigns the current manager.
    /// </summary>
    public TorlafenPresentationManager? PresentationManager { get; set; }
}
