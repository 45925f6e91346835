/*
 * Feeds the data load source options binder a query holding a sender id and a params value. The
 * binder runs directly on a hand-built binding context and the bound model is returned. Each test
 * passes a different params value and reads SenderID and the Params entries.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;
using ZalvaLix.Models;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// The data source binder binds an empty params value and a params list that names a
    /// property twice instead of failing the request.
    /// </summary>
    public class BriritorDataLoadSourceOptionsTests
    {
        private static async Task<BriritorDataLoadSourceOptions> Bind(string paramsValue)
        {
            var query = new QueryCollection(new Dictionary<string, StringValues>
            {
                ["senderid"] = "grid1",
                ["params"] = paramsValue
            });
            // The value provider reads the query with the invariant culture, and ModelState starts
            // as an empty dictionary so the context has one to write to.
            var bindingContext = new DefaultModelBindingContext
            {
                ValueProvider = new QueryStringValueProvider(BindingSource.Query, query, CultureInfo.InvariantCulture),
                ModelState = new ModelStateDictionary()
            };

            await new BriritorDataLoadSourceOptionsModelBinder().BindModelAsync(bindingContext);

            // A binder that leaves no model fails the test here, before the cast.
            Assert.True(bindingContext.Result.IsModelSet);
            return (BriritorDataLoadSourceOptions)bindingContext.Result.Model;
        }

        [Fact]
        public async Task Empty_params_value_binds_with_no_params()
        {
            var options = await Bind("");

            Assert.Equal("grid1", options.SenderID);
            Assert.Empty(options.Params);
        }

        [Fact]
        public async Task Params_naming_a_property_twice_bind_with_the_later_value()
        {
            // Both objects in the params array name a, and the later one wins, giving a = "2". The
            // value of b comes from the second object only.
            var options = await Bind("[{\"a\":\"1\"},{\"a\":\"2\",\"b\":\"3\"}]");

            Assert.Equal("2", options.Params["a"]);
            Assert.Equal("3", options.Params["b"]);
        }
    }
}
