using Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.ListIntents;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 021: an intent listed by Dialogflow with its training phrases keeps its own id; the names of
    /// the phrases do not replace it.
    /// </summary>
    public class ListIntentsUnmarshallerTests
    {
        [Fact]
        public void AnIntentWithTrainingPhrasesKeepsItsOwnId()
        {
            const string json = @"{ ""intents"": [ {
                ""name"": ""projects/p/agent/intents/57f633a9"",
                ""displayName"": ""Default Welcome Intent"",
                ""trainingPhrases"": [ { ""name"": ""a6a2a9ce"", ""parts"": [ { ""text"": ""hi"" } ], ""type"": ""EXAMPLE"" } ],
                ""messages"": [ { ""text"": { ""text"": [ ""Hi!"" ] } } ],
                ""priority"": 500000 } ] }";

            var intents = new ListIntentsUnmarshaller("p").Unmarshall(json);

            Assert.Single(intents);
            Assert.Equal("57f633a9", intents[0].Id);
            Assert.Equal("Default Welcome Intent", intents[0].Name);
        }
    }
}
