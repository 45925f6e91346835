/*
 * Groups the enumerations used by the Azure speech integration: the kind of training dataset, the
 * endpoint URL variant to connect to, and the status of a long-running service operation. All
 * three use implicit numbering from zero in declaration order, so inserting a member in the middle
 * shifts the numeric value of every member after it. Where these values are parsed from service
 * text, Enum.Parse and Enum.TryParse match by member name, so the names must keep the service's
 * exact spelling.
 */
namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Common
{
    public enum AzureSpeechDatasetType
    {
        Language,
        Pronunciation
    }

    /// <summary>
    /// Selects which endpoint address form to use; the REST members cover single requests and the
    /// WebSocket members cover streamed recognition.
    /// </summary>
    public enum AzureSpeechEndpointUrlType
    {
        /// <summary>
        /// https://docs.microsoft.com/en-us/azure/cognitive-services/speech-service/rest-speech-to-text-short
        /// </summary>
        HttpRestInteractive,
        /// <summary>
        /// https://docs.microsoft.com/en-us/azure/cognitive-services/speech-service/rest-speech-to-text#endpoints
        /// </summary>
        HttpRestDictation,
        /// <summary>
        /// The client and service WebSocket variants each come as a plain and a continuous member,
        /// so the pair picks single-utterance or ongoing recognition.
        /// </summary>
        ClientWebSocket,
        ClientWebSocketContinuous,
        ServiceWebSocket,
        ServiceWebSocketContinuous,
        /// <summary>
        /// wss://speech.platform.bing.com/speech/recognition/interactive/cognitiveservices/v2?language={language}&format={detail|simple}&Ocp-Apim-Subscription-Key={subscription-key}&cid=
        /// </summary>
        UniversalWebSocketInteractive,
        /// <summary>
        /// wss://speech.platform.bing.com/speech/recognition/conversation/cognitiveservices/v2?language={language}&format={detail|simple}&Ocp-Apim-Subscription-Key={subscription-key}
        /// </summary>
        UniversalWebSocketConversation,
        /// <summary>
        /// wss://speech.platform.bing.com/speech/recognition/dictation/cognitiveservices/v2?language={language}&format={detail|simple}&Ocp-Apim-Subscription-Key={subscription-key}
        /// </summary>
        UniversalWebSocketDictation,
    }

    /// <summary>
    /// Azure Speech Service operation.
    /// </summary>
    /// <remarks>
    /// See https://docs.microsoft.com/en-us/azure/cognitive-services/speech-service/batch-transcription#query-status-of-transcriptions for details.
    /// </remarks>
    public enum AzureSpeechOperationStatus
    {
        /// <summary>
        /// NotStarted is 0, so a status field that is never assigned reads as NotStarted rather
        /// than as an error.
        /// </summary>
        NotStarted,
        Running,
        Succeeded,
        Failed
    }
}
