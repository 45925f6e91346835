/*
 * Converts dataset presentation models into DevExtreme TreeList client models. It produces the
 * full control configuration with columns and options, data-only row collections for loads and
 * updates, and smaller responses for save validation, expanded rows, selector values and inline
 * chooser editors. Each full or data conversion first rewrites a Base64 upload icon to a URL. It
 * then creates a fresh ModelBuilder, which flattens the leaf columns, runs BuildPrerequisites to
 * add the service columns, and builds either the complete HierarchyDataSetClientModel or just the
 * converted rows. Cell templates, icons and level headers are rendered to HTML on the server
 * through the view renderer.
 */
using TalleRia.Factories;
using TalleRia.Models;
using TalleRia.Models.ClientContentModels;
using TalleRia.Support;
using MibeNor.Model.Configuration;
using MibeNor.Model.Configuration.DataSetConfiguration;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response.AlfaControlModels.Dataset;
using MibeNor.Model.Response.AlfaControlModels.ExactStyle;
using MibeNor.Model.Response.AlfaControlModels.InplaceEditing;
using MibeNor.Model.Response.AlfaControlModels.ValueControl;
using TalleRia.Models.ClientContentModels.DxTreeList;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Dataset;
using System.Globalization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;
using DevExtreme.AspNet.Mvc;
using TalleRia.Models.ClientContentModels.DxCommon;
using TalleRia.Models.PresentationObjectsClientModels;

namespace TalleRia.PresentationResponseConverters.PresentationObjectsModelsConverters
{

	/// <summary>
	/// Holds only the injected services and static lookup tables; everything that changes during a
	/// conversion lives in the nested ModelBuilder, which each conversion creates anew.
	/// </summary>
	public class HierarchyDataSetModelConverter
	{
		private readonly ViewToStringRenderer _viewRenderer;
		private readonly IUrlHelper _urlHelper;
		private readonly ControlViewNameFactory _controlViewNameFactory;
		private readonly IControllersAndActionsNamesProvider _controllerNamesProvider;
		private readonly ValueFieldConverterHelper _valueFieldConverterHelper;
		private readonly ClientServerExchangeCommonModel _clientServerExchangeCommonModel;
		private readonly IIconSourceUrlProvider _iconSourceUrlProvider;

		/// <summary>
		/// Maps selection mode enum names to the lower-case strings the client selection option
		/// takes; BuildDataSetClientModel compares poModel.SelectionMode with the "multiple" entry
		/// to decide whether select-all is offered.
		/// </summary>
		private static readonly Dictionary<string, string> _selectionModesMap = new Dictionary<string, string>
		{
			{nameof(DataSetSelectionModes.None), "none"},
			{nameof(DataSetSelectionModes.Single), "single"},
			{nameof(DataSetSelectionModes.Multiple), "multiple"},
		};

		/// <summary>
		/// Header CSS classes per alignment; GetHeaderCssClass returns null for any alignment not
		/// listed here, so such a header gets no alignment class.
		/// </summary>
		private static readonly Dictionary<HorizontalAlignmentStyle, string> _horAlignmentStyleToCssClassMap = new Dictionary<HorizontalAlignmentStyle, string>
		{
			{HorizontalAlignmentStyle.Left, "dxTreeList-column-header-start-alignment"},
			{HorizontalAlignmentStyle.Right, "dxTreeList-column-header-end-alignment"},
			{HorizontalAlignmentStyle.Center, "dxTreeList-column-header-center-alignment"},
		};

		private static readonly Dictionary<HorizontalAlignmentStyle, HorizontalAlignment> _horAlignmentStyleToClientStyle = new Dictionary<HorizontalAlignmentStyle, HorizontalAlignment>
		{
			{HorizontalAlignmentStyle.Left, HorizontalAlignment.Left},
			{HorizontalAlignmentStyle.Right, HorizontalAlignment.Right},
			{HorizontalAlignmentStyle.Center, HorizontalAlignment.Center},
		};

		/// <summary>
		/// Chooser item keys are one-based: ConvertInlineEditorCommandResponse builds them as index
		/// + 1, and the full model passes this same value to the client as
		/// DropBoxItemIdToIndexOffset under the name indexToItemIdOffset.
		/// </summary>
		private const int IndexToItemIdOffset = 1;
		/// <summary>
		/// Partial view names resolved through GetViewPath and rendered to HTML strings for cell
		/// templates, level headers, edit icons and the reference image cell.
		/// </summary>
		private const string GenericCellTemplateView = "HierarchyDatasetCellTemplateView";
		private const string DatasetLevelsCellContent = "DatasetLevelsCellContent";
		private const string DDEditIconTemplateView = "HierarchyDSDDEditIconTemplateView";
		private const string SelectorEditTemplateView = "HierarchyDSSelectorEditTemplateView";
		private const string DataSetImageView = "DataSetImageView";

		private const string MultiLevelDataSetDetailTemplateViewName = "MultiLevelDataSetDetailTemplate";

		/// <summary>
		/// Row key property shared by the on-demand data source Key and the TreeList KeyExpr, so
		/// both identify rows by the same field.
		/// </summary>
		private const string AlfaDataSetKeyPropertyName = "rowId";


		/// <summary>
		/// View model for the generic cell template, giving the view both the whole dataset model
		/// and the single cell being rendered.
		/// </summary>
		public record CellRenderingModel(PresentationDatasetModel poModel, DatasetCellModel cell);

		/// <summary>
		/// Binding for the child-level detail template; the view receives the marker value and
		/// attribute name, and the same pair is used to build ChildElementSelector.
		/// </summary>
		public record MultiLevelDataSetDetailTemplateDataModel(string LevelMarkerValue, string AttributeName = "data-dataset-level-marker");

		public HierarchyDataSetModelConverter(ViewToStringRenderer viewRenderer,
			IUrlHelper urlHelper,
			ControlViewNameFactory controlViewNameFactory,
			IControllersAndActionsNamesProvider controllerNamesProvider,
			ValueFieldConverterHelper valueFieldConverterHelper,
			ClientServerExchangeCommonModel clientServerExchangeCommonModel,
			IIconSourceUrlProvider iconSourceUrlProvider)
		{
			_viewRenderer = viewRenderer;
			_urlHelper = urlHelper;
			_controlViewNameFactory = controlViewNameFactory;
			_controllerNamesProvider = controllerNamesProvider;
			_valueFieldConverterHelper = valueFieldConverterHelper;
			_clientServerExchangeCommonModel = clientServerExchangeCommonModel;
			_iconSourceUrlProvider = iconSourceUrlProvider;
		}


