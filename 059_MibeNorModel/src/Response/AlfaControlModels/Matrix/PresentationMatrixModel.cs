/*
 * Presentation model of a matrix. It holds the overall size and the size of the fixed part, a page
 * size that defaults to 2000 by 1000, the selected item, and area lists for fixed cells, fixed
 * rows, fixed columns and content.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.Matrix
{
    public class PresentationMatrixModel : PresentationObjectModel
    {
        public bool IsRightToLeftCulture { get; set; }
        public string SelectedItem { get; set; } = "";
        public int Width { get; set; }
        public int Height { get; set; }
        public int FixedWidth { get; set; }
        public int FixedHeight { get; set; }
        public int PageWidth { get; set; } = 2000;
        public int PageHeight { get; set; } = 1000;
        /// <summary>
        /// Each area list starts empty, so code can add to it without a null check.
        /// </summary>
        public List<MatrixAreaModel> FixedCellsAreas { get; set; } = new List<MatrixAreaModel>();
        public List<MatrixAreaModel> FixedRowsAreas { get; set; } = new List<MatrixAreaModel>();
        public List<MatrixAreaModel> FixedColumnsAreas { get; set; } = new List<MatrixAreaModel>();
        public List<MatrixAreaModel> ContentAreas { get; set; } = new List<MatrixAreaModel>();
    }
}
