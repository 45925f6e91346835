/*
 * Carries the settings for one import run: credentials, server address, certificate path, paging,
 * temp directory and proxy. The two-argument constructor copies these from a DataConnection but
 * never sets StartPage, so StartPage stays 0 unless assigned afterwards.
 */
using System;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.CommandCentralDataImport.Data
{
    public class ImportContext
    {
        public string DataConnectionName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public Uri ServerUrl { get; set; }
        public string ServerCertificatePath { get; set; }
        public int StartPage { get; set; }
        public int PageSize { get; set; }
        public string TempDirToSaveResponse { get; set; }
        public ProxyDetail ProxyInfo { get; set; }

        public ImportContext()
        {
        }

        public ImportContext(DataConnection dataCon, ProxyDetail proxyInfo)
        {
            DataConnectionName = dataCon.Name;
            Username = dataCon.Username;
            Password = dataCon.Password;
            // new Uri throws if the connection's ServerUrl is null or is not an absolute URI, so a
            // bad URL fails here, before any request is built.
            ServerUrl = new Uri(dataCon.ServerUrl);
            ServerCertificatePath = dataCon.ServerCertificatePath;
            PageSize = dataCon.PageSize;
            TempDirToSaveResponse = dataCon.BriritorTempDir;
            ProxyInfo = proxyInfo;
        }
    }
}
