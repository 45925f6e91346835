/*
 * Reuses ADMIN_Events unchanged except for AdminMode, which the default constructor sets to false
 * and the second constructor takes from its argument.
 */
namespace ITPlanSolution
{
	#region Using block
	using AlfaCore;
	using ZendeLin;
	using ObdaLix;
	using QuanoLix;
	using PrideRen;
	#endregion
	#region USER_Events class declaration
	[AlfaClass("PresentationObjectHandler")]
	public class USER_Events : ADMIN_Events
	{
		#region Constructor
		public USER_Events() : base()
		{
      AdminMode = false;
    }
		#endregion
    #region Constructor with parameters
    public USER_Events(bool adminMode) : base()
    {
      AdminMode = adminMode;
    }
    #endregion
  }
  #endregion
}
