/*
 * Sort modes numbered zero to two: by step name, remaining days or object.
 */
namespace AlfaCore
{
    public enum WFS_Explorer_SortModes
    {
        ByStepName = 0,
        ByRemainDays = 1,
        ByObject = 2,
    }
}
