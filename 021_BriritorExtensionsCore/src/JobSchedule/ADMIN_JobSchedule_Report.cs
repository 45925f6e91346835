/*
 * Drives an admin job-schedule report view: control-data handlers fill the filter pick lists, and
 * OnGetData turns the selected filters into a ViewFilters query. The query result is cached in
 * dsJobSchedules, and the JobScheduleInfo list carried in its Tag is kept in jobSchedules. The
 * graphic handlers look up that list to draw execution charts for the selected job. OnUpdateClick
 * clears the cache so the next data request queries again. Log display is a two-step handshake: a
 * menu action stores an event reference in evRef, and OnGetLog consumes it once.
 */
namespace Briritor.Extensions.Core.JobSchedule {
	#region Usings

	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;

	using QuanoLix;
	using AlfaCore;
	using AlfaCore.Events;

	using PrideRen;

	using Briritor.Extensions.Helpers;

	#endregion

	[AlfaClass(AlfaClasses.ViewHandler)]
	public class ADMIN_JobSchedule_Report : AlfaExecutable {

		#region Class methods.

		/// <summary>
		/// Non-admins cannot pick another person; OnGetData also forces their own reference as the
		/// executing user, so hiding the control is not the only guard.
		/// </summary>
		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnEnterView)]
		public void OnEnterView(IAlfaView aView)
		{
			//if person is admin, just give option to select person, otherwise hide.
			if(!Cntx.GetCurrentUser().CurrentProfile.IsAdmin)
				((AlfaControl)aView.FindControl("edtPerson")).Visible = false;
		}

		/// <summary>
		/// FilterLevel grows with the filters chosen: event states, a time filter or custom dates
		/// set it to 3; stereotypes raise it to at least 1 and a search name to at least 2, never
		/// lowering it. For example, stereotype plus name gives 1 then 2, while state plus name
		/// stays 3. The filters are built on every call but only reach the query when the cache is
		/// empty.
		/// </summary>
		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnGetPresentationData)]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			ViewFilters vf = new ViewFilters();

			var ccbEventState = (AlfaControl)anObject.View.FindControl("ccbEventState");
			var edtExEndDate = (AlfaControl)anObject.View.FindControl("eExEndDate");
			var edtExStartDate = (AlfaControl)anObject.View.FindControl("eExStartDate");
			var ccbStereotype = (AlfaControl)anObject.View.FindControl("ccbStereotype");
			var edtSearchName = (AlfaControl)anObject.View.FindControl("eSearchName");
			var cbFilter = (AlfaControl)anObject.View.FindControl("cbTime");
			var edtTreatedBy = (AlfaControl)anObject.View.FindControl("edtPerson");

			if(!AlfaReference.IsNullOrEmpty(edtTreatedBy?.RefImage?.Reference))
				vf.ExecutingUser = edtTreatedBy.RefImage.Reference;

			// Runs after the person control is read, so for non-admins it overrides any person
			// chosen there.
			if(!Cntx.GetCurrentUser().CurrentProfile.IsAdmin)
				vf.ExecutingUser = Cntx.GetCurrentUser().Reference;

			var aDtSt = ccbEventState.DataSet;
			for(var i = 0; i < aDtSt.Count; i++) {
				if(!aDtSt[i].IsSelected) continue;
				vf.FilterLevel = 3;
				var val = aDtSt[i].GetString(0, false);
				// States are uppercased before being added to the filter.
				vf.EventStates.Add(val.ToUpper());
			}
			var timeFltr = cbFilter.DataSet;
			// A selected time filter takes precedence and the custom start and end dates are
			// ignored; this matches OnTimeFilterClick, which hides the date fields in that case.
			// Only the first selected time entry is used.
			if(!string.IsNullOrWhiteSpace(timeFltr.GetSelectedValue(0))) {
				for(var i = 0; i < timeFltr.Count; i++) {
					if(timeFltr[i].IsSelected) {
						vf.FilterLevel = 3;
						vf.TimeFilter = timeFltr[i].GetString(0);
						break;
						}
					}
			} else {
				if(!string.IsNullOrWhiteSpace(edtExStartDate.Data)) {
					vf.FilterLevel = 3;
					// DateTime.Parse throws on text it cannot read, and nothing here catches it.
					vf.ExecutionStartTime = DateTime.Parse(edtExStartDate.Data);
					}

				if(!string.IsNullOrWhiteSpace(edtExEndDate.Data)) {
					vf.FilterLevel = 3;
					vf.ExecutionEndTime = DateTime.Parse(edtExEndDate.Data);
					}
				}

			var aDtStSt = (AlfaDataSet)ccbStereotype.DataSet;
			for(var i = 0; i < aDtStSt.Count; i++) {
				if(!aDtStSt[i].IsSelected) continue;

				vf.FilterLevel = vf.FilterLevel > 1 ? vf.FilterLevel : 1;
				vf.Stereotype.Add(aDtStSt[i].GetString(0));
				}

			if(!string.IsNullOrWhiteSpace(edtSearchName.Data)) {
				vf.FilterLevel = vf.FilterLevel > 2 ? vf.FilterLevel : 2;
				vf.Name = edtSearchName.Data;
				}

			// Reuses the cached result until OnUpdateClick sets it back to null.
			if(dsJobSchedules == null)
				dsJobSchedules = JSDBQuery.GetJSReportDataSet(Cntx, vf);
			anObject.DataSet = dsJobSchedules;
			// jobSchedules keeps its previous list when the Tag is not a List<JobScheduleInfo>.
			if(anObject.DataSet.Tag is List<JobScheduleInfo>)
				jobSchedules = anObject.DataSet.Tag as List<JobScheduleInfo>;
		}

		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.ON_EXECUTE_ACTION)]
		public void OnExecuteAction(AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
			((AlfaControl)anObject.View.FindControl("pJSDetails")).PresentationObject.SetBaseReference(anInfo.Reference);
		}

		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.ON_EXECUTE_ACTION)]
		public void OnExecuteBusinessGraphicAction(AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
			switch(anInfo.Name) {
				case "miShowLog":
					// Only stores the event; OnGetLog reads it on the next refresh of the log
					// control.
					evRef = anInfo.Reference;
					break;

				case "miDownloadLog":
					// NextOperation tells the client to download the file just placed in
					// ResultFile.
					anInfo.ResultFile = JSUtility.GetJobLog(Cntx, anInfo.Reference);
					anInfo.NextOperation = ButtonOperation.DownloadResultFile;
					break;

				}
		}

		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnGetControlData)]
		public void OnGetSteretypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			aCtrl.DataSet = AlfaDataSetExtensions.GetStereotypeDateSet(Cntx, "ALFA_JOB_SCHEDULE", true);
		}

		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnGetControlData)]
		public void OnGetEventStates(IAlfaView aView, IAlfaControl aCtrl)
		{
			aCtrl.DataSet = JSUtility.GetEventStateDataSet();
		}

		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnGetControlData)]
		public void OnGetTimeFilter(IAlfaView aView, IAlfaControl aCtrl)
		{
			var ds = AlfaDataSetExtensions.CreateEnumDataSet(TimeFilter.Values, false, true);
			aCtrl.DataSet = ds;
		}

		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnButtonClick)]
		public void OnTimeFilterClick(IAlfaView aView, IAlfaControl aCtrl)
		{
			//dynamically hide or show custom date controls.
			var edtEx = (AlfaControl)aView.FindControl("eExEndDate");
			var edtExSt = (AlfaControl)aView.FindControl("eExStartDate");
			// An empty selection means custom dates, so the date fields are shown; any selected
			// time filter hides them.
			if(string.IsNullOrWhiteSpace(aCtrl.DataSet.GetSelectedValue(0))) {
				edtEx.Visible = true;
				edtExSt.Visible = true;
			} else {
				edtEx.Visible = false;
				edtExSt.Visible = false;
				}
		}

		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnButtonClick)]
		public void OnUpdateClick(IAlfaView aView, IAlfaControl aCtrl)
		{
			//on clicking the update button get fresh list,
			//otherwise just for filter list is returned.
			dsJobSchedules = null;
		}

		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnGetControlData)]
		public virtual void OnGetServerTime(IAlfaView aView, IAlfaControl aCtrl)
		{
			var serverTime = JSUtility.GetDBServerTime(Cntx);
			aCtrl.Data = JSConstantsTr.ServerTimeInView.Tr() + " " + serverTime;
		}

		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnGetPresentationData)]
		public void OnGetBusinessGraphic(AlfaPresentationBusinessGraphics anObject)
		{
			//get execution history for the selected job 
			//get the selected job schedule.
			var refJob = dsJobSchedules?.GetFirstSelectedRow()?.Reference;
			if(AlfaReference.IsNullOrEmpty(refJob))
				return;

			var jobInfo = jobSchedules.FirstOrDefault(s => s.JSReference.Equals(refJob));
			var graph = JSUtility.GetEventExecutionGraph(Cntx, jobInfo, refJob);

			anObject.GraphicObject = (AlfaSvgChartBusinessGraphics)graph;

		}

		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnGetControlData)]
		public void OnGetLog(IAlfaView aView, IAlfaControl aCtrl)
		{
			if(AlfaReference.IsNullOrEmpty(evRef)) {
				aCtrl.Data = string.Empty;
				return;
				}
			// Resetting evRef after reading means a later refresh shows an empty log until another
			// miShowLog action.
			var log = JSUtility.GetJobLogString(Cntx, evRef);
			aCtrl.Data = log;
			//clear it so that log wont get generated again, and again. it should be genrated on a click.
			evRef = AlfaReference.Empty;
		}

		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnGetPresentationData)]
		public void OnGetBusinessGraphic1(AlfaPresentationBusinessGraphics anObject)
		{
			// Any exception is reported through ErrorState rather than thrown out of the handler.
			try {

				if(AlfaReference.IsNullOrEmpty(anObject.BaseReference))
					return;

				var jobInfo = jobSchedules.FirstOrDefault(s => s.JSReference.Equals(anObject.BaseReference));

				var graph = new AlfaBarchartGraphics {
					EnableNavigation = true, //allow clicking.
					ShowLegend = true, //show legend.
					ShowTooltip = true, //show tooltip.
					SelectionEnabled = true,
					Horizontal = true,
					BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside,
					WriteValues = true,
					CumulativeValues = true,
					XAxisName = "Date Time",
					Header = "Execution Statistics"
					};
				var s1 = new AlfaBarchartSerie("Execution Time".Translate()) { Color = System.Drawing.Color.Yellow };
				var s2 = new AlfaBarchartSerie("Execution Time (Max)".Translate()) { Color = System.Drawing.Color.Yellow };

				graph.BarchartData.Series.Add(s1);
				graph.BarchartData.Series.Add(s2);

				//get all events;
				var events = new List<JSEventInfo>();
				// Flattens the events of every wake-up event into one list so each event becomes
				// one bar pair.
				foreach(var wkEv in jobInfo.WkEvents) {
					events.AddRange(wkEv.Events);
					}

				for(var i = 0; i < events.Count; i++) {
					var refEvent = events[i].Reference;
					var dtExStart = Cntx.GetDateTimeValue(refEvent, "START_TIME");
					var dtExEnd = Cntx.GetDateTimeValue(refEvent, "EXECUTION_TIME");
					var dtComEnd = Cntx.GetDateTimeValue(refEvent, "COMPLETION_TIME");


					var estExTime = Cntx.GetIntValue(refEvent, "EXPECTED_EXECUTION_TIME");
					// Negative expected times are drawn as 0.
					if(estExTime < 0)
						estExTime = 0;

					// A default COMPLETION_TIME means none was recorded, so CALLBACK_TIME is used
					// instead.
					if(dtComEnd == default(DateTime))
						dtComEnd = Cntx.GetDateTimeValue(refEvent, "CALLBACK_TIME");

					// Minutes from EXECUTION_TIME to completion; for example 10:00 to 10:25 gives
					// 25. If both end times are missing the result is negative and the event is
					// skipped, so labels and items stay in step.
					var exTime = (dtComEnd - dtExEnd).TotalMinutes;
					//ignore invalid values.
					if(exTime < 0)
						continue;

					// Labels use the model culture's short date pattern, so several runs on one
					// day share the same label text.
					var dateTm = dtExStart.ToString(Cntx.ModelSource.CurrentCulture.DateTimeFormat.ShortDatePattern);
					graph.BarchartData.Labels.Add(dateTm);

					var item = new AlfaBarchartItem(exTime, refEvent) { LinkRef = refEvent, Color = System.Drawing.Color.Green };
					s1.Items.Add(item);

					// The expected time goes into the second series so each date shows actual and
					// expected side by side.
					var item1 = new AlfaBarchartItem(estExTime, refEvent) { LinkRef = refEvent };
					s2.Items.Add(item1);
					item1.Color = System.Drawing.Color.Red;
					}

				anObject.GraphicObject = (AlfaSvgChartBusinessGraphics)graph;
				}
			catch(Exception e) {
				anObject.ErrorState.Set(e, AppError.Error);
				}
		}

		void SetAxesAndPlotAppearance(AlfaSvgChartBusinessGraphics.AxesAndPlotAppearanceDescr app)
		{
		}

		/// <summary>
		/// Builds a single-series bar chart from column value counts, labelling each bar with its
		/// Tag.
		/// </summary>
		AlfaSvgChartBusinessGraphics CreateBarChart(List<ColumnValues> ColumnValuelist, string name, int index, bool isHorizontal)
		{
			var aGraphicObject = new AlfaBarchartGraphics();
			aGraphicObject.Header = name;
			var aSerie = new AlfaBarchartSerie(name);

			List<ColumnValues> sortedList;

			// Vertical charts sort by Tag: numerically when every Tag parses as a double,
			// otherwise as text. For example "10","9","2" sorts to 2, 9, 10 numerically but would
			// be "10","2","9" as text. Horizontal charts sort by Count, largest first.
			if(!isHorizontal) {
				var isNumericBar = true;
				ColumnValuelist.ForEach(value =>
				{
					if(!double.TryParse(value.Tag, out double v))
						isNumericBar = false;
				});
				if(isNumericBar)
					sortedList = ColumnValuelist.OrderBy(o => double.Parse(o.Tag)).ToList();
				else {
					sortedList = ColumnValuelist.OrderBy(o => o.Tag).ToList();
					}
				}
			else {
				sortedList = ColumnValuelist.OrderByDescending(o => o.Count).ToList();
				}


			sortedList.ForEach(columnvalue =>
			{
				aGraphicObject.BarchartData.Labels.Add(columnvalue.Tag);
				// Each bar carries a view link with the column index and Tag value so clicking it
				// can open a detail view.
				var anItem = new AlfaBarchartItem(columnvalue.Count) { View = "View=GraphicView:AugmentedAIDetailsView&ColumnIndex=" + index + "&ColumnValue=" + columnvalue.Tag };
				aSerie.Items.Add(anItem);
			});

			aGraphicObject.Horizontal = isHorizontal;
			aGraphicObject.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Stacked;
			aGraphicObject.WriteValues = true;
			aGraphicObject.CumulativeValues = true;
			// "#0" writes value tags as whole numbers.
			aGraphicObject.ValueTagFormat = "#0";

			var txtAtts = (TextAttributes)aGraphicObject.Style.ValueTagsTextAttributes.Clone();
			aGraphicObject.Style.ValueTagsTextAttributes = txtAtts;

			aGraphicObject.GetColorMap();
			aGraphicObject.BarchartData.Series.Add(aSerie);

			return aGraphicObject;
		}

		#endregion

		#region Member variables.

		/// <summary>
		/// Cached report data; null forces a new query in OnGetData.
		/// </summary>
		AlfaDataSet dsJobSchedules;
		/// <summary>
		/// Job details from the last query's Tag, used by both graphic handlers to find a job by
		/// reference.
		/// </summary>
		List<JobScheduleInfo> jobSchedules = new List<JobScheduleInfo>();
		/// <summary>
		/// Event whose log OnGetLog should show next; Empty means nothing pending.
		/// </summary>
		AlfaReference evRef = AlfaReference.Empty;

		#endregion
		}
	}
