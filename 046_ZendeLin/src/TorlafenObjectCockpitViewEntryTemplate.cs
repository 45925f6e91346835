/*
 * Declares the design template for one view placed in an object cockpit. Its AlfaDMember-tagged
 * fields give the view name, its row and column span in the cockpit's table layout, and a zoom
 * factor.
 */
using System;
using System.ComponentModel;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ZendeLin
{
    /// <summary>
    /// The grid builds the Torlafen design template for this entry from these fields, so their
    /// names and attribute settings decide what the grid shows.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaObjectCockpitViewEntryTemplate
    {                
        /// <summary>
        /// IsReadOnly is set, so the technical view name is shown but not changed here.
        /// </summary>
        [AlfaDMember("View", "Name", IsReadOnly = true, Description = "Displays the technical name for the view.")]
        public string view;

        /// <summary>
        /// Following its description, views stacked in one column with spans 1 and 2 fill a Table
        /// Layout of 3 rows.
        /// </summary>
        [AlfaDMember("Row Span","RowSpan", HasConverter = false, IsEditable = true, 
            EditInExpand = ExpandEditModes.All, Description = 
            "Enter an integer to define the span of rows for this view. Note that the sum of the number of the Row " +
            "Span values for all cockpit view items arranged in a vertical line should equal the value defined for " +
            "the rows in the Table Layout value for the object cockpit.")]
        public int rowSpan;

        [AlfaDMember("Column Span","ColSpan", HasConverter = false, IsEditable = true,
            EditInExpand = ExpandEditModes.All, Description =
            "Enter an integer to define the span of columns for this view. Note that the sum of the number of the " +
            "Column Span values for all cockpit view items arranged in a horizontal line should equal the value defined " +
            "for the columns in the Table Layout value for the object cockpit.")]
        public int colSpan;

        /// <summary>
        /// Stored as a float: 0.9 stands for 90 percent and 1 for the unscaled size.
        /// </summary>
        [AlfaDMember("Zoom Factor","ZoomFactor",
            EditInExpand = ExpandEditModes.All, Description =
            "Enter a real number to define the factor to zoom the view. This is particularly useful for business graphics. " +
            "For example, enter 0.9 to define a zoom factor of 90%.")]
        public float zoomFactor;

    }
}
