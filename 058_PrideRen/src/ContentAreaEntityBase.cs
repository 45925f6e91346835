/*
 * Base for content-area entities, holding the presentation manager each one is created with.
 */
namespace PrideRen
{
    public class ContentAreaEntityBase
    { 
        public ContentAreaEntityBase(AlfaPresentationManager aPm)
        {
            PM = aPm;
        }

        public AlfaPresentationManager PM { get; init; }
    }
}
