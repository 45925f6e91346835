/*
 * Builds a POST that uploads a speech-to-text dataset to the given host as multipart form data.
 * The form holds text fields for the name, an optional description, the locale and the import
 * kind, plus the dataset file itself as a plain-text part.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;

using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Dataset
{
   public class CreateDatasetRequest : AzureSpeechRequest
   {
      const string _uriTemplate = "https://{0}/api/speechtotext/v2.0/datasets/upload";

      public override HttpMethod Method
      {
         get { return HttpMethod.Post; }
      }
      public override string Uri
      {
         get;
         set;
      }

      public CreateDatasetRequest(string host, string subsKey, AzureSpeechDataset ds) : base(host, subsKey)
      {
         Uri = string.Format(_uriTemplate, host);

         // The multipart boundary embeds the current local time, formatted with the invariant
         // culture.
         MultipartFormDataContent formData = new MultipartFormDataContent(
            "Upload----" + DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));

         formData.Add(new StringContent(ds.Name), "name");

         // A null or empty description is left out of the form rather than sent as an empty field.
         if (!String.IsNullOrEmpty(ds.Description))
            formData.Add(new StringContent(ds.Description), "description");

         formData.Add(new StringContent(ds.Locale), "locale");
         formData.Add(new StringContent(ds.Type.ToString()), "dataImportKind");

         // The file is opened while the request is built, so a bad path throws here. The part is
         // named languagedata and carries only the file name, not its folder.
         StreamContent sc = new StreamContent(File.OpenRead(ds.FilePath));
         sc.Headers.Add("Content-Type", "text/plain");
         sc.Headers.Add("Content-Disposition", "form-data; name=\"languagedata\"; filename=\"" + Path.GetFileName(ds.FilePath) + "\"");
         formData.Add(sc);

         Content = formData;
      }
   }
}
