/*
 * Fills a square matrix of project dependencies for the release items of the base object. Row 0
 * and column 0 hold project headers, and dependency text goes into the cells at row and column
 * index plus one, using the order stored in projects. Projects whose release items miss the
 * configured ItemStatuses are shown in light grey, or skipped when HideMismatched is set.
 * GetProjectsDataSet narrows the input to projects that take part in some ProjectDependency and,
 * when bCheckStatuses is set, keeps only dependencies between projects in active release statuses.
 */
namespace ITPlanSolution
{
	using System;
	using System.Collections;
	using AlfaCore;
	using QuanoLix;
	using PrideRen;

	[AlfaClass("PresentationObjectHandler")]
	public class ENTRLS_ProjectDependencyMatrix : AlfaExecutable
	{
		/// <summary>
		/// Initialised to false; while false, GetProjectsDataSet skips status filtering.
		/// </summary>
		private bool bCheckStatuses = false;

		/// <summary>
		/// Row order of the matrix, set from the project data set in OnGetData and used to find the
		/// cell for each dependency.
		/// </summary>
		private AlfaRefArray projects = new AlfaRefArray();

		public ENTRLS_ProjectDependencyMatrix()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaMatrix anObject)
		{
			try
			{
				string cfgItemStatuses = Cntx.GetStrValue(anObject.ContextReference,
					"ItemStatuses", false);

				bool hideMismatchedItems = Cntx.GetBoolValue(anObject.ContextReference,
					"HideMismatched");

				// ItemStatuses is a comma-separated list. projectRefs holds all projects of the
				// release items and filteredRefs only those matching the statuses; the difference
				// becomes notInFilter.
				AlfaStrArray itemStatuses = new AlfaStrArray(cfgItemStatuses, ',');

				EnterpriseReleaseManager manager = new EnterpriseReleaseManager(Cntx);

				AlfaDataSet releaseItems = manager.GetReleaseItems(anObject.BaseReference);

				AlfaRefArray projectRefs = manager.GetProjectObjects(releaseItems, null);
				AlfaRefArray filteredRefs = manager.GetProjectObjects(releaseItems, itemStatuses);

				// When nothing matches the statuses and mismatches are hidden, the matrix stays
				// empty.
				if((filteredRefs.Count == 0 && hideMismatchedItems))
				{
					return;
				}

				AlfaDataSet ds = GetProjectsDataSet(projectRefs);

				if (ds == null)
				{
					return;
				}

				projects = ds.GetRowsReferences();

				if ((projects.Count == 0))
				{
					return;
				}

				RefHashArray notInFilter = new RefHashArray(projectRefs.Difference(filteredRefs));

				int count = projects.Count;

				// One extra row and column for headers; for example, 3 projects give a 4×4 matrix.
				anObject.MatrixSize = new System.Drawing.Size(count + 1, count + 1);

				AlfaMatrixItem item = null;

				for (int i = 0; i < count; i++)
				{
					AlfaRefImage nameImg = ds.GetRefImage(i, " #");
					System.Drawing.Color bgColorColor = System.Drawing.Color.Empty;

					// Hidden mismatched projects get no header item, but their row and column
					// still exist and still receive hints.
					if (notInFilter.Contains(nameImg.Reference))
					{
						if (hideMismatchedItems)
						{
							continue;
						}

						bgColorColor = System.Drawing.Color.LightGray;
					}

					item = anObject.CreateItem(i + 1, 0, nameImg);

					if (bgColorColor != System.Drawing.Color.Empty)
					{
						item.BColor = bgColorColor;
					}

					item = anObject.CreateItem(0, i + 1, nameImg);

					if (bgColorColor != System.Drawing.Color.Empty)
					{
						item.BColor = bgColorColor;
					}
				}

				for (int r = 0; r < count; r++)
				{
					for (int c = 0; c < count; c++)
					{
						// Every inner cell gets a hint naming its row and column projects, and
						// diagonal cells are shaded WhiteSmoke.
						AlfaMatrixCell cell = anObject.GetCell(r + 1, c + 1);

						cell.Hint = ds.GetCombinedString(r, "Name,Number", " #",
							true) + "\r\n" + ds.GetCombinedString(c, "Name,Number", " #",
							true);

						if (r == c)
						{
							cell.BColor = System.Drawing.Color.WhiteSmoke;
						}
					}
				}

				AlfaSql sql = new AlfaSql("ProjectDependency", "Type,From,To,Comments");

				sql.Where = "(OR From CONTAINSOR '" + projects.ToCommaString() + "' To CONTAINSOR '" +
					projects.ToCommaString() + "')";

				AlfaDataSet ds2 = Cntx.GetDataSet(sql);

				for (int i = 0; i < ds2.Count; i++)
				{
					AlfaRefImage dpNameImg = ds2.GetRefImage(i, "Type,Comments", "\r\n");

					AlfaReference fromRef = ds2.GetReference(i, "From");
					AlfaReference toRef = ds2.GetReference(i, "To");

					// Self-dependencies are skipped, so the shaded diagonal stays free of items.
					if ((!fromRef.Equals(toRef)))
					{
						System.Drawing.Color bgColorColor = System.Drawing.Color.Empty;

						if (notInFilter.Contains(fromRef) ||
							notInFilter.Contains(toRef))
						{
							if (hideMismatchedItems)
							{
								continue;
							}

							bgColorColor = System.Drawing.Color.LightGray;
						}

						// Each dependency is written twice, at (from, to) and (to, from), which
						// makes the matrix symmetric. A dependency from index 0 to index 2 fills
						// cells (1,3) and (3,1). IndexOf returns −1 for projects outside the list,
						// which suppresses that placement.
						int r = projects.IndexOf(fromRef);
						int c = projects.IndexOf(toRef);

						if (r != -1 && c != -1)
						{
							item = anObject.CreateItem(r + 1, c + 1, dpNameImg);

							if (bgColorColor != System.Drawing.Color.Empty)
							{
								item.BColor = bgColorColor;
							}
						}

						r = projects.IndexOf(toRef);
						c = projects.IndexOf(fromRef);

						if (r != -1 && c != -1)
						{
							item = anObject.CreateItem(r + 1, c + 1, dpNameImg);

							if (bgColorColor != System.Drawing.Color.Empty)
							{
								item.BColor = bgColorColor;
							}
						}
					}
				}
			}
			catch (Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		/// <summary>
		/// Empty input returns an empty Name,Number data set, so the caller stops once it finds no
		/// rows.
		/// </summary>
		protected AlfaDataSet GetProjectsDataSet(AlfaRefArray prjRefs)
		{
			if (prjRefs.Count == 0)
			{
				return Cntx.CreateDataSet("Name,Number", "Name,Number");
			}

			AlfaSql sql = null;

			string strWhere = "";

			// Without status checks, any dependency with either end in prjRefs is kept.
			if (!bCheckStatuses)
			{
				strWhere =
					"(OR ProjectDependency.From ContainsOR " + prjRefs.ToSqlString() +
					" ProjectDependency.To ContainsOR " + prjRefs.ToSqlString() +
					")";
			}
			else
			{
				// Projects are grouped by stereotype, and the release status definition is fetched
				// once per stereotype and cached.
				sql = new AlfaSelectSql("Project", prjRefs, "Stereotype", "");

				AlfaDataSet prjDs = Cntx.GetDataSet(sql);

				Hashtable stereotypeOccurrences = new Hashtable();
				Hashtable stereotyperReleaseStatusDefs = new Hashtable();

				for (int i = 0; i < prjDs.Count; i++)
				{
					AlfaReference prjRef = prjDs[i].Reference;
					string prjStereotype = prjDs.GetString(i, "Stereotype");

					if (stereotyperReleaseStatusDefs[prjStereotype] == null)
					{
						string prjClassName = "Project:" + prjStereotype;

						AlfaReleaseStatusDef relStatusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(
							prjClassName);

						if (relStatusDef != null)
						{
							stereotyperReleaseStatusDefs.Add(prjStereotype, relStatusDef);
						}
					}

					AlfaRefArray rows = (AlfaRefArray)stereotypeOccurrences[prjStereotype];

					if (rows == null)
					{
						rows = new AlfaRefArray();
						stereotypeOccurrences.Add(prjStereotype, rows);
					}

					rows.Add(prjRef);
				}


				IDictionaryEnumerator dicEnum = stereotypeOccurrences.GetEnumerator();
				while (dicEnum.MoveNext())
				{
					string prjStereotype = (string)dicEnum.Key;
					AlfaRefArray occRefs = (AlfaRefArray)dicEnum.Value;

					AlfaReleaseStatusDef relStatusDef = (AlfaReleaseStatusDef)stereotyperReleaseStatusDefs[prjStereotype];

					// Stereotypes without a release status definition are matched on references
					// alone. The others also require Project.Status to be non-retired and not the
					// closed status. All clauses are then wrapped in one OR.
					if (relStatusDef == null)
					{
						strWhere += " ProjectDependency.From ContainsOR " + occRefs.ToSqlString() +
						" ProjectDependency.To ContainsOR " + occRefs.ToSqlString();
					}
					else
					{
						AlfaStrArray activeStatuses = relStatusDef.GetNonRetiredStatuses();
						activeStatuses.Remove(relStatusDef.ClosedStatus);

						strWhere +=
						" (AND ProjectDependency.From ContainsOR " + occRefs.ToSqlString() +
							"Project.Status ContainsOR '" + activeStatuses.ToCommaString() + "' ) " +
							" (AND ProjectDependency.To ContainsOR " + occRefs.ToSqlString() +
							"Project.Status ContainsOR '" + activeStatuses.ToCommaString() + "' ) " +
							"";
					}
				}

				strWhere = " (OR " + strWhere + " )";
			}

			sql = new AlfaSql("ProjectDependency", "ProjectDependency.From,ProjectDependency.To", "");

			// The join matches Project rows on either dependency end, which lets the status
			// clauses test Project.Status.
			sql.Join = "INNERJOIN Project ON (OR ProjectDependency.From = Project.REFSTR ProjectDependency.To = Project.REFSTR)";

			sql.Where = strWhere;

			AlfaDataSet ds = Cntx.GetDataSet(sql);

			// Both ends of each dependency are collected without duplicates, so the result can
			// include projects at the far end that are not in prjRefs.
			RefHashArray arr = new RefHashArray(
				ds.GetColumnRefArray("ProjectDependency.From"));

			arr.Adjoin(ds.GetColumnRefArray("ProjectDependency.To"));

			AlfaDataSet res = null;

			if (arr.Count > 0)
			{
				// The final data set holds Name and Number for each collected project, sorted by
				// Name and Number.
				sql = new AlfaSelectSql("Project", arr.RefArray ,"Name,Number", "Name,Number");

				res = Cntx.GetDataSet(sql);
			}
			else
			{
				res = Cntx.CreateDataSet("Name,Number", "Name,Number");
			}

			return res;
		}
	}
}
