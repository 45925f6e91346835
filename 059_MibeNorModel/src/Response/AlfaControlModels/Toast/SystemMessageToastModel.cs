/*
 * Toast that adds a nullable system message type to the shared toast settings.
 */
using MibeNor.Model.Response.AlfaControlModels.TreeDiagram;

namespace MibeNor.Model.Response.AlfaControlModels.Toast
{
    public class SystemMessageToastModel: ToastModel
    {
        public SystemMessageType? Type { get; set; }
    }
}
