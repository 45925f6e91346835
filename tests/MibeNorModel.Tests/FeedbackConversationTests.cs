using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// A closed conversation with two items is saved to XML and loaded back.
/// </summary>
public class FeedbackConversationTests
{
    [Fact]
    public void ClosedConversationWithTwoItemsSurvivesSaveAndLoad()
    {
        FeedbackConversation saved = new FeedbackConversation();
        saved.Add(new FeedbackSpecificItem());
        saved.Add(new FeedbackContactItem());
        saved.Close();

        FeedbackConversation loaded = new FeedbackConversation();
        loaded.ReadXml(saved.GetXml());

        Assert.Equal(2, loaded.Count);
        Assert.Equal(FeedbackConversation.ConversationState.Closed, loaded.State);
    }
}
