/*
 * Kinds of API, with explicit values REST 0, SOAP 1 and WEBSOCKET 2.
 */
namespace Briritor.Extensions.APIGatewayInterface.Common
{
	public enum APITypes
	{
		REST = 0,
		SOAP = 1,
		WEBSOCKET = 2
	}
}
