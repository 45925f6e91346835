/*
 * Builds the data behind a table-of-contents control. It picks the selected top tab, counts data
 * quality errors, warnings and hints per property and per resolution view, and writes one row per
 * property tab into a new data set. The static helpers for embedded views share a
 * ViewHasBeenSubmitted flag kept on the hosting button's runtime options:
 * MarkEmbeddedViewSubmitted sets it, and the no-data text and the report-on-enter decision read
 * it.
 */
using System;
using System.ComponentModel.Design;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen.DataWorkbench;
using AlfaCore.DataWorkbench;
using ObdaLix;
using System.Text.Json;

using QuanoLix.Utilities;
using AlfaCore.DataQuality;
using AlfaCore.DataQualityRules;
using MibeNor;

namespace PrideRen
{
	/// <summary>
	/// Summary description for AlfaView.
	/// </summary>
	public partial class AlfaView : AlfaPresentationObject, IAlfaView
	{      
		#region Public Variables

		/// <summary>
		/// Translates a view entry type into the view type to open; Dashboard entries map to
		/// DashboardDesigner, and entry types not listed here have no mapping.
		/// </summary>
		private static readonly Dictionary<AlfaViewEntry.Types, AlfaViewType> _viewEntryTypeToViewTypeMap = new Dictionary<AlfaViewEntry.Types, AlfaViewType>()
		{
			{ AlfaViewEntry.Types.GraphicView, AlfaViewType.GraphicView },       // GraphicView -> GraphicView
			{ AlfaViewEntry.Types.Report, AlfaViewType.Report },     // Report -> Report
            { AlfaViewEntry.Types.ObjectView, AlfaViewType.ObjectView },             // ObjectView -> ObjectView
            { AlfaViewEntry.Types.Program, AlfaViewType.Program },   // Program -> Program
            { AlfaViewEntry.Types.Dashboard, AlfaViewType.DashboardDesigner },
		};

		#endregion

		#region Text-binding Variables

		public static String progPrefix = "AlfaProg?";     // text binding prefix
		private static String ErrorControlName = "BriritorErrorControl";
		/// <summary>
		/// Format arguments: {0} is returned as the CTRLID column, {1} is the object value, {2} is
		/// the indicator type and {3} is the table name; only rows with a null ASPECT are selected.
		/// </summary>
		private static readonly string _indSelectTemplate = "SELECT '{0}' CTRLID, IND.VALUE VALUE,IND.SEMANTICVALUE SEMVALUE FROM {3} IND WHERE OBJECT = '{1}' AND INDICATORTYPE = '{2}' AND ASPECT IS NULL";
		/// <summary>
		/// Same pattern for roles: {0} becomes CTRLID, {1} is the object and {2} is the role type,
		/// reading the RESPONSIBLE column from ROLE.
		/// </summary>
		private static readonly string _roleSelectTemplate = "SELECT '{0}' CTRLID, RESPONSIBLE FROM ROLE WHERE OBJECT = '{1}' AND ROLETYPE = '{2}'";
		private static AlfaValueType[] _extractableAsDatasetSelectedValueTypes = new AlfaValueType[]
		{
			AlfaValueType.String,
			AlfaValueType.Text,
			AlfaValueType.Integer,
			AlfaValueType.Real,
			AlfaValueType.Date,
			AlfaValueType.Boolean
		};
		#endregion

		#region Types
		#endregion

		#region Private, internal methods

		internal static PrideRen.DataWorkbench.AlfaDataWorkbench CreateDataWorkbench(AlfaCore.AlfaModelSource ms, DataWorkbenchDef wbDef, bool bEmbedded, string perspectiveName)
		{
			// The final constructor argument is always false for workbenches created through this
			// helper.
			return new PrideRen.DataWorkbench.AlfaDataWorkbench(ms, wbDef, bEmbedded, perspectiveName, false);
		}

		#endregion  

		#region Public methods

