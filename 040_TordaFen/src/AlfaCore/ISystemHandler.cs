namespace AlfaCore
{
    /// <summary>
    /// Marks an editor handler of the system itself (the designers' own dialogs), as opposed to the
    /// handlers a solution brings.
    /// </summary>
    public interface ISystemHandler
    {
    }
}
