using System;
using System.Globalization;
using System.Threading;

namespace QuanoLix
{
	/// <summary>
	/// Sets the formatting culture of the current thread for the lifetime of a using block and
	/// puts the previous one back on Dispose. A null culture means the invariant culture, so that
	/// numbers written into SVG, JSON or scripts always use '.' as decimal separator.
	/// </summary>
	public class TemporaryCultureSwitcher : IDisposable
	{
		private readonly CultureInfo previousCulture;
		private bool disposed;

		public TemporaryCultureSwitcher(CultureInfo aCulture = null)
		{
			previousCulture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = aCulture ?? CultureInfo.InvariantCulture;
		}

		/// <summary>
		/// Restores the culture that was current when the switcher was created. A second call does
		/// nothing.
		/// </summary>
		public void Dispose()
		{
			if (disposed)
				return;
			disposed = true;
			Thread.CurrentThread.CurrentCulture = previousCulture;
		}
	}
}
