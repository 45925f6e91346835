/*
 * Declares two message-only exception types derived from ADIF_Exception, one for command checks
 * and one for lock processing.
 */
namespace AlfaCore
{
  public class ADIF_CommandCheckException : ADIF_Exception
  {
    public ADIF_CommandCheckException(string aMsg)
      : base (aMsg)
    {
    }
  }

  public class ADIF_LockProcessException : ADIF_Exception
  {
    public ADIF_LockProcessException(string aMsg)
      : base (aMsg)
    {
    }
  }
}
