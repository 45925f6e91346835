using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaClass
	{
		/// <summary>Adds every descendant that has no children of its own (the leaves below the class), each once.</summary>
		public void GetAllEndChildren(AlfaClassArray anArray)
		{
			for (int i = 0; i < children.Count; i++)
			{
				if (children[i].children.Count == 0)
					anArray.Adjoin(children[i]);
				else
					children[i].GetAllEndChildren(anArray);
			}
		}
	}
}
