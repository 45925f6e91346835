/*
 * Combo box model; its items and change event come from SelectModelBase.
 */
namespace MibeNor.Model.Response
{
    /// <summary>
    /// ComboBox model
    /// </summary>
    public class ComboBoxModel : SelectModelBase
    {
        public ComboBoxModel()
        {
            controlModelType = GetType().Name.Replace("Model", "");
        }
    }
}
