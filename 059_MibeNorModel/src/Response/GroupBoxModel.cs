/*
 * Group box container; children go in the inherited Controls list, and its type tag becomes
 * "GroupBox".
 */
namespace MibeNor.Model.Response
{
    /// <summary>
    /// Groupbox container model
    /// </summary>
    public class GroupBoxModel : ContainerControlModel
    {
        public GroupBoxModel() : base()
        {
            controlModelType = GetType().Name.Replace("Model", "");
        }

    }
}
