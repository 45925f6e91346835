/*
 * Builds an in-memory tree of named business objects, each carrying an AlfaReference, and keeps
 * parent links in step through AddChild. GetAllChildren flattens the tree downward and
 * GetAllParents flattens it upward into a BusinessObjectArray, and each result starts with the
 * object itself.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class BusinessObject {

		private BusinessObject parent = null;
		private AlfaReference reference = AlfaReference.Empty;
		private string name = "";
		private BusinessObjectArray children = new BusinessObjectArray();

		public BusinessObject() {
		}

		public BusinessObject Parent {
			get { return parent;}
			set { parent = value;}
		}

		public BusinessObjectArray Children {
			get { return children;} 
		}

		public AlfaReference Reference {
			get { return reference;}
			set { reference = value; }
		}

		public string Name {
			get { return name;}
			set { name = value; }
		}

		public void AddChild(BusinessObject anObj) {
			children.Add(anObj);
			anObj.parent = this;
		}

		public BusinessObjectArray GetAllChildren() {
			BusinessObjectArray tmp = new BusinessObjectArray();
			GetAllChildren(tmp);
			return tmp;
		}

		/// <summary>
		/// Walks depth-first and adds each node before its subtree, so root R with children A
		/// (holding A1) and B yields R, A, A1, B.
		/// </summary>
		public void GetAllChildren(BusinessObjectArray tmp) {
			tmp.Add(this);
			for (int i = 0;  i < children.Count; i++) {
				children[i].GetAllChildren(tmp);
			}
		}

		public BusinessObjectArray GetAllParents() {
			BusinessObjectArray tmp = new BusinessObjectArray();
			GetAllParents(tmp);
			return tmp;
		}

		public void GetAllParents(BusinessObjectArray tmp) {
			tmp.Add(this);
			if (parent != null) {
				parent.GetAllParents(tmp);
			}
		}
    }

}
