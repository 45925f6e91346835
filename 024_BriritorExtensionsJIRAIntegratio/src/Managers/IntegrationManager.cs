/*
 * Gives derived managers a shared integration context and a way to save a response object as an
 * XML file under a unique name. Saving goes through a temporary file: the object is serialized
 * with character checking off, then read back through AlfaXmlStreamReader and copied into the
 * final file. The temporary file is then deleted. Disposal releases the context once.
 */
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;
using System;
using System.IO.Compression;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml;
using QuanoLix;
using Newtonsoft.Json.Linq;

namespace Briritor.Extensions.JIRAIntegration.Managers
{
    /// <summary>
    /// Base manager that holds the integration context and releases it on disposal
    /// </summary>
    public abstract class IntegrationManager : IDisposable
    {
        private bool disposed;
        protected IntegrationContext Context { get; set; }

        public IntegrationManager(IntegrationContext context)
        {
            this.Context = context;
        }

        /// <summary>
        /// Save data to a file on the server
        /// </summary>
        protected void SaveData(object response,string dir, string fileName)
        {
            fileName = AppendIndexToFileName(fileName);
            string path = Path.Combine(dir, fileName);
            // The temporary name has its own GUID, so saves running at the same time in one
            // directory do not overwrite each other's temp file.
            string tempXmlFileName = "tempxml" + Guid.NewGuid().ToString() + ".xml";
            string tempXmlFilePath = Path.Combine(dir, tempXmlFileName);

            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = false;
            xmlSettings.CheckCharacters = false;
            //That's a hack, because allfa is sending illegal XML.
            XmlHelper.SerializeObjectToXmlAndSave(response, tempXmlFilePath, xmlSettings);

            // CheckCharacters keeps its default of true here, unlike the first writer.
            XmlWriterSettings xws = new XmlWriterSettings { Indent = false };
            using (AlfaXmlStreamReader axsr = new AlfaXmlStreamReader(tempXmlFilePath))
            using (XmlReader xr = XmlReader.Create(axsr))
            using (XmlWriter xw = XmlWriter.Create(path, xws))
            {
                XmlHelper.WriteReaderToWriter(xr, xw);
            }

            // There is no try/finally, so if serialization or copying throws, the temporary file
            // stays in dir.
            FileHelper.DeleteFileIfExists(tempXmlFilePath);
        }

        /// <summary>
        /// Appends a unique GUID to the filename, without replacing the fileextension.
        ///  eg. filename.txt -> filename.{guid}.txt
        /// </summary>
        protected string AppendIndexToFileName(string fileName)
        {
            // IndexOf finds the first dot, so "report.tar.gz" becomes "report.{guid}.tar.gz".
            int index = fileName.IndexOf('.');
            fileName = fileName.AddStringAt("." + Guid.NewGuid().ToString(), index);
            return fileName;
        }

        #region IDisposable

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (Context != null)
                    {
                        Context.Dispose();
                    }
                }
                this.disposed = true;
            }
        }

        #endregion
    }
}
