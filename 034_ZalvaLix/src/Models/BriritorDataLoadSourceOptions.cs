/*
 * Describes a data-source load request that adds sender, event type, response type, parameters,
 * auxiliary JSON and selected values to DevExtreme's DataSourceLoadOptions. The ModelBinder
 * attribute sends binding to a custom binder. That binder reads each value by key, parses the
 * JSON-encoded fields, and then lets DevExtreme's parser fill the standard paging, sorting,
 * filtering and grouping fields through the same key lookup.
 */
using DevExtreme.AspNet.Data.Helpers;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DevExtreme.AspNet.Mvc;

namespace ZalvaLix.Models
{
    [ModelBinder(BinderType = typeof(BriritorDataLoadSourceOptionsModelBinder))]
    public class BriritorDataLoadSourceOptions : DataSourceLoadOptions
    {

        /// <summary>
        /// Params starts empty, so the binder can add entries without a null check and callers get
        /// an empty dictionary when no params were sent.
        /// </summary>
        public BriritorDataLoadSourceOptions()
        {
            Params = new Dictionary<string, string>();
        }

        public string SenderID { get; set; }
        public string EventType { get; set; }
        /// <summary>
        /// Bound from the "responseType" key, not from a key named after the property.
        /// </summary>
        public string DataSourceType { get; set; }

        public Dictionary<string, string> Params { get; set; }


        public JObject AuxiliaryData { get; set; }

        /// <summary>
        /// Selected values for coming response
        /// </summary>
        public List<string> SelectedValues { get; set; }

    }

    public class BriritorDataLoadSourceOptionsModelBinder : IModelBinder
    {
        /// <summary>
        /// Always reports a successful binding; malformed JSON in params, auxiliaryData or
        /// selectedValues makes the JSON.NET parse call throw instead.
        /// </summary>
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            var options = new BriritorDataLoadSourceOptions();

            // Returns the first value for a key, or null when the value provider has no entry for
            // it.
            string getValue(string key)
            {
                var value = bindingContext.ValueProvider.GetValue(key);
                return value == ValueProviderResult.None ? null : value.FirstOrDefault();
            }

            options.SenderID = getValue("senderid");
            options.EventType = getValue("eventType");
            options.DataSourceType = getValue("responseType");

            var paramsValue = getValue("params");

            if (!string.IsNullOrWhiteSpace(paramsValue))
            {
                // Flattens an array of objects into one dictionary. For example,
                // [{"a":"1"},{"b":"2","a":"3"}] gives a=3 and b=2. Elements that are not objects
                // are skipped by Children<JObject>().
                var paramsArray = JArray.Parse(paramsValue);

                foreach (var p in paramsArray.Children<JObject>())
                {
                    foreach (var p_prop in p.Properties())
                    {
                        string key = p_prop.Name;
                        string val = (string)p_prop.Value;

                        // When the same key appears twice across the objects, the later value
                        // is kept.
                        options.Params[key] = val;
                    }
                }
            }

            var auxiliaryData = getValue("auxiliaryData");

            if (auxiliaryData != null)
            {
                options.AuxiliaryData = JObject.Parse(auxiliaryData);
            }

            var selectedValues = getValue("selectedValues");

            // As with params and unlike auxiliaryData, a blank or whitespace value is skipped
            // instead of parsed.
            if (!string.IsNullOrWhiteSpace(selectedValues))
            {
                var jarray = JArray.Parse(selectedValues);
                // The JSON array is converted element by element into a list of strings.
                options.SelectedValues = jarray.ToObject<List<string>>();
            }

            // Runs after the custom fields are set and fills the inherited DevExtreme options from
            // the same getValue lookup.
            DataSourceLoadOptionsParser.Parse(options, getValue);

            bindingContext.Result = ModelBindingResult.Success(options);

            return Task.CompletedTask;
        }
    }

}
