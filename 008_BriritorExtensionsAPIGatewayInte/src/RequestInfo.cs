/*
 * Holds a request field's data type, business data, required flag and description as public
 * fields.
 */
using Briritor.Extensions.APIGatewayInterface.Client.Models;
using System;

namespace Briritor.Extensions.APIGatewayInterface
{
    public class RequestInfo
    {
        public string DataType;
        public string BusinessData;
        public bool Required;
        public string Description;
    }
}
