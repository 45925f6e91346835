/*
 * Exposes the response file, region and account that a client works with; all three are settable.
 */
#region

using Briritor.Extensions.AWSDataGetter.Data;

#endregion

namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    public interface IDataGetterClient
    {
        ResponseXmlFileInfo FileInfo { get; set; }
        string Region { get; set; }
        string AccountNo { get; set; }
    }
}
