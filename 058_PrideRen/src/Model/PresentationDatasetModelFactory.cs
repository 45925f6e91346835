/*
 * Builds the response models the client uses to draw a presentation dataset grid: the top-level
 * grid model, its column tree, its rows and cells, selection and expansion state, and data-quality
 * markings. Create and the internal and public entry points all go through CreateImpl. CreateImpl
 * reads the presentation object's dataset, or a shaped dataset passed in instead, and fills the
 * grid-level settings. It then builds rows through CreateRowModel, CreateCellModel and
 * CreateValueCell, and columns through CreateColumnModels. A BuilderState made once per CreateImpl
 * call is shared by all rows of that call; it carries the leaf columns, a lazily built column
 * lookup for data-quality findings, and the running row number. The primary and current data
 * cultures read in the constructor decide whether translatable cells get a missing-translation
 * marker. Building a model can also generate row IDs, preload instances, clear the dataset's
 * OnlyFewRowsUpdated flag and queue a warning dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Globalization;

using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;

using AlfaCore;
using AlfaCore.AlfaDataSetImplementation.DataShaping;
using AlfaCore.DataQuality;
using AlfaCore.DataQualityRules;
using AlfaCore.DataWorkbench;
using AlfaCore.Infrastructure;
using AlfaCore.ModelSource.ModelSourceServices;
using AlfaCore.UIThemes.Models;

using PrideRen.DataWorkbench;
using PrideRen.Infrastructure;
using PrideRen.NextGen.PresentationModelFactories;
using PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;
using PrideRen.PresentationDataSet;

using MibeNor.Model.Configuration.DataSetConfiguration;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response.AlfaControlModels.Dataset;
using MibeNor.Model.Response.AlfaControlModels.ExactStyle;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Dataset;

using Microsoft.Extensions.Options;

namespace PrideRen.Model;

public class PresentationDatasetModelFactory : AlfaPresObjectModelFactory
{
    /// <summary>
    /// Always true. CreateModelForProcessedData and the full-dataset path of CreateImpl copy it
    /// into model.IsEditable. The rowsToUpdate path of CreateImpl does not set IsEditable itself.
    /// </summary>
    private const bool IS_DATASET_EDITABLE = true;

    private readonly IRuntimePathManager _pathManager;
    private readonly PicturePickerControlModelFactory _picturePicketModelFactory;
    private readonly ValueFieldFactoryHelper _valueFieldFactoryHelper;
    private readonly IUserSessionModelSourceAccessor _userModelSourceAccessor;
    /// <summary>
    /// Its Value may be null; CreateImpl then falls back to
    /// DataSetVisualizationConfigurationOptions.Default.
    /// </summary>
    private readonly IOptions<MibeNor.Model.Configuration.BriritorRuntimeOptions> _runtimeOptions;
    /// <summary>
    /// Receives the partial-update warning dialog that CreateImpl builds when the dataset reports
    /// that only some rows were updated.
    /// </summary>
    private readonly IPopupMessagesQueue _popupMessageQueue;
    /// <summary>
    /// Starts as the invariant LCID. The constructor replaces it with the BaseCulture of the
    /// default multi-culture entry, if there is one.
    /// </summary>
    private readonly int _primaryCulture = CultureInfo.InvariantCulture.LCID;
    /// <summary>
    /// The constructor always overwrites this with the user model source's DataCulture. Cells are
    /// marked for translation only when this culture is neither invariant nor equal to
    /// _primaryCulture.
    /// </summary>
    private readonly int _currentDataCulture = CultureInfo.InvariantCulture.LCID;
    /// <summary>
    /// Icon position per subtype. It is looked up only inside the Action, Progress and Icon case of
    /// CreateValueCell, so each lookup hits one of these three keys.
    /// </summary>
    private readonly Dictionary<AlfaDataSetColSubType, HorizontalAlignmentStyle> _colSubtypeToHorAlignmentMap = new()
        {
            { AlfaDataSetColSubType.Progress, HorizontalAlignmentStyle.Left },
            { AlfaDataSetColSubType.Action, HorizontalAlignmentStyle.Center },
            { AlfaDataSetColSubType.Icon, HorizontalAlignmentStyle.Right },
        };
    /// <summary>
    /// Creates an instance of the <see cref="PresentationDatasetModelFactory"/> class.
    /// </summary>
    /// <param name="aPmAccessor"><inheritdoc cref="IAlfaPresentationManagerAccessor" path="/summary"/></param>
    /// <param name="toolbarFactory"><inheritdoc cref="PresentationObjectToolbarModelFactory" path="/summary"/></param>
    /// <param name="captionbarFactory"><inheritdoc cref="PresentationObjectCaptionbarModelFactory" path="/summary"/></param>
    /// <param name="pathManager"><inheritdoc cref="IRuntimePathManager" path="/summary"/></param>
    /// <param name="picturePicketModelFactory"><inheritdoc cref="PicturePickerControlModelFactory" path="/summary"/></param>
    /// <param name="valueFieldFactoryHelper"><inheritdoc cref="ValueFieldFactoryHelper" path="/summary"/></param>
    /// <param name="userModelSourceAccessor"><inheritdoc cref="IUserSessionModelSourceAccessor" path="/summary"/></param>
    /// <param name="runtimeOptions"><inheritdoc cref="IOptions{TOptions}" path="/summary"/></param>
    /// <param name="popupMessageQueue"><inheritdoc cref="_popupMessageQueue" path="//summary"/></param>
    public PresentationDatasetModelFactory(
        IAlfaPresentationManagerAccessor aPmAccessor,
        PresentationObjectToolbarModelFactory toolbarFactory,
        PresentationObjectCaptionbarModelFactory captionbarFactory,
        IRuntimePathManager pathManager,
        PicturePickerControlModelFactory picturePicketModelFactory,
        ValueFieldFactoryHelper valueFieldFactoryHelper,
        IUserSessionModelSourceAccessor userModelSourceAccessor,
        IOptions<MibeNor.Model.Configuration.BriritorRuntimeOptions> runtimeOptions,
        IPopupMessagesQueue popupMessageQueue)
        : base(aPmAccessor, toolbarFactory, captionbarFactory)
    {
        _pathManager = pathManager;
        _picturePicketModelFactory = picturePicketModelFactory;
        _valueFieldFactoryHelper = valueFieldFactoryHelper;
        _userModelSourceAccessor = userModelSourceAccessor;
        _runtimeOptions = runtimeOptions;
        _popupMessageQueue = popupMessageQueue;

        // Takes the first culture flagged IsDefault. If none is flagged, _primaryCulture stays
        // invariant.
        var mmCulture = userModelSourceAccessor.UserModelSource.MultiCultureManager.MMCultures.Find(c => c.IsDefault);
        if (mmCulture != null)
        {
            _primaryCulture = mmCulture.BaseCulture;
        }
        _currentDataCulture = userModelSourceAccessor.UserModelSource.DataCulture;
    }

    /// <summary>
    /// Falls back to an inline error only when the object is not an AlfaPresentationDataSet, or its
    /// dataset is null or empty, and it has no toolbar. With a toolbar, that case goes to
    /// CreateImpl just like a filled dataset, and CreateImpl casts PresentationObject to
    /// AlfaPresentationDataSet.
    /// </summary>
    public override ResponseModelPart Create(AlfaControl aControl)
    {
        if (AlfaDataSet.IsNullOrEmpty((aControl.PresentationObject as AlfaPresentationDataSet)?.DataSet))
        {
            if (aControl.PresentationObject.HasToolBar)
            {
                return CreateImpl(aControl, null, null, null, 0, false);
            }
            // The rectangle keeps the control's left, top and dock, with Right and Bottom set to
            // zero.
            return new InlineErrorModel
            {
                Id = aControl.GetModelId(),
                // Needed for the case of a floating dataset without a toolbar. Makes it possible to find the correct dataset in JavaScript.
                PresentationObjectCaption = aControl.Caption,
                Caption = Tr.Translate("The dataset is empty."),
                Rectangle = new ControlRectangle { Left = aControl.Left, Top = aControl.Top, Right = 0, Bottom = 0, Dock = aControl.Dock },
            };
        }

        return CreateImpl(aControl, null, null, null, 0, false);
    }

    /// <summary>
    /// Builds the grid model for rows that have already been shaped. The expanded traits collector
    /// wins over the presentation dataset's own collector. Because the rows are passed to
    /// CreateImpl as rowsToUpdate, CreateImpl leaves IsEditable and HierarchyLevel unset, so they
    /// are filled in here afterwards. The shaping result's group count, total and summary are added
    /// around the model.
    /// </summary>
    internal ResponseModelPart CreateModelForProcessedData(AlfaControl aControl,
        IEnumerable<AlfaDataSetRow> processedData, DataShapingResult shResult, AlfaDataSet expandedDsToShape,
        DataSetIntegralTraitsCollector expandedTraitsCollector,
        int numberOfSkippedRows)
    {
        var collector = expandedTraitsCollector ??
            ((AlfaPresentationDataSet)aControl.PresentationObject).DsIntegralTraitsCollector;
        var model = this
            .CreateImpl(aControl, processedData, expandedDsToShape, collector, numberOfSkippedRows, false);

        model.IsEditable = IS_DATASET_EDITABLE;
        model.HierarchyLevel = collector.HierarchyLevel;

        return new DataSetDataResponsePresentationModel
        {
            DsModel = model,
            GroupCount = shResult.GroupCount,
            TotalCount = shResult.TotalCount,
            Summary = shResult.Summary
        };
    }

    /// <summary>
    /// A null SelectorValues throws ArgumentNullException. Each selector entry becomes a key/count
    /// item, in the order the shaping result lists them.
    /// </summary>
    internal ResponseModelPart CreateSelectorValuesModel(AlfaControl aControl,
            DataShapingResult shResult)
    {
        ArgumentNullException.ThrowIfNull(shResult.SelectorValues, nameof(shResult.SelectorValues));

        return new SelectorValuesResponsePresentationModel
        {
            Id = aControl.GetModelId(),
            SelectorValues = shResult.SelectorValues.Select(el => new SelectorValueItem { Key = el.Key, Count = el.Count }).ToArray()
        };
    }

    /// <summary>
    /// Central builder. It picks the dataset and settles the feed mode, fills the grid-level
    /// properties and then the rows, as all rows, the given rows, or none for the JSON feed. After
    /// that it applies the flat-dataset flag, columns, multilevel and expansion state, and finally
    /// the partial-update warning. CreateColumnModels runs after the row step, so any row-ID
    /// generation and instance preloading on that path are already done.
    /// </summary>
    private PresentationDatasetModel CreateImpl(AlfaControl aControl,
        IEnumerable<AlfaDataSetRow>? rowsToUpdate,
        AlfaDataSet? dsToShape,
        DataSetIntegralTraitsCollector? collector,
        int numberOfSkippedRows,
        bool bProvideExpandedRowIDs)
    {

        var poDataSet = (AlfaPresentationDataSet)aControl.PresentationObject;
        var ds = poDataSet.DataSet;
        // Only CreateModelForProcessedData passes a dataset here. When it does, that dataset
        // replaces the presentation object's own for the rest of the build.
        if (dsToShape != null)
        {
            ds = dsToShape;
        }

        // Reached for instance from Create when the dataset is null but a toolbar exists. The
        // result carries only the client-state event names and the no-data text, with no rows or
        // columns.
        if (ds == null)
        {
            var emptyModel = new PresentationDatasetModel
            {
                SaveClientSideServerEventName = PresentationEventType.DS_SaveClientState.ToString(),
                GetClientSideServerEventName = PresentationEventType.DS_GetClientState.ToString(),
                NoDataToDisplayText = AlfaView.GetNoDataToDisplayText(poDataSet.View),
                ShowRefImageColumn = false
            };

            SetCommonPresentationObjectProperties(emptyModel, aControl);

            return emptyModel;
        }

        // Null when the view definition's OwnerTag is not an AlfaDataWorkbench. It drives
        // RefreshViewOnFilterChanged and IsDataWorkbench.
        var dw = ((AlfaPresentationDef)poDataSet.View.ViewDef).OwnerTag as AlfaDataWorkbench;

        var info = ds.Info;

        var objColHeader = info.ObjectImageColumnCaption;
        // An empty or null caption for the object image column falls back to the standard
        // object-dataset caption passed through Tr.Translate.
        if (string.IsNullOrEmpty(objColHeader))
        {
            objColHeader = Tr.Translate(AlfaUIControlTexts.CaptionObjectDataSet);
        }

        // Falls back to the built-in defaults when no runtime configuration is bound. Any feed
        // mode other than JsonHttpClient is sent as Immediate (the rows come with the model, the client
        // pages them).
        var viewRuntimeDataSetConfiguration = this._runtimeOptions.Value?.DefaultDataSetConfiguration ?? DataSetVisualizationConfigurationOptions.Default;
        // A new options instance is built here, so the flat-dataset adjustment further down
        // changes only this model's settings and not the bound runtime options or the shared
        // default.
        var viewDataSetConfiguration = new DataSetVisualizationConfigurationOptions
        {
            DefaultDataProvidingMode = poDataSet.DataProvidingMode == DataFeedMode.JsonHttpClient
                ? DataFeedMode.JsonHttpClient
                : DataFeedMode.Immediate,
            RenderingModeForRows = viewRuntimeDataSetConfiguration.RenderingModeForRows,
            ScrollingMode = viewRuntimeDataSetConfiguration.ScrollingMode,
            ScrollingPageSizeForFlatDataSets = viewRuntimeDataSetConfiguration.ScrollingPageSizeForFlatDataSets,
            UseSeparateImplementationForFlatDataSets = viewRuntimeDataSetConfiguration.UseSeparateImplementationForFlatDataSets
        };

        var userModelSource = _userModelSourceAccessor.UserModelSource;

        // The background colour of the current theme's "ErrorLevel"/"Warning" style. It is null
        // when the style is missing or has no background entry, and it tints the alert icon.
        string? errorLevelColor = userModelSource.ThemeManager
            .GetCurrentStyle(userModelSource.User.GetCurrentUIThemeReference(userModelSource), "ErrorLevel", "Warning")?
            .FirstOrDefault(al => al.StyleType == UIStyleType.BackgroundColor)?.Value;

        // The same icon instance is used both for cells whose changes could not be applied and
        // inside the partial-update warning dialog.
        var alertLogoModel =
           new IconModel
           {
               IconSourceType = IconModel.IconSourceTypes.IconRelativePath,
               IconSource = _pathManager.GetGalleryIconVirtualPath("alert-triangle", AlfaIconType.System),
               BgColor = errorLevelColor,
               PercentOfContainer = 100,
               Behaviour = IconModel.BehaviourType.Pass,
           };

        // In JsonHttpClient mode a full build sends no rows with the model; only hierarchy level,
        // editability and selection are set.
        var bDsIsJsonv2FeedMode = poDataSet.DataProvidingMode == DataFeedMode.JsonHttpClient;

        // IsSortable is off whenever manual reordering is allowed. AllowManualRowReordering and
        // AllowDropInsideItemWhileReordering are either true or null, never false.
        // FixedColumnPosition follows the reading direction of the current culture.
        // RootLevelParentRowID is "-1", formatted with the invariant culture.
        var model = new PresentationDatasetModel
        {
            InlineEdit = aControl.ControlDef.InlineEdit,
            IsSortable =  info.AllowReorder == false && ds.IsSortable,
            ShowRowNumbers = info.ShowRowNumbers,
            ShowSelectRowColumn = poDataSet.ShouldShowColumnForRowSelection(),
            SaveClientSideServerEventName = PresentationEventType.DS_SaveClientState.ToString(),
            GetClientSideServerEventName = PresentationEventType.DS_GetClientState.ToString(),
            ShowNavigationColumn = poDataSet.ShowNavigateColumn(),
            IsRowNumberColVisible = info.IsRowNumberColVisible,
            IsSelectRowColVisible = true,
            SelectionMode = _selectionModesMap[poDataSet.GetSelectionMode()],

            LensIconRelativePath = _pathManager.GetGalleryIconVirtualPath("DlLensDarkGrey", AlfaIconType.System),
            RowNumberingColumnName = info.ShowRowNumbers ? info.RowNumberColumnName : null,
            SubmitAllServerEventName = PresentationEventType.DS_Submitted.ToString(),
            ValueChangedServerEventName = PresentationEventType.DS_ValueChanged.ToString(),
            ChangesNotSavedMessage = Tr.Translate("Changes you made may not be saved."),
            DropBoxGetEditDataServerEventName = PresentationEventType.DS_GetEditData.ToString(),
            CellNavigationServerEventName = PresentationEventType.DS_CellNavigation.ToString(),
            CreateFilterButtonCaption = Tr.Translate("Column Filters"),
            CreateFilterPopupCaption = Tr.Translate("Column Filter Builder"),
            RefreshViewOnFilterChanged = dw?.CurrentPerspective is DataWorkbenchDataQualityDef,
            DeletePictureConfirmationPrompt = Tr.Translate("Delete the picture forever?"),
            CancelDeleteButtonText = Tr.Translate("Cancel"),
            ConfirmDeleteButtonText = Tr.Translate("Delete"),
            NoAccessToInstanceEditionMessage = Tr.Translate(AlfaInfo.InstanceIsNotForEditing.GetDescription()),
            NavigateIcon = new IconModel
            {
                IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                IconSource = "alfa alfa-icon-navigate-arrow",
                AltText = Tr.Translate("Navigate")
            },
            UploadFileIcon = new IconModel
            {
                IconSourceType = IconModel.IconSourceTypes.IconRelativePath,
                IconSource = _pathManager.GetSystemIconVirtualPath("upload_file.png"),
                AltText = Tr.Translate("Upload File")
            },
            EditSearchServerEventName = PresentationEventType.Control_EditSearchGetDDData.ToString(),
            ShowObjectSelectorPopupEventName = PresentationEventType.Control_EditSearch.ToString(),
            Texts = _valueFieldFactoryHelper.CreateTextsModel(),
            FixedColumnPosition = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? "right" : "left",
            IsDataWorkbench = dw != null,
            InEditableDisplayText = Tr.Translate("You do not have permissions to edit this entry."),
            ShowRefImageColumn = info.ShowObjectImageColumn,
            ObjectColumnName = objColHeader,
            SearchPlaceholderText = Tr.Translate("Search"),
            CheckedIcon = _pathManager.GetGalleryIconVirtualPath("check", AlfaIconType.System),
            ObjectNavigationColumnID = "c_object",
            NoDataToDisplayText = AlfaView.GetNoDataToDisplayText(poDataSet.View),

            SelectionFilterAllCaption = Tr.Translate(AlfaUIControlTexts.All),
            SelectionFilterSelectedCaption = Tr.Translate("Selected"),
            SelectionFilterUnselectedCaption = Tr.Translate("Unselected"),

            LoadDataEventName = PresentationEventType.DS_ShapeData.ToString(),
            RootLevelParentRowID = (-1).ToString(CultureInfo.InvariantCulture),
            ExpandRowsToLevelEventName = PresentationEventType.DS_ExpandRowsToLevel.ToString(),

            ReorderRowsEventName = PresentationEventType.DS_ReorderRows.ToString(),
            AllowManualRowReordering = info.AllowReorder ? true : null,
            AllowDropInsideItemWhileReordering = info.AllowReorderDropInsideRow ? true : null,

            UnableToUpdateDataIcon = alertLogoModel
        };

        (int? firstSelectedDsRowRuntimeId, string firstSelectedColumnRuntimeId) = ds.GetFirstSelectedColRuntimeId();
        // The column ID is always copied. The row ID is copied only when it is zero or more. For
        // example (null, "c3") sets EditedColRuntimeId to "c3" and leaves EditedRowId unset, and
        // (4, "c3") also sets EditedRowId to "4".
        model.EditedColRuntimeId = firstSelectedColumnRuntimeId;
        if ((firstSelectedDsRowRuntimeId ?? -1) > -1)
        {
            model.EditedRowId = firstSelectedDsRowRuntimeId.ToString();
        }

        // Applies the settings shared by all presentation objects, from the base class, before any
        // rows are added.
        SetCommonPresentationObjectProperties(model, aControl);

        // Only the first row's RowID is checked. A negative value makes ds.GenerateRowID run
        // before any row model reads RowID.
        if (ds.Count > 0 && ds.Rows[0].RowID < 0)
        {
            ds.GenerateRowID();
        }

        // CreateModelForProcessedData passes a collector; every other caller leaves it null, so
        // the presentation dataset's own collector is used.
        if (collector == null)
        {
            collector = poDataSet.DsIntegralTraitsCollector;
        }

        // Three paths: no rows given and not the JSON feed builds every row the collector
        // enumerates; no rows given in the JSON feed builds none; given rows builds only those.
        if (rowsToUpdate == null)
        {
            if (!bDsIsJsonv2FeedMode)
            {
                // Instances are preloaded before enumerating rows. Here numberOfSkippedRows is 0,
                // so with row numbers on the first row gets "1".
                ds.PreloadInstances();
                var bs = new BuilderState(ds, numberOfSkippedRows);
                // Row order is the collector's EnumerateAllRows order; each row shares the same
                // BuilderState.
                model.Rows = collector.EnumerateAllRows(null)
                    .Select(row => this.CreateRowModel(ds, row, bs, poDataSet))
                    .ToList();
                model.HierarchyLevel = collector.HierarchyLevel;
                model.IsEditable = IS_DATASET_EDITABLE;
                // Selected row IDs are formatted with the invariant culture, for example 12
                // becomes "12".
                model.SelectedRowIDs = collector.SelectedRowIDs.Select(rid => rid.ToString(CultureInfo.InvariantCulture)).ToArray();
            }
            else
            {
                // No Rows are set in this branch; only hierarchy level, editability and the
                // selected IDs are set.
                model.HierarchyLevel = collector.HierarchyLevel;
                model.IsEditable = IS_DATASET_EDITABLE;
                model.SelectedRowIDs = collector.SelectedRowIDs.Select(rid => rid.ToString(CultureInfo.InvariantCulture)).ToArray();
            }
        }
        else
        {
            // Only the given rows are preloaded and built. Numbering continues after
            // numberOfSkippedRows, so 20 skipped rows make the first row "21" when row numbers are
            // shown.
            ds.PreloadInstances(rowsToUpdate);
            var bs = new BuilderState(ds, numberOfSkippedRows);
            model.Rows = rowsToUpdate
               .Select(row => this.CreateRowModel(ds, row, bs, poDataSet))
               .ToList();
        }

        // Kept true only when all three hold: the hierarchy level is null or 0, the feed is
        // JsonHttpClient, and the configuration enables it. For example, a level-1 hierarchy gives
        // false. On the rowsToUpdate path HierarchyLevel has not been set yet at this point, so it
        // counts as 0.
        viewDataSetConfiguration.UseSeparateImplementationForFlatDataSets =
            (model.HierarchyLevel ?? 0) == 0 && bDsIsJsonv2FeedMode
            && viewDataSetConfiguration.UseSeparateImplementationForFlatDataSets;

        model.ConfigurationOptions = viewDataSetConfiguration;

        // Columns are built after rows. CreateColumnModels reads the first row of the dataset for
        // enum ranges.
        this.CreateColumnModels(ds, model);

        // Either a multilevel view definition or a LevelDataWorkbench owner marks the grid as
        // multilevel. Otherwise the flag is left at its default.
        if (aControl.View.ViewDef is MultilevelDataWorkbenchViewDef || ((AlfaPresentationDef)aControl.View.ViewDef).OwnerTag is LevelDataWorkbench)
        {
            model.IsMultiLevelDataSet = true;
        }

        // When the view has a child level, the expand and collapse event names are set. Root-level
        // expanded IDs are added only when the object is a MultilevelPresentationDataSet.
        if (PresentationObjects.MultilevelPresentationDataSetClasses.MultilevelPresentationDataSet.DoesDatasetHaveChildLevel(aControl.View))
        {
            model.HasChildLevel = true;
            model.GetLevelModelEventName = PresentationEventType.DS_ExpandRow.ToString();
            model.CollapseRowEventName = PresentationEventType.DS_CollapseRow.ToString();

            if (poDataSet is PresentationObjects.MultilevelPresentationDataSetClasses.MultilevelPresentationDataSet mmPoDataSet)
            {
                this.CreateExpandedRowsModelProperties(model, mmPoDataSet.GetExpandedRowIDsAtRootLevel());
            }
        }

        // Only CreateDataSavingResultModel can ask for this. It runs after the child-level step
        // and replaces any ExpandedRowIDs set there with every expanded row found by a full
        // traversal.
        if (bProvideExpandedRowIDs)
        {
            this.CreateExpandedRowsModelProperties(model, ds.TraverseAllRows()
                .Where(row => row.IsExpanded)
                .Select(row => row.RowID));
        }
        // The flag is cleared before the dialog is queued, so one setting of the flag yields one
        // warning.
        if (poDataSet.OnlyFewRowsUpdated)
        {
            poDataSet.OnlyFewRowsUpdated = false;

            var popupMessageModel = new DialogModel
            {
                Title = Tr.Translate("Warning"),
                Messages =
                [
                     new DialogMessageElementModel{
                         Parts = [
                            new DialogMessageElementPartTextAndIcons
                            {
                                Items = [
                                    new DialogMessageElementPartText { Text = Tr.Translate("Not all selected objects can be changed. The requested change may not be permissible. Affected cells are highlighted:") },
                                    new DialogMessageElementPartIcon { Icon = alertLogoModel }
                                ]
                            }],
                            MessageType = DialogMessageElementModel.MessageTypes.Warning
                     }
                ],
                Buttons = [
                   new DialogButtonElementModel{ Result = "cancel", Text = Tr.Translate("Close")}
                ],
                Width = 600,
                Height = 400,
            };
            // The dialog is only queued here; the queue owns it from now on.
            this._popupMessageQueue.Add(popupMessageModel);
        }


        return model;
    }

    /// <summary>
    /// A grid model is built only when saving succeeded; otherwise DatasetModel is null. ReloadAll
    /// carries bForceReload through unchanged.
    /// </summary>
    public DatasetDataSavingResultModel CreateDataSavingResultModel(
        AlfaControl aControl,
        bool isSuccessful,
        IEnumerable<AlfaDataSetRow>? rowsToUpdate,
        bool bForceReload,
        bool bProvideExpandedRowIDs)
    {
        var ownModel = isSuccessful ? this.CreateImpl(aControl, rowsToUpdate, null, null, 0, bProvideExpandedRowIDs) : null;

        return new DatasetDataSavingResultModel
        {
            Id = aControl.PresentationObject.Id,
            IsValid = isSuccessful,
            DatasetModel = ownModel,
            ReloadAll = bForceReload
        };
    }

    /// <summary>
    /// CreateColumnModel is recursive. groupColumnCount is captured once per call, so group IDs are
    /// unique within one column tree.
    /// </summary>
    private void CreateColumnModels(
        AlfaDataSet ds,
        MibeNor.Model.Response.AlfaControlModels.Dataset.PresentationDatasetModel model)
    {
        var groupColumnCount = 0;
        model.Columns = ds.Info.Columns
            .Select(CreateColumnModel)
            .ToList();

        DatasetColumnModel CreateColumnModel(AlfaDataSetColInfo col)
        {
            // A column with at least one sub-column is a group; null or empty Columns makes it a
            // leaf.
            var isColumnGroup = col.Columns is not null && col.Columns.Count > 0;

            // AlfaValueType.Email is used when ValueTypes is null, too short for the index, or the
            // index is -1. For example, ColIndex 5 with 5 value types gives Email.
            var valueType = ds.ValueTypes is null
                || ds.ValueTypes.Length <= col.ColIndex
                || col.ColIndex == -1
                ? AlfaValueType.Email
                : ds.ValueTypes[col.ColIndex];

            // An explicit alignment is mapped and always wins. Otherwise Integer and Real values
            // align right and anything else is null. For example, an unaligned Real column gives
            // Right, and a Text column gives null.
            HorizontalAlignmentStyle? valHorAlignment = col.IsAlignmentExplicitlySet
                ? _intenralHorAlignmentToPresModelHorAlignmentMap[col.Alignment]
                : (valueType == AlfaValueType.Integer || valueType == AlfaValueType.Real)
                ? HorizontalAlignmentStyle.Right
                : null;

            HorizontalAlignmentStyle? captionHorAlignment = col.IsCaptionAlignmentExplicitlySet
                ? _intenralHorAlignmentToPresModelHorAlignmentMap[col.CaptionAlignment]
                : null;

            (bool textAreaInPlace, bool switchInPlace, bool pictureInPlace, bool urlInPlace, bool unknownInPlace, FileUploadRestrictionsModel? uploadRestrictionsInPlace) =
                this._valueFieldFactoryHelper.GetValueDecorationData(valueType, col.BooleanStyle == CheckBoxStyle.Switch);

            // The column index is used both for the fallback caption from ds.Columns and for
            // reading the enum range from the first row's cell.
            int updatedColIndex = col.ColIndex;

            // A group is never editable and has no data type, and its caption is empty without
            // ShowName. Its ID is "g_", then Depth, then the counter. The counter goes up only
            // after the sub-columns in Columns are built, so a nested group is numbered before its
            // parent: a depth-1 group holding one depth-2 group gives the child "g_2_1" and the
            // parent "g_1_2". A leaf without ShowName shows the raw column name, and its ID is the
            // runtime ID.
            var columnModel = isColumnGroup
                ? new DatasetColumnModel
                {
                    Caption = !string.IsNullOrEmpty(col.ShowName)
                        ? Tr.Translate(col.ShowName)
                        : string.Empty,
                    DataType = null,
                    Columns = (col.Columns ?? Enumerable.Empty<AlfaDataSetColInfo>())
                        .Select(CreateColumnModel)
                        .ToList(),
                    IsEditable = false,
                    ID = "g_" + col.Depth + "_" + (++groupColumnCount).ToString(CultureInfo.InvariantCulture),
                    IsTextArea = false,
                    TextHorizontalAlignment = valHorAlignment,
                    CaptionHorizontalAlignment = captionHorAlignment,
                }
                : new DatasetColumnModel
                {
                    Caption = !string.IsNullOrEmpty(col.ShowName)
                        ? Tr.Translate(col.ShowName)
                        : ds.Columns[updatedColIndex],
                    DataType = this._valueFieldFactoryHelper.ToUniversalType(valueType),
                    DateTimeFormat = this._valueFieldFactoryHelper.GetDateTimeFormatInfoIfAny(valueType),
                    Columns = null,
                    IsEditable = !col.ReadOnly,
                    ID = col.RunTimeId,
                    IsTextArea = textAreaInPlace,
                    IsSwitch = switchInPlace,
                    IsPicture = pictureInPlace,
                    IsUrl = urlInPlace,
                    IsUnknown = unknownInPlace,
                    UploadRestrictions = uploadRestrictionsInPlace,
                    OnChangeBehavior = col.ValueChangeBehaviour == DsInfoBase.ValueChangeAction.SubmitDataSet
                        ? "SubmitDataSet"
                        : col.ValueChangeBehaviour == DsInfoBase.ValueChangeAction.TriggerValueChanged
                        ? "TriggerValueChanged"
                        : null,
                    Hint = col.Hint,
                    TextHorizontalAlignment = valHorAlignment,
                    CaptionHorizontalAlignment = captionHorAlignment,
                };

            // A non-null list of range values, even an empty one, marks the column as a range.
            if (col.AvailableRangeValues is not null)
            {
                columnModel.RangeValues = col.AvailableRangeValues.ToArray();
                columnModel.IsRange = true;
            }

            // The key/label pairs come from the first row's cell range only. Column 0 goes through
            // Convert.ToInt32 to give the key, and column 1 gives the label. An empty dataset or
            // an empty range leaves RangeKeyValues null. A repeated key makes Dictionary.Add
            // throw.
            if (col.bIntEnumColumn)
            {
                var firstRow = ds.Rows.Any() ? ds.Rows[0] : null;
                var embeddedRange = firstRow?.Cells[updatedColIndex]?.Range;
                if (embeddedRange is not null && embeddedRange.Count > 0)
                {
                    columnModel.RangeKeyValues = new Dictionary<int, string>();
                    for (var i = 0; i < embeddedRange.Count; i++)
                    {
                        var val = Convert.ToInt32(embeddedRange.GetString(i, embeddedRange.Columns[0]));
                        var displayName = embeddedRange.GetString(i, embeddedRange.Columns[1]);
                        columnModel.RangeKeyValues.Add(val, displayName);
                    }
                }
            }

            // Visibility is set last, for groups and leaves alike.
            columnModel.Visible = col.IsVisible;

            return columnModel;
        }
    }

    /// <summary>
    /// Made once per CreateImpl call and shared by every row of that call. It holds the leaf
    /// columns, a running row counter and a lazy column lookup.
    /// </summary>
    private class BuilderState
    {
        /// <summary>
        /// The lookup is built on first read, which happens only when a row has data-quality
        /// findings and its class is found.
        /// </summary>
        private readonly Lazy<IDictionary<string, string[]>> _propNamesToColIDsMap;
        /// <summary>
        /// Starts at the number of skipped rows and is incremented before each use.
        /// </summary>
        private int _currentRowNumber;
        private readonly bool _generateRowNumbers;

        internal AlfaDataSetColInfoArray EndColumns { get; init; }
        internal IDictionary<string, string[]> PropNamesToColIDsMap => this._propNamesToColIDsMap.Value;

        internal BuilderState(AlfaDataSet aDs, int numberOfSkippedRows)
        {
            this._currentRowNumber = numberOfSkippedRows;
            this.EndColumns = aDs.Info.GetEndColumns();
            // Groups leaf columns by the segment after the dot in their dataset column name and
            // lists their runtime IDs. For example, columns "X.Amount" (c2) and "Y.Amount" (c5)
            // give "Amount" mapped to ["c2", "c5"].
            this._propNamesToColIDsMap = new Lazy<IDictionary<string, string[]>>(() =>
                this.EnumerateRelevantColumnNames(aDs).GroupBy(el => el.ClassName)
                    .ToDictionary(gr => gr.Key, gr => gr.Select(el => el.PropName).ToArray()));
            this._generateRowNumbers = aDs.Info.ShowRowNumbers;
        }

        /// <summary>
        /// Returns null when row numbers are off. Otherwise the counter is incremented first, so
        /// with 0 skipped rows the first call returns "1".
        /// </summary>
        internal string? GenerateNextRowNumber()
        {
            if (!_generateRowNumbers)
            {
                return null;
            }
            return (++_currentRowNumber).ToString();
        }

        private IEnumerable<(string ClassName, string PropName)> EnumerateRelevantColumnNames(AlfaDataSet aDs)
        {
            // Skips leaf columns with a negative index, and names that do not split into exactly
            // two parts, such as "Amount" or "A.B.C".
            foreach (var ci in this.EndColumns.Where(static ci => ci.ColIndex >= 0))
            {
                var names = aDs.Columns[ci.ColIndex].Split('.');
                if (names.Length != 2)
                {
                    continue;
                }

                yield return (names[1], ci.RunTimeId);
            }
        }
    }

    #region Row handling

    /// <summary>
    /// Builds one row. Each leaf column gets a cell model, plus any data-quality violation for that
    /// column. Then the object image, navigation and hierarchy flags are set from the dataset row.
    /// </summary>
    private DatasetRowModel CreateRowModel(
        AlfaDataSet ds,
        AlfaDataSetRow dsRow,
        BuilderState bs,
        AlfaPresentationDataSet poDataset)
    {
        // The leaf columns decide the cells of every row, in the same order for all rows.
        var columns = bs.EndColumns.ToList();
        var presentationCells = new List<DatasetCellModel>(columns.Count);
        var isEditable = false;

        var dw = poDataset.View?.ViewDef?.OwnerTag as AlfaDataWorkbench;

        // The result is keyed by column runtime ID and is empty when the row has no findings.
        var violationForRow = this.GetDataQualityViolationsForRow(dsRow, bs);

        foreach (var colInfo in columns)
        {
            var valueCellInfo = AlfaPresentationDataSet.GetWebCellInfo(ds.Info, dsRow, colInfo);

            var colID = colInfo.RunTimeId;

            var presentationCell = this.CreateCellModel(dsRow, valueCellInfo, colID, poDataset, colInfo);

            if (violationForRow.TryGetValue(colID, out var violatedCellInfo))
            {
                presentationCell.DataQualityViolation = violatedCellInfo;
            }

            presentationCells.Add(presentationCell);

            // The row counts as editable when any cell is editable. IsEditable is then set to
            // true, and otherwise it stays null.
            if (presentationCell.IsEditable is true)
            {
                isEditable = true;
            }
        }

        string? base64Image = null;
        string? picImagePath = null;
        // Reference images and class icons are looked up only when the object image column is
        // shown and the row has a reference.
        if ((ds.Info?.ShowObjectImageColumn ?? false) && !AlfaReference.IsNullOrEmpty(dsRow.Reference))
        {
            var cms = this._userModelSourceAccessor.UserModelSource;
            var dsRowReference = dsRow.Reference;
            base64Image = cms.GetRefImage(dsRowReference)?.Image;

            var className = cms.GetClassAndStereotypeName(dsRowReference);
            var iconString = cms.Solution.GetClassSettings(className, false)?.Picture;
            if (!string.IsNullOrEmpty(iconString))
            {
                var iconType = AlfaIconType.System;
                // Splits at the first colon only, so the name part may itself contain colons. An
                // unknown type prefix leaves System. With no colon at all, the icon manager
                // decides the type.
                var subStrings = iconString!.Split(new[] { ':' }, 2);
                if (subStrings.Length == 2)
                {
                    iconString = subStrings[1];
                    if (Enum.TryParse(subStrings[0], out AlfaIconType countedIconType))
                    {
                        iconType = countedIconType;
                    }
                }
                else
                {
                    iconType = cms.IconManager.GetIconType(iconString);
                }

                // The icon path uses either the parsed or the looked-up type. Without a class
                // picture, RefImagePicture stays null.
                picImagePath = this._pathManager.GetGalleryIconVirtualPath(iconString, iconType);
            }
        }

        // ParentRowId is formatted with the invariant culture. CanNavigate needs all four: the row
        // allows it, the reference is set, the instance ID is not negative, and the class ID
        // resolves to a class.
        var presentationModel = new DatasetRowModel
        {
            RowId = dsRow.RowID.ToString(CultureInfo.InvariantCulture),
            Level = dsRow.Level,
            HasChildren = dsRow.HasChildren,
            ParentRowId = dsRow.ParentRowId.ToString(CultureInfo.InvariantCulture),
            Cells = presentationCells,
            IsEditable = isEditable ? true : null,
            CanEditInstance = dsRow.CanEditInstance,
            RefImageString = base64Image,
            RefImagePicture = picImagePath,
            IsSelected = dsRow.IsSelected,
            IsSelectable = dsRow.IsSelectable,
            CanNavigate = (dsRow.CanNavigate
                && !AlfaReference.IsNullOrEmpty(dsRow.Reference)
                && dsRow.Reference!.InstanceId > -1
                && _userModelSourceAccessor.UserModelSource.FindClassById(dsRow.Reference.ClassId) is not null),
            SequentialRowNumber = bs.GenerateNextRowNumber(),
        };
        // HasHierarchicalSubLevels is sent only for workbenches whose definition is hierarchical;
        // otherwise it stays at its default.
        if (dw is not null && dw.Def?.IsHierarchical == true)
        {
            presentationModel.HasHierarchicalSubLevels = dsRow.HasHierarchicalSubLevels;
        }
        return presentationModel;
    }

    /// <summary>
    /// For a Boolean value with no enum dataset under the Combo style, this builds a string dataset
    /// from the column's boolean range and replaces the value with its string form. All other
    /// values go to the edit-search model unchanged.
    /// </summary>
    public ResponseModelPart? CreateCurrentCellResponse(AlfaDataSet? enumDs, AlfaValue aVal, AlfaDataSetCellInfo cellInfo, AlfaDataSetColInfo colInfo)
    {
        if (aVal.Type == AlfaValueType.Boolean
            && enumDs is null
            && _valueFieldFactoryHelper.BooleanStyle == ValueFieldFactoryHelper.BoolStyle.Combo)
        {
            enumDs = _userModelSourceAccessor.UserModelSource.Context.CreateStringDataSet(
                _valueFieldFactoryHelper.GetBooleanRange(colInfo.QueryProperty), false, false, false);
            aVal = new AlfaStrValue(_valueFieldFactoryHelper.GetBoolString((AlfaBoolValue)aVal));
        }
        return _valueFieldFactoryHelper.CreateEditSearchResponseModel(enumDs, aVal, cellInfo.ID, colInfo.bIntEnumColumn);
    }
    #region DataQuality
    /// <summary>
    /// Maps column runtime IDs to violation models for one row. It returns an empty map when the
    /// row has no findings or its class ID resolves to nothing.
    /// </summary>
    private IDictionary<string, DataQualityViolationElementModel> GetDataQualityViolationsForRow(AlfaDataSetRow dsRow, BuilderState bs)
    {
        var violationFindings = dsRow.DataQualityInfo;
        if (violationFindings is null || violationFindings.DataQualityFindings.Count == 0)
        {
            return new Dictionary<string, DataQualityViolationElementModel>();
        }

        var rowClass = pm.ModelSource.FindClassById(dsRow.Reference.ClassId);
        if (rowClass is null)
        {
            return new Dictionary<string, DataQualityViolationElementModel>();
        }

        var rowClassName = rowClass.Name;
        // Null rules are dropped, as are rules that do not apply to the row's class.
        Func<DataQualityRule, bool> predicate = dqr => dqr is not null && dqr.IsRelevantToClass(rowClassName);

        var relevantProps = bs.PropNamesToColIDsMap;

        // Each finding's rule is spread over every column whose name key that rule applies to, and
        // the pairs are grouped by column. For example, rules R1 and R2 both hitting key "Amount"
        // mapped to c2 give one entry, c2, built from both rules.
        return violationFindings.DataQualityFindings
            .Where(qf => predicate.Invoke(qf?.DataQualityRule))
            .SelectMany(qf => EnumerateRulesAndRelatedColumns(qf.DataQualityRule))
            .GroupBy(el => el.ColID)
            .ToDictionary(gr => gr.Key, gr => PresentViolationStatus(
                gr.Select(el => el.Rule)));

        // Yields one (column ID, rule) pair for each runtime ID under every property key the rule
        // applies to.
        IEnumerable<(string ColID, DataQualityRule Rule)> EnumerateRulesAndRelatedColumns(DataQualityRule dqr)
            => relevantProps.Keys.Where(pn => dqr.IsRelevantToClassProperty(rowClassName, pn))
                .SelectMany(pn => relevantProps[pn]).Select(colId => (colId, dqr));

        DataQualityViolationElementModel PresentViolationStatus(IEnumerable<DataQualityRule> violatedRules)
        {
            // Rules are sorted by severity, highest first. The first rule picks the colours, and
            // the order also numbers the resolution text.
            var orderedRules = violatedRules
                .OrderByDescending(el => DataQualityRulesManager.GetSeverityEnum(el.Severity))
                .ToArray();

            // Null when the severity enumeration is missing or does not hold the top severity.
            // Both colours then become null.
            var highestPrioritySeverity = DataQualityRulesManager.GetSeverityEnumerationCollection(this._userModelSourceAccessor.UserModelSource.EnumManager)?
                .Items.FindByNative(orderedRules.First().Severity);
            var tooltipBgColor = this._userModelSourceAccessor.UserModelSource.EnumManager.GetBackgroundColor(highestPrioritySeverity);

            // The border colour is preferred for highlighting; an empty border colour falls back
            // to the character colour.
            var highlightColor = this._userModelSourceAccessor.UserModelSource.EnumManager.GetBorderColor(highestPrioritySeverity);
            if (highlightColor.IsEmpty)
            {
                highlightColor = this._userModelSourceAccessor.UserModelSource.EnumManager.GetCharColor(highestPrioritySeverity);
            }

            // A transparent colour, or a severity that was not found, leaves that colour null.
            return new DataQualityViolationElementModel
            {
                TooltipColor = highestPrioritySeverity is not null && tooltipBgColor != Color.Transparent
                    ? AlfaColorTranslator.ToHtml(tooltipBgColor) : null,
                HighlightColor = highestPrioritySeverity is not null && highlightColor != Color.Transparent
                    ? AlfaColorTranslator.ToHtml(highlightColor) : null,
                ViolatedRulesFormattedText = FormatViolatedRules()
            };

            // A single rule gives its bare resolution. Several rules give numbered lines joined by
            // "\r\n", for example "1. Fix A\r\n2. Fix B".
            string FormatViolatedRules()
                => orderedRules.Length == 1
                ? orderedRules.First().Resolution
                : string.Join("\r\n", orderedRules.Select((rule, index) => (index + 1).ToString() + ". " + rule.Resolution));
        }
    #endregion  
    }

    /// <summary>
    /// Builds one cell. CreateValueCell runs first to set the value, text and icons. The later
    /// steps here can override Text, colours, hint, placeholder and change behaviour.
    /// </summary>
    private DatasetCellModel CreateCellModel(AlfaDataSetRow dsRow, AlfaDataSetCellInfo cellInfo, string colID, AlfaPresentationDataSet poDataset, AlfaDataSetColInfo colInfo)
    {
        var colIdx = cellInfo.Col;
        // The value is read by the cell info's column index, which may differ from the leaf
        // column's own index.
        var val = dsRow.Values[colIdx];

        bool isReadOnly = cellInfo.ReadOnly;

        var cell = new DatasetCellModel
        {
            IsEditable = !isReadOnly,
            ColumnID = colID,
            UnableToUpdateData = cellInfo.FailedToApplyChanges ? true : null,
        };
        CreateValueCell(cell, cellInfo, val, poDataset, colInfo);

        // Indicator cells need non-empty Data. Every "Icon:" is removed from it, for example
        // "Icon:flag" becomes "flag". Nothing remains from "Icon:", so no icon path is set.
        if (cellInfo.Tag is IndicatorType)
        {
            if (!string.IsNullOrEmpty(cellInfo.Data))
            {
                cell.IsIndicator = true;
                var data = cellInfo.Data;
                if (data.StartsWith("Icon:"))
                {
                    data = data.Replace("Icon:", "");
                }

                if (!string.IsNullOrEmpty(data))
                {
                    var iconType = this._userModelSourceAccessor.UserModelSource.IconManager.GetSvgOrDefaultIconType(data);
                    cell.SecondaryIconPath = _pathManager.GetGalleryIconVirtualPath(data, iconType);
                    cell.MayHaveIcon = true;
                }
            }
        }

        // Object selectors and reference-image arrays go through the helper. A single reference
        // image puts its image string straight into Text.
        if (cellInfo.IsObjectSelector)
        {
            this._valueFieldFactoryHelper.SetObjectSelectorModelProperties(cell, val, !AlfaReference.IsNullOrEmpty(cellInfo.Reference) ? cellInfo.Reference : null,
                !string.IsNullOrEmpty(cellInfo.ObjectSelector));
        }
        else if (val is not null && val.Defined() && val is AlfaRefImageValue)
        {
            cell.Text = ((AlfaRefImageValue)val).Datum.Image;
        }
        else if (val is not null && val.Defined() && val is AlfaRefImageArrayValue)
        {
            this._valueFieldFactoryHelper.SetObjectSelectorModelProperties(cell, val, !AlfaReference.IsNullOrEmpty(cellInfo.Reference) ? cellInfo.Reference : null,
                !string.IsNullOrEmpty(cellInfo.ObjectSelector));
        }

        // Editable cells get a range from the helper. Read-only int-enum cells instead look up
        // their text in range column 0 and show column 1, if that value is not blank.
        if (!isReadOnly)
        {
            if (cellInfo.IsInherited)
            {
                this._valueFieldFactoryHelper.GenerateFieldRangeAndSelectValue(cell, cellInfo.Range, val);
            }
            else
            {
                this._valueFieldFactoryHelper.GenerateFieldRangeUsingSelectedRows(cell, cellInfo.Range, colInfo.bIntEnumColumn);
            }
        }
        else if (colInfo.bIntEnumColumn)
        {
            var stringValue = new AlfaStrValue(cell.Text);
            var selRow = cellInfo.Range.FindRowByValue(0, stringValue);
            if (selRow != null && !string.IsNullOrWhiteSpace(selRow.GetString(1, true)))
            {
                cell.Text = selRow.GetString(1, true);
            }
        }

        // Transparent and Empty both count as no colour. Each colour that is present also sets
        // MayHaveIcon.
        if (!IsColorEmpty(cellInfo.BgColor))
        {
            cell.BgColor = ColorTranslator.ToHtml(cellInfo.BgColor);
            cell.MayHaveIcon = true;
        }

        if (!IsColorEmpty(cellInfo.FgColor))
        {
            cell.FgColor = ColorTranslator.ToHtml(cellInfo.FgColor);
            cell.MayHaveIcon = true;
        }

        if (!IsColorEmpty(cellInfo.BorderColor))
        {
            cell.BorderColor = ColorTranslator.ToHtml(cellInfo.BorderColor);
            cell.MayHaveIcon = true;
        }

        cell.Hint = cellInfo.Hint;
        cell.HintType = cellInfo.HintType.ToString();

        if (!string.IsNullOrEmpty(cellInfo.Hint))
        {
            cell.MayHaveIcon = true;
        }

        // The native value is shown as a placeholder only when the text is empty. A Text-typed
        // value always replaces it with the placeholder for its type.
        cell.Placeholder = !cell.Text.HasContent() && cell.NativeValue.HasContent() ? cell.NativeValue : string.Empty;

        if (val is not null && val.Type == AlfaValueType.Text)
        {
            cell.Placeholder = PlaceholderFactory.GetPlaceholderForValueType(pm.ModelSource, val.Type);
        }

        // Inherited cells keep whatever change behaviour they already have. Others map
        // SubmitDataSet and TriggerValueChanged to their names, and anything else to null.
        if (!cellInfo.IsInherited)
        {
            cell.OnChangeBehavior = cellInfo.ValueChangeBehaviour == DsInfoBase.ValueChangeAction.SubmitDataSet
                    ? "SubmitDataSet"
                    : cellInfo.ValueChangeBehaviour == DsInfoBase.ValueChangeAction.TriggerValueChanged
                    ? "TriggerValueChanged"
                    : null;
        }

        return cell;
    }

    /// <summary>
    /// True for both Color.Transparent and Color.Empty, so either one suppresses a colour.
    /// </summary>
    private bool IsColorEmpty(Color aColor)
    {
        if (aColor == Color.Transparent || aColor == Color.Empty)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fills Value and FormattedDateTimeText from the helper and returns the display text. Callers
    /// keep that text, because Value may later be replaced.
    /// </summary>
    private string? SetCellModelValue(DatasetCellModel aCell, AlfaValue? val, AlfaPresentationDataSet poDataset)
    {
        var (valueObj, text, formattedDateTimeText) = this._valueFieldFactoryHelper.GetUniversalAndStringValues(val, poDataset, this._pathManager);
        aCell.Value = valueObj;
        aCell.FormattedDateTimeText = formattedDateTimeText;

        return text;
    }

    /// <summary>
    /// Sets the cell's value, kind flags, icons, links, colours and translation state. The Color
    /// subtype, Boolean values, empty editable text, Url subtypes and successful external links
    /// each end the method early, so later steps apply only to the rest. At the end, Value falls
    /// back to the display text when still null.
    /// </summary>
    private void CreateValueCell(DatasetCellModel aCell, AlfaDataSetCellInfo? aCellInfo, AlfaValue? aVal, AlfaPresentationDataSet poDataset, AlfaDataSetColInfo colInfo)
    {
        var subType = AlfaDataSetColSubType.None;
        if (aCellInfo is not null)
            subType = aCellInfo.SubType;
        var text = this.SetCellModelValue(aCell, aVal, poDataset);

        // IsPicture is true for both the Picture and the Action subtype.
        aCell.IsColor = aCellInfo is not null && aCellInfo.SubType == AlfaDataSetColSubType.Color;
        aCell.IsPicture = (aCellInfo is not null && aCellInfo.SubType == AlfaDataSetColSubType.Picture) || aCellInfo is not null && aCellInfo.SubType == AlfaDataSetColSubType.Action;
        aCell.IsUrl = aVal is not null && aVal.Type == AlfaValueType.Url;

        if (aCellInfo is not null)
        {
            // For text values, Value becomes the display text. Rich-text cells also get
            // image-upload limits: 100K in the message and 102400 bytes as the limit, which is 100
            // × 1024.
            if (aVal is AlfaTextValue textVal)
            {
                aCell.RichTextSupport = aCellInfo.RichTextSupport;
                aCell.Value = text;

                if (aCell.RichTextSupport.Value)
                {
                    aCell.UploadRestrictions = new FileUploadRestrictionsModel
                    {
                        AllowedFileExtensions = AlfaImage.GetAllowedImageFileExtensions().ToArray(),
                        InvalidMaxFileSizeMessage = string.Format(Tr.Translate("The size of image must be less than {0}K"), 100L),
                        MaxFileSizeBytes = 102400L
                    };
                }

                 // With a model source present, rich text is re-rendered for the current culture's
                 // LCID and the default culture's base culture.
                 if (poDataset.ModelSource != null && aCellInfo.RichTextSupport)
                    aCell.Text = textVal.GetRichText(poDataset.ModelSource.CurrentCulture.LCID,poDataset.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture);
            }

        }
        // Only an explicit alignment is sent; otherwise null. The subtype cases below may set it
        // again.
        aCell.TextHorizontalAlignment = aCellInfo?.IsAlignmentExplicitlySet == true
                    ? _intenralHorAlignmentToPresModelHorAlignmentMap[aCellInfo.Alignment]
                    : null;

        var additionalPic = aCellInfo?.AdditionalPicture;
        if (!string.IsNullOrEmpty(additionalPic))
        {
            // Expects "<type>:<name>". Only the segment after the first colon is used as the name,
            // so "a:b:c" gives "b". Without a colon the whole string is also tried as a type, and
            // a failed parse falls back to System.
            var subPictureStrings = additionalPic.Split(':');
            if (subPictureStrings.Length > 1)
            {
                additionalPic = subPictureStrings[1];
            }
            if (!Enum.TryParse<AlfaIconType>(subPictureStrings[0], out var iconType))
            {
                iconType = AlfaIconType.System;
            }
            aCell.SecondaryIconPath = _pathManager.GetGalleryIconVirtualPath(additionalPic, iconType);
            aCell.SecondaryIconAltText = aCellInfo?.AdditionalPictureAltText;
        }

        // Reset before the subtype cases, so cells without a matching case end up with the default
        // position.
        aCell.IconPosition = default(HorizontalAlignmentStyle);
        switch (subType)
        {
            case AlfaDataSetColSubType.SysIcon:
            case AlfaDataSetColSubType.SysIconText:
            case AlfaDataSetColSubType.TextSysIcon:
                {
                    string? icon = aCellInfo?.Data;
                    // A SysIcon cell without Data may carry its icon in the value itself, as
                    // "SysIcon:<name>".
                    if (aCellInfo is not null && string.IsNullOrEmpty(icon) && subType == AlfaDataSetColSubType.SysIcon && aCell.Value is not null)
                    {
                        if (aCell.Value is string l_str_check && l_str_check.StartsWith(aCellInfo.SubType.ToString() + ":"))
                        {
                            icon = l_str_check;
                        }
                    }
                    if (!string.IsNullOrEmpty(icon))
                    {
                        // The prefix is the subtype name plus a colon and is stripped only at the
                        // start. For example "SysIconText:warn" gives "warn", while "warn" is kept
                        // as it is.
                        var iconPrefix = $"{(aCellInfo is not null ? aCellInfo.SubType.ToString() : null)}:";
                        if (icon.IndexOf(iconPrefix) == 0)
                        {
                            icon = icon[iconPrefix.Length..];
                        }
                        if (!string.IsNullOrEmpty(icon))
                        {
                            aCell.IconPath = _pathManager.GetSystemIconVirtualPath(icon);
                            // takes precedence over AlfaDataSetColSubType icon position
                            if (subType == AlfaDataSetColSubType.SysIconText)
                            {
                                aCell.IconPosition = HorizontalAlignmentStyle.Left;
                            }
                            else if (subType == AlfaDataSetColSubType.SysIcon)
                            {
                                aCell.IconPosition = HorizontalAlignmentStyle.Center;
                            }
                            else if (subType == AlfaDataSetColSubType.TextSysIcon)
                            {
                                aCell.IconPosition = HorizontalAlignmentStyle.Right;
                            }
                        }
                    }

                    // The alt text is chosen only when alignment is explicit and an icon filter
                    // exists. The first non-empty of these wins: filter alt text, cell alt text,
                    // filter legend, and then the cell legend.
                    if (aCellInfo?.IsAlignmentExplicitlySet == true)
                    {
                        aCell.TextHorizontalAlignment = _intenralHorAlignmentToPresModelHorAlignmentMap[aCellInfo.Alignment];
                        if (aCellInfo.IconFilter is not null)
                        {
                            aCell.IconAltText = !string.IsNullOrEmpty(aCellInfo.IconFilter.IconAltText)
                                ? aCellInfo.IconFilter.IconAltText
                                : !string.IsNullOrEmpty(aCellInfo.IconAltText)
                                ? aCellInfo.IconAltText
                                : !string.IsNullOrEmpty(aCellInfo.IconFilter.LegendText)
                                ? aCellInfo.IconFilter.LegendText
                                : aCellInfo.LegendText;
                        }
                    }
                }
                break;
            case AlfaDataSetColSubType.Action:
            case AlfaDataSetColSubType.Progress:
            case AlfaDataSetColSubType.Icon:
                {
                    aCell.MayHaveIcon = true;
                    string? icon = aCellInfo?.Data;

                    // An Action cell without Data uses its string value as the icon, unless that
                    // value parses as an ATTRIBUTE_BUTTON icon.
                    if (aCellInfo is not null
                      && string.IsNullOrEmpty(icon)
                        && subType == AlfaDataSetColSubType.Action
                        && aCell.Value is string val
                        && AlfaIconManager.ParseIconFullName(val).Type != AlfaIconType.ATTRIBUTE_BUTTON)
                    {
                        icon = val;
                    }

                    // Each name is split at its first colon only when the colon is neither the
                    // first nor the last character. The part before the colon is parsed as the
                    // type and the rest is the name; otherwise the icon manager's type for the
                    // whole string is used. For example "System:star" gives name "star", and
                    // ":star" is kept whole.
                    var iconNamesArray = aCellInfo?.IconNames;
                    if (iconNamesArray is not null && iconNamesArray.Count > 0)
                    {
                        var urls = new List<string>();
                        for (int i = 0; i < iconNamesArray.Count; i++)
                        {
                            string iconName = iconNamesArray[i];
                            int splitIndex = iconName.IndexOf(':');
                            var iconType = pm.ModelSource.IconManager.GetIconType(iconName);
                            if (splitIndex > 0 && splitIndex < iconName.Length - 1)
                            {

                                _ = Enum.TryParse(iconName[0..splitIndex], out iconType);
                                iconName = iconName[(splitIndex + 1)..];
                            }
                                if (!string.IsNullOrEmpty(iconName))
                                {
                                    urls.Add(_pathManager.GetGalleryIconVirtualPath(iconName, iconType));
                                }
                            
                        }

                        aCell.IconPaths = urls;
                        aCell.IconPosition = this._colSubtypeToHorAlignmentMap[subType];
                    }

                    // The full name is split into type and value. The ATTRIBUTE_BUTTON type is
                    // replaced with the icon manager's type for the value, and that path overrides
                    // any IconPosition set from IconNames.
                    if (!string.IsNullOrEmpty(icon))
                    {
                        var assignedIconDescription = AlfaIconManager.ParseIconFullName(icon); 
                        var type = assignedIconDescription.Type;
                        icon = assignedIconDescription.Value;
                        if (type == AlfaIconType.ATTRIBUTE_BUTTON)
                        {
                            type = pm.ModelSource.IconManager.GetIconType(icon);
                        }

                        if (!string.IsNullOrEmpty(icon))
                        {
                            aCell.IconPath = _pathManager.GetGalleryIconVirtualPath(icon, type);
                            aCell.IconPosition = this._colSubtypeToHorAlignmentMap[subType];
                        }
                    }

                    if (aCellInfo?.IsAlignmentExplicitlySet == true)
                    {
                        aCell.TextHorizontalAlignment = _intenralHorAlignmentToPresModelHorAlignmentMap[aCellInfo.Alignment];
                        if (aCellInfo.IconFilter is not null)
                        {
                            aCell.IconAltText = !string.IsNullOrEmpty(aCellInfo.IconFilter.IconAltText)
                                ? aCellInfo.IconFilter.IconAltText
                                : !string.IsNullOrEmpty(aCellInfo.IconAltText)
                                ? aCellInfo.IconAltText
                                : !string.IsNullOrEmpty(aCellInfo.IconFilter.LegendText)
                                ? aCellInfo.IconFilter.LegendText
                                : aCellInfo.LegendText;
                        }
                    }
                }
                break;
            // The display text is parsed as an HTML colour, and any parse error is swallowed. Only
            // a parsed colour sets BgColor to the original text. The return then skips every later
            // step, including the final Value fallback.
            case AlfaDataSetColSubType.Color:
                {
                    var color = Color.Empty;
                    try
                    {
                        color = ColorTranslator.FromHtml(text);
                    }
                    catch
                    {
                    }
                    if (color != Color.Empty)
                    {
                        aCell.BgColor = text;
                    }
                }
                return;
        }


        // A defined picture value puts its icon on the left, with the picture's name as alt text.
        // Value becomes the icon path when it is a string.
        if (aVal is not null && aVal.Type == AlfaValueType.Picture && aVal.Defined())
        {
            var datum = ((AlfaPicValue)aVal).Datum;
            aCell.IconPosition = HorizontalAlignmentStyle.Left;
            aCell.IconAltText = datum.Name;
            aCell.MayHaveIcon = true;
            if (aCell.Value is not null && aCell.Value is string)
            {
                aCell.IconPath = (string)aCell.Value;
            }
        }

        // Booleans always return here. Under the Combo style they also get a selected range built
        // from the column's boolean range.
        if (aVal is not null && aVal.Type == AlfaValueType.Boolean)
        {
            if (this._valueFieldFactoryHelper.BooleanStyle == ValueFieldFactoryHelper.BoolStyle.Combo)
            {
                aCell.Text = text;

                var combo_range = pm.ModelSource.Context.CreateStringDataSet(this._valueFieldFactoryHelper.GetBooleanRange(colInfo.QueryProperty),
                    bEmptyLine: false, bSort: false);

                this._valueFieldFactoryHelper.SetRangeSelection(AlfaValueType.Boolean, combo_range, aVal);
                this._valueFieldFactoryHelper.GenerateFieldRangeUsingSelectedRows(aCell, combo_range);
            }
            return;
        }

        // Empty editable cells stop here. Translatable ones are marked so the client can show a
        // translation icon at the default position.
        if (string.IsNullOrEmpty(text) && aCell.IsEditable.GetValueOrDefault(false))
        {
            if (IsTranslatablePropertyTranlatableUI(aCellInfo, colInfo))
            {
                aCell.MayHaveIcon = true;
                aCell.IconPosition = default(HorizontalAlignmentStyle);
            }
            return;
        }

        // Url-subtype cells skip link and colour handling, and the final Value fallback too.
        if (subType == AlfaDataSetColSubType.Url)
        {
            return;
        }

        if (aVal is not null && aVal.Defined())
        {
            // DisableCellNavigation on the dataset turns off both internal and external links.
            var navigate = !poDataset.DataSet.Info.DisableCellNavigation;
            if (aCellInfo != null)
            {
                if (aCellInfo.BgColor != Color.Empty)
                {
                    aCell.BgColor = ColorTranslator.ToHtml(aCellInfo.BgColor);
                }

                // Runs only when the data culture is neither invariant nor primary, and the column
                // maps to a property. For an untranslated value the native text is saved, and text
                // and value are cleared so the cell shows empty with a marker. A translated value
                // keeps its text and only gets the marker.
                if (this._currentDataCulture != CultureInfo.InvariantCulture.LCID &&
                    this._currentDataCulture != this._primaryCulture &&
                    colInfo.QueryProperty is not null && colInfo.QueryProperty.IsProperty)
                {
                    var prop = colInfo.QueryProperty.GetProperty(pm.ModelSource);
                    var cls = pm.ModelSource.FindClassByName(colInfo.QueryProperty.ClassName);
                    if (cls is not null && cls.EnableInstanceTranslation && prop is not null && prop.IsTranslatable is true)
                    {
                        if (!aVal.TranslationDefined())
                        {
                            aCell.NativeValue = !string.IsNullOrEmpty(aCell.Text) ? aCell.Text : text;
                            //Setting to native values when datum has rich contetnt
                            if (cls.GetEffectiveHasRichText(prop))
                            {
                                aCell.NativeHtmlValue = !string.IsNullOrEmpty(aCell.Text) ? aCell.Text : text;
                                if (aVal is AlfaTextValue textVal)
                                {
                                    aCell.NativeValue = textVal.Datum.ToString();
                                }
                            }

                            aCell.Text = string.Empty;
                            aCell.Value = null;
                            text = string.Empty;
                            aCell.MayHaveIcon = true;
                            aCell.IconPosition = default(HorizontalAlignmentStyle);
                        }
                        else
                        {
                            aCell.MayHaveIcon = true;
                            aCell.IconPosition = default(HorizontalAlignmentStyle);
                        }

                    }
                }

                if (aCellInfo.BorderColor != Color.Empty)
                {
                    aCell.BorderColor = ColorTranslator.ToHtml(aCellInfo.BorderColor);
                }

                // A string Tag equal to the value's translated string replaces the cell text.
                if (aCellInfo.Tag is string && ((string)aCellInfo.Tag) == aVal.ToTranslatedString())
                {
                    aCell.Text = (string)aCellInfo.Tag;
                }

                if (aCellInfo.SubType == AlfaDataSetColSubType.Progress)
                {
                    if (!(aCell.IsRange ?? false) && !string.IsNullOrEmpty(text))
                    {
                        aCell.Text = text;
                    }
                }

                // Plain cells with a colour filter and no Tag are marked for an icon only when
                // some colour is present, and their text is set again from the display text.
                if (aCellInfo.SubType == AlfaDataSetColSubType.None && aCellInfo.ColorFilter is not null && aCellInfo.Tag == null)
                {
                    if (!(aCell.IsRange ?? false))
                    {
                        if (!IsColorEmpty(aCellInfo.FgColor) || !IsColorEmpty(aCellInfo.BgColor) || !IsColorEmpty(aCellInfo.BorderColor))
                        {
                            aCell.MayHaveIcon = true;
                            aCell.IconPosition = default(HorizontalAlignmentStyle);
                            if (!string.IsNullOrEmpty(text))
                            {
                                aCell.Text = text;
                            }
                        }
                    }
                }

                // A link filter builds an internal link, filling empty text first from the
                // translated value and then from the display text. Email, Url and File values try
                // an external link, and success returns before the Real formatting and Value
                // fallback.
                if (navigate)
                {
                    if (aCellInfo.LinkFilter is not null)
                    {
                        if (string.IsNullOrEmpty(aCell.Text))
                        {
                            var value = aVal.ToTranslatedString();
                            if (string.IsNullOrEmpty(value))
                            {
                                value = text;
                            }
                            aCell.Text = value;
                        }
                        this.CreateInternalLinkCell(aCell, aCellInfo, text);
                    }
                    else if (aVal.Type is AlfaValueType.Email || aVal.Type is AlfaValueType.Url || aVal.Type is AlfaValueType.File)
                    {
                        if (this.CreateExternalLinkCell(aCell, aVal))
                        {
                            return;
                        }
                    }
                }


                // The value is rounded to two places and shown with "N2" in the current culture.
                // For example, a rounded 1234.5 shows as "1,234.50" under en-US.
                if (aVal.Type == AlfaValueType.Real)
                {
                    var d = AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod.Invoke(((AlfaRealValue)aVal).Datum, 2);
                    aCell.Text = d.ToString("N2");
                }
            }
            else if (navigate)
            {
                if (aVal.Type is AlfaValueType.Url && this.CreateExternalLinkCell(aCell, aVal))
                {
                    return;
                }
            }
        }

        // Value falls back to the display text only when still null and the text is not empty.
        if (!string.IsNullOrEmpty(text))
        {
            if (aCell.Value == null)
            {
                aCell.Value = text;
            }
        }
    }

    /// <summary>
    /// Uses the same culture, property and class test as the translation step of CreateValueCell,
    /// but only reports the result.
    /// </summary>
    private bool IsTranslatablePropertyTranlatableUI(AlfaDataSetCellInfo aCellInfo, AlfaDataSetColInfo colInfo)
    {
        if (aCellInfo is not null &&
                    this._currentDataCulture != CultureInfo.InvariantCulture.LCID &&
                    this._currentDataCulture != this._primaryCulture &&
                    colInfo.QueryProperty is not null && colInfo.QueryProperty.IsProperty)
        {
            var prop = colInfo.QueryProperty.GetProperty(pm.ModelSource);
            var cls = pm.ModelSource.FindClassByName(colInfo.QueryProperty.ClassName);
            if (cls is not null && cls.EnableInstanceTranslation && prop is not null && prop.IsTranslatable is true)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// ParseViewLink may rewrite linkStr through the ref argument. A view type of 0 falls back to
    /// the filter's LinkType, and if that is still 0 no URL is set. Empty text falls back to the
    /// filter's Data, and then to the given default text.
    /// </summary>
    private void CreateInternalLinkCell(DatasetCellModel aCell, AlfaDataSetCellInfo aCellInfo, string aDefaultText)
    {
        if (aCellInfo.LinkFilter is not null)
        {
            aCell.Hint = aCellInfo.LinkFilter.LegendText;
            var linkStr = aCellInfo.LinkFilter.Arg;
            var viewType = AlfaObjectDef.ParseViewLink(ref linkStr);
            if (viewType == 0)
            {
                viewType = aCellInfo.LinkFilter.LinkType;
            }

            if (viewType != 0)
            {
                var link = ApplicationLinkFactory.GetLink(
                    pm.ModelSource,
                    viewType, linkStr,
                    aCellInfo.Reference,
                    "",
                    null,
                    pm.App.ViewMode == AppViewMode.ReadOnly,
                    "");
                aCell.RefUrls = new string[] { link };
                aCell.MayHaveIcon = true;
            }

            if (string.IsNullOrEmpty(aCell.Text))
            {
                aCell.Text = aCellInfo.LinkFilter.Data;
                aCell.MayHaveIcon = true;
                if (string.IsNullOrEmpty(aCell.Text))
                {
                    aCell.Text = aDefaultText;
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when Href, Value and the "_blank" target have been set. Any other outcome
    /// leaves the cell unchanged and returns false, including an exception, which is logged at
    /// debug level.
    /// </summary>
    private bool CreateExternalLinkCell(DatasetCellModel aCell, AlfaValue aVal)
    {
        bool l_Ret = false;
        try
        {
            string l_Label = "";
            string l_Link = "";
            if (aVal is null || !aVal.Defined()) return l_Ret;

            if (aVal.Type == AlfaValueType.Email)
            {
                var l_strVal = (AlfaStrValue)aVal;
                l_Label = l_strVal.Datum;
                l_Link = l_strVal.Datum;
            }
            else if (aVal.Type == AlfaValueType.File)
            {
                var l_strVal = (AlfaTextValue)aVal;
                l_Label = l_strVal.Datum;
                l_Link = l_strVal.Datum;

                if (string.IsNullOrEmpty(l_Label))
                {
                    l_Label = l_Link;
                }
            }
            else if (aVal.Type == AlfaValueType.Url)
            {
                var l_uri = ((AlfaUrlValue)aVal).Datum;
                l_Label = l_uri.Name;
                l_Link = l_uri.Link;
                // Url labels become the name and link on two lines, or just the link when the name
                // is empty.
                l_Label = string.IsNullOrEmpty(l_Label) ? l_Link : l_Label + "\r\n" + l_Link;

                // The part after the '?' is passed through HttpUtility.UrlPathEncode, and the path
                // part is kept as it is.
                if (l_Link.Contains('?'))
                {
                    var l_uriParts = l_Link.Split('?');

                    l_Link = l_uriParts[0] + "?" + System.Web.HttpUtility.UrlPathEncode(l_uriParts[1]);
                }
            }
            else
            {
                return l_Ret;
            }

            // Server variables are applied only when the link contains "$", and the link is
            // trimmed first.
            if (l_Link.Contains("$"))
            {
                l_Link = pm.ModelSource.ApplyServerVarsTo(l_Link.Trim());
            }

            if (l_Link.IndexOf("www.") == 0)
            {
                l_Link = "http://" + l_Link;
            }

            // Only absolute, well-formed http or https links are accepted. An Email or File value
            // therefore becomes a link only when its text itself is such an address.
            if ((l_Link.IndexOf("http://") != 0) && (l_Link.IndexOf("https://") != 0))
            {
                return l_Ret;
            }

            if (!Uri.IsWellFormedUriString(l_Link, UriKind.Absolute))
            {
                return l_Ret;
            }

            aCell.Href = l_Link;
            aCell.Value = l_Label;
            aCell.LinkTarget = "_blank";
            l_Ret = true;
        }
        catch (Exception e)
        {
            LogHelper.WriteDebug(LogSubjects.Performance, e.Message, e);
        }

        return l_Ret;
    }
    #endregion

    /// <summary>
    /// Formats the expanded row IDs with the invariant culture, for example [3, 7] becomes ["3",
    /// "7"], and adds the base control properties.
    /// </summary>
    public DatasetExpandedRowsInfoModel CreateExpandedRowsInfoModel(IEnumerable<int> expandedRowIDs, AlfaControl ctrl)
    {
        var rowIDStrings = expandedRowIDs.Select(rid => rid.ToString(CultureInfo.InvariantCulture)).ToArray();
        var res = new DatasetExpandedRowsInfoModel { ExpandedRowIDs = rowIDStrings };
        this.SetBaseControlProps(res, ctrl);

        return res;
    }

    private void CreateExpandedRowsModelProperties(PresentationDatasetModel poModel, IEnumerable<int> expandedRowIDs)
    {
        // returning null because system.text.json cannot deserialize null to empty array
        var rowIDStrings = expandedRowIDs.Select(rid => rid.ToString(CultureInfo.InvariantCulture)).ToArray();
        // An empty list is sent as null, and for example [3, 7] becomes ["3", "7"].
        poModel.ExpandedRowIDs = rowIDStrings.Length != 0 ? rowIDStrings : null;
    }

    /// <summary>
    /// Requires Create to return a PresentationDatasetModel. The InlineErrorModel that Create
    /// returns for an empty dataset without a toolbar fails this cast. The given expanded IDs
    /// replace any set during the build.
    /// </summary>
    public DatasetLevelResponseModel CreateExpandRowResponseModel(AlfaControl control, IEnumerable<int> expandedRowIDs)
    {
        var model = (PresentationDatasetModel)this.Create(control);
        this.CreateExpandedRowsModelProperties(model, expandedRowIDs);

        var response = new DatasetLevelResponseModel
        {
            DatasetModel = model
        };
        return response;
    }

    /// <summary>
    /// Maps all three internal alignments. Explicit column and cell alignments are looked up here.
    /// </summary>
    private static readonly Dictionary<HorizontalAlignment, HorizontalAlignmentStyle> _intenralHorAlignmentToPresModelHorAlignmentMap = new()
    {
        { HorizontalAlignment.Left, HorizontalAlignmentStyle.Left },
        { HorizontalAlignment.Right, HorizontalAlignmentStyle.Right },
        { HorizontalAlignment.Center, HorizontalAlignmentStyle.Center },
    };
    /// <summary>
    /// Gives the selection-mode name sent to the client for each of the three modes
    /// GetSelectionMode can return.
    /// </summary>
    private static readonly Dictionary<DataSetSelMode, string> _selectionModesMap = new()
    {
        { DataSetSelMode.None, "None" },
        { DataSetSelMode.Single, "Single" },
        { DataSetSelMode.Multiple, "Multiple" },
    };
}
