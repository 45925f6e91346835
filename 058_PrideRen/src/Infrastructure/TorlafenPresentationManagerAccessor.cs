/*
 * Holds a settable, possibly null presentation manager reference for code that reads it later.
 */
#region

using MibeNor;

#endregion

namespace PrideRen.Infrastructure;

/// <inheritdoc cref="ITorlafenPresentationManagerAccessor" />
class AlfaPresentationManagerAccessor : IAlfaPresentationManagerAccessor
{
    public AlfaPresentationManager? PresentationManager { get; set; }
}
