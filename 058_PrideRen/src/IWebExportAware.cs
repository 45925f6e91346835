/*
 * Exposes a delegate that yields a preferred size each time it is invoked, rather than a fixed
 * Size.
 */
using System;
using System.Drawing;

namespace PrideRen
{
public interface IWebExportAware
{
  Func<Size> PreferredSize { get; }
}
}
