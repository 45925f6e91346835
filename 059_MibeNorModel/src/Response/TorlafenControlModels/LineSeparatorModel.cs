namespace MibeNor.Model.Response.TorlafenControlModels
{
    /// <summary>
    /// Has no properties of its own; only the "LineSeparator" tag sets it apart.
    /// </summary>
    public class LineSeparatorModel : TorlafenControlModelBase
    {
        public LineSeparatorModel()
        {
            controlModelType = "LineSeparator";
        }
    }
}