		/// <summary>
		/// Wraps the full conversion in an async sequence that always yields exactly one model.
		/// </summary>
		public async IAsyncEnumerable<AlfaControlClientModelBase?> Convert(PresentationDatasetModel poModel)
		{
			yield return await ConvertImpl(poModel);
		}


		/// <summary>
		/// Data-only conversion for a load request: rows are converted without the update flag,
		/// then the total count, group count and summary are copied from the request model. Throws
		/// ArgumentNullException when DsModel is null.
		/// </summary>
		public async Task<DataSetDataResponseClientModel> ConvertData(
			DataSetDataResponsePresentationModel poModel)
		{
			ArgumentNullException.ThrowIfNull(poModel.DsModel);
			var clientModel = await ConvertDataImpl(poModel.DsModel, false);
			clientModel.TotalCount = poModel.TotalCount;
			clientModel.GroupCount = poModel.GroupCount;
			clientModel.Summary = poModel.Summary;
			var resp = new DataSetDataResponseClientModel
			{
				Content = clientModel,
				Sender = poModel.DsModel.Id
			};
			return resp;
		}

		/// <summary>
		/// Converts the saved dataset's rows with the update flag set, so each FillValueClientModel
		/// call is told this is a data update, but sends only the first converted row as content,
		/// or null when there are none.
		/// </summary>
		public async Task ConvertDataUpdateResult(DatasetDataSavingResultModel poModel, AlfaResponseClientModel resp)
		{
			var dsModel = poModel.DatasetModel;
			ArgumentNullException.ThrowIfNull(dsModel);

			var clientModel = await ConvertDataImpl(dsModel, true);

			string sender = dsModel.Id;
			var dataRespModel = new DataSetUpdateResponseClientModel
			{
				Content = clientModel.Data.FirstOrDefault(),
				Sender = sender
			};
			resp.AddControlData(dataRespModel);
			// Only an explicit true triggers this; null counts as false. A control-update-push
			// script with the refresh operation is then added to the same response after the row
			// data, with the dataset id as sender.
			if (poModel.ReloadAll == true)
			{
				DataSetPushUpdate? push = new DataSetPushUpdate();
				push.Sender = sender;
				push.Operation = _clientServerExchangeCommonModel.DataSetConstants.DataSetPushOperationRefresh;
				resp.AddScript(new AlfaScriptBlockClientModel()
				{
					content = push,
					scriptType = "control-update-push"
				});
			}

		}

		/// <summary>
		/// Builds the item list for an inline chooser editor; a null editor throws
		/// InvalidOperationException and any other editor type throws NotImplementedException.
		/// </summary>
		public Models.ClientContentModels.DxDataGrid.AlfaEditableDataSetCellDataClientModel ConvertInlineEditorCommandResponse(
			InplaceEditFieldEditorCommandResponseModel model)
		{
			var cell = model.Editor ?? throw new InvalidOperationException("Cell cannot be null in the response converter.");
			switch (cell)
			{
				case InplaceEditFieldChooserModel chooser:
				{
					// Keys are one-based positions as invariant strings: items ["A","B"] give keys
					// "1" and "2". Hints are read by the same index, so a Hints array shorter than
					// Items makes the lookup throw ArgumentOutOfRangeException.
					var list = (chooser.Items ?? Enumerable.Empty<string>()).Select((item, index) => new DxListItemClientModel
					{
						Key = (index + 1).ToString(CultureInfo.InvariantCulture),
						Value = item,
						Hint = chooser?.Hints?[index]
					}).ToArray();

					// SelectedIndices are zero-based positions into the list, not the one-based
					// keys: index 1 marks the item with key "2". An index outside the list throws
					// IndexOutOfRangeException.
					if (chooser.SelectedIndices != null)
						foreach (var i in chooser.SelectedIndices)
							list[i].Selected = true;

					return new Models.ClientContentModels.DxDataGrid.AlfaEditableDataSetCellDataClientModel { Content = list, Sender = model.ID ?? string.Empty};
				}
				default:
					throw new NotImplementedException("Client converter for dataset cell " + cell.GetType().FullName + " is not implemented.");
			}

		}

		/// <summary>
		/// A valid save returns the whole rebuilt dataset model as content; an invalid one returns
		/// only the validation message, with no model.
		/// </summary>
		public async Task<ControlDataBaseClientModel> ConvertDataSavingResult(DatasetDataSavingResultModel presModel)
		 {
			var sender = presModel.Id ?? string.Empty;
			if (presModel.IsValid)
			{
				var retModel = new DataSetValidationResponseClientModel
				{
					Sender = sender,
					IsValid = true,
					Content = await ConvertImpl(presModel.DatasetModel)
				};
				return retModel;
			}

			var validationModel = new ValidationResponseClientModel
			{
				IsValid = false,
				ValidationMessage = presModel.ValidationErrorMessage,
				Sender = sender
			};
			return validationModel;
		}

		
		/// <summary>
		/// A null expanded-row list becomes an empty array, so the client model always carries an
		/// array; Task.FromResult only wraps the synchronous result.
		/// </summary>
		public async Task<HierarchyDatasetExpandedRowsInfoClientModel> ConvertExpandedRowsInfo(DatasetExpandedRowsInfoModel presModel)
		{
			var sender = presModel.Id ?? string.Empty;
			var retModel = new HierarchyDatasetExpandedRowsInfoClientModel
			{
				Sender = sender,
				ExpandedRowIDs = presModel.ExpandedRowIDs?.ToArray() ?? Array.Empty<string>()
			};
			return await Task.FromResult(retModel);
		}
		
		/// <summary>
		/// Both the selector values and the Id are required and throw ArgumentNullException when
		/// null; each value is reduced to its key and count.
		/// </summary>
		public async Task<SelectorValuesClientResponseModel> ConvertSelectorValuesResponse(
			SelectorValuesResponsePresentationModel prModel)
		{
			ArgumentNullException.ThrowIfNull(prModel.SelectorValues, nameof(prModel.SelectorValues));
			ArgumentNullException.ThrowIfNull(prModel.Id, nameof(prModel.Id));
			var sender = prModel.Id;

			var retValueModel = new SelectorValuesClientResponseModel
			{
				Sender = sender,
				Content = new SelectorValuesClientModel
				{
					Data = prModel.SelectorValues
						.Select(sv => new SelectorValueClientItem
						{
							Key = sv.Key,
							Count = sv.Count,
						})
						.ToArray()
				}
			};
			return await Task.FromResult(retValueModel);
		}

		
		/// <summary>
		/// Child-level load: the nested dataset is fully converted and sent with the converted
		/// model's own presentation object id as sender.
		/// </summary>
		public async Task<LevelDatasetClientModel> ConvertLevelClientDataAsync(DatasetLevelResponseModel levelPoModel)
		{
			var model = await ConvertImpl(levelPoModel.DatasetModel);
			return new LevelDatasetClientModel
			{
				Sender = model.PresentationObjectId,
				Content = model,
			};
		}

