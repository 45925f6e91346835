/*
 * Classifies gaps by the kind of change and by how critical they are; both enums start at one, so
 * a zero default matches no member.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
   public enum ArisApiGapType
   {
      Content = 1,
      ProcessDelete = 2,
      ProcessNew = 3,
      RelationDelete = 4,
      RelationNew = 5,
      DiagramNew = 6,
      DiagramDelete = 7
   }

   public enum ArisApiGapCriticality
   {
      Low = 1,
      Medium = 2,
      Heigh = 3,
   }
}
