// Stand-in for Aspose.Tasks.Visualization.TimescaleUnit (paid licence, not to use).
namespace Aspose.Tasks.Visualization
{
    public enum TimescaleUnit
    {
        None = 0,
        Minutes = 1,
        Hours = 2,
        Days = 3,
        Weeks = 4,
        ThirdsOfMonths = 5,
        Months = 6,
        Quarters = 7,
        HalfYears = 8,
        Years = 9
    }
}
