/*
 * Maps a control model object to the Razor view path that renders it, under the "~/ControlViews/"
 * root with a ".cshtml" extension. GetControlViewName serves the full render.
 * GetControlUpdateViewName serves updates, with a shorter case list and a different fallback.
 * GetPresentationObjectViewName picks the view for a concrete presentation object type. Each
 * method tests patterns in textual order and the first match wins, so moving a case ahead of
 * another whose type the same object could match changes the result. The class holds no instance
 * state, so one instance can serve every call.
 */
namespace TalleRia.Factories
{
    using MibeNor.Model.Response;
    using MibeNor.Model.Response.AlfaControlModels;
    using MibeNor.Model.Response.AlfaControlModels.LifeCycleEditor;
    using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget;
    using MibeNor.Model.Response.AlfaControlModels.PropertyGrid;
    using MibeNor.Model.Response.DataQualityFindings;
    using MibeNor.Model.Response.FormattedText;
    using MibeNor.Model.Response.EventNotifications;
    using System.Linq;

    public class ControlViewNameFactory
	{
		/// <summary>
		/// Prefix and Suffix wrap each bare view name; for example "SliderView" becomes
		/// "~/ControlViews/SliderView.cshtml".
		/// </summary>
		private const string Prefix = "~/ControlViews/";
		private const string Suffix = ".cshtml";
		private const string PresentationControlContainerViewName = "PresentationControlContainerView";

