using System.Collections;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// List of relations with typed access. The default capacity is 4.
	/// </summary>
	public class AlfaCustomRelationArray :  AlfaObjectArray
	{
		public AlfaCustomRelationArray() : base(4)
		{
		}
		public AlfaCustomRelationArray(int aSize) : base(aSize)
		{
		}
		public AlfaCustomRelation  this[int index]
		{
			get
			{
				return (AlfaCustomRelation)((ArrayList)this)[index];
			}	
			set 
			{
				 ((ArrayList)this)[index]=value;
			}
		}
		/// <summary>	
		/// get the TorlafenCustomRelation by its name.
		/// </summary>
		/// <param name="aName">name of the TorlafenCustomRelation</param>
		/// <returns>TorlafenCustomRelation identified by its name.</returns>
		public AlfaCustomRelation FindByName(string aName)
		{
			for(int i=0; i<this.Count; i++)
			{
				if(this[i].Name == aName)
					return this[i];
			}
			return null;
		}
	}
}
