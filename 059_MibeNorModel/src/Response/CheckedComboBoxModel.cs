/*
 * A checked combo box control model with optional text to show when it has no data.
 */
using System;

namespace MibeNor.Model.Response
{

public class CheckedComboBoxModel : SelectModelBase
{
	public CheckedComboBoxModel() : base()
	{
		controlModelType = "CheckedComboBox";
	}

	public String? NoDataText
	{
		get; set;
	}
}

}