		/// <summary>
		/// Returns the full-render view path; for example a CheckBoxModel yields
		/// "~/ControlViews/CheckBoxControlView.cshtml". A null control matches no type pattern and
		/// reaches default, giving the GenericControlView path.
		/// </summary>
		public string GetControlViewName(AlfaControlModelBase aControl)
		{
			// PropertyGridModel and PresentationObjectModel are tested before the switch, so they
			// win over any switch case the same object could also match; this literal is the path
			// Prefix and Suffix would build from "PropertyGridView".
			if (aControl is PropertyGridModel)
				return "~/ControlViews/PropertyGridView.cshtml";

			// Every presentation object gets the shared container view here; its concrete type is
			// mapped separately by GetPresentationObjectViewName.
			if (aControl is PresentationObjectModel)
				return Prefix + PresentationControlContainerViewName + Suffix;

			var viewName = string.Empty;
			switch (aControl)
			{
				case TextInputControlModel _:
					viewName = "TextInputControlView";
					break;
				case CheckBoxModel _:
					viewName = "CheckBoxControlView";
					break;
				// Buttons, event notification boxes and data quality findings controls share the
				// view without a label.
				case ButtonModel _:
					viewName = "GenericControlWithoutLabelView";
					break;
				case EventNotificationsBoxModel _:
					viewName = "GenericControlWithoutLabelView";
					break;
				// The when guard needs at least one child control; an empty group box skips this
				// case and keeps going down the list, reaching GenericControlView unless a later
				// case matches its type.
				case GroupBoxModel groupBoxModel when groupBoxModel.Controls.Any():
					viewName = "GroupBoxView";
					break;
				// Checked list boxes and plain list boxes render through the same ListBoxView.
				case CheckedListBoxModel _:
					viewName = "ListBoxView";
					break;
				case ListBoxModel _:
					viewName = "ListBoxView";
					break;
				case AnchorModel _:
					viewName = "AnchorView";
					break;
				case GenericListModel _:
					viewName = "GenericListView";
					break;
				case ValueControlModel _:
					viewName = "ValueControlView";
					break;
				case PropertyGroupControlModel _:
					viewName = "PropertyGroupControlView";
					break;
				case IconModel _:
					viewName = "IconControlView";
					break;
				case RadioButtonGroupModel _:
					viewName = "RadioButtonGroupView";
					break;
				case PicturePickerControlModel _:
					viewName = "PicturePickerControlView";
					break;
				case TabControlModel _:
					viewName = "TabControlView";
					break;
				case FlowPanelModel _:
					viewName = "FlowPanelControlView";
					break;
				case PanelModel _:
					viewName = "PanelControlView";
					break;
				case StaticTextModel _:
					viewName = "StaticTextView";
					break;
				case LineSeparatorModel _:
					viewName = "LineSeparatorView";
					break;
				case ClearFloatingModel _:
					viewName = "ClearFloatingView";
					break;
				case SelectorControlModel _:
					viewName = "SelectorControlView";
					break;
				case FilePickerModel _:
					viewName = "FileUploaderView";
					break;
				case HtmlInputControlModel _:
					viewName = "HtmlInputControlView";
					break;
				case LifeCycleEditorModel _:
					viewName = "LifeCycleEditorView_New";
					break;
				case AlfaSliderModel _:
					viewName = "SliderView";
					break;
				case DDColorPickerModel _:
					viewName = "DDColorPickerControlView";
					break;
				// Same guard as for group boxes: a container with no child controls moves on to
				// the later cases.
				case ContainerControlModel containerControlModel when containerControlModel.Controls.Any():
					viewName = "GenericContainerControlView";
					break;
				case InlineErrorModel _:
					viewName = "InlineErrorView";
					break;
				case EventNotificationCenterViewModel _:
					viewName = "NotificationCenterViewControlView";
					break;
				case DataQualityFindingsControlModel _:
					viewName = "GenericControlWithoutLabelView";
					break;
				case EventNotificationItemModel _:
					viewName = "EventNotificationsItemTemplateView";
					break;
				case DataQualityFindingItemModel _:
					viewName = "DataQualityFindingItemTemplateView";
					break;
				case FormattedTextModel _:
					viewName = "FormattedTextView";
					break;
				case WidgetPresentationControlModel _:
					viewName = "WidgetPresentationControlView";
					break;
				case WidgetPictureControlModel _:
					viewName = "WidgetPictureControlView";
					break;
				case WidgetTextControlModel _:
					viewName = "WidgetTextControlView";
					break;
				case HtmlLiteralControlModel _:
					viewName = "HtmlLiteralControlView";
					break;
				case EmbeddedHtmlControlModel _:
					viewName = "EmbeddedHtmlControlView";
					break;
				case TableOfContentControlModel _:
					viewName = "TableOfContentControlView";
					break;
				// Any type with no case above, and null, get GenericControlView.
				default:
					viewName = "GenericControlView";
					break;
			}
			
			return Prefix + viewName + Suffix;
		}

