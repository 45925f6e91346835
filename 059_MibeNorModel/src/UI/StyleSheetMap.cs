/*
 * Maps readable constant names to CSS class strings for icons, so server code can pass a class
 * attribute value to the client instead of spelling it out. The class has no methods or state: a
 * caller reads a constant and passes its text on unchanged. Most values pair a family class with a
 * glyph class of the same prefix. A few cross families, and some glyph classes carry numeric
 * suffixes or differing spellings that must be copied exactly.
 */
namespace MibeNor.Model.UI;

/// <summary>
/// Each value is a space-separated pair of CSS classes: the first names the icon family (dlt or
/// torlafen), the second names the glyph. Both classes must exist in the client stylesheet for the
/// icon to render. These are const fields, so the compiler copies their values into every assembly
/// that uses them. After a change, those assemblies must be rebuilt to pick up the new string.
/// Several names share one string: ArrowRight and NavigateButton both give "torlafen
/// torlafen-icon-navigate-button". Giving one of them a different class leaves the other unchanged.
/// Some names do not match their glyph, so pick the constant by the glyph you need, not only by its
/// name. Bookmark, for example, gives the help glyph. Announcement and NotificationsInView look
/// alike but differ in the second class, so they are not interchangeable. The class strings are
/// compared exactly. A change in letter case or hyphenation gives a different class with no match
/// in the stylesheet.
/// </summary>
public class StyleSheetMap
{
    /// <summary>
    /// ActivityLog maps to the logs glyph, not to a glyph named for activity.
    /// </summary>
    public const string ActivityLog = "dlt dlt-icon-logs";
    /// <summary>
    /// UserSettings and Settings both name a settings glyph but in different families, dlt here and
    /// torlafen further down, so they are separate classes.
    /// </summary>
    public const string UserSettings = "dlt dlt-icon-settings";
    public const string Alarm = "dlt dlt-icon-alarm";
    public const string Keyboard = "dlt dlt-icon-keyboard";
    /// <summary>
    /// This is the only dlt entry whose glyph class starts with torlafen-icon, so copying its
    /// pattern for a new dlt icon would give the wrong glyph prefix.
    /// </summary>
    public const string Announcement = "dlt torlafen-icon-notifactions-in-view";
    public const string CentralizedNetwork = "dlt dlt-icon-centralized-network";
    public const string Bookmark = "dlt dlt-icon-help";
    /// <summary>
    /// NotificationsExist gives the dlt circle glyph, while Circle further down gives the torlafen
    /// circle glyph, so the two are separate classes.
    /// </summary>
    public const string NotificationsExist = "dlt dlt-icon-circle";
    public const string PlusCircle = "dlt dlt-icon-plus-circle";
    public const string Document = "dlt dlt-icon-document";
    public const string FolderOpen = "dlt dlt-icon-folder-open";
    /// <summary>
    /// FolderClose maps to the plain folder glyph, the counterpart of FolderOpen's folder-open
    /// class.
    /// </summary>
    public const string FolderClose = "dlt dlt-icon-folder";
    public const string Expand = "dlt dlt-icon-expand";
    public const string Lock = "torlafen torlafen-icon-lock";
    /// <summary>
    /// Signout's glyph class is named logout, so look for that name when tracing its style.
    /// </summary>
    public const string Signout = "torlafen torlafen-icon-logout";
    public const string Notification = "torlafen torlafen-icon-notifications";
    public const string Search = "torlafen torlafen-icon-search";
    public const string New = "torlafen torlafen-icon-new";
    public const string Edit = "torlafen torlafen-icon-edit";
    public const string Delete = "torlafen torlafen-icon-delete";
    public const string Help = "torlafen torlafen-icon-help";
    /// <summary>
    /// HelpCentre has its own help-menu-item glyph, distinct from Help and from Bookmark's dlt help
    /// glyph.
    /// </summary>
    public const string HelpCentre = "torlafen torlafen-icon-help-menu-item";
    public const string ArrowRight = "torlafen torlafen-icon-navigate-button";
    public const string Export = "torlafen torlafen-icon-export";
    public const string MoreMenu = "torlafen torlafen-icon-more-menu";
    public const string Profile = "torlafen torlafen-icon-profile";
    public const string ShowLegend = "torlafen torlafen-icon-show-legend";
    /// <summary>
    /// Error, Success and Warning are dlt glyphs, while Info is a torlafen glyph named tooltip, so
    /// these four status icons come from two families.
    /// </summary>
    public const string Error = "dlt dlt-icon-error";
    public const string Info = "torlafen torlafen-icon-tooltip";
    public const string Success = "dlt dlt-icon-success";
    public const string Warning = "dlt dlt-icon-warning";
    public const string ExternalLink = "dlt dlt-icon-external-link";
    public const string AddToFavorite = "torlafen torlafen-icon-add-to-favorites";
    public const string StructureColumns = "torlafen torlafen-icon-structure-columns";
    public const string Visualize = "torlafen torlafen-icon-visualize";
    public const string DataTable = "torlafen torlafen-icon-data-table";
    public const string BusinessCharts = "torlafen torlafen-icon-business-charts";
    public const string BarChart = "torlafen torlafen-icon-bar-chart";
    public const string DonutChart = "torlafen torlafen-icon-donut-chart";
    public const string GanttChart = "torlafen torlafen-icon-gantt-chart";
    public const string PieChart = "torlafen torlafen-icon-pie-chart";
    public const string PortfolioChart = "torlafen torlafen-icon-portfolio-chart";
    public const string RadarChart = "torlafen torlafen-icon-radar-chart";
    public const string LineChart = "torlafen torlafen-icon-line-chart";
    public const string AreaChart = "torlafen torlafen-icon-area-chart";
    public const string SplineChart = "torlafen torlafen-icon-spline-chart";
    public const string WaterfallChart = "torlafen torlafen-icon-waterfall-chart";
    public const string AddContent = "torlafen torlafen-icon-add-content";
    public const string AddToClipboard = "torlafen torlafen-icon-add-to-clipboard";
    public const string AddToContentRepository = "torlafen torlafen-icon-add-to-content-repository";
    public const string AuditTrail = "torlafen torlafen-icon-audit-trail";
    public const string ChangeObjectState = "torlafen torlafen-icon-change-object-state";
    public const string ChangeStartEndDates = "torlafen torlafen-icon-change-start-end-dates";
    public const string CircleCheckboxChecked = "torlafen torlafen-icon-circle-checkbox-checked";
    public const string CreateApplication = "torlafen torlafen-icon-create-application";
    public const string Filter = "torlafen torlafen-icon-filter";
    public const string FilterLines = "torlafen torlafen-icon-filter-lines";
    public const string FilterLinesApplied = "torlafen torlafen-icon-filter-lines-applied";
    public const string FilterLinesNotApplied = "torlafen torlafen-icon-filter-lines-not-applied";
    public const string HideView = "torlafen torlafen-icon-hide-view";
    public const string Show = "torlafen torlafen-icon-show";
    public const string MatrixVisualization = "torlafen torlafen-icon-matrix-visualization";
    public const string NotificationsInView = "torlafen torlafen-icon-notifications-in-view";
    public const string Restore = "torlafen torlafen-icon-restore-content-page";
    public const string SaveAsDefaultView = "torlafen torlafen-icon-save-as-default-view";
    public const string ShowHidePage = "torlafen torlafen-icon-show-hide-page";
    public const string SquareCheckboxChecked = "torlafen torlafen-icon-square-checkbox-checked";
    /// <summary>
    /// The unchecked square box uses the glyph named square-checkbox-empty, not
    /// square-checkbox-unchecked.
    /// </summary>
    public const string SquareCheckboxUnchecked = "torlafen torlafen-icon-square-checkbox-empty";
    public const string CardVisualization = "torlafen torlafen-icon-card-visualization";
    public const string Check = "torlafen torlafen-icon-check";
    public const string EditLifecycle = "torlafen torlafen-icon-edit-lifecycle";
    public const string Import = "torlafen torlafen-icon-import";
    public const string ManageFavorites = "torlafen torlafen-icon-manage-favorites";
    /// <summary>
    /// NavigateArrow uses navigate-arrow, a different glyph from the navigate-button class that
    /// ArrowRight and NavigateButton share.
    /// </summary>
    public const string NavigateArrow = "torlafen torlafen-icon-navigate-arrow";
    public const string NewTab = "torlafen torlafen-icon-new-tab";
    public const string Settings = "torlafen torlafen-icon-settings";
    public const string Sync = "torlafen torlafen-icon-sync";
    public const string DataQuality = "torlafen torlafen-icon-data-quality";
    public const string MyContentItems = "torlafen torlafen-icon-my-content-items";
    public const string StandardView = "torlafen torlafen-icon-standard-view";
    public const string GuidedView = "torlafen torlafen-icon-guided-view";
    public const string AddReferencedObjects = "torlafen torlafen-icon-add-object";
    /// <summary>
    /// From here on, many glyph classes carry generic names with numeric suffixes such as -02 or
    /// -07, and the suffix is part of the class name.
    /// </summary>
    public const string AlignBottom = "torlafen torlafen-icon-align-bottom-02";
    public const string AlignLeft = "torlafen torlafen-icon-align-left-02";
    /// <summary>
    /// AlignMiddle's class spells center while Centered's spells centre, so the two cannot be
    /// written with one shared spelling.
    /// </summary>
    public const string AlignMiddle = "torlafen torlafen-icon-align-vertical-center-02";
    public const string AlignRight = "torlafen torlafen-icon-align-right-02";
    public const string AlignTop = "torlafen torlafen-icon-align-top-arrow-02";
    /// <summary>
    /// Appearance and Pool both use layout-alt glyphs, but different variants: -01 and -04.
    /// </summary>
    public const string Appearance = "torlafen torlafen-icon-layout-alt-01";
    public const string ArrowRectangle = "torlafen torlafen-icon-arrow-rectangle";
    public const string BringToFront = "torlafen torlafen-icon-bring-to-front";
    public const string Centered = "torlafen torlafen-icon-align-horizontal-centre-02";
    public const string Circle = "torlafen torlafen-icon-circle";
    /// <summary>
    /// Copy, Cut and DiagramLinks take numbered generic glyphs, copy-07, scissors-cut-02 and
    /// link-04, rather than names that match the action.
    /// </summary>
    public const string Copy = "torlafen torlafen-icon-copy-07";
    public const string CornerUpRight = "torlafen torlafen-icon-corner-up-right";
    public const string Cut = "torlafen torlafen-icon-scissors-cut-02";
    public const string DiagramLinks = "torlafen torlafen-icon-link-04";
    public const string DistributeHorizontally = "torlafen torlafen-icon-distribute-spacing-horizontal";
    public const string DistributeVertically = "torlafen torlafen-icon-distribute-spacing-vertical";
    public const string DoubleArrowRectangle = "torlafen torlafen-icon-double-arrow-rectangle";
    /// <summary>
    /// FillColor and OutlineColor use the paint-pour and pencil-line glyphs, while NoFill uses the
    /// glyph named empty.
    /// </summary>
    public const string FillColor = "torlafen torlafen-icon-paint-pour";
    public const string Image = "torlafen torlafen-icon-image-01";
    public const string LineWeight = "torlafen torlafen-icon-line-weight";
    public const string NavigateButton = "torlafen torlafen-icon-navigate-button";
    public const string NoFill = "torlafen torlafen-icon-empty";
    /// <summary>
    /// NotSaved, Saved and Saving map to cloud-x, cloud-check and refresh-cw-05.
    /// </summary>
    public const string NotSaved = "torlafen torlafen-icon-cloud-x";
    public const string OutlineColor = "torlafen torlafen-icon-pencil-line";
    /// <summary>
    /// Paste gives the check-done-01 glyph, not one named for pasting or the clipboard.
    /// </summary>
    public const string Paste = "torlafen torlafen-icon-check-done-01";
    public const string Pentagon = "torlafen torlafen-icon-pentagon";
    public const string Pool = "torlafen torlafen-icon-layout-alt-04";
    /// <summary>
    /// Redo and Undo map to the flip-forward and flip-backward glyphs.
    /// </summary>
    public const string Redo = "torlafen torlafen-icon-flip-forward";
    /// <summary>
    /// RefreshDiagram (refresh-cw-04), Saving (refresh-cw-05) and RestoreToOriginalShape
    /// (refresh-ccw-01) differ only in direction or suffix, so a one-character slip selects another
    /// of them.
    /// </summary>
    public const string RefreshDiagram = "torlafen torlafen-icon-refresh-cw-04";
    public const string ReplaceWithObject = "torlafen torlafen-icon-repeat-03";
    public const string RestoreToOriginalShape = "torlafen torlafen-icon-refresh-ccw-01";
    public const string Rhomb = "torlafen torlafen-icon-rhomb";
    public const string SameWidthMaximum = "torlafen torlafen-icon-same-width-max";
    public const string SameWidthMinimum = "torlafen torlafen-icon-same-width-min";
    public const string SameHeightMaximum = "torlafen torlafen-icon-same-height-max";
    public const string SameHeightMinimum = "torlafen torlafen-icon-same-height-min";
    public const string Saved = "torlafen torlafen-icon-cloud-check";
    public const string Saving = "torlafen torlafen-icon-refresh-cw-05";
    public const string SendToBack = "torlafen torlafen-icon-send-to-back";
    /// <summary>
    /// ShowHideObjects uses the eye glyph, separate from the Show, HideView and ShowHidePage
    /// classes above.
    /// </summary>
    public const string ShowHideObjects = "torlafen torlafen-icon-eye";
    public const string Square = "torlafen torlafen-icon-square";
    public const string TextAndDecorationBoxes = "torlafen torlafen-icon-grid-01";
    /// <summary>
    /// This TextInput is an icon class and shares only its name with
    /// ClientControlModelTypes.TextInput, which holds a control type string.
    /// </summary>
    public const string TextInput = "torlafen torlafen-icon-text-input";
    public const string Triangle = "torlafen torlafen-icon-triangle";
    public const string Undo = "torlafen torlafen-icon-flip-backward";
    public const string ZoomIn = "torlafen torlafen-icon-zoom-in";
    public const string ZoomOut = "torlafen torlafen-icon-zoom-out";
    public const string Close = "torlafen torlafen-icon-x-close";
}