		/// <summary>
		/// The Base64 upload icon is replaced in the presentation model itself before building, so
		/// FillValueClientModel, which receives poModel.UploadFileIcon, sees the URL form.
		/// </summary>
		private async Task<HierarchyDataSetClientModel> ConvertImpl(PresentationDatasetModel poModel)
		{
			if (poModel.UploadFileIcon != null && poModel.UploadFileIcon.IconSourceType is IconModel.IconSourceTypes.Base64Icon)
			{
				poModel.UploadFileIcon.IconSource = _iconSourceUrlProvider.GetIconSourceUrl(poModel.UploadFileIcon.IconSource);
			}

			var mb = new ModelBuilder(poModel, this, false);
			// BuildPrerequisites must run before BuildDataSetClientModel, because it fills the
			// service column list, the level header template and the level selector that the full
			// model reads.
			await mb.BuildPrerequisites();
			var model = await mb.BuildDataSetClientModel();
			// Common view-control properties from the presentation model are applied after the
			// TreeList-specific build.
			AlfaViewControlResponseCommonConverter.SetCommonProps(model, poModel);
			return model;
		}

		/// <summary>
		/// Uses the same icon rewrite and prerequisite step as ConvertImpl, but builds only rows;
		/// bDataUpdate is passed down to every cell's FillValueClientModel call.
		/// </summary>
		private async Task<DxTreeListDataCollectionClientModel> ConvertDataImpl(PresentationDatasetModel poModel, bool bDataUpdate)
		{
			if (poModel.UploadFileIcon != null && poModel.UploadFileIcon.IconSourceType is IconModel.IconSourceTypes.Base64Icon)
			{
				poModel.UploadFileIcon.IconSource = _iconSourceUrlProvider.GetIconSourceUrl(poModel.UploadFileIcon.IconSource);
			}
			
			var mb = new ModelBuilder(poModel, this, bDataUpdate);
			await mb.BuildPrerequisites();
			var model = await mb.BuildDataOnlyClientModel();

			return model;
		}


		/// <summary>
		/// Builder for one conversion. It captures the presentation model, flattens its leaf
		/// columns and accumulates the service columns and the running first-column offset.
		/// </summary>
		class ModelBuilder
		{
			private readonly PresentationDatasetModel poModel;
			private readonly HierarchyDataSetModelConverter parent;
			private readonly bool _isDataUpdateModel;
			/// <summary>
			/// True only when configuration options exist and their default data mode is OnDemand;
			/// the full model then gets a remote data source instead of embedded rows.
			/// </summary>
			private readonly bool _isDataOnDemand;

			private readonly string rowNumberingColumnName;
			/// <summary>
			/// Leaf columns by ID; every cell's ColumnID must be a key here.
			/// </summary>
			private readonly Dictionary<string, DatasetColumnModel> endColumns;
			private readonly List<DxTreeListColumnClientModel> columns = new(); //Generated client model columns + service columns
			private string? levelSelector;
			/// <summary>
			/// Running visible index for service columns, incremented as each one is added.
			/// </summary>
			private int firstColumnOffset;
			private string levelHeadTemplate = string.Empty;


			private record RowConversionRecord(string? parentRowId, IEnumerator<DatasetRowModel> rows);


			internal ModelBuilder(PresentationDatasetModel poModel, HierarchyDataSetModelConverter parent, bool bDataUpdateModel)
			{
				this.poModel = poModel;
				this.parent = parent;
				_isDataUpdateModel = bDataUpdateModel;
				// ToDictionary throws ArgumentException when two leaf columns share an ID. A null
				// RowNumberingColumnName becomes an empty string, which is then the row-number key
				// in each converted row.
				this.endColumns = EnumerateEndColumns(poModel.Columns).ToDictionary(col => col.ID, col => col);
				this.rowNumberingColumnName = poModel.RowNumberingColumnName ?? string.Empty;
				_isDataOnDemand = poModel.ConfigurationOptions?.DefaultDataProvidingMode == DataFeedMode.OnDemand;
			}

			/// <summary>
			/// Walks depth-first, left to right, and yields only columns without child columns: for
			/// A(B, C), D the result is B, C, D. Group headers never appear, so cells can only
			/// target leaf columns.
			/// </summary>
			private IEnumerable<DatasetColumnModel> EnumerateEndColumns(
				IEnumerable<DatasetColumnModel> columns)
			{
				foreach (var col in columns)
				{
					if (col.Columns == null || !col.Columns.Any())
						yield return col;
					else
						foreach (var c in EnumerateEndColumns(col.Columns))
							yield return c;
				}
			}

			/// <summary>
			/// Null, empty, "Transparent" and "Empty" all count as no color; the comparison is
			/// case-sensitive.
			/// </summary>
			private static bool IsColorEmpty(string? aColor)
			{
				if (String.IsNullOrEmpty(aColor) || aColor == "Transparent" || aColor == "Empty")
				{
					return true;
				}

				return false;
			}


			/// <summary>
			/// Indexing these maps with a value that has no entry throws KeyNotFoundException, so
			/// BuildDataSetClientModel supplies a default before each lookup.
			/// </summary>
			private static Dictionary<DataScrollingMode, DxTreeListScrollMode> _scrollingModesMap = new Dictionary<DataScrollingMode, DxTreeListScrollMode>
			{
				{DataScrollingMode.Standard, DxTreeListScrollMode.standard},
				{DataScrollingMode.Virtual, DxTreeListScrollMode.@virtual},
				{DataScrollingMode.Infinite, DxTreeListScrollMode.infinite},
			};

			private static Dictionary<RowRenderingMode, DxTreeListDataRenderMode> _rowRenderingModesMap = new Dictionary<RowRenderingMode, DxTreeListDataRenderMode>
			{
				{RowRenderingMode.Standard, DxTreeListDataRenderMode.standard},
				{RowRenderingMode.Virtual, DxTreeListDataRenderMode.@virtual},
			};

