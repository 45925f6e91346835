/*
 * Unmarshalls a JIRA search reply, saved to a temp file, whose first issue has a null priority,
 * and checks that both issues are read with their summaries and that the second keeps its priority
 * name.
 */
using System.Collections.Generic;
using System.IO;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Unmarshallers;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>024: a search reply with an issue whose priority is null.</summary>
    public class SearchIssuesUnmarshallerTests
    {
        [Fact]
        public void NullPriorityDoesNotSwallowTheRestOfTheReply()
        {
            string json = "{\"maxResults\":50,\"issues\":["
                + "{\"id\":\"1\",\"key\":\"P-1\",\"fields\":{\"priority\":null,\"summary\":\"First\"}},"
                + "{\"id\":\"2\",\"key\":\"P-2\",\"fields\":{\"priority\":{\"id\":\"3\",\"name\":\"Major\"},\"summary\":\"Second\"}}]}";
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, json);

                var response = new SearchIssuesUnmarshaller(new Dictionary<string, JiraIssueField>()).Unmarshall(file);

                // Two issues are expected: reading must get past the null priority of P-1 on to
                // P-2 and its priority object.
                Assert.Equal(2, response.Issues.Count);
                Assert.Equal("First", response.Issues[0].Summary);
                Assert.Equal("Second", response.Issues[1].Summary);
                Assert.Equal("Major", response.Issues[1].PriorityName);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