		/// <summary>
		/// Fills the table of contents control with the property tabs of the selected top tab
		/// and the number of data quality errors, warnings and hints found for each of them.
		/// </summary>
		private void GetTableOfContentControlData(AlfaControl aCtrl)
		{
			// The object view for the content area is preferred and the hosting content area is
			// the fallback; without either there is nothing to fill.
			AlfaObjectView _tabRoot = ObjectViewForContenArea;
			if (_tabRoot == null)
				_tabRoot = HostingContentArea;

			if (_tabRoot == null)
				return;

			int? selectedTabIndex = null;
			var topMenuItems = _tabRoot.ContentRoot.MenuItems;

			if (topMenuItems.Count == 0)
				return;

			var menuTabs = _tabRoot.TabRoot;
			// The selected top tab is the first top menu item whose button in TabRoot exists and
			// is marked Selected; a missing button counts as not selected, and if nothing is
			// selected the first item is used.
			for (int iTabIndex = 0, sizeTabItems = topMenuItems.Count; iTabIndex < sizeTabItems; iTabIndex++)
			{
				var topTabItem = topMenuItems[iTabIndex];
				if (menuTabs.FindButtonById(topTabItem.Id)?.Selected == true)
				{
					selectedTabIndex = iTabIndex;
					break;
				}
			}

			//none selected
			if (selectedTabIndex == null)
				selectedTabIndex = 0;

			var selectedTabItem = topMenuItems[selectedTabIndex.Value];
			if (selectedTabItem.MenuItems.Count == 0)
				return;

			// ViolatedDataQualityRules
			DataQuality violatedDataQualityRules = null;

			// Findings attached to the selected tab's content area info take precedence over the
			// root view's findings.
			if (selectedTabItem.OvRuntimeOptions().CAInfo != null && selectedTabItem.OvRuntimeOptions().CAInfo.ViolatedDataQualityRules != null)
			{
				violatedDataQualityRules = selectedTabItem.OvRuntimeOptions().CAInfo.ViolatedDataQualityRules;
			}

			if (violatedDataQualityRules == null)
				violatedDataQualityRules = _tabRoot.ViolatedDataQualityRules;

			//group & count (Errors|Warnings|Hints)
			var propMappingToCounts = new Dictionary<string, Tuple<int, int, int>>();
			
			if (violatedDataQualityRules != null)
			{
				// Each finding adds one to its severity count under "Property:" plus each target
				// property, and again under its ResolutionView string when it has one; a severity
				// other than the three leaves the counts unchanged, although the key still gets a
				// zero entry.
				foreach (var dataQualityFinding in violatedDataQualityRules.DataQualityFindings)
				{
					DataQualityRule dataQualityFindingRule = dataQualityFinding.DataQualityRule;
					DataQualityRulesManager.DataQualityRuleSeverity severity = DataQualityRulesManager.GetSeverityEnum(dataQualityFindingRule.Severity);

					var targetProps = dataQualityFindingRule.GetTargetProperties();
					foreach (var propertyPlusContext in targetProps)
					{

						string key = "Property:" + propertyPlusContext;
						Tuple<int, int, int> val;
						if (!propMappingToCounts.TryGetValue(key, out val))
						{
							val = new Tuple<int, int, int>(0, 0, 0);
							propMappingToCounts[key] = val;
						}

						switch (severity)
						{
							case DataQualityRulesManager.DataQualityRuleSeverity.Error:
								val = new Tuple<int, int, int>(val.Item1 + 1, val.Item2, val.Item3); 
								break;
							case DataQualityRulesManager.DataQualityRuleSeverity.Warning:
								val = new Tuple<int, int, int>(val.Item1, val.Item2 + 1, val.Item3);
								break;
							case DataQualityRulesManager.DataQualityRuleSeverity.Hint:
								val = new Tuple<int, int, int>(val.Item1, val.Item2, val.Item3 + 1);
								break;
						}

						propMappingToCounts[key] = val;
					}

					string resolutionView = dataQualityFindingRule.ResolutionView;
					if (!resolutionView.IsEmptyOrNull())
					{
						Tuple<int, int, int> val;
						if (!propMappingToCounts.TryGetValue(resolutionView, out val))
						{
							val = new Tuple<int, int, int>(0, 0, 0);
							propMappingToCounts[resolutionView] = val;
						}

						switch (severity)
						{
							case DataQualityRulesManager.DataQualityRuleSeverity.Error:
								val = new Tuple<int, int, int>(val.Item1 + 1, val.Item2, val.Item3);
								break;
							case DataQualityRulesManager.DataQualityRuleSeverity.Warning:
								val = new Tuple<int, int, int>(val.Item1, val.Item2 + 1, val.Item3);
								break;
							case DataQualityRulesManager.DataQualityRuleSeverity.Hint:
								val = new Tuple<int, int, int>(val.Item1, val.Item2, val.Item3 + 1);
								break;
						}

						propMappingToCounts[resolutionView] = val;
					}

				}
			}
			

			var tab = ms.Context.CreateDataSet();
			tab.AddColumn("Caption", AlfaValueType.String, false);
			tab.AddColumn("Id", AlfaValueType.String, false);
			tab.AddColumn("Error", AlfaValueType.Integer, false);
			tab.AddColumn("Warning", AlfaValueType.Integer, false);
			tab.AddColumn("Hint", AlfaValueType.Integer, false);

			// One row per property tab of the selected top tab, skipping the button named
			// RuntimeTableOfContent.
			for (var iPropItem = 0; iPropItem < selectedTabItem.MenuItems.Count; iPropItem++)
			{
				AlfaButton propItem = selectedTabItem.MenuItems[iPropItem];
				if (propItem.Name == "RuntimeTableOfContent")
					continue;

				ObjectViewRuntimeTagOptions propBtnTag = propItem.OvRuntimeOptions();

				AlfaViewEntry propBtnViewEntry = propBtnTag.ViewEntry;

				//count all
				var sumQualityCounts = new { Error = 0, Warning = 0, Hint = 0 };
				// A property grid sums the counts of every "Property" control in its view
				// definition, so a grid showing Street and City with 2 and 1 errors gets Error 3.
				// Any other entry is looked up under "Type:Name", such as "Report:Orders", which
				// only matches a finding whose ResolutionView is exactly that string.
				if (propBtnViewEntry.IsPropertyGrid && propBtnTag.ViewDef != null)
				{
					foreach (AlfaControlDef ctrlDef in propBtnTag.ViewDef.GetAllControls())
					{
						if (ctrlDef.SubType != "Property" || ctrlDef.PropertyName.IsEmptyOrNull())
							continue;

						string key = "Property:" + ctrlDef.PropertyName;
						Tuple<int, int, int> value;
						if (propMappingToCounts.TryGetValue(key, out value))
						{
							sumQualityCounts = new { Error = sumQualityCounts.Error + value.Item1, Warning = sumQualityCounts.Warning + value.Item2, Hint = sumQualityCounts.Hint + value.Item3 };
						}
					}
				}
				else
				{
					string key = propBtnViewEntry.Type.ToString() + ":" + propBtnViewEntry.Name;
					Tuple<int, int, int> value;
					if (propMappingToCounts.TryGetValue(key, out value))
					{
						sumQualityCounts = new { Error = sumQualityCounts.Error + value.Item1, Warning = sumQualityCounts.Warning + value.Item2, Hint = sumQualityCounts.Hint + value.Item3 };
					}
				}

				var row = tab.AddEmptyRow();
				tab.SetValue(row, "Caption", propItem.Caption);
				tab.SetValue(row, "Id", propBtnTag.PersistentNameForContentArea);

				// Zero counts are not written, so those cells stay unset rather than holding 0.
				if (sumQualityCounts.Error > 0)
					tab.SetValue(row, "Error", sumQualityCounts.Error);

				if (sumQualityCounts.Warning > 0)
					tab.SetValue(row, "Warning", sumQualityCounts.Warning);

				if (sumQualityCounts.Hint > 0)
					tab.SetValue(row, "Hint", sumQualityCounts.Hint);
			}

			aCtrl.DataSet = tab;
		}

