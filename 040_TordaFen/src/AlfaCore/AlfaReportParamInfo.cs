using System;

using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Contains info about the parameter of a report:
	///	param name, param type
	/// </summary>
	public class AlfaReportParamInfo
	{
		public AlfaReportParamInfo()
		{
		}

		public AlfaReportParamInfo(string aName, AlfaValueType aType)
		{
			ParamName = aName;
			ParamType = aType;
		}

		public string ParamName = "";
		public AlfaValueType ParamType;

		/// <summary>
		/// Equality uses ParamName only, and a plain string also matches, so parameters can be
		/// looked up by name. ParamType is ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj is string)
				return ParamName.Equals(obj);
			else
				return ParamName.Equals(((AlfaReportParamInfo)obj).ParamName);
		}

		/// <summary>
		/// The hash follows ParamName to stay consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return ParamName.GetHashCode();
		}

		public override
		 string ToString()
		{
			return ParamName.ToString();
		}
	}
}
