namespace PrideRen.DataWorkbench
{
    /// <summary>
    /// Marks a presentation (data set, business graphics, ...) that the data workbench can show
    /// as one of its perspectives. It declares no members; DataWorkbenchPerspectives collects them.
    /// </summary>
    internal interface IDataWorkbenchPerspective
    {
    }
}
