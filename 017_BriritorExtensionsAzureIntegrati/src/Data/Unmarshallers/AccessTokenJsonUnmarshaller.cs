/*
 * Reads a JSON file from disk, passes its text through CleanInvalidXmlCharsEx, and deserializes it
 * with Json.NET into an AccessToken wrapped in a new AccessTokenResponse. One shared instance is
 * created eagerly and reached through Instance, since the constructor is private.
 */
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using QuanoLix;
using Newtonsoft.Json;
using System.IO;

namespace Briritor.Extensions.AzureIntegration.Data.Unmarshallers
{
	public class AccessTokenJsonUnmarshaller : AzureUnmarshaller<AccessTokenResponse>
	{
		private static AccessTokenJsonUnmarshaller _instance = new AccessTokenJsonUnmarshaller();

		public static AccessTokenJsonUnmarshaller Instance
		{
			get
			{
				return _instance;
			}
		}

		private AccessTokenJsonUnmarshaller()
		{
		}

		/// <summary>
		/// This singleton's field is shared between calls, so Unmarshall builds each
		/// response in a local variable instead.
		/// </summary>
		private AccessTokenResponse? _response;

		/// <summary>
		/// The parameter is a file path: the whole file is read at once, and the AccessToken is
		/// null if the JSON text is the literal null.
		/// </summary>
		public override AccessTokenResponse Unmarshall(string filePath)
		{
			AccessTokenResponse response = new AccessTokenResponse();
			string jsonContent = File.ReadAllText(filePath).CleanInvalidXmlCharsEx();
			response.AccessToken = JsonConvert.DeserializeObject<AccessToken>(jsonContent);
			return response;
		}
	}
}
