/*
 * Keeps per-user and shared configuration rows for views, reports, data workbenches, content area
 * pages and related items in the ALFA_VIEW_CONFIG class, all through the one AlfaModelSource
 * passed to the constructor. A row is identified by its user column, entity name, entry type and
 * config name; rows with a null USER_REF act as the public or template copies that user rows are
 * seeded from or fall back to. Writes go through in-memory transactions on the model source,
 * committed only when the body finishes without an exception. Reads mostly build native SQL text,
 * run it with GetDataSetSql and map the rows to ContRepoViewEntry objects through
 * GetViewEntriesFromDs. Three static maps translate between EntryType, AlfaViewEntry.Types and
 * AlfaViewType. Data workbench usage cards have their own lookups by workbench name, owner and
 * config name, which prefer the newest ALFA_INSTID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.ComponentModel;
using Newtonsoft.Json;

using QuanoLix;
using QuanoLix.Utilities;
using StringExtensions = QuanoLix.Utilities.StringExtensions;
using AlfaCore.DataWorkbench;
using System.Linq;

namespace AlfaCore.ContentAreaRepository
{
	/// <summary>
	/// Holds no state besides the model source, so every method reads or writes through ms and,
	/// where it needs the acting user, through ms.User.
	/// </summary>
	public class ViewConfigurationTable
	{
		/// <summary>
		/// Stored in VIEW_TYPE as the member name from ToString and read back with Enum.Parse, so
		/// renaming a member stops older rows from parsing; the Description attributes carry
		/// display text only.
		/// </summary>
		public enum EntryType
		{
			/// <summary>
			/// GetDataset treats None as no type filter at all, which is how GetViewConfiguration
			/// searches across every type.
			/// </summary>
			[Description("None")]
			None = 0,
			[Description("View")]
			View,
			[Description("Report")]
			Report,
			[Description("Data Workbench")]
			DataWorkbench,
			[Description("Content Area Page")]
			CAPage,
			[Description("Instance")]
			Instance,
			[Description("Categorized Visual Item")]
			CategorizedVisualItem
		}

		/// <summary>
		/// These names serve both as model property names for PutValue and GetValue and as raw
		/// column names in the native SQL built below, so each must match in both places.
		/// </summary>
		public static class PropNames
		{
			/// <summary>
			/// Used both for FindClassByName and as the table name in every hand-written query.
			/// </summary>
			public const string ClassName = "ALFA_VIEW_CONFIG";
			public const string UserCol = "USER_REF";
			public const string NameCol = "VIEW_NAME";
			public const string TypeCol = "VIEW_TYPE";
			public const string ConfigNameCol = "CONFIG_NAME";
			public const string CaptionCol = "CAPTION";
			public const string DescriptionCol = "DESCRIPTION";
			public const string ViewConfigCol = "VIEW_CONFIG";
			public const string ObjectSpecificsCol = "PRES_OBJ_CONFIG";
			public const string CreatorCol = "CREATOR";
			/// <summary>
			/// Queries read sharing from RELATIONS rows whose PROPERTY equals this name, with
			/// FROMREF the config row and TOREF a user or a user group.
			/// </summary>
			public const string SharedWith = "SHARED_WITH";
			public const string ParentItemCol = "PARENT_REP_ITEM";
			/// <summary>
			/// Queries treat the value 1 as a repository item and 0 or null (through ISNULL) as an
			/// instantiated copy; GetViewEntriesFromDs maps it to IsParentRepItem.
			/// </summary>
			public const string ContRepItemCol = "CONT_REP_ITEM";
			public const string SharedWithAllCol = "SHARED_WITH_ALL";
			/// <summary>
			/// A defined value marks a row as owned by a bookmark; GetDWBBookmarkConfigInstance
			/// checks it, and the default-view queries exclude rows where it is set.
			/// </summary>
			public const string OwningBookmark = "OWNING_BMK";
			/// <summary>
			/// The row's reference string; most queries select it so the instance can then be
			/// loaded by reference.
			/// </summary>
			public const string ReferenceCol = "REFSTR";
		}

		/// <summary>
		/// Passing this as the config name to GetDataset turns the config name condition into "is
		/// not null" instead of an equality test.
		/// </summary>
		private const string ConfNameDefinedParam = "_confinamedefined_";
		/// <summary>
		/// When GetDataset receives this value as the user, it leaves the USER_REF condition out of
		/// the query entirely.
		/// </summary>
		private const string IgnoreUserParam = "_confinamedefined_";

		/// <summary>
		/// Joins an object view name and a page name into one entry name; GetPageNameFromEntryName
		/// splits on the same text.
		/// </summary>
		private const string PageNameDelimeter = "_:::_";

		private AlfaModelSource		ms;

		public ViewConfigurationTable(AlfaModelSource anMS)
		{
			ms = anMS;
		}

		/// <summary>
		/// Resolved by name on every access rather than cached, so it reflects the model source's
		/// current classes.
		/// </summary>
		public AlfaClass MainClass
		{
			get
			{
				return ms.FindClassByName(PropNames.ClassName);
			}
		}

		/// <summary>
		/// Upsert: looks up the user's row and the public row with the same name, type and config
		/// name in one query; when the user row is missing it creates one seeded from the public
		/// row, then WriteToInstance applies the arguments. If any step throws, the transaction is
		/// ended uncommitted and nothing is kept.
		/// </summary>
		public void WriteToDB(string aUser, string aEntityName, EntryType eType, string aPropVals, string configName = "", string caption = "",
					string description = "", AlfaReference repositoryItemCreatingUser = null, AlfaReference contRepItemBackRef = null, string presObjConfig = "")
		{
			// The transaction has to be open before CreateInstance and PutValue so that the new or
			// changed instance is collected and committed together in the finally block.
			ms.StartInMemoryTransaction(true);
			bool transactionCommitted = false;
			try
			{
				(AlfaInstance instance, AlfaInstance parentInstance) = GetConfigurationInstanceAndParent(aUser, aEntityName, eType, configName);
				if (instance == null)
				{
					instance = ms.CreateInstance(MainClass);
					if (parentInstance != null)
					{
						// Seeded before WriteToInstance runs, so non-empty caption, description
						// and back-reference arguments override these copied values while empty
						// arguments keep the public row's values.
						instance.PutValue(PropNames.CaptionCol, parentInstance.GetValue(PropNames.CaptionCol));
						instance.PutValue(PropNames.ParentItemCol, parentInstance.GetValue(PropNames.ParentItemCol));
						instance.PutValue(PropNames.DescriptionCol, parentInstance.GetValue(PropNames.DescriptionCol));
					}
				}

				WriteToInstance(instance, aUser, aEntityName, eType, aPropVals, configName, caption, description, repositoryItemCreatingUser, contRepItemBackRef, presObjConfig);
				// Set only after WriteToInstance returns; an exception skips it and the finally
				// block ends the transaction as not committed.
				transactionCommitted = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(transactionCommitted, false);
			}
		}

		/// <summary>
		/// Name, type and VIEW_CONFIG are written on every call, so an empty aPropVals clears the
		/// stored view configuration; every other column is written only when its argument is
		/// non-empty, leaving existing values in place. No transaction is opened here, so the
		/// caller must hold one.
		/// </summary>
		public void WriteToInstance(AlfaInstance inst, string aUser, string aEntityName, EntryType eType, string aPropVals, string configName = "", string caption = "",
					string description = "", AlfaReference repositoryItemCreatingUser = null, AlfaReference contRepItemBackRef = null, string presObjConfig = "")
		{
			// An empty user leaves USER_REF untouched, so a public row with a null user stays
			// public.
			if (!AlfaReference.IsNullOrEmpty(aUser))
				inst.PutValue(PropNames.UserCol, aUser);

			inst.PutValue(PropNames.NameCol, aEntityName);
			// Stored as the enum member name, for example EntryType.DataWorkbench becomes
			// "DataWorkbench", which is the text every query below compares against.
			inst.PutValue(PropNames.TypeCol, eType.ToString());
			inst.PutValue(PropNames.ViewConfigCol, aPropVals);

			if (!StringExtensions.IsEmptyOrNull(configName))
				inst.PutValue(PropNames.ConfigNameCol, configName);

			if (!StringExtensions.IsEmptyOrNull(caption))
				inst.PutValue(PropNames.CaptionCol, caption);

			if (!StringExtensions.IsEmptyOrNull(description))
				inst.PutValue(PropNames.DescriptionCol, description);

			if (!StringExtensions.IsEmptyOrNull(configName))
				inst.PutValue(PropNames.ConfigNameCol, configName);

			// Both references are stored as their string form, the same form the SQL filters
			// compare with.
			if (!AlfaReference.IsNullOrEmpty(repositoryItemCreatingUser))
				inst.PutValue(PropNames.CreatorCol, repositoryItemCreatingUser.ToString());

			if (!AlfaReference.IsNullOrEmpty(contRepItemBackRef))
				inst.PutValue(PropNames.ParentItemCol, contRepItemBackRef.ToString());

			if (!string.IsNullOrEmpty(presObjConfig))
				inst.PutValue(PropNames.ObjectSpecificsCol, presObjConfig);
		}

		/// <summary>
		/// A view owned by an AlfaReport is stored as Report and any other as View; GetEntryName
		/// returns the matching name so the two together address the same row.
		/// </summary>
		public static EntryType GetEntryType(AlfaViewDef aViewDef)
		{
			if (aViewDef.OwnerTag is AlfaReport)
				return EntryType.Report;
			else
				return EntryType.View;
		}

		/// <summary>
		/// Enum.Parse is case-sensitive here and throws when VIEW_TYPE holds text that is not an
		/// EntryType member name.
		/// </summary>
		public static EntryType GetConfigurationType(AlfaInstance inst)
		{
			return Enum.Parse<EntryType>(inst.GetStrValue(PropNames.TypeCol).Datum);
		}

		public static string GetEntryName(AlfaViewDef aViewDef)
		{
			if (aViewDef.OwnerTag is AlfaReport report)
				return report.Name;
			else
				return aViewDef.Name;
		}

		/// <summary>
		/// For example an object view named "Sales" and a page named "Q1" give "Sales_:::_Q1".
		/// </summary>
		public static string GetPageEntryName(AlfaObjectViewDef aObjViewDef, AlfaViewEntry aPage)
		{
			return aObjViewDef.Name + PageNameDelimeter + aPage.Name;
		}

		/// <summary>
		/// Returns the second segment after splitting on the delimiter, so "Sales_:::_Q1" gives
		/// "Q1"; a name without the delimiter gives "", and any later segments are ignored.
		/// </summary>
		public static string GetPageNameFromEntryName(string aName)
		{
			string result = "";

			var lResult = aName.Split(PageNameDelimeter, StringSplitOptions.None);
			if (lResult.Length > 1)
				result = lResult[1];

			return result;
		}

		/// <summary>
		/// Types missing from the map, namely None, Instance and CategorizedVisualItem, fall back
		/// to AlfaViewEntry.Types.View.
		/// </summary>
		public static AlfaViewEntry.Types GetViewEntryType(EntryType eType)
		{
			if (_entryTypeToViewTypeMap.TryGetValue(eType, out AlfaViewEntry.Types res))
				return res;
			return AlfaViewEntry.Types.View;
		}

		/// <summary>
		/// Unmapped view entry types fall back to EntryType.View; CategorizedVisualItem is mapped
		/// here but not in the reverse map, so a round trip through GetViewEntryType turns it into
		/// View.
		/// </summary>
		public static EntryType GetConfEntryType(AlfaViewEntry.Types eType)
		{
			if (_viewEntryTypeToEntryTypeMap.TryGetValue(eType, out EntryType res))
				return res;
			return EntryType.View;
		}

		/// <summary>
		/// Only GraphicView, Report, DWBUsageCard and CAPage are mapped; any other AlfaViewType is
		/// treated as EntryType.View.
		/// </summary>
		public static EntryType GetConfEntryType(AlfaViewType eType)
		{
			if (_viewTypeToEntryTypeMap.TryGetValue(eType, out EntryType res))
				return res;
			return EntryType.View;
		}

		/// <summary>
		/// Builds type name, a marker and a new AlfaGuid: EntryType.Report with bContItem false
		/// gives "Report_i_" followed by the guid, and bContItem true uses "c" instead of "i".
		/// </summary>
		public static string GetConfigurationName(EntryType aType, bool bContItem = false)
		{
			string suffix = bContItem ? "c" : "i";
			return aType.ToString() + "_" + suffix + "_" + AlfaGuid.New();
		}

		/// <summary>
		/// Returns a (view, page) pair in which at most one part is filled: DataWorkbench and
		/// CAPage read PRES_OBJ_CONFIG into page, every other type reads VIEW_CONFIG into view.
		/// Only the first matching row is used, its text trimmed, and both parts stay "" when
		/// nothing matches.
		/// </summary>
		public (string view, string page) ReadConfigFromDb(AlfaReference aUser, string aEntityName, EntryType eType, string configName = "")
		{
			string value = "";
			string view = "";
			string page = "";
			// This one choice decides both the column that is read and which half of the returned
			// pair receives it.
			string selectCol = eType == EntryType.DataWorkbench || eType == EntryType.CAPage ? PropNames.ObjectSpecificsCol : PropNames.ViewConfigCol;

			// A null or empty user becomes "", which GetDataset turns into "USER_REF is null", so
			// passing no user reads the public row directly.
			string sUser = AlfaReference.IsNullOrEmpty(aUser) ? "" : aUser.ToString();

			//try user config
			AlfaDataSet ds = null;

			// For a data workbench without a config name the aUser argument is ignored: only the
			// session user's own row is looked up, and there is no public fallback.
			if ((eType == EntryType.DataWorkbench) && string.IsNullOrEmpty(configName))
			{
				string aCurrentUser = AlfaReference.IsNullOrEmpty(ms.User.Reference) ? "" : ms.User.Reference.ToString();
				ds = GetDataset(selectCol, aCurrentUser, aEntityName, eType, configName);
				if (!AlfaDataSet.IsNullOrEmpty(ds))
				{
					value = ds.GetString(0, selectCol).Trim();
				}
			}
			else
			{
				ds = GetDataset(selectCol, sUser, aEntityName, eType, configName);
				if (!AlfaDataSet.IsNullOrEmpty(ds))
				{
					value = ds.GetString(0, selectCol).Trim();
				}
				else
				{
					// The public fallback runs only when a config name is given; without one, a
					// missing user row simply yields empty text.
					if (!string.IsNullOrEmpty(configName))
					{
						//search a public version
						ds = GetDataset(selectCol, "", aEntityName, eType, configName);
						if (!AlfaDataSet.IsNullOrEmpty(ds))
						{
							value = ds.GetString(0, selectCol).Trim();
						}
					}
				}
			}

			if (selectCol == PropNames.ViewConfigCol)
			{
				view = value;
			}
			else
			{
				//cont
				page = value;
			}

			return (view, page);
		}

		/// <summary>
		/// Selects rows with a null USER_REF that are not repository items (CONT_REP_ITEM 0 or
		/// null), whose config name is in the given list and whose type is one of the keys of
		/// _entryTypeToViewTypeMap.
		/// </summary>
		public List<ContRepoViewEntry> ReadUserContentRepoItemsExpandPage(AlfaStrArray configNames)
		{
			// An empty IN list is not valid SQL, so with no names the query compares against a
			// single empty string instead of failing.
			string configNamesString = "('')"; //nothing was found
			if ((configNames != null) && (configNames.Count > 0))
				configNamesString = configNames.ToString_NativeSql();

			// The same array is passed on as the ordering, so the results are grouped by type in
			// the order these keys are enumerated.
			var entryTypes = _entryTypeToViewTypeMap.Keys.ToArray();
			string entryTypesString = GetEntryTypesSqlInExpression(entryTypes);
			string sql = $"SELECT {PropNames.ReferenceCol}, {PropNames.ConfigNameCol}, {PropNames.NameCol}, {PropNames.CaptionCol}, {PropNames.DescriptionCol},\r\n" +
							 $"\t{PropNames.ParentItemCol}, {PropNames.ObjectSpecificsCol}, {PropNames.ContRepItemCol}, {PropNames.TypeCol}, {PropNames.CreatorCol}\r\n" +
							 $"FROM {PropNames.ClassName} WHERE {PropNames.TypeCol} IN ({entryTypesString}) AND {PropNames.ConfigNameCol} IS NOT NULL \r\n" +
							 $"AND ISNULL({PropNames.ContRepItemCol},0) = 0\r\n" +
							 $"AND  {PropNames.UserCol} IS NULL AND {PropNames.ConfigNameCol} IN {configNamesString}";

			return GetContentRepositoryViewEntriesFromSql(sql, entryTypes).ToList<ContRepoViewEntry>();
		}

		/// <summary>
		/// Returns the user's own instantiated copies (USER_REF equal to the user, CONT_REP_ITEM 0
		/// or null) of reports, views and data workbenches, sorted in that type order.
		/// </summary>
		public List<ContRepoViewEntry> ReadInstantiatedRepositoryItems(AlfaReference userRef)
		{
			return ReadInstantiatedRepositoryItems(userRef, EntryType.Report, EntryType.View, EntryType.DataWorkbench);
		}

		/// <summary>
		/// The order of eTypes is also the sort order of the returned list.
		/// </summary>
		List<ContRepoViewEntry> ReadInstantiatedRepositoryItems(AlfaReference userRef, params EntryType[] eTypes)
		{
			string entryTypesString = GetEntryTypesSqlInExpression(eTypes);
			string sql = $"SELECT {PropNames.ReferenceCol}, {PropNames.ConfigNameCol}, {PropNames.NameCol}, {PropNames.CaptionCol}, {PropNames.DescriptionCol},\r\n" +
							 $"\t{PropNames.ParentItemCol}, {PropNames.ObjectSpecificsCol}, {PropNames.ContRepItemCol}, {PropNames.TypeCol}, {PropNames.CreatorCol}\r\n" +
							 $"FROM {PropNames.ClassName} WHERE {PropNames.TypeCol} IN ({entryTypesString}) AND {PropNames.ConfigNameCol} IS NOT NULL \r\n" +
							 $"AND ISNULL({PropNames.ContRepItemCol},0) = 0\r\n" +
							 $"AND  {PropNames.UserCol} = '{userRef.ToString()}'";

			return GetContentRepositoryViewEntriesFromSql(sql, eTypes).ToList<ContRepoViewEntry>();
		}

		/// <summary>
		/// Returns repository items the user may add as sub-views, sorted as data workbenches, then
		/// reports, then views.
		/// </summary>
		public List<ContRepoViewEntry> ReadRepositoryItemsForAddSubView(AlfaReference userRef)
		{
			return ReadRepositoryItemsForAddSubView(userRef, EntryType.DataWorkbench, EntryType.Report, EntryType.View);
		}

		/// <summary>
		/// Applies the same visibility rules as ReadRepositoryItemsForAddSubView but only to CAPage
		/// rows, whose entries GetViewEntriesFromDs fills from the JSON in PRES_OBJ_CONFIG.
		/// </summary>
		public List<ContRepoViewEntry> ReadPageRepositorytems(AlfaReference userRef)
		{
			return ReadRepositoryItemsForAddSubView(userRef, EntryType.CAPage);
		}

		/// <summary>
		/// For example {Report, View} gives "'Report','View'", ready to go inside IN (...); an
		/// empty array gives "".
		/// </summary>
		string GetEntryTypesSqlInExpression(EntryType[] entryTypes)
		{
			return string.Join(",", entryTypes.Select((EntryType et) => "'" + et.ToString() + "'"));
		}

		/// <summary>
		/// True when row m has a SHARED_WITH relation whose TOREF satisfies lastCond: "= 'ref'"
		/// tests one user, "LIKE '%'" tests for any sharing at all. The outer query must alias the
		/// config table as m.
		/// </summary>
		string RelationUserString(string lastCond)
		{
			return $"m.{PropNames.ReferenceCol} IN (SELECT m.{PropNames.ReferenceCol} FROM {PropNames.ClassName} INNER JOIN RELATIONS ON (m.{PropNames.ReferenceCol} = RELATIONS.FROMREF AND RELATIONS.PROPERTY = '{PropNames.SharedWith}' AND RELATIONS.TOREF {lastCond}))";
		}

		/// <summary>
		/// True when row m is shared with a user group whose Persons relations include the user;
		/// like RelationUserString it relies on the outer alias m.
		/// </summary>
		string RelationStringUserGroup(AlfaReference userRef)
		{
			return $"m.{PropNames.ReferenceCol} IN \r\n" +
				"  (SELECT m.REFSTR FROM ALFA_VIEW_CONFIG INNER JOIN RELATIONS r ON (m.REFSTR = r.FROMREF AND r.PROPERTY = 'SHARED_WITH' AND r.TOREF IN \r\n" +
				"  (SELECT g.REFSTR FROM USERGROUP g INNER JOIN \r\n" +
				"  RELATIONS rr ON \r\n" +
				$"  (rr.FROMREF = g.REFSTR AND rr.PROPERTY = 'Persons' AND rr.TOREF = {userRef.ToSqlString()}) ) ))";
		}

		/// <summary>
		/// Keeps repository items (CONT_REP_ITEM = 1) of the given types that have a config name
		/// and that the user created, that are shared with all, or that are shared with the user
		/// directly or through one of the user's groups.
		/// </summary>
		List<ContRepoViewEntry> ReadRepositoryItemsForAddSubView(AlfaReference userRef, params EntryType[] eTypes)
		{
			string entryTypesString = GetEntryTypesSqlInExpression(eTypes);

			string sql = $"SELECT {PropNames.ReferenceCol}, {PropNames.ConfigNameCol}, {PropNames.NameCol}, {PropNames.CaptionCol}, {PropNames.DescriptionCol}, {PropNames.ParentItemCol}, {PropNames.ObjectSpecificsCol}, {PropNames.ContRepItemCol}, {PropNames.TypeCol}, {PropNames.CreatorCol}\r\n" +
							$"FROM {PropNames.ClassName} AS m \r\n" +
							$"WHERE m.{PropNames.TypeCol} IN({entryTypesString})\r\n" +
							$"AND m.{PropNames.ConfigNameCol} IS NOT NULL AND m.{PropNames.ContRepItemCol} = {1}\r\n" +
							$"AND (\r\n" +
							$"\t(m.{PropNames.CreatorCol} = '{userRef.ToString()}') OR {PropNames.SharedWithAllCol} = 1 OR \r\n" +
							$"\t(\r\n" +
							$"\t{RelationUserString("=" + userRef.ToSqlString())} OR {RelationStringUserGroup(userRef)}\r\n" +
							$"\t)\r\n" +
							$"\tOR (m.{PropNames.CreatorCol} IS NULL AND (\r\n" +
							$"\t{RelationUserString("=" + userRef.ToSqlString())} OR {RelationStringUserGroup(userRef)}\r\n" +
							$"\t)\r\n" +
							$"\t)\r\n" +
							$")";

			return GetContentRepositoryViewEntriesFromSql(sql, eTypes).ToList<ContRepoViewEntry>();
		}

		/// <summary>
		/// Returns one sharing mode per reference that matches a row with a config name; references
		/// with no such row are left out of the dictionary rather than mapped to None.
		/// </summary>
		public Dictionary<AlfaReference, ContRepoViewEntry.EntrySharingMode> GetContRepoItemsSharingModes(AlfaRefArray refs, AlfaReference userRef, params EntryType[] eTypes)
		{
			string resKeyName = "SOURCE";
			// Removing duplicates first means each reference appears once in the IN list and is
			// looked up once in the loop below.
			refs.RemoveDuplications();

			string entryTypesString = GetEntryTypesSqlInExpression(eTypes);
			string refsStr = string.Join(",", refs.Select((AlfaReference r) => "'" + r.ToString() + "'"));
			string userRefStr = userRef.ToSqlString();
			AlfaDataSet repRows = null;
			// The order of the WHEN branches decides the mode. Creator plus any sharing gives
			// SharedAndOwned. Creator with no sharing gives Owner. Not the creator but shared with
			// all, with the user or with one of the user's groups gives Shared. Anything else
			// gives None.
			string sql = $"SELECT {PropNames.ReferenceCol}, \r\n" +
							$"CASE \r\n" +
							$"\tWHEN \r\n" +
							$"\t\tm.{PropNames.CreatorCol} = {userRefStr} AND ({PropNames.SharedWithAllCol} = 1 OR {RelationUserString("LIKE '%'")}) THEN '{ContRepoViewEntry.EntrySharingMode.SharedAndOwned.ToString()}'\r\n" +
							$"\tELSE\r\n" +
							$"\t\tCASE\r\n" +
							$"\t\t\tWHEN \r\n" +
							$"\t\t\t\tm.{PropNames.CreatorCol} = {userRefStr} THEN '{ContRepoViewEntry.EntrySharingMode.Owner.ToString()}'\r\n" +
							$"\t\t\tELSE\r\n" +
							$"\t\t\t\tCASE\r\n" +
							$"\t\t\t\t\tWHEN \r\n" +
							$"\t\t\t\t\t\t{PropNames.SharedWithAllCol} = 1 OR {RelationUserString("=" + userRefStr)} OR {RelationStringUserGroup(userRef)} THEN '{ContRepoViewEntry.EntrySharingMode.Shared.ToString()}'\r\n" +
							$"\t\t\t\t\tELSE \r\n" +
							$"\t\t\t\t\t\t'{ContRepoViewEntry.EntrySharingMode.None.ToString()}'\r\n" +
							$"\t\t\t\tEND\r\n" +
							$"\t\tEND\r\n" +
							$"END AS {resKeyName}\r\n" +
							 $"  FROM {PropNames.ClassName} AS m\r\n" +
							 $"  WHERE m.{PropNames.ReferenceCol} IN({refsStr}) AND {PropNames.ConfigNameCol} IS NOT NULL";

			repRows = ms.GetDataSetSql(sql);
			// Makes each row's Reference the REFSTR value so the Find below can match rows by
			// reference.
			repRows.SetRowReferenceFromColumn(PropNames.ReferenceCol);

			int resKeyIndex = repRows.GetColIndex(resKeyName);

			var res = new Dictionary<AlfaReference, ContRepoViewEntry.EntrySharingMode>();
			foreach (AlfaReference aRef in refs)
			{
				// Searches the whole row list once per reference, so the cost grows with
				// references times rows.
				var repRow = repRows.Rows.Find((AlfaDataSetRow r) => r.Reference.Equals(aRef));
				if (repRow != default(AlfaDataSetRow))
				{
					string sSharingMode = repRow.Values[resKeyIndex].ToString();
					// Text that does not parse, compared case-insensitively, falls back to
					// SharedAndOwned.
					ContRepoViewEntry.EntrySharingMode sharingMode = ContRepoViewEntry.EntrySharingMode.SharedAndOwned;
					ContRepoViewEntry.EntrySharingMode parsedSharingMode;
					if (Enum.TryParse<ContRepoViewEntry.EntrySharingMode>(sSharingMode, true, out parsedSharingMode))
						sharingMode = parsedSharingMode;
					res[aRef] = sharingMode;
				}
			}

			return res;
		}

		/// <summary>
		/// False when the row does not exist as well as when the flag is not 1.
		/// </summary>
		public bool IsSharedWithAll(AlfaReference entryRef)
		{
			string sql = $"SELECT v.{PropNames.SharedWithAllCol} FROM {PropNames.ClassName} v WHERE v.{PropNames.ReferenceCol} = {entryRef.ToSqlString()} AND v.{PropNames.SharedWithAllCol} = 1";
			return !AlfaDataSet.IsNullOrEmpty(ms.GetDataSetSql(sql));
		}

		/// <summary>
		/// When the entry is shared with all, returns every user from the user manager; otherwise
		/// returns the distinct users reached by a direct SHARED_WITH relation or by membership in
		/// a user group the entry is shared with. The creator is included only if one of those
		/// paths reaches them.
		/// </summary>
		public AlfaRefArray GetUsersEntrySharedWithVisRelations(AlfaReference entryRef)
		{
			AlfaRefArray resRefs = new AlfaRefArray();
			if (IsSharedWithAll(entryRef))
			{
				resRefs = ms.UserManager.GetAllUserRefs();
			}
			else
			{
				string refsCol = "REFSTR";
				string sql =
					$"SELECT DISTINCT p.{refsCol} FROM {AlfaUser.AlfaClass} p\r\n" +
					$"WHERE \r\n" +
					$"p.{refsCol} IN (SELECT pp.{refsCol} FROM {AlfaUser.AlfaClass} pp INNER JOIN RELATIONS ur ON (ur.PROPERTY = '{PropNames.SharedWith}' AND ur.FROMREF = {entryRef.ToSqlString()} AND ur.TOREF = pp.{refsCol}))\r\nOR\r\n" +
					$"p.{refsCol} IN (SELECT pp.{refsCol} FROM {AlfaUser.AlfaClass} pp INNER JOIN RELATIONS ur ON (ur.PROPERTY = '{PropNames.SharedWith}' AND ur.FROMREF  = {entryRef.ToSqlString()} AND ur.TOREF IN (\r\n" +
					$"SELECT g.{refsCol} FROM USERGROUP g INNER JOIN RELATIONS gr ON (gr.PROPERTY = 'Persons' AND gr.FROMREF = g.REFSTR AND gr.TOREF = pp.{refsCol}) \r\n" +
					$")\r\n" +
					$"))";

				AlfaDataSet ds = ms.GetDataSetSql(sql);
				// Sets the row references from REFSTR so GetRowsReferences returns the user
				// references.
				ds.SetRowReferenceFromColumn(refsCol);
				resRefs = ds.GetRowsReferences();
			}
			return resRefs;
		}

		/// <summary>
		/// The SQL must select VIEW_TYPE and every column GetViewEntriesFromDs reads. The query
		/// runs at once, but mapping and sorting are deferred until the result is enumerated, which
		/// the callers do with ToList; a row with an unknown type then throws
		/// InvalidOperationException.
		/// </summary>
		IEnumerable<ContRepoViewEntry> GetContentRepositoryViewEntriesFromSql(string sql, params EntryType[] entryTypes)
		{
			AlfaDataSet ds = ms.GetDataSetSql(sql);
			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{
				int typeColIndex = ds.GetColIndex(PropNames.TypeCol);

				// ordering follows the order of the requested entry types
				var ordering = entryTypes.Select((EntryType et, int index) => new KeyValuePair<AlfaViewEntry.Types, int>(GetViewEntryType(et), index)).ToDictionary();

				return GetViewEntriesFromDs(ds, (AlfaDataSetRow r) =>
				{
					if (Enum.TryParse<EntryType>(r.GetString(typeColIndex), out EntryType et))
					{
						return et;
					}
					throw new InvalidOperationException("Unexpected entry type value.");
				})
				.Select(res => res.entry)
				.OrderBy(entry => ordering[entry.Type]);
			}
			else
			{
				return Enumerable.Empty<ContRepoViewEntry>();
			}
		}

		/// <summary>
		/// Yields each entry together with its source row so callers can read extra columns. For
		/// CAPage rows the entry starts as the JSON deserialized from PRES_OBJ_CONFIG, keeping
		/// page-specific fields, and the common fields are then overwritten from the columns.
		/// </summary>
		IEnumerable<(ContRepoViewEntry entry, AlfaDataSetRow row)> GetViewEntriesFromDs(AlfaDataSet ds, Func<AlfaDataSetRow, EntryType> entryTypeProvider)
		{
			int refColIndex = ds.GetColIndex(PropNames.ReferenceCol);
			int parentColIndex = ds.GetColIndex(PropNames.ParentItemCol);
			int presObjConfigColIndex = ds.GetColIndex(PropNames.ObjectSpecificsCol);
			int configNameColIndex = ds.GetColIndex(PropNames.ConfigNameCol);
			int viewNameColIndex = ds.GetColIndex(PropNames.NameCol);
			int captionColIndex = ds.GetColIndex(PropNames.CaptionCol);
			int desciptionColIndex = ds.GetColIndex(PropNames.DescriptionCol);
			int isParentItemColIndex = ds.GetColIndex(PropNames.ContRepItemCol);
			int creatorColIndex = ds.GetColIndex(PropNames.CreatorCol);

			foreach (var row in ds.Rows)
			{
				var refVal = row.GetReference(refColIndex);
				var parentRef = row.GetReference(parentColIndex);
				var isParentBmk = row.GetBool(isParentItemColIndex);
				var name = row.GetString(viewNameColIndex, true);
				var caption = row.GetString(captionColIndex, true);
				var configName = row.GetString(configNameColIndex, false);
				var description = row.GetString(desciptionColIndex, true);
				var creatorRef = row.GetReference(creatorColIndex);
				var type = entryTypeProvider(row);

				ContRepoViewEntry res;
				if (type == EntryType.CAPage)
				{
					res = JsonConvert.DeserializeObject<ContRepoViewEntry>(row.GetString(presObjConfigColIndex, false));
				}
				else
				{
					res = new ContRepoViewEntry();
				}

				res.ViewConfigRef = refVal;
				res.Name = name;
				res.ConfigName = configName;
				res.Type = GetViewEntryType(type);
				res.Caption = caption;
				res.Description = description;
				res.ParentRepItem = parentRef;
				res.IsParentRepItem = isParentBmk;
				// The raw PRES_OBJ_CONFIG text is kept for every type, including CAPage rows whose
				// JSON was already deserialized above.
				res.PresObjConfig = row.GetString(presObjConfigColIndex, false);
				res.CreatorRef = creatorRef;
				yield return (res, row);
			}
		}

		/// <summary>
		/// Builds an entry from a loaded instance, the counterpart of GetViewEntriesFromDs for
		/// datasets, and also fills CurrentUser from USER_REF; missing values become "",
		/// AlfaReference.Empty or false.
		/// </summary>
		public ContRepoViewEntry GetViewEntryFromInstance(AlfaInstance inst)
		{
			string objectSpecifics = GetTextValue(inst, PropNames.ObjectSpecificsCol);

			// Replaced in both branches below, so this initial object is never returned.
			ContRepoViewEntry result = new ContRepoViewEntry();
			EntryType type = GetConfigurationType(inst);
			if (type == EntryType.CAPage)
			{
				result = JsonConvert.DeserializeObject<ContRepoViewEntry>(objectSpecifics);
			}
			else
			{
				result = new ContRepoViewEntry();
			}
			result.PresObjConfig = objectSpecifics;
			result.Type = GetViewEntryType(type);
			result.CurrentUser = GetStringValue(inst, PropNames.UserCol);
			result.Name = GetStringValue(inst, PropNames.NameCol);
			result.ConfigName = GetStringValue(inst, PropNames.ConfigNameCol);
			result.Caption = GetStringValue(inst, PropNames.CaptionCol);
			result.Description = GetTextValue(inst, PropNames.DescriptionCol);
			AlfaValue val = inst.GetRefValue(PropNames.ParentItemCol);
			// An undefined parent becomes AlfaReference.Empty instead of null.
			result.ParentRepItem = val != null && val.Defined() ? ((AlfaRefValue)val).Datum : AlfaReference.Empty;
			val = inst.GetBoolValue(PropNames.ContRepItemCol);
			result.IsParentRepItem = val != null && val.Defined() ? ((AlfaBoolValue)val).Datum : false;
			result.ViewConfigRef = inst.Reference;
			return result;
		}

		/// <summary>
		/// Returns "" instead of null when the property is missing or undefined, so callers can
		/// assign the result directly.
		/// </summary>
		public static string GetStringValue(AlfaInstance inst, string propName)
		{
			var v = inst.GetStrValue(propName);
			if (v == null || !v.Defined())
				return "";
			return v.Datum;
		}

		public static string GetTextValue(AlfaInstance inst, string propName)
		{
			var v = inst.GetTextValue(propName);
			if (v == null || !v.Defined())
				return "";
			return v.Datum;
		}

		/// <summary>
		/// Copies a repository template into a row for the current user: reads the template's
		/// configuration under its existing config name, gives the entry a fresh config name, and
		/// writes a new row that points back to the template through ViewConfigRef.
		/// anEntry.ConfigName is changed, so the caller ends up holding the new name.
		/// </summary>
		public void InstantiateRepositoryView(ContRepoViewEntry anEntry)
		{
			EntryType eType = GetConfEntryType(anEntry.Type);
			// A null user makes the lookup target the row with a null USER_REF, except for a data
			// workbench with no config name, where ReadConfigFromDb reads the session user's row.
			var configurations = ReadConfigFromDb(null, anEntry.Name, eType, anEntry.ConfigName);
			var view = configurations.view;
			var page = configurations.page;

			anEntry.ConfigName = GetConfigurationName(eType);

			// Because the config name is new, WriteToDB finds no existing row and creates one; the
			// page part goes to PRES_OBJ_CONFIG and the view part to VIEW_CONFIG.
			WriteToDB(ms.User.Reference.ToString(), anEntry.Name, GetConfEntryType(anEntry.Type), view, anEntry.ConfigName, anEntry.Caption, "", null, anEntry.ViewConfigRef, page);
		}

		/// <summary>
		/// For each sub-entry with a config name, clones the public row that has that config name
		/// into a new row owned by the current user under a fresh config name, and stores the new
		/// name on the sub-entry. Does nothing, and opens no transaction, when there are no
		/// sub-entries.
		/// </summary>
		public void InstantiateRepositoryPage(AlfaViewEntry anEntry)
		{
			bool transactionCommitted = false;

			if (anEntry.SubEntries.Count > 0)
			{
				ms.StartInMemoryTransaction(true);
				try
				{
					foreach (AlfaViewEntry subEntry in anEntry.SubEntries)
					{
						if (!string.IsNullOrEmpty(subEntry.ConfigName))
						{
							AlfaInstance existingInstance = GetRepoPageItemInstance(subEntry.ConfigName);
							string configName = GetConfigurationName(GetConfEntryType(subEntry.Type));
							AlfaInstance instance = ms.CreateInstance(ms.FindClassByName(PropNames.ClassName));
							// Copying every property also brings along the old config name and the
							// null user, which the next two lines overwrite.
							instance.Properties.Set(existingInstance.Properties);

							instance.PutValue(PropNames.UserCol, ms.User.Reference.ToString());
							instance.PutValue(PropNames.ConfigNameCol, configName);
							subEntry.ConfigName = configName;
						}
					}
					transactionCommitted = true;
				}
				finally
				{
					ms.EndInMemoryTransaction(transactionCommitted, false);
				}
			}
		}

		/// <summary>
		/// Builds one query from four filters: an empty entity name matches any name, an empty
		/// config name matches a null config name, an empty user matches a null user, and
		/// EntryType.None adds no type filter. For example ("", "ref", "Grid1", View, "") yields
		/// SELECT REFSTR, 'I' AS A_TYPE_INTERNAL ... WHERE VIEW_NAME = 'Grid1' AND USER_REF = 'ref'
		/// AND VIEW_TYPE = 'View' AND CONFIG_NAME is null.
		/// </summary>
		private AlfaDataSet GetDataset(string selectFields, string aUser, string aEntityName, EntryType eType, string configName = "", bool bIncludeParent = false)
		{
			// With no fields requested only REFSTR is selected, which is all the instance lookups
			// need.
			selectFields = StringExtensions.IsEmptyOrNull(selectFields) ? PropNames.ReferenceCol : selectFields;
			string viewNameCond = $"{PropNames.NameCol} " + (StringExtensions.IsEmptyOrNull(aEntityName) ? "is not null" : " = '" + aEntityName.Replace("'", "''") + "'");
			string configNameCond = $"{PropNames.ConfigNameCol} "  + (StringExtensions.IsEmptyOrNull(configName) ? "is null" : (configName == ConfNameDefinedParam ? " is not null" : " = '" + configName.Replace("'", "''") + "'"));
			string userCond = "";
			if (aUser != IgnoreUserParam)
				userCond = $"AND {PropNames.UserCol} " + (StringExtensions.IsEmptyOrNull(aUser) ? "is null" : " = '" + aUser.Replace("'", "''") + "'");
			string sTypeCond = eType == EntryType.None ? "" : $"AND {PropNames.TypeCol} = '{eType.ToString()}'";

			// A_TYPE_INTERNAL tags each row so callers can tell the user's row ('I') from the
			// public row ('P') in the union below.
			string sql = "SELECT " + selectFields + ", 'I' AS A_TYPE_INTERNAL FROM ALFA_VIEW_CONFIG";
			sql += $" WHERE {viewNameCond} {userCond} {sTypeCond} AND {configNameCond}";

			// The second half repeats the filters with USER_REF IS NULL. UNION only removes
			// identical rows and the tags differ, so with an empty user the same row comes back
			// once as 'I' and once as 'P'.
			if (bIncludeParent)
			{
				userCond = $"AND {PropNames.UserCol} IS NULL ";
				sql += "\r\n UNION \r\n";
				sql += "SELECT " + selectFields + ", 'P' AS A_TYPE_INTERNAL FROM ALFA_VIEW_CONFIG";
				sql += $" WHERE {viewNameCond} {userCond} {sTypeCond} AND {configNameCond}";
			}

			return ms.GetDataSetSql(sql);
		}

		/// <summary>
		/// Loads the first matching row for update, or returns null; a null or empty user targets
		/// the public row.
		/// </summary>
		public AlfaInstance GetConfigurationInstance(string anUser, string aEntityName, EntryType eType, string configName = "")
		{
			AlfaInstance result = null;

			AlfaDataSet ds = GetDataset("", anUser, aEntityName, eType, configName);

			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{
				result = ms.GetInstanceForUpdate(new AlfaReference(ds.GetString(0, PropNames.ReferenceCol)));
			}

			return result;
		}

		/// <summary>
		/// Takes the first 'I' row for update and the first 'P' row read-only, stopping once both
		/// are found. The query has no ORDER BY, so with several matches the database decides which
		/// one comes first.
		/// </summary>
		public (AlfaInstance userInstance, AlfaInstance publicInstance) GetConfigurationInstanceAndParent(string anUser, string aEntityName, EntryType eType, string configName = "")
		{
			AlfaInstance result = null;
			AlfaInstance parentResult = null;

			AlfaDataSet ds = GetDataset("", anUser, aEntityName, eType, configName, true);
			for (int i = 0; i < ds.Count; i++)
			{
				string rowType = ds.GetString(i, "A_TYPE_INTERNAL");
				if (rowType == "I" && result == null)
				{
					result = ms.GetInstanceForUpdate(new AlfaReference(ds.GetString(i, PropNames.ReferenceCol)));
				}
				else if (rowType == "P" && parentResult == null)
				{
					parentResult = ms.GetInstance(new AlfaReference(ds.GetString(i, PropNames.ReferenceCol)));
				}

				if ((result != null) && (parentResult != null))
					break;
			}
			return (result, parentResult);
		}

		/// <summary>
		/// Matches on user and config name alone, across any entity name and any type, and returns
		/// null when nothing matches.
		/// </summary>
		public AlfaViewEntry GetViewConfiguration(AlfaReference aUser, string configName)
		{
			AlfaViewEntry result = null;

			AlfaDataSet ds = GetDataset("", aUser.ToString(), null, EntryType.None, configName);

			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{
				AlfaInstance inst = ms.GetInstance(new AlfaReference(ds.GetString(0, PropNames.ReferenceCol)));
				if (inst != null)
				{
					result = GetViewEntryFromInstance(inst);
				}
			}

			return result;
		}

		/// <summary>
		/// Finds a public row by config name alone, whatever its name or type, and loads it for
		/// update; a null config name becomes a comparison with ''.
		/// </summary>
		public AlfaInstance GetRepoPageItemInstance(string configName)
		{
			AlfaInstance result = null;
			string sql = $"SELECT {PropNames.ReferenceCol} FROM {PropNames.ClassName} WHERE {PropNames.UserCol} IS NULL AND {PropNames.ConfigNameCol} = '{configName?.Replace("'", "''")}'";
			AlfaDataSet ds = ms.GetDataSetSql(sql);
			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{
				result = ms.GetInstanceForUpdate(new AlfaReference(ds.GetString(0, PropNames.ReferenceCol)));
			}
			return result;
		}

		/// <summary>
		/// Runs as a direct database statement outside any in-memory transaction; LIKE is used, so
		/// % or _ inside the reference string act as wildcards.
		/// </summary>
		public void RemoveUserEntries(AlfaReference userRef)
		{
			string sql = $"DELETE FROM {PropNames.ClassName}";
			sql += $" WHERE {PropNames.UserCol} like '{userRef}'";

			ms.ExecuteNativeSqlDirect(sql, true);
		}

		/// <summary>
		/// A view can be stored as either View or Report (see GetEntryType), so both types are
		/// removed for the current user.
		/// </summary>
		public void RemoveCurrentUserViewEntries(string aViewName, string configName)
		{
			RemoveEntries(aViewName, EntryType.View, configName, ms.User.Reference);
			RemoveEntries(aViewName, EntryType.Report, configName, ms.User.Reference);
		}

		/// <summary>
		/// A null or empty user adds no user filter, so matching rows of every user and the public
		/// rows are all deleted; an empty config name likewise deletes every config name for that
		/// view and type.
		/// </summary>
		public void RemoveEntries(string aViewName, EntryType aType, string configName, AlfaReference aUserRef)
		{
			string userCond = "";
			if (!AlfaReference.IsNullOrEmpty(aUserRef))
			{
				userCond = $" AND {PropNames.UserCol} = '{aUserRef.ToString()}'";
			}

			string cfgNameCond = StringExtensions.IsEmptyOrNull(configName) ? "" : $" AND {PropNames.ConfigNameCol} = '{configName.Replace("'", "''")}'";

			string sql = "DELETE FROM ALFA_VIEW_CONFIG";
			sql += $" WHERE {PropNames.NameCol} = '{aViewName?.Replace("'", "''")}' AND {PropNames.TypeCol} = '{aType.ToString()}'{userCond}{cfgNameCond}";

			ms.ExecuteNativeSqlDirect(sql, true);
		}

		/// <summary>
		/// Deletes only public rows (null user) whose VIEW_NAME equals the name of one of the given
		/// reports, of any type and any config name.
		/// </summary>
		public void ClearEntriesForReports(AlfaRefArray refs)
		{
			string sql = $"DELETE FROM {PropNames.ClassName} \r\n";
			sql += " WHERE EXISTS( \r\n";
			sql += "     SELECT 1 FROM ALFA_REPORT R \r\n";
			sql += $"     WHERE {PropNames.ClassName}.{PropNames.NameCol} = R.NAME \r\n";
			sql += "     AND R.REFSTR IN (" + refs.ToSqlInClauseString() + ") \r\n";
			sql += $"     AND {PropNames.ClassName}.{PropNames.UserCol} is null \r\n";
			sql += " ) ";

			ms.ExecuteNativeSqlDirect(sql);
		}

		public void ClearEntriesForUsers(AlfaRefArray refs)
		{
			string sql = $"DELETE FROM {PropNames.ClassName} \r\n";
			sql += $" WHERE {PropNames.UserCol} IN ({refs.ToSqlInClauseString()})\r\n";

			ms.ExecuteNativeSqlDirect(sql);
		}

		/// <summary>
		/// Deletes rows whose user reference is not among the existing users, and Instance rows
		/// whose VIEW_NAME is no longer a model class, all in one batch of direct statements.
		/// </summary>
		public int Rescan()
		{
			int deleted = 0;
			AlfaSql usersSql = new AlfaSql(AlfaUser.AlfaClass, AlfaUser.NameProperty);
			AlfaDataSet userDs = ms.GetDataSet(usersSql);
			AlfaRefArray entries = userDs.GetRowsReferences();
			entries.RemoveDuplications();
			// Adding AlfaReference.Empty keeps rows whose user column reads as an empty reference,
			// which includes the public rows.
			entries.Add(AlfaReference.Empty);

			string sql = $"SELECT {PropNames.UserCol}, {PropNames.NameCol}, {PropNames.TypeCol} FROM {PropNames.ClassName}";
			AlfaDataSet ds = ms.GetDataSetSql(sql);
			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{
				AlfaStrArray sqlQueries = new AlfaStrArray();
				for (int i = 0; i < ds.Count; i++)
				{
					AlfaReference userRef = new AlfaReference(ds[i].GetString(0, true));
					if (entries.IndexOf(userRef) == -1)
					{
						string sqlDelete = $"DELETE FROM {PropNames.ClassName} WHERE {PropNames.UserCol} = '{userRef}'";
						sqlQueries.Add(sqlDelete);
					}

					string aViewName = ds[i].GetString(1, true);
					if ((ds[i].GetString(2, true) == EntryType.Instance.ToString()) && ms.FindClassByName(aViewName) == null)
					{
						string sqlDelete = $"DELETE FROM {PropNames.ClassName} WHERE {PropNames.NameCol} = '{aViewName?.Replace("'", "''")} '";
						sqlQueries.Add(sqlDelete);
					}
				}
				if (sqlQueries.Count > 0)
				{
					// Counts queued statements, not deleted rows: two rows with the same unknown
					// user queue two identical statements, and one row can queue two.
					deleted = sqlQueries.Count;
					ms.ExecuteNativeSqlDirect(sqlQueries, true);
				}
			}
			return deleted;
		}

		/// <summary>
		/// Checks for any CAPage row, of any user, with exactly this caption; whether the
		/// comparison ignores case is up to the database collation.
		/// </summary>
		public bool IsContRepPageCaptionDuplication(string aCapt)
		{
			string sql = $"SELECT {PropNames.ReferenceCol} FROM {PropNames.ClassName} WHERE {PropNames.TypeCol} = '{EntryType.CAPage}' AND {PropNames.CaptionCol} = '{aCapt?.Replace("'", "''")}'";
			return !AlfaDataSet.IsNullOrEmpty(ms.GetDataSetSql(sql));
		}

		/// <summary>
		/// Combines four selects with UNION, one per type: data workbench, report and GUI view rows
		/// joined by name to their object tables, and CAPage rows without a join. Every branch
		/// returns the same eleven columns in the same order, UNION drops identical rows, and
		/// maxRecCount is passed to GetDataSetSql with the query.
		/// </summary>
		public AlfaDataSet GetUsersContentItems(AlfaReference userRef, string configNameSearch, int maxRecCount, bool bAdminUser)
		{
			StringBuilder sb = new StringBuilder();
			AddCommonUserContSelectStatementPart(sb, userRef);
			sb.AppendLine("ALFA_DATAWORKBENCH.REFSTR as OBJECT_REF,ALFA_DATAWORKBENCH.NAME as OBJECT_NAME, NULL AS OBJECT_CAPTION, ");
			sb.AppendLine("ALFA_DATAWORKBENCH.XMLDEF as CONTENT, ALFA_VIEW_CONFIG.CREATOR as CREATOR");
			sb.AppendLine("FROM(ALFA_VIEW_CONFIG INNER JOIN  ALFA_DATAWORKBENCH ON(ALFA_DATAWORKBENCH.NAME = ALFA_VIEW_CONFIG.VIEW_NAME))");
			AddCommonUserContWhereStatement(sb, userRef, EntryType.DataWorkbench, configNameSearch, bAdminUser);
			sb.AppendLine("UNION");
			AddCommonUserContSelectStatementPart(sb, userRef);
			sb.AppendLine("ALFA_REPORT.REFSTR as OBJECT_REF,ALFA_REPORT.NAME as OBJECT_NAME, ALFA_REPORT.CAPTION as OBJECT_CAPTION, ");
			sb.AppendLine(" NULL as CONTENT, ALFA_VIEW_CONFIG.CREATOR as CREATOR");
			sb.AppendLine("FROM(ALFA_VIEW_CONFIG INNER JOIN  ALFA_REPORT ON(ALFA_REPORT.NAME = ALFA_VIEW_CONFIG.VIEW_NAME))");
			AddCommonUserContWhereStatement(sb, userRef, EntryType.Report, configNameSearch, bAdminUser);
			sb.AppendLine("UNION");
			AddCommonUserContSelectStatementPart(sb, userRef);
			sb.AppendLine("ALFA_GUIDEF.REFSTR as OBJECT_REF,ALFA_GUIDEF.NAME as OBJECT_NAME, NULL AS OBJECT_CAPTION, ");
			sb.AppendLine(" NULL as CONTENT, ALFA_VIEW_CONFIG.CREATOR as CREATOR");
			sb.AppendLine("FROM(ALFA_VIEW_CONFIG INNER JOIN  ALFA_GUIDEF ON(ALFA_GUIDEF.NAME = ALFA_VIEW_CONFIG.VIEW_NAME AND ALFA_GUIDEF.A_TYPE = 'View'))");
			AddCommonUserContWhereStatement(sb, userRef, EntryType.View, configNameSearch, bAdminUser);
			sb.AppendLine("UNION");
			AddCommonUserContSelectStatementPart(sb, userRef);
			sb.AppendLine("NULL as OBJECT_REF,ALFA_VIEW_CONFIG.VIEW_NAME as OBJECT_NAME, NULL AS OBJECT_CAPTION, ");
			sb.AppendLine(" NULL as CONTENT, ALFA_VIEW_CONFIG.CREATOR as CREATOR");
			sb.AppendLine("FROM ALFA_VIEW_CONFIG");
			AddCommonUserContWhereStatement(sb, userRef, EntryType.CAPage, configNameSearch, bAdminUser);

			string sql = sb.ToString();
			return ms.GetDataSetSql(sql, maxRecCount);
		}

		/// <summary>
		/// Ends with a trailing comma, so each caller must append the remaining select columns
		/// right after it.
		/// </summary>
		private void AddCommonUserContSelectStatementPart(StringBuilder sb, AlfaReference userRef)
		{
			sb.AppendLine($"SELECT {PropNames.ClassName}.{PropNames.ReferenceCol}, {PropNames.ClassName}.{PropNames.NameCol} as VIEW_NAME,");
			sb.AppendLine($"{PropNames.ClassName}.{PropNames.ConfigNameCol} as CONFIG_NAME, {PropNames.ClassName}.{PropNames.CaptionCol} as CAPTION,");
			sb.AppendLine($"{PropNames.ClassName}.{PropNames.DescriptionCol} as DESCRIPTION,{PropNames.ClassName}.{PropNames.TypeCol} as VIEW_TYPE,");
		}

		/// <summary>
		/// Restricts every branch to repository items with a config name and the given type. Admin
		/// users also see items with no creator or shared with all; other users see only items they
		/// created.
		/// </summary>
		private void AddCommonUserContWhereStatement(StringBuilder sb, AlfaReference userRef, EntryType eType, string configNameSearch, bool bAdminUser)
		{
			sb.AppendLine($"WHERE( {PropNames.ClassName}.{PropNames.ContRepItemCol} = 1 AND ");
			if (bAdminUser)
			{
				sb.AppendLine($"({PropNames.ClassName}.{PropNames.CreatorCol} IS NULL OR {PropNames.SharedWithAllCol} = 1 OR {PropNames.ClassName}.{PropNames.CreatorCol} = N{userRef.ToSqlString()}) AND");
			}
			else
			{
				sb.AppendLine($"{PropNames.ClassName}.{PropNames.CreatorCol} = N{userRef.ToSqlString()} AND");
			}
			sb.AppendLine($"{PropNames.ClassName}.{PropNames.ConfigNameCol} IS NOT NULL AND");
			sb.AppendLine($"{PropNames.ClassName}.{PropNames.TypeCol} = '{eType}'");
			// configNameSearch is used as a LIKE pattern exactly as given, so the caller supplies
			// any wildcards, such as "%sales%"; it is matched against VIEW_NAME and CAPTION, not
			// CONFIG_NAME.
			if (!string.IsNullOrEmpty(configNameSearch))
			{
				sb.AppendLine("AND (");
				sb.AppendLine($"{PropNames.ClassName}.{PropNames.NameCol} LIKE N'{configNameSearch.Replace("'", "''")}' OR");
				sb.AppendLine($"{PropNames.ClassName}.{PropNames.CaptionCol} LIKE N'{configNameSearch.Replace("'", "''")}'");
				sb.AppendLine(")");
			}
			sb.AppendLine(")");
		}

		public void ReadFromDBToXml(System.IO.Stream aStream)
		{
			AlfaXmlWriter writer = null;
			try
			{
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
				}
			}
		}

		public bool WriteToDBFromXml(System.IO.Stream aStream)
		{
			XmlTextReader reader = null;
			bool res = false;
			try
			{
				return res;
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Static so it can run with any model source; deletes the session user's DataWorkbench
		/// rows whose config name is in the list. An empty list returns before building an empty IN
		/// clause.
		/// </summary>
		public static void DeleteDWBSubitemUsage(AlfaModelSource ms, AlfaStrArray configNames)
		{
			if (configNames.Count == 0)
				return;

			// The native SQL form is placed directly after IN, so it must produce the
			// parenthesized list.
			string configNamesString = configNames.ToString_NativeSql();
			string sql = $" DELETE FROM {PropNames.ClassName} WHERE {PropNames.UserCol} = '{ms.User.Reference}' AND {PropNames.TypeCol} = '{EntryType.DataWorkbench.ToString()}' AND {PropNames.ConfigNameCol} IN {configNamesString}";
			ms.ExecuteNativeSqlDirect(sql);
		}

		/// <summary>
		/// Same as DeleteDWBSubitemUsage but for CategorizedVisualItem rows.
		/// </summary>
		public static void DeleteCVISubitemUsage(AlfaModelSource ms, AlfaStrArray configNames)
		{
			if (configNames.Count == 0)
				return;

			string configNamesString = configNames.ToString_NativeSql();
			string sql = $" DELETE FROM {PropNames.ClassName} WHERE {PropNames.UserCol} = '{ms.User.Reference}' AND {PropNames.TypeCol} = '{EntryType.CategorizedVisualItem.ToString()}' AND {PropNames.ConfigNameCol} IN {configNamesString}";
			ms.ExecuteNativeSqlDirect(sql);
		}

		/// <summary>
		/// Returns the first row of GetMainDataWorkbenchUsagesCurrentUser, or null; that query has
		/// no ORDER BY, so with several matches the database decides which one is first.
		/// </summary>
		public ContRepoViewEntry GetMainDataWorkbenchUsageCurrentUser(string dwName, string configName)
		{
			ContRepoViewEntry result = null;

			//get all instances of usage of the dwbname for this user and take the 1st
			var instances = GetMainDataWorkbenchUsagesCurrentUser(dwName, configName);
			if ((instances != null) && (instances.Count > 0))
			{
				result = instances[0];
			}

			return result;
		}

		/// <summary>
		/// For each sub-entry with a config name, reads the current user's row for it and publishes
		/// it as a shared default: the listed columns are copied into the existing ownerless usage
		/// row with the same name and config name, or into a new instance, which is then marked
		/// shared with all. The parent repository item loses its user and its SHARED_WITH relations
		/// and is marked shared with all. Only sub-entries are processed, not the top-level
		/// entries.
		/// </summary>
		public void CreateDefaultContentItemsEntries(AlfaObjectViewDef anObjectViewDef)
		{
			//create instances from the item configurations

			bool transactionCommitted = false;
			ms.StartInMemoryTransaction(true);
			try
			{
				foreach (AlfaViewEntry parentEntry in anObjectViewDef.Entries)
				{
					foreach (AlfaViewEntry subEntry in parentEntry.SubEntries)
					{
						if (!string.IsNullOrEmpty(subEntry.ConfigName))
						{
							//find data workbench instance for this configuration
							AlfaInstance defWbc = GetConfigurationInstance(ms.User.Reference.ToString(), subEntry.Name, GetConfEntryType(subEntry.Type), subEntry.ConfigName);
							if (defWbc != null)
							{
								string existingWorkbenchName = "";
								string existingConfigName = "";
								AlfaStrValue propVal = defWbc.GetStrValue(PropNames.ConfigNameCol);
								if ((propVal != null) && (propVal.Defined()))
								{
									existingConfigName = propVal.Datum;
								}
								propVal = defWbc.GetStrValue(PropNames.NameCol);
								if ((propVal != null) && (propVal.Defined()))
								{
									existingWorkbenchName = propVal.Datum;
								}
								AlfaInstance copyInstance = null;
								if (!string.IsNullOrEmpty(existingWorkbenchName) && !string.IsNullOrEmpty(existingConfigName))
								{
									copyInstance = ms.RuntimeDataWorkbenchManager.GetDataWorkbenchUsageInstance(existingWorkbenchName, AlfaReference.Empty, existingConfigName);
								}
								if (copyInstance == null)
								{
									copyInstance = ms.CreateInstance(defWbc.Class);
								}
								else
								{
									copyInstance = ms.GetInstanceForUpdate(copyInstance.Reference);
								}
								//workbench with the same config name was found then copy properties to the result
								string propMap = PropNames.ConfigNameCol + "," + PropNames.NameCol + "," + PropNames.TypeCol;
								propMap += "," + PropNames.CaptionCol + "," + PropNames.DescriptionCol + "," + PropNames.ViewConfigCol;
								propMap += "," + PropNames.ObjectSpecificsCol + "," + PropNames.CreatorCol + "," + PropNames.ParentItemCol;
								propMap += "," + PropNames.ContRepItemCol;
								ms.CopyInstance(defWbc, copyInstance, propMap);
								copyInstance.PutValue(PropNames.SharedWithAllCol, true);
								//find parent item
								AlfaRefValue parRepIt = defWbc.GetRefValue(PropNames.ParentItemCol);
								if ((parRepIt != null) && (parRepIt.Defined()))
								{
									// Loaded for update so clearing the user and relations becomes
									// part of the same transaction.
									AlfaInstance parentItemInstance = ms.GetInstanceForUpdate(parRepIt.Datum);
									if (parentItemInstance != null)
									{
										parentItemInstance.ClearValue(PropNames.UserCol);
										parentItemInstance.PutValue(PropNames.SharedWithAllCol, new AlfaBoolValue(true));
										AlfaRefCValue parentShareWith = parentItemInstance.GetRefCValue(PropNames.SharedWith);
										if ((parentShareWith != null) && (parentShareWith.Defined()))
										{
											foreach (AlfaReference aRef in new AlfaRefArray(parentShareWith.Datum))
											{
												ms.RemoveRelation(parentItemInstance.Reference, PropNames.SharedWith, aRef);
											}
										}
									}
								}
							}
						}
					}
				}
				transactionCommitted = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(transactionCommitted, false);
			}
		}

		/// <summary>
		/// Clones the public row of each sub-entry that has a config name into a new row owned by
		/// the current user, keeping the same name, type and config name; sub-entries whose public
		/// row is missing are skipped.
		/// </summary>
		public void CreateContentItemsEntriesFromDefaults(AlfaObjectViewDef anObjectViewDef)
		{
			bool transactionCommitted = false;
			ms.StartInMemoryTransaction(true);
			try
			{
				foreach (AlfaViewEntry parentEntry in anObjectViewDef.Entries)
				{
					foreach (AlfaViewEntry subEntry in parentEntry.SubEntries)
					{
						if (!string.IsNullOrEmpty(subEntry.ConfigName))
						{
							AlfaInstance defObjs = GetConfigurationInstance(null, subEntry.Name, GetConfEntryType(subEntry.Type), subEntry.ConfigName);
							if (defObjs != null)
							{
								AlfaInstance newInst = ms.CreateInstance(MainClass);
								newInst.Properties.Set(defObjs.Properties);
								newInst.PutValue(PropNames.UserCol, ms.User.Reference.ToString());
							}
						}
					}
				}
				transactionCommitted = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(transactionCommitted, false);
			}
		}

		/// <summary>
		/// Returns null for a null instance instead of throwing.
		/// </summary>
		public AlfaValue GetObjectSpecificsColValue(AlfaInstance anInst)
		{
			if (anInst != null)
			{
				return anInst.GetValue(PropNames.ObjectSpecificsCol);
			}
			return null;
		}

		/// <summary>
		/// True when the session user's usage-card row for this workbench and config name exists
		/// and its PRES_OBJ_CONFIG text contains the marker of a DataWorkbenchCardDef with
		/// IsCurrent="true". The type compared is the AlfaViewType name DWBUsageCard, not an
		/// EntryType. Any exception is logged at debug level and gives false.
		/// </summary>
		public bool IsDataWorkbenchUsageCardPrototype(string dwName, string configName)
		{
			try
			{
				AlfaReference curUserRef = ms.User.Reference;
				string querySql = "SELECT U.REFSTR FROM ALFA_VIEW_CONFIG U, ALFA_DATAWORKBENCH W \r\n ";

				querySql += $" WHERE U.{PropNames.NameCol}=W.NAME AND W.NAME = '{dwName.Replace("'", "''")}' AND U.{PropNames.UserCol} = '{curUserRef.ToString()}' ";
				querySql += $" AND U.{PropNames.ConfigNameCol} = '{configName.Replace("'", "''")}' ";
				querySql += $" AND U.{PropNames.TypeCol} = '{AlfaViewType.DWBUsageCard.ToString()}' ";
				querySql += " AND U.PRES_OBJ_CONFIG LIKE '%DataWorkbenchCardDef IsCurrent=\"true\"%'  ";
				AlfaDataSet ds = ms.GetDataSetSql(querySql);
				if (ds.Count > 0)
				{
					return true;
				}
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Core, $"{e.Message}");
			}
			return false;
		}

		/// <summary>
		/// With no owner, matches rows whose user is null or equals the empty reference's string;
		/// with an owner, only that owner's rows. An empty config name matches a null config name.
		/// The newest row (highest ALFA_INSTID) is loaded read-only; on any exception the error is
		/// logged and null is returned.
		/// </summary>
		public AlfaInstance GetDataWorkbenchUsageInstance(string workbenchName, AlfaReference owner, string configName)
		{
			AlfaInstance result = null;
			try
			{
				string sql = "";
				if (AlfaReference.IsNullOrEmpty(owner))
				{
					owner = AlfaReference.Empty;
					sql = $"SELECT REFSTR FROM {PropNames.ClassName} WHERE {PropNames.NameCol}='{workbenchName.Replace("'", "''")}' AND ({PropNames.UserCol} IS NULL OR {PropNames.UserCol} = '{owner}') ";
					sql += $" AND {PropNames.TypeCol} = '{AlfaViewType.DWBUsageCard.ToString()}' ";
					if (!string.IsNullOrEmpty(configName))
					{
						sql += $" AND {PropNames.ConfigNameCol} = '{configName.Replace("'", "''")}' ";
					}
					else
					{
						sql += $" AND CONFIG_NAME IS NULL ";
					}
					sql += " ORDER BY ALFA_INSTID DESC ";
				}
				else
				{
					sql = $"SELECT REFSTR FROM {PropNames.ClassName} WHERE {PropNames.NameCol}='{workbenchName.Replace("'", "''")}' AND {PropNames.UserCol} = '{owner}' ";
					if (!string.IsNullOrEmpty(configName))
					{
						sql += $" AND {PropNames.ConfigNameCol} = '{configName.Replace("'", "''")}' ";
					}
					else
					{
						sql += $" AND CONFIG_NAME IS NULL ";
					}
					sql += $" AND {PropNames.TypeCol} = '{AlfaViewType.DWBUsageCard.ToString()}' ";
					sql += " ORDER BY ALFA_INSTID DESC ";
				}
				AlfaDataSet ds = ms.GetDataSetSql(sql);
				if (ds.Count > 0)
				{
					result = ms.GetInstance(ds.GetReference(0, PropNames.ReferenceCol));
				}
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Core, $"{e.Message}");
			}

			return result;
		}

		/// <summary>
		/// With no owner, only the first tuple slot is filled, possibly with a public row, and
		/// publicInstance stays null. With an owner, the owner's row is tagged 'I' and, only when a
		/// config name is given, the public row with that config name is added as 'P'; the newest
		/// row of each tag wins.
		/// </summary>
		public (AlfaInstance userInstance, AlfaInstance publicInstance) GetDataWorkbenchUsageInstanceAndParent(string workbenchName, AlfaReference owner, string configName)
		{
			AlfaInstance result = null;
			AlfaInstance parentResult = null;
			try
			{
				string sql = "";
				if (AlfaReference.IsNullOrEmpty(owner))
				{
					owner = AlfaReference.Empty;
					sql = $"SELECT REFSTR FROM {PropNames.ClassName} WHERE {PropNames.NameCol}='{workbenchName.Replace("'", "''")}' AND ({PropNames.UserCol} IS NULL OR {PropNames.UserCol} = '{owner}') ";
					sql += $" AND {PropNames.TypeCol} = '{AlfaViewType.DWBUsageCard.ToString()}' ";
					if (!string.IsNullOrEmpty(configName))
					{
						sql += $" AND {PropNames.ConfigNameCol} = '{configName.Replace("'", "''")}' ";
					}
					else
					{
						sql += $" AND CONFIG_NAME IS NULL ";
					}
					sql += " ORDER BY ALFA_INSTID DESC ";
					AlfaDataSet ds = ms.GetDataSetSql(sql);
					if (ds.Count > 0)
					{
						result = ms.GetInstance(ds.GetReference(0, PropNames.ReferenceCol));
					}
				}
				else
				{
					// Wrapping the UNION in the derived table T lets one ORDER BY on ALFA_INSTID
					// apply to both halves.
					sql = " SELECT T.* FROM (\r\n";
					sql += $"SELECT 'I' AS A_TYPE_INTERNAL, REFSTR, ALFA_INSTID FROM {PropNames.ClassName} WHERE {PropNames.NameCol}='{workbenchName.Replace("'", "''")}' AND {PropNames.UserCol} = '{owner}' ";
					if (!string.IsNullOrEmpty(configName))
					{
						sql += $" AND {PropNames.ConfigNameCol} = '{configName.Replace("'", "''")}' ";
					}
					else
					{
						sql += $" AND CONFIG_NAME IS NULL ";
					}
					sql += $" AND {PropNames.TypeCol} = '{AlfaViewType.DWBUsageCard.ToString()}' ";
					if (!string.IsNullOrEmpty(configName))
					{
						sql += "\r\nUNION \r\n";
						sql += $"SELECT 'P' AS A_TYPE_INTERNAL, REFSTR, ALFA_INSTID FROM {PropNames.ClassName} WHERE {PropNames.NameCol}='{workbenchName.Replace("'", "''")}' AND {PropNames.UserCol} IS NULL ";
						sql += $" AND {PropNames.ConfigNameCol} = '{configName.Replace("'", "''")}' ";
						sql += $" AND {PropNames.TypeCol} = '{AlfaViewType.DWBUsageCard.ToString()}' ";
					}
					sql += "\r\n)T \r\n  ORDER BY T.ALFA_INSTID DESC ";

					AlfaDataSet ds = ms.GetDataSetSql(sql);
					if (ds.Count > 0)
					{
						for (int i = 0; i < ds.Count; i++)
						{
							string rowType = ds.GetString(i, "A_TYPE_INTERNAL");
							if (rowType == "I" && result == null)
							{
								result = ms.GetInstance(ds.GetReference(i, PropNames.ReferenceCol));
							}
							else if (rowType == "P" && parentResult == null)
							{
								parentResult = ms.GetInstance(ds.GetReference(i, PropNames.ReferenceCol));
							}
							if ((result != null) && (parentResult != null))
								break;
						}
					}
				}
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Core, $"{e.Message}");
			}
			return (result, parentResult);
		}
		
		/// <summary>
		/// Returns every usage-card row for the workbench under any config name, with no particular
		/// order; a failed query is logged and yields the rows collected so far.
		/// </summary>
		public AlfaRefArray GetDataWorkbenchUsageInstances(string workbenchName, AlfaReference owner)
		{
			AlfaRefArray result = new AlfaRefArray();
			try
			{
				string sql = "";
				if (AlfaReference.IsNullOrEmpty(owner))
				{
					owner = AlfaReference.Empty;
					sql = $"SELECT REFSTR FROM {PropNames.ClassName} WHERE {PropNames.NameCol}='{workbenchName.Replace("'", "''")}' AND {PropNames.TypeCol} = '{AlfaViewType.DWBUsageCard.ToString()}' AND ({PropNames.UserCol} = '{owner}' OR {PropNames.UserCol} IS NULL) ";
				}
				else
				{
					sql = $"SELECT REFSTR FROM {PropNames.ClassName} WHERE {PropNames.NameCol}='{workbenchName.Replace("'", "''")}' AND {PropNames.UserCol} = '{owner}' AND {PropNames.TypeCol} = '{AlfaViewType.DWBUsageCard.ToString()}'";
				}
				AlfaDataSet ds = ms.GetDataSetSql(sql);
				for (int i = 0; i < ds.Count; i++)
				{
					result.Add(ds.GetReference(i, PropNames.ReferenceCol));
				}
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Core, $"{e.Message}");
			}
			return result;
		}

		/// <summary>
		/// Does nothing and returns null unless bPersistChanges is true, or when the class is
		/// missing. With bDelete, removes all usage rows of that name and owner under any config
		/// name. Otherwise reuses the owner's row or creates one seeded from the public row, stores
		/// cnfg as XML in PRES_OBJ_CONFIG, and writes it straight to the database.
		/// </summary>
		public AlfaInstance UpdateDWBUsage(AlfaReference workbench, string aName, AlfaReference owner, DataWorkbenchConfig cnfg, bool bDelete = false, string configName = "", bool bPersistChanges = false)
		{
			if (!bPersistChanges) return null;
			AlfaClass cls = ms.FindClassByName(PropNames.ClassName);
			if (cls == null)
			{
				return null;
			}
			if (bDelete)
			{
				DeleteDataWorkbenchInstances(aName, owner);
				return null;
			}
			// With no owner the lookup returns the newest ownerless row as userInstance, so that
			// row is the one updated.
			var instances = GetDataWorkbenchUsageInstanceAndParent(aName, owner, configName);
			AlfaInstance inst = instances.userInstance;
			bool bNew = false;
			if (inst == null)
			{
				// A new instance gets a reserved id and is written with
				// InsertInstancesIntoDatabase below, while an existing one goes through
				// UpdateInstancesDirect.
				int id = ms.ReserveInstanceId(cls, 1);
				inst = cls.CreateInstance(id);
				if (!AlfaReference.IsNullOrEmpty(owner))
				{
					inst.PutValue(PropNames.UserCol, owner.ToString());
				}
				inst.PutValue(PropNames.TypeCol, AlfaViewType.DWBUsageCard.ToString());
				inst.PutValue(PropNames.NameCol, aName);
				if (!string.IsNullOrEmpty(configName))
				{
					inst.PutValue(PropNames.ConfigNameCol, configName);
				}
				if (instances.publicInstance != null)
				{
					inst.PutValue(PropNames.CaptionCol, instances.publicInstance.GetValue(PropNames.CaptionCol));
					inst.PutValue(PropNames.ParentItemCol, instances.publicInstance.GetValue(PropNames.ParentItemCol));
					inst.PutValue(PropNames.DescriptionCol, instances.publicInstance.GetValue(PropNames.DescriptionCol));
				}
				bNew = true;
			}
			// Applies to both new and existing rows; for an existing row this is the only value
			// changed.
			inst.PutValue(PropNames.ObjectSpecificsCol, XmlSerializableUtils.WriteXmlContent(cnfg));
			AlfaInstArray insts = new AlfaInstArray();
			insts.Add(inst);

			ms.StartInMemoryTransaction(true);
			bool bSuccess = false;
			try
			{
				if (bNew)
				{
					ms.InsertInstancesIntoDatabase(insts);
				}
				else
				{
					ms.UpdateInstancesDirect(insts, false, true, null);
				}
				bSuccess = true;
				// Both the success and the failure path return the instance, so the return value
				// does not show whether the database write succeeded; only bSuccess, passed to
				// EndInMemoryTransaction, differs.
				return inst;
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Core, $"{e.Message}");
				return inst;
			}
			finally
			{
				ms.EndInMemoryTransaction(bSuccess, false);
			}
		}

		/// <summary>
		/// Acts only when the newest ownerless usage for this name and config name belongs to a
		/// bookmark; then deletes the usage row found for the given owner under the same name and
		/// config name.
		/// </summary>
		public void CleanUpDWBBookmarkConfig(string aName, AlfaReference owner, string aConfigName)
		{
			if (GetDWBBookmarkConfigInstance(aName, aConfigName) != null)
			{
				AlfaInstance inst = GetDataWorkbenchUsageInstance(aName, owner, aConfigName);
				if (inst != null)
				{
					ms.StartInMemoryTransaction(true);
					bool transactionCommitted = false;
					try
					{
						ms.DeleteInstance(inst.Reference);
						transactionCommitted = true;
						// Returning inside try still runs finally, which ends the transaction
						// using the flag set just before.
						return;
					}
					catch (Exception e)
					{
						LogHelper.WriteDebug(LogSubjects.Core, $"{e.Message}");
						transactionCommitted = false;
						return;
					}
					finally
					{
						ms.EndInMemoryTransaction(transactionCommitted, false);
					}
				}
			}
		}
		
		/// <summary>
		/// Checks only the newest ownerless usage row for this name and config name and returns it
		/// only if OWNING_BMK has a value; older rows are not looked at.
		/// </summary>
		public AlfaInstance GetDWBBookmarkConfigInstance(string aName, string aConfigName)
		{
			AlfaInstance result = null;
			AlfaInstance inst = GetDataWorkbenchUsageInstance(aName, null, aConfigName);
			if (inst != null)
			{
				AlfaValue bm = inst.GetValue(PropNames.OwningBookmark); 
				if ((bm != null && bm.Defined()))
				{
					//bookmark is here
					result = inst;
				}
			}
			return result;
		}

		/// <summary>
		/// Each deletion runs in its own transaction, so a failure on one reference is logged and
		/// does not roll back the others.
		/// </summary>
		void DeleteDataWorkbenchInstances(string workbenchName, AlfaReference owner)
		{
			AlfaRefArray instRefs = GetDataWorkbenchUsageInstances(workbenchName, owner);
			for (int i = 0; i < instRefs.Count; i++)
			{
				ms.StartInMemoryTransaction(true);
				bool transactionCommitted = false;
				try
				{
					ms.DeleteInstance(instRefs[i]);
					transactionCommitted = true;
					continue;
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.Core, $"{e.Message}");
					transactionCommitted = false;
					continue;
				}
				finally
				{
					ms.EndInMemoryTransaction(transactionCommitted, false);
				}
			}
		}

		/// <summary>
		/// Returns SQL text without running it: public, non-bookmark usage cards with no config
		/// name, joined by name to workbench definitions. dwRefs, when given, filters on workbench
		/// references and takes precedence; otherwise refs filter on config row references only
		/// when bFilterRefs is true.
		/// </summary>
		public string GetDataWorkbenchDefaultViewsQuery(AlfaRefArray refs, bool bFilterRefs, AlfaRefArray dwRefs = null)
		{
			string sql = "SELECT U.REFSTR, D.NAME, U.CONFIG_NAME \r\n";
			sql += " FROM ALFA_DATAWORKBENCH D, ALFA_VIEW_CONFIG U \r\n";
			sql += $" WHERE U.{PropNames.NameCol} = D.NAME \r\n" +
					$" AND U.{PropNames.UserCol} IS NULL \r\n" +
					$" AND U.{PropNames.TypeCol} = '{AlfaViewType.DWBUsageCard.ToString()}' AND U.{PropNames.OwningBookmark} IS NULL ";
			sql += "AND U.CONFIG_NAME IS NULL ";
			if (dwRefs != null)
			{
				sql += " AND D.REFSTR IN " + dwRefs.ToString_AQL() + " \r\n";
			}
			else if (bFilterRefs)
			{
				sql += " AND U.REFSTR IN " + refs.ToString_AQL() + " \r\n";
			}
			return sql;
		}

		/// <summary>
		/// Returns SQL text for the public, non-bookmark row that matches the entry's name, config
		/// name and stored type.
		/// </summary>
		public string GetDefaultItemsQuery(AlfaViewEntry anEntry)
		{
			string sql = $"SELECT REFSTR, {PropNames.TypeCol}, {PropNames.ParentItemCol},{PropNames.CreatorCol} FROM {PropNames.ClassName} WHERE {PropNames.NameCol} = '" + anEntry.Name.Replace("'", "''") + "' \r\n" +
						 $" AND {PropNames.ConfigNameCol} = '" + anEntry.ConfigName.Replace("'", "''") + "' \r\n" +
						 $" AND {PropNames.UserCol} IS NULL AND {PropNames.OwningBookmark} IS NULL";
			// AlfaViewEntry.Types values are mapped to the stored entry type; View maps to
			// EntryType.View.
			string etype = GetConfEntryType(anEntry.Type).ToString();
			sql += $" AND {PropNames.TypeCol} = '{etype}' ";
			return sql;
		}

		/// <summary>
		/// Builds the select for one type, joining config rows to the report, GUI definition or
		/// data workbench table by name; PARENT_NAME is the config name of the row that
		/// PARENT_REP_ITEM points to. Any other type returns "".
		/// </summary>
		private string GetViewConfigDefaultViewsQuery(EntryType entryType)
		{
			string table = "";
			string cond = "";
			if (entryType == EntryType.Report)
			{
				table = "ALFA_REPORT";
			}
			else if (entryType == EntryType.View)
			{
				table = "ALFA_GUIDEF";
				cond = "AND D.A_TYPE = '" + AlfaViewEntry.Types.View.ToString() + "' \r\n ";
			}
			else if (entryType == EntryType.DataWorkbench)
			{
				table = "ALFA_DATAWORKBENCH";
				cond = "AND U.VIEW_NAME = D.NAME \r\n";
			}
			else
			{
				return "";
			}
			string sql = "SELECT U.REFSTR, D.NAME, U.CONFIG_NAME, U.VIEW_TYPE \r\n" +
						$", (SELECT {PropNames.ConfigNameCol} FROM {PropNames.ClassName} WHERE REFSTR = U.{PropNames.ParentItemCol}) AS PARENT_NAME";

			sql += $" FROM {table} D, {PropNames.ClassName} U \r\n";
			sql += $" WHERE D.NAME = U.{PropNames.NameCol} " +
					$"AND U.{PropNames.UserCol} IS NULL " +
					$"AND U.{PropNames.ConfigNameCol} IS NOT NULL AND U.{PropNames.OwningBookmark} IS NULL " +
					$"AND U.{PropNames.TypeCol} = '{entryType.ToString()}'\r\n" +
					$" {cond} ";

			return sql;
		}

		/// <summary>
		/// Runs the union of the report, view and data workbench selects, which share the same five
		/// columns; UNION drops identical rows.
		/// </summary>
		public AlfaDataSet GetViewConfigDefaultViewsQuery()
		{
			string sql = GetViewConfigDefaultViewsQuery(EntryType.Report);
			sql += "\r\n UNION \r\n";
			sql += GetViewConfigDefaultViewsQuery(EntryType.View);
			sql += "\r\n UNION \r\n";
			sql += GetViewConfigDefaultViewsQuery(EntryType.DataWorkbench);
			return ms.GetDataSetSql(sql);
		}

		public AlfaInstance CreateInstance()
		{
			return CreateInstance(ms);
		}

		/// <summary>
		/// Static so callers with only a model source can create a row of the config class.
		/// </summary>
		public static AlfaInstance CreateInstance(AlfaModelSource ms) 
		{
			return ms.CreateInstance(ms.FindClassByName(ViewConfigurationTable.PropNames.ClassName));
		}

		public void PutTypeValue(AlfaInstance trgInst, string aType)
		{
			trgInst.PutValue(PropNames.TypeCol, aType);
		}

		/// <summary>
		/// Looks at the property's declared type so the same call works whether CREATOR is a
		/// reference property or a string property; returns quietly when the instance, its class or
		/// the property is missing.
		/// </summary>
		public void PutCreatorValue(AlfaInstance trgInst, AlfaReference aCreatorRef)
		{
			if ((trgInst == null) || (trgInst.Class == null)) return;
			AlfaProperty prop = trgInst.Class.GlobalProperties.Find(PropNames.CreatorCol);
			if (prop == null) return;
			if (prop.Type == AlfaValueType.Reference)
			{
				trgInst.PutValue(PropNames.CreatorCol, aCreatorRef);
			}
			else
			{
				trgInst.PutValue(PropNames.CreatorCol, aCreatorRef.ToString());
			}
		}

		/// <summary>
		/// Same type check as PutCreatorValue, applied to PARENT_REP_ITEM.
		/// </summary>
		public void PutParentItemValue(AlfaInstance trgInst, AlfaReference aParentItem)
		{
			if ((trgInst == null) || (trgInst.Class == null)) return;
			AlfaProperty prop = trgInst.Class.GlobalProperties.Find(PropNames.ParentItemCol);
			if (prop == null) return;
			if (prop.Type == AlfaValueType.Reference)
			{
				trgInst.PutValue(PropNames.ParentItemCol, aParentItem);
			}
			else
			{
				trgInst.PutValue(PropNames.ParentItemCol, aParentItem.ToString());
			}
		}

		public void PutNameValue(AlfaInstance trgInst, string aName)
		{
			trgInst.PutValue(PropNames.NameCol, aName);
		}

		public void PutConfigNameValue(AlfaInstance trgInst, string configName)
		{
			trgInst.PutValue(PropNames.ConfigNameCol, configName);
		}

		/// <summary>
		/// Leaves the property holding an empty reference array.
		/// </summary>
		public void ClearSharedWith( AlfaInstance trgInst )
		{
			trgInst.ClearValue(PropNames.SharedWith);
			trgInst.PutValue(PropNames.SharedWith, new AlfaRefArray());
		}

		/// <summary>
		/// Returns SQL text for public repository items with a config name, limited to data
		/// workbench, report and view rows.
		/// </summary>
		public string GetQueryContentRepoItemsDefaultViews()
		{
			string sql = $"SELECT REFSTR, {PropNames.ConfigNameCol} FROM {PropNames.ClassName} \r\n" +
						 $"WHERE {PropNames.ConfigNameCol} IS NOT NULL AND {PropNames.UserCol} IS NULL AND {PropNames.ContRepItemCol} = 1 \r\n" +
						 $"AND {PropNames.TypeCol} IN ('{EntryType.DataWorkbench.ToString()}','{EntryType.Report.ToString()}','{EntryType.View.ToString()}')";
			return sql;
		}

		/// <summary>
		/// A null or empty array is replaced by one holding AlfaReference.Empty so the IN list is
		/// never empty; only the local variable changes, not the caller's array.
		/// </summary>
		public string GetParentsQuery(AlfaRefArray refs)
		{
			if (refs == null || refs.Count == 0)
			{
				refs = new AlfaRefArray() { AlfaReference.Empty };
			}

			// The native SQL form is placed directly after IN, so it must produce the
			// parenthesized list.
			string sql = $"SELECT REFSTR, {PropNames.ConfigNameCol}, {PropNames.CreatorCol} FROM {PropNames.ClassName} WHERE REFSTR IN {refs.ToString_NativeSql()} ";

			return sql;
		}

		/// <summary>
		/// Runs a self-join: V is the session user's DataWorkbench rows that have a parent and a
		/// config name and an ALFA_INSTID above alfaInstId, and P is each one's parent row. Both
		/// dictionaries are keyed by the child row's reference: one holds an entry built from the
		/// parent's columns, the other the child's own config name.
		/// </summary>
		public (Dictionary<AlfaReference, ContRepoViewEntry> pageItemsDescriptionInfo, Dictionary<AlfaReference, string> configNamesInfo) GetDwbContentPageItemsQuery(int alfaInstId)
		{
			// V's reference and config name are aliased to ITEMREF and CONFIG_NAME_PAGEITEM so
			// that the plain column names GetViewEntriesFromDs looks up belong to the parent row
			// P.
			string sql = $"SELECT V.REFSTR AS ITEMREF, V.{PropNames.ConfigNameCol} AS {PropNames.ConfigNameCol}_PAGEITEM,\r\n" +
						$"\tP.{PropNames.ReferenceCol}, P.{PropNames.ConfigNameCol}, P.{PropNames.NameCol}, P.{PropNames.CaptionCol},\r\n" +
						$"\tP.{PropNames.DescriptionCol}, P.{PropNames.ParentItemCol}, P.{PropNames.ObjectSpecificsCol}, P.{PropNames.ContRepItemCol}, P.{PropNames.CreatorCol}\r\n" +
						$"FROM {PropNames.ClassName} V, {PropNames.ClassName} P\r\n" +
						$"WHERE V.{PropNames.ParentItemCol} = P.REFSTR AND V.{PropNames.ParentItemCol} IS NOT NULL AND  V.{PropNames.ConfigNameCol} IS NOT NULL\r\n" +
						$"AND  V.{PropNames.UserCol} = '{ms.User.Reference.ToString()}'\r\n" +
						$"AND  V.{PropNames.TypeCol} = 'DataWorkbench'" +
						$" AND V.ALFA_INSTID > {alfaInstId.ToString()}";

			Dictionary<AlfaReference, ContRepoViewEntry> pageItemsDescriptionInfo = new Dictionary<AlfaReference, ContRepoViewEntry>();
			Dictionary<AlfaReference, string> configNamesInfo = new Dictionary<AlfaReference, string>();
			AlfaDataSet ds = ms.GetDataSetSql(sql);
			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{
				int refColIndex = ds.GetColIndex("ITEMREF");
				int configNameColIndex = ds.GetColIndex(PropNames.ConfigNameCol + "_PAGEITEM");

				// The type is fixed to DataWorkbench because VIEW_TYPE is not selected, which also
				// keeps PRES_OBJ_CONFIG from being parsed as JSON.
				foreach ((ContRepoViewEntry entry, AlfaDataSetRow row) in GetViewEntriesFromDs(ds, (AlfaDataSetRow) => EntryType.DataWorkbench))
				{
					AlfaReference itemRef = row.GetReference(refColIndex);
					string configNameInRepItem = row.GetString(configNameColIndex, false);
					configNamesInfo.Add(itemRef, configNameInRepItem);
					pageItemsDescriptionInfo.Add(itemRef, entry);
				}
			}

			return (pageItemsDescriptionInfo, configNamesInfo);
		}

		/// <summary>
		/// Returns the session user's DataWorkbench rows whose name matches an existing workbench
		/// definition. An empty config name selects only rows with a null config name; an empty
		/// dwName covers every workbench.
		/// </summary>
		public List<ContRepoViewEntry> GetMainDataWorkbenchUsagesCurrentUser(string dwName = "", string configName = "")
		{
			List<ContRepoViewEntry> res = new List<ContRepoViewEntry>();
			string columns = "V.REFSTR, V.CONFIG_NAME, V.VIEW_NAME, V.CAPTION, V.DESCRIPTION, V.PARENT_REP_ITEM, V.PRES_OBJ_CONFIG, V.CONT_REP_ITEM, V.CREATOR";

			string sql = $" SELECT {columns} FROM ALFA_DATAWORKBENCH D, {PropNames.ClassName} V ";
			sql += " WHERE D.NAME = V.VIEW_NAME  ";
			sql += $" AND V.{PropNames.UserCol}  = '{ms.User.Reference}' ";
			if (string.IsNullOrEmpty(configName))
			{
				sql += " AND V.CONFIG_NAME IS NULL ";
			}
			else
			{
				sql += $" AND V.{PropNames.ConfigNameCol} = '{configName.Replace("'", "''")}' ";
			}
			sql += $" AND V.{PropNames.TypeCol} = '{EntryType.DataWorkbench.ToString()}' ";
			if (!string.IsNullOrEmpty(dwName))
			{
				sql += $" AND V.{PropNames.NameCol} = '{dwName.Replace("'", "''")}' ";
			}
			AlfaDataSet ds = ms.GetDataSetSql(sql);
			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{
				// VIEW_TYPE is not selected, so the type is supplied as DataWorkbench for every
				// row.
				res.AddRange(GetViewEntriesFromDs(ds, (AlfaDataSetRow) => EntryType.DataWorkbench).Select(v => v.entry));
			}
			return res;
		}

		/// <summary>
		/// Copies inst's caption and description to dependent items. For types other than CAPage,
		/// every row whose PARENT_REP_ITEM is inst is updated. For a CAPage, every content area
		/// usage whose JSON CONTENT mentions the page's config name is rewritten with the new
		/// caption and description on the matching entries.
		/// </summary>
		public void UpdateChildrenData(AlfaInstance inst)
		{
			if (inst == null) return;
			AlfaStrValue strVal = inst.GetStrValue(PropNames.TypeCol);
			if ((strVal == null) || (!strVal.Defined())) return;
			if (strVal.Datum != EntryType.CAPage.ToString())
			{
				string sql = $"SELECT REFSTR FROM {PropNames.ClassName} WHERE {PropNames.ParentItemCol} = '" + inst.Reference.ToString() + "'";
				AlfaDataSet Ds = ms.GetDataSetSql(sql);
				Ds.SetRowReferenceFromColumn("REFSTR");
				AlfaInstRefArray ar = new AlfaInstRefArray(Ds.GetRowsReferences());
				// Loads all targets for update in one call before the loop fetches them one by
				// one.
				ms.GetInstancesForUpdate(ar);
				AlfaInstArray trg = new AlfaInstArray();
				for (int i = 0; i < Ds.Count; i++)
				{
					AlfaReference refVal = Ds.GetReference(i, "REFSTR");
					AlfaInstance instToUpd = ms.GetInstanceForUpdate(refVal);
					instToUpd.PutValue(PropNames.CaptionCol, inst.GetValue(PropNames.CaptionCol));
					instToUpd.PutValue(PropNames.DescriptionCol, inst.GetValue(PropNames.DescriptionCol));
					trg.Add(instToUpd);
					// Flushes once the batch passes 5000, that is at 5001 instances, then starts a
					// new batch; the remainder is written after the loop.
					if (trg.Count > 5000)
					{
						ms.UpdateInstancesDirect(trg, false, false, null);
						trg.Clear();
					}
				}
				if (trg.Count > 0)
				{
					ms.UpdateInstancesDirect(trg, false, false, null);
				}
			}
			else
			{
				AlfaStrValue nmVal = inst.GetStrValue(PropNames.ConfigNameCol);
				if ((nmVal == null) || (!nmVal.Defined())) return;
				string sconfigName = nmVal.Datum;
				if (string.IsNullOrEmpty(sconfigName)) return;
				AlfaStrValue capt = inst.GetStrValue(PropNames.CaptionCol);
				AlfaTextValue descr = inst.GetTextValue(PropNames.DescriptionCol);
				string sql = "SELECT REFSTR, CONTENT FROM ALFA_CONTENTAREA_USAGE WHERE " +
					$"CONTENT LIKE '%\"{sconfigName.Replace("'", "''")}\"%'"; 
				AlfaDataSet Ds = ms.GetDataSetSql(sql);
				Ds.SetRowReferenceFromColumn("REFSTR");
				AlfaInstRefArray ar = new AlfaInstRefArray(Ds.GetRowsReferences());
				ms.GetInstancesForUpdate(ar);
				AlfaInstArray trg = new AlfaInstArray();
				for (int i = 0; i < Ds.Count; i++)
				{
					AlfaReference refVal = Ds.GetReference(i, "REFSTR");
					AlfaInstance instToUpd = ms.GetInstanceForUpdate(refVal);
					AlfaObjectViewDef objView;
					// Rows whose CONTENT does not deserialize are skipped and left unchanged.
					if (JsonUtils.DeserializeObject<AlfaObjectViewDef>(Ds.GetString(i, "CONTENT"), out objView, true))
					{
						for (int k = 0; k < objView.Entries.Count; k++)
						{
							if (objView.Entries[k].ConfigName == sconfigName)
							{
								// Each value is copied only when the page defines it, so a missing
								// description leaves the entry's existing one in place.
								if (capt != null)
								{
									objView.Entries[k].Caption = capt.Datum;
								}
								if (descr != null)
								{
									objView.Entries[k].Description = descr.Datum;
								}
							}
						}
						string newObjSpecs = "";
						try
						{
							newObjSpecs = JsonUtils.SerializeObject(objView, false, true);
						}
						catch (Exception)
						{
						}
						instToUpd.PutValue("CONTENT", newObjSpecs);
						trg.Add(instToUpd);
						if (trg.Count > 5000)
						{
							ms.UpdateInstancesDirect(trg, false, false, null);
							trg.Clear();
						}
					}
				}
				if (trg.Count > 0)
				{
					ms.UpdateInstancesDirect(trg, false, false, null);
				}
			}
		}

		/// <summary>
		/// Its key set is also the type filter in ReadUserContentRepoItemsExpandPage; None,
		/// Instance and CategorizedVisualItem are not keys.
		/// </summary>
		static Dictionary<EntryType, AlfaViewEntry.Types> _entryTypeToViewTypeMap = new() {
			{ EntryType.View, AlfaViewEntry.Types.View },
			{ EntryType.Report, AlfaViewEntry.Types.Report },
			{ EntryType.DataWorkbench, AlfaViewEntry.Types.DataWorkbench },
			{ EntryType.CAPage, AlfaViewEntry.Types.Page },
		};

		/// <summary>
		/// Includes CategorizedVisualItem, which the forward map lacks, so that type maps to
		/// EntryType here but comes back as View.
		/// </summary>
		static Dictionary<AlfaViewEntry.Types, EntryType> _viewEntryTypeToEntryTypeMap = new() {
			{ AlfaViewEntry.Types.View, EntryType.View },
			{ AlfaViewEntry.Types.Report, EntryType.Report },
			{ AlfaViewEntry.Types.DataWorkbench, EntryType.DataWorkbench },
			{ AlfaViewEntry.Types.Page, EntryType.CAPage },
			{ AlfaViewEntry.Types.CategorizedVisualItem, EntryType.CategorizedVisualItem },
		};

		/// <summary>
		/// Only four AlfaViewType values are mapped; GetConfEntryType sends every other one to
		/// EntryType.View.
		/// </summary>
		static Dictionary<AlfaViewType, EntryType> _viewTypeToEntryTypeMap = new()
		{
			{ AlfaViewType.GraphicView, EntryType.View },
			{ AlfaViewType.Report, EntryType.Report },
			{ AlfaViewType.DWBUsageCard, EntryType.DataWorkbench },
			{ AlfaViewType.CAPage, EntryType.CAPage},
		};
	}
}
