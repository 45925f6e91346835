/*
 * Builds one selectable list per kind of reference data and turns the user's ticks into calls on a
 * ReferenceDataManager. Each list is an AlfaDataSet keyed by its Types value. Init clears the
 * dictionary and runs one Set method per kind. Each Set method queries the model source, adds a
 * Checked column and display info through CreateDataSet, and ticks the rows the manager can
 * already find by name or technical name. Each Get method collects the references of ticked rows,
 * ApplySelection clears the manager and feeds it all of these lists, and CheckDepended ticks the
 * objects the manager reports as dependents. The manager and its model source are shared by all
 * these steps, so the constructor stores both before Init runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaCore.ContentAreaRepository;

namespace AlfaCore.ReferenceData
{
	/// <summary>
	/// Holds the selectable data sets for one ReferenceDataManager. The ticks live only in the
	/// Checked column of those sets, so the sets themselves carry the selection between Init and
	/// ApplySelection.
	/// </summary>
	public class ReferenceDataCollection
	{
		/// <summary>
		/// Keys for DataSets and the Tag of each data set. The values are written out, so
		/// reordering the members would not change their numbers.
		/// </summary>
		public enum Types
		{
			Evaluation = 0,
			Role = 1,
			Priorizationscheme = 2,
			ITPortfolio = 3,
			DiagramView = 4,
			ColorRuleGroup = 5,
			ColorRuleFree = 6,
			ClassConfig = 7,
			UserProfile = 8,
			CostType = 9,
			IncomeType = 10,
			ConsistencyMonitor = 11,
			SystemDateMonitor = 12,
			NotificationMonitor = 13,
			BusinessQuestion = 14,
			BusinessQuestionGroup = 15,
			DataQualityRuleGroup = 16,
			DataQualityRule = 17,
			DataActionGroup = 18,
			DataAction = 19,
			DataActionRule = 20,
			DataWorkbenchUsage = 21,
			ContentAreaDefaultView = 22,
			HelpContextContent = 23,
			UITheme = 24,
			UIStyleGroup = 25
		};

		/// <summary>
		/// Model source taken from the manager; every Set method queries it.
		/// </summary>
		private AlfaModelSource ms;
		/// <summary>
		/// Manager that decides which rows start ticked, through FindByID, and that receives the
		/// final selection in ApplySelection and the dependents in CheckDepended.
		/// </summary>
		private ReferenceDataManager manager;

		/// <summary>
		/// Type used by CurrentDataSet and SetCheckedRows(bool). As an unassigned field it starts
		/// at Evaluation, the member with value 0.
		/// </summary>
		public ReferenceDataCollection.Types Current;

		/// <summary>
		/// One data set per type, filled only by CreateDataSet. GetDataSet and the Get methods
		/// index it directly, so asking for a type with no entry throws KeyNotFoundException.
		/// </summary>
		public Dictionary<ReferenceDataCollection.Types, AlfaDataSet> DataSets = new Dictionary<ReferenceDataCollection.Types, AlfaDataSet>();

		/// <summary>
		/// Init reads both ms and manager, so both are assigned before it runs. The view
		/// configuration table passed to Init also comes from the manager.
		/// </summary>
		public ReferenceDataCollection(ReferenceDataManager aManager)
		{
			manager = aManager;
			ms = aManager.MS;
			Init(aManager.ViewConfigurationTable);
		}

		/// <summary>
		/// Labels are translated on each call. The list holds 21 entries in its own order, which is
		/// not the enum order. CostType, IncomeType, DataWorkbenchUsage, ContentAreaDefaultView and
		/// UIStyleGroup have no entry.
		/// </summary>
		public static List<NamedTObject<ReferenceDataCollection.Types>> GetItemsForSelector() {
			return new List<NamedTObject<ReferenceDataCollection.Types>> {
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Evaluation Types"), ReferenceDataCollection.Types.Evaluation),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Portfolios"), ReferenceDataCollection.Types.ITPortfolio),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Prioritization Schemes"), ReferenceDataCollection.Types.Priorizationscheme),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Diagram Views"), ReferenceDataCollection.Types.DiagramView),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Color Rule Groups"), ReferenceDataCollection.Types.ColorRuleGroup),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Color Rules"), ReferenceDataCollection.Types.ColorRuleFree),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Class Configurations"), ReferenceDataCollection.Types.ClassConfig),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Roles"), ReferenceDataCollection.Types.Role),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("User Profiles"), ReferenceDataCollection.Types.UserProfile),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Business Questions Groups"), ReferenceDataCollection.Types.BusinessQuestionGroup),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Business Questions"), ReferenceDataCollection.Types.BusinessQuestion),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Data Quality Rule Groups"), ReferenceDataCollection.Types.DataQualityRuleGroup),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Data Quality Rules"), ReferenceDataCollection.Types.DataQualityRule),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Data Action Groups"), ReferenceDataCollection.Types.DataActionGroup),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Data Actions"), ReferenceDataCollection.Types.DataAction),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Data Action Rules"), ReferenceDataCollection.Types.DataActionRule),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Consistency Monitors"), ReferenceDataCollection.Types.ConsistencyMonitor),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("System Date Monitors"), ReferenceDataCollection.Types.SystemDateMonitor),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Notification Monitors"), ReferenceDataCollection.Types.NotificationMonitor),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("Help Context Contents"), ReferenceDataCollection.Types.HelpContextContent),
				new NamedTObject<ReferenceDataCollection.Types>(Tr.Translate("User Interface Themes"), ReferenceDataCollection.Types.UITheme)
			};
		}

		public AlfaDataSet CurrentDataSet
		{
			// When Current has no entry, this returns a new empty data set, so anything written to
			// that result is not kept in DataSets.
			get { return (DataSets.ContainsKey(Current) ? DataSets[Current] : new AlfaDataSet()); }
		}

		// Initializes the Reference Data Collection
		public void Init(ViewConfigurationTable ct)
		{
			// CreateDataSet uses Dictionary.Add, which throws on a duplicate key, so a repeated
			// Init must start from an empty dictionary.
			DataSets.Clear();
			// Each Set call queries one class and stores one data set. The order decides the order
			// of DataSets entries, which SetCheckedRows(refs, ...) walks.
			SetEvaluations();
			SetRoles();
			SetPrioritizationSchemes();
			SetITPortfolios();
			SetDiagramViews();
			SetColorRuleGroups();
			SetColorRules();
			SetClasses();
			SetUserProfiles();
			SetCostTypes();
			SetIncomeTypes();
			SetConsistencyMonitors();
			SetSystemDateMonitors();
			SetNotificationMonitors();
			SetBusinessQuestionGroups();
			SetBusinessQuestions();
			SetDataQualityRuleGroups();
			SetDataQualityRules();
			// Only this loader needs the view configuration table, because the table builds its
			// SQL query.
			SetDataWorkbenchUsages(ct);
            SetHelpContextContent();
            SetContentAreaDefaultViews();
            SetDataActionGroups();
            SetDataActions();
            SetDataActionRules();
            SetUIThemes();
        }

        /// <summary>
        /// Throws KeyNotFoundException for a type with no stored data set. For example,
        /// UIStyleGroup is not loaded by Init.
        /// </summary>
        public AlfaDataSet GetDataSet(Types aType)
		{
			return DataSets[aType];
		}

		/// <summary>
		/// Prepares a freshly queried data set for the selector and stores it. It adds the Checked
		/// column, builds the column display info, tags the set with its type and adds it under
		/// that type.
		/// </summary>
		private void CreateDataSet(AlfaDataSet ds, Types aType)
		{
			// Added before the column infos so that GetColIndex("Checked") below finds the new
			// column.
			ds.AddColumn("Checked", AlfaValueType.Boolean, true);
			ds.Info = new AlfaDataSetInfo();

			// The five types keyed by technical name also show that column, placed before the Name
			// column.
			if (aType == Types.DataQualityRule || 
				aType == Types.DataQualityRuleGroup || 
				aType == Types.DataActionGroup || 
				aType == Types.DataAction || 
				aType == Types.DataActionRule)
            {
                ds.Info.CreateColInfo(Tr.Translate("TechnicalName"), ds.GetColIndex("TechnicalName"));
            }

			ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Name"));
            // The Checked column is shown under the translated heading "Save".
            ds.Info.CreateColInfo(Tr.Translate("Save"), ds.GetColIndex("Checked"), 25, true);
			// The tag lets code that holds only the data set know which type it lists.
			ds.Tag = aType;

			// Throws ArgumentException if the type is already present, for example when a Set
			// method runs twice without Init clearing the dictionary.
			DataSets.Add(aType, ds);
		}

		/// <summary>
		/// Rebuilds the manager's content from the current ticks. It clears the manager, then adds
		/// each type's ticked references in a fixed order, starting with class configurations.
		/// Types with nothing ticked are still passed on as empty arrays.
		/// </summary>
		public void ApplySelection()
		{
			manager.Clear();

			// This first instance is replaced by the result of the first Get call.
			AlfaRefArray arr = new AlfaRefArray();

			arr = GetClasses();
			manager.AddClassConfigurations(arr);

			arr = GetRoles();
			manager.AddRoles(arr);

			arr = GetEvaluations();
			manager.AddEvaluations(arr);

			arr = GetITPortfolios();
			manager.AddITPortfolios(arr);

			arr = GetPrioritizationSchemes();
			manager.AddPrioritizationSchemes(arr);

			arr = GetDiagramViews();
			manager.AddDiagramViews(arr);

			arr = GetColorRuleGroups();
			manager.AddColorRuleGroups(arr);

			arr = GetColorRules();
			manager.AddColorRules(arr);

			arr = GetUserProfiles();
			manager.AddUserProfiles(arr);

			arr = GetIncomeTypes();
			manager.AddIncomeTypes(arr);

			arr = GetCostTypes();
			manager.AddCostTypes(arr);

			arr = GetConsistencyMonitors();
			manager.AddConsistencyMonitors(arr);

			arr = GetSystemDateMonitors();
			manager.AddSystemDateMonitors(arr);

			arr = GetNotificationMonitors();
			manager.AddNotificationMonitors(arr);

			arr = GetBusinessQuestionGroups();
			manager.AddBusinessQuestionGroups(arr);

			arr = GetBusinessQuestions();
			manager.AddBusinessQuestions(arr);

			arr = GetDataQualityRuleGroups();
			manager.AddDataQualityRuleGroups(arr);

			arr = GetDataQualityRules();
			manager.AddDataQualityRules(arr);

			arr = GetDataWorkbenchUsages();
			manager.AddDataWorkbenchUsages(arr, null, null);

            arr = GetHelpCotextContents();
            manager.AddHelpContextContents(arr);

			// Ticked data actions are read once, before the groups. The same array goes to
			// AddDataActionGroups, AddDataActions and AddDataActionRules, so all three see one
			// list.
			AlfaRefArray arrActions = GetDataActions();
			arr = GetDataActionGroups();
			manager.AddDataActionGroups(arr, arrActions);

			manager.AddDataActions(arrActions);

			arr = GetDataActionRules();
			manager.AddDataActionRules(arr, arrActions);

            arr = GetUIThemes();
            manager.AddUIThemes(arr);
        }

		/// <summary>
		/// Loads evaluation types ordered by name and ticks each row whose name the manager already
		/// finds under "EvaluationType". The other Set methods follow this pattern with their own
		/// class, key column and lookup class.
		/// </summary>
		public void SetEvaluations()
		{
			AlfaSql sql = new AlfaSql("EvaluationType", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.Evaluation);

			for (int i = 0; i < ds.Count; i++)
            {
                string name = ds.GetString(i, "Name");
                IDEntry entry = new IDEntry("Name", name);

                // A non-null result means the manager already holds an object with this name, so
                // the row starts ticked. Otherwise the Checked value keeps whatever AddColumn gave
                // it.
                if (manager.FindByID("EvaluationType", entry) != null)
                {
                    ds[i].Values[ds.GetColIndex("Checked")].Set(true);
                }

                // Runs for every row, ticked or not, so each Checked cell gets its cell info.
                ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		/// <summary>
		/// Returns the references of the ticked evaluation rows in row order; a data set with no
		/// ticked rows gives an empty array. The other Get methods that return AlfaRefArray work
		/// the same way on their own type.
		/// </summary>
		public AlfaRefArray GetEvaluations()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.Evaluation];

			for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow r = ds[i];
                if (r.GetBool(ds.GetColIndex("Checked")))
                {
                    res.Add(r.Reference);
                }
			}

			return res;
		}

		/// <summary>
		/// Lists income types by name; rows start ticked when the manager finds the name under
		/// "IncomeType".
		/// </summary>
		public void SetIncomeTypes()
		{
			AlfaSql sql = new AlfaSql("IncomeType", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.IncomeType);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);

				if (manager.FindByID("IncomeType", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetIncomeTypes()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.IncomeType];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Lists business questions by name; the lookup class is "BusinessQuestion".
		/// </summary>
		public void SetBusinessQuestions()
		{
			AlfaSql sql = new AlfaSql("BusinessQuestion", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.BusinessQuestion);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);

				if (manager.FindByID("BusinessQuestion", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		/// <summary>
		/// Data quality rule groups are keyed by technical name. They are listed and ordered by it,
		/// rows without one are left out, and the manager lookup uses a "TechnicalName" entry.
		/// </summary>
		public void SetDataQualityRuleGroups()
		{
			AlfaSql sql = new AlfaSql("DataQualityRuleGroup", "TechnicalName,Name", "TechnicalName");
			// Keeps only rows with a technical name, since that value is the lookup key and is
			// shown in its own column.
			sql.Where = "( AND TechnicalName IS NOT NULL )";
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.DataQualityRuleGroup);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "TechnicalName");
				IDEntry entry = new IDEntry("TechnicalName", name);

				if (manager.FindByID("DataQualityRuleGroup", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		/// <summary>
		/// Builds the list from a raw SQL query that the view configuration table produces, not
		/// from a class query.
		/// </summary>
		public void SetDataWorkbenchUsages(ViewConfigurationTable ct)
		{
			try
			{
				string query = ct.GetDataWorkbenchDefaultViewsQuery(null, false, null);

				AlfaDataSet ds = ms.GetDataSetSql(query);
				// The row references come from the REFSTR column of the raw SQL result, because
				// the query does not go through TorlafenSql, which would give each row its
				// reference.
				ds.SetRowReferenceFromColumn("REFSTR");
				CreateDataSet(ds, Types.DataWorkbenchUsage);

				for (int i = 0; i < ds.Count; i++)
				{
					// The raw result column is read as "NAME", while the lookup entry is built
					// with the key "Name".
					string name = ds.GetString(i, "NAME");
					IDEntry entry = new IDEntry("Name", name);

					if (manager.FindByID("DataWorkbenchUsage", entry) != null)
					{
						ds[i].Values[ds.GetColIndex("Checked")].Set(true);
					}

					ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
				}
			}
			catch (Exception exc)
			{
				// Any failure while loading or ticking is only logged. If it happens before
				// CreateDataSet, no data set is stored for this type.
				LogHelper.WriteError(LogSubjects.Server, exc.Message, exc);
			}
        }

        /// <summary>
        /// Lists GUI definitions of type ObjectView directly from ALFA_GUIDEF. Each row's reference
        /// comes from REFSTR, and a row starts ticked when the manager finds its name under
        /// "DefaultContentArea".
        /// </summary>
        public void SetContentAreaDefaultViews()
        {
            try
            {
                // REFSTR is selected for the row reference and NAME for the display text and the
                // lookup.
                string query = "SELECT D.REFSTR,D.NAME FROM ALFA_GUIDEF D \r\n";
                query += "WHERE D.A_TYPE = 'ObjectView' ";

                AlfaDataSet ds = ms.GetDataSetSql(query);
                // Must run before CreateDataSet stores the set, so every row already carries its
                // reference when a Get method or SetCheckedRows reads it.
                ds.SetRowReferenceFromColumn("REFSTR");
                CreateDataSet(ds, Types.ContentAreaDefaultView);

                for (int i = 0; i < ds.Count; i++)
                {
                    string name = ds.GetString(i, "NAME");
                    IDEntry entry = new IDEntry("Name", name);

                    if (manager.FindByID("DefaultContentArea", entry) != null)
                    {
                        ds[i].Values[ds.GetColIndex("Checked")].Set(true);
                    }

                    ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
                }
            }
            catch (Exception exc)
            {
                // As in SetDataWorkbenchUsages, a failure is only logged, and a failure before
                // CreateDataSet leaves this type without a data set.
                LogHelper.WriteError(LogSubjects.Server, exc.Message, exc);
            }
        }

		/// <summary>
		/// Help context contents have no Name column. The context ID column is renamed to "Name" so
		/// that CreateDataSet and the lookup find it, which makes the context ID both the shown
		/// text and the key.
		/// </summary>
		public void SetHelpContextContent()
		{
			AlfaSql sql = new AlfaSql(AlfaHelpContentManager.HELPCONTEXTCONTENT_Class, AlfaHelpContentManager.HELPCONTEXTCONTENT_ContextID, AlfaHelpContentManager.HELPCONTEXTCONTENT_ContextID);
			string name = "Name";
			AlfaDataSet ds = ms.GetDataSet(sql);
			ds.RenameColumn(AlfaHelpContentManager.HELPCONTEXTCONTENT_ContextID, name);
			CreateDataSet(ds, Types.HelpContextContent);

			for (int i = 0; i < ds.Count; i++)
			{
				// Reads the context ID through its new column name.
				string name2 = ds.GetString(i, name);
				IDEntry entry = new IDEntry(name, name2);

				if (manager.FindByID("HelpContextContent", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		/// <summary>
		/// Collects the ticked help context content rows, in the same way as the other Get methods.
		/// </summary>
		public AlfaRefArray GetHelpCotextContents()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.HelpContextContent];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Collects the ticked workbench usage rows. It throws KeyNotFoundException if
		/// SetDataWorkbenchUsages failed before storing its data set.
		/// </summary>
		public AlfaRefArray GetDataWorkbenchUsages()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.DataWorkbenchUsage];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Same layout as the rule groups: keyed, ordered and filtered by technical name, with the
		/// lookup class "DataQualityRule".
		/// </summary>
		public void SetDataQualityRules()
		{
			AlfaSql sql = new AlfaSql("DataQualityRule", "TechnicalName,Name", "TechnicalName");
			sql.Where = "( AND TechnicalName IS NOT NULL )";
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.DataQualityRule);

			for (int i = 0; i < ds.Count; i++)
            {
                string name = ds.GetString(i, "TechnicalName");
                IDEntry entry = new IDEntry("TechnicalName", name);

                if (manager.FindByID("DataQualityRule", entry) != null)
                {
                    ds[i].Values[ds.GetColIndex("Checked")].Set(true);
                }

                ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetDataQualityRules()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.DataQualityRule];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		public AlfaRefArray GetDataQualityRuleGroups()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.DataQualityRuleGroup];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Lists business question groups by name; the lookup class is "BusinessQuestionGroup".
		/// </summary>
		public void SetBusinessQuestionGroups()
		{
			AlfaSql sql = new AlfaSql("BusinessQuestionGroup", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.BusinessQuestionGroup);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);

				if (manager.FindByID("BusinessQuestionGroup", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetBusinessQuestions()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.BusinessQuestion];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		public AlfaRefArray GetBusinessQuestionGroups()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.BusinessQuestionGroup];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Lists cost types by name; the lookup class is "CostType".
		/// </summary>
		public void SetCostTypes()
		{
			AlfaSql sql = new AlfaSql("CostType", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.CostType);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);

				if (manager.FindByID("CostType", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetCostTypes()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.CostType];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Roles are queried from "RoleType" and looked up under that same class, while the data
		/// set is stored as Types.Role.
		/// </summary>
		public void SetRoles()
		{
			AlfaSql sql = new AlfaSql("RoleType", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.Role);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);

				if (manager.FindByID("RoleType", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetRoles()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.Role];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// User profiles come from ALFA_USERPROFILE, whose column is NAME. The lookup class is that
		/// same table name.
		/// </summary>
		public void SetUserProfiles()
		{
			AlfaSql sql = new AlfaSql("ALFA_USERPROFILE", "NAME", "NAME");
			AlfaDataSet ds = ms.GetDataSet(sql);
			// Renamed so that CreateDataSet and the loop below find the "Name" column used by the
			// other types.
			ds.RenameColumn("NAME", "Name");
			CreateDataSet(ds, Types.UserProfile);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);

				if (manager.FindByID("ALFA_USERPROFILE", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetUserProfiles()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.UserProfile];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Lists consistency monitors by name; the lookup class is "ConsistencyMonitor".
		/// </summary>
		public void SetConsistencyMonitors()
		{
			AlfaSql sql = new AlfaSql("ConsistencyMonitor", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.ConsistencyMonitor);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);

				if (manager.FindByID("ConsistencyMonitor", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetConsistencyMonitors()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.ConsistencyMonitor];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Lists system date monitors by name; the lookup class is "SystemDateMonitor".
		/// </summary>
		public void SetSystemDateMonitors()
		{
			AlfaSql sql = new AlfaSql("SystemDateMonitor", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.SystemDateMonitor);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);

				if (manager.FindByID("SystemDateMonitor", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetSystemDateMonitors()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.SystemDateMonitor];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Lists notification monitors by name; the lookup class is "NotificationMonitor".
		/// </summary>
		public void SetNotificationMonitors()
		{
			AlfaSql sql = new AlfaSql("NotificationMonitor", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.NotificationMonitor);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);

				if (manager.FindByID("NotificationMonitor", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetNotificationMonitors()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.NotificationMonitor];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Stored under Types.Priorizationscheme, while the query and the lookup use the class
		/// "PrioritizationScheme".
		/// </summary>
		public void SetPrioritizationSchemes()
		{
			AlfaSql sql = new AlfaSql("PrioritizationScheme", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.Priorizationscheme);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);
				if (manager.FindByID("PrioritizationScheme", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		/// <summary>
		/// Walks ds.Rows instead of the data set indexer; otherwise it works like the other Get
		/// methods.
		/// </summary>
		public AlfaRefArray GetPrioritizationSchemes()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.Priorizationscheme];
			AlfaDataSetRowArray rows = ds.Rows;
			for (int i = 0; i < rows.Count; i++)
			{
				AlfaDataSetRow r = rows[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Lists IT portfolios by name; the lookup class is "ITPortfolio".
		/// </summary>
		public void SetITPortfolios()
		{
			AlfaSql sql = new AlfaSql("ITPortfolio", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.ITPortfolio);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);
				if (manager.FindByID("ITPortfolio", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetITPortfolios()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.ITPortfolio];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Lists diagram views by name; the lookup class is "DiagramView".
		/// </summary>
		public void SetDiagramViews()
		{
			AlfaSql sql = new AlfaSql("DiagramView", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.DiagramView);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);
				if (manager.FindByID("DiagramView", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetDiagramViews()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.DiagramView];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Lists color rule groups by name; the lookup class is "ColorRuleGroup".
		/// </summary>
		public void SetColorRuleGroups()
		{
			AlfaSql sql = new AlfaSql("ColorRuleGroup", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.ColorRuleGroup);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);
				if (manager.FindByID("ColorRuleGroup", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetColorRuleGroups()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.ColorRuleGroup];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Only color rules with no Group are listed, and they are stored as ColorRuleFree. Rules
		/// that belong to a group do not appear in this set.
		/// </summary>
		public void SetColorRules()
		{
			AlfaSql sql = new AlfaSql("ColorRule", "Name", "Name");
			sql.Where = "Group IS NULL";
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.ColorRuleFree);

			for (int i = 0; i < ds.Count; i++)
            {
                string name = ds.GetString(i, "Name");
                IDEntry entry = new IDEntry("Name", name);

                if (manager.FindByID("ColorRule", entry) != null)
                {
                    ds[i].Values[ds.GetColIndex("Checked")].Set(true);
                }

                ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetColorRules()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.ColorRuleFree];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Class configurations are identified by class name plus stereotype and are ordered by
		/// ShowName, not by class name.
		/// </summary>
		public void SetClasses()
        {
            AlfaSql sql = new AlfaSql(
                "ClassConfiguration",
                "ClassName,Stereotype,ShowName",
                "ShowName");
			AlfaDataSet ds = ms.GetDataSet(sql);
			// Renamed so that CreateDataSet finds a "Name" column for its display info.
			ds.RenameColumn("ClassName", "Name");
			CreateDataSet(ds, Types.ClassConfig);

			for (int i = 0; i < ds.Count; i++)
			{
				// Concatenate name and Stereotype for display
				string name = ds.GetString(i, "Name");
				string stereotype = ds.GetString(i, "Stereotype");
				// For example, the name "Server" with the stereotype "Virtual" gives "Server
				// (Virtual)", and an empty stereotype leaves just "Server".
				string showName = name;
				if (stereotype != "")
				{
					showName += " (" + stereotype + ")";
				}
				// Writes the display text into column index 0 only after name and stereotype were
				// read, so the lookup below still uses the raw values.
				ds[i].Values[0].Set(showName);

				// Both entries must match for the row to start ticked. The same class name with
				// another stereotype counts as a different configuration.
				IDEntry[] entry = new IDEntry[] {
                    new IDEntry("ClassName", name),
					new IDEntry("Stereotype", stereotype) };

				if (manager.FindByID("ClassConfiguration", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		/// <summary>
		/// Collects the ticked class configuration rows; the displayed text changed in SetClasses
		/// does not affect r.Reference.
		/// </summary>
		public AlfaRefArray GetClasses()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.ClassConfig];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];

				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}				
			}

			return res;
		}

		/// <summary>
		/// Collects the ticked data action group rows; ApplySelection passes the result along with
		/// the ticked data actions.
		/// </summary>
		public AlfaRefArray GetDataActionGroups()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.DataActionGroup];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Keyed, ordered and filtered by technical name; the lookup class is "DataActionGroup".
		/// </summary>
		public void SetDataActionGroups()
		{
			AlfaSql sql = new AlfaSql("DataActionGroup", "TechnicalName,Name", "TechnicalName");
			sql.Where = "( AND TechnicalName IS NOT NULL )";
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.DataActionGroup);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "TechnicalName");
				IDEntry entry = new IDEntry("TechnicalName", name);

				if (manager.FindByID("DataActionGroup", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		/// <summary>
		/// ApplySelection calls this before the groups and rules, because all three manager calls
		/// take its result.
		/// </summary>
		public AlfaRefArray GetDataActions()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.DataAction];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Keyed, ordered and filtered by technical name; the lookup class is "DataAction".
		/// </summary>
		public void SetDataActions()
		{
			AlfaSql sql = new AlfaSql("DataAction", "TechnicalName,Name", "TechnicalName");
			sql.Where = "( AND TechnicalName IS NOT NULL )";
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.DataAction);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "TechnicalName");
				IDEntry entry = new IDEntry("TechnicalName", name);

				if (manager.FindByID("DataAction", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetDataActionRules()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.DataActionRule];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Keyed, ordered and filtered by technical name; the lookup class is "DataActionRule".
		/// </summary>
		public void SetDataActionRules()
		{
			AlfaSql sql = new AlfaSql("DataActionRule", "TechnicalName,Name", "TechnicalName");
			sql.Where = "( AND TechnicalName IS NOT NULL )";
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.DataActionRule);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "TechnicalName");
				IDEntry entry = new IDEntry("TechnicalName", name);

				if (manager.FindByID("DataActionRule", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		/// <summary>
		/// Only themes whose ACCESSIBILITY is 'Public' are listed. The query reads ALFA_UI_THEME,
		/// while the lookup class is "UITheme".
		/// </summary>
		public void SetUIThemes()
		{
			AlfaSql sql = new AlfaSql("ALFA_UI_THEME", "Name", "Name");
			sql.Where = "(AND ACCESSIBILITY = 'Public')";
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.UITheme);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);

				if (manager.FindByID("UITheme", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		public AlfaRefArray GetUIThemes()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.UITheme];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Loads style groups from ALFA_UI_STYLEGROUP. Init does not call it, so GetUIStyleGroups
		/// and GetDataSet(Types.UIStyleGroup) need it to run first. A second call without Init
		/// throws in CreateDataSet.
		/// </summary>
		public void SetUIStyleGroups()
		{
			AlfaSql sql = new AlfaSql("ALFA_UI_STYLEGROUP", "Name", "Name");
			AlfaDataSet ds = ms.GetDataSet(sql);
			CreateDataSet(ds, Types.UIStyleGroup);

			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				IDEntry entry = new IDEntry("Name", name);

				if (manager.FindByID("UIStyleGroup", entry) != null)
				{
					ds[i].Values[ds.GetColIndex("Checked")].Set(true);
				}

				ds[i].CreateCellInfo(ds.GetColIndex("Checked"), false);
			}
		}

		/// <summary>
		/// Throws KeyNotFoundException unless SetUIStyleGroups has stored its data set.
		/// </summary>
		public AlfaRefArray GetUIStyleGroups()
		{
			AlfaRefArray res = new AlfaRefArray();
			AlfaDataSet ds = DataSets[Types.UIStyleGroup];

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				if (r.GetBool(ds.GetColIndex("Checked")))
				{
					res.Add(r.Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Sets the Checked value of every row, in every data set, whose reference is in refs. A
		/// reference that appears in several sets changes in all of them.
		/// </summary>
		public void SetCheckedRows(AlfaRefArray refs, bool bChecked)
		{
			Dictionary<Types, AlfaDataSet>.Enumerator i = DataSets.GetEnumerator();
			while (i.MoveNext())
			{
				AlfaDataSet ds = i.Current.Value;
				for (int j = 0; j < ds.Count; j++)
				{
					AlfaDataSetRow r = ds[j];
					if (refs.Contains(r.Reference))
					{
						// The Checked index is looked up per data set because each set has its own
						// column layout.
						r.Values[ds.GetColIndex("Checked")].Set(bChecked);
					}					
				}
			}
		}

		/// <summary>
		/// Affects only CurrentDataSet. If Current has no stored set, the writes go to a temporary
		/// empty set and are lost; an empty set leaves the loop with nothing to do.
		/// </summary>
		public void SetCheckedRows(bool bChecked)
		{
			AlfaDataSet ds = CurrentDataSet;
			for (int j = 0; j < ds.Count; j++)
			{
				ds[j].Values[ds.GetColIndex("Checked")].Set(bChecked);
			}
		}

		// Checks all rows that are depended on the checked ones
		public void CheckDepended()
		{
			// Makes one pass over seven types in a fixed order. Ticks added by an earlier step are
			// seen by later steps: for example, if a prioritization scheme is ticked as a
			// dependent of an evaluation, its own dependents are ticked in the next step. Nothing
			// loops back, so dependents found later never feed an earlier type.
			AlfaRefArray refs = GetEvaluations();
			AlfaRefArray res = new AlfaRefArray();
			// Called even with no ticked evaluations; the later steps skip the manager when refs
			// is empty.
			manager.GetEvaluationDependedObjects(refs, res);
			// SetCheckedRows runs only when the manager reported something to tick.
			if (res.Count > 0)
			{
				SetCheckedRows(res, true);
			}

            // res is reused, so it is emptied before each step; each step then ticks only the
            // dependents found for its own type.
            res.Clear();
            refs = GetPrioritizationSchemes();
            if (refs.Count > 0)
                manager.GetPrioritizationSchemeDependedObjects(refs, res);

            if (res.Count > 0)
            {
                SetCheckedRows(res, true);
            }

			res.Clear();
			refs = GetITPortfolios();
			if (refs.Count > 0)
			{
				manager.GetITPortfolioDependedObjects(refs, res);
			}
			if (res.Count > 0)
			{
				SetCheckedRows(res, true);
			}

			res.Clear();
			// Business questions come before their groups, so questions ticked here do not make
			// their groups' dependents appear in this step.
			refs = GetBusinessQuestions();
			if (refs.Count > 0)
			{ 
				manager.GetBusinessQuestionsDependedObjects(refs, res);
			}
			if (res.Count > 0)
			{
				SetCheckedRows(res, true);
			}

			res.Clear();
			refs = GetBusinessQuestionGroups();
			if (refs.Count > 0)
			{
				manager.GetBusinessQuestionGroupsDependedObjects(refs, res);
			}
			if (res.Count > 0)
			{
				SetCheckedRows(res, true);
			}

            res.Clear();
            // Data quality rules come before rule groups, so a group ticked as a dependent of a
            // rule has its own dependents ticked in the last step.
            refs = GetDataQualityRules();
            if (refs.Count > 0)
            {
                manager.GetDataQualityRuleDependedObjects(refs, res);
            }
            if (res.Count > 0)
            {
                SetCheckedRows(res, true);
            }

            res.Clear();
            refs = GetDataQualityRuleGroups();
            if (refs.Count > 0)
            {
                manager.GetDataQualityRuleGroupDependedObjects(refs, res);
            }
            if (res.Count > 0)
            {
                SetCheckedRows(res, true);
            }
        }
	}
}
