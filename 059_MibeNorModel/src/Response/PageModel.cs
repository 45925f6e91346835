namespace MibeNor.Model.Response
{
    /// <summary>
    /// Describes global page settings
    /// </summary>
    public class PageModel : ResponseModelPart
    {
        /// <summary>
        /// Stays null unless set. PageTitleModel carries its own Title separately.
        /// </summary>
        public string PageTitle { set; get; }
    }
}
