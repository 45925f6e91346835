/*
 * Holds one grid action's parameters: the action, start and end points, an item index and a
 * position range, each with an unset default.
 */
namespace QuanoLix
{
    public class PoolGridActionInfo
    {
        public const int PoolRow = -2;
        public const int LaneRow = -3;
        
        public AlfaDiagramObjectAction Action;
        public AlfaDPoint From = AlfaDPoint.Empty;
        public AlfaDPoint To = AlfaDPoint.Empty;
        public int ItemIndex = -1;
        public double MinPosition = double.MinValue;
        public double MaxPosition = double.MinValue;
    }
}
