using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using QuanoLix;
using AlfaCore;
using QuanoLix.Utilities;
using PrideRen;
using System.Linq;
using System.Text;

namespace ITPlanSolution
{
	/// <summary>
	/// Holds the report definition plus the cells and connectors built for one report instance;
	/// CreateReport clears cells and connectors before it rebuilds them.
	/// </summary>
	public class GridReport : DiagramItemBaseReport, IReportContext
	{
		/// <summary>
		/// Maps a class name to its class picture name. CreateTreeItems adds entries when an item
		/// definition shows class icons, and CreateLegend turns each entry into an "Object Icon"
		/// legend line. CreateReport replaces it with an empty dictionary only when the report
		/// shows a legend.
		/// </summary>
		protected Dictionary<string, string> headerIconHash = new Dictionary<string, string>();

		/// <summary>
		/// Per-user view state of the report, serialized to JSON; the _needsSaving flag lets Save
		/// skip the database write when nothing has changed since the last load or save.
		/// </summary>
		public class GridReportSettings
		{
			/// <summary>
			/// Starts true so that a newly constructed object is written on its first Save, unless
			/// the property setter below clears it.
			/// </summary>
			private bool _needsSaving = true;

			private AlfaPresentationDiagram.ConnectorsDisplayModeType _connectionsDisplayMode;

            public AlfaPresentationDiagram.ConnectorsDisplayModeType ConnectionsDisplayMode
            {
                get => _connectionsDisplayMode;
                // The flag reflects only the most recent assignment: assigning a different value
                // sets it to true, and assigning the current value sets it to false.
                set
                {
                    _needsSaving = _connectionsDisplayMode != value;
                    _connectionsDisplayMode = value;
                }
            }

            /// <summary>
            /// Reads the JSON stored under the current user name, the report name and the fixed key
            /// "GridReportSettings", which are the same three keys Save writes; returns null when
            /// nothing usable is stored.
            /// </summary>
            public static GridReport.GridReportSettings Restore(IAlfaContext aContext,string aReportName)
			{
                GridReportSettings ret = FromSerializedSettings(aContext.ModelSource.POConfigurationManager.ReadFromDB(
				                                                aContext.GetCurrentUserName(),
				                                                aReportName,
				                                                 "GridReportSettings"));
                // A copy just read from the database matches what is stored, so it is marked as
                // not needing a save.
                if (ret != null)
                    ret._needsSaving = false;
				return ret;
			}

			/// <summary>
			/// Returns null for a null or empty string; otherwise it deserializes the text and
			/// marks the result as needing a save. Restore clears the flag again for text read from
			/// the database, so only text from other sources, such as the view context, keeps it
			/// set.
			/// </summary>
			public static GridReportSettings FromSerializedSettings(string aSerializedSettings)
			{
				if (aSerializedSettings.IsEmptyOrNull())
		            return null;

                GridReportSettings ret = AlfaJsonUtility.Deserialize<GridReportSettings>(aSerializedSettings);
				// Whatever value deserialization left in the flag is overwritten here.
				ret._needsSaving = true;
				return ret;
			}

			/// <summary>
			/// Writes nothing when the flag is false; after a write the flag is cleared, so two
			/// Save calls in a row write once.
			/// </summary>
			public void Save(IAlfaContext aContext,string aReportName)
			{
				if (!_needsSaving)
		            return;

				string serializedSettings = SerializeSetttings();
				aContext.ModelSource.POConfigurationManager.WriteToDB(
					aContext.GetCurrentUserName(),
					aReportName,
					"GridReportSettings",
					serializedSettings);
				_needsSaving = false;
			}

			/// <summary>
			/// Serializes the whole object, which FromSerializedSettings reads back.
			/// </summary>
			public string SerializeSetttings()
			{
                return AlfaJsonUtility.Serialize(this);
			}

            /// <summary>
            /// Picks settings in priority order: settings passed in the presentation object's view
            /// context, then the current user's stored settings for this report, then defaults from
            /// the report definition. For example, a view whose ContextArgs hold valid settings
            /// wins even when the database has a stored copy, while a view without ContextArgs and
            /// an empty store yield the definition's InitialConnectorsDisplayMode.
            /// </summary>
            public static GridReport.GridReportSettings InitializeReportSettings(AlfaPresentationObject anObject,IAlfaContext aContext,GridReportDef aReportDef)
            {
                return FromViewContext(anObject) ??
                       Restore(aContext, aReportDef.Name) ??
                       MakeDefaultSettings(aReportDef);
            }

            /// <summary>
            /// A null View gives null text, which HasContent rejects, so the method returns null
            /// and InitializeReportSettings falls through to the stored settings.
            /// </summary>
            private static GridReportSettings FromViewContext(AlfaPresentationObject anObject)
            {
                string serSettings = anObject.View?.ContextArgs;
                if (serSettings.HasContent())
                {
                    // Unreadable context text is swallowed here, so a bad value falls back to
                    // stored or default settings instead of ending report creation with an
                    // exception.
                    try
                    {
                        return FromSerializedSettings(serSettings);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }

                return null;
            }

            /// <summary>
            /// Builds settings from the report definition's initial connector mode. When that mode
            /// equals the enum's default value, the setter sees no change and clears _needsSaving,
            /// so Save writes nothing for such defaults.
            /// </summary>
            private static GridReportSettings MakeDefaultSettings(GridReportDef aReportDef)
            {
                GridReportSettings ret = new GridReportSettings();
                ret.ConnectionsDisplayMode = aReportDef.InitialConnectorsDisplayMode;
                return ret;
            }
		}

        #region "diagram connections actions"
        /// <summary>
        /// Button names shared by the lookup table below and by SetConnectionsDisplayMode, which
        /// finds the buttons on the diagram by these names.
        /// </summary>
        internal const string ConnectionsRootButtonName = "btnConnections";
        internal const string ConnectionsShowAllButtonName = "btnConnectionsShowAll";
        internal const string ConnectionsHideAllButtonName = "btnConnectionsHideAll";
        internal const string ConnectionsShowAllOnSelButtonName = "btnConnectionsShowAllOnSel";
        internal const string ConnectionsShowIncomingOnSelButtonName = "btnConnectionsShowIncomingOnSel";
        internal const string ConnectionsShowOutgoingOnSelButtonName = "btnConnectionsShowOutgoingOnSel";


        /// <summary>
        /// Maps each of the five mode buttons to the connector display mode it selects; the five
        /// modes all differ, so at most one button matches a given mode.
        /// </summary>
        private static readonly IDictionary<string, AlfaPresentationDiagram.ConnectorsDisplayModeType> _mapConnectionButtonNameToConnectorDisplayMode =
            new Dictionary<string, AlfaPresentationDiagram.ConnectorsDisplayModeType>
                {
                    { ConnectionsShowAllButtonName, AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowAll },
                    { ConnectionsHideAllButtonName, AlfaPresentationDiagram.ConnectorsDisplayModeType.HideAll },
                    { ConnectionsShowAllOnSelButtonName, AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowAllForSelection },
                    { ConnectionsShowIncomingOnSelButtonName, AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowIncomingForSelection },
                    { ConnectionsShowOutgoingOnSelButtonName, AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowOutgoingForSelection },
                };

        /// <summary>
        /// Returns the mode selected by a known button and applies it to the diagram. For a null,
        /// empty or unmapped name it returns the passed mode unchanged and leaves the diagram
        /// alone, so callers can store the result unconditionally. For example,
        /// "btnConnectionsHideAll" yields HideAll, while "btnConnections" is not in the table and
        /// yields the current mode.
        /// </summary>
        public static AlfaPresentationDiagram.ConnectorsDisplayModeType ExecuteConnectionActionIfAny(string aButtonName, AlfaPresentationDiagram aDiagram, AlfaPresentationDiagram.ConnectorsDisplayModeType aCurrentConnectionsDisplayMode)
        {
            AlfaPresentationDiagram.ConnectorsDisplayModeType newConnectorHideDisplayType;
            // The lookup runs only for names with content, so a null name never reaches the
            // dictionary, which would throw on a null key.
            if (aButtonName.HasContent() && _mapConnectionButtonNameToConnectorDisplayMode.TryGetValue(aButtonName, out newConnectorHideDisplayType))
            {
                aCurrentConnectionsDisplayMode = newConnectorHideDisplayType;
                SetConnectionsDisplayMode(aDiagram, aCurrentConnectionsDisplayMode);
            }
            return aCurrentConnectionsDisplayMode;
        }

        /// <summary>
        /// Sets the diagram's mode and then syncs the check state of every mapped button, so the
        /// button for aMode ends up checked and the other four unchecked; buttons the diagram does
        /// not have are skipped.
        /// </summary>
        public static void SetConnectionsDisplayMode(AlfaPresentationDiagram aDiagram, AlfaPresentationDiagram.ConnectorsDisplayModeType aMode)
        {
            aDiagram.ConnectorsDisplayMode = aMode;
            foreach (KeyValuePair<string, AlfaPresentationDiagram.ConnectorsDisplayModeType> kvp in _mapConnectionButtonNameToConnectorDisplayMode)
            {
                AlfaButton btn = aDiagram.FindButtonByName(kvp.Key);
                if (btn != null)
                    btn.Checked = (kvp.Value == aMode);
            }
        }
        #endregion

		/// <summary>
		/// Connectors for the whole report. CreateReport clears and refills it, and RenderCell
		/// draws the connectors whose two items were both rendered in the cell being drawn.
		/// </summary>
		public ICollection<GridReportItemsConnector> gridReportItemsConnectors = new List<GridReportItemsConnector>();

		/// <summary>
		/// Turns rows of connection query datasets into connectors between items that already
		/// exist. Per cell caption it keeps a lookup from object reference to items, filled as each
		/// cell is processed, so that report-wide connection rows can name the cell in which each
		/// end lies. CreateReport creates one instance per call, and the column index fields are
		/// reset for each dataset the instance processes.
		/// </summary>
		private class ConnectionsDataQueryContext
		{
			/// <summary>
			/// Shared read-only results for "no items" and "no connectors"; they are arrays, so
			/// adding to them throws, and callers only test them with Any or iterate over them.
			/// </summary>
			private static readonly ICollection<GridReportItem> _emptyItemsCollection = new GridReportItem[0];
			private static readonly IEnumerable<GridReportItemsConnector> _emptyConnectorsCollection = new GridReportItemsConnector[0];

			/// <summary>
			/// Reads the styling columns of one connection row once and then stamps the same values
			/// onto every connector that row produces.
			/// </summary>
			private class GridReportItemsConnectorHelper
			{
				private DashStyle lineStyle;
				private AlfaLinkArrowStyle startArrowStyle;
				private AlfaLinkArrowStyle endArrowStyle;
				private int weight;
				private System.Drawing.Color lineColor;
				private string text;
				private System.Drawing.Color textColor;
				private System.Drawing.Color textBackColor;
				private System.Drawing.Color textBorderColor;
				private string legendGroup;
				private string legendText;
				private AlfaReference linkRef;
			    private System.Drawing.Color legendTextColor;
                private System.Drawing.Color legendBackColor;
                private System.Drawing.Color legendBorderColor;
                private string navigationUrl;
			    private string toolTip;

				/// <summary>
				/// A missing column (index below zero) or enum text that does not parse falls back
				/// to a default: the default DashStyle and arrow styles, weight 1, black line
				/// color, empty strings, Color.Empty for the text and legend colors, and the row's
				/// own reference as the link reference.
				/// </summary>
				internal void Init(ConnectionsDataQueryContext ctx, AlfaDataSetRow aRow)
				{
					if (ctx.iLineStyleColumn < 0 ||
					    !Enum.TryParse(aRow.GetString(ctx.iLineStyleColumn, false), out lineStyle))
					{
						lineStyle = default(DashStyle);
					}
					
					if (ctx.iStartArrowStyleColumn < 0 ||
					    !Enum.TryParse(aRow.GetString(ctx.iStartArrowStyleColumn, false), out startArrowStyle))
					{
						startArrowStyle = default(AlfaLinkArrowStyle);
					}
					if (ctx.iEndArrowStyleColumn < 0 ||
					    !Enum.TryParse(aRow.GetString(ctx.iEndArrowStyleColumn, false), out endArrowStyle))
					{
						endArrowStyle = default(AlfaLinkArrowStyle);
					}
					// Negative weights become 1 and zero is kept; for example -3 gives 1 and 0
					// gives 0.
					weight = ctx.iWeightColumn < 0 ? 1 : aRow.GetInt(ctx.iWeightColumn);
					if (weight < 0)
						weight = 1;
					// An Empty color, whether from a missing column or from the read itself,
					// becomes Black.
					lineColor = ctx.iLineColorColumn < 0 ? System.Drawing.Color.Empty : aRow.GetColorValueSafe(ctx.iLineColorColumn);
					if (lineColor == System.Drawing.Color.Empty)
						lineColor = System.Drawing.Color.Black;
					text = ctx.iTextColumn < 0 ? string.Empty : aRow.GetString(ctx.iTextColumn,true);
					textColor = ctx.iTextColorColumn < 0 ? System.Drawing.Color.Empty : aRow.GetColorValueSafe(ctx.iTextColorColumn);
					textBackColor = ctx.iTextBackColorColumn < 0 ? System.Drawing.Color.Empty : aRow.GetColorValueSafe(ctx.iTextBackColorColumn);
					textBorderColor = ctx.iTextBorderColumn < 0 ? System.Drawing.Color.Empty : aRow.GetColorValueSafe(ctx.iTextBorderColumn);
					legendGroup = ctx.iLegendGroupColumn < 0 ? string.Empty : aRow.GetString(ctx.iLegendGroupColumn,true);
					legendText = ctx.iLegendTextColumn < 0 ? string.Empty : aRow.GetString(ctx.iLegendTextColumn,true);
					// Without a link reference column the connector refers to the connection row's
					// own object.
					linkRef = ctx.iLinkRefColumn < 0 ? aRow.Reference : aRow.GetReference(ctx.iLinkRefColumn);
					legendTextColor = ctx.iLegendTextColorColumn < 0 ? System.Drawing.Color.Empty : aRow.GetColorValueSafe(ctx.iLegendTextColorColumn);
					legendBackColor = ctx.iLegendBackColorColumn < 0 ? System.Drawing.Color.Empty : aRow.GetColorValueSafe(ctx.iLegendBackColorColumn);
					legendBorderColor = ctx.iLegendBorderColorColumn < 0 ? System.Drawing.Color.Empty : aRow.GetColorValueSafe(ctx.iLegendBorderColorColumn);
					// The view column text becomes the connector's navigation target.
					navigationUrl = ctx.iViewColumn < 0 ? string.Empty : aRow.GetString(ctx.iViewColumn, false);
					toolTip = ctx.iTooltipColumn < 0 ? string.Empty : aRow.GetString(ctx.iTooltipColumn, true);
				}

				/// <summary>
				/// Called once per start/end pair of a row, so a row whose start matches two items
				/// and whose end matches three gives six connectors with identical styling.
				/// </summary>
				internal GridReportItemsConnector CreateConnector(GridReportItem start, GridReportItem end)
				{
					GridReportItemsConnector ret = new GridReportItemsConnector();
					ret.From = start;
					ret.To = end;
					ret.Color = lineColor;
					ret.Style = lineStyle;
					ret.StartArrowStyle = startArrowStyle;
					ret.EndArrowStyle = endArrowStyle;
					ret.Width = weight;
					ret.Text = text;
					ret.TextColor = textColor;
					ret.TextBackColor = textBackColor;
					ret.TextBorderColor = textBorderColor;
					ret.LegendGroup = legendGroup;
					ret.LegendText = legendText;
					ret.LegendTextColor = legendTextColor;
					ret.LegendBackColor = legendBackColor;
					ret.LegendBorderColor = legendBorderColor;
					ret.Reference = linkRef;
					ret.NavigationUrl = navigationUrl;
					ret.ToolTip = toolTip;
					return ret;
				}
			}

            /// <summary>
            /// The outer key is the cell definition's untranslated Caption and the inner key an
            /// object reference. A reference maps to a list because the same object can appear as
            /// several items in one cell. Two cells with the same caption share one key, and the
            /// later cell replaces the earlier one.
            /// </summary>
            private readonly IDictionary<string, IDictionary<AlfaReference, ICollection<GridReportItem>>> allItems =
                new Dictionary<string, IDictionary<AlfaReference, ICollection<GridReportItem>>>();
			/// <summary>
			/// Column indexes for the dataset being processed. -1 means the field definition names
			/// no column, and every read checks for a negative index first.
			/// </summary>
			private int iStartRefColumn;
			private int iEndRefColumn;
			private int iLineStyleColumn;
			private int iWeightColumn;
			private int iLineColorColumn;
			private int iStartArrowStyleColumn;
			private int iEndArrowStyleColumn;
			private int iTooltipColumn;
			private int iLinkRefColumn;
			private     int iViewColumn;
			private int iLegendGroupColumn;
			private int iLegendTextColumn;
			private GridReportConnectorFieldsDef fieldsDef;
			private int iStartCellNameColumn;
			private int iEndCellNameColumn;
			private int iTextColumn;
			private int iTextColorColumn;
			private int iTextBorderColumn;
			private int iTextBackColorColumn;
			private int iLegendTextColorColumn;
			private int iLegendBackColorColumn;
			private int iLegendBorderColorColumn;

			/// <summary>
			/// Resolves every connector column name from the field definition against this
			/// dataset's columns. It runs at the start of each processing call because different
			/// queries can return their columns in different positions.
			/// </summary>
			private void InitCommonFields(AlfaStrArray aDsColumns)
			{
				iStartRefColumn = fieldsDef.StartRefColumn.IsEmptyOrNull()
							? -1
							: aDsColumns.IndexOf(fieldsDef.StartRefColumn);

				iEndRefColumn = fieldsDef.EndRefColumn.IsEmptyOrNull()
							? -1
							: aDsColumns.IndexOf(fieldsDef.EndRefColumn);

				iLineStyleColumn = fieldsDef.LineStyleColumn.IsEmptyOrNull()
							? -1
							: aDsColumns.IndexOf(fieldsDef.LineStyleColumn);

				iWeightColumn = fieldsDef.WeightColumn.IsEmptyOrNull()
							? -1
							: aDsColumns.IndexOf(fieldsDef.WeightColumn);

				iLineColorColumn = fieldsDef.LineColorColumn.IsEmptyOrNull()
							? -1
							: aDsColumns.IndexOf(fieldsDef.LineColorColumn);

				iStartArrowStyleColumn = fieldsDef.StartArrowStyleColumn.IsEmptyOrNull()
										? -1
										: aDsColumns.IndexOf(fieldsDef.StartArrowStyleColumn);

				iEndArrowStyleColumn = fieldsDef.EndArrowStyleColumn.IsEmptyOrNull()
										? -1
										: aDsColumns.IndexOf(fieldsDef.EndArrowStyleColumn);

				iTooltipColumn = fieldsDef.TooltipColumn.IsEmptyOrNull()
							? -1
						    : aDsColumns.IndexOf(fieldsDef.TooltipColumn);

				iLinkRefColumn = fieldsDef.LinkRefColumn.IsEmptyOrNull()
							? -1
							: aDsColumns.IndexOf(fieldsDef.LinkRefColumn);

				iViewColumn = fieldsDef.ViewColumn.IsEmptyOrNull()
							? -1
							: aDsColumns.IndexOf(fieldsDef.ViewColumn);

				iTextColumn = fieldsDef.TextColumn.IsEmptyOrNull()
							? -1
							: aDsColumns.IndexOf(fieldsDef.TextColumn);

				iTextColorColumn = fieldsDef.TextColorColumn.IsEmptyOrNull()
							? -1
							: aDsColumns.IndexOf(fieldsDef.TextColorColumn);

				iTextBackColorColumn = fieldsDef.TextBackColorColumn.IsEmptyOrNull()
									? -1
									: aDsColumns.IndexOf(fieldsDef.TextBackColorColumn);

				iTextBorderColumn = fieldsDef.TextBorderColorColumn.IsEmptyOrNull()
									? -1
									: aDsColumns.IndexOf(fieldsDef.TextBorderColorColumn);

				iLegendGroupColumn = fieldsDef.LegendGroupColumn.IsEmptyOrNull()
									? -1
									: aDsColumns.IndexOf(fieldsDef.LegendGroupColumn);

				iLegendTextColumn = fieldsDef.LegendTextColumn.IsEmptyOrNull()
									? -1
									: aDsColumns.IndexOf(fieldsDef.LegendTextColumn);

				iLegendTextColorColumn = fieldsDef.LegendTextColorColumn.IsEmptyOrNull()
						? -1
						: aDsColumns.IndexOf(fieldsDef.LegendTextColorColumn);

				iLegendBackColorColumn = fieldsDef.LegendBackColorColumn.IsEmptyOrNull()
						? -1
						: aDsColumns.IndexOf(fieldsDef.LegendBackColorColumn);

				iLegendBorderColorColumn = fieldsDef.LegendBorderColorColumn.IsEmptyOrNull()
						? -1
						: aDsColumns.IndexOf(fieldsDef.LegendBorderColorColumn);
			}

