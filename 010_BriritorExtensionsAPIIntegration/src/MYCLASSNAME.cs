using Microsoft.OpenApi.Models;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.APIIntegration
{
    /// <summary>
    /// Used for testing various methods of integration quickly
    /// </summary>
    public class MYCLASSNAME
    {
        /// <summary>
        /// The body is empty, so calling this has no effect on the schema or properties passed in.
        /// </summary>
        public void PathFromSchema(OpenApiSchema schema, IDictionary<String, OpenApiSchema> properties, string[] defined)
        {
        }
    }


}
