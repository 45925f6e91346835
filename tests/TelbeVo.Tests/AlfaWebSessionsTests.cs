using System.Linq;
using SolnoLor.Code;
using Xunit;

namespace TelbeVo.Tests
{
	/// <summary>
	/// Sessions can be removed from the registry while it is being enumerated.
	/// </summary>
	public class AlfaWebSessionsTests
	{
		[Fact]
		public void RemovingSessionsWhileEnumeratingDoesNotThrow()
		{
			AlfaWebSessions sessions = new AlfaWebSessions();
			sessions.AddSession("old1", "new1", null, "a1", "t1");
			sessions.AddSession("old2", "new2", null, "a2", "t2");

			foreach (AlfaSessionData data in sessions)
				sessions.RemoveSession(data.NewSessionId);

			Assert.False(sessions.Any());
		}
	}
}
