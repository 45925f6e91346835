using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.Dataset
{
    /// <summary>
    /// One row. Cells are matched to columns by position, so their order must follow the column
    /// order.
    /// </summary>
    public class DatasetRowModel
    {
        /// <summary>
        /// Collection of the dataset cells that are contained within a current row. The order of colums in the collection should correspond the order of columns within the row
        /// </summary>

        public List<DatasetCellModel> Cells
        {
            get { return _cells; }
            set { _cells = value; }
        }

        /// <summary>
        /// Starts empty, not null. Rows with children are referenced through ParentRowId, so ids
        /// should be unique.
        /// </summary>
        public string RowId { get; set; } = string.Empty;

        //Integer value, that specifies dataset row hierarchy level. Usually has format of consequent value, starting from level 0. Makes an equivalent to following html attribute: data-level="level-number";
        public int? Level { get; set; }

        //Determines whether a current dataset row can be edited
        public bool? IsEditable { get; set; }
      
        //Determines whether a current dataset row is selected at the moment
        public bool? IsSelected { get; set; }

        //Determines whether a current dataset row can be selected
        public bool? IsSelectable { get; set; }
        
        //Determines whether a object (entity) that a dataset model points to can be reached with passing over the hierarchy of reference attributes.
        //Based on value of this property, client can show or hide row navigation button;
        public bool? CanNavigate { get; set; }

        public bool? CanEditInstance { get; set; }

        public string RefImageString { get; set; }

        public string RefImagePicture { get; set; }

        //Determines whether a current row has children at any sub-level.
        public bool? HasChildren { get; set; }

        //Id of a parent row that is actual for treelike presentation models
        public string ParentRowId { get; set; }

        //The sequential number that is a string is calculated by the server unlike the numbers within a range (1...n)
        //This is done to simplify working with decimal numbers.
        public string SequentialRowNumber { get; set; }

        public bool? HasHierarchicalSubLevels { get; set; }

        //private fields

        private List<DatasetCellModel> _cells = new List<DatasetCellModel>();
    }
}
