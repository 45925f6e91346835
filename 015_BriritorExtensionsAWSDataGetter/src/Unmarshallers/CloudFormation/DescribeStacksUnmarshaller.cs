/*
 * Converts a parsed DescribeStacks response, a tree of string-keyed dictionaries, into a
 * DescribeStacksResponse. DescribeStacksUnmarshaller walks DescribeStacksResponse, then
 * DescribeStacksResult, then Stacks, then member, and hands each stack dictionary to a
 * StackUnmarshaller built with the same region. StackUnmarshaller fills scalar fields from strings
 * and passes nested capabilities, notification ARNs, outputs, parameters and tags to helpers,
 * OutputUnmarshaller and ParameterUnmarshaller. Throughout, a list whose "member" holds one
 * element carries that element itself rather than a one-item array, so each collection reader here
 * checks both shapes.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models;
using Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation;
using Briritor.Extensions.AWSDataGetter.Data.Response.CloudFormation;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.CloudFormation
{
    public class DescribeStacksUnmarshaller : CloudFormationUnmarshaller, IUnmarshaller<DescribeStacksResponse, IDictionary<string, object>>
    {
        public DescribeStacksUnmarshaller(string region) : base(region)
        {
        }

        /// <summary>
        /// A missing outer response or result key, or a result that is not a dictionary, returns an
        /// empty response instead of throwing; stacks found are added before NextToken is read.
        /// </summary>
        public DescribeStacksResponse Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var stacks = new List<Stack>();
            var response = new DescribeStacksResponse();
            var stackUnmarshaller = new StackUnmarshaller(Region); ;

            if (!sourceDictionary.TryGetValue("DescribeStacksResponse", out object sourceDictionaryValue)) return response;
            if (!((sourceDictionaryValue as IDictionary<string, object>).TryGetValue("DescribeStacksResult",
                out sourceDictionaryValue))) return response;

            var result = sourceDictionaryValue as IDictionary<string, object>;

            if (result == null)
                return response;

            // A Stacks value that is not a dictionary ends parsing with an empty stack list and no
            // NextToken.
            var returnedStacks = result["Stacks"] as IDictionary<string, object>;

            if (returnedStacks == null) return response;

            // Several stacks parse to an object array under "member"; one stack parses to its own
            // dictionary, which the else branch handles.
            var stackItems = returnedStacks["member"] as object[];

            if (stackItems is not null)
            {
                foreach (var item in stackItems)
                {
                    stacks.Add(stackUnmarshaller.Unmarshall(item as IDictionary<string, object>));
                }
            }
            else
            {
                var stackItem = returnedStacks["member"] as IDictionary<string, object>;
                stacks.Add(stackUnmarshaller.Unmarshall(stackItem));
            }

            // All stacks are gathered first and then appended in source order with a single
            // AddRange.
            response.Stacks.AddRange(stacks);
            // sourceDictionaryValue still holds the DescribeStacksResult dictionary here, so
            // NextToken is looked up beside Stacks; when it is absent the token stays unset.
            if (!(sourceDictionaryValue as IDictionary<string, object>).TryGetValue("NextToken", out sourceDictionaryValue))
                return response;
            // A token value that is not a string becomes null through the as cast.
            response.NextToken = sourceDictionaryValue as string;
            return response;
        }
    }

    /// <summary>
    /// Maps one output entry's description, key and value; null input returns null rather than an
    /// empty Output.
    /// </summary>
    public class OutputUnmarshaller : IUnmarshaller<Output, IDictionary<string, object>>
    {
        public Output Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var stackOutput = new Output();
            var sourceSearchDictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            if (sourceDictionary == null) return null;

            stackOutput.Description = sourceSearchDictionary["Description"] as string;
            stackOutput.OutputKey = sourceSearchDictionary["OutputKey"] as string;
            stackOutput.OutputValue = sourceSearchDictionary["OutputValue"] as string;

            return stackOutput;
        }
    }

    /// <summary>
    /// Maps one parameter's key, value and UsePreviousValue flag; null input returns null.
    /// </summary>
    public class ParameterUnmarshaller : IUnmarshaller<Parameter, IDictionary<string, object>>
    {
        public Parameter Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var parameter = new Parameter();
            var sourceSearchDictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            if (sourceDictionary == null) return null;

            parameter.ParameterKey = sourceSearchDictionary["ParameterKey"] as string;
            parameter.ParameterValue = sourceSearchDictionary["ParameterValue"] as string;
            // Convert.ToBoolean on the string: "true" or "True" gives true, a null value (missing
            // or not a string) gives false, and other text such as "yes" throws FormatException.
            parameter.UsePreviousValue = Convert.ToBoolean(sourceSearchDictionary["UsePreviousValue"] as string, CultureInfo.InvariantCulture);

            return parameter;
        }
    }

    /// <summary>
    /// Builds one Stack from its dictionary and stamps it with the region passed at construction,
    /// the same region its DescribeStacksUnmarshaller holds.
    /// </summary>
    public class StackUnmarshaller : CloudFormationUnmarshaller, IUnmarshaller<Stack, IDictionary<string, object>>
    {
        public StackUnmarshaller(string region) : base(region)
        { }

        public Stack Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var stack = new Stack();
            var sourceSearchDictionary = new SafeSearchDictionary<string, object>(sourceDictionary);

            stack.Region = Region;

            // Each nested collection is converted only when present, so an absent Capabilities,
            // NotificationARNs, Outputs, Parameters or Tags leaves that Stack property as the
            // model initializes it.
            var capabilities = sourceSearchDictionary["Capabilities"];
            if (capabilities is not null)
            {
                stack.Capabilities = GetCapabilities(capabilities);
            }

            stack.CreationTime = sourceSearchDictionary["CreationTime"] as string;
            stack.Description = sourceSearchDictionary["Description"] as string;
            stack.DisableRollback = Convert.ToBoolean(sourceSearchDictionary["DisableRollback"] as string, CultureInfo.InvariantCulture);
            stack.LastUpdatedTime = sourceSearchDictionary["LastUpdatedTime"] as string;

            var notificationARNs = sourceSearchDictionary["NotificationARNs"];
            if (notificationARNs is not null)
            {
                stack.NotificationARNs = GetNotificationARNs(notificationARNs);
            }

            var outputs = sourceSearchDictionary["Outputs"];
            if (outputs is not null)
            {
                stack.Outputs = GetOutputs(outputs);
            }

            var parameters = sourceSearchDictionary["Parameters"];
            if (parameters is not null)
            {
                stack.Parameters = GetParameters(parameters);
            }

            stack.StackId = sourceSearchDictionary["StackId"] as string;
            stack.StackName = sourceSearchDictionary["StackName"] as string;
            stack.StackStatus = sourceSearchDictionary["StackStatus"] as string;
            stack.StackStatusReason = sourceSearchDictionary["StackStatusReason"] as string;

            // A TimeoutInMinutes of "30" gives 30; a missing value converts from null to 0, and
            // non-numeric text throws FormatException.
            stack.TimeoutInMinutes = Convert.ToInt32(sourceSearchDictionary["TimeoutInMinutes"] as string, CultureInfo.InvariantCulture);

            var tagSet = sourceSearchDictionary["Tags"];
            if (tagSet is not null)
            {
                // Tags are keyed by StackId, so the StackId assignment above must stay before this
                // call.
                stack.Tags = GetTags(tagSet, stack.StackId, "AWS_CLOUDFORMATION_STACK");
            }
            return stack;
        }

        /// <summary>
        /// Capabilities are plain strings, so one capability appears as a string under "member" and
        /// several as an object array, each wrapped in a Capability.
        /// </summary>
        private List<Capability> GetCapabilities(object sourceCapabilities)
        {
            var capabilities = new List<Capability>();
            var sourceCapabilitiesDictionary = sourceCapabilities as IDictionary<string, object>;
            var sourceCapabilitiesList = sourceCapabilitiesDictionary["member"] as string;
            if (sourceCapabilitiesList == null)
            {
                var sourceCapabilityItems = sourceCapabilitiesDictionary["member"] as object[];
                foreach (var resourceTagObject in sourceCapabilityItems)
                {
                    capabilities.Add(new Capability(resourceTagObject as string));
                }

                return capabilities;
            }

            capabilities.Add(new Capability(sourceCapabilitiesList));

            return capabilities;
        }

        /// <summary>
        /// Notification ARNs follow the same string-or-array handling as capabilities.
        /// </summary>
        private List<NotificationARN> GetNotificationARNs(object sourceNotificationARNs)
        {
            var notificationARNs = new List<NotificationARN>();
            var sourceNotificationARNsDictionary = sourceNotificationARNs as IDictionary<string, object>;
            var sourceNotificationARNsList = sourceNotificationARNsDictionary["member"] as string;
            if (sourceNotificationARNsList == null)
            {
                var sourceNotificationARNItems = sourceNotificationARNsDictionary["member"] as object[];
                foreach (var notificationARNItem in sourceNotificationARNItems)
                {
                    notificationARNs.Add(new NotificationARN(notificationARNItem as string));
                }

                return notificationARNs;
            }

            notificationARNs.Add(new NotificationARN(sourceNotificationARNsList));

            return notificationARNs;
        }

        private List<Output> GetOutputs(object sourceOutputs)
        {
            var outputs = new List<Output>();
            var sourceOutputsDictionary = sourceOutputs as IDictionary<string, object>;
            // Outputs are structured, so the single case is a dictionary rather than a string; two
            // outputs arrive as an array and become two Output objects, all mapped by this one
            // OutputUnmarshaller.
            var sourceOutputsList = sourceOutputsDictionary["member"] as IDictionary<string, object>;
            var outputUnmarshaller = new OutputUnmarshaller();
            if (sourceOutputsList == null)
            {
                var sourceOutputItems = sourceOutputsDictionary["member"] as object[];
                foreach (var resourceTagObject in sourceOutputItems)
                {
                    var outputItem = resourceTagObject as IDictionary<string, object>;
                    outputs.Add(outputUnmarshaller.Unmarshall(outputItem));
                }

                return outputs;
            }

            outputs.Add(outputUnmarshaller.Unmarshall(sourceOutputsList));

            return outputs;
        }

        /// <summary>
        /// Uses the same dictionary-or-array handling as GetOutputs, with each entry mapped by
        /// ParameterUnmarshaller.
        /// </summary>
        private List<Parameter> GetParameters(object sourceParameters)
        {
            var parameters = new List<Parameter>();
            var sourceParameterDictionary = sourceParameters as IDictionary<string, object>;
            var sourceParametersList = sourceParameterDictionary["member"] as IDictionary<string, object>;
            var parameterUnmarshaller = new ParameterUnmarshaller();
            if (sourceParametersList == null)
            {
                var sourceParameterItems = sourceParameterDictionary["member"] as object[];
                foreach (var resourceTagObject in sourceParameterItems)
                {
                    var parameterItem = resourceTagObject as IDictionary<string, object>;
                    parameters.Add(parameterUnmarshaller.Unmarshall(parameterItem));
                }

                return parameters;
            }

            parameters.Add(parameterUnmarshaller.Unmarshall(sourceParametersList));

            return parameters;
        }
    }
}