		public void SetOptionalGuidedDataView(AlfaCore.AlfaInstance anInst)
		{
			// Null or temporary instances leave OptionalGuidedDataView as it was; otherwise it
			// becomes the solution's guided data view for the instance's class and stereotype, and
			// a missing one is stored as an empty string.
			if (anInst == null || anInst.IsTemp)
				return;

            string gdv = ms.Solution.GetClassGuidedDataView(anInst.ClassAndStereotypeName);
			if (!gdv.IsEmptyOrNull())
				OptionalGuidedDataView = gdv;
			else
				OptionalGuidedDataView = "";

		}

		#endregion
		#region User Control work

		/// <summary>
		/// Controls are grouped by reference equality of Parent, so the result includes aControl
		/// itself when GetAllControls returns it; for a control without a parent, the result is all
		/// parentless controls.
		/// </summary>
		public static List<AlfaControl> GetControlsSameSection(AlfaView aView, AlfaControl aControl)
		{
			List<AlfaControl> res = new List<AlfaControl>();
			if (aControl == null || aView == null) 
				return res;

			foreach (AlfaControl ctrl in aView.GetAllControls())
			{
				if (ctrl.Parent == aControl.Parent)
					res.Add(ctrl);
			}

			return res;
		}
		#endregion

		#region Hosting Users Control