			/// <summary>
			/// Builds one client cell: value, editor and ids come from FillValueClientModel, then
			/// row locking, the data-quality tooltip, change behavior and rendered templates are
			/// layered on top.
			/// </summary>
			private async Task<DxTreeListDataItemClientModel> CreateItem(DatasetRowModel row, DatasetCellModel cell)
			{
				// Throws KeyNotFoundException when the cell names a group column or an unknown ID.
				var column = endColumns[cell.ColumnID];

				// Ids are plain concatenations: row "r1" and column "c2" give cell id "r1c2_cell",
				// clear-all id "clearAll_r1_c2" and, for dataset "ds", drop-down box id
				// "ds_r1_c2".
				var item = new DxTreeListDataItemClientModel
				{
					CellId = row.RowId + cell.ColumnID + "_cell",
					IsEditable = cell.IsEditable,
					Hint = cell.Hint,
				};

				await this.parent._valueFieldConverterHelper.FillValueClientModel(
				    cell,
				    item,
				    poModel.UploadFileIcon,
				    column.UploadRestrictions,
				    searchSenderId: poModel.Id,
				    searchServerEventName: poModel.EditSearchServerEventName,
				    clearAllId: "clearAll_" + row.RowId + "_" + cell.ColumnID ,
				    ddBoxId: poModel.Id + "_" + row.RowId + "_" + cell.ColumnID,
				    valuePlaceholer: item.Placeholder, // If it is defined, it will be overwritten, if not - it will be loaded from Model.Texts
				    poModel.Texts,
				    column.IsTextArea == true,
				    column.IsPicture == true,
				    column.IsSwitch == true,
				    column.IsUrl == true,
				    poModel.CheckedIcon,
				    column.DataType,
				    _isDataUpdateModel);

				// A locked row overrides the editable flag after the value fill and also changes
				// the cell model itself, so the range template check below and the template
				// rendering both see the cell as read-only.
				if (row.CanEditInstance == false)
				{
					cell.IsEditable = false;
					item.IsEditable = false;
				}

				if (cell.DataQualityViolation != null)
				{
					item.DataQualityCellHighlightColor = cell.DataQualityViolation.HighlightColor;
					item.DataQualityCellTooltipColor = cell.DataQualityViolation.TooltipColor;
					item.DataQualityResolutionsText = cell.DataQualityViolation.ViolatedRulesFormattedText;

					// Tooltip ids derive from the cell id, e.g. "r1c2_cell_tooltip" and
					// "r1c2_cell_tooltip_wrapper", and the tooltip targets "#r1c2_cell", so the
					// cell id has to work inside a CSS id selector.
					item.TooltipId = item.CellId + "_tooltip";
					item.TooltipWrapperId = item.CellId + "_tooltip_wrapper";
					item.TooltipOptions = new DxTooltipClientModel()
					{
						Target = "#" + item.CellId,
						ShowEvent = "mouseenter",
						HideEvent = "mouseleave",
						Position = "top",
						Width = "168px",
						WrapperAttr = new Dictionary<string, string>() {{ "id", item.TooltipWrapperId }}
					};
				}

				// Exact, case-sensitive strings; any other value leaves both submit flags unset,
				// and at most one of them is set.
				if (cell.OnChangeBehavior == "SubmitDataSet")
				{
					item.OnChangeSubmitAll = true;
				}
				else if (cell.OnChangeBehavior == "TriggerValueChanged")
				{
					item.OnChangeSubmitRow = true;
				}

				// Inline editors and navigation editor
				if (cell.MayHaveIcon == true || cell.UnableToUpdateData == true)
				{
					// Cells that may show an icon or cannot update data get the generic
					// server-rendered template; they count as navigation cells only when they also
					// carry at least one reference URL.
					item.CellTemplate = await this.parent._viewRenderer.RenderAsync(
						parent._valueFieldConverterHelper.GetViewPath(GenericCellTemplateView),
						new CellRenderingModel(poModel: poModel, cell: cell),
						partial: true);
					if (cell.RefUrls != null && cell.RefUrls.Length > 0)
						item.IsNavigationItem = true;
				}

				if (cell.IsIndicator == true)
				{
					item.IsIndicator = true;
					item.UseTextForDisplay = cell.UseTextForDisplay;
					item.Text = string.IsNullOrWhiteSpace(cell.Text) ? null : cell.Text;
				}

				if (cell.IsRange == true)
				{
					// Editable range cells also get the generic template; when the icon branch
					// above already rendered it, the same view is rendered again with the same
					// model.
					if (cell.IsEditable == true)
					{
						item.CellTemplate = await this.parent._viewRenderer.RenderAsync(
							parent._valueFieldConverterHelper.GetViewPath(GenericCellTemplateView),
							new CellRenderingModel(poModel: poModel, cell: cell),
							partial: true);
					}
				}

				return item;

			}

