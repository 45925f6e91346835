/*
 * Drives a sub-view in which the user picks which content items appear on the selected page or
 * cockpit tab of a content area. OnEnterView takes the main presentation object from the view
 * globals, fills the type filter combo and sets up the list columns. OnGetListData then calls
 * GetDataSet, which lists the items already on the tab as checked rows; for pages it follows them
 * with sorted unchecked candidates, and each row's Tag holds its source object. OnSubmit hands the
 * edited rows to SubmitControls, which adds checked candidates, removes unchecked items, adjusts
 * the grid layout and saves the definition. SubmitControls and several helpers read the caches and
 * the ct table that GetDataSet fills, so a list build has to run before a submit.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.ContentArea;
using AlfaCore;
using AlfaCore.ContentAreaRepository;
using AlfaCore.DataWorkbench;
using AlfaCore.DataWorkbench.DataWorkbenchCard;
using Microsoft.Extensions.DependencyInjection;
using PrideRen.DataWorkbench;
using QuanoLix.Widgets;

namespace PrideRen
{
	/// <summary>
	/// Registered as a view handler, so its methods tagged with AlfaMethod are the entry points for
	/// entering the view, requesting list data and clicking the button. The fields below carry
	/// state from one call to the next.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class ContentAreaAddContentSubViewHandler : AlfaExecutable
	{
		/// <summary>
		/// Filter combo found in OnEnterView. GetDataSet reads the first value of its selected row
		/// to decide which entry types to list. If the control is missing or nothing is selected,
		/// every type is listed.
		/// </summary>
		private AlfaControl cboControl;

		/// <summary>
		/// Grid width given to repository items, indicators and evaluations when SubmitControls
		/// adds them.
		/// </summary>
		private int contentRepoEntryWidth = 6;

		/// <summary>
		/// Grid height given to added repository items. Data workbench entries whose current
		/// visualization is a card get 3 instead.
		/// </summary>
		private int contentRepoEntryHeight = 6;

		/// <summary>
		/// Column names of the list data set. GetDataSet and SetupListDef spell the same names out
		/// as literals, so a rename has to be made in all three places.
		/// </summary>
		internal static class ColNames
		{
			internal const string ItemName = "ItemName";
			internal const string ItemType = "ItemType";
			internal const string Hint = "Hint";
			internal const string Selected = "Selected";
			internal const string Picture = "Picture";
		}

		/// <summary>
		/// Keys for the icon lookup. GetIcon parses type names into this enum, so a view entry
		/// type, visualization type or report template gets its own icon only when its string
		/// equals a member name exactly. Enum.TryParse is case-sensitive here and also accepts
		/// numeric strings.
		/// </summary>
		internal enum ListIconTypes
		{
			Default,
			Report,
			GraphicView,
			DataWorkbench,
			Indicator,
			Evaluation,
			PropertyGroup,
			ContentArea,
			PortfolioReport,
			Card,
			Gantt,
			Kanban,
			DataQuality,
			DataSet,
			BarChart,
			LineChart,
			PieChart,
			RadarChart,
			AreaChart,
			DoughnutChart,
			WaterFallChart,
			SplineAreaChart,
			SplineChart
		}

		/// <summary>
		/// CSS icon classes for each enum member, shared by all instances. Every member has an
		/// entry, and several map to the same generic visualize icon.
		/// </summary>
		private static Dictionary<ListIconTypes, string> listIconHash = new Dictionary<ListIconTypes, string>
	{
		{
			ListIconTypes.Default,
			"torlafen torlafen-icon-visualize"
		},
		{
			ListIconTypes.Report,
			"torlafen torlafen-icon-visualize"
		},
		{
			ListIconTypes.GraphicView,
			"torlafen torlafen-icon-visualize"
		},
		{
			ListIconTypes.Indicator,
			"torlafen torlafen-icon-card-visualization"
		},
		{
			ListIconTypes.Evaluation,
			"torlafen torlafen-icon-card-visualization"
		},
		{
			ListIconTypes.DataWorkbench,
			"torlafen torlafen-icon-visualize"
		},
		{
			ListIconTypes.PropertyGroup,
			"torlafen torlafen-icon-visualize"
		},
		{
			ListIconTypes.ContentArea,
			"torlafen torlafen-icon-visualize"
		},
		{
			ListIconTypes.Gantt,
			"torlafen torlafen-icon-gantt-chart"
		},
		{
			ListIconTypes.PortfolioReport,
			"torlafen torlafen-icon-portfolio-chart"
		},
		{
			ListIconTypes.Card,
			"torlafen torlafen-icon-card-visualization"
		},
		{
			ListIconTypes.Kanban,
			"torlafen torlafen-icon-matrix-visualization"
		},
		{
			ListIconTypes.DataQuality,
			"torlafen torlafen-icon-data-quality"
		},
		{
			ListIconTypes.DataSet,
			"torlafen torlafen-icon-data-table"
		},
		{
			ListIconTypes.BarChart,
			"torlafen torlafen-icon-bar-chart"
		},
		{
			ListIconTypes.LineChart,
			"torlafen torlafen-icon-line-chart"
		},
		{
			ListIconTypes.PieChart,
			"torlafen torlafen-icon-pie-chart"
		},
		{
			ListIconTypes.RadarChart,
			"torlafen torlafen-icon-radar-chart"
		},
		{
			ListIconTypes.AreaChart,
			"torlafen torlafen-icon-area-chart"
		},
		{
			ListIconTypes.DoughnutChart,
			"torlafen torlafen-icon-donut-chart"
		},
		{
			ListIconTypes.WaterFallChart,
			"torlafen torlafen-icon-waterfall-chart"
		},
		{
			ListIconTypes.SplineAreaChart,
			"torlafen torlafen-icon-area-chart"
		},
		{
			ListIconTypes.SplineChart,
			"torlafen torlafen-icon-spline-chart"
		}
	};

		/// <summary>
		/// Repository table that GetDataSet recreates on each build. SubmitControls uses it to
		/// instantiate repository views and GetMainDataWorkbenchUsageCurrentUser uses it as a
		/// fallback lookup, so both need a prior GetDataSet call.
		/// </summary>
		private AlfaCore.ContentAreaRepository.ViewConfigurationTable ct;

		/// <summary>
		/// Repository items read for the current user by ReadRepositoryItemsForAddSubView.
		/// GetDataSet also appends them to contentPageEntries, so they are searched in both lists.
		/// </summary>
		private List<ContRepoViewEntry> configEntries = new List<ContRepoViewEntry>();

		/// <summary>
		/// Instantiated repository items plus configEntries, rebuilt on every GetDataSet call.
		/// Callers search it by name, type and config name to find the stored view config and
		/// presentation config for a page entry.
		/// </summary>
		private List<ContRepoViewEntry> contentPageEntries = new List<ContRepoViewEntry>();

		/// <summary>
		/// Main data workbench usages of the current user. They are loaded only while the field is
		/// null, so they survive later list refreshes. A match here overrides PresObjConfig when an
		/// entry is added.
		/// </summary>
		private List<ContRepoViewEntry> mainDwbEntries;

		/// <summary>
		/// Entries of contentPageEntries that are of type My and marked IsParentRepItem. Instances
		/// point back to them through ParentRepItem.
		/// </summary>
		private List<ContRepoViewEntry> dwPrototypes;

		/// <summary>
		/// The other My entries of contentPageEntries, those not marked IsParentRepItem.
		/// GetEntryCaption and the candidate section search them by config name.
		/// </summary>
		private List<ContRepoViewEntry> dwSubitemUsages;

		/// <summary>
		/// Filled the first time the Indicator type is requested and never reset. The class context
		/// of that first build therefore applies to later builds of the same handler.
		/// </summary>
		private List<NamedTObject<IndicatorType>> allIndicators;

		/// <summary>
		/// Filled the first time the Evaluation type is requested and never reset, in the same way
		/// as allIndicators.
		/// </summary>
		private List<NamedTObject<EvaluationType>> allEvaluationTypes;

		/// <summary>
		/// Presentation object taken from the view globals in OnEnterView. GetDataSet,
		/// SubmitControls and isBaseObjectDWB reach the object view and selected tab through it.
		/// </summary>
		private AlfaPresentationObject mainPo;

		/// <summary>
		/// Copy of the first data set built after entry or after a submit. Both submit paths set it
		/// back to null, so the next build records a fresh copy.
		/// </summary>
		private AlfaDataSet initialDataSet;

		/// <summary>
		/// Created in OnEnterView and passed to GetIndicators. EvaluationsToAdd uses its own local
		/// instance of the same type instead.
		/// </summary>
		private EvaluationManager em;

		/// <summary>
		/// Returns the icon class for a type name, or the Default icon when the name is null or
		/// empty, does not parse, or has no entry. Example: "PieChart" gives the pie chart icon,
		/// while "Page" does not parse and gives the Default icon.
		/// </summary>
		private string GetIcon(string aType)
		{
			if (!string.IsNullOrEmpty(aType) && Enum.TryParse<ListIconTypes>(aType, out var result) && listIconHash.TryGetValue(result, out var value))
			{
				return value;
			}
			return listIconHash[ListIconTypes.Default];
		}

		/// <summary>
		/// Decides whether an added entry is flagged IsContentRepositoryItem. It returns true when
		/// the entry is already a repository or system repository item, or when it has any config
		/// name. It returns false for null and for plain entries without a config name.
		/// </summary>
		public bool FromContentRepository(AlfaViewEntry entry)
		{
			if (entry == null)
			{
				return false;
			}
			if (entry.IsContentRepositoryItem)
			{
				return true;
			}
			if (entry.IsSystemRepoItem)
			{
				return true;
			}
			if (entry.Type == AlfaViewEntry.Types.My && !string.IsNullOrEmpty(entry.ConfigName))
			{
				return true;
			}
			if (!string.IsNullOrEmpty(entry.ConfigName))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Applies the list to a cockpit tab. Only unchecked rows have an effect: their control is
		/// removed from the cockpit's view definition, and checked rows add nothing. After the loop
		/// the object view definition is saved and initialDataSet is cleared. Any exception ends
		/// the method quietly, and nothing is saved if it happens before the save call.
		/// </summary>
		public void SubmitCockpitControls(IAlfaView aView, AlfaDataSet ds, IAlfaControl aControl, AlfaObjectCockpitDef cockpitDefEntry)
		{
			try
			{
				AlfaObjectViewDef objectViewDef = mainPo.View.ObjectView.ObjectViewDef;
				CA_CustomizationManager requiredService = base.Cntx.ModelSource.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
				// Only Presentation/View controls can be removed. These are the same controls
				// GetDataSet lists for a cockpit, so the row Tags and this array refer to the same
				// kind of definition.
				AlfaControlDef[] array = cockpitDefEntry.ViewDef.GetAllControls().Cast<AlfaControlDef>().Where(delegate(AlfaControlDef c)
				{
					return c.Type == "Presentation" && c.SubType == "View";
				})
					.ToArray();
				_ = base.Cntx.ModelSource.ViewManager.ObjectViews.FindByName(((AlfaObjectDef)objectViewDef).Name).Cockpits.Find((AlfaObjectCockpitDef c) => c.Name == cockpitDefEntry.Name);
				for (int i = 0; i < ds.Count; i++)
				{
					bool cockpitControl = ds.GetBool(i, "Selected");
					// GetDataSet puts an AlfaControlDef in the Tag of cockpit rows. Rows with any
					// other Tag are skipped.
					if (!(ds[i].Tag is AlfaControlDef alfaControlDef))
					{
						continue;
					}
					// Matches by control name and takes the first hit. A row whose control is no
					// longer in the cockpit gives -1 and is left alone.
					int num = array.ToList().FindIndex((AlfaControlDef c) => ((AlfaObjectDef)c).Name == ((AlfaObjectDef)alfaControlDef).Name);
					AlfaControlDef alfaControlDef2 = null;
					if (num >= 0)
					{
						alfaControlDef2 = array[num];
					}
					if (!cockpitControl && alfaControlDef2 != null)
					{
						cockpitDefEntry.ViewDef.Controls.TryRemoveControlDef(alfaControlDef2);
					}
				}
				requiredService.SaveObjectDefinition(objectViewDef, mainPo.View.ObjectView);
				initialDataSet = null;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Keeps the page's grid layout dictionary in step with its sub entries. Adding places the
		/// item at a new position, and removing deletes its key. Both build the key the same way,
		/// so a removal finds the key an earlier add created. A null layout makes the method do
		/// nothing, and exceptions are logged rather than thrown.
		/// </summary>
		private void AdaptLayout(ref ContPageLayout currentButtonLayout, bool bIsAdd, AlfaViewEntry entry, string ovDefName, string pageButtonName, NamedTObject<IndicatorType> indType = null, AlfaViewEntryArray oldEntries = null)
		{
			try
			{
				if (currentButtonLayout == null)
				{
					return;
				}
				string newItemName = "";
				string itemName = "";
				string text = "";
				AlfaViewEntry.Types types = AlfaViewEntry.Types.Page;
				if (!bIsAdd)
				{
					// For indicator rows the key uses the evaluation type name as item name and
					// Indicator as type, so it matches the key that was built when the indicator
					// entry was added.
					if (indType != null)
					{
						itemName = indType.Object.EvaluationType.Name;
						types = AlfaViewEntry.Types.Indicator;
					}
					else
					{
						itemName = entry.Name;
						types = entry.Type;
						if (!string.IsNullOrEmpty(entry.ConfigName) && entry.Type != AlfaViewEntry.Types.Indicator)
						{
							// A config name adds a digit-free SHA-1 suffix to the key. Two items
							// with the same name but different configs therefore get separate
							// layout keys. Indicators never get this suffix.
							text = "__" + QuanoLix.Utils.GetSha1Hash(entry.ConfigName).EnsureHashNoDigits();
						}
					}
					// Key layout is ovDef + "__Page_" + page + suffix + "__" + type + "_" + name,
					// then made a valid id. Example: "CA", page "P1", type Report, name "R1", no
					// config gives "CA__Page_P1__Report_R1" before EnsureValidId.
					newItemName = ovDefName + "__Page_" + pageButtonName + text + "__" + types.ToString() + "_" + itemName;
					newItemName = newItemName.EnsureValidId();
					currentButtonLayout.Remove(newItemName);
					return;
				}
				itemName = entry.Name;
				if (!string.IsNullOrEmpty(entry.ConfigName) && entry.Type != AlfaViewEntry.Types.Indicator)
				{
					text = "__" + QuanoLix.Utils.GetSha1Hash(entry.ConfigName).EnsureHashNoDigits();
				}
				newItemName = ovDefName + "__Page_" + pageButtonName + text + "__" + entry.Type.ToString() + "_" + itemName;
				newItemName = newItemName.EnsureValidId();
				int num = -1;
				// Finds the lowest-starting row (largest GsY) and the tallest item. The height
				// starts from the new entry's own height, so the result is never smaller than it.
				Dictionary<string, ContItemLayout>.Enumerator enumerator = currentButtonLayout.GetEnumerator();
				int gsHeight = entry.Height;
				while (enumerator.MoveNext())
				{
					if (enumerator.Current.Value.GsY > num)
					{
						num = enumerator.Current.Value.GsY;
					}
					if (enumerator.Current.Value.GsHeight > gsHeight)
					{
						gsHeight = enumerator.Current.Value.GsHeight;
					}
				}
				ContItemLayout contItemLayout = new ContItemLayout();
				contItemLayout.GsHeight = entry.Height;
				contItemLayout.GsWidth = entry.Width;
				// Places the item below everything found, at column 0. Example: items at GsY 0
				// with height 4 and GsY 4 with height 6, and a new entry of height 6, give num 4
				// and gsHeight 6, so GsY is 11. An empty layout gives -1 + 6 + 1 = 6.
				contItemLayout.GsY = num + gsHeight + 1;
				contItemLayout.GsX = 0;
				// If the key already exists, its position is kept and not overwritten.
				if (!currentButtonLayout.ContainsKey(newItemName))
				{
					currentButtonLayout.Add(newItemName, contItemLayout);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Csm, ex.Message, ex, bCritical: false, "AdaptLayout", "C:\\a\\1\\s\\Core\\PrideRen\\SubViews\\ContentAreaAddContentSubView.cs", 375);
			}
		}

		/// <summary>
		/// Writes the edited list back to the selected tab. Cockpit tabs go to
		/// SubmitCockpitControls. Page tabs are changed row by row according to each Selected flag
		/// and the object type in its Tag. At the end the definition is saved, and the layout too
		/// if the page has one. Any exception stops the method without a save.
		/// </summary>
		public void SubmitControls(IAlfaView aView, AlfaDataSet ds, IAlfaControl aControl)
		{
			try
			{
				AlfaObjectViewDef objectViewDef = mainPo.View.ObjectView.ObjectViewDef;
				AlfaViewEntry alfaViewEntry = null;
				AlfaObjectCockpitDef alfaObjectCockpitDef = null;
				AlfaButton selectedTabButton = mainPo.View.ObjectView.GetSelectedTabButton();
				if (selectedTabButton != null)
				{
					ObjectViewRuntimeTagOptions objectViewRuntimeTagOptions = selectedTabButton.OvRuntimeOptions();
					alfaViewEntry = objectViewRuntimeTagOptions?.ViewEntry;
					alfaObjectCockpitDef = objectViewRuntimeTagOptions?.Cockpit;
				}
				// A tab that is neither a page entry nor a cockpit leaves nothing to apply.
				if (alfaViewEntry == null && alfaObjectCockpitDef == null)
				{
					return;
				}
				if (alfaObjectCockpitDef != null)
				{
					SubmitCockpitControls(aView, ds, aControl, alfaObjectCockpitDef);
					return;
				}
				CA_CustomizationManager requiredService = base.Cntx.ModelSource.ServiceProvider.GetRequiredService<CA_CustomizationManager>();
				ContPageLayout contPageLayout = null;
				CALayout cALayout = requiredService.GetLayout(mainPo.View.ObjectView);
				// The layout is keyed by the tab button name. When it has no entry for this tab,
				// contPageLayout stays null, AdaptLayout returns at once, and no layout is saved.
				if (cALayout != null && cALayout.Any() && cALayout.ContainsKey(selectedTabButton.Name))
				{
					contPageLayout = cALayout[selectedTabButton.Name];
				}
				AlfaViewEntryArray alfaViewEntryArray = new AlfaViewEntryArray();
				AlfaViewEntryArray subEntries = alfaViewEntry.SubEntries;
				// Set when anything is added. It controls the ItemsAddedFlag global after the
				// loop.
				bool flag = false;
				for (int i = 0; i < ds.Count; i++)
				{
					bool check = ds.GetBool(i, "Selected");
					NamedTObject<IndicatorType> item = null;
					NamedTObject<EvaluationType> item2 = null;
					AlfaViewEntry alfaViewEntry2 = ds[i].Tag as AlfaViewEntry;
					// The casts run in order, and item and item2 are assigned only when the
					// earlier casts failed. Rows whose Tag is none of the three types, such as
					// cockpit control definitions, are skipped.
					if (alfaViewEntry2 == null && (item = ds[i].Tag as NamedTObject<IndicatorType>) == null && (item2 = ds[i].Tag as NamedTObject<EvaluationType>) == null)
					{
						continue;
					}
					// Checked rows are additions. Rows that were already on the page come back
					// checked, and the duplicate test below turns them into no-ops.
					if (check)
					{
						if (alfaViewEntry2 != null)
						{
							// Looks up the stored repository item and the main workbench usage by
							// the same identity (name, type, config name), to carry their
							// configuration over to the new entry.
							ContRepoViewEntry originalContentItem = contentPageEntries.Find((ContRepoViewEntry e) => e.Name == alfaViewEntry2.Name && e.Type == alfaViewEntry2.Type && e.ConfigName == alfaViewEntry2.ConfigName);
							ContRepoViewEntry contRepoViewEntry = mainDwbEntries.Find((ContRepoViewEntry e) => e.Name == alfaViewEntry2.Name && e.Type == alfaViewEntry2.Type && e.ConfigName == alfaViewEntry2.ConfigName);
							// An entry already on the page with the same name, type and config
							// name is not added again. Re-submitting an unchanged list therefore
							// adds nothing.
							if (subEntries.Where((AlfaViewEntry e) => e.Name == alfaViewEntry2.Name && e.Type == alfaViewEntry2.Type && e.ConfigName == alfaViewEntry2.ConfigName).Any())
							{
								continue;
							}
							ContRepoViewEntry contRepoViewEntry2 = new ContRepoViewEntry(alfaViewEntry2);
							if (FromContentRepository(alfaViewEntry2))
							{
								((AlfaViewEntry)contRepoViewEntry2).IsContentRepositoryItem = true;
							}
							// The content item supplies the view config reference and presentation
							// config. A main workbench usage found afterwards overrides the
							// presentation config.
							if (originalContentItem != null)
							{
								contRepoViewEntry2.ViewConfigRef = originalContentItem.ViewConfigRef;
								contRepoViewEntry2.PresObjConfig = originalContentItem.PresObjConfig;
							}
							if (contRepoViewEntry != null)
							{
								contRepoViewEntry2.PresObjConfig = contRepoViewEntry.PresObjConfig;
							}
							bool flag2 = false;
							// Repository items are instantiated through ct and get the default 6x6
							// size. For My entries the current visualization type is checked as
							// well, because cards get a shorter height below.
							if (((AlfaViewEntry)contRepoViewEntry2).IsContentRepositoryItem)
							{
								if (((AlfaViewEntry)contRepoViewEntry2).Type == AlfaViewEntry.Types.My)
								{
									ct.InstantiateRepositoryView(contRepoViewEntry2);
									flag2 = DataWorkbenchConfig.GetCurrentVisualizationType(contRepoViewEntry2.PresObjConfig) == DataWorkbenchConfig.DataWorkbenchVisualizationTypes.Card;
								}
								else
								{
									ct.InstantiateRepositoryView(contRepoViewEntry2);
								}
								((AlfaViewEntry)contRepoViewEntry2).Width = contentRepoEntryWidth;
								((AlfaViewEntry)contRepoViewEntry2).Height = contentRepoEntryHeight;
							}
							// Card data workbenches keep the default width but are given height 3.
							if (flag2)
							{
								((AlfaViewEntry)contRepoViewEntry2).Width = contentRepoEntryWidth;
								((AlfaViewEntry)contRepoViewEntry2).Height = 3;
							}
							// Views are collected and appended only after the loop, so the
							// duplicate test above compares against the entries that were on the
							// page before this submit.
							alfaViewEntryArray.Add(contRepoViewEntry2);
							flag = true;
							AdaptLayout(ref contPageLayout, bIsAdd: true, contRepoViewEntry2, ((AlfaObjectDef)objectViewDef).Name, selectedTabButton.Name);
							continue;
						}
						if (item != null)
						{
							// The entry is created through a new, separate array and then added to
							// the page's sub entries directly. It takes the evaluation type's
							// invariant name as Parameter, which is what removal and
							// CheckMetaModelObjectExists match on.
							AlfaViewEntry alfaViewEntry3 = new AlfaViewEntryArray().AddIndicator(item.Object.NameInvariant);
							subEntries.Add(alfaViewEntry3);
							alfaViewEntry3.Width = contentRepoEntryWidth;
							alfaViewEntry3.Parameter = item.Object.EvaluationType.NameInvariant;
							alfaViewEntry3.IsContentRepositoryItem = true;
							AdaptLayout(ref contPageLayout, bIsAdd: true, alfaViewEntry3, ((AlfaObjectDef)objectViewDef).Name, selectedTabButton.Name);
							flag = true;
							continue;
						}
						if (item2 != null)
						{
							// Evaluations are added in the same way as indicators, but without a
							// Parameter. Only unlisted candidates carry a NamedTObject Tag,
							// because evaluations already on the page come back tagged with their
							// view entry.
							AlfaViewEntry alfaViewEntry4 = new AlfaViewEntryArray().AddEvaluation(item2.Object.NameInvariant);
							subEntries.Add(alfaViewEntry4);
							alfaViewEntry4.Width = contentRepoEntryWidth;
							alfaViewEntry4.IsContentRepositoryItem = true;
							AdaptLayout(ref contPageLayout, bIsAdd: true, alfaViewEntry4, ((AlfaObjectDef)objectViewDef).Name, selectedTabButton.Name);
							flag = true;
						}
					}
					else
					{
						if (alfaViewEntry2 != null)
						{
							// The count taken before the removal shows whether anything was
							// actually removed. The layout is touched only in that case.
							int num = subEntries.Count;
							// Indicators and evaluations are identified by name plus parameter.
							// All other types are identified by name plus config name, together
							// with the two repository flags.
							if (alfaViewEntry2.Type == AlfaViewEntry.Types.Indicator || alfaViewEntry2.Type == AlfaViewEntry.Types.Evaluation)
							{
								subEntries.RemoveByNameAndParameter(alfaViewEntry2.Type, alfaViewEntry2.Name, alfaViewEntry2.Parameter, alfaViewEntry2.IsContentRepositoryItem, alfaViewEntry2.IsSystemRepoItem);
							}
							else
							{
								subEntries.RemoveByNameAndConfigName(alfaViewEntry2.Type, alfaViewEntry2.Name, alfaViewEntry2.ConfigName, alfaViewEntry2.IsContentRepositoryItem, alfaViewEntry2.IsSystemRepoItem);
							}
							if (num > subEntries.Count)
							{
								AdaptLayout(ref contPageLayout, bIsAdd: false, alfaViewEntry2, ((AlfaObjectDef)objectViewDef).Name, selectedTabButton.Name, null, subEntries);
							}
							// For My entries the data workbench subitem usage with this config
							// name is deleted whether or not the removal above matched an entry.
							if (alfaViewEntry2.Type == AlfaViewEntry.Types.My)
							{
								string configName = alfaViewEntry2.ConfigName;
								AlfaModelSource cntx = base.Cntx.ModelSource;
								AlfaStrArray alfaStrArray = new AlfaStrArray();
								alfaStrArray.Add(configName);
								AlfaCore.ContentAreaRepository.ViewConfigurationTable.DeleteDWBSubitemUsage(cntx, alfaStrArray);
							}
							continue;
						}
						if (item != null)
						{
							int num2 = subEntries.Count;
							subEntries.RemoveByNameAndParameter(AlfaViewEntry.Types.Indicator, item.Object.Name, item.Object.EvaluationType.Name, isContentRepositoryItem: false, isSystemRepoItem: false);
							if (num2 > subEntries.Count)
							{
								AdaptLayout(ref contPageLayout, bIsAdd: false, alfaViewEntry2, ((AlfaObjectDef)objectViewDef).Name, selectedTabButton.Name, item);
							}
							continue;
						}
						if (item2 != null)
						{
							int num3 = subEntries.Count;
							subEntries.RemoveByNameAndParameter(AlfaViewEntry.Types.Evaluation, item2.Object.Name, "", isContentRepositoryItem: false, isSystemRepoItem: false);
							if (num3 > subEntries.Count)
							{
								AdaptLayout(ref contPageLayout, bIsAdd: false, alfaViewEntry2, ((AlfaObjectDef)objectViewDef).Name, selectedTabButton.Name, item);
							}
						}
						continue;
					}
				}
				if (alfaViewEntryArray.Count > 0)
				{
					// Views collected in the loop are appended in row order after the page's
					// existing entries.
					subEntries.AddRange(alfaViewEntryArray);
				}
				if (flag)
				{
					// The global is only ever set to true here. It reports to the caller that at
					// least one item was added during the sub-view's life.
					aView.Globals[ContentAreaAddContentSubView.ItemsAddedFlag] = true;
				}
				alfaViewEntry.SubEntries = subEntries;
				// The version is updated before saving the definition, and the layout is saved
				// only when this page had one.
				objectViewDef.UpdateLastUpdateVersion();
				requiredService.SaveObjectDefinition(objectViewDef, mainPo.View.ObjectView);
				if (contPageLayout != null)
				{
					requiredService.SaveLayout(mainPo.View.ObjectView, cALayout);
				}
				// Clearing the copy makes the next GetDataSet record the post-submit state.
				initialDataSet = null;
			}
			catch (Exception)
			{
			}
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetListData(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Rebuilds the whole list on every request, which also refreshes the repository caches
			// and ct.
			aCtrl.DataSet = GetDataSet();
		}

		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			// Must run before any list build, since GetDataSet and the submit paths rely on mainPo
			// and em.
			em = new EvaluationManager(base.Cntx);
			mainPo = (AlfaPresentationObject)aView.Globals[AlfaPresentationObjectSubView.GlobalVarsObjectKey];
			if (mainPo == null)
			{
				// Without a presentation object the combo and list setup are skipped as well.
				return;
			}
			_ = (string)mainPo.Globals["StructureOperation"];
			// An exception while reading these references is recorded in the view's ErrorState
			// instead of ending the view entry.
			try
			{
				_ = aView.BaseReference;
				if (mainPo.Globals[ContentAreaAddContentSubView.ObjConfInst] != null)
				{
					_ = ((AlfaInstance)mainPo.Globals[ContentAreaAddContentSubView.ObjConfInst]).Reference;
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
			// Fills the filter combo with All (preselected), My, Indicator, Report, PropertyGroup
			// and ObjectView. The datum of each value is the enum name that GetDataSet compares
			// against. "All" matches none of those names, so it leads to the full type list.
			cboControl = aView.FindControl(ContentAreaAddContentSubView.CboControlName) as AlfaControl;
			if (cboControl != null)
			{
				AlfaDataSet alfaDataSet = new AlfaDataSet();
				alfaDataSet.AddColumn("Name", AlfaValueType.String, bAsSort: true);
				alfaDataSet.AddEmptyRow();
				alfaDataSet.PutValue(alfaDataSet.Count - 1, "Name", new AlfaStrValue(AlfaUIControlTexts.All.ToString(), Tr.Translate(AlfaUIControlTexts.All.GetDescription())));
				alfaDataSet[alfaDataSet.Count - 1].IsSelected = true;
				alfaDataSet.AddEmptyRow();
				alfaDataSet.PutValue(alfaDataSet.Count - 1, "Name", new AlfaStrValue(AlfaViewEntry.Types.My.ToString(), Tr.Translate(AlfaUIControlTexts.AlfaContentRepositoryRepositoryItem.GetDescription())));
				alfaDataSet.AddEmptyRow();
				alfaDataSet.PutValue(alfaDataSet.Count - 1, "Name", new AlfaStrValue(AlfaViewEntry.Types.Indicator.ToString(), Tr.Translate(AlfaUIControlTexts.AlfaContentRepositoryIndicator.GetDescription())));
				alfaDataSet.AddEmptyRow();
				alfaDataSet.PutValue(alfaDataSet.Count - 1, "Name", new AlfaStrValue(AlfaViewEntry.Types.Report.ToString(), Tr.Translate(AlfaUIControlTexts.AlfaContentRepositoryReport.GetDescription())));
				alfaDataSet.AddEmptyRow();
				alfaDataSet.PutValue(alfaDataSet.Count - 1, "Name", new AlfaStrValue(AlfaViewEntry.Types.PropertyGroup.ToString(), Tr.Translate(AlfaUIControlTexts.AlfaContentRepositoryPropertyGroup.GetDescription())));
				alfaDataSet.AddEmptyRow();
				alfaDataSet.PutValue(alfaDataSet.Count - 1, "Name", new AlfaStrValue(AlfaViewEntry.Types.ObjectView.ToString(), Tr.Translate(AlfaUIControlTexts.AlfaContentRepositoryObjectView.GetDescription())));
				alfaDataSet.Sort();
				cboControl.DataSet = alfaDataSet;
			}
			// The list control is expected to exist with a GenericListDef, because the result is
			// used without a null check.
			AlfaControlDef alfaControlDef = ((aView.FindControl(ContentAreaAddContentSubView.ListControlName) as AlfaControl).ControlDef as GenericListDef);
			SetupListDef(alfaControlDef as GenericListDef);
		}

		/// <summary>
		/// Sets up the list to match the columns of GetDataSet: an image column, a text column with
		/// Hint as its companion, and an editable Selected switch. Search runs over ItemName only,
		/// and Selected is the drag column. Header, reorder and toggle-all are turned off.
		/// </summary>
		private void SetupListDef(GenericListDef listDef)
		{
			listDef.ListOptions.CanToggleAllSelection = false;
			listDef.ListOptions.ShowColHeaders = false;
			listDef.ListOptions.CanReorder = false;
			listDef.ListOptions.SearchedColumns.Add("ItemName");
			listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Image, "Picture", "", "", "");
			listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Text, "ItemName", "", "Hint", "");
			listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Boolean, "Selected", "", "", "", bEditable: true);
			listDef.ListOptions.CanDragRowColName = "Selected";
		}

		/// <summary>
		/// Lets an indicator be offered only when it exists, is flagged for the content repository
		/// (if required), is global on content areas without a class, has a view name, and
		/// visualizes as Report or Graphic. Example: a global indicator with ViewType Chart returns
		/// false.
		/// </summary>
		private bool CanAddIndicator(NamedTObject<IndicatorType> indicator, bool bIsClassBased_CA, bool bIsIndicatorContentRepository)
		{
			if (indicator == null || indicator.Object == null)
			{
				return false;
			}
			if (bIsIndicatorContentRepository && !indicator.Object.AddToContentRepository)
			{
				return false;
			}
			if (!bIsClassBased_CA && !indicator.Object.IsGlobal)
			{
				return false;
			}
			if (string.IsNullOrEmpty(indicator.Object.ViewName))
			{
				return false;
			}
			if (indicator.Object.ViewType != IndicatorType.Visualizaitons.Report && indicator.Object.ViewType != IndicatorType.Visualizaitons.Graphic)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// True when the evaluation is flagged for the content repository and at least one of its
		/// indicator types visualizes as Chart or Graphic. Callers pass it as a filter to
		/// GetAvailableIndicatorTypeObjects.
		/// </summary>
		internal static bool IsEvaluationForContentRepository(EvaluationType evt)
		{
			if (!evt.AddToContentRepository)
			{
				return false;
			}
			return evt.IndicatorTypes.Cast<IndicatorType>().Any((IndicatorType indt) => indt.ViewType == IndicatorType.Visualizaitons.Chart || indt.ViewType == IndicatorType.Visualizaitons.Graphic);
		}

		/// <summary>
		/// Builds the evaluation candidates for a class name, sorted by name. The result is
		/// filtered to AddToContentRepository once more at the end.
		/// </summary>
		private List<NamedTObject<EvaluationType>> EvaluationsToAdd(string ovClassName)
		{
			IEnumerable<NamedTObject<EvaluationType>> getElementsToAdd(IEnumerable<EvaluationType> source)
			{
				return source.Select((EvaluationType evt) => new NamedTObject<EvaluationType>(evt.Name, evt));
			}
			EvaluationManager em = new EvaluationManager(base.Cntx);
			string item = AlfaClass.ParseClassName(ovClassName).Item2;
			bool flag = string.IsNullOrEmpty(ovClassName);
			IEnumerable<NamedTObject<EvaluationType>> enumerable;
			// An empty class name, or one whose parsed second part is not empty, takes a single
			// query. With an empty class name only global evaluations are kept.
			if (flag || !string.IsNullOrEmpty(item))
			{
				IEnumerable<EvaluationType> availableIndicatorTypeObjects = em.GetAvailableIndicatorTypeObjects(ovClassName, (EvaluationType evt) => IsEvaluationForContentRepository(evt));
				List<EvaluationType> list = new List<EvaluationType>();
				List<EvaluationType> list2 = availableIndicatorTypeObjects.ToList();
				for (int i = 0; i < list2.Count; i++)
				{
					if (!flag || list2[i].IsGlobal)
					{
						list.Add(list2[i]);
					}
				}
				enumerable = getElementsToAdd(list);
			}
			else
			{
				AlfaClass alfaClass = base.Cntx.ModelSource.FindClassByName(ovClassName);
				if (alfaClass == null)
				{
					// A missing class throws, and no caller in this handler catches it, so the
					// exception leaves GetDataSet.
					throw new AlfaCoreException(string.Format(Tr.Translate("Class '{0]' does not exist."), ovClassName));
				}
				AlfaStereotypeArray stereotypes = alfaClass.Stereotypes;
				if (stereotypes.Count == 0)
				{
					enumerable = getElementsToAdd(em.GetAvailableIndicatorTypeObjects(ovClassName, (EvaluationType evt) => IsEvaluationForContentRepository(evt)));
				}
				else
				{
					// With stereotypes, queries run for each "class plus stereotype" full name
					// and, through the appended empty string, for the plain class. Results are
					// de-duplicated by Reference, so an evaluation found several times appears
					// once.
					enumerable = stereotypes.Cast<AlfaStereotype>().Select((AlfaStereotype strt) => strt.Name).Append(string.Empty)
						.SelectMany((string str) => em.GetAvailableIndicatorTypeObjects(string.IsNullOrEmpty(str) ? ovClassName : AlfaClass.ToFullClassName(ovClassName, str), (EvaluationType evt) => IsEvaluationForContentRepository(evt)))
						.DistinctBy((EvaluationType el) => el.Reference)
						.Select((EvaluationType evt) => new NamedTObject<EvaluationType>(evt.Name, evt));
				}
			}
			return enumerable.ToList().FindAll((NamedTObject<EvaluationType> item) => item.Object.AddToContentRepository).OrderBy((NamedTObject<EvaluationType> el) => el.Name)
				.ToList();
		}

		/// <summary>
		/// None has no icon name of its own, so it gets the Default icon. Other visualization types
		/// use their enum name as the icon key, for example Card.
		/// </summary>
		private string GetPictureFromCurrentPerspective(DataWorkbenchConfig.DataWorkbenchVisualizationTypes visualizationType)
		{
			if (visualizationType == DataWorkbenchConfig.DataWorkbenchVisualizationTypes.None)
			{
				return GetIcon("");
			}
			return GetIcon(visualizationType.ToString());
		}

		/// <summary>
		/// An empty presentation config gives the Default icon. Otherwise the current visualization
		/// type read from the config picks the icon.
		/// </summary>
		public string GetConfigVisualizationPicture(string presObjConfig)
		{
			if (string.IsNullOrEmpty(presObjConfig))
			{
				return GetIcon("");
			}
			return GetPictureFromCurrentPerspective(DataWorkbenchConfig.GetCurrentVisualizationType(presObjConfig));
		}

		/// <summary>
		/// Builds one entry per available indicator type row, named "evaluation/indicator", then
		/// sorts the list. A null data set gives an empty list. The candidate key in GetDataSet is
		/// this name plus "Indicator".
		/// </summary>
		public static List<NamedTObject<IndicatorType>> GetIndicators(AlfaModelSource ms, bool bIsClassBased, string className, EvaluationManager em)
		{
			List<NamedTObject<IndicatorType>> list = new List<NamedTObject<IndicatorType>>();
			foreach (AlfaDataSetRow row in (em.GetAvaliableIndicatorTypes(className) ?? new AlfaDataSet()).Rows)
			{
				IndicatorType indicatorType = row.Tag as IndicatorType;
				NamedTObject<IndicatorType> item = new NamedTObject<IndicatorType>
				{
					Name = indicatorType.EvaluationType.Name + "/" + indicatorType.Name,
					Object = indicatorType
				};
				list.Add(item);
			}
			list.Sort();
			return list;
		}

		/// <summary>
		/// Reports whether a data workbench, identified by name and config, currently shows as a
		/// card. System items and items without a config use the user's main usage. Other configs
		/// are looked up among the My entries of contentPageEntries. A config with the
		/// DataWorkbench_i_ prefix and no matching entry gives false.
		/// </summary>
		private bool IsDWBCardVisualization(string dwName, string configName, bool bIsSystemRepoItem)
		{
			ContRepoViewEntry contRepoViewEntry = null;
			if (bIsSystemRepoItem || string.IsNullOrEmpty(configName))
			{
				DataWorkbenchDef dataWorkbench = base.Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(dwName);
				if (dataWorkbench != null)
				{
					contRepoViewEntry = GetMainDataWorkbenchUsageCurrentUser(dataWorkbench.Name, configName);
				}
			}
			else
			{
				contRepoViewEntry = contentPageEntries.Find((ContRepoViewEntry u) => u.ConfigName == configName && u.Type == AlfaViewEntry.Types.My);
				if (contRepoViewEntry == null && configName.StartsWith("DataWorkbench_i_"))
				{
					return false;
				}
			}
			if (contRepoViewEntry != null && DataWorkbenchConfig.GetCurrentVisualizationType(contRepoViewEntry.PresObjConfig) == DataWorkbenchConfig.DataWorkbenchVisualizationTypes.Card)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same decision for a page entry. Only entries of type My can be cards, and every other
		/// type returns false.
		/// </summary>
		private bool IsDWBCardVisualization(AlfaViewEntry subEntry)
		{
			if (subEntry == null)
			{
				return false;
			}
			ContRepoViewEntry contRepoViewEntry = null;
			if (subEntry.Type == AlfaViewEntry.Types.My)
			{
				if (!string.IsNullOrEmpty(subEntry.ConfigName))
				{
					if (subEntry.IsSystemRepoItem)
					{
						if (subEntry.Type == AlfaViewEntry.Types.My)
						{
							DataWorkbenchDef dataWorkbench = base.Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(subEntry.Name);
							if (dataWorkbench != null)
							{
								contRepoViewEntry = GetMainDataWorkbenchUsageCurrentUser(dataWorkbench.Name, subEntry.ConfigName);
							}
						}
					}
					else
					{
						contRepoViewEntry = contentPageEntries.Find((ContRepoViewEntry u) => u.ConfigName == subEntry.ConfigName && u.Type == AlfaViewEntry.Types.My);
						if (contRepoViewEntry == null && subEntry.ConfigName.StartsWith("DataWorkbench_i_"))
						{
							return false;
						}
					}
				}
				else if (subEntry.Type == AlfaViewEntry.Types.My)
				{
					DataWorkbenchDef dataWorkbench2 = base.Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(subEntry.Name);
					if (dataWorkbench2 != null)
					{
						contRepoViewEntry = GetMainDataWorkbenchUsageCurrentUser(dataWorkbench2.Name, subEntry.ConfigName);
					}
				}
			}
			if (contRepoViewEntry != null && DataWorkbenchConfig.GetCurrentVisualizationType(contRepoViewEntry.PresObjConfig) == DataWorkbenchConfig.DataWorkbenchVisualizationTypes.Card)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Parses the XML and returns true when any perspective is a card definition marked as
		/// current. An empty string returns false without parsing.
		/// </summary>
		private bool IsCurrentPerpectiveCard(string dwbConfig)
		{
			if (string.IsNullOrEmpty(dwbConfig))
			{
				return false;
			}
			DataWorkbenchConfig dataWorkbenchConfig = new DataWorkbenchConfig();
			dataWorkbenchConfig.ReadXml(dwbConfig);
			if (dataWorkbenchConfig != null && dataWorkbenchConfig.Perspectives != null && dataWorkbenchConfig.Perspectives.Find((DataWorkbenchPerspectiveDef p) => p is DataWorkbenchCardDef && p.IsCurrent) != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Filters an entry for the list. Card workbenches are treated as Evaluation, so they
		/// appear under the Indicator filter, which adds Evaluation, and not under My. The entry
		/// must also match the workspaces and have an existing model object.
		/// </summary>
		private bool VisualizeCurrentEntry(AlfaViewEntry subEntry, List<AlfaViewEntry.Types> supportedTypes)
		{
			AlfaViewEntry.Types type = subEntry.Type;
			if (IsDWBCardVisualization(subEntry))
			{
				type = AlfaViewEntry.Types.Evaluation;
			}
			if (!supportedTypes.Contains(type))
			{
				return false;
			}
			if (!base.Cntx.ModelSource.Solution.IsMatchWorkspaces(subEntry))
			{
				return false;
			}
			return CheckMetaModelObjectExists(subEntry);
		}

		/// <summary>
		/// Checks that the model object behind an entry still exists and belongs to a matching
		/// workspace. Indicators and evaluations are checked against the cached lists instead.
		/// Types without a case pass, and an exception during the check is logged and also counts
		/// as passing.
		/// </summary>
		public bool CheckMetaModelObjectExists(AlfaViewEntry subEntry)
		{
			if (subEntry == null)
			{
				return false;
			}
			try
			{
				switch (subEntry.Type)
				{
				case AlfaViewEntry.Types.My:
				{
					DataWorkbenchDef dataWorkbench = base.Cntx.ModelSource.DataWorkbenchManager.GetDataWorkbench(subEntry.Name);
					if (dataWorkbench == null)
					{
						return false;
					}
					if (!base.Cntx.ModelSource.Solution.IsMatchWorkspaces(dataWorkbench))
					{
						return false;
					}
					break;
				}
				case AlfaViewEntry.Types.Report:
				{
					AlfaReport report = base.Cntx.ModelSource.ReportManager.GetReport(subEntry.Name);
					if (report == null)
					{
						return false;
					}
					if (!base.Cntx.ModelSource.Solution.IsMatchWorkspaces(report))
					{
						return false;
					}
					break;
				}
				case AlfaViewEntry.Types.GraphicView:
				{
					AlfaViewDef graphicViewDef = base.Cntx.ModelSource.ViewManager.GetGraphicViewDef(subEntry.Name);
					if (graphicViewDef == null)
					{
						return false;
					}
					if (!base.Cntx.ModelSource.Solution.IsMatchWorkspaces(graphicViewDef))
					{
						return false;
					}
					break;
				}
				case AlfaViewEntry.Types.ObjectView:
				{
					AlfaObjectViewDef objectViewDef = base.Cntx.ModelSource.ViewManager.GetObjectViewDef(subEntry.Name);
					if (objectViewDef == null)
					{
						return false;
					}
					if (!base.Cntx.ModelSource.Solution.IsMatchWorkspaces(objectViewDef))
					{
						return false;
					}
					break;
				}
				case AlfaViewEntry.Types.Indicator:
					if (allIndicators.Find((NamedTObject<IndicatorType> i) => i.Object.NameInvariant == subEntry.Name && i.Object.EvaluationType.NameInvariant == subEntry.Parameter) == null)
					{
						return false;
					}
					break;
				case AlfaViewEntry.Types.Evaluation:
					if (allEvaluationTypes.Find((NamedTObject<EvaluationType> i) => i.Object.NameInvariant == subEntry.Name) == null)
					{
						return false;
					}
					break;
				case AlfaViewEntry.Types.PropertyGroup:
				{
					AlfaPropertyGroup alfaPropertyGroup = base.Cntx.ModelSource.ClassModelManager.PropertyGroups.Find((AlfaPropertyGroup p) => p.Name == subEntry.Name);
					if (alfaPropertyGroup == null)
					{
						return false;
					}
					if (!base.Cntx.ModelSource.Solution.IsMatchWorkspaces(alfaPropertyGroup))
					{
						return false;
					}
					break;
				}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Csm, ex.Message, ex, bCritical: false, "CheckMetaModelObjectExists", "C:\\a\\1\\s\\Core\\PrideRen\\SubViews\\ContentAreaAddContentSubView.cs", 1006);
			}
			return true;
		}

		/// <summary>
		/// Filter check for cockpit controls. A control pointing to a card workbench counts as
		/// Evaluation, and the result only depends on whether the filter contains the resulting
		/// type.
		/// </summary>
		private bool VisualizeCurrentCockpitEntry(object cockpitDefObject, AlfaViewEntry.Types aCockpitType, List<AlfaViewEntry.Types> supportedTypes, bool bIsSystemRepoItem)
		{
			AlfaViewEntry.Types type = aCockpitType;
			if (cockpitDefObject is DataWorkbenchDef dataWorkbenchDef && aCockpitType == AlfaViewEntry.Types.My && IsDWBCardVisualization(dataWorkbenchDef.Name, "", bIsSystemRepoItem))
			{
				type = AlfaViewEntry.Types.Evaluation;
			}
			if (!supportedTypes.Contains(type))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Splits the My entries of contentPageEntries: true returns those marked IsParentRepItem,
		/// false returns the others.
		/// </summary>
		public List<ContRepoViewEntry> GetDwbEntries(bool bPrototypes)
		{
			List<ContRepoViewEntry> list = new List<ContRepoViewEntry>();
			foreach (ContRepoViewEntry contentPageEntry in contentPageEntries)
			{
				if (contentPageEntry.Type == AlfaViewEntry.Types.My && ((!bPrototypes || contentPageEntry.IsParentRepItem) && (bPrototypes || !contentPageEntry.IsParentRepItem)))
				{
					list.Add(contentPageEntry);
				}
			}
			return list;
		}

		/// <summary>
		/// Looks for the current user's usage of a workbench and config, first in
		/// contentPageEntries. If there is none it asks ct, so ct must already exist.
		/// </summary>
		public ContRepoViewEntry GetMainDataWorkbenchUsageCurrentUser(string dwName, string configName)
		{
			ContRepoViewEntry contRepoViewEntry = contentPageEntries.Find((ContRepoViewEntry e) => e.Type == AlfaViewEntry.Types.My && e.ConfigName == configName && e.Name == dwName && e.CurrentUser == base.Cntx.ModelSource.User.Reference.ToString());
			if (contRepoViewEntry == null)
			{
				contRepoViewEntry = ct.GetMainDataWorkbenchUsageCurrentUser(dwName, configName);
			}
			return contRepoViewEntry;
		}

		/// <summary>
		/// Matches by workbench name and current user only, ignoring the config name. It is used
		/// when an item has no config and no main usage.
		/// </summary>
		public ContRepoViewEntry GetDwbUsageForBaseDwb(string dwName)
		{
			return mainDwbEntries.Find((ContRepoViewEntry e) => e.Type == AlfaViewEntry.Types.My && e.Name == dwName && e.CurrentUser == base.Cntx.ModelSource.User.Reference.ToString());
		}

		/// <summary>
		/// True only for entries without a config name whose name exists in the sub entries of the
		/// named page in the stored object view definition. Such entries skip the CanShowEntry
		/// class check in GetDataSet. Failures are logged and give false.
		/// </summary>
		private bool EntryDefinedInObjectViewDef(AlfaViewEntry entry, string caName, string pageName)
		{
			try
			{
				if (!string.IsNullOrEmpty(entry.ConfigName))
				{
					return false;
				}
				AlfaObjectViewDef alfaObjectViewDef = base.Cntx.ModelSource.ViewManager.ObjectViews.FindByName(caName);
				if (alfaObjectViewDef != null)
				{
					AlfaViewEntry alfaViewEntry = alfaObjectViewDef.Entries.Find(pageName);
					if (alfaViewEntry != null)
					{
						return alfaViewEntry.SubEntries.Find(entry.Name) != null;
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Csm, ex.Message, ex, bCritical: false, "EntryDefinedInObjectViewDef", "C:\\a\\1\\s\\Core\\PrideRen\\SubViews\\ContentAreaAddContentSubView.cs", 1075);
			}
			return false;
		}

		/// <summary>
		/// Builds the list rows. It first lists the entries on the selected tab as checked rows.
		/// For a cockpit it adds the cockpit's view controls. For a page it adds a sorted block of
		/// unchecked candidates. The list2 keys stop any item from appearing twice across all these
		/// sections.
		/// </summary>
		public AlfaDataSet GetDataSet()
		{
			List<AlfaViewEntry.Types> list = new List<AlfaViewEntry.Types>();
			// The combo datum chooses the types. Indicator also brings in Evaluation, and Report
			// also brings in GraphicView.
			if (cboControl != null && cboControl.DataSet != null && cboControl.DataSet.SelectedIndexes.Count > 0 && cboControl.DataSet[cboControl.DataSet.SelectedIndexes[0]].Values[0] is AlfaStrValue alfaStrValue && alfaStrValue.Defined())
			{
				if (alfaStrValue.Datum == AlfaViewEntry.Types.My.ToString())
				{
					list.Add(AlfaViewEntry.Types.My);
				}
				else if (alfaStrValue.Datum == AlfaViewEntry.Types.Indicator.ToString())
				{
					list.Add(AlfaViewEntry.Types.Indicator);
					list.Add(AlfaViewEntry.Types.Evaluation);
				}
				else if (alfaStrValue.Datum == AlfaViewEntry.Types.Report.ToString())
				{
					list.Add(AlfaViewEntry.Types.Report);
					list.Add(AlfaViewEntry.Types.GraphicView);
				}
				else if (alfaStrValue.Datum == AlfaViewEntry.Types.PropertyGroup.ToString())
				{
					list.Add(AlfaViewEntry.Types.PropertyGroup);
				}
				else if (alfaStrValue.Datum == AlfaViewEntry.Types.ObjectView.ToString())
				{
					list.Add(AlfaViewEntry.Types.ObjectView);
				}
			}
			// "All" or no selection lists all seven types.
			if (list.Count == 0)
			{
				list.Add(AlfaViewEntry.Types.My);
				list.Add(AlfaViewEntry.Types.Report);
				list.Add(AlfaViewEntry.Types.Indicator);
				list.Add(AlfaViewEntry.Types.Evaluation);
				list.Add(AlfaViewEntry.Types.GraphicView);
				list.Add(AlfaViewEntry.Types.PropertyGroup);
				list.Add(AlfaViewEntry.Types.ObjectView);
			}
			AlfaDataSet alfaDataSet = new AlfaDataSet();
			alfaDataSet = base.Cntx.CreateDataSet();
			alfaDataSet.AddColumn("Picture", AlfaValueType.String, bAsSort: false);
			alfaDataSet.AddColumn("Selected", AlfaValueType.Boolean, bAsSort: false);
			alfaDataSet.AddColumn("ItemName", AlfaValueType.String, bAsSort: true);
			alfaDataSet.AddColumn("ItemType", AlfaValueType.String, bAsSort: false);
			alfaDataSet.AddColumn("Hint", AlfaValueType.String, bAsSort: false);
			int colIndex = alfaDataSet.GetColIndex("ItemName");
			int colIndex2 = alfaDataSet.GetColIndex("Selected");
			int colIndex3 = alfaDataSet.GetColIndex("Hint");
			int colIndex4 = alfaDataSet.GetColIndex("Picture");
			alfaDataSet.Info = new AlfaDataSetInfo();
			alfaDataSet.Info.ShowRowNumbers = false;
			alfaDataSet.Info.ShowSelectRowColumn = false;
			alfaDataSet.Info.PersistClientSideState = false;
			alfaDataSet.Info.CreateColInfo(Tr.TranslateMM(""), colIndex4);
			alfaDataSet.Info.CreateColInfo(Tr.TranslateMM("Content Repository Item Name"), colIndex);
			alfaDataSet.Info.CreateColInfo(Tr.TranslateMM("Hint"), colIndex3);
			// The Selected column is shown as a switch labelled Visible.
			alfaDataSet.Info.CreateColInfo(Tr.TranslateMM("Visible"), colIndex2).BooleanStyle = CheckBoxStyle.Switch;
			AlfaObjectViewDef objectViewDef = mainPo.View.ObjectView.ObjectViewDef;
			AlfaViewEntry alfaViewEntry = null;
			AlfaObjectCockpitDef alfaObjectCockpitDef = null;
			AlfaButton selectedTabButton;
			if ((selectedTabButton = mainPo.View.ObjectView.GetSelectedTabButton()) != null)
			{
				ObjectViewRuntimeTagOptions objectViewRuntimeTagOptions = selectedTabButton.OvRuntimeOptions();
				alfaViewEntry = objectViewRuntimeTagOptions?.ViewEntry;
				alfaObjectCockpitDef = objectViewRuntimeTagOptions?.Cockpit;
			}
			bool flag = alfaObjectCockpitDef != null;
			// A tab that is neither a cockpit nor a page gives an empty data set with columns.
			if (alfaObjectCockpitDef == null && (alfaViewEntry == null || !alfaViewEntry.IsPage))
			{
				return alfaDataSet;
			}
			// The stored definition's page entry, read here, is separate from the runtime page
			// entry of the tab. The candidate section lists its visible entries that the runtime
			// page lacks.
			AlfaObjectViewDef alfaObjectViewDef = base.Cntx.ModelSource.ViewManager.ObjectViews.FindByName(((AlfaObjectDef)objectViewDef).Name);
			AlfaViewEntry alfaViewEntry2 = alfaObjectViewDef.Entries.Find(AlfaViewEntry.Types.Page, selectedTabButton.Name);
			int num = 0;
			// The repository caches are rebuilt on every call. The main workbench usages are
			// loaded only once.
			ct = new AlfaCore.ContentAreaRepository.ViewConfigurationTable(base.Cntx.ModelSource);
			contentPageEntries = ct.ReadInstantiatedRepositoryItems(base.Cntx.ModelSource.User.Reference);
			configEntries = ct.ReadRepositoryItemsForAddSubView(base.Cntx.ModelSource.User.Reference);
			contentPageEntries.AddRange(configEntries);
			dwPrototypes = GetDwbEntries(bPrototypes: true);
			dwSubitemUsages = GetDwbEntries(bPrototypes: false);
			if (mainDwbEntries == null)
			{
				mainDwbEntries = ct.GetMainDataWorkbenchUsagesCurrentUser();
			}
			AlfaObjectView objectView = mainPo.View.ObjectView;
			// A content area is class-based when its definition names a class. In that case the
			// class and stereotype name of the base object is used for lookups, and the names of
			// all parents feed CanShowEntry.
			bool flag2 = !string.IsNullOrEmpty(objectView.ObjectViewDef.ClassName);
			string text = objectView.ObjectViewDef.ClassName;
			string[] array = new string[0];
			if (flag2)
			{
				AlfaReference baseReference = objectView.BaseReference;
				text = base.Cntx.GetClassAndStereotypeName(baseReference);
				AlfaClass alfaClass = base.Cntx.FindClassById(baseReference.ClassId);
				if (alfaClass != null)
				{
					AlfaClassArray alfaClassArray = new AlfaClassArray();
					alfaClass.GetAllParents(alfaClassArray);
					if (alfaClassArray.Any())
					{
						array = (from cl in alfaClassArray.Select((AlfaClass cl) => cl.Name)
								 select cl).Distinct().ToArray();
					}
				}
			}
			// The indicator and evaluation lists are built lazily, only for filters that need
			// them.
			if (list.Contains(AlfaViewEntry.Types.Indicator) && allIndicators == null)
			{
				allIndicators = GetIndicators(base.Cntx.ModelSource, flag2, text, em);
			}
			if (list.Contains(AlfaViewEntry.Types.Evaluation) && allEvaluationTypes == null)
			{
				allEvaluationTypes = EvaluationsToAdd(text);
			}
			// Row keys already used. Forms include "name + type", "name_type_config" and
			// prototype-based keys, and each section checks and adds to this list.
			List<string> list2 = new List<string>();
			for (int i = 0; i < (alfaViewEntry?.SubEntries.Count ?? 0); i++)
			{
				ContRepoViewEntry subEntry = new ContRepoViewEntry(alfaViewEntry.SubEntries[i]);
				// An entry is skipped if it fails the type, workspace or existence filter, or if
				// it is not in the stored definition and CanShowEntry rejects it for this class.
				if (!VisualizeCurrentEntry(subEntry, list) || (!EntryDefinedInObjectViewDef(subEntry, ((AlfaObjectDef)objectViewDef).Name, selectedTabButton.Name) && !CanShowEntry(subEntry.Type, subEntry.Name, array, subEntry.PresObjConfig)))
				{
					continue;
				}
				string text2 = "";
				string text3 = subEntry.Name;
				string text4 = "";
				if (subEntry.Type == AlfaViewEntry.Types.Indicator)
				{
					text3 = subEntry.Parameter + "/" + text3;
				}
				ContRepoViewEntry contRepoViewEntry = null;
				bool flag3 = false;
				if (subEntry.Type == AlfaViewEntry.Types.My)
				{
					if (!string.IsNullOrEmpty(subEntry.ConfigName))
					{
						// System items keep their name. User configs are resolved through their
						// usage, and usages with a prototype take the prototype's caption and key,
						// so all instances of one prototype collapse into a single row.
						if (subEntry.IsSystemRepoItem)
						{
							text3 = subEntry.Name;
							DataWorkbenchDef dataWorkbenchDef;
							if (subEntry.Type == AlfaViewEntry.Types.My && (dataWorkbenchDef = base.Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(subEntry.Name)) != null)
							{
								contRepoViewEntry = GetMainDataWorkbenchUsageCurrentUser(dataWorkbenchDef.Name, subEntry.ConfigName);
								subEntry.PresObjConfig = contRepoViewEntry?.PresObjConfig;
							}
						}
						else
						{
							text3 = subEntry.ConfigName;
							contRepoViewEntry = contentPageEntries.Find((ContRepoViewEntry u) => u.ConfigName == subEntry.ConfigName && u.Type == AlfaViewEntry.Types.My);
							if (contRepoViewEntry != null)
							{
								ContRepoViewEntry prototypeEntry = dwPrototypes.Find((ContRepoViewEntry u) => u.ViewConfigRef == contRepoViewEntry.ParentRepItem);
								if (prototypeEntry != null)
								{
									text3 = prototypeEntry.ConfigName;
									text2 = prototypeEntry.Caption;
									flag3 = true;
									subEntry.PresObjConfig = contRepoViewEntry.PresObjConfig;
									text4 = prototypeEntry.Name + "_" + prototypeEntry.Type.ToString() + "_" + prototypeEntry.ConfigName;
								}
							}
							else if (subEntry.ConfigName.StartsWith("DataWorkbench_i_"))
							{
								continue;
							}
						}
					}
					else if (subEntry.Type == AlfaViewEntry.Types.My)
					{
						DataWorkbenchDef dataWorkbenchDef2 = base.Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(subEntry.Name);
						if (dataWorkbenchDef2 != null)
						{
							contRepoViewEntry = GetMainDataWorkbenchUsageCurrentUser(dataWorkbenchDef2.Name, subEntry.ConfigName);
							subEntry.PresObjConfig = contRepoViewEntry?.PresObjConfig;
						}
					}
				}
				else if (subEntry.Type == AlfaViewEntry.Types.Report || subEntry.Type == AlfaViewEntry.Types.GraphicView)
				{
					if (!string.IsNullOrEmpty(subEntry.ConfigName) && !subEntry.IsSystemRepoItem)
					{
						text3 = subEntry.ConfigName;
						// The key uses the config name up to its last underscore. Example: Name
						// "R1", type Report, ConfigName "Sales_3" gives "R1_Report_Sales". If the
						// config's parent is found in configEntries, the parent's config name
						// replaces "Sales".
						int num2 = text3.LastIndexOf("_");
						string text5 = "";
						if (num2 >= 0)
						{
							text5 = text3.Substring(0, num2);
							text4 = subEntry.Name + "_" + subEntry.Type.ToString() + "_" + text5;
							ContRepoViewEntry contentItemConfig = contentPageEntries.Find((ContRepoViewEntry u) => u.ConfigName == subEntry.ConfigName && u.Type == subEntry.Type);
							if (contentItemConfig != null && !AlfaReference.IsNullOrEmpty(contentItemConfig.ParentRepItem))
							{
								ContRepoViewEntry contRepoViewEntry2 = configEntries.Find((ContRepoViewEntry u) => u.ViewConfigRef == contentItemConfig.ParentRepItem);
								if (contRepoViewEntry2 != null)
								{
									text4 = subEntry.Name + "_" + subEntry.Type.ToString() + "_" + contRepoViewEntry2.ConfigName;
								}
							}
						}
					}
				}
				if (!flag3)
				{
					text2 = GetEntryCaption(subEntry, contRepoViewEntry);
				}
				// Repository indicators that are no longer addable, and repository evaluations
				// missing from the cached list, are not shown.
				if (subEntry.Type == AlfaViewEntry.Types.Indicator && subEntry.IsContentRepositoryItem)
				{
					NamedTObject<IndicatorType> indicator = allIndicators.Find((NamedTObject<IndicatorType> i) => i.Object.NameInvariant == subEntry.Name && i.Object.EvaluationType.NameInvariant == subEntry.Parameter);
					if (!CanAddIndicator(indicator, flag2, bIsIndicatorContentRepository: true))
					{
						continue;
					}
				}
				if (subEntry.Type == AlfaViewEntry.Types.Evaluation)
				{
					NamedTObject<EvaluationType> namedTObject = allEvaluationTypes.Find((NamedTObject<EvaluationType> i) => i.Object.NameInvariant == subEntry.Name);
					if (subEntry.IsContentRepositoryItem && namedTObject == null)
					{
						continue;
					}
				}
				if (string.IsNullOrEmpty(text4))
				{
					// The default key is label plus type. Example: an indicator with label "E1/I1"
					// gets "E1/I1Indicator", the same key as the indicator candidate "E1/I1", so
					// that candidate is not listed again.
					text4 = text3 + subEntry.Type.ToString();
				}
				if (list2.Contains(text4))
				{
					continue;
				}
				list2.Add(text4);
				alfaDataSet.AddEmptyRow();
				string text6 = GetEntryIcon(subEntry, subEntry.PresObjConfig);
				string text7 = "";
				if (contRepoViewEntry != null && flag3)
				{
					text7 = contRepoViewEntry.Description;
				}
				else
				{
					text7 = GetHintFromSystemContentRepoItem(base.Cntx.ModelSource, subEntry, allIndicators);
				}
				alfaDataSet.PutValue(alfaDataSet.Count - 1, "Picture", GenericListDef.ListOptionsDef.CreateImageDefinitionString(text6, "", ""));
				alfaDataSet.PutValue(alfaDataSet.Count - 1, "ItemName", text2);
				// Entries on the tab are listed as checked. Row references count up through num
				// across every section, using 1 for page items and config entries and -1 for
				// indicator, evaluation and prototype candidates.
				alfaDataSet.PutValue(alfaDataSet.Count - 1, "Selected", aValue: true);
				alfaDataSet.PutValue(alfaDataSet.Count - 1, "Hint", text7);
				alfaDataSet[alfaDataSet.Count - 1].Reference = new AlfaReference(1, num++, 0);
				alfaDataSet[alfaDataSet.Count - 1].Tag = subEntry;
			}
			// Cockpit rows are built from Presentation/View controls. An anchor control with the
			// same Source supplies the caption when present.
			if (flag)
			{
				Dictionary<string, AlfaControlDef> dictionary = new Dictionary<string, AlfaControlDef>();
				AlfaControlDef[] array2 = ((alfaObjectCockpitDef != null) ? alfaObjectCockpitDef.ViewDef.GetAllControls().Cast<AlfaControlDef>().Where(delegate(AlfaControlDef c)
				{
					return c.Type == "StaticText" && c.SubType == "Anchor";
				})
					.ToArray() : null);
				foreach (AlfaControlDef alfaControlDef in array2)
				{
					if (!string.IsNullOrEmpty(alfaControlDef.Source))
					{
						dictionary[alfaControlDef.Source] = alfaControlDef;
					}
				}
				AlfaControlDef[] array3 = ((alfaObjectCockpitDef != null) ? alfaObjectCockpitDef.ViewDef.GetAllControls().Cast<AlfaControlDef>().Where(delegate(AlfaControlDef c)
				{
					return c.Type == "Presentation" && c.SubType == "View";
				})
					.ToArray() : null);
				foreach (AlfaControlDef alfaControlDef2 in array3)
				{
					string text8 = alfaControlDef2.Source;
					string text9 = (dictionary.ContainsKey(alfaControlDef2.Source) ? dictionary[alfaControlDef2.Source]?.Caption : alfaControlDef2.Caption);
					AlfaViewDef alfaViewDef = null;
					AlfaViewEntry.Types type = AlfaViewEntry.Types.Page;
					object tag = null;
					string cockpitIcon = GetIcon("");
					// ParseViewLink returns the link kind and strips the link text in text8
					// through the ref. Widgets leave alfaViewDef null, so they get no row.
					switch (AlfaObjectDef.ParseViewLink(ref text8))
					{
					case AlfaViewType.GraphicView:
					{
						alfaViewDef = base.Cntx.ModelSource.ViewManager.GetGraphicViewDef(text8);
						tag = alfaViewDef;
						type = AlfaViewEntry.Types.GraphicView;
						cockpitIcon = GetIcon(AlfaViewType.GraphicView.ToString());
						break;
					}
					case AlfaViewType.Widget:
					{
						AlfaWidget widgetDef = base.Cntx.ModelSource.ViewManager.GetWidgetDef(text8);
						if (widgetDef != null && widgetDef.ViewDef != null)
						{
							tag = alfaViewDef;
							type = AlfaViewEntry.Types.Page;
						}
						break;
					}
					case AlfaViewType.Report:
					{
						AlfaReport report = base.Cntx.ModelSource.ReportManager.GetReport(text8);
						if (report == null || report.State != AlfaReport.States.Active || report.ExecuteOffline)
						{
							if (string.IsNullOrEmpty(text9))
							{
								text9 = ((report != null && !string.IsNullOrEmpty(report.Caption)) ? report.Caption : Tr.Translate("Report Error"));
							}
							alfaViewDef = new AlfaViewDef();
							((AlfaObjectDef)alfaViewDef).Name = "error_view_def";
							alfaViewDef.Caption = Tr.Translate("Report Error");
							AlfaControlDef alfaControlDef3 = new AlfaControlDef();
							alfaViewDef.Controls.Add(alfaControlDef3);
							alfaControlDef3.Type = "StaticText";
							alfaControlDef3.Left = 20;
							alfaControlDef3.Top = 20;
							alfaControlDef3.Caption = AlfaReport.GetReportErrorText(report);
						}
						else
						{
							alfaViewDef = report.CreateTmpView(base.Cntx.ModelSource);
							tag = report;
						}
						type = AlfaViewEntry.Types.Report;
						cockpitIcon = GetIcon(AlfaViewType.Report.ToString());
						break;
					}
					case AlfaViewType.DataWorkbench:
					{
						DataWorkbenchDef dataWorkbench = base.Cntx.ModelSource.DataWorkbenchManager.GetDataWorkbench(text8);
						alfaViewDef = new AlfaDataWorkbench(base.Cntx.ModelSource, dataWorkbench, true).CreateViewDef();
						tag = dataWorkbench;
						type = AlfaViewEntry.Types.My;
						cockpitIcon = GetIcon(AlfaViewType.DataWorkbench.ToString());
						break;
					}
					}
					// Cockpit rows are keyed by view name plus type and tagged with the control
					// definition. SubmitCockpitControls matches that definition by name.
					if (alfaViewDef != null && VisualizeCurrentCockpitEntry(tag, type, list, bIsSystemRepoItem: false) && CanShowEntry(type, ((AlfaObjectDef)alfaViewDef).Name, array, null))
					{
						string text10 = Tr.TranslateMM(alfaViewDef.Caption);
						string item = ((AlfaObjectDef)alfaViewDef).Name;
						if (!list2.Contains(item + type.ToString()))
						{
							list2.Add(item + type.ToString());
							alfaDataSet.AddEmptyRow();
							string text11 = Tr.Translate(((AlfaPresentationDef)alfaViewDef).Comment);
							alfaDataSet.PutValue(alfaDataSet.Count - 1, "Picture", GenericListDef.ListOptionsDef.CreateImageDefinitionString(cockpitIcon, "", ""));
							alfaDataSet.PutValue(alfaDataSet.Count - 1, "ItemName", text10);
							alfaDataSet.PutValue(alfaDataSet.Count - 1, "Selected", aValue: true);
							alfaDataSet.PutValue(alfaDataSet.Count - 1, "Hint", text11);
							alfaDataSet[alfaDataSet.Count - 1].Reference = new AlfaReference(1, num++, 0);
							alfaDataSet[alfaDataSet.Count - 1].Tag = alfaControlDef2;
						}
					}
				}
			}
			// For pages, the candidates go into a second set with the same columns, which is
			// sorted and then appended. The checked rows therefore stay on top.
			if (!flag)
			{
				AlfaDataSet alfaDataSet2 = new AlfaDataSet();
				alfaDataSet2.CopyFrom(alfaDataSet);
				alfaDataSet2.Rows.Clear();
				if (alfaViewEntry2 != null)
				{
					AlfaObjectViewCstm objectViewCustomization = objectView.GetObjectViewCustomization(((AlfaObjectDef)objectView.ObjectViewDef).Name);
					AlfaViewEntryCstm customization = null;
					if (objectViewCustomization != null)
					{
						customization = objectViewCustomization.Entries.Find(alfaViewEntry2);
					}
					// Visible entries of the stored page, with the user's customization applied.
					// Only those missing from the runtime page become unchecked rows.
					List<AlfaViewEntry> visibleEntries = objectView.GetVisibleEntries(alfaViewEntry2.SubEntries, "Page", customization, alfaViewEntry2.Name);
					for (int k = 0; k < visibleEntries.Count; k++)
					{
						ContRepoViewEntry subEntry2 = new ContRepoViewEntry(visibleEntries[k]);
						if (!VisualizeCurrentEntry(subEntry2, list) || (!EntryDefinedInObjectViewDef(subEntry2, ((AlfaObjectDef)objectView.ObjectViewDef).Name, alfaViewEntry2.Name) && !CanShowEntry(subEntry2.Type, subEntry2.Name, array, subEntry2.PresObjConfig)))
						{
							continue;
						}
						string text12 = "";
						string text13 = subEntry2.Name;
						string text14 = "";
						if (subEntry2.Type == AlfaViewEntry.Types.Indicator)
						{
							text13 = subEntry2.Parameter + "/" + text13;
						}
						ContRepoViewEntry contRepoViewEntry3 = null;
						if (subEntry2.Type == AlfaViewEntry.Types.My)
						{
							if (!string.IsNullOrEmpty(subEntry2.ConfigName))
							{
								if (subEntry2.IsSystemRepoItem)
								{
									text13 = subEntry2.Name;
									DataWorkbenchDef dataWorkbenchDef3;
									if (subEntry2.Type == AlfaViewEntry.Types.My && (dataWorkbenchDef3 = base.Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(subEntry2.Name)) != null)
									{
										contRepoViewEntry3 = GetMainDataWorkbenchUsageCurrentUser(dataWorkbenchDef3.Name, subEntry2.ConfigName);
									}
								}
								else
								{
									text13 = subEntry2.ConfigName;
									contRepoViewEntry3 = dwSubitemUsages.Find((ContRepoViewEntry u) => u.ConfigName == subEntry2.ConfigName);
									if (contRepoViewEntry3 == null && subEntry2.ConfigName.StartsWith("DataWorkbench_i_"))
									{
										continue;
									}
								}
							}
							else if (subEntry2.Type == AlfaViewEntry.Types.My)
							{
								DataWorkbenchDef dataWorkbenchDef4 = base.Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(subEntry2.Name);
								if (dataWorkbenchDef4 != null)
								{
									contRepoViewEntry3 = GetMainDataWorkbenchUsageCurrentUser(dataWorkbenchDef4.Name, subEntry2.ConfigName);
								}
							}
						}
						else if (subEntry2.Type == AlfaViewEntry.Types.Report || subEntry2.Type == AlfaViewEntry.Types.GraphicView)
						{
							if (!string.IsNullOrEmpty(subEntry2.ConfigName) && !subEntry2.IsSystemRepoItem)
							{
								text13 = subEntry2.ConfigName;
								int num3 = text13.LastIndexOf("_");
								string text15 = "";
								if (num3 >= 0)
								{
									text15 = text13.Substring(0, num3);
									text14 = subEntry2.Name + "_" + subEntry2.Type.ToString() + "_" + text15;
								}
							}
						}
						text12 = GetEntryCaption(subEntry2, contRepoViewEntry3);
						if (subEntry2.Type == AlfaViewEntry.Types.Indicator && subEntry2.IsContentRepositoryItem)
						{
							NamedTObject<IndicatorType> indicator2 = allIndicators.Find((NamedTObject<IndicatorType> i) => i.Object.Name == subEntry2.Name && i.Object.EvaluationType.Name == subEntry2.Parameter);
							if (!CanAddIndicator(indicator2, flag2, bIsIndicatorContentRepository: true))
							{
								continue;
							}
						}
						if (string.IsNullOrEmpty(text14))
						{
							text14 = text13 + subEntry2.Type;
						}
						if (list2.Contains(text14))
						{
							continue;
						}
						AlfaViewEntry alfaViewEntry3 = null;
						// Looks the entry up on the runtime page with the same identity rules as
						// removal: indicators and evaluations by parameter, all others by config
						// name.
						alfaViewEntry3 = ((subEntry2.Type != AlfaViewEntry.Types.Indicator && subEntry2.Type != AlfaViewEntry.Types.Evaluation) ? alfaViewEntry.SubEntries.FindByNameAndConfigName(subEntry2.Type, subEntry2.Name, subEntry2.ConfigName, subEntry2.IsContentRepositoryItem, subEntry2.IsSystemRepoItem).Item1 : alfaViewEntry.SubEntries.FindByNameAndParameter(subEntry2.Type, subEntry2.Name, subEntry2.Parameter, subEntry2.IsContentRepositoryItem, subEntry2.IsSystemRepoItem).Item1);
						if (alfaViewEntry3 == null)
						{
							list2.Add(text14);
							alfaDataSet2.AddEmptyRow();
							string text16 = GetEntryIcon(subEntry2, subEntry2.PresObjConfig);
							string text17 = GetHintFromSystemContentRepoItem(base.Cntx.ModelSource, subEntry2, allIndicators);
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Picture", GenericListDef.ListOptionsDef.CreateImageDefinitionString(text16, "", ""));
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "ItemName", text12);
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Selected", aValue: false);
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Hint", text17);
							alfaDataSet2[alfaDataSet2.Count - 1].Reference = new AlfaReference(1, num++, 0);
							alfaDataSet2[alfaDataSet2.Count - 1].Tag = subEntry2;
						}
					}
				}
				// Addable indicators not yet listed are added with key name plus "Indicator" and
				// tagged with the NamedTObject, which SubmitControls turns into a new indicator
				// entry.
				if (list.Contains(AlfaViewEntry.Types.Indicator))
				{
					for (int l = 0; l < allIndicators.Count; l++)
					{
						NamedTObject<IndicatorType> namedTObject2 = allIndicators[l];
						if (CanAddIndicator(namedTObject2, flag2, bIsIndicatorContentRepository: true) && !list2.Contains(namedTObject2.Name + AlfaViewEntry.Types.Indicator))
						{
							list2.Add(namedTObject2.Name + AlfaViewEntry.Types.Indicator);
							alfaDataSet2.AddEmptyRow();
							string text18 = namedTObject2.Name;
							string icon = GetIcon(AlfaViewEntry.Types.Indicator.ToString());
							string text19 = namedTObject2.Object.Comments;
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Picture", GenericListDef.ListOptionsDef.CreateImageDefinitionString(icon, "", ""));
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "ItemName", text18);
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Hint", text19);
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Selected", aValue: false);
							alfaDataSet2[alfaDataSet2.Count - 1].Reference = new AlfaReference(-1, num++, 0);
							alfaDataSet2[alfaDataSet2.Count - 1].Tag = namedTObject2;
						}
					}
				}
				if (list.Contains(AlfaViewEntry.Types.Evaluation))
				{
					for (int m = 0; m < allEvaluationTypes.Count; m++)
					{
						NamedTObject<EvaluationType> namedTObject3 = allEvaluationTypes[m];
						if (namedTObject3 != null && !list2.Contains(namedTObject3.Name + AlfaViewEntry.Types.Evaluation))
						{
							list2.Add(namedTObject3.Name + AlfaViewEntry.Types.Evaluation);
							alfaDataSet2.AddEmptyRow();
							string text20 = namedTObject3.Name;
							string icon2 = GetIcon(AlfaViewEntry.Types.Evaluation.ToString());
							string text21 = namedTObject3.Object.Comments;
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Picture", GenericListDef.ListOptionsDef.CreateImageDefinitionString(icon2, "", ""));
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "ItemName", text20);
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Hint", text21);
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Selected", aValue: false);
							alfaDataSet2[alfaDataSet2.Count - 1].Reference = new AlfaReference(-1, num++, 0);
							alfaDataSet2[alfaDataSet2.Count - 1].Tag = namedTObject3;
						}
					}
				}
				// Workbench prototypes. Without a class, prototypes that use the base parameter
				// but do not match the base class are dropped, as are plain workbenches already on
				// the page. With a class, both conditions are required. Card prototypes need the
				// Evaluation filter and others need My; for example, the Indicator filter shows
				// only card prototypes.
				if (list.Contains(AlfaViewEntry.Types.My) || list.Contains(AlfaViewEntry.Types.Evaluation))
				{
					bool showDataWorkbenches = list.Contains(AlfaViewEntry.Types.My);
					bool showEvaluations = list.Contains(AlfaViewEntry.Types.Evaluation);
					for (int p = 0; p < dwPrototypes.Count; p++)
					{
						ContRepoViewEntry dwPrototype = dwPrototypes[p];
						if (!CheckMetaModelObjectExists(dwPrototype))
						{
							continue;
						}
						(bool usesBaseParameter, bool matchesBaseClass) = isBaseObjectDWB(dwPrototype);
						if (!flag2)
						{
							if (usesBaseParameter && !matchesBaseClass)
							{
								continue;
							}
							// Loads the workbench definitions when none are loaded yet, so the
							// name lookup below can succeed.
							if (base.Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.Count == 0)
							{
								base.Cntx.ModelSource.DataWorkbenchManager.ReadFromDatabase();
							}
							DataWorkbenchDef dwDef = base.Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(dwPrototype.Name);
							if (dwDef != null && string.IsNullOrEmpty(dwPrototype.ConfigName) && alfaViewEntry.SubEntries.Find((AlfaViewEntry e) => e.Type == AlfaViewEntry.Types.My && e.Name == dwDef.Name) != null)
							{
								continue;
							}
						}
						else if (!usesBaseParameter || !matchesBaseClass)
						{
							continue;
						}
						bool isCard = DataWorkbenchConfig.GetCurrentVisualizationType(dwPrototype.PresObjConfig) == DataWorkbenchConfig.DataWorkbenchVisualizationTypes.Card;
						if ((!showEvaluations && isCard) || (!showDataWorkbenches && !isCard))
						{
							continue;
						}
						string prototypeKey = dwPrototype.Name + "_" + dwPrototype.Type.ToString() + "_" + dwPrototype.ConfigName;
						if (!list2.Contains(prototypeKey))
						{
							list2.Add(prototypeKey);
							alfaDataSet2.AddEmptyRow();
							string prototypePicture = GetConfigVisualizationPicture(dwPrototype.PresObjConfig);
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Picture", GenericListDef.ListOptionsDef.CreateImageDefinitionString(prototypePicture, "", ""));
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "ItemName", dwPrototype.Caption);
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Hint", dwPrototype.Description);
							alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Selected", aValue: false);
							alfaDataSet2[alfaDataSet2.Count - 1].Reference = new AlfaReference(-1, num++, 0);
							alfaDataSet2[alfaDataSet2.Count - 1].Tag = dwPrototype;
						}
					}
				}
				if (list.Contains(AlfaViewEntry.Types.ObjectView) || list.Contains(AlfaViewEntry.Types.PropertyGroup) || list.Contains(AlfaViewEntry.Types.My) || list.Contains(AlfaViewEntry.Types.Evaluation) || list.Contains(AlfaViewEntry.Types.Report) || list.Contains(AlfaViewEntry.Types.GraphicView))
				{
					bool num4 = list.Contains(AlfaViewEntry.Types.Evaluation);
					// True when Evaluation is the only type of interest among My, Report and
					// GraphicView. In that case only card workbenches are kept among the class
					// settings items.
					bool flag5 = list.Contains(AlfaViewEntry.Types.Evaluation) && !list.Contains(AlfaViewEntry.Types.My) && !list.Contains(AlfaViewEntry.Types.Report) && !list.Contains(AlfaViewEntry.Types.GraphicView);
					string text22 = objectView.ObjectViewDef.ClassName;
					if (!flag2)
					{
						// Content areas without a class read the global settings name; class-based
						// ones read the base object's class and stereotype.
						text22 = "ALFA_GLOBAL_CLASS_SETTINGS";
					}
					else
					{
						AlfaReference alfaReference = objectView.BaseReference;
						if (!AlfaReference.IsNullOrEmpty(alfaReference))
						{
							text22 = base.Cntx.GetClassAndStereotypeName(alfaReference);
						}
					}
					List<ContRepoViewEntry> list3 = configEntries;
					for (int n = 0; n < list3.Count; n++)
					{
						ContRepoViewEntry contRepoViewEntry4 = list3[n];
						// My configs are left out here because they are offered through the
						// prototypes above.
						if (contRepoViewEntry4.Type == AlfaViewEntry.Types.My || !VisualizeCurrentEntry(contRepoViewEntry4, list) || !CanShowEntry(contRepoViewEntry4.Type, contRepoViewEntry4.Name, array, contRepoViewEntry4.PresObjConfig))
						{
							continue;
						}
						string item3 = contRepoViewEntry4.Name + "_" + contRepoViewEntry4.Type.ToString() + "_" + contRepoViewEntry4.ConfigName;
						if (!list2.Contains(item3))
						{
							list2.Add(item3);
							alfaDataSet2.AddEmptyRow();
							int rowIndex = alfaDataSet2.Count - 1;
							string text23 = contRepoViewEntry4.Caption;
							if (string.IsNullOrEmpty(text23))
							{
								text23 = GetEntryCaption(contRepoViewEntry4, null);
							}
							string text24 = GetEntryIcon(contRepoViewEntry4, contRepoViewEntry4.PresObjConfig);
							string text25 = GetHintFromSystemContentRepoItem(base.Cntx.ModelSource, contRepoViewEntry4, allIndicators);
							alfaDataSet2.PutValue(rowIndex, "Picture", GenericListDef.ListOptionsDef.CreateImageDefinitionString(text24, "", ""));
							alfaDataSet2.PutValue(rowIndex, "ItemName", text23);
							alfaDataSet2.PutValue(rowIndex, "Hint", text25);
							alfaDataSet2.PutValue(rowIndex, "Selected", aValue: false);
							alfaDataSet2[rowIndex].Reference = new AlfaReference(1, num++, 0);
							alfaDataSet2[rowIndex].Tag = contRepoViewEntry4;
						}
					}
					// System repository items from the class settings. Each is copied into a
					// ContRepoViewEntry unless it already is one, and workbench items take the
					// user's main usage config, or the base workbench usage when they have no
					// config.
					AlfaClassSettings classSettings = base.Cntx.GetClassSettings(text22);
					if (classSettings != null)
					{
						for (int num5 = 0; num5 < classSettings.SystemContentRepoItems.Count; num5++)
						{
							AlfaViewEntry alfaViewEntry4 = classSettings.SystemContentRepoItems[num5];
							if (VisualizeCurrentEntry(alfaViewEntry4, list) && CanShowEntry(alfaViewEntry4.Type, alfaViewEntry4.Name, array, null))
							{
								ContRepoViewEntry contRepoViewEntry5 = null;
								ContRepoViewEntry contRepoViewEntry6 = new ContRepoViewEntry();
								if (!(alfaViewEntry4 is ContRepoViewEntry contRepoViewEntry7))
								{
									XmlSerializableUtils.CopyTo(alfaViewEntry4, contRepoViewEntry6);
								}
								else
								{
									contRepoViewEntry6 = contRepoViewEntry7;
								}
								if (contRepoViewEntry6.Type == AlfaViewEntry.Types.My)
								{
									DataWorkbenchDef dataWorkbenchDef5 = base.Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(contRepoViewEntry6.Name);
									if (dataWorkbenchDef5 != null)
									{
										contRepoViewEntry5 = GetMainDataWorkbenchUsageCurrentUser(dataWorkbenchDef5.Name, alfaViewEntry4.ConfigName);
										contRepoViewEntry6.PresObjConfig = contRepoViewEntry5?.PresObjConfig;
										if (contRepoViewEntry5 == null && string.IsNullOrEmpty(alfaViewEntry4.ConfigName))
										{
											contRepoViewEntry5 = GetDwbUsageForBaseDwb(dataWorkbenchDef5.Name);
											contRepoViewEntry6.PresObjConfig = contRepoViewEntry5?.PresObjConfig;
										}
									}
								}
								// Card workbenches are shown only when Evaluation is in the
								// filter, and in evaluation-only mode non-card items are dropped.
								if (!num4 && contRepoViewEntry5 != null && DataWorkbenchConfig.GetCurrentVisualizationType(contRepoViewEntry5.PresObjConfig) == DataWorkbenchConfig.DataWorkbenchVisualizationTypes.Card)
								{
									continue;
								}
								if (flag5 && (contRepoViewEntry5 == null || DataWorkbenchConfig.GetCurrentVisualizationType(contRepoViewEntry5.PresObjConfig) != DataWorkbenchConfig.DataWorkbenchVisualizationTypes.Card))
								{
									continue;
								}
								if (list2.Contains(contRepoViewEntry6.Name + contRepoViewEntry6.Type.ToString()))
								{
									continue;
								}
								list2.Add(contRepoViewEntry6.Name + contRepoViewEntry6.Type.ToString());
								alfaDataSet2.AddEmptyRow();
								// The caption comes from a bare entry with only type, name and
								// caption, so the config name plays no part in it.
								AlfaViewEntry alfaViewEntry5 = new AlfaViewEntry();
								alfaViewEntry5.Type = contRepoViewEntry6.Type;
								alfaViewEntry5.Name = contRepoViewEntry6.Name;
								alfaViewEntry5.Caption = contRepoViewEntry6.Caption;
								string text26 = GetEntryCaption(alfaViewEntry5, null);
								string text27 = GetEntryIcon(contRepoViewEntry6, contRepoViewEntry6.PresObjConfig);
								string text28 = GetHintFromSystemContentRepoItem(base.Cntx.ModelSource, alfaViewEntry5, allIndicators);
								alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Picture", GenericListDef.ListOptionsDef.CreateImageDefinitionString(text27, "", ""));
								alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "ItemName", text26);
								alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Hint", text28);
								alfaDataSet2.PutValue(alfaDataSet2.Count - 1, "Selected", aValue: false);
								alfaDataSet2[alfaDataSet2.Count - 1].Reference = new AlfaReference(1, num++, 0);
								alfaDataSet2[alfaDataSet2.Count - 1].Tag = contRepoViewEntry6;
							}
						}
					}
				}
				alfaDataSet2.Sort();
				alfaDataSet.AddDataSet(alfaDataSet2);
			}
			// Row ids are generated after all sections are in place.
			alfaDataSet?.GenerateRowID();
			if (initialDataSet == null)
			{
				initialDataSet = new AlfaDataSet();
				initialDataSet.CopyFrom(alfaDataSet);
			}
			return alfaDataSet;
		}

		private (bool, bool) isBaseObjectDWB(ContRepoViewEntry dwUsage)
		{
			bool item = false;
			bool item2 = false;
			try
			{
				string baseClass = DataWorkbenchConfig.GetBaseClass(dwUsage.PresObjConfig);
				if (!AlfaReference.IsNullOrEmpty(mainPo.View.BaseReference))
				{
					string classAndStereotypeName = base.Cntx.GetClassAndStereotypeName(mainPo.View.BaseReference);
					if (classAndStereotypeName == baseClass && !string.IsNullOrEmpty(classAndStereotypeName))
					{
						item2 = true;
					}
				}
				else
				{
					item2 = string.IsNullOrEmpty(baseClass);
				}
				if (base.Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.Count == 0)
				{
					base.Cntx.ModelSource.DataWorkbenchManager.ReadFromDatabase();
				}
				DataWorkbenchDef dataWorkbench = base.Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.FindByName(dwUsage.Name);
				if (dataWorkbench != null)
				{
					if (dataWorkbench.QueryType == DataWorkbenchDef.QueryTypes.NativeSql)
					{
						AlfaNativeSql alfaNativeSql = new AlfaNativeSql(dataWorkbench.Query);
						NativeSqlParser nativeSqlParser = new NativeSqlParser(base.Cntx.ModelSource);
						nativeSqlParser.Parse(alfaNativeSql.Statement);
						NativeSqlParamArray parameters = nativeSqlParser.GetParams();
						// Native SQL is parsed with its own parser; other queries go through the
						// general SQL parser. Both search the parameter names for the two
						// spellings.
						item = parameters.FindByName("@BASE") != null || parameters.FindByName(":BASE") != null;
					}
					else
					{
						AlfaStrArray paramNames = AlfaSqlParser.GetParser(dataWorkbench.Query, base.Cntx.ModelSource).CreateQuery(dataWorkbench.Query).GetParameters()
							.GetParamNames();
						item = paramNames.Contains(":BASE") || paramNames.Contains("@BASE");
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Csm, ex.Message, ex, bCritical: false, "isBaseObjectDWB", "C:\\a\\1\\s\\Core\\PrideRen\\SubViews\\ContentAreaAddContentSubView.cs", 1906);
			}
			return (item, item2);
		}

		/// <summary>
		/// Lets reports and graphic views through only when they are not profile-restricted or
		/// excluded and apply to this class. A report with a base reference query always applies.
		/// Otherwise the base classes, plus any ApplicableToClass from the JSON config, must share
		/// a name with the parents. No base classes means everywhere, and other types pass.
		/// </summary>
		private bool CanShowEntry(AlfaViewEntry.Types aType, string aName, IList<string> contentAreaClassNames, string additionalConfiguration)
		{
			if (aType == AlfaViewEntry.Types.Report)
			{
				AlfaReport alfaReport = base.Cntx.ModelSource.ReportManager.GetReport(aName);
				if (alfaReport != null && alfaReport.ViewDef != null)
				{
					AlfaViewDef viewDef = alfaReport.ViewDef;
					if (AlfaView.IsViewProfileRestricted(base.Cntx.ModelSource, viewDef))
					{
						return false;
					}
					if (base.Cntx.ModelSource.Solution.IsViewExcluded(viewDef))
					{
						return false;
					}
					if (!string.IsNullOrEmpty(alfaReport.BaseRefQuery))
					{
						return true;
					}
					AlfaStrArray baseClasses = alfaReport.BaseClasses;
					if (!string.IsNullOrEmpty(additionalConfiguration))
					{
						string applicableToClass = JsonUtils.DeserializeObject<ViewOrReportContentItemConfiguration>(additionalConfiguration).ApplicableToClass;
						if (!string.IsNullOrEmpty(applicableToClass))
						{
							baseClasses = new AlfaStrArray(baseClasses);
							baseClasses.Adjoin(applicableToClass);
						}
					}
					if (baseClasses.Count == 0)
					{
						return true;
					}
					// Example: base classes ["Project"] and parents ["Project", "Object"] share
					// "Project", so the entry is shown.
					return baseClasses.Intersect(contentAreaClassNames).Any();
				}
			}
			else if (aType == AlfaViewEntry.Types.GraphicView)
			{
				AlfaViewDef alfaViewDef = base.Cntx.ModelSource.ViewManager.Views.Find((AlfaViewDef v) => v.Name == aName);
				if (alfaViewDef != null)
				{
					if (AlfaView.IsViewProfileRestricted(base.Cntx.ModelSource, alfaViewDef))
					{
						return false;
					}
					if (base.Cntx.ModelSource.Solution.IsViewExcluded(alfaViewDef))
					{
						return false;
					}
					AlfaStrArray baseClasses2 = alfaViewDef.BaseClasses;
					if (!string.IsNullOrEmpty(additionalConfiguration))
					{
						string applicableToClass2 = JsonUtils.DeserializeObject<ViewOrReportContentItemConfiguration>(additionalConfiguration).ApplicableToClass;
						if (!string.IsNullOrEmpty(applicableToClass2))
						{
							baseClasses2 = new AlfaStrArray(baseClasses2);
							baseClasses2.Adjoin(applicableToClass2);
						}
					}
					if (baseClasses2.Count == 0)
					{
						return true;
					}
					return baseClasses2.Intersect(contentAreaClassNames).Any();
				}
			}
			return true;
		}

		/// <summary>
		/// Checks, by reference, only the profile restriction and solution exclusion of a report or
		/// graphic view. Any exception counts as showable.
		/// </summary>
		private bool CanShowEntry(AlfaViewEntry.Types aType, AlfaReference aRef)
		{
			try
			{
				if (aType == AlfaViewEntry.Types.Report)
				{
					AlfaReport report = base.Cntx.ModelSource.ReportManager.GetReport(aRef);
					if (report.ViewDef != null)
					{
						AlfaViewDef viewDef = report.ViewDef;
						if (AlfaView.IsViewProfileRestricted(base.Cntx.ModelSource, viewDef))
						{
							return false;
						}
						if (base.Cntx.ModelSource.Solution.IsViewExcluded(viewDef))
						{
							return false;
						}
					}
				}
				else if (aType == AlfaViewEntry.Types.GraphicView)
				{
					AlfaViewDef alfaViewDef = base.Cntx.ModelSource.ViewManager.Views.Find((AlfaViewDef v) => v.Reference == aRef);
					if (alfaViewDef != null)
					{
						if (AlfaView.IsViewProfileRestricted(base.Cntx.ModelSource, alfaViewDef))
						{
							return false;
						}
						if (base.Cntx.ModelSource.Solution.IsViewExcluded(alfaViewDef))
						{
							return false;
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return true;
		}

		/// <summary>
		/// Picks the caption. An explicit caption comes first, then the model object's caption or
		/// name. Instanced workbench configs use the prototype caption as is. Indicators show
		/// "parameter/name" untranslated. The entry name is the final fallback.
		/// </summary>
		public string GetEntryCaption(AlfaViewEntry subEntry, AlfaViewEntry aUsage)
		{
			ContRepoViewEntry dwUsage = new ContRepoViewEntry(aUsage);
			AlfaModelSource modelSource = base.Cntx.ModelSource;
			if (!string.IsNullOrEmpty(subEntry.Caption))
			{
				return Tr.TranslateMM(subEntry.Caption);
			}
			if (subEntry.Type == AlfaViewEntry.Types.Report)
			{
				AlfaReport report = modelSource.ReportManager.GetReport(subEntry.Name);
				if (report != null)
				{
					if (!string.IsNullOrEmpty(report.Caption))
					{
						return Tr.TranslateMM(report.Caption);
					}
					return Tr.TranslateMM(report.Name);
				}
			}
			else if (subEntry.Type == AlfaViewEntry.Types.My)
			{
				if (subEntry.IsSystemRepoItem || string.IsNullOrEmpty(subEntry.ConfigName))
				{
					string text = subEntry.Name;
					DataWorkbenchDef dataWorkbench = modelSource.DataWorkbenchManager.DataWorkbenches.FindByName(text);
					if (dataWorkbench != null)
					{
						if (!string.IsNullOrEmpty(dataWorkbench.Caption))
						{
							return Tr.TranslateMM(dataWorkbench.Caption);
						}
						return Tr.TranslateMM(dataWorkbench.Name);
					}
				}
				else
				{
					dwUsage = dwSubitemUsages.Find((ContRepoViewEntry u) => u.ConfigName == subEntry.ConfigName);
					if (dwUsage != null)
					{
						ContRepoViewEntry contRepoViewEntry = dwPrototypes.Find((ContRepoViewEntry u) => u.ViewConfigRef == dwUsage.ParentRepItem);
						if (contRepoViewEntry != null)
						{
							return contRepoViewEntry.Caption;
						}
					}
					else
					{
						DataWorkbenchDef dataWorkbench2 = modelSource.DataWorkbenchManager.DataWorkbenches.FindByName(subEntry.Name);
						if (dataWorkbench2 != null)
						{
							if (!string.IsNullOrEmpty(dataWorkbench2.Caption))
							{
								return Tr.TranslateMM(dataWorkbench2.Caption);
							}
							return Tr.TranslateMM(dataWorkbench2.Name);
						}
					}
				}
			}
			else
			{
				if (subEntry.Type == AlfaViewEntry.Types.Indicator)
				{
					return subEntry.Parameter + "/" + subEntry.Name;
				}
				if (subEntry.Type == AlfaViewEntry.Types.PropertyGroup)
				{
					AlfaPropertyGroup alfaPropertyGroup = modelSource.ClassModelManager.PropertyGroups.Find((AlfaPropertyGroup p) => p.Name == subEntry.Name);
					string text2 = subEntry.Name;
					if (!string.IsNullOrEmpty(subEntry.Caption))
					{
						text2 = subEntry.Caption;
					}
					else if (alfaPropertyGroup != null && !string.IsNullOrEmpty(alfaPropertyGroup.Caption))
					{
						text2 = alfaPropertyGroup.Caption;
					}
					return Tr.TranslateMM(text2);
				}
				if (subEntry.Type == AlfaViewEntry.Types.ObjectView)
				{
					AlfaObjectViewDef alfaObjectViewDef = modelSource.ViewManager.ObjectViews.FindByName(subEntry.Name);
					if (alfaObjectViewDef != null)
					{
						if (!string.IsNullOrEmpty(alfaObjectViewDef.Caption))
						{
							return Tr.TranslateMM(alfaObjectViewDef.Caption);
						}
						return Tr.TranslateMM(((AlfaObjectDef)alfaObjectViewDef).Name);
					}
				}
				else if (subEntry.Type == AlfaViewEntry.Types.GraphicView)
				{
					AlfaViewDef alfaViewDef = modelSource.ViewManager.Views.FindByName(subEntry.Name);
					if (alfaViewDef != null)
					{
						if (!string.IsNullOrEmpty(alfaViewDef.Caption))
						{
							return Tr.TranslateMM(alfaViewDef.Caption);
						}
						return Tr.TranslateMM(((AlfaObjectDef)alfaViewDef).Name);
					}
				}
			}
			return Tr.TranslateMM(subEntry.Name);
		}

		/// <summary>
		/// Chooses a report icon. For business chart reports the serialized XML is searched for
		/// chart type names in a fixed order and the first hit wins; for example XML with both Bar
		/// and Line gets the bar icon. Gantt and Kanban templates pass their template name to
		/// GetIcon.
		/// </summary>
		public string GetReportEntryIcon(string aName)
		{
			string icon = GetIcon(AlfaViewEntry.Types.Report.ToString());
			AlfaReport alfaReport = base.Cntx.ModelSource.ReportManager.Reports.Find(aName);
			if (alfaReport != null)
			{
				if (alfaReport.Template == "BusinessChartReport")
				{
					string text = alfaReport.WriteXmlContent();
					if (text.Contains(AlfaUIControlTexts.Bar.ToString()))
					{
						icon = GetIcon(ListIconTypes.BarChart.ToString());
					}
					else if (text.Contains(AlfaUIControlTexts.Line.ToString()))
					{
						icon = GetIcon(ListIconTypes.LineChart.ToString());
					}
					else if (text.Contains(AlfaUIControlTexts.Pie.ToString()))
					{
						icon = GetIcon(ListIconTypes.PieChart.ToString());
					}
					else if (text.Contains(AlfaUIControlTexts.Radar.ToString()))
					{
						icon = GetIcon(ListIconTypes.RadarChart.ToString());
					}
					else if (text.Contains(AlfaUIControlTexts.Doughnut.ToString()))
					{
						icon = GetIcon(ListIconTypes.DoughnutChart.ToString());
					}
					else if (text.Contains(ListIconTypes.WaterFallChart.ToString()))
					{
						icon = GetIcon(ListIconTypes.WaterFallChart.ToString());
					}
					else if (text.Contains(ListIconTypes.SplineAreaChart.ToString()))
					{
						icon = GetIcon(ListIconTypes.SplineAreaChart.ToString());
					}
					else if (text.Contains(ListIconTypes.SplineChart.ToString()))
					{
						icon = GetIcon(ListIconTypes.SplineChart.ToString());
					}
					else if (text.Contains(AlfaUIControlTexts.Area.ToString()))
					{
						icon = GetIcon(ListIconTypes.AreaChart.ToString());
					}
				}
				else if (alfaReport.Template == "GanttReport")
				{
					icon = GetIcon(alfaReport.Template);
				}
				else if (alfaReport.Template == "KanbanReport")
				{
					icon = GetIcon(alfaReport.Template);
				}
			}
			return icon;
		}

		/// <summary>
		/// Reports get a template-based icon, My entries get an icon from their visualization, and
		/// all other types use their type name as the key.
		/// </summary>
		public string GetEntryIcon(AlfaViewEntry aEntry, string presObjConfig)
		{
			string result = GetIcon("");
			if (aEntry.Type == AlfaViewEntry.Types.Report)
			{
				result = GetReportEntryIcon(aEntry.Name);
			}
			else if (aEntry.Type == AlfaViewEntry.Types.My)
			{
				result = GetConfigVisualizationPicture(presObjConfig);
			}
			else
			{
				result = GetIcon(aEntry.Type.ToString());
			}
			return result;
		}

		/// <summary>
		/// Returns the hint text. The entry's own description comes first, then the description or
		/// comment of the report, workbench or graphic view, then the indicator's comments. Errors
		/// are logged and give an empty string.
		/// </summary>
		public static string GetHintFromSystemContentRepoItem(AlfaModelSource ms, AlfaViewEntry entry, List<NamedTObject<IndicatorType>> allIndicators)
		{
			string result = "";
			try
			{
				if (!string.IsNullOrEmpty(entry.Description))
				{
					result = Tr.TranslateMM(entry.Description);
				}
				else
				{
					if (entry.Type == AlfaViewEntry.Types.Report)
					{
						AlfaReport report = ms.ReportManager.GetReport(entry.Name);
						if (report != null)
						{
							return Tr.TranslateMM(report.Description);
						}
					}
					else if (entry.Type == AlfaViewEntry.Types.My)
					{
						DataWorkbenchDef dataWorkbench = ms.DataWorkbenchManager.GetDataWorkbench(entry.Name);
						if (dataWorkbench != null)
						{
							return Tr.TranslateMM(dataWorkbench.Description);
						}
					}
					else if (entry.Type == AlfaViewEntry.Types.GraphicView)
					{
						AlfaViewDef graphicViewDef = ms.ViewManager.GetGraphicViewDef(entry.Name);
						if (graphicViewDef != null)
						{
							return Tr.TranslateMM(graphicViewDef.Comment);
						}
					}
					else if (entry.Type == AlfaViewEntry.Types.Indicator && allIndicators.Find((NamedTObject<IndicatorType> i) => i.Object.NameInvariant == entry.Name && i.Object.EvaluationType.NameInvariant == entry.Parameter) is NamedTObject<IndicatorType> namedTObject)
					{
						result = namedTObject.Object.Comments;
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Csm, ex.Message, ex, bCritical: false, "GetHintFromSystemContentRepoItem", "C:\\a\\1\\s\\Core\\PrideRen\\SubViews\\ContentAreaAddContentSubView.cs", 2160);
			}
			return result;
		}

		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public void OnSubmit(IAlfaView aView, IAlfaControl aControl)
		{
			// The list control's data set holds the user's toggles and the source objects in the
			// row Tags, which SubmitControls reads.
			AlfaDataSet ds = (aView.FindControl(ContentAreaAddContentSubView.ListControlName) as AlfaControl).DataSet;
			SubmitControls(aView, ds, aControl);
		}
	}
}
