using MibeNor.Model.Response.TorlafenControlModels.TreeDiagram;

namespace MibeNor.Model.Response.TorlafenControlModels.Toast
{
    public class SystemMessageToastModel: ToastModel
    {
        /// <summary>
        /// Nullable, so a toast may carry no system message type.
        /// </summary>
        public SystemMessageType? Type { get; set; }
    }
}
