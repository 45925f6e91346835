using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Globalization;
using System.Drawing;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution {
	/// <summary>
	/// Provides API for managing time tracks.
	/// </summary>
	public class TimeTrackManager {
		IAlfaContext cntx;

		/// <summary>
		/// Initializes a new instance of the <see cref="TimeTrackManager"/> class.
		/// </summary>
		/// <param name="aCntx">A alfa context.</param>
		public TimeTrackManager(IAlfaContext aCntx) {
			cntx = aCntx;
		}

		/// <summary>
		/// Doubles single quotes so that the reference can be embedded in a quoted SQL literal.
		/// </summary>
		static string SqlText(AlfaReference aRef) {
			return Convert.ToString(aRef).Replace("'", "''");
		}

		/// <summary>
		/// Creates the <see cref="AlfaCore.AlfaDataSet"/> , containing information about time track elements.
		/// </summary>
		/// <param name="aPerson">A person whoms time tracking information is requested.</param>
		/// <param name="aSkillRequest">Reference to a skill request.</param>
		/// <param name="aStart">Start time for time track timespan.</param>
		/// <param name="anEnd">End time for time track timespan.</param>
		/// <param name="bReadOnly">If true, all time tracks are marked as read-only.</param>
		/// <returns>A dataset containing time track information. If the skill request cannot be found
		/// or the timespan is not defined, an exception is thrown.</returns>
		public AlfaDataSet CreateTimeTrackDataSet(AlfaReference aPerson, AlfaReference aSkillRequest, DateTime aStart, DateTime anEnd, bool bReadOnly) {
			AlfaDataSet ds = null;
			string sReqName = "";
			// A request with a project names the sheet after the project. Otherwise it uses the
			// requestor's image. If neither is found, the name stays empty.
			if (!cntx.GetRefValue(aSkillRequest, "Project").IsEmpty) {
				AlfaSql sql = new AlfaSql("SkillRequest", "SkillRequest.Name,SkillRequest.StartDate,SkillRequest.EndDate,Project.Name", "SkillRequest.Name");
				sql.Join = "INNERJOIN ResourcePlan ON ResourcePlan.REFSTR = SkillRequest.Project\r\nINNERJOIN Project ON ResourcePlan.Project = Project.REFSTR";
				sql.Where = string.Format("SkillRequest.REFSTR = '{0}'", SqlText(aSkillRequest));
				ds = cntx.GetDataSet(sql);
				// The INNERJOINs drop the request if its project chain is incomplete. That leaves
				// ds empty and triggers the not-found exception below.
				if (!AlfaDataSet.IsNullOrEmpty(ds))
					sReqName = ds.GetString(0, "Project.Name");
			} else {
				AlfaSql sql = new AlfaSql("SkillRequest", "SkillRequest.Name,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Requestor", "SkillRequest.Name");
				sql.SetVersion5();
				sql.Where = string.Format("SkillRequest.REFSTR = '{0}'", SqlText(aSkillRequest));
				ds = cntx.GetDataSet(sql);
				if (!AlfaDataSet.IsNullOrEmpty(ds)) {
					AlfaReference reqRef = ds.GetReference(0, "SkillRequest.Requestor");
					if (!reqRef.IsEmpty)
						sReqName = cntx.ModelSource.GetRefImage(reqRef).Image;
				}
			}

			if (AlfaDataSet.IsNullOrEmpty(ds))
				throw new AlfaSolutionException(SolTr.Translate("Cannot find request in the database."));

			// MinValue marks an undefined date. A start after the end is rejected too, so the day
			// loop always runs at least once.
			if (aStart == DateTime.MinValue || anEnd == DateTime.MinValue || aStart > anEnd)
				throw new AlfaSolutionException(SolTr.Translate("Start date and end date must be defined for the skill request."));

			string sql2 =
				"SELECT ITM.A_DATE DD,ITM.NAME NN FROM BLOCKOUTCALENDARITEM ITM\r\n" +
				"INNER JOIN PERSONCALENDAR PC ON ITM.CALENDAR = PC.REFSTR\r\n" +
				"WHERE PC.OWNER = '{0}' AND ITM.A_DATE >= {1} AND ITM.A_DATE <= {2}";
			AlfaDbDriverType dbt = cntx.ModelSource.DB.DriverType;
			sql2 = string.Format(sql2, SqlText(aPerson), AlfaSql.GetDateSql(aStart, dbt), AlfaSql.GetDateSql(anEnd, dbt));
			AlfaDataSet calDS = cntx.ModelSource.GetDataSetSql(sql2);
			Hashtable calHash = new Hashtable();
			for (int i=0; i<calDS.Count; i++) {
				// Keys are the dates read from the database and are matched by exact DateTime
				// equality with curr. Blockout days therefore only match when their time part
				// equals aStart's.
				calHash[calDS.GetDate(i, "DD")] = i;
			}

			sql2 =
				"SELECT TT.REFSTR REF, TT.A_DATE DD,TT.A_VALUE VAL,TT.DESCRIPTION DESCR, COALESCE(TT.STATUS, 'Entered') STATUS\r\n" +
				"FROM TIMETRACK TT\r\nWHERE TT.OWNER = '{0}' AND TT.TASK = '{1}' AND TT.A_DATE >= {2} AND TT.A_DATE <= {3}\r\n" +
				"ORDER BY DD, REF";
			sql2 = string.Format(sql2, SqlText(aPerson), SqlText(aSkillRequest), AlfaSql.GetDateSql(aStart, dbt), AlfaSql.GetDateSql(anEnd, dbt));
			AlfaDataSet trackDS = cntx.ModelSource.GetDataSetSql(sql2);
			Hashtable trackHash = new Hashtable();
			for (int i=0; i<trackDS.Count; i++) {
				trackHash[trackDS.GetDate(i, "DD")] = i;
			}

			string skName = ds.GetString(0, "SkillRequest.Name");

			AlfaDataSet rds = cntx.CreateDataSet();
			rds.AddColumn("Date", AlfaValueType.Time, false);
			rds.AddColumn("Day", AlfaValueType.Text, false);
			rds.AddColumn("Value", AlfaValueType.Real, false);
			rds.AddColumn("Comments", AlfaValueType.Text, false);
			rds.AddColumn("Status", AlfaValueType.Text, false);

			CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
			string[] monthNames = ci.DateTimeFormat.MonthNames;
			string lastMonth = "";
			
			AlfaDataSetRowInfo nrRowInfo = new AlfaDataSetRowInfo(cntx.ModelSource.GuiScheme.SecondaryAppFontColor);
			int colVal = rds.GetColIndex("Value");
			int colComments = rds.GetColIndex("Comments");

			Color calItemFgClr = Color.White, calItemBgClr = Color.Red;
			AlfaClassSettings clSetting = cntx.GetClassSettings("BlockoutCalendarItem");
			if (clSetting != null) {
				calItemFgClr = clSetting.ForeColor;
				calItemBgClr = clSetting.BackColor;
			}

			for (DateTime curr = aStart; curr <= anEnd; curr = curr.AddDays(1)) {
				rds.AddEmptyRow();
				int rind = rds.Count - 1;
				rds[rind].IsSelectable = false;
				string curMonth = (curr.Year.ToString() + " " + monthNames[curr.Month-1]).ToUpper();
				// When a new month starts, a gray heading row is inserted first. The day itself
				// then goes on a second row, so one day can add two rows to the sheet.
				if (lastMonth != curMonth) {
					rds.PutValue(rind, "Day", curMonth);
					lastMonth = curMonth;
					rds[rind].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightGray);
					rds.AddEmptyRow();
					rind = rds.Count - 1;
					rds[rind].IsSelectable = false;
				}
				rds.PutValue(rind, "Date", curr);
				DayOfWeek dow = curr.DayOfWeek;
				string dayStr = curr.ToLongDateString();
				rds.PutValue(rind, "Day", dayStr);
				object ob = calHash[curr];
				if (ob != null) {
					rds[rind].RowInfo = new AlfaDataSetRowInfo(calItemFgClr, calItemBgClr);
				}
				// The Sunday colour is applied after the blockout colour, so a blocked-out Sunday
				// shows as a Sunday.
				if (dow == DayOfWeek.Sunday) {
					rds[rind].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LightBlue);
				}

				bool isRO = bReadOnly;
				ob = trackHash[curr];
				if (ob != null) {
					// Only the last row per date survives in trackHash, because the query orders
					// by date and each later row overwrites the earlier one. If a day has several
					// entries, the sheet shows one of them.
					int trackInd = (int)ob;
					rds[rind].Reference = trackDS.GetReference(trackInd, "REF");
					rds.PutValue(rind, "Value", trackDS.GetString(trackInd, "VAL"));
					rds.PutValue(rind, "Comments", trackDS.GetString(trackInd, "DESCR"));
					string status = trackDS.GetString(trackInd, "STATUS");
					rds.PutValue(rind, "Status", status);
					// Submitted and Approved entries are forced read-only even when bReadOnly is
					// false. Any other status, including the 'Entered' default the query supplies
					// for NULL, stays editable unless the whole sheet is read-only.
					if (status == "Approved" || status == "Submitted") {
						rds[rind].IsSelectable = false;
						rds[rind].RowInfo = nrRowInfo;
						isRO = true;
					} else {
						rds[rind].IsSelectable = !isRO;
					}
				}

				// Only writable rows get cell info on Value and Comments and become selectable.
				// Heading rows and read-only days keep IsSelectable false, so the update pass
				// skips them.
				if (!isRO) {
					rds.CreateCellInfo(rind, colVal, false);
					rds.CreateCellInfo(rind, colComments, false);
					rds[rind].IsSelectable = true;
				}
			}

			rds.Info = new AlfaDataSetInfo();
			rds.Info.CreateColInfo(SolTr.Translate("Date"), rds.GetColIndex("Day"));
			rds.Info.CreateColInfo(SolTr.Translate("Hours"), rds.GetColIndex("Value"));
			rds.Info.CreateColInfo(SolTr.Translate("Comments"), rds.GetColIndex("Comments"));
			rds.Info.CreateColInfo(SolTr.Translate("Status"), rds.GetColIndex("Status"));
			rds.Caption = string.Format(SolTr.Translate("Requestor: {0}"), sReqName) + "\r\n";
			rds.Caption += string.Format(SolTr.Translate("Task: {0}"), skName);
			return rds;
		}

		private void FilterDataSetByTimesheetDate(AlfaDataSet ds) {
			if (ds == null)
				return;
			// Walks backwards so that RemoveAt doesn't shift rows still to be visited. A row is
			// dropped when its REF equals the REF of the row just above it in the walk, so only
			// adjacent duplicates are removed. The earliest row of each run is the one kept.
			string lastRef = "";
			for (int i=ds.Count-1; i>=0; i--) {
				string curRef = ds.GetString(i, "REF");
				if (curRef == lastRef) {
					ds.Rows.RemoveAt(i);
				} else {
					lastRef = curRef;
				}
			}
		}

		/// <summary>
		/// Reads time track information from a dataset and updates TimeTrack instances
		/// accordingly.
		/// </summary>
		/// <param name="ds">AlfaDataSet, returned by CreateTimeTrackDataSet</param>
		/// <param name="aPersonRef">A person reference.</param>
		/// <param name="aTaskRef">A skill request (open task) reference.</param>
		public void UpdateTimeTrackingFromDataSet(AlfaDataSet ds, AlfaReference aPersonRef, AlfaReference aTaskRef) {
			string skName = cntx.GetStrValue(aTaskRef, "Name");
			double totalValue = 0;
			// The total adds up every row's Value, including locked and unchanged rows, before the
			// selectable/changed filter. The stored task total therefore reflects the whole sheet,
			// not just the edits, and only covers the dates shown on the sheet.
			for (int i=0; i<ds.Count; i++) {
				double val = ds.GetReal(i, "Value");
				// double.MinValue marks an empty cell and is not added to the total.
				if (val != double.MinValue)
					totalValue += val;
				if (!ds[i].IsSelectable || !ds[i].Changed)
					continue;
				DateTime dk = ds.GetDate(i, "Date");
				// Month heading rows have no Date, so they are skipped here even if they were
				// marked changed.
				if (dk == DateTime.MinValue)
					continue;
				AlfaReference rf = ds[i].Reference;
				string comments = ds.GetString(i, "Comments");

				AlfaInstance inst = null;
				// A new row with no hours (MinValue or 0) creates nothing. An existing row cleared
				// to no hours deletes its TimeTrack. For example, setting 0 on a day that had 8
				// hours removes that record.
				if (rf.IsEmpty) {
					if (val == double.MinValue || val == 0)
						continue;
					inst = cntx.CreateInstance("TimeTrack");
				} else {
					if (val != double.MinValue && val != 0) {
						inst = cntx.GetInstanceForUpdate(rf);
					} else {
						cntx.DeleteInstance(rf);
						continue;
					}
				}

				// inst is null only when GetInstanceForUpdate returns null. In that case the row
				// is silently not written, but its hours still count toward totalValue.
				if (inst != null) {
					inst.PutValue("Owner", aPersonRef);
					inst.PutValue("Task", aTaskRef);
					inst.PutValue("TaskName", skName);
					inst.PutValue("Date", dk);
					inst.PutValue("Value", val);
					inst.PutValue("Description", comments);
				}
			}
			AlfaNativeSql sql = new AlfaNativeSql(string.Format("UPDATE SKILLREQUEST SET TIMETRACKVALUE = {0} WHERE REFSTR = '{1}'", AlfaSql.GetRealNumberSql(totalValue), SqlText(aTaskRef)));
			cntx.ModelSource.ExecuteCommandSql(sql);
		}

		/// <summary>
		/// Reads time track information from hash table and updates TimeTrack instances accordingly.
		/// </summary>
		/// <param name="aHash">Hash table with <see cref="TimeTrackUnit"/> values.</param>
		/// <param name="aPersonRef">A person reference.</param>
		/// <param name="aTaskRef">An skill request (open task) reference.</param>
		public void UpdateTimeTrackingFromHash(Hashtable aHash, AlfaReference aPersonRef, AlfaReference aTaskRef) {
			string skName = cntx.GetStrValue(aTaskRef, "Name");
			foreach (DictionaryEntry de in aHash) {
				// Entries whose value is not a TimeTrackUnit make ttu null and fail on the next
				// line. The hash keys are never read.
				TimeTrackUnit ttu = de.Value as TimeTrackUnit;
				var rf = ttu.reference;
				AlfaInstance inst = null;
				if (rf.IsEmpty) {
					if (ttu.val == double.MinValue || ttu.val == 0)
						continue;
					inst = cntx.CreateInstance("TimeTrack");
				} else {
					if (ttu.val != double.MinValue && ttu.val != 0) {
						inst = cntx.GetInstanceForUpdate(rf);
					} else {
						cntx.DeleteInstance(rf);
						continue;
					}
				}

				if (inst != null) {
					inst.PutValue("Owner", aPersonRef);
					inst.PutValue("Task", aTaskRef);
					inst.PutValue("TaskName", skName);
					inst.PutValue("Date", ttu.date);
					inst.PutValue("Value", ttu.val);
					inst.PutValue("Description", ttu.comments);
				}
			}
			// Unlike the dataset path, this total is recomputed in the database from every
			// TimeTrack of the task, for any owner and date. Entries outside the hash therefore
			// still count.
			AlfaNativeSql sql = new AlfaNativeSql(string.Format("UPDATE SKILLREQUEST SET TIMETRACKVALUE = (SELECT SUM(A_VALUE) FROM TIMETRACK WHERE TASK = '{0}') WHERE REFSTR = '{0}'", SqlText(aTaskRef)));
			sql.ExecutionType = AQLExecutionType.DBMS;
			cntx.ModelSource.ExecuteCommandSql(sql);
		}

		/// <summary>
		/// Takes a list of skill requests (refs to skill requests) and returns a dictionary, which maps each
		/// skill request reference to a tuple of the task name and the image of the related object, i.e. the
		/// project of the request or its requestor, followed by the class caption of that object.
		/// Requests that have neither a project nor a requestor are not included.
		/// </summary>
		/// <param name="skRefs">A list of skill request references. Must not be null.</param>
		/// <returns>Dictionary with values as tuples of task name and object name.</returns>
		public Dictionary<AlfaReference, Tuple<string, string>> GetTaskAndObjectNames(AlfaRefArray skRefs) {
			Dictionary<AlfaReference, Tuple<string, string>> dict = new Dictionary<AlfaReference, Tuple<string, string>>();

			if (skRefs.Count == 0)
				return dict;

			Dictionary<AlfaReference, AlfaRefArray> dictRef = new Dictionary<AlfaReference, AlfaRefArray>();
			AlfaRefArray targetRefs = new AlfaRefArray();

			// The first query only returns requests linked through ResourcePlan to a Project.
			// Requests without one are picked up, if at all, by the requestor query below.
			AlfaSql sql = new AlfaSelectSql("SkillRequest", skRefs, "SkillRequest.Name,Project.REFSTR");
			sql.Join = "INNERJOIN ResourcePlan ON ResourcePlan.REFSTR = SkillRequest.Project\r\nINNERJOIN Project ON Project.REFSTR = ResourcePlan.Project";
			AlfaDataSet ds = cntx.GetDataSet(sql);
			if (!AlfaDataSet.IsNullOrEmpty(ds)) {
				for (int i=0; i<ds.Count; i++) {
					AlfaReference skRef = ds[i].Reference;
					string skname = ds.GetString(i, "SkillRequest.Name");
					AlfaReference prjRef = ds.GetReference(i, "Project.REFSTR");
					if (!prjRef.IsEmpty) {
						if (!dict.ContainsKey(skRef))
							dict.Add(skRef, new Tuple<string, string>(skname, ""));
						AlfaRefArray skrArr;
						// Several requests that share one project or requestor are grouped under
						// that target, so each image is fetched once and then fanned out.
						if (!dictRef.TryGetValue(prjRef, out skrArr)) {
							targetRefs.Add(prjRef);
							skrArr = new AlfaRefArray();
							dictRef.Add(prjRef, skrArr);
						}
						skrArr.Add(skRef);
					}
				}
			}

			sql = new AlfaSelectSql("SkillRequest", skRefs, "Name,Requestor");
			sql.Where = "Requestor IS NOT NULL";
			ds = cntx.GetDataSet(sql);
			if (!AlfaDataSet.IsNullOrEmpty(ds)) {
				for (int i=0; i<ds.Count; i++) {
					AlfaReference skRef = ds[i].Reference;
					string skname = ds.GetString(i, "Name");
					AlfaReference res = ds.GetReference(i, "Requestor");
					// A request with both a project and a requestor is added to both target lists.
					// Whichever image row comes later in sqlRes overwrites the tuple's second
					// item.
					if (!res.IsEmpty) {
						if (!dict.ContainsKey(skRef))
							dict.Add(skRef, new Tuple<string, string>(skname, ""));
						AlfaRefArray skrArr;
						if (!dictRef.TryGetValue(res, out skrArr)) {
							targetRefs.Add(res);
							skrArr = new AlfaRefArray();
							dictRef.Add(res, skrArr);
						}
						skrArr.Add(skRef);
					}
				}
			}

			// Requests whose target yields no image row keep an empty string as the object name.
			AlfaDataSet sqlRes = cntx.ModelSource.GetRefImagesDataSet(targetRefs, " ");
			MergeImageWithClassCaption(sqlRes);
			for (int i=0; i<sqlRes.Count; i++) {
				AlfaReference tRef = sqlRes[i].Reference;
				string img = sqlRes.GetString(i, "Image");
				AlfaRefArray skrArr;
				if (dictRef.TryGetValue(tRef, out skrArr)) {
					for (int k=0; k<skrArr.Count; k++) {
						AlfaReference skrRef = skrArr[k];
						Tuple<string, string> tp;
						if (dict.TryGetValue(skrRef, out tp)) {
							dict[skrRef] = new Tuple<string, string>(tp.Item1, img);
						}
					}
				}
			}

			return dict;
		}

		void MergeImageWithClassCaption(AlfaDataSet ds) {
			if (ds == null)
				return;
			ds.AddColumn("Class", AlfaValueType.Text, false);
			for (int i=0; i<ds.Count; i++) {
				ds.SetValue(i, "Class", GetClassCaption(ds[i].Reference, ds[i].Stereotype));
			}
			// Image becomes "image (class caption)". The caption comes from the stereotype when
			// the index is valid, otherwise from the class.
			ds.JoinColumnsFormat("Image,Class", "Image", "{Image} ({Class})");
		}

		string GetClassCaption(AlfaReference aRef, int iStereotype) {
			AlfaClass cl = cntx.ModelSource.FindClassById(aRef.ClassId);
			if (cl == null)
				return "";
			// Stereotype indexes outside the class's list, including negative values, fall back to
			// the class caption.
			if (cl.HasStereotypes && iStereotype >= 0 && iStereotype < cl.Stereotypes.Count) {
				AlfaStereotype st = cl.Stereotypes[iStereotype];
				if (st != null)
					return Tr.TranslateMM(st.Caption);
			}
			return Tr.TranslateMM(cl.Caption);
		}
	}

	/// <summary>
	/// Represents time track unit.
	/// </summary>
	public class TimeTrackUnit {
		/// <summary>
		/// Reference to object in the database.
		/// </summary>
		public AlfaReference reference = AlfaReference.Empty;

		/// <summary>
		/// Date this unit belongs to
		/// </summary>
		public DateTime date = DateTime.MinValue;

		/// <summary>
		/// Value of this unit in hours.
		/// </summary>
		public double val = double.MinValue;

		/// <summary>
		/// Comments
		/// </summary>
		public string comments = "";
		
		/// <summary>
		/// status of the timetrack object in the database. Can be "Entered","Submitted", "Approved"
		/// </summary>
		public string status = "";

		public AlfaReference task = AlfaReference.Empty;

		/// <summary>
		/// Initializes a new instance of <see cref="TimeTrackUnit" />
		/// </summary>
		public TimeTrackUnit() { }

		/// <summary>
		/// Initializes a new instance of <see cref="TimeTrackUnit" />, using specified value and comments.
		/// </summary>
		public TimeTrackUnit(double aVal, string aComment) {
			val = aVal;
			comments = aComment;
		}
	}

}
