/*
 * Matrix rectangle holding a reference, a hint, an item id and drag and cell flags. Reference and
 * Hint start as empty strings, not null.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Matrix
{
    public class MatrixAreaModel
    {
        public string Reference { get; set; } = "";
        public string Hint { get; set; } = "";
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int ItemId { get; set; }
        public bool CanDrag { get; set; }
        public bool IsCell { get; set; }
    }
}
