/*
 * Lets the management page both read and rewrite one section of a JSON settings file. Reads go
 * through the injected options monitor and return whatever it last built. Update does not use the
 * monitor. It edits the file on disk and then reloads the configuration root. The section name and
 * file name given to the constructor must match a file that the configuration itself reads, or the
 * reload changes nothing.
 */
using System;
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Briritor.SCIM.Service.Code.Helpers
{
    /// <summary>
    /// IWritableOptions over a section of a JSON settings file in the content root: Update reads the
    /// section as it stands in the file, applies the change, writes it back and reloads the
    /// configuration.
    /// </summary>
    public class WritableOptions<T> : IWritableOptions<T> where T : class, new()
    {
        private readonly IHostEnvironment _environment;
        private readonly IOptionsMonitor<T> _options;
        private readonly IConfigurationRoot _configuration;
        private readonly string _section;
        private readonly string _file;

        public WritableOptions(IHostEnvironment environment, IOptionsMonitor<T> options, IConfigurationRoot configuration, string section, string file)
        {
            _environment = environment;
            _options = options;
            _configuration = configuration;
            _section = section;
            _file = file;
        }

        public T Value => _options.CurrentValue;

        public T Get(string name) => _options.Get(name);

        public void Update(Action<T> applyChanges)
        {
            // The file is found under the content root, not the process's working directory.
            string physicalPath = Path.Combine(_environment.ContentRootPath, _file);
            // The whole file is parsed so that the other top-level sections survive the rewrite. A
            // missing file starts as an empty object, so the first Update creates a file that
            // holds only this section.
            JObject jObject = File.Exists(physicalPath) ? JObject.Parse(File.ReadAllText(physicalPath)) : new JObject();
            // The change starts from what the file holds. Only when the section is absent, or
            // deserialises to null, does it start from the monitor's current value.
            T sectionObject = jObject.TryGetValue(_section, out JToken section)
                ? section.ToObject<T>() ?? Value
                : Value;

            applyChanges(sectionObject);

            // Only this section's key is replaced. Every other key of the parsed file is written
            // back as it was read.
            jObject[_section] = JToken.FromObject(sectionObject);
            File.WriteAllText(physicalPath, JsonConvert.SerializeObject(jObject, Formatting.Indented));
            // The configuration sources re-read their files, so later reads of the configuration
            // see the new file.
            _configuration.Reload();
        }
    }
}