			private async Task<DxTreeListDataClientModel> ConvertOneRow(DatasetRowModel row)
			{
				// IsSelected is set only for on-demand data, and then only to true; in every other
				// case it stays null.
				var clientRow = new DxTreeListDataClientModel
				{
					RowId = row.RowId,
					Level = row.Level,
					ParentId = row.ParentRowId,
					CanNavigate = row.CanNavigate,
					HasSubRows = row.HasChildren == true,
					IsSelectable = row.IsSelectable,
					IsSelected = _isDataOnDemand && row.IsSelected == true ? true : null,
					HasHierarchicalSubLevels = row.HasHierarchicalSubLevels == true
				};

				// A missing CanEditInstance counts as editable; only an explicit false locks the
				// synthesized image cell.
				var isRowEditable = row.CanEditInstance ?? true;

				foreach (var cell in row.Cells)
				{
					// The secondary icon path is rewritten to a URL in the cell model before
					// CreateItem reads the cell.
					cell.SecondaryIconPath = parent._iconSourceUrlProvider.GetIconSourceUrl(cell.SecondaryIconPath);

					var item = await CreateItem(row, cell);

					clientRow.Add(cell.ColumnID ?? throw new InvalidOperationException("Column ID is null while creating a data cell."), item);
				}

				if (poModel.ShowRefImageColumn)
				{
					// The reference image has no cell in the row data, so one is synthesized from
					// RefImagePicture and RefImageString, rendered through DataSetImageView and
					// stored under the object navigation column ID, which BuildServiceColumns uses
					// as that column's DataField.
					var imageCell = new DatasetCellModel
					{
						BgColor = "Transparent",
						ColumnID = poModel.ObjectNavigationColumnID,
						IconPath = parent._iconSourceUrlProvider.GetIconSourceUrl(row.RefImagePicture),
						IconPosition = HorizontalAlignmentStyle.Left,
						MayHaveIcon = true,
						Text = row.RefImageString,
						TextHorizontalAlignment = HorizontalAlignmentStyle.Left,
						Value = row.RefImageString,
						UseTextForDisplay = false,
						InEditableDisplayText = poModel.InEditableDisplayText
					};

					if (!isRowEditable)
						imageCell.IsLocked = true;

					// The image cell id is the row id plus "cobject_cell"; an empty or blank
					// reference string gives a null value.
					var imageItem = new DxTreeListDataItemClientModel()
					{
						CellId     = row.RowId + "cobject_cell",
						CellTemplate = await this.parent._viewRenderer.RenderAsync(
							parent._valueFieldConverterHelper.GetViewPath(DataSetImageView),
							imageCell,
							partial: true),
						IsEditable = false,
						Value      = string.IsNullOrWhiteSpace(row.RefImageString) ? null : row.RefImageString,
					};

					clientRow.Add(poModel.ObjectNavigationColumnID, imageItem);
				}

				if (poModel.ShowRowNumbers)
				{
					// Row numbers go under rowNumberingColumnName, the same name the row-number
					// service column uses as DataField.
					clientRow.Add(rowNumberingColumnName, row.SequentialRowNumber);
				}

				return clientRow;
			}

			/// <summary>
			/// Rows are converted one after another, each awaited before the next, so the output
			/// order equals the input order.
			/// </summary>
			private async IAsyncEnumerable<DxTreeListDataClientModel> ConvertRows(IEnumerable<DatasetRowModel> rows)
			{
				foreach (var row in rows)
				{
					yield return await ConvertOneRow(row);
				}
			}

			private string GetHeaderCssClass(HorizontalAlignmentStyle halst)
			{
				if (!_horAlignmentStyleToCssClassMap.TryGetValue(halst, out var cssClass))
					return null;
				return cssClass;
			}

			/// <summary>
			/// Maps one configuration column and recurses for grouped columns; Select(CreateColumn)
			/// binds to the overload that also passes each child's position.
			/// </summary>
			private DxTreeListColumnClientModel CreateColumn(DatasetColumnModel col, int index)
			{
				// Caption alignment wins and text alignment is the fallback; with neither set, the
				// header gets no alignment class.
				var headerAlign = col.CaptionHorizontalAlignment ?? col.TextHorizontalAlignment;
				var cssHeaderClass = headerAlign.HasValue
					? GetHeaderCssClass(headerAlign.Value)
					: null;

				DxTreeListColumnLookupClientModel? lookup = null;

				// Range lookups prefer key-value pairs, sent as {id, value} objects with matching
				// display and value expressions. A plain value list is used only when there are no
				// pairs and it is non-empty; otherwise no lookup is set.
				if (col.IsRange == true)
				{
					if (col.RangeKeyValues != null)
					{
						lookup = new DxTreeListColumnLookupClientModel
						{
							DataSource = col.RangeKeyValues.Select(kvp => new { id = kvp.Key, value = kvp.Value }),
							DisplayExpr = "value",
							ValueExpr = "id",
						};
					}
					else if(col.RangeValues is {Length: > 0})
					{
						lookup = new DxTreeListColumnLookupClientModel
						{
							DataSource = col.RangeValues,
						};
					}
				}

				var mclCol = new DxTreeListColumnClientModel
				{
					Caption = col.Caption,
					Name = col.ID,
					IsPictureColumn = col.IsPicture,
					IsUrl = col.IsUrl,
					IsUnknown = col.IsUnknown,
					Visible = col.Visible,
					Hint = col.Hint,
					HeaderCssClass = cssHeaderClass,
					Lookup = lookup,
				};

				// Group columns carry only their children; sizing, data type, editing and filter
				// settings apply to leaf columns alone.
				if (col.Columns != null && col.Columns.Any())
				{
					mclCol.Columns = col.Columns.Select(CreateColumn).ToArray();
				}
				else
				{
					mclCol.MinWidth = 100;


					var dataType = parent._valueFieldConverterHelper.ConvertDataTypeAndFormat(
						col.DataType,
						col.DateTimeFormat);
					mclCol.DataType = dataType.Item1;
					mclCol.Format = dataType.Item2;
					// Editing is set to true only for editable columns and left null otherwise.
					mclCol.AllowEditing = col.IsEditable == true ? true : null;
					mclCol.AllowFiltering = true;
					mclCol.AllowFixing = true;
					mclCol.AllowHiding = true;
					mclCol.AllowReordering = false;
					mclCol.AllowResizing = true;
					mclCol.AllowSorting = true;
					// An exact match on "String" adds a contains-mode search to the header filter.
					if (col.DataType == "String")
					{
						mclCol.HeaderFilter = new DxTreeListColumnHeaderFilterClientModel
						{
							Search = new DxTreeListColumnHeaderFilterSearchClientModel
							{
								Enabled = true,
								Mode = DxTreeListHeaderFilterSearchMode.contains
							}
						};
					}


					// In inline-edit mode, Boolean columns do not keep their editor shown
					// permanently.
					if (poModel.InlineEdit && mclCol.DataType != null && col.DataType.Equals("Boolean"))
					{
						mclCol.ShowEditorAlways = false;
					}

					if (col.OnChangeBehavior == "SubmitDataSet")
					{
						mclCol.OnChangeSubmitAll = true;
					}
					else if (col.OnChangeBehavior == "TriggerValueChanged")
					{
						mclCol.OnChangeSubmitRow = true;
					}
				}

				return mclCol;
			}

