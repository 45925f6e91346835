using System;
using AlfaCore.Infrastructure.WidspreadChanges;
using Xunit;

namespace WebServices.Tests
{
    /// <summary>
    /// The classic web application's content provider finds the widespread changes (a password
    /// change, added as the user manager adds it) that its own browser session made, and only those;
    /// once handled they are dropped for that session only.
    /// </summary>
    public class WidespreadChangesTests
    {
        [Fact]
        public void A_session_finds_and_drops_only_its_own_changes()
        {
            string mine = "s-" + Guid.NewGuid().ToString("N"), other = "s-" + Guid.NewGuid().ToString("N");
            IWidespreadChangesCollection collection = new WidespreadChangesCollection();
            collection.Add(new WidespreadChangeUserPassword(mine, "ANNA"));
            collection.Add(new WidespreadChangeUserPassword(other, "BERT"));

            WidespreadChangesCollection.RemoveOldEntries(20);
            var found = WidespreadChangesCollection.FindWidespreadChangesBySessionId(mine);
            Assert.Equal("ANNA", Assert.IsType<WidespreadChangeUserPassword>(Assert.Single(found)).UserName);

            WidespreadChangesCollection.RemoveFromWidespreadChangesBySessionId(mine);
            Assert.Empty(WidespreadChangesCollection.FindWidespreadChangesBySessionId(mine));
            Assert.Single(WidespreadChangesCollection.FindWidespreadChangesBySessionId(other));
        }
    }
}
