/*
 * Three-way choice, Default, Yes or No, for including a filter summary.
 */
namespace AlfaCore
{
    public enum IncludeFilterSummary
    {
        Default, 
        Yes,
        No, 
    }
}
