namespace PrideRen
{
    /// <summary>
    /// The Class Based Content Area.
    /// </summary>
    class ClassBasedContentArea : ContentAreaBase
    {
        /// <summary>
        /// Internal, so only this assembly can create one; the manager and view go straight to
        /// ContentAreaBase.
        /// </summary>
        internal ClassBasedContentArea(AlfaPresentationManager aPm, AlfaView aView) : base(aPm, aView)
        {
        }
    }

    /// <summary>
    /// The Immutable Content Area.
    /// </summary>
    class ImmutableContentArea : ContentAreaBase
    {
        /// <summary>
        /// Adds no members; it differs from the other areas only by its type.
        /// </summary>
        internal ImmutableContentArea(AlfaPresentationManager aPm, AlfaView aView) : base(aPm, aView)
        {
        }
    }

    /// <summary>
    /// The Non-Class Based Content Area.
    /// </summary>
    class NonClassBasedContentArea : ContentAreaBase
    {
        internal NonClassBasedContentArea(AlfaPresentationManager aPm, AlfaView aView) : base(aPm, aView)
        {
        }
    }
}
