using System;

namespace PrideRen
{
	/// <summary>
	/// What a button applies to; its name is written to AlfaButton.ApplyTo.
	/// </summary>
	public enum ApplyToType
	{
		BaseInstance = 0,
		System = 1,
		DataWorkbench = 2,
		ContentArea = 3
	}
}
