/*
 * Lists the size alignment modes; NoChange is value 0 and so the default, then Largest, Smallest,
 * UserDefined.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using QuanoLix;
using PrideRen;
using PrideRen.UIThemes;
using BellaTra;

namespace AlfaDesign
{
	#region AlfaSizeAlignment
	public enum AlfaSizeAlignment
	{
		NoChange,
		Largest,
		Smallest,
		UserDefined
	}

    #endregion
}
