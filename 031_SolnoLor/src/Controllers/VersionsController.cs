/*
 * Answers GET with a small JSON object, built by hand in a StringBuilder, listing the REST API
 * versions this server enables. It opens a temporary model source on the runtime alias only to
 * read Enable_REST_API_v2, closes its database, and returns the text as application/json.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;

namespace SolnoLor.Controllers
{
    public class VersionsController : ApiController
    {
        /// <summary>
        /// Get the Rest Versions API supported
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public IHttpActionResult Get()
        {
            AlfaModelSource lmsLocal = CreateLocalModelSource(AlfaRunTimeEnv.Alias);
            // {"V2" : "uri"}
            string apiUri = this.Request.RequestUri.Scheme + "://" + this.Request.RequestUri.Authority + this.Configuration.VirtualPathRoot + "/";
            // With VirtualPathRoot "/" the concatenation ends in "//" and one slash is removed.
            // Under a root such as "/app" the URI ends in "/app/" and is left as is.
            if (apiUri.EndsWith("//")) apiUri = apiUri.Remove(apiUri.Length - 1);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("{");

            // V2
            if (lmsLocal.Alias.Enable_REST_API_v2)
                sb.AppendLine("   \"V2\":\"" + apiUri + "api/V2/\"");
            // The database opened by CreateLocalModelSource is closed once the flag has been read.
            // When V2 is disabled, the body holds only the two braces.
            lmsLocal.DB.Close();

            sb.AppendLine("}");

            return JsonOk(sb.ToString());
        }

        #region private methods

        private static IHttpActionResult JsonOk(string json)
        {
            var response = new HttpResponseMessage
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            return new ResponseMessageResult(response);
        }

        /// <summary>
        /// Sets the compatibility and lock check flags before opening the connection, then starts a
        /// model source on it without reading assemblies from the database. The caller must close
        /// lmsLocal.DB.
        /// </summary>
        private static AlfaModelSource CreateLocalModelSource(AlfaMSAlias anAlias)
        {
            AlfaDatabase lDBLocal = AlfaDatabase.CreateDatabaseObject(anAlias, "");

            // Verify if compatibility check tasks are running done
            lDBLocal.IsDatabaseCompatibilityCheckRequired = true;
            lDBLocal.IsDatabaseLockCheckRequired = true;
            lDBLocal.OpenBriritorConnection(false);

            AlfaModelSource lmsLocal = new AlfaModelSource(true);
            lmsLocal.Alias = anAlias;
            if (AlfaRunTimeEnv.ModelSource.ServerAlias != null)
                lmsLocal.ServerAlias = AlfaRunTimeEnv.ModelSource.ServerAlias.Clone();
            lmsLocal.ReadAssembliesFromDatabase = false;
            lmsLocal.Start(lDBLocal, true, false);

            return lmsLocal;
        }

        #endregion
    }
}
