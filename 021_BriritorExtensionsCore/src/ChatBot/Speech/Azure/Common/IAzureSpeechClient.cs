/*
 * Wraps the speech customization lifecycle. The signatures chain in order: CreateDataset uploads a
 * file for a locale, CreateModel takes that dataset's id plus a base model id, and CreateEndpoint
 * takes the resulting model. The status methods return plain strings rather than the status enum,
 * so callers compare or parse the text themselves.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Common
{
    public interface IAzureSpeechClient
    {
        AzureSpeechDataset CreateDataset(string filePath, string locale);
        AzureSpeechEndpoint CreateEndpoint(AzureSpeechModel model);
        AzureSpeechModel CreateModel(string locale, string baseModelId, string datasetId);
        AzureSpeechEndpoint GetEndpoint(string id);
        List<AzureSpeechModel> GetModels();
        string GetDatasetStatus(string id);
        string GetEndpointStatus(string id);
        string GetModelStatus(string id);
        /// <summary>
        /// Only endpoints can be deleted through this contract; datasets and models have no delete
        /// method here.
        /// </summary>
        void DeleteEndpoint(string id);
    }
}
