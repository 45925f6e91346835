/*
 * Registers two design-script handlers on ScriptHandler for the OnExecuteDesignScript event.
 * TestMethod loads the extension config, reads the Connection property of one fixed object
 * reference, and looks up the configured connection with that name.
 */
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.APIIntegration;
using Briritor.Extensions.Helpers;
using ZendeLin;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;

namespace Briritor.Extensions.AzureDevOpsInterface
{
    [AlfaClass("ScriptHandler")]
    public class TestEventScriptHandler : AlfaExecutable
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void TestMethod(AlfaMMDesignHelper aHelper)
        {
            AzureDevOpsConfig config = Utility.GetConfig(this.Cntx);

            string aConn = this.Cntx.GetStrValue(new AlfaReference("817-6-0"), ADO_Assistant_Property.Connection);
            // The name match is case-sensitive, and FirstOrDefault yields the first match or null
            // when no connection has that name.
            var con = config.AzureDevOpsConnections.AzureDevOpsConnection.FirstOrDefault(s => s.Name.Equals(aConn));
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void ImportProject(AlfaMMDesignHelper aHelper)
        {
        }
    }
}
