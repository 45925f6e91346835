using System;
using System.Text;
using Briritor.Extensions.AWS.Data.Requests;
using Briritor.Extensions.AWS.Data.Requests.CodeDeploy;
using Briritor.Extensions.AWS.Data.Requests.CodePipeline;
using Briritor.Extensions.AWS.Data.Requests.DeviceFarm;
using Briritor.Extensions.AWS.Data.Requests.ECS;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 014: a list call of a JSON-protocol service asks for the next page with the token of the
    /// page before; the service reads the token from the JSON body only, so the body carries it.
    /// </summary>
    public class AWSListPagingTests
    {
        [Theory]
        [InlineData(typeof(ListClustersActionRequest))]
        [InlineData(typeof(ListContainerInstancesActionRequest))]
        [InlineData(typeof(ListDevicesActionRequest))]
        [InlineData(typeof(ListPipelinesActionRequest))]
        [InlineData(typeof(ListApplicationsActionRequest))]
        public void NextPageRequestCarriesTheTokenInItsBody(Type aRequestType)
        {
            var request = (ServiceActionRequest)Activator.CreateInstance(aRequestType);
            aRequestType.GetProperty("NextToken").SetValue(request, "page-2");

            request.SetupRequest("eu-west-1");

            Assert.Equal("{\"nextToken\":\"page-2\"}", Encoding.UTF8.GetString(request.Content));
        }
    }
}
