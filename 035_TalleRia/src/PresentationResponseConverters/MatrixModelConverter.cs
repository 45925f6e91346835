/*
 * Copies a matrix model's sizes, its fixed sizes, its page sizes and its selected item onto the
 * matrix client model unchanged. The shared control properties are then added to the same
 * instance, which is returned.
 */
using TalleRia.Models.PresentationObjectsClientModels;
using MibeNor.Model.Response.AlfaControlModels.Matrix;

namespace TalleRia.PresentationResponseConverters
{
    public static class MatrixModelConverter
    {
        public static MatrixControlClientModel Convert(PresentationMatrixModel aModel)
        {
            MatrixControlClientModel client = new()
            {
                Width = aModel.Width,
                Height = aModel.Height,
                FixedWidth = aModel.FixedWidth,
                FixedHeight = aModel.FixedHeight,
                PageWidth = aModel.PageWidth,
                PageHeight = aModel.PageHeight,
                SelectedItem = aModel.SelectedItem,
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
