/*
 * Three capability maturity levels numbered one to three; zero matches none.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
   public enum CapMaturity
   {
      Maturity1 = 1,
      Maturity2 = 2,
      Maturity3 = 3
   }
}