			/// <summary>
			/// Only report-wide rows need the cell-name columns, since there the start and end
			/// items can lie in different cells.
			/// </summary>
			private void InitReportOnlyFields(AlfaStrArray aDsColumns)
			{
				iStartCellNameColumn = fieldsDef.StartCellNameColumn.IsEmptyOrNull()
							? -1
							: aDsColumns.IndexOf(fieldsDef.StartCellNameColumn);

				iEndCellNameColumn = fieldsDef.EndCellNameColumn.IsEmptyOrNull()
							? -1
							: aDsColumns.IndexOf(fieldsDef.EndCellNameColumn);
			}

			/// <summary>
			/// The field definition is fixed for the instance; column indexes are resolved later,
			/// per dataset.
			/// </summary>
			internal ConnectionsDataQueryContext(GridReportConnectorFieldsDef aFieldsDef)
			{
				fieldsDef = aFieldsDef;
			}

            /// <summary>
            /// Groups items by reference; for example, items A and C that reference object 1 and
            /// item B that references object 2 give {1: [A, C], 2: [B]}.
            /// </summary>
            private IDictionary<AlfaReference, ICollection<GridReportItem>> CreateCellItemsHash(IEnumerable<GridReportItem> anItems)
			{
				var ret = new Dictionary<AlfaReference, ICollection<GridReportItem>>();
				foreach (GridReportItem it in anItems)
				{
					AlfaReference refer = it.Reference;
					ICollection<GridReportItem> igr;
                    if (!ret.TryGetValue(refer, out igr))
					{
						igr = new List<GridReportItem>();
						ret.Add(refer, igr);
					}
					igr.Add(it);
				}
				return ret;
			}

			/// <summary>
			/// Also registers the lookup under the cell's caption, so ProcessReportWideConnections
			/// can reach this cell's items later.
			/// </summary>
			internal IDictionary<AlfaReference, ICollection<GridReportItem>> CreateCellItemsHash(GridReportCell aCell)
			{
				var ret = CreateCellItemsHash(aCell.GetAllItems().Cast<GridReportItem>());
				allItems[aCell.CellDef.Caption] = ret;
				return ret;
			}

			/// <summary>
			/// This is an iterator: nothing in the body runs, not even the registration of the
			/// cell's items, until the caller enumerates it, and CreateReport enumerates it fully
			/// in a foreach. Rows whose start or end reference matches no item of this cell are
			/// skipped, and each remaining row yields the cross product of its start and end items.
			/// The column index fields live on the instance, so one enumeration has to finish
			/// before another processing call on the same context starts.
			/// </summary>
			internal IEnumerable<GridReportItemsConnector> ProcessCellInternalConnections(GridReportCell aCell, AlfaDataSet aConnectionsDs)
			{
				InitCommonFields(aConnectionsDs.Columns);


                IDictionary<AlfaReference, ICollection<GridReportItem>> itemsHash = CreateCellItemsHash(aCell);
				foreach (AlfaDataSetRow row in aConnectionsDs.Rows.Enumerate())
				{
					ICollection<GridReportItem> startYtems = GetItemsFromDataRow(row, iStartRefColumn, itemsHash);
					if (!startYtems.Any())
						continue;

					ICollection<GridReportItem> endItems = GetItemsFromDataRow(row, iEndRefColumn, itemsHash);
					if (!endItems.Any())
						continue;

					// A fresh helper per row, so styling never carries over from one row to the
					// next.
					GridReportItemsConnectorHelper helper = new GridReportItemsConnectorHelper();
					helper.Init(this, row);

					foreach(GridReportItem start in startYtems)
					{
						foreach(GridReportItem end in endItems)
						{
							yield return helper.CreateConnector(start, end);
						}
					}
				}
			}

            /// <summary>
            /// Returns the shared empty collection instead of null when the reference has no items.
            /// </summary>
            private ICollection<GridReportItem> GetHashedCellsCollection(AlfaReference itemRef, IDictionary<AlfaReference, ICollection<GridReportItem>> itemsHash)
            {
                if (!itemsHash.TryGetValue(itemRef, out var ret))
                    return _emptyItemsCollection;
                return ret;
            }

            /// <summary>
            /// Works like ProcessCellInternalConnections, but each end is resolved in the cell
            /// named by the row, so connectors can link items of different cells. It reads the
            /// allItems lookups, so it has to be enumerated after every cell is registered;
            /// CreateReport does this by calling it after its cell loop.
            /// </summary>
            internal IEnumerable<GridReportItemsConnector> ProcessReportWideConnections(AlfaDataSet aConnectionsDs)
			{
				InitCommonFields(aConnectionsDs.Columns);
				InitReportOnlyFields(aConnectionsDs.Columns);
				foreach (AlfaDataSetRow row in aConnectionsDs.Rows.Enumerate())
				{
					ICollection<GridReportItem> startItems = GetItemsFromDataRow(row, iStartRefColumn, iStartCellNameColumn);
					if (!startItems.Any())
						continue;

					ICollection<GridReportItem> endItems = GetItemsFromDataRow(row, iEndRefColumn, iEndCellNameColumn);
					if (!endItems.Any())
						continue;

					GridReportItemsConnectorHelper helper = new GridReportItemsConnectorHelper();
					helper.Init(this, row);

					foreach(GridReportItem start in startItems)
					{
						foreach(GridReportItem end in endItems)
						{
							yield return helper.CreateConnector(start, end);
						}
					}
				}
			}

			/// <summary>
			/// Resolves one end of a cell-internal row: an unconfigured column or an empty
			/// reference gives no items.
			/// </summary>
			private ICollection<GridReportItem> GetItemsFromDataRow(AlfaDataSetRow aRow, int aRefColIndex, IDictionary<AlfaReference, ICollection<GridReportItem>> anItemsHash)
			{
				if (aRefColIndex < 0)
					return _emptyItemsCollection;

				AlfaReference refer = aRow.GetReference(aRefColIndex);
				// An empty reference in the start or end column means the row names no object for
				// that end.
				if (refer.IsEmpty)
					return _emptyItemsCollection;

				return GetHashedCellsCollection(refer, anItemsHash);
			}

			/// <summary>
			/// Resolves one end of a report-wide row. Both the reference column and the cell-name
			/// column must be configured, and the cell name is matched exactly against the
			/// untranslated cell captions used as allItems keys; an unknown name gives no items.
			/// </summary>
			private ICollection<GridReportItem> GetItemsFromDataRow(AlfaDataSetRow aRow, int aRefColIndex, int aCellNameColIndex)
			{
				if (aRefColIndex < 0 || aCellNameColIndex < 0)
					return _emptyItemsCollection;

				string cellName = aRow.GetString(aCellNameColIndex,true);
				if (cellName == null)
					return _emptyItemsCollection;

				AlfaReference refer = aRow.GetReference(aRefColIndex);
				if (refer.IsEmpty)
					return _emptyItemsCollection;

                if (!allItems.TryGetValue(cellName, out var itemsHash))
                    return _emptyItemsCollection;

                return GetHashedCellsCollection(refer, itemsHash);
			}
		}

        #region "Tree layout supporting classes support section"

		/// <summary>
		/// Working state for laying out one tree cell. FreePos holds, per tree level, the next
		/// coordinate at which an item of that level may start (Y for horizontal trees, X for
		/// vertical trees), so subtrees at the same depth do not overlap. CellSize grows to the
		/// extent of the placed items plus padding while CalculateCellSize is true, and Row counts
		/// rows in the explorer layout.
		/// </summary>
		private class TreeLayoutInfo
		{
			public int Row;

			public SizeF CellSize = SizeF.Empty;
			public Size ItemSpacing = Size.Empty;
			public Rectangle ItemPadding = Rectangle.Empty;
			public Size ItemSize = Size.Empty;
            public bool CalculateCellSize = true;

            public AlfaRealArray FreePos = new AlfaRealArray();
		}
        #endregion

        #region "Cluster layout supporting classes support section"
        
        /// <summary>
        /// Working state for one cluster cell. LevelDefs lists, per nesting level, the NumIds of
        /// the item definitions found there; DefItems maps a NumId to all items built from that
        /// definition; SizeHash caches minimum item sizes per class name; MState and MGraphics
        /// measure text.
        /// </summary>
        private class ClusterLayoutInfo
		{
			public AlfaDiagramDrawState MState;
			public Graphics MGraphics;
			public GridReportCell Cell;
			public ArrayList LevelDefs = new ArrayList( 5 );
			public Hashtable DefItems = new Hashtable();
			public Hashtable SizeHash = new Hashtable();
		}

		/// <summary>
		/// Places the direct children of one item in rows or columns inside the item's content
		/// rectangle, and measures the size those children need. Depending on alignment it anchors
		/// at the left or right edge and at the top or bottom edge, walking items forward from a
		/// left or top anchor and backward from a right or bottom anchor. InitLayout resets all
		/// cursor state, so each public call starts clean.
		/// </summary>
		private class ClusterItemLayouter
		{
			private GridReport report;

			/// <summary>
			/// True when the horizontal anchor is the left edge; false anchors at the right edge
			/// and places items going leftwards.
			/// </summary>
			private bool bLeft;
			/// <summary>
			/// The same rule vertically: true anchors at the top and false at the bottom.
			/// </summary>
			private bool bTop;
			private GridReportItemArray items;
			private GridReportItemBase currItem;
			/// <summary>
			/// Numbers of lines across and along; InitLayout derives them from LineCount and the
			/// item count.
			/// </summary>
			private int rowCount = 1;
			private int columnCount = 1;
			private Size spacing = Size.Empty;

			private PointF startPoint = PointF.Empty;

			/// <summary>
			/// Cursor for NextLine and NextLineItem. from and to are the inclusive index range of
			/// the current line in items and are -1 before the first line; currItemIndex is -1
			/// before the first item of a line.
			/// </summary>
			private int currItemIndex = -1;
			private PointF currStartPoint = PointF.Empty;
			private int from = -1;
			private int to = -1;

			public ClusterItemLayouter(GridReport aReport)
			{
				report = aReport;
			}

			/// <summary>
			/// Needs ContentSize and OrgRectangle of the item to be set already, because
			/// SetLayoutStartPoint reads them to position the content block.
			/// </summary>
			public void LayoutContent(GridReportItemBase anItem)
			{
				InitLayout(anItem);
				SetLayoutStartPoint(anItem);
				if (anItem.BaseDef.ItemLayoutType == ItemLayoutType.Vertical)
				{
					LayoutVerticalContent();
				}
				else
				{
					LayoutHorizontalContent();
				}
			}

			/// <summary>
			/// Works from InitLayout's state alone, without SetLayoutStartPoint, so it can run
			/// before the item has a rectangle of its own.
			/// </summary>
			public SizeF GetContentSize(GridReportItemBase anItem)
			{
				InitLayout(anItem);
				SizeF ret = SizeF.Empty;
				if (anItem.BaseDef.ItemLayoutType == ItemLayoutType.Vertical)
				{
					ret = GetVerticalContentSize();
				}
				else
				{
					ret = GetHorizontalContentSize();
				}

				return ret;
			}

			/// <summary>
			/// For Vertical layout LineCount is the number of items per column, and the number of
			/// columns is the rounded-up quotient: 7 items with LineCount 3 give rowCount 3 and
			/// columnCount 3. Horizontal layout swaps the two roles, and a LineCount of zero or
			/// less counts as 1. Justify and Center alignments anchor at the right or bottom edge,
			/// and SetLayoutStartPoint later shifts the block for Center.
			/// </summary>
			private void InitLayout(GridReportItemBase anItem)
			{
				bLeft = false;
				bTop = false;
				rowCount = 1;
				columnCount = 1;
				spacing = Size.Empty;
				items = null;
				startPoint = PointF.Empty;
				currItem = null;
				currItemIndex = -1;
				currStartPoint = PointF.Empty;
				from = -1;
				to = -1;

				items = anItem.Items;
				spacing = anItem.BaseDef.ItemSpacing;

				if (anItem.BaseDef.ItemLayoutType == ItemLayoutType.Vertical)
				{
					rowCount = anItem.BaseDef.LineCount;
					columnCount = 1;
					if (rowCount <= 0)
					{
						rowCount = 1;
					}

					// Integer ceiling division: (items + perLine − 1) / perLine, so 6 items with a
					// LineCount of 3 give exactly 2.
					columnCount = (items.Count + rowCount - 1)/rowCount;
				}
				else
				{
					columnCount = anItem.BaseDef.LineCount;
					if (columnCount <= 0)
					{
						columnCount = 1;
					}

					rowCount = (items.Count + columnCount - 1)/columnCount;
				}

				switch (anItem.BaseDef.HorAlign)
				{
					case HorizontalAlignment.Justify:
					case HorizontalAlignment.Right:
						bLeft = false;
						break;
					case HorizontalAlignment.Left:
						bLeft = true;
						break;
					case HorizontalAlignment.Center:
						bLeft = false;
						break;
				}

				switch (anItem.BaseDef.VerAlign)
				{
					case VerticalAlignment.Justify:
					case VerticalAlignment.Bottom:
						bTop = false;
						break;
					case VerticalAlignment.Center:
						bTop = false;
						break;
					case VerticalAlignment.Top:
						bTop = true;
						break;
				}
			}

			/// <summary>
			/// Starts from the item's content rectangle and, when the content is smaller, shifts it
			/// according to alignment: a 100-wide rectangle with 60-wide content moves by 40 for
			/// Right and by 20 for Center. With ShowMultipleIndicators the spare height is reduced
			/// by 6, the same amount SetFullSize adds to the height in that case. The anchor is
			/// then the corner of the shifted block chosen by bLeft and bTop.
			/// </summary>
			private void SetLayoutStartPoint(GridReportItemBase anItem)
			{
				RectangleF rect = report.GetContentRectangle(anItem);
				SizeF contentSize = anItem.ContentSize;
				SizeF offset = new SizeF(0f, 0f);
				if (contentSize.Width < rect.Width)
				{
					switch (anItem.BaseDef.HorAlign)
					{
						case HorizontalAlignment.Justify:
						case HorizontalAlignment.Left:
							break;
						case HorizontalAlignment.Right:
							offset.Width = rect.Width - contentSize.Width;
							break;
						case HorizontalAlignment.Center:
							offset.Width = (rect.Width - contentSize.Width)/2;
							break;
					}
				}

				if (contentSize.Height < rect.Height)
				{
					float hOffs = rect.Height - contentSize.Height;
					if (anItem.BaseDef.ShowMultipleIndicators)
						hOffs -= 6f;

					switch (anItem.BaseDef.VerAlign)
					{
						case VerticalAlignment.Justify:
						case VerticalAlignment.Top:
							break;
						case VerticalAlignment.Bottom:
							offset.Height = hOffs;
							break;
						case VerticalAlignment.Center:
							offset.Height = hOffs/2;
							break;
					}
				}

				RectangleF contentRect = new RectangleF(rect.Location, contentSize);
				contentRect.Offset(offset.Width, offset.Height);
				startPoint = new PointF(contentRect.Left, contentRect.Top);
				if (!bLeft)
				{
					startPoint.X = contentRect.Right;
				}

				if (!bTop)
				{
					startPoint.Y = contentRect.Bottom;
				}

				// The working cursor starts at the anchor; the per-line loops reset one coordinate
				// back to it.
				currStartPoint = startPoint;
			}

			/// <summary>
			/// Fills one column after another. The items of a column stack along Y from the anchor,
			/// the column's width is that of its widest item, and the next column starts that width
			/// plus spacing further along X, with Y reset to the anchor.
			/// </summary>
			private void LayoutVerticalContent()
			{
				float maxw = 0;
				while (NextColumn())
				{
					maxw = 0;
					while (NextColumnItem())
					{
						GridReportItemBase it = currItem;
						RectangleF itemRect = it.OrgRectangle;
						maxw = Math.Max(maxw, itemRect.Width);
						PointF itemLoc = GetLoc(itemRect);
						it.SetOrgLoc(itemLoc);
						OffsetStartY(itemRect.Height);
					}

					OffsetStartX(maxw);
					currStartPoint.Y = startPoint.Y;
				}
			}

			/// <summary>
			/// Row-wise counterpart: items advance along X, the row height is that of its tallest
			/// item, and X returns to the anchor for each new row.
			/// </summary>
			private void LayoutHorizontalContent()
			{
				float maxh = 0;
				while (NextRow())
				{
					maxh = 0;
					while (NextRowItem())
					{
						GridReportItemBase it = currItem;
						RectangleF itemRect = it.OrgRectangle;
						maxh = Math.Max(maxh, itemRect.Height);
						PointF itemLoc = GetLoc(itemRect);
						it.SetOrgLoc(itemLoc);
						OffsetStartX(itemRect.Width);
					}

					OffsetStartY(maxh);
					currStartPoint.X = startPoint.X;
				}
			}

			/// <summary>
			/// Tracks the running offset of the current item and keeps the largest offset-plus-size
			/// seen, so spacing counts only between items. For one column with item heights 10 and
			/// 20 and spacing 5 the height is 35, that is 10 + 5 + 20.
			/// </summary>
			private SizeF GetVerticalContentSize()
			{
				SizeF ret = SizeF.Empty;
				SizeF currSize = new SizeF(0f, 0f);
				float maxw = 0;
				while (NextColumn())
				{
					maxw = 0;
					while (NextColumnItem())
					{
						GridReportItemBase it = currItem;
						RectangleF itemRect = it.OrgRectangle;
						maxw = Math.Max(maxw, itemRect.Width);
						ret.Width = Math.Max(ret.Width, currSize.Width + itemRect.Width);
						ret.Height = Math.Max(ret.Height, currSize.Height + itemRect.Height);
						PointF itemLoc = GetLoc(itemRect);
						it.SetOrgLoc(itemLoc);
						currSize.Height += itemRect.Height + spacing.Height;
					}

					currSize.Height = 0;
					currSize.Width += maxw + spacing.Width;
					maxw = 0;
				}

				return ret;
			}

