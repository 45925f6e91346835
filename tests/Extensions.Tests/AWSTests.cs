/*
 * Tests for the AWS data getter, its CloudFormation client, its unmarshallers and its import
 * assistant. Each test builds its input as an inline XML string, a temp file from TempFile or a
 * fake service, and passes it to one getter, client or unmarshaller, then asserts on the model it
 * returns. The unmarshaller tests delete their temp files once they have read them. The paging
 * test counts releases through Page.Disposed. The bucket test reaches a private method by
 * reflection and points the proxy at a closed local port so that every call fails. One test
 * switches the thread culture and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using AlfaCore;
using QuanoLix;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.CloudFormation;
using Briritor.Extensions.AWSDataGetter;
using Briritor.Extensions.AWSDataGetter.Data;
using Briritor.Extensions.AWSDataGetter.Data.Models.S3;
using Briritor.Extensions.AWSDataGetter.DataGetterClients;
using Briritor.Extensions.AWSDataGetter.Handlers.Assistants;
using Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2;
using Briritor.Extensions.AWSDataGetter.Unmarshallers.ElastiCache;
using Briritor.Extensions.AWSDataGetter.Unmarshallers.RDS;
using Briritor.Extensions.AWSDataGetter.Unmarshallers.Redshift;
using Briritor.Extensions.Helpers;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 015: the AWS import assistant, started as the engine's assistant manager starts it (the
    /// assistant's editor view names the handler), asks before it rewrites a scheme that already
    /// holds import sets, and starts a new scheme without asking.
    /// </summary>
    public class AWSTests
    {
        [Fact]
        public void AssistantAsksBeforeItRewritesAnExistingScheme()
        {
            var host = new ExtensionHost();
            var scheme = new ADIF_ImportScheme { Name = "AWS import" };
            // A scheme with no items yet: starting the assistant must give anything but a warning,
            // so a new scheme opens without a question.
            Assert.NotEqual(AppError.Warning, host.StartAssistant("AWSImport_Assistant", typeof(ADIF_AWSImportAssistantHandler), scheme).Error);

            // One import set is enough to make the scheme count as existing, so the second start
            // must return a warning whose message names AWS.
            scheme.Items.Add(new ADIF_XmlImportSet(scheme) { ImportFile = "data.json" });
            ErrorState state = host.StartAssistant("AWSImport_Assistant", typeof(ADIF_AWSImportAssistantHandler), scheme);

            Assert.Equal(AppError.Warning, state.Error);
            Assert.Contains("AWS", state.Message);
        }

        /// <summary>A service response that records whether the getter released it.</summary>
        private class Page : IHttpWebResponse
        {
            /// <summary>
            /// The response body that every call to GetResponseStream serves.
            /// </summary>
            private readonly string _xml;
            public bool Disposed;

            public Page(string xml)
            {
                _xml = xml;
            }

            /// <summary>
            /// Each read gets a new MemoryStream over the UTF-8 bytes, starting at position 0, so
            /// the body can be read more than once.
            /// </summary>
            public Stream GetResponseStream => new MemoryStream(Encoding.UTF8.GetBytes(_xml));

            /// <summary>
            /// Close leaves Disposed unchanged, so a getter that only closes a page and never
            /// disposes it fails the release assertion.
            /// </summary>
            public void Close()
            {
            }

            public void Dispose()
            {
                Disposed = true;
            }
        }

        /// <summary>A stack's resources on two pages; the first names the second by its token.</summary>
        private class StackResourcePages : ICloudFormationClient
        {
            /// <summary>
            /// Every page handed out, in order, so the test can check that each one was disposed.
            /// </summary>
            public readonly List<Page> Served = new List<Page>();

            public IHttpWebResponse ListStackResources(ListStackResourcesActionRequest request)
            {
                // A null NextToken marks the first request. The first page lists Bucket and
                // carries NextToken page2, and any token yields the second page. The second page
                // lists Queue and has no NextToken, which should end the paging after two calls.
                bool first = request.NextToken == null;
                var page = new Page("<ListStackResourcesResponse><ListStackResourcesResult><StackResourceSummaries><member><LogicalResourceId>"
                    + (first ? "Bucket" : "Queue") + "</LogicalResourceId></member></StackResourceSummaries>"
                    + (first ? "<NextToken>page2</NextToken>" : "") + "</ListStackResourcesResult></ListStackResourcesResponse>");
                Served.Add(page);
                return page;
            }

            /// <summary>
            /// The other operations throw, so the test fails if the getter calls anything but
            /// ListStackResources.
            /// </summary>
            public IHttpWebResponse DescribeStacks(DescribeStacksActionRequest request) => throw new NotSupportedException();

            public IHttpWebResponse ListStacks(ListStacksActionRequest request) => throw new NotSupportedException();
        }

        /// <summary>
        /// The Guid makes each path unique in the temp folder. Without content only the path is
        /// returned and no file is created, which leaves the caller to write it.
        /// </summary>
        private static string TempFile(string content = null)
        {
            string path = Path.Combine(Path.GetTempPath(), "aws-" + Guid.NewGuid() + ".xml");
            if (content != null)
                File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void StackResourcesOfEveryPageAreReadAndEveryPageIsReleased()
        {
            var service = new StackResourcePages();
            // The temp file name is a fresh path with no file behind it, and the StackName
            // parameter names the stack whose resources are listed.
            var request = new DataGetterRequest
            {
                Region = "eu-west-1",
                FileInfo = new ResponseXmlFileInfo { ServiceTempFileName = TempFile() },
                Parameters = new Dictionary<string, object> { { "StackName", "web" } }
            };

            // The fake service is passed in place of a real client, so no network call is made.
            var data = new CloudFormationDataGetterClient(request, service).ListStackResources();

            // Bucket followed by Queue shows that both pages are read and merged in the order they
            // were requested.
            Assert.Equal(new[] { "Bucket", "Queue" }, data.StackResourceSummaries.Select(s => s.LogicalResourceId));
            // Assert.All runs over every page served, so a single page left undisposed fails the
            // test.
            Assert.All(service.Served, page => Assert.True(page.Disposed));
        }

        [Fact]
        public void DBInstancesPageKeepsTheMarkerOfTheNextPage()
        {
            // Marker comes before DBInstances in the result element, and the test checks that it
            // is still kept after the instance list is read.
            string xml = "<DescribeDBInstancesResponse><DescribeDBInstancesResult><Marker>db2</Marker><DBInstances><DBInstance>"
                + "<DBInstanceIdentifier>db1</DBInstanceIdentifier></DBInstance></DBInstances></DescribeDBInstancesResult></DescribeDBInstancesResponse>";

            // Unlike the file-based unmarshallers below, this one takes the XML converted to JSON
            // and then to a dictionary.
            var response = new DescribeDBInstancesUnmarshaller("eu-west-1").Unmarshall(JsonHelper.DeserializeToDictionary(JsonUtils.ConvertFromXmlToJson(xml)));

            Assert.Single(response.DBInstances);
            Assert.Equal("db2", response.Marker);
        }

        /// <summary>
        /// Security groups written without whitespace between elements keep every field, rule and
        /// tag, and the second group is read on its own.
        /// </summary>
        [Fact]
        public void SecurityGroupsWithoutWhitespaceKeepEveryField()
        {
            // The whole document is written without whitespace. The second group has only an id
            // and a name: no owner, description, vpcId, rules or tags.
            string file = TempFile("<DescribeSecurityGroupsResponse><securityGroupInfo><item><ownerId>111</ownerId><groupId>sg-1</groupId>"
                + "<groupName>web</groupName><groupDescription>Web</groupDescription><ipPermissions><item><ipProtocol>tcp</ipProtocol>"
                + "<fromPort>443</fromPort><toPort>443</toPort><ipRanges><item><cidrIp>10.0.0.0/8</cidrIp><description>lan</description></item></ipRanges>"
                + "</item></ipPermissions><tagSet><item><key>env</key><value>prod</value></item></tagSet><vpcId>vpc-1</vpcId></item>"
                + "<item><groupId>sg-2</groupId><groupName>db</groupName></item></securityGroupInfo></DescribeSecurityGroupsResponse>");

            var groups = new DescribeSecurityGroupsUnmarshaller("eu-west-1").Unmarshall(file).SecurityGroups;
            File.Delete(file);

            // Missing values join as empty strings. For the second group, the empty OwnerId,
            // GroupDescription and CalvinoId give " sg-2 db  ", with one leading space and two
            // trailing spaces. This shows the second group takes nothing from the first. For the
            // first group, CalvinoId must hold the vpcId value vpc-1.
            Assert.Equal(new[] { "111 sg-1 web Web vpc-1", " sg-2 db  " }, groups.Select(g => string.Join(" ", g.OwnerId, g.GroupId, g.GroupName, g.GroupDescription, g.CalvinoId)));
            // Exactly one rule, with its single IP range and the range's description.
            var rule = Assert.Single(groups[0].IpPermissions);
            Assert.Equal("tcp 443 443 10.0.0.0/8 lan", string.Join(" ", rule.IpProtocol, rule.FromPort, rule.ToPort, rule.IpRanges.Single().CidrIp, rule.IpRanges.Single().Description));
            var tag = Assert.Single(groups[0].Tags);
            // The tag's ResourceId is sg-1 even though the tag element has no such field, so it
            // must come from the enclosing group.
            Assert.Equal("sg-1 env prod", string.Join(" ", tag.ResourceId, tag.Key, tag.Value));
        }

        /// <summary>
        /// A cluster read where the current culture lowers I to a dotless i and writes decimals
        /// with a comma.
        /// </summary>
        [Fact]
        public void ClusterIsReadTheSameUnderATurkishCulture()
        {
            string file = TempFile("<DescribeClustersResponse><DescribeClustersResult><Clusters><Cluster><ClusterIdentifier>dwh</ClusterIdentifier>"
                + "<RestoreStatus><CurrentRestoreRateInMegaBytesPerSecond>1.5</CurrentRestoreRateInMegaBytesPerSecond></RestoreStatus>"
                + "</Cluster></Clusters></DescribeClustersResult></DescribeClustersResponse>");
            // The current culture is saved so that it can be restored for the tests that run after
            // this one.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                var cluster = Assert.Single(new DescribeClustersUnmarshaller("eu-west-1").Unmarshall(file).Clusters);

                Assert.Equal("dwh", cluster.ClusterIdentifier);
                // 1.5 must come back as one and a half, so the number is read independently of the
                // current culture.
                Assert.Equal(1.5, cluster.RestoreStatus.CurrentRestoreRateInMegaBytesPerSecond);
            }
            finally
            {
                // This runs in finally, so the culture is restored and the file removed even when
                // an assertion throws.
                Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(file);
            }
        }

        [Fact]
        public void ConfigWithEmptyAdditionalProxiesAndRegionKeepsItsConnectionsAndRegions()
        {
            // An empty AdditionalProxies element and an empty Region element are the edge cases,
            // next to one real region.
            var config = new DataGetterConfig("<AWSDataGetter><Proxy url=\"http://proxy:8080\"><AdditionalProxies/></Proxy><DataConnections>"
                + "<DataConnection name=\"Prod\" isActive=\"true\"><Regions><Region/><Region>eu-west-1</Region></Regions></DataConnection>"
                + "</DataConnections></AWSDataGetter>", new List<string>());

            DataConnection connection = Assert.Single(config.DataConnections);
            // The empty Region is dropped, so only eu-west-1 is left on the single connection.
            Assert.Equal(new[] { "eu-west-1" }, connection.Regions);
        }

        [Fact]
        public void CacheClusterKeepsItsReplicationGroup()
        {
            string file = TempFile("<DescribeCacheClustersResponse><DescribeCacheClustersResult><CacheClusters><CacheCluster>"
                + "<CacheClusterId>web-001</CacheClusterId><ReplicationGroupId>web</ReplicationGroupId></CacheCluster></CacheClusters>"
                + "</DescribeCacheClustersResult></DescribeCacheClustersResponse>");

            var cluster = Assert.Single(new DescribeCacheClustersUnmarshaller("eu-west-1").Unmarshall(file).Clusters);
            File.Delete(file);

            // ReplicationGroupId is read from the same cache cluster element as CacheClusterId.
            Assert.Equal("web-001 web", cluster.CacheClusterId + " " + cluster.ReplicationGroupId);
        }

        [Fact]
        public void ClusterWithANamedHsmConfigurationIsRead()
        {
            string file = TempFile("<DescribeClustersResponse><DescribeClustersResult><Clusters><Cluster><ClusterIdentifier>dwh</ClusterIdentifier>"
                + "<HsmStatus><HsmConfigurationIdentifier>prod-hsm</HsmConfigurationIdentifier><Status>active</Status></HsmStatus>"
                + "</Cluster></Clusters></DescribeClustersResult></DescribeClustersResponse>");

            var cluster = Assert.Single(new DescribeClustersUnmarshaller("eu-west-1").Unmarshall(file).Clusters);
            File.Delete(file);

            // Both fields of the named HSM configuration are read from the HsmStatus element.
            Assert.Equal("prod-hsm active", cluster.HsmStatus.HsmConfigurationIdentifier + " " + cluster.HsmStatus.Status);
        }

        /// <summary>
        /// The per-bucket lookups of the S3 import, as GetS3Data runs them for each listed bucket,
        /// when every call fails (the proxy refuses the connection): the failures are logged and
        /// the bucket keeps no such values.
        /// </summary>
        [Fact]
        public void BucketWhoseLookupsFailIsKept()
        {
            // Port 0 lets the operating system pick a free port. Stopping the listener at once
            // leaves nothing listening there, so connections to the proxy are refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The proxy URL uses that port, and the connection gives credentials and one region.
            var config = new DataGetterConfig("<AWSDataGetter><Proxy url=\"http://localhost:" + port + "\"><AdditionalProxies/></Proxy><DataConnections>"
                + "<DataConnection name=\"Prod\" isActive=\"true\" awsAccessKey=\"AKID\" awsSecretKey=\"secret\"><Regions><Region>eu-west-1</Region></Regions>"
                + "</DataConnection></DataConnections></AWSDataGetter>", new List<string>());
            var getter = new DataGetter(config) { AlfaADIFDebuggerTmpDirectoryPath = Path.GetTempPath() };
            var bucket = new Bucket { Name = "logs", Region = "eu-west-1" };

            // GetBucketsData is private, so it is reached with NonPublic and Instance flags. An
            // exception inside it would come out of Invoke wrapped in a TargetInvocationException
            // and fail the test, so a pass means the failures were handled inside the method.
            typeof(DataGetter).GetMethod("GetBucketsData", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(getter, new object[] { new List<Bucket> { bucket }, config.DataConnections.Single() });

            // The connection name is set even though every lookup failed.
            Assert.Equal("Prod", bucket.DataConnectionName);
            // The failed lookups leave Versioning and PubAccessBlockConfig null.
            Assert.Null(bucket.Versioning);
            Assert.Null(bucket.PubAccessBlockConfig);
        }
    }
}
