using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// A list of queued editor changes goes through the XML serializer and comes back whole: each
    /// operation reads its own element and leaves the reader at the next one.
    /// </summary>
    public class GUIOperationTests
    {
        [Fact]
        public void AListOfOperationsRoundTripsThroughXml()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<GUIOperation>));
            StringWriter xml = new StringWriter();
            serializer.Serialize(xml, new List<GUIOperation>
            {
                new GUIOperation(GUIAction.Create) { Reference1 = new AlfaReference("12-1"), Reference2 = new AlfaReference("13-2") },
                new GUIOperation(new AlfaReference("14-3"), GUIAction.Delete)
            });

            List<GUIOperation> ops = null;
            Thread reader = new Thread(() =>
            {
                try { ops = (List<GUIOperation>)serializer.Deserialize(new StringReader(xml.ToString())); }
                catch (InvalidOperationException) { }
            });
            reader.Start();
            // a reader left on the first element made the serializer loop without end
            bool done = reader.Join(5000);
            if (!done)
                reader.Abort();

            Assert.True(done);
            Assert.Equal(2, ops.Count);
            Assert.Equal(GUIAction.Create, ops[0].Action);
            Assert.Equal(new AlfaReference("12-1"), ops[0].Reference1);
            Assert.Equal(new AlfaReference("13-2"), ops[0].Reference2);
            Assert.Equal(GUIAction.Delete, ops[1].Action);
            Assert.Equal(new AlfaReference("14-3"), ops[1].Reference);
        }
    }
}
