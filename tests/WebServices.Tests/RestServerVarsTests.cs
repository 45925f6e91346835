/*
 * Checks that the REST variable listing answers only when both the alias and the user grant the
 * variable-access method. The test writes a small server-variable file to a temp path, builds a
 * new source for each permission pair, and then either reads the listing or expects a refusal.
 */
using System;
using System.IO;
using AlfaCore;
using AlfaCore.Rest;
using AlfaCore.Rest.v2;
using CyriZa.Rest;
using QuanoLix;
using Xunit;

namespace WebServices.Tests
{
    /// <summary>
    /// 048's REST model source lists the server variables of a file for a caller whom both the alias
    /// and the user allow the server-variable method, and refuses anyone else before the file is read.
    /// </summary>
    public class RestServerVarsTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name gives each test instance its own file, since xUnit builds a new
        /// instance for every test.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "servervars-" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose()
        {
            if (File.Exists(_file))
                File.Delete(_file);
        }

        /// <summary>
        /// A new alias, user and source are built on each call, so the permission flags of one case
        /// never carry into the next.
        /// </summary>
        private RestModelSource Source(RestEndPointMethods aliasAllows, RestEndPointMethods userAllows)
        {
            var main = new AlfaModelSource(true);
            var alias = new AlfaMSAlias();
            alias.RestAPIPermissions.AllowedMethods = aliasAllows;
            var user = new AlfaUser("API");
            user.RestUsage.AllowedMethods = userAllows;
            return new RestModelSource(main) { Alias = alias, User = user };
        }

        [Fact]
        public void Variables_are_listed_only_when_alias_and_user_allow_it()
        {
            File.WriteAllText(_file, "<ServerVars><ServerVar Name=\"SMTP_HOST\" Value=\"mail.local\" /></ServerVars>");
            var request = new RestVarListRequest { FileName = _file };

            var listed = Source(RestEndPointMethods.VarAccess, RestEndPointMethods.VarAccess).Rest_VarList(request);
            Assert.Equal("mail.local", listed.Vars["SMTP_HOST"]);

            // Only the user's flag is withheld here; the error code is checked so that the refusal
            // is the access denial itself.
            var refused = Assert.Throws<RestException>(() => Source(RestEndPointMethods.VarAccess, RestEndPointMethods.None).Rest_VarList(request));
            Assert.Equal((int)AlfaError.REST_ERROR_VAR_ACCESS_DENIED, refused.RestExceptionError.code);
            // With only the alias's flag withheld the call must throw too, and here just the
            // exception type is checked.
            Assert.Throws<RestException>(() => Source(RestEndPointMethods.None, RestEndPointMethods.VarAccess).Rest_VarList(request));
        }
    }
}
