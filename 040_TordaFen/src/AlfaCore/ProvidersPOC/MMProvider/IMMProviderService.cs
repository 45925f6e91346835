using QuanoLix;

namespace AlfaCore.ProvidersPOC.MMProvider
{
    /// <summary>
    /// Service registered in the model source's service provider that hands out the meta-model.
    /// GetAllClassesSerialized returns every class as JSON (AlfaMMServiceProvider deserializes it
    /// into an AlfaClassArray).
    /// </summary>
    public interface IMMProviderService
    {
        string GetAllClassesSerialized();
    }
}
