/*
 * Describes what one data-getter call needs: credentials, region, account, an optional certificate
 * path and proxy, a result limit, the response file location and free-form parameters. The
 * certificate path, parameters and proxy are settable, so they can be changed after the request is
 * built.
 */
#region

using System.Collections.Generic;
using Briritor.Extensions.Helpers;

#endregion

namespace Briritor.Extensions.AWSDataGetter.Data
{
    public interface IDataGetterRequest
    {
        string AccessKey { get; }
        string SecretKey { get; }
        string Region { get; }
        string AccountNo { get; }
        string ServerCertificatePath { get; set; }
        int MaxResults { get; }
        ResponseXmlFileInfo FileInfo { get; }
        IDictionary<string, object> Parameters { get; set; }
        /// <summary>
        /// Because an int has no unset state, this flag tells whether MaxResults holds a chosen
        /// limit or just its default.
        /// </summary>
        bool IsMaxResultsSet { get; }
        ProxyDetail Proxy { get; set; }
    }
}
