/*
 * Skill requests measured either in man-days or as a count.
 */
namespace ITPlanSolution
{
   public enum SkillRequestType
   {
      ManDays = 1,
      Count = 2
   }
}
