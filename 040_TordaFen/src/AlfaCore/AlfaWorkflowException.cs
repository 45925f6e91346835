using QuanoLix;

namespace AlfaCore;

/// <summary>
/// A workflow operation refused with an error code (e.g. WorkflowNoEditPermission).
/// </summary>
public class AlfaWorkflowException : AlfaException
{
    public AlfaWorkflowException(AlfaError anError) : base(anError) { }
}
