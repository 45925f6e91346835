using System.Collections;
using QuanoLix;

namespace TordaFen
{
	/// <summary>
	/// List of relations with typed access. The default capacity is 4.
	/// </summary>
	public class TorlafenCustomRelationArray :  TorlafenObjectArray
	{
		public TorlafenCustomRelationArray() : base(4)
		{
		}
		public TorlafenCustomRelationArray(int aSize) : base(aSize)
		{
		}
		public TorlafenCustomRelation  this[int index]
		{
			get
			{
				return (TorlafenCustomRelation)((ArrayList)this)[index];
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
		public TorlafenCustomRelation FindByName(string aName)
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
