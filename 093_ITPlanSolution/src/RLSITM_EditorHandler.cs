/*
 * Registers an editor handler that adds nothing to its inherited behaviour.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class RLSITM_EditorHandler : ArtifactEditorHandler
    {
    }
}
