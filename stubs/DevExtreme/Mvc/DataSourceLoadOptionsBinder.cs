// Stand-in for DevExtreme.AspNet.Mvc's DataSourceLoadOptionsBinder (not served by NuGet): fills
// DataSourceLoadOptions from the request through DataSourceLoadOptionsParser.
using System.Linq;
using System.Threading.Tasks;
using DevExtreme.AspNet.Data.Helpers;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace DevExtreme.AspNet.Mvc
{
    public class DataSourceLoadOptionsBinder : IModelBinder
    {
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            var loadOptions = new DataSourceLoadOptions();
            DataSourceLoadOptionsParser.Parse(loadOptions, key =>
            {
                var value = bindingContext.ValueProvider.GetValue(key);
                return value == ValueProviderResult.None ? null : value.FirstOrDefault();
            });
            bindingContext.Result = ModelBindingResult.Success(loadOptions);
            return Task.CompletedTask;
        }
    }
}
