/*
 * Builds the response models for a content area: a page for each menu item under the object view's
 * content root, and a content item for each button under a page. Create is the entry point. It
 * stores the object view in ov and any matching class content area settings in caClassSettings.
 * CreatePages and CreateItems then read those fields to resolve captions, navigation links and
 * toolbars, so one instance carries state from a Create call into the helpers it calls. The
 * toolbar-state and fetch-request builders work from their arguments alone. The static link
 * helpers are public so callers can build the same item links without an instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataQuality;
using AlfaCore.DataQualityRules;
using AlfaCore.Infrastructure;
using AlfaCore.ModelSource.ModelSourceServices;
using ObdaLix;
using PrideRen.DataWorkbench;
using PrideRen.Infrastructure;
using MibeNor.Model.Configuration;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels;
using MibeNor.Model.Response.ContentArea;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace PrideRen.Model;

public class ContentAreaModelFactory : BasePresentationFactory
{
    private readonly IRuntimePathManager _pathManager;
    private readonly IViewModelFactory _viewModelFactory;
    private readonly PrideRen.NextGen.PresentationModelFactories.PresentationObjectToolbarModelFactory _toolbarFactory;
    private readonly CA_CustomizationManager _caCustMan;
    private readonly IOptions<BriritorRuntimeOptions> _runtimeOptions;
    private readonly Lazy<ViewHostingModelFactory> _viewHostingModelFactory;
    private readonly Lazy<PrideRen.NextGen.PresentationModelFactories.CategorizedVisualItemFactory> _cviModelFactory;

    /// <summary>
    /// The object view from the most recent Create call. CreateItems and GetItemNavigationLink read
    /// it instead of taking it as a parameter, so they depend on Create having run first.
    /// </summary>
    private AlfaObjectView ov;

    private AlfaModelSource ms;

    /// <summary>
    /// Content area settings for the view's class whose Name matches the object view name. When
    /// present, non-empty page and item captions from these settings replace the button captions.
    /// </summary>
    private ClassContentAreaSettings caClassSettings;

    private const string MoreHorizontalTealIcon = "more_horizontal_teal.png";

    public ContentAreaModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, IViewModelFactory viewModelFactory, PrideRen.NextGen.PresentationModelFactories.PresentationObjectToolbarModelFactory toolbarFactory, IRuntimePathManager pathManager, CA_CustomizationManager caCustMan, IUserSessionModelSourceAccessor msAccessor, IOptions<BriritorRuntimeOptions> runtimeOptions, IServiceProvider serviceProvider) : base(aPmAccessor)
    {
        _viewModelFactory = viewModelFactory;
        _toolbarFactory = toolbarFactory;
        _pathManager = pathManager;
        _caCustMan = caCustMan;
        ms = msAccessor.UserModelSource;
        _runtimeOptions = runtimeOptions;
        // The two factories are resolved from the service provider only on first access to Value.
        // A render with no preview views and no categorized visual items therefore never requests
        // them.
        _viewHostingModelFactory = new Lazy<ViewHostingModelFactory>(() => serviceProvider.GetRequiredService<ViewHostingModelFactory>());
        _cviModelFactory = new Lazy<PrideRen.NextGen.PresentationModelFactories.CategorizedVisualItemFactory>(() => serviceProvider.GetRequiredService<PrideRen.NextGen.PresentationModelFactories.CategorizedVisualItemFactory>());
    }

    /// <summary>
    /// Fills the scalar fields of the model, then delegates page construction to CreatePages. This
    /// throws InvalidOperationException when the content root has no menu items.
    /// </summary>
    public ResponseModelPart Create(AlfaObjectView objectView)
    {
        ov = objectView;
        string caption = ov.Caption;

        // Class settings are looked up only when the view is bound to an instance reference.
        // FirstOrDefault yields null when no content area has the view's name.
        if (!AlfaReference.IsNullOrEmpty(ov.BaseReference))
        {
            AlfaClassSettings clsSettings = objectView.View.GetViewClassSettings();
            if (clsSettings != null)
            {
                caClassSettings = clsSettings.ContentAreas
                    .Where(c => c.Name == ov.Name).FirstOrDefault();
            }
        }

        ContentAreaModel model = new ContentAreaModel();
        model.Id = objectView.Id;
        model.Caption = objectView.Caption;
        model.ViewID = objectView.View.Id;
        model.FetchItemEvent = PresentationEventType.ContentArea_FetchItemContent.ToString();
        model.ChangePageCaptionEvent = PresentationEventType.ContentArea_ChangePageCaption.ToString();
        model.OpenItemEvent = PresentationEventType.ObjectView_OpenItem.ToString();
        model.SaveCustomSettingsEvent = PresentationEventType.CA_SaveClientLayoutSettings.ToString();
        model.DWBSwitchPerspectiveCommand = ButtonOperation.DWB_SwitchPerspective.ToString();
        model.LayoutCsmDataTag = "csmlayout";
        model.LayoutCsmData = _caCustMan.GetSelectedPageLayoutString(objectView);
        model.MoreTextCaption = Tr.Translate("More");
        model.AutoHideContentPageTabs = objectView.ObjectViewDef?.AutoHideContentPageTabs;

        // ItemsAdded is a one-shot flag. It is copied to the model and cleared on the view, so the
        // next Create reports false unless items are added again in between.
        if (objectView.ItemsAdded)
        {
            model.ItemsAdded = true;
            objectView.ItemsAdded = false;
        }

        // A blank icon leaves model.Icon null. Otherwise the icon type comes from the model
        // source's icon manager and picks the gallery virtual path.
        string icon = objectView.GetIcon();
        if (!string.IsNullOrWhiteSpace(icon))
        {
            AlfaIconType iconType = objectView.ModelSource.IconManager.GetIconType(icon);
            model.Icon = new IconModel
            {
                IconSourceType = IconModel.IconSourceTypes.Url,
                IconSource = _pathManager.GetGalleryIconVirtualPath(icon, iconType)
            };
        }

        // A view without a base reference is never read-only. A bound view is read-only only when
        // the rights manager reports the instance as not editable.
        model.IsReadOnly = !AlfaReference.IsNullOrEmpty(objectView.BaseReference) && !pm.ModelSource.RightsManager.IsInstanceEditable(objectView.BaseReference);

        // Runs last because it sets Pages, SelectedTabIndex and TableOfContentMode on the already
        // populated model.
        CreatePages(objectView, model);

        return model;
    }

    public ContentAreaFetchItemsRequestModel CreateFetchItemsRequest(AlfaObjectView objView)
    {
        // Requests every created view by passing the IDs of all their hosting buttons. The
        // intersection in CreateRequestFetchSpecificItems then keeps them all.
        IEnumerable<string> hostingContentAreaButtonIDs = objView.GetCreatedViews().Select(vw => vw.HostingContentAreaItemButton.Id);
        return CreateRequestFetchSpecificItems(objView, hostingContentAreaButtonIDs);
    }

    public ContentAreaFetchItemsRequestModel CreateRequestFetchSpecificItems(AlfaObjectView objView, IEnumerable<string> hostingContentAreaButtonIDs)
    {
        string aViewId = objView.View.Id;
        // Keeps only requested IDs that belong to a created view, in created-view order, with
        // duplicates removed by Intersect. For example, created A and B with requested B, C and B
        // gives [B].
        var itemIds = objView.GetCreatedViews()
            .Select(vw => vw.HostingContentAreaItemButton.Id)
            .Intersect(hostingContentAreaButtonIDs)
            .ToArray();

        return new ContentAreaFetchItemsRequestModel
        {
            ContentAreaID = ContentAreaModel.GetContentAreaID(objView.Id),
            ItemButtonIDsToFetch = itemIds
        };
    }

    /// <summary>
    /// Reports enabled or disabled state only for the six data workbench toolbar operations listed
    /// below. Other buttons are skipped, and a view without a content area toolbar yields an empty
    /// MenuState.
    /// </summary>
    public ConenteAreaToolbarStateModel CreateToolbarState(AlfaView aView)
    {
        List<MenuItemStateModel> itemStates = new List<MenuItemStateModel>();

        AlfaPresentationObject toolbar = aView?.ObjectViewForContenArea?.Toolbar;
        if (toolbar != null)
        {
            var toolbarState = _toolbarFactory.CreateToolbarState(toolbar).MenuState;
            // Indexes the toolbar factory's menu states by the last segment of their path.
            // ToDictionary throws ArgumentException if two states share that segment.
            Dictionary<string, MenuItemStateModel> byItemId = toolbarState.ToDictionary(
                its => its.Path.Last(), 
                its => its
            );

            aView?.ObjectViewForContenArea?.Toolbar?.Buttons.ForEach(item =>
            {
                switch (item.Operation)
                {
                    case ButtonOperation.DWBGroupsList_PerspectiveMenu:
                    case ButtonOperation.DWBWrapText:
                    case ButtonOperation.DWBSummaryBar:
                    case ButtonOperation.DWBIndicatorBar:
                    case ButtonOperation.DWBShowTree:
                    case ButtonOperation.DWBShowGroups:
                        {
                            string itemId = item.Id;

                            // In CustomizeObjectView test mode, every listed button not marked to
                            // apply at design time is disabled. This changes the button itself, so
                            // the disabled state remains after this call.
                            if (aView != null && aView.TestMode == AlfaViewTestMode.CustomizeObjectView && item.ApplyTo != AlfaButton.ButtonApplyToDesignTime.ToString())
                            {
                                item.Enabled = false;
                            }
                            
                            var state = new MenuItemStateModel
                            {
                                Id = item.Id,
                                IsDisabled = !item.Enabled
                            };
                            
                            // The button ID must match the last path segment of a menu state from
                            // the toolbar factory. Otherwise the indexer throws
                            // KeyNotFoundException.
                            state.Path = byItemId[itemId].Path;
                            itemStates.Add(state);
                        }
                        break;
                    default:
                        break;
                }
            });
        }

        return new ConenteAreaToolbarStateModel
        {
            ParentViewId = aView?.Id,
            MenuState = itemStates
        };
    }
    /// <summary>
    /// Builds one page per content root menu item in order, picks the selected tab, and stores
    /// pages, selection and table-of-contents mode on the area model.
    /// </summary>
    private void CreatePages(AlfaObjectView objectView, ContentAreaModel areaModel)
    {
        int? selectedIndex = null;
        AlfaButtonArray btnArr = objectView.ContentRoot.MenuItems;
        string viewId = objectView.View.Id;

        if (btnArr.Count == 0)
        {
            throw new InvalidOperationException(@"Content area cannot be created because it doesn't contain any items");
        }

        AlfaButton tabRoot = objectView.TabRoot;
        // The selected tab is looked up only when HasMoreThanOneButtonRootItem returns true.
        // Otherwise no page is marked selected here and the index falls back to 0.
        bool allButtonsInContentArea = objectView.View.HasMoreThanOneButtonRootItem();
        PresentationObjectToolbarModel toolbar = null;
        if(objectView.Toolbar != null)
        {
            // This single toolbar model is assigned to every page, so all pages share one object.
            // Changing it for one page changes it for all.
            toolbar = _toolbarFactory.Create(objectView.Toolbar, AlfaIconType.OV);
        }

        List<ContentPageModel> pages = new List<ContentPageModel>();
        bool isTableOfContentsMode = false;
        for (int i = 0, count = btnArr.Count; i < count; i++)
        {
            AlfaButton btn = btnArr[i];
            string pageCaption = btn.Caption;

            if (caClassSettings != null)
            {
                // A settings caption replaces the button caption only when it is non-empty. A null
                // or empty setting keeps btn.Caption.
                var pageSettings = caClassSettings.GetCAPageSettings(btn.Name);
                if (pageSettings != null && !string.IsNullOrEmpty(pageSettings.Caption))
                {
                    pageCaption = pageSettings.Caption;
                }
            }

            bool allowMoveItems = objectView.AllowContentItemMove(btn);
            // The page name without its content area prefix is used to find the page's view entry
            // in the definition. The page is flagged new only when that entry has web status
            // Expand_New.
            string viewEntryNameRaw = objectView.GetPageNameWithoutCaNamePrefix(btn.Name);
            AlfaViewEntry viewEntryRaw = null;
            if (!string.IsNullOrEmpty(viewEntryNameRaw))
            {
                viewEntryRaw = objectView.ObjectViewDef.Entries.Find(viewEntryNameRaw);
            }
            bool pageIsNew = viewEntryRaw != null && viewEntryRaw.ContentAreaItemWebStatus == AlfaViewEntry.ContentAreaItemWebStatusTypes.Expand_New;

            // PageID joins the view ID and button ID with a dash. For example, view "v1" and
            // button "b7" give "v1-b7".
            ContentPageModel page = new ContentPageModel
            {
                Caption = pageCaption,
                PageID = viewId + "-" + btn.Id,
                ButtonID = btn.Id,
                AllowMoveContentPageItems = allowMoveItems,
                Toolbar = toolbar,
                IsNewExpandItem = pageIsNew
            };
            pages.Add(page);

            // Only the first selected button sets the index. Selected buttons found later are
            // ignored, and table-of-contents mode follows that first selected button's
            // OperationInfo.
            if (selectedIndex == null)
            {
                bool isSelected = allButtonsInContentArea && (tabRoot.FindButtonById(btn.Id)?.Selected ?? false);
                if (isSelected)
                {
                    selectedIndex = i;
                    isTableOfContentsMode = btn.OperationInfo == ObjectViewMode.TableOfContents.ToString();
                }
            }
            
            page.Items = CreateItems(areaModel, btn, viewId);
        }

        // Set Hamburger menu not Visible if only one page
        if (pages.Count == 1 && pages[0].Toolbar?.HamburgerMenu?.Items.FirstOrDefault(m => ButtonOperation.DWBShowContentPageStates.ToString().Equals(m.Command))is {} hiddenHamburgerMenuItem1)
        {
            hiddenHamburgerMenuItem1.Visible = false;
        }
        
        areaModel.TableOfContentMode = isTableOfContentsMode;
        // Falls back to the first tab when no button was selected. Since an empty button array
        // throws earlier, pages is never empty here, so the result is the found index or 0.
        areaModel.SelectedTabIndex = selectedIndex ?? (pages.Any() ? 0 : null);
        areaModel.Pages = pages;
    }

    /// <summary>
    /// Builds one content item per menu item of the page button. It combines runtime options stored
    /// on each item button, per-class caption overrides, view entry sizing and colors, toolbars,
    /// data quality findings and optional preview or categorized visual models.
    /// </summary>
    private List<ContentItemModel> CreateItems(ContentAreaModel areaModel, AlfaButton aBtn, string viewId)
    {
        List<ContentItemModel> items = new List<ContentItemModel>();
        // Preview hosting models are built only when the PictureContentItemsRendering experimental
        // option is Enabled.
        bool hasPreviewView = _runtimeOptions.Value.ExperimentalFeatures.PictureContentItemsRendering == BriritorRuntimeOptionsExperimentalFeatures.PictureContentItemsRenderingMode.Enabled;

        string aButnId = aBtn.Id;
        foreach (AlfaButton itemButton in aBtn.MenuItems)
        {
            string viewNavigationLink = string.Empty;
            // Only graphic views, and categorized visual items that have a view object, get a
            // caption link. All other items keep an empty string.
            if (ItemHasNavigationLink(itemButton))
            {
                viewNavigationLink = GetItemNavigationLink(itemButton);
            }

            AlfaView.HostingContentAreaItemTypes hostType = AlfaObjectView.GetPageItemType(itemButton);

            string persName = String.Empty;
            // Items default to 4 by 3. Runtime options with a ViewDef replace each dimension with
            // the view entry's value when that value is present.
            int width = 4;
            int height = 3;
            
            // A button without a Tag has no runtime options. Persistent name, size, colors and the
            // cached dummy presentation object then keep their defaults.
            ObjectViewRuntimeTagOptions btn = itemButton.Tag==null ? null : itemButton.OvRuntimeOptions();
            AlfaViewEntry viewEntry = btn?.ViewEntry;
            if (btn?.ViewDef != null)
            {
                persName = btn.PersistentNameForContentArea;
                width = viewEntry?.Width ?? width;
                height = viewEntry?.Height ?? height;
            }

            string contItemID = AlfaObjectView.GetContentItemId(viewId, aButnId, itemButton.Id);
            
            string foreColor = string.Empty;
            string backColor = string.Empty;
            bool isNew = false;
            if (viewEntry != null)
            {
                // Color.Empty maps to an empty string. Any other color becomes its HTML form; for
                // example, a color built from ARGB 255,0,0 gives "#FF0000".
                foreColor = (viewEntry.ForeColor != Color.Empty) ? ColorTranslator.ToHtml(viewEntry.ForeColor) : string.Empty;
                backColor = (viewEntry.BackColor != Color.Empty) ? ColorTranslator.ToHtml(viewEntry.BackColor) : string.Empty;
                isNew = viewEntry.ContentAreaItemWebStatus == AlfaViewEntry.ContentAreaItemWebStatusTypes.Expand_New;
            }

            bool hasEmbeddedCaption = DataWorkbench.AlfaDataWorkbench.HasEmbeddedCaption(itemButton.OvRuntimeOptions().ViewObject, pm.ModelSource, true);

            
            AlfaPresentationObject dummyPo = btn?.DummyPO;
            // When the runtime options hold no dummy presentation object, one is created from the
            // current object view and this item button. It receives a single DummyOperation menu
            // item with name and ID "d".
            if (dummyPo == null)
            {
                dummyPo = AlfaObjectView.CreateDummyPresentatioObject(ov, itemButton);
                dummyPo.RootButton.MenuItems.Add(new AlfaButton(ButtonOperation.DummyOperation) { Name = "d", Id = "d" });
            }

            string itemCaption = itemButton.Caption;
            if (caClassSettings != null)
            {
                // Item caption overrides are keyed by the page button name and the item's view
                // entry name. An empty override keeps the button caption.
                var itemSettings = caClassSettings.GetCAItemSettings(aBtn.Name, itemButton.OvRuntimeOptions().ViewEntry?.Name);
                if (itemSettings != null && !string.IsNullOrEmpty(itemSettings.Caption))
                {
                    itemCaption = itemSettings.Caption;
                }
            }

            var previewView = btn?.PreviewView;
            // The preview hosting model uses the same content item ID as ContentItemID. It is
            // built only when the experimental option is on and the runtime options carry a
            // preview view.
            ViewHostingModel viewHostingModel = hasPreviewView && previewView != null ? _viewHostingModelFactory.Value.CreateContentAreaItemHostingModel(previewView, AlfaObjectView.GetContentItemId(viewId, aBtn.Id, itemButton.Id)) : null;
            
            CategorizedVisualItemModel categorisedVisualItemModel = null;
            if (hostType == AlfaView.HostingContentAreaItemTypes.CategorizedVisualItem)
            {
                // Use cached CVI from runtime data (fetched in TorlafenObjectView.InitializeContentPages)
                // instead of fetching from DWB again - DWB is single-threaded and shared, causing concurrency errors
                var cviObject = itemButton.OvRuntimeOptions().CVIObject;
                categorisedVisualItemModel = _cviModelFactory.Value.Create(cviObject);
            }
            ContentItemModel contentItem = new ContentItemModel
            {
                Caption = itemCaption,
                CaptionLink = viewNavigationLink,
                ButtonID = itemButton.Id,
                ContentItemID = contItemID,
                AdjustToContent = (hostType == AlfaView.HostingContentAreaItemTypes.Workspace || hostType == AlfaView.HostingContentAreaItemTypes.PropertyGroup),
                PersName = persName ?? String.Empty,
                Width = width,
                Height = height,
                Toolbar = dummyPo != null ? _toolbarFactory.CreateForContentItem(dummyPo, AlfaIconType.OV) : null,
                //Widget we have a title so we do not need to show a captionpanel. DWB have the property set to true since the title already can be shown.
                HasEmbeddedCaption = hostType == AlfaView.HostingContentAreaItemTypes.Widget || hasEmbeddedCaption,
                ForeColor  = foreColor,
                BackColor = backColor,
                DataQualityFindings = CreateDataQualityViolationModel(itemButton, ov?.View),
                PreviewItemModel = viewHostingModel,
                IsNewExpandItem = isNew,
                CategorizedVisualItemModel = categorisedVisualItemModel
            };
            items.Add(contentItem);
        }

        return items;
    }

    /// <summary>
    /// Returns null when the view, the button or its view entry is missing, or when the entry has
    /// no violated findings. Otherwise it returns a model whose Findings list holds the findings
    /// whose rule resolution view matches this entry.
    /// </summary>
    private MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DataQualityFindingsModel CreateDataQualityViolationModel(QuanoLix.AlfaButton subBtn, AlfaView aView)
    {
        MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DataQualityFindingsModel dqFinding = null;

        if (aView == null || subBtn == null || subBtn.OvRuntimeOptions().ViewEntry == null)
        {
            return dqFinding;
        }

        QuanoLix.AlfaReference baseRef = aView.BaseReference;
        // A base reference in the button's content area info takes precedence over the view's own
        // reference when looking up violations.
        if (subBtn.OvRuntimeOptions().CAInfo != null && !subBtn.OvRuntimeOptions().CAInfo.BaseReference.IsEmpty)
        {
            baseRef = subBtn.OvRuntimeOptions().CAInfo.BaseReference;
        }

        // Overwrites the view's ViolatedDataQualityRules on each call. After a page is built, the
        // view holds the violations of the last item processed.
        aView.ViolatedDataQualityRules = pm.ModelSource.DataQualityManager.GetViolatedDataQualityRules(baseRef);

        if (aView.HasViolatedDataQualityFindingsCurrentView(subBtn.OvRuntimeOptions().ViewEntry))
        {
            string viewEntryName = subBtn.OvRuntimeOptions().ViewEntry?.Name;
            // Entry names without a colon get their type as a prefix so they compare with rule
            // resolution views. For example, entry "Details" of type T becomes "T:Details".
            if (string.IsNullOrEmpty(viewEntryName) || !viewEntryName.Contains(":"))
            {
                viewEntryName = $"{subBtn.OvRuntimeOptions().ViewEntry?.Type.ToString()}:{viewEntryName}";
            }

            dqFinding = new MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DataQualityFindingsModel
            {
                ServerEventTypeName = PresentationEventType.OpenDataQualityFindingsSubview.ToString()
            };

            if (aView.ViolatedDataQualityRules != null)
            {
                foreach (AlfaCore.DataQuality.DataQualityFinding dqf in aView.ViolatedDataQualityRules.DataQualityFindings)
                {
                    if (dqf.DataQualityRule != null && dqf.DataQualityRule.ResolutionView == viewEntryName)
                    {
                        MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DataQualityFindingModel dqm = new MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DataQualityFindingModel();
                        dqm.Severity = dqf.DataQualityRule.Severity;
                        dqm.FindingRef = dqf.Reference.ToString();
                        dqm.ResolutionView = dqf.DataQualityRule.ResolutionView;
                        dqm.BaseObjectRef = dqf.ObjectRef.ToString();
                        // SeverityInt stays -1 unless the severity contains a dash and the text
                        // before the first dash parses as an integer. For example, "2 - High"
                        // gives 2, while "High" stays -1.
                        dqm.SeverityInt = -1;

                        if (dqm.Severity.Contains("-") && int.TryParse(dqm.Severity.Split("-")[0].Trim(), out int severity))
                        {
                            dqm.SeverityInt = severity;
                        }
                        //format severity first so it is possible to update the format without have to rebuild this data cache
                        dqm.Hint = dqf.DataQualityRule.Description;

                        // When the severity enumeration has an item for the rule's severity, its
                        // colors are applied and its non-empty caption replaces the raw severity
                        // before translation.
                        AlfaEnum dqEnum = DataQualityRulesManager.GetSeverityEnumerationCollection(aView.ModelSource.EnumManager);
                        if (dqEnum != null)
                        {
                            AlfaEnumItem ei = dqEnum.Items.FindByNative(dqf.DataQualityRule.Severity);
                            if (ei != null)
                            {
                                dqm.BgColor = AlfaColorTranslator.ToHtml(aView.ModelSource.EnumManager.GetBackgroundColor(ei));
                                dqm.BorderColor = AlfaColorTranslator.ToHtml(aView.ModelSource.EnumManager.GetBorderColor(ei));
                                dqm.Color = AlfaColorTranslator.ToHtml(aView.ModelSource.EnumManager.GetForegroundColor(ei));

                                if (!string.IsNullOrEmpty(ei.Caption)) dqm.Severity = ei.Caption;
                            }
                        }

                        dqm.Severity = Tr.TranslateMM(dqm.Severity);

                        // Findings is created on the first match, so a returned model with no
                        // matching rule keeps Findings null.
                        if (dqFinding.Findings == null)
                        {
                            dqFinding.Findings = new List<MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DataQualityFindingModel>();
                        }

                        dqFinding.Findings.Add(dqm);
                    }
                }
            }
        }

        return dqFinding;
    }

    /// <summary>
    /// Resolves the item's view type and name, saves globals for data workbench items, and builds
    /// the application link.
    /// </summary>
    private string GetItemNavigationLink(AlfaButton aBtn)
    {
        var (viewType, viewName) = AlfaObjectView.GetItemButtonViewTypeAndName(aBtn);
        string globalsStoreId = "";

        if (viewType == AlfaViewType.DataWorkbench)
        {
            globalsStoreId = SaveGlobalsForDwbNavigationLink(aBtn);
        }

        // The content area info's base reference is preferred. When it is absent, the current
        // object view's reference is used, or null if no view is set.
        AlfaReference baseRef = aBtn.OvRuntimeOptions().CAInfo?.BaseReference;
        if (baseRef == null)
        {
            baseRef = ov?.BaseReference;
        }

        return CreateContItemNavigationLink(pm.ModelSource, viewType, viewName, baseRef, globalsStoreId);
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, a graphic view always qualifies. A categorized
    /// visual item qualifies only when its runtime options have a view object.
    /// </summary>
    public static bool ItemHasNavigationLink(AlfaButton itemButton)
    {
        AlfaView.HostingContentAreaItemTypes hostType = AlfaObjectView.GetPageItemType(itemButton);
        return hostType == AlfaView.HostingContentAreaItemTypes.GraphicView ||
               hostType == AlfaView.HostingContentAreaItemTypes.CategorizedVisualItem && itemButton.OvRuntimeOptions().ViewObject != null;
    }

    /// <summary>
    /// Returns an empty ID, meaning no stored globals, for card configurations, when there is no
    /// current view, when the owner is not a data workbench, or when an exception occurs.
    /// Exceptions are written to the debug log and not rethrown.
    /// </summary>
    private string SaveGlobalsForDwbNavigationLink(AlfaButton aBtn)
    {
        string globalsStoreId = "";

        try
        {
            if (aBtn.OvRuntimeOptions().ViewDef != null)
            {
                AlfaDataWorkbench dwb = aBtn.OvRuntimeOptions().ViewDef?.OwnerTag as AlfaDataWorkbench;
                if (dwb != null && pm.App.CurrentView != null)
                {
                    if (dwb.Cnfg.IsCard())
                    {
                        // Content item should be rendered embedded. We can achive this by having a link w/o any placeholder ID.
                        return globalsStoreId;
                    }
                    else
                    {
                        // A temporary view with a new ID carries only the initial embedded flag.
                        // The application saves its globals, and the returned ID is passed into
                        // the navigation link.
                        AlfaView fakeView = new AlfaView(pm.ModelSource, AlfaGuid.New());
                        fakeView.Globals["Initial_DataWorkbench_Embedded"] = dwb.InitialEmbedded;
                        globalsStoreId = pm.App.SaveGlobals(fakeView);
                    }
                }
            }
        }
        catch (Exception e)
        {
            QuanoLix.LogHelper.WriteDebug(
                QuanoLix.LogSubjects.General,
                e.Message,
                e);
        }

        return globalsStoreId;
    }

    public static string CreateContItemNavigationLink(AlfaModelSource ms, AlfaViewType viewType, string viewName, AlfaReference baseRef, string aGlobalsId = "")
    {
        // For Session views (xvw_Session_ and xss_Session_) the reference is an briritor token, and not
        // a semantic reference. Make sure that it doesn't get used as such when building the view entry type link.
        if (viewType == AlfaViewType.SessionView || viewType == AlfaViewType.ScriptRuntime)
            baseRef = AlfaReference.Empty;

        // The remaining link arguments are passed as an empty string, null and false. Only the
        // globals ID varies between callers.
        return ApplicationLinkFactory.GetLink(
            ms,
            viewType,
            viewName,
            baseRef,
            "",
            null,
            false,
            aGlobalsId);
    }
}
