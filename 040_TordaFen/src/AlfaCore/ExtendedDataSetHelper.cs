/*
 * Enriches a query result set after it has been read. Columns that stand for role types or
 * indicator types are filled by follow-up queries: one against Role, joined to Person or OrgaUnit,
 * and one against indicator classes. The static entry point creates a one-use helper whose
 * Initialize pass maps each such column, by position, to a type reference, a base reference column
 * and a show-property group. The fill passes then collect the objects each row refers to, query
 * them in chunks, and write strings, reference images or numbers into the matching cells. In
 * workbench mode, generic-attribute columns are also retyped and data-quality findings are
 * attached to each row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore.DataQualityRules;
using AlfaCore.DataWorkbench;

namespace AlfaCore
{
	// This is a utility class that should assist in reading roles, indicators, and referenced objects for the BE query language (SMN).
	public class ExtendedDataSetHelper
	{
		/// <summary>
		/// Model source used for every follow-up query and for class and indicator settings.
		/// </summary>
		private readonly AlfaModelSource ms;

		private readonly DataSetFillOptions fillOptions;

		[Flags]
		public enum DataSetFillOptions
		{
			FillRoles = 0x00,
			FillIndicators = 0x01,
			/// <summary>
			/// This value holds both the FillIndicators bit and the RefImagesAsValues bit, so
			/// HasFlag(RefImageArrayAsValues) is true only when both are set, and any set that
			/// matches it also matches RefImagesAsValues.
			/// </summary>
			RefImagesAsValues = 0x02,
			RefImageArrayAsValues = 0x03,
		}

		/// <summary>
		/// Parameter name used as a placeholder inside the generated IN clauses; its value is a
		/// prepared list of object references supplied per chunk.
		/// </summary>
		private const string IN_EXPRESSION_VAR_NAME = "@NONCONVERTABLE_IN_EXPRESSION";

		/// <summary>
		/// Passed as ShouldSplitInOperatorExpression, so every IN parameter except the placeholder
		/// may be split by the query layer, and the placeholder's prepared list stays whole.
		/// </summary>
		public static bool ShouldConvertInExpression(string varName)
			=> varName != IN_EXPRESSION_VAR_NAME;

		public static string NonConvertableInExpressionVariableName
			=> IN_EXPRESSION_VAR_NAME;

		/// <summary>
		/// Each query here builds a fresh AlfaSql, so the placeholder key ends up holding exactly
		/// one value.
		/// </summary>
		public static void SetNonConvertableInExpressionParameter(NameValueCollection parameters, string value)
			=> parameters.Add(IN_EXPRESSION_VAR_NAME, value);

		private const string INDICATOR_CLASS_NAME = "Indicator";

		/// <summary>
		/// Role columns selected ahead of the show properties; FillRoleValues finds them again by
		/// these names.
		/// </summary>
		private static readonly string[] RequiredRoleProperties = { "Role.Object", "Role.RoleType", "Role.Responsible" };
		/// <summary>
		/// Role type reference mapped to the positions of the dataset columns that show that role
		/// type, in show-property order.
		/// </summary>
		private IDictionary<AlfaReference, ICollection<int>> RoleColumnsHash = new Dictionary<AlfaReference, ICollection<int>>();
		/// <summary>
		/// Indicator type reference mapped to the positions of the columns that display it.
		/// </summary>
		private IDictionary<AlfaReference, ICollection<int>> IndicatorColumnsHash = new Dictionary<AlfaReference, ICollection<int>>();
		/// <summary>
		/// Column position of a role or indicator column mapped to the position of its class's
		/// REFSTR column; a column without an entry falls back to the row's own reference.
		/// </summary>
		private IDictionary<int, int> BaseRefColIndicesHash = new Dictionary<int, int>();
		/// <summary>
		/// Indicator type reference mapped to its visualization, which supplies the pictures and
		/// translated values.
		/// </summary>
		private IDictionary<AlfaReference, IndicatorVisualization> IndicatorVisualizationsHash = new Dictionary<AlfaReference, IndicatorVisualization>();
		//group columns to fill with the same show properties for roles
		private IDictionary<string, ICollection<int>> PersonRoleShowPropsHash = new Dictionary<string, ICollection<int>>();
		/// <summary>
		/// Keyed by the comma-separated show-property string for OrgaUnit responsibles; columns
		/// with the same string share a single query.
		/// </summary>
		private IDictionary<string, ICollection<int>> OrgRoleShowPropsHash = new Dictionary<string, ICollection<int>>();

		private const string RoleObjectPropName = "Role.Object", RoleTypePropName = "Role.RoleType", RoleResponsiblePropName = "Role.Responsible";
		private readonly string personClassName = "Person", orgaUnitClassName = "OrgaUnit";

		private readonly bool bForWorkBench;
		private readonly bool bForKanbanWorkBench;

		/// <summary>
		/// Private, so a helper exists only inside FillExtendedDataSetWithOptions, once per
		/// dataset, and its hashes start empty each time.
		/// </summary>
		private ExtendedDataSetHelper(AlfaModelSource aMs, DataSetFillOptions anOptions, bool ForWorkBench = false, bool ForKanbanWorkBench = false)
		{
			ms = aMs;
			fillOptions = anOptions;
			bForWorkBench = ForWorkBench;
			bForKanbanWorkBench = ForKanbanWorkBench;
		}

		/// <summary>
		/// Convenience overload that fills indicators only, outside workbench mode.
		/// </summary>
		public static void FillExtendedDataSet(AlfaModelSource aMs, AlfaDataSet aDs, IList<AlfaQueryProperty> aShowProps, bool bTextOnly)
			=> FillExtendedDataSetWithOptions(aMs, aDs, aShowProps, bTextOnly, DataSetFillOptions.FillIndicators);

		/// <summary>
		/// Initialize must run first, because it builds every hash the later passes read. Generic
		/// attributes are handled after role and indicator filling, since they remove RefStr
		/// columns and so shift the column positions recorded in Initialize.
		/// </summary>
		public static void FillExtendedDataSetWithOptions(AlfaModelSource aMs, AlfaDataSet aDs, IList<AlfaQueryProperty> aShowProps, bool bTextOnly, DataSetFillOptions anOpt, bool bForWorkBench = false, bool bForKanbanWorkBench = false)
		{
			var helper = new ExtendedDataSetHelper(aMs, anOpt, bForWorkBench, bForKanbanWorkBench);
			helper.Initialize(aDs, aShowProps.ToList(), bTextOnly);
			if(anOpt.HasFlag(DataSetFillOptions.FillRoles))
				helper.FillRoles(aDs);
			if (anOpt.HasFlag(DataSetFillOptions.FillIndicators))
				helper.FillIndicators(aDs);
			if(bForWorkBench)
			{
				helper.FillGenericAttributes(aDs, aShowProps.ToList());
				helper.FillDataQualityFindings(aDs);
			}
		}

		/// <summary>
		/// Takes the class name before the first dot. For example, "Project.Owner" yields
		/// "Project".
		/// </summary>
		private static string GetBaseRefColNameKey(AlfaQueryProperty aQueryProp)
			=> aQueryProp.GetClassName().Split('.').First().Trim();

		/// <summary>
		/// Records the REFSTR column of the show property's class, if the dataset has one, so
		/// FillReferencesHash reads that reference instead of the row's own.
		/// </summary>
		private void HashBaseClassColumnIndex(AlfaQueryProperty aShowProp, AlfaStrArray aDsColumns, int aPropetyColumnIndex)
		{
			int baseRefIndex = GetBaseRefColIndex(GetBaseRefColNameKey(aShowProp), aDsColumns);
			if (baseRefIndex >= 0)
				BaseRefColIndicesHash[aPropetyColumnIndex] = baseRefIndex;
		}

		/// <summary>
		/// The match is case-insensitive. For example, the class "Project" matches a column named
		/// "project.RefStr" and returns its position, and no match returns -1.
		/// </summary>
		private int GetBaseRefColIndex(string aClassName, AlfaStrArray aColumnsList)
		{
			var uppColName = aClassName.ToUpperInvariant() + ".REFSTR";
			for(int i = 0, len = aColumnsList.Count; i < len; i++)
				if(aColumnsList[i].ToUpperInvariant() == uppColName)
					return i;
			return -1;
		}
		
		/// <summary>
		/// Each role column is registered under both a Person and an OrgaUnit show-property group.
		/// The inner joins in FillRoles later keep only roles whose responsible belongs to the
		/// joined class. Workbench mode ignores the per-column ImageProps and always uses the class
		/// settings or the built-in defaults.
		/// </summary>
		private void HashRoleTypeShowProps(AlfaQueryProperty aShowProp, int aPropColumnIndex)
		{
			var personRoleConfiguration = ms.Solution.GetClassSettings(this.personClassName);
			var personDefaultShowProps = !string.IsNullOrEmpty(personRoleConfiguration.ImageProperties)
				? personRoleConfiguration.ImageProperties
				: $"Name,FirstName";

			var orgRoleRoleConfiguration = ms.Solution.GetClassSettings(this.orgaUnitClassName);
			var orgDefaultShowProps = !string.IsNullOrEmpty(orgRoleRoleConfiguration.ImageProperties) 
				? orgRoleRoleConfiguration.ImageProperties 
				: "Name";
			TryAddingIndexToRoleTypePropsHash(bForWorkBench ? "" : aShowProp.ImageProps1, aPropColumnIndex, PersonRoleShowPropsHash, personDefaultShowProps);
			TryAddingIndexToRoleTypePropsHash(bForWorkBench ? "" : aShowProp.ImageProps2, aPropColumnIndex, OrgRoleShowPropsHash, orgDefaultShowProps);
		}

		/// <summary>
		/// An empty or null property string falls back to the default. Columns that end up with the
		/// same string are grouped under one key, so they are filled by one query.
		/// </summary>
		private void TryAddingIndexToRoleTypePropsHash(string aRoleShowProps, int aPropColumnIndex,
			IDictionary<string, ICollection<int>> aHash, string aDefaultShowProperties)
		{
			if (aRoleShowProps.IsEmptyOrNull())
				aRoleShowProps = aDefaultShowProperties;

			
			if (!aHash.TryGetValue(aRoleShowProps, out var aPropIndexCollection))
			{
				aPropIndexCollection = new List<int>();
				aHash.Add(aRoleShowProps, aPropIndexCollection);
			}
			aPropIndexCollection.Add(aPropColumnIndex);
		}

		/// <summary>
		/// Show properties carry role type names, but the role query needs references. When at
		/// least one RoleType column exists, all RoleType rows are read once and matched by Name.
		/// </summary>
		private void InitializeRoleTypeRefs(IList<AlfaQueryProperty> aShowProps)
		{
			bool hasRoleType = false;
			for (int i = 0, len = aShowProps.Count; i < len; i++)
			{
				if (aShowProps[i].Type != "RoleType")
					continue;
				hasRoleType = true;
				break;
			}
			if (!hasRoleType)
				return;
			var dict = new Dictionary<string, AlfaReference>();
			var sql = new AlfaSql("RoleType", "Name");
			var ds = ms.GetDataSet(sql);
			// If several RoleType rows share a name, the last one read wins.
			for (int i = 0, len = ds.Count; i < len; i++)
			{
				string strValue = ds.GetString(i, "Name");
				dict[strValue] = ds[i].Reference;
			}
			// Properties whose name has no matching RoleType keep their existing reference;
			// Initialize skips those whose reference is empty.
			for (int i = 0, len = aShowProps.Count; i < len; i++)
			{
				var aShowProp = aShowProps[i];
				if(aShowProp.Type == "RoleType" && dict.TryGetValue(aShowProp.Name, out var aRef))
					aShowProp.Reference = aRef;
			}
		}

		/// <summary>
		/// Builds all column mappings. It returns early when the model lacks the Role/RoleType or
		/// Indicator classes, or when neither fill option is set, which leaves every hash empty so
		/// the fill passes do nothing.
		/// </summary>
		private void Initialize(AlfaDataSet aDs, IList<AlfaQueryProperty> aShowProps, bool bTextOnly)
		{
			bool shouldFillRoles = ms.FindClassByName("Role") != null && ms.FindClassByName("RoleType") != null;
			bool shouldFillIndicators = ms.FindClassByName(INDICATOR_CLASS_NAME) != null;
			if (!shouldFillRoles && !shouldFillIndicators)
				return;
			if (!fillOptions.HasFlag(DataSetFillOptions.FillRoles) && !fillOptions.HasFlag(DataSetFillOptions.FillIndicators))
				return;
			InitializeRoleTypeRefs(aShowProps);
			var dsCols = aDs.Info.Columns;
			for (int i = 0, len = aShowProps.Count; i < len; i++)
			{
				var aShowProp = aShowProps[i];
				switch(aShowProp.Type)
				{
					// Plain properties skip the ShowName override at the end of the loop as well.
					case "Property":
						continue;
					case "RoleType":
						if (shouldFillRoles && fillOptions.HasFlag(DataSetFillOptions.FillRoles) && !aShowProp.Reference.IsEmpty)
						{
							if (!RoleColumnsHash.TryGetValue(aShowProp.Reference, out var cols))
							{
								cols = new List<int>();
								RoleColumnsHash.Add(aShowProp.Reference, cols);
							}
							//preserve the order of columns for clients
							cols.Add(i);
							HashBaseClassColumnIndex(aShowProp, aDs.Columns, i);
							HashRoleTypeShowProps(aShowProp, i);
							// Retypes the column and resets every row's cell to an empty reference
							// image, so rows that get no role still hold a value of the new type.
							if (fillOptions.HasFlag(DataSetFillOptions.RefImagesAsValues))
							{
								aDs.ValueTypes[i] = AlfaValueType.RefImage;
								foreach (var aDsRow in aDs.Rows.Enumerate().Select(r => r.Values))
									aDsRow[i] = new AlfaRefImageValue();
							}
						}
						break;
					case INDICATOR_CLASS_NAME:
						#region Indicators
						// An indicator name without a visualization is skipped entirely, including
						// the ShowName override below.
						if (shouldFillIndicators && fillOptions.HasFlag(DataSetFillOptions.FillIndicators))
						{
							var aIndVisualization = ms.Solution.GetIndicatorVisualization(aShowProp.Name);
							if (aIndVisualization == null)
								continue;
							var indTypeRef = aIndVisualization.IndTypeRef;
							IndicatorVisualizationsHash[indTypeRef] = aIndVisualization;
							if (!IndicatorColumnsHash.TryGetValue(indTypeRef, out var cols))
							{
								cols = new List<int>();
								IndicatorColumnsHash.Add(indTypeRef, cols);
							}
							//preserve the order of columns for clients
							cols.Add(i);

							// A ShowName configured on the show property wins; otherwise the
							// visualization's translated name is used.
							dsCols[i].ShowName = string.IsNullOrEmpty(aShowProp.ShowName) ? aIndVisualization.TranslatedName : aShowProp.ShowName;
							dsCols[i].Tag = aShowProp;

							// Icon display is left out for text-only output. Icon columns also
							// change the dataset's row height.
							if (!bTextOnly && aShowProp.ShowAsIcon)
							{
								dsCols[i].SubType = bForWorkBench ? AlfaDataSetColSubType.QueryResultIcon : AlfaDataSetColSubType.Icon;
								aDs.Info.RowHeight = 23;
							}
							HashBaseClassColumnIndex(aShowProp, aDs.Columns, i);
						}
						#endregion
						break;
					default:
						break;
				}
				// Any column type but Property ends here, and a non-empty configured ShowName then
				// overrides the column caption.
				var aDsColInfo = aDs.Info.GetColInfo(i);
				if (aDsColInfo == null || !aShowProp.ShowName.HasContent())
					continue;
				aDsColInfo.ShowName = aShowProp.ShowName;
			}
		}

		private void FillRoles(AlfaDataSet aDs)
		{
			if (!RoleColumnsHash.Any())
				return;
			string aRoleTypeRefsList = '(' + string.Join(", ", RoleColumnsHash.Keys.Select(k => k.ToSqlString())) + ')';

			var whereClause = "(AND Role.Object IN (" + IN_EXPRESSION_VAR_NAME + ") Role.RoleType IN " + aRoleTypeRefsList + ")";

			// Objects referenced by the rows, each mapped to the row positions that refer to it.
			IDictionary<AlfaReference, ICollection<int>> refsHash = this.FillReferencesHash(aDs, this.RoleColumnsHash);

			void executeRolesFilling(string inExprPreparedValue)
			{
				foreach (var aHashEntry in PersonRoleShowPropsHash)
				{
					var (aShowPropNamesList, prefixedPropertyNames) = this.PrepareQualifiedShowProperties(aHashEntry.Key, this.personClassName);

					AlfaSql aSql = new AlfaSql("Role", prefixedPropertyNames)
					{
						Join = "INNERJOIN " + this.personClassName + " ON Role.Responsible = Person.REFSTR",
						Where = whereClause,
						ShouldSplitInOperatorExpression = ShouldConvertInExpression
					};

					SetNonConvertableInExpressionParameter(aSql.Parameters, inExprPreparedValue);

					FillRoleValues(aDs, refsHash, aSql, aShowPropNamesList, aHashEntry.Value);
				}
				foreach (var aHashEntry in OrgRoleShowPropsHash)
				{
					var (aShowPropNamesList, prefixedPropertyNames) = this.PrepareQualifiedShowProperties(aHashEntry.Key, this.orgaUnitClassName);
					AlfaSql aSql = new AlfaSql("Role", prefixedPropertyNames)
					{
						Join = "INNERJOIN " + this.orgaUnitClassName + " ON Role.Responsible = OrgaUnit.REFSTR",
						Where = whereClause,
						ShouldSplitInOperatorExpression = ShouldConvertInExpression
					};

					SetNonConvertableInExpressionParameter(aSql.Parameters, inExprPreparedValue);

					FillRoleValues(aDs, refsHash, aSql, aShowPropNamesList, aHashEntry.Value);
				}
			}

			// The referenced objects are queried in the chunks returned here. Every chunk runs
			// both the Person and the OrgaUnit group queries.
			foreach (var inExprPreparedValue in ms.DB.GetSizeAwareInExpressions(refsHash.Keys))
			{
				executeRolesFilling(inExprPreparedValue);
			}
		}

		/// <summary>
		/// For example, "Name, FirstName" with "Person" gives the names Person.Name and
		/// Person.FirstName and the select list
		/// "Role.Object,Role.RoleType,Role.Responsible,Person.Name,Person.FirstName".
		/// </summary>
		private (ICollection<string>, string) PrepareQualifiedShowProperties(string aConfiguredShowProps, string aRespClassName) 
		{
			string[] nonQualifiedPropertyNames = aConfiguredShowProps.Split(',').Select(p => p.Trim()).ToArray();

			// in order to fetch correct results for abstract roles, a qualified property name is build
			// so that each value is read out as result of the Person class.
			string[] aShowPropNamesList = nonQualifiedPropertyNames.Select(p => aRespClassName + "." + p).ToArray();

			var prefixedPropertyNames = string.Join(",", RequiredRoleProperties.Concat(aShowPropNamesList));
			return (aShowPropNamesList, prefixedPropertyNames);
		}
		
		/// <summary>
		/// Groups the result rows by referenced object and then by role type. Each group is written
		/// into every target row and into every column that both shows that role type and belongs
		/// to the current show-property group (aFillColumns).
		/// </summary>
		private void FillRoleValues(AlfaDataSet aDs, IDictionary<AlfaReference, ICollection<int>> aRefsHash, AlfaSql aSql, IEnumerable<string> aShowProps, ICollection<int> aFillColumns)
		{
			var DS = ms.GetDataSet(aSql);
			if (AlfaDataSet.IsNullOrEmpty(DS))
				return;
			var dsColumns = DS.Columns;
			int roleObjColIndex = dsColumns.IndexOf(RoleObjectPropName);
			int roleTypeColIndex = dsColumns.IndexOf(RoleTypePropName);
			int roleResponsibleColIndex = dsColumns.IndexOf(RoleResponsiblePropName);
			// Show properties missing from the result are dropped, so GetCombinedString never
			// reads an invalid position.
			int[] showCols = aShowProps.Select(p => dsColumns.IndexOf(p)).Where(index => index >= 0).ToArray();
			//group rows to foster reuse of strings between columns
			foreach(var rolesByObjGroup in DS.Rows.Enumerate().GroupBy(r => r.GetReference(roleObjColIndex)))
				if (aRefsHash.TryGetValue(rolesByObjGroup.Key, out var dsRowIns))
					foreach(var rolesByTypeGroup in rolesByObjGroup.GroupBy(r => r.GetReference(roleTypeColIndex)))
						if (RoleColumnsHash.TryGetValue(rolesByTypeGroup.Key, out var dsCols))
						{
							// This branch is tested first, because a set that matches it also
							// matches RefImagesAsValues.
							if (fillOptions.HasFlag(DataSetFillOptions.RefImageArrayAsValues))
							{
								List<AlfaRefImage> roleRefImages = rolesByTypeGroup.Select(r => new AlfaRefImage(r.GetReference(roleResponsibleColIndex), GetCombinedString(r.Values, showCols))).ToList() ?? new List<AlfaRefImage>();

								// The first role becomes the visible value, and the full list of
								// roles is kept in the cell's Tag.
								AlfaRefImage roleRefImage = roleRefImages.FirstOrDefault();
								foreach (int i in dsCols.Where(c => aFillColumns.Contains(c)))
								{
									List<int> touched = new List<int>();
									// FillReferencesHash adds a row once for each mapped column,
									// so the same position can appear more than once in dsRowIns.
									foreach (var aDsRow in dsRowIns)
									{
										if (bForWorkBench && !bForKanbanWorkBench)
										{
											// It can happen, that more than one role is fetched 
											// for a single row and column, thus the bForWorkBench option must not set the dataset valuess, 
											// like it is done here for regular model views. 
											if (!touched.Contains(aDsRow))
											{
												// The touched list stops a row that appears several
												// times in dsRowIns from having its own earlier list
												// merged into roleRefImages again within one column.
												touched.Add(aDsRow);
												AlfaDataSetCellInfo info = aDs.Rows[aDsRow].GetCellInfo(i);
												if (info == null)
												{
													info = aDs.Rows[aDsRow].CreateCellInfo(i);
												}
												// Images stored by earlier groups or chunks are
												// appended to this group's list before the list
												// replaces the Tag.
												if (info.Tag is List<AlfaRefImage> data)
												{
													for (int j = 0; j < data.Count; j++)
													{
														roleRefImages.Add(data[j]);
													}
												}
												info.Tag = roleRefImages;
												aDs.Rows[aDsRow].Values[i] = new AlfaRefImageValue(roleRefImage);
											}
										}
										else
										{
											aDs.Rows[aDsRow].Values[i] = new AlfaRefImageValue(roleRefImage);
											AlfaDataSetCellInfo info = aDs.GetCellInfo(aDsRow, i);
											if (info == null)
											{
												info = aDs.Rows[aDsRow].CreateCellInfo(i);
											}
											// Outside the workbench, new images are appended to
											// the existing list and duplicates are removed.
											if (info.Tag is List<AlfaRefImage> data)
											{
												if (data != null && roleRefImages != null)
												{
													data.AddRange(roleRefImages);
													data = data.Distinct().ToList();
													info.Tag = data;
												}

											}
											else
											{
												info.Tag = roleRefImages;

											};
										}
									}
								}
								continue;
							}
							if (fillOptions.HasFlag(DataSetFillOptions.RefImagesAsValues))
							{
								// Only the first role of this type is shown; an empty reference
								// image stands in when there is none.
								var roleImages = rolesByTypeGroup.Select(r => new AlfaRefImage(r.GetReference(roleResponsibleColIndex), GetCombinedString(r.Values, showCols))).FirstOrDefault() ?? new AlfaRefImage();
								foreach (int i in dsCols.Where(c => aFillColumns.Contains(c)))
									foreach (var aDsRow in dsRowIns)
										aDs.Rows[aDsRow].Values[i] = new AlfaRefImageValue(roleImages);
								continue;
							}
							{
								// Several roles of one type for the same object are placed on
								// separate lines, for example "Doe Jane\r\nRoe Max".
								var combinedString = String.Join("\r\n", rolesByTypeGroup.Select(r => GetCombinedString(r.Values, showCols)));
								foreach (int i in dsRowIns)
									foreach (int j in dsCols.Where(c => aFillColumns.Contains(c)))
										aDs.Rows[i].Values[j].Set(combinedString);
							}
						}
		}

		/// <summary>
		/// Skips undefined values and joins the translated rest. For example, Name "Doe" and
		/// FirstName "Jane" give "Doe Jane", and a row with no defined value gives an empty string.
		/// </summary>
		private static string GetCombinedString(AlfaValArray aValues, IEnumerable<int> anIndices, string separator = " ")
			=> string.Join(separator, anIndices.Select(index => aValues[index]).Where(v => v.Defined()).Select(v => v.ToTranslatedString()).DefaultIfEmpty(""));

		/// <summary>
		/// Writes one result row of the indicator query into every dataset row that refers to its
		/// object, and into every column showing its indicator type.
		/// </summary>
		private void FillIndicatorsValues(AlfaDataSet datasetToFill, IDictionary<AlfaReference, ICollection<int>> refsHash, AlfaDataSet indicatorsDataSet)
		{
			if (AlfaDataSet.IsNullOrEmpty(indicatorsDataSet))
				return;
			int aIndObjectColIndex = indicatorsDataSet.Columns.IndexOf("Object");
			int aIndTypeColIndex = indicatorsDataSet.Columns.IndexOf("IndicatorType");
			int aSemValueColIndex = indicatorsDataSet.Columns.IndexOf("SemanticValue");
			int aValueColIndex = indicatorsDataSet.Columns.IndexOf("Value");
			foreach (var aIndRow in indicatorsDataSet.Rows)
			{
				var aObjRef = aIndRow.GetReference(aIndObjectColIndex);
				if (!refsHash.TryGetValue(aObjRef, out var dsRowIns))
					continue;
				var aIndTypeRef = aIndRow.GetReference(aIndTypeColIndex);
				if (!IndicatorVisualizationsHash.TryGetValue(aIndTypeRef, out var aIndVisualization) || !IndicatorColumnsHash.TryGetValue(aIndTypeRef, out var dsCols))
					return;
				// The translated value replaces the semantic value outside the workbench. In the
				// workbench, both are kept so that a differing pair can be stored together.
				var aSemValue = aIndRow.GetString(aSemValueColIndex, true);
				double aValue = aIndRow.GetReal(aValueColIndex);
				if (aValue == double.MinValue) // Not defined
					continue;
				string stringValue = aIndVisualization.GetIndicatorPicture(aValue);
				var aDefLocString = aIndVisualization.GetTranslatedValue(aSemValue, aValue, false, bForWorkBench);
				if (!bForWorkBench)
				{
					aSemValue = aDefLocString;
				}
				var prefixIconString= new Func<string, string>(s => "Icon:" + s);
				foreach (int i in dsCols)
				{
					// The column counts as an icon column when its subtype matches the one
					// Initialize assigned in the current mode.
					var isIcon = (datasetToFill.Info.Columns[i].SubType == (bForWorkBench ? AlfaDataSetColSubType.QueryResultIcon : AlfaDataSetColSubType.Icon));
					// True when the column is not of Real type. Such columns receive the semantic
					// string, while Real columns receive the numeric value.
					var isRealValue = (datasetToFill.ValueTypes[i] != AlfaValueType.Real);
					foreach (int dsRowInd in dsRowIns)
					{
						var aDsRow = datasetToFill.Rows[dsRowInd];
						if (bForWorkBench)
						{
							// In the workbench, the cell also records the indicator object's
							// reference and, for icon columns, the picture as "Icon:" plus the
							// picture name.
							var info = aDsRow.GetCellInfo(i);
							if (info == null)
							{
								info = AlfaDataSet.GetOrCreateCellInfo(aDsRow, datasetToFill.Info.GetColInfo(i));
								aDsRow.Cells.Add(info);
							}
							info.Reference = aIndRow.Reference;
							if (isRealValue)
							{
								// When the semantic value differs from the translated default,
								// both are stored in one string value.
								if ((aSemValue != null) && (aSemValue != aDefLocString))
								{
									AlfaStrValue value = new AlfaStrValue(aSemValue, aDefLocString);
									aDsRow.Values[i].Set(value);
								}
								else
								{
									aDsRow.Values[i].Set(aSemValue);
								}
							}
							else
							{
								aDsRow.Values[i].Set(aValue);
							}
							if(isIcon && !stringValue.IsEmptyOrNull())
								info.Data = prefixIconString(stringValue);
						}
						else
						{
							// Outside the workbench, icon columns show the prefixed picture in
							// place of the value, unless the visualization returns no picture.
							var aSemVal = (isIcon && !stringValue.IsEmptyOrNull()) 
								? prefixIconString(stringValue)
								: aSemValue;
							if (isRealValue)
							{
								aDsRow.Values[i].Set(aSemVal);
							}
							else
							{
								aDsRow.Values[i].Set(aValue);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Indicators are read from the class Object, IndicatorType, SemanticValue and Value
		/// columns, filtered by object chunk and by the indicator types collected in Initialize.
		/// </summary>
		private void FillIndicators(AlfaDataSet aDs)
		{
			if (!IndicatorColumnsHash.Any())
				return;
			IDictionary<AlfaReference, ICollection<int>> refsHash = this.FillReferencesHash(aDs, this.IndicatorColumnsHash);
			var indTypeRefsList = string.Join(",", IndicatorVisualizationsHash.Keys.Select(k => k.ToSqlString()));
			
			AlfaDataSet getIndicatorsDataSet(string inExprForIndicators, string className)
			{
				// For example, this gives "(AND Object IN (@NONCONVERTABLE_IN_EXPRESSION)
				// IndicatorType IN (t1,t2))".
				var whereClause = "(AND Object IN (" + IN_EXPRESSION_VAR_NAME + ") IndicatorType IN (" + indTypeRefsList + "))";

				var sql = new AlfaSql(className, "Object,IndicatorType,SemanticValue,Value")
				{
					Where = whereClause,
					ShouldSplitInOperatorExpression = paramName => !IN_EXPRESSION_VAR_NAME.Equals(paramName, StringComparison.InvariantCulture)
				};

				SetNonConvertableInExpressionParameter(sql.Parameters, inExprForIndicators);
				
				return ms.GetDataSet(sql);
			}

			// Both workbench modes read only the Indicator class; other callers query every class
			// listed in QueryPropertyIndicatorClasses.
			var classNamesToVisit = (bForWorkBench || bForKanbanWorkBench)
				? new [] { ExtendedDataSetHelper.INDICATOR_CLASS_NAME }
				: AlfaQueryProperty.QueryPropertyIndicatorClasses.ToArray();

			// Each chunk of referenced objects runs one query per indicator class.
			foreach (var inExprPreparedValue in ms.DB.GetSizeAwareInExpressions(refsHash.Keys))
			{
				foreach (var className in classNamesToVisit)
				{
					var indicatorsDataSet = getIndicatorsDataSet(inExprPreparedValue, className);
					FillIndicatorsValues(aDs, refsHash, indicatorsDataSet);					
				}
			}
		}
		
		// Generic Attribute Visualization
		private void ConvertGenericAttributeColumn(ref AlfaDataSet ds, AlfaDataWorkbencConfigProperty gaProp, Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> availableGenericAttributes)
		{
			if (ds == null || gaProp == null || availableGenericAttributes == null)
				return;
			string columnName = gaProp.ClassAlias + '.' + gaProp.Name;
			var colIndex = ds.GetColIndex(columnName);
			if (colIndex < 0)
				return;

			if (availableGenericAttributes.TryGetValue(gaProp.GenericAttributeName, out Dictionary<string, GenericAttributeDataWorkbench> availableGenericAttributesOfType))
			{
				// Only the first configured entry for this attribute name decides the type.
				GenericAttributeDataWorkbench genericAttribute = null;
				foreach (var temp in availableGenericAttributesOfType)
				{
					genericAttribute = temp.Value;
					break;
				}

				if(genericAttribute == null)
					return;

				AttributeType attType = genericAttribute.Type;
				switch (attType)
				{
					case AttributeType.Text:
					case AttributeType.StringEnum:
					case AttributeType.ObjectEnum:
					case AttributeType.Selector:
					case AttributeType.Range:
						//do nothing - data is string anyway
						break;
					case AttributeType.Boolean:
						//convert attribute values from string to bool
						for (int i = 0; i < ds.Count; i++)
						{
							string attValStr = ds.GetString(i, ds.Columns[colIndex]);
							bool attValBool;
							if (!string.IsNullOrEmpty(attValStr) && bool.TryParse(attValStr, out attValBool))
								ds[i].Values[colIndex] = new AlfaBoolValue(attValBool);
							else
								ds[i].Values[colIndex] = new AlfaBoolValue(false);
						}
						ds.ValueTypes[colIndex] = AlfaValueType.Boolean;
						break;
					case AttributeType.Color:
						//set cell info color
						ds.GetColInfo(columnName).SubType = AlfaDataSetColSubType.Color;
						// Each cell gets an explicit Color cell info, creating it when missing.
						for (int i = 0; i < ds.Count; i++)
						{
							AlfaDataSetCellInfo info = ds.GetCellInfo(i, colIndex);
							if (info == null)
								info = ds.CreateCellInfo(i, colIndex, true);
							info.SubType = AlfaDataSetColSubType.Color;
						}
						break;
					case AttributeType.Icon:
						//set cell info icon
						ds.GetColInfo(columnName).SubType = AlfaDataSetColSubType.Icon;
						for (int i = 0; i < ds.Count; i++)
						{
							AlfaDataSetCellInfo info = ds.GetCellInfo(i, colIndex);
							if (info == null)
								info = ds.CreateCellInfo(i, colIndex, true);
							info.SubType = AlfaDataSetColSubType.Icon;
							var attValStr = ds.GetString(i, ds.Columns[colIndex]);
							if (!string.IsNullOrEmpty(attValStr))
								info.Data = "Icon:" + attValStr;
						}
						break;
					case AttributeType.Date:
						//convert attribute values from string to datetime
						for (int i = 0; i < ds.Count; i++)
						{
							string attValStr = ds.GetString(i, ds.Columns[colIndex]);
							DateTime attValDate;
							// Parsing uses the invariant culture; empty or unparsable text becomes
							// an empty date value.
							if (!string.IsNullOrEmpty(attValStr) && DateTime.TryParse(attValStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out attValDate))
								ds[i].Values[colIndex] = new AlfaDateTimeValue(attValDate, AlfaValueType.Date);
							else
								ds[i].Values[colIndex] = new AlfaDateTimeValue(AlfaValueType.Date);
						}
						ds.ValueTypes[colIndex] = AlfaValueType.Date;
						break;
					case AttributeType.Integer:
						//convert attribute values from string to int
						for (int i = 0; i < ds.Count; i++)
						{
							string attValStr = ds.GetString(i, ds.Columns[colIndex]);
							int attValInt;
							// For example, "42" parses, while "4.2" or empty text gives an empty
							// integer value.
							if (!string.IsNullOrEmpty(attValStr) && int.TryParse(attValStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out attValInt))
								ds[i].Values[colIndex] = new AlfaIntValue(attValInt);
							else
								ds[i].Values[colIndex] = new AlfaIntValue();
						}
						ds.ValueTypes[colIndex] = AlfaValueType.Integer;
						break;
					case AttributeType.Real:
						//convert attribute values from string to double
						for (int i = 0; i < ds.Count; i++)
						{
							string attValStr = ds.GetString(i, ds.Columns[colIndex]);
							double attValDouble;
							// Float style with the invariant culture: "3.5" parses, but "3,5"
							// fails and gives an empty real value.
							if (!string.IsNullOrEmpty(attValStr) && double.TryParse(attValStr, NumberStyles.Float, CultureInfo.InvariantCulture, out attValDouble))
								ds[i].Values[colIndex] = new AlfaRealValue(attValDouble);
							else
								ds[i].Values[colIndex] = new AlfaRealValue();
						}
						ds.ValueTypes[colIndex] = AlfaValueType.Real;
						break;
					case AttributeType.Url:
						for (int i = 0; i < ds.Count; i++)
						{
							string attValStr = ds.GetString(i, ds.Columns[colIndex]);
							if (!string.IsNullOrEmpty(attValStr))
								ds[i].Values[colIndex] = new AlfaUrlValue(attValStr);
							else
								ds[i].Values[colIndex] = new AlfaUrlValue();
						}
						ds.ValueTypes[colIndex] = AlfaValueType.Url;
						break;
				}
			}
			
		}

		/// <summary>
		/// Attaches to each row a data-quality object, taken from the manager's findings for that
		/// row's reference or newly created when there is none, and copies the row's own score and
		/// maximum severity into it. Any exception is only logged, so the dataset stays usable.
		/// </summary>
		private void FillDataQualityFindings(AlfaDataSet aDs)
		{
			try
			{
				if(aDs == null || aDs.Count == 0)
					return;

				List<AlfaReference> refList = aDs.GetRowsReferences().ToList();
				Hashtable dataQualityFindings = ms.DataQualityManager.FillDataQualityFindings(refList, "");

				for(int i = 0; i < aDs?.Count; i++)
				{
					AlfaReference myRef = aDs[i].Reference;
					AlfaCore.DataQuality.DataQuality dataQuality = ((AlfaCore.DataQuality.DataQuality)dataQualityFindings[myRef]) ?? new AlfaCore.DataQuality.DataQuality();

					dataQuality.DataQualityScore = aDs[i].DataQualityScore;
					dataQuality.DataQualityMaxSeverity = DataQualityRulesManager.GetSeverityEnum(aDs[i].DataQualityMaxSeverity);

					aDs[i].DataQualityInfo = dataQuality;
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Indicator, ex.Message, ex);
			}
		}

		/// <summary>
		/// Handles only workbench properties whose value column and "&lt;alias&gt;.RefStr" column
		/// both exist. The attribute configuration is read once, lazily, for the classes of the
		/// rows' references.
		/// </summary>
		private void FillGenericAttributes(AlfaDataSet aDs, List<AlfaQueryProperty> aShowProps)
		{
			//Get list of generic attributes support columns, that should be removed at the end
			List<string> supportGenericAttributesColumns = new List<string>();
			Dictionary<string, Dictionary<string, GenericAttributeDataWorkbench>> availableGenericAttributes = null;
			
			for (int i = 0; i < aShowProps?.Count; i++)
			{
				if (aShowProps[i] is not AlfaDataWorkbencConfigProperty aDataProp)
					continue;

				string columnName = aDataProp.ClassAlias + '.' + aDataProp.Name;
				var columnIndex = aDs.GetColIndex(columnName);
				if(aDs.GetColIndex(aDataProp.ClassAlias + ".RefStr") < 0 || columnIndex < 0)
					continue;

				try
				{
					if(availableGenericAttributes == null)
					{
						var classNames = aDs.GetRowRefClassNames();
						availableGenericAttributes = GenericAttributeClassConfigurationManager.ReadClassConfiguration(ms, classNames);
					}

					ConvertGenericAttributeColumn(ref aDs, aDataProp, availableGenericAttributes);

					// The loop variable runs over rows; each cell records the reference from its
					// alias's RefStr column, which survives after that column is removed.
					for(int col = 0; col < aDs.Count; col++)
					{
						AlfaDataSetCellInfo info = aDs.GetCellInfo(col, columnIndex);
						if(info == null)
							info = aDs.CreateCellInfo(col, columnIndex, true);

						info.Reference = aDs.GetReference(col, aDataProp.ClassAlias + ".RefStr");
					}
				}
				catch (Exception ex)
				{
					// If something goes wrong with converting Generic Attribute columns,
					// it shouldn't crash the whole process, so exception is only being written to log
					LogHelper.WriteDebug(LogSubjects.Indicator, ex.Message, ex);

				}

				// The RefStr column is queued for removal even when the conversion above failed.
				supportGenericAttributesColumns.Add(aDataProp.ClassAlias + ".RefStr");
			}

			//remove all support columns, we don't need them anymore
			for(int i = 0; i < supportGenericAttributesColumns?.Count; i++)
				aDs.RemoveColumn(supportGenericAttributesColumns[i]);
		}

		/// <summary>
		/// The key is the reference of the column's class when a REFSTR column was recorded,
		/// otherwise the row's own reference. Rows with empty references are left out. A row is
		/// listed once for each mapped column that yields the same reference.
		/// </summary>
		private IDictionary<AlfaReference, ICollection<int>> FillReferencesHash(AlfaDataSet aDs, IDictionary<AlfaReference, ICollection<int>> aColumnsHash)
		{
			var aRefsHash = new Dictionary<AlfaReference, ICollection<int>>();
			for (int i = 0; i < aDs.Count; ++i)
			{
				AlfaDataSetRow aDsRow = aDs.Rows[i];
				foreach (var col in aColumnsHash.Values.SelectMany(v => v))
				{
					AlfaReference aRef = BaseRefColIndicesHash.TryGetValue(col, out var refColumnIndex) ? aDsRow.GetReference(refColumnIndex) : aDsRow.Reference;
					if (aRef.IsEmpty)
						continue;
					if (!aRefsHash.TryGetValue(aRef, out var colsIndices))
					{
						colsIndices = new List<int>();
						aRefsHash[aRef] = colsIndices;
					}
					colsIndices.Add(i);
				}
			}
			return aRefsHash;
		}

		/// <summary>
		/// Builds a T-SQL STRING_SPLIT subquery from the references' string forms, with single
		/// quotes doubled inside the literal. For example, refs A and B give "select [value] from
		/// STRING_SPLIT('A,B', ',')".
		/// </summary>
		public static string GetInExpressionAsSplitString(IEnumerable<AlfaReference> refs)
		{
			// joins seems to have better performance than sub selects as used by the DataTable variant
			return "select [value] from STRING_SPLIT('" + string.Join(",", refs.Select(rf => rf.ToRefString())).Replace("'", "''") + "', ',')";
		}
	}
}