			/// <summary>
			/// The same measurement for rows: widths accumulate within a row, and heights
			/// accumulate row by row.
			/// </summary>
			private SizeF GetHorizontalContentSize()
			{
				SizeF ret = SizeF.Empty;
				SizeF currSize = new SizeF(0f, 0f);
				float maxh = 0;
				while (NextRow())
				{
					maxh = 0;
					while (NextRowItem())
					{
						RectangleF itemRect = currItem.OrgRectangle;
						maxh = Math.Max(maxh, itemRect.Height);
						ret.Width = Math.Max(ret.Width, currSize.Width + itemRect.Width);
						ret.Height = Math.Max(ret.Height, currSize.Height + itemRect.Height);
						currSize.Width += itemRect.Width + spacing.Width;
					}

					currSize.Width = 0;
					currSize.Height += maxh + spacing.Height;
					maxh = 0;
				}

				return ret;
			}

			/// <summary>
			/// Turns the cursor into an item's top-left corner: with a right anchor at X 100, a
			/// 30-wide item gets X 70.
			/// </summary>
			private PointF GetLoc(RectangleF aRect)
			{
				PointF ret = currStartPoint;
				if (!bLeft)
				{
					ret.X -= aRect.Width;
				}

				if (!bTop)
				{
					ret.Y -= aRect.Height;
				}

				return ret;
			}

			/// <summary>
			/// Moves the cursor past an item along Y, downwards when anchored at the top and
			/// upwards otherwise.
			/// </summary>
			private void OffsetStartY(float aHeight)
			{
				if (bTop)
				{
					currStartPoint.Y += aHeight + spacing.Height;
				}
				else
				{
					currStartPoint.Y -= aHeight + spacing.Height;
				}
			}

			/// <summary>
			/// The X counterpart of OffsetStartY.
			/// </summary>
			private void OffsetStartX(float aWidth)
			{
				if (bLeft)
				{
					currStartPoint.X += aWidth + spacing.Width;
				}
				else
				{
					currStartPoint.X -= aWidth + spacing.Width;
				}
			}

			/// <summary>
			/// Advances to the next slice of aLineCount items and returns false when none is left.
			/// Moving forward, slices start at index 0; moving backward, the first slice ends at
			/// the last item, later slices step back, and the start is clamped at 0. For 7 items
			/// and a line count of 3, forward gives 0–2, 3–5 and 6, while backward gives 4–6, 1–3
			/// and 0, so the short line ends up at the start. With no items no slice is returned.
			/// </summary>
			private bool NextLine(bool bForward, int aLineCount)
			{
				int count = items.Count;
				if (from == -1)
				{
					if (items.Count > 0)
					{
						from = bForward ? 0 : count - aLineCount;
					}
				}
				else
				{
					if (bForward)
					{
						from = to + 1;
					}
					else
					{
						from -= aLineCount;
					}
				}

				to = from + aLineCount - 1;
				if (from < 0)
				{
					from = 0;
				}

				if (to > count - 1)
				{
					to = count - 1;
				}

				// A valid slice resets the item cursor, so NextLineItem starts on the new line.
				bool ret = to - from >= 0;
				if (ret)
				{
					currItemIndex = -1;
					currItem = null;
				}

				return ret;
			}

			/// <summary>
			/// Steps through the current slice, starting at its first index when moving forward and
			/// at its last when moving backward, and sets currItem; returns false past the end of
			/// the slice.
			/// </summary>
			private bool NextLineItem(bool bForward)
			{
				bool ret = false;
				if (currItemIndex == -1)
				{
					if (to - from >= 0)
					{
						currItemIndex = bForward ? from : to;
						ret = true;
					}
				}
				else
				{
					if (bForward)
					{
						currItemIndex++;
						ret = currItemIndex <= to;
					}
					else
					{
						currItemIndex--;
						ret = currItemIndex >= from;
					}
				}

				if (ret)
				{
					currItem = items[currItemIndex];
				}
				else
				{
					currItem = null;
				}

				return ret;
			}

			/// <summary>
			/// Rows are walked top to bottom when anchored at the top, and each row holds
			/// columnCount items.
			/// </summary>
			private bool NextRow()
			{
				return NextLine(bTop, columnCount);
			}

			/// <summary>
			/// Items within a row run left to right when anchored at the left.
			/// </summary>
			private bool NextRowItem()
			{
				return NextLineItem(bLeft);
			}

			/// <summary>
			/// Columns are walked left to right when anchored at the left, and each column holds
			/// rowCount items.
			/// </summary>
			private bool NextColumn()
			{
				return NextLine(bLeft, rowCount);
			}

			private bool NextColumnItem()
			{
				return NextLineItem(bTop);
			}
		}
        #endregion
		
        #region "Internal properties and variables"

		private GridReportCellArray cells = new GridReportCellArray();

		/// <summary>
		/// The object the report is built for; it becomes every cell's Reference and the parameter
		/// of the root connection query.
		/// </summary>
		private AlfaReference baseRef = AlfaReference.Empty;
		private AlfaReference contextRef = AlfaReference.Empty;

		private GridReportDef reportDef;

		private Size size = Size.Empty;

		private AlfaPresentationObject pObject;

		/// <summary>
		/// Size of one grid unit; a cell's rectangle is its definition's grid rectangle multiplied
		/// by this size.
		/// </summary>
		private SizeF unitSize = Size.Empty;

		/// <summary>
		/// Fallback item size, replaced by the report definition's ItemSize in the constructor.
		/// </summary>
		private Size defItemSize = new Size(40, 15);
		/// <summary>
		/// Widths reserved for a class icon and for an indicator in cluster layouts. SetFullSize
		/// adds them and GetContentRectangle subtracts them, so the two methods have to change
		/// together.
		/// </summary>
		private int defClassIconOffset = 6;
		private int defIndicatorOffset = 7;

		private ReportIndicatorRuleManager irm;
		private ReportColorRuleManager crm;

		/// <summary>
		/// Legend state, created in CreateReport only when the definition shows a legend.
		/// legendGroups is keyed by group name and legendGroupEntries by (group, entry text). Item
		/// legends and connector legends share both dictionaries, so the first caller to use a pair
		/// decides how its entry looks.
		/// </summary>
		private AlfaPOLegend legend;
		private Dictionary<string, AlfaPOLegendGroup> legendGroups;
		private Dictionary<Tuple<string, string>, AlfaPOLegendItem> legendGroupEntries;
		/// <summary>
		/// Exists only while CreateReport builds cells; SetAdditionalAttributesFromRow reads it to
		/// load pictures.
		/// </summary>
		private PictureFactory _pictureFactory;
		/// <summary>
		/// Node template for items without their own ShapeTemplate; the constructor replaces this
		/// default with the solution option.
		/// </summary>
		private string userItemSource = "ReportItems:ObjectIconItem";

        #endregion

        /// <summary>
        /// Multiple indicators are switched on for the indicator manager here, whatever the
        /// definition says.
        /// </summary>
        public GridReport(IAlfaContext aCntx, GridReportDef aDef) : base(aCntx)
		{
			reportDef = aDef;
			defItemSize = reportDef.ItemSize;
			irm = new ReportIndicatorRuleManager(aCntx, this, false);
			irm.ShowMultipleIndicators = true;
			crm = new ReportColorRuleManager(aCntx, this);
			userItemSource = SolutionOptionsManager.GetUserItemSource(aCntx, "ReportItems:ObjectIconItem");
		}

		public GridReportCellArray Cells
		{
			get { return cells; }
		}

		private GridReportDef ReportDef
		{
			get { return reportDef; }
		}

		public AlfaReference BaseReference
		{
			get { return baseRef; }
			set { baseRef = value; }
		}

		public AlfaReference ContextReference
		{
			get { return contextRef; }
			set { contextRef = value; }
		}

		public AlfaPresentationObject PresentationObject
		{
			get { return pObject; }
			set { pObject = value; }
		}

		/// <summary>
		/// Returns true as soon as one cell definition has an indicator rule; CreateReport uses
		/// this to skip initializing the indicator manager otherwise.
		/// </summary>
		private bool HasIndicatorRules()
		{
			bool ret = false;
			for (int i = 0; i < reportDef.Cells.Count; i++)
			{
				if (reportDef.Cells[i].IndicatorRules.Count > 0)
				{
					ret = true;
					break;
				}
			}

            return ret;
		}

		/// <summary>
		/// Rebuilds the report for a base reference and a context reference. It first resets cells,
		/// connectors and, when there is a legend, the legend dictionaries, and initializes the
		/// rule managers. Then, for each cell definition, it builds the cell's items and either
		/// registers them for connector lookup or runs the cell's own connection query. Root
		/// connections run last, after every cell is registered, so their rows can reach items in
		/// any cell.
		/// </summary>
		public void CreateReport
		(AlfaReference aBaseRef,
		 AlfaReference aContextRef,
		 AlfaPresentationObject anObject)
        {
            // Cells from an earlier build are dropped before the new ones are created.
            cells.Clear();
            baseRef = aBaseRef;
            contextRef = aContextRef;
            pObject = anObject;

            if (reportDef.ShowLegend)
            {
                legend = anObject.CreateLegend();
                legendGroups = new Dictionary<string, AlfaPOLegendGroup>();
                legendGroupEntries = new Dictionary<Tuple<string, string>, AlfaPOLegendItem>();
                headerIconHash = new Dictionary<string, string>();
            }

            // Color rules are always prepared; indicator rules only when some cell defines at
            // least one.
            crm.Init();
            if (HasIndicatorRules())
                irm.Init();

            ConnectionsDataQueryContext conctx =
                new ConnectionsDataQueryContext(reportDef.ConnectorFieldsDefinition);

            gridReportItemsConnectors.Clear();
            // The picture factory lives only for the cell loop and is disposed in the finally
            // block, even when a query throws.
            _pictureFactory = new PictureFactory(Cntx.ModelSource, 100 * 1024 * 1024);
            try
            {
                for (int i = 0; i < reportDef.Cells.Count; i++)
                {
                    GridReportCellDef cellDef = reportDef.Cells[i];
                    GridReportCell cell = CreateCell(cellDef);
                    cells.Add(cell);

                    // Cells without their own connection query still register their items, so root
                    // connection rows can name them.
                    if (cellDef.CellItemsConnectionsQueryDef.Query.IsEmptyOrNull())
                    {
                        conctx.CreateCellItemsHash(cell);
                    }
                    else
                    {
                        AlfaSearchEntry se = new AlfaSearchEntry
                        {
                            Query = cellDef.CellItemsConnectionsQueryDef.Query
                        };
                        // The cell's connection query is parameterized with the cell's parent
                        // path.
                        AlfaDataSet ds = GetDataSet(se, cell.GetParentPath());
                        foreach (GridReportItemsConnector c in conctx.ProcessCellInternalConnections(cell, ds))
                        {
                            gridReportItemsConnectors.Add(c);
                        }
                    }
                }
            }
            finally
            {
                if (_pictureFactory != null)
                {
                    _pictureFactory.Dispose();
                    _pictureFactory = null;
                }
            }

            // The root query is parameterized with the base reference alone.
            if (!reportDef.RootConnectionsQueryDef.Query.IsEmptyOrNull())
            {
                AlfaSearchEntry se = new AlfaSearchEntry { Query = reportDef.RootConnectionsQueryDef.Query };
                AlfaDataSet ds = GetDataSet(se, new AlfaRefArray(baseRef));
                foreach (GridReportItemsConnector c in conctx.ProcessReportWideConnections(ds))
                {
                    gridReportItemsConnectors.Add(c);
                }
            }
        }

		/// <summary>
		/// Adds an "Object Icon" group with one medium icon and translated class caption per entry
		/// of headerIconHash, followed by the color-rule and indicator-rule entries. It writes to
		/// the legend created by CreateReport, which exists only when the definition shows a
		/// legend.
		/// </summary>
		public void CreateLegend(AlfaPresentationObject anObject)
		{
			AlfaPOLegend aLogicalLegend = legend;
			if (headerIconHash != null && headerIconHash.Count > 0)
			{
				AlfaPOLegendGroup aLogicalGroup = legend.CreateGroup(SolTr.Translate("Object Icon"));
				aLogicalGroup.Layout = AlfaPOLegendLayoutType.Vertical;
				foreach (KeyValuePair<string, string> kvp in headerIconHash)
				{
					string msFullClassName = kvp.Key;
					string picName = kvp.Value;
					string trCaption = CommonUtil.GetClassTrCaption(Cntx,msFullClassName);
					aLogicalGroup.CreateIcon(picName, AlfaIconType.Medium, trCaption);
				}
			}

			ArrayList colorRules = reportDef.GetColorRules();
			ReportColorRule.AddToLegend(aLogicalLegend, colorRules);

			ArrayList indicatorRules = reportDef.GetIndicatorRules();
			ReportIndicatorRule.AddToLegend(aLogicalLegend, indicatorRules);
		}

        #region "Diagram render functionality"
        
        /// <summary>
        /// Adds at most one legend entry per (group, text) pair, drawn from the first connector's
        /// rendered link and colors. Connectors lacking either a group or a text add nothing, and
        /// groups are created on first use.
        /// </summary>
        private void AddConnectorLegend(GridReportItemsConnector aConnector, AlfaDiagramUserLink aLink)
		{
			string lg = aConnector.LegendGroup;
			string lgt = aConnector.LegendText;
			if (lg.IsEmptyOrNull() || lgt.IsEmptyOrNull())
				return;

            if (!legendGroups.TryGetValue(lg, out var group))
            {
                group = legend.CreateGroup(lg);
                legendGroups[lg] = group;
            }

			Tuple<string, string> k = Tuple.Create(lg, lgt);
			if (!legendGroupEntries.ContainsKey(k))
			{
				AlfaPOLegendItem e = group.CreateArcImage(aLink, lgt, aConnector.LegendTextColor,
				                                          aConnector.LegendBackColor, aConnector.LegendBorderColor);
				legendGroupEntries[k] = e;
			}
		}

		/// <summary>
		/// Renders the cells in order and sizes the diagram to the largest right and bottom edges,
		/// rounded up: cells ending at 120.3 and 80 across give a width of 121.
		/// </summary>
		public void RenderToDiagram(AlfaDiagram aDiagram)
		{
			SizeF diagSize = SizeF.Empty;
			for (int i = 0;  i < cells.Count;  ++i)
			{
				GridReportCell cell = cells[i];
				RenderCell(cell, aDiagram);
				RectangleF rect = cell.Rectangle;
				if (diagSize.Width < rect.Right)
				{
					diagSize.Width = rect.Right;
				}

				if (diagSize.Height < rect.Bottom)
				{
					diagSize.Height = rect.Bottom;
				}
			}
			
			SetDiagramItemsValues();
			
			aDiagram.Width = (int)Math.Ceiling(diagSize.Width);
			aDiagram.Height = (int)Math.Ceiling(diagSize.Height);
			aDiagram.PagePresenter = new DiagramPagePresenterLeafNode();
		}

		/// <summary>
		/// Creates the cell's background node and then its content. Empty back and border colors
		/// become transparent. The caption shape is only touched when the cell has a fore color.
		/// Tree layouts go to RenderTreeCell; other layouts render each item, then the connectors
		/// whose items both belong to this cell, and finally attach item nodes to their parent's
		/// node.
		/// </summary>
		private void RenderCell(GridReportCell aCell, AlfaDiagram aDiagram)
		{
			AlfaReference aRef = AlfaReference.Empty;
			RectangleF aRect = aCell.Rectangle;
			AlfaDRect anAlfaRect = new AlfaDRect(aRect.Left, aRect.Top, aRect.Width, aRect.Height);
			AlfaDiagramUserItem anUserItem = aDiagram.CreateNode(aRef, "ReportItems:CellItem", anAlfaRect, false);
			aCell.DiagramObject = anUserItem;
			if (aCell.BackColor != System.Drawing.Color.Empty)
			{
				anUserItem.BackColor = aCell.BackColor;
			}
			else
			{
				anUserItem.BackColor = System.Drawing.Color.Transparent;
			}

			if (aCell.BorderColor != System.Drawing.Color.Empty)
			{
				anUserItem.PenAttr.Color = aCell.BorderColor;
			}
			else
			{
				anUserItem.PenAttr.Color = System.Drawing.Color.Transparent;
			}

			anUserItem.ToolTip = aCell.Caption;
			GridReportItemArray aSubItems;
			if (aCell.ForeColor != System.Drawing.Color.Empty)
			{
				AlfaDiagramNodeShape caption = (AlfaDiagramNodeShape) ((AlfaDiagramContainerShape) anUserItem.Shape)
				                                                      	.FindByName("Caption");
				if (caption != null)
				{
					// An empty caption or a caption height of zero or less hides the caption shape
					// instead of drawing an empty band.
					if ((aCell.Caption == "") || (aCell.CaptionHeight <= 0))
					{
						caption.Visible = false;
					}
					else
					{
						caption.Text = aCell.Caption;
						caption.PenAttr.Color = anUserItem.PenAttr.Color;
						caption.TextAttr.Color = aCell.ForeColor;
						AlfaDRect captionBox = caption.Box;
						captionBox.Height = aCell.CaptionHeight;
						caption.Box = captionBox;
					}
				}
			}

			aSubItems = aCell.GetAllItems();
			if (aCell.IsTreeLayout())
			{
				CellLayoutType aLayoutType = aCell.CellDef.LayoutType;
				switch (aLayoutType)
				{
					case CellLayoutType.TreeHorizontal:
					case CellLayoutType.TreeVertical:
					case CellLayoutType.TreeExplorer:
						RenderTreeCell(aDiagram, aCell);
						break;
				}
			}
			else
			{
				// Set before any link is created, because RenderInterItemConnectionToDiagram
				// checks this value to hide links by cascade and to make them interactive.
				aDiagram.ConnectionsRendering = AlfaDiagram.ConnectionsRenderingType.ObjectsCompleted;
				// Maps each item to its node, so connectors, which refer to items, can find the
				// nodes at their ends.
				IDictionary<GridReportItem, AlfaDiagramUserItem> renderedItems =
					aSubItems.Cast<GridReportItem>().ToDictionary(it => it,
					                                              it => RenderItemToDiagram(aDiagram, it));
				
				// Every report connector is checked against this cell's nodes, and a connector is
				// drawn here only when both of its items were rendered in this cell.
				foreach (GridReportItemsConnector connector in gridReportItemsConnectors)
				{
					AlfaDiagramUserItem fromItem, toItem;
					if (renderedItems.TryGetValue(connector.From, out fromItem) &&
					    renderedItems.TryGetValue(connector.To, out toItem))
					{
						AlfaDiagramUserLink renderedLink = this.RenderInterItemConnectionToDiagram(aDiagram, connector, fromItem, toItem);
						if (reportDef.ShowLegend && renderedLink != null)
						{
							this.AddConnectorLegend(connector, renderedLink);
						}
					}
				}
				
				// Items without a parent item are grouped under the cell's node; grouping requires
				// both nodes to exist.
				for (int i = 0;  i < aSubItems.Count;  ++i)
				{
					GridReportItem it = aSubItems[i];
					GridReportItemBase pit = it.Parent;
					if (pit == null)
					{
						pit = aCell;
					}

					if (it.DiagramObject != null && pit.DiagramObject != null)
					{
						it.DiagramObject.SetGroupOwner(pit.DiagramObject);
					}
				}
			}
		}

