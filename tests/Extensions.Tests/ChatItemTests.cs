/*
 * Reads a chat item from an XML string into an item created with the User owner, then checks its
 * id, message text and both options.
 */
using Briritor.Extensions.Core.ChatBot.Common.Models;
using PrideRen.ChatBot;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 021 ChatItem.ReadXml(string): the item's attributes and every option of its options set are
    /// read back.
    /// </summary>
    public class ChatItemTests
    {
        [Fact]
        public void ReadXmlFromStringKeepsTheAttributesAndAllOptions()
        {
            var item = new ChatItem(ChatItemBase.Owner.User);
            item.ReadXml("<ChatItem Id=\"c1\" ItemOwner=\"Bot\" PreprocessedIntent=\"false\"><Message>Which one?</Message>"
                         + "<OptionsSet><Option>first</Option><Option>second</Option></OptionsSet></ChatItem>");

            Assert.Equal("c1", item.Id);
            Assert.Equal("Which one?", item.MessageText);
            Assert.Equal(2, item.Options.Count);
            // Options keep the order of the Option elements, so index 1 is the second one, not
            // just any option.
            Assert.Equal("second", item.Options[1].Caption);
        }
    }
}
