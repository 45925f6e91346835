using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using PrideRen;
using MibeNor;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.XlsIO;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.XPath;

namespace ITPlanSolution {
	public partial class ArchitecturePlanManager {

		/// <summary>
		/// This method check the solapps dataset and adds information about invalid archtecture 
		/// plan objects to the provided dataset.
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="dsSolApps">Dataset with architecture plan objects to check.</param>
		/// <param name="dsTmp">Dataset that will be populated with an info row for each invalid architecture plan object.</param>
		/// <param name="aClassName">Regobj to check.</param>
		/// <param name="asisICTRes">References to valid as-is resources.</param>
		public static void CheckSolutionClassForCheckInReport(IAlfaContext aCntx, AlfaDataSet dsSolApps, AlfaDataSet dsTmp, string aClassName, AlfaRefArray asisICTRes) {
			// Each reported row gets "Name Version" in Category and the translated reason in
			// Comments. The row is always addressed as Count - 1, so the row just added must be
			// the last one.
			string s;
			// The class caption is looked up once and used in every message, so every message
			// names the class and never the single object.
			string labelNew = aCntx.GetClassCaption(aClassName);

			for (int i = 0; i < dsSolApps.Count; i++) {
				DateTime sDate = dsSolApps.GetDate(i, "StartDate");
				DateTime eDate = dsSolApps.GetDate(i, "EndDate");

				// Deleted rows only go through the end-date check. Missing start dates, base
				// object membership and unique keys are checked for live rows only.
				if (dsSolApps.GetBool(i, "Deleted")) {
					// In RetiredSolClasses.xml there's a trigger that sets the end date of a retired architecture plan object 
					// to current date at check-in. But if the user has checked out a retired object and then cancels the check-out 
					// the end date isn't set. Hence this check.
					if (eDate == DateTime.MinValue) {
						// Setting Tag to false marks the whole result as invalid. Nothing here
						// sets it back to true, so the caller has to initialise it before the
						// call.
						dsTmp.Tag = false;
						dsTmp.AddEmptyRow(dsSolApps[i].Reference).RowInfo = DSStyle.RedInfo;
						s = dsSolApps.GetCombinedString(i, "Name,Version", " ", true);
						dsTmp.SetValue(dsTmp.Count - 1, "Category", s);
						s = string.Format(SolTr.Translate("You must define an end date for the retired object {0}."), labelNew);
						dsTmp.SetValue(dsTmp.Count - 1, "Comments", s);
					}
				}
				else {
					// DateTime.MinValue is read as "no date". Either missing date gives one
					// combined row, not two separate rows.
					if (sDate == DateTime.MinValue || eDate == DateTime.MinValue) {
						dsTmp.Tag = false;
						dsTmp.AddEmptyRow(dsSolApps[i].Reference).RowInfo = DSStyle.RedInfo;
						s = dsSolApps.GetCombinedString(i, "Name,Version", " ", true);
						dsTmp.SetValue(dsTmp.Count - 1, "Category", s);
						s = string.Format(SolTr.Translate("Start and end dates must be defined for the planned object {0}."), labelNew);
						dsTmp.SetValue(dsTmp.Count - 1, "Comments", s);
					}

					#region Check if a new C-PA object's base object is in the project's as-is architecture. Since ICT resources 
					// exist in the C-PA too we are only interested in the resources in the as-is architecture.

					if (asisICTRes != null) {
						AlfaReference baseICTRes = dsSolApps.GetReference(i, "ICTObject");
						// A single object can produce several red rows, one for each failed check,
						// all keyed by the same reference.
						if (!baseICTRes.IsEmpty && !asisICTRes.Contains(baseICTRes)) {
							dsTmp.Tag = false;
							dsTmp.AddEmptyRow(dsSolApps[i].Reference).RowInfo = DSStyle.RedInfo;
							s = dsSolApps.GetCombinedString(i, "Name,Version", " ", true);
							dsTmp.SetValue(dsTmp.Count - 1, "Category", s);
							s = string.Format(SolTr.Translate("The ICT object referenced by the planned object {0} is not part of the project's as-is architecture. You must first add the ICT object to the project's as-is architecture."), labelNew);
							dsTmp.SetValue(dsTmp.Count - 1, "Comments", s);
						}
					}

					#endregion

					#region Check Unique Key

					// This is a nasty hack. We get invalid values for the unique key fields for rows that we create for
					// checked out objects that is currently being edited. This fixes this issue...
					bool isChecked = dsSolApps.GetBool(i, "Updating");
					AlfaReference baseRef = dsSolApps.GetReference(i, "Base");

					// Any exception from the key check is reported as a red row carrying the
					// exception message, so one bad row never stops the scan of the remaining
					// objects.
					try {
						// Rows for checked-out objects pass their Base reference, so the key check
						// has something to go on besides the values built for the row being
						// edited.
						if (isChecked) {
							CheckInventoryUniqueKey(aCntx, aClassName, dsSolApps[i].Reference, baseRef);
						}
						else {
							CheckInventoryUniqueKey(aCntx, aClassName, dsSolApps[i].Reference);
						}
					}
					catch (Exception e) {
						dsTmp.Tag = false;
						dsTmp.AddEmptyRow(dsSolApps[i].Reference).RowInfo = DSStyle.RedInfo;
						s = dsSolApps.GetCombinedString(i, "Name,Version", " ", true);
						dsTmp.SetValue(dsTmp.Count - 1, "Category", s);
						dsTmp.SetValue(dsTmp.Count - 1, "Comments", e.Message);
					}

					// Only checked-out rows can raise this warning. It leaves dsTmp.Tag untouched,
					// so the yellow row never blocks check-in on its own.
					if (isChecked && dsSolApps.GetBool(i, "Dirty")) {
						// An architecture plan object can be dirty while checked out. This happens when a checked out object
						// is one or more attributes like ICTObject where the referenced ICT object has been retired. This is a 
						// warning only. Hence the yellow color.
						dsTmp.AddEmptyRow(dsSolApps[i].Reference).RowInfo = DSStyle.YellowInfo;
						s = dsSolApps.GetCombinedString(i, "Name,Version", " ", true);
						dsTmp.SetValue(dsTmp.Count - 1, "Category", s);
						s = GetUpdateWarningMessage(aCntx, baseRef);
						dsTmp.SetValue(dsTmp.Count - 1, "Comments", s);
					}

					#endregion
				}
			}
		}

	}

}
