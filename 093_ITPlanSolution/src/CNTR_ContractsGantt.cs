/*
 * Builds a Gantt chart of contracts, their contract items and their deliverables, starting from a
 * contract group, a contract or a contract item. OnGetData queries the rows for the chosen scope
 * and adds a bar for each contract and item. CreateDeliverables then hangs each deliverable under
 * its owner as a milestone. The two status-color methods look up each status's release-status
 * background color and cache it by status name in two hash tables. OnGetData clears those tables
 * at the start and reads them at the end to build the legend, so the legend shows only statuses
 * that got a color during this build.
 */
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CNTR_ContractsGantt : ObjectsTimeSchedule
	{
		/// <summary>
		/// Used for empty statuses and for statuses with no release-status definition. It is never
		/// cached, so it never appears in the legend.
		/// </summary>
		private Color defaultStatusColor = Color.Blue;
		/// <summary>
		/// Maps status name to color for contracts and contract items. It is keyed by name only, so
		/// the first object that resolves a status name sets its color for the rest of the chart.
		/// </summary>
		private Hashtable contractStatusColorHash = new Hashtable();
		private Hashtable deliverableStatusColorHash = new Hashtable();

		public CNTR_ContractsGantt() : base()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationGanttDiagram anObject)
		{
			try
			{
				// Both caches are cleared so colors and legend entries from an earlier call do not
				// carry over.
				contractStatusColorHash.Clear();
				deliverableStatusColorHash.Clear();


				string step = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");

				// The diagram is reset before any query, so if the scope has no rows, no diagram
				// is left behind.
				anObject.GanttDiagram = null;
				ReadGanttContext(anObject);
				SetGanttButtonState(anObject);

				string className;

				className = Cntx.GetClassName(anObject.BaseReference);
				AlfaDataSet ds = null;
				switch (className)
				{
					case "ContractGroup":
						// LEFTJOIN keeps contracts without items. Grouping makes contracts the
						// level-0 rows, with their items as child rows.
						AlfaSql sql = new AlfaSql("Contract", "Contract.Name,Contract.StartDate,Contract.EndDate,Contract.Status,ContractItem.REFSTR,ContractItem.Name,ContractItem.StartDate,ContractItem.EndDate,ContractItem.Status", "Contract.Name,ContractItem.Name");
						sql.Join = "LEFTJOIN ContractItem ON ContractItem.Contract = Contract.REFSTR";
						sql.Where = "Contract.ContractGroups CONTAINSOR '" + anObject.BaseReference.ToRefString() + "'";
						ds = Cntx.GetDataSet(sql);
						ds.GroupByEx("Contract.Name", "ContractItem.REFSTR", "Contract", 0);
						break;
					case "Contract":
						sql = new AlfaSql("Contract", "Contract.Name,Contract.StartDate,Contract.EndDate,Contract.Status,ContractItem.REFSTR,ContractItem.Name,ContractItem.StartDate,ContractItem.EndDate,ContractItem.Status", "Contract.Name,ContractItem.Name");
						sql.Join = "LEFTJOIN ContractItem ON ContractItem.Contract = Contract.REFSTR";
						sql.Where = "Contract.REFSTR = '" + anObject.BaseReference.ToRefString() + "'";
						ds = Cntx.GetDataSet(sql);
						ds.GroupByEx("Contract.Name", "ContractItem.REFSTR", "Contract", 0);
						break;
					case "ContractItem":
						// A single item has no parent contract row, so its columns are renamed to
						// the Contract.* names the level-0 loop below reads.
						sql = new AlfaSql("ContractItem", "ContractItem.REFSTR,ContractItem.Name,ContractItem.StartDate,ContractItem.EndDate,ContractItem.Status", "ContractItem.Name");
						sql.SetVersion5();
						sql.Where = "ContractItem.REFSTR = '" + anObject.BaseReference.ToRefString() + "'";
						ds = Cntx.GetDataSet(sql);

						ds.RenameColumn("ContractItem.Name", "Contract.Name");
						ds.RenameColumn("ContractItem.StartDate", "Contract.StartDate");
						ds.RenameColumn("ContractItem.EndDate", "Contract.EndDate");
						ds.RenameColumn("ContractItem.Status", "Contract.Status");
						break;
				}

				// This also covers a base reference of any other class, since ds stays null then.
				if (AlfaDataSet.IsNullOrEmpty(ds))
					return;


				string diagramName = SolTr.Translate("Contracts/Items/Deliverables");
				SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, diagramName, step, AlfaGanttStyle.DetailedGantt);

				for (int i = 0; i < ds.Count; i++)
				{
					// Only level-0 rows are contracts, or the single item. Their items are read
					// from the row's child Rows.
					if (ds[i].Level == 0)
					{
						AlfaRefImage refImage = ds.GetRefImage(i, "Contract.Name");
						DateTime dateStart = ds.GetDate(i, "Contract.StartDate");
						DateTime dateEnd = ds.GetDate(i, "Contract.EndDate");
						string status = ds.GetString(i, "Contract.Status", false);
						Color color = GetContractStatusColor(refImage, status);

						AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(refImage, dateStart, dateEnd, color);

						objectColors.SetGanttRowStyle(row, refImage.Reference);

						// Deliverables are added right after the contract row, so they come before
						// its item rows.
						CreateDeliverables(row);

						if (!AlfaDataSetRowArray.IsNullOrEmpty(ds[i].Rows))
						{
							for (int j = 0; j < ds[i].Rows.Count; j++)
							{
								AlfaDataSetRow dataSetRow = ds[i].Rows[j];

								// Child rows are read by column index because they are separate
								// row objects. Their reference is the ContractItem.REFSTR grouped
								// in above.
								refImage = new AlfaRefImage(dataSetRow.Reference, dataSetRow.GetString(ds.GetColIndex("ContractItem.Name"), true));
								dateStart = dataSetRow.GetDate(ds.GetColIndex("ContractItem.StartDate"));
								dateEnd = dataSetRow.GetDate(ds.GetColIndex("ContractItem.EndDate"));
								status = dataSetRow.GetString(ds.GetColIndex("ContractItem.Status"), true);
								color = GetContractStatusColor(refImage, status);

								AlfaGanttDiagramRow childRow = row.CreateRow(refImage, dateStart, dateEnd, color);

								objectColors.SetGanttRowStyle(childRow, refImage.Reference);

								CreateDeliverables(childRow);
							}
						}
					}
				}

				anObject.GanttDiagram.CaptionWidth = 400;

				AdjustDiagramBeginEnd(anObject);

				// The sort, sort-by-date and enterprise-milestone flags are inherited from the
				// base class.
				if (bSortSchedule)
					GanttDiagramManager.SortSchedule(anObject.GanttDiagram, bSortByDate);

				if (bShowEnterpriseMilestones)
					CreateEnterpriseMilestones(anObject);

				// create legend
				AlfaPOLegend legend = CreateGanttLegend(anObject);
				// A new legend is created only when the base class returns none, so the status
				// groups always have somewhere to go.
				if (legend == null)
					legend = anObject.CreateLegend();

				if (contractStatusColorHash.Count > 0)
				{
					AlfaPOLegendGroup group = legend.CreateGroup(SolTr.Translate("Contract (Contract Item) Status"));
					group.Layout = AlfaPOLegendLayoutType.Horizontal;
					group.ColumnCount = 6;

					IDictionaryEnumerator customColorsEn = contractStatusColorHash.GetEnumerator();
					while (customColorsEn.MoveNext())
					{
						string name = Tr.TranslateMM((string)customColorsEn.Key);
						Color aColor = (System.Drawing.Color)customColorsEn.Value;
						group.CreateRectangle(name, aColor);
					}
				}

				if (deliverableStatusColorHash.Count > 0)
				{
					AlfaPOLegendGroup group = legend.CreateGroup(SolTr.Translate("Deliverable Status"));
					group.Layout = AlfaPOLegendLayoutType.Horizontal;
					group.ColumnCount = 6;

					IDictionaryEnumerator customColorsEn = deliverableStatusColorHash.GetEnumerator();
					while (customColorsEn.MoveNext())
					{
						string name = Tr.TranslateMM((string)customColorsEn.Key);
						Color aColor = (Color)customColorsEn.Value;
						group.CreateRectangle(name, aColor);
					}
				}
			}
			catch (Exception exception)
			{
				anObject.ErrorState.Set(exception, AppError.Error);
			}
		}

		private void CreateDeliverables(AlfaGanttDiagramRow aRow)
		{
			// Deliverables are matched by the row's own reference, so this works for both contract
			// rows and item rows.
			AlfaSql sql = new AlfaSql("ContractDeliverable", "Name,DeliveryDate,Status", "Name");
			sql.Where = "Contract = '" + aRow.RefImage.Reference + "'";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			if (AlfaDataSet.IsNullOrEmpty(ds))
				return;

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaRefImage refImage = ds.GetRefImage(i, "Name");
				string status = ds.GetString(i, "Status", false);
				DateTime date = ds.GetDate(i, "DeliveryDate");
				// A row is added even when there is no delivery date, so such deliverables still
				// appear in the chart without a milestone.
				AlfaGanttDiagramRow row = aRow.CreateRow(refImage);

				objectColors.SetGanttRowStyle(row, refImage.Reference);

				// DateTime.MinValue means no delivery date, so no milestone is drawn for that row.
				if (date != DateTime.MinValue)
				{
					AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme);
					item.RefImage = refImage;
					item.Begin = date;
					item.Color = GetDeliverableStatusColor(refImage.Reference, status);
					item.Caption = "D";
					item.ItemType = AlfaGanttItemType.Milestone;
					row.Items.Add(item);
				}
			}
		}

		private Color GetContractStatusColor(AlfaReference aRef, string aStatus)
		{
			// The cache is checked first. A miss loads the release-status definition of the given
			// object, finds the named status and stores its background color. For example, the
			// first "Active" lookup fetches and caches the color, and later "Active" lookups
			// return it from the cache.
			if (string.IsNullOrEmpty(aStatus))
				return defaultStatusColor;

			if (contractStatusColorHash.ContainsKey(aStatus))
				return (Color)contractStatusColorHash[aStatus];

			AlfaReleaseStatusDef releaseStatusDef = Cntx.ModelSource.ReleaseStatusManager.GetReleaseStatusDef(aRef);
			if (releaseStatusDef == null)
				return defaultStatusColor;

			AlfaReleaseStatus status = releaseStatusDef.Statuses.FindByName(aStatus);
			if (status == null)
				return defaultStatusColor;

			contractStatusColorHash[aStatus] = status.BgColor;
			return status.BgColor;
		}

		private Color GetDeliverableStatusColor(AlfaReference aRef, string aStatus)
		{
			// Works the same way as GetContractStatusColor but fills the deliverable cache, so
			// deliverables get their own legend group.
			if (string.IsNullOrEmpty(aStatus))
				return defaultStatusColor;

			if (deliverableStatusColorHash.ContainsKey(aStatus))
				return (Color)deliverableStatusColorHash[aStatus];

			AlfaReleaseStatusDef releaseStatusDef = Cntx.ModelSource.ReleaseStatusManager.GetReleaseStatusDef(aRef);
			if (releaseStatusDef == null)
				return defaultStatusColor;

			AlfaReleaseStatus status = releaseStatusDef.Statuses.FindByName(aStatus);
			if (status == null)
				return defaultStatusColor;

			deliverableStatusColorHash[aStatus] = status.BgColor;
			return status.BgColor;
		}
	}
}
