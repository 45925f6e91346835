using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using AlfaCore;
using SolnoLor;
using SolnoLor.Code.JWT;
using Xunit;

namespace TelbeVo.Tests
{
	/// <summary>
	/// 033's Web API on the local repository as the application's start leaves it (the main model
	/// source of the shipped alias, its database closed by CloseMainDB; the REST API v2 on with a key of
	/// 64 bytes): api/token issues a bearer token to the schema's user ADMIN, and api/versions gives
	/// back the connection each call opens; a SCIM call with the token is answered. The repository is the shipped alias's (README: the schema
	/// script's user ADMIN, password admin, with REST access).
	/// </summary>
	public class SolnoLorTokenTests
	{
		[Fact]
		public void TokenIsIssuedAfterTheStartAndVersionsLeavesNoConnectionOpen()
		{
			PrideRen.Infrastructure.PresentationServicesBuilder.CreateStandaloneAppScope("SolnoLor", null, null);
			AlfaMSAliasManager aliases = new AlfaMSAliasManager();
			aliases.ReadXml();
			AlfaMSAlias alias = aliases.Aliases.FindByName("LocalPostgreSQL");
			AlfaRunTimeEnv.InitBriritorLogging(alias);
			alias.Enable_REST_API_v2 = true;
			FieldInfo mainMS = typeof(AlfaWebApplication).GetField("_mainMS", BindingFlags.NonPublic | BindingFlags.Static);
			mainMS.SetValue(null, AlfaWebApplication.CreateLocalModelSource(alias));
			typeof(AlfaWebApplication).GetMethod("CloseMainDB", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			AlfaRunTimeEnv.ModelSource = AlfaWebApplication.MainMS;
			AlfaRunTimeEnv.Alias = alias;
			AlfaWebApplication.ApiJwtBase64Key = Convert.ToBase64String(new byte[64]);
			ApiBearearHelper.Init(alias);
			AlfaDatabase counter = AlfaDatabase.CreateDatabaseObject(alias, "");
			counter.OpenBriritorConnection(false);
			Func<long> connections = () => Convert.ToInt64(counter.CreateCommandObject("SELECT count(*) FROM pg_stat_activity WHERE datname = current_database()").ExecuteScalar());

			HttpConfiguration config = new HttpConfiguration();
			WebApiConfig.Register(config);
			config.EnsureInitialized();
			try
			{
				using (HttpServer server = new HttpServer(config))
				using (HttpClient client = new HttpClient(server))
				{
					HttpResponseMessage token = client.PostAsync("http://localhost/api/token", new FormUrlEncodedContent(new Dictionary<string, string>
					{
						["grant_type"] = "password", ["username"] = "ADMIN", ["password"] = "admin"
					})).Result;
					Assert.Contains("\"access_token\":\"ey", token.Content.ReadAsStringAsync().Result);

					// a SCIM call with the token: the alias file and ADMIN's permissions grant its REST methods
					HttpRequestMessage scim = new HttpRequestMessage(HttpMethod.Post, "http://localhost/api/scim/cleanimporttable") { Content = new StringContent("") };
					scim.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", (string)Newtonsoft.Json.Linq.JObject.Parse(token.Content.ReadAsStringAsync().Result)["access_token"]);
					Assert.Equal(HttpStatusCode.OK, client.SendAsync(scim).Result.StatusCode);

					// the web host hands each request a body, an empty one for a GET (the logging handler reads it)
					long before = connections();
					for (int i = 0; i < 4; i++)
						Assert.Equal(HttpStatusCode.OK, client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "http://localhost/api/versions") { Content = new StringContent("") }).Result.StatusCode);
					Assert.True(connections() - before < 2);
				}
			}
			finally
			{
				counter.Close();
				mainMS.SetValue(null, null);
				AlfaRunTimeEnv.ModelSource = null;
			}
		}
	}
}
