/*
 * Builds the property-grid view of a REST call event template. The design template declares a
 * payload report, a list flag, a connection report and a completion event. The descriptor supplies
 * pick lists for these. Report names come from categories looked up once and cached, and
 * completion events are every event template except the one being edited. The connection selector
 * offers a single fixed connection id.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using PrideRen;
using AlfaCore.Events;
using System.Drawing.Design;
using AlfaCore;

namespace ZendeLin
{
	[AlfaClass("AlfaDesignTemplate")]
	public class AEMF_RESTCallEventDesignTemplate : AlfaCore.Events.EventDesignTemplate
	{
		[AlfaDMember("Report", "Report", Group = "JSON Request Payload", EditInExpand = ExpandEditModes.All, HasConverter = true)]
		public string report;

		[AlfaDMember("Is List", "IsList", Group = "JSON Request Payload", EditInExpand = ExpandEditModes.All)]
		public bool					bList;

		[AlfaDMember("Connection Report", "ConnectionReport", EditInExpand = ExpandEditModes.All, HasConverter = true)]
		public string				connReport;

		[AlfaDMember("Completion Event", "CompletionEvent", EditInExpand = ExpandEditModes.All, HasConverter = true)]
		public string				completeEvent;
	}

	public class AEMF_RESTCallEventDescriptor : AlfaCore.Events.EventDesignDescriptor
	{
		/// <summary>
		/// Cached report categories, filled on the first Report or ConnectionReport request and
		/// reused for the rest of this descriptor's life.
		/// </summary>
		AlfaStrArray cats;

		public AEMF_RESTCallEventDescriptor(IAlfaPropertyGrid aGrid, AEMF_RESTCallEventTemplate anObj)
		: base(aGrid, anObj, "REST API Event Template", "ZendeLin.AEMF_RESTCallEventDesignTemplate,ZendeLin", true, null)
		{

		}

		/// <summary>
		/// Checks whether the passed property has an associated collection.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			switch (md.Name)
			{
				case "Report":
				case "CompletionEvent":
				case "ConnectionReport":
					return true;
			}

			return base.HasMemberCollection(md);
		}

		/// <summary>
		/// Checks whether the collection associated with the passed property is an exclusive collection.
		/// </summary>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			// Report and ConnectionReport return false, so their lists are not marked exclusive.
			// CompletionEvent returns true, so its list is.
			switch (md.Name)
			{
				case "Report":
				case "ConnectionReport":
					return false;
				case "CompletionEvent":
					return true;
			}

			return base.IsMemberCollectionExclusive(md);
		}

		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			switch (md.Name)
			{
				case "Group":
					AlfaStrArray tmp = MS.EventManager.EventTemplates.GetAllGroups();
					// Here the empty entry is inserted before sorting, so its final place depends
					// on how the sort orders an empty string.
					tmp.Insert(0, "");
					tmp.Sort();
					return new StandardValuesCollection(tmp);
				case "Report":
				case "ConnectionReport":
					if (cats == null)
					{
						cats = MMUseCaseManager.GetCategories(ms, MMUseCaseManager.UseCases.Events, MMUseCaseManager.Scopes.Report);
					}

					AlfaStrArray reports = ms.ReportManager.Reports.GetReportNamesByCategories(cats);
					// Sorting before inserting keeps the empty entry first.
					reports.Sort();
					reports.Insert(0, "");
					return new StandardValuesCollection(reports);
				case "CompletionEvent":

					List<string> allEvents = new List<string>();

					try
					{
						// The edited template's own name is skipped, so an event cannot be chosen
						// as its own completion event. If enumeration throws, the names gathered
						// so far are kept and the error is ignored.
						ms.EventManager.EventTemplates.ForEach(new System.Action<AEMF_EventTemplate>((t) => { if (t.Name != ((AEMF_EventTemplate)this.baseObject).Name) allEvents.Add(t.Name); }));
					}
					catch { }

					// Sorted, then given an empty first entry, the same way as the report lists.
					allEvents.Sort();
					allEvents.Insert(0, "");

					return new StandardValuesCollection(allEvents);
			}

			return base.GetMemberCollection(md);
		}

		/// <summary>
		/// Returns a list of well-known objects id's.
		/// </summary>
		public override AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
		{
			switch ( pd.Name )
			{
				case "ConnectionSql":
					AlfaStrArray tmpObjects = new AlfaStrArray();
					tmpObjects.Add("GenericREST_DBConnection");
					return tmpObjects;
			}
			return null;
		}
	}
}
