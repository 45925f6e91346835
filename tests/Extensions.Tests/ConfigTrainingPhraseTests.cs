/*
 * Reads an intent from XML in which the first Phrase and the first Guideline are empty
 * self-closing elements. It checks that the filled siblings after them are still read.
 */
using System.IO;
using System.Xml;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 021 ConfigTrainingPhrase / ConfigIntent: an empty Phrase or Guideline element does not make
    /// the intent's reader skip the element that follows it.
    /// </summary>
    public class ConfigTrainingPhraseTests
    {
        [Fact]
        public void AnEmptyPhraseOrGuidelineKeepsTheFollowingSibling()
        {
            const string xml = "<Intent Name=\"Help\"><TrainingPhrases><Phrase Utterance=\"u1\"/><Phrase Utterance=\"u2\">help me</Phrase></TrainingPhrases>"
                               + "<Guideline/><Guideline>ask</Guideline><Response Synchronized=\"true\">Sure</Response></Intent>";
            var intent = new ConfigIntent(ChatBotManagerType.Custom);
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                // MoveToContent puts the reader on the Intent element, which is where ReadXml
                // starts.
                reader.MoveToContent();
                intent.ReadXml(reader);
            }

            Assert.Equal(2, intent.TrainingPhrases.Count);
            // The empty Phrase still counts as a training phrase, with an empty string as its
            // text; the empty Guideline is also kept as an empty string.
            Assert.Equal(string.Empty, intent.TrainingPhrases[0].Text);
            Assert.Equal("help me", intent.TrainingPhrases[1].Text);
            Assert.Equal(new[] { string.Empty, "ask" }, intent.Guidelines);
            Assert.Single(intent.Responses);
        }
    }
}
