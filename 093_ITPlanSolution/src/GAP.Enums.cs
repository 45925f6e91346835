/*
 * Describes a gap item by the kind of item involved and by the operation applied; both use Unknown
 * as zero, so a default value reads as Unknown.
 */
using QuanoLix;
using AlfaCore;
using ITPlanSolution.API;
using System.ComponentModel;

namespace ITPlanSolution
{
   public enum GAPItemType
   {
      Unknown = 0,
      Application = 1,
      Function = 2,
      Interface = 3,
      Component = 4,
      BusinessData = 5,
      Platform = 6,
      Installation = 7,
      InformationFlow = 8
   }

   public enum GAPOperation
   {
      Unknown = 0,
      Add = 1,
      Remove = 2,
      Modify = 3
   }

}
