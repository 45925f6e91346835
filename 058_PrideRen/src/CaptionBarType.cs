/*
 * Caption bar severities numbered 0 to 3, with Info as the default value.
 */
using System;

namespace PrideRen
{
	public enum CaptionBarType
	{
		Info = 0,
		Warning = 1,
		Error = 2,
		Exception = 3
	}
}
