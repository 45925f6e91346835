namespace AlfaCore
{
	public abstract partial class ADIF_Process
	{
		/// <summary>
		/// Logs one step with no result object (see the overload with a result).
		/// </summary>
		public virtual void DebugProcess(object aDebugObject, string anInfo)
		{
			DebugProcess(aDebugObject, anInfo, null);
		}
	}
}
