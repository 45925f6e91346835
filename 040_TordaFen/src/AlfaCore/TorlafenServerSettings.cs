/*
 * Holds one serializable flag, DebugMode, which starts out false.
 */
namespace AlfaCore
{
	using System;
	using QuanoLix;

	[Serializable]
	public class AlfaServerSettings
	{
		bool bDebugMode = false;

		public bool DebugMode
		{
			get { return bDebugMode; }
			set { bDebugMode = value; }
		}
	}
}
