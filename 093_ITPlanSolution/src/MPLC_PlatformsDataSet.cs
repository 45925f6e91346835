/*
 * Registers a presentation handler that adds nothing to the inherited ObjectRelationDataSet
 * behavior.
 */
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
  [AlfaClassAttribute("PresentationObjectHandler")]
  public class MPLC_PlatformsDataSet : ITPlanSolution.ObjectRelationDataSet
  {
    public MPLC_PlatformsDataSet()
      : base()
    {
    }
  }
}
