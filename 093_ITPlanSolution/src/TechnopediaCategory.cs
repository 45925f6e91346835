/*
 * One node of a category tree, holding a name, an id, a parent id and a child list. AddIntoDataSet
 * and CreateInstance walk the tree depth-first, parents before children. The first writes indented
 * rows into a data set, and the second creates or updates model instances linked by BelongsTo.
 * Sort orders every level by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
	/// Summary description for TechnopediaCategory.
	/// </summary>
	public class TechnopediaCategory: IComparable
	{
		private string name = "";
		private string id = "";
		private string parentId = "";
		private List<TechnopediaCategory> children = new List<TechnopediaCategory>();

		public TechnopediaCategory(string aName, string anId, string aParentId)
		{
			name = aName;
			id = anId;
			parentId = aParentId;
		}

		public AlfaNameValueCollection Data { get; set; }

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		public string Id
		{
			get { return id; }
			set { id = value; }
		}
		public string ParentId
		{
			get { return parentId; }
			set { parentId = value; }
		}
		public List<TechnopediaCategory> Children
		{
			get { return children; }
		}
		/// <summary>
		/// Stores the plain name as the row value and an indented copy as its translated text, with
		/// one ". . " per level; level 2 gives ". . . . Name". Children follow their parent at
		/// level + 1.
		/// </summary>
		public void AddIntoDataSet(AlfaDataSet ds, int level)
		{
			int nameIndex = ds.GetColIndex("NAME");
			AlfaDataSetRow nextRow = ds.AddEmptyRow();
			string sName = name;
			for (int i=0;i<level; i++)
				sName = ". . " + sName;
			nextRow[nameIndex].Set(name);
			nextRow[nameIndex].TranslatedDatum = sName;
			for (int i = 0; i < children.Count; i++)
				children[i].AddIntoDataSet(ds, level + 1);
		}

		/// <summary>
		/// aCatHash maps a category id to a reference string: a hit reopens that instance for
		/// update, and a miss creates a new one. Any existing BelongsTo link is removed before the
		/// new parent is added, so the category ends under one parent. A null or empty parent
		/// leaves it at top level. The returned reference becomes each child's parent.
		/// </summary>
		public AlfaReference CreateInstance(IAlfaContext aCntx,AlfaClass aClass, AlfaReference aParent, Hashtable aCatHash)
		{
			string sRef = aCatHash[id] as string;
			AlfaInstance catInst = null;
			if (String.IsNullOrEmpty(sRef))
				catInst = aCntx.ModelSource.CreateInstance(aClass);
			else
				catInst = aCntx.GetInstanceForUpdate(new AlfaReference(sRef));
			if (catInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("An error has occurred creating a Technopedia category."));
			}
			catInst.PutValue("Name", name);
			catInst.PutValue("TP_ID", id);
			catInst.PutValue("TP_UPDATE", DateTime.Today);
			AlfaReference relRef = aCntx.GetRefValue(catInst, "BelongsTo");
			if (!relRef.IsEmpty)
				aCntx.RemoveRelation(catInst.Reference, "BelongsTo", relRef);
			if (!AlfaReference.IsNullOrEmpty(aParent))
				aCntx.AddRelation(catInst.Reference, "BelongsTo", aParent);

			for (int i = 0; i < children.Count; i++)
				children[i].CreateInstance(aCntx, aClass, catInst.Reference, aCatHash);
			return catInst.Reference;
		}

		/// <summary>
		/// A null argument sorts before this category, and a non-category compares as equal. Names
		/// are compared with string.CompareTo, which is culture-sensitive.
		/// </summary>
		public int CompareTo(object anObj)
		{
			if (anObj == null)
				return 1;
            if (!(anObj is TechnopediaCategory))
				return 0;
			TechnopediaCategory category = anObj as TechnopediaCategory;
			return name.CompareTo(category.name);
		}

		public static void Sort(List<TechnopediaCategory> categories)
		{
			categories.Sort();
			foreach (TechnopediaCategory ch in categories)
				Sort(ch.Children);
		}
	}
}
