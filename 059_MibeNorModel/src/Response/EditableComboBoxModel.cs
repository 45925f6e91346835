namespace MibeNor.Model.Response
{
    /// <summary>
    /// Model for editable combobox
    /// </summary>
    public class EditableComboBoxModel : SelectModelBase
    {
        /// <summary>
        /// Tag from the class name is "EditableComboBox".
        /// </summary>
        public EditableComboBoxModel()
        {
            controlModelType = GetType().Name.Replace("Model", "");
        }
    }
}
