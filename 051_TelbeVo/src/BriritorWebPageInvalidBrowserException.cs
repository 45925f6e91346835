/*
 * Declares an exception type with no members of its own; each constructor passes its arguments
 * unchanged to System.Exception.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace TelbeVo
{
	public class BriritorWebPageInvalidBrowserException : Exception
	{
		public BriritorWebPageInvalidBrowserException()
		{
		}

		public BriritorWebPageInvalidBrowserException(String aMessage) : base(aMessage)
		{
		}

		public BriritorWebPageInvalidBrowserException(String message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Runtime serialization calls this constructor to rebuild an instance from
		/// SerializationInfo.
		/// </summary>
		protected BriritorWebPageInvalidBrowserException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
