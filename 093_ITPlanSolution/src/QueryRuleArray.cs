using System;

using QuanoLix;

namespace ITPlanSolution
{
	/// <summary>
	/// The rules of a query group, in the order the group shows them.
	/// </summary>
	public class QueryRuleArray : NameableObjectGenericArray<QueryRule>
	{
		public QueryRuleArray()
		{
		}

		/// <summary>
		/// The rule of that name (case ignored), or null.
		/// </summary>
		public QueryRule Find(string aName)
		{
			return (QueryRule)FindByName(aName);
		}

		/// <summary>
		/// The rules of one type, in their order here.
		/// </summary>
		public QueryRuleArray GetTypeRules(QueryRuleType aType)
		{
			QueryRuleArray rules = new QueryRuleArray();
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Type == aType)
				{
					rules.Add(this[i]);
				}
			}
			return rules;
		}
	}
}
