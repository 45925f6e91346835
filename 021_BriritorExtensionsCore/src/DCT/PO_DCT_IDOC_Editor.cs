/*
 * Shows a selectable IDOC directory tree and, when the dialog is confirmed, registers an export
 * event for the chosen folder. OnGetData loads the directory data set once and caches it in
 * dsIdoc. On later calls it keeps one row's "Select" value true by remembering the previous choice
 * in prevIdoc. OnExitView reads the selected row from the "PresentationIdoc" control, builds an
 * ADIF export event template from the "DCTExport" scheme and registers it against the view's base
 * reference.
 */
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;
using ITPlanSolution;

namespace Briritor.Extensions.Core.DCT;

/// <summary>
/// IDcoument presentation object handler. 
/// </summary>
[AlfaClass("EditorHandler")]
public class PO_DCT_IDOC_Editor:ArtifactEditorHandler
{
	/// <summary>
	/// Passed by ref to LoadDirectory, so the loader may change it, and any later load uses the new
	/// value.
	/// </summary>
	private int TreeLevel = 1;
	/// <summary>
	/// Reference of the row last kept selected; it starts empty, so the first selection clears
	/// nothing.
	/// </summary>
	private AlfaReference prevIdoc = AlfaReference.Empty;
	/// <summary>
	/// Cached directory data set; it stays null until the first load, and every later call reuses
	/// the same instance with its selection state.
	/// </summary>
	private AlfaDataSet dsIdoc;
	/// <summary>
	/// Represent initialization on open dialog.
	/// </summary>
	[AlfaMethod("EditorHandler", "OnEnterView")]
	public override void OnEnterView(IAlfaView aView)
	{
		base.OnEnterView(aView);
	}
		
	/// <summary>
	///  Represent getting data for presentation object.
	/// </summary>
	[AlfaMethod("EditorHandler", "OnGetPresentationData")]

	public void OnGetData(AlfaPresentationDataSet anObject)
	{
		string type = "IDOC Folder";
		AlfaDataSetRowArray rows = null;
		AlfaReference closestIdoc = null;
		if (dsIdoc != null)
		{
			AlfaValue value = AlfaValue.MakeValue(AlfaValueType.Boolean);
			value.Set(true);
			// Selected rows are checked before the set is handed back, so a newly ticked row
			// replaces the earlier one.
			rows = dsIdoc.FindRowsByValue("Select", value);
			if (rows != null && rows.Count > 1)
			{
				// With rows A (previous) and B selected, A's third value is set false and prevIdoc
				// becomes B. With several new rows, the last one not matching wins, and the others
				// keep their selection.
				foreach (var r in rows)
				{
					if (r.Reference.ToString().Equals(prevIdoc.ToString()))
					{
						r.Values[2].Set(false);
					}
					else
					{
						closestIdoc = r.Reference;
					}
				}

				prevIdoc = closestIdoc;
			}
			else if (rows != null && rows.Count == 1)
				prevIdoc = rows[0].Reference;
		}
		switch (type)
		{
			case "System Folder":
			case "System File":
				if (anObject.DataSet != null)
				{
					anObject.DataSet.Clear();
				}
				break;
			case "IDOC File":
				if (dsIdoc == null)
				{
					IDocManagerConfig cfg = new IDocManagerConfig(base.Cntx.ModelSource);
					cfg.Init();

					// The "JobSchedule" use case is passed to the loader when configured;
					// otherwise the directory loads without one.
					var usecase = cfg.UseCases.FirstOrDefault(s => s.Name.Equals("JobSchedule"));
					if (usecase == null)
						dsIdoc = JSDocManager_UI.LoadDirectory(base.Cntx, ref TreeLevel, true);
					else
						dsIdoc = JSDocManager_UI.LoadDirectory(base.Cntx, ref TreeLevel, true, usecase);
					anObject.DataSet = dsIdoc;
				}
				else
				{
					anObject.DataSet = dsIdoc;
				}
				break;
			case "IDOC Folder":
				if (dsIdoc == null)
				{
					IDocManagerConfig cfg = new IDocManagerConfig(base.Cntx.ModelSource);
					cfg.Init();

					var usecase = cfg.UseCases.FirstOrDefault(s => s.Name.Equals("JobSchedule"));
					// This is the same load as the "IDOC File" case, but it passes false instead
					// of true.
					if (usecase == null)
						dsIdoc = JSDocManager_UI.LoadDirectory(base.Cntx, ref TreeLevel, false);
					else
						dsIdoc = JSDocManager_UI.LoadDirectory(base.Cntx, ref TreeLevel, false, usecase);
					anObject.DataSet = dsIdoc;
				}
				else
				{
					anObject.DataSet = dsIdoc;
				}
				break;
			default:
				break;
		}
		anObject.MultiSelect = false;
	}

	/// <summary>
	/// Represent exiting presentation object.
	/// </summary>
	[AlfaMethod("EditorHandler", "OnExitView")]
	public override void OnExitView(IAlfaView aView, bool bRes)
	{
		// Nothing is registered when the dialog closes without confirmation.
		if (bRes)
		{
			base.OnExitView(aView, bRes);
			var po = (AlfaPresentationDataSet)aView.FindControl("PresentationIdoc").PresentationObject;

			AlfaValue value = AlfaValue.MakeValue(AlfaValueType.Boolean);
			value.Set(true);
			// With no data set or no selected row, refParam is null and FolderPath is left unset.
			AlfaDataSetRow row = po.DataSet?.FindRowByValue("Select", value);
			var refParam = row?.Reference;
			ADIF_Scheme scheme = ADIF_SchemeManager.ReadScheme(base.Cntx, "DCTExport");
			AEMF_AdifExportEventTemplate template = new AEMF_AdifExportEventTemplate();
			template.Scheme = scheme.Name;
			template.Name = scheme.Name;
			template.ConnectionType = AEMF_EventTemplate.ConnectionTypes.None;
			template.FinishingMode = AEMF_EventTemplate.FinishingModes.FinishAfterCallback;
			template.WithoutCommit = true;
			template.ExecuteImmediately = false;
			template.State = DefStates.Active;

			string reference = aView.BaseReference.ToString();

			if (!AlfaReference.IsNullOrEmpty(refParam))
			{
				template.FolderPath = base.Cntx.GetStrValue(refParam, "PATH");
			}
			var parameters = new Dictionary<string, string>()
			{
				{"@DCTReference", reference }
			};
			// The event carries the view's base reference as the "@DCTReference" parameter.
			base.Cntx.ModelSource.EventManager.RegisterEvent(template, aView.BaseReference, null, null, parameters, "", default, 0, default, "", "");
		}
	}
}
