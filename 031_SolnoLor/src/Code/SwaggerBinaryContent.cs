using System;
using System.Web.Http;
using System.Web.Http.Description;

namespace SolnoLor.Code
{
    /// <summary>
    /// Attribute to use in an action of a controller to declare an entry as a binary payload
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class BinaryPayloadAttribute : Attribute
    {
        public BinaryPayloadAttribute()
        {
            ParameterName = "payload";
            Required = true;
            MediaType = "application/x-www-form-urlencoded";
            Format = "binary";
        }
        /// <summary>
        /// Name of the parameter in the swagger definition
        /// </summary>
        public string ParameterName { get; set; }

        /// <summary>
        /// Define of not this parameter is required
        /// </summary>
        public bool Required { get; set; }
        /// <summary>
        ///  application/x-www-form-urlencoded
        ///  application/octet-stream
        /// </summary>
        public string MediaType { get; set; }

        /// <summary>
        ///  binary
        ///  base64
        /// </summary>
        public string Format { get; set; }
    }


    /// <summary>
    /// Attribute to use in an action of a controller to declare an authorization header
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AuthHeaderAttribute : Attribute
    {
        public AuthHeaderAttribute()
        {
            ParameterName = "Authorization";
            Required = true;
            MediaType = "application/json";
            Format = "binary";
        }
        /// <summary>
        /// Name of the parameter in the swagger definition
        /// </summary>
        public string ParameterName { get; set; }

        /// <summary>
        /// Define of not this parameter is required
        /// </summary>
        public bool Required { get; set; }
        /// <summary>
        ///  Media type of the parameter
        /// </summary>
        public string MediaType { get; set; }

        /// <summary>
        ///  binary
        ///  base64
        /// </summary>
        public string Format { get; set; }
    }
}
