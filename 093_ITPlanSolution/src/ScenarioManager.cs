/*
 * Declares a manager class holding no state, with only an empty constructor.
 */
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
    public class ScenarioManager
    {		
		public ScenarioManager()
		{			
		}
    }
}
