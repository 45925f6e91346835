namespace MibeNor.Model.Response
{
    public class CheckedListBoxModel : SelectModelBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckedListBoxModel"/> class.
        /// </summary>
        public CheckedListBoxModel()
            : base()
        {
            // Must stay equal to ClientControlModelTypes.CheckedListBox for the client to match
            // it.
            controlModelType = "CheckedListBox";
        }

        #endregion
    }
}
