/*
 * Answers GET with a small JSON object giving the base URL of the v2 REST API when the alias
 * enables it, and an empty object otherwise. The alias setting is read from a model source opened
 * against the runtime database on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Mime;
using System.Text;
using System.Web.Http;
using System.Web.Http.Results;
using QuanoLix;
using AlfaCore;
using SolnoLor.Code;

namespace SolnoLor.Controllers
{
  public class VersionsController : ApiController
  {
    [HttpGet]
    public IHttpActionResult Get()
    {
      AlfaModelSource ms = CreateLocalModelSource(AlfaRunTimeEnv.Alias);

      string anSite = this.Request.RequestUri.Scheme + "://" + this.Request.RequestUri.Authority + this.Configuration.VirtualPathRoot + @"/";
      if (anSite.EndsWith(@"//")) anSite = anSite.Remove(anSite.Length - 1);

      StringBuilder sb = new StringBuilder();
      sb.AppendLine("{");
      if (ms.Alias.Enable_REST_API_v2) sb.AppendLine(String.Concat(@"   ""V2"":""", anSite, "api/V2/\""));
      sb.AppendLine("}");

      return JsonOk(sb.ToString());
    }

    private static IHttpActionResult JsonOk(string json)
    {
      HttpResponseMessage response = new HttpResponseMessage { Content = new StringContent(json, Encoding.UTF8, "application/json") };
      return new ResponseMessageResult(response);
    }
    /// <summary>
    /// Opens the database with compatibility and lock checks, copies the runtime server alias when
    /// one exists, and starts a model source that does not read assemblies from the database.
    /// </summary>
    static AlfaModelSource CreateLocalModelSource(AlfaMSAlias anAlias)
    {
      AlfaDatabase adb = AlfaDatabase.CreateDatabaseObject(anAlias);
      adb.IsDatabaseCompatibilityCheckRequired = true;
      adb.IsDatabaseLockCheckRequired = true;
      adb.OpenBriritorConnection(false);

      AlfaModelSource ms = new AlfaModelSource(true);
      ms.Alias = anAlias;
      if (AlfaRunTimeEnv.ModelSource.ServerAlias != null) ms.ServerAlias = AlfaRunTimeEnv.ModelSource.ServerAlias.Clone();
      ms.ReadAssembliesFromDatabase = false;
      ms.Start(adb, true, false);
      return ms;
    }
  }
}
