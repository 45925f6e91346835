/*
 * Builds a report dataset with one row per input project, showing how many objects of six solution
 * classes (applications, components, information flows, platforms, devices, business support) the
 * project adds or retires. The public method defines twelve count columns under two header groups,
 * New and Retired. For each project and class, it runs two scalar COUNT queries against that
 * class's database table through the shared context: one for rows not marked deleted and one for
 * rows marked deleted. A count is written only when it is positive, so a class with no matching
 * objects leaves its cell empty.
 */
using System;
using System.Text;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	/// <summary>
	/// Summerar nya och borttagna objekt per projekt från alla IT Plan scenario
	/// </summary>
	public class ProjectArchitectureReport
	{
		/// <summary>
		/// Set once by the constructor and used for dataset creation, class lookup by name and
		/// database access.
		/// </summary>
		IAlfaContext cntx;

		public ProjectArchitectureReport(IAlfaContext aCntx)
		{
			cntx = aCntx;
		}

		/// <summary>
		/// Each input row must have a Reference and a Name. For example, a project with 3 undeleted
		/// and 0 deleted applications gets "3 new" in NewApp, and RetApp stays empty.
		/// </summary>
		public AlfaDataSet CreateScenariosArchitectureReport(AlfaDataSet dsPrj)
		{
			AlfaDataSet ret = cntx.CreateDataSet();
			ret.AddColumn("Project", AlfaValueType.String, false);
			ret.AddColumn("NewApp", AlfaValueType.String, false);
			ret.AddColumn("RetApp", AlfaValueType.String, false);
			ret.AddColumn("NewComp", AlfaValueType.String, false);
			ret.AddColumn("RetComp", AlfaValueType.String, false);
			ret.AddColumn("NewIF", AlfaValueType.String, false);
			ret.AddColumn("RetIF", AlfaValueType.String, false);
			ret.AddColumn("NewPlatform", AlfaValueType.String, false);
			ret.AddColumn("RetPlatform", AlfaValueType.String, false);
			ret.AddColumn("NewBS", AlfaValueType.String, false);
			ret.AddColumn("RetBS", AlfaValueType.String, false);
			ret.AddColumn("NewDevice", AlfaValueType.String, false);
			ret.AddColumn("RetDevice", AlfaValueType.String, false);

			ret.Info = new AlfaDataSetInfo();
			// The header tree has three top-level nodes: an empty-captioned group holding Project,
			// then New and Retired. Each leaf finds its column by name, so the order of the
			// children need not match the AddColumn order above.
			ret.Info.CreateColInfo("", -1).
				CreateColInfo(SolTr.Translate("Project"), ret.GetColIndex("Project"));

			AlfaDataSetColInfo cinewStandard = ret.Info.CreateColInfo(SolTr.Translate("New"), -1);
			cinewStandard.CreateColInfo(SolTr.Translate("Applications"), ret.GetColIndex("NewApp"));
			cinewStandard.CreateColInfo(SolTr.Translate("Components"), ret.GetColIndex("NewComp"));
			cinewStandard.CreateColInfo(SolTr.Translate("Platforms"), ret.GetColIndex("NewPlatform"));
			cinewStandard.CreateColInfo(SolTr.Translate("Information Flows"), ret.GetColIndex("NewIF"));
			cinewStandard.CreateColInfo(SolTr.Translate("Devices"), ret.GetColIndex("NewDevice"));
			cinewStandard.CreateColInfo(SolTr.Translate("Business Support"), ret.GetColIndex("NewBS"));

			AlfaDataSetColInfo ciretStandard = ret.Info.CreateColInfo(SolTr.Translate("Retired"), -1);
			ciretStandard.CreateColInfo(SolTr.Translate("Applications"), ret.GetColIndex("RetApp"));
			ciretStandard.CreateColInfo(SolTr.Translate("Components"), ret.GetColIndex("RetComp"));
			ciretStandard.CreateColInfo(SolTr.Translate("Platforms"), ret.GetColIndex("RetPlatform"));
			ciretStandard.CreateColInfo(SolTr.Translate("Information Flows"), ret.GetColIndex("RetIF"));
			ciretStandard.CreateColInfo(SolTr.Translate("Devices"), ret.GetColIndex("RetDevice"));
			ciretStandard.CreateColInfo(SolTr.Translate("Business Support"), ret.GetColIndex("RetBS"));

			for (int i = 0; i < dsPrj.Count; i++)
			{
				// The row index in the result matches i in dsPrj because the result starts empty
				// and gains exactly one row per pass before PutValue(i, ...) is called.
				ret.AddEmptyRow(dsPrj[i].Reference);
				ret.PutValue(i, "Project", dsPrj.GetString(i, "Name"));
				// Each project costs twelve separate database round trips, two per class.
				int count = GetNewObjects("SolutionApplication", dsPrj[i].Reference);
				if (count > 0)
				{
					ret.PutValue(i, "NewApp", String.Format("{0} new", count));
				}
				count = GetRetiredObjects("SolutionApplication", dsPrj[i].Reference);
				if (count > 0)
				{
					ret.PutValue(i, "RetApp", String.Format("{0} retired", count));
				}

				count = GetNewObjects("SolutionComponent", dsPrj[i].Reference);
				if (count > 0)
				{
					ret.PutValue(i, "NewComp", String.Format("{0} new", count));
				}
				count = GetRetiredObjects("SolutionComponent", dsPrj[i].Reference);
				if (count > 0)
				{
					ret.PutValue(i, "RetComp", String.Format("{0} retired", count));
				}

				count = GetNewObjects("SolutionInformationFlow", dsPrj[i].Reference);
				if (count > 0)
				{
					ret.PutValue(i, "NewIF", String.Format("{0} new", count));
				}
				count = GetRetiredObjects("SolutionInformationFlow", dsPrj[i].Reference);
				if (count > 0)
				{
					ret.PutValue(i, "RetIF", String.Format("{0} retired", count));
				}

				count = GetNewObjects("SolutionStandardPlatform", dsPrj[i].Reference);
				if (count > 0)
				{
					ret.PutValue(i, "NewPlatform", String.Format("{0} new", count));
				}
				count = GetRetiredObjects("SolutionStandardPlatform", dsPrj[i].Reference);
				if (count > 0)
				{
					ret.PutValue(i, "RetPlatform", String.Format("{0} retired", count));
				}

				count = GetNewObjects("SolutionDevice", dsPrj[i].Reference);
				if (count > 0)
				{
					ret.PutValue(i, "NewDevice", String.Format("{0} new", count));
				}
				count = GetRetiredObjects("SolutionDevice", dsPrj[i].Reference);
				if (count > 0)
				{
					ret.PutValue(i, "RetDevice", String.Format("{0} retired", count));
				}

				count = GetNewObjects("SolutionBusinessSupport", dsPrj[i].Reference);
				if (count > 0)
				{
					ret.PutValue(i, "NewBS", String.Format("{0} new", count));
				}
				count = GetRetiredObjects("SolutionBusinessSupport", dsPrj[i].Reference);
				if (count > 0)
				{
					ret.PutValue(i, "RetBS", String.Format("{0} retired", count));
				}
			}

			return ret;
		}

		/// <summary>
		/// A row counts as new when DELETED is 0 or NULL. The table name comes from the class
		/// metadata, and only the project reference passes through EscapeSql.
		/// </summary>
		int GetNewObjects(string aClassName, AlfaReference aPrjRef)
		{
			AlfaClass itemClass = cntx.FindClassByName(aClassName);
			string sql = String.Format(@"SELECT COUNT(REFSTR) FROM {0} WHERE PROJECT = '{1}' AND (DELETED = 0 OR DELETED IS NULL)", itemClass.DBTableName, EscapeSql(aPrjRef));
			object dbcount = cntx.ModelSource.DB.ExecuteScalar(sql);
			// A null or DBNull scalar is treated as zero, so callers always get a number.
			if (dbcount != null && !(dbcount is DBNull))
			{
				return (int)dbcount;
			}
			return 0;
		}

		int GetRetiredObjects(string aClassName, AlfaReference aPrjRef)
		{
			AlfaClass itemClass = cntx.FindClassByName(aClassName);
			// A row counts as retired only when DELETED equals exactly 1. Any other non-null value
			// falls into neither the new count nor the retired count.
			string sql = String.Format(@"SELECT COUNT(REFSTR) FROM {0} WHERE PROJECT = '{1}' AND DELETED = 1", itemClass.DBTableName, EscapeSql(aPrjRef));
			object dbcount = cntx.ModelSource.DB.ExecuteScalar(sql);
			if (dbcount != null && !(dbcount is DBNull))
			{
				return (int)dbcount;
			}
			return 0;
		}

		static string EscapeSql(object aValue)
		{
			// A null input becomes an empty string, and each single quote is doubled, so O'Neil
			// becomes O''Neil inside the quoted SQL literal.
			string text = Convert.ToString(aValue) ?? string.Empty;
			return text.Replace("'", "''");
		}
	}
}
