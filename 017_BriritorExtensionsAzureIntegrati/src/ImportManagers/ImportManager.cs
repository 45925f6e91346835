/*
 * Base for the import managers: it keeps the import context, gets access tokens from the context's
 * tenant and client credentials, and saves each result object as XML in a directory under a file
 * name numbered per instance.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Briritor.Extensions.AzureIntegration.Clients;
using Briritor.Extensions.AzureIntegration.Data;
using ImportContext = Briritor.Extensions.AzureIntegration.Data.ImportContext;
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AzureIntegration.ImportManagers
{
    public abstract class ImportManager
    {
        protected ImportContext Context { get; }
        public IAccessTokenClient AccessTokenClient { get; set; }
        /// <summary>
        /// Starts at 0 and rises by one with each AppendIndexToFileName call, so it counts the
        /// saves made by this instance only.
        /// </summary>
        private int _fileNameIndex;

        public ImportManager(ImportContext context)
        {
            Context = context;
            AccessTokenClient = new AccessTokenClient(context.TempDir);
        }

        protected void SaveData(object response, string dir, string fileName)
        {
            string fileNameWithIndex = AppendIndexToFileName(fileName);
            string filePath = Path.Combine(dir, fileNameWithIndex);
            XmlHelper.SerializeObjectToXmlAndSave(response, filePath);
        }

        protected string AppendIndexToFileName(string fileName)
        {
            // The position passed on is that of the first dot in the name; AddStringAt from the
            // helpers receives "." plus the counter and that position.
            int dotIndex = fileName.IndexOf('.');
            fileName = fileName.AddStringAt("." + _fileNameIndex.ToString(), dotIndex);
            _fileNameIndex++;
            return fileName;
        }

        protected string GeAccessToken()
        {
            var request = new AccessTokenRestRequest(Context.TenantId, Context.ClientId, Context.ClientSecret);
            // A new token is requested on every call; nothing is cached here.
            return AccessTokenClient.GetAccessToken(request);
        }
    }
}
