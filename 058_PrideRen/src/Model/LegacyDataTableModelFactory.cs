using PrideRen.Infrastructure;
using PrideRen.LegacyHTML;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    /// <summary>
    /// Builds the legacy data table as server-rendered HTML: a DataTableControl is rendered into a
    /// fresh ContentProvider, as AlfaPresentationManager does for the DT_* events, and the
    /// provider's rendering model is sent with the common presentation object properties.
    /// </summary>
    internal class LegacyDataTableModelFactory : AlfaPresObjectModelFactory
    {
        public LegacyDataTableModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, PresentationObjectToolbarModelFactory toolbarFactory,
            PresentationObjectCaptionbarModelFactory captionbarFactory) : base(aPmAccessor, toolbarFactory, captionbarFactory)
        {
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var dataTable = (AlfaPresentationDataTable)aControl.PresentationObject;
            var model = new LegacyDataTableModel();
            SetCommonPresentationObjectProperties(model, aControl);

            var cp = new ContentProvider(pm);
            var dtc = new DataTableControl(cp, dataTable);
            dtc.CreateContent();
            // The whole table goes as one block into the presentation object's container.
            cp.AddHTMLBlock(model.Id, dtc);
            model.HtmlRenderingModel = cp.GetModel();
            return model;
        }
    }
}
