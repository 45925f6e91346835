/*
 * Describes two data set columns, Type and Name, each by column name, header text, value type and
 * column position.
 */
using QuanoLix;
using ObdaLix;
using System;

namespace ITPlanSolution
{
   internal static class IDOCDataSetColumn_UI
   {
      public static class IDOCType_UI
      {
         public const string Name = "Type";
         /// <summary>
         /// Header is static readonly rather than const because its value comes from a method call,
         /// run once when the class is initialized.
         /// </summary>
         public static readonly string Header = SolTr.Translate("Type");
         public const AlfaValueType Type = AlfaValueType.String;
         public const int Index = 0;
      }

      public static class IDOCName_UI
      {
         public const string Name = "Name";
         public static readonly string Header = SolTr.Translate("Name");
         public const AlfaValueType Type = AlfaValueType.String;
         /// <summary>
         /// Index 1 places Name after Type at 0.
         /// </summary>
         public const int Index = 1;
      }
   }
}