			/// <summary>
			/// Appends service columns in a fixed order: level selector, navigation, row number,
			/// selection, reference image. Each enabled one takes the next firstColumnOffset value
			/// as VisibleIndex, so with only navigation and selection enabled they get 0 and 1.
			/// </summary>
			private async Task BuildServiceColumns()
			{
				// A missing HierarchyLevel is treated as -1; both that and level 0 add no level
				// column.
				var level = poModel.HierarchyLevel ?? -1;
				if (level > 0)
				{
					var levels = level + 1;
					const int defMinWidth = 12;
					// Width grows by 22 per level on a base of 12: HierarchyLevel 2 means 3
					// levels, and 3 * 22 + 12 = 78.
					var expandColumnMinWidth = levels * 22 + defMinWidth; // Default column offset 

					this.levelHeadTemplate = await parent._viewRenderer.RenderAsync(
						parent._valueFieldConverterHelper.GetViewPath(DatasetLevelsCellContent),
						poModel,
						partial: true
					);

					columns.Add(new DxTreeListColumnClientModel
					{
						AllowEditing = false,
						AllowFiltering = false,
						AllowFixing = false,
						AllowSorting = false,
						AllowHiding = false,
						AllowReordering = false,
						AllowResizing = false,
						AllowSearch = false,
						Fixed = true,
						FixedPosition = poModel.FixedColumnPosition,
						VisibleIndex = firstColumnOffset++,
						Name = "levels",
						MinWidth = expandColumnMinWidth,
						Width = expandColumnMinWidth,
						DataType = "string",
						Caption = "Level Selector",
						ShowInColumnChooser = false,
						CssClass = "level-header"
					});

					// Client model considers this columns as fixed
					this.levelSelector = ".ds-tree-level";
				}

				if (poModel.ShowNavigationColumn)
				{
					columns.Add(new DxTreeListColumnClientModel
					{
						Caption = "",
						Name = "Navigate",
						AllowEditing = false,
						AllowFiltering = false,
						AllowFixing = false,
						AllowHiding = false,
						AllowReordering = false,
						AllowResizing = false,
						AllowSorting = false,
						VisibleIndex = firstColumnOffset++,
						Fixed = true,
						FixedPosition = poModel.FixedColumnPosition,
						DataType = "string",
						CssClass = "navigate-col",
						ShowInColumnChooser = false,
						Width = 40,
						IsNavigateColumn = true,
					});
				}

				if (poModel.ShowRowNumbers)
				{
					columns.Add(new DxTreeListColumnClientModel
					{
						Caption = "#",
						Name = poModel.RowNumberingColumnName,
						AllowEditing = false,
						AllowFiltering = false,
						AllowFixing = false,
						AllowHiding = false,
						AllowReordering = false,
						AllowResizing = true,
						VisibleIndex = firstColumnOffset++,
						AllowSorting = false,
						DataType = "string",
						DataField = poModel.RowNumberingColumnName,
						CssClass = "rowno-col",
						ShowInColumnChooser = false,
						Fixed = true,
						FixedPosition = poModel.FixedColumnPosition,
						Width = 45,
						IsNumberingColumn = true,
						Visible = poModel.IsRowNumberColVisible,
					});
				}



				if (poModel.ShowSelectRowColumn)
				{
					var selCol = new DxTreeListColumnClientModel()
					{
						VisibleIndex = firstColumnOffset++
					};

					selCol.AllowEditing = false;
					selCol.AllowFiltering = false;
					selCol.AllowFixing = false;
					selCol.AllowHiding = false;
					selCol.AllowReordering = false;
					selCol.AllowResizing = false;
					selCol.AllowSorting = false;
					selCol.ShowInColumnChooser = false;

					selCol.Name = "Selection";
					selCol.Width = 65;
					selCol.MinWidth = 60;
					selCol.IsSelectionColumn = true;
					selCol.DataField = "isSelected";
					selCol.DataType = "boolean";
					selCol.Fixed = true;
					selCol.FixedPosition = poModel.FixedColumnPosition;
					selCol.Visible = poModel.IsSelectRowColVisible;
					// firstColumnOffset was just incremented, so it equals 1 only when selection
					// is the first service column at VisibleIndex 0; that case gets the -first
					// class.
					selCol.CssClass = this.firstColumnOffset == 1 ? "alfa-sel-col-first" : "alfa-sel-col";

					columns.Add(selCol);
				}

				if (poModel.ShowRefImageColumn)
				{
					var imageColumn = new DxTreeListColumnClientModel();
					imageColumn.VisibleIndex = firstColumnOffset++;
					imageColumn.AllowEditing = false;
					imageColumn.AllowFiltering = true;
					imageColumn.AllowFixing = false;
					imageColumn.AllowHiding = false;
					imageColumn.AllowReordering = false;
					imageColumn.AllowResizing = true;
					imageColumn.AllowSorting = true;
					imageColumn.ShowInColumnChooser = false;
					// Name and DataField are the object navigation column ID, the same key
					// ConvertOneRow uses for the synthesized image cell.
					imageColumn.Name = poModel.ObjectNavigationColumnID;
					imageColumn.DataField = poModel.ObjectNavigationColumnID;
					imageColumn.AllowSearch = false;
					imageColumn.DataType = "string";
					imageColumn.Caption = poModel.ObjectColumnName;
					imageColumn.Hint = poModel.ObjectColumnName;
					imageColumn.Fixed = true;
					imageColumn.HeaderFilter = new DxTreeListColumnHeaderFilterClientModel
					{
						Search = new DxTreeListColumnHeaderFilterSearchClientModel
						{
							Enabled = true,
							Mode = DxTreeListHeaderFilterSearchMode.contains
						}
					};
					imageColumn.MinWidth = 100;
					imageColumn.CssClass = "object-col";
					imageColumn.FixedPosition = poModel.FixedColumnPosition;
					columns.Add(imageColumn);
				}
			}

			

			/// <summary>
			/// Must be called before either Build method; it adds the service columns, the level
			/// header template and the level selector.
			/// </summary>
			internal async Task BuildPrerequisites()
			{
				await BuildServiceColumns();
			}

			

			/// <summary>
			/// Returns rows only, without columns or options; the service columns built in
			/// BuildPrerequisites are not part of this result.
			/// </summary>
			internal async Task<DxTreeListDataCollectionClientModel> BuildDataOnlyClientModel()
			{
				var data = await this.ConvertRows(poModel.Rows).ToArrayAsync();
				var content = new DxTreeListDataCollectionClientModel(data);
				return content;
			}


