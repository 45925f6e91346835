using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   /// <summary>
   /// Direction of an interface flow, either in or out, numbered from 1.
   /// </summary>
   public enum IF_Type
   {
      Input = 1,
      Output = 2
   }
}
