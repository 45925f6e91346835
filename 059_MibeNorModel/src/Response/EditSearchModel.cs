namespace MibeNor.Model.Response
{
    /// <summary>
    /// Model for EditSearch view from ValueControl
    /// </summary>
    public class EditSearchModel : AlfaControlModelBase
    {
        /// <summary>
        /// Tag from the class name is "EditSearch".
        /// </summary>
        public EditSearchModel()
        {
            controlModelType = GetType().Name.Replace("Model", "");
        }

        public string SearchIconRelativePath { get; set; }

        /// <summary>
        /// Text to be shown when search returns no results
        /// </summary>
        public string NoDataText { get;  set; }
    }
}
