namespace MibeNor.Model.Response
{
    /// <summary>
    /// Model class describes the ListBox as a view control
    /// </summary>
    public class ListBoxModel : SelectModelBase
    {
        public ListBoxModel() : base()
        {
            // Tag from the class name is "ListBox".
            controlModelType = GetType().Name.Replace("Model", "");
        }

        /// <summary>
        /// Specify how many items can be selected in the ListBox :
        /// "single" - only one item can be selected
        /// "multiple" - multiple selection
        /// </summary>
        public string SelectionMode { get; set; } = "single";

        public bool? SearchEnabled { get; set; } = true;
    }

}
