/*
 * Collects an inventory of Amazon Web Services resources for every active, valid data connection
 * in the configuration. It returns one data object per service, with each item stamped with its
 * connection name and its tags gathered into that object's Tags list. Each public Get method loops
 * over the connections and calls the region fan-out ExecuteServiceAction, which runs one request
 * per configured region in parallel; region-less services and per-item lookups call the
 * single-region overload directly. That overload builds a context, a request and a command through
 * the client and command factories, and ExecuteCommand retries throttled calls with a growing
 * pause. Credential failures become DataConnectionException, which ends work on the current
 * connection and is logged by the public method; other service errors are logged and become a null
 * response that callers skip.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using Briritor.Extensions.AWSDataGetter.Data.Models.ELB;
using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;
using Briritor.Extensions.AWSDataGetter.Data.Models.S3;
using Briritor.Extensions.AWSDataGetter.Data.Models.SES;
using Briritor.Extensions.AWSDataGetter.Data.Models.SNS;
using Briritor.Extensions.AWSDataGetter.Data.Models.SQS;
using Briritor.Extensions.AWSDataGetter.Data.Models.IAM;
using Briritor.Extensions.AWSDataGetter.Data.Models.Route53;
using Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation;
using Briritor.Extensions.AWSDataGetter.Data.Models.Redshift;
using Briritor.Extensions.AWSDataGetter.Data.Models.ElastiCache;
using Briritor.Extensions.AWSDataGetter.Data.Models.DirectConnect;
using Briritor.Extensions.AWSDataGetter.Data.Models.Elasticsearch;
using Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis;
using Briritor.Extensions.AWSDataGetter.Data.Models.MachineLearning;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Threading.Tasks;
using Briritor.Extensions.AWS.Exceptions;
using Briritor.Extensions.AWSDataGetter.Commands;
using Briritor.Extensions.AWSDataGetter.DataGetterClients;
using Briritor.Extensions.AWSDataGetter.Exceptions;
using Briritor.Extensions.AWSDataGetter.Factories;
using Briritor.Extensions.AWSDataGetter.Data;
using Briritor.Extensions.AWSDataGetter.Data.Response;
using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.Helpers;
using Messages = Briritor.Extensions.AWSDataGetter.Constants.Messages;

namespace Briritor.Extensions.AWSDataGetter
{
    /// <summary>
    /// Holds one configuration and exposes one public Get method per service. Apart from its three
    /// properties it keeps no state between calls, so each Get call builds and returns a new result
    /// object.
    /// </summary>
    public class DataGetter
    {
        /// <summary>
        /// Set only by the constructor; its DataConnections list and Proxy settings are read again
        /// on every Get call.
        /// </summary>
        public DataGetterConfig Config { get; private set; }
        /// <summary>
        /// Passed to every log write and to DataGetterClientFactory.Create, so service clients log
        /// through the same writer as this class.
        /// </summary>
        public QuanoLix.IAlfaLogWriter LogWriter { get; set; }
        /// <summary>
        /// Directory that GetServiceActionFileName combines with each generated response file name,
        /// so every request depends on it.
        /// </summary>
        public string AlfaADIFDebuggerTmpDirectoryPath { get; set; }
        /// <summary>
        /// Stores the configuration without checking it; connections are filtered on IsActive and
        /// IsValid only when a Get method runs.
        /// </summary>
        public DataGetter(DataGetterConfig config)
        {
            Config = config;
        }
        /// <summary>
        /// Runs DescribeVpcs under the service name "CALVINO" across the regions of each active,
        /// valid connection, copying every VPC into the result with its connection name and tags. A
        /// DataConnectionException is raised before any response is returned, so nothing from that
        /// connection is added, the message is logged and the next connection is tried.
        /// </summary>
        public CalvinoData GetCALVINOData()
        {
            CalvinoData outputData = new CalvinoData();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                // Logged once per connection, before the regional fan-out starts.
                FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "VPCs", dc.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                
                try
                {
                    // The fan-out returns one response per region that produced data, in no fixed
                    // region order.
                    foreach (var serviceResponse in ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeVpcs.ToString(), "CALVINO", dc))
                    {
                        // The as cast yields null for a response of another type, so such a region
                        // adds nothing.
                        var calvinoData = serviceResponse as DescribeVpcsData;
                        if (calvinoData != null)
                            foreach (var calvino in calvinoData.Vpcs)
                            {
                                calvino.DataConnectionName = dc.Name;
                                outputData.Vpcs.Add(calvino);
                                // Tags are appended per VPC, so the same tag list can hold tags
                                // from many connections side by side.
                                outputData.Tags.AddRange(calvino.Tags);
                            }
                    }
                }
                catch (DataConnectionException e)
                {
                    //Log this error and continue
                    //Dump this error information in the log file
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }
            return outputData;
        }

        /// <summary>
        /// Gathers five EC2 areas per connection in a fixed order: instances with their images,
        /// volumes, classic and application load balancers, security groups, then subnets. All five
        /// share one try block, so a DataConnectionException in one area skips the remaining areas
        /// for that connection while keeping what earlier areas already added.
        /// </summary>
        public EC2Data GetEC2Data()
        {
            EC2Data outputData = new EC2Data();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                try
                {
                    // Must run first for its own images, because the image lookup reads the Region
                    // and ImageId of the instances gathered here.
                    AddEC2InstancesAndImagesData(outputData, dc);
                    AddEC2VolumesData(outputData, dc);
                    AddEC2LoadBalancersData(outputData, dc);
                    AddEC2SecurityGroupsData(outputData, dc);
                    AddEC2SubnetsData(outputData, dc);
                }
                catch (DataConnectionException e)
                {
                    //Log this error and continue
                    //Dump this error information in the log file
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }

            return outputData;
        }

        /// <summary>
        /// Collects instances from every region into a local list first, then stamps the connection
        /// name and gathers tags, and only then looks up images, which depend on the full instance
        /// list.
        /// </summary>
        private void AddEC2InstancesAndImagesData(EC2Data ec2Data, DataConnection activeDataConnection)
        {
            FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "EC2 Instances", activeDataConnection.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
            List<Instance> instanceList = new List<Instance>();

            // Each region's DescribeInstances response contributes its Instances list; regions
            // that failed or returned another type contribute nothing.
            foreach (var serviceResponse in ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeInstances.ToString(), "EC2", activeDataConnection))
            {
                var ec2InstancesData = serviceResponse as DescribeInstancesData;
                if (ec2InstancesData != null)
                    instanceList.AddRange(ec2InstancesData.Instances);
            }

            ec2Data.Instances.AddRange(instanceList);

            foreach (var instance in instanceList)
            {
                instance.DataConnectionName = activeDataConnection.Name;
                ec2Data.Tags.AddRange(instance.Tags);
            }

            // Images are requested only for the regions and image ids the instances actually use,
            // not for every configured region.
            AddEC2ImagesData(instanceList, ec2Data, activeDataConnection);
        }

        /// <summary>
        /// Skips the image lookup entirely when there are no instances, leaving imageList empty so
        /// nothing is added to Images or Tags.
        /// </summary>
        private void AddEC2ImagesData(IEnumerable<Instance> instances, EC2Data ec2Data, DataConnection activeDataConnection)
        {
            List<Image> imageList = new List<Image>();

            // Count() walks the sequence; with no instances no log line is written and no request
            // is made.
            if (instances.Count() > 0)
            {
                FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "EC2 Images", activeDataConnection.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                imageList = GetEC2Images(instances, activeDataConnection).ToList();
            }

            ec2Data.Images.AddRange(imageList);

            foreach (var image in imageList)
            {
                image.DataConnectionName = activeDataConnection.Name;
                ec2Data.Tags.AddRange(image.Tags);
            }
        }

        /// <summary>
        /// Fans DescribeVolumes out over the connection's regions, flattens the per-region lists,
        /// adds them, then stamps the connection name and collects each volume's tags.
        /// </summary>
        private void AddEC2VolumesData(EC2Data ec2Data, DataConnection activeDataConnection)
        {
            FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "EC2 Volumes", activeDataConnection.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
            var serviceResponses = ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeVolumes.ToString(), "EC2", activeDataConnection);
            List<Volume> volumeList = new List<Volume>();

            foreach (var serviceResponse in serviceResponses)
            {
                var ec2VolumesData = serviceResponse as DescribeVolumesData;
                if (ec2VolumesData != null)
                    volumeList.AddRange(ec2VolumesData.Volumes);
            }

            ec2Data.Volumes.AddRange(volumeList);

            foreach (var volume in volumeList)
            {
                volume.DataConnectionName = activeDataConnection.Name;
                ec2Data.Tags.AddRange(volume.Tags);
            }
        }

        /// <summary>
        /// Same pattern as volumes, for DescribeSecurityGroups; tags come from each security group
        /// object.
        /// </summary>
        private void AddEC2SecurityGroupsData(EC2Data ec2Data, DataConnection activeDataConnection)
        {
            FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "EC2 Security Groups", activeDataConnection.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
            var serviceResponses = ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeSecurityGroups.ToString(), "EC2", activeDataConnection);
            List<Ec2SecurityGroup> securityGroupList = new List<Ec2SecurityGroup>();

            foreach (var serviceResponse in serviceResponses)
            {
                var ec2SecurityGroupsData = serviceResponse as DescribeSecurityGroupsData;
                if (ec2SecurityGroupsData != null)
                    securityGroupList.AddRange(ec2SecurityGroupsData.SecurityGroups);
            }

            ec2Data.SecurityGroups.AddRange(securityGroupList);

            foreach (var securityGroup in securityGroupList)
            {
                securityGroup.DataConnectionName = activeDataConnection.Name;
                ec2Data.Tags.AddRange(securityGroup.Tags);
            }
        }

        /// <summary>
        /// Same pattern again for DescribeSubnets, adding subnets and their tags.
        /// </summary>
        private void AddEC2SubnetsData(EC2Data ec2Data, DataConnection activeDataConnection)
        {
            FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "EC2 Subnets", activeDataConnection.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
            var serviceResponses = ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeSubnets.ToString(), "EC2", activeDataConnection);
            List<Ec2Subnet> subnetList = new List<Ec2Subnet>();

            foreach (var serviceResponse in serviceResponses)
            {
                var ec2SubnetsData = serviceResponse as DescribeSubnetsData;
                if (ec2SubnetsData != null)
                    subnetList.AddRange(ec2SubnetsData.Subnets);
            }

            ec2Data.Subnets.AddRange(subnetList);

            foreach (var subnet in subnetList)
            {
                subnet.DataConnectionName = activeDataConnection.Name;
                ec2Data.Tags.AddRange(subnet.Tags);
            }
        }

        /// <summary>
        /// Classic load balancers are gathered before application load balancers; each helper
        /// fetches and adds its own tags.
        /// </summary>
        private void AddEC2LoadBalancersData(EC2Data ec2Data, DataConnection activeDataConnection)
        {
            AddEC2ClassicLoadBalancersData(ec2Data, activeDataConnection);
            AddEC2ApplicationLoadBalancersData(ec2Data, activeDataConnection);
        }

        /// <summary>
        /// Unlike the other EC2 areas, tags do not come from the items: GetClassicLoadBalancerTags
        /// makes a separate per-region call with the load balancer names found here.
        /// </summary>
        private void AddEC2ClassicLoadBalancersData(EC2Data ec2Data, DataConnection activeDataConnection)
        {
            FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "EC2 Classic Load Balancers", activeDataConnection.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);

            List<ClassicLoadBalancer> classicLoadBalancerList;
            List<Data.Models.Tag> classicLoadBalancerTags;
            var serviceResponses = ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeClassicLoadBalancers.ToString(), "EC2", activeDataConnection);

            classicLoadBalancerList = new List<ClassicLoadBalancer>();
            foreach (var serviceResponse in serviceResponses)
            {
                var classicLoadBalancersData = serviceResponse as DescribeClassicLoadBalancersData;
                if (classicLoadBalancersData != null)
                    classicLoadBalancerList.AddRange(classicLoadBalancersData.LoadBalancers);
            }

            foreach (var classicLoadBalancer in classicLoadBalancerList)
            {
                classicLoadBalancer.DataConnectionName = activeDataConnection.Name;
            }

            // The tag lookup reads only Region and LoadBalancerName; an empty list gives an empty
            // region map and so no tag calls.
            classicLoadBalancerTags = GetClassicLoadBalancerTags(classicLoadBalancerList, activeDataConnection);

            ec2Data.Tags.AddRange(classicLoadBalancerTags);
            ec2Data.ClassicLoadBalancers.AddRange(classicLoadBalancerList);
        }

        /// <summary>
        /// Mirrors the classic path but groups by LoadBalancerArn, because
        /// GetApplicationLoadBalancerTags sends ARNs rather than names to the tag call.
        /// </summary>
        private void AddEC2ApplicationLoadBalancersData(EC2Data ec2Data, DataConnection activeDataConnection)
        {
            FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "EC2 Application Load Balancers", activeDataConnection.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);

            List<ApplicationLoadBalancer> applicationLoadBalancerList;
            List<Data.Models.Tag> applicationLoadBalancerTags;
            var serviceResponses = ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeApplicationLoadBalancers.ToString(), "EC2", activeDataConnection);

            applicationLoadBalancerList = new List<ApplicationLoadBalancer>();
            foreach (var serviceResponse in serviceResponses)
            {
                var applicationLoadBalancersData = serviceResponse as DescribeApplicationLoadBalancersData;
                if (applicationLoadBalancersData != null)
                    applicationLoadBalancerList.AddRange(applicationLoadBalancersData.LoadBalancers);
            }

            foreach (var loadBalancer in applicationLoadBalancerList)
            {
                loadBalancer.DataConnectionName = activeDataConnection.Name;
            }

            applicationLoadBalancerTags = GetApplicationLoadBalancerTags(applicationLoadBalancerList, activeDataConnection);

            ec2Data.Tags.AddRange(applicationLoadBalancerTags);
            ec2Data.ApplicationLoadBalancers.AddRange(applicationLoadBalancerList);
        }

        /// <summary>
        /// Groups the instances' image ids by region, then describes those images with one request
        /// per region.
        /// </summary>
        private IEnumerable<Image> GetEC2Images(IEnumerable<Instance> ec2Instances, DataConnection dataConnection)
        {
            Dictionary<string, List<string>> imageIdsPerRegion = GetImageIdsPerRegion(ec2Instances);
            return GetAllImagesData(dataConnection, imageIdsPerRegion);
        }

        /// <summary>
        /// Runs one DescribeImages request per region key in parallel with the default degree of
        /// parallelism, not the connection's MaxThreadCount. Results are merged under lockobj
        /// because List is not safe for concurrent writes. After every region finishes, the first
        /// queued DataConnectionException is rethrown; any other queued exception is dropped, and
        /// regions whose call returned null contribute no images.
        /// </summary>
        private IEnumerable<Image> GetAllImagesData(DataConnection dataConnection, Dictionary<string, List<string>> imageListPerRegion)
        {
            object lockobj = new object();
            List<Image> images = new List<Image>();
            // The proxy is resolved once here and shared by all region calls.
            ProxyDetail proxy = GetProxyDetail(dataConnection);
            var exceptions = new ConcurrentQueue<Exception>();
            Parallel.ForEach(imageListPerRegion.Keys, region =>
            {
                try
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    // Distinct removes repeats from instances sharing an image; for example ids
                    // [img1, img1, img2] in one region are sent as [img1, img2].
                    parameters.Add("ImageList", imageListPerRegion[region].Distinct().ToList());

                    // Calls the single-region overload directly with the grouped region, so
                    // regions without instances are never queried.
                    DescribeImagesData imageDataResponse = ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeImages.ToString(), "EC2", parameters, dataConnection, proxy, region) as DescribeImagesData;

                    if (imageDataResponse != null)
                    {
                        lock (lockobj)
                        {
                            images.AddRange(imageDataResponse.Images);
                        }
                    }
                }
                catch (Exception e)
                {
                    exceptions.Enqueue(e);
                }
            });

            // Exceptions are inspected only after all regions have run, so one region's failure
            // does not stop the others.
            if (exceptions.Count > 0)
            {
                foreach (Exception ex in exceptions)
                {
                    if (ex is DataConnectionException)
                        throw ex;
                }
            }

            return images;

        }

        /// <summary>
        /// Builds a region-to-image-id map that keeps duplicates. For instances (us-east-1, img1),
        /// (us-east-1, img2) and (eu-west-1, img1) the result is {us-east-1: [img1, img2],
        /// eu-west-1: [img1]}. An empty input gives an empty map, and a null Region would be
        /// rejected as a Dictionary key.
        /// </summary>
        private static Dictionary<string, List<string>> GetImageIdsPerRegion(IEnumerable<Instance> ec2Instances)
        {
            Dictionary<string, List<string>> imageIdsPerRegion = new Dictionary<string, List<string>>();
            foreach (var ec2Instance in ec2Instances)
            {
                string region = ec2Instance.Region;
                string imageId = ec2Instance.ImageId;

                List<string> imageList = new List<string>();
                // TryGetValue fails on the first instance of a region, which creates that region's
                // list; later instances of the same region append to it.
                if (!imageIdsPerRegion.TryGetValue(region, out imageList))
                {
                    imageList = new List<string>();
                    imageList.Add(imageId);
                    imageIdsPerRegion.Add(region, imageList);
                }
                else
                {
                    imageList.Add(imageId);
                }
            }

            return imageIdsPerRegion;
        }

        /// <summary>
        /// Requests classic load balancer tags once per region that has load balancers, in
        /// parallel, passing that region's names under the "loadBalancerNames" parameter. Tag lists
        /// are merged under lockobj, and after the loop only a DataConnectionException is rethrown;
        /// other failures leave that region's tags out.
        /// </summary>
        private List<Data.Models.Tag> GetClassicLoadBalancerTags(IEnumerable<ClassicLoadBalancer> loadBalancers, DataConnection dataConnection)
        {
            Dictionary<string, List<string>> loadBalancerListPerRegion = GetClassicLoadBalancerNamesForAllRegions(loadBalancers);
            List<Data.Models.Tag> tags = new List<Data.Models.Tag>();
            object lockobj = new object();

            ProxyDetail proxy = GetProxyDetail(dataConnection);
            var exceptions = new ConcurrentQueue<Exception>();

            Parallel.ForEach(loadBalancerListPerRegion.Keys, region =>
            {
                try
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    // ToList gives each request its own list rather than the one stored in the
                    // shared dictionary.
                    parameters.Add("loadBalancerNames", loadBalancerListPerRegion[region].ToList());
                    Data.Models.ELB.DescribeTagsData tagsDataResponse = ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeClassicElbTags.ToString(), "EC2", parameters, dataConnection, proxy, region) as Data.Models.ELB.DescribeTagsData;
                    if (tagsDataResponse != null)
                    {
                        lock (lockobj)
                        {
                            tags.AddRange(tagsDataResponse.Tags);
                        }
                    }
                }
                catch (Exception e)
                {
                    exceptions.Enqueue(e);
                }
            });

            if (exceptions.Count > 0)
            {
                foreach (Exception ex in exceptions)
                {
                    if (ex is DataConnectionException)
                        throw ex;
                }
            }

            return tags;
        }

        /// <summary>
        /// Same grouping as GetImageIdsPerRegion, keyed by Region with LoadBalancerName values in
        /// input order; names are not deduplicated.
        /// </summary>
        private static Dictionary<string, List<string>> GetClassicLoadBalancerNamesForAllRegions(IEnumerable<ClassicLoadBalancer> loadBalancers)
        {
            Dictionary<string, List<string>> loadBalancerNamesPerRegion = new Dictionary<string, List<string>>();
            foreach (var loadBalancer in loadBalancers)
            {
                string region = loadBalancer.Region;
                string loadBalancerName = loadBalancer.LoadBalancerName;

                List<string> loadBalancerList = new List<string>();
                if (!loadBalancerNamesPerRegion.TryGetValue(region, out loadBalancerList))
                {
                    loadBalancerList = new List<string>();
                    loadBalancerList.Add(loadBalancerName);
                    loadBalancerNamesPerRegion.Add(region, loadBalancerList);
                }
                else
                {
                    loadBalancerList.Add(loadBalancerName);
                }
            }

            return loadBalancerNamesPerRegion;
        }

        /// <summary>
        /// Parallel per-region tag lookup for application load balancers, passing ARNs under the
        /// "loadBalancerArns" parameter, with the same lock and rethrow rules as the classic
        /// version.
        /// </summary>
        private List<Data.Models.Tag> GetApplicationLoadBalancerTags(IEnumerable<ApplicationLoadBalancer> loadBalancers, DataConnection dataConnection)
        {
            Dictionary<string, List<string>> loadBalancerArnListPerRegion = GetApplicationLoadBalancerArnsPerRegion(loadBalancers);
            List<Data.Models.Tag> tags = new List<Data.Models.Tag>();
            object lockobj = new object();

            ProxyDetail proxy = GetProxyDetail(dataConnection);
            var exceptions = new ConcurrentQueue<Exception>();

            Parallel.ForEach(loadBalancerArnListPerRegion.Keys, region =>
            {
                try
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("loadBalancerArns", loadBalancerArnListPerRegion[region].ToList());
                    Data.Models.ELB.DescribeTagsData tagsDataResponse = ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeApplicationElbTags.ToString(), "EC2", parameters, dataConnection, proxy, region) as Data.Models.ELB.DescribeTagsData;
                    if (tagsDataResponse != null)
                    {
                        lock (lockobj)
                        {
                            tags.AddRange(tagsDataResponse.Tags);
                        }
                    }
                }
                catch (Exception e)
                {
                    exceptions.Enqueue(e);
                }
            });

            if (exceptions.Count > 0)
            {
                foreach (Exception ex in exceptions)
                {
                    if (ex is DataConnectionException)
                        throw ex;
                }
            }

            return tags;
        }

        /// <summary>
        /// Groups ARNs by Region; for example two load balancers in one region give one key whose
        /// list holds both ARNs in input order.
        /// </summary>
        private static Dictionary<string, List<string>> GetApplicationLoadBalancerArnsPerRegion(IEnumerable<ApplicationLoadBalancer> loadBalancers)
        {
            Dictionary<string, List<string>> loadBalancerArnsPerRegion = new Dictionary<string, List<string>>();
            foreach (var loadBalancer in loadBalancers)
            {
                string region = loadBalancer.Region;
                string loadBalancerArn = loadBalancer.LoadBalancerArn;

                List<string> loadBalancerList = new List<string>();
                if (!loadBalancerArnsPerRegion.TryGetValue(region, out loadBalancerList))
                {
                    loadBalancerList = new List<string>();
                    loadBalancerList.Add(loadBalancerArn);
                    loadBalancerArnsPerRegion.Add(region, loadBalancerList);
                }
                else
                {
                    loadBalancerList.Add(loadBalancerArn);
                }
            }

            return loadBalancerArnsPerRegion;
        }

       /// <summary>
       /// Fans DescribeDBInstances out over each connection's regions, then stamps each DB
       /// instance, adds it and collects its tags. A DataConnectionException for one connection is
       /// logged and the next connection is tried.
       /// </summary>
       public RdsData GetRDSData()
        {
            RdsData outputData = new RdsData();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "RDS Instances", dc.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                try
                {
                    foreach (var serviceResponse in ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeDBInstances.ToString(), "RDS", dc))
                    {
                        var rdsData = serviceResponse as DescribeDBInstancesData;
                        if (rdsData != null)
                            foreach (var instance in rdsData.DBInstances)
                            {
                                instance.DataConnectionName = dc.Name;
                                outputData.DBInstances.Add(instance);
                                outputData.Tags.AddRange(instance.Tags);
                            }
                    }
                }
                catch (DataConnectionException e)
                {
                    //Log this error and continue
                    //Dump this error information in the log file
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }
            return outputData;
        }

        /// <summary>
        /// Lists buckets with one call that has no parameters and no region, then enriches them in
        /// a fixed order. GetS3BucketTags runs first because it fills each bucket's Region from its
        /// location, and GetBucketsData then sends its per-bucket calls to that Region.
        /// </summary>
        public S3Data GetS3Data()
        {
            S3Data outputData = new S3Data();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "S3 Buckets", dc.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                // Resolved per connection because the ListBuckets call below uses the
                // single-region overload, which takes the proxy as an argument.
                ProxyDetail proxy = GetProxyDetail(dc);
                try
                {
                    // The empty-region overload is used instead of the regional fan-out, so
                    // ListBuckets runs once per connection rather than once per region.
                    ListBucketsData showBuckets = ExecuteServiceAction(Enumerations.AmazonServiceActions.ListBuckets.ToString(), "S3", null, dc, proxy) as ListBucketsData;
                    if (showBuckets != null)
                    {
                        List<Data.Models.Tag> showTags = GetS3BucketTags(showBuckets.Buckets, dc);
                        GetBucketsData(showBuckets.Buckets, dc);
                        // Buckets are added after both enrichment passes, so they already carry
                        // Region, connection name and the per-bucket settings.
                        outputData.Buckets.AddRange(showBuckets.Buckets);
                        showBuckets.Owner.DataConnectionName = dc.Name;
                        outputData.Tags.AddRange(showTags);
                    }
                }
                catch (DataConnectionException e)
                {
                    //Log this error and continue
                    //Dump this error information in the log file
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }
            return outputData;
        }

        /// <summary>
        /// Stamps each bucket with the connection name and fills encryption rules, versioning and
        /// public access block, one bucket at a time. The parameters dictionary is reused, so it is
        /// cleared and refilled with the current bucket name before that bucket's three calls.
        /// </summary>
        private void GetBucketsData(List<Bucket> buckets, DataConnection dataConnection)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            foreach (Bucket bucket in buckets)
            {
                bucket.DataConnectionName = dataConnection.Name;
                parameters.Clear();
                parameters.Add("BucketName", bucket.Name);

                GetBucketEncryptionData encryptionData = GetBucketEncryption(dataConnection, bucket, parameters);
                // ExecuteServiceAction returns null on logged failures, which leave the bucket
                // without that value.
                bucket.EncryptionRules = encryptionData?.Rules;

                GetBucketVersioningData versioningData = GetBucketVersioning(dataConnection, bucket, parameters);
                bucket.Versioning = versioningData?.Versioning;

                GetPublicAccessBlockData publicAccessBlock = GetPublicAccessBlock(dataConnection, bucket, parameters);
                bucket.PubAccessBlockConfig = publicAccessBlock?.Configuration;
            }
        }

        /// <summary>
        /// Looks up each bucket's location, sets Region from it, fetches tags in that region, and
        /// counts buckets per region for a summary log. Buckets whose location call returns null
        /// get no tags, keep their previous Region and are left out of the counts. For three
        /// buckets located in eu-west-1 the count goes 1, 2, 3 and one summary line reports 3 for
        /// that region.
        /// </summary>
        private List<Data.Models.Tag> GetS3BucketTags(List<Bucket> buckets, DataConnection dataConnection)
        {
            List<Data.Models.Tag> tags = new List<Data.Models.Tag>();
            Dictionary<string, int> regionBucketCount = new Dictionary<string, int>();

            foreach (Bucket bucket in buckets)
            {
                // A new dictionary per bucket, shared by the location and tagging calls for that
                // bucket.
                IDictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("BucketName", bucket.Name);

                FileHelper.WriteLogs("Getting bucket location for " + bucket.Name, LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                GetBucketLocationData locationData = GetBucketLocation(dataConnection, parameters);

                if (locationData != null)
                {
                    bucket.Region = locationData.Location;

                    FileHelper.WriteLogs("Getting bucket tags for " + bucket.Name, LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                    GetBucketTaggingData getBucketTagData = GetBucketTags(dataConnection, bucket, parameters);
                    // Tags are added only when the response exists and its list is non-empty.
                    if (getBucketTagData != null && getBucketTagData.Tags.Count > 0)
                    {
                        tags.AddRange(getBucketTagData.Tags);
                    }

                    int count;
                    // TryGetValue leaves count at 0 for a new region, so ++count stores 1;
                    // otherwise the stored count is read, increased and written back.
                    if (!regionBucketCount.TryGetValue(bucket.Region, out count))
                    {
                        regionBucketCount.Add(bucket.Region, ++count);
                    }
                    else
                    {
                        regionBucketCount[bucket.Region] = ++count;
                    }
                }
            }

            // One summary line per region, written only after all buckets are processed.
            foreach (var regionCount in regionBucketCount)
            {
                FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), regionCount.Value, "S3 Buckets", regionCount.Key), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
            }

            return tags;
        }

        /// <summary>
        /// Sends GetBucketTagging to the bucket's own Region, so GetBucketLocation must have set it
        /// first.
        /// </summary>
        private GetBucketTaggingData GetBucketTags(DataConnection dataConnection, Bucket bucket, IDictionary<string, object> parameters)
        {
            ProxyDetail proxy = GetProxyDetail(dataConnection);
            return ExecuteServiceAction(Enumerations.AmazonServiceActions.GetBucketTagging.ToString(), "S3", parameters, dataConnection, proxy, bucket.Region) as GetBucketTaggingData;
        }

        /// <summary>
        /// Always sends GetBucketLocation to the us-west-1 region, whatever region the bucket lives
        /// in; the parameters carry only BucketName.
        /// </summary>
        private GetBucketLocationData GetBucketLocation(DataConnection dataConnection, IDictionary<string, object> parameters)
        {
            ProxyDetail proxy = GetProxyDetail(dataConnection);
            return ExecuteServiceAction(Enumerations.AmazonServiceActions.GetBucketLocation.ToString(), "S3", parameters, dataConnection, proxy, "us-west-1") as GetBucketLocationData;
        }

        /// <summary>
        /// Logs the step, then sends GetBucketEncryption with the shared BucketName parameters to
        /// bucket.Region; the proxy is resolved again on each call.
        /// </summary>
        private GetBucketEncryptionData GetBucketEncryption(DataConnection dataConnection, Bucket bucket, IDictionary<string, object> parameters)
        {
            FileHelper.WriteLogs("Getting bucket encryption for " + bucket.Name, LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
            ProxyDetail proxy = GetProxyDetail(dataConnection);
            return ExecuteServiceAction(Enumerations.AmazonServiceActions.GetBucketEncryption.ToString(), "S3", parameters, dataConnection, proxy, bucket.Region) as GetBucketEncryptionData;
        }

        /// <summary>
        /// Same pattern for GetBucketVersioning, targeting bucket.Region.
        /// </summary>
        private GetBucketVersioningData GetBucketVersioning(DataConnection dataConnection, Bucket bucket, IDictionary<string, object> parameters)
        {
            FileHelper.WriteLogs("Getting bucket versioning for " + bucket.Name, LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
            ProxyDetail proxy = GetProxyDetail(dataConnection);
            return ExecuteServiceAction(Enumerations.AmazonServiceActions.GetBucketVersioning.ToString(), "S3", parameters, dataConnection, proxy, bucket.Region) as GetBucketVersioningData;
        }

        /// <summary>
        /// Same pattern for GetPublicAccessBlock, targeting bucket.Region.
        /// </summary>
        private GetPublicAccessBlockData GetPublicAccessBlock(DataConnection dataConnection, Bucket bucket, IDictionary<string, object> parameters)
        {
            FileHelper.WriteLogs("Getting public access block info for " + bucket.Name, LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
            ProxyDetail proxy = GetProxyDetail(dataConnection);
            return ExecuteServiceAction(Enumerations.AmazonServiceActions.GetPublicAccessBlock.ToString(), "S3", parameters, dataConnection, proxy, bucket.Region) as GetPublicAccessBlockData;
        }

        /// <summary>
        /// Fans ListSubscriptions out over each connection's regions; subscriptions get the
        /// connection name, and no tags are collected for this service.
        /// </summary>
        public SNSData GetSNSData()
        {
            SNSData outputData = new SNSData();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "SNS Subscriptions", dc.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                try
                {
                    foreach (var serviceResponse in ExecuteServiceAction(Enumerations.AmazonServiceActions.ListSubscriptions.ToString(), "SNS", dc))
                    {
                        var snsData = serviceResponse as ListSubscriptionsData;
                        if (snsData != null)
                            foreach (var subscription in snsData.Subscriptions)
                            {
                                subscription.DataConnectionName = dc.Name;
                                outputData.Subscriptions.Add(subscription);
                            }
                    }
                }
                catch (DataConnectionException e)
                {
                    //Log this error and continue
                    //Dump this error information in the log file
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }
            return outputData;
        }

        /// <summary>
        /// Fans ListIdentities out over each connection's regions; identities are stamped and added
        /// without tags.
        /// </summary>
        public SESData GetSESData()
        {
            SESData outputData = new SESData();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "SES Identities", dc.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                try
                {
                    foreach (var serviceResponse in ExecuteServiceAction(Enumerations.AmazonServiceActions.ListIdentities.ToString(), "SES", dc))
                    {
                        var model = serviceResponse as ListIdentitiesData;
                        if (model != null)
                            foreach (var identity in model.Identities)
                            {
                                identity.DataConnectionName = dc.Name;
                                outputData.Identities.Add(identity);
                            }
                    }
                }
                catch (DataConnectionException e)
                {
                    //Log this error and continue
                    //Dump this error information in the log file
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }
            return outputData;
        }

        /// <summary>
        /// Fans ListQueues out over each connection's regions; queues are stamped and added without
        /// tags.
        /// </summary>
        public SQSData GetSQSData()
        {
            SQSData outputData = new SQSData();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "SQS Queues", dc.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                try
                {
                    foreach (var serviceResponse in ExecuteServiceAction(Enumerations.AmazonServiceActions.ListQueues.ToString(), "SQS", dc))
                    {
                        var model = serviceResponse as ListQueuesData;
                        if (model != null)
                            foreach (var queue in model.Queues)
                            {
                                queue.DataConnectionName = dc.Name;
                                outputData.Queues.Add(queue);
                            }
                    }
                }
                catch (DataConnectionException e)
                {
                    //Log this error and continue
                    //Dump this error information in the log file
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }
            return outputData;
        }

        /// <summary>
        /// Sends ListUsers once per connection with no region and no parameters rather than per
        /// region; users are stamped and added without tags.
        /// </summary>
        public IAMData GetIAMData()
        {
            IAMData outputData = new IAMData();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "IAM Users", dc.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                ProxyDetail proxy = GetProxyDetail(dc);
                try
                {
                    ListUsersData listUsersData = ExecuteServiceAction(Enumerations.AmazonServiceActions.ListUsers.ToString(), "IAM", null, dc, proxy) as ListUsersData;
                    if (listUsersData != null)
                    {
                        foreach (var user in listUsersData.Users)
                        {
                            user.DataConnectionName = dc.Name;
                            outputData.Users.Add(user);
                        }
                    }
                }
                catch (DataConnectionException e)
                {
                    //Log this error and continue
                    //Dump this error information in the log file
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }
            return outputData;
        }

        /// <summary>
        /// Hosted zones must be loaded before record sets, because AddResourceRecordSetsData
        /// iterates route53Data.HostedZones. Each helper catches its own DataConnectionException,
        /// so this loop has no try block of its own.
        /// </summary>
        public Route53Data GetRoute53Data()
        {
            Route53Data outputData = new Route53Data();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                AddHostedZonesData(outputData, dc);
                AddResourceRecordSetsData(outputData, dc);
            }

            return outputData;
        }

        /// <summary>
        /// Lists hosted zones with a single region-less call and stamps each zone with the
        /// connection name; a credential failure is logged and leaves HostedZones unchanged.
        /// </summary>
        private void AddHostedZonesData(Route53Data route53Data, DataConnection activeDataConnection)
        {
            FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "Route53 Hosted Zones", activeDataConnection.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
            ProxyDetail proxy = GetProxyDetail(activeDataConnection);
            try
            {
                ListHostedZonesData data = ExecuteServiceAction(Enumerations.AmazonServiceActions.ListHostedZones.ToString(), "Route53", null, activeDataConnection, proxy) as ListHostedZonesData;
                if (data != null)
                {
                    foreach (var hostedZone in data.HostedZones)
                    {
                        hostedZone.DataConnectionName = activeDataConnection.Name;
                        route53Data.HostedZones.Add(hostedZone);
                    }
                }
            }
            catch (DataConnectionException dex)
            {
                FileHelper.WriteLogs(dex.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
            }
        }

        /// <summary>
        /// Requests record sets once per hosted zone in the shared result, in parallel with the
        /// default degree of parallelism, and appends them under lockobj.
        /// </summary>
        private void AddResourceRecordSetsData(Route53Data route53Data, DataConnection activeDataConnection)
        {
            FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "Route53 Resource Record Sets", activeDataConnection.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
            ProxyDetail proxy = GetProxyDetail(activeDataConnection);
            object lockobj = new object();
            try
            {
                Parallel.ForEach(route53Data.HostedZones, (hostedZone) =>
                {
                    try
                    {
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        // Any "/hostedzone/" text is removed from the Id before the call, so
                        // "/hostedzone/Z1" is sent as "Z1".
                        parameters.Add("HostedZoneId", hostedZone.Id.Replace("/hostedzone/", ""));

                        // No region is passed, so the call uses the overload's empty default
                        // region.
                        ListResourceRecordSetsData data = ExecuteServiceAction(Enumerations.AmazonServiceActions.ListResourceRecordSets.ToString(), "Route53", parameters, activeDataConnection, proxy) as ListResourceRecordSetsData;
                        if (data != null)
                        {
                            // The lock covers stamping and adding the whole batch from one zone,
                            // so batches from different zones never interleave.
                            lock (lockobj)
                            {
                                foreach (var resourceRecordSet in data.ResourceRecordSets)
                                {
                                    resourceRecordSet.DataConnectionName = activeDataConnection.Name;
                                    route53Data.ResourceRecordSets.Add(resourceRecordSet);
                                }
                            }
                        }
                    }
                    catch (AggregateException ex)
                    {
                        throw ex.InnerException;
                    }
                });
            }
            catch (DataConnectionException dex)
            {
                FileHelper.WriteLogs(dex.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
            }
        }

        /// <summary>
        /// Describes stacks across the connection's regions, then for each stack makes a sequential
        /// ListStackResources call in that stack's Region and appends the resource summaries.
        /// Stacks and their tags are added even when the resource lookup returns null.
        /// </summary>
        public CloudFormationData GetCloudFormationData()
        {
            CloudFormationData outputData = new CloudFormationData();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "Cloud Formation Stacks", dc.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                try
                {
                    var stackResponses = GetStacksData(dc);
                    foreach (var serviceResponse in stackResponses)
                    {
                        var stackData = serviceResponse as DescribeStacksData;
                        if (stackData != null)
                            foreach (var stack in stackData.Stacks)
                            {
                                stack.DataConnectionName = dc.Name;
                                outputData.Stacks.Add(stack);
                                ListStackResourcesData stackResourcesData = GetStackResourcesData(dc, stack);
                                if (stackResourcesData != null)
                                {
                                    outputData.StackResourceSummaries.AddRange(stackResourcesData.StackResourceSummaries);
                                }
                                outputData.Tags.AddRange(stack.Tags);
                            }
                    }
                }
                catch (DataConnectionException e)
                {
                    //Log this error and continue
                    //Dump this error information in the log file
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }
            return outputData;
        }

        /// <summary>
        /// Regional fan-out of DescribeStacks under the "CloudFormation" service name.
        /// </summary>
        private List<DataGetterResponse> GetStacksData(DataConnection activeDataConnection)
        {
            return ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeStacks.ToString(), "CloudFormation", activeDataConnection);
        }

        /// <summary>
        /// Passes the StackId under the "StackName" parameter and targets stack.Region, one call
        /// per stack.
        /// </summary>
        private ListStackResourcesData GetStackResourcesData(DataConnection activeDataConnection, Stack stack)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("StackName", stack.StackId);

            ProxyDetail proxy = GetProxyDetail(activeDataConnection);

            return ExecuteServiceAction(Enumerations.AmazonServiceActions.ListStackResources.ToString(), "CloudFormation", parameters, activeDataConnection, proxy, stack.Region) as ListStackResourcesData;
        }

        /// <summary>
        /// Fans DescribeClusters out over each connection's regions and collects the clusters with
        /// their tags.
        /// </summary>
        public RedshiftData GetRedshiftData()
        {
            RedshiftData outputData = new RedshiftData();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "Redshift Clusters", dc.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                try
                {
                    var clusterResponses = GetClustersData(dc);
                    foreach (var serviceResponse in clusterResponses)
                    {
                        var describeData = serviceResponse as DescribeClustersData;
                        if (describeData != null)
                            foreach (var instance in describeData.Clusters)
                            {
                                instance.DataConnectionName = dc.Name;
                                outputData.Clusters.Add(instance);
                                outputData.Tags.AddRange(instance.Tags);
                            }
                    }
                }
                catch (DataConnectionException e)
                {
                    //Log this error and continue
                    //Dump this error information in the log file
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }
            return outputData;
        }

        /// <summary>
        /// Regional fan-out of DescribeClusters under the "Redshift" service name.
        /// </summary>
        private List<DataGetterResponse> GetClustersData(DataConnection activeDataConnection)
        {
            return ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeClusters.ToString(), "Redshift", activeDataConnection);
        }

        /// <summary>
        /// Fans DescribeCacheClusters out over each connection's regions and collects cache
        /// clusters with their tags.
        /// </summary>
        public ElastiCacheData GetElastiCacheData()
        {
            ElastiCacheData outputData = new ElastiCacheData();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "ElastiCache Cache Clusters", dc.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                try
                {
                    var cacheClusterResponses = GetCacheClustersData(dc);
                    foreach (var serviceResponse in cacheClusterResponses)
                    {
                        var describeData = serviceResponse as DescribeCacheClustersData;
                        if (describeData != null)
                            foreach (var instance in describeData.Clusters)
                            {
                                instance.DataConnectionName = dc.Name;
                                outputData.CacheClusters.Add(instance);
                                outputData.Tags.AddRange(instance.Tags);
                            }
                    }
                }
                catch (DataConnectionException e)
                {
                    //Log this error and continue
                    //Dump this error information in the log file
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }
            return outputData;
        }

        /// <summary>
        /// Regional fan-out of DescribeCacheClusters under the "ElastiCache" service name.
        /// </summary>
        private List<DataGetterResponse> GetCacheClustersData(DataConnection activeDataConnection)
        {
            return ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeCacheClusters.ToString(), "ElastiCache", activeDataConnection);
        }

        /// <summary>
        /// Loads connections, virtual gateways and virtual interfaces in that order inside one try,
        /// so a DataConnectionException in one step skips the later steps for that connection only.
        /// </summary>
        public DirectConnectData GetDirectConnectData()
        {
            DirectConnectData directConnectData = new DirectConnectData();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                try
                {
                    AddDirectConnectConnectionsData(directConnectData, dc);
                    AddDirectConnectVirtualGatewaysData(directConnectData, dc);
                    AddDirectConnectVirtualInterfacesData(directConnectData, dc);
                }
                catch (DataConnectionException e)
                {
                    //Log this error and continue
                    //Dump this error information in the log file
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }

            return directConnectData;
        }

        /// <summary>
        /// Each connection object gets the connection name before being added.
        /// </summary>
        private void AddDirectConnectConnectionsData(DirectConnectData directConnectData, DataConnection activeDataConnection)
        {
            FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "Direct Connect Connections", activeDataConnection.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);

            foreach (var serviceResponse in GetConnectionsData(activeDataConnection))
            {
                var connectionData = serviceResponse as DescribeConnectionsData;
                if (connectionData != null)
                    foreach (var connection in connectionData.Connections)
                    {
                        connection.DataConnectionName = activeDataConnection.Name;
                        directConnectData.Connections.Add(connection);
                    }
            }
        }

        /// <summary>
        /// Gateways from every region are appended as returned.
        /// </summary>
        private void AddDirectConnectVirtualGatewaysData(DirectConnectData directConnectData, DataConnection activeDataConnection)
        {
            FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "Direct Connect Virtual Gateways", activeDataConnection.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);

            var serviceResponses = GetVirtualGatewaysData(activeDataConnection);
            foreach (var serviceResponse in serviceResponses)
            {
                var gatewayData = serviceResponse as DescribeVirtualGatewaysData;
                if (gatewayData != null)
                    directConnectData.VirtualGateways.AddRange(gatewayData.VirtualGateways);
            }
        }

        /// <summary>
        /// Interfaces from every region are appended as returned.
        /// </summary>
        private void AddDirectConnectVirtualInterfacesData(DirectConnectData directConnectData, DataConnection activeDataConnection)
        {
            FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "Direct Connect Virtual Interfaces", activeDataConnection.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);

            var serviceResponses = GetVirtualInterfacesData(activeDataConnection);
            foreach (var serviceResponse in serviceResponses)
            {
                var interfaceData = serviceResponse as DescribeVirtualInterfacesData;
                if (interfaceData != null)
                    directConnectData.VirtualInterfaces.AddRange(interfaceData.VirtualInterfaces);
            }
        }

        /// <summary>
        /// All three Direct Connect helpers use the service name "Direct Connect" with the regional
        /// fan-out and no parameters.
        /// </summary>
        private List<DataGetterResponse> GetConnectionsData(DataConnection activeDataConnection)
        {
            return ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeConnections.ToString(), "Direct Connect", activeDataConnection);
        }

        private List<DataGetterResponse> GetVirtualGatewaysData(DataConnection activeDataConnection)
        {
            return ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeVirtualGateways.ToString(), "Direct Connect", activeDataConnection);
        }

        private List<DataGetterResponse> GetVirtualInterfacesData(DataConnection activeDataConnection)
        {
            return ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeVirtualInterfaces.ToString(), "Direct Connect", activeDataConnection);
        }

        /// <summary>
        /// Fans DescribeElasticsearchDomains out over each connection's regions and collects
        /// domains with their tags.
        /// </summary>
        public ElasticsearchData GetElasticsearchData()
        {
            ElasticsearchData outputData = new ElasticsearchData();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "Elasticsearch Domains", dc.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                try
                {
                    var domainResponses = GetElasticsearchDomainsData(dc);
                    foreach (var serviceResponse in domainResponses)
                    {
                        var domainData = serviceResponse as DescribeElasticsearchDomainsData;
                        if (domainData != null)
                            foreach (var domain in domainData.ElasticsearchDomains)
                            {
                                domain.DataConnectionName = dc.Name;
                                outputData.ElasticsearchDomains.Add(domain);
                                outputData.Tags.AddRange(domain.Tags);
                            }
                    }
                }
                catch (DataConnectionException e)
                {
                    //Log this error and continue
                    //Dump this error information in the log file
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }
            return outputData;
        }

        /// <summary>
        /// Regional fan-out of DescribeElasticsearchDomains under the "Elasticsearch" service name.
        /// </summary>
        private IEnumerable<DataGetterResponse> GetElasticsearchDomainsData(DataConnection activeDataConnection)
        {
            return ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeElasticsearchDomains.ToString(), "Elasticsearch", activeDataConnection);
        }

        /// <summary>
        /// Per connection, gathers Kinesis data streams and Firehose delivery streams; failures are
        /// logged per connection and the loop continues.
        /// </summary>
        public KinesisData GetKinesisData()
        {
            KinesisData data = new KinesisData();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                try
                {
                    AddKinesisDataForDataConnection(data, dc);
                }
                catch (DataConnectionException e)
                {
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }

            return data;
        }

        /// <summary>
        /// Both stream kinds are fetched before either is added, so a DataConnectionException
        /// during the delivery-stream fetch leaves this connection's data streams out as well. Only
        /// data streams contribute tags.
        /// </summary>
        private void AddKinesisDataForDataConnection(KinesisData data, DataConnection activeDataConnection)
        {
            try
            {
                IEnumerable<StreamDescription> streamsData = GetKinesisStreamsData(activeDataConnection);
                IEnumerable<DeliveryStreamDescription> deliveryStreamsData = GetKinesisDeliveryStreamsData(activeDataConnection);

                if (streamsData != null)
                {
                    foreach (StreamDescription stream in streamsData)
                    {
                        stream.DataConnectionName = activeDataConnection.Name;
                        data.Streams.Add(stream);
                        data.Tags.AddRange(stream.Tags);
                    }
                }

                if (deliveryStreamsData != null)
                {
                    foreach (DeliveryStreamDescription deliveryStream in deliveryStreamsData)
                    {
                        deliveryStream.DataConnectionName = activeDataConnection.Name;
                        data.DeliveryStreams.Add(deliveryStream);
                    }
                }
            }
            catch (DataConnectionException e)
            {
                FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
            }
        }

        #region Kinesis-Streams
        /// <summary>
        /// For each region in parallel, lists stream names and then describes each stream one at a
        /// time, logging a per-region count before merging under lockobj. Runs with the default
        /// degree of parallelism rather than MaxThreadCount, and after the loop rethrows only a
        /// DataConnectionException.
        /// </summary>
        private IEnumerable<StreamDescription> GetKinesisStreamsData(DataConnection activeDataConnection)
        {
            FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "Kinesis Streams", activeDataConnection.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);

            var exceptions = new ConcurrentQueue<Exception>();
            List<StreamDescription> streamsData = new List<StreamDescription>();

            object lockobj = new object();
            ProxyDetail proxy = GetProxyDetail(activeDataConnection);

            Parallel.ForEach(activeDataConnection.Regions, region =>
            {
                try
                {
                    IEnumerable<string> streamNames = GetKinesisStreamNames(activeDataConnection, proxy, region);
                    IEnumerable<StreamDescription> regionStreamsData = GetKinesisStreamsData(streamNames, activeDataConnection, proxy, region);
                    // The count covers described streams, so names whose describe call returned
                    // null are not counted.
                    FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), regionStreamsData.Count(), "Kinesis Streams", region), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                    lock (lockobj)
                    {
                        streamsData.AddRange(regionStreamsData);
                    }
                }
                catch (Exception ex)
                {
                    exceptions.Enqueue(ex);
                }
            });

            if (exceptions.Count > 0)
            {
                foreach (Exception ex in exceptions)
                {
                    if (ex is DataConnectionException)
                        throw ex;
                }
            }

            return streamsData;
        }

        /// <summary>
        /// Returns an empty list when ListStreams produced no data, so the caller can iterate
        /// without a null check.
        /// </summary>
        private IEnumerable<string> GetKinesisStreamNames(DataConnection dc, ProxyDetail proxy, string region)
        {
            ListStreamsData data = ExecuteServiceAction(Enumerations.AmazonServiceActions.ListStreams.ToString(), "Kinesis", null, dc, proxy, region) as ListStreamsData;

            if (data == null)
            {
                return new List<string>();
            }

            return data.StreamNames;
        }

        /// <summary>
        /// Describes each name in order and skips null results; an empty name list gives an empty
        /// result.
        /// </summary>
        private IEnumerable<StreamDescription> GetKinesisStreamsData(IEnumerable<string> streamNames, DataConnection dc, ProxyDetail proxy, string region)
        {
            List<StreamDescription> kinesisStreamDescriptionCollection = new List<StreamDescription>();

            foreach (string streamName in streamNames)
            {
                StreamDescription stream = GetKinesisStreamData(streamName, dc, proxy, region);
                if (stream != null)
                    kinesisStreamDescriptionCollection.Add(stream);
            }

            return kinesisStreamDescriptionCollection;
        }

        /// <summary>
        /// Sends DescribeStream for one name in the given region and unwraps StreamDescription,
        /// returning null when the call produced no data.
        /// </summary>
        private StreamDescription GetKinesisStreamData(string streamName, DataConnection dc, ProxyDetail proxy, string region)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("StreamName", streamName);

            DescribeStreamData data = ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeStream.ToString(), "Kinesis", parameters, dc, proxy, region) as DescribeStreamData;

            if (data == null)
            {
                return null;
            }
            else
            {
                return data.StreamDescription;
            }
        }
        #endregion

        #region Kinesis-DeliveryStreams
        /// <summary>
        /// Same shape as the data-stream version: per region in parallel, list delivery stream
        /// names, describe each, log the count, merge under lockobj, then rethrow only a
        /// DataConnectionException.
        /// </summary>
        private IEnumerable<DeliveryStreamDescription> GetKinesisDeliveryStreamsData(DataConnection activeDataConnection)
        {
            FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "Kinesis Firehose Delivery Streams", activeDataConnection.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);

            var exceptions = new ConcurrentQueue<Exception>();
            List<DeliveryStreamDescription> deliveryStreamsData = new List<DeliveryStreamDescription>();
            object lockobj = new object();
            ProxyDetail proxy = GetProxyDetail(activeDataConnection);
            Parallel.ForEach(activeDataConnection.Regions, region =>
            {
                try
                {
                    IEnumerable<string> deliveryStreamNames = GetKinesisDeliveryStreamNames(activeDataConnection, proxy, region);
                    IEnumerable<DeliveryStreamDescription> regionStreamsData = GetKinesisDeliveryStreamsData(deliveryStreamNames, activeDataConnection, proxy, region);
                    // The logged count is of described delivery streams, after null results are
                    // dropped.
                    FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), regionStreamsData.Count(), "Kinesis Firehose Delivery Streams", region), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                    lock (lockobj)
                    {
                        deliveryStreamsData.AddRange(regionStreamsData);
                    }
                }
                catch (Exception ex)
                {
                    exceptions.Enqueue(ex);
                }
            });

            if (exceptions.Count > 0)
            {
                foreach (Exception ex in exceptions)
                {
                    if (ex is DataConnectionException)
                        throw ex;
                }
            }

            return deliveryStreamsData;
        }

        /// <summary>
        /// Returns an empty list when ListDeliveryStreams produced no data.
        /// </summary>
        private IEnumerable<string> GetKinesisDeliveryStreamNames(DataConnection dc, ProxyDetail proxy, string region)
        {
            ListDeliveryStreamsData data = ExecuteServiceAction(Enumerations.AmazonServiceActions.ListDeliveryStreams.ToString(), "Kinesis", null, dc, proxy, region) as ListDeliveryStreamsData;

            if (data == null)
            {
                return new List<string>();
            }

            return data.DeliveryStreamNames;
        }

        /// <summary>
        /// Describes each delivery stream name in order, skipping null results.
        /// </summary>
        private IEnumerable<DeliveryStreamDescription> GetKinesisDeliveryStreamsData(IEnumerable<string> deliveryStreamNames, DataConnection dc, ProxyDetail proxy, string region)
        {
            List<DeliveryStreamDescription> kinesisStreamDescriptionCollection = new List<DeliveryStreamDescription>();

            foreach (string deliveryStreamName in deliveryStreamNames)
            {
                DeliveryStreamDescription deliveryStream = GetKinesisDeliveryStreamData(deliveryStreamName, dc, proxy, region);
                if (deliveryStream != null)
                    kinesisStreamDescriptionCollection.Add(deliveryStream);
            }

            return kinesisStreamDescriptionCollection;
        }

        /// <summary>
        /// Sends DescribeDeliveryStream for one name in the given region and unwraps
        /// DeliveryStreamDescription, or returns null.
        /// </summary>
        private DeliveryStreamDescription GetKinesisDeliveryStreamData(string deliveryStreamName, DataConnection dc, ProxyDetail proxy, string region)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("DeliveryStreamName", deliveryStreamName);

            DescribeDeliveryStreamData data = ExecuteServiceAction(Enumerations.AmazonServiceActions.DescribeDeliveryStream.ToString(), "Kinesis", parameters, dc, proxy, region) as DescribeDeliveryStreamData;

            if (data == null)
            {
                return null;
            }
            else
            {
                return data.DeliveryStreamDescription;
            }
        }

        #endregion

        /// <summary>
        /// Logs the start per connection, then collects ML models from every region with their
        /// tags; a DataConnectionException is logged and the next connection is tried.
        /// </summary>
        public MachineLearningData GetMachineLearningData()
        {
            MachineLearningData data = new MachineLearningData();
            foreach (DataConnection dc in Config.DataConnections.Where(dc => dc.IsActive && dc.IsValid))
            {
                FileHelper.WriteLogs(string.Format(Helpers.ExtensionsTr.Tr(Messages.Info.AWS_IMPORT_START), "Machine Learning Models", dc.Name), LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                try
                {
                    AddMachineLearningDataForDataConnection(data, dc);
                }
                catch (DataConnectionException e)
                {
                    FileHelper.WriteLogs(e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }

            return data;
        }

        private void AddMachineLearningDataForDataConnection(MachineLearningData machineLearningData, DataConnection activeDataConnection)
        {
            // The action is passed as a plain string rather than through AmazonServiceActions;
            // this string is what the client and command factories receive.
            string describeMLModelsServiceAction = "DescribeMLModels";
            var mlModelsResponses = ExecuteServiceAction(describeMLModelsServiceAction, "MachineLearning", activeDataConnection);
            foreach (var serviceResponse in mlModelsResponses)
            {
                var describeMLModelsData = serviceResponse as DescribeMLModelsData;
                if (describeMLModelsData != null)
                    foreach (var mlModel in describeMLModelsData.MLModels)
                    {
                        mlModel.DataConnectionName = activeDataConnection.Name;
                        machineLearningData.MLModels.Add(mlModel);
                        machineLearningData.Tags.AddRange(mlModel.Tags);
                    }
            }
        }

        /// <summary>
        /// Regional fan-out with no parameters.
        /// </summary>
        private List<DataGetterResponse> ExecuteServiceAction(string serviceAction, string serviceName, DataConnection dataConnection)
        {
            return ExecuteServiceAction(serviceAction, serviceName, null, dataConnection);
        }

        /// <summary>
        /// Fans one service action out over every region of the connection, at most MaxThreadCount
        /// at a time, resolving the proxy once and sharing it across regions. Non-null responses
        /// are appended under lockobj as regions finish, so response order does not follow the
        /// region list. After all regions finish, the first DataConnectionException in the queue is
        /// rethrown and other exceptions are discarded.
        /// </summary>
        private List<DataGetterResponse> ExecuteServiceAction(string serviceAction, string serviceName, IDictionary<string, object> parameters, DataConnection dataConnection)
        {
            var exceptions = new ConcurrentQueue<Exception>();
            List<DataGetterResponse> responses = new List<DataGetterResponse>();
            object lockobj = new object();
            ProxyDetail proxy = GetProxyDetail(dataConnection);

            // ParallelOptions accepts -1 for no limit and rejects 0, so MaxThreadCount must be
            // positive or -1.
            Parallel.ForEach(dataConnection.Regions, new ParallelOptions() { MaxDegreeOfParallelism = dataConnection.MaxThreadCount }, region =>
            {
                try
                {
                    DataGetterResponse response = ExecuteServiceAction(serviceAction, serviceName, parameters, dataConnection, proxy, region);
                    if (response != null)
                    {
                        lock (lockobj)
                        {
                            responses.Add(response);
                        }
                    }
                }
                catch (Exception e)
                {
                    exceptions.Enqueue(e);
                }
            });

            // With two regions where one fails on credentials, the other still runs to completion
            // before the exception is rethrown here.
            if (exceptions.Count > 0)
            {
                foreach (Exception ex in exceptions)
                {
                    if (ex is DataConnectionException)
                        throw ex;
                }
            }

            return responses;
        }

        /// <summary>
        /// Decides which proxy a connection uses. An empty Proxy value takes the global
        /// Config.Proxy settings, the value "none" in any letter case returns null for no proxy,
        /// and any other value is looked up by name through Config.Proxy.GetAdditionalProxy. A new
        /// ProxyDetail is built on each call.
        /// </summary>
        private ProxyDetail GetProxyDetail(DataConnection dataCon)
        {
            ProxyDetail proxy = new ProxyDetail();
            if (string.IsNullOrEmpty(dataCon.Proxy))
            {
                proxy.Url = Config.Proxy.Url;
                proxy.User = Config.Proxy.User;
                proxy.Password = Config.Proxy.Password;
                proxy.Domain = Config.Proxy.Domain;
            }
            else if (dataCon.Proxy.ToLower().Equals("none"))
            {
                return null;
            }
            else
            {
                AdditionalProxyInfo info = Config.Proxy.GetAdditionalProxy(dataCon.Proxy);
                proxy.Url = info.Url;
                proxy.User = info.User;
                proxy.Password = info.Password;
                proxy.Domain = info.Domain;
            }
            return proxy;
        }

        /// <summary>
        /// Packs the connection's credentials, account, certificate path, retry settings and the
        /// chosen proxy and region into one context. An omitted region defaults to the empty
        /// string, which the region-less callers use.
        /// </summary>
        private DataGetterResponse ExecuteServiceAction(string serviceAction, string serviceName, IDictionary<string, object> parameters, DataConnection dc, ProxyDetail proxy, string region = "")
        {
            ServiceActionExecutionContext saExecContext = new ServiceActionExecutionContext()
            {
                ServiceAction = serviceAction,
                ServiceName = serviceName,
                Parameters = parameters,
                AccessKey = dc.AWSAccessKey,
                SecretKey = dc.AWSSecretKey,
                AccountNo = dc.AWSAccount,
                ServerCertPath = dc.ServerCertificatePath,
                Proxy = proxy,
                Region = region,
                ShouldRetry = dc.ShouldRetry,
                MaxRetries = dc.MaxRetries,
                MaxWaitTime = dc.MaxWaitTime
            };
            return ExecuteServiceAction(saExecContext);
        }

        /// <summary>
        /// Builds the request and command, runs the command with retries and maps failures.
        /// Credential exceptions become DataConnectionException with a translated message, so
        /// callers abandon the whole connection; service errors, unsupported regions, certificate
        /// errors and any other exception are logged and return null, so only that region or item
        /// is skipped.
        /// </summary>
        private DataGetterResponse ExecuteServiceAction(ServiceActionExecutionContext saExecContext)
        {

            // Request creation and the factory calls sit outside the try, so exceptions they throw
            // are not mapped here and reach the caller unchanged.
            IDataGetterRequest request = GetDataGetterRequest(saExecContext.ServiceAction, saExecContext.Parameters, saExecContext.AccessKey, saExecContext.SecretKey, saExecContext.AccountNo, saExecContext.Region);

            //If there is any need to use a proxy set the proxy value in the request object to
            //the value read from the configuration file
            request.Proxy = saExecContext.Proxy;
            request.ServerCertificatePath = saExecContext.ServerCertPath;

            // The same action string goes to both factories: the client receives the request and
            // LogWriter, and the command wraps that client.
            IDataGetterClient serviceClient = DataGetterClientFactory.Create(saExecContext.ServiceAction, request, LogWriter);
            IServiceActionCommand command = DataGetterCommandFactory.Create(saExecContext.ServiceAction, serviceClient);

            if (command == null)
            {
                // A null command returns null before any service call is made.
                return null;
            }

            try
            {
                // ExecuteCommand handles throttling itself; only what it rethrows reaches the
                // handlers below.
                return ExecuteCommand(saExecContext, command);
            }
            catch (AWSInvalidAccessKeyException e)
            {
                // Each credential failure is rethrown as a DataConnectionException whose message
                // is the translated template filled with e.GetCombinedMessageFromExceptions().
                throw new DataConnectionException(string.Format(CultureInfo.InvariantCulture, Helpers.ExtensionsTr.Tr(Messages.Error.AWS_INVALID_ACCESS_KEY_ID), e.GetCombinedMessageFromExceptions()));
            }
            catch (AWSInvalidSecretKeyException e)
            {
                throw new DataConnectionException(string.Format(CultureInfo.InvariantCulture, Helpers.ExtensionsTr.Tr(Messages.Error.AWS_INVALID_SECRET_KEY), e.GetCombinedMessageFromExceptions()));
            }
            catch (AWSInvalidCredentialsException e)
            {
                throw new DataConnectionException(string.Format(CultureInfo.InvariantCulture, Helpers.ExtensionsTr.Tr(Messages.Error.AWS_INVALID_CREDENTIALS), e.GetCombinedMessageFromExceptions()));
            }
            catch (AWSServiceException e)
            {
                // Logged as a WARNING naming the service and region, then null is returned so the
                // fan-out simply has no response for that region.
                FileHelper.WriteLogs(string.Format(CultureInfo.InvariantCulture, Helpers.ExtensionsTr.Tr(Messages.Error.AWS_SERVICE_ERROR), saExecContext.ServiceName, saExecContext.Region, e.GetCombinedMessageFromExceptions()), LogWriter, QuanoLix.AlfaLogEntryType.WARNING, null);
                return null;
            }
            catch (AWSRegionNotSupportedException)
            {
                // An unreachable region is reported by region only, at WARNING level.
                FileHelper.WriteLogs(string.Format(CultureInfo.InvariantCulture, Helpers.ExtensionsTr.Tr(Messages.Error.AWS_UNREACHABLE_ENDPOINT), saExecContext.Region), LogWriter, QuanoLix.AlfaLogEntryType.WARNING, null);
                return null;
            }
            catch (CertificateException e)
            {
                // Certificate problems are logged at ERROR level with the translated prefix and
                // the exception message.
                FileHelper.WriteLogs(Helpers.ExtensionsTr.Tr(Messages.Error.CertificateError) + " " + e.Message, LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                return null;
            }
            catch (Exception e)
            {
                // Every other exception gets the same service-error warning as AWSServiceException
                // and also yields null.
                FileHelper.WriteLogs(string.Format(CultureInfo.InvariantCulture, Helpers.ExtensionsTr.Tr(Messages.Error.AWS_SERVICE_ERROR), saExecContext.ServiceName, saExecContext.Region, e.GetCombinedMessageFromExceptions()), LogWriter, QuanoLix.AlfaLogEntryType.WARNING, null);
                return null;
            }
        }

        /// <summary>
        /// Runs the command, retrying only on AWSThrottlingException while ShouldRetry is on and
        /// fewer than MaxRetries retries have happened; with MaxRetries 3 the command runs at most
        /// four times. Any other exception leaves the loop at once and goes to the caller's
        /// handlers.
        /// </summary>
        private DataGetterResponse ExecuteCommand(ServiceActionExecutionContext saExecContext, IServiceActionCommand command)
        {
            // Counts retries already made, not executions; it stays 0 for the first run.
            int attempt = 0;
            bool shouldRetry = false;
            DataGetterResponse response = null;

            do
            {
                try
                {
                    // The first run never waits. Before a retry the pause is min(MaxWaitTime *
                    // 1000, 2^attempt) * 100 milliseconds, so attempts 1, 2 and 3 wait 200, 400
                    // and 800 ms; the doubling stops once 2^attempt reaches MaxWaitTime * 1000,
                    // which is then multiplied by 100.
                    if (saExecContext.ShouldRetry && shouldRetry)
                    {
                        //Exponential backoff being used to retry
                        Thread.Sleep(Convert.ToInt32(Math.Min(saExecContext.MaxWaitTime * 1000, Math.Pow(2, attempt))) * 100);
                    }

                    response = command.Execute();
                    // Clearing the flag after a successful run ends the loop; only a throttling
                    // retry sets it again.
                    shouldRetry = false;
                }
                catch (AWSThrottlingException ae)
                {
                    // When retrying is off or the retries are used up, the throttling exception is
                    // rethrown to ExecuteServiceAction.
                    if (saExecContext.ShouldRetry && attempt < saExecContext.MaxRetries)
                    {
                        attempt++;
                        shouldRetry = true;
                        FileHelper.WriteLogs(Helpers.ExtensionsTr.Translate("Throttling exception received. Retry attempt ", true) + attempt, LogWriter, QuanoLix.AlfaLogEntryType.WARNING, null);
                    }
                    else
                    {
                        throw ae;
                    }
                }
            } while (shouldRetry);

            // The last successful result, which may itself be null if the command returned null.
            return response;
        }

        /// <summary>
        /// Creates a request carrying credentials, region, parameters and response file info
        /// derived from the action and region; proxy and certificate path are set afterwards by the
        /// caller.
        /// </summary>
        private IDataGetterRequest GetDataGetterRequest(string serviceAction, IDictionary<string, object> parameters,
        string accessKey, string secretKey, string accountNo, string region)
        {
            return new DataGetterRequest()
            {
                AccessKey = accessKey,
                SecretKey = secretKey,
                Region = region,
                AccountNo = accountNo,
                FileInfo = GetResponseXmlFileInfoObjectForServiceAction(serviceAction, region),
                Parameters = parameters
            };
        }

        /// <summary>
        /// Generates a normal and a temp timestamped path for the action and stores them in a new
        /// ResponseXmlFileInfo. Each name reads the clock separately, so the two timestamps can
        /// differ by a few milliseconds.
        /// </summary>
        private ResponseXmlFileInfo GetResponseXmlFileInfoObjectForServiceAction(string serviceAction, string region)
        {
            ResponseXmlFileInfo fileInfo = new ResponseXmlFileInfo();
            string serviceActionFileName = string.Empty;
            string serviceTempFileName = string.Empty;

            serviceActionFileName = GetServiceActionFileName(serviceAction, false, region);
            serviceTempFileName = GetServiceActionFileName(serviceAction, true, region);

            // Uses the two-argument overload, so the node-extraction settings stay at their
            // defaults.
            return InitializeResponseXmlFileInfo(serviceActionFileName, serviceTempFileName);
        }

        /// <summary>
        /// Fills every ResponseXmlFileInfo field, including the node-extraction settings and the
        /// per-node processing list.
        /// </summary>
        private ResponseXmlFileInfo InitializeResponseXmlFileInfo(string serviceActionFileName, string serviceTempFileName, string newRootNodeName, string nodePrefix, string responseNodeToExtract, int responseNodeDepth, List<NodeProcessingInfo> nodesProcessingInfo)
        {
            return new ResponseXmlFileInfo() {
                ServiceActionFileName = serviceActionFileName,
                ServiceTempFileName = serviceTempFileName,
                NewRootNodeName = newRootNodeName,
                NodePrefix = nodePrefix,
                ResponseNodeToExtract = responseNodeToExtract,
                ResponseNodeDepth = responseNodeDepth,
                NodesProcessingInfo = nodesProcessingInfo
            };
        }

        /// <summary>
        /// Sets the file names plus the node to extract and its depth, leaving the other settings
        /// at their defaults.
        /// </summary>
        private ResponseXmlFileInfo InitializeResponseXmlFileInfo(string serviceActionFileName, string serviceTempFileName, string responseNodeToExtract, int responseNodeDepth)
        {
            return new ResponseXmlFileInfo() { ServiceActionFileName = serviceActionFileName, ServiceTempFileName = serviceTempFileName, ResponseNodeToExtract = responseNodeToExtract, ResponseNodeDepth = responseNodeDepth };
        }

        /// <summary>
        /// Sets only the two file names; this is the overload
        /// GetResponseXmlFileInfoObjectForServiceAction calls.
        /// </summary>
        private ResponseXmlFileInfo InitializeResponseXmlFileInfo(string serviceActionFileName, string serviceTempFileName)
        {
            return new ResponseXmlFileInfo() { ServiceActionFileName = serviceActionFileName, ServiceTempFileName = serviceTempFileName };
        }

        /// <summary>
        /// Builds "&lt;action&gt;_[&lt;region&gt;_][temp_]&lt;timestamp&gt;.data" under
        /// AlfaADIFDebuggerTmpDirectoryPath, with a 17-digit yyyyMMddHHmmssfff local-time
        /// timestamp. For DescribeVpcs in us-east-1 the temp name is DescribeVpcs_us-east-1_temp_
        /// followed by the timestamp and .data; with an empty region the region part and its
        /// underscore are left out.
        /// </summary>
        private string GetServiceActionFileName(string serviceAction, bool tempFile, string region)
        {
            StringBuilder actionFileName = new StringBuilder();

            actionFileName.Append(serviceAction);
            actionFileName.Append("_");
            // Region-less calls such as ListBuckets or ListUsers reach this with an empty region.
            if (!string.IsNullOrEmpty(region))
            {
                actionFileName.Append(region);
                actionFileName.Append("_");
            }
            if (tempFile)
            {
                actionFileName.Append("temp_");
            }
            // Parallel calls for different regions get different names through the region part,
            // even within the same millisecond.
            actionFileName.Append(DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            actionFileName.Append(".data");

            // Path.Combine throws when AlfaADIFDebuggerTmpDirectoryPath is null, so the property
            // must be set before any request is built.
            return System.IO.Path.Combine(AlfaADIFDebuggerTmpDirectoryPath, actionFileName.ToString());
        }
    }
}