		/// <summary>
		/// Returns null and draws nothing when the two node centers are less than 1.0 apart, as for
		/// a connector from an item to itself. Otherwise it copies the connector's styling onto a
		/// new link and adds a text decoration when the connector has text, using a transparent
		/// border when the border color is Empty. It hides the link by cascade when the diagram
		/// renders connections after its objects.
		/// </summary>
		private AlfaDiagramUserLink RenderInterItemConnectionToDiagram(AlfaDiagram aDiagram,
		                                                  GridReportItemsConnector aConnector,
		                                                  AlfaDiagramUserItem aFromNode,
		                                                  AlfaDiagramUserItem aToNode)
		{
		    AlfaDPoint spos = aFromNode.Box.Center;
		    AlfaDPoint tpos = aToNode.Box.Center;
		    if (AlfaDPoint.Distance(spos, tpos) < 1.0)
		    {
		        return null;
		    }

		    AlfaDiagramUserLink link = aDiagram.CreateConnection(aFromNode, aToNode, aConnector.Reference, String.Empty, true);
		    link.ToolTip = aConnector.ToolTip;

		    PenAttributes pattr = link.PenAttr;
		    pattr.Color = aConnector.Color != Color.Empty ? aConnector.Color : Color.Black;
		    pattr.Width = (float)aConnector.Width;
		    pattr.Style = aConnector.Style;
		    link.NavigationUrl = aConnector.NavigationUrl;
		    link.StartArrow.Style = aConnector.StartArrowStyle;
		    link.EndArrow.Style = aConnector.EndArrowStyle;

			if (!aConnector.Text.IsEmptyOrNull())
			{
				LinkDecoration decoration = new LinkDecoration()
				                            {
				                            	Text = aConnector.Text, BackColor = aConnector.TextBackColor,
				                            	TextColor = aConnector.TextColor,
				                            	BorderColor = aConnector.TextBorderColor != System.Drawing.Color.Empty
				                            	              	? aConnector.TextBorderColor
				                            	              	: System.Drawing.Color.Transparent
				                            };
				aDiagram.CreateLinkDecoration(link, decoration);
			}

			if (aDiagram.ConnectionsRendering == AlfaDiagram.ConnectionsRenderingType.ObjectsCompleted)
			{
				link.HideByUserCascade();
				link.Interactive = true;
			}

            return link;
		}

		/// <summary>
		/// Uses the item's ShapeTemplate when one is set, otherwise the report-wide item template.
		/// With a border wider than 1, the node box shrinks on each side by half the border width
		/// converted by DiagramUtility.PointsToMM, so width and height each drop by the whole
		/// converted width.
		/// </summary>
		private AlfaDiagramUserItem RenderItemToDiagram(AlfaDiagram aDiagram, GridReportItem anItem)
		{
			RectangleF itemRect = anItem.Rectangle;
			string itemTemplateName = this.userItemSource;
			if (!anItem.ShapeTemplate.IsEmptyOrNull())
			{
				itemTemplateName = anItem.ShapeTemplate;
			}

			AlfaDRect itemAlfaRect = new AlfaDRect(itemRect.Left, itemRect.Top, itemRect.Width, itemRect.Height);
			AlfaDiagramUserItem userItem;
			if (reportDef.ItemBorderWidth > 1.0f)
			{
				double w = DiagramUtility.PointsToMM(reportDef.ItemBorderWidth);
				itemAlfaRect.Inflate(-w/2, -w/2);
			}
			userItem = aDiagram.CreateNode(anItem.Reference, itemTemplateName, itemAlfaRect, false);

            // The item fills its node from its definition's class icon and indicator settings.
            anItem.RenderToDiagramItem(userItem, anItem.BaseDef.ShowClassIcon, anItem.BaseDef.ShowIndicator, anItem.HeightMultiplier, anItem.ItemDef.ShowMultipleIndicators, IndicatorFillPolicy.ByIndex);
		    return userItem;
		}

		/// <summary>
		/// Creates a node for every item first, so every line end has a node. Only TreeVertical and
		/// TreeHorizontal then draw parent-to-child lines; TreeExplorer shows the hierarchy by
		/// indentation alone.
		/// </summary>
		private void RenderTreeCell(AlfaDiagram aDiagram, GridReportCell aCell)
		{
			GridReportItemArray subItems = aCell.GetAllItems();
			for (int i = 0; i < subItems.Count; i++)
			{
				GridReportItem subItem = subItems[i];
				RenderItemToDiagram(aDiagram, subItem);
			}

			if (aCell.CellDef.LayoutType == CellLayoutType.TreeVertical || aCell.CellDef.LayoutType == CellLayoutType.TreeHorizontal)
			{
				for (int i = 0; i < subItems.Count; i++)
				{
					GridReportItem subItem = subItems[i];
					if (subItem.Items.Count > 0)
					{
						RenderItemConnectionsToDiagram(aDiagram, subItem, aCell.CellDef);
					}
				}
			}
		}

		/// <summary>
		/// Draws one line per child of anItem, from the parent's facing edge at its center to the
		/// child's facing edge at its center, with two bends halfway between when the centers are
		/// not aligned. Horizontal example: a parent spanning X 0–40 and a child spanning 60–100
		/// give the points (40, parent Y), (50, parent Y), (50, child Y), (60, child Y). When the
		/// child lies before the parent, as after mirroring, the opposite edges are used. A label
		/// box between the two items holds LineInfo.Text when there is any.
		/// </summary>
		private void RenderItemConnectionsToDiagram(AlfaDiagram aDiagram, GridReportItem anItem, GridReportCellDef aCellDef)
		{
			CellLayoutType layoutType = aCellDef.LayoutType;

			// The cell's tree color is the default line color, and Black when it is unset. A
			// child's LineInfo can override the color, the width (only when above 0), the style
			// and the caps.
			Color arrowColor = aCellDef.TreeColor;
			if (arrowColor == Color.Empty)
			{
				arrowColor = Color.Black;
			}

			RectangleF itemRect = anItem.Rectangle;
			AlfaDRect itemAlfaRect = new AlfaDRect(itemRect.Left, itemRect.Top, itemRect.Width, itemRect.Height);
			AlfaDPoint itemCenter = itemAlfaRect.Center;
			for (int i = 0; i < anItem.Items.Count; i++)
			{
				GridReportItem subItem = anItem.Items[i];
				itemRect = subItem.Rectangle;
				AlfaDRect subItemAlfaRect = new AlfaDRect(itemRect.Left, itemRect.Top, itemRect.Width, itemRect.Height);
				AlfaDiagramLine arrow = (AlfaDiagramLine)aDiagram.CreateObject("Line");
				arrow.PenAttr.Color = arrowColor;
				if (subItem.LineInfo != null)
				{
					if (subItem.LineInfo.Color != Color.Empty)
					{
						arrow.PenAttr.Color = subItem.LineInfo.Color;
					}

					if (subItem.LineInfo.Width > 0)
					{
						arrow.PenAttr.Width = subItem.LineInfo.Width;
					}

					arrow.PenAttr.Style = subItem.LineInfo.Style;
					arrow.PenAttr.StartCap = DiagramItemBase.ConvertToDiagramLineCap(subItem.LineInfo.StartCap);
					arrow.PenAttr.EndCap = DiagramItemBase.ConvertToDiagramLineCap(subItem.LineInfo.EndCap);
				}

				AlfaDPointArray points = arrow.Points;
				AlfaDPoint subItemCenter = subItemAlfaRect.Center;

                AlfaDRect lblRect = AlfaDRect.Empty;

				if (layoutType == CellLayoutType.TreeHorizontal)
				{
					double parentCompDist = itemAlfaRect.Right;
					double childCompDist = subItemAlfaRect.Left;
					double dist = (childCompDist - parentCompDist) /2;
					AlfaDPoint lblPoint = subItemAlfaRect.TopLeft;
					lblPoint.X -= dist;
					// Here the child lies left of the parent, so the line runs from the parent's
					// left edge to the child's right edge, dist becomes negative, and the label
					// box starts at the child's right edge.
					if (parentCompDist > childCompDist)
					{
						parentCompDist = itemAlfaRect.Left;
						childCompDist = subItemAlfaRect.Right;
						dist = (childCompDist - parentCompDist) /2;
						lblPoint = subItemAlfaRect.TopRight;
					}

					points.Add(new AlfaDPoint(parentCompDist, itemCenter.Y));
					// Items on the same center line get a straight two-point line.
					if (itemCenter.Y != subItemCenter.Y)
					{
						points.Add(new AlfaDPoint(parentCompDist + dist, itemCenter.Y));
						points.Add(new AlfaDPoint(parentCompDist + dist, subItemCenter.Y));
					}

					points.Add(new AlfaDPoint(childCompDist, subItemCenter.Y));
                    // The label box spans the gap before the child and the child's height, shrunk
                    // horizontally by the pen width and vertically by 1.
                    lblRect = new AlfaDRect(lblPoint.X, lblPoint.Y, Math.Abs(dist), subItemAlfaRect.Height);
					lblRect.Inflate(-arrow.PenAttr.Width, -1.0);
				}
				else if (layoutType == CellLayoutType.TreeVertical)
				{
					double parentCompDist = itemAlfaRect.Bottom;
					double childCompDist = subItemAlfaRect.Top;
					double dist = (childCompDist - parentCompDist) /2;
					AlfaDPoint lblPoint = subItemAlfaRect.TopLeft;
					lblPoint.Y -= dist;
					// Vertical counterpart: the child lies above the parent, so the line uses the
					// parent's top edge and the child's bottom edge, and the label box starts at
					// the child's bottom-left corner.
					if (parentCompDist > childCompDist)
					{
						parentCompDist = itemAlfaRect.Top;
						childCompDist = subItemAlfaRect.Bottom;
						dist = (childCompDist - parentCompDist) /2;
						lblPoint = subItemAlfaRect.BottomLeft;
					}

					points.Add(new AlfaDPoint(itemCenter.X, parentCompDist));
					if (itemCenter.X != subItemCenter.X)
					{
						points.Add(new AlfaDPoint(itemCenter.X, parentCompDist + dist));
						points.Add(new AlfaDPoint(subItemCenter.X, parentCompDist + dist));
					}

					points.Add(new AlfaDPoint(subItemCenter.X, childCompDist));
                    lblRect = new AlfaDRect(lblPoint.X, lblPoint.Y, subItemAlfaRect.Width, Math.Abs(dist));
					lblRect.Inflate(-1.0, -arrow.PenAttr.Width);
				}

				// The text box is sized to its text and then centered in the label box wherever
				// the label box is larger: a 30-wide box with 20-wide text moves right by 5 and
				// becomes 20 wide. The same is done vertically, and then the box moves up by 0.5.
				if (subItem.LineInfo != null && !string.IsNullOrEmpty(subItem.LineInfo.Text))
				{
					AlfaDiagramTextBox tb = (AlfaDiagramTextBox)aDiagram.CreateObject("Text Box");
					// The label reuses the cell's back and fore colors, falling back to white and
					// black.
					tb.BackColor = aCellDef.BackColor != Color.Empty ? aCellDef.BackColor : Color.White;
					tb.PenAttr.Color = Color.Transparent;
					tb.TextAttr.Color = aCellDef.ForeColor != Color.Empty ? aCellDef.ForeColor : Color.Black;
					tb.TextAttr.Size = aCellDef.TreeFontHeight;
					tb.TextAttr.HorAlign = HorAlignment.Center;
					tb.TextAttr.VerAlign = VerAlignment.Center;
					tb.Text = subItem.LineInfo.Text;
					tb.SetBoxSize(tb.Text);
					AlfaDSize ss = tb.Box.Size;
					lblRect.Normalize();
					lblRect.DeflatedRound();
					double ds = lblRect.Width - ss.Width;
					if (ds > 0)
					{
						lblRect.X += ds/2;
						lblRect.Width -= ds;
					}

					ds = lblRect.Height - ss.Height;
					if (ds > 0)
					{
						lblRect.Y += ds/2;
						lblRect.Height -= ds;
					}

					lblRect.Y -= 0.5;
					tb.Box = lblRect;
				}
			}
		}

		/// <summary>
		/// Fits the "Image" text shape of an item node. It copies the item's text attributes, using
		/// black when they carry no color. It stretches the box to the left edge when no class icon
		/// is shown and to the right edge when no indicator is shown, with edges inset by 1 for
		/// rounded items and by 0 otherwise. Nodes without an "Image" shape are left alone.
		/// </summary>
		private void SetTextImageBox(AlfaDiagramUserItem anUserItem, GridReportItem anItem)
		{
			AlfaDiagramNodeShape shape = (AlfaDiagramNodeShape) ((AlfaDiagramContainerShape) anUserItem.Shape).FindByName("Image");
			if (shape == null)
				return;

		    TextAttributes aText = anItem.TextAttr;
			if (aText != null)
			{
				shape.TextAttr.Set(aText);
				if (shape.TextAttr.Color == System.Drawing.Color.Empty)
				{
					shape.TextAttr.Color = System.Drawing.Color.Black;
				}

			}

			AlfaDRect itemBox = anUserItem.Box;
			AlfaDRect box = shape.Box;
			int decr = 1;
			if (!anItem.BaseDef.Rounded)
			{
				decr = 0;
			}

			if (anItem.Picture == "" || !anItem.BaseDef.ShowClassIcon)
			{
				box.Left = decr;
			}

			if (anItem.IndicatorInfo == null || !anItem.BaseDef.ShowIndicator)
			{
				box.Right = (itemBox.Width - decr);
			}

			shape.Box = box;
		}
		#endregion

        #region "Report creation"

		/// <summary>
		/// The cell's attributes and reference are set before its items are created, and the rules
		/// run only after item creation, over the list returned by GetAllItems.
		/// </summary>
		private GridReportCell CreateCell(GridReportCellDef aCellDef)
		{
			GridReportCell cell = new GridReportCell(aCellDef);
			SetCellAttributes(cell);
			cell.Reference = baseRef;
			for (int i = 0; i < aCellDef.Items.Count; i++)
			{
				GridReportItemDef itemDef = aCellDef.Items[i];
				CreateItems(cell, itemDef);
			}

			GridReportItemArray items = cell.GetAllItems();
			ApplyColorRules(cell, items);
			ApplyIndicatorRules(cell, items);
			return cell;
		}

		/// <summary>
		/// One color rule manager serves all cells and is reloaded with each cell's own rules
		/// before they are applied.
		/// </summary>
		private void ApplyColorRules(GridReportCell aCell, GridReportItemArray items)
		{
			crm.InitRules(aCell.CellDef.ColorRules);
			crm.ApplyRules(items);
		}

		/// <summary>
		/// The same per-cell reload for indicator rules, skipped when the manager reports IsEmpty.
		/// </summary>
		protected void ApplyIndicatorRules(GridReportCell aCell, GridReportItemArray items)
		{
			if (irm.IsEmpty)
				return;

			irm.InitRules(aCell.CellDef.IndicatorRules);
			irm.ApplyRules(items);
		}

