/*
 * Builds navigation link strings for views, reports and HTML operations, and turns a presentation
 * event into a navigate action. Every link builder ends in GetLink, which hands its arguments to
 * AlfaHtmlOperation.CreateViewNavigationLink with a fixed null and true. The two view overloads
 * swallow any exception and return an empty string, while the report builder lets exceptions
 * propagate.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using System;

namespace PrideRen.Model
{
	internal static class ApplicationLinkFactory
	{
		public static string CreateViewNavigationLink(AlfaModelSource ms, AlfaActionInfo anInfo, string aGlobals)
		{
			string result = "";
			// Any exception from parsing or link creation is discarded, so callers get an empty
			// string rather than an error.
			try
			{
				(AlfaViewType linkTargetType, string linkTargerName) = AlfaObjectDef.ParseViewLink(anInfo.View);

				result = GetLink(ms, linkTargetType, linkTargerName, anInfo.Reference, anInfo.Parameters,
					anInfo.LocalVars, anInfo.ViewMode == AppViewMode.ReadOnly, aGlobals);
			}
			catch { }

			return result;
		}

		public static string CreateReportNavigationLink(AlfaModelSource ms, AlfaActionInfo anInfo, string aGlobalsGuid)
		{
			// The view text is read as '&'-separated key=value pairs. For example, "View=R1&Id=5"
			// yields report "R1" and local variable "@Id" = "5".
			AlfaStrArray anArr = new AlfaStrArray(anInfo.View, '&');
			string report = "";
			AlfaStrArray pars = new AlfaStrArray();
			for (int i = 0; i < anArr.Count; i++)
			{
				AlfaStrArray line = new AlfaStrArray(anArr[i], '=');
				// Entries that do not split into exactly two parts are ignored.
				if (line.Count == 2)
				{
					if (line[0].Equals("View", StringComparison.InvariantCultureIgnoreCase))
					{
						report = line[1];
					}

					else
					{
						pars.Add("@" + line[0] + "_del_" + line[1]);
						// This writes into the caller's AlfaActionInfo.LocalVars, so the parsed
						// values stay on that object after the call.
						anInfo.LocalVars.Add("@" + line[0], line[1]);
					}
				}
			}
			// Without a "View" key there is no target, so the result is an empty string.
			if (string.IsNullOrEmpty(report)) return string.Empty;
			(AlfaViewType linkTargetType, string linkTargerName) = AlfaObjectDef.ParseViewLink(report);

			return GetLink(ms, linkTargetType, linkTargerName, anInfo.Reference, anInfo.Parameters,
				anInfo.LocalVars, anInfo.ViewMode == AppViewMode.ReadOnly, aGlobalsGuid);
		}

		public static string CreateViewNavigationLink(AlfaModelSource ms, AlfaHtmlOperation operation, AlfaActionInfo anInfo = null)
		{
			string result = "";
			try
			{
				if (operation != null)
				{
					AlfaLocalVars localVars = null;
					if (anInfo != null)
						localVars = anInfo.LocalVars;

					// When there is no action info or no selected bookmark, AlfaReference.Empty is
					// passed instead of null.
					AlfaReference selectedBookmark = (anInfo != null) && (anInfo.SelectedBookmark != null)
						? anInfo.SelectedBookmark : AlfaReference.Empty;

					(AlfaViewType linkTargetType, string linkTargerName) = AlfaObjectDef.ParseViewLink(operation.GetNameForObjectView());

					// Links built from an operation are never read-only.
					result = GetLink(ms, linkTargetType, linkTargerName, new AlfaReference(operation.Target), operation.ContextArgs,
						localVars, bReadOnly: false, aBookmarkSel: selectedBookmark);
				}
			}
			catch
			{
			}
			return result;
		}

		public static string GetLink(AlfaModelSource ms, AlfaViewType linkTargetType, string linkTargerName, AlfaReference aRef = null,
			string parameters = "", AlfaLocalVars localVars = null, bool bReadOnly = false, string aGlobals = "", AlfaReference aBookmarkSel = null)
		{
			return AlfaHtmlOperation.CreateViewNavigationLink(ms, linkTargetType, linkTargerName, aRef, parameters, localVars, bReadOnly, aGlobals, null, true, aBookmarkSel);
		}

		public static string GetSolutionHtmlLink(PresentationEventType presEventType, AlfaModelSource ms, string linkTargerName, AlfaReference aRef)
		{
			return AlfaHtmlOperation.CreateNavigationLinkForSolutionHtml(ms, presEventType, linkTargerName, aRef);
		}

		public static PresentationEvent MakeNavigateToReferenceEvent(PresentationEvent ev, AlfaReference aRef, AlfaModelSource ms)
		{
			ev.Type = PresentationEventType.Action;
			ev.SubType = QuanoLix.ButtonOperation.Navigate;
			ev.SetEventTab((string)ev.EventPayload["keys"]);
			ev.ActionInfo = new AlfaActionInfo("Navigate", QuanoLix.ButtonOperation.Navigate);
			ev.ActionInfo.Reference = aRef;
			AlfaInstance instance = ms.GetInstance(aRef);
			if (instance == null)
				throw new QuanoLix.AlfaSolutionException(AlfaCore.Tr.Translate("Object not found."));
			// The view is looked up first by the instance's class-and-stereotype name. If that
			// gives nothing, it is looked up by the plain class name found through the reference's
			// ClassId.
			string linkTargetView = ms.Solution.GetClassNavigationViewLink(instance.ClassAndStereotypeName);
			if (linkTargetView.IsEmptyOrNull())
			{
				AlfaClass aClass = ms.FindClassById(ev.ActionInfo.Reference.ClassId);
				linkTargetView = ms.Solution.GetClassNavigationViewLink(aClass.Name);
			}
			// The call throws only when both lookups give nothing.
			if (string.IsNullOrEmpty(linkTargetView))
				throw new QuanoLix.AlfaSolutionException(AlfaCore.Tr.Translate("Object view not defined."));
			ev.ActionInfo.View = linkTargetView;
			return ev;
		}

	}
}
