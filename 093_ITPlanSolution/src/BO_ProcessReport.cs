/*
 * Reports the business processes and business functions that use a given business object through
 * BusinessDataUsage records. GetDataSet runs one joined query per class, folds the level and
 * version columns into the name columns, and adds derived CRUDP and In/Out text columns. It then
 * builds the column captions. OnGetData calls it for BusinessProcess and then BusinessFunction,
 * tags each set with a translated ClassCaption, and merges the function rows into the process set.
 * A null set from either query is simply skipped.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution {

[AlfaClass("PresentationObjectHandler")]
public class BO_ProcessReport : ObjectRelationDataSet {
	public BO_ProcessReport() {
	}

	[AlfaMethod("PresentationObjectHandler", "OnGetData")]
	public override void OnGetData(AlfaPresentationDataSet anObject) {
		try {
			ReadDefinition(anObject);
			AlfaDataSet ds = GetDataSet(anObject,"BusinessProcess");
			if (ds != null) {
				// Every row gets the same caption, so after the merge each row still shows which
				// class it came from.
				ds.AddColumn("ClassCaption", AlfaValueType.String, true);
				ds.SetColumnValue("ClassCaption", Tr.TranslateMM("Business Process"));
			}

			AlfaDataSet ds88 = GetDataSet(anObject,"BusinessFunction");
			if (ds88 != null) {
				ds88.AddColumn("ClassCaption", AlfaValueType.String, false);
				ds88.SetColumnValue("ClassCaption", Tr.TranslateMM("Business Funtion"));
				if (ds != null) {
					// If only one query returned data, that set stands alone; if neither did,
					// DataSet ends up null.
					ds.MergeDataSetDirect(ds88);
				}
				else {
					ds = ds88;
				}
			}

			if (ds != null) {
				// This column info is added after the merge, so a single ClassCaption column
				// serves both sets.
				ds.Info.CreateColInfo(SolTr.Translate("Object Type"), ds.GetColIndex("ClassCaption"), 30);
			}

			anObject.DataSet = ds;
		}
		catch (Exception e) {
			anObject.ErrorState.Set(e);
		}
	}

	private AlfaDataSet GetDataSet(AlfaPresentationObject anObject, string aClassName) {
		// The column order is: class show properties, then BusinessObject show properties, then
		// the usage columns. newCount marks where the usage columns begin.
		AlfaStrArray names = new AlfaStrArray(vx.GetClassShowProps(aClassName));
		names.AddPrefix(aClassName + ".");

		AlfaStrArray names88 = new AlfaStrArray(vx.GetClassShowProps("BusinessObject"));
		names88.AddPrefix("BusinessObject.");

		names.Add(names88);
		int newCount = names.Count;

		// These seven flag names also decide, further down, which usage columns get no column
		// info.
		AlfaStrArray names89 = new AlfaStrArray("Create,Read,Update,Delete,Processing,IsInput,IsOutput");

		AlfaStrArray names90 = new AlfaStrArray(vx.GetClassShowProps("BusinessDataUsage"));
		names90.Adjoin(names89);
		names90.AddPrefix("BusinessDataUsage.");

		names.Add(names90);

		AlfaSql solSql = new AlfaSql(aClassName, names.ToCommaString(), names.ToCommaString());
		// The joins lead from the class row to its usage records and then to the used object, so
		// each result row is one usage of the base object.
		solSql.Join =
			"INNERJOIN BusinessDataUsage ON BusinessDataUsage.Object = " + aClassName + ".REFSTR\r\n" +
			"INNERJOIN BusinessObject ON BusinessDataUsage.Data = BusinessObject.REFSTR";

		solSql.Where = "BusinessObject.REFSTR = '" + anObject.BaseReference + "'";

		AlfaDataSet ds = Cntx.GetDataSet(solSql);
		if (ds == null) {
			return null;
		}

		// Version is folded into the Name column with " v." between them, leaving one column fewer
		// ahead of the usage columns, so newCount drops by one.
		if (ds.Columns.Contains("BusinessObject.Name") && ds.Columns.Contains("BusinessObject.Version")) {
			ds.JoinColumns("BusinessObject.Name,BusinessObject.Version", "BusinessObject.Name", " v.");
			newCount--;
		}

		if (ds.Columns.Contains("BusinessProcess.LevelID") && ds.Columns.Contains("BusinessProcess.Name")) {
			ds.JoinColumns("BusinessProcess.LevelID,BusinessProcess.Name", "BusinessProcess.Name", " ");
			newCount--;
		}

		if (ds.Columns.Contains("BusinessFunction.LevelID") && ds.Columns.Contains("BusinessFunction.Name")) {
			ds.JoinColumns("BusinessFunction.LevelID,BusinessFunction.Name", "BusinessFunction.Name", " ");
			newCount--;
		}

		// The derived columns go right after the class and object columns. Example: Name and
		// LevelID plus object Name and Version make four columns; with both folds newCount is 2,
		// so CRUDP lands at index 2 and In/Out at index 3.
		ds.InsertColumn(newCount, "CRUDP", AlfaValueType.String, true);
		ds.InsertColumn(newCount + 1, "In/Out", AlfaValueType.String, true);

		// Letters are added in the fixed order C, R, U, D, P, so Read plus Update gives "RU" and
		// no flags give an empty string.
		for (int i = 0; i < ds.Count; i++) {
			string str = "";
			if (ds.GetBool(i, "BusinessDataUsage.Create")) {
				str += "C";
			}

			if (ds.GetBool(i, "BusinessDataUsage.Read")) {
				str += "R";
			}

			if (ds.GetBool(i, "BusinessDataUsage.Update")) {
				str += "U";
			}

			if (ds.GetBool(i, "BusinessDataUsage.Delete")) {
				str += "D";
			}

			if (ds.GetBool(i, "BusinessDataUsage.Processing")) {
				str += "P";
			}

			ds.PutValue(i, "CRUDP", str);

			// Both flags give "In/Out", output alone gives "Out", and neither gives an empty
			// string.
			str = "";
			if (ds.GetBool(i, "BusinessDataUsage.IsInput")) {
				str += "In";
			}

			if (ds.GetBool(i, "BusinessDataUsage.IsOutput")) {
				if (str != "") {
					str += "/";
				}

				str += "Out";
			}

			ds.PutValue(i, "In/Out", str);
		}

		// Any Info the query produced is replaced, so every caption is built below.
		ds.Info = new AlfaDataSetInfo();
		ds.Info.FixedColCount = vx.NumberOfFixedColumns;

		for (int j = 0; j < ds.Columns.Count; j++) {
			if (ds.Columns[j].Equals("CRUDP")) {
				ds.Info.CreateColInfo(SolTr.Translate("CRUDP"), j, 10);
			}
			else if (ds.Columns[j].Equals("In/Out")) {
				ds.Info.CreateColInfo(SolTr.Translate("In/Out"), j, 10);
			}
			else {
				names = new AlfaStrArray(ds.Columns[j],'.');
				// Only Class.Property columns get a caption, taken from the model property, and
				// the raw flag columns are left without one.
				if (names.Count == 2 && !names89.Contains(names[1])) {
					AlfaClass cls = Cntx.FindClassByName(names[0]);
					AlfaProperty prop = cls.GetProperty(names[1]);

					int defLength = AlfaDataSet.GetDataSetColDefaultWidth(prop);
					string defCaption = Cntx.GetPropertyCaption(cls, prop);
					// Process and function name columns share one heading, so the merged rows line
					// up under it.
					if (ds.Columns[j].Equals(aClassName + ".Name")) {
						defCaption = SolTr.Translate("Business Process/Business Function");
					}

					if (ds.Columns[j].Equals("BusinessObject.Name")) {
						defCaption = SolTr.Translate("Business Object");
					}

					ds.Info.CreateColInfo(defCaption, j, defLength);
				}
			}
		}

		return ds;
	}
}
}
