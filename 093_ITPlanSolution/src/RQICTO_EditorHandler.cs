/*
 * Uses DEM_EditorHandler behaviour unchanged under its own class name.
 */
namespace ITPlanSolution
{
    using AlfaCore;

    [AlfaClass("EditorHandler")]
    public class RQICTO_EditorHandler : DEM_EditorHandler
    {
    }
}
