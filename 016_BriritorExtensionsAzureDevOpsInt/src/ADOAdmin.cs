/*
 * An empty AlfaExecutable subclass, registered through AlfaClassAttribute as a view handler, with
 * no members of its own.
 */
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using System.Net.Http;
using System.Web;

using Newtonsoft.Json;
using Microsoft.OpenApi;

using Microsoft.OpenApi.Extensions;

namespace Briritor.Extensions.AzureDevOpsInterface
{
    [AlfaClassAttribute("ViewHandler")]
    public class ADMIN_DevOps_AppAuthorize : AlfaExecutable
    {
    }
}
