/*
 * Registers a view handler class with the platform that has no event methods of its own.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class USER_Feedback4SameObjectViewHandler : AlfaExecutable
	{
        public USER_Feedback4SameObjectViewHandler()
        {
        }
    }
}
