namespace MibeNor.Model.Response.TorlafenControlModels
{
    public class ClearFloatingModel : TorlafenControlModelBase
    {
        /// <summary>
        /// Carries no data of its own. Only the type name is sent.
        /// </summary>
        public ClearFloatingModel()
        {
            controlModelType = "ClearFloating";
        }
    }
}
