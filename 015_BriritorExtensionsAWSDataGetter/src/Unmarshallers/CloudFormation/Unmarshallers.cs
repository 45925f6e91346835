/*
 * Turns a parsed CloudFormation ListStackResources reply, held as nested string-keyed
 * dictionaries, into a typed response with a list of resource summaries and a paging token. The
 * outer unmarshaller descends through the response, result and StackResourceSummaries levels. It
 * then hands each member entry to the summary unmarshaller. That inner unmarshaller is built from
 * the outer one's own region and stack name, so every summary carries the stack name given at
 * construction.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation;
using Briritor.Extensions.AWSDataGetter.Data.Response.CloudFormation;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.CloudFormation
{
    public class ListStackResourcesUnmarshaller: CloudFormationUnmarshaller, IUnmarshaller<ListStackResourcesResponse, IDictionary<string, object>>
    {
        public ListStackResourcesUnmarshaller(string region, string stackName) : base(region, stackName) { }

        public ListStackResourcesResponse Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            List<StackResourceSummary> stackResourceSummaries = new List<StackResourceSummary>();
            ListStackResourcesResponse response = new ListStackResourcesResponse();

            StackResourceSummaryUnmarshaller stackResourceSummaryUnmarshaller =
                new StackResourceSummaryUnmarshaller(Region, StackName);

            // Each missing or wrongly typed level ends the walk early and returns the response as
            // it was constructed, so a reply with an unexpected shape yields no summaries rather
            // than partial data.
            if (!sourceDictionary.TryGetValue("ListStackResourcesResponse", out object lsrRootObject))
                return response;

            Dictionary<string, object> lsrRoot = lsrRootObject as Dictionary<string, object>;
            if (!lsrRoot.TryGetValue("ListStackResourcesResult", out object lsrResultObject))
                return response;

            Dictionary<string, object> lsrResultMemberObject = lsrResultObject as Dictionary<string, object>;
            if (lsrResultMemberObject == null)
                return response;


            lsrResultMemberObject.TryGetValue("StackResourceSummaries", out object stackResourceSummariesValue);
            Dictionary<string, object> stackResourceSummariesObject =
                stackResourceSummariesValue as Dictionary<string, object>;
            if (stackResourceSummariesObject == null)
                return response;

            // The member value is handled either as an array of entries or as a single dictionary
            // entry; for example, an array of three entries adds three summaries, while a lone
            // dictionary adds one.
            object[] valuesList = stackResourceSummariesObject["member"] as object[];

            if (valuesList != null)
            {
                foreach (object value in valuesList)
                {
                    stackResourceSummaries.Add(stackResourceSummaryUnmarshaller.Unmarshall(value as Dictionary<string, object>));
                }
            }
            else
            {
                Dictionary<string, object> value =
                    stackResourceSummariesObject["member"] as Dictionary<string, object>;
                
                stackResourceSummaries.Add(stackResourceSummaryUnmarshaller.Unmarshall(value));
            }
            
            // The summaries are collected locally first and are appended to the response in one
            // step, after all entries have been unmarshalled.
            response.StackResourceSummaries.AddRange(stackResourceSummaries);

            // NextToken is read from inside the result, beside the summaries; a null
            // token means no further page is known.
            if (lsrResultMemberObject.TryGetValue("NextToken", out object tokenObject))
                response.NextToken = tokenObject as string;

            return response;
        }
    }

    public class StackResourceSummaryUnmarshaller : CloudFormationUnmarshaller, IUnmarshaller<StackResourceSummary, IDictionary<string, object>>
    {
        public StackResourceSummaryUnmarshaller(string region, string stackName) : base(region, stackName) {}

        public StackResourceSummary Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            StackResourceSummary summary = new StackResourceSummary();
            SafeSearchDictionary<string, object> serviceAssument = new SafeSearchDictionary<string, object>(sourceDictionary);
            
            // StackId is filled from the stack name given to the constructor, not read from the
            // entry itself.
            summary.StackId = StackName;
            // Each field is cast with as, so a value that is not a string becomes null instead of
            // raising an error.
            summary.LastUpdatedTimestamp = serviceAssument["LastUpdatedTimestamp"] as string;
            summary.LogicalResourceId = serviceAssument["LogicalResourceId"] as string;
            summary.PhysicalResourceId = serviceAssument["PhysicalResourceId"] as string;
            summary.ResourceStatus = serviceAssument["ResourceStatus"] as string;
            summary.ResourceStatusReason = serviceAssument["ResourceStatusReason"] as string;
            summary.ResourceType = serviceAssument["ResourceType"] as string;


            return summary;
        }
    }
}
