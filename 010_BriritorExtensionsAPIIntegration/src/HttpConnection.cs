using Briritor.Extensions.Helpers;
using Newtonsoft.Json;
using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace Briritor.Extensions.APIIntegration
{
}
