/*
 * Response type that gathers the stacks from every page of a describe-stacks call into one list
 * that starts empty.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;


namespace Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation
{
	public class DescribeStacksData : DataGetterResponse
	{
		public List<Stack> Stacks
		{
			get { return _stacks; }
		}

		private  List<Stack> _stacks = new List<Stack>();
	}
}
