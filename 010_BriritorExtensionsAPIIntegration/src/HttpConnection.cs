using Briritor.Extensions.Helpers;
using Newtonsoft.Json;
using QuanoLix;
using AlfaCore;
using AlfaCore.AlfaModelDataSourceEntry.ExportFile;
using ZendeLin;

namespace Briritor.Extensions.APIIntegration
{
}
