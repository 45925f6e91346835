/*
 * Supplies authenticate, actualize and authorize steps that take login information and do nothing
 * with it.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class AuthTest : AlfaCore.AlfaExecutable
	{
		public AuthTest() : base()
		{
		}
		
		public void Authenticate(AlfaLoginInfo anInfo)
		{
		}

		public void Actualize(AlfaLoginInfo anInfo)
		{

		}
		public void Authorize(AlfaLoginInfo anInfo)
		{

		}
	}

}
