/*
 * Shows objects of a configured group class under alphabet letter nodes. Settings are read from
 * the explorer's Parameters into explDef on the first expansion. Level 0 creates one node for each
 * pair of alphabet parts, plus an "Others" node. At level 1, a letter node lists groups whose
 * names start with either of its letters, while "Others" lists the rows returned by
 * GetOthersDataSet. Deeper group nodes expand through the configured group-to-group and
 * group-to-object relations. Subclasses can override GetExplorerSubNodes and GetOthersDataSet.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;

namespace ITPlanSolution
{
	/// <summary>
	/// Обработчик эксплорера отображения всплывающего алфавита
	/// </summary>
	[AlfaClassAttribute("ExplorerHandler")]
	public class AlphabetExplorerHandler : AlfaExecutable
	{
		/// <summary>
		/// Holds the explorer settings: group class, show and sort properties, relations and
		/// pictures. It is filled from the Parameters XML on the first expansion and reused
		/// afterwards.
		/// </summary>
		protected GroupExplorerDef explDef = new GroupExplorerDef();

		public AlphabetExplorerHandler() : base()
		{
		}

		/// <summary>
		/// Уровни отображения:
		/// нулевой уровень: узлы - части алфавита
		/// первый уровень: упорядоченный список обхектов групп, имена которых начинаются делиметранными символами
		/// Далее просто вложенность по связи groupObjectsRelation:
		/// второй уровень: упорядоченный список объектов - групп, имена которых начинаются делиметранными символами
		/// </summary>
		[AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
		public virtual void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			// Letter nodes have no stored object, so their references are built from this fixed
			// class id and a counter that starts at 1 on each call.
			int alphaClassId = 999;
			int alphaObjId = 1;
			try
			{
				if (!explDef.Initialized)
				{
					explDef.ReadXml(anExplorer.Parameters);
				}

				string[] alphabetParts = AlphabetUtility.GetCurrentAlphabet();
				if (aNode.Level == 0)
				{
					AlfaReference nodeRef = null;
					// Parts are taken two at a time. For example, parts A, B, C give the nodes
					// "A,B" and "C", and an "Others" node follows them.
					for (int i = 0; i < alphabetParts.Length; i += 2)
					{
						string textValue = alphabetParts[i];
						if (i < alphabetParts.Length - 1)
							textValue += "," + alphabetParts[i + 1];
						nodeRef = new AlfaReference(alphaClassId, alphaObjId++);
						IAlfaExplNode subNode = aNode.CreateNode(nodeRef);  
						subNode.Text = textValue;
						subNode.CanHaveNodes = true;
					}
					nodeRef = new AlfaReference(alphaClassId, alphaObjId++);
					IAlfaExplNode otherNode = aNode.CreateNode(nodeRef);
					otherNode.Text = "Others";
					otherNode.CanHaveNodes = true;
				}
				else if (aNode.Level == 1)
				{
					// A level-1 node is told apart from the "Others" node only by its text.
					if (aNode.Text == "Others")
					{
						string anImageProps;
						AlfaDataSet ds =  GetOthersDataSet(out anImageProps);
						if (!AlfaDataSet.IsNullOrEmpty(ds))
						{
							AlfaIntArray props = ds.GetColIndexes(anImageProps);
							int indexIcon = ExplorerManager.GetIconColIndex(ds);
							for (int i = 0; i < ds.Count; i++)
							{
								AlfaRefImage nodeRefImage = ds[i].GetRefImage(props, " ", true);
								IAlfaExplNode subNode = aNode.CreateNode(nodeRefImage, ds[i].Stereotype);
								subNode.CanHaveNodes = true;
								if (indexIcon != -1)
								{
									subNode.Picture = ds[i].GetString(indexIcon, false);
								}
								// Rows without an icon fall back to the configured group picture.
								if (subNode.Picture == "")
								{
									subNode.Picture = explDef.GroupPicture;
								}
							}
						}
					}
					else
					{
						// The node text "A,B" is split at the comma. A single-letter node yields
						// only one element, so its letter is used for both parts.
						AlfaStrArray alfaStrArray = new AlfaStrArray(aNode.Text, ',');
						string secondPart = aNode.Text.IndexOf(',') >= 0 ? alfaStrArray[1] : alfaStrArray[0];
						string imageProps = explDef.GroupShowProps;
						string sortProps = ExplorerManager.AdjoinIconProperty(this.Cntx, explDef.GroupClassName, imageProps);
						AlfaSql sql = new AlfaSql(explDef.GroupClassName, sortProps, explDef.GroupSortProps);

						// Matches names that begin with either letter; for example, node "A,B"
						// gives (OR Name like 'A%' Name like 'B%'). A configured GroupDataSetSql
						// is ANDed in front of this filter.
						string where = "(OR Name like '" + alfaStrArray[0] + "%' Name like '" + secondPart + "%')";
						if (explDef.GroupDataSetSql != "")
						{
							where = "(AND " + explDef.GroupDataSetSql + where + ")";
						}
						sql.Where = where;
						sql.Mandates = this.Cntx.UserMandateMask;

						AlfaDataSet anAlfaDataset = Cntx.ExecuteQuery(sql);
						AlfaIntArray imageIndexes = anAlfaDataset.GetColIndexes(imageProps);
						int indexIcon = ExplorerManager.GetIconColIndex(anAlfaDataset);
						for (int i = 0; i < anAlfaDataset.Count; i++)
						{
							AlfaRefImage nodeRefImage = anAlfaDataset[i].GetRefImage(imageIndexes, " ", true);
							IAlfaExplNode subNode = aNode.CreateNode(nodeRefImage, anAlfaDataset[i].Stereotype);
							subNode.CanHaveNodes = true;
							if (indexIcon != -1)
							{
								subNode.Picture = anAlfaDataset[i].GetString(indexIcon, false);
							}
							if (subNode.Picture == "")
							{
								subNode.Picture = explDef.GroupPicture;
							}
						}
					}
					// Returning here keeps the group-class branch below from running for letter
					// nodes.
					return;
				}
				else if (this.Cntx.GetClassName(aNode.Reference.ClassId) == explDef.GroupClassName)
				{
					if (explDef.GroupGroupRelation != "")
					{
						AlfaRefArray subGroupsRefs = this.Cntx.GetRefArrayValue(aNode.Reference, explDef.GroupGroupRelation);
						if (subGroupsRefs.Count > 0)
						{
							// Subgroups become expandable nodes with the group picture, and rights
							// are applied to the dataset before the nodes are created.
							AlfaDataSet anAlfaDataset = ExplorerManager.GetDataSetWithIcon(Cntx, subGroupsRefs, explDef.GroupShowProps, explDef.GroupSortProps);
							anAlfaDataset.ApplyRights();
							for (int i = 0; i < anAlfaDataset.Count; i++)
							{
								AlfaRefImage nodeRefImage = anAlfaDataset.GetRefImage(i, " ");
								IAlfaExplNode subNode = aNode.CreateNode(nodeRefImage, anAlfaDataset[i].Stereotype);
								subNode.CanHaveNodes = true;
								subNode.Picture = explDef.GroupPicture;
							}
						}
					}

					if (explDef.GroupObjectRelation != "")
					{
						AlfaRefArray objectRefs = this.Cntx.GetRefArrayValue(aNode.Reference, explDef.GroupObjectRelation);
						if (objectRefs.Count > 0)
						{
							AlfaDataSet anAlfaDataset = ExplorerManager.GetDataSetWithIcon(Cntx, objectRefs, explDef.ObjectShowProps, explDef.ObjectSortProps);
							anAlfaDataset.ApplyRights();
							for (int i = 0; i < anAlfaDataset.Count; i++)
							{
								AlfaRefImage nodeRefImage = anAlfaDataset.GetRefImage(i, " ");
								IAlfaExplNode subNode = aNode.CreateNode(nodeRefImage, anAlfaDataset[i].Stereotype);
								// Objects reached through GroupObjectRelation are created as
								// leaves with the object picture.
								subNode.CanHaveNodes = false;
								subNode.Picture = explDef.ObjectPicture;
							}
						}
					}
				}

			}
			catch (Exception anException)
			{
				// Only the exception message is stored here, whereas the subclasses pass the whole
				// exception.
				anExplorer.ErrorState.SetError(anException.Message);
			}
		}

		/// <summary>
		/// Returns group-class rows whose name does not start with any alphabet part, sorted by
		/// NAME. The icon column is selected only for classes derived from Artifact that have an
		/// Icon property. Returns null if the class is missing or no rows match.
		/// </summary>
		protected virtual AlfaDataSet GetOthersDataSet(out string anImageProps)
		{
			anImageProps = "";
			AlfaClass cls = Cntx.ModelSource.FindClassByName(explDef.GroupClassName);
			if (cls == null) return null;

			string[] alphabetParts = AlphabetUtility.GetCurrentAlphabet();
			string englishAttr = "NAME";
			string nationalAttr = englishAttr + "_" + Cntx.ModelSource.DataCulture.ToString();
			string iconAttr = "";
			if (cls.HasParent("Artifact") && cls.HasProperty("Icon")) iconAttr = ",ICON AS Icon";
			AlfaDataSet ds = null;
			String symbols = "";
			// Builds the quoted NOT IN list; for example, parts A, B give 'A','B'.
			for (int i = 0; i < alphabetParts.Length; i++)
			{
				if (i > 0)
				{
					symbols += ",";
				}

				symbols += "'" + alphabetParts[i] + "'";
			}

			string sql = "";
			string filter = "";
			// Under the invariant culture only NAME is tested. Otherwise NAME is tested when the
			// national name is null, and the national name is tested in all other cases.
			if (Cntx.ModelSource.DataCulture == System.Globalization.CultureInfo.InvariantCulture.LCID)
			{
				sql = String.Format("SELECT REFSTR,{0}{3} FROM {2}", englishAttr, nationalAttr, cls.DBTableName, iconAttr);
				string englFilter = String.Format("WHERE (ALFA_SUBSTR({0},1,1) NOT IN ({2}))", englishAttr, nationalAttr, symbols);
				filter = englFilter;
			}
			else
			{
				sql = String.Format("SELECT REFSTR,{0},{1}{3} FROM {2}", englishAttr, nationalAttr, cls.DBTableName, iconAttr);
				string uniFilter = String.Format("WHERE (ALFA_SUBSTR({0},1,1) NOT IN ({2}) AND {1} IS NULL) OR (ALFA_SUBSTR({1},1,1) NOT IN ({2}))", englishAttr, nationalAttr, symbols);
				filter = uniFilter;
			}
			sql += " " + filter;
			string trans = @"SETROWREFERENCE(""REFSTR"");
REMOVECOLUMNS(""REFSTR"");
SETTRANSLATEDVALUE(""NAME"");";
			AlfaNativeSql anativeSql = new AlfaNativeSql(sql, trans);
			ds = Cntx.ModelSource.GetDataSetSql(anativeSql);
			// Set before the empty check, so the caller receives "NAME" even when null is
			// returned.
			anImageProps = "NAME";
			if (AlfaDataSet.IsNullOrEmpty(ds))
			{
				return null;
			}
			ds.ApplyRights();
			ds.SortByColumn("NAME");
			return ds;

		}
	}
}
