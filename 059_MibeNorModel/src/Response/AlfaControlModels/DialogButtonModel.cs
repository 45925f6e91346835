namespace MibeNor.Model.Response.AlfaControlModels
{
    public class DialogButtonModel
    {
        public bool? Disabled { set; get; }
        public string Caption { set; get; }
        public string EditorEventName { set; get; }
        public bool? IsPrimary { get; set; }    // Meaning, this is the "default button" on the dialog - when the user hits Enter.
        /// <summary>
        /// All flags are nullable, so an unset flag differs from an explicit false.
        /// </summary>
        public bool? SubmitOnClick { set; get; }
        public string ContextInfo { set; get; }
    }
}
