using QuanoLix;
using AlfaCore;
using ObdaLix;

namespace ITPlanSolution
{
   /// <summary>
   /// Layout algorithms for treemap-style reports, numbered from 1.
   /// </summary>
   public enum TreeMapLayout
   {
      TreeMap = 1,
      LayerDiagram = 2,
      RectangularTreeMap = 3,
      ClusteredRectangularTreeMap = 4
   }
}
