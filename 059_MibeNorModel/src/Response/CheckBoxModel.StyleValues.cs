using System;

namespace MibeNor.Model.Response
{

public partial class CheckBoxModel
{
	/// <summary>
	/// The values Style takes: the Style comment names "CheckBox" and "Switch", and the setter
	/// turns every other value into a switch.
	/// </summary>
	public static class InputStyle
	{
		public const string CheckBox = "CheckBox";
		public const string Switch = "Switch";
	}
}

}
