/*
 * Business graphic modes; the default 0 is the first member, not the member named Default, which
 * is 2.
 */
namespace QuanoLix
{
    public enum BusinessGraphicMode : int
    {
        SharpPlot = 0,
        Default = 2,
        FusionChart = 3,
        HighCharts = 5,
        GraphLinb = 6,
    }
}
