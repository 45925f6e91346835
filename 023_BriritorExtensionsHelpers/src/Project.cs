/*
 * Key holders for model classes; each one inherits REFSTR from BaseClass, and ClassProject adds
 * Type.
 */
using System;

namespace Briritor.Extensions.Helpers
{
   public class ClassProject : BaseClass
   {
      public const string Type = "Type";

   }
   public class ClassCostType : BaseClass
   {

   }

   public class ClassIncomeType : BaseClass
   {

   }
}
