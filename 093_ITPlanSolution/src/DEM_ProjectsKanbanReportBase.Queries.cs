/*
 * Reads the demands and projects related to the view's base reference and groups them for the
 * kanban board. GetDemands and GetProjects pick their query by the base object's class, and
 * GetAssignedProjects maps demands to the projects they point to. GetStatusDataSet builds the
 * column-header rows for one class, each with a pseudo reference and a "Class.Status" qualified
 * name. matrixView matches these names against hidden entries, and PrepareCombinedStatusSet merges
 * both classes' rows for the hidden-elements dialog. All of this reads demandStereotype and
 * projectStereotype, so ReadBasicInforamtion must run first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	public partial class DEM_ProjectsKanbanReportBase
	{
		/// <summary>
		/// Returns a map from demand reference to its project's image and stereotype name; demands
		/// with an empty or unresolved AssignedToProject are left out, and an empty map comes back
		/// when the query yields no rows.
		/// </summary>
		protected Dictionary<AlfaReference, AlfaRefImageEx> GetAssignedProjects(AlfaRefArray demRefs)
		{
			string colName = "AssignedToProject";
			Dictionary<AlfaReference, AlfaRefImageEx> dict = new Dictionary<AlfaReference, AlfaRefImageEx>();

			AlfaSql sql = new AlfaSelectSql("Demand", demRefs, colName);
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			if (AlfaDataSet.IsNullOrEmpty(ds))
			{
				return dict;
			}

			// The Project class is only needed to turn each image row's stereotype id into a
			// stereotype name.
			AlfaClass cls = Cntx.ModelSource.FindClassByName("Project");
			AlfaRefArray projRefs = ds.GetColumnRefArray(colName);
			projRefs.RemoveEmpty();
			// Empty and repeated references are dropped so each project image is fetched once; for
			// example, three demands on one project give a single reference.
			projRefs.RemoveDuplications();
			AlfaDataSet dsImg = Cntx.ModelSource.GetRefImagesDataSet(projRefs, " ");

			Dictionary<AlfaReference, AlfaRefImageEx> prjDict = new Dictionary<AlfaReference, AlfaRefImageEx>();
			for (int i = 0; i < dsImg.Count; i++)
			{
				AlfaReference rPrj = dsImg[i].Reference;
				string strStereotype = cls.GetStereotypeName(dsImg[i].Stereotype);
				string strImage = dsImg[i].GetImage(" ");
				AlfaRefImageEx refImgEx = new AlfaRefImageEx(rPrj, strImage);
				refImgEx.Stereotype = strStereotype;
				prjDict[rPrj] = refImgEx;
			}

			// The second pass joins each demand row to the project images gathered above, keyed by
			// the demand's own row reference.
			for(int i=0; i < ds.Count; i++)
			{
				AlfaReference rPrj = ds.GetReference(i, colName);
				AlfaRefImageEx refImgEx;
				if(!rPrj.IsEmpty && prjDict.TryGetValue(rPrj, out refImgEx))
				{
					dict[ds[i].Reference] = refImgEx;
				}
			}

			return dict;
		}

		/// <summary>
		/// Returns every matching demand reference plus the same demands grouped by raw status
		/// value; both are empty when the query returns nothing.
		/// </summary>
		protected (AlfaRefArray, Dictionary<string, List<AlfaRefImage>>) GetDemands(AlfaReference aBaseRef)
		{
			AlfaDataSet ds = null;
			string className = cntx.GetClassName(aBaseRef);
			switch (className)
			{
				// A single demand base is read directly, without the stereotype filter used by the
				// other branches.
				case "Demand":
					AlfaSql sql = new AlfaSelectSql("Demand", aBaseRef, "Name,Status");
					ds = Cntx.GetDataSet(sql);
					break;

				case "DemandGroup":
					sql = new AlfaSql("Demand", "Name,Status", "Name,Status");
					// The where text uses a prefix form, "(AND cond1 cond2)", to combine the group
					// containment test with the stereotype match.
					sql.Where = "(AND DemandGroups CONTAINS " + aBaseRef.ToSqlString() + " Stereotype = '" + EscapeSqlString(demandStereotype) + "')";
					ds = Cntx.GetDataSet(sql);
					break;

				default: // Проект или Выпуск проекта
					// Projects and releases reach their demands through DemandArch, so the columns
					// carry table prefixes.
					sql = new AlfaSql("Demand", "Demand.Name,Demand.Status", "Demand.Name,Demand.Status");
					sql.Join = "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR";
					sql.Where = "(AND DemandArch.Object = " + aBaseRef.ToSqlString() + " Demand.Stereotype = '" + EscapeSqlString(demandStereotype) + "')";
					// The rename makes the rows readable as "Name" and "Status", as in the other
					// branches, so the loop below works for every branch.
					sql.Instructions = "RenameColumn(\"Demand.Name\", \"Name\");\nRenameColumn(\"Demand.Status\", \"Status\");";
					ds = Cntx.GetDataSet(sql);
					break;
			}

			AlfaRefArray demandRefs = new AlfaRefArray();
			Dictionary<string, List<AlfaRefImage>> dict = new Dictionary<string, List<AlfaRefImage>>();
			if (AlfaDataSet.IsNullOrEmpty(ds))
			{
				return (demandRefs, dict);
			}

			for (int i = 0; i < ds.Count; i++)
			{
				demandRefs.Add(ds[i].Reference);
				string strImage = ds.GetString(i, "Name");
				// The raw status is the key because OnGetData looks it up with the Value column of
				// the status set, which holds the untranslated status.
				string status = ds.GetString(i, "Status", false); // Здесь нужно собственное значение.
				List<AlfaRefImage> lstRef;
				if (!dict.TryGetValue(status, out lstRef))
				{
					lstRef = new List<AlfaRefImage>();
					dict[status] = lstRef;
				}
				AlfaRefImage image = new AlfaRefImage(ds[i].Reference, strImage);
				lstRef.Add(image);
			}
			return (demandRefs, dict);
		}

		/// <summary>
		/// Returns a map from project to its linked demand images, plus the projects grouped by raw
		/// status; only rows with Project.Type = 'Project' are read.
		/// </summary>
		private (Dictionary<AlfaReference, List<AlfaRefImage>>, Dictionary<string, List<AlfaRefImage>>) GetProjects(AlfaReference aBaseRef)
		{
			AlfaDataSet ds = null;

			AlfaSql sql = null;
			sql = new AlfaSql("Project", "Project.REFSTR,Project.Name,Project.Stereotype,Project.Status,Demand.REFSTR,Demand.Name",
				"Project.Name,Project.REFSTR,Demand.Name,Demand.REFSTR");
			sql.Join = "LEFTJOIN Demand ON Demand.AssignedToProject = Project.REFSTR ";
			string cName = cntx.GetClassName(aBaseRef);
			switch (cName)
			{
				case "Demand":
					sql.Where = "(AND Project.Type = 'Project' Demand.REFSTR = " + aBaseRef.ToSqlString() + ")";
					break;
				case "DemandGroup":
					sql.Where = "(AND Project.Type = 'Project' Demand.DemandGroups CONTAINS " + aBaseRef.ToSqlString() + ")";
					break;
				default: // Проект или Выпуск проекта
					sql.Join += " INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR ";
					sql.Where = "(AND Project.Type = 'Project' DemandArch.Object = " + aBaseRef.ToSqlString() + ")";
					break;
			}

			if (!string.IsNullOrEmpty(projectStereotype))
			{
				// The stereotype test wraps the existing condition in an outer AND instead of
				// replacing it.
				sql.Where = "(AND Project.Stereotype = '" + EscapeSqlString(projectStereotype) + "' " + sql.Where + " )";
			}
			ds = Cntx.GetDataSet(sql);

			Dictionary<AlfaReference, List<AlfaRefImage>> dictDS = new Dictionary<AlfaReference, List<AlfaRefImage>>();
			Dictionary<string, List<AlfaRefImage>> dictPS = new Dictionary<string, List<AlfaRefImage>>();

			AlfaReference rPrj = AlfaReference.Empty;
			AlfaReference rDs = AlfaReference.Empty;

			// Example: rows P1/D1, P1/D2, P2/D3 add P1 and P2 once each under their statuses, and
			// give dictDS[P1] = [D1, D2] and dictDS[P2] = [D3].
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference rNextPrj = ds[i].Reference;
				if (rPrj.IsEmpty || !rPrj.Equals(rNextPrj))
				{
					rPrj = rNextPrj;
					// Resetting the last demand per project lets a demand that follows under a new
					// project still be recorded.
					rDs = AlfaReference.Empty;

					// Сортировка проектов по статусам.
					string strImage = ds.GetString(i, "Project.Name");
					string status = ds.GetString(i, "Project.Status", false); // Здесь нужно собственное значение.
					List<AlfaRefImage> lstRef;
					if (!dictPS.TryGetValue(status, out lstRef))
					{
						lstRef = new List<AlfaRefImage>();
						dictPS[status] = lstRef;
					}
					AlfaRefImage image = new AlfaRefImage(ds[i].Reference, strImage);
					lstRef.Add(image);
				}

				AlfaReference rNextDs = ds.GetReference(i, "Demand.REFSTR");
				if (!rNextDs.IsEmpty)
				{
					// Adjacent repeats of the same demand under one project, such as from several
					// DemandArch rows, are added only once.
					if (rDs.IsEmpty || !rDs.Equals(rNextDs))
					{
						rDs = rNextDs;

						// Привязка запросов к проектам.
						string strImage = ds.GetString(i, "Demand.Name");
						List<AlfaRefImage> lstRef;
						if (!dictDS.TryGetValue(rPrj, out lstRef))
						{
							lstRef = new List<AlfaRefImage>();
							dictDS[rPrj] = lstRef;
						}
						AlfaRefImage image = new AlfaRefImage(rNextDs, strImage);
						lstRef.Add(image);
					}
				}
			}

			return (dictDS, dictPS);
		}

		/// <summary>
		/// Doubles single quotes for embedding inside '...' literals, so a'b becomes a''b; null
		/// gives "".
		/// </summary>
		private static string EscapeSqlString(string aValue)
		{
			return aValue == null ? "" : aValue.Replace("'", "''");
		}

		/// <summary>
		/// Groups name images by raw Status value in the same way as the loop in GetDemands, but
		/// for any dataset with Name and Status columns.
		/// </summary>
		private Dictionary<string, List<AlfaRefImage>> CreateStatusDictionary(AlfaDataSet ds)
		{
			Dictionary<string, List<AlfaRefImage>> dict = new Dictionary<string, List<AlfaRefImage>>();
			for (int i = 0; i < ds.Count; i++)
			{
				string strImage = ds.GetString(i, "Name");
				string status = ds.GetString(i, "Status", false);
				List<AlfaRefImage> lstRef;
				if (!dict.TryGetValue(status, out lstRef))
				{
					lstRef = new List<AlfaRefImage>();
					dict[status] = lstRef;
				}
				AlfaRefImage image = new AlfaRefImage(ds[i].Reference, strImage);
				lstRef.Add(image);
			}
			return dict;
		}

		/// <summary>
		/// Формирует набор данных со статусами классов.
		/// </summary>
		private AlfaDataSet GetStatusDataSet(string aClassName)
		{
			string stereotypeName = "";
			string className = AlfaClass.ParseClassName(aClassName, ref stereotypeName);
			AlfaDataSet result = Cntx.CreateDataSet();
			AlfaStrArray statuses = new AlfaStrArray();
			AlfaStrArray hints = new AlfaStrArray();

			// The status list starts as all object statuses but is replaced by the definition's
			// StatusSet when one exists, and hints are only filled in that case.
			statuses = Cntx.ReleaseStatusManager.GetObjectAllStatuses(aClassName);
			AlfaReleaseStatusDef def = Cntx.ReleaseStatusManager.GetReleaseStatusDef(aClassName);
			if (def != null)
			{
				// StatusSet is comma separated; hints stays parallel to it, holding each status's
				// hint or else the status name itself.
				statuses = new AlfaStrArray(def.StatusSet, ',');
				foreach (string status in statuses)
				{
					AlfaReleaseStatus st = def.Statuses.FindByName(status);
					if (st != null && !string.IsNullOrEmpty(st.Hint))
					{
						hints.Add(st.Hint);
					}
					else
					{
						hints.Add(status);
					}
				}
			}

			// No statuses gives an empty dataset, which makes OnGetData stop before building the
			// matrix.
			if (statuses.Count == 0)
			{
				return result;
			}

			// по идее подводная мина, т.к. имя класса может быть неверно локализовано, но так логичнее.
			string clCaption = CommonUtil.GetClassTrCaption(Cntx, aClassName);

			AlfaDataSet ds = Cntx.CreateDataSet();
			ds.Caption = clCaption; // взамен общего заголовка.
			// Column order is fixed: 0 Image, 1 Value, 2 Tooltip, 3 QValue, 4 QImage; the row
			// writes below and PrepareCombinedStatusSet use these indexes.
			ds.AddColumn("Image", AlfaValueType.String, false);
			ds.AddColumn("Value", AlfaValueType.String, false);
			ds.AddColumn("Tooltip", AlfaValueType.String, false);
			ds.AddColumn("QValue", AlfaValueType.String, false);	// Хак, обязательный для построителя порли выбора.
			ds.AddColumn("QImage", AlfaValueType.String, false);	// Хак, обязательный для построителя порли выбора.

			for (int i = 0; i < statuses.Count; i++)
			{
				string s = statuses[i];
				string image = Tr.TranslateMM(s);
				AlfaDataSetRow row = ds.AddEmptyRow();
				// Each header row gets a distinct pseudo reference; OnBeforeNavigate clears these
				// so they are not navigated to.
				row.Reference = GetNextPseudoRef();
				row[0].Set(image);
				row[1].Set(s);
				// The index check is needed because hints stays empty when no release-status
				// definition exists, and the status itself is then the tooltip.
				row[2].Set(Tr.TranslateMM(i < hints.Count ? hints[i] : s));
				// The stereotype is already stripped from className, so "Demand:X" with status
				// "New" gives "Demand.New", the same form GetStatusQualifiedName builds when
				// hiding.
				row[3].Set(GetQualifiedName(className, s));
				row[4].Set(GetQualifiedCaption(clCaption, image)); // QImage, используется для отображения выбранных.
			}

			return ds;
		}

		/// <summary>
		/// Pre-increments a counter that lives as long as the object, so the first reference has
		/// instance 1 and later loads keep counting up.
		/// </summary>
		public AlfaReference GetNextPseudoRef()
		{
			pseudoInstId++;
			return new AlfaReference(pseudoClassId, pseudoInstId);
		}

		/// <summary>
		/// Row 1 is the status header row; only its first item is returned, or null for an empty or
		/// missing cell.
		/// </summary>
		private AlfaMatrixItem GetStatusItem(AlfaMatrix anObject, int iCol)
		{
			AlfaMatrixCell cell = anObject.GetCell(1, iCol);
			if (cell != null && cell.Items.Count > 0)
			{
				return cell.Items[0];
			}
			return null;
		}

		private string GetQualifiedName(string aClassName, string aValue)
		{
			return aClassName + "." + aValue;
		}

		private string GetQualifiedCaption(string aClassCaption, string anItemCaption)
		{
			return aClassCaption + ": " + anItemCaption;
		}

		/// <summary>
		/// The Tag holds the raw status set in OnGetData; any category other than the two status
		/// ones gives an empty class, so the result starts with ".".
		/// </summary>
		private string GetStatusQualifiedName(AlfaMatrixItem anItem)
		{
			string className = "";
			string lv3value = anItem.Tag as string;
			switch (anItem.Category)
			{
				case "DemandStatus":
					className = "Demand";
					break;
				case "ProjectStatus":
					className = "Project";
					break;
			}
			return GetQualifiedName(className, lv3value);
		}

		/// <summary>
		/// Demand rows come first, then project rows; each row holds the QValue (column 3) and
		/// QImage (column 4) strings as one AlfaStrValue.
		/// </summary>
		private AlfaDataSet PrepareCombinedStatusSet(AlfaDataSet dsDS, AlfaDataSet dsPS)
		{
			int imgColumn = 3;
			int valColumn = 4;
			AlfaDataSet ds = Cntx.CreateDataSet("Name", "Name");
			for (int i = 0; i < dsDS.Count; i++)
			{
				string img = dsDS[i].GetString(imgColumn, false);
				string val = dsDS[i].GetString(valColumn, false);
				ds.AddEmptyRow()[0].Set(new AlfaStrValue(img, val));
			}

			for (int i = 0; i < dsPS.Count; i++)
			{
				string img = dsPS[i].GetString(imgColumn, false);
				string val = dsPS[i].GetString(valColumn, false);
				ds.AddEmptyRow()[0].Set(new AlfaStrValue(img, val));
			}

			ds.Caption = SolTr.Translate("Hidden Statuses") + " : " + dsDS.Caption + ", " + dsPS.Caption;

			return ds;
		}
	}
}
