/*
 * Holds a response's data type and business data as public fields.
 */
using Briritor.Extensions.APIGatewayInterface.Client.Models;
using System;

namespace Briritor.Extensions.APIGatewayInterface
{
    public class ResponseInfo
    {
        public string DataType;
        public string BusinessData;
    }
}
