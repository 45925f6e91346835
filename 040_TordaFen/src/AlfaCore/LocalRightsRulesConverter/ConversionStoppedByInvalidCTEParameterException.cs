using System;

namespace AlfaCore.LocalRightsRulesConverter
{
	/// <summary>
	/// Thrown by <see cref="CommonTableExpressionReplacer"/> when a CTE uses a parameter from the
	/// list of names that prevent the conversion; CTEToUDFConverter turns it into a failed result.
	/// </summary>
	public class ConversionStoppedByInvalidCTEParameterException : Exception
	{
		public ConversionStoppedByInvalidCTEParameterException(string cteName, string parameterName)
			: base(string.Format("The CTE '{0}' uses the parameter '{1}', which prevents its conversion into a function.", cteName, parameterName))
		{
			CteName = cteName;
			ParameterName = parameterName;
		}

		/// <summary>The name of the CTE that uses the parameter.</summary>
		public string CteName { get; }

		/// <summary>The parameter (with its '@') that stopped the conversion.</summary>
		public string ParameterName { get; }
	}
}
