/*
 * Holds the resource summaries from every page of a stack-resource listing. The client appends
 * each page to this list, which starts empty and has no setter.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation
{
	public class ListStackResourcesData : DataGetterResponse
	{
		public List<StackResourceSummary> StackResourceSummaries
		{
			get { return _stackResourceSummaries; }
		}

		private List<StackResourceSummary> _stackResourceSummaries = new List<StackResourceSummary>();
	}
}
