/*
 * Message visibility kinds, and participant band kinds that pair a top, middle or bottom position
 * with initiating or non-initiating.
 */
namespace ITPlanSolution.BPMN
{
   public enum MessageVisibleKind
   {
      initiating = 0,
      non_initiating = 1,

   }

   public enum ParticipantBandKind
   {
      top_initiating = 0,
      middle_initiating = 1,
      bottom_initiating = 2,
      top_non_initiating = 3,
      middle_non_initiating = 4,
      bottom_non_initiating = 5,
   }
}
