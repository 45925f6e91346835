using Microsoft.Bot.Schema;
using SolnoLor.Controllers;
using Xunit;

namespace TelbeVo.Tests
{
	/// <summary>
	/// 033's Teams outgoing webhook answers a message: it greets the sender (HTML-encoded) and,
	/// where the message links no bookmark it can show, says the input is not valid, with no
	/// attachment.
	/// </summary>
	public class SolnoLorTeamsTests
	{
		[Fact]
		public void MessageWithoutBookmarkLinkIsAnsweredAsNotValid()
		{
			Activity incoming = new Activity { From = new ChannelAccount { Id = "29:1", Name = "Ann <B>" }, Text = "hello" };

			Activity reply = new TeamsController().GetResponseActivity(incoming);

			Assert.StartsWith("Here's your response: Ann &lt;B&gt;", reply.Text);
			Assert.Contains("Input not valid", reply.Text);
			Assert.Empty(reply.Attachments);
		}
	}
}