		/// <summary>
		/// Returns the view used when a control is rendered again as an update. Types with no case
		/// here, such as text inputs, check boxes, buttons and plain list boxes, fall to
		/// GenericControlWithoutLabelView rather than to GenericControlView as in the full render.
		/// </summary>
		public string GetControlUpdateViewName(AlfaControlModelBase aControl)
		{
			if (aControl is PropertyGridModel)
				return "~/ControlViews/PropertyGridView.cshtml";

			if (aControl is PresentationObjectModel)
				return Prefix + PresentationControlContainerViewName + Suffix;

			var viewName = string.Empty;
			switch (aControl)
			{
                // Same guard as the full render: an empty group box moves on to the later cases.
                case GroupBoxModel groupBoxModel when groupBoxModel.Controls.Any():
                    viewName = "GroupBoxView";
					break;
				// Checked list boxes and generic lists get dedicated update views here, unlike in
				// the full render.
				case CheckedListBoxModel _:
					viewName = "ListBoxUpdateView";
					break;
				case AnchorModel _:
					viewName = "AnchorView";
					break;
				case GenericListModel _:
					viewName = "GenericListUpdateView";
					break;
				case ValueControlModel _:
					viewName = "ValueControlView";
					break;
				case PropertyGroupControlModel _:
					viewName = "PropertyGroupControlView";
					break;
				case IconModel _:
					viewName = "IconControlView";
					break;
				case PicturePickerControlModel _:
					viewName = "PicturePickerControlView";
					break;
				case TabControlModel _:
					viewName = "TabControlView";
					break;
				case FlowPanelModel _:
					viewName = "FlowPanelControlView";
					break;
				case PanelModel _:
					viewName = "PanelControlView";
					break;
				case StaticTextModel _:
					viewName = "StaticTextView";
					break;
				case LineSeparatorModel _:
					viewName = "LineSeparatorView";
					break;
				case ClearFloatingModel _:
					viewName = "ClearFloatingView";
					break;
				case SelectorControlModel _:
					viewName = "SelectorControlView";
					break;
				case FilePickerModel _:
					viewName = "FileUploaderView";
					break;
				case HtmlInputControlModel _:
					viewName = "HtmlInputControlView";
					break;
				case LifeCycleEditorModel _:
					viewName = "LifeCycleEditorView_New";
					break;
				case AlfaSliderModel _:
					viewName = "SliderView";
					break;
				// A container with no child controls skips this case and ends at the default
				// unless a later case matches.
				case ContainerControlModel containerControlModel when containerControlModel.Controls.Any():
					viewName = "GenericContainerControlView";
					break;
				case InlineErrorModel _:
					viewName = "InlineErrorView";
					break;
				case EventNotificationCenterViewModel _:
					viewName = "NotificationCenterViewControlView";
					break;
				case EventNotificationItemModel _:
					viewName = "EventNotificationsItemTemplateView";
					break;
				case EmbeddedHtmlControlModel _:
					viewName = "EmbeddedHtmlControUpdatelView";
					break;
				default:
					viewName = "GenericControlWithoutLabelView";
					break;
			}

			return Prefix + viewName + Suffix;
		}

		public string GetPresentationObjectViewName(PresentationObjectModel presObjModel)
		{
			// The switch expression tests types in order; for example a PresentationMatrixModel
			// yields "MatrixControlView". Unlisted types and null match the discard and get
			// GenericPresentationObjectView.
			var presObjectView = presObjModel switch
			{
				MibeNor.Model.Response.AlfaControlModels.Chart.BusinessGraphicsPlainChartControlModel => "ChartControlView",
				MibeNor.Model.Response.AlfaControlModels.Diagram.PresentationDiagramModel => "DiagramControlView",
				MibeNor.Model.Response.AlfaControlModels.Matrix.PresentationMatrixModel => "MatrixControlView",
				MibeNor.Model.Response.PresentationExplorerModel => "ExplorerView",
				MibeNor.Model.Response.PortfolioGraphicsModel => "PortfolioGraphicsView",
				MibeNor.Model.Response.WordsCloudGraphicsModel => "WordsCloudGraphicsView",
				MibeNor.Model.Response.AlfaControlModels.TreeDiagram.PresentationTreeDiagramModel => "TreeDiagramControlView",
				MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.HtmlViewControl.HtmlViewControlModel => "HtmlViewControlView",
				MibeNor.Model.Response.LegacyDataTableModel => "LegacyDataTable",
				MibeNor.Model.Response.NoDataPresentationControlModel => "NoDataControlView",
				MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Calendar.PresaentationCalendarModel => "PresentationCalendarControlView",
				_ => "GenericPresentationObjectView"
			};

			// A name starting with "~" is taken as a complete app-relative path and returned
			// unchanged; any other name is wrapped, so "ChartControlView" becomes
			// "~/ControlViews/ChartControlView.cshtml".
			return presObjectView.StartsWith("~") ? presObjectView : Prefix + presObjectView + Suffix;
		}

		/// <summary>
		/// Exposes the shared root so callers can build paths under the same folder the view names
		/// use.
		/// </summary>
		public string GetContromViewsPathRoot()
		{
			return Prefix;
		}
	}
}
