/*
 * Registers, under the ExplorerHandler name, a handler whose explorer behaviour comes from
 * GenericExplorerHandler_Ex.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("ExplorerHandler")]
  public class LCS_PROD_ExplorerHandler : GenericExplorerHandler_Ex  {
   
    public 
      LCS_PROD_ExplorerHandler()
      :
      base()
    {
    }
  }

}
