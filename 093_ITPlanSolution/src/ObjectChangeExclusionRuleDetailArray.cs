/*
 * Typed list of exclusion rule details that can be found or removed by property name.
 */
using System.Collections;

namespace ITPlanSolution
{
	public class ObjectChangeExclusionRuleDetailArray: ArrayList
	{
		public ObjectChangeExclusionRuleDetailArray():base(2){}
		public ObjectChangeExclusionRuleDetailArray(int aSize) : base(aSize) {}

		public new ObjectChangeExclusionRuleDetail this[int index]
		{
			get {return (ObjectChangeExclusionRuleDetail)base[index]; }
			set { base[index] = value;}
		}
		
		/// <summary>
		/// Returns the first detail with the given property name, or null.
		/// </summary>
		public ObjectChangeExclusionRuleDetail FindByproperty(string aPropertyName)
		{
			for(int i=0;i<Count;i++)
			{	
				if(this[i].PropertyName == aPropertyName)
					return this[i];
			}
			return null;
		}
		/// <summary>
		/// Removes only the first match; nothing happens when none matches.
		/// </summary>
		public void RemoveDetailByProperty(string aPropertyName)
		{
			for(int i=0;i<Count;i++)
			{	
				if(this[i].PropertyName == aPropertyName)
				{	
					RemoveAt(i);
					return;
				}
			}
		}
	}
}
