/*
 * Builds the customization subview for a presentation object. It reads the button operation string
 * from the object's globals and hands off to the factory for that operation, passing on the
 * presentation manager accessor and the content area helper. GetViewId builds subview ids that
 * include a freshly generated value, so two calls for the same object and suffix give different
 * ids.
 */
using MibeNor.Model.Response;
using QuanoLix;
using PrideRen.Infrastructure;
using PrideRen.ContentArea;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    internal class AlfaPresentationObjectSubViewFactory : SubViewFactoryBase<AlfaPresentationObject>
    {
        /// <summary>
        /// The content area helper passed to every data workbench and content area factory created
        /// below.
        /// </summary>
        protected readonly ContentAreaPresentationHelper _presentationHelper;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aPmAccessor"></param>
        /// <param name="presentationHelper"></param>
        public AlfaPresentationObjectSubViewFactory(IAlfaPresentationManagerAccessor aPmAccessor, ContentAreaPresentationHelper presentationHelper)
            : base(aPmAccessor)
        {
            _presentationHelper = presentationHelper;
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="po"></param>
        /// <returns></returns>
        public override SubView Create(AlfaPresentationObject po)
        {
            // Operations are compared as exact, case-sensitive strings against the enum names. A
            // global that is not a string makes this cast throw.
            string op = (string)po.Globals[AlfaPresentationObjectSubView.ButtonOperation];
            if (op == ButtonOperation.CustomizeBusinessChartSettings.ToString())
                return new DataWorkbenchBusinessChartSettingsFactory(this.pmAccessor, _presentationHelper).Create(po);
            if (op == ButtonOperation.CustomizeKanbanSettings.ToString())
                return new DataWorkbenchKanbanSettingsFactory(this.pmAccessor, _presentationHelper).Create(po);
            if (op == ButtonOperation.CustomizePortfolioReportSettings.ToString())
                return new DataWorkbenchPortfolioChartSettingsFactory(this.pmAccessor, _presentationHelper).Create(po);
            if (op == ButtonOperation.CustomizeGanttSettings.ToString())
                return new DataWorkbenchGanttSettingsFactory(this.pmAccessor, _presentationHelper).Create(po);
            if (op == ButtonOperation.Customize.ToString())
                return new DataSetCustomizeColumnsFactory(this.pmAccessor, _presentationHelper).Create(po);
            if (op == ButtonOperation.CustomizeCardSettings.ToString())
                return new DataWorkbenchCustomizeCardSettingsFactory(this.pmAccessor, _presentationHelper).Create(po);
            if (op == ButtonOperation.CustomizeDWColumns.ToString())
                return new DataWorkbenchCustomizeColumnsFactory(this.pmAccessor, _presentationHelper).Create(po);
            if (op == ButtonOperation.CustomizeDataQualitySettings.ToString())
                return new DataWorkbenchDataQualitySettingsFactory(this.pmAccessor, _presentationHelper).Create(po);
            if (op == ButtonOperation.CA_AddContent.ToString())
                return new ContentAreaAddContentFactory(this.pmAccessor, _presentationHelper).Create(po);
            if (op == ButtonOperation.CA_ShowHidePage.ToString())
                return new ContentAreaShowHidePageFactory(this.pmAccessor, _presentationHelper).Create(po);
            if (op == ButtonOperation.CA_AddPage.ToString())
                return new AddPageToContentAreaSubviewFactory(this.pmAccessor, _presentationHelper).Create(po);
            if (op == ButtonOperation.CA_EditPage.ToString())
                return new EditPageOfContentAreaSubviewFactory(this.pmAccessor, _presentationHelper).Create(po);
            // The settings operation is not built here directly. Its factory comes from the
            // object's own service provider, looked up under the Design_POSettings key rather than
            // SETTINGSRM, and GetRequiredKeyedService throws if nothing is registered under that
            // key.
            if (op == ButtonOperation.SETTINGSRM.ToString())
                return po.ModelSource.ServiceProvider.GetRequiredKeyedService<SubViews.IPresentationObjectButtonOperationSubviewFactory>(ButtonOperation.Design_POSettings).Create(po);
            // Null, unknown or unmapped operations end here, so the caller gets an exception
            // instead of a null subview.
            throw new PrideRenException("The subview cannot be created: Button Operation not defined.");
        }

        /// <summary>
        /// Builds a unique view id for the given PO
        /// </summary>
        /// <param name="po"></param>
        /// <param name="suffix"></param>
        /// <returns></returns>
        public static string GetViewId(AlfaPresentationObject po, string suffix)
        {
            // Joins the object id, the value from AlfaGuid.New() and the suffix with underscores.
            // For example, id "po7" with suffix "cust" gives "po7_<new value>_cust".
            return(po.Id + "_" + AlfaGuid.New() + "_" + suffix);
        }

    }
}