		public static void MarkEmbeddedViewSubmitted(AlfaView aView)
		{
			// Views that are not hosted in a content-area button are left unmarked.
			if (aView.HostingContentAreaItemButton != null)
			{
				aView.HostingContentAreaItemButton.OvRuntimeOptions().ViewHasBeenSubmitted = true;
			}
		}

		public static bool HasEmbeddedViewBeenSubmitted(AlfaView aView)
		{
			// HostingContentAreaItemButton must be set before this is called, because it is read
			// here without a null check.
			return aView.HostingContentAreaItemButton.OvRuntimeOptions().ViewHasBeenSubmitted;
		}

		public static string GetNoDataToDisplayText(AlfaView aView)
		{
			AlfaUIControlTexts text = AlfaUIControlTexts.MsgDataUnavailableForDisplaying;
			if (aView.HostingContentArea != null)
			{
				// Only a hosted report view that does not execute on enter and has not yet been
				// submitted gets the prompt to run the report; every other case uses the
				// data-unavailable message. For a report view, ViewDef.OwnerTag must be an
				// AlfaReport for this cast.
				if (aView.IsReportView && !((AlfaReport)aView.ViewDef.OwnerTag).ExecuteOnEnter && !HasEmbeddedViewBeenSubmitted(aView))
				{
					text = AlfaUIControlTexts.MsgPressYesToExecuteReport;
				}
			}

			return AlfaCore.Tr.Translate(text.GetDescription());
		}

		public static bool ShallExecuteReportOnEnter(AlfaView aView, AlfaCore.AlfaReport aReport)
		{
			// Reports run on enter by default. Only a report that executes neither on enter nor
			// offline, in a view still in its Initial build state, waits: when hosted it runs once
			// the embedded view has been marked submitted, and when not hosted it does not run.
			bool shallExecuteOnEnter = true;
			//when embedded we display a question if the user wants to populate the report on enter
			if (!aReport.ExecuteOnEnter && !aReport.ExecuteOffline && aView.BuildState == AlfaViewBuildState.Initial)
			{
				shallExecuteOnEnter = aView.HostingContentArea != null ? HasEmbeddedViewBeenSubmitted(aView) : false;
			}



			return shallExecuteOnEnter;

		}

		#endregion

		#region Nested Type: ControlsRenderingMode

		public enum ControlsRenderingMode
		{
			Regular,
			Primary,
			Secondary
		}

		#endregion

		#region Nested Type: HostingContentAreaItemTypes
		public enum HostingContentAreaItemTypes
		{
			NotEmbedded,			// no embedding | no items displaying 
			GraphicView,			// diagram widget
			Workspace,				// properties group widget
			PropertyGroup,			// instance
			Error,					// library | application | ??? > for testing mode
			Widget,					// widget
			CategorizedVisualItem,	// group/widget, resp. workspace/properties group
			/// <summary>
			/// The first seven members take the values 0 to 6 implicitly; NotApplicableType is
			/// fixed at 8, so no member has the value 7.
			/// </summary>
			NotApplicableType = 8,
		}
		#endregion

		#region Nested Type: SplittedPanelControlSubtypes
		public static class SplittedPanelControlSubtypes
		{
			public const string Horisontal = "SplitHorisontally";
			public const string Vertical = "SplitVertically";

		}
		#endregion
	}

}
