namespace PrideRen
{
    /// <summary>
    /// Shared base that only carries the presentation manager given at construction.
    /// </summary>
    public class ContentAreaEntityBase
    { 
        public ContentAreaEntityBase(TorlafenPresentationManager aPm)
        {
            PM = aPm;
        }

        public TorlafenPresentationManager PM { get; init; }
    }
}
