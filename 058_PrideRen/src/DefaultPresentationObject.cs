using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Makes a plain presentation object that stands in no view, for operations that need one to
    /// carry the model source (e.g. navigating to a report found by the search).
    /// </summary>
    public static class DefaultPresentationObject
    {
        /// <summary>
        /// A plain presentation object of aMS with id anId and its own globals.
        /// </summary>
        public static AlfaPresentationObject Create(AlfaModelSource aMS, string anId)
        {
            return new AlfaPresentationObject(aMS, new AlfaGlobalVars(nameof(DefaultPresentationObject)), anId);
        }
    }
}
