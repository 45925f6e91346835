/*
 * Holds a contact's name, URL and email for Json.NET, with a parameterless constructor and one
 * that takes any of the three by name.
 */
using Newtonsoft.Json;

namespace Briritor.Extensions.APIGatewayInterface.API.Models
{
    public class Contact
    {
        public Contact() { }

        /// <summary>
        /// Omitted arguments leave their property null.
        /// </summary>
        public Contact(string name = default(string), string url = default(string), string email = default(string))
        {
            Name = name;
            Url = url;
            Email = email;
        }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
    }
}
