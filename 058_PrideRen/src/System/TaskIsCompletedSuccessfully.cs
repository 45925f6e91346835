#if !NETCOREAPP
namespace System.Threading.Tasks;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>Task.IsCompletedSuccessfully</c>, which
/// the core reads; newer frameworks ship it. True when the task ran to completion.
/// </summary>
internal static class TaskIsCompletedSuccessfully
{
    extension(Task task)
    {
        public bool IsCompletedSuccessfully => task.Status == TaskStatus.RanToCompletion;
    }
}
#endif
