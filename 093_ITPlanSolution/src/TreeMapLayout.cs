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
      ClusteredRectangularTreeMap = 4,
      // the layouts the TreeMap designers tell apart: they take indicator rules only (no class
      // entries, colour or size rules); TreeMapReport draws neither of them
      Network = 5,
      Packaged = 6
   }
}
