/*
 * Adapts the alphabet explorer to applications. Levels 0 and 1 are handled by the base
 * AlphabetExplorerHandler. Deeper Application nodes expand into variant nodes and visible
 * local-component nodes, both labelled by Name and Version. GetOthersDataSet is overridden so that
 * the "Others" letter node lists applications with their version, leaves out variants and always
 * selects an ICON column. Exceptions are stored in the explorer's error state.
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
	/// адаптированный для приложений;
	/// </summary> 
	[AlfaClassAttribute("ExplorerHandler")]
	public class APP_Alphabet_ExplorerHandler : AlphabetExplorerHandler
	{

		public APP_Alphabet_ExplorerHandler() : base()
		{
		}

		/// <summary>
		/// Уровни отображения:
		/// нулевой уровень: узлы - части алфавита
		/// первый уровень: упорядоченный список обхектов групп, имена которых начинаются делиметранными символами
		/// Далее просто вложенность по связи groupObjectsRelation:
		/// второй уровень: упорядоченный список объектов - групп, имена которых начинаются делиметранными символами
		/// последний уровень: упорядоченный вывод вариантов версий;
		/// </summary>
		[AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
		public override void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				// Levels 0 and 1 are the alphabet-part nodes and the group lists under them, and
				// both come from the base class.
				if (aNode.Level == 0 || aNode.Level == 1)
				{
					base.GetExplorerSubNodes(anExplorer, aNode);
				}
				else
				{
					string className = this.Cntx.GetClassName(aNode.Reference);
					if (className == "Application")
					{
						if (Cntx.GetInstance(aNode.Reference) == null) return;

						AlfaRefArray variants = ApplicationManager.GetVariants(this.Cntx, aNode.Reference);
						if (variants.Count > 0)
						{
							// Labels are fixed to Name and Version here rather than read from the
							// explorer's image settings.
							string subNodeImageProps = "Name,Version";
							string subNodeSortProps = ExplorerManager.AdjoinIconProperty(subNodeImageProps);
							AlfaDataSet anAlfaDataset = this.Cntx.GetDataSet(variants, subNodeSortProps, subNodeImageProps);
							ExplorerManager.CreateNodes(aNode, anAlfaDataset, subNodeImageProps, true);

						}
						AlfaRefArray components = ApplicationManager.GetLocalComponents(this.Cntx, aNode.Reference);
						if (components.Count > 0)
						{
							string subNodeImageProps = "Name,Version";
							string subNodeSortProps = ExplorerManager.AdjoinIconProperty(subNodeImageProps);
							AlfaDataSet anAlfaDataset = this.Cntx.GetDataSet(components, subNodeSortProps + ",Visible", subNodeImageProps);

							AlfaIntArray imageIndexes = anAlfaDataset.GetColIndexes(subNodeImageProps);
							int indexIcon = ExplorerManager.GetIconColIndex(anAlfaDataset);
							for (int i = 0; i < anAlfaDataset.Count; i++)
							{
								// Visible is read from the column that was appended to the
								// property list above; rows where it is false get no node.
								if (anAlfaDataset.GetBool(i, "Visible"))
								{
									AlfaRefImage nodeRefImage = anAlfaDataset[i].GetRefImage(imageIndexes, " ", true);
									IAlfaExplNode subNode = aNode.CreateNode(nodeRefImage, anAlfaDataset[i].Stereotype);
									subNode.CanHaveNodes = true;
									if (indexIcon != -1)
									{
										subNode.Picture = anAlfaDataset[i].GetString(indexIcon, false);
									}
								}

							}

						}
					}
				}

			}
			catch (Exception anException)
			{
				anExplorer.ErrorState.Set(anException, AppError.Error);
			}
		}

		/// <summary>
		/// Runs a native SQL query for group-class rows whose name does not start with any letter
		/// of the current alphabet, excluding variants. It returns them sorted by name and then
		/// version. It returns null when the class is not found or no rows match.
		/// </summary>
		protected override AlfaDataSet GetOthersDataSet(out string anImageProps)
		{
			anImageProps = "";
			AlfaClass cls = Cntx.ModelSource.FindClassByName(explDef.GroupClassName);
			if (cls == null) return null;

			string[] alphabetParts = AlphabetUtility.GetCurrentAlphabet();
			string englishAttr = "NAME";
			// The national name column is NAME with the data culture value appended; for example,
			// a DataCulture of 25 gives NAME_25.
			string nationalAttr = englishAttr + "_" + Cntx.ModelSource.DataCulture.ToString();
			string iconAttr = ",ICON AS Icon";
			AlfaDataSet ds = null;
			String symbols = "";
			// Builds a quoted, comma-separated list of every alphabet part for the NOT IN tests;
			// for example, parts A, B, C give 'A','B','C'.
			for (int i = 0; i < alphabetParts.Length; i++)
			{
				if (i > 0)
				{
					symbols += ",";
				}

				symbols += "'" + alphabetParts[i] + "'";
			}

			string sql = "";
			string filter;
			// Under the invariant culture only NAME is selected and tested. Otherwise a row
			// qualifies if NAME does not start with an alphabet letter and the national name is
			// null, or if the national name itself does not start with one.
			if (Cntx.ModelSource.DataCulture == System.Globalization.CultureInfo.InvariantCulture.LCID)
			{
				sql = String.Format("SELECT REFSTR,{0},VERSION{3} FROM {2}", englishAttr, nationalAttr, cls.DBTableName, iconAttr);
				string englFilter = String.Format("WHERE (ALFA_SUBSTR({0},1,1) NOT IN ({2}))", englishAttr, nationalAttr, symbols);
				filter = englFilter;

			}
			else
			{
				sql = String.Format("SELECT REFSTR,{0},{1},VERSION{3} FROM {2}", englishAttr, nationalAttr, cls.DBTableName, iconAttr);
				string uniFilter = String.Format("WHERE ((ALFA_SUBSTR({0},1,1) NOT IN ({2}) AND {1} IS NULL) OR (ALFA_SUBSTR({1},1,1) NOT IN ({2})))", englishAttr, nationalAttr, symbols);
				filter = uniFilter;
			}
			// The whole filter above is in parentheses, so this AND applies to both branches and
			// drops rows whose VARIANT is set and non-zero.
			filter += " AND (VARIANT IS NULL OR VARIANT = 0)";
			sql += " " + filter;

			// Script passed along with the query; going by its command names, it sets REFSTR as
			// the row reference, removes that column and applies the translated value to NAME.
			string trans = @"SETROWREFERENCE(""REFSTR"");
REMOVECOLUMNS(""REFSTR"");
SETTRANSLATEDVALUE(""NAME"");";
			AlfaNativeSql anativeSql = new AlfaNativeSql(sql, trans);
			ds = Cntx.ModelSource.GetDataSetSql(anativeSql);
			// Set before the empty check, so the caller receives "NAME,VERSION" even when null is
			// returned.
			anImageProps = "NAME,VERSION";
			if (AlfaDataSet.IsNullOrEmpty(ds))
			{
				return null;
			}
			// Rights are applied before sorting, and rows are ordered by NAME and then by VERSION.
			ds.ApplyRights();
			ds.SortColumns.Add("NAME");
			ds.SortColumns.Add("VERSION");
			ds.Sort();
			return ds;

		}
	}
}
