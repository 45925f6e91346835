using System.Collections;

namespace QuanoLix
{
  /// <summary>
  /// Comparer for the TorlafenDiagramObject
  /// </summary>
  public class AlfaDiagramObjectComparer : IComparer
  {
    private AlfaDiagramObjectCompareType compareType = AlfaDiagramObjectCompareType.Index;
    public AlfaDiagramObjectComparer(AlfaDiagramObjectCompareType aCompareType) { compareType = aCompareType; }

    // compare objects by indexes
    int IComparer.Compare(object x, object y)
    {
      // A null sorts before anything, so two nulls compare as -1 both ways; any other object that
      // is not a TorlafenDiagramObject throws at the cast.
      if (x == null)
        return -1;
      if (y == null)
        return 1;

      AlfaDiagramObject obj1 = (AlfaDiagramObject)x;
      AlfaDiagramObject obj2 = (AlfaDiagramObject)y;

      if (compareType == AlfaDiagramObjectCompareType.Index)
      {
        if (obj1.ObjectIndex < obj2.ObjectIndex) return -1;
        if (obj1.ObjectIndex > obj2.ObjectIndex) return 1;
        return 0;
      }
      else
      {
        int iClass1 = 0;
        int iClass2 = 0;

        // Kind rank: aggregate 0, link 1, anything else 2; an object that is both aggregate and
        // link ranks as aggregate.
        if (obj1.IsAggregate) iClass1 = 0;
        else if (obj1.IsLink) iClass1 = 1;
        else iClass1 = 2;

        if (obj2.IsAggregate) iClass2 = 0;
        else if (obj2.IsLink) iClass2 = 1;
        else iClass2 = 2;

        if (iClass1 < iClass2) return -1;
        if (iClass1 > iClass2) return 1;

        // Within the same kind, ties fall back to ObjectIndex order, as in the Index mode.
        if (obj1.ObjectIndex < obj2.ObjectIndex) return -1;
        if (obj1.ObjectIndex > obj2.ObjectIndex) return 1;

        return 0;

      }

    }
  }

} // namespace QuanoLix