			/// <summary>
			/// Builds the full TreeList configuration. Rows are either embedded or loaded on
			/// demand, never both: exactly one of data and onDemandDataSource is set.
			/// </summary>
			internal async Task<HierarchyDataSetClientModel> BuildDataSetClientModel()
			{
				var configOptions = this.poModel.ConfigurationOptions;
				// Cell editing with repaint refresh is enabled only for editable datasets.
				var editing = poModel.IsEditable ? new DxTreeListEditingOptionsClientModel
				{
					AllowUpdating = true,
					Mode = DxTreeListEditingOptionsClientModel.EditModes.Cell,
					RefreshMode = DxTreeListEditingOptionsClientModel.RefreshModes.Repaint,
				} : null;


				DxTreeListDataClientModel[]? data = null;
				DxTreeListRemoteOperationsClientModel? remoteOperations = null;
				DxDataSourceClientModel? onDemandDataSource = null;

				// For flat datasets this turns off remote paging, forces virtual scrolling and
				// sets IsDataGrid; with on-demand data it also drops KeyExpr and adds local paging
				// with a page size.
				var useTreelistForFlatHds = configOptions?.UseSeparateImplementationForFlatDataSets ?? false;

				if (_isDataOnDemand)
				{
					remoteOperations = new DxTreeListRemoteOperationsClientModel
					{
						Filtering = true,
						Grouping = true,
						Sorting = true,
						Paging = useTreelistForFlatHds ? false : true,
						Summary = true // send grouping. summary and total rows
					};

					// The load sender falls back to the dataset id when no events owner is set;
					// the update URL and POST method are set only for editable datasets.
					onDemandDataSource = new DxDataSourceClientModel
					{
						Key = AlfaDataSetKeyPropertyName,
						LoadParams = new DxDataSourceLoadParamsClientModel
						{
							Senderid = poModel.EventsOwnerId ?? poModel.Id,
							EventType = poModel.LoadDataEventName
						},
						LoadUrl = parent._urlHelper.Action(parent._controllerNamesProvider.GetOnDemandDataSetDataMethodName,
							parent._controllerNamesProvider.DataServiceControllerName),
						UpdateUrl = poModel.IsEditable ? parent._urlHelper.Action(parent._controllerNamesProvider.UpdateOnDemandDataSetDataMethodName,
							parent._controllerNamesProvider.DataServiceControllerName) : null,
						UpdateMethod = poModel.IsEditable ? "POST" : null,
					};
				}
				else
				{
					data = await this.ConvertRows(poModel.Rows).ToArrayAsync();
				}

				int? modelHLevel = poModel.HierarchyLevel;
				if ((modelHLevel ?? 0) > 0)
				{
					firstColumnOffset++; //for the level selector column
				}

				var dsCssClass = poModel.InlineEdit ? "ds-inline-edit" : "";
				// With a hierarchy the dataset gets the ds-tree-has-sub-rows class; without inline
				// edit the class string then starts with a space, as in " ds-tree-has-sub-rows".
				if ((modelHLevel ?? 0) > 0)
				{
					firstColumnOffset++; //for the level selector column
					dsCssClass += " ds-tree-has-sub-rows";
				}

				// A null mode leaves the client's default sorting; non-sortable datasets set None.
				var sortingMode = new DxTreeListSortingClientModel
				{
					Mode = poModel.IsSortable ? null : DxTreeListSortingClientModel.SortingModeType.None,
				};

				if (poModel.NavigateIcon != null)
				{
					// Inline SVG text and stock font icons keep their source; every other source
					// type is turned into a URL in the presentation model.
					if (poModel.NavigateIcon.IconSourceType != IconModel.IconSourceTypes.Svgtxt && poModel.NavigateIcon.IconSourceType != IconModel.IconSourceTypes.StockFontIcon)
					{
						poModel.NavigateIcon.IconSource = this.parent._iconSourceUrlProvider.GetIconSourceUrl(poModel.NavigateIcon.IconSource);
					}
				}

				// Row dragging is offered only when manual reordering is explicitly true, and
				// dropping inside an item needs its own explicit true.
				var rowDragging = poModel.AllowManualRowReordering == true ? new DxTreeListRowDraggingClientModel
				{
					AllowDropInsideItem = poModel.AllowDropInsideItemWhileReordering == true,
					AllowReordering = true,
					DragDirection = DxDragDirection.Horizontal
				} : null;
				var iconModel = new ExtendedIconModel()
				{
					Icon = poModel.NavigateIcon,
					Classes = "ds-img navigate-icon",
				};

				// Flat datasets always scroll virtually; otherwise the configured mode applies,
				// with Virtual when none is given. Row rendering defaults to Standard.
				var scrolling = new DxTreeListOptionsScrollingClientModel
				{
					Mode = _scrollingModesMap[(useTreelistForFlatHds ? DataScrollingMode.Virtual : configOptions?.ScrollingMode) ?? DataScrollingMode.Virtual],
					PreloadEnabled = true,
					ScrollByThumb = true,
					ShowScrollbar = DxTreeListScrollbarMode.always,
					RenderAsync = true,
					RowRenderingMode = _rowRenderingModesMap[configOptions?.RenderingModeForRows ?? RowRenderingMode.Standard],
				};

				// Rendered after the navigate icon source was rewritten above, so the template
				// contains the URL form.
				var navigateIconHtmlTemplate = await this.parent._viewRenderer.RenderAsync("~/ControlViews/IconView.cshtml", iconModel);

				// The filter builder element id, e.g. "ds1-fb", is used both as the builder's id
				// attribute and as FilterBuilderContainerId; both are set only when the filter
				// panel is shown.
				var filterPanelContainerId = this.poModel.Id + "-fb";
				string? bChildLevelTemplate = null;
				string? bChildLevelSelector = null;

				if (this.poModel.HasChildLevel == true)
				{
					// A fresh marker for each build, "L" followed by 32 hex digits, keeps the
					// child container selector unique. The template renders the marker attribute,
					// and the selector built below matches it in the form
					// [data-dataset-level-marker='marker'].
					var bLevelMarker = "L" + Guid.NewGuid().ToString("N");

					var binding = new MultiLevelDataSetDetailTemplateDataModel(bLevelMarker);

					bChildLevelTemplate = await this.parent._viewRenderer.RenderAsync(
						parent._valueFieldConverterHelper.GetViewPath(MultiLevelDataSetDetailTemplateViewName),
						binding
					);
					bChildLevelSelector = $"[{binding.AttributeName}='{binding.LevelMarkerValue}']";
				}



				// Configuration columns come first, then the service columns, which carry explicit
				// VisibleIndex values. Select-all is offered only in multiple selection mode, and
				// MaxFilterLengthInRequest is null when the view refreshes on filter change and
				// 50000 otherwise.
				var result = new HierarchyDataSetClientModel
				{
					Options = new DxTreeListOptionsClientModel() {
						Columns = poModel.Columns.Select(CreateColumn).Concat(columns).ToArray(),
						KeyExpr = (useTreelistForFlatHds && this._isDataOnDemand) ? 
							null :
							AlfaDataSetKeyPropertyName,
						HasItemsExpr = "hasSubRows",
						HeaderFilter = new DxTreeListHeaderFilterClientModel
						{
							Visible = true
						},
						ColumnChooser = new DxTreeListColumnChooserClientModel
						{
							Enabled = false,
						},
						FilterPanel = poModel.ShowFilterPanel ? new DxTreeListFilterPanelClientModel
						{
							Visible = true,
							Texts = new DxTreeListFilterPanelTextClientModel
							{
								CreateFilter = poModel.CreateFilterButtonCaption
							}
						} : null,
						ColumnFixing = new DxTreeListColumnFixingClientModel
						{
							Enabled = true,
						},
						FilterRow = new DxTreeListFeatureVisibilityClientModel
						{
							Visible = true
						},
						FilterBuilder = poModel.ShowFilterPanel ? new DxFilterBuilderClientModel
						{
							ElementAttr = new ()
							{
								{"id", filterPanelContainerId}
							}
						} : null,
						FilterBuilderPopup = new DxPopupClientModel()
						{
							ResizeEnabled = true,
							Title = poModel.CreateFilterPopupCaption,
						},
						FilterMode = "fullBranch",
						StateStoring = new DxTreeListUserSettingsStorageClientModel()
						{
							Enabled = poModel.StateStoringEnabled,
							Type = DxTreeListUserSettingsStorageClientModel.Type_Custom,
							SavingTimeout = 1000,
						},
						Editing = editing,
						DataSource = data,
						LoadPanel = new DxTreeListLoadPanelClientModel()
						{
							Enabled = true,
							Shading = true,
							Text = string.Empty
						},
						SelectedRowKeys = poModel.SelectedRowIDs,
						FocusedRowEnabled = false,
						Selection = new DxTreeListSelectionClientModel()
						{
							Mode = poModel.SelectionMode,
							Recursive = false,
							AllowSelectAll = poModel.SelectionMode == _selectionModesMap[DataSetSelectionModes.Multiple.ToString()],
						},
						ElementAttr = new Dictionary<string, string>(){{"class", dsCssClass}},
						Sorting = sortingMode,
						RootValue = poModel.RootLevelParentRowID,
						AllowColumnResizing = true,
						ShowColumnHeaders = poModel.ShowColumnHeaders,
						NoDataText = poModel.NoDataToDisplayText,
						RemoteOperations = remoteOperations,
						Paging = (useTreelistForFlatHds && _isDataOnDemand) ? new DxTreeListPagingClientModel
						{
							PageSize = configOptions?.ScrollingPageSizeForFlatDataSets ?? 100
						} : null,
						Scrolling = scrolling,
						RowDragging = rowDragging,
						MaxFilterLengthInRequest = poModel.RefreshViewOnFilterChanged
							? null                    // undefined - no limits (no regression), but very important
													  // for "hard" filters which could be huge
							: 50000,
					},
					LevelButtonSelector = levelSelector,
					NumberingColumnHeaderCssClass = poModel.ShowRowNumbers
						?
						"rowno-col-header dx-text-content-alignment-left dx-header-filter-indicator" //Magic uses padding to accommodate for a header filter indicator
						: null,
					RowNumberingColumnName = poModel.RowNumberingColumnName,
					SubmitAllServerEventName = poModel.SubmitAllServerEventName,
					ValueChangedServerEventName = poModel.ValueChangedServerEventName,
					SavingDataRequestObjectPropertyName = poModel.SavingDataRequestObjectPropertyName,
					ChangesNotSavedMessage = poModel.ChangesNotSavedMessage,
					DropDownEditIconTemplate = await this.parent._viewRenderer.RenderAsync(
						parent._valueFieldConverterHelper.GetViewPath(DDEditIconTemplateView),
						poModel,
						partial: true),

					SelectorEditIconTemplate = await this.parent._viewRenderer.RenderAsync(
						parent._valueFieldConverterHelper.GetViewPath(SelectorEditTemplateView),
						poModel,
						partial: true),
					DropBoxGetEditDataServerEventName = poModel.DropBoxGetEditDataServerEventName,
					MultipleSelectionJoinSeparator = poModel.MultipleSelectionJoinSeparator,
					DropBoxItemIdToIndexOffset = IndexToItemIdOffset,
					DropBoxItemIdToIndexOffsetPropertyName = "indexToItemIdOffset",
					NavigateToLastFocusedCell = poModel.NavigateToLastFocusedCell,
					CellNavigationServerEventName = poModel.CellNavigationServerEventName,
					ShowObjectSelectorPopupEventName = poModel.ShowObjectSelectorPopupEventName,
					IsEditable = poModel.IsEditable,
					NavigationCellTemplate = navigateIconHtmlTemplate,
					LevelHeadTemplate = this.levelHeadTemplate,
					SearchPlaceholderText = poModel.SearchPlaceholderText,
					ObjectNavigationColumnID = poModel.ObjectNavigationColumnID,
					LoadOnDemandDataSource = onDemandDataSource,
					SelectionFilterAllCaption = poModel.SelectionFilterAllCaption,
					SelectionFilterSelectedCaption = poModel.SelectionFilterSelectedCaption,
					SelectionFilterUnselectedCaption = poModel.SelectionFilterUnselectedCaption,
					ExpandRowsToLevelEventName = poModel.ExpandRowsToLevelEventName,
					ReorderRowsEventName = poModel.ReorderRowsEventName,
					IsDataGrid = useTreelistForFlatHds,
					FilterBuilderContainerId = poModel.ShowFilterPanel ? filterPanelContainerId : null,
					HasChildLevel = poModel.HasChildLevel,
					GetLevelModelEventName = poModel.GetLevelModelEventName,
					CollapseRowEventName = poModel.CollapseRowEventName,
					ChildLevelTemplate = bChildLevelTemplate,
					ChildElementSelector = bChildLevelSelector,
					RefreshViewOnFilterChanged = poModel.RefreshViewOnFilterChanged,
					EditedColRuntimeId = poModel.EditedColRuntimeId,
					EditedRowId = poModel.EditedRowId,
					SaveClientSideServerEventName = poModel.SaveClientSideServerEventName,
					GetClientSideServerEventName = poModel.GetClientSideServerEventName,
					ExpandedRowIDs = poModel.ExpandedRowIDs?.ToArray(),
				};

				return result;
			}
		}
	}
}
