/*
 * Lists the position alignment modes. NoChange is the first member and so is the zero default,
 * followed by the edge, center, equal spacing and fill choices.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using QuanoLix;
using PrideRen;
using PrideRen.UIThemes;
using BellaTra;

namespace AlfaDesign
{
	#region AlfaPositionAlignment
	public enum AlfaPositionAlignment
	{
		NoChange,
		Top,
		Left,
		Center,
		Bottom,
		Right,
		SpaceEqual,
		CenterDiagram,
		Fill
	}

    #endregion
}