		/// <summary>
		/// For every distinct non-empty row reference of the dataset, resolves a tuple of class
		/// settings, icon text from the object's Icon property (or null), and full class name
		/// including the stereotype. References are grouped by class id, and groups whose class is
		/// unknown are left out. Classes with neither stereotypes nor an Icon property get their
		/// class settings directly, without a query. Otherwise the class table is queried in
		/// batches, and references the query does not return fall back to the plain class name and
		/// its settings.
		/// </summary>
		private Dictionary<AlfaReference, (AlfaClassSettings, string, string)> CreatemAttributesDataHash(AlfaDataSet ds)
		{
			var ret = new Dictionary<AlfaReference, (AlfaClassSettings, string, string)>();
			IEnumerable<IGrouping<int, AlfaReference>> classGroups = ds.TraverseAllRows()
				.Select(row => row.Reference)
				.Where(rowRef => !AlfaReference.IsNullOrEmpty(rowRef))
				.GroupBy(rowRef => rowRef.ClassId);

			foreach (IGrouping<int, AlfaReference> classGroup in classGroups)
			{
				AlfaClass cls = cntx.FindClassById(classGroup.Key);
				if (cls is null)
					continue;

				// Without stereotypes or an Icon property the table has nothing to add, so no
				// query runs for this class.
				if (!cls.HasStereotypes && !cls.HasProperty("Icon"))
				{
					AlfaClassSettings settings = cntx.GetClassSettings(cls.Name);
					// Distinct is needed because one object can appear in several rows, and
					// Dictionary.Add throws on a repeated key.
					foreach (AlfaReference refer in classGroup.Distinct())
					{
						ret.Add(refer, (settings, null, cls.Name));
					}
					continue;
				}

				// The stereotype and icon columns are aliased, or NULL when the class lacks them,
				// so the row reading below is the same for every class.
				StringBuilder columns = new StringBuilder("REFSTR, ");
				if (cls.HasStereotypes)
					columns.Append(cls.GetProperty("Stereotype").TechName).Append(" AS STEREOTYPE, ");
				else
					columns.Append("NULL AS STEREOTYPE, ");

				if (cls.HasProperty("Icon"))
					columns.Append(cls.GetProperty("Icon").TechName).Append(" AS ICON");
				else
					columns.Append("NULL AS ICON");

				// Starts with every reference of the group; each returned row removes its
				// reference, and the references left over fall back to plain class settings.
				HashSet<AlfaReference> unresolvedRefs = classGroup.ToHashSet();
				string sqlStart = "SELECT " + columns + " FROM " + cls.DBTableName + " WHERE REFSTR IN(";
				// Only references with a positive instance id are sent to the database; the others
				// always end up in the fallback.
				IEnumerable<AlfaReference> storedRefs = classGroup.Where(rf => rf.InstanceId > 0);
				// Each yielded IN-list text follows the "IN(" prefix, is closed with ")" and runs
				// as one query.
				foreach (string inExpression in Cntx.ModelSource.DB.GetSizeAwareInExpressions(storedRefs))
				{
					AlfaDataSet attributesDs = cntx.ModelSource.GetDataSetSql(sqlStart + inExpression + ")");
					int iRefColumn = attributesDs.GetColIndex("REFSTR");
					int iStereotypeColumn = attributesDs.GetColIndex("STEREOTYPE");
					int iIconColumn = attributesDs.GetColIndex("ICON");
					foreach (AlfaDataSetRow row in attributesDs.Rows)
					{
						AlfaReference refer = row.GetReference(iRefColumn);
						string stereotype = row.GetString(iStereotypeColumn, false);
						// The stereotype and the class name together select the class settings, so
						// items of one class can differ by stereotype.
						string fullClassName = AlfaClass.ToFullClassName(cls.Name, stereotype);
						AlfaClassSettings settings = cntx.GetClassSettings(fullClassName);
						string icon = row.GetString(iIconColumn, false);
						// TryAdd, so a reference returned more than once is added only once.
						ret.TryAdd(refer, (settings, icon, fullClassName));
						unresolvedRefs.Remove(refer);
					}
				}

				if (unresolvedRefs.Count > 0)
				{
					string className = cls.Name;
					AlfaClassSettings settings = Cntx.GetClassSettings(className);
					foreach (AlfaReference refer in unresolvedRefs)
					{
						ret.Add(refer, (settings, null, className));
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Builds items for one definition under a parent item or cell, recursively. Each query of
		/// the definition runs with the parent's path. Null or empty results are skipped and tree
		/// datasets are handed to CreateTreeItems. Flat datasets give one item per row, and the
		/// child definitions then run for each new item, so their queries get that item's path.
		/// </summary>
		private void CreateItems(GridReportItemBase aParentItem, GridReportItemDef anItemDef)
		{
			AlfaRefArray parentPath = aParentItem.GetParentPath();
			for (int i = 0; i < anItemDef.Queries.Count; i++)
			{
				AlfaSearchEntry se = (AlfaSearchEntry)anItemDef.Queries[i];
				AlfaDataSet ds = GetDataSet(se, parentPath);
				if (AlfaDataSet.IsNullOrEmpty(ds))
					continue;

				// Class settings and icons for all rows are resolved up front, with one query
				// batch per class instead of one query per row.
				var itemsDataHash = CreatemAttributesDataHash(ds);
				GridReportColumnInfo columnInfo = CreateColumnInfo(ds, reportDef);
				// Tree datasets go through CreateTreeItems, which follows their row levels; the
				// flat loop below ignores levels.
				if (ds.IsTree)
				{
					CreateTreeItems(aParentItem, anItemDef, ds, columnInfo, 0, 0, itemsDataHash);
					continue;
				}

				IList<int> pictureColumns = new int[] { columnInfo.PictureColumn };
				for (int j = 0; j < ds.Count; j++)
				{
					AlfaDataSetRow row = ds[j];
					GridReportItem item = new GridReportItem(aParentItem, anItemDef);
					item.SetAttributesFromRow(row);
					item.DSRowInfo = new Tuple<AlfaDataSet, AlfaDataSetRow>(ds, row);
					AddToShapeDictionary(item, null);

					// Without a Format, the item text comes from the image column when one is
					// configured and otherwise from the dataset's reference image for the row;
					// with a Format it is built from the row's columns.
					string image;
					if (item.ItemDef.Format == "")
					{
						if (columnInfo.ImageColumn == -1)
							image = ds.GetRefImage(j, " ", true, pictureColumns).Image;
						else
							image = row.GetString(columnInfo.ImageColumn, true);
					}
					else
					{
						image = ds.GetFormatImage(j, ds.Columns, item.ItemDef.Format);
					}

					item.Image = image;
					// The order matters: definition and class defaults come first, row columns
					// then override them, and the legend reads the final back and border colors.
					SetItemAttributes(item, itemsDataHash);
					SetAdditionalAttributesFromRow(item, row, columnInfo);
					SetLegendInfo(item, row, columnInfo);
					aParentItem.Items.Add(item);

					for (int k = 0; k < anItemDef.Items.Count; k++)
					{
						CreateItems(item, anItemDef.Items[k]);
					}
				}
			}
		}

		/// <summary>
		/// Each attribute is overridden from its row column only when the column is configured and
		/// its text converts; otherwise the value set earlier stays. A RoundSize of zero or more
		/// after this step switches Rounded on. Line styling is always replaced by a new
		/// ReportLineInfo, which keeps its defaults where columns are absent.
		/// </summary>
		private void SetAdditionalAttributesFromRow(GridReportItem anItem, AlfaDataSetRow aRow, GridReportColumnInfo anInfo)
		{
			anItem.BackColor = GetRowValue(aRow, anInfo.ColorColumn, anItem.BackColor);
			anItem.View = GetRowValue(aRow, anInfo.ViewColumn, anItem.View);
			anItem.Tooltip = GetRowValue(aRow, anInfo.TooltipColumn, anItem.Tooltip);
			anItem.BorderWidth = GetRowValue(aRow, anInfo.BorderWidthColumn, anItem.BorderWidth);
			anItem.BorderStyle = GetRowValue(aRow, anInfo.BorderStyleColumn, anItem.BorderStyle);
			anItem.BorderColor = GetRowValue(aRow, anInfo.BorderColorColumn, anItem.BorderColor);
			anItem.RoundSize = GetRowValue(aRow, anInfo.BorderRoundColumn, anItem.RoundSize);
			if (anItem.RoundSize >= 0)
			{
				anItem.Rounded = true;
			}

			// Needs _pictureFactory, which exists only during CreateReport's cell loop.
			if (anInfo.PictureColumn >= 0)
			{
				anItem.PictureImage = _pictureFactory.GetPictureAsAlfaImage(aRow[anInfo.PictureColumn]);
			}

			ReportLineInfo lineInfo = new ReportLineInfo();
			lineInfo.Width = GetRowValue(aRow, anInfo.LineWidthColumn, lineInfo.Width);
			lineInfo.Style = GetRowValue(aRow, anInfo.LineStyleColumn, lineInfo.Style);
			lineInfo.Color = GetRowValue(aRow, anInfo.LineColorColumn, lineInfo.Color);
			lineInfo.StartCap = GetRowValue(aRow, anInfo.LineStartCapColumn, lineInfo.StartCap);
			lineInfo.EndCap = GetRowValue(aRow, anInfo.LineEndCapColumn, lineInfo.EndCap);
			lineInfo.Text = GetRowValue(aRow, anInfo.LineTextColumn, lineInfo.Text);
			anItem.LineInfo = lineInfo;
		}

		/// <summary>
		/// Adds one 16 by 16 rectangle per (group, entry) pair, using the back and border colors of
		/// the first item with that pair. Rows lacking either value add nothing, and nothing
		/// happens at all without a legend.
		/// </summary>
		private void SetLegendInfo(GridReportItem anItem, AlfaDataSetRow aRow, GridReportColumnInfo anInfo)
		{
			if (legend == null)
				return;

			string groupName = GetRowValue(aRow, anInfo.LegendGroupColumn, "");
			string entryName = GetRowValue(aRow, anInfo.LegendEntryColumn, "");
			if (string.IsNullOrEmpty(groupName) || string.IsNullOrEmpty(entryName))
				return;

			if (!legendGroups.TryGetValue(groupName, out var group))
			{
				group = legend.CreateGroup(groupName);
				legendGroups[groupName] = group;
			}

			Tuple<string, string> key = new Tuple<string, string>(groupName, entryName);
			if (!legendGroupEntries.TryGetValue(key, out var entry))
			{
				entry = group.CreateRectangle(entryName, anItem.BackColor);
				entry.Type = AlfaPOLegendItemType.Shape;
				entry.RectangleSize = new Size(16, 16);
				entry.BorderColor = anItem.BorderColor;
				legendGroupEntries[key] = entry;
			}
		}

		/// <summary>
		/// Converts a cell's text to T with the type's TypeConverter. It returns aDefaultValue for
		/// an unconfigured column, for blank or whitespace text, and for text that fails to
		/// convert. For example, "Dash" converts to DashStyle.Dash for a DashStyle column, while
		/// "abc" for an int column throws inside the converter and yields the default.
		/// </summary>
		private T GetRowValue<T>(AlfaDataSetRow aRow, int aColIndex, T aDefaultValue)
		{
			T ret = aDefaultValue;
			if (aColIndex < 0)
				return ret;

			string value = aRow.GetString(aColIndex, true);
			if (string.IsNullOrWhiteSpace(value))
				return ret;

			System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
			try
			{
				ret = (T)converter.ConvertFromString(value);
			}
			catch
			{
				ret = aDefaultValue;
			}

			return ret;
		}

		/// <summary>
		/// Consumes dataset rows from aStartPos as long as their level is at least aLevel, and
		/// returns the index of the first row it did not consume. Rows at aLevel become items under
		/// aParentItem. A row one level deeper, when the definition has child definitions, starts a
		/// recursive call that attaches the deeper rows to the last item, and the loop resumes at
		/// the index that call returns; other rows are skipped. For levels 0, 1, 1, 0, 2: the first
		/// 0 makes item A, the recursion takes both 1s under A and returns 3, the second 0 makes
		/// item B, the 2 is skipped, and the call returns 5.
		/// </summary>
		private int CreateTreeItems(GridReportItemBase aParentItem, GridReportItemDef anItemDef, AlfaDataSet ds, GridReportColumnInfo anInfo, int aStartPos, int aLevel, Dictionary<AlfaReference, (AlfaClassSettings, string, string)> itemsDataHash)
		{
			bool hasSubItemDefs = anItemDef.Items.Count > 0;
			GridReportItem lastItem = null;
			int pos = aStartPos;
			int[] pictureColumns = { anInfo.PictureColumn };
			while (pos < ds.Count)
			{
				AlfaDataSetRow row = ds[pos];
				// A row at a lower level than this one ends the current subtree and hands control
				// back to the caller.
				if (row.Level < aLevel)
					break;

				if (row.Level == aLevel)
				{
					string className = string.Empty;
					// Rows with an empty reference or ClassId 9999 keep an empty class name; other
					// references are looked up directly in itemsDataHash.
					if (!row.Reference.IsEmpty && row.Reference.ClassId != 9999)
					{
						className = itemsDataHash[row.Reference].Item3;
					}

					// In this class, headerIconHash is filled only here, so class icons reach the
					// legend only from tree datasets.
					if (anItemDef.ShowClassIcon && !headerIconHash.TryGetValue(className, out _))
					{
						string classPic = Cntx.ModelSource.Solution.GetClassPic(className);
						headerIconHash.Add(className, classPic);
					}

					lastItem = new GridReportItem(aParentItem, anItemDef);
					lastItem.DSRowInfo = new Tuple<AlfaDataSet, AlfaDataSetRow>(ds, row);
					lastItem.SetAttributesFromRow(row);
					AddToShapeDictionary(lastItem, null);

					string image;
					if (lastItem.ItemDef.Format == "")
					{
						if (anInfo.ImageColumn == -1)
							image = ds.GetRefImage(pos, " ", true, pictureColumns).Image;
						else
							image = row.GetString(anInfo.ImageColumn, true);
					}
					else
					{
						image = ds.GetFormatImage(pos, ds.Columns, lastItem.ItemDef.Format);
					}

					lastItem.Image = image;
					SetItemAttributes(lastItem, itemsDataHash);
					SetAdditionalAttributesFromRow(lastItem, row, anInfo);
					SetLegendInfo(lastItem, row, anInfo);
					aParentItem.Items.Add(lastItem);
				}
				else if (row.Level == aLevel + 1 && hasSubItemDefs)
				{
					// The same class-name and icon steps run for the first row of a deeper level,
					// because that row's class chooses the child definition.
					string className = string.Empty;
					if (!row.Reference.IsEmpty && row.Reference.ClassId != 9999)
					{
						className = itemsDataHash[row.Reference].Item3;
					}

					if (anItemDef.ShowClassIcon && !headerIconHash.TryGetValue(className, out _))
					{
						string classPic = Cntx.ModelSource.Solution.GetClassPic(className);
						headerIconHash.Add(className, classPic);
					}

					// The child definition lookup falls back from the full class name to the base
					// class part given by AlfaClass.ParseClassName, and then to a definition with
					// an empty class name; when none is found, the row is skipped by the pos++
					// below.
					GridReportItemDef subItemDef = anItemDef.Items.FindByClassName(className);
					if (subItemDef == null)
					{
						string baseClassName = AlfaClass.ParseClassName(className).Item1;
						subItemDef = anItemDef.Items.FindByClassName(baseClassName);
					}

					if (subItemDef == null)
					{
						subItemDef = anItemDef.Items.FindByClassName("");
					}

					if (subItemDef != null)
					{
						// continue skips pos++ because the recursive call already returns the next
						// unconsumed index.
						pos = CreateTreeItems(lastItem, subItemDef, ds, anInfo, pos, aLevel + 1, itemsDataHash);
						continue;
					}
				}

				pos++;
			}

			return pos;
		}

		/// <summary>
		/// Runs a rule query against the base and context references, through the report executor
		/// when a presentation object is set and otherwise as parameterized SQL; an empty query
		/// gives null.
		/// </summary>
		protected AlfaDataSet GetRuleDataSet(string aQuery)
		{
			if (string.IsNullOrEmpty(aQuery))
				return null;

			CustomReportExecutor executor = new CustomReportExecutor(cntx.ModelSource);
			executor.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;
			AlfaDataSet ret;
			if (pObject != null)
			{
				ret = executor.ExecuteQuery(pObject, aQuery, "", baseRef, contextRef);
			}
			else
			{
				string sql = AlfaSql.GetParametrizedSql(Cntx.ModelSource, aQuery, baseRef, contextRef, (System.Collections.Specialized.NameValueCollection)null);
				ret = Cntx.ModelSource.GetDataSet(sql);
			}

			return ret;
		}

		/// <summary>
		/// Returns null for an empty parent path or for a query that is empty after trimming
		/// leading whitespace; a query made only of spaces, tabs and line breaks trims to "". Row
		/// stereotypes are filled only on the executor paths, and only when the query requires
		/// them.
		/// </summary>
		private AlfaDataSet GetDataSet(AlfaSearchEntry aSearchEntry, AlfaRefArray parentPath)
		{
			if (parentPath.Count == 0)
				return null;

			string query = aSearchEntry.Query.TrimStart('\r', '\n', '\t', ' ');
			if (query == "")
				return null;

			CustomReportExecutor executor = new CustomReportExecutor(cntx.ModelSource);
			executor.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;
			AlfaDataSet ret;
			// Cascading search entries get the whole parent path as parameters; other entries get
			// only its first element, parentPath[0].
			if (aSearchEntry.Cascading)
			{
				query = AlfaSql.GetParametrizedSql(Cntx.ModelSource, query, parentPath, contextRef);
				if (pObject != null)
				{
					ret = executor.ExecuteQuery(pObject, query, "", parentPath[0], contextRef);
					if (CommonUtil.RequireRowStereotypes(query))
						CommonUtil.SetRowStereotypes(Cntx.ModelSource, ret);
				}
				else
				{
					ret = Cntx.ModelSource.GetDataSet(query);
				}
			}
			else if (pObject != null)
			{
				ret = executor.ExecuteQuery(pObject, query, "", parentPath[0], contextRef);
				if (CommonUtil.RequireRowStereotypes(query))
					CommonUtil.SetRowStereotypes(Cntx.ModelSource, ret);
			}
			else
			{
				query = AlfaSql.GetParametrizedSql(Cntx.ModelSource, query, parentPath[0], contextRef, (System.Collections.Specialized.NameValueCollection)null);
				ret = Cntx.ModelSource.GetDataSet(query);
			}

			// Tree datasets are expanded so that CreateTreeItems can reach every row by index.
			if (ret.IsTree)
				ret.ExpandAllRows();

			NormalizeDataSet(ret);
			// Built after NormalizeDataSet removes columns, so the index dictionary matches the
			// final column positions.
			ret.CreateColumnIndexDictionary();
			return ret;
		}

		/// <summary>
		/// Walks the columns from last to first, so removing one column does not shift the columns
		/// not yet checked.
		/// </summary>
		private void NormalizeDataSet(AlfaDataSet ds)
		{
			for (int i = ds.Columns.Count - 1; i >= 0; i--)
			{
				string column = ds.Columns[i];
				if (column.IndexOf("LevelIDNum") != -1)
				{
					ds.RemoveColumn(column);
				}
			}
		}

		/// <summary>
		/// Maps the report-level column names to this dataset's positions; a name without content
		/// gives -1, which every reader treats as "not configured".
		/// </summary>
		private GridReportColumnInfo CreateColumnInfo(AlfaDataSet ds, GridReportDef aDef)
		{
			int GetColumnIndex(string aColName)
			{
				if (!aColName.HasContent())
					return -1;
				return ds.GetColIndex(aColName);
			}

			return new GridReportColumnInfo
			{
				ImageColumn = GetColumnIndex(aDef.ImageColumn),
				ViewColumn = GetColumnIndex(aDef.ViewColumn),
				TooltipColumn = GetColumnIndex(aDef.TooltipColumn),
				ColorColumn = GetColumnIndex(aDef.ColorColumn),
				BorderWidthColumn = GetColumnIndex(aDef.BorderWidthColumn),
				BorderColorColumn = GetColumnIndex(aDef.BorderColorColumn),
				BorderStyleColumn = GetColumnIndex(aDef.BorderStyleColumn),
				BorderRoundColumn = GetColumnIndex(aDef.BorderRoundColumn),
				LineWidthColumn = GetColumnIndex(aDef.LineWidthColumn),
				LineColorColumn = GetColumnIndex(aDef.LineColorColumn),
				LineStyleColumn = GetColumnIndex(aDef.LineStyleColumn),
				LineStartCapColumn = GetColumnIndex(aDef.LineStartCapColumn),
				LineEndCapColumn = GetColumnIndex(aDef.LineEndCapColumn),
				LineTextColumn = GetColumnIndex(aDef.LineTextColumn),
				LegendEntryColumn = GetColumnIndex(aDef.LegendEntryColumn),
				LegendGroupColumn = GetColumnIndex(aDef.LegendGroupColumn),
				PictureColumn = GetColumnIndex(aDef.PictureColumn)
			};
		}

		/// <summary>
		/// Fills an item's look in order of precedence. The item definition's values come first,
		/// then the report's ItemInfos entry for the item's class fills whatever is still Empty,
		/// then the class settings fill what remains. For example, with an Empty back color in the
		/// item definition, blue in ItemInfos and red in the class settings, the item ends up blue.
		/// A color in the text attributes overrides the fore color, the report's border width is
		/// applied to the item, and an icon read from the object's data replaces any picture.
		/// </summary>
		private void SetItemAttributes(GridReportItem anItem, Dictionary<AlfaReference, (AlfaClassSettings, string, string)> itemsDataHash)
		{
			AlfaClassSettings classSettings = null;
			string icon = null;
			string className = string.Empty;
			// The class name comes from the resolved data, including the stereotype, and falls
			// back to the item definition's class.
			if (!anItem.Reference.IsEmpty && itemsDataHash.TryGetValue(anItem.Reference, out var itemData))
			{
				classSettings = itemData.Item1;
				icon = itemData.Item2;
				if (classSettings != null)
				{
					className = AlfaClass.ToFullClassName(classSettings.ClassName, classSettings.Stereotype);
				}
			}

			if (className == string.Empty && anItem.ItemDef != null)
			{
				className = anItem.ItemDef.ClassName;
			}

			// Items without a reference get class settings by class name, because there is no
			// resolved data for them.
			if (anItem.Reference.IsEmpty && className != string.Empty)
			{
				classSettings = Cntx.GetClassSettings(className);
			}

			GridReportItemDef itemInfo = reportDef.ItemInfos.FindByClassName(className);
			if (anItem.ItemDef != null)
			{
				anItem.TextAttr = anItem.ItemDef.TextAttr;
				anItem.BackColor = anItem.ItemDef.BackColor;
				anItem.ForeColor = anItem.ItemDef.ForeColor;
				anItem.BorderColor = anItem.ItemDef.BorderColor;
				anItem.Picture = anItem.ItemDef.Picture;
				if (anItem.TextAttr != null && anItem.TextAttr.Color != Color.Empty)
				{
					anItem.ForeColor = anItem.TextAttr.Color;
				}
			}

			if (itemInfo != null)
			{
				if (anItem.TextAttr == null)
					anItem.TextAttr = itemInfo.TextAttr;
				if (anItem.BackColor == Color.Empty)
					anItem.BackColor = itemInfo.BackColor;
				if (anItem.ForeColor == Color.Empty)
					anItem.ForeColor = itemInfo.ForeColor;
				if (anItem.BorderColor == Color.Empty)
					anItem.BorderColor = itemInfo.BorderColor;
				if (anItem.Picture == "")
					anItem.Picture = itemInfo.Picture;
				if (anItem.TextAttr != null && anItem.TextAttr.Color != Color.Empty)
				{
					anItem.ForeColor = anItem.TextAttr.Color;
				}
			}

			if (classSettings != null)
			{
				if (anItem.BackColor == Color.Empty)
					anItem.BackColor = classSettings.BackColor;
				if (anItem.ForeColor == Color.Empty)
					anItem.ForeColor = classSettings.ForeColor;
				if (anItem.Picture == string.Empty)
					anItem.Picture = classSettings.Picture;
			}

			// Rounding comes from the item definition when there is one and from ItemInfos
			// otherwise; SetAdditionalAttributesFromRow can switch it on afterwards.
			if (anItem.ItemDef != null)
			{
				anItem.Rounded = anItem.ItemDef.Rounded;
			}
			else if (itemInfo != null)
			{
				anItem.Rounded = itemInfo.Rounded;
			}

			anItem.BorderWidth = reportDef.ItemBorderWidth;
			if (!string.IsNullOrWhiteSpace(icon))
			{
				anItem.Picture = icon;
			}
		}

		/// <summary>
		/// Copies the cell definition's look, letting a text color take precedence over the fore
		/// color, then fills Empty colors from the report's cell defaults. A caption height below 0
		/// counts as unset and takes the report's value, while 0 stays 0 and hides the caption.
		/// </summary>
		private void SetCellAttributes(GridReportCell aCell)
		{
			if (aCell.CellDef != null)
			{
				aCell.TextAttr = aCell.CellDef.TextAttr;
				aCell.BackColor = aCell.CellDef.BackColor;
				aCell.BorderColor = aCell.CellDef.BorderColor;
				aCell.ForeColor = aCell.CellDef.ForeColor;
				if (aCell.TextAttr != null && aCell.TextAttr.Color != Color.Empty)
				{
					aCell.ForeColor = aCell.TextAttr.Color;
				}

				aCell.CaptionHeight = aCell.CellDef.CaptionHeight;
				// The displayed caption is translated, while connector lookups key on the
				// untranslated definition caption.
				aCell.Caption = Tr.TranslateMM(aCell.CellDef.Caption);
			}

			if (aCell.BackColor == Color.Empty)
				aCell.BackColor = reportDef.CellBackColor;
			if (aCell.BorderColor == Color.Empty)
				aCell.BorderColor = reportDef.CellBorderColor;
			if (aCell.ForeColor == Color.Empty)
				aCell.ForeColor = reportDef.CellForeColor;
			if (aCell.CaptionHeight < 0)
				aCell.CaptionHeight = reportDef.CellCaptionHeight;
		}
		#endregion
		
        #region "Layout implementation"
		/// <summary>
		/// Uses the report definition's column width and row height as one grid unit.
		/// </summary>
		public void LayoutReport()
		{
			Size anUnitSize = new Size(reportDef.ColumnWidth, reportDef.RowHeight);
			LayoutReport(anUnitSize);
		}

		/// <summary>
		/// Runs two passes. First every cell arranges its items in its own coordinates, setting
		/// OrgRectangle and OrgSize; then every cell gets its rectangle, and its items get their
		/// final Rectangle. A grid without rows or columns stops before either pass, leaving item
		/// rectangles unset.
		/// </summary>
		public void LayoutReport(Size anUnitSize)
		{
			this.unitSize = anUnitSize;
			if (reportDef.Columns <= 0 || reportDef.Rows <= 0)
			{
				return;
			}

			for (int i = 0; i < cells.Count; i++)
			{
				GridReportCell cell = cells[i];
				LayoutCellItems(cell);
			}

			for (int i = 0; i < cells.Count; i++)
			{
				GridReportCell cell = cells[i];
				LayoutCell(cell);
			}
		}

		/// <summary>
		/// Chooses the unit size instead of taking it from the definition. For every cell with a
		/// non-empty grid rectangle, its content size (plus its caption) divided by its span in
		/// units gives the size one unit needs, and the largest need per axis wins. For example, a
		/// cell two units wide and one unit high with 100×30 content and a caption of 10 needs
		/// 50×40, and another 1×1 cell with 60×20 needs 60×20, so the unit becomes 60×40. Without a
		/// positive unit size, no cell is positioned.
		/// </summary>
		public void LayoutFullSizeReport()
		{
			if (reportDef.Columns <= 0 || reportDef.Rows <= 0)
				return;

			for (int i = 0; i < cells.Count; i++)
			{
				GridReportCell cell = cells[i];
				LayoutCellItems(cell);
			}

			unitSize = new Size(0, 0);
			for (int i = 0; i < cells.Count; i++)
			{
				GridReportCell cell = cells[i];
				Rectangle cellRect = cell.CellDef.Rectangle;
				if (cellRect.Width > 0 && cellRect.Height > 0)
				{
					SizeF itemSize = cell.OrgSize;
					// The caption band counts toward the height a cell needs.
					if (cell.Caption != "" && cell.CaptionHeight > 0)
					{
						itemSize.Height += cell.CaptionHeight;
					}

					float w = itemSize.Width/cellRect.Width;
					float h = itemSize.Height/cellRect.Height;
					if (unitSize.Width < w)
					{
						unitSize.Width = w;
					}

					if (unitSize.Height < h)
					{
						unitSize.Height = h;
					}
				}
			}

			if (unitSize.Width > 0 && unitSize.Height > 0)
			{
				for (int i = 0; i < cells.Count; i++)
				{
					GridReportCell cell = cells[i];
					LayoutCell(cell);
				}
			}
		}

		/// <summary>
		/// Maps the grid rectangle to diagram coordinates: grid (2, 1, 3, 2) with a unit of 50×40
		/// gives (100, 40, 150, 80).
		/// </summary>
		private void LayoutCell(GridReportCell aCell)
		{
			Rectangle cellRect = aCell.CellDef.Rectangle;
			RectangleF rect = new RectangleF(cellRect.X*unitSize.Width, cellRect.Y*unitSize.Height,
			                                 cellRect.Width*unitSize.Width, cellRect.Height*unitSize.Height);
			aCell.Rectangle = rect;
			// AutoFit changes OrgSize and the items' origin rectangles before SetItemsRectangle
			// reads them.
			if (aCell.CellDef.AutoFit)
			{
				ScaleCellItems(aCell);
			}

			SetItemsRectangle(aCell);
		}

		/// <summary>
		/// Shrinks content that does not fit the cell area below the caption, keeping its aspect
		/// ratio; it never enlarges. Content of 200×100 in a 100×100 area has a ratio of 2 against
		/// 1, so it becomes 100×50 and every item's origin rectangle is scaled by 0.5. A zero area
		/// height leaves the size and the items unchanged.
		/// </summary>
		private void ScaleCellItems(GridReportCell aCell)
		{
			SizeF areaSize = aCell.Rectangle.Size;
			if (aCell.Caption != "" && aCell.CaptionHeight > 0)
			{
				areaSize.Height = Math.Max(0, areaSize.Height - aCell.CaptionHeight);
			}

			SizeF orgCellSize = aCell.OrgSize;
			if (orgCellSize.Width > 0 && orgCellSize.Height > 0)
			{
				if (orgCellSize.Width > areaSize.Width || orgCellSize.Height > areaSize.Height)
				{
					SizeF newCellSize = orgCellSize;
					float cellRatio = orgCellSize.Width/orgCellSize.Height;
					if (areaSize.Height != 0)
					{
						float areaRatio = areaSize.Width/areaSize.Height;
						if (cellRatio > areaRatio)
						{
							newCellSize.Width = areaSize.Width;
							newCellSize.Height = areaSize.Width/cellRatio;
						}
						else
						{
							newCellSize.Height = areaSize.Height;
							newCellSize.Width = areaSize.Height*cellRatio;
						}
					}

					aCell.OrgSize = newCellSize;
					// Both axes get the same ratio because the aspect ratio is kept, except with
					// no area height, where both stay 1.
					SizeF ratio = new SizeF(newCellSize.Width/orgCellSize.Width, newCellSize.Height/orgCellSize.Height);
					GridReportItemArray items = aCell.GetAllItems();
					for (int i = 0; i < items.Count; i++)
					{
						GridReportItem item = items[i];
						RectangleF rect = item.OrgRectangle;
						rect.X = rect.X*ratio.Width;
						rect.Y = rect.Y*ratio.Height;
						rect.Width = rect.Width*ratio.Width;
						rect.Height = rect.Height*ratio.Height;
						item.OrgRectangle = rect;
					}
				}
			}
		}

		/// <summary>
		/// Places the content block inside the cell area below the caption, aligned by the cell
		/// definition when the block is smaller than the area. A 100-wide area with 60-wide content
		/// gets an X offset of 20 for Center and 40 for Right, plus the area's own X. The caption
		/// shift is capped at the height left below the caption.
		/// </summary>
		private void SetItemsRectangle(GridReportCell aCell)
		{
			RectangleF cellRect = aCell.Rectangle;
			if (aCell.Caption != "" && aCell.CaptionHeight > 0)
			{
				cellRect.Height = Math.Max(0, cellRect.Height - aCell.CaptionHeight);
				cellRect.Y += Math.Min(aCell.CaptionHeight, cellRect.Height);
			}

			SizeF areaSize = cellRect.Size;
			SizeF orgCellSize = aCell.OrgSize;
			SizeF orgOffset = new SizeF(0, 0);
			if (orgCellSize.Width < areaSize.Width)
			{
				switch (aCell.CellDef.HorAlign)
				{
					case HorizontalAlignment.Justify:
					case HorizontalAlignment.Left:
						break;
					case HorizontalAlignment.Right:
						orgOffset.Width = areaSize.Width - orgCellSize.Width;
						break;
					case HorizontalAlignment.Center:
						orgOffset.Width = (areaSize.Width - orgCellSize.Width)/2;
						break;
				}
			}

			if (orgCellSize.Height < areaSize.Height)
			{
				switch (aCell.CellDef.VerAlign)
				{
					case VerticalAlignment.Justify:
					case VerticalAlignment.Top:
						break;
					case VerticalAlignment.Bottom:
						orgOffset.Height = areaSize.Height - orgCellSize.Height;
						break;
					case VerticalAlignment.Center:
						orgOffset.Height = (areaSize.Height - orgCellSize.Height)/2;
						break;
				}
			}

			orgOffset.Width += cellRect.X;
			orgOffset.Height += cellRect.Y;
			GridReportItemArray items = aCell.GetAllItems();
			SetItemsRectangle(items, orgOffset);
		}

		/// <summary>
		/// The final position is the origin rectangle plus the offset; OrgRectangle itself is left
		/// unchanged.
		/// </summary>
		private void SetItemsRectangle(GridReportItemArray items, SizeF anOrgOffset)
		{
			for (int i = 0; i < items.Count; i++)
			{
				GridReportItem item = items[i];
				RectangleF rect = item.OrgRectangle;
				rect.Offset(anOrgOffset.Width, anOrgOffset.Height);
				item.Rectangle = rect;
			}
		}

        #region "Tree layout support"
        
		/// <summary>
		/// Lays out a tree cell with the cell definition's spacing, padding and item size. The
		/// explorer layout stores the cell size here, and the other two layouts inside their own
		/// methods.
		/// </summary>
		private void LayoutTreeCell(GridReportCell aCell)
		{
			TreeLayoutInfo info = new TreeLayoutInfo();
			info.ItemSpacing = aCell.CellDef.ItemSpacing;
			info.ItemPadding = aCell.CellDef.ItemPadding;
			info.ItemSize = GetCellItemSize(aCell.CellDef);
			info.Row = 0;

			CellLayoutType layoutType = aCell.CellDef.LayoutType;
			switch (layoutType)
			{
				case CellLayoutType.TreeHorizontal:
					LayoutTreeHorizontalItems(aCell, info);
					break;
				case CellLayoutType.TreeVertical:
					LayoutTreeVerticalItems(aCell, info);
					break;
				case CellLayoutType.TreeExplorer:
					LayoutTreeExplorerItems(aCell.Items, info);
					aCell.OrgSize = info.CellSize;
					break;
			}
		}

        /// <summary>
        /// Places the top-level items in the first column, one below another, and resets FreePos to
        /// a single entry at the top padding. With an item height of 20, spacing of 10 and top
        /// padding of 5, the items start at Y 5, 35 and 65.
        /// </summary>
        private void InitLayoutTreeHorizontal(GridReportCell aCell, TreeLayoutInfo anInfo)
        {
            int idx = 0;
            anInfo.FreePos.Clear();
            float freev = anInfo.ItemPadding.Top;
            anInfo.FreePos.Add(freev);
            for (int i = 0;  i < aCell.Items.Count;  i++)
            {
                GridReportItem item = aCell.Items[i];
                Point pos = new Point(idx*(anInfo.ItemSize.Width + anInfo.ItemSpacing.Width) + anInfo.ItemPadding.Left,
                                      i*(anInfo.ItemSize.Height + anInfo.ItemSpacing.Height) + anInfo.ItemPadding.Top);
                RectangleF rect = new RectangleF(pos, anInfo.ItemSize);
                item.OrgRectangle = rect;
            }
        }

		/// <summary>
		/// Regular and None lay out each root's subtree to the right. Inverse does the same and
		/// then mirrors everything around the cell's vertical center line, so the tree grows to the
		/// left. Bidirectional lays out two subtree sets per root, mirroring the GetSubItems(true)
		/// set to the left and placing the GetSubItems(false) set to the right, and then aligns
		/// both around the shared roots.
		/// </summary>
		private void LayoutTreeHorizontalItems(GridReportCell aCell, TreeLayoutInfo anInfo)
		{
			GridReportItemArray items = aCell.Items;
            
            InitLayoutTreeHorizontal(aCell, anInfo);

			TreeExpandDirection direction = aCell.CellDef.Direction;
			switch (direction)
			{
				case TreeExpandDirection.None:
				case TreeExpandDirection.Regular:
					for (int i = 0;  i < items.Count;  ++i)
					{
						GridReportItem item = items[i];
						LayoutTreeHorizontalItem(item, anInfo);
					}

					aCell.OrgSize = anInfo.CellSize;
					break;
				case TreeExpandDirection.Inverse:
					for (int i = 0;  i < items.Count;  ++i)
					{
						GridReportItem item = items[i];
						LayoutTreeHorizontalItem(item, anInfo);
					}

					aCell.OrgSize = anInfo.CellSize;
					// Mirroring around half the width swaps left and right within the cell's own
					// width.
					RotateAroundYAxis(aCell, aCell.OrgSize.Width/2);
					break;
				case TreeExpandDirection.Bidirectional:
				{
					GridReportItemArray totalItems = new GridReportItemArray();
					for (int i = 0;  i < items.Count;  ++i)
					{
						GridReportItem item = items[i];
						GridReportItemArray subItems = item.GetSubItems(true);
						LayoutTreeHorizontalItem(item, subItems, anInfo);
						totalItems.Add(item);
						subItems.GetAllItems(totalItems);
					}

					// The cell size and root rectangles of the first, mirrored pass are kept for
					// the alignment step below.
					SizeF rightSize = anInfo.CellSize;
					RotateAroundYAxis(totalItems, rightSize.Width/2);
					ArrayList rightRects = new ArrayList();
					for (int i = 0;  i < items.Count;  ++i)
					{
						RectangleF rect = items[i].OrgRectangle;
						rightRects.Add(rect);
					}

					// The second pass starts from fresh root positions and a fresh FreePos, with
					// the cell size frozen at the value from the first pass.
					InitLayoutTreeHorizontal(aCell, anInfo);
                    anInfo.CalculateCellSize = false;

					totalItems.Clear();
					for (int i = 0;  i < items.Count;  ++i)
					{
						GridReportItem item = items[i];
						GridReportItemArray subItems = item.GetSubItems(false);
						LayoutTreeHorizontalItem(item, subItems, anInfo);
						totalItems.Add(item);
						subItems.GetAllItems(totalItems);
					}

					// Moves the second set right by the cell width minus both paddings and one
					// item width, which puts its roots at the cell width minus the right padding
					// minus one item width.
					SizeF offset = new SizeF(rightSize.Width - (anInfo.ItemPadding.Left + anInfo.ItemPadding.Right) - anInfo.ItemSize.Width, 0);
					OffsetOrgItems(totalItems, offset);
					float compOffset = 0f;
					float offsetq = 0f;
					// For each root, compares its Y in the mirrored pass with its Y in the second
					// pass, each including the shifts accumulated so far, and pushes the higher
					// side down by the difference. offsetq collects the shifts of the second set
					// and of the root, and compOffset those of the mirrored set. For example, if a
					// root sat at Y 5 on the left and at Y 20 on the right, compOffset grows by
					// 15, so the left subtree moves down 15 while the root stays at 20.
					for (int i = 0;  i < items.Count;  i++)
					{
						GridReportItem item = items[i];
						RectangleF rect = item.OrgRectangle;
						RectangleF rect2 = (RectangleF)rightRects[i];
						float y = rect2.Top + compOffset;
						float y2 = rect.Top + offsetq;
						if (y2 != y)
						{
							if (y2 < y)
							{
								offsetq += y - y2;
							}
							else
							{
								compOffset += y2 - y;
							}
						}

						if (offsetq > 0)
						{
							GridReportItemArray subItems = item.GetSubItems(false);
							offset = new SizeF(0, offsetq);
							subItems.OffsetOrg(offset, true);
						}

						if (compOffset > 0)
						{
							GridReportItemArray subItems = item.GetSubItems(true);
							offset = new SizeF(0, compOffset);
							subItems.OffsetOrg(offset, true);
						}

						rect.Y += offsetq;
						item.OrgRectangle = rect;
					}

					// The cell size comes from the bounds of the top-level items array, plus the
					// right and bottom padding.
					RectangleF cellRect = items.GetBounds();
					aCell.OrgSize = new SizeF(cellRect.Right + anInfo.ItemPadding.Right, cellRect.Bottom + anInfo.ItemPadding.Bottom);
					break;
				}
			}
		}

		private void LayoutTreeHorizontalItem(GridReportItem anItem, TreeLayoutInfo anInfo)
		{
			LayoutTreeHorizontalItem(anItem, anItem.Items, anInfo);
		}

		/// <summary>
		/// Places one item, placing its children first. The item's column follows its level, and
		/// its Y is at least the next free position of its level. Its children form a block
		/// centered on the item, but not above their own level's free position; once they are
		/// placed, the item moves down to the center of their span when that is lower. With an item
		/// height of 20, spacing of 10, the item at Y 50 and three children, the block starts 30 ×
		/// 3 / 2 − 5 = 40 above the item's center. The children therefore sit at 20, 50 and 80 when
		/// that space is free, their span 20–100 centers at 50, and the item stays where it is.
		/// </summary>
		private void LayoutTreeHorizontalItem(GridReportItem anItem, GridReportItemArray subItems, TreeLayoutInfo anInfo)
		{
			RectangleF rect = anItem.OrgRectangle;

			// idx is the item's level minus 1 and indexes both FreePos and the column; a level
			// outside FreePos leaves Y as it is.
			int idx = anItem.Level - 1;
			if ((idx >= 0) && (idx < anInfo.FreePos.Count))
			{
				rect.Y = Math.Max(rect.Y, (float)anInfo.FreePos[idx]);
			}

			int count = subItems.Count;
			if (count > 0)
			{
				float firstTop, lastBottom;
				// The next level's free-position entry is created on first use, starting at the
				// top padding.
				if (idx == anInfo.FreePos.Count - 1)
				{
					float freepos = anInfo.ItemPadding.Top;
					anInfo.FreePos.Add(freepos);
				}
				float itemTop = Math.Max((float)anInfo.FreePos[idx + 1],
				                         rect.Top +
				                         anInfo.ItemSize.Height/2f -
				                         ((anInfo.ItemSize.Height + anInfo.ItemSpacing.Height)*count/2f - anInfo.ItemSpacing.Height/2f)
					);

				for (int i = 0;  i < count;  ++i)
				{
					GridReportItem item = subItems[i];
					RectangleF rect2 = item.OrgRectangle;
					rect2.Y = itemTop + i*(anInfo.ItemSize.Height + anInfo.ItemSpacing.Height);
					item.OrgRectangle = rect2;
				}

				for (int i = 0;  i < count;  ++i)
				{
					GridReportItem item = subItems[i];
					LayoutTreeHorizontalItem(item, anInfo);
				}

				firstTop = subItems[0].OrgRectangle.Top;
				lastBottom = subItems[count - 1].OrgRectangle.Bottom;
				// Children placed lower than the block's planned spot push the parent down, so it
				// stays centered on them; the parent never moves up.
				rect.Y = Math.Max(rect.Y, ((lastBottom + firstTop) - anInfo.ItemSize.Height) / 2);
			}

			// X, width and height are set from the level and the item size, whatever they were
			// before; the level's FreePos then moves below this item plus spacing.
			rect.X = idx*(anInfo.ItemSize.Width + anInfo.ItemSpacing.Width) + anInfo.ItemPadding.Left;
			rect.Width = anInfo.ItemSize.Width;
			rect.Height = anInfo.ItemSize.Height;
			anItem.OrgRectangle = rect;
			anInfo.FreePos[idx] = (double)(rect.Bottom + anInfo.ItemSpacing.Height);
			// Off during the second Bidirectional pass, whose size is computed from bounds
			// afterwards.
			if (anInfo.CalculateCellSize)
			{
                if (anInfo.CellSize.Width < rect.Right + anInfo.ItemPadding.Right)
                {
                    anInfo.CellSize.Width = rect.Right + anInfo.ItemPadding.Right;
                }

                if (anInfo.CellSize.Height < rect.Bottom + anInfo.ItemPadding.Bottom)
                {
                    anInfo.CellSize.Height = rect.Bottom + anInfo.ItemPadding.Bottom;
                }
			}
		}

        /// <summary>
        /// Vertical counterpart of InitLayoutTreeHorizontal: the top-level items go side by side in
        /// the first row, and FreePos starts at the left padding.
        /// </summary>
        private void InitLayoutTreeVertical(GridReportCell aCell, TreeLayoutInfo anInfo)
        {
            int idx = 0;
            anInfo.FreePos.Clear();
            float freev = anInfo.ItemPadding.Left;
            anInfo.FreePos.Add(freev);
            for (int i = 0;  i < aCell.Items.Count;  i++)
            {
                GridReportItem item = aCell.Items[i];
                Point pos = new Point(i*(anInfo.ItemSize.Width + anInfo.ItemSpacing.Width) + anInfo.ItemPadding.Left,
                                      idx*(anInfo.ItemSize.Height + anInfo.ItemSpacing.Height) + anInfo.ItemPadding.Top);
                RectangleF rect = new RectangleF(pos, anInfo.ItemSize);
                item.OrgRectangle = rect;
            }
        }
        
		/// <summary>
		/// Vertical counterpart of LayoutTreeHorizontalItems, with X and Y swapped. Inverse mirrors
		/// around the cell's horizontal center line so the tree grows upwards, and Bidirectional
		/// puts the mirrored set above the roots and the other set below them.
		/// </summary>
		private void LayoutTreeVerticalItems(GridReportCell aCell, TreeLayoutInfo anInfo)
		{
			GridReportItemArray items = aCell.Items;
            InitLayoutTreeVertical(aCell, anInfo);
			TreeExpandDirection direction = aCell.CellDef.Direction;
			switch (direction)
			{
				case TreeExpandDirection.None:
				case TreeExpandDirection.Regular:
					for (int i = 0;  i < items.Count;  ++i)
					{
						GridReportItem item = items[i];
						LayoutTreeVerticalItem(item, anInfo);
					}

					aCell.OrgSize = anInfo.CellSize;
					break;
				case TreeExpandDirection.Inverse:
					for (int i = 0;  i < items.Count;  ++i)
					{
						GridReportItem item = items[i];
						LayoutTreeVerticalItem(item, anInfo);
					}

					aCell.OrgSize = anInfo.CellSize;
					RotateAroundXAxis(aCell, aCell.OrgSize.Height/2);
					break;
				case TreeExpandDirection.Bidirectional:
				{
					GridReportItemArray totalItems = new GridReportItemArray();
					for (int i = 0;  i < items.Count;  ++i)
					{
						GridReportItem item = items[i];
						GridReportItemArray subItems = item.GetSubItems(true);
						LayoutTreeVerticalItem(item, subItems, anInfo);
						totalItems.Add(item);
						subItems.GetAllItems(totalItems);
					}

					SizeF rightSize = anInfo.CellSize;
					RotateAroundXAxis(totalItems, rightSize.Height/2);
					ArrayList rightRects = new ArrayList();
					for (int i = 0; i < items.Count; i++)
					{
						RectangleF rect = items[i].OrgRectangle;
						rightRects.Add(rect);
					}

					InitLayoutTreeVertical(aCell,anInfo);
					anInfo.CalculateCellSize = false;

					totalItems.Clear();
					for (int i = 0; i < items.Count; i++)
					{
						GridReportItem item = items[i];
						GridReportItemArray subItems = item.GetSubItems(false);
						LayoutTreeVerticalItem(item, subItems, anInfo);
						totalItems.Add(item);
						subItems.GetAllItems(totalItems);
					}

					SizeF offset = new SizeF(0, rightSize.Height - (anInfo.ItemPadding.Top + anInfo.ItemPadding.Bottom) - anInfo.ItemSize.Height);
					OffsetOrgItems(totalItems, offset);
					float compOffset = 0f;
					float offsetq = 0f;
					for (int i = 0; i < items.Count; i++)
					{
						GridReportItem item = items[i];
						RectangleF rect = item.OrgRectangle;
						RectangleF rect2 = (RectangleF)rightRects[i];
						float x = rect2.Left + compOffset;
						float x2 = rect.Left + offsetq;
						if (x2 != x)
						{
							if (x2 < x)
							{
								offsetq += x - x2;
							}
							else
							{
							    compOffset += x2 - x;
							}
						}

						if (offsetq > 0)
						{
							GridReportItemArray subItems = item.GetSubItems(false);
							offset = new SizeF(offsetq, 0);
							subItems.OffsetOrg(offset, true);
						}

						if (compOffset > 0)
						{
							GridReportItemArray subItems = item.GetSubItems(true);
							offset = new SizeF(compOffset, 0);
							subItems.OffsetOrg(offset, true);
						}

						rect.X += offsetq;
						item.OrgRectangle = rect;
					}

					RectangleF cellRect = items.GetBounds();
					aCell.OrgSize = new SizeF(cellRect.Right + anInfo.ItemPadding.Right, cellRect.Bottom + anInfo.ItemPadding.Bottom);
					break;
				}
			}
		}

		private void LayoutTreeVerticalItem(GridReportItem anItem, TreeLayoutInfo anInfo)
		{
			LayoutTreeVerticalItem(anItem, anItem.Items, anInfo);
		}

		/// <summary>
		/// Vertical counterpart of the horizontal item layout: the row follows the level, the
		/// children form a block centered under the item, and FreePos tracks the next free X per
		/// level.
		/// </summary>
		private void LayoutTreeVerticalItem(GridReportItem anItem, GridReportItemArray subItems, TreeLayoutInfo anInfo)
		{
			RectangleF rect = anItem.OrgRectangle;

			int idx = anItem.Level - 1;
			if ((idx >= 0) && (idx < anInfo.FreePos.Count))
			{
				rect.X = Math.Max(rect.X, (float)anInfo.FreePos[idx]);
			}

			int count = subItems.Count;
			if (count > 0)
			{
				float firstLeft, lastRight;
				if (idx == anInfo.FreePos.Count - 1)
				{
					float freepos = anInfo.ItemPadding.Left;
					anInfo.FreePos.Add(freepos);
				}

				float itemLeft = Math.Max((float)anInfo.FreePos[idx + 1],
				                          rect.Left +
				                          anInfo.ItemSize.Width/2f -
				                          ((anInfo.ItemSize.Width + anInfo.ItemSpacing.Width)*count/2f - anInfo.ItemSpacing.Width/2f)
					);

				for (int i = 0;  i < count;  ++i)
				{
					GridReportItem item = subItems[i];
					RectangleF rect2 = item.OrgRectangle;
					rect2.X = itemLeft + i*(anInfo.ItemSize.Width + anInfo.ItemSpacing.Width);
					item.OrgRectangle = rect2;
				}

				for (int i = 0;  i < count;  ++i)
				{
					GridReportItem item = subItems[i];
					LayoutTreeVerticalItem(item, anInfo);
				}

				firstLeft = subItems[0].OrgRectangle.Left;
				lastRight = subItems[subItems.Count - 1].OrgRectangle.Right;
				rect.X = Math.Max(rect.X, (lastRight + firstLeft - anInfo.ItemSize.Width)/2);
			}

			rect.Y = idx*(anInfo.ItemSize.Height + anInfo.ItemSpacing.Height) + anInfo.ItemPadding.Top;
			rect.Width = anInfo.ItemSize.Width;
			rect.Height = anInfo.ItemSize.Height;
			anItem.OrgRectangle = rect;
			anInfo.FreePos[idx] = rect.Right + anInfo.ItemSpacing.Width;
			if (anInfo.CalculateCellSize)
			{
                if (anInfo.CellSize.Width < rect.Right + anInfo.ItemPadding.Right)
                {
                    anInfo.CellSize.Width = rect.Right + anInfo.ItemPadding.Right;
                }
                if (anInfo.CellSize.Height < rect.Bottom + anInfo.ItemPadding.Bottom)
                {
                    anInfo.CellSize.Height = rect.Bottom + anInfo.ItemPadding.Bottom;
                }
			}
		}

		/// <summary>
		/// Lists items depth-first, one row each, indented by level: with a spacing width of 15 and
		/// a left padding of 5, an item at level 3 gets X 35. The shared Row counter keeps rows
		/// increasing through the recursion.
		/// </summary>
		private void LayoutTreeExplorerItems(GridReportItemArray items, TreeLayoutInfo anInfo)
		{
			for (int i = 0; i < items.Count; i++)
			{
				GridReportItem item = items[i];
				// The indent per level is ItemSpacing.Width, not the item width.
				Point pos = new Point((item.Level - 1)*anInfo.ItemSpacing.Width + anInfo.ItemPadding.Left,
				                      anInfo.Row*(anInfo.ItemSize.Height + anInfo.ItemSpacing.Height) + anInfo.ItemPadding.Top);
				RectangleF rect = new RectangleF(pos, anInfo.ItemSize);
				item.OrgRectangle = rect;

                // Expand container size information if needed
                if (anInfo.CellSize.Width < rect.Right + anInfo.ItemPadding.Right)
                {
                    anInfo.CellSize.Width = rect.Right + anInfo.ItemPadding.Right;
                }
                if (anInfo.CellSize.Height < rect.Bottom + anInfo.ItemPadding.Bottom)
                {
                    anInfo.CellSize.Height = rect.Bottom + anInfo.ItemPadding.Bottom;
                }

				anInfo.Row++;
				LayoutTreeExplorerItems(item.Items, anInfo);
			}
		}
		#endregion
		
        #region "Regular layout support"
        
		/// <summary>
		/// Computes the items' origin rectangles and the OrgSize of one cell, in cell-local
		/// coordinates. An empty cell keeps size 0, and cluster and tree cells use their own
		/// layouts. Otherwise the items are placed on a grid of item size plus spacing, inside the
		/// padding.
		/// </summary>
		private void LayoutCellItems(GridReportCell aCell)
		{
			aCell.OrgSize = new SizeF(0f, 0f);
			if (aCell.Items.Count == 0)
			{
				return;
			}

			if (aCell.CellDef.LayoutType == CellLayoutType.Cluster)
			{
				LayoutClusterCell(aCell);
				return;
			}

			if (aCell.IsTreeLayout())
			{
				LayoutTreeCell(aCell);
				return;
			}

			// Vertical layout uses LineCount rows and as many columns as needed; Horizontal uses
			// LineCount columns and as many rows as needed; Square uses the rounded-up square root
			// as the column count, so 10 items give 4 columns and 3 rows. Other layout types keep
			// one row and one column, and the loop then places only the first item.
			int rowCount = 1;
			int columnCount = 1;
			GridReportItemArray items = aCell.GetAllItems();
			CellLayoutType layoutType = aCell.CellDef.LayoutType;
			switch (layoutType)
			{
				case CellLayoutType.Vertical:
					rowCount = aCell.CellDef.LineCount;
					if (rowCount <= 0)
					{
						rowCount = 1;
					}

					columnCount = (items.Count + rowCount - 1)/rowCount;
					break;
				case CellLayoutType.Horizontal:
					columnCount = aCell.CellDef.LineCount;
					if (columnCount <= 0)
					{
						columnCount = 1;
					}

					rowCount = (items.Count + columnCount - 1)/columnCount;
					break;
				case CellLayoutType.Square:
					columnCount = (int)Math.Ceiling(Math.Sqrt(items.Count));
					rowCount = (items.Count + columnCount - 1)/columnCount;
					break;
			}

			int row = 0;
			int column = 0;
			Size space = aCell.CellDef.ItemSpacing;
			Rectangle pad = aCell.CellDef.ItemPadding;
			Size itemSize = GetCellItemSize(aCell.CellDef);
			SizeF cellSize = new SizeF(0f, 0f);
			for (int n = 0; n < items.Count; n++)
			{
				GridReportItem item = items[n];
				Point pos = new Point(column*(itemSize.Width + space.Width) + pad.Left,
				                      row*(itemSize.Height + space.Height) + pad.Top);
				RectangleF rect = new RectangleF(pos, itemSize);
				item.OrgRectangle = rect;
				if (cellSize.Width < rect.Right + pad.Right)
				{
					cellSize.Width = rect.Right + pad.Right;
				}

				if (cellSize.Height < rect.Bottom + pad.Bottom)
				{
					cellSize.Height = rect.Bottom + pad.Bottom;
				}

				// Layouts other than Horizontal fill row by row, and Horizontal fills column by
				// column. With 5 items and a LineCount of 2, Vertical gives 2 rows of 3 columns
				// filled r0c0, r0c1, r0c2, r1c0, r1c1, while Horizontal gives 3 rows of 2 columns
				// and fills the first column top to bottom before the second.
				if (aCell.CellDef.LayoutType != CellLayoutType.Horizontal)
				{
					column++;
					if (column >= columnCount)
					{
						column = 0;
						row++;
						if (row >= rowCount)
						{
							break;
						}
					}
				}
				else
				{
					row++;
					if (row >= rowCount)
					{
						row = 0;
						column++;
						if (column >= columnCount)
						{
							break;
						}
					}
				}
			}

			aCell.OrgSize = cellSize;
		}

		private void OffsetOrgItems(GridReportItemArray items, SizeF anOffset)
		{
			for (int i = 0; i < items.Count; i++)
			{
				GridReportItem item = items[i];
				RectangleF rect = item.OrgRectangle;
				rect.Offset(anOffset.Width, anOffset.Height);
				item.OrgRectangle = rect;
			}
		}

		/// <summary>
		/// Mirrors the items' origin rectangles around the vertical line at aXPos: with aXPos 100,
		/// a rectangle spanning X 10–40 moves to 160–190.
		/// </summary>
		private void RotateAroundYAxis(GridReportCell aCell, float aXPos)
		{
			GridReportItemArray items = aCell.GetAllItems();
			RotateAroundYAxis(items, aXPos);
		}

		private void RotateAroundYAxis(GridReportItemArray items, float aXPos)
		{
			for (int i = 0; i < items.Count; i++)
			{
				GridReportItem item = items[i];
				RectangleF rect = item.OrgRectangle;
				rect.X = 2*aXPos - rect.Right;
				item.OrgRectangle = rect;
			}
		}

		private void RotateAroundXAxis(GridReportCell aCell, float aYPos)
		{
			GridReportItemArray items = aCell.GetAllItems();
			RotateAroundXAxis(items, aYPos);
		}

		/// <summary>
		/// Mirrors around the horizontal line at aYPos, the same way RotateAroundYAxis does along
		/// X.
		/// </summary>
		private void RotateAroundXAxis(GridReportItemArray items, float aYPos)
		{
			for (int i = 0; i < items.Count; i++)
			{
				GridReportItem item = items[i];
				RectangleF rect = item.OrgRectangle;
				rect.Y = 2*aYPos - rect.Bottom;
				item.OrgRectangle = rect;
			}
		}

		/// <summary>
		/// A cell-level item size wins when both of its dimensions are set. -1 marks an unset
		/// dimension, which is filled with the largest size among the item definitions under the
		/// cell. With no item definitions, the unset dimension stays -1.
		/// </summary>
		private Size GetCellItemSize(GridReportCellDef aCellDef)
		{
			Size ret = aCellDef.ItemSize;
			if (ret.Width != -1 && ret.Height != -1)
				return ret;

			Size maxSize = new Size(-1, -1);
			GridReportItemDefArray itemDefs = new GridReportItemDefArray();
			aCellDef.GetAllItems(itemDefs);
			// Removing the cell definition keeps it out of the maximum computed below.
			itemDefs.Remove(aCellDef);
			for (int i = 0; i < itemDefs.Count; i++)
			{
				Size sz = GetItemSize(itemDefs[i]);
				if (maxSize.Width == -1 || sz.Width > maxSize.Width)
				{
					maxSize.Width = sz.Width;
				}

				if (maxSize.Height == -1 || sz.Height > maxSize.Height)
				{
					maxSize.Height = sz.Height;
				}
			}

			if (ret.Width == -1)
			{
				ret.Width = maxSize.Width;
			}

			if (ret.Height == -1)
			{
				ret.Height = maxSize.Height;
			}

			return ret;
		}

		/// <summary>
		/// The item definition's size, with unset (-1) dimensions taken from GetDefItemSize.
		/// </summary>
		private Size GetItemSize(GridReportItemDef anItemDef)
		{
			Size ret = new Size(anItemDef.Width, anItemDef.Height);
			Size defSize = GetDefItemSize(anItemDef);
			if (ret.Width == -1)
			{
				ret.Width = defSize.Width;
			}

			if (ret.Height == -1)
			{
				ret.Height = defSize.Height;
			}

			return ret;
		}

		/// <summary>
		/// The report's default item size, overridden per dimension by the ItemInfos entry for the
		/// definition's class.
		/// </summary>
		private Size GetDefItemSize(GridReportItemDef anItemDef)
		{
			Size ret = defItemSize;
			GridReportItemDef itemInfo = reportDef.ItemInfos.FindByClassName(anItemDef.ClassName);
			if (itemInfo != null)
			{
				if (itemInfo.Width != -1)
				{
					ret.Width = itemInfo.Width;
				}

				if (itemInfo.Height != -1)
				{
					ret.Height = itemInfo.Height;
				}
			}

			return ret;
		}
		#endregion
		
        #region "Cluster layout support"

		/// <summary>
		/// Measures text on a measuring graphics that the finally block releases. Sizes are
		/// computed bottom-up, deepest level first, in two passes: the first sets content-based
		/// sizes, and the second adds padding, text, icon and indicator space and applies minimum
		/// sizes. Items are then placed top-down, because a child's position depends on its
		/// parent's rectangle.
		/// </summary>
		private void LayoutClusterCell(GridReportCell aCell)
		{
			ClusterLayoutInfo info = new ClusterLayoutInfo();
			info.Cell = aCell;
			info.MState = new AlfaDiagramDrawState(null, null, cntx.ModelSource.GuiScheme);
			info.MState.DefWinOrigin = new Point(0, 0);
			info.MState.DesignRenderType = AlfaDiagramDesignRenderType.ToImage;
			info.MState.SetInitialState();
			info.MGraphics = info.MState.GetMeasureGraphics();
			try
			{
				EnumerateClusterItems(aCell, info);
				for (int level = info.LevelDefs.Count - 1; level >= 0; level--)
				{
					SetPreliminaryLevelItemsSize(info, level);
				}

				for (int level = info.LevelDefs.Count - 1; level >= 0; level--)
				{
					SetLevelItemsSize(info, level);
				}

				LayoutClusterItems(aCell, info);
			}
			finally
			{
				info.MState.ReleaseMeasureGraphics();
			}
		}

		/// <summary>
		/// Places an item's children before recursing into them, because each child's content
		/// rectangle comes from its already placed OrgRectangle.
		/// </summary>
		private void LayoutClusterItems(GridReportItemBase anItem, ClusterLayoutInfo anInfo)
		{
			ClusterItemLayouter layouter = new ClusterItemLayouter(this);
			layouter.LayoutContent(anItem);
			for (int i = 0; i < anItem.Items.Count; i++)
			{
				GridReportItem subItem = anItem.Items[i];
				LayoutClusterItems(subItem, anInfo);
			}
		}

		/// <summary>
		/// Records the item's definition id under its level, adds the item to the list for that
		/// definition, and then walks its children; the cell itself is the first item visited.
		/// </summary>
		private void EnumerateClusterItems(GridReportItemBase anItem, ClusterLayoutInfo anInfo)
		{
			int level = anItem.Level;
			int defNum = anItem.BaseDef.NumId;
			AlfaIntArray levelDef = null;
			if (anInfo.LevelDefs.Count <= level)
			{
				levelDef = new AlfaIntArray();
				anInfo.LevelDefs.Add(levelDef);
			}
			else
			{
				levelDef = (AlfaIntArray)anInfo.LevelDefs[level];
			}

			levelDef.Adjoin(defNum);
			GridReportItemArray items = (GridReportItemArray)anInfo.DefItems[defNum];
			if (items == null)
			{
				items = new GridReportItemArray();
				anInfo.DefItems.Add(defNum, items);
			}

			items.Add(anItem);
			for (int i = 0; i < anItem.Items.Count; i++)
			{
				GridReportItem subItem = anItem.Items[i];
				EnumerateClusterItems(subItem, anInfo);
			}
		}


		/// <summary>
		/// At level 0, the cell's direct items are equalized and the cell gets its content size. At
		/// deeper levels, the children of all items built from one definition are equalized
		/// together using that definition's EqualWidth and EqualHeight flags, and then each of
		/// those items gets its content size.
		/// </summary>
		private void SetPreliminaryLevelItemsSize(ClusterLayoutInfo anInfo, int aLevel)
		{
			if (aLevel >= anInfo.LevelDefs.Count)
			{
				return;
			}

			AlfaIntArray defsForLevel = (AlfaIntArray)anInfo.LevelDefs[aLevel];
			for (int i = 0; i < defsForLevel.Count; i++)
			{
				int defID = defsForLevel[i];
				if (aLevel == 0)
				{
					GridReportItemBaseDef baseDef = anInfo.Cell.BaseDef;
					// Level 0 stands for the cell itself, whose direct items are equalized with
					// the cell definition's flags.
					anInfo.Cell.Items.SetItemsEqualOrgSize(baseDef.EqualWidth, baseDef.EqualHeight);
					SetContentOrgSize(anInfo.Cell, anInfo);
					continue;
				}

				GridReportItemArray defItems = (GridReportItemArray)anInfo.DefItems[defID];
				if ((defItems != null) && (defItems.Count != 0))
				{
					GridReportItemBaseDef itemDef = defItems[0].BaseDef;
					GridReportItemArray subItems = new GridReportItemArray(100);
					for (int j = 0; j < defItems.Count; j++)
					{
						GridReportItem defItem = defItems[j];
						for (int k = 0; k < defItem.Items.Count; k++)
						{
							subItems.Add(defItem.Items[k]);
						}
					}

					subItems.SetItemsEqualOrgSize(itemDef.EqualWidth, itemDef.EqualHeight);
					for (int j = 0; j < defItems.Count; j++)
					{
						GridReportItem defItem = defItems[j];
						SetContentOrgSize(defItem, anInfo);
					}
				}
			}
		}

		/// <summary>
		/// The same walk as SetPreliminaryLevelItemsSize, except that items get their full sizes
		/// from SetFullSize and the cell from SetCellFullSize.
		/// </summary>
		private void SetLevelItemsSize(ClusterLayoutInfo anInfo, int aLevel)
		{
			if (aLevel >= anInfo.LevelDefs.Count)
			{
				return;
			}

			AlfaIntArray defsForLevel = (AlfaIntArray)anInfo.LevelDefs[aLevel];
			for (int i = 0; i < defsForLevel.Count; i++)
			{
				int defID = defsForLevel[i];
				if (aLevel == 0)
				{
					GridReportItemBaseDef baseDef = anInfo.Cell.BaseDef;
					anInfo.Cell.Items.SetItemsEqualOrgSize(baseDef.EqualWidth, baseDef.EqualHeight);
					SetCellFullSize(anInfo.Cell, anInfo);
					continue;
				}

				GridReportItemArray defItems = (GridReportItemArray)anInfo.DefItems[defID];
				if ((defItems != null) && (defItems.Count != 0))
				{
					GridReportItemBaseDef itemDef = defItems[0].BaseDef;
					GridReportItemArray subItems = new GridReportItemArray(100);
					for (int j = 0; j < defItems.Count; j++)
					{
						GridReportItem item = defItems[j];
						for (int k = 0; k < item.Items.Count; k++)
						{
							subItems.Add(item.Items[k]);
						}
					}

					subItems.SetItemsEqualOrgSize(itemDef.EqualWidth, itemDef.EqualHeight);
					for (int j = 0; j < defItems.Count; j++)
					{
						GridReportItem item = defItems[j];
						SetFullSize(item, anInfo);
					}
				}
			}
		}

		/// <summary>
		/// For items built from an item definition, the minimum size is the cell's ItemSize when
		/// both of its dimensions are set and the definition's own size otherwise. It is cached per
		/// class name, so definitions sharing a class share the first value computed. Other items,
		/// such as the cell, use the cell's ItemSize when both dimensions are positive and the
		/// report default otherwise.
		/// </summary>
		private Size GetClusterItemMinSize(GridReportItemBase anItem, ClusterLayoutInfo anInfo)
		{
			Size ret = defItemSize;
			if ((anItem.BaseDef != null) && (anItem.BaseDef is GridReportItemDef))
			{
				GridReportItemDef itemDef = (GridReportItemDef)anItem.BaseDef;
				if (anInfo.SizeHash[itemDef.ClassName] == null)
				{
					Size sz = anInfo.Cell.CellDef.ItemSize;
					if ((sz.Width == -1) || (sz.Height == -1))
					{
						sz = GetItemSize(itemDef);
					}

					ret = sz;
					anInfo.SizeHash[itemDef.ClassName] = sz;
				}
				else
				{
					ret = (Size)anInfo.SizeHash[itemDef.ClassName];
				}
			}
			else
			{
				Size sz = anInfo.Cell.CellDef.ItemSize;
				if ((sz.Width > 0) && (sz.Height > 0))
				{
					ret = sz;
				}
			}

			return ret;
		}

		/// <summary>
		/// A fixed ItemSize from the definition wins when both dimensions are positive; otherwise
		/// the item's origin size becomes the measured content size.
		/// </summary>
		private void SetContentOrgSize(GridReportItemBase anItem, ClusterLayoutInfo anInfo)
		{
			var itemLayouter = new ClusterItemLayouter(this);
			SizeF contentSize = itemLayouter.GetContentSize(anItem);
			anItem.ContentSize = contentSize;
			Size itemSize = anItem.BaseDef.ItemSize;
			if (itemSize.Width > 0 && itemSize.Height > 0)
			{
				anItem.SetOrgSize(itemSize);
				return;
			}

			anItem.SetOrgSize(anItem.ContentSize);
		}

		/// <summary>
		/// Computes an item's final origin size. It takes the larger of the content size and the
		/// first-pass size on each axis, adds padding, text height, icon width and indicator space,
		/// and then raises the result to the minimum size. For example, with a 40×15 minimum, 20×10
		/// content, padding of 2 on each side, text and a shown class icon: the size becomes 24×14
		/// and the text wraps at 34 (40 minus the icon's 6). A measured text height of 12 then
		/// gives 24×26, the icon adds 6 to the width for 30, and the minimum raises it to 40×26.
		/// </summary>
		private void SetFullSize(GridReportItemBase anItem, ClusterLayoutInfo anInfo)
		{
			var itemLayouter = new ClusterItemLayouter(this);
			SizeF contentSize = itemLayouter.GetContentSize(anItem);
			anItem.ContentSize = contentSize;
			Size itemSize = anItem.BaseDef.ItemSize;
			if (itemSize.Width > 0 && itemSize.Height > 0)
			{
				anItem.SetOrgSize(itemSize);
				return;
			}

			Size minSize = GetClusterItemMinSize(anItem, anInfo);
			SizeF orgSize = anItem.ContentSize;
			// After SetContentOrgSize, OrgSize holds either a fixed size or the first pass's size,
			// and the final size never goes below it.
			SizeF contentOrgSize = anItem.OrgSize;
			if (orgSize.Width < contentOrgSize.Width)
			{
				orgSize.Width = contentOrgSize.Width;
			}

			if (orgSize.Height < contentOrgSize.Height)
			{
				orgSize.Height = contentOrgSize.Height;
			}

			if (orgSize.Width > 0 && orgSize.Height > 0)
			{
				Rectangle pad = anItem.BaseDef.ItemPadding;
				orgSize.Width += pad.Left + pad.Right;
				orgSize.Height += pad.Top + pad.Bottom;
				// Only items with text get a text band: vertical text wraps at the height and
				// widens the item, and horizontal text wraps at the width and makes the item
				// taller.
				if (anItem.Image != "")
				{
					bool horText = false;
					int width = (int)orgSize.Width;
				    TextAttributes tattr = anItem.TextAttr;
					if (tattr != null)
					{
						if (tattr.Orientation == TextOrientation.BottomToTop || tattr.Orientation == TextOrientation.TopToBottom)
						{
							width = (int)orgSize.Height;
							if (width < 0)
							{
								width = 0;
							}

							horText = true;
						}
					}

					if (!horText)
					{
						int minWidth = minSize.Width;
						// The minimum wrap width is reduced by the icon and indicator widths added
						// below, so the text wraps at the width the minimum leaves for it.
						if (anItem.Picture != "" && anItem.BaseDef.ShowClassIcon)
						{
							minWidth -= defClassIconOffset;
						}

						if (!anItem.BaseDef.ShowMultipleIndicators
						    && anItem.IndicatorInfo != null && anItem.BaseDef.ShowIndicator)
						{
							minWidth -= defIndicatorOffset;
						}

                        if (width < minWidth)
                            width = minWidth;
                    }

                    var textHeight = CalculateTextHeight(anItem, anInfo, width);
					anItem.ImageHeight = textHeight.Height;
					if (horText)
					{
						orgSize.Width += textHeight.Height;
					}
					else
					{
						orgSize.Height += textHeight.Height;
					}
				}

				if (anItem.Picture != "" && anItem.BaseDef.ShowClassIcon)
				{
					orgSize.Width += defClassIconOffset;
				}

				// With multiple indicators, the item gets 6 units of extra height instead of
				// indicator width.
				if (!anItem.BaseDef.ShowMultipleIndicators)
				{
					if (anItem.IndicatorInfo != null && anItem.BaseDef.ShowIndicator)
					{
						orgSize.Width += defIndicatorOffset;
					}
				}
				else
				{
					orgSize.Height += 6f;
				}
			}

			if (orgSize.Width < minSize.Width)
			{
				orgSize.Width = minSize.Width;
			}

			if (orgSize.Height < minSize.Height)
			{
				orgSize.Height = minSize.Height;
			}

			anItem.SetOrgSize(orgSize);
		}

		/// <summary>
		/// The cell's counterpart of SetFullSize, without minimum size, icon or indicator space; an
		/// empty content size gets neither padding nor a text band.
		/// </summary>
		private void SetCellFullSize(GridReportCell aCell, ClusterLayoutInfo anInfo)
		{
			var itemLayouter = new ClusterItemLayouter(this);
			SizeF contentSize = itemLayouter.GetContentSize(aCell);
			aCell.ContentSize = contentSize;
			SizeF orgSize = contentSize;

			if (orgSize.Width > 0 && orgSize.Height > 0)
			{
				Rectangle pad = aCell.BaseDef.ItemPadding;
				orgSize.Width += pad.Left + pad.Right;
				orgSize.Height += pad.Top + pad.Bottom;
				if (aCell.Image != "")
				{
					bool horText = false;
					int width = (int)orgSize.Width;
				    TextAttributes tattr = aCell.TextAttr;
					if (tattr != null)
					{
						if (tattr.Orientation == TextOrientation.BottomToTop || tattr.Orientation == TextOrientation.TopToBottom)
						{
							width = (int)orgSize.Height;
							horText = true;
						}
					}

					Size textSize = CalculateTextHeight(aCell, anInfo, width);
					aCell.ImageHeight = textSize.Height;
					if (horText)
					{
						orgSize.Width += textSize.Height;
					}
					else
					{
						orgSize.Height += textSize.Height;
					}
				}
			}

			aCell.SetOrgSize(orgSize);
		}

		/// <summary>
		/// Computes an item's content area in origin coordinates: the rectangle minus the padding,
		/// minus the ImageHeight text band on the side given by text orientation and vertical
		/// alignment, minus the class icon width on the left and the indicator width on the right.
		/// For left-to-right text aligned at the top, the area moves down by ImageHeight. An
		/// alignment with no case here, such as Center, leaves the area unreduced by the text band.
		/// </summary>
		private RectangleF GetContentRectangle(GridReportItemBase anItem)
		{
			RectangleF contentRect = anItem.OrgRectangle;
			Rectangle itemPad = anItem.BaseDef.ItemPadding;
			contentRect.X += itemPad.Left;
			contentRect.Y += itemPad.Top;
			contentRect.Width -= itemPad.Left + itemPad.Right;
			contentRect.Height -= itemPad.Top + itemPad.Bottom;
			if (anItem.Image != "")
			{
			    VerAlignment vertAlign = VerAlignment.Top;
				TextOrientation textOrientation = TextOrientation.LeftToRight;
			    TextAttributes tattr = anItem.TextAttr;
				if (tattr != null)
				{
					vertAlign = tattr.VerAlign;
					textOrientation = tattr.Orientation;
				}

				switch (textOrientation)
				{
					case TextOrientation.LeftToRight:
						switch (vertAlign)
						{
							case VerAlignment.Top:
								contentRect.Y += anItem.ImageHeight;
								contentRect.Height -= anItem.ImageHeight;
								break;
							case VerAlignment.Bottom:
								contentRect.Height -= anItem.ImageHeight;
								break;
						}

						break;
					case TextOrientation.RotatedByAngle90:
						switch (vertAlign)
						{
							case VerAlignment.Top:
								contentRect.Height -= anItem.ImageHeight;
								break;
							case VerAlignment.Bottom:
								contentRect.Y += anItem.ImageHeight;
								contentRect.Height -= anItem.ImageHeight;
								break;
						}

						break;
					case TextOrientation.BottomToTop:
						switch (vertAlign)
						{
							case VerAlignment.Top:
								contentRect.X += anItem.ImageHeight;
								contentRect.Width -= anItem.ImageHeight;
								break;
							case VerAlignment.Bottom:
								contentRect.Width -= anItem.ImageHeight;
								break;
						}

						break;
					case TextOrientation.TopToBottom:
						switch (vertAlign)
						{
							case VerAlignment.Top:
								contentRect.Width -= anItem.ImageHeight;
								break;
							case VerAlignment.Bottom:
								contentRect.X += anItem.ImageHeight;
								contentRect.Width -= anItem.ImageHeight;
								break;
						}

						break;
				}
			}

			if (anItem.Picture != "" && anItem.BaseDef.ShowClassIcon)
			{
				contentRect.X += defClassIconOffset;
				contentRect.Width -= defClassIconOffset;
			}

			if (!anItem.BaseDef.ShowMultipleIndicators && anItem.IndicatorInfo != null && anItem.BaseDef.ShowIndicator)
			{
				contentRect.Width -= defIndicatorOffset;
			}

			return contentRect;
		}

		/// <summary>
		/// Measures the item's text with the font and string format of its text attributes, or of
		/// the default attributes when it has none, wrapped at aLogWidth converted to device units.
		/// The measured device size gets 1 more unit of height, is converted back to logical units
		/// and rounded up, and then gains 2 in each dimension.
		/// </summary>
		private Size CalculateTextHeight(GridReportItemBase anItem, ClusterLayoutInfo anInfo, int aLogWidth)
		{
            TextAttributes aTextAttr = anItem.TextAttr;
		    if (aTextAttr == null)
			{
				aTextAttr = GridReportItemBaseDef.DefTextAttr;
			}

			Font textFont = anInfo.MState.CreateFont(aTextAttr);
			StringFormat textFormat = anInfo.MState.CreateStringFormat(aTextAttr);
			int devWidth = anInfo.MState.ToDevXSize(aLogWidth);
			SizeF devTextSize = anInfo.MGraphics.MeasureString(anItem.Image, textFont, devWidth, textFormat);
			devTextSize.Height += 1;
			AlfaDSize logTextSize = anInfo.MState.ToLogSize(new AlfaDSize(devTextSize.Width, devTextSize.Height));
			Size ret = AlfaDSize.Ceiling(logTextSize);
            ret.Width += 2;
            ret.Height += 2;
			textFont.Dispose();
			textFormat.Dispose();
			return ret;
		}
		#endregion
		
        #endregion
		
        /// <summary>
        /// Uses a root list parsed from the text "SEMANTICCLASS" with a comma as separator.
        /// </summary>
        public static AlfaStrArray GetDescriptorClasses(AlfaModelSource ms)
		{
			AlfaStrArray rootClasses = new AlfaStrArray("SEMANTICCLASS", ',');
			return GetDescriptorClasses(ms, rootClasses);
		}

		/// <summary>
		/// Collects the names of the classes with a table among each root's children, once per
		/// name, plus "Class:Stereotype" names for classes with stereotypes, and sorts the result.
		/// For example, a class App with stereotypes Web and Batch adds "App", "App:Web" and
		/// "App:Batch". Unknown root names are skipped.
		/// </summary>
		public static AlfaStrArray GetDescriptorClasses(AlfaModelSource ms, AlfaStrArray rootClasses)
		{
            AlfaStrArray ret = new AlfaStrArray(100);
			Dictionary<string, string> cache = new Dictionary<string, string>();
			foreach (string clsNam in rootClasses)
			{
				AlfaClass cls = ms.FindClassByName(clsNam);
				if (cls != null)
				{
					AlfaClassArray classes = new AlfaClassArray(100);
					cls.GetAllChildren(classes);
					for (int i = 0;  i < classes.Count;  ++i)
					{
						AlfaClass ccls = classes[i];
						if (ccls.HasTable)
						{
							string fullName = ccls.Name;
							string v;
							// The cache makes sure each class name and its stereotype names are
							// added only once, even when several roots share children.
							if (!cache.TryGetValue(fullName, out v))
							{
								cache.Add(fullName, fullName);
								ret.Add(fullName);
								if (ccls.HasStereotypes)
								{
									for (int j = 0;  j < ccls.Stereotypes.Count;  ++j)
									{
										AlfaStereotype stereotype = ccls.Stereotypes[j];
										ret.Add(fullName + ":" + stereotype.Name);
									}
								}
							}
						}
					}
				}
			}

            // Sorted after collection, so the order of the result does not depend on the order of
            // the roots.
            ret.Sort();
			return ret;
		}
	}
}
