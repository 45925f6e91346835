/*
 * Builds a tree of nodes, each holding a class name, property name, type text and warning text.
 * CreateChild links each new node to its parent and depth. GetAllEndChildren gathers the leaves,
 * and GetPath renders a leaf's chain up to the root.
 */
namespace AlfaCore
{
	/// <summary>
	/// Summary description for ClassIntegrityNode.
	/// </summary>
	public class ClassIntegrityNode
	{
		public int level;
		public ClassIntegrityNode parent;
		public string className = "";
		public string propName = "";
		public string typeinfo = "";
		public string warring = "";
		public System.Collections.ArrayList children = new System.Collections.ArrayList();
		
		public ClassIntegrityNode(string aClassName,string aPropName,string aTypeInfo)
		{
			className = aClassName;
			propName = aPropName;
			typeinfo = aTypeInfo;
		}
		public ClassIntegrityNode CreateChild(string aClassName,string aPropName,string aTypeName)
		{
			ClassIntegrityNode aNode = new ClassIntegrityNode(aClassName,aPropName,aTypeName);
			children.Add(aNode);
			aNode.parent = this;
			// A root from the constructor stays at level 0, and each child is one deeper.
			aNode.level = this.level + 1;
			return aNode;

		}
		public string ToString()
		{
			string rc =  className + "." + propName ;
			if (typeinfo != "")
			{
				rc += "(" + typeinfo + ")" ;
			}
			if (warring != "")
			{
				rc += "["+ warring+ "]";
			}
			// Only leaves show their level.
			if (children.Count == 0)
			{
				rc += " level = " + level.ToString();
			}
			return rc;
		}
		/// <summary>
		/// Prepends this node's text, then recurses upward, so a leaf B.p under root A.x yields
		/// "A.x--&gt;B.p level = 1"; start with an empty string.
		/// </summary>
		public void GetPath(ref string aStr)
		{
			if (aStr != "")
			{
				aStr = "-->" + aStr;
			}
			aStr = ToString() + aStr;
			if (parent != null)
			{
				parent.GetPath(ref aStr);
			}
		}
		/// <summary>
		/// Appends leaves depth first, in child order.
		/// </summary>
		public void GetAllEndChildren(System.Collections.ArrayList anArray)
		{
			if (children.Count == 0)
			{
				anArray.Add(this);
			}
			for (int i = 0 ; i < children.Count ; i ++)
			{
				((ClassIntegrityNode)children[i]).GetAllEndChildren(anArray);
			}
		}
	}
}
