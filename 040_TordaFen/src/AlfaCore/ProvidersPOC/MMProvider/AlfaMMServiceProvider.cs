/*
 * Metamodel provider that gets all classes as serialized JSON from a service resolved from the
 * model source's service provider, and appends them to the model source's class list.
 */
using QuanoLix;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;

namespace AlfaCore.ProvidersPOC.MMProvider
{
    public class AlfaMMServiceProvider : IMMProvider
    {
        public void ReadAllClasses(AlfaModelSource ms)
        {
            string serializedAppClasses = ms.ServiceProvider.GetRequiredService<IMMProviderService>().GetAllClassesSerialized();
            dynamic appClasses = JsonUtils.DeserializeObject(serializedAppClasses);
            // The conversion from dynamic happens at runtime, so an incompatible deserialized
            // object fails here rather than at compile time.
            AlfaClassArray classes = appClasses;

            ms.Classes.AddRange(classes);
        }
    }
}
