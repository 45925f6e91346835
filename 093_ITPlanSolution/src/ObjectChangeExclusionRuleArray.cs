/*
 * Typed list of exclusion rules that can find the rules for a class and merge their details.
 */
using System;
using System.Collections;
using QuanoLix;

namespace ITPlanSolution
{
	public class ObjectChangeExclusionRuleArray : ArrayList
	{
		public ObjectChangeExclusionRuleArray(): base(2){}
		public ObjectChangeExclusionRuleArray(int aSize) : base(aSize){}
		public new ObjectChangeExclusionRule this[int index]
		{
			get {return (ObjectChangeExclusionRule)base[index]; }
			set { base[index] = value;}
		}
		/// <summary>
		/// A rule matches when its class list contains the class name or "*"; matching rules keep
		/// their list order.
		/// </summary>
		public ObjectChangeExclusionRuleArray FindByClass(string aClassName)
		{
			ObjectChangeExclusionRuleArray result = new ObjectChangeExclusionRuleArray();
			for(int i=0; i< Count; i++)
			{
				ObjectChangeExclusionRule value = this[i];
				if(value.ClassNames.IndexOf("*") != -1 || value.ClassNames.IndexOf(aClassName) != -1 )
				result.Add(value);
			}
			return result;
		}
		/// <summary>
		/// Combines the details of all matching rules so that each property appears once, with a
		/// later detail replacing an earlier one. E.g. rules with details [Name, Cost] and then
		/// [Name] give [Cost, Name], with Name from the second rule.
		/// </summary>
		public ObjectChangeExclusionRuleDetailArray GetAllClassRuleDetails(string aClassName)
		{
			ObjectChangeExclusionRuleArray refRules = FindByClass(aClassName);
			ObjectChangeExclusionRuleDetailArray details = new ObjectChangeExclusionRuleDetailArray();
			for(int i=0;i<refRules.Count;i++)
			{
				ObjectChangeExclusionRule rule = refRules[i];
				for(int j=0; j<rule.Details.Count;j++)
				{
					ObjectChangeExclusionRuleDetail detail = rule.Details[j];
					details.RemoveDetailByProperty(detail.PropertyName);
					details.Add(detail);
				}

			}
			return details;

		}
	}
}
