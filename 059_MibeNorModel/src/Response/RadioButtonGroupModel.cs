/*
 * Select model for radio buttons, tagged "RadioGroup" rather than its type name.
 */
namespace MibeNor.Model.Response
{
    public class RadioButtonGroupModel : SelectModelBase
    {
        public RadioButtonGroupModel()
        {
            controlModelType = "RadioGroup";
        }
    }
}
