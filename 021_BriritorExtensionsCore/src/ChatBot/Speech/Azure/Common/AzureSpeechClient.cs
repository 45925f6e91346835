using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Core.ChatBot.Speech.Azure.Dataset;
using Briritor.Extensions.Core.ChatBot.Speech.Azure.Endpoint;
using Briritor.Extensions.Core.ChatBot.Speech.Azure.Model;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Common
{
   /// <summary>
   /// Client of the speech-to-text service (v2.0 REST interface) on the host and with the
   /// subscription key of the voice integration configuration. Calls are made synchronously; a
   /// call the service does not accept throws with the status and the text returned.
   /// </summary>
   public class AzureSpeechClient : IAzureSpeechClient
   {
      private const string SubscriptionKeyHeader = "Ocp-Apim-Subscription-Key";

      private static readonly HttpClient _httpClient = new HttpClient();

      private readonly string _host;
      private readonly string _subscriptionKey;

      public AzureSpeechClient(AlfaVoiceIntegrationConfig config)
      {
         if (config == null)
            throw new ArgumentNullException(nameof(config));
         _host = config.AzureSpeechHostName;
         _subscriptionKey = config.AzureSpeechSubscriptionKey;
      }

      /// <summary>
      /// Uploads the file as a language dataset named after the file; the returned dataset
      /// carries the id the service gave it.
      /// </summary>
      public AzureSpeechDataset CreateDataset(string filePath, string locale)
      {
         AzureSpeechDataset ds = new AzureSpeechDataset()
         {
            Name = Path.GetFileNameWithoutExtension(filePath),
            Locale = locale,
            Type = AzureSpeechDatasetType.Language,
            FilePath = filePath
         };
         using (HttpResponseMessage response = Send(new CreateDatasetRequest(_host, _subscriptionKey, ds)))
            ds.Id = GetCreatedId(response);
         return ds;
      }

      /// <summary>
      /// Starts the training of a model on the base model and the dataset; the returned model
      /// carries the id the service gave it.
      /// </summary>
      public AzureSpeechModel CreateModel(string locale, string baseModelId, string datasetId)
      {
         AzureSpeechModel model = new AzureSpeechModel()
         {
            Name = datasetId,
            Locale = locale,
            Status = AzureSpeechOperationStatus.NotStarted,
            CreatedDate = DateTime.Now
         };
         using (HttpResponseMessage response = Send(new CreateModelRequest(_host, _subscriptionKey, baseModelId, datasetId, model)))
            model.Id = GetCreatedId(response);
         return model;
      }

      /// <summary>
      /// Deploys the model to a new endpoint of the same name and locale; the returned endpoint
      /// carries the id the service gave it.
      /// </summary>
      public AzureSpeechEndpoint CreateEndpoint(AzureSpeechModel model)
      {
         AzureSpeechEndpoint endpoint = new AzureSpeechEndpoint()
         {
            Name = model.Name,
            Description = model.Description,
            Locale = model.Locale,
            Status = AzureSpeechOperationStatus.NotStarted
         };
         try
         {
            using (HttpResponseMessage response = Send(new CreateEndpointRequest(_host, _subscriptionKey, model.Id, endpoint)))
               endpoint.Id = GetCreatedId(response);
         }
         catch (HttpRequestException ex) when (ex.Message.IndexOf("quota", StringComparison.OrdinalIgnoreCase) >= 0)
         {
            throw new EndpointQuotaViolationException(ex.Message, ex);
         }
         return endpoint;
      }

      public AzureSpeechEndpoint GetEndpoint(string id)
      {
         return new GetEndpointUnmarshaller().Unmarshall(SendForText(new GetEndpointRequest(_host, _subscriptionKey, id)));
      }

      public List<AzureSpeechModel> GetModels()
      {
         return new GetModelsUnmarshaller().Unmarshall(SendForText(new GetModelsRequest(_host, _subscriptionKey)));
      }

      public string GetDatasetStatus(string id)
      {
         return new GetOperationStatusUnmarshaller().Unmarshall(SendForText(new GetDatasetRequest(_host, _subscriptionKey, id)));
      }

      public string GetEndpointStatus(string id)
      {
         return new GetOperationStatusUnmarshaller().Unmarshall(SendForText(new GetEndpointRequest(_host, _subscriptionKey, id)));
      }

      public string GetModelStatus(string id)
      {
         return new GetOperationStatusUnmarshaller().Unmarshall(SendForText(new GetModelRequest(_host, _subscriptionKey, id)));
      }

      public void DeleteEndpoint(string id)
      {
         using (Send(new DeleteEndpointRequest(_host, _subscriptionKey, id)))
         {
         }
      }

      private string SendForText(AzureSpeechRequest request)
      {
         using (HttpResponseMessage response = Send(request))
            return response.Content == null ? string.Empty : response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
      }

      /// <summary>
      /// Sends the request with the subscription key; throws when the service does not answer
      /// with a success status.
      /// </summary>
      private static HttpResponseMessage Send(AzureSpeechRequest request)
      {
         using (HttpRequestMessage message = new HttpRequestMessage(request.Method, request.Uri))
         {
            message.Headers.Add(SubscriptionKeyHeader, request.SubscriptionKey);
            message.Content = request.Content;
            HttpResponseMessage response = _httpClient.SendAsync(message).GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
               string text = response.Content == null ? string.Empty : response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
               response.Dispose();
               throw new HttpRequestException(string.Format("{0} {1}: {2} {3}", request.Method, request.Uri, (int)response.StatusCode, text));
            }
            return response;
         }
      }

      /// <summary>
      /// The service answers a creation with the address of the new entity in the Location
      /// header; its last segment is the entity's id.
      /// </summary>
      private static string GetCreatedId(HttpResponseMessage response)
      {
         Uri location = response.Headers.Location;
         if (location == null)
            return null;
         string path = location.IsAbsoluteUri ? location.AbsolutePath : location.OriginalString;
         return path.TrimEnd('/').Split('/').LastOrDefault();
      }
   }
}
